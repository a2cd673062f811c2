namespace System.IO.Packaging
{
    /// <summary>
    /// The argument of <see cref="PackagePartEventHandler"/>: the part an event is about.
    /// </summary>
    internal class k : EventArgs
    {
        public k(string partName)
        {
            PartName = partName;
        }

        public string PartName { get; }
    }
}
