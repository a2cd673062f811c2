/*
 * Turns a Word gradient fill into a reusable brush, applying the shape's horizontal and vertical
 * flips. A linear fill yields a brush built from the fill angle, a circle fill yields a radial
 * brush from the fill rectangle, and any other type yields the last stop's color. Paint fills a
 * path with whichever was built. For a non-default tint it temporarily rewrites the brush colors,
 * fills, and then writes the originals back.
 */
#nullable disable
using GrapeCity.Documents.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Fields;

internal class GradientFillStyle : FillStyle
{
  private readonly LinearGradientBrush linearBrush;
  private readonly RadialGradientBrush radialBrush;
  private readonly Color color;

  public override GrapeCity.Documents.Word.FillType Type => GrapeCity.Documents.Word.FillType.Gradient;

  public override void Paint(
    GcGraphics graphics,
    IPath path,
    RectangleF bounds,
    GrapeCity.Documents.Word.Layout.LayoutElement element,
    TintLevel tint)
  {
    if (this.linearBrush != null)
    {
      // Tint b means no adjustment, so the brush is used exactly as built.
      if (tint == TintLevel.b)
      {
        graphics.FillPath(path, (GrapeCity.Documents.Drawing.Brush) this.linearBrush, new RectangleF?(bounds));
      }
      else
      {
        Color startColor = this.linearBrush.StartColor;
        Color endColor = this.linearBrush.EndColor;
        this.linearBrush.StartColor = FillStyle.AdjustColor(startColor, tint);
        this.linearBrush.EndColor = FillStyle.AdjustColor(endColor, tint);
        // Original stop colors are saved in order so they can be written back after the fill; a
        // null stop list, as with two-stop gradients, skips this.
        List<Color> savedColors = (List<Color>) null;
        IList<GradientStop> stops = this.linearBrush.GradientStops;
        if (stops != null)
        {
          savedColors = new List<Color>();
          for (int index = 0; index < stops.Count; ++index)
          {
            Color stopColor = stops[index].Color;
            stops[index].Color = FillStyle.AdjustColor(stopColor, tint);
            savedColors.Add(stopColor);
          }
        }
        graphics.FillPath(path, (GrapeCity.Documents.Drawing.Brush) this.linearBrush, new RectangleF?(bounds));
        // Restoring matters because the brush is a field reused on every Paint; without it the
        // tint would compound on each later call.
        this.linearBrush.StartColor = startColor;
        this.linearBrush.EndColor = endColor;
        if (savedColors == null)
          return;
        for (int index = 0; index < savedColors.Count; ++index)
          stops[index].Color = savedColors[index];
      }
    }
    else if (this.radialBrush != null)
    {
      // Same save, adjust, fill and restore sequence as the linear branch, applied to the radial
      // brush.
      if (tint == TintLevel.b)
      {
        graphics.FillPath(path, (GrapeCity.Documents.Drawing.Brush) this.radialBrush, new RectangleF?(bounds));
      }
      else
      {
        Color startColor = this.radialBrush.StartColor;
        Color endColor = this.radialBrush.EndColor;
        this.radialBrush.StartColor = FillStyle.AdjustColor(startColor, tint);
        this.radialBrush.EndColor = FillStyle.AdjustColor(endColor, tint);
        List<Color> savedColors = (List<Color>) null;
        IList<GradientStop> stops = this.radialBrush.GradientStops;
        if (stops != null)
        {
          savedColors = new List<Color>();
          for (int index = 0; index < stops.Count; ++index)
          {
            Color stopColor = stops[index].Color;
            stops[index].Color = FillStyle.AdjustColor(stopColor, tint);
            savedColors.Add(stopColor);
          }
        }
        graphics.FillPath(path, (GrapeCity.Documents.Drawing.Brush) this.radialBrush, new RectangleF?(bounds));
        this.radialBrush.StartColor = startColor;
        this.radialBrush.EndColor = endColor;
        // Start and end colors are already restored here, so the early return only skips the stop
        // loop.
        if (savedColors == null)
          return;
        for (int index = 0; index < savedColors.Count; ++index)
          stops[index].Color = savedColors[index];
      }
    }
    else
      graphics.FillPath(path, FillStyle.AdjustColor(this.color, tint));
  }

  /// <summary>
  /// Only the solid-color fallback counts as opaque; either gradient brush makes this false
  /// regardless of its colors.
  /// </summary>
  public override bool IsOpaque => this.linearBrush == null && this.radialBrush == null;

  public override Color Color => this.color;

  public override bool HasVisibleColor => true;

