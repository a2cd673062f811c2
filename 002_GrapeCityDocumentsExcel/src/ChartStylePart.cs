using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Chart;
using GrapeCity.Documents.Excel.AutoIo.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// chart1.xml 的包装器。
    /// </summary>
    internal class ChartStylePart : ExportPart
    {
        private readonly ChartDocument chart;
        private readonly AnimationModel styleModel;
        private readonly dxh colorRelationships;


        public ChartStylePart(fst p, WorkbookExportContext context)
            : base(null)
        {
            // The chart document comes from p.e by an `as` cast, so a value of another type leaves
            // chart null.
            this.chart = p.e as ChartDocument;
            this.styleModel = p.d;

            // colorsN.xml
            this.colorRelationships = ChartStylePart.CreateColorStyleRelationships(this.chart.ao, context);
        }

        /// <summary>
        /// The part reports itself as self-contained.
        /// </summary>
        public override bool IsSelfContained => true;


        /// <summary>
        /// The content is produced only here, by serializing a settings object that wraps the chart
        /// model. The colour relationships built at construction are included.
        /// </summary>
        public override void WriteContent(Stream stream)
        {
            var settings = new AutoIoSettings { Chart = this.CreateChartModel(this.chart) };
            settings.Save(stream);
        }

        /// <summary>
        /// A null chart document gives a null chart model, so the settings carry no chart.
        /// </summary>
        private AutoIo.Chart.ChartModel CreateChartModel(ChartDocument p)
        {
            if (p == null)
            {
                return null;
            }
            return new AutoIo.Chart.ChartModel
            {
                d = this.CreateChartSpace(p),
                e = this.styleModel,
                f = this.colorRelationships
            };
        }

        /// <summary>
        /// Returns null, and registers nothing, when p is null or when both ColorSpecs and
        /// ColorGroups are empty. The &amp;&amp; binds tighter than the ||, so one non-empty
        /// collection is enough to register a part. Otherwise the sequence is incremented before
        /// use, so if ItemSequence starts at 0 the first chart with colours gets "colors1". The
        /// name and p are queued on the context for a separate part to write.
        /// </summary>
        public static dxh CreateColorStyleRelationships(DataLabelBlock p, WorkbookExportContext context)
        {
            if (p == null || p.ColorSpecs.Count < 1 && p.ColorGroups.Count < 1)
            {
                return null;
            }
            context.ItemSequence++;
            string name = $"colors{context.ItemSequence}";
            context.Relationships.Add((name, p));
            return new dxh
            {
                d = "Relationships",
                e = "http://schemas.openxmlformats.org/package/2006/relationships",
                f = new dxg[]
                {
                    new dxg
                    {
                        // The id is always "rId1" because this relationship set holds exactly one
                        // entry. The target is relative to the chart part, for example
                        // "colors3.xml".
                        f = "Relationship",
                        g = "rId1",
                        h = "http://schemas.microsoft.com/office/2011/relationships/chartColorStyle",
                        i = name + ".xml"
                    }
                }
            };
        }

        /// <summary>
        /// Every child builder returns null for null input, so absent parts of the source model are
        /// simply left out of the tree.
        /// </summary>
        private ehy CreateChartSpace(ChartDocument p)
        {
            if (p == null)
            {
                return null;
            }
            return new ehy
            {
                n = BoolAttribute.ToElement(p.v),
                o = this.CreateRoundedCorners(p.w),
                p = BoolAttribute.ToElement(p.x),
                q = this.CreateStyle(p.y),
                r = this.CreateColorMapOverride(p.ac),
                s = this.CreateProtection(p.ae),
                t = this.CreateChart(p.af),
                u = DrawingXmlPart.CreateShapeProperties(p.ag, null, false),
                v = DrawingXmlPart.CreateTextProperties(p.ah, null),
                w = this.CreateExternalData(p.ai),
                x = this.CreatePrintSettings(p.aj),
                y = this.CreateUserShapes(new UserShapesReference { RelationshipId = p.ak?.d }),
                z = this.CreateExtensionList(p.al)
            };
        }

        private ehz CreateRoundedCorners(LanguageValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new ehz { b = p.b };
        }

        private eia CreateStyle(ChartStyle p)
        {
            if (p == null)
            {
                return null;
            }
            return new eia { b = ElementModel.b(p.aj) };
        }

        private eib CreateColorMapOverride(fnf p)
        {
            if (p == null)
            {
                return null;
            }
            return new eib
            {
                m = p.o.ToString(),
                n = p.p.ToString(),
                o = p.q.ToString(),
                p = p.r.ToString(),
                q = p.s.ToString(),
                r = p.t.ToString(),
                s = p.u.ToString(),
                t = p.v.ToString(),
                u = p.w.ToString(),
                v = p.x.ToString(),
                w = p.y.ToString(),
                x = p.z.ToString()
            };
        }

        private eic CreateProtection(ChartProtection p)
        {
            if (p == null)
            {
                return null;
            }
            return new eic
            {
                f = BoolAttribute.ToElement(p.f),
                g = BoolAttribute.ToElement(p.g),
                h = BoolAttribute.ToElement(p.h),
                i = BoolAttribute.ToElement(p.i),
                j = BoolAttribute.ToElement(p.j)
            };
        }

        private eid CreateChart(Drawing.OOModels.ChartModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new eid
            {
                m = this.CreateTitle(p.o),
                n = BoolAttribute.ToElement(p.p),
                o = this.CreateView3D(p.r),
                p = this.CreateSurface(p.s),
                q = this.CreateSurface(p.t),
                r = this.CreateSurface(p.u),
                s = this.CreatePlotArea(p.v),
                t = this.CreateLegend(p.w),
                u = BoolAttribute.ToElement(p.x),
                v = this.CreateDisplayBlanksAs(p.y),
                w = BoolAttribute.ToElement(p.z),
                x = this.CreateExtensionList(p.ab)
            };
        }

        private eie CreateTitle(fhb p)
        {
            if (p == null)
            {
                return null;
            }
            return new eie
            {
                g = this.CreateText(p.i),
                h = this.CreateLayout(p.j),
                i = BoolAttribute.ToElement(p.k),
                j = DrawingXmlPart.CreateShapeProperties(p.l, null, false),
                k = DrawingXmlPart.CreateTextProperties(p.m, null),
                l = this.CreateExtensionList(p.n)
            };
        }

        private eih CreateText(fgo p)
        {
            if (p == null)
            {
                return null;
            }
            return new eih
            {
                c = this.CreateStringReference(p.d),
                d = DrawingXmlPart.CreateTextProperties(p.e, null)
            };
        }

        private eii CreateStringReference(fgn p)
        {
            if (p == null)
            {
                return null;
            }
            return new eii
            {
                d = new dvw(p.d),
                e = this.CreateStringCache(p.e),
                f = this.CreateExtensionList(p.f)
            };
        }

        private eij CreateStringPoint(NamedItem p)
        {
            if (p == null)
            {
                return null;
            }
            return new eij
            {
                c = ElementModel.b(p.d),
                d = new dvw(p.c)
            };
        }

        private eil CreateStringCache(fgm p)
        {
            if (p == null)
            {
                return null;
            }
            return new eil
            {
                d = this.CreateIndexValue(p.d),
                e = (eik)new eik().b<NamedItem>(p.e, this.CreateStringPoint),
                f = this.CreateExtensionList(p.f)
            };
        }

        private eim CreateAxisId(IndexedItem p)
        {
            if (p == null)
            {
                return null;
            }
            return new eim { b = ElementModel.b(p.b) };
        }

        private eim CreateIndexValue(DataPointIndex p)
        {
            if (p == null)
            {
                return null;
            }
            return new eim { b = ElementModel.b(p.b) };
        }

        /// <summary>
        /// Only one of the two payloads is produced. If p.g is a FlagExtensionContent, the text branch is never
        /// tried, even when the FlagExtensionContent yields no flag.
        /// </summary>
        private ein CreateExtension(ExtensionEntry p)
        {
            if (p == null)
            {
                return null;
            }
            eiq flagElement = null;
            eio textElement = null;
            FlagExtensionContent flagModel = p.g as FlagExtensionContent;
            ehz valueElement;
            if (flagModel != null)
            {
                // The flag is emitted only when its holder is present and its d is set. The
                // boolean c is then written as the literal "1" or "0".
                if (flagModel.Flag != null && flagModel.Flag.d)
                {
                    flagElement = new eiq { b = new dww { b = flagModel.Flag.c ? "1" : "0" } };
                }
            }
            else
            {
                TextExtensionContent textModel = p.g as TextExtensionContent;
                if (textModel != null && textModel.Text != null)
                {
                    textElement = new eio { b = new eip { b = textModel.Text } };
                }
            }
            valueElement = null;
            // The same rule applies to the value element. No element is produced unless p.f is
            // present and p.f.d is set.
            if (p.f != null && p.f.d)
            {
                valueElement = new ehz { b = p.f.c ? "1" : "0" };
            }
            return new ein
            {
                e = p.h,
                f = flagElement,
                h = textElement,
                g = valueElement
            };
        }

        /// <summary>
        /// A null model, a null list or an empty list all give null. This keeps an empty
        /// extension-list element out of the output.
        /// </summary>
        private eir CreateExtensionList(ExtensionModel p)
        {
            if (p == null || p.c == null || p.c.Count == 0)
            {
                return null;
            }
            return new eir
            {
                b = new eis { acx = BoolAttribute.n<ein, ExtensionEntry>(p.c, this.CreateExtension) }
            };
        }

        private eiy CreateLayout(fha p)
        {
            if (p == null)
            {
                return null;
            }
            return new eiy
            {
                c = this.CreateManualLayout(p.c),
                d = this.CreateExtensionList(p.d)
            };
        }

        private eiz CreateManualLayout(fgz p)
        {
            if (p == null)
            {
                return null;
            }
            return new eiz
            {
                k = this.CreateLayoutTarget(p.l),
                l = this.CreateLayoutMode(p.m),
                m = this.CreateLayoutMode(p.n),
                n = this.CreateLayoutMode(p.o),
                o = this.CreateLayoutMode(p.p),
                p = this.CreateDoubleValue(p.q),
                q = this.CreateDoubleValue(p.r),
                r = this.CreateDoubleValue(p.s),
                s = this.CreateDoubleValue(p.t),
                t = this.CreateExtensionList(p.u)
            };
        }

        private eja CreateLayoutTarget(fgw p)
        {
            if (p == null)
            {
                return null;
            }
            // For enum-backed values, ToString writes the member name. That name must match the
            // string the target schema expects.
            return new eja { b = p.b.ToString() };
        }

        private ejb CreateLayoutMode(fgy p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejb { b = p.b.ToString() };
        }

        private ejc CreateDoubleValue(ffz p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejc { b = new BoxSizeInfo { c = p.b } };
        }

        private ejl CreateView3D(fhh p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejl
            {
                h = this.CreateRotationX(p.h),
                i = this.CreateHeightPercent(p.i),
                j = this.CreateRotationY(p.j),
                k = this.CreateDepthPercent(p.k),
                l = BoolAttribute.ToElement(p.l),
                m = this.CreatePerspective(p.m),
                n = this.CreateExtensionList(p.n)
            };
        }

        private ejm CreateRotationX(fhc p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejm { b = ElementModel.b(p.b) };
        }

        private ejn CreateHeightPercent(fhd p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejn { b = ElementModel.b(p.b) };
        }

        private ejo CreateRotationY(fhe p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejo { b = ElementModel.b(p.b) };
        }

        private ejp CreateDepthPercent(fhf p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejp { b = ElementModel.b(p.b) };
        }

        private ejq CreatePerspective(fhg p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejq { b = ElementModel.b(p.b) };
        }

        private ejr CreateSurface(WallModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejr
            {
                d = this.CreateThickness(p.e),
                e = DrawingXmlPart.CreateShapeProperties(p.f, null, false),
                f = this.CreateExtensionList(p.h)
            };
        }

        private ejs CreateThickness(DataPointIndex p)
        {
            if (p == null)
            {
                return null;
            }
            return new ejs { b = ElementModel.b(p.b) };
        }

        private ekp CreateValueAxis(ValueAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new ekp
            {
                e = this.CreateCrossBetween(p.a),
                f = this.CreateAxisUnit(p.b),
                g = this.CreateAxisUnit(p.c),
                h = this.CreateDisplayUnits(p.d),
                i = this.CreateExtensionList(p.al),
                j = new eim { b = p.v == null ? null : ElementModel.b(p.v.b) },
                k = this.CreateScaling(p.x),
                l = BoolAttribute.ToElement(p.y),
                m = this.CreateAxisPosition(p.z),
                n = this.CreateChartLines(p.aa),
                o = this.CreateChartLines(p.ab),
                p = this.CreateTitle(p.ac),
                q = this.CreateNumberFormat(p.ad),
                r = this.CreateTickMark(p.ae),
                s = this.CreateTickMark(p.af),
                t = this.CreateTickLabelPosition(p.ag),
                u = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                v = DrawingXmlPart.CreateTextProperties(p.ai, null),
                w = this.CreateAxisId(p.w),
                x = this.CreateCrosses(p.aj),
                y = this.CreateDoubleValue(p.ak)
            };
        }

        private eks CreateCategoryAxis(CategoryAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new eks
            {
                e = BoolAttribute.ToElement(p.a),
                f = this.CreateLabelAlignment(p.b),
                g = this.CreateLabelOffset(p.c),
                h = this.CreateSkip(p.d),
                i = this.CreateSkip(p.e),
                j = BoolAttribute.ToElement(p.f),
                k = this.CreateExtensionList(p.al),
                l = this.CreateAxisId(p.v),
                m = this.CreateScaling(p.x),
                n = BoolAttribute.ToElement(p.y),
                o = this.CreateAxisPosition(p.z),
                p = this.CreateChartLines(p.aa),
                q = this.CreateChartLines(p.ab),
                r = this.CreateTitle(p.ac),
                s = this.CreateNumberFormat(p.ad),
                t = this.CreateTickMark(p.ae),
                u = this.CreateTickMark(p.af),
                v = this.CreateTickLabelPosition(p.ag),
                w = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                x = DrawingXmlPart.CreateTextProperties(p.ai, null),
                y = this.CreateAxisId(p.w),
                z = this.CreateCrosses(p.aj),
                aa = this.CreateDoubleValue(p.ak)
            };
        }

        private ekv CreateDateAxis(DateAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new ekv
            {
                e = BoolAttribute.ToElement(p.a),
                f = this.CreateLabelOffset(p.b),
                g = this.CreateTimeUnit(p.c),
                h = this.CreateAxisUnit(p.d),
                i = this.CreateTimeUnit(p.e),
                j = this.CreateAxisUnit(p.f),
                k = this.CreateTimeUnit(p.g),
                l = this.CreateExtensionList(p.al),
                m = this.CreateAxisId(p.v),
                n = this.CreateScaling(p.x),
                o = BoolAttribute.ToElement(p.y),
                p = this.CreateAxisPosition(p.z),
                q = this.CreateChartLines(p.aa),
                r = this.CreateChartLines(p.ab),
                s = this.CreateTitle(p.ac),
                t = this.CreateNumberFormat(p.ad),
                u = this.CreateTickMark(p.ae),
                v = this.CreateTickMark(p.af),
                w = this.CreateTickLabelPosition(p.ag),
                x = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                y = DrawingXmlPart.CreateTextProperties(p.ai, null),
                z = this.CreateAxisId(p.w),
                aa = this.CreateCrosses(p.aj),
                ab = this.CreateDoubleValue(p.ak)
            };
        }

        private eky CreateSeriesAxis(SeriesAxis p)
        {
            if (p == null)
            {
                return null;
            }
            return new eky
            {
                e = this.CreateSkip(p.a),
                f = this.CreateSkip(p.b),
                g = this.CreateExtensionList(p.al),
                h = this.CreateAxisId(p.v),
                i = this.CreateScaling(p.x),
                j = BoolAttribute.ToElement(p.y),
                k = this.CreateAxisPosition(p.z),
                l = this.CreateChartLines(p.aa),
                m = this.CreateChartLines(p.ab),
                n = this.CreateTitle(p.ac),
                o = this.CreateNumberFormat(p.ad),
                p = this.CreateTickMark(p.ae),
                q = this.CreateTickMark(p.af),
                r = this.CreateTickLabelPosition(p.ag),
                s = DrawingXmlPart.CreateShapeProperties(p.ah, null, false),
                t = DrawingXmlPart.CreateTextProperties(p.ai, null),
                u = this.CreateAxisId(p.w),
                v = this.CreateCrosses(p.aj),
                w = this.CreateDoubleValue(p.ak)
            };
        }

        private elj CreatePlotArea(PlotArea p)
        {
            if (p == null)
            {
                return null;
            }
            return new elj
            {
                ba = "plotArea",
                bb = this.CreatePlotAreaItems(p)
            };
        }

        /// <summary>
        /// The item order is fixed: layout first, then one item per chart group, then one per axis,
        /// then shape properties, and the extension list last. Moving a block changes the order of
        /// the children in the written plotArea.
        /// </summary>
        private IReadOnlyList<erf> CreatePlotAreaItems(PlotArea p)
        {
            var items = new List<erf>();
            // The layout item is added even when p.h is null. In that case it carries a null
            // layout rather than being left out.
            items.Add(new erf { x = this.CreateLayout(p.h) });
            if (p.i != null && p.i.Count > 0)
            {
                foreach (ChartGroup group in p.i)
                {
                    // The item is added before its type is tested. A group that matches none of
                    // the branches still leaves an empty entry in the list.
                    var item = new erf();
                    items.Add(item);
                    if (group is fkd areaChart)
                        item.y = this.CreateAreaChart(areaChart);
                    else if (group is fke area3DChart)
                        item.z = this.CreateArea3DChart(area3DChart);
                    else if (group is fka barChart)
                        item.ai = this.CreateBarChart(barChart);
                    else if (group is fkb bar3DChart)
                        item.aj = this.CreateBar3DChart(bar3DChart);
                    else if (group is fjk lineChart)
                        item.aa = this.CreateLineChart(lineChart);
                    else if (group is fjl line3DChart)
                        item.ab = this.CreateLine3DChart(line3DChart);
                    else if (group is fjm stockChart)
                        item.ac = this.CreateStockChart(stockChart);
                    else if (group is fjs radarChart)
                        item.ad = this.CreateRadarChart(radarChart);
                    else if (group is fjp scatterChart)
                        item.ae = this.CreateScatterChart(scatterChart);
                    else if (group is fkg pieChart)
                        item.af = this.CreatePieChart(pieChart);
                    else if (group is fkl ofPieChart)
                        item.ak = this.CreateOfPieChart(ofPieChart);
                    else if (group is fki doughnutChart)
                        item.ah = this.CreateDoughnutChart(doughnutChart);
                    else if (group is fkh pie3DChart)
                        item.ag = this.CreatePie3DChart(pie3DChart);
                    else if (group is fkq surfaceChart)
                        item.al = this.CreateSurfaceChart(surfaceChart);
                    else if (group is fkr surface3DChart)
                        item.am = this.CreateSurface3DChart(surface3DChart);
                    else if (group is fkm bubbleChart)
                        item.an = this.CreateBubbleChart(bubbleChart);
                }
            }
            if (p.aa != null && p.aa.Count > 0)
            {
                foreach (Axis2 axis in p.aa)
                {
                    // As with chart groups, the item is added first. An axis of an unmatched type
                    // still yields an empty entry. The type tests run top to bottom and the first
                    // match wins.
                    var item = new erf();
                    items.Add(item);
                    if (axis is CategoryAxis categoryAxis)
                        item.ao = this.CreateCategoryAxis(categoryAxis);
                    else if (axis is DateAxis dateAxis)
                        item.aq = this.CreateDateAxis(dateAxis);
                    else if (axis is SeriesAxis seriesAxis)
                        item.ar = this.CreateSeriesAxis(seriesAxis);
                    else if (axis is ValueAxis valueAxis)
                        item.ap = this.CreateValueAxis(valueAxis);
                }
            }
            items.Add(new erf { @as = DrawingXmlPart.CreateShapeProperties(p.ag, null, false) });
            items.Add(new erf { at = this.CreateExtensionList(p.ah) });
            return items;
        }

        private ell CreateDataPoint(Drawing.OOModels.DataPoint p)
        {
            if (p == null)
            {
                return null;
            }
            return new ell
            {
                h = this.CreateIndexValue(p.i),
                i = BoolAttribute.ToElement(p.j),
                j = this.CreateMarker(p.k),
                k = BoolAttribute.ToElement(p.l),
                l = this.CreateIndexValue(p.m),
                m = DrawingXmlPart.CreateShapeProperties(p.n, null, false),
                n = this.CreateExtensionList(p.p)
            };
        }

        private elm CreateTrendline(TrendlineModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new elm
            {
                m = new dvw { b = p.m },
                n = DrawingXmlPart.CreateShapeProperties(p.n, null, false),
                o = this.CreateTrendlineType(p.o),
                p = this.CreateTrendlineOrder(p.p),
                q = this.CreateTrendlinePeriod(p.q),
                r = this.CreateDoubleValue(p.r),
                s = this.CreateDoubleValue(p.s),
                t = this.CreateDoubleValue(p.t),
                u = BoolAttribute.ToElement(p.u),
                v = BoolAttribute.ToElement(p.v),
                w = this.CreateTrendlineLabel(p.w),
                x = this.CreateExtensionList(p.x)
            };
        }

        private eln CreateErrorBars(ErrorBarsModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new eln
            {
                j = this.CreateErrorBarDirection(p.j),
                k = this.CreateErrorBarType(p.k),
                l = this.CreateErrorValueType(p.l),
                m = BoolAttribute.ToElement(p.m),
                n = this.CreateNumberDataSource(p.n),
                o = this.CreateNumberDataSource(p.o),
                p = this.CreateDoubleValue(p.p),
                q = DrawingXmlPart.CreateShapeProperties(p.q, null, false),
                r = this.CreateExtensionList(p.r)
            };
        }

        private elr CreateAreaSeries(fjc p)
        {
            if (p == null)
            {
                return null;
            }
            return new elr
            {
                c = BoolAttribute.n<ell, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                d = this.CreateDataLabels(p.g),
                e = BoolAttribute.n<elm, TrendlineModel>(p.r, this.CreateTrendline),
                f = (elo)new elo().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                g = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                h = this.CreateNumberDataSource(p.b),
                i = this.CreateExtensionList(p.t),
                j = this.CreateIndexValue(((DataLabelsBase)p).a),
                k = this.CreateIndexValue(((DataLabelsBase)p).b),
                l = this.CreateReferenceData(p.c),
                m = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        private elt CreateAreaChart(fkd p)
        {
            if (p == null)
            {
                return null;
            }
            return new elt
            {
                c = BoolAttribute.n<eim, IndexedItem>(p.a, this.CreateAxisId),
                d = this.CreateExtensionList(p.b),
                e = this.CreateGrouping(p.f),
                f = BoolAttribute.ToElement(p.g),
                g = BoolAttribute.n<elr, fjc>(p.h, this.CreateAreaSeries),
                h = this.CreateDataLabels(p.i),
                i = this.CreateChartLines(p.j)
            };
        }

        private elu CreateGrouping(fjh p)
        {
            if (p == null)
            {
                return null;
            }
            return new elu { b = p.b.ToString() };
        }

        private elx CreateReferenceData(fgu p)
        {
            if (p == null)
            {
                return null;
            }
            return new elx
            {
                c = this.CreateStringReference(p.c),
                d = new dvw(p.d)
            };
        }

        private ely CreateMarker(fih p)
        {
            if (p == null)
            {
                return null;
            }
            return new ely
            {
                e = this.CreateMarkerStyle(p.e),
                f = this.CreateMarkerSize(p.f),
                g = DrawingXmlPart.CreateShapeProperties(p.g, null, false),
                h = this.CreateExtensionList(p.h)
            };
        }

        private elz CreateMarkerStyle(fif p)
        {
            if (p == null)
            {
                return null;
            }
            return new elz { b = p.b.ToString() };
        }

        private ema CreateMarkerSize(fig p)
        {
            if (p == null)
            {
                return null;
            }
            return new ema
            {
                b = new BoxSizeInfo { c = Convert.ToDouble(p.b, CultureInfo.InvariantCulture) }
            };
        }

        private eme CreateDataLabel(fic p)
        {
            if (p == null)
            {
                return null;
            }
            return new eme
            {
                e = this.CreateIndexValue(p.a),
                f = this.CreateChartExtensionList(p.d),
                g = p.n != null ? BoolAttribute.ToElement(p.n) : null,
                h = this.CreateLayout(p.b),
                i = this.CreateText(p.c),
                j = this.CreateNumberFormat(p.o),
                k = DrawingXmlPart.CreateShapeProperties(p.p, null, false),
                l = DrawingXmlPart.CreateTextProperties(p.q, null),
                m = this.CreateDataLabelPosition(p.r),
                n = BoolAttribute.ToElement(p.s),
                o = BoolAttribute.ToElement(p.t),
                p = BoolAttribute.ToElement(p.u),
                q = BoolAttribute.ToElement(p.v),
                r = BoolAttribute.ToElement(p.w),
                s = BoolAttribute.ToElement(p.x),
                t = new dvw(p.y)
            };
        }

        private eir CreateChartExtensionList(ChartExtensionListModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new eir
            {
                b = new eis { acx = BoolAttribute.n<ein, ChartExtensionModel>(p.c, this.CreateChartExtension) }
            };
        }

        private ein CreateChartExtension(ChartExtensionModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ein
            {
                e = p.h,
                g = this.CreateChartExtensionFlag(p.g)
            };
        }

        private ehz CreateChartExtensionFlag(BooleanValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new ehz { b = p.c ? "1" : "0" };
        }

        private emh CreateDataLabels(DataLabels p)
        {
            if (p == null)
            {
                return null;
            }
            return new emh
            {
                e = BoolAttribute.n<eme, fic>(p.a, this.CreateDataLabel),
                f = this.CreateDataLabelExtensionList(p.d),
                g = p.n != null ? BoolAttribute.ToElement(p.n) : null,
                h = BoolAttribute.ToElement(p.b),
                i = this.CreateChartLines(p.c),
                j = this.CreateNumberFormat(p.o),
                k = DrawingXmlPart.CreateShapeProperties(p.p, null, false),
                l = DrawingXmlPart.CreateTextProperties(p.q, null),
                m = this.CreateDataLabelPosition(p.r),
                n = BoolAttribute.ToElement(p.s),
                o = BoolAttribute.ToElement(p.t),
                p = BoolAttribute.ToElement(p.u),
                q = BoolAttribute.ToElement(p.v),
                r = BoolAttribute.ToElement(p.w),
                s = BoolAttribute.ToElement(p.x),
                t = new dvw(p.y)
            };
        }

        private eir CreateDataLabelExtensionList(DataLabelExtensionListModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new eir
            {
                b = new eis { acx = BoolAttribute.n<ein, DataLabelExtensionModel>(p.c, this.CreateDataLabelExtension) }
            };
        }

        private ein CreateDataLabelExtension(DataLabelExtensionModel p)
        {
            if (p == null)
            {
                return null;
            }
            return new ein
            {
                e = p.l,
                g = this.CreateDataLabelExtensionFlag(p.h)
            };
        }

        private ehz CreateDataLabelExtensionFlag(BooleanValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new ehz { b = p.c ? "1" : "0" };
        }

        private emj CreateNumberFormat(fhw p)
        {
            if (p == null)
            {
                return null;
            }
            return new emj
            {
                c = p.d,
                d = BoolAttribute.ToText(p.e, null)
            };
        }

        private emk CreateDataLabelPosition(DataLabelPositionValue p)
        {
            if (p == null)
            {
                return null;
            }
            return new emk { b = p.b.ToString() };
        }

        private emm CreateChartLines(fji p)
        {
            if (p == null)
            {
                return null;
            }
            return new emm { b = DrawingXmlPart.CreateShapeProperties(p.c, null, false) };
        }

        private emn CreateTrendlineType(fik p)
        {
            if (p == null)
            {
                return null;
            }
            return new emn { b = p.c.ToString() };
        }

        private emo CreateTrendlineOrder(fil p)
        {
            if (p == null)
            {
                return null;
            }
            return new emo { b = ElementModel.b(p.b) };
        }

        private emp CreateTrendlinePeriod(fim p)
        {
            if (p == null)
            {
                return null;
            }
            return new emp { b = ElementModel.b(p.c) };
        }

        private emq CreateTrendlineLabel(fin p)
        {
            if (p == null)
            {
                return null;
            }
            return new emq
            {
                g = this.CreateLayout(p.g),
                h = this.CreateText(p.h),
                i = this.CreateNumberFormat(p.i),
                j = DrawingXmlPart.CreateShapeProperties(p.j, null, false),
                k = DrawingXmlPart.CreateTextProperties(p.k, null),
                l = this.CreateExtensionList(p.l)
            };
        }

        private emr CreateErrorBarDirection(fiq p)
        {
            if (p == null)
            {
                return null;
            }
            return new emr { b = p.b.ToString() };
        }

        private ems CreateErrorBarType(fis p)
        {
            if (p == null)
            {
                return null;
            }
            return new ems { b = p.b.ToString() };
        }

        private emt CreateErrorValueType(fiu p)
        {
            if (p == null)
            {
                return null;
            }
            return new emt { b = p.b.ToString() };
        }

        private emw CreateNumberDataSource(fgk p)
        {
            if (p == null)
            {
                return null;
            }
            return new emw
            {
                c = this.CreateNumberReference(p.c),
                d = this.CreateNumberData(p.d)
            };
        }

        private emx CreateNumberReference(fgj p)
        {
            if (p == null)
            {
                return null;
            }
            return new emx
            {
                d = new dvw(p.e),
                e = this.CreateNumberData(p.g),
                f = this.CreateExtensionList(p.h)
            };
        }

        private emy CreateNumberPoint(LabeledItem p)
        {
            if (p == null)
            {
                return null;
            }
            return new emy
            {
                d = ElementModel.b(p.e),
                e = new dvw(p.f),
                f = new dvw(p.d)
            };
        }

        private emz CreateNumberData(fgi p)
        {
            if (p == null)
            {
                return null;
            }
            return new emz
            {
                e = new dvw(p.e),
                f = this.CreateIndexValue(p.f),
                g = BoolAttribute.n<emy, LabeledItem>(p.g, this.CreateNumberPoint),
                h = this.CreateExtensionList(p.h)
            };
        }

        private enc CreateAxisDataSource(fgt p)
        {
            if (p == null)
            {
                return null;
            }
            return new enc
            {
                f = this.CreateMultiLevelStringReference(p.f),
                g = this.CreateNumberReference(p.g),
                h = this.CreateNumberData(p.h),
                i = this.CreateStringReference(p.i),
                j = this.CreateStringCache(p.j)
            };
        }

        private end CreateMultiLevelStringReference(fgs p)
        {
            if (p == null)
            {
                return null;
            }
            return new end
            {
                d = new dvw(p.d),
                e = this.CreateMultiLevelStringCache(p.e),
                f = this.CreateExtensionList(p.f)
            };
        }

        private enf CreateMultiLevelStringCache(fgr p)
        {
            if (p == null)
            {
                return null;
            }
            // e starts as null and is filled in only when levels exist.
            enf cache = new enf
            {
                d = this.CreateIndexValue(p.d),
                e = null,
                f = this.CreateExtensionList(p.f)
            };
            // A null level list leaves cache.e null. An empty list gives an empty levels
            // collection. Each level contributes only its points.
            if (p.e != null)
            {
                var levels = new List<ene>();
                foreach (fgm level in p.e)
                {
                    // Each level's points are converted with the same builder used for
                    // single-level string caches.
                    ene levelElement = new ene { b = BoolAttribute.n<eij, NamedItem>(level.e, this.CreateStringPoint) };
                    levels.Add(levelElement);
                }
                cache.e = levels;
            }
            return cache;
        }

        private enh CreateArea3DChart(fke p)
        {
            if (p == null)
            {
                return null;
            }
            // The gap amount here comes from p.a, and the axis ids come from the ChartGroup member
            // of the same name.
            return new enh
            {
                c = this.CreateGapAmount(p.a),
                d = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                e = this.CreateExtensionList(p.b),
                f = this.CreateGrouping(p.f),
                g = BoolAttribute.ToElement(p.g),
                h = BoolAttribute.n<elr, fjc>(p.h, this.CreateAreaSeries),
                i = this.CreateDataLabels(p.i),
                j = this.CreateChartLines(p.j)
            };
        }

        private eni CreateGapAmount(fhk p)
        {
            if (p == null)
            {
                return null;
            }
            return new eni { b = ElementModel.b(p.b) };
        }

        private enl CreateLineSeries(fiy p)
        {
            if (p == null)
            {
                return null;
            }
            return new enl
            {
                c = this.CreateMarker(p.e),
                d = BoolAttribute.n<ell, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<elm, TrendlineModel>(p.r, this.CreateTrendline),
                g = (elo)new elo().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                h = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                i = this.CreateNumberDataSource(((BarSeriesModel)p).b),
                j = BoolAttribute.ToElement(p.b),
                k = this.CreateExtensionList(p.t),
                l = this.CreateIndexValue(((DataLabelsBase)p).a),
                m = this.CreateIndexValue(((DataLabelsBase)p).b),
                n = this.CreateReferenceData(p.c),
                o = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        private enn CreateLineChart(fjk p)
        {
            if (p == null)
            {
                return null;
            }
            return new enn
            {
                c = this.CreateChartLines(p.a),
                d = this.CreateUpDownBars(p.b),
                e = BoolAttribute.ToElement(p.c),
                f = BoolAttribute.ToElement(p.d),
                g = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                h = this.CreateExtensionList(((ChartGroup)p).b),
                i = this.CreateGrouping(p.f),
                j = BoolAttribute.ToElement(p.g),
                k = BoolAttribute.n<enl, fiy>(p.h, this.CreateLineSeries),
                l = this.CreateDataLabels(p.i),
                m = this.CreateChartLines(p.j)
            };
        }

        private eno CreateUpDownBars(fix p)
        {
            if (p == null)
            {
                return null;
            }
            return new eno
            {
                e = this.CreateGapAmount(p.e),
                f = this.CreateUpDownBar(p.f),
                g = this.CreateUpDownBar(p.g),
                h = this.CreateExtensionList(p.h)
            };
        }

        private enp CreateUpDownBar(fiw p)
        {
            if (p == null)
            {
                return null;
            }
            return new enp { b = DrawingXmlPart.CreateShapeProperties(p.b, null, false) };
        }

        private enr CreateLine3DChart(fjl p)
        {
            if (p == null)
            {
                return null;
            }
            return new enr
            {
                c = this.CreateGapAmount(p.a),
                d = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                e = this.CreateExtensionList(p.b),
                f = this.CreateGrouping(p.f),
                g = BoolAttribute.ToElement(p.g),
                h = BoolAttribute.n<enl, fiy>(p.h, this.CreateLineSeries),
                i = this.CreateDataLabels(p.i),
                j = this.CreateChartLines(p.j)
            };
        }

        private ens CreateStockChart(fjm p)
        {
            if (p == null)
            {
                return null;
            }
            return new ens
            {
                h = BoolAttribute.n<enl, fiy>(p.a, this.CreateLineSeries),
                i = this.CreateDataLabels(p.b),
                j = this.CreateChartLines(p.h),
                k = this.CreateChartLines(p.i),
                l = this.CreateUpDownBars(p.j),
                m = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                n = this.CreateExtensionList(((ChartGroup)p).b)
            };
        }

        private enu CreateRadarSeries(fja p)
        {
            if (p == null)
            {
                return null;
            }
            return new enu
            {
                c = this.CreateMarker(p.e),
                d = BoolAttribute.n<ell, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                g = this.CreateNumberDataSource(p.b),
                h = this.CreateExtensionList(p.t),
                i = this.CreateIndexValue(((DataLabelsBase)p).a),
                j = this.CreateIndexValue(((DataLabelsBase)p).b),
                k = this.CreateReferenceData(p.c),
                l = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        private env CreateRadarChart(fjs p)
        {
            if (p == null)
            {
                return null;
            }
            return new env
            {
                g = this.CreateRadarStyle(p.a),
                h = BoolAttribute.ToElement(p.e),
                i = BoolAttribute.n<enu, fja>(p.f, this.CreateRadarSeries),
                j = this.CreateDataLabels(p.g),
                k = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                l = this.CreateExtensionList(p.b)
            };
        }

        private enw CreateRadarStyle(fjr p)
        {
            if (p == null)
            {
                return null;
            }
            return new enw { b = p.b.ToString() };
        }

        private eny CreateScatterSeries(fiz p)
        {
            if (p == null)
            {
                return null;
            }
            return new eny
            {
                c = this.CreateMarker(p.e),
                d = BoolAttribute.n<ell, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<elm, TrendlineModel>(p.r, this.CreateTrendline),
                g = (elo)new elo().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                h = this.CreateAxisDataSource(((ScatterSeriesModel)p).a),
                i = this.CreateNumberDataSource(((ScatterSeriesModel)p).b),
                j = BoolAttribute.ToElement(p.b),
                k = this.CreateExtensionList(p.t),
                l = this.CreateIndexValue(((DataLabelsBase)p).a),
                m = this.CreateIndexValue(((DataLabelsBase)p).b),
                n = this.CreateReferenceData(p.c),
                o = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        private enz CreateScatterChart(fjp p)
        {
            // Scatter and bubble series read their category and value sources through
            // ScatterSeriesModel, not BarSeriesModel.
            if (p == null)
            {
                return null;
            }
            return new enz
            {
                g = this.CreateScatterStyle(p.a),
                h = BoolAttribute.ToElement(p.e),
                i = BoolAttribute.n<eny, fiz>(p.f, this.CreateScatterSeries),
                j = this.CreateDataLabels(p.g),
                k = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                l = this.CreateExtensionList(p.b)
            };
        }

        private eoa CreateScatterStyle(fjo p)
        {
            if (p == null)
            {
                return null;
            }
            return new eoa { b = p.b.ToString() };
        }

        private eod CreatePieSeries(fjd p)
        {
            if (p == null)
            {
                return null;
            }
            return new eod
            {
                c = this.CreateIndexValue(p.a),
                d = BoolAttribute.n<ell, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                g = this.CreateNumberDataSource(p.b),
                h = this.CreateExtensionList(p.t),
                i = this.CreateIndexValue(((DataLabelsBase)p).a),
                j = this.CreateIndexValue(((DataLabelsBase)p).b),
                k = this.CreateReferenceData(p.c),
                l = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        private eof CreatePieChart(fkg p)
        {
            if (p == null)
            {
                return null;
            }
            return new eof
            {
                c = this.CreateFirstSliceAngle(p.g),
                d = this.CreateExtensionList(p.b),
                e = BoolAttribute.ToElement(p.a),
                f = BoolAttribute.n<eod, fjd>(p.e, this.CreatePieSeries),
                g = this.CreateDataLabels(p.f)
            };
        }

        private eog CreateFirstSliceAngle(fhq p)
        {
            if (p == null)
            {
                return null;
            }
            return new eog { b = ElementModel.b(p.b) };
        }

        private eoi CreatePie3DChart(fkh p)
        {
            if (p == null)
            {
                return null;
            }
            return new eoi
            {
                c = this.CreateExtensionList(p.b),
                d = BoolAttribute.ToElement(p.a),
                e = BoolAttribute.n<eod, fjd>(p.e, this.CreatePieSeries),
                f = this.CreateDataLabels(p.f)
            };
        }

        private eok CreateDoughnutChart(fki p)
        {
            if (p == null)
            {
                return null;
            }
            return new eok
            {
                c = this.CreateFirstSliceAngle(p.g),
                d = this.CreateHoleSize(p.a),
                e = this.CreateExtensionList(p.b),
                f = BoolAttribute.ToElement(((fkf)p).a),
                g = BoolAttribute.n<eod, fjd>(p.e, this.CreatePieSeries),
                h = this.CreateDataLabels(p.f)
            };
        }

        private eol CreateHoleSize(fhr p)
        {
            if (p == null)
            {
                return null;
            }
            return new eol { b = ElementModel.b(p.b) };
        }

        private eoo CreateBarSeries(fjb p)
        {
            if (p == null)
            {
                return null;
            }
            return new eoo
            {
                c = BoolAttribute.ToElement(p.a),
                d = BoolAttribute.n<ell, Drawing.OOModels.DataPoint>(((DataLabelsBase)p).f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<elm, TrendlineModel>(p.r, this.CreateTrendline),
                h = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                i = this.CreateNumberDataSource(p.b),
                j = this.CreateShape(p.f),
                k = this.CreateExtensionList(p.t),
                l = this.CreateIndexValue(((DataLabelsBase)p).a),
                m = this.CreateIndexValue(((DataLabelsBase)p).b),
                n = this.CreateReferenceData(p.c),
                o = DrawingXmlPart.CreateShapeProperties(p.d, null, false),
                g = (elo)new elo().b<ErrorBarsModel>(p.s, this.CreateErrorBars)
            };
        }

        private eoq CreateBarChart(fka p)
        {
            if (p == null)
            {
                return null;
            }
            return new eoq
            {
                c = this.CreateGapAmount(p.j),
                d = this.CreateOverlap(p.a),
                e = BoolAttribute.n<emm, fji>(p.b, this.CreateChartLines),
                f = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                g = this.CreateExtensionList(((ChartGroup)p).b),
                h = this.CreateBarDirection(p.e),
                i = this.CreateBarGrouping(p.f),
                j = BoolAttribute.ToElement(p.g),
                k = BoolAttribute.n<eoo, fjb>(p.h, this.CreateBarSeries),
                l = this.CreateDataLabels(p.i)
            };
        }

        private eor CreateBarDirection(fjw p)
        {
            if (p == null)
            {
                return null;
            }
            return new eor { b = p.c.ToString() };
        }

        private eos CreateBarGrouping(fju p)
        {
            if (p == null)
            {
                return null;
            }
            return new eos { b = p.c.ToString() };
        }

        private eot CreateShape(fhm p)
        {
            if (p == null)
            {
                return null;
            }
            return new eot { b = p.b.ToString() };
        }

        private eou CreateOverlap(fhl p)
        {
            if (p == null)
            {
                return null;
            }
            return new eou { b = ElementModel.b(p.b) };
        }

        private eow CreateBar3DChart(fkb p)
        {
            if (p == null)
            {
                return null;
            }
            return new eow
            {
                c = this.CreateGapAmount(p.j),
                d = this.CreateGapAmount(p.a),
                e = this.CreateShape(p.b),
                f = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                g = this.CreateExtensionList(((ChartGroup)p).b),
                h = this.CreateBarDirection(p.e),
                i = this.CreateBarGrouping(p.f),
                j = BoolAttribute.ToElement(p.g),
                k = BoolAttribute.n<eoo, fjb>(p.h, this.CreateBarSeries),
                l = this.CreateDataLabels(p.i)
            };
        }

        private eoy CreateOfPieChart(fkl p)
        {
            if (p == null)
            {
                return null;
            }
            return new eoy
            {
                c = this.CreateOfPieType(p.a),
                d = this.CreateGapAmount(p.b),
                e = this.CreateSplitType(p.c),
                f = this.CreateDoubleValue(p.d),
                g = this.CreateCustomSplit(p.e),
                h = this.CreateSecondPieSize(p.f),
                i = BoolAttribute.n<emm, fji>(p.g, this.CreateChartLines),
                j = this.CreateExtensionList(((ChartGroup)p).b),
                k = BoolAttribute.ToElement(((fkf)p).a),
                l = BoolAttribute.n<eod, fjd>(((fkf)p).e, this.CreatePieSeries),
                m = this.CreateDataLabels(((fkf)p).f)
            };
        }

        private eoz CreateOfPieType(fkk p)
        {
            if (p == null)
            {
                return null;
            }
            return new eoz { b = p.c.ToString() };
        }

        private epa CreateSplitType(fht p)
        {
            if (p == null)
            {
                return null;
            }
            return new epa { b = p.b.ToString() };
        }

        private epb CreateCustomSplit(fhu p)
        {
            if (p == null)
            {
                return null;
            }
            // Each custom-split index reuses the index-value builder, so null entries are handled
            // by that builder.
            return new epb { b = BoolAttribute.n<eim, DataPointIndex>(p.b, this.CreateIndexValue) };
        }

        private epc CreateSecondPieSize(fhv p)
        {
            if (p == null)
            {
                return null;
            }
            return new epc { b = ElementModel.b(p.b) };
        }

        private epe CreateSurfaceSeries(fjf p)
        {
            if (p == null)
            {
                return null;
            }
            return new epe
            {
                c = this.CreateAxisDataSource(((BarSeriesModel)p).a),
                d = this.CreateNumberDataSource(p.b),
                e = this.CreateExtensionList(p.t),
                f = this.CreateIndexValue(((DataLabelsBase)p).a),
                g = this.CreateIndexValue(((DataLabelsBase)p).b),
                h = this.CreateReferenceData(p.c),
                i = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        private epg CreateSurfaceChart(fkq p)
        {
            if (p == null)
            {
                return null;
            }
            return new epg
            {
                c = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                d = this.CreateExtensionList(((ChartGroup)p).b),
                e = BoolAttribute.ToElement(p.a),
                f = BoolAttribute.n<epe, fjf>(p.b, this.CreateSurfaceSeries),
                g = this.CreateBandFormats(p.d)
            };
        }

        private eph CreateBandFormat(fkn p)
        {
            if (p == null)
            {
                return null;
            }
            return new eph
            {
                c = this.CreateIndexValue(p.c),
                d = DrawingXmlPart.CreateShapeProperties(p.d, null, false)
            };
        }

        private epi CreateBandFormats(fko p)
        {
            if (p == null)
            {
                return null;
            }
            // Band formats are converted one by one, and each keeps its index and shape
            // properties.
            return new epi { b = BoolAttribute.n<eph, fkn>(p.c, this.CreateBandFormat) };
        }

        private epj CreateSurface3DChart(fkr p)
        {
            if (p == null)
            {
                return null;
            }
            return new epj
            {
                c = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                d = this.CreateExtensionList(((ChartGroup)p).b),
                e = BoolAttribute.ToElement(p.a),
                f = BoolAttribute.n<epe, fjf>(p.b, this.CreateSurfaceSeries),
                g = this.CreateBandFormats(p.d)
            };
        }

        private epl CreateBubbleSeries(fje p)
        {
            if (p == null)
            {
                return null;
            }
            return new epl
            {
                c = BoolAttribute.ToElement(p.a),
                d = BoolAttribute.n<ell, Drawing.OOModels.DataPoint>(p.f, this.CreateDataPoint),
                e = this.CreateDataLabels(p.g),
                f = BoolAttribute.n<elm, TrendlineModel>(p.r, this.CreateTrendline),
                g = (elo)new elo().b<ErrorBarsModel>(p.s, this.CreateErrorBars),
                h = this.CreateAxisDataSource(((ScatterSeriesModel)p).a),
                i = this.CreateNumberDataSource(p.b),
                j = this.CreateNumberDataSource(p.c),
                k = BoolAttribute.ToElement(p.d),
                l = this.CreateExtensionList(p.t),
                m = this.CreateIndexValue(((DataLabelsBase)p).a),
                n = this.CreateIndexValue(((DataLabelsBase)p).b),
                o = this.CreateReferenceData(((DataLabelsBase)p).c),
                p = DrawingXmlPart.CreateShapeProperties(((DataLabelsBase)p).d, null, false)
            };
        }

        private epm CreateBubbleChart(fkm p)
        {
            if (p == null)
            {
                return null;
            }
            return new epm
            {
                j = BoolAttribute.ToElement(p.a),
                k = BoolAttribute.n<epl, fje>(p.e, this.CreateBubbleSeries),
                l = this.CreateDataLabels(p.f),
                m = BoolAttribute.ToElement(p.g),
                n = this.CreateBubbleScale(p.h),
                o = BoolAttribute.ToElement(p.i),
                p = this.CreateSizeRepresents(p.j),
                q = BoolAttribute.n<eim, IndexedItem>(((ChartGroup)p).a, this.CreateAxisId),
                r = this.CreateExtensionList(p.b)
            };
        }

        private epn CreateBubbleScale(fhn p)
        {
            if (p == null)
            {
                return null;
            }
            return new epn { b = ElementModel.b(p.b) };
        }

        private epo CreateSizeRepresents(fhp p)
        {
            if (p == null)
            {
                return null;
            }
            return new epo { b = p.b.ToString() };
        }

        private epq CreateScaling(flr p)
        {
            if (p == null)
            {
                return null;
            }
            return new epq
            {
                f = this.CreateLogBase(p.f),
                g = this.CreateOrientation(p.g),
                h = this.CreateDoubleValue(p.h),
                i = this.CreateDoubleValue(p.i),
                j = this.CreateExtensionList(p.j)
            };
        }

        private epr CreateLogBase(flq p)
        {
            if (p == null)
            {
                return null;
            }
            return new epr { b = new BoxSizeInfo { c = p.b } };
        }

        private eps CreateOrientation(flp p)
        {
            if (p == null)
            {
                return null;
            }
            return new eps { b = p.b.ToString() };
        }

        private ept CreateAxisPosition(fkt p)
        {
            if (p == null)
            {
                return null;
            }
            return new ept { b = p.b.ToString() };
        }

        private epu CreateTickMark(fkz p)
        {
            if (p == null)
            {
                return null;
            }
            return new epu { b = p.b.ToString() };
        }

        private epv CreateTickLabelPosition(flb p)
        {
            if (p == null)
            {
                return null;
            }
            return new epv { b = p.b.ToString() };
        }

        private epw CreateCrosses(fkv p)
        {
            if (p == null)
            {
                return null;
            }
            return new epw { b = p.b.ToString() };
        }

        private epx CreateCrossBetween(fkx p)
        {
            if (p == null)
            {
                return null;
            }
            return new epx { b = p.b.ToString() };
        }

        private epy CreateAxisUnit(flf p)
        {
            if (p == null)
            {
                return null;
            }
            return new epy { b = new BoxSizeInfo { c = p.b } };
        }

        private eqc CreateDisplayUnits(fln p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqc
            {
                d = this.CreateDisplayUnitsLabel(p.g),
                e = this.CreateExtensionList(p.h),
                f = this.CreateDoubleValue(p.e),
                g = this.CreateBuiltInUnit(p.f)
            };
        }

        private eqd CreateBuiltInUnit(flh p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqd { b = p.c.ToString() };
        }

        private eqe CreateDisplayUnitsLabel(flm p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqe
            {
                e = this.CreateLayout(p.e),
                f = this.CreateText(p.f),
                g = DrawingXmlPart.CreateShapeProperties(p.g, null, false),
                h = DrawingXmlPart.CreateTextProperties(p.h, null)
            };
        }

        private eqf CreateLabelAlignment(fhy p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqf { b = p.b.ToString() };
        }

        private eqg CreateLabelOffset(fls p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqg { b = ElementModel.b(p.b) };
        }

        private eqh CreateSkip(flc p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqh { b = ElementModel.b(p.b) };
        }

        private eqi CreateTimeUnit(fle p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqi { b = p.b.ToString() };
        }

        private eqm CreateLegendEntry(LegendEntry p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqm
            {
                d = this.CreateIndexValue(p.e),
                e = this.CreateExtensionList(p.h),
                f = BoolAttribute.ToElement(p.f),
                g = DrawingXmlPart.CreateTextProperties(p.g, null)
            };
        }

        private eqn CreateLegend(Legend p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqn
            {
                h = this.CreateLegendPosition(p.j),
                i = BoolAttribute.n<eqm, LegendEntry>(p.k, this.CreateLegendEntry),
                j = this.CreateLayout(p.l),
                k = BoolAttribute.ToElement(p.m),
                l = DrawingXmlPart.CreateShapeProperties(p.n, null, false),
                m = DrawingXmlPart.CreateTextProperties(p.o, null),
                n = this.CreateExtensionList(p.p)
            };
        }

        private eqo CreateLegendPosition(LegendPosition2 p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqo { b = p.b.ToString() };
        }

        private eqp CreateDisplayBlanksAs(DisplayBlanksAs2 p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqp { b = p.b.ToString() };
        }

        private eqq CreateExternalData(ExternalData p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqq
            {
                c = p.d,
                d = BoolAttribute.ToElement(p.c)
            };
        }

        private eqr CreatePrintSettings(ChartPrintSettings p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqr
            {
                d = this.CreateHeaderFooter(p.e),
                e = this.CreatePageMargins(p.f),
                f = this.CreatePageSetup(p.g)
            };
        }

        private eqs CreateHeaderFooter(HeaderFooter p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqs
            {
                j = BoolAttribute.ToText(p.p, "1"),
                k = BoolAttribute.ToText(p.q, "0"),
                l = BoolAttribute.ToText(p.r, "0"),
                m = new dvw(p.j),
                n = new dvw(p.k),
                o = new dvw(p.l),
                p = new dvw(p.m),
                q = new dvw(p.n),
                r = new dvw(p.o)
            };
        }

        private eqt CreatePageMargins(PageMargins p)
        {
            if (p == null)
            {
                return null;
            }
            return new eqt
            {
                g = new BoxSizeInfo { c = p.h },
                h = new BoxSizeInfo { c = p.i },
                i = new BoxSizeInfo { c = p.j },
                j = new BoxSizeInfo { c = p.k },
                k = new BoxSizeInfo { c = p.l },
                l = new BoxSizeInfo { c = p.m }
            };
        }

        private equ CreatePageSetup(ChartPageSetup p)
        {
            if (p == null)
            {
                return null;
            }
            return new equ
            {
                l = ElementModel.b(p.j),
                o = ElementModel.b(p.k),
                p = p.l != 0 ? p.l.ToString() : null,
                q = BoolAttribute.ToText(p.m, "0"),
                r = BoolAttribute.ToText(p.n, "0"),
                s = BoolAttribute.ToText(p.o, "0"),
                t = ElementModel.b(p.p),
                u = ElementModel.b(p.q),
                v = ElementModel.b(p.r)
            };
        }

        private eqv CreateUserShapes(UserShapesReference p)
        {
            // When called from CreateChartSpace, this branch is never taken.
            if (p == null)
            {
                return null;
            }
            // The relationship id is copied across as is, and may be null.
            return new eqv { b = p.RelationshipId };
        }
    }
}
