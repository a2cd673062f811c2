// Stand-in for the option model of the outside charting engine that 002's chart export fills
// (GrapeCity.DataVisualization.Options): only the option nodes and members the chart option builders use.
// Each node is a plain holder: what a builder sets is what a reader gets back; nothing is checked or derived.
using System.Collections.Generic;
using GrapeCity.DataVisualization.Chart;

namespace GrapeCity.DataVisualization.Options
{
	/// <summary>Any node of the chart options.</summary>
	public interface IOption
	{
	}

	/// <summary>A length or amount and the unit it is given in.</summary>
	public interface IValueOption : IOption
	{
		ValueOptionType? type { get; set; }
		double value { get; set; }
	}

	/// <summary>A colour option: a plain colour, a gradient or a pattern, as its type says.</summary>
	public interface IColorOption : IOption
	{
		ColorOptionType type { get; }
	}

	/// <summary>A plain colour as CSS text (#rrggbb, rgba(...)).</summary>
	public interface ICssColorOption : IColorOption
	{
		string color { get; set; }
	}

	/// <summary>A gradient stop: its colour and its position from 0 to 1.</summary>
	public interface IColorStopOption : IOption
	{
		string color { get; set; }
		double? stop { get; set; }
	}

	/// <summary>A linear gradient: its angle in degrees and its stops.</summary>
	public interface ILinearGradientOption : IColorOption
	{
		double angle { get; set; }
		List<IColorStopOption> colorStops { get; set; }
	}

	/// <summary>A radial gradient: its stops.</summary>
	public interface IRadialGradientOption : IColorOption
	{
		List<IColorStopOption> colorStops { get; set; }
	}

	/// <summary>A path (SVG path text) drawn with a style; a pattern tile is made of these.</summary>
	public interface IPathWithStyleOption : IOption
	{
		string content { get; set; }
		IStyleOption style { get; set; }
	}

	/// <summary>A pattern fill: its tile paths and its background colour.</summary>
	public interface IPatternOption : IColorOption
	{
		List<IPathWithStyleOption> pattern { get; set; }
		IColorOption color { get; set; }
	}

	/// <summary>How an element is filled and stroked.</summary>
	public interface IStyleOption : IOption
	{
		IColorOption fill { get; set; }
		IColorOption stroke { get; set; }
		double? strokeWidth { get; set; }
		double? strokeOpacity { get; set; }
		string strokeDasharray { get; set; }
	}

	/// <summary>The fill and stroke of a legend box.</summary>
	public interface ILegendStyleOption : IStyleOption
	{
	}

	/// <summary>The look of a selected element: whether the selection adorners show.</summary>
	public interface ISelectionStyleOption : IStyleOption
	{
		bool? adorners { get; set; }
	}

	/// <summary>The font of a text: colour, family, size (points, as text), slant and weight.</summary>
	public interface IBaseTextStyleOption : IOption
	{
		string color { get; set; }
		string fontFamily { get; set; }
		string fontSize { get; set; }
		FontStyle? fontStyle { get; set; }
		string fontWeight { get; set; }
	}

	/// <summary>The font of a text and its horizontal alignment.</summary>
	public interface ITextStyleOption : IBaseTextStyleOption
	{
		HAlign? alignment { get; set; }
	}

	/// <summary>The font of a label and the padding around it.</summary>
	public interface ILabelStyleOption : ITextStyleOption
	{
		IPaddingOption padding { get; set; }
	}

	/// <summary>Space inside an element on each side.</summary>
	public interface IPaddingOption : IOption
	{
		IValueOption top { get; set; }
		IValueOption right { get; set; }
		IValueOption bottom { get; set; }
		IValueOption left { get; set; }
	}

	/// <summary>Space kept free on each side, as a part of the chart's width or height (0.1 = a tenth).</summary>
	public interface IMarginOption : IOption
	{
		double top { get; set; }
		double right { get; set; }
		double bottom { get; set; }
		double left { get; set; }
	}

	/// <summary>A number format (spreadsheet format text).</summary>
	public interface IFormatOption : IOption
	{
		string value { get; set; }
	}

