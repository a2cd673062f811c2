/*
 * Strikethrough styles for text, with noStrike as the default zero value.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum StrikeStyle
    {
        noStrike,
        sngStrike,
        dblStrike,
    }
}
