/*
 * Holds nullable minimum, maximum, major and minor unit values for a scale.
 */
namespace GrapeCity.Documents.Excel
{
  class AxisScale
  {
    public double? Minimum { get; set; }
    public double? Maximum { get; set; }
    public double? MajorUnit { get; set; }
    public double? MinorUnit { get; set; }
  }
}
