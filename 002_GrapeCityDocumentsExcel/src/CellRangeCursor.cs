/*
 * Walks the cells covered by a set of row ranges on a calculation sheet, where each range lists
 * column segments in its Formatting entries, and pushes typed values to per-row listeners. One of
 * the Initialize methods positions the cursor on the first row and segment. After that, repeated
 * TryAdvance calls move across columns, segments, rows and ranges until it returns false. Position
 * is kept in one of two ways, chosen by cellRange: as offsets p and q from the anchor jn and jp,
 * or by moving jn and jp themselves. ApplyChange does not depend on position, scanning every row
 * of a range set, and Clone copies the whole cursor state.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    internal class CellRangeCursor : RangeCursorBase
    {
        /// <summary>
        /// Set from the context passed to each Initialize method. The context must be a
        /// CalcEngine2, because every row lookup goes through sheetStore.ai and a failed cast
        /// leaves this null.
        /// </summary>
        public CalcEngine2 sheetStore;
        /// <summary>
        /// The ranges being walked. rangeIndex selects the current range and segmentIndex the
        /// current entry of its Formatting list, and both restart at 0 in Initialize and
        /// InitializeFromRanges.
        /// </summary>
        private CellRange3 ranges;
        private int rangeIndex;
        private int segmentIndex;
        /// <summary>
        /// When both i and j of this value are positive, TryAdvance keeps position as offsets p and
        /// q from jn and jp; otherwise it moves jn and jp directly.
        /// </summary>
        private CellRange cellRange;

        /// <summary>
        /// Exposes the same object as sheetStore through the base type.
        /// </summary>
        public override Worksheet2 Store
        {
            get { return sheetStore; }
        }

        public CellRangeCursor(RangeCursorOptions options) : base(options)
        {
        }

        /// <summary>
        /// Starts on the first segment of the first range, so ranges[0] must exist and hold at
        /// least one Formatting entry. jp and jn are anchored at range.h and range.g, and p and q
        /// record how far the start lies from that anchor.
        /// </summary>
        public override void Initialize(Worksheet2 context, CellRange range, CellRange3 rangeSet)
        {
            sheetStore = context as CalcEngine2;
            cellRange = range;
            ranges = rangeSet;
            rangeIndex = 0;
            segmentIndex = 0;
            jp = range.h;
            jn = range.g;
            int row = ranges[0].Start;
            c = ranges[0].Formatting[0];
            int column = c.jbp;
            base.n = range.i;
            base.o = range.j;
            // Worked example: range.g = 2 and a first segment starting at column 5 give p = 3.
            base.p = column - jn;
            base.q = row - jp;
            // g is the starting row's listener array, the same kind of array ApplyChange scans.
            g = sheetStore.ai[row].jix;
            CellSegmentIndex segments = sheetStore.ai[row].aa;
            // segments.a finds the entry holding the column, and e becomes the column's distance
            // into that entry plus b: column 7 in an entry with c = 5 and b = 20 gives e = 22.
            int i = segments.a(column);
            CellEntry3 segment = segments[i];
            e = column - segment.c + segment.b;
            jo = 0;
        }

        /// <summary>
        /// Same start as Initialize but with no anchoring range: jp and jn themselves hold the
        /// first row and column, and p, q, n and o are left unchanged.
        /// </summary>
        public override void InitializeFromRanges(Worksheet2 context, CellRange3 rangeSet)
        {
            sheetStore = context as CalcEngine2;
            // TryAdvance then takes its offset branch only if CellRange.jar has positive i and j.
            cellRange = CellRange.jar;
            ranges = rangeSet;
            rangeIndex = 0;
            segmentIndex = 0;
            jp = ranges[0].Start;
            c = ranges[0].Formatting[0];
            jn = c.jbp;
            g = sheetStore.ai[jp].jix;
            CellSegmentIndex segments = sheetStore.ai[jp].aa;
            int i = segments.a(jn);
            CellEntry3 segment = segments[i];
            e = jn - segment.c + segment.b;
            jo = 0;
        }

        /// <summary>
        /// Sets only row and column; ranges, the segment, the listener array and e keep whatever
        /// they held before.
        /// </summary>
        public override void InitializeAt(Worksheet2 context, int column, int row)
        {
            cellRange = CellRange.jar;
            sheetStore = context as CalcEngine2;
            jp = row;
            jn = column;
            jo = 0;
        }

        /// <summary>
        /// Sends one value to each listener whose g equals key, on every row of every range in
        /// rangeSet, through the listener method that matches the value's type. Rows run from Start
        /// up to but not including End, and only the first jjg listeners of a row are checked. A
        /// value type with no case here notifies nobody.
        /// </summary>
        public override void ApplyChange(CellRange3 rangeSet, int key, CalcValue2 value)
        {
            switch (value.h)
            {
                // Empty values carry no payload, so matching listeners get c() with no argument.
                case CellValueType.Empty:
                    for (int i = 0; i < rangeSet.i; i++)
                    {
                        FormattedRange range = rangeSet[i];
                        for (int row = range.Start; row < range.End; row++)
                        {
                            CellListener[] listeners = sheetStore.ai[row].jix;
                            for (int count = sheetStore.ai[row].jjg, k = 0; k < count; k++)
                            {
                                if (listeners[k].g == key)
                                {
                                    listeners[k].c();
                                }
                            }
                        }
                    }
                    break;
                case CellValueType.Number:
                    {
                        double number = value.j;
                        for (int i = 0; i < rangeSet.i; i++)
                        {
                            FormattedRange range = rangeSet[i];
                            for (int row = range.Start; row < range.End; row++)
                            {
                                CellListener[] listeners = sheetStore.ai[row].jix;
                                for (int count = sheetStore.ai[row].jjg, k = 0; k < count; k++)
                                {
                                    if (listeners[k].g == key)
                                    {
                                        listeners[k].d(number);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case CellValueType.Text:
                    {
                        int textIndex = value.k;
                        // A negative k is replaced once, before the loops, by sheetStore.ae.cy.i
                        // on value.n, so every listener receives the same index.
                        if (textIndex < 0)
                        {
                            textIndex = sheetStore.ae.cy.i(value.n, false, false);
                        }
                        for (int i = 0; i < rangeSet.i; i++)
                        {
                            FormattedRange range = rangeSet[i];
                            for (int row = range.Start; row < range.End; row++)
                            {
                                CellListener[] listeners = sheetStore.ai[row].jix;
                                for (int count = sheetStore.ai[row].jjg, k = 0; k < count; k++)
                                {
                                    if (listeners[k].g == key)
                                    {
                                        listeners[k].e(textIndex);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case CellValueType.Logical:
                    {
                        bool logical = value.l;
                        for (int i = 0; i < rangeSet.i; i++)
                        {
                            FormattedRange range = rangeSet[i];
                            for (int row = range.Start; row < range.End; row++)
                            {
                                CellListener[] listeners = sheetStore.ai[row].jix;
                                for (int count = sheetStore.ai[row].jjg, k = 0; k < count; k++)
                                {
                                    if (listeners[k].g == key)
                                    {
                                        listeners[k].f(logical);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case CellValueType.Error:
                    {
                        CalcError error = value.m;
                        for (int i = 0; i < rangeSet.i; i++)
                        {
                            FormattedRange range = rangeSet[i];
                            for (int row = range.Start; row < range.End; row++)
                            {
                                CellListener[] listeners = sheetStore.ai[row].jix;
                                for (int count = sheetStore.ai[row].jjg, k = 0; k < count; k++)
                                {
                                    if (listeners[k].g == key)
                                    {
                                        listeners[k].g(error);
                                    }
                                }
                            }
                        }
                        break;
                    }
                case CellValueType.UserDefined:
                    {
                        int userIndex = value.o;
                        // As with text, a negative o is resolved once through sheetStore.ae.db.g
                        // before any listener is called.
                        if (userIndex < 0)
                        {
                            userIndex = sheetStore.ae.db.g(value.p, 1);
                        }
                        for (int i = 0; i < rangeSet.i; i++)
                        {
                            FormattedRange range = rangeSet[i];
                            for (int row = range.Start; row < range.End; row++)
                            {
                                CellListener[] listeners = sheetStore.ai[row].jix;
                                for (int count = sheetStore.ai[row].jjg, k = 0; k < count; k++)
                                {
                                    if (listeners[k].g == key)
                                    {
                                        listeners[k].m(userIndex);
                                    }
                                }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Moves to column on the current row while column lies before c.jbq. Otherwise it moves to
        /// the start of the next segment, then the next row, then the next range, and returns false
        /// only when no range is left. A column at or before c.jbp leaves the position unchanged,
        /// and a negative one throws.
        /// </summary>
        public override bool TryAdvance(int column)
        {
            if (cellRange.i > 0 && cellRange.j > 0)
            {
                if (column < c.jbq)
                {
                    if (column > c.jbp)
                    {
                        // e moves by the same distance as the column: going from column 5 (jn = 2,
                        // p = 3) to column 8 adds 3 to e.
                        e += column - (jn + p);
                        p = column - cellRange.g;
                    }
                    else
                    {
                        if (column < 0)
                        {
                            throw new InvalidOperationException();
                        }
                    }
                    return true;
                }
                segmentIndex++;
                if (segmentIndex >= ranges[rangeIndex].Formatting.g)
                {
                    // Past the row's last segment: step down a row, and on reaching the range's
                    // End jump to the next range's Start, keeping q relative to jp.
                    q++;
                    if (this.jp + q >= ranges[rangeIndex].End)
                    {
                        rangeIndex++;
                        if (rangeIndex >= ranges.i)
                        {
                            return false;
                        }
                        q = ranges[rangeIndex].Start - this.jp;
                    }
                    segmentIndex = 0;
                    // Refreshed on every row change so that g always matches row jp + q.
                    g = sheetStore.ai[this.jp + q].jix;
                }
                c = ranges[rangeIndex].Formatting[segmentIndex];
                p = c.jbp - jn;
                // e is recomputed from scratch for the new segment, with the same lookup
                // Initialize uses.
                int i = sheetStore.ai[this.jp + q].aa.a(jn + p);
                CellEntry3 segment = sheetStore.ai[this.jp + q].aa[i];
                e = jn + p - segment.c + segment.b;
                return true;
            }
            // Direct branch: jp and jn are the current row and column, and jo is cleared on every
            // call.
            jo = 0;
            if (column < c.jbq)
            {
                if (column > c.jbp)
                {
                    e += column - jn;
                    jn = column;
                }
                else
                {
                    if (column < 0)
                    {
                        throw new InvalidOperationException();
                    }
                }
                return true;
            }
            segmentIndex++;
            if (segmentIndex >= ranges[rangeIndex].Formatting.g)
            {
                jp++;
                if (jp >= ranges[rangeIndex].End)
                {
                    rangeIndex++;
                    if (rangeIndex >= ranges.i)
                    {
                        return false;
                    }
                    jp = ranges[rangeIndex].Start;
                }
                segmentIndex = 0;
                g = sheetStore.ai[jp].jix;
            }
            c = ranges[rangeIndex].Formatting[segmentIndex];
            jn = c.jbp;
            int i2 = sheetStore.ai[jp].aa.a(jn);
            CellEntry3 segment2 = sheetStore.ai[jp].aa[i2];
            e = jn - segment2.c + segment2.b;
            return true;
        }

        /// <summary>
        /// Copies every field into a new cursor built from jl. The clone shares sheetStore, and
        /// advancing either cursor changes only its own fields.
        /// </summary>
        public override RangeCursorBase Clone()
        {
            return new CellRangeCursor(jl)
            {
                sheetStore = sheetStore,
                ranges = ranges,
                rangeIndex = rangeIndex,
                segmentIndex = segmentIndex,
                cellRange = cellRange,
                jp = jp,
                jn = jn,
                c = c,
                jo = jo,
                e = e,
                f = f,
                g = g,
                n = n,
                o = o,
                p = p,
                q = q,
                jm = jm
            };
        }
    }
}
