using System.Collections;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A note on a cell: its author and text, the cell it is anchored to, whether it is always
    /// shown, the shape that shows it, and the notes before and after it on the sheet.
    /// </summary>
    public interface IComment
    {
        string Author { get; }

        /// <summary>The cell the note belongs to.</summary>
        IRange AnchorCell { get; }

        string Text { get; set; }

        /// <summary>Whether the note is always shown (not only when the cell is pointed at).</summary>
        bool Visible { get; set; }

        IShape Shape { get; }

        /// <summary>The next note of the sheet, or null after the last.</summary>
        IComment Next();

        /// <summary>The previous note of the sheet, or null before the first.</summary>
        IComment Previous();

        void Delete();
    }

    /// <summary>The notes of a worksheet, in the sheet's order.</summary>
    public interface IComments : IEnumerable
    {
        int Count { get; }

        IComment this[int index] { get; }
    }
}
