/*
 * Builds a chart-ex document tree from an in-memory chart model and passes it, with the output
 * stream, to the root document's azn method. The constructor computes the drawing info once.
 * WriteTo then nests GenChartData, GenChart and the chart-level Gen methods, and each of these
 * recurses into smaller Gen methods for titles, axes, series, data labels, layout and colors.
 * Nearly every Gen method returns null for a null source node, so missing model parts leave their
 * target slots null instead of failing. Source lists are mapped with Select, which keeps their
 * order and turns null entries into null target entries.
 */
using GrapeCity.Documents.Excel.Drawing.OOModels;

using System.Collections.Generic;
using System.IO;
using System.Linq;
using GrapeCity.Documents.Excel.AutoIo.Drawing;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.ChartEx;
using ChartExPlotArea = GrapeCity.Documents.Excel.AutoIo.ChartEx.PlotArea;
using ChartExAxis = GrapeCity.Documents.Excel.AutoIo.ChartEx.Axis2;
using ChartExNumberFormat = GrapeCity.Documents.Excel.AutoIo.ChartEx.NumberFormat;
using ChartExLegend = GrapeCity.Documents.Excel.AutoIo.ChartEx.ChartLegend;
using PlotArea = GrapeCity.Documents.Excel.Drawing.OOModels.PlotArea;
using Axis2 = GrapeCity.Documents.Excel.Drawing.OOModels.Axis2;
using NumberFormat = GrapeCity.Documents.Excel.Drawing.OOModels.NumberFormat;
using ChartLegend = GrapeCity.Documents.Excel.Drawing.OOModels.ChartLegend;


#nullable enable

namespace GrapeCity.Documents.Excel.Writer
{
    /// <summary>
    /// Part writer for chart-ex parts; the only state is the two readonly fields set in the
    /// constructor, so WriteTo can be called more than once and builds a fresh tree from the same
    /// model each time.
    /// </summary>
    internal class ChartExPartWriter : PartWriterBase
    {
        /// <summary>
        /// Model the whole tree is built from, kept as given and never replaced after construction.
        /// </summary>
        private readonly ChartModel chartModel;

        /// <summary>
        /// Drawing info derived once from the model and the workbook context, then attached
        /// unchanged to every tree that WriteTo builds.
        /// </summary>
        private readonly ChartDrawingInfo drawingInfo;

        public ChartExPartWriter(string rId, ChartModel chartExData, WorkbookContext context) : base(rId)
        {
            this.chartModel = chartExData;
            // Computed here rather than in WriteTo, so the context is only needed at construction
            // and each write reuses the same result.
            this.drawingInfo = ChartDrawingFactory.b(chartModel.ao, context);
        }

        /// <summary>
        /// Always true for this writer, whatever the model holds.
        /// </summary>
        public override bool IsChartEx => true;

        public override void WriteTo(Stream stream)
        {
            // The root's only content is whatever GenChartData returns; if the model were null,
            // that content would be null and the root would still be built and written.
            var root = new ChartExDocument
            {
                b = GenChartData(chartModel),
            };
            // The whole tree is complete before the stream is touched, so a failure in any Gen
            // method happens before anything is written.
            root.azn(stream);
        }

        /// <summary>
        /// Pairs the chart body from GenChart with the stored drawing info in one space node.
        /// </summary>
        private ChartExSpace? GenChartData(ChartModel? chartExData)
        {
            if (chartExData is null) return null;
            var chartData = new ChartExSpace
            {
                c = GenChart(chartExData),
                d = drawingInfo,
            };
            return chartData;
        }

