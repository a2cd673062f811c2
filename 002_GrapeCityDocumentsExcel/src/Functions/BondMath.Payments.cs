using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The loan, depreciation and held-to-maturity rules of the financial functions, under the short
    /// names their files call: am the principal and an the interest paid between two periods of a
    /// loan (CUMPRINC, CUMIPMT), ao the linear and ap the degressive French depreciation of a period
    /// (AMORLINC, AMORDEGRC), a the annual yield of a security paying interest at maturity (YIELDMAT).
    /// </summary>
    internal static partial class BondMath
    {
        /// <summary>
        /// The principal paid from period start to period end (both counted) of a loan of pv over
        /// nper periods at rate, paid at the end (type 0) or the start (type 1) of each period; the
        /// payments' sign, e.g. am(0.09/12, 360, 125000, 13, 24, 0) = -934.11.
        /// </summary>
        public static double am(double rate, int nper, double pv, int start, int end, int type)
        {
            double payment = FinanceMath.x(rate, nper, pv, 0d, type);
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
        /// The interest paid from period start to period end (both counted), on the same terms as am,
        /// e.g. an(0.09/12, 360, 125000, 13, 24, 0) = -11135.23.
        /// </summary>
        public static double an(double rate, int nper, double pv, int start, int end, int type)
        {
            double payment = FinanceMath.x(rate, nper, pv, 0d, type);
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
        public static double ao(ref CalcError error, double cost, double purchaseDate, double firstPeriod, double salvage, int per, double rate, int basis)
        {
            if (per < 0)
            {
                error = CalcError.Num;
                return 0d;
            }
            double yearShare = aq(ref error, OleDateConverter.ToDateTimeRounded(purchaseDate), OleDateConverter.ToDateTimeRounded(firstPeriod), basis);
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
        public static double ap(ref CalcError error, double cost, double purchaseDate, double firstPeriod, double salvage, int per, double rate, int basis)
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
            double yearShare = aq(ref error, OleDateConverter.ToDateTimeRounded(purchaseDate), OleDateConverter.ToDateTimeRounded(firstPeriod), basis);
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
        public static double a(ref CalcError error, double settlement, double maturity, double issue, double rate, double price, int basis)
        {
            if (Math.Floor(settlement) >= Math.Floor(maturity) || price <= 0d)
            {
                error = CalcError.Num;
                return 0d;
            }
            DateTime settlementDate = OleDateConverter.ToDateTimeRounded(settlement);
            DateTime maturityDate = OleDateConverter.ToDateTimeRounded(maturity);
            DateTime issueDate = OleDateConverter.ToDateTimeRounded(issue);
            double issueToMaturity = aq(ref error, issueDate, maturityDate, basis);
            double issueToSettlement = aq(ref error, issueDate, settlementDate, basis);
            double settlementToMaturity = aq(ref error, settlementDate, maturityDate, basis);
            double yield = (1d + issueToMaturity * rate) / (price / 100d + issueToSettlement * rate) - 1d;
            return yield / settlementToMaturity;
        }
    }

    /// <summary>
    /// The price and duration of a bond paying periodic coupons, over the coupon dates: af the price
    /// per 100 of face value (PRICE), v the Macaulay duration in years (DURATION).
    /// </summary>
    internal static partial class FinanceMath
    {
        /// <summary>
        /// The price per 100 of face value that gives the yield yld: the coupons still to come and
        /// the redemption, each discounted from the day it is paid, less the interest accrued since
        /// the last coupon. With one coupon left the discount is simple interest over the days to
        /// maturity.
        /// </summary>
        public static double af(DateTime settlement, DateTime maturity, double rate, double yld, double redemption, int frequency, int basis)
        {
            double periodDays = p(settlement, maturity, frequency, basis);
            double daysToCoupon = q(settlement, maturity, frequency, basis);
            double accruedDays = o(settlement, maturity, frequency, basis);
            double coupons = s(settlement, maturity, frequency);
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
        /// periods from settlement, as af discounts them.
        /// </summary>
        public static double v(double settlement, double maturity, double couponRate, double ytm, int frequency, int basis)
        {
            DateTime settlementDate = OleDateConverter.ToDateTimeRounded(settlement);
            DateTime maturityDate = OleDateConverter.ToDateTimeRounded(maturity);
            double coupons = s(settlementDate, maturityDate, frequency);
            double coupon = couponRate * 100d / frequency;
            double discount = ytm / frequency + 1d;
            // The first coupon comes the share of a period left to it after settlement, the others a
            // whole period apart: coupon t is paid t - 1 + DSC/E periods on.
            double offset = q(settlementDate, maturityDate, frequency, basis) / p(settlementDate, maturityDate, frequency, basis) - 1d;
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
    }
}
