// The shape code of another version names a VML drawing layer ShapeLookup (g kind, i shapes,
// FindById): it is DrawingLayer.
global using ShapeLookup = GrapeCity.Documents.Excel.Drawing.DrawingLayer;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The legacy shapes of one VML drawing of a sheet (comments, controls, header/footer
    /// pictures, linked pictures): its kind and its shapes in order.
    /// </summary>
    internal class DrawingLayer
    {
        /// <summary>the kind of drawing</summary>
        public DrawingKind g;
        /// <summary>the shapes</summary>
        public List<CommentShape> i = new List<CommentShape>();

        public DrawingKind Kind { get { return this.g; } set { this.g = value; } }

        public List<CommentShape> Shapes { get { return this.i; } set { this.i = value; } }

        /// <summary>The shape of the layer with the given id ("_x0000_s1025"), or null.</summary>
        public CommentShape FindById(string id)
        {
            foreach (CommentShape shape in this.i)
            {
                if (shape != null && shape.aa == id)
                {
                    return shape;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A sheet's form control parts in the x14 controls extension (mc:AlternateContent with the
    /// x14 choice, c) and outside it (d). Enumerated, it gives the controls of the choice and then
    /// those outside it (the fallback repeats the choice for readers without x14, so it is not
    /// counted again).
    /// </summary>
    internal class ControlExtensionList : IEnumerable<ChartItem>
    {
        public Pair<ChartItemCollection> c;
        public ChartItemCollection d;

        public IEnumerator<ChartItem> GetEnumerator()
        {
            if (this.c != null && this.c.First != null)
            {
                foreach (ChartItem item in this.c.First)
                {
                    yield return item;
                }
            }
            if (this.d != null)
            {
                foreach (ChartItem item in this.d)
                {
                    yield return item;
                }
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>Removes the controls with the given shape ids from both lists.</summary>
        public void RemoveControls(HashSet<int> ids)
        {
            if (this.c != null)
            {
                this.c.First?.RemoveIds(ids);
                this.c.Second?.RemoveIds(ids);
            }
            this.d?.RemoveIds(ids);
        }
    }

    /// <summary>
    /// The VML drawings of a sheet as read from its legacy drawing part: the layers, one a kind,
    /// and whether the part held controls (f), pictures of the header and footer (g) and
    /// comments (h).
    /// </summary>
    internal class DrawingData
    {
        public List<DrawingLayer> e = new List<DrawingLayer>();
        public bool f;
        public bool g;
        public bool h;

        public List<DrawingLayer> Items { get { return this.e; } set { this.e = value; } }

        /// <summary>
        /// A copy for a copied sheet: the same flags, and each layer a new layer of the same kind
        /// with its own list of the same shapes.
        /// </summary>
        public DrawingData Clone()
        {
            DrawingData copy = new DrawingData { f = this.f, g = this.g, h = this.h };
            foreach (DrawingLayer layer in this.e)
            {
                copy.e.Add(new DrawingLayer { g = layer.g, i = new List<CommentShape>(layer.i) });
            }
            return copy;
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A legacy drawing part (vmlDrawing): its top-level shape elements as read, and the layers
    /// of shapes the sheet keeps for it.
    /// </summary>
    internal partial class VmlDrawingDocument
    {
        public List<GrapeCity.Documents.Excel.AutoIo.VmlDrawing.VmlShapeElement> e = new List<GrapeCity.Documents.Excel.AutoIo.VmlDrawing.VmlShapeElement>();
        private Drawing.DrawingData layers = new Drawing.DrawingData();

        public Drawing.DrawingData Layers { get { return this.layers; } set { this.layers = value; } }
    }

    /// <summary>
    /// The VML drawing of a sheet's header and footer pictures (a layer of graphic shapes, one a
    /// picture), kept with the page setup.
    /// </summary>
    internal class ControlModel
    {
        public Drawing.DrawingData b = new Drawing.DrawingData();
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.VmlDrawing
{
    /// <summary>
    /// A shape element of a legacy drawing part as read (v:shape, v:rect ...): its attributes as
    /// written and its child elements.
    /// </summary>
    internal class VmlShapeElement
    {
        /// <summary>the drawing kind the shape belongs to (o:spt, type)</summary>
        public string k;
        /// <summary>style</summary>
        public string l;
        /// <summary>fillcolor</summary>
        public string m;
        /// <summary>filled</summary>
        public string n;
        /// <summary>strokecolor</summary>
        public string o;
        /// <summary>strokeweight</summary>
        public string p;
        /// <summary>stroked</summary>
        public string q;
        /// <summary>o:insetmode</summary>
        public string r;
        /// <summary>o:spid</summary>
        public string s;
        /// <summary>the child elements (fill, stroke, shadow, path, textbox, imagedata, ClientData ...)</summary>
        public List<VmlElement> t = new List<VmlElement>();
        /// <summary>id</summary>
        public string u;
        /// <summary>the element's local name</summary>
        public string v;
    }

    /// <summary>
    /// A child element of a VML shape as read (v:fill, v:stroke, v:shadow, v:path, o:lock,
    /// v:textbox, v:imagedata, x:ClientData ...): its local name (at), its attributes as written
    /// under the reader's letters, and its own child options (ap: the x:ClientData entries, the
    /// text box's div).
    /// </summary>
    internal class VmlElement
    {
        /// <summary>the local name</summary>
        public string at;
        /// <summary>the relationship id of a link</summary>
        public string f;
        /// <summary>the target of a link</summary>
        public string h;
        public string t;
        public string u;
        public string v;
        public string x;
        public string y;
        public string z;
        public string aa;
        public string ab;
        public string ac;
        public string ad;
        public string af;
        public string ah;
        public string ai;
        public string aj;
        public string ak;
        public string al;
        public string am;
        public string an;
        public string ao;
        public string aq;
        public string ar;
        public string @as;
        public string au;
        /// <summary>the child options</summary>
        public List<VmlOption> ap = new List<VmlOption>();
    }

    /// <summary>
    /// A child of a VML element as read: its local name (ar), its text (ap) and its values, one
    /// for each comma-separated item (aq).
    /// </summary>
    internal class VmlOption
    {
        public string ar;
        public string ap;
        public List<VmlListItemOption> aq = new List<VmlListItemOption>();
    }

    /// <summary>One value of a VML option as written, e.g. "3" of x:Row or "1, 15, 0, 2" split.</summary>
    internal class VmlListItemOption
    {
        public string d;

        /// <summary>The value as a whole number, or null when it is none.</summary>
        public int? e()
        {
            int value;
            if (this.d != null && int.TryParse(this.d.Trim(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return null;
        }
    }

    /// <summary>A group of a legacy drawing part as read (v:group): its child elements (f).</summary>
    internal class VmlShapeGroup
    {
        public List<VmlElement> f = new List<VmlElement>();
    }
}
