/*
 * Builds the rendering data for one workbook chart. The constructor reads the chart's style
 * documents, picks the series to show, groups them by GroupKey into sorted bindings, and flattens
 * those groups into OrderedSeries, in that order because each step reads the previous step's
 * result. BuildSeries later turns each group into a ColorEncodingSource plot. It caches that list
 * and fills seriesLookup and the primary and secondary plot-name lists once. The remaining members
 * derive layout hints from the inherited chart-type traits and from the chart's axes and legend.
 */
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using AxisType = GrapeCity.Documents.Excel.Drawing.AxisType;
using LegendPosition = GrapeCity.Documents.Excel.Drawing.LegendPosition;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
  internal class ChartSeriesModel : ChartTypeTraits
  {
    private readonly Chart2 chart;
    private readonly Drawing.ChartShape chartShape;
    private readonly List<IRuleActionPropertyOption> ruleActions = new List<IRuleActionPropertyOption>();
    private readonly List<IOption> options = new List<IOption>();
    private readonly List<ITextStyleOption> textStyles = new List<ITextStyleOption>();
    private List<ewh> series;
    private ChartStyle chartStyle;
    private DataLabelBlock colorStyle;
    /// <summary>
    /// Item1 holds one binding per distinct GroupKey, sorted by GroupSeries. Item2 maps each
    /// binding's Name to that group's series, kept in Series order.
    /// </summary>
    private Tuple<List<SeriesBinding>, Dictionary<string, List<ewh>>> seriesGroups;
    private List<ewh> orderedSeries;
    public List<string> PrimaryPlotNames = new List<string>();
    public List<string> SecondaryPlotNames = new List<string>();
    /// <summary>
    /// Cache filled by the first BuildSeries call; it stays null until then.
    /// </summary>
    private List<ColorEncodingSource> plots;
    /// <summary>
    /// Filled by BuildSeries, mapping every grouped series to the plot built for its group.
    /// </summary>
    public Dictionary<ewh, ColorEncodingSource> seriesLookup = new Dictionary<ewh, ColorEncodingSource>();

    public List<ewh> Series
    {
      get => this.series;
      private set => this.series = value;
    }

    public ChartStyle ChartStyle
    {
      get => this.chartStyle;
      private set => this.chartStyle = value;
    }

    public DataLabelBlock ColorStyle
    {
      get => this.colorStyle;
      private set => this.colorStyle = value;
    }

    public bool HasChartStyle => this.ChartStyle != null;

    public List<IRuleActionPropertyOption> RuleActions => this.ruleActions;

    public List<IOption> Options => this.options;

    public List<ITextStyleOption> TextStyles => this.textStyles;

    public Chart2 Chart => this.chart;

    /// <summary>The legend's manual layout (null: placed by its position).</summary>
    public Drawing.OOModels.PlotLayout LegendLayout => this.chart.Legend == null ? null : Drawing.OOModels.PlotLayout.From(this.chart.Legend.Layout);

    /// <summary>The plot area's manual layout (null: laid out by the chart).</summary>
    public Drawing.OOModels.PlotLayout PlotAreaLayout => Drawing.OOModels.PlotLayout.From(this.chart.DataLabels.Layout);

    public bool HasPlotAreaLayout => this.PlotAreaLayout != null;

    /// <summary>
    /// Funnel charts get Horizontal; every other chart type gets Vertical.
    /// </summary>
    public FunnelType FunnelOrientation => !this.IsFunnel ? FunnelType.Vertical : FunnelType.Horizontal;

    public double? WidthRatio
    {
      get
      {
        // Funnel charts use 95 divided by (100 + the first binding's Drawing.g), so g = 90 gives
        // 0.5. Hierarchy and sunburst charts fill the full width (1.0). A high-low-close stock
        // chart whose last series has no marker gets 0. Every other case returns null.
        double? widthRatio;
        if (this.IsFunnel)
          widthRatio = new double?(95.0 / (100.0 + (double) this.SeriesGroups.Item1[0].Drawing.g));
        else if (this.IsHierarchyChart || this.IsSunburst)
          widthRatio = new double?(1.0);
        else
          widthRatio = this.IsStockHLC && this.Series.Count > 0 && this.Series[this.Series.Count - 1].Marker == MarkerStyle.None ? new double?(0.0) : new double?();
        return widthRatio;
      }
    }

    public bool HasGridlessSeries
    {
      get
      {
        // Gridless chart types answer directly. A combo chart answers true if the chart type of
        // any of its own series passes the same ChartConverter.al check that IsGridless uses.
        if (this.IsGridless)
          return true;
        if (this.IsCombo)
        {
          foreach (ewh item in this.chart.SeriesCollection.ho_)
          {
            if (ChartConverter.al(item.ChartType))
              return true;
          }
        }
        return false;
      }
    }

    public Tuple<List<SeriesBinding>, Dictionary<string, List<ewh>>> SeriesGroups
    {
      get => this.seriesGroups;
      private set => this.seriesGroups = value;
    }

    public List<ewh> OrderedSeries
    {
      get => this.orderedSeries;
      private set => this.orderedSeries = value;
    }

    public ChartSeriesModel(Drawing.ChartShape shape)
      : base(shape.Core.ChartType)
    {
      // The order matters: GroupSeries reads the Series set by LoadSeries, and BuildOrderedSeries
      // reads the SeriesGroups set by GroupSeries.
      this.chartShape = shape;
      this.chart = shape.Core;
      this.LoadChartStyles();
      this.LoadSeries();
      this.GroupSeries();
      this.BuildOrderedSeries();
    }

    public (int, int) GetLegendPadding()
    {
      Chart2 chartModel = this.chart;
      int left = 0;
      int right = 0;
      ChartLegend legend = chartModel.Legend;
      // Each flag is 1 when a shown legend sits on that side. In the pie-like and funnel-like
      // branches, a side that has a legend gets no extra padding.
      int legendLeft = legend != null && chartModel.HasLegend && legend.Position == LegendPosition.Left ? 1 : 0;
      ChartLegend rightLegend = legend;
      int legendRight = rightLegend != null && chartModel.HasLegend && rightLegend.Position == LegendPosition.Right ? 1 : 0;
      // The first matching branch wins, so a type that is both column-based and has gridless
      // series is padded as a column chart. A type matching no branch gets (0, 0). For example, a
      // pie with a right legend returns (8, 0).
      if (this.IsPieBased || this.IsRadar)
      {
        left = legendLeft != 0 ? 0 : 8;
        right = legendRight != 0 ? 0 : 8;
      }
      else if (this.IsSunburst || this.IsTreemap || this.IsFunnel)
      {
        left = legendLeft != 0 ? 0 : 5;
        right = legendRight != 0 ? 0 : 5;
      }
      else if (this.IsColumnBased)
      {
        // Column charts pad 20 on a side only when that side's value axis is missing; with a
        // primary but no secondary value axis the result is (0, 20).
        Drawing.Axis2 primaryAxis = chartModel.Axes.GetAxis(AxisType.Value, AxisGroup.Primary);
        Drawing.Axis2 secondaryAxis = chartModel.Axes.GetAxis(AxisType.Value, AxisGroup.Secondary);
        left = primaryAxis == null ? 20 : 0;
        right = secondaryAxis == null ? 20 : 0;
      }
      else if (this.IsAreaChart || this.IsScatterFamily)
      {
        AxisCollection axes = chartModel.Axes;
        Drawing.Axis2 primaryAxis = axes.GetAxis(AxisType.Value, AxisGroup.Primary);
        Drawing.Axis2 secondaryAxis = axes.GetAxis(AxisType.Value, AxisGroup.Secondary);
        left = primaryAxis == null ? 10 : 0;
        right = secondaryAxis == null ? 10 : 0;
      }
      else if (this.HasGridlessSeries)
      {
        // Only the right side is padded, and only when there is no secondary value axis.
        right = chartModel.Axes.GetAxis(AxisType.Value, AxisGroup.Secondary) == null ? 10 : 0;
      }
      else if (this.IsWaterfall)
      {
        AxisCollection axes = chartModel.Axes;
        Drawing.Axis2 primaryAxis = axes.GetAxis(AxisType.Value, AxisGroup.Primary);
        Drawing.Axis2 secondaryAxis = axes.GetAxis(AxisType.Value, AxisGroup.Secondary);
        left = primaryAxis == null ? 20 : 0;
        right = secondaryAxis == null ? 10 : 0;
      }
      return (left, right);
    }

    public bool HasUniformSeries()
    {
      List<ColorEncodingSource> builtPlots = this.BuildSeries();
      // Calling this builds and caches the plots as a side effect. An empty plot list counts as
      // uniform; otherwise every plot must share the first plot's IsVisible value.
      return builtPlots == null || builtPlots.Count == 0 || builtPlots.TrueForAll((Predicate<ColorEncodingSource>) (plot => plot.IsVisible == builtPlots[0].IsVisible));
    }

    public bool HasAxisSeries(AxisGroup axisGroup)
    {
      foreach (ewh item in this.Series)
      {
        // Only series whose chart type has axes count; series of other types in the same axis
        // group are ignored.
        if (item.AxisGroup == axisGroup && ChartConverter.HasAxes(item.ChartType))
          return true;
      }
      return false;
    }

    public object[] GetAxisGroupData(AxisGroup axisGroup)
    {
      // Walks the series in grouped order, so the first binding's series supplies the categories.
      // Series without values are skipped, and null means no series in that group has values.
      foreach (ewh item in this.OrderedSeries)
      {
        if (item.AxisGroup == axisGroup && !item.HasNoValues())
          return item.XValues;
      }
      return (object[]) null;
    }

    public List<ColorEncodingSource> BuildSeries()
    {
      // Returning the cache keeps seriesLookup.Add from throwing on a second build. It also keeps
      // the plot-name lists free of repeats.
      if (this.plots != null)
        return this.plots;
      List<ColorEncodingSource> result = new List<ColorEncodingSource>();
      Dictionary<string, List<ewh>> groups = this.SeriesGroups.Item2;
      List<SeriesBinding> bindings = this.SeriesGroups.Item1;
      for (int index = 0; index < bindings.Count; ++index)
      {
        Dictionary<string, int> dictionary = new Dictionary<string, int>();
        string name = bindings[index].Name;
        SeriesOptions seriesOptions = bindings[index].Options;
        List<ewh> groupSeries = groups[name];
        ewh first = groupSeries[0];
        // The group's first series decides the plot's chart type and its axis group, using
        // ChartTypeOverride unless that is the default value. Plots are named by position, so the
        // third binding becomes plot3. nuw and nux are the group name prefixed with value and
        // color.
        ColorEncodingSource item = new ColorEncodingSource(first.ChartTypeOverride == default ? first.ChartType : first.ChartTypeOverride, this)
        {
          nvd = name,
          PlotOptions = seriesOptions,
          nus = ("plot" + (index + 1).ToString()),
          ChartGroup = bindings[index].Drawing,
          nuu = groupSeries,
          AxisSuffix = ChartOptionsBuilder.GetAxisSuffix(first),
          nuw = ("value" + name),
          nux = ("color" + name),
          Opacity = 1.0,
          CategoryIndexes = dictionary,
          BlanksAs = this.chart.BlankCellDisplay,
          NaAsBlank = this.chart.IsFormatted,
          IsPrimaryAxis = first.AxisGroup == AxisGroup.Primary,
          IsVisible = seriesOptions.IsVisible,
          IsSmooth = seriesOptions.IsSmooth
        };
        result.Add(item);
        using (List<ewh>.Enumerator enumerator = groupSeries.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            ewh current = enumerator.Current;
            // Every series of the group maps to the same plot, so a lookup by any member returns
            // the shared settings.
            this.seriesLookup.Add(current, item);
          }
        }
        if (item.IsPrimaryAxis)
          this.PrimaryPlotNames.Add((string) item.nus);
        else
          this.SecondaryPlotNames.Add((string) item.nus);
      }
      this.plots = result;
      return result;
    }

    private void LoadSeries()
    {
      // Copying into a new list keeps the Clear below from touching the chart's own collection.
      List<ewh> ewhList = new List<ewh>((IEnumerable<ewh>) this.chart.SeriesCollection.ho_);
      // These chart types keep only one series: the first one that is not hidden, or the first
      // series if all are hidden. An empty collection stays empty.
      if (ChartConverter.ag(this.chart.ChartType) || ChartConverter.IsFunnelOrWaterfall(this.chart.ChartType) || ChartConverter.IsHistogramOrRegionMap(this.chart.ChartType))
      {
        if (ewhList.Count > 0)
        {
          ewh selected = ewhList[0];
          foreach (ewh candidate in ewhList)
          {
            if (!candidate.IsHidden)
            {
              selected = candidate;
              break;
            }
          }
          ewhList.Clear();
          ewhList.Add(selected);
        }
      }
      this.Series = ewhList;
    }

    private void LoadChartStyles()
    {
      GraphicFrame frame = FindGraphicFrame(this.chartShape);
      // Without a frame or chart part, the style fields stay null, so HasChartStyle is false.
      if (frame == null || frame.c.b.f == null)
        return;
      ChartDocument document = (ChartDocument) frame.c.b.f.e;
      this.ChartStyle = document.ChartStyle;
      this.ColorStyle = document.ColorStyle;
    }

    private static GraphicFrame FindGraphicFrame(Drawing.ChartShape shape)
    {
      // The frame of the anchor the shape was loaded from wins; otherwise the anchors of the
      // sheet's drawing layer are searched for a frame named like the shape.
      if (shape.Model != null)
        return shape.Model.c == null ? (GraphicFrame) null : shape.Model.c;
      DrawingLayout layout = (shape.Worksheet as IDrawingAnchor)?.Layout;
      if (layout == null || layout.Anchors == null)
        return (GraphicFrame) null;
      foreach (Drawing.OOModels.DrawingAnchor anchor in layout.Anchors)
      {
        GraphicFrame frame = anchor?.c;
        // Frames with no name are skipped, names are compared case-sensitively, and the first
        // matching anchor wins.
        if (frame != null && frame.a != null && frame.a.c != null && !string.IsNullOrEmpty(frame.a.c.n) && frame.a.c.n.Equals(shape.Name))
          return frame;
      }
      return (GraphicFrame) null;
    }

    private void GroupSeries()
    {
      ChartType chartType = this.chart.ChartType;
      Dictionary<string, List<ewh>> groups = new Dictionary<string, List<ewh>>();
      List<SeriesBinding> bindings = new List<SeriesBinding>();
      for (int index = 0; index < this.Series.Count; ++index)
      {
        ewh item = this.Series[index];
        double?[] values = item.Values;
        // Series without values form no group and never reach BuildSeries.
        if (values != null && values.Length != 0)
        {
          string key = item.GroupKey;
          if (!groups.ContainsKey(key))
          {
            List<ewh> groupSeries = new List<ewh>();
            groupSeries.Add(item);
            groups.Add(key, groupSeries);
            // Options come only from the first series of each group. The last argument is true
            // only when that series is the first entry of Series.
            SeriesOptions seriesOptions = ChartOptionsBuilder.CreateSeriesOptions(item, chartType, index == 0);
            AxisSeriesKind kind = ChartOptionsBuilder.GetSeriesKind(item.AxisGroup, seriesOptions.Name);
            bindings.Add(new SeriesBinding(key, kind, seriesOptions, item.SplitSettings));
          }
          else
            groups[key].Add(item);
        }
      }
      // Sorts descending by Data cast to int. List.Sort is not stable, so bindings with equal Data
      // may swap their relative order.
      if (bindings.Count > 1)
        bindings.Sort((Comparison<SeriesBinding>) ((first, second) => (int) second.Data - (int) first.Data));
      this.SeriesGroups = new Tuple<List<SeriesBinding>, Dictionary<string, List<ewh>>>(bindings, groups);
    }

    private void BuildOrderedSeries()
    {
      List<SeriesBinding> bindings = this.SeriesGroups.Item1;
      Dictionary<string, List<ewh>> groups = this.SeriesGroups.Item2;
      List<ewh> ewhList = new List<ewh>();
      for (int index = 0; index < bindings.Count; ++index)
      {
        // Concatenates the groups in sorted binding order, keeping each group's series in Series
        // order.
        string name = bindings[index].Name;
        foreach (ewh item in groups[name])
          ewhList.Add(item);
      }
      this.OrderedSeries = ewhList;
    }
  }
}
