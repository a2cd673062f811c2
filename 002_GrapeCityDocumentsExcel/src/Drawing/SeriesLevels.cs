using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The categories of a hierarchical series (treemap, sunburst): one label a point, the texts
    /// of the point's category levels joined by a space, taken from the series' x values (Rebuild
    /// rebuilds them); the series colours its points by them.
    /// </summary>
    internal class SeriesCategoryLabels
    {
        private readonly ChartSeries series;

        /// <summary>The points' labels, in point order.</summary>
        public List<string> Labels = new List<string>();

        public SeriesCategoryLabels(ChartSeries series)
        {
            this.series = series;
            this.Rebuild();
        }

        public void Rebuild()
        {
            this.Labels.Clear();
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
                    this.Labels.Add(Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty);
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
                this.Labels.Add(text.ToString());
            }
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The tree of a hierarchical series (treemap, sunburst) as the chart view model draws it: one
    /// node a point, with the labels of its category levels (outermost first), its value and the
    /// index of its point; the data rows the view model's plot reads (a "level0".."levelN" column a
    /// level and the value under the plot's value field) and which nodes show (those with a value
    /// above zero).
    /// </summary>
    internal class SeriesHierarchy
    {
        private readonly ChartSeries series;

        public SeriesHierarchy(ChartSeries series)
        {
            this.series = series;
            object[] categories = series.XValueObjects;
            double?[] values = series.Values;
            int count = values?.Length ?? 0;
            for (int i = 0; i < count; i++)
            {
                object category = categories != null && i < categories.Length ? categories[i] : null;
                List<string> labels = new List<string>();
                if (category is object[] levels)
                {
                    foreach (object level in levels)
                    {
                        labels.Add(Convert.ToString(level, CultureInfo.InvariantCulture) ?? string.Empty);
                    }
                }
                else
                {
                    labels.Add(Convert.ToString(category, CultureInfo.InvariantCulture) ?? string.Empty);
                }
                this.Nodes.Add(new HierarchyNode(labels, values[i], i));
            }
        }

        /// <summary>The nodes, one a point, in point order.</summary>
        public List<HierarchyNode> Nodes { get; } = new List<HierarchyNode>();

        /// <summary>The indexes of the nodes that show: those with a value above zero.</summary>
        public List<int> GetVisibleIndexes()
        {
            List<int> indexes = new List<int>();
            for (int i = 0; i < this.Nodes.Count; i++)
            {
                if (this.Nodes[i].Value.HasValue && this.Nodes[i].Value.Value > 0)
                {
                    indexes.Add(i);
                }
            }
            return indexes;
        }

        /// <summary>The data rows of the shown nodes: their levels' labels and their value.</summary>
        public List<object> GetValues()
        {
            string valueField = "value" + this.series.GroupKey;
            List<object> rows = new List<object>();
            foreach (int index in this.GetVisibleIndexes())
            {
                HierarchyNode node = this.Nodes[index];
                Dictionary<string, object> row = new Dictionary<string, object>();
                for (int level = 0; level < node.Labels.Count; level++)
                {
                    row["level" + level.ToString(CultureInfo.InvariantCulture)] = node.Labels[level];
                }
                row[valueField] = node.Value.Value;
                rows.Add(row);
            }
            return rows;
        }
    }

    /// <summary>A node of a hierarchical series: its levels' labels, its value and its point.</summary>
    internal class HierarchyNode
    {
        public HierarchyNode(List<string> labels, double? value, int pointIndex)
        {
            this.Labels = labels;
            this.Value = value;
            this.PointIndex = pointIndex;
        }

        public List<string> Labels { get; }

        public double? Value { get; }

        public int PointIndex { get; }
    }
}
