/*
 * Checks the numeric routines behind the statistical, financial, day-count and engineering
 * worksheet functions by calling each one directly and comparing it with a known value to a stated
 * number of decimal places. Routines that take a ref CalcError leave it at None on good input, and
 * each test checks that before passing an out-of-range argument that sets it to Num. Some routines
 * return a one-entry dictionary keyed by the error, so the tests read it with Values.Single or
 * Keys.Single.
 */
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Functions;
using System.Linq;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    // The distributions the statistical worksheet functions compute with, against values of the
    // closed forms (binomial sums for integer beta parameters, exact counts) and published tables.
    public class DistributionsTests
    {
        [Fact]
        public void GammaAndNormal()
        {
            // ln Γ(5) = ln 4! = ln 24, so the integer case reduces to a factorial.
            Assert.Equal(System.Math.Log(24), Distributions.GammaLog(5), 12);
            // ln Γ(0.5) = ln √π ≈ 0.5724 checks a non-integer argument.
            Assert.Equal(0.5723649429247001, Distributions.GammaLog(0.5), 12);
            Assert.Equal(0.9750021048517795, Distributions.pnorm(1.96), 14);
            // The far tail keeps its digits: Φ(-8) = 6.2209605742718e-16.
            Assert.Equal(6.2209605742718, Distributions.pnorm(-8) * 1e16, 10);
            // NORM.S.INV in the centre and both tails.
            Assert.Equal(1.959963984540054, Distributions.NormalQuantile(0.975), 12);
            // A probability of 1e-10 lies deep in the lower tail, where the quantile is about
            // -6.36 and is checked to 10 places.
            Assert.Equal(-6.361340902404056, Distributions.NormalQuantile(1e-10), 10);
            Assert.Equal(5.199337582290662, Distributions.NormalQuantile(0.9999999), 10);
        }

        [Fact]
        public void IncompleteBetaAndItsDistributions()
        {
            var error = CalcError.None;
            // I_0.4(2, 3) = P(Bin(4, 0.4) >= 2) = 0.5248.
            Assert.Equal(0.5248, Distributions.RegularizedBeta(ref error, 2, 3, 0.4), 12);
            Assert.Equal(0.9276767777118597, Distributions.FDistributionLowerTail(ref error, 3, 4, 10), 10);
            // One success in a sample of 4, drawn from 20 with 8 successes: C(8,1)·C(12,3)/C(20,4)
            // = 8·220/4845 = 1760/4845 ≈ 0.36326.
            Assert.Equal(0.3632610939112487, Distributions.HypergeomPdf(ref error, 1, 4, 8, 20), 12);
            // C(10,3) = 10·9·8/6 = 120.
            Assert.Equal(120, Distributions.Combin(ref error, 10, 3));
            // The error is checked only after all four calls, so none of them may set it.
            Assert.Equal(CalcError.None, error);
            // x = 1.5 lies outside [0, 1], which sets the error to Num.
            Distributions.RegularizedBeta(ref error, 2, 3, 1.5);
            Assert.Equal(CalcError.Num, error);
        }

        // T.DIST(2, 10, TRUE), T.DIST.2T(2, 10), T.INV(0.975, 10) and the two-tailed 5% quantile
        // at 9 degrees of freedom.
        [Fact]
        public void StudentT()
        {
            // Going by the comment above, mode 4 gives the cumulative lower tail and mode 2 the
            // two-tailed value. The two agree: 2·(1 − 0.96331) ≈ 0.07339.
            Assert.Equal(0.9633059826146273, Distributions.TDisit(2, 10, 4).Values.Single(), 10);
            Assert.Equal(0.0733880347707454, Distributions.TDisit(2, 10, 2).Values.Single(), 10);
            // Half a degree of freedom makes the single entry's key Num rather than None.
            Assert.Equal(CalcError.Num, Distributions.TDisit(2, 0.5, 4).Keys.Single());
            var error = CalcError.None;
            Assert.Equal(2.228138851986, Distributions.TInv(ref error, 0.975, 10, 4), 9);
            // By symmetry, the 0.025 quantile is the negative of the 0.975 quantile.
            Assert.Equal(-2.228138851986, Distributions.TInv(ref error, 0.025, 10, 4), 9);
            // A two-tailed 5% at 9 degrees of freedom is the one-sided 0.975 point.
            Assert.Equal(2.262157162740, Distributions.GetTQuantile(ref error, 0.05, 9, 2), 9);
        }

        // CHISQ.INV(0.95, 1) through the root search over the lower tail.
        [Fact]
        public void ChiSquareInverseBySearch()
        {
            double probability = 0.95;
            // The search looks for the x where probability minus the lower tail reaches zero,
            // which is the quantile. 0.5 and 1 are passed as its starting arguments.
            var root = Distributions.FindValueOfInverseTransformation(x =>
            {
                var lower = Distributions.ChiSquareDistributionLowerTail(x, 1);
                // The difference is wrapped in a one-entry dictionary keyed by None, the shape the
                // search reads.
                return new System.Collections.Generic.Dictionary<CalcError, double> { { CalcError.None, probability - lower.Values.First() } };
            }, 0.5, 1);
            // With 1 degree of freedom, chi-square is a squared standard normal, so the 0.95 point
            // is 1.959964² ≈ 3.841459.
            Assert.Equal(3.841458820694124, root.Values.Single(), 9);
        }
    }
}

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    using GrapeCity.Documents.Excel;
    using GrapeCity.Documents.Excel.Functions;
    using Xunit;

    // BETADIST and BETAINV on a scaled interval invert each other; GAMMA(5) = 24.
    public class MathHelperTests
    {
        [Fact]
        public void BetaDistributionAndItsInverse()
        {
            var error = CalcError.None;
            // BETADIST(4, 2, 3, 0, 10) = I_0.4(2, 3) = 0.5248.
            Assert.Equal(0.5248, MathHelper.BetaCdf(ref error, 4, 2, 3, 0, 10), 12);
            // Inverting at the same probability, 0.5248, gives back x = 4.
            Assert.Equal(4, (double)MathHelper.InverseBetaCdf(ref error, 0.5248, 2, 3, 0, 10), 9);
            Assert.Equal(24, MathHelper.GammaValue(5), 9);
            Assert.Equal(CalcError.None, error);
            // 11 lies beyond the upper bound of 10, so the error becomes Num.
            MathHelper.BetaCdf(ref error, 11, 2, 3, 0, 10);
            Assert.Equal(CalcError.Num, error);
        }
    }
}

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    using GrapeCity.Documents.Excel.Functions;
    using Xunit;

    // PMT, IPMT and PPMT of a 36-month loan of 8000 at 10% a year: the payment, the first interest
    // and the principal share of period 10; and the day-count years.
    public class FinanceMathTests
    {
        [Fact]
        public void LoanPaymentsAndInterest()
        {
            double rate = 0.1 / 12;
            // 8000·r/(1 − (1 + r)^-36) with r = 0.1/12 gives about 258.14. It comes back negative
            // as money paid out.
            double payment = FinanceMath.Payment(rate, 36, 8000, 0, 0);
            Assert.Equal(-258.1375, payment, 4);
            // The first period's interest is 8000·0.1/12 ≈ 66.67, with the same sign as the
            // payment.
            Assert.Equal(-66.6667, FinanceMath.InterestOfPeriod(8000, payment, rate, 0), 4);
            // Period 10 is index 9 here. Its principal share is the payment less that period's
            // interest.
            Assert.Equal(-206.3192, payment - FinanceMath.InterestOfPeriod(8000, payment, rate, 9), 4);
            // At a zero rate the loan is simply split evenly: 1000/10 = 100 a period.
            Assert.Equal(-100, FinanceMath.Payment(0, 10, 1000, 0, 0));
            // 2024 is a leap year, so basis 1 gives 366 days.
            Assert.Equal(366, FinanceMath.DaysInYear(new System.DateTime(2024, 5, 1), 1));
            // Basis 5 is out of range and yields 0.
            Assert.Equal(0, FinanceMath.DaysInYear(new System.DateTime(2024, 5, 1), 5));
        }
    }
}

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    using System;
    using GrapeCity.Documents.Excel;
    using GrapeCity.Documents.Excel.Functions;
    using Xunit;

    // The year fraction of the bond functions under each day-count basis, and the US 30/360
    // rule for the end of February.
    public class YearFractionTests
    {
        [Theory]
        [InlineData(0, 0.580555556)]
        [InlineData(1, 0.576502732)]
        [InlineData(2, 0.586111111)]
        [InlineData(3, 0.578082192)]
        [InlineData(4, 0.580555556)]
        public void WithinOneYear(int basis, double expected)
        {
            var error = CalcError.None;
            // 1 Jan to 30 Jul 2012 spans 211 actual days, giving 211/366, 211/360 and 211/365 for
            // bases 1–3. Under 30/360 it counts 209 days, and 209/360 ≈ 0.580556.
            Assert.Equal(expected, BondMath.YearFrac(ref error, new DateTime(2012, 1, 1), new DateTime(2012, 7, 30), basis), 8);
        }

        [Fact]
        public void LongSpansAndMonthEnds()
        {
            var error = CalcError.None;
            // 911 days over the average of 2011-2013 (1096 / 3 days).
            Assert.Equal(911 / (1096 / 3.0), BondMath.YearFrac(ref error, new DateTime(2011, 1, 1), new DateTime(2013, 6, 30), 1), 12);
            // 28 Feb 2011 is the month's last day, so US 30/360 counts it as day 30. The end day
            // 31 then also becomes 30, leaving 30 days.
            Assert.Equal(30 / 360.0, BondMath.YearFrac(ref error, new DateTime(2011, 2, 28), new DateTime(2011, 3, 31), 0), 12);
            Assert.Equal(CalcError.None, error);
            // Basis 5 is not a day-count basis, so the error becomes Num.
            BondMath.YearFrac(ref error, new DateTime(2011, 2, 28), new DateTime(2011, 3, 31), 5);
            Assert.Equal(CalcError.Num, error);
        }
    }
}