	/// <summary>An axis step: its amount and, on a date axis, its unit.</summary>
	public interface IAxisUnitOption : IOption
	{
		double? value { get; set; }
		DateMode? dateMode { get; set; }
	}

	/// <summary>How values map onto an axis: linear, logarithmic or by order.</summary>
	public interface IValueScaleOption : IOption
	{
		ValueScaleType? type { get; set; }
	}

	/// <summary>The display unit label of a value axis (e.g. "Thousands") and its font.</summary>
	public interface IUnitLabelOption : IOption
	{
		string text { get; set; }
		ILabelStyleOption textStyle { get; set; }
	}

	/// <summary>One property a rule sets on its target (a property path and its value).</summary>
	public interface IRuleActionPropertyOption : IOption
	{
		string name { get; set; }
		object value { get; set; }
	}

	/// <summary>What a rule does: the element it targets and the properties it sets.</summary>
	public interface IRuleActionOption : IOption
	{
		string targetElement { get; set; }
		List<IRuleActionPropertyOption> properties { get; set; }
	}

	/// <summary>A conditional rule: its type, its condition (expression text) and its actions.</summary>
	public interface IRuleOption : IOption
	{
		string type { get; set; }
		string condition { get; set; }
		List<IRuleActionOption> actions { get; set; }
	}

	/// <summary>A plugin the options ask for: its name, its type and its arguments.</summary>
	public interface IConfigPluginOption : IOption
	{
		string name { get; set; }
		string type { get; set; }
		IOption arguments { get; set; }
	}

	/// <summary>An axis: its kind and place, the plots on it, its scale, units, ticks, grid lines, labels and title.</summary>
	public interface IAxisOption : IOption
	{
		AxisType? type { get; set; }
		DateMode? dateMode { get; set; }
		AxisPosition? position { get; set; }
		AxisPosition? labels { get; set; }
		List<string> plots { get; set; }
		List<string> labelTemplate { get; set; }
		List<double?> labelAngle { get; set; }
		IFormatOption format { get; set; }
		ILabelStyleOption labelStyle { get; set; }
		ITextStyleOption textStyle { get; set; }
		string title { get; set; }
		ILabelStyleOption titleStyle { get; set; }
		IStyleOption style { get; set; }
		IStyleOption lineStyle { get; set; }
		bool? majorGrid { get; set; }
		bool? minorGrid { get; set; }
		IStyleOption majorGridStyle { get; set; }
		IStyleOption minorGridStyle { get; set; }
		TickMark? majorTicks { get; set; }
		TickMark? minorTicks { get; set; }
		double? majorTickSize { get; set; }
		double? minorTickSize { get; set; }
		IStyleOption majorTickStyle { get; set; }
		IStyleOption minorTickStyle { get; set; }
		IAxisUnitOption majorUnit { get; set; }
		IAxisUnitOption minorUnit { get; set; }
		IValueOption max { get; set; }
		IValueOption min { get; set; }
		double? origin { get; set; }
		double? logBase { get; set; }
		double? axisPadding { get; set; }
		bool? reversed { get; set; }
		bool? percentage { get; set; }
		OverlappingLabels? overlappingLabels { get; set; }
		IValueScaleOption scale { get; set; }
		IUnitLabelOption unitLabel { get; set; }
		List<IRuleOption> rules { get; set; }
		List<IConfigPluginOption> plugins { get; set; }
	}

	/// <summary>A legend item given by its text.</summary>
	public interface ILegendItemOption : IOption
	{
		string text { get; set; }
	}

	/// <summary>Which legend type a plot's entries are merged into.</summary>
	public interface IMergeLegendTypeOption : IOption
	{
		string plotName { get; set; }
		LegendType? type { get; set; }
	}

	/// <summary>Where the legends stand: a side, or a manual position.</summary>
	public interface ILegendsOption : IOption
	{
		LegendPosition? position { get; set; }
		double? left { get; set; }
		double? top { get; set; }
		Orientation? groupOrientation { get; set; }
	}

