/*
 * Flags cells whose value is duplicated within a set of ranges or, when isDuplicate is false,
 * appears there exactly once. On the first Evaluate, Compute reads every value in the ranges and
 * fills matches with the qualifying values, and each cell is then tested by membership in that
 * list. Both passes turn strings that parse as doubles into doubles, so text "5" and the number 5
 * compare equal. Clone copies both the cached matches and the ranges, so the two instances don't
 * share lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    internal class DuplicateCondition : IFilterEvaluator
    {
        private IEnumerable<CellRange5> ranges;

        private readonly bool isDuplicate;
        /// <summary>
        /// Null until the first Evaluate; afterwards holds either the duplicated values or the
        /// unique values, depending on isDuplicate.
        /// </summary>
        private List<object> matches;

        public DuplicateCondition(IEnumerable<CellRange5> a, bool b)
        {
            ranges = a;
            isDuplicate = b;
        }

        public bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            // Empty cells never match, and null values are also skipped in Compute.
            if (d == null)
                return false;

            if (this.matches == null)
            {
                this.matches = new List<object>();
                this.Compute(a);
            }

            // Applies the same string-to-number conversion as Compute so the cell value lines up
            // with the stored entries; double.TryParse here uses the current culture.
            if (d is string && double.TryParse(d.ToString(), out var input))
                d = input;

            return 
this.matches.Contains(d);
        }

        private void Compute(ICalcHost a)
        {
            var o1 = a.GetValues(this.ranges, false);
            // Duplicate mode: list holds values seen once. A second sighting moves the value into
            // matches, and later sightings are kept out of list by the matches check. Example A,
            // B, A, A: list becomes [A, B], then [B] with matches [A], and the fourth A changes
            // nothing.
            if (isDuplicate)
            {
                var list = new List<object>();
                foreach (var t in o1)
                {
                    var o2 = t;
                    if (o2 == null)
                        continue;
                    if (o2 is string && double.TryParse(o2.ToString(), out var output))
                        o2 = output;
                    var flag1 = false;
                    if (list.Contains(o2))
                    {
                        list.Remove(o2);
                        
this.matches.Add(o2);
                        flag1 = true;
                    }

                    if (
this.matches.Contains(o2))
                        flag1 = true;
                    if (!flag1)
                        list.Add(o2);
                }
            }
            else
            {
                // Unique mode: matches holds values seen exactly once so far. A repeat moves the
                // value from matches to list, and list stops it from being re-added. Example A, B,
                // A, A: matches ends as [B].
                var list = new List<object>();
                foreach (object o2 in o1)
                {
                    var o3 = o2;
                    if (o3 == null)
                        continue;
                    if (o3 is string && double.TryParse(o3.ToString(), out var output))
                        o3 = output;
                    var flag2 = false;
                    if (list.Contains(o3))
                        flag2 = true;
                    if (
this.matches.Contains(o3))
                    {
                        
this.matches.Remove(o3);
                        list.Add(o3);
                        flag2 = true;
                    }

                    if (!flag2)
                        
this.matches.Add(o3);
                }
            }
        }

        /// <summary>
        /// matches is copied so that a computed clone keeps its results but has its own list.
        /// </summary>
        public DuplicateCondition Clone()
        {
            var clone = (DuplicateCondition)MemberwiseClone();

            if (this.matches != null)
            {
                clone.matches = new List<object>();
                clone.matches.AddRange(
this.matches);
            }

            if (ranges != null)
            {
                clone.ranges = new List<CellRange5>(ranges);
            }

            return clone;
        }
    }
}
