using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The relations of a chart part.</summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// What a chart part refers to: its chart style part (rid1) and colour style part (rId2),
        /// the pictures its elements are filled with (from rId3, in the order the chart model holds
        /// them), and its user shapes part. The chart model is walked field by field, as the chart
        /// model's JSON form walks it, so a picture fill of any element (chart area, plot area,
        /// walls, series, points, labels) is found. isEx: the part is an extended chart; its
        /// model is walked the same way.
        /// </summary>
        internal static List<CacheKey> GetChartRelations(ChartDocument chart, bool isEx)
        {
            List<CacheKey> list = new List<CacheKey>();
            if (chart == null)
            {
                return list;
            }
            if (chart.y != null)
            {
                list.Add(new CacheKey(DrawingRelationType.ChartStyle, chart.y));
            }
            if (chart.ao != null)
            {
                list.Add(new CacheKey(DrawingRelationType.ChartColorStyle, chart.ao));
            }
            HashSet<object> seen = new HashSet<object>(ReferenceEqualityComparer.Instance);
            CollectChartBlips(chart.ag, list, seen, 0);
            CollectChartBlips(chart.af, list, seen, 0);
            CollectChartBlips(chart.am, list, seen, 0);
            if (chart.ak != null && chart.ak.c != null)
            {
                list.Add(new CacheKey(DrawingRelationType.ChartUserShape, chart.ak));
            }
            return list;
        }

        private const int ChartWalkDepth = 64;

        /// <summary>The blips with picture data under a part of the chart model (each once).</summary>
        private static void CollectChartBlips(object node, List<CacheKey> list, HashSet<object> seen, int depth)
        {
            if (node == null || depth > ChartWalkDepth || node is string)
            {
                return;
            }
            Type type = node.GetType();
            if (type.IsPrimitive || type.IsEnum || !type.IsClass)
            {
                return;
            }
            if (type.IsArray && type.GetElementType().IsPrimitive)
            {
                return;
            }
            if (!seen.Add(node))
            {
                return;
            }
            if (node is BlipFill fill)
            {
                if (fill.a != null && fill.a.an != null)
                {
                    list.Add(new CacheKey(DrawingRelationType.Blip, fill.a));
                }
                return;
            }
            if (node is IEnumerable items)
            {
                foreach (object item in items)
                {
                    CollectChartBlips(item, list, seen, depth + 1);
                }
                return;
            }
            if (type.Namespace == null || !type.Namespace.StartsWith("GrapeCity.Documents.Excel", StringComparison.Ordinal))
            {
                return;
            }
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                CollectChartBlips(field.GetValue(node), list, seen, depth + 1);
            }
        }
    }
}