	/// <summary>The settings all legends of a plot area share: place, orientation, font, padding, margin and box style.</summary>
	public interface IGlobalLegendOption : ILegendsOption
	{
		Orientation? orientation { get; set; }
		ITextStyleOption textStyle { get; set; }
		IPaddingOption padding { get; set; }
		IMarginOption margin { get; set; }
		ILegendStyleOption style { get; set; }
	}

	/// <summary>One legend: its title, type, alignment, order, size, item padding, items and merged types.</summary>
	public interface ILegendOption : IOption
	{
		string title { get; set; }
		LegendType? type { get; set; }
		LegendPosition? position { get; set; }
		VAlign? vAlign { get; set; }
		HAlign? hAlign { get; set; }
		SortOrder? sortOrder { get; set; }
		IValueOption width { get; set; }
		IValueOption height { get; set; }
		IPaddingOption itemPadding { get; set; }
		List<ILegendItemOption> items { get; set; }
		List<IMergeLegendTypeOption> merge { get; set; }
	}

	/// <summary>A plot area: its axes, grid cell, style, legends, padding, plots margin and plugins.</summary>
	public interface IPlotAreaOption : IOption
	{
		List<IAxisOption> axes { get; set; }
		int? column { get; set; }
		int? row { get; set; }
		IStyleOption innerPlotAreaStyle { get; set; }
		IGlobalLegendOption legend { get; set; }
		List<ILegendOption> legends { get; set; }
		IPaddingOption padding { get; set; }
		IMarginOption plotsMargin { get; set; }
		List<IConfigPluginOption> plugins { get; set; }
	}

	/// <summary>The chart title: its text, font, style, padding and width.</summary>
	public interface IHeaderOption : IOption
	{
		string title { get; set; }
		ITextStyleOption textStyle { get; set; }
		IStyleOption style { get; set; }
		IPaddingOption padding { get; set; }
		IValueOption width { get; set; }
	}

	/// <summary>A palette entry: a colour series and points take in turn.</summary>
	public interface IPaletteItemOption : IOption
	{
		IColorOption color { get; set; }
	}

	/// <summary>Bar settings: overlap and width (fractions of a category) and the funnel direction.</summary>
	public interface IBarOption : IOption
	{
		double? overlap { get; set; }
		double? width { get; set; }
		FunnelType? funnelType { get; set; }
	}

	/// <summary>The chart-wide settings: style, font, selection, palette, title, plot areas and bars.</summary>
	public interface IConfigOption : IOption
	{
		IStyleOption dvStyle { get; set; }
		ITextStyleOption textStyle { get; set; }
		SelectionMode? selectionMode { get; set; }
		ISelectionStyleOption selectedStyle { get; set; }
		List<IPaletteItemOption> palette { get; set; }
		IHeaderOption header { get; set; }
		List<IPlotAreaOption> plotAreas { get; set; }
		IBarOption bar { get; set; }
	}

	/// <summary>A data set: its name, its values (rows) and the date formats of its fields.</summary>
	public interface IDataOption : IOption
	{
		string name { get; set; }
		object values { get; set; }
		List<string> dateFormats { get; set; }
	}

	/// <summary>A plot: its name, its type, the data set it draws and its encodings and settings.</summary>
	public interface IPlotOption : IOption
	{
		string name { get; set; }
		string type { get; set; }
		string data { get; set; }
		object encodings { get; set; }
		object config { get; set; }
	}

	/// <summary>The whole chart: its data sets, its plots and its settings.</summary>
	public interface IDvOption : IOption
	{
		List<IDataOption> data { get; set; }
		List<IPlotOption> plots { get; set; }
		IConfigOption config { get; set; }
	}

	/// <summary>An overlay drawn with a plot (bar lines, error bars): its type, where it shows and its style.</summary>
	public interface IOverlayOption : IOption
	{
		string type { get; set; }
		OverlayDisplay? display { get; set; }
		IStyleOption style { get; set; }
	}

	/// <summary>The lines joining the bars of a stacked bar plot.</summary>
	public interface IBarLineOverlayOption : IOverlayOption
	{
	}

