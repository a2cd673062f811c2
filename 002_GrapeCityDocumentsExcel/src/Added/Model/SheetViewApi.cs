namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a pane of a worksheet window (a worksheet split or frozen shows two or four).
    /// </summary>
    public interface IPane
    {
        /// <summary>Gets or sets the index of the leftmost column shown in the pane.</summary>
        int ScrollColumn { get; set; }

        /// <summary>Gets or sets the index of the top row shown in the pane.</summary>
        int ScrollRow { get; set; }
    }

    /// <summary>
    /// Represents the panes of a worksheet window.
    /// </summary>
    public interface IPanes
    {
        /// <summary>Gets the number of panes.</summary>
        int Count { get; }

        /// <summary>Gets a pane by its index (0 top-left, then top-right, bottom-left, bottom-right).</summary>
        IPane this[int index] { get; }
    }

    /// <summary>
    /// Represents a manual horizontal page break (the rows from Location start a new page).
    /// </summary>
    public interface IHPageBreak
    {
        /// <summary>Gets or sets the cell the page break is above.</summary>
        IRange Location { get; set; }

        /// <summary>Deletes the page break.</summary>
        void Delete();
    }

    /// <summary>
    /// Represents the manual horizontal page breaks of a worksheet.
    /// </summary>
    public interface IHPageBreaks
    {
        /// <summary>Gets the number of page breaks.</summary>
        int Count { get; }

        /// <summary>Gets a page break by its index.</summary>
        IHPageBreak this[int index] { get; }

        /// <summary>Adds a page break above the range's first row.</summary>
        IHPageBreak Add(IRange Before);
    }

    /// <summary>
    /// Represents a manual vertical page break (the columns from Location start a new page).
    /// </summary>
    public interface IVPageBreak
    {
        /// <summary>Gets or sets the cell the page break is to the left of.</summary>
        IRange Location { get; set; }

        /// <summary>Deletes the page break.</summary>
        void Delete();
    }

    /// <summary>
    /// Represents the manual vertical page breaks of a worksheet.
    /// </summary>
    public interface IVPageBreaks
    {
        /// <summary>Gets the number of page breaks.</summary>
        int Count { get; }

        /// <summary>Gets a page break by its index.</summary>
        IVPageBreak this[int index] { get; }

        /// <summary>Adds a page break to the left of the range's first column.</summary>
        IVPageBreak Add(IRange Before);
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
