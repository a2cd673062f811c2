/*
 * Keeps one RangeMap<int> and forwards row and column edits to its short-named methods, passing
 * start and count through unchanged.
 */
using System.Collections.Concurrent;
using System.Numerics;
using GrapeCity.Documents.Excel.Drawing;
#pragma warning disable
namespace GrapeCity.Documents.Excel.Template 
{
    internal class RangeEditor
    {
        public void HideRows(int start, int count)
        {
            this.ranges.l(start, count);
        }

        public void ShowRows(int start, int count)
        {
            this.ranges.o(start, count);
        }

        public void HideColumns(int start, int count)
        {
            this.ranges.k(start, count);
        }

        public void ShowColumns(int start, int count)
        {
            this.ranges.n(start, count);
        }

        /// <summary>
        /// Works on ranges.au(): ah gets count rows from source across 16384 columns, ar gets the
        /// row delta, and the result goes to ranges.z. Example: source 3 and target 10 give a delta
        /// of 7.
        /// </summary>
        public void SelectRows(int source, int target, int count)
        {
            RangeMap<int> copy = this.ranges.au();
            copy.ah(new CellRegion(source, 0, count, 16384));
            copy.ar(target - source, 0);
            this.ranges.z(copy);
        }

        /// <summary>
        /// Column counterpart of SelectRows, spanning 1048576 rows with a column delta.
        /// </summary>
        public void SelectColumns(int source, int target, int count)
        {
            RangeMap<int> copy = this.ranges.au();
            copy.ah(new CellRegion(0, source, 1048576, count));
            copy.ar(0, target - source);
            this.ranges.z(copy);
        }

        /// <summary>
        /// Gives null only after SetRanges(null).
        /// </summary>
        public RangeMap<int> GetRanges()
        {
            if (this.ranges != null)
            {
                return this.ranges.au();
            }

            return null;
        }

        /// <summary>
        /// Keeps the given object itself, so later edits here change the caller's map.
        /// </summary>
        public void SetRanges(RangeMap<int> ranges)
        {
            this.ranges = ranges;
        }

        public int CountBetween(int start, int end)
        {
            return this.ranges.c(start, end);
        }

        public void ApplyRange(int start, int count, int value)
        {
            this.ranges.aa(start, count, value);
        }

        private RangeMap<int> ranges = new RangeMap<int>();
    }
}
