/*
 * Keeps how a slicer cache is displayed and the index of its pivot field. SourceFilter resolves
 * that index on first use and returns the auto filter the pivot table holds for the field.
 */
namespace GrapeCity.Documents.Excel
{
  internal class SlicerDisplaySettings
  {
    private SlicerCache4 slicerCache;
    private bool showNoData;
    /// <summary>
    /// -1 marks an unresolved field; ApplyPivotFilter or SourceFilter fills it in.
    /// </summary>
    private int itemIndex = -1;
    private int sortOrder;
    private string caption;
    private string header;

    public SlicerDisplaySettings(SlicerCache4 slicerCache) => this.slicerCache = slicerCache;

    public AutoFilterColumn SourceFilter
    {
      get
      {
        PivotTableModel pivotTable = this.slicerCache.PivotTable;
        if (pivotTable == null)
          return (AutoFilterColumn) null;
        // Searches fields by DisplayName against PivotFieldName and stores the index so later
        // reads skip the search. With no match it stays -1 and is passed on as is.
        if (this.ItemIndex == -1)
        {
          for (int index = 0; index < pivotTable.fields.Count; ++index)
          {
            if (pivotTable.fields[index].DisplayName == this.slicerCache.PivotFieldName)
            {
              this.ItemIndex = index;
              break;
            }
          }
        }
        // Null when GetFieldFilters or its f is null.
        return pivotTable.Renderer.GetFieldFilters(this.ItemIndex)?.f?.AutoFilter;
      }
    }

    public bool ShowNoData
    {
      get => this.showNoData;
      set => this.showNoData = value;
    }

    public int ItemIndex
    {
      get => this.itemIndex;
      set => this.itemIndex = value;
    }

    public int SortOrder
    {
      get => this.sortOrder;
      set => this.sortOrder = value;
    }

    public string Caption
    {
      get => this.caption;
      set => this.caption = value;
    }

    public string Header
    {
      get => this.header;
      set => this.header = value;
    }
  }
}
