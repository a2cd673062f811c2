/*
 * Reads trimmed cell or CSV text as a double and, where the text implies one, a number format
 * code. The main method strips parentheses, a sign, a currency symbol and a trailing percent sign
 * in that order, then tries a culture-aware numeric parse whose group separators GroupsValid must
 * accept. When that fails and no symbol or percent was seen, it tries a date or time parse,
 * turning the result into an OLE Automation serial. ToFormatCode turns the culture's short date
 * pattern into a format code, and CountOf counts time separators to decide whether seconds are
 * shown.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal sealed partial class NumberFormatCache
    {
        /// <summary>
        /// Reads a number from text as typed into a cell or a CSV field (buffer[start..end],
        /// both ends included) and the number format it was written in: "12%" is 0.12 in "0%",
        /// "$1,234.50" is 1234.5 in "$#,##0.00", "(5)" is -5, "1.5E+3" is 1500 in "0.00E+00",
        /// "1/2/2024" a date serial in the culture's short date format, "13:30" a time in "h:mm";
        /// a plain number has no format (null). False when the text is no number.
        /// </summary>
        public bool b(char[] buffer, int start, int end, out double number, out string numberFormat, FormatContext culture)
        {
            number = 0;
            numberFormat = null;
            // Both ends are inclusive, so start equal to end reads one character; only end below
            // start is rejected.
            if (buffer == null || end < start)
                return false;
            string text = new string(buffer, start, end - start + 1).Trim();
            if (text.Length == 0)
                return false;
            FormatContext context = culture ?? FormatContext.Invariant;
            NumberFormatInfo nfi = context.NumberFormat ?? CultureInfo.InvariantCulture.NumberFormat;

            bool negative = false;
            // The length check needs at least one character between the parentheses, so "()" is
            // left as text and fails later.
            if (text.Length > 2 && text[0] == '(' && text[text.Length - 1] == ')')
            {
                negative = true;
                text = text.Substring(1, text.Length - 2).Trim();
            }
            if (text.StartsWith("-", StringComparison.Ordinal) || text.StartsWith("+", StringComparison.Ordinal))
            {
                // XOR lets the signs cancel: "(-5)" sets negative, then the minus flips it back
                // and the result is 5.
                negative ^= text[0] == '-';
                text = text.Substring(1).Trim();
            }

            string symbol = null;
            // The culture's symbol is tried before "$", and a prefix before a suffix; the first
            // match wins, so at most one symbol is removed.
            foreach (string candidate in new[] { nfi.CurrencySymbol, "$" })
            {
                if (!string.IsNullOrEmpty(candidate) && text.StartsWith(candidate, StringComparison.Ordinal))
                {
                    symbol = candidate;
                    text = text.Substring(candidate.Length).Trim();
                    break;
                }
                if (!string.IsNullOrEmpty(candidate) && text.EndsWith(candidate, StringComparison.Ordinal))
                {
                    symbol = candidate;
                    text = text.Substring(0, text.Length - candidate.Length).Trim();
                    break;
                }
            }
            // A minus after the symbol, as in "$-5", counts only when no sign was seen before.
            if (text.StartsWith("-", StringComparison.Ordinal) && !negative)
            {
                negative = true;
                text = text.Substring(1).Trim();
            }

            bool percent = text.EndsWith("%", StringComparison.Ordinal);
            if (percent)
                text = text.Substring(0, text.Length - 1).Trim();
            // Text that was only "%" or only a symbol ends up empty here.
            if (text.Length == 0)
                return false;

            bool grouped = !string.IsNullOrEmpty(nfi.NumberGroupSeparator) && text.Contains(nfi.NumberGroupSeparator);
            int point = text.IndexOf(nfi.NumberDecimalSeparator, StringComparison.Ordinal);
            int exponent = text.IndexOfAny(new[] { 'E', 'e' });
            // No leading sign is allowed because signs were handled above. Grouped text must also
            // pass GroupsValid over the integer part, which ends at the decimal separator, else at
            // the exponent, else at the end of the text.
            if (double.TryParse(text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent, nfi, out double value)
                && (!grouped || GroupsValid(text, nfi, point < 0 ? (exponent < 0 ? text.Length : exponent) : point)))
            {
                // For "1,234.50" the point is at 5 and the length is 8, so 8 - 5 - 1 = 2 decimals.
                // For "1.5E+3" it is 3 - 1 - 1 = 1, which gives "0.0E+00".
                int decimals = point < 0 ? 0 : (exponent > point ? exponent : text.Length) - point - nfi.NumberDecimalSeparator.Length;
                string fraction = decimals > 0 ? "." + new string('0', decimals) : string.Empty;
                // Percent takes precedence, then exponent, then symbol, then grouping; a plain
                // number keeps a null format.
                if (percent)
                {
                    // "12%" gives 0.12 and "0%"; "12.5%" gives 0.125 and "0.0%".
                    value /= 100;
                    numberFormat = "0" + fraction + "%";
                }
                else if (exponent >= 0)
                {
                    numberFormat = "0" + (decimals > 0 ? fraction : ".00") + "E+00";
                }
                else if (symbol != null)
                {
                    numberFormat = "\"" + symbol + "\"#,##0" + fraction;
                }
                else if (grouped)
                {
                    numberFormat = "#,##0" + fraction;
                }
                // The sign is applied last, so no format code ever carries it.
                number = negative ? -value : value;
                return true;
            }
            // Text that had a symbol or a percent sign is never tried as a date.
            if (symbol != null || percent)
                return false;

            // Dates and times, as the culture writes them.
            DateTimeFormatInfo dfi = context.ch?.DateTimeFormat ?? CultureInfo.InvariantCulture.DateTimeFormat;
            // Only text with a date or time separator or a month name is taken for a date.
            bool dateLike = text.IndexOfAny(new[] { '/', '-', ':' }) >= 0 || text.Contains(dfi.DateSeparator) || text.Contains(dfi.TimeSeparator);
            // Any letter qualifies, so month names and AM/PM text reach the date parse.
            foreach (char c in text)
                dateLike |= char.IsLetter(c);
            // Negative text is never a date. NoCurrentDateDefault leaves time-only text on the
            // minimum date, which the next line uses to tell that no date was given.
            if (!negative && dateLike && DateTime.TryParse(text, dfi, DateTimeStyles.NoCurrentDateDefault | DateTimeStyles.AllowWhiteSpaces, out DateTime date))
            {
                bool hasDate = date.Date != DateTime.MinValue.Date;
                // "0:00" has a zero time of day, but its separator still marks it as a time.
                bool hasTime = date.TimeOfDay != TimeSpan.Zero || text.Contains(dfi.TimeSeparator);
                if (!hasDate && !hasTime)
                    return false;
                // The length checks stop an empty designator from matching every text.
                bool twelveHour = text.IndexOf(dfi.AMDesignator, StringComparison.OrdinalIgnoreCase) >= 0 && dfi.AMDesignator.Length > 0
                    || text.IndexOf(dfi.PMDesignator, StringComparison.OrdinalIgnoreCase) >= 0 && dfi.PMDesignator.Length > 0;
                // "13:30:00" has two separators, so it shows seconds even though they are zero.
                bool seconds = date.Second != 0 || CountOf(text, dfi.TimeSeparator) >= 2;
                string time = "h:mm" + (seconds ? ":ss" : string.Empty) + (twelveHour ? " AM/PM" : string.Empty);
                if (hasDate)
                {
                    // The day serial plus the fraction of the day, so noon adds 0.5.
                    number = date.Date.ToOADate() + date.TimeOfDay.TotalDays;
                    string dateCode = ToFormatCode(dfi.ShortDatePattern);
                    numberFormat = hasTime ? dateCode + " " + time : dateCode;
                }
                else
                {
                    // A time alone is just the fraction of a day: 13:30 gives 0.5625 with "h:mm".
                    number = date.TimeOfDay.TotalDays;
                    numberFormat = time;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts non-overlapping ordinal matches; an empty part returns 0 so the loop can always
        /// advance.
        /// </summary>
        private static int CountOf(string text, string part)
        {
            if (string.IsNullOrEmpty(part))
                return 0;
            int count = 0;
            for (int i = text.IndexOf(part, StringComparison.Ordinal); i >= 0; i = text.IndexOf(part, i + part.Length, StringComparison.Ordinal))
                count++;
            return count;
        }

        /// <summary>Group separators stand every three digits before the decimal point.</summary>
        private static bool GroupsValid(string text, NumberFormatInfo nfi, int integerEnd)
        {
            // "1,234,567" splits into "1", "234" and "567" and passes. "12,34" fails on the
            // two-digit group, and ",123" fails on its empty first group.
            string[] groups = text.Substring(0, integerEnd).Split(new[] { nfi.NumberGroupSeparator }, StringSplitOptions.None);
            for (int i = 1; i < groups.Length; i++)
            {
                if (groups[i].Length != 3)
                    return false;
            }
            return groups[0].Length > 0 && groups[0].Length <= 3;
        }

        /// <summary>A .NET date pattern as a number format code (M/d/yyyy -> m/d/yyyy).</summary>
        private static string ToFormatCode(string pattern)
        {
            var code = new System.Text.StringBuilder();
            foreach (char c in pattern)
            {
                // "M" becomes "m", and "d", "y" and the listed separators are kept. Other letters
                // are lowercased, and every other character is escaped with a backslash, so
                // "dd.MM.yyyy" becomes "dd.mm.yyyy".
                if (c == 'M')
                    code.Append('m');
                else if (c == '/' || c == '-' || c == '.' || c == ' ' || c == 'd' || c == 'y')
                    code.Append(c);
                else if (char.IsLetter(c))
                    code.Append(char.ToLowerInvariant(c));
                else
                    code.Append('\\').Append(c);
            }
            return code.ToString();
        }
    }
}
