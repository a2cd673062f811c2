namespace GrapeCity.Documents.Excel
{
    /// <summary>The fill patterns of a shape (none is the default: no pattern).</summary>
    public enum PatternType
    {
        None = 0,
        Mixed,
        Percent5,
        Percent10,
        Percent20,
        Percent25,
        Percent30,
        Percent40,
        Percent50,
        Percent60,
        Percent70,
        Percent75,
        Percent80,
        Percent90,
        DarkHorizontal,
        DarkVertical,
        DarkDownwardDiagonal,
        DarkUpwardDiagonal,
        SmallCheckerBoard,
        Trellis,
        LightHorizontal,
        LightVertical,
        LightDownwardDiagonal,
        LightUpwardDiagonal,
        SmallGrid,
        DottedDiamond,
        WideDownwardDiagonal,
        WideUpwardDiagonal,
        DashedUpwardDiagonal,
        DashedDownwardDiagonal,
        NarrowVertical,
        NarrowHorizontal,
        DashedVertical,
        DashedHorizontal,
        LargeConfetti,
        LargeGrid,
        HorizontalBrick,
        LargeCheckerBoard,
        SmallConfetti,
        ZigZag,
        SolidDiamond,
        DiagonalBrick,
        OutlinedDiamond,
        Plaid,
        Sphere,
        Weave,
        DottedGrid,
        Divot,
        Shingle,
        Wave,
        Horizontal,
        Vertical,
        Cross,
        DownwardDiagonal,
        UpwardDiagonal,
        DiagonalCross
    }

    /// <summary>Where the text of a check box cell stands against its box (as the cell type style stores it).</summary>
    public enum CheckBoxAlign
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3
    }

    /// <summary>What a combo box cell's editor puts in the cell: the item's text, its index, or its value.</summary>
    public enum EditorValueType
    {
        Text = 0,
        Index = 1,
        Value = 2
    }

    /// <summary>The line dash styles of a comment's border.</summary>
    public enum LineDashType
    {
        solid,
        squareDot,
        roundDot,
        dash,
        dashDot,
        longDash,
        longDashDot,
        longDashDotDot,
        dashDotDot
    }

    /// <summary>What a pivot cache field's items are grouped by.</summary>
    public enum GroupByType
    {
        None,
        Range,
        Seconds,
        Minutes,
        Hours,
        Days,
        Months,
        Quarters,
        Years
    }

    /// <summary>The date parts a date group filter item names.</summary>
    public enum DateGroupUnit
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second
    }

    /// <summary>The level of a date grouping of a filter.</summary>
    public enum DateGroupLevel
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second
    }

    /// <summary>Where a pivot table header cell anchors its content.</summary>
    internal enum HeaderAnchor
    {
        Normal,
        Origin,
        Button,
        TopRight,
        All
    }

    /// <summary>The fill patterns of a cell (the order of the spreadsheet pattern types).</summary>
    internal enum BrushData
    {
        None,
        Solid,
        MediumGray,
        DarkGray,
        LightGray,
        DarkHorizontal,
        DarkVertical,
        DarkDown,
        DarkUp,
        DarkGrid,
        DarkTrellis,
        LightHorizontal,
        LightVertical,
        LightDown,
        LightUp,
        LightGrid,
        LightTrellis,
        Gray125,
        Gray0625
    }

    /// <summary>The display units of a chart axis as the model names them.</summary>
    internal enum DisplayUnitModel
    {
        hundreds,
        thousands,
        tenThousands,
        hundredThousands,
        millions,
        tenMillions,
        hundredMillions,
        billions,
        trillions,
        percentage
    }

    /// <summary>A cell's comment mark in a page grid (none is the only kind the grid keeps).</summary>
    internal enum bzc
    {
        None
    }
}

