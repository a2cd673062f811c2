/*
 * Models threaded comments: threads hold entries, each entry pairs content with an author string,
 * and collections carry replies and a summary. CommentContent and CommentCollection each keep most
 * of their properties in one private backing object, created on the first write through any of
 * those properties. Reads before that write return null.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Comments
{
  internal class CommentStyle
  {
    public bool? IsEnabled { get; set; }
    public double? Opacity { get; set; }
    public string Label { get; set; }
    public bool? IsLocked { get; set; }
    public int? Priority { get; set; }
  }

  internal class DataPoint
  {
    public string Label { get; set; }
    public long? Index { get; set; }
    public double? Value { get; set; }
  }

  /// <summary>
  /// Caption, CaptionColor, Footer, FooterColor and TextFont all live in a single private
  /// CommentText2. Copying or clearing one of them therefore never touches Note or Marker, which
  /// are stored directly.
  /// </summary>
  internal class CommentContent
  {
    private CommentText2 _text;

    public string Caption
    {
      get
      {
        return _text?.h;
      }
      // The backing object is created here even when the value is null, so any later sibling write
      // reuses it rather than allocating again.
      set
      {
        if (_text == null)
          _text = new CommentText2();
        _text.h = value;
      }
    }

    public ElementModel CaptionColor
    {
      get
      {
        return _text?.i;
      }
      set
      {
        if (_text == null)
          _text = new CommentText2();
        _text.i = value;
      }
    }

    public string Footer
    {
      get
      {
        return _text?.j;
      }
      set
      {
        if (_text == null)
          _text = new CommentText2();
        _text.j = value;
      }
    }

    public ElementModel FooterColor
    {
      get
      {
        return _text?.k;
      }
      set
      {
        if (_text == null)
          _text = new CommentText2();
        _text.k = value;
      }
    }

    public BoxSizeInfo TextFont
    {
      get
      {
        return _text?.l;
      }
      set
      {
        if (_text == null)
          _text = new CommentText2();
        _text.l = value;
      }
    }

    /// <summary>
    /// Ordinary auto-properties, kept on the content itself rather than in the backing object.
    /// </summary>
    public string Note { get; set; }
    public DataPoint Marker { get; set; }
  }

  internal class CommentEntry
  {
    public CommentContent Content { get; set; }
    public string Author { get; set; }
  }

  internal class CommentThread
  {
    public IReadOnlyList<CommentEntry> Entries { get; set; }
    public string ThreadId { get; set; }
  }

  internal class CommentGroup
  {
    public string Name { get; set; }
    public CommentThread Thread { get; set; }
  }

  /// <summary>
  /// Subject, SubjectColor, Header, HeaderColor and Style are routed through one private
  /// CommentWrapper that is created on the first write to any of them. Replies and Summary are
  /// stored directly on the collection.
  /// </summary>
  internal class CommentCollection
  {
    private CommentWrapper _wrapper;

    public string Subject
    {
      get
      {
        return _wrapper?.i;
      }
      set
      {
        if (_wrapper == null)
          _wrapper = new CommentWrapper();
        _wrapper.i = value;
      }
    }

    public ElementModel SubjectColor
    {
      get
      {
        return _wrapper?.j;
      }
      set
      {
        if (_wrapper == null)
          _wrapper = new CommentWrapper();
        _wrapper.j = value;
      }
    }

    public string Header
    {
      get
      {
        return _wrapper?.k;
      }
      set
      {
        if (_wrapper == null)
          _wrapper = new CommentWrapper();
        _wrapper.k = value;
      }
    }

    public ElementModel HeaderColor
    {
      get
      {
        return _wrapper?.l;
      }
      set
      {
        if (_wrapper == null)
          _wrapper = new CommentWrapper();
        _wrapper.l = value;
      }
    }

    /// <summary>
    /// Null until set, and every CommentStyle field is itself nullable, so an absent style and a
    /// style with unset fields are distinct states.
    /// </summary>
    public CommentStyle Style
    {
      get
      {
        return _wrapper?.n;
      }
      set
      {
        if (_wrapper == null)
          _wrapper = new CommentWrapper();
        _wrapper.n = value;
      }
    }

    public IReadOnlyList<CommentReply> Replies { get; set; }
    public string Summary { get; set; }
  }

  internal class CommentReply
  {
    public string Text { get; set; }
    public CommentAuthor Owner { get; set; }
  }
}
