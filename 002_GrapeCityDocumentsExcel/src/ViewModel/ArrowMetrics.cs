/*
 * Derives an arrowhead's angle, length and two offsets from its size and width settings and the
 * line width. The constructor maps each setting to index 0–2, falling back to 1 for any other
 * value, and scales the results by the line width.
 */
using System;
using GrapeCity.Documents.Excel.Drawing.OOModels;

#nullable disable
namespace GrapeCity.Documents.Excel.ViewModel;

internal class ArrowMetrics
{
  public double Angle;
  public double Length;
  /// <summary>
  /// Entry sizeIndex*3+widthIndex is atan2(factors[sizeIndex], w), with w = 2, 3 or 5 for
  /// widthIndex 0, 1 or 2.
  /// </summary>
  private readonly double[] angles = new double[9]
  {
    Math.Atan2(1.0, 2.0),
    Math.Atan2(1.0, 3.0),
    Math.Atan2(1.0, 5.0),
    Math.Atan2(1.5, 2.0),
    Math.Atan2(1.5, 3.0),
    Math.Atan2(1.5, 5.0),
    Math.Atan2(2.5, 2.0),
    Math.Atan2(2.5, 3.0),
    Math.Atan2(2.5, 5.0)
  };
  private readonly double[] factors = new double[3]
  {
    1.0,
    1.5,
    2.5
  };
  public double[] Offsets = new double[2];

  public ArrowMetrics(ArrowSize size, ArrowWidth width, long lineWidth)
  {
    int sizeIndex;
    switch (size)
    {
      case ArrowSize.sm:
        sizeIndex = 0;
        break;
      case ArrowSize.med:
        sizeIndex = 1;
        break;
      case ArrowSize.lg:
        sizeIndex = 2;
        break;
      default:
        sizeIndex = 1;
        break;
    }
    int widthIndex;
    switch (width)
    {
      case ArrowWidth.sm:
        widthIndex = 0;
        break;
      case ArrowWidth.med:
        widthIndex = 1;
        break;
      case ArrowWidth.lg:
        widthIndex = 2;
        break;
      default:
        widthIndex = 1;
        break;
    }
    this.Angle = this.angles[sizeIndex * 3 + widthIndex];
    // Example: sm size with lg width gives Angle = atan2(1, 5), whose sine is 1/√26. Length is
    // then about 5.1 line widths, computed in points.
    this.Length = FontMetrics.PointsToEmu(FontMetrics.EmuToPoints(lineWidth) * this.factors[sizeIndex] / Math.Sin(this.Angle));
    this.Offsets[0] = (double) lineWidth * this.factors[widthIndex];
    this.Offsets[1] = (double) lineWidth * this.factors[sizeIndex];
  }
}
