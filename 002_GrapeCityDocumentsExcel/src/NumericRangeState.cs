/*
 * Stores a numeric interval as a FormulaState: a nullable minimum and maximum, whether each bound
 * is included, and a step. The setters are private, so only the constructor sets these values. The
 * class keeps the base AllowsCopy of true. Copy rebuilds the state from its properties, and
 * CreateBinding wraps such a copy in a StateBinding under the given name.
 */
namespace GrapeCity.Documents.Excel
{
    internal sealed class NumericRangeState : FormulaState
    {
        private System.Nullable<double> minimum;
        private System.Nullable<double> maximum;
        private bool includeMinimum;
        private bool includeMaximum;
        private double step;

        public System.Nullable<double> Minimum
        {
            get
            {
                return minimum;
            }
            private set
            {
                minimum = value;
            }
        }

        public System.Nullable<double> Maximum
        {
            get
            {
                return maximum;
            }
            private set
            {
                maximum = value;
            }
        }

        public bool IncludeMinimum
        {
            get
            {
                return includeMinimum;
            }
            private set
            {
                includeMinimum = value;
            }
        }

        public bool IncludeMaximum
        {
            get
            {
                return includeMaximum;
            }
            private set
            {
                includeMaximum = value;
            }
        }

        public double Step
        {
            get
            {
                return step;
            }
            private set
            {
                step = value;
            }
        }

        /// <summary>
        /// Arguments are stored exactly as given, and either bound may be null.
        /// </summary>
        public NumericRangeState(System.Nullable<double> lowerBound, System.Nullable<double> upperBound, bool lowerBoundInclusive, bool upperBoundInclusive, double stepValue)
        {
            Minimum = lowerBound;
            Maximum = upperBound;
            IncludeMinimum = lowerBoundInclusive;
            IncludeMaximum = upperBoundInclusive;
            Step = stepValue;
        }

        internal override StateBinding CreateBinding(string name)
        {
            // The binding receives a fresh copy, not this instance.
            return new StateBinding(name, Copy());
        }

        internal override FormulaState Copy()
        {
            // All fields are value types, so this copy shares nothing with the source.
            return new NumericRangeState(Minimum, Maximum, IncludeMinimum, IncludeMaximum, Step);
        }
    }
}
