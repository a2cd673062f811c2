/*
 * Holds a slicer's filter state: a value range, a dynamic range, TopCount, Rank and Limit values,
 * and an optional pivot filter type. ApplyPivotFilter in SlicerCache4 fills the ranges and the
 * type.
 */
namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// 表示设置的筛选条件。
  /// </summary>
  internal class SlicerFilter
  {
    private DateRange valueRange;
    private DateRange dynamicRange;
    /// <summary>
    /// New filters start active, and SlicerCache4.Clone copies this flag along with the other
    /// values.
    /// </summary>
    private bool isActive = true;
    private int topCount;
    private int rank;
    private int limit;
    /// <summary>
    /// Null means no filter kind. ApplyPivotFilter sets it so when the pivot field has no filter
    /// info or its kind is Unknown.
    /// </summary>
    private PivotFilterType? filterType;

    /// <summary>
    /// 获取列表筛选的值，该值为筛选的范围。
    /// </summary>
    public DateRange ValueRange
    {
      get => this.valueRange;
      set => this.valueRange = value;
    }

    /// <summary>
    /// ApplyPivotFilter sets this to whole years taken from the cache field's dates, not from the
    /// dynamic filter.
    /// </summary>
    public DateRange DynamicRange
    {
      get => this.dynamicRange;
      set => this.dynamicRange = value;
    }

    public bool IsActive
    {
      get => this.isActive;
      set => this.isActive = value;
    }

    public int TopCount
    {
      get => this.topCount;
      set => this.topCount = value;
    }

    public int Rank
    {
      get => this.rank;
      set => this.rank = value;
    }

    public int Limit
    {
      get => this.limit;
      set => this.limit = value;
    }

    /// <summary>
    /// 获取报表筛选的筛选类型。
    /// </summary>
    public PivotFilterType? FilterType
    {
      get => this.filterType;
      set => this.filterType = value;
    }
  }
}
