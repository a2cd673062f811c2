using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A property of a sheet kept in three layers over a shared value table: single cells
    /// (e, Cells), whole rows (f, Rows; column 0 of the layer) and whole columns (g, Columns; row 0
    /// of the layer). A cell's value is its own, else its row's, else its column's. Inserting and
    /// deleting rows or columns moves the layers with the cells.
    /// </summary>
    internal class SheetShiftBase<T>
    {
        public SheetShiftBase(SheetContext<T> values)
        {
            Values = values;
            e = new CellGrid2<T>(values);
            f = new CellGrid2<T>(values);
            g = new CellGrid2<T>(values);
        }

        /// <summary>The shared value table of the three layers.</summary>
        public SheetContext<T> Values { get; }

        /// <summary>The cell layer.</summary>
        public CellGrid2<T> e { get; private set; }

        /// <summary>The row layer.</summary>
        public CellGrid2<T> f { get; private set; }

        /// <summary>The column layer.</summary>
        public CellGrid2<T> g { get; private set; }

        /// <summary>The sheet's own value (the sheet's tag, cell type or style): what a cell shows when neither it, its row nor its column has one.</summary>
        public T d { get; set; }

        public CellGrid2<T> ByRow => f;

        public CellGrid2<T> ByColumn => g;

        public CellGrid2<T> Cells => e;

        public CellGrid2<T> CellStyles => e;

        public CellGrid2<T> Grid => e;

        public CellGrid2<T> Rows => f;

        public CellGrid2<T> RowStyles => f;

        public CellGrid2<T> Columns => g;

        public CellGrid2<T> ColumnStyles => g;

        /// <summary>
        /// The value of a cell: its own, else its row's, else its column's, else the sheet's (d). The
        /// layers hold values cell by cell; a caller that treats a merged area as one cell
        /// (doIgnoreMergedCell false) asks for the area's top-left cell.
        /// </summary>
        public T a(int row, int column, bool doIgnoreMergedCell)
        {
            int index = e.Model.c(row, column);
            if (index < 0)
                index = f.Model.c(row, 0);
            if (index < 0)
                index = g.Model.c(0, column);
            return index < 0 ? d : Values.ValueAt(index);
        }

        public T Get(int row, int column, bool doIgnoreMergedCell)
        {
            return a(row, column, doIgnoreMergedCell);
        }

        /// <summary>Makes room for <paramref name="count"/> rows before row <paramref name="index"/>.</summary>
        public virtual void InsertRows(int index, int count)
        {
            e.Model = Shift(e.Model, index, count, true);
            f.Model = Shift(f.Model, index, count, true);
        }

        /// <summary>Makes room for <paramref name="count"/> columns before column <paramref name="index"/>.</summary>
        public virtual void InsertColumns(int index, int count)
        {
            e.Model = Shift(e.Model, index, count, false);
            g.Model = Shift(g.Model, index, count, false);
        }

        /// <summary>Removes <paramref name="count"/> rows from row <paramref name="index"/>.</summary>
        public virtual void DeleteRows(int index, int count)
        {
            e.Model = Shift(e.Model, index, -count, true);
            f.Model = Shift(f.Model, index, -count, true);
        }

        /// <summary>Removes <paramref name="count"/> columns from column <paramref name="index"/>.</summary>
        public virtual void DeleteColumns(int index, int count)
        {
            e.Model = Shift(e.Model, index, -count, false);
            g.Model = Shift(g.Model, index, -count, false);
        }

        /// <summary>
        /// Inserts the cells of the range: the cells from the range to the right of it (shiftRight)
        /// or below it move by the range's width (height); cells moved past the sheet are dropped.
        /// </summary>
        public virtual void InsertCells(CellRange5 range, bool shiftRight)
        {
            e.Model = ShiftBlock(e.Model, range, shiftRight, true);
        }

        /// <summary>
        /// Deletes the cells of the range: the cells to the right of it (shiftLeft) or below it move
        /// into its place.
        /// </summary>
        public virtual void DeleteCells(CellRange5 range, bool shiftLeft)
        {
            e.Model = ShiftBlock(e.Model, range, shiftLeft, false);
        }

        /// <summary>
        /// Reorders the lines of the block as a sort does: line i of the block (a column when
        /// byColumns, else a row) goes to line positions[i].
        /// </summary>
        public virtual void CopyRangeStyles(int row, int column, int rowCount, int columnCount, bool byColumns, int[] positions)
        {
            e.Model = ReorderLines(e.Model, new CellRange5(row, column, rowCount, columnCount), byColumns, positions, -1);
        }

        public void Reorder(int row, int column, int rowCount, int columnCount, bool byColumns, int[] positions)
        {
            CopyRangeStyles(row, column, rowCount, columnCount, byColumns, positions);
        }

        /// <summary>The map with the lines of the block moved: line i to line positions[i].</summary>
        internal static RangeMap<int> ReorderLines(RangeMap<int> map, CellRange5 block, bool byColumns, int[] positions, int empty)
        {
            RangeMap<int> moved = new RangeMap<int>(empty, true);
            for (int i = 0; i < positions.Length; i++)
            {
                CellRange5 from = byColumns ? new CellRange5(block.Row, block.Column + i, block.RowCount, 1) : new CellRange5(block.Row + i, block.Column, 1, block.ColumnCount);
                CellRange5 to = byColumns ? new CellRange5(block.Row, block.Column + positions[i], block.RowCount, 1) : new CellRange5(block.Row + positions[i], block.Column, 1, block.ColumnCount);
                map.x(from, to, moved);
            }
            RangeMap<int> result = map.au();
            result.ak(block);
            result.z(moved);
            return result;
        }

        /// <summary>
        /// The ranges become merged areas: each takes, over all its cells, the value of its top-left
        /// cell (or none, when that cell has none of its own).
        /// </summary>
        public void Merge(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                int index = e.Model.c(range.Row, range.Column);
                e.Model.ak(range);
                if (index >= 0)
                {
                    e.Model.ac(range, index);
                }
            }
        }

        // The row and column changes under the letters Worksheet2 runs them by on its layers
        // (BoolCells, RowOptions, ColumnOptions, CellTypes, ...).

        /// <summary>
        /// Clears the values of the ranges: the cells' own, and the rows' (columns') own where a
        /// range spans whole rows (whole columns).
        /// </summary>
        public void arp(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                e.Model.ak(range);
                if (range.Column <= 0 && (long)range.Column + range.ColumnCount >= 16384)
                {
                    f.Model.ak(new CellRange5(System.Math.Max(range.Row, 0), 0, range.Row < 0 ? 1048576 : range.RowCount, 1));
                }
                if (range.Row <= 0 && (long)range.Row + range.RowCount >= 1048576)
                {
                    g.Model.ak(new CellRange5(0, System.Math.Max(range.Column, 0), 1, range.Column < 0 ? 16384 : range.ColumnCount));
                }
            }
        }

        /// <summary>The row and the column after the last cell that holds a value of its own (0 and 0 when none does).</summary>
        public System.Tuple<int, int> b()
        {
            return e.GetExtent();
        }

        public void arm(int row, int count)
        {
            DeleteRows(row, count);
        }

        public void ale(int column, int count)
        {
            InsertColumns(column, count);
        }

        public void arl(int column, int count)
        {
            DeleteColumns(column, count);
        }

        public void arn(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            InsertCells(new CellRange5(row, column, rowCount, columnCount), shiftRight);
        }

        public void ark(int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            DeleteCells(new CellRange5(row, column, rowCount, columnCount), shiftLeft);
        }

        /// <summary>
        /// A copy over another value table (another workbook's): every value the layers use is
        /// added to that table and the copy's layers point at it.
        /// </summary>
        public SheetShiftBase<T> CloneWith(SheetContext<T> values)
        {
            SheetShiftBase<T> copy = new SheetShiftBase<T>(values);
            copy.e.Model = Remap(e.Model, values);
            copy.f.Model = Remap(f.Model, values);
            copy.g.Model = Remap(g.Model, values);
            copy.d = d;
            return copy;
        }

        public SheetShiftBase<T> c(SheetContext<T> values)
        {
            return CloneWith(values);
        }

        /// <summary>
        /// Copies the cell values of <paramref name="source"/> to the block whose top-left cell is
        /// (<paramref name="row"/>, <paramref name="column"/>) in <paramref name="target"/> (which
        /// may be this one); the target block is cleared first.
        /// </summary>
        public void CopyTo(CellRange5 source, int row, int column, SheetShiftBase<T> target)
        {
            CellRange5 destination = new CellRange5(row, column, source.RowCount, source.ColumnCount);
            RangeMap<int> copied = new RangeMap<int>(-1, true);
            e.Model.x(source, destination, copied);
            target.e.Model.ak(destination);
            RangeMap<int> values = ReferenceEquals(target.Values, Values) ? copied : Remap(copied, target.Values);
            target.e.Model.z(values);
        }

        public void ari(CellRange5 source, int row, int column, SheetShiftBase<T> target)
        {
            CopyTo(source, row, column, target);
        }

        /// <summary>
        /// Fills the block <paramref name="destination"/> of <paramref name="target"/> with the
        /// cell values of <paramref name="source"/>, repeated across and down as often as the
        /// source fits (at least once).
        /// </summary>
        public void ari(CellRange5 source, CellRange5 destination, SheetShiftBase<T> target)
        {
            int rows = System.Math.Max(1, destination.RowCount / System.Math.Max(1, source.RowCount));
            int columns = System.Math.Max(1, destination.ColumnCount / System.Math.Max(1, source.ColumnCount));
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < columns; c++)
                    CopyTo(source, destination.Row + r * source.RowCount, destination.Column + c * source.ColumnCount, target);
            }
        }

        /// <summary>
        /// The map with the cells at and after <paramref name="index"/> (rows, or columns) moved by
        /// <paramref name="count"/>; a negative count deletes that many first. Cells moved past
        /// the sheet's last row or column are dropped.
        /// </summary>
        internal static RangeMap<int> Shift(RangeMap<int> map, int index, int count, bool rows)
        {
            RangeMap<int> result = new RangeMap<int>(-1, true);
            int start = count < 0 ? index - count : index;
            CellRange5 tail = rows
                ? new CellRange5(start, 0, CalcOperand.MaxRows - start, CalcOperand.MaxColumns)
                : new CellRange5(0, start, CalcOperand.MaxRows, CalcOperand.MaxColumns - start);
            CellRange5 changed = rows
                ? new CellRange5(index, 0, CalcOperand.MaxRows - index, CalcOperand.MaxColumns)
                : new CellRange5(0, index, CalcOperand.MaxRows, CalcOperand.MaxColumns - index);
            CellRange5 sheet = new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns);
            foreach (KeyValuePair<int, CalcOperand> entry in map.ay())
            {
                CalcOperand kept = entry.Value.aa();
                CalcOperand moved = entry.Value.aa();
                moved.q(tail);
                kept.SubtractRange(changed);
                moved.w(rows ? count : 0, rows ? 0 : count);
                moved.q(sheet);
                result.ad(kept, entry.Key);
                result.ad(moved, entry.Key);
            }
            return result;
        }

        /// <summary>
        /// The map with the cells of the band beside the range (the rows of the range, from its first
        /// column on, when across; else its columns, from its first row on) moved: by the range's
        /// size away from it when inserting, into it when deleting (the range's own cells go).
        /// </summary>
        internal static RangeMap<int> ShiftBlock(RangeMap<int> map, CellRange5 range, bool across, bool insert)
        {
            RangeMap<int> result = new RangeMap<int>(-1, true);
            int size = across ? range.ColumnCount : range.RowCount;
            CellRange5 band = across
                ? new CellRange5(range.Row, range.Column, range.RowCount, CalcOperand.MaxColumns - range.Column)
                : new CellRange5(range.Row, range.Column, CalcOperand.MaxRows - range.Row, range.ColumnCount);
            CellRange5 tail = insert ? band : across
                ? new CellRange5(range.Row, range.EndColumn, range.RowCount, System.Math.Max(0, CalcOperand.MaxColumns - range.EndColumn))
                : new CellRange5(range.EndRow, range.Column, System.Math.Max(0, CalcOperand.MaxRows - range.EndRow), range.ColumnCount);
            int offset = insert ? size : -size;
            CellRange5 sheet = new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns);
            foreach (KeyValuePair<int, CalcOperand> entry in map.ay())
            {
                CalcOperand kept = entry.Value.aa();
                CalcOperand moved = entry.Value.aa();
                moved.q(tail);
                kept.SubtractRange(band);
                moved.w(across ? 0 : offset, across ? offset : 0);
                moved.q(sheet);
                result.ad(kept, entry.Key);
                result.ad(moved, entry.Key);
            }
            return result;
        }

        /// <summary>The map with every value index replaced by the value's index in another table.</summary>
        private RangeMap<int> Remap(RangeMap<int> map, SheetContext<T> values)
        {
            RangeMap<int> result = new RangeMap<int>(-1, true);
            foreach (KeyValuePair<int, CalcOperand> entry in map.ay())
                result.ad(entry.Value.aa(), values.Add(Values.ValueAt(entry.Key)));
            return result;
        }
    }
}
