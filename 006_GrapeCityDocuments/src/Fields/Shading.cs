/*
 * Describes a shading as a start color, an end color and a pattern code, and paints it into a
 * rectangle. GetColor reduces it to one representative color. Fill chooses between a flat fill of
 * either color, a blended color for positive pattern values and a hatch brush, with Blend
 * performing the weighted mix.
 */
#nullable disable
using System.Drawing;

namespace GrapeCity.Documents.Fields;

internal class Shading
{
  /// <summary>
  /// Default has an empty start color and pattern a, so Fill draws nothing for it: the start
  /// color's alpha byte is zero.
  /// </summary>
  internal static readonly Shading Default = new()
  {
    StartColor = Color.Empty,
    EndColor = Color.Black,
    Pattern = ShadingType.a
  };
  private Color startColor;
  private Color endColor;
  private ShadingType pattern;

  internal Shading()
  {
  }

  internal Color StartColor
  {
    get => this.startColor;
    set => this.startColor = value;
  }

  internal Color EndColor
  {
    get => this.endColor;
    set => this.endColor = value;
  }

  internal ShadingType Pattern
  {
    get => this.pattern;
    set => this.pattern = value;
  }

  internal Color GetColor()
  {
    ShadingType pattern = this.Pattern;
    // Pattern bb yields Color.Empty; other pattern values up to 500 report StartColor and larger
    // ones EndColor, e.g. 250 gives StartColor and 750 gives EndColor.
    return pattern != ShadingType.bb ? ((int) pattern <= 500 ? this.StartColor : this.EndColor) : Color.Empty;
  }

  internal void Fill(GrapeCity.Documents.Drawing.GcGraphics graphics, RectangleF rect)
  {
    if (this.Pattern == ShadingType.bb)
      return;
    uint startArgb = (uint) this.StartColor.ToArgb();
    uint endArgb = (uint) this.EndColor.ToArgb();
    // Visibility is judged only by the alpha byte of each color.
    bool startVisible = (startArgb & 0xFF000000U) != 0U;
    bool endVisible = (endArgb & 0xFF000000U) != 0U;
    // Identical colors make the pattern irrelevant, so they take the flat start-color path.
    if (this.Pattern == ShadingType.a || startArgb == endArgb)
    {
      if (!startVisible)
        return;
      graphics.FillRectangle(rect, this.StartColor);
    }
    else if (this.Pattern == ShadingType.b)
    {
      if (!endVisible)
        return;
      graphics.FillRectangle(rect, this.EndColor);
    }
    else
    {
      if (!endVisible && !startVisible)
        return;
      // Positive pattern values are read as blend amounts in thousandths, so 250 blends from
      // StartColor toward EndColor with amount 0.25.
      if ((int) this.Pattern > 0)
      {
        uint blended = Shading.Blend(startArgb, endArgb, (int) this.Pattern * 0.001f);
        graphics.FillRectangle(rect, Color.FromArgb((int) blended));
      }
      else
      {
        // Non-positive patterns map to hatch styles; a pattern missing from the switch draws with
        // the brush's default style.
        GrapeCity.Documents.Drawing.HatchBrush brush = new GrapeCity.Documents.Drawing.HatchBrush()
        {
          BackColor = this.StartColor,
          ForeColor = this.EndColor
        };
        switch (this.Pattern)
        {
          case ShadingType.ap:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 27;
            break;
          case ShadingType.aq:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 63;
            break;
          case ShadingType.ar:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 26;
            break;
          case ShadingType.@as:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 3;
            break;
          case ShadingType.at:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 53;
            break;
          case ShadingType.au:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 62;
            break;
          case ShadingType.av:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 37;
            break;
          case ShadingType.aw:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 40;
            break;
          case ShadingType.ax:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 35;
            break;
          case ShadingType.ay:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 32;
            break;
          case ShadingType.az:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 36;
            break;
          case ShadingType.ba:
            brush.Style = (GrapeCity.Documents.Drawing.HatchStyle) 33;
            break;
        }
        graphics.FillRectangle(rect, (GrapeCity.Documents.Drawing.Brush) brush);
      }
    }
  }

  private static uint Blend(uint from, uint to, float amount)
  {
    // The to color's weight is its alpha lookup entry times amount; near 1 the result is just to
    // and near 0 just from, with no mixing.
    float toWeight = AlphaLookup.x[(int) (to >> 24)] * amount;
    if (toWeight > 0.99808f)
      return to;
    if (toWeight < 0.00192f)
      return from;
    // from gets only the weight that to leaves over, and the rounded total weight becomes the
    // result's alpha byte.
    float fromWeight = AlphaLookup.x[(int) (from >> 24)] * (1f - toWeight);
    float total = fromWeight + toWeight;
    uint result = (uint) (total * 255f + 0.5f);
    // A total that rounds to zero returns a fixed value with a zero alpha byte, so the division
    // below never runs with a zero total.
    if (result == 0U)
      return 16777215;
    // Each channel is the weighted sum of both colors' lookup entries divided by the total through
    // scale, then shifted in after alpha as red, green and blue.
    float scale = 255f / total;
    result = result << 8 | (uint) ((AlphaLookup.x[(int) (to >> 16 & 255U)] * toWeight + AlphaLookup.x[(int) (from >> 16 & 255U)] * fromWeight) * scale + 0.5f);
    result = result << 8 | (uint) ((AlphaLookup.x[(int) (to >> 8 & 255U)] * toWeight + AlphaLookup.x[(int) (from >> 8 & 255U)] * fromWeight) * scale + 0.5f);
    result = result << 8 | (uint) ((AlphaLookup.x[(int) (to & 255U)] * toWeight + AlphaLookup.x[(int) (from & 255U)] * fromWeight) * scale + 0.5f);
    return result;
  }
}