	/// <summary>A custom error amount above (positive) and below (negative) a point.</summary>
	public interface IErrorValueOption : IOption
	{
		double? positive { get; set; }
		double? negative { get; set; }
	}

	/// <summary>Error bars: orientation, direction, kind of error, end caps, the key of the data they stand on, their amounts.</summary>
	public interface IErrorBarOption : IOverlayOption
	{
		ErrorBarOrientation? orientation { get; set; }
		ErrorBarDirection? direction { get; set; }
		ErrorBarErrorType? errorType { get; set; }
		bool? endCap { get; set; }
		List<DataValueType> detailKey { get; set; }
		DetailLevel? detailLevel { get; set; }
		List<IErrorValueOption> errorValues { get; set; }
		double? value { get; set; }
	}

	/// <summary>A bar group: its cluster, its key and the field holding its values.</summary>
	public interface IBarGroupOption : IOption
	{
		string cluster { get; set; }
		DataValueType key { get; set; }
		string valueField { get; set; }
	}

	/// <summary>The field whose values colour the points.</summary>
	public interface IColorEncodingOption : IOption
	{
		string field { get; set; }
	}

	/// <summary>The arguments of the interval axis plugin: the intervals of labels and ticks.</summary>
	public interface IExcelIntervalHiddenAxisPluginOption : IOption
	{
		double? labelInterval { get; set; }
		double? majorTickInterval { get; set; }
		double? minorTickInterval { get; set; }
	}

	/// <summary>The plain holder of <see cref="IValueOption"/>.</summary>
	public class _ValueOption : _Option, IValueOption
	{
		public ValueOptionType? type { get; set; }
		public double value { get; set; }
	}

	/// <summary>The plain holder of <see cref="ICssColorOption"/>.</summary>
	public class _CssColorOption : _Option, ICssColorOption
	{
		public ColorOptionType type => ColorOptionType.Color;
		public string color { get; set; }
	}

	/// <summary>The plain holder of <see cref="IColorStopOption"/>.</summary>
	public class _ColorStopOption : _Option, IColorStopOption
	{
		public string color { get; set; }
		public double? stop { get; set; }
	}

	/// <summary>The plain holder of <see cref="ILinearGradientOption"/>.</summary>
	public class _LinearGradientOption : _Option, ILinearGradientOption
	{
		public ColorOptionType type => ColorOptionType.LinearGradient;
		public double angle { get; set; }
		public List<IColorStopOption> colorStops { get; set; }
	}

	/// <summary>The plain holder of <see cref="IRadialGradientOption"/>.</summary>
	public class _RadialGradientOption : _Option, IRadialGradientOption
	{
		public ColorOptionType type => ColorOptionType.RadialGradient;
		public List<IColorStopOption> colorStops { get; set; }
	}

	/// <summary>The plain holder of <see cref="IPathWithStyleOption"/>.</summary>
	public class _PathWithStyleOption : _Option, IPathWithStyleOption
	{
		public string content { get; set; }
		public IStyleOption style { get; set; }
	}

	/// <summary>The plain holder of <see cref="IPatternOption"/>.</summary>
	public class _PatternOption : _Option, IPatternOption
	{
		public ColorOptionType type => ColorOptionType.Pattern;
		public List<IPathWithStyleOption> pattern { get; set; }
		public IColorOption color { get; set; }
	}

	/// <summary>The plain holder of <see cref="IStyleOption"/>.</summary>
	public class _StyleOption : _Option, IStyleOption
	{
		public IColorOption fill { get; set; }
		public IColorOption stroke { get; set; }
		public double? strokeWidth { get; set; }
		public double? strokeOpacity { get; set; }
		public string strokeDasharray { get; set; }
	}

	/// <summary>The plain holder of <see cref="ILegendStyleOption"/>.</summary>
	public class _LegendStyleOption : _Option, ILegendStyleOption
	{
		public IColorOption fill { get; set; }
		public IColorOption stroke { get; set; }
		public double? strokeWidth { get; set; }
		public double? strokeOpacity { get; set; }
		public string strokeDasharray { get; set; }
	}

