namespace GrapeCity.Documents.Excel.Resources
{
    internal static partial class LocalizedMessages
    {
        /// <summary>
        /// The store that the static constructor fills with every message. ResourceStrings, the
        /// same messages under other accessor names, reads its texts from it too.
        /// </summary>
        internal static ResourceStore Store => resourceLookup;
    }
}
