/*
 * Formats numbers in exponent form from a single-section pattern. The constructor reads the
 * integer and fraction digit counts, the exponent mark with its optional '+', and the exponent
 * digit count. FormatNumber rounds the value to the total digit slots, positions it, and passes
 * the exponent, mantissa and sign to the shared buffer.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a parsed single-section number model.
    /// </summary>
    internal sealed class ScientificNotationFormat : NumberFormatBase2
    {
        public ScientificNotationFormat(FormatSyntaxTree tree, FormatContext rules)
        {
            NumberFormatProvider culture = rules.i;
            buffer = new CharBuffer(culture.CurrencyDecimalSeparator, culture.CurrencyGroupSeparator);
            IReadOnlyList<FormatSection> sectionTokens = tree.d.rm;
            integerDigits = sectionTokens[0].a.d;

            // Three elements means no decimal point, 4 adds one, and 5 also reads a fraction count
            // from index 2. The last two elements are read as the exponent mark and the exponent
            // digits.
            switch (sectionTokens.Count)
            {
                case 3:
                {
                    hasDecimalPoint = false;
                    break;
                }
                case 4:
                {
                    hasDecimalPoint = true;
                    break;
                }
                case 5:
                {
                    hasDecimalPoint = true;
                    fractionDigits = sectionTokens[2].a.d;
                    break;
                }
                default:
                    throw new ArgumentException("Invalid tree structure.", "tree");
            }

            string exponentMark = CurrencyFormatter.a(sectionTokens[sectionTokens.Count - 2].a, tree.c);
            // A mark not starting with 'E' throws NumberFormatParseException, and a '+' as the
            // second character sets showExponentSign.
            if (exponentMark[0] != 'E')
            {
                throw new NumberFormatParseException();
            }

            showExponentSign = exponentMark[1] == '+';

            exponentDigits = sectionTokens[sectionTokens.Count - 1].a.d;
            Source = tree.c;
        }

        public override bool IsColorSection => false;

        public override FormatResultKind ResultKind => FormatResultKind.NumberOrText;

        public override string FormatNumber(double value)
        {
            buffer.u();

            PackedNumber valueCore = PackedNumber.FromDouble(value);
            int intsLength = valueCore.DigitCount;
            int maxLength = integerDigits + fractionDigits;
            // Digits beyond the integer and fraction slots are rounded away; with integerDigits 1,
            // fractionDigits 2 and DigitCount 5, the value is rounded to 3 digits.
            if (intsLength > maxLength)
            {
                valueCore = valueCore.RoundAbsolute(maxLength);
                intsLength = maxLength;
            }

            int ePad = maxLength - intsLength;
            // Each unused slot lowers minLength by one, but never below 1. With integerDigits 3,
            // fractionDigits 0 and DigitCount 1, ePad is 2 and minLength is 1; with DigitCount 2
            // it is 2.
            int minLength = Math.Max(1, integerDigits - ePad);

            valueCore = valueCore.WithFirstPosition(minLength);

            var expPow = valueCore.Span;
            // Calls run from the exponent back to the mantissa sign. A negative exponent always
            // gets '-', while '+' is passed only when the pattern asked for it.
            buffer.q(Math.Abs(expPow), exponentDigits);
            if (expPow < 0)
                buffer.h('-');
            else if (showExponentSign)
                buffer.h('+');

            buffer.h('E');

            if (fractionDigits > 0)
                buffer.b(valueCore.FractionDigits, fractionDigits);

            if (hasDecimalPoint)
                buffer.e();

            buffer.c(valueCore.IntegerDigits, integerDigits);

            if (valueCore.IsNegative)
                buffer.h('-');

            return new string(buffer.x());
        }

        /// <inheritdoc />
        public override bool HasNumericOutput => true;

        // The digit length of integral part.
        private readonly int integerDigits;

        // The digit length of fraction part.
        private readonly int fractionDigits;

        private readonly int exponentDigits;

        private readonly bool hasDecimalPoint;

        private readonly bool showExponentSign;

        // The reference to the pre-allocated buffer.
        private readonly CharBuffer buffer;
    }
}