        /// <summary>
        /// Top-level fan-out: each model property goes to the Gen method or helper that matches its
        /// type, so swapping two of these lines would put data in the wrong slots of the output.
        /// </summary>
        private ChartExChart? GenChart(ChartModel? chartEx)
        {
            if (chartEx is null) return null;
            var chart = new ChartExChart
            {
                i = GenAxisList(chartEx.am),
                j = GenChartArea(chartEx.af),
                k = GenTextBody(chartEx.an),
                l = ConvertHelper.ag(chartEx.ag, null, false),
                m = ConvertHelper.j(chartEx.ah, null),
                n = GenShapeOfConfig(chartEx.ac),
                o = GenGlobalConfig(chartEx.aj),
                p = GenTextInfo(chartEx.al),
            };
            return chart;
        }

        /// <summary>
        /// Maps one title entry; GenTextBody calls it for each element of its list.
        /// </summary>
        private DataItem? GenTitle(ftj? title)
        {
            if (title is null) return null;
            var t = new DataItem
            {
                d = ValueWrapper.d(title.e),
                e = ConvertHelper.ag(title.f, null, false),
                f = GenTextInfo(title.d),
            };
            return t;
        }
        
        /// <summary>
        /// A null source list leaves b null, while a list with null entries produces a list of the
        /// same length with null items, because GenTitle returns null for them.
        /// </summary>
        private DataSet? GenTextBody(ftk? title)
        {
            if (title is null) return null;
            var t = new DataSet
            {
                b = title.b?.Select(GenTitle).ToList(),
            };
            return t;
        }

        /// <summary>
        /// Copies only the h value into the new node; any other data on the extension item is not
        /// carried over.
        /// </summary>
        private DataValue? GenChartText(ExtensionItem? title)
        {
            if (title is null) return null;
            var chart = new DataValue
            {
                b = title.h,
            };
            return chart;
        }

        /// <summary>
        /// Shared by most Gen methods for their extension lists; many callers wrap a bare list in a
        /// new ExtensionListWithFlag, so this method never sees null from them and always returns a
        /// DataText.
        /// </summary>
        private DataText? GenTextInfo(ExtensionListWithFlag? info)
        {
            if (info is null) return null;
            var t = new DataText
            {
                b = info.c?.Select(GenChartText).ToList(),
            };
            return t;
        }

        /// <summary>
        /// The second argument to ValueConverter.g is null here, unlike some layout fields further
        /// down that pass "0" or "1".
        /// </summary>
        private FormulaItem? GenNumberFormat(NumberFormat? numberFormat)
        {
            if (numberFormat is null) return null;
            var f = new FormulaItem
            {
                c = numberFormat.d,
                d = ValueConverter.g(numberFormat.e, null),
            };
            return f;
        }

        /// <summary>
        /// Same mapping pattern as the legend title and title body below: c is passed only when
        /// present and its d flag is set.
        /// </summary>
        private AxisTitle? GenExternalData(ExternalData? data)
        {
            if (data is null) return null;
            var t = new AxisTitle
            {
                c = data.d,
            };
            // When data.c is null or its d flag is false, null is passed instead of data.c.c. For
            // example, with d false and c true the call gets null, and with d true and c false it
            // gets false.
            t.d = ValueConverter.e(data.c == null || !data.c.d ? (bool?)null : data.c.c, null);
            return t;
        }

        /// <summary>
        /// The c value is stored with ToString and is null when the source c is null; d is copied
        /// as is.
        /// </summary>
        private ChartExNumberFormat? GenChartFonts(fpz? fontInfo)
        {
            if (fontInfo is null) return null;
            var c = new ChartExNumberFormat
            {
                c = fontInfo.c?.ToString(),
                d = fontInfo.d,
            };
            return c;
        }

        private BorderItem? GenChartFormat(fqa? format)
        {
            if (format is null) return null;
            var f = new BorderItem
            {
                b = ValueWrapper.d(format.b),
            };
            return f;
        }

        /// <summary>
        /// Maps a single entry of the list that GenSeriesData builds.
        /// </summary>
        private PointItem? GenGridLines(fqc? gridLines)
        {
            if (gridLines is null) return null;
            var g = new PointItem
            {
                c = ValueWrapper.d(gridLines.c),
                d = gridLines.d,
            };
            return g;
        }

