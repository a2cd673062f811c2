using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell value's text as the filters, list validations and the CSV writer compare or write it:
    /// logicals and errors are the special values (IsSpecialValue) written as TRUE/FALSE and their error text
    /// (GetSpecialText); text is itself (IsText); a number is written in General form (15 significant digits)
    /// in the workbook's culture (Format).
    /// </summary>
    internal static class CellTextFormatter
    {
        /// <summary>The value is text.</summary>
        public static bool IsText(object value) => value is string;

        /// <summary>The value is a special value: a logical or an error.</summary>
        public static bool IsSpecialValue(object value) => value is bool || value is CalcError;

        /// <summary>A special value's text (TRUE/FALSE, #DIV/0! ...); null for any other value.</summary>
        public static string GetSpecialText(object value, FormatContext culture)
        {
            if (value is bool logical)
            {
                return logical ? "TRUE" : "FALSE";
            }
            if (value is CalcError error)
            {
                return CalcErrors.GetErrorText(error);
            }
            return null;
        }

        /// <summary>Any value's text: a special value's, text as it is, a number in General form, nothing for an empty value.</summary>
        public static string Format(object value, FormatContext culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string special = GetSpecialText(value, culture);
            if (special != null)
            {
                return special;
            }
            if (value is string text)
            {
                return text;
            }
            if (CellValueConverter.a(value))
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("G15", (IFormatProvider)culture ?? CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, (IFormatProvider)culture ?? CultureInfo.InvariantCulture);
        }
    }
}
