using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// An axis of a chart (the category, value or series axis of an axis group): its scale
    /// (automatic or fixed minimum, maximum and units, logarithmic, reversed), where it crosses
    /// the other axis, its category kind, tick marks and labels, gridlines, title, display unit
    /// and format. It is read from and written to an axis of the chart part (c:catAx, c:valAx,
    /// c:dateAx, c:serAx); OOModels.Axis2 is that model. The chart's AxisParts.cs parts call it by
    /// the letters of their version (a index, c group, d type, cs the chart, b between categories,
    /// bd the effective category kind, bt/bu crossing, bw/bz the display unit, cc the title).
    /// </summary>
    internal class Axis2 : ChartBase
    {
        private readonly AxisCollection axes;

        private readonly AxisType type;

        private readonly AxisGroup group;

        private ChartFillFormat format;

        private AxisNumberFormat tickLabels;

        private AxisTitle title;

        private ChartFormatSection majorGridlines;

        private ChartFormatSection minorGridlines;

        private DisplayUnitLabel displayUnitLabel;

        private OOModels.Axis2 stored;

        private CategoryType categoryType;

        private CategoryType effectiveCategoryType = CategoryType.CategoryScale;

        private object[] categoryNames;

        private double maximumScale = 1;

        private double minimumScale;

        private double majorUnit = 0.2;

        private double minorUnit = 0.04;

        private double dataMinimum;

        private double dataMaximum = 1;

        private AxisSide position;

        public Axis2(AxisCollection axes, AxisType type, AxisGroup group)
        {
            this.axes = axes;
            this.type = type;
            this.group = group;
            this.position = type == AxisType.Value ? (group == AxisGroup.Primary ? AxisSide.l : AxisSide.r) : (group == AxisGroup.Primary ? AxisSide.b : AxisSide.t);
            this.HasMajorGridlines = type == AxisType.Value && group == AxisGroup.Primary;
            this.MajorTickMark = TickMark.Outside;
            this.MinorTickMark = TickMark.None;
            this.TickLabelPosition = TickLabelPosition.NextToAxis;
        }

        /// <summary>The axis's place in the chart's axis list.</summary>
        public uint ListIndex;

        /// <summary>The axis collection of the chart.</summary>
        public AxisCollection Axes => this.axes;

        /// <summary>The chart of the axis.</summary>
        public Chart2 cs => this.axes.Chart;

        /// <summary>The chart of the axis.</summary>
        public Chart2 Chart => this.axes.Chart;

        /// <summary>The kind of the axis.</summary>
        public AxisType d => this.type;

        /// <summary>The axis group of the axis.</summary>
        public AxisGroup c => this.group;

        public AxisType Type => this.type;

        public AxisGroup AxisGroup => this.group;

        /// <summary>The axis's line format.</summary>
        public ChartFillFormat Format
        {
            get
            {
                if (this.format == null)
                {
                    this.format = new ChartFillFormat(this.Chart, null, null, null, null);
                }
                return this.format;
            }
        }

        /// <summary>The format the axis's area is drawn with (the axis's own).</summary>
        public ChartFillFormat AreaFormat => this.Format;

        /// <summary>Whether the axis's format was given by the chart (not automatic).</summary>
        public bool IsFormatOverridden { get; set; }

        /// <summary>The tick labels (number format, font, direction).</summary>
        public AxisNumberFormat TickLabels
        {
            get
            {
                if (this.tickLabels == null)
                {
                    this.tickLabels = new AxisNumberFormat(this);
                }
                return this.tickLabels;
            }
        }

        /// <summary>The axis's title.</summary>
        public AxisTitle AxisTitle
        {
            get
            {
                if (this.title == null)
                {
                    this.title = new AxisTitle(this.Chart, this.group, this.type);
                }
                return this.title;
            }
        }

        /// <summary>Whether the axis shows its title.</summary>
        public bool HasTitle { get; set; }

        /// <summary>Whether the axis shows its title.</summary>
        public bool cc
        {
            get { return this.HasTitle; }
            set { this.HasTitle = value; }
        }

        public bool HasMajorGridlines { get; set; }

        public bool HasMinorGridlines { get; set; }

        /// <summary>The major gridlines (their format).</summary>
        public ChartFormatSection MajorGridlines
        {
            get
            {
                if (this.majorGridlines == null)
                {
                    this.majorGridlines = new ChartFormatSection(this);
                }
                return this.majorGridlines;
            }
        }

        /// <summary>The minor gridlines (their format).</summary>
        public ChartFormatSection MinorGridlines
        {
            get
            {
                if (this.minorGridlines == null)
                {
                    this.minorGridlines = new ChartFormatSection(this);
                }
                return this.minorGridlines;
            }
        }

        /// <summary>Whether the axis is shown (not deleted).</summary>
        public bool IsVisible { get; private set; } = true;

        /// <summary>Deletes the axis (it is kept but not shown) or brings it back.</summary>
        public void SetDeleted(bool deleted)
        {
            this.IsVisible = !deleted;
        }

        /// <summary>
        /// Whether it is a value axis (the chart view model's letter: two groups' horizontal axes
        /// are of one kind when both are value axes, or both category axes).
        /// </summary>
        public bool IsValueAxis() => this.type == AxisType.Value;

        /// <summary>Whether it is a category axis (the chart view model's letter; see ad).</summary>
        public bool IsCategoryAxis() => this.type == AxisType.Category;

        /// <summary>Whether the axis is shown (the chart view model's letter).</summary>
        public bool cp => this.IsVisible;

        /// <summary>The maximum (the chart view model's letter).</summary>
        public double bg => this.MaximumScale;

        /// <summary>Whether the maximum is automatic (the chart view model's letter).</summary>
        public bool bh => this.MaximumScaleIsAuto;

        /// <summary>The minimum (the chart view model's letter).</summary>
        public double bi => this.MinimumScale;

        /// <summary>Whether the minimum is automatic (the chart view model's letter).</summary>
        public bool bj => this.MinimumScaleIsAuto;

        /// <summary>The display unit's label (the chart view model's letter).</summary>
        public DisplayUnitLabel by => this.DisplayUnitLabel;

        /// <summary>The side of the plot area the axis stands on.</summary>
        public AxisSide Position => this.position;

        #region Display unit

        /// <summary>The display unit the values are shown in.</summary>
        public DisplayUnit DisplayUnit { get; set; }

        /// <summary>The display unit (the other version's letter).</summary>
        public DisplayUnit bw
        {
            get { return this.DisplayUnit; }
            set { this.DisplayUnit = value; }
        }

        /// <summary>The value of a custom display unit.</summary>
        public double CustomDisplayUnit { get; set; } = 1;

        /// <summary>Whether the display unit's label is shown.</summary>
        public bool HasDisplayUnitLabel { get; set; }

        /// <summary>Whether the display unit's label is shown.</summary>
        public bool bz
        {
            get { return this.HasDisplayUnitLabel; }
            set { this.HasDisplayUnitLabel = value; }
        }

        /// <summary>The display unit's label.</summary>
        public DisplayUnitLabel DisplayUnitLabel
        {
            get
            {
                if (this.displayUnitLabel == null)
                {
                    this.displayUnitLabel = new DisplayUnitLabel(this);
                }
                return this.displayUnitLabel;
            }
        }

        /// <summary>What a display unit divides the values by (a custom unit: its value).</summary>
        public double GetDisplayUnitValue(DisplayUnit unit)
        {
            switch (unit)
            {
                case DisplayUnit.Hundreds:
                    return 1e2;
                case DisplayUnit.Thousands:
                    return 1e3;
                case DisplayUnit.TenThousands:
                    return 1e4;
                case DisplayUnit.HundredThousands:
                    return 1e5;
                case DisplayUnit.Millions:
                    return 1e6;
                case DisplayUnit.TenMillions:
                    return 1e7;
                case DisplayUnit.HundredMillions:
                    return 1e8;
                case DisplayUnit.ThousandMillions:
                    return 1e9;
                case DisplayUnit.MillionMillions:
                    return 1e12;
                case DisplayUnit.Custom:
                    return this.CustomDisplayUnit;
                default:
                    return 1;
            }
        }

        /// <summary>What a display unit divides the values by.</summary>
        public double ak(DisplayUnit unit) => this.GetDisplayUnitValue(unit);

        #endregion

        #region Crossing

        /// <summary>Where the other axis of the group crosses this one.</summary>
        public AxisCrosses Crosses { get; set; } = AxisCrosses.Automatic;

        /// <summary>Where the other axis crosses (the other version's letter).</summary>
        public AxisCrosses bt
        {
            get { return this.Crosses; }
            set { this.Crosses = value; }
        }

        /// <summary>The value the other axis crosses at (with Crosses Custom).</summary>
        public double CrossesAt { get; set; }

        /// <summary>The value the other axis crosses at; setting it makes the crossing custom.</summary>
        public double bu
        {
            get
            {
                return this.CrossesAt;
            }
            set
            {
                this.CrossesAt = value;
                this.Crosses = AxisCrosses.Custom;
            }
        }

        /// <summary>Whether the value axis crosses between the categories (not on them).</summary>
        public bool IsBetweenCategories { get; set; } = true;

        /// <summary>Whether the value axis crosses between the categories.</summary>
        public bool b
        {
            get { return this.IsBetweenCategories; }
            set { this.IsBetweenCategories = value; }
        }

        public bool CrossesBetweenCategories() => this.IsBetweenCategories;

        public bool CrossesOnTickMarks() => !this.IsBetweenCategories;

        /// <summary>The value on this axis where the other axis crosses it.</summary>
        public double GetCrossValue()
        {
            switch (this.Crosses)
            {
                case AxisCrosses.Maximum:
                    return this.ReversePlotOrder ? this.MinimumScale : this.MaximumScale;
                case AxisCrosses.Minimum:
                    return this.ReversePlotOrder ? this.MaximumScale : this.MinimumScale;
                case AxisCrosses.Custom:
                    return this.CrossesAt;
                default:
                    if (this.MinimumScale > 0)
                    {
                        return this.MinimumScale;
                    }
                    return this.MaximumScale < 0 ? this.MaximumScale : 0;
            }
        }

        #endregion

        #region Categories

        /// <summary>The kind of the category axis as set (the default: automatic).</summary>
        public CategoryType CategoryType
        {
            get
            {
                return this.categoryType;
            }
            set
            {
                CategoryType old = this.categoryType;
                this.categoryType = value;
                this.Chart.NotifyChange(ChartChangeTarget.CategoryAxis, this, "CategoryType", value, old);
            }
        }

        /// <summary>The kind the category axis has (an automatic kind resolved from the series).</summary>
        public CategoryType EffectiveCategoryType
        {
            get { return this.effectiveCategoryType; }
            set { this.effectiveCategoryType = value; }
        }

        /// <summary>The kind the category axis has.</summary>
        public CategoryType bd => this.effectiveCategoryType;

        /// <summary>The category names given to the axis (the series take them), or null.</summary>
        public object[] CategoryNames
        {
            get
            {
                return this.categoryNames;
            }
            set
            {
                object[] old = this.categoryNames;
                this.categoryNames = value;
                this.Chart.NotifyChange(ChartChangeTarget.CategoryAxis, this, "CategoryNames", value, old);
            }
        }

        /// <summary>Whether multi-level category labels are shown on one level.</summary>
        public bool NoMultiLevelLabels { get; set; }

        /// <summary>Whether the axis has a numeric scale (a value axis, or a category axis of value or time kind).</summary>
        public bool IsNumericScale()
        {
            return this.type == AxisType.Value || (this.type == AxisType.Category && this.effectiveCategoryType != CategoryType.CategoryScale);
        }

        /// <summary>Whether the axis is a date (time scale) category axis.</summary>
        public bool IsDateAxis()
        {
            return this.type == AxisType.Category && this.effectiveCategoryType == CategoryType.TimeScale;
        }

        /// <summary>The time unit of a date axis's categories.</summary>
        public TimeUnit BaseUnit { get; set; } = TimeUnit.Days;

        /// <summary>The time unit of a date axis's major unit.</summary>
        public TimeUnit MajorUnitScale { get; set; } = TimeUnit.Days;

        /// <summary>The time unit of a date axis's minor unit.</summary>
        public TimeUnit MinorUnitScale { get; set; } = TimeUnit.Days;

        #endregion

        #region Scale

        public bool MaximumScaleIsAuto { get; set; } = true;

        public bool MinimumScaleIsAuto { get; set; } = true;

        public bool MaximumIsAuto
        {
            get { return this.MaximumScaleIsAuto; }
            set { this.MaximumScaleIsAuto = value; }
        }

        public bool MinimumIsAuto
        {
            get { return this.MinimumScaleIsAuto; }
            set { this.MinimumScaleIsAuto = value; }
        }

        public bool MajorUnitIsAuto { get; set; } = true;

        public bool MinorUnitIsAuto { get; set; } = true;

        /// <summary>The axis's maximum (the automatic one from the data while MaximumScaleIsAuto).</summary>
        public double MaximumScale
        {
            get
            {
                return this.maximumScale;
            }
            set
            {
                this.maximumScale = value;
                this.MaximumScaleIsAuto = false;
            }
        }

        /// <summary>The axis's minimum (the automatic one from the data while MinimumScaleIsAuto).</summary>
        public double MinimumScale
        {
            get
            {
                return this.minimumScale;
            }
            set
            {
                this.minimumScale = value;
                this.MinimumScaleIsAuto = false;
            }
        }

        public double MajorUnit
        {
            get
            {
                return this.majorUnit;
            }
            set
            {
                this.majorUnit = value;
                this.MajorUnitIsAuto = false;
            }
        }

        public double MinorUnit
        {
            get
            {
                return this.minorUnit;
            }
            set
            {
                this.minorUnit = value;
                this.MinorUnitIsAuto = false;
            }
        }

        public ScaleType ScaleType { get; set; } = ScaleType.Linear;

        /// <summary>The base of a logarithmic scale.</summary>
        public double LogBase { get; set; } = 10;

        /// <summary>Whether the axis runs from its maximum to its minimum.</summary>
        public bool ReversePlotOrder { get; set; }

        public TickMark MajorTickMark { get; set; }

        public TickMark MinorTickMark { get; set; }

        public TickLabelPosition TickLabelPosition { get; set; }

        /// <summary>Every how many categories a tick label is shown.</summary>
        public int TickLabelSpacing { get; set; } = 1;

        public bool IsTickLabelSpacingAuto { get; set; } = true;

        /// <summary>Every how many categories a tick mark is drawn.</summary>
        public int TickMarkSpacing { get; set; } = 1;

        /// <summary>
        /// Works the automatic scale out again from the data of the series on this axis's group:
        /// their values (a value axis) or their numeric categories (a category axis of value or time
        /// kind). The automatic bounds and units take round numbers around the data, and an
        /// automatic minimum is 0 while the data stays above zero and the span is large against it.
        /// </summary>
        public void RecalcMinMax()
        {
            double minimum = double.MaxValue;
            double maximum = double.MinValue;
            foreach (ChartSeries series in this.Chart.SeriesCollection.Items)
            {
                if (series.AxisGroup != this.group)
                {
                    continue;
                }
                ScaleRange range = this.type == AxisType.Value ? series.ValueRange : series.XValueRange;
                if (range == null)
                {
                    continue;
                }
                minimum = Math.Min(minimum, range.Min);
                maximum = Math.Max(maximum, range.Max);
            }
            if (minimum == double.MaxValue)
            {
                minimum = 0;
                maximum = 1;
            }
            this.dataMinimum = minimum;
            this.dataMaximum = maximum;
            AxisScaleRange scale = this.GetAutomaticBounds(out double unit);
            if (this.MajorUnitIsAuto)
            {
                this.majorUnit = unit;
            }
            if (this.MinorUnitIsAuto)
            {
                this.minorUnit = this.majorUnit / 5;
            }
            if (this.MinimumScaleIsAuto)
            {
                this.minimumScale = scale.Minimum;
            }
            if (this.MaximumScaleIsAuto)
            {
                this.maximumScale = scale.Maximum;
            }
        }

        /// <summary>The data the automatic scale is worked out from is the given span (a stacked chart's stacks).</summary>
        public void SetDataRange(double minimum, double maximum)
        {
            this.dataMinimum = minimum;
            this.dataMaximum = maximum;
            AxisScaleRange scale = this.GetAutomaticBounds(out double unit);
            if (this.MajorUnitIsAuto)
            {
                this.majorUnit = unit;
            }
            if (this.MinorUnitIsAuto)
            {
                this.minorUnit = this.majorUnit / 5;
            }
            if (this.MinimumScaleIsAuto)
            {
                this.minimumScale = scale.Minimum;
            }
            if (this.MaximumScaleIsAuto)
            {
                this.maximumScale = scale.Maximum;
            }
        }

        /// <summary>
        /// The automatic bounds around the data and the major unit they are multiples of: the unit
        /// is a round number (1, 2 or 5 times a power of ten) that splits the span into at most
        /// ten parts; the minimum is 0 while the data's minimum is at least 0 and under five
        /// sixths of its maximum (the same for negative data and the maximum).
        /// </summary>
        public AxisScaleRange GetAutomaticBounds(out double unit)
        {
            double minimum = this.MinimumScaleIsAuto ? this.dataMinimum : this.minimumScale;
            double maximum = this.MaximumScaleIsAuto ? this.dataMaximum : this.maximumScale;
            if (this.MinimumScaleIsAuto && minimum >= 0 && minimum < maximum * 5 / 6)
            {
                minimum = 0;
            }
            if (this.MaximumScaleIsAuto && maximum <= 0 && maximum > minimum * 5 / 6)
            {
                maximum = 0;
            }
            if (maximum <= minimum)
            {
                maximum = minimum + 1;
            }
            double span = maximum - minimum;
            double power = Math.Pow(10, Math.Floor(Math.Log10(span / 10)));
            unit = power;
            foreach (double step in new[] { 1d, 2d, 5d, 10d })
            {
                if (span / (power * step) <= 10)
                {
                    unit = power * step;
                    break;
                }
            }
            if (!this.MajorUnitIsAuto && this.majorUnit > 0)
            {
                unit = this.majorUnit;
            }
            AxisScaleRange range = new AxisScaleRange();
            range.Minimum = this.MinimumScaleIsAuto ? Math.Floor(minimum / unit) * unit : minimum;
            range.Maximum = this.MaximumScaleIsAuto ? (Math.Floor(maximum / unit) + 1) * unit : maximum;
            return range;
        }

        /// <summary>Lays the axis out after the chart was loaded: its automatic scale from the series.</summary>
        public void LayoutAfterLoad()
        {
            this.RecalcMinMax();
        }

        #endregion

        #region Model

        /// <summary>
        /// Takes the axis from an axis of the chart part (any kind: a scatter chart's category axis
        /// reads a value axis).
        /// </summary>
        public void LoadFromModel(OOModels.Axis2 model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            this.IsVisible = !(model.y != null && model.y.c);
            if (model.z != null)
            {
                this.position = model.z.b;
            }
            this.HasMajorGridlines = model.aa != null;
            if (model.aa != null)
            {
                this.MajorGridlines.LoadModel(model.aa, context);
            }
            this.HasMinorGridlines = model.ab != null;
            if (model.ab != null)
            {
                this.MinorGridlines.LoadModel(model.ab, context);
            }
            this.HasTitle = model.ac != null;
            if (model.ac != null)
            {
                this.AxisTitle.LoadFromModel(model.ac, context);
            }
            if (model.ad != null)
            {
                this.TickLabels.LoadModel(new AxisNumberFormatModel { Text = model.ad }, context);
            }
            if (model.ae != null)
            {
                this.MajorTickMark = ToTickMark(model.ae.b);
            }
            if (model.af != null)
            {
                this.MinorTickMark = ToTickMark(model.af.b);
            }
            if (model.ag != null)
            {
                this.TickLabelPosition = ToTickLabelPosition(model.ag.b);
            }
            this.Format.LoadFromModel(model.ah, context);
            if (model.ak != null)
            {
                this.CrossesAt = model.ak.b;
                this.Crosses = AxisCrosses.Custom;
            }
            else if (model.aj != null)
            {
                this.Crosses = ChartConverter.ToAxisCrosses(model.aj.b);
            }
            this.LoadScaling(model.x);
            switch (model)
            {
                case OOModels.ValueAxis value:
                    if (value.a != null)
                    {
                        this.IsBetweenCategories = value.a.b == CrossBetween.between;
                    }
                    if (value.b != null)
                    {
                        this.MajorUnit = value.b.b;
                    }
                    if (value.c != null)
                    {
                        this.MinorUnit = value.c.b;
                    }
                    if (value.d != null)
                    {
                        this.DisplayUnitLabel.LoadModel(value.d, context);
                    }
                    if (this.type == AxisType.Category)
                    {
                        this.effectiveCategoryType = CategoryType.ValueScale;
                    }
                    break;
                case OOModels.CategoryAxis category:
                    if (category.d != null)
                    {
                        this.TickLabelSpacing = category.d.b;
                        this.IsTickLabelSpacingAuto = false;
                    }
                    if (category.e != null)
                    {
                        this.TickMarkSpacing = category.e.b;
                    }
                    this.NoMultiLevelLabels = category.f != null && category.f.c;
                    this.categoryType = (category.a == null || category.a.c) ? default(CategoryType) : CategoryType.CategoryScale;
                    break;
                case OOModels.DateAxis date:
                    this.categoryType = CategoryType.TimeScale;
                    this.effectiveCategoryType = CategoryType.TimeScale;
                    if (date.c != null)
                    {
                        this.BaseUnit = ToTimeUnit(date.c.b);
                    }
                    if (date.d != null)
                    {
                        this.MajorUnit = date.d.b;
                    }
                    if (date.e != null)
                    {
                        this.MajorUnitScale = ToTimeUnit(date.e.b);
                    }
                    if (date.f != null)
                    {
                        this.MinorUnit = date.f.b;
                    }
                    if (date.g != null)
                    {
                        this.MinorUnitScale = ToTimeUnit(date.g.b);
                    }
                    break;
                case OOModels.SeriesAxis series:
                    if (series.a != null)
                    {
                        this.TickLabelSpacing = series.a.b;
                        this.IsTickLabelSpacingAuto = false;
                    }
                    if (series.b != null)
                    {
                        this.TickMarkSpacing = series.b.b;
                    }
                    break;
            }
        }

        /// <summary>
        /// Takes an extended chart's axis (a pareto's, a histogram's): what every axis has, and the
        /// bounds and units its value scaling gives.
        /// </summary>
        public void LoadFromChartExModel(fpf model, DrawingContext2 context)
        {
            if (model == null)
            {
                return;
            }
            this.LoadFromModel(model, context);
            ChartExValueScaling scaling = model.b;
            if (scaling != null)
            {
                if (scaling.Maximum.HasValue)
                {
                    this.MaximumScale = scaling.Maximum.Value;
                }
                if (scaling.Minimum.HasValue)
                {
                    this.MinimumScale = scaling.Minimum.Value;
                }
                if (scaling.MajorUnit.HasValue)
                {
                    this.MajorUnit = scaling.MajorUnit.Value;
                }
                if (scaling.MinorUnit.HasValue)
                {
                    this.MinorUnit = scaling.MinorUnit.Value;
                }
            }
        }

        private void LoadScaling(AxisScaling scaling)
        {
            if (scaling == null)
            {
                return;
            }
            if (scaling.f != null)
            {
                this.ScaleType = ScaleType.Logarithmic;
                this.LogBase = scaling.f.b;
            }
            this.ReversePlotOrder = scaling.g != null && scaling.g.b == AxisOrientation.maxMin;
            if (scaling.h != null)
            {
                this.MaximumScale = scaling.h.b;
            }
            if (scaling.i != null)
            {
                this.MinimumScale = scaling.i.b;
            }
        }

        /// <summary>The axis's id in the chart part (the loaded one, or one made from its kind and group).</summary>
        public uint ModelId => this.stored?.v != null ? this.stored.v.b : (uint)(50000 + ((int)this.group * 10) + (int)this.type);

        /// <summary>
        /// The axis as the chart part has it: the loaded axis (or a copy, without reuse) when it is of
        /// the kind the axis now has, else a new one; crossing the given axis.
        /// </summary>
        public OOModels.Axis2 ToModel(uint crossAxisId, DrawingContext2 context, bool reuse = true)
        {
            OOModels.Axis2 model = this.CreateModel(reuse);
            model.v = new IndexedItem { b = this.ModelId };
            model.w = new IndexedItem { b = crossAxisId };
            model.y = new BooleanValue { c = !this.IsVisible };
            model.z = new AxisPositionElement { b = this.position };
            model.aa = this.HasMajorGridlines ? this.MajorGridlines.SaveModel(context, reuse) : null;
            model.ab = this.HasMinorGridlines ? this.MinorGridlines.SaveModel(context, reuse) : null;
            model.ac = this.HasTitle ? this.AxisTitle.ToTitleModel(context, false, reuse) : null;
            model.ad = this.TickLabels.SaveLinkedModel(context, reuse).Text;
            model.ae = new TickMarkElement { b = ToModelTickMark(this.MajorTickMark) };
            model.af = new TickMarkElement { b = ToModelTickMark(this.MinorTickMark) };
            model.ag = new TickLabelPositionElement { b = ToModelTickLabelPosition(this.TickLabelPosition) };
            model.ah = this.Format.ToModel(context, reuse);
            model.aj = null;
            model.ak = null;
            if (this.Crosses == AxisCrosses.Custom)
            {
                model.ak = (DoubleValue)this.CrossesAt;
            }
            else
            {
                model.aj = new CrossesElement { b = this.Crosses == AxisCrosses.Maximum ? CrossesValue.max : this.Crosses == AxisCrosses.Minimum ? CrossesValue.min : CrossesValue.autoZero };
            }
            model.x = new AxisScaling
            {
                f = this.ScaleType == ScaleType.Logarithmic ? new LogBaseElement { b = this.LogBase } : null,
                g = new OrientationElement { b = this.ReversePlotOrder ? AxisOrientation.maxMin : AxisOrientation.minMax },
                h = this.MaximumScaleIsAuto ? null : (DoubleValue)this.maximumScale,
                i = this.MinimumScaleIsAuto ? null : (DoubleValue)this.minimumScale,
                j = model.x?.j
            };
            switch (model)
            {
                case OOModels.ValueAxis value:
                    value.a = new CrossBetweenElement { b = this.IsBetweenCategories ? CrossBetween.between : CrossBetween.midCat };
                    value.b = this.MajorUnitIsAuto ? null : new AxisUnitElement { b = this.majorUnit };
                    value.c = this.MinorUnitIsAuto ? null : new AxisUnitElement { b = this.minorUnit };
                    value.d = this.DisplayUnit == DisplayUnit.None ? null : this.DisplayUnitLabel.SaveModel(context, reuse);
                    break;
                case OOModels.CategoryAxis category:
                    category.a = new BooleanValue { c = this.categoryType == default(CategoryType) };
                    category.d = this.IsTickLabelSpacingAuto ? null : new SkipElement { b = this.TickLabelSpacing };
                    category.e = this.TickMarkSpacing == 1 ? null : new SkipElement { b = this.TickMarkSpacing };
                    category.f = new BooleanValue { c = this.NoMultiLevelLabels };
                    break;
                case OOModels.DateAxis date:
                    date.c = new TimeUnitElement { b = ToModelTimeUnit(this.BaseUnit) };
                    date.d = this.MajorUnitIsAuto ? null : new AxisUnitElement { b = this.majorUnit };
                    date.e = this.MajorUnitIsAuto ? null : new TimeUnitElement { b = ToModelTimeUnit(this.MajorUnitScale) };
                    date.f = this.MinorUnitIsAuto ? null : new AxisUnitElement { b = this.minorUnit };
                    date.g = this.MinorUnitIsAuto ? null : new TimeUnitElement { b = ToModelTimeUnit(this.MinorUnitScale) };
                    break;
                case OOModels.SeriesAxis series:
                    series.a = this.IsTickLabelSpacingAuto ? null : new SkipElement { b = this.TickLabelSpacing };
                    series.b = this.TickMarkSpacing == 1 ? null : new SkipElement { b = this.TickMarkSpacing };
                    break;
            }
            return model;
        }

        private OOModels.Axis2 CreateModel(bool reuse)
        {
            OOModels.Axis2 made;
            if (this.type == AxisType.SeriesAxis)
            {
                made = this.stored as OOModels.SeriesAxis ?? (OOModels.Axis2)new OOModels.SeriesAxis();
            }
            else if (this.type == AxisType.Value || this.effectiveCategoryType == CategoryType.ValueScale)
            {
                made = this.stored as OOModels.ValueAxis ?? (OOModels.Axis2)new OOModels.ValueAxis();
            }
            else if (this.effectiveCategoryType == CategoryType.TimeScale)
            {
                made = this.stored as OOModels.DateAxis ?? (OOModels.Axis2)new OOModels.DateAxis();
            }
            else
            {
                made = this.stored as OOModels.CategoryAxis ?? (OOModels.Axis2)new OOModels.CategoryAxis();
            }
            if (made == this.stored && !reuse)
            {
                made = (OOModels.Axis2)Activator.CreateInstance(made.GetType());
                made.al = this.stored.al;
            }
            return made;
        }

        private static TickMark ToTickMark(TickMark2 mark)
        {
            switch (mark)
            {
                case TickMark2.@in:
                    return TickMark.Inside;
                case TickMark2.@out:
                    return TickMark.Outside;
                case TickMark2.none:
                    return TickMark.None;
                default:
                    return TickMark.Cross;
            }
        }

        private static TickMark2 ToModelTickMark(TickMark mark)
        {
            switch (mark)
            {
                case TickMark.Inside:
                    return TickMark2.@in;
                case TickMark.Outside:
                    return TickMark2.@out;
                case TickMark.None:
                    return TickMark2.none;
                default:
                    return TickMark2.cross;
            }
        }

        private static TickLabelPosition ToTickLabelPosition(TickLabelPosition2 position)
        {
            switch (position)
            {
                case TickLabelPosition2.high:
                    return TickLabelPosition.High;
                case TickLabelPosition2.low:
                    return TickLabelPosition.Low;
                case TickLabelPosition2.none:
                    return TickLabelPosition.None;
                default:
                    return TickLabelPosition.NextToAxis;
            }
        }

        private static TickLabelPosition2 ToModelTickLabelPosition(TickLabelPosition position)
        {
            switch (position)
            {
                case TickLabelPosition.High:
                    return TickLabelPosition2.high;
                case TickLabelPosition.Low:
                    return TickLabelPosition2.low;
                case TickLabelPosition.None:
                    return TickLabelPosition2.none;
                default:
                    return TickLabelPosition2.nextTo;
            }
        }

        private static TimeUnit ToTimeUnit(TimeUnit2 unit)
        {
            switch (unit)
            {
                case TimeUnit2.months:
                    return TimeUnit.Months;
                case TimeUnit2.years:
                    return TimeUnit.Years;
                default:
                    return TimeUnit.Days;
            }
        }

        private static TimeUnit2 ToModelTimeUnit(TimeUnit unit)
        {
            switch (unit)
            {
                case TimeUnit.Months:
                    return TimeUnit2.months;
                case TimeUnit.Years:
                    return TimeUnit2.years;
                default:
                    return TimeUnit2.days;
            }
        }

        #endregion
    }
}
