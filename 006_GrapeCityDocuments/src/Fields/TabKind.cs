/*
 * Two plain enums valued by position: TabKind 0 to 3, and CaseKind with Upper = 0 and Lower = 1.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum TabKind
    {
        Tab0,
        Tab1,
        Tab2,
        Tab3,
    }

    internal enum CaseKind
    {
        Upper,
        Lower,
    }
}
