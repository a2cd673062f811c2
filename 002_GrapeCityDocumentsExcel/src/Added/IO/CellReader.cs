using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A forward-only reader of a part's XML as the external link loader walks it: the node it
    /// stands on (NodeType, LocalName, Depth, IsEmptyElement) and, on an attribute, the
    /// attribute's qualified name (GetName) and value as text, number or flag.
    /// </summary>
    internal class CellReader : IDisposable
    {
        private readonly XmlReader reader;

        public CellReader(TextReader text)
        {
            reader = XmlReader.Create(text, new XmlReaderSettings { IgnoreComments = true, IgnoreProcessingInstructions = true, DtdProcessing = DtdProcessing.Prohibit });
        }

        public XmlNodeType NodeType => reader.NodeType;

        public string LocalName => reader.LocalName;

        public int Depth => reader.Depth;

        public bool IsEmptyElement => reader.IsEmptyElement;

        public bool Read() => reader.Read();

        public bool MoveToFirstAttribute() => reader.MoveToFirstAttribute();

        public bool MoveToNextAttribute() => reader.MoveToNextAttribute();

        /// <summary>
        /// Back from an attribute to its element.
        /// </summary>
        public bool MoveToElement() => reader.MoveToElement();

        /// <summary>
        /// The current attribute's name as written, with its prefix ("r:id").
        /// </summary>
        public string GetName() => reader.Name;

        public string GetValue() => reader.Value;

        public int GetIntValue() => int.Parse(reader.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);

        /// <summary>
        /// An index attribute (a sheet's position): a number, as GetIntValue reads it.
        /// </summary>
        public int GetIndexValue() => GetIntValue();

        /// <summary>
        /// An xsd:boolean attribute: "1" or "true".
        /// </summary>
        public bool GetBoolValue()
        {
            string value = reader.Value.Trim();
            return value == "1" || value == "true";
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
