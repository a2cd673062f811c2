using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A chart group of a plot area (barChart, lineChart, pieChart ...): the ids of its axes and
    /// its extensions. A kind of group that gives a or b another meaning hides it; the writers
    /// reach these through this type.
    /// </summary>
    internal abstract class ChartGroup
    {
        /// <summary>axId: the axes the group is plotted on.</summary>
        public List<IndexedItem> a = new List<IndexedItem>();
        public ExtensionModel b;
    }

    /// <summary>An area chart (CT_AreaChart).</summary>
    internal class fkd : ChartGroup
    {
        public fjh f;
        /// <summary>varyColors</summary>
        public BooleanValue g;
        public List<fjc> h = new List<fjc>();
        public DataLabels i;
        /// <summary>dropLines</summary>
        public fji j;
    }

    /// <summary>A 3-D area chart (CT_Area3DChart): gapDepth.</summary>
    internal class fke : ChartGroup
    {
        public new fhk a;
        public fjh f;
        public BooleanValue g;
        public List<fjc> h = new List<fjc>();
        public DataLabels i;
        public fji j;
    }

    /// <summary>A bar chart (CT_BarChart): overlap, series lines, direction, grouping, gap width.</summary>
    internal class fka : ChartGroup
    {
        public new fhl a;
        public new List<fji> b = new List<fji>();
        public fjw e;
        public fju f;
        public BooleanValue g;
        public List<fjb> h = new List<fjb>();
        public DataLabels i;
        /// <summary>gapWidth</summary>
        public fhk j;
    }

    /// <summary>A 3-D bar chart (CT_Bar3DChart): gap depth, shape, direction, grouping, gap width.</summary>
    internal class fkb : ChartGroup
    {
        public new fhk a;
        public new fhm b;
        public fjw e;
        public fju f;
        public BooleanValue g;
        public List<fjb> h = new List<fjb>();
        public DataLabels i;
        public fhk j;
    }

    /// <summary>A line chart (CT_LineChart): high-low lines, up-down bars, markers, smoothing.</summary>
    internal class fjk : ChartGroup
    {
        public new fji a;
        public new fix b;
        /// <summary>marker</summary>
        public BooleanValue c;
        /// <summary>smooth</summary>
        public BooleanValue d;
        public fjh f;
        public BooleanValue g;
        public List<fiy> h = new List<fiy>();
        public DataLabels i;
        public fji j;
    }

    /// <summary>A 3-D line chart (CT_Line3DChart): gap depth.</summary>
    internal class fjl : ChartGroup
    {
        public new fhk a;
        public fjh f;
        public BooleanValue g;
        public List<fiy> h = new List<fiy>();
        public DataLabels i;
        public fji j;
    }

    /// <summary>A stock chart (CT_StockChart): its line series, drop and high-low lines, up-down bars.</summary>
    internal class fjm : ChartGroup
    {
        public new List<fiy> a = new List<fiy>();
        public new DataLabels b;
        public fji h;
        public fji i;
        public fix j;
    }

    /// <summary>A radar chart (CT_RadarChart).</summary>
    internal class fjs : ChartGroup
    {
        public new fjr a;
        public BooleanValue e;
        public List<fja> f = new List<fja>();
        public DataLabels g;
    }

    /// <summary>A scatter chart (CT_ScatterChart).</summary>
    internal class fjp : ChartGroup
    {
        public new fjo a;
        public BooleanValue e;
        public List<fiz> f = new List<fiz>();
        public DataLabels g;
    }

    /// <summary>What pie charts share: varyColors, the series, the data labels.</summary>
    internal abstract class fkf : ChartGroup
    {
        public new BooleanValue a;
        public List<fjd> e = new List<fjd>();
        public DataLabels f;
    }

    /// <summary>A pie chart (CT_PieChart): first slice angle.</summary>
    internal class fkg : fkf
    {
        public fhq g;
    }

    /// <summary>A 3-D pie chart (CT_Pie3DChart).</summary>
    internal class fkh : fkf
    {
    }

    /// <summary>A doughnut chart (CT_DoughnutChart): first slice angle and hole size.</summary>
    internal class fki : fkf
    {
        public new fhr a;
        public fhq g;
    }

    /// <summary>
    /// A pie of pie or bar of pie chart (CT_OfPieChart): its kind, gap width, how and where the
    /// points are split off, the second plot's size, the series lines.
    /// </summary>
    internal class fkl : fkf
    {
        public new fkk a;
        public new fhk b;
        public fht c;
        /// <summary>splitPos</summary>
        public ffz d;
        public new fhu e;
        public new fhv f;
        public List<fji> g = new List<fji>();
    }

    /// <summary>A surface chart (CT_SurfaceChart): wireframe, series, band formats.</summary>
    internal class fkq : ChartGroup
    {
        public new BooleanValue a;
        public new List<fjf> b = new List<fjf>();
        public fko d;
    }

    /// <summary>A 3-D surface chart (CT_Surface3DChart).</summary>
    internal class fkr : ChartGroup
    {
        public new BooleanValue a;
        public new List<fjf> b = new List<fjf>();
        public fko d;
    }

    /// <summary>A bubble chart (CT_BubbleChart): 3-D bubbles, scale, negative bubbles, what the size shows.</summary>
    internal class fkm : ChartGroup
    {
        public new BooleanValue a;
        public List<fje> e = new List<fje>();
        public DataLabels f;
        /// <summary>bubble3D</summary>
        public BooleanValue g;
        public fhn h;
        /// <summary>showNegBubbles</summary>
        public BooleanValue i;
        public fhp j;
    }

    /// <summary>grouping of area and line charts (CT_Grouping: val).</summary>
    internal class fjh
    {
        public ChartGrouping b = ChartGrouping.standard;
    }

    /// <summary>grouping of bar charts (CT_BarGrouping: val).</summary>
    internal class fju
    {
        public BarGrouping c = BarGrouping.clustered;
    }

    /// <summary>barDir (CT_BarDir: val).</summary>
    internal class fjw
    {
        public BarDirection c = BarDirection.col;
    }

    /// <summary>gapWidth, gapDepth (CT_GapAmount: val, 0 to 500 percent).</summary>
    internal class fhk
    {
        public ushort b = 150;
    }

    /// <summary>overlap (CT_Overlap: val, -100 to 100 percent).</summary>
    internal class fhl
    {
        public sbyte b;
    }

    /// <summary>shape of 3-D bars (CT_Shape: val).</summary>
    internal class fhm
    {
        public BarShapeKind b = BarShapeKind.box;
    }

    /// <summary>firstSliceAng (CT_FirstSliceAng: val, 0 to 360 degrees).</summary>
    internal class fhq
    {
        public ushort b;
    }

    /// <summary>holeSize (CT_HoleSize: val, 1 to 90 percent).</summary>
    internal class fhr
    {
        public byte b = 10;
    }

    /// <summary>ofPieType (CT_OfPieType: val).</summary>
    internal class fkk
    {
        public OfPieKind c = OfPieKind.pie;
    }

    /// <summary>splitType (CT_SplitType: val).</summary>
    internal class fht
    {
        public SplitKind b = SplitKind.auto;
    }

    /// <summary>custSplit (CT_CustSplit): the points of the second plot.</summary>
    internal class fhu
    {
        public List<DataPointIndex> b = new List<DataPointIndex>();
    }

    /// <summary>secondPieSize (CT_SecondPieSize: val, 5 to 200 percent).</summary>
    internal class fhv
    {
        public ushort b = 75;
    }

    /// <summary>radarStyle (CT_RadarStyle: val).</summary>
    internal class fjr
    {
        public RadarStyle b = RadarStyle.standard;
    }

    /// <summary>scatterStyle (CT_ScatterStyle: val).</summary>
    internal class fjo
    {
        public ScatterStyle b = ScatterStyle.marker;
    }

    /// <summary>bandFmts (CT_BandFmts).</summary>
    internal class fko
    {
        public List<fkn> c = new List<fkn>();
    }

    /// <summary>One band format of a surface chart (CT_BandFmt): its index and shape properties.</summary>
    internal class fkn
    {
        public DataPointIndex c;
        public ShapePropertiesModel d;
    }

    /// <summary>bubbleScale (CT_BubbleScale: val, 0 to 300 percent).</summary>
    internal class fhn
    {
        public uint b = 100;
    }

    /// <summary>sizeRepresents (CT_SizeRepresents: val).</summary>
    internal class fhp
    {
        public SizeRepresents b = SizeRepresents.area;
    }

    /// <summary>upDownBars (CT_UpDownBars): gap width, up bars, down bars.</summary>
    internal class fix
    {
        public fhk e;
        public fiw f;
        public fiw g;
        public ExtensionModel h;
    }

    /// <summary>upBars, downBars (CT_UpDownBar): their shape properties.</summary>
    internal class fiw
    {
        public ShapePropertiesModel b;
    }

    internal enum ChartGrouping
    {
        percentStacked,
        standard,
        stacked,
    }

    internal enum BarGrouping
    {
        percentStacked,
        clustered,
        standard,
        stacked,
    }

    internal enum BarDirection
    {
        bar,
        col,
    }

    internal enum BarShapeKind
    {
        cone,
        coneToMax,
        box,
        cylinder,
        pyramid,
        pyramidToMax,
    }

    internal enum OfPieKind
    {
        pie,
        bar,
    }

    internal enum SplitKind
    {
        auto,
        cust,
        percent,
        pos,
        val,
    }

    internal enum RadarStyle
    {
        standard,
        marker,
        filled,
    }

    internal enum ScatterStyle
    {
        none,
        line,
        lineMarker,
        marker,
        smooth,
        smoothMarker,
    }

    internal enum SizeRepresents
    {
        area,
        w,
    }
}
