/*
 * Holds a style count and a dictionary of CellRange5 styles keyed by string; StyleCount is set
 * independently of Styles.Count.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class StyleCatalog
    {
        private int styleCount;
        public int StyleCount
        {
            get
            {
                return styleCount;
            }
            set
            {
                styleCount = value;
            }
        }

        public Dictionary<string, CellRange5> Styles = new Dictionary<string, CellRange5>();
    }
}
