namespace GrapeCity.Documents.Pdf
{
    public partial class MergeDocumentsData
    {
        /// <summary>Whether the page is part of the merge: a copy of it has been registered (a page mapped to null is not).</summary>
        internal bool PageProcessed(Page page)
        {
            return page != null && objectMap.TryGetValue(page, out var copy) && copy != null;
        }
    }
}
