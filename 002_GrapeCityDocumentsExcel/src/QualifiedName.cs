/*
 * Holds a formula string as a read-only Expression, a public Alias and a list of segments.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class QualifiedName
    {
        private string expression;
        public string Alias;
        private List<string> segments;

        public string Expression
        {
            get
            {
                return expression;
            }
            private set
            {
                expression = value;
            }
        }

        public List<string> Segments
        {
            get
            {
                return segments;
            }
            private set
            {
                segments = value;
            }
        }

        /// <summary>
        /// Alias starts equal to the formula and may be reassigned later, while Expression keeps
        /// the constructor value; Segments starts empty.
        /// </summary>
        public QualifiedName(string formula)
        {
            Expression = formula;
            Alias = formula;
            Segments = new List<string>();
        }
    }
}
