using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static partial class CalcHelpers
    {
        /// <summary>Every cell of the result holds the error (the text functions' answer to a bad argument).</summary>
        public static void FillWithError(ref CellGrid3 grid, CalcError error)
        {
            for (int row = 0; row < grid.Rows; row++)
            {
                for (int column = 0; column < grid.Columns; column++)
                {
                    grid[row, column] = new CalcValue { Error = error };
                }
            }
        }

        public static void w(ref CellGrid3 grid, CalcError error) => FillWithError(ref grid, error);

        /// <summary>The value as text in the culture (numbers formatted, TRUE/FALSE), or its conversion error.</summary>
        public static string ToText(ref CalcError error, IIndexedValues scope, CalcValue value, FormatContext culture)
        {
            return ValueConverter.ToText(value, ref error, scope, culture);
        }

        public static string m(ref CalcError error, IIndexedValues scope, CalcValue value, FormatContext culture) => ToText(ref error, scope, value, culture);

        /// <summary>Whether an argument is a reference of more than one area, which the text functions refuse.</summary>
        public static bool x(List<RangeReference> arguments)
        {
            foreach (RangeReference argument in arguments)
            {
                if (argument != null && argument.AreaCount > 1)
                {
                    return true;
                }
            }
            return false;
        }

        private static readonly string[] ThaiDigits = { "ศูนย์", "หนึ่ง", "สอง", "สาม", "สี่", "ห้า", "หก", "เจ็ด", "แปด", "เก้า" };

        private static readonly string[] ThaiPlaces = { "", "สิบ", "ร้อย", "พัน", "หมื่น", "แสน" };

        /// <summary>
        /// A whole number in Thai words (BAHTTEXT): six-digit groups joined by ล้าน (million); ten
        /// is สิบ, twenty ยี่สิบ, and a last 1 after higher digits is เอ็ด (11 สิบเอ็ด, 101
        /// หนึ่งร้อยเอ็ด); 0 is ศูนย์. The sign is the caller's.
        /// </summary>
        public static string ToThaiText(long number)
        {
            if (number < 0)
            {
                number = -number;
            }
            if (number == 0)
            {
                return ThaiDigits[0];
            }
            StringBuilder text = new StringBuilder();
            long millions = number / 1000000;
            int rest = (int)(number % 1000000);
            if (millions > 0)
            {
                text.Append(ToThaiText(millions)).Append("ล้าน");
            }
            for (int place = 5; place >= 0; place--)
            {
                int digit = rest / (int)System.Math.Pow(10, place) % 10;
                if (digit == 0)
                {
                    continue;
                }
                if (place == 1)
                {
                    text.Append(digit == 1 ? string.Empty : digit == 2 ? "ยี่" : ThaiDigits[digit]).Append(ThaiPlaces[1]);
                }
                else if (place == 0)
                {
                    text.Append(digit == 1 && number > 9 ? "เอ็ด" : ThaiDigits[digit]);
                }
                else
                {
                    text.Append(ThaiDigits[digit]).Append(ThaiPlaces[place]);
                }
            }
            return text.ToString();
        }
    }
}
