/*
 * Turns a spreadsheet chart's series, data labels, trendlines, error bars and formatting into a
 * plot configuration and its encodings for a chart-rendering options model. Callers construct the
 * builder, fill the public fields, and then call BuildPlotConfig and BuildPlotEncodings.
 * BuildPlotConfig first collects rules in a fixed order: line aspect, series labels, bar
 * placement, per-point labels, then hidden labels. It then sets axis mode and style, and finally
 * builds overlays and bar options. BuildSeriesStyles fills a SeriesKey list whose entries line up
 * by index with Series, and later overlay and bar-group steps read those keys. Style objects and
 * scaled stroke-width properties are also collected into Output.e, Output.f and Output.g as they
 * are created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.DataVisualization.Options;

namespace GrapeCity.Documents.Excel.ViewModel
{
	/// <summary>
	/// Holds the chart state as public fields. Apart from ChartKind and Output, which the
	/// constructor sets, every field must be assigned before any Build method runs.
	/// </summary>
	internal class ChartConfigBuilder : ChartViewModelBase
	{
		public ChartTypeInfo TypeInfo;

		public ChartType ChartKind;

		public string GroupField;

		public BarGroupModel BarOptions;

		/// <summary>
		/// Several builders read Series[0] directly, so the list must hold at least one series
		/// before BuildPlotConfig, BuildDetailEncodings or BuildColorEncoding is called.
		/// </summary>
		public List<ChartSeries> Series;

		public string CategoryField;

		public string ValueField;

		public string DetailField;

		/// <summary>
		/// Every width taken from the workbook passes through ChartOptionBuilder.ae together with
		/// this factor. A few fixed widths skip that call, such as 1.0 for label borders, 0.75 for
		/// stock strokes and 0.5 for the white outline.
		/// </summary>
		public double ScaleFactor;

		public Dictionary<string, int> SeriesIndexMap;

		/// <summary>
		/// Read only by ToShowNulls, whose result BuildPlotConfig stores as showNulls.
		/// </summary>
		public DisplayBlanksAs BlankHandling;

		/// <summary>
		/// When true, BuildPlotConfig copies showNulls into showNaNs, so both follow BlankHandling.
		/// </summary>
		public bool ShowNaNs;

		public bool HasDataLabels;

		public string SecondaryLabel;

		public bool SwapAxes;

		public bool ShowSymbols;

		/// <summary>
		/// Receives the style options and stroke-width properties built here, and supplies the
		/// primary category axis through Output.h for HasCategoryScale and BuildContentEncodings.
		/// </summary>
		public ChartOutput Output;

		/// <summary>
		/// Set to true by BuildColorEncoding when it falls back to the category-name field. It is
		/// never reset here.
		/// </summary>
		public bool UsesDefaultColorField;

		/// <summary>
		/// Set to true by BuildSeriesStyles when a series name is the empty string. It is never
		/// reset here.
		/// </summary>
		public bool HasEmptySeriesName;

		/// <summary>
		/// Maps TypeInfo.q to the plot type name. "Sunburst" becomes "Bar", and "Radar" becomes
		/// "Area" when TypeInfo.z is set and "Line" otherwise. Any other value passes through
		/// unchanged. BuildPlotConfig compares the result with "Bar" to decide whether to add
		/// value-sign placement rules.
		/// </summary>
		public string PlotTypeName
		{
			get
			{
				return TypeInfo.q switch
				{
					"Sunburst" => "Bar", 
					"Radar" => TypeInfo.z ? "Area" : "Line", 
					_ => TypeInfo.q, 
				};
			}
		}

		/// <summary>
		/// Gap is the starting value, so NotPlotted and any value not listed both give Gap.
		/// </summary>
		public ShowNulls ToShowNulls()
		{
			ShowNulls result = ShowNulls.Gap;
			switch (BlankHandling)
			{
			case DisplayBlanksAs.Interpolated:
				result = ShowNulls.Interpolate;
				break;
			case DisplayBlanksAs.NotPlotted:
				result = ShowNulls.Gap;
				break;
			case DisplayBlanksAs.Zero:
				result = ShowNulls.Zero;
				break;
			}
			return result;
		}

		/// <summary>
		/// Clipping to XY applies only when TypeInfo.w and TypeInfo.t are both false and the first
		/// series' type fails both AnchorHelper.@as and AnchorHelper.m. Because it reads Series[0],
		/// it needs at least one series.
		/// </summary>
		public ClippingMode GetClippingMode()
		{
			if (!TypeInfo.w && !TypeInfo.t && !AnchorHelper.@as(Series[0].ChartType) && !AnchorHelper.m(Series[0].ChartType))
			{
				return ClippingMode.XY;
			}
			return ClippingMode.None;
		}

		/// <summary>
		/// Looks up the primary category axis through null-conditional calls, so a missing chart
		/// part returns false rather than throwing. The method returns true only when that axis
		/// uses CategoryType.CategoryScale and the given type fails both AnchorHelper.@as and
		/// AnchorHelper.n.
		/// </summary>
		public bool HasCategoryScale(ChartType chartType)
		{
			AxisModel categoryAxis = Output.h?.m?.a(AxisType.Category, AxisGroup.Primary);
			if (categoryAxis == null)
			{
				return false;
			}
			if (categoryAxis.bd != CategoryType.CategoryScale)
			{
				return false;
			}
			if (AnchorHelper.@as(chartType) || AnchorHelper.n(chartType))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the complete plot configuration. The order of the steps matters: rules are
		/// appended in a fixed sequence, the style is completed before Output.f receives it, and
		/// the waterfall connector copies whatever stroke the style holds at that point.
		/// </summary>
		public IPlotConfigOption BuildPlotConfig()
		{
			// The first series alone decides the polar start angle, the stock and line styling,
			// and the waterfall settings.
			ChartSeries firstSeries = Series[0];
			_PlotConfigOption config = new _PlotConfigOption(null);
			// Only the two BuildSeriesStyles branches fill this list. On the other branches it
			// stays empty, so overlay keys become null and ChartOptionBuilder.bo receives no keys.
			List<SeriesKey> seriesKeys = new List<SeriesKey>();
			config.clippingMode = GetClippingMode();
			// Adds one text entry with an empty template and overlapping labels hidden, except for
			// treemap and sunburst charts.
			config.text = BuildPlotConfigTexts();
			IRuleOption lineAspectRule = null;
			config.rules = new List<IRuleOption>();
			// The smooth-line rule is added first, so it comes before all label rules in
			// config.rules.
			if (Series.Count > 0)
			{
				lineAspectRule = BuildLineAspectRule();
				if (lineAspectRule != null)
				{
					config.rules.Add(lineAspectRule);
				}
			}
			// When base.g is set and no series is smooth, the whole plot is forced to a linear
			// line aspect.
			if (base.g && lineAspectRule == null)
			{
				config.lineAspect = LineAspect.Linear;
			}
			// The first loop runs to completion before the second starts. This flag therefore
			// tells every point rule whether any series, earlier or later, produced a series label
			// rule.
			bool hasSeriesLabelRule = false;
			foreach (ChartSeries series in Series)
			{
				// Pareto series, series without data labels, and label sets with aa set get no
				// series-level label or placement rules.
				if (series.ChartType == ChartType.Pareto || series.DataLabels == null || series.DataLabels.aa)
				{
					continue;
				}
				IRuleOption labelRule = BuildSeriesLabelRule(series.HasDataLabels, series.DataLabels, series.GetPointsPerSeries());
				if (labelRule != null)
				{
					config.rules.Add(labelRule);
					hasSeriesLabelRule = true;
				}
				// placeByValueSign covers af, i, ag and ah. placeSideways covers p alone. Only
				// bar-type plots act on either.
				bool placeByValueSign = this.af || base.i || this.ag || this.ah;
				bool placeSideways = base.p;
				if (PlotTypeName == "Bar" && (placeByValueSign || placeSideways))
				{
					// Zero values are always sent Outside first, because the value-sign rules
					// below test only for greater than or less than zero and never match 0.
					config.rules.Add(BuildZeroValueRule(series));
					// placeByValueSign takes precedence. The sideways left/right pair is used only
					// when placeByValueSign is false, placeSideways is true, and the position is
					// InsideBase.
					if (placeByValueSign && IsVerticalLabelPosition(series.DataLabels.y))
					{
						IRuleOption bottomRule = BuildBottomPlacementRule(series);
						IRuleOption topRule = BuildTopPlacementRule(series);
						config.rules.Add(bottomRule);
						config.rules.Add(topRule);
					}
					else if (placeSideways && IsInsideBase(series.DataLabels.y))
					{
						IRuleOption leftRule = BuildLeftPlacementRule(series);
						IRuleOption rightRule = BuildRightPlacementRule(series);
						config.rules.Add(leftRule);
						config.rules.Add(rightRule);
					}
				}
			}
			// Adds a rule for each point whose fill, line or label differs from its series, and
			// collects the points whose labels are hidden.
			foreach (ChartSeries series in Series)
			{
				List<LabelContext> hiddenLabels = new List<LabelContext>();
				bool isLineFamily = HasCategoryScale(series.ChartType);
				List<string> categoryNames = ChartOptionBuilder.av(series, isLineFamily);
				foreach (LabelContext point in series.DataPoints)
				{
					IRuleOption pointRule = BuildPointLabelRule(point, series, series.GetPointsPerSeries(), hasSeriesLabelRule, isLineFamily, categoryNames);
					if (pointRule != null)
					{
						config.rules.Add(pointRule);
					}
					if (point.p.aa)
					{
						hiddenLabels.Add(point);
					}
				}
				// A hidden-label rule is added only when some but not all points are hidden. For
				// example, 2 hidden out of 5 points gives a rule, while 0 or 5 hidden points give
				// none.
				if (hiddenLabels.Count != 0 && hiddenLabels.Count != series.DataPoints.a)
				{
					IRuleOption hiddenRule = BuildHiddenLabelRule(series, hiddenLabels);
					if (hiddenRule != null)
					{
						config.rules.Add(hiddenRule);
					}
				}
			}
			// These flags are set only when true, so the option keeps its default otherwise.
			if (SwapAxes)
			{
				config.swapAxes = true;
			}
			if (ShowSymbols)
			{
				config.symbols = true;
			}
			// For base.o the plot is polar, with a full 360-degree sweep and a start angle taken
			// from the first series.
			if (base.o)
			{
				config.axisMode = AxisMode.Polar;
				config.startAngle = ChartOptionBuilder.j(firstSeries);
				if (base.ac)
				{
					// SplitSettings.d is a percentage, so 50 becomes an inner radius of 0.5.
					config.innerRadius = firstSeries.SplitSettings.d / 100.0;
				}
				config.sweep = 360.0;
			}
			if (base.w)
			{
				config.axisMode = AxisMode.Radial;
				config.startAngle = ChartOptionBuilder.j(firstSeries);
				// This Interpolate setting can be replaced later, when showNaNs is copied from
				// showNulls.
				config.showNaNs = ShowNulls.Interpolate;
			}
			// Starts a fresh style, so every branch below writes into the same object.
			config.style = new _DataPointStyleOption(null);
			if (base.h)
			{
				config.style.symbolSize = 10.0;
			}
			// Stock-style branch. Nothing is styled when TypeInfo.a is -1, and only TypeInfo.a ==
			// 0 gets the up and down fills.
			if (base.n)
			{
				config.style.altStyle = new _DataPointStyleOption(null);
				if (TypeInfo.a != -1)
				{
					// StockHLC and StockOHLC read the bar group on the primary axis group. Every
					// other kind reads the secondary one.
					BarGroupModel stockGroup = Output.h.z(ChartKind, (ChartKind == ChartType.StockHLC || ChartKind == ChartType.StockOHLC) ? AxisGroup.Primary : AxisGroup.Secondary);
					// Each fill falls back to "transparent" when its format, stockGroup.z or stockGroup.y, is null.
					string upFill = ((stockGroup.z == null) ? "transparent" : AnchorHelper.y(((ChartFormatHolder)stockGroup.z).a.Fill.Color, false, true, false));
					string downFill = ((stockGroup.y == null) ? "transparent" : AnchorHelper.y(((ChartFormatHolder)stockGroup.y).a.Fill.Color, false, true, false));
					string strokeColor = "transparent";
					double weight = 0.0;
					// High-low-open-close and candlestick plots take their stroke from
					// stockGroup.s, but only when stockGroup.j is set. Otherwise they stay
					// transparent with width 0.
					if (TypeInfo.q == "HighLowOpenClose" || TypeInfo.q == "Candlestick")
					{
						strokeColor = ((!stockGroup.j) ? "transparent" : AnchorHelper.y(stockGroup.s.a.Line.Color, false, true, false));
						weight = (stockGroup.j ? stockGroup.s.a.Line.Weight : 0.0);
					}
					else
					{
						// Other stock plots use the first series' line, but only when it has a
						// non-zero color type and a positive weight.
						bool hasLine = firstSeries.Format != null && firstSeries.Format.Line != null && firstSeries.Format.Line.Color.ColorType != 0 && firstSeries.Format.Line.Weight > 0.0;
						strokeColor = (hasLine ? AnchorHelper.y(firstSeries.Format.Line.Color, false, true, false) : "transparent");
						weight = (hasLine ? firstSeries.Format.Line.Weight : 0.0);
					}
					// A visible stroke with no positive weight gets 0.75, so that it still draws.
					if (!strokeColor.Equals("transparent") && weight <= 0.0)
					{
						weight = 0.75;
					}
					// When TypeInfo.a is 1, only the stroke is set. When it is 0, the up fill goes
					// to the main style and the down fill to the alternate style.
					if (TypeInfo.a != 1)
					{
						if (TypeInfo.a == 0)
						{
							((IStyleOption)config.style).fill = new _CssColorOption(null)
							{
								color = upFill
							};
							config.style.altStyle.fill = new _CssColorOption(null)
							{
								color = downFill
							};
						}
					}
					((IStyleOption)config.style).stroke = new _CssColorOption(null)
					{
						color = strokeColor
					};
					((IStyleOption)config.style).strokeWidth = weight;
					// The alternate style shares the same stroke object and width as the main
					// style, so up and down items draw with the same outline.
					config.style.altStyle.stroke = ((IStyleOption)config.style).stroke;
					config.style.altStyle.strokeWidth = ((IStyleOption)config.style).strokeWidth;
				}
			}
			else if (base.o || AnchorHelper.o(firstSeries.ChartType) || this.af)
			{
				if (config.style == null)
				{
					config.style = new _DataPointStyleOption(null);
				}
				// Applies to base.o, AnchorHelper.o types or af. The width is scaled when it is
				// positive, or when the type passes AnchorHelper.e and the line weight is
				// non-negative. That second case lets an explicit width of 0 be written.
				StrokeStyleInfo seriesStroke = ChartOptionBuilder.x(firstSeries, false, true);
				double strokeWidth = ((seriesStroke != null) ? seriesStroke.f : 0.0);
				IColorOption seriesStrokeColor = seriesStroke?.e;
				if (strokeWidth > 0.0 || (AnchorHelper.e(firstSeries.ChartType) && firstSeries.Format.Line.Weight >= 0.0))
				{
					((IStyleOption)config.style).strokeWidth = ChartOptionBuilder.ae(strokeWidth, ScaleFactor);
				}
				if (seriesStrokeColor != null)
				{
					// AnchorHelper.am types keep the dash pattern but get no stroke color.
					// AnchorHelper.ai types take the color from the first data point's line
					// instead of the series line.
					if (!AnchorHelper.am(firstSeries.ChartType))
					{
						string lineColor = ((AnchorHelper.@as(firstSeries.ChartType) || AnchorHelper.aq(firstSeries.ChartType)) ? AnchorHelper.y(firstSeries.Format.Line.Color, false, true, false) : ChartOptionBuilder.r(firstSeries.Format.Line.Color, false, true, false));
						if (AnchorHelper.ai(firstSeries.ChartType))
						{
							lineColor = ChartOptionBuilder.r(firstSeries.DataPoints[0].r.Line.Color, false, true, false);
						}
						((IStyleOption)config.style).stroke = new _CssColorOption(null)
						{
							color = lineColor
						};
					}
					((IStyleOption)config.style).strokeDasharray = seriesStroke.h;
				}
			}
			else if (this.ag || this.ah)
			{
				// This path runs for ag or ah. It builds the per-series styles and then applies
				// the first-series adjustments before they are published.
				List<ISeriesStyleOption> seriesStyles = BuildSeriesStyles(seriesKeys);
				ApplyFirstSeriesStyle(seriesStyles);
				config.seriesStyles = seriesStyles;
				Output.f.AddRange(seriesStyles);
			}
			else
			{
				// Default path: per-series styles only. Both this path and the one above publish
				// the styles to Output.f.
				List<ISeriesStyleOption> seriesStyles = BuildSeriesStyles(seriesKeys);
				config.seriesStyles = seriesStyles;
				Output.f.AddRange(seriesStyles);
			}
			// When base.aa is set, this overrides any polar angle and inner radius set earlier for
			// base.o. The start angle is in radians.
			if (base.aa)
			{
				config.axisMode = AxisMode.Polar;
				config.startAngle = -Math.PI / 2.0;
				config.innerRadius = 0.3;
			}
			// Runs after the axis-mode branches, so showNaNs set by the base.w branch is replaced
			// when any of these flags holds.
			config.showNulls = ToShowNulls();
			if (ShowNaNs || base.j || base.k || base.l)
			{
				config.showNaNs = config.showNulls;
			}
			// The style is published only after every branch has finished changing it.
			Output.f.Add(config.style);
			List<IOverlayOption> overlays = new List<IOverlayOption>();
			// Error-bar and trendline overlays are built per series, in series order.
			for (int index = 0; index < Series.Count; index++)
			{
				// When seriesKeys is not empty, BuildSeriesStyles has added exactly one entry per
				// series, so seriesKeys[index] refers to the same series.
				string key = ((seriesKeys.Count > 0 && seriesKeys[index] != null && seriesKeys[index].c != null) ? seriesKeys[index].c : null);
				if (Series[index].HasYErrorBarsValue)
				{
					ChartOptionBuilder.bn(Series[index].YErrorBars, key, ScaleFactor, overlays);
				}
				if (Series[index].HasXErrorBarsValue)
				{
					ChartOptionBuilder.bn(Series[index].XErrorBars, key, ScaleFactor, overlays);
				}
				TrendlineCollection trendlines = Series[index].Trendlines;
				// The trendline field list depends on the plot type name and the series index.
				List<string> trendlineFields = ChartOptionBuilder.b(TypeInfo.q, index);
				// A series with no trendline collection, or one whose count (b) is not positive,
				// adds no trendline overlays.
				if (trendlines == null || trendlines.b <= 0)
				{
					continue;
				}
				List<DataPoint> items = trendlines.a;
				for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
				{
					AddTrendlineOverlay(items[itemIndex], key, trendlineFields, overlays);
				}
			}
			// Adds one chart-wide overlay from BarOptions.r when BarOptions.l is set.
			if (BarOptions != null && BarOptions.l)
			{
				ChartOptionBuilder.bm(BarOptions.r, ScaleFactor, overlays);
			}
			// The overlays option stays unset unless at least one overlay was produced.
			if (overlays.Count > 0)
			{
				config.overlays = overlays;
			}
			// Bar settings are built for bar or column grouping, for af, or when the first series
			// type passes AnchorHelper.l. In every case BarOptions must be non-null.
			if (BarOptions != null && (BarOptions.al == BarGroupingType.BarGroup || BarOptions.al == BarGroupingType.ColumnGroup || this.af || AnchorHelper.l(firstSeries.ChartType)))
			{
				// Overlap, width and groups are copied only when ChartOptionBuilder.bl returns an
				// option. Groups are derived from GroupField and the series keys.
				IBarOption barOption = ChartOptionBuilder.bl(BarOptions);
				IPlotBarOption plotBar = new _PlotBarOption(null);
				if (barOption != null)
				{
					plotBar.overlap = barOption.overlap;
					plotBar.width = barOption.width;
					List<IBarGroupOption> groups = ChartOptionBuilder.bo(GroupField, seriesKeys);
					if (groups.Count > 0)
					{
						plotBar.groups = groups;
					}
				}
				// The waterfall connector style copies the main style's stroke, width and dashes
				// as they stand after the style branches above.
				if (this.af)
				{
					IStyleOption connectorStyle = new _StyleOption(null);
					connectorStyle.stroke = ((IStyleOption)config.style).stroke;
					connectorStyle.strokeWidth = ((IStyleOption)config.style).strokeWidth;
					connectorStyle.strokeDasharray = ((IStyleOption)config.style).strokeDasharray;
					plotBar.waterfall = new _WaterfallOption(null)
					{
						connectorLines = firstSeries.ShowFirstTotalValue,
						connectorLineStyle = connectorStyle
					};
					// When ChartOptionBuilder.m accepts the first series line, only the
					// connector's own stroke is replaced with light gray. The main style is not
					// changed.
					if (ChartOptionBuilder.m(firstSeries.Format.Line))
					{
						plotBar.waterfall.connectorLineStyle.stroke = new _CssColorOption(null)
						{
							color = "#d8d8d8"
						};
					}
					Output.f.Add(plotBar.waterfall.connectorLineStyle);
				}
				// Even when ChartOptionBuilder.bl returns null, the bar option is attached, but it
				// has only default overlap, width and groups.
				config.bar = plotBar;
			}
			return config;
		}

		/// <summary>
		/// Builds one rule that blanks the label template of every listed point. The series
		/// condition and the OR of point conditions are joined with AND. For example, if ca gives
		/// "Sales" and the hidden points have string categories "Q1" and "Q3", the condition is
		/// AND(current.detail = "Sales",OR(current.dimension = "Q1",current.dimension = "Q3")).
		/// </summary>
		private IRuleOption BuildHiddenLabelRule(ChartSeries series, List<LabelContext> hiddenPoints)
		{
			string type = "DataPoint";
			LabelContext first = hiddenPoints.First();
			// The first point decides whether series and category swap roles, and that choice
			// applies to every listed point.
			bool seriesAsDimension = AnchorHelper.ai(first.y.ChartType);
			object seriesName = ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false);
			_RuleOption rule = new _RuleOption(null);
			bool isScatter = AnchorHelper.@as(first.y.ChartType);
			bool isLineFamily = HasCategoryScale(series.ChartType);
			List<string> categoryNames = ChartOptionBuilder.av(series, isLineFamily);
			List<string> conditions = new List<string>();
			foreach (LabelContext point in hiddenPoints)
			{
				object category = point.g();
				object value = point.e();
				if (seriesAsDimension)
				{
					// In the swapped mode, points are matched on detail. A double category that is
					// not treated as text is written with the invariant culture, so 2.5 becomes
					// "2.5".
					bool asText = isLineFamily || series.Chart.l.b == 1;
					if (category is double && !asText)
					{
						conditions.Add(string.Format(CultureInfo.InvariantCulture, "current.detail = \"{0}\"", category));
						continue;
					}
					object detail = ChartOptionBuilder.ca(category, point.ad, false, asText);
					conditions.Add(string.Format(CultureInfo.InvariantCulture, "current.detail = \"{0}\"", detail));
					continue;
				}
				string condition;
				// AnchorHelper.l types match by the category name at index point.ad. An index
				// outside categoryNames adds no condition for that point.
				if (AnchorHelper.l(series.ChartType))
				{
					if (point.ad < 0 || point.ad >= categoryNames.Count)
					{
						continue;
					}
					string categoryName = categoryNames[point.ad];
					condition = string.Format(CultureInfo.InvariantCulture, "current.dimension = \"{0}\"", categoryName);
				}
				else if ((category is double || category is int) && !isLineFamily)
				{
					// Numeric categories on a non-line-family series are left unquoted, for
					// example current.dimension = 3.
					condition = string.Format(CultureInfo.InvariantCulture, "current.dimension = {0}", category.ToString());
				}
				else
				{
					condition = string.Format(CultureInfo.InvariantCulture, "current.dimension = \"{0}\"", ChartOptionBuilder.ca(category, point.ad, false, isLineFamily));
				}
				// For AnchorHelper.@as types the value must also match, unless it is a CalcError.
				// String values are quoted, and a null value becomes an empty quoted string.
				if (isScatter && !(value is CalcError))
				{
					if (value is string)
					{
						conditions.Add(string.Format(CultureInfo.InvariantCulture, "AND({0}, current.value = \"{1}\")", condition, value));
					}
					else
					{
						conditions.Add(string.Format(CultureInfo.InvariantCulture, "AND({0}, current.value = {1})", condition, (value == null) ? "\"\"" : value.ToString()));
					}
				}
				else
				{
					conditions.Add(condition);
				}
			}
			// When every point was skipped by the index check, no rule is returned.
			if (conditions.Count == 0)
			{
				return null;
			}
			// The joined list goes in as a single OR, so any one matching point triggers the rule.
			string anyCondition = string.Format(CultureInfo.InvariantCulture, "OR({0})", string.Join(",", conditions));
			// In the swapped mode, the series name is matched against dimension instead of detail.
			if (seriesAsDimension)
			{
				rule.condition = string.Format(CultureInfo.InvariantCulture, "AND(current.dimension = \"{0}\", {1})", seriesName, anyCondition);
			}
			else
			{
				List<string> allConditions = new List<string>();
				allConditions.Add(string.Format(CultureInfo.InvariantCulture, "current.detail = \"{0}\"", seriesName));
				allConditions.Add(anyCondition);
				rule.condition = string.Format(CultureInfo.InvariantCulture, "AND({0})", string.Join(",", allConditions));
			}
			// The only action sets text.template to an empty string, which blanks the labels of
			// the matched points.
			_RuleActionPropertyOption templateProperty = new _RuleActionPropertyOption(null)
			{
				name = "text.template",
				value = ""
			};
			rule.type = type;
			rule.actions = new List<IRuleActionOption>();
			rule.actions.Add(new _RuleActionOption(null)
			{
				targetElement = type,
				properties = new List<IRuleActionPropertyOption> { templateProperty }
			});
			return rule;
		}

		/// <summary>
		/// Converts one trendline into an overlay and appends it. trendline.ac selects the overlay
		/// type, and any type not listed falls through to linear.
		/// </summary>
		private void AddTrendlineOverlay(DataPoint trendline, string key, List<string> fields, List<IOverlayOption> overlays)
		{
			ITrendlineOverlayOption overlay;
			// Each type except moving average gets a forecast built from p (backward) and u
			// (forward).
			switch (trendline.ac)
			{
			case TrendlineType.Logarithmic:
				overlay = new _LogarithmicTrendlineOverlayOption(null)
				{
					forecast = new _TrendlineForecastOption(null)
					{
						backwardPeriod = trendline.p,
						forwardPeriod = trendline.u
					}
				};
				break;
			case TrendlineType.Polynomial:
			{
				_PolynomialTrendlineOverlayOption polynomial = new _PolynomialTrendlineOverlayOption(null)
				{
					order = trendline.z
				};
				polynomial.forecast = new _TrendlineForecastOption(null)
				{
					backwardPeriod = trendline.p,
					forwardPeriod = trendline.u
				};
				// The intercept from v is set only when w is false, and only for polynomial,
				// exponential and linear. Logarithmic and power overlays never receive one.
				if (!trendline.w)
				{
					polynomial.intercept = trendline.v;
				}
				overlay = polynomial;
				break;
			}
			case TrendlineType.Power:
				overlay = new _PowerTrendlineOverlayOption(null)
				{
					forecast = new _TrendlineForecastOption(null)
					{
						backwardPeriod = trendline.p,
						forwardPeriod = trendline.u
					}
				};
				break;
			case TrendlineType.Exponential:
			{
				_ExponentialTrendlineOverlayOption exponential = new _ExponentialTrendlineOverlayOption(null);
				exponential.forecast = new _TrendlineForecastOption(null)
				{
					backwardPeriod = trendline.p,
					forwardPeriod = trendline.u
				};
				if (!trendline.w)
				{
					exponential.intercept = trendline.v;
				}
				overlay = exponential;
				break;
			}
			// A moving average uses only its period (ab), with no forecast or intercept.
			case TrendlineType.MovingAvg:
				overlay = new _SimpleMovingAverageTrendlineOverlayOption(null)
				{
					period = trendline.ab
				};
				break;
			default:
			{
				_LinearTrendlineOverlayOption linear = new _LinearTrendlineOverlayOption(null);
				linear.forecast = new _TrendlineForecastOption(null)
				{
					backwardPeriod = trendline.p,
					forwardPeriod = trendline.u
				};
				if (!trendline.w)
				{
					linear.intercept = trendline.v;
				}
				overlay = linear;
				break;
			}
			}
			((IOverlayOption)overlay).display = OverlayDisplay.Popup;
			// Every trendline is shown as a popup at full detail and is tied to the series key.
			// The key is null when no series styles were built.
			overlay.detailLevel = DetailLevel.All;
			((IOverlayOption)overlay).type = ChartOptionBuilder.h(trendline.ac);
			// detailKey always holds exactly one entry, even when key is null.
			overlay.detailKey = new List<DataValueType> { (DataValueType)key };
			// An empty field list leaves the overlay's field unset.
			if (fields.Count > 0)
			{
				overlay.field = fields;
			}
			// The equation box is built when either q or r is set. Its text style is built at
			// scale 1, and its box stroke and fill come from s.m.
			if (trendline.q || trendline.r)
			{
				_TrendlineEquationOption equation = new _TrendlineEquationOption(null);
				((_TrendlineTextOption)equation).equation = trendline.q;
				((_TrendlineTextOption)equation).rSquaredValue = trendline.r;
				((_TrendlineTextOption)equation).textStyle = BuildTextStyle(trendline.s.l, 1);
				StrokeStyleInfo boxStroke = ChartOptionBuilder.z(trendline.s.m, false, false, false);
				equation.style = new _StyleOption(null);
				equation.style.stroke = boxStroke.e;
				equation.style.strokeWidth = boxStroke.f;
				equation.style.fill = ChartOptionBuilder.br(trendline.s.m.Fill, false, true, false, false);
				// Custom equation text is used only when automatic text is off.
				if (!trendline.s.AutoText)
				{
					equation.equationText = trendline.s.hz_.e;
				}
				overlay.text = equation;
			}
			// The trendline's own line color, width and dash pattern come from t.
			overlay.label = trendline.x;
			overlay.style = new _StyleOption(null);
			StrokeStyleInfo lineStroke = ChartOptionBuilder.z(trendline.t, false, false, false);
			overlay.style.stroke = lineStroke.e;
			overlay.style.strokeWidth = lineStroke.f;
			if (lineStroke.h != null)
			{
				overlay.style.strokeDasharray = lineStroke.h;
			}
			// Opacity is 1 minus the AnchorHelper.z result, so 0.25 gives 0.75. A result of 1
			// gives opacity 0, which is left unset.
			double opacity = 1.0 - AnchorHelper.z(trendline.t.Line.Color);
			if (opacity != 0.0)
			{
				overlay.style.strokeOpacity = opacity;
			}
			overlays.Add(overlay);
		}

		/// <summary>
		/// Maps a font onto a label text style. Color and family are copied only when non-empty,
		/// and bold and italic combine into one of four font styles.
		/// </summary>
		private ITextStyleOption BuildTextStyle(IFontFormat font, int scale)
		{
			ITextStyleOption textStyle = new _LabelStyleOption(null);
			string color = AnchorHelper.y(font.Color, false, true, false);
			string name = font.Name;
			// A font size of 0 falls back to 10, so fontSize is written for any non-negative size.
			// Only a negative size skips it.
			double size = ((font.Size == 0.0) ? 10.0 : font.Size);
			if (!string.IsNullOrEmpty(color))
			{
				textStyle.color = color;
			}
			if (!string.IsNullOrEmpty(name))
			{
				textStyle.fontFamily = name;
			}
			if (font.Bold && font.Italic)
			{
				textStyle.fontStyle = GrapeCity.DataVisualization.Chart.FontStyle.BoldItalic;
			}
			else if (!font.Bold && font.Italic)
			{
				textStyle.fontStyle = GrapeCity.DataVisualization.Chart.FontStyle.Italic;
			}
			else if (font.Bold && !font.Italic)
			{
				textStyle.fontStyle = GrapeCity.DataVisualization.Chart.FontStyle.Bold;
			}
			else
			{
				textStyle.fontStyle = GrapeCity.DataVisualization.Chart.FontStyle.Regular;
			}
			// The size is multiplied by scale and stored as a string, for example 11 × 1 gives
			// "11". Only styles that receive a size are added to Output.g.
			if (size > 0.0)
			{
				textStyle.fontSize = (size * scale).ToString() ?? "";
				Output.g.Add(textStyle);
			}
			return textStyle;
		}

		/// <summary>
		/// Builds one style per series, in Series order, and appends a matching SeriesKey at the
		/// same index. BuildPlotConfig relies on that index alignment for overlays and bar groups.
		/// </summary>
		private List<ISeriesStyleOption> BuildSeriesStyles(List<SeriesKey> seriesKeys)
		{
			List<ISeriesStyleOption> styles = new List<ISeriesStyleOption>();
			for (int index = 0; index < Series.Count; index++)
			{
				ISeriesStyleOption style = new _SeriesStyleOption(null)
				{
					symbolStyle = new _StyleOption(null)
				};
				ChartSeries series = Series[index];
				ChartType overrideType = series.ChartTypeOverride;
				StrokeStyleInfo stroke = ChartOptionBuilder.x(series, false, true);
				// The width starts at 0 or, for "Line" plots, at 2. A positive width from the
				// series stroke replaces it, so strokeWidth is never negative here and a scaled
				// width is always written.
				double strokeWidth = 0.0;
				if (TypeInfo.q == "Line")
				{
					strokeWidth = 2.0;
				}
				if (stroke != null && stroke.f > 0.0)
				{
					strokeWidth = stroke.f;
				}
				IColorOption strokeColor = stroke?.e;
				if (strokeWidth >= 0.0 || strokeColor != null)
				{
					if (strokeWidth >= 0.0)
					{
						double scaledWidth = ChartOptionBuilder.ae(strokeWidth, ScaleFactor);
						// For AnchorHelper.au override types, stroke width and color go to the
						// symbol style instead of the series line.
						if (AnchorHelper.au(overrideType))
						{
							((IDataPointStyleOption)style).symbolStyle.strokeWidth = scaledWidth;
						}
						else
						{
							((IStyleOption)style).strokeWidth = scaledWidth;
						}
					}
					if (strokeColor != null)
					{
						if (AnchorHelper.au(overrideType))
						{
							((IDataPointStyleOption)style).symbolStyle.stroke = strokeColor;
						}
						else
						{
							((IStyleOption)style).stroke = strokeColor;
						}
					}
				}
				// With a marker present, symbol fill, stroke, size and dash are copied. Width is
				// copied only when marker.j is positive, and shape only when marker.h is non-null.
				MarkerStyleInfo marker = ChartOptionBuilder.y(series, false);
				if (marker != null)
				{
					((IDataPointStyleOption)style).symbolStyle.fill = new _CssColorOption(null)
					{
						color = marker.f
					};
					((IDataPointStyleOption)style).symbolStyle.stroke = new _CssColorOption(null)
					{
						color = marker.i
					};
					((IDataPointStyleOption)style).symbolSize = marker.g;
					string markerDash = ChartOptionBuilder.ai(series.MarkerFormat.Line);
					if (!string.IsNullOrEmpty(markerDash))
					{
						((IDataPointStyleOption)style).symbolStyle.strokeDasharray = markerDash;
					}
					if (marker.j > 0.0)
					{
						((IDataPointStyleOption)style).symbolStyle.strokeWidth = ChartOptionBuilder.ae(marker.j, ScaleFactor);
					}
					if (marker.h != null)
					{
						((IDataPointStyleOption)style).symbolShape = marker.h;
					}
				}
				else if (!AnchorHelper.au(series.ChartType))
				{
					// Without a marker, symbols are turned off unless the series type passes
					// AnchorHelper.au.
					style.symbols = false;
				}
				// When TypeInfo.aa is set, the marker color replaces the series fill.
				IColorOption fill = ChartOptionBuilder.br(series.Format.Fill, false, true, false, true);
				if (TypeInfo.aa)
				{
					fill = new _CssColorOption(null)
					{
						color = series.GetMarkerColorText(false, true, false)
					};
				}
				// The fill target depends on the plot type. Radar uses it only with TypeInfo.z or
				// TypeInfo.aa. Bar and Area always use it. Scatter sends it to symbols when
				// TypeInfo.v is set. Other types drop it.
				if (fill != null)
				{
					if (TypeInfo.q == "Radar")
					{
						if (TypeInfo.z || TypeInfo.aa)
						{
							((IStyleOption)style).fill = fill;
						}
					}
					else if (TypeInfo.q == "Bar" || TypeInfo.q == "Area")
					{
						((IStyleOption)style).fill = fill;
					}
					else if (TypeInfo.q == "Scatter")
					{
						if (TypeInfo.v)
						{
							((IDataPointStyleOption)style).symbolStyle.fill = fill;
						}
						else
						{
							((IStyleOption)style).fill = fill;
						}
					}
				}
				// The dash pattern is routed by series.ChartType, while width and color above are
				// routed by ChartTypeOverride.
				if (stroke != null && !string.IsNullOrEmpty(stroke.h))
				{
					if (AnchorHelper.au(series.ChartType))
					{
						((IDataPointStyleOption)style).symbolStyle.strokeDasharray = stroke.h;
					}
					else
					{
						((IStyleOption)style).strokeDasharray = stroke.h;
					}
				}
				// The key becomes null when ChartOptionBuilder.ca returns something other than a
				// string.
				style.key = (DataValueType)(ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false) as string);
				if (series.Name == "")
				{
					HasEmptySeriesName = true;
				}
				style.valueField = ValueField;
				styles.Add(style);
				// Each key records the series key and the value field for later overlay and group
				// building.
				seriesKeys.Add(new SeriesKey
				{
					c = (string)style.key,
					d = style.valueField
				});
			}
			return styles;
		}

		/// <summary>
		/// Adjusts only the first series' style. Callers must pass the list from BuildSeriesStyles
		/// so that styles[0] belongs to Series[0].
		/// </summary>
		private void ApplyFirstSeriesStyle(List<ISeriesStyleOption> styles)
		{
			ChartSeries series = Series[0];
			IDataPointStyleOption style = styles[0];
			// For AnchorHelper.m types, a visible automatic line takes a theme accent color, and
			// nothing else is changed.
			if (AnchorHelper.m(series.ChartType))
			{
				if (series.Format.Line.Visible && series.Format.Line.Color.ColorType == SolidColorType.Automatic)
				{
					ColorFill themeFill = new ColorFill(series.Chart, null);
					// Accents cycle through six values: IndexOverride 0 gives Accent1, and 7 gives
					// 7 % 6 + 1, which is Accent2.
					themeFill.ObjectThemeColor = (ThemeColor)Enum.Parse(typeof(ThemeColor), "Accent" + (series.IndexOverride % 6 + 1).ToString());
					((IStyleOption)style).stroke = new _CssColorOption(null)
					{
						color = AnchorHelper.y(themeFill, false, true, false)
					};
				}
				return;
			}
			StrokeStyleInfo stroke = ChartOptionBuilder.x(series, false, true);
			// An RGB line with weight -1 gets a width of 2, scaled.
			if (stroke?.e != null && series.Format.Line.Color.ColorType == SolidColorType.RGB && series.Format.Line.Weight == -1.0)
			{
				((IStyleOption)style).strokeWidth = ChartOptionBuilder.ae(2.0, ScaleFactor);
			}
			ILineFormat line = series.Format.Line;
			// When SplitSettings.g is 0 and the line color is automatic or has color type 0, a
			// white 0.5 outline is applied. It overrides any width set above, and the 0.5 is not
			// scaled.
			if (series.SplitSettings.g == 0 && (line.Color.ColorType == SolidColorType.Automatic || line.Color.ColorType == 0))
			{
				((IStyleOption)style).stroke = new _CssColorOption(null)
				{
					color = "#ffffff"
				};
				((IStyleOption)style).strokeWidth = 0.5;
			}
		}

		/// <summary>
		/// Builds the series-wide label rule. When labels are shown, the rule always exists,
		/// because the position helper always adds text.position. Treemap and sunburst are the
		/// exception when no content is shown: their labels are blanked instead. In every other
		/// case it returns null.
		/// </summary>
		private IRuleOption BuildSeriesLabelRule(bool hasDataLabels, SeriesDataLabels labels, int pointCount)
		{
			// hasDataLabels alone is not enough: at least one of the eight content flags must also
			// be set.
			bool showsContent = hasDataLabels && (labels.ab || labels.ac || labels.ad || labels.ai || labels.ae || labels.af || labels.ag || labels.ah);
			string type = "DataPoint";
			bool seriesAsDimension = AnchorHelper.ai(labels.an.ChartType);
			bool isHierarchy = TypeInfo.q == "TreeMap" || TypeInfo.q == "Sunburst";
			ChartOptionBuilder.k(labels.an, seriesAsDimension);
			List<IRuleActionPropertyOption> properties = new List<IRuleActionPropertyOption>();
			// Properties are added in this order: position, border, font and fill, then either the
			// template or the hierarchy transparency settings.
			if (showsContent)
			{
				properties.AddRange(GetSeriesLabelPositionProperties(labels));
				StrokeStyleInfo border = ChartOptionBuilder.z(labels.x, false, true, false);
				if (border != null)
				{
					string borderColor = ChartOptionBuilder.r(labels.x.Line.Color, false, true, false);
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "text.style.stroke",
						value = borderColor
					});
					// A border with no positive width falls back to 1.0. The property is also
					// recorded in Output.e.
					_RuleActionPropertyOption borderWidth = new _RuleActionPropertyOption(null)
					{
						name = "text.style.strokeWidth",
						value = ((border.f > 0.0) ? ChartOptionBuilder.ae(border.f, ScaleFactor) : 1.0)
					};
					properties.Add(borderWidth);
					Output.e.Add(borderWidth);
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "text.style.strokeDasharray",
						value = border.h
					});
				}
				IFillFormat fill = ((labels.x != null && labels.x.Fill != null) ? labels.x.Fill : null);
				IColorOption fillColor = ChartOptionBuilder.br(fill, false, true, false, false);
				IFontFormat font = labels.w;
				string fontColor;
				string fontName;
				double fontSize;
				bool bold;
				bool italic;
				// Without a font, color comes from AnchorHelper.y(null), with no name, size 0 and
				// regular weight.
				if (font == null)
				{
					fontColor = AnchorHelper.y(null, false, true, false);
					fontName = null;
					fontSize = 0.0;
					bold = false;
					italic = false;
				}
				else
				{
					fontColor = AnchorHelper.y(font.Color, false, true, false);
					fontName = font.Name;
					fontSize = font.Size;
					bold = font.Bold;
					italic = font.Italic;
				}
				// ChartOptionBuilder.e receives Output.e, the property list and the label fill,
				// and writes the font and fill settings.
				ChartOptionBuilder.e(Output.e, properties, fontColor, fontName, fontSize, bold, italic, fillColor, ScaleFactor);
				string template = ChartOptionBuilder.at(labels, DetailField, CategoryField, ValueField, TypeInfo, pointCount);
				// Treemap and sunburst never get a template. When labels.ac is false, their text
				// and text background become transparent.
				if (isHierarchy)
				{
					if (!labels.ac)
					{
						properties.Add(new _RuleActionPropertyOption(null)
						{
							name = "text.textStyle.color",
							value = "transparent"
						});
						properties.Add(new _RuleActionPropertyOption(null)
						{
							name = "text.style.fill",
							value = "transparent"
						});
					}
				}
				else if (!string.IsNullOrEmpty(template))
				{
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "text.template",
						value = template
					});
				}
				// properties already holds at least the position entry here, so this branch always
				// returns a rule.
				if (properties.Count > 0)
				{
					_RuleOption rule = ChartOptionBuilder.ap(type, labels.an.Name, labels.an.SeriesIndex, seriesAsDimension, isHierarchy);
					rule.actions = new List<IRuleActionOption>();
					rule.actions.Add(new _RuleActionOption(null)
					{
						targetElement = type,
						properties = properties
					});
					return rule;
				}
			}
			else if (isHierarchy)
			{
				// For hierarchy charts with nothing to show, the rule clears the template so that
				// no label text appears.
				_RuleOption rule = ChartOptionBuilder.ap(type, labels.an.Name, labels.an.SeriesIndex, seriesAsDimension, isHierarchy);
				properties.Add(new _RuleActionPropertyOption(null)
				{
					name = "text.template",
					value = ""
				});
				rule.actions = new List<IRuleActionOption>();
				rule.actions.Add(new _RuleActionOption(null)
				{
					targetElement = type,
					properties = properties
				});
				return rule;
			}
			return null;
		}

		/// <summary>
		/// Builds a rule for one point whose fill, line, label text, font or border differs from
		/// its series. It returns null when nothing differs or when ChartOptionBuilder.au gives no
		/// rule.
		/// </summary>
		private IRuleOption BuildPointLabelRule(LabelContext point, ChartSeries series, int pointCount, bool hasSeriesLabelRule, bool isLineFamily, List<string> categoryNames)
		{
			// Fill and line overrides count only when the point's b flag is set, and the color
			// type is non-zero. A line also needs a positive weight.
			bool hasFill = ((FormatContainer<FormatState>)point).b && point.r.Fill != null && point.r.Fill.Color.ColorType != 0;
			bool hasLine = ((FormatContainer<FormatState>)point).b && point.r.Line != null && point.r.Line.Color.ColorType != 0 && point.r.Line.Weight > 0.0;
			bool seriesAsDimension = AnchorHelper.ai(point.y.ChartType);
			ChartOptionBuilder.k(series, seriesAsDimension);
			string type = "DataPoint";
			List<IRuleActionPropertyOption> properties = new List<IRuleActionPropertyOption>();
			if (hasFill || hasLine)
			{
				StrokeStyleInfo pointStroke = ChartOptionBuilder.z(point.r, false, true, false);
				if (pointStroke != null)
				{
					string strokeColor = ChartOptionBuilder.r(point.r.Line.Color, false, true, false);
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "style.stroke",
						value = strokeColor
					});
					// The width is scaled when it is positive, or when the type passes
					// AnchorHelper.e and the line weight is non-negative. Otherwise AnchorHelper.l
					// types get 2 (scaled) and all others get 1.0.
					double strokeWidth = ((pointStroke.f > 0.0 || (AnchorHelper.e(series.ChartType) && point.r.Line.Weight >= 0.0)) ? ChartOptionBuilder.ae(pointStroke.f, ScaleFactor) : (AnchorHelper.l(series.ChartType) ? ChartOptionBuilder.ae(2.0, ScaleFactor) : 1.0));
					_RuleActionPropertyOption strokeWidthProperty = new _RuleActionPropertyOption(null)
					{
						name = "style.strokeWidth",
						value = strokeWidth
					};
					properties.Add(strokeWidthProperty);
					Output.e.Add(strokeWidthProperty);
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "style.strokeDasharray",
						value = pointStroke.h
					});
				}
				IFillFormat fill = ((point.r != null && point.r.Fill != null) ? point.r.Fill : null);
				// The fill property is skipped when ChartOptionBuilder.l accepts the fill.
				if (!ChartOptionBuilder.l(fill))
				{
					IColorOption fillColor = ChartOptionBuilder.br(fill, false, true, false, false);
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "style.fill",
						value = fillColor
					});
				}
			}
			bool textChanged = false;
			bool hasTemplate = false;
			// Points with aa set are left to BuildHiddenLabelRule. A series without data labels
			// gets only the fill and line overrides above.
			if (series.DataLabels != null && !point.p.aa)
			{
				bool seriesShowsValue = series.DataLabels.ah;
				bool seriesShowsCategory = series.DataLabels.ac;
				bool seriesShowsSeriesName = series.DataLabels.ag;
				string seriesNumberFormat = series.DataLabels.NumberFormat;
				IFontFormat seriesFont = series.DataLabels.w;
				string seriesFontColor = AnchorHelper.y(seriesFont.Color, false, true, false);
				string seriesFontName = seriesFont.Name;
				double seriesFontSize = seriesFont.Size;
				bool seriesBold = seriesFont.Bold;
				bool seriesItalic = seriesFont.Italic;
				IFontFormat pointFont = point.p.w;
				string pointFontColor = AnchorHelper.y(pointFont.Color, false, true, false);
				string pointFontName = pointFont.Name;
				double pointFontSize = pointFont.Size;
				bool pointBold = pointFont.Bold;
				bool pointItalic = pointFont.Italic;
				// Sizes that differ by no more than 0.01 count as equal, so 10 and 10.005 do not
				// mark the font as changed.
				bool fontChanged = pointFontName != seriesFontName || Math.Abs(pointFontSize - seriesFontSize) > 0.01 || pointBold != seriesBold || pointItalic != seriesItalic || pointFontColor != seriesFontColor;
				bool labelChanged = false;
				// A custom label (not AutoText) or the ad flag uses the point's own text, with
				// placeholders replaced by field references.
				if (!point.p.AutoText || point.p.ad)
				{
					labelChanged = true;
					textChanged = true;
					// Only the three placeholders in brackets are replaced. Any other text is kept
					// as written.
					string template = point.p.c(null);
					if (template.Contains("[SERIES NAME]"))
					{
						template = template.Replace("[SERIES NAME]", ChartOptionBuilder.aq(TypeInfo));
					}
					if (template.Contains("[CATEGORY NAME]"))
					{
						template = template.Replace("[CATEGORY NAME]", ChartOptionBuilder.ar(TypeInfo, pointCount));
					}
					if (template.Contains("[VALUE]"))
					{
						template = template.Replace("[VALUE]", ChartOptionBuilder.@as(point.p, ValueField));
					}
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "text.template",
						value = template
					});
					if (!string.IsNullOrEmpty(template))
					{
						hasTemplate = true;
					}
				}
				else if (point.p.ah != seriesShowsValue || point.p.ag != seriesShowsSeriesName || point.p.ac != seriesShowsCategory || point.p.NumberFormat != seriesNumberFormat)
				{
					// With automatic text, a template is rebuilt only when the value, series-name
					// or category flag, or the number format, differs from the series.
					labelChanged = true;
					textChanged = true;
					string template = ChartOptionBuilder.at(point.p, DetailField, CategoryField, ValueField, TypeInfo, pointCount);
					properties.Add(new _RuleActionPropertyOption(null)
					{
						name = "text.template",
						value = template
					});
					if (!string.IsNullOrEmpty(template))
					{
						hasTemplate = true;
					}
				}
				// Position is written when a non-empty template exists. It is also written when
				// the label changed and either no series label rule exists or the point's position
				// differs from the series position.
				if (hasTemplate || (labelChanged && (!hasSeriesLabelRule || point.p.y != series.DataLabels.y)))
				{
					properties.AddRange(GetPointLabelPositionProperties(point.p));
				}
				// Font properties are written whenever the text changed, even if the font matches
				// the series. They are sent with no fill.
				if (fontChanged || textChanged)
				{
					ChartOptionBuilder.e(Output.e, properties, pointFontColor, pointFontName, pointFontSize, pointBold, pointItalic, null, ScaleFactor);
				}
				StrokeStyleInfo pointBorder = ChartOptionBuilder.z(point.p.x, false, true, false);
				if (pointBorder != null)
				{
					string seriesBorderColor = ChartOptionBuilder.r(series.DataLabels.x.Line.Color, false, true, false);
					string pointBorderColor = ChartOptionBuilder.r(point.p.x.Line.Color, false, true, false);
					// Once the text has changed, each border property is written. Otherwise a
					// property is written only when it differs from the series border: color by
					// string, width by more than 0.1, and dashes by value.
					if (textChanged || seriesBorderColor != pointBorderColor)
					{
						properties.Add(new _RuleActionPropertyOption(null)
						{
							name = "text.style.stroke",
							value = pointBorderColor
						});
					}
					StrokeStyleInfo seriesBorder = ChartOptionBuilder.z(series.DataLabels.x, false, true, false);
					// A series label set with no border counts as different, so the point's width
					// and dashes are both written.
					if (textChanged || seriesBorder == null || Math.Abs(seriesBorder.f - pointBorder.f) > 0.1)
					{
						double borderWidth = ((pointBorder.f > 0.0) ? ChartOptionBuilder.ae(pointBorder.f, ScaleFactor) : 1.0);
						_RuleActionPropertyOption borderWidthProperty = new _RuleActionPropertyOption(null)
						{
							name = "text.style.strokeWidth",
							value = borderWidth
						};
						properties.Add(borderWidthProperty);
						Output.e.Add(borderWidthProperty);
					}
					if (textChanged || seriesBorder == null || seriesBorder.h != pointBorder.h)
					{
						properties.Add(new _RuleActionPropertyOption(null)
						{
							name = "text.style.strokeDasharray",
							value = pointBorder.h
						});
					}
				}
			}
			if (properties.Count > 0)
			{
				// ChartOptionBuilder.au decides which point the rule matches, from the series, the
				// point, the line-family flag and the category names.
				_RuleOption rule = ChartOptionBuilder.au(type, series, point, isLineFamily, categoryNames);
				if (rule == null)
				{
					return null;
				}
				rule.actions = new List<IRuleActionOption>();
				rule.actions.Add(new _RuleActionOption(null)
				{
					targetElement = type,
					properties = properties
				});
				return rule;
			}
			return null;
		}

		/// <summary>
		/// Sends labels with a value of exactly 0 Outside for this series.
		/// </summary>
		private static IRuleOption BuildZeroValueRule(ChartSeries series)
		{
			return new _RuleOption(null)
			{
				condition = string.Format(CultureInfo.InvariantCulture, "AND(current.detail = \"{0}\", current.value = 0)", ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false)),
				type = "DataPoint",
				actions = new List<IRuleActionOption>
				{
					new _RuleActionOption(null)
					{
						targetElement = "DataPoint",
						properties = new List<IRuleActionPropertyOption>
						{
							new _RuleActionPropertyOption(null)
							{
								name = "text.position",
								value = TextPosition.Outside.ToString()
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// Returns true for InsideBase, InsideEnd and OutsideEnd, which are the positions that use
		/// the top/bottom rule pair.
		/// </summary>
		private static bool IsVerticalLabelPosition(DataLabelPosition position)
		{
			if (position != DataLabelPosition.InsideBase && position != DataLabelPosition.InsideEnd)
			{
				return position == DataLabelPosition.OutsideEnd;
			}
			return true;
		}

		private static bool IsInsideBase(DataLabelPosition position)
		{
			return position == DataLabelPosition.InsideBase;
		}

		/// <summary>
		/// With InsideBase, positive values go to Bottom. With the other vertical positions,
		/// negative values go to Bottom.
		/// </summary>
		private static IRuleOption BuildBottomPlacementRule(ChartSeries series)
		{
			// BuildTopPlacementRule uses the opposite test. So with InsideBase a positive bar
			// labels at the bottom and a negative one at the top, and the other positions reverse
			// this.
			string valueCondition = ((series.DataLabels.y == DataLabelPosition.InsideBase) ? "current.value > 0" : "current.value < 0");
			return new _RuleOption(null)
			{
				condition = string.Format(CultureInfo.InvariantCulture, "AND(current.detail = \"{0}\", {1})", ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false), valueCondition),
				type = "DataPoint",
				actions = new List<IRuleActionOption>
				{
					new _RuleActionOption(null)
					{
						targetElement = "DataPoint",
						properties = new List<IRuleActionPropertyOption>
						{
							new _RuleActionPropertyOption(null)
							{
								name = "text.placement",
								value = "Bottom"
							}
						}
					}
				}
			};
		}

		private static IRuleOption BuildTopPlacementRule(ChartSeries series)
		{
			string valueCondition = ((series.DataLabels.y == DataLabelPosition.InsideBase) ? "current.value < 0" : "current.value > 0");
			return new _RuleOption(null)
			{
				condition = string.Format(CultureInfo.InvariantCulture, "AND(current.detail = \"{0}\", {1})", ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false), valueCondition),
				type = "DataPoint",
				actions = new List<IRuleActionOption>
				{
					new _RuleActionOption(null)
					{
						targetElement = "DataPoint",
						properties = new List<IRuleActionPropertyOption>
						{
							new _RuleActionPropertyOption(null)
							{
								name = "text.placement",
								value = "Top"
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// Sideways bars with InsideBase labels place positive values on the Left. The matching
		/// right rule handles negative values.
		/// </summary>
		private static IRuleOption BuildLeftPlacementRule(ChartSeries series)
		{
			return new _RuleOption(null)
			{
				condition = string.Format(CultureInfo.InvariantCulture, "AND(current.detail = \"{0}\", current.value > 0)", ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false)),
				type = "DataPoint",
				actions = new List<IRuleActionOption>
				{
					new _RuleActionOption(null)
					{
						targetElement = "DataPoint",
						properties = new List<IRuleActionPropertyOption>
						{
							new _RuleActionPropertyOption(null)
							{
								name = "text.placement",
								value = "Left"
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// Negative values go to the Right. Zero is left to the zero-value rule.
		/// </summary>
		private static IRuleOption BuildRightPlacementRule(ChartSeries series)
		{
			return new _RuleOption(null)
			{
				condition = string.Format(CultureInfo.InvariantCulture, "AND(current.detail = \"{0}\", current.value < 0)", ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false)),
				type = "DataPoint",
				actions = new List<IRuleActionOption>
				{
					new _RuleActionOption(null)
					{
						targetElement = "DataPoint",
						properties = new List<IRuleActionPropertyOption>
						{
							new _RuleActionPropertyOption(null)
							{
								name = "text.placement",
								value = "Right"
							}
						}
					}
				}
			};
		}

		/// <summary>
		/// Positions not listed, such as Right, stay at Auto.
		/// </summary>
		private static TextPosition ToTextPosition(DataLabelPosition position)
		{
			TextPosition result = TextPosition.Auto;
			if (position == DataLabelPosition.Above || position == DataLabelPosition.OutsideEnd)
			{
				result = TextPosition.Outside;
			}
			else if (position == DataLabelPosition.Below || position == DataLabelPosition.InsideBase || position == DataLabelPosition.InsideEnd)
			{
				result = TextPosition.Inside;
			}
			else if (position == DataLabelPosition.BestFit)
			{
				result = TextPosition.Auto;
			}
			else if (position == DataLabelPosition.Center || position == DataLabelPosition.Left || position == 0)
			{
				// A position value of 0 is treated like Center.
				result = TextPosition.Center;
			}
			return result;
		}

		private List<IRuleActionPropertyOption> GetPointLabelPositionProperties(SeriesLabelFormat labelFormat)
		{
			return GetLabelPositionProperties(labelFormat.y);
		}

		private List<IRuleActionPropertyOption> GetSeriesLabelPositionProperties(SeriesDataLabels labels)
		{
			return GetLabelPositionProperties(labels.y);
		}

		/// <summary>
		/// Always returns a text.position entry. A text.placement entry is added only for Left or
		/// Right when base.b or base.m is set.
		/// </summary>
		private List<IRuleActionPropertyOption> GetLabelPositionProperties(DataLabelPosition position)
		{
			List<IRuleActionPropertyOption> properties = new List<IRuleActionPropertyOption>();
			TextPosition textPosition = ToTextPosition(position);
			string placement = null;
			// base.ad forces Center and ignores the requested position.
			if (base.ad)
			{
				textPosition = TextPosition.Center;
			}
			else if (base.b || base.m)
			{
				// Under base.b or base.m, Right and Left become Outside with an explicit side.
				// Other positions keep their mapped value.
				switch (position)
				{
				case DataLabelPosition.Right:
					textPosition = TextPosition.Outside;
					placement = "Right";
					break;
				case DataLabelPosition.Left:
					textPosition = TextPosition.Outside;
					placement = "Left";
					break;
				}
			}
			// The enum name is written as text, such as "Outside".
			properties.Add(new _RuleActionPropertyOption(null)
			{
				name = "text.position",
				value = textPosition.ToString()
			});
			if (placement != null)
			{
				properties.Add(new _RuleActionPropertyOption(null)
				{
					name = "text.placement",
					value = placement
				});
			}
			return properties;
		}

		/// <summary>
		/// Returns a single detail encoding.
		/// </summary>
		public List<IDetailEncodingOption> BuildDetailEncodings()
		{
			ChartSeries firstSeries = Series[0];
			List<IDetailEncodingOption> encodings = new List<IDetailEncodingOption>();
			_DetailEncodingOption detailEncoding = new _DetailEncodingOption(null);
			string detailField = DetailField;
			int levelCount = firstSeries.GetPointsPerSeries();
			// For base.u, the field becomes a path of levels. With 3 points per series it is
			// "level0 > level1 > level2", and with 0 it is an empty string.
			if (base.u)
			{
				System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
				for (int level = 0; level < levelCount; level++)
				{
					if (level == 0)
					{
						stringBuilder.Append("level").Append(level);
					}
					else
					{
						stringBuilder.Append(" > level").Append(level);
					}
				}
				detailField = stringBuilder.ToString();
			}
			((_EncodingOption)detailEncoding).field = detailField;
			// The grouping from TypeInfo.r is replaced with ByCategory when base.aa is set.
			detailEncoding.group = TypeInfo.r;
			if (base.aa)
			{
				detailEncoding.group = Group.ByCategory;
			}
			// Nulls are excluded only when base.ad is set.
			if (base.ad)
			{
				detailEncoding.excludeNulls = true;
			}
			encodings.Add(detailEncoding);
			return encodings;
		}

		/// <summary>
		/// The initializer calls the builders in the listed order. BuildColorEncoding may set
		/// UsesDefaultColorField as a side effect.
		/// </summary>
		public IPlotEncodingsOption BuildPlotEncodings()
		{
			return new _PlotEncodingsOption(null)
			{
				values = BuildValueEncodings(),
				category = BuildCategoryEncoding(),
				details = BuildDetailEncodings(),
				color = BuildColorEncoding(),
				size = BuildSizeEncoding(),
				text = BuildContentEncodings()
			};
		}

		/// <summary>
		/// Exactly one value encoding is always returned, because each branch creates exactly one
		/// of the two kinds.
		/// </summary>
		public List<IValueEncodingOption> BuildValueEncodings()
		{
			_StockFieldValueEncodingOption stockEncoding = null;
			_FieldsValueEncodingOption fieldsEncoding = null;
			if (TypeInfo.q == "Candlestick")
			{
				stockEncoding = new _StockFieldValueEncodingOption(null);
				stockEncoding.field = new _StockFieldOption(null)
				{
					x = "date",
					high = "high",
					low = "low",
					open = "open",
					close = "close"
				};
			}
			else if (TypeInfo.q == "HighLowOpenClose")
			{
				stockEncoding = new _StockFieldValueEncodingOption(null);
				stockEncoding.field = new _StockFieldOption(null)
				{
					x = "date",
					high = "high",
					low = "low",
					close = "close"
				};
			}
			else if (TypeInfo.ab)
			{
				// TypeInfo.ab plots use fixed date and volume fields.
				fieldsEncoding = new _FieldsValueEncodingOption(null);
				fieldsEncoding.field = "date, volume";
			}
			else if (base.u)
			{
				fieldsEncoding = new _FieldsValueEncodingOption(null);
				fieldsEncoding.field = "value";
			}
			else if (base.w || base.r || base.s || base.o || this.af || base.ad)
			{
				fieldsEncoding = new _FieldsValueEncodingOption(null);
				fieldsEncoding.field = ValueField;
			}
			else
			{
				// By default, category and value share one field string. For example, "x" and "y"
				// give "x, y".
				fieldsEncoding = new _FieldsValueEncodingOption(null);
				fieldsEncoding.field = CategoryField + ", " + ValueField;
			}
			// Stock encodings come before field encodings, but in practice only one of them is
			// non-null.
			List<IValueEncodingOption> encodings = new List<IValueEncodingOption>();
			if (stockEncoding != null)
			{
				encodings.Add(stockEncoding);
			}
			if (fieldsEncoding != null)
			{
				encodings.Add(fieldsEncoding);
			}
			return encodings;
		}

		/// <summary>
		/// Treemap and sunburst charts get an empty list. Every other chart gets one text entry
		/// with an empty template that hides overlapping labels.
		/// </summary>
		public List<IPlotConfigTextOption> BuildPlotConfigTexts()
		{
			List<IPlotConfigTextOption> texts = new List<IPlotConfigTextOption>();
			if (ChartKind != ChartType.Treemap && ChartKind != ChartType.Sunburst)
			{
				IPlotConfigTextOption textOption = new _PlotConfigTextOption(null);
				((IDataLabelOption)textOption).template = "";
				((IDataLabelOption)textOption).overlappingLabels = OverlappingLabels.Hide;
				texts.Add(textOption);
			}
			return texts;
		}

		/// <summary>
		/// Returns a single Group rule that switches every smooth series to Spline, or null when no
		/// series qualifies.
		/// </summary>
		public IRuleOption BuildLineAspectRule()
		{
			List<IRuleActionPropertyOption> properties = new List<IRuleActionPropertyOption>();
			List<string> smoothSeries = new List<string>();
			string targetElement = "Group";
			foreach (ChartSeries series in Series)
			{
				// Smooth series whose type passes AnchorHelper.ar are left out.
				if (series.IsSmooth && !AnchorHelper.ar(series.ChartType))
				{
					smoothSeries.Add(ChartOptionBuilder.ca(series.Name, series.SeriesIndex, false, false) as string);
				}
			}
			if (smoothSeries.Count > 0)
			{
				_RuleOption rule = ChartOptionBuilder.ao(smoothSeries);
				properties.Add(new _RuleActionPropertyOption(null)
				{
					name = "lineAspect",
					value = "Spline"
				});
				rule.actions = new List<IRuleActionOption>();
				rule.actions.Add(new _RuleActionOption(null)
				{
					targetElement = targetElement,
					properties = properties
				});
				return rule;
			}
			return null;
		}

		/// <summary>
		/// Only the chart type and output are set here. The remaining fields must be assigned
		/// before building.
		/// </summary>
		public ChartConfigBuilder(ChartType objtype, ChartOutput chart)
			: base(objtype)
		{
			ChartKind = objtype;
			Output = chart;
		}

		/// <summary>
		/// Uses the same flags that make BuildValueEncodings use ValueField alone, so there the
		/// category is a separate field with nulls excluded. In the default case it returns null,
		/// because the category is already part of the value field string.
		/// </summary>
		public ICategoryEncodingOption BuildCategoryEncoding()
		{
			if (this.af || base.ad || base.w || base.r || base.s || base.o)
			{
				return new _CategoryEncodingOption(null)
				{
					field = CategoryField,
					excludeNulls = true
				};
			}
			return null;
		}

		/// <summary>
		/// Chooses the field that drives colors. AnchorHelper.m types get no color encoding.
		/// </summary>
		public IColorEncodingOption BuildColorEncoding()
		{
			ChartSeries firstSeries = Series[0];
			// Uses the first series only.
			if (AnchorHelper.m(firstSeries.ChartType))
			{
				return null;
			}
			string colorField = ChartOptionBuilder.SeriesName;
			// For base.o, a Chart.l.b of 1 colors by DetailField. Otherwise it colors by category
			// name and records that fallback.
			if (base.o)
			{
				if (firstSeries.Chart.l.b == 1)
				{
					colorField = DetailField;
				}
				else
				{
					colorField = ChartOptionBuilder.CategoryName;
					UsesDefaultColorField = true;
				}
			}
			else if (!this.ag && firstSeries.Chart.l.b == 1 && !firstSeries.HasNoVisiblePoints())
			{
				// Other charts color by category name only when ag is false, Chart.l.b is 1, and
				// the first series has visible points.
				colorField = ChartOptionBuilder.CategoryName;
				UsesDefaultColorField = true;
			}
			string encodedField = colorField;
			// base.u always colors by the top level, even after the flag above has been set.
			if (base.u)
			{
				encodedField = "level0";
			}
			_ColorEncodingOption colorEncodingOption = new _ColorEncodingOption(null);
			((_EncodingOption)colorEncodingOption).field = encodedField;
			// af charts get three fixed legend entries, matching the rule types Increase, Decrease
			// and Total.
			if (this.af)
			{
				colorEncodingOption.items = new List<ILegendItemEncodingOption>
				{
					new _LegendItemEncodingOption(null)
					{
						ruleType = "Increase",
						title = "Increase"
					},
					new _LegendItemEncodingOption(null)
					{
						ruleType = "Decrease",
						title = "Decrease"
					},
					new _LegendItemEncodingOption(null)
					{
						ruleType = "Total",
						title = "Total"
					}
				};
			}
			return colorEncodingOption;
		}

		/// <summary>
		/// Bubble size reads the same field name that BuildContentEncodings uses for bubble-size
		/// labels.
		/// </summary>
		public ISizeEncodingOption BuildSizeEncoding()
		{
			if (base.h)
			{
				_SizeEncodingOption sizeEncoding = new _SizeEncodingOption(null);
				((_EncodingOption)sizeEncoding).field = "bubbleSizeField";
				return sizeEncoding;
			}
			return null;
		}

		/// <summary>
		/// Collects the fields that labels may show: per-series fields first, then a fixed set.
		/// Duplicates across series are kept, and the list is never empty.
		/// </summary>
		public List<IContentEncodingOption> BuildContentEncodings()
		{
			List<IContentEncodingOption> encodings = new List<IContentEncodingOption>();
			foreach (ChartSeries series in Series)
			{
				SeriesDataLabels labels = series.DataLabels;
				int levelCount = series.GetPointsPerSeries();
				string seriesName = series.Name;
				if (labels == null)
				{
					continue;
				}
				bool showValue = labels.ah;
				bool showCategory = labels.ac;
				bool showSeriesName = labels.ag;
				bool showPercentage = labels.af;
				bool showBubbleSize = labels.ab;
				bool seriesAsDimension = AnchorHelper.ai(series.ChartType);
				bool isHierarchy = AnchorHelper.o(series.ChartType);
				List<IContentEncodingOption> seriesEncodings = new List<IContentEncodingOption>();
				if (showValue || showPercentage)
				{
					_ContentEncodingOption valueEncoding = new _ContentEncodingOption(null);
					// AnchorHelper.o types read the value from "value". All others read it from
					// ValueField.
					if (isHierarchy)
					{
						((_EncodingOption)valueEncoding).field = "value";
						seriesEncodings.Add(valueEncoding);
					}
					else
					{
						((_EncodingOption)valueEncoding).field = ValueField;
						seriesEncodings.Add(valueEncoding);
					}
				}
				if (showCategory)
				{
					// For AnchorHelper.o types, each level becomes its own field, from level0 up
					// to one less than the point count.
					if (isHierarchy)
					{
						for (int level = 0; level < levelCount; level++)
						{
							_ContentEncodingOption levelEncoding = new _ContentEncodingOption(null);
							((_EncodingOption)levelEncoding).field = "level" + level.ToString();
							seriesEncodings.Add(levelEncoding);
						}
					}
					else if (TypeInfo.ae)
					{
						// When TypeInfo.ae is set, the category label reads from "name".
						_ContentEncodingOption nameEncoding = new _ContentEncodingOption(null);
						((_EncodingOption)nameEncoding).field = "name";
						seriesEncodings.Add(nameEncoding);
					}
					else
					{
						// When series act as the dimension, category and detail swap, so the
						// category label reads DetailField.
						_ContentEncodingOption categoryEncoding = new _ContentEncodingOption(null);
						((_EncodingOption)categoryEncoding).field = (seriesAsDimension ? DetailField : CategoryField);
						seriesEncodings.Add(categoryEncoding);
					}
				}
				if (showSeriesName)
				{
					// For AnchorHelper.o types, the series name itself is used as the field. Other
					// types read CategoryField or DetailField, swapped as above.
					if (isHierarchy)
					{
						_ContentEncodingOption seriesNameEncoding = new _ContentEncodingOption(null);
						((_EncodingOption)seriesNameEncoding).field = seriesName;
						seriesEncodings.Add(seriesNameEncoding);
					}
					else
					{
						_ContentEncodingOption seriesNameEncoding = new _ContentEncodingOption(null);
						((_EncodingOption)seriesNameEncoding).field = (seriesAsDimension ? CategoryField : DetailField);
						seriesEncodings.Add(seriesNameEncoding);
					}
				}
				if (showBubbleSize)
				{
					_ContentEncodingOption bubbleEncoding = new _ContentEncodingOption(null);
					((_EncodingOption)bubbleEncoding).field = "bubbleSizeField";
					seriesEncodings.Add(bubbleEncoding);
				}
				// A series adds nothing when none of its label flags are set.
				encodings.AddRange(seriesEncodings);
			}
			// "label" is added only when the primary category axis exists, looked up the same way
			// as in HasCategoryScale.
			if (Output.h?.m?.a(AxisType.Category, AxisGroup.Primary) != null)
			{
				_ContentEncodingOption labelEncoding = new _ContentEncodingOption(null);
				((_EncodingOption)labelEncoding).field = "label";
				encodings.Add(labelEncoding);
			}
			// These five fields are always appended after the per-series entries.
			_ContentEncodingOption valueFieldEncoding = new _ContentEncodingOption(null);
			((_EncodingOption)valueFieldEncoding).field = ValueField;
			encodings.Add(valueFieldEncoding);
			_ContentEncodingOption categoryFieldEncoding = new _ContentEncodingOption(null);
			((_EncodingOption)categoryFieldEncoding).field = CategoryField;
			encodings.Add(categoryFieldEncoding);
			_ContentEncodingOption detailFieldEncoding = new _ContentEncodingOption(null);
			((_EncodingOption)detailFieldEncoding).field = DetailField;
			encodings.Add(detailFieldEncoding);
			_ContentEncodingOption seriesNameFieldEncoding = new _ContentEncodingOption(null);
			((_EncodingOption)seriesNameFieldEncoding).field = ChartOptionBuilder.SeriesName;
			encodings.Add(seriesNameFieldEncoding);
			_ContentEncodingOption categoryNameFieldEncoding = new _ContentEncodingOption(null);
			((_EncodingOption)categoryNameFieldEncoding).field = ChartOptionBuilder.CategoryName;
			encodings.Add(categoryNameFieldEncoding);
			return encodings;
		}
	}
}
