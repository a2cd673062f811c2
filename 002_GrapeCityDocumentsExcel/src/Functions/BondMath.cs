using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The bond functions' date arithmetic: YearFrac is the fraction
    /// of a year between two dates under a day-count basis (as YEARFRAC counts it). The members
    /// that read argument ranges are written with those functions.
    /// </summary>
    internal static partial class BondMath
    {
        /// <summary>
        /// The year fraction from start to end (in either order) under basis 0 (US 30/360), 1
        /// (actual/actual), 2 (actual/360), 3 (actual/365) or 4 (European 30/360); any other basis
        /// is #NUM!.
        /// </summary>
        public static double YearFrac(ref CalcError error, DateTime start, DateTime end, int basis)
        {
            if (basis < 0 || basis > 4)
            {
                error = CalcError.Num;
                return 0d;
            }
            if (start > end)
            {
                DateTime swap = start;
                start = end;
                end = swap;
            }
            double actualDays = (end.Date - start.Date).TotalDays;
            switch (basis)
            {
                case 0:
                    return Days360(start, end, false) / 360d;
                case 2:
                    return actualDays / 360d;
                case 3:
                    return actualDays / 365d;
                case 4:
                    return Days360(start, end, true) / 360d;
                default:
                    return actualDays / ActualYearLength(start, end);
            }
        }

        /// <summary>
        /// Days between two dates counting 30-day months: the European rule moves every 31st to the
        /// 30th; the US rule moves a start on the 31st or the last day of February to the 30th, and
        /// an end on the 31st (or the last day of February, when the start is one too) to the 30th
        /// when the start is then the 30th.
        /// </summary>
        internal static double Days360(DateTime start, DateTime end, bool european)
        {
            int d1 = start.Day;
            int d2 = end.Day;
            if (european)
            {
                d1 = Math.Min(d1, 30);
                d2 = Math.Min(d2, 30);
            }
            else
            {
                bool startFebruaryEnd = start.Month == 2 && d1 == DateTime.DaysInMonth(start.Year, 2);
                bool endFebruaryEnd = end.Month == 2 && d2 == DateTime.DaysInMonth(end.Year, 2);
                if (startFebruaryEnd && endFebruaryEnd)
                {
                    d2 = 30;
                }
                if (d1 == 31 || startFebruaryEnd)
                {
                    d1 = 30;
                }
                if (d2 == 31 && d1 == 30)
                {
                    d2 = 30;
                }
            }
            return (end.Year - start.Year) * 360d + (end.Month - start.Month) * 30d + (d2 - d1);
        }

        /// <summary>
        /// The year length of the actual/actual basis: within a year, 366 when a 29 February lies
        /// in the span (or the one year is a leap year) and 365 otherwise; over longer spans, the
        /// average length of the calendar years touched.
        /// </summary>
        private static double ActualYearLength(DateTime start, DateTime end)
        {
            if (start.Year == end.Year)
            {
                return DateTime.IsLeapYear(start.Year) ? 366d : 365d;
            }
            if (end <= start.AddYears(1))
            {
                bool leapDayInside =
                    (DateTime.IsLeapYear(start.Year) && start <= new DateTime(start.Year, 2, 29)) ||
                    (DateTime.IsLeapYear(end.Year) && end >= new DateTime(end.Year, 2, 29));
                return leapDayInside ? 366d : 365d;
            }
            double days = (new DateTime(end.Year + 1, 1, 1) - new DateTime(start.Year, 1, 1)).TotalDays;
            return days / (end.Year - start.Year + 1);
        }
    }
}