        /// <summary>
        /// Wraps axis.e and maps the list in axis.d entry by entry through GenGridLines.
        /// </summary>
        private SeriesData? GenSeriesData(fqd? axis)
        {
            if (axis is null) return null;
            return new SeriesData
            {
                c = ValueWrapper.d(axis.e),
                d = axis.d?.Select(GenGridLines).ToList(),
            };
        }

        /// <summary>
        /// axis.h is converted with ToString without a null check, unlike e and g, which go through
        /// GenChartFonts and a null-conditional Select.
        /// </summary>
        private SeriesLabel? GenSeriesLabel(fqf? axis)
        {
            if (axis is null) return null;
            return new SeriesLabel()
            {
                d = axis.h.ToString(),
                e = GenChartFonts(axis.e),
                f = axis.g?.Select(GenSeriesData).ToList(),
            };
        }

        /// <summary>
        /// The second slot is always a new CellStyleExtension, even when series.d holds no value,
        /// so the slot itself is never null for a non-null series.
        /// </summary>
        private PointItemData? GenPointItemData(fqg? series)
        {
            if (series is null) return null;
            return new PointItemData
            {
                c = ValueWrapper.d(series.c),
                d = new CellStyleExtension
                {
                    c = series.d,
                },
            };
        }

        /// <summary>
        /// Each point entry of series.e passes through GenPointItemData in the order of the source
        /// list.
        /// </summary>
        private SeriesItem? GenSeriesItem(fqh? series)
        {
            if (series is null) return null;
            return new SeriesItem
            {
                d = ValueWrapper.d(series.f),
                e = series.g,
                f = series.e?.Select(GenPointItemData).ToList(),
            };
        }

        /// <summary>
        /// Mirrors GenSeriesLabel but maps its list through GenSeriesItem.
        /// </summary>
        private LabelItem? GenLabelItem(fqj? axis)
        {
            if (axis is null) return null;
            return new LabelItem()
            {
                d = axis.h.ToString(),
                e = GenChartFonts(axis.e),
                f = axis.g?.Select(GenSeriesItem).ToList(),
            };
        }

        /// <summary>
        /// Combines two lists: e goes through GenLabelItem and f through GenSeriesLabel, and each
        /// keeps its own order.
        /// </summary>
        private SeriesGroup? GenSeriesGroup(fqk? group)
        {
            if (group is null) return null;
            return new SeriesGroup
            {
                d = ValueWrapper.d(group.h),
                e = GenTextInfo(group.g),
                f = group.e?.Select(GenLabelItem).ToList(),
                g = group.f?.Select(GenSeriesLabel).ToList(),
            };
        }

        /// <summary>
        /// Entry point for the i slot of the chart, which collects the external data, the series
        /// groups and an extension list.
        /// </summary>
        private DataSection? GenAxisList(fql? axisList)
        {
            if (axisList is null) return null;
            var l = new DataSection
            {
                d = GenExternalData(axisList.d),
                e = axisList.e?.Select(GenSeriesGroup).ToList(),
                f = GenTextInfo(axisList.f),
            };
            return l;
        }

        /// <summary>
        /// The second slot wraps settings.d in a new ColorWrapper through its constructor, so it is
        /// present even when the font part is null.
        /// </summary>
        private PlotSettings? GenPlotSettings(fqm? settings)
        {
            if (settings is null) return null;
            return new PlotSettings
            {
                d = GenChartFonts(settings.c),
                e = new ColorWrapper(settings.d),
            };
        }

        private TextProperties? GenTextProperties(SeriesText? text)
        {
            if (text is null) return null;
            return new TextProperties
            {
                c = GenPlotSettings(text.f),
                d = ConvertHelper.j(text.e, null),
            };
        }

