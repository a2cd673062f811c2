/*
 * Keeps the size, visibility, outline and flag state of one worksheet axis: rows, or columns when
 * isColumns is set. Explicit sizes and string values are stored as runs in AnchorCollection
 * objects, and hidden, format, font, lock, wrap, border, pattern and secondary spans are kept in
 * CellRefSet objects. Insert, delete, copy and cut shift all of these together and wrap the change
 * in the owning sheet's ul and uk calls. Outline groups and the collapsed summary rows are built
 * lazily from outlineLevels and are dropped by InvalidateCaches whenever the levels change. The
 * visible-run cache is dropped whenever the hidden spans change. Reading HeightOverrides first
 * sends pending wrap and lock spans to sheet.up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal partial class RowModel : ISheet, IFilterSheet
    {
        /// <summary>
        /// Set to true by HiddenRanges when one size is applied from index 0 across the whole axis.
        /// After that, GetHeightPixels returns the heights default for rows without an explicit run
        /// instead of DefaultRowHeight, and SetWrapFlag stops marking rows.
        /// </summary>
        private bool isLocked;
        /// <summary>
        /// Cached result of CreateGroups over outlineLevels; null means it must be rebuilt.
        /// InvalidateCaches and CloneFor reset it, and OutlineGroups rebuilds it on the next read.
        /// </summary>
        private List<RowOutline> outlineGroups;
        /// <summary>
        /// Selects the axis: the index limit (16384 for columns, 1048576 for rows), whether sizes
        /// are converted through the sheet's ts value, and the flag passed as !isColumns on every
        /// sheet notification.
        /// </summary>
        private readonly bool isColumns;
        private Worksheet3 sheet;
        /// <summary>
        /// Built on demand by VisibleHeights and set to null whenever the hidden spans change, so a
        /// stale cache is never walked by GetHeightOffset or GetRowAtOffset.
        /// </summary>
        private AnchorCollection<double> visibleHeightsCache;
        private bool isDirty;
        public double BaseHeight = -1d;
        /// <summary>
        /// Explicit sizes as runs. A negative value, including the -1 default, means no explicit
        /// size: IsHidden reports a negative default as hidden, and the size getters fall back to
        /// DefaultRowHeight or GetDefaultSize for negative values.
        /// </summary>
        private AnchorCollection<double> heights = new AnchorCollection<double>(-1d, false);
        /// <summary>
        /// String runs that follow their indices through insert, delete, copy and cut, and that
        /// ApplyHeight clears over a resized span.
        /// </summary>
        private AnchorCollection<string> messages = new AnchorCollection<string>("", false);
        private CellRefSet formatRanges = new CellRefSet();
        private CellRefSet fontRanges = new CellRefSet();
        private CellRefSet patternRanges = new CellRefSet();
        private CellRefSet borderRanges = new CellRefSet();
        /// <summary>
        /// Wrap and lock spans are pending work for rows: FlushPendingRanges turns them into
        /// CellRange5 lists for sheet.up and empties them.
        /// </summary>
        private CellRefSet wrapRanges = new CellRefSet();
        private CellRefSet lockRanges = new CellRefSet();
        /// <summary>
        /// Spans of hidden indices. They drive the visible-run cache, the navigation helpers, the
        /// hidden checks in the size getters and the collapse detection of outline groups.
        /// </summary>
        private CellRefSet hiddenRanges = new CellRefSet();
        private CellRefSet secondaryRanges = new CellRefSet();
        /// <summary>
        /// Outline level for each index, stored as runs. CreateGroups turns consecutive runs into
        /// nested RowOutline groups, and AddHiddenRows and RemoveHiddenRows raise or lower levels
        /// one step at a time.
        /// </summary>
        private AnchorCollection<int> outlineLevels = new AnchorCollection<int>();
        /// <summary>
        /// Summary-row indices of collapsed groups. A null value means CollapsedRows rebuilds it
        /// from the groups' IsCollapsed flags on the next read.
        /// </summary>
        private HashSet<int> collapsedRows = new HashSet<int>();
        /// <summary>
        /// When true, the summary row of a group is Start + Count, the index just after it. When
        /// false, it is Start - 1, the index just before it.
        /// </summary>
        private bool summaryBelow = true;

        /// <summary>
        /// Only stores the axis flag and the owner. All collections start empty with their field
        /// defaults.
        /// </summary>
        public RowModel(bool isColumns, Worksheet3 sheet)
        {
            this.isColumns = isColumns;
            this.sheet = sheet;
        }
        /// <summary>
        /// Takes the last level run's iva minus one, adds one more when SummaryBelow is set, and
        /// returns 0 with no runs. For example, a last iva of 10 gives 9, or 10 with SummaryBelow.
        /// Math.Max keeps the result at 0 or above.
        /// </summary>
        public int OutlineDepth
        {
            get
            {
                int depth = 0;
                if (outlineLevels != null && outlineLevels.RunCount > 0)
                {
                    depth = Math.Max(depth, outlineLevels[outlineLevels.RunCount - 1].iva - 1);
                    if (SummaryBelow)
                    {
                        depth++;
                    }
                }
                return depth;
            }
        }
        /// <summary>
        /// Takes the first level run's iuz and, when summaries are above, steps it back by one
        /// unless it is already 0. For example, an iuz of 5 gives 4 with SummaryBelow false and 5
        /// with it true. With no runs the sentinel int.MaxValue is replaced by 0.
        /// </summary>
        public int MinOutlineLevel
        {
            get
            {
                int level = int.MaxValue;
                bool found = false;
                if (outlineLevels != null && outlineLevels.RunCount > 0)
                {
                    found = true;
                    level = Math.Min(level, outlineLevels[0].iuz);
                    if (level > 0 && !SummaryBelow)
                    {
                        level--;
                    }
                }
                if (!found)
                {
                    return 0;
                }
                return level;
            }
        }
        /// <summary>
        /// Returns isColumns unchanged, so it is true only for the column-axis model.
        /// </summary>
        public bool IsLegacyFormat
        {
            get
            {
                return isColumns;
            }
        }
        public bool IsDirty
        {
            get => isDirty;
            set=> isDirty= value;
        }

        /// <summary>
        /// Gives 18.75 when the workbook's ru(0) equals the literal compared below, and 15
        /// otherwise. DefaultRowHeight returns this value for the row axis.
        /// </summary>
        public double StandardRowHeight
        {
            get
            {
                if (sheet.Workbook.ru(0) == "游ゴシック")
                {
                    return 18.75;
                }
                return 15d;
            }
        }
        /// <summary>
        /// Builds runs that cover only the visible indices. It seeds one -1 run over the whole
        /// axis, overlays every explicit run from HeightOverrides (which flushes pending spans
        /// first), removes the hidden spans with ClearSpans, and joins equal neighbours. The
        /// walkers that use it only sum run extents and never read the stored values.
        /// </summary>
        private AnchorCollection<double> VisibleHeights
        {
            get
            {
                if (visibleHeightsCache == null)
                {
                    visibleHeightsCache = new AnchorCollection<double>();
                    if (isColumns)
                    {
                        // One seed run over all 16384 columns, so that after the hidden spans are
                        // cleared the remaining runs describe exactly the visible stretches, even
                        // where no explicit size exists.
                        visibleHeightsCache.SetValue(0, 16384, -1d);
                    }
                    else
                    {
                        visibleHeightsCache.SetValue(0, 1048576, -1d);
                    }
                    foreach (RangeEntry<double> entry in this.HeightOverrides)
                    {
                        visibleHeightsCache.SetValue(entry.iuz, entry.d, entry.ivb);
                    }
                    visibleHeightsCache.ClearSpans(hiddenRanges);
                    // Joining equal runs after clearing leaves fewer runs for GetHeightOffset and
                    // GetRowAtOffset to walk.
                    visibleHeightsCache.JoinEqualRuns();
                }
                return visibleHeightsCache;
            }
        }
        /// <summary>
        /// Opens count new slots at index in every collection. Run collections give the new slots
        /// the value found at index - 1, so inserted rows inherit from the row before them, and
        /// content pushed past the axis limit is cleared. The sheet's ul is called first and uk
        /// last, both with the same span and RangeAction.Insert, so uk only runs once every
        /// collection has been shifted.
        /// </summary>
        public void InsertRows(int index, int count)
        {
            int limit = isColumns ? 16384 : 1048576;
            CellRefSet changed = new CellRefSet();
            // The inserted span itself; the same set is passed to both notifications.
            changed.p(index, count);
            sheet.ul(changed, !isColumns, RangeAction.Insert);
            if (outlineLevels.RunCount > 0)
            {
                bool overflow = false;
                int levelsEnd = outlineLevels[outlineLevels.RunCount - 1].iva;
                // Overflow can only happen when the insertion point falls before the end of the
                // last run and the shift pushes that end past the limit. For example, on rows with
                // a last run ending at 1048570, inserting 10 rows at 100 moves the end to 1048580,
                // so 4 indices starting at 1048576 are cleared after the shift.
                if (index < levelsEnd && levelsEnd + count > limit)
                {
                    overflow = true;
                }
                outlineLevels.InsertAfter(index - 1, count, outlineLevels.GetValue(index - 1));
                if (overflow)
                {
                    outlineLevels.ClearRange(limit, levelsEnd + count - limit);
                }
                // The outline groups and collapsed rows are derived from outlineLevels, so they
                // must be rebuilt after the shift.
                this.InvalidateCaches();
            }
            if (heights.RunCount > 0)
            {
                bool heightsOverflow = false;
                int heightsEnd = heights[heights.RunCount - 1].iva;
                if (index < heightsEnd && heightsEnd + count > limit)
                {
                    heightsOverflow = true;
                }
                bool isDefault;
                double previousHeight = heights.GetValue(index - 1, out isDefault);
                // When the row before index has no explicit height, the new rows get no explicit
                // height either, instead of copying the collection default into explicit runs.
                if (isDefault)
                {
                    heights.InsertAfter(index - 1, count);
                }
                else
                {
                    heights.InsertAfter(index - 1, count, previousHeight);
                }
                if (heightsOverflow)
                {
                    heights.ClearRange(limit, heightsEnd + count - limit);
                }
            }
            if (messages.RunCount > 0)
            {
                bool messagesOverflow = false;
                int messagesEnd = messages[messages.RunCount - 1].iva;
                if (index < messagesEnd && messagesEnd + count > limit)
                {
                    messagesOverflow = true;
                }
                // String runs also inherit from the preceding index, including an unset one.
                string value = messages.GetValue(index - 1);
                messages.InsertAfter(index - 1, count, value);
                if (messagesOverflow)
                {
                    messages.ClearRange(limit, messagesEnd + count - limit);
                }
            }
            // Every flag set goes through the same shift and overflow trim; the visible-run cache
            // is dropped right after the hidden spans move.
            this.ShiftRanges(hiddenRanges, index, count);
            this.visibleHeightsCache = null;
            this.ShiftRanges(secondaryRanges, index, count);
            this.ShiftRanges(formatRanges, index, count);
            this.ShiftRanges(fontRanges, index, count);
            this.ShiftRanges(lockRanges, index, count);
            this.ShiftRanges(wrapRanges, index, count);
            this.ShiftRanges(borderRanges, index, count);
            this.ShiftRanges(patternRanges, index, count);
            // Sent only after every collection has been shifted, so anything reacting to uk sees a
            // consistent model.
            sheet.uk(changed, !isColumns, RangeAction.Insert);
        }
        /// <summary>
        /// Same overflow rule as the run collections, but read from the iuy of the last span. A set
        /// with no spans is left alone, because there is nothing to shift.
        /// </summary>
        private void ShiftRanges(CellRefSet ranges, int index, int count)
        {
            int limit = isColumns ? 16384 : 1048576;
            if (ranges.SpanCount > 0)
            {
                bool overflow = false;
                int rangesEnd = ranges[ranges.SpanCount - 1].iuy;
                if (index < rangesEnd && rangesEnd + count > limit)
                {
                    overflow = true;
                }
                ranges.InsertIndexes(index, count);
                if (overflow)
                {
                    ranges.ClearRange(limit, rangesEnd + count - limit);
                }
            }
        }
        /// <summary>
        /// Removes the span from outline levels, hidden and secondary spans, heights, strings and
        /// the format, font, wrap, lock, pattern and border sets. The call is wrapped in ul and uk
        /// with RangeAction.Delete, and the group and visible-run caches are dropped.
        /// </summary>
        public void DeleteRows(int index, int count)
        {
            CellRefSet changed = new CellRefSet();
            changed.p(index, count);
            sheet.ul(changed, !isColumns, RangeAction.Delete);
            outlineLevels.DeleteRange(index, count);
            this.InvalidateCaches();
            hiddenRanges.DeleteIndexes(index, count);
            this.visibleHeightsCache = null;
            secondaryRanges.DeleteIndexes(index, count);
            // When the last height run has an iva of 16384 and the deletion does not end exactly
            // at 16384, that run is saved before DeleteRange and set again afterwards with its old
            // iuz, d and ivb. This keeps the entry at its original position. For example, a last
            // run at 16000..16384 is restored at 16000 after rows 5..14 are deleted. The
            // comparison uses 16384 on both axes.
            bool keepLast = heights.RunCount > 0 && heights[heights.RunCount - 1].iva == 16384 && !(index + count == 16384);
            RangeEntry<double> lastEntry;
            if (!keepLast)
            {
                lastEntry = default(RangeEntry<double>);
            }
            else
            {
                lastEntry = heights[heights.RunCount - 1];
            }
            var savedEntry = lastEntry;
            heights.DeleteRange(index, count);
            if (keepLast)
                heights.SetValue(savedEntry.iuz, savedEntry.d, savedEntry.ivb);

            messages.DeleteRange(index, count);
            formatRanges.DeleteIndexes(index, count);
            fontRanges.DeleteIndexes(index, count);
            wrapRanges.DeleteIndexes(index, count);
            lockRanges.DeleteIndexes(index, count);
            patternRanges.DeleteIndexes(index, count);
            borderRanges.DeleteIndexes(index, count);
            sheet.uk(changed, !isColumns, RangeAction.Delete);
        }
        /// <summary>
        /// Repeats the block copy total / count times at consecutive targets. Integer division
        /// drops any remainder: total 7 with count 3 makes two copies, at target and at target + 3.
        /// A count of 0 throws DivideByZeroException.
        /// </summary>
        public void Copy(int source, int count, int target, int total, ISheet destination)
        {
            int repeat = total / count;
            for (int i = 0; i < repeat; i++)
            {
                this.Copy(source, count, target + count * i, destination);
            }
        }
        /// <summary>
        /// Copies every collection for source..source+count into destination at target and leaves
        /// this model's own collections unchanged. Each run collection is copied, trimmed with
        /// KeepRange and moved by target - source with MoveRuns. The destination span is cleared
        /// first so that stale values do not survive, and then the copy is merged in. The
        /// destination's ul and uk bracket the whole copy with RangeAction.Copy.
        /// </summary>
        public void Copy(int source, int count, int target, ISheet destination)
        {
            CellRefSet changed = new CellRefSet();
            changed.p(source, count);
            destination.bp.ul(changed, !isColumns, RangeAction.Copy);
            AnchorCollection<int> levels = outlineLevels.Copy();
            // For example, source 10, count 3 and target 20 keep the runs over 10..12 and move
            // them by +10 so they land on 20..22.
            levels.KeepRange(source, count);
            levels.MoveRuns(target - source);
            destination.at.ClearRange(target, count);
            // If both defaults match, the trimmed runs can be merged as they are with y. Otherwise
            // the target span is first set explicitly to the source default, so that unset source
            // indices do not show the destination's different default, and then each run is
            // written.
            if (levels.DefaultValue == destination.at.DefaultValue)
            {
                destination.at.y(levels);
            }
            else
            {
                destination.at.SetValue(target, count, levels.DefaultValue);
                foreach (RangeEntry<int> levelEntry in levels)
                {
                    destination.at.SetValue(levelEntry.iuz, levelEntry.d, levelEntry.ivb);
                }
            }
            // The destination's outline levels changed, so its groups and collapsed rows must be
            // rebuilt.
            destination.InvalidateCaches();
            // The hidden spans go through ae, u, MoveSpans, ClearRange and r. They are written
            // both into destination.ao, which in this class returns the hidden spans, and into
            // destination.bc, which returns the secondary spans.
            CellRefSet hidden = this.hiddenRanges.ae();
            hidden.u(source, count);
            hidden.MoveSpans(target - source, 0);
            destination.ao.ClearRange(target, count);
            destination.ao.r(hidden);
            destination.bc.ClearRange(target, count);
            destination.bc.r(hidden);
            AnchorCollection<double> copiedHeights = heights.Copy();
            copiedHeights.KeepRange(source, count);
            copiedHeights.MoveRuns(target - source);
            destination.ap.ClearRange(target, count);
            if (copiedHeights.DefaultValue == destination.ap.DefaultValue)
            {
                destination.ap.y(copiedHeights);
            }
            else
            {
                destination.ap.SetValue(target, count, copiedHeights.DefaultValue);
                foreach (RangeEntry<double> heightEntry in copiedHeights)
                {
                    destination.ap.SetValue(heightEntry.iuz, heightEntry.d, heightEntry.ivb);
                }
            }
            // String runs are merged with y straight after clearing, without the default
            // comparison used for levels and heights.
            AnchorCollection<string> copiedMessages = messages.Copy();
            copiedMessages.KeepRange(source, count);
            copiedMessages.MoveRuns(target - source);
            destination.aq.ClearRange(target, count);
            destination.aq.y(copiedMessages);
            // The six flag sets follow the same ae, u, MoveSpans, ClearRange and r sequence as the
            // hidden spans, each going into the matching destination set.
            CellRefSet formats = formatRanges.ae();
            formats.u(source, count);
            formats.MoveSpans(target - source, 0);
            destination.ay.ClearRange(target, count);
            destination.ay.r(formats);
            CellRefSet fonts = fontRanges.ae();
            fonts.u(source, count);
            fonts.MoveSpans(target - source, 0);
            destination.FontRanges.ClearRange(target, count);
            destination.FontRanges.r(fonts);
            CellRefSet locks = lockRanges.ae();
            locks.u(source, count);
            locks.MoveSpans(target - source, 0);
            destination.ba.ClearRange(target, count);
            destination.ba.r(locks);
            CellRefSet wraps = wrapRanges.ae();
            wraps.u(source, count);
            wraps.MoveSpans(target - source, 0);
            destination.az.ClearRange(target, count);
            destination.az.r(wraps);
            CellRefSet borders = borderRanges.ae();
            borders.u(source, count);
            borders.MoveSpans(target - source, 0);
            destination.ax.ClearRange(target, count);
            destination.ax.r(borders);
            CellRefSet patterns = patternRanges.ae();
            patterns.u(source, count);
            patterns.MoveSpans(target - source, 0);
            destination.aw.ClearRange(target, count);
            destination.aw.r(patterns);
            destination.bp.uk(changed, !isColumns, RangeAction.Copy);
        }
        /// <summary>
        /// Works like Copy, but also clears each of this model's collections over the source span,
        /// and tells both sheets with RangeAction.Cut. Each source copy is taken before the source
        /// is cleared, so overlapping spans still move the original values. For example, source 10,
        /// count 5 and target 12 copy 10..14 first, then clear 10..14, then clear and fill 12..16,
        /// which leaves 10 and 11 empty.
        /// </summary>
        public void CutRows(int source, int count, int target, ISheet destination)
        {
            CellRefSet targetChanged = new CellRefSet();
            targetChanged.p(target, count);
            CellRefSet sourceChanged = new CellRefSet();
            sourceChanged.p(source, count);
            destination.bp.ul(targetChanged, !isColumns, RangeAction.Cut);
            // Reference comparison between this model and the destination. Within one model only
            // the destination pair of notifications is sent, so the same sheet is not told twice.
            if (this != destination)
            {
                sheet.ul(sourceChanged, !isColumns, RangeAction.Cut);
            }
            AnchorCollection<int> levels = outlineLevels.Copy();
            levels.KeepRange(source, count);
            levels.MoveRuns(target - source);
            outlineLevels.ClearRange(source, count);
            destination.at.ClearRange(target, count);
            if (levels.DefaultValue == destination.at.DefaultValue)
            {
                destination.at.y(levels);
            }
            else
            {
                destination.at.SetValue(target, count, levels.DefaultValue);
                foreach (RangeEntry<int> levelEntry in levels)
                {
                    destination.at.SetValue(levelEntry.iuz, levelEntry.d, levelEntry.ivb);
                }
            }
            // Both models have changed outline levels, so both caches are dropped.
            this.InvalidateCaches();
            destination.InvalidateCaches();
            CellRefSet hidden = this.hiddenRanges.ae();
            hidden.u(source, count);
            hidden.MoveSpans(target - source, 0);
            this.hiddenRanges.ClearRange(source, count);
            destination.ao.ClearRange(target, count);
            destination.ao.r(hidden);
            destination.bc.ClearRange(target, count);
            destination.bc.r(hidden);
            AnchorCollection<double> copiedHeights = heights.Copy();
            copiedHeights.KeepRange(source, count);
            copiedHeights.MoveRuns(target - source);
            heights.ClearRange(source, count);
            destination.ap.ClearRange(target, count);
            if (copiedHeights.DefaultValue == destination.ap.DefaultValue)
            {
                destination.ap.y(copiedHeights);
            }
            else
            {
                destination.ap.SetValue(target, count, copiedHeights.DefaultValue);
                foreach (RangeEntry<double> heightEntry in copiedHeights)
                {
                    destination.ap.SetValue(heightEntry.iuz, heightEntry.d, heightEntry.ivb);
                }
            }
            AnchorCollection<string> copiedMessages = messages.Copy();
            copiedMessages.KeepRange(source, count);
            copiedMessages.MoveRuns(target - source);
            messages.ClearRange(source, count);
            destination.aq.ClearRange(target, count);
            destination.aq.y(copiedMessages);
            CellRefSet formats = formatRanges.ae();
            formats.u(source, count);
            formats.MoveSpans(target - source, 0);
            formatRanges.ClearRange(source, count);
            destination.ay.ClearRange(target, count);
            destination.ay.r(formats);
            CellRefSet fonts = fontRanges.ae();
            fonts.u(source, count);
            fonts.MoveSpans(target - source, 0);
            fontRanges.ClearRange(source, count);
            destination.FontRanges.ClearRange(target, count);
            destination.FontRanges.r(fonts);
            CellRefSet locks = lockRanges.ae();
            locks.u(source, count);
            locks.MoveSpans(target - source, 0);
            lockRanges.ClearRange(source, count);
            destination.ba.ClearRange(target, count);
            destination.ba.r(locks);
            CellRefSet wraps = wrapRanges.ae();
            wraps.u(source, count);
            wraps.MoveSpans(target - source, 0);
            wrapRanges.ClearRange(source, count);
            destination.az.ClearRange(target, count);
            destination.az.r(wraps);
            CellRefSet borders = borderRanges.ae();
            borders.u(source, count);
            borders.MoveSpans(target - source, 0);
            borderRanges.ClearRange(source, count);
            destination.ax.ClearRange(target, count);
            destination.ax.r(borders);
            CellRefSet patterns = patternRanges.ae();
            patterns.u(source, count);
            patterns.MoveSpans(target - source, 0);
            patternRanges.ClearRange(source, count);
            destination.aw.ClearRange(target, count);
            destination.aw.r(patterns);
            destination.bp.uk(targetChanged, !isColumns, RangeAction.Cut);
            if (this != destination)
            {
                sheet.uk(sourceChanged, !isColumns, RangeAction.Cut);
            }
        }
        /// <summary>
        /// The full window of 1048576 rows by 16384 columns, without the extra hidden and height
        /// extents for columns.
        /// </summary>
        public CellRange5 UsedRange
        {
            get
            {
                return this.GetUsedRange(new CellRange5(0, 0, 1048576, 16384));
            }
        }
        /// <summary>
        /// Limits the search to the given window and leaves out the hidden and height extents on
        /// the column axis.
        /// </summary>
        public CellRange5 GetUsedRange(CellRange5 range)
        {
            return this.ComputeRange(range, false);
        }
        /// <summary>
        /// Searches the full window; includeAll adds the hidden and height extents on the column
        /// axis too.
        /// </summary>
        public CellRange5 GetUsedRangeFor(bool includeAll)
        {
            return this.ComputeRange(new CellRange5(0, 0, 1048576, 16384), includeAll);
        }
        /// <summary>
        /// Takes the row or column window from range and unions the extents of outline levels with,
        /// for rows or when includeAll is set, the hidden spans and explicit sizes. int.MaxValue
        /// and int.MinValue mark "nothing found". Only Row and RowCount, or Column and ColumnCount,
        /// are set, with the count computed as last - first. For example, level runs at 5..7 and a
        /// height run at 3 give first 3 and last 8, so Row is 3 and RowCount is 5.
        /// </summary>
        public CellRange5 ComputeRange(CellRange5 range, bool includeAll)
        {
            CellRange5 result = CellRange5.Empty;
            int start;
            int count;
            if (this.isColumns)
            {
                start = range.StartColumn;
                count = range.ColumnCount;
            }
            else
            {
                start = range.StartRow;
                count = range.RowCount;
            }
            Tuple<int, int> outlineExtent = this.GetOutlineExtent(start, count);
            int first = outlineExtent.Item1;
            int last = outlineExtent.Item2;
            if (!this.isColumns || includeAll)
            {
                Tuple<int, int> hiddenExtent = this.GetHiddenExtent(start, count);
                first = Math.Min(first, hiddenExtent.Item1);
                last = Math.Max(last, hiddenExtent.Item2);
                Tuple<int, int> heightExtent = this.GetHeightExtent(start, count);
                first = Math.Min(first, heightExtent.Item1);
                last = Math.Max(last, heightExtent.Item2);
            }
            // If no collection has anything inside the window, the result stays CellRange5.Empty.
            if (this.isColumns)
            {
                if (first != 2147483647 && last != -2147483648)
                {
                    result.Column = first;
                    result.ColumnCount = last - first;
                }
            }
            else if (first != 2147483647 && last != -2147483648)
            {
                result.Row = first;
                result.RowCount = last - first;
            }
            return result;
        }
        /// <summary>
        /// Trims a copy of the levels to the window and returns the first run's iuz and the last
        /// run's iva, or the sentinels if nothing is left.
        /// </summary>
        private Tuple<int, int> GetOutlineExtent(int start, int count)
        {
            int first = 2147483647;
            int last = -2147483648;
            if (this.outlineLevels.Any<RangeEntry<int>>())
            {
                AnchorCollection<int> levels = this.outlineLevels.Copy();
                levels.KeepRange(start, count);
                if (levels.Any<RangeEntry<int>>())
                {
                    int levelsStart = levels[0].iuz;
                    int levelsEnd = levels[levels.RunCount - 1].iva;
                    first = levelsStart;
                    last = levelsEnd;
                }
            }
            return Tuple.Create<int, int>(first, last);
        }
        /// <summary>
        /// Returns the first span's iux and the last span's iuy within the window. When the last
        /// span reaches 1048576, first becomes -1 and last becomes that span's iux. For example,
        /// spans 5..9 and 100..1048575 give first -1 and last 100.
        /// </summary>
        private Tuple<int, int> GetHiddenExtent(int start, int count)
        {
            int first = 2147483647;
            int last = -2147483648;
            if (this.hiddenRanges.Any<IndexSpan>())
            {
                CellRefSet hidden = this.hiddenRanges.ae();
                hidden.u(start, count);
                if (hidden.Any<IndexSpan>())
                {
                    int hiddenStart = hidden[0].iux;
                    int hiddenEnd = hidden[hidden.SpanCount - 1].iuy;
                    if (hiddenEnd == 1048576)
                    {
                        hiddenStart = -1;
                        hiddenEnd = hidden[hidden.SpanCount - 1].iux;
                    }
                    first = hiddenStart;
                    last = hiddenEnd;
                }
            }
            return Tuple.Create<int, int>(first, last);
        }
        /// <summary>
        /// Same rule as the hidden extent, applied to explicit size runs: a last run ending at
        /// 1048576 gives first -1 and last equal to that run's iuz.
        /// </summary>
        private Tuple<int, int> GetHeightExtent(int start, int count)
        {
            int first = 2147483647;
            int last = -2147483648;
            if (this.heights.Any<RangeEntry<double>>())
            {
                AnchorCollection<double> sizes = this.heights.Copy();
                sizes.KeepRange(start, count);
                if (sizes.Any<RangeEntry<double>>())
                {
                    int sizesStart = sizes[0].iuz;
                    int sizesEnd = sizes[sizes.RunCount - 1].iva;
                    if (sizesEnd == 1048576)
                    {
                        sizesStart = -1;
                        sizesEnd = sizes[sizes.RunCount - 1].iuz;
                    }
                    first = sizesStart;
                    last = sizesEnd;
                }
            }
            return Tuple.Create<int, int>(first, last);
        }
        /// <summary>
        /// Reads the raw heights field, so unlike HeightOverrides it does not flush pending spans.
        /// </summary>
        public bool HasHeights
        {
            get
            {
                return heights.RunCount > 0;
            }
        }
        /// <summary>
        /// For columns, GetDefaultSize for the Screen target is turned into stored units with
        /// PointsToPixels, without padding, using the sheet's ts(Screen). For rows it is
        /// StandardRowHeight.
        /// </summary>
        public double DefaultRowHeight
        {
            get
            {
                if (this.isColumns)
                {
                    double defaultSize = this.GetDefaultSize(RenderTarget.Screen);
                    double digitWidth = this.sheet.ts(RenderTarget.Screen);
                    return RowModel.PointsToPixels(defaultSize, digitWidth, false);
                }
                return this.StandardRowHeight;
            }
        }
        /// <summary>
        /// A negative heights default counts as hidden. Setting true stores -1. Setting false
        /// replaces a negative default with DefaultRowHeight. Assigning the current state does
        /// nothing.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return heights.DefaultValue < 0.0;
            }
            set
            {
                if (value != this.IsHidden)
                {
                    if (value)
                    {
                        heights.DefaultValue = -1.0;
                        return;
                    }
                    if (heights.DefaultValue < 0.0)
                    {
                        heights.DefaultValue = this.DefaultRowHeight;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the heights default when it is 0 or more and DefaultRowHeight otherwise. The
        /// setter writes the default directly, so assigning a negative value also makes IsHidden
        /// true.
        /// </summary>
        public double RowHeight
        {
            get
            {
                if (heights.DefaultValue >= 0)
                {
                    return heights.DefaultValue;
                }
                return this.DefaultRowHeight;
            }
            set
            {
                heights.DefaultValue = value;
            }
        }
        /// <summary>
        /// For columns, the stored default is converted with PixelsToPoints, or GetDefaultSize is
        /// used when no default is set. For rows, RowHeight is multiplied by 96/72. The setter
        /// rounds first and does the reverse: setting 20 on rows stores 20 / 96 * 72 = 15, and
        /// reading back gives 15 * 96 / 72 = 20.
        /// </summary>
        public double HeightInPoints
        {
            get
            {
                if (this.isColumns)
                {
                    if (heights.DefaultValue >= 0.0)
                    {
                        double digitWidth = this.sheet.ts(RenderTarget.Screen);
                        return RowModel.PixelsToPoints(heights.DefaultValue, digitWidth, false);
                    }
                    return this.GetDefaultSize(RenderTarget.Screen);
                }
                else
                {
                    return this.RowHeight * 96.0 / 72.0;
                }
            }
            set
            {
                if (this.isColumns)
                {
                    this.RowHeight = RowModel.PointsToPixels(Math.Round(value), this.sheet.ts(RenderTarget.Screen), false);
                    return;
                }
                this.RowHeight = Math.Round(value) / 96.0 * 72.0;
            }
        }
        /// <summary>
        /// The getter sends RowHeight through PixelsToPoints without padding and back through
        /// PointsToPixels with padding. The setter only acts on columns; on the row axis an
        /// assignment changes nothing.
        /// </summary>
        public double HeightInPixels
        {
            get
            {
                double digitWidth = this.sheet.ts(RenderTarget.Screen);
                return RowModel.PointsToPixels(RowModel.PixelsToPoints(this.RowHeight, digitWidth, false), digitWidth, true);
            }
            set
            {
                if (this.isColumns)
                {
                    double digitWidth = this.sheet.ts(RenderTarget.Screen);
                    double pixels = RowModel.PixelsToPoints(value, digitWidth, true);
                    this.RowHeight = RowModel.PointsToPixels(pixels, digitWidth, false);
                }
            }
        }
        /// <summary>
        /// Has three branches. For the enum's default target, the padding is ceil(w / 4) * 2 + 1,
        /// the base is floor(2158 / 256 * w + 0.5) because Math.Floor(2158.08) is 2158, and the sum
        /// is rounded up to a multiple of 8. For example, w = 7 gives padding 5, base 59 and result
        /// 64. When Workbook.kn is enabled, the same formula uses the Screen value and goes through
        /// FontMetrics.PointsToPixels. Otherwise the result is w * 9.140625.
        /// </summary>
        private double GetDefaultSize(RenderTarget target)
        {
            double digitWidth = this.sheet.ts(target);
            if (target == default(RenderTarget))
            {
                double padding = Math.Ceiling(digitWidth / 4.0) * 2.0 + 1.0;
                var baseWidth = Math.Floor(Math.Floor(2158.08) / 256.0 * digitWidth + 0.5);
                return Math.Ceiling((baseWidth + padding) / 8.0) * 8;
            }
            else if (this.sheet.Workbook.kn != null && this.sheet.Workbook.kn.IsEnabled == true)
            {
                digitWidth = this.sheet.ts(RenderTarget.Screen);
                double padding = Math.Ceiling(digitWidth / 4.0) * 2.0 + 1.0;
                var width = Math.Floor(Math.Floor(2158.08) / 256.0 * digitWidth + 0.5);
                var ret = FontMetrics.PointsToPixels(Math.Ceiling((width + padding) / 8.0) * 8d, -1);
                return ret;
            }
            return digitWidth * 9.140625;
        }
        /// <summary>
        /// Convenience overload that discards the isDefault flag.
        /// </summary>
        public double GetHeightPixels(int index, bool includeHidden = true)
        {
            bool isDefault;
            return this.GetHeightPixels(index, out isDefault, includeHidden);
        }
        /// <summary>
        /// Returns 0 and isDefault false for a hidden index only when includeHidden is false.
        /// Reading through HeightOverrides flushes pending spans first. A negative stored value
        /// returns DefaultRowHeight. For rows without an explicit run, the result is
        /// DefaultRowHeight unless IsLocked is set, in which case it is the heights default.
        /// Columns return the stored value unchanged.
        /// </summary>
        public double GetHeightPixels(int index, out bool isDefault, bool includeHidden = true)
        {
            if (!includeHidden)
            {
                if (this.hiddenRanges.b(index))
                {
                    isDefault = false;
                    return 0.0;
                }
            }
            double size = this.HeightOverrides.GetValue(index, out isDefault);
            if (size < 0.0)
            {
                return this.DefaultRowHeight;
            }
            if (!this.isColumns)
            {
                if (isDefault)
                {
                    if (!this.IsLocked)
                    {
                        return this.DefaultRowHeight;
                    }
                    return heights.DefaultValue;
                }
                else
                {
                    double explicitSize = this.HeightOverrides.GetValue(index);
                    if (explicitSize < 0.0)
                    {
                        return this.DefaultRowHeight;
                    }
                    return explicitSize;
                }
            }
            return size;
        }
        /// <summary>
        /// Turns a stored value into a whole count with floor((256 * size + floor(128 / w)) / 256 *
        /// w), then optionally adds the padding ceil(w / 4) * 2 + 1. For example, size 8.43 with w
        /// = 7 gives floor(2176.08 / 256 * 7) = 59, or 64 with padding. Zero or negative input
        /// gives 0.
        /// </summary>
        public static double PixelsToPoints(double size, double digitWidth, bool withPadding)
        {
            if (size <= 0.0)
            {
                return 0.0;
            }
            size = Math.Floor((256.0 * size + Math.Floor(128.0 / digitWidth)) / 256.0 * digitWidth);
            if (withPadding)
            {
                size += Math.Ceiling(digitWidth / 4.0) * 2.0 + 1.0;
            }
            return size;
        }
        /// <summary>
        /// Subtracts the padding when asked (returning 0 if nothing remains) and rounds down to a
        /// 1/256 step of w. For example, 64 with w = 7 and padding becomes 59, then floor(59 / 7 *
        /// 256) / 256 = 2157 / 256 = 8.42578, so a round trip from 8.43 lands on the 1/256 grid.
        /// </summary>
        public static double PointsToPixels(double size, double digitWidth, bool withPadding)
        {
            if (size <= 0.0)
            {
                return 0.0;
            }
            if (withPadding)
            {
                double padding = Math.Ceiling(digitWidth / 4.0) * 2.0 + 1.0;
                size -= padding;
                if (size <= 0.0)
                {
                    return 0.0;
                }
            }
            return Math.Floor(size / digitWidth * 256.0) / 256.0;
        }
        /// <summary>
        /// Takes the Screen value from GetRowHeightFor and converts it with PointsToPixels
        /// including padding. A zero value, which is also what a hidden index gives when
        /// includeHidden is false, returns 0 at once.
        /// </summary>
        public double GetRowHeightPoints(int index, bool includeHidden = true)
        {
            double size = this.GetRowHeightFor(RenderTarget.Screen, index, includeHidden);
            if (size == 0.0)
            {
                return 0.0;
            }
            double digitWidth = this.sheet.ts(RenderTarget.Screen);
            return RowModel.PointsToPixels(size, digitWidth, true);
        }
        /// <summary>
        /// Rejects sizes outside 0..255 with ArgumentOutOfRangeException. A positive size is
        /// snapped by a PixelsToPoints round trip with padding followed by PointsToPixels without
        /// it. For example, 10 with w = 7 gives 75 and then 2742 / 256 = 10.7109. The result goes
        /// to HiddenRanges, where 0 hides the span.
        /// </summary>
        public void SetRowHeightChecked(int index, int count, double size)
        {
            if (size < 0.0 || size > 255.0)
            {
                throw new ArgumentOutOfRangeException("size", Resources.LocalizedMessages.ExceptionOutOfRangeColumnWidth);
            }
            if (size > 0.0)
            {
                double digitWidth = this.sheet.ts(RenderTarget.Screen);
                size = RowModel.PointsToPixels(RowModel.PixelsToPoints(size, digitWidth, true), digitWidth, false);
            }
            this.HiddenRanges(index, count, size);
        }
        /// <summary>
        /// Negative input throws ArgumentException, and the value is rounded first. Columns convert
        /// with PointsToPixels without padding and must land within 0..255; the error message
        /// carries PixelsToPoints(255, w) as the limit. Rows store pixels * 72 / 96. For example,
        /// 20 pixels becomes 15, and 70 pixels on columns with w = 7 becomes 10.
        /// </summary>
        public void SetHeightInPixels(int index, int count, double pixels)
        {
            if (pixels < 0.0)
            {
                throw new ArgumentException();
            }
            pixels = Math.Round(pixels);
            if (this.isColumns)
            {
                double digitWidth = this.sheet.ts(RenderTarget.Screen);
                double characters = RowModel.PointsToPixels(pixels, digitWidth, false);
                if (characters < 0.0 || characters > 255.0)
                {
                    double maxPixels = RowModel.PixelsToPoints(255.0, digitWidth, false);
                    throw new ArgumentOutOfRangeException("widthInCharacters", string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources.LocalizedMessages.ExceptionOutOfRangeColumnWidthPixels, new object[]
                    {
                        maxPixels
                    }));
                }
                this.HiddenRanges(index, count, characters);
                return;
            }
            this.HiddenRanges(index, count, pixels * 72 / 96);
        }
        /// <summary>
        /// Gives the size for one render target. An explicit 0 returns 0. For columns, negative
        /// values fall back to GetDefaultSize(target). The Pdf target returns w * size, or a
        /// PixelsToPoints and FontMetrics conversion when Workbook.kn is enabled. Other targets use
        /// PixelsToPoints. For rows, negative values become DefaultRowHeight. The default target
        /// returns ceil(size * 96 / 72), so 15 gives 20 and 15.5 gives 21.
        /// </summary>
        public double GetRowHeightFor(RenderTarget target, int index, bool includeHidden = true)
        {
            if (!includeHidden)
            {
                if (this.hiddenRanges.b(index))
                {
                    return 0.0;
                }
            }
            bool isDefault;
            double size = this.HeightOverrides.GetValue(index, out isDefault);
            if (size == 0.0)
            {
                return 0.0;
            }

            if (this.isColumns)
            {
                if (size < 0.0)
                {
                    return this.GetDefaultSize(target);
                }
                double digitWidth;
                // When Workbook.kn is enabled, the Pdf target is measured with the Screen value
                // instead of its own.
                if (target == RenderTarget.Pdf && this.sheet.Workbook.kn != null && this.sheet.Workbook.kn.IsEnabled)
                {
                    digitWidth = this.sheet.ts(RenderTarget.Screen);
                }
                else
                {
                    digitWidth = this.sheet.ts(target);
                }
                if (target == RenderTarget.Pdf)
                {
                    if (this.sheet.Workbook.kn != null && this.sheet.Workbook.kn.IsEnabled == true)
                    {
                        double pixels = RowModel.PixelsToPoints(size, digitWidth, false);
                        var ret = FontMetrics.PointsToPixels(pixels, -1);
                        return ret;
                    }
                    return digitWidth * size;
                }
                return RowModel.PixelsToPoints(size, digitWidth, false);
            }
            else
            {
                if (size < 0.0)
                {
                    size = this.DefaultRowHeight;
                }

                if (target == default(RenderTarget))
                {
                    return Math.Ceiling(size * 96.0 / 72.0);
                }

                if (this.sheet.Workbook.kn != null && this.sheet.Workbook.kn.IsEnabled == true)
                {
                    var ret = FontMetrics.PointsToPixels(Math.Floor(FontMetrics.PixelsToPoints(size)), -1);
                    return ret;
                }
                return size;
            }
        }
        /// <summary>
        /// Applies the column-axis conversion on both axes: 0 stays 0, a negative value gives
        /// GetDefaultSize(target), and anything else goes through PixelsToPoints with the target's
        /// ts value. It has no Pdf special case.
        /// </summary>
        public double GetBaseHeightFor(RenderTarget target, int index, bool includeHidden = true)
        {
            if (!includeHidden)
            {
                if (this.hiddenRanges.b(index))
                {
                    return 0.0;
                }
            }
            bool isDefault;
            double size = this.HeightOverrides.GetValue(index, out isDefault);
            if (size == 0.0)
            {
                return 0.0;
            }
            if (size < 0.0)
            {
                return this.GetDefaultSize(target);
            }
            double digitWidth = this.sheet.ts(target);
            return RowModel.PixelsToPoints(size, digitWidth, false);
        }
        /// <summary>
        /// Collects every index where any input can change: 0, the limit, the ends of hidden spans
        /// and explicit runs, and the ends of auto-fit runs. These are sorted into segments that
        /// each hold one uniform value, so the value at a segment's first index stands for the
        /// whole segment. Segments that are hidden or have a size of 0 or less are left out of the
        /// result, whose default is 0. Auto-fit values are also written back into this model
        /// through HiddenRanges.
        /// </summary>
        public AnchorCollection<double> BuildHeightBoundaries(RenderTarget target)
        {
            HashSet<int> boundaries = new HashSet<int>();
            boundaries.Add(0);
            if (this.isColumns)
            {
                boundaries.Add(16384);
            }
            else
            {
                boundaries.Add(1048576);
            }
            foreach (IndexSpan span in this.hiddenRanges)
            {
                boundaries.Add(span.iux);
                boundaries.Add(span.iuy);
            }
            foreach (RangeEntry<double> entry in this.HeightOverrides)
            {
                boundaries.Add(entry.iuz);
                boundaries.Add(entry.iva);
            }

            AnchorCollection<double> result = new AnchorCollection<double>(0.0, true);
            AnchorCollection<double> autoHeights = new AnchorCollection<double>();
            AnchorCollection<double> autoWidths = new AnchorCollection<double>();

            // Auto-fit runs only on the row axis when sheet.ur() is true and only on the column
            // axis when sheet.ut() is true.
            bool autoFitRows = !this.isColumns && this.sheet.ur();
            bool autoFitColumns = this.isColumns && this.sheet.ut();
            // The sheet's ts value for the Pdf target. Each auto-fit column value is multiplied by
            // it before it is stored in the result.
            double pdfScale = this.sheet.ts(RenderTarget.Pdf);
            if (autoFitRows)
            {
                List<CellRange5> list = new List<CellRange5>();
                CellRange5 item = new CellRange5(0, 0, 1048576, 16384);
                list.Add(item);
                // Auto-fit covers the whole sheet window, and only the first item of the returned
                // tuple is used.
                autoHeights = this.sheet.uq(list, true).Item1;
                foreach (RangeEntry<double> heightEntry in autoHeights)
                {
                    boundaries.Add(heightEntry.iuz);
                    boundaries.Add(heightEntry.iva);
                }
            }

            if (autoFitColumns)
            {
                var list = new List<CellRange5>();
                var item = new CellRange5(0, 0, 1048576, 16384);
                list.Add(item);
                autoWidths = this.sheet.us(list);
                double digitWidth = this.sheet.ts(RenderTarget.Screen);
                // Each auto-fit width gets the same snap as SetRowHeightChecked: PixelsToPoints
                // with padding, then PointsToPixels without it, both using the Screen value. The
                // snapped value is written back over the same run.
                for (int i = 0; i < autoWidths.RunCount; i++)
                {
                    var widthEntry = autoWidths[i];
                    var pixels = RowModel.PixelsToPoints(widthEntry.ivb, digitWidth, true);
                    var characters = RowModel.PointsToPixels(pixels, digitWidth, false);
                    autoWidths.SetValue(widthEntry.iuz, widthEntry.d, characters);
                    boundaries.Add(widthEntry.iuz);
                    boundaries.Add(widthEntry.iva);
                }
            }

            List<int> sortedBoundaries = boundaries.ToList<int>();
            sortedBoundaries.Sort();
            for (int j = 0; j < sortedBoundaries.Count - 1; j++)
            {
                int segmentStart = sortedBoundaries[j];
                int segmentEnd = sortedBoundaries[j + 1];
                // Segments for which hiddenRanges.b is true at their first index get no entry in
                // the result.
                if (!this.hiddenRanges.b(segmentStart))
                {
                    RangeEntry<double> segment = new RangeEntry<double>
                    {
                        iuz = segmentStart,
                        d = segmentEnd - segmentStart
                    };
                    if (autoFitRows)
                    {
                        segment.ivb = autoHeights.GetValue(segmentStart);
                        // An auto-fit value of 0 falls back to the configured size. A nonzero
                        // value is also stored in the model over the segment's extent, which
                        // unhides it and takes ApplyHeight's side effects.
                        if (segment.ivb == 0.0)
                        {
                            segment.ivb = this.GetRowHeightFor(target, segmentStart, true);
                        }
                        else
                        {
                            this.HiddenRanges(segment.iuz, segment.d, segment.ivb);
                        }
                    }
                    else if (autoFitColumns)
                    {
                        double characters = autoWidths.GetValue(segmentStart);
                        segment.ivb = characters * pdfScale;
                        if (segment.ivb == 0.0)
                        {
                            segment.ivb = this.GetRowHeightFor(target, segmentStart, true);
                        }
                        else
                        {
                            this.HiddenRanges(segment.iuz, segment.d, characters);
                        }
                    }
                    else
                    {
                        segment.ivb = this.GetRowHeightFor(target, segmentStart, true);
                    }
                    // With a result default of 0.0, only positive sizes need an explicit run.
                    if (segment.ivb > 0.0)
                    {
                        result.SetRun(segment, true);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// A size of 0 or less only hides the span. A positive size that starts at 0 and covers the
        /// whole axis also becomes the heights default and sets IsLocked. For example, (0, 1048576,
        /// 20) on rows gives the default 20. In every positive case the size is applied and the
        /// span is made visible.
        /// </summary>
        public void HiddenRanges(int index, int count, double size)
        {
            if (size <= 0.0)
            {
                this.SetRowVisibility(index, count, true, false);
                return;
            }
            if (index == 0)
            {
                int limit = this.isColumns ? 16384 : 1048576;
                if (count >= limit)
                {
                    heights.DefaultValue = size;
                    this.IsLocked = true;
                }
            }
            this.ApplyHeight(index, count, size);
            this.SetRowVisibility(index, count, false, false);
        }
        /// <summary>
        /// Wrapped in the sheet's ul and uk with RangeAction.Resize. It writes the explicit size,
        /// calls formatRanges.p over the span, and clears the pending wrap and lock spans and the
        /// string runs there.
        /// </summary>
        public void ApplyHeight(int index, int count, double size)
        {
            CellRefSet changed = new CellRefSet();
            changed.p(index, count);
            sheet.ul(changed, !isColumns, RangeAction.Resize);
            heights.SetValue(index, count, size);
            formatRanges.p(index, count);
            wrapRanges.ClearRange(index, count);
            lockRanges.ClearRange(index, count);
            messages.ClearRange(index, count);
            sheet.uk(changed, !isColumns, RangeAction.Resize);
        }
        /// <summary>
        /// Drops only the pending wrap and lock work for the span and leaves sizes untouched.
        /// </summary>
        public void ClearDirtyFlags(int index, int count)
        {
            wrapRanges.ClearRange(index, count);
            lockRanges.ClearRange(index, count);
        }
        /// <summary>
        /// Clears explicit sizes and format spans over the span, the same work as ResetRowHeights.
        /// </summary>
        public void ClearSegment(int index, int count)
        {
            heights.ClearRange(index, count);
            formatRanges.ClearRange(index, count);
        }
        public bool? GetHiddenFlag(int index, int count)
        {
            return heights.t(index, count);
        }
        /// <summary>
        /// If the span that FindSpan returns starts at or before index, the result is that span's
        /// iuy, the first index after it. Otherwise index comes back unchanged. For example, with a
        /// hidden span at 5..8, index 6 gives 9.
        /// </summary>
        public int GetVisibleRow(int index)
        {
            int position = hiddenRanges.FindSpan(index);
            if (position >= 0 && hiddenRanges[position].iux <= index)
            {
                index = hiddenRanges[position].iuy;
            }
            return index;
        }
        /// <summary>
        /// Counts the visible indices before index by walking the visible runs: whole runs add
        /// their d, and the run that contains index adds index - iuz. An index inside a hidden gap
        /// gets the count up to the gap. For example, with 3..5 hidden, index 8 gives 3 + 2 = 5 and
        /// index 4 gives 3.
        /// </summary>
        public int GetHeightOffset(int index)
        {
            int offset = 0;
            for (int i = 0; i < VisibleHeights.RunCount; i++)
            {
                RangeEntry<double> entry = VisibleHeights[i];
                if (index < entry.iva)
                {
                    if (index > entry.iuz)
                    {
                        offset += index - entry.iuz;
                    }
                    return offset;
                }
                offset += entry.d;
            }
            return offset;
        }

        /// <summary>
        /// Reverses GetHeightOffset: it finds the run whose cumulative extent passes offset and
        /// returns iuz + offset - position. An offset past the last visible index returns -1. With
        /// 3..5 hidden, offset 4 gives 6 + 4 - 3 = 7, and GetHeightOffset(7) gives 4 back.
        /// </summary>
        public int GetRowAtOffset(int offset)
        {
            int position = 0;
            for (int i = 0; i < VisibleHeights.RunCount; i++)
            {
                RangeEntry<double> entry = VisibleHeights[i];
                if (offset < position + entry.d)
                {
                    return entry.iuz + offset - position;
                }
                position += entry.d;
            }
            return -1;
        }

        public IEnumerable<IndexSpan> EnumerateRanges(int start, int count, bool skipHidden = false)
        {
            // Works on a copy of the hidden spans, so that zero-size runs can be added to it
            // without changing the model's own hidden set.
            CellRefSet hidden = this.hiddenRanges.ae();
            if (this.heights != null)
            {
                foreach (RangeEntry<double> entry in this.heights)
                {
                    // Runs with a stored value of 0 are passed to p on the copy, so the walk below
                    // also steps over them as hidden.
                    if (entry.ivb == 0.0)
                    {
                        hidden.p(entry.iuz, entry.d);
                    }
                }
            }
            int index = hidden.FindSpan(start);
            // With no span at or after start that begins inside the window, the whole window comes
            // back as one span.
            if (index < 0 || hidden[index].iux >= start + count)
            {
                yield return new IndexSpan
                {
                    iux = start,
                    c = count
                };
                yield break;
            }
            // Without skipHidden, count is used up by visible and hidden indices alike, so the
            // window has a fixed length. With skipHidden, only the visible indices yielded use up
            // count, so the window grows past hidden spans. For example, with 5..7 hidden, start 0
            // and count 10 yield 0..4 and 8..9 normally, but 0..4 and 8..12 with skipHidden.
            int position = start;
            while (index < hidden.SpanCount)
            {
                int hiddenStart = hidden[index].iux;
                if (hiddenStart > position)
                {
                    int length = Math.Min(count, hiddenStart - position);
                    yield return new IndexSpan
                    {
                        iux = position,
                        c = length
                    };
                    if (skipHidden)
                    {
                        count -= length;
                        if (count <= 0)
                        {
                            yield break;
                        }
                    }
                }
                if (!skipHidden)
                {
                    count -= hidden[index].iuy - position;
                    if (count <= 0)
                    {
                        yield break;
                    }
                }
                position = hidden[index].iuy;
                index++;
            }
            if (count <= 0)
            {
                yield break;
            }
            yield return new IndexSpan
            {
                iux = position,
                c = count
            };
        }
        /// <summary>
        /// Counts the visible indices in [from, to) and gives a negative result when from &gt; to.
        /// For example, with 5..7 hidden, from 0 and to 10 count 5 before the span plus 2 after it,
        /// giving 7, and swapping the arguments gives -7.
        /// </summary>
        public int CountVisibleBetween(int from, int to)
        {
            int sign = 1;
            if (from > to)
            {
                int swap = from;
                from = to;
                to = swap;
                sign = -1;
            }
            if (this.hiddenRanges.SpanCount == 0)
            {
                return (to - from) * sign;
            }
            int index = this.hiddenRanges.FindSpan(from);
            if (index < 0)
            {
                return (to - from) * sign;
            }
            // Keeps from at or before the first span's iux, so the first subtraction below cannot
            // go negative when from starts inside a hidden span.
            from = Math.Min(from, this.hiddenRanges[index].iux);
            int visible = 0;
            for (int i = index; i < this.hiddenRanges.SpanCount; i++)
            {
                // When to falls inside or before this span, only the visible part up to the span's
                // iux is added and the count stops there.
                if (to < this.hiddenRanges[i].iuy)
                {
                    visible += Math.Min(to, this.hiddenRanges[i].iux) - from;
                    return visible * sign;
                }
                visible += this.hiddenRanges[i].iux - from;
                from = this.hiddenRanges[i].iuy;
            }
            visible += to - from;
            return visible * sign;
        }
        /// <summary>
        /// Callers in this class act only on a true value; null is handled the same as false.
        /// </summary>
        public bool? IsHiddenRange(int index, int count)
        {
            return this.hiddenRanges.GetCoverage(index, count);
        }
        /// <summary>
        /// True marks the span for a later flush to sheet.up. Columns always mark it. Rows mark it,
        /// and also call aa with FormatRanges, only while IsLocked is false; on a locked row axis a
        /// true value does nothing. False clears the span on both axes.
        /// </summary>
        public void SetWrapFlag(int index, int count, bool value)
        {
            if (value)
            {
                if (this.isColumns)
                {
                    this.wrapRanges.p(index, count);
                    return;
                }
                if (!this.IsLocked)
                {
                    this.wrapRanges.p(index, count);
                    this.wrapRanges.aa(this.FormatRanges);
                    return;
                }
            }
            else
            {
                this.wrapRanges.ClearRange(index, count);
            }
        }
        /// <summary>
        /// Adds the span to the pending lock work that FlushPendingRanges hands to sheet.up on the
        /// row axis.
        /// </summary>
        public void MarkLockRange(int index, int count)
        {
            this.lockRanges.p(index, count);
        }
        /// <summary>
        /// Updates the hidden spans, drops the visible-run cache and calls the sheet's uk with Hide
        /// or Unhide; no ul call comes before it here. With refreshCollapsed, collapsedRows is
        /// rebuilt from the groups.
        /// </summary>
        public void SetRowVisibility(int index, int count, bool hidden, bool refreshCollapsed = false)
        {
            if (hidden)
            {
                this.hiddenRanges.p(index, count);
            }
            else
            {
                this.hiddenRanges.ClearRange(index, count);
            }
            this.visibleHeightsCache = null;
            CellRefSet changed = new CellRefSet();
            changed.p(index, count);
            this.sheet.uk(changed, !this.isColumns, hidden ? RangeAction.Hide : RangeAction.Unhide);
            if (refreshCollapsed)
            {
                this.RebuildCollapsedRows(index, count);
            }
        }
        public void SetRangesVisibility(IEnumerable<IndexSpan> spans, bool hidden)
        {
            // A null or empty sequence returns before any notification is sent. The sequence is
            // enumerated up to three times, so a lazily built one is evaluated again each time.
            if (spans == null || !spans.Any<IndexSpan>())
            {
                return;
            }
            if (hidden)
            {
                foreach (IndexSpan span in spans)
                {
                    this.hiddenRanges.p(span.iux, span.c);
                }
            }
            else
            {
                foreach (IndexSpan span in spans)
                {
                    this.hiddenRanges.ClearRange(span.iux, span.c);
                }
            }
            this.visibleHeightsCache = null;
            this.sheet.uk(new CellRefSet(spans), !this.isColumns, hidden ? RangeAction.Hide : RangeAction.Unhide);
        }
        /// <summary>
        /// Replaces collapsedRows with the summary rows of groups whose whole Start..Count span
        /// IsHiddenRange reports as hidden, whatever the arguments. For example, a group at Start 4
        /// with Count 3 records 7 when summaries are below and 3 when they are above; the value is
        /// clamped to 0.
        /// </summary>
        private void RebuildCollapsedRows(int index, int count)
        {
            List<int> list = new List<int>();
            foreach (RowOutline group in this.OutlineGroups)
            {
                int summaryRow;
                if (this.SummaryBelow)
                {
                    summaryRow = group.Start + group.Count;
                }
                else
                {
                    summaryRow = group.Start - 1;
                }
                summaryRow = Math.Max(summaryRow, 0);
                bool? hidden = this.IsHiddenRange(group.Start, group.Count);
                if (hidden.HasValue)
                {
                    if (hidden.Value == true)
                    {
                        list.Add(summaryRow);
                    }
                }
            }
            this.collapsedRows = new HashSet<int>(list);
        }
        public bool SummaryBelow
        {
            get => this.summaryBelow;
            // Changing the side drops collapsedRows, because the summary-row indices depend on it.
            // The ISheet.an setter writes the field without this reset.
            set
            {
                if (this.summaryBelow != value)
                {
                    this.summaryBelow = value;
                    this.collapsedRows = null;
                }
            }
        }
        /// <summary>
        /// The highest level over all runs, or 0 when no runs exist. LinkParents uses it to skip
        /// groups at the deepest level.
        /// </summary>
        public int MaxOutlineLevel
        {
            get
            {
                int maxLevel = 0;
                foreach (RangeEntry<int> entry in this.outlineLevels)
                {
                    if (entry.ivb > maxLevel)
                    {
                        maxLevel = entry.ivb;
                    }
                }
                return maxLevel;
            }
        }
        /// <summary>
        /// Rebuilt on demand from the IsCollapsed flags of the groups, using the current side for
        /// summary rows.
        /// </summary>
        public HashSet<int> CollapsedRows
        {
            get
            {
                if (this.collapsedRows == null)
                {
                    List<RowOutline> groups = this.OutlineGroups;
                    this.collapsedRows = this.CollectCollapsedRows(this.SummaryBelow, groups);
                }
                return this.collapsedRows;
            }
        }
        /// <summary>
        /// Built on the first read after InvalidateCaches. BuildGroups also refreshes the collapse
        /// state from the hidden spans.
        /// </summary>
        public List<RowOutline> OutlineGroups
        {
            get
            {
                if (this.outlineGroups == null)
                {
                    this.BuildGroups();
                }
                return this.outlineGroups;
            }
        }
        public object OutlineGroupsView
        {
            get
            {
                return this.OutlineGroups;
            }
        }
        public bool IsCollapsedRow(int row)
        {
            return this.CollapsedRows.Contains(row);
        }
        /// <summary>
        /// outlineGroups is assigned before RefreshCollapsed runs, so that method's read of
        /// OutlineGroups does not trigger another build.
        /// </summary>
        private void BuildGroups()
        {
            this.outlineGroups = this.CreateGroups(this.outlineLevels);
            this.RefreshCollapsed(this.SummaryBelow);
        }
        /// <summary>
        /// Rebuilds the groups and, when a collapsed set exists, calls Collapse on every group
        /// whose summary row is in it, so collapse state carries across the rebuild. With no set,
        /// the new groups keep the state RowOutline gives them.
        /// </summary>
        public void RebuildGroups()
        {
            this.outlineGroups = this.CreateGroups(this.outlineLevels);
            if (this.collapsedRows == null)
            {
                return;
            }
            foreach (RowOutline group in this.outlineGroups)
            {
                int summaryRow;
                if (this.SummaryBelow)
                {
                    summaryRow = group.Start + group.Count;
                }
                else
                {
                    summaryRow = group.Start - 1;
                }
                summaryRow = Math.Max(summaryRow, 0);
                if (this.collapsedRows.Contains(summaryRow))
                {
                    group.Collapse();
                }
            }
        }
        /// <summary>
        /// Edits the set returned by CollapsedRows, building it first if needed, and leaves the
        /// groups themselves unchanged.
        /// </summary>
        public void SetCollapsedRow(int row, bool collapsed)
        {
            if (collapsed)
            {
                this.CollapsedRows.Add(row);
                return;
            }
            this.CollapsedRows.Remove(row);
        }
        /// <summary>
        /// Summary row per collapsed group is Start + Count when below is true and Start - 1
        /// otherwise, clamped to 0.
        /// </summary>
        private HashSet<int> CollectCollapsedRows(bool below, List<RowOutline> groups)
        {
            HashSet<int> hashSet = new HashSet<int>();
            foreach (RowOutline group in groups)
            {
                int summaryRow = 0;
                if (below)
                {
                    summaryRow = group.Start + group.Count;
                }
                else
                {
                    summaryRow = group.Start - 1;
                }
                summaryRow = Math.Max(summaryRow, 0);
                if (group.IsCollapsed)
                {
                    hashSet.Add(summaryRow);
                }
            }
            return hashSet;
        }
        /// <summary>
        /// Walks the runs in order with a stack of open groups. Opening pushes one group per
        /// missing level, a deeper neighbouring run opens more levels, and a shallower or equal run
        /// closes the deeper groups and extends the top one. A gap between runs closes every group.
        /// For example, runs 2..3 at L1, 4..5 at L2 and 6 at L1 give an L2 group (Start 4, Count 2)
        /// and an L1 group (Start 2, Count 5).
        /// </summary>
        private List<RowOutline> CreateGroups(AnchorCollection<int> levels)
        {
            List<RowOutline> list = new List<RowOutline>();
            Stack<RowOutline> stack = new Stack<RowOutline>();
            int entryCount = levels.RunCount;
            for (int i = 0; i < entryCount; i++)
            {
                RangeEntry<int> current = levels.Runs[i];
                if (stack.Count == 0)
                {
                    this.PushGroups(stack, current, 1);
                }
                // The last run closes every open group, so no group stays on the stack after the
                // loop.
                if (i == entryCount - 1)
                {
                    this.PopAllGroups(list, stack);
                }
                else
                {
                    RangeEntry<int> next = levels.Runs[i + 1];
                    // Only runs that touch stay in the same nesting. If the previous run's iva
                    // differs from the next run's iuz, every open group is closed.
                    if (current.iva == next.iuz)
                    {
                        if (current.ivb < next.ivb)
                        {
                            this.PushGroups(stack, next, current.ivb + 1);
                        }
                        else
                        {
                            while (stack.Count > 0 && stack.Peek().Level > next.ivb)
                            {
                                this.PopGroup(list, stack);
                            }
                            if (stack.Count > 0)
                            {
                                stack.Peek().Count += next.d;
                            }
                        }
                    }
                    else
                    {
                        this.PopAllGroups(list, stack);
                    }
                }
            }
            this.LinkParents(list);
            return list;
        }
        /// <summary>
        /// Opens levels fromLevel..ivb at the run's iuz. Only the deepest one gets the run's d as
        /// its initial Count; the outer ones start at 0 and grow from their children when those are
        /// popped. For example, a level-3 run on an empty stack pushes L1 and L2 with 0 and L3 with
        /// d.
        /// </summary>
        private void PushGroups(Stack<RowOutline> stack, RangeEntry<int> entry, int fromLevel)
        {
            for (int i = fromLevel; i <= entry.ivb; i++)
            {
                if (i < entry.ivb)
                {
                    stack.Push(new RowOutline(this, entry.iuz, 0, i, false));
                }
                else
                {
                    stack.Push(new RowOutline(this, entry.iuz, entry.d, i, false));
                }
            }
        }
        private void PopAllGroups(List<RowOutline> list, Stack<RowOutline> stack)
        {
            while (stack.Count > 0)
            {
                this.PopGroup(list, stack);
            }
        }
        /// <summary>
        /// A group with a Count of 0 is dropped. Any other group adds its Count to the group below
        /// it on the stack before it is added to the list, so parents span their children.
        /// </summary>
        private void PopGroup(List<RowOutline> list, Stack<RowOutline> stack)
        {
            RowOutline group = stack.Pop();
            if (group.Count != 0)
            {
                if (stack.Count > 0)
                {
                    stack.Peek().Count += group.Count;
                }
                list.Add(group);
            }
        }
        /// <summary>
        /// For each group not at the deepest level, every other group inside its Start..End becomes
        /// its child. When several groups enclose the same child, the one with the highest Level
        /// wins, which is the closest one. A second pass fills each parent's Children from these
        /// links. This compares every pair of groups.
        /// </summary>
        private void LinkParents(List<RowOutline> groups)
        {
            int maxLevel = this.MaxOutlineLevel;
            foreach (RowOutline outer in groups)
            {
                if (outer.Level != maxLevel)
                {
                    foreach (RowOutline inner in groups)
                    {
                        if (!outer.Equals(inner))
                        {
                            if (outer.Start <= inner.Start)
                            {
                                if (outer.End >= inner.End)
                                {
                                    if (inner.Parent == null)
                                    {
                                        inner.Parent = outer;
                                    }
                                    else if (inner.Parent != null && outer.Level > inner.Parent.Level)
                                    {
                                        inner.Parent = outer;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            foreach (RowOutline parent in groups)
            {
                if (parent.Level != maxLevel)
                {
                    foreach (RowOutline child in groups)
                    {
                        if (child.Parent != null)
                        {
                            if (parent.Equals(child.Parent))
                            {
                                parent.Children.Add(child);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Recomputes collapse state from the hidden spans. For each group it checks the group's
        /// last index when below is true and its first index otherwise. If that index is hidden,
        /// the group is marked collapsed and its summary row (Start + Count, or Start - 1) is
        /// recorded.
        /// </summary>
        public void RefreshCollapsed(bool below)
        {
            if (this.collapsedRows == null)
            {
                this.collapsedRows = new HashSet<int>();
            }
            else
            {
                this.collapsedRows.Clear();
            }
            foreach (RowOutline group in this.OutlineGroups)
            {
                int row;
                if (below)
                {
                    row = group.Start + group.Count - 1;
                }
                else
                {
                    row = group.Start;
                }
                row = Math.Max(row, 0);
                bool? hidden = this.IsHiddenRange(row, 1);
                if (hidden.HasValue)
                {
                    if (hidden.Value == true)
                    {
                        group.IsCollapsed = true;
                        if (below)
                        {
                            this.collapsedRows.Add(group.Start + group.Count);
                        }
                        else
                        {
                            this.collapsedRows.Add(group.Start - 1);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Raises the outline level by one over start..start+count-1. Indices with no run become
        /// level 1, runs are split at the span edges, and neighbours with equal levels are merged
        /// where the code checks for them. For example, one L1 run over 0..4 with (2, 2) becomes L1
        /// over 0..1, L2 over 2..3 and L1 over 4. The caches are dropped first.
        /// </summary>
        public void AddHiddenRows(int start, int count)
        {
            this.InvalidateCaches();
            int index = this.outlineLevels.FindRun(start);
            // With no run at or after start, the whole span is new and becomes level 1.
            if (index < 0)
            {
                this.outlineLevels.SetValue(start, count, 1, true);
                return;
            }
            RangeEntry<int> current = this.outlineLevels.Runs[index];
            int last = start + count - 1;
            // The span lies wholly in the gap before current. It extends a touching level-1 run
            // before it (and swallows current when that is also level 1 and touching), grows
            // current backwards when it touches, or becomes a new level-1 run.
            if (last < current.iuz)
            {
                if (index > 0)
                {
                    if (this.outlineLevels.Runs[index - 1].iva == start)
                    {
                        if (this.outlineLevels.Runs[index - 1].ivb == 1)
                        {
                            this.outlineLevels.Runs[index - 1].d += count;
                            if (last == current.iuz - 1)
                            {
                                if (current.ivb == 1)
                                {
                                    this.outlineLevels.Runs[index - 1].d += current.d;
                                    this.outlineLevels.CloseSlots(index, 1);
                                }
                            }
                            return;
                        }
                    }
                }
                if (last == current.iuz - 1)
                {
                    if (current.ivb == 1)
                    {
                        this.outlineLevels.Runs[index].iuz = start;
                        return;
                    }
                }
                this.outlineLevels.OpenSlots(index, 1);
                this.outlineLevels.Runs[index] = new RangeEntry<int>
                {
                    iuz = start,
                    d = count,
                    ivb = 1
                };
                return;
            }
            // The span begins in a gap before current. The gap part becomes level 1, either by
            // extending a touching level-1 run or as a new run, and the covered runs are raised
            // further down.
            if (start < current.iuz)
            {
                int gap = current.iuz - start;
                if (index > 0 && this.outlineLevels.Runs[index - 1].iva == start && this.outlineLevels.Runs[index - 1].ivb == 1)
                {
                    this.outlineLevels.Runs[index - 1].d += gap;
                }
                else
                {
                    this.outlineLevels.OpenSlots(index, 1);
                    this.outlineLevels.Runs[index] = new RangeEntry<int>
                    {
                        iuz = start,
                        d = gap,
                        ivb = 1
                    };
                    index++;
                }
            }
            else if (start == current.iuz)
            {
                // The span begins at current's start and ends inside it. The head gets level + 1
                // and is merged into a touching previous run of that level when there is one; the
                // tail keeps current's level.
                if (last < current.iva - 1)
                {
                    this.outlineLevels.Runs[index].iuz = last + 1;
                    this.outlineLevels.Runs[index].d = current.iva - last - 1;
                    if (index > 0 && this.outlineLevels.Runs[index - 1].iva == start && this.outlineLevels.Runs[index - 1].ivb == current.ivb + 1)
                    {
                        this.outlineLevels.Runs[index - 1].d += count;
                        return;
                    }
                    this.outlineLevels.OpenSlots(index, 1);
                    this.outlineLevels.Runs[index] = new RangeEntry<int>
                    {
                        iuz = start,
                        d = count,
                        ivb = current.ivb + 1
                    };
                    return;
                }
                else if (last == current.iva - 1)
                {
                    // The span matches current exactly. Its level rises by one, and it is merged
                    // with a touching run on either side that already has the new level.
                    this.outlineLevels.Runs[index].ivb++;
                    if (index > 0 && this.outlineLevels.Runs[index - 1].iva == start && this.outlineLevels.Runs[index - 1].ivb == current.ivb + 1)
                    {
                        this.outlineLevels.Runs[index - 1].d += count;
                        this.outlineLevels.CloseSlots(index, 1);
                        index--;
                    }
                    if (index < this.outlineLevels.RunCount - 1 && this.outlineLevels.Runs[index + 1].iuz == current.iva && this.outlineLevels.Runs[index + 1].ivb == current.ivb + 1)
                    {
                        this.outlineLevels.Runs[index].d += this.outlineLevels.Runs[index + 1].d;
                        this.outlineLevels.CloseSlots(index + 1, 1);
                    }
                    return;
                }
                else if (index > 0 && this.outlineLevels.Runs[index - 1].iva == start && this.outlineLevels.Runs[index - 1].ivb == current.ivb + 1)
                {
                    this.outlineLevels.Runs[index - 1].d += current.d;
                    this.outlineLevels.CloseSlots(index, 1);
                }
            }
            else if (last < current.iva - 1)
            {
                // The span lies strictly inside current, which is split into three runs: head at
                // the old level, middle at level + 1 and tail at the old level.
                this.outlineLevels.Runs[index].d = start - current.iuz;
                index++;
                this.outlineLevels.OpenSlots(index, 2);
                this.outlineLevels.Runs[index] = new RangeEntry<int>
                {
                    iuz = start,
                    d = count,
                    ivb = current.ivb + 1
                };
                index++;
                this.outlineLevels.Runs[index] = new RangeEntry<int>
                {
                    iuz = last + 1,
                    d = current.iva - last - 1,
                    ivb = current.ivb
                };
                return;
            }
            else if (last == current.iva - 1)
            {
                // The span runs from inside current to its end. The tail moves to a following run
                // at level + 1 when that run touches, and otherwise becomes a new run at level +
                // 1.
                this.outlineLevels.Runs[index].d -= count;
                if (index < this.outlineLevels.RunCount - 1 && this.outlineLevels.Runs[index + 1].iuz == current.iva && this.outlineLevels.Runs[index + 1].ivb == current.ivb + 1)
                {
                    this.outlineLevels.Runs[index + 1].iuz = start;
                    return;
                }
                index++;
                this.outlineLevels.OpenSlots(index, 1);
                this.outlineLevels.Runs[index] = new RangeEntry<int>
                {
                    iuz = start,
                    d = count,
                    ivb = current.ivb + 1
                };
                return;
            }
            else
            {
                // The span starts inside current and goes past it. The tail of current is split
                // off at the old level, so the loops below can raise it along with the later runs.
                int tail = current.iva - start;
                this.outlineLevels.Runs[index].d -= tail;
                index++;
                this.outlineLevels.OpenSlots(index, 1);
                this.outlineLevels.Runs[index] = new RangeEntry<int>
                {
                    iuz = start,
                    d = tail,
                    ivb = current.ivb
                };
            }
            // With no run containing or after last, every run from index on is raised, the gaps
            // between them are filled with level-1 runs, and the end of the span is extended with
            // level 1.
            int endIndex = this.outlineLevels.FindRun(last);
            if (endIndex < 0)
            {
                for (int i = index; i < this.outlineLevels.RunCount; i++)
                {
                    this.outlineLevels.Runs[i].ivb++;
                }
                for (int j = index; j < this.outlineLevels.RunCount - 1; j++)
                {
                    int gapStart = this.outlineLevels.Runs[j].iva;
                    int gapEnd = this.outlineLevels.Runs[j + 1].iuz;
                    if (gapStart != gapEnd)
                    {
                        j++;
                        this.outlineLevels.OpenSlots(j, 1);
                        this.outlineLevels.Runs[j] = new RangeEntry<int>
                        {
                            iuz = gapStart,
                            iva = gapEnd,
                            ivb = 1
                        };
                    }
                }
                int levelsEnd = this.outlineLevels.Runs[this.outlineLevels.RunCount - 1].iva;
                this.outlineLevels.SetValue(levelsEnd, start + count - levelsEnd, 1, true);
                return;
            }
            RangeEntry<int> endEntry = this.outlineLevels.Runs[endIndex];
            // Otherwise the runs before the end run are raised, gaps up to last are filled with
            // level 1, and the end run is then handled: a gap before it becomes level 1, a full
            // match is raised and merged forwards, and a partial overlap is split at last.
            for (int k = index; k < endIndex; k++)
            {
                this.outlineLevels.Runs[k].ivb++;
            }
            for (int l = index; l < endIndex; l++)
            {
                int gapStart = this.outlineLevels.Runs[l].iva;
                int gapEnd = this.outlineLevels.Runs[l + 1].iuz;
                if (gapEnd > last)
                {
                    gapEnd = last + 1;
                }
                if (gapStart != gapEnd)
                {
                    l++;
                    this.outlineLevels.OpenSlots(l, 1);
                    this.outlineLevels.Runs[l] = new RangeEntry<int>
                    {
                        iuz = gapStart,
                        iva = gapEnd,
                        ivb = 1
                    };
                    endIndex++;
                }
            }
            if (last < endEntry.iuz)
            {
                int gapStart = this.outlineLevels.Runs[endIndex - 1].iva;
                this.outlineLevels.OpenSlots(endIndex, 1);
                this.outlineLevels.Runs[endIndex] = new RangeEntry<int>
                {
                    iuz = gapStart,
                    d = last - gapStart + 1,
                    ivb = 1
                };
                return;
            }
            if (last == endEntry.iva - 1)
            {
                this.outlineLevels.Runs[endIndex].ivb++;
                if (endIndex < this.outlineLevels.RunCount - 1 && this.outlineLevels.Runs[endIndex + 1].iuz == endEntry.iva && this.outlineLevels.Runs[endIndex + 1].ivb == endEntry.ivb + 1)
                {
                    this.outlineLevels.Runs[endIndex].d += this.outlineLevels.Runs[endIndex + 1].d;
                    this.outlineLevels.CloseSlots(endIndex + 1, 1);
                }
            }
            else
            {
                this.outlineLevels.Runs[endIndex].iuz = last + 1;
                this.outlineLevels.Runs[endIndex].d = endEntry.iva - last - 1;
                this.outlineLevels.OpenSlots(endIndex, 1);
                this.outlineLevels.Runs[endIndex] = new RangeEntry<int>
                {
                    iuz = endEntry.iuz,
                    d = last - endEntry.iuz + 1,
                    ivb = endEntry.ivb + 1
                };
            }
        }
        /// <summary>
        /// Lowers the outline level by one over start..start+count-1. This is the reverse of
        /// AddHiddenRows: runs that fall to 0 are removed, and neighbours with equal levels are
        /// merged where the code checks for them. With no run at or after start, or a span wholly
        /// in a gap, nothing changes. For example, L1 0..1, L2 2..3 and L1 4 with (2, 2) merge back
        /// into one L1 run over 0..4.
        /// </summary>
        public void RemoveHiddenRows(int start, int count)
        {
            this.InvalidateCaches();
            int index = this.outlineLevels.FindRun(start);
            if (index < 0)
            {
                return;
            }
            RangeEntry<int> current = this.outlineLevels.Runs[index];
            int last = start + count - 1;
            if (last < current.iuz)
            {
                return;
            }
            if (start >= current.iuz)
            {
                if (start == current.iuz)
                {
                    // The span begins at current's start and ends inside it. The tail keeps its
                    // level and the head drops by one, merging into a touching previous run of
                    // that level. At level 1 the head simply disappears.
                    if (last < current.iva - 1)
                    {
                        this.outlineLevels.Runs[index].iuz = last + 1;
                        this.outlineLevels.Runs[index].d = current.iva - last - 1;
                        if (current.ivb > 1)
                        {
                            if (index > 0)
                            {
                                if (this.outlineLevels.Runs[index - 1].iva == start)
                                {
                                    if (this.outlineLevels.Runs[index - 1].ivb == current.ivb - 1)
                                    {
                                        this.outlineLevels.Runs[index - 1].d += count;
                                        return;
                                    }
                                }
                            }
                            this.outlineLevels.OpenSlots(index, 1);
                            this.outlineLevels.Runs[index] = new RangeEntry<int>
                            {
                                iuz = start,
                                d = count,
                                ivb = current.ivb - 1
                            };
                        }
                        return;
                    }
                    else if (last == current.iva - 1)
                    {
                        // The span matches current exactly. A level-1 run is removed; a deeper run
                        // drops by one and merges with touching neighbours that already have the
                        // new level.
                        if (current.ivb <= 1)
                        {
                            this.outlineLevels.CloseSlots(index, 1);
                            return;
                        }
                        this.outlineLevels.Runs[index].ivb--;
                        if (index > 0 && this.outlineLevels.Runs[index - 1].iva == start && this.outlineLevels.Runs[index - 1].ivb == current.ivb - 1)
                        {
                            this.outlineLevels.Runs[index - 1].d += count;
                            this.outlineLevels.CloseSlots(index, 1);
                            index--;
                        }
                        if (index < this.outlineLevels.RunCount - 1 && this.outlineLevels.Runs[index + 1].iuz == current.iva && this.outlineLevels.Runs[index + 1].ivb == current.ivb - 1)
                        {
                            this.outlineLevels.Runs[index].d += this.outlineLevels.Runs[index + 1].d;
                            this.outlineLevels.CloseSlots(index + 1, 1);
                        }
                        return;
                    }
                    else if (current.ivb <= 1)
                    {
                        this.outlineLevels.CloseSlots(index, 1);
                    }
                    else if (index > 0 && this.outlineLevels.Runs[index - 1].iva == start && this.outlineLevels.Runs[index - 1].ivb == current.ivb - 1)
                    {
                        this.outlineLevels.Runs[index - 1].d += current.d;
                        this.outlineLevels.CloseSlots(index, 1);
                    }
                }
                else
                {
                    // The span lies strictly inside current. It is split around the span, and the
                    // middle drops by one, or leaves a gap at level 1.
                    if (last < current.iva - 1)
                    {
                        this.outlineLevels.Runs[index].d = start - current.iuz;
                        index++;
                        if (current.ivb > 1)
                        {
                            this.outlineLevels.OpenSlots(index, 2);
                            this.outlineLevels.Runs[index] = new RangeEntry<int>
                            {
                                iuz = start,
                                d = count,
                                ivb = current.ivb - 1
                            };
                            index++;
                            this.outlineLevels.Runs[index] = new RangeEntry<int>
                            {
                                iuz = last + 1,
                                d = current.iva - last - 1,
                                ivb = current.ivb
                            };
                            return;
                        }
                        this.outlineLevels.OpenSlots(index, 1);
                        this.outlineLevels.Runs[index] = new RangeEntry<int>
                        {
                            iuz = last + 1,
                            d = current.iva - last - 1,
                            ivb = current.ivb
                        };
                        return;
                    }
                    else if (last != current.iva - 1)
                    {
                        int tail = current.iva - start;
                        this.outlineLevels.Runs[index].d -= tail;
                        index++;
                        this.outlineLevels.OpenSlots(index, 1);
                        this.outlineLevels.Runs[index] = new RangeEntry<int>
                        {
                            iuz = start,
                            d = tail,
                            ivb = current.ivb
                        };
                    }
                    else
                    {
                        // The span runs from inside current to its end. The tail drops by one,
                        // joining a following run at that level when one touches it, or it is
                        // removed at level 1.
                        this.outlineLevels.Runs[index].d -= count;
                        if (current.ivb > 1)
                        {
                            if (index < this.outlineLevels.RunCount - 1)
                            {
                                if (this.outlineLevels.Runs[index + 1].iuz == current.iva)
                                {
                                    if (this.outlineLevels.Runs[index + 1].ivb == current.ivb - 1)
                                    {
                                        this.outlineLevels.Runs[index + 1].iuz = start;
                                        return;
                                    }
                                }
                            }
                            index++;
                            this.outlineLevels.OpenSlots(index, 1);
                            this.outlineLevels.Runs[index] = new RangeEntry<int>
                            {
                                iuz = start,
                                d = count,
                                ivb = current.ivb - 1
                            };
                        }
                        return;
                    }
                }
            }
            // The runs after the first one are lowered up to the end run, and any run that reaches
            // 0 is removed. The index bookkeeping is adjusted for the removed slot.
            int endIndex = this.outlineLevels.FindRun(last);
            if (endIndex < 0)
            {
                for (int i = index; i < this.outlineLevels.RunCount; i++)
                {
                    this.outlineLevels.Runs[i].ivb--;
                    if (this.outlineLevels.Runs[i].ivb <= 0)
                    {
                        this.outlineLevels.CloseSlots(i, 1);
                        i--;
                    }
                }
                return;
            }
            else
            {
                RangeEntry<int> endEntry = this.outlineLevels.Runs[endIndex];
                for (int j = index; j < endIndex; j++)
                {
                    this.outlineLevels.Runs[j].ivb--;
                    if (this.outlineLevels.Runs[j].ivb <= 0)
                    {
                        this.outlineLevels.CloseSlots(j, 1);
                        j--;
                        endIndex--;
                    }
                }
                // The end run is lowered (or removed at level 1) when last reaches its end, and is
                // split at last otherwise.
                if (last >= endEntry.iuz)
                {
                    if (last == endEntry.iva - 1)
                    {
                        if (endEntry.ivb <= 1)
                        {
                            this.outlineLevels.CloseSlots(endIndex, 1);
                            return;
                        }
                        this.outlineLevels.Runs[endIndex].ivb--;
                        if (endIndex < this.outlineLevels.RunCount - 1 && this.outlineLevels.Runs[endIndex + 1].iuz == endEntry.iva && this.outlineLevels.Runs[endIndex + 1].ivb == endEntry.ivb - 1)
                        {
                            this.outlineLevels.Runs[endIndex].d += this.outlineLevels.Runs[endIndex + 1].d;
                            this.outlineLevels.CloseSlots(endIndex + 1, 1);
                            return;
                        }
                        return;
                    }
                    else
                    {
                        this.outlineLevels.Runs[endIndex].iuz = last + 1;
                        this.outlineLevels.Runs[endIndex].d = endEntry.iva - last - 1;
                        if (endEntry.ivb > 1)
                        {
                            this.outlineLevels.OpenSlots(endIndex, 1);
                            this.outlineLevels.Runs[endIndex] = new RangeEntry<int>
                            {
                                iuz = endEntry.iuz,
                                d = last - endEntry.iuz + 1,
                                ivb = endEntry.ivb - 1
                            };
                        }
                    }
                }
                return;
            }
        }
        /// <summary>
        /// Expands every group at or above level and collapses the groups exactly one level deeper;
        /// deeper groups are left as they are. A negative level does nothing. collapsedRows is
        /// dropped so that it is rebuilt from the new IsCollapsed flags.
        /// </summary>
        public void ToggleGroupsAt(int level)
        {
            if (level < 0)
            {
                return;
            }
            foreach (RowOutline group in this.OutlineGroups)
            {
                if (group.Level <= level)
                {
                    group.Expand(true);
                }
                else if (group.Level == level + 1)
                {
                    group.Collapse();
                }
            }
            this.collapsedRows = null;
        }
        /// <summary>
        /// Clears the outline levels over every span given and drops the caches; an empty set is
        /// ignored.
        /// </summary>
        public void RemoveRangesFrom(CellRefSet ranges)
        {
            if (ranges.SpanCount > 0)
            {
                this.outlineLevels.ClearSpans(ranges);
                this.InvalidateCaches();
            }
        }
        /// <summary>
        /// Clears explicit sizes and format spans, the same work as ClearSegment.
        /// </summary>
        public void ResetRowHeights(int index, int count)
        {
            this.heights.ClearRange(index, count);
            this.formatRanges.ClearRange(index, count);
        }
        /// <summary>
        /// Drops only the outline-derived caches; the visible-run cache is reset separately
        /// wherever the hidden spans change.
        /// </summary>
        public void InvalidateCaches()
        {
            this.collapsedRows = null;
            this.outlineGroups = null;
        }
        /// <summary>
        /// Returns the iuy of the hidden span containing index, the first index after that span,
        /// which can equal the axis limit. For example, with 5..8 hidden, index 6 gives 9, and
        /// index 3 comes back unchanged.
        /// </summary>
        public int GetNextVisibleRow(int index)
        {
            int position = this.hiddenRanges.FindSpan(index);
            if (position < 0)
            {
                return index;
            }
            if (index < this.hiddenRanges[position].iux)
            {
                return index;
            }
            return this.hiddenRanges[position].iuy;
        }
        /// <summary>
        /// Returns the index just before the hidden span containing index. A span starting at 0
        /// gives -1.
        /// </summary>
        public int GetPrevVisibleRow(int index)
        {
            int position = this.hiddenRanges.FindSpan(index);
            if (position < 0)
            {
                return index;
            }
            if (index < this.hiddenRanges[position].iux)
            {
                return index;
            }
            return this.hiddenRanges[position].iux - 1;
        }
        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }
            set
            {
                this.isLocked = value;
            }
        }
        /// <summary>
        /// Reads and writes summaryBelow directly. Unlike the SummaryBelow setter, it does not drop
        /// collapsedRows, so a cached set can still hold rows for the old side.
        /// </summary>
        bool ISheet.an
        {
            get
            {
                return this.summaryBelow;
            }
            set
            {
                this.summaryBelow = value;
            }
        }
        /// <summary>
        /// Finds the group whose summary row is row, or else the group at row's level that contains
        /// it. collapsed is the state the caller expects the group to be in: a mismatch throws
        /// ArgumentException. Otherwise the state flips, so a collapsed group expands and an
        /// expanded one collapses. No group found means nothing happens.
        /// </summary>
        public void SetGroupCollapsed(int row, bool collapsed)
        {
            RowOutline group = this.FindGroupBeforeRow(row);
            if (group == null)
            {
                group = this.FindGroupAt(row);
            }
            if (group != null)
            {
                if (group.IsCollapsed != collapsed)
                {
                    throw new ArgumentException(Resources.LocalizedMessages.ExceptionShowDetail);
                }
                if (collapsed)
                {
                    group.Expand(true);
                    return;
                }
                group.Collapse();
            }
        }
        /// <summary>
        /// Returns the first group at row's level whose inclusive Start..End contains row. Groups
        /// start at level 1, so a row at level 0 never matches and gets null.
        /// </summary>
        public RowOutline FindGroupAt(int row)
        {
            int level = this.GetOutlineLevelIndex(row);
            foreach (RowOutline group in this.OutlineGroups)
            {
                if (group.Level == level)
                {
                    if (group.Start <= row)
                    {
                        if (group.End >= row)
                        {
                            return group;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first group whose summary row, Start + Count or Start - 1 by side, equals
        /// row. This is compared without the clamp to 0 used when building the collapsed set.
        /// </summary>
        public RowOutline FindGroupBeforeRow(int row)
        {
            foreach (RowOutline group in this.OutlineGroups)
            {
                if (this.SummaryBelow)
                {
                    if (row == group.Start + group.Count)
                    {
                        return group;
                    }
                }
                else if (row == group.Start - 1)
                {
                    return group;
                }
            }
            return null;
        }
        public bool IsRowInGroupSummary(int row)
        {
            if (this.outlineLevels == null || this.outlineLevels.RunCount == 0)
            {
                return false;
            }
            // A quick bounds test on the first and last runs rules out rows that no summary row
            // can reach before the groups are scanned.
            if (this.SummaryBelow)
            {
                if (row < this.outlineLevels.Runs[0].iva || row > this.outlineLevels.Runs[this.outlineLevels.RunCount - 1].iva)
                {
                    return false;
                }
            }
            else if (row < this.outlineLevels.Runs[0].iuz - 1 || row > this.outlineLevels.Runs[this.outlineLevels.RunCount - 1].iuz - 1)
            {
                return false;
            }
            foreach (RowOutline group in this.OutlineGroups)
            {
                if (this.SummaryBelow)
                {
                    if (row == group.Start + group.Count)
                    {
                        return true;
                    }
                }
                else if (row == group.Start - 1)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Overwrites the levels over the span and drops the outline caches so that the groups are
        /// rebuilt on the next read.
        /// </summary>
        public void SetOutlineLevels(int index, int count, int level)
        {
            this.outlineLevels.SetValue(index, count, level);
            this.InvalidateCaches();
        }
        public int GetOutlineLevelIndex(int row)
        {
            return this.outlineLevels.GetValue(row);
        }
        /// <summary>
        /// Calls TrimExcess on heights, hidden spans and outline levels; the other collections are
        /// left alone.
        /// </summary>
        public void ClearAll()
        {
            this.heights.TrimExcess();
            this.hiddenRanges.TrimExcess();
            this.outlineLevels.TrimExcess();
        }
        CellRefSet ISheet.HiddenRanges
        {
            get
            {
                return hiddenRanges;
            }
        }
        /// <summary>
        /// Returns the same object as ISheet.HiddenRanges, so Copy and CutRows write hidden spans
        /// into the destination through this member.
        /// </summary>
        CellRefSet ISheet.ao
        {
            get
            {
                return hiddenRanges;
            }
        }
        /// <summary>
        /// Row axis only. Each pending wrap span and each lock span becomes a CellRange5 with the
        /// span's iux and c as the first and third arguments and 0 and int.MaxValue as the others.
        /// Each set is cleared before sheet.up is called, so a nested read of HeightOverrides
        /// during up finds nothing pending.
        /// </summary>
        public void FlushPendingRanges()
        {
            if (!this.isColumns && this.WrapRanges.SpanCount > 0)
            {
                List<CellRange5> list = new List<CellRange5>();
                for (int i = 0; i < this.WrapRanges.SpanCount; i++)
                {
                    IndexSpan span = this.WrapRanges[i];
                    CellRange5 item = new CellRange5(span.iux, 0, span.c, 2147483647);
                    list.Add(item);
                }
                this.WrapRanges.Clear();
                this.sheet.up(list, false);
            }
            if (!this.isColumns && this.LockRanges.SpanCount > 0)
            {
                List<CellRange5> list2 = new List<CellRange5>();
                for (int j = 0; j < this.LockRanges.SpanCount; j++)
                {
                    IndexSpan span = this.LockRanges[j];
                    CellRange5 item2 = new CellRange5(span.iux, 0, span.c, 2147483647);
                    list2.Add(item2);
                }
                this.LockRanges.Clear();
                this.sheet.up(list2, false);
            }
        }
        /// <summary>
        /// Every read flushes pending wrap and lock work first, so reading sizes through this
        /// property can call sheet.up. HeightOverrideValue and HasHeights read the field without
        /// this.
        /// </summary>
        public AnchorCollection<double> HeightOverrides
        {
            get
            {
                this.FlushPendingRanges();
                return this.heights;
            }
        }
        public AnchorCollection<string> MessageRanges
        {
            get
            {
                return this.messages;
            }
        }
        /// <summary>
        /// Flushes only the pending wrap spans, leaving lock spans for a later HeightOverrides
        /// read.
        /// </summary>
        public AnchorCollection<double> HeightsWithOutline
        {
            get
            {
                if (!this.isColumns && this.WrapRanges.SpanCount > 0)
                {
                    List<CellRange5> list = new List<CellRange5>();
                    for (int i = 0; i < this.WrapRanges.SpanCount; i++)
                    {
                        IndexSpan span = this.WrapRanges[i];
                        CellRange5 item = new CellRange5(span.iux, 0, span.c, 2147483647);
                        list.Add(item);
                    }
                    this.WrapRanges.Clear();
                    this.sheet.up(list, false);
                }
                return this.heights;
            }
        }
        public AnchorCollection<double> HeightOverrideValue
        {
            get
            {
                return this.heights;
            }
        }
        AnchorCollection<int> ISheet.at
        {
            get
            {
                return this.outlineLevels;
            }
        }
        /// <summary>
        /// Goes through CollapsedRows, so the set is built on demand when it is read from the
        /// interface.
        /// </summary>
        HashSet<int> ISheet.au
        {
            get
            {
                return this.CollapsedRows;
            }
        }
        Worksheet3 ISheet.Sheet
        {
            get
            {
                return this.sheet;
            }
        }

        Worksheet3 ISheet.bp
        {
            get
            {
                return this.sheet;
            }
        }
        public CellRefSet PatternRanges
        {
            get
            {
                return this.patternRanges;
            }
        }
        public CellRefSet BorderRanges
        {
            get
            {
                return this.borderRanges;
            }
        }
        public CellRefSet FormatRanges
        {
            get
            {
                return this.formatRanges;
            }
        }
        public CellRefSet WrapRanges
        {
            get
            {
                return this.wrapRanges;
            }
        }
        public CellRefSet LockRanges
        {
            get
            {
                return this.lockRanges;
            }
        }
        public CellRefSet FontRanges
        {
            get
            {
                return this.fontRanges;
            }
        }
        public CellRefSet SecondaryRanges
        {
            get
            {
                return this.secondaryRanges;
            }
        }
        /// <summary>
        /// Goes through HeightOverrides, so Copy and CutRows flush the destination's pending spans
        /// when they touch its sizes.
        /// </summary>
        AnchorCollection<double> ISheet.ap
        {
            get
            {
                return this.HeightOverrides;
            }
        }
        AnchorCollection<string> ISheet.aq
        {
            get
            {
                return this.MessageRanges;
            }
        }
        CellRefSet ISheet.aw
        {
            get
            {
                return this.PatternRanges;
            }
        }
        CellRefSet ISheet.ax
        {
            get
            {
                return this.BorderRanges;
            }
        }
        CellRefSet ISheet.ay
        {
            get
            {
                return this.FormatRanges;
            }
        }
        CellRefSet ISheet.az
        {
            get
            {
                return this.WrapRanges;
            }
        }
        CellRefSet ISheet.ba
        {
            get
            {
                return this.LockRanges;
            }
        }
        CellRefSet ISheet.bc
        {
            get
            {
                return this.SecondaryRanges;
            }
        }
        /// <summary>
        /// MemberwiseClone copies every field by reference, then the sizes, strings and each span
        /// set are replaced by copies for the new owner. With shareOutline, outlineLevels and
        /// collapsedRows stay the same objects in both models, so level edits through either one
        /// are seen by both. outlineGroups is reset so that the clone builds groups that point at
        /// itself.
        /// </summary>
        public RowModel CloneFor(Worksheet3 owner, bool shareOutline)
        {
            RowModel clone = (RowModel)this.MemberwiseClone();
            clone.sheet = owner;
            clone.heights = this.heights.Copy();
            clone.formatRanges = this.formatRanges.ae();
            clone.fontRanges = this.fontRanges.ae();
            clone.patternRanges = this.patternRanges.ae();
            clone.borderRanges = this.borderRanges.ae();
            clone.wrapRanges = this.wrapRanges.ae();
            clone.lockRanges = this.lockRanges.ae();
            clone.hiddenRanges = this.hiddenRanges.ae();
            if (!shareOutline)
            {
                clone.outlineLevels = this.outlineLevels.Copy();
            }
            clone.secondaryRanges = this.secondaryRanges.ae();
            clone.messages = this.messages.Copy();
            if (!shareOutline && this.collapsedRows != null)
            {
                clone.collapsedRows = new HashSet<int>(this.collapsedRows);
            }
            if (this.visibleHeightsCache != null)
            {
                clone.visibleHeightsCache = this.visibleHeightsCache.Copy();
            }
            clone.outlineGroups = null;
            return clone;
        }
        /// <summary>
        /// True adds the span to the secondary spans and false clears it there. Copy and CutRows
        /// fill the destination's secondary set from this model's hidden spans.
        /// </summary>
        public void SetSecondaryFlag(int index, int count, bool value)
        {
            if (value)
            {
                this.secondaryRanges.p(index, count);
                return;
            }
            this.secondaryRanges.ClearRange(index, count);
        }
    }
}
