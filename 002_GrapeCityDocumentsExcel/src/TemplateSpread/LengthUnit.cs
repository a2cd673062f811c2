/*
 * Length units: Pixel (0), Point or Character.
 */
namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal enum LengthUnit
    {
        Pixel,
        Point,
        Character,
    }
}
