namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One pane of a worksheet window (IWorksheet.ActivePane); the code calls no member of it.
    /// </summary>
    public interface IPane
    {
    }

    /// <summary>
    /// The panes of a worksheet window (IWorksheet.Panes); the code calls no member of it.
    /// </summary>
    public interface IPanes
    {
    }

    /// <summary>
    /// A manual horizontal page break; the code calls no member of it.
    /// </summary>
    public interface IHPageBreak
    {
    }

    /// <summary>
    /// The manual horizontal page breaks of a worksheet (IWorksheet.HPageBreaks); the code calls no member of it.
    /// </summary>
    public interface IHPageBreaks
    {
    }

    /// <summary>
    /// A manual vertical page break; the code calls no member of it.
    /// </summary>
    public interface IVPageBreak
    {
    }

    /// <summary>
    /// The manual vertical page breaks of a worksheet (IWorksheet.VPageBreaks); the code calls no member of it.
    /// </summary>
    public interface IVPageBreaks
    {
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Marks a public worksheet (IWorksheet) that is this library's own sheet (WorksheetImpl),
    /// not a caller's implementation of the interface; nothing is called through it.
    /// </summary>
    internal interface IWorksheetInternal
    {
    }
}
