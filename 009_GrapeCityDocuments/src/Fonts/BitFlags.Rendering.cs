using System;
using System.Numerics;
using GrapeCity.Documents.Pdf;

namespace GrapeCity.Documents.Fonts
{
  internal static partial class BitFlags
  {
    /// <summary>
    /// True when both arrays hold the same bytes (two nulls are equal, a null and an array are not).
    /// The renderer compares a transfer function's samples with MaskConstants.InvertedSamples.
    /// </summary>
    public static bool SequenceEquals(byte[] a, byte[] b)
    {
      if (a == b)
        return true;
      if (a == null || b == null)
        return false;
      return a.AsSpan().SequenceEqual(b);
    }

    /// <summary>
    /// The scale factors of a matrix along its x and y axes: the lengths of the images of the unit
    /// vectors, so a rotation leaves them 1 and a mirror keeps them positive.
    /// </summary>
    public static void GetScale(Matrix3x2 m, out float scaleX, out float scaleY)
    {
      scaleX = MathF.Sqrt(m.M11 * m.M11 + m.M12 * m.M12);
      scaleY = MathF.Sqrt(m.M21 * m.M21 + m.M22 * m.M22);
    }
  }

  internal static partial class GeneralHelpers
  {
    /// <summary>
    /// The drawing blend mode of a PDF blend mode (BM of an ExtGState); both enums list the
    /// sixteen modes of PDF 1.7 (11.3.5) in the same order.
    /// </summary>
    public static GrapeCity.Documents.Drawing.BlendMode ToDrawingBlendMode(PdfBlendMode mode)
    {
      switch (mode)
      {
        case PdfBlendMode.Multiply: return GrapeCity.Documents.Drawing.BlendMode.Multiply;
        case PdfBlendMode.Screen: return GrapeCity.Documents.Drawing.BlendMode.Screen;
        case PdfBlendMode.Overlay: return GrapeCity.Documents.Drawing.BlendMode.Overlay;
        case PdfBlendMode.Darken: return GrapeCity.Documents.Drawing.BlendMode.Darken;
        case PdfBlendMode.Lighten: return GrapeCity.Documents.Drawing.BlendMode.Lighten;
        case PdfBlendMode.ColorDodge: return GrapeCity.Documents.Drawing.BlendMode.ColorDodge;
        case PdfBlendMode.ColorBurn: return GrapeCity.Documents.Drawing.BlendMode.ColorBurn;
        case PdfBlendMode.HardLight: return GrapeCity.Documents.Drawing.BlendMode.HardLight;
        case PdfBlendMode.SoftLight: return GrapeCity.Documents.Drawing.BlendMode.SoftLight;
        case PdfBlendMode.Difference: return GrapeCity.Documents.Drawing.BlendMode.Difference;
        case PdfBlendMode.Exclusion: return GrapeCity.Documents.Drawing.BlendMode.Exclusion;
        case PdfBlendMode.Hue: return GrapeCity.Documents.Drawing.BlendMode.Hue;
        case PdfBlendMode.Saturation: return GrapeCity.Documents.Drawing.BlendMode.Saturation;
        case PdfBlendMode.Color: return GrapeCity.Documents.Drawing.BlendMode.Color;
        case PdfBlendMode.Luminosity: return GrapeCity.Documents.Drawing.BlendMode.Luminosity;
        default: return GrapeCity.Documents.Drawing.BlendMode.Normal;
      }
    }
  }
}
