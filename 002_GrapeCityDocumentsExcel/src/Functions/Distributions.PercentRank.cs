using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    internal static partial class Distributions
    {
        /// <summary>
        /// The rank of x among the numbers of the values as a fraction (PERCENTRANK.EXC with inclusive
        /// false, PERCENTRANK.INC with true), truncated to significance digits. A number's rank is the
        /// count of numbers below it over n - 1 (inclusive) or that count plus 1 over n + 1
        /// (exclusive); between two numbers the rank is interpolated. No numbers, or significance
        /// below 1, is #NUM!; x outside the numbers is #N/A. For {1, 2, 3, 4}, x = 2 gives 0.4
        /// exclusive (2/5) and 0.333 inclusive (1/3).
        /// </summary>
        public static double PercentRank(ref CalcError error, RangeReference values, double x, double significance, bool inclusive)
        {
            List<double> numbers = StatisticsSamples.Collect(ref error, new[] { values }, false);
            if (error != CalcError.None)
            {
                return 0d;
            }
            if (numbers.Count == 0 || significance < 1d)
            {
                error = CalcError.Num;
                return 0d;
            }
            numbers.Sort();
            if (x < numbers[0] || x > numbers[numbers.Count - 1])
            {
                error = CalcError.NA;
                return 0d;
            }
            int below = 0;
            while (below < numbers.Count && numbers[below] < x)
            {
                below++;
            }
            double rank;
            if (numbers[below] == x)
            {
                rank = RankOf(below, numbers.Count, inclusive);
            }
            else
            {
                double lower = numbers[below - 1];
                double upper = numbers[below];
                int lowerBelow = below - 1;
                while (lowerBelow > 0 && numbers[lowerBelow - 1] == lower)
                {
                    lowerBelow--;
                }
                double lowerRank = RankOf(lowerBelow, numbers.Count, inclusive);
                double upperRank = RankOf(below, numbers.Count, inclusive);
                rank = lowerRank + (x - lower) / (upper - lower) * (upperRank - lowerRank);
            }
            double scale = Math.Pow(10d, Math.Min(Math.Floor(significance), 15d));
            return Math.Floor(rank * scale + 1e-9) / scale;
        }

        private static double RankOf(int below, int count, bool inclusive)
        {
            if (inclusive)
            {
                return count == 1 ? 1d : (double)below / (count - 1);
            }
            return (below + 1d) / (count + 1d);
        }
    }
}
