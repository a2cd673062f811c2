using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The row or column axis of a sheet under the letters RowModel implements it by and the view
    /// and export code reads: whether summaries sit below their details (an), the hidden ranges
    /// (ao), the outline levels (at), the collapsed rows (au), the size overrides (ap), the
    /// messages (aq), the range sets by pattern, border, format, wrap, lock and secondary flag
    /// (aw, ax, ay, az, ba, bc) and the sheet (bp).
    /// </summary>
    internal partial interface ISheet
    {
        /// <summary>The hidden rows (columns) as a set of spans, which the sheet readers mark (the same set as ao).</summary>
        CellRefSet HiddenRanges { get; }

        /// <summary>The same hidden spans, as the public sheet's paste reads them.</summary>
        CellRefSet HiddenIndexes => HiddenRanges;

        /// <summary>Sets the size of count rows (columns) from index, in pixels, as the sheet readers give a row's height.</summary>
        void ApplyHeight(int index, int count, double size);

        /// <summary>Hides (or shows) the rows (columns) of the spans, as the sheet readers settle the rows they read.</summary>
        void SetRangesVisibility(IEnumerable<IndexSpan> spans, bool hidden);

        // ---- the axis as RowModel implements it, under the names the sheet model (Worksheet2) calls ----

        bool? IsHiddenRange(int index, int count);

        void SetRowVisibility(int index, int count, bool hidden, bool refreshCollapsed = false);

        IEnumerable<IndexSpan> EnumerateRanges(int start, int count, bool skipHidden = false);

        bool IsCollapsedRow(int row);

        HashSet<int> CollapsedRows { get; }

        int MaxOutlineLevel { get; }

        bool SummaryBelow { get; set; }

        bool IsLocked { get; set; }

        /// <summary>The default row height (column width) of the axis.</summary>
        double RowHeight { get; set; }

        AnchorCollection<double> HeightOverrides { get; }

        AnchorCollection<double> HeightOverrideValue { get; }

        /// <summary>
        /// Whether the rows (columns) index..index+count-1 have explicit sizes: true when all do,
        /// false when none does, null when some do.
        /// </summary>
        bool? GetCustomHeight(int index, int count);

        /// <summary>Whether the rows (columns) index..index+count-1 are in the size store that ResetRowHeights clears: true when all are, false when none, null when some.</summary>
        bool? GetHiddenFlag(int index, int count);

        /// <summary>The rows (columns) with a size of their own (custom heights, custom widths): set when a size is applied, cleared by ResetRowHeights (ay).</summary>
        CellRefSet FormatRanges { get; }

        CellRange5 UsedRange { get; }

        CellRange5 GetUsedRange(CellRange5 range);

        void InsertRows(int index, int count);

        /// <summary>Deletes count rows (columns) from index: the ones after them move back.</summary>
        void DeleteRows(int index, int count);

        double GetHeightPixels(int index, bool includeHidden = true);

        /// <summary>The number of visible rows (columns) before index (its place among the visible ones).</summary>
        int GetHeightOffset(int index);

        double GetRowHeightPoints(int index, bool includeHidden = true);

        double GetRowHeightFor(RenderTarget target, int index, bool includeHidden = true);

        AnchorCollection<double> BuildHeightBoundaries(RenderTarget target);

        void SetHeightInPixels(int index, int count, double pixels);

        /// <summary>Whether count rows (columns) from index are hidden: true, false, or null when only some are.</summary>
        bool? GetHiddenState(int index, int count) => IsHiddenRange(index, count);

        /// <summary>Hides or shows count rows (columns) from index (with refresh, the collapsed groups are worked out again).</summary>
        void SetHidden(int index, int count, bool hidden, bool refresh) => SetRowVisibility(index, count, hidden, refresh);

        void SetHidden(IEnumerable<IndexSpan> spans, bool hidden) => SetRangesVisibility(spans, hidden);

        /// <summary>An outline group's rows hidden or shown (RowOutline's collapse and expand).</summary>
        void SetCollapsed(int index, int count, bool hidden, bool refresh) => SetRowVisibility(index, count, hidden, refresh);

        /// <summary>The collapsed marker of a group's summary row set or cleared.</summary>
        void SetCollapsedIntl(int row, bool collapsed) => SetRowFlag(row, collapsed);

        /// <summary>The visible spans from start (count of them, or count visible ones with skipHidden).</summary>
        IEnumerable<IndexSpan> GetSpans(int start, int count, bool skipHidden) => EnumerateRanges(start, count, skipHidden);

        /// <summary>The hidden spans.</summary>
        CellRefSet Descriptors => HiddenRanges;

        /// <summary>The summary rows of the collapsed groups.</summary>
        IEnumerable<int> CollapsedPoints => CollapsedRows;

        bool IsCollapsed(int row) => IsCollapsedRow(row);

        int MaxLevel => MaxOutlineLevel;

        /// <summary>A row's height in points (a column's width in characters).</summary>
        double GetSize(int index, bool includeHidden = true) => GetRowHeightPoints(index, includeHidden);

        /// <summary>The axis as the store of its sizes (Sizes.GetSize, Sizes.SetSize).</summary>
        ISheet Sizes => this;

        /// <summary>The default row height (column width).</summary>
        double DefaultSize { get => RowHeight; set => RowHeight = value; }

        /// <summary>The explicit sizes by run (as read, without the pending fits HeightOverrides applies first).</summary>
        AnchorCollection<double> @as => HeightOverrideValue;

        double GetHeightPixels(int index, out bool isDefault, bool includeHidden = true);

        /// <summary>Whether one size is fixed for the whole axis (IsLocked), under the letter the template copy reads it by.</summary>
        bool ae { get => IsLocked; set => IsLocked = value; }

        /// <summary>The default row height (column width), under the letter the template copy reads it by.</summary>
        double af { get => RowHeight; set => RowHeight = value; }

        /// <summary>A row's height (a column's width) in pixels, under the letter the sheet model calls it by.</summary>
        double ah(int index, bool includeHidden = true) => GetHeightPixels(index, includeHidden);

        double ah(int index, out bool isDefault, bool includeHidden = true) => GetHeightPixels(index, out isDefault, includeHidden);

        /// <summary>A row's height (a column's width) in the render target's units, under the serializers' letter.</summary>
        double am(RenderTarget target, int index, bool getPdfOrScreenWidth = true) => GetRowHeightFor(target, index, getPdfOrScreenWidth);

        /// <summary>The explicit sizes by run (their boundaries count among the sheet's used indexes).</summary>
        IEnumerable<RangeEntry<double>> SizeRuns => HeightOverrideValue;

        /// <summary>The next visible row (column) from index on, and the previous one, under the display format's letters.</summary>
        int hj(int index) => GetNextVisibleRow(index);

        int hk(int index) => GetPrevVisibleRow(index);

        /// <summary>Whether the headers of the axis (row numbers, column letters) show.</summary>
        bool ShowHeaders { get; set; }

        /// <summary>Whether the sheet's gridlines show (kept on the rows' axis).</summary>
        bool GridlinesVisible { get; set; }

        /// <summary>A row's height (a column's width) in the units of the render target.</summary>
        double GetSizeIn(RenderTarget target, int index, bool includeHidden) => GetRowHeightFor(target, index, includeHidden);

        double GetExtent(RenderTarget target, int index, bool includeHidden) => GetRowHeightFor(target, index, includeHidden);

        /// <summary>A row's height (a column's width) in pixels.</summary>
        double GetDisplaySize(int index, bool includeHidden) => GetHeightPixels(index, includeHidden);

        /// <summary>The sizes of the visible segments of the axis for the render target.</summary>
        AnchorCollection<double> GetSizes(RenderTarget target) => BuildHeightBoundaries(target);

        /// <summary>Sets the size of count rows (columns) in their unit (0 or less hides them).</summary>
        void SetSize(int index, int count, double size) => ApplySize(index, count, size);

        /// <summary>Sets the size of count rows (columns) in pixels.</summary>
        void SetSizeInUnits(int index, int count, double pixels) => SetHeightInPixels(index, count, pixels);

        /// <summary>Sets the size of count rows (columns) as a fitted or custom size (the sheet is notified).</summary>
        void SetSizes(int index, int count, double size) => ApplyHeight(index, count, size);

        /// <summary>The outline groups of the axis (the JSON sheet writes them as rowOutlines/columnOutlines).</summary>
        List<RowOutline> OutlineGroups { get; }

        /// <summary>The rows (columns) marked to be fitted again (RowModel.WrapRanges; az).</summary>
        CellRefSet WrapRanges { get; }

        /// <summary>Marks count rows (columns) from index as to be fitted again (value) or not: the spans az holds.</summary>
        void SetWrapFlag(int index, int count, bool value);

        /// <summary>RowModel's sizing of a span in the axis's unit (its HiddenRanges(index, count, size)).</summary>
        void ApplySize(int index, int count, double size);

        bool an { get; set; }

        CellRefSet ao { get; }

        AnchorCollection<int> at { get; }

        HashSet<int> au { get; }

        Worksheet3 bp { get; }

        AnchorCollection<double> ap { get; }

        AnchorCollection<string> aq { get; }

        CellRefSet aw { get; }

        CellRefSet ax { get; }

        CellRefSet ay { get; }

        CellRefSet az { get; }

        CellRefSet ba { get; }

        CellRefSet bc { get; }
    }
}