        /// <summary>
        /// Maps the legend for the chart area; o and p are stored with ToString without null
        /// checks.
        /// </summary>
        private ChartTitle? GenChartTitle(Legend? legend)
        {
            if (legend is null) return null;
            var t = new ChartTitle
            {
                h = legend.o.ToString(),
                i = legend.p.ToString(),
            };
            // Same conditional as in GenExternalData: legend.k.c is used only when k exists and
            // k.d is true, and null is passed otherwise.
            t.j = ValueConverter.e(legend.k == null || !legend.k.d ? (bool?)null : legend.k.c, null);
            t.k = GenTextProperties(legend.i);
            t.l = ConvertHelper.ag(legend.l, null, false);
            t.m = ConvertHelper.j(legend.m, null);
            t.n = GenTextInfo(legend.n);
            return t;
        }

        /// <summary>
        /// Only the b value of the stop is carried over, and it is scaled down by a factor of 100.
        /// </summary>
        private GradientStop2? GenGradientStop(fqp? stop)
        {
            if (stop is null) return null;
            return new GradientStop2
            {
                b = new efg
                {
                    c = stop.b / 100d,
                },
            };
        }

        /// <summary>
        /// Each of the four values gets its own new wrapper. e and f use one wrapper type, and g
        /// and h use another.
        /// </summary>
        private Effects? GenPlotSurface(fqq? surface)
        {
            if (surface is null) return null;
            var s = new Effects
            {
                e = new eff
                {
                    d = surface.e,
                },
                f = new eff
                {
                    d = surface.f,
                },
                g = new efh
                {
                    d = surface.g,
                },
                h = new efh
                {
                    d = surface.h,
                }
            };
            return s;
        }

        /// <summary>
        /// Uses the same legend type as GenChartTitle but copies only the text properties and the
        /// last three parts, leaving out the o, p and k data.
        /// </summary>
        private AxisTitleBlock? GenAxisTitleBlock(Legend? legend)
        {
            if (legend is null) return null;
            return new AxisTitleBlock
            {
                e = GenTextProperties(legend.i),
                f = ConvertHelper.ag(legend.l, null, false),
                g = ConvertHelper.j(legend.m, null),
                h = GenTextInfo(legend.n),
            };
        }

        /// <summary>
        /// Its final slot is never null for a non-null label, because the list is wrapped before
        /// GenTextInfo sees it.
        /// </summary>
        private DataLabelItem? GenDataLabelItem(fqr? label)
        {
            if (label is null) return null;
            return new DataLabelItem
            {
                e = GenTextProperties(label.f),
                f = ConvertHelper.ag(label.g, null, false),
                g = ConvertHelper.j(label.h, null),
                h = GenTextInfo(new ExtensionListWithFlag { c = label.a }),
            };
        }

        private DataLabelSet? GenDataLabelSet(fqt? labels)
        {
            if (labels is null) return null;
            // The as cast yields null when labels.a is not an fqr, so the e slot stays empty for
            // other types without throwing.
            return new DataLabelSet
            {
                d = labels.c.ToString(),
                e = GenDataLabelItem(labels.a as fqr),
                f = GenTextInfo(new ExtensionListWithFlag { c = labels.b }),
            };
        }

        /// <summary>
        /// Called twice by GenAxis, for axis.aa and axis.ab, which fill two separate slots.
        /// </summary>
        private AxisLine? GenAxisLine(SeriesFormatElement? format)
        {
            if (format is null) return null;
            return new AxisLine
            {
                c = ConvertHelper.ag(format.c, null, false),
                d = GenTextInfo(new ExtensionListWithFlag { c = format.d }),
            };
        }

        /// <summary>
        /// The e value is stored with ToString, and the d list is wrapped so the text slot is
        /// always present.
        /// </summary>
        private AxisText? GenAxisText(fqu? text)
        {
            if (text is null) return null;
            return new AxisText
            {
                c = text.e.ToString(),
                d = GenTextInfo(new ExtensionListWithFlag { c = text.d }),
            };
        }

