/*
 * Reads row a + offset of one column of a CellGrid3 and passes the cell through its f call with
 * the context from SetEvaluationContext, which stays null until that method runs.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class CellRangeValues
  {
    private readonly CellGrid3 grid;
    private readonly int column;
    private readonly int offset;
    private IIndexedValues context;
    public int Start;
    public int Length;

    public CellRangeValues(int a, int b, CellGrid3 c, int d, int e)
    {
      this.Start = a;
      this.Length = b;
      this.grid = c;
      this.column = d;
      this.offset = e;
    }

    public void SetEvaluationContext(IIndexedValues a) => this.context = a;

    public object GetValue(int a) => this.grid[a + this.offset, this.column].f(this.context);
  }
}
