using System;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A forward-only reader of a part's XML. The external link loader walks it node by node: the
    /// node it stands on (NodeType, LocalName, Depth, IsEmptyElement) and, on an attribute, the
    /// attribute's qualified name (GetName) and value as text, number or flag. The sheet data
    /// reader (WorkbookReader) walks it element boundary by element boundary (h, d): the boundary
    /// (kpe: start, end, or an empty element's start-end), the element's depth (kpf) and
    /// qualified name (u); the element's attributes one by one (j); and its text (x tells that
    /// there is some; t as text, r, s, w as a number or flag). The names it tests char by char
    /// stand in one buffer (kpd): the element's name from kpg, the current attribute's name from
    /// kpi (kpj chars long) and its value from kpk to kpl.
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

        private char[] buffer = new char[64];

        private int nameLength;

        private bool pending;

        private string text;

        private bool textRead;

        public char[] kpd => buffer;

        public ElementBoundary kpe;

        public int kpf;

        public int kpg;

        public int kpi;

        public int kpj;

        public int kpk;

        public int kpl;

        /// <summary>
        /// The qualified name of the element the reader stands on ("x:worksheet", "row").
        /// </summary>
        public string u;

        /// <summary>
        /// Moves to the next element boundary; false at the end of the part.
        /// </summary>
        public bool d() => NextBoundary();

        /// <summary>
        /// Moves to the next element boundary (a start, an end, or an empty element), skipping
        /// text and other nodes; false at the end of the part.
        /// </summary>
        public bool NextBoundary()
        {
            if (reader.NodeType == XmlNodeType.Attribute)
            {
                reader.MoveToElement();
            }
            while (pending || reader.Read())
            {
                pending = false;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    SetElement(reader.IsEmptyElement ? ElementBoundary.StartEnd : ElementBoundary.Start);
                    return true;
                }
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    SetElement(ElementBoundary.End);
                    return true;
                }
            }
            return false;
        }

        private void SetElement(ElementBoundary boundary)
        {
            kpe = boundary;
            kpf = reader.Depth;
            u = reader.Name;
            nameLength = u.Length;
            Fill(u, 0);
            kpg = 0;
            kpi = kpj = kpk = kpl = nameLength;
            text = null;
            textRead = false;
        }

        private void Fill(string value, int at)
        {
            if (buffer.Length < at + value.Length)
            {
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, at + value.Length));
            }
            value.CopyTo(0, buffer, at, value.Length);
        }

        /// <summary>
        /// Moves to the next attribute of the element the reader stands on; false when there is
        /// none left (an end boundary has none).
        /// </summary>
        public bool NextAttribute()
        {
            if (kpe == ElementBoundary.End || textRead)
            {
                return false;
            }
            if (!reader.MoveToNextAttribute())
            {
                reader.MoveToElement();
                return false;
            }
            string name = reader.Name;
            string value = reader.Value;
            Fill(name, nameLength);
            Fill(value, nameLength + name.Length);
            kpi = nameLength;
            kpj = name.Length;
            kpk = kpi + kpj;
            kpl = kpk + value.Length;
            return true;
        }

        /// <summary>
        /// The current attribute's value as a number.
        /// </summary>
        public int GetAttributeInt() => int.Parse(new string(buffer, kpk, kpl - kpk), NumberStyles.Integer, CultureInfo.InvariantCulture);

        /// <summary>
        /// Whether the element the reader stands on holds text.
        /// </summary>
        public bool x => ReadText() != null;

        /// <summary>
        /// The element's text, trimmed unless its spaces are kept (xml:space="preserve").
        /// </summary>
        public string GetText(bool preserveSpace)
        {
            string value = ReadText() ?? string.Empty;
            return preserveSpace ? value : value.Trim();
        }

        public int GetTextInt() => int.Parse(GetText(false), NumberStyles.Integer, CultureInfo.InvariantCulture);

        public double GetTextDouble() => double.Parse(GetText(false), NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>
        /// The element's text as a flag: "1" or "true".
        /// </summary>
        public bool GetTextFlag()
        {
            string value = GetText(false);
            return value == "1" || value == "true";
        }

        /// <summary>
        /// Reads the text nodes after a start boundary, once; the node after them stays for the
        /// next move.
        /// </summary>
        private string ReadText()
        {
            if (textRead || kpe != ElementBoundary.Start)
            {
                return text;
            }
            textRead = true;
            if (reader.NodeType == XmlNodeType.Attribute)
            {
                reader.MoveToElement();
            }
            System.Text.StringBuilder content = null;
            while (reader.Read())
            {
                XmlNodeType type = reader.NodeType;
                if (type == XmlNodeType.Text || type == XmlNodeType.CDATA || type == XmlNodeType.Whitespace || type == XmlNodeType.SignificantWhitespace)
                {
                    (content ?? (content = new System.Text.StringBuilder())).Append(reader.Value);
                    continue;
                }
                pending = true;
                break;
            }
            text = content?.ToString();
            return text;
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