        private AxisTicks? GenAxisTicks(fqv? ticks)
        {
            if (ticks is null) return null;
            return new AxisTicks
            {
                b = GenTextInfo(new ExtensionListWithFlag { c = ticks.b }),
            };
        }

        /// <summary>
        /// Builds one axis. The slot order here fixes where each model part lands, for example h
        /// and i both come from GenAxisLine and j and k both from GenAxisText.
        /// </summary>
        private ChartExAxis? GenAxis(fqw? axis)
        {
            if (axis is null) return null;
            return new ChartExAxis
            {
                d = ValueWrapper.d(axis.h),
                e = ValueConverter.g(axis.i, null),
                f = GenAxisTitleBlock(axis.ac),
                g = GenDataLabelSet(axis.c),
                h = GenAxisLine(axis.aa),
                i = GenAxisLine(axis.ab),
                j = GenAxisText(axis.d),
                k = GenAxisText(axis.e),
                l = GenAxisTicks(axis.f),
                m = GenNumberFormat(axis.ad),
                n = ConvertHelper.ag(axis.ah, null, false),
                o = ConvertHelper.j(axis.ai, null),
                p = GenTextInfo(new ExtensionListWithFlag { c = axis.g }),
                q = GenGradientStop(axis.a),
                r = GenPlotSurface(axis.b),
            };
        }

        /// <summary>
        /// Only the b value is kept, as a string.
        /// </summary>
        private CategoryItem? GenAxisId(fqz? id)
        {
            if (id is null) return null;
            var x = new CategoryItem
            {
                b = id.b.ToString(),
            };
            return x;
        }

        /// <summary>
        /// Five model values, taken every other letter from k to s, map one to one onto slots f to
        /// j.
        /// </summary>
        private FormatSettings? GenAxisLabelProperties(frc? properties)
        {
            if (properties is null) return null;
            var l = new FormatSettings
            {
                f = ValueConverter.g(properties.k, null),
                g = ValueConverter.g(properties.m, null),
                h = ValueConverter.g(properties.o, null),
                i = ValueConverter.g(properties.q, null),
                j = ValueConverter.g(properties.s, null),
            };
            return l;
        }

        /// <summary>
        /// For a non-null line, returns an empty node, so the output shows only that the line
        /// exists and copies none of its data.
        /// </summary>
        private EmptyItem? GenConnectionLine(fre? line)
        {
            if (line is null) return null;
            var l = new EmptyItem
            {
            };
            return l;
        }

        /// <summary>
        /// Every slot except d is filled with a new wrapper, so a non-null dist always gives four
        /// non-null slots; d is null only when dist.h is null.
        /// </summary>
        private ShapeProperties? GenDist(frf? dist)
        {
            if (dist is null) return null;
            var d = new ShapeProperties
            {
                d = dist.h?.ToString(),
                e = new eff
                {
                    d = dist.i,
                },
                f = new eff
                {
                    d = dist.j,
                },
                g = new ehp
                {
                    b = new CellStyleExtension
                    {
                        c = dist.f,
                    },
                },
                h = new ehr
                {
                    b = new ValueWrapper
                    {
                        c = dist.g,
                    },
                },
            };
            return d;
        }

        private Caption? GenTemplate(fso? temp)
        {
            if (temp is null) return null;
            var t = new Caption
            {
                b = temp.c.ToString(),
            };
            return t;
        }

        /// <summary>
        /// Each element of lines.b is turned into a string and wrapped twice, which keeps the
        /// source order. For example, two entries give two IndexItems whose inner d values are
        /// their strings.
        /// </summary>
        private IndexList? GenLines(fsp? lines)
        {
            if (lines is null) return null;
            var l = new IndexList
            {
                b = lines.b?.Select(u => new IndexItem {b = new ValueWrapper {d = u.ToString()}}).ToList(),
            };
            return l;
        }

