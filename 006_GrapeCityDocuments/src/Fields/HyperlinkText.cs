/*
 * Keeps a prefix, a position and display text. Result is set only in the DisplayText setter, which
 * the constructor also runs. Each assignment rebuilds Result by inserting the new display text
 * into the prefix at the position.
 */
namespace GrapeCity.Documents.Fields
{
  internal class HyperlinkText
  {
    private string prefix;

    private string displayText;

    private int position;

    private string result;

    public HyperlinkText(string prefix, string displayText, int position)
    {
      this.prefix = prefix;
      this.position = position;
      DisplayText = displayText;
    }

    public string DisplayText
    {
      get
      {
        return displayText;
      }
      set
      {
        Result = prefix.Insert(position, value);
        displayText = value;
      }
    }

    public string Result
    {
      get
      {
        return result;
      }

      private set
      {
        result = value;
      }
    }
  }
}
