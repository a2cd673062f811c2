/*
 * Writes a sheet's legacy VML drawing from one DrawingData in two forms: a JSON part element tree,
 * and VML markup. VmlShapeBuilder.g runs first and stamps relationship ids onto each shape's fill
 * picture (ap.az) and image data (av.srz). Build then walks the same layers and shapes and turns
 * each shape into an XmlElementForm tree through WriteShape and its helpers. It also collects one
 * relationship per stamped id whose picture has a media path. WriteContent serializes that tree as
 * JSON with the relationships appended, WriteXml walks it through WriteVml to put each element in
 * its namespace, and GetRelationships rebuilds the tree only to return the list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal static partial class VmlShapeBuilder
    {
        /// <summary>
        /// Numbers the pictures of a legacy drawing before its part is written: each picture a
        /// shape's fill or image data shows gets the relationship id ("rId1", "rId2" ...) the part
        /// writes it under (one picture shown twice keeps one id).
        /// </summary>
        public static void g(DrawingData data)
        {
            // Shared across every layer, so ids are numbered over the whole drawing, and fill
            // pictures and image data pictures draw from one counter.
            Dictionary<ImageSource2, string> ids = new Dictionary<ImageSource2, string>();
            foreach (DrawingLayer layer in data.e)
            {
                foreach (CommentShape shape in layer.i)
                {
                    // Null entries in a layer's shape list are skipped here and in Build alike, so
                    // both walks see the same shapes.
                    if (shape == null)
                    {
                        continue;
                    }
                    // Only a fill that has a picture (ba) gets an id; otherwise az is left as it
                    // was, and Build's AddPicture skips a null id.
                    if (shape.ap != null && shape.ap.ba != null)
                    {
                        shape.ap.az = PictureId(ids, shape.ap.ba);
                    }
                    // A picture used as a fill on one shape and as image data on another receives
                    // the same id, because both look it up in the same dictionary.
                    if (shape.av != null && shape.av.k != null)
                    {
                        shape.av.srz = PictureId(ids, shape.av.k);
                    }
                }
            }
        }

        private static string PictureId(Dictionary<ImageSource2, string> ids, ImageSource2 image)
        {
            string id;
            // Example: pictures A, B, A give rId1, rId2, rId1, since a new id is the count of
            // distinct pictures seen so far plus one; ids never skip or repeat within one call of
            // g. Pictures count as the same when they are equal as ImageSource2 dictionary keys.
            if (!ids.TryGetValue(image, out id))
            {
                id = "rId" + (ids.Count + 1).ToString(CultureInfo.InvariantCulture);
                ids.Add(image, id);
            }
            return id;
        }
    }
}

namespace GrapeCity.Documents.Excel.Writer
{
    /// <summary>
    /// A sheet's legacy drawing part of the JSON package ("drawings/vmlDrawingN.json"): the xml
    /// element of its VML shapes (comments, controls, header/footer pictures, auto shapes) in the
    /// part element form, with the pictures its shapes show as the part's relationships under
    /// "rels" (kept once each in the save's media). The attributes are written under the names
    /// the VML drawing reader takes them by (<see cref="VmlDocumentReader.AttributeLetters"/>, the
    /// client data entries by their names), so the part reads back into the same shapes.
    /// </summary>
    internal class VmlDrawingPart2 : ExportPart, IXlsxPart
    {
        /// <summary>
        /// Written as the Type of every picture relationship this part produces.
        /// </summary>
        private const string ImageRelationship = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image";

        private readonly DrawingData data;

        public VmlDrawingPart2(DrawingData data, WorkbookExportContext context)
            : base("xml", context)
        {
            this.data = data;
        }

        public override bool IsStreamBased => true;

        public override void WriteContent(Stream stream)
        {
            // Filled by Build as a side effect; each entry is { id, type, target, mode }.
            List<string[]> relationships = new List<string[]>();
            XmlElementForm root = Build(relationships);
            StringBuilder json = new StringBuilder(root.ToJson());
            if (relationships.Count > 0)
            {
                XmlElementForm rels = new XmlElementForm(XmlNames.RelationshipsElement);
                foreach (string[] relationship in relationships)
                {
                    XmlElementForm item = new XmlElementForm("Relationship");
                    // Only the first three entries are written; the fourth (mode) is always null
                    // as AddPicture builds it.
                    Attribute(item, "Id", relationship[0]);
                    Attribute(item, "Type", relationship[1]);
                    Attribute(item, "Target", relationship[2]);
                    rels.Children.Add(item);
                }
                // Drops the last character of the root's JSON and adds the relationships member
                // before a new closing brace, so the root element and its relationships sit in one
                // JSON object; this needs the root's JSON text to end with its closing brace. With
                // no relationships the root's JSON is written unchanged.
                json.Length--;
                json.Append(",\"").Append(XmlNames.RelsSuffix).Append("\":").Append(rels.ToJson()).Append('}');
            }
            // UTF-8 without a byte order mark, so the stream starts directly with the JSON text.
            byte[] text = new UTF8Encoding(false).GetBytes(json.ToString());
            stream.Write(text, 0, text.Length);
        }

        /// <summary>
        /// The part as VML markup (a package's legacy drawing part): the same elements, each in
        /// its namespace (v: the shapes and their fill, stroke, shadow, path, text box and picture;
        /// o: the lock; x: the client data and its entries; the text box's div in none).
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // The relationship list is discarded here; the markup refers to pictures only through
            // the o:relid ids already stamped on the shapes.
            WriteVml(writer, Build(new List<string[]>()), true);
        }

        /// <summary>The part's relationships (id, type, target, mode), as <see cref="WriteContent(Stream)"/> writes them.</summary>
        public IEnumerable<string[]> GetRelationships()
        {
            // Runs the whole Build again just to gather the relationships, so it gives the same
            // ids and targets as WriteContent as long as the data and the image registry do not
            // change in between.
            List<string[]> relationships = new List<string[]>();
            Build(relationships);
            return relationships;
        }

        private const string VmlNamespace = "urn:schemas-microsoft-com:vml";

        private const string OfficeNamespace = "urn:schemas-microsoft-com:office:office";

        private const string ExcelNamespace = "urn:schemas-microsoft-com:office:excel";

        private static void WriteVml(XmlWriter writer, XmlElementForm element, bool root)
        {
            // Only the outermost element declares the v, o and x prefixes; every nested element
            // and prefixed attribute reuses these declarations.
            if (root)
            {
                writer.WriteStartElement(element.Name);
                writer.WriteAttributeString("xmlns", "v", null, VmlNamespace);
                writer.WriteAttributeString("xmlns", "o", null, OfficeNamespace);
                writer.WriteAttributeString("xmlns", "x", null, ExcelNamespace);
            }
            else if (element.Name == "div")
            {
                // Written with no prefix and no namespace, like the root.
                writer.WriteStartElement(element.Name);
            }
            else if (element.Name == "lock")
            {
                writer.WriteStartElement("o", element.Name, OfficeNamespace);
            }
            else if (element.Name == "ClientData" || char.IsUpper(element.Name[0]))
            {
                // Client data entries are all named with a capital letter (MoveWithCells, Anchor,
                // ListItem ...), so any capitalized name lands in the x namespace; every
                // lower-case name other than div and lock becomes a v element.
                writer.WriteStartElement("x", element.Name, ExcelNamespace);
            }
            else
            {
                writer.WriteStartElement("v", element.Name, VmlNamespace);
            }
            foreach (KeyValuePair<string, string> attribute in element.Attributes)
            {
                // Keys such as "o:spid" or "v:ext" carry their prefix: "v" maps to the VML
                // namespace and any other prefix to the Office namespace, while unprefixed keys
                // like "style" get no namespace.
                int colon = attribute.Key.IndexOf(':');
                if (colon < 0)
                {
                    writer.WriteAttributeString(attribute.Key, attribute.Value);
                    continue;
                }
                string prefix = attribute.Key.Substring(0, colon);
                writer.WriteAttributeString(prefix, attribute.Key.Substring(colon + 1), prefix == "v" ? VmlNamespace : OfficeNamespace, attribute.Value);
            }
            foreach (object child in element.Children)
            {
                if (child is XmlElementForm form)
                {
                    WriteVml(writer, form, false);
                }
                else
                {
                    // Non-element children are the strings added by Entry and WriteTextBox,
                    // written as escaped text.
                    writer.WriteString((string)child);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>The xml element of the part; the pictures' relationships are added to the list.</summary>
        private XmlElementForm Build(List<string[]> relationships)
        {
            XmlElementForm root = new XmlElementForm("xml");
            // Relationship ids already added, so a picture shared by several shapes (one id from
            // g) gets a single relationship.
            HashSet<string> ids = new HashSet<string>();
            // Distinct shape types in use: one shapetype element is written per type, however many
            // shapes use it.
            HashSet<int> types = new HashSet<int>();
            List<XmlElementForm> shapes = new List<XmlElementForm>();
            foreach (DrawingLayer layer in this.data.e)
            {
                foreach (CommentShape shape in layer.i)
                {
                    if (shape == null)
                    {
                        continue;
                    }
                    // A shape's own kind wins, and DrawingKind.Empty falls back to its layer's g.
                    // Example: a shape of kind Empty in a layer of CommentsVmlDrawing gets type
                    // 202 and refers to the shapetype "_x0000_t202".
                    int type = ShapeType(shape.ac != DrawingKind.Empty ? shape.ac : layer.g);
                    types.Add(type);
                    shapes.Add(WriteShape(shape, type));
                    if (shape.ap != null && shape.ap.ba != null)
                    {
                        // Reads the id that g stamped; if g has not run, the id is null and no
                        // relationship is added.
                        AddPicture(relationships, ids, shape.ap.az, shape.ap.ba);
                    }
                    if (shape.av != null && shape.av.k != null)
                    {
                        AddPicture(relationships, ids, shape.av.srz, shape.av.k);
                    }
                }
            }
            foreach (int type in types)
            {
                XmlElementForm shapeType = new XmlElementForm("shapetype");
                // Each shape's type attribute points to this id with a leading '#' (see
                // WriteShape).
                Attribute(shapeType, "id", "_x0000_t" + type.ToString(CultureInfo.InvariantCulture));
                Attribute(shapeType, "coordsize", "21600,21600");
                Attribute(shapeType, "o:spt", type.ToString(CultureInfo.InvariantCulture));
                root.Children.Add(shapeType);
            }
            // Shapes are held back and appended after the shapetypes, so every shapetype comes
            // before the shapes that reference it.
            foreach (XmlElementForm shape in shapes)
            {
                root.Children.Add(shape);
            }
            return root;
        }

        /// <summary>Only pictures whose data is kept get a relationship; an id is written once.</summary>
        private void AddPicture(List<string[]> relationships, HashSet<string> ids, string id, ImageSource2 image)
        {
            // With no export parent, or no stored media for this picture, path is null and the
            // picture gets no relationship.
            string path = base.Parent == null ? null : base.Parent.ImageRegistry.GetImagePath(image);
            if (id != null && path != null && ids.Add(id))
            {
                // The target goes one level up from the part to the media path.
                relationships.Add(new[] { id, ImageRelationship, "../" + path, null });
            }
        }

        /// <summary>The shape type (o:spt) by which the reader puts a shape in its drawing again.</summary>
        private static int ShapeType(DrawingKind kind)
        {
            switch (kind)
            {
                case DrawingKind.CommentsVmlDrawing:
                    return 202;
                case DrawingKind.ControlVmlDrawing:
                    return 201;
                case DrawingKind.GraphicVmlDrawing:
                    return 75;
                default:
                    // Every other kind, Empty included, gets shape type 1.
                    return 1;
            }
        }

        private static XmlElementForm WriteShape(CommentShape shape, int type)
        {
            // Attribute skips null values, so any unset string member leaves its attribute out.
            XmlElementForm element = new XmlElementForm("shape");
            Attribute(element, "id", shape.aa);
            Attribute(element, "o:spid", shape.ab);
            Attribute(element, "type", "#_x0000_t" + type.ToString(CultureInfo.InvariantCulture));
            Attribute(element, "style", Style(shape.ao));
            Attribute(element, "fillcolor", shape.ae);
            Attribute(element, "o:insetmode", shape.ag);
            // Only the off state of filled and stroked is written, as "f".
            if (!shape.ai)
            {
                Attribute(element, "filled", "f");
            }
            Attribute(element, "strokecolor", shape.af);
            if (shape.an != null)
            {
                Attribute(element, "strokeweight", Length(shape.an));
            }
            if (!shape.aj)
            {
                Attribute(element, "stroked", "f");
            }
            // Children go in a fixed order: fill, stroke, shadow, path, lock, textbox, imagedata,
            // ClientData.
            if (shape.ap != null)
            {
                element.Children.Add(WriteFill(shape.ap));
            }
            if (shape.u != null)
            {
                // u is a nullable LineStyleData. Each of its members is written only when it
                // differs from the value it is compared against here (single, solid, 0).
                LineStyleData stroke = shape.u.Value;
                XmlElementForm child = new XmlElementForm("stroke");
                if (stroke.b != StrokeDashType.single)
                {
                    Attribute(child, "linestyle", stroke.b.ToString());
                }
                if (stroke.a != FillType2.solid)
                {
                    Attribute(child, "dashstyle", stroke.a.ToString());
                }
                if (stroke.c != 0)
                {
                    // Written as the number followed by "f", e.g. 5 gives "5f".
                    Attribute(child, "opacity", stroke.c.ToString(CultureInfo.InvariantCulture) + "f");
                }
                element.Children.Add(child);
            }
            if (shape.ar != null)
            {
                XmlElementForm child = new XmlElementForm("shadow");
                Attribute(child, "color", shape.ar.e);
                Attribute(child, "on", shape.ar.f);
                element.Children.Add(child);
            }
            if (shape.am != null)
            {
                XmlElementForm child = new XmlElementForm("path");
                Attribute(child, "o:connecttype", shape.am.e);
                element.Children.Add(child);
            }
            if (shape.aq != null)
            {
                XmlElementForm child = new XmlElementForm("lock");
                // A prefixed attribute on an o:lock element; WriteVml puts "v:ext" in the VML
                // namespace.
                Attribute(child, "v:ext", shape.aq.ssd);
                if (shape.aq.c)
                {
                    Attribute(child, "rotation", "t");
                }
                if (!shape.aq.l)
                {
                    Attribute(child, "text", "f");
                }
                element.Children.Add(child);
            }
            if (shape.@as != null)
            {
                element.Children.Add(WriteTextBox(shape.@as));
            }
            // imagedata appears only once g has stamped an id, and its o:relid equals the id
            // AddPicture writes as a relationship.
            if (shape.av != null && shape.av.srz != null)
            {
                XmlElementForm child = new XmlElementForm("imagedata");
                Attribute(child, "o:relid", shape.av.srz);
                Attribute(child, "o:title", shape.av.b);
                element.Children.Add(child);
            }
            if (shape.at != null)
            {
                element.Children.Add(WriteClientData(shape.at));
            }
            return element;
        }

        private static XmlElementForm WriteFill(FillData fill)
        {
            XmlElementForm element = new XmlElementForm("fill");
            // Default values are left out: solid type, negative opacity, zero angle, method none,
            // rotate off.
            if (fill.ac != Drawing.FillKind.solid)
            {
                Attribute(element, "type", fill.ac.ToString());
            }
            Attribute(element, "color", fill.ae);
            if (fill.af >= 0)
            {
                Attribute(element, "opacity", fill.af.ToString(CultureInfo.InvariantCulture) + "f");
            }
            Attribute(element, "color2", fill.ag);
            Attribute(element, "colors", fill.an);
            if (fill.ao != 0d)
            {
                Attribute(element, "angle", fill.ao.ToString(CultureInfo.InvariantCulture));
            }
            Attribute(element, "focus", fill.aq);
            Attribute(element, "focusposition", fill.@as);
            if (fill.at != ShadowType.none)
            {
                Attribute(element, "method", fill.at.ToString());
            }
            Attribute(element, "o:title", fill.av);
            Attribute(element, "o:opacity2", fill.aw);
            if (fill.ay)
            {
                Attribute(element, "rotate", "t");
            }
            // az is the id stamped by g; it stays null when the fill has no picture, and then
            // o:relid is omitted.
            Attribute(element, "o:relid", fill.az);
            return element;
        }

        private static XmlElementForm WriteTextBox(MarginData margins)
        {
            XmlElementForm element = new XmlElementForm("textbox");
            Attribute(element, "style", margins.i);
            // inset is written only when all four parts are present, joined in k, l, m, n order,
            // e.g. "1pt,2pt,3pt,4pt".
            if (margins.k != null && margins.l != null && margins.m != null && margins.n != null)
            {
                Attribute(element, "inset", margins.k + "," + margins.l + "," + margins.m + "," + margins.n);
            }
            // The div is always present, and is empty when p or p.h is null.
            XmlElementForm div = new XmlElementForm("div");
            Attribute(div, "style", margins.j);
            if (margins.p != null && margins.p.h != null)
            {
                div.Children.Add(margins.p.h);
            }
            element.Children.Add(div);
            return element;
        }

        /// <summary>
        /// x:ClientData, the inverse of the reader's entries: a flag the reader sets by the entry's
        /// presence is written as an empty entry when it holds that value; a value only when it is
        /// set (or, for Locked and PrintObject that are on unless written, when it is off).
        /// </summary>
        private static XmlElementForm WriteClientData(AnchorData anchor)
        {
            XmlElementForm element = new XmlElementForm("ClientData");
            Attribute(element, "ObjectType", anchor.au);
            if (!anchor.be)
            {
                Entry(element, "MoveWithCells", null);
            }
            if (!anchor.bf)
            {
                Entry(element, "SizeWithCells", null);
            }
            // The anchor entry holds whatever text av.Serialize returns.
            if (anchor.av != null)
            {
                Entry(element, "Anchor", anchor.av.Serialize());
            }
            if (!anchor.bc)
            {
                Entry(element, "Locked", "False");
            }
            if (anchor.bd)
            {
                Entry(element, "LockText", "True");
            }
            // AutoFill is always written, as True or False, unlike the other flags.
            Entry(element, "AutoFill", anchor.aw ? "True" : "False");
            if (anchor.ax != HorizontalAlignment.General)
            {
                Entry(element, "TextHAlign", anchor.ax.ToString());
            }
            if (anchor.ay != VerticalAlignment.Top)
            {
                Entry(element, "TextVAlign", anchor.ay.ToString());
            }
            // Row, Column and the other Number entries are written only when the int? has a value.
            Number(element, "Row", anchor.az);
            Number(element, "Column", anchor.ba);
            if (anchor.bb)
            {
                Entry(element, "Visible", null);
            }
            if (!anchor.bg)
            {
                Entry(element, "PrintObject", "False");
            }
            Text(element, "FmlaMacro", anchor.bh);
            if (anchor.bi)
            {
                Entry(element, "AutoLine", "True");
            }
            Text(element, "FmlaLink", anchor.bw);
            Text(element, "FmlaPict", anchor.at);
            Text(element, "FmlaRange", anchor.bx);
            // Checked is left out at 0 and otherwise written as its invariant number.
            if (anchor.by != 0)
            {
                Entry(element, "Checked", anchor.by.ToString(CultureInfo.InvariantCulture));
            }
            Number(element, "Val", anchor.bt);
            Number(element, "Min", anchor.bu);
            Number(element, "Max", anchor.bv);
            Number(element, "Inc", anchor.bs);
            Number(element, "Page", anchor.br);
            Number(element, "Dx", anchor.bq);
            Number(element, "Sel", anchor.bp);
            if (anchor.bo)
            {
                Entry(element, "NoThreeD", null);
            }
            if (anchor.bz)
            {
                Entry(element, "FirstButton", null);
            }
            if (anchor.ca)
            {
                Entry(element, "Horiz", null);
            }
            if (anchor.bm != Forms.ListSelectionMode.Single)
            {
                Entry(element, "SelType", anchor.bm.ToString());
            }
            Text(element, "LCT", anchor.bl);
            Text(element, "DropStyle", anchor.bk);
            Number(element, "DropLines", anchor.bj);
            Text(element, "CF", anchor.cb);
            if (anchor.cc)
            {
                Entry(element, "AutoPict", null);
            }
            if (anchor.cd)
            {
                Entry(element, "DDE", null);
            }
            if (anchor.ce)
            {
                Entry(element, "Camera", null);
            }
            if (anchor.ch)
            {
                Entry(element, "Cancel", null);
            }
            if (anchor.ci)
            {
                Entry(element, "Default", null);
            }
            if (anchor.cj)
            {
                Entry(element, "Dismiss", null);
            }
            if (anchor.ck)
            {
                Entry(element, "Help", null);
            }
            // MultiSel joins cl with commas, e.g. 1 and 3 give "1,3"; cl and cg are enumerated
            // unconditionally, so both must be non-null.
            if (anchor.cl.Count > 0)
            {
                Entry(element, "MultiSel", string.Join(",", anchor.cl));
            }
            // One ListItem entry per item, in cg's order.
            foreach (string item in anchor.cg)
            {
                Entry(element, "ListItem", item);
            }
            return element;
        }

        private static void Entry(XmlElementForm element, string name, string text)
        {
            // A null text gives an empty element, which is how presence-only flags are written;
            // other entries hold their value as a text child.
            XmlElementForm entry = new XmlElementForm(name);
            if (text != null)
            {
                entry.Children.Add(text);
            }
            element.Children.Add(entry);
        }

        private static void Text(XmlElementForm element, string name, string text)
        {
            if (text != null)
            {
                Entry(element, name, text);
            }
        }

        private static void Number(XmlElementForm element, string name, int? value)
        {
            if (value != null)
            {
                Entry(element, name, value.Value.ToString(CultureInfo.InvariantCulture));
            }
        }

        private static void Attribute(XmlElementForm element, string name, string value)
        {
            if (value != null)
            {
                element.Attributes.Add(new KeyValuePair<string, string>(name, value));
            }
        }

        private static string Length(FontSizeParser length)
        {
            // Example: c = 12.5 with d null gives "12.5pt"; when d is set it replaces "pt".
            return length.c.ToString(CultureInfo.InvariantCulture) + (length.d ?? "pt");
        }

        /// <summary>The shape's style, the entries <see cref="VmlValueConverter.ParseStyle"/> reads.</summary>
        private static string Style(PlacementData style)
        {
            if (style == null)
            {
                return null;
            }
            StringBuilder text = new StringBuilder();
            // position is always written (absolute when m is null), and z-index always follows the
            // margins and size.
            text.Append("position:").Append(style.m ?? "absolute");
            if (style.n != null)
            {
                text.Append(";margin-left:").Append(Length(style.n));
            }
            if (style.o != null)
            {
                text.Append(";margin-top:").Append(Length(style.o));
            }
            if (style.p != null)
            {
                text.Append(";width:").Append(Length(style.p));
            }
            if (style.q != null)
            {
                text.Append(";height:").Append(Length(style.q));
            }
            text.Append(";z-index:").Append(style.r.ToString(CultureInfo.InvariantCulture));
            // Only l false adds visibility:hidden. Example: margins 10pt and 20pt, no size, r = 1,
            // l true give "position:absolute;margin-left:10pt;margin-top:20pt;z-index:1".
            if (!style.l)
            {
                text.Append(";visibility:hidden");
            }
            if (style.s != null)
            {
                text.Append(";mso-wrap-style:").Append(style.s);
            }
            if (style.u != null)
            {
                text.Append(";layout-flow:").Append(style.u);
            }
            if (style.v != null)
            {
                text.Append(";mso-layout-flow-alt:").Append(style.v);
            }
            return text.ToString();
        }
    }
}
