/*
 * Six package access modes, from Read at 0 through Delete at 5.
 */
namespace System.IO.Packaging
{
    internal enum PackageAccess
    {
        Read,
        Write,
        ReadWrite,
        Create,
        Append,
        Delete,
    }
}