        /// <summary>
        /// Combines seven sub-mappings; the r list is wrapped before GenTextInfo so the h slot is
        /// always present.
        /// </summary>
        private ChartExLegend? GenRegion(fsq? region)
        {
            if (region is null) return null;
            return new ChartExLegend
            {
                d = GenAxisId(region.j),
                e = GenAxisLabelProperties(region.l),
                f = GenTemplate(region.p),
                g = GenLines(region.q),
                h = GenTextInfo(new ExtensionListWithFlag { c = region.r }),
                i = GenConnectionLine(region.m),
                j = GenDist(region.n),
            };
        }

        private Subtotal? GenElement(DataPointElement? element)
        {
            if (element is null) return null;
            var e = new Subtotal();
            // Null when element.i is null, thanks to the null-conditional access and the nullable
            // cast; otherwise b is widened to long.
            e.d = ValueWrapper.c((long?)element.i?.b);
            e.e = ConvertHelper.ag(element.n, null, false);
            e.f = GenTextInfo(element.p);
            return e;
        }

        /// <summary>
        /// Three optional values are converted with a null second argument, as in most of this
        /// file.
        /// </summary>
        private FontItem? GenBinningIntervalOrNull(fsy? s)
        {
            if (s is null) return null;
            var b = new FontItem
            {
                d = ValueConverter.g(s.g, null),
                e = ValueConverter.g(s.i, null),
                f = ValueConverter.g(s.k, null),
            };
            return b;
        }

        /// <summary>
        /// Maps one data label; unlike GenOffsetsSeries it builds its text list from the h of each
        /// extension entry.
        /// </summary>
        private Series? GenOffset(DataLabel? label)
        {
            if (label is null) return null;
            var off = new Series
            {
                i = ValueWrapper.d(label.a.b),
                j = label.r?.b.ToString(),
                k = GenNumberFormat(label.o),
                l = ConvertHelper.ag(label.p, null, false),
                m = ConvertHelper.j(label.q, null),
                n = GenBinningIntervalOrNull(label.z),
                o = new ColorWrapper
                {
                    b = label.y,
                },
                p = new DataText
                {
                    b = label.d?.c?.Select(e => new DataValue
                    {
                        b = e.h,
                    }).ToList(),
                },
            };
            return off;
        }

        private FormulaEntry? GenOffsetSeries(fta? os)
        {
            if (os is null) return null;
            var offs = new FormulaEntry
            {
                b = ValueWrapper.d(os.b),
            };
            return offs;
        }

        /// <summary>
        /// Shares slots j to o with GenOffset but adds two lists, p and q, and reads l rather than
        /// h from each extension entry.
        /// </summary>
        private BoxSeries? GenOffsetsSeries(DataLabels? labels)
        {
            if (labels is null) return null;
            var offsets = new BoxSeries
            {
                j = labels.r?.b.ToString(),
                k = GenNumberFormat(labels.o),
                l = ConvertHelper.ag(labels.p, null, false),
                m = ConvertHelper.j(labels.q, null),
                n = GenBinningIntervalOrNull(labels.z),
                o = new ColorWrapper
                {
                    b = labels.y,
                },
                p = labels.a?.Select(GenOffset).ToList(),
                q = labels.e?.Select(GenOffsetSeries).ToList(),
                r = new DataText
                {
                    b = labels.d?.c?.Select(e => new DataValue
                    {
                        b = e.l,
                    }).ToList(),
                },
            };
            return offsets;
        }

