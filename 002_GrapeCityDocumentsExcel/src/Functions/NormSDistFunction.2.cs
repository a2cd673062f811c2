/*
 * Implements NORMSDIST, the standard normal cumulative distribution, using rational approximations
 * of erf and erfc. EvaluateNumber2 passes the argument to NormalCdf. NormalCdf scales x, then
 * calls Erf when the scaled value is small in magnitude and Erfc otherwise. Erf and Erfc split
 * their input into ranges that share the coefficient constants below. ErfcTail serves the
 * larger-magnitude ranges of both. NormalCdf is public and Erf is internal, so both can be called
 * from outside this class.
 */
using System;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class NormSDistFunction : NumberFunction
    {
        /// <summary>
        /// This constant is added to the mid-range ratio in Erf. Erfc's mid-range branch uses 1
        /// plus it and 1 minus it, written out as literals.
        /// </summary>
        private const double MidRangeOffset = 0.8450629115104675;
        /// <summary>
        /// Used only for tiny |x| in Erf, where 0.125·(8x + TinyScale·x) equals x + x·TinyScale/8.
        /// </summary>
        private const double TinyScale = 1.0270333367641007;
        /// <summary>
        /// Numerator coefficients in powers of x² for |x| &lt; 0.84375, shared by Erf and Erfc.
        /// </summary>
        private const double SmallNum0 = 0.12837916709551256;
        private const double SmallNum1 = -0.3250421072470015;
        private const double SmallNum2 = -0.02848174957559851;
        private const double SmallNum3 = -0.005770270296489442;
        private const double SmallNum4 = -2.3763016656650163e-05;
        /// <summary>
        /// Denominator coefficients for the same small range; the denominator's leading term is 1.
        /// </summary>
        private const double SmallDen1 = 0.39791722395915535;
        private const double SmallDen2 = 0.0650222499887673;
        private const double SmallDen3 = 0.005081306281875766;
        private const double SmallDen4 = 0.00013249473800432164;
        private const double SmallDen5 = -3.960228278775368e-06;
        /// <summary>
        /// Numerator and denominator coefficients in powers of |x| - 1, for 0.84375 &lt;= |x| &lt;
        /// 1.25, shared by Erf and Erfc.
        /// </summary>
        private const double MidNum0 = -0.0023621185607526594;
        private const double MidNum1 = 0.41485611868374833;
        private const double MidNum2 = -0.3722078760357013;
        private const double MidNum3 = 0.31834661990116175;
        private const double MidNum4 = -0.11089469428239668;
        private const double MidNum5 = 0.03547830431952019;
        private const double MidNum6 = -0.0021663755998325407;
        private const double MidDen1 = 0.10642088040084423;
        private const double MidDen2 = 0.540397917702171;
        private const double MidDen3 = 0.07182865441419625;
        private const double MidDen4 = 0.12617121980876164;
        private const double MidDen5 = 0.01363708391202905;
        private const double MidDen6 = 0.011984499846799107;
        /// <summary>
        /// Coefficients in powers of 1/x², used by ErfcTail when x &lt; 2.857142857142857.
        /// </summary>
        private const double TailNum0 = -0.009864944034847148;
        private const double TailNum1 = -0.6938585727071818;
        private const double TailNum2 = -10.558626225323291;
        private const double TailNum3 = -62.375332450326006;
        private const double TailNum4 = -162.39666946257307;
        private const double TailNum5 = -184.60509290671104;
        private const double TailNum6 = -81.2874355063066;
        private const double TailNum7 = -9.814329344169145;
        private const double TailDen1 = 19.651271667439257;
        private const double TailDen2 = 137.6577541435197;
        private const double TailDen3 = 434.56587747522923;
        private const double TailDen4 = 645.3872717332679;
        private const double TailDen5 = 429.00814002756783;
        private const double TailDen6 = 108.63500554177944;
        private const double TailDen7 = 6.570249770319282;
        private const double TailDen8 = -0.0604244152148581;
        /// <summary>
        /// Coefficients in powers of 1/x², used by ErfcTail when x &gt;= 2.857142857142857.
        /// </summary>
        private const double FarNum0 = -0.0098649429247001;
        private const double FarNum1 = -0.799283237680523;
        private const double FarNum2 = -17.757954917754752;
        private const double FarNum3 = -160.63638485555794;
        private const double FarNum4 = -637.5664433683891;
        private const double FarNum5 = -1025.0951316110772;
        private const double FarNum6 = -483.5191916086514;
        private const double FarDen1 = 30.33806078756258;
        private const double FarDen2 = 325.7925129965739;
        private const double FarDen3 = 1536.729586084437;
        private const double FarDen4 = 3199.8582195085955;
        private const double FarDen5 = 2553.0504064331644;
        private const double FarDen6 = 474.52854120695537;
        private const double FarDen7 = -22.44095244658582;

        public NormSDistFunction()
          : base(new string[1]{"NORMSDIST"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            double x = context.GetNumber(state, 0);
            CalcError error = state.Error;
            // The state's error passes through NormalCdf by reference and is written back
            // afterwards.
            double result = NormSDistFunction.NormalCdf(ref error, x);
            state.Error = error;
            return result;
        }

        /// <summary>
        /// Computes the CDF as 0.5 + 0.5·erf(scaled) when |scaled| is small. Otherwise it uses
        /// 0.5·erfc(|scaled|), turned into 1 minus that value for positive input. Using erfc in the
        /// outer range avoids forming 1 + erf when erf is close to -1.
        /// </summary>
        public static double NormalCdf(ref CalcError error, double x)
        {
            double scaled = x * 0.7071067811865476;
            double absScaled = Math.Abs(scaled);
            double result;
            if (absScaled < 0.7071067811865476)
            {
                // Example: x = 0 gives scaled 0 and erf 0, so the result is 0.5.
                result = 0.5 + 0.5 * NormSDistFunction.Erf(scaled);
            }
            else
            {
                // erfc of the magnitude gives the lower tail directly. For example, a large
                // negative x yields a small positive value without subtracting two nearly equal
                // numbers.
                result = 0.5 * NormSDistFunction.Erfc(absScaled);
                if (scaled > 0.0)
                    result = 1.0 - result;
            }
            return result;
        }

        /// <summary>
        /// Piecewise erf. It uses a linear form for tiny |x| and a rational function in x² below
        /// 0.84375. Below 1.25 it uses a constant plus a ratio in |x|-1, up to 6 it uses 1 -
        /// ErfcTail(|x|), and beyond that ±1. Each branch restores the sign of x.
        /// </summary>
        internal static double Erf(double x)
        {
            double absX = Math.Abs(x);
            if (absX < 0.84375)
            {
                // Below this size the x² terms do not change the double result, so only the linear
                // form is kept.
                if (absX < 3.725290298461914e-09)
                    return 0.125 * (8.0 * x + TinyScale * x);
                double square = x * x;
                double numerator = SmallNum0 + square * (SmallNum1 + square * (SmallNum2 + square * (SmallNum3 + square * SmallNum4)));
                double denominator = 1.0 + square * (SmallDen1 + square * (SmallDen2 + square * (SmallDen3 + square * (SmallDen4 + square * SmallDen5))));
                // The result is x·(1 + P/Q). Only even powers enter the ratio, so the result flips
                // sign with x.
                return x + x * (numerator / denominator);
            }
            if (absX < 1.25)
            {
                double offset = absX - 1.0;
                double numerator = MidNum0 + offset * (MidNum1 + offset * (MidNum2 + offset * (MidNum3 + offset * (MidNum4 + offset * (MidNum5 + offset * MidNum6)))));
                double denominator = 1.0 + offset * (MidDen1 + offset * (MidDen2 + offset * (MidDen3 + offset * (MidDen4 + offset * (MidDen5 + offset * MidDen6)))));
                // Negative x negates both the constant and the correction, keeping erf odd.
                if (x >= 0.0)
                    return MidRangeOffset + numerator / denominator;
                return -MidRangeOffset - numerator / denominator;
            }
            // At |x| >= 6, erf equals ±1 to double precision.
            if (absX >= 6.0)
            {
                if (x >= 0.0)
                    return 1.0;
                return -1.0;
            }
            // For 1.25 <= |x| < 6, the complement is used: erf = 1 - erfc.
            double result = 1.0 - NormSDistFunction.ErfcTail(absX);
            if (x >= 0.0)
                return result;
            return -result;
        }

        /// <summary>
        /// Piecewise erfc using the same coefficient sets as Erf. Negative arguments are handled
        /// through the relation erfc(-x) = 2 - erfc(x). It returns 0 for x &gt;= 28 and 2 for x
        /// &lt;= -28.
        /// </summary>
        private static double Erfc(double x)
        {
            double absX = Math.Abs(x);
            bool isNegative = x < 0.0;
            if (absX < 0.84375)
            {
                // For tiny |x|, erfc(x) equals 1 - x to double precision.
                if (absX < 5.5511151231257827E-17)
                    return 1.0 - x;
                double square = x * x;
                double numerator = SmallNum0 + square * (SmallNum1 + square * (SmallNum2 + square * (SmallNum3 + square * SmallNum4)));
                double denominator = 1.0 + square * (SmallDen1 + square * (SmallDen2 + square * (SmallDen3 + square * (SmallDen4 + square * SmallDen5))));
                double ratio = numerator / denominator;
                // Below 0.25, or for negative x, the code forms 1 - erf directly. For 0.25 <= x <
                // 0.84375 it regroups as 0.5 - (x - 0.5 + x·ratio), which is algebraically the
                // same 1 - x - x·ratio with the subtraction done in a different order.
                if (isNegative || absX < 0.25)
                    return 1.0 - (x + x * ratio);
                return 0.5 - (x - 0.5 + x * ratio);
            }
            if (absX < 1.25)
            {
                double offset = absX - 1.0;
                double numerator = MidNum0 + offset * (MidNum1 + offset * (MidNum2 + offset * (MidNum3 + offset * (MidNum4 + offset * (MidNum5 + offset * MidNum6)))));
                double denominator = 1.0 + offset * (MidDen1 + offset * (MidDen2 + offset * (MidDen3 + offset * (MidDen4 + offset * (MidDen5 + offset * MidDen6)))));
                // These literals are 1 + MidRangeOffset and 1 - MidRangeOffset. So the branch
                // returns 1 - erf(x) for both signs: for negative x, 1 - (-offset - P/Q); for
                // positive x, 1 - (offset + P/Q).
                if (isNegative)
                    return 1.8450629115104675 + numerator / denominator;
                return 0.15493708848953247 - numerator / denominator;
            }
            // Between 1.25 and 28, the tail formula gives erfc(|x|), and negative arguments take 2
            // minus it.
            if (absX < 28.0)
            {
                double tail = NormSDistFunction.ErfcTail(absX);
                if (!isNegative)
                    return tail;
                return 2.0 - tail;
            }
            // At 28 or more in magnitude, erfc(28) is smaller than any positive double, so the
            // result is exactly 0 or 2.
            if (!isNegative)
                return 0.0;
            return 2.0;
        }

        /// <summary>
        /// Computes erfc(x) for x &gt;= 1.25 as exp(-x² - 0.5625 + P/Q)/x. The coefficient set
        /// depends on whether x is below 2.857142857142857. Both callers pass only a positive
        /// magnitude.
        /// </summary>
        private static double ErfcTail(double x)
        {
            // Both rational forms take powers of 1/x² rather than of x.
            double inverseSquare = 1.0 / (x * x);
            double numerator;
            double denominator;
            if (x < 2.857142857142857)
            {
                numerator = TailNum0 + inverseSquare * (TailNum1 + inverseSquare * (TailNum2 + inverseSquare * (TailNum3 + inverseSquare * (TailNum4 + inverseSquare * (TailNum5 + inverseSquare * (TailNum6 + inverseSquare * TailNum7))))));
                denominator = 1.0 + inverseSquare * (TailDen1 + inverseSquare * (TailDen2 + inverseSquare * (TailDen3 + inverseSquare * (TailDen4 + inverseSquare * (TailDen5 + inverseSquare * (TailDen6 + inverseSquare * (TailDen7 + inverseSquare * TailDen8)))))));
            }
            else
            {
                numerator = FarNum0 + inverseSquare * (FarNum1 + inverseSquare * (FarNum2 + inverseSquare * (FarNum3 + inverseSquare * (FarNum4 + inverseSquare * (FarNum5 + inverseSquare * FarNum6)))));
                denominator = 1.0 + inverseSquare * (FarDen1 + inverseSquare * (FarDen2 + inverseSquare * (FarDen3 + inverseSquare * (FarDen4 + inverseSquare * (FarDen5 + inverseSquare * (FarDen6 + inverseSquare * FarDen7))))));
            }
            double ratio = numerator / denominator;
            // The mask -4294967296 clears the low 32 bits of x's IEEE 754 bit pattern. For
            // positive x this gives a shortened value t with t <= x.
            double truncated = BitConverter.Int64BitsToDouble(BitConverter.DoubleToInt64Bits(x) & -4294967296L);
            // Since -t² + (t - x)(t + x) = -x², the two exponentials multiply to exp(-x² - 0.5625
            // + ratio). The large -t² term is kept separate from the small correction (t - x)(t +
            // x).
            double product = Math.Exp(-truncated * truncated - 0.5625) * Math.Exp((truncated - x) * (truncated + x) + ratio);
            // x is at least 1.25 here, so the division never meets zero.
            return product / x;
        }
    }
}
