using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's set of marked cells (Worksheet2.Styles, ICellSelection): the cells moved with the
    /// sheet's row, column and block inserts and deletes, sorts, copies and merges as the sheet's
    /// other cell stores are (Worksheet2 calls them side by side; ICellSelection declares its
    /// members in the order IWorksheetOperations declares the same edits), and read back as the
    /// part of the used range they cover.
    /// </summary>
    internal class CellSelectionStore : ICellSelection
    {
        private RangeMap<int> cells = new RangeMap<int>(0, true);

        public CellSelectionStore(Worksheet2 sheet)
        {
        }

        /// <summary>Marks the cell.</summary>
        public void Add(int row, int column)
        {
            this.cells.aa(row, column, 1);
        }

        public bool IsCellSelected(int row, int column)
        {
            return this.cells.c(row, column) != 0;
        }

        /// <summary>Reorders the lines of the block as a sort does: positions[i] is where line i goes.</summary>
        public void FillSelection(int row, int column, int rowCount, int columnCount, bool fill, int[] values)
        {
            this.cells = SheetShiftBase<int>.ReorderLines(this.cells, new CellRange5(row, column, rowCount, columnCount), fill, values, 0);
        }

        /// <summary>Whether rows can be inserted: no cell of the last count rows (pushed off the sheet) is marked.</summary>
        public bool IsCellLocked(int index, int count)
        {
            return !this.cells.ai(new CellRange5(CalcOperand.MaxRows - count, 0, count, CalcOperand.MaxColumns));
        }

        /// <summary>Inserts rows.</summary>
        public void RemoveCell(int index, int count)
        {
            this.cells = SheetShiftBase<int>.Shift(this.cells, index, count, true);
        }

        /// <summary>Whether columns can be inserted: no cell of the last count columns is marked.</summary>
        public bool CanSelect(int index, int count)
        {
            return !this.cells.ai(new CellRange5(0, CalcOperand.MaxColumns - count, CalcOperand.MaxRows, count));
        }

        /// <summary>Inserts columns.</summary>
        public void SelectRow(int index, int count)
        {
            this.cells = SheetShiftBase<int>.Shift(this.cells, index, count, false);
        }

        /// <summary>Deletes rows.</summary>
        public void SelectColumn(int index, int count)
        {
            this.cells = SheetShiftBase<int>.Shift(this.cells, index, -count, true);
        }

        /// <summary>Deletes columns.</summary>
        public void ClearSelection(int index, int count)
        {
            this.cells = SheetShiftBase<int>.Shift(this.cells, index, -count, false);
        }

        /// <summary>Inserts the cells of the block, shifting right (shiftRight) or down.</summary>
        public bool TrySelect(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            this.cells = SheetShiftBase<int>.ShiftBlock(this.cells, new CellRange5(row, column, rowCount, columnCount), shiftRight, true);
            return true;
        }

        /// <summary>Deletes the cells of the block, shifting left (shiftLeft) or up.</summary>
        public bool TrySelect2(int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            this.cells = SheetShiftBase<int>.ShiftBlock(this.cells, new CellRange5(row, column, rowCount, columnCount), shiftLeft, false);
            return true;
        }

        public bool TryCopy(CellRange5 source, int row, int column, ICellSelection target)
        {
            return this.TryCopy2(source, row, column, target);
        }

        /// <summary>The source block repeated over the destination, across and down, as often as it fits (at least once).</summary>
        public bool TryCopy(CellRange5 source, CellRange5 destination, ICellSelection target)
        {
            if (!(target is CellSelectionStore) || source.IsEmpty)
            {
                return false;
            }
            int rows = System.Math.Max(1, destination.RowCount / source.RowCount);
            int columns = System.Math.Max(1, destination.ColumnCount / source.ColumnCount);
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                {
                    this.TryCopy2(source, destination.Row + r * source.RowCount, destination.Column + c * source.ColumnCount, target);
                }
            }
            return true;
        }

        /// <summary>The marks of the source block copied to the block at row and column of the target.</summary>
        public bool TryCopy2(CellRange5 source, int row, int column, ICellSelection target)
        {
            CellSelectionStore other = target as CellSelectionStore;
            if (other == null || source.IsEmpty)
            {
                return false;
            }
            CellRange5 destination = new CellRange5(row, column, source.RowCount, source.ColumnCount);
            RangeMap<int> moved = new RangeMap<int>(0, true);
            RangeMap<int> marks = this.cells.au();
            marks.ah(source);
            marks.x(source, destination, moved);
            other.cells.ak(destination);
            other.cells.z(moved);
            return true;
        }

        /// <summary>Each range (a merged area) takes the mark of its top-left cell.</summary>
        public void AddCells(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                int mark = this.cells.c(range.Row, range.Column);
                this.cells.ak(range);
                if (mark != 0)
                {
                    this.cells.ac(range, mark);
                }
            }
        }

        public void RemoveCells(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                this.cells.ak(range);
            }
        }

        /// <summary>The smallest range holding the marked cells (within the range when one is given); empty when none is.</summary>
        public CellRange5 GetCellOrNull(CellRange5? range)
        {
            if (!range.HasValue)
            {
                return this.cells.n;
            }
            RangeMap<int> inside = this.cells.au();
            inside.ah(range.Value);
            return inside.n;
        }

        /// <summary>The marked cells.</summary>
        public CalcOperand GetRange()
        {
            return this.cells.av();
        }
    }
}
