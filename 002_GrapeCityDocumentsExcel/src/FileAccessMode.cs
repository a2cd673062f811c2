/*
 * The three modes for opening a package; OpenPackage defaults its mode to Read.
 */
namespace GrapeCity.Documents.Excel
{
    internal enum FileAccessMode
    {
        Read,



        Create,



        Update,
    }
}
