/*
 * Writes the chart part's chartSpace tree from a chart document model, each element in schema
 * order. WriteChartSpace writes the root's own settings and hands the chart to ChartPartXml, a
 * small wrapper holding the writer, prefix and namespace, whose methods each write one kind of
 * element. Control runs from Chart to PlotArea, to Group for each chart group, to Series for each
 * series, and on to labels, trendlines, error bars, data sources and their caches, with Axis
 * called for each axis. Null model members produce no element. Numbers use the invariant culture,
 * and doubles use the round-trip format.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using M = GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The chart part (xl/charts/chartN.xml): a chart document's chartSpace written over the model
    /// the document holds, in the element and attribute names the chart part reader reads each
    /// member by (ChartXmlReader*.cs), in the schema's order. Shape and text properties (c:spPr,
    /// c:txPr, c:rich) are written by the part writer's own writers (WriteShapeProperties, WriteBodyProperties).
    /// Extension lists and members no reader names are left out, and so is the external data
    /// (c:externalData r:id): the chart's relationships (GetChartRelations) hold none to the embedded workbook,
    /// so its id would point at nothing.
    /// </summary>
    internal partial class DrawingPartWriter
    {
        /// <summary>
        /// chartSpace. With no prefix and namespace given the part's elements go in the chart
        /// namespace under c, the DrawingML and relationship namespaces declared on it.
        /// </summary>
        internal static void WriteChartSpace(XmlWriter writer, string prefix, string localName, string ns, M.ChartDocument chart)
        {
            // The c default applies only when both prefix and ns are empty. When either is given,
            // both are used as passed.
            if (string.IsNullOrEmpty(prefix) && string.IsNullOrEmpty(ns))
            {
                prefix = "c";
                ns = ChartNamespace;
            }
            WriteStartElement(writer, prefix, localName, ns);
            // a and r are declared once on the root, so DrawingML text bodies and r:id attributes
            // below need no declarations of their own.
            writer.WriteAttributeString("xmlns", "a", null, ANamespaceUri);
            writer.WriteAttributeString("xmlns", "r", null, RelationshipNamespace);
            var c = new ChartPartXml(writer, prefix, ns);
            // Bool skips null, so date1904 and roundedCorners appear only when the model holds a
            // value for them.
            c.Bool("date1904", chart.v);
            // lang needs both chart.w and its b to be set. Its text is written unchanged.
            if (chart.w != null && chart.w.b != null)
            {
                c.Val("lang", chart.w.b);
            }
            c.Bool("roundedCorners", chart.x);
            if (!string.IsNullOrEmpty(chart.aa))
            {
                // The style's alternate content, kept as it was read (its outer XML).
                writer.WriteRaw(chart.aa);
            }
            else if (chart.y != null)
            {
                // Reached only when no raw style string is held. The style's val is chart.y.aj in
                // invariant form.
                c.Val("style", chart.y.aj.ToString(CultureInfo.InvariantCulture));
            }
            if (chart.ac != null)
            {
                M.ColorMapOverride map = chart.ac;
                // All twelve mapping attributes are written whenever the override is present, each
                // as the ToString text of its member. The order is bg1, tx1, bg2, tx2, accent1 to
                // accent6, hlink, folHlink.
                c.Start("clrMapOvr");
                writer.WriteAttributeString("bg1", map.o.ToString());
                writer.WriteAttributeString("tx1", map.p.ToString());
                writer.WriteAttributeString("bg2", map.q.ToString());
                writer.WriteAttributeString("tx2", map.r.ToString());
                writer.WriteAttributeString("accent1", map.s.ToString());
                writer.WriteAttributeString("accent2", map.t.ToString());
                writer.WriteAttributeString("accent3", map.u.ToString());
                writer.WriteAttributeString("accent4", map.v.ToString());
                writer.WriteAttributeString("accent5", map.w.ToString());
                writer.WriteAttributeString("accent6", map.x.ToString());
                writer.WriteAttributeString("hlink", map.y.ToString());
                writer.WriteAttributeString("folHlink", map.z.ToString());
                writer.WriteEndElement();
            }
            if (chart.ae != null)
            {
                // Each of the five protection flags is written only when set, as 1 or 0. A
                // protection with no flags set writes an empty element.
                c.Start("protection");
                c.Bool("chartObject", chart.ae.f);
                c.Bool("data", chart.ae.g);
                c.Bool("formatting", chart.ae.h);
                c.Bool("selection", chart.ae.i);
                c.Bool("userInterface", chart.ae.j);
                writer.WriteEndElement();
            }
            if (chart.af != null)
            {
                // c.Chart writes the chart element itself. It is skipped entirely when chart.af is
                // null.
                c.Chart(chart.af);
            }
            // spPr and txPr follow the chart as the root's later children, each skipped when null.
            c.ShapeProperties(chart.ag);
            c.TextProperties("txPr", chart.ah);
            // userShapes needs ak, ak.c and a non-empty id in ak.d. If any of them is missing, no
            // reference is written.
            if (chart.ak != null && chart.ak.c != null && !string.IsNullOrEmpty(chart.ak.d))
            {
                // The chart drawing's relationship (GetChartRelations, WritePackageRelationships) has this id.
                c.Start("userShapes");
                // The r prefix with RelationshipNamespace matches the declaration on the root, so
                // the writer emits no new declaration here.
                writer.WriteAttributeString("r", "id", RelationshipNamespace, chart.ak.d);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>The chart part's elements, each under the part's prefix and namespace.</summary>
        private sealed class ChartPartXml
        {
            /// <summary>
            /// w is internal so that code outside this class, such as ChartExWriter, can add
            /// attributes to the element last opened.
            /// </summary>
            internal readonly XmlWriter w;
            /// <summary>
            /// p and ns are the prefix and namespace that every Start uses. They are fixed for the
            /// wrapper's life, so all chart elements share them.
            /// </summary>
            private readonly string p;
            private readonly string ns;

            internal ChartPartXml(XmlWriter writer, string prefix, string ns)
            {
                this.w = writer;
                this.p = prefix;
                this.ns = ns;
            }

            /// <summary>
            /// Opens an element only. The calling method must close it with w.WriteEndElement
            /// before its own element ends.
            /// </summary>
            internal void Start(string name) => WriteStartElement(this.w, this.p, name, this.ns);

            /// <summary>An element whose value is its val attribute.</summary>
            internal void Val(string name, string value)
            {
                this.Start(name);
                this.w.WriteAttributeString("val", value);
                this.w.WriteEndElement();
            }

            /// <summary>
            /// Null writes nothing. Otherwise val is 1 when c is true and 0 when false; for
            /// example, a false date1904 gives val="0".
            /// </summary>
            internal void Bool(string name, BooleanValue value)
            {
                if (value != null)
                {
                    this.Val(name, value.c ? "1" : "0");
                }
            }

            /// <summary>
            /// Null writes nothing. Otherwise b is written in invariant form.
            /// </summary>
            internal void UInt(string name, M.UnsignedIntValue value)
            {
                if (value != null)
                {
                    this.Val(name, value.b.ToString(CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// Null writes nothing. Otherwise b is written through Number.
            /// </summary>
            internal void Double(string name, M.DoubleValue value)
            {
                if (value != null)
                {
                    this.Val(name, Number(value.b));
                }
            }

            /// <summary>
            /// The R format round-trips the double in invariant form. For example, 0.25 gives
            /// "0.25" and 12.5 gives "12.5", never with a comma separator.
            /// </summary>
            internal static string Number(double value) => value.ToString("R", CultureInfo.InvariantCulture);

            /// <summary>An element whose text is the value (f, v, name, separator).</summary>
            internal void Text(string name, string value)
            {
                this.Start(name);
                // WriteString escapes markup characters in the value. An empty value yields an
                // empty element.
                this.w.WriteString(value);
                this.w.WriteEndElement();
            }

            internal void ShapeProperties(M.AxisStyle properties)
            {
                if (properties != null)
                {
                    // Delegates to the part writer's WriteShapeProperties under this wrapper's
                    // prefix and namespace, always naming the element spPr.
                    WriteShapeProperties(this.w, this.p, "spPr", this.ns, properties, null, false);
                }
            }

            /// <summary>txPr or rich: the body properties and the paragraphs (at least one).</summary>
            internal void TextProperties(string name, M.TextPropertiesModel properties)
            {
                // A null model writes no element at all, not even an empty one.
                if (properties == null)
                {
                    return;
                }
                this.Start(name);
                if (properties.BodyProperties != null)
                {
                    // bodyPr is always DrawingML a:bodyPr, whatever the chart prefix. It is
                    // written from the model when the model has body properties.
                    WriteBodyProperties(this.w, "a", "bodyPr", ANamespaceUri, properties.BodyProperties, null);
                }
                else
                {
                    // With no body properties, an empty a:bodyPr is still written, since a text
                    // body starts with bodyPr.
                    WriteStartElement(this.w, "a", "bodyPr", ANamespaceUri);
                    this.w.WriteEndElement();
                }
                // One a:p is written per model paragraph and never fewer than one: 3 paragraphs
                // give 3, and none or a null list give 1. Each a:p is opened and closed at once.
                int paragraphs = properties.Paragraphs == null ? 0 : properties.Paragraphs.Count;
                for (int index = 0; index < System.Math.Max(1, paragraphs); index++)
                {
                    WriteStartElement(this.w, "a", "p", ANamespaceUri);
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            /// <summary>A line element that holds only its shape properties (gridlines, drop lines, ...).</summary>
            internal void Lines(string name, M.ChartLines lines)
            {
                // Null writes nothing. Otherwise the element holds only spPr from lines.c, and is
                // empty when that is null.
                if (lines != null)
                {
                    this.Start(name);
                    this.ShapeProperties(lines.c);
                    this.w.WriteEndElement();
                }
            }

            internal void NumberFormat(M.ChartNumberFormat format)
            {
                if (format != null)
                {
                    this.Start("numFmt");
                    // A null formatCode falls back to General. sourceLinked is always written, as
                    // 1 or 0 from e.
                    this.w.WriteAttributeString("formatCode", format.d ?? "General");
                    this.w.WriteAttributeString("sourceLinked", format.e ? "1" : "0");
                    this.w.WriteEndElement();
                }
            }

            internal void Layout(M.ChartLayout layout)
            {
                // Null writes nothing. A layout with no manual layout writes an empty layout
                // element.
                if (layout == null)
                {
                    return;
                }
                this.Start("layout");
                M.ManualLayout manual = layout.c;
                if (manual != null)
                {
                    this.Start("manualLayout");
                    // Each mode is written only when set, as its ToString text, and all modes come
                    // before the x, y, w and h values.
                    if (manual.l != null)
                    {
                        this.Val("layoutTarget", manual.l.b.ToString());
                    }
                    if (manual.m != null)
                    {
                        this.Val("xMode", manual.m.b.ToString());
                    }
                    if (manual.n != null)
                    {
                        this.Val("yMode", manual.n.b.ToString());
                    }
                    if (manual.o != null)
                    {
                        this.Val("wMode", manual.o.b.ToString());
                    }
                    if (manual.p != null)
                    {
                        this.Val("hMode", manual.p.b.ToString());
                    }
                    // Double skips null, so any of x, y, w and h may be absent.
                    this.Double("x", manual.q);
                    this.Double("y", manual.r);
                    this.Double("w", manual.s);
                    this.Double("h", manual.t);
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            /// <summary>tx of a title, a label or a display-units label: a string reference or rich text.</summary>
            internal void Text(M.SeriesText text)
            {
                // Nothing is written when the text holds none of its three forms, so no empty tx
                // ever appears.
                if (text == null || (text.d == null && text.e == null && text.f == null))
                {
                    return;
                }
                this.Start("tx");
                // A string reference wins over rich text, and rich text wins over txData. Only one
                // form is written even when several are set.
                if (text.d != null)
                {
                    this.StringReference(text.d);
                }
                else if (text.e != null)
                {
                    this.TextProperties("rich", text.e);
                }
                else
                {
                    // txData holds an f from f.c.d when c is set (empty when d is null), then a v
                    // from f.d when that is set.
                    this.Start("txData");
                    if (text.f.c != null)
                    {
                        this.Text("f", text.f.c.d ?? string.Empty);
                    }
                    if (text.f.d != null)
                    {
                        this.Text("v", text.f.d);
                    }
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            /// <summary>
            /// The caller supplies the element name; a null title writes nothing. Children go tx,
            /// layout, overlay, spPr, txPr, and here overlay is a child element with a val.
            /// </summary>
            internal void Title(string name, M.ChartTitleModel title)
            {
                if (title == null)
                {
                    return;
                }
                this.Start(name);
                this.Text(title.i);
                this.Layout(title.j);
                this.Bool("overlay", title.k);
                this.ShapeProperties(title.l);
                this.TextProperties("txPr", title.m);
                this.w.WriteEndElement();
            }

            internal void Chart(M.ChartModel chart)
            {
                // The chart's children are written in order: title, autoTitleDeleted, pivotFmts,
                // view3D, floor, sideWall, backWall, plotArea, legend, plotVisOnly, dispBlanksAs,
                // showDLblsOverMax.
                this.Start("chart");
                this.Title("title", chart.o);
                this.Bool("autoTitleDeleted", chart.p);
                // pivotFmts appears only when q holds at least one format. An empty list writes
                // nothing.
                if (chart.q != null && chart.q.Count > 0)
                {
                    this.Start("pivotFmts");
                    foreach (M.PivotFormat format in chart.q)
                    {
                        this.Start("pivotFmt");
                        // Each pivotFmt writes idx, spPr, txPr, marker and a single dLbl, each
                        // skipped when null.
                        this.UInt("idx", format.g);
                        this.ShapeProperties(format.h);
                        this.TextProperties("txPr", format.i);
                        this.Marker(format.j);
                        this.Label(format.k);
                        this.w.WriteEndElement();
                    }
                    this.w.WriteEndElement();
                }
                if (chart.r != null)
                {
                    M.View3D view = chart.r;
                    this.Start("view3D");
                    // Every view3D member is optional. rotX, hPercent, rotY, depthPercent and
                    // perspective write their b in invariant form, and rAngAx goes through Bool.
                    if (view.h != null)
                    {
                        this.Val("rotX", view.h.b.ToString(CultureInfo.InvariantCulture));
                    }
                    if (view.i != null)
                    {
                        this.Val("hPercent", view.i.b.ToString(CultureInfo.InvariantCulture));
                    }
                    if (view.j != null)
                    {
                        this.Val("rotY", view.j.b.ToString(CultureInfo.InvariantCulture));
                    }
                    if (view.k != null)
                    {
                        this.Val("depthPercent", view.k.b.ToString(CultureInfo.InvariantCulture));
                    }
                    this.Bool("rAngAx", view.l);
                    if (view.m != null)
                    {
                        this.Val("perspective", view.m.b.ToString(CultureInfo.InvariantCulture));
                    }
                    this.w.WriteEndElement();
                }
                // Wall writes nothing for a null wall, so floor, sideWall and backWall are each
                // written independently.
                this.Wall("floor", chart.s);
                this.Wall("sideWall", chart.t);
                this.Wall("backWall", chart.u);
                if (chart.v != null)
                {
                    this.PlotArea(chart.v);
                }
                if (chart.w != null)
                {
                    this.Legend(chart.w);
                }
                this.Bool("plotVisOnly", chart.x);
                if (chart.y != null)
                {
                    // dispBlanksAs uses the ToString text of y.b.
                    this.Val("dispBlanksAs", chart.y.b.ToString());
                }
                this.Bool("showDLblsOverMax", chart.z);
                this.w.WriteEndElement();
            }

            private void Wall(string name, M.WallModel wall)
            {
                if (wall == null)
                {
                    return;
                }
                // Inside the named wall element, thickness is written and then spPr.
                this.Start(name);
                this.UInt("thickness", wall.e);
                this.ShapeProperties(wall.f);
                this.w.WriteEndElement();
            }

            private void Legend(M.Legend legend)
            {
                // legendPos comes first, then one legendEntry per entry in k, then layout,
                // overlay, spPr and txPr.
                this.Start("legend");
                if (legend.j != null)
                {
                    this.Val("legendPos", legend.j.b.ToString());
                }
                foreach (M.LegendEntry entry in legend.k)
                {
                    this.Start("legendEntry");
                    this.UInt("idx", entry.e);
                    // An entry with f set writes delete, even when false, and no txPr. txPr is
                    // written only when f is null.
                    if (entry.f != null)
                    {
                        this.Bool("delete", entry.f);
                    }
                    else
                    {
                        this.TextProperties("txPr", entry.g);
                    }
                    this.w.WriteEndElement();
                }
                this.Layout(legend.l);
                this.Bool("overlay", legend.m);
                this.ShapeProperties(legend.n);
                this.TextProperties("txPr", legend.o);
                this.w.WriteEndElement();
            }

            private void PlotArea(M.PlotArea plotArea)
            {
                // Plot area children go layout, chart groups in list order, axes in list order,
                // dTable, then spPr.
                this.Start("plotArea");
                this.Layout(plotArea.h);
                foreach (M.ChartGroup group in plotArea.i)
                {
                    this.Group(group);
                }
                foreach (M.Axis2 axis in plotArea.aa)
                {
                    this.Axis(axis);
                }
                if (plotArea.af != null)
                {
                    // dTable writes its two border flags, its outline flag and its keys flag
                    // through Bool, then spPr and txPr.
                    M.DataTableModel table = plotArea.af;
                    this.Start("dTable");
                    this.Bool("showHorzBorder", table.b);
                    this.Bool("showVertBorder", table.c);
                    this.Bool("showOutline", table.d);
                    this.Bool("showKeys", table.e);
                    this.ShapeProperties(table.f);
                    this.TextProperties("txPr", table.g);
                    this.w.WriteEndElement();
                }
                this.ShapeProperties(plotArea.ag);
                this.w.WriteEndElement();
            }

            private void AxisIds(M.ChartGroup group)
            {
                // Writes one axId per entry in group.a, in invariant form. A group joined to two
                // axes therefore gets two axId elements.
                foreach (M.IndexedItem id in group.a)
                {
                    this.Val("axId", id.b.ToString(CultureInfo.InvariantCulture));
                }
            }

            private void Grouping(M.GroupingElement grouping)
            {
                // The grouping val is the ToString text of b. Null writes nothing.
                if (grouping != null)
                {
                    this.Val("grouping", grouping.b.ToString());
                }
            }

            /// <summary>
            /// The name parameter lets one writer serve both gapWidth and gapDepth. b is written in
            /// invariant form.
            /// </summary>
            private void GapWidth(string name, M.GapAmountElement gap)
            {
                if (gap != null)
                {
                    this.Val(name, gap.b.ToString(CultureInfo.InvariantCulture));
                }
            }

            private void Series<T>(List<T> series) where T : M.SeriesBase
            {
                // A null list writes nothing. Each item is passed to the non-generic Series
                // overload that takes M.SeriesBase.
                if (series != null)
                {
                    foreach (T item in series)
                    {
                        this.Series(item);
                    }
                }
            }

            /// <summary>A chart group: its element by its kind, its options, series and axis ids.</summary>
            private void Group(M.ChartGroup group)
            {
                // The group's runtime type picks the element name and its own options. Each case
                // opens the element, writes options, series and labels in order, and then breaks
                // so that the axis ids and closing tag below follow. An unknown type returns from
                // default before anything is opened.
                switch (group)
                {
                    case M.fka bar:
                        this.Start("barChart");
                        if (bar.e != null)
                        {
                            // barDir and grouping read e.c and f.c here. The line and area groups
                            // instead read grouping's b through Grouping.
                            this.Val("barDir", bar.e.c.ToString());
                        }
                        if (bar.f != null)
                        {
                            this.Val("grouping", bar.f.c.ToString());
                        }
                        this.Bool("varyColors", bar.g);
                        this.Series(bar.h);
                        this.Labels(bar.i);
                        this.GapWidth("gapWidth", bar.j);
                        if (bar.a != null)
                        {
                            this.Val("overlap", bar.a.b.ToString(CultureInfo.InvariantCulture));
                        }
                        // Writes one serLines element per entry in bar.b, each holding only shape
                        // properties.
                        foreach (M.ChartLines lines in bar.b)
                        {
                            this.Lines("serLines", lines);
                        }
                        break;
                    case M.fkb bar3D:
                        this.Start("bar3DChart");
                        if (bar3D.e != null)
                        {
                            this.Val("barDir", bar3D.e.c.ToString());
                        }
                        if (bar3D.f != null)
                        {
                            this.Val("grouping", bar3D.f.c.ToString());
                        }
                        this.Bool("varyColors", bar3D.g);
                        this.Series(bar3D.h);
                        this.Labels(bar3D.i);
                        this.GapWidth("gapWidth", bar3D.j);
                        // bar3DChart writes gapWidth and gapDepth through the same writer, then
                        // shape when it is set.
                        this.GapWidth("gapDepth", bar3D.a);
                        if (bar3D.b != null)
                        {
                            this.Val("shape", bar3D.b.b.ToString());
                        }
                        break;
                    case M.fjk line:
                        this.Start("lineChart");
                        this.Grouping(line.f);
                        this.Bool("varyColors", line.g);
                        this.Series(line.h);
                        this.Labels(line.i);
                        this.Lines("dropLines", line.j);
                        this.Lines("hiLowLines", line.a);
                        this.UpDownBars(line.b);
                        // marker and smooth close the line chart's options, after the up-down
                        // bars.
                        this.Bool("marker", line.c);
                        this.Bool("smooth", line.d);
                        break;
                    case M.fjl line3D:
                        this.Start("line3DChart");
                        this.Grouping(line3D.f);
                        this.Bool("varyColors", line3D.g);
                        this.Series(line3D.h);
                        this.Labels(line3D.i);
                        this.Lines("dropLines", line3D.j);
                        this.GapWidth("gapDepth", line3D.a);
                        break;
                    case M.fjm stock:
                        this.Start("stockChart");
                        // stockChart writes no varyColors: only series, labels, drop lines,
                        // high-low lines and up-down bars.
                        this.Series(stock.a);
                        this.Labels(stock.b);
                        this.Lines("dropLines", stock.h);
                        this.Lines("hiLowLines", stock.i);
                        this.UpDownBars(stock.j);
                        break;
                    case M.fkd area:
                        this.Start("areaChart");
                        this.Grouping(area.f);
                        this.Bool("varyColors", area.g);
                        this.Series(area.h);
                        this.Labels(area.i);
                        this.Lines("dropLines", area.j);
                        break;
                    case M.fke area3D:
                        this.Start("area3DChart");
                        this.Grouping(area3D.f);
                        this.Bool("varyColors", area3D.g);
                        this.Series(area3D.h);
                        this.Labels(area3D.i);
                        this.Lines("dropLines", area3D.j);
                        this.GapWidth("gapDepth", area3D.a);
                        break;
                    case M.fjs radar:
                        this.Start("radarChart");
                        if (radar.a != null)
                        {
                            this.Val("radarStyle", radar.a.b.ToString());
                        }
                        this.Bool("varyColors", radar.e);
                        this.Series(radar.f);
                        this.Labels(radar.g);
                        break;
                    case M.fjp scatter:
                        this.Start("scatterChart");
                        if (scatter.a != null)
                        {
                            this.Val("scatterStyle", scatter.a.b.ToString());
                        }
                        this.Bool("varyColors", scatter.e);
                        this.Series(scatter.f);
                        this.Labels(scatter.g);
                        break;
                    case M.fkl ofPie:
                        this.Start("ofPieChart");
                        if (ofPie.a != null)
                        {
                            this.Val("ofPieType", ofPie.a.c.ToString());
                        }
                        // The casts to M.fkf read that type's a, e and f for varyColors, series
                        // and labels. Without the casts, ofPie.a, ofPie.e and ofPie.f name the
                        // ofPie type's own members, which are used below for ofPieType, custSplit
                        // and secondPieSize.
                        this.Bool("varyColors", ((M.fkf)ofPie).a);
                        this.Series(((M.fkf)ofPie).e);
                        this.Labels(((M.fkf)ofPie).f);
                        this.GapWidth("gapWidth", ofPie.b);
                        if (ofPie.c != null)
                        {
                            this.Val("splitType", ofPie.c.b.ToString());
                        }
                        this.Double("splitPos", ofPie.d);
                        if (ofPie.e != null)
                        {
                            // custSplit holds one secondPiePt per entry in e.b. Each goes through
                            // UInt, so null entries are skipped.
                            this.Start("custSplit");
                            foreach (M.UnsignedIntValue point in ofPie.e.b)
                            {
                                this.UInt("secondPiePt", point);
                            }
                            this.w.WriteEndElement();
                        }
                        if (ofPie.f != null)
                        {
                            this.Val("secondPieSize", ofPie.f.b.ToString(CultureInfo.InvariantCulture));
                        }
                        foreach (M.ChartLines lines in ofPie.g)
                        {
                            this.Lines("serLines", lines);
                        }
                        break;
                    case M.fki doughnut:
                        this.Start("doughnutChart");
                        // varyColors is read through the M.fkf cast because doughnut.a is written
                        // as holeSize below. Series and labels read e and f directly.
                        this.Bool("varyColors", ((M.fkf)doughnut).a);
                        this.Series(doughnut.e);
                        this.Labels(doughnut.f);
                        if (doughnut.g != null)
                        {
                            this.Val("firstSliceAng", doughnut.g.b.ToString(CultureInfo.InvariantCulture));
                        }
                        if (doughnut.a != null)
                        {
                            this.Val("holeSize", doughnut.a.b.ToString(CultureInfo.InvariantCulture));
                        }
                        break;
                    case M.fkg pie:
                        this.Start("pieChart");
                        this.Bool("varyColors", pie.a);
                        this.Series(pie.e);
                        this.Labels(pie.f);
                        if (pie.g != null)
                        {
                            this.Val("firstSliceAng", pie.g.b.ToString(CultureInfo.InvariantCulture));
                        }
                        break;
                    case M.fkh pie3D:
                        this.Start("pie3DChart");
                        this.Bool("varyColors", pie3D.a);
                        this.Series(pie3D.e);
                        this.Labels(pie3D.f);
                        break;
                    case M.fkq surface:
                        this.Start("surfaceChart");
                        // Surface groups write wireframe, series and band formats, with no
                        // varyColors or labels.
                        this.Bool("wireframe", surface.a);
                        this.Series(surface.b);
                        this.BandFormats(surface.d);
                        break;
                    case M.fkr surface3D:
                        this.Start("surface3DChart");
                        this.Bool("wireframe", surface3D.a);
                        this.Series(surface3D.b);
                        this.BandFormats(surface3D.d);
                        break;
                    case M.fkm bubble:
                        this.Start("bubbleChart");
                        this.Bool("varyColors", bubble.a);
                        this.Series(bubble.e);
                        this.Labels(bubble.f);
                        this.Bool("bubble3D", bubble.g);
                        // bubbleScale and sizeRepresents are written only when set. bubble3D and
                        // showNegBubbles go through Bool.
                        if (bubble.h != null)
                        {
                            this.Val("bubbleScale", bubble.h.b.ToString(CultureInfo.InvariantCulture));
                        }
                        this.Bool("showNegBubbles", bubble.i);
                        if (bubble.j != null)
                        {
                            this.Val("sizeRepresents", bubble.j.b.ToString());
                        }
                        break;
                    default:
                        // No element has been opened on this path, so returning here skips AxisIds
                        // and the end tag without leaving the writer unbalanced.
                        return;
                }
                // Axis ids come last inside each group element, after every kind's own options.
                this.AxisIds(group);
                this.w.WriteEndElement();
            }

            private void UpDownBars(M.UpDownBars bars)
            {
                if (bars == null)
                {
                    return;
                }
                // upDownBars writes gapWidth, then upBars and downBars. Each bar element holds
                // only spPr and is skipped when null.
                this.Start("upDownBars");
                this.GapWidth("gapWidth", bars.e);
                if (bars.f != null)
                {
                    this.Start("upBars");
                    this.ShapeProperties(bars.f.b);
                    this.w.WriteEndElement();
                }
                if (bars.g != null)
                {
                    this.Start("downBars");
                    this.ShapeProperties(bars.g.b);
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            private void BandFormats(M.BandFormats formats)
            {
                if (formats == null)
                {
                    return;
                }
                this.Start("bandFmts");
                // Writes one bandFmt per entry in c, each holding idx and then spPr.
                foreach (M.BandFormat format in formats.c)
                {
                    this.Start("bandFmt");
                    this.UInt("idx", format.c);
                    this.ShapeProperties(format.d);
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            /// <summary>
            /// ser: idx, order, tx, spPr, the kind's own members, data points, labels, trendlines,
            /// error bars and the data (cat/val or xVal/yVal/bubbleSize), as the series readers read them.
            /// </summary>
            private void Series(M.SeriesBase series)
            {
                // Every series opens with idx and order, then tx and spPr, before the members
                // specific to its kind.
                this.Start("ser");
                this.UInt("idx", series.a);
                this.UInt("order", series.b);
                // tx is written only when the series text holds a string reference or a literal.
                // The reference wins, and the literal is written as a v element.
                if (series.c != null && (series.c.c != null || series.c.d != null))
                {
                    this.Start("tx");
                    if (series.c.c != null)
                    {
                        this.StringReference(series.c.c);
                    }
                    else
                    {
                        this.Text("v", series.c.d);
                    }
                    this.w.WriteEndElement();
                }
                this.ShapeProperties(series.d);
                // labels and analysis start true and are cleared by kind. Radar series get no data
                // points, labels, trendlines or error bars; pie and category series get no
                // trendlines or error bars.
                bool labels = true;
                bool analysis = true;
                // The first matching case wins. The default case writes a marker and keeps both
                // labels and analysis on.
                switch (series)
                {
                    case M.BarSeriesElement bar:
                        this.Bool("invertIfNegative", bar.a);
                        this.PictureOptions(bar.e);
                        break;
                    case M.BubbleSeriesElement bubble:
                        this.Bool("invertIfNegative", bubble.a);
                        break;
                    // Series of type PictureSeriesElement write only their pictureOptions from a
                    // at this point.
                    case M.PictureSeriesElement area:
                        this.PictureOptions(area.a);
                        break;
                    case M.PieSeriesElement pie:
                        this.UInt("explosion", pie.a);
                        // Pie series write explosion and no marker.
                        analysis = false;
                        break;
                    case M.RadarSeriesElement _:
                        labels = false;
                        analysis = false;
                        break;
                    case M.CategorySeriesElement _:
                        // The category series takes its marker from the base series' e.
                        this.Marker(series.e);
                        analysis = false;
                        break;
                    default:
                        this.Marker(series.e);
                        break;
                }
                if (labels)
                {
                    // dPt elements come before dLbls, each taken from series.f in list order.
                    foreach (M.DataPoint point in series.f)
                    {
                        this.DataPoint(point);
                    }
                    this.Labels(series.g);
                }
                if (analysis)
                {
                    foreach (M.TrendlineElement trendline in series.r)
                    {
                        this.Trendline(trendline);
                    }
                    foreach (M.ErrorBarsElement errorBars in series.s)
                    {
                        this.ErrorBars(errorBars);
                    }
                }
                // A series of type M.CategoryData writes cat and val, and one of type
                // M.ScatterData writes xVal and yVal. A series of neither type writes no data
                // here. The values come from each type's b.
                if (series is M.CategoryData categories)
                {
                    this.DataSource("cat", categories.a);
                    this.NumberSource("val", ((M.CategoryData)series).b);
                }
                else if (series is M.ScatterData points)
                {
                    this.DataSource("xVal", points.a);
                    this.NumberSource("yVal", ((M.ScatterData)series).b);
                }
                // These members follow the data: the bar series' shape, the line and scatter
                // series' smooth, and the bubble series' bubbleSize and bubble3D.
                switch (series)
                {
                    case M.BarSeriesElement bar:
                        if (bar.f != null)
                        {
                            this.Val("shape", bar.f.b.ToString());
                        }
                        break;
                    case M.LineSeriesElement line:
                        this.Bool("smooth", line.b);
                        break;
                    case M.ScatterSeriesElement scatter:
                        this.Bool("smooth", scatter.b);
                        break;
                    case M.BubbleSeriesElement bubble:
                        this.NumberSource("bubbleSize", bubble.c);
                        this.Bool("bubble3D", bubble.d);
                        break;
                }
                this.w.WriteEndElement();
            }

            private void PictureOptions(M.PictureOptions options)
            {
                if (options == null)
                {
                    return;
                }
                // pictureFormat uses the ToString text of i.b. pictureStackUnit goes through
                // Number, so 1.5 gives "1.5".
                this.Start("pictureOptions");
                if (options.i != null)
                {
                    this.Val("pictureFormat", options.i.b.ToString());
                }
                if (options.j != null)
                {
                    this.Val("pictureStackUnit", Number(options.j.b));
                }
                this.w.WriteEndElement();
            }

            private void Marker(M.MarkerElement marker)
            {
                if (marker == null)
                {
                    return;
                }
                // Writes symbol, size and spPr in order, each optional. size writes b in invariant
                // form.
                this.Start("marker");
                if (marker.e != null)
                {
                    this.Val("symbol", marker.e.b.ToString());
                }
                if (marker.f != null)
                {
                    this.Val("size", marker.f.b.ToString(CultureInfo.InvariantCulture));
                }
                this.ShapeProperties(marker.g);
                this.w.WriteEndElement();
            }

            private void DataPoint(M.DataPoint point)
            {
                // dPt children go idx, invertIfNegative, marker, bubble3D, explosion, spPr, each
                // skipped when null.
                this.Start("dPt");
                this.UInt("idx", point.i);
                this.Bool("invertIfNegative", point.j);
                this.Marker(point.k);
                this.Bool("bubble3D", point.l);
                this.UInt("explosion", point.m);
                this.ShapeProperties(point.n);
                this.w.WriteEndElement();
            }

            /// <summary>dLbls: the labels of single points, then deleted or the shared options.</summary>
            private void Labels(M.DataLabels labels)
            {
                if (labels == null)
                {
                    return;
                }
                this.Start("dLbls");
                // Single-point labels come first, in list order, before the shared options.
                foreach (M.ChartDataLabel label in labels.a)
                {
                    this.Label(label);
                }
                // A delete flag that is present and true suppresses all shared options. A false
                // flag is not written, and the options follow instead.
                if (labels.n != null && labels.n.c)
                {
                    this.Bool("delete", labels.n);
                }
                else
                {
                    this.LabelOptions(labels.o, labels.p, labels.q, labels.r, labels.s, labels.t, labels.u, labels.v, labels.w, labels.x, labels.y);
                    this.Bool("showLeaderLines", labels.b);
                    this.Lines("leaderLines", labels.c);
                }
                this.w.WriteEndElement();
            }

            /// <summary>
            /// Null writes nothing. idx comes first; then either delete alone when n is true, or
            /// layout, tx and the shared options.
            /// </summary>
            private void Label(M.ChartDataLabel label)
            {
                if (label == null)
                {
                    return;
                }
                this.Start("dLbl");
                this.UInt("idx", label.a);
                if (label.n != null && label.n.c)
                {
                    this.Bool("delete", label.n);
                }
                else
                {
                    this.Layout(label.b);
                    this.Text(label.c);
                    this.LabelOptions(label.o, label.p, label.q, label.r, label.s, label.t, label.u, label.v, label.w, label.x, label.y);
                }
                this.w.WriteEndElement();
            }

            private void LabelOptions(M.ChartNumberFormat format, M.AxisStyle shape, M.TextPropertiesModel text, M.DataLabelPositionValue position,
                BooleanValue legendKey, BooleanValue value, BooleanValue category, BooleanValue seriesName,
                BooleanValue percent, BooleanValue bubbleSize, string separator)
            {
                // Shared by dLbls and dLbl: numFmt, spPr, txPr, dLblPos, the six show flags, then
                // separator, each skipped when null. An empty separator still writes an empty
                // element.
                this.NumberFormat(format);
                this.ShapeProperties(shape);
                this.TextProperties("txPr", text);
                if (position != null)
                {
                    this.Val("dLblPos", position.b.ToString());
                }
                this.Bool("showLegendKey", legendKey);
                this.Bool("showVal", value);
                this.Bool("showCatName", category);
                this.Bool("showSerName", seriesName);
                this.Bool("showPercent", percent);
                this.Bool("showBubbleSize", bubbleSize);
                if (separator != null)
                {
                    this.Text("separator", separator);
                }
            }

            private void Trendline(M.TrendlineElement trendline)
            {
                // trendline children go name, spPr, trendlineType, order, period, forward,
                // backward, intercept, dispRSqr, dispEq, trendlineLbl, each skipped when unset.
                this.Start("trendline");
                if (trendline.m != null)
                {
                    this.Text("name", trendline.m);
                }
                this.ShapeProperties(trendline.n);
                if (trendline.o != null)
                {
                    this.Val("trendlineType", trendline.o.c.ToString());
                }
                if (trendline.p != null)
                {
                    this.Val("order", trendline.p.b.ToString(CultureInfo.InvariantCulture));
                }
                if (trendline.q != null)
                {
                    // period reads q.c, while order reads p.b. Both are written in invariant form.
                    this.Val("period", trendline.q.c.ToString(CultureInfo.InvariantCulture));
                }
                this.Double("forward", trendline.r);
                this.Double("backward", trendline.s);
                this.Double("intercept", trendline.t);
                this.Bool("dispRSqr", trendline.u);
                this.Bool("dispEq", trendline.v);
                if (trendline.w != null)
                {
                    M.TrendlineLabelElement label = trendline.w;
                    // trendlineLbl writes layout, tx, numFmt, spPr and txPr, each skipped when
                    // null.
                    this.Start("trendlineLbl");
                    this.Layout(label.g);
                    this.Text(label.h);
                    this.NumberFormat(label.i);
                    this.ShapeProperties(label.j);
                    this.TextProperties("txPr", label.k);
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            private void ErrorBars(M.ErrorBarsElement bars)
            {
                // errBars children go errDir, errBarType, errValType, noEndCap, plus, minus, val,
                // spPr. The three type values use the ToString text of their b.
                this.Start("errBars");
                if (bars.j != null)
                {
                    this.Val("errDir", bars.j.b.ToString());
                }
                if (bars.k != null)
                {
                    this.Val("errBarType", bars.k.b.ToString());
                }
                if (bars.l != null)
                {
                    this.Val("errValType", bars.l.b.ToString());
                }
                this.Bool("noEndCap", bars.m);
                // plus and minus are number sources. Each is skipped when it holds neither a
                // reference nor a literal.
                this.NumberSource("plus", bars.n);
                this.NumberSource("minus", bars.o);
                this.Double("val", bars.p);
                this.ShapeProperties(bars.q);
                this.w.WriteEndElement();
            }

            /// <summary>cat or xVal: a multi-level or plain string reference, a number reference or a literal.</summary>
            private void DataSource(string name, M.SeriesDataSource source)
            {
                if (source == null)
                {
                    return;
                }
                this.Start(name);
                // Only one form is written, chosen in this order: multi-level string reference f,
                // number reference g, number literal h, string reference i, string literal j. When
                // none is set, the named element is written with no child.
                if (source.f != null)
                {
                    this.Start("multiLvlStrRef");
                    this.Text("f", source.f.d ?? string.Empty);
                    if (source.f.e != null)
                    {
                        // The point count sits on multiLvlStrCache. Each lvl is written with count
                        // false, so levels carry only their points.
                        this.Start("multiLvlStrCache");
                        this.UInt("ptCount", source.f.e.d);
                        foreach (M.StringCache level in source.f.e.e)
                        {
                            this.StringCache("lvl", level, false);
                        }
                        this.w.WriteEndElement();
                    }
                    this.w.WriteEndElement();
                }
                else if (source.g != null)
                {
                    this.NumberReference(source.g);
                }
                else if (source.h != null)
                {
                    this.NumberCache("numLit", source.h);
                }
                else if (source.i != null)
                {
                    this.StringReference(source.i);
                }
                else if (source.j != null)
                {
                    this.StringCache("strLit", source.j, true);
                }
                this.w.WriteEndElement();
            }

            private void NumberSource(string name, M.NumberSource source)
            {
                // Nothing is written when neither a reference nor a literal is held. The reference
                // is preferred when both are set.
                if (source == null || (source.c == null && source.d == null))
                {
                    return;
                }
                this.Start(name);
                if (source.c != null)
                {
                    this.NumberReference(source.c);
                }
                else
                {
                    this.NumberCache("numLit", source.d);
                }
                this.w.WriteEndElement();
            }

            private void NumberReference(M.NumberReference reference)
            {
                this.Start("numRef");
                // f is always written, and is empty when the formula text is null. The cache
                // follows only when present.
                this.Text("f", reference.e ?? string.Empty);
                if (reference.g != null)
                {
                    this.NumberCache("numCache", reference.g);
                }
                this.w.WriteEndElement();
            }

            private void NumberCache(string name, M.NumberCache cache)
            {
                // numCache and numLit share this layout: formatCode, ptCount, then one pt per
                // cached value.
                this.Start(name);
                if (cache.e != null)
                {
                    this.Text("formatCode", cache.e);
                }
                this.UInt("ptCount", cache.f);
                foreach (M.CachedValue point in cache.g)
                {
                    this.Start("pt");
                    // Each pt carries idx in invariant form and an optional formatCode attribute,
                    // both before its v child. A null value writes an empty v.
                    this.w.WriteAttributeString("idx", point.e.ToString(CultureInfo.InvariantCulture));
                    if (point.f != null)
                    {
                        this.w.WriteAttributeString("formatCode", point.f);
                    }
                    this.Text("v", point.d ?? string.Empty);
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            internal void StringReference(M.StringReference reference)
            {
                // strRef writes f, empty when null, then a strCache with its point count when a
                // cache is held.
                this.Start("strRef");
                this.Text("f", reference.d ?? string.Empty);
                if (reference.e != null)
                {
                    this.StringCache("strCache", reference.e, true);
                }
                this.w.WriteEndElement();
            }

            private void StringCache(string name, M.StringCache cache, bool count)
            {
                this.Start(name);
                // count is true for strCache and strLit, which carry ptCount. It is false for the
                // lvl elements of a multi-level cache.
                if (count)
                {
                    this.UInt("ptCount", cache.d);
                }
                foreach (M.StringPoint point in cache.e)
                {
                    this.Start("pt");
                    // Each pt gets idx in invariant form and a v with its text, empty when null.
                    this.w.WriteAttributeString("idx", point.d.ToString(CultureInfo.InvariantCulture));
                    this.Text("v", point.c ?? string.Empty);
                    this.w.WriteEndElement();
                }
                this.w.WriteEndElement();
            }

            /// <summary>catAx, valAx, dateAx or serAx: the members all axes share, then the kind's own.</summary>
            private void Axis(M.Axis2 axis)
            {
                string name;
                // The runtime type picks the element name. Any other Axis2 returns before anything
                // is opened, so no element is written for it.
                switch (axis)
                {
                    case M.CategoryAxis _:
                        name = "catAx";
                        break;
                    case M.ValueAxis _:
                        name = "valAx";
                        break;
                    case M.DateAxis _:
                        name = "dateAx";
                        break;
                    case M.SeriesAxis _:
                        name = "serAx";
                        break;
                    default:
                        return;
                }
                this.Start(name);
                if (axis.v != null)
                {
                    this.Val("axId", axis.v.b.ToString(CultureInfo.InvariantCulture));
                }
                // scaling is always written, and is empty when x is null. Inside it come logBase,
                // orientation, max and min, in that order, each optional.
                this.Start("scaling");
                if (axis.x != null)
                {
                    if (axis.x.f != null)
                    {
                        this.Val("logBase", Number(axis.x.f.b));
                    }
                    if (axis.x.g != null)
                    {
                        this.Val("orientation", axis.x.g.b.ToString());
                    }
                    this.Double("max", axis.x.h);
                    this.Double("min", axis.x.i);
                }
                this.w.WriteEndElement();
                // The shared members follow in order: delete, axPos, gridlines, title, numFmt,
                // tick marks, tickLblPos, spPr, txPr, crossAx, then crossesAt or crosses.
                this.Bool("delete", axis.y);
                if (axis.z != null)
                {
                    this.Val("axPos", axis.z.b.ToString());
                }
                this.Lines("majorGridlines", axis.aa);
                this.Lines("minorGridlines", axis.ab);
                this.Title("title", axis.ac);
                this.NumberFormat(axis.ad);
                if (axis.ae != null)
                {
                    this.Val("majorTickMark", axis.ae.b.ToString());
                }
                if (axis.af != null)
                {
                    this.Val("minorTickMark", axis.af.b.ToString());
                }
                if (axis.ag != null)
                {
                    this.Val("tickLblPos", axis.ag.b.ToString());
                }
                this.ShapeProperties(axis.ah);
                this.TextProperties("txPr", axis.ai);
                if (axis.w != null)
                {
                    this.Val("crossAx", axis.w.b.ToString(CultureInfo.InvariantCulture));
                }
                // crossesAt wins over crosses, so at most one of the two is written.
                if (axis.ak != null)
                {
                    this.Double("crossesAt", axis.ak);
                }
                else if (axis.aj != null)
                {
                    this.Val("crosses", axis.aj.b.ToString());
                }
                // The kind's own members follow the shared ones. Category axes write auto,
                // lblAlgn, lblOffset and skips; value axes write crossBetween, units and display
                // units; date axes write auto, lblOffset and time units; series axes write skips.
                switch (axis)
                {
                    case M.CategoryAxis category:
                        this.Bool("auto", category.a);
                        if (category.b != null)
                        {
                            this.Val("lblAlgn", category.b.b.ToString());
                        }
                        if (category.c != null)
                        {
                            this.Val("lblOffset", category.c.b.ToString(CultureInfo.InvariantCulture));
                        }
                        this.Skip("tickLblSkip", category.d);
                        this.Skip("tickMarkSkip", category.e);
                        this.Bool("noMultiLvlLbl", category.f);
                        break;
                    case M.ValueAxis value:
                        if (value.a != null)
                        {
                            this.Val("crossBetween", value.a.b.ToString());
                        }
                        this.Unit("majorUnit", value.b);
                        this.Unit("minorUnit", value.c);
                        if (value.d != null)
                        {
                            M.DisplayUnits units = value.d;
                            this.Start("dispUnits");
                            // custUnit wins over builtInUnit. When present, the display units
                            // label writes layout, tx, spPr and txPr.
                            if (units.e != null)
                            {
                                this.Double("custUnit", units.e);
                            }
                            else if (units.f != null)
                            {
                                this.Val("builtInUnit", units.f.c.ToString());
                            }
                            if (units.g != null)
                            {
                                this.Start("dispUnitsLbl");
                                this.Layout(units.g.e);
                                this.Text(units.g.f);
                                this.ShapeProperties(units.g.g);
                                this.TextProperties("txPr", units.g.h);
                                this.w.WriteEndElement();
                            }
                            this.w.WriteEndElement();
                        }
                        break;
                    case M.DateAxis date:
                        this.Bool("auto", date.a);
                        if (date.b != null)
                        {
                            this.Val("lblOffset", date.b.b.ToString(CultureInfo.InvariantCulture));
                        }
                        // Time units and unit values alternate in this order: baseTimeUnit,
                        // majorUnit, majorTimeUnit, minorUnit, minorTimeUnit.
                        this.TimeUnit("baseTimeUnit", date.c);
                        this.Unit("majorUnit", date.d);
                        this.TimeUnit("majorTimeUnit", date.e);
                        this.Unit("minorUnit", date.f);
                        this.TimeUnit("minorTimeUnit", date.g);
                        break;
                    case M.SeriesAxis series:
                        this.Skip("tickLblSkip", series.a);
                        this.Skip("tickMarkSkip", series.b);
                        break;
                }
                this.w.WriteEndElement();
            }

            private void Skip(string name, M.SkipElement skip)
            {
                // Null writes nothing. Otherwise b is written in invariant form.
                if (skip != null)
                {
                    this.Val(name, skip.b.ToString(CultureInfo.InvariantCulture));
                }
            }

            private void Unit(string name, M.AxisUnitElement unit)
            {
                if (unit != null)
                {
                    // Unit values go through Number, so 0.5 gives "0.5". Null writes nothing.
                    this.Val(name, Number(unit.b));
                }
            }

            private void TimeUnit(string name, M.TimeUnitElement unit)
            {
                if (unit != null)
                {
                    // The time unit's val is the ToString text of b. Null writes nothing.
                    this.Val(name, unit.b.ToString());
                }
            }
        }
    }
}
