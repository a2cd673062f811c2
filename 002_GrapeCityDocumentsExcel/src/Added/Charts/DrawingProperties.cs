namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The shape properties of a drawing element (CT_ShapeProperties, spPr): black and white
    /// mode, transform, geometry, one fill, the line, effects, 3-D scene and shape, extensions.
    /// </summary>
    internal class AxisStyle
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
        /// <summary>pattFill</summary>
        public GradientFill v;
        /// <summary>gradFill</summary>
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
        /// <summary>pattFill</summary>
        public GradientFill s;
        /// <summary>gradFill</summary>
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
    }

    /// <summary>
    /// No fill (CT_NoFillProperties): a fill or line that paints nothing. It has no settings of
    /// its own.
    /// </summary>
    internal class AxisLineFormat : ShapeFillBase
    {
    }

    /// <summary>
    /// The head or tail end of a line (CT_LineEndProperties). An end with no settings is the
    /// plain end (no arrow), which is how the files here write it.
    /// </summary>
    internal class LineEndpoint
    {
    }

    /// <summary>The adjust values of a preset geometry (CT_GeomGuideList, avLst).</summary>
    internal class GuideList
    {
        public System.Collections.Generic.List<ShapeGuide> c = new System.Collections.Generic.List<ShapeGuide>();
    }

    /// <summary>A percentage (CT_Percentage: val, in thousandths of a percent).</summary>
    internal class PercentageValue
    {
        public int b;
    }

    /// <summary>A flag element with one boolean value (val).</summary>
    internal class BooleanFlag
    {
        public bool b;
    }

    /// <summary>
    /// The non-visual part of a shape (nvSpPr): its drawing properties (cNvPr: id, name, hidden,
    /// extensions) and its shape properties (cNvSpPr).
    /// </summary>
    internal class ClientDataHolder
    {
        public BodyModel c;
        public NonVisualShapeProperties d;
    }

    /// <summary>
    /// An extension of a drawing element's extension list (CT_OfficeArtExtension): its uri and
    /// the content the subtypes hold.
    /// </summary>
    internal class BlipFillItem
    {
        /// <summary>uri</summary>
        public string d;
    }

    /// <summary>
    /// The extension of a form control's shape that names the legacy shape it stands for
    /// (a14:compatExt spid, e.g. "_x0000_s1025").
    /// </summary>
    internal class ClientMacroObject : BlipFillItem
    {
        /// <summary>spid</summary>
        public string a;

        public string ShapeIdText
        {
            get { return this.a; }
            set { this.a = value; }
        }
    }

    /// <summary>Black and white modes (ST_BlackWhiteMode).</summary>
    internal enum BlackWhiteMode
    {
        clr,
        auto,
        gray,
        ltGray,
        invGray,
        grayWhite,
        blackGray,
        blackWhite,
        black,
        white,
        hidden,
    }

    /// <summary>Line caps (ST_LineCap).</summary>
    internal enum LineCapType
    {
        rnd,
        sq,
        flat,
    }

    /// <summary>Compound lines (ST_CompoundLine).</summary>
    internal enum CompoundLineType
    {
        sng,
        dbl,
        thickThin,
        thinThick,
        tri,
    }

    /// <summary>Pen alignments (ST_PenAlignment).</summary>
    internal enum PenAlignment
    {
        ctr,
        @in,
    }
}
