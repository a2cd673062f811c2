/*
 * Property bag of text, label, nullable size, bold, angle, level and scale values, and a read-only
 * DataPoint2 list.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
  class SeriesStyle
  {
    public string Text { get; set; }
    public double? Size { get; set; }
    public string Label { get; set; }
    public bool? Bold { get; set; }
    public int? Angle { get; set; }
    public int? Level { get; set; }
    public double? Scale { get; set; }
    public IReadOnlyList<DataPoint2> Points { get; set; }
  }
}
