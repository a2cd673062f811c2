/*
 * Builds the display labels for date-grouped pivot items: one label for values below the grouping
 * range, one for values above it, and the list of group labels for a given grouping unit. Each
 * formatter asks GetStringFormat for a culture-specific format stored in the resource strings and
 * uses a built-in .NET format when that lookup is null or empty. A null culture is always replaced
 * by the current culture before formatting. For days, the labels are either a fixed calendar of
 * every day of a leap year or consecutive date ranges walked from the lower bound.
 */
using GrapeCity.Documents.Excel.Resources;
using System.Globalization;
using System.Collections.Generic;



namespace GrapeCity.Documents.Excel
{
    internal static class PivotDateGroupHelper
    {
        /// <summary>
        /// Resource keys looked up per culture. An empty or missing entry falls back to the default
        /// format that each caller passes in.
        /// </summary>
        const string datefmtKey = "Pivot_DateGroup_DayFormat";
        const string datetimefmtKey = "Pivot_DateGroup_HourFormat";
        const string monthfmtKey = "Pivot_DateGroup_MonthFormat";
        const string quarterfmtKey = "Pivot_DateGroup_QuarterFormat";
        const string yearfmtKey = "Pivot_DateGroup_YearFormat";

        /// <summary>
        /// For hours, minutes and seconds the label is a fixed literal that ignores value and
        /// culture. For any other unit it is "&lt;" plus value in the culture's short date pattern.
        /// </summary>
        public static string GetLessThanLabel(CalcAnchor baseField, System.DateTime value, CultureInfo culture)
        {
            if (baseField == CalcAnchor.Hours || baseField == CalcAnchor.Minutes || baseField == CalcAnchor.Seconds)
                return "<1/0/1900";

            return "<" + ToDateString(value, culture);
        }

        /// <summary>
        /// Mirrors GetLessThanLabel with "&gt;": time units give a fixed literal, and other units
        /// give "&gt;" plus the short date of value.
        /// </summary>
        public static string GetGreaterThanLabel(CalcAnchor baseField, System.DateTime value, CultureInfo culture)
        {
            if (baseField == CalcAnchor.Hours || baseField == CalcAnchor.Minutes || baseField == CalcAnchor.Seconds)
                return ">1/0/1900";

            return ">" + ToDateString(value, culture);
        }

