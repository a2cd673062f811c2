namespace System.IO.Packaging
{
    /// <summary>
    /// The argument of <see cref="PackagePartEventHandler"/>: the part an event is about.
    /// </summary>
    internal class PackagePartEventArgs : EventArgs
    {
        public PackagePartEventArgs(string partName)
        {
            PartName = partName;
        }

        public string PartName { get; }
    }
}
