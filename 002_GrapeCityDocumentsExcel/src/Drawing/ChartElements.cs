using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// What loads an element's format from the chart part's shape properties (a) and writes it
    /// back (b): the chart elements (ChartElement) name their format 'a' as well, so the two
    /// stand one level apart.
    /// </summary>
    internal abstract class ChartFormatOwner : ChartBase
    {
        /// <summary>The element's format.</summary>
        public abstract ChartFillFormat Format { get; }

        /// <summary>Takes the element's format from its shape properties (null: the defaults).</summary>
        public void LoadFormat(AxisStyle model, DrawingContext2 context)
        {
            this.Format.LoadFromModel(model, context);
        }

        /// <summary>The element's format as shape properties (with reuse, written over the loaded ones).</summary>
        public AxisStyle BuildFormat(DrawingContext2 context, bool reuse = true)
        {
            return this.Format.ToModel(context, reuse);
        }
    }

    /// <summary>
    /// A part of a chart with a format of its own (title, legend, plot area, walls, floor,
    /// gridlines, display unit label): the format is made on first use by CreateLayout, whose
    /// kinds give their own defaults.
    /// </summary>
    internal abstract class ChartElement : ChartFormatOwner
    {
        private ChartFillFormat format;

        /// <summary>The element's format (fill, line, 3-D).</summary>
        public override ChartFillFormat Format
        {
            get
            {
                if (this.format == null)
                {
                    this.format = this.CreateLayout();
                }
                return this.format;
            }
        }

        /// <summary>The element's format as IChartFormat.</summary>
        public IChartFormat a => this.Format;

        /// <summary>Whether the element's format was changed or loaded with settings of its own.</summary>
        public bool IsFormatSet => this.format != null && this.format.IsSet(false);

        /// <summary>Makes the element's format as a new element has it.</summary>
        protected abstract ChartFillFormat CreateLayout();

        /// <summary>Deletes the element: its own format goes, it is back at its defaults.</summary>
        public virtual void Delete()
        {
            this.format = null;
        }
    }

    /// <summary>
    /// A title of a chart (the chart's, an axis's): its text frame, the text's direction (h), whether
    /// it overlays the plot area, its format; read from and written to a title of the chart part
    /// (CT_Title: tx, layout, overlay, spPr, txPr).
    /// </summary>
    internal abstract class TitleBase : ChartElement
    {
        private readonly Chart2 chart;

        private readonly TextFrame textFrame;

        private ChartTitleModel stored;

        private bool isOverlay;

        /// <summary>The direction of the title's text.</summary>
        protected TextDirection Direction
        {
            get { return this.textFrame.Direction; }
            set { this.textFrame.Direction = value; }
        }

        protected TitleBase(Chart2 chart)
        {
            this.chart = chart;
            this.textFrame = new TextFrame(chart.Container, chart.PlotArea?.DefaultFont as FontImpl, null);
            this.textFrame.TextRange.Font.Size = this.FontSize;
        }

        /// <summary>The chart of the title.</summary>
        public Chart2 Chart => this.chart;

        /// <summary>The title's text frame.</summary>
        public TextFrame TextFrame => this.textFrame;

        private FormatBlock Block => this.textFrame.e;

        /// <summary>The font of the title's text.</summary>
        public IFontFormat Font => this.Block.a.Font;

        /// <summary>The title's fill and line.</summary>
        public IChartFormat ChartFormat => this.Format;

        /// <summary>The title's text (empty while no text was given).</summary>
        public virtual string Text => this.Block.Text;

        /// <summary>The size of the title's text when nothing sets it, in points.</summary>
        public virtual int FontSize => 14;

        /// <summary>The text the title shows while no text is given.</summary>
        public virtual string DefaultText => this.Text;

        /// <summary>Whether the title overlays the plot area (the plot area is not made smaller for it).</summary>
        public bool IsOverlay
        {
            get { return this.isOverlay; }
            set { this.isOverlay = value; }
        }

        protected override ChartFillFormat CreateLayout()
        {
            return new ChartFillFormat(this.chart, null, null, null, null);
        }

        /// <summary>
        /// Takes the title from the chart part: its format, overlay and text (the given text, or
        /// only the text properties when the title shows its default text).
        /// </summary>
        public void LoadFromModel(ChartTitleModel model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            this.LoadFormat(model.l, context);
            this.isOverlay = model.k != null && model.k.c;
            if (model.i != null)
            {
                this.Block.LoadFromModel(model.i, context);
            }
            else
            {
                this.Block.LoadFromModel(new SeriesText { e = model.m }, context);
            }
        }

        /// <summary>
        /// The title as the chart part has it: a given text is written as the title's rich text, a
        /// default text only with its text properties. An extended chart's title always carries its
        /// text, since its part has no default title text.
        /// </summary>
        public ChartTitleModel ToTitleModel(DrawingContext2 context, bool isChartEx, bool reuse = true)
        {
            ChartTitleModel model = (this.stored != null) ? (reuse ? this.stored : this.stored.a()) : new ChartTitleModel();
            model.l = this.BuildFormat(context, reuse);
            model.k = new BooleanValue { c = this.isOverlay };
            SeriesText text = this.Block.ToModel(context, reuse);
            if (string.IsNullOrEmpty(this.Block.Text) && !isChartEx)
            {
                model.m = text.e;
                model.i = null;
            }
            else
            {
                model.i = text;
                model.m = null;
            }
            return model;
        }
    }

    /// <summary>The title of a chart: "Chart Title" by default, 14 points.</summary>
    internal class ChartTitle2 : TitleBase
    {
        public ChartTitle2(Chart2 chart)
            : base(chart)
        {
        }

        /// <summary>The text shown while no text is given.</summary>
        public override string DefaultText => "Chart Title";

        /// <summary>The size of the title's text when nothing sets it.</summary>
        public int DefaultFontSize => this.FontSize;

        /// <summary>Deleting the chart's title hides it.</summary>
        public override void Delete()
        {
            this.Chart.HasTitle = false;
        }
    }

    /// <summary>What the chart area reads from and writes to the chart space of a chart part.</summary>
    internal class PlotAreaModelInfo
    {
        /// <summary>roundedCorners</summary>
        public bool RoundedCorners { get; set; }

        /// <summary>The chart space's shape properties.</summary>
        public AxisStyle ShapeProperties { get; set; }

        /// <summary>The chart space's text properties (the chart's default font).</summary>
        public TextPropertiesModel TextProperties { get; set; }

        /// <summary>Whether the part is an extended (chartex) part.</summary>
        public bool IsChartEx { get; set; }
    }

    /// <summary>
    /// The chart area: the chart's background and border (its format, whose 3-D view is the chart's),
    /// the chart's default font (b: the font every text of the chart falls back to) and its rounded
    /// corners; read from and written to the chart space of the chart part.
    /// </summary>
    internal class ChartPlotArea : ChartElement
    {
        private readonly Chart2 chart;

        private readonly TextFrame textFrame;

        private TextPropertiesModel storedText;

        private AxisStyle storedShape;

        public ChartPlotArea(Chart2 chart)
        {
            this.chart = chart;
            this.textFrame = new TextFrame(chart.Container, null, null);
            this.textFrame.TextRange.Font.Size = 10d;
        }

        /// <summary>The chart's default font.</summary>
        public FontImpl DefaultFont => (FontImpl)this.textFrame.e.a.Font;

        /// <summary>The chart's default font.</summary>
        public IFontFormat Font => this.textFrame.e.a.Font;

        /// <summary>The format the chart's 3-D view stands on (the chart area's own).</summary>
        public ChartFillFormat BaseFormat => this.Format;

        /// <summary>Whether the chart area has rounded corners (null: not said).</summary>
        public bool? RoundedCorners { get; set; }

        protected override ChartFillFormat CreateLayout()
        {
            return new ChartFillFormat(this.chart, null, null, null, null);
        }

        /// <summary>Takes the chart space's format, default font and rounded corners.</summary>
        public void LoadFromModel(PlotAreaModelInfo info, DrawingContext2 context)
        {
            if (info == null)
            {
                return;
            }
            this.RoundedCorners = info.RoundedCorners;
            this.storedShape = info.ShapeProperties;
            this.storedText = info.TextProperties;
            this.LoadFormat(info.ShapeProperties, context);
            if (info.TextProperties != null)
            {
                this.textFrame.e.LoadFromModel(new SeriesText { e = info.TextProperties }, context);
            }
        }

        /// <summary>The chart space's format and default font.</summary>
        public PlotAreaModelInfo ToModel(DrawingContext2 context, bool reuse = true)
        {
            return new PlotAreaModelInfo
            {
                RoundedCorners = this.RoundedCorners ?? false,
                ShapeProperties = (this.storedShape != null || this.IsFormatSet) ? this.BuildFormat(context, reuse) : null,
                TextProperties = this.textFrame.e.ToModel(context, reuse).e ?? this.storedText,
                IsChartEx = ChartConverter.IsChartEx(this.chart.ChartType)
            };
        }
    }

    /// <summary>
    /// The plot area of a chart (c:plotArea): the area inside the axes (its format), and everything
    /// it holds in the part: the chart groups with their series, and the axes. Loading it makes the
    /// chart's series from the series of the part's groups and loads the axes; writing it writes the
    /// series back into their groups (the loaded groups, or new ones for a new chart) with the axes.
    /// </summary>
    internal class ChartDataLabels : ChartElement
    {
        private readonly Chart2 chart;

        private PlotArea stored;

        /// <summary>The plot area's layout as the part gave it (null: none), which the chart view lays the plots out by.</summary>
        internal ChartLayout Layout => this.stored?.h;

        public ChartDataLabels(Chart2 chart)
        {
            this.chart = chart;
        }

        protected override ChartFillFormat CreateLayout()
        {
            return new ChartFillFormat(this.chart, null, null, null, null);
        }

        /// <summary>
        /// Takes the plot area: its format; for each chart group its series (a group on the axes of
        /// the first group is on the primary axes, another one on the secondary), made in the
        /// chart's series collection and loaded; then the axes.
        /// </summary>
        public void LoadFromModel(PlotArea model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            this.LoadFormat(model.ag, context);
            SeriesCollection2 seriesCollection = this.chart.SeriesCollection;
            seriesCollection.Items.Clear();
            List<IndexedItem> primaryAxes = null;
            if (model.i != null)
            {
                foreach (ChartGroup group in model.i)
                {
                    if (primaryAxes == null)
                    {
                        primaryAxes = group.a;
                    }
                    AxisGroup axisGroup = SameAxes(group.a, primaryAxes) ? AxisGroup.Primary : AxisGroup.Secondary;
                    ChartType chartType = ChartConverter.GetGroupChartType(group);
                    foreach (SeriesBase seriesModel in GetSeries(group))
                    {
                        ChartSeries series = new ChartSeries(seriesCollection, chartType, axisGroup);
                        seriesCollection.Items.Add(series);
                        series.baf(seriesModel, context);
                    }
                }
            }
            this.chart.Axes.LoadAxes(model, context);
        }

        /// <summary>
        /// The plot area as the chart part has it: its format, the series written into the groups
        /// they stand in (a series loaded from a group goes back to it, or to a copy of it without
        /// reuse; a new one goes to the first group of its kind, or a new group made for it),
        /// groups left without series dropped, and the axes.
        /// </summary>
        public PlotArea ToModel(DrawingContext2 context, bool reuse = true)
        {
            PlotArea model = this.stored ?? new PlotArea();
            if (!reuse && this.stored != null)
            {
                model = new PlotArea { h = this.stored.h, aa = new List<OOModels.Axis2>(this.stored.aa), af = this.stored.af, ah = this.stored.ah, ai = this.stored.ai };
            }
            model.ag = this.BuildFormat(context, reuse);
            List<ChartGroup> groups = new List<ChartGroup>();
            Dictionary<ChartGroup, List<SeriesBase>> seriesOfGroup = new Dictionary<ChartGroup, List<SeriesBase>>();
            List<ChartGroup> storedGroups = this.stored?.i ?? new List<ChartGroup>();
            Dictionary<ChartGroup, ChartGroup> copies = new Dictionary<ChartGroup, ChartGroup>();
            foreach (ChartSeries series in this.chart.SeriesCollection.Items)
            {
                SeriesBase loaded = series.LoadedModel;
                SeriesBase seriesModel = series.BuildModel(context, reuse);
                ChartGroup group = loaded != null ? FindGroupOf(storedGroups, loaded) : null;
                if (group != null && !reuse)
                {
                    if (!copies.TryGetValue(group, out ChartGroup copy))
                    {
                        copy = group.CloneGroup();
                        copies.Add(group, copy);
                    }
                    group = copy;
                }
                if (group == null)
                {
                    group = FindGroupFor(groups, series.ChartType);
                }
                if (group == null)
                {
                    group = CreateGroup(series.ChartType);
                    if (group == null)
                    {
                        continue;
                    }
                }
                if (!seriesOfGroup.TryGetValue(group, out List<SeriesBase> list))
                {
                    list = new List<SeriesBase>();
                    seriesOfGroup.Add(group, list);
                    groups.Add(group);
                }
                list.Add(seriesModel);
            }
            foreach (ChartGroup group in groups)
            {
                SetSeries(group, seriesOfGroup[group]);
            }
            model.i = groups;
            if (!ChartConverter.IsChartEx(this.chart.ChartType))
            {
                this.WriteAxes(model, groups, context, reuse);
            }
            return model;
        }

        /// <summary>
        /// Writes the chart's axes into the plot area (each category axis crossing the value axis of
        /// its group and the other way round; the series axis crossing the primary value axis) and
        /// gives a group that has no axis ids yet those of the axis group of its first series.
        /// </summary>
        private void WriteAxes(PlotArea model, List<ChartGroup> groups, DrawingContext2 context, bool reuse)
        {
            AxisCollection axes = this.chart.Axes;
            List<OOModels.Axis2> axisModels = new List<OOModels.Axis2>();
            foreach (AxisGroup axisGroup in new[] { AxisGroup.Primary, AxisGroup.Secondary })
            {
                Axis2 category = axes.GetAxis(AxisType.Category, axisGroup);
                Axis2 value = axes.GetAxis(AxisType.Value, axisGroup);
                if (category != null)
                {
                    axisModels.Add(category.ToModel(value != null ? value.ModelId : 0, context, reuse));
                }
                if (value != null)
                {
                    axisModels.Add(value.ToModel(category != null ? category.ModelId : 0, context, reuse));
                }
            }
            Axis2 primaryValue = axes.GetAxis(AxisType.Value, AxisGroup.Primary);
            Axis2 seriesAxis = axes.GetAxis(AxisType.SeriesAxis, AxisGroup.Primary);
            if (seriesAxis != null)
            {
                axisModels.Add(seriesAxis.ToModel(primaryValue != null ? primaryValue.ModelId : 0, context, reuse));
            }
            model.aa = axisModels;
            foreach (ChartGroup group in groups)
            {
                if (group.a.Count > 0 || ChartConverter.HasNoAxes(ChartConverter.GetGroupChartType(group)))
                {
                    continue;
                }
                AxisGroup axisGroup = AxisGroup.Primary;
                foreach (ChartSeries series in this.chart.SeriesCollection.Items)
                {
                    if (ChartConverter.GetGroupType(series.ChartType) == ChartConverter.GetGroupType(ChartConverter.GetGroupChartType(group)))
                    {
                        axisGroup = series.AxisGroup;
                        break;
                    }
                }
                foreach (AxisType axisType in new[] { AxisType.Category, AxisType.Value })
                {
                    Axis2 axis = axes.GetAxis(axisType, axisGroup);
                    if (axis != null)
                    {
                        group.a.Add(new IndexedItem { b = axis.ModelId });
                    }
                }
                if (seriesAxis != null && axisGroup == AxisGroup.Primary)
                {
                    group.a.Add(new IndexedItem { b = seriesAxis.ModelId });
                }
            }
        }

        private static bool SameAxes(List<IndexedItem> first, List<IndexedItem> second)
        {
            if (first == null || second == null || first.Count != second.Count)
            {
                return first == second || (first?.Count ?? 0) == 0 && (second?.Count ?? 0) == 0;
            }
            for (int i = 0; i < first.Count; i++)
            {
                if (first[i].b != second[i].b)
                {
                    return false;
                }
            }
            return true;
        }

        private static ChartGroup FindGroupOf(List<ChartGroup> groups, SeriesBase seriesModel)
        {
            foreach (ChartGroup group in groups)
            {
                foreach (SeriesBase item in GetSeries(group))
                {
                    if (item == seriesModel)
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        private static ChartGroup FindGroupFor(List<ChartGroup> groups, ChartType chartType)
        {
            foreach (ChartGroup group in groups)
            {
                if (ChartConverter.GetGroupType(ChartConverter.GetGroupChartType(group)) == ChartConverter.GetGroupType(chartType))
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>The series models of a chart group, whatever its kind.</summary>
        internal static IEnumerable<SeriesBase> GetSeries(ChartGroup group)
        {
            switch (group)
            {
                case fkd area:
                    return area.h;
                case fke area3D:
                    return area3D.h;
                case fka bar:
                    return bar.h;
                case fkb bar3D:
                    return bar3D.h;
                case fjk line:
                    return line.h;
                case fjl line3D:
                    return line3D.h;
                case fjm stock:
                    return stock.a;
                case fjs radar:
                    return radar.f;
                case fjp scatter:
                    return scatter.f;
                case fkf pie:
                    return pie.e;
                case fkq surface:
                    return surface.b;
                case fkr surface3D:
                    return surface3D.b;
                case fkm bubble:
                    return bubble.e;
                default:
                    return new SeriesBase[0];
            }
        }

        private static void SetSeries(ChartGroup group, List<SeriesBase> series)
        {
            switch (group)
            {
                case fkd area:
                    area.h = series.ConvertAll(s => (PictureSeriesElement)s);
                    break;
                case fke area3D:
                    area3D.h = series.ConvertAll(s => (PictureSeriesElement)s);
                    break;
                case fka bar:
                    bar.h = series.ConvertAll(s => (BarSeriesElement)s);
                    break;
                case fkb bar3D:
                    bar3D.h = series.ConvertAll(s => (BarSeriesElement)s);
                    break;
                case fjk line:
                    line.h = series.ConvertAll(s => (LineSeriesElement)s);
                    break;
                case fjl line3D:
                    line3D.h = series.ConvertAll(s => (LineSeriesElement)s);
                    break;
                case fjm stock:
                    stock.a = series.ConvertAll(s => (LineSeriesElement)s);
                    break;
                case fjs radar:
                    radar.f = series.ConvertAll(s => (CategorySeriesElement)s);
                    break;
                case fjp scatter:
                    scatter.f = series.ConvertAll(s => (ScatterSeriesElement)s);
                    break;
                case fkf pie:
                    pie.e = series.ConvertAll(s => (PieSeriesElement)s);
                    break;
                case fkq surface:
                    surface.b = series.ConvertAll(s => (RadarSeriesElement)s);
                    break;
                case fkr surface3D:
                    surface3D.b = series.ConvertAll(s => (RadarSeriesElement)s);
                    break;
                case fkm bubble:
                    bubble.e = series.ConvertAll(s => (BubbleSeriesElement)s);
                    break;
            }
        }

        /// <summary>A new chart group of the kind a series' chart type is plotted in.</summary>
        private static ChartGroup CreateGroup(ChartType chartType)
        {
            switch (ChartConverter.GetGroupType(chartType))
            {
                case ChartGroupType.AreaGroup:
                    return new fkd();
                case ChartGroupType.Area3DGroup:
                    return new fke();
                case ChartGroupType.BarGroup:
                case ChartGroupType.ColumnGroup:
                    return new fka();
                case ChartGroupType.Bar3DGroup:
                case ChartGroupType.Column3DGroup:
                    return new fkb();
                case ChartGroupType.LineGroup:
                    return ChartConverter.IsStock(chartType) ? (ChartGroup)new fjm() : new fjk();
                case ChartGroupType.Line3DGroup:
                    return new fjl();
                case ChartGroupType.PieGroup:
                    return new fkg();
                case ChartGroupType.Pie3DGroup:
                    return new fkh();
                case ChartGroupType.DoughnutGroup:
                    return new fki();
                case ChartGroupType.RadarGroup:
                    return new fjs();
                case ChartGroupType.SurfaceGroup:
                    return ChartConverter.Is3D(chartType) ? (ChartGroup)new fkr() : new fkq();
                case ChartGroupType.XYGroup:
                    return ChartConverter.IsBubble(chartType) ? (ChartGroup)new fkm() : new fjp();
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A wall or the floor of a 3-D chart (CT_Surface): its format and thickness, read from and
    /// written to the chart part's floor, side wall or back wall.
    /// </summary>
    internal abstract class WallBase : ChartElement
    {
        private readonly Chart2 chart;

        private WallModel stored;

        private int thickness;

        protected WallBase(Chart2 chart)
        {
            this.chart = chart;
        }

        /// <summary>The chart of the wall.</summary>
        public Chart2 Chart => this.chart;

        /// <summary>The wall's thickness (in percent of the chart's depth).</summary>
        public int Thickness
        {
            get { return this.thickness; }
            set { this.thickness = value; }
        }

        protected override ChartFillFormat CreateLayout()
        {
            return new ChartFillFormat(this.chart, null, null, null, null);
        }

        /// <summary>Takes the wall's thickness and format.</summary>
        public void LoadFromModel(WallModel model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            if (model.e != null)
            {
                this.thickness = (int)model.e.b;
            }
            this.LoadFormat(model.f, context);
        }

        /// <summary>The wall as the chart part has it.</summary>
        public WallModel ToModel(DrawingContext2 context, bool reuse = true)
        {
            WallModel model = (this.stored != null && reuse) ? this.stored : new WallModel { h = this.stored?.h };
            model.e = (UnsignedIntValue)this.thickness;
            model.f = this.BuildFormat(context, reuse);
            return model;
        }
    }

    /// <summary>The side wall or the back wall of a 3-D chart.</summary>
    internal class ChartWall : WallBase
    {
        public ChartWall(Chart2 chart)
            : base(chart)
        {
        }
    }

    /// <summary>The walls of a 3-D chart together: their format fills in a side or back wall of its own.</summary>
    internal class ChartWalls : WallBase
    {
        public ChartWalls(Chart2 chart)
            : base(chart)
        {
        }
    }

    /// <summary>The floor of a 3-D chart.</summary>
    internal class ChartFloor : WallBase
    {
        public ChartFloor(Chart2 chart)
            : base(chart)
        {
        }
    }

    /// <summary>How an extended chart's legend lines up along its side (cx:legend align).</summary>
    public enum LegendAlignment
    {
        Min,
        Center,
        Max,
    }

    /// <summary>
    /// The legend of a chart (CT_Legend): its position, alignment, overlay, font, format and
    /// entries; read from and written to the legend of the chart part.
    /// </summary>
    internal class ChartLegend : ChartElement
    {
        private readonly Chart2 chart;

        private readonly TextFrame textFrame;

        private readonly LegendEntryCollection entries;

        private Legend stored;

        /// <summary>The legend's layout as the part gave it (null: none), which the chart view places the legend by.</summary>
        internal ChartLayout Layout => this.stored?.l;

        public ChartLegend(Chart2 chart)
        {
            this.chart = chart;
            this.textFrame = new TextFrame(chart.Container, chart.PlotArea?.DefaultFont as FontImpl, null);
            this.entries = new LegendEntryCollection(this);
        }

        /// <summary>The chart of the legend.</summary>
        public Chart2 Chart => this.chart;

        /// <summary>The legend's entries.</summary>
        public LegendEntryCollection Entries => this.entries;

        /// <summary>The legend's entries under the letter the view model reads.</summary>
        public LegendEntryCollection c => this.entries;

        /// <summary>Where the legend stands.</summary>
        public LegendPosition Position { get; set; } = LegendPosition.Right;

        /// <summary>How the legend lines up along its side.</summary>
        public LegendAlignment Alignment { get; set; } = LegendAlignment.Center;

        /// <summary>Whether the legend overlays the plot area.</summary>
        public bool IsOverlay { get; set; }

        /// <summary>The font of the legend's text.</summary>
        public IFontFormat Font => this.textFrame.e.a.Font;

        /// <summary>The legend's fill and line.</summary>
        public IChartFormat FillFormat => this.Format;

        protected override ChartFillFormat CreateLayout()
        {
            return new ChartFillFormat(this.chart, null, null, null, null);
        }

        /// <summary>Deleting the legend hides it.</summary>
        public override void Delete()
        {
            this.chart.HasLegend = false;
        }

        /// <summary>Takes the legend of a chart part: position, overlay, format, font, entries.</summary>
        public void LoadFromModel(Legend model, DrawingContext2 context)
        {
            this.stored = model;
            if (model == null)
            {
                return;
            }
            this.Position = ToPosition(model.j);
            this.IsOverlay = model.m != null && model.m.c;
            this.LoadFormat(model.n, context);
            if (model.o != null)
            {
                this.textFrame.e.LoadFromModel(new SeriesText { e = model.o }, context);
            }
            this.entries.Refresh(true);
            this.entries.LoadEntries(model.k, context);
        }

        /// <summary>
        /// Takes the legend of an extended chart part: its position, overlay, format, font and
        /// entries as a chart part's legend has them, and how it lines up along its side
        /// (cx:legend align; centred where the part gives none).
        /// </summary>
        public void LoadFromChartExModel(Legend model, DrawingContext2 context)
        {
            AlignValue? align = model?.Align;
            this.Alignment = align == AlignValue.min ? LegendAlignment.Min : (align == AlignValue.max ? LegendAlignment.Max : LegendAlignment.Center);
            this.LoadFromModel(model, context);
        }

        /// <summary>The legend as the chart part has it.</summary>
        public Legend ToModel(DrawingContext2 context, bool reuse = true)
        {
            Legend model = (this.stored != null && reuse) ? this.stored : new Legend { l = this.stored?.l, p = this.stored?.p };
            model.j = new LegendPosition2 { b = ToModelPosition(this.Position) };
            if (model.Align.HasValue || this.Alignment != LegendAlignment.Center)
            {
                // An extended chart's legend keeps its alignment along its side (cx:legend align).
                model.Align = this.Alignment == LegendAlignment.Min ? AlignValue.min : (this.Alignment == LegendAlignment.Max ? AlignValue.max : AlignValue.ctr);
            }
            model.m = new BooleanValue { c = this.IsOverlay };
            model.n = this.BuildFormat(context, reuse);
            model.o = this.textFrame.e.ToModel(context, reuse).e;
            model.k = this.entries.ToModel(context, reuse);
            return model;
        }

        private static LegendPosition ToPosition(LegendPosition2 position)
        {
            if (position == null)
            {
                return LegendPosition.Right;
            }
            switch (position.b)
            {
                case AxisPosition2.b:
                    return LegendPosition.Bottom;
                case AxisPosition2.tr:
                    return LegendPosition.Corner;
                case AxisPosition2.l:
                    return LegendPosition.Left;
                case AxisPosition2.t:
                    return LegendPosition.Top;
                default:
                    return LegendPosition.Right;
            }
        }

        private static AxisPosition2 ToModelPosition(LegendPosition position)
        {
            switch (position)
            {
                case LegendPosition.Bottom:
                    return AxisPosition2.b;
                case LegendPosition.Corner:
                    return AxisPosition2.tr;
                case LegendPosition.Left:
                    return AxisPosition2.l;
                case LegendPosition.Top:
                    return AxisPosition2.t;
                default:
                    return AxisPosition2.r;
            }
        }
    }

    /// <summary>
    /// One entry of a chart's legend (a series, or a point of a chart whose points vary their
    /// colours): whether it is deleted, its font's text properties, and the format an extended
    /// chart gives it (a format override of the part).
    /// </summary>
    internal class LegendEntry
    {
        private readonly ChartLegend legend;

        private ChartFillFormat format;

        private OOModels.LegendEntry stored;

        public LegendEntry(ChartLegend legend, int index)
        {
            this.legend = legend;
            this.Index = index;
        }

        /// <summary>The entry's index (the series' or point's).</summary>
        public int Index { get; }

        /// <summary>Whether the entry is deleted (not shown).</summary>
        public bool IsDeleted { get; set; }

        /// <summary>The entry's own text properties, or null.</summary>
        public TextPropertiesModel TextProperties { get; set; }

        /// <summary>The entry's format.</summary>
        public ChartFillFormat Format
        {
            get
            {
                if (this.format == null)
                {
                    this.format = new ChartFillFormat(this.legend.Chart, null, null, null, null);
                }
                return this.format;
            }
        }

        /// <summary>Takes the entry's settings from the legend entry of the part.</summary>
        public void LoadModel(OOModels.LegendEntry model)
        {
            this.stored = model;
            this.IsDeleted = model.f != null && model.f.c;
            this.TextProperties = model.g;
        }

        /// <summary>The entry as the part has it, or null for an entry with nothing of its own.</summary>
        public OOModels.LegendEntry ToModel()
        {
            if (!this.IsDeleted && this.TextProperties == null && this.stored == null)
            {
                return null;
            }
            OOModels.LegendEntry model = this.stored ?? new OOModels.LegendEntry();
            model.e = (UnsignedIntValue)this.Index;
            model.f = new BooleanValue { c = this.IsDeleted };
            model.g = this.TextProperties;
            return model;
        }

        /// <summary>Takes the format an extended chart part gives the entry.</summary>
        public void LoadFormatModel(AxisStyle model, DrawingContext2 context)
        {
            this.Format.LoadFromModel(model, context);
        }

        /// <summary>The entry's format as shape properties, or null when it has none of its own.</summary>
        public AxisStyle ToFormatModel(DrawingContext2 context, bool reuse = true)
        {
            if (this.format == null || !this.format.IsSet(false))
            {
                return null;
            }
            return this.format.ToModel(context, reuse);
        }
    }

    /// <summary>
    /// The entries of a chart's legend: one per series shown, or, when the chart has one series
    /// whose points vary their colours (a pie), one per point. Refresh makes them match the
    /// chart's series again, keeping the settings of the entries that stay.
    /// </summary>
    internal class LegendEntryCollection
    {
        private readonly ChartLegend legend;

        private readonly List<LegendEntry> entries = new List<LegendEntry>();

        public LegendEntryCollection(ChartLegend legend)
        {
            this.legend = legend;
        }

        /// <summary>The number of entries.</summary>
        public int Count => this.entries.Count;

        /// <summary>The entry at an index.</summary>
        public LegendEntry this[int index] => this.entries[index];

        /// <summary>The entries (the view model reads them under this letter).</summary>
        public List<LegendEntry> Items => this.entries;

        /// <summary>The entries in their order.</summary>
        public IEnumerable<LegendEntry> GetEntries()
        {
            return this.entries;
        }

        /// <summary>
        /// Makes the entries match the chart: one per series, or per point of a single series of a
        /// pie or doughnut chart. With reset every entry is made new.
        /// </summary>
        public void Refresh(bool reset)
        {
            Chart2 chart = this.legend.Chart;
            int count = chart.SeriesCollection.Count;
            if (count == 1 && (ChartConverter.IsPie(chart.ChartType) || ChartConverter.IsDoughnut(chart.ChartType)))
            {
                count = chart.SeriesCollection[0].PointCount;
            }
            if (reset)
            {
                this.entries.Clear();
            }
            while (this.entries.Count > count)
            {
                this.entries.RemoveAt(this.entries.Count - 1);
            }
            while (this.entries.Count < count)
            {
                this.entries.Add(new LegendEntry(this.legend, this.entries.Count));
            }
        }

        /// <summary>Takes the legend entries of the part (by their index).</summary>
        public void LoadEntries(List<OOModels.LegendEntry> models, DrawingContext2 context)
        {
            if (models == null)
            {
                return;
            }
            foreach (OOModels.LegendEntry model in models)
            {
                if (model?.e != null && model.e.b < this.entries.Count)
                {
                    this.entries[(int)model.e.b].LoadModel(model);
                }
            }
        }

        /// <summary>Takes the format overrides of an extended chart part (by the entries' index).</summary>
        public void LoadFormats(AnchorPointList formats, DrawingContext2 context)
        {
            foreach (AnchorPoint point in formats.Points)
            {
                object location = point.Location;
                if (point.Index < this.entries.Count && location is AxisStyle shape)
                {
                    this.entries[(int)point.Index].LoadFormatModel(shape, context);
                }
            }
        }

        /// <summary>The legend entries with settings of their own, as the part has them.</summary>
        public List<OOModels.LegendEntry> ToModel(DrawingContext2 context, bool reuse = true)
        {
            List<OOModels.LegendEntry> models = new List<OOModels.LegendEntry>();
            foreach (LegendEntry entry in this.entries)
            {
                OOModels.LegendEntry model = entry.ToModel();
                if (model != null)
                {
                    models.Add(model);
                }
            }
            return models;
        }
    }
}
