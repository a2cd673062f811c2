namespace GrapeCity.Documents.Word.Layout.Localization
{
  /// <summary>
  /// The messages and labels of the Word layout.
  /// </summary>
  internal static class Strings
  {
    /// <summary>The message when <see cref="WordLayoutSettings.FontDirectory"/> names a folder that does not exist.</summary>
    internal static string FontDirectoryNotFound => "The font directory given in the layout settings does not exist.";

    /// <summary>The label of a comment beside the page; {0} is the author's initials and the comment's number.</summary>
    internal static string ResolvedCommentFormat => "[{0}]";

    /// <summary>The message when a table with columns has a row without cells.</summary>
    internal static string TableRowWithoutCells => "A table row has no cells, so the table cannot be laid out.";
  }
}
