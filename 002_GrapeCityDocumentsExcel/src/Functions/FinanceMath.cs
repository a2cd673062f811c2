using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The time-value-of-money and day-count rules of the financial worksheet functions: Payment the
    /// level payment (PMT), InterestOfPeriod the interest part of a period (IPMT, PPMT) and DaysInYear
    /// the days of a year under a day-count basis. The coupon-date members are
    /// written with the bond functions.
    /// </summary>
    internal static partial class FinanceMath
    {
        /// <summary>
        /// The level payment that pays pv down to fv over nper periods at rate, paid at the end
        /// (type 0) or the start (type 1) of each period; money received is positive, e.g.
        /// x(0.1/12, 36, 8000, 0, 0) = -258.14.
        /// </summary>
        public static double Payment(double rate, double nper, double pv, double fv, int type)
        {
            if (rate == 0d)
            {
                return -(pv + fv) / nper;
            }
            double growth = Math.Pow(1d + rate, nper);
            return -rate * (pv * growth + fv) / ((1d + rate * type) * (growth - 1d));
        }

        /// <summary>
        /// The interest of the period after periodsPaid payments of payment on pv: the balance then
        /// times rate, with the payments' sign, e.g. aa(8000, -258.14, 0.1/12, 0) = -66.67.
        /// </summary>
        public static double InterestOfPeriod(double pv, double payment, double rate, double periodsPaid)
        {
            double growth = Math.Pow(1d + rate, periodsPaid);
            double balance = rate == 0d ? pv + payment * periodsPaid : pv * growth + payment * (growth - 1d) / rate;
            return -balance * rate;
        }

        /// <summary>
        /// The days of a year under a day-count basis: 0 (US 30/360), 2 (actual/360) and 4
        /// (European 30/360) count 360, 3 (actual/365) 365, and 1 (actual/actual) the days of the
        /// date's year; any other basis gives 0, which the callers report as #NUM!.
        /// </summary>
        public static double DaysInYear(DateTime date, int basis)
        {
            switch (basis)
            {
                case 0:
                case 2:
                case 4:
                    return 360d;
                case 1:
                    return DateTime.IsLeapYear(date.Year) ? 366d : 365d;
                case 3:
                    return 365d;
                default:
                    return 0d;
            }
        }
    }
}
