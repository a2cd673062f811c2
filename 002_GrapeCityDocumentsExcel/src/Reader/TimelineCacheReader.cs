/*
 * Loads a timeline cache part from a stream and turns its definition into a SlicerCache4 that is
 * added to the document's Pictures.qe collection. Read drives the steps, ReadTimeline builds the
 * object, and smaller helpers convert the optional state, date ranges, pivot filter settings and
 * pivot table references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.TimelineCache;

namespace GrapeCity.Documents.Excel.Reader
{
    class TimelineCacheReader : JsonConverterBase
    {
        #region 成员变量
        SpreadsheetDocument m_document;
        #endregion

        #region 构造函数
        public TimelineCacheReader(SpreadsheetDocument document)
        {
            this.m_document = document;
        }
        #endregion

        #region 公共方法
        public override void Read(Stream stm)
        {
            TimelineCachePart part = new TimelineCachePart();
            // When the loaded part has no root, nothing is added to the document.
            part.Load(stm);
            if (part.Root == null)
            {
                return;
            }

            SlicerCache4 timeline = ReadTimeline(part.Root.TimelineCacheDefinition);
            this.m_document.Pictures.qe.Add(timeline);
        }
        #endregion

        #region 私有方法（读数据文件） 
        private SlicerCache4 ReadTimeline(TimelineCacheDefinition tcd)
        {
            if (tcd == null)
            {
                return null;
            }
            // Items starts as an empty list, so it exists even without pivot table references.
            // Settings is assigned after construction because SlicerDisplaySettings takes the
            // timeline instance.
            SlicerCache4 timeline = new SlicerCache4(this.m_document)
            {
                FieldName = tcd.Name,
                PivotFieldName = tcd.SourceName,
                Filter = tcd.State == null ? null : this.ReadState(tcd.State),
                Items = new List<PivotFieldItem>()
            };
            timeline.Settings = tcd.PivotFilter == null ? null : this.ReadSettings(tcd.PivotFilter, timeline);
            if (tcd.PivotTables != null && tcd.PivotTables.PivotTableRefList != null)
            {
                foreach (PivotTableRef item in tcd.PivotTables.PivotTableRefList)
                {
                    // Adds one entry per reference, in list order. A null reference adds a null
                    // entry.
                    timeline.Items.Add(this.ReadPivotTablePivotCache(item));
                }
            }
            return timeline;
        }

        private PivotFieldItem ReadPivotTablePivotCache(PivotTableRef item)
        {
            if (item == null)
            {
                return null;
            }
            return new PivotFieldItem()
            {
                Index = ElementModel.ToInt(item.TabId),
                ItemName = item.Name
            };
        }

        private SlicerFilter ReadState(TimelineCacheState pts)
        {
            if (pts == null)
            {
                return null;
            }
            PivotFilterType fType;
            PivotFilterType? filterType = null;
            // The parse ignores case. An unrecognized or missing filter type leaves FilterType
            // null instead of throwing.
            if (Enum.TryParse(pts.FilterType, true, out fType))
            {
                filterType = fType;
            }
            return new SlicerFilter()
            {
                TopCount = ElementModel.ToInt(pts.MinimalRefreshVersion),
                Rank = ElementModel.ToInt(pts.LastRefreshVersion),
                Limit = ElementModel.ToInt(pts.PivotCacheId),
                IsActive = BoolAttribute.Parse(pts.SingleRangeFilterState, "0"),
                FilterType = filterType,
                ValueRange = pts.Selection == null ? null : this.ReadDateRange(pts.Selection),
                DynamicRange = pts.Bounds == null ? null : this.ReadDateRange(pts.Bounds)
            };
        }

        private DateRange ReadDateRange(TimePeriod2 range)
        {
            if (range == null)
            {
                return null;
            }
            // Both dates are parsed with the invariant culture, and a null or unparsable date
            // throws.
            return new DateRange()
            {
                Start = DateTime.Parse(range.StartDate, CultureInfo.InvariantCulture),
                End = DateTime.Parse(range.EndDate, CultureInfo.InvariantCulture)
            };
        }

        private SlicerDisplaySettings ReadSettings(AutoIo.TimelineCache.PivotFilter filter, SlicerCache4 timeline)
        {
            if (filter == null)
            {
                return null;
            }
            return new SlicerDisplaySettings(timeline)
            {
                ShowNoData = JsonHelper.ReadAsBool(filter.UseWholeDay),
                ItemIndex = ElementModel.ToInt(filter.Fld),
                SortOrder = ElementModel.ToInt(filter.Id)
            };
        }
        #endregion
    }
}
