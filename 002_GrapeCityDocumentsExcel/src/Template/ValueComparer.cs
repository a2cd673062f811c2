/*
 * Compare ranks each value into a kind group, so values of different kinds order by rank alone and
 * values of one kind by that kind's own comparison. Rank and ToNumber must agree: every value
 * ranked 0 has to convert to a double. Dates and time spans become day counts, so they sort among
 * plain numbers.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The order a template sorts its data values in, the order a sheet sorts cells: numbers and
    /// dates (by value) before texts (case-insensitive), then logicals (FALSE before TRUE), then
    /// errors, and blank values (null, DBNull) last.
    /// </summary>
    internal static class ValueComparer
    {
        public static int Compare(object x, object y)
        {
            int rankX = Rank(x);
            int rankY = Rank(y);
            if (rankX != rankY)
            {
                // Different ranks decide on their own, so a number (rank 0) compared with a text
                // (rank 1) gives -1.
                return rankX < rankY ? -1 : 1;
            }
            switch (rankX)
            {
                case 0:
                    // A DateTime turns into its OLE Automation date, so it compares with numbers
                    // by day count.
                    return ToNumber(x).CompareTo(ToNumber(y));
                case 1:
                    return string.Compare(Convert.ToString(x, CultureInfo.CurrentCulture), Convert.ToString(y, CultureInfo.CurrentCulture), StringComparison.CurrentCultureIgnoreCase);
                case 2:
                    return ((bool)x).CompareTo((bool)y);
                case 3:
                    return ((CalcError)x).CompareTo((CalcError)y);
                default:
                    // Two blank values count as equal.
                    return 0;
            }
        }

        private static int Rank(object value)
        {
            if (value == null || value is DBNull)
            {
                return 4;
            }
            if (value is bool)
            {
                return 2;
            }
            if (value is CalcError)
            {
                return 3;
            }
            if (value is DateTime || value is TimeSpan || CellValueConverter.a(value))
            {
                return 0;
            }
            // Any value no check above matches ranks as text.
            return 1;
        }

        private static double ToNumber(object value)
        {
            if (value is DateTime date)
            {
                return date.ToOADate();
            }
            if (value is TimeSpan time)
            {
                return time.TotalDays;
            }
            // Other rank-0 values are converted with the invariant culture.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
