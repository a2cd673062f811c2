using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// How a shape's cell anchor follows inserted and deleted rows, columns and cell ranges (the
    /// sheet's layout events, ShapeCollection): the sheet's ranges are handed to Shape2's own
    /// shifts (AdjustForInsertedRanges, AdjustForDeletedRanges, ShiftForInsert, ShiftForDelete),
    /// which follow the shape's placement (a moving-and-sizing shape grows over inserted cells
    /// inside it).
    /// </summary>
    internal abstract partial class Shape2
    {
        /// <summary>Whether a band of rows or columns holds a cell's first row and column (a note's or thread's cell).</summary>
        internal static bool AreaHoldsCell(RenderArea area, CellRange5 cell)
        {
            return cell.Row >= area.o && cell.Row < area.q && cell.Column >= area.p && cell.Column < area.r;
        }

        /// <summary>The group the shape stands in (its parent group), or null.</summary>
        public override ShapeCollectionBase OwnerGroup
        {
            get { return this.ParentGroup; }
        }

        /// <summary>Whole rows or columns inserted: the shape follows them as its placement says.</summary>
        internal void OnRowsColumnsInserted(List<CellReference> ranges, Placement placement)
        {
            this.AdjustForInsertedRanges(ToBands(ranges), placement);
        }

        /// <summary>Whole rows or columns deleted: the shape follows them as its placement says.</summary>
        internal void OnRowsColumnsDeleted(List<CellReference> ranges, Placement placement)
        {
            this.AdjustForDeletedRanges(ToBands(ranges), placement);
        }

        /// <summary>Cells inserted into a range, shifting the cells below (Down) or to the right.</summary>
        internal void OnRangeInserted(CellReference range, CellShiftDirection direction, Placement placement)
        {
            this.ShiftForInsert(ToArea(range), direction == CellShiftDirection.Down, placement);
        }

        /// <summary>Cells deleted from a range, pulling the cells below (Up) or to the right in.</summary>
        internal void OnRangeDeleted(CellReference range, CellShiftDirection direction, Placement placement)
        {
            this.ShiftForDelete(ToArea(range), direction == CellShiftDirection.Up, placement);
        }

        /// <summary>
        /// The sheet's inserted or deleted ranges as bands of whole rows (all columns) or whole
        /// columns (all rows), as Shape2's shifts read them; a range of cells stays as it is.
        /// </summary>
        private static List<RenderArea> ToBands(List<CellReference> ranges)
        {
            List<RenderArea> bands = new List<RenderArea>(ranges.Count);
            foreach (CellReference range in ranges)
            {
                if (!range.HasColumn)
                {
                    bands.Add(new RenderArea(range.StartRow, 0, range.RowCount, int.MaxValue));
                }
                else if (!range.HasRow)
                {
                    bands.Add(new RenderArea(0, range.StartColumn, int.MaxValue, range.ColumnCount));
                }
                else
                {
                    bands.Add(ToArea(range));
                }
            }
            return bands;
        }

        private static RenderArea ToArea(CellReference range)
        {
            return new RenderArea(range.StartRow, range.StartColumn, range.RowCount, range.ColumnCount);
        }
    }
}
