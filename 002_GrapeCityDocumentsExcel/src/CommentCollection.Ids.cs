namespace GrapeCity.Documents.Excel
{
    /// <summary>The comment id counter of a sheet's notes: the id the next comment takes.</summary>
    internal partial class CommentCollection
    {
        public int NextId { get; set; }
    }

    /// <summary>
    /// A sheet's notes as a sheet copy reaches their id counter (Worksheet2.Cloning.cs: the copy's counter
    /// continues from the source's): IdSource is the notes' list, which keeps the counter.
    /// </summary>
    internal static class CommentIdCounter
    {
        extension(LegacyCommentsSheet sheet)
        {
            public CommentCollection IdSource => sheet.Comments;

            public void SetNextId(int id)
            {
                sheet.Comments.NextId = id;
            }
        }
    }
}
