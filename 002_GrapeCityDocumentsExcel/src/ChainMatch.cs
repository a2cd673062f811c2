/*
 * Carries the two flags computed by ChainMatcher.Match: HasExactMatch comes from the comparison
 * that skips nodes of the given field, and HasPartialMatch from the node-for-node comparison that
 * includes them.
 */
namespace GrapeCity.Documents.Excel
{
    internal class ChainMatch
    {
        private bool hasExactMatch;
        private bool hasPartialMatch;

        public ChainMatch(bool exactMatch, bool partialMatch)
        {
            this.HasExactMatch = exactMatch;
            this.HasPartialMatch = partialMatch;
        }

        public bool HasExactMatch
        {
            get { return this.hasExactMatch; }
            set { this.hasExactMatch = value; }
        }

        public bool HasPartialMatch
        {
            get { return this.hasPartialMatch; }
            set { this.hasPartialMatch = value; }
        }
    }
}
