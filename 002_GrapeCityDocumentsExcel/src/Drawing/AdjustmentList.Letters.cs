
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The adjust values under the letters the shape code uses: c the values (0.25 for
    /// "val 25000"), d the guide names ("adj", "adj1" ...) in the same order.
    /// </summary>
    internal partial class AdjustmentList
    {
        public List<double> c { get { return this.Values; } set { this.Values = value; } }

        public List<string> d { get { return this.Formulas; } set { this.Formulas = value; } }
    }
}
