namespace GrapeCity.Documents.Excel.Template
{
  /// <summary>
  /// One step of a path between template nodes: the direction steps (DirectionStep) come first,
  /// then the steps down through nodes (NodeStep).
  /// </summary>
  internal abstract class PathSegment2
  {
  }

  /// <summary>
  /// The relation a DirectionStep follows: to the sheet-level root, to the top (column) parent or
  /// to the left (row) parent.
  /// </summary>
  internal enum PathDirection
  {
    Root,
    Top,
    Left,
  }

  /// <summary>
  /// What part of a DateTimeKey counts in comparisons: date and time, the date alone or the time
  /// alone.
  /// </summary>
  internal enum DateValueKind
  {
    DateTime,
    DateOnly,
    TimeOnly,
  }
}
