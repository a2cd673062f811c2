using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The cell store's inserts and deletes of a block of cells (Worksheet2's insert and delete of
    /// cells): nf makes room for the block, the cells of its rows to its right (shiftRight) or of its
    /// columns below it moving by its size; ng takes the block's cells out, the cells beside it
    /// (shiftLeft: to its right, else below it) moving into its place. Both say whether a stored
    /// cell moved or went.
    /// </summary>
    internal partial class Worksheet4
    {
        private const int LastColumn = 16383;

        public bool nf(int row, int column, int rowCount, int columnCount, bool shiftRight)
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

        public bool ng(int row, int column, int rowCount, int columnCount, bool shiftLeft)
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
