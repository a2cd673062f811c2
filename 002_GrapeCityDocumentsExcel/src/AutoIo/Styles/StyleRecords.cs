namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// The size of a cell button's image as the style JSON holds it: "width" (c) and "height" (d)
    /// in pixels, each left out when not set.
    /// </summary>
    internal sealed class ButtonSize
    {
        public int? c;

        public int? d;

        /// <summary>The width in pixels (c), rounded to a whole pixel when set.</summary>
        public double? Width
        {
            get => c;
            set => c = value.HasValue ? (int?)System.Math.Round(value.Value) : null;
        }

        /// <summary>The height in pixels (d), rounded to a whole pixel when set.</summary>
        public double? Height
        {
            get => d;
            set => d = value.HasValue ? (int?)System.Math.Round(value.Value) : null;
        }
    }

    /// <summary>
    /// The folded corner a cell's decoration shows, as the style JSON holds it: "size" (d), "color"
    /// (e, a "#rrggbb" or "#rrggbbaa" text) and "position" (f, a CornerPosition), each left out
    /// when not set.
    /// </summary>
    internal sealed class CornerFold2
    {
        public int? d;

        public string e;

        public int? f;
    }

    /// <summary>
    /// An icon a cell's decoration shows, as the style JSON holds it: "src" (e), "width" (f),
    /// "height" (g) and "position" (h, an IconPosition), each left out when not set.
    /// </summary>
    internal sealed class IconImage
    {
        public string e;

        public int? f;

        public int? g;

        public int? h;
    }
}
