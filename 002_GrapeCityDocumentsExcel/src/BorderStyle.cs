/*
 * Pairs an int color index with a BorderLineStyle2 line style in a PropertyBag. The color key is
 * defined with -1 and the style key with BorderLineStyle2.Empty, and both accessors go through
 * GetValue and SetValue on those static keys.
 */
namespace GrapeCity.Documents.Excel
{
    internal class BorderStyle : PropertyBag
    {
        public static readonly PropertyKey ColorIndexProperty = PropertyKey.Define("ColorIndex", -1, typeof(int), typeof(BorderStyle));
        public static readonly PropertyKey StyleProperty = PropertyKey.Define("Style", GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2.Empty, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2), typeof(BorderStyle));
        public int ColorIndex
        {
            get { return GetValue<int>(ColorIndexProperty); }
            set { SetValue(ColorIndexProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2 Style
        {
            get { return GetValue<GrapeCity.Documents.Excel.AutoIo.Styles.BorderLineStyle2>(StyleProperty); }
            set { SetValue(StyleProperty, value); }
        }
    }
}
