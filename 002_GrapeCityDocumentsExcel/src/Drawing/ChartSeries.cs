/*
 * Represents one chart series: its name, category (X) values, values and bubble sizes. Each of the
 * four can hold literal data or a formula bound through SheetData, and each formula has its own
 * cell ranges and dirty flag. A link's changed handler re-applies the parsed node at once, while
 * its dirty handler only sets a flag; EnsureName, EnsureXValues, LoadValues and EnsureBubbleSizes
 * then re-apply on the next read, so getters call them before touching the backing arrays. Cell
 * contents are read into object arrays, turned into numbers and summarised into ValueRange and
 * XValueRange. The same state is read from and written to several OOModels series element kinds
 * (baf, BuildModel) and to a SERIES(...) text formula (FormulaA1, FormulaR1C1). When the chart has
 * a LinkedTable, categories and values come from the pivot's row labels, and the Values, XValues
 * and formula setters and Delete return early.
 */
namespace GrapeCity.Documents.Excel.Drawing
{
    using Microsoft.Extensions.Logging;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using GrapeCity.Documents.Excel.Resources;

    internal partial class ChartSeries : FormatContainer<FormatState>, IModelHolder<GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase>
    {
        /// <summary>
        /// Shared logger; BindFormula writes a warning here when it swallows an
        /// InvalidFormulaException instead of rethrowing it.
        /// </summary>
        private static readonly ILogger logger = GrapeCity.Documents.Excel.LoggerFactory.a<ChartSeries>();

        /// <summary>
        /// FormatFormula puts this in front of a formatted cell reference whose reference.c is
        /// empty, whose reference.d does not start with '_' and whose text has no '['. For example,
        /// Sheet1!$A$1 is returned as [0]!Sheet1!$A$1.
        /// </summary>
        private const string ExternalWorkbookPrefix = "[0]!";

        /// <summary>
        /// Owning series collection. Delete sets it to null after removing this series, and members
        /// that go through chart or Chart (SheetData, DefaultIndex, SplitSettings and others) need
        /// it to be non-null.
        /// </summary>
        private SeriesCollection2 chart;
        /// <summary>
        /// Name source. nameCell is the cell the name text is read from, nameFormula is the bound
        /// link, and nameDirty is set by OnNameFormulaDirty and cleared by ApplyNameNode and
        /// ClearNameFormula.
        /// </summary>
        private CellReference? nameCell;
        private FormulaLink nameFormula;
        private bool nameDirty;
        /// <summary>
        /// Category ranges. They start as an empty list, but StoreXValueRanges replaces a null or
        /// empty list with null, so readers must check for null and not only for Count.
        /// </summary>
        private List<CellReference> xValueRanges = new List<CellReference>();
        private FormulaLink xValuesFormula;
        private bool xValuesDirty;
        /// <summary>
        /// Value ranges. As with xValueRanges, StoreValueRanges turns an empty list into null.
        /// valuesDirty is set by the link's dirty event and cleared when LoadValues re-applies the
        /// formula.
        /// </summary>
        private List<CellReference> valueRanges = new List<CellReference>();
        private FormulaLink valuesFormula;
        private bool valuesDirty;
        /// <summary>
        /// Bubble-size ranges, link and dirty flag. Unlike the other three kinds, the flag is a
        /// plain field with no chart notification.
        /// </summary>
        private List<CellReference> bubbleSizeRanges = new List<CellReference>();
        private FormulaLink bubbleSizesFormula;
        private bool bubbleSizesDirty;
        /// <summary>
        /// Formatter source for every category and value formatting path in this class, used as
        /// aky(format, culture).akr(value).
        /// </summary>
        private readonly NumberFormatCache formatCache = new NumberFormatCache();

        private string name;
        /// <summary>
        /// Resolved data. xValues may hold strings, numbers, dates or, for multi-level categories,
        /// one object[] per category. values and bubbleSizes are nullable, so a null element marks
        /// a gap, which FormatArray and BuildNumRef write as #N/A.
        /// </summary>
        private object[] xValues;
        private double?[] values;
        private double?[] bubbleSizes;
        private bool xValuesAreDates;
        private AxisGroup axisGroup;
        private ChartType chartType;
        /// <summary>
        /// The enum default means unset: the ChartTypeOverride getter then falls back to chartType.
        /// </summary>
        private ChartType chartTypeOverride;
        private int markerSize;
        private MarkerStyle markerStyle;
        private ChartFillFormat markerFormat;
        private PointMetaCollection dataPoints;
        private bool isSmooth;
        /// <summary>
        /// A null value means the chart's ColumnShape is inherited; ResetBarShape restores that
        /// state.
        /// </summary>
        private BarShape? barShape;

        /// <summary>
        /// Extra colour that BuildExtensionList saves as an extension entry only when it IsSet.
        /// Initialize gives it CreateWhiteFill as its default colour source.
        /// </summary>
        private ColorFill foreColor;
        /// <summary>
        /// Kept within 0..400 by the Explosion setter; ApplyChartTypeDefaults sets it for pie and
        /// doughnut types.
        /// </summary>
        private int explosion;
        private bool has3DEffect;
        private bool invertIfNegative;
        private double pictureUnit;
        private bool hasDataLabels;

        private DrawingPictureType pictureType;
        private SeriesDataLabels dataLabels;
        private TrendlineCollection trendlines;

        /// <summary>
        /// Error bar models are created on first access by EnsureXErrorBars and EnsureYErrorBars.
        /// hasXErrorBars and hasYErrorBars record that a model exists, and hasErrorBars is the
        /// switch that BuildErrorBars and RefreshRanges check before touching either.
        /// </summary>
        private ErrorBarModel xErrorBars;
        private ErrorBarModel yErrorBars;
        private bool hasErrorBars;
        private bool hasXErrorBars;
        private bool hasYErrorBars;
        /// <summary>
        /// Starts as true, but the constructor replaces it with the chart's y setting.
        /// </summary>
        private bool skipBlanks = true;
        private bool isMultiLevel;
        /// <summary>
        /// For indexOverride and plotOrder, -1 means not set. indexOverride then falls back to
        /// DefaultIndex and plotOrder to SeriesIndex + 1. initialIndex keeps the index passed to
        /// the constructor.
        /// </summary>
        private int indexOverride = -1;
        private readonly int initialIndex = -1;
        private int plotOrder = -1;

        /// <summary>
        /// Fields of the extended series element, copied in LoadExtendedModel and written back
        /// unchanged by BuildExtendedModel.
        /// </summary>
        private string extendedLayoutId;
        private uint? extendedFormatIndex;
        private uint? seriesId;
        private bool isHidden;
        /// <summary>
        /// Extended series title state. hasTextTitle makes BuildSeriesText write a text and formula
        /// title; hasRichTitle makes it write titleModel. The text form is checked first.
        /// </summary>
        private bool hasTextTitle;
        private bool hasRichTitle;
        private FormatBlock titleModel;

        /// <summary>
        /// Layout kind last read by LoadExtendedModel.
        /// </summary>
        private GrapeCity.Documents.Excel.Drawing.OOModels.ChartExType seriesLayout;

        /// <summary>
        /// Extension items kept from a loaded extended element; BuildExtendedModel writes them back
        /// when the list is non-empty.
        /// </summary>
        private List<GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem> extensions = new List<GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem>();
        /// <summary>
        /// Axis ids collected by LoadAxisIds, which appends to this list without clearing it.
        /// </summary>
        private readonly List<uint> axisIds = new List<uint>();

        /// <summary>
        /// Palette used by BuildPointColors for per-point colours. It starts from
        /// CreateDefaultColorPalette and is replaced by the loaded palette (model.u) when one is
        /// present.
        /// </summary>
        private GrapeCity.Documents.Excel.Drawing.OOModels.ColorPalette colorPalette;

        /// <summary>
        /// These five flags go to and from the StatisticsVisibility element, which is written for
        /// Waterfall and BoxWhisker series only. The AutoPlotOrder setter also calls
        /// RemoveDeletedSeries when its value changes.
        /// </summary>
        private bool isNameLoaded;
        private bool autoPlotOrder = true;
        private bool bubbleSizesReady = true;
        private bool showMeanLine;
        private bool showFirstTotalValue = true;
        private bool binsAreInclusive;
        private bool hasCategoricalBins = true;

        /// <summary>
        /// Histogram binning state. binCount and binWidth are stored for BinCount and BinSize bins
        /// and derived for the other types. hasBinStart and hasBinEnd decide whether BinStart and
        /// BinEnd return the stored value or one computed from the mean and three standard
        /// deviations.
        /// </summary>
        private BinsType binsType;
        private ParentDataLabelOptions parentLabelOptions = ParentDataLabelOptions.Overlapping;
        private long binCount;
        private bool hasBinStart;
        private double binStart;
        private bool hasBinEnd;
        private double binEnd;
        private double binWidth;
        private readonly double? autoBinEnd;
        private readonly double? autoBinStart;

        /// <summary>
        /// Pivot-linked state filled by ReadPivotCategories. pivotLastIndex is the last category
        /// index, pivotCategoryLevels maps category index to label for each row level, and
        /// pivotValues maps category index to the value cell's content. ReadPivotValues and
        /// ReloadValuesFromCells use 0 for missing indexes.
        /// </summary>
        private SeriesCategoryLabels multiLevelData;
        private int pivotLastIndex;
        private List<Dictionary<int, string>> pivotCategoryLevels;
        private Dictionary<int, object> pivotValues;
        /// <summary>
        /// Nine styles that EffectiveMarkerStyle cycles through for Automatic markers. Series index
        /// 10 gets entry 10 % 9 = 1, which is Square.
        /// </summary>
        private readonly MarkerStyle[] automaticMarkers = new MarkerStyle[] { MarkerStyle.Diamond, MarkerStyle.Square, MarkerStyle.Triangle, MarkerStyle.X,
            MarkerStyle.Star, MarkerStyle.Circle, MarkerStyle.Plus, MarkerStyle.Dot, MarkerStyle.Dash};

        /// <summary>
        /// Min/max summaries of values and numeric categories. UpdateValueNumbers and
        /// SetXValueObjects assign new instances; the setters compare by reference and notify the
        /// chart when the instance changes.
        /// </summary>
        private ScaleRange valueRange = new ScaleRange();
        private ScaleRange xValueRange = new ScaleRange();

        /// <summary>
        /// Element last loaded by baf. The Build*Model methods fill it, or its a() result, when it
        /// is of the matching element kind. The ChartType setter and ApplyChartType set it to null,
        /// so a type change builds a fresh element.
        /// </summary>
        private GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase cachedModel;
        /// <summary>
        /// Sub-elements kept from a loaded extended series. The matching Build* methods return the
        /// stored object when reuse is true, or its a() result otherwise, and a new empty element
        /// when nothing was loaded.
        /// </summary>
        private GrapeCity.Documents.Excel.Drawing.OOModels.ftf extendedModel;
        private List<GrapeCity.Documents.Excel.Drawing.OOModels.ChartExAxisId> axisIdModels;
        private GrapeCity.Documents.Excel.Drawing.OOModels.ChartExSeriesData dataRefsModel;
        private GrapeCity.Documents.Excel.Drawing.OOModels.ValueColors layoutPropertiesModel;
        private GrapeCity.Documents.Excel.Drawing.OOModels.ValueColorPositions formatOverridesModel;
        private GrapeCity.Documents.Excel.Drawing.OOModels.ChartExLayoutProperties layoutSettingsModel;
        private GrapeCity.Documents.Excel.Drawing.OOModels.Geography extraOptionsModel;
        private GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText seriesTextModel;

        /// <summary>
        /// Initializes a new instance of the ChartSeries class.
        /// </summary>
        public ChartSeries(SeriesCollection2 chart, ChartType? chartType = default(ChartType?), AxisGroup? axisGroup = default(AxisGroup?), int seriesIndex = -1) : base(null)
        {
            // Store the owner first: the fallbacks below and Initialize all read the chart through
            // it.
            this.chart = chart;
            // A null chartType means the chart's own type. A result equal to the enum default is
            // treated as unset and becomes ColumnClustered.
            this.chartType = (chartType == null) ? this.chart.Chart.ChartType : chartType.Value;
            if (this.chartType == default(ChartType))
            {
                this.chartType = ChartType.ColumnClustered;
            }

            // A null axis group means Primary.
            this.axisGroup = axisGroup == null ? AxisGroup.Primary : axisGroup.Value;
            this.skipBlanks = this.chart.Chart.y;
            this.colorPalette = this.CreateDefaultColorPalette();
            // Initialize runs last because it reads chartType, the owner and SeriesIndex, and
            // ApplyChartTypeDefaults in turn changes the formats it creates.
            this.initialIndex = seriesIndex;
            this.Initialize();
        }

