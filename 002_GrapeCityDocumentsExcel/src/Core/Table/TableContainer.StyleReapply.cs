namespace GrapeCity.Documents.Excel.Core.Table
{
    internal partial interface TableCollection2
    {
        /// <summary>
        /// The formats the tables' styles give the cells of the ranges, as GetStyleFormats(ranges, clip); with
        /// underRanges only the tables under the ranges' own cells give formats (not every table
        /// within the ranges' bounds), as the workbook JSON reader reapplies them after a style.
        /// </summary>
        CellFormatList<CellFormat4> GetStyleFormats(CalcOperand ranges, bool clip, bool underRanges);
    }

    internal partial class TableContainer
    {
        public CellFormatList<CellFormat4> GetStyleFormats(CalcOperand ranges, bool clip, bool underRanges)
        {
            if (!underRanges)
            {
                return this.GetStyleFormats(ranges, clip);
            }
            CellFormatList<CellFormat4> formats = new CellFormatList<CellFormat4>();
            if (ranges == null || ranges.IsEmpty)
            {
                return formats;
            }
            CellRange5 bounds = ranges.Bounds;
            foreach (TableDefinition table in this.tables)
            {
                if (ranges.Intersects(table.Range))
                {
                    table.ApplyStyleFormats(formats, bounds);
                }
            }
            if (clip && !formats.IsEmpty)
            {
                formats.KeepRegion(ranges);
            }
            return formats;
        }
    }
}
