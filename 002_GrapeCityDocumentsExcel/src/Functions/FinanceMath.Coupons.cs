using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The coupon dates of a bond: they fall every 12 / frequency months counted back from
    /// maturity, on month ends when maturity is a month end. PreviousCouponDate is the last coupon
    /// date on or before settlement (COUPPCD), NextCouponDate the next one (COUPNCD), CouponsPayable
    /// the number of coupons payable after settlement (COUPNUM), CouponPeriodDays the days of the
    /// coupon period holding settlement under a day-count basis (COUPDAYS), DaysBeforeSettlement the
    /// days from its start to settlement (COUPDAYBS) and DaysAfterSettlement those from settlement to
    /// its end (COUPDAYSNC); dates come back as serial numbers.
    /// </summary>
    internal static partial class FinanceMath
    {
        public static double PreviousCouponDate(DateTime settlement, DateTime maturity, int frequency)
        {
            DateTime previous, next;
            FindCouponPeriod(settlement, maturity, frequency, out previous, out next);
            return OleDateConverter.ToOaDateAdjusted(previous);
        }

        public static double NextCouponDate(DateTime settlement, DateTime maturity, int frequency)
        {
            DateTime previous, next;
            FindCouponPeriod(settlement, maturity, frequency, out previous, out next);
            return OleDateConverter.ToOaDateAdjusted(next);
        }

        public static double CouponsPayable(DateTime settlement, DateTime maturity, int frequency)
        {
            DateTime previous, next;
            return FindCouponPeriod(settlement, maturity, frequency, out previous, out next);
        }

        /// <summary>
        /// The days of the coupon period: the actual days for basis 1, 365 / frequency for basis 3
        /// and 360 / frequency for the 360-day bases (0, 2, 4).
        /// </summary>
        public static double CouponPeriodDays(DateTime settlement, DateTime maturity, int frequency, int basis)
        {
            switch (basis)
            {
                case 1:
                    DateTime previous, next;
                    FindCouponPeriod(settlement, maturity, frequency, out previous, out next);
                    return (next - previous).TotalDays;
                case 3:
                    return 365d / frequency;
                default:
                    return 360d / frequency;
            }
        }

        /// <summary>
        /// Days from the coupon period's start to settlement: 30/360 for basis 0 (US) and 4
        /// (European), actual days otherwise.
        /// </summary>
        public static double DaysBeforeSettlement(DateTime settlement, DateTime maturity, int frequency, int basis)
        {
            DateTime previous, next;
            FindCouponPeriod(settlement, maturity, frequency, out previous, out next);
            if (basis == 0 || basis == 4)
            {
                return BondMath.Days360(previous, settlement, basis == 4);
            }
            return (settlement.Date - previous.Date).TotalDays;
        }

        /// <summary>
        /// Days from settlement to the next coupon date: for the 30/360 bases the period's days
        /// less those before settlement, actual days otherwise.
        /// </summary>
        public static double DaysAfterSettlement(DateTime settlement, DateTime maturity, int frequency, int basis)
        {
            if (basis == 0 || basis == 4)
            {
                return CouponPeriodDays(settlement, maturity, frequency, basis) - DaysBeforeSettlement(settlement, maturity, frequency, basis);
            }
            DateTime previous, next;
            FindCouponPeriod(settlement, maturity, frequency, out previous, out next);
            return (next.Date - settlement.Date).TotalDays;
        }

        /// <summary>
        /// Steps back from maturity one coupon at a time until a coupon date falls on or before
        /// settlement; gives the number of coupons after settlement. Each date is taken from
        /// maturity directly, so a 31st does not drift to the 30th.
        /// </summary>
        private static int FindCouponPeriod(DateTime settlement, DateTime maturity, int frequency, out DateTime previous, out DateTime next)
        {
            int months = 12 / frequency;
            bool monthEnd = maturity.Day == DateTime.DaysInMonth(maturity.Year, maturity.Month);
            next = maturity;
            int count = 0;
            while (true)
            {
                count++;
                previous = maturity.AddMonths(-months * count);
                if (monthEnd)
                {
                    previous = new DateTime(previous.Year, previous.Month, DateTime.DaysInMonth(previous.Year, previous.Month));
                }
                if (previous <= settlement)
                {
                    return count;
                }
                next = previous;
            }
        }
    }
}
