/*
 * Declares internal enums and two small structs that describe cell styling, borders, colors,
 * fills, fonts, conditional formats and template cells. Most [Flags] enums pair power-of-two
 * members with an All value equal to their sum, so masks combine with | and are tested with &;
 * StyleTargets and CellFlags have no All member. BorderPartFlags, ColorKind and ColorComponents
 * are byte-backed, so their members must stay within 0 to 255. ToolState and PatternType2 use
 * non-contiguous explicit values, so neither can serve directly as an array index.
 */
namespace GrapeCity.Documents.Excel
{
    using System;

    /// <summary>
    /// There is no All member; OR-ing all five targets gives 1+2+4+8+16 = 31.
    /// </summary>
    [Flags]
    internal enum StyleTargets
    {
        None = 0,
        CellStyle = 1,
        NameStyle = 2,
        RowStyle = 4,
        ColumnStyle = 8,
        DefaultStyle = 16,
    }

    /// <summary>
    /// Values run from 0 to 8 with NOTSUPPORT last. JPG and JPEG are separate members with distinct
    /// values, so a switch must handle both.
    /// </summary>
    internal enum ImageFormat
    {
        PNG = 0,
        JPG = 1,
        JPEG = 2,
        GIF = 3,
        ICO = 4,
        SVG = 5,
        EMF = 6,
        WMF = 7,
        NOTSUPPORT = 8,
    }

    /// <summary>
    /// Values are 0, 1, 2 and 4, with no member at 3. An int cast to this type is not checked, so
    /// Enum.IsDefined is needed to reject a value such as 3.
    /// </summary>
    internal enum ToolState
    {
        disabled = 0,
        auto = 1,
        inactive = 2,
        active = 4,
    }

    internal enum KanaConversion
    {
        halfwidthKatakana = 0,
        fullwidthKatakana = 1,
        Hiragana = 2,
        noConversion = 3,
    }

    internal enum TextJustification
    {
        noControl = 0,
        left = 1,
        center = 2,
        distributed = 3,
    }

    /// <summary>
    /// All is 511, the sum of the nine flags from 1 to 256; for example, WrapText | Indent is 12.
    /// </summary>
    [Flags]
    internal enum AlignmentProperties
    {
        None = 0,
        HAlignment = 1,
        VAlignment = 2,
        Indent = 4,
        WrapText = 8,
        ShrinkToFit = 16,
        TextRotation = 32,
        ReadingOrder = 64,
        JustifyLastLine = 128,
        RelativeIndent = 256,
        All = 511,
    }

