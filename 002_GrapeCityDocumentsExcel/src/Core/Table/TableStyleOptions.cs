/*
 * Holds a table style name and the display flags for the header and totals rows, first and last
 * columns, row and column stripes, and the filter and totals-row buttons.
 */
namespace GrapeCity.Documents.Excel.Core.Table
{
    internal class TableStyleOptions
    {
        public string StyleName { get; set; }
        public bool ShowHeaderRow { get; set; }
        public bool ShowTotalsRow { get; set; }
        public bool ShowFirstColumn { get; set; }
        public bool ShowLastColumn { get; set; }
        public bool ShowRowStripes { get; set; }
        public bool ShowColumnStripes { get; set; }
        public bool ShowFilterButton { get; set; }
        public bool ShowTotalsRowButton { get; set; }

        /// <summary>
        /// Copies all nine properties; since they are a string and bools, the copy shares no
        /// mutable state with the source.
        /// </summary>
        public TableStyleOptions Clone()
        {
            return new TableStyleOptions
            {
                StyleName = this.StyleName,
                ShowHeaderRow = this.ShowHeaderRow,
                ShowTotalsRow = this.ShowTotalsRow,
                ShowFirstColumn = this.ShowFirstColumn,
                ShowLastColumn = this.ShowLastColumn,
                ShowRowStripes = this.ShowRowStripes,
                ShowColumnStripes = this.ShowColumnStripes,
                ShowFilterButton = this.ShowFilterButton,
                ShowTotalsRowButton = this.ShowTotalsRowButton
            };

        }
    }
}
