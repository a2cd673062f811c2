using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// A series of an extended chart (cx:series): its text, shape properties, data points, data
    /// reference, layout settings and axis ids, with the series attributes (layoutId, hidden,
    /// ownerIdx, uniqueId, formatIdx). Data labels (g) and trendlines (r) stay on the base, which
    /// Drawing/ChartSeries.cs reaches by a cast. The chart model readers and Chart2 read the same
    /// element as Drawing/OOModels/DrawingElement.cs, another version's shape of it (tx, spPr,
    /// layoutPr and dataId there are typed otherwise); its layoutPr parts that agree member for
    /// member (ParentLabelLayout, StatisticsVisibility, IndexList, ChartExType) serve both.
    /// </summary>
    internal class ftf : SeriesBase
    {
        /// <summary>tx</summary>
        public new SeriesText a;
        /// <summary>spPr</summary>
        public new AxisStyle b;
        /// <summary>valueColors (kept as read)</summary>
        public new ValueColors c;
        /// <summary>valueColorPositions (kept as read)</summary>
        public new ValueColorPositions d;
        /// <summary>dataPt</summary>
        public new List<DataPoint> e = new List<DataPoint>();
        /// <summary>The series index, when one was given.</summary>
        public new ChartExIndexValue g;
        /// <summary>layoutPr</summary>
        public ChartExLayoutProperties h;
        /// <summary>axisId</summary>
        public List<ChartExAxisId> i = new List<ChartExAxisId>();
        /// <summary>extLst</summary>
        public List<ExtensionItem> l = new List<ExtensionItem>();
        /// <summary>layoutId</summary>
        public ChartExType m;
        /// <summary>hidden</summary>
        public bool n;
        /// <summary>ownerIdx</summary>
        public uint? o;
        /// <summary>uniqueId</summary>
        public new string r;
        /// <summary>formatIdx</summary>
        public uint? s;
        /// <summary>The colour palette the series' points take their colours from.</summary>
        public ColorPalette u;
        /// <summary>dataId: the references of the categories and values.</summary>
        public ChartExSeriesData al;

        /// <summary>
        /// A copy of the series element; the lists are new, the parts they hold are shared.
        /// </summary>
        public ftf Clone()
        {
            var copy = (ftf)this.MemberwiseClone();
            copy.e = this.e != null ? new List<DataPoint>(this.e) : null;
            copy.i = this.i != null ? new List<ChartExAxisId>(this.i) : null;
            copy.l = this.l != null ? new List<ExtensionItem>(this.l) : null;
            return copy;
        }
    }

    /// <summary>An unsigned index element of an extended series.</summary>
    internal class ChartExIndexValue
    {
        public uint b;
    }

    /// <summary>An axis id of an extended series (cx:axisId: val).</summary>
    internal class ChartExAxisId
    {
        public uint b;

        public ChartExAxisId a()
        {
            return (ChartExAxisId)this.MemberwiseClone();
        }
    }

    /// <summary>The colours by value of a region map series (cx:valueColors), kept as read.</summary>
    internal class ValueColors
    {
        public ValueColors a()
        {
            return (ValueColors)this.MemberwiseClone();
        }
    }

    /// <summary>The value positions of those colours (cx:valueColorPositions), kept as read.</summary>
    internal class ValueColorPositions
    {
        public ValueColorPositions a()
        {
            return (ValueColorPositions)this.MemberwiseClone();
        }
    }

    /// <summary>The geography of a region map series (cx:geography), kept as read.</summary>
    internal class Geography
    {
        public Geography a()
        {
            return (Geography)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// The data reference of an extended series: the formulas of its categories (c) and of its
    /// values (d).
    /// </summary>
    internal class ChartExSeriesData
    {
        public string c;
        public string d;

        public ChartExSeriesData a()
        {
            return (ChartExSeriesData)this.MemberwiseClone();
        }
    }

    /// <summary>
    /// The layout settings of an extended series (cx:layoutPr): parent label layout, region
    /// label layout, visibility flags, aggregation, binning, geography, statistics, subtotals.
    /// </summary>
    internal class ChartExLayoutProperties
    {
        /// <summary>parentLabelLayout</summary>
        public ParentLabelLayout j;
        /// <summary>regionLabelLayout</summary>
        public RegionLabelLayoutElement k;
        /// <summary>visibility</summary>
        public StatisticsVisibility l;
        /// <summary>aggregation (categorical bins)</summary>
        public HistogramAggregation m;
        /// <summary>binning</summary>
        public HistogramBinning n;
        /// <summary>geography</summary>
        public Geography o;
        /// <summary>statistics</summary>
        public BoxWhiskerStatistics p;
        /// <summary>subtotals</summary>
        public IndexList q;
        /// <summary>extLst</summary>
        public List<ExtensionItem> r = new List<ExtensionItem>();

        /// <summary>
        /// A copy of the settings; the extension list is new, the parts are shared.
        /// </summary>
        public ChartExLayoutProperties a()
        {
            var copy = (ChartExLayoutProperties)this.MemberwiseClone();
            copy.r = this.r != null ? new List<ExtensionItem>(this.r) : null;
            return copy;
        }
    }

    /// <summary>regionLabelLayout (val).</summary>
    internal class RegionLabelLayoutElement
    {
        public RegionLabelLayoutKind b;
    }

    /// <summary>Which region labels a region map shows (ST_RegionLabelLayout).</summary>
    internal enum RegionLabelLayoutKind
    {
        none,
        bestFitOnly,
        showAll,
    }

    /// <summary>The aggregation of a histogram by category (cx:aggregation): no content.</summary>
    internal class HistogramAggregation
    {
    }

    /// <summary>
    /// The binning of a histogram (cx:binning): bin size (f) or bin count (g), -1 when absent,
    /// the closed side of the intervals (h), and the overflow (i) and underflow (j) texts, each
    /// "auto" or a number.
    /// </summary>
    internal class HistogramBinning
    {
        public double f = -1;
        public long g = -1;
        public IntervalClosedSide? h;
        public string i;
        public string j;
    }

    /// <summary>The closed side of a bin's interval (ST_IntervalClosedSide): left or right.</summary>
    internal enum IntervalClosedSide
    {
        l,
        r,
    }

    /// <summary>The statistics of a box and whisker series (cx:statistics: quartileMethod).</summary>
    internal class BoxWhiskerStatistics
    {
        public QuartileMethod c;
    }

    /// <summary>How quartiles are computed (ST_QuartileMethod).</summary>
    internal enum QuartileMethod
    {
        inclusive,
        exclusive,
    }

    /// <summary>
    /// A colour palette (meth, id, the colours and their brightness variations), as a chart
    /// colour style gives it.
    /// </summary>
    internal class ColorPalette
    {
        /// <summary>the colours</summary>
        public List<PresetColor> g = new List<PresetColor>();
        /// <summary>the variations, one brightness row each</summary>
        public List<ColorPaletteVariation> h = new List<ColorPaletteVariation>();
        /// <summary>id</summary>
        public string j;
        /// <summary>meth: cycle, withinLinear or withinLinearReversed</summary>
        public string k;
    }

    /// <summary>The text data of an extended series' text (cx:txData): its formula (c) and its value (d).</summary>
    internal class ChartExTextData
    {
        public ChartExFormula c;
        /// <summary>v</summary>
        public string d;

        public ChartExFormula Reference
        {
            get { return this.c; }
            set { this.c = value; }
        }
    }

    /// <summary>A formula of an extended chart's text (cx:f): its text.</summary>
    internal class ChartExFormula
    {
        public string d;

        public string Formula
        {
            get { return this.d; }
            set { this.d = value; }
        }
    }

    /// <summary>A variation of a colour palette: its luminance modulation (c) and offset (d).</summary>
    internal class ColorPaletteVariation
    {
        public PercentageTransform c;
        public PercentageTransform d;
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// How the labels of parent categories of a treemap or sunburst series are laid out; the
    /// members match the model's LabelAlignment2 one for one.
    /// </summary>
    public enum ParentDataLabelOptions
    {
        /// <summary>No parent labels.</summary>
        None,
        /// <summary>Parent labels as banners above their categories.</summary>
        Banner,
        /// <summary>Parent labels over their categories.</summary>
        Overlapping,
    }
}
