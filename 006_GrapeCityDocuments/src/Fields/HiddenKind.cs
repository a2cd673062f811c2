/*
 * EditorBrowsable(Never) hides this three-value enum (0 to 2) from IntelliSense member listings.
 */
namespace GrapeCity.Documents.Fields
{
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum HiddenKind
    {
        Default,
        Legacy,
        Extended,
    }
}
