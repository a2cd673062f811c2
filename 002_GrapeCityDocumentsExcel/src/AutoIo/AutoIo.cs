/*
 * Converts timeline and timeline cache object trees to JSON, and reads timeline trees back from
 * JSON, with Newtonsoft.Json. TimelineCacheWriter and TimelineWriter walk a tree from its root
 * downward, one static method per type: each node becomes a JSON object, each list becomes an
 * array, and a property whose value is null is left out. TimelineReader reads the timeline tree in
 * the same shape. Each of its Read methods checks for the opening token, notes the reader depth,
 * steps inside, and hands the tokens to a loop that stops on the matching end token. It then
 * checks that the depth is back to the noted value. Integer fields held as ColorValue2 go out and
 * come in as either a JSON integer or a JSON string, and all text passes through StringInterner's
 * Default instance in both directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using GrapeCity.Documents.Excel.AutoIo.Timeline;
using GrapeCity.Documents.Excel.AutoIo.TimelineCache;

namespace GrapeCity.Documents.Excel.AutoIo {
  /// <summary>
  /// Write-only serializer for the timeline cache tree; nothing in this class keeps state between
  /// calls, so methods can be called in any order on any writer positioned where a value is
  /// allowed.
  /// </summary>
  internal class TimelineCacheWriter
  {
    /// <summary>
    /// Entry point. A null root writes a bare JSON null; otherwise it writes an object whose one
    /// possible key is timelineCacheDefinition. For example, a root whose definition is null comes
    /// out as {}.
    /// </summary>
    public static void WriteTimelineCacheRoot(JsonWriter writer, TimelineCacheRoot value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.TimelineCacheDefinition != null)
      {
        writer.WritePropertyName("timelineCacheDefinition");
        TimelineCacheWriter.WriteTimelineCacheDefinition(writer, value.TimelineCacheDefinition);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Keys always come out in the order name, sourceName, pivotTables, state, timelinePivotFilter,
    /// and any of them whose value is null is skipped. Each nested value is written by its own
    /// method, so the definition owns the braces and the children fill them.
    /// </summary>
    private static void WriteTimelineCacheDefinition(JsonWriter writer, TimelineCacheDefinition value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.Name != null)
      {
        writer.WritePropertyName("name");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.Name));
      }
      if (value.SourceName != null)
      {
        writer.WritePropertyName("sourceName");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.SourceName));
      }
      if (value.PivotTables != null)
      {
        writer.WritePropertyName("pivotTables");
        WritePivotTableList(writer, value.PivotTables);
      }
      if (value.State != null)
      {
        writer.WritePropertyName("state");
        WriteTimelineCacheState(writer, value.State);
      }
      if (value.TimelinePivotFilter != null)
      {
        writer.WritePropertyName("timelinePivotFilter");
        WritePivotFilter(writer, value.TimelinePivotFilter);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Pivot tables are wrapped twice: an object holding a pivotTable key whose value is the array,
    /// giving JSON such as {"pivotTable":[{"tabId":1,"name":"P"}]}.
    /// </summary>
    private static void WritePivotTableList(JsonWriter writer, PivotTableList value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.PivotTable != null)
      {
        writer.WritePropertyName("pivotTable");
        WritePivotTableRefList(writer, value.PivotTable);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// tabId goes through WriteIntegerValue, so it may come out as a number, a string or null
    /// depending on which ColorValue2 field is set.
    /// </summary>
    private static void WritePivotTableRef(JsonWriter writer, PivotTableRef value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.TabId != null)
      {
        writer.WritePropertyName("tabId");
        WriteIntegerValue(writer, value.TabId);
      }
      if (value.Name != null)
      {
        writer.WritePropertyName("name");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.Name));
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// The three version and id fields use the integer-or-string writer, the two flags are written
    /// as text, and selection and bounds share WriteTimePeriod, so both always have the same
    /// startDate/endDate shape.
    /// </summary>
    private static void WriteTimelineCacheState(JsonWriter writer, TimelineCacheState value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.MinimalRefreshVersion != null)
      {
        writer.WritePropertyName("minimalRefreshVersion");
        WriteIntegerValue(writer, value.MinimalRefreshVersion);
      }
      if (value.LastRefreshVersion != null)
      {
        writer.WritePropertyName("lastRefreshVersion");
        WriteIntegerValue(writer, value.LastRefreshVersion);
      }
      if (value.PivotCacheId != null)
      {
        writer.WritePropertyName("pivotCacheId");
        WriteIntegerValue(writer, value.PivotCacheId);
      }
      if (value.SingleRangeFilterState != null)
      {
        writer.WritePropertyName("singleRangeFilterState");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.SingleRangeFilterState));
      }
      if (value.FilterType != null)
      {
        writer.WritePropertyName("filterType");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.FilterType));
      }
      if (value.Selection != null)
      {
        writer.WritePropertyName("selection");
        WriteTimePeriod(writer, value.Selection);
      }
      if (value.Bounds != null)
      {
        writer.WritePropertyName("bounds");
        WriteTimePeriod(writer, value.Bounds);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Dates are written as the strings held on the object; nothing here parses or formats them.
    /// </summary>
    private static void WriteTimePeriod(JsonWriter writer, TimePeriod2 value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.StartDate != null)
      {
        writer.WritePropertyName("startDate");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.StartDate));
      }
      if (value.EndDate != null)
      {
        writer.WritePropertyName("endDate");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.EndDate));
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// useWholeDay is text, while fld and id use the integer-or-string writer; the nested
    /// autoFilter is written only when present.
    /// </summary>
    private static void WritePivotFilter(JsonWriter writer, PivotFilter value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.UseWholeDay != null)
      {
        writer.WritePropertyName("useWholeDay");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.UseWholeDay));
      }
      if (value.Fld != null)
      {
        writer.WritePropertyName("fld");
        WriteIntegerValue(writer, value.Fld);
      }
      if (value.Id != null)
      {
        writer.WritePropertyName("id");
        WriteIntegerValue(writer, value.Id);
      }
      if (value.AutoFilter != null)
      {
        writer.WritePropertyName("autoFilter");
        WriteAutoFilter(writer, value.AutoFilter);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Only the ref text and one filterColumn object are written; the filter column holds the
    /// actual conditions.
    /// </summary>
    private static void WriteAutoFilter(JsonWriter writer, TimelineCache.AutoFilter value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.Ref != null)
      {
        writer.WritePropertyName("ref");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.Ref));
      }
      if (value.FilterColumn != null)
      {
        writer.WritePropertyName("filterColumn");
        WriteFilterColumn(writer, value.FilterColumn);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// A filter column may carry both a dynamicFilter and a customFilters object, and each one is
    /// written when it is non-null; nothing here requires exactly one.
    /// </summary>
    private static void WriteFilterColumn(JsonWriter writer, TimelineCache.FilterColumn value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.ColId != null)
      {
        writer.WritePropertyName("colId");
        WriteIntegerValue(writer, value.ColId);
      }
      if (value.DynamicFilter != null)
      {
        writer.WritePropertyName("dynamicFilter");
        WriteDynamicFilter(writer, value.DynamicFilter);
      }
      if (value.CustomFilters != null)
      {
        writer.WritePropertyName("customFilters");
        WriteCustomFilters(writer, value.CustomFilters);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// val and maxVal both go through WriteIntegerValue, while type stays text.
    /// </summary>
    private static void WriteDynamicFilter(JsonWriter writer, TimelineCache.DynamicFilter value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.Type != null)
      {
        writer.WritePropertyName("type");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.Type));
      }
      if (value.Val != null)
      {
        writer.WritePropertyName("val");
        WriteIntegerValue(writer, value.Val);
      }
      if (value.MaxVal != null)
      {
        writer.WritePropertyName("maxVal");
        WriteIntegerValue(writer, value.MaxVal);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// The and flag is written as text, then the list of conditions under customFilter.
    /// </summary>
    private static void WriteCustomFilters(JsonWriter writer, CustomFilters value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.And != null)
      {
        writer.WritePropertyName("and");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.And));
      }
      if (value.CustomFilter != null)
      {
        writer.WritePropertyName("customFilter");
        WriteCustomFilterList(writer, value.CustomFilter);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Each condition writes val as integer-or-string and operator as text.
    /// </summary>
    private static void WriteCustomFilter(JsonWriter writer, TimelineCache.CustomFilter value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.Val != null)
      {
        writer.WritePropertyName("val");
        WriteIntegerValue(writer, value.Val);
      }
      if (value.Operator != null)
      {
        writer.WritePropertyName("operator");
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.Operator));
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// A null entry inside the list reaches WritePivotTableRef, which writes JSON null for it, so
    /// the array keeps one element per list entry: a list of [ref, null] becomes [{...}, null].
    /// </summary>
    private static void WritePivotTableRefList(JsonWriter writer, IReadOnlyList<PivotTableRef> value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartArray();
      foreach (PivotTableRef item in value)
        WritePivotTableRef(writer, item);
      writer.WriteEndArray();
    }

    /// <summary>
    /// As with the pivot table list, a null condition in the list becomes a null array element
    /// rather than being dropped.
    /// </summary>
    private static void WriteCustomFilterList(JsonWriter writer, IReadOnlyList<TimelineCache.CustomFilter> value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartArray();
      foreach (TimelineCache.CustomFilter item in value)
        WriteCustomFilter(writer, item);
      writer.WriteEndArray();
    }

    /// <summary>
    /// The integer form wins over the string form. With IntegerValue 5 and StringValue "x", this
    /// writes 5; with only StringValue "x", it writes "x"; with neither, it writes null. Callers
    /// write the property name first, so that last case yields a key with a null value.
    /// </summary>
    private static void WriteIntegerValue(JsonWriter writer, ColorValue2 value)
    {
      if (value == null)
      {
        writer.WriteNull();
      }
      else
      {
        System.Int64? integerValue = value.IntegerValue;
        if (integerValue.HasValue)
          writer.WriteValue(value.IntegerValue);
        else if (value.StringValue != null)
          writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.StringValue));
        else
          writer.WriteNull();
      }
    }
  }

  /// <summary>
  /// Reads the timeline tree from a JsonReader. Each object reader leaves the reader on that
  /// object's EndObject token, so the caller's next Read moves past it. Problems that are not fatal
  /// go to the ReaderContext; truncation and lost position throw.
  /// </summary>
  internal class TimelineReader
  {
    /// <summary>
    /// Entry point. The reader may be fresh (token None) or already on the root's StartObject. Any
    /// other token is reported and null is returned without reading further.
    /// </summary>
    public static TimelineCollection ReadTimelineRoot(JsonReader reader, ReaderContext context)
    {
      // A reader that has not read anything yet reports None, so one Read puts it on the first
      // token.
      if (reader.TokenType == JsonToken.None)
      {
        reader.Read();
      }
      if (reader.TokenType != JsonToken.StartObject)
      {
        context.ReportUnexpectedToken("SjsCtTimelineRoot", ReaderContext.ExpectedToken.StartObject, reader);
        return null;
      }
      TimelineCollection result = new TimelineCollection();
      // Noted depth of the StartObject, compared later with the depth of the matching EndObject,
      // which is the same for a well-formed object.
      int depth = reader.Depth;
      // Steps onto the first property name, or straight onto EndObject for an empty object {}.
      if (!reader.Read())
        throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
      TimelineReader.ReadTimelineCollectionProperties(reader, result, context);
      // A different depth means the properties loop stopped inside a nested value or left the
      // object, so the result cannot be relied on.
      if (reader.Depth != depth)
        throw context.CreateReadException("Error reading from JsonReader. The reader is at unexpected position.");
      return result;
    }

    /// <summary>
    /// Loop contract: each case leaves the reader on the last token of the property's value. The
    /// continue statements jump to the while condition, whose Read moves to the next property name
    /// or to EndObject. If Read returns false the loop simply ends, and the caller's depth check
    /// decides.
    /// </summary>
    private static void ReadTimelineCollectionProperties(JsonReader reader, TimelineCollection target, ReaderContext context)
    {
      do
      {
        switch (reader.TokenType)
        {
          case JsonToken.PropertyName:
            string str = (string) reader.Value;
            if (str == "timelines")
            {
              if (!reader.Read())
                throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
              // An explicit JSON null sets the field to null. An absent key leaves whatever the
              // new TimelineCollection started with.
              if (reader.TokenType == JsonToken.Null)
              {
                target.Timelines = null;
                continue;
              }
              target.Timelines = TimelineReader.ReadTimelineContainer(reader, context);
              continue;
            }
            // Unknown keys are left to the context, including how their values are passed over.
            context.HandleUnknownProperty("SjsCtTimelineRoot", str, reader);
            continue;
          case JsonToken.EndObject:
            return;
          // Inside an object only property names and the closing brace are valid positions here;
          // anything else throws.
          default:
            throw context.CreateReadException("Unexpected token while loading JObject. The reader is at unexpected position.");
        }
      }
      while (reader.Read());
    }

    /// <summary>
    /// Same pattern as ReadTimelineRoot: report and return null when not on an object, otherwise
    /// read properties and verify the depth.
    /// </summary>
    private static TimelineContainer ReadTimelineContainer(JsonReader reader, ReaderContext context)
    {
      if (reader.TokenType == JsonToken.None)
      {
        reader.Read();
      }
      if (reader.TokenType != JsonToken.StartObject)
      {
        context.ReportUnexpectedToken("SjsCtTimelines", ReaderContext.ExpectedToken.StartObject, reader);
        return null;
      }
      TimelineContainer result = new TimelineContainer();
      int depth = reader.Depth;
      if (!reader.Read())
        throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
      TimelineReader.ReadTimelineContainerProperties(reader, result, context);
      if (reader.Depth != depth)
        throw context.CreateReadException("Error reading from JsonReader. The reader is at unexpected position.");
      return result;
    }

    /// <summary>
    /// Recognises only the timeline key, whose value must be an array read by ReadTimelineItemList;
    /// a JSON null sets the list to null.
    /// </summary>
    private static void ReadTimelineContainerProperties(JsonReader reader, TimelineContainer target, ReaderContext context)
    {
      do
      {
        switch (reader.TokenType)
        {
          case JsonToken.PropertyName:
            string str = (string) reader.Value;
            if (str == "timeline")
            {
              if (!reader.Read())
                throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
              if (reader.TokenType == JsonToken.Null)
              {
                target.Timeline = null;
                continue;
              }
              target.Timeline = TimelineReader.ReadTimelineItemList(reader, context);
              continue;
            }
            context.HandleUnknownProperty("SjsCtTimelines", str, reader);
            continue;
          case JsonToken.EndObject:
            return;
          default:
            throw context.CreateReadException("Unexpected token while loading JObject. The reader is at unexpected position.");
        }
      }
      while (reader.Read());
    }

    /// <summary>
    /// Reads one timeline object; the same depth check guards against the item loop stopping
    /// anywhere but its own EndObject.
    /// </summary>
    private static TimelineItem ReadTimelineItem(JsonReader reader, ReaderContext context)
    {
      if (reader.TokenType == JsonToken.None)
      {
        reader.Read();
      }
      if (reader.TokenType != JsonToken.StartObject)
      {
        context.ReportUnexpectedToken("SjsCtTimeline", ReaderContext.ExpectedToken.StartObject, reader);
        return null;
      }
      TimelineItem result = new TimelineItem();
      int depth = reader.Depth;
      if (!reader.Read())
        throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
      TimelineReader.ReadTimelineItemProperties(reader, result, context);
      if (reader.Depth != depth)
        throw context.CreateReadException("Error reading from JsonReader. The reader is at unexpected position.");
      return result;
    }

    /// <summary>
    /// Moves onto the value token. Null gives true with null text, so the caller stores null. An
    /// object or array is reported and gives false, leaving the target property unchanged. Any
    /// other scalar is turned into text by Convert.ToString, so 5 becomes "5" and true becomes
    /// "True".
    /// </summary>
    private static bool TryReadText(JsonReader reader, ReaderContext context, string propertyName, out string text)
    {
      text = null;
      if (!reader.Read())
        throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
      if (reader.TokenType == JsonToken.Null)
        return true;
      if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
      {
        context.ReportUnexpectedToken("SjsCtTimeline", propertyName, reader);
        return false;
      }
      text = StringInterner<string, string, ConverterContext>.Default.FromJson(Convert.ToString(reader.Value));
      return true;
    }

    /// <summary>
    /// Moves onto the value token. The shown code only returns true or throws, so the caller always
    /// assigns. A JSON null yields a null ColorValue2; any other token is classified by
    /// ReadIntegerValue.
    /// </summary>
    private static bool TryReadInteger(JsonReader reader, ReaderContext context, out ColorValue2 value)
    {
      value = null;
      if (!reader.Read())
        throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
      if (reader.TokenType != JsonToken.Null)
        value = TimelineReader.ReadIntegerValue(reader, context);
      return true;
    }

    /// <summary>
    /// Keys may arrive in any order, and a repeated key overwrites the earlier value. The inner
    /// break only leaves the key switch; the outer break then leaves the token switch, and the
    /// loop's Read advances past the value.
    /// </summary>
    private static void ReadTimelineItemProperties(JsonReader reader, TimelineItem target, ReaderContext context)
    {
      do
      {
        switch (reader.TokenType)
        {
          case JsonToken.PropertyName:
            string str = (string) reader.Value;
            string text;
            ColorValue2 number;
            switch (str)
            {
              case "name":
                if (TryReadText(reader, context, str, out text))
                  target.Name = text;
                break;
              case "cache":
                if (TryReadText(reader, context, str, out text))
                  target.Cache = text;
                break;
              case "caption":
                if (TryReadText(reader, context, str, out text))
                  target.Caption = text;
                break;
              case "showCaption":
                if (TryReadText(reader, context, str, out text))
                  target.ShowCaption = text;
                break;
              case "showHeader":
                if (TryReadText(reader, context, str, out text))
                  target.ShowHeader = text;
                break;
              case "showSelectionLabel":
                if (TryReadText(reader, context, str, out text))
                  target.ShowSelectionLabel = text;
                break;
              case "showTimeLevel":
                if (TryReadText(reader, context, str, out text))
                  target.ShowTimeLevel = text;
                break;
              case "showHorizontalScrollbar":
                if (TryReadText(reader, context, str, out text))
                  target.ShowHorizontalScrollbar = text;
                break;
              case "level":
                if (TryReadInteger(reader, context, out number))
                  target.Level = number;
                break;
              case "selectionLevel":
                if (TryReadInteger(reader, context, out number))
                  target.SelectionLevel = number;
                break;
              case "style":
                if (TryReadText(reader, context, str, out text))
                  target.Style = text;
                break;
              case "lockedPosition":
                if (TryReadText(reader, context, str, out text))
                  target.LockedPosition = text;
                break;
              case "scrollPosition":
                if (TryReadText(reader, context, str, out text))
                  target.ScrollPosition = text;
                break;
              default:
                context.HandleUnknownProperty("SjsCtTimeline", str, reader);
                break;
            }
            break;
          case JsonToken.EndObject:
            return;
          default:
            throw context.CreateReadException("Unexpected token while loading JObject. The reader is at unexpected position.");
        }
      }
      while (reader.Read());
    }

    /// <summary>
    /// Unlike the object readers, a fresh reader whose first Read fails throws here instead of
    /// falling through to the token check.
    /// </summary>
    private static IReadOnlyList<TimelineItem> ReadTimelineItemList(JsonReader reader, ReaderContext context)
    {
      if (reader.TokenType == JsonToken.None && !reader.Read())
        throw context.CreateReadException("Error reading JArray from JsonReader. File was truncated.");
      if (reader.TokenType != JsonToken.StartArray)
      {
        context.ReportUnexpectedToken("IReadOnlyListOfSjsCtTimeline", ReaderContext.ExpectedToken.StartArray, reader);
        return null;
      }
      List<TimelineItem> result = new List<TimelineItem>();
      int depth = reader.Depth;
      if (!reader.Read())
        throw context.CreateReadException("Error reading from JsonReader. File was truncated.");
      TimelineReader.ReadTimelineItemListElements(reader, result, context);
      if (reader.Depth != depth)
        throw context.CreateReadException("Error reading from JsonReader. The reader is at unexpected position.");
      return result;
    }

    /// <summary>
    /// Adds one entry per array element. Objects are read fully, nulls are added as null, and any
    /// other token is reported and also added as null. So [{...}, null, 7] gives three entries, the
    /// last two null. ReadTimelineItem stops on the item's EndObject, so the while Read reaches the
    /// next element.
    /// </summary>
    private static void ReadTimelineItemListElements(JsonReader reader, List<TimelineItem> target, ReaderContext context)
    {
      do
      {
        TimelineItem item;
        switch (reader.TokenType)
        {
          case JsonToken.StartObject:
            item = TimelineReader.ReadTimelineItem(reader, context);
            break;
          case JsonToken.Null:
            item = null;
            break;
          case JsonToken.EndArray:
            return;
          default:
            context.ReportUnexpectedToken("IReadOnlyListOfSjsCtTimeline", ReaderContext.ExpectedToken.ArrayItem, reader);
            item = null;
            break;
        }
        target.Add(item);
      }
      while (reader.Read());
    }

    /// <summary>
    /// Classifies the current token without moving past it. It always returns a new ColorValue2,
    /// never null, even when the token is reported as unexpected.
    /// </summary>
    private static ColorValue2 ReadIntegerValue(JsonReader reader, ReaderContext context)
    {
      if (reader.TokenType == JsonToken.None)
      {
        reader.Read();
      }
      int depth = reader.Depth;
      ColorValue2 value = new ColorValue2();
      switch (reader.TokenType)
      {
        case JsonToken.Integer:
          // An Integer token sets only IntegerValue, and a String token sets only StringValue, so
          // a value read here never has both set. For example, 3 gives IntegerValue 3, while "3"
          // gives StringValue "3".
          value.IntegerValue = new Int64?(Convert.ToInt64(reader.Value));
          break;
        case JsonToken.String:
          value.StringValue = StringInterner<string, string, ConverterContext>.Default.FromJson(Convert.ToString(reader.Value));
          break;
        case JsonToken.Null:
          break;
        // Tokens such as a Float or Boolean are reported and leave both fields unset, and the
        // writers then output such a value as null.
        default:
          context.ReportUnexpectedToken("SjsInteger", ReaderContext.ExpectedToken.IntegerValue, reader);
          break;
      }
      if (reader.Depth != depth)
        throw context.CreateReadException("Error reading from JsonReader. The reader is at unexpected position.");
      return value;
    }
  }

  /// <summary>
  /// Serializer for the timeline tree, mirroring TimelineReader's shape so that written output can
  /// be read back by it.
  /// </summary>
  internal class TimelineWriter
  {
    /// <summary>
    /// Entry point. A null collection writes JSON null; otherwise an object with an optional
    /// timelines key.
    /// </summary>
    public static void WriteTimelineRoot(JsonWriter writer, TimelineCollection value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.Timelines != null)
      {
        writer.WritePropertyName("timelines");
        TimelineWriter.WriteTimelineContainer(writer, value.Timelines);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes the timeline key holding the item array, matching what
    /// ReadTimelineContainerProperties expects.
    /// </summary>
    private static void WriteTimelineContainer(JsonWriter writer, TimelineContainer value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      if (value.Timeline != null)
      {
        writer.WritePropertyName("timeline");
        WriteTimelineItemList(writer, value.Timeline);
      }
      writer.WriteEndObject();
    }

    /// <summary>
    /// Writes both the key and the value only for non-null text. A null field therefore produces no
    /// key, and reading that output back leaves the property at its default.
    /// </summary>
    private static void WriteText(JsonWriter writer, string propertyName, string text)
    {
      if (text != null)
      {
        writer.WritePropertyName(propertyName);
        writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(text));
      }
    }

    /// <summary>
    /// Keys come out in a fixed order matching the reader's switch, though the reader does not
    /// depend on order. level and selectionLevel keep the form they were read in: {"level":"2"} is
    /// read as StringValue "2" and written back as the string "2", not the number 2.
    /// </summary>
    private static void WriteTimelineItem(JsonWriter writer, TimelineItem value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartObject();
      WriteText(writer, "name", value.Name);
      WriteText(writer, "cache", value.Cache);
      WriteText(writer, "caption", value.Caption);
      WriteText(writer, "showCaption", value.ShowCaption);
      WriteText(writer, "showHeader", value.ShowHeader);
      WriteText(writer, "showSelectionLabel", value.ShowSelectionLabel);
      WriteText(writer, "showTimeLevel", value.ShowTimeLevel);
      WriteText(writer, "showHorizontalScrollbar", value.ShowHorizontalScrollbar);
      if (value.Level != null)
      {
        writer.WritePropertyName("level");
        WriteIntegerValue(writer, value.Level);
      }
      if (value.SelectionLevel != null)
      {
        writer.WritePropertyName("selectionLevel");
        WriteIntegerValue(writer, value.SelectionLevel);
      }
      WriteText(writer, "style", value.Style);
      WriteText(writer, "lockedPosition", value.LockedPosition);
      WriteText(writer, "scrollPosition", value.ScrollPosition);
      writer.WriteEndObject();
    }

    /// <summary>
    /// Null items become null array elements, so the array length equals the list count, just as
    /// ReadTimelineItemListElements keeps null entries when reading.
    /// </summary>
    private static void WriteTimelineItemList(JsonWriter writer, IReadOnlyList<TimelineItem> value)
    {
      if (value == null)
      {
        writer.WriteNull();
        return;
      }
      writer.WriteStartArray();
      foreach (TimelineItem item in value)
        WriteTimelineItem(writer, item);
      writer.WriteEndArray();
    }

    /// <summary>
    /// Same precedence as the cache writer's copy: IntegerValue first, then StringValue, else null.
    /// A value read from an unexpected token has neither field set and so comes out as null.
    /// </summary>
    private static void WriteIntegerValue(JsonWriter writer, ColorValue2 value)
    {
      if (value == null)
      {
        writer.WriteNull();
      }
      else
      {
        System.Int64? integerValue = value.IntegerValue;
        if (integerValue.HasValue)
          writer.WriteValue(value.IntegerValue);
        else if (value.StringValue != null)
          writer.WriteValue(StringInterner<string, string, ConverterContext>.Default.ToJson(value.StringValue));
        else
          writer.WriteNull();
      }
    }
  }
}
