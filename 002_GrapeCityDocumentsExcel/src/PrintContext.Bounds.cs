using System;

namespace GrapeCity.Documents.Excel
{
    internal partial class PrintContext
    {
        /// <summary>
        /// The cells the sheet prints as one block: from the first row and column of its print
        /// ranges that hold anything (HasContent) to the last row and column of them; Empty when
        /// none does (the sheet has nothing to print), as the HTML export lays out a sheet.
        /// </summary>
        public CellRange5 GetPrintBounds()
        {
            int firstRow = int.MaxValue;
            int firstColumn = int.MaxValue;
            int lastRow = -1;
            int lastColumn = -1;
            foreach (IRange range in GetPrintRanges(this.h))
            {
                if (range == null || !this.HasContent(range))
                {
                    continue;
                }
                firstRow = Math.Min(firstRow, range.Row);
                firstColumn = Math.Min(firstColumn, range.Column);
                lastRow = Math.Max(lastRow, range.LastRow);
                lastColumn = Math.Max(lastColumn, range.LastColumn);
            }
            if (lastRow < 0)
            {
                return CellRange5.Empty;
            }
            return new CellRange5(firstRow, firstColumn, lastRow - firstRow + 1, lastColumn - firstColumn + 1);
        }
    }
}
