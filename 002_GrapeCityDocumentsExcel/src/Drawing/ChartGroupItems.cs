using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart group: the series of one group type (bar, line, pie ...) that are plotted on one
    /// axis group, with the group's gap width and overlap, whether its points vary their colours,
    /// and how a pie of pie or bar of pie splits its points off to the second plot. The chart
    /// option builder of the other version names it euv and reads it by letters (b, ak, g, n), the
    /// series name it BarGroupModel (w, x, aa, o).
    /// </summary>
    internal class ChartGroupItem
    {
        private readonly Chart2 chart;
        private readonly ChartGroupType groupType;
        private readonly AxisGroup axisGroup;
        private int gapWidth = 150;
        private int overlap;
        private bool varyByCategories;
        private ChartSplitType splitType = ChartSplitType.SplitByPosition;
        private double splitValue = 2;

        public ChartGroupItem(Chart2 chart, ChartGroupType groupType, AxisGroup axisGroup)
        {
            this.chart = chart;
            this.groupType = groupType;
            this.axisGroup = axisGroup;
        }

        public Chart2 Chart => this.chart;

        public ChartGroupType GroupType => this.groupType;

        public AxisGroup AxisGroup => this.axisGroup;

        /// <summary>The space between the bar clusters, in percent of a bar's width (0 to 500).</summary>
        public int GapWidth
        {
            get { return this.gapWidth; }
            set { this.gapWidth = Math.Max(0, Math.Min(500, value)); }
        }

        /// <summary>How much the bars of a cluster overlap, in percent (-100 to 100).</summary>
        public int Overlap
        {
            get { return this.overlap; }
            set { this.overlap = Math.Max(-100, Math.Min(100, value)); }
        }

        /// <summary>Whether each point (category) of the group's series takes its own colour.</summary>
        public bool VaryByCategories
        {
            get { return this.varyByCategories; }
            set { this.varyByCategories = value; }
        }

        /// <summary>How a pie of pie or bar of pie chooses the points of its second plot.</summary>
        public ChartSplitType SplitType
        {
            get { return this.splitType; }
            set { this.splitType = value; }
        }

        /// <summary>
        /// The split's threshold: the number of last points (by position), the value or the
        /// percentage below which a point goes to the second plot.
        /// </summary>
        public double SplitValue
        {
            get { return this.splitValue; }
            set { this.splitValue = value; }
        }

        /// <summary>The chart's series of this group's type on this group's axes, in their order.</summary>
        public IEnumerable<ChartSeries> GetSeries()
        {
            foreach (ChartSeries series in this.chart.SeriesCollection.Items)
            {
                if (series.AxisGroup == this.axisGroup && ChartConverter.GetGroupType(series.ChartType) == this.groupType)
                {
                    yield return series;
                }
            }
        }

        public int SeriesCount
        {
            get
            {
                int count = 0;
                foreach (ChartSeries series in this.GetSeries())
                {
                    count++;
                }
                return count;
            }
        }

        public IEnumerable<ChartSeries> b() => this.GetSeries();

        public int ak => this.SeriesCount;

        public int g => this.gapWidth;

        public int n => this.overlap;

        public ChartSplitType w => this.splitType;

        /// <summary>The split threshold as a whole number (points by position).</summary>
        public int x => (int)this.splitValue;

        /// <summary>The split threshold as it is (SplitValue).</summary>
        public double e => this.splitValue;

        public bool aa => this.varyByCategories;

        public Chart2 o => this.chart;

        /// <summary>
        /// Takes the group's settings from the plot area of a chart part: the plot area's groups of
        /// this type are written primary axis first, so the first one is the primary group's and
        /// the second the secondary group's. A bar group gives its gap width and overlap, a 3-D bar
        /// group its gap width, a pie of pie its gap width and split, and every group that writes
        /// varyColors whether its points vary their colours.
        /// </summary>
        public void ApplyPlotArea(PlotArea plotArea, DrawingContext2 context)
        {
            if (plotArea == null || plotArea.i == null)
            {
                return;
            }
            int wanted = this.axisGroup == AxisGroup.Primary ? 0 : 1;
            int seen = 0;
            foreach (ChartGroup group in plotArea.i)
            {
                if (ChartConverter.GetGroupType(ChartConverter.GetGroupChartType(group)) != this.groupType)
                {
                    continue;
                }
                if (seen++ != wanted)
                {
                    continue;
                }
                if (group is fka bar)
                {
                    if (bar.j != null)
                    {
                        this.GapWidth = bar.j.b;
                    }
                    if (bar.a != null)
                    {
                        this.Overlap = bar.a.b;
                    }
                }
                else if (group is fkb bar3D && bar3D.j != null)
                {
                    this.GapWidth = bar3D.j.b;
                }
                this.LoadVaryColors(group);
                if (group is fkl ofPie)
                {
                    this.LoadSplit(ofPie);
                }
                return;
            }
        }

        private void LoadVaryColors(ChartGroup group)
        {
            BooleanValue varyColors = null;
            switch (group)
            {
                case fka bar:
                    varyColors = bar.g;
                    break;
                case fkb bar3D:
                    varyColors = bar3D.g;
                    break;
                case fjk line:
                    varyColors = line.g;
                    break;
                case fjl line3D:
                    varyColors = line3D.g;
                    break;
                case fkd area:
                    varyColors = area.g;
                    break;
                case fke area3D:
                    varyColors = area3D.g;
                    break;
                case fjs radar:
                    varyColors = radar.e;
                    break;
                case fjp scatter:
                    varyColors = scatter.e;
                    break;
                case fkf pie:
                    varyColors = pie.a;
                    break;
            }
            if (varyColors != null)
            {
                this.varyByCategories = varyColors.c;
            }
        }

        private void LoadSplit(fkl ofPie)
        {
            if (ofPie.b != null)
            {
                this.GapWidth = ofPie.b.b;
            }
            if (ofPie.c != null)
            {
                switch (ofPie.c.b)
                {
                    case SplitKind.cust:
                        this.splitType = ChartSplitType.SplitByCustomSplit;
                        break;
                    case SplitKind.percent:
                        this.splitType = ChartSplitType.SplitByPercentValue;
                        break;
                    case SplitKind.val:
                        this.splitType = ChartSplitType.SplitByValue;
                        break;
                    default:
                        this.splitType = ChartSplitType.SplitByPosition;
                        break;
                }
            }
            if (ofPie.d != null)
            {
                this.splitValue = ofPie.d.b;
            }
        }
    }

    /// <summary>How a pie of pie or bar of pie chart chooses the points of its second plot.</summary>
    public enum ChartSplitType
    {
        /// <summary>The last points, by position.</summary>
        SplitByPosition = 1,
        /// <summary>The points below a value.</summary>
        SplitByValue = 2,
        /// <summary>The points below a percentage of the total.</summary>
        SplitByPercentValue = 3,
        /// <summary>The points chosen one by one.</summary>
        SplitByCustomSplit = 4,
    }

    /// <summary>
    /// A chart's groups of one type: one for each axis group that has series of the type, the
    /// primary group first. A group keeps its settings while its series come and go.
    /// </summary>
    internal class ChartGroupItemCollection : IEnumerable<ChartGroupItem>
    {
        private readonly Chart2 chart;
        private readonly ChartGroupType groupType;
        private readonly Dictionary<AxisGroup, ChartGroupItem> groups = new Dictionary<AxisGroup, ChartGroupItem>();

        public ChartGroupItemCollection(Chart2 chart, ChartGroupType groupType)
        {
            this.chart = chart;
            this.groupType = groupType;
        }

        public ChartGroupType GroupType => this.groupType;

        private List<ChartGroupItem> ActiveGroups
        {
            get
            {
                var list = new List<ChartGroupItem>();
                foreach (AxisGroup axisGroup in new[] { AxisGroup.Primary, AxisGroup.Secondary })
                {
                    ChartGroupItem group;
                    if (!this.groups.TryGetValue(axisGroup, out group))
                    {
                        group = new ChartGroupItem(this.chart, this.groupType, axisGroup);
                    }
                    if (group.SeriesCount > 0)
                    {
                        this.groups[axisGroup] = group;
                        list.Add(group);
                    }
                }
                return list;
            }
        }

        public int Count => this.ActiveGroups.Count;

        public ChartGroupItem this[int index] => this.ActiveGroups[index];

        public IEnumerator<ChartGroupItem> GetEnumerator() => this.ActiveGroups.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
    }

    /// <summary>
    /// The chart groups of a chart that have series, group type by group type in the order of
    /// ChartGroupType, each type's primary group first.
    /// </summary>
    internal class ActiveChartGroupList
    {
        private readonly Chart2 chart;

        public ActiveChartGroupList(Chart2 chart)
        {
            this.chart = chart;
        }

        public int Count
        {
            get
            {
                int count = 0;
                foreach (ChartGroupType groupType in Enum.GetValues(typeof(ChartGroupType)))
                {
                    count += this.chart.GetOrCreateGroup(groupType).Count;
                }
                return count;
            }
        }

        public IEnumerator<ChartGroupItem> EnumerateGroups()
        {
            foreach (ChartGroupType groupType in Enum.GetValues(typeof(ChartGroupType)))
            {
                foreach (ChartGroupItem group in this.chart.GetOrCreateGroup(groupType))
                {
                    yield return group;
                }
            }
        }
    }
}
