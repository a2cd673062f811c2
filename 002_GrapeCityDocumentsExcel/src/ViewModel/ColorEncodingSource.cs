using System.Collections.Generic;
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// One plot of a chart's view model: the series of one binding (a chart type on an axis group)
    /// with the fields their data items are written under, what the plot type and settings are,
    /// and the encodings and settings the chart options give the plot. ChartSeriesModel.BuildSeries
    /// makes one per binding and fills it under the letters of its version: nvd the binding's
    /// name, nuq its series options, nus the plot's name, nut the chart group, nuu the series, nuv
    /// the axis suffix, nuw/nux the value and colour fields, nuy the opacity, nuz the indexes of
    /// the categories, nva how blanks are plotted, nvb whether #N/A is a blank, nvc primary axis,
    /// nve visible, nvf smooth.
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

        public SeriesOptions nuq;

        public string nus;

        public ChartGroupItem nut;

        public List<ChartSeries> nuu;

        public string nuv;

        public string nuw;

        public string nux;

        public double nuy;

        public Dictionary<string, int> nuz;

        public DisplayBlanksAs nva;

        public bool nvb;

        public bool nvc;

        public bool nve;

        public bool nvf;

        /// <summary>The chart's view model the plot belongs to.</summary>
        public ChartSeriesModel Model => this.model;

        /// <summary>The plot's name ("plot1", ...), which the axes list.</summary>
        public string Name => this.nus;

        /// <summary>The name of the plot's data set (the binding's name).</summary>
        public string DataName => this.nvd;

        /// <summary>The series the plot draws.</summary>
        public List<ChartSeries> Series => this.nuu;

        /// <summary>The kind of plot the options name (Bar, Line, Area, Scatter, Radar, ...).</summary>
        public string PlotType => this.nuq?.Name;

        /// <summary>The field the data items keep their category under.</summary>
        public string CategoryField => ChartOptionsBuilder.CategoryNameField;

        /// <summary>The field the data items keep their value under ("value" and the binding's name).</summary>
        public string ValueField => this.nuw;

        /// <summary>The field the data items keep the series' colour key under.</summary>
        public string ColorField => this.nux;

        /// <summary>Whether the plot draws the chart's one shared data set (pie and hierarchical charts, drawing one series) rather than its own.</summary>
        public bool UsesSharedData => this.IsNonCartesian;

        /// <summary>Whether the plot's points carry the legend items (a chart whose points vary their colours).</summary>
        public bool SuppressesLegendItems => this.nut != null && this.nut.VaryByCategories && this.nuu != null && this.nuu.Count == 1;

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
                { "axisGroup", this.nvc ? "primary" : "secondary" },
                { "visible", this.nve },
                { "smooth", this.nvf },
                { "opacity", this.nuy },
                { "blanksAs", this.nva.ToString() },
                { "naAsBlank", this.nvb },
            };
            if (this.nuq != null)
            {
                config["stacked"] = this.nuq.IsStacked;
                config["filled"] = this.nuq.IsFilled;
                config["markers"] = this.nuq.IsMarkerShown;
                config["labels"] = this.nuq.IsLabelShown;
                config["aspect"] = this.nuq.Aspect.ToString();
            }
            if (this.nut != null && (ChartConverter.IsBar(this.chartType) || ChartConverter.IsColumn(this.chartType)))
            {
                config["gapWidth"] = this.nut.GapWidth;
                config["overlap"] = this.nut.Overlap;
            }
            return config;
        }
    }
}
