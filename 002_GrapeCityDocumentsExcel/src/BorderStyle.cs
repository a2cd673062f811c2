namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A single border line. The color index defaults to -1 and the line style defaults to Empty.
    /// </summary>
    internal class BorderStyle : PropertyBag
    {
        public static readonly PropertyKey ColorIndexProperty = PropertyKey.b("ColorIndex", -1, typeof(int), typeof(BorderStyle));
        public static readonly PropertyKey StyleProperty = PropertyKey.b("Style", GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2.Empty, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2), typeof(BorderStyle));
        public int ColorIndex
        {
            get { return e<int>(ColorIndexProperty); }
            set { b(ColorIndexProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2 Style
        {
            get { return e<GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2>(StyleProperty); }
            set { b(StyleProperty, value); }
        }
    }
}
