/*
 * MarkKind is a plain six-value enum; LinkInfo is a mutable struct pairing Text with an Index,
 * copied whole on assignment.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum MarkKind
    {
        Mark0,
        Mark1,
        Mark2,
        Mark3,
        Mark4,
        Mark5,
    }

    internal struct LinkInfo
    {
        public string Text;
        public int Index;
    }
}
