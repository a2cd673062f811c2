/*
 * Exposes the chart group model classes' fields under readable property names, each property
 * reading or writing one field directly with no copying or checks. The shared abstract base gives
 * every group its axis id list and extension list. Each derived class maps its own fields, so the
 * same property name can sit on a different field in different classes: Series is h in fkd but a
 * in fjm, f in fjs and e in fkm. List properties are get-only and hand back the stored list
 * itself, so callers fill it in place rather than replacing it, while the other properties are
 * settable references.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    // The chart groups' parts under the names the chart part reader (ChartXmlReader.ChartTypes.cs) sets
    // them by, each the group's field of that element (CT_BarChart's barDir, grouping, ...).
    internal abstract partial class ChartGroup
    {
        /// <summary>axId: the axes the group is plotted on (the group's a).</summary>
        public List<IndexedItem> AxisIds => this.a;

        /// <summary>extLst (the group's b).</summary>
        public ExtensionListWithFlag ExtensionList { get => this.b; set => this.b = value; }
    }

    internal partial class fkd
    {
        /// <summary>
        /// Get-only: returns the field's list itself, so items added through it land in the group.
        /// </summary>
        public List<PictureSeriesElement> Series => this.h;

        /// <summary>
        /// Grouping, VaryColors and DataLabels use the same fields (f, g, i) here as in fke, fka,
        /// fkb, fjk and fjl.
        /// </summary>
        public GroupingElement Grouping { get => this.f; set => this.f = value; }

        public BooleanValue VaryColors { get => this.g; set => this.g = value; }

        public DataLabels DataLabels { get => this.i; set => this.i = value; }

        /// <summary>
        /// DropLines sits on j here, the field that fka and fkb use for GapWidth.
        /// </summary>
        public ChartLines DropLines { get => this.j; set => this.j = value; }
    }

    internal partial class fke
    {
        public List<PictureSeriesElement> Series => this.h;

        /// <summary>
        /// GapDepth uses field a; the class otherwise keeps fkd's layout (h, f, g, i, j).
        /// </summary>
        public GapAmountElement GapDepth { get => this.a; set => this.a = value; }

        public GroupingElement Grouping { get => this.f; set => this.f = value; }

        public BooleanValue VaryColors { get => this.g; set => this.g = value; }

        public DataLabels DataLabels { get => this.i; set => this.i = value; }

        public ChartLines DropLines { get => this.j; set => this.j = value; }
    }

    internal partial class fka
    {
        /// <summary>
        /// Series and SeriesLines are both get-only lists; only the scalar parts below can be
        /// replaced.
        /// </summary>
        public List<BarSeriesElement> Series => this.h;

        public List<ChartLines> SeriesLines => this.b;

        /// <summary>
        /// Overlap takes field a, the field fkb gives to GapDepth.
        /// </summary>
        public OverlapElement Overlap { get => this.a; set => this.a = value; }

        public BarDirectionElement BarDirection { get => this.e; set => this.e = value; }

        public BarGroupingElement Grouping { get => this.f; set => this.f = value; }

        public BooleanValue VaryColors { get => this.g; set => this.g = value; }

        public DataLabels DataLabels { get => this.i; set => this.i = value; }

        public GapAmountElement GapWidth { get => this.j; set => this.j = value; }
    }

    internal partial class fkb
    {
        public List<BarSeriesElement> Series => this.h;

        public GapAmountElement GapDepth { get => this.a; set => this.a = value; }

        /// <summary>
        /// Shape takes field b, the same field fka gives to its SeriesLines list.
        /// </summary>
        public FlowEnumElement Shape { get => this.b; set => this.b = value; }

        public BarDirectionElement BarDirection { get => this.e; set => this.e = value; }

        public BarGroupingElement Grouping { get => this.f; set => this.f = value; }

        public BooleanValue VaryColors { get => this.g; set => this.g = value; }

        public DataLabels DataLabels { get => this.i; set => this.i = value; }

        public GapAmountElement GapWidth { get => this.j; set => this.j = value; }
    }

    internal partial class fjk
    {
        public List<LineSeriesElement> Series => this.h;

        /// <summary>
        /// HiLowLines, UpDownBars, Marker and Smooth fill a to d, so every field from a to j except
        /// e is mapped in this class.
        /// </summary>
        public ChartLines HiLowLines { get => this.a; set => this.a = value; }

        public UpDownBars UpDownBars { get => this.b; set => this.b = value; }

        public BooleanValue Marker { get => this.c; set => this.c = value; }

        public BooleanValue Smooth { get => this.d; set => this.d = value; }

        public GroupingElement Grouping { get => this.f; set => this.f = value; }

        public BooleanValue VaryColors { get => this.g; set => this.g = value; }

        public DataLabels DataLabels { get => this.i; set => this.i = value; }

        public ChartLines DropLines { get => this.j; set => this.j = value; }
    }

    internal partial class fjl
    {
        public List<LineSeriesElement> Series => this.h;

        public GapAmountElement GapDepth { get => this.a; set => this.a = value; }

        public GroupingElement Grouping { get => this.f; set => this.f = value; }

        public BooleanValue VaryColors { get => this.g; set => this.g = value; }

        public DataLabels DataLabels { get => this.i; set => this.i = value; }

        public ChartLines DropLines { get => this.j; set => this.j = value; }
    }

    internal partial class fjm
    {
        /// <summary>
        /// This class maps its fields in another order from fjk: Series is a and DataLabels is b,
        /// while DropLines, HiLowLines and UpDownBars take h, i and j.
        /// </summary>
        public List<LineSeriesElement> Series => this.a;

        public DataLabels DataLabels { get => this.b; set => this.b = value; }

        public ChartLines DropLines { get => this.h; set => this.h = value; }

        public ChartLines HiLowLines { get => this.i; set => this.i = value; }

        public UpDownBars UpDownBars { get => this.j; set => this.j = value; }
    }

    internal partial class fjs
    {
        /// <summary>
        /// fjs and fjp share one layout: the style on a, VaryColors on e, Series on f and
        /// DataLabels on g.
        /// </summary>
        public List<CategorySeriesElement> Series => this.f;

        public RadarStyleElement RadarStyle { get => this.a; set => this.a = value; }

        public BooleanValue VaryColors { get => this.e; set => this.e = value; }

        public DataLabels DataLabels { get => this.g; set => this.g = value; }
    }

    internal partial class fjp
    {
        public List<ScatterSeriesElement> Series => this.f;

        public ScatterStyleElement ScatterStyle { get => this.a; set => this.a = value; }

        public BooleanValue VaryColors { get => this.e; set => this.e = value; }

        public DataLabels DataLabels { get => this.g; set => this.g = value; }
    }

    internal abstract partial class fkf
    {
        /// <summary>
        /// Pie-series list on e, with VaryColors on a and DataLabels on f.
        /// </summary>
        public List<PieSeriesElement> Series => this.e;

        public BooleanValue VaryColors { get => this.a; set => this.a = value; }

        public DataLabels DataLabels { get => this.f; set => this.f = value; }
    }

    internal partial class fkg
    {
        /// <summary>
        /// FirstSliceAngle is on g in both fkg and fki.
        /// </summary>
        public FirstSliceAngleElement FirstSliceAngle { get => this.g; set => this.g = value; }
    }

    internal partial class fki
    {
        /// <summary>
        /// HoleSize is on a, the field fkf uses for VaryColors.
        /// </summary>
        public HoleSizeElement HoleSize { get => this.a; set => this.a = value; }

        public FirstSliceAngleElement FirstSliceAngle { get => this.g; set => this.g = value; }
    }

    internal partial class fkl
    {
        /// <summary>
        /// SeriesLines is a get-only list on g, with the six split and size settings on fields a to
        /// f.
        /// </summary>
        public List<ChartLines> SeriesLines => this.g;

        public OfPieTypeElement OfPieType { get => this.a; set => this.a = value; }

        public GapAmountElement GapWidth { get => this.b; set => this.b = value; }

        public SplitTypeElement SplitType { get => this.c; set => this.c = value; }

        public DoubleValue SplitPosition { get => this.d; set => this.d = value; }

        public CustomSplitElement CustomSplit { get => this.e; set => this.e = value; }

        public SecondPieSizeElement SecondPieSize { get => this.f; set => this.f = value; }
    }

    internal partial class fkq
    {
        /// <summary>
        /// fkq and fkr map the same three fields in the same way: Wireframe a, Series b,
        /// BandFormats d.
        /// </summary>
        public List<RadarSeriesElement> Series => this.b;

        public BooleanValue Wireframe { get => this.a; set => this.a = value; }

        public BandFormats BandFormats { get => this.d; set => this.d = value; }
    }

    internal partial class fkr
    {
        public List<RadarSeriesElement> Series => this.b;

        public BooleanValue Wireframe { get => this.a; set => this.a = value; }

        public BandFormats BandFormats { get => this.d; set => this.d = value; }
    }

    internal partial class fkm
    {
        /// <summary>
        /// Eight members are mapped here: Series is e, VaryColors a, DataLabels f, and the bubble
        /// settings g to j.
        /// </summary>
        public List<BubbleSeriesElement> Series => this.e;

        public BooleanValue VaryColors { get => this.a; set => this.a = value; }

        public DataLabels DataLabels { get => this.f; set => this.f = value; }

        public BooleanValue Bubble3D { get => this.g; set => this.g = value; }

        public BubbleScalePercentElement BubbleScale { get => this.h; set => this.h = value; }

        public BooleanValue ShowNegativeBubbles { get => this.i; set => this.i = value; }

        public SizeRepresentsElement SizeRepresents { get => this.j; set => this.j = value; }
    }
    // A chart's colour map override (c:clrMapOvr) under the names the chart reader sets it by.
    internal partial class ColorMapOverride
    {
        /// <summary>
        /// Each colour slot reads or writes one field, in order from o (Background1) to z
        /// (FollowedHyperlink).
        /// </summary>
        public OoThemeColorKind Background1 { get => this.o; set => this.o = value; }

        public OoThemeColorKind Text1 { get => this.p; set => this.p = value; }

        public OoThemeColorKind Background2 { get => this.q; set => this.q = value; }

        public OoThemeColorKind Text2 { get => this.r; set => this.r = value; }

        public OoThemeColorKind Accent1 { get => this.s; set => this.s = value; }

        public OoThemeColorKind Accent2 { get => this.t; set => this.t = value; }

        public OoThemeColorKind Accent3 { get => this.u; set => this.u = value; }

        public OoThemeColorKind Accent4 { get => this.v; set => this.v = value; }

        public OoThemeColorKind Accent5 { get => this.w; set => this.w = value; }

        public OoThemeColorKind Accent6 { get => this.x; set => this.x = value; }

        public OoThemeColorKind Hyperlink { get => this.y; set => this.y = value; }

        public OoThemeColorKind FollowedHyperlink { get => this.z; set => this.z = value; }

        /// <summary>extLst of the colour mapping (kept as read).</summary>
        public ExtensionList ExtensionList { get; set; }
    }
}
