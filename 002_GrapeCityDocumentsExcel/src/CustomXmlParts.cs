using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A custom XML part of a workbook (customXml/itemN.xml).
    /// </summary>
    public interface ICustomXmlPart
    {
        /// <summary>
        /// The part's id, the datastore item id of its properties ("{GUID}").
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The part's XML content; a copy on each get and set.
        /// </summary>
        byte[] Data { get; set; }
    }

    /// <summary>
    /// The custom XML parts of a workbook.
    /// </summary>
    public interface ICustomXmlPartCollection : IEnumerable<ICustomXmlPart>
    {
        ICustomXmlPart this[int index] { get; }

        /// <summary>
        /// The part of that id, or null.
        /// </summary>
        ICustomXmlPart this[string id] { get; }

        int Count { get; }

        /// <summary>
        /// Adds an empty part with a new id.
        /// </summary>
        ICustomXmlPart Add();

        void Remove(string id);

        void Remove(int index);
    }

    /// <summary>
    /// A custom XML part as the workbook keeps it: its id (d), its content and the bytes of its
    /// properties part (customXml/itemPropsN.xml; null when it had none or they could not be read).
    /// </summary>
    internal class CustomXmlPartModel
    {
        public CustomXmlPartModel(string id, byte[] data, byte[] properties)
        {
            Id = id;
            DataDiagram = data;
            Properties = properties;
        }

        public string Id { get; }

        public string d => Id;

        /// <summary>
        /// The part's content.
        /// </summary>
        public byte[] DataDiagram { get; set; }

        public byte[] Properties { get; set; }

        /// <summary>
        /// A new datastore item id: a GUID in braces, upper case, as itemProps parts write it.
        /// </summary>
        public static string NewItemId()
        {
            return Guid.NewGuid().ToString("B").ToUpperInvariant();
        }
    }
}
