/*
 * Empty abstract PropertyBag that FillRecord and GradientFill derive from.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class StyleRecordBase : PropertyBag
    {
    }
}
