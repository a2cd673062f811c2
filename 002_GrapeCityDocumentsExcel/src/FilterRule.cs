/*
 * Filter rule owned by a PivotTable2, with an expression, a list of formula parts, a cached value
 * and optional RuleOptions.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class FilterRule
    {
        public int Priority = -1;
        public string RawExpression;
        public string Description;
        private PivotTable2 owner;
        private object cachedValue;
        public List<FormulaPart> Conditions = new List<FormulaPart>();
        public RuleOptions Options;

        public object CachedValue
        {
            get
            {
                return cachedValue;
            }
            set
            {
                cachedValue = value;
            }
        }

        public string Expression
        {
            get
            {
                // Doubled single quotes become single ones, so it''s reads as it's.
                return RawExpression.Replace("''", "'");
            }
        }

        public FilterRule(PivotTable2 grid)
        {
            owner = grid;
        }

        /// <summary>
        /// Assigns a new Conditions list instead of emptying the old one, so a clone that shares
        /// the old list keeps its contents.
        /// </summary>
        public void ClearCache()
        {
            cachedValue = null;
            Conditions = new List<FormulaPart>();
        }

        /// <summary>
        /// True only when some options item has Index equal to row and Targets holding exactly the
        /// one value col; null Options gives false. With col 3, Targets [3] matches and [3, 4] does
        /// not.
        /// </summary>
        public bool IsOnlyTarget(int row, int col)
        {
            if (Options == null)
            {
                return false;
            }
            foreach (RuleItem ci in Options.Items)
            {
                if (ci.Index == row && ci.Targets.Contains(col) && ci.Targets.Count == 1)
                {
                    return true;
                }
            }
            return false;
        }

        public FilterRule Clone()
        {
            // Options is cloned, while owner, the cached value and the Conditions list stay shared
            // with the source.
            FilterRule clone = (FilterRule)MemberwiseClone();
            if (Options != null)
            {
                clone.Options = Options.Clone();
            }
            return clone;
        }
    }
}
