/*
 * Pairs a SeriesStyle and a SeriesFormat as plain settable properties.
 */
namespace GrapeCity.Documents.Excel
{
  class SeriesOptions
  {
    public SeriesStyle Series { get; set; }
    public SeriesFormat Style { get; set; }
  }
}
