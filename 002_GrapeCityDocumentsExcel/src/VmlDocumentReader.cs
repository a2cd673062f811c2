using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo.VmlDrawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    internal partial class VmlDrawingDocument
    {
        /// <summary>
        /// The relationships of the part (its "rels"): each one's id (f) and target (h), by which
        /// the VML drawing reader finds the pictures its shapes' fills and image data name.
        /// </summary>
        public VmlShapeGroup f = new VmlShapeGroup();
    }

    /// <summary>
    /// Reads a legacy drawing part of the JSON package (drawings/vmlDrawingN.json, the part
    /// element form: "n_" the local name, the attributes under their names as written, "c_" the
    /// children or the text, "rels" the part's relationships) into a <see cref="VmlDrawingDocument"/>
    /// (<see cref="Document"/>): its top-level elements as shape elements and its relationships. The
    /// attributes of a shape's child elements go under the letters the VML drawing reader reads
    /// (<see cref="AttributeLetters"/>); the children of a child (x:ClientData's entries, the text
    /// box's div) become its options: their local name, their style and their text.
    /// </summary>
    internal class VmlDocumentReader
    {
        /// <summary>
        /// The attribute of a VML child element each letter of <see cref="VmlElement"/> holds, as
        /// the VML drawing reader takes them (v:fill type ad, color ao, opacity aq, color2 u,
        /// colors z, angle y, focus ac, focusposition ab, method aa, o:title as, o:opacity2 v,
        /// rotate x, o:relid ar; v:stroke linestyle af, dashstyle ah; v:shadow on ai; o:lock
        /// v:ext au, rotation aj, text ak; v:textbox style al, inset am; x:ClientData ObjectType
        /// an; v:path o:connecttype t). <see cref="VmlDrawingPart2"/> writes them back under the
        /// same names.
        /// </summary>
        public static readonly KeyValuePair<string, string>[] AttributeLetters =
        {
            new KeyValuePair<string, string>("type", "ad"),
            new KeyValuePair<string, string>("color", "ao"),
            new KeyValuePair<string, string>("opacity", "aq"),
            new KeyValuePair<string, string>("color2", "u"),
            new KeyValuePair<string, string>("colors", "z"),
            new KeyValuePair<string, string>("angle", "y"),
            new KeyValuePair<string, string>("focus", "ac"),
            new KeyValuePair<string, string>("focusposition", "ab"),
            new KeyValuePair<string, string>("method", "aa"),
            new KeyValuePair<string, string>("o:title", "as"),
            new KeyValuePair<string, string>("o:opacity2", "v"),
            new KeyValuePair<string, string>("rotate", "x"),
            new KeyValuePair<string, string>("o:relid", "ar"),
            new KeyValuePair<string, string>("linestyle", "af"),
            new KeyValuePair<string, string>("dashstyle", "ah"),
            new KeyValuePair<string, string>("on", "ai"),
            new KeyValuePair<string, string>("v:ext", "au"),
            new KeyValuePair<string, string>("rotation", "aj"),
            new KeyValuePair<string, string>("text", "ak"),
            new KeyValuePair<string, string>("style", "al"),
            new KeyValuePair<string, string>("inset", "am"),
            new KeyValuePair<string, string>("ObjectType", "an"),
            new KeyValuePair<string, string>("o:connecttype", "t"),
        };

        private VmlDrawingDocument document;

        /// <summary>The document read (null before <see cref="Read"/>).</summary>
        public VmlDrawingDocument Document
        {
            get { return this.document; }
        }

        /// <summary>Reads the part.</summary>
        public void Read(Stream stream)
        {
            JObject root;
            using (StreamReader text = new StreamReader(stream))
            using (JsonTextReader reader = new JsonTextReader(text))
            {
                reader.DateParseHandling = DateParseHandling.None;
                root = JObject.Load(reader);
            }
            VmlDrawingDocument read = new VmlDrawingDocument();
            foreach (JObject element in Children(root))
            {
                read.e.Add(ReadShape(element));
            }
            JObject rels = root[XmlNames.RelsSuffix] as JObject;
            if (rels != null)
            {
                foreach (JObject relationship in Children(rels))
                {
                    read.f.f.Add(new VmlElement
                    {
                        at = Text(relationship, XmlNames.NodePrefix),
                        f = Text(relationship, "Id"),
                        h = Text(relationship, "Target")
                    });
                }
            }
            this.document = read;
        }

        private static VmlShapeElement ReadShape(JObject element)
        {
            VmlShapeElement shape = new VmlShapeElement
            {
                v = Text(element, XmlNames.NodePrefix),
                u = Text(element, "id"),
                k = Text(element, "type"),
                l = Text(element, "style"),
                m = Text(element, "fillcolor"),
                n = Text(element, "filled"),
                o = Text(element, "strokecolor"),
                p = Text(element, "strokeweight"),
                q = Text(element, "stroked"),
                r = Text(element, "o:insetmode"),
                s = Text(element, "o:spid")
            };
            foreach (JObject child in Children(element))
            {
                shape.t.Add(ReadElement(child));
            }
            return shape;
        }

        private static VmlElement ReadElement(JObject element)
        {
            VmlElement read = new VmlElement { at = Text(element, XmlNames.NodePrefix) };
            foreach (KeyValuePair<string, string> letter in AttributeLetters)
            {
                string value = Text(element, letter.Key);
                if (value != null)
                {
                    SetLetter(read, letter.Value, value);
                }
            }
            foreach (JObject child in Children(element))
            {
                VmlOption option = new VmlOption { ar = Text(child, XmlNames.NodePrefix), ap = Text(child, "style") };
                string value = InnerText(child);
                if (!string.IsNullOrEmpty(value))
                {
                    option.aq.Add(new VmlListItemOption { d = value });
                }
                read.ap.Add(option);
            }
            return read;
        }

        /// <summary>Sets the letter of the element (one of <see cref="AttributeLetters"/>' letters).</summary>
        private static void SetLetter(VmlElement element, string letter, string value)
        {
            switch (letter)
            {
                case "t": element.t = value; break;
                case "u": element.u = value; break;
                case "v": element.v = value; break;
                case "x": element.x = value; break;
                case "y": element.y = value; break;
                case "z": element.z = value; break;
                case "aa": element.aa = value; break;
                case "ab": element.ab = value; break;
                case "ac": element.ac = value; break;
                case "ad": element.ad = value; break;
                case "af": element.af = value; break;
                case "ah": element.ah = value; break;
                case "ai": element.ai = value; break;
                case "aj": element.aj = value; break;
                case "ak": element.ak = value; break;
                case "al": element.al = value; break;
                case "am": element.am = value; break;
                case "an": element.an = value; break;
                case "ao": element.ao = value; break;
                case "aq": element.aq = value; break;
                case "ar": element.ar = value; break;
                case "as": element.@as = value; break;
                case "au": element.au = value; break;
            }
        }

        /// <summary>The child elements of an element ("c_" when it is a list; a text holds none).</summary>
        private static IEnumerable<JObject> Children(JObject element)
        {
            JArray children = element[XmlNames.ColorPrefix] as JArray;
            if (children == null)
            {
                yield break;
            }
            foreach (JToken child in children)
            {
                JObject item = child as JObject;
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>The text of an element: "c_" when it is a text, else its texts in order.</summary>
        private static string InnerText(JObject element)
        {
            JToken children = element[XmlNames.ColorPrefix];
            if (children == null)
            {
                return null;
            }
            if (children.Type == JTokenType.String)
            {
                return (string)children;
            }
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            if (children is JArray list)
            {
                foreach (JToken child in list)
                {
                    if (child.Type == JTokenType.String)
                    {
                        text.Append((string)child);
                    }
                }
            }
            return text.ToString();
        }

        private static string Text(JObject element, string name)
        {
            JToken value = element[name];
            return value == null || value.Type == JTokenType.Null ? null : value.ToString();
        }
    }
}
