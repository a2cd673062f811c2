using System;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Text run
  /// </summary>
  internal class TextRun : IRichTextRun, ICloneable
  {
    private string text;

    /// <summary>
    /// Text run object
    /// </summary>
    public TextRun(){}

    /// <summary>
    /// Text run object
    /// </summary>
    public TextRun(string text)
    {
      this.Text = text;
    }

    public RichTextKind RunKind { get => RichTextKind.Text; }

    public string Text
    {
      get { return text;  }
      set { text = value; }
    }

    public IRichTextRun Clone()
    {
      return new TextRun(this.Text);
    }

    object ICloneable.Clone()
    {
      return this.Clone();
    }
  }
}
