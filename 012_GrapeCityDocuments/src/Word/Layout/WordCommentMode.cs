namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>
  /// How comments of the document are rendered by <see cref="BrabeVelLayout"/>.
  /// </summary>
  public enum WordCommentMode
  {
    /// <summary>Comments are not rendered; the pages show the document's content only.</summary>
    None,
    /// <summary>
    /// Comments are rendered in full: the commented text is highlighted and the comments are
    /// drawn in a pane beside the page, joined to their text.
    /// </summary>
    Full,
  }
}
