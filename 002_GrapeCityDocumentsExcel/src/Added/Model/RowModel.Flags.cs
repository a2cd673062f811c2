namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The per-row flag of the axis as ISheet names it: a row (column) is flagged when it is the
    /// summary row of a collapsed outline group (the collapsed markers, au).
    /// </summary>
    internal partial class RowModel
    {
        public bool GetRowFlag(int index)
        {
            return this.IsCollapsedRow(index);
        }

        public void SetRowFlag(int index, bool value)
        {
            this.SetCollapsedRow(index, value);
        }

        /// <summary>Drops every collapsed marker; the groups stay as their outline levels give them.</summary>
        public void ClearRowFlags()
        {
            this.CollapsedRows.Clear();
        }
    }
}
