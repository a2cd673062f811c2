using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A region of cells of a sheet, any shape: the cells a rule, a style, a validation or a
    /// formula covers, the cells a criteria function matched. It is kept as column runs (CellRun)
    /// in column order, each with the set of rows its columns hold; runs do not overlap, and
    /// neighbouring runs with the same rows are joined, so a region has one form. Ranges that
    /// reach past the sheet (whole rows and columns) are cut at 1048576 rows and 16384 columns.
    /// After Transpose the runs are runs of rows holding sets of columns (the region is the same).
    /// The names the callers use: o/Add a range, n/Union/AddRange a region, SubtractRange a range taken
    /// away, v/Subtract/Exclude a region taken away, q/p/IntersectWith keep only the cells in a
    /// range or region, r/s/Intersects test for common cells, t/Contains a cell, k/Bounds the
    /// bounding range, i the number of runs and this[i] the runs, j/IsEmpty, aa/Clone a copy,
    /// ac/GetRanges/ToRanges the region as ranges, w/x/Offset move it, FindRun the run holding an index.
    /// </summary>
    internal sealed class CalcOperand : IEnumerable<CellRun>
    {
        public const int MaxRows = 1048576;
        public const int MaxColumns = 16384;

        private List<CellRun> runs = new List<CellRun>();

        // True after Transpose: the runs are runs of rows, each holding columns.
        private bool rowsFirst;

        public CalcOperand()
        {
        }

        public CalcOperand(CellRange5 range)
        {
            this.o(range);
        }

        /// <summary>The number of runs.</summary>
        public int i
        {
            get { return this.runs.Count; }
        }

        public int Count
        {
            get { return this.runs.Count; }
        }

        public CellRun this[int index]
        {
            get { return this.runs[index]; }
        }

        /// <summary>Whether the region has no cell.</summary>
        public bool j
        {
            get { return this.runs.Count == 0; }
        }

        public bool IsEmpty
        {
            get { return this.j; }
        }

        /// <summary>The smallest range that holds the region (empty for an empty region).</summary>
        public CellRange5 k
        {
            get
            {
                if (this.runs.Count == 0)
                {
                    return CellRange5.Empty;
                }
                int primaryStart = this.runs[0].ivk;
                int primaryEnd = this.runs[this.runs.Count - 1].ivl;
                int secondaryStart = int.MaxValue, secondaryEnd = int.MinValue;
                foreach (CellRun run in this.runs)
                {
                    CellRefSet set = run.e;
                    secondaryStart = Math.Min(secondaryStart, set[0].iux);
                    secondaryEnd = Math.Max(secondaryEnd, set[set.SpanCount - 1].iuy);
                }
                return this.ToRange(primaryStart, primaryEnd, secondaryStart, secondaryEnd);
            }
        }

        public CellRange5 Bounds
        {
            get { return this.k; }
        }

        public IEnumerator<CellRun> GetEnumerator()
        {
            return this.runs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public CalcOperand aa()
        {
            CalcOperand copy = new CalcOperand { rowsFirst = this.rowsFirst };
            foreach (CellRun run in this.runs)
            {
                copy.runs.Add(run.Clone());
            }
            return copy;
        }

        public CalcOperand Clone()
        {
            return this.aa();
        }

        /// <summary>The region as ranges: one for each span of rows of each run.</summary>
        public IEnumerable<CellRange5> ac()
        {
            foreach (CellRun run in this.runs.ToArray())
            {
                foreach (IndexSpan span in run.e.ToList())
                {
                    yield return this.ToRange(run.ivk, run.ivl, span.iux, span.iuy);
                }
            }
        }

        public IEnumerable<CellRange5> GetRanges()
        {
            return this.ac();
        }

        public IEnumerable<CellRange5> ToRanges()
        {
            return this.ac();
        }

        /// <summary>The region as ranges, as the template engine names it.</summary>
        public IEnumerable<CellRange5> GetAll()
        {
            return this.ac();
        }

        /// <summary>A copy of the region, as the template engine hands it on.</summary>
        public CalcOperand ToCollection()
        {
            return this.aa();
        }

        /// <summary>
        /// Turns the runs round: runs of rows, each holding the columns of its rows (or back).
        /// The cells stay the same.
        /// </summary>
        public void Transpose()
        {
            List<CellRange5> ranges = new List<CellRange5>(this.ac());
            this.runs = new List<CellRun>();
            this.rowsFirst = !this.rowsFirst;
            foreach (CellRange5 range in ranges)
            {
                this.o(range);
            }
        }

        /// <summary>The run that holds the index on the runs' axis (a column; a row after Transpose), or null.</summary>
        public CellRun FindRun(int index)
        {
            foreach (CellRun run in this.runs)
            {
                if (run.ivk <= index && index < run.ivl)
                {
                    return run;
                }
                if (run.ivk > index)
                {
                    break;
                }
            }
            return null;
        }

        // ---- adding ----

        /// <summary>Adds the cells of a range.</summary>
        public void o(CellRange5 range)
        {
            CalcOperand other = this.FromRange(range);
            if (other != null)
            {
                this.runs = Combine(this.runs, other.runs, Operation.Union);
            }
        }

        public void Add(CellRange5 range)
        {
            this.o(range);
        }

        /// <summary>Adds the cells of a run (columns ivk to ivl with the rows e).</summary>
        public void Add(CellRun run, bool merge)
        {
            if (run == null || run.d <= 0 || run.e.SpanCount == 0)
            {
                return;
            }
            List<CellRun> single = new List<CellRun> { run.Clone() };
            this.runs = Combine(this.runs, single, Operation.Union);
        }

        /// <summary>Adds the cells of another region.</summary>
        public void n(CalcOperand other)
        {
            if (other != null)
            {
                this.runs = Combine(this.runs, this.Align(other), Operation.Union);
            }
        }

        public void Union(CalcOperand other)
        {
            this.n(other);
        }

        public void AddRange(CalcOperand other)
        {
            this.n(other);
        }

        /// <summary>Adds the cells of another region, as the template engine names it.</summary>
        public void AddAll(CalcOperand other)
        {
            this.n(other);
        }

        // ---- taking away ----

        /// <summary>Takes the cells of a range away.</summary>
        public void SubtractRange(CellRange5 range)
        {
            CalcOperand other = this.FromRange(range);
            if (other != null)
            {
                this.runs = Combine(this.runs, other.runs, Operation.Subtract);
            }
        }

        public bool Remove(CellRange5 range)
        {
            bool hit = this.r(range);
            this.SubtractRange(range);
            return hit;
        }

        /// <summary>Takes the cells of another region away.</summary>
        public void v(CalcOperand other)
        {
            if (other != null)
            {
                this.runs = Combine(this.runs, this.Align(other), Operation.Subtract);
            }
        }

        public void Subtract(CalcOperand other)
        {
            this.v(other);
        }

        public void Exclude(CalcOperand other)
        {
            this.v(other);
        }

        public void Exclude(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
            {
                this.SubtractRange(range);
            }
        }

        /// <summary>Takes the cells of another region away; true when some were in this one.</summary>
        public bool Remove(CalcOperand other)
        {
            bool hit = this.s(other);
            this.v(other);
            return hit;
        }

        // ---- keeping the common cells ----

        /// <summary>Keeps only the cells that are in a range too.</summary>
        public void q(CellRange5 range)
        {
            CalcOperand other = this.FromRange(range) ?? new CalcOperand { rowsFirst = this.rowsFirst };
            this.runs = Combine(this.runs, other.runs, Operation.Intersect);
        }

        public void IntersectWith(CellRange5 range)
        {
            this.q(range);
        }

        /// <summary>Keeps only the cells that are in another region too.</summary>
        public void p(CalcOperand other)
        {
            this.runs = Combine(this.runs, other == null ? new List<CellRun>() : this.Align(other), Operation.Intersect);
        }

        public void IntersectWith(CalcOperand other)
        {
            this.p(other);
        }

        // ---- tests ----

        /// <summary>Whether the region and the range have a cell in common.</summary>
        public bool r(CellRange5 range)
        {
            CalcOperand other = this.FromRange(range);
            return other != null && Combine(this.runs, other.runs, Operation.Intersect).Count > 0;
        }

        public bool Intersects(CellRange5 range)
        {
            return this.r(range);
        }

        /// <summary>Whether the two regions have a cell in common.</summary>
        public bool s(CalcOperand other)
        {
            return other != null && Combine(this.runs, this.Align(other), Operation.Intersect).Count > 0;
        }

        public bool Intersects(CalcOperand other)
        {
            return this.s(other);
        }

        /// <summary>Whether every cell of the region is in the other one.</summary>
        public bool IsSubsetOf(CalcOperand other)
        {
            return other != null && Combine(this.runs, this.Align(other), Operation.Subtract).Count == 0;
        }

        /// <summary>Whether the cell is in the region.</summary>
        public bool t(int row, int column)
        {
            int primary = this.rowsFirst ? row : column;
            int secondary = this.rowsFirst ? column : row;
            CellRun run = this.FindRun(primary);
            return run != null && run.e.b(secondary);
        }

        public bool Contains(int row, int column)
        {
            return this.t(row, column);
        }

        // ---- moving ----

        /// <summary>Moves the region by rows and columns (cells may go below 0).</summary>
        public void w(int rowOffset, int columnOffset)
        {
            this.Move(rowOffset, columnOffset, int.MinValue, int.MinValue);
        }

        public void Offset(int rowOffset, int columnOffset)
        {
            this.w(rowOffset, columnOffset);
        }

        /// <summary>
        /// Moves the region by rows and columns; the cells that would land above minimumRow or left
        /// of minimumColumn are dropped.
        /// </summary>
        public void x(int rowOffset, int columnOffset, int minimumRow, int minimumColumn)
        {
            this.Move(rowOffset, columnOffset, minimumRow, minimumColumn);
        }

        /// <summary>Joins neighbouring runs that hold the same rows.</summary>
        public void Compact()
        {
            this.runs = Normalize(this.runs);
        }

        public override string ToString()
        {
            return string.Join(" ", this.ac());
        }

        // ---- the run lists ----

        private enum Operation
        {
            Union,
            Subtract,
            Intersect,
        }

        private void Move(int rowOffset, int columnOffset, int minimumRow, int minimumColumn)
        {
            int primaryOffset = this.rowsFirst ? rowOffset : columnOffset;
            int secondaryOffset = this.rowsFirst ? columnOffset : rowOffset;
            int primaryMinimum = this.rowsFirst ? minimumRow : minimumColumn;
            int secondaryMinimum = this.rowsFirst ? minimumColumn : minimumRow;
            List<CellRun> moved = new List<CellRun>(this.runs.Count);
            foreach (CellRun run in this.runs)
            {
                int start = Math.Max(Shift(run.ivk, primaryOffset), primaryMinimum);
                int end = Shift(run.ivl, primaryOffset);
                CellRefSet set = run.e.ae();
                set.MoveSpans(secondaryOffset, secondaryMinimum);
                if (start < end && set.SpanCount > 0)
                {
                    moved.Add(new CellRun { ivk = start, ivl = end, e = set });
                }
            }
            this.runs = Normalize(moved);
        }

        private static int Shift(int value, int offset)
        {
            long sum = (long)value + offset;
            return sum > int.MaxValue ? int.MaxValue : sum < int.MinValue ? int.MinValue : (int)sum;
        }

        // The other region's runs on this region's axis.
        private List<CellRun> Align(CalcOperand other)
        {
            if (other.rowsFirst == this.rowsFirst)
            {
                return other.runs;
            }
            CalcOperand turned = other.aa();
            turned.Transpose();
            return turned.runs;
        }

        private CalcOperand FromRange(CellRange5 range)
        {
            int row = Math.Max(range.Row, 0);
            int column = Math.Max(range.Column, 0);
            long rowEnd = range.Row < 0 ? MaxRows : Math.Min((long)range.Row + range.RowCount, MaxRows);
            long columnEnd = range.Column < 0 ? MaxColumns : Math.Min((long)range.Column + range.ColumnCount, MaxColumns);
            if (rowEnd <= row || columnEnd <= column)
            {
                return null;
            }
            CalcOperand result = new CalcOperand { rowsFirst = this.rowsFirst };
            CellRefSet set = new CellRefSet();
            CellRun run = new CellRun();
            if (this.rowsFirst)
            {
                run.SetColumns(row, (int)rowEnd);
                set.p(column, (int)(columnEnd - column));
            }
            else
            {
                run.SetColumns(column, (int)columnEnd);
                set.p(row, (int)(rowEnd - row));
            }
            run.e = set;
            result.runs.Add(run);
            return result;
        }

        private CellRange5 ToRange(int primaryStart, int primaryEnd, int secondaryStart, int secondaryEnd)
        {
            return this.rowsFirst
                ? new CellRange5(primaryStart, secondaryStart, primaryEnd - primaryStart, secondaryEnd - secondaryStart)
                : new CellRange5(secondaryStart, primaryStart, secondaryEnd - secondaryStart, primaryEnd - primaryStart);
        }

        private static CellRefSet RowsAt(List<CellRun> runs, ref int position, int index)
        {
            while (position < runs.Count && runs[position].ivl <= index)
            {
                position++;
            }
            if (position < runs.Count && runs[position].ivk <= index)
            {
                return runs[position].e;
            }
            return null;
        }

        private static List<CellRun> Combine(List<CellRun> first, List<CellRun> second, Operation operation)
        {
            SortedSet<int> bounds = new SortedSet<int>();
            foreach (CellRun run in first)
            {
                bounds.Add(run.ivk);
                bounds.Add(run.ivl);
            }
            foreach (CellRun run in second)
            {
                bounds.Add(run.ivk);
                bounds.Add(run.ivl);
            }
            List<CellRun> result = new List<CellRun>();
            int a = 0, b = 0;
            int previous = 0;
            bool started = false;
            foreach (int bound in bounds)
            {
                if (started)
                {
                    CellRefSet left = RowsAt(first, ref a, previous);
                    CellRefSet right = RowsAt(second, ref b, previous);
                    CellRefSet rows = null;
                    switch (operation)
                    {
                        case Operation.Union:
                            if (left != null || right != null)
                            {
                                rows = (left ?? right).ae();
                                if (left != null && right != null)
                                {
                                    rows.r(right);
                                }
                            }
                            break;
                        case Operation.Subtract:
                            if (left != null)
                            {
                                rows = left.ae();
                                if (right != null)
                                {
                                    rows.aa(right);
                                }
                            }
                            break;
                        default:
                            if (left != null && right != null)
                            {
                                rows = left.ae();
                                rows.Intersect(right);
                            }
                            break;
                    }
                    if (rows != null && rows.SpanCount > 0)
                    {
                        Append(result, previous, bound, rows);
                    }
                }
                previous = bound;
                started = true;
            }
            return result;
        }

        private static List<CellRun> Normalize(List<CellRun> runs)
        {
            List<CellRun> sorted = new List<CellRun>(runs);
            sorted.Sort((x, y) => x.ivk.CompareTo(y.ivk));
            List<CellRun> result = new List<CellRun>();
            foreach (CellRun run in sorted)
            {
                if (result.Count > 0 && result[result.Count - 1].ivl > run.ivk)
                {
                    // Overlapping runs: unite through the general path.
                    return Combine(result, sorted.GetRange(result.Count, sorted.Count - result.Count), Operation.Union);
                }
                if (run.d > 0 && run.e.SpanCount > 0)
                {
                    Append(result, run.ivk, run.ivl, run.e);
                }
            }
            return result;
        }

        private static void Append(List<CellRun> result, int start, int end, CellRefSet rows)
        {
            if (result.Count > 0)
            {
                CellRun last = result[result.Count - 1];
                if (last.ivl == start && SameSpans(last.e, rows))
                {
                    last.ivl = end;
                    return;
                }
            }
            result.Add(new CellRun { ivk = start, ivl = end, e = rows });
        }

        private static bool SameSpans(CellRefSet x, CellRefSet y)
        {
            if (x.SpanCount != y.SpanCount)
            {
                return false;
            }
            for (int index = 0; index < x.SpanCount; index++)
            {
                if (x[index].iux != y[index].iux || x[index].iuy != y[index].iuy)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
