/*
 * Wraps a NumberPredicate as a value filter. A value passes only when CalcHelper.f returns true
 * and the predicate accepts the double it produced; context, row, column and flag are ignored.
 */
namespace GrapeCity.Documents.Excel
{
  internal class DoubleFilterAdapter : IValueFilter
  {
    private readonly NumberPredicate predicate;

    internal DoubleFilterAdapter(NumberPredicate predicate) => this.predicate = predicate;

    public bool Accept(FilterContext context, int row, int column, object value, bool flag)
    {
      double dFilter;
      return CalcHelper.f(value, out dFilter, FormatContext.e) && this.predicate(dFilter);
    }
  }
}