namespace GrapeCity.Documents.Tests.Excel.Functions
{
    using GrapeCity.Documents.Excel;
    using GrapeCity.Documents.Excel.Functions;
    using Xunit;

    // The engineering functions' base conversions (two's complement at ten digits) and Bessel
    // functions against their integral representations, in the series and large-argument ranges.
    public class EngineeringTests
    {
        [Fact]
        public void BaseConversions()
        {
            // Ten binary digits with the top bit set read as two's complement, so ten 1s give -1.
            Assert.Equal(-1, ArgumentReader.ParseBase("1111111111", 2, out int read));
            Assert.Equal(10, read);
            Assert.Equal(100, ArgumentReader.ParseBase("1100100", 2, out read));
            // 2 is not a binary digit, so reading stops after "10", giving 2 with two digits read.
            Assert.Equal((2L, 2), (ArgumentReader.ParseBase("102", 2, out read), read));
            Assert.Equal("FFFFFFFFFF", ArgumentReader.ToBase(-1, 16, 0));
            Assert.Equal("00064", ArgumentReader.ToBase(100, 16, 5));
            // -512 at ten octal digits is 8^10 − 512 = 1073741312, which is 7777777000 in octal.
            Assert.Equal("7777777000", ArgumentReader.ToBase(-512, 8, 0));
        }

        [Theory]
        [InlineData('J', 1.9, 2, 0.3299257277)]
        [InlineData('I', 1.5, 1, 0.981666428)]
        [InlineData('K', 1.5, 1, 0.2773878005)]
        [InlineData('Y', 2.5, 1, 0.1459181380)]
        [InlineData('K', 5.0, 0, 0.0036910983)]
        [InlineData('K', 3.0, 1, 0.0401564311)]
        [InlineData('J', 30.0, 0, -0.0863679835)]
        [InlineData('Y', 30.0, 0, -0.1172957317)]
        [InlineData('K', 0.5, 2, 7.5501835512)]
        public void BesselFunctions(char kind, double x, int n, double expected)
        {
            var error = CalcError.None;
            double value = kind switch
            {
                'J' => ArgumentReader.BesselIJ(ref error, x, n, false),
                'I' => ArgumentReader.BesselIJ(ref error, x, n, true),
                'K' => ArgumentReader.BesselK(n, x),
                _ => ArgumentReader.BesselY(n, x),
            };
            Assert.Equal(expected, value, 8);
        }
    }
}
