/*
 * Keeps a list of strings and a delimiter as a FormulaState, with AllowsCopy taken from the
 * constructor argument.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal sealed class TextListState : FormulaState
    {
        private List<string> values;
        private string delimiter;
        private readonly bool allowsCopy;

        public List<string> Values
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

        public string Delimiter
        {
            get
            {
                return delimiter;
            }
            private set
            {
                delimiter = value;
            }
        }

        internal override bool AllowsCopy
        {
            get
            {
                return allowsCopy;
            }
        }

        /// <summary>
        /// A null items sequence gives an empty list. Otherwise the items are copied, so the
        /// caller's collection can change without affecting this state.
        /// </summary>
        public TextListState(IEnumerable<string> items, string separator, bool ordered = true)
        {
            Values = ((items == null) ? new List<string>() : new List<string>(items));
            Delimiter = separator;
            allowsCopy = ordered;
        }

        internal override StateBinding CreateBinding(string name)
        {
            // Wraps a fresh copy, so the binding never shares Values with this state.
            return new StateBinding(name, Copy());
        }

        internal override FormulaState Copy()
        {
            // The constructor copies Values again, so the copy owns its own list.
            return new TextListState(Values, Delimiter, AllowsCopy);
        }
    }
}
