namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The parts of a cell's view that the HTML export reads beside its format and text
    /// (HtmlSheetExporter.FillCell/FillValueCell): the conditional format's icon drawn in the cell
    /// (g), the hyperlink the cell's text opens (h), whether the cell shows its graphic alone, the
    /// value hidden as an icon set or a data bar with showValue off says (b), and the horizontal
    /// alignment a General-aligned cell takes from its rotation, number format and value (e).
    /// </summary>
    internal abstract partial class CellView
    {
        /// <summary>The icon of an icon set rule drawn in the cell (null: none).</summary>
        public CellIconEntry? Icon;

        /// <summary>The address the cell's hyperlink opens (null: no hyperlink).</summary>
        public string HyperlinkAddress;

        /// <summary>The cell shows its icon or data bar alone, without its value.</summary>
        public bool IconOnly;

        /// <summary>The outline column's controls drawn before the cell's text (null: the cell is not in the outline column).</summary>
        public CellOutlineControls OutlineControls;

        /// <summary>
        /// The horizontal alignment of a cell: its own; for General, stacked text (255) is centred,
        /// text turned up (1 to 89) goes left, text turned down (91 to 179) right, at 90 or 180 it
        /// stays General, else a text format ('@') puts it left and the value decides: numbers and
        /// dates right, text left, logical values and errors centred.
        /// </summary>
        public HorizontalAlignment GetHorizontalAlignment(CellView view, string formatCode, object value)
        {
            HorizontalAlignment alignment = HorizontalAlignment.General;
            CellFormat4 format = view.Format;
            if (format == null || format.Alignment == null)
            {
                return alignment;
            }
            alignment = format.Alignment.nau;
            if (alignment != HorizontalAlignment.General)
            {
                return alignment;
            }
            double rotation = format.Alignment.g;
            if (rotation == 255d)
            {
                return HorizontalAlignment.Center;
            }
            if (rotation > 0d && rotation < 90d)
            {
                return HorizontalAlignment.Left;
            }
            if (rotation > 90d && rotation < 180d)
            {
                return HorizontalAlignment.Right;
            }
            if (rotation == 90d || rotation == 180d)
            {
                return alignment;
            }
            Worksheet2 sheet = this.PrintContext?.Worksheet?.bv_ as Worksheet2;
            TextFormatter formatter = sheet?.Book?.GetNames(string.IsNullOrEmpty(formatCode) ? "General" : formatCode);
            if (formatter != null && formatter.IsText)
            {
                return HorizontalAlignment.Left;
            }
            if (value is double || value is int || value is long || value is float || value is decimal || value is System.DateTime || value is System.TimeSpan)
            {
                return HorizontalAlignment.Right;
            }
            if (value is string)
            {
                return HorizontalAlignment.Left;
            }
            return HorizontalAlignment.Center;
        }
    }

    /// <summary>The place of a value cell's text in its view (c: its left edge, from the view's left).</summary>
    internal abstract partial class ValueCell
    {
        /// <summary>Where the text starts, from the view's left edge (view units; an icon or indent before it moves it right).</summary>
        public double TextStart;
    }

    /// <summary>An icon of an icon set drawn in a cell: the set (a) and the icon's index in it (b).</summary>
    internal struct CellIconEntry
    {
        public IconSetType2 a;

        public int b;
    }

    /// <summary>
    /// The controls the sheet's outline column (IOutlineColumn) draws in one of its cells, left to
    /// right before the text: the expand or collapse indicator (l), the check box (j) and the
    /// level's image (q).
    /// </summary>
    internal sealed class CellOutlineControls
    {
        /// <summary>A check box is drawn.</summary>
        public bool HasCheckBox;

        /// <summary>The expand or collapse indicator is drawn.</summary>
        public bool HasExpandIndicator;

        /// <summary>The level's image is drawn.</summary>
        public bool HasLevelImage;
    }
}