        /// <summary>
        /// Maps one series, with each slot fed by a different part of the source; the two g lookups
        /// below read different members.
        /// </summary>
        private DataPoint? GenConnectSeries(ftf? series)
        {
            if (series is null) return null;
            return new DataPoint
            {
                n = series.m.ToString(),
                o = ValueConverter.g(series.n, null),
                p = ValueWrapper.c((long?)series.o),
                q = series.r,
                r = ValueWrapper.c((long?)series.s),
                s = GenTextProperties(series.a),
                t = ConvertHelper.ag(series.b, null, false),
                u = series.e?.Select(GenElement).ToList(),
                v = GenOffsetsSeries(((SeriesBase)series).g),
                w = GenChartFormat(series.g),
                x = GenRegion(series.h),
                y = series.i?.Select(u => new eig {b = new ValueWrapper {c = (long)u.b}}).ToList(),
                z = GenTextInfo(new ExtensionListWithFlag { c = series.l }),
            };
        }

        /// <summary>
        /// Like GenChartTitle, but j is read through a null-conditional before ToString, so a
        /// missing j gives null while r must be present.
        /// </summary>
        private ChartTitleBody? GenChartTitleBody(ChartLegend? legend)
        {
            if (legend is null) return null;
            var t = new ChartTitleBody
            {
                g = legend.j?.b.ToString(),
                h = legend.r.ToString(),
            };
            // m.c is passed only when m exists and its d flag is true, the same rule as in
            // GenChartTitle.
            t.i = ValueConverter.e(legend.m == null || !legend.m.d ? (bool?)null : legend.m.c, null);
            t.j = ConvertHelper.ag(legend.n, null, false);
            t.k = ConvertHelper.j(legend.o, null);
            t.l = GenTextInfo(legend.p);
            return t;
        }

        private DataSource? GenDataSource(fth? source)
        {
            if (source is null) return null;
            return new DataSource
            {
                c = ConvertHelper.ag(source.c, null, false),
                d = GenTextInfo(new ExtensionListWithFlag { c = source.d }),
            };
        }

        /// <summary>
        /// Holds one data source and its series list, which is mapped in order through
        /// GenConnectSeries.
        /// </summary>
        private DataDimension? GenDataDimension(fti? dimension)
        {
            if (dimension is null) return null;
            return new DataDimension
            {
                d = GenDataSource(dimension.d),
                e = dimension.e?.Select(GenConnectSeries).ToList(),
                f = GenTextInfo(new ExtensionListWithFlag { c = dimension.f }),
            };
        }

        /// <summary>
        /// Sets the fixed string "plotArea" as the k value and delegates the item list to
        /// GenLayerList.
        /// </summary>
        private ChartExPlotArea? GenPlotArea(PlotArea? plotArea)
        {
            if (plotArea is null) return null;
            var p = new ChartExPlotArea
            {
                k = "plotArea",
                l = GenLayerList(plotArea),
            };
            return p;
        }

        /// <summary>
        /// Builds a flat list in a fixed order: the data dimension, then one item per axis, then
        /// the ag part, then the extension list, each in its own item with one slot set. For
        /// example, a dimension plus two axes and nothing else gives three items. The list is empty
        /// rather than null when every part is absent.
        /// </summary>
        private IReadOnlyList<PlotAreaItem>? GenLayerList(PlotArea e)
        {
            var l = new List<PlotAreaItem>();
            if (e.ai is { } dataDimension)
            {
                var x = new PlotAreaItem();
                l.Add(x);
                x.e = this.GenDataDimension(dataDimension);
            }
            if (e.aa is { })
            {
                foreach (Axis2 axis in e.aa)
                {
                    var x = new PlotAreaItem();
                    l.Add(x);
                    // An axis that is not an fqw still adds an item, but its f slot stays null.
                    x.f = this.GenAxis(axis as fqw);
                }
            }
            if (e.ag is { })
            {
                var x = new PlotAreaItem();
                l.Add(x);
                x.g = ConvertHelper.ag(e.ag, null, false);
            }

            if (e.ah is { })
            {
                var x = new PlotAreaItem();
                l.Add(x);
                x.h = this.GenTextInfo(e.ah);
            }
            return l;
        }

