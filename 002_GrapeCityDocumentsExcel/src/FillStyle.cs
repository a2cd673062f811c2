/*
 * Fill settings bag that sets the inherited ReplaceOnMerge flag on construction.
 */
namespace GrapeCity.Documents.Excel
{
  internal class FillStyle : PropertyBag
  {
    public FillStyle()
    {
      ReplaceOnMerge = true;
    }
  }
}
