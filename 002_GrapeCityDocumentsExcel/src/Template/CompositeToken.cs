/*
 * Joins two optional child tokens into one token over a start-to-end range, whose text is the left
 * child's text followed by the right child's.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class CompositeToken : Token
  {
    private Token left;
    private Token right;
    public Token Left
    {
      get
      {
        return this.left;
      }

      set
      {
        this.left = value;
      }
    }

    public Token Right
    {
      get
      {
        return this.right;
      }

      set
      {
        this.right = value;
      }
    }

    public CompositeToken(int start, int end) : base(start, end)
    {
    }

    /// <summary>
    /// Returns null when both children are null; a missing left child still yields the right text,
    /// because concatenating null with a string gives the string.
    /// </summary>
    public override string ToString()
    {
      string text = null;
      if (this.Left != null)
      {
        text = this.Left.ToString();
      }
      if (this.Right != null)
      {
        text = text + this.Right.ToString();
      }
      return text;
    }
  }
}
