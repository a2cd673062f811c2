/*
 * Holds the text font settings of a control (size, color, face name, bold, italic and visibility),
 * each a plain settable value.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The class provides font settings for a control's text.
    /// </summary>
    internal class FontStyle2
    {
        /// <summary>
        /// Defaults are black text at 9 points, visible, with bold and italic starting false.
        /// </summary>
        private System.Drawing.Color _textColor = System.Drawing.Color.Black;
        private double _fontSize = 9;
        private bool _visible = true;
        /// <summary>
        /// Null until set; nothing here supplies a default face.
        /// </summary>
        private string _fontName;
        private bool _bold;
        private bool _italic;

        /// <summary>
        /// The text font point size.
        /// </summary>
        public double FontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public System.Drawing.Color FontColor
        {
            get => _textColor;
            set => _textColor = value;
        }

        public string FontName
        {
            get => _fontName;
            set => _fontName = value;
        }

        public bool Bold
        {
            get => _bold;
            set => _bold = value;
        }

        public bool Italic
        {
            get => _italic;
            set => _italic = value;
        }

        /// <summary>
        /// Starts true, unlike Bold and Italic.
        /// </summary>
        public bool Visible
        {
            get => _visible;
            set => _visible = value;
        }
    }
}
