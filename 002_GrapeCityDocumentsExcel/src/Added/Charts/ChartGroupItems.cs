using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart group: the series of one group type (bar, line, pie ...) that are plotted on one
    /// axis group, with the group's gap width and overlap. The chart option builder of the other
    /// version names it euv and reads it by letters (b, ak, g, n).
    /// </summary>
    internal class ChartGroupItem
    {
        private readonly Chart2 chart;
        private readonly ChartGroupType groupType;
        private readonly AxisGroup axisGroup;
        private int gapWidth = 150;
        private int overlap;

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

        /// <summary>
        /// Takes the group's settings from the plot area of a chart part: the plot area's groups of
        /// this type are written primary axis first, so the first one is the primary group's and
        /// the second the secondary group's. A bar group gives its gap width and overlap, a 3-D bar
        /// group its gap width.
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
                return;
            }
        }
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
