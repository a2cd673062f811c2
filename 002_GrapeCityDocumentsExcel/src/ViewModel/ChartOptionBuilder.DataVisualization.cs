/*
 * Turns a spreadsheet chart shape into a data-visualization option tree made of plots, data rows
 * and a config that holds the header, axes, legend, palette and plot-area margins. The constructor
 * calls BuildOptions once. BuildOptions creates a ChartSeriesModel and keeps it in _model; later
 * steps read series from it and add every text style and extra option object they create to its
 * lists, which the public properties expose. CreatePlots runs before BuildConfig because it sets
 * the legend-item flags that BuildConfig reads. BuildAxes builds each axis with CreateAxisOption
 * and then reconciles the secondary axes with the primary ones. FillDataValues and CreateDataItem
 * turn series values into dictionaries keyed by the field names each plot source supplies.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
  using GrapeCity.DataVisualization.Options;
  using GrapeCity.Documents.Excel.Drawing;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Text.Json;
  using AxisCrosses = GrapeCity.Documents.Excel.Drawing.AxisCrosses;
  using AxisGroup = GrapeCity.Documents.Excel.Drawing.AxisGroup;
  using AxisType = GrapeCity.Documents.Excel.Drawing.AxisType;
  using CategoryType = GrapeCity.Documents.Excel.Drawing.CategoryType;
  using ChartType = GrapeCity.Documents.Excel.Drawing.ChartType;
  using DisplayUnit = GrapeCity.Documents.Excel.Drawing.DisplayUnit;
  using LegendPosition = GrapeCity.Documents.Excel.Drawing.LegendPosition;
  using ScaleType = GrapeCity.Documents.Excel.Drawing.ScaleType;
  using TextDirection = GrapeCity.Documents.Excel.Drawing.TextDirection;
  using TickLabelPosition = GrapeCity.Documents.Excel.Drawing.TickLabelPosition;
  using TickMark = GrapeCity.Documents.Excel.Drawing.TickMark;
  using TimeUnit = GrapeCity.Documents.Excel.Drawing.TimeUnit;
  using CalcError = GrapeCity.Documents.Excel.CalcError;
  using DisplayBlanksAs = GrapeCity.Documents.Excel.DisplayBlanksAs;
  using ThemeColor = GrapeCity.Documents.Excel.ThemeColor;
  using DvAxisType = GrapeCity.DataVisualization.Options.AxisType;
  using DvLegendPosition = GrapeCity.DataVisualization.Options.LegendPosition;
  using DvTickMark = GrapeCity.DataVisualization.Options.TickMark;
  using FontStyle = GrapeCity.DataVisualization.Chart.FontStyle;
  using Orientation = GrapeCity.DataVisualization.Chart.Orientation;

  /// <summary>
  /// Builds the option tree for one chart shape. All work happens in the constructor, and the
  /// instance then serves as a read-only holder of the result and of the style and option lists
  /// gathered while building it.
  /// </summary>
  internal class ChartOptionBuilder
  {
    /// <summary>
    /// Field names given to the series of each stock chart type, by position. FillDataValues gives
    /// series i the name at index i, so the first series of an OHLC chart feeds "open" and the
    /// fourth feeds "close". The lookup needs the chart type to be one of these four keys.
    /// </summary>
    private static readonly Dictionary<ChartType, string[]> StockFields
        = new Dictionary<ChartType, string[]>()
        {
          {
            ChartType.StockHLC,
            new string[3]{ "high", "low", "close" }
          },
          {
            ChartType.StockOHLC,
            new string[4]
            {
              "open",
              "high",
              "low",
              "close"
            }
          },
          {
            ChartType.StockVHLC,
            new string[4]
            {
              "volume",
              "high",
              "low",
              "close"
            }
          },
          {
            ChartType.StockVOHLC,
            new string[5]
            {
              "volume",
              "open",
              "high",
              "low",
              "close"
            }
          }
        };

    /// <summary>
    /// Maps each spreadsheet tick mark kind to the target kind, one to one. CreateAxisOption looks
    /// up both the major and minor tick marks here, so a tick mark value outside these four keys
    /// would make the indexer throw.
    /// </summary>
    private static readonly Dictionary<TickMark, DvTickMark> TickMarkMap
        = new Dictionary<TickMark, DvTickMark>()
        {
          { TickMark.None, DvTickMark.None },
          { TickMark.Outside, DvTickMark.Outside },
          { TickMark.Inside, DvTickMark.Inside },
          { TickMark.Cross, DvTickMark.Cross }
        };

    /// <summary>
    /// Maps label positions to axis positions, with Low to Near and High to Far. NextToAxis maps to
    /// a null position, which leaves the placement unset; CreateAxisOption handles NextToAxis
    /// itself before it consults this map.
    /// </summary>
    private static readonly Dictionary<TickLabelPosition, AxisPosition?> LabelPositionMap
        = new Dictionary<TickLabelPosition, AxisPosition?>()
        {
          { TickLabelPosition.None, AxisPosition.None },
          { TickLabelPosition.NextToAxis, new AxisPosition?() },
          { TickLabelPosition.Low, AxisPosition.Near },
          { TickLabelPosition.High, AxisPosition.Far }
        };

    /// <summary>
    /// Names that CreateAxisOption passes to Enum.Parse to get a DateMode, so each string must
    /// match a DateMode member name exactly, or parsing throws.
    /// </summary>
    private static readonly Dictionary<TimeUnit, string> TimeUnitNames
        = new Dictionary<TimeUnit, string>()
        {
          { TimeUnit.Days, "Day" },
          { TimeUnit.Months, "Month" },
          { TimeUnit.Years, "Year" }
        };

    /// <summary>
    /// Approximate day counts per time unit. They are used only for date-axis padding, where half a
    /// day in milliseconds (43,200,000) is multiplied by the count. Months gives 43,200,000 × 30 =
    /// 1,296,000,000 ms, which is 15 days.
    /// </summary>
    private static readonly Dictionary<TimeUnit, int> TimeUnitDays
        = new Dictionary<TimeUnit, int>()
        {
          { TimeUnit.Days, 1 },
          { TimeUnit.Months, 30 },
          { TimeUnit.Years, 365 }
        };

    /// <summary>
    /// Corner and Custom have no counterpart in the target enum, so both fall back to the right
    /// side. The manual-layout legend path also uses this map for the excelPosition plugin
    /// argument.
    /// </summary>
    private static readonly Dictionary<LegendPosition, DvLegendPosition> LegendPositionMap
        = new Dictionary<LegendPosition, DvLegendPosition>()
        {
          { LegendPosition.Top, DvLegendPosition.top },
          { LegendPosition.Bottom, DvLegendPosition.bottom },
          { LegendPosition.Left, DvLegendPosition.left },
          { LegendPosition.Right, DvLegendPosition.right },
          { LegendPosition.Corner, DvLegendPosition.right },
          { LegendPosition.Custom, DvLegendPosition.right }
        };

    /// <summary>
    /// Anchor of the chart on its sheet. It is cast to Worksheet2 to read row headers and to build
    /// number-format rules, and it supplies the workbook text measurer and culture.
    /// </summary>
    private readonly IDrawingAnchor _anchor;

    /// <summary>
    /// Result of BuildOptions, computed once in the constructor and never rebuilt.
    /// </summary>
    private readonly IDvOption _options;

    private readonly Chart2 _chart;

    /// <summary>
    /// Set by CreatePlot when any plot source asks for explicit legend items. BuildConfig writes
    /// one legend item per series only when this flag is set and _suppressLegendItems is not.
    /// </summary>
    private bool _needsLegendItems;

    /// <summary>
    /// Set by CreatePlot when any plot source suppresses legend items. Because the flags are ORed
    /// over all sources, a single suppressing source wins over any number of sources that need
    /// items.
    /// </summary>
    private bool _suppressLegendItems;

    /// <summary>
    /// Chart height that turns measured pixel heights of axis text and padding into fractions of
    /// the plot-area bottom margin.
    /// </summary>
    private double _height;

    /// <summary>
    /// Series model for the shape, assigned at the start of BuildOptions. Helper methods add every
    /// text style and extra option object they create to its lists, so it must be set before any of
    /// them run.
    /// </summary>
    private ChartSeriesModel _model;

    /// <summary>
    /// Category array shared by the primary-group series, found by ComputeSharedCategories. It
    /// stays null when the group has fewer than two series or when no series diverges from the
    /// longest category list.
    /// </summary>
    private object[] _primaryCategories;

    /// <summary>
    /// Same as _primaryCategories, but for series that are not in the primary group.
    /// </summary>
    private object[] _secondaryCategories;

    /// <summary>
    /// The fields must be assigned before BuildOptions runs because it reads _chart, _anchor and
    /// _height through the helpers it calls.
    /// </summary>
    public ChartOptionBuilder(Drawing.ChartShape shape, IDrawingAnchor anchor, double height)
    {
      this._chart = shape.Core;
      this._anchor = anchor;
      this._height = height;
      this._options = this.BuildOptions(shape, anchor);
    }

    /// <summary>
    /// Built option tree; it is complete once the constructor returns.
    /// </summary>
    public IDvOption Options => this._options;

    public Chart2 Chart => this._chart;

    /// <summary>
    /// Text styles gathered while building, which let callers adjust fonts afterwards. It reads
    /// _model, which BuildOptions always sets during construction.
    /// </summary>
    public List<ITextStyleOption> TextStyles => this._model.TextStyles;

    /// <summary>
    /// Exposes the model's rule-action list.
    /// </summary>
    public List<IRuleActionPropertyOption> RuleActions => this._model.RuleActions;

    /// <summary>
    /// Option objects such as paddings, strokes and plugins that the helpers register in the model
    /// while building.
    /// </summary>
    public List<IOption> ExtraOptions => this._model.Options;

    /// <summary>
    /// Builds plots first, then one data set per plot source (a single set for bubble-based
    /// charts), then the config. A chart that has no data and no series also loses its title and
    /// plots.
    /// </summary>
    public _DvOption BuildOptions(Drawing.ChartShape shape, IDrawingAnchor anchor)
    {
      _DvOption dvOption = new _DvOption();
      ChartSeriesModel model = new ChartSeriesModel(shape);
      this._model = model;
      // Pairs the plot bindings with the series grouped under each binding name. Only the palette
      // collection uses it.
      Tuple<List<SeriesBinding>, Dictionary<string, List<ChartSeries>>> bindings = model.SeriesGroups;
      List<ChartSeries> scatterSeries = model.OrderedSeries;
      // Palette colours are taken before the plots are built. They do not depend on the legend
      // flags that CreatePlots sets.
      List<IColorOption> paletteColors = this.CollectPaletteColors(bindings);
      // CreatePlots must run before BuildConfig, because CreatePlot sets _needsLegendItems and
      // _suppressLegendItems, which decide whether legend items are written.
      dvOption.plots = this.CreatePlots(model.BuildSeries());
      // Axis label arrays for each group. FillDataValues uses them for series whose categories
      // come from the axis labels.
      object[] primaryLabels = model.GetAxisGroupData(AxisGroup.Primary);
      object[] secondaryLabels = model.GetAxisGroupData(AxisGroup.Secondary);
      // Bubble-based charts put every ordered series into one data set with an empty name, rather
      // than one set per plot source.
      if (model.IsBubbleBased)
      {
        dvOption.data = new List<IDataOption>()
        {
          this.CreateDataOption(model, scatterSeries, anchor, "", primaryLabels, secondaryLabels)
        };
      }
      else
      {
        List<IDataOption> data = new List<IDataOption>();
        // BuildSeries is called again here to pair each source with its own data set.
        foreach (ColorEncodingSource source in model.BuildSeries())
        {
          IDataOption dataOption = this.CreateDataOption(model, source, anchor, primaryLabels, secondaryLabels);
          // Sources that produce no rows are left out. The cast relies on CreateDataOption always
          // storing a List<object> in values.
          if (((List<object>) dataOption.values).Count > 0)
            data.Add(dataOption);
        }
        // data stays null when every source is empty, and the empty-chart check below relies on
        // that.
        if (data.Count > 0)
          dvOption.data = data;
      }
      IConfigOption config = this.BuildConfig(model, shape, paletteColors, anchor);
      dvOption.config = config;
      // With no data rows and no series at all, the title is cleared and the plots are removed so
      // that nothing is drawn. If series exist but yield no rows, the config is kept as built.
      if (dvOption.data == null || dvOption.data.Count == 0)
      {
        if (model.Series.Count == 0)
        {
          config.header = (IHeaderOption) new _HeaderOption()
          {
            title = ""
          };
          dvOption.plots?.Clear();
        }
      }
      return dvOption;
    }

    /// <summary>
    /// Assembles the config: area style and text, selection mode, palette, header, axes and the
    /// plot area with its legend and margins. The legend and margins are set only when BuildAxes
    /// returns at least one axis. Bar settings are always added at the end.
    /// </summary>
    private IConfigOption BuildConfig(
        ChartSeriesModel model,
        Drawing.ChartShape shape,
        List<IColorOption> colors,
        IDrawingAnchor anchor)
    {
      List<string> primaryPlots = model.PrimaryPlotNames;
      List<string> secondaryPlots = model.SecondaryPlotNames;
      // Passed to BuildAxes as mergeAxes. When it is true, secondary axes that coincide with
      // primary ones add their plots to the primary option instead of being emitted as separate
      // axes with copied ranges.
      bool uniformSeries = model.HasUniformSeries();
      _ConfigOption config = new _ConfigOption();
      config.dvStyle = this.CreateAreaStyle(this._chart.PlotArea, false, true, false);
      config.textStyle = this.CreateAreaTextStyle(this._chart.PlotArea, false, 1, true, false);
      // Bubble-based charts select points in both dimensions; every other chart uses full
      // selection.
      config.selectionMode = model.IsBubbleBased ? SelectionMode.XY : SelectionMode.Full;
      config.selectedStyle = (ISelectionStyleOption) new _SelectionStyleOption();
      // Adorners are shown when the sheet's row headers are disabled or when the shape is not
      // locked; a locked shape on a sheet with row headers gets none.
      config.selectedStyle.adorners = !((Worksheet2) (object) anchor).RowHeaders.IsEnabled || !shape.Locked;
      // Only bubble, pie and non-Cartesian charts get one palette entry per collected colour.
      // Waterfall charts get the three-entry palette from CreatePalette based on the first colour.
      // Other chart types get no palette here.
      if (colors.Count > 0)
      {
        if (model.IsBubbleBased || model.IsPieBased || model.IsNonCartesian)
        {
          List<IPaletteItemOption> paletteItemOptionList = new List<IPaletteItemOption>();
          foreach (IColorOption colorOption in colors)
          {
            IPaletteItemOption paletteItemOption = (IPaletteItemOption) new _PaletteItemOption();
            paletteItemOption.color = colorOption;
            paletteItemOptionList.Add(paletteItemOption);
          }
          config.palette = paletteItemOptionList;
        }
        else if (((ChartTypeTraits) model).IsWaterfall)
          config.palette = this.CreatePalette(colors[0]);
      }
      // Records whether a non-empty title was written. BuildPlotAreaPadding uses it to decide
      // whether to add top padding.
      bool hasTitle = false;
      IHeaderOption header = this.CreateHeader(shape, 1);
      if (header != null)
      {
        // A new header with a zero X-percentage width is created, and only the title, text style
        // and style that CreateHeader produced are copied into it.
        _HeaderOption headerOption = new _HeaderOption();
        headerOption.width = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.XPercentage,
          value = 0.0
        };
        config.header = (IHeaderOption) headerOption;
        if (!string.IsNullOrEmpty(header.title))
        {
          config.header.title = header.title;
          hasTitle = true;
        }
        if (header.textStyle != null)
          config.header.textStyle = header.textStyle;
        if (header.style != null)
          config.header.style = header.style;
        // Hierarchical charts without a manual plot layout get 10 px of space below the title.
        if (((ChartTypeTraits) model).IsHierarchicalFamily && !model.HasPlotAreaLayout)
        {
          config.header.padding = (IPaddingOption) new _PaddingOption();
          config.header.padding.bottom = (IValueOption) new _ValueOption()
          {
            type = ValueOptionType.Pixel,
            value = 10.0
          };
        }
      }
      List<IAxisOption> axisOptionList = this.BuildAxes(model, primaryPlots, secondaryPlots, 1, uniformSeries);
      // The plot area, legend and margins are configured only when an axis option exists. For
      // charts with an axis collection, BuildAxes adds hidden placeholder axes for pie and funnel
      // charts so that they reach this block too.
      if (axisOptionList.Count > 0)
      {
        // The inner plot fill is taken from the data labels' fill and falls back to fully
        // transparent rgba(0,0,0,0). Non-Cartesian charts leave the inner fill unset.
        IColorOption color = ChartOptionsBuilder.CreateFillColor(this._chart.DataLabels.Format.Fill, false, true, false, false);
        if (color == null)
          color = (IColorOption) new _CssColorOption() { color = "rgba(0,0,0,0)" };
        IPlotAreaOption plotAreaOption = (IPlotAreaOption) new _PlotAreaOption();
        plotAreaOption.innerPlotAreaStyle = (IStyleOption) new _StyleOption();
        if (!model.IsNonCartesian)
          plotAreaOption.innerPlotAreaStyle.fill = color;
        // A null stroke leaves the inner plot area without a border. Otherwise the ColorRange's
        // Minimum is used as the line width and its Label as the dash pattern.
        ColorRange plotAreaStroke = ChartOptionsBuilder.CreateStrokeOption(((ChartElement) this._chart.DataLabels).Format, false, true, false);
        if (plotAreaStroke != null)
        {
          plotAreaOption.innerPlotAreaStyle.stroke = (IColorOption) new _CssColorOption() { color = ChartOptionsBuilder.GetColorString(((ChartElement) this._chart.DataLabels).Format.Line.Color, false, true, false) };
          // A zero width becomes a 1 px line, so a present stroke always draws.
          plotAreaOption.innerPlotAreaStyle.strokeWidth = new double?(plotAreaStroke.Minimum != 0.0 ? ChartOptionsBuilder.ScaleStrokeWidth(plotAreaStroke.Minimum, 1.0) : 1.0);
          plotAreaOption.innerPlotAreaStyle.strokeDasharray = plotAreaStroke.Label;
          // Registering the style in the model exposes it through ExtraOptions.
          model.Options.Add((IOption) plotAreaOption.innerPlotAreaStyle);
        }
        plotAreaOption.axes = axisOptionList;
        plotAreaOption.column = new int?(0);
        plotAreaOption.row = new int?(0);
        IGlobalLegendOption globalLegendOption = (IGlobalLegendOption) new _GlobalLegendOption();
        ColorRange legendStroke = (ColorRange) null;
        // Without a chart legend, the legend position becomes none and no legend entries are built
        // further down.
        if (this._chart.Legend != null)
        {
          // Top and bottom legends lay items out along x; every other position, including Corner
          // and Custom, lays them out along y.
          globalLegendOption.orientation = new Orientation?(this.GetLegendOrientation(this._chart.Legend.Position));
          ((ILegendsOption) globalLegendOption).groupOrientation = new Orientation?(this.GetLegendOrientation(this._chart.Legend.Position));
          globalLegendOption.textStyle = this.CreateLegendTextStyle(this._chart.Legend.Font, 1);
          legendStroke = ChartOptionsBuilder.CreateStrokeOption(((ChartElement) this._chart.Legend).Format, false, true, false);
          // A manual legend layout is handled by the legend view manager plugin. The position
          // becomes manual, and top and left are copied from the layout when they are present.
          if (model.LegendLayout != null)
          {
            // Example: a non-overlay legend with an automatic plot area gives "true"; an overlay
            // legend, or any manual plot layout, gives "false".
            string showWithoutOverlap = !this._chart.Legend.IsOverlay && model.PlotAreaLayout == null ? "true" : "false";
            string excelPosition = "";
            // The spreadsheet position is passed to the plugin only for non-overlay legends,
            // mapped through LegendPositionMap, so Corner is sent as right.
            if (!this._chart.Legend.IsOverlay)
              excelPosition = string.Concat(",\"excelPosition\":\"", LegendPositionMap[this._chart.Legend.Position].ToString(), "\"");
            IConfigPluginOption configPluginOption = (IConfigPluginOption) new _ConfigPluginOption()
            {
              name = "SjsLegendViewManagerPlugin",
              type = "LegendViewManagerModel"
            };
            // Example: a non-overlay top legend with an automatic plot area yields
            // {"showLegendWithoutOverlappingChart":true,"symbolSize":{"width":
            // 28},"excelPosition":"top"}.
            string arguments = "{\"showLegendWithoutOverlappingChart\":" + showWithoutOverlap + ",\"symbolSize\":{\"width\": 28}" + excelPosition + "}";
            // JsonDocument.Parse throws on malformed JSON. The string is assembled from fixed
            // pieces and enum names only.
            configPluginOption.arguments = (IOption) new _Option(JsonDocument.Parse(arguments, new JsonDocumentOptions()).RootElement);
            plotAreaOption.plugins = new List<IConfigPluginOption>();
            plotAreaOption.plugins.Add(configPluginOption);
            ((ILegendsOption) globalLegendOption).position = new DvLegendPosition?(DvLegendPosition.manual);
            if (model.LegendLayout.Top != null)
              ((ILegendsOption) globalLegendOption).top = new double?(model.LegendLayout.Top.Value);
            if (model.LegendLayout.Left != null)
              ((ILegendsOption) globalLegendOption).left = new double?(model.LegendLayout.Left.Value);
            model.Options.Add((IOption) configPluginOption);
          }
          else
          {
            ((ILegendsOption) globalLegendOption).position = new DvLegendPosition?(LegendPositionMap[this._chart.Legend.Position]);
            // A zero font size is treated as 10. Each side of the legend gets a third of the size
            // as padding; a 12 pt font gives 4 px on each side.
            double num = this._chart.Legend.Font.Size == 0.0 ? 10.0 : this._chart.Legend.Font.Size;
            globalLegendOption.padding = (IPaddingOption) new _PaddingOption();
            globalLegendOption.padding.bottom = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = num / 3.0
            };
            globalLegendOption.padding.top = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = num / 3.0
            };
            globalLegendOption.padding.right = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = num / 3.0
            };
            globalLegendOption.padding.left = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = num / 3.0
            };
            model.Options.Add((IOption) globalLegendOption.padding);
          }
          // A hierarchical chart with its legend at the bottom gets a 10 px top margin on the
          // legend. A manual position never equals bottom, so manual legends skip this.
          if (((ChartTypeTraits) model).IsHierarchicalFamily)
          {
            if (((ILegendsOption) globalLegendOption).position.GetValueOrDefault() == DvLegendPosition.bottom)
            {
              globalLegendOption.margin = (IMarginOption) new _MarginOption();
              globalLegendOption.margin.top = 10.0;
            }
          }
        }
        else
          ((ILegendsOption) globalLegendOption).position = new DvLegendPosition?(DvLegendPosition.none);
        // The legend style object is always created, so the stroke and fill steps below can assign
        // into it directly.
        plotAreaOption.legend = globalLegendOption;
        plotAreaOption.legend.style = (ILegendStyleOption) new _LegendStyleOption();
        // The legend border is set only when a stroke exists. Unlike the plot-area border, a
        // non-positive width becomes 0 here, not 1.
        if (legendStroke != null)
        {
          string str = ChartOptionsBuilder.GetColorString(((ChartElement) this._chart.Legend).Format.Line.Color, false, true, false);
          ((IStyleOption) plotAreaOption.legend.style).stroke = (IColorOption) new _CssColorOption()
          {
            color = str
          };
          ((IStyleOption) plotAreaOption.legend.style).strokeWidth = new double?(legendStroke.Minimum > 0.0 ? ChartOptionsBuilder.ScaleStrokeWidth(legendStroke.Minimum, 1.0) : 0.0);
          ((IStyleOption) plotAreaOption.legend.style).strokeDasharray = legendStroke.Label;
          model.Options.Add((IOption) plotAreaOption.legend.style);
        }
        // A legend fill is written only when the fill colour converts to a non-empty CSS string.
        if (this._chart.Legend != null && this._chart.Legend.FillFormat != null)
        {
          string str = ChartOptionsBuilder.GetColorString(this._chart.Legend.FillFormat.Fill.Color, false, true, false);
          if (!string.IsNullOrEmpty(str))
            ((IStyleOption) plotAreaOption.legend.style).fill = (IColorOption) new _CssColorOption()
            {
              color = str
            };
        }
        List<ILegendOption> legendOptionList = new List<ILegendOption>();
        ILegendOption legend = (ILegendOption) null;
        if (this._chart.Legend != null)
        {
          // Legend order defaults to ascending. Clustered horizontal bars are descending unless
          // the first axis is reversed. Stacked non-bar charts are descending when the legend sits
          // at the right, the left or the corner.
          SortOrder sortOrder = SortOrder.Asc;
          if (model.IsHorizontalBar)
          {
            if (((ChartTypeTraits) model).IsBarClustered || ((ChartTypeTraits) model).IsBarClustered3D)
            {
              // The first axis option is usually the primary category axis, but it can be a
              // secondary axis that BuildAxes inserted at index 0 because plot1 belongs to the
              // secondary group.
              bool? reversed = axisOptionList.Count > 0 ? axisOptionList[0].reversed : new bool?();
              sortOrder = reversed.HasValue && reversed.Value ? SortOrder.Asc : SortOrder.Desc;
            }
          }
          else if (ChartConverter.IsStacked(this._chart.ChartType))
          {
            if (this._chart.Legend.Position == LegendPosition.Right || this._chart.Legend.Position == LegendPosition.Left || this._chart.Legend.Position == LegendPosition.Corner)
              sortOrder = SortOrder.Desc;
          }
          // Because && binds tighter than ||, top-right alignment applies to radar-like charts
          // whose right legend is aligned to the minimum, and also to any chart whose legend is in
          // the corner.
          if (ChartConverter.IsRadarLike(this._chart.ChartType) && this._chart.Legend.Position == LegendPosition.Right && this._chart.Legend.Alignment == LegendAlignment.Min || this._chart.Legend.Position == LegendPosition.Corner)
          {
            legend = (ILegendOption) new _LegendOption()
            {
              title = "",
              type = new LegendType?(LegendType.Color),
              vAlign = new VAlign?(VAlign.Top),
              hAlign = new HAlign?(HAlign.Right),
              sortOrder = sortOrder
            };
          }
          else
          {
            legend = (ILegendOption) new _LegendOption()
            {
              title = "",
              type = new LegendType?(LegendType.Color),
              sortOrder = sortOrder
            };
          }
          // With a manual legend layout, the legend's width and height are the layout's
          // percentages, and 0 when a dimension is missing. Otherwise each item gets padding of a
          // third of the legend font size.
          if (model.LegendLayout != null)
          {
            legend.width = (IValueOption) new _ValueOption()
            {
              value = model.LegendLayout.Width?.Value ?? 0.0,
              type = ValueOptionType.Percentage
            };
            legend.height = (IValueOption) new _ValueOption()
            {
              value = model.LegendLayout.Height?.Value ?? 0.0,
              type = ValueOptionType.Percentage
            };
          }
          else
          {
            // fontSize is the string that CreateLegendTextStyle wrote. A 12 pt legend gives 4 px
            // of item padding on each side, and a null size converts to 0.
            legend.itemPadding = (IPaddingOption) new _PaddingOption();
            legend.itemPadding.bottom = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = Convert.ToDouble(globalLegendOption.textStyle.fontSize) / 3.0
            };
            legend.itemPadding.top = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = Convert.ToDouble(globalLegendOption.textStyle.fontSize) / 3.0
            };
            legend.itemPadding.right = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = Convert.ToDouble(globalLegendOption.textStyle.fontSize) / 3.0
            };
            legend.itemPadding.left = (IValueOption) new _ValueOption()
            {
              type = ValueOptionType.Pixel,
              value = Convert.ToDouble(globalLegendOption.textStyle.fontSize) / 3.0
            };
            model.Options.Add((IOption) legend.itemPadding);
          }
          // Items are listed from the chart's own series collection, in enumeration order, and use
          // each series name as the text.
          legend.items = new List<ILegendItemOption>();
          if (this._needsLegendItems && !this._suppressLegendItems)
          {
            using (IEnumerator<ChartSeries> enumerator = shape.Core.SeriesCollection.GetSeriesEnumerator())
            {
              while (enumerator.MoveNext())
              {
                ChartSeries series = enumerator.Current;
                legend.items.Add((ILegendItemOption) new _LegendItemOption()
                {
                  text = series.Name
                });
              }
            }
          }
          // Every plot gets a colour legend merge entry. When any series has error bars, it also
          // gets a shape entry right after it. Primary plots are listed before secondary plots.
          bool hasErrorBars = ChartOptionsBuilder.HasErrorBars(model.Series);
          legend.merge = new List<IMergeLegendTypeOption>();
          for (int index = 0; index < primaryPlots.Count; ++index)
          {
            legend.merge.Add((IMergeLegendTypeOption) new _MergeLegendTypeOption()
            {
              plotName = primaryPlots[index],
              type = new LegendType?(LegendType.Color)
            });
            if (hasErrorBars)
              legend.merge.Add((IMergeLegendTypeOption) new _MergeLegendTypeOption()
              {
                plotName = primaryPlots[index],
                type = new LegendType?(LegendType.Shape)
              });
          }
          for (int index = 0; index < secondaryPlots.Count; ++index)
          {
            legend.merge.Add((IMergeLegendTypeOption) new _MergeLegendTypeOption()
            {
              plotName = secondaryPlots[index],
              type = new LegendType?(LegendType.Color)
            });
            if (hasErrorBars)
              legend.merge.Add((IMergeLegendTypeOption) new _MergeLegendTypeOption()
              {
                plotName = secondaryPlots[index],
                type = new LegendType?(LegendType.Shape)
              });
          }
          legendOptionList.Add(legend);
          plotAreaOption.legends = legendOptionList;
          // If any series is a bubble series, one hidden templated legend is appended. The break
          // keeps it to a single extra legend no matter how many bubble series there are.
          foreach (ChartSeries series in model.Series)
          {
            if (ChartConverter.IsBubble(series.ChartType))
            {
              plotAreaOption.legends.Add((ILegendOption) new _LegendOption()
              {
                title = "",
                type = new LegendType?(LegendType.Templated),
                position = new DvLegendPosition?(DvLegendPosition.none)
              });
              break;
            }
          }
        }
        // A manual plot layout becomes margins given as fractions of the chart. Example: left 0.1
        // and width 0.7 give a right margin of 1 − 0.1 − 0.7 = 0.2. If left plus width goes past
        // 1, the plot is centred instead: width 0.9 gives 0.05 on each side.
        if (model.HasPlotAreaLayout)
        {
          Drawing.OOModels.PlotLayout layout = model.PlotAreaLayout;
          plotAreaOption.plotsMargin = (IMarginOption) new _MarginOption();
          double left = layout.Left?.Value ?? 0.0;
          double top = layout.Top?.Value ?? 0.0;
          double width = layout.Width?.Value ?? 0.0;
          double height = layout.Height?.Value ?? 0.0;
          double horizontalRest = 1.0 - left - width;
          // A remainder within 1e-6 of zero is snapped to 0, so floating-point noise such as
          // −1e-17 does not fall into the centring branch.
          horizontalRest = Math.Abs(horizontalRest) < 1E-06 ? 0.0 : horizontalRest;
          if (horizontalRest >= 0.0)
          {
            plotAreaOption.plotsMargin.left = left;
            // A zero width means the layout gave no width, and the right margin is then left at 0
            // instead of taking the whole remainder.
            plotAreaOption.plotsMargin.right = width == 0.0 ? 0.0 : horizontalRest;
          }
          else
          {
            double margin = (1.0 - width) / 2.0;
            plotAreaOption.plotsMargin.left = margin;
            plotAreaOption.plotsMargin.right = margin;
          }
          double verticalRest = 1.0 - top - height;
          verticalRest = Math.Abs(verticalRest) < 1E-06 ? 0.0 : verticalRest;
          if (verticalRest >= 0.0)
          {
            plotAreaOption.plotsMargin.top = top;
            plotAreaOption.plotsMargin.bottom = height == 0.0 ? 0.0 : verticalRest;
          }
          else
          {
            double margin = (1.0 - height) / 2.0;
            plotAreaOption.plotsMargin.top = margin;
            plotAreaOption.plotsMargin.bottom = margin;
          }
          // When the first axis is a category axis, the bottom margin grows by the height of its
          // label text and padding. Example: a measured text height of 15 px on a 300 px chart
          // adds 0.05.
          if (axisOptionList != null && axisOptionList.Count > 0 && axisOptionList[0].type == DvAxisType.Category)
          {
            ITextStyleOption textStyle = axisOptionList[0].textStyle;
            if (textStyle != null && textStyle.fontFamily != null && textStyle.fontSize != null)
            {
              double textHeight = ((TextMeasurerBase) this._anchor.Workbook.TextMeasurer).MeasureText(textStyle.fontFamily, double.Parse(textStyle.fontSize, (IFormatProvider) CultureInfo.CurrentCulture), false, false).Height;
              plotAreaOption.plotsMargin.bottom += textHeight / this._height;
            }
            ILabelStyleOption labelStyle = axisOptionList[0].labelStyle;
            if (labelStyle != null && labelStyle.padding != null)
            {
              // Both padding sides exist because CreateAxisOption always creates all four. A
              // non-bar category axis has 5 + 5, which is converted by FontMetrics.PointsToPixels
              // before being divided by the chart height.
              double paddingHeight = FontMetrics.PointsToPixels(labelStyle.padding.top.value + labelStyle.padding.bottom.value, -1);
              plotAreaOption.plotsMargin.bottom += paddingHeight / this._height;
            }
          }
          // A radar chart whose category axis has any position other than None, including an unset
          // one, gets a bottom margin of at least 0.1.
          if (ChartConverter.IsRadar(shape.Core.ChartType) && axisOptionList.Count > 0 && axisOptionList[0] != null && axisOptionList[0].type == DvAxisType.Category)
          {
            AxisPosition? position = axisOptionList[0].position;
            if (!(position == AxisPosition.None))
              plotAreaOption.plotsMargin.bottom = Math.Max(plotAreaOption.plotsMargin.bottom, 0.1);
          }
        }
        else
        {
          // With an automatic plot layout, padding is built from the legend padding and title
          // state instead of from margins.
          plotAreaOption.padding = this.BuildPlotAreaPadding(model, axisOptionList, hasTitle);
          model.Options.Add((IOption) plotAreaOption.padding);
        }
        config.plotAreas = new List<IPlotAreaOption>();
        config.plotAreas.Add(plotAreaOption);
      }
      // Bar settings come from the model and are written for every chart type, not only bar
      // charts.
      config.bar = (IBarOption) new _BarOption();
      config.bar.funnelType = model.FunnelOrientation;
      config.bar.width = model.WidthRatio;
      return (IConfigOption) config;
    }

    /// <summary>
    /// Sets left and right padding from the model's legend padding, a 10 px top for untitled
    /// Cartesian charts unless the axes say otherwise, and 10 px padding for hierarchical charts.
    /// </summary>
    private IPaddingOption BuildPlotAreaPadding(
        ChartSeriesModel model,
        List<IAxisOption> axes,
        bool hasTitle)
    {
      bool isRadial = model.IsPieBased || model.IsRadarFamily;
      bool isNonCartesian = model.IsNonCartesian;
      // Item1 is the left padding and Item2 the right; a zero side is left unset.
      ValueTuple<int, int> legendPadding = model.GetLegendPadding();
      int left = legendPadding.Item1;
      int right = legendPadding.Item2;
      IPaddingOption padding = (IPaddingOption) new _PaddingOption();
      if (right != 0)
        padding.right = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.Pixel,
          value = ChartOptionsBuilder.ScaleStrokeWidth(right, 1.0)
        };
      if (left != 0)
        padding.left = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.Pixel,
          value = ChartOptionsBuilder.ScaleStrokeWidth(left, 1.0)
        };
      // Untitled Cartesian, non-radial charts get 10 px at the top. This drops to 0 when the first
      // axis is hidden, or when a third axis exists whose position is not None (an unset position
      // counts as not None).
      if (!hasTitle && !isNonCartesian && !isRadial)
      {
        double top = 10.0;
        IAxisOption firstAxis = axes != null && axes.Count > 0 ? axes[0] : null;
        IAxisOption thirdAxis = axes != null && axes.Count > 2 ? axes[2] : null;
        if (firstAxis != null && firstAxis.position == AxisPosition.None || thirdAxis != null && thirdAxis.position != AxisPosition.None)
          top = 0.0;
        padding.top = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.Pixel,
          value = top
        };
      }
      // Hierarchical charts get 10 px at the bottom unless the legend is at the bottom. A missing
      // chart or legend counts as not at the bottom. Untitled hierarchical charts get 10 px at the
      // top, replacing the value set above.
      if (((ChartTypeTraits) model).IsHierarchicalFamily)
      {
        Chart2 chart = this._chart;
        bool legendNotAtBottom;
        if (chart == null)
          legendNotAtBottom = true;
        else
          legendNotAtBottom = chart.Legend?.Position != LegendPosition.Bottom;
        if (legendNotAtBottom)
          padding.bottom = (IValueOption) new _ValueOption()
          {
            type = ValueOptionType.Pixel,
            value = 10.0
          };
        if (!hasTitle)
          padding.top = (IValueOption) new _ValueOption()
          {
            type = ValueOptionType.Pixel,
            value = 10.0
          };
      }
      return padding;
    }

    /// <summary>
    /// Returns x for top and bottom legends and y for every other position.
    /// </summary>
    private Orientation GetLegendOrientation(LegendPosition position)
    {
      Orientation orientation = Orientation.y;
      if (position == LegendPosition.Top || position == LegendPosition.Bottom)
        orientation = Orientation.x;
      return orientation;
    }

    /// <summary>
    /// Builds the legend text style from the font and registers it in the model only when it writes
    /// a size. A zero size becomes 10. Colour and family are written only when non-empty. Italic
    /// alone maps to Italic, and a font that is neither bold nor italic maps to Normal.
    /// </summary>
    private ITextStyleOption CreateLegendTextStyle(IFontFormat font, int scale)
    {
      ITextStyleOption textStyle = (ITextStyleOption) new _LabelStyleOption();
      string color = ChartConverter.ColorToCss(font.Color, false, true, false);
      string name = font.Name;
      double size = font.Size == 0.0 ? 10.0 : font.Size;
      if (!string.IsNullOrEmpty(color))
        textStyle.color = color;
      if (!string.IsNullOrEmpty(name))
        textStyle.fontFamily = name;
      if (font.Bold && font.Italic)
        textStyle.fontStyle = new FontStyle?(FontStyle.Oblique);
      else if (!font.Bold && font.Italic)
        textStyle.fontStyle = new FontStyle?(FontStyle.Italic);
      else if (font.Bold && !font.Italic)
        textStyle.fontStyle = new FontStyle?(FontStyle.Oblique);
      else
        textStyle.fontStyle = new FontStyle?(FontStyle.Normal);
      if (size > 0.0)
      {
        // ToString uses the current culture here, and the plot-margin code parses font sizes
        // with the current culture too, so the two agree.
        textStyle.fontSize = (size * scale).ToString() ?? "";
        this._model.TextStyles.Add(textStyle);
      }
      return textStyle;
    }

    /// <summary>
    /// Builds axis options in order: primary category, primary value, secondary category, then
    /// secondary value. Each secondary axis is added on its own, merged into the plot list of its
    /// primary partner, or added with the partner's range copied. Returns an empty list when the
    /// chart has no axis collection.
    /// </summary>
    private List<IAxisOption> BuildAxes(
        ChartSeriesModel model,
        List<string> primaryPlots,
        List<string> secondaryPlots,
        int scale,
        bool mergeAxes)
    {
      Chart2 chart = model.Chart;
      AxisCollection axes = chart.Axes;
      List<IAxisOption> axisOptionList = new List<IAxisOption>();
      // Each group flag is true when the chart type matches, or, when the chart type is the enum
      // default, when every series in that group matches (see AllSeriesMatch).
      bool primaryBar = IsBarGroup(chart, AxisGroup.Primary);
      bool secondaryBar = IsBarGroup(chart, AxisGroup.Secondary);
      // When exactly one group is a bar group, its axes are swapped relative to the other group.
      // The secondary category axis then lines up with the primary value axis and vice versa,
      // which is why the partner option is swapped below.
      bool barMismatch = primaryBar != secondaryBar;
      bool pieBased = model.IsPieBased;
      bool funnel = model.IsFunnel;
      bool waterfall = ((ChartTypeTraits) model).IsWaterfall;
      bool primaryRadar = IsRadarGroup(chart, AxisGroup.Primary);
      bool secondaryRadar = IsRadarGroup(chart, AxisGroup.Secondary);
      bool primaryColumn = IsColumnGroup(chart, AxisGroup.Primary);
      bool secondaryColumn = IsColumnGroup(chart, AxisGroup.Secondary);
      bool primaryPadded = IsPaddedGroup(chart, AxisGroup.Primary);
      bool secondaryPadded = IsPaddedGroup(chart, AxisGroup.Secondary);
      // Tells CreateAxisOption whether the group has series. It is reassigned for the secondary
      // group before the secondary axes are built.
      bool hasSeries = model.HasAxisSeries(AxisGroup.Primary);
      bool primaryStacked = IsStackedGroup(chart, AxisGroup.Primary);
      bool secondaryStacked = IsStackedGroup(chart, AxisGroup.Secondary);
      bool hasErrorBars = ChartOptionsBuilder.HasErrorBars(model.Series);
      bool plot1Secondary;
      IAxisOption sharedAxis = null;
      if (axes != null)
      {
        Axis2 primaryCategory = axes.GetAxis(AxisType.Category, AxisGroup.Primary);
        Axis2 primaryValue = axes.GetAxis(AxisType.Value, AxisGroup.Primary);
        Axis2 secondaryCategory = axes.GetAxis(AxisType.Category, AxisGroup.Secondary);
        Axis2 secondaryValue = axes.GetAxis(AxisType.Value, AxisGroup.Secondary);
        IAxisOption primaryCategoryOption = null;
        IAxisOption primaryValueOption = null;
        IAxisOption secondaryCategoryOption = null;
        IAxisOption secondaryValueOption = null;
        if (primaryCategory != null)
        {
          // The axis's own numeric-scale test decides whether numeric unit and range handling
          // applies to this category axis.
          primaryCategoryOption = this.CreateAxisOption(primaryCategory, DvAxisType.Category, primaryPlots, hasSeries, primaryCategory.IsNumericScale(), scale, primaryBar, primaryPadded, funnel, primaryStacked, secondaryStacked);
          primaryCategoryOption.labelTemplate = new List<string>() { ChartOptionsBuilder.LabelTemplate };
          // Text category axes get an ordinal scale, except on funnel, stock and radar charts.
          if (!funnel && !primaryCategory.IsNumericScale() && !ChartConverter.IsStock(this._chart.ChartType) && !primaryRadar)
          {
            primaryCategoryOption.scale = (IValueScaleOption) new _ValueScaleOption()
            {
              type = new ValueScaleType?(ValueScaleType.Ordinal)
            };
            // Line-like charts (not bar, column or area) get an explicit category range based on
            // the first primary series' category count. With no series, the count is 0.
            if (!(primaryBar | primaryColumn) && !((ChartTypeTraits) model).IsAreaChart)
            {
              List<ChartSeries> primarySeries = this._chart.SeriesCollection.GetSeriesByGroup(AxisGroup.Primary);
              ChartSeries firstSeries = primarySeries.Count != 0 ? primarySeries[0] : null;
              if (primaryCategory.IsBetweenCategories)
              {
                // Between categories, N categories span N + 0.5 down to 0.5; 5 categories give 0.5
                // to 5.5. Math.Min keeps min ≤ max when there are no categories (0.5 and 0.5).
                double max = (firstSeries != null ? firstSeries.CategoryValues.Length : 0) + 0.5;
                primaryCategoryOption.max = (IValueOption) new _ValueOption()
                {
                  value = max,
                  type = ValueOptionType.Number
                };
                primaryCategoryOption.min = (IValueOption) new _ValueOption()
                {
                  value = Math.Min(max, 0.5),
                  type = ValueOptionType.Number
                };
              }
              else
              {
                // On tick marks the range is 1 to N; 5 categories give 1 to 5. With no categories
                // both values are 0, because Math.Min(0, 1) is 0.
                double max = firstSeries != null ? firstSeries.CategoryValues.Length : 0;
                primaryCategoryOption.max = (IValueOption) new _ValueOption()
                {
                  value = max,
                  type = ValueOptionType.Number
                };
                primaryCategoryOption.min = (IValueOption) new _ValueOption()
                {
                  value = Math.Min(max, 1.0),
                  type = ValueOptionType.Number
                };
              }
            }
          }
          // Padded groups on a numeric category axis get half a unit of padding at each end.
          if (primaryPadded && primaryCategory.IsNumericScale())
            primaryCategoryOption.axisPadding = 0.5;
          if (primaryCategory.ReversePlotOrder)
            primaryCategoryOption.reversed = new bool?(true);
          // With error bars, any explicit category range is widened by the amounts GetMaxValue
          // gives for the upper and lower side.
          if (hasErrorBars)
          {
            if (primaryCategoryOption.max != null)
              primaryCategoryOption.max.value += ChartOptionsBuilder.GetMaxValue(this._model.Series, true);
            if (primaryCategoryOption.min != null)
              primaryCategoryOption.min.value -= ChartOptionsBuilder.GetMaxValue(this._model.Series, false);
          }
          // Funnel category axes are always reversed.
          if (funnel)
            primaryCategoryOption.reversed = new bool?(true);
          axisOptionList.Add(primaryCategoryOption);
        }
        else if (pieBased)
        {
          // Pie charts have no category axis of their own, so a hidden category axis carries the
          // primary plots and the label template.
          axisOptionList.Add((IAxisOption) new _AxisOption()
          {
            plots = primaryPlots,
            type = DvAxisType.Category,
            position = new AxisPosition?(AxisPosition.None),
            labelTemplate = new List<string>() { ChartOptionsBuilder.LabelTemplate }
          });
        }
        // The cross placement below depends on both primary axes, so it runs only once the value
        // option exists and a category axis is present.
        if (primaryValue != null)
        {
          primaryValueOption = this.CreateAxisOption(primaryValue, DvAxisType.Value, primaryPlots, hasSeries, true, scale, primaryBar, false, funnel, primaryStacked, secondaryStacked);
          axisOptionList.Add(primaryValueOption);
          if (primaryCategory != null)
          {
            // Cross value of the category axis, used for a custom crossing of the value axis.
            double categoryCross = primaryCategory.GetCrossValue();
            if (primaryCategory.CategoryType == CategoryType.TimeScale && primaryCategory.Crosses == AxisCrosses.Custom)
            {
              // With a custom crossing on a time axis, the value axis is moved only if the
              // crossing date lies inside the category range. A missing min or max leaves it
              // unmoved.
              if (primaryCategoryOption.min != null && primaryCategoryOption.max != null && primaryCategoryOption.min.value <= categoryCross && primaryCategoryOption.max.value >= categoryCross)
                primaryValueOption.origin = new double?(categoryCross);
            }
            else
            {
              // A visible category axis is placed by the value axis's Crosses. Maximum puts it at
              // Far (Near when the value axis is reversed) with origin at the value max. Minimum
              // mirrors this. Custom clamps the cross into the value range. Automatic on a log
              // scale uses origin 1. Otherwise origin 0 is used when the value range spans zero.
              if (primaryCategory.IsVisible)
              {
                // Reversing the value axis moves the category labels to the opposite side before
                // the position is chosen.
                if (primaryValue.ReversePlotOrder)
                  ChartOptionsBuilder.SwapLabelPosition(primaryCategoryOption);
                double valueCross = primaryValue.GetCrossValue();
                if (primaryValue.Crosses == AxisCrosses.Maximum)
                {
                  primaryCategoryOption.position = new AxisPosition?(AxisPosition.Far);
                  if (primaryValue.ReversePlotOrder)
                    primaryCategoryOption.position = new AxisPosition?(AxisPosition.Near);
                  if (primaryValueOption.max != null)
                    primaryCategoryOption.origin = new double?(primaryValueOption.max.value);
                }
                else if (primaryValue.Crosses == AxisCrosses.Minimum)
                {
                  primaryCategoryOption.position = new AxisPosition?(AxisPosition.Near);
                  if (primaryValue.ReversePlotOrder)
                    primaryCategoryOption.position = new AxisPosition?(AxisPosition.Far);
                  if (primaryValueOption.min != null)
                    primaryCategoryOption.origin = new double?(primaryValueOption.min.value);
                }
                else if (primaryValue.Crosses == AxisCrosses.Custom)
                {
                  // The custom crossing is clamped to the value range. A cross at 120 with a range
                  // of 0 to 100 gives an origin of 100, and −5 gives 0.
                  double origin = valueCross;
                  if (primaryValueOption.min != null && origin < primaryValueOption.min.value)
                    origin = primaryValueOption.min.value;
                  if (primaryValueOption.max != null && origin > primaryValueOption.max.value)
                    origin = primaryValueOption.max.value;
                  primaryCategoryOption.origin = new double?(origin);
                }
                else if (primaryValue.Crosses == AxisCrosses.Automatic && primaryValue.ScaleType == ScaleType.Logarithmic)
                  primaryCategoryOption.origin = new double?(1.0);
                else if (!waterfall && !primaryRadar && primaryCategory.Crosses != AxisCrosses.Custom && primaryValueOption.min != null && primaryValueOption.max != null && primaryValueOption.min.value < 0.0 && primaryValueOption.max.value >= 0.0)
                  primaryCategoryOption.origin = new double?(0.0);
              }
              // A visible value axis is placed by the category axis's Crosses in the same way. A
              // custom crossing is clamped into the category range.
              if (primaryValue.IsVisible)
              {
                if (primaryCategory.ReversePlotOrder)
                  ChartOptionsBuilder.SwapLabelPosition(primaryValueOption);
                if (primaryCategory.Crosses == AxisCrosses.Maximum)
                {
                  primaryValueOption.position = new AxisPosition?(AxisPosition.Far);
                  if (primaryCategory.ReversePlotOrder)
                    primaryValueOption.position = new AxisPosition?(AxisPosition.Near);
                }
                else if (primaryCategory.Crosses == AxisCrosses.Minimum)
                {
                  primaryValueOption.position = new AxisPosition?(AxisPosition.Near);
                  if (primaryCategory.ReversePlotOrder)
                    primaryValueOption.position = new AxisPosition?(AxisPosition.Far);
                }
                else if (primaryCategory.Crosses == AxisCrosses.Custom)
                {
                  double origin = categoryCross;
                  if (primaryCategoryOption.min != null && origin < primaryCategoryOption.min.value)
                    origin = primaryCategoryOption.min.value;
                  if (primaryCategoryOption.max != null && origin > primaryCategoryOption.max.value)
                    origin = primaryCategoryOption.max.value;
                  primaryValueOption.origin = new double?(origin);
                }
                // When the value axis crosses automatically and the value range spans zero, the
                // category axis sits at 0, except for waterfall and radar charts and custom
                // category crossings. Example: a range of −20 to 80 gives origin 0.
                if (!waterfall && !primaryRadar && primaryCategory.Crosses != AxisCrosses.Custom && primaryValue.Crosses == AxisCrosses.Automatic && primaryValueOption != null && primaryValueOption.min != null && primaryValueOption.max != null && primaryValueOption.min.value < 0.0 && primaryValueOption.max.value >= 0.0)
                  primaryCategoryOption.origin = new double?(0.0);
                // Likewise, when the category axis crosses automatically over a category range
                // that spans zero, the value axis sits at 0, unless the value axis has a custom
                // crossing.
                if (primaryValue.Crosses != AxisCrosses.Custom && primaryCategory.Crosses == AxisCrosses.Automatic && primaryCategoryOption != null && primaryCategoryOption.min != null && primaryCategoryOption.max != null && primaryCategoryOption.min.value < 0.0 && primaryCategoryOption.max.value >= 0.0)
                  primaryValueOption.origin = new double?(0.0);
              }
            }
          }
          // The reversed flag is set after the placement logic, which read ReversePlotOrder
          // directly.
          if (primaryValue.ReversePlotOrder)
            primaryValueOption.reversed = new bool?(true);
          // Waterfall category axes sit at Near, or at Far when the value axis is reversed, but
          // only when the value option has a minimum.
          if (waterfall && primaryCategoryOption != null)
          {
            if ((primaryValueOption != null ? primaryValueOption.min : null) != null)
              primaryCategoryOption.position = new AxisPosition?(primaryValue.ReversePlotOrder ? AxisPosition.Far : AxisPosition.Near);
          }
          // Radar value labels are turned by −90 degrees. A first angle of 30 becomes −60, and
          // with no angle −90 is inserted. CreateAxisOption always creates labelAngle, so Count is
          // safe.
          if (primaryRadar)
          {
            double angle;
            if (primaryValueOption.labelAngle.Count > 0)
            {
              double? firstAngle = primaryValueOption.labelAngle[0];
              if (firstAngle.HasValue)
              {
                angle = firstAngle.Value;
                primaryValueOption.labelAngle.RemoveAt(0);
                primaryValueOption.labelAngle.Insert(0, new double?(angle - 90.0));
              }
            }
            else
            {
              angle = 0.0;
              primaryValueOption.labelAngle.Insert(0, new double?(angle - 90.0));
            }
            // On radar charts the category grid uses the primary value axis's area stroke, and the
            // category range runs from 1 to the largest radar point count plus 1; 6 points give 1
            // to 7.
            if (primaryCategoryOption != null)
            {
              ColorRange gridStroke = ChartOptionsBuilder.CreateStrokeOption(primaryValue.AreaFormat, false, true, false);
              primaryCategoryOption.majorGridStyle = (IStyleOption) new _StyleOption();
              // A value axis area without a stroke leaves the colour and dash unset and uses a
              // width of 1.
              primaryCategoryOption.majorGridStyle.stroke = gridStroke?.Color;
              primaryCategoryOption.majorGridStyle.strokeWidth = new double?(gridStroke != null && gridStroke.Minimum != 0.0 ? gridStroke.Minimum : 1.0);
              primaryCategoryOption.majorGridStyle.strokeDasharray = gridStroke?.Label;
              model.Options.Add((IOption) primaryCategoryOption.majorGridStyle);
              primaryCategoryOption.majorGrid = true;
              int start = 1;
              primaryCategoryOption.min = (IValueOption) new _ValueOption()
              {
                value = (double) start,
                type = ValueOptionType.Number
              };
              primaryCategoryOption.max = (IValueOption) new _ValueOption()
              {
                value = (double) (this.GetMaxPointCount(this._model.Series) + start),
                type = ValueOptionType.Number
              };
            }
          }
          // Sunburst value axes are linear and shown as percentages.
          if (primaryValue.Chart.ChartType == ChartType.Sunburst)
          {
            primaryValueOption.scale = (IValueScaleOption) new _ValueScaleOption()
            {
              type = new ValueScaleType?(ValueScaleType.Linear)
            };
            primaryValueOption.percentage = new bool?(true);
          }
        }
        else if (pieBased)
        {
          // Pie charts without a value axis get a hidden linear percentage value axis for the
          // primary plots.
          _AxisOption axisOption = new _AxisOption()
          {
            plots = primaryPlots,
            type = DvAxisType.Value,
            position = new AxisPosition?(AxisPosition.None)
          };
          axisOption.scale = (IValueScaleOption) new _ValueScaleOption()
          {
            type = new ValueScaleType?(ValueScaleType.Linear)
          };
          axisOption.percentage = new bool?(true);
          axisOptionList.Add((IAxisOption) axisOption);
        }
        else if (funnel)
        {
          // Funnel charts without a value axis get a hidden value axis that only carries the
          // primary plots.
          axisOptionList.Add((IAxisOption) new _AxisOption()
          {
            plots = primaryPlots,
            type = DvAxisType.Value,
            position = new AxisPosition?(AxisPosition.None)
          });
        }
        // Secondary axes test their own group for series.
        hasSeries = model.HasAxisSeries(AxisGroup.Secondary);
        if (secondaryCategory != null)
        {
          // The secondary category axis is matched against the primary category option, or against
          // the primary value option when exactly one group is a bar group.
          sharedAxis = primaryCategoryOption;
          if (barMismatch)
            sharedAxis = primaryValueOption;
          secondaryCategoryOption = this.CreateAxisOption(secondaryCategory, DvAxisType.Category, secondaryPlots, hasSeries, secondaryCategory.IsNumericScale(), scale, secondaryBar, secondaryPadded, false, primaryStacked, secondaryStacked);
          // The axes compared are the ones that share a role. For a bar group, the value axis
          // stands in for the category axis.
          bool sameKind = ChartOptionsBuilder.AreSameKind(primaryBar ? primaryValue : primaryCategory, secondaryBar ? secondaryValue : secondaryCategory);
          secondaryCategoryOption.labelTemplate = new List<string>() { ChartOptionsBuilder.LabelTemplate };
          // When neither group is stacked and the axes are of the same kind, a hidden secondary
          // axis folds into the partner, and a visible one folds in only if the partner is hidden.
          // If both are visible in this branch, no secondary category option is added.
          if ((!primaryStacked && !secondaryStacked) & sameKind && sharedAxis != null)
          {
            if (!barMismatch && secondaryCategoryOption.position == AxisPosition.None)
            {
              if (mergeAxes)
              {
                sharedAxis.plots.AddRange((IEnumerable<string>) secondaryCategoryOption.plots);
              }
              else
              {
                // These are reference assignments, so the secondary option shares the partner's
                // min, max and unit objects, and later changes to those objects show in both.
                secondaryCategoryOption.max = sharedAxis.max;
                secondaryCategoryOption.min = sharedAxis.min;
                secondaryCategoryOption.majorUnit = sharedAxis.majorUnit;
                secondaryCategoryOption.minorUnit = sharedAxis.minorUnit;
                axisOptionList.Add(secondaryCategoryOption);
              }
            }
            else if (sharedAxis.position == AxisPosition.None)
            {
              if (mergeAxes)
              {
                // With mergeAxes, each of the two options receives the other's plot names, so both
                // list every plot.
                secondaryCategoryOption.plots.AddRange((IEnumerable<string>) sharedAxis.plots);
                sharedAxis.plots.AddRange((IEnumerable<string>) secondaryCategoryOption.plots);
              }
              else
              {
                secondaryCategoryOption.max = sharedAxis.max;
                secondaryCategoryOption.min = sharedAxis.min;
                secondaryCategoryOption.majorUnit = sharedAxis.majorUnit;
                secondaryCategoryOption.minorUnit = sharedAxis.minorUnit;
                axisOptionList.Add(secondaryCategoryOption);
              }
            }
          }
          else
          {
            // Separate secondary category axis: text categories get an ordinal scale, with the
            // same range rules as the primary axis except for stock and radar charts.
            if (!secondaryCategory.IsNumericScale() && !ChartConverter.IsStock(this._chart.ChartType) && !secondaryRadar)
            {
              secondaryCategoryOption.scale = (IValueScaleOption) new _ValueScaleOption()
              {
                type = new ValueScaleType?(ValueScaleType.Ordinal)
              };
              if (!(secondaryBar | secondaryColumn))
              {
                ChartSeries firstSeries = this._chart.SeriesCollection.GetSeriesByGroup(AxisGroup.Secondary)[0];
                // Between categories the range is 0.5 to N + 0.5; on tick marks it is 1 to N, so 4
                // categories give 0.5 to 4.5 or 1 to 4.
                if (secondaryCategory.IsBetweenCategories)
                {
                  secondaryCategoryOption.min = (IValueOption) new _ValueOption()
                  {
                    value = 0.5,
                    type = ValueOptionType.Number
                  };
                  double max = (firstSeries != null ? firstSeries.CategoryValues.Length : 0) + 0.5;
                  secondaryCategoryOption.max = (IValueOption) new _ValueOption()
                  {
                    value = max,
                    type = ValueOptionType.Number
                  };
                }
                else
                {
                  secondaryCategoryOption.min = (IValueOption) new _ValueOption()
                  {
                    value = 1.0,
                    type = ValueOptionType.Number
                  };
                  double max = firstSeries != null ? firstSeries.CategoryValues.Length : 0;
                  secondaryCategoryOption.max = (IValueOption) new _ValueOption()
                  {
                    value = max,
                    type = ValueOptionType.Number
                  };
                }
              }
            }
            // Padded secondary groups on a numeric axis get half a unit of padding, as for the
            // primary group.
            if (secondaryPadded && secondaryCategory.IsNumericScale())
              secondaryCategoryOption.axisPadding = 0.5;
            // A secondary radar category axis takes its grid stroke from its own axis format. A
            // missing stroke gives width 1 and an unset colour and dash. The range runs from 1 to
            // the largest radar point count plus 1.
            if (secondaryRadar)
            {
              ColorRange gridStroke = ChartOptionsBuilder.CreateStrokeOption(secondaryCategory.Format, false, true, false);
              secondaryCategoryOption.majorGridStyle = (IStyleOption) new _StyleOption();
              secondaryCategoryOption.majorGridStyle.stroke = gridStroke?.Color;
              secondaryCategoryOption.majorGridStyle.strokeWidth = new double?(gridStroke != null && gridStroke.Minimum != 0.0 ? gridStroke.Minimum : 1.0);
              secondaryCategoryOption.majorGridStyle.strokeDasharray = gridStroke?.Label;
              model.Options.Add((IOption) secondaryCategoryOption.majorGridStyle);
              secondaryCategoryOption.majorGrid = true;
              secondaryCategoryOption.min = (IValueOption) new _ValueOption()
              {
                value = 1.0,
                type = ValueOptionType.Number
              };
              secondaryCategoryOption.max = (IValueOption) new _ValueOption()
              {
                value = (double) (this.GetMaxPointCount(this._model.Series) + 1),
                type = ValueOptionType.Number
              };
            }
            // With error bars, any range on this axis is widened by the same GetMaxValue amounts
            // as the primary axis.
            if (hasErrorBars)
            {
              if (secondaryCategoryOption.max != null)
                secondaryCategoryOption.max.value += ChartOptionsBuilder.GetMaxValue(this._model.Series, true);
              if (secondaryCategoryOption.min != null)
                secondaryCategoryOption.min.value -= ChartOptionsBuilder.GetMaxValue(this._model.Series, false);
            }
            // When the secondary group holds plot1, its axis goes to the front of the list;
            // otherwise it is appended.
            plot1Secondary = secondaryPlots.IndexOf("plot1") > -1;
            bool separate;
            // The axis stays separate when there is no partner or when its position differs from
            // the partner's. Radar secondary axes always stay separate.
            if (sharedAxis != null)
              separate = secondaryCategoryOption.position != sharedAxis.position;
            else
              separate = true;
            if (separate | secondaryRadar)
            {
              if (plot1Secondary)
                axisOptionList.Insert(0, secondaryCategoryOption);
              else
                axisOptionList.Add(secondaryCategoryOption);
            }
            else if (plot1Secondary)
            {
              // The plot lists are combined so that plot1's group comes first. Secondary ["plot1"]
              // with shared ["plot2"] gives ["plot1","plot2"].
              List<string> plots = new List<string>();
              plots.AddRange((IEnumerable<string>) secondaryCategoryOption.plots);
              plots.AddRange((IEnumerable<string>) sharedAxis.plots);
              sharedAxis.plots = plots;
            }
            else
            {
              List<string> plots = new List<string>();
              plots.AddRange((IEnumerable<string>) sharedAxis.plots);
              plots.AddRange((IEnumerable<string>) secondaryCategoryOption.plots);
              sharedAxis.plots = plots;
            }
            // The reversed flag is set only for a separately handled secondary category axis.
            if (secondaryCategory.ReversePlotOrder)
              secondaryCategoryOption.reversed = new bool?(true);
          }
        }
        if (secondaryValue != null)
        {
          // The partner is normally the primary value axis. When exactly one group is a bar group,
          // the primary category axis takes its place, and its auto-maximum flag is checked
          // instead.
          Axis2 matchingAxis = primaryValue;
          sharedAxis = primaryValueOption;
          if (barMismatch)
          {
            sharedAxis = primaryCategoryOption;
            matchingAxis = primaryCategory;
          }
          secondaryValueOption = this.CreateAxisOption(secondaryValue, DvAxisType.Value, secondaryPlots, hasSeries, true, scale, secondaryBar, false, false, primaryStacked, secondaryStacked);
          // Same-kind secondary value axes reconcile with the partner in the same way as the
          // category axes: hidden ones fold in, and visible ones fold in only when the partner is
          // hidden.
          if (ChartOptionsBuilder.AreSameKind(primaryBar ? primaryCategory : primaryValue, secondaryBar ? secondaryCategory : secondaryValue) && sharedAxis != null)
          {
            // When the partner's maximum is automatic and both options have one, the partner's
            // maximum is raised to the larger value; 100 and 250 give 250. The value object is
            // changed in place.
            if (sharedAxis.max != null && secondaryValueOption.max != null && matchingAxis.MaximumIsAuto)
            {
              double max = Math.Max(sharedAxis.max.value, secondaryValueOption.max.value);
              sharedAxis.max.value = max;
            }
            if (secondaryValueOption.position == AxisPosition.None)
            {
              if (mergeAxes)
              {
                sharedAxis.plots.AddRange((IEnumerable<string>) secondaryValueOption.plots);
              }
              else
              {
                // The copied references mean this axis shows the partner's raised maximum as well.
                secondaryValueOption.max = sharedAxis.max;
                secondaryValueOption.min = sharedAxis.min;
                secondaryValueOption.majorUnit = sharedAxis.majorUnit;
                secondaryValueOption.minorUnit = sharedAxis.minorUnit;
                axisOptionList.Add(secondaryValueOption);
              }
            }
            else if (sharedAxis.position == AxisPosition.None)
            {
              // With mergeAxes, both options end up listing each other's plots, as for the
              // category axes.
              if (mergeAxes)
              {
                secondaryValueOption.plots.AddRange((IEnumerable<string>) sharedAxis.plots);
                sharedAxis.plots.AddRange((IEnumerable<string>) secondaryValueOption.plots);
              }
              else
              {
                secondaryValueOption.max = sharedAxis.max;
                secondaryValueOption.min = sharedAxis.min;
                secondaryValueOption.majorUnit = sharedAxis.majorUnit;
                secondaryValueOption.minorUnit = sharedAxis.minorUnit;
                axisOptionList.Add(secondaryValueOption);
              }
            }
          }
          else
          {
            // Cross placement for a separate secondary value axis follows the primary rules. A
            // custom value crossing is used as given without clamping, and the log check reads the
            // primary value axis's scale type.
            if (secondaryCategory != null)
            {
              // A custom crossing on a time-scale category axis moves the value axis only when the
              // crossing lies within the category option's range.
              double categoryCross = secondaryCategory.GetCrossValue();
              if (secondaryCategory.CategoryType == CategoryType.TimeScale && secondaryCategory.Crosses == AxisCrosses.Custom)
              {
                if (secondaryCategoryOption.min != null && secondaryCategoryOption.max != null && secondaryCategoryOption.min.value <= categoryCross && secondaryCategoryOption.max.value >= categoryCross)
                  secondaryValueOption.origin = new double?(categoryCross);
              }
              else
              {
                double valueCross = secondaryValue.GetCrossValue();
                if (secondaryCategory.IsVisible)
                {
                  if (secondaryValue.ReversePlotOrder)
                    ChartOptionsBuilder.SwapLabelPosition(secondaryCategoryOption);
                  // Maximum puts the category axis at Far (Near when the value axis is reversed)
                  // with origin at the value maximum; Minimum mirrors this.
                  if (secondaryValue.Crosses == AxisCrosses.Maximum)
                  {
                    secondaryCategoryOption.position = new AxisPosition?(AxisPosition.Far);
                    if (secondaryValue.ReversePlotOrder)
                      secondaryCategoryOption.position = new AxisPosition?(AxisPosition.Near);
                    if (secondaryValueOption.max != null)
                      secondaryCategoryOption.origin = new double?(secondaryValueOption.max.value);
                  }
                  else if (secondaryValue.Crosses == AxisCrosses.Minimum)
                  {
                    secondaryCategoryOption.position = new AxisPosition?(AxisPosition.Near);
                    if (secondaryValue.ReversePlotOrder)
                      secondaryCategoryOption.position = new AxisPosition?(AxisPosition.Far);
                    if (secondaryValueOption.min != null)
                      secondaryCategoryOption.origin = new double?(secondaryValueOption.min.value);
                  }
                  else if (secondaryValue.Crosses == AxisCrosses.Custom)
                    secondaryCategoryOption.origin = new double?(valueCross);
                  else if (secondaryValue.Crosses == AxisCrosses.Automatic && primaryValue != null && primaryValue.ScaleType == ScaleType.Logarithmic)
                    secondaryCategoryOption.origin = new double?(1.0);
                }
                // The secondary value axis goes to Far or Near according to the category axis's
                // crossing, or takes a custom crossing as its origin.
                if (secondaryValue.IsVisible)
                {
                  if (secondaryCategory.ReversePlotOrder)
                    ChartOptionsBuilder.SwapLabelPosition(secondaryValueOption);
                  if (secondaryCategory.Crosses == AxisCrosses.Maximum)
                  {
                    secondaryValueOption.position = new AxisPosition?(AxisPosition.Far);
                    if (secondaryCategory.ReversePlotOrder)
                      secondaryValueOption.position = new AxisPosition?(AxisPosition.Near);
                  }
                  else if (secondaryCategory.Crosses == AxisCrosses.Minimum)
                  {
                    secondaryValueOption.position = new AxisPosition?(AxisPosition.Near);
                    if (secondaryCategory.ReversePlotOrder)
                      secondaryValueOption.position = new AxisPosition?(AxisPosition.Far);
                  }
                  else if (secondaryCategory.Crosses == AxisCrosses.Custom)
                    secondaryValueOption.origin = new double?(categoryCross);
                }
              }
            }
            // A secondary radar value axis has no major grid. Its first label angle is the primary
            // category's first angle minus 90, so a primary angle of 0 gives −90.
            if (secondaryRadar)
            {
              secondaryValueOption.majorGrid = false;
              double firstAngle;
              if (primaryCategoryOption == null || primaryCategoryOption.labelAngle.Count <= 0)
                firstAngle = 0.0;
              else
                firstAngle = primaryCategoryOption.labelAngle[0].Value;
              double angle = firstAngle;
              if (secondaryValueOption.labelAngle.Count > 0)
                secondaryValueOption.labelAngle.RemoveAt(0);
              secondaryValueOption.labelAngle.Insert(0, new double?(angle - 90.0));
            }
            // As for the category axis, the group that holds plot1 decides whether the axis is
            // inserted at the front or appended.
            plot1Secondary = secondaryPlots.IndexOf("plot1") > -1;
            // The axis merges into the partner only when both share the same position, that
            // position is not None, and both or neither are radar axes.
            bool merge = sharedAxis != null && secondaryValueOption.position == sharedAxis.position && secondaryValueOption.position != AxisPosition.None && primaryRadar == secondaryRadar;
            if (merge)
            {
              if (plot1Secondary)
              {
                List<string> plots = new List<string>();
                plots.AddRange((IEnumerable<string>) secondaryValueOption.plots);
                plots.AddRange((IEnumerable<string>) sharedAxis.plots);
                sharedAxis.plots = plots;
              }
              else
              {
                List<string> plots = new List<string>();
                plots.AddRange((IEnumerable<string>) sharedAxis.plots);
                plots.AddRange((IEnumerable<string>) secondaryValueOption.plots);
                sharedAxis.plots = plots;
              }
            }
            else if (plot1Secondary)
              axisOptionList.Insert(0, secondaryValueOption);
            else
              axisOptionList.Add(secondaryValueOption);
            // The reversed flag is set only for a separately handled secondary value axis.
            if (secondaryValue.ReversePlotOrder)
              secondaryValueOption.reversed = new bool?(true);
          }
        }
        // With a secondary radar category axis, the axes are sorted by the name of their first
        // plot, and a value axis comes before a category axis with the same first plot. The first
        // category axis that does not cover plot1 is then hidden.
        if (secondaryRadar && secondaryCategory != null)
        {
          axisOptionList.Sort((first, second) =>
          {
            int result = first.plots[0].CompareTo(second.plots[0]);
            if (result == 0)
              result = first.type == DvAxisType.Value ? -1 : 1;
            return result;
          });
          foreach (IAxisOption axisOption in axisOptionList)
          {
            if (axisOption.type == DvAxisType.Category && !axisOption.plots.Contains("plot1"))
            {
              axisOption.position = new AxisPosition?(AxisPosition.None);
              break;
            }
          }
        }
      }
      return axisOptionList;
    }

    /// <summary>
    /// Returns the largest point count among radar series, using the category count or, when there
    /// are no categories, the value count. Non-radar series are skipped; radar series with 5 and 7
    /// categories give 7, and an empty list gives 0.
    /// </summary>
    private int GetMaxPointCount(List<ChartSeries> seriesList)
    {
      int maxCount = 0;
      foreach (ChartSeries series in seriesList)
      {
        if (ChartConverter.IsRadar(series.ChartType))
        {
          int length;
          if (series.CategoryValues != null && series.CategoryValues.Length != 0)
            length = series.CategoryValues.Length;
          else if (series.Values != null && series.Values.Length != 0)
            length = series.Values.Length;
          else
            length = 0;
          maxCount = Math.Max(maxCount, length);
        }
      }
      return maxCount;
    }

    /// <summary>
    /// Builds one axis option from a spreadsheet axis: ticks, grids, title, label padding and
    /// placement, number format and display units, units and padding, range and scale, text, line
    /// and background styles, and label angle. Several late steps clear the min and max set
    /// earlier.
    /// </summary>
    private IAxisOption CreateAxisOption(
        Axis2 axis,
        DvAxisType axisType,
        List<string> plots,
        bool hasAxisSeries,
        bool isNumericScale,
        int scale,
        bool isBar,
        bool isPadded,
        bool isFunnel,
        bool primaryStacked,
        bool secondaryStacked)
    {
      IAxisOption axisOption = (IAxisOption) new _AxisOption();
      axisOption.plots = plots;
      axisOption.type = axisType;
      _FormatOption format = new _FormatOption();
      format.value = axis.TickLabels.NumberFormat;
      axisOption.format = (IFormatOption) format;
      // Both lookups need the tick mark kind to be one of the four mapped values.
      axisOption.majorTicks = new DvTickMark?(TickMarkMap[axis.MajorTickMark]);
      axisOption.minorTicks = new DvTickMark?(TickMarkMap[axis.MinorTickMark]);
      axisOption.position = new AxisPosition?(ChartOptionsBuilder.GetAxisPosition(axis));
      axisOption.majorGrid = axis.HasMajorGridlines;
      axisOption.minorGrid = axis.HasMinorGridlines;
      // Major ticks are 3 and minor ticks 2. Cross ticks extend on both sides and are doubled to 6
      // and 4.
      axisOption.majorTickSize = new double?(3.0);
      axisOption.minorTickSize = new double?(2.0);
      if (axisOption.majorTicks == DvTickMark.Cross)
        axisOption.majorTickSize = axisOption.majorTickSize * 2;
      if (axisOption.minorTicks == DvTickMark.Cross)
        axisOption.minorTickSize = axisOption.minorTickSize * 2;
      ChartType chartType = axis.Chart.ChartType;
      // Category labels on pie and radar charts hide when they overlap.
      if (ChartConverter.IsPie(chartType) || ChartConverter.IsRadar(chartType))
      {
        if (axis.Type == AxisType.Category)
          axisOption.overlappingLabels = new OverlappingLabels?(OverlappingLabels.Hide);
      }
      if (axis.HasTitle)
      {
        // Trailing newlines are trimmed from explicit title text. Empty text falls back to the
        // title's default text.
        axisOption.title = !string.IsNullOrEmpty(axis.AxisTitle.Text) ? ChartOptionsBuilder.TrimTrailingNewlines(axis.AxisTitle.Text) : axis.AxisTitle.DefaultText;
        axisOption.titleStyle = this.CreateAxisTitleStyle(axis, false, scale, true, false);
      }
      else
        axisOption.title = "";
      // Grid styles exist only for gridlines with a stroke; GetGridlineFormat supplies a default
      // format for unformatted radar gridlines.
      IStyleOption majorGridStyle = this.CreateGridLineStyle(ChartOptionsBuilder.CreateStrokeOption(this.GetGridlineFormat(axis.MajorGridlines), false, true, false));
      IStyleOption minorGridStyle = this.CreateGridLineStyle(ChartOptionsBuilder.CreateStrokeOption(this.GetGridlineFormat(axis.MinorGridlines), false, true, false));
      if (majorGridStyle != null)
        axisOption.majorGridStyle = majorGridStyle;
      if (minorGridStyle != null)
        axisOption.minorGridStyle = minorGridStyle;
      bool isStock = ChartConverter.IsStock(axis.Chart.ChartType);
      bool isValueAxis = axisType == DvAxisType.Value;
      bool isSeriesValueAxis = isValueAxis & hasAxisSeries;
      bool hasErrorBars = ChartOptionsBuilder.HasErrorBars(this._model.Series);
      // When the series collection auto-scales, the automatic min and max are dropped at the end,
      // whatever was computed for them in between.
      bool autoScaled = axis.Chart.SeriesCollection.HasAutoScaling;
      // All four padding sides start empty and two of them become 5 px. BuildConfig later reads
      // the top and bottom values, so every side must exist.
      axisOption.labelStyle = (ILabelStyleOption) new _LabelStyleOption();
      axisOption.labelStyle.padding = (IPaddingOption) new _PaddingOption();
      axisOption.labelStyle.padding.left = (IValueOption) new _ValueOption();
      axisOption.labelStyle.padding.right = (IValueOption) new _ValueOption();
      axisOption.labelStyle.padding.top = (IValueOption) new _ValueOption();
      axisOption.labelStyle.padding.bottom = (IValueOption) new _ValueOption();
      this._model.Options.Add((IOption) axisOption.labelStyle.padding);
      // Horizontal (bar or funnel) charts swap axis orientation, so the padded sides swap as well.
      // Non-bar category and bar value axes pad top and bottom; bar category and non-bar value
      // axes pad left and right.
      if (axisType == DvAxisType.Category)
      {
        if (!isBar && !isFunnel)
        {
          axisOption.labelStyle.padding.bottom = (IValueOption) new _ValueOption()
          {
            type = ValueOptionType.Pixel,
            value = 5.0
          };
          axisOption.labelStyle.padding.top = (IValueOption) new _ValueOption()
          {
            type = ValueOptionType.Pixel,
            value = 5.0
          };
        }
        else
        {
          axisOption.labelStyle.padding.left = (IValueOption) new _ValueOption()
          {
            type = ValueOptionType.Pixel,
            value = 5.0
          };
          axisOption.labelStyle.padding.right = (IValueOption) new _ValueOption()
          {
            type = ValueOptionType.Pixel,
            value = 5.0
          };
        }
      }
      else if (!isBar && !isFunnel)
      {
        axisOption.labelStyle.padding.left = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.Pixel,
          value = 5.0
        };
        axisOption.labelStyle.padding.right = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.Pixel,
          value = 5.0
        };
      }
      else
      {
        axisOption.labelStyle.padding.bottom = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.Pixel,
          value = 5.0
        };
        axisOption.labelStyle.padding.top = (IValueOption) new _ValueOption()
        {
          type = ValueOptionType.Pixel,
          value = 5.0
        };
      }
      // A category axis that is not a value scale and whose names are all empty hides its labels.
      // NextToAxis leaves the position unset; the other values go through LabelPositionMap.
      if (!isValueAxis && axis.CategoryType != CategoryType.ValueScale && ChartOptionsBuilder.AllEmpty(axis.CategoryNames))
        axisOption.labels = new AxisPosition?(AxisPosition.None);
      else if (axis.TickLabelPosition == TickLabelPosition.NextToAxis)
        axisOption.labels = new AxisPosition?();
      else
        axisOption.labels = LabelPositionMap[axis.TickLabelPosition];
      // Because | binds tighter than &&, format rules apply to scatter, bubble or value axes whose
      // format is not General, and never on percent-stacked charts.
      if (axis.TickLabels.NumberFormat != "General")
      {
        if ((ChartConverter.IsScatter(chartType) || ChartConverter.IsBubble(chartType)) | isValueAxis && !ChartConverter.IsPercentStacked(chartType))
          axisOption.rules = ChartOptionsBuilder.CreateRules((Worksheet2) (object) this._anchor, axis.TickLabels.NumberFormat);
      }
      if (axis.DisplayUnit != DisplayUnit.None)
      {
        if (axis.HasDisplayUnitLabel)
          axisOption.unitLabel = ChartOptionsBuilder.CreateUnitLabel(axis, scale);
        double displayUnitValue = axis.GetDisplayUnitValue(axis.DisplayUnit);
        _FormatOption unitFormat = new _FormatOption();
        unitFormat.value = $"{{formatter:{axis.TickLabels.NumberFormat},displayUnitValue:{displayUnitValue}}}";
        axisOption.format = (IFormatOption) unitFormat;
      }
      bool isDateAxis = axis.IsDateAxis();
      // An explicit major or minor unit uses its own time scale; an automatic one falls back to
      // the base unit.
      TimeUnit majorTimeUnit = !axis.MajorUnitIsAuto ? axis.MajorUnitScale : axis.BaseUnit;
      TimeUnit minorTimeUnit = !axis.MinorUnitIsAuto ? axis.MinorUnitScale : axis.BaseUnit;
      // On date axes, the date mode comes from the base unit whenever either unit is explicit, and
      // each explicit unit carries its own date mode. An explicit major unit also hides
      // overlapping labels.
      if (isDateAxis)
      {
        if (!axis.MajorUnitIsAuto || !axis.MinorUnitIsAuto)
          axisOption.dateMode = new DateMode?((DateMode) Enum.Parse(typeof (DateMode), TimeUnitNames[axis.BaseUnit]));
        if (!axis.MajorUnitIsAuto)
        {
          axisOption.majorUnit = (IAxisUnitOption) new _AxisUnitOption()
          {
            value = new double?(axis.MajorUnit),
            dateMode = new DateMode?((DateMode) Enum.Parse(typeof (DateMode), TimeUnitNames[majorTimeUnit]))
          };
          axisOption.overlappingLabels = new OverlappingLabels?(OverlappingLabels.Hide);
        }
        if (!axis.MinorUnitIsAuto)
          axisOption.minorUnit = (IAxisUnitOption) new _AxisUnitOption()
          {
            value = new double?(axis.MinorUnit),
            dateMode = new DateMode?((DateMode) Enum.Parse(typeof (DateMode), TimeUnitNames[minorTimeUnit]))
          };
      }
      else if (isNumericScale)
      {
        if (!axis.MajorUnitIsAuto)
        {
          axisOption.majorUnit = (IAxisUnitOption) new _AxisUnitOption()
          {
            value = new double?(axis.MajorUnit)
          };
          axisOption.overlappingLabels = new OverlappingLabels?(OverlappingLabels.Hide);
        }
        if (!axis.MinorUnitIsAuto)
          axisOption.minorUnit = (IAxisUnitOption) new _AxisUnitOption()
          {
            value = new double?(axis.MinorUnit)
          };
      }
      // A text category axis placed between categories with tick-mark spacing above 1 turns the
      // spacing into the unit for ticks that are automatic and visible. Spacing 3 gives a major
      // unit of 3.
      if (axisOption.type == DvAxisType.Category && axis.IsBetweenCategories)
      {
        double spacing = axis.TickMarkSpacing;
        if (!ChartConverter.IsScatter(chartType) && !ChartConverter.IsStock(chartType) && spacing > 1.0 && !(isNumericScale | isDateAxis))
        {
          if (axis.MajorTickMark != TickMark.None && axis.MajorUnitIsAuto)
          {
            double majorValue = spacing;
            if (axisOption.majorUnit != null)
            {
              double? unit = axisOption.majorUnit.value;
              if (unit.HasValue)
              {
                unit = axisOption.majorUnit.value;
                majorValue = unit.Value * axis.TickMarkSpacing;
              }
            }
            axisOption.majorUnit = (IAxisUnitOption) new _AxisUnitOption()
            {
              value = new double?(majorValue)
            };
          }
          if (axis.MinorTickMark != TickMark.None && axis.MinorUnitIsAuto)
          {
            double minorValue = spacing;
            if (axisOption.minorUnit != null)
            {
              double? unit = axisOption.minorUnit.value;
              if (unit.HasValue)
              {
                unit = axisOption.minorUnit.value;
                minorValue = unit.Value * axis.TickMarkSpacing;
              }
            }
            axisOption.minorUnit = (IAxisUnitOption) new _AxisUnitOption()
            {
              value = new double?(minorValue)
            };
          }
        }
      }
      // Category axes whose effective type is category scale are always ordinal.
      if (axis.Type == AxisType.Category && axis.EffectiveCategoryType == CategoryType.CategoryScale)
        axisOption.scale = (IValueScaleOption) new _ValueScaleOption()
        {
          type = new ValueScaleType?(ValueScaleType.Ordinal)
        };
      // Explicit label spacing adds a plugin carrying the label interval and hides overlapping
      // labels.
      if (!axis.IsTickLabelSpacingAuto)
      {
        IConfigPluginOption plugin = (IConfigPluginOption) new _ConfigPluginOption()
        {
          name = "ExcelIntervalHiddenAxis",
          type = "Axis"
        };
        _ExcelIntervalHiddenAxisPluginOption pluginArguments = new _ExcelIntervalHiddenAxisPluginOption();
        pluginArguments.labelInterval = (double) axis.TickLabelSpacing;
        plugin.arguments = (IOption) pluginArguments;
        axisOption.plugins = new List<IConfigPluginOption>();
        axisOption.plugins.Add(plugin);
        axisOption.overlappingLabels = new OverlappingLabels?(OverlappingLabels.Hide);
        // With major gridlines only, the grid moves to the minor slot and the major unit becomes
        // 1. The minor unit becomes the old major unit or, when none exists, the tick-mark
        // spacing, which is also sent as the plugin's major tick interval.
        if (axis.HasMajorGridlines && !axis.HasMinorGridlines && !axis.IsTickLabelSpacingAuto)
        {
          axisOption.minorGrid = axisOption.majorGrid;
          axisOption.majorGrid = false;
          axisOption.minorGridStyle = axisOption.majorGridStyle;
          axisOption.majorGridStyle = (IStyleOption) null;
          axisOption.minorUnit = axisOption.majorUnit;
          axisOption.majorUnit = (IAxisUnitOption) new _AxisUnitOption()
          {
            value = new double?(1.0)
          };
          if (axisOption.minorUnit == null)
          {
            axisOption.minorUnit = (IAxisUnitOption) new _AxisUnitOption()
            {
              value = new double?((double) axis.TickMarkSpacing)
            };
            pluginArguments.majorTickInterval = (double) axis.TickMarkSpacing;
          }
        }
        else
        {
          // The intervals default to the label spacing. An explicit unit is multiplied by the
          // tick-mark spacing; a major unit of 2 with spacing 3 gives 6. Both axis units then
          // become 1.
          double majorInterval = (double) axis.TickLabelSpacing;
          double minorInterval = (double) axis.TickLabelSpacing;
          if (!axis.MajorUnitIsAuto)
            majorInterval = axis.MajorUnit * axis.TickMarkSpacing;
          if (!axis.MinorUnitIsAuto)
            minorInterval = axis.MinorUnit * axis.TickMarkSpacing;
          pluginArguments.majorTickInterval = majorInterval;
          pluginArguments.minorTickInterval = minorInterval;
          axisOption.majorUnit = (IAxisUnitOption) new _AxisUnitOption()
          {
            value = new double?(1.0)
          };
          axisOption.minorUnit = (IAxisUnitOption) new _AxisUnitOption()
          {
            value = new double?(1.0)
          };
        }
      }
      // Padded date axes get half a day in milliseconds per major time unit (Days gives
      // 43,200,000). Other padded axes crossing between categories get 0.5.
      if (isPadded)
      {
        if (isDateAxis)
          axisOption.axisPadding = 43200000.0 * TimeUnitDays[majorTimeUnit];
        else if (axis.CrossesBetweenCategories())
          axisOption.axisPadding = 0.5;
      }
      // Stock value axes always take the axis's scale bounds as they are.
      bool rawRange = isValueAxis & isStock;
      bool isRadar = ChartConverter.IsRadar(axis.Chart.ChartType);
      if (rawRange)
      {
        axisOption.max = (IValueOption) new _ValueOption()
        {
          value = axis.MaximumScale,
          type = ValueOptionType.Number
        };
        axisOption.min = (IValueOption) new _ValueOption()
        {
          value = axis.MinimumScale,
          type = ValueOptionType.Number
        };
      }
      else
      {
        // Numeric axes that are not series value axes get explicit bounds even when they are
        // automatic.
        bool forceRange = isNumericScale && !isSeriesValueAxis;
        if (!axis.MaximumIsAuto | forceRange)
        {
          // On percent-stacked charts the scale is recalculated before the value-axis maximum is
          // read.
          if (ChartConverter.IsPercentStacked(axis.Chart.ChartType) & isValueAxis)
            axis.Chart.SeriesCollection.RecalculateScale();
          double max = axis.MaximumScale;
          // Date bounds are OLE serial dates and are converted to timestamps to match the data
          // values.
          if (isDateAxis)
            max = DateConverter.ToTimestamp(OleDateConverter.ToDateTime(max));
          axisOption.max = (IValueOption) new _ValueOption()
          {
            value = max,
            type = ValueOptionType.Number
          };
        }
        // With error bars, automatic bounds are dropped and explicit ones are kept.
        if (hasErrorBars && axis.MaximumIsAuto && axisOption.max != null)
          axisOption.max = (IValueOption) null;
        if (!axis.MinimumIsAuto | forceRange)
        {
          double min = axis.MinimumScale;
          if (isDateAxis)
            min = DateConverter.ToTimestamp(OleDateConverter.ToDateTime(min));
          axisOption.min = (IValueOption) new _ValueOption()
          {
            value = min,
            type = ValueOptionType.Number
          };
        }
        if (hasErrorBars && axis.MinimumIsAuto && axisOption.min != null)
          axisOption.min = (IValueOption) null;
      }
      // A logarithmic scale applies only to axes that are not series value axes and that
      // NeedsLabels accepts. Automatic bounds are dropped so that the log scale picks its own.
      if (!isSeriesValueAxis && ChartOptionsBuilder.NeedsLabels(isValueAxis, chartType) && axis.ScaleType == ScaleType.Logarithmic)
      {
        axisOption.scale = (IValueScaleOption) new _ValueScaleOption()
        {
          type = new ValueScaleType?(ValueScaleType.Log)
        };
        axisOption.logBase = new double?(axis.LogBase);
        if (axis.MaximumIsAuto)
          axisOption.max = (IValueOption) null;
        if (axis.MinimumIsAuto)
          axisOption.min = (IValueOption) null;
      }
      // A numeric value axis whose group has series takes its bounds from ComputeAxisBounds and
      // becomes a linear percentage axis.
      if (isSeriesValueAxis & isNumericScale)
      {
        AxisScaleRange range = ChartOptionsBuilder.ComputeAxisBounds(axis);
        axisOption.min = (IValueOption) new _ValueOption()
        {
          value = range.Minimum,
          type = ValueOptionType.Number
        };
        axisOption.max = (IValueOption) new _ValueOption()
        {
          value = range.Maximum,
          type = ValueOptionType.Number
        };
        // Any non-empty or linked number format is replaced with "0%". Only an empty, unlinked
        // format is kept.
        if (!string.IsNullOrEmpty(axisOption.format.value) || axis.TickLabels.IsNumberFormatLinked)
        {
          _FormatOption percentFormat = new _FormatOption();
          percentFormat.value = "0%";
          axisOption.format = (IFormatOption) percentFormat;
        }
        axisOption.scale = (IValueScaleOption) new _ValueScaleOption()
        {
          type = new ValueScaleType?(ValueScaleType.Linear)
        };
        axisOption.percentage = new bool?(true);
      }
      // Tick label text is centred. A missing or zero font size defaults to 10 × scale, and the
      // style is registered only when a font exists.
      axisOption.textStyle = (ITextStyleOption) new _TextStyleOption();
      axisOption.textStyle.alignment = new HAlign?(HAlign.Center);
      IFontFormat textFormat = axis.TickLabels.Font;
      if (textFormat != null)
      {
        axisOption.textStyle.color = ChartConverter.ColorToCss(textFormat.Color, false, true, false);
        axisOption.textStyle.fontFamily = textFormat.Name;
        if (textFormat.Size > 0.0)
          axisOption.textStyle.fontSize = (textFormat.Size * scale).ToString() ?? "";
        else
          axisOption.textStyle.fontSize = (10 * scale).ToString() ?? "";
        this._model.TextStyles.Add(axisOption.textStyle);
      }
      // The axis line and both tick kinds share the line colour and width, with a width of 1 when
      // Minimum is not positive. Radar axes hide the line by setting its width to 0 but keep the
      // tick widths.
      ColorRange lineStroke = ChartOptionsBuilder.CreateStrokeOption(axis.Format, false, true, false);
      if (lineStroke != null)
      {
        string css = ChartOptionsBuilder.GetColorString(axis.Format.Line.Color, false, true, false);
        axisOption.lineStyle = (IStyleOption) new _StyleOption();
        axisOption.lineStyle.stroke = (IColorOption) new _CssColorOption()
        {
          color = css
        };
        axisOption.lineStyle.strokeWidth = new double?(lineStroke.Minimum > 0.0 ? lineStroke.Minimum : 1.0);
        axisOption.lineStyle.strokeDasharray = lineStroke.Label;
        axisOption.majorTickStyle = (IStyleOption) new _StyleOption();
        axisOption.majorTickStyle.stroke = (IColorOption) new _CssColorOption()
        {
          color = css
        };
        axisOption.majorTickStyle.strokeWidth = new double?(lineStroke.Minimum > 0.0 ? lineStroke.Minimum : 1.0);
        axisOption.minorTickStyle = (IStyleOption) new _StyleOption();
        axisOption.minorTickStyle.stroke = (IColorOption) new _CssColorOption()
        {
          color = css
        };
        axisOption.minorTickStyle.strokeWidth = new double?(lineStroke.Minimum > 0.0 ? lineStroke.Minimum : 1.0);
        if (isRadar)
          axisOption.lineStyle.strokeWidth = new double?(0.0);
        this._model.Options.Add((IOption) axisOption.lineStyle);
        this._model.Options.Add((IOption) axisOption.majorTickStyle);
        this._model.Options.Add((IOption) axisOption.minorTickStyle);
      }
      // The axis area fill becomes the axis background only when a fill colour is produced.
      IColorOption background = ChartOptionsBuilder.CreateFillColor(axis.AreaFormat.Fill, false, true, false, false);
      if (background != null)
      {
        axisOption.style = (IStyleOption) new _StyleOption();
        axisOption.style.fill = background;
      }
      // Rotate90 gives 90 and Rotate270 gives −89.99. A custom angle of −90 is also sent as
      // −89.99, so an angle of exactly −90 is never emitted. Other directions add no angle.
      axisOption.labelAngle = new List<double?>();
      if (axis.TickLabels.Direction != default (TextDirection))
      {
        switch (axis.TickLabels.Direction)
        {
          case TextDirection.Rotate90:
            axisOption.labelAngle.Add(new double?(90.0));
            break;
          case TextDirection.Rotate270:
            axisOption.labelAngle.Add(new double?(-89.99));
            break;
        }
      }
      else if (axis.TickLabels.HasCustomAngle)
      {
        double angle = axis.TickLabels.Angle;
        if (angle == -90.0)
          angle = -89.99;
        axisOption.labelAngle.Add(new double?(angle));
      }
      // These run after every bound computed above, including the percentage bounds, so
      // auto-scaled automatic bounds always end up null.
      if (autoScaled && axis.MaximumIsAuto && axisOption.max != null)
        axisOption.max = (IValueOption) null;
      if (autoScaled && axis.MinimumIsAuto && axisOption.min != null)
        axisOption.min = (IValueOption) null;
      // Sunburst axes are hidden and have no bounds.
      if (axis.Chart.ChartType == ChartType.Sunburst)
      {
        axisOption.position = new AxisPosition?(AxisPosition.None);
        axisOption.max = (IValueOption) null;
        axisOption.min = (IValueOption) null;
      }
      // Category axes of a stacked group have no explicit bounds.
      if ((axis.AxisGroup == AxisGroup.Primary && axisOption.type == DvAxisType.Category) & primaryStacked || (axis.AxisGroup == AxisGroup.Secondary && axisOption.type == DvAxisType.Category) & secondaryStacked)
      {
        axisOption.max = (IValueOption) null;
        axisOption.min = (IValueOption) null;
      }
      return axisOption;
    }

    /// <summary>
    /// Builds the axis title style from the title font. A size of 0 or less becomes 10, which is
    /// then multiplied by scale. The style is registered in the model.
    /// </summary>
    private ILabelStyleOption CreateAxisTitleStyle(
        Axis2 axis,
        bool isPrint,
        int scale,
        bool useTheme,
        bool isDark = false)
    {
      _LabelStyleOption labelStyle = new _LabelStyleOption();
      string fontSize = ((axis.AxisTitle.Font.Size <= 0.0 ? 10.0 : axis.AxisTitle.Font.Size) * scale).ToString() ?? "";
      ((_BaseTextStyleOption) labelStyle).color = ChartConverter.ColorToCss(axis.AxisTitle.Font.Color, isPrint, useTheme, isDark);
      ((_BaseTextStyleOption) labelStyle).fontFamily = axis.AxisTitle.Font.Name;
      ((_BaseTextStyleOption) labelStyle).fontSize = fontSize;
      this._model.TextStyles.Add((ITextStyleOption) labelStyle);
      return (ILabelStyleOption) labelStyle;
    }

    /// <summary>
    /// Returns null when there is no stroke. Otherwise the width is set only when positive, the
    /// colour only when present, and the dash pattern always, and the style is registered.
    /// </summary>
    private IStyleOption CreateGridLineStyle(ColorRange stroke)
    {
      IStyleOption styleOption = null;
      if (stroke != null)
      {
        styleOption = (IStyleOption) new _StyleOption();
        if (stroke.Minimum > 0.0)
          styleOption.strokeWidth = new double?(stroke.Minimum);
        if (stroke.Color != null)
          styleOption.stroke = stroke.Color;
        styleOption.strokeDasharray = stroke.Label;
        this._model.Options.Add((IOption) styleOption);
        return styleOption;
      }
      return null;
    }

    /// <summary>
    /// Returns true when the chart type satisfies the predicate. When the chart type is the enum
    /// default, it returns true only if every series in the group satisfies it, and an empty group
    /// counts as true. Any other chart type gives false.
    /// </summary>
    private static bool AllSeriesMatch(
        Chart2 chart,
        AxisGroup group,
        Func<ChartType, bool> predicate)
    {
      if (predicate(chart.ChartType))
        return true;
      if (chart.ChartType == default (ChartType))
      {
        List<ChartSeries> seriesList = chart.SeriesCollection.GetSeriesByGroup(group);
        bool result = true;
        foreach (ChartSeries series in seriesList)
        {
          if (!predicate(series.ChartType))
          {
            result = false;
            break;
          }
        }
        return result;
      }
      return false;
    }

    private static bool IsBarGroup(Chart2 chart, AxisGroup group)
    {
      return AllSeriesMatch(chart, group, new Func<ChartType, bool>(ChartConverter.IsBar));
    }

    private static bool IsPaddedGroup(Chart2 chart, AxisGroup group)
    {
      return AllSeriesMatch(chart, group, new Func<ChartType, bool>(ChartConverter.IsCategoryPadded));
    }

    private static bool IsRadarGroup(Chart2 chart, AxisGroup group)
    {
      return AllSeriesMatch(chart, group, new Func<ChartType, bool>(ChartConverter.IsRadar));
    }

    private static bool IsColumnGroup(Chart2 chart, AxisGroup group)
    {
      return AllSeriesMatch(chart, group, new Func<ChartType, bool>(ChartConverter.IsColumn));
    }

    private static bool IsStackedGroup(Chart2 chart, AxisGroup group)
    {
      return AllSeriesMatch(chart, group, new Func<ChartType, bool>(ChartConverter.IsStacked));
    }

    /// <summary>
    /// Returns null when the chart has no title. Styling is added only when the resolved title text
    /// is non-empty.
    /// </summary>
    private IHeaderOption CreateHeader(Drawing.ChartShape shape, int scale)
    {
      ChartTitle2 title = this._chart.Title;
      if (title == null)
        return (IHeaderOption) null;
      IHeaderOption headerOption = (IHeaderOption) new _HeaderOption();
      headerOption.title = this.GetTitleText(shape, title);
      if (!string.IsNullOrEmpty(headerOption.title))
      {
        headerOption.textStyle = (ITextStyleOption) new _TextStyleOption();
        headerOption.textStyle.color = ChartConverter.ColorToCss(((TitleBase) title).Font.Color, false, true, false);
        headerOption.textStyle.fontFamily = ((TitleBase) title).Font.Name;
        if (((TitleBase) title).Font.Italic)
          headerOption.textStyle.fontStyle = new FontStyle?(FontStyle.Italic);
        if (((TitleBase) title).Font.Bold)
          headerOption.textStyle.fontWeight = "Bold";
        // The font size is taken from the first run of the first paragraph, then that paragraph,
        // then the title font, each only when explicitly set, and finally DefaultFontSize. With an
        // unset run and a paragraph at 14, the size is 14.
        double fontSize = 0.0;
        bool found = false;
        ITextRange paragraphs = title.TextFrame.TextRange.Paragraphs;
        if (paragraphs != null && paragraphs.Count > 0)
        {
          ITextRange runs = title.TextFrame.TextRange.Paragraphs[0].Runs;
          if (runs != null && runs.Count > 0 && ((FontImpl) (object) runs[0].Font).IsPropertySet(FontProperty.Size, false))
          {
            fontSize = runs[0].Font.Size;
            found = true;
          }
          else if (((FontImpl) (object) paragraphs[0].Font).IsPropertySet(FontProperty.Size, false))
          {
            fontSize = paragraphs[0].Font.Size;
            found = true;
          }
        }
        if (!found && ((FontImpl) (object) ((TitleBase) title).Font).IsPropertySet(FontProperty.Size, false))
          fontSize = ((TitleBase) title).Font.Size;
        fontSize = fontSize > 0.0 ? fontSize : title.DefaultFontSize;
        headerOption.textStyle.fontSize = (fontSize * scale).ToString() ?? "";
        this._model.TextStyles.Add(headerOption.textStyle);
        // The fill is always written from the title fill colour. Stroke width, colour and dash are
        // written only when a stroke exists.
        headerOption.style = (IStyleOption) new _StyleOption();
        headerOption.style.fill = (IColorOption) new _CssColorOption()
        {
          color = ChartOptionsBuilder.GetColorString(title.ChartFormat.Fill.Color, false, true, false)
        };
        ColorRange titleStroke = ChartOptionsBuilder.CreateStrokeOption(title.ChartFormat, false, true, false);
        if (titleStroke != null)
        {
          headerOption.style.strokeWidth = new double?(titleStroke.Minimum > 0.0 ? ChartOptionsBuilder.ScaleStrokeWidth(titleStroke.Minimum, (double) scale) : 1.0);
          string str = ChartOptionsBuilder.GetColorString(title.ChartFormat.Line.Color, false, true, false);
          headerOption.style.stroke = (IColorOption) new _CssColorOption()
          {
            color = str
          };
          headerOption.style.strokeDasharray = titleStroke.Label;
          this._model.Options.Add((IOption) headerOption.style);
        }
      }
      return headerOption;
    }

    /// <summary>
    /// Explicit title text wins. Otherwise a chart with exactly one series that is neither
    /// hierarchical nor funnel uses that series' name. In every other case, or when the name is
    /// null, the title's default text is used.
    /// </summary>
    private string GetTitleText(Drawing.ChartShape shape, ChartTitle2 title)
    {
      if (!string.IsNullOrEmpty(title.Text))
        return title.Text;
      string str = (string) null;
      if (this._model.Series.Count == 1 && !ChartConverter.IsHierarchical(this._model.Series[0].ChartType) && !ChartConverter.IsFunnel(this._model.Series[0].ChartType))
        str = this._model.Series[0].Name;
      if (str == null)
        str = title.DefaultText;
      return str;
    }

    /// <summary>
    /// The fill is set only when the plot area has a format; CreateFillColor may still return null.
    /// </summary>
    private IStyleOption CreateAreaStyle(
        ChartPlotArea area,
        bool isPrint,
        bool useTheme,
        bool isDark = false)
    {
      IStyleOption styleOption = (IStyleOption) new _StyleOption();
      ChartFillFormat fillLineFormat = ((ChartElement) area).Format;
      if (fillLineFormat != null)
        styleOption.fill = ChartOptionsBuilder.CreateFillColor(fillLineFormat.Fill, isPrint, useTheme, isDark, false);
      return styleOption;
    }

    /// <summary>
    /// Colour and family come from the plot-area font, and the size is written and registered only
    /// when it is positive.
    /// </summary>
    private ITextStyleOption CreateAreaTextStyle(
        ChartPlotArea area,
        bool isPrint,
        int scale,
        bool useTheme,
        bool isDark = false)
    {
      ITextStyleOption textStyle = (ITextStyleOption) new _TextStyleOption();
      IFontFormat textFormat = area.Font;
      if (textFormat != null)
      {
        textStyle.color = ChartConverter.ColorToCss(textFormat.Color, isPrint, useTheme, isDark);
        textStyle.fontFamily = textFormat.Name;
        if (textFormat.Size > 0.0)
        {
          textStyle.fontSize = (textFormat.Size * scale).ToString() ?? "";
          this._model.TextStyles.Add(textStyle);
        }
      }
      return textStyle;
    }

    /// <summary>
    /// Unpacks a plot source into its series and data name.
    /// </summary>
    private IDataOption CreateDataOption(
        ChartSeriesModel model,
        ColorEncodingSource source,
        IDrawingAnchor anchor,
        object[] primaryLabels,
        object[] secondaryLabels)
    {
      return this.CreateDataOption(model, source.Series, anchor, source.DataName, primaryLabels, secondaryLabels);
    }

    /// <summary>
    /// Hierarchical charts take the rows from the first series' hierarchy data; other charts build
    /// them with FillDataValues. On gridless or area charts with a numeric category axis, the rows
    /// are then sorted by the first series' axis field.
    /// </summary>
    private IDataOption CreateDataOption(
        ChartSeriesModel model,
        List<ChartSeries> seriesList,
        IDrawingAnchor anchor,
        string name,
        object[] primaryLabels,
        object[] secondaryLabels)
    {
      Chart2 chart = model.Chart;
      List<object> values = new List<object>();
      if (seriesList != null && seriesList.Count > 0 && seriesList[0] != null && ChartConverter.IsHierarchical(seriesList[0].ChartType))
        values = seriesList[0].HierarchyData.GetValues();
      else
        this.FillDataValues(chart, seriesList, values, anchor, primaryLabels, secondaryLabels);
      if (values != null && values.Count > 0)
      {
        Axis2 categoryAxis = chart.Axes.GetAxis(AxisType.Category, AxisGroup.Primary);
        if (((ChartTypeTraits) model).IsGridless || ((ChartTypeTraits) model).IsAreaChart)
        {
          if (categoryAxis != null && categoryAxis.IsNumericScale())
          {
            // The sort field defaults to x and is otherwise taken from the first series' axis
            // suffix.
            string field = "x";
            if (seriesList != null && seriesList.Count > 0)
              field = ChartOptionsBuilder.GetAxisSuffix(seriesList[0]);
            ChartOptionsBuilder.SortRange(values, 0, values.Count - 1, field);
          }
        }
      }
      _DataOption dataOption = new _DataOption()
      {
        values = values,
        name = name
      };
      // Whether the first chart series has date categories decides the date format tag for the
      // whole data set.
      if (chart.SeriesCollection.Count > 0 && chart.SeriesCollection[0].IsDateCategory)
        dataOption.dateFormats = new List<string>() { "date" };
      else
        dataOption.dateFormats = new List<string>() { "General" };
      return (IDataOption) dataOption;
    }

    /// <summary>
    /// Fills result with one dictionary per data point. Stock charts get one row per category
    /// combining all series. Other charts get one row per value index of each series, with
    /// categories chosen from shared, own or axis-label arrays.
    /// </summary>
    private void FillDataValues(
        Chart2 chart,
        List<ChartSeries> seriesList,
        List<object> result,
        IDrawingAnchor anchor,
        object[] primaryLabels,
        object[] secondaryLabels)
    {
      bool isDateAxis = false;
      bool crossesBetween = false;
      bool crossesOnTicks = false;
      // Blank cells count as zero only when the chart displays blanks as zero; ConvertValue
      // receives this flag.
      bool blanksAsZero = chart.BlankCellDisplay == DisplayBlanksAs.Zero;
      if (chart != null && chart.Axes != null)
      {
        Axis2 axis = chart.Axes.GetAxis(AxisType.Category, AxisGroup.Primary);
        if (axis != null)
        {
          isDateAxis = axis.IsDateAxis();
          crossesBetween = axis.CrossesBetweenCategories();
          crossesOnTicks = axis.CrossesOnTickMarks();
        }
      }
      ChartType chartType = chart != null ? chart.ChartType : default (ChartType);
      // Stock path: the categories come from the first series, converted from OLE serial dates
      // when they are dates. Each series is stored under its field name; an HLC chart maps series
      // 0, 1 and 2 to high, low and close.
      if (ChartConverter.IsStock(chartType))
      {
        string[] fields = StockFields[chartType];
        NumericSeriesMap map = new NumericSeriesMap();
        for (int index = 0; index < seriesList.Count; ++index)
        {
          ChartSeries series = seriesList[index];
          string field = fields[index];
          object[] categories = series.CategoryValues;
          double?[] numbers = series.Values;
          if (map.Values == null)
          {
            map.Values = new object[categories.Length];
            if (series.IsDateCategory)
            {
              for (int i = 0; i < categories.Length; ++i)
                map.Values[i] = (object) OleDateConverter.ToDateTime((double) categories[i]);
            }
            else
            {
              for (int i = 0; i < categories.Length; ++i)
                map.Values[i] = categories[i];
            }
          }
          map[field] = numbers;
        }
        // Open and volume are added only when the map has them, so HLC rows hold date, label,
        // high, low and close.
        int count = map.Values != null ? map.Values.Length : 0;
        for (int index = 0; index < count; ++index)
        {
          Dictionary<string, object> dictionary = new Dictionary<string, object>();
          object date = ChartOptionsBuilder.ConvertValue(map.Values[index], true, anchor, false, blanksAsZero);
          dictionary.Add("date", date);
          dictionary.Add("label", date);
          dictionary.Add("high", (object) map["high"][index]);
          dictionary.Add("low", (object) map["low"][index]);
          dictionary.Add("close", (object) map["close"][index]);
          if (map["open"] != null)
            dictionary.Add("open", (object) map["open"][index]);
          if (map["volume"] != null)
            dictionary.Add("volume", (object) map["volume"][index]);
          result.Add((object) dictionary);
        }
        return;
      }
      object[] sharedCategories = (object[]) null;
      // True only when every series has a pie or doughnut base type, and also when the list is
      // empty. CreateDataItem uses it to pick the pie category key.
      bool allPie = true;
      foreach (ChartSeries series in seriesList)
      {
        ChartType baseType = series.BaseChartType;
        if (baseType != ChartType.Pie && baseType != ChartType.Pie3D && baseType != ChartType.PieExploded && baseType != ChartType.PieExploded3D && baseType != ChartType.PieOfPie && baseType != ChartType.BarOfPie && baseType != ChartType.Doughnut && baseType != ChartType.DoughnutExploded)
        {
          allPie = false;
          break;
        }
      }
      // Shared categories are recomputed for all charts except histogram, funnel and bubble
      // charts, which keep whatever arrays were stored before.
      if (seriesList.Count > 0 && !ChartConverter.IsHistogram(this._chart.ChartType) && !ChartConverter.IsFunnel(this._chart.ChartType) && !ChartConverter.IsBubble(this._chart.ChartType))
        this.ComputeSharedCategories(seriesList);
      foreach (ChartSeries series in seriesList)
      {
        // Every series must have an entry in the model's lookup, which supplies its field names.
        ColorEncodingSource source = this._model.seriesLookup[series];
        object[] categories;
        // Series with their own categories use their group's shared array when one was found, and
        // their own values otherwise. Axis-label series take the label arrays passed in.
        if (!series.UsesAxisLabels())
        {
          object[] computed = series.AxisGroup == AxisGroup.Primary ? this._primaryCategories : this._secondaryCategories;
          categories = computed != null ? computed : series.CategoryValues;
        }
        else
          categories = series.AxisGroup == AxisGroup.Primary ? primaryLabels : secondaryLabels;
        // Bar series without error bars all reuse the categories of the first such series.
        if (ChartConverter.IsBar(series.ChartType) && (series.ErrorBars == null || series.ErrorBars.Count == 0))
        {
          if (sharedCategories == null)
            sharedCategories = categories;
          else
            categories = sharedCategories;
        }
        // Scatter and bubble series on axis labels keep their own category values as point names.
        bool useNames = (ChartConverter.IsScatter(series.ChartType) || ChartConverter.IsBubble(series.ChartType)) && series.UsesAxisLabels();
        object[] names = (object[]) null;
        if (useNames)
          names = series.CategoryValues;
        double?[] values = series.Values;
        double?[] bubbleSizes = (double?[]) null;
        if (ChartConverter.IsBubble(series.ChartType))
          bubbleSizes = series.BubbleSizes;
        chart.Axes.GetAxis(AxisType.Category, series.AxisGroup);
        // Null categories are removed for date series, and the labels are a shallow copy of the
        // resulting array.
        if (series.IsDateCategory)
          categories = ChartOptionsBuilder.RemoveNulls(categories);
        object[] labels = (object[]) categories?.Clone();
        int length = values != null ? values.Length : 0;
        // Category keys are spaced only on tick-mark crossings, and never for scatter or area
        // series.
        bool spaced = crossesOnTicks && !ChartConverter.IsScatter(series.ChartType) && !ChartConverter.IsAreaType(series.ChartType);
        // The loop runs over values, so categories shorter than the values yield null categories
        // from GetCategoryValue's bounds check.
        for (int index = 0; index < length; ++index)
        {
          Dictionary<string, object> item = this.CreateDataItem(series.ChartType, series.Name, series.Index, labels, categories, values, index, source.CategoryField, source.ValueField, source.ColorField, names, anchor, allPie, isDateAxis, crossesBetween, spaced, blanksAsZero);
          if (item != null)
          {
            if (bubbleSizes != null && bubbleSizes.Length != 0)
              item.Add("bubbleSizeField", (object) bubbleSizes[index]);
            result.Add((object) item);
          }
        }
      }
    }

    /// <summary>
    /// Builds one row. Pie points use their absolute value and key colour by category; other points
    /// key colour by series name. Both get the series name (falling back to a 1-based "SeriesN"),
    /// the category and a label.
    /// </summary>
    private Dictionary<string, object> CreateDataItem(
        ChartType chartType,
        string name,
        int seriesIndex,
        object[] labels,
        object[] categories,
        double?[] values,
        int index,
        string categoryField,
        string valueField,
        string colorField,
        object[] names,
        IDrawingAnchor anchor,
        bool allPie,
        bool isDateAxis,
        bool crossesBetween,
        bool spaced,
        bool blanksAsZero)
    {
      Dictionary<string, object> item = new Dictionary<string, object>();
      double? value = values[index];
      bool isPie = ChartConverter.IsPie(chartType);
      bool isBar = ChartConverter.IsBar(chartType);
      bool zeroForBlank = ChartConverter.TreatsBlankAsZero(chartType);
      // Pie values of null become 0 and negatives become positive, so −5 is stored as 5.
      if (isPie)
      {
        if (!value.HasValue)
          value = new double?(0.0);
        value = new double?(Math.Abs(value.Value));
      }
      // Chart types that treat blanks as zero turn a null value into 0 before conversion.
      if (zeroForBlank && !value.HasValue)
        value = new double?(0.0);
      item.Add(valueField, ChartOptionsBuilder.ConvertValue((object) value, false, anchor, false, blanksAsZero));
      // A mixed chart (default chart type, not all pie series) keys the pie category on the first
      // category with the point index; otherwise on the series name and series index.
      if (isPie)
      {
        if (!allPie && this._chart.ChartType == default (ChartType))
        {
          object firstCategory = this.GetCategoryValue(categories, 0, anchor, isBar, false, blanksAsZero);
          item.Add(categoryField, ChartOptionsBuilder.FormatDetailKey(firstCategory, index, isDateAxis | crossesBetween, spaced));
        }
        else
          item.Add(categoryField, ChartOptionsBuilder.FormatDetailKey((object) name, seriesIndex, isDateAxis | crossesBetween, spaced));
        object category = this.GetCategoryValue(categories, index, anchor, isBar, false, blanksAsZero);
        object label = this.GetCategoryValue(labels, index, anchor, isBar, false, blanksAsZero);
        // A null name becomes "Series" followed by the 1-based index, so index 0 gives Series1.
        item[ChartOptionsBuilder.SeriesNameField] = (object) (name ?? $"Series{seriesIndex + 1}");
        // Error values show as their error text in the label.
        if (label is CalcError)
        {
          CalcError calcError = (CalcError) label;
          label = (object) CalcErrors.GetErrorText(calcError);
        }
        string labelText = label != null ? label.ToString() : null;
        if (labelText == null)
          labelText = "";
        item[ChartOptionsBuilder.CategoryNameField] = (object) labelText;
        // Pie slices are coloured per point, so the colour key is the category of this index.
        item[colorField] = ChartOptionsBuilder.FormatDetailKey(category, index, false, spaced);
        item["label"] = (object) $"{label}";
      }
      else
      {
        // Non-pie rows read category and label with the date-axis flag, so dates convert as date
        // values.
        object category = this.GetCategoryValue(categories, index, anchor, isBar, isDateAxis, blanksAsZero);
        object label = this.GetCategoryValue(labels, index, anchor, isBar, isDateAxis, blanksAsZero);
        if (label is CalcError)
        {
          CalcError calcError = (CalcError) label;
          label = (object) CalcErrors.GetErrorText(calcError);
        }
        item.Add("label", label);
        item[ChartOptionsBuilder.SeriesNameField] = (object) (name ?? $"Series{seriesIndex + 1}");
        item[ChartOptionsBuilder.CategoryNameField] = label;
        item[categoryField] = ChartOptionsBuilder.FormatDetailKey(category, index, isDateAxis | crossesBetween, spaced);
        // Colour is keyed by series name and index, giving each series one colour.
        item[colorField] = ChartOptionsBuilder.FormatDetailKey((object) name, seriesIndex, false, false);
        if (names != null)
          item["name"] = (object) $"{names[index]}";
      }
      return item;
    }

    /// <summary>
    /// Returns null for an index outside the array. With no array it returns the 1-based index, as
    /// text for bar (but not funnel) charts and as a number otherwise; index 2 gives "3" or 3.
    /// Reference values become their text in the workbook culture before conversion.
    /// </summary>
    private object GetCategoryValue(
        object[] values,
        int index,
        IDrawingAnchor anchor,
        bool asText,
        bool isDateAxis,
        bool blanksAsZero)
    {
      object value = (object) null;
      if (values != null)
      {
        if (index < 0 || index >= values.Length)
          return value;
        value = values[index];
      }
      else if (asText && !ChartConverter.IsFunnel(this._chart.ChartType))
        value = (object) ((index + 1).ToString() ?? "");
      else
        value = (object) (index + 1);
      if (FontMetrics.IsReferenceValue(value))
        value = (object) (FontMetrics.GetReferenceText(value, anchor.Workbook.Culture) ?? string.Empty);
      return ChartOptionsBuilder.ConvertValue(value, false, anchor, isDateAxis, blanksAsZero);
    }

    /// <summary>
    /// Builds one plot per source in order, and through CreatePlot accumulates the legend-item
    /// flags.
    /// </summary>
    private List<IPlotOption> CreatePlots(List<ColorEncodingSource> sources)
    {
      List<IPlotOption> plots = new List<IPlotOption>();
      foreach (ColorEncodingSource source in sources)
      {
        IPlotOption plot = this.CreatePlot(source);
        plots.Add(plot);
      }
      return plots;
    }

    /// <summary>
    /// A plot that does not use shared data names its data set by ValueField without its first five
    /// characters, so ValueField must have at least five. The legend flags only ever turn on.
    /// </summary>
    private IPlotOption CreatePlot(ColorEncodingSource source)
    {
      _PlotOption plotOption = new _PlotOption();
      if (!source.UsesSharedData)
        plotOption.data = source.ValueField.Substring(5);
      plotOption.name = source.Name;
      plotOption.type = source.PlotType;
      plotOption.encodings = source.CreateEncodings();
      plotOption.config = source.CreateConfig();
      this._suppressLegendItems |= source.SuppressesLegendItems;
      this._needsLegendItems |= source.NeedsLegendItems;
      return (IPlotOption) plotOption;
    }

    /// <summary>
    /// Splits the series by group, with anything not primary counted as secondary, and stores each
    /// group's shared categories.
    /// </summary>
    private void ComputeSharedCategories(List<ChartSeries> seriesList)
    {
      List<ChartSeries> primarySeries = new List<ChartSeries>();
      List<ChartSeries> secondarySeries = new List<ChartSeries>();
      for (int index = 0; index < seriesList.Count; ++index)
      {
        if (seriesList[index].AxisGroup == AxisGroup.Primary)
          primarySeries.Add(seriesList[index]);
        else
          secondarySeries.Add(seriesList[index]);
      }
      this._primaryCategories = this.FindSharedCategories(primarySeries);
      this._secondaryCategories = this.FindSharedCategories(secondarySeries);
    }

    /// <summary>
    /// Collects palette colours binding by binding. A Sunburst or TreeMap binding returns right
    /// after its first series. A Radar binding followed by another binding adds one transparent
    /// colour per series of the next binding.
    /// </summary>
    private List<IColorOption> CollectPaletteColors(
        Tuple<List<SeriesBinding>, Dictionary<string, List<ChartSeries>>> source)
    {
      List<SeriesBinding> bindings = source.Item1;
      Dictionary<string, List<ChartSeries>> seriesByName = source.Item2;
      List<IColorOption> colors = new List<IColorOption>();
      for (int index = 0; index < bindings.Count; ++index)
      {
        string name = bindings[index].Name;
        SeriesOptions options = bindings[index].Options;
        // The grouped series must contain every binding name, or the indexer throws.
        foreach (ChartSeries series in seriesByName[name])
        {
          this.AddSeriesColors(colors, series, options);
          if (options.Name == "Sunburst" || options.Name == "TreeMap")
            return colors;
        }
        if (index + 1 < bindings.Count && bindings[index + 1] != null && options.Name == "Radar")
        {
          name = bindings[index + 1].Name;
          foreach (ChartSeries series in seriesByName[name])
            colors.Add((IColorOption) new _CssColorOption()
            {
              color = "transparent"
            });
        }
      }
      return colors;
    }

    /// <summary>
    /// Adds colours for one series according to its binding kind: line colour, fill or marker
    /// colour. Hierarchical series contribute per-node colours, and bar or area series with labels
    /// shown supply per-point colours.
    /// </summary>
    private void AddSeriesColors(
        List<IColorOption> colors,
        ChartSeries series,
        SeriesOptions options)
    {
      string color = (string) null;
      IColorOption colorOption = (IColorOption) null;
      if (options.Name == "Line")
      {
        color = series.GetLineColor(false, true, false);
      }
      else if (options.Name == "Radar")
      {
        if (options.IsHighlighted)
          colorOption = ChartOptionsBuilder.CreateFillColor(series.Format.Fill, false, true, false, true);
        else if (options.IsSelected)
          colorOption = (IColorOption) new _CssColorOption()
          {
            color = series.GetMarkerColor(false, true, false)
          };
        else
          color = series.GetLineColor(false, true, false);
      }
      else if (options.Name == "Bar" || options.Name == "Area")
      {
        // When labels are shown, the per-point colours replace the whole list, discarding colours
        // collected from earlier series.
        if (options.IsLabelShown)
        {
          List<IColorOption> pointColors = this.GetPointColors(series, false, true, false);
          colors.Clear();
          colors.AddRange((IEnumerable<IColorOption>) pointColors);
        }
        else
          colorOption = ChartOptionsBuilder.CreateFillColor(series.Format.Fill, false, true, false, true);
      }
      else if (options.Name == "Scatter")
      {
        if (options.IsMarkerShown)
          colorOption = ChartOptionsBuilder.CreateFillColor(series.Format.Fill, false, true, false, true);
        else
          colorOption = (IColorOption) new _CssColorOption()
          {
            color = series.GetMarkerColor(false, true, false)
          };
      }
      else if (options.Name == "Sunburst" || options.Name == "TreeMap")
      {
        // Each visible hierarchy node takes the fill of its point and overwrites the colour at the
        // same position, or is appended when the list is shorter. Nodes with no point are skipped.
        ChartPointCollection points = series.Points;
        List<int> indexes = series.HierarchyData.GetVisibleIndexes();
        for (int index = 0; index < indexes.Count; ++index)
        {
          ChartPoint point = points[series.HierarchyData.Nodes[indexes[index]].PointIndex];
          if (point != null)
          {
            IColorOption pointColor = ChartOptionsBuilder.CreateFillColor(point.Format.Fill, false, false, false, true);
            if (colors.Count > index)
              colors[index] = pointColor;
            else
              colors.Add(pointColor);
          }
        }
      }
      // A non-empty CSS colour and a non-null colour option can both be appended for the same
      // series.
      if (!string.IsNullOrEmpty(color))
        colors.Add((IColorOption) new _CssColorOption()
        {
          color = color
        });
      if (colorOption == null)
        return;
      colors.Add(colorOption);
    }

    /// <summary>
    /// Returns one colour per point fill that produced one. Points without a colour are skipped, so
    /// the list can be shorter than the point count.
    /// </summary>
    private List<IColorOption> GetPointColors(
        ChartSeries series,
        bool isPrint,
        bool useTheme,
        bool isDark = false)
    {
      ChartPointCollection points = series.Points;
      int count = points.Count;
      List<IColorOption> colors = new List<IColorOption>();
      for (int index = 0; index < count; ++index)
      {
        IColorOption colorOption = ChartOptionsBuilder.CreateFillColor(points.GetPoint(index).Format.Fill, isPrint, useTheme, isDark, true);
        if (colorOption != null)
          colors.Add(colorOption);
      }
      return colors;
    }

    /// <summary>
    /// Returns the longest category list among series that carry their own categories, when at
    /// least one later series differs from it. Example: [a,b] then [a,b,c] gives [a,b,c]. Fewer
    /// than two series, or full agreement, gives null.
    /// </summary>
    private object[] FindSharedCategories(List<ChartSeries> seriesList)
    {
      object[] shared = (object[]) null;
      if (seriesList.Count > 1)
      {
        object[] longest = (object[]) null;
        // Series are walked in plot order; OrderBy is stable, so ties keep their list order.
        seriesList = seriesList.OrderBy<ChartSeries, int>(series => series.PlotOrder).ToList<ChartSeries>();
        foreach (ChartSeries series in seriesList)
        {
          if (longest == null)
          {
            // The first series with its own categories and values sets the starting list.
            if (!series.UsesAxisLabels() && series.Values != null)
              longest = series.CategoryValues;
          }
          else
          {
            bool bothNumeric = false;
            // Two scatter series that both have numeric categories do not force a shared list.
            if (ChartConverter.IsScatter(series.ChartType))
            {
              bool longestNumeric = ChartConverter.IsNumericArray(longest, true);
              bool currentNumeric = ChartConverter.IsNumericArray(series.CategoryValues, true);
              bothNumeric = longestNumeric & currentNumeric;
            }
            bool skip = series.UsesAxisLabels() || ChartOptionsBuilder.AreArraysEqual(longest, series.CategoryValues);
            if (series.CategoryValues.Length > longest.Length)
              longest = series.CategoryValues;
            if (!(skip | bothNumeric))
              shared = longest;
          }
        }
      }
      return shared;
    }

    /// <summary>
    /// Builds the three-entry waterfall palette. If the first series fill is automatic, each of the
    /// first three legend entries uses its own fill colour, or the matching fallback colour when
    /// that fill is automatic too. Otherwise the given colour object fills all three entries.
    /// </summary>
    private List<IPaletteItemOption> CreatePalette(IColorOption color)
    {
      List<IPaletteItemOption> paletteItemOptionList = new List<IPaletteItemOption>();
      if (ChartOptionsBuilder.IsAutomaticFill(this.Chart.SeriesCollection[0].Format.Fill))
      {
        string[] defaultColors = new string[3]
        {
          "#4472c4",
          "#ed7d31",
          "#a5a5a5"
        };
        LegendEntryCollection entries = this.Chart.LegendEntries;
        for (int index = 0; index < defaultColors.Length; ++index)
        {
          IFillFormat fill = entries[index].Format.Fill;
          paletteItemOptionList.Add((IPaletteItemOption) new _PaletteItemOption()
          {
            color = (IColorOption) new _CssColorOption()
            {
              color = ChartOptionsBuilder.IsAutomaticFill(fill) ? defaultColors[index] : ChartConverter.ColorToCss(fill.Color, false, true, false)
            }
          });
        }
      }
      else
      {
        IPaletteItemOption paletteItemOption = (IPaletteItemOption) new _PaletteItemOption();
        paletteItemOption.color = color;
        paletteItemOptionList.Add(paletteItemOption);
        paletteItemOptionList.Add(paletteItemOption);
        paletteItemOptionList.Add(paletteItemOption);
      }
      return paletteItemOptionList;
    }

    /// <summary>
    /// Returns null for no section. Radar-like charts whose gridlines have no explicit format get a
    /// 0.75-weight line in the Dark1 theme colour at brightness 0.85. Everything else uses the
    /// section's own format.
    /// </summary>
    private IChartFormat GetGridlineFormat(ChartFormatSection section)
    {
      if (section == null)
        return (IChartFormat) null;
      if (!((ChartElement) section).IsFormatSet && ChartConverter.IsRadarLike(this._chart.ChartType))
      {
        ChartFillFormat format = new ChartFillFormat(this.Chart, null, null, null, null)
        {
          Line = { Color = { ObjectThemeColor = ThemeColor.Dark1 }, Weight = 0.75 }
        };
        ((ColorFill) (object) format.Line.Color).Brightness = 0.85;
        return (IChartFormat) format;
      }
      return section.ChartFormat;
    }
  }
}
