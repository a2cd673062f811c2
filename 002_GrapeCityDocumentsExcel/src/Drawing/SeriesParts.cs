using System;
using System.Collections;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>Which values of a series an error bar set measures: the categories (X) or the values (Y).</summary>
    internal enum ErrorBarDirection
    {
        X,
        Y,
    }

    /// <summary>Whether an error bar has a cap at its end (noEndCap).</summary>
    internal enum EndStyleCap
    {
        Cap,
        NoCap,
    }

    /// <summary>
    /// The data labels of a series (c:dLbls): what they show (value, category name, series name,
    /// percentage, bubble size, the label range's text, the legend key), the separator, the number
    /// format, where they stand, whether they are deleted, their format and font; the labels of
    /// single points the part gives are kept with them.
    /// </summary>
    internal class SeriesDataLabels : ChartElement
    {
        private readonly ChartSeries series;

        private readonly TextFrame textFrame;

        private OOModels.DataLabels stored;

        private bool deleted;

        public SeriesDataLabels(ChartSeries series)
        {
            this.series = series;
            this.textFrame = new TextFrame(series.Chart.Container, series.Chart.PlotArea?.DefaultFont as FontImpl, null);
            this.Range = new DataLabelsRange(series);
            this.ResetToChartTypeDefaults();
        }

        /// <summary>The series of the labels.</summary>
        public ChartSeries Series => this.series;

        /// <summary>The chart of the labels.</summary>
        public Chart2 Chart => this.series.Chart;

        /// <summary>Show the bubble size.</summary>
        public bool ShowBubbleSize { get; set; }

        /// <summary>Show the category name.</summary>
        public bool ShowCategoryName { get; set; }

        /// <summary>Show the text of the label range (c15:showDataLabelsRange).</summary>
        public bool ShowRange { get; set; }

        /// <summary>Show the legend key.</summary>
        public bool ShowLegendKey { get; set; }

        /// <summary>Show the percentage.</summary>
        public bool ShowPercentage { get; set; }

        /// <summary>Show the series name.</summary>
        public bool ShowSeriesName { get; set; }

        /// <summary>Show the value.</summary>
        public bool ShowValue { get; set; }

        /// <summary>Show leader lines (pie charts).</summary>
        public bool ShowLeaderLines { get; set; }

        /// <summary>Whether the labels show nothing beyond the defaults (no part of theirs is set).</summary>
        public bool IsEmpty => !this.ShowBubbleSize && !this.ShowCategoryName && !this.ShowRange && !this.ShowPercentage && !this.ShowSeriesName && !this.ShowValue;

        /// <summary>The separator between the parts of a label.</summary>
        public string Separator { get; set; } = ", ";

        /// <summary>Where the labels stand (null: where the chart type puts them).</summary>
        public DataLabelPosition2? Position { get; set; }

        /// <summary>The cells the labels take their text from.</summary>
        public DataLabelsRange Range { get; }

        /// <summary>The labels' number format (empty: the source's).</summary>
        public string NumberFormat { get; set; }

        /// <summary>The font of the labels.</summary>
        public IFontFormat Font => this.textFrame.e.a.Font;

        /// <summary>The labels' format.</summary>
        public IChartFormat ChartFormat => this.Format;

        protected override ChartFillFormat CreateLayout()
        {
            return new ChartFillFormat(this.series.Chart, null, null, null, null);
        }

        /// <summary>Deletes the labels (the series shows none) or brings them back.</summary>
        public void SetDeleted(bool delete)
        {
            this.deleted = delete;
        }

        /// <summary>Deleting the labels hides them on the series.</summary>
        public override void Delete()
        {
            this.series.HasDataLabels = false;
        }

        /// <summary>
        /// The labels take what a new label of the series' chart type has: the automatic position
        /// (the chart type's own) and, on pie and doughnut charts, leader lines.
        /// </summary>
        public void ResetToChartTypeDefaults()
        {
            ChartType chartType = this.series.ChartType;
            this.Position = null;
            this.ShowLeaderLines = ChartConverter.IsPie(chartType) || ChartConverter.IsDoughnut(chartType);
        }

        /// <summary>Takes the labels of the part: what they show, their format, font, position and the labels of single points.</summary>
        public void LoadFromModel(OOModels.DataLabels model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            this.deleted = model.n != null && model.n.c;
            this.ShowValue = model.t != null && model.t.c;
            this.ShowCategoryName = model.u != null && model.u.c;
            this.ShowSeriesName = model.v != null && model.v.c;
            this.ShowPercentage = model.w != null && model.w.c;
            this.ShowBubbleSize = model.x != null && model.x.c;
            this.ShowLegendKey = model.s != null && model.s.c;
            this.ShowLeaderLines = model.b != null && model.b.c;
            if (model.y != null)
            {
                this.Separator = model.y;
            }
            if (model.r != null)
            {
                this.Position = model.r.b;
            }
            if (model.o != null)
            {
                this.NumberFormat = model.o.e ? null : model.o.d;
            }
            this.LoadFormat(model.p, context);
            if (model.q != null)
            {
                this.textFrame.e.LoadFromModel(new SeriesText { e = model.q }, context);
            }
            foreach (ChartDataLabel label in model.a)
            {
                if (label?.a != null)
                {
                    LabelContext point = this.series.DataPoints[(int)label.a.b];
                    if (point != null)
                    {
                        point.HasOwnLabel = true;
                    }
                }
            }
        }

        /// <summary>The labels as the part has them (the loaded labels, or a copy without reuse, with the settings written over them).</summary>
        public OOModels.DataLabels BuildModel(DrawingContext2 context, bool reuse = true)
        {
            OOModels.DataLabels model;
            if (this.stored != null && reuse)
            {
                model = this.stored;
            }
            else
            {
                model = new OOModels.DataLabels();
                if (this.stored != null)
                {
                    model.a = new List<ChartDataLabel>(this.stored.a);
                    model.c = this.stored.c;
                    model.d = this.stored.d;
                    model.z = this.stored.z;
                }
            }
            model.n = this.deleted ? new BooleanValue { c = true } : null;
            model.t = new BooleanValue { c = this.ShowValue };
            model.u = new BooleanValue { c = this.ShowCategoryName };
            model.v = new BooleanValue { c = this.ShowSeriesName };
            model.w = new BooleanValue { c = this.ShowPercentage };
            model.x = new BooleanValue { c = this.ShowBubbleSize };
            model.s = new BooleanValue { c = this.ShowLegendKey };
            model.b = new BooleanValue { c = this.ShowLeaderLines };
            model.y = this.Separator;
            model.r = this.Position.HasValue ? new DataLabelPositionValue { b = this.Position.Value } : null;
            if (!string.IsNullOrEmpty(this.NumberFormat))
            {
                model.o = new ChartNumberFormat { d = this.NumberFormat, e = false };
            }
            model.p = this.BuildFormat(context, reuse);
            model.q = this.textFrame.e.ToModel(context, reuse).e;
            return model;
        }
    }

    /// <summary>
    /// A data point of a series (c:dPt): its index, its format (inheriting the series'), whether it
    /// goes to the second plot of a pie of pie, whether it is a total of a waterfall, whether it
    /// has a label of its own, its explosion, bubble and inversion settings; it answers its
    /// category and value.
    /// </summary>
    internal class LabelContext : FormatContainer<FormatState>
    {
        private readonly PointMetaCollection points;

        private readonly int index;

        private OOModels.DataPoint stored;

        public LabelContext(PointMetaCollection points, int index)
            : base(points.Series)
        {
            this.points = points;
            this.index = index;
        }

        /// <summary>The series of the point.</summary>
        public ChartSeries Series => this.points.Series;

        /// <summary>The point's format.</summary>
        public ChartFillFormat Format => (ChartFillFormat)base.c;

        /// <summary>The point's format (the chart view model's letter).</summary>
        public IChartFormat ChartFormat => base.c;

        /// <summary>The point's index in its series.</summary>
        public int Index => this.index;

        /// <summary>Whether the point goes to the second plot (pie of pie, bar of pie).</summary>
        public bool InSecondPlot { get; private set; }

        /// <summary>Whether the point is a total (waterfall).</summary>
        public bool IsTotal { get; set; }

        /// <summary>Whether the point's values changed since the chart was last laid out.</summary>
        public bool ValuesDirty { get; private set; }

        /// <summary>Whether the point is drawn: its fill or its line shows (a point without a format of its own shows).</summary>
        public bool IsVisible => this.StoredFormat == null || this.StoredFormat.Fill.Visible || this.StoredFormat.Line.Visible;

        /// <summary>Whether the point has a data label of its own.</summary>
        public bool HasOwnLabel { get; set; }

        /// <summary>How far the point's slice stands out of its pie, in percent of the radius.</summary>
        public int Explosion { get; set; }

        /// <summary>Whether a negative point is drawn in the inverse colour.</summary>
        public bool? InvertIfNegative { get; set; }

        /// <summary>Whether the point's bubble is 3-D.</summary>
        public bool? Bubble3D { get; set; }

        /// <summary>Marks the point for the second plot, or takes it back.</summary>
        public void SetInSecondPlot(bool inSecondPlot)
        {
            this.InSecondPlot = inSecondPlot;
        }

        /// <summary>Marks the point's values as changed or laid out.</summary>
        public void SetValuesDirty(bool dirty)
        {
            this.ValuesDirty = dirty;
        }

        /// <summary>The point's category.</summary>
        public object GetCategory()
        {
            object[] categories = this.Series.XValues;
            return (categories != null && this.index < categories.Length) ? categories[this.index] : null;
        }

        /// <summary>The point's value.</summary>
        public object GetValue()
        {
            double?[] values = this.Series.Values;
            return (values != null && this.index < values.Length) ? (object)values[this.index] : null;
        }

        /// <summary>A point's line format: the series' format is its parent; its automatic fill is the point colour of its index, if the series gives them.</summary>
        protected override ChartFillFormat CreateLineFormat()
        {
            Func<ColorFill> pointColor = null;
            if (this.points.AutomaticColors != null && this.index < this.points.AutomaticColors.Count)
            {
                ColorFill color = this.points.AutomaticColors[this.index];
                pointColor = () => color;
            }
            return new ChartFillFormat(this.Series.Chart, this.Series.c as ChartFillFormat, pointColor, null, null);
        }

        /// <summary>Deleting a point drops its own settings: it is drawn as the series' points are.</summary>
        public override void Delete()
        {
            this.StoredFormat = null;
            this.stored = null;
            this.Explosion = 0;
            this.InvertIfNegative = null;
            this.Bubble3D = null;
            this.ClearAllFlags();
        }

        /// <summary>Whether the point has settings of its own (a format, a loaded point, an explosion).</summary>
        public override bool IsSet(bool inclParent = false)
        {
            if (this.stored != null || this.Explosion != 0 || this.InvertIfNegative.HasValue || this.Bubble3D.HasValue)
            {
                return true;
            }
            if (this.StoredFormat != null && this.StoredFormat.IsSet(false))
            {
                return true;
            }
            return this.HasChanges(false);
        }

        /// <summary>Takes the point's settings from the part.</summary>
        public void LoadModel(OOModels.DataPoint model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            if (model.m != null)
            {
                this.Explosion = (int)model.m.b;
            }
            if (model.j != null)
            {
                this.InvertIfNegative = model.j.c;
            }
            if (model.l != null)
            {
                this.Bubble3D = model.l.c;
            }
            this.LoadFormat(model.n, context);
        }

        /// <summary>The point as the part has it.</summary>
        public OOModels.DataPoint BuildModel(DrawingContext2 context, bool reuse = true)
        {
            OOModels.DataPoint model = (this.stored != null) ? (reuse ? this.stored : this.stored.Clone()) : new OOModels.DataPoint();
            model.i = (UnsignedIntValue)this.index;
            model.m = this.Explosion != 0 ? (UnsignedIntValue)this.Explosion : null;
            model.j = this.InvertIfNegative.HasValue ? new BooleanValue { c = this.InvertIfNegative.Value } : null;
            model.l = this.Bubble3D.HasValue ? new BooleanValue { c = this.Bubble3D.Value } : null;
            model.n = this.BuildFormat(context, reuse);
            return model;
        }
    }

    /// <summary>
    /// The data points of a series, made when first asked for (a point index within the series'
    /// points, or one a part gives). The series can give its points their own automatic colours
    /// (AutomaticColors: the colours of a chart whose points vary their colours).
    /// </summary>
    internal class PointMetaCollection : IEnumerable<LabelContext>
    {
        private readonly ChartSeries series;

        private readonly SortedDictionary<int, LabelContext> points = new SortedDictionary<int, LabelContext>();

        /// <summary>Which point each stored point model goes to (by the model's position).</summary>
        private readonly Dictionary<int, LabelContext> placements = new Dictionary<int, LabelContext>();

        public PointMetaCollection(ChartSeries series)
        {
            this.series = series;
        }

        /// <summary>The series of the points.</summary>
        public ChartSeries Series => this.series;

        /// <summary>The number of points of the series.</summary>
        public int PointCount => this.series.PointCount;

        /// <summary>The automatic colours of the points, one per point, or null.</summary>
        public List<ColorFill> AutomaticColors { get; set; }

        /// <summary>Whether a point has a data label of its own.</summary>
        public bool AnyPointHasOwnLabel
        {
            get
            {
                foreach (LabelContext point in this.points.Values)
                {
                    if (point.HasOwnLabel)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The point at an index (made on first use), or null past the series' points.</summary>
        public LabelContext this[int index]
        {
            get
            {
                if (this.points.TryGetValue(index, out LabelContext point))
                {
                    return point;
                }
                if (index < 0 || index >= this.PointCount)
                {
                    return null;
                }
                return this.Add(index);
            }
        }

        private LabelContext Add(int index)
        {
            LabelContext point = new LabelContext(this, index);
            this.points[index] = point;
            return point;
        }

        /// <summary>Makes the point at pointIndex for the stored point model at modelIndex, even past the series' points (a level of a hierarchical series).</summary>
        public void AddPlacement(int modelIndex, int pointIndex, int level)
        {
            if (!this.points.ContainsKey(pointIndex))
            {
                this.Add(pointIndex);
            }
        }

        /// <summary>Places the stored point model at modelIndex on a point.</summary>
        public void Place(int modelIndex, int pointIndex, LabelContext point, int level)
        {
            this.placements[modelIndex] = point;
        }

        /// <summary>The point at an index (made on first use), or null past the series' points.</summary>
        public LabelContext GetPoint(int index) => this[index];

        /// <summary>The point at an index if it was made, else null.</summary>
        public LabelContext GetExistingPoint(int index)
        {
            this.points.TryGetValue(index, out LabelContext point);
            return point;
        }

        /// <summary>Loads the stored point models into the points their index names.</summary>
        public void LoadModels(List<OOModels.DataPoint> models, DrawingContext2 context)
        {
            if (models == null)
            {
                return;
            }
            foreach (OOModels.DataPoint model in models)
            {
                if (model?.i == null)
                {
                    continue;
                }
                int index = (int)model.i.b;
                LabelContext point = this.GetExistingPoint(index) ?? this.Add(index);
                point.LoadModel(model, context);
            }
        }

        /// <summary>Loads the stored point models into the points Place put them on (the others by their index).</summary>
        public void LoadPlacedModels(List<OOModels.DataPoint> models, DrawingContext2 context)
        {
            if (models == null)
            {
                return;
            }
            for (int i = 0; i < models.Count; i++)
            {
                OOModels.DataPoint model = models[i];
                if (model == null)
                {
                    continue;
                }
                if (!this.placements.TryGetValue(i, out LabelContext point))
                {
                    int index = model.i != null ? (int)model.i.b : i;
                    point = this.GetExistingPoint(index) ?? this.Add(index);
                }
                point.LoadModel(model, context);
            }
            this.placements.Clear();
        }

        public IEnumerator<LabelContext> GetEnumerator()
        {
            return this.points.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }

    /// <summary>
    /// The error bars of a series in one direction (c:errBars): direction, which side, format,
    /// kind, end cap, amount, and for custom bars the formulas of the plus and minus values and
    /// their numbers; and the series.
    /// </summary>
    internal class ErrorBarModel
    {
        private readonly ChartSeries series;

        private readonly ErrorBarDirection direction;

        private ChartFillFormat format;

        private ErrorBarsElement stored;

        public ErrorBarModel(ChartSeries series, ErrorBarDirection direction)
        {
            this.series = series;
            this.direction = direction;
        }

        /// <summary>The direction of the bars.</summary>
        public ErrorBarDirection Direction => this.direction;

        /// <summary>Which side of the points the bars are drawn to (None: no bars).</summary>
        public ErrorBarInclude Include { get; set; } = ErrorBarInclude.Both;

        /// <summary>The bars' format.</summary>
        public ChartFillFormat Format
        {
            get
            {
                if (this.format == null)
                {
                    this.format = new ChartFillFormat(this.series.Chart, null, null, null, null);
                }
                return this.format;
            }
        }

        /// <summary>How the bars' length is given.</summary>
        public ErrorBarType Type { get; set; } = ErrorBarType.FixedValue;

        /// <summary>Whether the bars end with a cap.</summary>
        public EndStyleCap EndStyle { get; set; } = EndStyleCap.Cap;

        /// <summary>The fixed value, percentage or number of standard deviations.</summary>
        public double Amount { get; set; } = 1;

        /// <summary>The formula of the custom plus values.</summary>
        public string PlusFormula { get; set; }

        /// <summary>The formula of the custom minus values.</summary>
        public string MinusFormula { get; set; }

        /// <summary>The custom plus values.</summary>
        public double?[] PlusValues { get; set; } = new double?[0];

        /// <summary>The custom minus values.</summary>
        public double?[] MinusValues { get; set; } = new double?[0];

        /// <summary>The series of the bars.</summary>
        public ChartSeries Series => this.series;

        /// <summary>
        /// The sheet ranges changed: custom values read from a range that lies in one of them are
        /// read again from the sheet.
        /// </summary>
        public void OnRangesChanged(List<RenderArea> changed)
        {
            this.PlusValues = this.ReadValues(this.PlusFormula, this.PlusValues);
            this.MinusValues = this.ReadValues(this.MinusFormula, this.MinusValues);
        }

        private double?[] ReadValues(string formula, double?[] current)
        {
            if (string.IsNullOrEmpty(formula))
            {
                return current;
            }
            List<double?> values = this.series.ReadFormulaValues(formula);
            return values != null ? values.ToArray() : current;
        }

        /// <summary>Takes the bars of the part.</summary>
        public void LoadFromModel(ErrorBarsElement model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            if (model.k != null)
            {
                this.Include = model.k.b == ErrorBarKind.plus ? ErrorBarInclude.Plus : model.k.b == ErrorBarKind.minus ? ErrorBarInclude.Minus : ErrorBarInclude.Both;
            }
            if (model.l != null)
            {
                this.Type = ToType(model.l.b);
            }
            this.EndStyle = (model.m != null && model.m.c) ? EndStyleCap.NoCap : EndStyleCap.Cap;
            if (model.p != null)
            {
                this.Amount = model.p.b;
            }
            this.PlusFormula = ReadSource(model.n, out double?[] plus);
            this.PlusValues = plus;
            this.MinusFormula = ReadSource(model.o, out double?[] minus);
            this.MinusValues = minus;
            this.Format.LoadFromModel(model.q, context);
        }

        /// <summary>The bars as the part has them.</summary>
        public ErrorBarsElement BuildModel(DrawingContext2 context, bool reuse = true)
        {
            ErrorBarsElement model = (this.stored != null && reuse) ? this.stored : new ErrorBarsElement { r = this.stored?.r };
            model.j = new ErrorDirectionElement { b = this.direction == ErrorBarDirection.X ? ErrorDirection.x : ErrorDirection.y };
            model.k = new ErrorBarTypeElement { b = this.Include == ErrorBarInclude.Plus ? ErrorBarKind.plus : this.Include == ErrorBarInclude.Minus ? ErrorBarKind.minus : ErrorBarKind.both };
            model.l = new ErrorValueTypeElement { b = ToKind(this.Type) };
            model.m = new BooleanValue { c = this.EndStyle == EndStyleCap.NoCap };
            model.p = this.Type == ErrorBarType.Custom ? null : (DoubleValue)this.Amount;
            if (this.Type == ErrorBarType.Custom)
            {
                model.n = WriteSource(this.PlusFormula, this.PlusValues);
                model.o = WriteSource(this.MinusFormula, this.MinusValues);
            }
            model.q = this.Format.ToModel(context, reuse);
            return model;
        }

        private static string ReadSource(NumberSource source, out double?[] values)
        {
            values = new double?[0];
            if (source == null)
            {
                return null;
            }
            NumberCache cache = source.c?.g ?? source.d;
            if (cache != null)
            {
                List<double?> list = new List<double?>();
                foreach (LabeledItem item in cache.g)
                {
                    list.Add(double.TryParse(item.d, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double number) ? number : (double?)null);
                }
                values = list.ToArray();
            }
            return source.c?.e;
        }

        private static NumberSource WriteSource(string formula, double?[] values)
        {
            NumberCache cache = new NumberCache { f = (UnsignedIntValue)(values?.Length ?? 0) };
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i].HasValue)
                    {
                        cache.g.Add(new LabeledItem { e = (uint)i, d = values[i].Value.ToString("R", System.Globalization.CultureInfo.InvariantCulture) });
                    }
                }
            }
            if (string.IsNullOrEmpty(formula))
            {
                return new NumberSource { d = cache };
            }
            return new NumberSource { c = new NumberReference { e = formula, g = cache } };
        }

        private static ErrorBarType ToType(ErrorValueKind kind)
        {
            switch (kind)
            {
                case ErrorValueKind.cust:
                    return ErrorBarType.Custom;
                case ErrorValueKind.percentage:
                    return ErrorBarType.Percentage;
                case ErrorValueKind.stdDev:
                    return ErrorBarType.StDev;
                case ErrorValueKind.stdErr:
                    return ErrorBarType.StError;
                default:
                    return ErrorBarType.FixedValue;
            }
        }

        private static ErrorValueKind ToKind(ErrorBarType type)
        {
            switch (type)
            {
                case ErrorBarType.Custom:
                    return ErrorValueKind.cust;
                case ErrorBarType.Percentage:
                    return ErrorValueKind.percentage;
                case ErrorBarType.StDev:
                    return ErrorValueKind.stdDev;
                case ErrorBarType.StError:
                    return ErrorValueKind.stdErr;
                default:
                    return ErrorValueKind.fixedVal;
            }
        }
    }

    /// <summary>
    /// A trendline of a series (c:trendline): its kind, order or period, forecasts, intercept,
    /// whether it shows its equation and R squared, its name and format.
    /// </summary>
    internal class ChartTrendline
    {
        private readonly ChartSeries series;

        private ChartFillFormat format;

        private TrendlineElement stored;

        public ChartTrendline(ChartSeries series)
        {
            this.series = series;
        }

        public TrendlineType Type { get; set; } = TrendlineType.Linear;

        /// <summary>The order of a polynomial trendline (2 to 6).</summary>
        public int Order { get; set; } = 2;

        /// <summary>The period of a moving average (2 or more).</summary>
        public int Period { get; set; } = 2;

        public double Forward { get; set; }

        public double Backward { get; set; }

        /// <summary>The intercept, or null for an automatic one.</summary>
        public double? Intercept { get; set; }

        public bool DisplayEquation { get; set; }

        public bool DisplayRSquared { get; set; }

        public string Name { get; set; }

        /// <summary>The trendline's format.</summary>
        public ChartFillFormat Format
        {
            get
            {
                if (this.format == null)
                {
                    this.format = new ChartFillFormat(this.series.Chart, null, null, null, null);
                }
                return this.format;
            }
        }

        /// <summary>Takes the trendline of the part.</summary>
        public void LoadModel(TrendlineElement model, DrawingContext2 context)
        {
            this.stored = model;
            this.Name = model.m;
            if (model.o != null)
            {
                this.Type = (TrendlineType)Enum.Parse(typeof(TrendlineType), ToTypeName(model.o.c));
            }
            if (model.p != null)
            {
                this.Order = model.p.b;
            }
            if (model.q != null)
            {
                this.Period = (int)model.q.c;
            }
            this.Forward = model.r?.b ?? 0;
            this.Backward = model.s?.b ?? 0;
            this.Intercept = model.t?.b;
            this.DisplayRSquared = model.u != null && model.u.c;
            this.DisplayEquation = model.v != null && model.v.c;
            this.Format.LoadFromModel(model.n, context);
        }

        /// <summary>The trendline as the part has it.</summary>
        public TrendlineElement BuildModel(DrawingContext2 context, bool reuse = true)
        {
            TrendlineElement model = (this.stored != null && reuse) ? this.stored : new TrendlineElement { w = this.stored?.w, x = this.stored?.x };
            model.m = this.Name;
            model.o = new TrendlineTypeElement { c = ToKind(this.Type) };
            model.p = this.Type == TrendlineType.Polynomial ? new TrendlineOrderElement { b = (byte)this.Order } : null;
            model.q = this.Type == TrendlineType.MovingAvg ? new TrendlinePeriodElement { c = (uint)this.Period } : null;
            model.r = this.Forward != 0 ? (DoubleValue)this.Forward : null;
            model.s = this.Backward != 0 ? (DoubleValue)this.Backward : null;
            model.t = this.Intercept.HasValue ? (DoubleValue)this.Intercept.Value : null;
            model.u = new BooleanValue { c = this.DisplayRSquared };
            model.v = new BooleanValue { c = this.DisplayEquation };
            model.n = this.Format.ToModel(context, reuse);
            return model;
        }

        private static string ToTypeName(TrendlineKind kind)
        {
            switch (kind)
            {
                case TrendlineKind.exp:
                    return nameof(TrendlineType.Exponential);
                case TrendlineKind.log:
                    return nameof(TrendlineType.Logarithmic);
                case TrendlineKind.movingAvg:
                    return nameof(TrendlineType.MovingAvg);
                case TrendlineKind.poly:
                    return nameof(TrendlineType.Polynomial);
                case TrendlineKind.power:
                    return nameof(TrendlineType.Power);
                default:
                    return nameof(TrendlineType.Linear);
            }
        }

        private static TrendlineKind ToKind(TrendlineType type)
        {
            switch (type)
            {
                case TrendlineType.Exponential:
                    return TrendlineKind.exp;
                case TrendlineType.Logarithmic:
                    return TrendlineKind.log;
                case TrendlineType.MovingAvg:
                    return TrendlineKind.movingAvg;
                case TrendlineType.Polynomial:
                    return TrendlineKind.poly;
                case TrendlineType.Power:
                    return TrendlineKind.power;
                default:
                    return TrendlineKind.linear;
            }
        }
    }

    /// <summary>The trendlines of a series (their number, and them in order).</summary>
    internal class TrendlineCollection
    {
        private readonly ChartSeries series;

        private readonly List<ChartTrendline> items = new List<ChartTrendline>();

        public TrendlineCollection(ChartSeries series)
        {
            this.series = series;
        }

        /// <summary>The number of trendlines.</summary>
        public int Count => this.items.Count;

        /// <summary>The trendline at an index.</summary>
        public ChartTrendline this[int index] => this.items[index];

        /// <summary>The trendlines in order.</summary>
        public IEnumerator<ChartTrendline> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>Adds a trendline of a kind.</summary>
        public ChartTrendline Add(TrendlineType type)
        {
            ChartTrendline trendline = new ChartTrendline(this.series) { Type = type };
            this.items.Add(trendline);
            return trendline;
        }

        /// <summary>Takes the trendlines of the part (in place of those the series had).</summary>
        public void LoadFromModels(List<TrendlineElement> models, DrawingContext2 context)
        {
            this.items.Clear();
            foreach (TrendlineElement model in models)
            {
                if (model != null)
                {
                    ChartTrendline trendline = new ChartTrendline(this.series);
                    trendline.LoadModel(model, context);
                    this.items.Add(trendline);
                }
            }
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The cells a series' data labels take their text from (c15:datalabelsRange): the range on
    /// the chart's sheet, or, without one, the cached array of texts (Values); Cache is the cache
    /// the part keeps of those texts (c15:dlblRangeCache).
    /// </summary>
    internal class DataLabelsRange
    {
        private readonly ChartSeries series;

        public DataLabelsRange(ChartSeries series)
        {
            this.series = series;
        }

        /// <summary>The range of the labels' texts, or null.</summary>
        public CellRange5? Range { get; set; }

        /// <summary>The labels' texts as a constant array, or null.</summary>
        public ArrayConstant Values { get; set; }

        /// <summary>The texts the part keeps for the labels.</summary>
        public OOModels.StringCache Cache { get; set; }

        /// <summary>The shown texts of the cells of a range, row by row.</summary>
        public List<string> GetCellTexts(CellRange5 range)
        {
            List<string> texts = new List<string>();
            IDrawingHost sheet = this.series.SheetData;
            if (sheet == null)
            {
                return texts;
            }
            for (int row = range.Row; row < range.Row + range.RowCount; row++)
            {
                for (int column = range.Column; column < range.Column + range.ColumnCount; column++)
                {
                    texts.Add(sheet.iv(row, column, true, true)?.ToString() ?? "");
                }
            }
            return texts;
        }
    }
}

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>The cached texts of a series' label range (c15:datalabelsRange's dlblRangeCache).</summary>
    internal class DataLabelRangeCache
    {
        public StringCache c;
        /// <summary>f: the formula of the label range the cache holds the text of</summary>
        public string Formula;
    }

    /// <summary>An extension that carries shape properties (the series' foreground colour: c14:spPr).</summary>
    internal class ShapePropertiesHolder
    {
        public AxisStyle b;
    }
}
