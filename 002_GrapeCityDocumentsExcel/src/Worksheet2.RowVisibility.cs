using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet model's side of IWorksheet4 and Worksheet3 that its other partial files do not give:
    /// a row's visibility, and the notices, digit width and row fitting its row and column model asks for.
    /// </summary>
    internal partial class Worksheet2
    {
        /// <summary>
        /// Shows or hides one row (zero-based, as GetRowHeightAndWrap takes it); true when its
        /// visibility changed.
        /// </summary>
        bool IWorksheet4.SetRowVisible(int row, bool visible)
        {
            if (this.IsHiddenAt(row, true) != visible)
            {
                return false;
            }
            this.SetBooleanValue(row, 1, !visible);
            return true;
        }

        void Worksheet3.ul(CellRefSet spans, bool isRow, RangeAction action)
        {
            this.ApplyDrawingPositions(spans, isRow, action);
        }

        void Worksheet3.uk(CellRefSet spans, bool isRow, RangeAction action)
        {
            this.ApplyDrawingSizes(spans, isRow, action);
        }

        double Worksheet3.ts(RenderTarget target)
        {
            return this.GetCharWidth(target);
        }

        void Worksheet3.up(List<CellRange5> ranges, bool includeMerged)
        {
            this.AutoFitRows(ranges, includeMerged);
        }
    }
}
