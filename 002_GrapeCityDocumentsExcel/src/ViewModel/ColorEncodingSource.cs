using System.Collections.Generic;
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// One plot of a chart's view model: the series of one binding (a chart type on an axis group)
    /// with the fields their data items are written under, what the plot type and settings are,
    /// and the encodings and settings the chart options give the plot. ChartSeriesModel.BuildSeries
    /// makes one per binding and fills it: nvd the binding's name, its series options
    /// (PlotOptions), nus the plot's name, the chart group, nuu the series, the axis suffix,
    /// nuw/nux the value and colour fields, the opacity, the indexes of the categories, how blanks
    /// are plotted, whether #N/A is a blank, primary axis, visible, smooth.
    /// </summary>
    internal class ColorEncodingSource : ChartTypeTraits
    {
        private readonly ChartType chartType;

        private readonly ChartSeriesModel model;

        public ColorEncodingSource(ChartType chartType, ChartSeriesModel model)
            : base(chartType)
        {
            this.chartType = chartType;
            this.model = model;
        }

        public string nvd;

        public SeriesOptions PlotOptions;

        public string nus;

        public ChartGroupItem ChartGroup;

        public List<ChartSeries> nuu;

        public string AxisSuffix;

        public string nuw;

        public string nux;

        public double Opacity;

        public Dictionary<string, int> CategoryIndexes;

        public DisplayBlanksAs BlanksAs;

        public bool NaAsBlank;

        public bool IsPrimaryAxis;

        public bool IsVisible;

        public bool IsSmooth;

        /// <summary>The chart's view model the plot belongs to.</summary>
        public ChartSeriesModel Model => this.model;

        /// <summary>The plot's name ("plot1", ...), which the axes list.</summary>
        public string Name => this.nus;

        /// <summary>The name of the plot's data set (the binding's name).</summary>
        public string DataName => this.nvd;

        /// <summary>The series the plot draws.</summary>
        public List<ChartSeries> Series => this.nuu;

        /// <summary>The kind of plot the options name (Bar, Line, Area, Scatter, Radar, ...).</summary>
        public string PlotType => this.PlotOptions?.Name;

        /// <summary>The field the data items keep their category under.</summary>
        public string CategoryField => ChartOptionsBuilder.CategoryNameField;

        /// <summary>The field the data items keep their value under ("value" and the binding's name).</summary>
        public string ValueField => this.nuw;

        /// <summary>The field the data items keep the series' colour key under.</summary>
        public string ColorField => this.nux;

        /// <summary>Whether the plot draws the chart's one shared data set (pie and hierarchical charts, drawing one series) rather than its own.</summary>
        public bool UsesSharedData => this.IsNonCartesian;

        /// <summary>Whether the plot's points carry the legend items (a chart whose points vary their colours).</summary>
        public bool SuppressesLegendItems => this.ChartGroup != null && this.ChartGroup.VaryByCategories && this.nuu != null && this.nuu.Count == 1;

        /// <summary>Whether the legend needs an item per series of the plot (more than one series, each its own colour).</summary>
        public bool NeedsLegendItems => this.nuu != null && this.nuu.Count > 1;

        /// <summary>
        /// The plot's encodings: its values (the value field), its categories (the category field)
        /// and its colour (the colour field, or the first hierarchy level of a non-Cartesian chart).
        /// </summary>
        public object CreateEncodings()
        {
            return new Dictionary<string, object>
            {
                { "values", new List<object> { new Dictionary<string, object> { { "field", this.ValueField } } } },
                { "category", new Dictionary<string, object> { { "field", this.CategoryField } } },
                { "color", ChartOptionsBuilder.CreateColorEncoding(this, this.ColorField) },
            };
        }

        /// <summary>
        /// The plot's settings: its axis group, stacking, smoothing, markers, labels and fill from
        /// the series options, the opacity, how blanks are plotted and, for bars, the chart group's
        /// gap width and overlap.
        /// </summary>
        public object CreateConfig()
        {
            Dictionary<string, object> config = new Dictionary<string, object>
            {
                { "axisGroup", this.IsPrimaryAxis ? "primary" : "secondary" },
                { "visible", this.IsVisible },
                { "smooth", this.IsSmooth },
                { "opacity", this.Opacity },
                { "blanksAs", this.BlanksAs.ToString() },
                { "naAsBlank", this.NaAsBlank },
            };
            if (this.PlotOptions != null)
            {
                config["stacked"] = this.PlotOptions.IsStacked;
                config["filled"] = this.PlotOptions.IsFilled;
                config["markers"] = this.PlotOptions.IsMarkerShown;
                config["labels"] = this.PlotOptions.IsLabelShown;
                config["aspect"] = this.PlotOptions.Aspect.ToString();
            }
            if (this.ChartGroup != null && (ChartConverter.IsBar(this.chartType) || ChartConverter.IsColumn(this.chartType)))
            {
                config["gapWidth"] = this.ChartGroup.GapWidth;
                config["overlap"] = this.ChartGroup.Overlap;
            }
            return config;
        }
    }
}
