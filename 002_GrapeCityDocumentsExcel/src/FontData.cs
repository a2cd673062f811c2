/*
 * Holds the font settings of a style as a PropertyBag: an underline kind, a vertical alignment,
 * and int indexes for the HTML font, foreground color, theme font, style, weight, size and family.
 * Each value sits under a static PropertyKey defined with its name, a value, a type and FontData
 * as owner. Each property just calls GetValue<T> or SetValue on that key. Weight, size and family
 * are ints here, so the bag holds numbers for them, not a size in points or a family name.
 */
namespace GrapeCity.Documents.Excel
{
    internal class FontData : PropertyBag
    {
        /// <summary>
        /// HtmlFontIndex and the six other int keys below are all defined with -1; only the two
        /// enum keys are defined with an enum member instead.
        /// </summary>
        public static readonly PropertyKey HtmlFontIndexProperty = PropertyKey.Define("HtmlFontIndex", -1, typeof(int), typeof(FontData));
        /// <summary>
        /// This key is defined with Bottom, whereas CellFormat2 defines its own VerticalAlignment
        /// key with Top. The two keys are separate objects on separate bags, so setting one does
        /// not change the other.
        /// </summary>
        public static readonly PropertyKey VerticalAlignmentProperty = PropertyKey.Define("VerticalAlignment", GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2.Bottom, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2), typeof(FontData));
        /// <summary>
        /// TextDecoration is typed FontUnderlineKinds and defined with None, so what it holds is an
        /// underline kind.
        /// </summary>
        public static readonly PropertyKey TextDecorationProperty = PropertyKey.Define("TextDecoration", GrapeCity.Documents.Excel.AutoIo.Styles.FontUnderlineKinds.None, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.FontUnderlineKinds), typeof(FontData));
        public static readonly PropertyKey ForegroundColorIndexProperty = PropertyKey.Define("ForegroundColorIndex", -1, typeof(int), typeof(FontData));
        public static readonly PropertyKey ThemeFontIndexProperty = PropertyKey.Define("ThemeFontIndex", -1, typeof(int), typeof(FontData));
        public static readonly PropertyKey FontStyleIndexProperty = PropertyKey.Define("FontStyleIndex", -1, typeof(int), typeof(FontData));
        public static readonly PropertyKey FontWeightIndexProperty = PropertyKey.Define("FontWeightIndex", -1, typeof(int), typeof(FontData));
        public static readonly PropertyKey FontSizeIndexProperty = PropertyKey.Define("FontSizeIndex", -1, typeof(int), typeof(FontData));
        public static readonly PropertyKey FontFamilyIndexProperty = PropertyKey.Define("FontFamilyIndex", -1, typeof(int), typeof(FontData));
        public int HtmlFontIndex
        {
            get { return GetValue<int>(HtmlFontIndexProperty); }
            set { SetValue(HtmlFontIndexProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2 VerticalAlignment
        {
            get { return GetValue<GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2>(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.Styles.FontUnderlineKinds TextDecoration
        {
            get { return GetValue<GrapeCity.Documents.Excel.AutoIo.Styles.FontUnderlineKinds>(TextDecorationProperty); }
            set { SetValue(TextDecorationProperty, value); }
        }
        public int ForegroundColorIndex
        {
            get { return GetValue<int>(ForegroundColorIndexProperty); }
            set { SetValue(ForegroundColorIndexProperty, value); }
        }
        public int ThemeFontIndex
        {
            get { return GetValue<int>(ThemeFontIndexProperty); }
            set { SetValue(ThemeFontIndexProperty, value); }
        }
        public int FontStyleIndex
        {
            get { return GetValue<int>(FontStyleIndexProperty); }
            set { SetValue(FontStyleIndexProperty, value); }
        }
        public int FontWeightIndex
        {
            get { return GetValue<int>(FontWeightIndexProperty); }
            set { SetValue(FontWeightIndexProperty, value); }
        }
        public int FontSizeIndex
        {
            get { return GetValue<int>(FontSizeIndexProperty); }
            set { SetValue(FontSizeIndexProperty, value); }
        }
        public int FontFamilyIndex
        {
            get { return GetValue<int>(FontFamilyIndexProperty); }
            set { SetValue(FontFamilyIndexProperty, value); }
        }
    }
}
