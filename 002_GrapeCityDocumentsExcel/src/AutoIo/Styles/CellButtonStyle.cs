namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>A cell button as the cell button interface (IFontStyle) names its values.</summary>
    internal partial class CellButton : IFontStyle
    {
        // The same values under the names of the cell button interface (IFontStyle), in the
        // order of the letters: the style converter copies a button through them.
        public string FontName { get { return this.add; } set { this.add = value; } }

        public string FontFamily { get { return this.ade; } set { this.ade = value; } }

        public int? FontSize { get { return this.adf; } set { this.adf = value; } }

        public string FontColor { get { return this.adg; } set { this.adg = value; } }

        public bool? Bold { get { return this.adh; } set { this.adh = value; } }

        public bool? Italic { get { return this.HasOverlay; } set { this.HasOverlay = value; } }

        public string VerticalAlign { get { return this.adj; } set { this.adj = value; } }

        public ButtonSize Underline { get { return this.adk; } set { this.adk = value; } }

        public string Charset { get { return this.adl; } set { this.adl = value; } }

        public int? Scheme { get { return this.adm; } set { this.adm = value; } }

        public int? Family { get { return this.adn; } set { this.adn = value; } }

        public bool? Strikethrough { get { return this.ado; } set { this.ado = value; } }

        public int? Indent { get { return this.adp; } set { this.adp = value; } }

        public double? Tint { get { return this.adq; } set { this.adq = value; } }
    }
}
