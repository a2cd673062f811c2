namespace System.IO.Packaging
{
    /// <summary>
    /// Takes the usual event shape: an object sender plus an argument of type k.
    /// </summary>
    internal delegate void PackagePartEventHandler(object sender, k e);
}
