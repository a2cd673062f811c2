/*
 * Maps index a to ids[a + offset] and returns the StringTable's e result for that id; the table
 * stays null until Strings or SetStrings sets it.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class StringTableArray : ValueArrayBase
  {
    private readonly int[] ids;
    private readonly int offset;
    private StringTable strings;

    public StringTable Strings
    {
      get => this.strings;
      set => this.strings = value;
    }

    public StringTableArray(int a, int b, int[] c, int d)
      : base(a, b)
    {
      this.ids = c;
      this.offset = d;
    }

    public void SetStrings(StringTable a) => this.strings = a;

    public override object GetValue(int a) => this.strings.e(this.ids[a + this.offset]);
  }
}
