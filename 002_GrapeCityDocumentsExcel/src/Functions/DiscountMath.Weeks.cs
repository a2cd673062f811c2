using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// ISO 8601 weeks (Monday start, week 1 holding the first Thursday), as WEEKNUM type 21 and
    /// ISOWEEKNUM count them.
    /// </summary>
    internal static partial class DiscountMath
    {
        public static int IsoWeekOfYear(DateTime date)
        {
            return ISOWeek.GetWeekOfYear(date);
        }

        /// <summary>
        /// The Monday that starts ISO week 1 of the year, e.g. 30 December 2024 for 2025.
        /// </summary>
        public static DateTime GetDateInWeek1(int year)
        {
            return ISOWeek.GetYearStart(year);
        }
    }
}
