/*
 * Direction bits, where Both is Horizontal | Vertical, value 3.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum DirectionKind
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Both = Horizontal | Vertical
    }
}
