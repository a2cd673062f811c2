using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// What is open at a run: the hyperlink, the bookmarks and the comments. Runs carry it in
  /// their text format, so the glyphs laid out from them add their bounds to each. The lists
  /// are copies taken when the state is built, as the open lists change later.
  /// </summary>
  internal class LayoutState
  {
    private readonly HyperlinkInfo hyperlink;
    private readonly List<ShapeBoundsList> targets;
    /// <summary>The open comments; the text they cover is highlighted. Null when there are none.</summary>
    internal readonly List<CommentLayout> comments;

    internal LayoutState(HyperlinkInfo hyperlink, List<ShapeBoundsList> bookmarks, List<CommentLayout> comments)
    {
      this.hyperlink = hyperlink;
      if (bookmarks != null && bookmarks.Count > 0)
        this.targets = new List<ShapeBoundsList>(bookmarks);
      if (comments != null && comments.Count > 0)
        this.comments = new List<CommentLayout>(comments);
    }

    internal HyperlinkInfo Hyperlink => this.hyperlink;

    internal List<ShapeBoundsList> Targets => this.targets;

    internal List<CommentLayout> Comments => this.comments;
  }
}
