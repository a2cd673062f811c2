using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The template state of a workbook's calculation engine (FeatureBuilder.ap, which
    /// TemplateContext.DataSource hands to the template regions): the values the template's
    /// expressions were resolved to, by expression text, within one run of the template. Before it
    /// processes a template (paginated export or import), the workbook drops the values of the last
    /// run (ClearValues) and starts a new run (BeginRun), so no value of an earlier run is taken for the new data.
    /// </summary>
    internal sealed class TemplateRunState
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);

        private int run;

        public TemplateRunState()
        {
        }

        /// <summary>The run the values belong to (0 before the first run).</summary>
        public int Run
        {
            get { return this.run; }
        }

        /// <summary>The value an expression was resolved to in this run, or null; set as it is resolved.</summary>
        public object this[string expression]
        {
            get
            {
                object value;
                return expression != null && this.values.TryGetValue(expression, out value) ? value : null;
            }
            set
            {
                this.values[expression] = value;
            }
        }

        /// <summary>Drops the values resolved in the last run.</summary>
        public void ClearValues()
        {
            this.values.Clear();
        }

        /// <summary>Starts a new run.</summary>
        public void BeginRun()
        {
            this.run++;
        }
    }
}
