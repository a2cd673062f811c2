using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

    /// <summary>The "LosslessStyleHolder" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class LosslessStyleHolder
    {
        /// <summary>"lossless"</summary>
        public DefaultStyleHolder Lossless;

    }

    /// <summary>The "DefaultStyleHolder" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DefaultStyleHolder
    {
        /// <summary>"defaultStyle"</summary>
        public DefaultStyleValue DefaultStyle;

    }

    /// <summary>The "CellStyleData" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CellStyleData
    {
        public BackColorValue @as;

        /// <summary>whether "backColor" is written even when unset (as an explicit null)</summary>
        public bool at;

        /// <summary>"foreColor"</summary>
        public string ForeColor;

        /// <summary>"hAlign"</summary>
        public HorizontalAlignment2? HAlign;

        /// <summary>"vAlign"</summary>
        public VerticalAlignment2? VAlign;

        /// <summary>"font" (a font text in the JSON)</summary>
        public FontInfo2 Font;

        /// <summary>"themeFont"</summary>
        public string ThemeFont;

        /// <summary>"formatter"</summary>
        public CellFormatWrapper Formatter;

        /// <summary>"borderLeft"</summary>
        public BorderSide BorderLeft;

        /// <summary>"borderTop"</summary>
        public BorderSide BorderTop;

        /// <summary>"borderRight"</summary>
        public BorderSide BorderRight;

        /// <summary>"borderBottom"</summary>
        public BorderSide BorderBottom;

        /// <summary>"diagonalUp"</summary>
        public BorderSide DiagonalUp;

        /// <summary>"diagonalDown"</summary>
        public BorderSide DiagonalDown;

        /// <summary>"locked"</summary>
        public bool? Locked;

        /// <summary>"textIndent"</summary>
        public double? TextIndent;

        /// <summary>"hidden"</summary>
        public bool? Hidden;

        /// <summary>"wordWrap"</summary>
        public bool? WordWrap;

        /// <summary>"showEllipsis"</summary>
        public bool? ShowEllipsis;

        /// <summary>"shrinkToFit"</summary>
        public bool? ShrinkToFit;

        /// <summary>"isVerticalText"</summary>
        public bool? IsVerticalText;

        /// <summary>"backgroundImage"</summary>
        public string BackgroundImage;

        /// <summary>"backgroundImageLayout"</summary>
        public int? BackgroundImageLayout;

        /// <summary>"cellType"</summary>
        public CellStyle CellType;

        /// <summary>"tabStop"</summary>
        public bool? TabStop;

        /// <summary>"name"</summary>
        public string Name;

        /// <summary>"parentName"</summary>
        public string ParentName;

        /// <summary>"textDecoration"</summary>
        public FontUnderlineKinds? TextDecoration;

        /// <summary>"decoration"</summary>
        public BorderSource Decoration;

        /// <summary>"cellButtons"</summary>
        public IReadOnlyList<CellButton> CellButtons;

        /// <summary>"dropDowns"</summary>
        public IReadOnlyList<CellDropDown> DropDowns;

        /// <summary>"imeMode"</summary>
        public int? ImeMode;

        /// <summary>"watermark"</summary>
        public string Watermark;

        /// <summary>"cellPadding"</summary>
        public string CellPadding;

        /// <summary>"labelOptions"</summary>
        public LabelOptions LabelOptions;

        /// <summary>"quotePrefix"</summary>
        public bool? QuotePrefix;

        /// <summary>"textOrientation"</summary>
        public double? TextOrientation;

        /// <summary>"applyFont"</summary>
        public bool? ApplyFont;

        /// <summary>"applyFill"</summary>
        public bool? ApplyFill;

        /// <summary>"applyAlignment"</summary>
        public bool? ApplyAlignment;

        /// <summary>"applyBorder"</summary>
        public bool? ApplyBorder;

        /// <summary>"applyProtection"</summary>
        public bool? ApplyProtection;

        /// <summary>"applyNumberFormat"</summary>
        public bool? ApplyNumberFormat;

    }

    /// <summary>The "FormatCacheInfo" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FormatCacheInfo
    {
        /// <summary>"formatCached"</summary>
        public string FormatCached;

        /// <summary>"customerCultureName"</summary>
        public string CustomerCultureName;

    }

    /// <summary>The "CultureFormatInfo" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CultureFormatInfo
    {
        /// <summary>"formatCached"</summary>
        public string FormatCached;

        /// <summary>"cultureName"</summary>
        public string CultureName;

        /// <summary>"typeName"</summary>
        public string TypeName;

        public Newtonsoft.Json.Linq.JObject adc;

    }

    /// <summary>The "CellFormatDetails" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CellFormatDetails : GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.IWorksheetStyleData
    {
        // A custom formatter's settings under the names the style converters give them (as
        // StyleConverter3 writes a formatter's style data): Name the cached format, Parent the
        // culture, Category the type, Properties its other options, Owner the customer culture.
        public string Name { get => FormatCached; set => FormatCached = value; }

        public string Parent { get => CultureName; set => CultureName = value; }

        public string Category { get => TypeName; set => TypeName = value; }

        public Newtonsoft.Json.Linq.JObject Properties { get => adc; set => adc = value; }

        public string Owner { get => CustomerCultureName; set => CustomerCultureName = value; }

        /// <summary>"customerCultureName"</summary>
        public string CustomerCultureName;

        /// <summary>"cultureName"</summary>
        public string CultureName;

        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"formatCached"</summary>
        public string FormatCached;

        public Newtonsoft.Json.Linq.JObject adc;

    }

    /// <summary>The "BorderSide" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BorderSide
    {
        /// <summary>"color"</summary>
        public string Color;

        /// <summary>"style"</summary>
        public int? Style;

    }

    /// <summary>The "LinearGradient2" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class LinearGradient2
    {
        /// <summary>"degree"</summary>
        public double? Degree;

        /// <summary>"stops"</summary>
        public IReadOnlyList<GradientStop2> Stops;

    }

    /// <summary>The "RectGradient" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class RectGradient
    {
        /// <summary>"type"</summary>
        public string Type;

        /// <summary>"left"</summary>
        public double? Left;

        /// <summary>"right"</summary>
        public double? Right;

        /// <summary>"top"</summary>
        public double? Top;

        /// <summary>"bottom"</summary>
        public double? Bottom;

        /// <summary>"stops"</summary>
        public IReadOnlyList<GradientStop2> Stops;

    }

    /// <summary>The "TextValuePair" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class TextValuePair
    {
        /// <summary>"text"</summary>
        public string Text;

        /// <summary>"value"</summary>
        public BoxSizeInfo Value;

    }

    /// <summary>The "FormatEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FormatEditor
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"format"</summary>
        public string Format;

    }

    /// <summary>The "BorderItem" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BorderItem
    {
        /// <summary>"pattern"</summary>
        public string Pattern;

        /// <summary>"placeholder"</summary>
        public string Placeholder;

        /// <summary>"excludeLiteral"</summary>
        public int? ExcludeLiteral;

        /// <summary>"excludePlaceholder"</summary>
        public int? ExcludePlaceholder;

        /// <summary>"cornerFold"</summary>
        public CornerFold2 CornerFold;

        /// <summary>"icons"</summary>
        public IReadOnlyList<IconImage> Icons;

        /// <summary>"formatCached"</summary>
        public string FormatCached;

        /// <summary>"cultureName"</summary>
        public string CultureName;

        /// <summary>"typeName"</summary>
        public string TypeName;

        public Newtonsoft.Json.Linq.JObject adc;

        /// <summary>The decoration the item holds when it is a cell format's decoration (CellFormat.Decoration).</summary>
        public BorderSource d;

        /// <summary>The input mask the item holds when it is a cell format's mask (CellFormat.Mask).</summary>
        public BorderStyleEntry g;

    }

    /// <summary>The "BorderStyleEntry" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BorderStyleEntry
    {
        /// <summary>"pattern"</summary>
        public string Pattern;

        /// <summary>"placeholder"</summary>
        public string Placeholder;

        /// <summary>"excludeLiteral"</summary>
        public bool? ExcludeLiteral;

        /// <summary>"excludePlaceholder"</summary>
        public bool? ExcludePlaceholder;

        /// <summary>A copy of the mask (a cell style's copy takes one of each).</summary>
        public BorderStyleEntry Clone() => (BorderStyleEntry)this.MemberwiseClone();
    }

    /// <summary>The "BorderSource" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BorderSource
    {
        /// <summary>"cornerFold"</summary>
        public CornerFold2 CornerFold;

        /// <summary>"icons"</summary>
        public IReadOnlyList<IconImage> Icons;

        public CornerFold2 Alignment { get => CornerFold; set => CornerFold = value; }

        public IReadOnlyList<IconImage> Borders { get => Icons; set => Icons = value; }

        /// <summary>A copy of the decoration (its corner fold and icon list are shared; the style copy does not change them).</summary>
        public BorderSource Clone() => (BorderSource)this.MemberwiseClone();
    }

    /// <summary>The "DateCellType" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DateCellType
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"forStartDate"</summary>
        public int? ForStartDate;

    }

    /// <summary>The "GanttBarStyle" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class GanttBarStyle
    {
        /// <summary>"typeName"</summary>
        public string TypeName;

        /// <summary>"marginTop"</summary>
        public double? MarginTop;

        /// <summary>"marginBottom"</summary>
        public double? MarginBottom;

        /// <summary>"backColor"</summary>
        public string BackColor;

        /// <summary>"topTierTextStyle"</summary>
        public TextStyle TopTierTextStyle;

        /// <summary>"middleTierTextStyle"</summary>
        public TextStyle MiddleTierTextStyle;

        /// <summary>"bottomTierTextStyle"</summary>
        public TextStyle BottomTierTextStyle;

        /// <summary>"allowDragScroll"</summary>
        public bool? AllowDragScroll;

    }

    /// <summary>The "DefaultStyleValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DefaultStyleValue
    {
        public CellStyleData c;

        public int? d;

    }

    /// <summary>The "BackColorValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BackColorValue
    {
        public string c;

        public GradientFill d;

    }

    /// <summary>The "GradientTypeValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class GradientTypeValue
    {
        /// <summary>the pattern of a pattern fill (its number in the JSON)</summary>
        public FillPatternKind? c;

        public string d;

    }

    /// <summary>The "DateTimeValue" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DateTimeValue
    {
        public DateRange d;

        public string c;

    }

    /// <summary>The "StyleLink" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class StyleLink
    {
        public IReadOnlyList<string> b;

    }

    /// <summary>The "CellStyleEntry" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CellStyleEntry
    {
        public IReadOnlyList<CellItem> b;

    }
}

namespace GrapeCity.Documents.Excel.AutoIo.WorksheetStyles
{
    using GrapeCity.Documents.Excel.AutoIo.Styles;

    /// <summary>The "CellFormatWrapper" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CellFormatWrapper
    {
        public string c;

        public CellFormatDetails d;

        /// <summary>The format code (c), when the format is one.</summary>
        public string Code { get => c; set => c = value; }

        /// <summary>The custom formatter (d), when the format is one.</summary>
        public CellFormatDetails Details { get => d; set => d = value; }

    }

    /// <summary>The "GradientFill" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class GradientFill
    {
        /// <summary>"patternColor"</summary>
        public string PatternColor;

        /// <summary>"backgroundColor"</summary>
        public string BackgroundColor;

        /// <summary>"degree"</summary>
        public double? Degree;

        /// <summary>"left"</summary>
        public double? Left;

        /// <summary>"right"</summary>
        public double? Right;

        /// <summary>"top"</summary>
        public double? Top;

        /// <summary>"bottom"</summary>
        public double? Bottom;

        /// <summary>"stops"</summary>
        public IReadOnlyList<GradientStop2> Stops;

        /// <summary>"type"</summary>
        public GradientTypeValue Type;

    }
}
