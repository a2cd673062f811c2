namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The widths of a digit of the workbook's default font that the style sheet has measured:
    /// the font they belong to (name, size, bold, italic; another font discards them) and
    /// the widths by target (pixel digit width, pixel font width, and the same two for the
    /// other targets), zero while not measured.
    /// </summary>
    internal sealed class DigitWidthCache
    {
        public string FontName;

        public double FontSize;

        public bool Bold;

        public bool Italic;

        public double PixelDigitWidth;

        public double PixelFontWidth;

        public double DigitWidth;

        public double FontWidth;

        public override string ToString()
        {
            return $"{FontName} {FontSize}{(Bold ? " bold" : string.Empty)}{(Italic ? " italic" : string.Empty)}";
        }
    }
}