        /// <summary>
        /// Only the Days case reads groupBy and both bounds, and Years reads only the bound years.
        /// Seconds and Minutes share the same 60 labels, and a unit with no case here returns an
        /// empty list.
        /// </summary>
        public static IReadOnlyList<string> GetGroupLabels(CalcAnchor baseField, System.DateTime lowerBound, System.DateTime upperBound, double groupBy, CultureInfo culture)
        {
            culture = GetCultureInfo(culture);
            var strItems = new List<string>();
            switch (baseField)
            {
                case CalcAnchor.Seconds:
                case CalcAnchor.Minutes:
                    {
                        for (int i = 0; i < 60; i++)
                        {
                            // Alignment 0 leaves the width alone and D2 pads to two digits, so 5
                            // becomes ":05".
                            strItems.Add(string.Format(ConverterSettings.e, ":{0, 0:D2}", i));
                        }
                        break;
                    }
                case CalcAnchor.Hours:
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            strItems.Add(HourToString(i, culture));
                        }
                        break;
                    }
                case CalcAnchor.Days:
                    {
                        // A group size of exactly 1 ignores the bounds and returns the full
                        // 366-label day calendar.
                        if (groupBy == 1)
                        {
                            return GetMonthDayLabels(culture);
                        }

                        var start = lowerBound.Date;
                        // The size is rounded up with a floor of 1: 2.3 gives 3-day groups, and 0,
                        // negative or 0.5 give single-day groups.
                        var length = System.Math.Max(1, (int)System.Math.Ceiling(groupBy));
                        bool isSingleDayGroup = length == 1;
                        // The upper date is exclusive. Lower Jan 1, upper Jan 8 and length 3 give
                        // starts Jan 1, Jan 4 and Jan 7. A lower date on or after the upper date
                        // yields no labels.
                        while (start < upperBound.Date)
                        {
                            var end = start.AddDays(length);
                            if (isSingleDayGroup)
                            {
                                strItems.Add(ToDateString(start, culture, "d-MMM"));
                            }
                            else
                            {
                                var endInclusive = end.AddDays(-1);
                                // This clamps the last, partial group. In the Jan 7 case above,
                                // end Jan 10 would give Jan 9, so the end is pulled back to Jan 7.
                                if (endInclusive >= upperBound.Date) endInclusive = upperBound.Date.AddDays(-1);
                                var str = ToDateString(start, culture) + " - " + ToDateString(endInclusive, culture);
                                strItems.Add(str);
                            }
                            start = end;
                        }
                        break;
                    }
                case CalcAnchor.Months:
                    {
                        for (int i = 1; i <= 12; i++)
                        {
                            strItems.Add(MonthToString(i, culture));
                        }
                        break;
                    }
                case CalcAnchor.Quarters:
                    {
                        for (int i = 1; i <= 4; i++)
                        {
                            strItems.Add(QuarterToString(i, culture));
                        }

                        break;
                    }
                case CalcAnchor.Years:
                    {
                        // Both years are included. A lower year greater than the upper year gives
                        // an empty list.
                        for (int i = lowerBound.Year; i <= upperBound.Year; i++)
                        {
                            strItems.Add(YearToString(i, culture));
                        }
                        break;
                    }
            }
            return strItems;
        }

        public static IReadOnlyList<string> GetMonthDayLabels(CultureInfo culture)
        {
            culture = GetCultureInfo(culture);
            var dates = new List<string>();
            for (int month = 1; month <= 12; month++)
            {
                // Year 2000 is a leap year, so February runs to 29 and the list holds 366 labels.
                var dayCount = System.DateTime.DaysInMonth(2000, month);
                for (int day = 1; day <= dayCount; day++)
                {
                    dates.Add(ToDateString(new System.DateTime(2000, month, day), culture, "d-MMM"));
                }
            }

            return dates;
        }

        /// <summary>
        /// Uses the culture's standard short date pattern directly, with no resource lookup.
        /// </summary>
        private static string ToDateString(System.DateTime value, CultureInfo culture) => value.ToString("d", GetCultureInfo(culture));
        /// <summary>
        /// Uses the day-format resource when present, otherwise defaultFormat, such as "d-MMM".
        /// </summary>
        private static string ToDateString(System.DateTime value, CultureInfo culture, string defaultFormat)
        {
            culture = GetCultureInfo(culture);
            var fmt = GetStringFormat(datefmtKey, culture, defaultFormat);
            return value.ToString(fmt, culture);
        }

        private static string HourToString(int hour, CultureInfo culture)
        {
            culture = GetCultureInfo(culture);
            // Today at midnight plus hour, so only the time part reaches the format. With "h tt"
            // in en-US, 13 gives "1 PM".
            var nowDateTime = System.DateTime.Today;
            nowDateTime = nowDateTime.AddHours(hour);
            var fmt = GetStringFormat(datetimefmtKey, culture, "h tt");
            return nowDateTime.ToString(fmt, culture);
        }

        private static string MonthToString(int month, CultureInfo culture)
        {
            culture = GetCultureInfo(culture);
            var fmt = GetStringFormat(monthfmtKey, culture, "MMM");
            // A fixed date in the given month, so only the month part of the format has any
            // effect.
            return new System.DateTime(2000, month, 1).ToString(fmt, culture);
        }

        private static string QuarterToString(int quarter, CultureInfo culture)
        {
            var fmt = GetStringFormat(quarterfmtKey, GetCultureInfo(culture), "Qtr{0}");
            // fmt is a composite format with {0} for the quarter, so the default "Qtr{0}" with 3
            // gives "Qtr3". It is formatted with ConverterSettings.e instead of the culture.
            return string.Format(ConverterSettings.e, fmt, quarter);
        }

        private static string YearToString(int year, CultureInfo culture)
        {
            culture = GetCultureInfo(culture);
            var fmt = GetStringFormat(yearfmtKey, culture, "yyyy");
            // The year must be from 1 to 9999, or the DateTime constructor throws.
            return new System.DateTime(year, 1, 1).ToString(fmt, culture);
        }

        private static string GetStringFormat(string resourceKey, CultureInfo culture, string defaultFormat)
        {
            var fmt = ResourceStrings.GetStringWithCulture(resourceKey, culture);
            if (!string.IsNullOrEmpty(fmt)) return fmt;
            return defaultFormat;
        }

        /// <summary>
        /// Every formatter routes through here, so passing null means CultureInfo.CurrentCulture.
        /// </summary>
        private static CultureInfo GetCultureInfo(CultureInfo info) => info ?? CultureInfo.CurrentCulture;
    }
}
