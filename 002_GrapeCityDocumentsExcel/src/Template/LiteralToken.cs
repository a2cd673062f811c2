/*
 * A token over a start-to-end range whose text is the given string, returned unchanged by
 * ToString.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class LiteralToken : Token
  {
    private string text;

    public LiteralToken(int start, int end, string text) : base(start, end)
    {
      this.text = text;
    }

    public override string ToString()
    {
      return this.text;
    }
  }
}