        /// <summary>
        /// Only four parts of the chart element are mapped: the two legend-like nodes and the plot
        /// area are each built by their own Gen method.
        /// </summary>
        private ChartBody? GenChartArea(ChartElement? chartArea)
        {
            if (chartArea is null) return null;
            var c = new ChartBody
            {
                e = GenChartTitle(chartArea.o),
                f = GenPlotArea(chartArea.v),
                g = GenChartTitleBody(chartArea.w),
                h = GenTextInfo(chartArea.ab),
            };
            return c;
        }

        /// <summary>
        /// The second argument to ValueConverter.g is "1" for p and "0" for q and r, unlike the
        /// null used elsewhere, so these values matter when editing.
        /// </summary>
        private LayoutFlags? GenConfig(HeaderFooter? config)
        {
            if (config is null) return null;
            return new LayoutFlags
            {
                j = ValueConverter.g(config.p, "1"),
                k = ValueConverter.g(config.q, "0"),
                l = ValueConverter.g(config.r, "0"),
                m = new ColorWrapper
                {
                    b = config.j,
                },
                n = new ColorWrapper
                {
                    b = config.k,
                },
                o = new ColorWrapper
                {
                    b = config.l,
                },
                p = new ColorWrapper
                {
                    b = config.m,
                },
                q = new ColorWrapper
                {
                    b = config.n,
                },
                r = new ColorWrapper
                {
                    b = config.o,
                },
            };
        }

        /// <summary>
        /// Six values, h to m, each go into their own new CellStyleExtension, so all six slots are
        /// present for a non-null config.
        /// </summary>
        private LayoutSize? GenConfigFonts(PageMargins? config)
        {
            if (config is null) return null;
            return new LayoutSize
            {
                g = new CellStyleExtension
                {
                    c = config.h,
                },
                h = new CellStyleExtension
                {
                    c = config.i,
                },
                i = new CellStyleExtension
                {
                    c = config.j,
                },
                j = new CellStyleExtension
                {
                    c = config.k,
                },
                k = new CellStyleExtension
                {
                    c = config.l,
                },
                l = new CellStyleExtension
                {
                    c = config.m,
                }
            };
        }

        private LayoutOptions? GenConfigStyle(PageSetup? config)
        {
            if (config is null) return null;
            return new LayoutOptions
            {
                j = ValueWrapper.d(config.j),
                k = ValueWrapper.d(config.k),
                l = config.l == default ? null : config.l.ToString(),
                m = ValueConverter.g(config.m, "0"),
                n = ValueConverter.g(config.n, "0"),
                o = ValueConverter.g(config.o, "0"),
                p = ValueWrapper.b(config.p),
                q = ValueWrapper.b(config.q),
                r = ValueWrapper.d(config.r),
            };
        }

        /// <summary>
        /// Joins the three layout pieces from config.e, f and g; each may be null on its own.
        /// </summary>
        private ChartLayout? GenGlobalConfig(PrintSettings? config)
        {
            if (config is null) return null;
            return new ChartLayout
            {
                d = GenConfig(config.e),
                e = GenConfigFonts(config.f),
                f = GenConfigStyle(config.g),
            };
        }

        /// <summary>
        /// Twelve source values, o to z, are turned into strings in order for slots m to x. A
        /// missing value would throw in ToString rather than give null, because no null-conditional
        /// is used.
        /// </summary>
        private ColorTheme? GenShapeOfConfig(ColorMap? config)
        {
            if (config is null) return null;
            return new ColorTheme
            {
                m = config.o.ToString(),
                n = config.p.ToString(),
                o = config.q.ToString(),
                p = config.r.ToString(),
                q = config.s.ToString(),
                r = config.t.ToString(),
                s = config.u.ToString(),
                t = config.v.ToString(),
                u = config.w.ToString(),
                v = config.x.ToString(),
                w = config.y.ToString(),
                x = config.z.ToString(),
            };
        }
    }
}
