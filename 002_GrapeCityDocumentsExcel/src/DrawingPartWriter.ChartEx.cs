/*
 * Writes the extended chart part by walking a chart document's chartex model into a cx:chartSpace
 * tree. WriteChartSpace opens the root and declares the a and r namespaces on it. It wraps the
 * writer in a ChartPartXml bound to the chosen prefix and namespace, then writes chartData, the
 * chart, and the space's shape and text properties, in that order. Chart and Axis reuse
 * ChartPartXml's shared writers (Start, Text, Layout, Title, Lines, NumberFormat, ShapeProperties,
 * TextProperties), so every element lands under the same prefix. Each method closes every element
 * it opens, so the output stays balanced only while each Start keeps its matching WriteEndElement.
 */
using System.Globalization;
using System.Xml;
using M = GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// The extended chart part (xl/charts/chartExN.xml): a chart document's cx:chartSpace over
        /// what the chartex model holds: its chart data (the data sets with their numeric and string
        /// dimensions, formulas and number formats), the chart (title, the plot area's region
        /// series with their layout and data set, the axes with their scaling, the legend), the
        /// space's shape and text properties. Names are those the chart model's readers and writers
        /// give the chartex members (ChartModelReader, ChartXmlWriter.WriteChartData). The external
        /// data is left out, as in the chart part: no relationship of the part leads to it.
        /// </summary>
        internal static class ChartExWriter
        {
            /// <summary>
            /// chartSpace. With no prefix and namespace given the part's elements go in the chartex
            /// namespace under cx, the DrawingML and relationship namespaces declared on it.
            /// </summary>
            internal static void WriteChartSpace(XmlWriter writer, string prefix, string localName, string ns, M.ChartDocument chart)
            {
                // The cx default applies only when both prefix and ns are empty. A caller that
                // passes only one of them gets both values used exactly as given.
                if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(ns))
                {
                    prefix = "cx";
                    ns = ChartExGraphicUri;
                }
                WriteStartElement(writer, prefix, localName, ns);
                // Declaring a and r on the root lets the DrawingML shape and text bodies and any
                // r: attributes below reuse these prefixes without declaring them again.
                writer.WriteAttributeString("xmlns", "a", null, ANamespaceUri);
                writer.WriteAttributeString("xmlns", "r", null, RelationshipNamespace);
                // Every element opened through c goes under the prefix and namespace settled
                // above. c.w is this same writer, so direct attribute writes below land on
                // whatever element was last opened.
                var c = new ChartPartXml(writer, prefix, ns);
                // When the data list is absent or empty, no chartData element is written at all.
                if (chart.am != null && chart.am.e.Count > 0)
                {
                    c.Start("chartData");
                    foreach (M.ChartDataItemModel data in chart.am.e)
                    {
                        c.Start("data");
                        // The id is written in invariant form. It must follow the data start
                        // directly, because attributes have to come before any child element.
                        writer.WriteAttributeString("id", data.h.ToString(CultureInfo.InvariantCulture));
                        if (data.e != null)
                        {
                            foreach (M.NumericDimension dimension in data.e)
                            {
                                // Within each data element, numeric dimensions come before string
                                // ones, and each list keeps its own order. A null list is skipped.
                                Dimension(c, "numDim", dimension.h.ToString(), dimension.e, dimension.f);
                            }
                        }
                        if (data.f != null)
                        {
                            foreach (M.DimensionModel dimension in data.f)
                            {
                                Dimension(c, "strDim", dimension.h.ToString(), dimension.e, dimension.f);
                            }
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                if (chart.af != null)
                {
                    Chart(c, chart.af);
                }
                c.ShapeProperties(chart.ag);
                c.TextProperties("txPr", chart.ah);
                writer.WriteEndElement();
            }

            /// <summary>numDim or strDim: its type, its formula (f, with its direction) and its number format formula (nf).</summary>
            private static void Dimension(ChartPartXml c, string name, string type, M.FormulaReference formula, M.FormulaReference format)
            {
                // The type attribute is the ToString text of the dimension's h. It goes first,
                // before any child element opens.
                c.Start(name);
                c.w.WriteAttributeString("type", type);
                if (formula != null)
                {
                    c.Start("f");
                    // dir is written only when the formula's direction is set. It must come before
                    // the text, because it is an attribute of f.
                    if (formula.c.HasValue)
                    {
                        c.w.WriteAttributeString("dir", formula.c.Value.ToString());
                    }
                    // A null formula text still yields an f element, only an empty one.
                    c.w.WriteString(formula.d ?? string.Empty);
                    c.w.WriteEndElement();
                }
                if (format != null)
                {
                    // Only the format's d text is used for nf.
                    c.Text("nf", format.d ?? string.Empty);
                }
                c.w.WriteEndElement();
            }

            /// <summary>
            /// Writes the chart element with an optional title, plot area and legend, in that
            /// order. Each is skipped when its model member is null.
            /// </summary>
            private static void Chart(ChartPartXml c, M.ChartModel chart)
            {
                c.Start("chart");
                if (chart.o != null)
                {
                    M.ChartTitleModel title = chart.o;
                    c.Start("title");
                    // pos and align take the ToString text of their values and are omitted when
                    // unset. overlay is written as 1 or 0 from k.c whenever k is present, even
                    // when false.
                    if (title.o.HasValue)
                    {
                        c.w.WriteAttributeString("pos", title.o.Value.ToString());
                    }
                    if (title.p.HasValue)
                    {
                        c.w.WriteAttributeString("align", title.p.Value.ToString());
                    }
                    if (title.k != null)
                    {
                        c.w.WriteAttributeString("overlay", title.k.c ? "1" : "0");
                    }
                    // The title's children follow its attributes in the order tx, layout, spPr,
                    // txPr.
                    c.Text(title.i);
                    c.Layout(title.j);
                    c.ShapeProperties(title.l);
                    c.TextProperties("txPr", title.m);
                    c.w.WriteEndElement();
                }
                if (chart.v != null)
                {
                    M.PlotArea plotArea = chart.v;
                    c.Start("plotArea");
                    // plotAreaRegion is always written, and is empty when ai is null, so the
                    // region comes before the axes even when there are no series.
                    c.Start("plotAreaRegion");
                    if (plotArea.ai != null)
                    {
                        foreach (M.DrawingElement series in plotArea.ai.Elements)
                        {
                            c.Start("series");
                            // Each series reads DrawingElement properties: Title gives layoutId,
                            // Label gives uniqueId, Order gives formatIdx, IsHidden gives hidden,
                            // Style gives the tx, Location gives spPr, and Axis.b gives the dataId
                            // value.
                            c.w.WriteAttributeString("layoutId", series.Title.ToString());
                            if (series.Label != null)
                            {
                                c.w.WriteAttributeString("uniqueId", series.Label);
                            }
                            if (series.Order.HasValue)
                            {
                                c.w.WriteAttributeString("formatIdx", series.Order.Value.ToString(CultureInfo.InvariantCulture));
                            }
                            // hidden appears only when true. A visible series carries no hidden
                            // attribute.
                            if (series.IsHidden)
                            {
                                c.w.WriteAttributeString("hidden", "1");
                            }
                            c.Text(series.Style);
                            c.ShapeProperties(series.Location);
                            if (series.Axis != null)
                            {
                                c.Val("dataId", series.Axis.b.ToString(CultureInfo.InvariantCulture));
                            }
                            c.w.WriteEndElement();
                        }
                    }
                    // Closes plotAreaRegion so that the axes written next are its siblings under
                    // plotArea.
                    c.w.WriteEndElement();
                    foreach (M.Axis2 axis in plotArea.aa)
                    {
                        // Only axes of type M.fpf are written. Any other Axis2 in the list is
                        // skipped without output.
                        if (axis is M.fpf extended)
                        {
                            Axis(c, extended);
                        }
                    }
                    c.ShapeProperties(plotArea.ag);
                    c.w.WriteEndElement();
                }
                if (chart.w != null)
                {
                    M.Legend legend = chart.w;
                    c.Start("legend");
                    // pos comes from legend.j.b, align from Align, and overlay is 1 or 0 from m.c.
                    // Each is written only when present.
                    if (legend.j != null)
                    {
                        c.w.WriteAttributeString("pos", legend.j.b.ToString());
                    }
                    if (legend.Align.HasValue)
                    {
                        c.w.WriteAttributeString("align", legend.Align.Value.ToString());
                    }
                    if (legend.m != null)
                    {
                        c.w.WriteAttributeString("overlay", legend.m.c ? "1" : "0");
                    }
                    c.ShapeProperties(legend.n);
                    c.TextProperties("txPr", legend.o);
                    c.w.WriteEndElement();
                }
                c.w.WriteEndElement();
            }

            /// <summary>axis: its id, then its category or value scaling and what every axis has.</summary>
            private static void Axis(ChartPartXml c, M.fpf axis)
            {
                // hidden is written only when y is present and true.
                c.Start("axis");
                c.w.WriteAttributeString("id", axis.h.ToString(CultureInfo.InvariantCulture));
                if (axis.y != null && axis.y.c)
                {
                    c.w.WriteAttributeString("hidden", "1");
                }
                // catScaling wins when a is set. valScaling is written only when a is null and b
                // is set, so an axis never carries both.
                if (axis.a != null)
                {
                    c.Start("catScaling");
                    if (axis.a.GapWidth.HasValue)
                    {
                        c.w.WriteAttributeString("gapWidth", ChartPartXml.Number(axis.a.GapWidth.Value));
                    }
                    c.w.WriteEndElement();
                }
                else if (axis.b != null)
                {
                    c.Start("valScaling");
                    // Each limit is an attribute of valScaling and is omitted when unset. For
                    // example, Maximum 100 with Minimum null gives max="100" and no min.
                    Limit(c, "max", axis.b.Maximum);
                    Limit(c, "min", axis.b.Minimum);
                    Limit(c, "majorUnit", axis.b.MajorUnit);
                    Limit(c, "minorUnit", axis.b.MinorUnit);
                    c.w.WriteEndElement();
                }
                // The remaining children follow in this order: title, gridlines, tick marks,
                // tickLabels, numFmt, spPr, txPr.
                c.Title("title", axis.ac);
                c.Lines("majorGridlines", axis.aa);
                c.Lines("minorGridlines", axis.ab);
                TickMarks(c, "majorTickMarks", axis.ae);
                TickMarks(c, "minorTickMarks", axis.af);
                // An extended axis shows its labels by having tickLabels (the chart part reader reads none as no labels).
                if (axis.ag == null || axis.ag.b != M.TickLabelPosition2.none)
                {
                    // A null ag also writes tickLabels, so labels show unless the position is
                    // explicitly none.
                    c.Start("tickLabels");
                    c.w.WriteEndElement();
                }
                c.NumberFormat(axis.ad);
                c.ShapeProperties(axis.ah);
                c.TextProperties("txPr", axis.ai);
                c.w.WriteEndElement();
            }

            /// <summary>
            /// Writes the named tick marks element with a type attribute from the ToString text of
            /// marks.b. A null marks writes nothing.
            /// </summary>
            private static void TickMarks(ChartPartXml c, string name, M.TickMarkElement marks)
            {
                if (marks != null)
                {
                    c.Start(name);
                    c.w.WriteAttributeString("type", marks.b.ToString());
                    c.w.WriteEndElement();
                }
            }

            /// <summary>
            /// Writes a set limit as an attribute on the open element through ChartPartXml.Number,
            /// so 2.5 becomes "2.5" in any culture. Null writes nothing.
            /// </summary>
            private static void Limit(ChartPartXml c, string name, double? value)
            {
                if (value.HasValue)
                {
                    c.w.WriteAttributeString(name, ChartPartXml.Number(value.Value));
                }
            }
        }
    }
}
