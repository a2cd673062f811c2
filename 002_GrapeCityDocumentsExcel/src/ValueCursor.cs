/*
 * Walks one column of a sheet's cell data for a range reference, answering reads, searches,
 * counts, sums, criteria filters and minimum/maximum queries over a run of rows. Locate binds the
 * cursor to a column and a row window and classifies that window as None (no data), one stored
 * type, or Mixed across several segments of the column's segment list. It also works out a span of
 * canvas positions over which that answer can be reused without recomputation. Every other member
 * reads Kind, Offset and BlockIndex as Locate left them: single-type kinds index straight into
 * Data's typed arrays, Formula and SpillValue kinds fetch evaluated results per row, and Mixed
 * walks the segments one by one, handing each to the single-type, formula or spill helper.
 * Sequential reading needs SaveState first, which fills the private cursor fields that the Next*
 * methods then advance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds mutable state between calls: the public fields describe the located window and the
    /// private ones the position of a sequential read started by SaveState. Row arguments are
    /// either absolute rows or indices relative to Context.RawStart, and typed-array slots are
    /// reached by subtracting a segment's c and adding its b, or by adding Offset to a relative
    /// index.
    /// </summary>
    internal class ValueCursor
    {
        /// <summary>
        /// Range whose column is read; its RawStart, StartRow, EndRow and RowCount turn relative
        /// indices into absolute rows and bound every scan, and its Sheet supplies the column data,
        /// the string table and user objects.
        /// </summary>
        public ReferenceRange Context;
        /// <summary>
        /// Column data loaded by Locate through Context.Sheet.GetColumn. Its typed arrays
        /// (NumberValues, TextIds, LogicalValues, ErrorValues, UserDefinedIds) are indexed by slot,
        /// not by sheet row; the segment list in EffectiveRuns gives the mapping.
        /// </summary>
        public CellValueStore Data;
        /// <summary>
        /// Column number Locate last loaded. It starts at -1, so the cached fast path in Locate
        /// cannot match any column before the first full computation.
        /// </summary>
        public int SourceKey = -1;
        /// <summary>
        /// Index into the segment list that Locate chose for the start row, or -1 when none was
        /// found. Mixed readers and searches start their segment walks here, and the uniform-type
        /// paths of Formula and SpillValue pass it along.
        /// </summary>
        public int BlockIndex;
        /// <summary>
        /// Together with RangeEnd, the span of canvas positions for which the current Kind,
        /// BlockIndex and window stay valid for the same column. After Locate returns, RangeStart
        /// is inclusive and RangeEnd exclusive; 0 and int.MaxValue mean the span is unbounded on
        /// that side.
        /// </summary>
        public int RangeStart;
        /// <summary>
        /// Strategy methods write the last valid canvas position here inclusively; Locate then adds
        /// one to any finite value so that the fast-path test canvasColumn &lt; RangeEnd works.
        /// </summary>
        public int RangeEnd;
        /// <summary>
        /// Slot of the row passed to Locate, computed as row - c + b of its segment, so for a
        /// single-type window slot Offset + i holds relative row i. Example: a segment with c=10
        /// and b=40 and row 12 gives Offset 42. Readers add indices relative to Context.RawStart,
        /// so they rely on that row being RawStart.
        /// </summary>
        public int Offset;
        /// <summary>
        /// Locate resets NeedsRefresh and Extended to false before a full computation, then reports
        /// each one that is true through its columnChanged or isSpill argument; Clone copies both.
        /// </summary>
        public bool NeedsRefresh;
        public bool Extended;
        /// <summary>
        /// Backing field of Kind. SumIf, CountByKind, CountMatching and FilterRanges switch on this
        /// field directly, which gives the same value as reading Kind.
        /// </summary>
        private ValueFlags _dataType;
        /// <summary>
        /// Sequential-read state, written by SaveState and advanced by NextValue, NextNumber and
        /// their helpers: cursorRow is the next slot to read, rowLimit_end the slot to stop before,
        /// cursorBlock the segment being read and curColType the type used to read it.
        /// </summary>
        private int rowLimit_end;
        private int cursorRow;
        private int cursorBlock;
        private ValueFlags curColType;

        /// <summary>
        /// Re-read from Data on every access, so after Locate replaces Data the segment list
        /// follows without further work. Code in this class treats a segment as covering rows from
        /// its c up to but not including its e, and maps row r inside it to slot r - c + b.
        /// </summary>
        private SpanList columnIndex { get { return Data.EffectiveRuns; } }

        /// <summary>
        /// Classification of the located window: None when it holds no data, a stored type (Number,
        /// Text, Logical, Error, UserDefined, Formula, SpillValue) when one segment covers all of
        /// it, and Mixed when it crosses gaps or several segments. Every read, search and aggregate
        /// below switches on it.
        /// </summary>
        public ValueFlags Kind
        {
            get
            {
                return _dataType;
            }
            set
            {
                // Assigns only when the value changes; the observable result is the same as a
                // plain assignment.
                if (_dataType != value)
                {
                    _dataType = value;
                }
            }
        }

        /// <summary>
        /// Fetched from Context.Sheet.ae.cx on first use and kept from then on. Clone does not copy
        /// the cached table, so a clone fetches its own the first time it needs one.
        /// </summary>
        private StringTable sharedStrings
        {
            get
            {
                if (_sharedStrings == null)
                {
                    _sharedStrings = Context.Sheet.ae.cx;
                }
                return _sharedStrings;
            }
        }
        private StringTable _sharedStrings;

        /// <summary>
        /// Read from Context.Sheet.ae.dd on every access, unlike sharedStrings. FilterTexts keeps
        /// its parsed-number dictionary in it under a fixed key.
        /// </summary>
        private IRecalcScope cache
        {
            get
            {
                return Context.Sheet.ae.dd;
            }
        }

        /// <summary>
        /// Copies the located state (Context, Data, SourceKey, BlockIndex, the canvas span, Offset,
        /// both flags and Kind) but not the sequential-read fields or the cached string table, so a
        /// clone needs its own SaveState before any Next* call.
        /// </summary>
        public ValueCursor Clone()
        {
            return new ValueCursor
            {
                Context = Context,
                Data = Data,
                SourceKey = SourceKey,
                BlockIndex = BlockIndex,
                RangeStart = RangeStart,
                RangeEnd = RangeEnd,
                Offset = Offset,
                NeedsRefresh = NeedsRefresh,
                Extended = Extended,
                Kind = Kind,
            };
        }

        /// <summary>
        /// Points the cursor at column col for the rows from row up to endRow (exclusive, judging
        /// by the comparisons with c and e below) and returns the span of canvas positions over
        /// which this answer holds. The strategy methods treat a step of one in canvasColumn as a
        /// step of one in each end of the row window that is relative. columnChanged and isSpill
        /// are only ever set to true here, never cleared. force skips the cached answer.
        /// </summary>
        public IndexSpan Locate(int canvasColumn, int row, int col, int endRow, ref bool columnChanged, ref bool isSpill, bool force = false)
        {
            CellReference column;
            // Cached path: the same column and a canvas position inside the span computed last
            // time. Only the slot (single-type) or the segment (Mixed) depends on the new row, so
            // only that is refreshed before the cached span is returned.
            if (!force && this.SourceKey == col && canvasColumn >= RangeStart && canvasColumn < RangeEnd)
            {
                if (this.Kind != ValueFlags.None)
                {
                    if (Kind != ValueFlags.Mixed)
                    {
                        // For a single-type window the segment is unchanged, so only the slot
                        // moves with the row. Example: c=10, b=40 and row 13 give Offset 43.
                        SegmentInfo item = columnIndex[BlockIndex];
                        Offset = row - item.c + item.b;
                    }
                    else
                    {
                        // In a Mixed window the new start row may fall in a different segment, so
                        // the segment is looked up again.
                        this.BlockIndex = columnIndex.FindSegment(row);
                    }
                }
                // When BlockIndex is -1 the cached span is not reused and everything below is
                // recomputed, even though the canvas position was inside it.
                if (this.BlockIndex >= 0)
                {
                    return new IndexSpan()
                    {
                        iux = RangeStart,
                        iuy = RangeEnd
                    };
                }

            }
            // Full computation: clear the report flags, load the column, and reset to an unbounded
            // span with no segment and Kind None. The strategy methods only narrow these defaults,
            // so any bound they do not touch stays unbounded.
            NeedsRefresh = false;
            Extended = false;

            this.SourceKey = col;
            this.Data = Context.Sheet.GetColumn(col, true);
            RangeStart = 0;
            RangeEnd = int.MaxValue;
            this.BlockIndex = -1;
            this.Kind = ValueFlags.None;
            // A column with no segments holds nothing, so the answer is None for every canvas
            // position: the returned span starts at 0 and ends at int.MaxValue.
            if (columnIndex.Count == 0)
            {
                return new IndexSpan()
                {
                    iuy = int.MaxValue
                };
            }
            // The two relativity flags of Context.Reference pick the strategy. With both set, row
            // and endRow are both treated as moving with the canvas; with only IsRowRelative, only
            // row moves; with only IsLastRowRelative, only endRow moves; with neither, the window
            // is fixed and no canvas bounds are computed.
            column = Context.Reference;
            if (column.IsRowRelative)
            {
                if (column.IsLastRowRelative)
                {
                    GetColumnAndRangeForwardByRange(canvasColumn, row, endRow);
                }
                else
                {
                    GetColumnAndRangeBackwardByRange(canvasColumn, row, endRow);
                }
            }
            else if (column.IsLastRowRelative)
            {
                GetColumnAndRangeForwardByColumn(canvasColumn, row, endRow);
            }
            else
            {
                GetColumnAndRangeBackwardByColumn(canvasColumn, row, endRow);
            }

            // Example: a single-type window whose last valid canvas position is 105 gets RangeEnd
            // 106 here. int.MaxValue is left as it is, which also keeps the addition from
            // overflowing.
            if (RangeEnd < int.MaxValue)
            {
                RangeEnd = RangeEnd + 1;
            }

            // Flags are raised but never lowered, so a caller can pass the same pair of booleans
            // through many Locate calls and read the combined result afterwards.
            if (NeedsRefresh)
            {
                columnChanged = true;
            }

            if (Extended)
            {
                isSpill = true;
            }

            return new IndexSpan()
            {
                iux = RangeStart,
                iuy = RangeEnd
            };
        }

        /// <summary>
        /// Strategy for a reference whose rows are both fixed: the row window does not move with
        /// the canvas, so the span stays unbounded and only Kind, BlockIndex and Offset are set. A
        /// found segment that begins after row gives None when endRow does not pass its c and Mixed
        /// otherwise; a segment covering row gives its own type when endRow stays within its e and
        /// Mixed otherwise.
        /// </summary>
        private void GetColumnAndRangeBackwardByColumn(int canvasColumnIndex, int row, int endRow)
        {
            BlockIndex = columnIndex.FindSegment(row);
            // -1 leaves the window with no data: None.
            if (BlockIndex == -1)
            {
                Kind = ValueFlags.None;
                return;
            }

            SegmentInfo ibr = columnIndex[BlockIndex];

            // The found segment begins after row, so the window opens in a gap; whether any data
            // is reached depends on endRow.
            if (row < ibr.c)
            {
                if (endRow <= ibr.c)
                {
                    Kind = ValueFlags.None;
                    return;
                }
                Kind = ValueFlags.Mixed;
                return;
            }
            // The whole window lies inside this segment: one stored type, with Offset mapping row
            // to its slot.
            if (endRow <= ibr.e)
            {
                Kind = ibr.iml;
                Offset = row - ibr.c + ibr.b;
                return;
            }
            Kind = ValueFlags.Mixed;
        }

        /// <summary>
        /// Strategy when both row and endRow move with the canvas, so each canvas step shifts the
        /// whole window of endRow - row rows by one. Besides Kind, it computes how far back
        /// (RangeStart) and forward (RangeEnd, still inclusive) the canvas can move before the
        /// classification may change.
        /// </summary>
        private void GetColumnAndRangeForwardByRange(int canvasColumnIndex, int row, int endRow)
        {
            BlockIndex = columnIndex.FindSegment(row);
            // -1 is handled as the window lying beyond the last segment: Kind None, and the canvas
            // may move back until row reaches that segment's e. Example: last e=50, row 60, canvas
            // 100 give RangeStart 90. Moving forward keeps it beyond the data, so RangeEnd stays
            // unbounded.
            if (BlockIndex == -1)
            {
                Kind = ValueFlags.None;
                SegmentInfo lastDataRange = columnIndex[columnIndex.Count - 1];
                RangeStart = canvasColumnIndex - (row - lastDataRange.e);
                return;
            }

            SegmentInfo ibr = columnIndex[BlockIndex];

            // The window starts in the gap before the found segment.
            if (row < ibr.c)
            {
                // The whole window is in the gap: None. It may move forward until endRow meets c
                // and back until row meets the previous segment's e; with no previous segment
                // RangeStart stays 0. Example: previous e=5, segment c=20, row 8, endRow 12,
                // canvas 100 give RangeStart 97 and RangeEnd 108.
                if (endRow <= ibr.c)
                {
                    this.Kind = ValueFlags.None;
                    RangeEnd = canvasColumnIndex + ibr.c - endRow;
                    if (BlockIndex > 0)
                    {
                        SegmentInfo ibr2 = columnIndex[BlockIndex - 1];
                        RangeStart = canvasColumnIndex - (row - ibr2.e);
                    }
                }
                else
                {
                    // The window runs from the gap into data, so it is Mixed. The bounds are
                    // placed at the nearest canvas positions where the window could fit wholly
                    // inside one gap or one segment, which is where a non-Mixed answer could begin
                    // to apply.
                    this.Kind = ValueFlags.Mixed;
                    SegmentInfo ibr3 = ibr;
                    SegmentInfo ibr4 = ibr;
                    // num is the window height. The tests below compare a segment's d, and the
                    // distance from one segment's e to the next segment's c, against it.
                    int num = endRow - row;
                    RangeStart = -1;
                    RangeEnd = -1;
                    // The found segment can hold the window by itself, so forward movement is
                    // bounded by row reaching its c.
                    if (ibr4.d >= num)
                    {
                        RangeEnd = canvasColumnIndex + ibr4.c - row;
                    }
                    else
                    {
                        // Otherwise walk forward, pairing each segment with the one before it. The
                        // first gap or segment that can hold num rows bounds RangeEnd: at the
                        // previous segment's e for a gap, or at the later segment's c for a
                        // segment.
                        for (int j = BlockIndex + 1; j < columnIndex.Count; j++)
                        {
                            ibr3 = ibr4;
                            ibr4 = columnIndex[j];
                            if (ibr4.c - ibr3.e >= num)
                            {
                                RangeEnd = canvasColumnIndex + ibr3.e - row;
                                break;
                            }
                            if (ibr4.d >= num)
                            {
                                RangeEnd = canvasColumnIndex + ibr4.c - row;
                                break;
                            }
                        }
                        // Nothing ahead can hold the window, so the bound is where row passes the
                        // last segment's e and the window would lie beyond the data.
                        if (RangeEnd == -1)
                        {
                            RangeEnd = canvasColumnIndex + ibr4.e - row;
                        }
                    }
                    // The same search runs backwards from the found segment and bounds RangeStart
                    // by where endRow would come back to a gap's end or a segment's e. When
                    // nothing qualifies, the bound is endRow reaching the c of segment 0.
                    ibr3 = ibr;
                    for (int num2 = BlockIndex - 1; num2 >= 0; num2--)
                    {
                        ibr4 = ibr3;
                        ibr3 = columnIndex[num2];
                        if (ibr4.c - ibr3.e >= num)
                        {
                            RangeStart = canvasColumnIndex - (endRow - ibr4.c);
                            break;
                        }
                        if (ibr3.d >= num)
                        {
                            RangeStart = canvasColumnIndex - (endRow - ibr3.e);
                            break;
                        }
                    }
                    if (RangeStart == -1)
                    {
                        RangeStart = canvasColumnIndex - (endRow - ibr3.c);
                    }
                }
            }
            else
            {
                // The window starts inside the found segment.
                if (endRow <= ibr.e)
                {
                    // The window fits in the segment: one stored type. It may move back until row
                    // reaches c and forward until endRow reaches e. Example: c=10, e=20, b=0, row
                    // 12, endRow 15, canvas 100 give Offset 2, RangeStart 98 and RangeEnd 105,
                    // which Locate turns into 106; at canvas 105 the rows are 17 to 19, still
                    // inside.
                    this.Kind = ibr.iml;
                    Offset = row - ibr.c + ibr.b;
                    RangeStart = canvasColumnIndex - (row - ibr.c);
                    RangeEnd = canvasColumnIndex + ibr.e - endRow;
                    return;
                }
                // The window runs past the segment's e: Mixed, with the same forward search as
                // above starting from this segment.
                this.Kind = ValueFlags.Mixed;
                SegmentInfo ibr5 = ibr;
                SegmentInfo ibr6 = ibr;
                int num3 = endRow - row;
                RangeStart = -1;
                RangeEnd = -1;
                for (int k = BlockIndex + 1; k < columnIndex.Count; k++)
                {
                    ibr5 = ibr6;
                    ibr6 = columnIndex[k];
                    if (ibr6.c - ibr5.e >= num3)
                    {
                        RangeEnd = canvasColumnIndex + ibr5.e - row;
                        break;
                    }
                    if (ibr6.d >= num3)
                    {
                        RangeEnd = canvasColumnIndex + ibr6.c - row;
                        break;
                    }
                }
                if (RangeEnd == -1)
                {
                    RangeEnd = canvasColumnIndex + ibr6.e - row;
                }
                ibr5 = ibr;
                // If this segment can hold the window by itself, RangeStart is where endRow comes
                // back to its e; otherwise earlier gaps and segments are searched as in the gap
                // case.
                if (ibr5.d >= num3)
                {
                    RangeStart = canvasColumnIndex - (endRow - ibr5.e);
                    return;
                }
                for (int l = BlockIndex - 1; l >= 0; l--)
                {
                    ibr6 = ibr5;
                    ibr5 = columnIndex[l];
                    if (ibr6.c - ibr5.e >= num3)
                    {
                        RangeStart = canvasColumnIndex - (endRow - ibr6.c);
                        break;
                    }
                    if (ibr5.d >= num3)
                    {
                        RangeStart = canvasColumnIndex - (endRow - ibr5.e);
                        break;
                    }
                }
                if (RangeStart == -1)
                {
                    RangeStart = canvasColumnIndex - (endRow - ibr5.c);
                }
            }
        }

        /// <summary>
        /// Strategy when only row moves with the canvas and endRow is fixed. The segment found for
        /// endRow, and sometimes the one before it, decides the answer, and only the bound on the
        /// side where the answer would change is computed.
        /// </summary>
        private void GetColumnAndRangeBackwardByRange(int canvasColumnIndex, int row, int endRow)
        {
            BlockIndex = columnIndex.FindSegment(row);
            // The segment for endRow is looked up as well; the one for row stays in BlockIndex for
            // later Mixed reads.
            int num = columnIndex.FindSegment(endRow);

            // endRow is beyond every segment. If row is also at or past the last e the window is
            // None and can move back until row reaches that e; otherwise it is Mixed until row
            // passes that e.
            if (num == -1)
            {
                SegmentInfo ibr = columnIndex[columnIndex.Count - 1];
                if (row >= ibr.e)
                {
                    Kind = ValueFlags.None;
                    RangeStart = canvasColumnIndex - (row - ibr.e);
                }
                else
                {
                    Kind = ValueFlags.Mixed;
                    RangeEnd = canvasColumnIndex + ibr.e - row;
                }
                return;
            }

            SegmentInfo ibr2 = columnIndex[num];

            // endRow falls at or before the start of its segment, so the previous segment decides
            // between None and Mixed in the same way. With no previous segment nothing is set and
            // Locate's defaults (None, unbounded) stand.
            if (endRow <= ibr2.c)
            {
                if (num > 0)
                {
                    SegmentInfo ibr3 = columnIndex[num - 1];
                    if (row >= ibr3.e)
                    {
                        Kind = ValueFlags.None;
                        RangeStart = canvasColumnIndex - (row - ibr3.e);
                    }
                    else
                    {
                        Kind = ValueFlags.Mixed;
                        RangeEnd = canvasColumnIndex + ibr3.e - row;
                    }
                }
            }
            else
            {
                // endRow is inside the segment. If row is too, the window has that segment's type
                // and RangeStart stops where row would leave through c; otherwise it is Mixed
                // until row reaches c.
                if (row >= ibr2.c)
                {
                    Kind = ibr2.iml;
                    Offset = row - ibr2.c + ibr2.b;
                    RangeStart = canvasColumnIndex - (row - ibr2.c);
                }
                else
                {
                    Kind = ValueFlags.Mixed;
                    RangeEnd = canvasColumnIndex + ibr2.c - row;
                }
            }
        }

        /// <summary>
        /// Strategy when only endRow moves with the canvas and row is fixed. A None window can grow
        /// until endRow meets the segment's c, a single-type window until endRow meets e, and a
        /// Mixed window stays Mixed going forward but can shrink back until endRow returns to c or
        /// e.
        /// </summary>
        private void GetColumnAndRangeForwardByColumn(int canvasColumnIndex, int row, int endRow)
        {
            BlockIndex = columnIndex.FindSegment(row);
            if (BlockIndex == -1)
            {
                // No segment at or after row: None at every canvas position, so the span stays
                // unbounded.
                Kind = ValueFlags.None;
                return;
            }

            SegmentInfo ibr = columnIndex[BlockIndex];

            if (row < ibr.c)
            {
                if (endRow <= ibr.c)
                {
                    Kind = ValueFlags.None;
                    RangeEnd = canvasColumnIndex + ibr.c - endRow;
                    return;
                }
                Kind = ValueFlags.Mixed;
                RangeStart = canvasColumnIndex - (endRow - ibr.c);
                return;
            }
            if (endRow <= ibr.e)
            {
                Kind = ibr.iml;
                Offset = row - ibr.c + ibr.b;
                RangeEnd = canvasColumnIndex + ibr.e - endRow;
                return;
            }
            Kind = ValueFlags.Mixed;
            RangeStart = canvasColumnIndex - (endRow - ibr.e);
        }

        /// <summary>
        /// Reads relative index i, the row RawStart + i, as a number. Logicals give 1 or 0 and
        /// stored text is parsed by ConvertStringToNumberRange with format. An Error window stores
        /// its error only when errorValue is still None, so the first error seen is kept, and
        /// returns false; the formula and spill helpers return true with 0 for errors, so callers
        /// learn of errors through errorValue.
        /// </summary>
        public bool TryGetNumber(ref CalcError errorValue, int i, out double v, FormatContext format)
        {
            switch (Kind)
            {
                case ValueFlags.Number:
                    v = Data.NumberValues[Offset + i];
                    return true;

                case ValueFlags.Text:
                    return ConvertStringToNumberRange(ref errorValue, Data.TextIds[Offset + i], out v, format);

                case ValueFlags.Logical:
                    v = Data.LogicalValues[Offset + i] ? 1 : 0;
                    return true;

                case ValueFlags.Error:
                    if (errorValue == CalcError.None)
                        errorValue = Data.ErrorValues[Offset + i];
                    v = 0;
                    return false;

                case ValueFlags.Mixed:
                    // Mixed reads pass isTextError true, so text or logical formula and spill
                    // results inside a mixed column record CalcError.Value instead of being
                    // skipped.
                    return this.TryGetMixedNumber(ref errorValue, i, true, out v, format);

                case ValueFlags.Formula:
                    return this.TryGetFormulaNumber(ref errorValue, i, out v, format);

                case ValueFlags.SpillValue:
                    return this.TryGetSpillNumber(ref errorValue, i, out v, format);

                default:
                    {
                        v = 0;
                        return false;
                    }
            }
        }

        /// <summary>
        /// Moves relative index i to the next row that holds data and returns false when the range
        /// or the data runs out. None never yields, and a single-type window has data in every row,
        /// so only the RowCount bound applies there; in a Mixed window i is pushed over a gap to
        /// the next segment's c.
        /// </summary>
        public bool MoveNext(ref int i)
        {
            if (Kind == ValueFlags.None)
            {
                return false;
            }

            i++;
            if (i >= Context.RowCount)
            {
                return false;
            }

            if (Kind != ValueFlags.Mixed)
            {
                return true;
            }

            int rowIndex = Context.RawStart + i;
            int num = BlockIndex;
            SegmentInfo ibr = columnIndex[num];

            // Quick test against the segment Locate chose. BlockIndex is not advanced here, so
            // every row beyond that segment takes the FindSegment path. Example: RawStart 5 and
            // segment [10,20); i=14 becomes 15 (row 20), which is outside, and if FindSegment then
            // yields [30,40), i jumps to 25.
            if (rowIndex >= ibr.c && rowIndex < ibr.e)
            {
                return true;
            }

            num = columnIndex.FindSegment(rowIndex);

            // -1: no segment lies ahead, so nothing more can be read.
            if (num < 0)
            {
                return false;
            }

            ibr = columnIndex[num];
            if (rowIndex < ibr.c)
            {
                rowIndex = ibr.c;
            }
            // The jump to a later segment can pass the end of the range, hence the second RowCount
            // check.
            i = rowIndex - Context.RawStart;

            if (i >= Context.RowCount)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first relative index, counting from startIdx, whose value has the requested
        /// type, filling value, or -1. In a single-type window every row shares one type, so only
        /// startIdx is examined and endIdx plays no part; Mixed, Formula and SpillValue scan
        /// between startIdx and endIdx, backwards when startIdx is larger.
        /// </summary>
        public int FindValue(CellValueType2 type, int startIdx, int endIdx, out CalcValue value)
        {
            value = default(CalcValue);

            switch (Kind)
            {
                case ValueFlags.Number:
                    if (type == CellValueType2.Number)
                    {
                        value.Number = Data.NumberValues[Offset + startIdx];
                        return startIdx;
                    }
                    break;

                case ValueFlags.Text:
                    if (type == CellValueType2.Text)
                    {
                        ConvertNumberRangeToTextValue(ref value, Data.TextIds[Offset + startIdx]);
                        return startIdx;
                    }
                    break;

                case ValueFlags.Logical:
                    if (type == CellValueType2.Logical)
                    {
                        value.Logical = Data.LogicalValues[Offset + startIdx];
                        return startIdx;
                    }
                    break;

                case ValueFlags.Mixed:
                    {
                        return FindMixedValue(type, startIdx, endIdx, out value);
                    }

                case ValueFlags.Error:
                    if (type == CellValueType2.Error)
                    {
                        value.Error = Data.ErrorValues[Offset + startIdx];
                        return startIdx;
                    }
                    break;

                case ValueFlags.Formula:
                    return FindFormulaValue(type, startIdx, endIdx, out value);

                case ValueFlags.SpillValue:
                    return FindSpillValue(type, startIdx, endIdx, out value);
            }
            return -1;
        }

        /// <summary>
        /// Returns the absolute row of the first text matching the regex in rows first (inclusive)
        /// to end (exclusive), scanning from the end when forward is false, or -1. Only text can
        /// match, so Number, Logical, Error, UserDefined and None windows give -1 at once.
        /// </summary>
        public int FindRegex(Regex text, int first, int end, bool forward = true)
        {
            switch (Kind)
            {
                case ValueFlags.Text:
                    {
                        // Absolute rows become slots by subtracting RawStart and adding Offset,
                        // and a hit is mapped back the same way. Example: RawStart 10, Offset 3,
                        // first 12, end 15 give slots 5 to 7; backwards the loop visits 7, 6, 5,
                        // i.e. rows 14, 13, 12.
                        int begin = first - Context.RawStart + Offset;
                        int stop = end - Context.RawStart + Offset;
                        StringTable stringTable = sharedStrings;
                        for (int i = begin; i < stop; i++)
                        {
                            int index = forward ? i : stop + begin - 1 - i;
                            string value = stringTable.e(Data.TextIds[index]);
                            if (text.IsMatch(value))
                            {
                                return index - Offset + Context.RawStart;
                            }
                        }
                        break;
                    }
                case ValueFlags.Mixed:
                    return FindMixedRegex(text, first, end, forward);
                case ValueFlags.Formula:
                    // The formula search needs both the absolute start row and the slot range of
                    // the window.
                    return FindFormulaRegex(text, first, first - Context.RawStart + Offset, end - Context.RawStart + Offset, forward);
                case ValueFlags.SpillValue:
                    return FindSpillRegex(text, first, end, forward);
            }
            return -1;
        }

        /// <summary>
        /// Looks up value within absolute rows first up to end (exclusive) and returns an absolute
        /// row or -1. searchType 0 wants an exact match; 1 keeps the smallest value above the
        /// target and -1 the largest below it, used only when no exact match turns up. forward sets
        /// the scan direction, which decides which of equal candidates is kept.
        /// </summary>
        public int MatchPosition(CalcValue value, int first, int end, bool useCache, int searchType = 0, bool forward = true)
        {
            int result = -1;
            switch (Kind)
            {
                case ValueFlags.Number:
                    // An Empty target is only answered for other search types: 0, 1 and 2 give -1,
                    // and otherwise the row of the largest number is returned. Only a strictly
                    // larger number replaces the best, so ties keep the first row in scan order.
                    if (value.Kind == CellValueType2.Empty)
                    {
                        if (searchType == 0 || searchType == 1 || searchType == 2)
                        {
                            return -1;
                        }
                        int begin = first - Context.RawStart + Offset;
                        int stop = end - Context.RawStart + Offset;
                        double? best = null;
                        for (int i = begin; i < stop; i++)
                        {
                            int index = forward ? i : stop - 1 - (i - begin);
                            double number = Data.NumberValues[index];
                            if (best.HasValue && !(number > best.Value))
                            {
                                continue;
                            }
                            best = number;
                            result = index - Offset + Context.RawStart;
                        }
                    }
                    else if (value.Kind == CellValueType2.Number)
                    {
                        double target = value.Number;
                        int begin = first - Context.RawStart + Offset;
                        int stop = end - Context.RawStart + Offset;
                        double? best = null;
                        for (int i = begin; i < stop; i++)
                        {
                            int index = forward ? i : stop - 1 - (i - begin);
                            double number = Data.NumberValues[index];
                            if (number == target)
                            {
                                return index - Offset + Context.RawStart;
                            }
                            // searchType 1 keeps the smallest number above target, -1 the largest
                            // below. Example: values 3, 9 and 6 with target 5 give the row of 6
                            // for 1 and the row of 3 for -1.
                            if ((searchType == 1 && number > target && (!best.HasValue || number < best.Value))
                                || (searchType == -1 && number < target && (!best.HasValue || number > best.Value)))
                            {
                                best = number;
                                result = index - Offset + Context.RawStart;
                            }
                        }
                    }
                    break;
                case ValueFlags.Text:
                    // An Empty target over text keeps the largest string under a case-insensitive
                    // ordinal comparison, again only for searchType values other than 0, 1 and 2.
                    // A null or empty best counts as no candidate yet.
                    if (value.Kind == CellValueType2.Empty)
                    {
                        if (searchType == 0 || searchType == 1 || searchType == 2)
                        {
                            return -1;
                        }
                        int begin = first - Context.RawStart + Offset;
                        int stop = end - Context.RawStart + Offset;
                        StringTable stringTable = sharedStrings;
                        string best = null;
                        for (int i = begin; i < stop; i++)
                        {
                            int index = forward ? i : stop - 1 - (i - begin);
                            int id = Data.TextIds[index];
                            string text = stringTable.e(id);
                            if (string.IsNullOrEmpty(best) || string.Compare(text, best, StringComparison.OrdinalIgnoreCase) > 0)
                            {
                                best = text;
                                result = index - Offset + Context.RawStart;
                            }
                        }
                    }
                    else if (value.Kind == CellValueType2.Text)
                    {
                        int begin = first - Context.RawStart + Offset;
                        int stop = end - Context.RawStart + Offset;
                        // An exact, cache-enabled search may be answered from Data.FindCachedIndex
                        // without scanning; a null answer falls through to the scan.
                        if (searchType == 0 && useCache)
                        {
                            int? cached = Data.FindCachedIndex(value.Text, first, end);
                            if (cached.HasValue)
                            {
                                return cached.Value;
                            }
                        }
                        // Equality also needs the same length, as given by stringTable.GetLength
                        // for the cell and Length for the target. Strings of another length count
                        // only for approximate searches: longer ones as above the target for 1,
                        // shorter ones as below it for -1. compare < 0 means the target sorts
                        // before the cell text.
                        int textLength = value.Text.Length;
                        StringTable stringTable = sharedStrings;
                        string best = null;
                        for (int i = begin; i < stop; i++)
                        {
                            int index = forward ? i : stop - 1 - (i - begin);
                            int id = Data.TextIds[index];
                            int length = stringTable.GetLength(id);
                            string text = stringTable.e(id);
                            if (length == textLength)
                            {
                                int compare = string.Compare(value.Text, text, StringComparison.OrdinalIgnoreCase);
                                if (compare == 0)
                                {
                                    return index - Offset + Context.RawStart;
                                }
                                if ((searchType == 1 && compare < 0 && (string.IsNullOrEmpty(best) || string.Compare(text, best, StringComparison.OrdinalIgnoreCase) < 0))
                                    || (searchType == -1 && compare > 0 && (string.IsNullOrEmpty(best) || string.Compare(text, best, StringComparison.OrdinalIgnoreCase) > 0)))
                                {
                                    best = text;
                                    result = index - Offset + Context.RawStart;
                                }
                            }
                            else if ((searchType == 1 && length > textLength && (string.IsNullOrEmpty(best) || string.Compare(text, best, StringComparison.OrdinalIgnoreCase) < 0))
                                || (searchType == -1 && length < textLength && (string.IsNullOrEmpty(best) || string.Compare(text, best, StringComparison.OrdinalIgnoreCase) > 0)))
                            {
                                best = text;
                                result = index - Offset + Context.RawStart;
                            }
                        }
                    }
                    break;
                case ValueFlags.Logical:
                    // An Empty target over logicals returns the first TRUE in scan order. With
                    // none, it returns first, or end - 1 when scanning backwards, for any
                    // searchType other than 0, 1 and 2.
                    if (value.Kind == CellValueType2.Empty)
                    {
                        if (searchType == 0 || searchType == 1 || searchType == 2)
                        {
                            return -1;
                        }
                        int begin = first - Context.RawStart + Offset;
                        for (int stop = end - Context.RawStart + Offset, i = begin; i < stop; i++)
                        {
                            int index = forward ? i : stop - 1 - (i - begin);
                            if (Data.LogicalValues[index])
                            {
                                return index - Offset + Context.RawStart;
                            }
                        }
                        if (!forward)
                        {
                            return end - 1;
                        }
                        return first;
                    }
                    // An exact match returns at once. searchType 1 also takes a TRUE cell for a
                    // FALSE target, and -1 a FALSE cell for a TRUE target; the first such row is
                    // returned without looking further.
                    if (value.Kind == CellValueType2.Logical)
                    {
                        bool target = value.Logical;
                        int begin = first - Context.RawStart + Offset;
                        for (int stop = end - Context.RawStart + Offset, i = begin; i < stop; i++)
                        {
                            int index = forward ? i : stop - 1 - (i - begin);
                            bool flag = Data.LogicalValues[index];
                            if (flag == target)
                            {
                                return index - Offset + Context.RawStart;
                            }
                            if (searchType == 1 && flag && !target)
                            {
                                return index - Offset + Context.RawStart;
                            }
                            if (searchType == -1 && !flag && target)
                            {
                                return index - Offset + Context.RawStart;
                            }
                        }
                    }
                    break;
                case ValueFlags.Mixed:
                    // Mixed windows may use the cache for exact text; everything else is left to
                    // the segment walk in MatchMixedPosition, which UserDefined windows also use.
                    if (value.Kind == CellValueType2.Text && searchType == 0 && useCache)
                    {
                        int? cached = Data.FindCachedIndex(value.Text, first, end);
                        if (cached.HasValue)
                        {
                            return cached.Value;
                        }
                    }
                    return MatchMixedPosition(value, first, end, searchType, forward);
                case ValueFlags.UserDefined:
                    return MatchMixedPosition(value, first, end, searchType, forward);
                case ValueFlags.Formula:
                    return MatchFormulaPosition(value, first, first - Context.RawStart + Offset, end - Context.RawStart + Offset, searchType, forward);
                case ValueFlags.SpillValue:
                    return MatchSpillPosition(value, first, end, searchType, forward);
                // A None window holds no values, so an Empty target matches its first row, or end
                // - 1 when scanning backwards; any other target gives -1.
                case ValueFlags.None:
                    if (value.Kind == CellValueType2.Empty)
                    {
                        if (!forward)
                        {
                            return end - 1;
                        }
                        return first;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Puts a string-table id into value. With a non-negative id and
        /// Context.Reference.SheetIndex above 0, value.Text is set from sharedStrings.e(id);
        /// otherwise only TextIndex is stored. Text returned by GetValue, FindValue and the Next*
        /// readers is built here, except spilled text, which is returned as stored.
        /// </summary>
        private void ConvertNumberRangeToTextValue(ref CalcValue value, int id)
        {
            if (id >= 0 && Context.Reference.SheetIndex > 0)
            {
                value.Text = sharedStrings.e(id);
                return;
            }
            value.TextIndex = id;
        }

        /// <summary>
        /// Returns the value at relative index i, the row RawStart + i; a None window gives the
        /// default value. Single-type kinds index their array at Offset + i, Formula reads the
        /// result at that slot, and SpillValue and Mixed look the absolute row up themselves.
        /// </summary>
        public CalcValue GetValue(int i)
        {
            CalcValue value = default(CalcValue);
            switch (Kind)
            {
                case ValueFlags.Number:
                    value.Number = Data.NumberValues[Offset + i];
                    break;
                case ValueFlags.Text:
                    ConvertNumberRangeToTextValue(ref value, Data.TextIds[Offset + i]);
                    break;
                case ValueFlags.Logical:
                    value.Logical = Data.LogicalValues[Offset + i];
                    break;
                case ValueFlags.Error:
                    value.Error = Data.ErrorValues[Offset + i];
                    break;
                case ValueFlags.Formula:
                    value = this.ReadFormulaValue(i);
                    break;
                case ValueFlags.SpillValue:
                    value = this.ReadSpillValue(Context.RawStart + i);
                    break;
                case ValueFlags.Mixed:
                    value = this.GetMixedValue(i);
                    break;
                case ValueFlags.UserDefined:
                    value.UserIndex = Data.UserDefinedIds[Offset + i];
                    break;
            }
            // User-defined results with a non-negative index on a sheet whose SheetIndex is above
            // 0 also get the object from Context.Sheet.ae.da attached, so later comparisons can
            // use ObjectValue directly.
            if (value.RawKind == CellValueType2.UserDefined && value.UserIndex >= 0 && Context.Reference.SheetIndex > 0)
            {
                value.ObjectValue = Context.Sheet.ae.da.GetValue(value.UserIndex);
            }
            return value;
        }

        /// <summary>
        /// Looks for the earliest error in the range's rows from StartRow and stores it when it
        /// comes before the one already held in errorValue and errorRow, which are absolute rows.
        /// Returns true only when it stores an error; Number, Text, Logical and None windows always
        /// give false.
        /// </summary>
        public bool TryGetError(ref CalcError errorValue, ref int errorRow, bool ignoreUserDefined)
        {
            if (Kind == ValueFlags.Error)
            {
                // In an Error window every row is an error, so StartRow is the earliest one; it
                // replaces the stored error only when none is held or it comes first.
                if (errorValue == CalcError.None || Context.StartRow < errorRow)
                {
                    errorValue = Data.ErrorValues[Offset + Context.StartRow - Context.RawStart];
                    errorRow = Context.StartRow;
                    return true;
                }
            }
            else
            {
                if (Kind == ValueFlags.Formula)
                {
                    // The slot of StartRow is passed alongside it so HasErrorInRange can map every
                    // later row to its slot.
                    return this.HasErrorInRange(BlockIndex, Context.StartRow, Offset + Context.StartRow - Context.RawStart, Context.RowCount, ref errorValue, ref errorRow);
                }
                if (Kind == ValueFlags.SpillValue)
                {
                    return this.HasSpillError(Context.StartRow, Context.RowCount, ref errorValue, ref errorRow);
                }
                if (Kind == ValueFlags.Mixed)
                {
                    return this.HasMixedError(ref errorValue, ref errorRow);
                }
                // User-defined values count as CalcError.Value at StartRow unless
                // ignoreUserDefined is set; this overwrites any stored error without comparing
                // rows.
                if (Kind == ValueFlags.UserDefined && !ignoreUserDefined)
                {
                    errorValue = CalcError.Value;
                    errorRow = Context.StartRow;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prepares a sequential read of rows StartRow through EndRow for NextValue and NextNumber,
        /// converting them to slots. It must follow Locate, because it copies Kind and BlockIndex,
        /// and precede the Next* calls, which only consume this state.
        /// </summary>
        public void SaveState()
        {
            switch (Kind)
            {
                case ValueFlags.Number:
                case ValueFlags.Text:
                case ValueFlags.Logical:
                case ValueFlags.Error:
                case ValueFlags.Formula:
                case ValueFlags.UserDefined:
                case ValueFlags.SpillValue:
                    curColType = Kind;
                    cursorBlock = BlockIndex;
                    // Example: RawStart 5, Offset 100, StartRow 7 and EndRow 9 give cursorRow 102
                    // and rowLimit_end 105, three slots.
                    cursorRow = Context.StartRow - Context.RawStart + Offset;
                    rowLimit_end = Context.EndRow + 1 - Context.RawStart + Offset;
                    return;
                case ValueFlags.Mixed:
                    // A Mixed read starts in the segment at BlockIndex, clipped both to that
                    // segment and to the range. curColType takes the segment's type so the mixed
                    // readers know which array to read; later segments are entered by
                    // NextMixedValue and NextMixedNumber.
                    SegmentInfo dataRange = columnIndex[BlockIndex];
                    curColType = dataRange.iml;
                    cursorBlock = BlockIndex;
                    cursorRow = Math.Max(Context.StartRow, dataRange.c) - dataRange.c + dataRange.b;
                    rowLimit_end = Math.Min(Context.EndRow + 1, dataRange.e) - dataRange.c + dataRange.b;
                    return;
                // None and any other kind give an empty read.
                default:
                    curColType = Kind;
                    cursorBlock = BlockIndex;
                    cursorRow = 0;
                    rowLimit_end = 0;
                    return;
            }
        }

        /// <summary>
        /// Returns the next value of the read SaveState prepared and advances past it. Single
        /// stored kinds read their array directly, with text going through
        /// ConvertNumberRangeToTextValue; Formula, SpillValue and Mixed delegate to readers that
        /// skip rows without a usable value.
        /// </summary>
        public bool NextValue(out CalcValue value)
        {
            if (Kind == ValueFlags.Formula)
            {
                return this.NextFormulaValue(out value);
            }
            if (Kind == ValueFlags.SpillValue)
            {
                return this.NextSpillValue(out value);
            }
            if (Kind == ValueFlags.Mixed)
            {
                return this.NextMixedValue(out value);
            }
            if (cursorRow < rowLimit_end)
            {
                value = default(CalcValue);
                if (Kind == ValueFlags.Number)
                {
                    value.Number = Data.NumberValues[cursorRow];
                }
                else if (Kind == ValueFlags.Text)
                {
                    ConvertNumberRangeToTextValue(ref value, Data.TextIds[cursorRow]);
                }
                else if (Kind == ValueFlags.Logical)
                {
                    value.Logical = Data.LogicalValues[cursorRow];
                }
                else if (Kind == ValueFlags.Error)
                {
                    value.Error = Data.ErrorValues[cursorRow];
                }
                else if (Kind == ValueFlags.UserDefined)
                {
                    value.UserIndex = Data.UserDefinedIds[cursorRow];
                }
                cursorRow++;
                return true;
            }
            value = default(CalcValue);
            return false;
        }

        /// <summary>
        /// Numbers only: a Number window yields every slot, Formula, SpillValue and Mixed skip
        /// non-numeric rows, and Text, Logical, Error, UserDefined and None windows yield nothing.
        /// </summary>
        public bool NextNumber(out double v)
        {
            if (Kind == ValueFlags.Number)
            {
                if (cursorRow < rowLimit_end)
                {
                    v = Data.NumberValues[cursorRow];
                    cursorRow++;
                    return true;
                }
            }
            else
            {
                if (Kind == ValueFlags.Formula)
                {
                    return this.NextFormulaNumber(out v);
                }
                if (Kind == ValueFlags.SpillValue)
                {
                    return this.NextSpillNumber(out v);
                }
                if (Kind == ValueFlags.Mixed)
                {
                    return this.NextMixedNumber(out v);
                }
            }
            v = 0;
            return false;
        }

        /// <summary>
        /// Adds the numbers at the rows listed in positions to valSum and count and records the
        /// earliest error. Each span's iux is an absolute row; adding offset, which is Offset -
        /// RawStart, gives its slot.
        /// </summary>
        internal void AccumulateRanges(ref CalcError errorValue, ref int errorRow, CellRefSet positions, ref double valSum, ref int count)
        {
            int offset = Offset - Context.RawStart;
            var curDataType = Kind;
            switch (curDataType)
            {
                case ValueFlags.Number:
                    foreach (IndexSpan pr in positions)
                    {
                        // In a Number window the span's c is added to count and each row from iux
                        // up to iuy is summed.
                        count = count + pr.c;
                        for (int i = pr.iux; i < pr.iuy; i++)
                        {
                            valSum = valSum + Data.NumberValues[i + offset];
                        }
                    }
                    break;
                // An Error window is all errors, so only the first span's iux is looked at; it
                // replaces the stored error when none is held or it comes earlier.
                case ValueFlags.Error:
                    if (errorValue == CalcError.None || positions[0].iux < errorRow)
                    {
                        errorValue = Data.ErrorValues[positions[0].iux + offset];
                        errorRow = positions[0].iux;
                    }
                    break;
                case ValueFlags.Mixed:
                    // Mixed, Formula and SpillValue windows are handled span by span, each span
                    // passing its start row and its c as the row count.
                    foreach (IndexSpan position in positions)
                    {
                        AccumulateMixed(ref errorValue, ref errorRow, position.iux, position.c, ref valSum, ref count);
                    }
                    break;
                case ValueFlags.Formula:
                    foreach (IndexSpan position in positions)
                    {
                        AccumulateFormula(ref errorValue, ref errorRow, BlockIndex, position.iux, position.iux + offset, position.c, ref valSum, ref count);
                    }
                    break;
                case ValueFlags.SpillValue:
                    foreach (IndexSpan position in positions)
                    {
                        AccumulateSpill(ref errorValue, ref errorRow, BlockIndex, position.iux, position.iux + offset, position.c, ref valSum, ref count);
                    }
                    break;
                // A user-defined window is judged by the value at the first span's start only.
                // When SheetInfo.wy returns true for its id, CalcError.Value is recorded under the
                // same earliest-row rule.
                case ValueFlags.UserDefined:
                    {
                        int obj = Data.UserDefinedIds[positions[0].iux + offset];
                        if (((RangeReference)Context).SheetInfo.wy(obj))
                        {
                            if (errorValue == CalcError.None || positions[0].iux < errorRow)
                            {
                                errorValue = CalcError.Value;
                                errorRow = positions[0].iux;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Single-run form of AccumulateRanges over count rows from firstRow: sums numbers into
        /// valSum, adds to cnt and records errors. The Number, Formula and user-defined paths map
        /// firstRow to a slot as an absolute row through Offset + firstRow - RawStart.
        /// </summary>
        internal void AccumulateSpan(ref CalcError errorValue, ref int errorRow, int firstRow, int count, ref double valSum, ref int cnt)
        {
            var curDataType = Kind;
            switch (curDataType)
            {
                case ValueFlags.Number:
                    {
                        var offset = Offset + firstRow - Context.RawStart;
                        for (var r = 0; r < count; ++r)
                        {
                            valSum = valSum + Data.NumberValues[offset + r];
                        }
                        // Every row of a Number window is numeric, so all count rows are counted
                        // at once.
                        cnt += count;
                        break;
                    }
                case ValueFlags.Error:
                    if (errorValue == CalcError.None || Context.RawStart + firstRow < errorRow)
                    {
                        errorValue = Data.ErrorValues[Offset + firstRow - Context.RawStart];
                        errorRow = Context.RawStart + firstRow;
                    }
                    break;
                case ValueFlags.Mixed:
                    AccumulateMixed(ref errorValue, ref errorRow, firstRow, count, ref valSum, ref cnt);
                    break;
                case ValueFlags.Formula:
                    AccumulateFormula(ref errorValue, ref errorRow, BlockIndex, firstRow, Offset + firstRow - Context.RawStart, count, ref valSum, ref cnt);
                    break;
                case ValueFlags.SpillValue:
                    // The spill path reads values by row, so it gets no slot.
                    AccumulateSpill(ref errorValue, ref errorRow, BlockIndex, firstRow, 0, count, ref valSum, ref cnt);
                    break;
                case ValueFlags.UserDefined:
                    {
                        int obj = Data.UserDefinedIds[Offset + firstRow - Context.RawStart];
                        if (((RangeReference)Context).SheetInfo.wy(obj))
                        {
                            if (errorValue == CalcError.None || Context.RawStart + firstRow < errorRow)
                            {
                                errorValue = CalcError.Value;
                                errorRow = Context.RawStart + firstRow;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Sums and counts the numeric values among count rows from firstRow that satisfy
        /// operationType against compareValue. Only kinds that can hold numbers take part; Text,
        /// Logical, Error, UserDefined and None give 0 with cnt 0.
        /// </summary>
        internal double SumIf(int firstRow, int count, CompareOperator operationType, double compareValue, out int cnt)
        {
            switch (_dataType)
            {
                case ValueFlags.Number:
                    return SumIfNumbers(Offset + firstRow - Context.RawStart, count, operationType, compareValue, out cnt);
                case ValueFlags.Mixed:
                    return SumIfMixed(firstRow, count, operationType, compareValue, out cnt);
                case ValueFlags.Formula:
                    return SumIfFormulas(BlockIndex, firstRow, Offset + firstRow - Context.RawStart, count, operationType, compareValue, out cnt);
                case ValueFlags.SpillValue:
                    return SumIfSpill(BlockIndex, firstRow, Offset + firstRow - Context.RawStart, count, operationType, compareValue, out cnt);
                default:
                    cnt = 0;
                    return 0;
            }
        }

        /// <summary>
        /// Sums the values in slots index up to index + count - 1 that compare true, with one loop
        /// per operator so the switch runs once per call rather than once per value. Example: 1, 5
        /// and 7 with GreaterThan 4 give 12 and cnt 2. An unlisted operator gives 0 and cnt 0.
        /// </summary>
        internal double SumIfNumbers(int index, int count, CompareOperator operationType, double compareValue, out int cnt)
        {
            double data = 0;
            cnt = 0;
            switch (operationType)
            {
                case CompareOperator.EqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        double v = Data.NumberValues[index + i];
                        if (v == compareValue)
                        {
                            data = data + v;
                            cnt = cnt + 1;
                        }
                    }
                    break;
                case CompareOperator.NotEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        double v = Data.NumberValues[index + i];
                        if (v != compareValue)
                        {
                            data = data + v;
                            cnt = cnt + 1;
                        }
                    }
                    break;
                case CompareOperator.GreaterThan:
                    for (int i = 0; i < count; i++)
                    {
                        double v = Data.NumberValues[index + i];
                        if (v > compareValue)
                        {
                            data = data + v;
                            cnt = cnt + 1;
                        }
                    }
                    break;
                case CompareOperator.GreaterThanOrEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        double v = Data.NumberValues[index + i];
                        if (v >= compareValue)
                        {
                            data = data + v;
                            cnt = cnt + 1;
                        }
                    }
                    break;
                case CompareOperator.LessThan:
                    for (int i = 0; i < count; i++)
                    {
                        double v = Data.NumberValues[index + i];
                        if (v < compareValue)
                        {
                            data = data + v;
                            cnt = cnt + 1;
                        }
                    }
                    break;
                case CompareOperator.LessThanOrEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        double v = Data.NumberValues[index + i];
                        if (v <= compareValue)
                        {
                            data = data + v;
                            cnt = cnt + 1;
                        }
                    }
                    break;

            }

            return data;
        }

        /// <summary>
        /// Formula form of SumIfNumbers: startRow is the absolute row and firstRow the slot of the
        /// first cell, advancing together. Only numeric results accepted by
        /// CriteriaMatcher.MatchNumber are summed; text, logical, error and empty results are
        /// skipped.
        /// </summary>
        internal double SumIfFormulas(int blockIndex, int startRow, int firstRow, int count, CompareOperator operationType, double compareValue, out int cnt)
        {
            double data = 0;
            cnt = 0;

            for (int i = 0; i < count; i++)
            {
                int cr = firstRow + i;
                CellValue3 consts = Data.GetFormulaCell(startRow + i, cr, false, false, false);
                if (consts.ValueKind == CellValueType2.Number && CriteriaMatcher.MatchNumber(operationType, consts.numberValue, compareValue))
                {
                    data = data + consts.numberValue;
                    cnt = cnt + 1;
                }
            }

            return data;
        }

        /// <summary>
        /// Spill form of SumIfNumbers over absolute rows from startRow. Each tuple from
        /// Data.GetValueTuples is read as a starting row in Item1 and consecutive values in Item2;
        /// a null result means no values and gives 0.
        /// </summary>
        internal double SumIfSpill(int blockIndex, int startRow, int firstRow, int count, CompareOperator operationType, double compareValue, out int cnt)
        {
            double data = 0;
            cnt = 0;

            var segmenter = Data.GetValueTuples(startRow, count, false);
            if (segmenter == null)
            {
                return data;
            }

            foreach (var it in segmenter)
            {
                for (var i = 0; i < it.Item2.Length; ++i)
                {
                    var v = it.Item2[i];
                    if (v.Kind == CellValueType2.Number && CriteriaMatcher.MatchNumber(operationType, v.Number, compareValue))
                    {
                        data = data + v.Number;
                        cnt = cnt + 1;
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Reads count formula results from absolute row firstRow into an array, leaving
        /// non-numeric results at 0. It stops at the first error, recording errorRow as an index
        /// relative to firstRow, and stops before reading any index at or beyond an already
        /// recorded errorRow.
        /// </summary>
        public double[] ReadNumbers(int firstRow, int count, ref CalcError errorValue, ref int errorRow)
        {
            double[] d = new double[count];
            int index = Offset + firstRow - Context.RawStart;
            for (int i = 0; i < count; i++)
            {
                if (errorValue != CalcError.None && i >= errorRow)
                {
                    break;
                }
                CellValue3 consts = Data.GetFormulaCell(firstRow + i, index + i, false, false, false);
                if (consts.ValueKind == CellValueType2.Number)
                {
                    d[i] = consts.numberValue;
                }
                else if (consts.ValueKind == CellValueType2.Error)
                {
                    errorValue = (CalcError)(int)consts.numberValue;
                    errorRow = i;
                    break;
                }
            }
            return d;
        }

        /// <summary>
        /// Spill form of ReadNumbers: values land at row - firstRow and rows without a tuple stay
        /// 0. Here errorRow is compared and stored as an absolute row.
        /// </summary>
        public double[] ReadSpillNumbers(int firstRow, int count, ref CalcError errorValue, ref int errorRow)
        {
            double[] d = new double[count];

            var segmenter = Data.GetValueTuples(firstRow, count, false);
            if (segmenter == null)
            {
                return d;
            }

            foreach (var it in segmenter)
            {
                for (var i = 0; i < it.Item2.Length; ++i)
                {
                    var row = it.Item1 + i;

                    if (errorValue != CalcError.None && row >= errorRow)
                    {
                        break;
                    }

                    var consts = it.Item2[i];
                    if (consts.Kind == CellValueType2.Number)
                    {
                        d[row - firstRow] = consts.Number;
                    }
                    else if (consts.Kind == CellValueType2.Error)
                    {
                        errorValue = consts.Error;
                        errorRow = row;
                        break;
                    }
                }
            }

            return d;
        }

        /// <summary>
        /// Mixed form of SumIf. Example: firstRow 5 and count 20 give endRow 25; if the segment
        /// found is [8,12) Number with b=0, the start moves to 8 and slots 0 to 3 are tested; if
        /// the next is [15,30) Formula with b=4, rows 15 to 24 from slot 4 follow.
        /// </summary>
        internal double SumIfMixed(int firstRow, int count, CompareOperator operationType, double compareValue, out int cnt)
        {
            double v = 0;
            cnt = 0;
            int index = columnIndex.FindSegment(firstRow);
            if (index < 0)
            {
                return v;
            }

            SegmentInfo dataRange = columnIndex[index];
            int endRow = firstRow + count;
            // A start in a gap moves up to the segment's c.
            if (firstRow < dataRange.c)
            {
                firstRow = dataRange.c;
            }

            while (firstRow < endRow)
            {
                var type = dataRange.iml;
                // Only segments that can hold numbers are summed; text, logical, error and
                // user-defined segments are stepped over.
                if (type == ValueFlags.Number || type == ValueFlags.Formula || type == ValueFlags.SpillValue)
                {
                    int rowInCol = firstRow - dataRange.c + dataRange.b;
                    int rowEnd = Math.Min(dataRange.e, endRow);

                    if (type == ValueFlags.Number)
                    {
                        int c;
                        v += SumIfNumbers(rowInCol, rowEnd - firstRow, operationType, compareValue, out c);
                        cnt += c;
                    }
                    else if (type == ValueFlags.Formula)
                    {
                        int c;
                        v += SumIfFormulas(index, firstRow, rowInCol, rowEnd - firstRow, operationType, compareValue, out c);
                        cnt += c;
                    }
                    else if (type == ValueFlags.SpillValue)
                    {
                        int c;
                        v += SumIfSpill(index, firstRow, rowInCol, rowEnd - firstRow, operationType, compareValue, out c);
                        cnt += c;
                    }
                }
                // The next segment is entered at its own c; the loop ends when that lies at or
                // beyond endRow or the list runs out.
                index++;

                if (index >= columnIndex.Count)
                {
                    break;
                }
                dataRange = columnIndex[index];
                firstRow = dataRange.c;
            }

            return v;
        }

        /// <summary>
        /// Mixed form of ReadNumbers: fills the array, indexed relative to firstRow, from Number
        /// segments and numeric formula results, leaving gaps, text, logicals and spill segments at
        /// 0. It stops at the first error segment, error formula result, or user-defined value for
        /// which SheetInfo.wy is true, the last recorded as CalcError.Value.
        /// </summary>
        private double[] ReadMixedNumbers(int firstRow, int count, ref CalcError errorValue, ref int errorRow)
        {
            double[] d = new double[count];
            int index = columnIndex.FindSegment(firstRow);
            if (index < 0)
            {
                return d;
            }

            for (int i = index; i < columnIndex.Count; i++)
            {
                SegmentInfo p = columnIndex[i];
                // A segment starting at or after the window end, or at or past a recorded error,
                // ends the read.
                if (p.c >= firstRow + count)
                {
                    return d;
                }
                if (errorValue != CalcError.None && p.c - firstRow >= errorRow)
                {
                    return d;
                }

                if (p.iml == ValueFlags.Number)
                {
                    int rowBegin = Math.Max(firstRow, p.c);
                    for (int rowEnd = Math.Min(firstRow + count, p.e), r = rowBegin; r < rowEnd; r++)
                    {
                        d[r - firstRow] = Data.NumberValues[r - p.c + p.b];
                    }
                }
                else if (p.iml == ValueFlags.Error)
                {
                    int row = Math.Max(firstRow, p.c);
                    if (errorValue != CalcError.None && row >= errorRow)
                    {
                        break;
                    }
                    errorValue = Data.ErrorValues[row - p.c + p.b];
                    errorRow = row - p.c;
                    break;
                }
                else if (p.iml == ValueFlags.UserDefined)
                {
                    int row = Math.Max(firstRow, p.c);
                    int obj = Data.UserDefinedIds[row - p.c + p.b];
                    // User-defined values for which wy is false are skipped and the walk goes on
                    // to the next segment.
                    if (!((RangeReference)Context).SheetInfo.wy(obj))
                    {
                        continue;
                    }
                    if (errorValue != CalcError.None && row >= errorRow)
                    {
                        break;
                    }
                    errorValue = CalcError.Value;
                    errorRow = row - p.c;
                    break;
                }
                else if (p.iml == ValueFlags.Formula)
                {
                    int rowBegin = Math.Max(firstRow, p.c);
                    for (int rowEnd = Math.Min(firstRow + count, p.e), r = rowBegin; r < rowEnd; r++)
                    {
                        if (errorValue != CalcError.None && r - firstRow >= errorRow)
                        {
                            break;
                        }
                        int rowInCol = r - p.c + p.b;
                        CellValue3 consts = Data.GetFormulaCell(r, rowInCol, false, false, false);
                        if (consts.ValueKind == CellValueType2.Number)
                        {
                            d[r - firstRow] = consts.numberValue;
                        }
                        else if (consts.ValueKind == CellValueType2.Error)
                        {
                            errorValue = (CalcError)(int)consts.numberValue;
                            errorRow = r - firstRow;
                            break;
                        }
                    }
                }
            }
            return d;
        }

        /// <summary>
        /// Counts, among count rows from absolute row firstRow, those whose value type is in kinds.
        /// A single-type window counts all rows or none, except text, which can be split by
        /// emptiness; formula, spill and mixed windows count cell by cell.
        /// </summary>
        internal int CountByKind(int firstRow, int count, CriteriaTypes kinds)
        {
            switch (_dataType)
            {
                case ValueFlags.Number:
                    if ((kinds & CriteriaTypes.Number) == CriteriaTypes.Number)
                    {
                        return count;
                    }
                    break;
                case ValueFlags.Text:
                    if ((kinds & CriteriaTypes.Text) == CriteriaTypes.Text)
                    {
                        return count;
                    }
                    // When kinds holds some but not all of the CriteriaTypes.Text bits, the
                    // EmptyText bit decides whether strings for which IsEmptyAt is true or those
                    // for which it is false are counted.
                    if ((kinds & CriteriaTypes.Text) != 0)
                    {
                        bool emptyText = (kinds & CriteriaTypes.EmptyText) == CriteriaTypes.EmptyText;
                        int result = 0;
                        int[] ids = Data.TextIds;
                        StringTable stringTable = sharedStrings;
                        int index = Offset + firstRow - Context.RawStart;
                        for (int i = 0; i < count; i++)
                        {
                            if (stringTable.IsEmptyAt(ids[index + i]) == emptyText)
                            {
                                result++;
                            }
                        }
                        return result;
                    }
                    break;
                case ValueFlags.Logical:
                    if ((kinds & CriteriaTypes.Logical) == CriteriaTypes.Logical)
                    {
                        return count;
                    }
                    break;
                case ValueFlags.Mixed:
                    return this.CountMixedKinds(firstRow, count, kinds);
                case ValueFlags.Error:
                    if ((kinds & CriteriaTypes.Error) == CriteriaTypes.Error)
                    {
                        return count;
                    }
                    break;
                case ValueFlags.Formula:
                    return this.CountFormulaKinds(firstRow, Offset + firstRow - Context.RawStart, count, kinds);
                case ValueFlags.SpillValue:
                    return this.CountSpillKinds(firstRow, count, kinds);
                case ValueFlags.None:
                    if ((kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
                    {
                        return count;
                    }
                    break;
                case ValueFlags.UserDefined:
                    if ((kinds & CriteriaTypes.UserDefined) == CriteriaTypes.UserDefined)
                    {
                        return count;
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Counts rows that satisfy operationType against criteria. A single-type window counts
        /// nothing when the criterion has the wrong type: numbers need a double, logicals a bool,
        /// errors a CalcError, user objects a value IsReference accepts; text windows take string,
        /// Regex and numeric criteria.
        /// </summary>
        internal int CountMatching(int firstRow, int count, CompareOperator operationType, object criteria, FormatContext format, ref CalcError errorValue)
        {
            switch (_dataType)
            {
                case ValueFlags.Number:
                    if (criteria is double)
                    {
                        return this.CountNumbers(Offset + firstRow - Context.RawStart, count, operationType, (double)criteria);
                    }
                    break;
                case ValueFlags.Text:
                    return this.CountTexts(Offset + firstRow - Context.RawStart, count, operationType, criteria, format);
                case ValueFlags.Logical:
                    if (criteria is bool)
                    {
                        return this.CountLogicals(Offset + firstRow - Context.RawStart, count, operationType, (bool)criteria);
                    }
                    break;
                case ValueFlags.Mixed:
                    return this.CountMixedMatching(firstRow, count, operationType, criteria, format);
                case ValueFlags.Error:
                    if (criteria is CalcError)
                    {
                        return this.CountErrors(Offset + firstRow - Context.RawStart, count, operationType, (CalcError)criteria);
                    }
                    break;
                case ValueFlags.Formula:
                    return this.CountFormulaMatching(firstRow, Offset + firstRow - Context.RawStart, count, operationType, criteria, format);
                case ValueFlags.SpillValue:
                    return this.CountSpillMatching(firstRow, count, operationType, criteria, format);
                case ValueFlags.UserDefined:
                    if (IsReference(criteria))
                    {
                        return this.CountUserDefined(Offset + firstRow - Context.RawStart, count, operationType, criteria);
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Builds a CellRefSet by first calling f over the whole window and then passing data rows
        /// to ClearRange: every non-spill segment that touches the window, in full and not clipped
        /// to it, and inside spill segments only the rows whose spilled value is not Empty.
        /// </summary>
        public CellRefSet CollectNonEmpty(int first, int count)
        {
            var ret = new CellRefSet();
            int index = columnIndex.FindSegment(first);
            ret.f(first, count, true);
            if (index < 0)
            {
                return ret;
            }

            SpanList c = columnIndex;
            for (int i = index; i < c.Count; i++)
            {
                SegmentInfo p = c[i];
                int r = p.c;
                int cnt = p.d;
                // Both tests are strict, so a segment starting exactly at first + count, or ending
                // exactly at first, is still visited.
                if (r > first + count)
                {
                    break;
                }
                if (r + cnt < first)
                {
                    continue;
                }
                if (p.iml != ValueFlags.SpillValue)
                {
                    ret.ClearRange(r, cnt);
                    continue;
                }
                int rowBegin = Math.Max(r, first);
                int rowEnd = Math.Min(r + cnt, first + count);
                var it = Data.GetValueTuples(rowBegin, rowEnd - rowBegin, false);
                if (it == null)
                {
                    continue;
                }
                foreach (var itr in it)
                {
                    for (int j = 0; j < itr.Item2.Length; j++)
                    {
                        int row = itr.Item1 + j;
                        if (itr.Item2[j].Kind != CellValueType2.Empty)
                        {
                            ret.ClearRange(row, 1);
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns a set holding, through pd.f, the rows from rowIndex up to rowIndex + count whose
        /// value is an empty string: stored text, spilled text and text formula results are
        /// checked, and other segment types add nothing.
        /// </summary>
        private CellRefSet CollectEmptyText(int rowIndex, int count)
        {
            CellRefSet pd = new CellRefSet();

            int index = columnIndex.FindSegment(rowIndex);
            if (index < 0)
            {
                return pd;
            }

            SpanList c = columnIndex;
            for (int i = index; i < c.Count; i++)
            {
                SegmentInfo p = c[i];
                int r = p.c;
                int cnt = p.d;

                if (r >= rowIndex + count)
                {
                    break;
                }
                else if (r + cnt < rowIndex)
                {
                    continue;
                }
                else if (p.iml == ValueFlags.Text)
                {
                    // The loop starts at the segment's first row and only rows from rowIndex on
                    // are kept, so a segment that begins before the window is handled as well.
                    for (int j = 0; j < cnt && r + j < rowIndex + count; j++)
                    {
                        int id = Data.TextIds[p.b + j];
                        if (r + j >= rowIndex && sharedStrings.IsEmptyAt(id))
                        {
                            pd.f(r + j, 1, true);
                        }
                    }
                }
                else if (p.iml == ValueFlags.SpillValue)
                {
                    var enumerator = Data.GetValueTuples(r, cnt, true);
                    if (enumerator == null)
                    {
                        continue;
                    }
                    foreach (var it in enumerator)
                    {
                        var arr = it.Item2;
                        for (var j = 0; j < arr.Length; ++j)
                        {
                            if (it.Item1 + j >= rowIndex + count)
                            {
                                break;
                            }
                            if (it.Item1 + j >= rowIndex)
                            {
                                CalcValue constData = arr[j];
                                if (constData.Kind == CellValueType2.Text)
                                {
                                    // Spilled text may carry either a string or a table index; a
                                    // TextIndex of -1 is treated as having no index.
                                    if ((constData.Text != null && string.IsNullOrEmpty(constData.Text))
                                        || (constData.TextIndex != -1 && sharedStrings.IsEmptyAt(constData.TextIndex)))
                                    {
                                        pd.f(it.Item1 + j, 1, true);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (p.iml == ValueFlags.Formula)
                {
                    // Formula rows start at the later of the segment's c and rowIndex, so no row
                    // before the window is read.
                    for (int j = Math.Max(0, rowIndex - r); j < cnt && r + j < rowIndex + count; j++)
                    {
                        CellValue3 constData = Data.GetFormulaCell(r + j, p.b + j, true, false, false);
                        if (constData.ValueKind == CellValueType2.Text && sharedStrings.IsEmptyAt(constData.GetText()))
                        {
                            pd.f(r + j, 1, true);
                        }
                    }
                }
            }

            return pd;
        }

        /// <summary>
        /// Handles only null and empty-string criteria with EqualsTo or NotEqualsTo; any other
        /// operator leaves result untouched. For EqualsTo the set from CollectNonEmpty goes to
        /// result.r; for NotEqualsTo, result.f covers the window and that set goes to result.aa. An
        /// empty string adds the rows from CollectEmptyText in the same way.
        /// </summary>
        private void AddEmptyMatches(CellRefSet result, int firstRow, int count, CompareOperator operationType, object criteria)
        {
            if (criteria == null)
            {
                if (operationType == CompareOperator.EqualsTo)
                {
                    result.r(CollectNonEmpty(firstRow, count));
                    return;
                }
                if (operationType == CompareOperator.NotEqualsTo)
                {
                    result.f(firstRow, count, true);
                    result.aa(CollectNonEmpty(firstRow, count));
                    return;
                }
            }
            else if (criteria is string && string.IsNullOrEmpty((string)criteria))
            {
                if (operationType == CompareOperator.EqualsTo)
                {
                    result.r(CollectNonEmpty(firstRow, count));
                    result.r(this.CollectEmptyText(firstRow, count));
                    return;
                }
                if (operationType == CompareOperator.NotEqualsTo)
                {
                    result.f(firstRow, count, true);
                    result.aa(CollectNonEmpty(firstRow, count));
                    result.aa(this.CollectEmptyText(firstRow, count));
                }
            }
        }

        /// <summary>
        /// Returns a CellRefSet with the rows from positions whose value satisfies operationType
        /// against criteria. With bounds and EqualsTo, number and string criteria first ask
        /// Data.FindNumberRanges or FindStringRanges, and a non-null answer is returned unchanged;
        /// otherwise each span is scanned by the routine for the window's kind.
        /// </summary>
        internal CellRefSet FilterRanges(CellRefSet positions, (int, int)? bounds, CompareOperator operationType, object criteria, FormatContext format)
        {
            CellRefSet result;
            int offset;
            if (bounds.HasValue && operationType == CompareOperator.EqualsTo)
            {
                if (criteria is double)
                {
                    double number = (double)criteria;
                    CellRefSet found = Data.FindNumberRanges(number, positions, bounds.Value.Item1, bounds.Value.Item2);
                    if (found != null)
                    {
                        return found;
                    }
                }
                else
                {
                    string text = criteria as string;
                    if (text != null)
                    {
                        CellRefSet found = Data.FindStringRanges(text, positions, bounds.Value.Item1, bounds.Value.Item2);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
            }
            result = new CellRefSet();
            // null and "" are answered by AddEmptyMatches for every kind, from the segment list
            // rather than the typed arrays.
            if (criteria == null || "".Equals(criteria))
            {
                foreach (IndexSpan span in positions)
                {
                    this.AddEmptyMatches(result, span.iux, span.c, operationType, criteria);
                }
                return result;
            }
            // span.iux is an absolute row; adding this offset gives its slot in single-type and
            // formula windows, while mixed and spill windows work from the row.
            offset = Offset - Context.RawStart;
            switch (_dataType)
            {
                case ValueFlags.Number:
                    if (criteria is double)
                    {
                        foreach (IndexSpan span in positions)
                        {
                            this.FilterNumbers(result, span.iux, span.iux + offset, span.c, operationType, (double)criteria);
                        }
                    }
                    break;
                case ValueFlags.Text:
                    foreach (IndexSpan span in positions)
                    {
                        FilterTexts(result, span.iux, span.iux + offset, span.c, operationType, criteria, format);
                    }
                    break;
                case ValueFlags.Logical:
                    if (criteria is bool)
                    {
                        foreach (IndexSpan span in positions)
                        {
                            this.FilterLogicals(result, span.iux, span.iux + offset, span.c, operationType, (bool)criteria);
                        }
                    }
                    break;
                case ValueFlags.Mixed:
                    foreach (IndexSpan span in positions)
                    {
                        this.FilterMixed(result, span.iux, span.c, operationType, criteria, format);
                    }
                    break;
                case ValueFlags.Error:
                    if (criteria is CalcError)
                    {
                        foreach (IndexSpan span in positions)
                        {
                            this.FilterErrors(result, span.iux, span.iux + offset, span.c, operationType, (CalcError)criteria);
                        }
                    }
                    break;
                case ValueFlags.Formula:
                    foreach (IndexSpan span in positions)
                    {
                        this.FilterFormulas(result, BlockIndex, span.iux, span.iux + offset, span.c, operationType, criteria, format);
                    }
                    break;
                case ValueFlags.SpillValue:
                    foreach (IndexSpan span in positions)
                    {
                        this.FilterSpill(result, BlockIndex, span.iux, span.iux + offset, span.c, operationType, criteria, format);
                    }
                    break;
                case ValueFlags.UserDefined:
                    if (IsReference(criteria))
                    {
                        foreach (IndexSpan span in positions)
                        {
                            this.FilterUserDefined(result, span.iux, span.iux + offset, span.c, operationType, criteria);
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Reads count values from absolute row firstRow as doubles. A Number window copies the
        /// block with Array.Copy; an Error window records its first error at relative index 0 when
        /// none is held or the held one is later, and returns zeros; Text, Logical, UserDefined and
        /// None windows give zeros.
        /// </summary>
        internal double[] ReadValues(int firstRow, int count, ref CalcError errorValue, ref int errorRow)
        {
            switch (Kind)
            {
                case ValueFlags.Number:
                    {
                        double[] d = new double[count];
                        int index = Offset + firstRow - Context.RawStart;
                        Array.Copy(Data.NumberValues, index, d, 0, count);
                        return d;
                    }
                case ValueFlags.Error:
                    if (errorValue == CalcError.None || errorRow > 0)
                    {
                        errorValue = Data.ErrorValues[Offset + firstRow - Context.RawStart];
                        errorRow = 0;
                    }
                    break;
                case ValueFlags.Mixed:
                    return ReadMixedNumbers(firstRow, count, ref errorValue, ref errorRow);
                case ValueFlags.Formula:
                    return ReadNumbers(firstRow, count, ref errorValue, ref errorRow);
                case ValueFlags.SpillValue:
                    return ReadSpillNumbers(firstRow, count, ref errorValue, ref errorRow);
            }
            return new double[count];
        }

        /// <summary>
        /// One loop per operator; the result of ValueComparer2.f is tested against zero in the way
        /// the operator needs, and each matching row is passed to result.f. An unlisted operator
        /// selects nothing.
        /// </summary>
        private void FilterNumbers(CellRefSet result, int firstRow, int index, int count, CompareOperator operationType, double compareValue)
        {
            double[] values = Data.NumberValues;
            switch (operationType)
            {
                case CompareOperator.EqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) == 0)
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    return;
                case CompareOperator.NotEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) != 0)
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    return;
                case CompareOperator.GreaterThan:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) > 0)
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    return;
                case CompareOperator.GreaterThanOrEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) >= 0)
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    return;
                case CompareOperator.LessThan:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) < 0)
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    return;
                case CompareOperator.LessThanOrEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) <= 0)
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Counting twin of FilterNumbers, with the same comparisons through ValueComparer2.f and
        /// the same one-loop-per-operator layout.
        /// </summary>
        private int CountNumbers(int index, int count, CompareOperator operationType, double compareValue)
        {
            int result = 0;
            double[] values = Data.NumberValues;
            switch (operationType)
            {
                case CompareOperator.EqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) == 0)
                        {
                            result++;
                        }
                    }
                    break;
                case CompareOperator.NotEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) != 0)
                        {
                            result++;
                        }
                    }
                    break;
                case CompareOperator.GreaterThan:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) > 0)
                        {
                            result++;
                        }
                    }
                    break;
                case CompareOperator.GreaterThanOrEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) >= 0)
                        {
                            result++;
                        }
                    }
                    break;
                case CompareOperator.LessThan:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) < 0)
                        {
                            result++;
                        }
                    }
                    break;
                case CompareOperator.LessThanOrEqualsTo:
                    for (int i = 0; i < count; i++)
                    {
                        if (ValueComparer2.f(values[index + i], compareValue) <= 0)
                        {
                            result++;
                        }
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Text ids repeat, so the outcome for each id is kept in a local dictionary and each
        /// distinct string is tested once per call. EqualsTo and NotEqualsTo use wildcard matching
        /// with format; the other operators use CriteriaMatcher.MatchText. Regex criteria are
        /// memoised the same way.
        /// </summary>
        private void FilterTexts(CellRefSet result, int firstRow, int index, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            int[] ids = Data.TextIds;
            StringTable stringTable = sharedStrings;
            if (criteria is string)
            {
                string criteriaText = criteria as string;
                Dictionary<int, bool> matches = new Dictionary<int, bool>();
                for (int i = 0; i < count; i++)
                {
                    int id = ids[index + i];
                    bool matched = false;
                    if (!matches.TryGetValue(id, out matched))
                    {
                        string text = stringTable.e(id);
                        if (operationType == CompareOperator.EqualsTo || operationType == CompareOperator.NotEqualsTo)
                        {
                            if (CriteriaMatcher.MatchWildcard(text, operationType, criteria, format))
                            {
                                matched = true;
                            }
                        }
                        else if (CriteriaMatcher.MatchText(operationType, text, criteriaText))
                        {
                            matched = true;
                        }
                        matches.Add(id, matched);
                    }
                    if (matched)
                    {
                        result.f(firstRow + i, 1, true);
                    }
                }
                return;
            }
            if (criteria is Regex)
            {
                Regex regex = criteria as Regex;
                Dictionary<int, bool> matches = new Dictionary<int, bool>();
                for (int i = 0; i < count; i++)
                {
                    int id = ids[index + i];
                    bool matched = false;
                    if (!matches.TryGetValue(id, out matched))
                    {
                        string text = stringTable.e(id);
                        if (regex.IsMatch(text))
                        {
                            matched = true;
                        }
                        matches.Add(id, matched);
                    }
                    if (matched)
                    {
                        result.f(firstRow + i, 1, true);
                    }
                }
                return;
            }
            // A numeric criterion with EqualsTo compares text parsed as a number. Parsed values
            // are kept per id in a dictionary from cache.GetOrAdd under a fixed key; when that
            // returns null, a new dictionary is created and given to cache.AreEqual with the same
            // key. Other criterion types and operators select nothing.
            if (criteria is double && operationType == CompareOperator.EqualsTo)
            {
                string key = "{67201EF9-6B45-4EF0-BE83-109643E74235}";
                Dictionary<int, double> numbers = cache.GetOrAdd<Dictionary<int, double>>(key, null);
                if (numbers == null)
                {
                    numbers = new Dictionary<int, double>();
                    cache.AreEqual(key, numbers);
                }
                double compareValue = (double)criteria;
                for (int i = 0; i < count; i++)
                {
                    int id = ids[index + i];
                    double number;
                    if (!numbers.TryGetValue(id, out number))
                    {
                        if (!ValueConverter.TryParseNumber(stringTable.e(id), out number, format))
                        {
                            // NaN marks text that did not parse, so it is stored and not parsed
                            // again, and such rows are excluded by the IsNaN test.
                            number = double.NaN;
                        }
                        numbers.Add(id, number);
                    }
                    if (!double.IsNaN(number) && ValueComparer2.f(number, compareValue) == 0)
                    {
                        result.f(firstRow + i, 1, true);
                    }
                }
            }
        }

        /// <summary>
        /// Counting twin of FilterTexts without the per-id memo; numeric EqualsTo criteria go
        /// through CriteriaMatcher.MatchTextAsNumber, and other criterion types count nothing.
        /// </summary>
        private int CountTexts(int index, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            int result = 0;
            int[] ids = Data.TextIds;
            StringTable stringTable = sharedStrings;
            if (criteria is string)
            {
                string criteriaText = criteria as string;
                for (int i = 0; i < count; i++)
                {
                    string text = stringTable.e(ids[index + i]);
                    if (operationType == CompareOperator.EqualsTo || operationType == CompareOperator.NotEqualsTo)
                    {
                        if (CriteriaMatcher.MatchWildcard(text, operationType, criteria, format))
                        {
                            result++;
                        }
                    }
                    else if (CriteriaMatcher.MatchText(operationType, text, criteriaText))
                    {
                        result++;
                    }
                }
            }
            else if (criteria is Regex)
            {
                Regex regex = criteria as Regex;
                for (int i = 0; i < count; i++)
                {
                    string text = stringTable.e(ids[index + i]);
                    if (regex.IsMatch(text))
                    {
                        result++;
                    }
                }
            }
            else if (criteria is double && operationType == CompareOperator.EqualsTo)
            {
                double compareValue = (double)criteria;
                for (int i = 0; i < count; i++)
                {
                    string text = stringTable.e(ids[index + i]);
                    if (CriteriaMatcher.MatchTextAsNumber(operationType, text, compareValue, format))
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Passes each row whose logical value CriteriaMatcher.MatchLogical accepts to result.f.
        /// </summary>
        private void FilterLogicals(CellRefSet result, int firstRow, int index, int count, CompareOperator operationType, bool criteria)
        {
            BitArray values = Data.LogicalValues;
            for (int i = 0; i < count; i++)
            {
                if (CriteriaMatcher.MatchLogical(operationType, values[index + i], criteria))
                {
                    result.f(firstRow + i, 1, true);
                }
            }
        }

        /// <summary>
        /// Counting twin of FilterLogicals over slots index to index + count - 1.
        /// </summary>
        private int CountLogicals(int index, int count, CompareOperator operationType, bool criteria)
        {
            int result = 0;
            BitArray values = Data.LogicalValues;
            for (int i = 0; i < count; i++)
            {
                if (CriteriaMatcher.MatchLogical(operationType, values[index + i], criteria))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Passes each row whose error value CriteriaMatcher.MatchError accepts to result.f.
        /// </summary>
        private void FilterErrors(CellRefSet result, int firstRow, int index, int count, CompareOperator operationType, CalcError criteria)
        {
            CalcError[] values = Data.ErrorValues;
            for (int i = 0; i < count; i++)
            {
                if (CriteriaMatcher.MatchError(operationType, values[index + i], criteria))
                {
                    result.f(firstRow + i, 1, true);
                }
            }
        }

        /// <summary>
        /// Counting twin of FilterErrors over slots index to index + count - 1.
        /// </summary>
        private int CountErrors(int index, int count, CompareOperator operationType, CalcError criteria)
        {
            int result = 0;
            CalcError[] values = Data.ErrorValues;
            for (int i = 0; i < count; i++)
            {
                if (CriteriaMatcher.MatchError(operationType, values[index + i], criteria))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Tests each formula result from GetFormulaCell against the criterion by the result's
        /// kind. numberValue carries the payload for every kind: the number, a string-table id for
        /// text, zero or non-zero for logicals, the error code, or the user-object index. A
        /// criterion of another type never matches, and empty results never match.
        /// </summary>
        private void FilterFormulas(CellRefSet result, int blockIndex, int firstRow, int index, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            StringTable stringTable = sharedStrings;
            for (int i = 0; i < count; i++)
            {
                CellValue3 consts = Data.GetFormulaCell(firstRow + i, index + i, false, false, false);
                if (consts.ValueKind == CellValueType2.Number)
                {
                    if (criteria is double && CriteriaMatcher.MatchNumber(operationType, consts.numberValue, (double)criteria))
                    {
                        result.f(firstRow + i, 1, true);
                    }
                }
                else if (consts.ValueKind == CellValueType2.Text)
                {
                    if (criteria is string)
                    {
                        string text = stringTable.e((int)consts.numberValue);
                        if (operationType == CompareOperator.EqualsTo || operationType == CompareOperator.NotEqualsTo)
                        {
                            if (CriteriaMatcher.MatchWildcard(text, operationType, criteria, format))
                            {
                                result.f(firstRow + i, 1, true);
                            }
                        }
                        else if (CriteriaMatcher.MatchText(operationType, text, (string)criteria))
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    else if (criteria is Regex)
                    {
                        string text = stringTable.e((int)consts.numberValue);
                        if (((Regex)criteria).IsMatch(text))
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    else if (criteria is double && operationType == CompareOperator.EqualsTo)
                    {
                        if (CriteriaMatcher.MatchTextAsNumber(operationType, stringTable.e((int)consts.numberValue), (double)criteria, format))
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                }
                else if (consts.ValueKind == CellValueType2.Logical)
                {
                    if (criteria is bool && CriteriaMatcher.MatchLogical(operationType, consts.numberValue != 0, (bool)criteria))
                    {
                        result.f(firstRow + i, 1, true);
                    }
                }
                else if (consts.ValueKind == CellValueType2.Error)
                {
                    if (criteria is CalcError && CriteriaMatcher.MatchError(operationType, (CalcError)(int)consts.numberValue, (CalcError)criteria))
                    {
                        result.f(firstRow + i, 1, true);
                    }
                }
                else if (consts.ValueKind == CellValueType2.UserDefined && IsReference(criteria))
                {
                    // User objects are fetched with fromSheet true and compared through
                    // ValuesEqual; only EqualsTo and NotEqualsTo can select them.
                    bool equal = ValuesEqual(this.GetUserObject((int)consts.numberValue, true), criteria);
                    if ((operationType == CompareOperator.EqualsTo && equal) || (operationType == CompareOperator.NotEqualsTo && !equal))
                    {
                        result.f(firstRow + i, 1, true);
                    }
                }
            }
        }

        /// <summary>
        /// Spill form of FilterFormulas. firstRow is replaced by each tuple's Item1, so the rows
        /// passed to result.f come from the tuples. Text is resolved with GetText against
        /// Context.Sheet.ae; errors and user objects are recognised by RawKind, the other types by
        /// Kind.
        /// </summary>
        private void FilterSpill(CellRefSet result, int blockIndex, int firstRow, int index, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            var segments = Data.GetValueTuples(firstRow, count, false);
            if (segments == null)
            {
                return;
            }
            foreach (var segment in segments)
            {
                firstRow = segment.Item1;
                for (int i = 0; i < segment.Item2.Length; i++)
                {
                    CalcValue data = segment.Item2[i];
                    if (data.Kind == CellValueType2.Number)
                    {
                        if (criteria is double && CriteriaMatcher.MatchNumber(operationType, data.Number, (double)criteria))
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    else if (data.Kind == CellValueType2.Text)
                    {
                        if (criteria is string)
                        {
                            string text = data.GetText(Context.Sheet.ae);
                            if (operationType == CompareOperator.EqualsTo || operationType == CompareOperator.NotEqualsTo)
                            {
                                if (CriteriaMatcher.MatchWildcard(text, operationType, criteria, format))
                                {
                                    result.f(firstRow + i, 1, true);
                                }
                            }
                            else if (CriteriaMatcher.MatchText(operationType, text, (string)criteria))
                            {
                                result.f(firstRow + i, 1, true);
                            }
                        }
                        else if (criteria is Regex)
                        {
                            string text = data.GetText(Context.Sheet.ae);
                            if (((Regex)criteria).IsMatch(text))
                            {
                                result.f(firstRow + i, 1, true);
                            }
                        }
                        else if (criteria is double && operationType == CompareOperator.EqualsTo)
                        {
                            string text = data.GetText(Context.Sheet.ae);
                            if (CriteriaMatcher.MatchTextAsNumber(operationType, text, (double)criteria, format))
                            {
                                result.f(firstRow + i, 1, true);
                            }
                        }
                    }
                    else if (data.Kind == CellValueType2.Logical)
                    {
                        if (criteria is bool && CriteriaMatcher.MatchLogical(operationType, data.Logical, (bool)criteria))
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    else if (data.RawKind == CellValueType2.Error)
                    {
                        if (criteria is CalcError && CriteriaMatcher.MatchError(operationType, data.Error, (CalcError)criteria))
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                    else if (data.RawKind == CellValueType2.UserDefined && IsReference(criteria))
                    {
                        // Spilled user values are resolved through ResolveUserObject, which can
                        // use an object already attached to the value.
                        bool equal = ValuesEqual(this.ResolveUserObject(data), criteria);
                        if ((operationType == CompareOperator.EqualsTo && equal) || (operationType == CompareOperator.NotEqualsTo && !equal))
                        {
                            result.f(firstRow + i, 1, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cell-by-cell form of CountByKind for formula results, counting empty results when kinds
        /// includes Empty; text can again be split by emptiness through the EmptyText bit.
        /// </summary>
        private int CountFormulaKinds(int firstRow, int index, int count, CriteriaTypes kinds)
        {
            int result = 0;
            StringTable stringTable = sharedStrings;
            for (int i = 0; i < count; i++)
            {
                CellValue3 consts = Data.GetFormulaCell(firstRow + i, index + i, false, false, false);
                CellValueType2 type = consts.ValueKind;
                if (type == CellValueType2.Number)
                {
                    if ((kinds & CriteriaTypes.Number) == CriteriaTypes.Number)
                    {
                        result++;
                    }
                }
                else if (type == CellValueType2.Text)
                {
                    if ((kinds & CriteriaTypes.Text) == CriteriaTypes.Text)
                    {
                        result++;
                    }
                    else if ((kinds & CriteriaTypes.Text) != 0)
                    {
                        bool emptyText = (kinds & CriteriaTypes.EmptyText) == CriteriaTypes.EmptyText;
                        int id = consts.GetText();
                        if (stringTable.IsEmptyAt(id) == emptyText)
                        {
                            result++;
                        }
                    }
                }
                else if (type == CellValueType2.UserDefined)
                {
                    if ((kinds & CriteriaTypes.UserDefined) == CriteriaTypes.UserDefined)
                    {
                        result++;
                    }
                }
                else if (type == CellValueType2.Logical)
                {
                    if ((kinds & CriteriaTypes.Logical) == CriteriaTypes.Logical)
                    {
                        result++;
                    }
                }
                else if (type == CellValueType2.Error)
                {
                    if ((kinds & CriteriaTypes.Error) == CriteriaTypes.Error)
                    {
                        result++;
                    }
                }
                else if (type == CellValueType2.Empty && (kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Counting twin of FilterFormulas, with the same payload reading from numberValue and the
        /// same rule that a criterion of another type never matches.
        /// </summary>
        private int CountFormulaMatching(int firstRow, int index, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            int result = 0;
            StringTable stringTable = sharedStrings;
            for (int i = 0; i < count; i++)
            {
                CellValue3 consts = Data.GetFormulaCell(firstRow + i, index + i, false, false, false);
                if (consts.ValueKind == CellValueType2.Number)
                {
                    if (criteria is double && CriteriaMatcher.MatchNumber(operationType, consts.numberValue, (double)criteria))
                    {
                        result++;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Text)
                {
                    if (criteria is string)
                    {
                        string text = stringTable.e((int)consts.numberValue);
                        if (operationType == CompareOperator.EqualsTo || operationType == CompareOperator.NotEqualsTo)
                        {
                            if (CriteriaMatcher.MatchWildcard(text, operationType, criteria, format))
                            {
                                result++;
                            }
                        }
                        else if (CriteriaMatcher.MatchText(operationType, text, (string)criteria))
                        {
                            result++;
                        }
                    }
                    else if (criteria is Regex)
                    {
                        string text = stringTable.e((int)consts.numberValue);
                        if (((Regex)criteria).IsMatch(text))
                        {
                            result++;
                        }
                    }
                    else if (criteria is double && operationType == CompareOperator.EqualsTo)
                    {
                        string text = stringTable.e((int)consts.numberValue);
                        if (CriteriaMatcher.MatchTextAsNumber(operationType, text, (double)criteria, format))
                        {
                            result++;
                        }
                    }
                }
                else if (consts.ValueKind == CellValueType2.Logical)
                {
                    if (criteria is bool && CriteriaMatcher.MatchLogical(operationType, consts.numberValue != 0, (bool)criteria))
                    {
                        result++;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Error)
                {
                    if (criteria is CalcError && CriteriaMatcher.MatchError(operationType, (CalcError)(int)consts.numberValue, (CalcError)criteria))
                    {
                        result++;
                    }
                }
                else if (consts.ValueKind == CellValueType2.UserDefined && IsReference(criteria))
                {
                    bool equal = ValuesEqual(this.GetUserObject((int)consts.numberValue, true), criteria);
                    if ((operationType == CompareOperator.EqualsTo && equal) || (operationType == CompareOperator.NotEqualsTo && !equal))
                    {
                        result++;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Cell-by-cell form of CountByKind for spilled values. When GetValueTuples returns null
        /// the whole window is empty, so it gives count if Empty is requested and 0 otherwise.
        /// </summary>
        private int CountSpillKinds(int firstRow, int count, CriteriaTypes kinds)
        {
            int result = 0;
            var segments = Data.GetValueTuples(firstRow, count, false);
            if (segments == null)
            {
                if ((kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
                {
                    return count;
                }
                return 0;
            }
            foreach (var segment in segments)
            {
                for (int i = 0; i < segment.Item2.Length; i++)
                {
                    CalcValue data = segment.Item2[i];
                    CellValueType2 type = data.Kind;
                    if (type == CellValueType2.Number)
                    {
                        if ((kinds & CriteriaTypes.Number) == CriteriaTypes.Number)
                        {
                            result++;
                        }
                    }
                    else if (type == CellValueType2.Text)
                    {
                        if ((kinds & CriteriaTypes.Text) == CriteriaTypes.Text)
                        {
                            result++;
                        }
                        else if ((kinds & CriteriaTypes.Text) != 0)
                        {
                            bool emptyText = (kinds & CriteriaTypes.EmptyText) == CriteriaTypes.EmptyText;
                            // Spilled text is resolved and compared with string.Empty to decide
                            // emptiness.
                            if ((data.GetText(Context.Sheet.ae) == string.Empty) == emptyText)
                            {
                                result++;
                            }
                        }
                    }
                    else if (type == CellValueType2.UserDefined)
                    {
                        if ((kinds & CriteriaTypes.UserDefined) == CriteriaTypes.UserDefined)
                        {
                            result++;
                        }
                    }
                    else if (type == CellValueType2.Logical)
                    {
                        if ((kinds & CriteriaTypes.Logical) == CriteriaTypes.Logical)
                        {
                            result++;
                        }
                    }
                    else if (type == CellValueType2.Error)
                    {
                        if ((kinds & CriteriaTypes.Error) == CriteriaTypes.Error)
                        {
                            result++;
                        }
                    }
                    else if (type == CellValueType2.Empty && (kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
                    {
                        result++;
                    }
                }
            }
            // Rows no tuple covers also count as Empty. Example: firstRow 10 and count 10 with
            // tuples at 12 (three values) and 17 (one value) add 2, 2 and 2 more; the sum is right
            // only when tuples arrive in ascending, non-overlapping order.
            if ((kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
            {
                int next = firstRow;
                foreach (var segment in segments)
                {
                    result += segment.Item1 - next;
                    next = segment.Item1 + segment.Item2.Length;
                }
                result += firstRow + count - next;
            }
            return result;
        }

        /// <summary>
        /// Counting twin of FilterSpill; no tuples means nothing matches.
        /// </summary>
        private int CountSpillMatching(int firstRow, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            int result = 0;
            var segments = Data.GetValueTuples(firstRow, count, false);
            if (segments == null)
            {
                return 0;
            }
            foreach (var segment in segments)
            {
                for (int i = 0; i < segment.Item2.Length; i++)
                {
                    CalcValue data = segment.Item2[i];
                    if (data.Kind == CellValueType2.Number)
                    {
                        if (criteria is double && CriteriaMatcher.MatchNumber(operationType, data.Number, (double)criteria))
                        {
                            result++;
                        }
                    }
                    else if (data.Kind == CellValueType2.Text)
                    {
                        if (criteria is string)
                        {
                            string text = data.GetText(Context.Sheet.ae);
                            if (operationType == CompareOperator.EqualsTo || operationType == CompareOperator.NotEqualsTo)
                            {
                                if (CriteriaMatcher.MatchWildcard(text, operationType, criteria, format))
                                {
                                    result++;
                                }
                            }
                            else if (CriteriaMatcher.MatchText(operationType, text, (string)criteria))
                            {
                                result++;
                            }
                        }
                        else if (criteria is Regex)
                        {
                            string text = data.GetText(Context.Sheet.ae);
                            if (((Regex)criteria).IsMatch(text))
                            {
                                result++;
                            }
                        }
                        else if (criteria is double && operationType == CompareOperator.EqualsTo)
                        {
                            string text = data.GetText(Context.Sheet.ae);
                            if (CriteriaMatcher.MatchTextAsNumber(operationType, text, (double)criteria, format))
                            {
                                result++;
                            }
                        }
                    }
                    else if (data.Kind == CellValueType2.Logical)
                    {
                        if (criteria is bool && CriteriaMatcher.MatchLogical(operationType, data.Logical, (bool)criteria))
                        {
                            result++;
                        }
                    }
                    else if (data.RawKind == CellValueType2.Error)
                    {
                        if (criteria is CalcError && CriteriaMatcher.MatchError(operationType, data.Error, (CalcError)criteria))
                        {
                            result++;
                        }
                    }
                    else if (data.RawKind == CellValueType2.UserDefined && IsReference(criteria))
                    {
                        bool equal = ValuesEqual(this.ResolveUserObject(data), criteria);
                        if ((operationType == CompareOperator.EqualsTo && equal) || (operationType == CompareOperator.NotEqualsTo && !equal))
                        {
                            result++;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Walks the segments that overlap firstRow up to firstRow + count, clips each to the
        /// window, and hands it to the filter that fits both its type and the criterion's type.
        /// Formula and spill segments are always scanned, since their results can be of any type.
        /// Text segments are scanned for numeric criteria too, where FilterTexts compares parsed
        /// text for EqualsTo.
        /// </summary>
        private void FilterMixed(CellRefSet result, int firstRow, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            int index = columnIndex.FindSegment(firstRow);
            if (index < 0)
            {
                return;
            }
            SegmentInfo dataRange = columnIndex[index];
            int endRow = firstRow + count;
            if (firstRow < dataRange.c)
            {
                firstRow = dataRange.c;
            }
            while (firstRow < endRow)
            {
                // rowInCol is the slot of the clipped start. Example: c=30, b=7 and firstRow 32
                // give 9.
                int rowInCol = firstRow - dataRange.c + dataRange.b;
                int rowEnd = Math.Min(dataRange.e, endRow);
                if (criteria is double)
                {
                    if (dataRange.iml == ValueFlags.Number)
                    {
                        this.FilterNumbers(result, firstRow, rowInCol, rowEnd - firstRow, operationType, (double)criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Text)
                    {
                        FilterTexts(result, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        this.FilterFormulas(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        this.FilterSpill(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (criteria is string || criteria is Regex)
                {
                    if (dataRange.iml == ValueFlags.Text)
                    {
                        FilterTexts(result, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        this.FilterFormulas(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        this.FilterSpill(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (criteria is bool)
                {
                    if (dataRange.iml == ValueFlags.Logical)
                    {
                        this.FilterLogicals(result, firstRow, rowInCol, rowEnd - firstRow, operationType, (bool)criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        this.FilterFormulas(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        this.FilterSpill(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (criteria is CalcError)
                {
                    if (dataRange.iml == ValueFlags.Error)
                    {
                        this.FilterErrors(result, firstRow, rowInCol, rowEnd - firstRow, operationType, (CalcError)criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        this.FilterFormulas(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        this.FilterSpill(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (IsReference(criteria))
                {
                    if (dataRange.iml == ValueFlags.UserDefined)
                    {
                        this.FilterUserDefined(result, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        this.FilterFormulas(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        this.FilterSpill(result, index, firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                // Later segments are entered at their c; the loop ends at the window end or after
                // the last segment.
                index++;
                if (index >= columnIndex.Count)
                {
                    break;
                }
                dataRange = columnIndex[index];
                firstRow = dataRange.c;
            }
        }

        /// <summary>
        /// Mixed form of CountByKind. Unlike the other mixed walks it also counts rows outside
        /// every segment as Empty: before the first overlapping segment, between segments, and
        /// after the last one up to the window end.
        /// </summary>
        private int CountMixedKinds(int firstRow, int count, CriteriaTypes kinds)
        {
            int result = 0;
            int index = columnIndex.FindSegment(firstRow);
            // -1 is treated as the window lying beyond the data, so every row counts as empty.
            if (index < 0)
            {
                if ((kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
                {
                    return count;
                }
                return 0;
            }
            SegmentInfo dataRange = columnIndex[index];
            int endRow = firstRow + count;
            if (firstRow < dataRange.c)
            {
                // Rows before the segment's c are a gap and count as empty.
                if ((kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
                {
                    result += dataRange.c - firstRow;
                }
                firstRow = dataRange.c;
            }
            while (firstRow < endRow)
            {
                int length = Math.Min(dataRange.e, endRow) - firstRow;
                if (dataRange.iml == ValueFlags.Number)
                {
                    if ((kinds & CriteriaTypes.Number) == CriteriaTypes.Number)
                    {
                        result += length;
                    }
                }
                else if (dataRange.iml == ValueFlags.Text)
                {
                    if ((kinds & CriteriaTypes.Text) == CriteriaTypes.Text)
                    {
                        result += length;
                    }
                    else if ((kinds & CriteriaTypes.Text) != 0)
                    {
                        bool emptyText = (kinds & CriteriaTypes.EmptyText) == CriteriaTypes.EmptyText;
                        int[] ids = Data.TextIds;
                        StringTable stringTable = sharedStrings;
                        for (int i = 0; i < length; i++)
                        {
                            int id = ids[firstRow + i - dataRange.c + dataRange.b];
                            if (stringTable.IsEmptyAt(id) == emptyText)
                            {
                                result++;
                            }
                        }
                    }
                }
                else if (dataRange.iml == ValueFlags.Logical)
                {
                    if ((kinds & CriteriaTypes.Logical) == CriteriaTypes.Logical)
                    {
                        result += length;
                    }
                }
                else if (dataRange.iml == ValueFlags.Error)
                {
                    if ((kinds & CriteriaTypes.Error) == CriteriaTypes.Error)
                    {
                        result += length;
                    }
                }
                else if (dataRange.iml == ValueFlags.UserDefined)
                {
                    if ((kinds & CriteriaTypes.UserDefined) == CriteriaTypes.UserDefined)
                    {
                        result += length;
                    }
                }
                else if (dataRange.iml == ValueFlags.Formula)
                {
                    result += this.CountFormulaKinds(firstRow, firstRow - dataRange.c + dataRange.b, length, kinds);
                }
                else if (dataRange.iml == ValueFlags.SpillValue)
                {
                    result += this.CountSpillKinds(firstRow, length, kinds);
                }
                // Example: firstRow 0, count 10, segments [2,4) Number and [6,8) Logical, kinds
                // Number|Empty: 2 leading empty rows, 2 numbers, 2 rows between the segments,
                // nothing for the logicals and 2 trailing rows give 8.
                index++;
                bool last = false;
                if (index >= columnIndex.Count)
                {
                    last = true;
                }
                else
                {
                    dataRange = columnIndex[index];
                    if (dataRange.c >= endRow)
                    {
                        last = true;
                    }
                }
                if (last)
                {
                    // After the last segment in range, the rows from its end to endRow are empty.
                    if ((kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty && endRow > firstRow + length)
                    {
                        result += endRow - (firstRow + length);
                    }
                    break;
                }
                if ((kinds & CriteriaTypes.Empty) == CriteriaTypes.Empty)
                {
                    // The gap up to the next segment's c counts as empty before that segment is
                    // entered.
                    result += dataRange.c - (firstRow + length);
                }
                firstRow = dataRange.c;
            }
            return result;
        }

        /// <summary>
        /// Counting twin of FilterMixed, routing each clipped segment by the criterion's type; rows
        /// outside segments are not counted.
        /// </summary>
        private int CountMixedMatching(int firstRow, int count, CompareOperator operationType, object criteria, FormatContext format)
        {
            int result = 0;
            int index = columnIndex.FindSegment(firstRow);
            if (index < 0)
            {
                return 0;
            }
            SegmentInfo dataRange = columnIndex[index];
            int endRow = firstRow + count;
            if (firstRow < dataRange.c)
            {
                firstRow = dataRange.c;
            }
            while (firstRow < endRow)
            {
                int rowInCol = firstRow - dataRange.c + dataRange.b;
                int rowEnd = Math.Min(dataRange.e, endRow);
                if (criteria is double)
                {
                    if (dataRange.iml == ValueFlags.Number)
                    {
                        result += this.CountNumbers(rowInCol, rowEnd - firstRow, operationType, (double)criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Text)
                    {
                        result += this.CountTexts(rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        result += this.CountFormulaMatching(firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        result += this.CountSpillMatching(firstRow, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (criteria is string || criteria is Regex)
                {
                    if (dataRange.iml == ValueFlags.Text)
                    {
                        result += this.CountTexts(rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        result += this.CountFormulaMatching(firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        result += this.CountSpillMatching(firstRow, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (criteria is bool)
                {
                    if (dataRange.iml == ValueFlags.Logical)
                    {
                        result += this.CountLogicals(rowInCol, rowEnd - firstRow, operationType, (bool)criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        result += this.CountFormulaMatching(firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        result += this.CountSpillMatching(firstRow, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (criteria is CalcError)
                {
                    if (dataRange.iml == ValueFlags.Error)
                    {
                        result += this.CountErrors(rowInCol, rowEnd - firstRow, operationType, (CalcError)criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        result += this.CountFormulaMatching(firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        result += this.CountSpillMatching(firstRow, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                else if (IsReference(criteria))
                {
                    if (dataRange.iml == ValueFlags.UserDefined)
                    {
                        result += this.CountUserDefined(rowInCol, rowEnd - firstRow, operationType, criteria);
                    }
                    else if (dataRange.iml == ValueFlags.Formula)
                    {
                        result += this.CountFormulaMatching(firstRow, rowInCol, rowEnd - firstRow, operationType, criteria, format);
                    }
                    else if (dataRange.iml == ValueFlags.SpillValue)
                    {
                        result += this.CountSpillMatching(firstRow, rowEnd - firstRow, operationType, criteria, format);
                    }
                }
                index++;
                if (index >= columnIndex.Count)
                {
                    break;
                }
                dataRange = columnIndex[index];
                firstRow = dataRange.c;
            }
            return result;
        }

        /// <summary>
        /// Only EqualsTo and NotEqualsTo select user objects. Objects are taken with fromSheet
        /// false, so an id whose value IsReference rejects compares as null.
        /// </summary>
        private void FilterUserDefined(CellRefSet result, int firstRow, int index, int count, CompareOperator operationType, object criteria)
        {
            int[] ids = Data.UserDefinedIds;
            for (int i = 0; i < count; i++)
            {
                int id = ids[index + i];
                bool equal = ValuesEqual(this.GetUserObject(id, false), criteria);
                if ((operationType == CompareOperator.EqualsTo && equal) || (operationType == CompareOperator.NotEqualsTo && !equal))
                {
                    result.f(firstRow + i, 1, true);
                }
            }
        }

        /// <summary>
        /// Counting twin of FilterUserDefined.
        /// </summary>
        private int CountUserDefined(int index, int count, CompareOperator operationType, object criteria)
        {
            int result = 0;
            int[] ids = Data.UserDefinedIds;
            for (int i = 0; i < count; i++)
            {
                int id = ids[index + i];
                bool equal = ValuesEqual(this.GetUserObject(id, false), criteria);
                if ((operationType == CompareOperator.EqualsTo && equal) || (operationType == CompareOperator.NotEqualsTo && !equal))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Shared test for values treated as user-object criteria; delegates to
        /// FontMetrics.IsReferenceValue.
        /// </summary>
        private static bool IsReference(object value)
        {
            return FontMetrics.IsReferenceValue(value);
        }

        /// <summary>
        /// Looks up user object id through Context.Sheet.ah.fe when fromSheet is true and through
        /// Context.Sheet.ae.da.GetValue otherwise. Negative ids, and values IsReference rejects,
        /// give null.
        /// </summary>
        private object GetUserObject(int id, bool fromSheet = false)
        {
            if (id < 0)
            {
                return null;
            }
            object value = fromSheet ? Context.Sheet.ah.fe(id) : Context.Sheet.ae.da.GetValue(id);
            if (!IsReference(value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Tries an object already attached to the value, then the da store, then the sheet's ah
        /// store; null when none yields a value IsReference accepts.
        /// </summary>
        private object ResolveUserObject(CalcValue value)
        {
            if (IsReference(value.ObjectValue))
            {
                return value.ObjectValue;
            }
            object result = this.GetUserObject(value.UserIndex, false);
            if (result != null)
            {
                return result;
            }
            return this.GetUserObject(value.UserIndex, true);
        }

        /// <summary>
        /// Delegates to FontMetrics.AreValuesEqual; both sides may be null.
        /// </summary>
        private static bool ValuesEqual(object left, object right)
        {
            return FontMetrics.AreValuesEqual(left, right);
        }

        /// <summary>
        /// Resolves both values before comparing, so an attached object and an index that leads to
        /// the same object can be compared.
        /// </summary>
        private bool UserValuesEqual(CalcValue left, CalcValue right)
        {
            return ValuesEqual(this.ResolveUserObject(left), this.ResolveUserObject(right));
        }

        /// <summary>
        /// Maximum over count rows from relative index row0; NaN means nothing counted. Text counts
        /// as 0 and logicals as 0 or 1 only when isTextError is set, and are skipped otherwise. An
        /// Error window stores its first error when none is held and returns NaN.
        /// </summary>
        internal double Max(ref CalcError errorValue, int row0, int count, bool isTextError)
        {
            ValueFlags type = Kind;
            switch (type)
            {
                case ValueFlags.Number:
                    {
                        // Starts at double.MinValue, so count 0 returns that value rather than
                        // NaN.
                        double max = double.MinValue;
                        int index = Offset + row0;
                        for (int i = 0; i < count; i++)
                        {
                            double data = Data.NumberValues[index + i];
                            if (max < data)
                                max = data;
                        }
                        return max;
                    }
                case ValueFlags.Text:
                    if (isTextError)
                        return 0;
                    break;
                case ValueFlags.Logical:
                    if (isTextError)
                    {
                        // Any TRUE gives 1 at once; all FALSE gives 0.
                        double boolMax = 0;
                        int boolFirst = Offset + row0;
                        for (int i = 0; i < count; i++)
                        {
                            if (Data.LogicalValues[boolFirst + i])
                            {
                                boolMax = 1;
                                break;
                            }
                        }
                        return boolMax;
                    }
                    break;
                case ValueFlags.Error:
                    if (errorValue == CalcError.None)
                        errorValue = Data.ErrorValues[Offset + row0];
                    return double.NaN;
                case ValueFlags.Mixed:
                    return this.MaxMixed(ref errorValue, row0, count, isTextError);
                case ValueFlags.Formula:
                    return MaxFormula(ref errorValue, BlockIndex, Context.RawStart + row0, Offset + row0, count, isTextError);
                case ValueFlags.SpillValue:
                    return MaxSpill(ref errorValue, Context.RawStart + row0, count, isTextError);
                // A user-defined window is judged by its first value: SheetInfo.wy true sets
                // CalcError.Value, overwriting any stored error, and NaN is returned either way.
                case ValueFlags.UserDefined:
                    {
                        int obj = Data.UserDefinedIds[Offset + row0];
                        if (((RangeReference)Context).SheetInfo.wy(obj))
                        {
                            errorValue = CalcError.Value;
                        }
                        break;
                    }
            }

            return double.NaN;
        }

        /// <summary>
        /// Minimum counterpart of Max with the same handling of text, logicals, errors and user
        /// objects; NaN means nothing counted.
        /// </summary>
        internal double Min(ref CalcError errorValue, int row0, int count, bool isTextError)
        {
            ValueFlags type = Kind;
            switch (type)
            {
                case ValueFlags.Number:
                    {
                        // Starts at double.MaxValue, so count 0 returns that value rather than
                        // NaN.
                        double min = double.MaxValue;
                        int index = Offset + row0;
                        for (int i = 0; i < count; i++)
                        {
                            double data = Data.NumberValues[index + i];
                            if (min > data)
                                min = data;
                        }
                        return min;
                    }
                case ValueFlags.Text:
                    if (isTextError)
                        return 0;
                    break;
                case ValueFlags.Logical:
                    if (isTextError)
                    {
                        // Any FALSE gives 0 at once; all TRUE gives 1.
                        double boolMin = 1;
                        int boolFirst = Offset + row0;
                        for (int i = 0; i < count; i++)
                        {
                            if (!Data.LogicalValues[boolFirst + i])
                            {
                                boolMin = 0;
                                break;
                            }
                        }
                        return boolMin;
                    }
                    break;
                case ValueFlags.Error:
                    if (errorValue == CalcError.None)
                        errorValue = Data.ErrorValues[Offset + row0];
                    return double.NaN;
                case ValueFlags.Mixed:
                    return this.MinMixed(ref errorValue, row0, count, isTextError);
                case ValueFlags.Formula:
                    return MinFormula(ref errorValue, BlockIndex, Context.RawStart + row0, Offset + row0, count, isTextError);
                case ValueFlags.SpillValue:
                    return MinSpill(ref errorValue, Context.RawStart + row0, count, isTextError);
                case ValueFlags.UserDefined:
                    {
                        int obj = Data.UserDefinedIds[Offset + row0];
                        if (((RangeReference)Context).SheetInfo.wy(obj))
                        {
                            errorValue = CalcError.Value;
                        }
                        break;
                    }
            }

            return double.NaN;
        }

        /// <summary>
        /// Scans relative indices from startIdx to endIdx inclusive, stepping down when startIdx is
        /// larger, and returns the first whose formula result has the requested type. Text goes
        /// through ConvertNumberRangeToTextValue; user-defined and empty results are never
        /// returned.
        /// </summary>
        private int FindFormulaValue(CellValueType2 type, int startIdx, int endIdx, out CalcValue value)
        {
            value = default(CalcValue);
            int step = startIdx <= endIdx ? 1 : -1;
            for (int r = startIdx; step > 0 ? r <= endIdx : r >= endIdx; r += step)
            {
                CellValue3 constData = Data.GetFormulaCell(Context.RawStart + r, Offset + r, false, false, false);
                if (constData.ValueKind == CellValueType2.Number)
                {
                    if (type == CellValueType2.Number)
                    {
                        value.Number = constData.numberValue;
                        return r;
                    }
                }
                else if (constData.ValueKind == CellValueType2.Text)
                {
                    if (type == CellValueType2.Text)
                    {
                        ConvertNumberRangeToTextValue(ref value, (int)constData.numberValue);
                        return r;
                    }
                }
                else if (constData.ValueKind == CellValueType2.Logical)
                {
                    if (type == CellValueType2.Logical)
                    {
                        value.Logical = constData.numberValue != 0;
                        return r;
                    }
                }
                else if (constData.ValueKind == CellValueType2.Error && type == CellValueType2.Error)
                {
                    value.Error = (CalcError)(int)constData.numberValue;
                    return r;
                }
            }
            return -1;
        }

        /// <summary>
        /// Formula form of MatchPosition. first and end are slots, startRow is the absolute row of
        /// slot first, and results are absolute rows (rowIndex - first + startRow). Exact matches
        /// return at once; at the end searchType 1 or -1 returns the best candidate's row and 0
        /// returns -1.
        /// </summary>
        private int MatchFormulaPosition(CalcValue value, int startRow, int first, int end, int searchType = 0, bool forward = true)
        {
            StringTable stringTable = sharedStrings;
            int textLength = 0;
            int bestRow = -1;
            object best = null;

            if (value.Kind == CellValueType2.Text)
            {
                // The target's length, compared with each cell string's Length below.
                textLength = value.Text.Length;
            }

            for (int i = first; i < end; i++)
            {
                int rowIndex = forward ? i : end + first - 1 - i;
                CellValue3 consts = Data.GetFormulaCell(rowIndex - first + startRow, rowIndex, false, false, false);
                // Empty target: the first empty result wins. With searchType -1 the fallback is
                // chosen across types: numbers, via ToString, and strings are compared as text, a
                // FALSE logical stops later numbers and strings from replacing it, and a TRUE
                // returns at once.
                if (value.Kind == CellValueType2.Empty)
                {
                    if (consts.ValueKind == CellValueType2.Empty)
                    {
                        return rowIndex - first + startRow;
                    }
                    if (searchType == -1)
                    {
                        if (consts.ValueKind == CellValueType2.Number)
                        {
                            if (!(best is bool))
                            {
                                string numStr = consts.numberValue.ToString();
                                if (best == null || string.Compare(numStr, (string)best, StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    best = numStr;
                                    bestRow = rowIndex - first + startRow;
                                }
                            }
                        }
                        else if (consts.ValueKind == CellValueType2.Text)
                        {
                            if (!(best is bool))
                            {
                                int textValue = consts.GetText();
                                string textString = stringTable.e(textValue);
                                if (best == null || string.Compare(textString, (string)best, StringComparison.OrdinalIgnoreCase) > 0)
                                {
                                    best = textString;
                                    bestRow = rowIndex - first + startRow;
                                }
                            }
                        }
                        else if (consts.ValueKind == CellValueType2.Logical)
                        {
                            if (consts.numberValue != 0)
                            {
                                return rowIndex - first + startRow;
                            }
                            else
                            {
                                best = false;
                                bestRow = rowIndex - first + startRow;
                            }
                        }
                    }
                }
                else if (consts.ValueKind == CellValueType2.Number && value.Kind == CellValueType2.Number)
                {
                    var text2 = value.Number;

                    if (text2 == consts.numberValue)
                    {
                        return rowIndex - first + startRow;
                    }

                    // searchType 1 keeps the smallest number above the target and -1 the largest
                    // below, as in MatchPosition.
                    if ((searchType == 1 && consts.numberValue > text2 && (best == null || consts.numberValue < (double)best))
                        || (searchType == -1 && consts.numberValue < text2 && (best == null || consts.numberValue > (double)best)))
                    {
                        best = consts.numberValue;
                        bestRow = rowIndex - first + startRow;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Text && value.Kind == CellValueType2.Text)
                {
                    int stringIndex = consts.GetText();
                    string str = stringTable.e(stringIndex);
                    var str_length = str.Length;
                    // Only strings of the target's length can match exactly; other lengths count
                    // only for approximate searches, longer ones for 1 and shorter ones for -1.
                    if (str_length == textLength)
                    {
                        int result = string.Compare(value.Text, str, StringComparison.OrdinalIgnoreCase);
                        if (result == 0)
                        {
                            return rowIndex - first + startRow;
                        }

                        // Here result > 0 means the cell text is below the target, the same
                        // sign used in MatchPosition.
                        if ((searchType == 1 && result < 0 && (best == null || string.Compare(str, (string)best, StringComparison.OrdinalIgnoreCase) < 0))
                            || (searchType == -1 && result > 0 && (best == null || string.Compare(str, (string)best, StringComparison.OrdinalIgnoreCase) > 0)))
                        {
                            best = str;
                            bestRow = rowIndex - first + startRow;
                        }
                    }
                    else if ((searchType == 1 && str_length > textLength && (best == null || string.Compare(str, (string)best, StringComparison.OrdinalIgnoreCase) < 0))
                        || (searchType == -1 && str_length < textLength && (best == null || string.Compare(str, (string)best, StringComparison.OrdinalIgnoreCase) > 0)))
                    {
                        best = str;
                        bestRow = rowIndex - first + startRow;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Logical && value.Kind == CellValueType2.Logical)
                {
                    var cl = value.Logical;
                    // Exact logical match, or the approximate cases: a TRUE cell for a FALSE
                    // target under 1, or a FALSE cell for a TRUE target under -1; the first such
                    // row is returned.
                    if (consts.numberValue != 0 && cl || consts.numberValue == 0 && !cl || searchType == 1 && consts.numberValue != 0 && !cl || searchType == -1 && consts.numberValue == 0 && cl)
                    {
                        return rowIndex - first + startRow;
                    }
                }
                else if (consts.ValueKind == CellValueType2.UserDefined && value.RawKind == CellValueType2.UserDefined)
                {
                    // User objects only match exactly; an approximate search, or a target that
                    // resolves to nothing, gives -1 at once.
                    object v1 = ResolveUserObject(value);
                    if (v1 == null)
                        return -1;
                    if (searchType != 0)
                    {
                        return -1;
                    }
                    var r = (int)consts.numberValue;
                    if (ValuesEqual(GetUserObject(r, true), v1))
                    {
                        return rowIndex - first + startRow;
                    }
                }
            }
            if (searchType != 0)
            {
                return bestRow;
            }
            return -1;
        }

        /// <summary>
        /// Returns the absolute row of the first text formula result matching the regex in slots
        /// first to end, scanning from the end when forward is false, or -1.
        /// </summary>
        private int FindFormulaRegex(Regex text, int startRow, int first, int end, bool forward = true)
        {
            StringTable stringTable = sharedStrings;

            for (int i = first; i < end; i++)
            {
                int rowIndex = forward ? i : end + first - 1 - i;
                CellValue3 consts = Data.GetFormulaCell(rowIndex - first + startRow, rowIndex, false, false, false);
                if (consts.ValueKind == CellValueType2.Text)
                {
                    string str = stringTable.e((int)consts.numberValue);
                    if (text.IsMatch(str))
                    {
                        return rowIndex - first + startRow;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Converts the formula result at relative index i, row RawStart + i, into a CalcValue,
        /// using numberValue as the payload for each kind; empty and other results give the default
        /// value.
        /// </summary>
        public CalcValue ReadFormulaValue(int i)
        {
            CellValue3 consts = Data.GetFormulaCell(Context.RawStart + i, Offset + i, false, false, false);
            CalcValue value = default(CalcValue);
            if (consts.ValueKind == CellValueType2.Number)
            {
                value.Number = consts.numberValue;
            }
            else if (consts.ValueKind == CellValueType2.Text)
            {
                ConvertNumberRangeToTextValue(ref value, (int)consts.numberValue);
            }
            else if (consts.ValueKind == CellValueType2.Logical)
            {
                value.Logical = consts.numberValue != 0;
            }
            else if (consts.ValueKind == CellValueType2.Error)
            {
                value.Error = (CalcError)(int)consts.numberValue;
            }
            else if (consts.ValueKind == CellValueType2.UserDefined)
            {
                value.UserIndex = (int)consts.numberValue;
            }
            return value;
        }

        /// <summary>
        /// Same conversion as ReadFormulaValue for an explicit absolute row and slot.
        /// </summary>
        public CalcValue ReadCell(int blockIndex, int row, int index)
        {
            CellValue3 consts = Data.GetFormulaCell(row, index, false, false, false);
            CalcValue value = default(CalcValue);
            if (consts.ValueKind == CellValueType2.Number)
            {
                value.Number = consts.numberValue;
            }
            else if (consts.ValueKind == CellValueType2.Text)
            {
                ConvertNumberRangeToTextValue(ref value, (int)consts.numberValue);
            }
            else if (consts.ValueKind == CellValueType2.Logical)
            {
                value.Logical = consts.numberValue != 0;
            }
            else if (consts.ValueKind == CellValueType2.Error)
            {
                value.Error = (CalcError)(int)consts.numberValue;
            }
            else if (consts.ValueKind == CellValueType2.UserDefined)
            {
                value.UserIndex = (int)consts.numberValue;
            }
            return value;
        }

        /// <summary>
        /// Number for one formula cell in a mixed column. An error is stored when none is held and
        /// reported as handled (true, 0). With isTextError, text and logical results also become
        /// CalcError.Value; without it they return false, as empty results do.
        /// </summary>
        private bool TryGetFormulaCellNumber(int blockIndex, int row, int index, ref CalcError errorValue, bool isTextError, out double v)
        {
            CellValue3 consts = Data.GetFormulaCell(row, index, false, false, false);

            if (consts.ValueKind == CellValueType2.Number)
            {
                v = consts.numberValue;
                return true;
            }
            if (consts.ValueKind == CellValueType2.Error)
            {
                if (errorValue == CalcError.None)
                    errorValue = (CalcError)(int)consts.numberValue;
                v = 0;
                return true;
            }

            if (isTextError)
            {
                if (consts.ValueKind == CellValueType2.Text || consts.ValueKind == CellValueType2.Logical)
                {
                    if (errorValue == CalcError.None)
                        errorValue = CalcError.Value;
                    v = 0;
                    return true;
                }
            }
            v = 0;
            return false;
        }

        /// <summary>
        /// Formula reader for TryGetNumber: numbers and logicals return numberValue, text is parsed
        /// through ConvertStringToNumberRange, and errors are stored when none is held and reported
        /// as true with 0.
        /// </summary>
        public bool TryGetFormulaNumber(ref CalcError errorValue, int i, out double v, FormatContext format)
        {
            CellValue3 consts = Data.GetFormulaCell(Context.RawStart + i, Offset + i, false, false, false);

            if (consts.ValueKind == CellValueType2.Number || consts.ValueKind == CellValueType2.Logical)
            {
                v = consts.numberValue;
                return true;
            }
            if (consts.ValueKind == CellValueType2.Text)
            {
                int sid = (int)consts.numberValue;
                return ConvertStringToNumberRange(ref errorValue, sid, out v, format);
            }
            if (consts.ValueKind == CellValueType2.Error)
            {
                if (errorValue == CalcError.None)
                    errorValue = (CalcError)(int)consts.numberValue;
                v = 0;
                return true;
            }
            v = 0;
            return false;
        }

        /// <summary>
        /// Advances cursorRow over the slots of the current segment, skipping non-numeric results.
        /// The absolute row is rebuilt from the slot as c + cursorRow - b: with c=20 and b=5, slot
        /// 7 is row 22.
        /// </summary>
        public bool NextFormulaNumber(out double v)
        {
            while (cursorRow < rowLimit_end)
            {
                var column = columnIndex[cursorBlock];
                var r = column.c + cursorRow - column.b;
                CellValue3 consts = Data.GetFormulaCell(r, cursorRow, false, false, false);
                if (consts.ValueKind == CellValueType2.Number)
                {
                    v = consts.numberValue;
                    cursorRow++;
                    return true;
                }
                cursorRow++;
            }
            v = 0;
            return false;
        }

        /// <summary>
        /// Sums numeric results into valSum and cnt and keeps the earliest error row. An array
        /// result contributes only its top-left element. A user-defined result for which
        /// consts.Matches(SheetInfo) is true records CalcError.Value at its row without the
        /// earliest-row check.
        /// </summary>
        private void AccumulateFormula(ref CalcError errorValue, ref int errorRow, int blockIndex, int firstRow, int firstIndex, int count, ref double valSum, ref int cnt)
        {
            for (int i = 0; i < count; i++)
            {
                CellValue3 consts = Data.GetFormulaCell(firstRow + i, firstIndex + i, false, false, false);

                if (consts.ValueKind == CellValueType2.Number)
                {
                    valSum += consts.numberValue;
                    cnt++;
                }
                else if (consts.ValueKind == CellValueType2.Error)
                {
                    if (errorValue == CalcError.None || firstRow + i < errorRow)
                    {
                        errorValue = (CalcError)(int)consts.numberValue;
                        errorRow = firstRow + i;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Array)
                {
                    object obj = null;
                    CalcValue value = consts.Matrix[0, 0];
                    if (value.Kind == CellValueType2.Number)
                    {
                        obj = value.Number;
                    }
                    else if (value.Kind == CellValueType2.Error)
                    {
                        obj = value.Error;
                    }
                    if (obj is double)
                    {
                        valSum += (double)obj;
                        cnt++;
                    }
                    else if (obj is CalcError && (errorValue == CalcError.None || firstRow + i < errorRow))
                    {
                        errorValue = (CalcError)obj;
                        errorRow = firstRow + i;
                    }
                }
                else if (consts.ValueKind == CellValueType2.UserDefined && consts.Matches(((RangeReference)Context).SheetInfo))
                {
                    errorValue = CalcError.Value;
                    errorRow = firstRow + i;
                }
            }
        }

        /// <summary>
        /// Formula maximum: NaN until something counts; with isTextError, text counts as 0 and
        /// logicals as their numberValue. The first error is stored when none is held and ends the
        /// scan, returning the maximum found so far.
        /// </summary>
        private double MaxFormula(ref CalcError errorValue, int blockIndex, int firstRow, int firstIndex, int count, bool isTextError)
        {
            double max = double.NaN;
            for (int i = 0; i < count; i++)
            {
                CellValue3 consts = Data.GetFormulaCell(firstRow + i, firstIndex + i, false, false, false);
                if (consts.ValueKind == CellValueType2.Number)
                {
                    if (double.IsNaN(max) || max < consts.numberValue)
                    {
                        max = consts.numberValue;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Text && isTextError)
                {
                    if (double.IsNaN(max) || max < 0)
                    {
                        max = 0;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Logical && isTextError)
                {
                    if (double.IsNaN(max) || max < consts.numberValue)
                    {
                        max = consts.numberValue;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Error)
                {
                    if (errorValue == CalcError.None)
                        errorValue = (CalcError)(int)consts.numberValue;
                    return max;
                }
            }
            return max;
        }

        /// <summary>
        /// Formula minimum, mirroring MaxFormula: NaN until something counts, text as 0 and
        /// logicals as numberValue under isTextError, and the scan ends at the first error.
        /// </summary>
        private double MinFormula(ref CalcError errorValue, int blockIndex, int firstRow, int firstIndex, int count, bool isTextError)
        {
            double min = double.NaN;
            for (int i = 0; i < count; i++)
            {
                CellValue3 consts = Data.GetFormulaCell(firstRow + i, firstIndex + i, false, false, false);
                if (consts.ValueKind == CellValueType2.Number)
                {
                    if (double.IsNaN(min) || min > consts.numberValue)
                    {
                        min = consts.numberValue;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Text && isTextError)
                {
                    if (double.IsNaN(min) || min > 0)
                    {
                        min = 0;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Logical && isTextError)
                {
                    if (double.IsNaN(min) || min > consts.numberValue)
                    {
                        min = consts.numberValue;
                    }
                }
                else if (consts.ValueKind == CellValueType2.Error)
                {
                    if (errorValue == CalcError.None)
                        errorValue = (CalcError)(int)consts.numberValue;
                    return min;
                }
            }
            return min;
        }

        /// <summary>
        /// Finds the first error result in absolute rows firstRow to firstRow + count - 1, stopping
        /// before cei when an error is already known so only an earlier one replaces it. gap maps
        /// rows to slots. Example: firstRow 10 and firstIndex 3 give gap -7, so row 12 reads slot
        /// 5.
        /// </summary>
        public bool HasErrorInRange(int blockIndex, int firstRow, int firstIndex, int count, ref CalcError cer, ref int cei)
        {
            int colLimit;
            if (cer == CalcError.None)
                colLimit = firstRow + count;
            else
                colLimit = Math.Min(firstRow + count, cei);

            int gap = firstIndex - firstRow;
            for (int i = firstRow; i < colLimit; i++)
            {
                CellValue3 consts = Data.GetFormulaCell(i, i + gap, false, false, false);
                if (consts.ValueKind == CellValueType2.Error)
                {
                    cer = (CalcError)(int)consts.numberValue;
                    cei = i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like NextFormulaNumber but yields any number, text, logical, error or user-object
        /// result, skipping results of any other kind, such as empty ones.
        /// </summary>
        public bool NextFormulaValue(out CalcValue value)
        {
            value = default(CalcValue);
            while (cursorRow < rowLimit_end)
            {
                var column = columnIndex[cursorBlock];
                var r = column.c + cursorRow - column.b;
                CellValue3 consts = Data.GetFormulaCell(r, cursorRow, false, false, false);
                if (consts.ValueKind == CellValueType2.Number)
                {
                    value.Number = consts.numberValue;
                    cursorRow++;
                    return true;
                }
                if (consts.ValueKind == CellValueType2.Text)
                {
                    ConvertNumberRangeToTextValue(ref value, (int)consts.numberValue);
                    cursorRow++;
                    return true;
                }
                if (consts.ValueKind == CellValueType2.Logical)
                {
                    value.Logical = consts.numberValue != 0;
                    cursorRow++;
                    return true;
                }
                if (consts.ValueKind == CellValueType2.Error)
                {
                    value.Error = (CalcError)(int)consts.numberValue;
                    cursorRow++;
                    return true;
                }
                if (consts.ValueKind == CellValueType2.UserDefined)
                {
                    value.UserIndex = (int)consts.numberValue;
                    cursorRow++;
                    return true;
                }
                cursorRow++;
            }
            return false;
        }

        /// <summary>
        /// Spill form of FindValue. The relative indices become absolute rows, tuples are fetched
        /// for the inclusive span between them, and tuples and their values are walked backwards
        /// when startIdx is larger. The first value whose Kind equals type is returned with its
        /// relative index.
        /// </summary>
        private int FindSpillValue(CellValueType2 type, int startIdx, int endIdx, out CalcValue value)
        {
            value = default(CalcValue);

            int start = Context.RawStart + startIdx;
            int end = Context.RawStart + endIdx;
            int s = Math.Min(start, end);
            int endTemp = Math.Max(start, end);
            var colItr = Data.GetValueTuples(s, endTemp - s + 1, false);
            if (colItr == null)
            {
                return -1;
            }
            for (int k = 0; k < colItr.Length; k++)
            {
                var t = (start <= end ? colItr[k] : colItr[colItr.Length - 1 - k]);
                for (int i = 0; i < t.Item2.Length; i++)
                {
                    int j = start <= end ? i : t.Item2.Length - 1 - i;
                    CalcValue data = t.Item2[j];
                    if (data.Kind == type)
                    {
                        value = data;
                        return j + t.Item1 - Context.RawStart;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Spill form of MatchPosition over absolute rows first up to end, returning absolute rows.
        /// Text lengths here are UTF-8 byte counts of the target and of each cell's text.
        /// </summary>
        private int MatchSpillPosition(CalcValue value, int first, int end, int searchType = 0, bool forward = true)
        {
            int count = end - first;
            var segments = Data.GetValueTuples(first, count, false);
            if (segments == null)
            {
                return -1;
            }
            int textLength = 0;
            int bestRow = -1;
            object best = null;
            if (value.Kind == CellValueType2.Text)
            {
                textLength = Encoding.UTF8.GetBytes(value.Text).Length;
            }
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = forward ? segments[i] : segments[segments.Length - 1 - i];
                // first now holds the tuple's starting row, so k + first is an absolute row.
                first = segment.Item1;
                for (int j = 0; j < segment.Item2.Length; j++)
                {
                    int k = forward ? j : segment.Item2.Length - 1 - j;
                    CalcValue data = segment.Item2[k];
                    // Empty target: the first empty value wins; with searchType -1 the fallback
                    // follows the same cross-type rule as MatchFormulaPosition, with a TRUE
                    // returning at once.
                    if (value.Kind == CellValueType2.Empty)
                    {
                        if (data.Kind == CellValueType2.Empty)
                        {
                            return k + first;
                        }
                        if (searchType == -1)
                        {
                            if (data.Kind == CellValueType2.Number)
                            {
                                if (!(best is bool))
                                {
                                    string numStr = data.Number.ToString();
                                    if (best == null || string.Compare(numStr, (string)best, StringComparison.OrdinalIgnoreCase) > 0)
                                    {
                                        best = numStr;
                                        bestRow = k + first;
                                    }
                                }
                            }
                            else if (data.Kind == CellValueType2.Text)
                            {
                                if (!(best is bool))
                                {
                                    string text = data.GetText(Context.Sheet.ae);
                                    if (best == null || string.Compare(text, (string)best, StringComparison.OrdinalIgnoreCase) > 0)
                                    {
                                        best = text;
                                        bestRow = k + first;
                                    }
                                }
                            }
                            else if (data.Kind == CellValueType2.Logical)
                            {
                                if (data.Logical)
                                {
                                    return k + first;
                                }
                                best = data.Logical;
                                bestRow = k + first;
                            }
                        }
                    }
                    else if (data.Kind == CellValueType2.Number && value.Kind == CellValueType2.Number)
                    {
                        // searchType 1 keeps the smallest number above the target and -1 the
                        // largest below.
                        if (value.Number == data.Number)
                        {
                            return k + first;
                        }
                        if ((searchType == 1 && data.Number > value.Number && (best == null || data.Number < (double)best))
                            || (searchType == -1 && data.Number < value.Number && (best == null || data.Number > (double)best)))
                        {
                            best = data.Number;
                            bestRow = k + first;
                        }
                    }
                    else if (data.Kind == CellValueType2.Text && value.Kind == CellValueType2.Text)
                    {
                        string text = data.GetText(Context.Sheet.ae);
                        int length = Encoding.UTF8.GetBytes(text).Length;
                        if (length == textLength)
                        {
                            int result = string.Compare(value.Text, text, StringComparison.OrdinalIgnoreCase);
                            if (result == 0)
                            {
                                return k + first;
                            }
                            if ((searchType == 1 && result > 0 && (best == null || string.Compare(text, (string)best, StringComparison.OrdinalIgnoreCase) < 0))
                                || (searchType == -1 && result < 0 && (best == null || string.Compare(text, (string)best, StringComparison.OrdinalIgnoreCase) > 0)))
                            {
                                best = text;
                                bestRow = k + first;
                            }
                        }
                        else if ((searchType == 1 && length > textLength && (best == null || string.Compare(text, (string)best, StringComparison.OrdinalIgnoreCase) < 0))
                            || (searchType == -1 && length < textLength && (best == null || string.Compare(text, (string)best, StringComparison.OrdinalIgnoreCase) > 0)))
                        {
                            best = text;
                            bestRow = k + first;
                        }
                    }
                    else if (data.Kind == CellValueType2.Logical && value.Kind == CellValueType2.Logical)
                    {
                        if (value.Logical == data.Logical || (searchType == 1 && !data.Logical && !value.Logical || searchType == -1 && data.Logical && value.Logical))
                        {
                            return k + first;
                        }
                    }
                    else if (data.RawKind == CellValueType2.UserDefined && value.RawKind == CellValueType2.UserDefined && this.ResolveUserObject(value) != null && searchType == 0 && this.UserValuesEqual(data, value))
                    {
                        return k + first;
                    }
                }
            }
            if (searchType != 0)
            {
                return bestRow;
            }
            return -1;
        }

        /// <summary>
        /// Returns the absolute row of the first spilled text matching the regex in rows first up
        /// to end, walking tuples and values backwards when forward is false, or -1.
        /// </summary>
        private int FindSpillRegex(Regex text, int first, int end, bool forward = true)
        {
            int count = end - first;
            var segments = Data.GetValueTuples(first, count, false);
            if (segments == null)
            {
                return -1;
            }
            for (int i = 0; i < segments.Length; i++)
            {
                var segment = forward ? segments[i] : segments[segments.Length - 1 - i];
                first = segment.Item1;
                for (int j = 0; j < segment.Item2.Length; j++)
                {
                    int k = forward ? j : segment.Item2.Length - 1 - j;
                    CalcValue data = segment.Item2[k];
                    if (data.Kind == CellValueType2.Text)
                    {
                        string str = data.GetText(Context.Sheet.ae);
                        if (text.IsMatch(str))
                        {
                            return k + first;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the value at an absolute row: the first value of the first tuple fetched for
        /// that single row, or an Empty default when there are none.
        /// </summary>
        public CalcValue ReadSpillValue(int row)
        {
            var segments = Data.GetValueTuples(row, 1, false);
            if (segments == null)
            {
                return default(CalcValue);
            }
            return segments[0].Item2[0];
        }

        /// <summary>
        /// Spill form of TryGetFormulaCellNumber for one absolute row, with the same error and
        /// isTextError rules.
        /// </summary>
        private bool TryGetSpillCellNumber(int firstRow, ref CalcError errorValue, bool isTextError, out double v)
        {
            var value = this.ReadSpillValue(firstRow);
            if (value.Kind == CellValueType2.Number)
            {
                v = value.Number;
                return true;
            }
            if (value.Kind == CellValueType2.Error)
            {
                if (errorValue == CalcError.None)
                    errorValue = value.Error;
                v = 0;
                return true;
            }

            if (isTextError)
            {
                if (value.Kind == CellValueType2.Text || value.Kind == CellValueType2.Logical)
                {
                    if (errorValue == CalcError.None)
                        errorValue = CalcError.Value;
                    v = 0;
                    return true;
                }
            }
            v = 0;
            return false;
        }

        /// <summary>
        /// Spill reader for TryGetNumber at relative index i: numbers as they are, logicals as 1 or
        /// 0, text parsed by ValueConverter.TryParseNumberOrError, and errors stored when none is
        /// held and reported as true with 0.
        /// </summary>
        public bool TryGetSpillNumber(ref CalcError errorValue, int i, out double v, FormatContext format)
        {
            var spillValue = this.ReadSpillValue(Context.RawStart + i);
            if (spillValue.Kind == CellValueType2.Number)
            {
                v = spillValue.Number;
                return true;
            }
            if (spillValue.Kind == CellValueType2.Logical)
            {
                v = spillValue.Logical ? 1 : 0;
                return true;
            }
            if (spillValue.Kind == CellValueType2.Text)
            {
                var text = spillValue.GetText(Context.Sheet.ae);
                return ValueConverter.TryParseNumberOrError(ref errorValue, text, out v, format);
            }
            if (spillValue.Kind == CellValueType2.Error)
            {
                if (errorValue == CalcError.None)
                    errorValue = spillValue.Error;
                v = 0;
                return true;
            }
            v = 0;
            return false;
        }

        /// <summary>
        /// Spill form of NextFormulaNumber: the absolute row comes from the slot through the
        /// current segment, each row is read with ReadSpillValue, and non-numeric values are
        /// skipped.
        /// </summary>
        public bool NextSpillNumber(out double v)
        {
            while (cursorRow < rowLimit_end)
            {
                var column = columnIndex[cursorBlock];
                int row = column.c + cursorRow - column.b;
                var spillValue = this.ReadSpillValue(row);
                if (spillValue.Kind == CellValueType2.Number)
                {
                    v = spillValue.Number;
                    cursorRow++;
                    return true;
                }
                cursorRow++;
            }
            v = 0;
            return false;
        }

        /// <summary>
        /// Sums spilled numbers into valSum and cnt and keeps the earliest error row; rows are
        /// taken from each tuple's Item1, so blockIndex and firstIndex play no part.
        /// </summary>
        private void AccumulateSpill(ref CalcError errorValue, ref int errorRow, int blockIndex, int firstRow, int firstIndex, int count, ref double valSum, ref int cnt)
        {
            var segments = Data.GetValueTuples(firstRow, count, false);
            if (segments == null)
            {
                return;
            }
            foreach (var segment in segments)
            {
                firstRow = segment.Item1;
                for (int i = 0; i < segment.Item2.Length; i++)
                {
                    CalcValue data = segment.Item2[i];
                    if (data.Kind == CellValueType2.Number)
                    {
                        valSum = valSum + data.Number;
                        cnt = cnt + 1;
                    }
                    else if (data.Kind == CellValueType2.Error)
                    {
                        if (errorValue == CalcError.None || firstRow + i < errorRow)
                        {
                            errorValue = data.Error;
                            errorRow = firstRow + i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Spill maximum over absolute rows from firstRow, with the same NaN, text, logical and
        /// first-error rules as MaxFormula; no tuples gives NaN.
        /// </summary>
        private double MaxSpill(ref CalcError errorValue, int firstRow, int count, bool isTextError)
        {
            var segments = Data.GetValueTuples(firstRow, count, false);
            double max = double.NaN;
            if (segments == null)
            {
                return max;
            }

            foreach (var it in segments)
            {
                for (var i = 0; i < it.Item2.Length; ++i)
                {
                    var consts = it.Item2[i];
                    if (consts.Kind == CellValueType2.Number)
                    {
                        if (double.IsNaN(max) || max < consts.Number)
                        {
                            max = consts.Number;
                        }
                    }
                    else if (consts.Kind == CellValueType2.Text && isTextError)
                    {
                        if (double.IsNaN(max) || max < 0)
                        {
                            max = 0;
                        }
                    }
                    else if (consts.Kind == CellValueType2.Logical && isTextError)
                    {
                        double v = 0;
                        if (consts.Logical)
                            v = 1;
                        if (double.IsNaN(max) || max < v)
                        {
                            max = v;
                        }
                    }
                    else if (consts.Kind == CellValueType2.Error)
                    {
                        if (errorValue == CalcError.None)
                            errorValue = consts.Error;
                        return max;
                    }
                }
            }

            return max;
        }

        /// <summary>
        /// Spill minimum over absolute rows from firstRow, mirroring MaxSpill.
        /// </summary>
        private double MinSpill(ref CalcError errorValue, int firstRow, int count, bool isTextError)
        {
            var segments = Data.GetValueTuples(firstRow, count, false);
            double min = double.NaN;
            if (segments == null)
            {
                return min;
            }

            foreach (var it in segments)
            {
                for (var i = 0; i < it.Item2.Length; ++i)
                {
                    var consts = it.Item2[i];
                    if (consts.Kind == CellValueType2.Number)
                    {
                        if (double.IsNaN(min) || min > consts.Number)
                        {
                            min = consts.Number;
                        }
                    }
                    else if (consts.Kind == CellValueType2.Text && isTextError)
                    {
                        if (double.IsNaN(min) || min > 0)
                        {
                            min = 0;
                        }
                    }
                    else if (consts.Kind == CellValueType2.Logical && isTextError)
                    {
                        double v = 0;
                        if (consts.Logical)
                            v = 1;
                        if (double.IsNaN(min) || min > v)
                        {
                            min = v;
                        }
                    }
                    else if (consts.Kind == CellValueType2.Error)
                    {
                        if (errorValue == CalcError.None)
                            errorValue = consts.Error;
                        return min;
                    }
                }
            }

            return min;
        }

        /// <summary>
        /// Finds the first spilled error in absolute rows firstRow up to firstRow + count, stopping
        /// before an already recorded errorRow so only an earlier error replaces it; returns true
        /// only when it records one.
        /// </summary>
        public bool HasSpillError(int firstRow, int count, ref CalcError errorValue, ref int errorRow)
        {
            int rowLimit;
            if (errorValue == CalcError.None)
                rowLimit = firstRow + count;
            else
                rowLimit = Math.Min(firstRow + count, errorRow);

            var segments = Data.GetValueTuples(firstRow, count, false);
            if (segments == null)
            {
                return false;
            }
            foreach (var segment in segments)
            {
                if (segment.Item1 >= rowLimit)
                {
                    break;
                }
                for (int i = 0; i < segment.Item2.Length; i++)
                {
                    if (i + segment.Item1 >= rowLimit)
                    {
                        break;
                    }
                    CalcValue data = segment.Item2[i];
                    if (data.Kind == CellValueType2.Error)
                    {
                        errorValue = data.Error;
                        errorRow = i + segment.Item1;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Spill form of NextFormulaValue: yields only number, text, logical and error values,
        /// skipping rows whose Kind is anything else.
        /// </summary>
        public bool NextSpillValue(out CalcValue value)
        {
            value = default(CalcValue);
            while (cursorRow < rowLimit_end)
            {
                var column = columnIndex[cursorBlock];
                int row = column.c + cursorRow - column.b;
                CalcValue data = this.ReadSpillValue(row);
                if (data.Kind == CellValueType2.Number || data.Kind == CellValueType2.Text || data.Kind == CellValueType2.Logical || data.Kind == CellValueType2.Error)
                {
                    value = data;
                    cursorRow++;
                    return true;
                }
                cursorRow++;
            }
            return false;
        }

        /// <summary>
        /// Reads relative index start in a Mixed window. The segment from Locate is reused while
        /// the row is before its e; otherwise FindSegment picks another. A row in a gap, or past
        /// all data, gives false with 0.
        /// </summary>
        private bool TryGetMixedNumber(ref CalcError errorValue, int start, bool isTextError, out double v, FormatContext format)
        {
            v = 0;

            int index = BlockIndex;
            var dataRange = columnIndex[BlockIndex];
            int firstRow = Context.RawStart + start;

            if (firstRow >= dataRange.e)
            {
                index = columnIndex.FindSegment(firstRow);
                if (index < 0)
                {
                    return false;
                }
                dataRange = columnIndex[index];
            }

            if (firstRow < dataRange.c)
                return false;

            // Slot of the row within its segment, e.g. row 25 in a segment with c=20 and b=3 reads
            // slot 8.
            var rowInCol = firstRow - dataRange.c + dataRange.b;

            switch (dataRange.iml)
            {
                case ValueFlags.Number:
                    v = Data.NumberValues[rowInCol];
                    return true;

                case ValueFlags.Text:
                    return ConvertStringToNumberRange(ref errorValue, Data.TextIds[rowInCol], out v, format);

                case ValueFlags.Logical:
                    v = Data.LogicalValues[rowInCol] ? 1 : 0;
                    return true;

                case ValueFlags.Formula:
                    return TryGetFormulaCellNumber(index, firstRow, rowInCol, ref errorValue, isTextError, out v);

                case ValueFlags.SpillValue:
                    return TryGetSpillCellNumber(firstRow, ref errorValue, isTextError, out v);

                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Maps a value type to the segment type that stores it directly; Empty and any other type
        /// give None, which no segment type equals.
        /// </summary>
        private static ValueFlags FormatCalcType(CellValueType2 dataType)
        {
            switch (dataType)
            {
                case CellValueType2.Number:
                    return ValueFlags.Number;
                case CellValueType2.Text:
                    return ValueFlags.Text;
                case CellValueType2.Logical:
                    return ValueFlags.Logical;
                case CellValueType2.Error:
                    return ValueFlags.Error;
                case CellValueType2.UserDefined:
                    return ValueFlags.UserDefined;
                case CellValueType2.Empty:
                default:
                    return ValueFlags.None;
            }
        }

        /// <summary>
        /// Mixed form of FindValue over relative indices, inclusive at both ends. Forward when
        /// startIdx &lt;= endIdx, otherwise backward; segments of the requested type answer with
        /// their first overlapping row, formula and spill segments are read row by row, and others
        /// are passed over.
        /// </summary>
        private int FindMixedValue(CellValueType2 type, int startIdx, int endIdx, out CalcValue value)
        {
            ValueFlags dataCalcType = FormatCalcType(type);
            value = default(CalcValue);
            int indexRange = BlockIndex;
            SegmentInfo column = columnIndex[indexRange];
            if (startIdx <= endIdx)
            {
                int start = Context.RawStart + startIdx;
                int end = Context.RawStart + endIdx;
                // If the cached segment misses the window, search again from its start.
                if (start >= column.e || end < column.c)
                {
                    indexRange = columnIndex.FindSegment(start);
                    if (indexRange < 0)
                    {
                        return -1;
                    }
                    column = columnIndex[indexRange];
                }
                while (true)
                {
                    // A segment starting after end means nothing later can be inside the window.
                    if (end < column.c)
                    {
                        return -1;
                    }
                    if (start < column.e)
                    {
                        if (column.iml == dataCalcType)
                        {
                            // A segment of the requested type: its first overlapping row is the
                            // answer.
                            int row = Math.Max(start, column.c);
                            int rowInCol = row - column.c + column.b;
                            switch (dataCalcType)
                            {
                                case ValueFlags.Number:
                                    value.Number = Data.NumberValues[rowInCol];
                                    break;
                                case ValueFlags.Text:
                                    ConvertNumberRangeToTextValue(ref value, Data.TextIds[rowInCol]);
                                    break;
                                case ValueFlags.Logical:
                                    value.Logical = Data.LogicalValues[rowInCol];
                                    break;
                                case ValueFlags.Error:
                                    value.Error = Data.ErrorValues[rowInCol];
                                    break;
                            }
                            return row - Context.RawStart;
                        }
                        if (column.iml == ValueFlags.Formula)
                        {
                            int rowBegin = Math.Max(start, column.c);
                            for (int rowLast = Math.Min(end, column.e - 1), r = rowBegin; r <= rowLast; r++)
                            {
                                value = this.ReadCell(indexRange, r, r - column.c + column.b);
                                if (value.Kind == type)
                                {
                                    return r - Context.RawStart;
                                }
                            }
                        }
                        else if (column.iml == ValueFlags.SpillValue)
                        {
                            int rowBegin = Math.Max(start, column.c);
                            for (int rowLast = Math.Min(end, column.e - 1), r = rowBegin; r <= rowLast; r++)
                            {
                                value = this.ReadSpillValue(r);
                                if (value.Kind == type)
                                {
                                    return r - Context.RawStart;
                                }
                            }
                        }
                    }
                    indexRange++;
                    if (indexRange >= columnIndex.Count)
                    {
                        return -1;
                    }
                    column = columnIndex[indexRange];
                }
            }
            // Backward scan: startRow is where it begins and stopRow where it ends, with startRow
            // above stopRow.
            int stopRow = Context.RawStart + endIdx;
            int startRow = Context.RawStart + startIdx;
            if (startRow >= column.e || startRow < column.c)
            {
                // Before the first segment nothing can be found; otherwise the segment FindSegment
                // gives for startRow - 1 is used, or the last segment when that returns -1.
                if (startRow < columnIndex[0].c)
                {
                    return -1;
                }
                indexRange = columnIndex.FindSegment(startRow - 1);
                if (indexRange < 0)
                {
                    indexRange = columnIndex.Count - 1;
                }
                column = columnIndex[indexRange];
            }
            while (true)
            {
                // A segment ending at or before stopRow lies wholly past the end of the scan.
                if (stopRow >= column.e)
                {
                    return -1;
                }
                if (startRow >= column.c)
                {
                    if (column.iml == dataCalcType)
                    {
                        // A segment of the requested type: the overlapping row nearest startRow,
                        // min(startRow, e - 1).
                        int row = Math.Min(startRow, column.e - 1);
                        int rowInCol = row - column.c + column.b;
                        switch (dataCalcType)
                        {
                            case ValueFlags.Number:
                                value.Number = Data.NumberValues[rowInCol];
                                break;
                            case ValueFlags.Text:
                                ConvertNumberRangeToTextValue(ref value, Data.TextIds[rowInCol]);
                                break;
                            case ValueFlags.Logical:
                                value.Logical = Data.LogicalValues[rowInCol];
                                break;
                            case ValueFlags.Error:
                                value.Error = Data.ErrorValues[rowInCol];
                                break;
                        }
                        return row - Context.RawStart;
                    }
                    if (column.iml == ValueFlags.Formula)
                    {
                        int rowLast = Math.Min(startRow, column.e - 1);
                        for (int rowBegin = Math.Max(stopRow, column.c), r = rowLast; r >= rowBegin; r--)
                        {
                            value = this.ReadCell(indexRange, r, r - column.c + column.b);
                            if (value.Kind == type)
                            {
                                return r - Context.RawStart;
                            }
                        }
                    }
                    else if (column.iml == ValueFlags.SpillValue)
                    {
                        int rowLast = Math.Min(startRow, column.e - 1);
                        for (int rowBegin = Math.Max(stopRow, column.c), r = rowLast; r >= rowBegin; r--)
                        {
                            value = this.ReadSpillValue(r);
                            if (value.Kind == type)
                            {
                                return r - Context.RawStart;
                            }
                        }
                    }
                }
                indexRange--;
                if (indexRange < 0)
                {
                    return -1;
                }
                column = columnIndex[indexRange];
            }
        }

        /// <summary>
        /// Picks the segment a mixed walk starts from. Forward, the given index is kept unless its
        /// segment misses the window, in which case the search starts from first. Backward, a
        /// segment that does not contain end is replaced by the one for end - 1, or by the last
        /// segment when end - 1 is beyond all data, unless first is beyond all data too, giving -1.
        /// </summary>
        private int FindStartBlock(int first, int end, bool forward, int index)
        {
            SegmentInfo block = columnIndex[index];
            if (forward)
            {
                if (first > block.e || end < block.c)
                {
                    return columnIndex.FindSegment(first);
                }
            }
            else if (end < block.c || end > block.e)
            {
                int found = columnIndex.FindSegment(end - 1);
                if (found < 0)
                {
                    if (columnIndex.FindSegment(first) < 0)
                    {
                        return -1;
                    }
                    return columnIndex.Count - 1;
                }
                return found;
            }
            return index;
        }

        /// <summary>
        /// Empty-target search in a Mixed window. Forward walks start from BlockIndex and backward
        /// ones from the last segment. Unless an earlier exit applies, the result is the first gap
        /// row met after a run of touching segments: the row at the run's e going forward, or just
        /// before its c going backward.
        /// </summary>
        private int MatchMixedEmpty(CalcValue value, int first, int end, int searchType = 0, bool forward = true)
        {
            int index = forward ? BlockIndex : columnIndex.Count - 1;
            index = this.FindStartBlock(first, end, forward, index);
            if (index < 0)
            {
                return -1;
            }
            SegmentInfo block = columnIndex[index];
            StringTable stringTable = sharedStrings;
            int bestRow = -1;
            object best = null;
            int nextRow = -1;
            do
            {
                if (forward && end <= block.c)
                {
                    if (searchType != 0)
                    {
                        return bestRow;
                    }
                    return -1;
                }
                if (!forward && first >= block.e)
                {
                    if (searchType != 0)
                    {
                        return bestRow;
                    }
                    return -1;
                }
                // With searchType -1 the largest value is kept with types ranked Number below Text
                // below Logical: text replaces a number, a logical replaces either, and TRUE beats
                // FALSE. Formula and spill blocks overwrite bestRow with their own result.
                if (searchType == -1)
                {
                    int begin = Math.Max(first, block.c) - block.c + block.b;
                    int stop = Math.Min(end, block.e) - block.c + block.b;
                    if (first < block.e)
                    {
                        if (block.iml == ValueFlags.Number)
                        {
                            if (best == null || best is double)
                            {
                                for (int i = begin; i < stop; i++)
                                {
                                    int at = forward ? i : stop - 1 - i + begin;
                                    double number = Data.NumberValues[at];
                                    if (best == null || (double)best < number)
                                    {
                                        best = number;
                                        bestRow = at - block.b + block.c;
                                    }
                                }
                            }
                        }
                        else if (block.iml == ValueFlags.Text)
                        {
                            if (best == null || best is double || best is string)
                            {
                                for (int i = begin; i < stop; i++)
                                {
                                    int at = forward ? i : stop - 1 - i + begin;
                                    string text = stringTable.e(Data.TextIds[at]);
                                    if (!(best is string) || string.Compare(text, (string)best, StringComparison.OrdinalIgnoreCase) > 0)
                                    {
                                        best = text;
                                        bestRow = at - block.b + block.c;
                                    }
                                }
                            }
                        }
                        else if (block.iml == ValueFlags.Logical)
                        {
                            for (int i = begin; i < stop; i++)
                            {
                                int at = forward ? i : stop - 1 - i + begin;
                                bool flag = Data.LogicalValues[at];
                                if (best == null || !(best is bool) || (!(bool)best && flag))
                                {
                                    best = flag;
                                    bestRow = at - block.b + block.c;
                                }
                            }
                        }
                        else if (block.iml == ValueFlags.Formula)
                        {
                            int rowBegin = Math.Max(first, block.c);
                            int rowEnd = Math.Min(end, block.e);
                            bestRow = this.MatchFormulaPosition(value, rowBegin, rowBegin - block.c + block.b, rowEnd - block.c + block.b, searchType, forward);
                        }
                        else if (block.iml == ValueFlags.SpillValue)
                        {
                            int rowBegin = Math.Max(first, block.c);
                            int rowEnd = Math.Min(end, block.e);
                            bestRow = this.MatchSpillPosition(value, rowBegin, rowEnd, searchType, forward);
                        }
                    }
                }
                // Example forward: from [10,20) with end above 20, nextRow 20 is the c of the next
                // segment [20,30), so the walk continues; nextRow 30 lies before [35,40), so 30 is
                // returned.
                nextRow = forward ? block.e : block.c - 1;
                index = forward ? index + 1 : index - 1;
                if (index >= columnIndex.Count || index < 0)
                {
                    if (searchType != 0)
                    {
                        return bestRow;
                    }
                    return -1;
                }
                block = columnIndex[index];
                if (forward && nextRow < block.c)
                {
                    break;
                }
            } while (forward || nextRow < block.e);
            return nextRow;
        }

        /// <summary>
        /// Non-empty target search in a Mixed window. Segments of the target's type are scanned as
        /// in MatchPosition, formula and spill segments are delegated, and others are passed over.
        /// The walk ends when a segment lies wholly outside the window in the scan direction or the
        /// list runs out, returning the best approximate row for searchType 1 or -1 and -1
        /// otherwise.
        /// </summary>
        private int MatchMixedPosition(CalcValue value, int first, int end, int searchType = 0, bool forward = true)
        {
            if (value.Kind == CellValueType2.Empty)
            {
                return this.MatchMixedEmpty(value, first, end, searchType, forward);
            }
            ValueFlags kind = FormatCalcType(value.RawKind);
            int index = this.FindStartBlock(first, end, forward, BlockIndex);
            if (index < 0)
            {
                return -1;
            }
            SegmentInfo block = columnIndex[index];
            StringTable stringTable = sharedStrings;
            int bestRow = -1;
            string bestText = null;
            double? bestNumber = null;
            while (true)
            {
                if (forward && end <= block.c)
                {
                    if (searchType != 0)
                    {
                        return bestRow;
                    }
                    return -1;
                }
                if (!forward && first >= block.e)
                {
                    if (searchType != 0)
                    {
                        return bestRow;
                    }
                    return -1;
                }
                // Only segments that overlap the window are examined; the others are stepped past.
                if (first < block.e && end > block.c)
                {
                    if (block.iml == kind)
                    {
                        int begin = Math.Max(first, block.c) - block.c + block.b;
                        int stop = Math.Min(end, block.e) - block.c + block.b;
                        switch (kind)
                        {
                            case ValueFlags.Number:
                                {
                                    double target = value.Number;
                                    for (int i = begin; i < stop; i++)
                                    {
                                        int at = forward ? i : stop + begin - 1 - i;
                                        double number = Data.NumberValues[at];
                                        if (number == target)
                                        {
                                            return at - block.b + block.c;
                                        }
                                        if ((searchType == 1 && number > target && (!bestNumber.HasValue || number < bestNumber.Value))
                                            || (searchType == -1 && number < target && (!bestNumber.HasValue || number > bestNumber.Value)))
                                        {
                                            bestNumber = number;
                                            bestRow = at - block.b + block.c;
                                        }
                                    }
                                    break;
                                }
                            case ValueFlags.Text:
                                // Text here is compared case-insensitively with no length test,
                                // and the best candidate follows the same sign rules as
                                // MatchPosition.
                                for (int i = begin; i < stop; i++)
                                {
                                    int at = forward ? i : stop + begin - 1 - i;
                                    string text = stringTable.e(Data.TextIds[at]);
                                    int compare = string.Compare(value.Text, text, StringComparison.OrdinalIgnoreCase);
                                    if (compare == 0)
                                    {
                                        return at - block.b + block.c;
                                    }
                                    if ((searchType == 1 && compare < 0 && (string.IsNullOrEmpty(bestText) || string.Compare(text, bestText, StringComparison.OrdinalIgnoreCase) < 0))
                                        || (searchType == -1 && compare > 0 && (string.IsNullOrEmpty(bestText) || string.Compare(text, bestText, StringComparison.OrdinalIgnoreCase) > 0)))
                                    {
                                        bestText = text;
                                        bestRow = at - block.b + block.c;
                                    }
                                }
                                break;
                            case ValueFlags.Logical:
                                {
                                    bool target = value.Logical;
                                    for (int i = begin; i < stop; i++)
                                    {
                                        int at = forward ? i : stop + begin - 1 - i;
                                        bool flag = Data.LogicalValues[at];
                                        if (flag == value.Logical || (searchType == 1 && flag && !target) || (searchType == -1 && !flag && target))
                                        {
                                            return at - block.b + block.c;
                                        }
                                    }
                                    break;
                                }
                            // User objects match only for exact searches with a target that
                            // resolves; otherwise the search ends with -1 at once.
                            case ValueFlags.UserDefined:
                                {
                                    object target = this.ResolveUserObject(value);
                                    if (target == null)
                                    {
                                        return -1;
                                    }
                                    if (searchType != 0)
                                    {
                                        return -1;
                                    }
                                    for (int i = begin; i < stop; i++)
                                    {
                                        int at = forward ? i : stop + begin - 1 - i;
                                        int id = Data.UserDefinedIds[at];
                                        if (ValuesEqual(this.GetUserObject(id, false), target))
                                        {
                                            return at - block.b + block.c;
                                        }
                                    }
                                    break;
                                }
                        }
                    }
                    else if (block.iml == ValueFlags.Formula)
                    {
                        int rowBegin = Math.Max(first, block.c);
                        int rowEnd = Math.Min(end, block.e);
                        int found = this.MatchFormulaPosition(value, rowBegin, rowBegin - block.c + block.b, rowEnd - block.c + block.b, searchType, forward);
                        // Any non-negative row from the formula search is returned at once,
                        // including an approximate one for searchType 1 or -1.
                        if (found >= 0)
                        {
                            return found;
                        }
                    }
                    else if (block.iml == ValueFlags.SpillValue)
                    {
                        int rowBegin = Math.Max(first, block.c);
                        int rowEnd = Math.Min(end, block.e);
                        int found = this.MatchSpillPosition(value, rowBegin, rowEnd, searchType, forward);
                        // Likewise for the spill search.
                        if (found >= 0)
                        {
                            return found;
                        }
                    }
                }
                index = forward ? index + 1 : index - 1;
                if (index >= columnIndex.Count || index < 0)
                {
                    if (searchType != 0)
                    {
                        return bestRow;
                    }
                    return -1;
                }
                block = columnIndex[index];
            }
        }

        /// <summary>
        /// Mixed form of FindRegex: text segments are scanned directly, formula and spill segments
        /// are delegated, and the walk stops once segments lie wholly outside the window.
        /// </summary>
        private int FindMixedRegex(Regex text, int first, int end, bool forward = true)
        {
            int index = this.FindStartBlock(first, end, forward, BlockIndex);
            if (index < 0)
            {
                return -1;
            }
            SegmentInfo block = columnIndex[index];
            StringTable stringTable = sharedStrings;
            while (true)
            {
                if (forward && end <= block.c)
                {
                    return -1;
                }
                if (!forward && first >= block.e)
                {
                    return -1;
                }
                if (first < block.e && end > block.c)
                {
                    if (block.iml == ValueFlags.Text)
                    {
                        int begin = Math.Max(first, block.c) - block.c + block.b;
                        for (int stop = Math.Min(end, block.e) - block.c + block.b, i = begin; i < stop; i++)
                        {
                            int at = forward ? i : stop + begin - 1 - i;
                            string str = stringTable.e(Data.TextIds[at]);
                            if (text.IsMatch(str))
                            {
                                return at - block.b + block.c;
                            }
                        }
                    }
                    else if (block.iml == ValueFlags.Formula)
                    {
                        int rowBegin = Math.Max(first, block.c);
                        int rowEnd = Math.Min(end, block.e);
                        int found = this.FindFormulaRegex(text, rowBegin, rowBegin - block.c + block.b, rowEnd - block.c + block.b, forward);
                        if (found >= 0)
                        {
                            return found;
                        }
                    }
                    else if (block.iml == ValueFlags.SpillValue)
                    {
                        int rowBegin = Math.Max(first, block.c);
                        int rowEnd = Math.Min(end, block.e);
                        int found = this.FindSpillRegex(text, rowBegin, rowEnd, forward);
                        if (found >= 0)
                        {
                            return found;
                        }
                    }
                }
                index = forward ? index + 1 : index - 1;
                if (index >= columnIndex.Count || index < 0)
                {
                    return -1;
                }
                block = columnIndex[index];
            }
        }

        /// <summary>
        /// Mixed form of GetValue at relative index i. The segment from Locate is used while it
        /// contains the row; otherwise FindSegment picks one, and a row in a gap or beyond all data
        /// gives the default value.
        /// </summary>
        private CalcValue GetMixedValue(int i)
        {
            CalcValue value = default(CalcValue);
            int row = Context.RawStart + i;
            int index = BlockIndex;
            SegmentInfo dataRange = columnIndex[index];
            if (row >= dataRange.e || row < dataRange.c)
            {
                index = columnIndex.FindSegment(row);
                if (index < 0)
                {
                    return value;
                }
                dataRange = columnIndex[index];
                if (row < dataRange.c)
                {
                    return value;
                }
            }
            int rowInCol = row - dataRange.c + dataRange.b;
            switch (dataRange.iml)
            {
                case ValueFlags.Number:
                    value.Number = Data.NumberValues[rowInCol];
                    break;
                case ValueFlags.Text:
                    ConvertNumberRangeToTextValue(ref value, Data.TextIds[rowInCol]);
                    break;
                case ValueFlags.Logical:
                    value.Logical = Data.LogicalValues[rowInCol];
                    break;
                case ValueFlags.Error:
                    value.Error = Data.ErrorValues[rowInCol];
                    break;
                case ValueFlags.Formula:
                    value = this.ReadCell(index, row, rowInCol);
                    break;
                case ValueFlags.SpillValue:
                    value = this.ReadSpillValue(row);
                    break;
                case ValueFlags.UserDefined:
                    value.UserIndex = Data.UserDefinedIds[rowInCol];
                    break;
            }
            return value;
        }

        /// <summary>
        /// Walks segments from BlockIndex while they start no later than EndRow and, once an error
        /// is known, before its row. Error segments report the value in their first slot with their
        /// c as the row; formula segments are checked only over their overlap with the range, and
        /// spill segments over their whole length.
        /// </summary>
        public bool HasMixedError(ref CalcError errorValue, ref int errorRow)
        {
            int index = BlockIndex;
            var dataRange = columnIndex[index];
            do
            {
                if (dataRange.iml == ValueFlags.Error)
                {
                    if (errorValue == CalcError.None || dataRange.c < errorRow)
                    {
                        errorValue = Data.ErrorValues[dataRange.b];
                        errorRow = dataRange.c;
                        return true;
                    }
                }
                else if (dataRange.iml == ValueFlags.Formula)
                {
                    int rowFirst = Math.Max(dataRange.c, Context.StartRow);
                    int rowCount = Math.Min(dataRange.e, Context.EndRow + 1) - rowFirst;
                    if (HasErrorInRange(index, rowFirst, dataRange.b + rowFirst - dataRange.c, rowCount, ref errorValue, ref errorRow))
                        return true;
                }
                else if (dataRange.iml == ValueFlags.SpillValue && HasSpillError(dataRange.c, dataRange.d, ref errorValue, ref errorRow))
                {
                    return true;
                }
                index++;
                if (index >= columnIndex.Count)
                    break;
                dataRange = columnIndex[index];
            }
            while (dataRange.c <= Context.EndRow && (errorValue == CalcError.None || dataRange.c < errorRow));
            return false;
        }

        /// <summary>
        /// Yields the next value of a Mixed read, reading the current segment by curColType and
        /// moving on to later segments when it runs out. It returns false when the list ends or the
        /// next segment begins after EndRow.
        /// </summary>
        public bool NextMixedValue(out CalcValue value)
        {
            value = default(CalcValue);

            while (true)
            {
                if (cursorRow < rowLimit_end)
                {
                    switch (curColType)
                    {
                        case ValueFlags.Number:
                            value.Number = Data.NumberValues[cursorRow];
                            cursorRow++;
                            return true;
                        case ValueFlags.Text:
                            ConvertNumberRangeToTextValue(ref value, Data.TextIds[cursorRow]);
                            cursorRow++;
                            return true;
                        case ValueFlags.Logical:
                            value.Logical = Data.LogicalValues[cursorRow];
                            cursorRow++;
                            return true;
                        case ValueFlags.Error:
                            value.Error = Data.ErrorValues[cursorRow];
                            cursorRow++;
                            return true;
                        case ValueFlags.UserDefined:
                            value.UserIndex = Data.UserDefinedIds[cursorRow];
                            cursorRow++;
                            return true;
                        case ValueFlags.Formula:
                            if (NextFormulaValue(out value))
                                return true;
                            break;
                        case ValueFlags.SpillValue:
                            if (this.NextSpillValue(out value))
                                return true;
                            break;
                    }
                }
                // The current segment is exhausted: move to the next one from its first slot b.
                // Example: c=40, e=60, b=12 and EndRow 49 give slots 12 to 21.
                cursorBlock++;
                if (cursorBlock >= columnIndex.Count)
                    return false;
                var dataRange = columnIndex[cursorBlock];
                if (dataRange.c > Context.EndRow)
                    break;
                cursorRow = dataRange.b;
                rowLimit_end = Math.Min(dataRange.e, Context.EndRow + 1) - dataRange.c + dataRange.b;
                curColType = dataRange.iml;
            }
            return false;
        }

        /// <summary>
        /// Numbers-only form of NextMixedValue.
        /// </summary>
        public bool NextMixedNumber(out double v)
        {
            v = 0;
            while (true)
            {
                if (cursorRow < rowLimit_end)
                {
                    switch (curColType)
                    {
                        case ValueFlags.Number:
                            v = Data.NumberValues[cursorRow];
                            cursorRow++;
                            return true;
                        case ValueFlags.Formula:
                            if (NextFormulaNumber(out v))
                                return true;
                            break;
                        case ValueFlags.SpillValue:
                            if (this.NextSpillNumber(out v))
                                return true;
                            break;
                    }
                }
                SegmentInfo dataRange;
                // Segments that cannot hold numbers are skipped before their rows are considered.
                do
                {
                    cursorBlock++;
                    if (cursorBlock >= columnIndex.Count)
                        return false;

                    dataRange = columnIndex[cursorBlock];
                }
                while (dataRange.iml != ValueFlags.Number && dataRange.iml != ValueFlags.Formula && dataRange.iml != ValueFlags.SpillValue);

                if (dataRange.c > Context.EndRow)
                    break;

                cursorRow = dataRange.b;
                rowLimit_end = Math.Min(dataRange.e, Context.EndRow + 1) - dataRange.c + dataRange.b;
                curColType = dataRange.iml;
            }

            return false;
        }

        /// <summary>
        /// Mixed form of AccumulateSpan over absolute rows from firstRow: number segments are
        /// summed in full, and formula and spill segments are delegated over their overlap. An
        /// overlapping error segment records its error when it lies before errorRow and then ends
        /// the whole walk, so later segments are not summed.
        /// </summary>
        private void AccumulateMixed(ref CalcError errorValue, ref int errorRow, int firstRow, int count, ref double valSum, ref int cnt)
        {
            int num = columnIndex.FindSegment(firstRow);
            if (num < 0)
            {
                return;
            }
            var column = columnIndex[num];
            int lastRow = firstRow + count;
            if (firstRow < column.c)
            {
                firstRow = column.c;
            }

            while (firstRow < lastRow)
            {
                if (column.iml == ValueFlags.Error || column.iml == ValueFlags.Number || column.iml == ValueFlags.Formula || column.iml == ValueFlags.SpillValue)
                {
                    var row = firstRow - column.c + column.b;
                    var er = Math.Min(column.e, lastRow);
                    var rowLast = er - column.c + column.b;
                    if (column.iml == ValueFlags.Error)
                    {
                        var row2 = row;
                        if (row2 < rowLast)
                        {
                            if (firstRow < errorRow)
                            {
                                errorValue = Data.ErrorValues[row2];
                                errorRow = firstRow;
                            }

                            return;
                        }
                    }

                    if (column.iml == ValueFlags.Number)
                    {
                        for (var i = row; i < rowLast; ++i)
                        {
                            valSum = valSum + Data.NumberValues[i];
                        }
                        cnt += rowLast - row;
                    }
                    else if (column.iml == ValueFlags.Formula)
                    {
                        AccumulateFormula(ref errorValue, ref errorRow, num, firstRow, row, er - firstRow, ref valSum, ref cnt);
                    }
                    else if (column.iml == ValueFlags.SpillValue)
                    {
                        AccumulateSpill(ref errorValue, ref errorRow, num, firstRow, row, er - firstRow, ref valSum, ref cnt);
                    }
                }

                num++;

                if (num >= columnIndex.Count)
                {
                    return;
                }

                column = columnIndex[num];
                firstRow = column.c;
            }
        }

        /// <summary>
        /// Mixed maximum over count rows from relative index start, beginning at the segment from
        /// Locate. An error segment, or a user value for which SheetInfo.wy is true, sets
        /// errorValue unconditionally and ends with 0; other types merge into the NaN-aware
        /// maximum.
        /// </summary>
        private double MaxMixed(ref CalcError errorValue, int start, int count, bool isTextError)
        {
            double v = double.NaN;

            int index = BlockIndex;
            var dataRange = columnIndex[index];
            var firstRow = Context.RawStart + start;
            var beyondLastRow = firstRow + count;
            if (firstRow < dataRange.c)
                firstRow = dataRange.c;

            while (firstRow < beyondLastRow)
            {
                int inColIndex = firstRow - dataRange.c + dataRange.b;
                int rowEnd = Math.Min(dataRange.e, beyondLastRow);
                int inColEnd = rowEnd - dataRange.c + dataRange.b;

                if (dataRange.iml == ValueFlags.Error)
                {
                    errorValue = Data.ErrorValues[inColIndex];
                    return 0;
                }

                if (dataRange.iml == ValueFlags.Number)
                {
                    if (double.IsNaN(v))
                        v = double.MinValue;
                    for (int i = inColIndex; i < inColEnd; i++)
                    {
                        double data = Data.NumberValues[i];
                        if (v < data)
                            v = data;
                    }
                }
                else if (dataRange.iml == ValueFlags.Text)
                {
                    if (isTextError)
                    {
                        if (double.IsNaN(v) || v < 0)
                            v = 0;
                    }
                }
                else if (dataRange.iml == ValueFlags.Logical)
                {
                    if (isTextError)
                    {
                        // Under isTextError a TRUE raises the maximum to at least 1 and stops the
                        // segment's scan; each FALSE before it raises it to at least 0.
                        if (double.IsNaN(v))
                            v = double.MinValue;
                        for (int i = inColIndex; i < inColEnd; i++)
                        {
                            if (Data.LogicalValues[i])
                            {
                                if (v < 1)
                                    v = 1;
                                break;
                            }
                            else
                            {
                                if (v < 0)
                                {
                                    v = 0;
                                }
                            }
                        }
                    }
                }
                else if (dataRange.iml == ValueFlags.Formula)
                {
                    double curV = MaxFormula(ref errorValue, index, firstRow, inColIndex, rowEnd - firstRow, isTextError);
                    if (!double.IsNaN(curV) && (double.IsNaN(v) || v < curV))
                        v = curV;
                }
                else if (dataRange.iml == ValueFlags.SpillValue)
                {
                    double curV = MaxSpill(ref errorValue, firstRow, rowEnd - firstRow, isTextError);
                    if (!double.IsNaN(curV) && (double.IsNaN(v) || v < curV))
                        v = curV;
                }
                else if (dataRange.iml == ValueFlags.UserDefined)
                {
                    int obj = Data.UserDefinedIds[inColIndex];
                    if (((RangeReference)Context).SheetInfo.wy(obj))
                    {
                        errorValue = CalcError.Value;
                        return 0;
                    }
                }
                index++;
                if (index >= columnIndex.Count)
                {
                    break;
                }
                dataRange = columnIndex[index];
                firstRow = dataRange.c;
            }
            return v;
        }

        /// <summary>
        /// Mixed minimum, mirroring MaxMixed with the comparisons reversed.
        /// </summary>
        private double MinMixed(ref CalcError errorValue, int start, int count, bool isTextError)
        {
            double v = double.NaN;

            int index = BlockIndex;
            var dataRange = columnIndex[index];
            var firstRow = Context.RawStart + start;
            var beyondLastRow = firstRow + count;
            if (firstRow < dataRange.c)
                firstRow = dataRange.c;

            while (firstRow < beyondLastRow)
            {
                int inColIndex = firstRow - dataRange.c + dataRange.b;
                int rowEnd = Math.Min(dataRange.e, beyondLastRow);
                int inColEnd = rowEnd - dataRange.c + dataRange.b;

                if (dataRange.iml == ValueFlags.Error)
                {
                    errorValue = Data.ErrorValues[inColIndex];
                    return 0;
                }

                if (dataRange.iml == ValueFlags.Number)
                {
                    if (double.IsNaN(v))
                        v = double.MaxValue;
                    for (int i = inColIndex; i < inColEnd; i++)
                    {
                        double data = Data.NumberValues[i];
                        if (v > data)
                            v = data;
                    }
                }
                else if (dataRange.iml == ValueFlags.Text)
                {
                    if (isTextError)
                    {
                        if (double.IsNaN(v))
                            v = 0;
                        else if (v > 0)
                            v = 0;
                    }
                }
                else if (dataRange.iml == ValueFlags.Logical)
                {
                    if (isTextError)
                    {
                        if (double.IsNaN(v))
                            v = double.MaxValue;
                        // Scanning is needed only while the minimum is above 0; a TRUE can lower
                        // it to 1 and a FALSE gives 0, the lowest possible, and stops.
                        if (v > 0)
                        {
                            for (int i = inColIndex; i < inColEnd; i++)
                            {
                                if (Data.LogicalValues[i])
                                {
                                    if (v > 1)
                                        v = 1;
                                }
                                else
                                {
                                    v = 0;
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (dataRange.iml == ValueFlags.Formula)
                {
                    double curV = MinFormula(ref errorValue, index, firstRow, inColIndex, rowEnd - firstRow, isTextError);
                    if (!double.IsNaN(curV) && (double.IsNaN(v) || v > curV))
                        v = curV;
                }
                else if (dataRange.iml == ValueFlags.SpillValue)
                {
                    double curV = MinSpill(ref errorValue, firstRow, rowEnd - firstRow, isTextError);
                    if (!double.IsNaN(curV) && (double.IsNaN(v) || v > curV))
                        v = curV;
                }
                else if (dataRange.iml == ValueFlags.UserDefined)
                {
                    int obj = Data.UserDefinedIds[inColIndex];
                    if (((RangeReference)Context).SheetInfo.wy(obj))
                    {
                        errorValue = CalcError.Value;
                        return 0;
                    }
                }
                index++;
                if (index >= columnIndex.Count)
                {
                    break;
                }
                dataRange = columnIndex[index];
                firstRow = dataRange.c;
            }
            return v;
        }

        /// <summary>
        /// Resolves id through sharedStrings.e and parses it with format by
        /// ValueConverter.TryParseNumberOrError, which is also given errorValue.
        /// </summary>
        private bool ConvertStringToNumberRange(ref CalcError errorValue, int id, out double v, FormatContext format)
        {
            string s = sharedStrings.e(id);
            return ValueConverter.TryParseNumberOrError(ref errorValue, s, out v, format);
        }

        /// <summary>
        /// Looks up the rows holding value in absolute rows rowFirst to rowLast through Data's
        /// range lookups; only string and double values are supported, and any other type gives
        /// null.
        /// </summary>
        internal CellRefSet FindRangesByValue(int rowFirst, int rowLast, object value)
        {
            string text = value as string;
            if (text != null)
            {
                return Data.GetStringRanges(rowFirst, rowLast, text);
            }
            if (value is double)
            {
                double val = (double)value;
                return Data.GetNumberRanges(rowFirst, rowLast, val);
            }

            return null;
        }

        /// <summary>
        /// Index lookup for value through Data; only string and double values are supported, and
        /// any other type gives null.
        /// </summary>
        internal int? FindIndexByValue(int rowFirst, int rowLast, object value)
        {
            string text = value as string;
            if (text != null)
            {
                return Data.FindStringIndex(rowFirst, rowLast, text);
            }
            if (value is double)
            {
                double val = (double)value;
                return Data.FindNumberIndex(rowFirst, rowLast, val);
            }

            return null;
        }
    }
}
