/*
 * Formats a two-section number pattern in which negative values get red. The constructor reads the
 * layout from the first section's element count and, when a fraction is present, the fraction
 * lengths of both sections. GetColor and FormatNumber then choose red for negatives and no color
 * otherwise.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal sealed class NegativeColorNumberFormat : NumberFormatBase2
    {
        public NegativeColorNumberFormat(FormatSyntaxTree tree, FormatContext rules)
        {
            NumberFormatProvider culture = rules.i;
            buffer = new CharBuffer(culture.CurrencyDecimalSeparator, culture.CurrencyGroupSeparator);
            IReadOnlyList<FormatSection> primarySection = tree.d.rm;
            IReadOnlyList<FormatSection> s1Section = primarySection[0].rm;
            IReadOnlyList<FormatSection> s2Section = primarySection[2].rm;

            // Four elements means no decimal point and 5 adds one. Six also reads the fraction
            // lengths from index 5 of the first section and index 6 of the second, while counts 4
            // and 5 leave both lengths at 0.
            switch (s1Section.Count)
            {
                case 4:
                    break;
                case 5:
                    hasDecimalPoint = true;
                    break;
                case 6:
                    hasDecimalPoint = true;
                    positiveFractionDigits = s1Section[5].a.d;
                    negativeFractionDigits = s2Section[6].a.d;
                    break;
                default:
                    throw new NotSupportedException("尝试将不支持的语法树传入");
            }

            string color = tree.c;
            // Red is fixed here, and no color element of the tree is read.
            negativeColor = ColorName.Red;
            Source = color;
        }

        public override bool IsColorSection => true;

        public override FormatResultKind ResultKind => FormatResultKind.Color;

        public override ColorName? GetColor(double value)
        {
            // Values below zero get red, and all other values defer to the base, which returns
            // null.
            if (value < 0)
                return negativeColor;
            return base.GetColor(value);
        }

        public override bool HasNumericOutput => true;

        public override string FormatNumber(double value, out ColorName? color)
        {
            buffer.u();

            PackedNumber valueCore = PackedNumber.FromDoubleShifted(value);
            int minLength;
            // The sign picks both the color and which section's fraction length governs rounding
            // and output.
            if (valueCore.IsNotNegative)
            {
                minLength = positiveFractionDigits;
                color = default;
            }
            else
            {
                color = negativeColor;
                minLength = negativeFractionDigits;
            }

            valueCore = valueCore.RoundRelative(minLength);

            if (minLength > 0)
            {
                PackedNumber.PackedDigitView decimalPoint = valueCore.FractionDigits;
                buffer.b(decimalPoint, minLength);
            }

            if (hasDecimalPoint)
                buffer.e();

            PackedNumber.PackedDigitView ints = valueCore.IntegerDigits;

            // No '-' is passed to the buffer here, unlike the single-section formats.
            buffer.d(ints, 1);

            return new string(buffer.x());
        }

        private readonly bool hasDecimalPoint;
        private readonly int positiveFractionDigits;
        private readonly int negativeFractionDigits;
        private readonly ColorName negativeColor;
        private readonly CharBuffer buffer;
    }
}
