/*
 * Parses HYPERLINK instructions. The text between the first and last double quote becomes
 * URL-decoded display text, and the rest stays as the prefix, with the insert position just after
 * the opening quote.
 */
using System;
using System.Net;

namespace GrapeCity.Documents.Fields
{
  internal class HyperlinkInstruction2 : FieldInstruction2
  {
    private const string Keyword = "HYPERLINK";

    public HyperlinkInstruction2(string instruction) : base(instruction)
    {
    }

    protected override bool ParseInstruction(string instruction)
    {
      if (!instruction.Trim().StartsWith(Keyword))
      {
        return false;
      }
      int num = instruction.IndexOf('"');
      if (num < 0)
      {
        return false;
      }
      int num2 = instruction.LastIndexOf('"');
      // Example: for HYPERLINK "a%20b", the quotes fall at 10 and 16, which gives prefix HYPERLINK
      // "", display text a b and position 11. A lone quote gives empty display text.
      Segment = new HyperlinkText(instruction.Remove(num + 1, Math.Max(num2 - num - 1, 0)), WebUtility.UrlDecode(instruction.Substring(num + 1, Math.Max(num2 - num - 1, 0))), num + 1);
      return true;
    }

    public override void InsertText(string text, int index)
    {
      string s = WebUtility.UrlDecode(Segment.DisplayText);
      Segment.DisplayText = new Uri(s.Insert(index, text), UriKind.RelativeOrAbsolute).ToString();
    }
  }
}