namespace GrapeCity.Documents.Excel.Core.Table
{
    /// <summary>The totals row functions of a table column, in the order of TotalsCalculation.</summary>
    internal enum TotalsCalculationModel
    {
        none = 0,
        sum,
        average,
        count,
        countNums,
        min,
        max,
        stdDev,
        var,
        custom
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>The kinds of auto shapes (numbered as the office auto shape types).</summary>
    public enum AutoShapeType
    {
        Mixed = -2,
        None = 0,
        Rectangle = 1,
        RoundedRectangle = 5,
        DoubleBracket = 22,
        Arc = 25,
        DoubleBrace = 27,
        LeftBracket = 29,
        RightBracket = 30,
        LeftBrace = 31,
        RightBrace = 32,
        LineCallout1 = 109,
        LineCallout2 = 110,
        LineCallout3 = 111,
        LineCallout4 = 112,
        LineCallout1AccentBar = 113,
        LineCallout2AccentBar = 114,
        LineCallout3AccentBar = 115,
        LineCallout4AccentBar = 116,
        LineCallout1NoBorder = 117,
        LineCallout2NoBorder = 118,
        LineCallout3NoBorder = 119,
        LineCallout4NoBorder = 120,
        LineCallout1BorderandAccentBar = 121,
        LineCallout2BorderandAccentBar = 122,
        LineCallout3BorderandAccentBar = 123,
        LineCallout4BorderandAccentBar = 124,
        NotPrimitive = 138,
        LineInverse = 183
    }

    /// <summary>What kind of drawing object a shape is.</summary>
    internal enum ShapeCategory
    {
        Shape,
        Picture,
        GroupShape
    }

    /// <summary>What happened to the rows or columns the shapes of a sheet follow.</summary>
    internal enum VisibilityChange
    {
        Insert,
        Delete,
        Hidden,
        UnHidden,
        // Rows or columns copied, cut or resized: the shapes only re-anchor.
        Resize
    }

    /// <summary>The kinds of connectors.</summary>
    public enum ConnectorType
    {
        Straight,
        Elbow,
        Curve
    }

    /// <summary>How a picture fills a chart series' points.</summary>
    internal enum DrawingPictureType
    {
        Stretch,
        StackScale
    }

    /// <summary>The units an axis shows its values in (automatic none, or custom).</summary>
    public enum DisplayUnit
    {
        None,
        Hundreds,
        Thousands,
        TenThousands,
        HundredThousands,
        Millions,
        TenMillions,
        HundredMillions,
        ThousandMillions,
        MillionMillions,
        Custom
    }

    /// <summary>The scale of a category axis; the default (0) lets the series data decide.</summary>
    public enum CategoryType
    {
        ValueScale = 1,
        CategoryScale = 2,
        TimeScale = 3
    }

    /// <summary>How an image is laid out in its box.</summary>
    public enum ImageLayout
    {
        /// <summary>The first: a picture whose layout is not set fills its box (the page renderer's default).</summary>
        Stretch,
        Center,
        Zoom,
        None,
        ZoomToFill,
        Tile
    }

    /// <summary>The settings a picture format keeps, by key.</summary>
    internal enum PictureProperty
    {
        PictureFill,
        PicType,
        PictureFormatType,
        TextureTile,
        ColorType,
        Brightness,
        Contrast,
        TransparencyColor,
        TransparentBackground
    }

    /// <summary>What a picture format formats: a picture shape, a picture fill or a texture fill.</summary>
    internal enum PictureFormatKind
    {
        PictureShape,
        PictureFill,
        TextureFill
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The preset shadows of the drawing markup.</summary>
    internal enum ShadowPreset
    {
        shdw1, shdw2, shdw3, shdw4, shdw5, shdw6, shdw7, shdw8, shdw9, shdw10,
        shdw11, shdw12, shdw13, shdw14, shdw15, shdw16, shdw17, shdw18, shdw19, shdw20
    }

    /// <summary>The preset materials of a 3-D shape.</summary>
    internal enum MaterialPreset
    {
        legacyMatte,
        legacyPlastic,
        legacyMetal,
        legacyWireframe,
        matte,
        plastic,
        metal,
        warmMatte,
        translucentPowder,
        powder,
        dkEdge,
        softEdge,
        clear,
        flat,
        softmetal
    }

    /// <summary>The preset bevels of a 3-D shape.</summary>
    internal enum BevelPreset
    {
        relaxedInset,
        circle,
        slope,
        cross,
        angle,
        softRound,
        convex,
        coolSlant,
        divot,
        riblet,
        hardEdge,
        artDeco
    }

    /// <summary>The commands of a custom geometry path.</summary>
    internal enum PathSegmentKind
    {
        PathMove,
        PathLine,
        PathArc,
        PathQuadBez,
        PathCubicBez,
        PathClose
    }

