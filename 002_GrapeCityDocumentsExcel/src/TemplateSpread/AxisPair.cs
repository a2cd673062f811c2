/*
 * Holds the two axis layouts of one template region, both built from that region: RowModel returns
 * the layout made with AxisKind.Row, and ColumnModel returns the one made with AxisKind.Column.
 */
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.TemplateSpread;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
  internal class AxisPair
  {
    private AxisLayout _vertical;
    private AxisLayout _horizontal;

    public AxisLayout RowModel { get { return _horizontal; } }
    public AxisLayout ColumnModel { get { return _vertical; } }

    public AxisPair(TemplateRegion region)
    {
      _vertical = new AxisLayout(region, AxisKind.Column);
      _horizontal = new AxisLayout(region, AxisKind.Row);
    }
  }
}
