/*
 * Stores a date interval as a FormulaState: a nullable start and end, whether each end is
 * included, a list of CalcAnchor units, a step, and whether copying is allowed. Every property has
 * a private setter, so the constructor fixes the values. Copy rebuilds the state from its
 * properties, and CreateBinding wraps such a copy in a StateBinding under the given name.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal sealed class DateRangeState : FormulaState
    {
        private System.Nullable<System.DateTime> start;
        private System.Nullable<System.DateTime> end;
        private bool includeStart;
        private bool includeEnd;
        private List<CalcAnchor> values;
        private double step;
        private readonly bool allowsCopy;

        public System.Nullable<System.DateTime> Start
        {
            get
            {
                return start;
            }
            private set
            {
                start = value;
            }
        }

        public System.Nullable<System.DateTime> End
        {
            get
            {
                return end;
            }
            private set
            {
                end = value;
            }
        }

        public bool IncludeStart
        {
            get
            {
                return includeStart;
            }
            private set
            {
                includeStart = value;
            }
        }

        public bool IncludeEnd
        {
            get
            {
                return includeEnd;
            }
            private set
            {
                includeEnd = value;
            }
        }

        public List<CalcAnchor> Values
        {
            get
            {
                return values;
            }
            private set
            {
                values = value;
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
        /// Replaces the base default of true with the ordered argument given at construction.
        /// </summary>
        internal override bool AllowsCopy
        {
            get
            {
                return allowsCopy;
            }
        }

        /// <summary>
        /// A null units sequence gives an empty Values list. Otherwise the units are copied, so
        /// later edits to the caller's collection do not appear here.
        /// </summary>
        public DateRangeState(System.Nullable<System.DateTime> fromDate, System.Nullable<System.DateTime> toDate, bool op1InclusiveBegin, bool op1InclusiveEnd, System.Collections.Generic.IEnumerable<CalcAnchor> units, double stepValue, bool ordered = true)
        {
            Start = fromDate;
            End = toDate;
            IncludeStart = op1InclusiveBegin;
            IncludeEnd = op1InclusiveEnd;
            Values = (units == null ? new List<CalcAnchor>() : new List<CalcAnchor>(units));
            Step = stepValue;
            allowsCopy = ordered;
        }

        internal override StateBinding CreateBinding(string name)
        {
            // The binding gets a copy, so it never shares Values with this state.
            return new StateBinding(name, Copy());
        }

        internal override FormulaState Copy()
        {
            // Values passes through the constructor, which copies the list again, so the copy owns
            // its own list.
            return new DateRangeState(Start, End, IncludeStart, IncludeEnd, Values, Step, AllowsCopy);
        }
    }
}
