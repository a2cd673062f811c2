using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell's or criterion's value read as the conditional formats, validations and filters
    /// compare it: as a number (a number as it is, a date as its serial, a logical as 1 or 0, text
    /// that reads as a number in the workbook's culture) or as a logical (a logical as it is, a
    /// number true unless 0, the texts TRUE and FALSE in any case).
    /// </summary>
    internal static class CellValueConverter
    {
        /// <summary>The value is a number (of any numeric type).</summary>
        public static bool a(object value)
        {
            return value is double || value is int || value is long || value is float || value is decimal
                || value is short || value is byte || value is sbyte || value is uint || value is ulong || value is ushort;
        }

        public static bool IsNumber(object value) => a(value);

        /// <summary>The value as a number, or null when it reads as none.</summary>
        public static double? b(object value, FormatContext culture)
        {
            if (value == null)
            {
                return null;
            }
            if (a(value))
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            if (value is bool logical)
            {
                return logical ? 1d : 0d;
            }
            if (value is DateTime date)
            {
                return OleDateConverter.ToOaDateAdjusted(date);
            }
            if (value is TimeSpan span)
            {
                return span.TotalDays;
            }
            string text = value as string;
            double number;
            if (text != null && double.TryParse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, (IFormatProvider)culture ?? CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            return null;
        }

        public static double? TryGetNumber(object value, FormatContext culture) => b(value, culture);

        /// <summary>The value as a number; NaN when it reads as none, so that every comparison with it fails.</summary>
        public static double ToNumber(object value, FormatContext culture) => b(value, culture) ?? double.NaN;

        /// <summary>The value as a logical, or null when it reads as none.</summary>
        public static bool? ToLogical(object value)
        {
            if (value is bool logical)
            {
                return logical;
            }
            if (a(value))
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0d;
            }
            string text = value as string;
            if (text != null)
            {
                if (string.Equals(text.Trim(), "TRUE", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (string.Equals(text.Trim(), "FALSE", StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return null;
        }
    }
}
