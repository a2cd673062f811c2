namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Complete cell format. It mostly holds int indexes into the font, fill, border and format
    /// lists, with -1 meaning the default.
    /// </summary>
    internal class CellFormat2 : PropertyBag
    {
        /// <summary>
        /// Fill, font, partial font and border are ids that default to -1.
        /// </summary>
        public static readonly PropertyKey FillIdProperty = PropertyKey.b("FillId", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey FontIdProperty = PropertyKey.b("FontId", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey PartialFontIdProperty = PropertyKey.b("PartialFontId", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// The registered names here are "Halign" and "Valign", not the property names. Horizontal
        /// defaults to Left and vertical defaults to Top.
        /// </summary>
        public static readonly PropertyKey HorizontalAlignmentProperty = PropertyKey.b("Halign", GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2.Left, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2), typeof(CellFormat2));
        public static readonly PropertyKey VerticalAlignmentProperty = PropertyKey.b("Valign", GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2.Top, typeof(GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2), typeof(CellFormat2));
        public static readonly PropertyKey BorderIdProperty = PropertyKey.b("BorderId", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// Every flag defaults to false except AllowEditInCell, which is declared with a default of
        /// true.
        /// </summary>
        public static readonly PropertyKey LockedProperty = PropertyKey.b("Locked", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey WordWrapProperty = PropertyKey.b("WordWrap", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ShowEllipsisProperty = PropertyKey.b("ShowEllipsis", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ShowTipProperty = PropertyKey.b("ShowTip", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ShrinkToFitProperty = PropertyKey.b("ShrinkToFit", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey TabStopProperty = PropertyKey.b("TabStop", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey QuotePrefixProperty = PropertyKey.b("QuotePrefix", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey IsVerticalTextProperty = PropertyKey.b("IsVerticalText", false, typeof(bool), typeof(CellFormat2));

        /// <summary>
        /// Hidden and AllowEditInCell are declared apart from the other flags. AllowEditInCell is
        /// the only flag whose default is true.
        /// </summary>
        public static readonly PropertyKey HiddenProperty = PropertyKey.b("Hidden", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey AllowEditInCellProperty = PropertyKey.b("AllowEditInCell", true, typeof(bool), typeof(CellFormat2));
        /// <summary>
        /// The Apply flags all default to false. A new format therefore marks none of its font,
        /// fill, alignment, border, protection or number format parts as applied.
        /// </summary>
        public static readonly PropertyKey ApplyFontProperty = PropertyKey.b("ApplyFont", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyFillProperty = PropertyKey.b("ApplyFill", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyAlignmentProperty = PropertyKey.b("ApplyAlignment", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyBorderProperty = PropertyKey.b("ApplyBorder", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyProtectionProperty = PropertyKey.b("ApplyProtection", false, typeof(bool), typeof(CellFormat2));
        public static readonly PropertyKey ApplyNumberFormatProperty = PropertyKey.b("ApplyNumberFormat", false, typeof(bool), typeof(CellFormat2));

        /// <summary>
        /// The int entries from here onward mostly default to -1. The exceptions are SheetId at 0,
        /// Decoration at 1 and Mask at 2.
        /// </summary>
        public static readonly PropertyKey TextIndentProperty = PropertyKey.b("TextIndent", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey ImeModeProperty = PropertyKey.b("ImeMode", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// Opacity and TextOrientation are doubles that still default to -1.
        /// </summary>
        public static readonly PropertyKey OpacityProperty = PropertyKey.b("Opacity", -1, typeof(double), typeof(CellFormat2));
        public static readonly PropertyKey BackgroundImageLayoutProperty = PropertyKey.b("BackgroundImageLayout", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey TextOrientationProperty = PropertyKey.b("TextOrientation", -1, typeof(double), typeof(CellFormat2));
        public static readonly PropertyKey BackgroundImageProperty = PropertyKey.b("BackgroundImage", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey StyleNameProperty = PropertyKey.b("StyleName", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey WatermarkProperty = PropertyKey.b("Watermark", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey CellPaddingProperty = PropertyKey.b("CellPadding", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey TextBaselineProperty = PropertyKey.b("TextBaseline", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey LabelOptionsProperty = PropertyKey.b("LabelOptions", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey CellTypeProperty = PropertyKey.b("CellType", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey CellButtonsProperty = PropertyKey.b("CellButtons", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey DropDownsProperty = PropertyKey.b("DropDowns", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey NumberFormatIdProperty = PropertyKey.b("NumberFormatId", -1, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// SheetId defaults to 0, not -1, so an unset value cannot be told apart from sheet 0.
        /// </summary>
        public static readonly PropertyKey SheetIdProperty = PropertyKey.b("SheetId", 0, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// Decoration defaults to 1 and Mask defaults to 2. Code that treats -1 as unset must not
        /// be applied to these two entries.
        /// </summary>
        public static readonly PropertyKey DecorationProperty = PropertyKey.b("Decoration", 1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey MaskProperty = PropertyKey.b("Mask", 2, typeof(int), typeof(CellFormat2));
        /// <summary>
        /// XfId, AlignmentId and FormatStringId are further index entries, and each defaults to -1.
        /// </summary>
        public static readonly PropertyKey XfIdProperty = PropertyKey.b("XfId", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey AlignmentIdProperty = PropertyKey.b("AlignmentId", -1, typeof(int), typeof(CellFormat2));
        public static readonly PropertyKey FormatStringIdProperty = PropertyKey.b("FormatStringId", -1, typeof(int), typeof(CellFormat2));

        public int FillId
        {
            get { return e<int>(FillIdProperty); }
            set { b(FillIdProperty, value); }
        }
        public int FontId
        {
            get { return e<int>(FontIdProperty); }
            set { b(FontIdProperty, value); }
        }
        public int PartialFontId
        {
            get { return e<int>(PartialFontIdProperty); }
            set { b(PartialFontIdProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2 HorizontalAlignment
        {
            get { return e<GrapeCity.Documents.Excel.AutoIo.Styles.HorizontalAlignment2>(HorizontalAlignmentProperty); }
            set { b(HorizontalAlignmentProperty, value); }
        }
        public GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2 VerticalAlignment
        {
            get { return e<GrapeCity.Documents.Excel.AutoIo.Styles.VerticalAlignment2>(VerticalAlignmentProperty); }
            set { b(VerticalAlignmentProperty, value); }
        }
        public int BorderId
        {
            get { return e<int>(BorderIdProperty); }
            set { b(BorderIdProperty, value); }
        }
        public bool Locked
        {
            get { return e<bool>(LockedProperty); }
            set { b(LockedProperty, value); }
        }
        public bool WordWrap
        {
            get { return e<bool>(WordWrapProperty); }
            set { b(WordWrapProperty, value); }
        }
        public bool ShowEllipsis
        {
            get { return e<bool>(ShowEllipsisProperty); }
            set { b(ShowEllipsisProperty, value); }
        }
        public bool ShowTip
        {
            get { return e<bool>(ShowTipProperty); }
            set { b(ShowTipProperty, value); }
        }
        public bool ShrinkToFit
        {
            get { return e<bool>(ShrinkToFitProperty); }
            set { b(ShrinkToFitProperty, value); }
        }
        public bool TabStop
        {
            get { return e<bool>(TabStopProperty); }
            set { b(TabStopProperty, value); }
        }
        public bool QuotePrefix
        {
            get { return e<bool>(QuotePrefixProperty); }
            set { b(QuotePrefixProperty, value); }
        }
        public bool IsVerticalText
        {
            get { return e<bool>(IsVerticalTextProperty); }
            set { b(IsVerticalTextProperty, value); }
        }
        public bool ApplyFont
        {
            get { return e<bool>(ApplyFontProperty); }
            set { b(ApplyFontProperty, value); }
        }
        public bool ApplyFill
        {
            get { return e<bool>(ApplyFillProperty); }
            set { b(ApplyFillProperty, value); }
        }
        public bool ApplyAlignment
        {
            get { return e<bool>(ApplyAlignmentProperty); }
            set { b(ApplyAlignmentProperty, value); }
        }
        public bool ApplyBorder
        {
            get { return e<bool>(ApplyBorderProperty); }
            set { b(ApplyBorderProperty, value); }
        }
        public bool ApplyProtection
        {
            get { return e<bool>(ApplyProtectionProperty); }
            set { b(ApplyProtectionProperty, value); }
        }
        public bool ApplyNumberFormat
        {
            get { return e<bool>(ApplyNumberFormatProperty); }
            set { b(ApplyNumberFormatProperty, value); }
        }
        public int TextIndent
        {
            get { return e<int>(TextIndentProperty); }
            set { b(TextIndentProperty, value); }
        }
        public int ImeMode
        {
            get { return e<int>(ImeModeProperty); }
            set { b(ImeModeProperty, value); }
        }
        public double Opacity
        {
            get { return e<double>(OpacityProperty); }
            set { b(OpacityProperty, value); }
        }
        public int BackgroundImageLayout
        {
            get { return e<int>(BackgroundImageLayoutProperty); }
            set { b(BackgroundImageLayoutProperty, value); }
        }
        public double TextOrientation
        {
            get { return e<double>(TextOrientationProperty); }
            set { b(TextOrientationProperty, value); }
        }
        public int BackgroundImage
        {
            get { return e<int>(BackgroundImageProperty); }
            set { b(BackgroundImageProperty, value); }
        }
        public int StyleName
        {
            get { return e<int>(StyleNameProperty); }
            set { b(StyleNameProperty, value); }
        }
        public int Watermark
        {
            get { return e<int>(WatermarkProperty); }
            set { b(WatermarkProperty, value); }
        }
        public int CellPadding
        {
            get { return e<int>(CellPaddingProperty); }
            set { b(CellPaddingProperty, value); }
        }
        public int TextBaseline
        {
            get { return e<int>(TextBaselineProperty); }
            set { b(TextBaselineProperty, value); }
        }
        public int LabelOptions
        {
            get { return e<int>(LabelOptionsProperty); }
            set { b(LabelOptionsProperty, value); }
        }
        public int CellType
        {
            get { return e<int>(CellTypeProperty); }
            set { b(CellTypeProperty, value); }
        }
        public int CellButtons
        {
            get { return e<int>(CellButtonsProperty); }
            set { b(CellButtonsProperty, value); }
        }
        public int DropDowns
        {
            get { return e<int>(DropDownsProperty); }
            set { b(DropDownsProperty, value); }
        }
        public int NumberFormatId
        {
            get { return e<int>(NumberFormatIdProperty); }
            set { b(NumberFormatIdProperty, value); }
        }
        public int SheetId
        {
            get { return e<int>(SheetIdProperty); }
            set { b(SheetIdProperty, value); }
        }
        public int Decoration
        {
            get { return e<int>(DecorationProperty); }
            set { b(DecorationProperty, value); }
        }
        public int Mask
        {
            get { return e<int>(MaskProperty); }
            set { b(MaskProperty, value); }
        }
        public bool Hidden
        {
            get { return e<bool>(HiddenProperty); }
            set { b(HiddenProperty, value); }
        }
        public bool AllowEditInCell
        {
            get { return e<bool>(AllowEditInCellProperty); }
            set { b(AllowEditInCellProperty, value); }
        }
        public int XfId
        {
            get { return e<int>(XfIdProperty); }
            set { b(XfIdProperty, value); }
        }
        public int AlignmentId
        {
            get { return e<int>(AlignmentIdProperty); }
            set { b(AlignmentIdProperty, value); }
        }
        public int FormatStringId
        {
            get { return e<int>(FormatStringIdProperty); }
            set { b(FormatStringIdProperty, value); }
        }
    }
}
