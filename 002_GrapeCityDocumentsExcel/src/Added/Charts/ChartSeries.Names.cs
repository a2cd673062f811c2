// The data points of a series under the names the chart view model reads them by.
global using ChartPointCollection = GrapeCity.Documents.Excel.Drawing.PointMetaCollection;
global using ChartPoint = GrapeCity.Documents.Excel.Drawing.LabelContext;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A series as its chart (Chart2.cs) and the chart view model (ChartOptionBuilder.2.cs) ask
    /// it, under the names they use: its categories and their kind, its types, index, colours,
    /// points and error bars, following the chart's bar shape and plotted cells, and cutting its
    /// links to the sheet.
    /// </summary>
    internal partial class ChartSeries
    {
        /// <summary>The series' categories.</summary>
        internal object[] CategoryValues => this.XValues;

        /// <summary>Whether the categories are dates.</summary>
        internal bool IsDateCategory => this.XValuesAreDates;

        /// <summary>Whether the categories have more than one level.</summary>
        internal bool IsMultiLevelXValues => this.IsMultiLevel;

        /// <summary>The series' place among the chart's series.</summary>
        internal int Index => this.SeriesIndex;

        /// <summary>The type the series is drawn as: its override when it has one, else its own.</summary>
        internal ChartType EffectiveChartType => this.ChartTypeOverride == default(ChartType) ? this.SeriesChartType : this.ChartTypeOverride;

        /// <summary>The series' own type.</summary>
        internal ChartType BaseChartType => this.SeriesChartType;

        /// <summary>The series' data points.</summary>
        internal PointMetaCollection Points => this.DataPoints;

        /// <summary>
        /// The kind the category axis of the series' group is set to (0: automatic, the series'
        /// categories decide it).
        /// </summary>
        internal int XValuesState => (int)(this.Chart.Axes.GetAxis(AxisType.Category, this.AxisGroup)?.CategoryType ?? default(CategoryType));

        /// <summary>Whether the series plots visible cells only (the chart's setting, which it follows).</summary>
        internal bool IsUpdateEnabled
        {
            get { return this.SkipBlanks; }
            set { this.SkipBlanks = value; }
        }

        /// <summary>The series' error bars (Y, then X), those it has.</summary>
        internal List<ErrorBarModel> ErrorBars
        {
            get
            {
                List<ErrorBarModel> bars = new List<ErrorBarModel>();
                if (this.hasErrorBars)
                {
                    if (this.hasYErrorBars && this.yErrorBars != null)
                    {
                        bars.Add(this.yErrorBars);
                    }
                    if (this.hasXErrorBars && this.xErrorBars != null)
                    {
                        bars.Add(this.xErrorBars);
                    }
                }
                return bars;
            }
        }

        /// <summary>Whether the series has no categories of its own (the axis's labels stand for them).</summary>
        internal bool UsesAxisLabels() => this.HasNoValues();

        /// <summary>The series' line colour as the chart options write it.</summary>
        internal string GetLineColor(bool useTheme, bool ignoreTransparency, bool allowEmpty = false) => this.GetLineColorText(useTheme, ignoreTransparency, allowEmpty);

        /// <summary>The series' marker colour as the chart options write it.</summary>
        internal string GetMarkerColor(bool useTheme, bool ignoreTransparency, bool allowEmpty = false) => this.GetMarkerColorText(useTheme, ignoreTransparency, allowEmpty);

        /// <summary>The chart's bar shape changed: the series drops its own and follows the chart's.</summary>
        internal void ApplyBarShape() => this.ResetBarShape();

        /// <summary>
        /// Cuts the series' links to the sheet: its name, categories, values and bubble sizes keep
        /// what they show now, without their formulas and ranges.
        /// </summary>
        internal void Unlink()
        {
            string name = this.name;
            this.ClearNameFormula();
            this.name = name;
            this.ClearXValuesFormula();
            this.ClearValuesFormula();
            this.ClearBubbleSizesFormula();
        }
    }
}
