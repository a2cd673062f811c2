/*
 * Produces two sections for a number: its formatted digits, then the pattern's constant string
 * with a transparent color. It handles the 2- to 4-element trees that TextFormatFactory passes
 * when the match has fewer than five elements. The constructor fixes the layout once, and
 * GetSections reuses one buffer for each call.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a parsed single-section number model with a custom string literal.
    /// </summary>
    internal sealed class LiteralTextFormat : NumberFormatBase2
    {
        public LiteralTextFormat(FormatSyntaxTree tree, FormatContext rules)
        {
            NumberFormatProvider culture = rules.i;
            buffer = new CharBuffer(culture.CurrencyDecimalSeparator, culture.CurrencyGroupSeparator);
            IReadOnlyList<FormatSection> sectionTokens = tree.d.rm;

            // Two elements means digits and literal, 3 adds a decimal point, and 4 also reads a
            // fraction length from index 2. Anything else throws NotSupportedException.
            switch (sectionTokens.Count)
            {
                case 2:
                    break;
                case 3:
                    hasDecimalPoint = true;
                    break;
                case 4:
                    hasDecimalPoint = true;
                    fractionDigits = sectionTokens[2].a.d;
                    break;
                default:
                    throw new NotSupportedException("尝试将不支持的语法树传入");
            }

            SyntaxToken lastToken = sectionTokens[sectionTokens.Count - 1].a;
            // lastToken.c + 1 is the start and lastToken.d - 1 is the length; for c = 3 and d = 6
            // the result is Substring(4, 5).
            ConstantString = tree.c.Substring(lastToken.c + 1, lastToken.d - 1);
            Source = tree.c;
        }

        public override bool IsColorSection => false;

        public override FormatResultKind ResultKind => FormatResultKind.ColorizedSections;

        public override bool HasNumericOutput => true;

        public override IReadOnlyList<FormattedSection> GetSections(double value)
        {
            PackedNumber valueCore = PackedNumber.FromDoubleShifted(value);
            // Rounding uses the same fractionDigits that is later passed to the buffer for the
            // fraction view.
            valueCore = valueCore.RoundRelative(fractionDigits);

            var result = new[]
            {
                new FormattedSection(),      // (-)
                new FormattedSection { b = ColorName.Transparent, a = ConstantString }
            };

            buffer.u();

            // Calls run from the fraction back to the sign, and '-' is passed only when the
            // rounded value is negative.
            if (fractionDigits > 0)
            {
                PackedNumber.PackedDigitView decimalPoint = valueCore.FractionDigits;
                buffer.b(decimalPoint, fractionDigits);
            }

            if (hasDecimalPoint)
                buffer.e();

            PackedNumber.PackedDigitView masterPattern = valueCore.IntegerDigits;

            buffer.c(masterPattern, 1);

            if (valueCore.IsNegative)
                buffer.h('-');

            result[0].a = new string(buffer.x());

            return result;
        }

        private readonly bool hasDecimalPoint;
        private readonly int fractionDigits;

        /// <summary>
        /// Gets a constant string of this section.
        /// </summary>
        private readonly string ConstantString;

        // The reference to the pre-allocated buffer.
        private readonly CharBuffer buffer;
    }
}
