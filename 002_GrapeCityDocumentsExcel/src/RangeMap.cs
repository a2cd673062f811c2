using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Values laid over the cells of a sheet by region: the style index of each cell, the number
    /// format of each cell, the slot of each pending calculation, the index of the rule or comment
    /// a cell belongs to. Each value keeps the region (CalcOperand) of the cells that hold it;
    /// a cell holds at most one value, and a cell without one reads as the map's default value.
    /// Setting a null value clears the cells.
    /// The names the callers use: ac/Set a range to a value, ad/Fill a region, ak a range
    /// cleared, am a region cleared, ah/Crop/IntersectWith keep only a range, ag keep only a
    /// region, c/GetValue/b the value of a cell, ai/aj whether a range/region holds values, f/h
    /// the values in a range/region, e the values, ay/GroupByValue each value with its region,
    /// av all cells holding a value, z lays another map over this one, x copies a range to another
    /// place of a map, au/Clone a copy, l/IsEmpty.
    /// </summary>
    internal sealed class RangeMap<T> : IEnumerable<RowSpan<T>>
    {
        private readonly Dictionary<T, CalcOperand> regions;

        /// <summary>The map read as bands of rows (built when first asked for; null after a change).</summary>
        private List<RowSpan<T>> bands;
        private readonly T defaultValue;
        private readonly bool joinEqual;

        public RangeMap()
            : this(default(T), true)
        {
        }

        /// <summary>
        /// A map whose empty cells read as defaultValue. The cells of one value always form one
        /// region, whatever joinEqual says.
        /// </summary>
        public RangeMap(T defaultValue, bool joinEqual)
        {
            this.regions = new Dictionary<T, CalcOperand>(EqualityComparer<T>.Default);
            this.defaultValue = defaultValue;
            this.joinEqual = joinEqual;
        }

        /// <summary>Whether no cell holds a value.</summary>
        public bool l
        {
            get { return this.regions.Count == 0; }
        }

        public bool IsEmpty
        {
            get { return this.l; }
        }

        public T DefaultValue
        {
            get { return this.defaultValue; }
        }

        // ---- setting ----

        /// <summary>Gives every cell of the range the value (null clears them).</summary>
        public void ac(CellRange5 range, T value)
        {
            CalcOperand region = new CalcOperand();
            region.o(range);
            this.ad(region, value);
        }

        /// <summary>Gives one cell the value (the spill store's cell index, the scheduler's slots).</summary>
        public void aa(int row, int column, T value)
        {
            this.ac(new CellRange5(row, column, 1, 1), value);
        }

        public void Set(CellRange5 range, T value)
        {
            this.ac(range, value);
        }

        /// <summary>Gives every cell of the region the value (null clears them).</summary>
        public void ad(CalcOperand region, T value)
        {
            this.bands = null;
            if (region == null || region.j)
            {
                return;
            }
            this.am(region);
            if (value == null)
            {
                return;
            }
            CalcOperand cells;
            if (this.regions.TryGetValue(value, out cells))
            {
                cells.n(region);
            }
            else
            {
                this.regions[value] = region.aa();
            }
        }

        public void Fill(CalcOperand region, T value)
        {
            this.ad(region, value);
        }

        /// <summary>The smallest range that holds every cell with a value (empty when none has one).</summary>
        public CellRange5 n
        {
            get
            {
                CellRange5 bounds = CellRange5.Empty;
                foreach (CalcOperand cells in this.regions.Values)
                {
                    bounds.ExpandTo(cells.k);
                }
                return bounds;
            }
        }

        /// <summary>Clears the cells of the range (ak under the letter the sheet model calls it by).</summary>
        public void v(CellRange5 range)
        {
            this.ak(range);
        }

        /// <summary>Clears the cells of the range.</summary>
        public void ak(CellRange5 range)
        {
            this.bands = null;
            foreach (T key in this.regions.Keys.ToArray())
            {
                CalcOperand cells = this.regions[key];
                cells.SubtractRange(range);
                if (cells.j)
                {
                    this.regions.Remove(key);
                }
            }
        }

        /// <summary>Clears the cells of the range; true when some held a value.</summary>
        public bool Remove(CellRange5 range)
        {
            bool hit = this.ai(range);
            this.ak(range);
            return hit;
        }

        /// <summary>Clears the cells of the region.</summary>
        public void am(CalcOperand region)
        {
            this.bands = null;
            if (region == null)
            {
                return;
            }
            foreach (T key in this.regions.Keys.ToArray())
            {
                CalcOperand cells = this.regions[key];
                cells.v(region);
                if (cells.j)
                {
                    this.regions.Remove(key);
                }
            }
        }

        /// <summary>Clears the cells of the region, as the style shifter names it.</summary>
        public void RemoveAll(CalcOperand region)
        {
            this.am(region);
        }

        /// <summary>Gives every cell of the range the value, as the style shifter names it.</summary>
        public void SetValue(CellRange5 range, T value)
        {
            this.ac(range, value);
        }

        /// <summary>Keeps only the values of the cells in the range.</summary>
        public void ah(CellRange5 range)
        {
            this.bands = null;
            foreach (T key in this.regions.Keys.ToArray())
            {
                CalcOperand cells = this.regions[key];
                cells.q(range);
                if (cells.j)
                {
                    this.regions.Remove(key);
                }
            }
        }

        public void Crop(CellRange5 range)
        {
            this.ah(range);
        }

        public void IntersectWith(CellRange5 range)
        {
            this.ah(range);
        }

        /// <summary>Keeps only the values of the cells in the region.</summary>
        public void ag(CalcOperand region)
        {
            this.bands = null;
            foreach (T key in this.regions.Keys.ToArray())
            {
                CalcOperand cells = this.regions[key];
                cells.p(region);
                if (cells.j)
                {
                    this.regions.Remove(key);
                }
            }
        }

        public void IntersectWith(CalcOperand region)
        {
            this.ag(region);
        }

        /// <summary>Lays the values of another map over this one (its empty cells change nothing).</summary>
        public void z(RangeMap<T> other)
        {
            if (other == null)
            {
                return;
            }
            foreach (KeyValuePair<T, CalcOperand> entry in other.regions.ToArray())
            {
                this.ad(entry.Value, entry.Key);
            }
        }

        /// <summary>
        /// Copies the values of the source range, moved to the target range's top-left cell, into
        /// the destination map (the target range is cleared there first).
        /// </summary>
        public void x(CellRange5 source, CellRange5 target, RangeMap<T> destination)
        {
            int rowOffset = target.Row - source.Row;
            int columnOffset = target.Column - source.Column;
            List<KeyValuePair<T, CalcOperand>> moved = new List<KeyValuePair<T, CalcOperand>>();
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions)
            {
                CalcOperand cells = entry.Value.aa();
                cells.q(source);
                if (!cells.j)
                {
                    cells.x(rowOffset, columnOffset, 0, 0);
                    moved.Add(new KeyValuePair<T, CalcOperand>(entry.Key, cells));
                }
            }
            destination.ak(target);
            foreach (KeyValuePair<T, CalcOperand> entry in moved)
            {
                destination.ad(entry.Value, entry.Key);
            }
        }

        /// <summary>Moves every cell of the map by the offsets (rows, then columns).</summary>
        public void ar(int rowOffset, int columnOffset)
        {
            this.bands = null;
            foreach (CalcOperand cells in this.regions.Values)
            {
                cells.x(rowOffset, columnOffset, 0, 0);
            }
        }

        /// <summary>
        /// Lays another map over this one cell by cell through combine(this map's value, the other's
        /// value): where this map has no value, its default takes part (FirstNonNull keeps this
        /// map's value and takes the other's only where this one has none).
        /// </summary>
        public void ae(RangeMap<T> other, Func<T, T, T> combine)
        {
            this.bands = null;
            List<KeyValuePair<T, CalcOperand>> mine = new List<KeyValuePair<T, CalcOperand>>();
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions)
            {
                mine.Add(new KeyValuePair<T, CalcOperand>(entry.Key, entry.Value.aa()));
            }
            foreach (KeyValuePair<T, CalcOperand> theirs in other.ay())
            {
                CalcOperand rest = theirs.Value.aa();
                foreach (KeyValuePair<T, CalcOperand> own in mine)
                {
                    CalcOperand both = own.Value.aa();
                    both.p(theirs.Value);
                    if (both.IsEmpty)
                    {
                        continue;
                    }
                    this.ad(both, combine(own.Key, theirs.Key));
                    rest.v(both);
                }
                if (!rest.IsEmpty)
                {
                    this.ad(rest, combine(this.defaultValue, theirs.Key));
                }
            }
        }

        /// <summary>Moves every cell of the map by the offsets (ar under the name the style shifters call it by).</summary>
        public void Shift(int rowOffset, int columnOffset)
        {
            this.ar(rowOffset, columnOffset);
        }

        /// <summary>Lays the values of another map over this one (z).</summary>
        public void Merge(RangeMap<T> other)
        {
            this.z(other);
        }

        /// <summary>
        /// Stretches every block of cells by rows down and columns across (a copied row spread over
        /// the rows inserted after it); where stretched blocks meet, the later value wins.
        /// </summary>
        public void Expand(int rows, int columns)
        {
            List<KeyValuePair<T, CalcOperand>> grown = new List<KeyValuePair<T, CalcOperand>>();
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions)
            {
                CalcOperand cells = new CalcOperand();
                foreach (CellRange5 range in entry.Value.ToRanges())
                {
                    cells.o(new CellRange5(range.Row, range.Column, range.RowCount + rows, range.ColumnCount + columns));
                }
                grown.Add(new KeyValuePair<T, CalcOperand>(entry.Key, cells));
            }
            this.regions.Clear();
            this.bands = null;
            foreach (KeyValuePair<T, CalcOperand> entry in grown)
            {
                this.ad(entry.Value, entry.Key);
            }
        }

        // ---- reading ----

        /// <summary>The value of a cell, or the default value.</summary>
        public T c(int row, int column)
        {
            bool found;
            return this.b(row, column, out found);
        }

        public T GetValue(int row, int column)
        {
            return this.c(row, column);
        }

        /// <summary>The value of a cell; found tells whether the cell holds one.</summary>
        public T b(int row, int column, out bool found)
        {
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions)
            {
                if (entry.Value.t(row, column))
                {
                    found = true;
                    return entry.Key;
                }
            }
            found = false;
            return this.defaultValue;
        }

        /// <summary>Whether a cell of the range holds a value.</summary>
        public bool ai(CellRange5 range)
        {
            foreach (CalcOperand cells in this.regions.Values)
            {
                if (cells.r(range))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Intersects(CellRange5 range)
        {
            return this.ai(range);
        }

        /// <summary>Whether a cell of the region holds a value.</summary>
        public bool aj(CalcOperand region)
        {
            foreach (CalcOperand cells in this.regions.Values)
            {
                if (cells.s(region))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Intersects(CalcOperand region)
        {
            return this.aj(region);
        }

        /// <summary>The values the cells of the range hold.</summary>
        public List<T> f(CellRange5 range)
        {
            List<T> values = new List<T>();
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions)
            {
                if (entry.Value.r(range))
                {
                    values.Add(entry.Key);
                }
            }
            return values;
        }

        /// <summary>The values the cells of the region hold.</summary>
        public IEnumerable<T> h(CalcOperand region)
        {
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions.ToArray())
            {
                if (entry.Value.s(region))
                {
                    yield return entry.Key;
                }
            }
        }

        /// <summary>The values the cells of the ranges hold (each value once).</summary>
        public IEnumerable<T> g(IEnumerable<CellRange5> ranges)
        {
            CalcOperand region = new CalcOperand();
            foreach (CellRange5 range in ranges)
            {
                region.o(range);
            }
            return this.h(region);
        }

        /// <summary>The column after the last column a value reaches (0 for an empty map): the width the map spans.</summary>
        public int m
        {
            get
            {
                int end = 0;
                foreach (CalcOperand cells in this.regions.Values)
                {
                    foreach (CellRange5 range in cells.GetRanges())
                    {
                        int last = range.ColumnCount == int.MaxValue ? int.MaxValue : range.Column + range.ColumnCount;
                        if (last > end)
                        {
                            end = last;
                        }
                    }
                }
                return end;
            }
        }

        /// <summary>The values the map holds.</summary>
        public IEnumerable<T> e()
        {
            return this.regions.Keys.ToArray();
        }

        /// <summary>Each value with the region of its cells.</summary>
        public IEnumerable<KeyValuePair<T, CalcOperand>> ay()
        {
            return this.regions.ToArray();
        }

        public IEnumerable<KeyValuePair<T, CalcOperand>> GroupByValue()
        {
            return this.ay();
        }

        /// <summary>All cells that hold a value.</summary>
        public CalcOperand av()
        {
            CalcOperand all = new CalcOperand();
            foreach (CalcOperand cells in this.regions.Values)
            {
                all.n(cells);
            }
            return all;
        }

        public CalcOperand ToCollection()
        {
            return this.av();
        }

        public IEnumerable<CellRange5> ToRanges()
        {
            return this.av().ac();
        }

        public RangeMap<T> au()
        {
            RangeMap<T> copy = new RangeMap<T>(this.defaultValue, this.joinEqual);
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions)
            {
                copy.regions[entry.Key] = entry.Value.aa();
            }
            return copy;
        }

        public RangeMap<T> Clone()
        {
            return this.au();
        }

        // ---- bands of rows ----

        /// <summary>
        /// The map as bands of rows, top to bottom: each band (RowSpan) is a run of rows that hold
        /// the same values in the same columns; rows without values belong to no band.
        /// </summary>
        private List<RowSpan<T>> Bands
        {
            get
            {
                if (this.bands == null)
                {
                    this.bands = this.BuildBands();
                }
                return this.bands;
            }
        }

        private static int EndOf(int start, int count)
        {
            return (int)Math.Min(int.MaxValue, (long)start + count);
        }

        private List<RowSpan<T>> BuildBands()
        {
            List<KeyValuePair<CellRange5, T>> pieces = new List<KeyValuePair<CellRange5, T>>();
            SortedSet<int> cuts = new SortedSet<int>();
            foreach (KeyValuePair<T, CalcOperand> entry in this.regions)
            {
                foreach (CellRange5 range in entry.Value.ac())
                {
                    if (range.RowCount <= 0 || range.ColumnCount <= 0)
                    {
                        continue;
                    }
                    pieces.Add(new KeyValuePair<CellRange5, T>(range, entry.Key));
                    cuts.Add(range.Row);
                    cuts.Add(EndOf(range.Row, range.RowCount));
                }
            }
            List<RowSpan<T>> result = new List<RowSpan<T>>();
            int[] bounds = cuts.ToArray();
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i + 1 < bounds.Length; i++)
            {
                int top = bounds[i];
                int bottom = bounds[i + 1];
                List<RangeEntry<T>> runs = new List<RangeEntry<T>>();
                foreach (KeyValuePair<CellRange5, T> piece in pieces)
                {
                    CellRange5 range = piece.Key;
                    if (range.Row <= top && EndOf(range.Row, range.RowCount) >= bottom)
                    {
                        runs.Add(new RangeEntry<T>(range.Column, EndOf(range.Column, range.ColumnCount)) { ivb = piece.Value });
                    }
                }
                if (runs.Count == 0)
                {
                    continue;
                }
                runs.Sort((a, b) => a.iuz.CompareTo(b.iuz));
                AnchorCollection<T> columns = new AnchorCollection<T>(this.defaultValue, false);
                foreach (RangeEntry<T> run in runs)
                {
                    int last = columns.RunCount - 1;
                    if (last >= 0 && columns.Runs[last].iva == run.iuz && comparer.Equals(columns.Runs[last].ivb, run.ivb))
                    {
                        columns.Runs[last].iva = run.iva;
                    }
                    else
                    {
                        columns.OpenSlots(columns.RunCount, 1);
                        columns.Runs[columns.RunCount - 1] = run;
                    }
                }
                RowSpan<T> band = new RowSpan<T>(top, bottom, columns) { Owner = this };
                RowSpan<T> previous = result.Count > 0 ? result[result.Count - 1] : null;
                if (previous != null && previous.ivo == top && previous.SameEntries(band))
                {
                    previous.ivo = bottom;
                }
                else
                {
                    result.Add(band);
                }
            }
            return result;
        }

        /// <summary>Clears cells without dropping the bands already read (a band's own edit).</summary>
        internal void ClearCells(int top, int bottom, int left, int right)
        {
            if (bottom <= top || right <= left)
            {
                return;
            }
            CellRange5 range = new CellRange5(top, left, bottom - top, right - left);
            List<RowSpan<T>> kept = this.bands;
            this.ak(range);
            this.bands = kept;
        }

        /// <summary>The number of bands of rows.</summary>
        public int k
        {
            get { return this.Bands.Count; }
        }

        public int Count
        {
            get { return this.Bands.Count; }
        }

        /// <summary>The band of rows at a position (top to bottom).</summary>
        public RowSpan<T> this[int index]
        {
            get { return this.Bands[index]; }
        }

        /// <summary>The position of the last band that starts at or before the row; -1 when none does.</summary>
        public int FindIndex(int row)
        {
            List<RowSpan<T>> list = this.Bands;
            int low = 0;
            int high = list.Count - 1;
            int found = -1;
            while (low <= high)
            {
                int middle = (low + high) >> 1;
                if (list[middle].ivn <= row)
                {
                    found = middle;
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }
            return found;
        }

        /// <summary>Takes the band at the position out: its cells are cleared.</summary>
        public void RemoveAt(int index)
        {
            List<RowSpan<T>> list = this.Bands;
            RowSpan<T> band = list[index];
            foreach (RangeEntry<T> run in band)
            {
                this.ClearCells(band.ivn, band.ivo, run.iuz, run.iva);
            }
            list.RemoveAt(index);
            this.bands = list;
        }

        public IEnumerator<RowSpan<T>> GetEnumerator()
        {
            return this.Bands.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
