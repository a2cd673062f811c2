namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The font of a barcode's text as its options give it (CSS-like texts: style, weight, family,
    /// decoration and alignment, and the size).
    /// </summary>
    public interface IFontOption
    {
        string FontStyle { get; }

        string FontWeight { get; }

        int FontSize { get; }

        string FontFamily { get; }

        string FontTextDecoration { get; }

        string FontTextAlign { get; }
    }

    /// <summary>Whether a barcode shows its text, and where.</summary>
    public interface ILabelOption
    {
        bool ShowLabel { get; }

        string LabelPosition { get; }
    }
}
