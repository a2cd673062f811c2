/*
 * Reads several per-sheet JSON sections into a Worksheet2 and writes the stateRules section back
 * out. Each reader class derives from JsonConverterBase, keeps the sheet it was built with, and in
 * ReadJson walks tokens from a JsonReader2, most often stopping at a closing token whose depth
 * matches a depth taken when it started. Date-occurring, sparkline and state rules are all added
 * to the same sheet.PivotTables.bv list, and StateRulesSerializer writes back only the
 * ColorScaleSettings entries of that list. Some values are held for a later step rather than
 * applied at once: the rule formats in a.ca, finished by DateOccurringRulesReader.ApplyRuleStyles,
 * and the column sizes handed to sheet.Book.PendingValues.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.Drawing;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Fills sheet.OutlineColumn from an outline column options object. When styles are excluded each
  /// value is still read but nothing is assigned. Image strings go through ParseImage and the data
  /// object goes to ReadCheckedData.
  /// </summary>
  internal class OutlineColumnReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public OutlineColumnReader(Worksheet2 sheet)
    {
      this.b = "outlineColumnOptions";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      reader.nj = this.e;
      // Computed once up front. Each case tests it only after reading its value rather than
      // returning early, so the loop still walks past every property.
      bool skipStyles = this.IsStyleExcluded();
      // Comparing against this depth ends the loop only at the EndObject that closes this object,
      // not at the close of a nested object such as the one under data.
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() != JsonToken2.PropertyName)
          continue;
        switch (reader.aah() as string)
        {
          case "columnIndex":
            reader.aab();
            if (skipStyles)
            {
              continue;
            }
            // A non-numeric value makes Convert.ToInt32 throw FormatException, which ends the
            // read.
            this.sheet.OutlineColumn.SelectedIndex = Convert.ToInt32(reader.aah(), FormatContext.e);
            continue;
          case "showImage":
            reader.aab();
            if (skipStyles)
            {
              continue;
            }
            this.sheet.OutlineColumn.IsEnabled = Convert.ToBoolean(reader.aah());
            continue;
          case "images":
            reader.aab();
            this.ReadImages(reader, skipStyles);
            continue;
          case "showCheckBox":
            reader.aab();
            if (skipStyles)
            {
              continue;
            }
            this.sheet.OutlineColumn.IsLoaded = Convert.ToBoolean(reader.aah());
            continue;
          case "showIndicator":
            reader.aab();
            if (skipStyles)
            {
              continue;
            }
            this.sheet.OutlineColumn.AutoRelease = Convert.ToBoolean(reader.aah());
            continue;
          case "expandIndicator":
            reader.aab();
            // ParseImage returns null for a missing or empty string, which leaves the current
            // Primary image unchanged; the same holds for Secondary below.
            Tuple<object, ImageType> expandImage = this.ParseImage(reader.aah() as string);
            if (expandImage == null || skipStyles)
            {
              continue;
            }
            this.sheet.OutlineColumn.Primary = expandImage;
            continue;
          case "collapseIndicator":
            reader.aab();
            Tuple<object, ImageType> collapseImage = this.ParseImage(reader.aah() as string);
            if (collapseImage == null || skipStyles)
            {
              continue;
            }
            this.sheet.OutlineColumn.Secondary = collapseImage;
            continue;
          case "maxLevel":
            reader.aab();
            if (skipStyles)
            {
              continue;
            }
            this.sheet.OutlineColumn.MaxSize = Convert.ToInt32(reader.aah(), FormatContext.e);
            continue;
          case "data":
            reader.aab();
            this.ReadCheckedData(this.sheet, reader, skipStyles);
            continue;
          default:
            continue;
        }
      }
    }

    /// <summary>
    /// Adds one parsed entry per array element to OutlineColumn.Entries, in array order. It ends at
    /// the EndArray whose depth matches the depth taken on entry.
    /// </summary>
    private void ReadImages(JsonReader2 reader, bool skipStyles)
    {
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
        {
          break;
        }
        Tuple<object, ImageType> image = this.ParseImage(reader.aah() as string);
        if (!skipStyles)
        {
          this.sheet.OutlineColumn.Entries.Add(image);
        }
      }
    }

    /// <summary>
    /// Splits a data URL at its last comma. When there is a comma and the text contains base64, the
    /// part after the comma is decoded to bytes and the image type comes from
    /// StyleConverter3.GetImageFormat on the whole string. Otherwise the whole string is kept and
    /// tagged as PNG. For example, data:image/png;base64,&lt;payload&gt; yields the decoded
    /// payload, while text with no comma is returned unchanged. Convert.FromBase64String throws
    /// FormatException when the tail is not valid base64.
    /// </summary>
    private Tuple<object, ImageType> ParseImage(string value)
    {
      if (string.IsNullOrEmpty(value))
        return null;
      Tuple<object, ImageType> image = (Tuple<object, ImageType>) null;
      int startIndex = value.LastIndexOf(",", StringComparison.Ordinal);
      if (startIndex != -1 && value.Contains("base64"))
      {
        byte[] bytes = Convert.FromBase64String(value.Substring(startIndex + 1));
        ImageType type = ChartConverter.ToImageType(StyleConverter3.GetImageFormat(value));
        image = new Tuple<object, ImageType>((object) bytes, type);
      }
      else
        image = new Tuple<object, ImageType>((object) value, ImageType.PNG);
      return image;
    }

    /// <summary>
    /// Reads an object keyed by row number whose values are objects with a checked flag, and adds
    /// each row whose checked is true to OutlineColumn.Ids. For
    /// {"3":{"checked":true},"4":{"checked":false}} only 3 is added. A non-numeric key makes
    /// Convert.ToInt32 throw.
    /// </summary>
    private void ReadCheckedData(Worksheet2 sheet, JsonReader2 reader, bool skipStyles)
    {
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName)
        {
          int row = Convert.ToInt32(reader.aah());
          // The inner loop stops at the EndObject whose depth matches the one taken at the row's
          // property name, so keys other than checked inside a row's object are passed over.
          int itemDepth = reader.aaa();
          reader.aab();
          while (reader.aab())
          {
            if (reader.aaj() == JsonToken2.EndObject && itemDepth == reader.aaa())
            {
              break;
            }
            if (reader.aaj() == JsonToken2.PropertyName && (reader.aah() as string) == "checked")
            {
              reader.aab();
              if (!skipStyles && Convert.ToBoolean(reader.aah()))
                sheet.OutlineColumn.Ids.Add(row);
            }
          }
        }
      }
    }

    /// <summary>
    /// Styles count as included unless a and a.bs are both set and IncludeStyles is false, so a
    /// missing context means every value is applied.
    /// </summary>
    private bool IsStyleExcluded()
    {
      return this.a != null && this.a.bs != null && !this.a.bs.IncludeStyles;
    }
  }

  /// <summary>
  /// Applies showVerticalGridline and showHorizontalGridline to sheet.SheetView as nullable flags
  /// and then sets a combined flag from both.
  /// </summary>
  internal class GridlineReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public GridlineReader(Worksheet2 sheet)
    {
      this.b = "gridline";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      reader.nj = this.e;
      int depth = reader.aaa();
      // Both start true, so a flag absent from the JSON counts as shown when the combined value is
      // computed after the loop.
      bool showVertical = true;
      bool showHorizontal = true;
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName)
        {
          switch (reader.aah() as string)
          {
            // The color value is read past and not applied to the sheet.
            case "color":
              reader.aab();
              continue;
            case "showVerticalGridline":
              reader.aab();
              // Each flag is applied as soon as it is read and also kept locally for the combined
              // value after the loop.
              showVertical = Convert.ToBoolean(reader.aah());
              this.sheet.SheetView.ShowVerticalGridlines = new bool?(showVertical);
              continue;
            case "showHorizontalGridline":
              reader.aab();
              showHorizontal = Convert.ToBoolean(reader.aah());
              this.sheet.SheetView.ShowHorizontalGridlines = new bool?(showHorizontal);
              continue;
            default:
              continue;
          }
        }
      }
      // True only if neither direction was turned off. With showVerticalGridline false and no
      // horizontal key, false & true gives false; with neither key present it stays true.
      this.sheet.SheetView.g = showVertical & showHorizontal;
    }
  }

  /// <summary>
  /// Reads a two-level object keyed by integers whose leaves are arrays of items holding a range
  /// and a style. Each complete item is appended as a ResolvedStyle to
  /// sheet.Comments4.CellIndex[firstKey][secondKey].
  /// </summary>
  internal class CellStatesReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public CellStatesReader(Worksheet2 sheet)
    {
      this.b = "cellStates";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      reader.nj = this.e;
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName)
        {
          // Property names here are integer strings; a non-numeric key makes Convert.ToInt32 throw
          // FormatException.
          int firstKey = Convert.ToInt32(reader.aah());
          int innerDepth = reader.aaa();
          reader.aab();
          while (reader.aab())
          {
            if (reader.aaj() == JsonToken2.EndObject && innerDepth == reader.aaa())
            {
              break;
            }
            if (reader.aaj() == JsonToken2.PropertyName)
            {
              int secondKey = Convert.ToInt32(reader.aah());
              CellStatesReader.ReadStateStyles(this.sheet, reader, firstKey, secondKey);
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds a ResolvedStyle for each array item that has both a range and a style; items missing
    /// either are read but dropped. The CellStyleData is converted twice, once to a cell format and
    /// once to a style definition, and its CellType becomes NumberFormat.
    /// </summary>
    private static void ReadStateStyles(Worksheet2 sheet, JsonReader2 reader, int firstKey, int secondKey)
    {
      while (reader.aab())
      {
        int depth = reader.aaa();
        if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.StartObject)
        {
          int itemDepth = reader.aaa();
          CellRange5? range = new CellRange5?();
          GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData styleData = (GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData) null;
          while (reader.aab())
          {
            if (reader.aaj() == JsonToken2.EndObject && itemDepth == reader.aaa())
              break;
            if (reader.aaj() == JsonToken2.PropertyName)
            {
              switch (reader.aah() as string)
              {
                case "range":
                  reader.aab();
                  range = JsonHelper.ReadRange(reader);
                  continue;
                case "style":
                  styleData = GeneratedJsonBridge.ReadModel<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData>(reader, new Func<Newtonsoft.Json.JsonReader, ChartReadContext, GrapeCity.Documents.Excel.AutoIo.Styles.CellStyleData>(CellTypeReader.ReadCellStyle));
                  continue;
                default:
                  continue;
              }
            }
            else
              continue;
          }
          if (range.HasValue && styleData != null)
          {
            ResolvedStyle style = new ResolvedStyle()
            {
              Owner = range.Value,
              IsDefault = styleData.at,
              NumberFormat = styleData.CellType,
              Data = WorksheetStyleConverter.ToCellFormat(styleData),
              Style = WorksheetStyleConverter.ToStyleDefinition(styleData)
            };
            // Creates the inner dictionary and list on the first use of a key pair, and later
            // items with the same pair are appended, so list order follows the JSON. Two items
            // under keys 2 and 5 give CellIndex[2][5] a list of two.
            Dictionary<int, Dictionary<int, List<ResolvedStyle>>> states = sheet.Comments4.CellIndex;
            if (states.ContainsKey(firstKey))
            {
              Dictionary<int, List<ResolvedStyle>> inner = states[firstKey];
              if (inner.ContainsKey(secondKey))
              {
                inner[secondKey].Add(style);
              }
              else
                inner.Add(secondKey, new List<ResolvedStyle>() { style });
            }
            else
            {
              Dictionary<int, List<ResolvedStyle>> inner = new Dictionary<int, List<ResolvedStyle>>()
              {
                { secondKey, new List<ResolvedStyle>(){ style } }
              };
              states.Add(firstKey, inner);
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Hands the "theme" value (a built-in theme's name or a theme object) to the sheet JSON's theme
  /// reader (ThemeSerializer.ReadTheme), which reads names by the workbook culture.
  /// </summary>
  internal class ThemeReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public ThemeReader(Worksheet2 sheet)
    {
      this.b = "theme";
      this.sheet = sheet;
      this.c = 2;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      reader.nj = this.e;
      // Moves onto the theme value so that JToken.ReadFrom starts at it.
      reader.Read();
      // JToken.ReadFrom takes the whole value, including nested objects, off the outer reader. The
      // value is then rewritten as compact JSON and replayed through a separate JsonTokenReader,
      // so ThemeSerializer.ReadTheme sees only the theme value and not the rest of the sheet.
      using (JsonTokenReader tokenReader = new JsonTokenReader(new StringReader(Newtonsoft.Json.Linq.JToken.ReadFrom(reader).ToString(Newtonsoft.Json.Formatting.None))))
      {
        tokenReader.Read();
        ThemeSerializer.ReadTheme(this.sheet, tokenReader);
      }
    }
  }

  /// <summary>
  /// Works per property through ReadProperty instead of ReadJson. colHeaderRowHeight goes to
  /// sheet.BaseRowHeight and rowHeaderColWidth to sheet.DefaultRowHeight; any other name returns
  /// without reading a value.
  /// </summary>
  internal class DefaultsReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public DefaultsReader(Worksheet2 sheet)
    {
      this.b = "defaults";
      this.sheet = sheet;
      this.c = 2;
    }

    public override void ReadProperty(JsonReader2 reader)
    {
      string name = reader.aah() as string;
      if (name == "colHeaderRowHeight")
      {
        this.sheet.BaseRowHeight = reader.aae();
      }
      else
      {
        if (!(name == "rowHeaderColWidth"))
          return;
        this.sheet.DefaultRowHeight = reader.aae();
      }
    }
  }

  /// <summary>
  /// Reads one rule object into a DateOccurringRule of type TimePeriod. The rule is kept only when
  /// a type, a ranges array and included styles are all present. Its style is parsed into a
  /// CellFormat4 now but stored in a.ca, and ApplyRuleStyles turns it into a style id later.
  /// </summary>
  internal class DateOccurringRulesReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public DateOccurringRulesReader(Worksheet2 sheet)
    {
      this.b = "dateOccurringRules";
      this.sheet = sheet;
      this.c = 2;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      DateOccurringRule rule = new DateOccurringRule();
      rule.r = ConditionalRuleType.TimePeriod;
      CellFormat4 format = (CellFormat4) null;
      reader.nj = this.e;
      // Stays null unless the JSON has a type key, and a rule without one is dropped after the
      // loop.
      int? type = new int?();
      while (reader.aab())
      {
        // The loop ends only at an EndArray whose depth equals c; EndObject tokens do not stop it.
        if (reader.aaj() == JsonToken2.EndArray && this.c == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName)
        {
          string name = reader.aah() as string;
          // No action is taken for ruleType; the rule's kind is set later from the type key
          // through SetRuleType.
          if (!(name == "ruleType"))
          {
            if (name == "ranges")
            {
              reader.aab();
              int depth = reader.aaa();
              if (reader.aaj() == JsonToken2.StartArray)
              {
                CellRangeList ranges = new CellRangeList();
                while (reader.aab())
                {
                  if (reader.aaj() == JsonToken2.EndArray && reader.aaa() == depth)
                  {
                    break;
                  }
                  if (reader.aaj() == JsonToken2.StartObject)
                  {
                    CellRange5? range = JsonHelper.ReadRange(reader);
                    if (range.HasValue)
                      ranges.Add(range.Value);
                  }
                }
                // Set only when ranges is an array, even an empty one. A ranges value of any other
                // kind leaves Context null, and the rule is then dropped.
                rule.Context = ranges;
              }
            }
            else if (name == "style")
            {
              reader.aab();
              if (reader.aaj() == JsonToken2.StartObject)
              {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                JsonHelper.ReadObject(dictionary, reader);
                format = new CellFormat4();
                // The style object is applied as an ordinary cell format with an empty default
                // range before PrepareRuleStyle is called on it.
                SheetSerializer.ApplyCellFormat(this.sheet, format, dictionary, default(CellRange5));
                ConditionalFormatReader.PrepareRuleStyle(format);
              }
            }
            else if (name == "type")
              type = new int?(reader.aad());
            else if (name == "priority")
              ((ConditionalFormat2) rule).a = reader.aad();
            else if (name == "stopIfTrue")
              rule.t = reader.aac();
          }
        }
      }
      reader.nj = true;
      // Tested after the whole object is read, so key order in the JSON does not matter. With
      // styles excluded the rule is parsed and then discarded.
      if (!type.HasValue || rule.Context == null || !this.a.bs.IncludeStyles)
        return;
      ConditionalFormatReader.SetRuleType((ConditionalFormat2) rule, type.Value);
      // Only the rule and its format are paired here. ApplyRuleStyles has to run afterwards to
      // give the rule its style id in s.
      if (format != null)
        this.a.ca.Add(rule, format);
      this.sheet.PivotTables.bv.Add((ConditionalFormat2) rule);
    }

    /// <summary>
    /// Second pass over the rule and format pairs gathered in options.ca while reading. Each format
    /// is passed to document.Events.sr.aow and the result is stored in the rule's s; pairs with a
    /// null key or value are skipped.
    /// </summary>
    public static void ApplyRuleStyles(SpreadsheetDocument document, LoadOptions options)
    {
      foreach (KeyValuePair<DateOccurringRule, CellFormat4> keyValuePair in options.ca)
      {
        if (keyValuePair.Key != null && keyValuePair.Value != null)
        {
          DateOccurringRule rule = keyValuePair.Key;
          CellFormat4 format = keyValuePair.Value;
          rule.s = document.Events.sr.aow(format);
        }
      }
    }
  }

  /// <summary>
  /// Reads an array of sparkline rule objects into SparklineOptions. Each rule that has a ranges
  /// list is added to sheet.PivotTables.bv, the same list the date-occurring and state rules fill.
  /// </summary>
  internal class SparklineRulesReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public SparklineRulesReader(Worksheet2 sheet)
    {
      this.b = "sparklineRules";
      this.c = 2;
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndArray && reader.aaa() == this.c)
        {
          break;
        }
        if (reader.aaj() == JsonToken2.StartObject)
        {
          SparklineOptions rule = SparklineRulesReader.ReadRule(reader);
          // A rule with no ranges array leaves bu null and is read but not added; an empty array
          // still counts.
          if ((rule != null ? rule.bu : (CellRangeList) null) != null)
            this.sheet.PivotTables.bv.Add((ConditionalFormat2) rule);
        }
      }
    }

    private static SparklineOptions ReadRule(JsonReader2 reader)
    {
      SparklineOptions rule = new SparklineOptions();
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth)
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName)
        {
          string name = reader.aai();
          switch (name)
          {
            case "ruleType":
              // The ruleType integer is read and discarded, because the object built here is a
              // SparklineOptions whatever the value.
              reader.aad();
              continue;
            case "ranges":
              reader.aab();
              int rangesDepth = reader.aaa();
              if (reader.aaj() != JsonToken2.StartArray)
                continue;
              CellRangeList ranges = new CellRangeList();
              while (reader.aab())
              {
                if (reader.aaj() == JsonToken2.EndArray && reader.aaa() == rangesDepth)
                {
                  break;
                }
                if (reader.aaj() == JsonToken2.StartObject)
                {
                  CellRange5? range = JsonHelper.ReadRange(reader);
                  if (range.HasValue)
                  {
                    ranges.Add(range.Value);
                  }
                }
              }
              rule.bu = ranges;
              continue;
            case "sparklineType":
              // sparklineType is stored as a string in DataRange. sparklineOptions is stored in
              // LocationRange as the text that JsonHelper.ReadValueText returns.
              rule.DataRange = reader.aaf();
              continue;
            case "sparklineOptions":
              rule.LocationRange = JsonHelper.ReadValueText(reader);
              continue;
            case "showSparklineOnly":
              rule.ShowHidden = reader.aac();
              continue;
            case "priority":
              ((ConditionalFormat2) rule).Priority = reader.aad();
              continue;
            default:
              continue;
          }
        }
      }
      return rule;
    }
  }

  /// <summary>
  /// Reads the autoMergeRangeInfos entries into DrawingAnchor objects and registers each one
  /// through sheet.ChartObjects.ar_.AddInfo. Other keys of the autoMerge object are ignored.
  /// </summary>
  internal class AutoMergeReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public AutoMergeReader(Worksheet2 sheet)
    {
      this.b = "autoMerge";
      this.sheet = sheet;
      this.c = 2;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      reader.nj = this.e;
      while (reader.aab())
      {
        // The loop ends only at an EndObject whose depth equals c.
        if (reader.aaj() == JsonToken2.EndObject && this.c == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName && (reader.aah() as string) == "autoMergeRangeInfos")
          this.ReadRangeInfos(reader);
      }
    }

    private void ReadRangeInfos(JsonReader2 reader)
    {
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
          break;
        if (reader.aaj() == JsonToken2.StartObject)
        {
          // Each info object yields one anchor, which is registered even when no range was read
          // and so keeps its default Range.
          DrawingAnchor anchor = new DrawingAnchor();
          while (reader.aab())
          {
            // Checked against depth + 1, one level below the depth taken at the array, so a close
            // token nested deeper does not end this element.
            if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
              break;
            if (reader.aaj() == JsonToken2.PropertyName)
            {
              switch (reader.aai())
              {
                case "range":
                  CellRange5? range = this.ReadRange(reader);
                  if (!range.HasValue)
                    continue;
                  anchor.Range = range.Value;
                  continue;
                case "direction":
                  // The integers are cast straight to the enum types, so a value outside the
                  // defined members is stored as it is.
                  anchor.Axis = (PivotAxis) Convert.ToInt32(reader.aad());
                  continue;
                case "mode":
                  anchor.Protection = (ProtectionLevel) Convert.ToInt32(reader.aad());
                  continue;
                case "sheetArea":
                  anchor.Region = (PaneRegion2) Convert.ToInt32(reader.aad());
                  continue;
                case "selectionMode":
                  anchor.Source = (CellSourceType) Convert.ToInt32(reader.aad());
                  continue;
                default:
                  continue;
              }
            }
          }
          this.sheet.ChartObjects.ar_.AddInfo((IPivotCellInfo) anchor);
        }
      }
    }

    /// <summary>
    /// Stops at the first EndObject it meets. Missing keys stay -1, while an explicit null row or
    /// col becomes 0, and the result is passed through Normalize. For example,
    /// {"row":null,"col":2,"rowCount":3} gives row 0, column 2, rowCount 3 and columnCount -1
    /// before Normalize.
    /// </summary>
    private CellRange5? ReadRange(JsonReader2 reader)
    {
      int row = -1;
      int column = -1;
      int rowCount = -1;
      int columnCount = -1;
      while (reader.aab() && reader.aaj() != JsonToken2.EndObject)
      {
        if (reader.aaj() == JsonToken2.PropertyName)
        {
          switch (reader.aah() as string)
          {
            case "row":
              reader.aab();
              if (reader.aah() != null)
              {
                row = Convert.ToInt32(reader.aah(), FormatContext.e);
                continue;
              }
              else
              {
                row = 0;
                continue;
              }
            case "col":
              reader.aab();
              if (reader.aah() != null)
              {
                column = Convert.ToInt32(reader.aah(), FormatContext.e);
                continue;
              }
              else
              {
                column = 0;
                continue;
              }
            case "rowCount":
              reader.aab();
              rowCount = Convert.ToInt32(reader.aah(), FormatContext.e);
              continue;
            case "colCount":
              reader.aab();
              columnCount = Convert.ToInt32(reader.aah(), FormatContext.e);
              continue;
            default:
              continue;
          }
        }
      }
      CellRange5 result = new CellRange5(row, column, rowCount, columnCount);
      result.Normalize();
      return new CellRange5?(result);
    }
  }

  /// <summary>
  /// Reads only snapMode, storing its integer in sheet.IntOption7, and skips every other key.
  /// </summary>
  internal class ShapeCollectionOptionReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public ShapeCollectionOptionReader(Worksheet2 sheet)
    {
      this.b = "shapeCollectionOption";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      reader.nj = this.e;
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName && reader.aai() == "snapMode")
        {
          this.sheet.IntOption7 = new int?(reader.aad());
        }
      }
    }
  }

  /// <summary>
  /// Writes and reads the stateRules array. Writing covers the ColorScaleSettings entries of
  /// sheet.PivotTables.bv. Reading gathers each object into a property dictionary, builds a
  /// ColorScaleSettings for ruleType 14 or 15, and adds the rules to the sheet in priority order.
  /// </summary>
  internal class StateRulesSerializer
  {
    private const string StateRulesProperty = "stateRules";
    private const string RuleTypeProperty = "ruleType";
    private const string RangesProperty = "ranges";
    private const string StopIfTrueProperty = "stopIfTrue";
    private const string PriorityProperty = "priority";
    private const string StateProperty = "state";

    internal static void WriteStateRules(Worksheet2 sheet, JsonWriterBase writer)
    {
      writer.WritePropertyName2("stateRules");
      writer.BeginArray();
      foreach (ConditionalFormat2 rule in sheet.PivotTables.bv)
      {
        // Rules of other kinds in the shared list are not written here.
        if (rule is ColorScaleSettings)
          StateRulesSerializer.WriteRule(sheet, rule, writer);
      }
      writer.EndArray();
    }

    internal static void WriteRule(Worksheet2 sheet, ConditionalFormat2 rule, JsonWriterBase writer)
    {
      writer.BeginObject();
      // pivot is written only when true, and CreateRule reads it back only when the key is
      // present.
      if (rule.y)
        writer.WriteBoolProperty("pivot", true);
      writer.WritePropertyName2("ranges");
      writer.BeginArray();
      foreach (CellRange5 range in rule.bu)
        JsonHelper.am(range, writer);
      writer.EndArray();
      writer.WritePropertyName2("stopIfTrue");
      writer.WriteBool(rule.t);
      writer.WritePropertyName2("priority");
      writer.WriteInt(rule.a);
      // A style object is written only for a non-negative s. The font of the cell at the first
      // range's Row and Column is passed to WriteStyle as the base font.
      if (rule.s >= 0)
      {
        writer.WritePropertyName2("style");
        FontInfo2 font = (FontInfo2) null;
        if (rule.bu.Count > 0)
          font = sheet.GetCellFormat(rule.bu[0].Row, rule.bu[0].Column).Font;
        StateRulesSerializer.WriteStyle(sheet.Book, rule.s, writer, font);
      }
      // Only row and column state rules get ruleType, state and per-index styles.
      switch (rule.r)
      {
        case ConditionalRuleType.RowStateRule:
        case ConditionalRuleType.ColumnStateRule:
          StateRulesSerializer.WriteStateProperties(sheet, rule as ColorScaleSettings, writer);
          break;
      }
      writer.EndObject();
    }

    /// <summary>
    /// Writes the CellFormat4 for a style id as a JSON style object. Only the parts whose bit is
    /// set in appliedFlags and whose value is not null are included: font and foreColor, fill as
    /// backColor, formatter, borders and alignment.
    /// </summary>
    internal static void WriteStyle(SpreadsheetDocument document, int styleId, JsonWriterBase writer, FontInfo2 baseFont = null)
    {
      writer.BeginObject();
      CellFormat4 format = document.Events.sr.apn(styleId);
      // For an unknown id an empty object is written.
      if (format == null)
      {
        writer.EndObject();
        return;
      }
      if ((format.appliedFlags & StyleParts.Font) == StyleParts.Font && format.Font != null)
      {
        JsonHelper.WriteFont(document.Events.sr, format.Font, writer, true, true, baseFont, false);
        // foreColor is written only when the font's ncr has the Color bit, apart from the other
        // font properties.
        if ((format.Font.ncr & FontProperties.Color) == FontProperties.Color)
          ColorWriter.WriteColor(document, "foreColor", format.Font.ncs, writer, false, false, true);
      }
      if ((format.appliedFlags & StyleParts.Fill) == StyleParts.Fill && format.Fill != null)
      {
        if (format.Fill is PatternFill)
        {
          PatternFill fill = format.Fill as PatternFill;
          if (fill != null && fill.IsUserSet)
          {
            // When the pattern type bit is set, None writes an empty backColor string, Solid
            // writes ncl as a plain backColor, and any other pattern writes an object with type,
            // backgroundColor from ncl and patternColor from nck. Without that bit, the Background
            // bit writes ncl and, failing that, the Foreground bit writes nck.
            if ((fill.nci & FillParts.PatterType) == FillParts.PatterType)
            {
              if (fill.ncj == PatternType2.None)
                writer.WriteStringProperty("backColor", "");
              else if (fill.ncj == PatternType2.Solid)
              {
                ColorWriter.WriteColor(document, "backColor", fill.ncl, writer, false, true, true);
              }
              else
              {
                writer.WritePropertyName2("backColor");
                writer.BeginObject();
                writer.WriteIntProperty("type", Convert.ToInt32((object) StyleConverter3.ToPattern(fill.ncj)));
                ColorWriter.WriteColor(document, "backgroundColor", fill.ncl, writer, false, true, false);
                ColorWriter.WriteColor(document, "patternColor", fill.nck, writer, false, true, false);
                writer.EndObject();
              }
            }
            else if ((fill.nci & FillParts.Background) == FillParts.Background)
              ColorWriter.WriteColor(document, "backColor", fill.ncl, writer, false, true, true);
            else if ((fill.nci & FillParts.Foreground) == FillParts.Foreground)
              ColorWriter.WriteColor(document, "backColor", fill.nck, writer, false, true, true);
          }
        }
        else if (format.Fill is GradientFill3)
          JsonHelper.WriteFill(document, format.Fill, writer);
      }
      if ((format.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode && format.FormatCode != null)
        writer.WriteStringProperty("formatter", format.FormatCode);
      if ((format.appliedFlags & StyleParts.Border) == StyleParts.Border && format.Border != null)
        JsonHelper.WriteBorders(document, format.Border, writer);
      if ((format.appliedFlags & StyleParts.Alignment) == StyleParts.Alignment && format.Alignment != null)
        JsonHelper.WriteAlignment(format.Alignment, writer);
      writer.EndObject();
    }

    /// <summary>
    /// Writes ruleType 14 for RowStateRule and 15 for anything else, then state as the integer
    /// value of Palette. A style array is written only when s is negative and ColorIndexes is not
    /// empty, so a rule never gets both a single style and a style array. Entry i takes its base
    /// font from range i when that range exists; with three color indexes and one range, only the
    /// first style gets a base font.
    /// </summary>
    private static void WriteStateProperties(Worksheet2 sheet, ColorScaleSettings rule, JsonWriterBase writer)
    {
      writer.WritePropertyName2("ruleType");
      if (rule.r == ConditionalRuleType.RowStateRule)
        writer.WriteInt(14);
      else
        writer.WriteInt(15);
      writer.WritePropertyName2("state");
      writer.WriteInt(Convert.ToInt32((object) rule.Palette));
      if (rule.s >= 0 || rule.ColorIndexes.Count <= 0)
        return;
      writer.WritePropertyName2("style");
      writer.BeginArray();
      for (int index = 0; index < rule.ColorIndexes.Count; ++index)
      {
        FontInfo2 font = (FontInfo2) null;
        int styleId = rule.ColorIndexes[index];
        if (rule.bu.Count > index)
          font = sheet.GetCellFormat(rule.bu[index].Row, rule.bu[index].Column).Font;
        StateRulesSerializer.WriteStyle(sheet.Book, styleId, writer, font);
      }
      writer.EndArray();
    }

    /// <summary>
    /// When skip is set, every rule is still parsed, so the array is read through to its end, but
    /// nothing is added to the sheet.
    /// </summary>
    internal static void ReadRules(Worksheet2 sheet, JsonReader2 reader, bool skip)
    {
      Dictionary<string, object> properties = new Dictionary<string, object>();
      List<Tuple<int, ConditionalFormat2>> rules = new List<Tuple<int, ConditionalFormat2>>();
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.StartObject)
        {
          int itemDepth = reader.aaa();
          // One dictionary is reused for every rule object, and it is cleared first so keys do not
          // carry over from the previous rule.
          properties.Clear();
          while (reader.aab())
          {
            if (reader.aaj() == JsonToken2.EndObject && itemDepth == reader.aaa())
              break;
            StateRulesSerializer.ReadRuleProperty(properties, reader);
          }
          // A ruleType other than 14 or 15 yields null, and that rule is dropped.
          ConditionalFormat2 rule = StateRulesSerializer.CreateRule(sheet, properties, reader);
          if (rule != null)
          {
            object priority;
            // A rule with no priority key sorts as priority 1.
            if (!properties.TryGetValue("priority", out priority))
              priority = (object) 1;
            rules.Add(new Tuple<int, ConditionalFormat2>(Convert.ToInt32(priority), rule));
          }
        }
      }
      if (skip)
        return;
      // Sorts by ascending priority, so priorities 3, 1, 2 are added as 1, 2, 3. List.Sort is not
      // stable, so rules with equal priorities have no set order.
      rules.Sort((Comparison<Tuple<int, ConditionalFormat2>>) ((x, y) => x.Item1 - y.Item1));
      foreach (Tuple<int, ConditionalFormat2> tuple in rules)
        sheet.PivotTables.bv.Add(tuple.Item2);
    }

    /// <summary>
    /// Stores one property of a rule object under its name. An array keeps only its object
    /// elements, each read into a dictionary; an object becomes a dictionary; any other token is
    /// stored as the value aah returns. Dictionary.Add throws ArgumentException if the same name
    /// appears twice in one rule object.
    /// </summary>
    internal static void ReadRuleProperty(Dictionary<string, object> properties, JsonReader2 reader)
    {
      if (reader.aaj() != JsonToken2.PropertyName)
        return;
      string key = reader.aah() as string;
      reader.aab();
      if (reader.aaj() == JsonToken2.StartArray)
      {
        List<object> items = new List<object>();
        int depth = reader.aaa();
        while (reader.aab())
        {
          if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
            break;
          if (reader.aaj() == JsonToken2.StartObject)
          {
            Dictionary<string, object> item = new Dictionary<string, object>();
            JsonHelper.ReadObject(item, reader);
            items.Add((object) item);
          }
        }
        properties.Add(key, (object) items);
      }
      else if (reader.aaj() == JsonToken2.StartObject)
      {
        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        JsonHelper.ReadObject(dictionary, reader);
        properties.Add(key, (object) dictionary);
      }
      else
        properties.Add(key, reader.aah());
    }

    internal static ConditionalFormat2 CreateRule(Worksheet2 sheet, Dictionary<string, object> properties, JsonReader2 reader)
    {
      ConditionalFormat2 rule = (ConditionalFormat2) null;
      // ruleType must be present, because the Dictionary indexer throws KeyNotFoundException
      // otherwise.
      switch (Convert.ToInt32(properties["ruleType"]))
      {
        case 14:
        case 15:
          rule = StateRulesSerializer.CreateStateRule(sheet, properties);
          break;
      }
      if (rule != null && properties.ContainsKey("pivot"))
        rule.y = Convert.ToBoolean(properties["pivot"]);
      return rule;
    }

    /// <summary>
    /// Walks the collected properties in whatever order the dictionary yields them. Each case sets
    /// a separate member, so that order does not change the result.
    /// </summary>
    internal static ConditionalFormat2 CreateStateRule(Worksheet2 sheet, Dictionary<string, object> properties)
    {
      ColorScaleSettings rule = new ColorScaleSettings();
      foreach (KeyValuePair<string, object> property in properties)
      {
        string key = property.Key;
        switch (key)
        {
          case "ranges":
            rule.bu = StateRulesSerializer.ToRangeList(property.Value as List<object>);
            continue;
          case "style":
            // An array of styles fills ColorIndexes with one id per element, matching
            // WriteStateProperties; a single object sets s instead, matching WriteRule. Each
            // format has its font flags trimmed by ClearUnusedFontFlags before it gets an id.
            if (property.Value is List<object> styles)
            {
              int index = 0;
              while (index < styles.Count)
              {
                CellFormat4 styleFormat = new CellFormat4();
                SheetSerializer.ApplyCellFormat(sheet, styleFormat, styles[index] as Dictionary<string, object>, default(CellRange5));
                StateRulesSerializer.ClearUnusedFontFlags(styleFormat);
                rule.ColorIndexes.Add(sheet.Book.Events.sr.aow(styleFormat));
                ++index;
              }
              continue;
            }
            CellFormat4 format = new CellFormat4();
            SheetSerializer.ApplyCellFormat(sheet, format, property.Value as Dictionary<string, object>, default(CellRange5));
            StateRulesSerializer.ClearUnusedFontFlags(format);
            rule.s = sheet.Book.Events.sr.aow(format);
            continue;
          case "priority":
            ((ConditionalFormat2) rule).a = Convert.ToInt32(property.Value);
            continue;
          case "state":
            // A numeric value or numeric string is converted directly, and a null value gives 0.
            // If Convert.ToInt32 throws, as it does for a name string, the value is parsed as a
            // CellState member name; an unknown name leaves Palette unchanged.
            try
            {
              rule.Palette = (CellState) Convert.ToInt32(property.Value);
              continue;
            }
            catch
            {
              if (Enum.TryParse<CellState>(property.Value.ToString(), out var state))
                rule.Palette = state;
              continue;
            }
          case "ruleType":
            // 14 maps to RowStateRule and every other value to ColumnStateRule.
            if (Convert.ToInt32(property.Value) == 14)
            {
              rule.r = ConditionalRuleType.RowStateRule;
              continue;
            }
            rule.r = ConditionalRuleType.ColumnStateRule;
            continue;
          default:
            continue;
        }
      }
      return (ConditionalFormat2) rule;
    }

    /// <summary>
    /// Returns null for a missing list. Elements for which ReadRangeFromDictionary gives no value
    /// are skipped, so the list may be shorter than the input.
    /// </summary>
    private static CellRangeList ToRangeList(List<object> items)
    {
      CellRangeList ranges = new CellRangeList();
      if (items == null)
        return (CellRangeList) null;
      foreach (object item in items)
      {
        CellRange5? range = StyleConverter3.ReadRangeFromDictionary(item as Dictionary<string, object>);
        if (range.HasValue)
        {
          ranges.Add(range.Value);
        }
      }
      return ranges;
    }

    /// <summary>
    /// Keeps only the color, bold, italic, underline and strike bits of the font's ncr, and removes
    /// the Font part from appliedFlags when none of them remain. A font whose only set bits lie
    /// outside these five ends with ncr 0 and no Font flag, so WriteStyle writes no font for it.
    /// </summary>
    internal static void ClearUnusedFontFlags(CellFormat4 format)
    {
      if ((format.appliedFlags & StyleParts.Font) != StyleParts.Font || format.Font == null)
        return;
      format.Font.ncr &= FontProperties.Color | FontProperties.Bold | FontProperties.Italic | FontProperties.Underline | FontProperties.Strike;
      if (format.Font.ncr != 0)
        return;
      format.appliedFlags &= ~StyleParts.Font;
    }
  }

  /// <summary>
  /// Reads the colInfos array, where the position in the array is the column index. Per-column
  /// values go to several sheet collections, and sizes are gathered in an AnchorCollection that is
  /// added to sheet.Book.PendingValues under the sheet name once the array ends.
  /// </summary>
  internal class ColInfosReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;
    private AnchorCollection<double> columnSizes;

    public ColInfosReader(Worksheet2 sheet)
    {
      this.b = "colInfos";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      // A new collection is made for each call, so every colInfos read starts empty.
      this.columnSizes = new AnchorCollection<double>();
      reader.nj = this.e;
      int depth = reader.aaa();
      int index = 0;
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
        {
          break;
        }
        // Null entries still count as positions: for [null, {...}] the object applies to column 1.
        if (reader.aaj() == JsonToken2.Null)
        {
          ++index;
        }
        else
        {
          if (reader.aaj() == JsonToken2.StartObject)
            this.ReadColumn(reader, index);
          ++index;
        }
      }
      // Added after the loop, so the sizes for all columns are handed over together in one
      // collection.
      this.sheet.Book.PendingValues.Add(this.sheet.Name, this.columnSizes);
    }

    private void ReadColumn(JsonReader2 reader, int column)
    {
      int depth = reader.aaa();
      ExpressionValue info = new ExpressionValue();
      bool hasInfo = false;
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.PropertyName)
        {
          switch (reader.aah() as string)
          {
            case "colTag":
              object tag = JsonHelper.d(reader);
              this.sheet.RowOptions.g.Add(0, column, tag);
              continue;
            case "starSize":
              string starSize = reader.aaf();
              this.sheet.Columns.aq.SetValue(column, 1, starSize);
              continue;
            case "visible":
              // Only a false visible has an effect; true leaves the column as it is.
              if (reader.aac())
              {
                continue;
              }
              this.sheet.Columns.ao.p(column, 1);
              continue;
            case "resizable":
              info.l = reader.aac();
              hasInfo = true;
              continue;
            case "pageBreak":
              // pageBreak is read and discarded.
              reader.aac();
              continue;
            case "name":
              string name = reader.aaf();
              info.h = name;
              hasInfo = true;
              continue;
            case "displayName":
              string displayName = reader.aaf();
              info.i = displayName;
              hasInfo = true;
              continue;
            case "formatter":
              string formatter = reader.aaf();
              info.j = formatter;
              hasInfo = true;
              continue;
            case "width":
              reader.aab();
              // Only numeric width tokens are kept, converted with the invariant culture; other
              // token types are skipped.
              switch (reader.aaj())
              {
                case JsonToken2.Float:
                case JsonToken2.Integer:
                  double width = Convert.ToDouble(reader.aah(), (IFormatProvider) CultureInfo.InvariantCulture);
                  info.g = new double?(width);
                  hasInfo = true;
                  continue;
                default:
                  continue;
              }
            case "size":
              reader.aab();
              // A null size is ignored. A numeric size is always put into columnSizes, but it
              // marks the column info for storage only when printing is enabled.
              if (reader.aah() == null)
              {
                continue;
              }
              double size = Convert.ToDouble(reader.aah(), (IFormatProvider) CultureInfo.InvariantCulture);
              this.columnSizes.SetValue(column, 1, size, true);
              if (!this.sheet.Book.Printing.IsEnabled)
              {
                continue;
              }
              hasInfo = true;
              continue;
            case "cellType":
              // cellType sets info.k without setting hasInfo, so it is stored only when another
              // property in the same object marks the entry.
              GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle cellType = GeneratedJsonBridge.ReadModel<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle>(reader, CellTypeReader.bg);
              info.k = cellType;
              continue;
            default:
              continue;
          }
        }
      }
      // Columns with none of the marking properties add nothing to CellFormats.g.
      if (!hasInfo)
        return;
      this.sheet.CellFormats.g.Add(0, column, info);
    }
  }

  /// <summary>
  /// Reads the rowInfos array the way ColInfosReader reads columns, but only takes starSize. The
  /// position in the array, counting null entries, is the row index.
  /// </summary>
  internal class RowInfosReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public RowInfosReader(Worksheet2 sheet)
    {
      this.b = "rowInfos";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      reader.nj = this.e;
      int depth = reader.aaa();
      int index = 0;
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
        {
          break;
        }
        if (reader.aaj() == JsonToken2.Null)
        {
          ++index;
        }
        else
        {
          if (reader.aaj() == JsonToken2.StartObject)
            this.ReadRow(reader, index);
          ++index;
        }
      }
    }

    private void ReadRow(JsonReader2 reader, int row)
    {
      ISheet rows = this.sheet.Rows;
      int depth = reader.aaa();
      while (reader.aab())
      {
        if (reader.aaj() == JsonToken2.EndObject && depth == reader.aaa())
          break;
        if (reader.aaj() == JsonToken2.PropertyName && (reader.aah() as string) == "starSize")
        {
          string starSize = reader.aaf();
          // The starSize text goes to Rows.aq for one row, the same call ColInfosReader makes for
          // columns.
          rows.aq.SetValue(row, 1, starSize);
        }
      }
    }
  }

  /// <summary>
  /// Reads the defaultStyle value as text and parses it again with a separate JsonTokenReader into
  /// a StyleReference. The result is stored as ColorOverrides on the builder of the sheet's
  /// StyleContexts entry; null or empty text does nothing.
  /// </summary>
  internal class DefaultStyleReader2 : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public DefaultStyleReader2(Worksheet2 sheet)
    {
      this.b = "defaultStyle";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader)
    {
      string json = JsonHelper.ReadValueText(reader);
      if (string.IsNullOrEmpty(json))
        return;
      using (StringReader stringReader = new StringReader(json))
      {
        using (JsonTokenReader tokenReader = new JsonTokenReader((TextReader) stringReader))
        {
          StyleReference style = SheetSerializer.ReadStyle(tokenReader, new CellRange5?());
          this.a.StyleContexts.GetOrAddEntry(this.sheet.Name).Builder.ColorOverrides = style;
        }
      }
    }
  }

  /// <summary>
  /// Stores the defaultData value in sheet.TextOption10 as the text JsonHelper.ReadValueText
  /// returns, without parsing it.
  /// </summary>
  internal class DefaultDataReader : JsonConverterBase
  {
    private readonly Worksheet2 sheet;

    public DefaultDataReader(Worksheet2 sheet)
    {
      this.b = "defaultData";
      this.sheet = sheet;
    }

    public override void ReadJson(JsonReader2 reader) => this.sheet.TextOption10 = JsonHelper.ReadValueText(reader);
  }
}
