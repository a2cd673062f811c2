/*
 * Static helpers that turn a spreadsheet chart model (series, axes, fills, lines, error bars, data
 * labels) into option objects and template strings for a data-visualization chart renderer. Small
 * mapping methods convert one enum to another. Builders such as CreateSeriesOptions,
 * CreateStrokeOption, CreateFillColor, AddErrorBarOverlay and CreateRules call those mappings, and
 * call ChartConverter for CSS colours. Rule and tooltip strings share one key scheme:
 * FormatDetailKey gives detail and dimension keys of the form text-i{index}, and the templates
 * refer to field names kept in this class's constants and static fields. The static constructor
 * fills the stock label table and the axis side map before any member can read them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.DataVisualization.Options;
using ErrorBarDirection = GrapeCity.DataVisualization.Options.ErrorBarDirection;

namespace GrapeCity.Documents.Excel.ViewModel
{
  internal static class ChartOptionsBuilder
  {
    public const int DefaultPrecision = 10;

    public const int DefaultDecimalPlaces = 2;

    public const string DefaultFillColor = "#d8d8d8";

    /// <summary>
    /// Series type names produced by CreateSeriesOptions. GetSeriesKind compares against the
    /// literals "Line", "Area" and "Candlestick" rather than these constants, so changing a value
    /// here does not change that comparison.
    /// </summary>
    public const string BarChartType = "Bar";

    public const string LineChartType = "Line";

    public const string AreaChartType = "Area";

    public const string ScatterChartType = "Scatter";

    public const string StackChartType = "Stack";

    public const string SplineChartType = "Spline";

    public const string RadialChartType = "Radial";

    public const string PolygonalChartType = "Polygonal";

    public const string TreeMapChartType = "TreeMap";

    public const string RadarChartType = "Radar";

    public const string SunburstChartType = "Sunburst";

    public const string FunnelChartType = "Funnel";

    public const string ValueField = "value";

    /// <summary>
    /// TreeMapCategoryField, TreeMapSubCategoryField, LevelField, BubbleSizeField and NameField
    /// hold the same text as the literal field names in BuildTooltipTemplate and BuildTooltip. For
    /// example, "level" + n gives "level0". Renaming one here does not change those templates.
    /// </summary>
    public const string TreeMapCategoryField = "treeMapCat";

    public const string TreeMapSubCategoryField = "treeMapSubCat";

    public const string LevelField = "level";

    /// <summary>
    /// The StockLabels keys repeat these two values.
    /// </summary>
    public const string CandlestickChartType = "Candlestick";

    public const string HighLowOpenCloseChartType = "HighLowOpenClose";

    public const string BubbleSizeField = "bubbleSizeField";

    public const string NameField = "name";

    /// <summary>
    /// These fields are public and mutable, and the static constructor assigns them.
    /// FormatValueTemplate and BuildTooltipTemplate read the current value on each call, so
    /// reassigning a field changes every later template.
    /// </summary>
    public static string CategoryNameField;

    public static string SeriesNameField;

    public static string LabelTemplate;

    /// <summary>
    /// Maps a stock series name to its ordered value labels. GetStockLabels picks one label by
    /// index.
    /// </summary>
    private static readonly Dictionary<string, List<string>> StockLabels;

    /// <summary>
    /// GetAxisPosition indexes this map directly, so every side it can receive must have an entry.
    /// </summary>
    private static readonly Dictionary<GrapeCity.Documents.Excel.Drawing.OOModels.AxisSide, AxisPosition> AxisPositions;


    /// <summary>
    /// Runs once before the class is first used, so StockLabels and AxisPositions are filled before
    /// GetStockLabels or GetAxisPosition read them.
    /// </summary>
    static ChartOptionsBuilder()
    {
      ChartOptionsBuilder.CategoryNameField = "CategoryName";
      ChartOptionsBuilder.SeriesNameField = "SeriesName";
      ChartOptionsBuilder.LabelTemplate = "{label}";
      ChartOptionsBuilder.StockLabels = new Dictionary<string, List<string>>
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
      // All four sides are mapped. l shares Bottom with b, and r shares Top with t.
      ChartOptionsBuilder.AxisPositions = new Dictionary<GrapeCity.Documents.Excel.Drawing.OOModels.AxisSide, AxisPosition>
      {
        {
          GrapeCity.Documents.Excel.Drawing.OOModels.AxisSide.b,
          AxisPosition.Bottom
        },
        {
          GrapeCity.Documents.Excel.Drawing.OOModels.AxisSide.t,
          AxisPosition.Top
        },
        {
          GrapeCity.Documents.Excel.Drawing.OOModels.AxisSide.l,
          AxisPosition.Bottom
        },
        {
          GrapeCity.Documents.Excel.Drawing.OOModels.AxisSide.r,
          AxisPosition.Top
        }
      };

    }

    /// <summary>
    /// When axis.cp is false, the result is AxisPosition.None and Position is not read. Otherwise
    /// the side is looked up, and a side missing from AxisPositions would throw
    /// KeyNotFoundException.
    /// </summary>
    public static AxisPosition GetAxisPosition(Axis2 axis)
    {
      if (axis.cp)
      {
        GrapeCity.Documents.Excel.Drawing.OOModels.AxisSide position = axis.Position;
        return ChartOptionsBuilder.AxisPositions[position];
      }

      return AxisPosition.None;
    }

    public static List<string> GetStockLabels(string chartType, int index)
    {
      List<string> labels;
      // Example: ("Candlestick", 2) gives ["open"]. ("HighLowOpenClose", 3) is past the three
      // labels and gives an empty list, as does an unknown chart type. A negative index passes the
      // bound check, and labels[index] then throws.
      if (ChartOptionsBuilder.StockLabels.TryGetValue(chartType, out labels) && index < labels.Count)
      {
        // A fresh list is returned on each call, so callers can change it without touching
        // StockLabels.
        return new List<string>
        {
          labels[index]
        };
      }

      return new List<string>();
    }

    /// <summary>
    /// Top-down merge sort over the inclusive range [low, high]; sort a whole list with
    /// SortRange(items, 0, items.Count - 1, key). Every item must be a Dictionary&lt;string,
    /// object&gt;, or the casts in Merge throw.
    /// </summary>
    public static void SortRange(List<object> items, int low, int high, string key)
    {
      // A range of zero or one item is already sorted and ends the recursion.
      if (low < high)
      {
        // Example: low 0 and high 4 give middle 2, so [0..2] and [3..4] are sorted first and then
        // merged.
        int middle = (low + high) / 2;
        ChartOptionsBuilder.SortRange(items, low, middle, key);
        ChartOptionsBuilder.SortRange(items, middle + 1, high, key);
        ChartOptionsBuilder.Merge(items, low, middle, high, key);
      }
    }

    /// <summary>
    /// Merges the sorted halves [low, middle] and [middle + 1, high] into a buffer of high - low +
    /// 1 slots, then copies the buffer back over the same range.
    /// </summary>
    private static void Merge(List<object> items, int low, int middle, int high, string key)
    {
      object[] buffer = new object[high - low + 1];
      int left = low;
      int right = middle + 1;
      int index = 0;
      while (right <= high && left <= middle)
      {
        int leftValue = 0;
        int rightValue = 0;
        bool hasLeft = false;
        bool hasRight = false;
        // The key takes part only when its value is a string that int.TryParse accepts. A missing
        // key, a value that is not a string, or unparsable text leaves the flag false.
        if (((Dictionary<string, object>) items[left]).ContainsKey(key))
        {
          hasLeft = int.TryParse(((Dictionary<string, object>) items[left])[key] as string, out leftValue);
        }

        if (((Dictionary<string, object>) items[right]).ContainsKey(key))
        {
          hasRight = int.TryParse(((Dictionary<string, object>) items[right])[key] as string, out rightValue);
        }

        // The right item goes first only when both keys parsed and the left value is strictly
        // greater. Ties and any unparsed side take the left item, which keeps equal items in input
        // order. Example: left "7" and right "3" put the right item first; left "x" and right "3"
        // keep the left item first.
        if (hasLeft & hasRight && leftValue > rightValue)
        {
          buffer[index] = items[right];
          ++index;
          ++right;
          continue;
        }

        buffer[index] = items[left];
        ++index;
        ++left;
      }

      // Only one of these two tail loops copies anything, because the main loop stops as soon as
      // either half runs out.
      while (right < high + 1)
      {
        buffer[index] = items[right];
        ++index;
        ++right;
      }

      while (left < middle + 1)
      {
        buffer[index] = items[left];
        ++index;
        ++left;
      }

      // Copies the buffer back, so items[low..high] now hold the merged order.
      index = 0;
      left = low;
      while (left < high + 1)
      {
        items[left] = buffer[index];
        ++index;
        ++left;
      }
    }

    /// <summary>
    /// Appends text style actions to properties in the order fill, colour, font family, weight,
    /// style, size. The size action is one object added to both lists, so a later change made
    /// through fontSizeProperties also shows in properties.
    /// </summary>
    public static void AddTextRuleActions(List<IRuleActionPropertyOption> fontSizeProperties, List<IRuleActionPropertyOption> properties, string color, string fontFamily,
      double fontSize, bool bold, bool italic, IColorOption fill, double scale)
    {
      if (fill != null)
      {
        // ToCssColor reduces the fill to one CSS colour, so a gradient contributes only its first
        // stop.
        properties.Add(new _RuleActionPropertyOption {name = "text.style.fill", value = ToCssColor(fill)});
      }

      if (!string.IsNullOrEmpty(color))
      {
        properties.Add(new _RuleActionPropertyOption {name = "text.textStyle.color", value = color});
      }

      if (!string.IsNullOrEmpty(fontFamily))
      {
        properties.Add(new _RuleActionPropertyOption {name = "text.textStyle.fontFamily", value = fontFamily});
      }

      string size = "";
      // A size of zero or less falls back to 10 before scaling. Example: fontSize 0 with scale 1.5
      // gives "15"; fontSize 12 with scale 2 gives "24". The text comes from double.ToString in
      // the current culture.
      if (fontSize > 0.0)
      {
        size = (fontSize * scale).ToString() ?? "";
      }
      else
      {
        size = (10.0 * scale).ToString() ?? "";
      }

      if (bold)
      {
        properties.Add(new _RuleActionPropertyOption {name = "text.textStyle.fontWeight", value = "Bold"});
      }

      if (italic)
      {
        properties.Add(new _RuleActionPropertyOption
        {
          name = "text.textStyle.fontStyle",
          value = GrapeCity.DataVisualization.Chart.FontStyle.Italic
        });
      }

      // The size action is always added, even when no other property was set.
      _RuleActionPropertyOption sizeProperty = new _RuleActionPropertyOption()
      {
        name = "text.textStyle.fontSize",
        value = size
      };
      properties.Add(sizeProperty);
      fontSizeProperties.Add(sizeProperty);
    }

    /// <summary>
    /// Strips trailing "\n" characters one at a time and stops at the first newline that has text
    /// after it. Example: "a\nb\n\n" becomes "a\nb". A "\r" before a newline stays, and null text
    /// throws on Contains.
    /// </summary>
    public static string TrimTrailingNewlines(string text)
    {
      int index;
      if (text.Contains("\n"))
      {
        while ((index = text.LastIndexOf("\n")) != -1)
        {
          if (index != text.Length - 1) break;

          text = text.Substring(0, index);
        }
      }

      return text;
    }

    /// <summary>
    /// Every axis group gives "x" except Secondary, which gives "x2".
    /// </summary>
    public static string GetAxisSuffix(ewh series)
    {
      return "x" + (series.cr == AxisGroup.Secondary ? "2" : "");
    }

    /// <summary>
    /// Any TrendlineType not listed here also maps to LinearTrendline.
    /// </summary>
    public static string GetTrendlineName(TrendlineType type)
    {
      switch (type)
      {
        case TrendlineType.Exponential: return "ExponentialTrendline";
        case TrendlineType.Linear: return "LinearTrendline";
        case TrendlineType.Logarithmic: return "LogarithmicTrendline";
        case TrendlineType.MovingAvg: return "MovingAverageTrendline";
        case TrendlineType.Polynomial: return "PolynomialTrendline";
        case TrendlineType.Power: return "PowerTrendline";
        default: return "LinearTrendline";
      }
    }

    /// <summary>
    /// Automatic, Picture and Circle all map to the renderer's "Dot", while MarkerStyle.Dot maps to
    /// "ShortDash". An unlisted style returns null, which callers must handle.
    /// </summary>
    public static string GetMarkerName(MarkerStyle style)
    {
      switch (style)
      {
        case MarkerStyle.Automatic: return "Dot";
        case MarkerStyle.None: return "None";
        case MarkerStyle.X: return "X";
        case MarkerStyle.Picture: return "Dot";
        case MarkerStyle.Dot: return "ShortDash";
        case MarkerStyle.Dash: return "Dash";
        case MarkerStyle.Square: return "Box";
        case MarkerStyle.Diamond: return "Diamond";
        case MarkerStyle.Triangle: return "Triangle";
        case MarkerStyle.Star: return "Star";
        case MarkerStyle.Circle: return "Dot";
        case MarkerStyle.Plus:
          return "Plus";
        default:
          return null;
      }
    }

    /// <summary>
    /// Returns 0 when series.dh is null, and dh.e otherwise.
    /// </summary>
    public static double GetTickSpacing(ewh series)
    {
      if (series.dh == null)
      {
        return 0.0;
      }

      return series.dh.e;
    }

    /// <summary>
    /// A null or empty series.dg falls back to "1" for a lone series, and otherwise to "Series"
    /// plus cp + 1. Example: cp 2 gives "Series3".
    /// </summary>
    public static string GetSeriesName(ewh series, bool single)
    {
      string name = series.dg;
      if (string.IsNullOrEmpty(name))
      {
        if (single)
        {
          name = "1";
        }
        else
        {
          name = "Series" + (series.cp + 1).ToString();
        }
      }

      return name;
    }

    /// <summary>
    /// Type is compared with 0, the default value of its enum. Both that test and an Automatic
    /// colour type must hold.
    /// </summary>
    public static bool IsAutomaticFill(IFillFormat fill)
    {
      if (fill.Type == 0 && fill.Color.ColorType == SolidColorType.Automatic)
      {
        return true;
      }
      return false;
    }

    public static bool IsAutomaticLine(ILineFormat line)
    {
      if (line.Type == 0 && line.Color.ColorType == SolidColorType.Automatic)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// True when showLabels is set or when ChartConverter.at or ChartConverter.ar holds for the
    /// chart type.
    /// </summary>
    public static bool NeedsLabels(bool showLabels, ChartType chartType)
    {
      if (showLabels || ChartConverter.at(chartType) || ChartConverter.ar(chartType))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Null elements and elements whose ToString is empty count as empty. An empty array returns
    /// true.
    /// </summary>
    public static bool AllEmpty(object[] values)
    {
      foreach (var value in values)
      {
        if (!string.IsNullOrEmpty(value?.ToString()))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// True only when both axes exist, second.cp is false, and the axes are both value axes or both
    /// category axes.
    /// </summary>
    public static bool AreSameKind(Axis2 first, Axis2 second)
    {
      if (first != null && second != null && !second.cp &&
          (first.IsValueAxis() && second.IsValueAxis() ||
           first.IsCategoryAxis() && second.IsCategoryAxis()))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Walks from the end so that RemoveAt does not shift positions the loop has yet to visit. The
    /// result is a new array, and values is left as it was.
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
    /// An Automatic colour becomes "transparent" here instead of going to
    /// ChartConverter.ToCssColor.
    /// </summary>
    public static string GetColorString(IColorFormat color, bool useTheme, bool ignoreTransparency = false, bool allowEmpty = false)
    {
      if (color.ColorType == SolidColorType.Automatic)
      {
        return "transparent";
      }
      return ChartConverter.ToCssColor(color, useTheme, ignoreTransparency, allowEmpty);
    }

    /// <summary>
    /// Builds one error value per kept point. When blanks display as zero, all ei points are kept;
    /// otherwise only points with a non-null category and a value.
    /// </summary>
    public static List<IErrorValueOption> BuildErrorValues(ErrorBarModel errorBar)
    {
      List<IErrorValueOption> errorValues = new List<IErrorValueOption>();
      object[] categories = errorBar.Series.dt;
      double?[] values = errorBar.Series.ds;

      for (int index = 0; index < errorBar.Series.ei; index++)
      {
        if (errorBar.Series.hn_.ab == DisplayBlanksAs.Zero || categories[index] != null && values[index].HasValue)
        {
          IErrorValueOption errorValue = new _ErrorValueOption();
          // A plus side is filled only when PlusFormula is set. A single value applies to every
          // point; otherwise PlusValues is read at the point's index in the series, not at its
          // position in the result. Example: PlusValues [2] with four points gives positive 2 for
          // each, and a three-value array leaves the fourth point's positive unset.
          if (!string.IsNullOrEmpty(errorBar.PlusFormula))
          {
            if (errorBar.PlusValues.Length == 1)
            {
              errorValue.positive = errorBar.PlusValues[0].Value;
            }
            else if (index < errorBar.PlusValues.Length)
            {
              errorValue.positive = errorBar.PlusValues[index].Value;
            }
          }

          // The minus side follows the same rules, driven by MinusFormula and MinusValues.
          if (!string.IsNullOrEmpty(errorBar.MinusFormula))
          {
            if (errorBar.MinusValues.Length == 1)
            {
              errorValue.negative = errorBar.MinusValues[0].Value;
            }
            else if (index < errorBar.MinusValues.Length)
            {
              errorValue.negative = errorBar.MinusValues[index].Value;
            }
          }

          errorValues.Add(errorValue);
        }
      }

      return errorValues;
    }

    /// <summary>
    /// An unlisted error bar type falls back to StandardError, the same as StError.
    /// </summary>
    public static ErrorBarErrorType ToErrorBarErrorType(ErrorBarType type)
    {
      switch (type)
      {
        case ErrorBarType.Custom: return ErrorBarErrorType.Custom;
        case ErrorBarType.FixedValue: return ErrorBarErrorType.Value;
        case ErrorBarType.Percentage: return ErrorBarErrorType.Percentage;
        case ErrorBarType.StDev: return ErrorBarErrorType.Deviation;
        case ErrorBarType.StError:
          return ErrorBarErrorType.StandardError;
        default:
          return ErrorBarErrorType.StandardError;
      }
    }

    /// <summary>
    /// Any other include value maps to Both.
    /// </summary>
    public static ErrorBarDirection ToErrorBarDirection(ErrorBarInclude include)
    {
      switch (include)
      {
        case ErrorBarInclude.Both: return ErrorBarDirection.Both;
        case ErrorBarInclude.Plus: return ErrorBarDirection.Plus;
        case ErrorBarInclude.Minus:
          return ErrorBarDirection.Minus;
        default:
          return ErrorBarDirection.Both;
      }
    }

    /// <summary>
    /// Returns key unchanged the first time, and after that key padded with one more trailing space
    /// on each repeat, so keys stay distinct but read the same. Example with empty counts: "A",
    /// then "A " (count 1 to 2), then "A" followed by two spaces.
    /// </summary>
    public static string MakeUniqueKey(Dictionary<string, int> counts, string key)
    {
      int count;
      // TryGetValue leaves count at 0 for a key not seen before, which selects the first-use
      // branch below.
      counts.TryGetValue(key, out count);
      if (count > 0)
      {
        string uniqueKey = key + new string(' ', count);
        counts[key]++;
        return uniqueKey;
      }

      counts[key] = 1;
      return key;
    }

    /// <summary>
    /// Swaps Top and Bottom. A null position and any other position stay unchanged.
    /// </summary>
    public static void SwapLabelPosition(IAxisOption axis)
    {
      if (axis.labels.HasValue)
      {
        if (axis.labels == AxisPosition.Top)
        {
          axis.labels = AxisPosition.Bottom;
          return;
        }

        if (axis.labels == AxisPosition.Bottom)
        {
          axis.labels = AxisPosition.Top;
        }
      }
    }

    /// <summary>
    /// When ChartConverter.ah holds for series.ct, the stroke comes from the ChartFormat of element
    /// 0 of series.dw, so that collection must have an element. Otherwise it comes from series.cw.
    /// </summary>
    public static ColorRange CreateSeriesStroke(ewh series, bool useTheme, bool ignoreTransparency)
    {
      if (ChartConverter.ah(series.ct))
      {
        return ChartOptionsBuilder.CreateStrokeOption(series.dw[0].ChartFormat, useTheme, ignoreTransparency, false);
      }

      return ChartOptionsBuilder.CreateStrokeOption(series.cw, useTheme, ignoreTransparency, false);
    }

    /// <summary>
    /// Packs marker settings into a TextStyle whose fields carry other data: FontFamily holds the
    /// fill colour, Alignment the line colour, FontSize series.de, ForeColor the name from
    /// GetMarkerName, and LineHeight the line weight. Returns null when the effective marker style
    /// is None.
    /// </summary>
    public static TextStyle CreateMarkerOption(ewh series, bool useTheme)
    {
      if (series.EffectiveMarkerStyle() != MarkerStyle.None)
      {
        IChartFormat format = series.dd;
        TextStyle marker = new TextStyle();
        // Both colours are converted with ignoreTransparency set.
        marker.FontFamily = ChartConverter.ToCssColor(format.Fill.Color, useTheme, true, false);
        marker.Alignment = ChartConverter.ToCssColor(format.Line.Color, useTheme, true, false);
        marker.FontSize = series.de;
        marker.ForeColor = ChartOptionsBuilder.GetMarkerName(series.EffectiveMarkerStyle());
        // A weight of zero or less defaults to 0.75.
        if (format.Line.Weight > 0.0)
        {
          marker.LineHeight = format.Line.Weight;
        }
        else
        {
          marker.LineHeight = 0.75;
        }

        return marker;
      }

      return null;
    }

    /// <summary>
    /// Describes a line through a ColorRange: Minimum holds the weight, Maximum the transparency,
    /// Color the stroke colour and Label the dash array. The overlay builders read these fields
    /// back. Returns null when format or its Line is null.
    /// </summary>
    public static ColorRange CreateStrokeOption(IChartFormat format, bool useTheme, bool ignoreTransparency, bool allowEmpty = false)
    {
      if (format != null && format.Line != null)
      {
        ILineFormat line = format.Line;
        ColorRange stroke = new ColorRange();
        // A weight of zero or less leaves Minimum unassigned; the overlay builders then raise it
        // to 0.75.
        if (line.Weight > 0.0)
        {
          stroke.Minimum = line.Weight;
        }

        string color = ChartConverter.ToCssColor(line.Color, useTheme, ignoreTransparency, allowEmpty);
        // Transparency is recorded only when it is not ignored.
        if (!ignoreTransparency)
        {
          stroke.Maximum = ChartConverter.GetTransparency(line.Color);
        }

        // A hidden line is transparent whatever its colour. A visible line gets its colour when
        // that colour is non-empty, or an empty colour when allowEmpty is set; a null colour
        // leaves Color unassigned.
        if (!line.Visible)
        {
          stroke.Color = new _CssColorOption
          {
            color = "transparent"
          };
        }
        else if (!string.IsNullOrEmpty(color) || color == "" && allowEmpty)
        {
          stroke.Color = new _CssColorOption
          {
            color = color
          };
        }

        string dashArray = null;
        // Each dash array lists dash and gap lengths separated by commas. Solid and any unlisted
        // style leave dashArray null. GetDashArray uses the same table.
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

        stroke.Label = dashArray;
        return stroke;
      }

      return null;
    }

    /// <summary>
    /// Returns true at the first series with a non-null, non-empty dx. An empty list gives false.
    /// </summary>
    public static bool HasErrorBars(List<ewh> seriesList)
    {
      foreach (var series in seriesList)
      {
        if (series.dx != null && series.dx.Count > 0)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Produces the expression text used as a label rule condition. An unlisted condition returns
    /// null.
    /// </summary>
    public static string ToRuleCondition(RuleCondition condition)
    {
      switch (condition)
      {
        case RuleCondition.Positive: return "current.value > 0";
        case RuleCondition.Negative: return "current.value < 0";
        case RuleCondition.Zero:
          return "current.value = 0";
        default:
          return null;
      }
    }

    /// <summary>
    /// The colour is converted without theme colours and with transparency ignored. An empty
    /// colour, an empty name or a size of zero or less leaves that property unset. Example: size 9
    /// with scale 2 gives "18".
    /// </summary>
    public static ILabelStyleOption CreateLabelStyle(GrapeCity.Documents.Excel.Drawing.IFontFormat font, int scale)
    {
      ILabelStyleOption style = new _LabelStyleOption();
      string color = ChartConverter.ToCssColor(font.Color, false, true, false);
      if (!string.IsNullOrEmpty(color))
      {
        style.color = color;
      }

      if (!string.IsNullOrEmpty(font.Name))
      {
        style.fontFamily = font.Name;
      }

      if (font.Size > 0.0)
      {
        style.fontSize = (font.Size * scale).ToString() ?? "";
      }

      return style;
    }

    /// <summary>
    /// Both the text and the style come from axis.by, so axis.by must be set.
    /// </summary>
    public static IUnitLabelOption CreateUnitLabel(Axis2 axis, int scale)
    {
      _UnitLabelOption unitLabel = new _UnitLabelOption();
      unitLabel.text = axis.by.Text;
      unitLabel.textStyle = CreateLabelStyle(axis.by.Font, scale);
      return unitLabel;
    }

    /// <summary>
    /// Zero stays zero, and a scale of 1 leaves the width unchanged; any other scale is floored at
    /// 1. Example: 0.75 at scale 0.5 gives 0.375, which is raised to 1; 2 at scale 3 gives 6.
    /// </summary>
    public static double ScaleStrokeWidth(double width, double scale)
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
    /// Reduces a colour option to one CSS string. A gradient gives its first stop, which must
    /// exist; null or an unlisted type gives "transparent".
    /// </summary>
    public static string ToCssColor(IColorOption color)
    {
      if (color == null)
      {
        return "transparent";
      }

      if (color.type == ColorOptionType.LinearGradient)
      {
        return ((ILinearGradientOption) color).colorStops[0].color;
      }

      if (color.type == ColorOptionType.RadialGradient)
      {
        return ((IRadialGradientOption) color).colorStops[0].color;
      }

      // A Color-typed option is cast to _CssColorOption, so any other implementation would fail
      // the cast.
      if (color.type == ColorOptionType.Color)
      {
        return ((_CssColorOption) color).color;
      }

      return "transparent";
    }

    /// <summary>
    /// With two or more series, taken in order of eg, the first series with dr() false and a
    /// non-null ds supplies a baseline array from its dt. The baseline is returned if any later
    /// series has dr() false and a different dt and is not excused by the numeric check; otherwise
    /// the result is null. Example: dt ["a","b"], ["a","b"], ["a","c"] returns the first array, and
    /// three equal arrays return null.
    /// </summary>
    public static object[] FindCommonDataSet(List<ewh> seriesList)
    {
      object[] result = null;
      if (seriesList.Count > 1)
      {
        object[] first = null;
        foreach (var series in seriesList.OrderBy(s => s.eg))
        {
          if (first == null)
          {
            if (series.dr() == false && series.ds != null)
            {
              first = series.dt;
            }
          }
          else
          {
            bool bothNumeric = false;
            // For series where ChartConverter.ar holds, two arrays that ChartConverter.u both
            // accepts count as matching even when their elements differ.
            if (ChartConverter.ar(series.ct))
            {
              bool firstNumeric = ChartConverter.u(first, true);
              bool currentNumeric = ChartConverter.u(series.dt, true);
              bothNumeric = firstNumeric && currentNumeric;
            }

            if (!(series.dr() || ChartOptionsBuilder.AreArraysEqual(first, series.dt) || bothNumeric))
            {
              result = first;
            }
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Two nulls are equal and a single null is not. Otherwise elements are compared in order with
    /// object.Equals, so a boxed int 1 and a boxed double 1.0 differ.
    /// </summary>
    public static bool AreArraysEqual(object[] first, object[] second)
    {
      if (first == null || second == null)
      {
        return first == null && second == null;
      }
      return first.SequenceEqual(second);
    }

    /// <summary>
    /// Uses the same dash table as CreateStrokeOption, for callers that need only the dash array of
    /// a line.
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
    /// Steps run in order. A null becomes int 0 when blankAsZero is set; a double becomes a
    /// DateTime when toDateTime is set; a DateTime becomes an OLE date number, or yyyy-mm-dd text
    /// when formatDate is set. Because the blank replacement is an int, null with blankAsZero and
    /// toDateTime returns 0, not a date.
    /// </summary>
    public static object ConvertValue(object value, bool formatDate, IDrawingAnchor anchor, bool toDateTime, bool blankAsZero)
    {
      if (value == null & blankAsZero)
      {
        value = 0;
      }
      if (toDateTime && value is double)
      {
        return OleDateConverter.ToDateTime((double) value);
      }
      if (value is DateTime)
      {
        if (formatDate)
        {
          // With formatDate set, anchor must be a Worksheet2, because its workbook supplies the
          // formatter; any other anchor throws InvalidCastException.
          return ((Worksheet2) anchor).Book.arz("yyyy-mm-dd").akh().akp(((DateTime) value).ToOADate(), false);
        }

        return ((DateTime) value).ToOADate();
      }
      // NaN doubles come back as double.NaN. Every other value passes through unchanged.
      if (value is double && double.IsNaN((double) value))
      {
        return double.NaN;
      }
      return value;
    }

    /// <summary>
    /// When neither bj nor bh is set, the stored bi and bg are returned as minimum and maximum.
    /// Otherwise the bounds start at 0 and 1. bh false takes bg as the maximum, and a data maximum
    /// at or below 0 gives 0. bj false takes bi as the minimum, and a negative data minimum gives a
    /// fraction down to -1.
    /// </summary>
    public static AxisScaleRange ComputeAxisBounds(Axis2 axis)
    {
      if (!axis.bj && !axis.bh)
      {
        return new AxisScaleRange
        {
          Minimum = axis.bi,
          Maximum = axis.bg
        };
      }
      double unit;
      double minimum = 0.0;
      double maximum = 1.0;
      AxisScaleRange range = axis.GetAutomaticBounds(out unit);
      double dataMaximum = range.Maximum;
      double dataMinimum = range.Minimum;
      if (axis.bh == false)
      {
        maximum = axis.bg;
      }
      else if (dataMaximum <= 0.0)
      {
        maximum = 0.0;
      }

      if (axis.bj == false)
      {
        minimum = axis.bi;
      }
      else if (dataMinimum < 0.0)
      {
        // When the negative part is larger than the maximum, the minimum is -1. Otherwise the
        // ratio is floored to steps of 0.2: dataMinimum -3 and dataMaximum 10 give Floor(-1.5) / 5
        // = -0.4. A zero or negative maximum always takes the -1 branch, so the division never
        // sees a zero divisor.
        if (Math.Abs(dataMinimum) > dataMaximum)
        {
          minimum = -1.0;
        }
        else
        {
          minimum = Math.Floor(dataMinimum * 5.0 / dataMaximum) / 5.0;
        }
      }

      return new AxisScaleRange
      {
        Minimum = minimum,
        Maximum = maximum
      };
    }

    /// <summary>
    /// Takes the largest Forward value (usePlus) or Backward value over every item of every
    /// non-empty dx. With no such items it returns double.MinValue.
    /// </summary>
    public static double GetMaxValue(List<ewh> seriesList, bool usePlus)
    {
      double maximum = double.MinValue;
      foreach (ewh series in seriesList)
      {
        if (series.dx != null && series.dx.Count > 0)
        {
          foreach (ChartTrendline errorBar in series.dx.GetEnumerator())
          {
            maximum = Math.Max(maximum, usePlus ? errorBar.Forward : errorBar.Backward);
          }
        }
      }

      return maximum;
    }

    /// <summary>
    /// A double whose fractional part is below 1e-10 is returned as an int. Both 3.0 and
    /// 3.00000000001 give 3, while 2.9999999999 stays a double because its fraction is close to 1.
    /// Calc errors become their error text, and everything else passes through.
    /// </summary>
    public static object NormalizeValue(object value)
    {
      if (value is double)
      {
        double number = (double) value;
        double tolerance = 1E-10;
        if (number - Math.Floor(number) < tolerance)
        {
          return (int) number;
        }
        return number;
      }
      if (value is CalcError)
      {
        return CalcErrors.GetErrorText((CalcError) value);
      }
      return value;
    }

    /// <summary>
    /// Builds a Label rule whose condition comes from ToRuleCondition and whose single action
    /// colours the label text. The workbook looks up the colour by colorName, and fc, fd and fe
    /// fill the first three rgba() slots with alpha 1, formatted with InvariantCulture.
    /// </summary>
    public static IRuleOption CreateValueRule(Worksheet2 sheet, ColorName colorName, RuleCondition condition)
    {
      ColorValue color = sheet.Book.kh.sr.ape((int) colorName, 0.0);
      IRuleOption rule = new _RuleOption();
      rule.type = "Label";
      rule.condition = ChartOptionsBuilder.ToRuleCondition(condition);
      IRuleActionOption action = new _RuleActionOption();
      action.targetElement = "Label";
      action.properties = new List<IRuleActionPropertyOption>();
      action.properties.Add(new _RuleActionPropertyOption {name = "textStyle.color",
          value = string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},1)", (object) color.fc, (object) color.fd,
            (object) color.fe) });
      rule.actions = new List<IRuleActionOption>();
      rule.actions.Add(action);
      return rule;
    }

    /// <summary>
    /// Joins one detail test per entry inside an OR. Example: ["a","b"] gives OR(current.detail =
    /// "a",current.detail = "b"). details must not be empty, or Remove gets start -1 and throws.
    /// </summary>
    public static _RuleOption CreateGroupRule(List<string> details)
    {
      _RuleOption rule = new _RuleOption();
      StringBuilder builder = new StringBuilder();
      foreach (string detail in details)
      {
        builder.Append(string.Format("current.detail = \"{0}\",", detail));
      }

      // Drops the comma after the last test.
      builder.Remove(builder.Length - 1, 1);
      rule.condition = string.Format(CultureInfo.InvariantCulture, "OR({0})", builder.ToString());
      rule.type = "Group";
      return rule;
    }

    /// <summary>
    /// always takes priority over byDimension. The name is keyed through FormatDetailKey, so name
    /// "Sales" at index 1 gives current.detail = "Sales-i1", and a null name gives "-i1".
    /// </summary>
    public static _RuleOption CreateRuleOption(string type, string name, int index, bool byDimension, bool always)
    {
      _RuleOption rule = new _RuleOption();
      if (always)
      {
        rule.condition = "true";
      }
      else if (byDimension)
      {
        rule.condition = string.Format(CultureInfo.InvariantCulture, "current.dimension = \"{0}\"",
          ChartOptionsBuilder.FormatDetailKey(name, index, false, false));
      }
      else
      {
        rule.condition = string.Format(CultureInfo.InvariantCulture, "current.detail = \"{0}\"",
          ChartOptionsBuilder.FormatDetailKey(name, index, false, false));
      }

      rule.type = type;
      return rule;
    }

    /// <summary>
    /// Yields {CategoryName.value} when IsLabelShown is set and {SeriesName.value} otherwise, using
    /// the current static field values. Each tripled brace leaves one literal brace.
    /// </summary>
    public static string FormatValueTemplate(SeriesOptions options)
    {
      return string.Format(CultureInfo.InvariantCulture, "{{{0}.value}}",
        options.IsLabelShown ? ChartOptionsBuilder.CategoryNameField : ChartOptionsBuilder.SeriesNameField);
    }

    /// <summary>
    /// TreeMap gives "{treeMapCat}\n{treeMapSubCat}". Sunburst gives one placeholder per level with
    /// no separator: levels 3 gives "{level0}{level1}{level2}" and levels 0 gives "". Other series
    /// use {name.value} when IsAutoScaled is set and {CategoryName.value} otherwise.
    /// </summary>
    public static string BuildTooltipTemplate(SeriesOptions options, int levels)
    {
      string name = options.Name;
      if (name == "TreeMap")
      {
        return string.Format(CultureInfo.InvariantCulture, "{{{0}}}\n{{{1}}}", "treeMapCat",
          "treeMapSubCat");
      }

      if (name == "Sunburst")
      {
        StringBuilder builder = new StringBuilder();
        for (int level = 0; level < levels; level++)
        {
          builder.AppendFormat(CultureInfo.InvariantCulture, "{{{0}}}", "level" + level.ToString());
        }

        return builder.ToString();
      }

      if (options.IsAutoScaled)
      {
        return string.Format(CultureInfo.InvariantCulture, "{{{0}.value}}", "name");
      }
      return string.Format(CultureInfo.InvariantCulture, "{{{0}.value}}",
        ChartOptionsBuilder.CategoryNameField);
    }

    /// <summary>
    /// Puts the data label number format after field. When the value axis returned by
    /// label.Chart.m.a has a non-zero bw, the format becomes a formatter object that carries the
    /// display unit from ak. Example: field "value" with format "0.00" and no display unit gives
    /// "{value.value:0.00}"; an empty format gives "{value.value}".
    /// </summary>
    public static string BuildNumberTemplate(SeriesDataLabels label, string field)
    {
      string numberFormat = label.NumberFormat;

      string format = "";
      Axis2 valueAxis = label.Chart.m.a(GrapeCity.Documents.Excel.Drawing.AxisType.Value, AxisGroup.Primary);
      if (valueAxis != null && valueAxis.bw != 0)
      {
        double displayUnit = valueAxis.ak(valueAxis.bw);
        format = ":" + string.Join("", new object[]
        {
          "{formatter:",
          numberFormat,
          ",displayUnitValue:",
          displayUnit,
          "}"
        });
      }
      else if (!string.IsNullOrEmpty(numberFormat))
      {
        format = ":" + numberFormat;
      }

      return string.Format(CultureInfo.InvariantCulture, "{{{0}.value{1}}}", field,
        format);
    }

    /// <summary>
    /// Returns null when ChartConverter.HasNoXYAxes holds for label.Chart.j, and "" when no part is
    /// switched on. Otherwise the parts are joined by label.Separator in a fixed order: series
    /// name, category, value, percentage, bubble size.
    /// </summary>
    public static string BuildTooltip(SeriesDataLabels label, string categoryField, string seriesField, string valueField, SeriesOptions options, int levels)
    {
      bool showValue = label.ShowValue;
      bool showCategory = label.ShowCategoryName;
      bool showSeriesName = label.ShowSeriesName;
      bool showPercentage = label.ShowPercentage;
      bool showBubbleSize = label.ShowBubbleSize;
      List<string> parts = new List<string>();
      bool hidden = ChartConverter.HasNoXYAxes(label.Chart.j);
      ChartConverter.ah(label.Chart.j);
      if (!hidden)
      {
        if (showSeriesName)
        {
          parts.Add(ChartOptionsBuilder.FormatValueTemplate(options));
        }
        if (showCategory)
        {
          parts.Add(ChartOptionsBuilder.BuildTooltipTemplate(options, levels));
        }
        string numberFormat = label.NumberFormat;
        if (showValue)
        {
          parts.Add(ChartOptionsBuilder.BuildNumberTemplate(label, valueField));
        }
        if (showPercentage)
        {
          // The percentage uses the label's number format only when it contains "%", and "0%"
          // otherwise. Example: "0.0%" is kept, while "0.00" is replaced by "0%".
          string percentFormat = "0%";
          if (!string.IsNullOrEmpty(numberFormat) && numberFormat.IndexOf("%", StringComparison.Ordinal) >= 0)
          {
            percentFormat = numberFormat;
          }

          parts.Add("{PercentageCategory:" + percentFormat + "}");
        }

        if (showBubbleSize)
        {
          parts.Add(string.Format(CultureInfo.InvariantCulture, "{{{0}.value}}",
            "bubbleSizeField"));
        }

        if (parts.Count > 0)
        {
          return string.Join(label.Separator, parts);
        }

        return "";
      }

      return null;
    }

    /// <summary>
    /// Builds a rule that matches one data point by its series key and category, both keyed through
    /// FormatDetailKey as in CreateRuleOption. The branches swap roles: when ChartConverter.ah
    /// holds, the series key is the dimension and the category the detail; otherwise the reverse.
    /// </summary>
    public static _RuleOption CreateDetailRule(string type, ewh series, LabelContext point, bool asText)
    {
      object category = point.GetCategory();
      object value = point.GetValue();
      object seriesKey = ChartOptionsBuilder.FormatDetailKey(series.dg, series.cp, false, false);
      bool isStacked = ChartConverter.ah(point.Series.ct);
      bool isPie = ChartConverter.ar(point.Series.ct);
      _RuleOption rule = new _RuleOption();
      if (isStacked)
      {
        // In this branch only a double category, when asText is off, is written as a bare number;
        // anything else is quoted with its -i suffix. Example: series dg "S" at cp 0 and category
        // "Q1" at index 2 give AND(current.dimension = "S-i0", current.detail = "Q1-i2").
        if (category is double && !asText)
        {
          rule.condition = string.Format(CultureInfo.InvariantCulture, "AND(current.dimension = \"{0}\", current.detail = {1})",
            seriesKey, category);
        }
        else
        {
          rule.condition = string.Format(CultureInfo.InvariantCulture,
            "AND(current.dimension = \"{0}\", current.detail = \"{1}\")", seriesKey,
            ChartOptionsBuilder.FormatDetailKey(category, point.Index, false, asText));
        }
      }
      else
      {
        List<string> conditions = new List<string>();
        conditions.Add(string.Format(CultureInfo.InvariantCulture, "current.detail = \"{0}\"", seriesKey));
        // Here both doubles and ints are written bare, so an int category of 5 gives
        // current.dimension = 5.
        if ((category is double || category is int) && !asText)
        {
          conditions.Add(string.Format(CultureInfo.InvariantCulture, "current.dimension = {0}", category.ToString()));
        }
        else
        {
          conditions.Add(string.Format(CultureInfo.InvariantCulture, "current.dimension = \"{0}\"",
            ChartOptionsBuilder.FormatDetailKey(category, point.Index, false, asText)));
        }

        // When ChartConverter.ar holds, the point value is tested as well: strings are quoted,
        // null becomes "" and other values use ToString. A calc error value adds no value test.
        if (isPie && value is not CalcError)
        {
          if (value is string)
          {
            conditions.Add(string.Format(CultureInfo.InvariantCulture, "current.value = \"{0}\"", value));
          }
          else
          {
            conditions.Add(string.Format(CultureInfo.InvariantCulture, "current.value = {0}",
              value == null ? "\"\"" : value.ToString()));
          }
        }

        rule.condition = string.Format(CultureInfo.InvariantCulture, "AND({0})", string.Join(",", conditions));
      }

      rule.type = type;
      return rule;
    }

    /// <summary>
    /// Returns null for a null group. Otherwise overlap becomes a fraction and width is count /
    /// (count + gapWidth / 100). Example: 3 series, gap width 150 and overlap -25 give width 3 /
    /// 4.5 ≈ 0.667 and overlap -0.25. group.b() must yield at least one series.
    /// </summary>
    public static IBarOption CreateBarOption(ChartGroupItem group)
    {
      if (group != null)
      {
        _BarOption bar = new _BarOption();
        IEnumerable<ewh> seriesList = group.b();
        int seriesCount = group.ak;
        int overlap = group.n;
        int gapWidth = group.g;
        // When ChartConverter.aj holds for the first series, count is 1 whatever the series count,
        // so gap width 150 gives width 1 / 2.5 = 0.4.
        int count = ChartConverter.aj(new List<ewh>(seriesList)[0].ct) ? 1 : seriesCount;
        bar.overlap = overlap / 100.0;
        bar.width = count / (count + gapWidth / 100.0);
        return bar;
      }

      return null;
    }

    /// <summary>
    /// Adds one BarLine overlay styled from the stroke data of lines.Format. lines.Format and its
    /// Line must be non-null, because CreateStrokeOption otherwise returns null and the next line
    /// reads it.
    /// </summary>
    public static void AddBarLineOverlay(ChartFormatSection lines, double scale, List<IOverlayOption> overlays)
    {
      _BarLineOverlayOption overlay = new _BarLineOverlayOption();
      overlay.type = "BarLine";
      ColorRange stroke = ChartOptionsBuilder.CreateStrokeOption(lines.Format, false, false, false);
      // A missing or non-positive weight falls back to 0.75 before scaling.
      if (stroke.Minimum <= 0.0)
      {
        stroke.Minimum = 0.75;
      }

      overlay.style = new _StyleOption();
      overlay.style.stroke = stroke.Color;
      // Maximum holds the transparency, so a transparency of 0.25 gives opacity 0.75.
      overlay.style.strokeOpacity = 1.0 - stroke.Maximum;
      overlay.style.strokeWidth = ChartOptionsBuilder.ScaleStrokeWidth(stroke.Minimum, scale);
      if (stroke.Label != null)
      {
        overlay.style.strokeDasharray = stroke.Label;
      }

      overlays.Add(overlay);
    }

    /// <summary>
    /// Turns one error bar into an ErrorBar overlay; an Include of 0 adds nothing. The style
    /// follows the same stroke rules as AddBarLineOverlay, so errorBar.Format needs a Line.
    /// </summary>
    public static void AddErrorBarOverlay(ErrorBarModel errorBar, string detailKey, double scale, List<IOverlayOption> overlays)
    {
      if (errorBar.Include == 0)
      {
        return;
      }

      _ErrorBarOption overlay = new _ErrorBarOption();
      ColorRange stroke = ChartOptionsBuilder.CreateStrokeOption(errorBar.Format, false, false, false);
      if (stroke.Minimum <= 0.0)
      {
        stroke.Minimum = 0.75;
      }

      overlay.style = new _StyleOption();
      overlay.style.stroke = stroke.Color;
      overlay.style.strokeOpacity = 1.0 - stroke.Maximum;
      overlay.style.strokeWidth = ChartOptionsBuilder.ScaleStrokeWidth(stroke.Minimum, scale);
      if (stroke.Label != null)
      {
        overlay.style.strokeDasharray = stroke.Label;
      }
      overlay.type = "ErrorBar";
      overlay.display = GetOverlayDisplay(errorBar.Series.ct);
      // Y bars are vertical and all others horizontal, but a series for which ChartConverter.ad
      // holds always gets horizontal bars.
      overlay.orientation = errorBar.Direction == GrapeCity.Documents.Excel.Drawing.ErrorBarDirection.Y ? ErrorBarOrientation.Vertical : ErrorBarOrientation.Horizontal;
      if (ChartConverter.ad(errorBar.Series.ct))
      {
        overlay.orientation = ErrorBarOrientation.Horizontal;
      }

      overlay.direction = ChartOptionsBuilder.ToErrorBarDirection(errorBar.Include);
      overlay.errorType = ChartOptionsBuilder.ToErrorBarErrorType(errorBar.Type);
      overlay.endCap = errorBar.EndStyle == EndStyleCap.Cap;
      // The detail key is cast to DataValueType and wrapped in a one-element list.
      overlay.detailKey = (new List<DataValueType>
      {
        (DataValueType) detailKey
      });
      // Custom takes per-point values from BuildErrorValues. FixedValue and StDev pass Amount
      // unchanged, Percentage divides it by 100 (5 becomes 0.05), and StError sends no value.
      // Custom, StDev and StError set DetailLevel.Custom.
      switch (errorBar.Type)
      {
        case ErrorBarType.Custom:
          overlay.detailLevel = DetailLevel.Custom;
          overlay.errorValues = ChartOptionsBuilder.BuildErrorValues(errorBar);
          break;
        case ErrorBarType.StDev:
          overlay.value = errorBar.Amount;
          overlay.detailLevel = DetailLevel.Custom;
          break;
        case ErrorBarType.FixedValue:
          overlay.value = errorBar.Amount;
          break;
        case ErrorBarType.Percentage:
          overlay.value = errorBar.Amount / 100.0;
          break;
        case ErrorBarType.StError:
          overlay.detailLevel = DetailLevel.Custom;
          break;
      }

      overlays.Add(overlay);
    }

    /// <summary>
    /// Creates one bar group per pair, all in the same cluster. Each group takes the pair key cast
    /// to DataValueType and the pair value as its value field.
    /// </summary>
    public static List<IBarGroupOption> CreateBarGroups(string cluster, List<StringPair> pairs)
    {
      List<IBarGroupOption> groups = new List<IBarGroupOption>();
      foreach (StringPair pair in pairs)
      {
        _BarGroupOption group = new _BarGroupOption();
        group.cluster = cluster;
        group.key = (DataValueType) pair.Key;
        group.valueField = pair.Value;
        groups.Add(group);
      }

      return groups;
    }

    /// <summary>
    /// Asks the workbook formatter which colour format gives 1, 0 and -1, and turns each colour
    /// into a label rule. A positive colour also covers zero when there is no zero colour, and
    /// covers negative too when neither exists. Example: only a positive colour gives three rules
    /// in that colour; positive and negative colours give the zero rule the positive colour.
    /// </summary>
    public static List<IRuleOption> CreateRules(Worksheet2 sheet, string format)
    {
      List<IRuleOption> rules = new List<IRuleOption>();
      IFormatter formatter = sheet.Book.arz(format).akh();
      ColorName? positiveColor = formatter.akn(1.0);
      ColorName? zeroColor = formatter.akn(0.0);
      ColorName? negativeColor = formatter.akn(-1.0);
      IRuleOption positiveRule = null;
      IRuleOption zeroRule = null;
      IRuleOption negativeRule = null;
      if (positiveColor.HasValue)
      {
        positiveRule = ChartOptionsBuilder.CreateValueRule(sheet, positiveColor.Value, RuleCondition.Positive);
      }
      if (zeroColor.HasValue)
      {
        zeroRule = ChartOptionsBuilder.CreateValueRule(sheet, zeroColor.Value, RuleCondition.Zero);
      }
      if (negativeColor.HasValue)
      {
        negativeRule = ChartOptionsBuilder.CreateValueRule(sheet, negativeColor.Value, RuleCondition.Negative);
      }

      if (positiveColor.HasValue && !zeroColor.HasValue)
      {
        zeroRule = ChartOptionsBuilder.CreateValueRule(sheet, positiveColor.Value, RuleCondition.Zero);
        if (!negativeColor.HasValue)
        {
          negativeRule = ChartOptionsBuilder.CreateValueRule(sheet, positiveColor.Value, RuleCondition.Negative);
        }
      }

      // Rules are added as positive, negative, zero, whatever order they were built in.
      if (positiveRule != null)
      {
        rules.Add(positiveRule);
      }
      if (negativeRule != null)
      {
        rules.Add(negativeRule);
      }
      if (zeroRule != null)
      {
        rules.Add(zeroRule);
      }

      return rules;
    }

    /// <summary>
    /// The area, column and bar types listed here draw overlays with display None. Every other
    /// chart type draws them Behind.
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
          return OverlayDisplay.None;
      }
      return OverlayDisplay.Behind;
    }

    public static IColorOption CreateFillColor(IFillFormat fill, bool useTheme, bool ignoreTransparency = false, bool allowEmpty = false, bool keepColor = false)
    {
      // An automatic or solid fill gives its colour. With keepColor set, the raw converted
      // colour is used, and Automatic is not mapped to transparent.
      if (fill.Type == FillType.Automatic || fill.Type == FillType.Solid)
      {
        string color = null;
        if (keepColor)
        {
          color = ChartConverter.ToCssColor(fill.Color, useTheme, ignoreTransparency, allowEmpty);
        }
        else
        {
          // allowEmpty does not apply on this path, because GetColorString is called with false.
          color = ChartOptionsBuilder.GetColorString(fill.Color, useTheme, ignoreTransparency, false);
        }

        return new _CssColorOption
        {
          color = color
        };
      }
      if (fill.Type == FillType.Gradient)
      {
        return ChartOptionsBuilder.CreateGradientColor(fill, useTheme, ignoreTransparency, allowEmpty);
      }

      // Picture and textured fills become plain white.
      if (fill.Type == FillType.Picture || fill.Type == FillType.Textured)
      {
        return new _CssColorOption
        {
          color = "#ffffff"
        };
      }
      // A patterned fill builds a pattern option; any other fill type is transparent.
      if (fill.Type == FillType.Patterned)
      {
        return ChartOptionsBuilder.CreatePatternOption(fill, useTheme, ignoreTransparency, allowEmpty);
      }
      return new _CssColorOption
      {
        color = "transparent"
      };
    }

    /// <summary>
    /// The pattern path's content is the name of the pattern enum value, and fill.PatternColor
    /// fills that path. fill.Color becomes the option's own colour.
    /// </summary>
    public static _PatternOption CreatePatternOption(IFillFormat fill, bool useTheme, bool ignoreTransparency = false, bool allowEmpty = false)
    {
      var patternColor = new _CssColorOption
      {
        color = ChartConverter.ToCssColor(fill.PatternColor, useTheme, ignoreTransparency, allowEmpty)
      };
      var style = new _StyleOption
      {
        fill = patternColor
      };
      var path = new _PathWithStyleOption
      {
        content = fill.Pattern.ToString(),
        style = style
      };
      var pattern = new _PatternOption
      {
        pattern = new List<IPathWithStyleOption>
        {
          path
        },
        color = new _CssColorOption
        {
          color = ChartConverter.ToCssColor(fill.Color, useTheme, ignoreTransparency, allowEmpty)
        }
      };
      return pattern;
    }

    /// <summary>
    /// axisGroup 0 uses the primary kinds and Secondary the secondary kinds; any other group value
    /// gives None. Candlestick is recognised only on the secondary group, so "Candlestick" on group
    /// 0 gives PrimaryOther.
    /// </summary>
    public static AxisSeriesKind GetSeriesKind(AxisGroup axisGroup, string seriesType)
    {
      AxisSeriesKind kind = AxisSeriesKind.None;
      if (axisGroup == 0)
      {
        if (seriesType == "Line")
        {
          kind = AxisSeriesKind.PrimaryLine;
        }
        else if (seriesType == "Area")
        {
          kind = AxisSeriesKind.PrimaryArea;
        }
        else
        {
          kind = AxisSeriesKind.PrimaryOther;
        }
      }
      else if (axisGroup == AxisGroup.Secondary)
      {
        if (seriesType == "Line")
        {
          kind = AxisSeriesKind.SecondaryLine;
        }
        else if (seriesType == "Area")
        {
          kind = AxisSeriesKind.SecondaryArea;
        }
        else if (seriesType == "Candlestick")
        {
          kind = AxisSeriesKind.Stock_OHLC;
        }
        else
        {
          kind = AxisSeriesKind.SecondaryOther;
        }
      }

      return kind;
    }

    /// <summary>
    /// Maps the series's own type (series.cu) to a renderer series name and flags. The chart-level
    /// stock type can then override the name and series index, and finally types for which
    /// ChartConverter.ar or .at holds are marked hidden.
    /// </summary>
    public static SeriesOptions CreateSeriesOptions(ewh series, ChartType chartType, bool isVolume)
    {
      ChartType seriesType = series.cu;
      var options = new SeriesOptions();
      switch (seriesType)
      {
        case ChartType.Column3D:
        case ChartType.ColumnClustered:
        case ChartType.ColumnClustered3D:
          options.Name = "Bar";
          break;
        case ChartType.ColumnStacked:
        case ChartType.ColumnStacked100:
        case ChartType.ColumnStacked3D:
        case ChartType.ColumnStacked1003D:
          options.Name = "Bar";
          options.SeriesGroup = Group.Stack;
          break;
        case ChartType.BarStacked:
        case ChartType.BarStacked100:
        case ChartType.BarStacked3D:
        case ChartType.BarStacked1003D:
          options.Name = "Bar";
          options.SeriesGroup = Group.Stack;
          options.IsVisible = true;
          break;
        case ChartType.BarClustered:
        case ChartType.BarClustered3D:
          options.Name = "Bar";
          options.IsVisible = true;
          break;
        case ChartType.Line3D:
        case ChartType.Line:
        case ChartType.XYScatterLinesNoMarkers:
          options.Name = "Line";
          break;
        case ChartType.LineMarkers:
        case ChartType.XYScatterLines:
          options.Name = "Line";
          options.IsSmooth = true;
          break;
        case ChartType.LineStacked:
        case ChartType.LineStacked100:
          options.Name = "Line";
          options.SeriesGroup = Group.Stack;
          break;
        case ChartType.LineMarkersStacked:
        case ChartType.LineMarkersStacked100:
          options.Name = "Line";
          options.SeriesGroup = Group.Stack;
          options.IsSmooth = true;
          break;
        case ChartType.Area3D:
        case ChartType.Area:
          options.Name = "Area";
          break;
        case ChartType.AreaStacked:
        case ChartType.AreaStacked100:
        case ChartType.AreaStacked3D:
        case ChartType.AreaStacked1003D:
          options.Name = "Area";
          options.SeriesGroup = Group.Stack;
          break;
        case ChartType.XYScatter:
          options.Name = "Scatter";
          break;
        case ChartType.XYScatterSmooth:
          options.Name = "Line";
          options.IsSmooth = true;
          options.Aspect = LineAspect.Spline;
          break;
        case ChartType.XYScatterSmoothNoMarkers:
          options.Name = "Line";
          options.Aspect = LineAspect.Spline;
          break;
        case ChartType.Bubble:
        case ChartType.Bubble3DEffect:
          options.Name = "Scatter";
          options.IsMarkerShown = true;
          break;
        case ChartType.Pie3D:
        case ChartType.Pie:
        case ChartType.PieOfPie:
        case ChartType.PieExploded:
        case ChartType.PieExploded3D:
        case ChartType.BarOfPie:
          options.Name = "Bar";
          options.SeriesGroup = Group.Stack;
          options.IsLabelShown = true;
          break;
        case ChartType.Doughnut:
        case ChartType.DoughnutExploded:
          options.Name = "Bar";
          options.IsLabelShown = true;
          options.SeriesGroup = Group.Stack;
          options.IsFilled = true;
          break;
        case ChartType.Sunburst:
          options.Name = "Sunburst";
          break;
        case ChartType.Treemap:
          options.Name = "TreeMap";
          break;
        case ChartType.Radar:
          options.Name = "Radar";
          options.IsVisible = true;
          options.IsStacked = true;
          break;
        case ChartType.RadarFilled:
          options.Name = "Radar";
          options.IsVisible = true;
          options.IsStacked = true;
          options.IsHighlighted = true;
          break;
        case ChartType.RadarMarkers:
          options.Name = "Radar";
          options.IsVisible = true;
          options.IsStacked = true;
          options.IsSelected = true;
          options.IsSmooth = true;
          break;
        case ChartType.Funnel:
          options.Name = "Bar";
          options.IsVisible = true;
          options.IsReversed = true;
          break;
        // Any type not listed above becomes a plain Bar.
        default:
          options.Name = "Bar";
          break;
      }

      // For StockVOHLC, a volume series is locked at series index 2 and keeps its name from the
      // switch. A Line series becomes Candlestick at index 0, and other series stay as the switch
      // left them.
      if (chartType == ChartType.StockVOHLC)
      {
        if (isVolume)
        {
          options.IsLocked = true;
          options.SeriesIndex = 2;
        }
        else if (seriesType == ChartType.Line)
        {
          options.Name = "Candlestick";
          options.SeriesIndex = 0;
        }
      }
      else if (chartType == ChartType.StockVHLC)
      {
        // StockVHLC follows the same rules but names the Line series HighLowOpenClose.
        if (isVolume)
        {
          options.IsLocked = true;
          options.SeriesIndex = 2;
        }
        else if (seriesType == ChartType.Line)
        {
          options.Name = "HighLowOpenClose";
          options.SeriesIndex = 0;
        }
      }
      else if (chartType == ChartType.StockOHLC)
      {
        // StockOHLC and StockHLC rename every series whatever isVolume is: StockOHLC uses index 0
        // and StockHLC index 1.
        options.Name = "Candlestick";
        options.SeriesIndex = 0;
      }
      else if (chartType == ChartType.StockHLC)
      {
        options.Name = "HighLowOpenClose";
        options.SeriesIndex = 1;
      }

      // IsAutoScaled is set only for these hidden types, and only when series.dr() is true.
      bool hasCategories = series.dr();
      if (ChartConverter.ar(seriesType) || ChartConverter.at(seriesType))
      {
        options.IsHidden = true;
        if (hasCategories)
        {
          options.IsAutoScaled = true;
        }
      }

      return options;
    }

    /// <summary>
    /// fill must be a ShapeFill, or the casts throw. Linear gradients keep their angle and circular
    /// paths become radial gradients. Any other path falls back to the solid fill colour, converted
    /// without allowEmpty.
    /// </summary>
    private static IColorOption CreateGradientColor(IFillFormat fill, bool useTheme, bool ignoreTransparency = false, bool allowEmpty = false)
    {
      IColorOption color = null;
      if (((ShapeFill) fill).IsLinearGradient)
      {
        color = CreateLinearGradient(fill.GradientAngle, fill.GradientStops);
      }
      else if (((ShapeFill) fill).GradientPath == GrapeCity.Documents.Excel.Drawing.OOModels.GradientPathType.circle)
      {
        color = CreateRadialGradient(fill.GradientStyle, fill.GradientStops);
      }

      if (color == null)
      {
        color = new _CssColorOption
        {
          color = ChartConverter.ToCssColor(fill.Color, useTheme, ignoreTransparency, false)
        };
      }

      return color;
    }

    /// <summary>
    /// Collects stops sorted by position. A stop at the same position as the stop handled just
    /// before it replaces that stop's colour rather than adding a new stop. Example: positions 0.5,
    /// 0.2, 0.2, 0.8 give [0.2, 0.5, 0.8], with the 0.2 stop taking the third stop's colour.
    /// </summary>
    private static IColorOption CreateRadialGradient(GradientStyle style, IGradientStops stops)
    {
      IRadialGradientOption gradient = new _RadialGradientOption();
      gradient.colorStops = new List<IColorStopOption>();
      IColorStopOption previous = null;
      foreach (var stop in stops)
      {
        double? previousPosition;
        double position;
        if (previous != null)
        {
          previousPosition = previous.stop;
          position = stop.Position;
          // Combining the test with HasValue through & means a previous stop with no position
          // never matches.
          if (previousPosition.GetValueOrDefault() == position & previousPosition.HasValue)
          {
            previous.color = ChartConverter.ToCssColor(stop.Color, false, true, false);
            continue;
          }
        }
        _ColorStopOption colorStop = new _ColorStopOption()
        {
          color = ChartConverter.ToCssColor(stop.Color, false, true, false),
          stop = stop.Position
        };
        // The new stop goes before the first stop with a larger position, or at the end, so the
        // list stays ordered.
        int index = ChartOptionsBuilder.FindInsertIndex(gradient.colorStops, stop.Position);
        if (index == -1)
        {
          gradient.colorStops.Add(colorStop);
        }
        else
        {
          gradient.colorStops.Insert(index, colorStop);
        }

        previous = colorStop;
      }

      return gradient;
    }

    /// <summary>
    /// Uses the same ordering as CreateRadialGradient but does not merge equal positions, so two
    /// stops at one position are both kept, in input order.
    /// </summary>
    private static ILinearGradientOption CreateLinearGradient(double angle, IGradientStops stops)
    {
      ILinearGradientOption gradient = new _LinearGradientOption();
      gradient.angle = angle;
      gradient.colorStops = new List<IColorStopOption>();
      foreach (var stop in stops)
      {
        _ColorStopOption colorStop = new _ColorStopOption()
        {
          color = ChartConverter.ToCssColor(stop.Color, false, true, false),
          stop = stop.Position
        };
        int index = ChartOptionsBuilder.FindInsertIndex(gradient.colorStops, stop.Position);
        if (index == -1)
        {
          gradient.colorStops.Add(colorStop);
        }
        else
        {
          gradient.colorStops.Insert(index, colorStop);
        }
      }

      return gradient;
    }

    /// <summary>
    /// Returns the first index whose stop is strictly greater than position, or -1 when there is
    /// none, so stops at an equal position stay in front of the new one. Example: stops 0.2 and 0.5
    /// with position 0.3 give 1; position 0.5 gives -1.
    /// </summary>
    private static int FindInsertIndex(List<IColorStopOption> stops, double position)
    {
      int result = -1;
      for (int index = 0; index < stops.Count; index++)
      {
        double? stop = stops[index].stop;
        double target = position;
        if (stop.GetValueOrDefault() > target & stop.HasValue)
        {
          result = index;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// source must be a ChartTypeTraits. When IsNonCartesian is set, the field argument is replaced
    /// by "level0", the first level name that BuildTooltipTemplate writes for Sunburst.
    /// </summary>
    public static IColorEncodingOption CreateColorEncoding(ColorEncodingSource source, string field)
    {
      string encodingField = field;
      if (((ChartTypeTraits) source).IsNonCartesian)
      {
        encodingField = "level0";
      }

      var encoding = new _ColorEncodingOption();
      encoding.field = encodingField;
      return encoding;
    }

    /// <summary>
    /// A calc error always becomes its error text plus -i and the index. Otherwise, unless asText
    /// is set, ints and doubles are returned as they are, and so is any value when keepNumber is
    /// set; everything else becomes its text plus -i and the index. Examples: ("Q1", 2) gives
    /// "Q1-i2", (5.0, 2) gives 5.0, (5.0, 2, asText: true) gives "5-i2", and (null, 4) gives "-i4".
    /// </summary>
    public static object FormatDetailKey(object value, int index, bool keepNumber = false, bool asText = false)
    {
      if (value is CalcError)
      {
        CalcError error = (CalcError) value;
        return $"{CalcErrors.GetErrorText(error)}-i{index}";
      }

      if (!asText)
      {
        if (keepNumber || value is double || value is int)
        {
          return value;
        }
      }

      return $"{value ?? ""}-i{index}";
    }
  }
}
