/*
 * Four plain enums with implicit values counting from 0 in declaration order, so inserting a
 * member renumbers every member after it.
 */
namespace GrapeCity.Documents.Fields
{
    internal enum EraseKind
    {
        Keep,
        Remove,
    }

    internal enum HeaderKind
    {
        Header0,
        Header1,
        Header2,
    }

    internal enum NoteKind
    {
        Note0,
        Note1,
    }

    internal enum ColorKind
    {
        Color0,
        Color1,
        Color2,
        Color3,
        Color4,
        Color5,
        Color6,
        Color7,
    }
}
