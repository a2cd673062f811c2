namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// One element of a parsed numeric picture (the \# switch of a field): a literal, a sign or a
    /// digit placeholder, with the character it was written as.
    /// </summary>
    internal interface FormatElement
    {
        char Symbol { get; }
    }

    /// <summary>
    /// A digit position of a numeric picture ('0', '#', 'x', the decimal separator). Text gives what
    /// the position shows when the number has no digit for it: "0", a space, or nothing.
    /// </summary>
    internal interface DigitPlaceholder : FormatElement
    {
        string Text(bool padding);
    }
}
