/*
 * Two plain enums valued by position: ViewKind 0 to 7 and PaddingKind 0 to 3.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum ViewKind
    {
        View0,
        View1,
        View2,
        View3,
        View4,
        View5,
        View6,
        View7,
    }

    internal enum PaddingKind
    {
        Pad0,
        Pad1,
        Pad2,
        Pad3,
    }
}
