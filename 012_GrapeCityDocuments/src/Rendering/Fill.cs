/*
 * Paints table and shape backgrounds. Shading2 turns a fore color, back color and pattern into a
 * solid fill, a blended color or a hatch brush, and ColumnFill draws a horizontal segment across a
 * range of grid columns. Fill is the base for SolidFill and GradientPaint, which paint a path and
 * share ApplyTint to lighten or darken colors. ClippedFill wraps a Fill with a transform, bounds
 * and optional overlay color and paints it inside a clip path, or hands it to a GeometryRecorder
 * instead.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using Color = System.Drawing.Color;
using GradientStop = GrapeCity.Documents.Drawing.GradientStop;
using WordGradientStop = GrapeCity.Documents.Word.GradientStop;

namespace GrapeCity.Documents.Rendering
{
  class ColumnFill
  {
    internal ColumnFill(BorderEdge fill, int startColumn, int endColumn)
    {
      this.fill = fill;
      this.startColumn = startColumn;
      this.endColumn = endColumn;
    }
    internal ColumnFill(ColumnFill other)
    {
      this.fill = other.fill;
      this.startColumn = other.startColumn;
      this.endColumn = other.endColumn;
    }

    internal BorderEdge fill;

    internal int startColumn;

    internal int endColumn;

    /// <summary>
    /// Draws the fill as a horizontal line at the vertical middle of rect, from the right side of
    /// the start column to the left side of the end column; when the table is reversed the start
    /// and end columns trade places.
    /// </summary>
    internal void Draw(GcGraphics graphics, TableFragment table, LayoutRect rect)
    {
      List<TableGridColumn> columns = table.GridColumns;
      float start;
      float end;
      if (!table.IsReversed)
      {
        start = columns[this.startColumn].Rect.P1X;
        end = columns[this.endColumn].Rect.P0X;
      }
      else
      {
        start = columns[this.endColumn].Rect.P1X;
        end = columns[this.startColumn].Rect.P0X;
      }
      // Midpoint of the rect's top and bottom corners: with P0Y 10 and P2Y 30 the line is drawn at
      // y 20.
      float y = (rect.P0Y + rect.P2Y) * 0.5f;
      fill.DrawHorizontalEnd(graphics, y, start, end);
    }
  }

  class Shading2
  {
    Color foreColor;
    Color backColor;
    PatternTexture pattern;

    internal Shading2()
    {
    }

    internal Color ForeColor
    {
      get
      {
        return this.foreColor;
      }
      set
      {
        this.foreColor = value;
      }
    }

    internal Color BackColor
    {
      get
      {
        return this.backColor;
      }
      set
      {
        this.backColor = value;
      }
    }

    internal PatternTexture Pattern
    {
      get
      {
        return this.pattern;
      }
      set
      {
        this.pattern = value;
      }
    }

    internal Color ResolveColor()
    {
      PatternTexture current = this.Pattern;
      // Background yields Color.Empty and paints nothing; patterns up to Percent50 resolve to the fore color, all
      // later ones to the back color.
      if (current != PatternTexture.Background)
      {
        if (current <= PatternTexture.Percent50)
        {
          return this.ForeColor;
        }
        return this.BackColor;
      }
      else
      {
        return Color.Empty;
      }
    }

    /// <summary>
    /// Cases are tried in order and the first match wins: Background paints nothing, Clear or
    /// identical colors paint the fore color, Solid paints the back color, two transparent colors
    /// paint nothing, patterns above Clear paint a blended color, and any other pattern uses a
    /// hatch brush.
    /// </summary>
    internal void FillPattern(GcGraphics graphics, RectangleF rect)
    {
      if (this.Pattern == PatternTexture.Background)
      {
        return;
      }
      uint foreArgb = (uint)this.ForeColor.ToArgb();
      uint backArgb = (uint)this.BackColor.ToArgb();
      // The mask keeps only the alpha byte, so a color counts as present only when its alpha is
      // nonzero; Color.Empty, whose ToArgb is 0, never paints here.
      bool hasFore = (foreArgb & 4278190080u) != 0u;
      bool hasBack = (backArgb & 4278190080u) != 0u;
      if (this.Pattern == PatternTexture.Clear || foreArgb == backArgb)
      {
        if (hasFore)
        {
          graphics.FillRectangle(rect, this.ForeColor);
        }
        return;
      }
      if (this.Pattern == PatternTexture.Solid)
      {
        if (hasBack)
        {
          graphics.FillRectangle(rect, this.BackColor);
        }
        return;
      }
      // Reached only for patterns other than Background, Clear and Solid; with neither color
      // visible there is nothing to draw.
      if (!hasBack && !hasFore)
      {
        return;
      }
      // Patterns above Clear carry their blend ratio in the enum value in thousandths; a value of 250
      // mixes 25% of the back color over the fore color.
      if (this.Pattern > PatternTexture.Clear)
      {
        uint blended = Shading2.BlendColors(foreArgb, backArgb, (int)this.Pattern * 0.001f);
        graphics.FillRectangle(rect, Color.FromArgb((int)blended));
        return;
      }
      // The shading's fore color becomes the brush background and its back color draws the hatch
      // lines; a pattern matching no case keeps whatever Style the new HatchBrush starts with.
      HatchBrush hatchBrush = new HatchBrush();
      hatchBrush.BackColor = this.ForeColor;
      hatchBrush.ForeColor = this.BackColor;
      switch (this.Pattern)
      {
      case PatternTexture.HorizontalStripe:
        hatchBrush.Style = HatchStyle.DarkHorizontal;
        break;
      case PatternTexture.VerticalStripe:
        hatchBrush.Style = HatchStyle.DarkVertical;
        break;
      case PatternTexture.ReverseDiagonalStripe:
        hatchBrush.Style = HatchStyle.DarkUpwardDiagonal;
        break;
      case PatternTexture.DiagonalStripe:
        hatchBrush.Style = HatchStyle.DarkDownwardDiagonal;
        break;
      case PatternTexture.HorizontalCross:
        hatchBrush.Style = HatchStyle.DarkCross;
        break;
      case PatternTexture.DiagonalCross:
        hatchBrush.Style = HatchStyle.DarkDiagonalCross;
        break;
      case PatternTexture.ThinHorizontalStripe:
        hatchBrush.Style = HatchStyle.Horizontal;
        break;
      case PatternTexture.ThinVerticalStripe:
        hatchBrush.Style = HatchStyle.Vertical;
        break;
      case PatternTexture.ThinReverseDiagonalStripe:
        hatchBrush.Style = HatchStyle.LightUpwardDiagonal;
        break;
      case PatternTexture.ThinDiagonalStripe:
        hatchBrush.Style = HatchStyle.LightDownwardDiagonal;
        break;
      case PatternTexture.ThinHorizontalCross:
        hatchBrush.Style = HatchStyle.Cross;
        break;
      case PatternTexture.ThinDiagonalCross:
        hatchBrush.Style = HatchStyle.DiagonalCross;
        break;
      }
      graphics.FillRectangle(rect, hatchBrush);
    }

    /// <summary>
    /// Mixes target over source by amount, weighting each by a per-alpha value from
    /// AlphaTable.Weights. A very high or very low target weight returns one input unchanged;
    /// otherwise the result alpha byte is the rounded combined weight times 255, and each channel
    /// is the weighted sum of both inputs rescaled by 255 divided by that combined weight, rounded
    /// with +0.5 and packed back as ARGB.
    /// </summary>
    static uint BlendColors(uint source, uint target, float amount)
    {
      float targetWeight = AlphaTable.Weights[(int)(target >> 24)] * amount;
      if (targetWeight > 0.99808f)
      {
        return target;
      }
      if (targetWeight < 0.00192f)
      {
        return source;
      }
      float sourceWeight = AlphaTable.Weights[(int)(source >> 24)] * (1f - targetWeight);
      float alpha = sourceWeight + targetWeight;
      uint result = (uint)(alpha * 255f + 0.5f);
      // A combined weight that rounds to 0 returns 0x00FFFFFF, white with zero alpha, instead of
      // rescaling by a near-zero weight below.
      if (result == 0u)
      {
        return 16777215u;
      }
      alpha = 255f / alpha;
      result = (result << 8 | (uint)((AlphaTable.Weights[(int)(target >> 16 & 255u)] * targetWeight + AlphaTable.Weights[(int)(source >> 16 & 255u)] * sourceWeight) * alpha + 0.5f));
      result = (result << 8 | (uint)((AlphaTable.Weights[(int)(target >> 8 & 255u)] * targetWeight + AlphaTable.Weights[(int)(source >> 8 & 255u)] * sourceWeight) * alpha + 0.5f));
      return result << 8 | (uint)((AlphaTable.Weights[(int)(target & 255u)] * targetWeight + AlphaTable.Weights[(int)(source & 255u)] * sourceWeight) * alpha + 0.5f);
    }

    /// <summary>
    /// With the Clear pattern and an Empty fore color, FillPattern paints nothing for this default:
    /// Clear takes the first branch and Empty has a zero alpha byte.
    /// </summary>
    internal static readonly Shading2 Default = new Shading2() { ForeColor = Color.Empty, BackColor = Color.Black, Pattern = PatternTexture.Clear, };
  }

  /// <summary>
  /// Pairs a Fill with the transform and bounds used to paint it; overlayColor and hasOverlay are
  /// set only when the constructor receives a non-null overlay, otherwise hasOverlay stays false.
  /// </summary>
  class ClippedFill
  {
    readonly Fill fill;
    readonly Color overlayColor;
    readonly Matrix3x2 transform;
    readonly RectangleF bounds;
    readonly bool hasOverlay;

    internal ClippedFill(Fill fill, Matrix3x2 transform, RectangleF bounds, Color? overlayColor)
    {
      this.fill = fill;
      this.transform = transform;
      this.bounds = bounds;
      if (overlayColor.HasValue)
      {
        this.overlayColor = overlayColor.Value;
        this.hasOverlay = true;
      }
    }

    internal Fill Fill
    {
      get
      {
        return this.fill;
      }
    }

    internal Matrix3x2 Transform
    {
      get
      {
        return this.transform;
      }
    }

    internal RectangleF Bounds
    {
      get
      {
        return this.bounds;
      }
    }

    internal Color OverlayColor
    {
      get
      {
        return this.overlayColor;
      }
    }

    internal bool HasOverlay
    {
      get
      {
        return this.hasOverlay;
      }
    }

    /// <summary>
    /// Order matters: an empty overlay paints nothing, a GeometryRecorder only records the fill and
    /// clip path without painting, a non-transparent overlay replaces the fill with an
    /// overlay-colored clip path when the fill has opacity, and any other case paints the fill
    /// itself.
    /// </summary>
    internal void Draw(GcGraphics graphics, IPath clipPath, LayoutElement element)
    {
      if (hasOverlay)
      {
        Color color = overlayColor;
        if (color.IsEmpty)
        {
          return;
        }
      }
      GeometryRecorder recorder = graphics as GeometryRecorder;
      if (recorder != null)
      {
        recorder.RecordPath(this.fill, clipPath);
        return;
      }
      // The != uses System.Drawing.Color equality, which also compares known-color identity, so a
      // transparent color built from ARGB values does not match Color.Transparent and takes the
      // overlay branch.
      if (hasOverlay && overlayColor != Color.Transparent)
      {
        if (this.fill.HasOpacity)
        {
          graphics.FillPath(clipPath, this.overlayColor);
        }
      }
      else
      {
        // The transform is saved before the clip is pushed and restored after the clip scope ends,
        // so the fill's transform does not remain on graphics; the fill paints the full bounds
        // rectangle and the clip path trims it.
        Matrix3x2 savedTransform = graphics.Transform;
        using (graphics.PushClip(clipPath))
        {
          graphics.Transform = this.transform;
          using (IPath path = graphics.CreatePath())
          {
            path.AddRect(this.bounds, FigureEnd.Closed);
            path.Close();
            // ColorTint.b leaves colors untouched in ApplyTint, so the fill is painted with its
            // own colors.
            this.fill.Paint(graphics, path, this.bounds, element, ColorTint.b);
          }
        }
        graphics.Transform = savedTransform;
      }
    }
  }

  abstract partial class Fill
  {
    public abstract FillType FillType { get; }

    public abstract void Paint(GcGraphics graphics, IPath path, RectangleF rectangle, LayoutElement layoutElement, ColorTint tint);

    public abstract bool IsSolid { get; }

    public abstract Color Color { get; }

    public abstract bool HasOpacity { get; }

    /// <summary>
    /// Tints f and e lighten by 0.2 and 0.4, tints d and c darken by 0.2 and 0.4; b and any other
    /// value return the color unchanged.
    /// </summary>
    internal static Color ApplyTint(Color color, ColorTint tint)
    {
      if (tint != ColorTint.b)
      {
        if (tint == ColorTint.f)
        {
          color = Fill.AdjustBrightness(color, 0.2f);
        }
        else if (tint == ColorTint.d)
        {
          color = Fill.AdjustBrightness(color, -0.2f);
        }
        else if (tint == ColorTint.e)
        {
          color = Fill.AdjustBrightness(color, 0.4f);
        }
        else if (tint == ColorTint.c)
        {
          color = Fill.AdjustBrightness(color, -0.4f);
        }
      }
      return color;
    }
    /// <summary>
    /// Moves each RGB channel toward black when amount is negative (scaling by 1 + amount) or
    /// toward white when positive (interpolating toward 1), keeping alpha. Example: red 100 with
    /// amount 0.2 gives (0.8 × 0.392 + 0.2) × 255 + 0.5 = 131.5, stored as 131; with -0.2 it gives
    /// 80.
    /// </summary>
    private static Color AdjustBrightness(Color color, float amount)
    {
      int argb = color.ToArgb();
      float red = (float)(argb >> 16 & 255) / 255f;
      float green = (float)(argb >> 8 & 255) / 255f;
      float blue = (float)(argb & 255) / 255f;
      if (amount < 0f)
      {
        red *= amount + 1f;
        green *= amount + 1f;
        blue *= amount + 1f;
      }
      else
      {
        red = (1f - amount) * red + amount;
        green = (1f - amount) * green + amount;
        blue = (1f - amount) * blue + amount;
      }
      // Clears RGB but keeps the original alpha byte before the new channels are ORed in.
      argb &= -16777216;
      argb |= (int)(red * 255f + 0.5f) << 16;
      argb |= (int)(green * 255f + 0.5f) << 8;
      argb |= (int)(blue * 255f + 0.5f);
      return Color.FromArgb(argb);
    }
  }

  class SolidFill : Fill
  {
    internal SolidFill(SolidColor solidColor)
    {
      this.color = ModelConverter.ToDrawingColor(solidColor);
    }

    readonly Color color;
    public Color BaseColor
    {
      get
      {
        return this.color;
      }
    }

    public override FillType FillType
    {
      get
      {
        return FillType.Solid;
      }
    }

    public override void Paint(GcGraphics graphics, IPath path, RectangleF rectangle, LayoutElement layoutElement, ColorTint tint)
    {
      graphics.FillPath(path, Fill.ApplyTint(this.color, tint));
    }

    public override bool IsSolid
    {
      get
      {
        return true;
      }
    }

    public override Color Color
    {
      get
      {
        return this.color;
      }
    }

    /// <summary>
    /// A fully transparent color reports no opacity, so ClippedFill skips painting its overlay for
    /// such a fill.
    /// </summary>
    public override bool HasOpacity
    {
      get
      {
        return this.color.A != 0;
      }
    }
  }

  /// <summary>
  /// Converts a model gradient into a linear or radial brush built once in the constructor, or, for
  /// other gradient types, a single color from the last stop that is painted as a solid.
  /// </summary>
  class GradientPaint : Fill
  {
    internal GradientPaint(GradientFill gradient, SharedObject sharedObject)
    {
      GradientStopList stops = gradient.Stops;
      // count is the index of the last stop, which supplies the end color; only stops strictly
      // between the first and last become GradientStops, with percent positions scaled to 0..1.
      // With four stops count is 3, stops 1 and 2 go into the list, and position 50 becomes 0.5;
      // with two stops the list stays null.
      int count = stops.Count - 1;
      List<GradientStop> list = null;
      if (count > 1)
      {
        list = new List<GradientStop>(count - 1);
        for (int i = 1; i < count; i++)
        {
          WordGradientStop gradientStop = stops[i];
          list.Add(new GradientStop(ModelConverter.ToDrawingColor(gradientStop.Color), gradientStop.Position * 0.01f));
        }
      }
      if (gradient.Type == GradientType.Linear)
      {
        float x;
        float x2;
        float y;
        float y2;
        // The angle is split into a 45-degree octant and the remainder within it, and each octant
        // places the start and end points on the unit square using Tan of the remainder
        // (0.017453292 converts degrees to radians). Example: Angle 30 gives angle 390, octant 8
        // wraps to case 0, so the gradient runs from (0,0) to (1, tan 30° ≈ 0.577).
        float angle = (float)System.Math.Abs(gradient.Angle + 360f);
        int octant = (int)(angle / 45f);
        float remainder = angle - 45f * (float)octant;
        switch (octant % 8)
        {
        case 0:
          x = 0f;
          x2 = 1f;
          y = 0f;
          y2 = (float)System.Math.Tan((double)(remainder * 0.017453292f));
          break;
        case 1:
          y = 0f;
          y2 = 1f;
          x = 0f;
          x2 = (float)System.Math.Tan((double)((45f - remainder) * 0.017453292f));
          break;
        case 2:
          y = 0f;
          y2 = 1f;
          x = 1f;
          x2 = 1f - (float)System.Math.Tan((double)(remainder * 0.017453292f));
          break;
        case 3:
          x = 1f;
          x2 = 0f;
          y = 0f;
          y2 = (float)System.Math.Tan((double)((45f - remainder) * 0.017453292f));
          break;
        case 4:
          x = 1f;
          x2 = 0f;
          y = 1f;
          y2 = 1f - (float)System.Math.Tan((double)(remainder * 0.017453292f));
          break;
        case 5:
          y = 1f;
          y2 = 0f;
          x = 1f;
          x2 = 1f - (float)System.Math.Tan((double)((45f - remainder) * 0.017453292f));
          break;
        case 6:
          y = 1f;
          y2 = 0f;
          x = 0f;
          x2 = (float)System.Math.Tan((double)(remainder * 0.017453292f));
          break;
        default:
          x = 0f;
          x2 = 1f;
          y = 1f;
          y2 = 1f - (float)System.Math.Tan((double)((45f - remainder) * 0.017453292f));
          break;
        }
        if (sharedObject.HorizontalFlip)
        {
          float swapX = x;
          x = x2;
          x2 = swapX;
        }
        if (sharedObject.VerticalFlip)
        {
          float swapY = y;
          y = y2;
          y2 = swapY;
        }
        this.linearBrush = new LinearGradientBrush(ModelConverter.ToDrawingColor(stops[0].Color), new PointF(x, y), ModelConverter.ToDrawingColor(stops[count].Color), new PointF(x2, y2))
        {
          GradientStops = list,
        };
        return;
      }
      if (gradient.Type == GradientType.Radial)
      {
        EdgeExtent fillRectangle = gradient.FillRectangle;
        float left = fillRectangle.LeftEdge;
        float right = fillRectangle.RightEdge;
        float top = fillRectangle.TopEdge;
        float bottom = fillRectangle.BottomEdge;
        if (sharedObject.HorizontalFlip)
        {
          float temp = left;
          left = right;
          right = temp;
        }
        if (sharedObject.VerticalFlip)
        {
          float temp = top;
          top = bottom;
          bottom = temp;
        }
        // The start circle centre is ((left + 100 - right) × 0.005, (top + 100 - bottom) × 0.005),
        // mapping percent edges to 0..1: left and right both 50 give 0.5, the middle; left 100 and
        // right 0 give 1. Flips swap the edges first, mirroring that centre.
        this.radialBrush = new RadialGradientBrush(ModelConverter.ToDrawingColor(stops[0].Color), ModelConverter.ToDrawingColor(stops[count].Color))
        {
          GradientStops = list,
          CenterOfStartCircle = new PointF?(new PointF((left + 100f - right) * 0.005f, (top + 100f - bottom) * 0.005f)),
          CoverRectangle = true,
        };
        return;
      }
      this.color = ModelConverter.ToDrawingColor(stops[count].Color);
    }

    public override FillType FillType
    {
      get
      {
        return FillType.Gradient;
      }
    }

    /// <summary>
    /// Untinted paints use the stored brush as is. For other tints the brush's start, end and stop
    /// colors are tinted in place, the path is filled, and the saved originals are written back, so
    /// the brush built in the constructor keeps its untinted colors for the next call.
    /// </summary>
    public override void Paint(GcGraphics graphics, IPath path, RectangleF rectangle, LayoutElement layoutElement, ColorTint tint)
    {
      if (this.linearBrush != null)
      {
        if (tint == ColorTint.b)
        {
          graphics.FillPath(path, this.linearBrush, new RectangleF?(rectangle), default(Matrix3x2?));
          return;
        }
        Color startColor = this.linearBrush.StartColor;
        Color endColor = this.linearBrush.EndColor;
        this.linearBrush.StartColor = Fill.ApplyTint(startColor, tint);
        this.linearBrush.EndColor = Fill.ApplyTint(endColor, tint);
        List<Color> list = null;
        IList<GradientStop> gradientStops = this.linearBrush.GradientStops;
        if (gradientStops != null)
        {
          list = new List<Color>();
          for (int i = 0; i < gradientStops.Count; i++)
          {
            Color color = gradientStops[i].Color;
            gradientStops[i].Color = Fill.ApplyTint(color, tint);
            // The untinted color is saved, not the tinted one, so the restore loop below puts the
            // original back at the same index.
            list.Add(color);
          }
        }
        graphics.FillPath(path, this.linearBrush, new RectangleF?(rectangle), default(Matrix3x2?));
        this.linearBrush.StartColor = startColor;
        this.linearBrush.EndColor = endColor;
        if (list != null)
        {
          for (int j = 0; j < list.Count; j++)
          {
            gradientStops[j].Color = list[j];
          }
          return;
        }
      }
      else if (this.radialBrush != null)
      {
        if (tint == ColorTint.b)
        {
          graphics.FillPath(path, this.radialBrush, new RectangleF?(rectangle), default(Matrix3x2?));
          return;
        }
        Color startColor2 = this.radialBrush.StartColor;
        Color endColor2 = this.radialBrush.EndColor;
        this.radialBrush.StartColor = Fill.ApplyTint(startColor2, tint);
        this.radialBrush.EndColor = Fill.ApplyTint(endColor2, tint);
        List<Color> list2 = null;
        IList<GradientStop> gradientStops2 = this.radialBrush.GradientStops;
        if (gradientStops2 != null)
        {
          list2 = new List<Color>();
          for (int k = 0; k < gradientStops2.Count; k++)
          {
            Color color2 = gradientStops2[k].Color;
            gradientStops2[k].Color = Fill.ApplyTint(color2, tint);
            list2.Add(color2);
          }
        }
        graphics.FillPath(path, this.radialBrush, new RectangleF?(rectangle), default(Matrix3x2?));
        this.radialBrush.StartColor = startColor2;
        this.radialBrush.EndColor = endColor2;
        if (list2 != null)
        {
          for (int l = 0; l < list2.Count; l++)
          {
            gradientStops2[l].Color = list2[l];
          }
          return;
        }
      }
      else
      {
        graphics.FillPath(path, Fill.ApplyTint(this.color, tint));
      }
    }

    /// <summary>
    /// True only for the fallback case with no brush, where Paint fills with the last stop's color.
    /// </summary>
    public override bool IsSolid
    {
      get
      {
        return this.linearBrush == null && this.radialBrush == null;
      }
    }

    public override Color Color
    {
      get
      {
        return this.color;
      }
    }

    /// <summary>
    /// Always true for gradients, unlike SolidFill, which checks its color's alpha.
    /// </summary>
    public override bool HasOpacity
    {
      get
      {
        return true;
      }
    }

    readonly Color color;
    readonly LinearGradientBrush linearBrush;
    readonly RadialGradientBrush radialBrush;
  }
}
