/*
 * Holds a worksheet, a zero-based line and column, an offset and an external flag.
 */
namespace GrapeCity.Documents.Excel
{
  internal struct StackPosition
  {
    public IWorksheet3 Source;
    public int Line;
    public int Column;
    public int Offset;
    public bool IsExternal;

    public override string ToString() => this.Source.Name + "!" + CellReferenceHelper.e(this.Column) + (this.Line + 1).ToString();
  }
}
