using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The loan, depreciation and held-to-maturity rules of the financial functions: the principal
    /// and the interest paid between two periods of a loan (CumulativePrincipalPaid,
    /// CumulativeInterestPaid: CUMPRINC, CUMIPMT), the linear and the degressive French depreciation
    /// of a period (AmortizeLinear, AmortizeDegressive: AMORLINC, AMORDEGRC), the annual yield of a
    /// security paying interest at maturity (YieldAtMaturity: YIELDMAT), the modified duration
    /// (MDuration), the price and yield of a bond with an odd last coupon period (OddLastPrice,
    /// OddLastYield: ODDLPRICE, ODDLYIELD), and the euro currencies' fixed rates and precisions
    /// (EUROCONVERT: TryGetEuroRate, GetCurrencyPrecision).
    /// </summary>
    internal static partial class BondMath
    {
        /// <summary>
        /// The principal paid from period start to period end (both counted) of a loan of pv over
        /// nper periods at rate, paid at the end (type 0) or the start (type 1) of each period; the
        /// payments' sign, e.g. CumulativePrincipalPaid(0.09/12, 360, 125000, 13, 24, 0) = -934.11.
        /// </summary>
        public static double CumulativePrincipalPaid(double rate, int nper, double pv, int start, int end, int type)
        {
            double payment = FinanceMath.Payment(rate, nper, pv, 0d, type);
            double principal = 0d;
            if (start == 1)
            {
                principal = type <= 0 ? payment + pv * rate : payment;
                start++;
            }
            for (int period = start; period <= end; period++)
            {
                principal += payment - InterestOf(rate, period, payment, pv, type);
            }
            return principal;
        }

        /// <summary>
        /// The interest paid from period start to period end (both counted), on the same terms as
        /// CumulativePrincipalPaid, e.g. CumulativeInterestPaid(0.09/12, 360, 125000, 13, 24, 0) = -11135.23.
        /// </summary>
        public static double CumulativeInterestPaid(double rate, int nper, double pv, int start, int end, int type)
        {
            double payment = FinanceMath.Payment(rate, nper, pv, 0d, type);
            double interest = 0d;
            if (start == 1)
            {
                // Nothing is owed for the first period when the payment falls at its start.
                if (type <= 0)
                {
                    interest = -pv * rate;
                }
                start++;
            }
            for (int period = start; period <= end; period++)
            {
                interest += InterestOf(rate, period, payment, pv, type);
            }
            return interest;
        }

        /// <summary>
        /// The interest of one period after the first: the balance it runs on times rate, with the
        /// payments' sign. A payment at the start of the period is made before its interest runs.
        /// </summary>
        private static double InterestOf(double rate, int period, double payment, double pv, int type)
        {
            if (type > 0)
            {
                return (FutureValue(rate, period - 2, payment, pv, 1) - payment) * rate;
            }
            return FutureValue(rate, period - 1, payment, pv, 0) * rate;
        }

        /// <summary>The value after periods payments of payment on pv at rate (FV), with the payments' sign.</summary>
        private static double FutureValue(double rate, double periods, double payment, double pv, int type)
        {
            if (rate == 0d)
            {
                return -(pv + payment * periods);
            }
            double growth = Math.Pow(1d + rate, periods);
            return -(pv * growth + payment * (1d + rate * type) * (growth - 1d) / rate);
        }

        /// <summary>
        /// The linear depreciation (AMORLINC) of period per of an asset bought at cost on the
        /// purchase date, whose first period ends on firstPeriod: the first period (per 0) takes
        /// the share of a year it lasts, each later period cost * rate, the period that reaches the
        /// salvage value what is left above it, and every period after it nothing. Dates are serial
        /// numbers; a negative period is #NUM!.
        /// </summary>
        public static double AmortizeLinear(ref CalcError error, double cost, double purchaseDate, double firstPeriod, double salvage, int per, double rate, int basis)
        {
            if (per < 0)
            {
                error = CalcError.Num;
                return 0d;
            }
            double yearShare = YearFrac(ref error, OleDateConverter.ToDateTimeRounded(purchaseDate), OleDateConverter.ToDateTimeRounded(firstPeriod), basis);
            double fullRate = cost * rate;
            double firstRate = yearShare * rate * cost;
            double fullPeriods = Math.Floor((cost - salvage - firstRate) / fullRate);
            if (per == 0)
            {
                return firstRate;
            }
            if (per <= fullPeriods)
            {
                return fullRate;
            }
            if (per == fullPeriods + 1)
            {
                return cost - salvage - fullRate * fullPeriods - firstRate;
            }
            return 0d;
        }

        /// <summary>
        /// The degressive depreciation (AMORDEGRC) of period per: the rate is raised by the
        /// coefficient of the asset's life (1/rate: under 3 years 1, under 5 years 1.5, up to 6
        /// years 2, longer 2.5), each period takes that rate of what is left (rounded to whole
        /// units; the first period its share of a year), the period before the rest would fall under
        /// the salvage value takes half of what is left, and the periods after it nothing. Dates are
        /// serial numbers; a negative period is #NUM!.
        /// </summary>
        public static double AmortizeDegressive(ref CalcError error, double cost, double purchaseDate, double firstPeriod, double salvage, int per, double rate, int basis)
        {
            if (per < 0)
            {
                error = CalcError.Num;
                return 0d;
            }
            double life = 1d / rate;
            double coefficient;
            if (life < 3d)
            {
                coefficient = 1d;
            }
            else if (life < 5d)
            {
                coefficient = 1.5d;
            }
            else if (life <= 6d)
            {
                coefficient = 2d;
            }
            else
            {
                coefficient = 2.5d;
            }
            rate *= coefficient;
            double yearShare = YearFrac(ref error, OleDateConverter.ToDateTimeRounded(purchaseDate), OleDateConverter.ToDateTimeRounded(firstPeriod), basis);
            double amount = Math.Round(yearShare * rate * cost, MidpointRounding.AwayFromZero);
            cost -= amount;
            double rest = cost - salvage;
            for (int period = 0; period < per; period++)
            {
                amount = Math.Round(rate * cost, MidpointRounding.AwayFromZero);
                rest -= amount;
                if (rest < 0d)
                {
                    return per - period <= 1 ? Math.Round(cost * 0.5d, MidpointRounding.AwayFromZero) : 0d;
                }
                cost -= amount;
            }
            return amount;
        }

        /// <summary>
        /// The annual yield (YIELDMAT) of a security issued on issue, bought on settlement at price
        /// (per 100 of face value) and paying its interest at rate with the face value at maturity:
        /// what it pays at maturity over what it cost with the interest accrued at settlement, per
        /// year from settlement to maturity. Dates are serial numbers; settlement on or after
        /// maturity, or a price that is not positive, is #NUM!.
        /// </summary>
        public static double YieldAtMaturity(ref CalcError error, double settlement, double maturity, double issue, double rate, double price, int basis)
        {
            if (Math.Floor(settlement) >= Math.Floor(maturity) || price <= 0d)
            {
                error = CalcError.Num;
                return 0d;
            }
            DateTime settlementDate = OleDateConverter.ToDateTimeRounded(settlement);
            DateTime maturityDate = OleDateConverter.ToDateTimeRounded(maturity);
            DateTime issueDate = OleDateConverter.ToDateTimeRounded(issue);
            double issueToMaturity = YearFrac(ref error, issueDate, maturityDate, basis);
            double issueToSettlement = YearFrac(ref error, issueDate, settlementDate, basis);
            double settlementToMaturity = YearFrac(ref error, settlementDate, maturityDate, basis);
            double yield = (1d + issueToMaturity * rate) / (price / 100d + issueToSettlement * rate) - 1d;
            return yield / settlementToMaturity;
        }

        /// <summary>
        /// The modified duration (MDURATION) of a bond: its Macaulay duration (FinanceMath.MacaulayDuration) over
        /// one plus the yield of a coupon period.
        /// </summary>
        public static double MDuration(double settlement, double maturity, double couponRate, double ytm, int frequency, int basis)
        {
            return FinanceMath.MacaulayDuration(settlement, maturity, couponRate, ytm, frequency, basis) / (1d + ytm / frequency);
        }

        /// <summary>
        /// The fixed rate of a euro member currency (EUROCONVERT): its units per euro, by ISO code in
        /// any case; false for a code that is no euro currency.
        /// </summary>
        public static bool TryGetEuroRate(string code, out double rate)
        {
            int index = EuroCurrencyIndex(code);
            rate = index < 0 ? 0d : EuroRates[index];
            return index >= 0;
        }

        /// <summary>
        /// The decimals a euro currency's amounts are rounded to when they are calculated
        /// (roundingDecimals, which EUROCONVERT rounds to without full precision) and shown
        /// (displayDecimals); 2 and 2 for a code that is no euro currency.
        /// </summary>
        public static void GetCurrencyPrecision(string code, out int roundingDecimals, out int displayDecimals)
        {
            int index = EuroCurrencyIndex(code);
            roundingDecimals = index < 0 ? 2 : EuroRoundingDecimals[index];
            displayDecimals = index < 0 ? 2 : EuroDisplayDecimals[index];
        }

        private static int EuroCurrencyIndex(string code)
        {
            if (code == null)
            {
                return -1;
            }
            for (int i = 0; i < EuroCodes.Length; i++)
            {
                if (string.Equals(EuroCodes[i], code, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The price per 100 of face value (ODDLPRICE) of a bond whose last coupon period, from
        /// lastInterest to maturity, is odd: the redemption and the last coupon (its share of the
        /// quasi-coupon periods the odd period spans) discounted by simple interest over the days
        /// from settlement to maturity, less the interest accrued since lastInterest.
        /// </summary>
        public static double OddLastPrice(DateTime settlement, DateTime maturity, DateTime lastInterest, double rate, double yld, double redemption, int frequency, int basis)
        {
            double counted, accrued, remaining;
            OddLastPeriod(settlement, maturity, lastInterest, frequency, basis, out counted, out accrued, out remaining);
            double coupon = 100d * rate / frequency;
            return (redemption + counted * coupon) / (1d + remaining * yld / frequency) - accrued * coupon;
        }

        /// <summary>
        /// The yield (ODDLYIELD) of a bond with an odd last period bought at price (per 100 of face
        /// value): what it pays at maturity over what it cost with the accrued interest, per year of
        /// the time from settlement to maturity.
        /// </summary>
        public static double OddLastYield(DateTime settlement, DateTime maturity, DateTime lastInterest, double rate, double price, double redemption, int frequency, int basis)
        {
            double counted, accrued, remaining;
            OddLastPeriod(settlement, maturity, lastInterest, frequency, basis, out counted, out accrued, out remaining);
            double coupon = 100d * rate / frequency;
            double cost = price + accrued * coupon;
            return (redemption + counted * coupon - cost) / cost * (frequency / remaining);
        }

        /// <summary>
        /// The odd last period measured in the quasi-coupon periods it spans (each 12 / frequency
        /// months on from lastInterest, on month ends when lastInterest is one): over those periods,
        /// the sum of the days each counts up to maturity (counted), of the days accrued in each before
        /// settlement (accrued) and of the days in each from settlement to maturity (remaining), each
        /// over the normal length of its period under the day-count basis.
        /// </summary>
        private static void OddLastPeriod(DateTime settlement, DateTime maturity, DateTime lastInterest, int frequency, int basis, out double counted, out double accrued, out double remaining)
        {
            int months = 12 / frequency;
            bool monthEnd = lastInterest.Day == DateTime.DaysInMonth(lastInterest.Year, lastInterest.Month);
            counted = 0d;
            accrued = 0d;
            remaining = 0d;
            DateTime start = lastInterest;
            for (int i = 1; start < maturity; i++)
            {
                DateTime end = lastInterest.AddMonths(i * months);
                if (monthEnd)
                {
                    end = new DateTime(end.Year, end.Month, DateTime.DaysInMonth(end.Year, end.Month));
                }
                double normal = basis == 1 ? (end - start).TotalDays : (basis == 3 ? 365d : 360d) / frequency;
                DateTime countedEnd = end < maturity ? end : maturity;
                counted += OddDays(start, countedEnd, basis) / normal;
                if (settlement > start)
                {
                    accrued += OddDays(start, settlement < countedEnd ? settlement : countedEnd, basis) / normal;
                }
                DateTime remainingStart = settlement > start ? settlement : start;
                if (remainingStart < countedEnd)
                {
                    remaining += OddDays(remainingStart, countedEnd, basis) / normal;
                }
                start = end;
            }
        }

        /// <summary>Days between two dates under a day-count basis: 30/360 for 0 (US) and 4 (European), actual days otherwise.</summary>
        private static double OddDays(DateTime start, DateTime end, int basis)
        {
            if (basis == 0 || basis == 4)
            {
                return Days360(start, end, basis == 4);
            }
            return (end.Date - start.Date).TotalDays;
        }

        // The euro and the currencies it replaced, with their irrevocable conversion rates and
        // their calculation and display precisions.
        private static readonly string[] EuroCodes = { "BEF", "LUF", "DEM", "ESP", "FRF", "IEP", "ITL", "NLG", "ATS", "PTE", "FIM", "GRD", "SIT", "EUR" };
        private static readonly double[] EuroRates = { 40.3399, 40.3399, 1.95583, 166.386, 6.55957, 0.787564, 1936.27, 2.20371, 13.7603, 200.482, 5.94573, 340.75, 239.64, 1.0 };
        private static readonly int[] EuroRoundingDecimals = { 0, 0, 2, 0, 2, 2, 0, 2, 2, 1, 2, 0, 2, 2 };
        private static readonly int[] EuroDisplayDecimals = { 0, 0, 2, 0, 2, 2, 0, 2, 2, 2, 2, 2, 2, 2 };
    }

    /// <summary>
    /// The price and duration of a bond paying periodic coupons, over the coupon dates: the price
    /// per 100 of face value (BondPrice: PRICE), the Macaulay duration in years (MacaulayDuration:
    /// DURATION), the price of a bond with an odd first coupon period (OddFirstPrice: ODDFPRICE).
    /// </summary>
    internal static partial class FinanceMath
    {
        /// <summary>
        /// The price per 100 of face value that gives the yield yld: the coupons still to come and
        /// the redemption, each discounted from the day it is paid, less the interest accrued since
        /// the last coupon. With one coupon left the discount is simple interest over the days to
        /// maturity.
        /// </summary>
        public static double BondPrice(DateTime settlement, DateTime maturity, double rate, double yld, double redemption, int frequency, int basis)
        {
            double periodDays = CouponPeriodDays(settlement, maturity, frequency, basis);
            double daysToCoupon = DaysAfterSettlement(settlement, maturity, frequency, basis);
            double accruedDays = DaysBeforeSettlement(settlement, maturity, frequency, basis);
            double coupons = CouponsPayable(settlement, maturity, frequency);
            double coupon = 100d * rate / frequency;
            double accrued = coupon * accruedDays / periodDays;
            if (coupons <= 1d)
            {
                return (redemption + coupon) / (1d + daysToCoupon / periodDays * yld / frequency) - accrued;
            }
            double discount = 1d + yld / frequency;
            double firstPeriod = daysToCoupon / periodDays;
            double price = redemption / Math.Pow(discount, coupons - 1d + firstPeriod);
            for (int k = 1; k <= coupons; k++)
            {
                price += coupon / Math.Pow(discount, k - 1 + firstPeriod);
            }
            return price - accrued;
        }

        /// <summary>
        /// The Macaulay duration in years of a bond of face value 100 bought on settlement (a serial
        /// number): the times of its coupons and of the redemption, weighted by their values
        /// discounted at the yield ytm, over the price those values sum to; times are counted in coupon
        /// periods from settlement, as BondPrice discounts them.
        /// </summary>
        public static double MacaulayDuration(double settlement, double maturity, double couponRate, double ytm, int frequency, int basis)
        {
            DateTime settlementDate = OleDateConverter.ToDateTimeRounded(settlement);
            DateTime maturityDate = OleDateConverter.ToDateTimeRounded(maturity);
            double coupons = CouponsPayable(settlementDate, maturityDate, frequency);
            double coupon = couponRate * 100d / frequency;
            double discount = ytm / frequency + 1d;
            // The first coupon comes the share of a period left to it after settlement, the others a
            // whole period apart: coupon t is paid t - 1 + DSC/E periods on.
            double offset = DaysAfterSettlement(settlementDate, maturityDate, frequency, basis) / CouponPeriodDays(settlementDate, maturityDate, frequency, basis) - 1d;
            double weighted = 0d;
            double price = 0d;
            for (int t = 1; t < coupons; t++)
            {
                double value = coupon / Math.Pow(discount, t + offset);
                weighted += (t + offset) * value;
                price += value;
            }
            double last = (coupon + 100d) / Math.Pow(discount, coupons + offset);
            weighted += (coupons + offset) * last;
            price += last;
            return weighted / price / frequency;
        }

        /// <summary>
        /// The price per 100 of face value (ODDFPRICE) of a bond whose first coupon period, from
        /// issue to firstCoupon, is odd (shorter or longer than a regular one): the redemption, the
        /// first coupon (its share of the quasi-coupon periods, of 12 / frequency months counted back
        /// from firstCoupon, that the odd period spans) and the regular coupons after it, each
        /// discounted at yld over the periods from settlement to the day it is paid, less the
        /// interest accrued from issue to settlement.
        /// </summary>
        public static double OddFirstPrice(DateTime settlement, DateTime maturity, DateTime issue, DateTime firstCoupon, double rate, double yld, double redemption, int frequency, int basis)
        {
            int months = 12 / frequency;
            bool monthEnd = firstCoupon.Day == DateTime.DaysInMonth(firstCoupon.Year, firstCoupon.Month);
            double oddShare = 0d;
            double accruedShare = 0d;
            double toFirstCoupon = 0d;
            DateTime end = firstCoupon;
            for (int i = 1; end > issue; i++)
            {
                DateTime start = firstCoupon.AddMonths(-i * months);
                if (monthEnd)
                {
                    start = new DateTime(start.Year, start.Month, DateTime.DaysInMonth(start.Year, start.Month));
                }
                double normal = basis == 1 ? (end - start).TotalDays : (basis == 3 ? 365d : 360d) / frequency;
                DateTime from = issue > start ? issue : start;
                oddShare += QuasiDays(from, end, basis) / normal;
                if (settlement > from)
                {
                    accruedShare += QuasiDays(from, settlement < end ? settlement : end, basis) / normal;
                }
                if (settlement < end)
                {
                    toFirstCoupon += QuasiDays(settlement > start ? settlement : start, end, basis) / normal;
                }
                end = start;
            }
            // The regular coupons: every 12 / frequency months after the first one, up to maturity.
            int regular = 0;
            while (true)
            {
                DateTime next = firstCoupon.AddMonths((regular + 1) * months);
                if (monthEnd)
                {
                    next = new DateTime(next.Year, next.Month, DateTime.DaysInMonth(next.Year, next.Month));
                }
                if (next > maturity)
                {
                    break;
                }
                regular++;
            }
            double coupon = 100d * rate / frequency;
            double discount = 1d + yld / frequency;
            double price = redemption / Math.Pow(discount, toFirstCoupon + regular);
            price += coupon * oddShare / Math.Pow(discount, toFirstCoupon);
            for (int k = 1; k <= regular; k++)
            {
                price += coupon / Math.Pow(discount, toFirstCoupon + k);
            }
            return price - coupon * accruedShare;
        }

        /// <summary>Days between two dates under a day-count basis: 30/360 for 0 (US) and 4 (European), actual days otherwise.</summary>
        private static double QuasiDays(DateTime start, DateTime end, int basis)
        {
            if (basis == 0 || basis == 4)
            {
                return BondMath.Days360(start, end, basis == 4);
            }
            return (end.Date - start.Date).TotalDays;
        }
    }
}
