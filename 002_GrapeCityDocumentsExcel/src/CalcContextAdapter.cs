/*
 * Exposes a calculation state to custom functions as ICalcContext, reading the worksheet and
 * position from the wrapped state on each access.
 */
namespace GrapeCity.Documents.Excel
{
  internal class CalcContextAdapter : ICalcContext
  {
    private readonly ICalcState state;

    public IWorksheet Worksheet => (((Worksheet4) this.state.Sheet).Views as Worksheet2).Tag2 as IWorksheet;

    public int Row => this.state.Column;

    public int Column => this.state.Depth;

    public CalcContextAdapter(ICalcState state)
    {
      this.state = state;
    }
  }
}
