using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The contiguous blocks of cells that a range consists of (WorksheetImpl walks them with foreach).
    /// </summary>
    public interface IAreas : System.Collections.Generic.IEnumerable<IRange>
    {
        /// <summary>Gets the number of blocks.</summary>
        int Count { get; }

        /// <summary>Gets the block at the given index.</summary>
        IRange this[int index] { get; }
    }

    /// <summary>
    /// The view settings of a worksheet.
    /// </summary>
    public partial interface IWorksheetView
    {
        /// <summary>Gets or sets the colour of the gridlines.</summary>
        Color GridlineColor { get; set; }
    }

    /// <summary>
    /// A theme of a workbook.
    /// </summary>
    public interface ITheme
    {
        /// <summary>Gets whether the theme is one of the built-in themes (a built-in theme is copied before a workbook takes it).</summary>
        bool IsBuiltIn { get; }
    }
}