	/// <summary>The plain holder of <see cref="ISelectionStyleOption"/>.</summary>
	public class _SelectionStyleOption : _Option, ISelectionStyleOption
	{
		public IColorOption fill { get; set; }
		public IColorOption stroke { get; set; }
		public double? strokeWidth { get; set; }
		public double? strokeOpacity { get; set; }
		public string strokeDasharray { get; set; }
		public bool? adorners { get; set; }
	}

	/// <summary>The plain holder of <see cref="IBaseTextStyleOption"/>.</summary>
	public class _BaseTextStyleOption : _Option, IBaseTextStyleOption
	{
		public string color { get; set; }
		public string fontFamily { get; set; }
		public string fontSize { get; set; }
		public FontStyle? fontStyle { get; set; }
		public string fontWeight { get; set; }
	}

	/// <summary>The plain holder of <see cref="ITextStyleOption"/>.</summary>
	public class _TextStyleOption : _BaseTextStyleOption, ITextStyleOption
	{
		public HAlign? alignment { get; set; }
	}

	/// <summary>The plain holder of <see cref="ILabelStyleOption"/>.</summary>
	public class _LabelStyleOption : _TextStyleOption, ILabelStyleOption
	{
		public IPaddingOption padding { get; set; }
	}

	/// <summary>The plain holder of <see cref="IPaddingOption"/>.</summary>
	public class _PaddingOption : _Option, IPaddingOption
	{
		public IValueOption top { get; set; }
		public IValueOption right { get; set; }
		public IValueOption bottom { get; set; }
		public IValueOption left { get; set; }
	}

	/// <summary>The plain holder of <see cref="IMarginOption"/>.</summary>
	public class _MarginOption : _Option, IMarginOption
	{
		public double top { get; set; }
		public double right { get; set; }
		public double bottom { get; set; }
		public double left { get; set; }
	}

	/// <summary>The plain holder of <see cref="IFormatOption"/>.</summary>
	public class _FormatOption : _Option, IFormatOption
	{
		public string value { get; set; }
	}

	/// <summary>The plain holder of <see cref="IAxisUnitOption"/>.</summary>
	public class _AxisUnitOption : _Option, IAxisUnitOption
	{
		public double? value { get; set; }
		public DateMode? dateMode { get; set; }
	}

	/// <summary>The plain holder of <see cref="IValueScaleOption"/>.</summary>
	public class _ValueScaleOption : _Option, IValueScaleOption
	{
		public ValueScaleType? type { get; set; }
	}

	/// <summary>The plain holder of <see cref="IUnitLabelOption"/>.</summary>
	public class _UnitLabelOption : _Option, IUnitLabelOption
	{
		public string text { get; set; }
		public ILabelStyleOption textStyle { get; set; }
	}

	/// <summary>The plain holder of <see cref="IRuleActionPropertyOption"/>.</summary>
	public class _RuleActionPropertyOption : _Option, IRuleActionPropertyOption
	{
		public string name { get; set; }
		public object value { get; set; }
	}

	/// <summary>The plain holder of <see cref="IRuleActionOption"/>.</summary>
	public class _RuleActionOption : _Option, IRuleActionOption
	{
		public string targetElement { get; set; }
		public List<IRuleActionPropertyOption> properties { get; set; }
	}

	/// <summary>The plain holder of <see cref="IRuleOption"/>.</summary>
	public class _RuleOption : _Option, IRuleOption
	{
		public string type { get; set; }
		public string condition { get; set; }
		public List<IRuleActionOption> actions { get; set; }
	}

	/// <summary>The plain holder of <see cref="IConfigPluginOption"/>.</summary>
	public class _ConfigPluginOption : _Option, IConfigPluginOption
	{
		public string name { get; set; }
		public string type { get; set; }
		public IOption arguments { get; set; }
	}

