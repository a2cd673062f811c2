namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A cell reference written in a template expression (A1, $A$1:B3, a whole row 2:2 or column
    /// B:B) as the template parser reads it: its flags (ipr, the CellRangeFlags bits), the row and
    /// column (m, n) and the last row and column (o, p), each relative part made absolute from the
    /// template cell. s, t, v and w tell whether the row, the column, the last row and the last
    /// column are relative; x is a reference to whole rows or whole columns (it lacks the row or
    /// the column part).
    /// </summary>
    internal struct TemplateReference
    {
        public CellRangeFlags ipr;

        public int m;

        public int n;

        public int o;

        public int p;

        public bool s => (this.ipr & CellRangeFlags.RowIsRelative) == CellRangeFlags.RowIsRelative;

        public bool t => (this.ipr & CellRangeFlags.ColumnIsRelative) == CellRangeFlags.ColumnIsRelative;

        public bool v => (this.ipr & CellRangeFlags.LastRowIsRelative) == CellRangeFlags.LastRowIsRelative;

        public bool w => (this.ipr & CellRangeFlags.LastColumnIsRelative) == CellRangeFlags.LastColumnIsRelative;

        public bool x => (this.ipr & CellRangeFlags.Row) != CellRangeFlags.Row || (this.ipr & CellRangeFlags.Column) != CellRangeFlags.Column;
    
        /// <summary>The reference as the workbook's formulas keep it (the same flag bits; the end only for a range).</summary>
        public static implicit operator CellReference(TemplateReference reference)
        {
            CellReference result = new CellReference();
            result.StartRow = reference.m;
            result.StartColumn = reference.n;
            if ((reference.ipr & CellRangeFlags.Range) == CellRangeFlags.Range)
            {
                result.EndRow = reference.o;
                result.EndColumn = reference.p;
            }
            result.Flags = (CellReferenceFlags)reference.ipr;
            return result;
        }
    }
}
