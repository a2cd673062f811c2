/*
 * Pairs a report node, created with row and column indexes of -1, with a worksheet reference.
 */
using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.Template
{
  internal class CellHolder
  {
    private ReportNode cell;
    public ReportNode Cell
    {
      get
      {
        return this.cell;
      }
      private set
      {
        this.cell = value;
      }
    }

    public Worksheet3 SheetRef;

    public CellHolder()
    {
      Cell = new ReportNode();
      Cell.RowIndex = -1;
      Cell.ColumnIndex = -1;
    }
  }
}
