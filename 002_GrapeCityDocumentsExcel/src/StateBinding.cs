/*
 * Binds a name to a FormulaState, with a display name, an optional anchor and labels keyed by
 * CalcAnchor. Name, State and Labels have private setters and are set in the constructor;
 * DisplayName starts as the name and can be changed later.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class StateBinding
    {
        private string name;
        public string DisplayName;
        public CalcAnchor? Anchor;
        private FormulaState state;
        private Dictionary<CalcAnchor, string> labels;

        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }

        public FormulaState State
        {
            get
            {
                return state;
            }
            private set
            {
                state = value;
            }
        }

        public Dictionary<CalcAnchor, string> Labels
        {
            get
            {
                return labels;
            }
            private set
            {
                labels = value;
            }
        }

        public StateBinding(string formula, FormulaState config)
        {
            Name = formula;
            DisplayName = formula;
            State = config;
            Labels = new Dictionary<CalcAnchor, string>();
        }

        public StateBinding Clone()
        {
            // The state is copied through its own Copy, and labels are added to the new dictionary
            // one by one, so the clone shares neither with the source. State must be non-null
            // here, since Copy is called on it.
            StateBinding clone = new StateBinding(Name, State.Copy());
            clone.DisplayName = DisplayName;
            clone.Anchor = Anchor;
            foreach (KeyValuePair<CalcAnchor, string> kvp in Labels)
            {
                clone.Labels.Add(kvp.Key, kvp.Value);
            }
            return clone;
        }
    }
}
