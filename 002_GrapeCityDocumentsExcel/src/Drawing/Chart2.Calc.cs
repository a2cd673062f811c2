using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// What a chart's series tell it about their data (ChartSeries.cs calls these by its version's
    /// letters): the values (a, c) or categories (b, d) of the primary or secondary group's series
    /// were read again, so the axes of that group work their automatic scales out again; and
    /// whether the series plot visible cells only (y).
    /// </summary>
    internal partial class Chart2
    {
        /// <summary>Whether the series plot visible cells only (their default for skipping blanks).</summary>
        internal bool y => this.IsUpdateEnabled;

        /// <summary>The values of the primary group's series wait for their formulas (true) or were read (false: the value axis's scale follows them).</summary>
        internal void a(bool dirty)
        {
            if (!dirty)
            {
                this.primaryValueAxis?.RecalcMinMax();
            }
        }

        /// <summary>The categories of the primary group's series wait (true) or were read (false: a numeric category axis follows them).</summary>
        internal void b(bool dirty)
        {
            if (!dirty && this.primaryCategoryAxis != null && this.primaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
            {
                this.primaryCategoryAxis.RecalcMinMax();
            }
        }

        /// <summary>The values of the secondary group's series wait (true) or were read (false).</summary>
        internal void c(bool dirty)
        {
            if (!dirty)
            {
                this.secondaryValueAxis?.RecalcMinMax();
            }
        }

        /// <summary>The categories of the secondary group's series wait (true) or were read (false).</summary>
        internal void d(bool dirty)
        {
            if (!dirty && this.secondaryCategoryAxis != null && this.secondaryCategoryAxis.EffectiveCategoryType != CategoryType.CategoryScale)
            {
                this.secondaryCategoryAxis.RecalcMinMax();
            }
        }

        /// <summary>
        /// The chart as its sheet's shape collection tells it of cell changes (ChartShape.Core.Model):
        /// the chart itself, whose series read their ranges again.
        /// </summary>
        internal Chart2 Model => this;

        /// <summary>
        /// Cells of the chart's sheet changed (rows or columns inserted, deleted or hidden, or their
        /// values): each series whose ranges meet one of them reads those ranges again. Ranges that
        /// name another sheet than the series' own are passed over.
        /// </summary>
        internal void OnRangesChanged(List<CellReference> ranges)
        {
            if (ranges == null || ranges.Count == 0)
            {
                return;
            }
            for (int i = 0; i < this.SeriesCollection.Count; i++)
            {
                ChartSeries series = this.SeriesCollection[i];
                string sheetName = series.SheetData?.Name;
                List<RenderArea> areas = new List<RenderArea>();
                foreach (CellReference range in ranges)
                {
                    if (range.SheetName == null || sheetName == null || string.Equals(range.SheetName, sheetName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        areas.Add(new RenderArea(range.m, range.n, range.y, range.z));
                    }
                }
                if (areas.Count > 0)
                {
                    series.RefreshRanges(areas);
                }
            }
        }

        /// <summary>
        /// The number format of a block of the chart's sheet changed: the series whose ranges meet
        /// it read them again, so their values carry the new format code to the axes and labels.
        /// </summary>
        internal void OnFormatChanged(CellRange5 key, CellFormat4 format)
        {
            if (key.IsEmpty)
            {
                return;
            }
            List<RenderArea> areas = new List<RenderArea> { new RenderArea(key.Row, key.Column, key.RowCount, key.ColumnCount) };
            for (int i = 0; i < this.SeriesCollection.Count; i++)
            {
                this.SeriesCollection[i].RefreshRanges(areas);
            }
        }
    }

    /// <summary>The chart rule that needs a chart (built with the chart, Chart2.Calc.cs).</summary>
    internal static partial class ChartConverter
    {
        /// <summary>Whether the sheet renderer draws the chart: one of a type the chart view model has plots for.</summary>
        public static bool CanRender(Chart2 chart) => chart != null && HasViewModelPlot(chart.ChartType);
    }
}
