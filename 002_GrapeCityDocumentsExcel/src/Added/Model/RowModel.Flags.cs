namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The per-row flag of the axis as ISheet names it: a row (column) is flagged when it is the
    /// summary row of a collapsed outline group (the collapsed markers, au).
    /// </summary>
    internal partial class RowModel
    {
        /// <summary>Whether the axis's headers show (row numbers or column letters).</summary>
        public bool ShowHeaders { get; set; } = true;

        /// <summary>Whether the sheet's gridlines show; the rows' axis keeps it for the sheet (Worksheet2.ShowGridlines).</summary>
        public bool GridlinesVisible { get; set; } = true;

        public bool GetRowFlag(int index)
        {
            return this.IsCollapsedRow(index);
        }

        public void SetRowFlag(int index, bool value)
        {
            this.SetCollapsedRow(index, value);
        }

        /// <summary>Sets the size of a span in the axis's unit (0 or less hides it), as HiddenRanges does.</summary>
        public void ApplySize(int index, int count, double size)
        {
            this.HiddenRanges(index, count, size);
        }

        /// <summary>Drops every collapsed marker; the groups stay as their outline levels give them.</summary>
        public void ClearRowFlags()
        {
            this.CollapsedRows.Clear();
        }
    }
}
