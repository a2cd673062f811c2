using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// List of replies to a threaded comment.
  /// </summary>
  internal class ReplyList: IThreadedCommentSheet, IEnumerable<CommentThread>
  {
    /// <summary>
    /// The "Parent Comment"
    /// </summary>
    private readonly CommentThread parentComment;

    /// <summary>
    /// Initializes a new instance of the ThreadedCommentReplies class.
    /// </summary>
    public ReplyList(CommentThread parent)
    {
      items = new List<CommentThread>();
      parentComment = parent;
    }

    public ReplyList(ReplyList target, CommentThread parent)
    {
      parentComment = parent;
      items = new List<CommentThread>();
      foreach (var reply in target)
      {
        var copy = reply.Copy();
        copy.ParentThread = parentComment;
        items.Add(copy);
      }
    }

    private readonly List<CommentThread> items;
        
    public int Count => items.Count;

    /// <summary>
    /// Gets the reply at the specified index.
    /// </summary>
    public CommentThread GetAt(int index)
    {
      return items[index];
    }

    /// <summary>
    /// Adds a threaded comment to the collection.
    /// </summary>
    public void Add(CommentThread commentThreadedData)
    {
      items.Add(commentThreadedData);
      commentThreadedData.ParentThread = parentComment;
    }

    /// <summary>
    /// Gets the 0-based index of specified item.
    /// </summary>
    /// <param name="item">Item</param>
    public int IndexOf(CommentThread item)
    {
      return items.IndexOf(item);
    }

    /// <summary>
    /// Retrieves the enumerator for this collection.
    /// </summary>
    public IEnumerator<CommentThread> GetEnumerator()
    {
      return items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public void ForEach(Action<CommentThread> action)
    {
      foreach (var comment in items)
      {
        action(comment);
      }
    }

    public List<CommentThread> Items => items;
    List<CommentThread> IThreadedCommentSheet.bn => items;

    public bool IsEmpty => (items.Count == 0);
  }
}
