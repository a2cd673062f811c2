using System;

namespace GrapeCity.Documents.Excel
{
  internal class LinkRange : ICloneable
  {
    private string text;

    private string url;

    private int start;

    private int length;

    /// <summary>
    /// Initializes a new instance of the link range class.
    /// </summary>
    public LinkRange()
    {
    }

    /// <summary>
    /// Initializes a new instance of the link range class.
    /// </summary>
    public LinkRange(string text, string url, int start, int length)
    {
      Text = text;
      Url = url;
      Start = start;
      Length = length;
    }

    public string Text
    {
      get { return text; }

      set { text = value; }
    }

    public string Url
    {
      get { return url; }
      set { url = value; }
    }

    public int Start
    {
      get { return start; }
      set { start = value; }
    }

    public int Length
    {
      get { return length; }
      set { length = value; }
    }

    /// <summary>
    /// Creates a new object that is a copy of the current instance.
    /// </summary>
    public object Clone()
    {
      return MemberwiseClone();
    }
  }
}
