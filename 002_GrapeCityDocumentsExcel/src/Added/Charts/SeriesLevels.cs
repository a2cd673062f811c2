using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The categories of a hierarchical series (treemap, sunburst): one label a point, the texts
    /// of the point's category levels joined by a space, taken from the series' x values (a
    /// rebuilds them); the series colours its points by them.
    /// </summary>
    internal class eyk
    {
        private readonly ChartSeries series;

        /// <summary>The points' labels, in point order.</summary>
        public List<string> ic_ = new List<string>();

        public eyk(ChartSeries series)
        {
            this.series = series;
            this.a();
        }

        public void a()
        {
            this.ic_.Clear();
            object[] values = this.series.XValueObjects;
            if (values == null)
            {
                return;
            }
            foreach (object value in values)
            {
                object[] levels = value as object[];
                if (levels == null)
                {
                    this.ic_.Add(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
                    continue;
                }
                var text = new StringBuilder();
                foreach (object level in levels)
                {
                    if (level == null)
                    {
                        continue;
                    }
                    if (text.Length > 0)
                    {
                        text.Append(' ');
                    }
                    text.Append(Convert.ToString(level, CultureInfo.InvariantCulture));
                }
                this.ic_.Add(text.ToString());
            }
        }
    }
}
