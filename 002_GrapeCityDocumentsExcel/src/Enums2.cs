using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The horizontal alignment of a cell's content, in the order of the file format's list.
    /// </summary>
    public enum HorizontalAlignment
    {
        General,
        Left,
        Center,
        Right,
        Fill,
        Justify,
        CenterContinuous,
        Distributed,
    }

    /// <summary>
    /// The line style of a border. The values are those of the border line kinds less one
    /// (DisplayFormat turns a kind into a style by subtracting one): Hair is 1, Thin 6, Double 13.
    /// </summary>
    public enum BorderLineStyle
    {
        None = 0,
        Hair = 1,
        DashDotDot = 2,
        DashDot = 3,
        Dotted = 4,
        Dashed = 5,
        Thin = 6,
        MediumDashDotDot = 7,
        SlantDashDot = 8,
        MediumDashDot = 9,
        MediumDashed = 10,
        Medium = 11,
        Thick = 12,
        Double = 13,
    }

    /// <summary>
    /// The control a cell shows, if any.
    /// </summary>
    internal enum CellControlType
    {
        None,
        Checkbox,
    }

    /// <summary>
    /// How a gradient fill runs: along a line or from a path's center; None for no gradient.
    /// </summary>
    internal enum GradientFillType
    {
        None,
        Linear,
        Path,
    }

    /// <summary>
    /// The format of a file to open.
    /// </summary>
    public enum OpenFileFormat
    {
        Xlsx,
        Csv,
        Xlsm,
        Xltx,
        Sjs,
    }

    /// <summary>
    /// What part of a cell changed; the parts can be combined.
    /// </summary>
    [Flags]
    internal enum CellUpdateFlags
    {
        Content = 1,
        Format = 1 << 1,
        Style = 1 << 2,
        Span = 1 << 3,
        All = Content | Format | Style | Span,
    }

    /// <summary>
    /// What an import brings in; NoFlag brings in everything.
    /// </summary>
    [Flags]
    public enum ImportFlags
    {
        NoFlag = 0,
        Data = 1,
        Formulas = 1 << 1,
        Table = 1 << 2,
        PivotTable = 1 << 3,
        MergeArea = 1 << 4,
        Style = 1 << 5,
        ConditionalFormatting = 1 << 6,
        DataValidation = 1 << 7,
        Shapes = 1 << 8,
    }

    /// <summary>
    /// The calculation state of a cell: never calculated, in need of calculation, up to date, or
    /// waiting for an asynchronous result.
    /// </summary>
    internal enum CalcState2
    {
        None,
        Dirty,
        Valid,
        Wait,
    }

    /// <summary>
    /// The kind of a value in the rich data part.
    /// </summary>
    internal enum RichDataKind
    {
        Boolean,
        Integer,
        RealNumber,
        String,
        CalcError,
        RichValue,
        RichArray,
        PropertyBag,
        PropertyBagArray,
    }

    /// <summary>
    /// The kind of barcode a barcode function draws.
    /// </summary>
    internal enum BarcodeType
    {
        QRCode,
        DataMatrix,
        // The nine linear and stacked kinds the barcode view builder (PDF/BarcodeViewBuilder.cs) draws, in
        // its order, named as it names their symbologies; their functions are BC_ + the name upper-cased.
        Pdf417,
        EAN13,
        EAN8,
        GS1128,
        Code128,
        Code93,
        Code39,
        Codabar,
        Code49,
    }
}
