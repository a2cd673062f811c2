/*
 * Holds a text value with nullable width and height.
 */
namespace GrapeCity.Documents.Excel
{
  class ValueBounds
  {
    public string Text { get; set; }
    public double? Width { get; set; }
    public double? Height { get; set; }
  }
}
