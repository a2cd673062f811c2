/*
 * Three package open modes: Open (0), Create and Update.
 */
namespace System.IO.Packaging
{
    internal enum PackageOpenMode
    {
        Open,
        Create,
        Update,
    }
}
