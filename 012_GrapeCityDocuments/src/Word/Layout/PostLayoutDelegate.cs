namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>
  /// A callback run once the document is laid out, before the pages are frozen, so it can still
  /// change them (for example, add debug rects).
  /// </summary>
  /// <param name="layout">The layout whose pages were just built.</param>
  public delegate void PostLayoutDelegate(BrabeVelLayout layout);
}
