/*
 * A path segment holding one movement direction, such as Root, Top or Left, for reference path
 * walks.
 */
namespace GrapeCity.Documents.Excel.Template
{
  using GrapeCity.Documents.Excel;
  using GrapeCity.Documents.Excel.Template;
  internal class DirectionStep : PathSegment2
  {
    public PathDirection Direction;
    public DirectionStep(PathDirection direction) : base()
    {
      this.Direction = direction;
    }
  }
}
