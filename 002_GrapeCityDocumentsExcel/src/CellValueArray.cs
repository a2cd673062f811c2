/*
 * Serves cell values from a shared CellValue3 array at index a + offset. A dirty cell is
 * recalculated before it is read, and the cell's stored kind is turned into a boxed object. Bind
 * must run before GetValue, because it supplies the sheet and the helpers that GetValue calls.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class CellValueArray : ValueArrayBase
  {
    private readonly CellValue3[] cells;
    private readonly int offset;
    private int column;
    private IWorksheet3 sheet;
    private ICalcEngine calcEngine;
    private StringTable strings;
    private DynamicTable lookup;

    public CellValueArray(int a, int b, CellValue3[] c, int d)
      : base(a, b)
    {
      this.cells = c;
      this.offset = d;
    }

    /// <summary>
    /// Stores the sheet and column, and takes the engine, string table and lookup table from
    /// properties of a's workbook.
    /// </summary>
    public void Bind(IWorksheet3 a, int b)
    {
      this.sheet = a;
      this.column = b;
      this.calcEngine = a.Workbook.Names;
      this.strings = a.Workbook.Calculation;
      this.lookup = a.Workbook.Fonts;
    }

    public override object GetValue(int a)
    {
      this.calcEngine.SetAutoRecalc(true);
      int index = a + this.offset;
      CellValue3 cell = this.cells[index];
      if (cell.State == CalcState.Dirty)
      {
        StackPosition position = new StackPosition()
        {
          Source = this.sheet,
          Line = a,
          Column = this.column,
          Offset = index
        };
        // Recalculates through the engine at this position, then re-reads the slot so that the
        // value after the call is used rather than the stale local copy.
        this.calcEngine.GetCellText(position);
        cell = this.cells[index];
      }
      CellValueType2 valueKind = cell.ValueKind;
      switch (valueKind)
      {
        case CellValueType2.Number:
          return cell.GetNumber();
        case CellValueType2.Text:
          return this.strings.e(cell.GetText());
        case CellValueType2.Logical:
          return cell.GetLogical();
        case CellValueType2.Error:
          return cell.GetError();
        // Array results are fetched from the sheet by row a and the bound column instead of from
        // the slot, and any unlisted kind reads as 0.0.
        case CellValueType2.Array:
          return this.sheet.GetValue(a, this.column, true);
        case CellValueType2.UserDefined:
          return this.lookup.GetValue(cell.GetUserDefined());
        default:
          return 0.0;
      }
    }
  }
}
