/*
 * Static XML helpers shared by the part writers. Each takes the caller's XmlWriter and closes
 * every element it opens. OpenElement and Start decide how a prefix and namespace reach
 * WriteStartElement, and the other methods build on them, so an empty prefix or namespace is
 * handled the same way everywhere. WriteTableStyles filters the workbook's styles before writing,
 * so its count attribute matches the tableStyle elements that follow. WriteAutoFilter writes the
 * range and hands each column's criteria to WriteCriteria, which picks the element by the
 * criteria's runtime type and formats numbers and names through Text and CamelCase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// XML pieces the part writers share: the start of an element by prefix, name and namespace
    /// (OpenElement), an extension list (WriteExtensionList), the workbook's own table styles (tableStyles of the style part)
    /// and an auto filter with its filter columns (WriteAutoFilter, g; the timeline cache's and a
    /// pivot filter's).
    /// </summary>
    internal static class TableStylesWriter
    {
        /// <summary>
        /// Opens an element; an empty namespace keeps the namespace in scope (no xmlns="" is
        /// written under a parent with a default namespace), a prefix with no namespace takes the
        /// namespace its prefix is declared for.
        /// </summary>
        public static void OpenElement(XmlWriter writer, string prefix, string localName, string ns)
        {
            if (string.IsNullOrEmpty(ns))
            {
                if (string.IsNullOrEmpty(prefix))
                {
                    writer.WriteStartElement(localName);
                }
                else
                {
                    writer.WriteStartElement(prefix, localName, null);
                }
                return;
            }
            // With a namespace given, prefix and namespace are passed as they are, and XmlWriter
            // declares them when they are not already in scope.
            writer.WriteStartElement(prefix, localName, ns);
        }

        /// <summary>An extension list: one ext element per extension, by its uri.</summary>
        public static void WriteExtensionList(XmlWriter writer, string prefix, string localName, string ns, ExtensionList extensions)
        {
            // The list element is written even when extensions is null, giving an empty list.
            OpenElement(writer, prefix, localName, ns);
            if (extensions != null)
            {
                foreach (var extension in extensions.b)
                {
                    // Each ext uses the same prefix and namespace as its list.
                    OpenElement(writer, prefix, "ext", ns);
                    // A null entry or a null uri still writes an ext element, just without a uri
                    // attribute.
                    if (extension?.d != null)
                    {
                        writer.WriteAttributeString("uri", extension.d);
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The workbook's table styles: the default table and pivot style names, then each
        /// custom table or pivot style (built-in ones, slicer and timeline styles are not written
        /// here) with its elements and the differential format each points at.
        /// </summary>
        public static void WriteTableStyles(XmlWriter writer, string prefix, string localName, string ns, TableStyleSettings settings)
        {
            // Styles are collected first so that the count attribute, written before any child,
            // matches the tableStyle elements.
            List<TableStyleDefinition> styles = new List<TableStyleDefinition>();
            if (settings?.Source != null)
            {
                foreach (TableStyleDefinition style in settings.Source.e())
                {
                    // A style with any of these three flags set is left out.
                    if (!style.IsTotal && !style.IsHighlighted && !style.IsStriped)
                    {
                        styles.Add(style);
                    }
                }
            }
            OpenElement(writer, prefix, localName, ns);
            writer.WriteAttributeString("count", styles.Count.ToString(CultureInfo.InvariantCulture));
            // A null settings object or a null name falls back to the TableStyleSettings defaults.
            writer.WriteAttributeString("defaultTableStyle", settings?.TableStyleName ?? TableStyleSettings.DefaultTableStyle);
            writer.WriteAttributeString("defaultPivotStyle", settings?.PivotStyleName ?? TableStyleSettings.DefaultPivotStyle);
            foreach (TableStyleDefinition style in styles)
            {
                OpenElement(writer, prefix, "tableStyle", ns);
                writer.WriteAttributeString("name", style.Name);
                // Both attributes are written only as "0"; a style with IsBanded and IsActive both
                // set carries neither.
                if (!style.IsBanded)
                {
                    writer.WriteAttributeString("pivot", "0");
                }
                if (!style.IsActive)
                {
                    writer.WriteAttributeString("table", "0");
                }
                // count is the full Elements count and every element is written, so the two agree.
                writer.WriteAttributeString("count", style.Elements.Count.ToString(CultureInfo.InvariantCulture));
                foreach (TableStyleElement element in style.Elements)
                {
                    OpenElement(writer, prefix, "tableStyleElement", ns);
                    // The element type goes through TableStyleMapper.ToTableElementKind and is
                    // written by that kind's name.
                    writer.WriteAttributeString("type", TableStyleMapper.ToTableElementKind(element.Type).ToString());
                    // A size of 1 or less is left out.
                    if (element.Size > 1)
                    {
                        writer.WriteAttributeString("size", element.Size.ToString(CultureInfo.InvariantCulture));
                    }
                    // A negative dxfId is left out; any other is written as stored, with no
                    // renumbering here.
                    if (element.DxfId >= 0)
                    {
                        writer.WriteAttributeString("dxfId", element.DxfId.ToString(CultureInfo.InvariantCulture));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Forwards its arguments unchanged to WriteAutoFilter.
        /// </summary>
        public static void g(XmlWriter writer, AutoFilterColumn filter, string prefix) => WriteAutoFilter(writer, filter, prefix);

        /// <summary>
        /// An auto filter: its range (the header row above the filtered rows, as the readers take
        /// it away) and a filterColumn for each column that has criteria: values and date groups,
        /// custom conditions, top 10, dynamic, colour or icon. A null prefix writes no prefix.
        /// </summary>
        public static void WriteAutoFilter(XmlWriter writer, AutoFilterColumn filter, string prefix)
        {
            Start(writer, prefix, "autoFilter");
            // An empty range writes no ref attribute.
            if (!filter.Range.IsEmpty)
            {
                // A filter that is not IsDirty has its first row taken off, so Row 4 with RowCount
                // 6 becomes Row 5 with RowCount 5; a dirty one keeps its range as is.
                int header = filter.IsDirty ? 0 : 1;
                CellRange5 range = new CellRange5(filter.Range.Row + header, filter.Range.Column, filter.Range.RowCount - header, filter.Range.ColumnCount);
                writer.WriteAttributeString("ref", range.ToString());
            }
            if (filter.Items != null)
            {
                foreach (FilterColumn column in filter.Items)
                {
                    // Null entries and entries with no Filter are skipped, so no filterColumn is
                    // written without criteria.
                    if (column?.Filter == null)
                    {
                        continue;
                    }
                    Start(writer, prefix, "filterColumn");
                    writer.WriteAttributeString("colId", Text(column.ColumnIndex));
                    WriteCriteria(writer, prefix, column.Filter);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        private static void WriteCriteria(XmlWriter writer, string prefix, FilterCriteria criteria)
        {
            // The runtime type of the criteria picks the element; a type matching none of these
            // leaves the filterColumn empty.
            if (criteria is ValuesFilter values)
            {
                Start(writer, prefix, "filters");
                if (values.IncludeBlanks)
                {
                    writer.WriteAttributeString("blank", "1");
                }
                foreach (object value in values.Values)
                {
                    Start(writer, prefix, "filter");
                    // Values use the invariant culture, so 1.5 is written as "1.5" whatever the
                    // thread culture.
                    writer.WriteAttributeString("val", Convert.ToString(value, CultureInfo.InvariantCulture));
                    writer.WriteEndElement();
                }
                foreach (DateGroupItem item in values.DateItems)
                {
                    WriteDateGroupItem(writer, prefix, item);
                }
                writer.WriteEndElement();
            }
            else if (criteria is CustomFilter custom)
            {
                Start(writer, prefix, "customFilters");
                if (custom.IsAnd)
                {
                    writer.WriteAttributeString("and", "1");
                }
                foreach (FilterCondition condition in custom.Conditions)
                {
                    Start(writer, prefix, "customFilter");
                    // Equal is the only operator left out; others are camel-cased, so GreaterThan
                    // becomes greaterThan.
                    if (condition.Operator != ComparisonOperator.Equal)
                    {
                        writer.WriteAttributeString("operator", CamelCase(condition.Operator.ToString()));
                    }
                    // A null value gives an empty val attribute rather than no attribute.
                    writer.WriteAttributeString("val", condition.Value ?? string.Empty);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            else if (criteria is Top10Filter top)
            {
                Start(writer, prefix, "top10");
                // top is written only for a bottom filter, as "0"; percent only when set.
                if (!top.IsTop)
                {
                    writer.WriteAttributeString("top", "0");
                }
                if (top.IsPercent)
                {
                    writer.WriteAttributeString("percent", "1");
                }
                // val and filterVal are always written, through the invariant Text.
                writer.WriteAttributeString("val", Text(top.Amount));
                writer.WriteAttributeString("filterVal", Text(top.Threshold));
                writer.WriteEndElement();
            }
            else if (criteria is DynamicFilter dynamic)
            {
                Start(writer, prefix, "dynamicFilter");
                // The type is camel-cased from the enum name; each bound is written only when it
                // is non-null.
                writer.WriteAttributeString("type", CamelCase(dynamic.DynamicType.ToString()));
                if (dynamic.FromValue != null)
                {
                    writer.WriteAttributeString("val", dynamic.FromValue);
                }
                if (dynamic.ToValue != null)
                {
                    writer.WriteAttributeString("maxVal", dynamic.ToValue);
                }
                writer.WriteEndElement();
            }
            else if (criteria is ColorFilter color)
            {
                Start(writer, prefix, "colorFilter");
                // A negative format index writes no dxfId.
                if (color.FormatIndex >= 0)
                {
                    writer.WriteAttributeString("dxfId", Text(color.FormatIndex));
                }
                // cellColor is written only as "0", when the filter is not enabled.
                if (!color.IsEnabled)
                {
                    writer.WriteAttributeString("cellColor", "0");
                }
                writer.WriteEndElement();
            }
            else if (criteria is IconFilter icon)
            {
                Start(writer, prefix, "iconFilter");
                // The icon set is always written by name; iconId only for a non-negative index.
                writer.WriteAttributeString("iconSet", icon.IconSet.ToName());
                if (icon.IconIndex >= 0)
                {
                    writer.WriteAttributeString("iconId", Text(icon.IconIndex));
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>A date group of a values filter: its year and the parts down to its unit.</summary>
        private static void WriteDateGroupItem(XmlWriter writer, string prefix, DateGroupItem item)
        {
            Start(writer, prefix, "dateGroupItem");
            // The year is always written, the other parts only when non-negative: Month 3 with
            // every other part at -1 writes month="3" and nothing more.
            writer.WriteAttributeString("year", Text(item.Year));
            int[] parts = { item.Month, item.Day, item.Hour, item.Minute, item.Second };
            string[] names = { "month", "day", "hour", "minute", "second" };
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i] >= 0)
                {
                    writer.WriteAttributeString(names[i], Text(parts[i]));
                }
            }
            // The unit's enum name is camel-cased, so Day becomes day.
            writer.WriteAttributeString("dateTimeGrouping", CamelCase(item.Unit.ToString()));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Unlike OpenElement, Start never passes a namespace, so a prefix takes its namespace from
        /// the declarations already in scope.
        /// </summary>
        private static void Start(XmlWriter writer, string prefix, string localName)
        {
            if (string.IsNullOrEmpty(prefix))
            {
                writer.WriteStartElement(localName);
            }
            else
            {
                writer.WriteStartElement(prefix, localName, null);
            }
        }

        /// <summary>
        /// The invariant culture keeps a decimal point, so 2.5 is written as "2.5" whatever the
        /// thread culture.
        /// </summary>
        private static string Text(double value) => value.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Only the first character is lowered, so GreaterThan becomes greaterThan; null or empty
        /// comes back unchanged.
        /// </summary>
        private static string CamelCase(string name) => string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}
