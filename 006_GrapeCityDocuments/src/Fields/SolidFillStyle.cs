/*
 * A fill of one fixed color, resolved once in the constructor, that paints any path with that
 * color after tint adjustment and ignores bounds and element.
 */
#nullable disable
using GrapeCity.Documents.Drawing;
using System.Drawing;

namespace GrapeCity.Documents.Fields;

internal class SolidFillStyle : FillStyle
{
  private readonly Color color;

  public override GrapeCity.Documents.Word.FillType Type => GrapeCity.Documents.Word.FillType.Solid;

  public override void Paint(
    GcGraphics graphics,
    IPath path,
    RectangleF bounds,
    GrapeCity.Documents.Word.Layout.LayoutElement element,
    TintLevel tint)
  {
    graphics.FillPath(path, FillStyle.AdjustColor(this.color, tint));
  }

  /// <summary>
  /// Reports opaque even when the color's alpha is zero; only HasVisibleColor checks alpha.
  /// </summary>
  public override bool IsOpaque => true;

  public override Color Color => this.color;

  public override bool HasVisibleColor => this.color.A != (byte) 0;

  internal SolidFillStyle(GrapeCity.Documents.Word.SolidColor solidColor) => this.color = EffectColors.g(solidColor);

  public Color SolidColor => this.color;
}
