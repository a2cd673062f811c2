/*
 * Two marker shapes, none or square; none is the default value 0.
 */
namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    internal enum MarkerShape
    {
        none,
        square,
    }
}
