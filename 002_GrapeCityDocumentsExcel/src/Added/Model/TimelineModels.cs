using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.TimelineCache
{
    /// <summary>
    /// The root of a timeline cache part (timelineCacheDefinition).
    /// </summary>
    internal class TimelineCacheRoot
    {
        public TimelineCacheDefinition TimelineCacheDefinition { get; set; }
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
