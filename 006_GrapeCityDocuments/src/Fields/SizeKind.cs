/*
 * Plain enum whose five members are valued 0 to 4 by position.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum SizeKind
    {
        Size0,
        Size1,
        Size2,
        Size3,
        Size4,
    }
}
