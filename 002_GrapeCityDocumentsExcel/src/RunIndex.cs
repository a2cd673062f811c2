/*
 * Collects integer indexes into numbered groups of spans and then builds a table with one entry
 * for each group that holds any span. AddRun compares each index only with the last span of its
 * group: an index equal to that span's iuy grows the span, a larger one starts a new span, and a
 * smaller one goes to the set's own p call. MergeFrom merges each group of another instance into
 * the group with the same number here.
 */
using System;
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel
{
    internal class RunIndex
    {
        public void AddRun(int index, int group)
        {
            CellRefSet set = this.GetOrCreateSet(group);
            if (set.SpanCount == 0)
            {
                set.e(new IndexSpan
                {
                    iux = index,
                    c = 1
                }, true);
            }
            else
            {
                IndexSpan last = set[set.SpanCount - 1];
                if (index == last.iuy)
                {
                    last.c++;
                    set[set.SpanCount - 1] = last;
                }
                else if (index > last.iuy)
                {
                    set.e(new IndexSpan
                    {
                        iux = index,
                        c = 1
                    }, true);
                }
                else
                {
                    set.p(index, 1);
                }
            }
        }

        public void MergeFrom(RunIndex other)
        {
            for (int i = 0; i < other.sets.Count; i++)
            {
                CellRefSet source = other.sets[i];
                this.GetOrCreateSet(i).r(source);
            }
        }

        private CellRefSet GetOrCreateSet(int group)
        {
            // Creates an empty set for every missing group up to the one requested, so asking for
            // group 3 on an empty list creates four sets and returns the last.
            while (sets.Count <= group)
            {
                sets.Add(new CellRefSet());
            }
            return sets[group];
        }

        public CalcOperand BuildTable()
        {
            CalcOperand result = new CalcOperand();
            for (int g = 0; g < sets.Count; g++)
            {
                CellRefSet h = sets[g];
                // Empty groups get no entry, but each entry keeps its group number in ivk, so a
                // skipped group leaves a gap in those numbers rather than renumbering the later
                // ones.
                if (h.SpanCount != 0)
                {
                    CellRun i = new CellRun();
                    i.ivk = g;
                    i.d = 1;
                    i.e = h;
                    result.Add(i, true);
                }
            }
            return result;
        }
        private readonly List<CellRefSet> sets = new List<CellRefSet>();
    }
}