	/// <summary>The plain holder of <see cref="IAxisOption"/>.</summary>
	public class _AxisOption : _Option, IAxisOption
	{
		public AxisType? type { get; set; }
		public DateMode? dateMode { get; set; }
		public AxisPosition? position { get; set; }
		public AxisPosition? labels { get; set; }
		public List<string> plots { get; set; }
		public List<string> labelTemplate { get; set; }
		public List<double?> labelAngle { get; set; }
		public IFormatOption format { get; set; }
		public ILabelStyleOption labelStyle { get; set; }
		public ITextStyleOption textStyle { get; set; }
		public string title { get; set; }
		public ILabelStyleOption titleStyle { get; set; }
		public IStyleOption style { get; set; }
		public IStyleOption lineStyle { get; set; }
		public bool? majorGrid { get; set; }
		public bool? minorGrid { get; set; }
		public IStyleOption majorGridStyle { get; set; }
		public IStyleOption minorGridStyle { get; set; }
		public TickMark? majorTicks { get; set; }
		public TickMark? minorTicks { get; set; }
		public double? majorTickSize { get; set; }
		public double? minorTickSize { get; set; }
		public IStyleOption majorTickStyle { get; set; }
		public IStyleOption minorTickStyle { get; set; }
		public IAxisUnitOption majorUnit { get; set; }
		public IAxisUnitOption minorUnit { get; set; }
		public IValueOption max { get; set; }
		public IValueOption min { get; set; }
		public double? origin { get; set; }
		public double? logBase { get; set; }
		public double? axisPadding { get; set; }
		public bool? reversed { get; set; }
		public bool? percentage { get; set; }
		public OverlappingLabels? overlappingLabels { get; set; }
		public IValueScaleOption scale { get; set; }
		public IUnitLabelOption unitLabel { get; set; }
		public List<IRuleOption> rules { get; set; }
		public List<IConfigPluginOption> plugins { get; set; }
	}

	/// <summary>The plain holder of <see cref="ILegendItemOption"/>.</summary>
	public class _LegendItemOption : _Option, ILegendItemOption
	{
		public string text { get; set; }
	}

	/// <summary>The plain holder of <see cref="IMergeLegendTypeOption"/>.</summary>
	public class _MergeLegendTypeOption : _Option, IMergeLegendTypeOption
	{
		public string plotName { get; set; }
		public LegendType? type { get; set; }
	}

	/// <summary>The plain holder of <see cref="IGlobalLegendOption"/>.</summary>
	public class _GlobalLegendOption : _Option, IGlobalLegendOption
	{
		public LegendPosition? position { get; set; }
		public double? left { get; set; }
		public double? top { get; set; }
		public Orientation? groupOrientation { get; set; }
		public Orientation? orientation { get; set; }
		public ITextStyleOption textStyle { get; set; }
		public IPaddingOption padding { get; set; }
		public IMarginOption margin { get; set; }
		public ILegendStyleOption style { get; set; }
	}

	/// <summary>The plain holder of <see cref="ILegendOption"/>.</summary>
	public class _LegendOption : _Option, ILegendOption
	{
		public string title { get; set; }
		public LegendType? type { get; set; }
		public LegendPosition? position { get; set; }
		public VAlign? vAlign { get; set; }
		public HAlign? hAlign { get; set; }
		public SortOrder? sortOrder { get; set; }
		public IValueOption width { get; set; }
		public IValueOption height { get; set; }
		public IPaddingOption itemPadding { get; set; }
		public List<ILegendItemOption> items { get; set; }
		public List<IMergeLegendTypeOption> merge { get; set; }
	}

	/// <summary>The plain holder of <see cref="IPlotAreaOption"/>.</summary>
	public class _PlotAreaOption : _Option, IPlotAreaOption
	{
		public List<IAxisOption> axes { get; set; }
		public int? column { get; set; }
		public int? row { get; set; }
		public IStyleOption innerPlotAreaStyle { get; set; }
		public IGlobalLegendOption legend { get; set; }
		public List<ILegendOption> legends { get; set; }
		public IPaddingOption padding { get; set; }
		public IMarginOption plotsMargin { get; set; }
		public List<IConfigPluginOption> plugins { get; set; }
	}

	/// <summary>The plain holder of <see cref="IHeaderOption"/>.</summary>
	public class _HeaderOption : _Option, IHeaderOption
	{
		public string title { get; set; }
		public ITextStyleOption textStyle { get; set; }
		public IStyleOption style { get; set; }
		public IPaddingOption padding { get; set; }
		public IValueOption width { get; set; }
	}

