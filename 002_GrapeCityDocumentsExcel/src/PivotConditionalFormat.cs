using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A conditional format of a pivot table (a &lt;conditionalFormat&gt; of the pivot table
    /// definition): the rule it applies (d), to which areas of the table (e), with what scope (a)
    /// and type (b), and its extension list as read (c). The readable names are the same values.
    /// </summary>
    internal class PivotConditionalFormat
    {
        public PivotSelectionScope a;

        public PivotSubtotalScope b;

        public string c;

        public ConditionalFormat2 d;

        public List<Condition> e = new List<Condition>();

        public ConditionalFormat2 Rule { get => d; set => d = value; }

        public List<Condition> PivotAreas { get => e; set => e = value; }

        public string ExtLstRaw { get => c; set => c = value; }

        public PivotSelectionScope Scope { get => a; set => a = value; }

        public PivotSubtotalScope Type { get => b; set => b = value; }
    }
}
