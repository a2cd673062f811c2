/*
 * Holds the start and end of a slicer filter range. Most ranges built in SlicerCache4 run from a
 * period's first instant to the first instant after it.
 */
using System;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// 表示设置过滤的一个范围。
  /// </summary>
  internal class DateRange
  {
    private DateTime start;
    private DateTime end;

    /// <summary>
    /// 获取设置过滤的范围的开始时间。
    /// </summary>
    public DateTime Start
    {
      get => this.start;
      set => this.start = value;
    }

    /// <summary>
    /// 获取设置过滤的范围的结束时间。
    /// </summary>
    public DateTime End
    {
      get => this.end;
      set => this.end = value;
    }
  }
}
