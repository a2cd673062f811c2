namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The row and column layout a template cell had, kept (when the template preserves layout) to
    /// lay out what the cell expands to alike: whether its row and column were hidden or filtered,
    /// and their height and width (-1 for the sheet's default).
    /// </summary>
    internal class TokenInfo
    {
        public bool IsSet { get; set; }

        public bool RowHidden { get; set; }

        public bool ColumnHidden { get; set; }

        public bool RowFiltered { get; set; }

        public bool ColumnFiltered { get; set; }

        public bool RowHidden2 { get; set; }

        public bool ColumnHidden2 { get; set; }

        public double RowHeight { get; set; }

        public double ColumnWidth { get; set; }
    }
}
