namespace System.IO.Packaging
{
    /// <summary>
    /// Takes the usual event shape: an object sender plus an argument of type PackagePartEventArgs.
    /// </summary>
    internal delegate void PackagePartEventHandler(object sender, PackagePartEventArgs e);
}
