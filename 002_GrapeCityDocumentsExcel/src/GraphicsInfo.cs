namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Measures text for a workbook on a given graphics system, so column widths (counted in
    /// digit widths of the default font) come out as that system draws them.
    /// </summary>
    public interface IGraphicsInfo
    {
        /// <summary>
        /// Gets the width, in pixels, of the widest digit (0 to 9) in the given font.
        /// </summary>
        double GetDigitWidth(TextFormatInfo format);
    }

    /// <summary>
    /// A font to measure text in: family, size in points, bold and italic.
    /// </summary>
    public class TextFormatInfo
    {
        /// <summary>Gets or sets the font family name.</summary>
        public string FontFamily { get; set; }

        /// <summary>Gets or sets the font size in points.</summary>
        public double FontSize { get; set; }

        /// <summary>Gets or sets whether the font is bold.</summary>
        public bool Bold { get; set; }

        /// <summary>Gets or sets whether the font is italic.</summary>
        public bool Italic { get; set; }
    }

    /// <summary>
    /// The theme of a workbook as the workbook reaches it: the current theme (GetTheme), a new theme
    /// taken (SetTheme), and the theme read again from the document after it was replaced (Reload).
    /// </summary>
    internal interface IThemeAccess
    {
        ITheme GetTheme();

        void SetTheme(ITheme theme);

        void Reload();
    }
}
