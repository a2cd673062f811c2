using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A chart group of a plot area (barChart, lineChart, pieChart ...): the ids of its axes and
    /// its extensions. A kind of group that gives a or b another meaning hides it; the writers
    /// reach these through this type.
    /// </summary>
    internal abstract partial class ChartGroup
    {
        /// <summary>axId: the axes the group is plotted on.</summary>
        public List<IndexedItem> a = new List<IndexedItem>();
        public ExtensionListWithFlag b;

        /// <summary>A copy of the group with its own axis ids; its settings and series lists are shared until replaced.</summary>
        public ChartGroup CloneGroup()
        {
            ChartGroup copy = (ChartGroup)this.MemberwiseClone();
            copy.a = new List<IndexedItem>(this.a);
            return copy;
        }
    }

    /// <summary>An area chart (CT_AreaChart).</summary>
    internal partial class fkd : ChartGroup
    {
        public GroupingElement f;
        /// <summary>varyColors</summary>
        public BooleanValue g;
        public List<PictureSeriesElement> h = new List<PictureSeriesElement>();
        public DataLabels i;
        /// <summary>dropLines</summary>
        public ChartLines j;
    }

    /// <summary>A 3-D area chart (CT_Area3DChart): gapDepth.</summary>
    internal partial class fke : ChartGroup
    {
        public new GapAmountElement a;
        public GroupingElement f;
        public BooleanValue g;
        public List<PictureSeriesElement> h = new List<PictureSeriesElement>();
        public DataLabels i;
        public ChartLines j;
    }

    /// <summary>A bar chart (CT_BarChart): overlap, series lines, direction, grouping, gap width.</summary>
    internal partial class fka : ChartGroup
    {
        public new OverlapElement a;
        public new List<ChartLines> b = new List<ChartLines>();
        public BarDirectionElement e;
        public BarGroupingElement f;
        public BooleanValue g;
        public List<BarSeriesElement> h = new List<BarSeriesElement>();
        public DataLabels i;
        /// <summary>gapWidth</summary>
        public GapAmountElement j;
    }

    /// <summary>A 3-D bar chart (CT_Bar3DChart): gap depth, shape, direction, grouping, gap width.</summary>
    internal partial class fkb : ChartGroup
    {
        public new GapAmountElement a;
        public new FlowEnumElement b;
        public BarDirectionElement e;
        public BarGroupingElement f;
        public BooleanValue g;
        public List<BarSeriesElement> h = new List<BarSeriesElement>();
        public DataLabels i;
        public GapAmountElement j;
    }

    /// <summary>A line chart (CT_LineChart): high-low lines, up-down bars, markers, smoothing.</summary>
    internal partial class fjk : ChartGroup
    {
        public new ChartLines a;
        public new UpDownBars b;
        /// <summary>marker</summary>
        public BooleanValue c;
        /// <summary>smooth</summary>
        public BooleanValue d;
        public GroupingElement f;
        public BooleanValue g;
        public List<LineSeriesElement> h = new List<LineSeriesElement>();
        public DataLabels i;
        public ChartLines j;
    }

    /// <summary>A 3-D line chart (CT_Line3DChart): gap depth.</summary>
    internal partial class fjl : ChartGroup
    {
        public new GapAmountElement a;
        public GroupingElement f;
        public BooleanValue g;
        public List<LineSeriesElement> h = new List<LineSeriesElement>();
        public DataLabels i;
        public ChartLines j;
    }

    /// <summary>A stock chart (CT_StockChart): its line series, drop and high-low lines, up-down bars.</summary>
    internal partial class fjm : ChartGroup
    {
        public new List<LineSeriesElement> a = new List<LineSeriesElement>();
        public new DataLabels b;
        public ChartLines h;
        public ChartLines i;
        public UpDownBars j;
    }

    /// <summary>A radar chart (CT_RadarChart).</summary>
    internal partial class fjs : ChartGroup
    {
        public new RadarStyleElement a;
        public BooleanValue e;
        public List<CategorySeriesElement> f = new List<CategorySeriesElement>();
        public DataLabels g;
    }

    /// <summary>A scatter chart (CT_ScatterChart).</summary>
    internal partial class fjp : ChartGroup
    {
        public new ScatterStyleElement a;
        public BooleanValue e;
        public List<ScatterSeriesElement> f = new List<ScatterSeriesElement>();
        public DataLabels g;
    }

    /// <summary>What pie charts share: varyColors, the series, the data labels.</summary>
    internal abstract partial class fkf : ChartGroup
    {
        public new BooleanValue a;
        public List<PieSeriesElement> e = new List<PieSeriesElement>();
        public DataLabels f;
    }

    /// <summary>A pie chart (CT_PieChart): first slice angle.</summary>
    internal partial class fkg : fkf
    {
        public FirstSliceAngleElement g;
    }

    /// <summary>A 3-D pie chart (CT_Pie3DChart).</summary>
    internal partial class fkh : fkf
    {
    }

    /// <summary>A doughnut chart (CT_DoughnutChart): first slice angle and hole size.</summary>
    internal partial class fki : fkf
    {
        public new HoleSizeElement a;
        public FirstSliceAngleElement g;
    }

    /// <summary>
    /// A pie of pie or bar of pie chart (CT_OfPieChart): its kind, gap width, how and where the
    /// points are split off, the second plot's size, the series lines.
    /// </summary>
    internal partial class fkl : fkf
    {
        public new OfPieTypeElement a;
        public new GapAmountElement b;
        public SplitTypeElement c;
        /// <summary>splitPos</summary>
        public DoubleValue d;
        public new CustomSplitElement e;
        public new SecondPieSizeElement f;
        public List<ChartLines> g = new List<ChartLines>();
    }

    /// <summary>A surface chart (CT_SurfaceChart): wireframe, series, band formats.</summary>
    internal partial class fkq : ChartGroup
    {
        public new BooleanValue a;
        public new List<RadarSeriesElement> b = new List<RadarSeriesElement>();
        public BandFormats d;
    }

    /// <summary>A 3-D surface chart (CT_Surface3DChart).</summary>
    internal partial class fkr : ChartGroup
    {
        public new BooleanValue a;
        public new List<RadarSeriesElement> b = new List<RadarSeriesElement>();
        public BandFormats d;
    }

    /// <summary>A bubble chart (CT_BubbleChart): 3-D bubbles, scale, negative bubbles, what the size shows.</summary>
    internal partial class fkm : ChartGroup
    {
        public new BooleanValue a;
        public List<BubbleSeriesElement> e = new List<BubbleSeriesElement>();
        public DataLabels f;
        /// <summary>bubble3D</summary>
        public BooleanValue g;
        public BubbleScalePercentElement h;
        /// <summary>showNegBubbles</summary>
        public BooleanValue i;
        public SizeRepresentsElement j;
    }

    /// <summary>bandFmts (CT_BandFmts).</summary>
    internal class BandFormats
    {
        public List<BandFormat> c = new List<BandFormat>();
        /// <summary>dumy: the placeholder flag some files write among the band formats</summary>
        public bool Dummy;
    }

    /// <summary>One band format of a surface chart (CT_BandFmt): its index and shape properties.</summary>
    internal class BandFormat
    {
        public UnsignedIntValue c;
        public AxisStyle d;
    }

    /// <summary>upDownBars (CT_UpDownBars): gap width, up bars, down bars.</summary>
    internal class UpDownBars
    {
        public GapAmountElement e;
        public UpDownBar f;
        public UpDownBar g;
        public ExtensionListWithFlag h;
    }

    /// <summary>upBars, downBars (CT_UpDownBar): their shape properties.</summary>
    internal class UpDownBar
    {
        public AxisStyle b;
    }
}
