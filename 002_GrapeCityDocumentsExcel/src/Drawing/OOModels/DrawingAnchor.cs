
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// An anchor of a sheet's (or a chart's) drawing part: what it holds (a shape a, a group b, a
    /// graphic frame c, a connector e, a picture v, or alternate content w), its client data (x:
    /// locked, printed), how the shape follows its cells (m moves, n sizes with them), whether it
    /// prints (o) and is transparent (p), the JSON form's data (q) and extensions (r) kept with it,
    /// the JSON form's dynamic move and size (aa, ab), and whether the writer leaves it out (d).
    /// An anchor read from content the reader does not know keeps that content (OOContent) and is
    /// written back as it came (Unrecognized). The kinds of anchors derive from it and name their
    /// corners with letters of their own (a two-cell anchor's c and e are its from and to).
    /// </summary>
    internal class DrawingAnchor
    {
        /// <summary>sp</summary>
        public ShapeBody a;
        /// <summary>grpSp</summary>
        public GroupNode b;
        /// <summary>graphicFrame</summary>
        public GraphicFrame c;
        /// <summary>left out when the drawing part is written</summary>
        public bool d;
        /// <summary>cxnSp</summary>
        public ConnectorData e;
        /// <summary>pic</summary>
        public Picture2 v;
        /// <summary>mc:AlternateContent</summary>
        public AlternateContentShape w;
        /// <summary>clientData</summary>
        public ClientData x;
        /// <summary>the JSON form's showHandle (the shape's hv)</summary>
        public bool m = true;
        /// <summary>the JSON form's allowRotate (the shape's hu)</summary>
        public bool n = true;
        /// <summary>the JSON form's allowMove (the shape's hx)</summary>
        public bool? o;
        /// <summary>the JSON form's isFloatingObject (the shape's hy)</summary>
        public bool? p;
        /// <summary>the JSON form's formulaItems (the shape's ib)</summary>
        public object q;
        /// <summary>the JSON form's allowResize, a bool or a number (the shape's hw)</summary>
        public object r;
        /// <summary>the JSON form's dynamic move</summary>
        public bool aa;
        /// <summary>the JSON form's dynamic size</summary>
        public bool ab;

        /// <summary>The shape the anchor holds, when it holds one (sp).</summary>
        public ShapeBody Shape { get { return this.a; } set { this.a = value; } }

        /// <summary>The picture the anchor holds (pic).</summary>
        public Picture2 Picture { get { return this.v; } set { this.v = value; } }

        public AlternateContentShape AlternateContent { get { return this.w; } set { this.w = value; } }

        public ClientData ClientData { get { return this.x; } set { this.x = value; } }

        public GraphicFrame GraphicFrame { get { return this.c; } set { this.c = value; } }

        /// <summary>The group the anchor holds (grpSp), as the drawing part writer names it.</summary>
        public GroupContainer GroupShape { get { return this.b as GroupContainer; } set { this.b = value; } }

        /// <summary>The connector the anchor holds (cxnSp), as the drawing part writer names it.</summary>
        public ConnectorData ConnectionShape { get { return this.e; } set { this.e = value; } }

        /// <summary>The alternate content the anchor holds (mc:AlternateContent), as the drawing part writer names it.</summary>
        public AlternateContentShape AbsoluteChoice { get { return this.w; } set { this.w = value; } }

        /// <summary>The content of an anchor the reader did not know, written back as it came.</summary>
        public AlternateContentShape OOContent { get; set; }

        /// <summary>Whether the anchor is kept only as the content it came with (OOContent).</summary>
        public bool Unrecognized
        {
            get { return this.OOContent != null; }
        }

        /// <summary>A copy of the anchor that shares what it holds.</summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// A sheet's drawing part as it is written (xdr:wsDr): its anchors in order (c) and the
    /// alternate content it holds beside them (d).
    /// </summary>
    internal partial class WorksheetDrawing
    {
        /// <summary>the anchors</summary>
        public System.Collections.Generic.List<DrawingAnchor> c = new System.Collections.Generic.List<DrawingAnchor>();
        /// <summary>mc:AlternateContent beside the anchors</summary>
        public System.Collections.Generic.IList<AlternateContentShape> d = new System.Collections.Generic.List<AlternateContentShape>();

        public System.Collections.Generic.List<DrawingAnchor> Anchors { get { return this.c; } }

        public System.Collections.Generic.IList<AlternateContentShape> AlternateContents { get { return this.d; } set { this.d = value; } }
    }
}
