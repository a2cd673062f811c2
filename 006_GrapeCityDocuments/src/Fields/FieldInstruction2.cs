/*
 * Wraps a field instruction string in a HyperlinkText segment. The constructor runs the
 * overridable ParseInstruction, whose result becomes IsValid. The base parse keeps the whole
 * instruction as display text with an empty prefix.
 */
namespace GrapeCity.Documents.Fields
{
  internal class FieldInstruction2
  {
    private bool isValid;

    private HyperlinkText segment;

    public FieldInstruction2(string instruction)
    {
      IsValid = ParseInstruction(instruction);
    }

    protected virtual bool ParseInstruction(string instruction)
    {
      Segment = new HyperlinkText("", instruction, 0);
      return true;
    }

    public bool IsValid
    {
      get
      {
        return isValid;
      }
      set
      {
        isValid = value;
      }
    }

    public HyperlinkText Segment
    {
      get
      {
        return segment;
      }
      protected set
      {
        segment = value;
      }
    }

    public virtual void InsertText(string text, int index)
    {
      // Assigning DisplayText makes HyperlinkText rebuild Result, and index counts within the
      // display text only.
      Segment.DisplayText = Segment.DisplayText.Insert(index, text);
    }
  }
}
