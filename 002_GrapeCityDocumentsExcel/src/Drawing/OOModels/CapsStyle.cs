/*
 * Three capitalization styles for text: none (0), small or all.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum CapsStyle
    {
        none,
        small,
        all,
    }
}
