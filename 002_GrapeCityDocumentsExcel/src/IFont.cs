using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Contains the font attributes (font name, font size, color, and so on) for an object.
    /// </summary>
    public interface IFont
    {
        /// <summary>Gets or sets whether the font is bold.</summary>
        bool Bold { get; set; }

        /// <summary>Gets or sets the font colour.</summary>
        Color Color { get; set; }

        /// <summary>Gets or sets the font colour as an index into the workbook palette.</summary>
        int ColorIndex { get; set; }

        /// <summary>Gets or sets whether the font is italic.</summary>
        bool Italic { get; set; }

        /// <summary>Gets or sets the font name.</summary>
        string Name { get; set; }

        /// <summary>Gets or sets the font size in points.</summary>
        double Size { get; set; }

        /// <summary>Gets or sets whether the font is struck through.</summary>
        bool Strikethrough { get; set; }

        /// <summary>Gets or sets whether the font is subscript.</summary>
        bool Subscript { get; set; }

        /// <summary>Gets or sets whether the font is superscript.</summary>
        bool Superscript { get; set; }

        /// <summary>Gets or sets the theme colour of the font.</summary>
        ThemeColor ThemeColor { get; set; }

        /// <summary>Gets or sets how much the colour is lightened (positive) or darkened (negative), from -1 to 1.</summary>
        double TintAndShade { get; set; }

        /// <summary>Gets or sets the underline type.</summary>
        UnderlineType Underline { get; set; }

        /// <summary>Gets or sets the theme font (major, minor or none).</summary>
        ThemeFont ThemeFont { get; set; }
    }
}
