// The drawing part writer names a group's non-visual properties GroupNonVisualData: they are
// nvGrpSpPr, NonVisualGroupProps (c cNvPr, d cNvGrpSpPr).
global using GroupNonVisualData = GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualGroupProps;
// The slicer shape names the alternate content's offset and size PositionXY and SizeWH: they are
// a:off (PointOffset) and a:ext (SizeExtent).
global using PositionXY = GrapeCity.Documents.Excel.Drawing.OOModels.PointOffset;
global using SizeWH = GrapeCity.Documents.Excel.Drawing.OOModels.SizeExtent;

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

        public BodyModel DrawingProperties { get { return this.c; } set { this.c = value; } }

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

        public GraphicFrameNonVisualData NonVisual { get { return this.a; } set { this.a = value; } }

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

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The non-visual properties of a group shape (nvGrpSpPr): its drawing properties (cNvPr) and
    /// its group locks (cNvGrpSpPr).
    /// </summary>
    internal class NonVisualGroupProps
    {
        /// <summary>cNvPr</summary>
        public BodyModel c;
        /// <summary>cNvGrpSpPr</summary>
        public GroupShapeProperties d;

        /// <summary>A copy with its own drawing properties.</summary>
        public NonVisualGroupProps a()
        {
            NonVisualGroupProps copy = (NonVisualGroupProps)this.MemberwiseClone();
            copy.c = this.c?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// The properties of a group shape (grpSpPr): its transform, one fill (no fill, solid,
    /// pattern, picture, gradient, group), its effects, its 3-D scene and its extensions.
    /// </summary>
    internal class GroupShapeProperties2
    {
        /// <summary>xfrm</summary>
        public GroupTransform2D n;
        /// <summary>noFill</summary>
        public AxisLineFormat o;
        /// <summary>solidFill</summary>
        public ColorReference p;
        /// <summary>gradFill</summary>
        public GradientFillProperties q;
        /// <summary>blipFill</summary>
        public BlipFill r;
        /// <summary>pattFill</summary>
        public GradientFillModel s;
        /// <summary>grpFill</summary>
        public GroupFill t;
        /// <summary>effectLst</summary>
        public EffectList u;
        /// <summary>effectDag</summary>
        public EffectContainer v;
        /// <summary>scene3d</summary>
        public Scene3D w;
        /// <summary>extLst</summary>
        public ExtensionList x;
        /// <summary>bwMode (unset when the file gives none)</summary>
        public BlackWhiteMode? y;

        /// <summary>A copy with its own transform.</summary>
        public GroupShapeProperties2 a()
        {
            GroupShapeProperties2 copy = (GroupShapeProperties2)this.MemberwiseClone();
            if (this.n != null)
            {
                copy.n = this.n.Clone();
            }
            return copy;
        }
    }

    /// <summary>
    /// A group shape (xdr:grpSp): its non-visual properties, its properties and the shapes it
    /// holds, in order.
    /// </summary>
    internal class GroupContainer : GroupNode
    {
        /// <summary>nvGrpSpPr</summary>
        public NonVisualGroupProps a;
        /// <summary>grpSpPr</summary>
        public GroupShapeProperties2 b;
        /// <summary>the shapes of the group</summary>
        public System.Collections.Generic.List<GroupNode> c = new System.Collections.Generic.List<GroupNode>();

        /// <summary>A copy with its own non-visual properties, properties and list of shapes.</summary>
        public GroupContainer Clone()
        {
            GroupContainer copy = (GroupContainer)this.MemberwiseClone();
            copy.a = this.a?.a();
            copy.b = this.b?.a();
            copy.c = new System.Collections.Generic.List<GroupNode>(this.c);
            return copy;
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// Content written twice (mc:AlternateContent): the choice for readers that know its
    /// namespace (a chartex graphic frame, a slicer; a) and the fallback for the others (b).
    /// </summary>
    internal class AlternateContentShape : GroupNode
    {
        /// <summary>mc:Choice</summary>
        public AlternateChoice a;
        /// <summary>mc:Fallback</summary>
        public AlternateFallback b;

        public AlternateChoice Choice { get { return this.a; } set { this.a = value; } }

        public AlternateFallback Fallback { get { return this.b; } set { this.b = value; } }

        /// <summary>A copy that holds the same choice and fallback, so a shape's kept content can be written from it without its own being replaced.</summary>
        public AlternateContentShape Clone()
        {
            return (AlternateContentShape)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// The fallback of alternate content (mc:Fallback), written as it was read: for a form control,
    /// the shape (sp, c) that readers without its namespace show.
    /// </summary>
    internal class AlternateFallback
    {
        /// <summary>sp</summary>
        public ShapeBody c;
    }

    /// <summary>
    /// The alternate content of a slicer shape (SlicerShape; the writer's
    /// WriteSlicerAlternateContent): the shape's name (a, cNvPr name), the sheet slicer's name (b,
    /// sle:slicer name), whether the slicer's workbook cache stands (c: a frame without it is not
    /// written), whether that cache slices a table (d: the sle15 table slicer choice, else the a14
    /// slicer one), its offset (e) and size (f) in EMUs and its graphic frame (g). The choice and
    /// fallback of the content stay reachable as AlternateContentShape's a and b.
    /// </summary>
    internal class AlternateChartFrame : AlternateContentShape
    {
        /// <summary>the shape's name</summary>
        public new string a;
        /// <summary>the slicer's name</summary>
        public new string b;
        /// <summary>the slicer's cache stands</summary>
        public bool c;
        /// <summary>the cache's source is a table</summary>
        public bool d;
        /// <summary>the offset</summary>
        public PointOffset e;
        /// <summary>the size</summary>
        public SizeExtent f;
        /// <summary>the graphic frame</summary>
        public GraphicFrame g;

        /// <summary>A copy with its own offset, size and graphic frame (the choice and fallback are shared).</summary>
        public AlternateChartFrame Copy()
        {
            AlternateChartFrame copy = (AlternateChartFrame)this.MemberwiseClone();
            copy.e = this.e == null ? null : new PointOffset() { c = this.e.c, d = this.e.d };
            copy.f = this.f == null ? null : new SizeExtent() { c = this.f.c, d = this.f.d };
            copy.g = this.g?.Clone();
            return copy;
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The graphic of a graphic frame (a:graphic): its graphic data (b).</summary>
    internal class ShapeTextBody
    {
        /// <summary>graphicData</summary>
        public GraphicData b;

        public GraphicData GraphicData { get { return this.b; } set { this.b = value; } }
    }

    /// <summary>
    /// The graphic data of a graphic frame (a:graphicData): what kind of graphic it holds (Uri: a
    /// chart, a slicer, a timeline), the chart it shows (f, also Content), or the slicer (i) or timeline (j)
    /// it stands for.
    /// </summary>
    internal partial class GraphicData
    {
        public string Uri { get; set; }

        /// <summary>c:chart: the chart the frame shows (its document e, animation d, r:id f)</summary>
        public fst f;

        public fst Content { get { return this.f; } set { this.f = value; } }

        /// <summary>The chart reference as the alternate content's writer reads it (a chart-ex frame's, there).</summary>
        public fst ChartReference { get { return this.f; } set { this.f = value; } }

        /// <summary>sle:slicer</summary>
        public SlicerProperties i;
        /// <summary>tsle:timeslicer</summary>
        public TimelineProperties j;
    }

    /// <summary>The slicer a graphic frame stands for (sle:slicer): its name (b).</summary>
    internal class SlicerProperties
    {
        /// <summary>name</summary>
        public string b;
    }

    /// <summary>The timeline a graphic frame stands for (tsle:timeslicer): its name (b).</summary>
    internal class TimelineProperties
    {
        /// <summary>name</summary>
        public string b;
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The group properties of a group shape (cNvGrpSpPr): its locks (c, grpSpLocks).</summary>
    internal class GroupShapeProperties
    {
        /// <summary>grpSpLocks</summary>
        public GroupLocks c;

        /// <summary>extLst</summary>
        public ExtensionList ExtensionList { get; set; }

        /// <summary>A copy with its own locks.</summary>
        public GroupShapeProperties a()
        {
            GroupShapeProperties copy = (GroupShapeProperties)this.MemberwiseClone();
            if (this.c != null)
            {
                copy.c = this.c.Clone();
            }
            return copy;
        }
    }

    /// <summary>The locks of a group shape (a:grpSpLocks) as the group reads them: its aspect ratio is locked (n, noChangeAspect).</summary>
    internal class GroupLocks
    {
        /// <summary>noChangeAspect</summary>
        public bool n;

        public bool NoChangeAspect { get { return this.n; } set { this.n = value; } }

        public bool NoGroup { get; set; }

        public bool NoUngroup { get; set; }

        public bool NoSelect { get; set; }

        public bool NoRotate { get; set; }

        public bool NoMove { get; set; }

        public bool NoResize { get; set; }

        /// <summary>extLst</summary>
        public ExtensionList ExtensionList { get; set; }

        /// <summary>A copy of the locks (the extension list shared).</summary>
        public GroupLocks Clone()
        {
            return (GroupLocks)this.MemberwiseClone();
        }
    }
}
