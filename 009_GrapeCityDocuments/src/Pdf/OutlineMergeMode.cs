namespace GrapeCity.Documents.Pdf
{
    /// <summary>What happens to the outline (bookmarks) of a document merged into another.</summary>
    public enum OutlineMergeMode
    {
        /// <summary>The source's top-level nodes are copied under DestinationOutlines, or the destination's outline when that is null.</summary>
        DestinationOnly = 0,
        /// <summary>The source's outline is not copied.</summary>
        DoNotMerge = 1,
    }
}
