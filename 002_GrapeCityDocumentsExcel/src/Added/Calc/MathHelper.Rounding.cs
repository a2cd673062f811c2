using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static partial class MathHelper
    {
        /// <summary>
        /// FLOOR: number rounded down to a multiple of significance (toward zero for a positive
        /// number, away from it for a negative one with a positive significance). A significance of
        /// 0 is #DIV/0! (0 stays 0), a positive number with a negative significance #NUM!. A quotient
        /// within rounding noise of a whole number counts as that number, so FLOOR(0.3, 0.1) is 0.3.
        /// </summary>
        public static double Floor(double number, double significance, ICalcState state)
        {
            if (number == 0d)
            {
                return 0d;
            }
            if (significance == 0d)
            {
                state.Error = CalcError.Div0;
                return 0d;
            }
            if (number > 0d && significance < 0d)
            {
                state.Error = CalcError.Num;
                return 0d;
            }
            double quotient = number / significance;
            double nearest = Math.Round(quotient);
            if (Math.Abs(quotient - nearest) < 1e-12 * Math.Max(1d, Math.Abs(quotient)))
            {
                quotient = nearest;
            }
            return Math.Floor(quotient) * significance;
        }
    }
}
