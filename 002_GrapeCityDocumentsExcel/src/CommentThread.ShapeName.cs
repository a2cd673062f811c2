namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// A threaded comment's shape name, as the sheet's shape list hands it to the thread's shape
  /// (ShapeCollection's ShapeEntry.Name; Drawing.CommentThread.ShapeName).
  /// </summary>
  internal partial class CommentThread
  {
    public string ShapeName { get; set; }
  }
}
