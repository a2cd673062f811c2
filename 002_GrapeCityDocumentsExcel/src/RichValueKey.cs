/*
 * Plain mutable pair of integers, First and Second.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  internal class RichValueKey
  {
    public int First;
    public int Second;
  }
}
