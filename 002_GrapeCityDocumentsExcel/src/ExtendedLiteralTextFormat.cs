/*
 * Formats a number as two sections: the number's text, followed by a fixed string from the pattern
 * with a transparent color. The constructor derives the decimal-point flag, the fraction length
 * and the constant string from the top-level elements. On each call, GetSections rounds the value
 * and fills section 0 through the shared buffer.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a parsed single-section number model with custom string literal.
    /// </summary>
    internal sealed class ExtendedLiteralTextFormat : NumberFormatBase2
    {
        public ExtendedLiteralTextFormat(FormatSyntaxTree tree, FormatContext rules)
        {
            NumberFormatProvider culture = rules.i;
            buffer = new CharBuffer(culture.CurrencyDecimalSeparator, culture.CurrencyGroupSeparator);
            IReadOnlyList<FormatSection> sectionTokens = tree.d.rm;

            // Accepts 5, 6 or 7 elements. Six adds a decimal point, and seven also reads the
            // fraction length from index 5. Other counts throw NotSupportedException, and count 5
            // leaves both values at their defaults.
            switch (sectionTokens.Count)
            {
                case 5:
                    break;
                case 6:
                    hasDecimalPoint = true;
                    break;
                case 7:
                    hasDecimalPoint = true;
                    fractionDigits = sectionTokens[5].a.d;
                    break;
                default:
                    throw new NotSupportedException("尝试将不支持的语法树传入");
            }

            SyntaxToken lastToken = sectionTokens[sectionTokens.Count - 1].a;
            // The substring starts one character past lastToken.c and takes lastToken.d - 1
            // characters; with c = 10 and d = 5 that is Substring(11, 4).
            ConstantString = tree.c.Substring(lastToken.c + 1, lastToken.d - 1);
            Source = tree.c;
        }

        public override bool IsColorSection => false;

        public override FormatResultKind ResultKind => FormatResultKind.ColorizedSections;

        public override bool HasNumericOutput => true;

        public override IReadOnlyList<FormattedSection> GetSections(double value)
        {
            PackedNumber valueCore = PackedNumber.FromDoubleShifted(value);
            valueCore = valueCore.RoundRelative(fractionDigits);

            // A new array is built on each call, and only section 0's text depends on the value.
            var result = new[]
            {
                new FormattedSection(),      // (-)
                new FormattedSection { b = ColorName.Transparent, a = ConstantString }
            };

            buffer.u();

            if (fractionDigits > 0)
            {
                PackedNumber.PackedDigitView decimalPoint = valueCore.FractionDigits;
                buffer.b(decimalPoint, fractionDigits);
            }

            if (hasDecimalPoint)
                buffer.e();

            PackedNumber.PackedDigitView masterPattern = valueCore.IntegerDigits;

            // The integer digits go through buffer.d with 1, whereas LiteralTextFormat uses
            // buffer.c.
            buffer.d(masterPattern, 1);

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
