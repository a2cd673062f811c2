using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart's series in their order, as the chart (Chart2.SeriesCollection) and each series
    /// (ChartSeries.ParentGroup; the series' version names it eyc and reads it by letters) reach
    /// them: the series of an axis group, a series' position, removing a series, whether the
    /// series take their data by rows or by columns.
    /// </summary>
    internal partial class SeriesCollection2
    {
        private readonly Chart2 chart;
        private readonly List<ChartSeries> items = new List<ChartSeries>();

        public SeriesCollection2(Chart2 chart)
        {
            this.chart = chart;
        }

        /// <summary>The chart the series belong to.</summary>
        public Chart2 Chart => this.chart;

        public List<ChartSeries> Items => this.items;

        public int Count => this.items.Count;

        /// <summary>The number of series, under the name the series read it by.</summary>
        public int b => this.items.Count;

        public ChartSeries this[int index] => this.items[index];

        /// <summary>Whether the series take their values from the rows or the columns of the source.</summary>
        public RowCol PlotBy { get; set; } = RowCol.Columns;

        /// <summary>All series, in their order.</summary>
        public IEnumerable<ChartSeries> ho_ => this.items;

        public IEnumerator<ChartSeries> EnumerateSeries() => this.items.GetEnumerator();

        public IEnumerator<ChartSeries> GetSeriesEnumerator() => this.items.GetEnumerator();

        /// <summary>The series plotted on an axis group, in their order.</summary>
        public List<ChartSeries> GetSeriesByGroup(AxisGroup axisGroup)
        {
            return this.GetSeriesList(false, axisGroup);
        }

        /// <summary>
        /// The series, or those of an axis group, in their order; with visibleOnly, without the
        /// series whose values all stand in hidden cells.
        /// </summary>
        public List<ChartSeries> GetSeriesList(bool visibleOnly, AxisGroup? axisGroup)
        {
            var list = new List<ChartSeries>();
            foreach (ChartSeries series in this.items)
            {
                if (axisGroup.HasValue && series.AxisGroup != axisGroup.Value)
                {
                    continue;
                }
                if (visibleOnly && series.HasEmptyValueRanges)
                {
                    continue;
                }
                list.Add(series);
            }
            return list;
        }

        /// <summary>GetSeriesList under the name the axes read it by.</summary>
        public List<ChartSeries> g(bool visibleOnly, AxisGroup? axisGroup) => this.GetSeriesList(visibleOnly, axisGroup);

        /// <summary>The series at a position among all series, or among those of an axis group; null past the end.</summary>
        public ChartSeries GetSeriesAt(int index, AxisGroup? axisGroup)
        {
            List<ChartSeries> list = this.GetSeriesList(false, axisGroup);
            return index >= 0 && index < list.Count ? list[index] : null;
        }

        /// <summary>A series' position among the chart's series; -1 for one the chart does not hold.</summary>
        public int IndexOf(ChartSeries series) => this.items.IndexOf(series);

        /// <summary>
        /// The position a series takes its automatic colour and marker by: its position among the
        /// chart's series, or the number of series for one the chart does not hold yet.
        /// </summary>
        public int GetColorIndex(ChartSeries series)
        {
            int index = this.items.IndexOf(series);
            return index == -1 ? this.items.Count : index;
        }

        /// <summary>
        /// Takes a deleted series out: the plot orders above its own move down by one, and the
        /// chart is told the series collection changed.
        /// </summary>
        /// <summary>
        /// The series take their places by their plot order again (after a series' order became
        /// automatic or fixed); the chart is told the collection changed.
        /// </summary>
        public void RemoveDeletedSeries()
        {
            List<ChartSeries> ordered = new List<ChartSeries>(this.items);
            ordered.Sort((first, second) => first.PlotOrder.CompareTo(second.PlotOrder));
            this.items.Clear();
            this.items.AddRange(ordered);
            this.chart.NotifyChange(ChartChangeTarget.SeriesCollection, this, "Collection", this.items.Count, this.items.Count);
        }

        public void Remove(ChartSeries series)
        {
            int order = series.PlotOrder;
            if (!this.items.Remove(series))
            {
                return;
            }
            foreach (ChartSeries other in this.items)
            {
                other.ShiftPlotOrder(order);
            }
            this.chart.NotifyChange(ChartChangeTarget.SeriesCollection, this, "Count", this.items.Count, this.items.Count + 1);
        }
    }
}
