using System;

namespace GrapeCity.Documents.Excel
{
  internal class MentionRange : ICloneable
  {
    private string name;

    private string id;

    private int start;

    private int length;

    /// <summary>
    /// Initializes a new instance of the ThreadedCommentMention class.
    /// </summary>
    public MentionRange()
    {
    }

    public string Name
    {
      get { return name; }
      set { name = value; }
    }
    
    public string Id
    {
      get { return id; }
      set { id = value; }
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
