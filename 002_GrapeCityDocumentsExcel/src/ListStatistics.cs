using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The smallest (a, b) and largest (c, d) of the numbers a rule looks at (a top/bottom rule's
    /// kept values, a colour scale's cells); MIN and MAX of no numbers are 0, as in a worksheet.
    /// </summary>
    internal static class ListStatistics
    {
        public static double a(IEnumerable<double> values) => Extreme(values, false);

        public static double b(IEnumerable<double> values) => Extreme(values, false);

        public static double c(IEnumerable<double> values) => Extreme(values, true);

        public static double d(IEnumerable<double> values) => Extreme(values, true);

        private static double Extreme(IEnumerable<double> values, bool largest)
        {
            bool any = false;
            double result = 0d;
            if (values == null)
            {
                return result;
            }
            foreach (double value in values)
            {
                if (!any || (largest ? value > result : value < result))
                {
                    result = value;
                    any = true;
                }
            }
            return result;
        }
    }
}
