using System.IO;
using System.Text;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The auto filter of a part's XML (a pivot field's autoFilter: the reader on it), read into
    /// the filter through the same element readers as a sheet's auto filter: the element is
    /// taken in its JSON element form at the place a sheet part gives it (worksheet / autoFilter /
    /// filterColumn), so its filter columns reach FilterColumnReader at their depth.
    /// </summary>
    internal partial class AutoFilterReader
    {
        public static void ReadXml(XmlReader reader, AutoFilterColumn filter)
        {
            XmlElementForm part = new XmlElementForm("worksheet");
            part.Children.Add(XmlElementForm.Read(reader, null));
            PartElementReader host = new PartElementReader(new AutoFilterReader(filter));
            using (MemoryStream json = new MemoryStream(Encoding.UTF8.GetBytes(part.ToJson())))
            {
                host.Read(json);
            }
        }

        /// <summary>
        /// The root of a part in its JSON element form, handing its elements to the given readers.
        /// </summary>
        private sealed class PartElementReader : JsonConverterBase
        {
            public PartElementReader(params JsonConverterBase[] readers)
            {
                ChildReaders.AddRange(readers);
            }
        }
    }
}
