/*
 * Named char constants, inlined into calling code at compile time; the \x escapes read up to four
 * hex digits.
 */
namespace GrapeCity.Documents.Fields
{
    internal static class ControlChars
    {
        public const char Tab = '\t';
        public const char CarriageReturn = '\r';
        public const char LineFeed = '\n';
        public const char NonBreakingHyphen = '\x2011';
        public const char SoftHyphen = '\u00AD';
        public const char VerticalTab = '\xB';
    }
}
