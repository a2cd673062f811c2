/*
 * SlicerCache4.PivotTable reads the first item's Index as a sheet id and its ItemName as a pivot
 * table's customListName.
 */
namespace GrapeCity.Documents.Excel
{
  internal class PivotFieldItem
  {
    private string itemName;
    private int index;

    public string ItemName
    {
      get => this.itemName;
      set => this.itemName = value;
    }

    public int Index
    {
      get => this.index;
      set => this.index = value;
    }
  }
}
