using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The padding of a cell's content, in pixels.
    /// </summary>
    public interface ICellPadding
    {
        /// <summary>Gets the left padding.</summary>
        int Left { get; }

        /// <summary>Gets the right padding.</summary>
        int Right { get; }

        /// <summary>Gets the top padding.</summary>
        int Top { get; }

        /// <summary>Gets the bottom padding.</summary>
        int Bottom { get; }
    }

    /// <summary>
    /// A folded corner drawn on a cell.
    /// </summary>
    public interface ICornerFold
    {
        /// <summary>Gets the colour of the fold.</summary>
        Color Color { get; }

        /// <summary>Gets the corner the fold is drawn in.</summary>
        CornerPosition Position { get; }

        /// <summary>Gets the size of the fold in pixels.</summary>
        int Size { get; }
    }

    /// <summary>
    /// The watermark label options of a cell.
    /// </summary>
    public interface ILabelOptions
    {
        /// <summary>Gets or sets where the label stands in the cell.</summary>
        LabelAlignment Alignment { get; set; }

        /// <summary>Gets or sets when the label shows.</summary>
        LabelVisibility Visibility { get; set; }

        /// <summary>Gets or sets the label's text colour.</summary>
        Color ForeColor { get; set; }

        /// <summary>Gets the label's font.</summary>
        IFont Font { get; }

        /// <summary>Gets or sets the label's margin.</summary>
        Margin Margin { get; set; }
    }
}
