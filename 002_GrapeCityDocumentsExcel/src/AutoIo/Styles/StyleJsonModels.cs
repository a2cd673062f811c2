using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;

    /// <summary>The "LosslessStyleHolder" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class LosslessStyleHolder
    {
        /// <summary>"lossless"</summary>
        public DefaultStyleHolder b;

    }

    /// <summary>The "DefaultStyleHolder" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DefaultStyleHolder
    {
        /// <summary>"defaultStyle"</summary>
        public DefaultStyleValue b;

    }

    /// <summary>The "CellStyleData" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CellStyleData
    {
        public BackColorValue @as;

        /// <summary>whether "backColor" is written even when unset (as an explicit null)</summary>
        public bool at;

        /// <summary>"foreColor"</summary>
        public string au;

        /// <summary>"hAlign"</summary>
        public HorizontalAlignment2? av;

        /// <summary>"vAlign"</summary>
        public VerticalAlignment2? aw;

        /// <summary>"font" (a font text in the JSON)</summary>
        public FontInfo2 ax;

        /// <summary>"themeFont"</summary>
        public string ay;

        /// <summary>"formatter"</summary>
        public CellFormatWrapper az;

        /// <summary>"borderLeft"</summary>
        public BorderSide ba;

        /// <summary>"borderTop"</summary>
        public BorderSide bb;

        /// <summary>"borderRight"</summary>
        public BorderSide bc;

        /// <summary>"borderBottom"</summary>
        public BorderSide bd;

        /// <summary>"diagonalUp"</summary>
        public BorderSide be;

        /// <summary>"diagonalDown"</summary>
        public BorderSide bf;

        /// <summary>"locked"</summary>
        public bool? bg;

        /// <summary>"textIndent"</summary>
        public double? bh;

        /// <summary>"hidden"</summary>
        public bool? bj;

        /// <summary>"wordWrap"</summary>
        public bool? bi;

        /// <summary>"showEllipsis"</summary>
        public bool? bk;

        /// <summary>"shrinkToFit"</summary>
        public bool? bl;

        /// <summary>"isVerticalText"</summary>
        public bool? bm;

        /// <summary>"backgroundImage"</summary>
        public string bn;

        /// <summary>"backgroundImageLayout"</summary>
        public int? bo;

        /// <summary>"cellType"</summary>
        public CellStyle bp;

        /// <summary>"tabStop"</summary>
        public bool? bq;

        /// <summary>"name"</summary>
        public string br;

        /// <summary>"parentName"</summary>
        public string bs;

        /// <summary>"textDecoration"</summary>
        public FontUnderlineKinds? bt;

        /// <summary>"decoration"</summary>
        public BorderSource bu;

        /// <summary>"cellButtons"</summary>
        public IReadOnlyList<CellButton> cc;

        /// <summary>"dropDowns"</summary>
        public IReadOnlyList<CellDropDown> cd;

        /// <summary>"imeMode"</summary>
        public int? bw;

        /// <summary>"watermark"</summary>
        public string bx;

        /// <summary>"cellPadding"</summary>
        public string by;

        /// <summary>"labelOptions"</summary>
        public LabelOptions bz;

        /// <summary>"quotePrefix"</summary>
        public bool? ca;

        /// <summary>"textOrientation"</summary>
        public double? cb;

        /// <summary>"applyFont"</summary>
        public bool? ce;

        /// <summary>"applyFill"</summary>
        public bool? cf;

        /// <summary>"applyAlignment"</summary>
        public bool? cg;

        /// <summary>"applyBorder"</summary>
        public bool? ch;

        /// <summary>"applyProtection"</summary>
        public bool? ci;

        /// <summary>"applyNumberFormat"</summary>
        public bool? cj;

    }

    /// <summary>The "FormatCacheInfo" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FormatCacheInfo
    {
        /// <summary>"formatCached"</summary>
        public string c;

        /// <summary>"customerCultureName"</summary>
        public string d;

    }

    /// <summary>The "CultureFormatInfo" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CultureFormatInfo
    {
        /// <summary>"formatCached"</summary>
        public string acz;

        /// <summary>"cultureName"</summary>
        public string ada;

        /// <summary>"typeName"</summary>
        public string adb;

        public Newtonsoft.Json.Linq.JObject adc;

    }

    /// <summary>The "CellFormatDetails" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class CellFormatDetails : GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.IWorksheetStyleData
    {
        // A custom formatter's settings under the names the style converters give them (as
        // StyleConverter3 writes a formatter's style data): Name the cached format, Parent the
        // culture, Category the type, Properties its other options, Owner the customer culture.
        public string Name { get => acz; set => acz = value; }

        public string Parent { get => ada; set => ada = value; }

        public string Category { get => adb; set => adb = value; }

        public Newtonsoft.Json.Linq.JObject Properties { get => adc; set => adc = value; }

        public string Owner { get => c; set => c = value; }

        /// <summary>"customerCultureName"</summary>
        public string c;

        /// <summary>"cultureName"</summary>
        public string ada;

        /// <summary>"typeName"</summary>
        public string adb;

        /// <summary>"formatCached"</summary>
        public string acz;

        public Newtonsoft.Json.Linq.JObject adc;

    }

    /// <summary>The "BorderSide" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BorderSide
    {
        /// <summary>"color"</summary>
        public string c;

        /// <summary>"style"</summary>
        public int? d;

    }

    /// <summary>The "LinearGradient2" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class LinearGradient2
    {
        /// <summary>"degree"</summary>
        public double? c;

        /// <summary>"stops"</summary>
        public IReadOnlyList<GradientStop2> d;

    }

    /// <summary>The "RectGradient" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class RectGradient
    {
        /// <summary>"type"</summary>
        public string g;

        /// <summary>"left"</summary>
        public double? h;

        /// <summary>"right"</summary>
        public double? i;

        /// <summary>"top"</summary>
        public double? j;

        /// <summary>"bottom"</summary>
        public double? k;

        /// <summary>"stops"</summary>
        public IReadOnlyList<GradientStop2> l;

    }

    /// <summary>The "TextValuePair" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class TextValuePair
    {
        /// <summary>"text"</summary>
        public string c;

        /// <summary>"value"</summary>
        public BoxSizeInfo d;

    }

    /// <summary>The "FormatEditor" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class FormatEditor
    {
        /// <summary>"typeName"</summary>
        public string c;

        /// <summary>"format"</summary>
        public string d;

    }

    /// <summary>The "BorderItem" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BorderItem
    {
        /// <summary>"pattern"</summary>
        public string h;

        /// <summary>"placeholder"</summary>
        public string i;

        /// <summary>"excludeLiteral"</summary>
        public int? j;

        /// <summary>"excludePlaceholder"</summary>
        public int? k;

        /// <summary>"cornerFold"</summary>
        public CornerFold2 e;

        /// <summary>"icons"</summary>
        public IReadOnlyList<IconImage> f;

        /// <summary>"formatCached"</summary>
        public string acz;

        /// <summary>"cultureName"</summary>
        public string ada;

        /// <summary>"typeName"</summary>
        public string adb;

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
        public string adr;

        /// <summary>"placeholder"</summary>
        public string ads;

        /// <summary>"excludeLiteral"</summary>
        public bool? adt;

        /// <summary>"excludePlaceholder"</summary>
        public bool? adu;

        /// <summary>A copy of the mask (a cell style's copy takes one of each).</summary>
        public BorderStyleEntry Clone() => (BorderStyleEntry)this.MemberwiseClone();
    }

    /// <summary>The "BorderSource" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class BorderSource
    {
        /// <summary>"cornerFold"</summary>
        public CornerFold2 ady;

        /// <summary>"icons"</summary>
        public IReadOnlyList<IconImage> adz;

        public CornerFold2 Alignment { get => ady; set => ady = value; }

        public IReadOnlyList<IconImage> Borders { get => adz; set => adz = value; }

        /// <summary>A copy of the decoration (its corner fold and icon list are shared; the style copy does not change them).</summary>
        public BorderSource Clone() => (BorderSource)this.MemberwiseClone();
    }

    /// <summary>The "DateCellType" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class DateCellType
    {
        /// <summary>"typeName"</summary>
        public string c;

        /// <summary>"forStartDate"</summary>
        public int? d;

    }

    /// <summary>The "GanttBarStyle" JSON object of the style files, field by field as the style serializer writes it.</summary>
    internal class GanttBarStyle
    {
        /// <summary>"typeName"</summary>
        public string i;

        /// <summary>"marginTop"</summary>
        public double? j;

        /// <summary>"marginBottom"</summary>
        public double? k;

        /// <summary>"backColor"</summary>
        public string l;

        /// <summary>"topTierTextStyle"</summary>
        public TextStyle m;

        /// <summary>"middleTierTextStyle"</summary>
        public TextStyle n;

        /// <summary>"bottomTierTextStyle"</summary>
        public TextStyle o;

        /// <summary>"allowDragScroll"</summary>
        public bool? p;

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
        public string f;

        /// <summary>"backgroundColor"</summary>
        public string g;

        /// <summary>"degree"</summary>
        public double? h;

        /// <summary>"left"</summary>
        public double? i;

        /// <summary>"right"</summary>
        public double? j;

        /// <summary>"top"</summary>
        public double? k;

        /// <summary>"bottom"</summary>
        public double? l;

        /// <summary>"stops"</summary>
        public IReadOnlyList<GradientStop2> m;

        /// <summary>"type"</summary>
        public GradientTypeValue n;

    }
}
