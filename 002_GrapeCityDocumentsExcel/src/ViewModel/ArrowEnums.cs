namespace GrapeCity.Documents.Excel.ViewModel
{
  /// <summary>
  /// The length of a line-end arrow, with the names of the drawing markup (small, medium, large).
  /// </summary>
  internal enum ArrowSize
  {
    sm,
    med,
    lg,
  }

  /// <summary>
  /// The width of a line-end arrow, with the names of the drawing markup (small, medium, large).
  /// </summary>
  internal enum ArrowWidth
  {
    sm,
    med,
    lg,
  }
}
