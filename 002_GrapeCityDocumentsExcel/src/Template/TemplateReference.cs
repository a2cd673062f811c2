namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A cell reference written in a template expression (A1, $A$1:B3, a whole row 2:2 or column
    /// B:B) as the template parser reads it: its Flags (the CellRangeFlags bits), the row and
    /// column (StartRow, StartColumn) and the last row and column (EndRow, EndColumn), each relative
    /// part made absolute from the template cell. IsRowRelative, IsColumnRelative, IsEndRowRelative
    /// and IsEndColumnRelative tell whether the row, the column, the last row and the last column
    /// are relative; IsWholeRowsOrColumns is a reference to whole rows or whole columns (it lacks the
    /// row or the column part).
    /// </summary>
    internal struct TemplateReference
    {
        public CellRangeFlags Flags;

        public int StartRow;

        public int StartColumn;

        public int EndRow;

        public int EndColumn;

        public bool IsRowRelative => (this.Flags & CellRangeFlags.RowIsRelative) == CellRangeFlags.RowIsRelative;

        public bool IsColumnRelative => (this.Flags & CellRangeFlags.ColumnIsRelative) == CellRangeFlags.ColumnIsRelative;

        public bool IsEndRowRelative => (this.Flags & CellRangeFlags.LastRowIsRelative) == CellRangeFlags.LastRowIsRelative;

        public bool IsEndColumnRelative => (this.Flags & CellRangeFlags.LastColumnIsRelative) == CellRangeFlags.LastColumnIsRelative;

        public bool IsWholeRowsOrColumns => (this.Flags & CellRangeFlags.Row) != CellRangeFlags.Row || (this.Flags & CellRangeFlags.Column) != CellRangeFlags.Column;
    
        /// <summary>The reference as the workbook's formulas keep it (the same flag bits; the end only for a range).</summary>
        public static implicit operator CellReference(TemplateReference reference)
        {
            CellReference result = new CellReference();
            result.StartRow = reference.StartRow;
            result.StartColumn = reference.StartColumn;
            if ((reference.Flags & CellRangeFlags.Range) == CellRangeFlags.Range)
            {
                result.EndRow = reference.EndRow;
                result.EndColumn = reference.EndColumn;
            }
            result.Flags = (CellReferenceFlags)reference.Flags;
            return result;
        }
    }
}
