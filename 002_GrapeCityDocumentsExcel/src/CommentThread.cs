using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Represents threaded comment that's part of comment thread.
  /// </summary>
  internal partial class CommentThread: IEquatable<CommentThread>, Drawing.CommentThread
  {
    private CellRange5 range;

    private CommentThread parentThread;

    private ReplyList replies;

    private string author;

    private string id;

    private string title;

    private bool isResolved;

    private string metadata;

    private string text;

    private List<MentionRange> mentions;
    
    private List<LinkRange> links;

    private DateTime timestamp;

    public string Text { 
      get { return text; }
      set { text = value; }
    }

    public List<MentionRange> Mentions
    {
      get { return mentions; }
      set { mentions = value; }
    }

    public List<LinkRange> Links
    {
      get { return links; }
      set { links = value; }
    }

    /// <summary>
    /// Cell reference for the cell that this threaded comment is attached to.
    /// </summary>
    public CellRange5 Range
    {
      get { return range; }
      set { range = value; }
    }

    /// <summary>
    /// Creation date and time for this threaded comment.
    /// </summary>
    public DateTime Timestamp
    {
      get { return timestamp; }
      set { timestamp = value; }
    }

    /// <summary>
    /// The parent threaded comment. If null, this threaded comment is a root comment, and the thread is the first comment.
    /// </summary>
    public CommentThread ParentThread
    {
      get { return parentThread; }
      set { parentThread = value; }
    }

    /// <summary>
    /// Replies to this threaded comment.
    /// </summary>
    private ReplyList StoredReplies
    {
      get { return replies; }
      set { replies = value; }
    }

    /// <summary>
    /// Author of the threaded comment.
    /// </summary>
    private string AuthorName
    {
      get { return author; }
      set { author = value; }
    }

    /// <summary>
    /// Threaded comment ID.
    /// </summary>
    /// <remarks>
    /// This is a unique identifier.
    /// </remarks>
    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public string Title
    {
      get { return title; }
      set { title = value; }
    }

    /// <summary>
    /// Threaded comment has been resolved?
    /// </summary>
    public bool IsResolved
    {
      get { return isResolved; }
      set { isResolved = value; }
    }

    public string Metadata
    {
      get { return metadata; }
      set { metadata = value; }
    }

    public List<IRichTextRun> Runs {
      get
      {
        if (Text == null)
          return null;
        return BuildRuns();
      } 
    }

    /// <summary>
    /// Initializes a new instance of the threaded comment class.
    /// </summary>
    public CommentThread(string text, CellRange5 @ref, CommentThread parent, string personId)
    {
      Text = text;
      Range = @ref;
      ParentThread = parent;
      Author = personId;
      Timestamp = DateTime.UtcNow;
      Id = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Initializes a new instance of the threaded comment class.
    /// </summary>
    public CommentThread()
    {
    }

    Drawing.CommentThread Drawing.CommentThread.cx()
    {
      return Copy();
    }

    /// <summary>
    /// Address of the cell that this comment is attached to.
    /// </summary>
    public CellRange5 Anchor
    {
      get { return Range; }
    }

    /// <summary>The cell the thread is on, as the drawing layer names it.</summary>
    public CellRange5 br
    {
      get { return Range; }
    }


    /// <summary>
    /// Replies to this threaded comment.
    /// </summary>
    public ReplyList Replies
    {
      get
      {
        if (StoredReplies == null)
          StoredReplies = new ReplyList(this);
        return StoredReplies;
      }
      
      set { StoredReplies = value; }
    }

    /// <summary>
    /// Author name of the Threaded comment
    /// </summary>
    public string Author
    {
      get { return AuthorName; }

      set { AuthorName = value; }

    }


    /// <summary>
    /// User ID of the person who wrote the threaded comment.
    /// </summary>
    public string AuthorId
    {
      get { return AuthorName; }
      set { AuthorName = value; }
    }
    
    /// <summary>
    /// If parent of this comment is not null, remove this comment from parent's Replies, and set this parent to null.
    /// </summary>
    public void Detach()
    {
      if (ParentThread != null)
      {
        ParentThread.Replies.Items.Remove(this);
        ParentThread = null;
      }
    }

    public override bool Equals(object obj)
    {
      if (obj is CommentThread other && Text == other.Text)
        return Range.Equals(other.Range)
               && Timestamp == other.Timestamp && Equals(ParentThread, other.ParentThread) && Equals(StoredReplies, other.StoredReplies)
               && AuthorName == other.AuthorName && Id == other.Id
               && Title == other.Title && IsResolved == other.IsResolved
               && Anchor.Equals(other.Anchor);

      return false;
    }

    public bool Equals(CommentThread other)
    {
      return Equals((object) other);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 428275241;
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Text);
        hash = hash * -1521134295 + Range.GetHashCode();
        hash = hash * -1521134295 + Timestamp.GetHashCode();
        hash = hash * -1521134295 + EqualityComparer<CommentThread>.Default.GetHashCode(ParentThread);
        hash = hash * -1521134295 + EqualityComparer<ReplyList>.Default.GetHashCode(StoredReplies);
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AuthorName);
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Title);
        hash = hash * -1521134295 + IsResolved.GetHashCode();
        hash = hash * -1521134295 + Anchor.GetHashCode();
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Author);
        hash = hash * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AuthorId);
        return hash;
      }
    }
      
    private List<IRichTextRun> BuildRuns()
    {
      var runs = new List<IRichTextRun>();
      if (string.IsNullOrEmpty(Text))
        return runs;

      var entries = new List<SortEntry>();
      if (Mentions != null)
      {
        foreach (var mention in Mentions)
        {
          entries.Add(new SortEntry
          {
            Start = mention.Start, Length = mention.Length, Mention = mention, Link = null
          });
        }
      }

      if (Links != null)
      {
        foreach (var link in Links)
        {
          entries.Add(new SortEntry()
          {
            Start = link.Start, Length = link.Length, Mention = null, Link = link
          });
        }
      }

      entries.Sort((left, right) => left.Start.CompareTo(right.Start));
      int position = 0;
      foreach (var entry in entries)
      {
        if (entry.Start > position)
        {
          string text = Text.Substring(position, entry.Start - position);
          runs.Add(new TextRun(text));
        }

        if (entry.Mention != null)
        {
          runs.Add(new MentionRun(entry.Mention.Name));
        }
        else if (entry.Link != null)
        {
          runs.Add(new LinkRun(entry.Link.Text, entry.Link.Url));
        }

        position = entry.Start + entry.Length;
      }

      if (position < Text.Length)
        runs.Add(new TextRun(Text.Substring(position)));

      return runs;
    }

    internal CommentThread Copy()
    {
      var copy = new CommentThread();
      copy.Timestamp = Timestamp;
      copy.Author = Author;
      copy.Range = Range;
      copy.Id = Id;
      copy.Title = Title;
      if (StoredReplies != null)
        copy.Replies = new ReplyList(Replies, copy);
      copy.Text = Text;
      copy.IsResolved = IsResolved;
      copy.Metadata = Metadata;
      if (Mentions != null)
      {
        copy.Mentions = new List<MentionRange>();
        foreach (var mention in Mentions)
        {
          copy.Mentions.Add((MentionRange) mention.Clone());
        }
      }

      if (Links != null)
      {
        copy.Links = new List<LinkRange>();
        foreach (var link in Links)
        {
          copy.Links.Add((LinkRange) link.Clone());
        }
      }

      return copy;     
    }

    private class SortEntry
    {
      private int start;

      private int length;

      private MentionRange mention;

      private LinkRange link;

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

      public MentionRange Mention
      {
        get { return mention; }
        set { mention = value; }
      }

      public LinkRange Link
      {
        get { return link; }
        set { link = value; }
      }

    }

  }
}
