/*
 * Holds a table's style name and its display flags: header row, totals row, first and last column
 * emphasis, row and column stripes, filter button and auto filter. Each property reads or writes
 * its backing field directly, with no validation and no side effects on any table or worksheet.
 * Until they are set, every flag is false and the style name is null, as C# field defaults give.
 */
namespace GrapeCity.Documents.Excel.Core.Table
{
    internal class TableStyleOptions
    {
        public string StyleName
        {
            get => this.styleName;
            set => this.styleName = value;
        }
        public bool ShowHeaderRow
        {
            get => this.showHeaderRow;
            set => this.showHeaderRow = value;
        }
        public bool ShowTotalRow
        {
            get => this.showTotalRow;
            set => this.showTotalRow = value;
        }
        public bool ShowFirstColumn
        {
            get => this.showFirstColumn;
            set => this.showFirstColumn = value;
        }
        public bool ShowLastColumn
        {
            get => this.showLastColumn;
            set => this.showLastColumn = value;
        }
        public bool ShowRowStripes
        {
            get => this.showRowStripes;
            set => this.showRowStripes = value;
        }
        public bool ShowColumnStripes
        {
            get => this.showColumnStripes;
            set => this.showColumnStripes = value;
        }
        public bool ShowFilterButton
        {
            get => this.showFilterButton;
            set => this.showFilterButton = value;
        }
        public bool ShowAutoFilter
        {
            get => this.showAutoFilter;
            set => this.showAutoFilter = value;
        }

        /// <summary>
        /// Copies all nine values through the properties. The only reference-typed member is an
        /// immutable string, so the copy shares no changeable state with the original, and later
        /// edits to either object do not affect the other.
        /// </summary>
        public TableStyleOptions Clone()
        {
            return new TableStyleOptions
            {
                StyleName = this.StyleName,
                ShowHeaderRow = this.ShowHeaderRow,
                ShowTotalRow = this.ShowTotalRow,
                ShowFirstColumn = this.ShowFirstColumn,
                ShowLastColumn = this.ShowLastColumn,
                ShowRowStripes = this.ShowRowStripes,
                ShowColumnStripes = this.ShowColumnStripes,
                ShowFilterButton = this.ShowFilterButton,
                ShowAutoFilter = this.ShowAutoFilter
            };
        }

        private string styleName;
        private bool showHeaderRow, showTotalRow, showFirstColumn, showLastColumn, showRowStripes, showColumnStripes, showFilterButton, showAutoFilter;
    }
}
