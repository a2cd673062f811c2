/*
 * Draws a horizontal table grid line with its BorderLine, running between two grid columns at the
 * vertical middle of a given rectangle.
 */
#nullable disable
namespace GrapeCity.Documents.Fields;

internal class GridLine
{
  internal BorderLine renderer;
  internal int startColumn;
  internal int endColumn;

  internal GridLine(BorderLine border, int startColumn, int endColumn)
  {
    this.renderer = border;
    this.startColumn = startColumn;
    this.endColumn = endColumn;
  }

  internal GridLine(GridLine other)
  {
    this.renderer = other.renderer;
    this.startColumn = other.startColumn;
    this.endColumn = other.endColumn;
  }

  internal void DrawLine(
    GrapeCity.Documents.Drawing.GcGraphics graphics,
    GrapeCity.Documents.Word.Layout.TableFragment fragment,
    GrapeCity.Documents.Layout.LayoutRect rect)
  {
    System.Collections.Generic.List<GrapeCity.Documents.Word.Layout.TableGridColumn> columns = fragment.GridColumns;
    float startX;
    float endX;
    // When fragment.f is set the two column indices trade roles, so x runs from endColumn's P1X to
    // startColumn's P0X instead.
    if (fragment.f)
    {
      startX = columns[this.endColumn].Rect.P1X;
      endX = columns[this.startColumn].Rect.P0X;
    }
    else
    {
      startX = columns[this.startColumn].Rect.P1X;
      endX = columns[this.endColumn].Rect.P0X;
    }
    // The line sits halfway between rect's P0Y and P2Y, so it stays centered in that band whatever
    // its height.
    float y = (rect.P0Y + rect.P2Y) * 0.5f;
    this.renderer.DrawHorizontal(graphics, y, startX, endX);
  }
}
