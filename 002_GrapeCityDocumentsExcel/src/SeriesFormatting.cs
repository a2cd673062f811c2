/*
 * Holds format, layout, options and a nullable Visible flag as plain properties.
 */
namespace GrapeCity.Documents.Excel
{
  class SeriesFormatting
  {
    public ChartFormat Format { get; set; }
    public LayoutInfo Layout { get; set; }
    public SeriesOptions Options { get; set; }
    public bool? Visible { get; set; }
  }
}
