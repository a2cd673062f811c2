namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a threaded comment of the public API (ThreadedComment) is to the library besides
    /// ICommentThreaded; no member of it is called.
    /// </summary>
    internal interface IThreadedCommentMarker
    {
    }

    /// <summary>
    /// What a template run reports its progress to (Workbook.ProcessTemplateInternal's optional
    /// argument); no caller passes one and no member of it is called.
    /// </summary>
    internal interface ITemplateProgress
    {
    }
}
