/*
 * Plain mutable record holding two integer indexes and a ChartSeriesKind value.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class RichValueRef
  {
    public int FirstIndex;
    public int SecondIndex;
    public ChartSeriesKind Data;
  }
}
