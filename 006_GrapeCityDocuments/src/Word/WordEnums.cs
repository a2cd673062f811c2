/*
 * Declares the value types of the Word namespace: enumerations plus two delegate types, with no
 * executable logic. Every value is given explicitly, so adding a member elsewhere shifts no other
 * number, while renumbering a member changes what any stored or cast integer means. NumberStyle
 * and PropertyFormat tie their members to strings through attributes. StylisticSets and
 * TableStyleOptions are Flags enums whose members combine bitwise. Most enums start at 0, so an
 * unassigned field reads as the first member; the exceptions are PaperTray, OMathScript,
 * OMathStyle and PresetShadowType.
 */
using System;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word
{
    /// <summary>
    /// Each member except Bullet, None and Custom carries a FieldName attribute with one or two
    /// switch names. The mapping is many-to-one: ARABIC tags both Decimal and DecimalZero, DBCHAR
    /// tags DecimalFullWidth and DecimalFullWidth2, and AIUEO and IROHA each tag a half-width and
    /// full-width pair. DBNUM, KANJINUM and CHINESENUM names also recur across the Japanese,
    /// Chinese, Taiwanese and Korean members, so going from a name back to a member can yield
    /// several candidates.
    /// </summary>
    public enum NumberStyle
    {
        [FieldName("ARABIC")]
        Decimal = 0,
        /// <summary>
        /// ROMAN here and roman below differ only in letter case, as do ALPHABETIC and alphabetic
        /// further on. Any comparison of these names must be case-sensitive to keep the upper and
        /// lower forms apart.
        /// </summary>
        [FieldName("ROMAN")]
        UpperRoman = 1,
        [FieldName("roman")]
        LowerRoman = 2,
        [FieldName("ALPHABETIC")]
        UpperLetter = 3,
        [FieldName("alphabetic")]
        LowerLetter = 4,
        [FieldName("ORDINAL")]
        Ordinal = 5,
        [FieldName("CARDTEXT")]
        CardinalText = 6,
        [FieldName("ORDTEXT")]
        OrdinalText = 7,
        [FieldName("HEX")]
        Hex = 8,
        [FieldName("CHICAGO")]
        Chicago = 9,
        /// <summary>
        /// Where two names are given, their order depends on the group. Japanese members list DBNUM
        /// first, Chinese and Taiwanese members list CHINESENUM first, and Korean members list
        /// KANJINUM first. The first name therefore differs by group even when the second one
        /// matches.
        /// </summary>
        [FieldName("DBNUM1", "KANJINUM1")]
        IdeographDigital = 10,
        [FieldName("DBNUM2", "KANJINUM2")]
        JapaneseCounting = 11,
        [FieldName("AIUEO")]
        Aiueo = 12,
        [FieldName("IROHA")]
        Iroha = 13,
        [FieldName("DBCHAR")]
        DecimalFullWidth = 14,
        [FieldName("SBCHAR")]
        DecimalHalfWidth = 15,
        [FieldName("DBNUM3", "KANJINUM3")]
        JapaneseLegal = 16,
        [FieldName("DBNUM4")]
        JapaneseDigitalTenThousand = 17,
        [FieldName("CIRCLENUM")]
        DecimalEnclosedCircle = 18,
        [FieldName("DBCHAR")]
        DecimalFullWidth2 = 19,
        [FieldName("AIUEO")]
        AiueoFullWidth = 20,
        [FieldName("IROHA")]
        IrohaFullWidth = 21,
        [FieldName("ARABIC")]
        DecimalZero = 22,
        /// <summary>
        /// Bullet has no FieldName attribute, so unlike its neighbours it has no switch name to map
        /// to.
        /// </summary>
        Bullet = 23,
        [FieldName("GANADA")]
        Ganada = 24,
        [FieldName("CHOSUNG")]
        Chosung = 25,
        [FieldName("GB1")]
        DecimalEnclosedFullstop = 26,
        [FieldName("GB2")]
        DecimalEnclosedParen = 27,
        [FieldName("GB3")]
        DecimalEnclosedCircleChinese = 28,
        [FieldName("GB4")]
        IdeographEnclosedCircle = 29,
        [FieldName("ZODIAC1")]
        IdeographTraditional = 30,
        [FieldName("ZODIAC2")]
        IdeographZodiac = 31,
        [FieldName("ZODIAC3")]
        IdeographZodiacTraditional = 32,
        [FieldName("CHINESENUM1", "KANJINUM1")]
        TaiwaneseCounting = 33,
        [FieldName("CHINESENUM2", "KANJINUM2")]
        IdeographLegalTraditional = 34,
        [FieldName("CHINESENUM3", "KANJINUM3")]
        TaiwaneseCountingThousand = 35,
        [FieldName("DBNUM4")]
        TaiwaneseDigital = 36,
        [FieldName("CHINESENUM1", "KANJINUM1")]
        ChineseCounting = 37,
        [FieldName("CHINESENUM2", "KANJINUM2")]
        ChineseLegalSimplified = 38,
        [FieldName("CHINESENUM3", "KANJINUM2")]
        ChineseCountingThousand = 39,
        [FieldName("KANJINUM1", "DBNUM1")]
        KoreanDigital = 40,
        [FieldName("KANJINUM2", "DBNUM2")]
        KoreanCounting = 41,
        [FieldName("KANJINUM3", "DBNUM3")]
        KoreanLegal = 42,
        [FieldName("DBNUM4")]
        KoreanDigital2 = 43,
        [FieldName("VIETCARDTEXT")]
        VietnameseCounting = 44,
        /// <summary>
        /// RussianLower and RussianUpper reuse the names of LowerLetter and UpperLetter, so the
        /// name alone does not tell the two pairs apart.
        /// </summary>
        [FieldName("alphabetic")]
        RussianLower = 45,
        [FieldName("ALPHABETIC")]
        RussianUpper = 46,
        None = 47,
        [FieldName("ARABICDASH")]
        NumberInDash = 48,
        [FieldName("HEBREW1")]
        Hebrew1 = 49,
        [FieldName("HEBREW2")]
        Hebrew2 = 50,
        [FieldName("ARABICALPHA")]
        ArabicAlpha = 51,
        [FieldName("ARABICABJAD")]
        ArabicAbjad = 52,
        [FieldName("HINDILETTER1")]
        HindiVowels = 53,
        [FieldName("HINDILETTER2")]
        HindiConsonants = 54,
        [FieldName("HINDIARABIC")]
        HindiNumbers = 55,
        [FieldName("HINDICARDTEXT")]
        HindiCounting = 56,
        [FieldName("THAILETTER")]
        ThaiLetters = 57,
        [FieldName("THAIARABIC")]
        ThaiNumbers = 58,
        [FieldName("THAICARDTEXT")]
        ThaiCounting = 59,
        [FieldName("BAHTTEXT")]
        BahtText = 60,
        [FieldName("DOLLARTEXT")]
        DollarText = 61,
        /// <summary>
        /// Values run without gaps from 0 to 62. A cast integer is therefore a named member exactly
        /// when it lies in that range; 63, for example, names nothing.
        /// </summary>
        Custom = 62,
    }

    /// <summary>
    /// Before is 0, so it is the value of an unassigned field of this type.
    /// </summary>
    public enum OMathBreakBinaryOperator
    {
        Before = 0,
        After = 1,
        Repeat = 2,
    }

    public enum OMathBreakBinarySubtraction
    {
        MinusMinus = 0,
        MinusPlus = 1,
        PlusMinus = 2,
    }

    /// <summary>
    /// The 47 members are numbered 0 to 46 with no gaps, so the range check for a cast integer is 0
    /// to 46.
    /// </summary>
    public enum OMathBuiltInEquation
    {
        AreaOfCircle = 0,
        BinomialTheorem = 1,
        ExpansionOfSum = 2,
        FourierSeries = 3,
        PythagoreanTheorem = 4,
        QuadraticFormula = 5,
        TaylorExpansion = 6,
        TrigIdentity1 = 7,
        TrigIdentity2 = 8,
        AcceleratedMotion = 9,
        CompoundInterest = 10,
        FirstOrderLogic = 11,
        GaussianIntegral = 12,
        ModeLockingIntegral = 13,
        Rotation = 14,
        AbsoluteValue = 15,
        DistributiveLaw = 16,
        FirstLawOfExponents = 17,
        FirstPropertyOfRadicals = 18,
        FractionAddition = 19,
        FractionMultiplication = 20,
        FractionExponents = 21,
        Limit = 22,
        NegativeExponent = 23,
        PolynomialExpansion = 24,
        PowerOfPower = 25,
        PowerOfQuotient = 26,
        ProductOfSumAndDifference = 27,
        SecondLawOfExponents = 28,
        Transitivity = 29,
        LaplacianInCartesianAndSphe = 30,
        AreaOfTriangle = 31,
        SurfaceAreaOfSphere = 32,
        VolumeOfSphere = 33,
        CauchyIntegral = 34,
        DivegrenceTheorem = 35,
        GammaFunction = 36,
        StokesTheorem = 37,
        TripleScalarProduct = 38,
        VectorRelation = 39,
        NewtonLawOfGravitation = 40,
        NewtonSecondLaw = 41,
        PlasmaDispersion = 42,
        TaylorSeries = 43,
        DeMoivreTheorem = 44,
        TrigIdentity3 = 45,
        TrigIdentity4 = 46,
    }

    /// <summary>
    /// Superscript is 1 and Subscript is 2 here, but in OMathStructType they are 0 and 1.
    /// Converting between the two enums by number therefore maps Superscript to Subscript.
    /// </summary>
    public enum OMathElementType
    {
        Base = 0,
        Superscript = 1,
        Subscript = 2,
        Degree = 3,
        Numerator = 4,
        Denominator = 5,
        FunctionName = 6,
        Limit = 7,
        Item = 8,
        Cell = 9,
    }

    /// <summary>
    /// Bar is 0 and is the default of an unassigned field.
    /// </summary>
    public enum OMathFractionType
    {
        Bar = 0,
        Skewed = 1,
        Linear = 2,
        NoBar = 3,
    }

    /// <summary>
    /// Center is 1 and Right is 2 here, while OMathJustification uses Right = 1 and Center = 2.
    /// Casting one enum to the other by number swaps the two.
    /// </summary>
    public enum OMathHorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    /// <summary>
    /// CenterGroup is 3 and has no counterpart in OMathHorizontalAlignment, which stops at 2.
    /// </summary>
    public enum OMathJustification
    {
        Left = 0,
        Right = 1,
        Center = 2,
        CenterGroup = 3,
    }

    public enum OMathLimitLocation
    {
        UnderOver = 0,
        SubscriptSuperscript = 1,
    }

    public enum OMathMode
    {
        Inline = 0,
        Display = 1,
    }

    /// <summary>
    /// None is -1, below the 0-to-5 range. An unassigned field of this type is 0, which reads as
    /// Roman, not as None.
    /// </summary>
    public enum OMathScript
    {
        None = -1,
        Roman = 0,
        Script = 1,
        Fraktur = 2,
        DoubleStruck = 3,
        SansSerif = 4,
        Monospace = 5,
    }

    public enum OMathShapeDelimiter
    {
        Centered = 0,
        Match = 1,
    }

    /// <summary>
    /// Values 0 to 4. Single is the default; Exactly and Multiple follow the three named spacings.
    /// </summary>
    public enum OMathSpacingRule
    {
        Single = 0,
        OneAndHalf = 1,
        Double = 2,
        Exactly = 3,
        Multiple = 4,
    }

    /// <summary>
    /// The 19 members are numbered 0 to 18 with no gaps. Superscript and Subscript take different
    /// numbers than in OMathElementType.
    /// </summary>
    public enum OMathStructType
    {
        Superscript = 0,
        Subscript = 1,
        SubSuperscript = 2,
        PreSubSuperscript = 3,
        Nary = 4,
        Radical = 5,
        Phantom = 6,
        Accent = 7,
        Bar = 8,
        BorderBox = 9,
        Box = 10,
        Fraction = 11,
        Function = 12,
        GroupCharacter = 13,
        LimitLower = 14,
        LimitUpper = 15,
        Delimiter = 16,
        EquationArray = 17,
        Matrix = 18,
    }

    /// <summary>
    /// None is -1, as in OMathScript, so the default value 0 reads as Plain. The type has no Flags
    /// attribute, yet Bold (1) OR Italic (2) gives 3, which is the value of BoldItalic.
    /// </summary>
    internal enum OMathStyle
    {
        None = -1,
        Plain = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    /// <summary>
    /// Bottom is 2 here but 1 in OMathVerticalJustification, which has no Center. Values of the two
    /// types are not interchangeable by number.
    /// </summary>
    public enum OMathVerticalAlignment
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }

    public enum OMathVerticalJustification
    {
        Top = 0,
        Bottom = 1,
    }

    /// <summary>
    /// Delegate type that takes a Uri, an id string and a uri string, and returns a Uri.
    /// </summary>
    public delegate Uri OnLoadInvalidUriHandler(Uri partUri, string id, string uri);

    /// <summary>
    /// Counterpart delegate type that takes a single Uri and returns a Uri.
    /// </summary>
    public delegate Uri OnSaveInvalidUriHandler(Uri address);

    /// <summary>
    /// Each level's number is its level minus one, so Level3 is 2 and Level9 is 8. BodyText follows
    /// at 9, after the nine heading levels.
    /// </summary>
    public enum OutlineLevel
    {
        Level1 = 0,
        Level2 = 1,
        Level3 = 2,
        Level4 = 3,
        Level5 = 4,
        Level6 = 5,
        Level7 = 6,
        Level8 = 7,
        Level9 = 8,
        BodyText = 9,
    }

    /// <summary>
    /// AllPages is 0, so it is what an unassigned field of this type holds.
    /// </summary>
    public enum PageBorderAppliesTo
    {
        AllPages = 0,
        FirstPage = 1,
        OtherPages = 2,
    }

    public enum PageBorderOffsetFrom
    {
        PageEdge = 0,
        Text = 1,
    }

    public enum PageOrientation
    {
        Portrait = 0,
        Landscape = 1,
    }

    /// <summary>
    /// The 42 members are plain positions 0 to 41, ending with PaperCustom. A cast integer names a
    /// size only when it falls in that range.
    /// </summary>
    public enum PaperSize
    {
        Paper10x14 = 0,
        Paper11x17 = 1,
        PaperLetter = 2,
        PaperLetterSmall = 3,
        PaperLegal = 4,
        PaperExecutive = 5,
        PaperA3 = 6,
        PaperA4 = 7,
        PaperA4Small = 8,
        PaperA5 = 9,
        PaperB4 = 10,
        PaperB5 = 11,
        PaperCSheet = 12,
        PaperDSheet = 13,
        PaperESheet = 14,
        PaperFanfoldLegalGerman = 15,
        PaperFanfoldStdGerman = 16,
        PaperFanfoldUS = 17,
        PaperFolio = 18,
        PaperLedger = 19,
        PaperNote = 20,
        PaperQuarto = 21,
        PaperStatement = 22,
        PaperTabloid = 23,
        PaperEnvelope9 = 24,
        PaperEnvelope10 = 25,
        PaperEnvelope11 = 26,
        PaperEnvelope12 = 27,
        PaperEnvelope14 = 28,
        PaperEnvelopeB4 = 29,
        PaperEnvelopeB5 = 30,
        PaperEnvelopeB6 = 31,
        PaperEnvelopeC3 = 32,
        PaperEnvelopeC4 = 33,
        PaperEnvelopeC5 = 34,
        PaperEnvelopeC6 = 35,
        PaperEnvelopeC65 = 36,
        PaperEnvelopeDL = 37,
        PaperEnvelopeItaly = 38,
        PaperEnvelopeMonarch = 39,
        PaperEnvelopePersonal = 40,
        PaperCustom = 41,
    }

    /// <summary>
    /// Numbering starts at 1 and no member is 0. An unassigned field of this type holds 0, which
    /// names no tray, and Enum.IsDefined returns false for it.
    /// </summary>
    public enum PaperTray
    {
        DefaultBin = 1,
        UpperBin = 2,
        OnlyBin = 3,
        LowerBin = 4,
        MiddleBin = 5,
        ManualFeed = 6,
        EnvelopeFeed = 7,
        ManualEnvelopeFeed = 8,
        AutomaticSheetFeed = 9,
        TractorFeed = 10,
        SmallFormatBin = 11,
        LargeFormatBin = 12,
        LargeCapacityBin = 13,
        PaperCassette = 14,
        FormSource = 15,
    }

    /// <summary>
    /// Twelve members, 0 to 11. Left and Start, and Right and End, are distinct values even though
    /// they share a side.
    /// </summary>
    public enum ParagraphAlignment
    {
        Left = 0,
        Start = 1,
        Center = 2,
        Right = 3,
        End = 4,
        Both = 5,
        MediumKashida = 6,
        Distribute = 7,
        NumTab = 8,
        HighKashida = 9,
        LowKashida = 10,
        ThaiDistribute = 11,
    }

    /// <summary>
    /// Valid is 0, which is the value a field of this type holds before anything is assigned to it.
    /// </summary>
    public enum PasswordValidationResult
    {
        Valid = 0,
        Invalid = 1,
        NotSupportedAlgorithm = 2,
    }

    /// <summary>
    /// The 54 members are numbered 0 to 53: twelve percentage fills (0 to 11), then line, diagonal
    /// and pattern fills. Percent names do not share numbers with TexturePattern; Percent5, for
    /// example, is 0 here but 15 there.
    /// </summary>
    public enum PatternFillType
    {
        Percent5 = 0,
        Percent10 = 1,
        Percent20 = 2,
        Percent25 = 3,
        Percent30 = 4,
        Percent40 = 5,
        Percent50 = 6,
        Percent60 = 7,
        Percent70 = 8,
        Percent75 = 9,
        Percent80 = 10,
        Percent90 = 11,
        Horizontal = 12,
        Vertical = 13,
        LightHorizontal = 14,
        LightVertical = 15,
        DarkHorizontal = 16,
        DarkVertical = 17,
        NarrowHorizontal = 18,
        NarrowVertical = 19,
        DashedHorizontal = 20,
        DashedVertical = 21,
        Cross = 22,
        DownwardDiagonal = 23,
        UpwardDiagonal = 24,
        LightDownwardDiagonal = 25,
        LightUpwardDiagonal = 26,
        DarkDownwardDiagonal = 27,
        DarkUpwardDiagonal = 28,
        WideDownwardDiagonal = 29,
        WideUpwardDiagonal = 30,
        DashedDownwardDiagonal = 31,
        DashedUpwardDiagonal = 32,
        DiagonalCross = 33,
        SmallCheck = 34,
        LargeCheck = 35,
        SmallGrid = 36,
        LargeGrid = 37,
        DotGrid = 38,
        SmallConfetti = 39,
        LargeConfetti = 40,
        HorizontalBrick = 41,
        DiagonalBrick = 42,
        SolidDiamond = 43,
        OpenDiamond = 44,
        DottedDiamond = 45,
        Plaid = 46,
        Sphere = 47,
        Weave = 48,
        Divot = 49,
        Shingle = 50,
        Wave = 51,
        Trellis = 52,
        ZigZag = 53,
    }

    public enum PenAlignment
    {
        Center = 0,
        Insert = 1,
    }

    /// <summary>
    /// 28 presets, numbered 0 to 27 without gaps.
    /// </summary>
    public enum PicturePreset
    {
        SimpleFrameWhite = 0,
        BeveledMatteWhite = 1,
        MetalFrame = 2,
        DropShadowRectangle = 3,
        ReflectedRoundedRectangle = 4,
        SoftEdgeRectangle = 5,
        DoubleFrameBlack = 6,
        ThickMatteBlack = 7,
        SimpleFrameBlack = 8,
        BeveledOvalBlack = 9,
        CompoundFrameBlack = 10,
        ModerateFrameBlack = 11,
        CenterShadowRectangle = 12,
        RoundedDiagonalCornerWhite = 13,
        SnipDiagonalCornerWhite = 14,
        ModerateFrameWhite = 15,
        RotatedWhite = 16,
        PerspectiveShadowWhite = 17,
        RelaxedPerspectiveWhite = 18,
        SoftEdgeOval = 19,
        BevelRectangle = 20,
        BevelPerspective = 21,
        ReflectedPerspectiveRight = 22,
        BevelPerspectiveLeftWhite = 23,
        ReflectedBevelBlack = 24,
        ReflectedBevelWhite = 25,
        MetalRoundedRectangle = 26,
        MetalOval = 27,
    }

    /// <summary>
    /// None is 0, so an unassigned preferred width reads as None rather than Auto, which is 3.
    /// </summary>
    public enum PreferredWidthType
    {
        None = 0,
        Percent = 1,
        Points = 2,
        Auto = 3,
    }

    /// <summary>
    /// NoShadow is -1, outside the 0-to-19 range. An unassigned field of this type therefore holds
    /// 0, which reads as TopLeftDropShadow, not NoShadow.
    /// </summary>
    public enum PresetShadowType
    {
        NoShadow = -1,
        TopLeftDropShadow = 0,
        TopRightDropShadow = 1,
        BackLeftPerspectiveShadow = 2,
        BackRightPerspectiveShadow = 3,
        BottomLeftDropShadow = 4,
        BottomRightDropShadow = 5,
        FrontLeftPerspectiveShadow = 6,
        FrontRightPerspectiveShadow = 7,
        TopLeftSmallDropShadow = 8,
        TopLeftLargeDropShadow = 9,
        BackLeftLongPerspectiveShadow = 10,
        BackRightLongPerspectiveShadow = 11,
        TopLeftDoubleDropShadow = 12,
        BottomRightSmallDropShadow = 13,
        FrontLeftLongPerspectiveShadow = 14,
        FrontRightLongPerspectiveShadow = 15,
        ThreeDimensionalOuterBoxShadow = 16,
        ThreeDimensionalInnerBoxShadow = 17,
        BackCenterPerspectiveShadow = 18,
        FrontBottomShadow = 19,
    }

    /// <summary>
    /// Each member carries a VariantTypeName string. The 34 members are numbered 0 to 33 and
    /// ordered by member name, not by that string.
    /// </summary>
    internal enum PropertyFormat
    {
        [VariantTypeName("array")]
        Array = 0,
        [VariantTypeName("blob")]
        Blob = 1,
        [VariantTypeName("bool")]
        Bool = 2,
        [VariantTypeName("bstr")]
        BString = 3,
        /// <summary>
        /// The tag, not the member name, gives the variant type. Byte pairs with i1 and UByte with
        /// ui1, Short with i2, Int32 with i4, Int64 with i8, Float with r4 and Double with r8.
        /// </summary>
        [VariantTypeName("i1")]
        Byte = 4,
        [VariantTypeName("clsid")]
        ClassId = 5,
        [VariantTypeName("cf")]
        ClipboardData = 6,
        [VariantTypeName("cy")]
        Currency = 7,
        [VariantTypeName("date")]
        Date = 8,
        [VariantTypeName("decimal")]
        Decimal = 9,
        [VariantTypeName("r8")]
        Double = 10,
        [VariantTypeName("empty")]
        Empty = 11,
        [VariantTypeName("error")]
        Error = 12,
        [VariantTypeName("filetime")]
        FileTime = 13,
        [VariantTypeName("r4")]
        Float = 14,
        [VariantTypeName("i4")]
        Int32 = 15,
        [VariantTypeName("i8")]
        Int64 = 16,
        /// <summary>
        /// Integer and UInteger carry int and uint, which are separate from the sized i4 and ui4
        /// tags of Int32 and UInt32.
        /// </summary>
        [VariantTypeName("int")]
        Integer = 17,
        [VariantTypeName("")]
        Lpstr = 18,
        [VariantTypeName("")]
        Lpwstr = 19,
        [VariantTypeName("null")]
        Null = 20,
        [VariantTypeName("oblob")]
        OBlob = 21,
        [VariantTypeName("ostorage")]
        Ostorage = 22,
        [VariantTypeName("ostream")]
        OStream = 23,
        [VariantTypeName("i2")]
        Short = 24,
        [VariantTypeName("storage")]
        Storage = 25,
        [VariantTypeName("stream")]
        Stream = 26,
        [VariantTypeName("ui1")]
        UByte = 27,
        [VariantTypeName("ui4")]
        UInt32 = 28,
        [VariantTypeName("ui8")]
        UInt64 = 29,
        [VariantTypeName("uint")]
        UInteger = 30,
        [VariantTypeName("ui2")]
        UShort = 31,
        [VariantTypeName("vector")]
        Vector = 32,
        [VariantTypeName("vstream")]
        VStream = 33,
    }

    /// <summary>
    /// Seven members, 0 to 6; Boolean is the default.
    /// </summary>
    public enum PropertyType
    {
        Boolean = 0,
        DateTime = 1,
        Double = 2,
        Number = 3,
        String = 4,
        ObjectArray = 5,
        ByteArray = 6,
    }

    public enum RangeLocation
    {
        Before = 0,
        After = 1,
        Start = 2,
        End = 3,
        Whole = 4,
        Content = 5,
    }

    /// <summary>
    /// The 21 members are numbered 0 to 20. NoRecolor is 0, the default. Dark variants run from 7
    /// to 13 and Light variants from 14 to 20.
    /// </summary>
    public enum RecolorType
    {
        NoRecolor = 0,
        Grayscale = 1,
        Sepia = 2,
        Washout = 3,
        BlackAndWhite25 = 4,
        BlackAndWhite50 = 5,
        BlackAndWhite75 = 6,
        Text2Dark = 7,
        Accent1Dark = 8,
        Accent2Dark = 9,
        Accent3Dark = 10,
        Accent4Dark = 11,
        Accent5Dark = 12,
        Accent6Dark = 13,
        Background2Light = 14,
        Accent1Light = 15,
        Accent2Light = 16,
        Accent3Light = 17,
        Accent4Light = 18,
        Accent5Light = 19,
        Accent6Light = 20,
    }

    /// <summary>
    /// The members fill a 3-by-3 grid row by row, so the value is row times 3 plus column. Center
    /// is 1*3+1 = 4, and BottomRight is 2*3+2 = 8.
    /// </summary>
    public enum RectangleAlignment
    {
        TopLeft = 0,
        Top = 1,
        TopRight = 2,
        Left = 3,
        Center = 4,
        Right = 5,
        BottomLeft = 6,
        Bottom = 7,
        BottomRight = 8,
    }

    /// <summary>
    /// Replace is 0, so a value of this type left at its default means Replace. Stop is the highest
    /// value, 3.
    /// </summary>
    public enum ReplaceAction
    {
        Replace = 0,
        SkipWholeMatch = 1,
        SkipCurrentCapture = 2,
        Stop = 3,
    }

    /// <summary>
    /// KeepExisting is 0, the default of an unassigned field.
    /// </summary>
    public enum SaveFontInfos
    {
        KeepExisting = 0,
        SaveAll = 1,
        SaveMissing = 2,
        SaveNothing = 3,
    }

    /// <summary>
    /// NewPage is 0, the default of an unassigned field.
    /// </summary>
    public enum SectionStart
    {
        NewPage = 0,
        NewColumn = 1,
        Continuous = 2,
        EvenPage = 3,
        OddPage = 4,
    }

    /// <summary>
    /// Each preset's number is its suffix minus one, so Preset1 is 0 and Preset12 is 11.
    /// </summary>
    public enum ShapeEffectsPreset
    {
        Preset1 = 0,
        Preset2 = 1,
        Preset3 = 2,
        Preset4 = 3,
        Preset5 = 4,
        Preset6 = 5,
        Preset7 = 6,
        Preset8 = 7,
        Preset9 = 8,
        Preset10 = 9,
        Preset11 = 10,
        Preset12 = 11,
    }

    /// <summary>
    /// Right is 1 and Center is 2 here, while TableHorizontalRelativeAlignment uses Center = 1 and
    /// Right = 2. The two types cannot be cast into each other by number.
    /// </summary>
    public enum ShapeHorizontalRelativeAlignment
    {
        Left = 0,
        Right = 1,
        Center = 2,
        Inside = 3,
        Outside = 4,
    }

    /// <summary>
    /// Margin is 0, Page 1 and Column 2 here, while TableHorizontalRelativePosition orders them
    /// Column 0, Margin 1, Page 2. A numeric conversion between the two lands on the wrong anchor.
    /// </summary>
    public enum ShapeHorizontalRelativePosition
    {
        Margin = 0,
        Page = 1,
        Column = 2,
        Character = 3,
        LeftMargin = 4,
        RightMargin = 5,
        InsideMargin = 6,
        OutsideMargin = 7,
    }

    /// <summary>
    /// Alignment and Points share the numbers 0 and 1 with TablePositionType. Percent, at 2, exists
    /// only here.
    /// </summary>
    public enum ShapePositionType
    {
        Alignment = 0,
        Points = 1,
        Percent = 2,
    }

    public enum ShapePresetFillType
    {
        SolidColor = 0,
        Gradient = 1,
    }

    /// <summary>
    /// This mirrors ShapeHorizontalRelativeAlignment slot for slot. Top and Bottom take the numbers
    /// of Left and Right, and Center, Inside and Outside keep 2, 3 and 4.
    /// </summary>
    public enum ShapeVerticalRelativeAlignment
    {
        Top = 0,
        Bottom = 1,
        Center = 2,
        Inside = 3,
        Outside = 4,
    }

    /// <summary>
    /// Margin, Page, InsideMargin and OutsideMargin share numbers with the horizontal positions.
    /// Slots 2 and 3 hold Paragraph and Line, and slots 4 and 5 hold the top and bottom margins.
    /// </summary>
    public enum ShapeVerticalRelativePosition
    {
        Margin = 0,
        Page = 1,
        Paragraph = 2,
        Line = 3,
        TopMargin = 4,
        BottomMargin = 5,
        InsideMargin = 6,
        OutsideMargin = 7,
    }

    /// <summary>
    /// None is 999999, far past the 0-to-5 run of the other members. A range check of 0 to 5
    /// excludes it, while Enum.IsDefined accepts it. LeftMargin is 2 here but 4 in
    /// ShapeHorizontalRelativePosition.
    /// </summary>
    public enum SizeRelativeHorizontally
    {
        Margin = 0,
        Page = 1,
        LeftMargin = 2,
        RightMargin = 3,
        InsideMargin = 4,
        OutsideMargin = 5,
        None = 999999,
    }

    /// <summary>
    /// This follows SizeRelativeHorizontally number for number, with the top and bottom margins in
    /// slots 2 and 3 and None again at 999999.
    /// </summary>
    public enum SizeRelativeVertically
    {
        Margin = 0,
        Page = 1,
        TopMargin = 2,
        BottomMargin = 3,
        InsideMargin = 4,
        OutsideMargin = 5,
        None = 999999,
    }

    /// <summary>
    /// Paragraph is 0, the default of an unassigned field.
    /// </summary>
    public enum StyleType
    {
        Paragraph = 0,
        Character = 1,
        Table = 2,
        List = 3,
    }

    public enum StyleVisibility
    {
        Visible = 0,
        Hidden = 1,
        SemiHidden = 2,
    }

    /// <summary>
    /// Each SetNN is the single bit 1 shifted left by NN-1, so Set01 is 1 and Set20 is 1&lt;&lt;19
    /// = 524288. Combining Set01 and Set03 gives 5. Default (0) sets no bit, and all twenty sets
    /// together give 1048575.
    /// </summary>
    [Flags]
    public enum StylisticSets
    {
        Default = 0,
        Set01 = 1,
        Set02 = 2,
        Set03 = 4,
        Set04 = 8,
        Set05 = 16,
        Set06 = 32,
        Set07 = 64,
        Set08 = 128,
        Set09 = 256,
        Set10 = 512,
        Set11 = 1024,
        Set12 = 2048,
        Set13 = 4096,
        Set14 = 8192,
        Set15 = 16384,
        Set16 = 32768,
        Set17 = 65536,
        Set18 = 131072,
        Set19 = 262144,
        Set20 = 524288,
    }

    /// <summary>
    /// Left, Center and Right are 0, 1 and 2 here, but 1, 2 and 3 in TabStopAlignment, where Clear
    /// takes 0. A numeric cast between the two shifts the alignment by one.
    /// </summary>
    public enum TabAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    /// <summary>
    /// MiddleDot is 4 here but 5 in TabStopLeader, which inserts Heavy at 4. Dot is 1 in both.
    /// </summary>
    public enum TabLeader
    {
        None = 0,
        Dot = 1,
        Hyphen = 2,
        Underscore = 3,
        MiddleDot = 4,
    }

    public enum TabRelativeTo
    {
        Margin = 0,
        Indent = 1,
    }

    /// <summary>
    /// Clear is 0, so an unassigned tab stop alignment reads as Clear rather than Left.
    /// </summary>
    public enum TabStopAlignment
    {
        Clear = 0,
        Left = 1,
        Center = 2,
        Right = 3,
        Decimal = 4,
        Bar = 5,
        List = 6,
    }

    public enum TabStopLeader
    {
        None = 0,
        Dot = 1,
        Dashe = 2,
        Line = 3,
        Heavy = 4,
        MiddleDot = 5,
    }

    /// <summary>
    /// Same numbering as TabAlignment: Left 0, Center 1, Right 2.
    /// </summary>
    public enum TableAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    /// <summary>
    /// Values 0 to 4. Center precedes Right here, the reverse of ShapeHorizontalRelativeAlignment.
    /// </summary>
    public enum TableHorizontalRelativeAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Inside = 3,
        Outside = 4,
    }

    public enum TableHorizontalRelativePosition
    {
        Column = 0,
        Margin = 1,
        Page = 2,
    }

    public enum TablePositionType
    {
        Alignment = 0,
        Points = 1,
    }

    /// <summary>
    /// Member bits start at 32, so bits 1 through 16 belong to no member. Default is 1536, which is
    /// RowBands (512) OR ColumnBands (1024). All is 2016, the sum 32+64+128+256+512+1024 of the six
    /// single-bit members.
    /// </summary>
    [Flags]
    public enum TableStyleOptions
    {
        None = 0,
        FirstRow = 32,
        LastRow = 64,
        FirstColumn = 128,
        LastColumn = 256,
        RowBands = 512,
        ColumnBands = 1024,
        Default = 1536,
        All = 2016,
    }

    /// <summary>
    /// The 13 members are numbered 0 to 12. WholeTable is 0, the default of an unassigned field.
    /// </summary>
    public enum TableStyleOverride
    {
        WholeTable = 0,
        FirstRow = 1,
        LastRow = 2,
        FirstColumn = 3,
        LastColumn = 4,
        Band1Vertical = 5,
        Band2Vertical = 6,
        Band1Horizontal = 7,
        Band2Horizontal = 8,
        NorthEastCell = 9,
        NorthWestCell = 10,
        SouthEastCell = 11,
        SouthWestCell = 12,
    }

    /// <summary>
    /// Inline takes 0 and pushes Top to 1, Center to 2 and Bottom to 3. In
    /// ShapeVerticalRelativeAlignment, Top is 0, so the two types do not line up by number.
    /// </summary>
    public enum TableVerticalRelativeAlignment
    {
        Inline = 0,
        Top = 1,
        Center = 2,
        Bottom = 3,
        Inside = 4,
        Outside = 5,
    }

    /// <summary>
    /// Paragraph is 0, Margin 1 and Page 2 here, while ShapeVerticalRelativePosition has Margin 0,
    /// Page 1 and Paragraph 2.
    /// </summary>
    public enum TableVerticalRelativePosition
    {
        Paragraph = 0,
        Margin = 1,
        Page = 2,
    }

    /// <summary>
    /// TagNotFound is 0, so an unassigned result of this type reads as not found.
    /// </summary>
    public enum TagResult
    {
        TagNotFound = 0,
        TagWithoutFormatter = 1,
        TagWithFormatter = 2,
        TagIsntExprOrCalc = 3,
    }

    public enum TemplateCopyModeEnum
    {
        Default = 0,
        ParagraphOnly = 1,
        RunOnly = 2,
    }

    internal enum TemplateType
    {
        Value = 0,
        Range = 1,
        End = 2,
    }

    /// <summary>
    /// None is the last value, 6, not 0. An unassigned field of this type therefore reads as
    /// BlinkBackground.
    /// </summary>
    public enum TextAnimation
    {
        BlinkBackground = 0,
        Lights = 1,
        AntsBlack = 2,
        AntsRed = 3,
        Shimmer = 4,
        Sparkle = 5,
        None = 6,
    }

    public enum TextFlowDirection
    {
        LefToRightTopToBottom = 0,
        TopToBottomRightToLeft = 1,
        BottomToTopLeftToRight = 2,
        LeftToRightTopToBottomRotated = 3,
        TopToBottomRightToLeftRotated = 4,
        TopToBottomLeftToRightRotated = 5,
    }

    public enum TextOrientation
    {
        Horizontal = 0,
        Vertical = 1,
        Vertical270 = 2,
        WordArtVertical = 3,
        EastAsianVetical = 4,
        MongolianVertical = 5,
        WordArtRightToLeft = 6,
    }

    public enum TextVerticalAnchor
    {
        Top = 0,
        Center = 1,
        Bottom = 2,
    }

    /// <summary>
    /// The 41 members are numbered 0 to 40 without gaps. TextNoShape is 0 and is the default.
    /// </summary>
    public enum TextWrapFormat
    {
        TextNoShape = 0,
        TextPlain = 1,
        TextStop = 2,
        TextTriangle = 3,
        TextTriangleInverted = 4,
        TextChevron = 5,
        TextChevronInverted = 6,
        TextRingInside = 7,
        TextRingOutside = 8,
        TextArchUp = 9,
        TextArchDown = 10,
        TextCircle = 11,
        TextButton = 12,
        TextArchUpPour = 13,
        TextArchDownPour = 14,
        TextCirclePour = 15,
        TextButtonPour = 16,
        TextCurveUp = 17,
        TextCurveDown = 18,
        TextCanUp = 19,
        TextCanDown = 20,
        TextWave1 = 21,
        TextWave2 = 22,
        TextDoubleWave1 = 23,
        TextWave4 = 24,
        TextInflate = 25,
        TextDeflate = 26,
        TextInflateBottom = 27,
        TextDeflateBottom = 28,
        TextInflateTop = 29,
        TextDeflateTop = 30,
        TextDeflateInflate = 31,
        TextDeflateInflateDeflate = 32,
        TextFadeRight = 33,
        TextFadeLeft = 34,
        TextFadeUp = 35,
        TextFadeDown = 36,
        TextSlantUp = 37,
        TextSlantDown = 38,
        TextCascadeUp = 39,
        TextCascadeDown = 40,
    }

    /// <summary>
    /// None is 0, the default; the other four values name which lines are affected.
    /// </summary>
    public enum TextboxTightWrap
    {
        None = 0,
        AllLines = 1,
        FirstAndLastLine = 2,
        FirstLineOnly = 3,
        LastLineOnly = 4,
    }

    /// <summary>
    /// Nil (0) and Clear (1) are separate values. The percentage members run from 15 to 37 with
    /// uneven steps in their names, so a member's number is not proportional to its percentage;
    /// Percent12, for example, is 17.
    /// </summary>
    public enum TexturePattern
    {
        Nil = 0,
        Clear = 1,
        Solid = 2,
        HorizontalStripe = 3,
        VerticalStripe = 4,
        ReverseDiagonalStripe = 5,
        DiagonalStripe = 6,
        HorizontalCross = 7,
        DiagonalCross = 8,
        ThinHorizontalStripe = 9,
        ThinVerticalStripe = 10,
        ThinReverseDiagonalStripe = 11,
        ThinDiagonalStripe = 12,
        ThinHorizontalCross = 13,
        ThinDiagonalCross = 14,
        Percent5 = 15,
        Percent10 = 16,
        Percent12 = 17,
        Percent15 = 18,
        Percent20 = 19,
        Percent25 = 20,
        Percent30 = 21,
        Percent35 = 22,
        Percent37 = 23,
        Percent40 = 24,
        Percent45 = 25,
        Percent50 = 26,
        Percent55 = 27,
        Percent60 = 28,
        Percent62 = 29,
        Percent65 = 30,
        Percent70 = 31,
        Percent75 = 32,
        Percent80 = 33,
        Percent85 = 34,
        Percent87 = 35,
        Percent90 = 36,
        Percent95 = 37,
    }

    /// <summary>
    /// None is 12 and sits between the first twelve colors (0 to 11) and the four colors numbered
    /// 13 to 16. A range check of 0 to 16 therefore includes None. Dark1 is 0, the default of an
    /// unassigned field.
    /// </summary>
    public enum ThemeColorId
    {
        Dark1 = 0,
        Light1 = 1,
        Dark2 = 2,
        Light2 = 3,
        Accent1 = 4,
        Accent2 = 5,
        Accent3 = 6,
        Accent4 = 7,
        Accent5 = 8,
        Accent6 = 9,
        Hyperlink = 10,
        FollowedHyperlink = 11,
        None = 12,
        Background1 = 13,
        Text1 = 14,
        Background2 = 15,
        Text2 = 16,
    }
}
