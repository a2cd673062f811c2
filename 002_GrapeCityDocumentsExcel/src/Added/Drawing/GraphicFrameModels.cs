namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// What a group shape or a drawing anchor holds: a shape, a group, a graphic frame, a
    /// connector or a picture.
    /// </summary>
    internal interface IDrawingObjectData
    {
    }

    /// <summary>The base of the elements a group shape holds (sp, grpSp, graphicFrame, cxnSp, pic).</summary>
    internal abstract class GroupNode : IDrawingObjectData
    {
    }

    /// <summary>
    /// The non-visual properties of a graphic frame (nvGraphicFramePr): its drawing properties
    /// (cNvPr) and its frame properties (cNvGraphicFramePr).
    /// </summary>
    internal class GraphicFrameNonVisualData
    {
        /// <summary>cNvPr</summary>
        public BodyModel c;
        /// <summary>cNvGraphicFramePr</summary>
        public GraphicFrameProperties d;

        public BodyModel Properties { get { return this.c; } set { this.c = value; } }

        public GraphicFrameProperties FrameProperties { get { return this.d; } set { this.d = value; } }
    }

    /// <summary>
    /// A graphic frame (xdr:graphicFrame) holding a chart, a slicer or a timeline: its non-visual
    /// properties, its transform, the graphic, the macro it runs and whether it is published.
    /// </summary>
    internal class GraphicFrame : GroupNode
    {
        /// <summary>nvGraphicFramePr</summary>
        public GraphicFrameNonVisualData a;
        /// <summary>xfrm</summary>
        public Transform2D b;
        /// <summary>graphic</summary>
        public ShapeTextBody c;
        /// <summary>macro</summary>
        public string d;
        /// <summary>fPublished</summary>
        public bool f;

        public GraphicFrameNonVisualData NonVisualData { get { return this.a; } set { this.a = value; } }

        public Transform2D Transform { get { return this.b; } set { this.b = value; } }

        public ShapeTextBody Graphic { get { return this.c; } set { this.c = value; } }

        /// <summary>A copy with its own non-visual properties and transform.</summary>
        public GraphicFrame Clone()
        {
            GraphicFrame copy = (GraphicFrame)this.MemberwiseClone();
            if (this.a != null)
            {
                copy.a = new GraphicFrameNonVisualData() { c = this.a.c?.Clone(), d = this.a.d };
            }
            if (this.b != null)
            {
                copy.b = new Transform2D()
                {
                    f = this.b.f == null ? null : new PointOffset() { c = this.b.f.c, d = this.b.f.d },
                    g = this.b.g == null ? null : new SizeExtent() { c = this.b.g.c, d = this.b.g.d },
                    h = this.b.h,
                    i = this.b.i,
                    j = this.b.j,
                };
            }
            return copy;
        }
    }
}
