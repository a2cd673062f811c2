namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The colour scheme of a theme (a:clrScheme): its name and its twelve colours (dark 1,
    /// light 1, dark 2, light 2, accents 1 to 6, hyperlink, followed hyperlink), by theme colour.
    /// A slot the theme does not give stays empty.
    /// </summary>
    internal class ColorTint
    {
        private readonly ColorValue[] colors = new ColorValue[12];

        /// <summary>name</summary>
        public string d;

        public string Name
        {
            get { return this.d; }
            set { this.d = value; }
        }

        /// <summary>The colour of a slot; ThemeColor.None has none (empty, and a set is ignored).</summary>
        public ColorValue this[ThemeColor color]
        {
            get
            {
                int index = (int)color;
                return index >= 0 && index < this.colors.Length ? this.colors[index] : ColorValue.Empty;
            }
            set
            {
                int index = (int)color;
                if (index >= 0 && index < this.colors.Length)
                {
                    this.colors[index] = value;
                }
            }
        }
    }
}
