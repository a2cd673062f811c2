/*
 * Answers chart-type questions for one ChartType fixed at construction. Each answer comes from
 * comparing against specific enum values, matching text in the enum name, or delegating to
 * ChartConverter, and compound traits combine these answers. ChartSeriesModel inherits all of
 * them.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
  internal class ChartTypeTraits
  {
    private ChartType chartType;

    public ChartTypeTraits(ChartType chartType) => this.chartType = chartType;

    public bool IsCombo => this.chartType == ChartType.Combo;

    public bool IsGridless => ChartConverter.al(this.chartType);

    public bool IsBarClustered => this.chartType == ChartType.BarClustered;

    public bool IsBarClustered3D => this.chartType == ChartType.BarClustered3D;

    public bool IsXYScatterSmooth => this.chartType == ChartType.XYScatterSmooth;

    public bool IsXYScatterSmoothNoMarkers => this.chartType == ChartType.XYScatterSmoothNoMarkers;

    public bool IsSmoothScatter => this.IsXYScatterSmooth || this.IsXYScatterSmoothNoMarkers;

    public bool IsLineBased => ChartConverter.at(this.chartType);

    public bool IsColumnBased => ChartConverter.ae(this.chartType);

    /// <summary>
    /// Matches any ChartType whose name contains area in any letter case, so every such enum value
    /// qualifies without being listed.
    /// </summary>
    public bool IsAreaChart => this.chartType.ToString().ToLowerInvariant().Contains("area");

    public bool IsStockOHLC => this.chartType == ChartType.StockOHLC;

    public bool IsStockHLC => this.chartType == ChartType.StockHLC;

    /// <summary>
    /// Uses the same name test as IsAreaChart, here for scatter.
    /// </summary>
    public bool IsScatterFamily => this.chartType.ToString().ToLowerInvariant().Contains("scatter");

    public bool IsBubbleBased => ChartConverter.bf(this.chartType);

    public bool IsPieBased => ChartConverter.ah(this.chartType);

    public bool IsHorizontalBar => ChartConverter.ad(this.chartType);

    public bool IsStacked => ChartConverter.aj(this.chartType);

    /// <summary>
    /// Both traits must hold for the same chart type.
    /// </summary>
    public bool IsStackedHorizontalBar => this.IsHorizontalBar && this.IsStacked;

    public bool IsStackedColumn => this.IsColumnBased && this.IsStacked;

    public bool IsNonCartesian => ChartConverter.HasNoXYAxes(this.chartType);

    public bool IsTreemap => this.chartType == ChartType.Treemap;

    /// <summary>
    /// Covers all three radar types, whereas IsRadar below is true only for the plain Radar type.
    /// </summary>
    public bool IsRadarFamily
    {
      get => this.chartType == ChartType.Radar || this.chartType == ChartType.RadarFilled || this.chartType == ChartType.RadarMarkers;
    }

    public bool IsRadar => this.chartType == ChartType.Radar;

    public bool IsRadarFilled => this.chartType == ChartType.RadarFilled;

    public bool IsRadarMarkers => this.chartType == ChartType.RadarMarkers;

    public bool IsSunburst => this.chartType == ChartType.Sunburst;

    public bool IsHierarchyChart => ChartConverter.ag(this.chartType);

    public bool IsFlowChart => ChartConverter.IsFlowChart(this.chartType);

    public bool IsFunnel => this.chartType == ChartType.Funnel;

    /// <summary>
    /// A type matching any one of the three traits qualifies.
    /// </summary>
    public bool IsHierarchicalFamily => this.IsHierarchyChart || this.IsFlowChart || this.IsSunburst;

    public bool IsWaterfall => this.chartType == ChartType.Waterfall;
  }
}