    /// <summary>
    /// All is 1023, which is 2^10 − 1, so it includes Outline (512) and every diagonal bit, not
    /// just the edges; Left | Right | Top | Bottom alone is 15.
    /// </summary>
    [Flags]
    internal enum BorderSides
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        Horizontal = 16,
        Vertical = 32,
        Diagonal = 64,
        DiagonalDown = 128,
        DiagonalUp = 256,
        Outline = 512,
        All = 1023,
    }

    /// <summary>
    /// Byte-backed flags where Color | Style equals All (3).
    /// </summary>
    [Flags]
    internal enum BorderPartFlags : byte
    {
        None = 0,
        Color = 1,
        Style = 2,
        All = 3,
    }

    internal enum BorderLineStyle2
    {
        None = 0,
        GridLine = 1,
        Hair = 2,
        DashDotDot = 3,
        DashDot = 4,
        Dotted = 5,
        Dashed = 6,
        Thin = 7,
        MediumDashDotDot = 8,
        SlantDashDot = 9,
        MediumDashDot = 10,
        MediumDashed = 11,
        Medium = 12,
        Thick = 13,
        Double = 14,
    }

    internal enum ColorKind : byte
    {
        None = 0,
        Auto = 1,
        RGB = 2,
        Index = 3,
        Theme = 4,
    }

    /// <summary>
    /// Byte-backed; ColorType | Value | Tint gives All (7).
    /// </summary>
    [Flags]
    internal enum ColorComponents : byte
    {
        None = 0,
        ColorType = 1,
        Value = 2,
        Tint = 4,
        All = 7,
    }

    /// <summary>
    /// All is 15, the sum of the four kinds.
    /// </summary>
    [Flags]
    internal enum ConditionalFormatKinds
    {
        None = 0,
        Style = 1,
        DataBar = 2,
        IconSet = 4,
        HideText = 8,
        All = 15,
    }

    /// <summary>
    /// Values run contiguously from 0 to 21 but are not grouped by icon count: Icon3Stars,
    /// Icon3Triangles and Icon5Boxes follow the Icon5 members, so a numeric range can't tell how
    /// many icons a set has.
    /// </summary>
    internal enum IconSetType2
    {
        CustomSet = 0,
        Icon3Arrows = 1,
        Icon3ArrowsGray = 2,
        Icon3Flags = 3,
        Icon3TrafficLights1 = 4,
        Icon3TrafficLights2 = 5,
        Icon3Signs = 6,
        Icon3Symbols = 7,
        Icon3Symbols2 = 8,
        Icon4Arrows = 9,
        Icon4ArrowsGray = 10,
        Icon4RedToBlack = 11,
        Icon4Rating = 12,
        Icon4TrafficLights = 13,
        Icon5Arrows = 14,
        Icon5ArrowsGray = 15,
        Icon5Rating = 16,
        Icon5Quarters = 17,
        Icon3Stars = 18,
        Icon3Triangles = 19,
        Icon5Boxes = 20,
        IconNoIcons = 21,
    }

    /// <summary>
    /// A mutable struct with public fields, so assignment copies both fields and changing the copy
    /// leaves the source unchanged.
    /// </summary>
    internal struct IconSetSpec
    {
        public IconSetType2 Icon;
        public int IconIndex;
    }

    internal enum ReadingDirection
    {
        Context = 0,
        RightToLeft = 1,
        LeftToRight = 2,
    }

    internal enum CenterMode
    {
        Automatic = 0,
        None = 1,
        Middle = 2,
    }

    /// <summary>
    /// All is 7, the sum of the three parts.
    /// </summary>
    [Flags]
    internal enum FillParts
    {
        None = 0,
        Foreground = 1,
        Background = 2,
        PatterType = 4,
        All = 7,
    }

    /// <summary>
    /// All is 127, which is 2^7 − 1 and covers all seven parts.
    /// </summary>
    [Flags]
    internal enum GradientParts
    {
        None = 0,
        Degree = 1,
        Left = 2,
        Right = 4,
        Top = 8,
        Bottom = 16,
        Stops = 32,
        FillType = 64,
        All = 127,
    }

    /// <summary>
    /// Values are explicit and mix negatives with small positives, so numeric order does not follow
    /// declaration order, and a lookup keyed by this enum can't be a plain zero-based array.
    /// </summary>
    internal enum PatternType2
    {
        None = 0,
        Solid = 1,
        MediumGray = -4125,
        DarkGray = -4126,
        LightGray = -4124,
        DarkHorizontal = -4128,
        DarkVertical = -4166,
        DarkDown = -4121,
        DarkUp = -4162,
        DarkGrid = 3,
        DarkTrellis = 10,
        LightHorizontal = 11,
        LightVertical = 12,
        LightDown = 13,
        LightUp = 14,
        LightGrid = 15,
        LightTrellis = 16,
        Gray125 = 17,
        Gray0625 = 18,
    }

    [Flags]
    internal enum ColorStopFlags
    {
        None = 0,
        Position = 1,
        Color = 2,
        All = 3,
    }

    /// <summary>
    /// All is 32767, which is 2^15 − 1 and covers the fifteen flags; for example, Bold | Italic is
    /// 192.
    /// </summary>
    [Flags]
    internal enum FontProperties
    {
        None = 0,
        Color = 1,
        Size = 2,
        Name = 4,
        Family = 8,
        CharSet = 16,
        Scheme = 32,
        Bold = 64,
        Italic = 128,
        Underline = 256,
        Strike = 512,
        VertAlign = 1024,
        Shadow = 2048,
        Outline = 4096,
        Condense = 8192,
        Extend = 16384,
        All = 32767,
    }

    /// <summary>
    /// NotSet is 0, so default(FontStrikeMode) is NotSet, which differs from None (2).
    /// </summary>
    internal enum FontStrikeMode
    {
        NotSet = 0,
        Strike = 1,
        None = 2,
    }

    internal enum ScriptPosition
    {
        Baseline = 0,
        Superscript = 1,
        Subscript = 2,
    }

    /// <summary>
    /// All is 3, which is Hidden | Locked.
    /// </summary>
    [Flags]
    internal enum ProtectionFlags
    {
        None = 0,
        Hidden = 1,
        Locked = 2,
        All = 3,
    }

    /// <summary>
    /// All is 255, the sum of eight flags; for example, Font | Border | Alignment is 13.
    /// </summary>
    [Flags]
    internal enum StyleParts
    {
        None = 0,
        Font = 1,
        Fill = 2,
        Border = 4,
        Alignment = 8,
        Protection = 16,
        FormatCode = 32,
        QuotePrefix = 64,
        CellControl = 128,
        All = 255,
    }

    /// <summary>
    /// Not [Flags]: values run contiguously from 0 to 18, so combined positions such as LeftRight
    /// or AllInside are their own members rather than OR-ed bits.
    /// </summary>
    internal enum CellAnchor
    {
        LeftTop = 0,
        LeftMiddle = 1,
        LeftBottom = 2,
        CenterTop = 3,
        CenterMiddel = 4,
        CenterBottom = 5,
        RightTop = 6,
        RightMiddle = 7,
        RightBottom = 8,
        Left = 9,
        Center = 10,
        Right = 11,
        Top = 12,
        Middle = 13,
        Bottom = 14,
        LeftRight = 15,
        TopBottom = 16,
        AllInside = 17,
        AllOutSide = 18,
    }

    /// <summary>
    /// A mutable struct, so assignment copies every field. default(RichTextRun2) has a null Text,
    /// zero StartIndex, Length and FontSize, and false for both bools.
    /// </summary>
    internal struct RichTextRun2
    {
        public string Text;
        public int StartIndex;
        public int Length;
        public bool IsBold;
        public bool IsItalic;
        public int FontSize;
    }

    internal enum ThemeName
    {
        OfficeTheme = 0,
        Badge = 1,
        Banded = 2,
        Basis = 3,
        Berlin = 4,
        Celestial = 5,
        Circuit = 6,
        Crop = 7,
        Damask = 8,
        Depth = 9,
        Dividend = 10,
        Droplet = 11,
        Facet = 12,
        Feathered = 13,
        Frame = 14,
        Gallery = 15,
        Headlines = 16,
        Integral = 17,
        IonBoardroom = 18,
        Ion = 19,
        MainEvent = 20,
        Mesh = 21,
        Metropolitan = 22,
        Organic = 23,
        Parcel = 24,
        Parallax = 25,
        Quotable = 26,
        Retrospect = 27,
        Savon = 28,
        Slate = 29,
        Slice = 30,
        VaporTrail = 31,
        View = 32,
        Wisp = 33,
        WoodType = 34,
        Office2013 = 35,
        Office2007 = 36,
        Default = 37,
        Apex = 38,
        Aspect = 39,
        Civic = 40,
        Concourse = 41,
        Equity = 42,
        Flow = 43,
        Foundry = 44,
        Median = 45,
        Metro = 46,
        Module = 47,
        Opulent = 48,
        Oriel = 49,
        Origin = 50,
        Paper = 51,
        Solstice = 52,
        Technic = 53,
        Trek = 54,
        Urban = 55,
        Verve = 56,
    }

    internal enum ReferenceContext
    {
        Default = 0,
        CellLocationContext = 1,
        DataPathContext = 2,
        RangeOfParent = 3,
        Root = 4,
        Merge = 5,
        IntersectedWithAnExistReport = 6,
    }

    /// <summary>
    /// ushort-backed flags whose ten members run from 1 to 512 and sum to 1023, leaving six higher
    /// bits, up to 32768, still free.
    /// </summary>
    [Flags]
    internal enum CellFlags : ushort
    {
        None = 0,
        LockClone = 1,
        LockResize = 2,
        LockResizeForDerived = 4,
        LockOffset = 8,
        IsExpanded = 16,
        MergedCell = 32,
        ShouldSkipMerge = 64,
        Pagebreak = 128,
        IsInlineTemplate = 256,
        ValueTypeIsFormula = 512,
    }

    internal enum ElementKind
    {
        Text = 0,
        DataField = 1,
        Function = 2,
        Expression = 3,
        Image = 4,
        Root = 5,
    }

    /// <summary>
    /// The way a template cell expands: down (V), across (H) or not at all.
    /// </summary>
    internal enum ExpansionDirection
    {
        /// <summary>
        /// V is 0, so default(ExpansionDirection) is V, not None.
        /// </summary>
        V = 0,
        H = 1,
        None = 2,
    }

    internal enum ParserMode
    {
        Default = 0,
        Excel = 1,
    }

    /// <summary>
    /// Asc is 0, so an unassigned SortOrder2 reads as Asc rather than None.
    /// </summary>
    internal enum SortOrder2
    {
        Asc = 0,
        Desc = 1,
        None = 2,
    }

    internal enum CellContentKind
    {
        Value = 0,
        Formula = 1,
    }

    /// <summary>
    /// Number is 0, so default(ValueKind2) is Number.
    /// </summary>
    internal enum ValueKind2
    {
        Number = 0,
        String = 1,
        Bool = 2,
        Formula = 3,
        Error = 4,
        Object = 5,
    }
}
