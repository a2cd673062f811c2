/*
 * Formats a number for a single-section pattern of an integer digit run, an optional decimal point
 * and fraction run, and a trailing symbol. The constructor reads the digit counts and the symbol
 * from the tree once, according to the number of top-level elements. FormatNumber then reuses one
 * buffer for every call.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a parsed single-section number model that ends with a symbol character.
    /// </summary>
    internal sealed class DigitPatternFormat : NumberFormatBase2
    {
        public DigitPatternFormat(FormatSyntaxTree tree, FormatContext rules)
        {
            NumberFormatProvider culture = rules.i;
            buffer = new CharBuffer(culture.CurrencyDecimalSeparator, culture.CurrencyGroupSeparator);
            IReadOnlyList<FormatSection> sectionTokens = tree.d.rm;
            integerDigits = sectionTokens[0].a.d;

            // The element count sets the shape: 2 is digits and symbol, 3 adds a decimal point,
            // and 4 also reads a fraction length from index 2. Any other count throws
            // ArgumentException.
            switch (sectionTokens.Count)
            {
                case 2:
                {
                    hasDecimalPoint = false;
                    break;
                }
                case 3:
                {
                    hasDecimalPoint = true;
                    break;
                }
                case 4:
                {
                    hasDecimalPoint = true;
                    fractionDigits = sectionTokens[2].a.d;
                    break;
                }
                default:
                    throw new ArgumentException("Invalid tree structure.", "tree");
            }

            // Only the first character of the text that CurrencyFormatter.a returns for the last
            // element is kept.
            symbol = CurrencyFormatter.a(sectionTokens[sectionTokens.Count - 1].a, tree.c)[0];
            Source = tree.c;
        }

        /// <inheritdoc />
        public override bool IsColorSection => false;

        /// <inheritdoc />
        public override FormatResultKind ResultKind => FormatResultKind.NumberOrText;

        /// <inheritdoc />
        public override bool HasNumericOutput => true;

        /// <inheritdoc />
        public override string FormatNumber(double value)
        {
            buffer.u();

            PackedNumber valueCore = PackedNumber.FromDoubleShifted(value);
            // The shift comes before rounding, so fractionDigits counts places of the shifted
            // value.
            valueCore = valueCore.ShiftPosition(2);
            valueCore = valueCore.RoundRelative(fractionDigits);

            buffer.u();
            // Calls run from the symbol at the end of the pattern back to the sign at its start:
            // symbol, fraction digits, decimal point, integer digits with integerDigits, then '-'.
            buffer.h(symbol);
            if (fractionDigits > 0)
            {
                PackedNumber.PackedDigitView decimalPoint = valueCore.FractionDigits;
                buffer.b(decimalPoint, fractionDigits);
            }

            // The decimal point depends on hasDecimalPoint alone, so a pattern with a point but no
            // fraction digits still passes it.
            if (hasDecimalPoint)
                buffer.e();

            PackedNumber.PackedDigitView ints = valueCore.IntegerDigits;
            buffer.c(ints, integerDigits);

            if (valueCore.IsNegative)
                buffer.h('-');

            return new string(buffer.x());
        }

        /// <summary>
        /// The minimum integer digit count.
        /// </summary>
        private readonly int integerDigits;

        /// <summary>
        /// The digit length of fraction part.
        /// </summary>
        private readonly int fractionDigits;

        /// <summary>
        /// Whether the pattern has a decimal point.
        /// </summary>
        private readonly bool hasDecimalPoint;

        private readonly char symbol;

        // The reference to the pre-allocated buffer.
        private readonly CharBuffer buffer;
    }
}
