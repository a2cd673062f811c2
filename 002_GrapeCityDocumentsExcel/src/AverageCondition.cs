/*
 * Decides whether a cell's numeric value lies above or below the mean of all numeric values in a
 * set of ranges, optionally shifted by a whole number of standard deviations. The mean, and the
 * deviation when one is needed, are worked out on the first Evaluate call that gets a convertible
 * value. They are then cached in fields, so later calls on the same instance reuse them and never
 * reread the ranges. Clone gives the copy its own range list, while the cached statistics and the
 * computed flag are copied as they stand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel
{
    internal class AverageCondition : IFilterEvaluator
    {
        /// <summary>
        /// Ranges whose numeric values feed the mean and deviation; read once, on the first numeric
        /// Evaluate.
        /// </summary>
        private IEnumerable<CellRange5> ranges;

        private readonly bool isAbove;

        private readonly bool includeEqual;

        /// <summary>
        /// Number of standard deviations to shift the threshold by; zero means compare with the
        /// plain mean.
        /// </summary>
        private readonly int deviations;

        private readonly ICultureProvider cultureProvider;

        private double average;

        private double standardDeviation;

        /// <summary>
        /// Set once the cached statistics exist; after that, changes to the ranges' cells are not
        /// seen by this instance.
        /// </summary>
        private bool computed;

        public AverageCondition(IEnumerable<CellRange5> a, bool b, bool c, int d, ICultureProvider e)
        {
            ranges = a;
            isAbove = b;
            includeEqual = c;
            this.deviations = d;
            this.cultureProvider = e;
        }

        public bool Evaluate(ICalcHost a, 
int b, int c, object d,
bool e)
        {
            // Empty cells never pass, in either direction.
            if (d == null)
                return false;

            var o1 = d;
            // Only a value that CellValueConverter.b turns into a non-null double is compared; any
            // other value falls to the final return false.
            var h = CellValueConverter.b(o1, this.cultureProvider.Culture);
            if (h.HasValue)
            {
                double num1 = (double)h;
                if (!this.computed)
                {
                    // The statistics are computed at most once per instance, from the host's
                    // numeric values of the ranges.
                    var values = a.GetNumericValues(ranges);
                    average = this.Average(values);
                    // Without a deviation count the standard deviation is never computed and stays
                    // 0.
                    if (this.deviations != 0)
                        standardDeviation = this.StandardDeviation(values, average);
                    this.computed = true;
                }

                if (isAbove)
                {
                    // With includeEqual set, the deviation count is ignored and the cell is
                    // compared with the plain average.
                    if (includeEqual)
                        return ComparisonHelper.d(num1, average);
                    // Worked example: average 10, standard deviation 2, deviations 1 gives an
                    // above threshold of 12; the below branch would use 8.
                    if (this.deviations != 0)
                        return ComparisonHelper.a(num1, average + standardDeviation * this.deviations);
                    return ComparisonHelper.a(num1, average);
                }

                if (includeEqual)
                    return ComparisonHelper.e(num1, average);
                if (this.deviations != 0)
                    return ComparisonHelper.b(num1, average - standardDeviation * this.deviations);
                return ComparisonHelper.b(num1, average);
            }

            return false;
        }

        /// <summary>
        /// Enumerable.Average throws InvalidOperationException when the sequence is empty.
        /// </summary>
        private double Average(IEnumerable<double> a)
        {
            return a.Average();
        }

        /// <summary>
        /// Sample standard deviation around the given mean b, using the n − 1 divisor.
        /// </summary>
        private double StandardDeviation(IEnumerable<double> a, double b)
        {
            double num1 = 
0.0;
            foreach (double num2 in a)
                num1 += Math.Pow(num2 - b, 2.0);
            // Example: values 2, 4, 6 with mean 4 give squared deviations summing to 8; 8 / 2 = 4,
            // and the square root is 2.
            return Math.Sqrt(Math.Max(0.0, num1 / (a.Count() - 1)));
        }

        public AverageCondition Clone()
        {
            var clone = (AverageCondition)MemberwiseClone();
            if (ranges != null)
            {
                // The clone gets a separate list of the same ranges, so changing one instance's
                // list leaves the other unchanged.
                clone.ranges = new List<CellRange5>(ranges);
            }

            return clone;
        }
    }
}
