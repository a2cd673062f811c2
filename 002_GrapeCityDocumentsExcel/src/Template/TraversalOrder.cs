/*
 * Traversal orders: Left (0), Top (1) and Root (2).
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum TraversalOrder
    {
        Left,
        Top,
        Root
    }
}
