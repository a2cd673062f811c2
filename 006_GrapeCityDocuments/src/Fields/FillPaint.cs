/*
 * Pairs a FillStyle with the transform, bounds and optional override color it was laid out with,
 * and paints it into a path later. A FillCanvas target receives the style and path directly. Other
 * graphics either get a flat fill of the override color, or have the style painted over the bounds
 * rectangle clipped to the path.
 */
#nullable disable
using GrapeCity.Documents.Drawing;
using System.Drawing;

namespace GrapeCity.Documents.Fields;

internal class FillPaint
{
  private readonly FillStyle fill;
  private readonly System.Numerics.Matrix3x2 transform;
  private readonly RectangleF bounds;
  private readonly Color color;
  private readonly bool hasColor;

  internal FillPaint(
    FillStyle fill,
    System.Numerics.Matrix3x2 transform,
    RectangleF bounds,
    Color? color)
  {
    this.fill = fill;
    this.transform = transform;
    this.bounds = bounds;
    // hasColor records whether a color was passed at all, so a null argument is told apart from
    // every actual color value.
    if (color.HasValue)
    {
      this.color = color.Value;
      this.hasColor = true;
    }
  }

  internal FillStyle Fill => this.fill;

  internal System.Numerics.Matrix3x2 Transform => this.transform;

  internal RectangleF Bounds => this.bounds;

  internal Color Color => this.color;

  internal bool HasColor => this.hasColor;

  internal void Paint(GcGraphics graphics, IPath path, GrapeCity.Documents.Word.Layout.LayoutElement element)
  {
    // An explicitly passed empty color suppresses painting entirely, before any target is checked.
    if (this.hasColor && this.color.IsEmpty)
      return;
    if (graphics is FillCanvas canvas)
    {
      canvas.c(this.fill, path);
    }
    else
    {
      if (this.hasColor && this.color != Color.Transparent)
      {
        // With an override color, the fill style's own painting is skipped; it only decides
        // whether anything is drawn at all.
        if (!this.fill.HasVisibleColor)
          return;
        graphics.FillPath(path, this.color);
        return;
      }
      // The transform is saved before the clip is pushed and restored after the clip scope ends,
      // so the caller's graphics come back unchanged; the style paints the whole bounds rectangle
      // and the clip trims it to the path.
      System.Numerics.Matrix3x2 oldTransform = graphics.Transform;
      using (graphics.PushClip(path))
      {
        graphics.Transform = this.transform;
        using (IPath rectPath = graphics.CreatePath())
        {
          rectPath.AddRect(this.bounds, FigureEnd.Closed);
          rectPath.Close();
          this.fill.Paint(graphics, rectPath, this.bounds, element, TintLevel.b);
        }
      }
      graphics.Transform = oldTransform;
    }
  }
}
