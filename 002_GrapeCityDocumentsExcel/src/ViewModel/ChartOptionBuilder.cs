/*
 * Turns spreadsheet chart models (series, axes, formats, data labels, error bars and histogram
 * bins) into option objects from GrapeCity.DataVisualization.Options, such as colors, strokes,
 * overlays, label templates and rules whose conditions are expression strings. Every member is
 * static. The only mutable shared state is the three public static strings at the end, which the
 * label-template methods read each time they run. Several paths chain: GetHistogramAxisRange calls
 * GetRoundedDataRange, then GetDataRange, then GetBinCountRange or GetBucketRange, and both of
 * those rebuild bins from the series values. ToUniqueKey builds the quoted keys in every rule
 * condition and histogram bin name, so a key written by one method matches one written by another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using GrapeCity.DataVisualization.Options;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// Stateless helper class with no instance members. Results depend only on the arguments, the
    /// static lookup tables and the three mutable static strings at the bottom.
    /// </summary>
    internal static class ChartOptionBuilder
    {
        /// <summary>
        /// AddTextStyleProperties writes its own literal 10.0 as the fallback font size instead of
        /// reading this constant, so changing the constant does not change that fallback.
        /// </summary>
        public const int DefaultFontSize = 10;

        public const int DefaultLineWeight = 2;

        public const string DefaultFillColor = "#d8d8d8";

        /// <summary>
        /// Plot type names. GetCategoryTemplate and GetChartGroupKind compare against their own
        /// string literals ("TreeMap", "Sunburst", "Line", "Area", "Candlestick"), and
        /// GetChartTypeInfo assigns literals too. Renaming a value here does not update those
        /// places.
        /// </summary>
        public const string BarType = "Bar";

        public const string LineType = "Line";

        public const string AreaType = "Area";

        public const string ScatterType = "Scatter";

        public const string StackType = "Stack";

        public const string SplineType = "Spline";

        public const string RadialType = "Radial";

        public const string PolygonalType = "Polygonal";

        public const string TreeMapType = "TreeMap";

        public const string RadarType = "Radar";
        public const string SunburstType = "Sunburst";

        public const string FunnelType = "Funnel";

        public const string ValueField = "value";

        /// <summary>
        /// GetCategoryTemplate writes the literals "treeMapCat", "treeMapSubCat" and "level" + i
        /// directly, so these constants and those templates have to be kept in step by hand.
        /// </summary>
        public const string TreeMapCategoryField = "treeMapCat";

        public const string TreeMapSubCategoryField = "treeMapSubCat";

        public const string LevelField = "level";

        /// <summary>
        /// The keys of StockFields repeat this value and HighLowOpenCloseType as literals, so
        /// GetStockFields only finds the types spelled exactly this way.
        /// </summary>
        public const string CandlestickType = "Candlestick";

        public const string HighLowOpenCloseType = "HighLowOpenClose";

        // 气泡大小的维度名称
        public const string BubbleSizeField = "bubbleSizeField";

        /// <summary>
        /// Same text as the literal "name" used in the placeholder that GetCategoryTemplate returns
        /// when info.ae is set.
        /// </summary>
        public const string NameField = "name";

        /// <summary>
        /// Ordered field lists per stock plot type. Candlestick has four entries and
        /// HighLowOpenClose has three (it lacks "open"). GetStockFields picks one entry from the
        /// list by position.
        /// </summary>
        private static readonly Dictionary<string, List<string>> StockFields = new Dictionary<string, List<string>>
    {
      {
        "Candlestick",
        new List<string>
        {
          "high",
          "low",
          "open",
          "close"
        }
      },
      {
        "HighLowOpenClose",
        new List<string>
        {
          "high",
          "low",
          "close"
        }
      }
    };

        /// <summary>
        /// Lookup used by GetAxisPosition. Four AxisSide members are keys: b and l map to start, t
        /// and r map to end. The dictionary indexer throws KeyNotFoundException for any value
        /// outside these four.
        /// </summary>
        private static readonly Dictionary<AxisSide, AxisPosition> AxisSidePositions = new Dictionary<AxisSide, AxisPosition>
    {
      {
        AxisSide.b,
        AxisPosition.start
      },
      {
        AxisSide.t,
        AxisPosition.end
      },
      {
        AxisSide.l,
        AxisPosition.start
      },
      {
        AxisSide.r,
        AxisPosition.end
      }
    };

        /// <summary>
        /// Looks up the side only when axis.cp is true. Otherwise it returns default(AxisPosition),
        /// which is the enum member whose numeric value is zero.
        /// </summary>
        public static AxisPosition GetAxisPosition(AxisModel axis)
        {
            if (axis.cp)
            {
                return AxisSidePositions[axis.bi()];
            }
            return default(AxisPosition);
        }

        /// <summary>
        /// Returns a one-element list with the field at the given position, or an empty list when
        /// the type is unknown or index is past the end. For example, ("HighLowOpenClose", 2) gives
        /// ["close"] and ("HighLowOpenClose", 3) gives []. The check only covers the upper bound,
        /// so callers must pass a non-negative index.
        /// </summary>
        public static List<string> GetStockFields(string chartType, int index)
        {
            if (StockFields.TryGetValue(chartType, out var result) && index < result.Count)
            {
                return new List<string>
        {
          result[index]
        };
            }
            return new List<string>();
        }

        /// <summary>
        /// Top-down recursive merge sort over the inclusive range left..right. Each element must be
        /// a Dictionary&lt;string, object&gt;, and elements are ordered by the integer parsed from
        /// their value under key. Sort a whole list with (items, 0, items.Count - 1, key). An empty
        /// list gives right = -1, so nothing runs.
        /// </summary>
        public static void MergeSort(List<object> items, int left, int right, string key)
        {
            if (left < right)
            {
                int middle = (left + right) / 2;
                MergeSort(items, left, middle, key);
                MergeSort(items, middle + 1, right, key);
                Merge(items, left, middle, right, key);
            }
        }

        /// <summary>
        /// Merges the already-sorted runs left..middle and middle+1..right into a temporary buffer,
        /// then copies the buffer back over the same slice. The caller's list is changed in place.
        /// </summary>
        private static void Merge(List<object> items, int left, int middle, int right, string key)
        {
            object[] buffer = new object[right - left + 1];
            int leftIndex = left;
            int rightIndex = middle + 1;
            int bufferIndex = 0;
            // The right element goes first only when both keys parse and the left one is strictly
            // larger. Ties and unparsable keys take the left element, so the sort is stable, and
            // an element without a numeric key never moves ahead of a neighbour from its left run.
            // For example, "10" against "9" takes the right element first, while "abc" against "1"
            // keeps the left one.
            while (rightIndex <= right && leftIndex <= middle)
            {
                int leftValue = 0;
                int rightValue = 0;
                bool hasLeftValue = false;
                bool hasRightValue = false;
                if (((Dictionary<string, object>)items[leftIndex]).ContainsKey(key))
                {
                    // The "as string" cast turns any non-string value, such as a boxed int, into
                    // null, so TryParse fails. Only string values that hold integers are compared.
                    hasLeftValue = int.TryParse(((Dictionary<string, object>)items[leftIndex])[key] as string, out leftValue);
                }
                if (((Dictionary<string, object>)items[rightIndex]).ContainsKey(key))
                {
                    hasRightValue = int.TryParse(((Dictionary<string, object>)items[rightIndex])[key] as string, out rightValue);
                }
                buffer[bufferIndex++] = ((hasLeftValue && hasRightValue && leftValue > rightValue) ? items[rightIndex++] : items[leftIndex++]);
            }
            // After the main loop one of the two runs is exhausted, so at most one of these two
            // drain loops copies anything.
            while (rightIndex <= right)
            {
                buffer[bufferIndex++] = items[rightIndex++];
            }
            while (leftIndex <= middle)
            {
                buffer[bufferIndex++] = items[leftIndex++];
            }
            // Copies the merged buffer back, starting at left. Buffer position 0 corresponds to
            // items[left].
            bufferIndex = 0;
            leftIndex = left;
            while (leftIndex <= right)
            {
                items[leftIndex] = buffer[bufferIndex];
                bufferIndex++;
                leftIndex++;
            }
        }

        /// <summary>
        /// Appends rule-action properties for text fill, color, font family, bold and italic, each
        /// only when a value is present. The font size property is always added. The same
        /// fontSizeOption instance goes into both properties and sizeProperties, so a later change
        /// to it through either list shows in both.
        /// </summary>
        public static void AddTextStyleProperties(List<IRuleActionPropertyOption> sizeProperties, List<IRuleActionPropertyOption> properties, string color, string fontFamily, double fontSize, bool bold, bool italic, IColorOption fill, double scale)
        {
            if (fill != null)
            {
                // GetFirstColor reduces gradients to their first stop color and turns anything
                // else that is not a CSS color into "transparent".
                properties.Add(new GrapeCity.DataVisualization.Options._RuleActionPropertyOption(default(JsonElement?), default(bool?))
                {
                    name = "text.style.fill",
                    value = GetFirstColor(fill)
                });
            }
            if (!string.IsNullOrEmpty(color))
            {
                properties.Add(new GrapeCity.DataVisualization.Options._RuleActionPropertyOption(default(JsonElement?), default(bool?))
                {
                    name = "text.textStyle.color",
                    value = color
                });
            }
            if (!string.IsNullOrEmpty(fontFamily))
            {
                properties.Add(new GrapeCity.DataVisualization.Options._RuleActionPropertyOption(default(JsonElement?), default(bool?))
                {
                    name = "text.textStyle.fontFamily",
                    value = fontFamily
                });
            }
            // The size is scaled by scale, with a fallback of 10 when fontSize is not positive.
            // For example, fontSize 9 with scale 2 gives "18", and fontSize 0 with scale 1.5 gives
            // "15". double.ToString() here formats with the current culture.
            string text = "";
            if (fontSize > 0.0)
            {
                text = (fontSize * scale).ToString() ?? "";
            }
            else
            {
                text = (10.0 * scale).ToString() ?? "";
            }
            // Only true flags add a property. Non-bold or non-italic text gets no fontWeight or
            // fontStyle entry, so whatever the consumer uses by default applies.
            if (bold)
            {
                properties.Add(new GrapeCity.DataVisualization.Options._RuleActionPropertyOption(default(JsonElement?), default(bool?))
                {
                    name = "text.textStyle.fontWeight",
                    value = "Bold"
                });
            }
            if (italic)
            {
                properties.Add(new GrapeCity.DataVisualization.Options._RuleActionPropertyOption(default(JsonElement?), default(bool?))
                {
                    name = "text.textStyle.fontStyle",
                    value = GrapeCity.DataVisualization.Chart.FontStyle.Italic
                });
            }
            GrapeCity.DataVisualization.Options._RuleActionPropertyOption fontSizeOption = new GrapeCity.DataVisualization.Options._RuleActionPropertyOption(default(JsonElement?), default(bool?))
            {
                name = "text.textStyle.fontSize",
                value = text
            };
            // The size option is added last, after all optional properties, and then shared with
            // sizeProperties.
            properties.Add(fontSizeOption);
            sizeProperties.Add(fontSizeOption);
        }

        /// <summary>
        /// Removes every trailing '\n' by repeatedly cutting at the last newline while it is the
        /// final character. For example, "a\n\n" becomes "a". "a\r\n" becomes "a\r", because only
        /// '\n' is removed. A newline in the middle stops the loop.
        /// </summary>
        public static string TrimTrailingNewlines(string text)
        {
            int index;
            while ((index = text.LastIndexOf("\n")) != -1 && index == text.Length - 1)
            {
                text = text.Substring(0, index);
            }
            return text;
        }

        /// <summary>
        /// Gives "x" for the primary axis group and "x2" for the secondary group.
        /// </summary>
        public static string GetXAxisKey(ChartSeries series)
        {
            return $"x{((series.AxisGroup == AxisGroup.Secondary) ? "2" : "").ToLowerInvariant()}";
        }

        /// <summary>
        /// Maps each trendline type to its option type name. Any unlisted value falls back to
        /// "LinearTrendline".
        /// </summary>
        public static string GetTrendlineTypeName(TrendlineType trendlineType)
        {
            switch (trendlineType)
            {
                case TrendlineType.Logarithmic:
                    return "LogarithmicTrendline";
                case TrendlineType.Linear:
                    return "LinearTrendline";
                case TrendlineType.Polynomial:
                    return "PolynomialTrendline";
                case TrendlineType.Power:
                    return "PowerTrendline";
                case TrendlineType.Exponential:
                    return "ExponentialTrendline";
                case TrendlineType.MovingAvg:
                    return "MovingAverageTrendline";
                default:
                    return "LinearTrendline";
            }
        }

        /// <summary>
        /// Automatic, Picture and Circle all map to "Dot". MarkerStyle.Dot maps to "ShortDash", and
        /// Square maps to "Box". Unlisted styles return null, which GetMarkerStyle stores
        /// unchanged.
        /// </summary>
        public static string GetSymbolTypeName(MarkerStyle markerStyle)
        {
            switch (markerStyle)
            {
                case MarkerStyle.Automatic:
                    return "Dot";
                case MarkerStyle.None:
                    return "None";
                case MarkerStyle.X:
                    return "X";
                case MarkerStyle.Picture:
                    return "Dot";
                case MarkerStyle.Dot:
                    return "ShortDash";
                case MarkerStyle.Dash:
                    return "Dash";
                case MarkerStyle.Square:
                    return "Box";
                case MarkerStyle.Diamond:
                    return "Diamond";
                case MarkerStyle.Triangle:
                    return "Triangle";
                case MarkerStyle.Star:
                    return "Star";
                case MarkerStyle.Circle:
                    return "Dot";
                case MarkerStyle.Plus:
                    return "Plus";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns 0 when the series has no SplitSettings, so callers get a number even without
        /// split settings.
        /// </summary>
        public static double GetSplitValue(ChartSeries series)
        {
            if (series.SplitSettings == null)
            {
                return 0.0;
            }
            return series.SplitSettings.e;
        }

        /// <summary>
        /// Uses the series name when it is non-empty. Otherwise a single-series chart gets "1", and
        /// other charts get a one-based default name: SeriesIndex 2 gives "Series3".
        /// </summary>
        public static string GetSeriesName(ChartSeries series, bool single)
        {
            string text = series.Name;
            if (string.IsNullOrEmpty(text))
            {
                string defaultName;
                if (single)
                {
                    defaultName = "1";
                }
                else
                {
                    defaultName = $"Series{series.SeriesIndex + 1}";
                }
                text = defaultName;
            }
            return text;
        }

        /// <summary>
        /// Both the fill type and the color type must be Automatic. An automatic fill that carries
        /// an explicit color counts as not automatic.
        /// </summary>
        public static bool IsAutomaticFill(IFillFormat fill)
        {
            if (fill.Type == FillType.Automatic && fill.Color.ColorType == SolidColorType.Automatic)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same two-part test as IsAutomaticFill, applied to the line type and line color.
        /// </summary>
        public static bool IsAutomaticLine(ILineFormat line)
        {
            if (line.Type == GrapeCity.Documents.Excel.Drawing.LineType.Automatic && line.Color.ColorType == SolidColorType.Automatic)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when force is set or either AnchorHelper test on the chart type passes.
        /// </summary>
        public static bool NeedsRangeMapping(bool force, ChartType chartType)
        {
            if (force || AnchorHelper.au(chartType) || AnchorHelper.@as(chartType))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true for an empty array as well. A single non-empty string ends the scan with
        /// false.
        /// </summary>
        public static bool AllEmpty(string[] texts)
        {
            foreach (string text in texts)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requires both axes to be non-null and second.cp to be false. Then both must pass ad() or
        /// both must pass aa().
        /// </summary>
        public static bool AreSameAxisKind(AxisModel first, AxisModel second)
        {
            return first != null && second != null && !second.cp && ((first.ad() && second.ad()) || (first.aa() && second.aa()));
        }

        /// <summary>
        /// Works on a copy, so the input array is never changed. It walks backwards so that
        /// RemoveAt does not shift indexes it has not visited yet. For example, [1, null, 2, null]
        /// gives [1, 2].
        /// </summary>
        public static object[] RemoveNulls(object[] values)
        {
            List<object> list = values.ToList();
            for (int index = list.Count - 1; index >= 0; index--)
            {
                if (list[index] == null)
                {
                    list.RemoveAt(index);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// An Automatic color type short-circuits to "transparent". Every other color is rendered
        /// by AnchorHelper.y with the given flags.
        /// </summary>
        public static string GetColorText(IColorFormat color, bool resolveTheme, bool withAlpha = false, bool noTransparency = false)
        {
            if (color.ColorType == SolidColorType.Automatic)
            {
                return "transparent";
            }
            return AnchorHelper.y(color, resolveTheme, withAlpha, noTransparency);
        }

        /// <summary>
        /// Builds one error value per kept point. A point is kept when blanks display as zero, or
        /// when both its x value and its value are present. The result can therefore be shorter
        /// than PointCount, and its entries follow the non-blank points. xValues and values are
        /// indexed up to PointCount, so they must be at least that long.
        /// </summary>
        public static List<IErrorValueOption> BuildCustomErrorValues(ErrorBarModel errorBar)
        {
            List<IErrorValueOption> list = new List<IErrorValueOption>();
            object[] xValues = errorBar.z.XValues;
            double?[] values = errorBar.z.Values;
            for (int i = 0; i < errorBar.z.PointCount; i++)
            {
                if (errorBar.z.Chart.ab == DisplayBlanksAs.Zero || (xValues[i] != null && values[i].HasValue))
                {
                    IErrorValueOption errorValueOption = new GrapeCity.DataVisualization.Options._ErrorValueOption(default(JsonElement?), default(bool?));
                    // When v is non-empty, a single entry in x applies to every point. Otherwise x
                    // supplies values by position, and points past its end get no positive value.
                    // For example, x with 3 entries and 5 points leaves points 3 and 4 without
                    // one.
                    if (!string.IsNullOrEmpty(errorBar.v))
                    {
                        if (errorBar.x.Length == 1)
                        {
                            errorValueOption.positive = errorBar.x[0].Value;
                        }
                        else if (i < errorBar.x.Length)
                        {
                            errorValueOption.positive = errorBar.x[i].Value;
                        }
                    }
                    // The negative side follows the same rule, using w as the switch and y as the
                    // source.
                    if (!string.IsNullOrEmpty(errorBar.w))
                    {
                        if (errorBar.y.Length == 1)
                        {
                            errorValueOption.negative = errorBar.y[0].Value;
                        }
                        else if (i < errorBar.y.Length)
                        {
                            errorValueOption.negative = errorBar.y[i].Value;
                        }
                    }
                    list.Add(errorValueOption);
                }
            }
            return list;
        }

        /// <summary>
        /// Maps spreadsheet error-bar types to option error types. Unlisted values fall back to
        /// StError.
        /// </summary>
        public static ErrorBarErrorType ToErrorType(ErrorBarType errorBarType)
        {
            switch (errorBarType)
            {
                case ErrorBarType.Custom:
                    return ErrorBarErrorType.Custom;
                case ErrorBarType.FixedValue:
                    return ErrorBarErrorType.FixedValue;
                case ErrorBarType.Percentage:
                    return ErrorBarErrorType.Percentage;
                case ErrorBarType.StDev:
                    return ErrorBarErrorType.StDev;
                case ErrorBarType.StError:
                    return ErrorBarErrorType.StError;
                default:
                    return ErrorBarErrorType.StError;
            }
        }

        /// <summary>
        /// Unlisted values, including None, fall back to Both. AddErrorBarOverlay returns early for
        /// None, so that call path never reaches this fallback with None.
        /// </summary>
        public static GrapeCity.DataVisualization.Options.ErrorBarDirection ToErrorDirection(ErrorBarInclude include)
        {
            switch (include)
            {
                case ErrorBarInclude.Both:
                    return GrapeCity.DataVisualization.Options.ErrorBarDirection.Both;
                case ErrorBarInclude.Plus:
                    return GrapeCity.DataVisualization.Options.ErrorBarDirection.Plus;
                case ErrorBarInclude.Minus:
                    return GrapeCity.DataVisualization.Options.ErrorBarDirection.Minus;
                default:
                    return GrapeCity.DataVisualization.Options.ErrorBarDirection.Both;
            }
        }

        /// <summary>
        /// Counts how often each base name has been requested. The first use returns the name
        /// unchanged and records 1. Each repeat appends as many spaces as the current count and
        /// then increments it: "A", "A", "A" gives "A", "A ", "A  ". Only the base name is counted;
        /// the padded results are not added to the dictionary.
        /// </summary>
        public static string MakeUniqueName(Dictionary<string, int> usedNames, string name)
        {
            usedNames.TryGetValue(name, out int count);
            if (count > 0)
            {
                string result = name + new string(' ', count);
                usedNames[name]++;
                return result;
            }
            usedNames[name] = 1;
            return name;
        }

        /// <summary>
        /// Flips start and end. A null labels value and any other position are left as they are.
        /// </summary>
        public static void SwapLabelPosition(IAxisOption axis)
        {
            if (axis.labels.HasValue)
            {
                if (axis.labels == AxisPosition.end)
                {
                    axis.labels = AxisPosition.start;
                    // Returning here stops the next check from flipping the value straight back to
                    // end.
                    return;
                }
                if (axis.labels == AxisPosition.start)
                {
                    axis.labels = AxisPosition.end;
                }
            }
        }

        /// <summary>
        /// When AnchorHelper.ai accepts the chart type, the stroke comes from the first data
        /// point's format r instead of the series format. That path requires the series to have at
        /// least one data point.
        /// </summary>
        public static StrokeStyleInfo GetSeriesStrokeStyle(ChartSeries series, bool resolveTheme, bool withAlpha)
        {
            if (AnchorHelper.ai(series.ChartType))
            {
                return GetStrokeStyle(series.DataPoints[0].r, resolveTheme, withAlpha, false);
            }
            return GetStrokeStyle(series.Format, resolveTheme, withAlpha, false);
        }

        /// <summary>
        /// Returns null when the effective marker style is None. Fill and line colors are resolved
        /// with the alpha flag set. A non-positive line weight falls back to 0.75.
        /// </summary>
        public static MarkerStyleInfo GetMarkerStyle(ChartSeries series, bool resolveTheme)
        {
            if (series.EffectiveMarkerStyle() != MarkerStyle.None)
            {
                IChartFormat markerFormat = series.MarkerFormat;
                MarkerStyleInfo marker = new MarkerStyleInfo();
                marker.f = AnchorHelper.y(markerFormat.Fill.Color, resolveTheme, true, false);
                marker.i = AnchorHelper.y(markerFormat.Line.Color, resolveTheme, true, false);
                marker.g = series.MarkerSize;
                marker.h = GetSymbolTypeName(series.EffectiveMarkerStyle());
                if (markerFormat.Line.Weight > 0.0)
                {
                    marker.j = markerFormat.Line.Weight;
                }
                else
                {
                    marker.j = 0.75;
                }
                return marker;
            }
            return null;
        }

        /// <summary>
        /// Returns null when there is no format or no line. f is set only for a positive weight,
        /// otherwise it keeps its default, and the overlay methods replace a non-positive f with
        /// 0.75. g is filled only when withAlpha is false. AddBarLineOverlay and AddErrorBarOverlay
        /// read it as 1 - g opacity.
        /// </summary>
        public static StrokeStyleInfo GetStrokeStyle(IChartFormat format, bool resolveTheme, bool withAlpha, bool allowEmptyColor = false)
        {
            if (format != null && format.Line != null)
            {
                ILineFormat line = format.Line;
                StrokeStyleInfo stroke = new StrokeStyleInfo();
                if (line.Weight > 0.0)
                {
                    stroke.f = line.Weight;
                }
                string color = AnchorHelper.y(line.Color, resolveTheme, withAlpha, allowEmptyColor);
                // g is only read from the color when alpha is not already part of the color
                // string, so opacity is not applied twice.
                if (!withAlpha)
                {
                    stroke.g = AnchorHelper.z(line.Color);
                }
                // An invisible line always gets "transparent". A visible line gets its color when
                // the text is non-empty, or when it is "" and allowEmptyColor is true. A null
                // color leaves e unset.
                if (!line.Visible)
                {
                    stroke.e = new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
                    {
                        color = "transparent"
                    };
                }
                else if (!string.IsNullOrEmpty(color) || (color == "" && allowEmptyColor))
                {
                    stroke.e = new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
                    {
                        color = color
                    };
                }
                // This dash table is identical to the one in GetDashArray, so the two must be
                // changed together. Solid and any unlisted style leave the dash array null,
                // meaning no strokeDasharray is emitted.
                string dashArray = null;
                switch (line.DashStyle)
                {
                    case LineDashStyle.SquareDot:
                    case LineDashStyle.RoundDot:
                        dashArray = "1,3";
                        break;
                    case LineDashStyle.Dash:
                        dashArray = "4,3";
                        break;
                    case LineDashStyle.DashDot:
                        dashArray = "4,3,1,3";
                        break;
                    case LineDashStyle.DashDotDot:
                        dashArray = "4,3,1,3,1,3";
                        break;
                    case LineDashStyle.LongDash:
                        dashArray = "8,3";
                        break;
                    case LineDashStyle.LongDashDot:
                        dashArray = "8,3,1,3";
                        break;
                    case LineDashStyle.LongDashDotDot:
                        dashArray = "8,3,1,3,1,3";
                        break;
                    case LineDashStyle.SysDash:
                        dashArray = "3,1";
                        break;
                    case LineDashStyle.SysDot:
                        dashArray = "1,1";
                        break;
                    case LineDashStyle.SysDashDot:
                        dashArray = "3,1,1,1";
                        break;
                    case LineDashStyle.Solid:
                        break;
                }
                stroke.h = dashArray;
                return stroke;
            }
            return null;
        }

        /// <summary>
        /// True as soon as any series has a Trendlines collection with b greater than zero.
        /// GetMaxTrendlineValue uses the same test before enumerating.
        /// </summary>
        public static bool HasTrendlines(List<ChartSeries> seriesList)
        {
            foreach (ChartSeries series in seriesList)
            {
                if (series.Trendlines != null && series.Trendlines.b > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns expression strings for the rule engine. Like the other conditions in this class,
        /// they test equality with a single "=". Unlisted values give null, and CreateSignColorRule
        /// stores that null as the condition.
        /// </summary>
        public static string GetSignCondition(SignKind sign)
        {
            switch (sign)
            {
                case SignKind.Positive:
                    return "current.value > 0";
                case SignKind.Negative:
                    return "current.value < 0";
                case SignKind.Zero:
                    return "current.value = 0";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Sets color, font family and size only when each is present, so missing parts fall back
        /// to the consumer's defaults. scale is an int here. The size text is formatted with the
        /// current culture, for example size 9 with scale 2 gives "18".
        /// </summary>
        public static ILabelStyleOption CreateLabelStyle(IFontFormat font, int scale)
        {
            ILabelStyleOption labelStyle = new GrapeCity.DataVisualization.Options._LabelStyleOption(default(JsonElement?), default(bool?));
            string color = AnchorHelper.y(font.Color, false, true, false);
            if (!string.IsNullOrEmpty(color))
            {
                ((ITextStyleOption)labelStyle).color = color;
            }
            if (!string.IsNullOrEmpty(font.Name))
            {
                ((ITextStyleOption)labelStyle).fontFamily = font.Name;
            }
            if (font.Size > 0.0)
            {
                ((ITextStyleOption)labelStyle).fontSize = (font.Size * scale).ToString() ?? "";
            }
            return labelStyle;
        }

        /// <summary>
        /// Takes the unit label text from axis.by.e and its style from the font axis.by.c through
        /// CreateLabelStyle.
        /// </summary>
        public static IUnitLabelOption CreateUnitLabel(AxisModel axis, int scale)
        {
            GrapeCity.DataVisualization.Options._UnitLabelOption unitLabel = new GrapeCity.DataVisualization.Options._UnitLabelOption(default(JsonElement?), default(bool?));
            ((IUnitLabelOption)unitLabel).text = axis.by.e;
            ((IUnitLabelOption)unitLabel).textStyle = CreateLabelStyle(axis.by.c, scale);
            return unitLabel;
        }

        /// <summary>
        /// A width of 0 stays 0. Scale 1 returns the width unchanged, even below 1. Any other scale
        /// gives at least 1. For example, 0.75 at scale 2 gives 1.5, 0.25 at scale 2 gives 1, and
        /// 0.25 at scale 1 stays 0.25.
        /// </summary>
        public static double ScaleLineWidth(double width, double scale)
        {
            if (width == 0.0)
            {
                return 0.0;
            }
            if (scale == 1.0)
            {
                return width;
            }
            return Math.Max(1.0, width * scale);
        }

        /// <summary>
        /// Collapses any color option to one CSS color: null gives "transparent", either gradient
        /// gives its first stop color, and a CSS color gives its own value. A gradient with no
        /// stops would fail at colorStops[0]. Other option types, such as patterns, give
        /// "transparent".
        /// </summary>
        public static string GetFirstColor(IColorOption color)
        {
            if (color == null)
            {
                return "transparent";
            }
            if (color.type == ColorOptionType.LinearGradient)
            {
                return ((ILinearGradientOption)color).colorStops[0].color;
            }
            if (color.type == ColorOptionType.RadialGradient)
            {
                return ((IRadialGradientOption)color).colorStops[0].color;
            }
            if (color.type == ColorOptionType.CssColor)
            {
                return ((GrapeCity.DataVisualization.Options._CssColorOption)color).color;
            }
            return "transparent";
        }

        /// <summary>
        /// Returns the x values of the first series with data when some later series has different
        /// x values, and null otherwise or when there are fewer than two series. Series are ordered
        /// by IndexOverride, and LINQ OrderBy keeps the original order for ties. The sorted copy
        /// replaces only the local parameter, so the caller's list keeps its order.
        /// </summary>
        public static object[] GetMismatchedXValues(List<ChartSeries> seriesList)
        {
            object[] result = null;
            if (seriesList.Count > 1)
            {
                object[] firstXValues = null;
                seriesList = seriesList.OrderBy((ChartSeries p) => p.IndexOverride).ToList();
                foreach (ChartSeries series in seriesList)
                {
                    if (firstXValues == null)
                    {
                        // A series counts as the first only if it has values. If its XValues is
                        // null, firstXValues stays null and the next series is tried as the first
                        // instead.
                        if (!series.HasNoValues() && series.Values != null)
                        {
                            firstXValues = series.XValues;
                        }
                    }
                    else
                    {
                        bool bothNumeric = false;
                        // When AnchorHelper.as accepts the series type and both x arrays pass
                        // AnchorHelper.v, the arrays count as matching even if their values
                        // differ.
                        if (AnchorHelper.@as(series.ChartType))
                        {
                            bool firstNumeric = AnchorHelper.v(firstXValues, true);
                            bool currentNumeric = AnchorHelper.v(series.XValues, true);
                            bothNumeric = firstNumeric & currentNumeric;
                        }
                        // Series without values are skipped. Once a mismatch is found, result is
                        // set and never cleared, so later matching series do not undo it.
                        if (!(series.HasNoValues() || ArraysEqual(firstXValues, series.XValues) || bothNumeric))
                        {
                            result = firstXValues;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Two nulls are equal and one null is not. Otherwise the elements are compared with
        /// object.Equals, so a boxed double 1.0 and a boxed int 1 are not equal.
        /// </summary>
        public static bool ArraysEqual(object[] first, object[] second)
        {
            if (first == null || second == null)
            {
                return first == null && second == null;
            }
            return first.SequenceEqual(second);
        }

        /// <summary>
        /// Same table as inside GetStrokeStyle, exposed for callers that only need the dash
        /// pattern. The two switches are kept in step by hand.
        /// </summary>
        public static string GetDashArray(ILineFormat line)
        {
            string dashArray = null;
            switch (line.DashStyle)
            {
                case LineDashStyle.SquareDot:
                case LineDashStyle.RoundDot:
                    dashArray = "1,3";
                    break;
                case LineDashStyle.Dash:
                    dashArray = "4,3";
                    break;
                case LineDashStyle.DashDot:
                    dashArray = "4,3,1,3";
                    break;
                case LineDashStyle.DashDotDot:
                    dashArray = "4,3,1,3,1,3";
                    break;
                case LineDashStyle.LongDash:
                    dashArray = "8,3";
                    break;
                case LineDashStyle.LongDashDot:
                    dashArray = "8,3,1,3";
                    break;
                case LineDashStyle.LongDashDotDot:
                    dashArray = "8,3,1,3,1,3";
                    break;
                case LineDashStyle.SysDash:
                    dashArray = "3,1";
                    break;
                case LineDashStyle.SysDot:
                    dashArray = "1,1";
                    break;
                case LineDashStyle.SysDashDot:
                    dashArray = "3,1,1,1";
                    break;
                case LineDashStyle.Solid:
                    break;
            }
            return dashArray;
        }

        /// <summary>
        /// Normalizes one cell value for the chart. A null with nullAsZero becomes a boxed int 0,
        /// and because it is not a double the isDate branch then skips it and it is returned as int
        /// 0. Date-flagged doubles go through DateConversion.b. DateTime values become OLE
        /// Automation dates or, with dateAsText, workbook-formatted "yyyy-mm-dd" text. That text
        /// path casts host to Worksheet, so host must be one there.
        /// </summary>
        public static object NormalizeValue(object value, bool dateAsText, IDrawingHost host, bool isDate, bool nullAsZero)
        {
            if (value == null && nullAsZero)
            {
                value = 0;
            }
            if (isDate && value is double)
            {
                return DateConversion.b((double)value);
            }
            if (value is DateTime)
            {
                if (dateAsText)
                {
                    return ((Worksheet)host).Book.ask("yyyy-mm-dd").akq().akz(((DateTime)value).ToOADate(), false);
                }
                return ((DateTime)value).ToOADate();
            }
            // NaN is returned as a fresh double.NaN. All other values pass through unchanged.
            if (value is double && double.IsNaN((double)value))
            {
                return double.NaN;
            }
            return value;
        }

        /// <summary>
        /// When neither bj nor bh is set, the range is bi to bg as stored. Otherwise the data range
        /// from axis.u supplies the limits: upper is bg when bh is false, 0 when the data maximum
        /// is not positive, and 1 otherwise. Lower is bi when bj is false. With bj set and a
        /// negative minimum, lower is -1 or is rounded down to a multiple of 0.2 relative to the
        /// maximum.
        /// </summary>
        public static ScaleRange GetPercentScaleRange(AxisModel axis)
        {
            if (!axis.bj && !axis.bh)
            {
                return new ScaleRange
                {
                    c = axis.bi,
                    d = axis.bg
                };
            }
            double unused;
            ScaleRange range = axis.u(out unused);
            double maximum = range.d;
            double minimum = range.c;
            double lower = 0.0;
            double upper = 1.0;
            if (!axis.bh)
            {
                upper = axis.bg;
            }
            else if (maximum <= 0.0)
            {
                upper = 0.0;
            }
            if (!axis.bj)
            {
                lower = axis.bi;
            }
            else if (minimum < 0.0)
            {
                // The division below only runs when the maximum is at least |minimum|, which is
                // positive, so it never divides by zero. For example, min -0.3 and max 1 gives
                // floor(-1.5) / 5 = -0.4. Min -3 and max 2 takes this branch and gives -1.
                if (Math.Abs(minimum) > maximum)
                {
                    lower = -1.0;
                }
                else
                {
                    lower = Math.Floor(minimum * 5.0 / maximum) / 5.0;
                }
            }
            return new ScaleRange
            {
                c = lower,
                d = upper
            };
        }

        /// <summary>
        /// Takes the largest u (when useUpper is true) or p across every trendline point of every
        /// series. It returns double.MinValue when no series has trendlines, so callers must treat
        /// that as "no value".
        /// </summary>
        public static double GetMaxTrendlineValue(List<ChartSeries> seriesList, bool useUpper)
        {
            double maximum = double.MinValue;
            foreach (ChartSeries series in seriesList)
            {
                if (series.Trendlines != null && series.Trendlines.b > 0)
                {
                    using (IEnumerator<DataPoint> enumerator = series.Trendlines.a())
                    {
                        while (enumerator.MoveNext())
                        {
                            DataPoint trendline = enumerator.Current;
                            maximum = Math.Max(maximum, useUpper ? trendline.u : trendline.p);
                        }
                    }
                }
            }
            return maximum;
        }

        /// <summary>
        /// Doubles whose fractional part is below 1e-10 become ints: 3.0 gives 3 and -2.0 gives -2.
        /// A value just below a whole number, such as 2.9999999999, has a fraction near 1 and stays
        /// a double. CalcError values are turned into their ErrorText.a text, and everything else
        /// passes through.
        /// </summary>
        public static object ToDisplayValue(object value)
        {
            if (value is double)
            {
                double number = (double)value;
                double tolerance = 1E-10;
                if (number - Math.Floor(number) < tolerance)
                {
                    return (int)number;
                }
                return number;
            }
            if (value is CalcError)
            {
                return ErrorText.a((CalcError)value);
            }
            return value;
        }

        /// <summary>
        /// Resolves the format's color index through the workbook (sy.app) into a ColorConverter.
        /// It then builds a "Label" rule whose condition comes from GetSignCondition and whose
        /// single action sets textStyle.color to "rgba(fc,fd,fe,1)". The alpha is always 1, and
        /// formatting uses InvariantCulture.
        /// </summary>
        public static IRuleOption CreateSignColorRule(Worksheet sheet, FormatCode colorIndex, SignKind sign)
        {
            ColorConverter color = sheet.Book.kr.sy.app((int)colorIndex, 0.0);
            GrapeCity.DataVisualization.Options._RuleOption ruleOption = new GrapeCity.DataVisualization.Options._RuleOption(default(JsonElement?), default(bool?));
            ruleOption.type = "Label";
            ruleOption.condition = GetSignCondition(sign);
            IRuleActionOption ruleActionOption = new GrapeCity.DataVisualization.Options._RuleActionOption(default(JsonElement?), default(bool?));
            ruleActionOption.targetElement = "Label";
            ruleActionOption.properties = new List<IRuleActionPropertyOption>();
            IRuleActionPropertyOption item = new GrapeCity.DataVisualization.Options._RuleActionPropertyOption(default(JsonElement?), default(bool?))
            {
                name = "textStyle.color",
                value = string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},1)", color.fc, color.fd, color.fe)
            };
            ruleActionOption.properties.Add(item);
            ruleOption.actions = new List<IRuleActionOption>();
            ruleOption.actions.Add(ruleActionOption);
            return ruleOption;
        }

        /// <summary>
        /// Builds one OR condition with an equality test per detail. For example, ["A","B"] gives
        /// OR(current.detail = "A",current.detail = "B"). An empty list leaves the builder empty,
        /// and Remove(-1, 1) then throws, so at least one detail is required.
        /// </summary>
        public static GrapeCity.DataVisualization.Options._RuleOption CreateGroupRule(List<string> details)
        {
            GrapeCity.DataVisualization.Options._RuleOption ruleOption = new GrapeCity.DataVisualization.Options._RuleOption(default(JsonElement?), default(bool?));
            StringBuilder stringBuilder = new StringBuilder();
            foreach (string item in details)
            {
                stringBuilder.Append($"current.detail = \"{item}\",");
            }
            // Removes the comma added after the last item.
            stringBuilder.Remove(stringBuilder.Length - 1, 1);
            ruleOption.condition = $"OR({stringBuilder.ToString()})";
            ruleOption.type = "Group";
            return ruleOption;
        }

        /// <summary>
        /// matchAll wins over byDimension. Otherwise the series is matched by dimension or by
        /// detail against its ToUniqueKey text. For example, name "Sales" with index 1 gives
        /// current.detail = "Sales-i1", which matches a key built by ToUniqueKey for the same name
        /// and index.
        /// </summary>
        public static GrapeCity.DataVisualization.Options._RuleOption CreateSeriesRule(string ruleType, string name, int index, bool byDimension, bool matchAll)
        {
            GrapeCity.DataVisualization.Options._RuleOption ruleOption = new GrapeCity.DataVisualization.Options._RuleOption(default(JsonElement?), default(bool?));
            if (matchAll)
            {
                ruleOption.condition = "true";
            }
            else if (byDimension)
            {
                ruleOption.condition = string.Format(CultureInfo.InvariantCulture, "current.dimension = \"{0}\"", ToUniqueKey(name, index, false, false));
            }
            else
            {
                ruleOption.condition = string.Format(CultureInfo.InvariantCulture, "current.detail = \"{0}\"", ToUniqueKey(name, index, false, false));
            }
            ruleOption.type = ruleType;
            return ruleOption;
        }

        /// <summary>
        /// Reads the static CategoryName or SeriesName at call time. When info.w is set, which
        /// GetChartTypeInfo does for pie and doughnut types, it gives "{CategoryName.value}";
        /// otherwise "{SeriesName.value}".
        /// </summary>
        public static string GetSeriesNameTemplate(ChartTypeInfo info)
        {
            return $"{{{((info.w) ? CategoryName : SeriesName)}.value}}";
        }

        /// <summary>
        /// A TreeMap gives two placeholders on separate lines. A Sunburst gives
        /// "{level0}{level1}..." for levelCount levels with no separator, and "" when levelCount is
        /// 0. When info.ae is set the result is "{name.value}", and otherwise the static
        /// CategoryName is used.
        /// </summary>
        public static string GetCategoryTemplate(ChartTypeInfo info, int levelCount)
        {
            string plotType = info.q;
            if (plotType == "TreeMap")
            {
                return $"{{{"treeMapCat"}}}\n{{{"treeMapSubCat"}}}";
            }
            if (plotType == "Sunburst")
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < levelCount; i++)
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{{{0}}}", "level" + i);
                }
                return stringBuilder.ToString();
            }
            if (info.ae)
            {
                return $"{{{"name"}.value}}";
            }
            return $"{{{CategoryName}.value}}";
        }

        public static string GetValueTemplate(LabelOptionsModel options, string field)
        {
            string numberFormat = options.NumberFormat;
            string text = "";
            if (AnchorHelper.p(options.ak.j) && options.an.BinsType != BinsType.BinsTypeCategorical && options.NumberFormatLinked)
            {
                return $"{{{field}.value}}";
            }
            AxisModel valueAxis = options.ak.m.a(AxisType.Value, AxisGroup.Primary);
            if (valueAxis != null && valueAxis.bw != 0)
            {
                double displayUnit = valueAxis.ak(valueAxis.bw);
                // The display unit double is concatenated with the current culture's formatting.
                text = ":" + "{formatter:" + numberFormat + ",displayUnitValue:" + displayUnit + "}";
            }
            else if (!string.IsNullOrEmpty(numberFormat))
            {
                text = ":" + numberFormat;
            }
            return $"{{{field}.value{text}}}";
        }

        /// <summary>
        /// Returns null, meaning no template, when AnchorHelper.o accepts the chart. It returns ""
        /// when no part is switched on. Parts always appear in this order: series name, category,
        /// value, percentage, bubble size. They are joined with options.z. For example, series name
        /// and value joined by ", " give "{SeriesName.value}, {value.value}".
        /// </summary>
        public static string BuildLabelTemplate(LabelOptionsModel options, string categoryField, string seriesField, string valueField, ChartTypeInfo info, int levelCount)
        {
            bool showValue = options.ah;
            bool showCategory = options.ac;
            bool showSeriesName = options.ag;
            bool showPercentage = options.af;
            bool showBubbleSize = options.ab;
            List<string> list = new List<string>();
            if (AnchorHelper.o(options.ak.j))
            {
                return null;
            }
            if (showSeriesName)
            {
                list.Add(GetSeriesNameTemplate(info));
            }
            if (showCategory)
            {
                list.Add(GetCategoryTemplate(info, levelCount));
            }
            string numberFormat = options.NumberFormat;
            if (showValue)
            {
                list.Add(GetValueTemplate(options, valueField));
            }
            if (showPercentage)
            {
                string text = "0%";
                // The percentage uses "0%" unless the label number format itself contains a
                // percent sign, in which case that format is used as is.
                if (!string.IsNullOrEmpty(numberFormat) && numberFormat.IndexOf("%", StringComparison.Ordinal) >= 0)
                {
                    text = numberFormat;
                }
                list.Add($"{{{"PercentageCategory"}:{text}}}");
            }
            if (showBubbleSize)
            {
                list.Add($"{{{"bubbleSizeField"}.value}}");
            }
            if (list.Count > 0)
            {
                return string.Join(options.z, list);
            }
            return "";
        }

        /// <summary>
        /// Builds the condition that picks out a single data point. The series key is ToUniqueKey
        /// of the series name and index, and the category key uses context.ad as its index.
        /// Pie-like charts test dimension = series and detail = category. Histograms test the
        /// reverse, detail = series and dimension = bin name. Other charts test detail = series and
        /// dimension = category, plus the point value when AnchorHelper.as accepts the chart type.
        /// </summary>
        public static GrapeCity.DataVisualization.Options._RuleOption CreatePointRule(string ruleType, ChartSeries series, LabelContext context, bool asText, List<string> binNames)
        {
            object category = context.g();
            object pointValue = context.e();
            object seriesKey = ToUniqueKey(series.Name, series.SeriesIndex, false, false);
            bool isPie = AnchorHelper.ai(context.y.ChartType);
            bool matchValue = AnchorHelper.@as(context.y.ChartType);
            GrapeCity.DataVisualization.Options._RuleOption ruleOption = new GrapeCity.DataVisualization.Options._RuleOption(default(JsonElement?), default(bool?));
            if (isPie)
            {
                // Numeric pie categories are written unquoted so they compare as numbers. They are
                // written as quoted key text when asText is set or series.Chart.l.b equals 1.
                bool forceText = asText || series.Chart.l.b == 1;
                if (category is double && !forceText)
                {
                    ruleOption.condition = string.Format(CultureInfo.InvariantCulture, "AND(current.dimension = \"{0}\", current.detail = {1})", seriesKey, category);
                }
                else
                {
                    ruleOption.condition = string.Format(CultureInfo.InvariantCulture, "AND(current.dimension = \"{0}\", current.detail = \"{1}\")", seriesKey, ToUniqueKey(category, context.ad, false, forceText));
                }
            }
            else
            {
                if (AnchorHelper.l(series.ChartType))
                {
                    // context.ad indexes the list from GetHistogramCategories, so an out-of-range
                    // index gives no rule (null) rather than a condition that matches nothing.
                    if (context.ad < 0 || context.ad >= binNames.Count)
                    {
                        return null;
                    }
                    return new GrapeCity.DataVisualization.Options._RuleOption(default(JsonElement?), default(bool?))
                    {
                        condition = string.Format(CultureInfo.InvariantCulture, "AND(current.detail = \"{0}\", current.dimension = \"{1}\")", seriesKey, binNames[context.ad]),
                        type = ruleType
                    };
                }
                List<string> list = new List<string>();
                list.Add(string.Format(CultureInfo.InvariantCulture, "current.detail = \"{0}\"", seriesKey));
                // Numeric categories are compared as numbers unless asText is set.
                // category.ToString() here uses the current culture, unlike the string.Format
                // calls that pass InvariantCulture.
                if ((category is double || category is int) && !asText)
                {
                    list.Add("current.dimension = " + category.ToString());
                }
                else
                {
                    // Text categories are matched by their indexed key. For example, "Q1" at
                    // position 2 gives current.dimension = "Q1-i2".
                    list.Add(string.Format(CultureInfo.InvariantCulture, "current.dimension = \"{0}\"", ToUniqueKey(category, context.ad, false, asText)));
                }
                // Error values never add a value test. A null or string value is quoted, so null
                // gives current.value = "". Other values are written unquoted through
                // interpolation, which uses the current culture.
                if (matchValue && !(pointValue is CalcError))
                {
                    if (pointValue != null && !(pointValue is string))
                    {
                        list.Add($"current.value = {pointValue}");
                    }
                    else
                    {
                        list.Add($"current.value = \"{pointValue}\"");
                    }
                }
                ruleOption.condition = $"AND({string.Join(",", list)})";
            }
            ruleOption.type = ruleType;
            return ruleOption;
        }

        /// <summary>
        /// Returns the histogram's category keys in display order. Non-histogram series give an
        /// empty list, and categorical bins use the bucket names. Numeric bins come from GetBins,
        /// are sorted by count when AnchorHelper.m accepts the chart, and are labelled with
        /// GetBinLabel.
        /// </summary>
        public static List<string> GetHistogramCategories(ChartSeries series, bool asText)
        {
            if (!AnchorHelper.l(series.ChartType))
            {
                return new List<string>();
            }
            if (series.BinsType == BinsType.BinsTypeCategorical)
            {
                return GetCategoricalBinNames(series, asText);
            }
            List<BinRange> bins = GetBins(series);
            if (AnchorHelper.m(series.Chart.j))
            {
                bins = SortBinsByCount(bins);
            }
            List<string> names = new List<string>();
            for (int i = 0; i < bins.Count; i++)
            {
                string text = GetBinLabel(series, bins[i]);
                // Each label is keyed with its position after sorting ("label-i<position>").
                // CreatePointRule looks bins up by that same position. An empty label becomes a
                // null entry, so positions stay aligned.
                names.Add(string.IsNullOrEmpty(text) ? null : (ToUniqueKey(text, i, false, false) as string));
            }
            return names;
        }

        /// <summary>
        /// Keys each bucket's category with its position. A numeric category without asText comes
        /// back from ToUniqueKey as the number itself, and the "as string" cast then turns it into
        /// null.
        /// </summary>
        private static List<string> GetCategoricalBinNames(ChartSeries series, bool asText)
        {
            List<string> names = new List<string>();
            List<CategoryBucket> buckets = GetCategoryBuckets(series);
            for (int i = 0; i < buckets.Count; i++)
            {
                names.Add(ToUniqueKey(buckets[i].e, i, false, asText) as string);
            }
            return names;
        }

        /// <summary>
        /// Groups the series values by category in order of first appearance. Only finite values
        /// are summed, into g, and h marks that at least one was seen. f keeps the first index.
        /// Buckets with a negative total are dropped. For example, values [2, -5, 3] with
        /// categories [A, B, A] give A = 5 and drop B.
        /// </summary>
        public static List<CategoryBucket> GetCategoryBuckets(ChartSeries series)
        {
            List<CategoryBucket> list = new List<CategoryBucket>();
            Dictionary<object, CategoryBucket> dictionary = new Dictionary<object, CategoryBucket>();
            // Dictionary keys cannot be null, so every null category shares this sentinel object
            // and lands in one bucket. Keys otherwise use object equality, so the string "1" and
            // the double 1.0 make separate buckets.
            object nullKey = new object();
            double?[] values = series.Values;
            if (values == null)
            {
                return list;
            }
            List<object> categories = series.GetXValueList(series.PointCount, null);
            for (int i = 0; i < values.Length; i++)
            {
                double? value = values[i];
                // Values beyond the end of the x-value list are grouped under the null category.
                object category = (i < categories.Count) ? categories[i] : null;
                object key = category ?? nullKey;
                if (!dictionary.TryGetValue(key, out var bucket))
                {
                    bucket = new CategoryBucket
                    {
                        e = category,
                        f = i
                    };
                    list.Add(bucket);
                    dictionary.Add(key, bucket);
                }
                if (value.HasValue && !double.IsNaN(value.Value) && !double.IsInfinity(value.Value))
                {
                    bucket.g += value.Value;
                    bucket.h = true;
                }
            }
            // Buckets that never saw a finite value are kept with a total of 0. Only buckets with
            // a real negative sum are removed.
            list = list.Where((CategoryBucket p) => !p.h || p.g >= 0.0).ToList();
            // Sorting is by total descending, with the first index as tiebreaker, so equal totals
            // keep their first-seen order.
            if (series.Chart != null && AnchorHelper.m(series.Chart.j))
            {
                list = (from p in list
                        orderby p.g descending, p.f
                        select p).ToList();
            }
            return list;
        }

        /// <summary>
        /// Bounds-checked, so a bad index or missing value gives false instead of throwing. NaN is
        /// not below zero, so it also gives false.
        /// </summary>
        public static bool IsNegativeValue(ChartSeries series, int index)
        {
            double?[] values = series.Values;
            return values != null && index >= 0 && index < values.Length && values[index].HasValue && values[index].Value < 0.0;
        }

        /// <summary>
        /// Builds the bins of a non-categorical histogram and counts the finite values into them.
        /// The result is an optional "≤ BinEnd" bin, then the regular bins, then an optional "&gt;
        /// BinStart" bin. The i values run from 0 in that order. Empty input, a null series, a
        /// non-histogram type or categorical bins give an empty list.
        /// </summary>
        public static List<BinRange> GetBins(ChartSeries series)
        {
            if (series == null || !AnchorHelper.l(series.ChartType) || series.BinsType == BinsType.BinsTypeCategorical)
            {
                return new List<BinRange>();
            }
            List<double> values = series.Values?.Where((double? p) => p.HasValue && !double.IsNaN(p.Value) && !double.IsInfinity(p.Value))
                                 .Select((double? p) => p.Value).ToList() ?? new List<double>();
            if (values.Count == 0)
            {
                return new List<BinRange>();
            }
            double minimum = values.Min();
            double maximum = values.Max();
            // The low bin exists only when BinEnd is set and some value lies strictly below it.
            // The high bin exists only when BinStart is set and some value lies strictly above it.
            bool hasUnderflow = series.HasBinEnd && values.Any((double p) => p < series.BinEnd);
            bool hasOverflow = series.HasBinStart && values.Any((double p) => p > series.BinStart);
            // The regular bins span from the low threshold (or the data minimum) to the high
            // threshold (or the data maximum). When the thresholds cross so that upper is below
            // lower, only the extra bins are produced.
            double lower = hasUnderflow ? series.BinEnd : minimum;
            double upper = hasOverflow ? series.BinStart : maximum;
            int extraBinCount = ((hasUnderflow ? 1 : 0) + (hasOverflow ? 1 : 0));
            double binWidth = series.BinWidth;
            List<BinRange> bins = new List<BinRange>();
            int binIndex = 0;
            if (hasUnderflow)
            {
                bins.Add(new BinRange
                {
                    i = binIndex++,
                    k = series.BinEnd,
                    m = true,
                    o = "≤ " + FormatBinBound(series.BinEnd)
                });
            }
            if (upper >= lower)
            {
                int binCount = 0;
                if (series.BinsType == BinsType.BinsTypeBinCount)
                {
                    // With a fixed bin count, the extra bins are part of that count. BinCount 4
                    // with a low bin leaves 3 regular bins, and the result never goes below 0.
                    binCount = Math.Max(0, (int)series.BinCount - extraBinCount);
                }
                else if (series.BinsType == BinsType.BinsTypeAuto && minimum == maximum && !hasUnderflow && !hasOverflow)
                {
                    // An automatic histogram whose values are all equal gets one bin of width 5.
                    // For values [4, 4] that bin is [4, 9].
                    binCount = 1;
                    binWidth = 5.0;
                }
                else if (binWidth > 0.0)
                {
                    // Otherwise the count is the span divided by the width, rounded up, with at
                    // least 1. If no case applies, for example a width of 0, there are no regular
                    // bins.
                    binCount = Math.Max(1, (int)Math.Ceiling((upper - lower) / binWidth));
                }
                if (binCount > 0)
                {
                    // A fixed count divides the span evenly. Every other type steps by the bin
                    // width.
                    double step = ((series.BinsType == BinsType.BinsTypeBinCount) ? ((upper - lower) / (double)binCount) : binWidth);
                    for (int i = 0; i < binCount; i++)
                    {
                        // Bounds are rounded to 10 decimals so that steps like 0.1 * 3 compare and
                        // print as 0.3.
                        double start = RoundBinBound(lower + step * (double)i);
                        bool isLast = i == binCount - 1;
                        bool isFirst = i == 0;
                        // The last bin ends exactly at upper when there is a high bin or a fixed
                        // count, so floating-point steps cannot leave a gap. Otherwise it ends one
                        // full step after its start, which can pass the data maximum.
                        double end = ((isLast && (hasOverflow || series.BinsType == BinsType.BinsTypeBinCount)) ? RoundBinBound(upper) : RoundBinBound(lower + step * (double)(i + 1)));
                        // Only the first regular bin (when there is no low bin) is closed on the
                        // left, "[a, b]". The others are "(a, b]". For values [1, 2, 3, 7] with
                        // width 2 this gives [1, 3], (3, 5], (5, 7] with counts 3, 0 and 1.
                        bins.Add(new BinRange
                        {
                            i = binIndex++,
                            j = start,
                            k = end,
                            l = (isFirst && !hasUnderflow),
                            o = (((isFirst && !hasUnderflow) ? "[" : "(") + FormatBinBound(start) + ", " + FormatBinBound(end) + "]")
                        });
                    }
                }
            }
            if (hasOverflow)
            {
                bins.Add(new BinRange
                {
                    i = binIndex,
                    j = series.BinStart,
                    n = true,
                    o = "> " + FormatBinBound(series.BinStart)
                });
            }
            // Each value is counted in the first bin that accepts it. The low bin takes values ≤
            // k, and the high bin takes values > j. Regular bins take values in (j, k], or [j, k]
            // when flag l is set. A value equal to BinEnd therefore falls in the low bin.
            foreach (double value in values)
            {
                BinRange bin = bins.FirstOrDefault((BinRange p) => (p.m && value <= p.k) || (p.n && value > p.j) || (!p.m && !p.n && ((p.l && value >= p.j) || (!p.l && value > p.j)) && value <= p.k));
                if (bin != null)
                {
                    bin.p++;
                }
            }
            return bins;
        }

        /// <summary>
        /// Orders by count descending with the bin index i as tiebreaker, so bins with equal counts
        /// keep their position.
        /// </summary>
        public static List<BinRange> SortBinsByCount(List<BinRange> bins)
        {
            return bins.OrderByDescending((BinRange p) => p.p).ThenBy((BinRange p) => p.i).ToList();
        }

        /// <summary>
        /// Formats a bin bound for labels with InvariantCulture. Zero, NaN and infinities use the
        /// plain form. Magnitudes below 0.0001 use scientific notation, so 0.00001234 gives
        /// "1.234E-05". Magnitudes below 1 show up to 9 decimals. Larger values keep about 10
        /// significant digits.
        /// </summary>
        private static string FormatBinBound(double value)
        {
            double rounded = Math.Round(value, 10, MidpointRounding.AwayFromZero);
            if (rounded == 0.0 || double.IsNaN(rounded) || double.IsInfinity(rounded))
            {
                return rounded.ToString(CultureInfo.InvariantCulture);
            }
            if (Math.Abs(rounded) < 0.0001)
            {
                return rounded.ToString("0.#####E+00", CultureInfo.InvariantCulture);
            }
            if (Math.Abs(rounded) < 1.0)
            {
                return Math.Round(rounded, 9, MidpointRounding.AwayFromZero).ToString("0.#########", CultureInfo.InvariantCulture);
            }
            // The decimal count shrinks as the magnitude grows. For 123.456789012345 the magnitude
            // is 2, so 7 decimals remain and the result is "123.456789". At magnitude 10 and above
            // no decimals remain.
            int magnitude = (int)Math.Floor(Math.Log10(Math.Abs(rounded)));
            int decimals = Math.Min(10, Math.Max(0, 10 - magnitude - 1));
            double result = Math.Round(rounded, decimals, MidpointRounding.AwayFromZero);
            string format = ((decimals == 0) ? "0" : ("0." + new string('#', decimals)));
            return result.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Rounds bounds to 10 decimals. GetBins stores rounded bounds and counts values against
        /// them.
        /// </summary>
        private static double RoundBinBound(double value)
        {
            return Math.Round(value, 10, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Uses the precomputed text o unless the primary category axis has a number format other
        /// than "General". In that case it rebuilds the same "≤", "&gt;" or bracket form with each
        /// bound formatted by the worksheet. A null anywhere in the axis chain gives a null format
        /// and falls back to o.
        /// </summary>
        public static string GetBinLabel(ChartSeries series, BinRange bin)
        {
            if (bin == null)
            {
                return null;
            }
            string format = series?.Chart?.m?.a(AxisType.Category, AxisGroup.Primary)?.cj?.d;
            if (string.IsNullOrEmpty(format) || string.Equals(format, "General", StringComparison.OrdinalIgnoreCase))
            {
                return bin.o;
            }
            if (bin.m)
            {
                return "≤ " + FormatBound(series.SheetData, bin.k, format);
            }
            if (bin.n)
            {
                return "> " + FormatBound(series.SheetData, bin.j, format);
            }
            return (bin.l ? "[" : "(") + FormatBound(series.SheetData, bin.j, format) + ", " + FormatBound(series.SheetData, bin.k, format) + "]";
        }

        /// <summary>
        /// An unset bound gives "". A host that is not a Worksheet gets invariant-culture text, and
        /// a Worksheet host supplies the text returned by its SetValueByName call.
        /// </summary>
        private static string FormatBound(IDrawingHost host, double? value, string format)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }
            Worksheet worksheet = host as Worksheet;
            if (worksheet == null)
            {
                return value.Value.ToString(CultureInfo.InvariantCulture);
            }
            return worksheet.SetValueByName(format, value.Value);
        }

        /// <summary>
        /// Derives the axis minimum and maximum from the rounded data range. The major unit comes
        /// from ScaleCalculator.o when bl is set, and from the stored bk otherwise. The log-scale
        /// flag and the AnchorHelper.aq check on the chart are passed to each ScaleCalculator call.
        /// </summary>
        internal static ScaleRange GetHistogramAxisRange(AxisModel axis)
        {
            ScaleRange dataRange = GetRoundedDataRange(axis);
            bool isLogarithmic = axis.bf == ScaleType.Logarithmic;
            double majorUnit = (axis.bl ? ScaleCalculator.o(dataRange.c, dataRange.d, axis.bn, axis.bm, isLogarithmic, axis.cd) : axis.bk);
            double minimum = ScaleCalculator.g(dataRange.c, dataRange.d, majorUnit, isLogarithmic, axis.cd, AnchorHelper.aq(axis.cs.j));
            double maximum = ScaleCalculator.h(dataRange.c, dataRange.d, majorUnit, isLogarithmic, axis.cd, AnchorHelper.aq(axis.cs.j));
            return new ScaleRange
            {
                c = minimum,
                d = maximum
            };
        }

        /// <summary>
        /// Runs the raw data range through ScaleCalculator.a and .b, then feeds those results to .e
        /// and .f to get the final minimum and maximum.
        /// </summary>
        internal static ScaleRange GetRoundedDataRange(AxisModel axis)
        {
            ScaleRange dataRange = GetDataRange(axis);
            bool isLog = axis.bf == ScaleType.Logarithmic;
            double lower = ScaleCalculator.a(dataRange.c, dataRange.d, isLog, axis.cd, axis.bj, axis.bh);
            double upper = ScaleCalculator.b(dataRange.c, dataRange.d, isLog, axis.cd);
            double minimum = ScaleCalculator.e(lower, upper, isLog, axis.cd);
            double maximum = ScaleCalculator.f(lower, upper, isLog, axis.cd);
            return new ScaleRange
            {
                c = minimum,
                d = maximum
            };
        }

        /// <summary>
        /// Scans the primary axis-group series and takes the range of the first series that is a
        /// numeric-bin chart, a categorical-bin chart (both by AnchorHelper.p) or a waterfall. The
        /// scan stops there. The helpers return (maximum, minimum) in that order. If no series
        /// matches, the result is MaxValue to MinValue, an inverted range.
        /// </summary>
        internal static ScaleRange GetDataRange(AxisModel axis)
        {
            double minimum = double.MaxValue;
            double maximum = double.MinValue;
            foreach (ChartSeries series in axis.cs.l.h(AxisGroup.Primary))
            {
                if (AnchorHelper.p(series.Chart.j) && series.BinsType != BinsType.BinsTypeCategorical)
                {
                    Tuple<double, double> range = GetBinCountRange(series);
                    maximum = range.Item1;
                    minimum = range.Item2;
                    break;
                }
                if (AnchorHelper.p(series.Chart.j) && series.BinsType == BinsType.BinsTypeCategorical)
                {
                    Tuple<double, double> range = GetBucketRange(series);
                    maximum = range.Item1;
                    minimum = range.Item2;
                    break;
                }
                if (series.ChartType == ChartType.Waterfall)
                {
                    Tuple<double, double> range = GetWaterfallRange(series);
                    maximum = range.Item1;
                    minimum = range.Item2;
                    break;
                }
            }
            return new ScaleRange
            {
                c = minimum,
                d = maximum
            };
        }

        /// <summary>
        /// Returns (maximum, minimum) as (highest bin count with at least 1, 0). No bins gives (1,
        /// 0), so the count axis always spans at least 0 to 1.
        /// </summary>
        internal static Tuple<double, double> GetBinCountRange(ChartSeries series)
        {
            List<BinRange> bins = GetBins(series);
            if (bins.Count == 0)
            {
                return new Tuple<double, double>(1.0, 0.0);
            }
            return new Tuple<double, double>(Math.Max(1.0, bins.Max((BinRange p) => (double)p.p)), 0.0);
        }

        /// <summary>
        /// Same shape for categorical bins, using bucket totals. A maximum that is not positive is
        /// replaced by 1, and no buckets gives (1, 0).
        /// </summary>
        internal static Tuple<double, double> GetBucketRange(ChartSeries series)
        {
            List<double> totals = GetCategoryBuckets(series).Select((CategoryBucket p) => p.g).ToList();
            if (totals.Count == 0)
            {
                return new Tuple<double, double>(1.0, 0.0);
            }
            double maximum = totals.Max();
            return new Tuple<double, double>((maximum > 0.0) ? maximum : 1.0, 0.0);
        }

        /// <summary>
        /// Tracks a running total across the points, skipping null values. Each ordinary point
        /// widens the range with both its start and end levels. A point whose o flag is set
        /// restarts the total at its own value and widens the range with 0 and that value. For
        /// example, [5, -2, then 3 flagged] gives (5, 0). With no values the result stays
        /// (MinValue, MaxValue).
        /// </summary>
        internal static Tuple<double, double> GetWaterfallRange(ChartSeries series)
        {
            double runningTotal = 0.0;
            double minimum = double.MaxValue;
            double maximum = double.MinValue;
            PointMetaCollection points = series.DataPoints;
            // The loop count comes from the data points, and Values is indexed up to it, so Values
            // must be at least that long.
            int count = points.a;
            for (int i = 0; i < count; i++)
            {
                double? pointValue = series.Values[i];
                if (!pointValue.HasValue)
                {
                    continue;
                }
                double value = pointValue.Value;
                if (points[i].o)
                {
                    minimum = Math.Min(Math.Min(minimum, 0.0), value);
                    maximum = Math.Max(Math.Max(maximum, 0.0), value);
                    runningTotal = value;
                    continue;
                }
                double waterfallStackIntercept = runningTotal + value;
                minimum = Math.Min(Math.Min(minimum, runningTotal), waterfallStackIntercept);
                maximum = Math.Max(Math.Max(maximum, runningTotal), waterfallStackIntercept);
                runningTotal = waterfallStackIntercept;
            }
            return new Tuple<double, double>(maximum, minimum);
        }

        /// <summary>
        /// Returns null for a null group; otherwise the group must contain at least one series.
        /// Overlap is n / 100. Width is barCount / (barCount + gap / 100), where barCount is 1 when
        /// AnchorHelper.ak or .l accepts the first series type and the group's ak value otherwise.
        /// For example, gap 150 with one bar gives 0.4, and gap 150 with three gives about 0.667.
        /// </summary>
        public static IBarOption CreateBarOption(BarGroupModel group)
        {
            if (group != null)
            {
                GrapeCity.DataVisualization.Options._BarOption barOption = new GrapeCity.DataVisualization.Options._BarOption(default(JsonElement?), default(bool?));
                List<ChartSeries> seriesList = new List<ChartSeries>(group.b());
                int clusterCount = group.ak;
                int overlap = group.n;
                int gapWidth = group.g;
                int barCount = ((AnchorHelper.ak(seriesList[0].ChartType) || AnchorHelper.l(seriesList[0].ChartType)) ? 1 : clusterCount);
                ((IBarOption)barOption).overlap = overlap / 100.0;
                ((IBarOption)barOption).width = (double)barCount / ((double)barCount + (double)gapWidth / 100.0);
                return barOption;
            }
            return null;
        }

        /// <summary>
        /// Builds a "BarLine" overlay from the overlay format's stroke. GetStrokeStyle returns null
        /// when the format has no line, so the format must have one here.
        /// </summary>
        public static void AddBarLineOverlay(BarLineOverlayModel overlay, double scale, List<IOverlayOption> overlays)
        {
            GrapeCity.DataVisualization.Options._BarLineOverlayOption barLineOverlayOption = new GrapeCity.DataVisualization.Options._BarLineOverlayOption(default(JsonElement?), default(bool?));
            ((GrapeCity.DataVisualization.Options._OverlayOption)barLineOverlayOption).type = "BarLine";
            StrokeStyleInfo stroke = GetStrokeStyle(overlay.Format, false, false, false);
            // An unset or non-positive weight defaults to 0.75 before scaling, so the overlay
            // never vanishes for lack of a weight.
            if (stroke.f <= 0.0)
            {
                stroke.f = 0.75;
            }
            barLineOverlayOption.style = new GrapeCity.DataVisualization.Options._StyleOption(default(JsonElement?), default(bool?));
            barLineOverlayOption.style.stroke = stroke.e;
            // g is filled because withAlpha is false above, so opacity is 1 - g. Width goes
            // through ScaleLineWidth.
            barLineOverlayOption.style.strokeOpacity = new double?(1.0 - stroke.g);
            barLineOverlayOption.style.strokeWidth = new double?(ScaleLineWidth(stroke.f, scale));
            if (stroke.h != null)
            {
                barLineOverlayOption.style.strokeDasharray = stroke.h;
            }
            overlays.Add(barLineOverlayOption);
        }

        /// <summary>
        /// Adds one error-bar overlay for one series key, or nothing when the include mode is None.
        /// Style handling matches AddBarLineOverlay. The drawing order comes from
        /// GetOverlayDisplay, and the direction and error type come from the two mapping methods.
        /// </summary>
        public static void AddErrorBarOverlay(ErrorBarModel errorBar, string detailKey, double scale, List<IOverlayOption> overlays)
        {
            if (errorBar.q == ErrorBarInclude.None)
            {
                return;
            }
            GrapeCity.DataVisualization.Options._ErrorBarOption errorBarOption = new GrapeCity.DataVisualization.Options._ErrorBarOption(default(JsonElement?), default(bool?));
            StrokeStyleInfo stroke = GetStrokeStyle(errorBar.r, false, false, false);
            if (stroke.f <= 0.0)
            {
                stroke.f = 0.75;
            }
            errorBarOption.style = new GrapeCity.DataVisualization.Options._StyleOption(default(JsonElement?), default(bool?));
            errorBarOption.style.stroke = stroke.e;
            errorBarOption.style.strokeOpacity = new double?(1.0 - stroke.g);
            errorBarOption.style.strokeWidth = new double?(ScaleLineWidth(stroke.f, scale));
            if (stroke.h != null)
            {
                errorBarOption.style.strokeDasharray = stroke.h;
            }
            ((GrapeCity.DataVisualization.Options._OverlayOption)errorBarOption).type = "ErrorBar";
            ((GrapeCity.DataVisualization.Options._OverlayOption)errorBarOption).display = new OverlayDisplay?(GetOverlayDisplay(errorBar.z.ChartType));
            // Orientation follows p, but any chart type accepted by AnchorHelper.ae is forced to
            // X.
            errorBarOption.orientation = ((errorBar.p == GrapeCity.Documents.Excel.Drawing.ErrorBarDirection.Y) ? ErrorBarOrientation.Y : ErrorBarOrientation.X);
            if (AnchorHelper.ae(errorBar.z.ChartType))
            {
                errorBarOption.orientation = ErrorBarOrientation.X;
            }
            errorBarOption.direction = ToErrorDirection(errorBar.q);
            errorBarOption.errorType = ToErrorType(errorBar.s);
            errorBarOption.endCap = errorBar.t == EndStyleCap.Cap;
            errorBarOption.detailKey = new List<DataValueType>
        {
          (DataValueType)detailKey
        };
            // The amount depends on the type. A fixed value is used as stored. A percentage is
            // divided by 100, so 5 gives 0.05. StDev keeps its value and works per series. StError
            // only sets the series level. Custom sets the series level and per-point values from
            // BuildCustomErrorValues.
            switch (errorBar.s)
            {
                case ErrorBarType.FixedValue:
                    errorBarOption.value = errorBar.u;
                    break;
                case ErrorBarType.Percentage:
                    errorBarOption.value = errorBar.u / 100.0;
                    break;
                case ErrorBarType.StDev:
                    errorBarOption.value = errorBar.u;
                    errorBarOption.detailLevel = DetailLevel.Series;
                    break;
                case ErrorBarType.StError:
                    errorBarOption.detailLevel = DetailLevel.Series;
                    break;
                case ErrorBarType.Custom:
                    errorBarOption.detailLevel = DetailLevel.Series;
                    errorBarOption.errorValues = BuildCustomErrorValues(errorBar);
                    break;
            }
            overlays.Add(errorBarOption);
        }

        /// <summary>
        /// Builds one bar-group option per key, all sharing the cluster name. The key comes from c
        /// and the value field from d. An empty key list gives an empty result.
        /// </summary>
        public static List<IBarGroupOption> CreateBarGroups(string cluster, List<SeriesKey> keys)
        {
            List<IBarGroupOption> list = new List<IBarGroupOption>();
            foreach (SeriesKey item in keys)
            {
                GrapeCity.DataVisualization.Options._BarGroupOption barGroupOption = new GrapeCity.DataVisualization.Options._BarGroupOption(default(JsonElement?), default(bool?));
                barGroupOption.cluster = cluster;
                barGroupOption.key = (DataValueType)item.c;
                barGroupOption.valueField = item.d;
                list.Add(barGroupOption);
            }
            return list;
        }

        /// <summary>
        /// Asks the parsed number format (akx) for a color code at the sample values 1, 0 and -1,
        /// and builds a label color rule for each sign that has one.
        /// </summary>
        public static List<IRuleOption> CreateNumberFormatColorRules(Worksheet sheet, string format)
        {
            List<IRuleOption> list = new List<IRuleOption>();
            NumberFormat numberFormat = sheet.Book.ask(format).akq();
            FormatCode? positiveColor = numberFormat.akx(1.0);
            FormatCode? zeroColor = numberFormat.akx(0.0);
            FormatCode? negativeColor = numberFormat.akx(-1.0);
            IRuleOption positiveRule = null;
            IRuleOption zeroRule = null;
            IRuleOption negativeRule = null;
            if (positiveColor.HasValue)
            {
                positiveRule = CreateSignColorRule(sheet, positiveColor.Value, SignKind.Positive);
            }
            if (zeroColor.HasValue)
            {
                zeroRule = CreateSignColorRule(sheet, zeroColor.Value, SignKind.Zero);
            }
            if (negativeColor.HasValue)
            {
                negativeRule = CreateSignColorRule(sheet, negativeColor.Value, SignKind.Negative);
            }
            // When only the positive section has a color, zero reuses it. Negative reuses it too
            // when it has no color of its own.
            if (positiveColor.HasValue && !zeroColor.HasValue)
            {
                zeroRule = CreateSignColorRule(sheet, positiveColor.Value, SignKind.Zero);
                if (!negativeColor.HasValue)
                {
                    negativeRule = CreateSignColorRule(sheet, positiveColor.Value, SignKind.Negative);
                }
            }
            // Rules are added in the order positive, negative, zero, and missing ones are skipped.
            if (positiveRule != null)
            {
                list.Add(positiveRule);
            }
            if (negativeRule != null)
            {
                list.Add(negativeRule);
            }
            if (zeroRule != null)
            {
                list.Add(zeroRule);
            }
            return list;
        }

        /// <summary>
        /// Error-bar overlays go before the series for area charts and for 2D column and bar charts
        /// (clustered, stacked and 100%). All other types, including their 3D forms and lines, put
        /// them after.
        /// </summary>
        private static OverlayDisplay GetOverlayDisplay(ChartType chartType)
        {
            switch (chartType)
            {
                case ChartType.Area:
                case ChartType.ColumnClustered:
                case ChartType.ColumnStacked:
                case ChartType.ColumnStacked100:
                case ChartType.BarClustered:
                case ChartType.BarStacked:
                case ChartType.BarStacked100:
                case ChartType.AreaStacked:
                case ChartType.AreaStacked100:
                    return OverlayDisplay.BeforeSeries;
                default:
                    return OverlayDisplay.AfterSeries;
            }
        }

        /// <summary>
        /// Converts a fill to a color option. Automatic and solid fills become a CSS color, through
        /// GetColorText unless rawColor is set. Gradients and patterns get their own options.
        /// Picture and textured fills become white, and any other fill type becomes "transparent".
        /// The GetColorText path passes false for noTransparency.
        /// </summary>
        public static IColorOption ToColorOption(IFillFormat fill, bool resolveTheme, bool withAlpha = false, bool noTransparency = false, bool rawColor = false)
        {
            if (fill.Type == FillType.Automatic || fill.Type == FillType.Solid)
            {
                string value = null;
                value = ((!rawColor) ? GetColorText(fill.Color, resolveTheme, withAlpha, false) : AnchorHelper.y(fill.Color, resolveTheme, withAlpha, noTransparency));
                return new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
                {
                    color = value
                };
            }
            if (fill.Type == FillType.Gradient)
            {
                return ToGradientOption(fill, resolveTheme, withAlpha, noTransparency);
            }
            if (fill.Type == FillType.Picture || fill.Type == FillType.Textured)
            {
                return new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
                {
                    color = "#ffffff"
                };
            }
            if (fill.Type == FillType.Patterned)
            {
                return ToPatternOption(fill, resolveTheme, withAlpha, noTransparency);
            }
            return new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
            {
                color = "transparent"
            };
        }

        /// <summary>
        /// Builds a pattern with a single path. Its content is the Pattern enum name, and it is
        /// filled with PatternColor over a background of fill.Color.
        /// </summary>
        public static GrapeCity.DataVisualization.Options._PatternOption ToPatternOption(IFillFormat fill, bool resolveTheme, bool withAlpha = false, bool noTransparency = false)
        {
            GrapeCity.DataVisualization.Options._CssColorOption patternFill = new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
            {
                color = AnchorHelper.y(fill.PatternColor, resolveTheme, withAlpha, noTransparency)
            };
            GrapeCity.DataVisualization.Options._StyleOption style = new GrapeCity.DataVisualization.Options._StyleOption(default(JsonElement?), default(bool?));
            ((GrapeCity.DataVisualization.Options._BaseStyleOption)style).fill = patternFill;
            GrapeCity.DataVisualization.Options._PathWithStyleOption item = new GrapeCity.DataVisualization.Options._PathWithStyleOption(default(JsonElement?), default(bool?))
            {
                content = fill.Pattern.ToString(),
                style = style
            };
            List<IPathWithStyleOption> patterns = new List<IPathWithStyleOption> { item };
            return new GrapeCity.DataVisualization.Options._PatternOption(default(JsonElement?), default(bool?))
            {
                pattern = patterns,
                color = new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
                {
                    color = AnchorHelper.y(fill.Color, resolveTheme, withAlpha, noTransparency)
                }
            };
        }

        /// <summary>
        /// Classifies a series group by axis group and plot type. "Candlestick" gets Stock_OHLC
        /// only on the secondary group; on the primary group it falls to PrimaryOther. Axis groups
        /// other than Primary and Secondary give None.
        /// </summary>
        public static ChartGroupKind GetChartGroupKind(AxisGroup axisGroup, string plotType)
        {
            ChartGroupKind result = ChartGroupKind.None;
            if (axisGroup == AxisGroup.Primary)
            {
                switch (plotType)
                {
                    case "Line":
                        result = ChartGroupKind.PrimaryLine;
                        break;
                    case "Area":
                        result = ChartGroupKind.PrimaryArea;
                        break;
                    default:
                        result = ChartGroupKind.PrimaryOther;
                        break;
                }
            }
            else if (axisGroup == AxisGroup.Secondary)
            {
                switch (plotType)
                {
                    case "Line":
                        result = ChartGroupKind.SecondaryLine;
                        break;
                    case "Area":
                        result = ChartGroupKind.SecondaryArea;
                        break;
                    case "Candlestick":
                        result = ChartGroupKind.Stock_OHLC;
                        break;
                    default:
                        result = ChartGroupKind.SecondaryOther;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Fills a ChartTypeInfo in three steps. First it switches on ChartTypeOverride, not
        /// ChartType, to set the plot type string q and the flags. Next the stock group type
        /// overrides q and a. Last, ac and ae are set from AnchorHelper.as or .au. Types not
        /// listed, such as Waterfall, fall to "Bar".
        /// </summary>
        public static ChartTypeInfo GetChartTypeInfo(ChartSeries series, ChartType groupChartType, bool isVolumeSeries)
        {
            ChartType chartType = series.ChartTypeOverride;
            ChartTypeInfo info = new ChartTypeInfo();
            switch (chartType)
            {
                case ChartType.Pie:
                case ChartType.Pie3D:
                case ChartType.PieExploded:
                case ChartType.PieExploded3D:
                case ChartType.PieOfPie:
                case ChartType.BarOfPie:
                    // Pie types are drawn as stacked "Bar" with w set. Doughnut types get the same
                    // settings and also set x.
                    info.q = "Bar";
                    info.r = Group.Stacked;
                    info.w = true;
                    break;
                case ChartType.Doughnut:
                case ChartType.DoughnutExploded:
                    info.q = "Bar";
                    info.w = true;
                    info.r = Group.Stacked;
                    info.x = true;
                    break;
                case ChartType.Sunburst:
                    info.q = "Sunburst";
                    break;
                case ChartType.Treemap:
                    info.q = "TreeMap";
                    break;
                case ChartType.ColumnClustered:
                case ChartType.ColumnClustered3D:
                case ChartType.Column3D:
                    info.q = "Bar";
                    break;
                case ChartType.ColumnStacked:
                case ChartType.ColumnStacked3D:
                case ChartType.ColumnStacked100:
                case ChartType.ColumnStacked1003D:
                    info.q = "Bar";
                    info.r = Group.Stacked;
                    break;
                case ChartType.BarClustered:
                case ChartType.BarClustered3D:
                    info.q = "Bar";
                    info.s = true;
                    break;
                case ChartType.BarStacked:
                case ChartType.BarStacked3D:
                case ChartType.BarStacked100:
                case ChartType.BarStacked1003D:
                    info.q = "Bar";
                    info.r = Group.Stacked;
                    info.s = true;
                    break;
                case ChartType.Line3D:
                case ChartType.Line:
                case ChartType.XYScatterLinesNoMarkers:
                case ChartType.Pareto:
                    info.q = "Line";
                    break;
                case ChartType.LineMarkers:
                case ChartType.XYScatterLines:
                    info.q = "Line";
                    info.t = true;
                    break;
                case ChartType.LineStacked:
                case ChartType.LineStacked100:
                    info.q = "Line";
                    info.r = Group.Stacked;
                    break;
                case ChartType.LineMarkersStacked:
                case ChartType.LineMarkersStacked100:
                    info.q = "Line";
                    info.r = Group.Stacked;
                    info.t = true;
                    break;
                case ChartType.Area:
                case ChartType.Area3D:
                    info.q = "Area";
                    break;
                case ChartType.AreaStacked:
                case ChartType.AreaStacked3D:
                case ChartType.AreaStacked100:
                case ChartType.AreaStacked1003D:
                    info.q = "Area";
                    info.r = Group.Stacked;
                    break;
                case ChartType.XYScatter:
                    info.q = "Scatter";
                    break;
                case ChartType.XYScatterSmooth:
                    info.q = "Line";
                    info.t = true;
                    info.u = LineAspect.Smooth;
                    break;
                case ChartType.XYScatterSmoothNoMarkers:
                    info.q = "Line";
                    info.u = LineAspect.Smooth;
                    break;
                case ChartType.Bubble:
                case ChartType.Bubble3DEffect:
                    info.q = "Scatter";
                    info.v = true;
                    break;
                case ChartType.Radar:
                    info.q = "Radar";
                    info.s = true;
                    info.y = true;
                    break;
                case ChartType.RadarFilled:
                    info.q = "Radar";
                    info.s = true;
                    info.y = true;
                    info.z = true;
                    break;
                case ChartType.RadarMarkers:
                    info.q = "Radar";
                    info.s = true;
                    info.y = true;
                    info.aa = true;
                    info.t = true;
                    break;
                case ChartType.Funnel:
                    info.q = "Bar";
                    info.s = true;
                    info.ad = true;
                    break;
                default:
                    info.q = "Bar";
                    break;
            }
            // In volume stock groups the volume series is marked with ab and a = 2. Only a Line
            // series in those groups becomes the price plot with a = 0. Other series keep what the
            // switch gave them.
            if (groupChartType == ChartType.StockVOHLC)
            {
                if (isVolumeSeries)
                {
                    info.ab = true;
                    info.a = 2;
                }
                else if (chartType == ChartType.Line)
                {
                    info.q = "Candlestick";
                    info.a = 0;
                }
            }
            else if (groupChartType == ChartType.StockVHLC)
            {
                if (isVolumeSeries)
                {
                    info.ab = true;
                    info.a = 2;
                }
                else if (chartType == ChartType.Line)
                {
                    info.q = "HighLowOpenClose";
                    info.a = 0;
                }
            }
            else if (groupChartType == ChartType.StockOHLC)
            {
                // OHLC and HLC groups override every series, whatever its own type: Candlestick
                // with a = 0, or HighLowOpenClose with a = 1.
                info.q = "Candlestick";
                info.a = 0;
            }
            else if (groupChartType == ChartType.StockHLC)
            {
                info.q = "HighLowOpenClose";
                info.a = 1;
            }
            // ae is only ever set together with ac, for a series with no values.
            bool hasNoValues = series.HasNoValues();
            if (AnchorHelper.@as(chartType) || AnchorHelper.au(chartType))
            {
                info.ac = true;
                if (hasNoValues)
                {
                    info.ae = true;
                }
            }
            return info;
        }

        /// <summary>
        /// The fill must be an ExtendedFillFormat, or the casts throw. A linear gradient (ai) uses
        /// the gradient angle, and a circle path becomes a radial gradient. Any other path type
        /// falls back to a solid color from fill.Color.
        /// </summary>
        private static IColorOption ToGradientOption(IFillFormat fill, bool resolveTheme, bool withAlpha = false, bool noTransparency = false)
        {
            IColorOption colorOption = null;
            if (((ExtendedFillFormat)fill).ai)
            {
                colorOption = CreateLinearGradient(fill.GradientAngle, fill.GradientStops);
            }
            else if (((ExtendedFillFormat)fill).al == GradientPathType.circle)
            {
                colorOption = CreateRadialGradient(fill.GradientStyle, fill.GradientStops);
            }
            if (colorOption == null)
            {
                colorOption = new GrapeCity.DataVisualization.Options._CssColorOption(default(JsonElement?), default(bool?), null)
                {
                    color = AnchorHelper.y(fill.Color, resolveTheme, withAlpha, false)
                };
            }
            return colorOption;
        }

        /// <summary>
        /// Builds the stops sorted by position through FindInsertIndex. A stop at the same position
        /// as the last one created only overwrites that stop's color. For example, positions 0,
        /// 0.5, 0.5 give two stops, and the second takes the third's color.
        /// </summary>
        private static IColorOption CreateRadialGradient(GradientStyle gradientStyle, IGradientStops gradientStops)
        {
            IRadialGradientOption radialGradientOption = new GrapeCity.DataVisualization.Options._RadialGradientOption(default(JsonElement?), default(bool?));
            radialGradientOption.colorStops = new List<IColorStopOption>();
            IColorStopOption previousStop = null;
            foreach (IGradientStop gradientStop in gradientStops)
            {
                if (previousStop != null)
                {
                    double? stop = previousStop.stop;
                    double position = gradientStop.Position;
                    if (stop.GetValueOrDefault() == position && stop.HasValue)
                    {
                        previousStop.color = AnchorHelper.y(gradientStop.Color, false, true, false);
                        continue;
                    }
                }
                GrapeCity.DataVisualization.Options._ColorStopOption colorStopOption = new GrapeCity.DataVisualization.Options._ColorStopOption(default(JsonElement?), default(bool?))
                {
                    color = AnchorHelper.y(gradientStop.Color, false, true, false),
                    stop = gradientStop.Position
                };
                // -1 means no existing stop lies strictly after this position, so the stop is
                // appended.
                int index = FindInsertIndex(radialGradientOption.colorStops, gradientStop.Position);
                if (index == -1)
                {
                    radialGradientOption.colorStops.Add(colorStopOption);
                }
                else
                {
                    radialGradientOption.colorStops.Insert(index, colorStopOption);
                }
                previousStop = colorStopOption;
            }
            return radialGradientOption;
        }

        /// <summary>
        /// Same sorted insertion as the radial version, but stops at equal positions are all kept.
        /// Each goes after existing stops at that position, so input order is preserved.
        /// </summary>
        private static ILinearGradientOption CreateLinearGradient(double angle, IGradientStops gradientStops)
        {
            ILinearGradientOption linearGradientOption = new GrapeCity.DataVisualization.Options._LinearGradientOption(default(JsonElement?), default(bool?));
            linearGradientOption.angle = angle;
            linearGradientOption.colorStops = new List<IColorStopOption>();
            foreach (IGradientStop item in gradientStops)
            {
                GrapeCity.DataVisualization.Options._ColorStopOption colorStopOption = new GrapeCity.DataVisualization.Options._ColorStopOption(default(JsonElement?), default(bool?))
                {
                    color = AnchorHelper.y(item.Color, false, true, false),
                    stop = item.Position
                };
                int index = FindInsertIndex(linearGradientOption.colorStops, item.Position);
                if (index == -1)
                {
                    linearGradientOption.colorStops.Add(colorStopOption);
                }
                else
                {
                    linearGradientOption.colorStops.Insert(index, colorStopOption);
                }
            }
            return linearGradientOption;
        }

        /// <summary>
        /// Returns the index of the first stop whose position is strictly greater, or -1 when there
        /// is none. For example, stops [0, 0.5, 1] with position 0.5 give 2. Stops without a
        /// position never match.
        /// </summary>
        private static int FindInsertIndex(List<IColorStopOption> colorStops, double position)
        {
            int result = -1;
            for (int i = 0; i < colorStops.Count; i++)
            {
                double? stop = colorStops[i].stop;
                double target = position;
                if (stop.GetValueOrDefault() > target && stop.HasValue)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// When the builder's u flag is set, the color field is always "level0" and the given name
        /// is ignored.
        /// </summary>
        public static IColorEncodingOption CreateColorEncoding(ChartConfigBuilder builder, string fieldName)
        {
            string field = fieldName;
            if (builder.u)
            {
                field = "level0";
            }
            GrapeCity.DataVisualization.Options._ColorEncodingOption colorEncodingOption = new GrapeCity.DataVisualization.Options._ColorEncodingOption(default(JsonElement?), default(bool?));
            ((GrapeCity.DataVisualization.Options._EncodingOption)colorEncodingOption).field = field;
            return colorEncodingOption;
        }

        /// <summary>
        /// Makes the key text that rule conditions and bin names compare against. Errors give
        /// "&lt;error text&gt;-i&lt;index&gt;". Doubles and ints, or any value when keepValue is
        /// set, come back unchanged unless forceText is set. Everything else gives
        /// "&lt;value&gt;-i&lt;index&gt;", and null gives "-i&lt;index&gt;". For example, ("Q1", 3)
        /// gives "Q1-i3", 2.5 stays 2.5, and 2.5 with forceText gives "2.5-i3" in current-culture
        /// text.
        /// </summary>
        public static object ToUniqueKey(object value, int index, bool keepValue = false, bool forceText = false)
        {
            if (value is CalcError)
            {
                CalcError error = (CalcError)value;
                return $"{ErrorText.a(error)}-i{index}";
            }
            if (!forceText && (keepValue || value is double || value is int))
            {
                return value;
            }
            return $"{value ?? ""}-i{index}";
        }

        /// <summary>
        /// Public mutable statics that the template methods read on every call. Assigning a new
        /// value changes all templates built afterwards for the whole process.
        /// </summary>
        public static string CategoryName = "CategoryName";

        public static string SeriesName = "SeriesName";

        public static string LabelTemplate = "{label}";
    }
}
