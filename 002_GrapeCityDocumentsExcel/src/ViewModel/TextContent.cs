namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The font a text shape of a page is drawn with (TextShape.Body): the family, bold, italic,
    /// the underline kind and strikethrough. The cell content builders fill it from the cell's font
    /// under the Font* names (CellContentBase.CreateFontSettings), the form controls under the
    /// letters a (family), b (bold) and c (italic); the PDF renderer reads FontFamily, Bold,
    /// Italic, Underline and Strikethrough.
    /// </summary>
    internal sealed class TextContent
    {
        public string a;

        public bool b;

        public bool c;

        public UnderlineType d;

        public bool e;

        public string FontName { get => a; set => a = value; }

        public string FontFamily { get => a; set => a = value; }

        public bool FontBold { get => b; set => b = value; }

        public bool Bold { get => b; set => b = value; }

        public bool FontItalic { get => c; set => c = value; }

        public bool Italic { get => c; set => c = value; }

        public UnderlineType FontUnderline { get => d; set => d = value; }

        public UnderlineType Underline { get => d; set => d = value; }

        public bool FontStrikethrough { get => e; set => e = value; }

        public bool Strikethrough { get => e; set => e = value; }
    }
}