	/// <summary>The plain holder of <see cref="IPaletteItemOption"/>.</summary>
	public class _PaletteItemOption : _Option, IPaletteItemOption
	{
		public IColorOption color { get; set; }
	}

	/// <summary>The plain holder of <see cref="IBarOption"/>.</summary>
	public class _BarOption : _Option, IBarOption
	{
		public double? overlap { get; set; }
		public double? width { get; set; }
		public FunnelType? funnelType { get; set; }
	}

	/// <summary>The plain holder of <see cref="IConfigOption"/>.</summary>
	public class _ConfigOption : _Option, IConfigOption
	{
		public IStyleOption dvStyle { get; set; }
		public ITextStyleOption textStyle { get; set; }
		public SelectionMode? selectionMode { get; set; }
		public ISelectionStyleOption selectedStyle { get; set; }
		public List<IPaletteItemOption> palette { get; set; }
		public IHeaderOption header { get; set; }
		public List<IPlotAreaOption> plotAreas { get; set; }
		public IBarOption bar { get; set; }
	}

	/// <summary>The plain holder of <see cref="IDataOption"/>.</summary>
	public class _DataOption : _Option, IDataOption
	{
		public string name { get; set; }
		public object values { get; set; }
		public List<string> dateFormats { get; set; }
	}

	/// <summary>The plain holder of <see cref="IPlotOption"/>.</summary>
	public class _PlotOption : _Option, IPlotOption
	{
		public string name { get; set; }
		public string type { get; set; }
		public string data { get; set; }
		public object encodings { get; set; }
		public object config { get; set; }
	}

	/// <summary>The plain holder of <see cref="IDvOption"/>.</summary>
	public class _DvOption : _Option, IDvOption
	{
		public List<IDataOption> data { get; set; }
		public List<IPlotOption> plots { get; set; }
		public IConfigOption config { get; set; }
	}

	/// <summary>The plain holder of <see cref="IBarLineOverlayOption"/>.</summary>
	public class _BarLineOverlayOption : _Option, IBarLineOverlayOption
	{
		public string type { get; set; }
		public OverlayDisplay? display { get; set; }
		public IStyleOption style { get; set; }
	}

	/// <summary>The plain holder of <see cref="IErrorValueOption"/>.</summary>
	public class _ErrorValueOption : _Option, IErrorValueOption
	{
		public double? positive { get; set; }
		public double? negative { get; set; }
	}

	/// <summary>The plain holder of <see cref="IErrorBarOption"/>.</summary>
	public class _ErrorBarOption : _Option, IErrorBarOption
	{
		public string type { get; set; }
		public OverlayDisplay? display { get; set; }
		public IStyleOption style { get; set; }
		public ErrorBarOrientation? orientation { get; set; }
		public ErrorBarDirection? direction { get; set; }
		public ErrorBarErrorType? errorType { get; set; }
		public bool? endCap { get; set; }
		public List<DataValueType> detailKey { get; set; }
		public DetailLevel? detailLevel { get; set; }
		public List<IErrorValueOption> errorValues { get; set; }
		public double? value { get; set; }
	}

	/// <summary>The plain holder of <see cref="IBarGroupOption"/>.</summary>
	public class _BarGroupOption : _Option, IBarGroupOption
	{
		public string cluster { get; set; }
		public DataValueType key { get; set; }
		public string valueField { get; set; }
	}

	/// <summary>The plain holder of <see cref="IColorEncodingOption"/>.</summary>
	public class _ColorEncodingOption : _Option, IColorEncodingOption
	{
		public string field { get; set; }
	}

	/// <summary>The plain holder of <see cref="IExcelIntervalHiddenAxisPluginOption"/>.</summary>
	public class _ExcelIntervalHiddenAxisPluginOption : _Option, IExcelIntervalHiddenAxisPluginOption
	{
		public double? labelInterval { get; set; }
		public double? majorTickInterval { get; set; }
		public double? minorTickInterval { get; set; }
	}
}
