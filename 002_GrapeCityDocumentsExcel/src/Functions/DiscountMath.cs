using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The date functions' arithmetic under the names their files call: YearFrac is YEARFRAC
    /// on serial numbers. The members that read argument ranges are written with those functions.
    /// </summary>
    internal static partial class DiscountMath
    {
        /// <summary>
        /// The year fraction between two serial dates under the truncated basis (BondMath.aq); a
        /// negative or out-of-range date, or a basis outside 0 to 4, is #NUM!.
        /// </summary>
        public static double YearFrac(ref CalcError error, double start, double end, double basis)
        {
            basis = Math.Truncate(basis);
            start = Math.Truncate(start);
            end = Math.Truncate(end);
            if (basis < 0d || basis > 4d || start < 0d || end < 0d
                || !OleDateConverter.IsValidOaDate(start) || !OleDateConverter.IsValidOaDate(end))
            {
                error = CalcError.Num;
                return 0d;
            }
            return BondMath.YearFrac(ref error, OleDateConverter.ToDateTimeRounded(start), OleDateConverter.ToDateTimeRounded(end), (int)basis);
        }
    }
}
