/*
 * Converts a workbook chart's settings into an option tree for the data-visualization chart
 * renderer, covering plots, data rows, palette colors, header, legend, axes and plot-area layout.
 * The constructor runs BuildOption exactly once. BuildOption creates a ChartOutput from the
 * source, builds colors and plots first, then the data sets, and last the config through
 * BuildConfig, BuildAxes and BuildAxis. BuildPlot sets the hasEmptySeriesName and
 * usesDefaultColorField flags that BuildConfig later reads to fill legend items, so plots must be
 * built before config. Most text and style objects created along the way are also appended to the
 * output's g and f lists, which TextStyles and Options expose once construction has finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using GrapeCity.DataVisualization.Chart;
using GrapeCity.DataVisualization.Chart.Label;
using GrapeCity.DataVisualization.Chart.Style;
using GrapeCity.DataVisualization.Core;
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Excel.Drawing;
using AxisType = GrapeCity.DataVisualization.Options.AxisType;
using ExcelAxisType = GrapeCity.Documents.Excel.Drawing.AxisType;
using LegendPosition = GrapeCity.DataVisualization.Options.LegendPosition;
using ExcelLegendPosition = GrapeCity.Documents.Excel.Drawing.LegendPosition;
using TickMark = GrapeCity.DataVisualization.Options.TickMark;
using ExcelTickMark = GrapeCity.Documents.Excel.Drawing.TickMark;
using ChartType = GrapeCity.Documents.Excel.Drawing.ChartType;
using TimeUnit = GrapeCity.Documents.Excel.Drawing.TimeUnit;
using TickLabelPosition = GrapeCity.Documents.Excel.Drawing.TickLabelPosition;
using Orientation = GrapeCity.DataVisualization.Chart.Orientation;
using FontStyle = GrapeCity.DataVisualization.Chart.FontStyle;
namespace GrapeCity.Documents.Excel.ViewModel
{
 /// <summary>
 /// All work happens in the constructor. The getters only return results that were stored then, so
 /// one instance describes one chart and cannot be rebuilt for another.
 /// </summary>
 internal class ChartOptionBuilder2
 {
  private readonly IDrawingHost host;
  private readonly IDvOption option;
  private readonly ChartSettings chart;
  /// <summary>
  /// OR-accumulated over every plot builder in BuildPlot. When it is true and usesDefaultColorField
  /// is false, BuildConfig lists every series name as an explicit legend item.
  /// </summary>
  private bool hasEmptySeriesName;
  /// <summary>
  /// OR-accumulated over every plot builder in BuildPlot. A true value stops BuildConfig from
  /// adding the explicit per-series legend items, even when hasEmptySeriesName is set.
  /// </summary>
  private bool usesDefaultColorField;
  /// <summary>
  /// Divisor that turns measured text heights and label paddings into fractions of the plot height
  /// when BuildConfig computes manual plot margins. For example, 15 units of text over a plotHeight
  /// of 300 adds 0.05 to the bottom margin.
  /// </summary>
  private double plotHeight;
  /// <summary>
  /// Assigned at the start of BuildOption before any other builder runs, because
  /// BuildLegendTextStyle, BuildAxis, BuildHeader and the data builders all append to its g and f
  /// lists or read its series list a.
  /// </summary>
  private ChartOutput output;
  /// <summary>
  /// Written by ComputeSharedCategories. It is null when the primary group has fewer than two
  /// series or when all of its series agree on their categories. In those cases each series keeps
  /// its own XValues in FillDataValues.
  /// </summary>
  private object[] primaryCategories;
  /// <summary>
  /// Same rule as primaryCategories, applied to every series whose AxisGroup is not Primary.
  /// </summary>
  private object[] secondaryCategories;
  /// <summary>
  /// The fields chart, host and plotHeight must be set before BuildOption runs, because BuildConfig
  /// and BuildAxes read them through the fields rather than through parameters.
  /// </summary>
  public ChartOptionBuilder2(fbt source, IDrawingHost host, double plotHeight)
  {
   chart = source.a;
   this.host = host;
   this.plotHeight = plotHeight;
   option = this.BuildOption(source, host);
  }
  public IDvOption Option { get { return option; } }
  public ChartSettings Chart { get { return chart; } }
  /// <summary>
  /// These three getters read lists held by the output object that BuildOption created. Styles
  /// added during building are therefore visible here after construction.
  /// </summary>
  public List<ITextStyleOption> TextStyles { get { return output.g; } }
  public List<IRuleActionPropertyOption> RuleActions { get { return output.e; } }
  public List<IOption> Options { get { return output.f; } }
  /// <summary>
  /// Chooses one of three data paths. A single combined data set is used when the output's n flag
  /// is set. Histogram bins are used when the first series is binned and not categorical. Otherwise
  /// one data set is built per plot builder, plus a running-percentage data set for Pareto charts.
  /// After the data, it builds config, and it blanks the header and plots when there is neither
  /// data nor any series.
  /// </summary>
  public _DvOption BuildOption(fbt source, IDrawingHost host)
  {
   var result = new _DvOption();
   var chartOutput = new ChartOutput(source);
   output = chartOutput;
   var groups = chartOutput.l;
   var seriesList = chartOutput.m;
   // Colors are computed from the series groups before any plot exists. They are kept only locally
   // and passed into BuildConfig for the palette.
   var colors = this.BuildColors(groups);
   // Building plots has a side effect: it sets the two legend flags on this instance. BuildConfig
   // depends on those flags, so this step must stay before it.
   result.plots = this.BuildPlots(chartOutput.e());
   // Per-axis-group category values. FillDataValues uses them as categories for series that have
   // no values of their own.
   var primaryValues = chartOutput.d(AxisGroup.Primary);
   var secondaryValues = chartOutput.d(AxisGroup.Secondary);
   // Stays null except on the Pareto paths. There it carries the number of category points into
   // BuildAxes, which sizes a synthetic secondary category axis from it. For example, 5 bins give
   // a range of 0.5..5.5.
   int? categoryCount = null;
   // Only the first series decides this. An empty series list gives false. Categorical bins are
   // excluded here because they take the per-plot path, where FillDataValues expands their
   // buckets.
   var isBinned = seriesList.Count > 0 && AnchorHelper.l(seriesList[0].ChartType) && seriesList[0].BinsType != BinsType.BinsTypeCategorical;
   IConfigOption config;
   // In this mode every series goes into one unnamed data set, so plots are not split into
   // separate data sets.
   if (chartOutput.n) {
    result.data = new List<IDataOption>() {
     BuildSeriesData(chartOutput, seriesList, host, "", primaryValues, secondaryValues) };
   } else if (isBinned)
    {
     // With the ah flag set, this returns both the bin data set and its cumulative data set.
     // Otherwise it returns just the bin data set. Empty sets are left out.
     var binData = BuildHistogramData(chartOutput);
     // The category count is the number of bins in the first data set. BuildAxes uses it only when
     // the ah flag is set.
     if (((ChartViewModelBase)chartOutput).ah && binData.Count > 0)
      categoryCount = ((List<object>)binData[0].values).Count;
     if (binData.Count > 0)
      result.data = binData;
    } else
    {
     // One data set per plot builder, in builder order. Data sets with no points are left out.
     var dataList = new List<IDataOption>();
     foreach (var builder in chartOutput.e())
     {
      var data = BuildPlotData(chartOutput, builder, host, primaryValues, secondaryValues);
      if (((List<object>)data.values).Count > 0)
       dataList.Add(data);
     }
     // Pareto charts get a second, cumulative data set. The second builder supplies the field
     // names, and the first data set supplies the values.
     if (source.a.j == ChartType.Pareto
      && dataList.Count > 0
     )
     {
      var builders = chartOutput.e();
      // The points in the first data set are keyed by the first builder's ValueField, so the
      // cumulative sums must read that key.
      var paretoData = BuildParetoData(builders[1], dataList[0], builders[0].ValueField);
      // The first data set's point count, for example 7 categories, later sizes the secondary
      // category axis as 0.5..7.5.
      categoryCount = ((List<object>)dataList[0].values).Count;
      if (((List<object>)paretoData.values).Count > 0)
       dataList.Add(paretoData);
     }
     if (dataList.Count > 0)
      result.data = dataList;
    }
   config = this.BuildConfig(chartOutput, source, colors, host, categoryCount);
   result.config = config;
   // With no data at all, the header title is replaced with an empty one, and the plots are
   // cleared as well, but only when the output also has no series.
   if (result.data == null || result.data.Count == 0)
   {
    if (chartOutput.a.Count == 0) {
     config.header = new _HeaderOption() { title = "" };
     result.plots?.Clear();
    }
   }
   return result;
  }
  /// <summary>
  /// Assembles the top-level config: chart fill and text style, selection mode, palette, header,
  /// and one plot area holding axes, legend, legends, plugins and padding or margins, followed by
  /// the bar options. The plot area, and with it the legend, is built only when at least one axis
  /// was produced.
  /// </summary>
  private IConfigOption BuildConfig(ChartOutput chartOutput, fbt source, List<IColorOption> colors, IDrawingHost host, int? categoryCount)
  {
   var primaryPlots = chartOutput.ae;
   var secondaryPlots = chartOutput.af;
   var mergeAxes = chartOutput.b();
   var config = new _ConfigOption();
   // Only the chart-area fill is taken here. A missing format leaves the style empty.
   config.dvStyle = BuildChartStyle(chart.n, false, true, false);
   config.textStyle = BuildChartTextStyle(chart.n, false, 1, true, false);
   // Hover selection is enabled only in the output's n mode. Every other mode disables selection.
   config.selectionMode = chartOutput.n ? SelectionMode.Hover : SelectionMode.None;
   config.selectedStyle = new _SelectionStyleOption();
   // Adorners are hidden only when both the worksheet's PageBreakInfo.oaj flag is true and the
   // source is locked. The host must be a Worksheet for this cast to succeed.
   config.selectedStyle.adorners = !((Worksheet)host).PageBreakInfo.oaj || !source.Locked;
   if (colors.Count > 0)
   {
    // In the n, o or u modes, each color becomes one palette item in the same order. Otherwise a
    // palette is built only when the af flag is set, and then only from the first color. In all
    // other cases no palette is set.
    if (chartOutput.n || chartOutput.o || chartOutput.u)
    {
     var palette = new List<IPaletteItemOption>();
     foreach (var color in colors)
     {
      var item = new _PaletteItemOption();
      item.color = color;
      palette.Add(item);
     }
     config.palette = palette;
    } else if (((ChartViewModelBase)chartOutput).af)
     config.palette = this.BuildPalette(colors[0]);
   }
   var hasTitle = false;
   // This returns null when the chart has no title object. In that case no header is configured
   // here.
   var header = BuildHeader(source, 1);
   if (header != null)
   {
    config.header = new _HeaderOption();
    config.header.width = new _ValueOption() { type = ValueOptionType.wp, value = 0 };
    // hasTitle becomes true only for non-empty title text. BuildPlotAreaPadding uses it to decide
    // the top padding.
    if (!string.IsNullOrEmpty(header.title)) {
     config.header.title = header.title;
     hasTitle = true;
    }
    if (header.textStyle != null)
     config.header.textStyle = header.textStyle;
    if (header.style != null)
     config.header.style = header.style;
    // Adds a fixed 10 of bottom padding under the header when the ae flag is set and the
    // manual-layout d flag is not.
    if (((ChartViewModelBase)chartOutput).ae && !chartOutput.d)
    {
     config.header.padding = new _PaddingOption();
     config.header.padding.bottom = new _ValueOption() { type = ValueOptionType.@fixed, value = 10 };
    }
   }
   // The axes are built before the plot area exists. An empty axis list skips the whole plot-area
   // block, so no legend is configured either.
   var axes = BuildAxes(chartOutput, primaryPlots, secondaryPlots, 1, mergeAxes, categoryCount);
   if (axes.Count > 0)
   {
    // Falls back to a fully transparent fill when the plot-area fill cannot be converted.
    var plotFill = ChartOptionBuilder.br(this.chart.p.a.Fill, false, true, false, false)
     ?? new _CssColorOption { color = "rgba(0,0,0,0)" };
    IPlotAreaOption plotArea = new _PlotAreaOption();
    var innerStyle = plotArea.innerPlotAreaStyle = new _StyleOption();
    // In the u mode the inner plot area gets no fill, though a border may still be applied below.
    if (!chartOutput.u)
     innerStyle.fill = plotFill;
    var plotLine = ChartOptionBuilder.z(((ChartFormatHolder)this.chart.p).a, false, true, false);
    if (plotLine != null)
    {
     innerStyle.stroke = new _CssColorOption { color = ChartOptionBuilder.r(((ChartFormatHolder)this.chart.p).a.Line.Color, false, true, false) };
     // A line width of 0 becomes 1. Other widths pass through ChartOptionBuilder.ae with a factor
     // of 1.
     innerStyle.strokeWidth = plotLine.f == 0 ? 1 : ChartOptionBuilder.ae(plotLine.f, 1);
     innerStyle.strokeDasharray = plotLine.h;
     chartOutput.f.Add(innerStyle);
    }
    plotArea.axes = axes;
    // The chart always uses a single plot area at row 0, column 0.
    plotArea.column = 0;
    plotArea.row = 0;
    IGlobalLegendOption legend = new _GlobalLegendOption();
    StrokeStyleInfo legendLine = null;
    // A legend is configured only when the chart has legend settings. Otherwise its position is
    // set to None.
    if (this.chart.q != null)
    {
     // Top and Bottom give a horizontal layout. Every other position, including Corner and Custom,
     // gives a vertical layout. The same value is used for both orientation and groupOrientation.
     legend.orientation = this.GetLegendOrientation(this.chart.q.e);
     ((ILegendsOption)legend).groupOrientation = this.GetLegendOrientation(this.chart.q.e);
     legend.textStyle = this.BuildLegendTextStyle(this.chart.q.a, 1);
     legendLine = ChartOptionBuilder.z(((ChartFormatHolder)this.chart.q).a, false, true, false);
     // When the output's c value exists, the legend is placed by a plugin with a custom position
     // and explicit top and left values. Otherwise it takes a mapped position and padding based on
     // its font size.
     if (chartOutput.c != null)
     {
      // The JSON literal is "true" only when the legend's g flag is off and the output has no b
      // layout.
      var showWithoutOverlap = (!this.chart.q.g && chartOutput.b == null) ? "true" : "false";
      var excelPosition = "";
      if (!this.chart.q.g) {
       // This fragment is added only when the g flag is off. It uses the enum member name after
       // mapping, so a Corner legend writes "Right". For example, a Bottom legend yields
       // ,"excelPosition":"Bottom".
       excelPosition = ",\"excelPosition\":\"" + LegendPositionMap[this.chart.q.e].ToString() + "\"";
      }
      var plugin = new _ConfigPluginOption();
      plugin.name = "SjsLegendViewManagerPlugin";
      plugin.type = "LegendViewManagerModel";
      // The argument text is built by concatenation. For a Right legend without the g flag it
      // reads {"showLegendWithoutOverlappingChart":true,"symbolSize":{"width":
      // 28},"excelPosition":"Right"}.
      var arguments = "{\"showLegendWithoutOverlappingChart\":" + showWithoutOverlap + ",\"symbolSize\":{\"width\": 28}"
          + excelPosition + "}";
      // JsonDocument.Parse turns the text into a JsonElement, which the generic _Option wrapper
      // carries as the plugin arguments.
      plugin.arguments = new _Option(JsonDocument.Parse(arguments).RootElement);
      plotArea.plugins = new List<IConfigPluginOption>();
      plotArea.plugins.Add(plugin);
      ((ILegendsOption)legend).position = LegendPosition.Custom;
      // The c layout's r and q values become the legend's top and left. When either is absent,
      // that side is left unset.
      if (chartOutput.c.r != null)
      {
       ((ILegendsOption)legend).top = chartOutput.c.r.b;
      }
      if (chartOutput.c.q != null)
      {
       ((ILegendsOption)legend).left = chartOutput.c.q.b;
      }
      // Registered in the output's f list along with the other style and layout objects.
      chartOutput.f.Add(plugin);
     } else
     {
      ((ILegendsOption)legend).position = LegendPositionMap[this.chart.q.e];
      // A font size of 0 falls back to 10. Each side then gets a third of the size, so a 12-point
      // legend is padded by 4 on every side and a default one by about 3.33.
      var fontSize = this.chart.q.a.Size == 0d ? 10 : this.chart.q.a.Size;
      legend.padding = new _PaddingOption();
      legend.padding.bottom = new _ValueOption() { type = ValueOptionType.@fixed, value = fontSize / 3 };
      legend.padding.top = new _ValueOption() { type = ValueOptionType.@fixed, value = fontSize / 3 };
      legend.padding.right = new _ValueOption() { type = ValueOptionType.@fixed, value = fontSize / 3 };
      legend.padding.left = new _ValueOption() { type = ValueOptionType.@fixed, value = fontSize / 3 };
      chartOutput.f.Add(legend.padding);
     }
     // With the ae flag set, a bottom legend also gets a top margin of 10, which separates it from
     // the plot.
     if (((ChartViewModelBase)chartOutput).ae)
     {
      if (((ILegendsOption)legend).position == LegendPosition.Bottom)
      {
       legend.margin = new _MarginOption();
       legend.margin.top = 10;
      }
     }
    } else
    {
     ((ILegendsOption)legend).position = LegendPosition.None;
    }
    plotArea.legend = legend;
    plotArea.legend.style = new _LegendStyleOption();
    // The legend border width is scaled only when positive. A zero or negative width becomes 0,
    // unlike the plot-area border, which falls back to 1.
    if (legendLine != null)
    {
     string lineColor = ChartOptionBuilder.r(((ChartFormatHolder)this.chart.q).a.Line.Color, false, true, false);
     ((IStyleOption)plotArea.legend.style).stroke = new _CssColorOption() { color = lineColor };
     ((IStyleOption)plotArea.legend.style).strokeWidth = legendLine.f > 0d ? ChartOptionBuilder.ae(legendLine.f, 1) : 0d;
     ((IStyleOption)plotArea.legend.style).strokeDasharray = legendLine.h;
     chartOutput.f.Add(plotArea.legend.style);
    }
    // A legend fill is set only when the legend has a b format whose color converts to non-empty
    // text.
    if (chart.q != null && chart.q.b != null)
    {
     string fillColor = ChartOptionBuilder.r(chart.q.b.Fill.Color, false, true, false);
     if (!string.IsNullOrEmpty(fillColor)) ((IStyleOption)plotArea.legend.style).fill = new _CssColorOption() { color = fillColor };
    }
    var legends = new List<ILegendOption>();
    ILegendOption seriesLegend = null;
    if (chart.q != null)
    {
     // The sort order is chosen as follows. With the p flag and either the c or d flag, it is
     // Ascending unless the first axis is reversed. Without the p flag, it is Ascending when
     // AnchorHelper.ak accepts the chart type and the legend sits Right, Left or Corner. Every
     // other case keeps Default.
     var sortOrder = SortOrder.Default;
     if (chartOutput.p)
     {
      if (((ChartViewModelBase)chartOutput).c || ((ChartViewModelBase)chartOutput).d)
      {
       if (axes.Count > 0 && axes[0].reversed == true) sortOrder = SortOrder.Default;
       else sortOrder = SortOrder.Ascending;
      }
     } else if (AnchorHelper.ak(this.chart.j))
     {
      if (this.chart.q.e == ExcelLegendPosition.Right || this.chart.q.e == ExcelLegendPosition.Left || this.chart.q.e == ExcelLegendPosition.Corner)
      {
       sortOrder = SortOrder.Ascending;
      }
     }
     // The legend is pinned to the top-left when AnchorHelper.e accepts the chart type, the legend
     // is on the Right and its f value is ezy.Min. A Corner legend is always pinned this way.
     // Every other legend keeps the renderer's default alignment.
     if ((AnchorHelper.e(this.chart.j) && this.chart.q.e == ExcelLegendPosition.Right && chart.q.f == ezy.Min) || this.chart.q.e == ExcelLegendPosition.Corner)
     {
      seriesLegend = new _LegendOption()
      {
       title = "",
       type = LegendType.Spot,
       vAlign = VAlign.Top,
       hAlign = HAlign.Left,
       sortOrder = sortOrder
      };
     } else {
      seriesLegend = new _LegendOption()
      {
       title = "",
       type = LegendType.Spot,
       sortOrder = sortOrder
      };
     }
     // Custom placement gives fixed pixel sizes from the c layout's s and t values, using 0 when
     // one is missing. Otherwise each item is padded by a third of the legend font size.
     if (chartOutput.c != null)
     {
      seriesLegend.width = new _ValueOption() { value = chartOutput.c.s == null ? 0 : chartOutput.c.s.b, type = ValueOptionType.pixel };
      seriesLegend.height = new _ValueOption() { value = chartOutput.c.t == null ? 0 : chartOutput.c.t.b, type = ValueOptionType.pixel };
     } else
     {
      seriesLegend.itemPadding = new _PaddingOption();
      seriesLegend.itemPadding.bottom = new _ValueOption() { type = ValueOptionType.@fixed, value = Convert.ToDouble(legend.textStyle.fontSize) / 3 };
      seriesLegend.itemPadding.top = new _ValueOption() { type = ValueOptionType.@fixed, value = Convert.ToDouble(legend.textStyle.fontSize) / 3 };
      seriesLegend.itemPadding.right = new _ValueOption() { type = ValueOptionType.@fixed, value = Convert.ToDouble(legend.textStyle.fontSize) / 3 };
      seriesLegend.itemPadding.left = new _ValueOption() { type = ValueOptionType.@fixed, value = Convert.ToDouble(legend.textStyle.fontSize) / 3 };
      chartOutput.f.Add(seriesLegend.itemPadding);
     }
     seriesLegend.items = new List<ILegendItemOption>();
     // With the o mode and exactly one series, each X value string becomes a legend item, with
     // null shown as empty. Otherwise series names are listed only under the hasEmptySeriesName
     // rule. In all other cases the item list stays empty.
     if (chartOutput.o && source.a.l.b == 1)
     {
      var firstSeries = source.a.l[0];
      foreach (string text in firstSeries.GetXValueStrings(firstSeries.PointCount, null))
      {
       seriesLegend.items.Add(new _LegendItemOption() { text = text ?? string.Empty });
      }
     } else if (hasEmptySeriesName && !usesDefaultColorField)
     {
      // Walks every series of the chart in enumeration order and uses its Name as the item text.
      using (var enumerator = source.a.l.d())
      {
       while (enumerator.MoveNext())
       {
        seriesLegend.items.Add(new _LegendItemOption() { text = enumerator.Current.Name });
       }
      }
     }
     // Every primary plot gets a Spot merge entry, and also a Fill entry when
     // ChartOptionBuilder.aa reports fill series. For example, two primary plots with fill series
     // produce four entries.
     var hasFillSeries = ChartOptionBuilder.aa(chartOutput.a);
     seriesLegend.merge = new List<IMergeLegendTypeOption>();
     for (var index = 0; index < primaryPlots.Count; index++)
     {
      seriesLegend.merge.Add(new _MergeLegendTypeOption()
      {
       plotName = primaryPlots[index],
       type = LegendType.Spot
      });
      if (hasFillSeries)
      {
       seriesLegend.merge.Add(new _MergeLegendTypeOption()
       {
        plotName = primaryPlots[index],
        type = LegendType.Fill
       });
      }
     }
     for (var index = 0; index < secondaryPlots.Count; index++)
     {
      // With the ah flag set, secondary plots get no Spot entry, but they still get a Fill entry
      // when fill series exist.
      if (!((ChartViewModelBase)chartOutput).ah)
      {
       seriesLegend.merge.Add(new _MergeLegendTypeOption()
       {
        plotName = secondaryPlots[index],
        type = LegendType.Spot
       });
      }
      if (hasFillSeries)
      {
       seriesLegend.merge.Add(new _MergeLegendTypeOption()
       {
        plotName = secondaryPlots[index],
        type = LegendType.Fill
       });
      }
     }
     legends.Add(seriesLegend);
     plotArea.legends = legends;
     // One hidden Line legend is added for the first series whose type AnchorHelper.au accepts.
     // The break keeps it to a single extra legend, however many series match.
     foreach (var series in chartOutput.a)
     {
      if (AnchorHelper.au(series.ChartType))
      {
       plotArea.legends.Add(new _LegendOption()
       {
        title = "",
        type = LegendType.Line,
        position = LegendPosition.None
       });
       break;
      }
     }
    }
    // Manual layout. The b layout's q, r, s and t values are read as left, top, width and height
    // fractions of the chart, each defaulting to 0, and are turned into margins on all four sides.
    if (chartOutput.d)
    {
     var layout = chartOutput.b;
     plotArea.plotsMargin = new _MarginOption();
     var left = layout.q?.b ?? 0;
     var top = layout.r?.b ?? 0;
     var width = layout.s?.b ?? 0;
     var height = layout.t?.b ?? 0;
     // For example, left 0.1 and width 0.8 give a right margin of 0.1. Values within 0.000001 of
     // zero are snapped to 0 so rounding noise does not fall into the negative branch.
     var right = 1 - left - width;
     right = Math.Abs(right) < 0.000001 ? 0 : right;
     // A zero width forces the right margin to 0. A negative remainder, such as left 0.3 with
     // width 0.8, instead centres the plot with (1 - 0.8) / 2 = 0.1 on both sides.
     if (right >= 0) {
      plotArea.plotsMargin.left = left;
      plotArea.plotsMargin.right = width == 0 ? 0 : right;
     } else {
      var horizontal = (1 - width) / 2;
      plotArea.plotsMargin.left = horizontal;
      plotArea.plotsMargin.right = horizontal;
     }
     // The vertical margins follow the same rule: top plus height is checked against 1, and an
     // overflow centres the plot vertically.
     var bottom = 1 - top - height;
     bottom = Math.Abs(bottom) < 0.000001 ? 0 : bottom;
     if (bottom >= 0) {
      plotArea.plotsMargin.top = top;
      plotArea.plotsMargin.bottom = height == 0 ? 0 : bottom;
     } else {
      var vertical = (1 - height) / 2;
      plotArea.plotsMargin.top = vertical;
      plotArea.plotsMargin.bottom = vertical;
     }
     // When the first axis is a category axis, the bottom margin grows to make room for its
     // labels. It adds the measured label text height plus the label padding, each divided by
     // plotHeight.
     if (axes != null && axes.Count > 0 && axes[0].type == AxisType.category)
     {
      var textStyle = axes[0].textStyle;
      if (textStyle != null && textStyle.fontFamily != null && textStyle.fontSize != null)
      {
       // The font size was written with the current culture, so it is parsed with the same
       // culture. The measured height comes from the host's cell renderer for that font family and
       // size.
       var textHeight = ((ICellRenderer)this.host.aaj.kw).ct(textStyle.fontFamily, double.Parse(textStyle.fontSize, CultureInfo.CurrentCulture), false, false).jbc;
       plotArea.plotsMargin.bottom += textHeight / this.plotHeight;
      }
      var labelStyle = axes[0].labelStyle;
      if (labelStyle != null && labelStyle.padding != null)
      {
       // Sums the label's top and bottom padding values, passes the sum through MathUtil.h with
       // -1, and converts the result to a fraction of plotHeight like the text height above.
       var labelPadding = MathUtil.h(labelStyle.padding.top.value + labelStyle.padding.bottom.value, -1);
       plotArea.plotsMargin.bottom += labelPadding / this.plotHeight;
      }
     }
     // For chart types that AnchorHelper.aq accepts, a category axis that is not at the bottom
     // still reserves at least 0.1 of the height as bottom margin.
     if (AnchorHelper.aq(source.a.j) && axes.Count > 0 && axes[0] != null && axes[0].type == AxisType.category)
     {
      if (axes[0].position != AxisPosition.Bottom)
       plotArea.plotsMargin.bottom = Math.Max(plotArea.plotsMargin.bottom, 0.1);
     }
    } else
    {
     // Without manual layout the plot area uses fixed padding instead of fractional margins. The
     // padding object is also registered in the output's f list.
     plotArea.padding = this.BuildPlotAreaPadding(chartOutput, axes, hasTitle);
     chartOutput.f.Add(plotArea.padding);
    }
    config.plotAreas = new List<IPlotAreaOption>();
    config.plotAreas.Add(plotArea);
   }
   // The bar options are always set from the output's i and j values, even when no plot area was
   // built.
   config.bar = new _BarOption();
   config.bar.funnelType = chartOutput.i;
   config.bar.width = chartOutput.j;
   return config;
  }
  /// <summary>
  /// Padding rules. Left and right come from the output's a() pair and are set only when non-zero.
  /// A top padding of 10 is added only when there is no title, no u frame mode and neither the o
  /// nor the w flag. It drops to 0 when the first axis is at the bottom or a third axis is not.
  /// </summary>
  private IPaddingOption BuildPlotAreaPadding(ChartOutput chartOutput, List<IAxisOption> axes, bool hasTitle)
  {
   var hideTopPadding = chartOutput.o || chartOutput.w;
   var hasNoPlotFrame = chartOutput.u;
   var (left, right) = chartOutput.a();
   var padding = new _PaddingOption();
   if (right != 0) padding.right = new _ValueOption { type = ValueOptionType.@fixed, value = ChartOptionBuilder.ae(right, 1) };
   if (left != 0) padding.left = new _ValueOption { type = ValueOptionType.@fixed, value = ChartOptionBuilder.ae(left, 1) };
   if (!hasTitle && !hasNoPlotFrame && !hideTopPadding)
   {
    var top = 10d;
    var firstAxis = axes != null && axes.Count > 0 ? axes[0] : null;
    var thirdAxis = axes != null && axes.Count > 2 ? axes[2] : null;
    // For example, a first axis at the bottom gives a top padding of 0. So does a chart with three
    // or more axes whose third axis sits anywhere except the bottom.
    if ((firstAxis != null && firstAxis.position == AxisPosition.Bottom) || (thirdAxis != null && thirdAxis.position != AxisPosition.Bottom))
     top = 0;
    padding.top = new _ValueOption { type = ValueOptionType.@fixed, value = top };
   }
   // With the ae flag set, 10 of bottom padding is added unless the legend is at the bottom. A
   // title-less chart also gets a top padding of 10, which replaces any top value set above.
   if (((ChartViewModelBase)chartOutput).ae)
   {
    var settings = this.chart;
    if (settings == null || settings.q?.e != ExcelLegendPosition.Bottom)
     padding.bottom = new _ValueOption { type = ValueOptionType.@fixed, value = 10 };
    if (!hasTitle)
     padding.top = new _ValueOption { type = ValueOptionType.@fixed, value = 10 };
   }
   return padding;
  }
  private Orientation GetLegendOrientation(ExcelLegendPosition position)
  {
   var orientation = Orientation.Vertical;
   if (position == ExcelLegendPosition.Top || position == ExcelLegendPosition.Bottom) orientation = Orientation.Horizontal;
   return orientation;
  }
  /// <summary>
  /// Builds the legend text style from a font. A size of 0 becomes 10, and the size is multiplied
  /// by scale. Color and family are set only when non-empty. Bold takes precedence whenever it is
  /// set, Italic applies only without Bold, and everything else is Normal.
  /// </summary>
  private ITextStyleOption BuildLegendTextStyle(IFontFormat font, int scale)
  {
   ITextStyleOption style = new _LabelStyleOption();
   var color = AnchorHelper.y(font.Color, false, true, false);
   var name = font.Name;
   var size = font.Size == 0 ? 10 : font.Size;
   if (!string.IsNullOrEmpty(color)) style.color = color;
   if (!string.IsNullOrEmpty(name)) style.fontFamily = name;
   if (font.Bold && font.Italic)
    style.fontStyle = FontStyle.Bold;
   else if (!font.Bold && font.Italic)
    style.fontStyle = FontStyle.Italic;
   else if (font.Bold && !font.Italic)
    style.fontStyle = FontStyle.Bold;
   else
    style.fontStyle = FontStyle.Normal;
   // Only a positive size is written and registered in the output's g list. A negative size leaves
   // fontSize unset and the style unregistered.
   if (size > 0)
   {
    // double.ToString uses the current culture, so a size of 10.5 can become "10,5". Any code that
    // parses this text must use the same culture.
    style.fontSize = (size * scale).ToString() ?? "";
    output.g.Add(style);
   }
   return style;
  }
  /// <summary>
  /// The axis list is built in the order primary category, primary value, secondary category,
  /// secondary value. A secondary axis can instead be merged into its primary partner's plot list.
  /// A secondary axis that holds "plot1" is inserted at the front. When no axis models exist, the
  /// list comes back empty.
  /// </summary>
  private List<IAxisOption> BuildAxes(ChartOutput chartOutput, List<string> primaryPlots, List<string> secondaryPlots, int scale, bool mergeAxes, int? categoryCount)
  {
   var settings = chartOutput.h;
   var axisModels = settings.m;
   var axes = new List<IAxisOption>();
   bool primaryIsBar = IsBarGroup(settings, AxisGroup.Primary);
   bool secondaryIsBar = IsBarGroup(settings, AxisGroup.Secondary);
   // When exactly one group is a bar group, secondary axes pair with the opposite primary axis:
   // the secondary category axis with the primary value axis, and the reverse.
   bool barGroupsDiffer = primaryIsBar != secondaryIsBar;
   bool useDefaultAxes = chartOutput.o;
   bool reverseCategories = chartOutput.ad;
   bool alignToValueAxis = ((ChartViewModelBase)chartOutput).af;
   bool useLinearCategory = chartOutput.ag;
   bool isPareto = ((ChartViewModelBase)chartOutput).ah;
   bool primaryIsRadar = IsRadarGroup(settings, AxisGroup.Primary);
   bool secondaryIsRadar = IsRadarGroup(settings, AxisGroup.Secondary);
   bool primaryIsScatter = IsScatterGroup(settings, AxisGroup.Primary);
   bool secondaryIsScatter = IsScatterGroup(settings, AxisGroup.Secondary);
   bool primaryIsPadded = IsPaddedGroup(settings, AxisGroup.Primary);
   bool secondaryIsPadded = IsPaddedGroup(settings, AxisGroup.Secondary);
   // The percent-stacked flag for the primary group. It is reassigned for the secondary group
   // before the secondary axes are built.
   var percentStacked = chartOutput.c(AxisGroup.Primary);
   bool primaryIsStacked = IsStackedGroup(settings, AxisGroup.Primary);
   bool secondaryIsStacked = IsStackedGroup(settings, AxisGroup.Secondary);
   double angle;
   bool hasFillSeries = ChartOptionBuilder.aa(chartOutput.a);
   bool plot1IsSecondary;
   IAxisOption mergeTarget = null;
   if (axisModels != null)
   {
    var primaryCategory = axisModels.a(ExcelAxisType.Category, AxisGroup.Primary);
    var primaryValue = axisModels.a(ExcelAxisType.Value, AxisGroup.Primary);
    var secondaryCategory = axisModels.a(ExcelAxisType.Category, AxisGroup.Secondary);
    var secondaryValue = axisModels.a(ExcelAxisType.Value, AxisGroup.Secondary);
    IAxisOption primaryCategoryOption = null;
    IAxisOption primaryValueOption = null;
    IAxisOption secondaryCategoryOption = null;
    IAxisOption secondaryValueOption = null;
    if (primaryCategory != null)
    {
     // The category axis treats its scale as numeric only when its model's aa() is true.
     primaryCategoryOption = BuildAxis(primaryCategory, AxisType.category, primaryPlots, percentStacked, primaryCategory.aa(), scale, primaryIsBar, primaryIsPadded, reverseCategories, primaryIsStacked, secondaryIsStacked);
     primaryCategoryOption.labelTemplate = new List<string>() { ChartOptionBuilder.LabelTemplate };
     // In the ag or ah modes the category axis becomes linear without bounds, so the renderer
     // sizes it from the data. The non-short-circuit | gives the same result on these two bools.
     if (useLinearCategory | isPareto)
     {
      primaryCategoryOption.scale = new _ValueScaleOption() { type = ValueScaleType.linear };
      primaryCategoryOption.min = null;
      primaryCategoryOption.max = null;
     } else if (!reverseCategories && !primaryCategory.aa() && !AnchorHelper.bg(this.chart.j) && !primaryIsRadar)
     {
      primaryCategoryOption.scale = new _ValueScaleOption() { type = ValueScaleType.linear };
      if (!(primaryIsBar | primaryIsScatter) && !((ChartViewModelBase)chartOutput).j)
      {
       var primarySeries = this.chart.l.h(AxisGroup.Primary);
       var firstSeries = primarySeries.Count > 0 ? primarySeries[0] : null;
       if (primaryCategory.b)
       {
        // When the b flag is set, the points sit between ticks. For example, 4 points give a range
        // of 0.5..4.5. Math.Min keeps min at or below max when there is no series: both become
        // 0.5.
        var max = (firstSeries != null ? firstSeries.XValues.Length : 0) + 0.5;
        primaryCategoryOption.max = new _ValueOption { value = max, type = ValueOptionType.number };
        primaryCategoryOption.min = new _ValueOption { value = Math.Min(max, 0.5), type = ValueOptionType.number };
       } else
       {
        // When the b flag is off, the points sit on ticks, so 4 points give 1..4. A missing series
        // gives 0..0.
        var max = firstSeries != null ? firstSeries.XValues.Length : 0;
        primaryCategoryOption.max = new _ValueOption { value = max, type = ValueOptionType.number };
        primaryCategoryOption.min = new _ValueOption { value = Math.Min(max, 1), type = ValueOptionType.number };
       }
      }
     }
     // Padded groups with numeric categories get half a unit of padding at each end.
     if (primaryIsPadded && primaryCategory.aa())
      primaryCategoryOption.axisPadding = 0.5;
     if (primaryCategory.ch)
     {
      primaryCategoryOption.reversed = true;
     }
     // When fill series exist, the category bounds are widened outward by ChartOptionBuilder.al:
     // max by al(..., true) and min by al(..., false).
     if (hasFillSeries)
     {
      if (primaryCategoryOption.max != null)
       primaryCategoryOption.max.value += ChartOptionBuilder.al(this.output.a, true);
      if (primaryCategoryOption.min != null)
       primaryCategoryOption.min.value -= ChartOptionBuilder.al(this.output.a, false);
     }
     // The category axis is reversed when either the model's ch flag or the output's ad flag is
     // set.
     if (reverseCategories)
     {
      primaryCategoryOption.reversed = true;
     }
     axes.Add(primaryCategoryOption);
    } else if (useDefaultAxes)
    {
     // With no category model in the o mode, a plain bottom category axis is created so that the
     // primary plots still have one.
     axes.Add(new _AxisOption()
     {
      plots = primaryPlots,
      type = AxisType.category,
      position = AxisPosition.Bottom,
      labelTemplate = new List<string>() { ChartOptionBuilder.LabelTemplate }
     });
    }
    if (primaryValue != null)
    {
     // The value axis is always built with a numeric scale and without category padding.
     primaryValueOption = BuildAxis(primaryValue, AxisType.value, primaryPlots, percentStacked, true, scale, primaryIsBar, false, reverseCategories, primaryIsStacked, secondaryIsStacked);
     axes.Add(primaryValueOption);
     if (primaryCategory != null)
     {
      var categoryCrossing = primaryCategory.af();
      // For a time-scale category axis that crosses at a value, the value axis origin moves to
      // that crossing only when it lies inside the category min..max. Otherwise the origin is left
      // unset.
      if (primaryCategory.bd == CategoryType.TimeScale && primaryCategory.bt == AxisCrosses.Value)
      {
       if (primaryCategoryOption.min != null && primaryCategoryOption.max != null && primaryCategoryOption.min.value <= categoryCrossing && primaryCategoryOption.max.value >= categoryCrossing)
        primaryValueOption.origin = categoryCrossing;
      } else
      {
       // With the category model's cp flag, the category axis is placed by the value axis
       // crossing. Maximum puts it on the left, or on the Right when the value axis is reversed,
       // at the value max. Minimum is the mirror of that. Value uses the crossing, clamped to the
       // value range.
       if (primaryCategory.cp)
       {
        // A reversed value axis first gets ChartOptionBuilder.w applied to the category axis
        // option, before the positions below are chosen.
        if (primaryValue.ch) ChartOptionBuilder.w(primaryCategoryOption);
        var valueCrossing = primaryValue.af();
        if (primaryValue.bt == AxisCrosses.Maximum)
        {
         primaryCategoryOption.position = AxisPosition.left;
         if (primaryValue.ch) primaryCategoryOption.position = AxisPosition.Right;
         if (primaryValueOption.max != null)
          primaryCategoryOption.origin = primaryValueOption.max.value;
        } else if (primaryValue.bt == AxisCrosses.Minimum)
        {
         primaryCategoryOption.position = AxisPosition.Right;
         if (primaryValue.ch) primaryCategoryOption.position = AxisPosition.left;
         if (primaryValueOption.min != null)
          primaryCategoryOption.origin = primaryValueOption.min.value;
        } else if (primaryValue.bt == AxisCrosses.Value)
        {
         // The clamp keeps the origin inside the value bounds. For example, a crossing of 150 with
         // max 100 gives 100, and a crossing of -20 with min 0 gives 0.
         var origin = valueCrossing;
         if (primaryValueOption.min != null && origin < primaryValueOption.min.value)
          origin = primaryValueOption.min.value;
         if (primaryValueOption.max != null && origin > primaryValueOption.max.value)
          origin = primaryValueOption.max.value;
         primaryCategoryOption.origin = origin;
        } else if (primaryValue.bt == AxisCrosses.Automatic && primaryValue.bf == AxisCrossBetween.Between)
        {
         // Automatic crossing with the Between cross mode puts the category axis at 1.
         primaryCategoryOption.origin = 1;
        } else if (!alignToValueAxis && !primaryIsRadar && primaryCategory.bt != AxisCrosses.Value && primaryValueOption.min != null && primaryValueOption.max != null && primaryValueOption.min.value < 0 && primaryValueOption.max.value >= 0)
        {
         // Reached only when no branch above matched. A value range that spans zero, with min
         // below 0 and max at or above 0, puts the category axis at 0. This does not apply to
         // radar groups, to the af mode, or when the category crosses at a value.
         primaryCategoryOption.origin = 0;
        }
       }
       // With the value model's cp flag, the value axis is placed by the category crossing in the
       // mirror of the block above. A Value crossing is clamped to the category bounds.
       if (primaryValue.cp)
       {
        if (primaryCategory.ch) ChartOptionBuilder.w(primaryValueOption);
        if (primaryCategory.bt == AxisCrosses.Maximum)
        {
         primaryValueOption.position = AxisPosition.left;
         if (primaryCategory.ch) primaryValueOption.position = AxisPosition.Right;
        } else if (primaryCategory.bt == AxisCrosses.Minimum)
        {
         primaryValueOption.position = AxisPosition.Right;
         if (primaryCategory.ch) primaryValueOption.position = AxisPosition.left;
        } else if (primaryCategory.bt == AxisCrosses.Value)
        {
         var origin = categoryCrossing;
         if (primaryCategoryOption.min != null && origin < primaryCategoryOption.min.value)
          origin = primaryCategoryOption.min.value;
         if (primaryCategoryOption.max != null && origin > primaryCategoryOption.max.value)
          origin = primaryCategoryOption.max.value;
         primaryValueOption.origin = origin;
        }
        // This check runs after the branches above and can replace their result. For example,
        // Automatic crossing with Between sets an origin of 1, and a value range of -5..10 then
        // changes it to 0.
        if (!alignToValueAxis && !primaryIsRadar && primaryCategory.bt != AxisCrosses.Value && primaryValue.bt == AxisCrosses.Automatic && primaryValueOption != null && primaryValueOption.min != null && primaryValueOption.max != null && primaryValueOption.min.value < 0 && primaryValueOption.max.value >= 0)
        {
         primaryCategoryOption.origin = 0;
        }
        // When the category range spans zero and the category crossing is Automatic, the value
        // axis origin is set to 0, unless the value axis itself crosses at a value.
        if (primaryValue.bt != AxisCrosses.Value && primaryCategory.bt == AxisCrosses.Automatic && primaryCategoryOption != null && primaryCategoryOption.min != null && primaryCategoryOption.max != null && primaryCategoryOption.min.value < 0 && primaryCategoryOption.max.value >= 0)
        {
         primaryValueOption.origin = 0;
        }
       }
      }
     }
     if (primaryValue.ch)
     {
      primaryValueOption.reversed = true;
     }
     // In the af mode, the category axis moves to the Right, or to the left when the value axis is
     // reversed. This happens only when the value axis has a min bound.
     if (alignToValueAxis && primaryCategoryOption != null)
     {
      if (primaryValueOption?.min != null)
      {
       primaryCategoryOption.position = primaryValue.ch ? AxisPosition.left : AxisPosition.Right;
      }
     }
     // Radar groups shift the first value-label angle by -90 degrees. For example, 90 becomes 0.
     // When there is no angle, -90 is inserted. A null first angle leaves the list unchanged.
     if (primaryIsRadar)
     {
      if (primaryValueOption.labelAngle.Count > 0)
      {
       var firstAngle = primaryValueOption.labelAngle[0];
       if (firstAngle != null)
       {
        angle = firstAngle.Value;
        primaryValueOption.labelAngle.RemoveAt(0);
        primaryValueOption.labelAngle.Insert(0, angle - 90);
       }
      } else
      {
       angle = 0;
       primaryValueOption.labelAngle.Insert(0, angle - 90);
      }
      // The radar category axis takes the value axis's gridline style as its major grid, using
      // width 1 when the width is 0. Its range runs from 1 to the largest point count plus 1, so 6
      // points give 1..7.
      if (primaryCategoryOption != null)
      {
       var gridLine = ChartOptionBuilder.z(primaryValue.bv, false, true, false);
       if (gridLine != null)
       {
        primaryCategoryOption.majorGridStyle = new _StyleOption();
        primaryCategoryOption.majorGridStyle.stroke = gridLine.e;
        primaryCategoryOption.majorGridStyle.strokeWidth = gridLine.f == 0 ? 1 : gridLine.f;
        primaryCategoryOption.majorGridStyle.strokeDasharray = gridLine.h;
        chartOutput.f.Add(primaryCategoryOption.majorGridStyle);
        primaryCategoryOption.majorGrid = true;
       }
       var firstIndex = 1;
       primaryCategoryOption.min = new _ValueOption() { value = firstIndex, type = ValueOptionType.number };
       primaryCategoryOption.max = new _ValueOption() { value = GetMaxPointCount(this.output.a) + firstIndex, type = ValueOptionType.number };
      }
     }
     // A Sunburst value axis uses a percentage scale.
     if (primaryValue.cs.j == ChartType.Sunburst)
     {
      primaryValueOption.scale = new _ValueScaleOption() { type = ValueScaleType.percentage };
      primaryValueOption.percentage = true;
     }
    } else if (useDefaultAxes)
    {
     // With no value model in the o mode, a percentage value axis at the bottom is created for the
     // primary plots.
     axes.Add(new _AxisOption()
     {
      plots = primaryPlots,
      type = AxisType.value,
      position = AxisPosition.Bottom,
      scale = new _ValueScaleOption() { type = ValueScaleType.percentage },
      percentage = true
     });
    } else if (reverseCategories)
    {
     // With no value model and reversed categories, a plain value axis at the bottom is created
     // instead.
     axes.Add(new _AxisOption()
     {
      plots = primaryPlots,
      type = AxisType.value,
      position = AxisPosition.Bottom
     });
    }
    percentStacked = chartOutput.c(AxisGroup.Secondary);
    if (secondaryCategory != null)
    {
     // The secondary category axis normally pairs with the primary category axis, and with the
     // primary value axis when the bar groups differ.
     mergeTarget = primaryCategoryOption;
     if (barGroupsDiffer) mergeTarget = primaryValueOption;
     secondaryCategoryOption = BuildAxis(secondaryCategory, AxisType.category, secondaryPlots, percentStacked, secondaryCategory.aa(), scale, secondaryIsBar, secondaryIsPadded, false, primaryIsStacked, secondaryIsStacked);
     // Compares the models that play the same role in each group: the value model for a bar group,
     // the category model otherwise.
     var sameScale = ChartOptionBuilder.p(primaryIsBar ? primaryValue : primaryCategory, secondaryIsBar ? secondaryValue : secondaryCategory);
     secondaryCategoryOption.labelTemplate = new List<string>() { ChartOptionBuilder.LabelTemplate };
     // Merging is tried only when neither group is stacked, the scales match and a partner axis
     // exists. With mergeAxes, the secondary plots join the partner's plot list and the secondary
     // axis is not added. Without it, the secondary axis is added with the partner's bounds and
     // units assigned to it.
     if (!primaryIsStacked && !secondaryIsStacked && sameScale && mergeTarget != null)
     {
      if (!barGroupsDiffer && secondaryCategoryOption.position == AxisPosition.Bottom)
      {
       if (mergeAxes)
        mergeTarget.plots.AddRange(secondaryCategoryOption.plots);
       else
       {
        secondaryCategoryOption.max = mergeTarget.max;
        secondaryCategoryOption.min = mergeTarget.min;
        secondaryCategoryOption.majorUnit = mergeTarget.majorUnit;
        secondaryCategoryOption.minorUnit = mergeTarget.minorUnit;
        axes.Add(secondaryCategoryOption);
       }
      }
      else if (mergeTarget.position == AxisPosition.Bottom)
      {
       if (mergeAxes)
       {
        secondaryCategoryOption.plots.AddRange(mergeTarget.plots);
        mergeTarget.plots.AddRange(secondaryCategoryOption.plots);
       } else
       {
        secondaryCategoryOption.max = mergeTarget.max;
        secondaryCategoryOption.min = mergeTarget.min;
        secondaryCategoryOption.majorUnit = mergeTarget.majorUnit;
        secondaryCategoryOption.minorUnit = mergeTarget.minorUnit;
        axes.Add(secondaryCategoryOption);
       }
      }
     } else
     {
      // The unmerged path. It uses the same linear-scale rule as the primary category axis, but
      // takes the point count of the first secondary series. Its min is fixed at 0.5 or 1 without
      // Math.Min. For example, 4 points with the b flag give 0.5..4.5.
      if (!secondaryCategory.aa() && !AnchorHelper.bg(this.chart.j) && !secondaryIsRadar)
      {
       secondaryCategoryOption.scale = new _ValueScaleOption() { type = ValueScaleType.linear };
       if (!(secondaryIsBar | secondaryIsScatter))
       {
        var firstSeries = this.chart.l.h(AxisGroup.Secondary)[0];
        if (secondaryCategory.b)
        {
         secondaryCategoryOption.min = new _ValueOption { value = 0.5, type = ValueOptionType.number };
         double max = (firstSeries != null ? firstSeries.XValues.Length : 0) + 0.5;
         secondaryCategoryOption.max = new _ValueOption { value = max, type = ValueOptionType.number };
        } else
        {
         secondaryCategoryOption.min = new _ValueOption { value = 1, type = ValueOptionType.number };
         double max = firstSeries != null ? firstSeries.XValues.Length : 0;
         secondaryCategoryOption.max = new _ValueOption { value = max, type = ValueOptionType.number };
        }
       }
      }
      if (secondaryIsPadded && secondaryCategory.aa())
       secondaryCategoryOption.axisPadding = 0.5;
      // A secondary radar category axis always gets a major grid from its own line format, with
      // width 1 when the width is 0. Its range runs from 1 to the largest point count plus 1, as
      // on the primary side.
      if (secondaryIsRadar)
      {
       var gridLine = ChartOptionBuilder.z(((ChartFormatHolder)secondaryCategory).a, false, true, false);
       secondaryCategoryOption.majorGridStyle = new _StyleOption();
       secondaryCategoryOption.majorGridStyle.stroke = gridLine.e;
       secondaryCategoryOption.majorGridStyle.strokeWidth = gridLine.f == 0 ? 1 : gridLine.f;
       secondaryCategoryOption.majorGridStyle.strokeDasharray = gridLine.h;
       chartOutput.f.Add(secondaryCategoryOption.majorGridStyle);
       secondaryCategoryOption.majorGrid = true;
       secondaryCategoryOption.min = new _ValueOption() { value = 1, type = ValueOptionType.number };
       secondaryCategoryOption.max = new _ValueOption() { value = GetMaxPointCount(this.output.a) + 1, type = ValueOptionType.number };
      }
      if (hasFillSeries)
      {
       if (secondaryCategoryOption.max != null)
        secondaryCategoryOption.max.value += ChartOptionBuilder.al(this.output.a, true);
       if (secondaryCategoryOption.min != null)
        secondaryCategoryOption.min.value -= ChartOptionBuilder.al(this.output.a, false);
      }
      // An axis list that contains "plot1" is placed first in the axes, or first in a merged plot
      // list.
      plot1IsSecondary = secondaryPlots.IndexOf("plot1") > -1;
      // A separate axis is added when there is no partner, the positions differ, or the group is
      // radar. Otherwise the plots join the partner's list, with the secondary plots first when
      // they hold plot1. For example, [plot1] merged with [plot2] gives [plot1, plot2].
      if (mergeTarget == null || secondaryCategoryOption.position != mergeTarget.position || secondaryIsRadar)
      {
       if (plot1IsSecondary)
        axes.Insert(0, secondaryCategoryOption);
       else
        axes.Add(secondaryCategoryOption);
      } else if (plot1IsSecondary)
       {
        var plots = new List<string>();
        plots.AddRange(secondaryCategoryOption.plots);
        plots.AddRange(mergeTarget.plots);
        mergeTarget.plots = plots;
       } else
       {
        var plots = new List<string>();
        plots.AddRange(mergeTarget.plots);
        plots.AddRange(secondaryCategoryOption.plots);
        mergeTarget.plots = plots;
       }
      if (secondaryCategory.ch)
      {
       secondaryCategoryOption.reversed = true;
      }
     }
    } else if (isPareto && secondaryPlots.Count > 0)
    {
     // Pareto charts without a secondary category model get a linear bottom axis for the
     // cumulative plot. Its range is 0.5..count+0.5 only when categoryCount is positive, because a
     // null count compares false.
     secondaryCategoryOption = new _AxisOption()
     {
      plots = secondaryPlots,
      type = AxisType.category,
      position = AxisPosition.Bottom,
      scale = new _ValueScaleOption() { type = ValueScaleType.linear },
      labelTemplate = new List<string>() { ChartOptionBuilder.LabelTemplate }
     };
     if (categoryCount > 0)
     {
      var count = categoryCount.Value;
      secondaryCategoryOption.min = new _ValueOption { value = 0.5, type = ValueOptionType.number };
      secondaryCategoryOption.max = new _ValueOption { value = count + 0.5, type = ValueOptionType.number };
     }
     axes.Add(secondaryCategoryOption);
    }
    if (secondaryValue != null)
    {
     // crossingModel is the primary model that the secondary value axis is compared against. It
     // swaps together with mergeTarget when the bar groups differ.
     var crossingModel = primaryValue;
     mergeTarget = primaryValueOption;
     if (barGroupsDiffer)
     {
      mergeTarget = primaryCategoryOption;
      crossingModel = primaryCategory;
     }
     secondaryValueOption = BuildAxis(secondaryValue, AxisType.value, secondaryPlots, percentStacked, true, scale, secondaryIsBar, false, false, primaryIsStacked, secondaryIsStacked);
     // On Pareto charts the gridlines move from the primary value axis to the secondary one, so
     // only one set is drawn.
     if (isPareto && primaryValueOption != null)
     {
      secondaryValueOption.majorGrid = primaryValueOption.majorGrid;
      secondaryValueOption.majorGridStyle = primaryValueOption.majorGridStyle;
      primaryValueOption.majorGrid = false;
      primaryValueOption.majorGridStyle = null;
     }
     // When the scales match and crossingModel's bh flag is set, the partner's max is raised to
     // the larger of the two maxima. For example, 80 and 120 give 120.
     if (ChartOptionBuilder.p(primaryIsBar ? primaryCategory : primaryValue, secondaryIsBar ? secondaryCategory : secondaryValue) && mergeTarget != null)
     {
      if (mergeTarget.max != null && secondaryValueOption.max != null && crossingModel.bh)
      {
       var max = Math.Max(mergeTarget.max.value, secondaryValueOption.max.value);
       mergeTarget.max.value = max;
      }
      // This if/else has no braces. The inner mergeAxes test already has its own else, so the
      // following else belongs to this position test. The merge and copy rules are the same as for
      // the secondary category axis.
      if (secondaryValueOption.position == AxisPosition.Bottom)
       if (mergeAxes)
        mergeTarget.plots.AddRange(secondaryValueOption.plots);
       else
       {
        secondaryValueOption.max = mergeTarget.max;
        secondaryValueOption.min = mergeTarget.min;
        secondaryValueOption.majorUnit = mergeTarget.majorUnit;
        secondaryValueOption.minorUnit = mergeTarget.minorUnit;
        axes.Add(secondaryValueOption);
       }
      else if (mergeTarget.position == AxisPosition.Bottom)
       if (mergeAxes)
       {
        secondaryValueOption.plots.AddRange(mergeTarget.plots);
        mergeTarget.plots.AddRange(secondaryValueOption.plots);
       } else
       {
        secondaryValueOption.max = mergeTarget.max;
        secondaryValueOption.min = mergeTarget.min;
        secondaryValueOption.majorUnit = mergeTarget.majorUnit;
        secondaryValueOption.minorUnit = mergeTarget.minorUnit;
        axes.Add(secondaryValueOption);
       }
     } else
     {
      // When the scales do not match, the crossings are handled as on the primary side. Unlike the
      // primary side, a Value crossing here is not clamped to the opposite axis bounds.
      if (secondaryCategory != null)
      {
       var categoryCrossing = secondaryCategory != null ? secondaryCategory.af() : 0;
       if (secondaryCategory.bd == CategoryType.TimeScale && secondaryCategory.bt == AxisCrosses.Value)
       {
        if (secondaryCategoryOption.min != null && secondaryCategoryOption.min.value <= categoryCrossing && secondaryCategoryOption.max.value >= categoryCrossing)
         secondaryValueOption.origin = categoryCrossing;
       } else
       {
        var valueCrossing = secondaryValue.af();
        if (secondaryCategory.cp)
        {
         if (secondaryValue.ch) ChartOptionBuilder.w(secondaryCategoryOption);
         if (secondaryValue.bt == AxisCrosses.Maximum)
         {
          secondaryCategoryOption.position = AxisPosition.left;
          if (secondaryValue.ch) secondaryCategoryOption.position = AxisPosition.Right;
          if (secondaryValueOption.max != null)
           secondaryCategoryOption.origin = secondaryValueOption.max.value;
         } else if (secondaryValue.bt == AxisCrosses.Minimum)
         {
          secondaryCategoryOption.position = AxisPosition.Right;
          if (secondaryValue.ch) secondaryCategoryOption.position = AxisPosition.left;
          if (secondaryValueOption.min != null)
           secondaryCategoryOption.origin = secondaryValueOption.min.value;
         } else if (secondaryValue.bt == AxisCrosses.Value)
         {
          secondaryCategoryOption.origin = valueCrossing;
         } else if (secondaryValue.bt == AxisCrosses.Automatic && primaryValue != null && primaryValue.bf == AxisCrossBetween.Between)
         {
          secondaryCategoryOption.origin = 1;
         }
        }
        if (secondaryValue.cp)
        {
         if (secondaryCategory.ch) ChartOptionBuilder.w(secondaryValueOption);
         if (secondaryCategory.bt == AxisCrosses.Maximum)
         {
          secondaryValueOption.position = AxisPosition.left;
          if (secondaryCategory.ch) secondaryValueOption.position = AxisPosition.Right;
         } else if (secondaryCategory.bt == AxisCrosses.Minimum)
         {
          secondaryValueOption.position = AxisPosition.Right;
          if (secondaryCategory.ch) secondaryValueOption.position = AxisPosition.left;
         } else if (secondaryCategory.bt == AxisCrosses.Value)
         {
          secondaryValueOption.origin = categoryCrossing;
         }
        }
       }
      }
      // A secondary radar value axis drops its grid. It takes the primary category axis's first
      // label angle minus 90 degrees, or -90 when there is none.
      if (secondaryIsRadar)
      {
       secondaryValueOption.majorGrid = false;
       var categoryAngle = primaryCategoryOption != null && primaryCategoryOption.labelAngle.Count > 0 ? primaryCategoryOption.labelAngle[0].Value : 0;
       angle = categoryAngle;
       if (secondaryValueOption.labelAngle.Count > 0)
        secondaryValueOption.labelAngle.RemoveAt(0);
       secondaryValueOption.labelAngle.Insert(0, angle - 90);
      }
      plot1IsSecondary = secondaryPlots.IndexOf("plot1") > -1;
      // Merging into the partner happens only at the same non-bottom position and only when both
      // groups are radar or neither is. Otherwise the axis is added as a separate entry, at the
      // front when it holds plot1.
      if (mergeTarget != null && secondaryValueOption.position == mergeTarget.position && secondaryValueOption.position != AxisPosition.Bottom && secondaryIsRadar == primaryIsRadar)
      {
       if (plot1IsSecondary)
       {
        var plots = new List<string>();
        plots.AddRange(secondaryValueOption.plots);
        plots.AddRange(mergeTarget.plots);
        mergeTarget.plots = plots;
       } else
       {
        var plots = new List<string>();
        plots.AddRange(mergeTarget.plots);
        plots.AddRange(secondaryValueOption.plots);
        mergeTarget.plots = plots;
       }
      } else if (plot1IsSecondary)
       axes.Insert(0, secondaryValueOption);
      else
       axes.Add(secondaryValueOption);
      if (secondaryValue.ch)
      {
       secondaryValueOption.reversed = true;
      }
     }
    }
    if (secondaryIsRadar && secondaryCategory != null)
    {
     // The axes are sorted by their first plot name, with the value axis placed before the
     // category axis for the same plot. The comparison is ordinal over strings, so "plot10" sorts
     // before "plot2".
     axes.Sort((first, second) =>
     {
      int order = first.plots[0].CompareTo(second.plots[0]);
      if (order == 0) order = first.type == AxisType.value ? -1 : 1;
      return order;
     });
     // After sorting, only the first category axis that does not serve plot1 is moved to the
     // bottom.
     foreach (var axis in axes)
     {
      if (axis.type == AxisType.category && !axis.plots.Contains("plot1"))
      {
       axis.position = AxisPosition.Bottom;
       break;
      }
     }
    }
   }
   return axes;
  }
  /// <summary>
  /// Counts points only for series whose type AnchorHelper.aq accepts. It uses XValues when
  /// present, else Values, else 0, and returns the largest count. For example, series of 5 X values
  /// and 7 values give 7. No matching series gives 0.
  /// </summary>
  private int GetMaxPointCount(List<ChartSeries> seriesList)
  {
   int count;
   int maxCount = 0;
   foreach (ChartSeries series in seriesList) {
    if (AnchorHelper.aq(series.ChartType)) {
     if (series.XValues != null && series.XValues.Length != 0) {
      count = series.XValues.Length;
     } else if (series.Values != null && series.Values.Length != 0) {
      count = series.Values.Length;
     } else {
      count = 0;
     }
     maxCount = Math.Max(maxCount, count);
    }
   }
   return maxCount;
  }
  /// <summary>
  /// Builds one axis option from its model. It sets ticks, title, grids, label padding and
  /// position, format rules, display units, date or numeric units, interval plugins, padding,
  /// bounds, log or percent scale, text and line styles and label angles, in that order. The final
  /// blocks clear bounds and override anything set earlier.
  /// </summary>
  private IAxisOption BuildAxis(AxisModel axis, AxisType type, List<string> plots, bool percentStacked, bool numericScale, int scale, bool isBar, bool addPadding, bool reverseCategories, bool primaryStacked, bool secondaryStacked)
  {
   IAxisOption option = new _AxisOption();
   option.plots = plots;
   option.type = type;
   // The axis number format is used as the initial label format. It is replaced below when a
   // display unit or percent scale applies.
   option.format = new _FormatOption() { value = axis.cj.d };
   // The map covers only the four tick-mark values. Any other value makes the dictionary indexer
   // throw KeyNotFoundException.
   option.majorTicks = TickMarkMap[axis.cm];
   option.minorTicks = TickMarkMap[axis.cn];
   option.position = ChartOptionBuilder.a(axis);
   option.majorGrid = axis.ca;
   option.minorGrid = axis.cb;
   // Base tick lengths are 3 for major and 2 for minor ticks. Cross ticks extend both ways, so
   // they double to 6 and 4.
   option.majorTickSize = 3;
   option.minorTickSize = 2;
   if (option.majorTicks == TickMark.cross)
    option.majorTickSize *= 2;
   if (option.minorTicks == TickMark.cross)
    option.minorTickSize *= 2;
   var chartType = axis.cs.j;
   // For chart types that AnchorHelper.ai or aq accepts, only primary-group axes get automatic
   // overlap handling for labels.
   if (AnchorHelper.ai(chartType) || AnchorHelper.aq(chartType))
   {
    if (axis.d == AxisGroup.Primary) option.overlappingLabels = OverlappingLabels.Auto;
   }
   if (axis.cc)
   {
    // Title text comes from bs.j after conversion by ChartOptionBuilder.f when that text is
    // non-empty. Otherwise it comes from bs.aem. A hidden title is set to an empty string rather
    // than left null.
    option.title = !string.IsNullOrEmpty(axis.bs.j) ? ChartOptionBuilder.f(axis.bs.j) : axis.bs.aem;
    option.titleStyle = this.BuildAxisTitleStyle(axis, false, scale, true, false);
   } else
   {
    option.title = "";
   }
   // Each grid style is null when the axis has no gridlines of that kind. In that case no grid
   // style is assigned, and the renderer uses its own default.
   var majorGridStyle = this.ToStyleOption(ChartOptionBuilder.z(GetGridLineFormat(axis, axis.ce, true), false, true, false));
   var minorGridStyle = this.ToStyleOption(ChartOptionBuilder.z(GetGridLineFormat(axis, axis.cf, false), false, true, false));
   if (majorGridStyle != null)
    option.majorGridStyle = majorGridStyle;
   if (minorGridStyle != null)
    option.minorGridStyle = minorGridStyle;
   var isStock = AnchorHelper.bg(axis.cs.j);
   var isValueAxis = type == AxisType.value;
   var isPercent = isValueAxis && percentStacked;
   var hasFillSeries = ChartOptionBuilder.aa(this.output.a);
   var clearAutoBounds = axis.cs.l.hx_;
   // All four sides are created before any is replaced, so later readers of padding.top.value and
   // padding.bottom.value always find an object. The padding is registered in the output's f list
   // before its sides are replaced. Because the same padding object is held, the new sides are
   // part of the registered object.
   option.labelStyle = new _LabelStyleOption();
   option.labelStyle.padding = new _PaddingOption();
   option.labelStyle.padding.left = new _ValueOption();
   option.labelStyle.padding.right = new _ValueOption();
   option.labelStyle.padding.top = new _ValueOption();
   option.labelStyle.padding.bottom = new _ValueOption();
   this.output.f.Add(option.labelStyle.padding);
   // A 5-unit gap is placed on the sides facing across the axis. A horizontal category axis gets
   // top and bottom, and a value axis gets left and right. Bar or reversed layouts swap these,
   // because the axes turn sideways.
   if (type == AxisType.category)
   {
    if (!isBar && !reverseCategories)
    {
     option.labelStyle.padding.bottom = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
     option.labelStyle.padding.top = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
    } else
    {
     option.labelStyle.padding.left = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
     option.labelStyle.padding.right = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
    }
   } else
   {
    if (!isBar && !reverseCategories)
    {
     option.labelStyle.padding.left = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
     option.labelStyle.padding.right = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
    } else
    {
     option.labelStyle.padding.bottom = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
     option.labelStyle.padding.top = new _ValueOption() { type = ValueOptionType.@fixed, value = 5 };
    }
   }
   // Label position rules. A non-value-scale category axis whose be passes ChartOptionBuilder.o
   // puts labels at the bottom. NextToAxis leaves the renderer default. Every other case is mapped
   // through TickLabelPositionMap.
   if (!isValueAxis && axis.bd != CategoryType.ValueScale && ChartOptionBuilder.o(axis.be))
   {
    option.labels = AxisPosition.Bottom;
   } else if (axis.ci == TickLabelPosition.NextToAxis)
   {
    option.labels = null;
   } else
   {
    option.labels = TickLabelPositionMap[axis.ci];
   }
   if (axis.cj.d != "General")
   {
    // Operator precedence groups this as (as or au chart type) | (value axis && not a type
    // AnchorHelper.k accepts), because && binds tighter than |. Number-format rules are built only
    // for those cases.
    if ((AnchorHelper.@as(chartType) || AnchorHelper.au(chartType)) | isValueAxis && !AnchorHelper.k(chartType)) {
     option.rules = ChartOptionBuilder.bp((Worksheet)this.host, axis.cj.d);
    }
   }
   if (axis.bw != DisplayUnit.None)
   {
    if (axis.bz) {
     option.unitLabel = ChartOptionBuilder.ad(axis, scale);
    }
    var displayUnitValue = axis.ak(axis.bw);
    option.format = new _FormatOption() { value = "{formatter:" + axis.cj.d + ",displayUnitValue:" + displayUnitValue + "}" };
   }
   var isDateAxis = axis.ad();
   // The major time unit is bo when the bl flag is set and br otherwise. The minor unit likewise
   // uses bo when bn is set and bq otherwise.
   var majorTimeUnit = !axis.bl ? axis.br : axis.bo;
   var minorTimeUnit = !axis.bn ? axis.bq : axis.bo;
   if (isDateAxis)
   {
    // Enum.Parse needs the mapped text to be an exact DateMode member name. A time unit missing
    // from TimeUnitDateModes throws before parsing.
    if (!axis.bl || !axis.bn)
     option.dateMode = (DateMode)Enum.Parse(typeof(DateMode), TimeUnitDateModes[axis.bo]);
    // Major units are set only when bl is off. The value bk is used with the mapped date mode, and
    // overlapping labels are switched to automatic.
    if (!axis.bl)
    {
     option.majorUnit = new _AxisUnitOption { value = axis.bk, dateMode = (DateMode)Enum.Parse(typeof(DateMode), TimeUnitDateModes[majorTimeUnit]) };
     option.overlappingLabels = OverlappingLabels.Auto;
    }
    if (!axis.bn)
     option.minorUnit = new _AxisUnitOption { value = axis.bm, dateMode = (DateMode)Enum.Parse(typeof(DateMode), TimeUnitDateModes[minorTimeUnit]) };
   } else if (numericScale)
   {
    // A numeric scale uses bk and bm as plain numbers without a date mode, under the same bl and
    // bn rules.
    if (!axis.bl)
    {
     option.majorUnit = new _AxisUnitOption { value = axis.bk };
     option.overlappingLabels = OverlappingLabels.Auto;
    }
    if (!axis.bn)
     option.minorUnit = new _AxisUnitOption { value = axis.bm };
   }
   if (option.type == AxisType.category
    && axis.b
   )
   {
    double labelSpacing = axis.co;
    // Label spacing above 1 applies only to text category axes, meaning axes that are not numeric
    // or date and whose chart type is accepted by neither as nor bg.
    if (!AnchorHelper.@as(chartType) && !AnchorHelper.bg(chartType) && labelSpacing > 1 && !(numericScale | isDateAxis))
    {
     if (axis.cm != ExcelTickMark.None && axis.bl)
     {
      // When the bl flag is set, the major unit becomes the spacing. If a unit already exists, it
      // is multiplied by the spacing instead, so a unit of 2 with spacing 3 gives 6. Axes without
      // major ticks are left as they are.
      double majorUnit = labelSpacing;
      if (option.majorUnit != null && option.majorUnit.value != null)
       majorUnit = option.majorUnit.value.Value * axis.co;
      option.majorUnit = new _AxisUnitOption { value = majorUnit };
     }
     if (axis.cn != ExcelTickMark.None && axis.bn)
     {
      double minorUnit = labelSpacing;
      if (option.minorUnit != null && option.minorUnit.value != null)
       minorUnit = option.minorUnit.value.Value * axis.co;
      option.minorUnit = new _AxisUnitOption { value = minorUnit };
     }
    }
   }
   // Primary axes with a CategoryScale category type always use a linear scale.
   if (axis.d == AxisGroup.Primary && axis.bc == CategoryType.CategoryScale)
    option.scale = new _ValueScaleOption() { type = ValueScaleType.linear };
   // Axes that are neither cl nor aa get the interval plugin, which receives the label interval
   // ck. The plugin then takes over tick spacing, so the axis's own units are reset below.
   if (!axis.cl && !axis.aa())
   {
    var plugin = new _ConfigPluginOption();
    plugin.name = "ExcelIntervalHiddenAxis";
    plugin.type = "Axis";
    var intervals = new _ExcelIntervalHiddenAxisPluginOption();
    intervals.labelInterval = axis.ck;
    plugin.arguments = intervals;
    option.plugins = new List<IConfigPluginOption>();
    option.plugins.Add(plugin);
    option.overlappingLabels = OverlappingLabels.Auto;
    // With a major grid but no minor grid, the grid and the major unit move to the minor slot and
    // the major unit becomes 1. When no unit existed, the spacing co is used both as the minor
    // unit and as the plugin's major interval.
    if (axis.ca && !axis.cb && !axis.cl) {
      option.minorGrid = option.majorGrid;
      option.majorGrid = false;
      option.minorGridStyle = option.majorGridStyle;
      option.majorGridStyle = null;
      option.minorUnit = option.majorUnit;
      option.majorUnit = new _AxisUnitOption { value = 1 };
      if (option.minorUnit == null) {
       option.minorUnit = new _AxisUnitOption { value = axis.co };
       intervals.majorTickInterval = axis.co;
      }
    }
    else {
     // Otherwise each interval defaults to ck, unless its unit flag is off. In that case the
     // interval is the unit times co, so bk 2 with co 3 gives 6. Both axis units are then fixed at
     // 1.
     var majorInterval = axis.ck;
     var minorInterval = axis.ck;
     if (!axis.bl) {
      majorInterval = axis.bk * axis.co;
     }
     if (!axis.bn) {
      minorInterval = axis.bm * axis.co;
     }
     intervals.majorTickInterval = majorInterval;
     intervals.minorTickInterval = minorInterval;
     option.majorUnit = new _AxisUnitOption { value = 1 };
     option.minorUnit = new _AxisUnitOption { value = 1 };
    }
   }
   if (addPadding)
   {
    // Date axes are padded by 43200000 times the day count of the major unit. Days give 43,200,000
    // and Months give 1,296,000,000. Other axes get 0.5 only when ab() is true.
    if (isDateAxis)
     option.axisPadding = 43200000d * TimeUnitDays[majorTimeUnit];
    else if (axis.ab())
     option.axisPadding = 0.5;
   }
   var isStockValueAxis = isValueAxis && isStock;
   var isKValueAxis = isValueAxis && AnchorHelper.k(axis.cs.j);
   var isPValueAxis = isValueAxis && AnchorHelper.p(axis.cs.j);
   var isRadar = AnchorHelper.aq(axis.cs.j);
   // Value axes of types that AnchorHelper.bg accepts always use the model's bg and bi as max and
   // min.
   if (isStockValueAxis)
   {
    option.max = new _ValueOption { value = axis.bg, type = ValueOptionType.number };
    option.min = new _ValueOption { value = axis.bi, type = ValueOptionType.number };
   } else if (isPValueAxis || isKValueAxis)
   {
    // Value axes of types that p or k accept take the computed range from ChartOptionBuilder.bf
    // when bh or bj is set, and the model's bg or bi otherwise. Only the model values are
    // converted for date axes.
    var range = ChartOptionBuilder.bf(axis);
    var max = axis.bh ? range.d : axis.bg;
    var min = axis.bj ? range.c : axis.bi;
    if (isDateAxis)
    {
     if (!axis.bh) max = auq.i(DateConversion.b(max));
     if (!axis.bj) min = auq.i(DateConversion.b(min));
    }
    option.max = new _ValueOption { value = max, type = ValueOptionType.number };
    option.min = new _ValueOption { value = min, type = ValueOptionType.number };
   } else
   {
    // Otherwise the bounds are fixed when bh or bj is off, or always on a numeric non-percent
    // axis. When fill series exist, a bound whose bh or bj flag is set is removed again.
    var forceBounds = numericScale && !isPercent;
    if (!axis.bh || forceBounds)
    {
     var max = axis.bg;
     if (isDateAxis)
      max = auq.i(DateConversion.b(max));
     option.max = new _ValueOption { value = max, type = ValueOptionType.number };
    }
    if (hasFillSeries && axis.bh && option.max != null)
    {
     option.max = null;
    }
    if (!axis.bj || forceBounds)
    {
     var min = axis.bi;
     if (isDateAxis)
      min = auq.i(DateConversion.b(min));
     option.min = new _ValueOption { value = min, type = ValueOptionType.number };
    }
    if (hasFillSeries && axis.bj && option.min != null)
    {
     option.min = null;
    }
   }
   // A log scale uses base cd, and drops the bounds whose bh or bj flag is set. It requires a
   // non-percent axis, the ChartOptionBuilder.n test and the Between cross mode.
   if (!isPercent && ChartOptionBuilder.n(isValueAxis, chartType) && axis.bf == AxisCrossBetween.Between)
   {
    option.scale = new _ValueScaleOption() { type = ValueScaleType.log };
    option.logBase = axis.cd;
    if (axis.bh)
     option.max = null;
    if (axis.bj)
     option.min = null;
   }
   // Percent-stacked value axes take their range from ChartOptionBuilder.ak. They use a percentage
   // scale and show a 0% format when a format exists or cj.e is set.
   if (isPercent && numericScale)
   {
    var range = ChartOptionBuilder.ak(axis);
    option.min = new _ValueOption { value = range.c, type = ValueOptionType.number };
    option.max = new _ValueOption { value = range.d, type = ValueOptionType.number };
    if (!string.IsNullOrEmpty(option.format.value) || axis.cj.e) {
     option.format = new _FormatOption { value = "0%" };
    }
    option.scale = new _ValueScaleOption() { type = ValueScaleType.percentage };
    option.percentage = true;
   }
   // Labels are right-aligned. The size falls back to 10 and is multiplied by scale. The style is
   // registered only when the axis has a font.
   option.textStyle = new _TextStyleOption();
   option.textStyle.alignment = HAlign.Right;
   var font = axis.cj.c;
   if (font != null)
   {
    option.textStyle.color = AnchorHelper.y(font.Color, false, true, false);
    option.textStyle.fontFamily = font.Name;
    if (font.Size > 0)
     option.textStyle.fontSize = (font.Size * scale).ToString() ?? "";
    else
     option.textStyle.fontSize = (10 * scale).ToString() ?? "";
    this.output.g.Add(option.textStyle);
   }
   var axisLine = ChartOptionBuilder.z(((ChartFormatHolder)axis).a, false, true, false);
   if (axisLine != null)
   {
    var useLightLine = false;
    // Primary axes of types that p accepts, and secondary axes of types that m accepts, draw a
    // visible value axis line with an automatic color in the fixed #d8d8d8 color at width 0.75.
    // Their ticks keep the real line color.
    if ((axis.c == AxisGroup.Primary && AnchorHelper.p(chartType)) || (axis.c == AxisGroup.Secondary && AnchorHelper.m(chartType)))
    {
     useLightLine = isValueAxis && ((ChartFormatHolder)axis).a.Line.Visible && ChartOptionBuilder2.UsesAutomaticLineColor(axis);
    }
    var lineColor = ChartOptionBuilder.r(((ChartFormatHolder)axis).a.Line.Color, false, true, false);
    option.lineStyle = new _StyleOption();
    option.lineStyle.stroke = new _CssColorOption { color = useLightLine ? "#d8d8d8" : lineColor };
    // Line and tick widths fall back to 1 when the format width is 0 or less.
    option.lineStyle.strokeWidth = useLightLine ? 0.75 : (axisLine.f > 0 ? axisLine.f : 1);
    option.lineStyle.strokeDasharray = axisLine.h;
    option.majorTickStyle = new _StyleOption()
    {
     stroke = new _CssColorOption { color = lineColor },
     strokeWidth = axisLine.f > 0 ? axisLine.f : 1
    };
    option.minorTickStyle = new _StyleOption()
    {
     stroke = new _CssColorOption { color = lineColor },
     strokeWidth = axisLine.f > 0 ? axisLine.f : 1
    };
    // Radar axes hide the axis line with a width of 0 but keep their tick styles.
    if (isRadar)
    {
     option.lineStyle.strokeWidth = 0;
    }
    this.output.f.Add(option.lineStyle);
    this.output.f.Add(option.majorTickStyle);
    this.output.f.Add(option.minorTickStyle);
   }
   // A fill behind the axis is set only when the axis format's fill converts to a color.
   var fill = ChartOptionBuilder.br(axis.bv.Fill, false, true, false, false);
   if (fill != null)
   {
    option.style = new _StyleOption();
    option.style.fill = fill;
   }
   option.labelAngle = new List<double?>();
   // Rotate90 maps to 90 and Rotate270 to -89.99. The horizontal, vertical and stacked directions
   // add no angle. RotateAll adds the custom angle g only when cj.i is set, and maps -90 to -89.99
   // as well.
   if (axis.cj.h != TextDirection.RotateAll)
   {
    switch (axis.cj.h)
    {
     case TextDirection.Horizontal:
     case TextDirection.Vertical:
     case TextDirection.Stacked:
      break;
     case TextDirection.Rotate90:
      option.labelAngle.Add(90);
      break;
     case TextDirection.Rotate270:
      option.labelAngle.Add(-89.99);
      break;
    }
   }
   else if (axis.cj.i)
   {
    var customAngle = axis.cj.g;
    if (customAngle == -90) {
     customAngle = -89.99;
    }
    option.labelAngle.Add(customAngle);
   }
   // These last clearings override every bound set above. The bh and bj bounds are dropped when
   // the series format requests it. Sunburst axes lose both bounds and sit at the bottom. Category
   // axes of a stacked group never keep bounds.
   if (clearAutoBounds && axis.bh && option.max != null)
   {
    option.max = null;
   }
   if (clearAutoBounds && axis.bj && option.min != null)
   {
    option.min = null;
   }
   if (axis.cs.j == ChartType.Sunburst)
   {
    option.position = AxisPosition.Bottom;
    option.max = null;
    option.min = null;
   }
   if ((axis.c == AxisGroup.Primary && option.type == AxisType.category && primaryStacked)
    || (axis.c == AxisGroup.Secondary && option.type == AxisType.category && secondaryStacked)
   )
   {
    option.max = null;
    option.min = null;
   }
   return option;
  }
  /// <summary>
  /// A font size of 0 or less falls back to 10, and the result is multiplied by scale. inverse,
  /// useTheme and withAlpha affect only the color conversion. Every style is registered in the
  /// output's g list.
  /// </summary>
  private ILabelStyleOption BuildAxisTitleStyle(AxisModel axis, bool inverse, int scale, bool useTheme, bool withAlpha = false)
  {
   var style = new _LabelStyleOption();
   var fontSize = ((axis.bs.b.Size <= 0 ? 10d : axis.bs.b.Size) * scale).ToString() ?? "";
   ((_BaseTextStyleOption)style).color = AnchorHelper.y(axis.bs.b.Color, inverse, useTheme, withAlpha);
   ((_BaseTextStyleOption)style).fontFamily = axis.bs.b.Name;
   ((_BaseTextStyleOption)style).fontSize = fontSize;
   this.output.g.Add(style);
   return style;
  }
  /// <summary>
  /// Returns null for a null stroke, so callers can skip the assignment. Width is copied only when
  /// positive, and color only when present.
  /// </summary>
  private IStyleOption ToStyleOption(StrokeStyleInfo stroke)
  {
   IStyleOption style = null;
   if (stroke != null)
   {
    style = new _StyleOption();
    if (stroke.f > 0)
     style.strokeWidth = stroke.f;
    if (stroke.e != null)
     style.stroke = stroke.e;
    style.strokeDasharray = stroke.h;
    this.output.f.Add(style);
    return style;
   }
   return null;
  }
  /// <summary>
  /// Passes whether the axis line color type is Automatic to the model's au method and returns its
  /// result.
  /// </summary>
  private static bool UsesAutomaticLineColor(AxisModel axis)
  {
   return axis.au(((ChartFormatHolder)axis).a.Line.Color.ColorType == SolidColorType.Automatic);
  }
  private static bool HasDefaultGridlines(AxisModel axis, bool major)
  {
   return axis.av(major);
  }
  /// <summary>
  /// Returns true when the chart type itself passes the predicate. For a chart type of None, it
  /// returns true only when every series in the group passes, which is true for an empty group. In
  /// every other case it returns false.
  /// </summary>
  private static bool AllSeriesMatch(ChartSettings settings, AxisGroup group, Func<ChartType, bool> predicate)
  {
   if (predicate(settings.j)) return true;
   if (settings.j == ChartType.None)
   {
    var seriesList = settings.l.h(group);
    var matches = true;
    foreach (var series in seriesList)
    {
     if (!predicate(series.ChartType))
     {
      matches = false;
      break;
     }
    }
    return matches;
   }
   return false;
  }
  /// <summary>
  /// Each of these group helpers applies a different AnchorHelper predicate through AllSeriesMatch.
  /// </summary>
  private static bool IsBarGroup(ChartSettings settings, AxisGroup group) { return AllSeriesMatch(settings, group, AnchorHelper.ae); }
  private static bool IsPaddedGroup(ChartSettings settings, AxisGroup group) { return AllSeriesMatch(settings, group, AnchorHelper.am); }
  private static bool IsRadarGroup(ChartSettings settings, AxisGroup group) { return AllSeriesMatch(settings, group, AnchorHelper.aq); }
  private static bool IsScatterGroup(ChartSettings settings, AxisGroup group) { return AllSeriesMatch(settings, group, AnchorHelper.af); }
  private static bool IsStackedGroup(ChartSettings settings, AxisGroup group) { return AllSeriesMatch(settings, group, AnchorHelper.ak); }
  /// <summary>
  /// Returns null when the chart has no title object. Styling is applied only when the title text
  /// is non-empty, so an empty title yields a header with just an empty title.
  /// </summary>
  private IHeaderOption BuildHeader(fbt source, int scale)
  {
   var title = this.chart.o;
   if (title == null) return null;
   IHeaderOption header = new _HeaderOption();
   header.title = this.GetTitleText(source, title);
   if (!string.IsNullOrEmpty(header.title))
   {
    header.textStyle = new _TextStyleOption();
    header.textStyle.color = AnchorHelper.y(((ewx)title).b.Color, false, true, false);
    header.textStyle.fontFamily = ((ewx)title).b.Name;
    if (((ewx)title).b.Italic)
     header.textStyle.fontStyle = FontStyle.Italic;
    if (((ewx)title).b.Bold)
     header.textStyle.fontWeight = "Bold";
    double fontSize = 0;
    bool hasExplicitSize = false;
    // Size precedence: the first run's explicit size wins, then the first paragraph's explicit
    // size, then the title font's explicit size. For example, a run without a size under a
    // 14-point paragraph gives 14.
    var paragraphs = title.k.TextRange.Paragraphs;
    if (paragraphs != null && paragraphs.Count > 0)
    {
     var runs = title.k.TextRange.Paragraphs[0].Runs;
     if (runs != null && runs.Count > 0 && ((eyr)runs[0].Font).bbf(eyq.Size, false))
     {
      fontSize = runs[0].Font.Size;
      hasExplicitSize = true;
     } else if (((eyr)paragraphs[0].Font).bbf(eyq.Size, false))
     {
      fontSize = paragraphs[0].Font.Size;
      hasExplicitSize = true;
     }
    }
    if (!hasExplicitSize && ((eyr)((ewx)title).b).bbf(eyq.Size, false))
     fontSize = ((ewx)title).b.Size;
    // A size that is still 0 or less falls back to the title's aen value before scale is applied.
    fontSize = fontSize > 0 ? fontSize : title.aen;
    header.textStyle.fontSize = (fontSize * scale).ToString() ?? "";
    this.output.g.Add(header.textStyle);
    header.style = new _StyleOption();
    // The fill is always assigned, even when the color converts to empty. A border width is scaled
    // by ae when positive and falls back to 1 otherwise.
    header.style.fill = new _CssColorOption { color = ChartOptionBuilder.r(title.c.Fill.Color, false, true, false) };
    var border = ChartOptionBuilder.z(title.c, false, true, false);
    if (border != null)
    {
     header.style.strokeWidth = border.f > 0 ? ChartOptionBuilder.ae(border.f, scale) : 1;
     string borderColor = ChartOptionBuilder.r(title.c.Line.Color, false, true, false);
     header.style.stroke = new _CssColorOption { color = borderColor };
     header.style.strokeDasharray = border.h;
     this.output.f.Add(header.style);
    }
   }
   return header;
  }
  /// <summary>
  /// Explicit title text j takes priority. Otherwise, when there is exactly one series whose type
  /// is accepted by none of o, j and l, that series' name is used. Failing that, or when the name
  /// is null, the default text aem is used.
  /// </summary>
  private string GetTitleText(fbt source, eww title)
  {
   if (!string.IsNullOrEmpty(title.j)) return title.j;
   string text = null;
   if (this.output.a.Count == 1 && !AnchorHelper.o(output.a[0].ChartType) && !AnchorHelper.j(output.a[0].ChartType) && !AnchorHelper.l(this.output.a[0].ChartType)) {
    text = output.a[0].Name;
   }
   if (text == null) text = title.aem;
   return text;
  }
  private IStyleOption BuildChartStyle(ewd area, bool inverse, bool useTheme, bool withAlpha = false)
  {
   IStyleOption style = new _StyleOption();
   var format = ((ChartFormatHolder)area).a;
   // A missing chart-area format leaves the style without a fill.
   if (format != null) style.fill = ChartOptionBuilder.br(format.Fill, inverse, useTheme, withAlpha, false);
   return style;
  }
  /// <summary>
  /// The style is registered in the output's g list only when the font size is positive. A missing
  /// font yields an empty style.
  /// </summary>
  private ITextStyleOption BuildChartTextStyle(ewd area, bool inverse, int scale, bool useTheme, bool withAlpha = false)
  {
   ITextStyleOption style = new _TextStyleOption();
   var font = area.b;
   if (font != null)
   {
    style.color = AnchorHelper.y(font.Color, inverse, useTheme, withAlpha);
    style.fontFamily = font.Name;
    if (font.Size > 0)
    {
     style.fontSize = (font.Size * scale).ToString() ?? "";
     output.g.Add(style);
    }
   }
   return style;
  }
  private IDataOption BuildPlotData(ChartOutput chartOutput, ChartConfigBuilder builder, IDrawingHost host, object[] primaryValues, object[] secondaryValues)
  {
   // The builder's SecondaryLabel becomes the data set name, so each plot's data set can be told
   // apart.
   return BuildSeriesData(chartOutput, builder.Series, host, builder.SecondaryLabel, primaryValues, secondaryValues);
  }
  /// <summary>
  /// For a first series of a type that AnchorHelper.o accepts, the points come from its
  /// MultiLevelData. Otherwise FillDataValues builds them. In the b or j modes, points on an aa
  /// category axis are then sorted in place, keyed by the first series' field name, or "x" by
  /// default.
  /// </summary>
  private IDataOption BuildSeriesData(ChartOutput chartOutput, List<ChartSeries> seriesList, IDrawingHost host, string name, object[] primaryValues, object[] secondaryValues)
  {
   var settings = chartOutput.h;
   var points = new List<object>();
   if (seriesList != null && seriesList.Count > 0 && seriesList[0] != null && AnchorHelper.o(seriesList[0].ChartType)) {
    points = seriesList[0].MultiLevelData.f();
   }
   else {
    this.FillDataValues(settings, seriesList, points, host, primaryValues, secondaryValues);
   }
   _DataOption data;
   if (points != null && points.Count > 0)
   {
    var categoryAxis = settings.m.a(ExcelAxisType.Category, AxisGroup.Primary);
    if (((ChartViewModelBase)chartOutput).b || ((ChartViewModelBase)chartOutput).j)
    {
     if (categoryAxis != null && categoryAxis.aa())
     {
      var sortKey = "x";
      if (seriesList != null && seriesList.Count > 0)
      {
       sortKey = ChartOptionBuilder.g(seriesList[0]);
      }
      // Sorts the whole range, from index 0 to points.Count - 1, using the key chosen above.
      ChartOptionBuilder.c(points, 0, points.Count - 1, sortKey);
     }
    }
   }
   data = new _DataOption() { values = points, name = name };
   // The date format is chosen from the chart's own first series, not from seriesList. The chart
   // must have at least one series for "date" to apply.
   if (settings.l.b > 0 && settings.l[0].XValuesAreDates) {
    data.dateFormats = new List<string>() { "date" };
   }
   else {
    data.dateFormats = new List<string>() { "General" };
   }
   return data;
  }
  /// <summary>
  /// With the ah flag set, bins are taken from the first histogram series through az and then ba.
  /// The cumulative set is built from the histogram set and stays empty when the histogram set is.
  /// Without the flag, only az bins are used. Both paths read Series[0] of the first builder.
  /// </summary>
  private static List<IDataOption> BuildHistogramData(ChartOutput chartOutput)
  {
   var result = new List<IDataOption>();
   var builders = chartOutput.e();
   if (((ChartViewModelBase)chartOutput).ah)
   {
    var histogram = builders[0];
    var pareto = builders[1];
    var bins = ChartOptionBuilder.ba(ChartOptionBuilder.az(histogram.Series[0]));
    var histogramData = BuildBinData(histogram, bins);
    if (((List<object>)histogramData.values).Count > 0)
     result.Add(histogramData);
    var paretoData = BuildParetoData(pareto, histogramData, histogram.ValueField);
    if (((List<object>)paretoData.values).Count > 0)
     result.Add(paretoData);
   } else
   {
    var bins = ChartOptionBuilder.az(builders[0].Series[0]);
    var histogramData = BuildBinData(builders[0], bins);
    if (((List<object>)histogramData.values).Count > 0)
     result.Add(histogramData);
   }
   return result;
  }
  /// <summary>
  /// Returns an empty data set for a null series or zero bins. A null bins list is computed from
  /// the series first. Each bin becomes one point whose value is bin.p. The same label also serves
  /// as the category name, and the category field is built from the label and bin index.
  /// </summary>
  private static IDataOption BuildBinData(ChartConfigBuilder builder, List<BinRange> bins)
  {
   var series = builder.Series[0];
   if (series == null)
    return CreateData(builder.SecondaryLabel, new List<object>());
   if (bins == null) bins = ChartOptionBuilder.az(series);
   if (bins.Count == 0)
    return CreateData(builder.SecondaryLabel, new List<object>());
   var points = new List<object>();
   // A series without a name is called Series plus its 1-based index. For example, SeriesIndex 0
   // gives "Series1".
   string seriesName = series.Name ?? $"Series{series.SeriesIndex + 1}";
   for (var index = 0; index < bins.Count; index++)
   {
    var bin = bins[index];
    var label = ChartOptionBuilder.bd(series, bin);
    var category = ChartOptionBuilder.ca(label, index, false, false) as string;
    var detail = ChartOptionBuilder.ca(seriesName, series.SeriesIndex, false, false) as string;
    points.Add(new Dictionary<string, object>()
    {
     { builder.ValueField, bin.p },
     { "label", label },
     { builder.CategoryField, category },
     { builder.DetailField, detail },
     { ChartOptionBuilder.SeriesName, seriesName },
     { ChartOptionBuilder.CategoryName, label }
    });
   }
   return CreateData(builder.SecondaryLabel, points);
  }
  /// <summary>
  /// Turns per-point values into cumulative fractions of the total. For example, 6, 3 and 1 give
  /// 0.6, 0.9 and 1.0. An empty source or a total of 0 or less gives an empty data set. Values are
  /// read with the invariant culture.
  /// </summary>
  private static IDataOption BuildParetoData(ChartConfigBuilder builder, IDataOption source, string valueKey)
  {
   var points = new List<object>();
   if (source == null || ((List<object>)source.values).Count == 0) return CreateData(builder.SecondaryLabel, points);
   double total = 0;
   foreach (var item in (List<object>)source.values)
    total += Convert.ToDouble(((Dictionary<string, object>)item)[valueKey], CultureInfo.InvariantCulture);
   if (total <= 0)
    return CreateData(builder.SecondaryLabel, points);
   var series = builder.Series[0];
   // The name and detail come from the builder's own first series, so the cumulative points group
   // under that series.
   var seriesName = ChartOptionBuilder.k(series, false);
   var detail = ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false) as string;
   double runningTotal = 0;
   for (int index = 0; index < ((List<object>)source.values).Count; index++)
   {
    var point = (Dictionary<string, object>)((List<object>)source.values)[index];
    runningTotal += Convert.ToDouble(point[valueKey], CultureInfo.InvariantCulture);
    var label = point["label"];
    var category = point[ChartOptionBuilder.CategoryName];
    points.Add(new Dictionary<string, object>()
    {
     { builder.ValueField, runningTotal / total },
     { "label", label },
     { builder.CategoryField, ChartOptionBuilder.ca(label, index, false, true) as string },
     { builder.DetailField, detail },
     { ChartOptionBuilder.SeriesName, seriesName },
     { ChartOptionBuilder.CategoryName, category }
    });
   }
   return CreateData(builder.SecondaryLabel, points);
  }
  /// <summary>
  /// Every data set created here uses the "General" date format.
  /// </summary>
  private static _DataOption CreateData(string name, List<object> values)
  {
   return new _DataOption() { name = name, values = values, dateFormats = new List<string>() { "General" } };
  }
  /// <summary>
  /// Stock chart types take a separate path, with one point per date that gathers the series
  /// values. Other types get one point per value, or one per bucket for categorical bins. Their
  /// categories are chosen from shared group categories, the series' own X values, or the passed
  /// category values.
  /// </summary>
  private void FillDataValues(ChartSettings settings, List<ChartSeries> seriesList, List<object> points, IDrawingHost host, object[] primaryValues, object[] secondaryValues)
  {
   bool isDateAxis = false;
   bool isBetweenTicks = false;
   bool distinctCategories = false;
   bool zeroBlanks = settings.ab == DisplayBlanksAs.Zero;
   ChartType chartType;
   object[] categories;
   object[] labels;
   double?[] values;
   if (settings != null && settings.m != null)
   {
    var categoryAxis = settings.m.a(ExcelAxisType.Category, AxisGroup.Primary);
    if (categoryAxis != null)
    {
     isDateAxis = categoryAxis.ad();
     isBetweenTicks = categoryAxis.ab();
     distinctCategories = categoryAxis.ac();
    }
   }
   chartType = settings != null ? settings.j : ChartType.None;
   if (AnchorHelper.bg(chartType))
   {
    // StockFields assigns a field to each series by position, so the series order must match the
    // field order. More series than fields would index past the array.
    var fields = StockFields[chartType];
    var stock = new ckn();
    for (var index = 0; index < seriesList.Count; index++)
    {
     var series = seriesList[index];
     var field = fields[index];
     categories = series.XValues;
     values = series.Values;
     // Only the first series supplies the dates, which are converted when its X values are dates.
     // The other series contribute only their values.
     if (stock.a == null)
     {
      stock.a = new object[categories.Length];
      if (series.XValuesAreDates)
      {
       for (var i = 0; i < categories.Length; i++)
        stock.a[i] = DateConversion.b((double)categories[i]);
      }
      else
      {
       for (var i = 0; i < categories.Length; i++)
        stock.a[i] = categories[i];
      }
     }
     stock[field] = values;
    }
    int count = stock.a != null ? stock.a.Length : 0;
    for (int index = 0; index < count; index++)
    {
     var point = new Dictionary<string, object>();
     var date = ChartOptionBuilder.aj(stock.a[index], true, host, false, zeroBlanks);
     point.Add("date", date);
     point.Add("label", date);
     point.Add("high", stock["high"][index]);
     point.Add("low", stock["low"][index]);
     point.Add("close", stock["close"][index]);
     // Open and volume are added only for stock types whose field list includes them, so HLC
     // points carry just date, label, high, low and close.
     if (stock["open"] != null)
      point.Add("open", stock["open"][index]);
     if (stock["volume"] != null)
      point.Add("volume", stock["volume"][index]);
     points.Add(point);
    }
    return;
   }
   object[] sharedCategories = null;
   bool allPie = true;
   // True only when every series' override type is one of the eight pie or doughnut types, which
   // includes the case of an empty list. It decides how pie points choose their category field in
   // BuildDataPoint.
   foreach (var series in seriesList)
   {
    ChartType seriesType = series.ChartTypeOverride;
    if (seriesType != ChartType.Pie && seriesType != ChartType.Pie3D && seriesType != ChartType.PieExploded && seriesType != ChartType.PieExploded3D &&
     seriesType != ChartType.PieOfPie && seriesType != ChartType.BarOfPie && seriesType != ChartType.Doughnut && seriesType != ChartType.DoughnutExploded)
    {
     allPie = false;
     break;
    }
   }
   // Shared categories are recomputed for this series list unless the chart type passes ah, j or
   // au. In that case the fields keep whatever they held before.
   if (seriesList.Count > 0 && !AnchorHelper.ah(this.chart.j) && !AnchorHelper.j(this.chart.j) && !AnchorHelper.au(this.chart.j))
   {
    this.ComputeSharedCategories(seriesList);
   }
   foreach (var series in seriesList)
   {
    // The dictionary indexer requires every series to have a builder. The builder supplies the
    // field names for its points.
    var builder = this.output.ah[series];
    // Series with values use the shared group categories when available and their own XValues
    // otherwise. Value-less series use the category values passed in for their axis group.
    if (!series.HasNoValues())
    {
     object[] groupCategories = (series.AxisGroup == AxisGroup.Primary ? primaryCategories : secondaryCategories);
     categories = groupCategories != null ? groupCategories : series.XValues;
    }
    else
     categories = series.AxisGroup == AxisGroup.Primary ? primaryValues : secondaryValues;
    // Series of types that AnchorHelper.ae accepts and that have no X ranges share the categories
    // of the first such series, so they line up on the same categories.
    if (AnchorHelper.ae(series.ChartType) && (series.XValueRanges == null || series.XValueRanges.Count == 0))
    {
     if (sharedCategories == null) sharedCategories = categories;
     else
      categories = sharedCategories;
    }
    // Names are attached only for as or au types whose series has no values. They are then taken
    // from XValues.
    bool useNames = (AnchorHelper.@as(series.ChartType) || AnchorHelper.au(series.ChartType)) && series.HasNoValues();
    object[] names = null;
    if (useNames)
     names = series.XValues;
    values = series.Values;
    double?[] bubbleSizes = null;
    if (AnchorHelper.au(series.ChartType))
     bubbleSizes = series.BubbleSizes;
    settings.m.a(ExcelAxisType.Category, series.AxisGroup);
    // Labels are cloned after the first date conversion. On a date axis, the categories are then
    // re-read through GetXValues(true), so labels and categories can differ. Array.Clone is
    // shallow.
    if (series.XValuesAreDates)
    {
     categories = ChartOptionBuilder.q(categories);
     labels = (object[])categories?.Clone();
     if (isDateAxis)
     {
      categories = series.GetXValues(true);
      categories = ChartOptionBuilder.q(categories);
     }
    }
    else
    {
     labels = (object[])categories?.Clone();
    }
    int valueCount = values != null ? values.Length : 0;
    // Distinct category keys are used only when the axis asks for them and the series type is
    // accepted by neither as nor n.
    bool useDistinct = distinctCategories && !AnchorHelper.@as(series.ChartType) && !AnchorHelper.n(series.ChartType);
    bool isCategoricalBins = AnchorHelper.l(series.ChartType) && series.BinsType == BinsType.BinsTypeCategorical;
    // Categorical bins emit one point per bucket, reading the value at the bucket's f index. The
    // value is then replaced by the bucket's g, or by 0 when h is false.
    if (isCategoricalBins)
    {
     var buckets = ChartOptionBuilder.ax(series);
     for (var index = 0; index < buckets.Count; index++)
     {
      var bucket = buckets[index];
      var valueIndex = bucket.f;
      var point = this.BuildDataPoint(series.ChartType, series.Name, series.SeriesIndex, labels, categories, values, valueIndex, index, builder.CategoryField, builder.ValueField, builder.DetailField, names, host, allPie, isDateAxis, isBetweenTicks, useDistinct, zeroBlanks);
      if (point != null) {
       point[builder.ValueField] = bucket.h ? bucket.g : 0;
       points.Add(point);
      }
     }
    } else
    {
     for (var index = 0; index < valueCount; index++)
     {
      var point = this.BuildDataPoint(series.ChartType, series.Name, series.SeriesIndex, labels, categories, values, index, index, builder.CategoryField, builder.ValueField, builder.DetailField, names, host, allPie, isDateAxis, isBetweenTicks, useDistinct, zeroBlanks);
      if (point != null) {
       // Bubble sizes are read at the same index as the value, so each point carries its own size.
       if (bubbleSizes != null && bubbleSizes.Length != 0) {
        point.Add("bubbleSizeField", bubbleSizes[index]);
       }
       points.Add(point);
      }
     }
    }
   }
  }
  /// <summary>
  /// Builds one data point. Pie types treat a null value as 0 and use its absolute value, so -5
  /// becomes 5. Types that AnchorHelper.ar accepts also treat null as 0. Pie points are keyed by
  /// series or first category and use the category for detail. Other points are keyed by category
  /// and use the series name for detail.
  /// </summary>
  private Dictionary<string, object> BuildDataPoint(ChartType chartType, string seriesName, int seriesIndex, object[] labels, object[] categories, double?[] values, int valueIndex, int pointIndex, string categoryField, string valueField, string detailField, object[] names, IDrawingHost host, bool allPie, bool isDateAxis, bool isBetweenTicks, bool useDistinct, bool zeroBlanks)
  {
   var point = new Dictionary<string, object>();
   var value = values[valueIndex];
   var isPie = AnchorHelper.ai(chartType);
   var isBar = AnchorHelper.ae(chartType);
   var blankAsZero = AnchorHelper.ar(chartType);
   if (isPie)
   {
    if (value == null) {
     value = 0;
    }
    value = Math.Abs(value.Value);
   }
   if (blankAsZero)
   {
    if (value == null)
     value = 0;
   }
   point.Add(valueField, ChartOptionBuilder.aj(value, false, host, false, zeroBlanks));
   if (isPie)
   {
    object category, label;
    // In mixed combo charts, pie points use the first category combined with the point index as
    // their category key. Otherwise they use the series name combined with the series index.
    if (!allPie && chart.j == ChartType.None)
    {
     var firstCategory = this.GetCategoryValue(categories, 0, host, isBar, false, zeroBlanks);
     point.Add(categoryField, ChartOptionBuilder.ca(firstCategory, valueIndex, isDateAxis | isBetweenTicks, useDistinct));
    } else
    {
     point.Add(categoryField, ChartOptionBuilder.ca(seriesName, seriesIndex, isDateAxis | isBetweenTicks, useDistinct));
    }
    category = this.GetCategoryValue(categories, valueIndex, host, isBar, false, zeroBlanks);
    label = this.GetCategoryValue(labels, valueIndex, host, isBar, false, zeroBlanks);
    point[ChartOptionBuilder.SeriesName] = "" + (seriesName ?? $"Series{seriesIndex + 1}");
    // Error values in labels are replaced by their error text before they are stored.
    if (label is CalcError)
    {
     var error = (CalcError)label;
     label = ErrorText.a(error);
    }
    point[ChartOptionBuilder.CategoryName] = "" + label;
    // Detail keys are made distinct when the chart has exactly one series or when distinct
    // categories are requested.
    point[detailField] = ChartOptionBuilder.ca(category, valueIndex, false, chart.l.b == 1 | useDistinct);
    point["label"] = $"{label}";
   } else
   {
    var category = this.GetCategoryValue(categories, valueIndex, host, isBar, isDateAxis, zeroBlanks);
    var label = this.GetCategoryValue(labels, valueIndex, host, isBar, isDateAxis, zeroBlanks);
    if (label is CalcError)
    {
     var error = (CalcError)label;
     label = ErrorText.a(error);
    }
    point.Add("label", label);
    point[ChartOptionBuilder.SeriesName] = "" + (seriesName ?? $"Series{seriesIndex + 1}");
    point[ChartOptionBuilder.CategoryName] = label;
    // Types that AnchorHelper.l accepts key categories by pointIndex, which is the bucket position
    // for categorical bins. Other types key them by valueIndex, and date or between-tick axes are
    // flagged to ca.
    point[categoryField] = AnchorHelper.l(chartType) ? ChartOptionBuilder.ca(category, pointIndex, false, useDistinct) : ChartOptionBuilder.ca(category, valueIndex, isDateAxis | isBetweenTicks, useDistinct);
    point[detailField] = ChartOptionBuilder.ca(seriesName, seriesIndex, false, false);
    // The name uses the same valueIndex as the value, so names must be at least as long as values.
    if (names != null) point["name"] = $"{names[valueIndex]}";
   }
   return point;
  }
  /// <summary>
  /// Returns null for an index outside a supplied array, without any conversion. With no array, it
  /// returns a 1-based position, as text when useTextIndex is set and the chart type fails
  /// AnchorHelper.j. For example, index 2 gives "3" or 3.
  /// </summary>
  private object GetCategoryValue(object[] items, int index, IDrawingHost host, bool useTextIndex, bool isDateAxis, bool zeroBlanks)
  {
   object value = null;
   if (items != null)
   {
    if (index < 0 || index >= items.Length)
    {
     return value;
    }
    value = items[index];
   } else if (useTextIndex && !AnchorHelper.j(this.chart.j))
   {
    value = "" + (index + 1);
   } else
   {
    value = index + 1;
   }
   // Values that MathUtil.ag accepts are converted with the host culture, and a null result
   // becomes an empty string. Every path then goes through ChartOptionBuilder.aj.
   if (MathUtil.ag(value))
    value = MathUtil.aj(value, host.aaj.Culture) ?? string.Empty;
   return ChartOptionBuilder.aj(value, false, host, isDateAxis, zeroBlanks);
  }
  /// <summary>
  /// One plot per builder, in builder order. Each call also updates the two legend flags.
  /// </summary>
  private List<IPlotOption> BuildPlots(List<ChartConfigBuilder> builders)
  {
   var plots = new List<IPlotOption>();
   foreach (var builder in builders)
   {
    var plot = this.BuildPlot(builder);
    plots.Add(plot);
   }
   return plots;
  }
  private IPlotOption BuildPlot(ChartConfigBuilder builder)
  {
   var plot = new _PlotOption();
   // Drops the first five characters of ValueField, so a nine-character field keeps its last four.
   // A field shorter than five characters would make Substring throw ArgumentOutOfRangeException.
   if (!builder.n) plot.data = builder.ValueField.Substring(5);
   plot.name = builder.GroupField;
   plot.type = builder.PlotTypeName;
   plot.encodings = builder.BuildPlotEncodings();
   plot.config = builder.BuildPlotConfig();
   // Flags are OR-accumulated, so once any builder sets one it stays set for the rest of the
   // build.
   this.usesDefaultColorField |= builder.UsesDefaultColorField;
   this.hasEmptySeriesName |= builder.HasEmptySeriesName;
   return plot;
  }
  private void ComputeSharedCategories(List<ChartSeries> seriesList)
  {
   var primarySeries = new List<ChartSeries>();
   var secondarySeries = new List<ChartSeries>();
   for (int index = 0; index < seriesList.Count; index++)
   {
    // Any series whose group is not Primary is counted as secondary.
    if (seriesList[index].AxisGroup == AxisGroup.Primary)
     primarySeries.Add(seriesList[index]);
    else
     secondarySeries.Add(seriesList[index]);
   }
   this.primaryCategories = this.GetSharedCategories(primarySeries);
   this.secondaryCategories = this.GetSharedCategories(secondarySeries);
  }
  /// <summary>
  /// Collects colors group by group, in group order. A Sunburst or TreeMap group returns right
  /// after its first series. A Radar group that is followed by another group adds one transparent
  /// color per series of that next group, on top of the colors that the next iteration then adds
  /// for it.
  /// </summary>
  private List<IColorOption> BuildColors(Tuple<List<ckh>, Dictionary<string, List<ChartSeries>>> groups)
  {
   var groupInfos = groups.Item1;
   var seriesByGroup = groups.Item2;
   var colors = new List<IColorOption>();
   for (int index = 0; index < groupInfos.Count; index++)
   {
    string groupName = groupInfos[index].a;
    ChartTypeInfo typeInfo = groupInfos[index].b;
    foreach (var series in seriesByGroup[groupName])
    {
     this.AddSeriesColors(colors, series, typeInfo);
     // filling color needs only once
     if (typeInfo.q == "Sunburst" || typeInfo.q == "TreeMap") {
      // The early return skips all later groups and series.
      return colors;
     }
    }
    if (index + 1 < groupInfos.Count && groupInfos[index + 1] != null && typeInfo.q == "Radar") {
     groupName = groupInfos[index + 1].a;
     foreach (var series in seriesByGroup[groupName])
     {
      colors.Add(new _CssColorOption { color = "transparent" });
     }
    }
   }
   return colors;
  }
  private void AddSeriesColors(List<IColorOption> colors, ChartSeries series, ChartTypeInfo typeInfo)
  {
   string colorText = null;
   IColorOption color = null;
   // Series colors are chosen by the type name q. Line uses the line color. Radar uses the fill
   // when z is set, the marker when aa is set, and the line otherwise. Scatter uses the fill when
   // v is set and the marker otherwise. Unknown names add nothing.
   if (typeInfo.q == "Line") colorText = series.GetLineColorText(false, true, false);
   else if (typeInfo.q == "Radar")
   {
    if (typeInfo.z)
     color = ChartOptionBuilder.br(series.Format.Fill, false, true, false, true);
    else if (typeInfo.aa)
     color = new _CssColorOption { color = series.GetMarkerColorText(false, true, false) };
    else
     colorText = series.GetLineColorText(false, true, false);
   } else if (typeInfo.q == "Bar" || typeInfo.q == "Area")
   {
    if (typeInfo.w)
    {
     // With the w flag set, per-point colors replace the whole list collected so far, including
     // the colors of earlier series.
     var pointColors = this.GetPointColors(series, false, true, false);
     colors.Clear();
     colors.AddRange(pointColors);
    } else
     color = ChartOptionBuilder.br(series.Format.Fill, false, true, false, true);
   } else if (typeInfo.q == "Scatter")
   {
    if (typeInfo.v)
     color = ChartOptionBuilder.br(series.Format.Fill, false, true, false, true);
    else
     color = new _CssColorOption { color = series.GetMarkerColorText(false, true, false) };
   } else if (typeInfo.q == "Sunburst" || typeInfo.q == "TreeMap")
   {
    // Each leaf index is mapped through MultiLevelData.ic_ to a data point, whose fill is written
    // at that position. Existing entries are overwritten, and the list grows when it is too short.
    // Missing data points leave their slot unchanged.
    var dataPoints = series.DataPoints;
    var indexes = series.MultiLevelData.e();
    for (int index = 0; index < indexes.Count; index++)
    {
     var dataPoint = dataPoints[series.MultiLevelData.ic_[indexes[index]].e];
     if (dataPoint != null)
     {
      IColorOption pointColor = ChartOptionBuilder.br(dataPoint.r.Fill, false, false, false, true);
      if (colors.Count > index)
       colors[index] = pointColor;
      else
       colors.Add(pointColor);
     }
    }
   }
   // Empty color text and null colors add nothing, so the list can be shorter than the number of
   // series.
   if (!string.IsNullOrEmpty(colorText))
   {
    colors.Add(new _CssColorOption { color = colorText });
   }
   if (color != null) colors.Add(color);
  }
  /// <summary>
  /// Null point colors are skipped, so the result can hold fewer entries than the dataPoints count
  /// a.
  /// </summary>
  private List<IColorOption> GetPointColors(ChartSeries series, bool inverse, bool useTheme, bool withAlpha = false)
  {
   var dataPoints = series.DataPoints;
   int count = dataPoints.a;
   var colors = new List<IColorOption>();
   for (var index = 0; index < count; index++)
   {
    IColorOption color = ChartOptionBuilder.br(dataPoints.e(index).r.Fill, inverse, useTheme, withAlpha, true);
    if (color != null) colors.Add(color);
   }
   return colors;
  }
  /// <summary>
  /// Returns null for fewer than two series. Series are visited in IndexOverride order. The first
  /// series that has values sets the longest array, and each later series may replace it with
  /// longer X values. A mismatch makes the current longest array the result. For example, 3
  /// categories followed by 5 different ones gives those 5.
  /// </summary>
  private object[] GetSharedCategories(List<ChartSeries> seriesList)
  {
   object[] shared = null;
   if (seriesList.Count > 1)
   {
    object[] longest = null;
    seriesList = seriesList.OrderBy(series => series.IndexOverride).ToList();
    foreach (var series in seriesList)
    {
     if (longest == null)
     {
      if (!series.HasNoValues() && series.Values != null)
      {
       longest = series.XValues;
      }
     } else
     {
      bool bothNumeric = false;
      // Series of types that AnchorHelper.as accepts count as matching when both category arrays
      // pass AnchorHelper.v, even when their values differ.
      if (AnchorHelper.@as(series.ChartType))
      {
       bool longestNumeric = AnchorHelper.v(longest, true);
       bool seriesNumeric = AnchorHelper.v(series.XValues, true);
       bothNumeric = longestNumeric & seriesNumeric;
      }
      // Series without values always count as matching.
      var matches = series.HasNoValues() || ChartOptionBuilder.ah(longest, series.XValues);
      if (series.XValues.Length > longest.Length)
       longest = series.XValues;
      if (!(matches || bothNumeric))
       shared = longest;
     }
    }
   }
   return shared;
  }
  /// <summary>
  /// Always returns three entries. When ChartOptionBuilder.l accepts the first series fill, each
  /// entry comes from one of Chart.f formats 0 to 2, using a fixed fallback color whenever that
  /// format's fill also passes l. Otherwise the given color is used three times.
  /// </summary>
  private List<IPaletteItemOption> BuildPalette(IColorOption color)
  {
   var palette = new List<IPaletteItemOption>();
   if (ChartOptionBuilder.l(Chart.l[0].Format.Fill))
   {
    var defaultColors = new[] { "#4472c4", "#ed7d31", "#a5a5a5" };
    var formats = Chart.f;
    for (var index = 0; index < defaultColors.Length; index++)
    {
     var fill = formats[index].b.Fill;
     palette.Add(new _PaletteItemOption
     {
      color = new _CssColorOption { color = ChartOptionBuilder.l(fill) ? defaultColors[index] : AnchorHelper.y(fill.Color, false, true, false) }
     });
    }
   } else
   {
    var item = new _PaletteItemOption();
    item.color = color;
    palette.Add(item);
    palette.Add(item);
    palette.Add(item);
   }
   return palette;
  }
  /// <summary>
  /// Returns null when there are no gridlines. For chart types that AnchorHelper.e accepts,
  /// gridlines lacking gr_, or gridlines reported as defaults, are replaced by a new format built
  /// on each call: theme color Dark1, weight 0.75, brightness 0.85. Otherwise the gridlines' own b
  /// format is used.
  /// </summary>
  private IChartFormat GetGridLineFormat(AxisModel axis, evv gridLines, bool major)
  {
   if (gridLines == null)
    return null;
   if (AnchorHelper.e(this.chart.j))
   {
    if (!((ChartFormatHolder)gridLines).gr_ || HasDefaultGridlines(axis, major))
    {
     var format = new ewm(Chart, null, null, null, null);
     format.Line.Color.ObjectThemeColor = ThemeColor.Dark1;
     format.Line.Weight = 0.75;
     ((ColorFill)format.Line.Color).Brightness = 0.85;
     return format;
    }
   }
   return gridLines.b;
  }
  /// <summary>
  /// Field order per stock type is the order in which FillDataValues assigns series. Chart types
  /// without an entry make the indexer throw.
  /// </summary>
  private static readonly Dictionary<ChartType, string[]> StockFields = new Dictionary<ChartType, string[]>() {
   { ChartType.StockHLC, new[] { "high", "low", "close" } },
   { ChartType.StockOHLC, new[] { "open", "high", "low", "close" } },
   { ChartType.StockVHLC, new[] { "volume", "high", "low", "close" } },
   { ChartType.StockVOHLC, new[] { "volume", "open", "high", "low", "close" } }
  };
  private static readonly Dictionary<ExcelTickMark, TickMark> TickMarkMap = new Dictionary<ExcelTickMark, TickMark>() {
   { ExcelTickMark.None, TickMark.none },
   { ExcelTickMark.Outside, TickMark.outside },
   { ExcelTickMark.Inside, TickMark.inside },
   { ExcelTickMark.Cross, TickMark.cross }
  };
  /// <summary>
  /// NextToAxis maps to null, but BuildAxis handles that value before it reaches this map.
  /// </summary>
  private static readonly Dictionary<TickLabelPosition, AxisPosition?> TickLabelPositionMap = new Dictionary<TickLabelPosition, AxisPosition?>() {
   { TickLabelPosition.None, AxisPosition.Bottom },
   { TickLabelPosition.NextToAxis, null},
   { TickLabelPosition.Low, AxisPosition.Right },
   { TickLabelPosition.High, AxisPosition.left }
  };
  /// <summary>
  /// The strings must match DateMode member names exactly, because BuildAxis parses them with
  /// Enum.Parse.
  /// </summary>
  private static readonly Dictionary<TimeUnit, string> TimeUnitDateModes = new Dictionary<TimeUnit, string>() {
   { TimeUnit.Days, "Day" },
   { TimeUnit.Months, "Month" },
   { TimeUnit.Years, "Year" }
  };
  /// <summary>
  /// Day counts per time unit, used only to scale the date-axis padding: 1, 30 and 365.
  /// </summary>
  private static readonly Dictionary<TimeUnit, int> TimeUnitDays = new Dictionary<TimeUnit, int>() {
   { TimeUnit.Days, 1 },
   { TimeUnit.Months, 30 },
   { TimeUnit.Years, 365 }
  };
  /// <summary>
  /// Corner and Custom both map to Right. The plugin's position text therefore also reads Right for
  /// those legends.
  /// </summary>
  private static readonly Dictionary<ExcelLegendPosition, LegendPosition> LegendPositionMap = new Dictionary<ExcelLegendPosition, LegendPosition>() {
   { ExcelLegendPosition.Top, LegendPosition.Top },
   { ExcelLegendPosition.Bottom, LegendPosition.Bottom },
   { ExcelLegendPosition.Left, LegendPosition.left },
   { ExcelLegendPosition.Right, LegendPosition.Right },
   { ExcelLegendPosition.Corner, LegendPosition.Right },
   { ExcelLegendPosition.Custom, LegendPosition.Right }
  };
 }
}