  internal GradientFillStyle(
    GrapeCity.Documents.Word.GradientFill fill,
    GrapeCity.Documents.Word.Layout.SharedObject shared)
  {
    GrapeCity.Documents.Word.GradientStopList stops = fill.Stops;
    int lastIndex = stops.Count - 1;
    List<GradientStop> gradientStopList = (List<GradientStop>) null;
    // Only interior stops become brush stops, because the first and last stops serve as the
    // brush's start and end colors; with two stops lastIndex is 1 and the list stays null.
    // Positions are scaled by 0.01, so 50 becomes 0.5.
    if (lastIndex > 1)
    {
      gradientStopList = new List<GradientStop>(lastIndex - 1);
      for (int index = 1; index < lastIndex; ++index)
      {
        GrapeCity.Documents.Word.GradientStop stop = stops[index];
        gradientStopList.Add(new GradientStop(EffectColors.g(stop.Color), stop.Position * 0.01f));
      }
    }
    if (fill.Type == GrapeCity.Documents.Word.GradientType.Linear)
    {
      // Adding 360 lifts negative angles into a positive range before splitting into 45-degree
      // octants. Angle 30 gives 390, octant 8 (case 0) and remainder 30, so the line runs from
      // (0,0) to (1, tan 30° ≈ 0.577). Angle -30 gives 330, octant 7 and remainder 15, reaching
      // the default case: (0,1) to (1, 1 - tan 30° ≈ 0.423).
      float angle = Math.Abs(fill.Angle + 360f);
      int octant = (int) (angle / 45f);
      float remainder = angle - 45f * octant;
      float startX;
      float startY;
      float endX;
      float endY;
      // Each case pins the coordinates on one axis at 0 or 1 and takes the other end from the
      // tangent of the remainder or of its complement to 45; since that tangent is between 0 and
      // 1, every coordinate stays within 0..1.
      switch (octant % 8)
      {
        case 0:
          startX = 0.0f;
          endX = 1f;
          startY = 0.0f;
          endY = (float) Math.Tan((double) (remainder * 0.017453292f));
          break;
        case 1:
          startY = 0.0f;
          endY = 1f;
          startX = 0.0f;
          endX = (float) Math.Tan((double) ((45f - remainder) * 0.017453292f));
          break;
        case 2:
          startY = 0.0f;
          endY = 1f;
          startX = 1f;
          endX = 1f - (float) Math.Tan((double) (remainder * 0.017453292f));
          break;
        case 3:
          startX = 1f;
          endX = 0.0f;
          startY = 0.0f;
          endY = (float) Math.Tan((double) ((45f - remainder) * 0.017453292f));
          break;
        case 4:
          startX = 1f;
          endX = 0.0f;
          startY = 1f;
          endY = 1f - (float) Math.Tan((double) (remainder * 0.017453292f));
          break;
        case 5:
          startY = 1f;
          endY = 0.0f;
          startX = 1f;
          endX = 1f - (float) Math.Tan((double) ((45f - remainder) * 0.017453292f));
          break;
        case 6:
          startY = 1f;
          endY = 0.0f;
          startX = 0.0f;
          endX = (float) Math.Tan((double) (remainder * 0.017453292f));
          break;
        default:
          startX = 0.0f;
          endX = 1f;
          startY = 1f;
          endY = 1f - (float) Math.Tan((double) ((45f - remainder) * 0.017453292f));
          break;
      }
      // A flip swaps start and end on that axis only, reversing the gradient's direction along it.
      if (shared.HorizontalFlip)
      {
        float swap = startX;
        startX = endX;
        endX = swap;
      }
      if (shared.VerticalFlip)
      {
        float swap = startY;
        startY = endY;
        endY = swap;
      }
      this.linearBrush = new LinearGradientBrush(EffectColors.g(stops[0].Color), new PointF(startX, startY), EffectColors.g(stops[lastIndex].Color), new PointF(endX, endY))
      {
        GradientStops = ((IList<GradientStop>) gradientStopList)
      };
    }
    else if (fill.Type == GrapeCity.Documents.Word.GradientType.Circle)
    {
      GrapeCity.Documents.Word.EdgeExtent fillRect = fill.FillRectangle;
      float leftEdge = fillRect.LeftEdge;
      float rightEdge = fillRect.RightEdge;
      float topEdge = fillRect.TopEdge;
      float bottomEdge = fillRect.BottomEdge;
      if (shared.HorizontalFlip)
      {
        float swap = leftEdge;
        leftEdge = rightEdge;
        rightEdge = swap;
      }
      if (shared.VerticalFlip)
      {
        float swap = topEdge;
        topEdge = bottomEdge;
        bottomEdge = swap;
      }
      // The start-circle center comes from the fill rectangle edges after any flip swap: all edges
      // 0 give (0.5, 0.5), while left 100 with right 0 moves x to 1.0.
      this.radialBrush = new RadialGradientBrush(EffectColors.g(stops[0].Color), EffectColors.g(stops[lastIndex].Color))
      {
        GradientStops = ((IList<GradientStop>) gradientStopList),
        CenterOfStartCircle = new PointF?(new PointF((leftEdge + 100f - rightEdge) * 0.005f, (topEdge + 100f - bottomEdge) * 0.005f)),
        CoverRectangle = true
      };
    }
    else
      this.color = EffectColors.g(stops[lastIndex].Color);
  }
}
