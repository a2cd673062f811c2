/*
 * Gathers the settings of one cell format into a PropertyBag: int values named as ids for fill,
 * font, border, number format and alignment, two alignment enums, boolean layout and protection
 * flags, Apply* flags, and numeric options such as indent, opacity and text orientation. Every
 * value lives under a static PropertyKey defined with a name, a value, a value type and
 * CellFormat2 as owner. Each property only calls GetValue<T> or SetValue with its key, so the
 * class keeps no fields of its own. For each key, the typeof passed to Define, the literal passed
 * with it and the T used in the accessor must agree.
 */
namespace GrapeCity.Documents.Excel
{
    internal partial class CellFormat2 : PropertyBag
    {
        /// <summary>
        /// The id-style keys (fill, font, partial font, border, number format, XfId, alignment and
        /// format string) are all defined with -1, unlike SheetId, which gets 0.
        /// </summary>
        public static readonly PropertyKey FillIdProperty = PropertyKey.Define("FillId", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey FontIdProperty = PropertyKey.Define("FontId", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// PartialFontId is a key separate from FontId, and each setter writes only its own key, so
        /// assigning one leaves the other as it was.
        /// </summary>
        public static readonly PropertyKey PartialFontIdProperty = PropertyKey.Define("PartialFontId", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// These two keys are registered under the short names Halign and Valign rather than the
        /// property names, with Left and Top passed as their values. FontData defines its own
        /// VerticalAlignment key with Bottom, so the two types do not share that value.
        /// </summary>
        public static readonly PropertyKey HorizontalAlignmentProperty = PropertyKey.Define("Halign", GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2.Left, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2), typeof(CellFormat2));
        public static readonly PropertyKey VerticalAlignmentProperty = PropertyKey.Define("Valign", GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2.Top, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2), typeof(CellFormat2));
        public static readonly PropertyKey BorderIdProperty = PropertyKey.Define("BorderId", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// The flags from Locked through IsVerticalText are all defined with false.
        /// </summary>
        public static readonly PropertyKey LockedProperty = PropertyKey.Define("Locked", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey WordWrapProperty = PropertyKey.Define("WordWrap", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ShowEllipsisProperty = PropertyKey.Define("ShowEllipsis", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ShowTipProperty = PropertyKey.Define("ShowTip", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ShrinkToFitProperty = PropertyKey.Define("ShrinkToFit", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey TabStopProperty = PropertyKey.Define("TabStop", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey QuotePrefixProperty = PropertyKey.Define("QuotePrefix", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey IsVerticalTextProperty = PropertyKey.Define("IsVerticalText", false, typeof(bool), typeof(CellFormat2));

        public static readonly PropertyKey HiddenProperty = PropertyKey.Define("Hidden", false, typeof(bool), typeof(CellFormat2));
        /// <summary>
        /// AllowEditInCell is the only bool key in this class defined with true, so code that
        /// copies or compares formats should not assume every flag starts as false.
        /// </summary>
        public static readonly PropertyKey AllowEditInCellProperty = PropertyKey.Define("AllowEditInCell", true, typeof(bool), typeof(CellFormat2));
        /// <summary>
        /// All six Apply* keys are defined with false. Nothing in this class sets them when FontId,
        /// FillId, BorderId or NumberFormatId change, so code that assigns an id and relies on the
        /// matching flag must set that flag itself.
        /// </summary>
        public static readonly PropertyKey ApplyFontProperty = PropertyKey.Define("ApplyFont", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyFillProperty = PropertyKey.Define("ApplyFill", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyAlignmentProperty = PropertyKey.Define("ApplyAlignment", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyBorderProperty = PropertyKey.Define("ApplyBorder", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyProtectionProperty = PropertyKey.Define("ApplyProtection", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyNumberFormatProperty = PropertyKey.Define("ApplyNumberFormat", false, typeof(bool), typeof(CellFormat2));

        /// <summary>
        /// TextIndent, ImeMode and the other int options below are defined with -1 like the id
        /// keys. Opacity and TextOrientation are doubles and are defined with the double literal
        /// -1d.
        /// </summary>
        public static readonly PropertyKey TextIndentProperty = PropertyKey.Define("TextIndent", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey ImeModeProperty = PropertyKey.Define("ImeMode", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey OpacityProperty = PropertyKey.Define("Opacity", -1d, typeof(double), typeof(CellFormat2));
        public static readonly PropertyKey BackgroundImageLayoutProperty = PropertyKey.Define("BackgroundImageLayout", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey TextOrientationProperty = PropertyKey.Define("TextOrientation", -1d, typeof(double), typeof(CellFormat2));
        /// <summary>
        /// BackgroundImage, StyleName and Watermark are typed int, so the bag holds a number for
        /// each, not an image or a string.
        /// </summary>
        public static readonly PropertyKey BackgroundImageProperty = PropertyKey.Define("BackgroundImage", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey StyleNameProperty = PropertyKey.Define("StyleName", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey WatermarkProperty = PropertyKey.Define("Watermark", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey CellPaddingProperty = PropertyKey.Define("CellPadding", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey TextBaselineProperty = PropertyKey.Define("TextBaseline", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey LabelOptionsProperty = PropertyKey.Define("LabelOptions", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// CellType, CellButtons and DropDowns each hold a single int defined with -1; the bag
        /// stores no list or object for them.
        /// </summary>
        public static readonly PropertyKey CellTypeProperty = PropertyKey.Define("CellType", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey CellButtonsProperty = PropertyKey.Define("CellButtons", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey DropDownsProperty = PropertyKey.Define("DropDowns", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey NumberFormatIdProperty = PropertyKey.Define("NumberFormatId", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// SheetId, Decoration and Mask break the -1 pattern: Define gets 0, 1 and 2 respectively,
        /// so code that tests these three against -1 will not match the value Define received.
        /// </summary>
        public static readonly PropertyKey SheetIdProperty = PropertyKey.Define("SheetId", 0, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey DecorationProperty = PropertyKey.Define("Decoration", 1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey MaskProperty = PropertyKey.Define("Mask", 2, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey XfIdProperty = PropertyKey.Define("XfId", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey AlignmentIdProperty = PropertyKey.Define("AlignmentId", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey FormatStringIdProperty = PropertyKey.Define("FormatStringId", -1, typeof(int), typeof(CellFormat2));

        /// <summary>
        /// Each accessor pairs GetValue&lt;T&gt; with SetValue on one key. Changing a property's
        /// type means changing the typeof argument and the literal in its Define call as well, so
        /// that all three stay matched.
        /// </summary>
        public int FillId
        {
            get { return GetValue<int>(FillIdProperty); }
            set { SetValue(FillIdProperty, value); }
        }
        public int FontId
        {
            get { return GetValue<int>(FontIdProperty); }
            set { SetValue(FontIdProperty, value); }
        }
        public int PartialFontId
        {
            get { return GetValue<int>(PartialFontIdProperty); }
            set { SetValue(PartialFontIdProperty, value); }
        }
        /// <summary>
        /// The alignment is stored and read as the enum itself, unlike the int AlignmentId near the
        /// end. Both exist side by side, and nothing here keeps them in step.
        /// </summary>
        public GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2 HorizontalAlignment
        {
            get { return GetValue<GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2>(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2 VerticalAlignment
        {
            get { return GetValue<GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2>(VerticalAlignmentProperty); }
            set { SetValue(VerticalAlignmentProperty, value); }
        }
        public int BorderId
        {
            get { return GetValue<int>(BorderIdProperty); }
            set { SetValue(BorderIdProperty, value); }
        }
        /// <summary>
        /// Locked and Hidden are separate keys, each read and written on its own; neither setter
        /// touches the other.
        /// </summary>
        public bool Locked
        {
            get { return GetValue<bool>(LockedProperty); }
            set { SetValue(LockedProperty, value); }
        }
        public bool WordWrap
        {
            get { return GetValue<bool>(WordWrapProperty); }
            set { SetValue(WordWrapProperty, value); }
        }
        public bool ShowEllipsis
        {
            get { return GetValue<bool>(ShowEllipsisProperty); }
            set { SetValue(ShowEllipsisProperty, value); }
        }
        public bool ShowTip
        {
            get { return GetValue<bool>(ShowTipProperty); }
            set { SetValue(ShowTipProperty, value); }
        }
        public bool ShrinkToFit
        {
            get { return GetValue<bool>(ShrinkToFitProperty); }
            set { SetValue(ShrinkToFitProperty, value); }
        }
        public bool TabStop
        {
            get { return GetValue<bool>(TabStopProperty); }
            set { SetValue(TabStopProperty, value); }
        }
        public bool QuotePrefix
        {
            get { return GetValue<bool>(QuotePrefixProperty); }
            set { SetValue(QuotePrefixProperty, value); }
        }
        public bool IsVerticalText
        {
            get { return GetValue<bool>(IsVerticalTextProperty); }
            set { SetValue(IsVerticalTextProperty, value); }
        }
        public bool ApplyFont
        {
            get { return GetValue<bool>(ApplyFontProperty); }
            set { SetValue(ApplyFontProperty, value); }
        }
        public bool ApplyFill
        {
            get { return GetValue<bool>(ApplyFillProperty); }
            set { SetValue(ApplyFillProperty, value); }
        }
        public bool ApplyAlignment
        {
            get { return GetValue<bool>(ApplyAlignmentProperty); }
            set { SetValue(ApplyAlignmentProperty, value); }
        }
        public bool ApplyBorder
        {
            get { return GetValue<bool>(ApplyBorderProperty); }
            set { SetValue(ApplyBorderProperty, value); }
        }
        public bool ApplyProtection
        {
            get { return GetValue<bool>(ApplyProtectionProperty); }
            set { SetValue(ApplyProtectionProperty, value); }
        }
        public bool ApplyNumberFormat
        {
            get { return GetValue<bool>(ApplyNumberFormatProperty); }
            set { SetValue(ApplyNumberFormatProperty, value); }
        }
        public int TextIndent
        {
            get { return GetValue<int>(TextIndentProperty); }
            set { SetValue(TextIndentProperty, value); }
        }
        public int ImeMode
        {
            get { return GetValue<int>(ImeModeProperty); }
            set { SetValue(ImeModeProperty, value); }
        }
        /// <summary>
        /// Opacity and TextOrientation are the only double properties here, so callers can store
        /// fractional values in them; every other numeric option is an int.
        /// </summary>
        public double Opacity
        {
            get { return GetValue<double>(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }
        public int BackgroundImageLayout
        {
            get { return GetValue<int>(BackgroundImageLayoutProperty); }
            set { SetValue(BackgroundImageLayoutProperty, value); }
        }
        public double TextOrientation
        {
            get { return GetValue<double>(TextOrientationProperty); }
            set { SetValue(TextOrientationProperty, value); }
        }
        /// <summary>
        /// BackgroundImageLayout and BackgroundImage are separate keys; setting one leaves the
        /// other unchanged.
        /// </summary>
        public int BackgroundImage
        {
            get { return GetValue<int>(BackgroundImageProperty); }
            set { SetValue(BackgroundImageProperty, value); }
        }
        public int StyleName
        {
            get { return GetValue<int>(StyleNameProperty); }
            set { SetValue(StyleNameProperty, value); }
        }
        public int Watermark
        {
            get { return GetValue<int>(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
        public int CellPadding
        {
            get { return GetValue<int>(CellPaddingProperty); }
            set { SetValue(CellPaddingProperty, value); }
        }
        public int TextBaseline
        {
            get { return GetValue<int>(TextBaselineProperty); }
            set { SetValue(TextBaselineProperty, value); }
        }
        public int LabelOptions
        {
            get { return GetValue<int>(LabelOptionsProperty); }
            set { SetValue(LabelOptionsProperty, value); }
        }
        public int CellType
        {
            get { return GetValue<int>(CellTypeProperty); }
            set { SetValue(CellTypeProperty, value); }
        }
        public int CellButtons
        {
            get { return GetValue<int>(CellButtonsProperty); }
            set { SetValue(CellButtonsProperty, value); }
        }
        public int DropDowns
        {
            get { return GetValue<int>(DropDownsProperty); }
            set { SetValue(DropDownsProperty, value); }
        }
        /// <summary>
        /// NumberFormatId and FormatStringId are separate int keys, and nothing here derives one
        /// from the other.
        /// </summary>
        public int NumberFormatId
        {
            get { return GetValue<int>(NumberFormatIdProperty); }
            set { SetValue(NumberFormatIdProperty, value); }
        }
        public int SheetId
        {
            get { return GetValue<int>(SheetIdProperty); }
            set { SetValue(SheetIdProperty, value); }
        }
        public int Decoration
        {
            get { return GetValue<int>(DecorationProperty); }
            set { SetValue(DecorationProperty, value); }
        }
        public int Mask
        {
            get { return GetValue<int>(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }
        public bool Hidden
        {
            get { return GetValue<bool>(HiddenProperty); }
            set { SetValue(HiddenProperty, value); }
        }
        public bool AllowEditInCell
        {
            get { return GetValue<bool>(AllowEditInCellProperty); }
            set { SetValue(AllowEditInCellProperty, value); }
        }
        /// <summary>
        /// XfId, AlignmentId and FormatStringId are plain int keys defined with -1, like FillId and
        /// the other id keys at the top.
        /// </summary>
        public int XfId
        {
            get { return GetValue<int>(XfIdProperty); }
            set { SetValue(XfIdProperty, value); }
        }
        public int AlignmentId
        {
            get { return GetValue<int>(AlignmentIdProperty); }
            set { SetValue(AlignmentIdProperty, value); }
        }
        public int FormatStringId
        {
            get { return GetValue<int>(FormatStringIdProperty); }
            set { SetValue(FormatStringIdProperty, value); }
        }
    }
}
