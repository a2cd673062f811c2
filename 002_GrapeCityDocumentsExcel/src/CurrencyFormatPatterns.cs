/*
 * Defines currency number-format patterns as ordered sequences of format tokens and groups them
 * for the PatternRule base class. There are three uncolored variants and three colored variants,
 * and each colored one is its uncolored counterpart with a Color token and an ImplicitConstant
 * placed in front. Within each group, the variants grow only at the tail: none, then a Dot, then a
 * Dot followed by a variable-length ZeroSequence. The constructor puts the uncolored group in sc
 * and the colored group in sd.
 */
namespace GrapeCity.Documents.Excel
{
    internal sealed class CurrencyFormatPatterns : PatternRule
    {
        /// <summary>
        /// Base shape is a variable-length LocalizedCurrency, one ImplicitConstant, then a sharp,
        /// comma, two-sharp and zero token run; the other five sequences all reuse this exact run
        /// in the same order.
        /// </summary>
        private readonly PatternSequence plainFormat = (PatternSequence)new IPatternElement[]{new IPatternElement(FormatTokenKind.LocalizedCurrency, TokenRepeat.Variable), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.CommaSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.Two), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.One)};
        /// <summary>
        /// Same as plainFormat with one Dot token appended, so a pattern ending in a bare decimal
        /// separator has its own sequence.
        /// </summary>
        private readonly PatternSequence plainFormatWithDot = (PatternSequence)new IPatternElement[]{new IPatternElement(FormatTokenKind.LocalizedCurrency, TokenRepeat.Variable), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.CommaSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.Two), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.Dot, TokenRepeat.One)};
        /// <summary>
        /// Extends plainFormatWithDot with a ZeroSequence of variable repeat, covering any number
        /// of trailing decimal zeros after the Dot.
        /// </summary>
        private readonly PatternSequence plainFormatWithDecimals = (PatternSequence)new IPatternElement[]{new IPatternElement(FormatTokenKind.LocalizedCurrency, TokenRepeat.Variable), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.CommaSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.Two), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.Dot, TokenRepeat.One), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.Variable)};
        /// <summary>
        /// Starts with a Color token marked TokenRepeat.Five and an ImplicitConstant, then repeats
        /// plainFormat's tokens unchanged, so a change to the plain shape must be mirrored in all
        /// three colored sequences.
        /// </summary>
        private readonly PatternSequence coloredFormat = (PatternSequence)new IPatternElement[]{new IPatternElement(FormatTokenKind.Color, TokenRepeat.Five), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.LocalizedCurrency, TokenRepeat.Variable), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.CommaSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.Two), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.One)};
        private readonly PatternSequence coloredFormatWithDot = (PatternSequence)new IPatternElement[]{new IPatternElement(FormatTokenKind.Color, TokenRepeat.Five), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.LocalizedCurrency, TokenRepeat.Variable), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.CommaSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.Two), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.Dot, TokenRepeat.One)};
        private readonly PatternSequence coloredFormatWithDecimals = (PatternSequence)new IPatternElement[]{new IPatternElement(FormatTokenKind.Color, TokenRepeat.Five), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.LocalizedCurrency, TokenRepeat.Variable), new IPatternElement(FormatTokenKind.ImplicitConstant, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.CommaSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.SharpSequence, TokenRepeat.Two), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.One), new IPatternElement(FormatTokenKind.Dot, TokenRepeat.One), new IPatternElement(FormatTokenKind.ZeroSequence, TokenRepeat.Variable)};
        public CurrencyFormatPatterns()
        {
            // Both arrays list their variants in the same order (base, with Dot, with decimals),
            // so each index in sc pairs with the same index in sd.
            this.sc = new PatternSequence[]{this.plainFormat, this.plainFormatWithDot, plainFormatWithDecimals};
            // Holds the colored counterparts of the sc entries.
            this.sd = new PatternSequence[]{coloredFormat, coloredFormatWithDot, coloredFormatWithDecimals};
        }
    }
}