    /// <summary>The preset geometries of the drawing markup.</summary>
    internal enum PresetShapeType
    {
        line, lineInv, triangle, rtTriangle, rect, diamond, parallelogram, trapezoid, nonIsoscelesTrapezoid,
        pentagon, hexagon, heptagon, octagon, decagon, dodecagon, star4, star5, star6, star7, star8, star10,
        star12, star16, star24, star32, roundRect, round1Rect, round2SameRect, round2DiagRect, snipRoundRect,
        snip1Rect, snip2SameRect, snip2DiagRect, plaque, ellipse, teardrop, homePlate, chevron, pieWedge, pie,
        blockArc, donut, noSmoking, rightArrow, leftArrow, upArrow, downArrow, stripedRightArrow,
        notchedRightArrow, bentUpArrow, leftRightArrow, upDownArrow, leftUpArrow, leftRightUpArrow, quadArrow,
        leftArrowCallout, rightArrowCallout, upArrowCallout, downArrowCallout, leftRightArrowCallout,
        upDownArrowCallout, quadArrowCallout, bentArrow, uturnArrow, circularArrow, leftCircularArrow,
        leftRightCircularArrow, curvedRightArrow, curvedLeftArrow, curvedUpArrow, curvedDownArrow, swooshArrow,
        cube, can, lightningBolt, heart, sun, moon, smileyFace, irregularSeal1, irregularSeal2, foldedCorner,
        bevel, frame, halfFrame, corner, diagStripe, chord, arc, leftBracket, rightBracket, leftBrace,
        rightBrace, bracketPair, bracePair, straightConnector1, bentConnector2, bentConnector3, bentConnector4,
        bentConnector5, curvedConnector2, curvedConnector3, curvedConnector4, curvedConnector5, callout1,
        callout2, callout3, accentCallout1, accentCallout2, accentCallout3, borderCallout1, borderCallout2,
        borderCallout3, accentBorderCallout1, accentBorderCallout2, accentBorderCallout3, wedgeRectCallout,
        wedgeRoundRectCallout, wedgeEllipseCallout, cloudCallout, cloud, ribbon, ribbon2, ellipseRibbon,
        ellipseRibbon2, leftRightRibbon, verticalScroll, horizontalScroll, wave, doubleWave, plus,
        flowChartProcess, flowChartDecision, flowChartInputOutput, flowChartPredefinedProcess,
        flowChartInternalStorage, flowChartDocument, flowChartMultidocument, flowChartTerminator,
        flowChartPreparation, flowChartManualInput, flowChartManualOperation, flowChartConnector,
        flowChartPunchedCard, flowChartPunchedTape, flowChartSummingJunction, flowChartOr, flowChartCollate,
        flowChartSort, flowChartExtract, flowChartMerge, flowChartOfflineStorage, flowChartOnlineStorage,
        flowChartMagneticTape, flowChartMagneticDisk, flowChartMagneticDrum, flowChartDisplay, flowChartDelay,
        flowChartAlternateProcess, flowChartOffpageConnector, actionButtonBlank, actionButtonHome,
        actionButtonHelp, actionButtonInformation, actionButtonForwardNext, actionButtonBackPrevious,
        actionButtonEnd, actionButtonBeginning, actionButtonReturn, actionButtonDocument, actionButtonSound,
        actionButtonMovie, gear6, gear9, funnel, mathPlus, mathMinus, mathMultiply, mathDivide, mathEqual,
        mathNotEqual, cornerTabs, squareTabs, plaqueTabs, chartX, chartStar, chartPlus
    }
}

namespace GrapeCity.Documents.Excel.Forms
{
    /// <summary>How the text of a button runs.</summary>
    public enum TickLabelOrientation
    {
        OrientationHorizontal,
        OrientationVertical,
        OrientationUpward,
        OrientationDownward
    }
}

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>How a template cell repeats its data: as it is, as a list, repeated, or merged.</summary>
    internal enum GroupMode
    {
        Normal,
        List,
        Repeat,
        Merge
    }

    /// <summary>What a template field is: a data field, a constant, an expression or a function.</summary>
    internal enum FieldRole
    {
        None,
        DataField,
        Const,
        Expression,
        Function
    }

    /// <summary>On which pages a template region is printed.</summary>
    internal enum PlacementMode
    {
        Unset,
        None,
        FirstPage,
        LastPage,
        PerPage
    }
}

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    /// <summary>The kinds of values a template run holds.</summary>
    internal enum RunKind
    {
        Empty,
        Text,
        Number,
        Boolean,
        Error,
        Formula,
        Object
    }
}
