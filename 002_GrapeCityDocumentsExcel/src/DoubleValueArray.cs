/*
 * Serves numbers from a shared double array as boxed objects; index a maps to element a + offset,
 * so offset 10 with a = 2 reads element 12.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class DoubleValueArray : ValueArrayBase
  {
    private readonly double[] values;
    private readonly int offset;

    public DoubleValueArray(int a, int b, double[] c, int d)
      : base(a, b)
    {
      this.values = c;
      this.offset = d;
    }

    public override object GetValue(int a) => this.values[a + this.offset];
  }
}
