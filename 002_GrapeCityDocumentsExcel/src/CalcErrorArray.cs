/*
 * Serves CalcError values from a shared array, boxed as objects; GetValue(a) reads element a +
 * offset, where this view starts.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class CalcErrorArray : ValueArrayBase
  {
    private readonly CalcError[] errors;
    private readonly int offset;

    public CalcErrorArray(int a, int b, CalcError[] c, int d)
      : base(a, b)
    {
      this.errors = c;
      this.offset = d;
    }

    public override object GetValue(int a) => this.errors[a + this.offset];
  }
}
