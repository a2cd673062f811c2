/*
 * Maps index a to ids[a + offset] and returns the DynamicTable's value for that id. The table is
 * null until Lookup or SetLookup sets it, so it must be set before GetValue.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class LookupValueArray : ValueArrayBase
  {
    private readonly int[] ids;
    private readonly int offset;
    private DynamicTable lookup;

    public DynamicTable Lookup
    {
      get => this.lookup;
      set => this.lookup = value;
    }

    public LookupValueArray(int a, int b, int[] c, int d)
      : base(a, b)
    {
      this.ids = c;
      this.offset = d;
    }

    public void SetLookup(DynamicTable a) => this.lookup = a;

    public override object GetValue(int a) => this.lookup.GetValue(this.ids[a + this.offset]);
  }
}
