/*
 * Base for the fill kinds a Word fill format can produce: Create picks the concrete style from the
 * format's type, and the shared AdjustColor helper lets each style lighten or darken its colors by
 * a tint level when painting.
 */
#nullable disable
using GrapeCity.Documents.Drawing;
using System.Drawing;

namespace GrapeCity.Documents.Fields;

internal abstract class FillStyle
{
  public abstract GrapeCity.Documents.Word.FillType Type { get; }

  public abstract void Paint(
    GcGraphics graphics,
    IPath path,
    RectangleF bounds,
    GrapeCity.Documents.Word.Layout.LayoutElement element,
    TintLevel tint);

  public abstract bool IsOpaque { get; }

  public abstract Color Color { get; }

  public abstract bool HasVisibleColor { get; }

  internal static FillStyle Create(
    GrapeCity.Documents.Word.FillFormat format,
    GrapeCity.Documents.Word.Layout.SharedObject shared,
    ShapeLayoutInfo layout)
  {
    // No style is built when cr_ is false, cp_ is true or co_ is On; callers must handle the null
    // result, which also comes back for any fill type not matched below.
    if (!format.cr_ || format.cp_ || format.co_ == ToggleKind.On)
      return (FillStyle) null;
    FillStyle style = (FillStyle) null;
    switch (format.Type)
    {
      case GrapeCity.Documents.Word.FillType.Solid:
        style = (FillStyle) new SolidFillStyle(format.SolidFill);
        break;
      case GrapeCity.Documents.Word.FillType.Gradient:
        style = (FillStyle) new GradientFillStyle(format.GradientFill, shared);
        break;
      case GrapeCity.Documents.Word.FillType.Image:
        style = (FillStyle) new ImageFillPainter(format.ImageFill, shared, layout);
        break;
      case GrapeCity.Documents.Word.FillType.Pattern:
        style = (FillStyle) new PatternFillPainter(format.PatternFill);
        break;
    }
    return style;
  }

  /// <summary>
  /// Level b and any level not listed leave the color as is; f and e lighten by 0.2 and 0.4, while
  /// d and c darken by 0.2 and 0.4.
  /// </summary>
  internal static Color AdjustColor(Color color, TintLevel tint)
  {
    if (tint != TintLevel.b)
    {
      if (tint == TintLevel.f)
        color = FillStyle.ApplyTint(color, 0.2f);
      else if (tint == TintLevel.d)
        color = FillStyle.ApplyTint(color, -0.2f);
      else if (tint == TintLevel.e)
        color = FillStyle.ApplyTint(color, 0.4f);
      else if (tint == TintLevel.c)
        color = FillStyle.ApplyTint(color, -0.4f);
    }
    return color;
  }

  private static Color ApplyTint(Color color, float amount)
  {
    int argb = color.ToArgb();
    float red = (argb >> 16 & (int) byte.MaxValue) / 255f;
    float green = (argb >> 8 & (int) byte.MaxValue) / 255f;
    float blue = (argb & (int) byte.MaxValue) / 255f;
    // Negative amounts scale each channel toward black and positive ones mix it toward white; e.g.
    // amount 0.2 turns red 100 into 0.8·100+51 = 131, and -0.4 turns 200 into 0.6·200 = 120.
    if (amount < 0.0f)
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
    // The original alpha byte is kept by the mask, and each channel is rounded by adding 0.5
    // before truncation.
    return Color.FromArgb(argb & -16777216 /*0xFF000000*/ | (int) (red * 255f + 0.5f) << 16 /*0x10*/ | (int) (green * 255f + 0.5f) << 8 | (int) (blue * 255f + 0.5f));
  }
}