        /// <summary>
        /// Default palette: six accent preset colours with k = "cycle" and a list of nine
        /// variations. BuildCycleColors gives point i colour i % 6 and variation i / 6 % 9, so
        /// point 7 gets accent2 with the second variation.
        /// </summary>
        private GrapeCity.Documents.Excel.Drawing.OOModels.ColorPalette CreateDefaultColorPalette()
        {
            return new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPalette()
            {
                k = "cycle",
                j = "10",
                g = { new GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor() { bf = PresetColorName.accent1},
                    new GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor() { bf = PresetColorName.accent2},
                    new GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor() { bf = PresetColorName.accent3},
                    new GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor() { bf = PresetColorName.accent4},
                    new GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor() { bf = PresetColorName.accent5},
                    new GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor() { bf = PresetColorName.accent6},},
                h = {new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation(),
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 60000} },
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 80000},
                        d = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 20000} },
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 80000} },
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 60000},
                        d = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 40000} },
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 50000} },
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 70000},
                        d = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 30000} },
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 70000} },
                    new GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation() { c = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 50000},
                        d = new GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform(){ b = 50000} } }
            };
        }

        /// <summary>
        /// Sets per-series defaults once from the constructor. ApplyChartTypeDefaults then applies
        /// the type-specific settings on top of them.
        /// </summary>
        private void Initialize()
        {
            // When the index is known and AnchorHelper.e is false for the type, the default name
            // is "Series" plus the zero-based index (index 2 gives "Series2"). That index also
            // fixes indexOverride, which decides the theme accent and the automatic marker.
            var index = this.SeriesIndex; // zero-based index
            if (index != -1 && !AnchorHelper.e(this.chartType))
            {
                this.name = "Series" + index;
                this.indexOverride = index;
            }

            // Initialize border and markers.
            this.StoredFormat = this.CreateDefaultFormat();
            // Marker format whose fill and line colours come from CreateMarkerFill. That method
            // gives a theme accent only to AnchorHelper.HasMarkers types.
            this.markerFormat = this.CreateMarkerFormat();

            this.barShape = null;
            // Only the ColorFill created here has CreateWhiteFill as its default colour source;
            // the one the ColorFormat getter creates lazily has none.
            this.foreColor = new ColorFill(this.Chart, null) { DefaultColorSource = this.CreateWhiteFill };
            this.trendlines = new TrendlineCollection(this);

            this.dataPoints = new PointMetaCollection(this);
            this.pictureType = DrawingPictureType.Stretch;
            this.pictureUnit = 1;

            this.markerStyle = MarkerStyle.None;
            this.markerSize = 5;
            this.xValuesAreDates = false;
            // AnchorHelper.e types start with a text title, so BuildSeriesText writes the name or
            // name formula for them.
            if (AnchorHelper.e(this.chartType))
            {
                this.hasTextTitle = true;
            }

            // These types start with data labels shown and a labels object already created, so
            // ApplyChartTypeDefaults can reset the labels to the type's defaults.
            if (AnchorHelper.o(this.chartType) || AnchorHelper.IsFunnel(this.chartType) || AnchorHelper.IsWaterfall(this.chartType))
            {
                this.hasDataLabels = true;
                this.dataLabels = new SeriesDataLabels(this);
            }

            // Runs after the default formats exist, because it may change their line colour.
            this.ApplyChartTypeDefaults();
        }

        public SeriesCollection2 ParentGroup => this.chart;

        /// <summary>
        /// Position of this series in its collection. When the collection does not contain it (for
        /// example while it is being added), chart.b is returned instead; after Delete has cleared
        /// chart, the result is -1.
        /// </summary>
        public int SeriesIndex
        {
            get
            {
                var ret = -1;
                if (this.chart == null)
                {
                    return ret;
                }

                ret = this.chart.IndexOf(this);

                if (ret == -1)
                {
                    ret = this.chart.b;
                }
                return ret;
            }
        }
        internal int InitialIndex => this.initialIndex;

        /// <summary>
        /// Gets/sets the axis group.
        /// </summary>
        public AxisGroup AxisGroup
        {
            get
            {
                return this.axisGroup;
            }
            set
            {
                // This check comes before the comparison, so for AnchorHelper.ba types even
                // assigning the current group throws.
                if (AnchorHelper.ba(this.SeriesChartType))
                {
                    throw new InvalidOperationException(ResourceStrings.ExceptionDrawingChange3DOfAxisGroup2);
                }
                // Only a real change is stored and announced to the chart.
                if (value != this.axisGroup)
                {
                    this.axisGroup = value;
                    this.Chart.NotifyChange(ChartChangeTarget.Series, this, "AxisGroup", null, null);
                }
            }
        }

        public BarShape BarShape
        {
            get
            {
                // With no shape of its own, the series uses the chart's ColumnShape.
                return this.barShape == null ? this.Chart.ColumnShape : this.barShape.Value;
            }
            set
            {
                this.barShape = value;
            }
        }
        /// <summary>
        /// Gets/sets the chart type.
        /// </summary>
        public ChartType ChartType
        {
            get
            {
                return this.chartType;
            }
            set
            {
                if (value != this.chartType)
                {
                    // Checks run in this order: unsupported types first, then a change in
                    // AnchorHelper.ba, then the restriction when the chart is linked to a pivot table.
                    if (value == default(ChartType) || AnchorHelper.IsCombo(value) || AnchorHelper.bg(value))
                    {
                        throw new NotSupportedException(ResourceStrings.ExceptionDrawingInvalidChartType2);
                    }
                    // Switching between a type for which AnchorHelper.ba is true and one for which
                    // it is false is rejected.
                    if (AnchorHelper.ba(this.chartType) != AnchorHelper.ba(value))
                    {
                        throw new InvalidOperationException(ResourceStrings.ExceptionDrawingChange3DOfSeries2);
                    }
                    if ((this.Chart.LinkedTable != null) && !AnchorHelper.q(value))
                    {
                        throw new NotSupportedException(ResourceStrings.ExceptionInvalidChartTypePivotChart2);
                    }
                    // Both fields move together, so ChartTypeOverride also reports the new type.
                    this.chartType = value;
                    this.chartTypeOverride = value;

                    this.cachedModel = null; // Resets the cached model.

                    // Re-applying the defaults resets marker style, marker size and 3D effect, and
                    // may change the line colour and explosion. Setting a new type therefore
                    // discards those user settings.
                    this.ApplyChartTypeDefaults();
                    this.Chart.NotifyChange(ChartChangeTarget.Series, this, "ChartType", null, null);
                }
            }
        }
        /// <summary>
        /// Gets/sets the chart type of this series used when the chart type of the chart group is composite.
        /// </summary>
        public ChartType ChartTypeOverride
        {
            get
            {
                // The override falls back to chartType while it is unset (the enum default).
                return (this.chartTypeOverride == default(ChartType)) ? this.chartType : this.chartTypeOverride;
            }
            set
            {
                this.chartTypeOverride = value;
            }
        }
        /// <summary>
        /// Gets/sets the explosion of pie slices.
        /// </summary>
        public int Explosion
        {
            get
            {
                return this.explosion;
            }
            set
            {
                // The clamp runs after the change test, so with 400 stored, assigning 500 stores
                // 400 again and still marks Explosion dirty, and -5 becomes 0.
                if (value != this.explosion)
                {
                    this.explosion = value;
                    if (this.explosion > 400)
                    {
                        this.explosion = 400;
                    }
                    if (this.explosion < 0)
                    {
                        this.explosion = 0;
                    }
                    this.Dirty(FormatState.Explosion);
                }
            }
        }

        /// <summary>
        /// The format held by the base container; ResetFormat replaces this object.
        /// </summary>
        public IChartFormat Format => base.c;

        public string FormulaA1
        {
            get
            {
                return "=" + this.BuildSeriesFormula(false); // omit a sheet name from reference if possible.
            }
            set
            {
                // Ignored while the chart is linked to a pivot table. A leading '=' is removed once, and the
                // text is parsed only when it differs from the current formula.
                if (this.SplitSettings.Chart.LinkedTable != null)
                {
                    return;
                }
                if (value.StartsWith("=", StringComparison.Ordinal))
                {
                    value = value.Remove(0, 1);
                }
                // Comparing with the rebuilt text skips re-parsing, and re-binding every link,
                // when the current formula is assigned back unchanged.
                if (value != this.BuildSeriesFormula(false))
                {
                    this.ParseSeriesFormula(value, false);
                }
            }
        }

        public string FormulaR1C1
        {
            get
            {
                // References are written with explicit sheet names.
                return "=" + this.BuildSeriesFormula(true); // explicit sheet name.
            }
            set
            {
                if (this.SplitSettings.Chart.LinkedTable != null)
                {
                    return;
                }
                if (value.StartsWith("=", StringComparison.Ordinal))
                {
                    value = value.Remove(0, 1);
                }
                // The text is compared with the explicit-sheet-name form of the current formula
                // before anything is parsed.
                if (value != this.BuildSeriesFormula(true))
                {
                    this.ParseSeriesFormula(value, false);
                }
            }
        }

        public bool Has3DEffect
        {
            get
            {
                return this.has3DEffect;
            }
            set
            {
                // Marks Has3DEffect dirty on every assignment, even when the value is unchanged.
                this.has3DEffect = value;
                this.Dirty(FormatState.Has3DEffect);
            }
        }

        public bool HasDataLabels
        {
            get
            {
                return this.hasDataLabels;
            }
            set
            {
                this.hasDataLabels = value;
                // Showing labels creates them if needed and sets ShowValue and ShowLeaderLines. SetDeleted is then told the
                // inverse of the new value.
                if (value)
                {
                    // Reading DataLabels creates the labels object on first use, so turning labels
                    // on always leaves one in place.
                    this.DataLabels.ShowValue = true;
                    this.DataLabels.ShowLeaderLines = true;
                }
                // Turning labels off only happens when a labels object exists; otherwise just the
                // flag changes.
                if (this.dataLabels != null)
                {
                    this.dataLabels.SetDeleted(!value);
                }
            }
        }
        /// <summary>
        /// Gets the foreground color used by some special charts.
        /// </summary>
        public IColorFormat ColorFormat
        {
            get
            {
                // Created on first read; unlike the one from Initialize, this one has no default
                // colour source.
                if (this.foreColor == null)
                {
                    this.foreColor = new ColorFill(this.Chart, null);
                }
                return this.foreColor;
            }
        }

        public bool InvertIfNegative
        {
            get
            {
                return this.invertIfNegative;
            }
            set
            {
                this.invertIfNegative = value;
                // Only when enabling on a stored format whose fill colour is Automatic: writing
                // the RGB value just read back onto the colour moves it away from the Automatic
                // colour type while keeping the value.
                if (value && null != this.StoredFormat && this.StoredFormat.Fill.Color.ColorType == SolidColorType.Automatic)
                {
                    var rgb = this.StoredFormat.Fill.Color.RGB;
                    this.StoredFormat.Fill.Color.RGB = rgb;    // To Solid
                }
                this.Dirty(FormatState.InvertIfNegative);
            }
        }

        public IChartFormat MarkerFormat
        {
            get
            {
                if (this.markerFormat == null)
                {
                    this.markerFormat = this.CreateMarkerFormat();
                }
                return this.markerFormat;
            }
        }
        /// <summary>
        /// Gets/sets the size of the marker.
        /// </summary>
        public int MarkerSize
        {
            get
            {
                return this.markerSize;
            }
            set
            {
                // No range check; BuildMarker writes the value as it is for a concrete marker
                // symbol.
                this.markerSize = value;
                this.Dirty(FormatState.MarkerSize);
            }
        }
        /// <summary>
        /// Gets/sets the style of the marker.
        /// </summary>
        public MarkerStyle Marker
        {
            get
            {
                return this.markerStyle;
            }
            set
            {
                this.markerStyle = value;
                this.Dirty(FormatState.MarkerStyle);

                // Turning markers off converts ChartTypeOverride through AnchorHelper.WithoutMarkers.
                if (this.markerStyle == MarkerStyle.None)
                {
                    this.ChartTypeOverride = AnchorHelper.WithoutMarkers(this.ChartTypeOverride);
                }
            }
        }

        public MarkerStyle EffectiveMarkerStyle()
        {
            // Only Automatic is resolved; every other style is returned as stored.
            var ret = this.markerStyle;
            if (ret == MarkerStyle.Automatic)
            {
                // Uses indexOverride when set, otherwise DefaultIndex, modulo the nine automatic
                // styles. For example, DefaultIndex 3 selects X and 12 selects X as well.
                var styleIndex = (this.indexOverride != -1) ? (this.indexOverride % this.automaticMarkers.Length) : (this.DefaultIndex % this.automaticMarkers.Length);
                ret = this.automaticMarkers[styleIndex];
            }
            return ret;
        }

        public string Name
        {
            get
            {
                // A name formula flagged dirty is re-applied first, so the text reflects the
                // current cells.
                this.EnsureName();
                return this.name;
            }
            set
            {
                // A literal name unbinds any name formula and clears the name cell.
                this.SetNameCore(value);
            }
        }

        /// <summary>
        /// Group settings for this series' type and axis group. Its Chart.LinkedTable is what the
        /// data setters check, and its split type and threshold drive ApplySplit.
        /// </summary>
        public BarGroupModel SplitSettings => this.GetGroup();

        public DrawingPictureType PictureType
        {
            get
            {
                return this.pictureType;
            }
            set
            {
                this.pictureType = value;
                this.Dirty(FormatState.PictureType);
            }
        }
        public double PictureUnit
        {
            get
            {
                return this.pictureUnit;
            }
            set
            {
                this.pictureUnit = value;
                this.Dirty(FormatState.PictureUnit);
            }
        }

        public bool IsSmooth { get => this.isSmooth; set => this.isSmooth = value; }

        public bool IsNameLoaded { get => this.isNameLoaded; set => this.isNameLoaded = value; }

        /// <summary>
        /// A real change asks the parent collection to RemoveDeletedSeries.
        /// </summary>
        public bool AutoPlotOrder { get => this.autoPlotOrder; set { if (this.autoPlotOrder != value) { this.autoPlotOrder = value; this.ParentGroup.RemoveDeletedSeries(); } } }
        public bool BubbleSizesReady { get => this.bubbleSizesReady; set => this.bubbleSizesReady = value; }
        public bool ShowMeanLine { get => this.showMeanLine; set => this.showMeanLine = value; }
        public bool ShowFirstTotalValue { get => this.showFirstTotalValue; set => this.showFirstTotalValue = value; }
        public bool BinsAreInclusive { get => this.binsAreInclusive; set => this.binsAreInclusive = value; }

        public double?[] Values
        {
            get
            {
                // A dirty values formula is re-applied before the array is returned.
                this.LoadValues();
                // For AnchorHelper.IsOfPie types the result is a new array with the second-plot
                // total appended, so its length is PointCount, one more than ValueCount.
                if (AnchorHelper.IsOfPie(this.chartType))
                {
                    return this.GetValuesWithTotal();
                }
                return this.values;
            }

            set
            {
                // Ignored while the chart is linked to a pivot table.
                if (this.SplitSettings.Chart.LinkedTable != null)
                {
                    return;
                }
                // SetValues also unbinds any values formula; the notification carries the new
                // array.
                this.SetValues(value);
                this.Chart.NotifyChange(ChartChangeTarget.Series, this, "Values", value, null);

                // Without category values, XValueRange is sized to the value count: 5 values give
                // 0..5.
                if (null != value && this.xValues == null)
                {
                    this.ResetXValueRange(value.Length);
                }
            }
        }
        public object[] XValues
        {
            get
            {
                return this.GetXValues(false);
            }
            set
            {
                // Ignored while the chart is linked to a pivot table.
                if (this.SplitSettings.Chart.LinkedTable != null)
                {
                    return;
                }
                this.SetXValues(value);
                this.Chart.NotifyChange(ChartChangeTarget.Series, this, "XValues", value, null);

                // Clearing the categories while there are points resets XValueRange to
                // 0..PointCount.
                if ((value == null) && (this.PointCount > 0))
                {
                    this.ResetXValueRange(this.PointCount);
                }
            }
        }
        public double?[] BubbleSizes
        {
            get
            {
                // Without stored sizes, the getter derives a size of 1 for each non-null value and
                // null for each gap.
                return this.GetBubbleSizes();
            }
            set
            {
                // Literal sizes unbind any bubble-size formula.
                this.SetBubbleSizesCore(value);
            }
        }

        public SeriesDataLabels DataLabels
        {
            get
            {
                // Created on first access.
                if (this.dataLabels == null)
                {
                    this.dataLabels = new SeriesDataLabels(this);
                }
                return this.dataLabels;
            }
        }

        public PointMetaCollection DataPoints
        {
            get
            {
                return this.dataPoints;
            }
        }

        public TrendlineCollection Trendlines => this.trendlines;

        public ErrorBarModel XErrorBars
        {
            get
            {
                // Throws for chart types without X error bar support; otherwise the bars are
                // created on first access.
                this.EnsureXErrorBars();
                return this.xErrorBars;
            }
        }
        private void EnsureXErrorBars()
        {
            // X error bars need an AnchorHelper.SupportsErrorBars type that is also AnchorHelper.as or
            // AnchorHelper.au.
            if (!AnchorHelper.SupportsErrorBars(this.ChartType) || !AnchorHelper.@as(this.ChartType) && !AnchorHelper.au(this.ChartType))
            {
                throw new InvalidOperationException(ResourceStrings.ExceptionDrawingNotSupportXErrorBar2);
            }

            // Created once. hasXErrorBars is set at the same moment, so RefreshRanges and
            // BuildErrorBars take the new bars into account.
            if (this.xErrorBars == null)
            {
                this.hasXErrorBars = true;
                this.xErrorBars = new ErrorBarModel(this, ErrorBarDirection.X);
            }
        }

        public ErrorBarModel YErrorBars
        {
            get
            {
                this.EnsureYErrorBars();
                return this.yErrorBars;
            }
        }
        private void EnsureYErrorBars()
        {
            // Every error-bar capable type may have Y bars; unsupported types throw.
            if (!AnchorHelper.SupportsErrorBars(this.ChartType))
            {
                throw new InvalidOperationException(ResourceStrings.ExceptionDrawingNotSupportErrorBar2);
            }

            // Created once, with hasYErrorBars set alongside.
            if (this.yErrorBars == null)
            {
                this.hasYErrorBars = true;
                this.yErrorBars = new ErrorBarModel(this, ErrorBarDirection.Y);
            }
        }

        public bool HasErrorBars
        {
            get
            {
                return this.hasErrorBars;
            }
            set
            {
                // Only a change does anything. Turning the flag off keeps the existing bar
                // objects, so turning it on again brings back their settings. For types without
                // error bar support, only the flag changes.
                if (this.hasErrorBars != value)
                {
                    this.hasErrorBars = value;

                    // Turning bars on creates Y bars, and X bars too for AnchorHelper.as and
                    // AnchorHelper.au types.
                    if (value && AnchorHelper.SupportsErrorBars(this.ChartType))
                    {
                        this.EnsureYErrorBars();
                        if (AnchorHelper.@as(this.ChartType) || AnchorHelper.au(this.ChartType))
                        {
                            this.EnsureXErrorBars();
                        }
                    }
                }
            }
        }
        internal bool HasXErrorBarsValue => this.hasXErrorBars;
        internal bool HasYErrorBarsValue => this.hasYErrorBars;

        public int PlotOrder
        {
            get
            {
                // Without an explicit order, the one-based order follows the position in the
                // collection: the third series reports 3.
                if (this.plotOrder == -1)
                {
                    return this.SeriesIndex + 1;
                }
                else
                {
                    return this.plotOrder;
                }
            }
            set
            {
                // This setter does not write plotOrder (SetPlotOrder does). When the requested
                // order differs, is at least 1 and is at most chart.b, it raises a PlotOrder
                // change carrying the new and the current order. Other values are ignored without
                // an error.
                if ((this.PlotOrder != value) && (value > 0) && (value <= this.chart.b))
                {
                    this.Chart.NotifyChange(ChartChangeTarget.Series, this, "PlotOrder", value, this.PlotOrder);
                }
            }
        }

        public uint? SeriesId
        {
            get
            {
                return this.seriesId;
            }
            set
            {
                this.seriesId = value;
            }
        }

        public void ResetFormat()
        {
            // Replaces the format held by the base container with a fresh default for the current
            // type.
            base.c = this.CreateDefaultFormat();
        }

        public override void Delete()
        {
            // Series of a pivot-linked chart cannot be deleted this way.
            if (this.SplitSettings.Chart.LinkedTable != null)
            {
                return;
            }

            // Unbinding all four formulas removes this series' handlers from the links, so the
            // deleted series stops reacting to cell changes.
            this.BindNameFormula(null);
            this.BindXValuesFormula(null);
            this.BindValuesFormula(null);
            this.BindBubbleSizesFormula(null);

            // Remove runs before chart is cleared, because the collection needs to find this
            // series.
            this.chart.Remove(this);
            this.chart = null;
        }

        public ChartFillFormat LineFormat
        {
            get
            {
                // Created on first access.
                if (null == this.StoredFormat)
                {
                    this.StoredFormat = this.CreateLineFormat();
                }
                return this.StoredFormat;
            }
        }
        /// <summary>
        /// Gets the series index associated with this series.
        /// </summary>
        public int IndexOverride
        {
            get
            {
                // Explicit index when set, otherwise the collection's colour index for this
                // series.
                return (this.indexOverride != -1) ? this.indexOverride : this.DefaultIndex;
            }
            set
            {
                this.indexOverride = value;
            }
        }
        /// <summary>
        /// Type of the whole chart, as opposed to this series' own chartType.
        /// </summary>
        internal ChartType DefaultChartType => this.chart.Chart.ChartType;

        public int PointCount
        {
            get
            {
                // AnchorHelper.IsOfPie types have one extra point for the appended total.
                if (AnchorHelper.IsOfPie(this.SeriesChartType))
                {
                    // The extra point is the appended total (see GetValuesWithTotal).
                    return this.ValueCount + 1;
                }
                return this.ValueCount;
            }
        }
        internal int ValueCount
        {
            get
            {
                // Re-applies a dirty values formula first. Without values the count is 0.
                this.LoadValues();
                return (this.values != null) ? this.values.Length : 0;
            }
        }
        /// <summary>
        /// When false, empty values bound to the series are discarded; when true, they are set to zero.
        /// </summary>
        public bool SkipBlanks
        {
            get
            {
                return this.skipBlanks;
            }
            set
            {
                // A real change reloads the data through RefreshRanges(null).
                if (value != this.skipBlanks)
                {
                    this.skipBlanks = value;
                    this.RefreshRanges(null);
                }
            }
        }
        /// <summary>
        /// True only when value ranges exist and IsRangeHidden reports them hidden. ReadCellValues
        /// then returns no data while SkipBlanks is on.
        /// </summary>
        internal bool HasEmptyValueRanges => ((this.valueRanges != null) && (this.valueRanges.Count > 0)) && (this.IsRangeHidden(this.valueRanges));
        internal SeriesCategoryLabels MultiLevelData => this.multiLevelData;

        /// <summary>
        /// Colour index the collection assigns to this series; the fallback wherever indexOverride
        /// is -1.
        /// </summary>
        internal int DefaultIndex => this.chart.GetColorIndex(this);

        /// <summary>
        /// Worksheet hosting the chart; formulas, evaluation and cell reads all go through it.
        /// </summary>
        public IDrawingHost SheetData => this.chart.Chart.Container.Worksheet;

        public BinsType BinsType
        {
            get
            {
                return this.binsType;
            }
            set
            {
                this.binsType = value;
            }
        }

        public long BinCount
        {
            get
            {
                // The getter derives the count for every bin type except BinCount, while the
                // setter writes the raw field. A value set here therefore reads back only when
                // BinsType is BinsTypeBinCount.
                return this.GetBinCountCore();
            }
            set
            {
                // No validation; a zero count would make the BinCount width computations divide by
                // zero.
                this.binCount = value;
            }
        }

        public bool HasBinStart
        {
            get
            {
                return this.hasBinStart;
            }
            set
            {
                this.hasBinStart = value;
            }
        }

        public double BinStart
        {
            get
            {
                // Returns the stored start only while HasBinStart is true.
                return this.GetBinStartCore();
            }
            set
            {
                this.binStart = value;
            }
        }

        public bool HasBinEnd
        {
            get
            {
                return this.hasBinEnd;
            }
            set
            {
                this.hasBinEnd = value;
            }
        }

        public double BinEnd
        {
            get
            {
                // Returns the stored end only while HasBinEnd is true.
                return this.GetBinEndCore();
            }
            set
            {
                this.binEnd = value;
            }
        }

        public double BinWidth
        {
            get
            {
                // Returns the stored width only for BinSize bins; the other types derive it.
                return this.GetBinWidthCore();
            }
            set
            {
                this.binWidth = value;
            }
        }

        public ParentDataLabelOptions ParentLabelOptions
        {
            get
            {
                return this.parentLabelOptions;
            }
            set
            {
                this.parentLabelOptions = value;
            }
        }

        internal bool IsMultiLevel
        {
            // Multi-level categories are read as one object[] per category and written with a
            // multi-level cache.
            get { return this.isMultiLevel; }
            set
            {
                if (value != this.isMultiLevel)
                {
                    this.isMultiLevel = value;
                    this.Chart.NotifyChange(ChartChangeTarget.Series, this, "IsMultiLevelXValues", null, null);
                }
            }
        }
        /// <summary>
        /// Re-applies every dirty formula, in the order name, values, categories, bubble sizes,
        /// before the data is built or tested.
        /// </summary>
        private void EnsureAllLoaded()
        {
            this.EnsureName();
            this.LoadValues();
            this.EnsureXValues();
            this.EnsureBubbleSizes();
        }

        /// <summary>
        /// Reloads only the data whose ranges intersect dataRangeList. When no list is passed, one
        /// is built from the sheet's aht row and column ranges. If the sheet has neither, the list
        /// stays null: nothing is reloaded, error bars still get OnRangesChanged(null), and
        /// AnchorHelper.o types still rebuild their colours.
        /// </summary>
        internal void RefreshRanges(List<RenderArea> dataRangeList = null)
        {
            if (dataRangeList == null)
            {
                // Each whole-row range becomes an area across every column, and each whole-column
                // range one across every row (see ToRenderAreas).
                var rowRanges = this.SheetData.aht(true); // entire rows
                var columnRanges = this.SheetData.aht(false); // entire columns
                if ((rowRanges.g > 0) || (columnRanges.g > 0))
                {
                    dataRangeList = new List<RenderArea>();
                    dataRangeList.AddRange(this.ToRenderAreas(rowRanges, true));
                    dataRangeList.AddRange(this.ToRenderAreas(columnRanges, false));
                }
            }

            // Each kind is checked separately, so a change touching only the category cells leaves
            // values and bubble sizes untouched.
            if (this.IntersectsRanges(this.xValueRanges, dataRangeList))
            {
                this.ReloadXValues(this.xValueRanges);
            }
            if (this.IntersectsRanges(this.valueRanges, dataRangeList))
            {
                this.ReloadValues(this.valueRanges);
            }
            if (this.IntersectsRanges(this.bubbleSizeRanges, dataRangeList))
            {
                this.ReloadBubbleSizes(this.bubbleSizeRanges);
            }

            // Only error bars whose Type is 0 are told about the changed areas.
            if (this.HasErrorBars)
            {
                if (this.hasXErrorBars && (this.xErrorBars.Type == 0))
                {
                    this.xErrorBars.OnRangesChanged(dataRangeList);
                }
                if (this.hasYErrorBars && (this.yErrorBars.Type == 0))
                {
                    this.yErrorBars.OnRangesChanged(dataRangeList);
                }
            }
            // AnchorHelper.o types rebuild their multi-level labels and per-point colours after
            // any refresh.
            if (AnchorHelper.o(this.ChartType))
            {
                this.RebuildColorPoints();
            }
        }
        internal void ResetBarShape()
        {
            this.barShape = null;
        }

        #region Formula property.
        /// <summary>
        /// Turns each index range into a RenderArea that spans Int32.MaxValue in the other
        /// direction. A row range starting at 4 with length 2 becomes (4, 0, 2, Int32.MaxValue).
        /// </summary>
        private List<RenderArea> ToRenderAreas(FilterRangeCollection ranges, bool byRow)
        {
            List<RenderArea> areaList = new List<RenderArea>();
            for (int i = 0; i < ranges.g; i++)
            {
                IndexRange range = ranges[i];
                RenderArea area;
                if (byRow)
                {
                    area = new RenderArea(range.Start, 0, range.Length, System.Int32.MaxValue);
                }
                else
                {
                    area = new RenderArea(0, range.Start, System.Int32.MaxValue, range.Length);
                }
                areaList.Add(area);
            }
            return areaList;
        }

        /// <summary>
        /// True when any reference intersects any area. A null list on either side gives false.
        /// </summary>
        public bool IntersectsRanges(List<CellReference> list, List<RenderArea> list2)
        {
            if ((list == null) || (list2 == null))
            {
                return false;
            }
            return list.Any((CellReference r) => list2.Any((RenderArea area) => Intersects(area, r)));
        }

        internal CellReference? GetNameCell()
        {
            // A dirty name formula is re-applied before the cell is returned.
            this.EnsureName();
            return this.nameCell;
        }

        internal List<CellReference> GetXValueRanges()
        {
            // May return null, because an empty category range list is stored as null.
            this.EnsureXValues();
            return this.xValueRanges;
        }

        internal List<CellReference> GetValueRanges()
        {
            // Unlike ValueRanges, this returns the field without calling LoadValues, so a dirty
            // values formula is not re-applied first.
            return this.valueRanges;
        }

        // Converts a formula expression to a reference string.
        internal string GetNameFormula(bool explicitSheetName = false, bool folderPath = false)
        {
            // Returns "" when no formula is bound; BuildSeriesFormula and the model builders treat
            // that as literal data.
            if (this.nameFormula != null)
            {
                return this.FormatFormula(this.nameFormula.Formula, explicitSheetName, folderPath);
            }
            return "";
        }
        internal string GetXValuesFormula(bool explicitSheetName = false, bool folderPath = false)
        {
            if (this.xValuesFormula != null)
            {
                return this.FormatFormula(this.xValuesFormula.Formula, explicitSheetName, folderPath);
            }
            return "";
        }

        internal string GetValuesFormula(bool explicitSheetName = false, bool folderPath = false)
        {
            if (this.valuesFormula != null)
            {
                return this.FormatFormula(this.valuesFormula.Formula, explicitSheetName, folderPath);
            }
            return "";
        }

        internal string GetBubbleSizesFormula(bool explicitSheetName = false, bool folderPath = false)
        {
            if (this.bubbleSizesFormula != null)
            {
                return this.FormatFormula(this.bubbleSizesFormula.Formula, explicitSheetName, folderPath);
            }
            return "";
        }

        internal string FormatFormula(FormulaBase expression, bool explicitSheetName = false, bool folderPath = false)
        {
            // Every exception below is swallowed, including an expression that is not a
            // FormulaTarget, so callers get "" on failure.
            try
            {
                if (expression != null)
                {
                    // The text is rendered at row 0, column 0, with the sheet-name and folder-path
                    // options passed through.
                    var text = this.SheetData.ahq(expression, 0, 0, explicitSheetName, folderPath);

                    // Error formulas are returned as rendered, with no prefix.
                    if (expression.IsError) // error
                    {
                        return text;
                    }
                    var reference = (expression as FormulaTarget).Parsed.m as CellRef2;
                    // Only a plain CellRef2 is prefixed; references whose reference.d starts with
                    // '_' and text that already contains '[' are left as they are.
                    if (reference != null &&
                        string.IsNullOrEmpty(reference.c) && !reference.d.StartsWith("_", StringComparison.Ordinal) &&
                        !string.IsNullOrEmpty(text) && !text.Contains('['))
                    {
                        return ExternalWorkbookPrefix + text;
                    }
                    return text;
                }
            }
            catch (Exception)
            { }
            return "";
        }
        #endregion

        #region MarkerFills property.

        /// <summary>
        /// Returns one fill per multi-level label for AnchorHelper.o types. It returns null when
        /// there are no labels, the type differs or there is no palette, and RebuildColorPoints
        /// stores that null as AutomaticColors.
        /// </summary>
        internal List<ColorFill> BuildPointColors()
        {
            var palette = this.colorPalette;
            var labelCount = (this.multiLevelData != null) ? this.multiLevelData.Labels.Count : 0;
            // labelCount > 0 here keeps the count passed to the builders at 1 or more.
            if ((labelCount > 0) && AnchorHelper.o(this.ChartType) && (palette != null))
            {
                return this.BuildColorList(palette, labelCount);
            }
            return null;
        }
        /// <summary>
        /// Chooses the colour builder from the palette's k text. "withinLinear" and
        /// "withinLinearReversed" have their own builders; anything else, including the default
        /// "cycle", cycles.
        /// </summary>
        private List<ColorFill> BuildColorList(GrapeCity.Documents.Excel.Drawing.OOModels.ColorPalette fills, int count)
        {
            var colors = fills.g;
            var bright = fills.h;
            var fillType = fills.k;

            // The comparison is ordinal and case-sensitive, so a different spelling falls back to
            // cycling.
            switch (fillType)
            {
                case "withinLinear":
                    return this.BuildLinearColors(colors, bright, count);

                case "withinLinearReversed":
                    return this.BuildReversedLinearColors(colors, bright, count);
                default:
                    return this.BuildCycleColors(colors, bright, count);
            }
        }

        /// <summary>
        /// Same fills as BuildLinearColors, in reverse order, so the last point gets the first
        /// colour.
        /// </summary>
        private List<ColorFill> BuildReversedLinearColors(List<GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor> colors, List<GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation> brights, int count)
        {
            var fillList = this.BuildLinearColors(colors, brights, count);
            fillList.Reverse();
            return fillList;
        }

        /// <summary>
        /// Colour i is colors[i % colorCount]. After each full pass over the colours the next
        /// variation is used (i / colorCount % brightCount). With 6 colours and 9 variations, point
        /// 13 gets colour 1 and variation 2. An empty colour list gives an empty result.
        /// </summary>
        private List<ColorFill> BuildCycleColors(List<GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor> colors, List<GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation> brights, int count)
        {
            int colorCount = colors.Count;
            List<ColorFill> fillList = new List<ColorFill>();
            if (colorCount < 1)
            {
                return fillList;
            }
            for (int i = 0; i < count; i++)
            {
                ColorFill fill = new ColorFill(this.Chart, null);
                fill.ObjectThemeColor = AnchorHelper.ToThemeColor(colors[i % colorCount].bf);

                if (brights != null && brights.Count > 0)
                {
                    int brightCount = brights.Count;
                    // Variations wrap around too: with 6 colours and 9 variations, point 54 starts
                    // again at variation 0.
                    GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation bright = brights[i / colorCount % brightCount];
                    if (bright != null)
                    {
                        List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform> list = new List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform>();
                        List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform> list2 = new List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform>();
                        if (bright.c != null)
                        {
                            list.Add(bright.c);
                        }
                        if (bright.d != null)
                        {
                            list2.Add(bright.d);
                        }
                        // The variation's c transform goes in the first list and its d transform
                        // in the second; either may be missing.
                        fill.Brightness = fill.GetBrightness(list, list2);
                    }
                }
                fillList.Add(fill);
            }
            return fillList;
        }

        /// <summary>
        /// Picks colours like BuildCycleColors. When the palette has no variations, the points get
        /// a shade or tint graded over the count instead.
        /// </summary>
        private List<ColorFill> BuildLinearColors(List<GrapeCity.Documents.Excel.Drawing.OOModels.PresetColor> colors, List<GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation> brights, int count)
        {
            int colorCount = colors.Count;
            List<ColorFill> fillList = new List<ColorFill>();
            if (colorCount < 1)
            {
                return fillList;
            }
            // Callers pass count ≥ 1 (BuildPointColors checks labelCount), which this division
            // needs. With count 4 the step is 25000.
            int step = 100000 / count;
            for (int i = 0; i < count; i++)
            {
                ColorFill fill = new ColorFill(this.Chart, null);
                fill.ObjectThemeColor = AnchorHelper.ToThemeColor(colors[i % colorCount].bf);

                if (brights != null && brights.Count > 0)
                {
                    int brightCount = brights.Count;
                    GrapeCity.Documents.Excel.Drawing.OOModels.ColorPaletteVariation bright = brights[i / colorCount % brightCount];
                    if (bright != null)
                    {
                        List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform> list = new List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform>();
                        List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform> list2 = new List<GrapeCity.Documents.Excel.Drawing.OOModels.PercentageTransform>();
                        if (bright.c != null)
                        {
                            list.Add(bright.c);
                        }
                        if (bright.d != null)
                        {
                            list2.Add(bright.d);
                        }
                        fill.Brightness = fill.GetBrightness(list, list2);
                    }
                } else if (i < count / 2)
                {
                    // Points in the first half (i < count / 2) get a shade of step*(i+1)+50000.
                    // With count 4 that is 75000 for point 0 and 100000 for point 1.
                    fill.ApplyShade(step * (i + 1) + 50000);
                } else
                {
                    // The remaining points get a tint of step*(count-i-1)+50000. With count 4 that
                    // is 75000 for point 2 and 50000 for point 3.
                    fill.ApplyTint(step * (count - i - 1) + 50000);
                }
                fillList.Add(fill);
            }
            return fillList;
        }

        #endregion

        #region Data range members.
        internal CellReference? NameCell
        {
            get
            {
                // A dirty name formula is re-applied before the cell is returned. The setter
                // stores the cell without reading any name text.
                this.EnsureName();
                return this.nameCell;
            }
            set
            {
                this.nameCell = value;
            }
        }

        public List<CellReference> XValueRanges
        {
            get
            {
                // Re-applies a dirty category formula. The result may be null.
                this.EnsureXValues();
                return this.xValueRanges;
            }
        }

        public List<CellReference> ValueRanges
        {
            get
            {
                // Re-applies a dirty values formula. The result may be null.
                this.LoadValues();
                return this.valueRanges;
            }
        }
        internal List<CellReference> BubbleSizeRanges => this.bubbleSizeRanges;

        /// <summary>
        /// Determines whether the data of the given kind should be serialized.
        /// </summary>
        public bool HasDataFor(SeriesDataKind kind)
        {
            // Every dirty formula is re-applied first, so the test reflects the current
            // references.
            this.EnsureAllLoaded();
            var result = false;

            switch (kind)
            {
                case SeriesDataKind.Name:
                    // Only reference-backed data counts: a literal name or literal values without
                    // ranges give false.
                    result = this.nameCell.HasValue;
                    break;
                case SeriesDataKind.Values:
                    result = (this.valueRanges != null) && (this.valueRanges.Count > 0);
                    break;
                case SeriesDataKind.XValues:
                    result = (this.xValueRanges != null) && (this.xValueRanges.Count > 0);
                    break;
                case SeriesDataKind.BubbleSzies:
                    result = (this.bubbleSizeRanges != null) && (this.bubbleSizeRanges.Count > 0);
                    break;
            }

            return result;
        }
        /// <summary>
        /// Decrements an explicit plotOrder greater than seriesIndex. With seriesIndex 2, an order
        /// of 5 becomes 4 and an order of 2 stays. An unset order (-1) stays unset for any
        /// seriesIndex of -1 or more.
        /// </summary>
        internal void ShiftPlotOrder(int seriesIndex)
        {
            if (this.plotOrder > seriesIndex)
            {
                this.plotOrder--;
            }
        }
        internal object[] XValueObjects
        {
            get
            {
                // Raw stored categories, without the sizing and formatting GetXValues applies.
                this.EnsureXValues();
                return this.xValues;
            }
        }

        internal ScaleRange ValueRange
        {
            get => this.valueRange;
            set
            {
                // Compares by reference, so assigning a new instance with equal bounds still
                // notifies.
                if ((object)value != this.valueRange) { this.valueRange = value; this.Chart.NotifyChange(ChartChangeTarget.Series, this, "ValuesMinMax", null, null); }
            }
        }
        internal ScaleRange XValueRange
        {
            get => this.xValueRange;
            set
            {
                if ((object)value != this.xValueRange) { this.xValueRange = value; this.Chart.NotifyChange(ChartChangeTarget.Series, this, "XValuesMinMax", null, null); }
            }
        }
        internal bool XValuesAreDates
        {
            get
            {
                return this.xValuesAreDates;
            }
            set
            {
                // Only a real change is stored and announced as AreAllXValuesDateTime.
                if (value != this.xValuesAreDates)
                {
                    this.xValuesAreDates = value;
                    this.Chart.NotifyChange(ChartChangeTarget.Series, this, "AreAllXValuesDateTime", null, null);
                }
            }
        }
        public ChartType SeriesChartType => this.chartType;

        /// <summary>
        /// Reads through chart, so it fails once Delete has cleared it.
        /// </summary>
        internal ChartSettings Chart => this.chart.Chart;
        #endregion

        #region Initialization.

        /// <summary>
        /// Sets a literal name and drops the name formula and name cell. The text is kept, because
        /// ClearNameFormula does not touch name.
        /// </summary>
        void SetNameCore(string value)
        {
            this.name = value;
            this.ClearNameFormula();
        }
        internal void SetXValues(object[] items)
        {
            // The literal array is stored first; clearing the formula afterwards removes only the
            // ranges and the link, so the new categories survive.
            this.SetXValueObjects(items);
            this.ClearXValuesFormula();
        }
        internal void SetValues(double?[] items)
        {
            // Updates the numbers and ValueRange first (and re-splits IsOfPie series), then
            // unbinds the values formula and its ranges.
            this.UpdateValueNumbers(items);
            this.ClearValuesFormula();
        }
        void SetBubbleSizesCore(double?[] items)
        {
            // Unlike the other setters, this stores the array as given, with no conversion.
            this.bubbleSizes = items;
            this.ClearBubbleSizesFormula();
        }
        internal void SetPlotOrder(int newPlotOrder)
        {
            // Stores the order as given, with no range check and no chart notification.
            this.plotOrder = newPlotOrder;
        }
        internal void ApplyChartType(ChartType? chartType = default, AxisGroup? axisGroup = default)
        {
            // Unlike the ChartType setter, this performs no validation and raises no notification.
            // A null axis group resets the series to Primary.
            this.chartType = (chartType == null) ? this.chart.Chart.ChartType : chartType.Value;
            this.chartTypeOverride = this.chartType;
            this.cachedModel = null; // Resets the cached model.

            this.axisGroup = axisGroup == null ? AxisGroup.Primary : axisGroup.Value;
            this.ApplyChartTypeDefaults();
        }

        internal void ApplySplit()
        {
            // Marks which points go to the second plot of an IsOfPie series, using the group's
            // split type (w) and threshold (x). It re-applies a dirty values formula first.
            this.LoadValues();

            var split = this.SplitSettings;
            // User placements under a custom split are left exactly as they are.
            if (split?.w == ChartSplitType.SplitByCustomSplit)
            {
                return; // No initialization for the user defined custom split.
            }

            // Every other split type recomputes the placement from scratch.
            foreach (var point in this.DataPoints)
            {
                point.SetInSecondPlot(false);
            }

            if (split != null && this.values != null)
            {
                switch (split.w)
                {
                    case ChartSplitType.SplitByCustomSplit:
                        break;
                    case ChartSplitType.SplitByPosition:
                        {
                            // SplitByPosition: the last x points go to the second plot. With 6
                            // values and x = 2 that is points 4 and 5; an x larger than the count
                            // moves all of them.
                            var start = this.values.Length - split.x;
                            if (start < 0)
                            {
                                start = 0;
                            }

                            for (var i = start; i < this.values.Length; i++)
                            {
                                this.DataPoints[i].SetInSecondPlot(true);
                            }
                            break;
                        }
                    case ChartSplitType.SplitByValue:
                        {
                            // SplitByValue: points whose value is below x move; null values stay
                            // in the first plot.
                            for (var j = 0; j < this.values.Length; j++)
                            {
                                double? value;
                                AnchorHelper.TryGetNumber((object)this.values[j], out value);

                                if (value.HasValue && value.Value < split.x)
                                {
                                    this.DataPoints[j].SetInSecondPlot(true);
                                }
                            }
                            break;
                        }
                    case ChartSplitType.SplitByPercentValue:
                        {
                            // SplitByPercentValue: each value's percentage of the sum of absolute
                            // values is compared with x. Values 50, 30, 15 and 5 total 100, so
                            // with x = 10 only the point holding 5 moves.
                            var total = 0d;
                            List<double> doubleList = new List<double>();

                            foreach (var item in this.values)
                            {
                                double? value;
                                AnchorHelper.TryGetNumber((object)item, out value);
                                if (value.HasValue)
                                {
                                    doubleList.Add(value.Value);
                                    value = System.Math.Abs(value.Value);

                                    total += value.Value;
                                }
                            }
                            for (var m = 0; m < doubleList.Count; m++)
                            {
                                if (doubleList[m] / total * 100.0 < split.x)
                                {
                                    this.DataPoints[m].SetInSecondPlot(true);
                                }
                            }

                            break;
                        }
                }
            }
        }

        private void ApplyChartTypeDefaults()
        {
            if (this.StoredFormat != null)
            {
                // When the chart's own type satisfies bg the series line is hidden. On
                // AnchorHelper.DrawsSeriesAsLines types XYScatter gets no line and the others get an automatic
                // line back if theirs was none.
                if (AnchorHelper.bg(this.DefaultChartType))
                {
                    this.StoredFormat.Line.Color.ColorType = SolidColorType.None;
                }
                else if (AnchorHelper.DrawsSeriesAsLines(this.chartType))
                {
                    var lineColor = this.StoredFormat.Line.Color as ColorFill;
                    if (this.chartType == ChartType.XYScatter)
                    {
                        lineColor.ColorType = SolidColorType.None;
                    }
                    else if (lineColor.ColorType == SolidColorType.None)
                    {
                        lineColor.ColorType = SolidColorType.Automatic;
                    }
                }
            }

            // Smoothing follows the new type every time the type is applied.
            this.isSmooth = AnchorHelper.IsSmoothByDefault(this.chartType);

            // Marker size 5, marker style None and no 3D effect are restored, and their
            // FormatState flags are cleared, before the switch below sets the type's own values.
            this.markerSize = 5;
            this.ResetSetting(FormatState.MarkerSize);
            this.markerStyle = MarkerStyle.None;
            this.ResetSetting(FormatState.MarkerStyle);
            this.has3DEffect = false;
            this.ResetSetting(FormatState.Has3DEffect);

            // Only the listed types change marker style, marker size, explosion or 3D effect. Any
            // other type keeps its previous explosion.
            switch (this.chartType)
            {
                case ChartType.LineMarkers:
                case ChartType.LineMarkersStacked:
                case ChartType.LineMarkersStacked100:
                    this.markerStyle = MarkerStyle.Circle;
                    break;
                case ChartType.Pie3D:
                case ChartType.Pie:
                case ChartType.PieOfPie:
                    this.explosion = 0;
                    break;
                case ChartType.PieExploded:
                    this.explosion = 25;
                    break;
                case ChartType.PieExploded3D:
                    this.explosion = 25;
                    break;
                case ChartType.XYScatter:
                case ChartType.XYScatterSmooth:
                case ChartType.XYScatterLines:
                    this.markerStyle = MarkerStyle.Circle;
                    break;
                case ChartType.XYScatterSmoothNoMarkers:
                case ChartType.XYScatterLinesNoMarkers:
                    this.markerStyle = MarkerStyle.None;
                    break;
                case ChartType.Doughnut:
                    this.explosion = 0;
                    break;
                case ChartType.DoughnutExploded:
                    this.explosion = 25;
                    break;
                case ChartType.RadarMarkers:
                    this.markerStyle = MarkerStyle.Automatic;
                    break;
                case ChartType.Bubble3DEffect:
                    this.has3DEffect = true;
                    break;
                case ChartType.StockHLC:
                case ChartType.StockOHLC:
                case ChartType.StockVHLC:
                case ChartType.StockVOHLC:
                    this.markerStyle = MarkerStyle.Dot;
                    this.markerSize = 3;
                    break;
                case ChartType.Sunburst:
                case ChartType.Treemap:
                    this.RebuildColorPoints();
                    break;
                case ChartType.Combo:
                    break;
            }

            // Labels that are on are reset to the defaults of the new type.
            if (this.HasDataLabels)
            {
                this.DataLabels.ResetToChartTypeDefaults();
            }
        }

        /// <summary>
        /// Recreates the multi-level labels for AnchorHelper.o types, rebuilds them when any exist,
        /// then assigns the per-point automatic colours. Those colours may be null, which clears
        /// them.
        /// </summary>
        public void RebuildColorPoints()
        {
            this.CreateMultiLevelData();
            if ((this.MultiLevelData != null) && (this.MultiLevelData.Labels != null) && (this.MultiLevelData.Labels.Count > 0))
            {
                this.MultiLevelData.Rebuild();
            }
            this.DataPoints.AutomaticColors = this.BuildPointColors();
        }

        private void CreateMultiLevelData()
        {
            // Only AnchorHelper.o types get a fresh instance; other types keep whatever instance
            // they already had.
            if (AnchorHelper.o(this.ChartType))
            {
                this.multiLevelData = new SeriesCategoryLabels(this);
            }
        }
        #endregion

        #region Series formula

        // SERIES(series_name,category_labels_formula,values_formula,plot_order[,size_formula])
        private string BuildSeriesFormula(bool explicitSheetName = false)
        {
            // Each argument is the bound reference text when there is one, otherwise a literal: a
            // quoted name, a {...} array from FormatArray, or empty when there is no data. With
            // name "Sales", no ranges, values 1 and 2 and plot order 1, the result is
            // SERIES("Sales",,{1,2},1).
            this.EnsureAllLoaded();
            var nameText = this.GetNameFormula(explicitSheetName); // series name
            var categoryText = this.GetXValuesFormula(explicitSheetName); // category labels
            var valuesText = this.GetValuesFormula(explicitSheetName); // series values
            var sizesText = this.GetBubbleSizesFormula(explicitSheetName); // bubble sizes
            var order = this.PlotOrder;

            string seriesName;
            // Without a name formula, a literal name is quoted as it is; a null name leaves the
            // argument empty.
            if (string.IsNullOrEmpty(nameText))
            {
                var currentName = this.Name;
                seriesName = (currentName == null) ? "" : $"\"{currentName}\"";
            }
            else
            {
                seriesName = nameText;
            }

            string categoryLabels;
            if (string.IsNullOrEmpty(categoryText))
            {
                // Literal categories are quoted when any of them is text; see FormatArray.
                categoryLabels = this.FormatArray<object>(this.xValues, true);
            }
            else
            {
                // A multi-area reference is wrapped in parentheses, for example
                // (Sheet1!$A$1:$A$3,Sheet1!$A$5:$A$6), so its commas are not read as argument
                // separators.
                categoryLabels = (this.xValueRanges != null) && (this.xValueRanges.Count > 1) ? $"({categoryText})" : categoryText;
            }

            string seriesValues;
            if (string.IsNullOrEmpty(valuesText))
            {
                seriesValues = this.FormatArray<double?>(this.values, false);
            }
            else
            {
                seriesValues = (this.valueRanges != null) && (this.valueRanges.Count > 1) ? $"({valuesText})" : valuesText;
            }

            string orderText = order.ToString();
            // AnchorHelper.au types get a fifth argument for bubble sizes. Without a size formula,
            // BubbleSizes supplies a literal array, with 1 for each non-null value when no sizes
            // are stored.
            if (AnchorHelper.au(this.chartType))
            {
                string sizeValues;
                if (string.IsNullOrEmpty(sizesText))
                {
                    sizeValues = this.FormatArray<double?>(this.BubbleSizes, false);
                }
                else
                {
                    sizeValues = (this.bubbleSizeRanges != null) && (this.bubbleSizeRanges.Count > 1) ? $"({sizesText})" : sizesText;
                }
                return string.Format(CultureInfo.InvariantCulture, "SERIES({0},{1},{2},{3},{4})", seriesName, categoryLabels, seriesValues, orderText, sizeValues);
            }
            return string.Format(CultureInfo.InvariantCulture, "SERIES({0},{1},{2},{3})", seriesName, categoryLabels, seriesValues, orderText);
        }
        private string FormatArray<T>(T[] items, bool quoteAll)
        {
            // Null or empty input gives "", which leaves the SERIES argument empty.
            if (items == null || items.Length == 0)
            {
                return "";
            }

            var list = new List<T>(items);

            // Only with quoteAll (categories) does one text item cause every non-null item to be
            // quoted. {"A", 2, null} gives {"A","2",#N/A}, while values {1.5, null} give
            // {1.5,#N/A}.
            var isString = quoteAll && list.Exists((item) => item is string);

            var sb = new StringBuilder();
            sb.Append("{");
            if (items.Length > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(",");
                    }
                    object item = items[i];
                    // A missing element is written as #N/A.
                    if (item == null)
                    {
                        sb.Append("#N/A");
                    }
                    else if (item is string)
                    {
                        sb.Append("\"");
                        sb.Append(item as string);
                        sb.Append("\"");
                    }
                    else if (isString)
                    {
                        sb.Append("\"");
                        sb.Append(item.ToString());
                        sb.Append("\"");
                    }
                    else
                    {
                        sb.Append(Convert.ToString(item, CultureInfo.InvariantCulture));
                    }
                }
            }
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Parses text as a SERIES call through SheetData.sp and hands each argument to the
        /// matching binder. The argument text is cut from the parsed character buffer (Parsed.l)
        /// using each node's start and end offsets (m and n, as Slice takes them). Non-bubble types
        /// need exactly 4 arguments and AnchorHelper.au types exactly 5; any other count throws
        /// InvalidFormulaException.
        /// </summary>
        private void ParseSeriesFormula(string formula, bool useR1C1 = false)
        {
            object parsed = null;

            try
            {
                parsed = this.SheetData.sp(formula, 0, 0, useR1C1, true);
            }
            catch (InvalidFormulaException ex)
            {
                // The engine's message is wrapped with the chart container's name.
                throw new InvalidFormulaException($"The formula on the chart \"{this.Chart.Container.Name}\" series is invalid! [{ex.Message}]");
            }

            if (parsed != null)
            {
                var target = (FormulaTarget)parsed;
                var args = target.Parsed.m.p; // function arguments
                var isBubble = AnchorHelper.au(this.chartType);
                if (isBubble && args.Count == 5 || !isBubble && args.Count == 4)
                {
                    // A name argument that is not a FormulaReference clears both the name and its
                    // formula.
                    if (args[0] is FormulaReference nameArg)
                    {
                        var nameText = this.Slice(target.Parsed.l, nameArg.m, nameArg.n);
                        this.SetNameFormulaReference(nameText, false);
                    }
                    else
                    {
                        this.SetNameFormulaReference(null, false);
                    }

                    // A category argument that is not a FormulaReference leaves the current
                    // categories as they are.
                    if (args[1] is FormulaReference categoryArg)
                    {
                        var categoryText = this.Slice(target.Parsed.l, categoryArg.m, categoryArg.n);
                        this.SetXValuesFormula(categoryText, false);
                        // An array constant ends up as literal categories (SetXValues unbinds the
                        // formula), so the chart gets the new values. A reference notifies with
                        // its formula text instead.
                        if (categoryArg is ArrayConstant)
                        {
                            this.Chart.NotifyChange(ChartChangeTarget.Series, this, "XValues", this.xValues, null);
                        }
                        else
                        {
                            this.Chart.NotifyChange(ChartChangeTarget.Series, this, "XValuesFormula", categoryText, null);
                        }
                    }

                    // The values argument is always applied, whatever its node kind.
                    var valuesArg = args[2];
                    var valuesText = this.Slice(target.Parsed.l, valuesArg.m, valuesArg.n);
                    this.SetValuesFormula(valuesText, false);

                    // The fourth argument must be a whole number ≥ 1, or ApplyPlotOrderNode
                    // throws.
                    var orderArg = args[3];
                    this.ApplyPlotOrderNode(orderArg);

                    if (isBubble)
                    {
                        var sizesArg = args[4];
                        var sizesText = this.Slice(target.Parsed.l, sizesArg.m, sizesArg.n);
                        this.SetBubbleSizesFormula(sizesText, false);
                    }
                }
                else
                {
                    throw new InvalidFormulaException(formula);
                }
            }
        }
        string Slice(char[] tokens, int startIndex, int endIndex)
        {
            // End index is exclusive: Slice(buffer, 2, 5) returns the three characters at offsets
            // 2, 3 and 4.
            return new string(tokens, startIndex, endIndex - startIndex);
        }
        #endregion

        /// <summary>
        /// Clears the formula and the literal name, unlike ClearNameFormula, which keeps the text.
        /// </summary>
        private void ClearName()
        {
            this.ClearNameFormula();
            this.name = null;
        }
        private void ClearNameFormula()
        {
            // Removes the name cell and the link but keeps the literal name, so a formula-derived
            // name stays as plain text.
            this.StoreNameCell(null);
            this.BindNameFormula(null);
            this.nameDirty = false;
        }
        private void ClearXValues()
        {
            this.ClearXValuesFormula();
            this.SetXValueObjects(null);
        }
        private void ClearXValuesFormula()
        {
            this.StoreXValueRanges(null);
            this.BindXValuesFormula(null);
            // Goes through the property, so clearing a set flag also reaches the chart through
            // Chart.b or Chart.d.
            this.XValuesDirty = false;
        }
        private void ClearValues()
        {
            this.ClearValuesFormula();
            this.SetValueObjects(null);
        }
        private void ClearValuesFormula()
        {
            this.StoreValueRanges(null);
            this.BindValuesFormula(null);
            this.ValuesDirty = false;
        }
        private void ClearBubbleSizes()
        {
            this.ClearBubbleSizesFormula();
            this.SetBubbleSizeObjects(null);
        }
        private void ClearBubbleSizesFormula()
        {
            this.StoreBubbleSizeRanges(null);
            this.BindBubbleSizesFormula(null);
            this.bubbleSizesDirty = false;
        }
        internal void SetNameFormulaReference(string formula, bool r1c1 = false)
        {
            // Empty text clears the name as well as the formula.
            if (string.IsNullOrEmpty(formula))
            {
                this.ClearName();
                return;
            }

            // If binding fails (null link or error formula), the previous literal name stays in
            // place.
            this.BindNameFormula(formula);
            // A formula that parsed is applied at once, so the name is correct before any change
            // event arrives.
            if (TryGetFormulaResult(this.nameFormula, out var target))
            {
                this.ApplyNameNode(target.Parsed.m);   // Synchronize the value.
            }
        }
        private void ApplyNameNode(FormulaReference node)
        {
            this.nameDirty = false;

            // A text node sets the name through the Name setter. That setter also unbinds the
            // formula just bound, so a formula such as ="Sales" ends up as a literal name with no
            // formula.
            if (node is TextNode2 text)
            {
                this.Name = text.a;
                return;
            }
            // A CellRef2 is resolved only while calculation is enabled; the first resolved cell
            // becomes the name cell. With calculation off, the name stays as it was.
            if (node is CellRef2 reference)
            {
                // If possible, apply evaluated value in series name
                if (this.SheetData.Workbook.EnableCalculation)
                {
                    var cells = this.SheetData.Evaluate(reference.ToString(), true) as List<CellReference>;
                    if (cells != null && cells.Count > 0)
                    {
                        this.SetNameCell(cells[0]);
                    }
                }
            }
            else
            {
                // Any other node must resolve to exactly one reference, or ArgumentException is
                // thrown.
                var cells = AnchorHelper.GetReferences(node, false);
                if (cells.Count != 1)
                {
                    throw new ArgumentException(ResourceStrings.ExceptionDrawingSeriesName2);
                }
                CellReference? cell = cells[0];
                this.SetNameCell(cell);
            }
        }
        void BindNameFormula(string expressionString)
        {
            // Empty or null text unbinds the current link, leaving the field null.
            if (!string.IsNullOrEmpty(expressionString))
            {
                this.nameFormula = this.BindFormula(this.nameFormula, expressionString, this.OnNameFormulaChanged, this.OnNameFormulaDirty);
            }
            else
            {
                this.nameFormula = this.BindFormula(this.nameFormula, null, this.OnNameFormulaChanged, this.OnNameFormulaDirty);
            }
        }

        internal void SetXValuesFormula(string formula, bool r1c1 = false)
        {
            // Only one leading '=' is removed.
            formula = this.StripFormulaPrefix(formula);

            // Empty text removes the ranges, the link and the literal categories.
            if (string.IsNullOrEmpty(formula))
            {
                this.ClearXValues();
                return;
            }

            // If binding fails, the previous categories stay in place.
            this.BindXValuesFormula(formula);
            if (TryGetFormulaResult(this.xValuesFormula, out var target))
            {
                this.ApplyXValuesNode(target.Parsed.m);   // Synchronize the value.
            }
        }
        void BindXValuesFormula(string expressionString)
        {
            this.xValuesFormula = this.BindFormula(this.xValuesFormula, expressionString, this.OnXValuesFormulaChanged, this.OnXValuesFormulaDirty);
        }
        private void ApplyXValuesNode(FormulaReference node)
        {
            // The flag goes through the property, so the chart sees it cleared before the
            // categories are reloaded.
            this.XValuesDirty = false;
            // An array constant becomes literal categories, a CellRef2 is evaluated, and any other
            // node becomes references through GetReferences(node, true) and is loaded as ranges.
            switch (node)
            {
                case ArrayConstant array:
                    this.ApplyXValuesArray(array);
                    break;
                case CellRef2 reference:
                    this.EvaluateXValues(reference);
                    break;
                default:
                    var cells = AnchorHelper.GetReferences(node, true);
                    this.SetXValueRanges(cells);
                    break;
            }
        }
        private void ApplyXValuesArray(ArrayConstant array)
        {
            // An empty array throws.
            if (array.Values == null || array.Values.Size == 0)
            {
                throw new ArgumentException(ResourceStrings.ExceptionDrawingEmptyArray2);
            }

            var items = new List<object>();
            // Only number and text elements are accepted; any other value type throws.
            foreach (CalcValue2 value in array.Values)
            {
                if (value.h == CellValueType.Number)
                {
                    items.Add(value.j);
                }
                else if (value.h == CellValueType.Text)
                {
                    items.Add(value.n);
                }
                else
                {
                    throw new ArgumentException(ResourceStrings.ExceptionDrawingInvalidArrayElement2);
                }
            }

            // SetXValues also unbinds the category formula, so an array constant ends up as
            // literal data.
            this.SetXValues(items.ToArray());
        }
        private void EvaluateXValues(CellRef2 reference)
        {
            // With calculation off the categories are left as they are.
            if (this.SheetData.Workbook.EnableCalculation)
            {
                var evaluatedValue = this.SheetData.Evaluate(reference.ToString(), true);

                // Evaluation can return cell references, which are stored and read as ranges, or
                // an array of values, which is stored without touching the formula.
                if (evaluatedValue is List<CellReference>)
                {
                    this.SetXValueRanges(evaluatedValue as List<CellReference>);
                }
                else if (evaluatedValue is Array)
                {
                    Array arr = evaluatedValue as Array;
                    List<object> items = new List<object>();
                    foreach (object item in arr)
                    {
                        items.Add(item);
                    }
                    this.SetXValueObjects(items.ToArray());
                }
            }
        }

        internal void SetValuesFormula(string formula, bool r1c1 = false)
        {
            // Only one leading '=' is removed.
            formula = this.StripFormulaPrefix(formula);

            if (string.IsNullOrEmpty(formula))
            {
                this.ClearValues();
                return;
            }

            this.BindValuesFormula(formula);
            if (TryGetFormulaResult(this.valuesFormula, out var target))
            {
                this.ApplyValuesNode(target.Parsed.m);   // Synchronize the value.
            }
        }
        private void BindValuesFormula(string expressionString)
        {
            this.valuesFormula = this.BindFormula(this.valuesFormula, expressionString, this.OnValuesFormulaChanged, this.OnValuesFormulaDirty);
        }
        private void ApplyValuesNode(FormulaReference node)
        {
            // Cleared through the property, so the chart and, for IsOfPie types, every data point
            // see the new state.
            this.ValuesDirty = false;
            switch (node)
            {
                case ArrayConstant array:
                    this.ApplyValuesArray(array);
                    break;
                // A sheet range token becomes one reference via SheetData.xz. SetValueRanges
                // validates it, so a two-dimensional block throws.
                case SheetRangeToken area:
                    {
                        var item = this.SheetData.xz(area.w, area.x, area.y, area.z, out var row, out var column);
                        this.SetValueRanges(new List<CellReference> { item });
                    }
                    break;
                case CellRef2 reference:
                    this.EvaluateValues(reference);
                    break;
                // Other nodes go through GetReferences(node, false). ValidateRanges rejects a null
                // list, references on different sheets and any reference with y > 1 and z > 1.
                default:
                    {
                        var cells = AnchorHelper.GetReferences(node, false);
                        this.SetValueRanges(cells);
                    }
                    break;
            }

            // AnchorHelper.o types rebuild labels and colours after every values change, whatever
            // the node kind.
            if (AnchorHelper.o(this.ChartType))
            {
                this.RebuildColorPoints();
            }
        }
        private void ApplyValuesArray(ArrayConstant array)
        {
            // An empty array throws.
            if (array.Values == null || array.Values.Size == 0)
            {
                throw new ArgumentException(ResourceStrings.ExceptionDrawingEmptyArray2);
            }

            var items = new List<double?>();
            // Element mapping: number → value, text → 0, #N/A → null (a gap), other errors → 0,
            // anything else throws. {1,"x",#N/A,#DIV/0!} gives 1, 0, null, 0.
            foreach (CalcValue2 value in array.Values)
            {
                if (value.h == CellValueType.Number)
                {
                    items.Add(value.j);
                }
                else if (value.h == CellValueType.Text)
                {
                    items.Add(0);
                }
                else if (value.h == CellValueType.Error)
                {
                    if (value.m == CalcError.NA)
                    {
                        items.Add(null);
                    }
                    else
                    {
                        items.Add(0);
                    }
                }
                else
                {
                    throw new ArgumentException(ResourceStrings.ExceptionDrawingInvalidArrayElement2);
                }
            }

            // SetValues unbinds the values formula, so an array constant ends up as literal
            // values.
            this.SetValues(items.ToArray());
        }
        private void EvaluateValues(CellRef2 reference)
        {
            if (this.SheetData.Workbook.EnableCalculation)
            {
                // With calculation off the values are left as they are.
                var evaluatedValue = this.SheetData.Evaluate(reference.ToString(), true);

                if (evaluatedValue is List<CellReference>)
                {
                    this.SetValueRanges(evaluatedValue as List<CellReference>);
                }
                else if (evaluatedValue is Array)
                {
                    Array arr = evaluatedValue as Array;
                    List<object> items = new List<object>();
                    foreach (object item in arr)
                    {
                        items.Add(item);
                    }
                    // An evaluated array is converted to numbers with the formula still bound,
                    // unlike the array-constant path.
                    this.SetValueObjects(items.ToArray());
                }
            }
        }

        internal void SetBubbleSizesFormula(string formula, bool r1c1 = false)
        {
            // Only one leading '=' is removed; empty text clears the ranges, the link and the
            // literal sizes.
            formula = this.StripFormulaPrefix(formula);

            if (string.IsNullOrEmpty(formula))
            {
                this.ClearBubbleSizes();
                return;
            }

            this.BindBubbleSizesFormula(formula);
            if (TryGetFormulaResult(this.bubbleSizesFormula, out var target))
            {
                this.ApplyBubbleSizesNode(target.Parsed.m);   // Synchronize the value.
            }
        }
        private void BindBubbleSizesFormula(string expressionString)
        {
            this.bubbleSizesFormula = this.BindFormula(this.bubbleSizesFormula, expressionString, this.OnBubbleSizesFormulaChanged, this.OnBubbleSizesFormulaDirty);
        }
        private void ApplyPlotOrderNode(FormulaReference node)
        {
            // Only a NumberNode2 holding a whole number ≥ 1 is accepted: 2 is used, while 1.5, 0
            // and any other node kind throw ArgumentException.
            var number = node as NumberNode2;
            if ((number != null) && ((number.a % 1) != 0))
            {
                throw new ArgumentException(ResourceStrings.ExceptionDrawingNotInteger2);
            }

            // The order goes through the PlotOrder setter rather than straight into the field.
            if (number != null)
            {
                int order = (int)number.a;
                if (order >= 1)
                {
                    this.PlotOrder = order;
                    return;
                }

                throw new ArgumentException(ResourceStrings.ExceptionDrawingNotInteger2);
            }
            throw new ArgumentException(ResourceStrings.ExceptionDrawingNotInteger2);
        }
        private void ApplyBubbleSizesNode(FormulaReference node)
        {
            // Cleared first, so re-applying happens once per dirty event.
            this.bubbleSizesDirty = false;
            // A single number must be whole; 2.5 throws.
            var number = node as NumberNode2;
            if ((number != null) && ((number.a % 1) != 0)) // Size value must be a whole number.
            {
                throw new ArgumentException(ResourceStrings.ExceptionDrawingNotInteger2);
            }

            if (number != null)
            {
                // A single size replaces the array through the BubbleSizes setter, which also
                // unbinds the formula that was just bound.
                this.BubbleSizes = new double?[1] { number.a };
                return;
            }
            switch (node)
            {
                case CellRef2 reference:
                    this.EvaluateBubbleSizes(reference);
                    break;
                case ArrayConstant array:
                    {
                        var grid = array.Values;
                        // From an array constant only the first row is read (grid[0, i].j for each
                        // index up to grid.po(1)); the sizes are stored with the formula still
                        // bound.
                        var sizes = new object[grid.po(1)];
                        for (var i = 0; i < sizes.Length; i++)
                        {
                            sizes[i] = grid[0, i].j;
                        }
                        this.SetBubbleSizeObjects(sizes);
                        break;
                    }
                // Other nodes become references, validated like value ranges.
                default:
                    {
                        var cells = AnchorHelper.GetReferences(node, false);
                        this.SetBubbleSizeRanges(cells);
                        break;
                    }
            }
        }
        private void EvaluateBubbleSizes(CellRef2 reference)
        {
            if (this.SheetData.Workbook.EnableCalculation)
            {
                // With calculation off the sizes are left as they are.
                var evaluatedValue = this.SheetData.Evaluate(reference.ToString(), true);

                if (evaluatedValue is List<CellReference>)
                {
                    this.SetBubbleSizeRanges(evaluatedValue as List<CellReference>);
                }
                else if (evaluatedValue is Array)
                {
                    Array arr = evaluatedValue as Array;
                    List<object> items = new List<object>();
                    foreach (object item in arr)
                    {
                        items.Add(item);
                    }
                    // Evaluated arrays are converted by SetBubbleSizeObjects, where anything
                    // non-numeric becomes 1.
                    this.SetBubbleSizeObjects(items.ToArray());
                }
            }
        }

        /// <summary>
        /// Removes a leading equal sign from the expression.
        /// If the expression doesn't have the equal sign, the expression is returned as it is.
        /// </summary>
        public string StripFormulaPrefix(string formula)
        {
            // Only one '=' is removed: "==A1" becomes "=A1". Null and empty text are returned
            // unchanged.
            if (!string.IsNullOrEmpty(formula) && formula.StartsWith("=", StringComparison.Ordinal))
            {
                formula = formula.Substring(1);
            }
            return formula;
        }

        private void SetNameCell(CellReference? cell)
        {
            // Stores the cell, then reads the name text from it.
            this.SetNameCellCore(cell);
        }
        private void SetXValueRanges(List<CellReference> ranges)
        {
            // For unlinked charts whose type fails AnchorHelper.e, categories are multi-level
            // exactly when the first range has y > 1 and z > 1. That is the same shape
            // ValidateRanges rejects for values.
            if (!AnchorHelper.e(this.ChartType) && this.Chart.LinkedTable == null)
            {
                this.IsMultiLevel = ranges?.Count > 0 && ranges[0].y > 1 && ranges[0].z > 1;
            }

            // Pivots with several row fields become multi-level as soon as any row label frame has
            // more than one subtotal index or a non-zero Position. This path only ever sets the
            // flag to true.
            if (this.Chart.LinkedTable != null && this.Chart.LinkedTable.rowAxis.Count > 1)
            {
                foreach (var subtotal in this.Chart.LinkedTable.RowLabels)
                {
                    if (subtotal.SubtotalIndexes.Count > 1 || subtotal.Position > 0)
                    {
                        this.IsMultiLevel = true;
                        break;
                    }
                }
            }
            // The flag is decided before the ranges are read, because ReloadXValues picks the
            // multi-level reader from it.
            this.SetXValueRangesCore(ranges);
        }
        private void SetValueRanges(List<CellReference> ranges)
        {
            // Throws before anything is stored, so invalid ranges leave the old data untouched.
            this.ValidateRanges(ranges);
            this.SetValueRangesCore(ranges);
        }
        private void SetBubbleSizeRanges(List<CellReference> ranges)
        {
            // Same validation as value ranges.
            this.ValidateRanges(ranges);
            this.SetBubbleSizeRangesCore(ranges);
        }
        private void SetNameCellCore(CellReference? cell)
        {
            // The cell must be stored before ResolveName runs; ResolveName reads the cell it is
            // given.
            this.StoreNameCell(cell);
            this.ResolveName(cell);
        }
        private void SetXValueRangesCore(List<CellReference> ranges)
        {
            // The ranges are stored first, then read, so the readers can reach them through the
            // fields.
            this.StoreXValueRanges(ranges);
            this.ReloadXValues(ranges);
        }
        private void SetValueRangesCore(List<CellReference> ranges)
        {
            this.StoreValueRanges(ranges);
            this.ReloadValues(ranges);
        }
        private void SetBubbleSizeRangesCore(List<CellReference> ranges)
        {
            this.StoreBubbleSizeRanges(ranges);
            this.ReloadBubbleSizes(ranges);
        }
        private void StoreNameCell(CellReference? cell)
        {
            this.nameCell = cell;
        }
        private void StoreXValueRanges(List<CellReference> ranges)
        {
            // An empty list is stored as null, so the emptiness checks elsewhere only need to test
            // for null.
            if ((ranges == null) || (ranges.Count == 0))
            {
                this.xValueRanges = null;
                return;
            }
            this.xValueRanges = ranges;
        }
        private void StoreValueRanges(List<CellReference> ranges)
        {
            if ((ranges == null) || (ranges.Count == 0))
            {
                this.valueRanges = null;
                return;
            }
            this.valueRanges = ranges;
        }
        private void StoreBubbleSizeRanges(List<CellReference> ranges)
        {
            if ((ranges == null) || (ranges.Count == 0))
            {
                this.bubbleSizeRanges = null;
                return;
            }
            this.bubbleSizeRanges = ranges;
        }
        List<object> ReadXValueObjects(List<CellReference> ranges)
        {
            // Range reading is replaced by the pivot frames whenever the chart is linked to a pivot table.
            if (this.Chart.LinkedTable != null)
            {
                // Pivot-linked charts ignore the plain cell read and take the labels from the
                // pivot frames on the sheet of the first range.
                var sheet = this.SheetData.ahk(ranges[0]);
                return this.ReadPivotCategories(sheet);
            }

            return this.ReadCellValues(ranges);
        }
        List<object> ReadCellValues(List<CellReference> ranges)
        {
            List<object> result = new List<object>();
            var dataList = new List<object[,]>();

            // With SkipBlanks on, value ranges that IsRangeHidden reports hidden make this return
            // an empty list. Otherwise the blocks are read with blank skipping.
            if (this.SkipBlanks)
            {
                if (!this.HasEmptyValueRanges)
                {
                    dataList = AnchorHelper.ReadValues(this.SheetData, ranges, true);
                }
            }
            else
            {
                // With SkipBlanks off every cell is read.
                dataList = AnchorHelper.ReadValues(this.SheetData, ranges, false);
            }

            // Blocks are flattened in range order with the first dimension outermost: a 2×2 block
            // [[a,b],[c,d]] followed by [e] gives a, b, c, d, e. A null block contributes nothing.
            foreach (var data in dataList)
            {
                if (data != null)
                {
                    object[,] block = data;
                    var upperBound = block.GetUpperBound(0);
                    var upperBound2 = block.GetUpperBound(1);
                    for (var i = block.GetLowerBound(0); i <= upperBound; i++)
                    {
                        for (var j = block.GetLowerBound(1); j <= upperBound2; j++)
                        {
                            var item = block[i, j];
                            result.Add(item);
                        }
                    }
                }
            }

            return result;
        }
        List<object> ReadPivotValues(List<CellReference> ranges)
        {
            var result = new List<object>();
            // Builds one entry per category index from 0 to pivotLastIndex. With pivotLastIndex 2
            // and values at 0 and 2, the result is [v0, 0, v2].
            for (int i = 0; i <= this.pivotLastIndex; i++)
            {
                object value;
                if (this.pivotValues.TryGetValue(i, out value))
                {
                    result.Add(value);
                }
                else
                {
                    result.Add(0);
                }
            }
            return result;
        }

        internal void ComputeBins()
        {
            // Re-applies a dirty values formula so the span below reflects the current data.
            this.LoadValues();
            // Automatic: the width comes from GetAutomaticBinWidth and the count is ceil(span /
            // width). A span of 0..10 with width 3.5 gives 3 bins.
            if (this.binsType == BinsType.BinsTypeAutomatic)
            {
                this.binWidth = this.GetAutomaticBinWidth();
                this.binCount = (long)Math.Ceiling((this.valueRange.Max - this.valueRange.Min) / this.binWidth);
            }
            else if (this.binsType == BinsType.BinsTypeCategorical)
            {
                // Categorical: one bin per value, with width span / value count.
                this.binCount = this.values.Length;
                this.binWidth = (this.valueRange.Max - this.valueRange.Min) / this.values.Length;
            }
            else if (this.binsType == BinsType.BinsTypeBinCount)
            {
                // BinCount keeps the stored count and derives width = span / count.
                this.binWidth = (this.valueRange.Max - this.valueRange.Min) / this.binCount;
            }
            else if (this.binsType == BinsType.BinsTypeBinSize)
            {
                // BinSize keeps the stored width and derives count = ceil(span / width): 0..10
                // with width 3 gives 4.
                this.binCount = (long)Math.Ceiling((this.valueRange.Max - this.valueRange.Min) / this.binWidth);
            }

            this.binStart = this.GetAverage() + 3 * this.GetStandardDeviation();
            this.binEnd = this.GetAverage() - 3 * this.GetStandardDeviation();
        }

        /// <summary>
        /// Same rules as ComputeBins, but the count is returned and stored only in the BinCount
        /// case. The automatic case also caches the width it computes in binWidth. Any other bin
        /// type gives 0.
        /// </summary>
        private long GetBinCountCore()
        {
            this.LoadValues();
            if (this.binsType == BinsType.BinsTypeAutomatic)
            {
                this.binWidth = this.GetAutomaticBinWidth();
                return (long)System.Math.Ceiling((this.valueRange.Max - this.valueRange.Min) / this.binWidth);
            }
            else if (this.binsType == BinsType.BinsTypeCategorical)
            {
                return this.values.Length;
            }
            else if (this.binsType == BinsType.BinsTypeBinCount)
            {
                return this.binCount;
            }
            else if (this.binsType == BinsType.BinsTypeBinSize)
            {
                return (long)Math.Ceiling((this.valueRange.Max - this.valueRange.Min) / this.binWidth);
            }
            else
            {
                return 0;
            }
        }
        private double GetBinStartCore()
        {
            // The stored start is used only while hasBinStart is true.
            if (this.hasBinStart)
            {
                return this.binStart;
            }
            else
            {
                return this.GetAverage() + 3 * this.GetStandardDeviation();
            }
        }
        private double GetBinEndCore()
        {
            if (this.hasBinEnd)
            {
                return this.binEnd;
            }
            else
            {
                return this.GetAverage() - 3 * this.GetStandardDeviation();
            }
        }
        private double GetBinWidthCore()
        {
            // Re-applies a dirty values formula first.
            this.LoadValues();
            if (this.binsType == BinsType.BinsTypeBinSize)
            {
                return this.binWidth;
            }
            else if (this.binsType == BinsType.BinsTypeAutomatic)
            {
                return this.GetAutomaticBinWidth();
            }
            else if (this.binsType == BinsType.BinsTypeCategorical)
            {
                // Categorical: span / number of values; 0..12 with 4 values gives 3.
                return (this.valueRange.Max - this.valueRange.Min) / this.values.Length;
            }
            else if (this.binsType == BinsType.BinsTypeBinCount)
            {
                // BinCount: span / stored count; 0..12 with 6 bins gives 2.
                return (this.valueRange.Max - this.valueRange.Min) / this.binCount;
            }
            else
            {
                return 0;
            }
        }
        private double GetAutomaticBinWidth()
        {
            // The width is 3.5 × the sample standard deviation divided by the cube root of
            // values.Length, rounded to two significant digits. With SD 1.3 and 27 values: 3.5 ×
            // 1.3 / 3 ≈ 1.517, which becomes 1.5.
            this.LoadValues();
            double width = 0;
            // The cube root and the statistics go through the calculation engine, so with
            // calculation disabled the width is 0.
            if (!this.SheetData.Workbook.EnableCalculation)
            {
                return width;
            }
            if (this.values != null)
            {
                double stDev = this.GetStandardDeviation();
                // values.Length counts gaps as well as numbers.
                var powerFormula = "POWER(" + this.values.Length.ToString() + ", 1 / 3)";
                double root = System.Convert.ToDouble(this.SheetData.Evaluate(powerFormula, true));
                width = 3.5 * stDev / root;
            }
            return RoundToSignificant(width, 2);
        }
        private static double RoundToSignificant(double number, int digits)
        {
            // Zero, NaN and infinities are returned unchanged; Log10 would not give a usable
            // exponent for them.
            if (number == 0.0 || double.IsNaN(number) || double.IsInfinity(number))
            {
                return number;
            }
            // scale = 10^(floor(log10|x|) + 1 − digits). For 1234.5 with 2 digits that is 10^(3 +
            // 1 − 2) = 100.
            double scale = System.Math.Pow(10.0, System.Math.Floor(System.Math.Log10(System.Math.Abs(number))) + 1 - digits);
            // 1234.5 / 100 = 12.345 rounds to 12, giving 1200. Midpoints round away from zero, so
            // 1250 gives 1300.
            return System.Math.Round(number / scale, 0, System.MidpointRounding.AwayFromZero) * scale;
        }
        private double GetStandardDeviation()
        {
            if (!this.SheetData.Workbook.EnableCalculation)
            {
                return 0;
            }
            // Sample deviation needs at least two numbers, so a single number or none (blanks and
            // #N/A gaps are not numbers) yields 0 instead of an engine error.
            if (this.values == null || this.values.Count(v => v.HasValue) <= 1)
            {
                return 0;
            }
            // The values are passed as an array literal from GetValuesArrayText, so gaps are left
            // out of the calculation.
            string expression = "STDEV.S(" + this.GetValuesArrayText().ToString() + ")";
            return System.Convert.ToDouble(this.SheetData.Evaluate(expression, true));
        }
        private double GetAverage()
        {
            if (!this.SheetData.Workbook.EnableCalculation)
            {
                return 0;
            }
            // Average of the same array literal; a series with no numbers yields 0 instead of an
            // engine error.
            if (this.values == null || !this.values.Any(v => v.HasValue))
            {
                return 0;
            }
            // The same literal as the deviation, so both statistics cover the same numbers.
            string expression = "AVERAGE(" + this.GetValuesArrayText().ToString() + ")";
            return System.Convert.ToDouble(this.SheetData.Evaluate(expression, true));
        }

        public string GetValuesArrayText()
        {
            // Re-applies a dirty values formula first.
            this.LoadValues();
            System.Text.StringBuilder sb = new System.Text.StringBuilder("{");
            // Null values are skipped, not written as zero: 1.5, null, 3 give {1.5,3}.
            foreach (double? v in this.values ?? new double?[0])
            {
                if (v == null)
                {
                    continue;
                }
                sb.Append(v.Value.ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
            }
            // Drops the trailing comma. With no numbers the result is {}.
            if (sb.Length > 1)
            {
                sb = sb.Remove(sb.Length - 1, 1);
            }
            sb.Append("}");
            return sb.ToString();
        }

        private List<object> ReadMultiLevelXValues(List<CellReference> ranges)
        {
            // Each category becomes an object[] of its level labels. Only the first range is read,
            // and pivot-linked charts use the pivot labels instead.
            var ret = new List<object>();

            var sheet = this.SheetData.ahk(ranges[0]);
            if (this.Chart.LinkedTable != null)
            {
                ret = this.ReadPivotCategories(sheet);
                return ret;
            }

            // A block that cannot be read gives an empty list.
            var grid = AnchorHelper.ReadValueBlock(this.SheetData, ranges[0], this.SkipBlanks);
            if (grid == null)
            {
                return ret;
            }

            var length = grid.GetLength(0);
            var length2 = grid.GetLength(1);
            // PlotBy Columns: one category per row of the block, holding that row's cells across
            // the columns. Otherwise one category per column, holding its cells down the rows.
            if (this.chart.PlotBy == RowCol.Columns)
            {
                for (int i = 0; i < length; i++) // for rows
                {
                    List<object> list = new List<object>();
                    for (int j = 0; j < length2; j++) // for columns
                    {
                        list.Add(grid.GetValue(i, j));
                    }
                    ret.Add(list.ToArray());
                }
            }
            else
            {
                for (int i = 0; i < length2; i++) // for columns
                {
                    List<object> list = new List<object>();
                    for (int j = 0; j < length; j++) // for rows
                    {
                        list.Add(grid.GetValue(j, i));
                    }
                    ret.Add(list.ToArray());
                }
            }
            return ret;
        }

        private List<object> ReadPivotCategories(IDrawingHost sheet)
        {
            // Walks the pivot's row-label frames whose SortMode is Index and builds one
            // space-joined label per category. Frames (0 "East"), (1 "Q1"), (1 "Q2") give "East
            // Q1" and "East Q2". NameCell must already be set, because the value column is taken
            // from it.
            var ret = new List<object>();
            var pivot = this.Chart.LinkedTable;
            // pivotCategoryLevels and pivotValues are rebuilt from scratch on every call.
            this.pivotCategoryLevels = new List<Dictionary<int, string>>(pivot.rowAxis.Count);
            this.pivotValues = new Dictionary<int, object>();
            // Label rows are read from TopRow + RowLabelWidth, counted per frame index, and columns
            // from LeftCol offset by RowGroupIndex for each level.
            int frameStart = pivot.TopRow + pivot.RowLabelWidth;
            int frameStart2 = pivot.LeftCol;
            this.pivotLastIndex = 0;

            // prevIndex is the deepest level written for the current category; a frame at that
            // level or above starts a new category.
            var prevIndex = -1;
            // Current label for each row level; a new frame overwrites its own level and keeps the
            // labels of the levels above it.
            string[] array = new string[pivot.rowAxis.Count];
            for (var frameIndex = 0; frameIndex < pivot.RowLabels.Count; frameIndex++)
            {
                var frame = pivot.RowLabels[frameIndex];
                if (frame.SortMode == PivotSummaryFunction.Index)
                {
                    Dictionary<int, string> indices = null;
                    // The per-level dictionary is created the first time a Position is seen.
                    if (this.pivotCategoryLevels.Count <= frame.Position)
                    {
                        indices = new Dictionary<int, string>();
                        this.pivotCategoryLevels.Add(indices);
                    }
                    else
                    {
                        indices = this.pivotCategoryLevels[frame.Position];
                    }
                    // A frame at or above the previous level closes the category: levels
                    // 0..prevIndex are joined with spaces and the category index advances.
                    if (prevIndex >= frame.Position)
                    {
                        ret.Add(string.Join(" ", array, 0, prevIndex + 1));
                        this.pivotLastIndex++;
                    }
                    prevIndex = frame.Position;
                    string value;
                    // Without row fields the only category is the localized subtotal-sum label.
                    if (pivot.rowAxis.Count == 0)
                    {
                        value = ResourceStrings.OutlineSubtotalSum((CultureInfo)(this.SheetData.aaj.Culture));
                        indices.Add(0, value);
                        ret.Add(value);
                    }
                    else
                    {
                        // Labels are read on the sheet from row TopRow + RowLabelWidth + frame
                        // index, in the column RowGroupIndex gives for the level.
                        value = this.GetCellText(sheet, frameStart + frameIndex, frameStart2 + pivot.RowGroupIndex[frame.Position]);
                        indices.Add(this.pivotLastIndex, value);
                        array[frame.Position] = value;
                    }
                    // A frame with several subtotal indexes also fills the next
                    // SubtotalIndexes.Count − 1 levels from its own row.
                    for (var j = frame.Position + 1; j < frame.SubtotalIndexes.Count + frame.Position; j++)
                    {
                        var text = this.GetCellText(sheet, frameStart + frameIndex, frameStart2 + pivot.RowGroupIndex[j]);
                        if (this.pivotCategoryLevels.Count <= j)
                        {
                            indices = new Dictionary<int, string>();
                            this.pivotCategoryLevels.Add(indices);
                        }
                        else
                        {
                            indices = this.pivotCategoryLevels[j];
                        }
                        prevIndex = j;
                        indices.Add(this.pivotLastIndex, text);
                        array[j] = text;
                    }

                    // The value for the category is the cell in the frame's row (offset by the
                    // first category range's m) and the name cell's column.
                    var rowContent = sheet.iv(frameIndex + this.XValueRanges[0].m, this.NameCell.Value.n, true, true);
                    object previous = null;
                    // A later frame of the same category replaces the earlier value; a null cell
                    // leaves no entry, so readers use 0 for it.
                    if (this.pivotValues.TryGetValue(this.pivotLastIndex, out previous))
                    {
                        this.pivotValues.Remove(this.pivotLastIndex);
                    }
                    if (rowContent != null)
                    {
                        this.pivotValues.Add(this.pivotLastIndex, rowContent);
                    }
                }
            }

            // The last open category has not been emitted yet, so it is joined and added here.
            if (this.pivotLastIndex + 1 > ret.Count)
            {
                ret.Add(string.Join(" ", array, 0, prevIndex + 1));
            }
            return ret;
        }
        private string GetCellText(IDrawingHost sheet, int row, int column)
        {
            // Dates are formatted with the workbook culture's short date pattern; everything else
            // uses the sheet's displayed text.
            var value = sheet.iv(row, column, true, true);
            if (value is DateTime)
            {
                return this.FormatDateValue(value);
            }
            else
            {
                return sheet.GetCellText(row, column, true);
            }
        }
        private string FormatDateValue(object value)
        {
            // The value must be a DateTime, or the cast throws; every caller checks the type
            // first.
            return ((DateTime)value).ToString(this.GetCulture().ch.DateTimeFormat.ShortDatePattern, this.GetCulture().ch);
        }

        internal List<CellFormat4> GetBubbleCells(List<CellReference> ranges)
        {
            var ret = new List<CellFormat4>();

            // Returns the cell formats (CellFormat4) of the ranges, with blank skipping following
            // SkipBlanks, flattened in the same nested order as ReadCellValues. Callers index them
            // with the same positions as the category or value list.
            var dataList = AnchorHelper.ReadFormats(this.SheetData, ranges, this.SkipBlanks);

            foreach (var block in dataList)
            {
                if (block != null)
                {
                    CellFormat4[,] styles = block;
                    var upperBound = styles.GetUpperBound(0);
                    var upperBound2 = styles.GetUpperBound(1);
                    for (var i = styles.GetLowerBound(0); i <= upperBound; i++)
                    {
                        for (var j = styles.GetLowerBound(1); j <= upperBound2; j++)
                        {
                            ret.Add(styles[i, j]);
                        }
                    }
                }
            }

            return ret;
        }

        public FormulaLink BindFormula(FormulaLink oldLink, string formula, EventHandler changedHandler, EventHandler dirtyHandler)
        {
            // Dispose old handlers.
            if (oldLink != null)
            {
                // The old link is released through SheetData.ahp and loses both handlers, so it no
                // longer calls back into this series.
                this.SheetData.ahp(oldLink);
                oldLink.l -= changedHandler;
                oldLink.m -= dirtyHandler;
            }

            // Null or empty text, or no sheet, returns null, which callers treat as no formula.
            if (!string.IsNullOrEmpty(formula) && (this.SheetData != null))
            {
                FormulaLink ret;
                try
                {
                    ret = this.SheetData.aho(formula, 0, 0, false, false);
                    // Handlers are attached only to a link that parsed without error, so error
                    // formulas never raise change or dirty events here.
                    if (ret != null && !ret.Formula.IsError)
                    {
                        ret.l += changedHandler;
                        ret.m += dirtyHandler;
                    }
                }
                catch (InvalidFormulaException ex)
                {
                    // With InvalidFormulaMode Throw the exception propagates. Any other mode logs
                    // a warning and returns null; in DiscardFormulaOnly mode the loaders then fall
                    // back to the cached data.
                    if ((this.SheetData != null) && (this.InvalidFormulaMode == InvalidFormulaHandling.Throw))
                    {
                        throw;
                    }
                    logger.LogWarning(ex, "Catch InvalidFormulaException in chart series formula[{Formula}], handling[{Handling}]", formula, this.InvalidFormulaMode);
                    ret = null;
                }

                return ret;
            }
            return null;
        }
        #region Utility methods.

        /// <summary>
        /// Gets the parsed formula of the specified formula link.
        /// </summary>
        internal static bool TryGetFormulaResult(FormulaLink link, out FormulaTarget result)
        {
            result = null;
            // A missing link, a missing formula or an error formula gives false.
            if (link == null || link.Formula == null || link.Formula.IsError)
            {
                return false;
            }
            // The cast throws if the formula is some other FormulaBase.
            result = (FormulaTarget)link.Formula;
            return true;
        }

        #endregion

        #region Event handlers registered at initialization.

        private void OnNameFormulaChanged(object sender, EventArgs e)
        {
            // Attached as the changed handler. It re-applies the name at once, unlike the dirty
            // handler, which defers to EnsureName. Pivot-linked charts ignore it.
            if (this.Chart.LinkedTable != null)
            {
                return;
            }

            if (!TryGetFormulaResult(this.nameFormula, out var target))
            {
                return;
            }

            // The node is taken from the link's current parse, so it reflects the formula after
            // the change.
            this.ApplyNameNode(target.Parsed.m);
        }
        private void OnNameFormulaDirty(object sender, EventArgs e)
        {
            if (this.Chart.LinkedTable != null)
            {
                return;
            }
            // Only raises the flag; EnsureName re-applies the formula on the next read.
            this.nameDirty = true;
        }

        private void OnXValuesFormulaChanged(object sender, EventArgs e)
        {
            if (this.Chart.LinkedTable != null)
            {
                return;
            }

            if (!TryGetFormulaResult(this.xValuesFormula, out var target))
            {
                return;
            }

            this.ApplyXValuesNode(target.Parsed.m);
        }

        private void OnXValuesFormulaDirty(object sender, EventArgs e)
        {
            if (this.Chart.LinkedTable != null)
            {
                return;
            }
            // Goes through the property so the chart learns of the pending change.
            this.XValuesDirty = true;
        }
        public bool XValuesDirty
        {
            get
            {
                return this.xValuesDirty;
            }
            set
            {
                // Only a change is forwarded: to Chart.b for the primary axis group and to Chart.d
                // for the secondary.
                if (this.xValuesDirty != value)
                {
                    this.xValuesDirty = value;
                    if (this.AxisGroup == AxisGroup.Primary)
                    {
                        this.Chart.b(value);
                    }
                    else
                    {
                        this.Chart.d(value);
                    }
                }
            }
        }

        private void OnValuesFormulaChanged(object sender, EventArgs e)
        {
            if (this.Chart.LinkedTable != null)
            {
                return;
            }

            if (!TryGetFormulaResult(this.valuesFormula, out var target))
            {
                return;
            }

            this.ApplyValuesNode(target.Parsed.m);
        }
        private void OnValuesFormulaDirty(object sender, EventArgs e)
        {
            if (this.Chart.LinkedTable != null)
            {
                return;
            }
            this.ValuesDirty = true;
        }
        public bool ValuesDirty
        {
            get
            {
                return this.valuesDirty;
            }
            set
            {
                if (this.valuesDirty != value)
                {
                    // Only a change is stored and forwarded.
                    this.valuesDirty = value;

                    // AnchorHelper.IsOfPie types also mark every data point with the new state.
                    if (AnchorHelper.IsOfPie(this.SeriesChartType))
                    {
                        for (var i = 0; i < this.DataPoints.PointCount; i++)
                        {
                            this.DataPoints[i].SetValuesDirty(value);
                        }
                    }

                    // Forwarded to Chart.a for the primary axis group and Chart.c for the
                    // secondary.
                    if (this.AxisGroup == AxisGroup.Primary)
                    {
                        this.Chart.a(value);
                    }
                    else
                    {
                        this.Chart.c(value);
                    }
                }
            }
        }

        private void OnBubbleSizesFormulaChanged(object sender, EventArgs e)
        {
            if (this.Chart.LinkedTable != null)
            {
                return;
            }

            if (!TryGetFormulaResult(this.bubbleSizesFormula, out var target))
            {
                return;
            }

            this.ApplyBubbleSizesNode(target.Parsed.m);
        }
        private void OnBubbleSizesFormulaDirty(object sender, EventArgs e)
        {
            if (this.Chart.LinkedTable != null)
            {
                return;
            }

            // Unlike categories and values, the bubble-size flag does not notify the chart.
            this.bubbleSizesDirty = true;
        }

        private void ResolveName(CellReference? cell)
        {
            // Reads the name text only for a cell with ab unset and a name formula that is a cell
            // reference, and only when its sheet is found. In every other case the name becomes
            // null. This path reads nameFormula, so it expects a bound link.
            if (cell != null && !cell.Value.ab && !this.nameFormula.Formula.IsNotCellReference)
            {
                var sheet = this.SheetData.ahk(cell.Value);

                if (sheet != null)
                {
                    var range = cell.Value;
                    // Starts empty so the loop can append cell texts.
                    this.name = "";
                    int i;

                    // Normal charts join the displayed text of every cell in the range without a
                    // separator, row by row: "Q1" and "Sales" side by side give "Q1Sales".
                    if (this.Chart.LinkedTable == null)
                    {
                        for (i = range.m; i <= range.o; i++)
                        {
                            for (var j = range.n; j <= range.p; j++)
                            {
                                this.name += sheet.GetCellText(i, j, true);
                            }
                        }
                    }
                    else
                    {
                        var list = new List<string>();
                        for (i = this.Chart.LinkedTable.TopRow + this.Chart.LinkedTable.PageSpan; i <= range.o; i++)
                        {
                            var text = this.GetCellText(sheet, i, range.n);
                            if (!string.IsNullOrEmpty(text))
                            {
                                list.Add(text);
                            }
                        }
                        // This branch joins the non-empty cell texts in the name column with " -
                        // ", and falls back to the localized subtotal name when the table has no data fields.
                        this.name = string.Join(" - ", list);

                        if (this.Chart.LinkedTable.dataFields.Count == 0)
                        {
                            this.name = ResourceStrings.OutlineSubtotalSum((CultureInfo)(this.SheetData.aaj.Culture));
                        }
                    }

                    return;
                }

                this.name = null;
            }

            this.name = null;
        }

        private void ReloadXValues(List<CellReference> ranges)
        {
            if ((ranges != null) && (ranges.Count > 0))
            {
                List<object> objects;
                // Multi-level categories are read as one object[] per category; flat ones as a
                // plain list.
                if (this.IsMultiLevel)
                {
                    objects = this.ReadMultiLevelXValues(ranges);
                }
                else
                {
                    objects = this.ReadXValueObjects(ranges);
                }
                // SetXValueObjects also recomputes XValueRange and the date flag.
                this.SetXValueObjects(objects.ToArray());
                return;
            }
            // No ranges means no categories.
            this.SetXValueObjects(null);
        }
        private void ReloadValues(List<CellReference> dataRanges)
        {
            if ((dataRanges != null) && (dataRanges.Count > 0))
            {
                List<object> objs = null;
                // Pivot-linked charts take the values collected by ReadPivotCategories instead of
                // reading cells.
                if (this.Chart.LinkedTable != null)
                {
                    objs = this.ReadPivotValues(dataRanges);
                }
                else
                {
                    objs = this.ReadCellValues(dataRanges);
                }

                // Converted to numbers; ValueRange is recomputed and IsOfPie series re-split.
                this.SetValueObjects(objs.ToArray());
                return;
            }

            this.SetValueObjects(null);
        }
        private void ReloadBubbleSizes(List<CellReference> dataRanges)
        {
            if ((dataRanges != null) && (dataRanges.Count > 0))
            {
                // Bubble sizes are always read from cells, even for pivot-linked charts.
                List<object> objs = this.ReadCellValues(dataRanges);
                this.SetBubbleSizeObjects(objs.ToArray());
                return;
            }
            this.SetBubbleSizeObjects(null);
        }

        private void SetValueObjects(object[] array)
        {
            // The converted array is used whatever TryGetNumbers returns, so partially numeric
            // input still replaces the values.
            AnchorHelper.TryGetNumbers(array, out var numbers);
            this.UpdateValueNumbers(numbers);
        }

        public void UpdateValueNumbers(double?[] numbers)
        {
            // Stores the numbers without touching the values formula (unlike SetValues), so
            // reloads from bound cells keep their binding.
            this.values = numbers;

            // Only non-null numbers count: [3, null, -2] gives Min −2 and Max 3.
            double min = double.MaxValue, max = double.MinValue;
            if (numbers != null)
            {
                foreach (var v in numbers)
                {
                    if (v != null)
                    {
                        if (v < min) min = (double)v;
                        if (v > max) max = (double)v;
                    }
                }
            }

            // With no numbers at all the range falls back to 0..1.
            this.ValueRange = new ScaleRange
            {
                Min = min == double.MaxValue ? 0 : min,
                Max = max == double.MinValue ? 1 : max,
            };

            // AnchorHelper.IsOfPie series re-evaluate their split whenever the numbers change.
            if (AnchorHelper.IsOfPie(this.SeriesChartType))
            {
                // Split placement depends on the values, so IsOfPie series re-split whenever the
                // numbers change.
                this.ApplySplit();
            }
        }
        private void SetBubbleSizeObjects(object[] array)
        {
            // Null clears the sizes; GetBubbleSizes then derives 1 for each non-null value.
            if (array == null)
            {
                this.bubbleSizes = null;
                return;
            }

            var sizes = new List<double?>();
            foreach (var item in array)
            {
                // A size that AnchorHelper.TryGetNumber cannot convert becomes 1 rather than a gap.
                if (AnchorHelper.TryGetNumber(item, out var size)) sizes.Add(size);
                else sizes.Add(1);
            }
            this.bubbleSizes = sizes.ToArray();
        }
        private void SetXValueObjects(object[] array)
        {
            // An empty array is stored as null, so readers test only for null.
            if ((array == null) || (array.Length == 0))
            {
                this.xValues = null;
            }
            else
            {
                this.xValues = array;
            }

            // The range follows the numbers only when every non-empty item is numeric: [2, 8, "",
            // 5] gives 2..8. A non-empty string or a non-numeric item makes it 0..Length, so ["A",
            // "B"] gives 0..2.
            double min = double.MaxValue, max = double.MinValue;
            bool allNumbers = true;
            if (array != null)
            {
                foreach (var v in array)
                {
                    // Empty strings are skipped; the first non-empty string ends the scan.
                    if (v is string str)
                    {
                        if (string.IsNullOrEmpty(str))
                        {
                            continue;
                        }

                        allNumbers = false;
                        break;
                    }

                    if (AnchorHelper.TryGetNumber(v, out double? number))
                    {
                        if (number != null)
                        {
                            if (number < min) min = number.Value;
                            if (number > max) max = number.Value;
                        }
                    }
                    else
                    {
                        allNumbers = false;
                    }
                }
            }
            if (array != null)
            {
                // Items that are numeric but all null leave min/max untouched, which also falls
                // back to 0..Length.
                if ((min == double.MaxValue) || (max == double.MinValue))
                {
                    allNumbers = false;
                }
            }

            if (allNumbers)
            {
                this.XValueRange = new ScaleRange
                {
                    Min = min,
                    Max = max,
                };
            } else
            {
                this.XValueRange = new ScaleRange
                {
                    Min = 0,
                    Max = array.Length,
                };
            }

            // The date flag is recomputed from the category ranges with the current SkipBlanks,
            // not from the array just stored.
            this.XValuesAreDates = AnchorHelper.AreDates(this.SheetData, this.XValueRanges, this.SkipBlanks);
        }
        private void ResetXValueRange(int count)
        {
            // Count-based range, used while there are no category values.
            this.XValueRange = new ScaleRange
            {
                Min = 0,
                Max = count,
            };
        }

        private void EnsureName()
        {
            // Lazy reload shared by the Ensure methods and LoadValues: re-apply only when the flag
            // is set, the link parsed and the chart is not pivot-linked. The Apply methods clear
            // the flag.
            if (this.nameDirty
                && TryGetFormulaResult(this.nameFormula, out var target) && this.Chart.LinkedTable == null)
            {
                this.ApplyNameNode(target.Parsed.m);
            }
        }
        private void EnsureXValues()
        {
            // Categories follow the same lazy reload.
            if (this.xValuesDirty
                && TryGetFormulaResult(this.xValuesFormula, out var target) && this.Chart.LinkedTable == null)
            {
                this.ApplyXValuesNode(target.Parsed.m);
            }
        }
        private void EnsureBubbleSizes()
        {
            // Bubble sizes follow the same lazy reload.
            if (this.bubbleSizesDirty
                && TryGetFormulaResult(this.bubbleSizesFormula, out var target) && this.Chart.LinkedTable == null)
            {
                this.ApplyBubbleSizesNode(target.Parsed.m);
            }
        }
        public void LoadValues()
        {
            // Public because other classes read values through it before using the arrays.
            if (this.valuesDirty
                && TryGetFormulaResult(this.valuesFormula, out var target) && this.Chart.LinkedTable == null)
            {
                this.ApplyValuesNode(target.Parsed.m);
            }
        }

        public object[] GetXValues(bool raw = false)
        {
            this.EnsureXValues();

            // When AnchorHelper.b gives 1, the categories are used as they are (sized and
            // formatted). Any other value gives numeric X values, which fall back to 1..PointCount
            // when AnchorHelper.u rejects the stored ones.
            var categoryColumn = AnchorHelper.b(this.chartType);
            List<object> objects = new List<object>();
            if (categoryColumn == 1)
            {
                objects.AddRange(this.GetCategoryXValues(raw));
            }
            else
            {
                objects.AddRange(this.GetNumericXValues());
            }

            return objects.ToArray();
        }

        private object[] GetCategoryXValues(bool raw = false)
        {
            this.EnsureXValues();

            // Pivot-linked charts return the stored labels unchanged.
            if (this.Chart.LinkedTable != null)
            {
                return this.xValues;
            }

            // The result is sized to PointCount, so IsOfPie series get one entry for the appended
            // total too.
            var count = this.PointCount;
            var items = this.GetCategoryValues(count);

            // Replace arrays with supported types or joined string representations.
            if (!raw)
            {
                // Unless raw values are wanted, text categories and multi-level categories are
                // replaced by their display strings.
                if (items.Exists((item) => item is string) || this.IsMultiLevel)
                {
                    items = new List<object>(this.GetXValueStrings(count).ToArray());
                }
            }

            return items.ToArray();
        }

        public bool HasNoValues()
        {
            this.EnsureXValues();
            var ret = false;

            // True when there is no usable X data: no categories for types where AnchorHelper.b
            // gives 1, never for Treemap or Sunburst, and otherwise when the categories are
            // missing or AnchorHelper.v rejects them (with b == 2 passed as its flag).
            var categoryColumn = AnchorHelper.b(this.chartType);
            if (categoryColumn == 1)
            {
                ret = (this.xValues == null || this.xValues.Length == 0);
            }
            else if (this.chartType == ChartType.Treemap || this.chartType == ChartType.Sunburst)
            {
                ret = false;
            }
            else
            {
                ret = (this.xValues == null || this.xValues.Length == 0) || !AnchorHelper.v(this.xValues, categoryColumn == 2);
            }

            return ret;
        }
        /// <summary>
        /// Key grouping series by effective type and axis group: the integer ChartTypeOverride,
        /// plus "F" when the axis group's integer value is non-zero. A type with value N gives "N"
        /// or "NF".
        /// </summary>
        public string GetChartTypeKey() => $"{Convert.ToInt32(this.ChartTypeOverride)}{(Convert.ToInt32(this.AxisGroup) != 0 ? "F" : "")}";
        public string GetLineColorText(bool a, bool b, bool c = false) => AnchorHelper.y(this.Format.Line.Color, a, b, c);
        public string GetFillColorText(bool a, bool b, bool c = false) => AnchorHelper.y(this.Format.Fill.Color, a, b, c);
        public string GetMarkerColorText(bool a, bool b, bool c = false)
        {
            // Plus, Star and X markers are drawn with lines only.
            var isLineMarker = (this.Marker == MarkerStyle.Plus) ||
                        (this.Marker == MarkerStyle.Star) ||
                        (this.Marker == MarkerStyle.X);
            var fillColor = this.MarkerFormat != null ? this.MarkerFormat.Fill.Color : null;
            var isAutomatic = fillColor != null && fillColor.ColorType == SolidColorType.Automatic;
            // Such markers with an automatic fill have no fill colour text (null), except on plain
            // XYScatter.
            if (isLineMarker && isAutomatic && (this.ChartType != ChartType.XYScatter))
            {
                return null;
            }
            return AnchorHelper.y(this.MarkerFormat.Fill.Color, a, b, c);
        }
        internal void ReloadValuesFromCells()
        {
            // Drops the name and category formulas and turns multi-level categories off; the
            // pivotValues collected earlier must exist.
            this.ClearNameFormula();
            this.ClearXValuesFormula();
            if (this.IsMultiLevel)
            {
                this.IsMultiLevel = false;
            }

            // One number per pivot category, 0..pivotLastIndex, with 0 for missing or non-numeric
            // entries.
            var numbers = new double?[this.pivotLastIndex + 1];
            for (int i = 0; i < numbers.Length; i++)
            {
                object value = null;
                double? number;
                if (this.pivotValues.TryGetValue(i, out value) && AnchorHelper.TryGetNumber(value, out number))
                {
                    numbers[i] = number;
                }
                else
                {
                    numbers[i] = 0;
                }
            }
            // SetValues also unbinds the values formula, so the series ends up with literal
            // values.
            this.SetValues(numbers);
        }
        #endregion

        /// <summary>
        /// Gets the number of categories that each value owns.
        /// </summary>
        public int GetPointsPerSeries()
        {
            this.EnsureXValues();

            var count = this.PointCount;
            // Number of category entries per value, using integer division: 12 categories over 4
            // values give 3, and 13 also give 3. No points give 0.
            if (count == 0)
            {
                return 0;
            }

            // Without categories each point counts as owning one.
            if (this.xValues == null)
            {
                return 1;
            }
            return Convert.ToInt32(this.xValues.Length / count);
        }
        internal List<object> GetXValuesFor(int count)
        {
            this.EnsureXValues();
            var objs = new List<object>();
            // Without categories, the defaults have PointCount entries whatever count is.
            if ((this.xValues == null) || (this.xValues.Length == 0))
            {
                objs = new List<object>(this.GetDefaultXValues());
            }
            else if (this.xValues.Length != count)
            {
                // Otherwise the list is cut to count, or padded with nulls.
                objs = this.ResizeList(new List<object>(this.xValues), count);
            }
            else
            {
                objs = new List<object>(this.xValues);
            }
            return objs;
        }

        private List<object> GetCategoryValues(int count)
        {
            // Only Waterfall, and AnchorHelper.HasBins types with categorical bins, spread several
            // categories per point. Everything else is a plain one-to-one list.
            if ((this.ChartType != ChartType.Waterfall) &&
                (!AnchorHelper.HasBins(this.ChartType) || (this.BinsType != BinsType.BinsTypeCategorical)))
            {
                return this.GetXValuesFor(count);
            }

            this.EnsureXValues();
            // With one category per point the plain list is used.
            var perSeries = this.GetPointsPerSeries();
            if (perSeries <= 1)
            {
                return this.GetXValuesFor(count);
            }

            var within = this.PointCount;
            // Waterfall takes the last level of each point (perSeries − 1) and categorical bins
            // the first (0). With 3 points, 2 levels and PlotBy Columns, Waterfall reads flat
            // indexes 1, 3 and 5.
            int baseIndex = (this.ChartType == ChartType.Waterfall) ? perSeries - 1 : 0;
            List<object> ret = new List<object>(within);
            for (var i = 0; i < within; i++)
            {
                var m = this.GetValueIndex(i, baseIndex);
                ret.Add(this.xValues[m]);
            }

            // The picked list has PointCount entries; it is resized only when the caller asks for
            // another count.
            if (count != within)
            {
                return this.ResizeList(ret, count);
            }
            return ret;
        }

        private int GetValueIndex(int m, int n)
        {
            var within = this.PointCount;
            // Indexes outside the points are returned as they are.
            if (m < 0 || m >= within)
            {
                return m;
            }

            var perSeries = this.GetPointsPerSeries();

            // Rows layout: index = m + n × PointCount; columns layout: index = m × perSeries + n.
            // With 3 points and 2 levels, point 1 level 1 is 4 by rows and 3 by columns.
            if (this.chart.PlotBy != RowCol.Columns)
            {
                return m + n * within;
            }
            return m * perSeries + n;
        }

        private object[] GetNumericXValues()
        {
            this.EnsureXValues();

            var objs = new List<object>();
            // Without categories the points are numbered 1..PointCount.
            if ((this.xValues == null) || (this.xValues.Length == 0))
            {
                objs = new List<object>(this.GetDefaultXValues());
            }
            else if (AnchorHelper.u(this.xValues))
            {
                // Accepted numeric categories are cut to PointCount but not padded.
                objs = new List<object>(this.xValues);
                var n = this.PointCount;
                if (objs.Count > n)
                {
                    objs = this.ResizeList(objs, n);
                }
            }
            else
            {
                // Rejected categories also fall back to 1..PointCount.
                objs = new List<object>(this.GetDefaultXValues());
            }

            return objs.ToArray();
        }

        List<object> ResizeList(List<object> items, int count)
        {
            var list = new List<object>();
            list.AddRange(items);

            // trim last elements off when more
            if (list.Count > count)
            {
                // Extra elements at the end are removed; [a, b, c] with count 2 gives [a, b].
                list.RemoveRange(count, list.Count - count);
            }
            else // append new elements when less.
            {
                var listCount = list.Count;
                for (var i = 0; i < (count - listCount); i++)
                {
                    list.Add(null);
                }
            }
            return list;
        }

        object[] GetDefaultXValues()
        {
            var n = this.PointCount;
            var objs = new List<object>();
            for (var i = 0; i < n; i++)
            {
                // Doubles 1.0, 2.0, … PointCount.
                objs.Add(Convert.ToDouble(i + 1));
            }

            return objs.ToArray();
        }

        private double?[] GetBubbleSizes()
        {
            this.EnsureAllLoaded();

            // Derived sizes are used when none are stored: 1 for each number and null for each
            // gap.
            if ((this.bubbleSizes == null) || (this.bubbleSizes.Length == 0))
            {
                if ((this.values == null) || (this.values.Length == 0))
                {
                    return null;
                }

                var sizes = new List<double?>();
                for (int i = 0; i < this.values.Length; i++)
                {
                    if (this.values[i] == null)
                    {
                        sizes.Add(null);
                    }
                    else
                    {
                        sizes.Add(1);
                    }
                }
                return sizes.ToArray();
            }
            return this.bubbleSizes;
        }

        void ValidateRanges(IEnumerable<CellReference> list)
        {
            // Empty lists pass; only null throws.
            if (list == null)
            {
                throw new ArgumentNullException(ResourceStrings.ExceptionDrawingNoRange2);
            }

            // Every reference must be on the same sheet as the first (compared by iwe).
            string sheetName = null;
            foreach (CellReference r in list)
            {
                if (sheetName == null)
                {
                    sheetName = r.iwe;
                }
                else if (sheetName != r.iwe)
                {
                    throw new ArgumentException(ResourceStrings.ExceptionDrawingNotTheSameSheet2);
                }
                // Any reference with y > 1 and z > 1 is rejected.
                if (r.y > 1 && r.z > 1)
                {
                    throw new ArgumentException(ResourceStrings.ExceptionDrawingNoSingleRange2);
                }
            }
        }

        private double?[] GetValuesWithTotal()
        {
            this.LoadValues();
            // Null or empty values are returned without a total.
            if ((this.values == null) || (this.values.Length == 0))
            {
                return this.values;
            }

            var sum = 0d;
            for (int i = 0; i < this.values.Length; i++)
            {
                double? val;
                // Only points in the second plot add to the total, by absolute value: values [10,
                // -4, 6] with points 1 and 2 in the second plot give [10, -4, 6, 10].
                if (this.DataPoints[i].InSecondPlot &&
                    AnchorHelper.TryGetNumber((object)this.values[i], out val) &&
                    val.HasValue)
                {
                    sum += Math.Abs(val.Value);
                }
            }

            var series = new List<double?>(this.values) { sum }; // Insert a summary value at the end
            return series.ToArray();
        }

        protected override ChartFillFormat CreateLineFormat()
        {
            // The fill colour defaults come from CreateAccentFill and the line colour defaults
            // from CreateMarkerColor.
            var retval = new ChartFillFormat(this.Chart, null, this.CreateAccentFill, this.CreateMarkerColor, null);
            // Line3D series set UseSeriesColor on the line colour.
            if (this.SeriesChartType == ChartType.Line3D)
            {
                ((ColorFill)retval.Line.Color).UseSeriesColor = true;
            }
            return retval;
        }

        protected override ChartFillFormat CreateDefaultFormat()
        {
            var retval = base.CreateDefaultFormat();
            // The first matching branch wins: line and radar types except RadarFilled get the
            // first weight with an automatic line, other line-drawn types the second weight with
            // an automatic line, AnchorHelper.as types no line, and pie or AnchorHelper.o types a
            // Light1 line.
            if (AnchorHelper.IsLineOrRadar(this.chartType) && this.chartType != ChartType.RadarFilled)
            {
                retval.Line.Weight = FontMetrics.EmuToPoints(28575L);
                retval.Line.Color.ColorType = SolidColorType.Automatic;
            } else if (AnchorHelper.DrawsSeriesAsLines(this.chartType))
            {
                retval.Line.Weight = FontMetrics.EmuToPoints(19050L);
                retval.Line.Color.ColorType = SolidColorType.Automatic;
            } else if (AnchorHelper.@as(this.chartType))
            {
                retval.Line.Weight = FontMetrics.EmuToPoints(19050L);
                retval.Line.Color.ColorType = SolidColorType.None;
            } else if (AnchorHelper.IsOfPie(this.chartType) || AnchorHelper.o(this.chartType))
            {
                retval.Line.Weight = FontMetrics.EmuToPoints(19050L);
                retval.Line.Color.ObjectThemeColor = ThemeColor.Light1;
            }
            return retval;
        }

        internal ColorFill CreateAccentFill()
        {
            // Only AnchorHelper.HasFilledPoints types get an accent fill by default; others return
            // null.
            if (AnchorHelper.HasFilledPoints(this.chartType))
            {
                return this.CreateThemeFill(this.IndexOverride);
            }
            return null;
        }

        internal ColorFill CreateMarkerColor()
        {
            // Line-drawn types get an accent line by default; others return null.
            if (AnchorHelper.DrawsSeriesAsLines(this.chartType))
            {
                return this.CreateThemeFill(this.IndexOverride);
            }
            return null;
        }
        private ColorFill CreateMarkerFill()
        {
            // Marker colours default to an accent only for types with markers.
            if (AnchorHelper.HasMarkers(this.chartType))
            {
                return this.CreateThemeFill(this.IndexOverride);
            }
            return null;
        }
        private ColorFill CreateWhiteFill()
        {
            // Default colour source for foreColor.
            return new ColorFill(this.Chart, null) { RgbValue = ColorValue.d(0xff, 0xff, 0xff, 0xff) };
        }
        private ColorFill CreateThemeFill(int index)
        {
            // Returning null leaves the colour unset for AnchorHelper.CanVaryColors types when the split
            // setting aa is on.
            if (AnchorHelper.CanVaryColors(this.SeriesChartType) && this.SplitSettings.aa)
            {
                return null;
            }
            // Accent1 to Accent6 in turn by index: index 0 gives Accent1 and index 7 gives
            // Accent2.
            return new ColorFill(this.Chart, null)
            {
                ObjectThemeColor = (ThemeColor)Enum.Parse(typeof(ThemeColor), "Accent" + ((index % (int)6) + 1).ToString())
            };
        }
        private ChartFillFormat CreateMarkerFormat()
        {
            return new ChartFillFormat(this.Chart, null, this.CreateMarkerFill, this.CreateMarkerFill, null);
        }

        private bool HasPictureFill()
        {
            // Textured fills count as picture fills, so both get picture options written.
            return (null != this.StoredFormat) && (this.StoredFormat.Fill.Type == FillType.Picture || this.StoredFormat.Fill.Type == FillType.Textured);
        }

        public override bool IsSet(bool a = false)
        {
            // A series counts as set when the line/fill format, the marker format or the base
            // container reports changes.
            if (null != this.StoredFormat && this.StoredFormat.IsSet(false))
            {
                return true;
            }
            if (null != this.markerFormat && this.markerFormat.IsSet(false))
            {
                return true;
            }
            return base.IsSet(a);
        }

        private bool IsRangeHidden(List<CellReference> dataRanges)
        {
            foreach (CellReference range in dataRanges)
            {
                // References with ab set are skipped.
                if (!range.ab)
                {
                    var sheet = this.SheetData.ahk(range);
                    if (sheet != null)
                    {
                        // A range of one row counts as hidden as soon as that row is hidden, and
                        // one of one column likewise with its column. Otherwise the first row or
                        // column that is not hidden ends the search with false.
                        if (range.y == 1 && sheet.IsHiddenAt(range.m, true))
                        {
                            return true;
                        }
                        if (range.z == 1 && sheet.IsHiddenAt(range.n, false))
                        {
                            return true;
                        }
                        for (int column = range.n; column < (range.n + range.z); column++)
                        {
                            if (!sheet.IsHiddenAt(range.m, true))
                            {
                                return false;
                            }
                        }
                        for (int row = range.m; row < (range.m + range.y); row++)
                        {
                            if (!sheet.IsHiddenAt(range.n, false))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public void FindPointCell(List<CellReference> dataRanges, int valueIndex, out IDrawingHost sheet, out int row, out int col)
        {
            sheet = null;
            row = -1; col = -1;
            int count = 0;
            // Maps a flat value index back to its cell by walking the ranges in order, row by row
            // within each range. With ranges A1:A3 and C1:C2, index 3 is C1. When nothing matches,
            // row and col stay -1 while sheet may still be set, so callers check all three.
            foreach (CellReference range in dataRanges)
            {
                if (!range.ab)
                {
                    // References with ab set, or on a sheet that cannot be found, contribute no
                    // cells.
                    sheet = this.SheetData.ahk(range);
                    if (sheet != null)
                    {
                        for (int i = range.m; i < (range.m + range.y); i++)
                        {
                            for (int j = range.n; j < (range.n + range.z); j++)
                            {
                                // With skipBlanks on, cells in hidden rows or columns are not
                                // counted, so valueIndex counts only the remaining cells, walked
                                // row by row within each range.
                                if (this.skipBlanks)
                                {
                                    if (!sheet.IsHiddenAt(i, true) && !sheet.IsHiddenAt(j, false))
                                    {
                                        if (valueIndex == count)
                                        {
                                            row = i;
                                            col = j;
                                            return;
                                        }
                                        count++;
                                    }
                                }
                                else
                                {
                                    if (valueIndex == count)
                                    {
                                        row = i;
                                        col = j;
                                        return;
                                    }
                                    count++;
                                }
                            }
                        }
                    }
                }
            }
        }

        internal string GetCategoryText(int index)
        {
            // The strings are built for every point on each call; an index past the end gives "".
            var items = this.GetXValueStrings(this.PointCount);
            if (index >= items.Count)
            {
                return "";
            }
            return items[index];
        }

        internal object GetCategoryObject(int index)
        {
            var items = this.GetXValueList(this.PointCount);
            if (index >= items.Count)
            {
                return null;
            }
            return items[index];
        }

        public string GetXValueText(int index)
        {
            var categoryCount = this.PointCount;
            // The last position of an AnchorHelper.IsOfPie series is the appended total, so it has no
            // category text.
            if (AnchorHelper.IsOfPie(this.chartType) && index == categoryCount - 1)
            {
                // The appended total has no category.
                return "";
            }
            return this.GetCategoryText(index);
        }
        internal object GetXValueObject(int index)
        {
            var categoryCount = this.PointCount;
            // The appended total has no category object.
            if (AnchorHelper.IsOfPie(this.chartType) && index == categoryCount - 1)
            {
                return null;
            }
            // AnchorHelper.ae types use the category text instead of the formatted object.
            if (AnchorHelper.ae(this.chartType))
            {
                return this.GetCategoryText(index);
            }
            else
            {
                return this.GetCategoryObject(index);
            }
        }
        public string GetXValueForLabel(int index)
        {
            // Label text for a point comes from the data label range. Cell texts are used when a
            // range is set, otherwise the first row of its literal values; an index past either
            // gives "". This reads the dataLabels field directly, so the labels object must
            // already exist.
            if (this.dataLabels.Range.Range != null)
            {
                var labels = this.dataLabels.Range.GetCellTexts(this.dataLabels.Range.Range.Value);
                if (labels.Count > 0 && index < labels.Count)
                {
                    return labels[index];
                }
            }
            else if (this.dataLabels.Range.Values != null && this.dataLabels.Range.Values.Values != null && this.dataLabels.Range.Values.Values.Size > index)
            {
                return this.dataLabels.Range.Values.Values[0, index].n;
            }
            return "";
        }
        public double GetPercentOfTotal(int index)
        {
            // Reads through Values, so IsOfPie series include the appended total in the sum.
            var val = this.Values[index];
            var sum = 0d;
            // The result is a ratio, not a percent: [2, -3, 5] at index 0 gives 2 / 10 = 0.2. A
            // null value gives 0.
            foreach (var item in this.Values)
            {
                if (item != null)
                {
                    sum += Math.Abs(item.Value);
                }
            }
            if (val != null)
            {
                return val.Value / sum;
            }

            return 0;
        }

        public List<string> GetXValueStrings(int count, string format = null)
        {
            // Multi-level categories are joined per category; flat ones are formatted one by one.
            if (this.IsMultiLevel)
            {
                return this.FormatMultiLevelXValues(count, format);
            }
            return this.FormatXValueStrings(count, format);
        }
        public List<object> GetXValueList(int count, string format = null)
        {
            // Object version of the category texts: unformatted values stay objects and nulls stay
            // null.
            return this.FormatXValueObjects(count, format);
        }

        private List<object> FormatXValueObjects(int count, string format = null)
        {
            this.EnsureXValues();

            var objects = new List<object>();
            List<CellFormat4> outFormats = null;
            // Source cell formats are used only when the categories come from ranges.
            if ((this.xValueRanges != null) && (this.xValueRanges.Count > 0))
            {
                outFormats = this.GetBubbleCells(this.XValueRanges);
            }

            // Same per-point picking as FormatXValueStrings, so formats line up with the chosen
            // level.
            var objs = this.GetCategoryValues(count);
            for (var j = 0; j < objs.Count; j++)
            {
                var formatText = format;

                if (objs[j] == null)
                {
                    objects.Add(null);
                    continue;
                }
                else if (objs[j] is string)
                {
                    objects.Add(objs[j] as string);
                    continue;
                }
                else if (objs[j] is DateTime)
                {
                    objects.Add(this.FormatDateValue(objs[j]));
                    continue;
                }

                // The format index follows the category picking in GetCategoryValues, so Waterfall
                // reads the format of each point's last level.
                var formatIndex = j;
                if (this.ChartType == ChartType.Waterfall)
                {
                    var perSeries = this.GetPointsPerSeries();
                    if (perSeries > 1)
                    {
                        // Waterfall reads the format of the last level of each point, and
                        // categorical AnchorHelper.HasBins series read the first level, matching
                        // GetCategoryValues.
                        formatIndex = this.GetValueIndex(j, perSeries - 1);
                    }
                }
                else if (AnchorHelper.HasBins(this.ChartType) && (this.BinsType == BinsType.BinsTypeCategorical) && this.GetPointsPerSeries() > 1)
                {
                    formatIndex = this.GetValueIndex(j, 0);
                }
                // An explicit format argument wins over the source cell's number format.
                if ((outFormats != null) && (outFormats.Count > 0) && (formatIndex < outFormats.Count) && (outFormats[formatIndex] != null) &&
                    string.IsNullOrEmpty(formatText))
                {
                    formatText = outFormats[formatIndex].nqz;
                }

                if (string.IsNullOrEmpty(formatText))
                {
                    objects.Add(objs[j]);
                    continue;
                }

                // Formatted values are returned as text.
                var formatter = this.formatCache.aky(formatText, this.GetCulture());
                var text = formatter.akr(objs[j]);
                objects.Add(text);
            }

            return objects;
        }

        private List<string> FormatXValueStrings(int count, string format = null)
        {
            this.EnsureXValues();

            var ret = new List<string>();

            // Source cell formats are used only when the categories come from ranges.
            List<CellFormat4> outFormats = null;
            if ((this.xValueRanges != null) && (this.xValueRanges.Count > 0))
            {
                outFormats = this.GetBubbleCells(this.XValueRanges);
            }

            // Text for each of count categories: null gives "", strings are kept, dates use the
            // short date pattern, and other values use the format argument, then the source cell's
            // format, then ToString.
            var objs = this.GetCategoryValues(count);
            for (int i = 0; i < objs.Count; i++)
            {
                var formatText = format;

                if (objs[i] == null)
                {
                    ret.Add("");
                    continue;
                }
                else if (objs[i] is string)
                {
                    ret.Add(objs[i] as string);
                    continue;
                }
                else if (objs[i] is DateTime)
                {
                    ret.Add(this.FormatDateValue(objs[i]));
                    continue;
                }

                // The format index follows GetCategoryValues: the last level for Waterfall and the
                // first for categorical bins.
                var formatIndex = i;
                if (this.ChartType == ChartType.Waterfall)
                {
                    var perSeries = this.GetPointsPerSeries();
                    if (perSeries > 1)
                    {
                        formatIndex = this.GetValueIndex(i, perSeries - 1);
                    }
                }
                else if (AnchorHelper.HasBins(this.ChartType) && (this.BinsType == BinsType.BinsTypeCategorical) && this.GetPointsPerSeries() > 1)
                {
                    formatIndex = this.GetValueIndex(i, 0);
                }
                // An explicit format argument wins over the cell's format.
                if ((outFormats != null) && (outFormats.Count > 0) && (formatIndex < outFormats.Count) && (outFormats[formatIndex] != null) &&
                    string.IsNullOrEmpty(formatText))
                {
                    formatText = outFormats[formatIndex].nqz;
                }

                // Without any format, the value's own ToString is used, which depends on the
                // current culture.
                if (string.IsNullOrEmpty(formatText))
                {
                    ret.Add(objs[i].ToString());
                    continue;
                }

                var formatter = this.formatCache.aky(formatText, this.GetCulture());
                var text = formatter.akr(objs[i]);
                ret.Add(text);
            }
            return ret;
        }

        private List<string> FormatMultiLevelXValues(int count, string format = null, int? level = null)
        {
            var ret = new List<string>();

            this.EnsureXValues();
            // Formats are read from the first category range as a block, indexed the same way
            // ReadMultiLevelXValues reads values.
            var styles = AnchorHelper.ReadFormatBlock(this.SheetData, this.XValueRanges[0], this.SkipBlanks);
            // Each category is an object[] of level values, one string per category; level selects
            // a single level (BuildMultiLevelCache uses it per level).
            var objs = this.GetXValuesFor(count);
            for (int i = 0; i < objs.Count; i++)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                // A value for the category may be a multi-dimensional array.
                if (objs[i] is object[])
                {
                    var obj = objs[i] as object[];

                    // The format for level j of category i is at [i, j] for PlotBy Columns and at
                    // [j, i] otherwise, the same orientation ReadMultiLevelXValues used to read
                    // the values.
                    if (this.chart.PlotBy == RowCol.Columns)
                    {
                        for (int j = 0; j < obj.Length; j++)
                        {
                            // With a level argument, every other level is skipped.
                            if (level != null && level != j)
                            {
                                continue;
                            }
                            if (sb.Length > 0)
                            {
                                sb.Append(' ');
                            }

                            var item = obj[j];
                            if (item != null)
                            {
                                if (item is string)
                                {
                                    sb.Append(item.ToString());
                                }
                                else if (item is DateTime)
                                {
                                    sb.Append(this.FormatDateValue(item));
                                }
                                else
                                {
                                    var formatText = format;

                                    var style = styles.GetValue(i, j) as CellFormat4;
                                    if ((style != null) && string.IsNullOrEmpty(formatText))
                                    {
                                        formatText = style.nqz;
                                    }

                                    if (string.IsNullOrEmpty(formatText))
                                    {
                                        sb.Append(item.ToString());
                                    }
                                    else
                                    {
                                        var formatter = this.formatCache.aky(formatText, this.GetCulture());
                                        sb.Append(formatter.akr(item));
                                    }
                                }
                            }
                        }
                    } else
                    {
                        for (int j = 0; j < obj.Length; j++)
                        {
                            if (level != null && level != j)
                            {
                                continue;
                            }
                            if (sb.Length > 0)
                            {
                                sb.Append(' ');
                            }

                            var item = obj[j];
                            if (item is string)
                            {
                                sb.Append(item.ToString());
                            }
                            else if (item is DateTime)
                            {
                                sb.Append(this.FormatDateValue(item));
                            }
                            else
                            {
                                var formatText = format;

                                var style = styles.GetValue(j, i) as CellFormat4;
                                if ((style != null) && string.IsNullOrEmpty(formatText))
                                {
                                    formatText = style.nqz;
                                }

                                if (string.IsNullOrEmpty(formatText))
                                {
                                    if (item != null)
                                    {
                                        sb.Append(item.ToString());
                                    }
                                }
                                else
                                {
                                    var formatter = this.formatCache.aky(formatText, this.GetCulture());
                                    sb.Append(formatter.akr(item));
                                }
                            }
                        }
                    }
                }
                else if (objs[i] is string)
                {
                    sb.Append(objs[i].ToString());
                }
                else if (objs[i] is DateTime)
                {
                    sb.Append(this.FormatDateValue(objs[i]));
                }

                // Plain strings and dates are added directly; anything else leaves the entry
                // empty.
                ret.Add(sb.ToString());
            }
            return ret;
        }

        public FormatContext GetCulture()
        {
            return this.GetWorkbook().Culture;
        }
        internal DrawingContext2 GetWorkbook()
        {
            // Without a sheet or workbook, the invariant fallback context is returned.
            if ((this.SheetData == null) || this.SheetData.Workbook == null)
            {
                // Without a sheet or workbook, the shared FallbackCulture.d context supplies the culture.
                return FallbackCulture.Invariant;
            }
            DrawingContext2 workbook = this.SheetData.Workbook;
            return workbook;
        }

        internal object GetNumericValue(int index)
        {
            string format = null;
            // A null value stays null.
            var retval = this.GetValueAt(index, out format);
            if (retval == null)
            {
                return null;
            }

            // Doubles are divided by the value axis' display unit factor (ak of its bw) when a
            // unit is set: 25000 with a factor of 1000 becomes 25.
            if (retval is double number)
            {
                var valueAxis = this.Chart.Axes.GetAxis(AxisType.Value, this.AxisGroup);
                // The axis is looked up for this series' own axis group.
                if (valueAxis != null && valueAxis.bw != DisplayUnit.None)
                {
                    retval = number / valueAxis.ak(valueAxis.bw);
                }
            }
            return retval;
        }
        public string GetFormattedValue(int index, string format = null)
        {
            string sourceFormat = null;
            // Same unit scaling as GetNumericValue, then formatted.
            var value = this.GetValueAt(index, out sourceFormat);
            if (value == null)
            {
                return null;
            }

            if (value is double number)
            {
                var valueAxis = this.Chart.Axes.GetAxis(AxisType.Value, this.AxisGroup);
                if (valueAxis != null && valueAxis.bw != DisplayUnit.None)
                {
                    value = number / valueAxis.ak(valueAxis.bw);
                }
            }

            // An explicit format wins, then the source cell's number format, then ToString.
            if (!string.IsNullOrEmpty(format))
            {
                return this.formatCache.aky(format, this.GetCulture()).akr(value);
            }
            if (!string.IsNullOrEmpty(sourceFormat))
            {
                return this.formatCache.aky(sourceFormat, this.GetCulture()).akr(value);
            }
            return value.ToString();
        }

        /// <param name="format">The number format for the specified index.</param>
        public object GetValueAt(int index, out string format)
        {
            format = null;

            // PointCount includes the appended total for IsOfPie types, which is what the
            // last-index test below relies on.
            var count = this.PointCount;
            // AnchorHelper.o series and the appended total of AnchorHelper.IsOfPie series are read from
            // Values. Range-bound series read the live cell so its number format comes with it.
            if (AnchorHelper.o(this.SeriesChartType))
            {
                return this.Values[index];
            }
            else if (AnchorHelper.IsOfPie(this.SeriesChartType) && (index == count - 1))
            {
                return this.Values[index];
            }
            else if (this.HasDataFor(SeriesDataKind.Values))
            {
                // Range-bound values read the live cell at the flat index; an index beyond the
                // ranges leaves row/col at -1 and falls through to null.
                this.FindPointCell(this.ValueRanges, index, out var sheet, out var row, out var column);
                if ((sheet != null) && (row != -1) && (column != -1))
                {
                    // The cell's number format is returned with the value.
                    var style = sheet.ahm(row, column);
                    if (style != null)
                    {
                        format = style.nqz;
                    }
                    // The raw cell content (iv) is returned, not the cached number.
                    return sheet.iv(row, column, false, true);
                }
            }
            else
            {
                // Literal values are read from Values, which throws for an index outside the
                // array.
                return this.Values[index];
            }

            return null;
        }
        #region OOModel.
        /// <summary>
        /// Loads the series from a serialized element. The element is kept in cachedModel for later
        /// builds, and loading is dispatched on its concrete type; other element types are only
        /// kept.
        /// </summary>
        public void baf(GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase model, DrawingContext2 context)
        {
            this.cachedModel = model;

            if (model is GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement bar)
            {
                this.LoadBarModel(bar);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement area)
            {
                this.LoadAreaModel(area);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement line)
            {
                this.LoadLineModel(line);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement pie)
            {
                this.LoadPieModel(pie);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement radar)
            {
                this.LoadRadarModel(radar);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement scatter)
            {
                this.LoadScatterModel(scatter);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement bubble)
            {
                this.LoadBubbleModel(bubble);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.RadarSeriesElement surface)
            {
                this.LoadSurfaceModel(surface);
            }
            else if (model is GrapeCity.Documents.Excel.Drawing.OOModels.ftf extended)
            {
                // Extended elements keep their own model (extendedModel) alongside cachedModel.
                this.LoadExtendedModel(extended, context);
            }
        }
        /// <summary>
        /// Builds the element kind that matches chartType. Combo and types not listed give null.
        /// reuse true fills the kept element of the matching kind; reuse false works on its a()
        /// result instead.
        /// </summary>
        public GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase BuildModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase retval = null;
            switch (this.chartType)
            {
                case ChartType.Column3D:
                case ChartType.ColumnClustered:
                case ChartType.ColumnStacked:
                case ChartType.ColumnStacked100:
                case ChartType.ColumnClustered3D:
                case ChartType.ColumnStacked3D:
                case ChartType.ColumnStacked1003D:
                    retval = this.BuildBarModel(context, reuse);
                    break;
                case ChartType.BarClustered:
                case ChartType.BarStacked:
                case ChartType.BarStacked100:
                case ChartType.BarClustered3D:
                case ChartType.BarStacked3D:
                case ChartType.BarStacked1003D:
                    retval = this.BuildBarModel(context, reuse);
                    break;
                case ChartType.Line3D:
                case ChartType.Line:
                case ChartType.LineStacked:
                case ChartType.LineStacked100:
                case ChartType.LineMarkers:
                case ChartType.LineMarkersStacked:
                case ChartType.LineMarkersStacked100:
                    retval = this.BuildLineModel(context, reuse);
                    break;
                case ChartType.Pie3D:
                case ChartType.Pie:
                case ChartType.PieOfPie:
                case ChartType.PieExploded:
                case ChartType.PieExploded3D:
                case ChartType.BarOfPie:
                    retval = this.BuildPieModel(context, reuse);
                    break;
                case ChartType.XYScatter:
                case ChartType.XYScatterSmooth:
                case ChartType.XYScatterSmoothNoMarkers:
                case ChartType.XYScatterLines:
                case ChartType.XYScatterLinesNoMarkers:
                    retval = this.BuildScatterModel(context, reuse);
                    break;
                case ChartType.Area3D:
                case ChartType.Area:
                case ChartType.AreaStacked:
                case ChartType.AreaStacked100:
                case ChartType.AreaStacked3D:
                case ChartType.AreaStacked1003D:
                    retval = this.BuildAreaModel(context, reuse);
                    break;
                case ChartType.Doughnut:
                case ChartType.DoughnutExploded:
                    retval = this.BuildPieModel(context, reuse);
                    break;
                case ChartType.Radar:
                case ChartType.RadarMarkers:
                case ChartType.RadarFilled:
                    retval = this.BuildRadarModel(context, reuse);
                    break;
                case ChartType.Surface:
                case ChartType.SurfaceWireframe:
                case ChartType.SurfaceTopView:
                case ChartType.SurfaceTopViewWireframe:
                    retval = this.BuildSurfaceModel(context, reuse);
                    break;
                case ChartType.Bubble:
                case ChartType.Bubble3DEffect:
                    retval = this.BuildBubbleModel(context, reuse);
                    break;
                case ChartType.Sunburst:
                case ChartType.Treemap:
                case ChartType.BoxWhisker:
                case ChartType.Funnel:
                case ChartType.Waterfall:
                case ChartType.Histogram:
                case ChartType.Pareto:
                    retval = this.BuildExtendedModel(context, reuse);
                    break;
                case ChartType.Combo:
                    break;
            }
            return retval;
        }
        /// <summary>
        /// Fills an extended series element from the current state. The stored element keeps
        /// everything this class does not manage.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ftf BuildExtendedModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ftf chartSeries = null;
            if (this.extendedModel != null)
            {
                // reuse fills the stored extended element itself; otherwise extendedModel.Clone() is
                // filled.
                chartSeries = reuse ? this.extendedModel : this.extendedModel.Clone();
            }
            else
            {
                chartSeries = new GrapeCity.Documents.Excel.Drawing.OOModels.ftf();
            }
            // The index is written only when set explicitly.
            if (this.indexOverride != -1)
            {
                chartSeries.g = new GrapeCity.Documents.Excel.Drawing.OOModels.ChartExIndexValue()
                {
                    b = (uint)this.indexOverride
                };
            }
            // Layout id and format index are written back as they were loaded.
            chartSeries.r = this.extendedLayoutId;
            if (this.extendedFormatIndex != null)
            {
                chartSeries.s = this.extendedFormatIndex.Value;
            }

            // The layout kind always follows the current ChartType.
            chartSeries.m = AnchorHelper.ToChartExType(this.ChartType);

            chartSeries.n = this.isHidden;
            chartSeries.o = this.seriesId;
            // A title is written only for text or rich titles; BuildSeriesText may still return
            // null.
            if (this.hasRichTitle || this.hasTextTitle)
            {
                chartSeries.a = this.BuildSeriesText(context, reuse);
            }

            // Data references, axis ids, labels, trendlines, layout and points are rebuilt on each
            // call.
            chartSeries.al = this.BuildDataRefs(context, reuse);
            chartSeries.i = this.BuildAxisIds(context, reuse);

            ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)chartSeries).g = this.BuildDataLabels(context, reuse);
            ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)chartSeries).r = this.BuildTrendlines(context, reuse);
            chartSeries.c = this.BuildLayoutProperties(context, reuse);
            chartSeries.d = this.BuildFormatOverrides(context, reuse);
            chartSeries.e = this.BuildDataPoints(context, reuse, false);

            chartSeries.h = this.BuildLayoutSettings(context, reuse);
            chartSeries.b = this.BuildFormat(context, reuse);
            // Loaded extensions are written back only when there are any.
            if ((this.extensions != null) && (this.extensions.Count > 0))
            {
                chartSeries.l = this.extensions;
            }

            return chartSeries;
        }
        void LoadExtendedModel(GrapeCity.Documents.Excel.Drawing.OOModels.ftf model, DrawingContext2 context)
        {
            // Keeps the element so BuildExtendedModel can start from it.
            this.extendedModel = model;
            // A missing index element clears indexOverride, so the default colour index applies.
            if (model.g != null)
            {
                this.indexOverride = (int)model.g.b;
            }
            else
            {
                this.indexOverride = -1;
            }
            // Extended elements carry no plot order, so the position in the collection is used.
            this.plotOrder = -1;
            // Assigned through the ChartType property, so validation, ApplyChartTypeDefaults and
            // the change notification run. This happens before the format is loaded, so the loaded
            // format overrides the type defaults.
            this.ChartType = AnchorHelper.FromChartExType(model.m);
            this.extendedLayoutId = model.r;
            this.extendedFormatIndex = model.s;
            this.isHidden = model.n;
            this.seriesId = model.o;
            // The title loads before the data references, so the name is known before the values
            // bind.
            this.LoadSeriesText(model.a, context);
            this.LoadDataRefs(model.al, context);
            this.LoadAxisIds(model.i, context);
            if (model.c != null)
            {
                this.LoadLayoutProperties(model.c);
            }
            if (model.d != null)
            {
                this.LoadFormatOverrides(model.d);
            }
            if (model.u != null)
            {
                this.colorPalette = model.u;
            }
            // Point formats: automatic colours are rebuilt first, so loaded points apply on top of
            // them.
            if (model.e != null && this.dataPoints != null)
            {
                this.dataPoints.AutomaticColors = this.BuildPointColors();
                if (this.multiLevelData != null)
                {
                    // For multi-level data, the stored point indexes are used as they are unless
                    // any of them reaches PointCount; then list positions replace every index.
                    bool useSequentialIndex = false;
                    foreach (var point in model.e)
                    {
                        if ((int)point.i.b >= this.PointCount)
                        {
                            useSequentialIndex = true;
                        }
                    }
                    for (int i = 0; i < model.e.Count; i++)
                    {
                        int pointIndex = (int)model.e[i].i.b;
                        if (useSequentialIndex)
                        {
                            pointIndex = i;
                        }
                        // Points missing from the collection are placed before being looked up
                        // again.
                        LabelContext label = this.dataPoints[pointIndex];
                        if (label == null)
                        {
                            this.dataPoints.AddPlacement(i, pointIndex, 0);
                            label = this.dataPoints[pointIndex];
                        }
                        this.dataPoints.Place(i, pointIndex, label, 0);
                    }
                }
                // Point models load after placement, so each model finds its point.
                this.dataPoints.LoadPlacedModels(model.e, this.GetWorkbook());
            }
            if (model.h != null)
            {
                this.LoadLayoutSettings(model.h, context);
            }
            this.LoadFormat(model.b, context);
            this.LoadDataLabels(((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)model).g);
            this.LoadTrendlines(((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)model).r, context);
            if (model.l != null && model.l.Count > 0)
            {
                this.extensions = model.l;
            }
            // Remembered after everything else has loaded.
            this.seriesLayout = model.m;
        }

        GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement BuildBarModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement bar;
            // Reuses the kept element only when it is a bar element; otherwise a fresh one is
            // built.
            if (this.cachedModel is GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement)
            {
                bar = reuse ? this.cachedModel as GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement : this.cachedModel.a() as GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement;
            }
            else
            {
                bar = new GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement();
            }

            // Common data first, then the bar-specific parts.
            this.FillCategoryData(bar, context, reuse);
            // Uses the BarShape getter, so a series without its own shape writes the chart's
            // ColumnShape.
            bar.f = (GrapeCity.Documents.Excel.Drawing.OOModels.FlowEnumElement)AnchorHelper.ToBarShapeKind(this.BarShape);
            bar.a = (GrapeCity.Documents.Excel.BooleanValue)this.InvertIfNegative;
            ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)bar).f = this.BuildDataPoints(context, reuse, false);

            // Picture options are written only for picture or textured fills; otherwise the
            // element is cleared.
            if (this.HasPictureFill())
            {
                bar.e = this.BuildPictureOptions(); // Textured and Picture are considered as same.
            }
            else
            {
                bar.e = null;
            }

            return bar;
        }
        /// <summary>
        /// Loads the common data, then shape, invert flag, points and picture options.
        /// </summary>
        void LoadBarModel(GrapeCity.Documents.Excel.Drawing.OOModels.BarSeriesElement model)
        {
            this.LoadCategoryData(model);
            if (model.f != null)
            {
                this.BarShape = AnchorHelper.ToBarShape(model.f.b);
            }

            if (model.a != null)
            {
                this.InvertIfNegative = model.a.c;
            }

            // Point models load after the common data, so each point finds its series format.
            this.dataPoints.LoadModels(((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)model).f, this.GetWorkbook());
            this.LoadPictureOptions(model.e);
            // A non-automatic line colour without an explicit weight (-1) gets weight 0.75, and
            // loading stops there.
            if (this.Format.Line.Color.ColorType != SolidColorType.Automatic && this.Format.Line.Weight == -1)
            {
                this.Format.Line.Weight = 0.75;
                return;
            }
            if (model.d == null)
            {
                this.LoadFormat(model.d, this.GetWorkbook());
            }
        }

        /// <summary>
        /// Same reuse rule as the bar element.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement BuildLineModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement line;
            if (this.cachedModel is GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement)
            {
                line = reuse ? this.cachedModel as GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement : this.cachedModel.a() as GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement;
            }
            else
            {
                line = new GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement();
            }

            // Smoothing and marker are written after the common data.
            this.FillCategoryData(line, context, reuse);
            line.b = (GrapeCity.Documents.Excel.BooleanValue)this.IsSmooth;
            line.e = this.BuildMarker(context, reuse);
            line.f = this.BuildDataPoints(context, reuse, false);
            return line;
        }

        /// <summary>
        /// Loads the common data, smoothing, marker and points.
        /// </summary>
        void LoadLineModel(GrapeCity.Documents.Excel.Drawing.OOModels.LineSeriesElement model)
        {
            this.LoadCategoryData(model);
            if (model.b != null)
            {
                this.IsSmooth = model.b.c;
            }

            this.LoadMarker(model.e);

            this.dataPoints.LoadModels(model.f, this.GetWorkbook());
            // For types where AnchorHelper.ba is false, a line without an explicit weight (-1)
            // gets 1.5 and loading stops there.
            if (!AnchorHelper.ba(this.ChartType))
            {
                if (this.Format.Line.Weight == -1)
                {
                    this.Format.Line.Weight = 1.5;
                    return;
                }
                if (model.d == null)
                {
                    this.LoadFormat(model.d, this.GetWorkbook());
                }
            }
        }

        /// <summary>
        /// Same reuse rule as the bar element.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement BuildPieModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement pie;
            if (this.cachedModel is GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement)
            {
                pie = reuse ? this.cachedModel as GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement : this.cachedModel.a() as GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement;
            }
            else
            {
                pie = new GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement();
            }
            this.FillCategoryData(pie, context, reuse);
            // Explosion is written as it is stored (0..400).
            pie.a = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)this.Explosion;
            pie.f = this.BuildDataPoints(context, reuse, false);

            return pie;
        }

        /// <summary>
        /// Loads the common data, explosion and points.
        /// </summary>
        void LoadPieModel(GrapeCity.Documents.Excel.Drawing.OOModels.PieSeriesElement model)
        {
            this.LoadCategoryData(model);
            // Goes through the setter, so out-of-range explosions are clamped.
            if (model.a != null)
            {
                this.Explosion = (int)model.a.b;
            }
            this.dataPoints.LoadModels(model.f, this.GetWorkbook());
        }

        /// <summary>
        /// Same reuse rule as the bar element.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement BuildAreaModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement area;
            if (this.cachedModel is GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement)
            {
                area = reuse ? this.cachedModel as GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement : this.cachedModel.a() as GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement;
            }
            else
            {
                area = new GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement();
            }

            this.FillCategoryData(area, context, true);
            area.e = this.BuildMarker(context, reuse);
            // Picture options are written only for picture or textured fills.
            if (this.HasPictureFill())
            {
                area.a = this.BuildPictureOptions(); // Textured and Picture are considered as same.
            }
            else
            {
                area.a = null;
            }
            return area;
        }

        /// <summary>
        /// Loads the common data, marker and picture options; a missing picture element resets the
        /// picture settings.
        /// </summary>
        void LoadAreaModel(GrapeCity.Documents.Excel.Drawing.OOModels.PictureSeriesElement model)
        {
            this.LoadCategoryData(model);
            this.LoadMarker(model.e);
            this.LoadPictureOptions(model.a);
        }

        /// <summary>
        /// Same reuse rule as the bar element.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement BuildRadarModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement radar;
            if (this.cachedModel is GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement)
            {
                radar = reuse ? this.cachedModel as GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement : this.cachedModel.a() as GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement;
            }
            else
            {
                radar = new GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement();
            }
            this.FillCategoryData(radar, context, reuse);
            radar.e = this.BuildMarker(context, reuse);
            radar.f = this.BuildDataPoints(context, reuse, false);
            return radar;
        }

        /// <summary>
        /// Loads the common data, marker and points.
        /// </summary>
        void LoadRadarModel(GrapeCity.Documents.Excel.Drawing.OOModels.CategorySeriesElement model)
        {
            this.LoadCategoryData(model);
            this.LoadMarker(model.e);
            this.dataPoints.LoadModels(model.f, this.GetWorkbook());
        }

        /// <summary>
        /// Scatter elements use the X/Y data layout instead of category data.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement BuildScatterModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement scatter;
            if (this.cachedModel is GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement)
            {
                scatter = reuse ? this.cachedModel as GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement : this.cachedModel.a() as GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement;
            }
            else
            {
                scatter = new GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement();
            }

            // FillScatterData writes the one-based PlotOrder minus one.
            this.FillScatterData(scatter, context, reuse);
            scatter.b = (GrapeCity.Documents.Excel.BooleanValue)this.IsSmooth;
            scatter.e = this.BuildMarker(context, reuse);
            scatter.f = this.BuildDataPoints(context, reuse, false);
            return scatter;
        }

        /// <summary>
        /// Loads the X/Y data, smoothing, marker and points.
        /// </summary>
        void LoadScatterModel(GrapeCity.Documents.Excel.Drawing.OOModels.ScatterSeriesElement model)
        {
            this.LoadScatterData(model);
            // Smoothing is read only when model.b.d is set; otherwise the type default stays.
            if (model.b != null && model.b.d)
            {
                this.IsSmooth = model.b.c;
            }

            this.LoadMarker(model.e);
            this.dataPoints.LoadModels(model.f, this.GetWorkbook());
            // A line without an explicit weight (-1) gets 1.5, and loading stops there.
            if (this.Format.Line.Weight == -1)
            {
                this.Format.Line.Weight = 1.5;
                return;
            }
            if (model.d == null)
            {
                this.LoadFormat(model.d, this.GetWorkbook());
            }
        }

        /// <summary>
        /// Bubble elements use the X/Y data layout plus sizes.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement BuildBubbleModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement bubbleChart;
            if (this.cachedModel is GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement)
            {
                bubbleChart = reuse ? this.cachedModel as GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement : this.cachedModel.a() as GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement;
            }
            else
            {
                bubbleChart = new GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement();
            }

            this.FillScatterData(bubbleChart, context, reuse);
            // Sizes are always written; without stored sizes BubbleSizes derives 1 for each
            // non-null value.
            bubbleChart.c = this.BuildBubbleSizesModel();
            // The 3D flag is set for the Bubble3DEffect type or when Has3DEffect is on.
            bubbleChart.d = (GrapeCity.Documents.Excel.BooleanValue)(this.chartType == ChartType.Bubble3DEffect || this.Has3DEffect);
            bubbleChart.a = (GrapeCity.Documents.Excel.BooleanValue)this.InvertIfNegative;
            bubbleChart.t = this.BuildExtensionList(context, reuse);
            bubbleChart.f = this.BuildDataPoints(context, reuse, false);
            return bubbleChart;
        }
        /// <summary>
        /// Loads the X/Y data, sizes, 3D flag and points.
        /// </summary>
        void LoadBubbleModel(GrapeCity.Documents.Excel.Drawing.OOModels.BubbleSeriesElement model)
        {
            this.LoadScatterData(model);
            this.LoadBubbleSizesModel(model.c);
            // A loaded 3D flag can only turn the effect on, never off.
            if (model.d != null && model.d.c)
            {
                this.Has3DEffect = true;
            }
            this.dataPoints.LoadModels(model.f, this.GetWorkbook());
        }

        /// <summary>
        /// Writes the common series data. The index is indexOverride or DefaultIndex, and the order
        /// is zero-based.
        /// </summary>
        void FillCategoryData(GrapeCity.Documents.Excel.Drawing.OOModels.CategoryData data, DrawingContext2 context, bool reuse = true)
        {
            ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).a = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)((this.indexOverride != -1) ? this.indexOverride : this.DefaultIndex);
            // An unset plot order writes DefaultIndex; an explicit order p writes p − 1, so 3
            // becomes 2.
            if (this.plotOrder == -1)
            {
                ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).b = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)this.DefaultIndex;
            }
            else
            {
                ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).b = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)(this.plotOrder - 1); // zero-based.
            }
            data.c = this.BuildSeriesTitle();
            data.d = this.BuildFormat(context, reuse);
            data.a = this.BuildXValuesModel(reuse);
            data.b = this.BuildValuesModel();
            data.f = this.BuildDataPoints(context, reuse, false);
            data.g = this.BuildDataLabels(context, reuse);
            data.r = this.BuildTrendlines(context, reuse);

            data.s = this.BuildErrorBars(context, reuse);
            data.t = this.BuildExtensionList(context, reuse);
        }
        /// <summary>
        /// Reads the common data back in a fixed order: index and order, title, format, categories,
        /// values, labels, trendlines, error bars, extensions.
        /// </summary>
        void LoadCategoryData(GrapeCity.Documents.Excel.Drawing.OOModels.CategoryData data)
        {
            // A missing index clears indexOverride, so DefaultIndex applies.
            if (((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).a != null)
            {
                this.indexOverride = (int)((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).a.b;
            }
            else
            {
                this.indexOverride = -1;
            }

            // A missing order clears plotOrder, so the collection position decides it.
            if (((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).b != null)
            {
                this.plotOrder = (int)((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).b.b + 1; // Zero-based in the file.
            }
            else
            {
                this.plotOrder = -1;
            }

            // The title loads before the data so the name formula binds first.
            this.LoadSeriesTitle(data.c);
            this.LoadFormat(data.d, this.GetWorkbook());
            this.LoadXValuesModel(data.a);
            this.LoadValuesModel(data.b);
            this.LoadDataLabels(data.g);
            this.LoadTrendlines(data.r, this.GetWorkbook());
            this.LoadErrorBars(data.s, this.GetWorkbook());
            this.LoadExtensionList(data.t);
        }

        /// <summary>
        /// Starts from the ids kept from loading (the list itself when reusing, otherwise a()
        /// results) and appends the ListIndex of each value axis in this series' axis group.
        /// </summary>
        List<GrapeCity.Documents.Excel.Drawing.OOModels.ChartExAxisId> BuildAxisIds(DrawingContext2 context, bool reuse = true)
        {
            List<GrapeCity.Documents.Excel.Drawing.OOModels.ChartExAxisId> ids;
            if (this.axisIdModels != null)
            {
                if (reuse)
                {
                    ids = this.axisIdModels;
                }
                else
                {
                    ids = new List<GrapeCity.Documents.Excel.Drawing.OOModels.ChartExAxisId>();
                    foreach (var item in this.axisIdModels)
                    {
                        ids.Add(item.a());
                    }
                }
            }
            else
            {
                ids = new List<GrapeCity.Documents.Excel.Drawing.OOModels.ChartExAxisId>();
            }
            // Only value axes of the same axis group are referenced.
            foreach (Axis2 axis in this.Chart.Axes)
            {
                if (axis.AxisGroup == this.axisGroup &&
                    axis.Type == AxisType.Value)
                {
                    ids.Add(new GrapeCity.Documents.Excel.Drawing.OOModels.ChartExAxisId()
                    {
                        b = axis.ListIndex
                    });
                }
            }

            return ids;
        }

        void LoadAxisIds(List<GrapeCity.Documents.Excel.Drawing.OOModels.ChartExAxisId> ids, DrawingContext2 context)
        {
            // Keeps the loaded list for rebuilding and copies each id into axisIds.
            this.axisIdModels = ids;
            if ((ids != null) && (ids.Count > 0))
            {
                for (int m = 0; m < ids.Count; m++)
                {
                    var id = ids[m];
                    this.axisIds.Add(id.b);
                }
            }
        }

        /// <summary>
        /// Writes the category and values formulas. Categories are written without folder paths and
        /// values with them.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ChartExSeriesData BuildDataRefs(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ChartExSeriesData ret = null;
            if (this.dataRefsModel != null)
            {
                ret = reuse ? this.dataRefsModel : this.dataRefsModel.a();
            }
            else
            {
                ret = new GrapeCity.Documents.Excel.Drawing.OOModels.ChartExSeriesData();
            }
            // Literal data is not written here; only bound formulas are.
            string categories = this.GetXValuesFormula(false, false);
            if (!string.IsNullOrEmpty(categories))
            {
                ret.c = categories;
            }
            string valuesText = this.GetValuesFormula(false, true);
            if (!string.IsNullOrEmpty(valuesText))
            {
                ret.d = valuesText;
            }
            return ret;
        }

        /// <summary>
        /// Binds the category and values formulas of an extended series. Missing text clears the
        /// corresponding literal data.
        /// </summary>
        void LoadDataRefs(GrapeCity.Documents.Excel.Drawing.OOModels.ChartExSeriesData model, DrawingContext2 context)
        {
            this.dataRefsModel = model;
            // Defined names of the workbook are used to resolve names used as references.
            INameCollection names = this.SheetData.aaj.CellMap.Names;
            string categories = null;
            string valuesText = null;
            if (model != null)
            {
                categories = model.c;
                valuesText = model.d;
            }
            if (!string.IsNullOrEmpty(categories))
            {
                CellFormat5 definedName = null;
                // A defined name is replaced by the formula it stands for (its Text) before binding.
                if (names.lq(categories, out definedName))
                {
                    this.SetXValuesFormula(definedName.Text, false);
                }
                else
                {
                    this.SetXValuesFormula(categories, false);
                }
            }
            else
            {
                // No categories in the element clears any existing ones.
                this.SetXValues(null);
            }
            if (!string.IsNullOrEmpty(valuesText))
            {
                CellFormat5 definedName2 = null;
                if (names.lq(valuesText, out definedName2))
                {
                    this.SetValuesFormula(definedName2.Text, false);
                }
                else
                {
                    this.SetValuesFormula(valuesText, false);
                }
            }
            else
            {
                // No values in the element clears any existing ones.
                this.SetValues(null);
            }
        }

        /// <summary>
        /// Layout properties are written back as loaded, or empty when none were loaded.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ValueColors BuildLayoutProperties(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ValueColors retval;
            if (this.layoutPropertiesModel != null)
            {
                retval = reuse ? this.layoutPropertiesModel : this.layoutPropertiesModel.a();
            }
            else
            {
                retval = new GrapeCity.Documents.Excel.Drawing.OOModels.ValueColors();
            }
            return retval;
        }

        void LoadLayoutProperties(GrapeCity.Documents.Excel.Drawing.OOModels.ValueColors model)
        {
            this.layoutPropertiesModel = model;
        }

        /// <summary>
        /// Format overrides are written back as loaded, or empty when none were loaded.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ValueColorPositions BuildFormatOverrides(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ValueColorPositions retval;
            if (this.formatOverridesModel != null)
            {
                retval = reuse ? this.formatOverridesModel : this.formatOverridesModel.a();
            }
            else
            {
                retval = new GrapeCity.Documents.Excel.Drawing.OOModels.ValueColorPositions();
            }
            return retval;
        }

        void LoadFormatOverrides(GrapeCity.Documents.Excel.Drawing.OOModels.ValueColorPositions model)
        {
            this.formatOverridesModel = model;
        }

        /// <summary>
        /// Rebuilds layout settings on top of the loaded element, if any.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ChartExLayoutProperties BuildLayoutSettings(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ChartExLayoutProperties retval;
            if (this.layoutSettingsModel != null)
            {
                retval = reuse ? this.layoutSettingsModel : this.layoutSettingsModel.a();
            }
            else
            {
                retval = new GrapeCity.Documents.Excel.Drawing.OOModels.ChartExLayoutProperties();
            }

            // Subtotals, visibility settings and statistics are null for types that do not use
            // them.
            retval.q = this.BuildSubtotals(context, reuse);
            retval.l = this.BuildVisibilitySettings(context, reuse);
            retval.p = this.BuildStatistics(context, reuse);
            // Only Histogram writes bin settings. A categorical histogram writes an empty HistogramAggregation
            // marker when hasCategoricalBins is set, and the other bin kinds write binning and
            // drop that marker.
            if (this.ChartType == ChartType.Histogram)
            {
                if (this.binsType == BinsType.BinsTypeCategorical)
                {
                    if (this.hasCategoricalBins)
                    {
                        retval.m = new GrapeCity.Documents.Excel.Drawing.OOModels.HistogramAggregation();
                    }
                }
                else
                {
                    retval.n = this.BuildBinning(context, reuse);
                    retval.m = null;
                }
            }

            // The parent label option is always written.
            retval.j = new GrapeCity.Documents.Excel.Drawing.OOModels.ParentLabelLayout() { b = (GrapeCity.Documents.Excel.Drawing.OOModels.LabelAlignment2)this.parentLabelOptions };
            // Region label layout, extra options and the r list are carried over only when the
            // loaded element had them.
            if (this.layoutSettingsModel != null)
            {
                if (this.layoutSettingsModel.k != null)
                {
                    retval.k = new GrapeCity.Documents.Excel.Drawing.OOModels.RegionLabelLayoutElement() { b = this.layoutSettingsModel.k.b };
                }
                if (this.layoutSettingsModel.o != null)
                {
                    retval.o = this.BuildExtraOptions(context, reuse);
                }
                if (this.layoutSettingsModel.r != null && this.layoutSettingsModel.r.Count > 0)
                {
                    retval.r = this.layoutSettingsModel.r;
                }
            }
            return retval;
        }

        /// <summary>
        /// Reads layout settings: parent label option, bins, visibility flags, subtotals and
        /// quartile method.
        /// </summary>
        void LoadLayoutSettings(GrapeCity.Documents.Excel.Drawing.OOModels.ChartExLayoutProperties model, DrawingContext2 context)
        {
            this.layoutSettingsModel = model;
            if (model != null)
            {
                if (model.j != null)
                {
                    this.parentLabelOptions = (ParentDataLabelOptions)model.j.b;
                }
                // An aggregation element means categorical bins; otherwise binning, when present,
                // decides the bin type.
                if (model.m != null)
                {
                    this.hasCategoricalBins = true;
                    this.binsType = BinsType.BinsTypeCategorical;
                }
                else if (model.n != null)
                {
                    this.LoadBinning(model.n, context);
                }
                if (model.l != null)
                {
                    this.LoadVisibilitySettings(model.l, context);
                }
                if (model.q != null && model.q.Indices != null && model.q.Indices.Count > 0)
                {
                    this.LoadSubtotals(model.q, context);
                }
                // Only an inclusive quartile method turns binsAreInclusive on.
                if (model.p != null)
                {
                    this.binsAreInclusive = model.p.c == GrapeCity.Documents.Excel.Drawing.OOModels.QuartileMethod.inclusive;
                }
            }
        }

        /// <summary>
        /// Only Waterfall and BoxWhisker write these flags.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.StatisticsVisibility BuildVisibilitySettings(DrawingContext2 context, bool reuse = true)
        {
            if ((this.ChartType != ChartType.Waterfall) && (this.ChartType != ChartType.BoxWhisker))
            {
                return null;
            }
            // All five round-tripped flags are written together.
            return new GrapeCity.Documents.Excel.Drawing.OOModels.StatisticsVisibility() { k = this.showFirstTotalValue, m = this.showMeanLine, o = this.bubbleSizesReady, q = this.isNameLoaded, s = this.autoPlotOrder };
        }

        void LoadVisibilitySettings(GrapeCity.Documents.Excel.Drawing.OOModels.StatisticsVisibility model, DrawingContext2 context)
        {
            this.showFirstTotalValue = model.k;
            this.isNameLoaded = model.q;
            this.showMeanLine = model.m;
            this.bubbleSizesReady = model.o;
            this.autoPlotOrder = model.s;
        }

        /// <summary>
        /// Only BoxWhisker writes the quartile method.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.BoxWhiskerStatistics BuildStatistics(DrawingContext2 context, bool reuse = true)
        {
            if (this.ChartType != ChartType.BoxWhisker)
            {
                return null;
            }
            return new GrapeCity.Documents.Excel.Drawing.OOModels.BoxWhiskerStatistics { c = this.binsAreInclusive ? GrapeCity.Documents.Excel.Drawing.OOModels.QuartileMethod.inclusive : GrapeCity.Documents.Excel.Drawing.OOModels.QuartileMethod.exclusive };
        }

        /// <summary>
        /// Only Waterfall writes subtotal indexes.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.IndexList BuildSubtotals(DrawingContext2 context, bool reuse = true)
        {
            if (this.ChartType != ChartType.Waterfall)
            {
                return null;
            }

            GrapeCity.Documents.Excel.Drawing.OOModels.IndexList retval = new GrapeCity.Documents.Excel.Drawing.OOModels.IndexList();
            // Each point flagged as a total contributes its Index.
            for (int i = 0; i < this.dataPoints.PointCount; i++)
            {
                if (this.dataPoints[i].IsTotal)
                {
                    retval.Indices.Add((uint)this.dataPoints[i].Index);
                }
            }
            return retval;
        }

        /// <summary>
        /// Marks stored subtotal indexes as totals; indexes without an existing point are skipped.
        /// </summary>
        void LoadSubtotals(GrapeCity.Documents.Excel.Drawing.OOModels.IndexList model, DrawingContext2 context)
        {
            foreach (uint index in model.Indices)
            {
                LabelContext point = this.dataPoints.GetExistingPoint((int)index);
                if (point != null)
                {
                    point.IsTotal = true;
                }
            }
        }

        /// <summary>
        /// Writes histogram binning: width for BinSize, count for BinCount, and start and end as
        /// invariant text when set. The closed side is always IntervalClosedSide.r.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.HistogramBinning BuildBinning(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.HistogramBinning retval = new GrapeCity.Documents.Excel.Drawing.OOModels.HistogramBinning();
            retval.h = GrapeCity.Documents.Excel.Drawing.OOModels.IntervalClosedSide.r;
            if (this.binsType == BinsType.BinsTypeBinSize)
            {
                retval.f = this.binWidth;
            }
            else if (this.binsType == BinsType.BinsTypeBinCount)
            {
                retval.g = this.binCount;
            }

            // Start and end are written only when their Has flags are set.
            if (this.hasBinEnd)
            {
                if (this.binEnd == this.autoBinEnd)
                {
                    retval.i = "auto";
                }
                else
                {
                    retval.i = this.binEnd.ToString(CultureInfo.InvariantCulture);
                }
            }
            if (this.hasBinStart)
            {
                if (this.binStart == this.autoBinStart)
                {
                    retval.j = "auto";
                }
                else
                {
                    retval.j = this.binStart.ToString(CultureInfo.InvariantCulture);
                }
            }

            return retval;
        }

        /// <summary>
        /// Reads histogram binning. A value of -1 marks a missing width or count, and width wins
        /// over count.
        /// </summary>
        void LoadBinning(GrapeCity.Documents.Excel.Drawing.OOModels.HistogramBinning model, DrawingContext2 context)
        {
            // Width and count are read from the element, not derived.
            if (model.f != -1)
            {
                this.binWidth = model.f;
                this.binsType = BinsType.BinsTypeBinSize;
            }
            else if (model.g != -1)
            {
                this.binCount = model.g;
                this.binsType = BinsType.BinsTypeBinCount;
            }
            else if (model.h != null)
            {
                this.binsType = BinsType.BinsTypeAutomatic;
            }

            // "auto" turns the flag on without a value. Other text is parsed as invariant:
            // "1,000.5" becomes 1000.5. Text that does not parse is ignored.
            if (!string.IsNullOrEmpty(model.i))
            {
                if (string.Equals(model.i, "auto"))
                {
                    this.hasBinEnd = true;
                }
                else
                {
                    double parsedEnd;
                    if (double.TryParse(model.i, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedEnd))
                    {
                        this.hasBinEnd = true;
                        this.binEnd = parsedEnd;
                    }
                }
            }
            if (!string.IsNullOrEmpty(model.j))
            {
                if (string.Equals(model.j, "auto"))
                {
                    this.hasBinStart = true;
                }
                else
                {
                    double parsedStart;
                    if (double.TryParse(model.j, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedStart))
                    {
                        this.hasBinStart = true;
                        this.binStart = parsedStart;
                    }
                }
            }
        }

        /// <summary>
        /// Extra options are written back as loaded, or empty when none were loaded.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.Geography BuildExtraOptions(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.Geography retval;
            if (this.extraOptionsModel != null)
            {
                retval = reuse ? this.extraOptionsModel : this.extraOptionsModel.a();
            }
            else
            {
                retval = new GrapeCity.Documents.Excel.Drawing.OOModels.Geography();
            }
            return retval;
        }

        void LoadExtraOptions(GrapeCity.Documents.Excel.Drawing.OOModels.Geography model)
        {
            this.extraOptionsModel = model;
        }

        /// <summary>
        /// Writes X/Y series data. The order is the one-based PlotOrder minus one, so an unset
        /// order writes SeriesIndex.
        /// </summary>
        void FillScatterData(GrapeCity.Documents.Excel.Drawing.OOModels.ScatterData data, DrawingContext2 context, bool reuse = true)
        {
            ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).a = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)(this.indexOverride != -1 ? this.indexOverride : this.DefaultIndex);

            ((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).b = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)(this.PlotOrder - 1);

            // Same sub-elements as category data, minus the data points, which the scatter and
            // bubble builders add.
            data.c = this.BuildSeriesTitle();
            data.d = this.BuildFormat(context, reuse);
            data.a = this.BuildXValuesModel(reuse);
            data.b = this.BuildValuesModel();
            data.g = this.BuildDataLabels(context, reuse);
            data.r = this.BuildTrendlines(context, reuse);
            data.s = this.BuildErrorBars(context, reuse);
            data.t = this.BuildExtensionList(context, reuse);
        }

        /// <summary>
        /// Reads X/Y series data in the same order as LoadCategoryData.
        /// </summary>
        void LoadScatterData(GrapeCity.Documents.Excel.Drawing.OOModels.ScatterData data)
        {
            if (((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).a != null)
            {
                this.indexOverride = (int)((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).a.b;
            }
            else
            {
                this.indexOverride = -1;
            }
            if (((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).b != null)
            {
                this.plotOrder = (int)((GrapeCity.Documents.Excel.Drawing.OOModels.SeriesBase)data).b.b + 1; // Zero-based in the file.
            }
            else
            {
                this.plotOrder = -1;
            }

            this.LoadSeriesTitle(data.c);
            this.LoadFormat(data.d, this.GetWorkbook());
            this.LoadXValuesModel(data.a);
            this.LoadValuesModel(data.b);
            // Re-applies a dirty values formula so the length below is current.
            this.LoadValues();
            if (data.a == null && this.values != null && this.values.Length > 0)
            {
                this.ResetXValueRange(this.values.Length); // Fills category labels if they are omitted.
            }
            this.LoadDataLabels(data.g);
            this.LoadTrendlines(data.r, this.GetWorkbook());
            this.LoadErrorBars(data.s, this.GetWorkbook());
            this.LoadExtensionList(data.t);
        }

        /// <summary>
        /// Labels are written when they are on or any point has its own label, and only if the
        /// labels object exists.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.DataLabels BuildDataLabels(DrawingContext2 context, bool reuse = true)
        {
            // A point-level label alone makes the series write its labels element.
            if (this.HasDataLabels || this.dataPoints.AnyPointHasOwnLabel)
            {
                if (this.dataLabels != null)
                {
                    return this.dataLabels.BuildModel(context, reuse);
                }
            }
            return null;
        }
        /// <summary>
        /// An empty list when there are no trendlines.
        /// </summary>
        List<GrapeCity.Documents.Excel.Drawing.OOModels.TrendlineElement> BuildTrendlines(DrawingContext2 context, bool reuse = true)
        {
            List<GrapeCity.Documents.Excel.Drawing.OOModels.TrendlineElement> retval = new List<GrapeCity.Documents.Excel.Drawing.OOModels.TrendlineElement>();
            if (this.trendlines.Count > 0)
            {
                using (IEnumerator<ChartTrendline> enumerator = this.trendlines.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        retval.Add(enumerator.Current.BuildModel(context, reuse));
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// The presence of a labels element turns labels on.
        /// </summary>
        void LoadDataLabels(GrapeCity.Documents.Excel.Drawing.OOModels.DataLabels model)
        {
            if (model != null)
            {
                this.hasDataLabels = true;
                this.DataLabels.LoadFromModel(model, this.GetWorkbook());
            }
            else
            {
                this.hasDataLabels = false;
            }
        }
        /// <summary>
        /// Loads trendlines into the existing collection, or replaces it with an empty one when
        /// none are stored.
        /// </summary>
        void LoadTrendlines(List<GrapeCity.Documents.Excel.Drawing.OOModels.TrendlineElement> models, DrawingContext2 context)
        {
            if (models != null)
            {
                this.trendlines.LoadFromModels(models, context);
            }
            else
            {
                this.trendlines = new TrendlineCollection(this);
            }
        }

        /// <summary>
        /// Loads error bars. Direction x goes to the X bars; anything else, including a missing
        /// direction, goes to the Y bars.
        /// </summary>
        void LoadErrorBars(List<GrapeCity.Documents.Excel.Drawing.OOModels.ErrorBarsElement> models, DrawingContext2 context)
        {
            if (models != null && models.Count > 0)
            {
                foreach (var model in models)
                {
                    if (model != null)
                    {
                        this.hasErrorBars = true;
                        // Loading goes through XErrorBars and YErrorBars, which create the bars
                        // and throw for chart types that do not support them.
                        if ((model.j != null) && (model.j.b == GrapeCity.Documents.Excel.Drawing.OOModels.ErrorDirection.x))
                        {
                            this.hasXErrorBars = true;
                            this.XErrorBars.LoadFromModel(model, context);
                        }
                        else
                        {
                            this.hasYErrorBars = true;
                            this.YErrorBars.LoadFromModel(model, context);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes error bars only when they are on and the type supports them.
        /// </summary>
        List<GrapeCity.Documents.Excel.Drawing.OOModels.ErrorBarsElement> BuildErrorBars(DrawingContext2 context, bool reuse = true)
        {
            List<GrapeCity.Documents.Excel.Drawing.OOModels.ErrorBarsElement> retval = new List<GrapeCity.Documents.Excel.Drawing.OOModels.ErrorBarsElement>();
            if (this.hasErrorBars && AnchorHelper.SupportsErrorBars(this.ChartType))
            {
                // X bars are written only for AnchorHelper.as and AnchorHelper.au types; bars with
                // Include 0 are skipped.
                if (this.hasXErrorBars && this.xErrorBars.Include != 0)
                {
                    if (AnchorHelper.@as(this.ChartType) || AnchorHelper.au(this.ChartType))
                    {
                        retval.Add(this.xErrorBars.BuildModel(context, reuse));
                    }
                }
                if (this.hasYErrorBars && this.yErrorBars.Include != 0)
                {
                    retval.Add(this.yErrorBars.BuildModel(context, reuse));
                }
            }
            return retval;
        }

        /// <summary>
        /// Loads categories. A formula wins over the cached items: the formula is bound, and the
        /// cache is used only in DiscardFormulaOnly mode when binding failed (xValuesFormula is
        /// null).
        /// </summary>
        void LoadXValuesModel(GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource model)
        {
            if (model == null)
            {
                this.SetXValues(null);
                return;
            }

            string formula;
            List<object> list;
            // Formula text and cached items are split out of the element.
            this.ReadXValuesModel(model, out formula, out list);

            if (!string.IsNullOrEmpty(formula))
            {
                this.SetXValuesFormula(formula, false);
                if (this.UsesDiscardFormulas() && list != null && this.xValuesFormula == null)
                {
                    this.SetXValues(list.ToArray());
                }
            }
            else
            {
                // Without a formula the cached items become literal categories.
                if (list != null)
                {
                    this.SetXValues(list.ToArray());
                }
                else
                {
                    this.SetXValues(null);
                }
            }
        }
        /// <summary>
        /// Loads values with the same precedence as categories.
        /// </summary>
        void LoadValuesModel(GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource model)
        {
            if (model == null)
            {
                this.SetValues(null);
                return;
            }

            string formula;
            List<double?> list;
            this.ReadNumericModel(model, out formula, out list);

            if (!string.IsNullOrEmpty(formula))
            {
                this.SetValuesFormula(formula, false);
                // The cache replaces a failed binding in DiscardFormulaOnly mode.
                if (list != null && this.valuesFormula == null && this.UsesDiscardFormulas())
                {
                    this.SetValues(list.ToArray());
                }
                else if (list != null && TryGetFormulaResult(this.valuesFormula, out var target))
                {
                    // When the bound references include one with ab set, the cached numbers are
                    // applied with UpdateValueNumbers, which keeps the formula bound.
                    if (AnchorHelper.GetReferences(target.Parsed.m, false).Any(cell => cell.ab))
                    {
                        this.UpdateValueNumbers(list.ToArray());
                    }
                }
            }
            else
            {
                if (list != null)
                {
                    this.SetValues(list.ToArray());
                }
                else
                {
                    this.SetValues(null);
                }
            }
        }
        /// <summary>
        /// Loads bubble sizes. With calculation disabled the formula is not bound, and the cached
        /// sizes become literal data.
        /// </summary>
        void LoadBubbleSizesModel(GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource model)
        {
            if (model == null)
            {
                this.SetBubbleSizesCore(null);
                return;
            }

            string formula;
            List<double?> list;
            this.ReadNumericModel(model, out formula, out list);

            if (!string.IsNullOrEmpty(formula))
            {
                if ((this.SheetData != null) && (this.SheetData.Workbook != null) && this.SheetData.Workbook.EnableCalculation)
                {
                    this.SetBubbleSizesFormula(formula, false);
                    if (this.UsesDiscardFormulas() && list != null && this.bubbleSizesFormula == null)
                    {
                        this.SetBubbleSizesCore(list.ToArray());
                    }
                }
                else if (list != null)
                {
                    // Without calculation the cache is used even when a formula exists.
                    this.SetBubbleSizesCore(list.ToArray());
                }
            }
            else
            {
                if (list != null)
                {
                    this.SetBubbleSizesCore(list.ToArray());
                }
                else
                {
                    this.SetBubbleSizesCore(null);
                }
            }
        }
        /// <summary>
        /// True when the workbook discards bad formulas instead of throwing; the loaders then fall
        /// back to cached data.
        /// </summary>
        internal bool UsesDiscardFormulas() => this.InvalidFormulaMode == InvalidFormulaHandling.DiscardFormulaOnly;
        /// <summary>
        /// Always builds a new element; no loaded surface element is reused.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.RadarSeriesElement BuildSurfaceModel(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.RadarSeriesElement surface = new GrapeCity.Documents.Excel.Drawing.OOModels.RadarSeriesElement();
            this.FillCategoryData(surface, context, reuse);
            return surface;
        }
        void LoadSurfaceModel(GrapeCity.Documents.Excel.Drawing.OOModels.RadarSeriesElement model)
        {
            this.LoadCategoryData(model);
        }

        GrapeCity.Documents.Excel.Drawing.OOModels.PictureOptions BuildPictureOptions()
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.PictureOptions options = new GrapeCity.Documents.Excel.Drawing.OOModels.PictureOptions();
            options.i = (GrapeCity.Documents.Excel.Drawing.OOModels.PictureFormat)AnchorHelper.ToPictureLayoutKind(this.PictureType);
            // The stack unit is written only for StackScale.
            if (this.PictureType == DrawingPictureType.StackScale)
            {
                options.j = (GrapeCity.Documents.Excel.Drawing.OOModels.PictureStackUnit)this.PictureUnit;
            }
            return options;
        }
        void LoadPictureOptions(GrapeCity.Documents.Excel.Drawing.OOModels.PictureOptions options)
        {
            // Without options, picture type and unit return to Stretch and 1 and their FormatState
            // flags are cleared.
            if (options == null)
            {
                this.pictureType = DrawingPictureType.Stretch;
                this.ResetSetting(FormatState.PictureType);
                this.pictureUnit = 1;
                this.ResetSetting(FormatState.PictureUnit);
                return;
            }

            if (options.i != null)
            {
                this.PictureType = AnchorHelper.ToPictureType(options.i.b);
            }
            if (options.j != null)
            {
                this.PictureUnit = options.j.b;
            }
        }

        /// <summary>
        /// Builds the extended series title. It returns null when there is neither a literal name
        /// nor a name cell.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText BuildSeriesText(DrawingContext2 context, bool reuse = true)
        {
            this.EnsureName();

            GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText ret = null;
            if (this.seriesTextModel != null)
            {
                ret = reuse ? this.seriesTextModel : this.seriesTextModel.a();
            }
            else
            {
                ret = new GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText();
            }

            // Checked after the element is chosen, so a title without any name returns null even
            // when one was loaded.
            if (string.IsNullOrEmpty(this.name) && this.nameCell == null)
            {
                return null;
            }

            // Text titles carry the name formula (with folder path) when a cell is bound and the
            // literal name when it is non-empty.
            if (this.hasTextTitle)
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.ChartExTextData text = new GrapeCity.Documents.Excel.Drawing.OOModels.ChartExTextData();
                if (this.nameCell != null)
                {
                    text.c = new GrapeCity.Documents.Excel.Drawing.OOModels.ChartExFormula()
                    {
                        d = this.GetNameFormula(false, true)
                    };
                }
                if (!string.IsNullOrEmpty(this.name))
                {
                    text.d = this.Name;
                }

                ret.f = text;
            }
            else if (this.hasRichTitle)
            {
                // Rich titles come from titleModel.
                return this.titleModel.ToModel(context, reuse);
            }
            return ret;
        }
        /// <summary>
        /// Loads the extended series title. A missing element clears the name.
        /// </summary>
        void LoadSeriesText(GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText model, DrawingContext2 context)
        {
            this.seriesTextModel = model;
            if (model == null)
            {
                this.SetNameCore(null);
                return;
            }
            string formula = null;
            string title = null;
            if (model.f != null)
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.ChartExTextData text = model.f;
                if (text.c != null && text.c.d != null)
                {
                    formula = text.c.d;
                }
                if (text.d != null)
                {
                    title = text.d;
                }

                // The formula binds first. If binding throws ArgumentException, or fails in
                // DiscardFormulaOnly mode, the cached title text becomes the literal name.
                if (formula != null)
                {
                    try
                    {
                        this.SetNameFormulaReference(formula, false);
                        if (this.UsesDiscardFormulas() && this.nameFormula == null && title != null)
                        {
                            this.SetNameCore(title);
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        if (this.UsesDiscardFormulas() && title != null)
                        {
                            this.SetNameCore(title);
                        }
                    }
                }
                else if (title != null)
                {
                    // A title without a formula becomes the literal name.
                    this.SetNameCore(title);
                }

                this.hasTextTitle = true;
                return;
            }

            // Rich titles become the literal name through titleModel.Text.
            if (model.e != null)
            {
                this.titleModel = new FormatBlock(this.Chart.Container, this.Chart.PlotArea.DefaultFont);
                this.titleModel.LoadFromModel(model, context);

                this.SetNameCore(this.titleModel.Text);
                this.hasRichTitle = true;
            }
        }
        /// <summary>
        /// Builds the series title. A literal name is written directly; a name cell writes its
        /// formula plus a one-entry string cache holding the current name.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText2 BuildSeriesTitle()
        {
            this.EnsureName();

            // Neither a literal name nor a name cell means no title.
            if (string.IsNullOrEmpty(this.name) && this.nameCell == null)
            {
                return null;
            }

            GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText2 seriesTitle = new GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText2();
            if (this.nameCell == null)
            {
                seriesTitle.d = this.Name;
            }
            else
            {
                seriesTitle.c = new GrapeCity.Documents.Excel.Drawing.OOModels.StringReference();
                seriesTitle.c.d = this.GetNameFormula(false, true);
                seriesTitle.c.e = new GrapeCity.Documents.Excel.Drawing.OOModels.StringCache();
                // The cache declares one point, index 0, holding the name read from the cell.
                seriesTitle.c.e.d = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)1;
                seriesTitle.c.e.e.Add(new GrapeCity.Documents.Excel.Drawing.OOModels.StringPoint() { d = 0, c = this.Name });
            }
            return seriesTitle;
        }
        /// <summary>
        /// Loads the series title. A missing element clears the name.
        /// </summary>
        void LoadSeriesTitle(GrapeCity.Documents.Excel.Drawing.OOModels.SeriesText2 tx)
        {
            if (tx == null)
            {
                this.SetNameCore(null);
                return;
            }

            string formula = null;
            string title = null;

            // Only one leading '=' is removed.
            if (tx.c != null)
            {
                if (!string.IsNullOrEmpty(tx.c.d))
                {
                    formula = tx.c.d;
                    if (formula.StartsWith("="))
                    {
                        formula = formula.Substring(1); // remove an equal sign char.
                    }
                }

                // The cached text joins all cached string points without a separator.
                if (tx.c.e != null && tx.c.e.e != null)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var point in tx.c.e.e)
                    {
                        sb.Append(point.c);
                    }
                    title = sb.ToString();
                }
            }
            else if (!string.IsNullOrEmpty(tx.d))
            {
                title = tx.d;
            }

            // The formula binds first; when it fails under DiscardFormulaOnly, the cached text is
            // used as the literal name.
            if (!string.IsNullOrEmpty(formula))
            {
                try
                {
                    this.SetNameFormulaReference(formula, false);
                    if (this.UsesDiscardFormulas() && this.nameFormula == null && title != null)
                    {
                        this.SetNameCore(title);
                    }
                }
                catch (System.ArgumentException)
                {
                    if (this.UsesDiscardFormulas() && title != null)
                    {
                        this.SetNameCore(title);
                    }
                }
            }
            else if (title != null)
            {
                this.SetNameCore(title);
            }
        }
        /// <summary>
        /// Builds the marker element. The symbol is written unless the style is Automatic, the size
        /// only for a concrete symbol, and the marker format when present.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.MarkerElement BuildMarker(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.MarkerElement marker = new GrapeCity.Documents.Excel.Drawing.OOModels.MarkerElement();
            bool hasContent = false;
            if (this.Marker != MarkerStyle.Automatic)
            {
                marker.e = (GrapeCity.Documents.Excel.Drawing.OOModels.MarkerSymbolElement)AnchorHelper.ToChartSymbol(this.Marker);
                hasContent = true;
            }
            if (this.Marker != MarkerStyle.Automatic && this.Marker != MarkerStyle.None)
            {
                marker.f = (GrapeCity.Documents.Excel.Drawing.OOModels.MarkerSizeElement)this.MarkerSize;
                hasContent = true;
            }
            if (this.markerFormat != null)
            {
                marker.g = this.markerFormat.BuildModel(context, reuse);

                hasContent = true;
            }
            // An Automatic style without a marker format writes no marker element (null).
            if (!hasContent)
            {
                return null;
            }
            return marker;
        }

        /// <summary>
        /// Loads the marker. A missing element means Automatic with no marker format; the size is
        /// read before the style.
        /// </summary>
        void LoadMarker(GrapeCity.Documents.Excel.Drawing.OOModels.MarkerElement model)
        {
            // Marker assignments go through the setter, so the MarkerStyle setting is marked
            // dirty.
            if (model == null)
            {
                this.Marker = MarkerStyle.Automatic;
                this.ClearMarkerFormat();
            }
            else
            {
                // A marker format in the element is loaded into the existing format, created first
                // when missing.
                if (model.g != null)
                {
                    if (this.markerFormat == null)
                    {
                        this.markerFormat = this.CreateMarkerFormat();
                    }
                    this.markerFormat.LoadFromModel(model.g, this.GetWorkbook());
                }
                else
                {
                    this.ClearMarkerFormat();
                }

                if (model.f != null)
                {
                    this.MarkerSize = model.f.b;
                }
                // A missing symbol also means Automatic.
                if (model.e != null)
                {
                    this.Marker = AnchorHelper.ToMarkerStyle(model.e.b);
                }
                else
                {
                    this.Marker = MarkerStyle.Automatic;
                }
            }
        }

        /// <summary>
        /// Detaches the marker format from any shared source and its parent before dropping it.
        /// </summary>
        private void ClearMarkerFormat()
        {
            if (this.markerFormat != null)
            {
                this.markerFormat.ShareFrom(null);

                this.markerFormat.Parent = null;
                this.markerFormat = null;
            }
        }
        /// <summary>
        /// Builds cached and reference data so that the category text cache is saved in the file.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource BuildXValuesModel(bool reuse = true)
        {
            // Multi-level categories use a multi-level reference; flat ones use a string or number
            // cache.
            if (this.IsMultiLevel)
            {
                return this.BuildMultiLevelXValues(reuse);
            }
            else
            {
                return this.BuildSingleLevelXValues();
            }
        }

        /// <summary>
        /// Builds flat categories. Without categories it returns null when there is no formula, or
        /// a bare string reference when there is one.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource BuildSingleLevelXValues()
        {
            this.EnsureXValues();

            GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource categories = new GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource();
            // The formula text includes folder paths.
            string formula = this.GetXValuesFormula(false, true);
            if (this.xValues == null || this.xValues.Length == 0)
            {
                if (string.IsNullOrEmpty(formula))
                {
                    return null;
                }
                else
                {
                    var reference = new GrapeCity.Documents.Excel.Drawing.OOModels.StringReference();
                    reference.d = formula;
                    categories.i = reference;
                    return categories;
                }
            }

            // Series values should be resolved in advance.
            object[] items = this.XValues;
            double?[] numbers;
            // Categories that TryGetNumbers accepts go to a number cache; anything else goes to a
            // string cache. Both are wrapped in a reference when a formula is bound.
            if (AnchorHelper.TryGetNumbers(items, out numbers))
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache cache = this.BuildNumRef(formula, this.XValueRanges, numbers);
                if (string.IsNullOrEmpty(formula))
                {
                    categories.h = cache;
                }
                else
                {
                    var reference = new GrapeCity.Documents.Excel.Drawing.OOModels.NumberReference();
                    reference.e = formula;
                    reference.g = cache;
                    categories.g = reference;
                }
            }
            else
            {
                // Dates in a string cache are written as formatted text.
                var stringCache = this.BuildStringCache(items);
                if (string.IsNullOrEmpty(formula))
                {
                    categories.j = stringCache;
                }
                else
                {
                    var reference = new GrapeCity.Documents.Excel.Drawing.OOModels.StringReference();
                    reference.e = stringCache;
                    reference.d = formula;
                    categories.i = reference;
                }
            }
            return categories;
        }
        /// <summary>
        /// Builds multi-level categories; without categories it returns null.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource BuildMultiLevelXValues(bool reuse = true)
        {
            this.EnsureXValues();

            if (this.xValues == null || this.xValues.Length == 0)
            {
                return null;
            }

            var categories = new GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource();
            string formula = this.GetXValuesFormula(false, true);
            // The cache holds one level per row or column of the first category range.
            var cache = this.BuildMultiLevelCache(reuse);
            var reference = new GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringReference();
            reference.e = cache;
            reference.d = formula;
            categories.f = reference;
            return categories;
        }

        /// <summary>
        /// Reads categories. A number reference or cache (g/h), or a string reference or cache
        /// (i/j), supplies formula and items; otherwise a multi-level reference (f) supplies only
        /// the formula.
        /// </summary>
        void ReadXValuesModel(GrapeCity.Documents.Excel.Drawing.OOModels.SeriesDataSource model, out string formula, out List<object> items)
        {
            formula = null;
            items = null;

            if (model.g != null || model.h != null)
            {
                if (model.g != null && !string.IsNullOrEmpty(model.g.e))
                {
                    formula = model.g.e;
                }
                GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache cache = null;
                if (model.g != null && model.g.g != null)
                {
                    cache = model.g.g;
                }
                else if (model.h != null)
                {
                    cache = model.h;
                }

                if (cache != null && cache.g != null)
                {
                    // The declared point count wins; when it is missing or 0, the number of cached
                    // points is used.
                    int count = cache.f != null && cache.f.b != 0 ? (int)cache.f.b : cache.g.Count;
                    if (cache.g.Count != 0 && count != 0)
                    {
                        // Cached points are placed by their index. Points beyond the count are
                        // dropped and gaps stay null: a count of 4 with points at 0 and 2 gives
                        // [a, null, b, null].
                        object[] array = new object[count];
                        foreach (var point in cache.g)
                        {
                            double? number;
                            AnchorHelper.TryGetNumber(point.d, out number);
                            if (point.e < count)
                            {
                                array[(int)point.e] = number;
                            }
                        }
                        items = new List<object>(array);
                    }
                }
            }
            else if (model.i != null || model.j != null)
            {
                if (model.i != null && !string.IsNullOrEmpty(model.i.d))
                {
                    formula = model.i.d;
                }

                GrapeCity.Documents.Excel.Drawing.OOModels.StringCache cache = null;
                if (model.i != null && model.i.e != null)
                {
                    cache = model.i.e;
                }
                else if (model.j != null)
                {
                    cache = model.j;
                }
                // String caches follow the same index placement.
                if (cache != null && cache.e != null)
                {
                    int count = cache.d != null && cache.d.b != 0 ? (int)cache.d.b : cache.e.Count;
                    if (cache.e.Count != 0 && count != 0)
                    {
                        object[] array = new object[count];
                        foreach (var point in cache.e)
                        {
                            if (point.d < count)
                            {
                                array[(int)point.d] = point.c;
                            }
                        }
                        items = new List<object>(array);
                    }
                }
            }
            else if (model.f != null)
            {
                // Multi-level references supply only their formula; no cached items are read.
                formula = model.f.d;
            }
        }
        /// <summary>
        /// Builds the values element. With neither a formula nor values it returns null.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource BuildValuesModel()
        {
            this.LoadValues();

            GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource source = new GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource();

            string formula = this.GetValuesFormula(false, true);

            if (string.IsNullOrEmpty(formula))
            {
                if (this.values == null || this.values.Length == 0)
                {
                    return null;
                }
            }

            // The cache is built from Values, so IsOfPie series also write the appended total.
            GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache cache = this.BuildNumRef(formula, this.ValueRanges, this.Values);
            if (string.IsNullOrEmpty(formula))
            {
                source.d = cache;
            }
            else
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.NumberReference reference = new GrapeCity.Documents.Excel.Drawing.OOModels.NumberReference();
                reference.e = formula;
                reference.g = cache;
                // Any bound reference with ab set marks the reference's f flag.
                if (TryGetFormulaResult(this.valuesFormula, out var target))
                {
                    if (AnchorHelper.GetReferences(target.Parsed.m, false).Any(cell => cell.ab))
                    {
                        reference.f = true;
                    }
                }
                source.c = reference;
            }
            return source;
        }
        /// <summary>
        /// Reads values. Cached points are taken in list order, ignoring their indexes.
        /// </summary>
        public void ReadNumericModel(GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource model, out string formula, out List<double?> items)
        {
            formula = null;
            items = null;

            if (model.c != null || model.d != null)
            {
                if (model.c != null && !string.IsNullOrEmpty(model.c.e))
                {
                    formula = model.c.e;
                }
                GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache cache = null;
                if (model.c != null && model.c.g != null)
                {
                    cache = model.c.g;
                }
                else if (model.d != null)
                {
                    cache = model.d;
                }

                if (cache != null && cache.g != null && cache.g.Count != 0)
                {
                    items = new List<double?>();
                    foreach (var point in cache.g)
                    {
                        double? number;
                        // Values that do not convert become 0.
                        if (AnchorHelper.TryGetNumber(point.d, out number))
                        {
                            items.Add(number);
                        }
                        else
                        {
                            items.Add(0);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Always returns a source, even with no sizes.
        /// </summary>
        private GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource BuildBubbleSizesModel()
        {
            this.EnsureBubbleSizes();

            GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource source = new GrapeCity.Documents.Excel.Drawing.OOModels.NumberSource();

            string formula = this.GetBubbleSizesFormula(false, true);
            // BubbleSizes derives 1 for each non-null value when none are stored.
            GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache cache = this.BuildNumRef(formula, this.BubbleSizeRanges, this.BubbleSizes);
            if (string.IsNullOrEmpty(formula))
            {
                source.d = cache;
            }
            else
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.NumberReference reference = new GrapeCity.Documents.Excel.Drawing.OOModels.NumberReference();
                reference.e = formula;
                reference.g = cache;
                source.c = reference;
            }
            return source;
        }
        /// <summary>
        /// Builds a number cache. Numbers are written invariantly, null and NaN as #N/A, and
        /// infinities clamped to double.MinValue/MaxValue.
        /// </summary>
        internal GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache BuildNumRef(string formula, List<CellReference> ranges, double?[] numbers)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache cache = new GrapeCity.Documents.Excel.Drawing.OOModels.NumberCache();
            string generalFormat = "General";
            // "General" is the default cache format.
            cache.e = generalFormat;
            if (numbers == null || numbers.Length == 0)
            {
                return cache;
            }

            // Pivot-linked charts write pivotValues keyed by category index: CalcError becomes
            // #N/A, strings become "0", and anything else is written with FormatContext.e.
            if (this.Chart.LinkedTable != null)
            {
                cache.f = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)(this.pivotLastIndex + 1);
                foreach (var item in this.pivotValues)
                {
                    var point = new GrapeCity.Documents.Excel.Drawing.OOModels.CachedValue();
                    point.e = (uint)item.Key;
                    if (item.Value is CalcError)
                    {
                        point.d = "#N/A";
                    }
                    else if (item.Value is string)
                    {
                        point.d = "0";
                    }
                    else
                    {
                        point.d = Convert.ToString(item.Value, FormatContext.e);
                    }
                    cache.g.Add(point);
                }
                return cache;
            }

            // The declared count is the array length, gaps included.
            cache.f = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)numbers.Length;
            for (int i = 0; i < numbers.Length; i++)
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.CachedValue point = new GrapeCity.Documents.Excel.Drawing.OOModels.CachedValue();
                point.e = (uint)i; // Zero-based
                if (numbers[i] != null && !double.IsNaN(numbers[i].Value))
                {
                    double value = numbers[i].Value;
                    // Infinities are clamped to the largest finite values.
                    if (double.IsNegativeInfinity(value))
                    {
                        point.d = Convert.ToString(double.MinValue, FormatContext.e);
                    }
                    else if (double.IsPositiveInfinity(value))
                    {
                        point.d = Convert.ToString(double.MaxValue, FormatContext.e);
                    }
                    else
                    {
                        point.d = Convert.ToString(value, FormatContext.e);
                    }
                }
                else
                {
                    point.d = "#N/A";
                }
                cache.g.Add(point);
            }

            // Formats are taken from the ranges only when the first reference has ab unset and its
            // sheet exists.
            if (ranges != null && ranges.Count > 0)
            {
                if (!ranges[0].ab)
                {
                    var sheet = this.SheetData.ahk(ranges[0]);
                    if (sheet != null)
                    {
                        List<RenderArea> list = new List<RenderArea>();
                        foreach (CellReference range in ranges)
                        {
                            list.Add(new RenderArea(range.m, range.n, range.y, range.z));
                        }
                        // The combined format of all areas, compacted; if it carries a format
                        // code, it becomes the cache format.
                        var firstCellFormat = sheet.agb(list);
                        firstCellFormat.Compact();
                        if ((firstCellFormat.ndb & StyleParts.FormatCode) == StyleParts.FormatCode)
                        {
                            cache.e = firstCellFormat.nqz;
                        }
                        else
                        {
                            // Otherwise each point whose cell format differs from General gets its
                            // own format, by flat index.
                            var index = 0;
                            foreach (var style in this.GetBubbleCells(ranges))
                            {
                                if (style != null && style.nqz != generalFormat && index < cache.g.Count)
                                {
                                    cache.g[index].f = style.nqz;
                                }
                                index++;
                            }
                        }
                    }
                }
            }

            return cache;
        }
        /// <summary>
        /// Builds a string cache with one point per item, indexed from 0.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.StringCache BuildStringCache(object[] items)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.StringCache cache = new GrapeCity.Documents.Excel.Drawing.OOModels.StringCache();
            cache.d = new GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue()
            {
                b = (uint)items.Length
            };
            // Dates become text in the workbook's short date pattern; other items use
            // FormatContext.e.
            for (int i = 0; i < items.Length; i++)
            {
                // Dates are written as formatted text in the workbook culture, and everything else
                // with FormatContext.e.
                string text = (items[i] is DateTime) ? this.FormatDateValue(items[i]) : Convert.ToString(items[i], FormatContext.e);
                cache.e.Add(new GrapeCity.Documents.Excel.Drawing.OOModels.StringPoint()
                {
                    d = (uint)i,  // Zero-based
                    c = text
                });
            }
            return cache;
        }
        /// <summary>
        /// Builds the multi-level category cache.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringCache BuildMultiLevelCache(bool reuse = true)
        {
            this.EnsureXValues();

            GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringCache cache = new GrapeCity.Documents.Excel.Drawing.OOModels.MultiLevelStringCache();

            // Pivot-linked charts write one level per non-empty pivotCategoryLevels entry,
            // starting from the last level index and going down to the first.
            if (this.Chart.LinkedTable != null)
            {
                cache.d = (GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue)(this.pivotLastIndex + 1);
                for (int i = this.pivotCategoryLevels.Count - 1; i >= 0; i--)
                {
                    if (this.pivotCategoryLevels[i].Count > 0)
                    {
                        GrapeCity.Documents.Excel.Drawing.OOModels.StringCache level = new GrapeCity.Documents.Excel.Drawing.OOModels.StringCache();
                        foreach (var item in this.pivotCategoryLevels[i])
                        {
                            level.e.Add(new GrapeCity.Documents.Excel.Drawing.OOModels.StringPoint()
                            {
                                d = (uint)item.Key,  // Zero-based
                                c = item.Value
                            });
                        }
                        cache.e.Add(level);
                    }
                }

                return cache;
            }
            // The declared count is PointCount.
            cache.d = new GrapeCity.Documents.Excel.Drawing.OOModels.UnsignedIntValue() { b = (uint)this.PointCount };
            {
                // One level per z for PlotBy Columns, or per y otherwise, of the first category
                // range.
                var frameHeight = this.chart.PlotBy == RowCol.Columns ? this.xValueRanges[0].z : this.xValueRanges[0].y;
                for (int m = 0; m < frameHeight; m++)
                {
                    // Cached strings store all values as formatted texts.
                    GrapeCity.Documents.Excel.Drawing.OOModels.StringCache level = new GrapeCity.Documents.Excel.Drawing.OOModels.StringCache();
                    // Each level holds the formatted text of that level for every point.
                    var strings = this.FormatMultiLevelXValues(this.PointCount, null, m);
                    for (int n = 0; n < strings.Count; n++)
                    {
                        level.e.Add(new GrapeCity.Documents.Excel.Drawing.OOModels.StringPoint()
                        {
                            d = (uint)n,  // Zero-based
                            c = strings[n]
                        });
                    }
                    cache.e.Add(level);
                }
            }
            return cache;
        }

        /// <summary>
        /// Builds the extension list: foreColor when it is set, and the label range cache when
        /// labels are on and a label range or literal label values exist.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionListWithFlag BuildExtensionList(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionListWithFlag ret = new GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionListWithFlag();
            // An unset foreColor writes nothing.
            if (this.foreColor != null && this.foreColor.IsSet(false))
            {
                ret.c.Add(this.BuildForegroundExtension(context, reuse));
            }

            // The range cache is written only while labels are shown.
            if (this.HasDataLabels)
            {
                if (this.dataLabels.Range.Range != null || this.dataLabels.Range.Values != null)
                {
                    GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem extension = new GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem();
                    extension.g = new GrapeCity.Documents.Excel.Drawing.OOModels.DataLabelRangeCache() { c = this.dataLabels.Range.Cache };
                    ret.c.Add(extension);
                }
            }
            return ret;
        }

        /// <summary>
        /// Wraps foreColor in a shape properties extension.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem BuildForegroundExtension(DrawingContext2 context, bool reuse = true)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem extension = new GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionItem();
            GrapeCity.Documents.Excel.Drawing.OOModels.ShapePropertiesHolder holder = new GrapeCity.Documents.Excel.Drawing.OOModels.ShapePropertiesHolder();
            holder.b = new GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle();

            // Foreground color
            GrapeCity.Documents.Excel.Drawing.OOModels.ShapeFillBase fill = ((IModelHolder<GrapeCity.Documents.Excel.Drawing.OOModels.ShapeFillBase>)this.foreColor).BuildModel(context, reuse);

            // A ColorReference result goes to u and an AxisLineFormat result to t; other fill
            // kinds leave both empty.
            if (fill is GrapeCity.Documents.Excel.Drawing.OOModels.ColorReference)
            {
                holder.b.u = fill as GrapeCity.Documents.Excel.Drawing.OOModels.ColorReference;
            }
            else if (fill is GrapeCity.Documents.Excel.Drawing.OOModels.AxisLineFormat)
            {
                holder.b.t = fill as GrapeCity.Documents.Excel.Drawing.OOModels.AxisLineFormat;
            }

            // Empty settings and an empty effect list are always written.
            holder.b.y = new GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyleSettings() { q = new GrapeCity.Documents.Excel.Drawing.OOModels.AxisLineFormat() };
            holder.b.z = new GrapeCity.Documents.Excel.Drawing.OOModels.EffectList();
            extension.g = holder;
            return extension;
        }
        /// <summary>
        /// Reads the extension list: shape property entries load foreColor from u, and label range
        /// caches restore the label range.
        /// </summary>
        void LoadExtensionList(GrapeCity.Documents.Excel.Drawing.OOModels.ExtensionListWithFlag model)
        {
            if (model == null || model.c == null)
            {
                return;
            }

            foreach (var extension in model.c)
            {
                if (extension != null)
                {
                    // Shape property entries load foreColor.
                    if (extension.g is GrapeCity.Documents.Excel.Drawing.OOModels.ShapePropertiesHolder)
                    {
                        GrapeCity.Documents.Excel.Drawing.OOModels.ShapePropertiesHolder holder = (GrapeCity.Documents.Excel.Drawing.OOModels.ShapePropertiesHolder)extension.g;
                        if (holder.b != null)
                        {
                            this.foreColor.LoadFromFill((GrapeCity.Documents.Excel.Drawing.OOModels.ShapeFillBase)holder.b.u, this.GetWorkbook());
                        }
                    }
                    else if (extension.g is GrapeCity.Documents.Excel.Drawing.OOModels.DataLabelRangeCache)
                    {
                        // Label range caches need dataLabels to exist, because the field is read
                        // directly.
                        GrapeCity.Documents.Excel.Drawing.OOModels.DataLabelRangeCache rangeCache = (GrapeCity.Documents.Excel.Drawing.OOModels.DataLabelRangeCache)extension.g;
                        this.dataLabels.Range.Cache = rangeCache.c;

                        // A stored label range turns range labels on.
                        this.dataLabels.ShowRange = true;
                    }
                }
            }
        }
        /// <summary>
        /// Writes only points with changes (IsSet) unless includeAll is set.
        /// </summary>
        List<GrapeCity.Documents.Excel.Drawing.OOModels.DataPoint> BuildDataPoints(DrawingContext2 context, bool reuse = true, bool includeAll = false)
        {
            List<GrapeCity.Documents.Excel.Drawing.OOModels.DataPoint> retval = new List<GrapeCity.Documents.Excel.Drawing.OOModels.DataPoint>();
            foreach (var item in this.DataPoints)
            {
                // Unchanged points are left out, so they take the series format.
                if (includeAll || this.IsPointChanged(item))
                {
                    retval.Add(item.BuildModel(context, reuse));
                }
            }
            return retval;
        }
        /// <summary>
        /// False as soon as a changed point is visible; unchanged points are not checked.
        /// </summary>
        public bool HasNoVisiblePoints()
        {
            foreach (var item in this.DataPoints)
            {
                if (this.IsPointChanged(item) && item.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A point counts as changed when it has any setting of its own.
        /// </summary>
        bool IsPointChanged(LabelContext point)
        {
            // Only changed points are added
            return point.IsSet(false);
        }
        #endregion OOModel.
        #region Methods.
        /// <summary>
        /// Group for this series' own type and axis group.
        /// </summary>
        private BarGroupModel GetGroup()
        {
            return this.Chart.GetChartGroup(this.chartType, this.axisGroup);
        }
        #endregion
    }
}
