/*
 * Holds the state of one slicer cache, tied to a workbook: pivot field items, a filter, display
 * settings and field names. PivotTable finds and keeps the pivot table that the first item points
 * at. ApplyPivotFilter reads that table's cache field and field filters into Settings and Filter,
 * and turns the criteria into a DateRange. GetDynamicRange maps relative date filters onto ranges
 * measured from the current UTC date. SourceItems scans every sheet for table slicers with the
 * same field name, and SlicerCacheCollection3 uses that to decide whether a cache may be removed.
 * Clone copies the nested objects so the copy can be changed on its own.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// 表示带 Slicer 对象的区域缓存。
  /// </summary>
  internal class SlicerCache4 : DrawingObject
  {
    /// <summary>
    /// When the list is not empty, its first entry locates the pivot table: its Index is compared
    /// with sheet ids and its ItemName with a table's customListName.
    /// </summary>
    private List<PivotFieldItem> items;
    private SlicerFilter filter;
    private SlicerDisplaySettings settings;
    private string fieldName;
    private string caption;
    private string pivotFieldName;
    /// <summary>
    /// PivotTable and SourceItems search the worksheets of this workbook, and Clone points the copy
    /// at the target workbook.
    /// </summary>
    public IWorkbook2 workbook;
    /// <summary>
    /// Filled lazily by the PivotTable getter or set directly; Clone shares the same reference
    /// rather than copying it.
    /// </summary>
    private PivotTableModel pivotTable;

    public List<PivotFieldItem> Items
    {
      get => this.items;
      set => this.items = value;
    }

    public SlicerFilter Filter
    {
      get => this.filter;
      set => this.filter = value;
    }

    public SlicerDisplaySettings Settings
    {
      get => this.settings;
      set => this.settings = value;
    }

    public string FieldName
    {
      get => this.fieldName;
      set => this.fieldName = value;
    }

    public string Caption
    {
      get => this.caption;
      set => this.caption = value;
    }

    public string PivotFieldName
    {
      get => this.pivotFieldName;
      set => this.pivotFieldName = value;
    }

    public SlicerCache4 Clone(IWorkbook2 workbook)
    {
      // MemberwiseClone first copies all fields. Items, Filter and Settings are then rebuilt so
      // that edits on the copy do not reach this cache, while pivotTable stays shared. A null
      // Items, Filter or Settings stays null in the copy.
      SlicerCache4 clone = (SlicerCache4) this.MemberwiseClone();
      clone.workbook = workbook;
      clone.FieldName = this.FieldName;
      clone.PivotFieldName = this.PivotFieldName;
      clone.Caption = this.Caption;
      clone.pivotTable = this.pivotTable;
      if (this.Items != null)
      {
        clone.Items = new List<PivotFieldItem>();
        foreach (PivotFieldItem item in this.Items)
          clone.Items.Add(new PivotFieldItem()
          {
            ItemName = item.ItemName,
            Index = item.Index
          });
      }
      if (this.Filter != null)
      {
        SlicerFilter filterCopy = new SlicerFilter();
        if (this.Filter.ValueRange != null)
          filterCopy.ValueRange = new DateRange()
          {
            Start = this.Filter.ValueRange.Start,
            End = this.Filter.ValueRange.End
          };
        else
          filterCopy.ValueRange = (DateRange) null;
        if (this.Filter.DynamicRange != null)
          filterCopy.DynamicRange = new DateRange()
          {
            Start = this.Filter.DynamicRange.Start,
            End = this.Filter.DynamicRange.End
          };
        else
          filterCopy.DynamicRange = (DateRange) null;
        filterCopy.IsActive = this.Filter.IsActive;
        filterCopy.TopCount = this.Filter.TopCount;
        filterCopy.Rank = this.Filter.Rank;
        filterCopy.Limit = this.Filter.Limit;
        filterCopy.FilterType = this.Filter.FilterType;
        clone.Filter = filterCopy;
      }
      // The new settings are bound to the clone, so SourceFilter reads the clone's PivotTable
      // rather than this cache's.
      if (this.Settings != null)
        clone.Settings = new SlicerDisplaySettings(clone)
        {
          ShowNoData = this.Settings.ShowNoData,
          ItemIndex = this.Settings.ItemIndex,
          SortOrder = this.Settings.SortOrder,
          Caption = this.Settings.Caption,
          Header = this.Settings.Header
        };
      return clone;
    }

    /// <summary>
    /// Cloning as a DrawingObject goes through Clone with the same target workbook.
    /// </summary>
    DrawingObject DrawingObject.aia(IWorkbook2 workbook) => (DrawingObject) this.Clone(workbook);

    public PivotTableModel PivotTable
    {
      get
      {
        // The search runs only while nothing is cached. If no table matches, null is returned and
        // the search runs again on the next read.
        if (this.pivotTable == null)
        {
          if (this.Items == null || this.Items.Count == 0)
            return (PivotTableModel) null;
          foreach (Worksheet3 sheet in this.workbook.Worksheets)
          {
            // Only the first sheet with a matching SheetId is searched; the loop ends there
            // whether or not a table in it matched.
            if (sheet.SheetId == this.Items[0].Index)
            {
              foreach (PivotTableModel table in (sheet.kz as PivotSheet).Tables)
              {
                if (table.customListName == this.Items[0].ItemName)
                {
                  this.pivotTable = table;
                  break;
                }
              }
              break;
            }
          }
        }
        return this.pivotTable;
      }
      set => this.pivotTable = value;
    }

    public IShapeContainer SourceItems
    {
      get
      {
        // A new ShapeList is built on every read. It holds each table slicer, on any worksheet,
        // whose qm equals FieldName; an empty result means no sheet refers to this cache any more.
        ShapeList result = new ShapeList();
        foreach (Worksheet3 sheet in this.workbook.Worksheets)
        {
          foreach (IShape2 item in ((TableSlicerHolder) sheet.lf).TableSlicers)
          {
            if (item.qm == this.FieldName)
              result.Add(item);
          }
        }
        return (IShapeContainer) result;
      }
    }

    public SlicerCache4(IWorkbook2 workbook) => this.workbook = workbook;

    /// <summary>
    /// Does nothing without a pivot table. It looks up the cache field whose Text equals
    /// PivotFieldName and records its Index in Settings. Only when a Filter is also present does it
    /// refresh DynamicRange, FilterType, ValueRange and the Settings fields from that field's
    /// filters.
    /// </summary>
    public void ApplyPivotFilter()
    {
      if (this.PivotTable == null)
        return;
      CellFormula cacheField = (CellFormula) null;
      foreach (CellFormula field in this.PivotTable.cache.be)
      {
        if (field.Text == this.PivotFieldName)
        {
          cacheField = field;
          break;
        }
      }
      // Storing ItemIndex here lets SlicerDisplaySettings.SourceFilter skip its own search by
      // display name.
      if (cacheField != null && this.Settings != null)
        this.Settings.ItemIndex = cacheField.Index;
      if (cacheField != null && this.Filter != null)
      {
        // The range starts on the first day of the year taken from ModifiedAt and ends on the
        // first day of the year after CreatedAt. With ModifiedAt in year Y and CreatedAt in year
        // Y+2, it spans three whole years.
        this.Filter.DynamicRange = new DateRange()
        {
          Start = new DateTime(cacheField.ModifiedAt.Year, 1, 1),
          End = new DateTime(cacheField.CreatedAt.Year + 1, 1, 1)
        };
        // Filters are looked up by the cache field's Index. When f is null, FilterType is cleared
        // and ValueRange ends up null.
        PivotFieldInfo fieldInfo = this.PivotTable.Renderer.GetFieldFilters(cacheField.Index).f;
        FilterCriteria criteria = (FilterCriteria) null;
        if (fieldInfo != null)
        {
          if (this.Settings != null)
          {
            this.Settings.ShowNoData = fieldInfo.WholeDays;
            this.Settings.SortOrder = fieldInfo.Id;
            this.Settings.Caption = fieldInfo.Name;
            this.Settings.Header = fieldInfo.Description;
          }
          // Only the filter of the first auto filter item is used. A null AutoFilter leaves
          // criteria null, which later clears ValueRange.
          criteria = fieldInfo.AutoFilter?.Items[0].Filter;
          // PivotFilterKind is cast straight to PivotFilterType, except Unknown, which becomes a
          // null FilterType.
          this.Filter.FilterType = fieldInfo.Kind != PivotFilterKind.Unknown ? new PivotFilterType?((PivotFilterType) fieldInfo.Kind) : new PivotFilterType?();
        }
        else
          this.Filter.FilterType = new PivotFilterType?();
        if (criteria != null)
        {
          // A dynamic filter becomes a range relative to the current date; GetDynamicRange returns
          // null for types it does not handle.
          if (criteria is DynamicFilter dynamicFilter)
          {
            this.Filter.ValueRange = this.GetDynamicRange(dynamicFilter);
          }
          else
          {
            if (criteria is CustomFilter customFilter)
            {
              // One condition gives a range whose start and end are the same OLE Automation date.
              // Two conditions take the start from the first and the end from the second. Any
              // other count, or a criteria type other than these two, leaves ValueRange null.
              if (customFilter.Conditions.Count == 1)
              {
                this.Filter.ValueRange = new DateRange()
                {
                  Start = DateTime.FromOADate(Convert.ToDouble(customFilter.Conditions[0].Value)),
                  End = DateTime.FromOADate(Convert.ToDouble(customFilter.Conditions[0].Value))
                };
                return;
              }
              if (customFilter.Conditions.Count == 2)
              {
                this.Filter.ValueRange = new DateRange()
                {
                  Start = DateTime.FromOADate(Convert.ToDouble(customFilter.Conditions[0].Value)),
                  End = DateTime.FromOADate(Convert.ToDouble(customFilter.Conditions[1].Value))
                };
                return;
              }
            }
            this.Filter.ValueRange = (DateRange) null;
          }
        }
        else
          this.Filter.ValueRange = (DateRange) null;
      }
    }

    /// <summary>
    /// All ranges are computed from DateTime.UtcNow, truncated to midnight for the day, week, month
    /// and quarter bounds. Each range starts at its period's first instant and ends at the first
    /// instant after it, except YearToDate, which ends at the current time.
    /// </summary>
    private DateRange GetDynamicRange(DynamicFilter filter)
    {
      DateTime now = DateTime.UtcNow;
      DateTime today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
      // DayOfWeek counts Sunday as 0, so weeks start on Sunday. On a Wednesday (3), weekStart is
      // three days before today.
      DateTime weekStart = today.AddDays((double) -(int) now.DayOfWeek);
      DateTime monthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0);
      // Maps a month to the first month of its quarter: month 8 gives (8 - 1) / 3 * 3 + 1 = 7, and
      // month 3 gives 1.
      DateTime quarterStart = new DateTime(now.Year, (now.Month - 1) / 3 * 3 + 1, 1, 0, 0, 0);
      int year = now.Year;
      switch (filter.DynamicType)
      {
        case DynamicFilterType.Today:
          return new DateRange()
          {
            Start = today,
            End = today.AddDays(1.0)
          };
        case DynamicFilterType.Yesterday:
          return new DateRange()
          {
            Start = today.AddDays(-1.0),
            End = today
          };
        case DynamicFilterType.Tomorrow:
          return new DateRange()
          {
            Start = today.AddDays(1.0),
            End = today.AddDays(2.0)
          };
        case DynamicFilterType.ThisWeek:
          return new DateRange()
          {
            Start = weekStart,
            End = weekStart.AddDays(7.0)
          };
        case DynamicFilterType.LastWeek:
          return new DateRange()
          {
            Start = weekStart.AddDays(-7.0),
            End = weekStart
          };
        case DynamicFilterType.NextWeek:
          return new DateRange()
          {
            Start = weekStart.AddDays(7.0),
            End = weekStart.AddDays(14.0)
          };
        // AddMonths keeps the bound on the first day, so month ranges are exact whatever the
        // month's length.
        case DynamicFilterType.ThisMonth:
          return new DateRange()
          {
            Start = monthStart,
            End = monthStart.AddMonths(1)
          };
        case DynamicFilterType.LastMonth:
          return new DateRange()
          {
            Start = monthStart.AddMonths(-1),
            End = monthStart
          };
        case DynamicFilterType.NextMonth:
          return new DateRange()
          {
            Start = monthStart.AddMonths(1),
            End = monthStart.AddMonths(2)
          };
        case DynamicFilterType.ThisQuarter:
          return new DateRange()
          {
            Start = quarterStart,
            End = quarterStart.AddMonths(3)
          };
        case DynamicFilterType.LastQuarter:
          return new DateRange()
          {
            Start = quarterStart.AddMonths(-3),
            End = quarterStart
          };
        case DynamicFilterType.NextQuarter:
          return new DateRange()
          {
            Start = quarterStart.AddMonths(3),
            End = quarterStart.AddMonths(6)
          };
        case DynamicFilterType.ThisYear:
          return new DateRange()
          {
            Start = new DateTime(year, 1, 1, 0, 0, 0),
            End = new DateTime(year + 1, 1, 1, 0, 0, 0)
          };
        case DynamicFilterType.LastYear:
          return new DateRange()
          {
            Start = new DateTime(year - 1, 1, 1, 0, 0, 0),
            End = new DateTime(year, 1, 1, 0, 0, 0)
          };
        case DynamicFilterType.NextYear:
          return new DateRange()
          {
            Start = new DateTime(year + 1, 1, 1, 0, 0, 0),
            End = new DateTime(year + 2, 1, 1, 0, 0, 0)
          };
        case DynamicFilterType.YearToDate:
          return new DateRange()
          {
            Start = new DateTime(year, 1, 1, 0, 0, 0),
            End = now
          };
        // Q1 to Q4 and M1 to M12 always use the current year, not a period counted back or forward
        // from today.
        case DynamicFilterType.Q1:
          return new DateRange()
          {
            Start = new DateTime(year, 1, 1, 0, 0, 0),
            End = new DateTime(year, 4, 1, 0, 0, 0)
          };
        case DynamicFilterType.Q2:
          return new DateRange()
          {
            Start = new DateTime(year, 4, 1, 0, 0, 0),
            End = new DateTime(year, 7, 1, 0, 0, 0)
          };
        case DynamicFilterType.Q3:
          return new DateRange()
          {
            Start = new DateTime(year, 7, 1, 0, 0, 0),
            End = new DateTime(year, 10, 1, 0, 0, 0)
          };
        case DynamicFilterType.Q4:
          return new DateRange()
          {
            Start = new DateTime(year, 10, 1, 0, 0, 0),
            End = new DateTime(year + 1, 1, 1, 0, 0, 0)
          };
        case DynamicFilterType.M1:
          return new DateRange()
          {
            Start = new DateTime(year, 1, 1, 0, 0, 0),
            End = new DateTime(year, 2, 1, 0, 0, 0)
          };
        case DynamicFilterType.M2:
          return new DateRange()
          {
            Start = new DateTime(year, 2, 1, 0, 0, 0),
            End = new DateTime(year, 3, 1, 0, 0, 0)
          };
        case DynamicFilterType.M3:
          return new DateRange()
          {
            Start = new DateTime(year, 3, 1, 0, 0, 0),
            End = new DateTime(year, 4, 1, 0, 0, 0)
          };
        case DynamicFilterType.M4:
          return new DateRange()
          {
            Start = new DateTime(year, 4, 1, 0, 0, 0),
            End = new DateTime(year, 5, 1, 0, 0, 0)
          };
        case DynamicFilterType.M5:
          return new DateRange()
          {
            Start = new DateTime(year, 5, 1, 0, 0, 0),
            End = new DateTime(year, 6, 1, 0, 0, 0)
          };
        case DynamicFilterType.M6:
          return new DateRange()
          {
            Start = new DateTime(year, 6, 1, 0, 0, 0),
            End = new DateTime(year, 7, 1, 0, 0, 0)
          };
        case DynamicFilterType.M7:
          return new DateRange()
          {
            Start = new DateTime(year, 7, 1, 0, 0, 0),
            End = new DateTime(year, 8, 1, 0, 0, 0)
          };
        case DynamicFilterType.M8:
          return new DateRange()
          {
            Start = new DateTime(year, 8, 1, 0, 0, 0),
            End = new DateTime(year, 9, 1, 0, 0, 0)
          };
        case DynamicFilterType.M9:
          return new DateRange()
          {
            Start = new DateTime(year, 9, 1, 0, 0, 0),
            End = new DateTime(year, 10, 1, 0, 0, 0)
          };
        case DynamicFilterType.M10:
          return new DateRange()
          {
            Start = new DateTime(year, 10, 1, 0, 0, 0),
            End = new DateTime(year, 11, 1, 0, 0, 0)
          };
        case DynamicFilterType.M11:
          return new DateRange()
          {
            Start = new DateTime(year, 11, 1, 0, 0, 0),
            End = new DateTime(year, 12, 1, 0, 0, 0)
          };
        case DynamicFilterType.M12:
          return new DateRange()
          {
            Start = new DateTime(year, 12, 1, 0, 0, 0),
            End = new DateTime(year + 1, 1, 1, 0, 0, 0)
          };
        // Any other dynamic type yields null, which ApplyPivotFilter stores as ValueRange.
        default:
          return (DateRange) null;
      }
    }
  }
}
