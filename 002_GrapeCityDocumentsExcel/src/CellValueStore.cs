using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class CellValueStore
    {
        /// <summary>
        /// The six value arrays hold packed slots for each kind of value. A run never stores its
        /// values itself; it points at a slot in the array for its kind, so each array must stay in
        /// the row order of the runs of that kind.
        /// </summary>
        internal double[] NumberValues;
        internal int[] TextIds;
        internal int[] UserDefinedIds;
        internal BitArray LogicalValues;
        internal CalcError[] ErrorValues;
        internal CellValue3[] FormulaValues;

        /// <summary>
        /// Runs are kept sorted by row and never overlap. Every mutator below relies on that order
        /// to binary-search, merge neighbours and shift slot offsets.
        /// </summary>
        private SegmentInfo[] runs;

        internal int NumberCount;
        internal int TextCount;

        internal int UserDefinedCount;

        internal int LogicalCount;
        internal int ErrorCount;
        internal int FormulaCount;

        private int runCount;

        /// <summary>
        /// Cache of the last run index FindRunIndex returned. It may run past RunCount, and
        /// FindRunIndex clamps it before use.
        /// </summary>
        internal int lastRunIndex; //用于缓存上次查询的区段
        internal int version;

        internal bool modified;

        /// <summary>
        /// Rows covered by a spilled array result. When this set is non-empty, EffectiveRuns layers
        /// them over the stored runs as SpillValue runs.
        /// </summary>
        private CellRefSet overlayRows;

        public Worksheet4 Sheet { get; set; }

        public SegmentInfo[] Runs
        {
            get { return runs; }
            // Replacing the run array drops both cached span lists, because they were built from
            // the old array.
            set
            {
                runs = value;

                baseRuns = null;
                effectiveRuns = null;
            }
        }
        public int RunCount
        {
            get { return runCount; }
            set
            {
                // Only a real change drops the caches. Repeated writes of the same count keep the
                // cached span lists.
                if (runCount != value)
                {
                    runCount = value;

                    baseRuns = null;
                    effectiveRuns = null;
                }
            }
        }

        private SpanList baseRuns;

        public SpanList BaseRuns
        {
            // Built lazily and reused until Runs or RunCount changes.
            get
            {
                if (baseRuns == null)
                {
                    baseRuns = new SpanList(this);
                }
                return baseRuns;
            }
        }

        private SpanList effectiveRuns;

        public SpanList EffectiveRuns
        {
            get
            {
                if (effectiveRuns == null)
                {
                    // With no overlay rows the effective view is the base view itself, and no copy
                    // is built.
                    if (overlayRows != null && overlayRows.SpanCount > 0)
                    {
                        effectiveRuns = BuildEffectiveRuns();
                    }
                    else
                    {
                        effectiveRuns = BaseRuns;
                    }
                }
                return effectiveRuns;
            }
        }
        private int? storeIndex;
        public int StoreIndex
        {
            // Without an explicit index, the position is looked up in the sheet's column list on
            // every read.
            get => storeIndex ?? Sheet.Columns.IndexOf(this);
            set => storeIndex = value;
        }

        public int LastEnd
        {
            get
            {
                if (IsEmpty)
                    return 0;
                // With no runs, Runs may be null, so the empty check above must come first.
                return Runs[RunCount - 1].e;
            }
        }
        public bool IsEmpty
        {
            get { return RunCount == 0; }
        }

        /// <summary>
        /// Returns a cached list when only the overlay or nothing applies. When spill rows must
        /// also be merged in, a fresh list is built on each call and is not cached.
        /// </summary>
        public SpanList GetRuns(bool ignoreOverlay = false, bool includeSpill = false)
        {
            bool useOverlay = !ignoreOverlay && overlayRows != null && overlayRows.SpanCount > 0;

            bool useSpill = false;
            if (includeSpill)
            {
                var spillInfo = Sheet.SpillStore.GetOccupiedRegion();
                // The range tested is the whole column: one column wide and 1048576 rows tall.
                if (spillInfo != null && !spillInfo.j && spillInfo.r(new CellRange5(0, StoreIndex, CalcOperand.MaxRows, 1)))
                    useSpill = true;
            }

            if (!useOverlay && !useSpill)
                return BaseRuns;
            if (useOverlay && !useSpill)
                return EffectiveRuns;
            // This path is reached only when spill is requested and applies, with or without the
            // overlay.
            return BuildEffectiveRuns(ignoreOverlay, includeSpill);
        }

        /// <summary>
        /// Merges the stored runs with overlay and spill rows into one sorted list. Rows tagged 2
        /// become SpillValue runs with no backing slots. Rows tagged 1 keep the kind and slot
        /// offset of the stored run they overlap.
        /// </summary>
        private SpanList BuildEffectiveRuns(bool ignoreOverlay = false, bool includeSpill = false)
        {
            AnchorCollection<int> ranges = new AnchorCollection<int>();
            for (int i = 0; i < RunCount; i++)
            {
                SegmentInfo run = Runs[i];
                // Every stored run is registered with tag 1, so the merge below can clip runs
                // against these ranges.
                ranges.SetValue(run.c, run.d, 1);
            }
            if (includeSpill)
            {
                CellRefSet spillRows = null;
                var spillInfo = Sheet.SpillStore.GetOccupiedRegion();
                if (spillInfo != null && !spillInfo.j)
                {
                    foreach (CellRun cellRun in spillInfo)
                    {
                        // Only a spill whose column span contains this column contributes rows. If
                        // several do, the last match wins.
                        if (cellRun.ivk <= StoreIndex && cellRun.ivl > StoreIndex && cellRun.e != null && cellRun.e.SpanCount > 0)
                        {
                            spillRows = cellRun.e.ae();
                        }
                    }
                }
                if (spillRows != null)
                {
                    ranges.ClearSpans(spillRows);
                }
            }
            if (!ignoreOverlay && overlayRows != null)
            {
                // Overlay rows are added with tag 2, which the loop below turns into SpillValue
                // runs.
                ranges.SetValues(overlayRows.ae(), 2);
            }
            List<SegmentInfo> result = new List<SegmentInfo>();
            int runIndex = 0;
            int rangeIndex = 0;
            // Two-pointer walk over stored runs and merged ranges, both sorted by row. The pointer
            // that ends first advances; when both end on the same row, both advance.
            while (runIndex < RunCount && rangeIndex < ranges.RunCount)
            {
                SegmentInfo run = Runs[runIndex];
                RangeEntry<int> range = ranges[rangeIndex];
                if (range.ivb == 2)
                {
                    SegmentInfo spill = new SegmentInfo
                    {
                        iml = ValueFlags.SpillValue,
                        c = range.iuz,
                        d = range.d
                    };
                    result.Add(spill);
                    rangeIndex++;
                }
                else
                {
                    int max = Math.Max(run.c, range.iuz);
                    // The overlap of the run and the range is [max, min). It is empty when min <=
                    // max, and then nothing is emitted.
                    int min = Math.Min(run.e, range.iva);
                    if (min > max)
                    {
                        SegmentInfo part = new SegmentInfo
                        {
                            iml = run.iml,
                            c = max,
                            d = min - max
                        };
                        // Keeps the slot offset consistent after clipping. For example, a run at
                        // row 10 with slot 4, clipped to start at row 13, gets slot 7.
                        part.b = run.b - run.c + part.c;
                        result.Add(part);
                    }
                    if (run.e < range.iva)
                    {
                        runIndex++;
                    }
                    else if (run.e > range.iva)
                    {
                        rangeIndex++;
                    }
                    else
                    {
                        runIndex++;
                        rangeIndex++;
                    }
                }
            }
            // Ranges left after the stored runs are exhausted can only be overlay or spill rows,
            // so they are all emitted as SpillValue.
            if (rangeIndex < ranges.RunCount)
            {
                for (int i = rangeIndex; i < ranges.RunCount; i++)
                {
                    RangeEntry<int> range = ranges[i];
                    SegmentInfo spill = new SegmentInfo
                    {
                        iml = ValueFlags.SpillValue,
                        c = range.iuz,
                        d = range.d
                    };
                    result.Add(spill);
                }
            }
            return new SpanList(result.ToArray());
        }
        /// <summary>
        /// Returns a typed view over the run containing the row. On a miss it returns null, and
        /// start/end describe the empty gap around the row: from the previous run's end up to the
        /// next run's start, or to int.MaxValue past the last run.
        /// </summary>
        public ValueArrayBase GetRunAt(int row, out int start, out int end)
        {
            SpanList spans = EffectiveRuns;
            start = 0;
            end = int.MaxValue;
            int index = spans.FindSegment(row);
            if (index < 0)
            {
                // Past the last run, the gap starts where the last run ends.
                if (spans.Count > 0)
                    start = spans[spans.Count - 1].e;
                return null;
            }
            SegmentInfo run = spans[index];
            // The row falls before the located run, so it sits in a gap. The gap ends where that
            // run starts.
            if (row < run.c)
            {
                if (index > 0)
                    start = spans[index - 1].e;
                end = run.c;
                return null;
            }
            start = run.c;
            end = run.e;

            switch (run.iml)
            {
                case ValueFlags.Number:
                    // The last argument turns a row into a slot index: slot = row + (run.b -
                    // run.c).
                    return new DoubleValueArray(run.c, run.e, NumberValues, run.b - run.c);
                case ValueFlags.Text:
                    return new StringTableArray(run.c, run.e, TextIds, run.b - run.c);
                case ValueFlags.Logical:
                    return new BoolValueArray(run.c, run.e, LogicalValues, run.b - run.c);
                case ValueFlags.Error:
                    return new CalcErrorArray(run.c, run.e, ErrorValues, run.b - run.c);
                case ValueFlags.Formula:
                    return new CellValueArray(run.c, run.e, FormulaValues, run.b - run.c);
                case ValueFlags.SpillValue:
                    // Spill runs have no stored slots, so this view reads the values through the
                    // store itself.
                    return new FormulaResultArray(this, run.c, run.e);
                case ValueFlags.UserDefined:
                    return new LookupValueArray(run.c, run.e, UserDefinedIds, run.b - run.c);
                default:
                    break;
            }

            return null;
        }

        /// <summary>
        /// Opens count empty rows at the given row by moving later runs down. A run that straddles
        /// the row is split in two, and both halves keep pointing into the same slots, so no value
        /// array moves.
        /// </summary>
        public void InsertSpace(int row, int count)
        {
            int index = FindRunIndex(row);
            // Nothing is stored at or after the row, so there is nothing to move.
            if (index < 0)
                return;

            SegmentInfo run = Runs[index];
            // The row is at or before this run, so only row positions shift and no split is
            // needed.
            if (row <= run.c)
            {
                for (int i = index; i < RunCount; i++)
                {
                    run = Runs[i];
                    run.c += count;
                    Runs[i] = run;
                }
                return;
            }

            // The split adds one run, so one free entry must exist before Array.Copy shifts the
            // tail.
            if (RunCount == Runs.Length)
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);

            SegmentInfo tail = run;

            run.d = row - run.c;
            tail.c = row + count;
            // The tail half's slots begin right after the head half's slots. For example, a run of
            // 10 rows split after 3 rows gives a tail with slot b+3 and length 7.
            tail.b += run.d;
            tail.d -= run.d;
            Array.Copy(Runs, index, Runs, index + 1, RunCount - index);
            Runs[index] = run;
            Runs[index + 1] = tail;
            RunCount++;
            // The two halves are already placed; only the runs after them need their rows moved.
            for (int i = index + 2; i < RunCount; i++)
            {
                run = Runs[i];
                run.c += count;
                Runs[i] = run;
            }
        }

        /// <summary>
        /// Expands one boolean into a per-row array, so fills share the write path of bulk sets.
        /// </summary>
        internal void FillLogical(int row, int count, bool value)
        {
            BitArray bitArray = new BitArray(count);
            for (int i = 0; i < count; i++)
            {
                bitArray[i] = value;
            }
            SetLogicalValues(row, count, bitArray, 0);
        }

        /// <summary>
        /// Writes count booleans starting at the row, replacing whatever kinds were there, and
        /// keeps the other kinds' slot arrays compact. The Number, Text, Error, UserDefined and
        /// Formula setters below follow the same steps.
        /// </summary>
        internal void SetLogicalValues(int row, int count, BitArray values, int sourceIndex)
        {
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                // Fast path: the write starts inside or right at the end of a trailing run of the
                // same kind. The values are written in place and the run is extended; no other run
                // or array moves. The run must be the last one, because growing it could otherwise
                // overlap the next run.
                if (last.iml == ValueFlags.Logical && (row >= last.c && row <= last.e))
                {
                    int offset = row - last.c + last.b;
                    WriteLogicalValues(offset, count, values, sourceIndex);
                    // New length = max(row+count, old end) - run start. For example, a run at rows
                    // 5..8 written at row 7 with count 4 becomes rows 5..11.
                    Runs[RunCount - 1].d = Math.Max(row + count, last.e) - last.c;
                    return;
                }
            }
            int valueIndex = 0;
            int runIndex = FindRunIndex(row);
            // The row lies beyond every run, so the values go at the end of the array and a new
            // trailing run is appended.
            if (runIndex < 0)
            {
                valueIndex = InsertLogicalValues(-1, runIndex, row, count, values, sourceIndex);
                AppendRun(row, valueIndex, count, ValueFlags.Logical);
                return;
            }
            int numberStart = -1;
            int numberDelta = 0;
            int textStart = -1;
            int textDelta = 0;
            int userStart = -1;
            int userDelta = 0;
            int logicalStart = -1;
            int logicalDelta = 0;
            int errorStart = -1;
            int errorDelta = 0;
            int formulaStart = -1;
            int formulaDelta = 0;
            int nextRun = -1;
            // The whole write falls in the gap before this run. Fresh slots are inserted before
            // the run's own slots, and the negative delta later moves same-kind offsets up by
            // count.
            if (Runs[runIndex].c >= row + count)
            {
                valueIndex = InsertLogicalValues(-1, runIndex, row, count, values, sourceIndex);
                logicalDelta -= count;
                nextRun = runIndex;
            }
            else
            {
                // Measures how many slots of each kind the overwritten rows own. Those counts
                // (positive deltas) are removed from each array; the new kind's delta is then made
                // more negative by count, so the same call opens room for the new values.
                MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberDelta, out textStart, out textDelta, out userStart, out userDelta, out logicalStart, out logicalDelta, out errorStart, out errorDelta, out formulaStart, out formulaDelta);
                if (logicalStart < 0)
                {
                    // No run of this kind was overwritten, so the insertion slot is found from the
                    // nearest run of this kind.
                    logicalStart = FindValueIndex(runIndex, row, ValueFlags.Logical);
                }
                logicalDelta -= count;
                // Must run before the values are written, because it shifts the arrays that
                // valueIndex points into.
                AdjustValueArrays(numberStart, numberDelta, textStart, textDelta, userStart, userDelta, logicalStart, logicalDelta, errorStart, errorDelta, formulaStart, formulaDelta);
                valueIndex = logicalStart;
                for (int i = valueIndex; i < valueIndex + count; i++)
                {
                    LogicalValues[i] = values[sourceIndex + i - valueIndex];
                }
            }
            SegmentInfo segment = default(SegmentInfo);
            segment.iml = ValueFlags.Logical;
            segment.c = row;
            segment.b = valueIndex;
            segment.d = count;
            // MergeRun places the new run and joins it with same-kind neighbours. It returns the
            // first run index whose slot offsets still need the deltas applied, or -1 when none
            // do.
            int shiftFrom = MergeRun(segment, runIndex, nextRun);
            if (shiftFrom >= 0)
            {
                // Applying the deltas keeps later runs pointing at the right slots after the
                // arrays shrank or grew.
                ShiftOffsets(shiftFrom, numberDelta, textDelta, userDelta, logicalDelta, errorDelta, formulaDelta);
            }
        }

        internal void FillNumber(int row, int count, double value)
        {
            double[] array = new double[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = value;
            }
            SetNumbers(row, count, array, 0);
        }

        internal void SetNumbers(int row, int count, double[] values, int sourceIndex)
        {
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.iml == ValueFlags.Number && (row >= last.c && row <= last.e))
                {
                    int offset = row - last.c + last.b;
                    WriteNumberValues(offset, count, values, sourceIndex);
                    Runs[RunCount - 1].d = Math.Max(row + count, last.e) - last.c;
                    return;
                }
            }
            int valueIndex = 0;
            int runIndex = FindRunIndex(row);
            if (runIndex < 0)
            {
                valueIndex = InsertNumberValues(-1, runIndex, row, count, values, sourceIndex);
                AppendRun(row, valueIndex, count, ValueFlags.Number);
                return;
            }
            int numberStart = -1;
            int numberDelta = 0;
            int textStart = -1;
            int textDelta = 0;
            int userStart = -1;
            int userDelta = 0;
            int logicalStart = -1;
            int logicalDelta = 0;
            int errorStart = -1;
            int errorDelta = 0;
            int formulaStart = -1;
            int formulaDelta = 0;
            int nextRun = -1;
            if (Runs[runIndex].c >= row + count)
            {
                valueIndex = InsertNumberValues(-1, runIndex, row, count, values, sourceIndex);
                numberDelta -= count;
                nextRun = runIndex;
            }
            else
            {
                MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberDelta, out textStart, out textDelta, out userStart, out userDelta, out logicalStart, out logicalDelta, out errorStart, out errorDelta, out formulaStart, out formulaDelta);
                if (numberStart < 0)
                {
                    numberStart = FindValueIndex(runIndex, row, ValueFlags.Number);
                }
                numberDelta -= count;
                AdjustValueArrays(numberStart, numberDelta, textStart, textDelta, userStart, userDelta, logicalStart, logicalDelta, errorStart, errorDelta, formulaStart, formulaDelta);
                valueIndex = numberStart;
                Array.Copy(values, sourceIndex, NumberValues, valueIndex, count);
            }
            SegmentInfo segment = default(SegmentInfo);
            segment.iml = ValueFlags.Number;
            segment.c = row;
            segment.b = valueIndex;
            segment.d = count;
            int shiftFrom = MergeRun(segment, runIndex, nextRun);
            if (shiftFrom >= 0)
            {
                ShiftOffsets(shiftFrom, numberDelta, textDelta, userDelta, logicalDelta, errorDelta, formulaDelta);
            }
        }

        internal void FillText(int row, int count, int textId)
        {
            int[] array = new int[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = textId;
            }
            SetTextIds(row, count, array, 0);
        }

        internal void SetTextIds(int row, int count, int[] values, int sourceIndex)
        {
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.iml == ValueFlags.Text && (row >= last.c && row <= last.e))
                {
                    int offset = row - last.c + last.b;
                    WriteTextValues(offset, count, values, sourceIndex);
                    Runs[RunCount - 1].d = Math.Max(row + count, last.e) - last.c;
                    return;
                }
            }
            int valueIndex = 0;
            int runIndex = FindRunIndex(row);
            if (runIndex < 0)
            {
                valueIndex = InsertTextValues(-1, runIndex, row, count, values, sourceIndex);
                AppendRun(row, valueIndex, count, ValueFlags.Text);
                return;
            }
            int numberStart = -1;
            int numberDelta = 0;
            int textStart = -1;
            int textDelta = 0;
            int userStart = -1;
            int userDelta = 0;
            int logicalStart = -1;
            int logicalDelta = 0;
            int errorStart = -1;
            int errorDelta = 0;
            int formulaStart = -1;
            int formulaDelta = 0;
            int nextRun = -1;
            if (Runs[runIndex].c >= row + count)
            {
                valueIndex = InsertTextValues(-1, runIndex, row, count, values, sourceIndex);
                textDelta -= count;
                nextRun = runIndex;
            }
            else
            {
                MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberDelta, out textStart, out textDelta, out userStart, out userDelta, out logicalStart, out logicalDelta, out errorStart, out errorDelta, out formulaStart, out formulaDelta);
                if (textStart < 0)
                {
                    textStart = FindValueIndex(runIndex, row, ValueFlags.Text);
                }
                textDelta -= count;
                AdjustValueArrays(numberStart, numberDelta, textStart, textDelta, userStart, userDelta, logicalStart, logicalDelta, errorStart, errorDelta, formulaStart, formulaDelta);
                valueIndex = textStart;
                Array.Copy(values, sourceIndex, TextIds, valueIndex, count);
            }
            SegmentInfo segment = default(SegmentInfo);
            segment.iml = ValueFlags.Text;
            segment.c = row;
            segment.b = valueIndex;
            segment.d = count;
            int shiftFrom = MergeRun(segment, runIndex, nextRun);
            if (shiftFrom >= 0)
            {
                ShiftOffsets(shiftFrom, numberDelta, textDelta, userDelta, logicalDelta, errorDelta, formulaDelta);
            }
        }

        internal void FillError(int row, int count, CalcError error)
        {
            CalcError[] array = new CalcError[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = error;
            }
            SetErrors(row, count, array, 0);
        }

        internal void SetErrors(int row, int count, CalcError[] values, int sourceIndex)
        {
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.iml == ValueFlags.Error && (row >= last.c && row <= last.e))
                {
                    int offset = row - last.c + last.b;
                    WriteErrorValues(offset, count, values, sourceIndex);
                    Runs[RunCount - 1].d = Math.Max(row + count, last.e) - last.c;
                    return;
                }
            }
            int valueIndex = 0;
            int runIndex = FindRunIndex(row);
            if (runIndex < 0)
            {
                valueIndex = InsertErrorValues(-1, runIndex, row, count, values, sourceIndex);
                AppendRun(row, valueIndex, count, ValueFlags.Error);
                return;
            }
            int numberStart = -1;
            int numberDelta = 0;
            int textStart = -1;
            int textDelta = 0;
            int userStart = -1;
            int userDelta = 0;
            int logicalStart = -1;
            int logicalDelta = 0;
            int errorStart = -1;
            int errorDelta = 0;
            int formulaStart = -1;
            int formulaDelta = 0;
            int nextRun = -1;
            if (Runs[runIndex].c >= row + count)
            {
                valueIndex = InsertErrorValues(-1, runIndex, row, count, values, sourceIndex);
                errorDelta -= count;
                nextRun = runIndex;
            }
            else
            {
                MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberDelta, out textStart, out textDelta, out userStart, out userDelta, out logicalStart, out logicalDelta, out errorStart, out errorDelta, out formulaStart, out formulaDelta);
                if (errorStart < 0)
                {
                    errorStart = FindValueIndex(runIndex, row, ValueFlags.Error);
                }
                errorDelta -= count;
                AdjustValueArrays(numberStart, numberDelta, textStart, textDelta, userStart, userDelta, logicalStart, logicalDelta, errorStart, errorDelta, formulaStart, formulaDelta);
                valueIndex = errorStart;
                Array.Copy(values, sourceIndex, ErrorValues, valueIndex, count);
            }
            SegmentInfo segment = default(SegmentInfo);
            segment.iml = ValueFlags.Error;
            segment.c = row;
            segment.b = valueIndex;
            segment.d = count;
            int shiftFrom = MergeRun(segment, runIndex, nextRun);
            if (shiftFrom >= 0)
            {
                ShiftOffsets(shiftFrom, numberDelta, textDelta, userDelta, logicalDelta, errorDelta, formulaDelta);
            }
        }

        /// <summary>
        /// Drops the overlay rows and the cached effective view. The base view stays valid because
        /// the stored runs did not change.
        /// </summary>
        internal void ClearOverlay()
        {
            overlayRows = null;
            effectiveRuns = null;
        }

        /// <summary>
        /// Adds rows to the overlay. Only the effective view is rebuilt; the stored runs are
        /// untouched.
        /// </summary>
        internal void AddOverlay(int row, int count)
        {
            if (overlayRows == null)
            {
                overlayRows = new CellRefSet();
            }
            overlayRows.p(row, count);
            effectiveRuns = null;
        }

        /// <summary>
        /// Same steps as SetLogicalValues, but every slot gets the same object id, so no source
        /// array is needed.
        /// </summary>
        internal void FillUserDefined(int row, int count, int value)
        {
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.iml == ValueFlags.UserDefined && (row >= last.c && row <= last.e))
                {
                    int offset = row - last.c + last.b;
                    WriteUserDefinedFill(offset, count, value);
                    Runs[RunCount - 1].d = Math.Max(row + count, last.e) - last.c;
                    return;
                }
            }

            int valueIndex = 0;
            int runIndex = FindRunIndex(row);
            if (runIndex < 0)
            {
                valueIndex = InsertUserDefinedFill(-1, runIndex, row, count, value);
                AppendRun(row, valueIndex, count, ValueFlags.UserDefined);
                return;
            }
            int numberStart = -1;
            int numberDelta = 0;
            int textStart = -1;
            int textDelta = 0;
            int userStart = -1;
            int userDelta = 0;
            int logicalStart = -1;
            int logicalDelta = 0;
            int errorStart = -1;
            int errorDelta = 0;
            int formulaStart = -1;
            int formulaDelta = 0;
            int nextRun = -1;
            if (Runs[runIndex].c >= row + count)
            {
                valueIndex = InsertUserDefinedFill(-1, runIndex, row, count, value);
                userDelta -= count;
                nextRun = runIndex;
            }
            else
            {
                MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberDelta, out textStart, out textDelta, out userStart, out userDelta, out logicalStart, out logicalDelta, out errorStart, out errorDelta, out formulaStart, out formulaDelta);
                if (userStart < 0)
                {
                    userStart = FindValueIndex(runIndex, row, ValueFlags.UserDefined);
                }
                userDelta -= count;
                AdjustValueArrays(numberStart, numberDelta, textStart, textDelta, userStart, userDelta, logicalStart, logicalDelta, errorStart, errorDelta, formulaStart, formulaDelta);
                valueIndex = userStart;
                for (int i = valueIndex; i < valueIndex + count; i++)
                {
                    UserDefinedIds[i] = value;
                }
            }
            SegmentInfo segment = default(SegmentInfo);
            segment.iml = ValueFlags.UserDefined;
            segment.c = row;
            segment.b = valueIndex;
            segment.d = count;
            int shiftFrom = MergeRun(segment, runIndex, nextRun);
            if (shiftFrom >= 0)
            {
                ShiftOffsets(shiftFrom, numberDelta, textDelta, userDelta, logicalDelta, errorDelta, formulaDelta);
            }
        }

        /// <summary>
        /// Same steps as SetLogicalValues, for object ids taken from a source array.
        /// </summary>
        internal void SetUserDefined(int row, int count, int[] values, int sourceIndex)
        {
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.iml == ValueFlags.UserDefined && (row >= last.c && row <= last.e))
                {
                    int offset = row - last.c + last.b;
                    WriteUserDefinedValues(offset, count, values, sourceIndex);
                    Runs[RunCount - 1].d = Math.Max(row + count, last.e) - last.c;
                    return;
                }
            }
            int valueIndex = 0;
            int runIndex = FindRunIndex(row);
            if (runIndex < 0)
            {
                valueIndex = InsertUserDefinedValues(-1, runIndex, row, count, values, sourceIndex);
                AppendRun(row, valueIndex, count, ValueFlags.UserDefined);
                return;
            }
            int numberStart = -1;
            int numberDelta = 0;
            int textStart = -1;
            int textDelta = 0;
            int userStart = -1;
            int userDelta = 0;
            int logicalStart = -1;
            int logicalDelta = 0;
            int errorStart = -1;
            int errorDelta = 0;
            int formulaStart = -1;
            int formulaDelta = 0;
            int nextRun = -1;
            if (Runs[runIndex].c >= row + count)
            {
                valueIndex = InsertUserDefinedValues(-1, runIndex, row, count, values, sourceIndex);
                userDelta -= count;
                nextRun = runIndex;
            }
            else
            {
                MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberDelta, out textStart, out textDelta, out userStart, out userDelta, out logicalStart, out logicalDelta, out errorStart, out errorDelta, out formulaStart, out formulaDelta);
                if (userStart < 0)
                {
                    userStart = FindValueIndex(runIndex, row, ValueFlags.UserDefined);
                }
                userDelta -= count;
                AdjustValueArrays(numberStart, numberDelta, textStart, textDelta, userStart, userDelta, logicalStart, logicalDelta, errorStart, errorDelta, formulaStart, formulaDelta);
                valueIndex = userStart;
                Array.Copy(values, sourceIndex, UserDefinedIds, valueIndex, count);
            }
            SegmentInfo segment = default(SegmentInfo);
            segment.iml = ValueFlags.UserDefined;
            segment.c = row;
            segment.b = valueIndex;
            segment.d = count;
            int shiftFrom = MergeRun(segment, runIndex, nextRun);
            if (shiftFrom >= 0)
            {
                ShiftOffsets(shiftFrom, numberDelta, textDelta, userDelta, logicalDelta, errorDelta, formulaDelta);
            }
        }

        /// <summary>
        /// Inserts count fresh slots at valueIndex and shifts the later slots up. A negative
        /// valueIndex means it should be found from runIndex and row. The first write allocates an
        /// exact-size array and always returns slot 0.
        /// </summary>
        private int InsertUserDefinedValues(int valueIndex, int runIndex, int row, int count, int[] values, int sourceIndex)
        {
            if (UserDefinedIds == null)
            {
                UserDefinedIds = new int[count];
                Array.Copy(values, sourceIndex, UserDefinedIds, 0, count);
                UserDefinedCount = count;
                return 0;
            }
            if (UserDefinedCount + count > UserDefinedIds.Length)
            {
                UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, UserDefinedCount + count);
            }
            if (valueIndex < 0)
            {
                valueIndex = FindValueIndex(runIndex, row, ValueFlags.UserDefined);
            }
            if (valueIndex < UserDefinedCount)
            {
                // Shifts the slots after the insertion point up by count to make room; when
                // inserting at the end there is nothing to move.
                Array.Copy(UserDefinedIds, valueIndex, UserDefinedIds, valueIndex + count, UserDefinedCount - valueIndex);
            }
            Array.Copy(values, sourceIndex, UserDefinedIds, valueIndex, count);
            UserDefinedCount += count;
            return valueIndex;
        }

        /// <summary>
        /// Overwrites slots in place, growing the array and the used count when the write runs past
        /// them. Used only by the trailing-run fast path.
        /// </summary>
        private void WriteUserDefinedValues(int offset, int count, int[] values, int sourceIndex)
        {
            int end = offset + count;
            if (UserDefinedIds == null)
            {
                UserDefinedIds = new int[end];
                Array.Copy(values, sourceIndex, UserDefinedIds, offset, count);
                UserDefinedCount = end;
                return;
            }
            if (end > UserDefinedIds.Length)
            {
                UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, end);
            }
            Array.Copy(values, sourceIndex, UserDefinedIds, offset, count);
            if (end > UserDefinedCount)
            {
                UserDefinedCount = end;
            }
        }

        internal void FillFormulaIds(int row, int count, int formulaId)
        {
            CellValue3[] array = new CellValue3[count];
            for (int i = 0; i < count; i++)
            {
                array[i].ReferenceId = formulaId;
            }
            // Filled formula cells are always marked for recalculation.
            SetFormulaRange(row, count, array, 0, true);
        }

        internal void SetFormula(int row, int count, CellValue3 value)
        {
            CellValue3[] array = new CellValue3[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = value;
            }
            // A value that is already Valid keeps its state; any other state is marked Dirty when
            // it is inserted.
            SetFormulaRange(row, count, array, 0, value.State != CalcState.Valid);
        }

        internal void SetFormulaAt(int row, CellValue3 value, int index)
        {
            // A single-cell form of SetFormulas.
            SetFormulas(row, 1, value, index);
        }

        internal void SetFormulas(int row, int count, CellValue3 value, int index)
        {
            CellValue3[] array = new CellValue3[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = value;
            }
            // This path only appends after the last run and throws if the row is already covered.
            AppendFormulas(row, count, array, 0, index);
        }

        /// <summary>
        /// Same steps as SetLogicalValues, for formula cells. Overwritten cells are always marked
        /// Dirty. markDirty only decides this for slots inserted into a gap or appended.
        /// </summary>
        internal void SetFormulaRange(int row, int count, CellValue3[] values, int sourceIndex, bool markDirty)
        {
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.iml == ValueFlags.Formula && (row >= last.c && row <= last.e))
                {
                    int offset = row - last.c + last.b;
                    // Every slot written by the fast path is marked Dirty, whatever markDirty
                    // says.
                    WriteFormulaValues(offset, count, values, sourceIndex);
                    Runs[RunCount - 1].d = Math.Max(row + count, last.e) - last.c;
                    return;
                }
            }
            int valueIndex = 0;
            int runIndex = FindRunIndex(row);
            if (runIndex < 0)
            {
                valueIndex = InsertFormulaValues(-1, runIndex, row, count, values, sourceIndex, markDirty);
                AppendRun(row, valueIndex, count, ValueFlags.Formula);
                return;
            }
            int numberStart = -1;
            int numberDelta = 0;
            int textStart = -1;
            int textDelta = 0;
            int userStart = -1;
            int userDelta = 0;
            int logicalStart = -1;
            int logicalDelta = 0;
            int errorStart = -1;
            int errorDelta = 0;
            int formulaStart = -1;
            int formulaDelta = 0;
            int nextRun = -1;
            if (Runs[runIndex].c >= row + count)
            {
                valueIndex = InsertFormulaValues(-1, runIndex, row, count, values, sourceIndex, markDirty);
                formulaDelta -= count;
                nextRun = runIndex;
            }
            else
            {
                MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberDelta, out textStart, out textDelta, out userStart, out userDelta, out logicalStart, out logicalDelta, out errorStart, out errorDelta, out formulaStart, out formulaDelta);
                if (formulaStart < 0)
                {
                    formulaStart = FindValueIndex(runIndex, row, ValueFlags.Formula);
                }
                formulaDelta -= count;
                AdjustValueArrays(numberStart, numberDelta, textStart, textDelta, userStart, userDelta, logicalStart, logicalDelta, errorStart, errorDelta, formulaStart, formulaDelta);
                valueIndex = formulaStart;
                Array.Copy(values, sourceIndex, FormulaValues, valueIndex, count);
                for (int i = valueIndex; i < valueIndex + count; i++)
                {
                    FormulaValues[i].State = CalcState.Dirty;
                }
            }
            SegmentInfo segment = default(SegmentInfo);
            segment.iml = ValueFlags.Formula;
            segment.c = row;
            segment.b = valueIndex;
            segment.d = count;
            int shiftFrom = MergeRun(segment, runIndex, nextRun);
            if (shiftFrom >= 0)
            {
                ShiftOffsets(shiftFrom, numberDelta, textDelta, userDelta, logicalDelta, errorDelta, formulaDelta);
            }
        }

        /// <summary>
        /// Opens count run entries at index. On a null array it only allocates and sets RunCount;
        /// the new entries are default and must be filled by the caller.
        /// </summary>
        private void InsertRuns(int index, int count)
        {
            if (index > RunCount)
            {
                // index may equal RunCount, which appends.
                throw new ArgumentOutOfRangeException("index");
            }
            if (Runs == null)
            {
                Runs = new SegmentInfo[count];
                RunCount = count;
                return;
            }
            if (RunCount + count > Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, RunCount + count);
            }
            Array.Copy(Runs, index, Runs, index + count, RunCount - index);
            RunCount += count;
        }

        /// <summary>
        /// Places the segment between run `before` (the run at or after its start) and run `after`
        /// (the first run past its end, or -1). It clips or drops the runs it covers, joins
        /// same-kind neighbours that touch, and returns the first run index still needing slot
        /// shifts, or -1.
        /// </summary>
        private int MergeRun(SegmentInfo segment, int before, int after)
        {
            int result = -1;
            // If the located run starts at or after the segment, it is really the follower, and
            // the predecessor is the run before it.
            if (before >= 0 && Runs[before].c >= segment.c)
            {
                before--;
            }
            // No run lies on either side, so the segment becomes the only run.
            if (before < 0 && after < 0)
            {
                if (Runs == null)
                {
                    Runs = new SegmentInfo[2];
                }
                Runs[0] = segment;
                RunCount = 1;
            }
            else if (before >= 0 && after < 0)
            {
                // A same-kind predecessor that touches or overlaps is extended to cover the
                // segment. Everything after it is dropped, because nothing follows the segment.
                if (Runs[before].e >= segment.c && Runs[before].iml == segment.iml)
                {
                    Runs[before].d = segment.e - Runs[before].c;
                    RunCount = before + 1;
                }
                else
                {
                    if (Runs[before].e > segment.c)
                    {
                        Runs[before].d = segment.c - Runs[before].c;
                    }
                    // The segment must land right after `before`. A slot is made only when
                    // `before` is the last entry; otherwise the entry it overwrites was covered by
                    // the segment.
                    if (before == RunCount - 1)
                    {
                        InsertRuns(before + 1, 1);
                    }
                    Runs[before + 1] = segment;
                    RunCount = before + 2;
                }
            }
            else if (before < 0 && after >= 0)
            {
                // Nothing precedes the segment. A same-kind follower that touches takes over its
                // start row and slot.
                if (Runs[after].c <= segment.e && Runs[after].iml == segment.iml)
                {
                    Runs[after].d = Runs[after].e - segment.c;
                    Runs[after].c = segment.c;
                    Runs[after].b = segment.b;
                }
                else
                {
                    // The follower partly overlaps the segment, so its head is cut off. Its slot
                    // is recomputed from its slot end so the surviving rows keep their slots.
                    if (Runs[after].c < segment.e)
                    {
                        int remaining = Runs[after].e - segment.e;
                        Runs[after].c = segment.e;
                        Runs[after].b = Runs[after].f - remaining;
                        Runs[after].d = remaining;
                    }
                    if (after == 0)
                    {
                        InsertRuns(0, 1);
                    }
                    else
                    {
                        after--;
                    }
                    Runs[after] = segment;
                }
                // Runs before the new first run were fully covered, so they are removed. The
                // returned 1 starts the shifts at the run after the segment.
                RemoveRuns(0, after);
                result = 1;
            }
            else if (before == after)
            {
                // A same-kind inner write needs no change in the run layout; its values were
                // written in place.
                if (Runs[before].iml != segment.iml)
                {
                    // Splits the host run into head, segment and tail. The tail starts at the
                    // segment's end, and its slot continues where the head's slots end.
                    InsertRuns(before + 1, 2);
                    Runs[before + 1] = segment;
                    Runs[before + 2] = Runs[before];
                    Runs[before].d = segment.c - Runs[before].c;
                    Runs[before + 2].d = Runs[before + 2].e - segment.e;
                    Runs[before + 2].c = segment.e;
                    Runs[before + 2].b = Runs[before].f;
                    result = before + 3;
                }
            }
            else
            {
                // A touch counts as a join only for the same kind. Joining on both sides folds the
                // segment and the follower into the predecessor.
                bool joinsBefore = Runs[before].e >= segment.c && Runs[before].iml == segment.iml;
                bool joinsAfter = Runs[after].c <= segment.e && Runs[after].iml == segment.iml;
                if (joinsBefore && joinsAfter)
                {
                    Runs[before].d = Runs[after].e - Runs[before].c;
                    // Drops the segment's covered runs and the follower, which are now part of the
                    // predecessor.
                    RemoveRuns(before + 1, after - before);
                    result = before + 1;
                }
                else if (joinsBefore)
                {
                    Runs[before].d = segment.e - Runs[before].c;
                    if (Runs[after].c < segment.e)
                    {
                        int remaining = Runs[after].e - segment.e;
                        Runs[after].b = Runs[after].f - remaining;
                        Runs[after].c = segment.e;
                        Runs[after].d = remaining;
                    }
                    RemoveRuns(before + 1, after - 1 - before);
                    result = before + 1;
                }
                else if (joinsAfter)
                {
                    Runs[after].d = Runs[after].e - segment.c;
                    Runs[after].c = segment.c;
                    Runs[after].b = segment.b;
                    if (Runs[before].e > segment.c)
                    {
                        Runs[before].d = segment.c - Runs[before].c;
                    }
                    RemoveRuns(before + 1, after - 1 - before);
                    result = before + 2;
                }
                else
                {
                    if (Runs[before].e > segment.c)
                    {
                        Runs[before].d = segment.c - Runs[before].c;
                    }
                    if (Runs[after].c < segment.e)
                    {
                        int remaining = Runs[after].e - segment.e;
                        Runs[after].c = segment.e;
                        Runs[after].b = Runs[after].f - remaining;
                        Runs[after].d = remaining;
                    }
                    // An empty gap between the neighbours needs one new entry. If more than one
                    // run is covered, the extra entries are removed so exactly one entry remains
                    // for the segment.
                    if (after - before == 1)
                    {
                        InsertRuns(after, 1);
                    }
                    else if (after - before > 2)
                    {
                        RemoveRuns(before + 1, after - before - 2);
                    }
                    Runs[before + 1] = segment;
                    result = before + 2;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns None for rows in a gap or past the last run.
        /// </summary>
        public ValueFlags GetRunType(int row)
        {
            int index = FindRunIndex(row);
            if (index < 0)
            {
                return ValueFlags.None;
            }
            SegmentInfo run = Runs[index];
            if (row < run.c)
            {
                return ValueFlags.None;
            }
            return run.iml;
        }

        /// <summary>
        /// Reads one cell as a flag plus number. Text, logical, error and object values are encoded
        /// in Number as id, 1/0, error code or object id. Spill rows are resolved only when
        /// useSpill is true; otherwise they report None.
        /// </summary>
        public CellValueEntry GetValue(int row, out int valueIndex, bool useSpill)
        {
            valueIndex = -1;
            CellValueEntry result = default(CellValueEntry);
            SpanList spans = BaseRuns;
            if (useSpill)
            {
                spans = EffectiveRuns;
            }
            int index = spans.FindSegment(row);
            if (index >= 0)
            {
                SegmentInfo run = spans[index];
                if (row >= run.c)
                {
                    result.Flags = run.iml;
                    if (result.Flags == ValueFlags.SpillValue)
                    {
                        if (useSpill)
                        {
                            // Spill values are read live, not from slots. A string is turned into
                            // a text id, which may register it in the sheet's string table.
                            var item = GetSpillObject(row, false);
                            if (item is double)
                            {
                                result.Flags = ValueFlags.Number;
                                result.Number = (double)item;
                            }
                            else if (item is string)
                            {
                                result.Flags = ValueFlags.Text;
                                result.Number = Sheet.Styles.i(item as string, false, false);
                            }
                            else if (item is bool)
                            {
                                result.Flags = ValueFlags.Logical;
                                result.Number = (bool)item ? 1 : 0;
                            }
                            else if (item is CalcError)
                            {
                                result.Flags = ValueFlags.Error;
                                result.Number = (int)(CalcError)item;
                            }
                        }
                        else
                        {
                            result.Flags = ValueFlags.None;
                        }
                        return result;
                    }
                    // A spill run returns above this line, because it has no slots to index.
                    valueIndex = run.a(row);
                    switch (result.Flags)
                    {
                        case ValueFlags.None:
                            break;
                        case ValueFlags.Number:
                            result.Number = NumberValues[valueIndex];
                            break;
                        case ValueFlags.Text:
                            result.Number = TextIds[valueIndex];
                            break;
                        case ValueFlags.Logical:
                            result.Number = (double)(LogicalValues[valueIndex] ? 1 : 0);
                            break;
                        case ValueFlags.Error:
                            result.Number = (double)((int)ErrorValues[valueIndex]);
                            break;
                        case ValueFlags.Formula:
                            result.Formula = FormulaValues[valueIndex];
                            if (FormulaValues[valueIndex].holder != null)
                            {
                                // The holder is replaced with its own Clone(), so
                                // the caller's entry does not share it with the stored cell.
                                result.Formula.holder = FormulaValues[valueIndex].holder.Clone();
                            }
                            result.Number = FormulaValues[valueIndex].numberValue;
                            break;
                        case ValueFlags.UserDefined:
                            result.Number = (double)UserDefinedIds[valueIndex];
                            break;
                        default:
                            break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Writes one encoded entry to count rows. None clears the rows, and the number is decoded
        /// back into the id, bool or error code it carries.
        /// </summary>
        public void SetValue(CellValueEntry entry, int row, int count)
        {
            switch (entry.Flags)
            {
                case ValueFlags.None:
                    ClearRange(row, count);
                    break;
                case ValueFlags.Number:
                    FillNumber(row, count, entry.Number);
                    break;
                case ValueFlags.Text:
                    FillText(row, count, (int)entry.Number);
                    break;
                case ValueFlags.Logical:
                    FillLogical(row, count, entry.Number > 0.0);
                    break;
                case ValueFlags.UserDefined:
                    FillUserDefined(row, count, (int)entry.Number);
                    break;
                case ValueFlags.Error:
                    FillError(row, count, (CalcError)((int)entry.Number));
                    break;
                case ValueFlags.Formula:
                    {
                        // The cached number travels separately in the entry and is folded back
                        // into the formula before storing. The write is always Dirty so it gets
                        // recalculated.
                        entry.Formula.numberValue = entry.Number;
                        CellValue3 temp = entry.Formula;
                        temp.State = CalcState.Dirty;
                        SetFormula(row, count, temp);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Appends a run after the last one, or extends the last run when it has the same kind and
        /// ends at this row. The caller must already have written the matching slots.
        /// </summary>
        private void AppendRun(int row, int valueIndex, int count, ValueFlags type)
        {
            if (RunCount > 0 && Runs[RunCount - 1].e == row && Runs[RunCount - 1].iml == type)
            {
                Runs[RunCount - 1].d += count;
                return;
            }
            InsertRuns(RunCount, 1);
            Runs[RunCount - 1].iml = type;
            Runs[RunCount - 1].c = row;
            Runs[RunCount - 1].b = valueIndex;
            Runs[RunCount - 1].d = count;
        }

        /// <summary>
        /// Removes count run entries at index by moving the tail down. A count of 0 or less does
        /// nothing.
        /// </summary>
        private void RemoveRuns(int index, int count)
        {
            if (count > 0)
            {
                Array.Copy(Runs, index + count, Runs, index, RunCount - index - count);
                RunCount -= count;
            }
        }

        /// <summary>
        /// Same as InsertUserDefinedValues, for booleans. The BitArray length at least doubles, so
        /// repeated inserts do not grow it by one each time.
        /// </summary>
        private int InsertLogicalValues(int valueIndex, int runIndex, int row, int count, BitArray values, int sourceIndex)
        {
            if (LogicalValues == null)
            {
                LogicalValues = new BitArray(count);
                for (int i = 0; i < count; i++)
                {
                    LogicalValues[i] = values[sourceIndex + i];
                }
                LogicalCount = count;
                return 0;
            }
            if (LogicalCount + count > LogicalValues.Length)
            {
                LogicalValues.Length = Math.Max(LogicalValues.Length * 2, LogicalCount + count);
            }
            if (valueIndex < 0)
            {
                valueIndex = FindValueIndex(runIndex, row, ValueFlags.Logical);
            }
            if (valueIndex < LogicalCount)
            {
                // Copies backwards so the shifted bits do not overwrite ones not yet moved.
                for (int j = LogicalCount - 1; j >= valueIndex; j--)
                {
                    LogicalValues[j + count] = LogicalValues[j];
                }
            }
            for (int k = valueIndex; k < valueIndex + count; k++)
            {
                LogicalValues[k] = values[sourceIndex + k - valueIndex];
            }
            LogicalCount += count;
            return valueIndex;
        }

        /// <summary>
        /// Same as WriteUserDefinedValues, for booleans.
        /// </summary>
        private void WriteLogicalValues(int offset, int count, BitArray values, int sourceIndex)
        {
            int end = offset + count;
            if (LogicalValues == null)
            {
                LogicalValues = new BitArray(end);
                for (int i = offset; i < end; i++)
                {
                    LogicalValues[i] = values[sourceIndex + i - offset];
                }
                LogicalCount = end;
                return;
            }
            if (end > LogicalValues.Length)
            {
                LogicalValues.Length = Math.Max(LogicalValues.Length * 2, end);
            }
            for (int j = offset; j < end; j++)
            {
                LogicalValues[j] = values[sourceIndex + j - offset];
            }
            if (end > LogicalCount)
            {
                LogicalCount = end;
            }
        }

        /// <summary>
        /// Same as InsertUserDefinedValues, for numbers.
        /// </summary>
        private int InsertNumberValues(int valueIndex, int runIndex, int row, int count, double[] values, int sourceIndex)
        {
            if (NumberValues == null)
            {
                NumberValues = new double[count];
                Array.Copy(values, sourceIndex, NumberValues, 0, count);
                NumberCount = count;
                return 0;
            }
            if (NumberCount + count > NumberValues.Length)
            {
                NumberValues = NumericArrayExtensions.Resize(NumberValues, int.MaxValue, NumberCount + count);
            }
            if (valueIndex < 0)
            {
                valueIndex = FindValueIndex(runIndex, row, ValueFlags.Number);
            }
            if (valueIndex < NumberCount)
            {
                Array.Copy(NumberValues, valueIndex, NumberValues, valueIndex + count, NumberCount - valueIndex);
            }
            Array.Copy(values, sourceIndex, NumberValues, valueIndex, count);
            NumberCount += count;
            return valueIndex;
        }

        /// <summary>
        /// Same as WriteUserDefinedValues, for numbers.
        /// </summary>
        private void WriteNumberValues(int offset, int count, double[] values, int sourceIndex)
        {
            int end = offset + count;
            if (NumberValues == null)
            {
                NumberValues = new double[end];
                Array.Copy(values, sourceIndex, NumberValues, offset, count);
                NumberCount = end;
                return;
            }
            if (end > NumberValues.Length)
            {
                NumberValues = NumericArrayExtensions.Resize(NumberValues, int.MaxValue, end);
            }
            Array.Copy(values, sourceIndex, NumberValues, offset, count);
            if (end > NumberCount)
            {
                NumberCount = end;
            }
        }

        /// <summary>
        /// Same as InsertUserDefinedValues, for text ids.
        /// </summary>
        private int InsertTextValues(int valueIndex, int runIndex, int row, int count, int[] values, int sourceIndex)
        {
            if (TextIds == null)
            {
                TextIds = new int[count];
                Array.Copy(values, sourceIndex, TextIds, 0, count);
                TextCount = count;
                return 0;
            }
            if (TextCount + count > TextIds.Length)
            {
                TextIds = NumericArrayExtensions.Resize(TextIds, int.MaxValue, TextCount + count);
            }
            if (valueIndex < 0)
            {
                valueIndex = FindValueIndex(runIndex, row, ValueFlags.Text);
            }
            if (valueIndex < TextCount)
            {
                Array.Copy(TextIds, valueIndex, TextIds, valueIndex + count, TextCount - valueIndex);
            }
            Array.Copy(values, sourceIndex, TextIds, valueIndex, count);
            TextCount += count;
            return valueIndex;
        }

        /// <summary>
        /// Same as WriteUserDefinedValues, for text ids.
        /// </summary>
        private void WriteTextValues(int offset, int count, int[] values, int sourceIndex)
        {
            int end = offset + count;
            if (TextIds == null)
            {
                TextIds = new int[end];
                Array.Copy(values, sourceIndex, TextIds, offset, count);
                TextCount = end;
                return;
            }
            if (end > TextIds.Length)
            {
                TextIds = NumericArrayExtensions.Resize(TextIds, int.MaxValue, end);
            }
            Array.Copy(values, sourceIndex, TextIds, offset, count);
            if (end > TextCount)
            {
                TextCount = end;
            }
        }

        /// <summary>
        /// Same as InsertUserDefinedValues, for error codes.
        /// </summary>
        private int InsertErrorValues(int valueIndex, int runIndex, int row, int count, CalcError[] values, int sourceIndex)
        {
            if (ErrorValues == null)
            {
                ErrorValues = new CalcError[count];
                Array.Copy(values, sourceIndex, ErrorValues, 0, count);
                ErrorCount = count;
                return 0;
            }
            if (ErrorCount + count > ErrorValues.Length)
            {
                ErrorValues = NumericArrayExtensions.Resize(ErrorValues, int.MaxValue, ErrorCount + count);
            }
            if (valueIndex < 0)
            {
                valueIndex = FindValueIndex(runIndex, row, ValueFlags.Error);
            }
            if (valueIndex < ErrorCount)
            {
                Array.Copy(ErrorValues, valueIndex, ErrorValues, valueIndex + count, ErrorCount - valueIndex);
            }
            Array.Copy(values, sourceIndex, ErrorValues, valueIndex, count);
            ErrorCount += count;
            return valueIndex;
        }

        /// <summary>
        /// Same as WriteUserDefinedValues, for error codes.
        /// </summary>
        private void WriteErrorValues(int offset, int count, CalcError[] values, int sourceIndex)
        {
            int end = offset + count;
            if (ErrorValues == null)
            {
                ErrorValues = new CalcError[end];
                Array.Copy(values, sourceIndex, ErrorValues, offset, count);
                ErrorCount = end;
                return;
            }
            if (end > ErrorValues.Length)
            {
                ErrorValues = NumericArrayExtensions.Resize(ErrorValues, int.MaxValue, end);
            }
            Array.Copy(values, sourceIndex, ErrorValues, offset, count);
            if (end > ErrorCount)
            {
                ErrorCount = end;
            }
        }

        /// <summary>
        /// Same as InsertUserDefinedValues, but every new slot gets the same id.
        /// </summary>
        private int InsertUserDefinedFill(int valueIndex, int runIndex, int row, int count, int value)
        {
            if (UserDefinedIds == null)
            {
                UserDefinedIds = new int[count];
                for (int i = 0; i < count; i++)
                {
                    UserDefinedIds[i] = value;
                }
                UserDefinedCount = count;
                return 0;
            }
            if (UserDefinedCount + count > UserDefinedIds.Length)
            {
                UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, UserDefinedCount + count);
            }
            if (valueIndex < 0)
            {
                valueIndex = FindValueIndex(runIndex, row, ValueFlags.UserDefined);
            }
            if (valueIndex < UserDefinedCount)
            {
                Array.Copy(UserDefinedIds, valueIndex, UserDefinedIds, valueIndex + count, UserDefinedCount - valueIndex);
            }
            for (int j = valueIndex; j < valueIndex + count; j++)
            {
                UserDefinedIds[j] = value;
            }
            UserDefinedCount += count;
            return valueIndex;
        }

        /// <summary>
        /// Same as WriteUserDefinedValues, but every slot gets the same id.
        /// </summary>
        private void WriteUserDefinedFill(int offset, int count, int value)
        {
            int end = offset + count;
            if (UserDefinedIds == null)
            {
                UserDefinedIds = new int[end];
                for (int i = offset; i < end; i++)
                {
                    UserDefinedIds[i] = value;
                }
                UserDefinedCount = end;
                return;
            }
            if (end > UserDefinedIds.Length)
            {
                UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, end);
            }
            for (int j = offset; j < end; j++)
            {
                UserDefinedIds[j] = value;
            }
            if (end > UserDefinedCount)
            {
                UserDefinedCount = end;
            }
        }

        /// <summary>
        /// Same as InsertUserDefinedValues, for formula cells. Inserted slots are marked Dirty only
        /// when markDirty is set.
        /// </summary>
        private int InsertFormulaValues(int valueIndex, int runIndex, int row, int count, CellValue3[] values, int sourceIndex, bool markDirty)
        {
            if (FormulaValues == null)
            {
                FormulaValues = new CellValue3[count];
                Array.Copy(values, sourceIndex, FormulaValues, 0, count);
                FormulaCount = count;
                return 0;
            }
            if (FormulaCount + count > FormulaValues.Length)
            {
                FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, FormulaCount + count);
            }
            if (valueIndex < 0)
            {
                valueIndex = FindValueIndex(runIndex, row, ValueFlags.Formula);
            }
            if (valueIndex < FormulaCount)
            {
                Array.Copy(FormulaValues, valueIndex, FormulaValues, valueIndex + count, FormulaCount - valueIndex);
            }
            Array.Copy(values, sourceIndex, FormulaValues, valueIndex, count);
            if (markDirty)
            {
                for (int i = valueIndex; i < valueIndex + count; i++)
                {
                    FormulaValues[i].State = CalcState.Dirty;
                }
            }
            FormulaCount += count;
            return valueIndex;
        }

        /// <summary>
        /// Same as WriteUserDefinedValues, for formula cells. Every written slot is always marked
        /// Dirty.
        /// </summary>
        private void WriteFormulaValues(int offset, int count, CellValue3[] values, int sourceIndex)
        {
            int end = offset + count;
            if (FormulaValues == null)
            {
                FormulaValues = new CellValue3[end];
                Array.Copy(values, sourceIndex, FormulaValues, offset, count);
                for (int i = offset; i < end; i++)
                {
                    FormulaValues[i].State = CalcState.Dirty;
                }
                FormulaCount = end;
                return;
            }
            if (end > FormulaValues.Length)
            {
                FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, end);
            }
            Array.Copy(values, sourceIndex, FormulaValues, offset, count);
            for (int j = offset; j < end; j++)
            {
                FormulaValues[j].State = CalcState.Dirty;
            }
            if (end > FormulaCount)
            {
                FormulaCount = end;
            }
        }

        /// <summary>
        /// Finds the slot where a value of the given kind at the row belongs, so that the slots
        /// stay in row order. It uses the nearest run of that kind at or after runIndex, or at or
        /// before it, with the search side picked by which half of the runs holds runIndex.
        /// </summary>
        private int FindValueIndex(int runIndex, int row, ValueFlags type)
        {
            int num = -1;
            // Past every run: the slot is the end of that kind's used slots.
            if (runIndex < 0)
            {
                switch (type)
                {
                    case ValueFlags.Number:
                        num = NumberCount;
                        break;
                    case ValueFlags.Text:
                        num = TextCount;
                        break;
                    case ValueFlags.Logical:
                        num = LogicalCount;
                        break;
                    case ValueFlags.Error:
                        num = ErrorCount;
                        break;
                    case ValueFlags.Formula:
                        num = FormulaCount;
                        break;
                    case ValueFlags.UserDefined:
                        num = UserDefinedCount;
                        break;
                    default:
                        break;
                }
                return num;
            }
            if (runIndex > RunCount / 2)
            {
                for (int i = runIndex; i < RunCount; i++)
                {
                    if (Runs[i].iml == type)
                    {
                        // A later same-kind run begins at or after the row, so the new values go
                        // right before its first slot.
                        if (row <= Runs[i].c)
                        {
                            num = Runs[i].b;
                            break;
                        }
                        num = Runs[i].b + row - Runs[i].c;
                        break;
                    }
                }
                // No same-kind run follows, so the slot is the end of the used slots.
                if (num < 0)
                {
                    switch (type)
                    {
                        case ValueFlags.Number:
                            num = NumberCount;
                            break;
                        case ValueFlags.Text:
                            num = TextCount;
                            break;
                        case ValueFlags.Logical:
                            num = LogicalCount;
                            break;
                        case ValueFlags.Error:
                            num = ErrorCount;
                            break;
                        case ValueFlags.Formula:
                            num = FormulaCount;
                            break;
                        case ValueFlags.UserDefined:
                            num = UserDefinedCount;
                            break;
                        default:
                            break;
                    }
                }
                return num;
            }
            for (int j = runIndex; j >= 0; j--)
            {
                if (Runs[j].iml == type)
                {
                    if (row <= Runs[j].c)
                    {
                        num = Runs[j].b;
                        break;
                    }
                    // An earlier same-kind run ends at or before the row, so the new values go
                    // right after its last slot.
                    if (row >= Runs[j].e)
                    {
                        num = Runs[j].f;
                        break;
                    }
                    num = Runs[j].b + row - Runs[j].c;
                    break;
                }
            }
            // No same-kind run precedes, so the values go first, at slot 0.
            if (num < 0)
            {
                num = 0;
            }
            return num;
        }

        /// <summary>
        /// Empties the rows without moving later rows. The slots of the cleared cells are removed
        /// and later runs have their slot offsets lowered to match.
        /// </summary>
        public void ClearRange(int row, int count)
        {
            if (row < 0 || count <= 0)
            {
                // A negative row or a non-positive count is rejected, before any state changes.
                throw new ArgumentOutOfRangeException("index");
            }
            int runIndex = FindRunIndex(row);
            if (runIndex < 0)
            {
                return;
            }

            int start = row;
            int end = row + count;
            SegmentInfo first = Runs[runIndex];
            // The range ends before the next stored run, so it covers only empty rows.
            if (first.c >= end)
            {
                return;
            }
            int nextRun;
            int numberStart, numberCount, textStart, textCount, userStart, userCount, logicalStart, logicalCount, errorStart, errorCount, formulaStart, formulaCount;
            MeasureRange(row, row + count, runIndex, out nextRun, out numberStart, out numberCount, out textStart, out textCount, out userStart, out userCount, out logicalStart, out logicalCount, out errorStart, out errorCount, out formulaStart, out formulaCount);
            // Removes the cleared cells' slots from every array. The counts are positive, because
            // MeasureRange subtracts the part of the first run that lies before the range.
            AdjustValueArrays(numberStart, numberCount, textStart, textCount, userStart, userCount, logicalStart, logicalCount, errorStart, errorCount, formulaStart, formulaCount);
            // No run survives past the range, so the run list is just truncated.
            if (nextRun < 0)
            {
                if (first.c < start)
                {
                    Runs[runIndex].d = start - first.c;
                    RunCount = runIndex + 1;
                    return;
                }
                RunCount = runIndex;
                return;
            }
            else
            {
                // The range lies inside one run, so the run is split around the hole, or its head
                // is trimmed.
                if (nextRun == runIndex)
                {
                    if (first.c < start)
                    {
                        Runs[runIndex].d = start - first.c;
                        if (RunCount == Runs.Length)
                        {
                            Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
                        }
                        Array.Copy(Runs, nextRun, Runs, nextRun + 1, RunCount - nextRun);
                        RunCount++;
                        SegmentInfo tail = default(SegmentInfo);
                        tail.iml = first.iml;
                        tail.c = end;
                        tail.d = first.e - end;
                        // The tail's slot equals the head's old offset plus the head length. It is
                        // not shifted past the cleared cells, because their slots were removed and
                        // the slots after them moved down.
                        tail.b = start - first.c + first.b;
                        Runs[++nextRun] = tail;
                    }
                    else
                    {
                        Runs[nextRun].c = end;
                        Runs[nextRun].d = first.e - end;
                    }
                    // Only runs after the split ones need their slot offsets lowered.
                    ShiftOffsets(nextRun + 1, numberCount, textCount, userCount, logicalCount, errorCount, formulaCount);
                    return;
                }
                int keepFrom = runIndex;
                if (first.c < start)
                {
                    Runs[runIndex].d = start - first.c;
                    keepFrom = runIndex + 1;
                }
                // The run reaching past the range loses its covered head. Its slot moves forward
                // by the rows cut, and ShiftOffsets then lowers it by the slots removed.
                SegmentInfo last = Runs[nextRun];
                if (last.c < end)
                {
                    Runs[nextRun].c = end;
                    Runs[nextRun].b += end - last.c;
                    Runs[nextRun].d = last.e - end;
                }
                if (nextRun > keepFrom)
                {
                    // Runs entirely inside the cleared range are dropped.
                    Array.Copy(Runs, nextRun, Runs, keepFrom, RunCount - nextRun);
                    RunCount -= nextRun - keepFrom;
                }
                ShiftOffsets(keepFrom, numberCount, textCount, userCount, logicalCount, errorCount, formulaCount);
                return;
            }
        }

        /// <summary>
        /// Removes the rows and moves every later row up by count, unlike ClearRange, which leaves
        /// a gap.
        /// </summary>
        public void DeleteRange(int row, int count)
        {
            if (row < 0 || count <= 0)
            {
                throw new ArgumentException();
            }
            int index = FindRunIndex(row);
            if (index < 0)
            {
                return;
            }
            int start = row;
            int end = row + count;
            SegmentInfo first = Runs[index];
            int targetIndex, numberStart, numberCount, textStart, textCount, userStart, userCount, logicalStart, logicalCount, errorStart, errorCount, formulaStart, formulaCount;
            // Only empty rows are deleted, so later runs just move up.
            if (first.c >= end)
            {
                for (int k = index; k < RunCount; k++)
                {
                    Runs[k].c -= count;
                }
                return;
            }
            MeasureRange(row, row + count, index, out targetIndex, out numberStart, out numberCount, out textStart, out textCount, out userStart, out userCount, out logicalStart, out logicalCount, out errorStart, out errorCount, out formulaStart, out formulaCount);
            AdjustValueArrays(numberStart, numberCount, textStart, textCount, userStart, userCount, logicalStart, logicalCount, errorStart, errorCount, formulaStart, formulaCount);
            if (targetIndex < 0)
            {
                if (first.c < start)
                {
                    Runs[index].d = start - first.c;
                    RunCount = index + 1;
                    return;
                }
                RunCount = index;
                return;
            }
            else
            {
                if (targetIndex == index)
                {
                    // Inside a single run, that run shrinks by count; otherwise its covered head
                    // is cut and its start moves to the deleted range's start.
                    if (first.c < start)
                    {
                        Runs[targetIndex].d = first.d - count;
                    }
                    else
                    {
                        Runs[targetIndex].c = start;
                        Runs[targetIndex].d = first.e - end;
                    }
                    ShiftRunsAfterDelete(targetIndex + 1, count, numberCount, textCount, logicalCount, errorCount, formulaCount);
                    ShiftOffsets(targetIndex + 1, 0, 0, userCount, 0, 0, 0);
                    return;
                }
                int keepFrom = index;
                if (first.c < start)
                {
                    Runs[index].d = start - first.c;
                    keepFrom = index + 1;
                }
                SegmentInfo last = Runs[targetIndex];
                if (last.c < end)
                {
                    Runs[targetIndex].c = end;
                    Runs[targetIndex].b += end - last.c;
                    Runs[targetIndex].d = last.e - end;
                }
                // After the delete, the kept head and the trimmed tail may touch with the same
                // kind. They are merged so no two adjacent same-kind runs remain.
                if (keepFrom > 0 && Runs[keepFrom - 1].iml == Runs[targetIndex].iml && Runs[keepFrom - 1].e + count == Runs[targetIndex].c)
                {
                    Runs[keepFrom - 1].d += Runs[targetIndex].d;
                    targetIndex++;
                }
                if (targetIndex > keepFrom)
                {
                    Array.Copy(Runs, targetIndex, Runs, keepFrom, RunCount - targetIndex);
                    RunCount -= targetIndex - keepFrom;
                }
                // Also moves every run from keepFrom up by count rows. UserDefined slot offsets
                // are shifted separately below.
                ShiftRunsAfterDelete(keepFrom, count, numberCount, textCount, logicalCount, errorCount, formulaCount);
                ShiftOffsets(keepFrom, 0, 0, userCount, 0, 0, 0);
                return;
            }
        }

        /// <summary>
        /// Counts, per kind, the slots owned by rows in [start, end) and the first such slot.
        /// nextRun becomes the first run reaching past end, or -1 when none does.
        /// </summary>
        private void MeasureRange(int start, int end, int runIndex, out int nextRun, out int numberStart, out int numberCount, out int textStart, out int textCount, out int userStart, out int userCount, out int logicalStart, out int logicalCount, out int errorStart, out int errorCount, out int formulaStart, out int formulaCount)
        {
            numberStart = -1;
            numberCount = 0;
            textStart = -1;
            textCount = 0;
            userStart = -1;
            userCount = 0;
            logicalStart = -1;
            logicalCount = 0;
            errorStart = -1;
            errorCount = 0;
            formulaStart = -1;
            formulaCount = 0;
            nextRun = -1;
            SegmentInfo first = Runs[runIndex];
            // Rows of the first run before start are counted negatively, so that adding the run's
            // full length below leaves only the covered part. For example, a run of 6 rows
            // starting 2 rows before start gives -2 + 6 = 4.
            if (first.c < start)
            {
                int skipped = start - first.c;
                if (first.iml == ValueFlags.Number)
                {
                    numberStart = first.b + skipped;
                    numberCount -= skipped;
                }
                else if (first.iml == ValueFlags.Text)
                {
                    textStart = first.b + skipped;
                    textCount -= skipped;
                }
                else if (first.iml == ValueFlags.UserDefined)
                {
                    userStart = first.b + skipped;
                    userCount -= skipped;
                }
                else if (first.iml == ValueFlags.Logical)
                {
                    logicalStart = first.b + skipped;
                    logicalCount -= skipped;
                }
                else if (first.iml == ValueFlags.Error)
                {
                    errorStart = first.b + skipped;
                    errorCount -= skipped;
                }
                else if (first.iml == ValueFlags.Formula)
                {
                    formulaStart = first.b + skipped;
                    formulaCount -= skipped;
                }
            }
            for (int index = runIndex; index < RunCount; index++)
            {
                SegmentInfo run = Runs[index];
                if (run.c >= end)
                {
                    nextRun = index;
                    break;
                }
                switch (run.iml)
                {
                    case ValueFlags.Number:
                        {
                            if (numberStart == -1)
                            {
                                numberStart = run.b;
                            }
                            numberCount += run.d;
                            // The run reaches past end, so its rows beyond end are taken off the
                            // count, and the scan stops at this run.
                            if (run.c + run.d > end)
                            {
                                numberCount -= run.e - end;
                                nextRun = index;
                                return;
                            }
                            break;
                        }
                    case ValueFlags.Text:
                        {
                            if (textStart == -1)
                            {
                                textStart = run.b;
                            }
                            textCount += run.d;
                            if (run.c + run.d > end)
                            {
                                textCount -= run.e - end;
                                nextRun = index;
                                return;
                            }
                            break;
                        }
                    case ValueFlags.UserDefined:
                        {
                            if (userStart == -1)
                            {
                                userStart = run.b;
                            }
                            userCount += run.d;
                            if (run.c + run.d > end)
                            {
                                userCount -= run.e - end;
                                nextRun = index;
                                return;
                            }
                            break;
                        }
                    case ValueFlags.Logical:
                        {
                            if (logicalStart == -1)
                            {
                                logicalStart = run.b;
                            }
                            logicalCount += run.d;
                            if (run.c + run.d > end)
                            {
                                logicalCount -= run.e - end;
                                nextRun = index;
                                return;
                            }
                            break;
                        }
                    case ValueFlags.Error:
                        {
                            if (errorStart == -1)
                            {
                                errorStart = run.b;
                            }
                            errorCount += run.d;
                            if (run.c + run.d > end)
                            {
                                errorCount -= run.e - end;
                                nextRun = index;
                                return;
                            }
                            break;
                        }
                    case ValueFlags.Formula:
                        {
                            if (formulaStart == -1)
                            {
                                formulaStart = run.b;
                            }
                            formulaCount += run.d;
                            if (run.c + run.d > end)
                            {
                                formulaCount -= run.e - end;
                                nextRun = index;
                                return;
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// A positive delta removes that many slots at the start index; a negative delta opens that
        /// many slots there. Opened slots keep stale contents until the caller writes them.
        /// </summary>
        private void AdjustValueArrays(int numberStart, int numberDelta, int textStart, int textDelta, int userStart, int userDelta, int logicalStart, int logicalDelta, int errorStart, int errorDelta, int formulaStart, int formulaDelta)
        {
            if (numberDelta > 0)
            {
                Array.Copy(NumberValues, numberStart + numberDelta, NumberValues, numberStart, NumberCount - (numberStart + numberDelta));
                NumberCount -= numberDelta;
            }
            else if (numberDelta < 0)
            {
                numberDelta = -numberDelta;
                // The first growth of an empty kind allocates exactly the slots needed.
                if (NumberValues == null)
                {
                    NumberValues = new double[numberDelta];
                    NumberCount = numberDelta;
                }
                else
                {
                    if (NumberCount + numberDelta > NumberValues.Length)
                    {
                        NumberValues = NumericArrayExtensions.Resize(NumberValues, int.MaxValue, NumberCount + numberDelta);
                    }
                    // A start of -1 means the slots are added at the end, so nothing is shifted.
                    if (numberStart >= 0)
                    {
                        Array.Copy(NumberValues, numberStart, NumberValues, numberStart + numberDelta, NumberCount - numberStart);
                    }
                    NumberCount += numberDelta;
                }
            }
            if (textDelta > 0)
            {
                Array.Copy(TextIds, textStart + textDelta, TextIds, textStart, TextCount - (textStart + textDelta));
                TextCount -= textDelta;
            }
            else if (textDelta < 0)
            {
                textDelta = -textDelta;
                if (TextIds == null)
                {
                    TextIds = new int[textDelta];
                    TextCount = textDelta;
                }
                else
                {
                    if (TextCount + textDelta > TextIds.Length)
                    {
                        TextIds = NumericArrayExtensions.Resize(TextIds, int.MaxValue, TextCount + textDelta);
                    }
                    if (textStart >= 0)
                    {
                        Array.Copy(TextIds, textStart, TextIds, textStart + textDelta, TextCount - textStart);
                    }
                    TextCount += textDelta;
                }
            }

            if (userDelta > 0)
            {
                Array.Copy(UserDefinedIds, userStart + userDelta, UserDefinedIds, userStart, UserDefinedCount - (userStart + userDelta));
                UserDefinedCount -= userDelta;
            }
            else if (userDelta < 0)
            {
                userDelta = -userDelta;
                if (UserDefinedIds == null)
                {
                    UserDefinedIds = new int[userDelta];
                    UserDefinedCount = userDelta;
                }
                else
                {
                    if (UserDefinedCount + userDelta > UserDefinedIds.Length)
                    {
                        UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, UserDefinedCount + userDelta);
                    }
                    if (userStart >= 0)
                    {
                        Array.Copy(UserDefinedIds, userStart, UserDefinedIds, userStart + userDelta, UserDefinedCount - userStart);
                    }
                    UserDefinedCount += userDelta;
                }
            }

            if (logicalDelta > 0)
            {
                // BitArray has no block copy, so bits are moved one by one, from low to high.
                int moveCount = LogicalCount - logicalStart - logicalDelta;
                for (int i = 0; i < moveCount; i++)
                {
                    LogicalValues[logicalStart + i] = LogicalValues[logicalStart + i + logicalDelta];
                }
                LogicalCount -= logicalDelta;
            }
            else if (logicalDelta < 0)
            {
                logicalDelta = -logicalDelta;
                if (LogicalValues == null)
                {
                    LogicalValues = new BitArray(logicalDelta);
                    LogicalCount = logicalDelta;
                }
                else
                {
                    if (LogicalCount + logicalDelta > LogicalValues.Length)
                    {
                        LogicalValues.Length = Math.Max(LogicalValues.Length * 2, LogicalCount + logicalDelta);
                    }
                    if (logicalStart >= 0)
                    {
                        // Bits are moved upward from the top down, so no bit is overwritten before
                        // it is moved.
                        for (int j = LogicalCount + logicalDelta - 1; j >= logicalStart + logicalDelta; j--)
                        {
                            LogicalValues[j] = LogicalValues[j - logicalDelta];
                        }
                    }
                    LogicalCount += logicalDelta;
                }
            }
            if (errorDelta > 0)
            {
                Array.Copy(ErrorValues, errorStart + errorDelta, ErrorValues, errorStart, ErrorCount - (errorStart + errorDelta));
                ErrorCount -= errorDelta;
            }
            else if (errorDelta < 0)
            {
                errorDelta = -errorDelta;
                if (ErrorValues == null)
                {
                    ErrorValues = new CalcError[errorDelta];
                    ErrorCount = errorDelta;
                }
                else
                {
                    if (ErrorCount + errorDelta > ErrorValues.Length)
                    {
                        ErrorValues = NumericArrayExtensions.Resize(ErrorValues, int.MaxValue, ErrorCount + errorDelta);
                    }
                    if (errorStart >= 0)
                    {
                        Array.Copy(ErrorValues, errorStart, ErrorValues, errorStart + errorDelta, ErrorCount - errorStart);
                    }
                    ErrorCount += errorDelta;
                }
            }
            if (formulaDelta > 0)
            {
                Array.Copy(FormulaValues, formulaStart + formulaDelta, FormulaValues, formulaStart, FormulaCount - (formulaStart + formulaDelta));
                FormulaCount -= formulaDelta;
            }
            else if (formulaDelta < 0)
            {
                formulaDelta = -formulaDelta;
                if (FormulaValues == null)
                {
                    FormulaValues = new CellValue3[formulaDelta];
                    FormulaCount = formulaDelta;
                }
                else
                {
                    if (FormulaCount + formulaDelta > FormulaValues.Length)
                    {
                        FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, FormulaCount + formulaDelta);
                    }
                    if (formulaStart >= 0)
                    {
                        Array.Copy(FormulaValues, formulaStart, FormulaValues, formulaStart + formulaDelta, FormulaCount - formulaStart);
                    }
                    FormulaCount += formulaDelta;
                }
            }
        }

        /// <summary>
        /// Lowers the slot offset of every run from fromRun whose kind has a non-zero delta. A
        /// negative delta raises it. Row positions are not changed.
        /// </summary>
        private void ShiftOffsets(int fromRun, int number, int text, int userDefined, int logical, int error, int formula)
        {
            for (int i = fromRun; i < RunCount; i++)
            {
                if (number != 0 && Runs[i].iml == ValueFlags.Number)
                {
                    Runs[i].b -= number;
                }
                else if (text != 0 && Runs[i].iml == ValueFlags.Text)
                {
                    Runs[i].b -= text;
                }
                else if (userDefined != 0 && Runs[i].iml == ValueFlags.UserDefined)
                {
                    Runs[i].b -= userDefined;
                }
                else if (logical != 0 && Runs[i].iml == ValueFlags.Logical)
                {
                    Runs[i].b -= logical;
                }
                else if (error != 0 && Runs[i].iml == ValueFlags.Error)
                {
                    Runs[i].b -= error;
                }
                else if (formula != 0 && Runs[i].iml == ValueFlags.Formula)
                {
                    Runs[i].b -= formula;
                }
            }
        }

        /// <summary>
        /// Like ShiftOffsets, but only positive deltas are applied, and every run from fromRun also
        /// moves up by count rows.
        /// </summary>
        private void ShiftRunsAfterDelete(int fromRun, int count, int number, int text, int logical, int error, int formula)
        {
            for (int i = fromRun; i < RunCount; i++)
            {
                if (number > 0 && Runs[i].iml == ValueFlags.Number)
                {
                    Runs[i].b -= number;
                }
                else if (text > 0 && Runs[i].iml == ValueFlags.Text)
                {
                    Runs[i].b -= text;
                }
                else if (logical > 0 && Runs[i].iml == ValueFlags.Logical)
                {
                    Runs[i].b -= logical;
                }
                else if (error > 0 && Runs[i].iml == ValueFlags.Error)
                {
                    Runs[i].b -= error;
                }
                else if (formula > 0 && Runs[i].iml == ValueFlags.Formula)
                {
                    Runs[i].b -= formula;
                }
                Runs[i].c -= count;
            }
        }

        /// <summary>
        /// Fast sequential writer for loading. It expects the rows to arrive in ascending order and
        /// only ever extends or appends after the last run.
        /// </summary>
        public void SetNumberCell(int row, double value, int index)
        {
            // First value in an empty store: one run and one slot, both of exact size.
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                NumberValues = new double[1];
                NumberValues[0] = value;
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.Number,
                    c = row,
                    b = 0,
                    d = 1
                };
                RunCount = 1;
                NumberCount = 1;
                return;
            }
            if (NumberValues == null)
            {
                NumberValues = new double[1];
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                // The row is already inside the last run. Only spill and formula runs take the
                // value; a formula keeps its formula and stores the value as its cached result.
                if (last.c + last.d > row)
                {
                    if (last.iml == ValueFlags.SpillValue)
                    {
                        CalcValue spillValue = default(CalcValue);
                        spillValue.Number = value;
                        SetSpillValue(row, spillValue);
                        return;
                    }
                    if (last.iml != ValueFlags.Formula)
                    {
                        // A covered plain-value row cannot be rewritten on this path.
                        throw new InvalidOperationException();
                    }
                    int formulaIndex = row - last.c + last.b;
                    FormulaValues[formulaIndex].SetNumber(value);
                    return;
                }
                else if (last.iml == ValueFlags.Number && last.c + last.d == row)
                {
                    last.d++;
                    Runs[RunCount - 1] = last;
                    if (NumberCount == NumberValues.Length)
                    {
                        NumberValues = NumericArrayExtensions.Resize(NumberValues, int.MaxValue, 0);
                    }
                    NumberValues[NumberCount] = value;
                    NumberCount++;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            // The new run starts at the current end of the slots, which holds only while runs are
            // appended in row order.
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.Number,
                c = row,
                b = NumberCount,
                d = 1
            };
            RunCount++;
            if (NumberCount == NumberValues.Length)
                NumberValues = NumericArrayExtensions.Resize(NumberValues, int.MaxValue, 0);
            NumberValues[NumberCount] = value;
            NumberCount++;
        }

        /// <summary>
        /// Appends count copies of the value to the end of the number slots, without touching any
        /// run.
        /// </summary>
        private void AppendNumbers(double value, int count)
        {
            if (NumberValues == null)
            {
                NumberValues = new double[count];
                NumberCount = 0;
            }
            else if (NumberCount + count > NumberValues.Length)
            {
                NumberValues = NumericArrayExtensions.Resize(NumberValues, int.MaxValue, NumberCount + count);
            }
            for (int i = NumberCount; i < NumberCount + count; i++)
            {
                NumberValues[i] = value;
            }
            NumberCount += count;
        }

        /// <summary>
        /// Same as SetNumberCell, for text ids.
        /// </summary>
        public void SetTextCell(int row, int textId, int index)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                TextIds = new int[1];
                TextIds[0] = textId;
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.Text,
                    c = row,
                    b = 0,
                    d = 1
                };
                RunCount = 1;
                TextCount = 1;
                return;
            }
            if (TextIds == null)
            {
                TextIds = new int[1];
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    if (last.iml == ValueFlags.SpillValue)
                    {
                        CalcValue spillValue = default(CalcValue);
                        spillValue.TextIndex = textId;
                        SetSpillValue(row, spillValue);
                        return;
                    }
                    if (last.iml != ValueFlags.Formula)
                    {
                        throw new InvalidOperationException();
                    }
                    int formulaIndex = row - last.c + last.b;
                    FormulaValues[formulaIndex].SetText(textId);
                    return;
                }
                else if (last.iml == ValueFlags.Text && last.c + last.d == row)
                {
                    last.d++;
                    Runs[RunCount - 1] = last;
                    if (TextCount == TextIds.Length)
                    {
                        TextIds = NumericArrayExtensions.Resize(TextIds, int.MaxValue, 0);
                    }
                    TextIds[TextCount] = textId;
                    TextCount++;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.Text,
                c = row,
                b = TextCount,
                d = 1
            };
            RunCount++;
            if (TextCount == TextIds.Length)
                TextIds = NumericArrayExtensions.Resize(TextIds, int.MaxValue, 0);
            TextIds[TextCount] = textId;
            TextCount++;
        }

        /// <summary>
        /// Same as SetNumberCell, for object ids. A value written over a spill row is dropped.
        /// </summary>
        public void SetUserDefinedCell(int row, int value, int index)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                UserDefinedIds = new int[1];
                UserDefinedIds[0] = value;
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.UserDefined,
                    c = row,
                    b = 0,
                    d = 1
                };
                RunCount = 1;
                UserDefinedCount = 1;
                return;
            }
            if (UserDefinedIds == null)
            {
                UserDefinedIds = new int[1];
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    if (last.iml == ValueFlags.SpillValue)
                    {
                        return;
                    }
                    if (last.iml != ValueFlags.Formula)
                    {
                        throw new InvalidOperationException();
                    }
                    int formulaIndex = row - last.c + last.b;
                    FormulaValues[formulaIndex].SetUserDefined(value);
                    return;
                }
                else if (last.iml == ValueFlags.UserDefined && last.c + last.d == row)
                {
                    last.d++;
                    Runs[RunCount - 1] = last;
                    if (UserDefinedCount == UserDefinedIds.Length)
                    {
                        UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, 0);
                    }
                    UserDefinedIds[UserDefinedCount] = value;
                    UserDefinedCount++;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.UserDefined,
                c = row,
                b = UserDefinedCount,
                d = 1
            };
            RunCount++;
            if (UserDefinedCount == UserDefinedIds.Length)
                UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, 0);
            UserDefinedIds[UserDefinedCount] = value;
            UserDefinedCount++;
        }

        /// <summary>
        /// Same as SetNumberCell, for booleans.
        /// </summary>
        public void SetLogicalCell(int row, bool value, int index)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                LogicalValues = new BitArray(1);
                LogicalValues[0] = value;
                LogicalCount = 1;
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.Logical,
                    c = row,
                    b = 0,
                    d = 1
                };
                RunCount = 1;
                return;
            }
            if (LogicalValues == null)
            {
                LogicalValues = new BitArray(1);
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    if (last.iml == ValueFlags.SpillValue)
                    {
                        CalcValue spillValue = default(CalcValue);
                        spillValue.Logical = value;
                        SetSpillValue(row, spillValue);
                        return;
                    }
                    if (last.iml != ValueFlags.Formula)
                    {
                        throw new InvalidOperationException();
                    }
                    int formulaIndex = row - last.c + last.b;
                    FormulaValues[formulaIndex].SetLogical(value);
                    return;
                }
                else if (last.iml == ValueFlags.Logical && last.c + last.d == row)
                {
                    Runs[RunCount - 1].d++;
                    if (LogicalCount == LogicalValues.Length)
                    {
                        // The BitArray length is doubled rather than grown by one per value.
                        LogicalValues.Length *= 2;
                    }
                    LogicalValues[LogicalCount] = value;
                    LogicalCount++;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.Logical,
                c = row,
                b = LogicalCount,
                d = 1
            };
            RunCount++;
            if (LogicalCount == LogicalValues.Length)
                LogicalValues.Length *= 2;
            LogicalValues[LogicalCount] = value;
            LogicalCount++;
        }

        /// <summary>
        /// Same as SetNumberCell, for error codes.
        /// </summary>
        public void SetErrorCell(int row, CalcError error, int index)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                ErrorValues = new CalcError[1];
                ErrorValues[0] = error;
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.Error,
                    c = row,
                    b = 0,
                    d = 1
                };
                RunCount = 1;
                ErrorCount = 1;
                return;
            }
            if (ErrorValues == null)
            {
                ErrorValues = new CalcError[1];
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    if (last.iml == ValueFlags.SpillValue)
                    {
                        CalcValue spillValue = default(CalcValue);
                        spillValue.Error = error;
                        SetSpillValue(row, spillValue);
                        return;
                    }
                    if (last.iml != ValueFlags.Formula)
                    {
                        throw new InvalidOperationException();
                    }
                    int formulaIndex = row - last.c + last.b;
                    FormulaValues[formulaIndex].SetError(error);
                    return;
                }
                else if (last.iml == ValueFlags.Error && last.c + last.d == row)
                {
                    last.d++;
                    Runs[RunCount - 1] = last;
                    if (ErrorCount == ErrorValues.Length)
                    {
                        ErrorValues = NumericArrayExtensions.Resize(ErrorValues, int.MaxValue, 0);
                    }
                    ErrorValues[ErrorCount] = error;
                    ErrorCount++;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.Error,
                c = row,
                b = ErrorCount,
                d = 1
            };
            RunCount++;
            if (ErrorCount == ErrorValues.Length)
                ErrorValues = NumericArrayExtensions.Resize(ErrorValues, int.MaxValue, 0);
            ErrorValues[ErrorCount] = error;
            ErrorCount++;
        }

        /// <summary>
        /// Sequential loader for one formula cell. The Empty kind means there is no cached result,
        /// so the cell starts as Number 0 and Dirty. A non-null dirty flag overrides the state
        /// either way.
        /// </summary>
        public void SetFormulaCell(int row, int formulaId, double cachedValue, CellValueType2 valueType, int index, bool? dirty)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                FormulaValues = new CellValue3[1];
                FormulaValues[0].ReferenceId = formulaId;
                if (valueType != CellValueType2.Empty)
                {
                    FormulaValues[0].numberValue = cachedValue;
                    FormulaValues[0].ValueKind = valueType;
                    FormulaValues[0].State = CalcState.Valid;
                }
                else
                {
                    FormulaValues[0].numberValue = 0.0;
                    FormulaValues[0].ValueKind = CellValueType2.Number;
                    FormulaValues[0].State = CalcState.Dirty;
                }
                ApplyDirtyFlag(dirty, ref FormulaValues[0]);
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.Formula,
                    c = row,
                    b = 0,
                    d = 1
                };
                RunCount = 1;
                FormulaCount = 1;
                return;
            }
            if (FormulaValues == null)
            {
                FormulaValues = new CellValue3[1];
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    // Formula rows can only be appended; an already covered row throws.
                    throw new InvalidOperationException();
                }
                else if (last.iml == ValueFlags.Formula && last.c + last.d == row)
                {
                    last.d++;
                    Runs[RunCount - 1] = last;
                    if (FormulaCount == FormulaValues.Length)
                    {
                        FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, 0);
                    }
                    FormulaValues[FormulaCount].ReferenceId = formulaId;
                    if (valueType != CellValueType2.Empty)
                    {
                        FormulaValues[FormulaCount].numberValue = cachedValue;
                        FormulaValues[FormulaCount].ValueKind = valueType;
                        FormulaValues[FormulaCount].State = CalcState.Valid;
                    }
                    else
                    {
                        FormulaValues[FormulaCount].numberValue = 0.0;
                        FormulaValues[FormulaCount].ValueKind = CellValueType2.Number;
                        FormulaValues[FormulaCount].State = CalcState.Dirty;
                    }
                    ApplyDirtyFlag(dirty, ref FormulaValues[FormulaCount]);
                    FormulaCount++;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.Formula,
                c = row,
                b = FormulaCount,
                d = 1
            };
            RunCount++;
            if (FormulaCount == FormulaValues.Length)
            {
                FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, 0);
            }
            FormulaValues[FormulaCount].ReferenceId = formulaId;
            if (valueType != CellValueType2.Empty)
            {
                FormulaValues[FormulaCount].numberValue = cachedValue;
                FormulaValues[FormulaCount].ValueKind = valueType;
                FormulaValues[FormulaCount].State = CalcState.Valid;
            }
            else
            {
                FormulaValues[FormulaCount].numberValue = 0.0;
                FormulaValues[FormulaCount].ValueKind = CellValueType2.Number;
                FormulaValues[FormulaCount].State = CalcState.Dirty;
            }
            ApplyDirtyFlag(dirty, ref FormulaValues[FormulaCount]);
            FormulaCount++;
        }

        /// <summary>
        /// null keeps the state set just before; true forces Dirty, false forces Valid.
        /// </summary>
        private void ApplyDirtyFlag(bool? dirty, ref CellValue3 formula)
        {
            if (dirty != null)
            {
                if (dirty.Value)
                {
                    formula.State = CalcState.Dirty;
                }
                else
                {
                    formula.State = CalcState.Valid;
                }
            }
        }

        /// <summary>
        /// SetFormulaCell for count rows at once, all sharing one formula id and one cached result.
        /// </summary>
        public void SetFormulaCells(int row, int count, int formulaId, double cachedValue, CellValueType2 valueType, int index, bool? dirty)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                FormulaValues = new CellValue3[count];
                for (int i = 0; i < count; i++)
                {
                    FormulaValues[i].ReferenceId = formulaId;
                    if (valueType != CellValueType2.Empty)
                    {
                        FormulaValues[i].numberValue = cachedValue;
                        FormulaValues[i].ValueKind = valueType;
                        FormulaValues[i].State = CalcState.Valid;
                    }
                    else
                    {
                        FormulaValues[i].numberValue = 0.0;
                        FormulaValues[i].ValueKind = CellValueType2.Number;
                        FormulaValues[i].State = CalcState.Dirty;
                    }
                    ApplyDirtyFlag(dirty, ref FormulaValues[i]);
                }
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.Formula,
                    c = row,
                    b = 0,
                    d = count
                };
                RunCount = 1;
                FormulaCount = count;
                return;
            }
            if (FormulaValues == null)
            {
                FormulaValues = new CellValue3[count];
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    throw new InvalidOperationException();
                }
                else if (last.iml == ValueFlags.Formula && last.c + last.d == row)
                {
                    last.d += count;
                    Runs[RunCount - 1] = last;
                    if (FormulaCount + count > FormulaValues.Length)
                    {
                        FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, FormulaCount + count);
                    }
                    for (int j = 0; j < count; j++)
                    {
                        FormulaValues[FormulaCount + j].ReferenceId = formulaId;
                        if (valueType != CellValueType2.Empty)
                        {
                            FormulaValues[FormulaCount + j].numberValue = cachedValue;
                            FormulaValues[FormulaCount + j].ValueKind = valueType;
                            FormulaValues[FormulaCount + j].State = CalcState.Valid;
                        }
                        else
                        {
                            FormulaValues[FormulaCount + j].numberValue = 0.0;
                            FormulaValues[FormulaCount + j].ValueKind = CellValueType2.Number;
                            FormulaValues[FormulaCount + j].State = CalcState.Dirty;
                        }
                        ApplyDirtyFlag(dirty, ref FormulaValues[FormulaCount + j]);
                    }
                    FormulaCount += count;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.Formula,
                c = row,
                b = FormulaCount,
                d = count
            };
            RunCount++;
            if (FormulaCount + count > FormulaValues.Length)
            {
                FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, FormulaCount + count);
            }
            for (int k = 0; k < count; k++)
            {
                FormulaValues[FormulaCount + k].ReferenceId = formulaId;
                if (valueType != CellValueType2.Empty)
                {
                    FormulaValues[FormulaCount + k].numberValue = cachedValue;
                    FormulaValues[FormulaCount + k].ValueKind = valueType;
                    FormulaValues[FormulaCount + k].State = CalcState.Valid;
                }
                else
                {
                    FormulaValues[FormulaCount + k].numberValue = 0.0;
                    FormulaValues[FormulaCount + k].ValueKind = CellValueType2.Number;
                    FormulaValues[FormulaCount + k].State = CalcState.Dirty;
                }
                ApplyDirtyFlag(dirty, ref FormulaValues[FormulaCount + k]);
            }
            FormulaCount += count;
        }

        /// <summary>
        /// Appends ready-made formula cells after the last run, keeping each cell's own state.
        /// </summary>
        private void AppendFormulas(int row, int count, CellValue3[] values, int sourceIndex, int index)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
                FormulaValues = new CellValue3[count];
                Array.Copy(values, sourceIndex, FormulaValues, 0, count);
                Runs[0] = new SegmentInfo
                {
                    iml = ValueFlags.Formula,
                    c = row,
                    b = 0,
                    d = count
                };
                RunCount = 1;
                FormulaCount = count;
                return;
            }
            if (FormulaValues == null)
            {
                FormulaValues = new CellValue3[count];
            }
            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    throw new InvalidOperationException();
                }
                else if (last.iml == ValueFlags.Formula && last.c + last.d == row)
                {
                    last.d += count;
                    Runs[RunCount - 1] = last;
                    if (FormulaCount + count > FormulaValues.Length)
                    {
                        FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, FormulaCount + count);
                    }
                    Array.Copy(values, sourceIndex, FormulaValues, FormulaCount, count);
                    FormulaCount += count;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = ValueFlags.Formula,
                c = row,
                b = FormulaCount,
                d = count
            };
            RunCount++;
            if (FormulaCount + count > FormulaValues.Length)
            {
                FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, FormulaCount + count);
            }
            Array.Copy(values, sourceIndex, FormulaValues, FormulaCount, count);
            FormulaCount += count;
        }

        /// <summary>
        /// Records a run over slots the caller has already filled, with no value copied.
        /// </summary>
        public void AddRunRaw(ValueFlags type, int row, int valueIndex, int count)
        {
            if (Runs == null)
            {
                Runs = new SegmentInfo[1];
            }

            if (RunCount > 0)
            {
                SegmentInfo last = Runs[RunCount - 1];
                if (last.c + last.d > row)
                {
                    throw new InvalidOperationException();
                }
                else if (last.iml == type && last.c + last.d == row)
                {
                    // A touching same-kind run grows by count rows.
                    last.d += count;
                    Runs[RunCount - 1] = last;
                    return;
                }
            }
            if (RunCount == Runs.Length)
            {
                Runs = NumericArrayExtensions.Resize(Runs, int.MaxValue, 0);
            }
            Runs[RunCount] = new SegmentInfo
            {
                iml = type,
                c = row,
                b = valueIndex,
                d = count
            };
            RunCount++;
        }

        /// <summary>
        /// Shrinks each array to its used size. Booleans are trimmed only when more than 32 bits
        /// are unused.
        /// </summary>
        public void TrimStorage()
        {
            if (Runs != null && Runs.Length > RunCount)
            {
                SegmentInfo[] destinationArray = new SegmentInfo[RunCount];
                Array.Copy(Runs, destinationArray, RunCount);
                Runs = destinationArray;
            }
            if (NumberValues != null && NumberValues.Length > NumberCount)
            {
                double[] destinationArray2 = new double[NumberCount];
                Array.Copy(NumberValues, destinationArray2, NumberCount);
                NumberValues = destinationArray2;
            }
            if (TextIds != null && TextIds.Length > TextCount)
            {
                int[] destinationArray3 = new int[TextCount];
                Array.Copy(TextIds, destinationArray3, TextCount);
                TextIds = destinationArray3;
            }
            if (ErrorValues != null && ErrorValues.Length > ErrorCount)
            {
                CalcError[] destinationArray4 = new CalcError[ErrorCount];
                Array.Copy(ErrorValues, destinationArray4, ErrorCount);
                ErrorValues = destinationArray4;
            }
            if (LogicalValues != null && LogicalValues.Length > LogicalCount + 32)
            {
                LogicalValues = new BitArray(LogicalValues);
            }
            if (FormulaValues != null && FormulaValues.Length > FormulaCount)
            {
                CellValue3[] destinationArray5 = new CellValue3[FormulaCount];
                Array.Copy(FormulaValues, destinationArray5, FormulaCount);
                FormulaValues = destinationArray5;
            }
        }
        public void ResetVersion()
        {
            version = 0;
        }

        /// <summary>
        /// Serializes one cell as UTF-8 bytes and reports its kind. It returns null for formula and
        /// object cells, whose data goes out through equation instead. Numbers go through
        /// NumberFormatter3, booleans become "1"/"0", and text is written as its id.
        /// </summary>
        public byte[] GetCellBytes(int row, ref ValueFlags type, ref CellValue3 equation, out CalcError eval, out bool asStr)
        {
            eval = CalcError.None;
            asStr = false;
            SpanList targetMapArray = EffectiveRuns;
            int targetIndex = targetMapArray.FindSegment(row);
            if (targetIndex >= 0)
            {
                SegmentInfo pho = targetMapArray[targetIndex];
                if (row >= pho.c && row < pho.c + pho.d)
                {
                    type = pho.iml;
                    if (type == ValueFlags.SpillValue)
                    {
                        object val = GetSpillObject(row, true);
                        if (val is double)
                        {
                            type = ValueFlags.Number;
                            return NumberFormatter3.FormatDouble((double)val);
                        }
                        if (val is string)
                        {
                            type = ValueFlags.Text;
                            asStr = true;
                            return System.Text.Encoding.UTF8.GetBytes((val as string));
                        }
                        if (val is bool)
                        {
                            type = ValueFlags.Logical;
                            return System.Text.Encoding.UTF8.GetBytes((bool)val ? "1" : "0");
                        }
                        if (val is CalcError)
                        {
                            type = ValueFlags.Error;
                            eval = (CalcError)val;
                            // Transient errors are written as the #VALUE! text.
                            if (CalcErrors.IsTransient(eval))
                            {
                                return System.Text.Encoding.UTF8.GetBytes(CalcErrors.GetErrorText(CalcError.Value));
                            }
                            return System.Text.Encoding.UTF8.GetBytes(CalcErrors.GetErrorText(eval));
                        }
                    }

                    if (pho.iml == ValueFlags.Number)
                    {
                        return NumberFormatter3.FormatDouble(NumberValues[pho.b + row - pho.c]);
                    }
                    if (pho.iml == ValueFlags.Text)
                    {
                        return System.Text.Encoding.UTF8.GetBytes(TextIds[pho.b + row - pho.c].ToString());
                    }
                    if (pho.iml == ValueFlags.Logical)
                    {
                        return System.Text.Encoding.UTF8.GetBytes(LogicalValues[pho.b + row - pho.c] ? "1" : "0");
                    }
                    if (pho.iml == ValueFlags.Error)
                    {
                        eval = ErrorValues[pho.b + row - pho.c];
                        if (CalcErrors.IsTransient(eval))
                        {
                            return System.Text.Encoding.UTF8.GetBytes(CalcErrors.GetErrorText(CalcError.Value));
                        }
                        return System.Text.Encoding.UTF8.GetBytes(CalcErrors.GetErrorText(eval));
                    }
                    if (pho.iml == ValueFlags.Formula)
                    {
                        equation = FormulaValues[pho.b + row - pho.c];
                        // An array formula's own cell exposes only its top-left element. If the
                        // holder's check fails, the cell becomes a #SPILL! error.
                        if (equation.ValueKind == CellValueType2.Array)
                        {
                            CellValue3 firstValue = new CellValue3
                            {
                                ReferenceId = equation.ReferenceId,
                                State = equation.State
                            };
                            if (equation.holder.IsSingleCellValue)
                            {
                                CalcValue v = equation.Matrix[0, 0];
                                switch (v.RawKind)
                                {
                                    case CellValueType2.Empty:
                                        break;
                                    case CellValueType2.Number:
                                        firstValue.SetNumber(v.Number);
                                        break;
                                    case CellValueType2.Text:
                                        if (v.TextIndex >= 0)
                                        {
                                            firstValue.SetText(v.TextIndex);
                                            break;
                                        }
                                        firstValue.SetText(Sheet.Styles.i(v.Text, false, false));
                                        break;
                                    case CellValueType2.Logical:
                                        firstValue.SetLogical(v.Logical);
                                        break;
                                    case CellValueType2.Error:
                                        firstValue.SetError(v.Error);
                                        break;
                                    case CellValueType2.UserDefined:
                                        firstValue.SetUserDefined(v.UserIndex);
                                        break;
                                }
                            }
                            else
                            {
                                firstValue.SetError(CalcError.Spill);
                            }
                            equation = firstValue;
                        }
                        if (equation.ValueKind == CellValueType2.Error)
                        {
                            eval = (CalcError)((int)equation.numberValue);
                        }
                        return null;
                    }
                    if (pho.iml == ValueFlags.UserDefined)
                    {
                        int value = UserDefinedIds[pho.b + row - pho.c];
                        // Ids outside the object table give null rather than an exception.
                        object obj = value < Sheet.ObjectTable.Count ? Sheet.ObjectTable.GetValue(value) : null;
                        if (obj != null && obj.GetType().IsArray && Sheet.TryParseInput(null, obj, out string refstr) && refstr != null)
                        {
                            type = ValueFlags.Text;
                            // Array objects that convert to text are written as text ids numbered
                            // after the sheet's own strings, and each distinct string is
                            // registered once in the book.
                            if (!Sheet.Book.s.TryGetValue(refstr, out var refindex))
                            {
                                refindex = Sheet.Styles.p + Sheet.Book.s.Count;
                                Sheet.Book.s.Add(refstr, refindex);
                            }
                            return System.Text.Encoding.UTF8.GetBytes(refindex.ToString());
                        }
                        else if (obj is KeyedValue || obj is ItemProperties)
                            equation.SetUserDefined(value);
                        return null;
                    }
                }
            }
            // Empty rows report Number with no bytes.
            type = ValueFlags.Number;
            return null;
        }
        /// <summary>
        /// Like GetCellBytes, but returns values as objects and includes spill rows. A spilled
        /// string that is already in the string table is returned as its id; otherwise it is
        /// returned raw, with asStr set.
        /// </summary>
        public object GetCellObject(int row, ref ValueFlags type, ref CellValue3 equation, out CalcError eval, out bool asStr)
        {
            eval = CalcError.None;
            asStr = false;
            SpanList targetMapArray = GetRuns(false, true);
            int targetIndex = targetMapArray.FindSegment(row);
            if (targetIndex >= 0)
            {
                SegmentInfo pho = targetMapArray[targetIndex];
                if (row >= pho.c && row < pho.c + pho.d)
                {
                    type = pho.iml;
                    if (type == ValueFlags.SpillValue)
                    {
                        object val = GetSpillObject(row, false);
                        if (val is double)
                        {
                            type = ValueFlags.Number;
                            return val;
                        }
                        if (val is string)
                        {
                            type = ValueFlags.Text;
                            int textIndex = Sheet.Styles.IndexOf(val as string);
                            if (textIndex >= 0)
                                return textIndex;
                            asStr = true;
                            return val;
                        }
                        if (val is bool)
                        {
                            type = ValueFlags.Logical;
                            return (bool)val ? "1" : "0";
                        }
                        if (val is CalcError)
                        {
                            type = ValueFlags.Error;
                            eval = (CalcError)val;
                            if (CalcErrors.IsTransient(eval))
                            {
                                return CalcErrors.GetErrorText(CalcError.Value);
                            }
                            return CalcErrors.GetErrorText(eval);
                        }
                        type = ValueFlags.UserDefined;
                        return val;
                    }

                    if (pho.iml == ValueFlags.Number)
                    {
                        return NumberValues[pho.b + row - pho.c];
                    }
                    if (pho.iml == ValueFlags.Text)
                    {
                        return TextIds[pho.b + row - pho.c];
                    }
                    if (pho.iml == ValueFlags.Logical)
                    {
                        return LogicalValues[pho.b + row - pho.c] ? "1" : "0";
                    }
                    if (pho.iml == ValueFlags.Error)
                    {
                        eval = ErrorValues[pho.b + row - pho.c];
                        if (CalcErrors.IsTransient(eval))
                        {
                            return CalcErrors.GetErrorText(CalcError.Value);
                        }
                        return CalcErrors.GetErrorText(eval);
                    }
                    if (pho.iml == ValueFlags.Formula)
                    {
                        equation = FormulaValues[pho.b + row - pho.c];
                        if (equation.ValueKind == CellValueType2.Array)
                        {
                            // Array formulas are read through the sheet so the caller gets the
                            // cell's own element.
                            equation = Sheet.GetFormulaCell(row, StoreIndex, true, false);
                        }
                        if (equation.ValueKind == CellValueType2.Error)
                        {
                            eval = (CalcError)((int)equation.numberValue);
                        }
                        return null;
                    }
                    if (pho.iml == ValueFlags.UserDefined)
                    {
                        int value = UserDefinedIds[pho.b + row - pho.c];
                        return Sheet.ObjectTable.GetValue(value);
                    }
                }
            }
            type = ValueFlags.Number;
            return null;
        }
        /// <summary>
        /// Returns the run that contains the row, or the first run after it, or -1 when the row is
        /// past every run. It first checks the cached index and its neighbours, because access is
        /// mostly sequential, and only then falls back to binary search.
        /// </summary>
        public int FindRunIndex(int row)
        {
            // The cached index may be stale after runs were removed.
            if (lastRunIndex >= RunCount)
            {
                if (RunCount == 0)
                {
                    return -1;
                }
                lastRunIndex = RunCount - 1;
            }
            int low = 0;
            int high = RunCount - 1;
            SegmentInfo current = Runs[lastRunIndex];
            if (row < current.e)
            {
                if (row >= current.c || lastRunIndex == 0)
                {
                    return lastRunIndex;
                }
                SegmentInfo previous = Runs[lastRunIndex - 1];
                // The row sits in the gap just before the cached run, so that run is the answer.
                if (row >= previous.e)
                {
                    return lastRunIndex;
                }
                lastRunIndex--;
                if (row >= previous.c || lastRunIndex == 0)
                {
                    return lastRunIndex;
                }
                if (row < Runs[0].e)
                {
                    lastRunIndex = 0;
                    return lastRunIndex;
                }
                high = lastRunIndex;
            }
            else
            {
                lastRunIndex++;
                if (lastRunIndex >= RunCount)
                {
                    return -1;
                }
                if (row < Runs[lastRunIndex].e)
                {
                    return lastRunIndex;
                }
                lastRunIndex++;
                if (lastRunIndex >= RunCount)
                {
                    return -1;
                }
                // Past the last run: the cache is parked at RunCount so the next call clamps it.
                if (row >= Runs[RunCount - 1].e)
                {
                    lastRunIndex = RunCount;
                    return -1;
                }
                low = lastRunIndex;
            }
            while (low <= high)
            {
                int middle = (low + high) / 2;
                if (row < Runs[middle].c)
                {
                    // The row is before this run; search lower only if the previous run still
                    // contains or follows the row.
                    if (middle > low && row < Runs[middle - 1].e)
                    {
                        high = middle - 1;
                    }
                    else
                    {
                        lastRunIndex = middle;
                        return lastRunIndex;
                    }
                }
                else if (row >= Runs[middle].e)
                {
                    low = middle + 1;
                }
                else
                {
                    lastRunIndex = middle;
                    return lastRunIndex;
                }
            }
            return -1;
        }

        /// <summary>
        /// Reorders count rows in place. The cell at row+p moves to position indexMap[p]. Every
        /// index in indexMap must lie in [0, count); the slots of the affected range are rewritten
        /// in the new order.
        /// </summary>
        public void ReplaceRange(int row, int count, int tabIndex, int[] indexMap)
        {
            Worksheet4.hbh[] array = new Worksheet4.hbh[count];
            int i = FindRunIndex(row);
            if (i < 0)
            {
                return;
            }
            int numberIndex = 0;
            int textIndex = 0;
            int userIndex = 0;
            int logicalIndex = 0;
            int errorIndex = 0;
            int formulaIndex = 0;
            // The rewritten range reuses its own slots, starting at the number of slots of each
            // kind that come before it.
            CountValuesBefore(row, i, out numberIndex, out textIndex, out userIndex, out logicalIndex, out errorIndex, out formulaIndex);
            for (int j = i; j < RunCount; j++)
            {
                SegmentInfo run = Runs[j];
                int position = Math.Max(row, run.c);
                int end = Math.Min(row + count, run.e);
                if (position >= end)
                {
                    break;
                }
                int valueIndex = position - run.c + run.b;
                switch (run.iml)
                {
                    case ValueFlags.Number:
                        {
                            while (position < end)
                            {
                                // Cells are gathered into a buffer at their new positions before
                                // anything is overwritten, so no source slot is read after it was
                                // replaced.
                                array[indexMap[position - row]].a = ValueFlags.Number;
                                array[indexMap[position - row]].c = NumberValues[valueIndex];
                                position++;
                                valueIndex++;
                            }
                            break;
                        }
                    case ValueFlags.Text:
                        {
                            while (position < end)
                            {
                                array[indexMap[position - row]].a = ValueFlags.Text;
                                array[indexMap[position - row]].b = TextIds[valueIndex];
                                position++;
                                valueIndex++;
                            }
                            break;
                        }
                    case ValueFlags.Logical:
                        {
                            while (position < end)
                            {
                                array[indexMap[position - row]].a = ValueFlags.Logical;
                                array[indexMap[position - row]].b = (LogicalValues[valueIndex] ? 1 : 0);
                                position++;
                                valueIndex++;
                            }
                            break;
                        }
                    case ValueFlags.Error:
                        {
                            while (position < end)
                            {
                                array[indexMap[position - row]].a = ValueFlags.Error;
                                array[indexMap[position - row]].b = (int)ErrorValues[valueIndex];
                                position++;
                                valueIndex++;
                            }
                            break;
                        }
                    case ValueFlags.UserDefined:
                        {
                            while (position < end)
                            {
                                array[indexMap[position - row]].a = ValueFlags.UserDefined;
                                array[indexMap[position - row]].b = UserDefinedIds[valueIndex];
                                position++;
                                valueIndex++;
                            }
                            break;
                        }
                    case ValueFlags.Formula:
                        {
                            while (position < end)
                            {
                                array[indexMap[position - row]].a = ValueFlags.Formula;
                                array[indexMap[position - row]].b = FormulaValues[valueIndex].ReferenceId;
                                position++;
                                valueIndex++;
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            List<SegmentInfo> replaced = new List<SegmentInfo>();
            SegmentInfo current = default(SegmentInfo);
            for (int k = 0; k < count; k++)
            {
                // A new run starts whenever the kind changes between consecutive rows of the
                // buffer.
                if (array[k].a != current.iml)
                {
                    if (current.iml != ValueFlags.None)
                    {
                        current.d = k + row - current.c;
                        replaced.Add(current);
                    }
                    current.iml = array[k].a;
                    current.c = k + row;
                    switch (array[k].a)
                    {
                        case ValueFlags.Number:
                            current.b = numberIndex;
                            break;
                        case ValueFlags.Text:
                            current.b = textIndex;
                            break;
                        case ValueFlags.Logical:
                            current.b = logicalIndex;
                            break;
                        case ValueFlags.Error:
                            current.b = errorIndex;
                            break;
                        case ValueFlags.UserDefined:
                            current.b = userIndex;
                            break;
                        case ValueFlags.Formula:
                            current.b = formulaIndex;
                            break;
                        default:
                            break;
                    }
                }
                switch (array[k].a)
                {
                    case ValueFlags.Number:
                        NumberValues[numberIndex++] = array[k].c;
                        break;
                    case ValueFlags.Text:
                        TextIds[textIndex++] = array[k].b;
                        break;
                    case ValueFlags.Logical:
                        LogicalValues[logicalIndex++] = (array[k].b > 0);
                        break;
                    case ValueFlags.Error:
                        ErrorValues[errorIndex++] = (CalcError)array[k].b;
                        break;
                    case ValueFlags.UserDefined:
                        UserDefinedIds[userIndex++] = array[k].b;
                        break;
                    case ValueFlags.Formula:
                        {
                            // Moved formulas keep only their id and are marked for recalculation.
                            FormulaValues[formulaIndex].State = CalcState.Dirty;
                            FormulaValues[formulaIndex].ReferenceId = array[k].b;
                            formulaIndex++;
                            break;
                        }
                }
            }
            if (current.iml != ValueFlags.None)
            {
                current.d = count + row - current.c;
                replaced.Add(current);
            }
            List<SegmentInfo> merged = new List<SegmentInfo>();
            // Keeps the runs before the range, trimming one that straddles its start.
            for (int l = 0; l < RunCount; l++)
            {
                if (Runs[l].e <= row)
                {
                    merged.Add(Runs[l]);
                }
                else if (Runs[l].c < row)
                {
                    SegmentInfo head = default(SegmentInfo);
                    head.iml = Runs[l].iml;
                    head.b = Runs[l].b;
                    head.c = Runs[l].c;
                    head.d = row - Runs[l].c;
                    merged.Add(head);
                }
            }

            AppendMerged(merged, replaced);
            int tailStart = row + count;
            // Everything from the range's end on is appended unchanged, after its head is trimmed
            // where it starts inside the range.
            i = FindRunIndex(tailStart);
            if (i >= 0)
            {
                replaced.Clear();
                SegmentInfo tail = Runs[i];
                if (tail.c < tailStart)
                {
                    tail.b += tailStart - tail.c;
                    tail.d -= tailStart - tail.c;
                    tail.c = tailStart;
                }
                replaced.Add(tail);
                for (int m = i + 1; m < RunCount; m++)
                {
                    replaced.Add(Runs[m]);
                }
                AppendMerged(merged, replaced);
            }
            Runs = merged.ToArray();
            RunCount = Runs.Length;
        }

        /// <summary>
        /// Concatenates the runs, merging the join point when the same kind touches across it.
        /// </summary>
        private static void AppendMerged(IList<SegmentInfo> target, IList<SegmentInfo> source)
        {
            if (target.Count > 0)
            {
                if (source.Count > 0)
                {
                    SegmentInfo last = target[target.Count - 1];
                    SegmentInfo first = source[0];
                    if (first.c == last.e && first.iml == last.iml)
                    {
                        last.d += first.d;
                        target[target.Count - 1] = last;
                        for (int i = 1; i < source.Count; i++)
                        {
                            target.Add(source[i]);
                        }
                    }
                    else
                    {
                        for (int j = 0; j < source.Count; j++)
                        {
                            target.Add(source[j]);
                        }
                    }
                }
            }
            else
            {
                for (int k = 0; k < source.Count; k++)
                {
                    target.Add(source[k]);
                }
            }
        }
        /// <summary>
        /// Appends other's runs and values after this store's. other's slot offsets are shifted in
        /// place by this store's counts, so other is changed. Its runs are not copied into this
        /// store here.
        /// </summary>
        public void MergeStorage(CellValueStore other)
        {
            int[] array = new int[10];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = -1;
            }
            for (int j = 0; j < other.RunCount; j++)
            {
                // The ValueFlags value is used as an index into a 10-entry table.
                int typeIndex = (int)other.Runs[j].iml;
                if (array[typeIndex] < 0)
                {
                    ValueFlags iml = other.Runs[j].iml;
                    // UserDefined offsets start at this store's object count, and the object ids
                    // are appended below.
                    if (iml != ValueFlags.UserDefined)
                    {
                        if (iml != ValueFlags.Formula)
                        {
                            if (iml == ValueFlags.Number)
                            {
                                array[typeIndex] = NumberCount;
                            }
                            else if (iml == ValueFlags.Text)
                            {
                                array[typeIndex] = TextCount;
                            }
                            else if (iml == ValueFlags.Logical)
                            {
                                array[typeIndex] = LogicalCount;
                            }
                            else if (iml == ValueFlags.Error)
                            {
                                array[typeIndex] = ErrorCount;
                            }
                        }
                        else
                        {
                            array[typeIndex] = FormulaCount;
                        }
                    }
                    else
                    {
                        array[typeIndex] = UserDefinedCount;
                    }
                }
                var run = other.Runs[j];
                run.b += array[typeIndex];
                other.Runs[j] = run;
            }
            if (other.NumberCount > 0)
            {
                if (NumberValues == null)
                {
                    NumberValues = new double[other.NumberCount];
                }
                else
                {
                    NumberValues = NumericArrayExtensions.Resize(NumberValues, int.MaxValue, NumberCount + other.NumberCount);
                }
                Array.Copy(other.NumberValues, 0, NumberValues, NumberCount, other.NumberCount);
                NumberCount += other.NumberCount;
            }
            if (other.TextCount > 0)
            {
                if (TextIds == null)
                {
                    TextIds = new int[other.TextCount];
                }
                else
                {
                    TextIds = NumericArrayExtensions.Resize(TextIds, int.MaxValue, TextCount + other.TextCount);
                }
                Array.Copy(other.TextIds, 0, TextIds, TextCount, other.TextCount);
                TextCount += other.TextCount;
            }
            if (other.UserDefinedCount > 0)
            {
                if (UserDefinedIds == null)
                {
                    UserDefinedIds = new int[other.UserDefinedCount];
                }
                else
                {
                    UserDefinedIds = NumericArrayExtensions.Resize(UserDefinedIds, int.MaxValue, UserDefinedCount + other.UserDefinedCount);
                }
                Array.Copy(other.UserDefinedIds, 0, UserDefinedIds, UserDefinedCount, other.UserDefinedCount);
                UserDefinedCount += other.UserDefinedCount;
            }
            if (other.LogicalCount > 0)
            {
                // BitArray cannot be appended to, so both sets of bits are joined in a bool array
                // and rebuilt.
                bool[] array3 = new bool[LogicalCount + other.LogicalCount];
                if (LogicalCount > 0)
                {
                    for (int n = 0; n < LogicalCount; n++)
                    {
                        array3[n] = LogicalValues[n];
                    }
                }
                for (int n = 0; n < other.LogicalCount; n++)
                {
                    array3[LogicalCount + n] = other.LogicalValues[n];
                }
                LogicalValues = new BitArray(array3);
                LogicalCount += other.LogicalCount;
            }
            if (other.ErrorCount > 0)
            {
                if (ErrorValues == null)
                {
                    ErrorValues = new CalcError[other.ErrorCount];
                }
                else
                {
                    ErrorValues = NumericArrayExtensions.Resize(ErrorValues, int.MaxValue, ErrorCount + other.ErrorCount);
                }
                Array.Copy(other.ErrorValues, 0, ErrorValues, ErrorCount, other.ErrorCount);
                ErrorCount += other.ErrorCount;
            }
            if (other.FormulaCount > 0)
            {
                if (FormulaValues == null)
                {
                    FormulaValues = new CellValue3[other.FormulaCount];
                }
                else
                {
                    FormulaValues = NumericArrayExtensions.Resize(FormulaValues, int.MaxValue, FormulaCount + other.FormulaCount);
                }
                Array.Copy(other.FormulaValues, 0, FormulaValues, FormulaCount, other.FormulaCount);
                FormulaCount += other.FormulaCount;
            }
        }

        /// <summary>
        /// Moves every run from the row on into a new store with its own slots, and truncates this
        /// one. It returns null when nothing is stored at or after the row. Sheet is not set on the
        /// new store.
        /// </summary>
        public CellValueStore SplitFrom(int row)
        {
            int num = FindRunIndex(row);
            if (num < 0)
            {
                return null;
            }
            CellValueStore tgVar = new CellValueStore();

            List<SegmentInfo> arrayList = new List<SegmentInfo>();
            int keepCount = num;
            for (int i = num; i < RunCount; i++)
            {
                // A run straddling the row is cut: its head stays, and its tail, with slot moved
                // forward by the head length, goes to the new store.
                if (i == num && row > Runs[i].c)
                {
                    SegmentInfo run = Runs[i];
                    int splitLength = row - run.c;
                    run.c = row;
                    run.b += splitLength;
                    run.d -= splitLength;
                    arrayList.Add(run);
                    run = Runs[i];
                    run.d = splitLength;
                    Runs[i] = run;
                    keepCount++;
                }
                else
                {
                    arrayList.Add(Runs[i]);
                }
            }
            RunCount = keepCount;

            int[] array = new int[10];
            for (int j = 0; j < array.Length; j++)
            {
                array[j] = -1;
            }
            // The first slot of each kind in the moved runs becomes that kind's base, so the new
            // store's slots start at 0.
            for (int k = 0; k < arrayList.Count; k++)
            {
                int typeIndex = (int)arrayList[k].iml;
                if (array[typeIndex] < 0)
                {
                    array[typeIndex] = arrayList[k].b;
                }
                SegmentInfo moved = arrayList[k];
                moved.b -= array[typeIndex];
                arrayList[k] = moved;
            }
            tgVar.Runs = arrayList.ToArray();
            tgVar.RunCount = arrayList.Count;
            for (int l = 0; l < array.Length; l++)
            {
                if (array[l] >= 0)
                {
                    switch ((ValueFlags)l)
                    {
                        // Object ids are moved like the other kinds.
                        case ValueFlags.UserDefined:
                            {
                                int moveCount = UserDefinedCount - array[l];
                                tgVar.UserDefinedIds = new int[moveCount];
                                Array.Copy(UserDefinedIds, array[l], tgVar.UserDefinedIds, 0, moveCount);
                                UserDefinedCount = array[l];
                                tgVar.UserDefinedCount = moveCount;
                                break;
                            }
                        case ValueFlags.Number:
                            {
                                int moveCount = NumberCount - array[l];
                                tgVar.NumberValues = new double[moveCount];
                                Array.Copy(NumberValues, array[l], tgVar.NumberValues, 0, moveCount);
                                NumberCount = array[l];
                                tgVar.NumberCount = moveCount;
                                break;
                            }
                        case ValueFlags.Text:
                            {
                                int moveCount = TextCount - array[l];
                                tgVar.TextIds = new int[moveCount];
                                Array.Copy(TextIds, array[l], tgVar.TextIds, 0, moveCount);
                                TextCount = array[l];
                                tgVar.TextCount = moveCount;
                                break;
                            }
                        case ValueFlags.Logical:
                            {
                                int moveCount = LogicalCount - array[l];
                                // The bits are copied through a bool array, because BitArray has
                                // no ranged copy.
                                bool[] sourceArray = new bool[LogicalValues.Length];
                                LogicalValues.CopyTo(sourceArray, 0);
                                bool[] array4 = new bool[moveCount];
                                Array.Copy(sourceArray, array[l], array4, 0, moveCount);
                                tgVar.LogicalValues = new BitArray(array4);
                                LogicalCount = array[l];
                                tgVar.LogicalCount = moveCount;
                                break;
                            }
                        case ValueFlags.Error:
                            {
                                int moveCount = ErrorCount - array[l];
                                tgVar.ErrorValues = new CalcError[moveCount];
                                Array.Copy(ErrorValues, array[l], tgVar.ErrorValues, 0, moveCount);
                                ErrorCount = array[l];
                                tgVar.ErrorCount = moveCount;
                                break;
                            }
                        case ValueFlags.Formula:
                            {
                                int moveCount = FormulaCount - array[l];
                                tgVar.FormulaValues = new CellValue3[moveCount];
                                Array.Copy(FormulaValues, array[l], tgVar.FormulaValues, 0, moveCount);
                                FormulaCount = array[l];
                                tgVar.FormulaCount = moveCount;
                                break;
                            }
                        default:
                            break;
                    }
                }
            }

            return tgVar;
        }
        /// <summary>
        /// Cuts [row, row+count) out into a new store. The rows after it are handed back through
        /// MergeStorage with their original row numbers.
        /// </summary>
        public CellValueStore CutRange(int row, int count)
        {
            CellValueStore tgVar = SplitFrom(row);
            if (tgVar == null)
            {
                return null;
            }
            CellValueStore tgVar2 = tgVar.SplitFrom(row + count);
            if (tgVar2 != null)
            {
                MergeStorage(tgVar2);
                for (int i = 0; i < tgVar2.RunCount; i++)
                {
                    SegmentInfo run = tgVar2.Runs[i];
                    AppendRun(run.c, run.b, run.d, run.iml);
                }
            }
            return tgVar;
        }

        /// <summary>
        /// Counts, per kind, the slots used by all runs before runIndex plus the rows of run
        /// runIndex before the row, which is each kind's first slot at the row.
        /// </summary>
        private void CountValuesBefore(int row, int runIndex, out int numberCount, out int textCount, out int userCount, out int logicalCount, out int errorCount, out int formulaCount)
        {
            numberCount = 0;
            textCount = 0;
            userCount = 0;
            logicalCount = 0;
            errorCount = 0;
            formulaCount = 0;
            SegmentInfo run = Runs[runIndex];
            if (row > run.c)
            {
                int skipped = row - run.c;
                switch (run.iml)
                {
                    case ValueFlags.Number:
                        numberCount += skipped;
                        break;
                    case ValueFlags.Text:
                        textCount += skipped;
                        break;
                    case ValueFlags.UserDefined:
                        userCount += skipped;
                        break;
                    case ValueFlags.Logical:
                        logicalCount += skipped;
                        break;
                    case ValueFlags.Error:
                        errorCount += skipped;
                        break;
                    case ValueFlags.Formula:
                        formulaCount += skipped;
                        break;
                    default:
                        break;
                }
            }
            for (int i = 0; i < runIndex; i++)
            {
                SegmentInfo previous = Runs[i];
                switch (previous.iml)
                {
                    case ValueFlags.Number:
                        numberCount += previous.d;
                        break;
                    case ValueFlags.Text:
                        textCount += previous.d;
                        break;
                    case ValueFlags.UserDefined:
                        userCount += previous.d;
                        break;
                    case ValueFlags.Logical:
                        logicalCount += previous.d;
                        break;
                    case ValueFlags.Error:
                        errorCount += previous.d;
                        break;
                    case ValueFlags.Formula:
                        formulaCount += previous.d;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Deep copy with exact-size arrays. Formula holders are copied through a(). Sheet,
        /// StoreIndex and the caches are not copied.
        /// </summary>
        public CellValueStore Clone()
        {
            CellValueStore tgVar = new CellValueStore();
            if (NumberValues != null && NumberCount > 0)
            {
                tgVar.NumberValues = new double[NumberCount];
                Array.Copy(NumberValues, tgVar.NumberValues, NumberCount);
                tgVar.NumberCount = NumberCount;
            }

            if (TextIds != null && TextCount > 0)
            {
                tgVar.TextIds = new int[TextCount];
                Array.Copy(TextIds, tgVar.TextIds, TextCount);
                tgVar.TextCount = TextCount;
            }
            if (UserDefinedIds != null && UserDefinedCount > 0)
            {
                tgVar.UserDefinedIds = new int[UserDefinedCount];
                Array.Copy(UserDefinedIds, tgVar.UserDefinedIds, UserDefinedCount);
                tgVar.UserDefinedCount = UserDefinedCount;
            }
            if (LogicalValues != null && LogicalCount > 0)
            {
                tgVar.LogicalValues = new BitArray(LogicalValues);
                // The copy is cut to LogicalCount bits, dropping spare capacity.
                tgVar.LogicalValues.Length = LogicalCount;
                tgVar.LogicalCount = LogicalCount;
            }
            if (ErrorValues != null && ErrorCount > 0)
            {
                tgVar.ErrorValues = new CalcError[ErrorCount];
                Array.Copy(ErrorValues, tgVar.ErrorValues, ErrorCount);
                tgVar.ErrorCount = ErrorCount;
            }
            if (FormulaValues != null && FormulaCount > 0)
            {
                tgVar.FormulaValues = new CellValue3[FormulaCount];
                Array.Copy(FormulaValues, tgVar.FormulaValues, FormulaCount);
                for (int i = 0; i < FormulaCount; i++)
                {
                    if (FormulaValues[i].holder != null)
                    {
                        tgVar.FormulaValues[i].holder = FormulaValues[i].holder.Clone();
                    }
                }
                tgVar.FormulaCount = FormulaCount;
            }
            if (Runs != null && RunCount > 0)
            {
                tgVar.Runs = new SegmentInfo[RunCount];
                Array.Copy(Runs, tgVar.Runs, RunCount);
                tgVar.RunCount = RunCount;
            }
            if (overlayRows != null)
            {
                tgVar.overlayRows = overlayRows.ae();
            }
            return tgVar;
        }
        /// <summary>
        /// Resets the counts only; the arrays keep their storage. The object count is not reset.
        /// </summary>
        public void ClearCounts()
        {
            NumberCount = 0;
            TextCount = 0;
            LogicalCount = 0;
            ErrorCount = 0;
            FormulaCount = 0;
            RunCount = 0;
        }
        /// <summary>
        /// Fills targetCount rows of target by repeating the count-row block that starts at row.
        /// repeat = targetCount / count, so a remainder is never filled. For example, 3 rows
        /// repeated into 7 give 2 copies covering 6 rows.
        /// </summary>
        public void FillRepeated(int row, int count, CellValueStore target, int targetRow, int targetCount)
        {
            int num = FindRunIndex(row);
            if (num < 0)
            {
                target.ClearRange(targetRow, targetCount);
                return;
            }
            int end = row + count;
            int endRun = FindRunIndex(end);
            // The source block is all gap, so the target is just cleared.
            if (endRun == num && end <= Runs[endRun].c)
            {
                target.ClearRange(targetRow, targetCount);
                return;
            }
            int repeat = targetCount / count;
            if (repeat == 1)
            {
                CopyRangeTo(target, targetRow, row, count);
                return;
            }
            // The block is copied into a scratch store at row 0, and its slots are duplicated
            // repeat more times, giving repeat + 1 copies.
            CellValueStore tgVar = new CellValueStore();
            CopyRangeTo(tgVar, 0, row, count);
            if (tgVar.NumberCount > 0)
            {
                tgVar.NumberValues = NumericArrayExtensions.Resize(tgVar.NumberValues, int.MaxValue, tgVar.NumberCount * (repeat + 1));
                for (int i = 0; i < repeat; i++)
                {
                    Array.Copy(tgVar.NumberValues, 0, tgVar.NumberValues, tgVar.NumberCount * (i + 1), tgVar.NumberCount);
                }
                tgVar.NumberCount += tgVar.NumberCount * repeat;
            }
            if (tgVar.TextCount > 0)
            {
                tgVar.TextIds = NumericArrayExtensions.Resize(tgVar.TextIds, int.MaxValue, tgVar.TextCount * (repeat + 1));
                for (int j = 0; j < repeat; j++)
                {
                    Array.Copy(tgVar.TextIds, 0, tgVar.TextIds, tgVar.TextCount * (j + 1), tgVar.TextCount);
                }
                tgVar.TextCount += tgVar.TextCount * repeat;
            }
            if (tgVar.LogicalCount > 0)
            {
                bool[] destinationArray = new bool[tgVar.LogicalCount * (repeat + 1)];
                tgVar.LogicalValues.CopyTo(destinationArray, 0);
                for (int k = 0; k < repeat; k++)
                {
                    Array.Copy(destinationArray, 0, destinationArray, tgVar.LogicalCount * (k + 1), tgVar.LogicalCount);
                }
                tgVar.LogicalValues = new BitArray(destinationArray);
                tgVar.LogicalCount *= repeat + 1;
            }
            if (tgVar.ErrorCount > 0)
            {
                tgVar.ErrorValues = NumericArrayExtensions.Resize(tgVar.ErrorValues, int.MaxValue, tgVar.ErrorCount * (repeat + 1));
                for (int l = 0; l < repeat; l++)
                {
                    Array.Copy(tgVar.ErrorValues, 0, tgVar.ErrorValues, tgVar.ErrorCount * (l + 1), tgVar.ErrorCount);
                }
                tgVar.ErrorCount += tgVar.ErrorCount * repeat;
            }
            if (tgVar.FormulaCount > 0)
            {
                tgVar.FormulaValues = NumericArrayExtensions.Resize(tgVar.FormulaValues, int.MaxValue, tgVar.FormulaCount * (repeat + 1));
                for (int m = 0; m < repeat; m++)
                {
                    Array.Copy(tgVar.FormulaValues, 0, tgVar.FormulaValues, tgVar.FormulaCount * (m + 1), tgVar.FormulaCount);
                }
                // Every duplicated formula slot is marked for recalculation; the first copy keeps
                // its state.
                for (int n = tgVar.FormulaCount; n < tgVar.FormulaCount * (repeat + 1); n++)
                {
                    tgVar.FormulaValues[n].State = CalcState.Dirty;
                }
                tgVar.FormulaCount += tgVar.FormulaCount * repeat;
            }
            // A block that is one full run only needs its length multiplied.
            if (tgVar.RunCount == 1 && tgVar.Runs[0].d == count)
            {
                tgVar.Runs[0].d *= repeat + 1;
            }
            else
            {
                tgVar.Runs = NumericArrayExtensions.Resize(tgVar.Runs, int.MaxValue, tgVar.RunCount * (repeat + 1));
                int runTotal = tgVar.RunCount;
                int[] array = new int[runTotal];
                // Per kind, the slot total of one copy of the block. Copy k of a run has slot
                // offset b + total*k.
                for (int a = 0; a < runTotal; a++)
                {
                    int typeTotal = 0;
                    for (int b = 0; b < runTotal; b++)
                    {
                        if (tgVar.Runs[b].iml == tgVar.Runs[a].iml)
                        {
                            typeTotal += tgVar.Runs[b].d;
                        }
                    }
                    array[a] = typeTotal;
                }
                // The runs are read from a clone, because AppendRun grows tgVar.Runs while the
                // loop runs.
                CellValueStore tgVar2 = tgVar.Clone();
                for (int copyIndex = 0; copyIndex < repeat; copyIndex++)
                {
                    for (int runIndex = 0; runIndex < runTotal; runIndex++)
                    {
                        int copyRow = tgVar2.Runs[runIndex].c + count * (copyIndex + 1);
                        int copyOffset = tgVar2.Runs[runIndex].b + array[runIndex] * (copyIndex + 1);
                        tgVar.AppendRun(copyRow, copyOffset, tgVar2.Runs[runIndex].d, tgVar2.Runs[runIndex].iml);
                    }
                }
            }
            // The scratch store is copied from row 0 for targetCount rows, so only the whole
            // copies written above are filled.
            tgVar.CopyRangeTo(target, targetRow, 0, targetCount);
        }
        /// <summary>
        /// Copies [row, row+count) of this store to target starting at targetRow, run by run. Rows
        /// with no value are cleared in target first.
        /// </summary>
        public void CopyRangeTo(CellValueStore target, int targetRow, int row, int count)
        {
            int num = FindRunIndex(row);
            if (num < 0)
            {
                target.ClearRange(targetRow, count);
                return;
            }
            int end = row + count;
            int lastRun = FindRunIndex(end);
            if (lastRun == num && end <= Runs[lastRun].c)
            {
                target.ClearRange(targetRow, count);
                return;
            }
            // Clears the target first unless one run covers the whole source range, so gaps in the
            // source do not leave old target values behind.
            if (row < Runs[num].c || end > Runs[num].e)
            {
                target.ClearRange(targetRow, count);
            }
            if (lastRun < 0)
            {
                lastRun = RunCount - 1;
            }
            else if (end <= Runs[lastRun].c)
            {
                lastRun--;
            }
            for (int shiftIndex = num; shiftIndex <= lastRun; shiftIndex++)
            {
                int start = Math.Max(Runs[shiftIndex].c, row);
                int length = Math.Min(Runs[shiftIndex].e, end) - start;
                int valueIndex = start - Runs[shiftIndex].c + Runs[shiftIndex].b;
                if (Runs[shiftIndex].iml == ValueFlags.Number)
                {
                    target.SetNumbers(start - row + targetRow, length, NumberValues, valueIndex);
                }
                else if (Runs[shiftIndex].iml == ValueFlags.Text)
                {
                    target.SetTextIds(start - row + targetRow, length, TextIds, valueIndex);
                }
                else if (Runs[shiftIndex].iml == ValueFlags.UserDefined)
                {
                    target.SetUserDefined(start - row + targetRow, length, UserDefinedIds, valueIndex);
                }
                else if (Runs[shiftIndex].iml == ValueFlags.Logical)
                {
                    target.SetLogicalValues(start - row + targetRow, length, LogicalValues, valueIndex);
                }
                else if (Runs[shiftIndex].iml == ValueFlags.Error)
                {
                    target.SetErrors(start - row + targetRow, length, ErrorValues, valueIndex);
                }
                else if (Runs[shiftIndex].iml == ValueFlags.Formula)
                {
                    // Copied formulas are always marked for recalculation.
                    target.SetFormulaRange(start - row + targetRow, length, FormulaValues, valueIndex, true);
                }
            }
        }

        /// <summary>
        /// 取指定位置的公式
        /// </summary>
        public string GetFormulaText(int row)
        {
            // Returns null for rows with no formula.
            int num = FindRunIndex(row);
            if (num < 0)
            {
                return null;
            }
            lastRunIndex = num;
            SegmentInfo run = Runs[num];
            if (row < run.c)
            {
                return null;
            }
            if (run.iml != ValueFlags.Formula)
            {
                return null;
            }
            int valueIndex = row - run.c + run.b;
            StackPosition position = new StackPosition
            {
                Source = Sheet,
                Line = row,
                Column = StoreIndex,
                Offset = valueIndex,
                IsExternal = true
            };
            Sheet.FormulaEngine.go(position, out string str);
            return str;
        }

        /// <summary>
        /// 取指定位置的数据
        /// </summary>
        /// <param name="row"></param>
        /// <param name="preferSpill">溢出区还是区域本身</param>
        public object GetValueObject(int row, bool preferSpill)
        {
            // Overlay rows read the live spilled value first, and fall back to stored data only
            // when that is null.
            if (preferSpill && overlayRows != null && overlayRows.b(row))
            {
                object obj2 = Sheet.SpillStore.GetCell(row, StoreIndex).ToObject(Sheet.Book);
                if (obj2 != null)
                {
                    return obj2;
                }
            }
            int num = FindRunIndex(row);
            if (num < 0)
            {
                return null;
            }
            lastRunIndex = num;
            SegmentInfo run = Runs[num];
            if (row < run.c)
            {
                return null;
            }
            int valueIndex = row - run.c + run.b;
            if (run.iml == ValueFlags.Number)
            {
                return NumberValues[valueIndex];
            }
            if (run.iml == ValueFlags.Text)
            {
                return Sheet.Styles.e(TextIds[valueIndex]);
            }
            if (run.iml == ValueFlags.UserDefined)
            {
                return Sheet.ObjectTable.GetValue(UserDefinedIds[valueIndex]);
            }
            if (run.iml == ValueFlags.Error)
            {
                return ErrorValues[valueIndex];
            }
            if (run.iml == ValueFlags.Logical)
            {
                return LogicalValues[valueIndex];
            }
            if (run.iml == ValueFlags.Formula)
            {
                // Formula cells are evaluated on demand if they are Dirty.
                return GetFormulaValue(row, valueIndex);
            }
            // Spill rows give a value only when preferSpill is set.
            if (run.iml == ValueFlags.SpillValue && preferSpill)
            {
                return GetSpillObject(row, true);
            }
            return null;
        }
        public object GetValueObjectCached(int row)
        {
            return GetValueObject(row, true);
        }
        /// <summary>
        /// Reads the sheet's spilled value. With preferSpill, a null spill falls back to the stored
        /// value; without it, the null is returned.
        /// </summary>
        public object GetSpillObject(int row, bool preferSpill)
        {
            var obj = Sheet.SpillStore.GetCell(row, StoreIndex).ToObject(Sheet.Book);
            if (obj != null || !preferSpill)
                return obj;
            return GetValueObject(row, false);
        }
        /// <summary>
        /// Item1是起始行,item2是数组
        /// </summary>
        internal (int, CalcValue[])[] GetValueTuples(int rowIndex, int rowCount, bool toUniqueItems = true)
        {
            // Rows that come from the sheet's cell arrays are taken as given, and the gaps between
            // them are read from storage, so the result stays in row order.
            var list = new List<(int, CalcValue[])>();
            var dataProvider = Sheet.SpillStore.GetCellValues(rowIndex, StoreIndex, rowCount);
            if (dataProvider == null)
            {
                return ReadValueTuples(rowIndex, rowCount);
            }
            var r = rowIndex;
            foreach (var data in dataProvider)
            {
                if (data.Item1 > r)
                {
                    var arr = ReadValueTuples(r, data.Item1 - r);
                    if (arr != null)
                    {
                        foreach (var item in arr)
                        {
                            list.Add(item);
                        }
                    }
                }
                list.Add(data);
                r = data.Item1 + data.Item2.Length;
            }
            var lastRowIndex = rowIndex + rowCount;
            if (lastRowIndex > r)
            {
                var arr = ReadValueTuples(r, lastRowIndex - r);
                if (arr != null)
                {
                    foreach (var item in arr)
                    {
                        list.Add(item);
                    }
                }
            }

            return list.ToArray();
        }
        /// <summary>
        /// Reads the rows into value blocks, starting a new block at each gap. Returns null when
        /// nothing is stored in the range.
        /// </summary>
        private (int, CalcValue[])[] ReadValueTuples(int row, int count)
        {
            int i = FindRunIndex(row);
            if (i < 0)
            {
                return null;
            }
            var list = new List<(int, CalcValue[])>();
            int firstRow = 0;
            var values = new List<CalcValue>();
            for (int k = i; k < RunCount; k++)
            {
                SegmentInfo run = Runs[k];
                if (run.c >= row + count)
                {
                    break;
                }
                int start = Math.Max(row, run.c);
                int end = Math.Min(row + count, run.e);
                if (values.Count > 0 && start > firstRow + values.Count)//中途跳行
                {
                    list.Add((firstRow, values.ToArray()));
                    values.Clear();
                }
                if (values.Count == 0)
                {
                    firstRow = start;
                }
                var offset = run.b - run.c;
                switch (run.iml)
                {
                    case ValueFlags.Number:
                        {
                            for (int j = start + offset; j < end + offset; j++)
                            {
                                CalcValue v = default(CalcValue);
                                v.Number = NumberValues[j];
                                values.Add(v);
                            }
                            break;
                        }
                    case ValueFlags.Text:
                        {
                            for (int j = start + offset; j < end + offset; j++)
                            {
                                CalcValue v = default(CalcValue);
                                v.TextIndex = TextIds[j];
                                values.Add(v);
                            }
                            break;
                        }
                    case ValueFlags.UserDefined:
                        {
                            for (int j = start + offset; j < end + offset; j++)
                            {
                                CalcValue v = default(CalcValue);
                                v.UserIndex = UserDefinedIds[j];
                                values.Add(v);
                            }
                            break;
                        }
                    case ValueFlags.Error:
                        {
                            for (int j = start + offset; j < end + offset; j++)
                            {
                                CalcValue v = default(CalcValue);
                                v.Error = ErrorValues[j];
                                values.Add(v);
                            }
                            break;
                        }
                    case ValueFlags.Logical:
                        {
                            for (int j = start + offset; j < end + offset; j++)
                            {
                                CalcValue v = default(CalcValue);
                                v.Logical = LogicalValues[j];
                                values.Add(v);
                            }
                            break;
                        }
                    case ValueFlags.Formula:
                        {
                            for (int j = start + offset; j < end + offset; j++)
                            {
                                // Formula values are evaluated on demand and converted from
                                // objects.
                                var v = ToCalcValue(GetFormulaValue(j - offset, j));
                                values.Add(v);
                            }
                            break;
                        }
                    default:
                        break;
                }
            }
            if (values.Count > 0)
            {
                list.Add((firstRow, values.ToArray()));
            }
            if (list.Count > 0)
                return list.ToArray();
            return null;
        }

        /// <summary>
        /// Writes stored values for rows row+startIndex up to row+length into column colIndex of
        /// dest, indexed by offset from row. Gap rows are skipped, not written.
        /// </summary>
        internal void CopyToGrid(CellGrid3 dest, int row, int length, int colIndex, int startIndex)
        {
            int i = FindRunIndex(row + startIndex);
            var n = startIndex;
            while (n < length)
            {
                int position = row + n;
                if (i < 0 || i >= RunCount)
                {
                    break;
                }
                SegmentInfo run = Runs[i];
                if (position < run.c)
                {
                    // Jumps over the gap to the next run's start.
                    n = Math.Min(length, run.c - row);
                }
                else
                {
                    if (position >= run.e)
                    {
                        i++;
                        continue;
                    }
                    int runEnd = Math.Min(length, run.e - row);
                    while (n < runEnd)
                    {
                        int valueIndex = run.b + row + n - run.c;
                        dest[n, colIndex] = ReadCalcValue(run, valueIndex);
                        n++;
                    }
                    i++;
                    continue;
                }
            }
        }

        /// <summary>
        /// Formula and spill runs come back as a default value.
        /// </summary>
        private CalcValue ReadCalcValue(SegmentInfo run, int valueIndex)
        {
            CalcValue result = default(CalcValue);
            if (run.iml == ValueFlags.Number)
            {
                result.Number = NumberValues[valueIndex];
            }
            else if (run.iml == ValueFlags.Text)
            {
                result.TextIndex = TextIds[valueIndex];
            }
            else if (run.iml == ValueFlags.UserDefined)
            {
                result.UserIndex = UserDefinedIds[valueIndex];
            }
            else if (run.iml == ValueFlags.Error)
            {
                result.Error = ErrorValues[valueIndex];
            }
            else if (run.iml == ValueFlags.Logical)
            {
                result.Logical = LogicalValues[valueIndex];
            }

            return result;
        }
        internal static CalcValue ToCalcValue(object value)
        {
            CalcValue result = default(CalcValue);
            if (value is double)
            {
                var v = (double)value;
                result.Number = v;
            }
            else
            {
                if (value is string text)
                {
                    result.Text = text;
                }
                else if (value is bool)
                {
                    var v = (bool)value;
                    result.Logical = v;
                }
                else if (value is CalcError)
                {
                    var v = (CalcError)value;
                    result.Error = v;
                }
                else
                {
                    result.ObjectValue = value;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the formula cell, recalculating it if Dirty. Unless allowArray is set, an array
        /// result is reduced to its top-left element, or to #SPILL! when the holder's check fails.
        /// </summary>
        internal CellValue3 GetFormulaCell(int row, int valueIndex, bool forceRecalc = true, bool allowArray = false, bool onlyCacheValue = false)
        {
            if (onlyCacheValue)
            {
                return FormulaValues[valueIndex];
            }
            if (forceRecalc)
            {
                Sheet.FormulaEngine.fi(true);
            }
            CellValue3 result2 = FormulaValues[valueIndex];
            CalcState state = result2.State;
            // A cell met again while still Calculating has run into a cycle. It is marked Circle
            // or Interative according to the engine's flags.
            if (state == CalcState.Calculating && !Sheet.FormulaEngine.ef)
            {
                if (Sheet.FormulaEngine.ee)
                {
                    FormulaValues[valueIndex].State = state = CalcState.Circle;
                    result2.State = state;
                }
                else if (Sheet.FormulaEngine.en)
                {
                    FormulaValues[valueIndex].State = state = CalcState.Interative;
                    result2.State = state;
                }
            }
            if (state == CalcState.Circle || state == CalcState.Interative)
            {
                Sheet.FormulaEngine.iy();
            }
            else if (state == CalcState.Dirty)
            {
                StackPosition position = new StackPosition
                {
                    Source = Sheet,
                    Line = row,
                    Column = StoreIndex,
                    Offset = valueIndex,
                };
                Sheet.FormulaEngine.go(position);
                // The slot is reread, because the engine writes its result into the stored cell.
                result2 = FormulaValues[valueIndex];
            }
            if (result2.ValueKind == CellValueType2.Array)
            {
                // Array results may change the spill layout, so it is refreshed and the slot
                // reread.
                Sheet.SpillStore.d();
                result2 = FormulaValues[valueIndex];
            }
            if (result2.ValueKind == CellValueType2.Array && !allowArray)
            {
                CellValue3 result3 = default;
                result3.ReferenceId = result2.ReferenceId;
                result3.State = result2.State;
                if (result2.holder != null && result2.holder.IsSingleCellValue)
                {
                    CalcValue first = result2.Matrix[0, 0];
                    switch (first.RawKind)
                    {
                        case CellValueType2.Empty:
                            break;
                        case CellValueType2.Number:
                            result3.SetNumber(first.Number);
                            break;
                        case CellValueType2.Text:
                            if (first.TextIndex >= 0)
                                result3.SetText(first.TextIndex);
                            else
                                result3.SetText(Sheet.Styles.i(first.Text, false, false));
                            break;
                        case CellValueType2.Logical:
                            result3.SetLogical(first.Logical);
                            break;
                        case CellValueType2.Error:
                            result3.SetError(first.Error);
                            break;
                        case CellValueType2.UserDefined:
                            result3.SetUserDefined(first.UserIndex);
                            break;
                    }
                }
                else
                {
                    result3.SetError(CalcError.Spill);
                }
                return result3;
            }
            return result2;
        }
        private object GetFormulaValue(int row, int valueIndex)
        {
            CellValue3 value = GetFormulaCell(row, valueIndex);
            CellValueType2 kind = value.ValueKind;
            if (kind == CellValueType2.Number)
            {
                return value.GetNumber();
            }
            if (kind == CellValueType2.Text)
            {
                return Sheet.FormulaEngine.fd(value.GetText());
            }
            if (kind == CellValueType2.Logical)
            {
                return value.GetLogical();
            }
            if (kind == CellValueType2.Error)
            {
                return value.GetError();
            }
            if (kind == CellValueType2.Array)
            {
                // GetFormulaCell already reduced arrays, so reaching this line is not supported.
                throw new NotSupportedException();
            }
            if (kind == CellValueType2.UserDefined)
            {
                return Sheet.FormulaEngine.fe(value.GetUserDefined());
            }
            // Results of any other kind read as 0.
            return 0.0;
        }

        public static CalcValue GetArrayElement(CellValue3 formula, int sheetId, int row, int column)
        {
            var array = formula.Matrix;
            if (array == null)
            {
                return default;
            }
            // Positions outside the array give a default value rather than throwing.
            if (row >= array.GetLength(0) || column >= array.GetLength(1))
            {
                return default;
            }
            return array[row, column];
        }
        private CellValueIndex GetIndex()
        {
            // The lookup index is created on first use through CreateIndex and fetched from the
            // book on later calls.
            return Sheet.Book.dd.GetOrAdd<CellValueIndex>(this, CreateIndex);
        }
        public int? FindCachedIndex(string text, int start, int end)
        {
            var index = GetIndex();
            if (index != null)
                return index.FindTextRowValue(text, start, end);
            return null;
        }
        public CellRefSet FindStringRanges(string text, CellRefSet rows, int start, int end)
        {
            var index = GetIndex();
            if (index != null)
                return index.GetMatchingCellsByText(text, rows, start, end);
            return null;
        }
        public CellRefSet FindNumberRanges(double value, CellRefSet rows, int start, int end)
        {
            var index = GetIndex();
            if (index != null)
                return index.GetMatchingCellsByValues(value, rows, start, end);
            return null;
        }
        internal CellRefSet GetStringRanges(int start, int end, string text)
        {
            var index = GetIndex();
            if (index != null)
                return index.FindTextCells(start, end, text);
            return null;
        }
        internal CellRefSet GetNumberRanges(int start, int end, double value)
        {
            var index = GetIndex();
            if (index != null)
                return index.FindNumericCells(start, end, value);
            return null;
        }
        internal int? FindStringIndex(int start, int end, string text)
        {
            var index = GetIndex();
            if (index != null)
                return index.CountTextCells(start, end, text);
            return null;
        }
        internal int? FindNumberIndex(int start, int end, double value)
        {
            var index = GetIndex();
            if (index != null)
                return index.CountNumericCells(start, end, value);
            return null;
        }
        private CellValueIndex CreateIndex()
        {
            return new CellValueIndex(this);
        }
    }
}
