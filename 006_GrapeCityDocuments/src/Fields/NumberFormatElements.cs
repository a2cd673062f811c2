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

    /// <summary>
    /// A literal character of a numeric picture, printed as written.
    /// </summary>
    internal class LiteralSymbol : FormatElement
    {
        public LiteralSymbol(char symbol)
        {
            Symbol = symbol;
        }

        public char Symbol { get; }
    }

    /// <summary>
    /// '+' in a numeric picture: a plus sign for a positive result (or zero), a minus sign for a
    /// negative one.
    /// </summary>
    internal class PlusMinusSymbol : FormatElement
    {
        public char Symbol => '+';

        public string GetSign(bool isPlus) => isPlus ? "+" : "-";
    }

    /// <summary>
    /// '-' in a numeric picture: a minus sign for a negative result, a space otherwise.
    /// </summary>
    internal class MinusSpaceSymbol : FormatElement
    {
        public char Symbol => '-';

        public string GetSign(bool isPlus) => isPlus ? " " : "-";
    }

    /// <summary>
    /// '0': a digit that is always shown; a position the number has no digit for shows 0.
    /// </summary>
    internal class ZeroDigitSymbol : DigitPlaceholder
    {
        public char Symbol => '0';

        public string Text(bool padding) => "0";
    }

    /// <summary>
    /// '#': an optional digit; a position left of the decimal separator that the number has no
    /// digit for shows a space, one right of it shows nothing.
    /// </summary>
    internal class HashDigitSymbol : DigitPlaceholder
    {
        public char Symbol => '#';

        public string Text(bool padding) => padding ? " " : "";
    }

    /// <summary>
    /// 'x': a digit whose higher digits are dropped (left of the decimal separator) or at which the
    /// fraction is rounded (right of it); a position the number has no digit for shows 0.
    /// </summary>
    internal class XDigitSymbol : DigitPlaceholder
    {
        public char Symbol => 'x';

        public string Text(bool padding) => "0";
    }

    /// <summary>
    /// The decimal separator of a numeric picture: it splits the integer placeholders from the
    /// fraction ones and stands for no digit of its own.
    /// </summary>
    internal class ThrowingSymbol : DigitPlaceholder
    {
        public ThrowingSymbol(char symbol)
        {
            Symbol = symbol;
        }

        public char Symbol { get; }

        public string Text(bool padding) => "";
    }
}
