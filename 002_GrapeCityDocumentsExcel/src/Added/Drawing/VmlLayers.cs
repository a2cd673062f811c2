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
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A legacy drawing part (vmlDrawing): its top-level shape elements as read, and the layers
    /// of shapes the sheet keeps for it.
    /// </summary>
    internal class VmlDrawingDocument
    {
        public List<GrapeCity.Documents.Excel.AutoIo.VmlDrawing.VmlShapeElement> e = new List<GrapeCity.Documents.Excel.AutoIo.VmlDrawing.VmlShapeElement>();
        private Drawing.DrawingData layers = new Drawing.DrawingData();

        public Drawing.DrawingData Layers { get { return this.layers; } set { this.layers = value; } }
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
}
