using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// How a shape's cell anchor follows inserted and deleted rows, columns and cell ranges (the
    /// sheet's layout events, ShapeCollection). Cells at or after the insertion point move by the
    /// count inserted; a corner inside deleted cells lands on the first cell after them, at its
    /// start. The caller then recomputes the shape's bounds (UpdateAnchor, or UpdateSize and
    /// UpdatePosition for a shape that moves without sizing).
    /// </summary>
    internal abstract partial class Shape2
    {
        /// <summary>Whether a band of rows or columns holds a cell's first row and column (a note's or thread's cell).</summary>
        internal static bool AreaHoldsCell(RenderArea area, CellRange5 cell)
        {
            return cell.Row >= area.o && cell.Row < area.q && cell.Column >= area.p && cell.Column < area.r;
        }

        /// <summary>The group the shape stands in (its parent group), or null.</summary>
        public override ShapeCollectionBase a
        {
            get { return this.ParentGroup; }
        }

        internal void OnRowsColumnsInserted(List<CellReference> ranges, Placement placement)
        {
            foreach (CellReference range in ranges)
            {
                if (!range.HasColumn)
                {
                    this.InsertRowsInAnchor(range.StartRow, range.RowCount);
                }
                else if (!range.HasRow)
                {
                    this.InsertColumnsInAnchor(range.StartColumn, range.ColumnCount);
                }
            }
        }

        internal void OnRowsColumnsDeleted(List<CellReference> ranges, Placement placement)
        {
            // Deleted from the last range to the first, so the earlier ranges' indexes still hold.
            for (int i = ranges.Count - 1; i >= 0; i--)
            {
                CellReference range = ranges[i];
                if (!range.HasColumn)
                {
                    this.DeleteRowsFromAnchor(range.StartRow, range.RowCount);
                }
                else if (!range.HasRow)
                {
                    this.DeleteColumnsFromAnchor(range.StartColumn, range.ColumnCount);
                }
            }
        }

        /// <summary>
        /// Cells shifted down (or right) by an insertion into a range move the shape only when it
        /// lies within the range's columns (or rows).
        /// </summary>
        internal void OnRangeInserted(CellReference range, CellShiftDirection direction, Placement placement)
        {
            if (direction == CellShiftDirection.Down && this.WithinColumns(range))
            {
                this.InsertRowsInAnchor(range.StartRow, range.RowCount);
            }
            else if (direction == CellShiftDirection.Right && this.WithinRows(range))
            {
                this.InsertColumnsInAnchor(range.StartColumn, range.ColumnCount);
            }
        }

        internal void OnRangeDeleted(CellReference range, CellShiftDirection direction, Placement placement)
        {
            if (direction == CellShiftDirection.Up && this.WithinColumns(range))
            {
                this.DeleteRowsFromAnchor(range.StartRow, range.RowCount);
            }
            else if (direction == CellShiftDirection.Left && this.WithinRows(range))
            {
                this.DeleteColumnsFromAnchor(range.StartColumn, range.ColumnCount);
            }
        }

        private bool WithinColumns(CellReference range)
        {
            return this.LeftColumnIndex >= range.StartColumn && this.RightColumnIndex <= range.EndColumn;
        }

        private bool WithinRows(CellReference range)
        {
            return this.TopRowIndex >= range.StartRow && this.BottomRowIndex <= range.EndRow;
        }

        private void InsertRowsInAnchor(int at, int count)
        {
            if (this.TopRowIndex >= at)
            {
                this.TopRowIndex += count;
            }
            if (this.BottomRowIndex >= at)
            {
                this.BottomRowIndex += count;
            }
        }

        private void InsertColumnsInAnchor(int at, int count)
        {
            if (this.LeftColumnIndex >= at)
            {
                this.LeftColumnIndex += count;
            }
            if (this.RightColumnIndex >= at)
            {
                this.RightColumnIndex += count;
            }
        }

        private void DeleteRowsFromAnchor(int at, int count)
        {
            int end = at + count - 1;
            if (this.TopRowIndex > end)
            {
                this.TopRowIndex -= count;
            }
            else if (this.TopRowIndex >= at)
            {
                this.TopRowIndex = at;
                this.TopCellOffset = 0;
            }
            if (this.BottomRowIndex > end)
            {
                this.BottomRowIndex -= count;
            }
            else if (this.BottomRowIndex >= at)
            {
                this.BottomRowIndex = at;
                this.BottomCellOffset = 0;
            }
        }

        private void DeleteColumnsFromAnchor(int at, int count)
        {
            int end = at + count - 1;
            if (this.LeftColumnIndex > end)
            {
                this.LeftColumnIndex -= count;
            }
            else if (this.LeftColumnIndex >= at)
            {
                this.LeftColumnIndex = at;
                this.LeftCellOffset = 0;
            }
            if (this.RightColumnIndex > end)
            {
                this.RightColumnIndex -= count;
            }
            else if (this.RightColumnIndex >= at)
            {
                this.RightColumnIndex = at;
                this.RightCellOffset = 0;
            }
        }
    }
}
