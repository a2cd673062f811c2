using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An element of a part's XML in the JSON element form the part element readers take
    /// (JsonConverterBase): its local name as "n_", its attributes in order under their names as
    /// written ("r:id"; namespace declarations left out), and its children in "c_": the text
    /// itself when that is all the element holds, else a list of the child elements and texts.
    /// </summary>
    internal sealed class XmlElementForm
    {
        public XmlElementForm(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<KeyValuePair<string, string>> Attributes { get; } = new List<KeyValuePair<string, string>>();

        public List<object> Children { get; } = new List<object>();

        /// <summary>
        /// Reads the element the reader stands on, and ends on its end. A child element that
        /// take accepts (at its depth) is handed to it instead, and left out of the form; take
        /// must end on that child's end.
        /// </summary>
        public static XmlElementForm Read(XmlReader reader, Func<XmlReader, bool> take)
        {
            XmlElementForm node = new XmlElementForm(reader.LocalName);
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.Prefix == "xmlns" || reader.Name == "xmlns")
                    {
                        continue;
                    }
                    node.Attributes.Add(new KeyValuePair<string, string>(reader.Name, reader.Value));
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            if (reader.IsEmptyElement)
            {
                return node;
            }
            int depth = reader.Depth;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (take == null || !take(reader))
                        {
                            node.Children.Add(Read(reader, take));
                        }
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                    case XmlNodeType.SignificantWhitespace:
                        node.Children.Add(reader.Value);
                        break;
                    case XmlNodeType.EndElement:
                        if (reader.Depth == depth)
                        {
                            return node;
                        }
                        break;
                }
            }
            return node;
        }

        public string ToJson()
        {
            StringBuilder text = new StringBuilder();
            using (JsonTextWriter writer = new JsonTextWriter(new StringWriter(text, CultureInfo.InvariantCulture)))
            {
                Write(writer);
            }
            return text.ToString();
        }

        private void Write(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("n_");
            writer.WriteValue(Name);
            foreach (KeyValuePair<string, string> attribute in Attributes)
            {
                writer.WritePropertyName(attribute.Key);
                writer.WriteValue(attribute.Value);
            }
            if (Children.Count == 1 && Children[0] is string)
            {
                writer.WritePropertyName("c_");
                writer.WriteValue((string)Children[0]);
            }
            else if (Children.Count > 0)
            {
                writer.WritePropertyName("c_");
                writer.WriteStartArray();
                foreach (object child in Children)
                {
                    XmlElementForm element = child as XmlElementForm;
                    if (element != null)
                    {
                        element.Write(writer);
                    }
                    else
                    {
                        writer.WriteValue((string)child);
                    }
                }
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
        }
    }
}
