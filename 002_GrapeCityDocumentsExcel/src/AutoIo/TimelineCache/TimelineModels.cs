using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.TimelineCache
{
    /// <summary>
    /// The root of a timeline cache part (timelineCacheDefinition).
    /// </summary>
    internal class TimelineCacheRoot
    {
        public TimelineCacheDefinition TimelineCacheDefinition { get; set; }

        /// <summary>The definition under the letter the part's schema names it by.</summary>
        public TimelineCacheDefinition b { get => TimelineCacheDefinition; set => TimelineCacheDefinition = value; }
    }

    /// <summary>
    /// A timeline cache: its name, the pivot field it filters (SourceName), the pivot tables it
    /// serves, its state and its pivot filter. Null parts are not written.
    /// </summary>
    internal class TimelineCacheDefinition
    {
        public string Name { get; set; }

        public string SourceName { get; set; }

        public PivotTableList PivotTables { get; set; }

        public TimelineCacheState State { get; set; }

        public PivotFilter TimelinePivotFilter { get; set; }

        // The same values under the letters the part's schema names them by.
        public string f { get => Name; set => Name = value; }

        public string g { get => SourceName; set => SourceName = value; }

        public PivotTableList h { get => PivotTables; set => PivotTables = value; }

        public TimelineCacheState i { get => State; set => State = value; }

        public PivotFilter j { get => TimelinePivotFilter; set => TimelinePivotFilter = value; }

        /// <summary>The pivot filter, as the reader names it (the same value as TimelinePivotFilter).</summary>
        public PivotFilter PivotFilter
        {
            get { return TimelinePivotFilter; }
            set { TimelinePivotFilter = value; }
        }
    }

    /// <summary>
    /// The state of a timeline cache: its refresh versions, pivot cache id, single range filter
    /// state, filter type, and the selected and bounding time periods.
    /// </summary>
    internal class TimelineCacheState
    {
        public ColorValue2 MinimalRefreshVersion { get; set; }

        public ColorValue2 LastRefreshVersion { get; set; }

        public ColorValue2 PivotCacheId { get; set; }

        public string SingleRangeFilterState { get; set; }

        public string FilterType { get; set; }

        public TimePeriod2 Selection { get; set; }

        public TimePeriod2 Bounds { get; set; }

        // The same values under the letters the part's schema names them by.
        public ColorValue2 h { get => MinimalRefreshVersion; set => MinimalRefreshVersion = value; }

        public ColorValue2 i { get => LastRefreshVersion; set => LastRefreshVersion = value; }

        public ColorValue2 j { get => PivotCacheId; set => PivotCacheId = value; }

        public string k { get => SingleRangeFilterState; set => SingleRangeFilterState = value; }

        public string l { get => FilterType; set => FilterType = value; }

        public TimePeriod2 m { get => Selection; set => Selection = value; }

        public TimePeriod2 n { get => Bounds; set => Bounds = value; }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.Timeline
{
    /// <summary>
    /// The root of a timeline part: its timelines.
    /// </summary>
    internal class TimelineCollection
    {
        public TimelineContainer Timelines { get; set; }
    }

    /// <summary>
    /// The timelines of a timeline part, in part order.
    /// </summary>
    internal class TimelineContainer
    {
        public IReadOnlyList<TimelineItem> Timeline { get; set; }
    }

    /// <summary>
    /// One timeline: its name, cache, caption, the parts it shows (as their attribute text), its
    /// time level and selection level, style and positions.
    /// </summary>
    internal class TimelineItem
    {
        public string Name { get; set; }

        public string Cache { get; set; }

        public string Caption { get; set; }

        public string ShowCaption { get; set; }

        public string ShowHeader { get; set; }

        public string ShowSelectionLabel { get; set; }

        public string ShowTimeLevel { get; set; }

        public string ShowHorizontalScrollbar { get; set; }

        public ColorValue2 Level { get; set; }

        public ColorValue2 SelectionLevel { get; set; }

        public string Style { get; set; }

        public string LockedPosition { get; set; }

        public string ScrollPosition { get; set; }
    }
}
