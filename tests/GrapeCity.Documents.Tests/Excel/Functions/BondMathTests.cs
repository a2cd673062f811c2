using System;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Functions;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    // The financial functions' rules over the coupon dates and day counts, against the worked
    // examples of the functions' documentation (dates as serial numbers).
    public class BondMathTests
    {
        [Fact]
        public void LoansBondsAndDepreciationGiveTheDocumentedValues()
        {
            // CUMPRINC / CUMIPMT: a 30-year loan of 125000 at 9%, the second year's payments.
            Assert.Equal(-934.1071, BondMath.CumulativePrincipalPaid(0.09 / 12, 360, 125000, 13, 24, 0), 4);
            Assert.Equal(-11135.23, BondMath.CumulativeInterestPaid(0.09 / 12, 360, 125000, 13, 24, 0), 2);
            // Paid at the start of each period, the principal of all periods is the loan itself.
            Assert.Equal(-1000.0, BondMath.CumulativePrincipalPaid(0.01, 10, 1000, 1, 10, 1), 9);

            // PRICE and DURATION of semiannual bonds.
            Assert.Equal(94.63436, FinanceMath.BondPrice(new DateTime(2008, 2, 15), new DateTime(2017, 11, 15), 0.0575, 0.065, 100, 2, 0), 5);
            Assert.Equal(10.9191453, FinanceMath.MacaulayDuration(43282, 54058, 0.08, 0.09, 2, 1), 6);
            Assert.Equal(5.73567, BondMath.MDuration(39448, 42370, 0.08, 0.09, 2, 1), 5);
            // ODDFPRICE: a short odd first period (issued 15 Oct 2008, first coupon 1 Mar 2009).
            Assert.Equal(113.597717, FinanceMath.OddFirstPrice(new DateTime(2008, 11, 11), new DateTime(2021, 3, 1), new DateTime(2008, 10, 15), new DateTime(2009, 3, 1), 0.0785, 0.0625, 100, 2, 1), 6);
            // ODDLPRICE / ODDLYIELD: bonds whose last coupon period is odd (two and one quasi-coupon periods).
            Assert.Equal(99.87829, BondMath.OddLastPrice(new DateTime(2008, 2, 7), new DateTime(2008, 6, 15), new DateTime(2007, 10, 15), 0.0375, 0.0405, 100, 2, 0), 5);
            Assert.Equal(0.045192, BondMath.OddLastYield(new DateTime(2008, 4, 20), new DateTime(2008, 6, 15), new DateTime(2007, 12, 24), 0.0375, 99.875, 100, 2, 0), 6);

            // YIELDMAT: bought 15 Mar 2008, issued 8 Nov 2007, matures 3 Nov 2008.
            CalcError error = CalcError.None;
            Assert.Equal(0.060954, BondMath.YieldAtMaturity(ref error, 39522, 39755, 39394, 0.0625, 100.0123, 0), 6);
            Assert.Equal(CalcError.None, error);
            BondMath.YieldAtMaturity(ref error, 39755, 39522, 39394, 0.0625, 100.0123, 0);
            Assert.Equal(CalcError.Num, error);

            // AMORLINC / AMORDEGRC of an asset of 2400 bought 19 Aug 2008, first period to 31 Dec 2008.
            error = CalcError.None;
            Assert.Equal(360.0, BondMath.AmortizeLinear(ref error, 2400, 39679, 39813, 300, 1, 0.15, 1), 9);
            Assert.Equal(776.0, BondMath.AmortizeDegressive(ref error, 2400, 39679, 39813, 300, 1, 0.15, 1), 9);
            Assert.Equal(CalcError.None, error);
        }

        [Fact]
        public void BetaDistributionGivesTheDocumentedValues()
        {
            // BETADIST(2, 8, 10, 1, 3) and BETA.DIST(2, 8, 10, FALSE, 1, 3): x rescaled to 0.5.
            CalcError error = CalcError.None;
            Assert.Equal(0.6854706, MathHelper.StandardBetaCdf(ref error, 0.5, 8, 10), 7);
            Assert.Equal(1.4837646, MathHelper.BetaDensity(ref error, 0.5, 8, 10) / 2, 7);
            Assert.Equal(CalcError.None, error);
        }
    }
}
