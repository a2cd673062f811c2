using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The cell store's inserts and deletes of a block of cells (Worksheet2's insert and delete of
    /// cells), and a column's values read into a block of an array (FillValueArray): nf makes room for the block, the cells of its rows to its right (shiftRight) or of its
    /// columns below it moving by its size; ng takes the block's cells out, the cells beside it
    /// (shiftLeft: to its right, else below it) moving into its place. Both say whether a stored
    /// cell moved or went.
    /// </summary>
    internal partial class Worksheet4
    {
        private const int LastColumn = 16383;

        public bool InsertCellBlock(int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            if (rowCount <= 0 || columnCount <= 0)
            {
                return false;
            }
            bool changed = false;
            if (shiftRight)
            {
                for (int c = Math.Min(columns.Count - 1, LastColumn); c >= column; c--)
                {
                    CellValueStore source = GetColumn(c, false);
                    if (source == null || source.IsEmpty)
                    {
                        continue;
                    }
                    int to = c + columnCount;
                    if (to <= LastColumn)
                    {
                        source.CopyRangeTo(GetColumn(to, true), row, row, rowCount);
                    }
                    source.ClearRange(row, rowCount);
                    changed = true;
                }
            }
            else
            {
                for (int c = column; c < column + columnCount && c < columns.Count; c++)
                {
                    CellValueStore store = GetColumn(c, false);
                    if (store != null && !store.IsEmpty)
                    {
                        store.InsertSpace(row, rowCount);
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                SpillStore.Invalidate();
            }
            return changed;
        }

        /// <summary>
        /// Fills values[rowOffset + i, columnOffset] with the values of the column's cells from row,
        /// count of them (null for an empty cell, the spilled value where an array result spills
        /// over the cell); nothing is filled without a store.
        /// </summary>
        public void FillValueArray(int row, int column, int count, CellValueStore store, object[,] values, int rowOffset, int columnOffset)
        {
            if (store == null)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                values[rowOffset + i, columnOffset] = GetValue(row + i, column, true);
            }
        }

        /// <summary>
        /// Writes a value of any kind to one cell (null clears it; numbers, logicals, errors and
        /// texts are stored as such, as cw does for a block). rowCount is the sheet's row count as
        /// the sequential writers take it; a random-access write of one cell does not need it.
        /// </summary>
        public void SetCellValue(int row, int column, object value, int rowCount)
        {
            SetBlockValue(row, column, 1, 1, value);
        }

        /// <summary>
        /// Copies the stored cells of the source block (values and formulas alike, when either is
        /// asked for) to the target store with the block's top-left cell at row, column; the block
        /// is read whole before it is written, so an overlapping copy on the same sheet reads no
        /// cell it has already written. Says whether formula cells came along (they are to be
        /// calculated again).
        /// </summary>
        public bool CopyCells(CellRange5 source, int row, int column, Worksheet4 target, bool values, bool formulas)
        {
            if (!values && !formulas)
            {
                return false;
            }
            List<KeyValuePair<int, CellValueStore>> block = new List<KeyValuePair<int, CellValueStore>>();
            for (int c = source.Column; c < source.Column + source.ColumnCount && c < columns.Count; c++)
            {
                CellValueStore store = GetColumn(c, false);
                if (store == null || store.IsEmpty)
                {
                    continue;
                }
                CellValueStore copy = new CellValueStore();
                copy.Sheet = this;
                copy.StoreIndex = c;
                store.CopyRangeTo(copy, 0, source.Row, source.RowCount);
                block.Add(new KeyValuePair<int, CellValueStore>(c - source.Column, copy));
            }
            for (int i = 0; i < source.ColumnCount && column + i <= LastColumn; i++)
            {
                CellValueStore destination = target.GetColumn(column + i, false);
                if (destination != null)
                {
                    destination.ClearRange(row, source.RowCount);
                }
            }
            foreach (KeyValuePair<int, CellValueStore> entry in block)
            {
                if (column + entry.Key <= LastColumn)
                {
                    entry.Value.CopyRangeTo(target.GetColumn(column + entry.Key, true), row, 0, source.RowCount);
                }
            }
            target.SpillStore.Invalidate();
            if (!formulas)
            {
                return false;
            }
            CalcOperand formulaCells = GetFormulaRanges();
            formulaCells.q(source);
            return !formulaCells.IsEmpty;
        }

        /// <summary>
        /// Copies the stored cells of the source block over the destination block of the target
        /// store, as often as the source fits in it down and across (once when it does not fit);
        /// says whether formula cells came along.
        /// </summary>
        public bool FillCellsRepeated(CellRange5 source, CellRange5 destination, Worksheet4 target, bool values, bool formulas)
        {
            if (source.RowCount <= 0 || source.ColumnCount <= 0)
            {
                return false;
            }
            int rowRepeats = Math.Max(1, destination.RowCount / source.RowCount);
            int columnRepeats = Math.Max(1, destination.ColumnCount / source.ColumnCount);
            bool copied = false;
            for (int r = 0; r < rowRepeats; r++)
            {
                for (int c = 0; c < columnRepeats; c++)
                {
                    copied |= CopyCells(source, destination.Row + r * source.RowCount, destination.Column + c * source.ColumnCount, target, values, formulas);
                }
            }
            return copied;
        }

        public bool DeleteCellBlock(int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            if (rowCount <= 0 || columnCount <= 0)
            {
                return false;
            }
            bool changed = false;
            if (shiftLeft)
            {
                for (int c = column; c < columns.Count; c++)
                {
                    CellValueStore target = GetColumn(c, false);
                    CellValueStore source = c + columnCount < columns.Count ? GetColumn(c + columnCount, false) : null;
                    bool sourceHolds = source != null && !source.IsEmpty;
                    bool targetHolds = target != null && !target.IsEmpty;
                    if (sourceHolds)
                    {
                        source.CopyRangeTo(GetColumn(c, true), row, row, rowCount);
                        changed = true;
                    }
                    else if (targetHolds)
                    {
                        target.ClearRange(row, rowCount);
                        changed = true;
                    }
                }
            }
            else
            {
                for (int c = column; c < column + columnCount && c < columns.Count; c++)
                {
                    CellValueStore store = GetColumn(c, false);
                    if (store != null && !store.IsEmpty)
                    {
                        store.DeleteRange(row, rowCount);
                        changed = true;
                    }
                }
            }
            if (changed)
            {
                SpillStore.Invalidate();
            }
            return changed;
        }
    }
}
