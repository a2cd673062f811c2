using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The values a formula of a series' part gives (the custom values of its error bars).</summary>
    internal partial class ChartSeries
    {
        /// <summary>
        /// What a series formula that does not bind does (InvalidFormulaHandling): the workbook
        /// keeps no such setting, the loader of the series gives its open options' handling; a
        /// series no loader told throws, the handling's default.
        /// </summary>
        internal InvalidFormulaHandling InvalidFormulaMode { get; set; }

        /// <summary>Whether the series is hidden (an extended chart's hidden series).</summary>
        internal bool IsHidden => this.isHidden;

        /// <summary>
        /// The key of the plot the series is drawn in by the chart options: series of the same
        /// chart type on the same axis group share one ("ColumnClustered1" for the primary axes).
        /// </summary>
        internal string GroupKey
        {
            get
            {
                ChartType type = this.ChartTypeOverride == default(ChartType) ? this.ChartType : this.ChartTypeOverride;
                return type.ToString() + ((int)this.AxisGroup).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Whether a changed area of the sheet and the cells of a reference overlap.</summary>
        private static bool Intersects(RenderArea area, CellReference reference)
        {
            long rowEnd = (long)reference.m + reference.y;
            long columnEnd = (long)reference.n + reference.z;
            return area.Row < rowEnd && reference.m < area.q && area.Column < columnEnd && reference.n < area.r;
        }

        /// <summary>
        /// Evaluates a formula on the chart's sheet and gives its numbers: the values of the cells
        /// of the ranges it refers to, or of the array it makes; a value that is no number gives a
        /// gap. Null when the sheet does not calculate or the formula gives neither.
        /// </summary>
        internal List<double?> ReadFormulaValues(string formula)
        {
            formula = this.StripFormulaPrefix(formula);
            if (string.IsNullOrEmpty(formula) || this.SheetData == null || !this.SheetData.Workbook.EnableCalculation)
            {
                return null;
            }
            object evaluated = this.SheetData.Evaluate(formula, true);
            List<object> items = null;
            if (evaluated is List<CellReference> ranges)
            {
                items = this.ReadCellValues(ranges);
            }
            else if (evaluated is Array array)
            {
                items = new List<object>();
                foreach (object item in array)
                {
                    items.Add(item);
                }
            }
            if (items == null)
            {
                return null;
            }
            AnchorHelper.TryGetNumbers(items.ToArray(), out double?[] numbers);
            return numbers != null ? new List<double?>(numbers) : null;
        }
    }
}
