namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A barcode of a cell as the sheet stores it: its text, colours and quiet zone; each kind of
    /// code adds its own settings (BarcodeBase2 and the *Options classes give the values).
    /// </summary>
    public interface IBarcode
    {
        /// <summary>The encoded text.</summary>
        string Value { get; }

        /// <summary>The colour of the bars.</summary>
        string Color { get; }

        /// <summary>The colour behind the bars.</summary>
        string BackgroundColor { get; }

        /// <summary>The blank space left of the code, 0 when unset.</summary>
        int QuietZoneLeft { get; }

        /// <summary>The blank space right of the code, 0 when unset.</summary>
        int QuietZoneRight { get; }

        /// <summary>The blank space above the code, 0 when unset.</summary>
        int QuietZoneTop { get; }

        /// <summary>The blank space below the code, 0 when unset.</summary>
        int QuietZoneBottom { get; }
    }

    /// <summary>A Codabar code.</summary>
    public interface ICodabar : IBarcode
    {
        /// <summary>The ratio of wide to narrow bars.</summary>
        int NwRatio { get; }

        /// <summary>Whether a check digit is added.</summary>
        bool CheckDigit { get; }
    }

    /// <summary>A Code 128 code.</summary>
    public interface ICode128 : IBarcode
    {
        /// <summary>The code set (A, B, C or auto).</summary>
        string CodeSet { get; }
    }

    /// <summary>A Code 39 code.</summary>
    public interface ICode39 : IBarcode
    {
        /// <summary>The ratio of wide to narrow bars.</summary>
        int NwRatio { get; }

        /// <summary>Whether the label shows the start and stop characters.</summary>
        bool LabelWithStartAndStopCharacter { get; }

        /// <summary>Whether a check digit is added.</summary>
        bool CheckDigit { get; }

        /// <summary>Whether the full ASCII set is encoded.</summary>
        bool FullASCII { get; }
    }

    /// <summary>A Code 49 code.</summary>
    public interface ICode49 : IBarcode
    {
        /// <summary>Whether the code is split into groups.</summary>
        bool Grouping { get; }

        /// <summary>The number of the group.</summary>
        int GroupNo { get; }
    }

    /// <summary>A Code 93 code.</summary>
    public interface ICode93 : IBarcode
    {
        /// <summary>Whether a check digit is added.</summary>
        bool CheckDigit { get; }

        /// <summary>Whether the full ASCII set is encoded.</summary>
        bool FullASCII { get; }
    }

    /// <summary>An EAN-8 code.</summary>
    public interface IEAN8 : IBarcode
    {
    }

    /// <summary>A GS1-128 code.</summary>
    public interface IGS1128 : IBarcode
    {
    }
}
