namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A chart's data table (the grid of the series' values under the plot area), as the chart
    /// makes it when its data table is turned on for a column, line, bar or area chart
    /// (Chart2.HasTrendlines, which names the data table) and hands it out while it is on (Chart2.Trendlines). Its settings
    /// in the part (c:dTable: borders, outline, legend keys) stay with the plot area's model.
    /// </summary>
    internal class ChartDataTable
    {
        public ChartDataTable(Chart2 chart)
        {
            this.Chart = chart;
        }

        /// <summary>The chart the data table belongs to.</summary>
        public Chart2 Chart { get; }
    }
}
