using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Rendering
{
  abstract partial class Fill
  {
    /// <summary>
    /// Makes the fill that paints a shape's fill format: a solid colour, a gradient, a hatch
    /// pattern or an image. No fill, a fill the shape takes from its style or group, and an image
    /// fill without an image paint nothing, so null is returned for them.
    /// </summary>
    internal static Fill GetFill(FillFormat format, SharedObject shared, ShapeLayout layout)
    {
      switch (format.Type)
      {
        case FillType.Solid:
          return new SolidFill(format.SolidFill);
        case FillType.Gradient:
          return new GradientPaint(format.GradientFill, shared);
        case FillType.Pattern:
          return new HatchFill(format.PatternFill);
        case FillType.Image:
          ImageData image = format.ImageFill;
          return image != null ? new ImageFill(image, shared, layout) : null;
        default:
          return null;
      }
    }
  }
}
