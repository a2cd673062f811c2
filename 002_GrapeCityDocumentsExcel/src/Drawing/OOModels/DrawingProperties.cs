namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The shape properties of a drawing element (CT_ShapeProperties, spPr): black and white
    /// mode, transform, geometry, one fill, the line, effects, 3-D scene and shape, extensions.
    /// </summary>
    internal partial class AxisStyle
    {
        /// <summary>bwMode</summary>
        public BlackWhiteMode ae;
        /// <summary>xfrm</summary>
        public Transform2D q;
        /// <summary>prstGeom</summary>
        public PresetGeometry2 s;
        /// <summary>noFill</summary>
        public AxisLineFormat t;
        /// <summary>solidFill</summary>
        public ColorReference u;
        /// <summary>gradFill</summary>
        public GradientFillProperties v;
        /// <summary>pattFill</summary>
        public GradientFillModel w;
        /// <summary>grpFill</summary>
        public GroupFill x;
        /// <summary>blipFill</summary>
        public BlipFill afw;
        /// <summary>ln</summary>
        public AxisStyleSettings y;
        /// <summary>effectLst</summary>
        public EffectList z;
        /// <summary>scene3d</summary>
        public Scene3D ab;
        /// <summary>sp3d</summary>
        public Shape3D ac;
        public ExtensionList ad;

        /// <summary>The 3-D scene (scene3d) under the name the chart reads it by.</summary>
        public Scene3D Scene
        {
            get { return this.ab; }
            set { this.ab = value; }
        }

        /// <summary>The 3-D shape properties (sp3d) under the name the chart reads them by.</summary>
        public Shape3D Shape3D
        {
            get { return this.ac; }
            set { this.ac = value; }
        }

        /// <summary>A copy of the shape properties; the parts they hold are shared.</summary>
        public AxisStyle Clone() => (AxisStyle)this.MemberwiseClone();

        /// <summary>Clone under the name the connector shape calls it by.</summary>
        public AxisStyle a() => this.Clone();
    }

    /// <summary>
    /// The outline of a drawing element (CT_LineProperties, ln): its fill, dash, join, ends,
    /// width, cap, compound kind and alignment.
    /// </summary>
    internal class AxisStyleSettings
    {
        /// <summary>noFill</summary>
        public AxisLineFormat q;
        /// <summary>solidFill</summary>
        public ColorReference r;
        /// <summary>gradFill</summary>
        public GradientFillProperties s;
        /// <summary>pattFill</summary>
        public GradientFillModel t;
        /// <summary>prstDash</summary>
        public PresetDash u;
        /// <summary>custDash</summary>
        public CustomDash v;
        /// <summary>round</summary>
        public RoundJoin x;
        /// <summary>bevel</summary>
        public BevelJoin y;
        /// <summary>miter</summary>
        public MiterJoin z;
        /// <summary>headEnd</summary>
        public LineEndpoint aa;
        /// <summary>tailEnd</summary>
        public LineEndpoint ab;
        public ExtensionList ac;
        /// <summary>w: the width in EMUs (12700 a point).</summary>
        public long ad;
        /// <summary>cap</summary>
        public LineCapType ae = LineCapType.sq;
        /// <summary>cmpd</summary>
        public CompoundLineType af = CompoundLineType.sng;
        /// <summary>algn</summary>
        public PenAlignment ag = PenAlignment.ctr;

        /// <summary>A copy of a theme's line style for a shape's line to load (and write back) as its own.</summary>
        public AxisStyleSettings ToLineFormat()
        {
            return (AxisStyleSettings)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// No fill (CT_NoFillProperties): a fill or line that paints nothing. It has no settings of
    /// its own.
    /// </summary>
    internal class AxisLineFormat : ShapeFillBase
    {
    }

    /// <summary>The adjust values of a preset geometry (CT_GeomGuideList, avLst).</summary>
    internal class GuideList
    {
        public System.Collections.Generic.List<ShapeGuide> c = new System.Collections.Generic.List<ShapeGuide>();
        /// <summary>dumy: the placeholder flag some files write among the guides</summary>
        public bool d;
    }

    /// <summary>
    /// A gradient fill of DrawingML (a:gradFill, CT_GradientFillProperties): its stops (a, gsLst),
    /// a linear direction (b, lin) or a path shade (c, path), the tile rectangle (d, tileRect), how
    /// it is flipped (e, flip) and whether it turns with the shape (g, rotWithShape). The cell
    /// gradient record of the styles part is another class (GrapeCity.Documents.Excel.GradientFill).
    /// </summary>
    internal class GradientFillProperties : ShapeFillBase
    {
        public GradientStopList a;
        public LinearGradient b;
        public GradientPath c;
        public Rectangle2 d;
        public FlipMode e;
        public bool g = true;
    }

    /// <summary>The stops of a gradient (a:gsLst): the stops in order (c).</summary>
    internal class GradientStopList
    {
        public System.Collections.Generic.List<GradientStopModel> c = new System.Collections.Generic.List<GradientStopModel>();
        public bool d;
    }

    /// <summary>One stop of a gradient (a:gs): its colour (the colour choice's letters) and its position (a, pos: thousandths of a percent).</summary>
    internal class GradientStopModel : ColorChoice
    {
        public PercentageValue a;
    }

    /// <summary>A linear gradient's direction (a:lin): the angle (e, ang: 60000ths of a degree) and whether it scales with the shape (g, scaled).</summary>
    internal class LinearGradient
    {
        public int e;
        public bool g;
    }

    /// <summary>A path gradient (a:path): the kind of path (e) and the rectangle it fills to (d, fillToRect).</summary>
    internal class GradientPath
    {
        public GradientPathType e;
        public Rectangle2 d;
    }
}
