using System;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads a number typed as text the way a cell takes input: an optional sign or parentheses
    /// for a negative value, an optional currency sign before or after the digits, digits with
    /// group separators, a decimal part, an exponent (1E3) and trailing percent signs (each one
    /// divides by 100). The static TryParse (also a) takes the separators and currency sign from
    /// the caller: the caller's own separators (userGroup, userDecimal) win over the culture's
    /// (group, decimalSeparator) where the two share a character. The instance method c reads
    /// with a culture's separators and currency and also gives the number format the text
    /// implies (#,##0, 0%, 0.00E+00, a currency format, or General); ValueConverter keeps one per
    /// thread.
    /// </summary>
    internal sealed class NumberParser2
    {
        /// <summary>What the parser lets pass beyond the strict cell input rules.</summary>
        [Flags]
        internal enum Strictness
        {
            /// <summary>At most one percent sign, group separators only between groups of three
            /// digits, and no currency sign together with a percent sign.</summary>
            Strict = 0,
            /// <summary>Any number of percent signs, each dividing by 100.</summary>
            RemovePercentageCountChecks = 1,
            /// <summary>Group separators anywhere in the integer digits (they are dropped).</summary>
            RelaxUserGroupSeparatorPositionChecks = 2,
        }

        private const string GeneralFormat = "General";

        public static bool a(string text, out double value, char currencySymbol, Strictness strictness, char userGroup, char userDecimal, char group, char decimalSeparator)
        {
            return TryParse(text, out value, currencySymbol, strictness, userGroup, userDecimal, group, decimalSeparator);
        }

        public static bool TryParse(string text, out double value, char currencySymbol, Strictness strictness, char userGroup, char userDecimal, char group, char decimalSeparator)
        {
            NumberShape shape;
            return Parse(text, currencySymbol.ToString(), strictness, userGroup, userDecimal, group, decimalSeparator, out value, out shape);
        }

        /// <summary>
        /// Reads text with the culture's separators and currency (strict rules) and gives the
        /// format a cell takes from it; false, with number 0 and format null, when it is no number.
        /// </summary>
        public bool c(string text, out double number, out string format, FormatContext context)
        {
            NumberFormatInfo info = context.NumberFormat;
            string currency = info.CurrencySymbol;
            char group = FirstChar(info.NumberGroupSeparator, ',');
            char decimalSeparator = FirstChar(info.NumberDecimalSeparator, '.');
            NumberShape shape;
            if (!Parse(text, currency, Strictness.Strict, group, decimalSeparator, group, decimalSeparator, out number, out shape))
            {
                number = 0d;
                format = null;
                return false;
            }
            format = FormatOf(shape, currency);
            return true;
        }

        private static string FormatOf(NumberShape shape, string currency)
        {
            string decimals = shape.Decimals > 0 ? ".00" : string.Empty;
            if (shape.Exponent)
            {
                return "0.00E+00";
            }
            if (shape.Percent > 0)
            {
                return "0" + decimals + "%";
            }
            if (shape.Currency)
            {
                return "\"" + currency + "\"#,##0" + decimals;
            }
            if (shape.Grouped)
            {
                return "#,##0" + decimals;
            }
            return GeneralFormat;
        }

        private static char FirstChar(string text, char fallback)
        {
            return string.IsNullOrEmpty(text) ? fallback : text[0];
        }

        private struct NumberShape
        {
            public bool Grouped;
            public int Decimals;
            public bool Exponent;
            public int Percent;
            public bool Currency;
        }

        private static bool Parse(string text, string currency, Strictness strictness, char userGroup, char userDecimal, char group, char decimalSeparator, out double value, out NumberShape shape)
        {
            value = 0d;
            shape = new NumberShape();
            if (text == null)
            {
                return false;
            }
            string s = text.Trim();
            bool parentheses = false;
            if (s.Length >= 2 && s[0] == '(' && s[s.Length - 1] == ')')
            {
                parentheses = true;
                s = s.Substring(1, s.Length - 2).Trim();
            }
            if (s.Length == 0)
            {
                return false;
            }
            bool relaxGroups = (strictness & Strictness.RelaxUserGroupSeparatorPositionChecks) != 0;
            int pos = 0;
            bool signSeen = false;
            bool negative = false;
            // The sign and the currency sign may stand before the digits in either order (-$5, $-5).
            while (pos < s.Length)
            {
                char ch = s[pos];
                if ((ch == '+' || ch == '-') && !signSeen && !parentheses)
                {
                    signSeen = true;
                    negative = ch == '-';
                    pos = SkipSpaces(s, pos + 1);
                }
                else if (!shape.Currency && IsAt(s, pos, currency))
                {
                    shape.Currency = true;
                    pos = SkipSpaces(s, pos + currency.Length);
                }
                else
                {
                    break;
                }
            }
            StringBuilder digits = new StringBuilder(s.Length);
            int integerDigits = 0;
            int digitsSinceGroup = 0;
            bool inFraction = false;
            while (pos < s.Length)
            {
                char ch = s[pos];
                if (ch >= '0' && ch <= '9')
                {
                    digits.Append(ch);
                    if (inFraction)
                    {
                        shape.Decimals++;
                    }
                    else
                    {
                        integerDigits++;
                        digitsSinceGroup++;
                    }
                    pos++;
                }
                else if (!inFraction && IsDecimal(ch, userGroup, userDecimal, decimalSeparator))
                {
                    if (shape.Grouped && !relaxGroups && digitsSinceGroup != 3)
                    {
                        return false;
                    }
                    inFraction = true;
                    digits.Append('.');
                    pos++;
                }
                else if (!inFraction && IsGroup(ch, userGroup, userDecimal, group))
                {
                    // A group separator needs digits before it and, strictly, three digits
                    // between it and the previous one.
                    if (integerDigits == 0 || (shape.Grouped && !relaxGroups && digitsSinceGroup != 3))
                    {
                        return false;
                    }
                    shape.Grouped = true;
                    digitsSinceGroup = 0;
                    pos++;
                }
                else
                {
                    break;
                }
            }
            if (integerDigits + shape.Decimals == 0)
            {
                return false;
            }
            if (shape.Grouped && !inFraction && !relaxGroups && digitsSinceGroup != 3)
            {
                return false;
            }
            if (pos < s.Length && (s[pos] == 'E' || s[pos] == 'e'))
            {
                int exponentStart = pos + 1;
                int p = exponentStart;
                if (p < s.Length && (s[p] == '+' || s[p] == '-'))
                {
                    p++;
                }
                int exponentDigits = p;
                while (p < s.Length && s[p] >= '0' && s[p] <= '9')
                {
                    p++;
                }
                if (p == exponentDigits)
                {
                    return false;
                }
                digits.Append('E').Append(s, exponentStart, p - exponentStart);
                shape.Exponent = true;
                pos = p;
            }
            pos = SkipSpaces(s, pos);
            while (pos < s.Length)
            {
                if (s[pos] == '%')
                {
                    shape.Percent++;
                    pos = SkipSpaces(s, pos + 1);
                }
                else if (!shape.Currency && IsAt(s, pos, currency))
                {
                    shape.Currency = true;
                    pos = SkipSpaces(s, pos + currency.Length);
                }
                else
                {
                    return false;
                }
            }
            if ((strictness & Strictness.RemovePercentageCountChecks) == 0 && (shape.Percent > 1 || (shape.Percent > 0 && shape.Currency)))
            {
                return false;
            }
            double result;
            if (!double.TryParse(digits.ToString(), NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out result) || double.IsInfinity(result))
            {
                return false;
            }
            for (int i = 0; i < shape.Percent; i++)
            {
                result /= 100d;
            }
            value = negative || parentheses ? -result : result;
            return true;
        }

        private static bool IsDecimal(char ch, char userGroup, char userDecimal, char decimalSeparator)
        {
            return ch == userDecimal || (ch == decimalSeparator && ch != userGroup);
        }

        private static bool IsGroup(char ch, char userGroup, char userDecimal, char group)
        {
            return ch == userGroup || (ch == group && ch != userDecimal);
        }

        private static bool IsAt(string s, int pos, string part)
        {
            return !string.IsNullOrEmpty(part) && string.CompareOrdinal(s, pos, part, 0, part.Length) == 0;
        }

        private static int SkipSpaces(string s, int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
            {
                pos++;
            }
            return pos;
        }
    }
}
