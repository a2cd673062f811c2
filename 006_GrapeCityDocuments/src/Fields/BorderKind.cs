/*
 * A plain enum whose four members take the values 0 to 3 in order.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum BorderKind
    {
        Border0,
        Border1,
        Border2,
        Border3,
    }
}
