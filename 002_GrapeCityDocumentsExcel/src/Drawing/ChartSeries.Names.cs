// The data points of a series under the names the chart view model reads them by.
global using ChartPointCollection = GrapeCity.Documents.Excel.Drawing.PointMetaCollection;
global using ChartPoint = GrapeCity.Documents.Excel.Drawing.LabelContext;

using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// A series as its chart (Chart2.cs) and the chart view model (ChartOptionBuilder.DataVisualization.cs) ask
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

        /// <summary>The series model of the chart part the series was loaded from, or null.</summary>
        internal Drawing.OOModels.SeriesBase LoadedModel => this.cachedModel;

        /// <summary>The tree of a hierarchical series (treemap, sunburst), from its categories and values as they are now.</summary>
        internal SeriesHierarchy HierarchyData => new SeriesHierarchy(this);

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

        /// <summary>The series' value ranges (AxisParts.cs's letter).</summary>
        internal List<CellReference> fa => this.GetValueRanges();

        /// <summary>The series' category ranges (AxisParts.cs's letter).</summary>
        internal List<CellReference> ez => this.GetXValueRanges();

        /// <summary>How the series' bins are made (AxisParts.cs's letter).</summary>
        internal BinsType ep => this.BinsType;

        /// <summary>
        /// The first cell of a list of references: the sheet it is on, its row and
        /// column; -1 for both when the reference at index is missing or invalid.
        /// </summary>
        internal void GetFirstCell(List<CellReference> references, int index, out IDrawingAnchor sheet, out int row, out int column)
        {
            sheet = null;
            row = -1;
            column = -1;
            if (references == null || index < 0 || index >= references.Count || references[index].ab)
            {
                return;
            }
            CellReference reference = references[index];
            sheet = this.SheetData?.ahk(reference) as IDrawingAnchor;
            row = reference.m;
            column = reference.n;
        }

        // The series under the letters of the chart view model's version (ChartOptionsBuilder.cs).

        /// <summary>The series' index.</summary>
        internal int cp => this.SeriesIndex;

        /// <summary>The series' axis group.</summary>
        internal AxisGroup cr => this.AxisGroup;

        /// <summary>The series' type.</summary>
        internal ChartType ct => this.ChartType;

        /// <summary>The type the series is drawn as.</summary>
        internal ChartType cu => this.EffectiveChartType;

        /// <summary>The series' format.</summary>
        internal IChartFormat cw => this.c;

        /// <summary>The series' marker format.</summary>
        internal IChartFormat dd => this.MarkerFormat;

        /// <summary>The series' marker size.</summary>
        internal int de => this.MarkerSize;

        /// <summary>The series' name.</summary>
        internal string dg => this.Name;

        /// <summary>The chart group the series is plotted in, with its split settings (SplitSettings).</summary>
        internal BarGroupModel dh => this.SplitSettings;

        /// <summary>Whether the series has no categories of its own.</summary>
        internal bool dr() => this.HasNoValues();

        /// <summary>The series' values.</summary>
        internal double?[] ds => this.Values;

        /// <summary>The series' categories.</summary>
        internal object[] dt => this.XValues;

        /// <summary>The series' data points.</summary>
        internal PointMetaCollection dw => this.DataPoints;

        /// <summary>The series' trendlines.</summary>
        internal TrendlineCollection dx => this.Trendlines;

        /// <summary>The series' plot order.</summary>
        internal int eg => this.PlotOrder;

        /// <summary>The series' number of points.</summary>
        internal int ei => this.PointCount;

        /// <summary>The series' chart.</summary>
        internal Chart2 hn_ => this.Chart;

        /// <summary>The cell the series' name comes from, if it comes from a cell (ChartShape's name for NameCell).</summary>
        internal CellReference? NameReference
        {
            get { return this.NameCell; }
            set { this.NameCell = value; }
        }

        /// <summary>The ranges the series' values come from (the list the series keeps).</summary>
        internal List<CellReference> ValueReferences => this.valueRanges;

        /// <summary>The ranges the series' categories come from.</summary>
        internal List<CellReference> CategoryReferences => this.xValueRanges;

        /// <summary>The ranges the series' bubble sizes come from.</summary>
        internal List<CellReference> BubbleSizeReferences => this.bubbleSizeRanges;

        /// <summary>The series takes its name from a formula.</summary>
        internal void SetNameFormula(string formula, bool r1c1 = false) => this.SetNameFormulaReference(formula, r1c1);

        /// <summary>The series takes its categories from a formula.</summary>
        internal void SetCategoriesFormula(string formula, bool r1c1 = false) => this.SetXValuesFormula(formula, r1c1);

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
