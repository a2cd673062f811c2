namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>The JSON font of a cell style turned into a cell font (a label's font as its cell format takes it).</summary>
    internal partial class FontInfo2
    {
        /// <summary>The font as a cell font: its first name, size, bold and italic set (a size of 0 and no names leave those unset).</summary>
        public GrapeCity.Documents.Excel.FontInfo2 ToCellFont()
        {
            GrapeCity.Documents.Excel.FontInfo2 font = new GrapeCity.Documents.Excel.FontInfo2();
            FontProperties parts = FontProperties.Bold | FontProperties.Italic;
            font.Bold = this.f;
            font.Italic = this.e;
            if (this.h != null && this.h.Length > 0)
            {
                font.Name = this.h[0];
                parts |= FontProperties.Name;
            }
            if (this.g > 0)
            {
                font.Size = this.g;
                parts |= FontProperties.Size;
            }
            font.Flags = parts;
            return font;
        }
    }
}
