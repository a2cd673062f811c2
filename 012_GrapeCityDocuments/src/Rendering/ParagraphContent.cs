using System.Collections.Generic;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
  internal partial class ParagraphBox
  {
    /// <summary>
    /// Turns the children of a paragraph (or of a hyperlink, field or inline content control in
    /// it) into layout elements, in order: runs become <see cref="RunLayout"/>s, hyperlinks and
    /// fields are opened around their children, and bookmark and comment marks open and close
    /// their ranges on the context, so the runs between them carry them in their state. The text
    /// a run leaves pending is handed to the next run.
    /// </summary>
    internal void AddChildren(IEnumerable<ContentObject> children, List<ParagraphElement> nodeLayouts, DocumentLayoutContext context, ParagraphBox box)
    {
      if (children == null)
        return;
      foreach (ContentObject item in children)
      {
        switch (item)
        {
          case Run run:
            {
              string pending = null;
              if (nodeLayouts.Count > 0 && nodeLayouts[nodeLayouts.Count - 1] is RunLayout previous)
                pending = previous.PendingText;
              nodeLayouts.Add(new RunLayout(run, box, context, pending));
              break;
            }
          case GrapeCity.Documents.Word.Hyperlink hyperlink:
            this.AddHyperlink(hyperlink, nodeLayouts, context, box);
            break;
          case SimpleField field:
            this.AddField(field, nodeLayouts, context, box);
            break;
          case BookmarkStart start:
            if (start.Owner is Bookmark opened)
              context.AddBookmark(opened.Name);
            break;
          case BookmarkEnd end:
            if (end.Owner is Bookmark closed)
              context.RemoveBookmark(closed.Name);
            break;
          case CommentStart commentStart:
            // Comments take part in the layout only when they are rendered.
            if (context.CommentMode == WordCommentMode.Full && commentStart.Owner is Comment startComment)
              context.AddComment(startComment);
            break;
          case CommentEnd commentEnd:
            if (context.CommentMode == WordCommentMode.Full && commentEnd.Owner is Comment endComment)
              context.RemoveComment(endComment);
            break;
          case ContentControl contentControl:
            // An inline content control is transparent: its runs belong to the paragraph.
            if (contentControl.Level == ContentControlLevel.Inline)
              this.AddChildren(contentControl.Children, nodeLayouts, context, box);
            break;
        }
      }
    }
  }
}
