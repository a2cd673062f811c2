using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sheet edits of a value-by-region map (RangeMap): rows or columns inserted or deleted,
    /// cells inserted or deleted with the cells beside them shifted, and the map seen as bands of
    /// columns (its transpose) for the walks that go column by column (the notes' copy).
    /// </summary>
    internal static class RangeMapEdits
    {
        private const int SheetRows = 1048576;
        private const int SheetColumns = 16384;

        /// <summary>Rows inserted at index: the cells from there move down by count (those pushed past the sheet's end are lost).</summary>
        public static void InsertRows<T>(this RangeMap<T> map, int index, int count)
        {
            Move(map, new CellRange5(index, 0, SheetRows - index, SheetColumns), count, 0);
        }

        /// <summary>Columns inserted at index: the cells from there move right by count.</summary>
        public static void InsertColumns<T>(this RangeMap<T> map, int index, int count)
        {
            Move(map, new CellRange5(0, index, SheetRows, SheetColumns - index), 0, count);
        }

        /// <summary>Rows deleted: their cells go, the cells below move up by count.</summary>
        public static void DeleteRows<T>(this RangeMap<T> map, int index, int count)
        {
            map.ak(new CellRange5(index, 0, count, SheetColumns));
            Move(map, new CellRange5(index + count, 0, SheetRows - index - count, SheetColumns), -count, 0);
        }

        /// <summary>Columns deleted: their cells go, the cells to the right move left by count.</summary>
        public static void DeleteColumns<T>(this RangeMap<T> map, int index, int count)
        {
            map.ak(new CellRange5(0, index, SheetRows, count));
            Move(map, new CellRange5(0, index + count, SheetRows, SheetColumns - index - count), 0, -count);
        }

        /// <summary>
        /// Cells inserted in the block: with <paramref name="shiftRight"/> the cells of its rows from
        /// its first column move right by its width, else the cells of its columns from its first
        /// row move down by its height.
        /// </summary>
        public static void InsertCells<T>(this RangeMap<T> map, int row, int column, int rowCount, int columnCount, bool shiftRight)
        {
            if (shiftRight)
                Move(map, new CellRange5(row, column, rowCount, SheetColumns - column), 0, columnCount);
            else
                Move(map, new CellRange5(row, column, SheetRows - row, columnCount), rowCount, 0);
        }

        /// <summary>
        /// The cells of the block deleted: with <paramref name="shiftLeft"/> the cells of its rows
        /// to its right move left by its width, else the cells of its columns below it move up by
        /// its height.
        /// </summary>
        public static void DeleteCells<T>(this RangeMap<T> map, int row, int column, int rowCount, int columnCount, bool shiftLeft)
        {
            map.ak(new CellRange5(row, column, rowCount, columnCount));
            if (shiftLeft)
                Move(map, new CellRange5(row, column + columnCount, rowCount, SheetColumns - column - columnCount), 0, -columnCount);
            else
                Move(map, new CellRange5(row + rowCount, column, SheetRows - row - rowCount, columnCount), -rowCount, 0);
        }

        /// <summary>Joins the neighbouring runs of each value's cells (the cells stay the same).</summary>
        public static void Compact<T>(this RangeMap<T> map)
        {
            foreach (KeyValuePair<T, CalcOperand> entry in map.ay())
                entry.Value.Compact();
        }

        /// <summary>Takes every cell's value out (the binding positions regenerated from scratch).</summary>
        public static void u<T>(this RangeMap<T> map)
        {
            map.ak(CellRange5.MaxRange);
        }

        /// <summary>Compact under the letter the style walks call it by.</summary>
        public static void w<T>(this RangeMap<T> map)
        {
            map.Compact();
        }

        /// <summary>The map turned round: rows become columns and columns rows (its bands are then bands of columns whose runs are rows).</summary>
        public static RangeMap<T> Transpose<T>(this RangeMap<T> map)
        {
            RangeMap<T> result = new RangeMap<T>(map.DefaultValue, true);
            foreach (KeyValuePair<T, CalcOperand> entry in map.ay())
            {
                foreach (CellRange5 range in entry.Value.ac())
                    result.ac(new CellRange5(range.Column, range.Row, range.ColumnCount, range.RowCount), entry.Key);
            }
            return result;
        }

        /// <summary>The position of the band that holds the index or, when none does, of the first band after it; -1 when no band ends after it.</summary>
        public static int BandAt<T>(this RangeMap<T> map, int index)
        {
            for (int i = 0; i < map.k; i++)
            {
                if (map[i].ivo > index)
                    return i;
            }
            return -1;
        }

        /// <summary>Whether one of the runs lies (partly) within count indexes from start.</summary>
        public static bool HasRunIn<T>(this AnchorCollection<T> runs, int start, int count)
        {
            long end = (long)start + count;
            return runs.Any(run => run.iuz < end && run.iva > start);
        }

        private static void Move<T>(RangeMap<T> map, CellRange5 area, int rowOffset, int columnOffset)
        {
            if (area.RowCount <= 0 || area.ColumnCount <= 0)
                return;
            List<KeyValuePair<T, CalcOperand>> moved = new List<KeyValuePair<T, CalcOperand>>();
            foreach (KeyValuePair<T, CalcOperand> entry in map.ay())
            {
                CalcOperand cells = entry.Value.aa();
                cells.q(area);
                if (!cells.IsEmpty)
                    moved.Add(new KeyValuePair<T, CalcOperand>(entry.Key, cells));
            }
            map.ak(area);
            CellRange5 sheet = new CellRange5(0, 0, SheetRows, SheetColumns);
            foreach (KeyValuePair<T, CalcOperand> entry in moved)
            {
                entry.Value.x(rowOffset, columnOffset, 0, 0);
                entry.Value.q(sheet);
                if (!entry.Value.IsEmpty)
                    map.ad(entry.Value, entry.Key);
            }
        }
    }

    /// <summary>
    /// The reads of a run collection (AnchorCollection: row heights, outline levels ...) under the
    /// forms the row info lookups call: Get a value with or without a value for the indexes no run
    /// holds, HasRow the position of the run that holds an index.
    /// </summary>
    internal static class AnchorCollectionReads
    {
        /// <summary>The value at index; isDefault tells that no run holds it.</summary>
        public static T Get<T>(this AnchorCollection<T> runs, int index, out bool isDefault)
        {
            return runs.GetValue(index, out isDefault);
        }

        /// <summary>The value at index, or missing where no run holds it.</summary>
        public static T Get<T>(this AnchorCollection<T> runs, int index, T missing)
        {
            bool isDefault;
            T value = runs.GetValue(index, out isDefault);
            return isDefault ? missing : value;
        }

        /// <summary>Lays the runs of another collection over this one (each of its runs' indexes take its value; the indexes it holds no run for keep theirs).</summary>
        public static void y<T>(this AnchorCollection<T> runs, AnchorCollection<T> other)
        {
            foreach (RangeEntry<T> run in other)
            {
                runs.SetValue(run.iuz, run.iva - run.iuz, run.ivb);
            }
        }

        /// <summary>
        /// Whether the indexes from index, count of them, all hold a value of their own (true, a
        /// run holds each), none of them (false), or some (null).
        /// </summary>
        public static bool? t<T>(this AnchorCollection<T> runs, int index, int count)
        {
            long end = (long)index + count;
            long held = 0;
            foreach (RangeEntry<T> run in runs)
            {
                if (run.iva <= index)
                    continue;
                if (run.iuz >= end)
                    break;
                held += System.Math.Min(run.iva, end) - System.Math.Max(run.iuz, index);
            }
            if (held == 0)
                return false;
            return held >= end - index ? true : (bool?)null;
        }

        /// <summary>The indexes the runs cover, as a set of spans (the rows or columns a fit resized).</summary>
        public static CellRefSet ToSpans<T>(this AnchorCollection<T> runs)
        {
            CellRefSet spans = new CellRefSet();
            foreach (RangeEntry<T> run in runs)
                spans.Add(run.iuz, run.d);
            return spans;
        }

        /// <summary>Gives one index the value (merge: joined with equal neighbouring runs).</summary>
        public static void Set<T>(this AnchorCollection<T> runs, int index, T value, bool merge)
        {
            runs.SetValue(index, 1, value, merge);
        }

        /// <summary>The position of the run that holds index; -1 when none does.</summary>
        public static int HasRow<T>(this AnchorCollection<T> runs, int index)
        {
            int position = runs.FindRun(index);
            return position >= 0 && runs.Runs[position].iuz <= index ? position : -1;
        }
    }
}
