/*
 * Serves values from a shared BitArray as boxed bools: GetValue(a) reads bit a + offset, so with
 * offset 4, index 0 reads bit 4.
 */
using System.Collections;

#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class BoolValueArray : ValueArrayBase
  {
    private readonly BitArray values;
    private readonly int offset;

    public BoolValueArray(int a, int b, BitArray c, int d)
      : base(a, b)
    {
      this.values = c;
      this.offset = d;
    }

    public override object GetValue(int a) => this.values[a + this.offset];
  }
}
