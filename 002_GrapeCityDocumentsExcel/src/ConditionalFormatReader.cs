/*
 * Round-trips a sheet's conditional format rules through JSON. WriteRules and WriteRule write each
 * rule as one object: the common fields, its ranges and its style through StyleConverter3, and
 * then WriteKind adds the fields of the rule's concrete type. Reading goes the other way in two
 * steps. First the properties of one rule object are gathered into a dictionary of scalars, nested
 * dictionaries and lists of dictionaries. Then BuildRule picks the rule class from "ruleType",
 * fills its fields (with defaults for missing keys) and sets the common fields last. Styles pass
 * through sheet.Book.Events.sr, and the number it returns is kept in s.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Writes a sheet's conditional format rules (its rule list, PivotTables.bv) in the workbook's
    /// JSON form and reads them back. A rule is one object: "ruleType" (the model's
    /// ConditionalRuleType as a number), "priority", "stopIfTrue", "ranges" (range objects of
    /// row/col/rowCount/colCount), "style" (the rule's differential format, as the cell style
    /// converters write it), and the fields of its kind under the model's member names in
    /// camelCase. The reader reads exactly what the writer writes.
    /// </summary>
    internal class ConditionalFormatReader
    {
        /// <summary>Writes all rules of the sheet as an array.</summary>
        public void WriteRules(Worksheet2 sheet, JsonWriter2 writer)
        {
            // Rules are written in list order and Read adds them back in the same order, so the
            // list keeps its order across a round trip.
            writer.WriteStartArray();
            foreach (ConditionalFormat2 rule in sheet.PivotTables.bv)
            {
                WriteRule(sheet, rule, writer);
            }
            writer.WriteEndArray();
        }

        /// <summary>Reads the array that <see cref="WriteRules"/> writes and adds its rules to the sheet.</summary>
        public void Read(Worksheet2 sheet, JsonTokenReader reader, bool skip)
        {
            // Reading starts only on the array's opening token. Any other token leaves the reader
            // where it is and adds nothing.
            if (reader.nw != JsonTokenType2.StartArray)
                return;
            // The nz of the opening token is kept so that only the EndArray with that same nz ends
            // the loop.
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && reader.nz == depth)
                    break;
                // Tokens between rule objects are passed over. Each StartObject is read whole into
                // a fresh dictionary before its rule is built.
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                Dictionary<string, object> properties = new Dictionary<string, object>();
                StyleConverter3.ReadPropertiesInto(properties, reader);
                ConditionalFormat2 rule = BuildRule(sheet, properties, reader);
                // With skip set, the rules are still read, so the reader ends past the array, but
                // none is added. An object without ruleType gives null and is dropped as well.
                if (rule != null && !skip)
                    sheet.PivotTables.bv.Add(rule);
            }
        }

        /// <summary>Reads one rule from its JSON text.</summary>
        public ConditionalFormat2 ReadRule(Worksheet2 sheet, string json)
        {
            // The text is read only up to its first object. Text with no object leaves the
            // dictionary empty, and BuildRule then returns null.
            JsonTokenReader reader = new JsonTokenReader(new StringReader(json));
            Dictionary<string, object> properties = new Dictionary<string, object>();
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    StyleConverter3.ReadPropertiesInto(properties, reader);
                    break;
                }
            }
            return BuildRule(sheet, properties, reader);
        }

        /// <summary>Takes the property the reader stands on (name and value) into the dictionary.</summary>
        public static void ReadProperty(Dictionary<string, object> properties, JsonTokenReader reader)
        {
            // Called with the reader on a property name. Any other token adds nothing and does not
            // move the reader.
            if (reader.nw != JsonTokenType2.PropertyName)
                return;
            string name = reader.nx as string;
            // Moves onto the value: a nested object becomes a dictionary, an array becomes a list
            // of dictionaries, and a scalar is kept as nx gives it. A repeated name keeps its last
            // value.
            reader.abq();
            if (reader.nw == JsonTokenType2.StartObject)
            {
                Dictionary<string, object> value = new Dictionary<string, object>();
                StyleConverter3.ReadPropertiesInto(value, reader);
                properties[name] = value;
            }
            else if (reader.nw == JsonTokenType2.StartArray)
            {
                List<Dictionary<string, object>> value = new List<Dictionary<string, object>>();
                StyleConverter3.ReadArrayInto(value, reader);
                properties[name] = value;
            }
            else
            {
                properties[name] = reader.nx;
            }
        }

        /// <summary>Writes one rule object.</summary>
        public static void WriteRule(Worksheet2 sheet, ConditionalFormat2 rule, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            // A null rule is written as an empty object, which BuildRule reads back as null
            // because it has no ruleType.
            if (rule != null)
            {
                // ruleType is written from r as a number, priority from a and stopIfTrue from t.
                // BuildRule reads them back under the same keys.
                writer.WriteProperty("ruleType", (int)rule.r);
                writer.WriteProperty("priority", rule.a);
                writer.WriteProperty("stopIfTrue", rule.t);
                // ranges is always written, as an empty array when the rule has no ranges.
                writer.WritePropertyName("ranges");
                writer.WriteStartArray();
                if (rule.Context != null)
                {
                    foreach (CellRange5 range in rule.Context)
                        StyleConverter3.WriteRangeAttributes(range, writer);
                }
                writer.WriteEndArray();
                // The style is written only when s is not negative and a sheet is given, and the
                // format comes from sr.apn(s). Without this step the JSON has no style key, and
                // BuildRule sets no s.
                if (rule.s >= 0 && sheet != null)
                    StyleConverter3.WriteStyleElement(sheet.Book, sheet.Book.Events.sr.apn(rule.s), writer);
                WriteKind(sheet, rule, writer);
            }
            writer.WriteEndObject();
        }

        private static string Text(ValidationValue value, Worksheet2 sheet)
        {
            // A value becomes its General text in the invariant context, matching the
            // FormatContext.Invariant that BuildRule reads it with. A null value gives null.
            return value?.GetText(OutputFormat.General, FormatContext.Invariant, sheet);
        }

        private static void WriteKind(Worksheet2 sheet, ConditionalFormat2 rule, JsonWriter2 writer)
        {
            // The first matching case wins. A BlankOrErrorRule writes its formula only when it is
            // an Expression, and rules with no case here, such as a DuplicateRule, add no fields
            // beyond the common ones.
            switch (rule)
            {
                case CellValueRule cellValue:
                    writer.WriteProperty("operator", (int)cellValue.Operator);
                    // The formulas are numbered from 1 as value1, value2 and so on, and BuildRule
                    // reads them back by counting up from value1.
                    for (int i = 0; i < cellValue.Formulas.Count; i++)
                        writer.WriteProperty("value" + (i + 1), Text(cellValue.Formulas[i], sheet));
                    break;
                case TextRule text:
                    writer.WriteProperty("kind", (int)text.Kind);
                    writer.WriteProperty("text", text.Text);
                    break;
                case DateOccurringRule date:
                    writer.WriteProperty("period", (int)date.Period);
                    break;
                case TopBottomRule topBottom:
                    writer.WriteProperty("bottom", topBottom.Bottom);
                    writer.WriteProperty("rank", topBottom.Rank);
                    writer.WriteProperty("percent", topBottom.Percent);
                    break;
                case AverageRule average:
                    writer.WriteProperty("reversed", average.Reversed);
                    writer.WriteProperty("inclusive", average.Inclusive);
                    writer.WriteProperty("threshold", average.Threshold);
                    break;
                case BlankOrErrorRule expression when rule.r == ConditionalRuleType.Expression:
                    writer.WriteProperty("formula", Text(expression.Formula, sheet));
                    break;
                case ColorScaleRule colorScale:
                    writer.WriteProperty("scaleType", (int)colorScale.ScaleType);
                    writer.WritePropertyName("colors");
                    writer.WriteStartArray();
                    // Each colour is its own object with a single color key, which is the form
                    // BuildRule reads through Color(item, "color").
                    foreach (ThemeColor2 color in colorScale.colors)
                    {
                        writer.WriteStartObject();
                        StyleConverter3.WriteColor(sheet.Book, "color", color, writer);
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                    break;
                case DataBarFormat dataBar:
                    StyleConverter3.WriteColor(sheet.Book, "color", dataBar.Color, writer);
                    writer.WriteProperty("showValue", dataBar.ShowValue);
                    writer.WriteProperty("minLength", dataBar.MinLength);
                    writer.WriteProperty("maxLength", dataBar.MaxLength);
                    writer.WriteProperty("gradient", dataBar.Gradient);
                    writer.WriteProperty("border", dataBar.Border);
                    // Data bars and icon sets share one threshold form: kind, value and
                    // isInclusive for each item.
                    WriteThresholds(dataBar.Thresholds, writer);
                    break;
                case IconSetRule iconSet:
                    writer.WriteProperty("iconSet", (int)iconSet.IconSet);
                    writer.WriteProperty("showValue", iconSet.ShowValue);
                    WriteThresholds(iconSet.Thresholds, writer);
                    break;
            }
        }

        private static void WriteThresholds(List<ThresholdValue> thresholds, JsonWriter2 writer)
        {
            // thresholds is always written, empty when the list is null, so it reads back as an
            // empty list rather than null.
            writer.WritePropertyName("thresholds");
            writer.WriteStartArray();
            if (thresholds != null)
            {
                foreach (ThresholdValue threshold in thresholds)
                {
                    writer.WriteStartObject();
                    writer.WriteProperty("kind", (int)threshold.Kind);
                    writer.WriteProperty("value", ThresholdText(threshold.Value));
                    writer.WriteProperty("isInclusive", threshold.IsInclusive);
                    writer.WriteEndObject();
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>A threshold's value as written: a number as a double, text (a formula) as it is.</summary>
        private static object ThresholdText(object value)
        {
            // Text, such as a formula, is written as it stands, and a null stays null.
            if (value == null || value is string)
                return value;
            // Every numeric type is widened to a double, e.g. the int 50 becomes 50.0.
            if (value is double || value is int || value is long || value is float || value is decimal)
                return Convert.ToDouble(value, FormatContext.e);
            // Any other value is written as its ToString text.
            return value.ToString();
        }

        private static List<ThresholdValue> ReadThresholds(Dictionary<string, object> properties)
        {
            List<ThresholdValue> thresholds = new List<ThresholdValue>();
            // A missing thresholds key, or one whose value is not a list, gives an empty list.
            if (properties.TryGetValue("thresholds", out object value) && value is List<Dictionary<string, object>> items)
            {
                foreach (Dictionary<string, object> item in items)
                {
                    // A number comes back as a long or a double and is kept as a double, as written.
                    item.TryGetValue("value", out object v);
                    // When an item lacks them, kind defaults to Percent and isInclusive to true. A
                    // value that is not a number, such as formula text, is kept as it is.
                    thresholds.Add(new ThresholdValue(
                        v is long || v is double ? Convert.ToDouble(v, FormatContext.e) : v,
                        (CfvoType)Int(item, "kind", (int)CfvoType.Percent),
                        Bool(item, "isInclusive", true)));
                }
            }
            return thresholds;
        }

        private static int Int(Dictionary<string, object> properties, string name, int fallback)
        {
            // A missing key or a JSON null gives the fallback. Any other value goes through
            // Convert.ToInt32, so 2.0 gives 2.
            return properties.TryGetValue(name, out object value) && value != null ? Convert.ToInt32(value, FormatContext.e) : fallback;
        }

        private static bool Bool(Dictionary<string, object> properties, string name, bool fallback)
        {
            return properties.TryGetValue(name, out object value) && value != null ? Convert.ToBoolean(value, FormatContext.e) : fallback;
        }

        private static string Str(Dictionary<string, object> properties, string name)
        {
            // A missing key or a null value gives null, and any other value gives its ToString
            // text.
            return properties.TryGetValue(name, out object value) ? value?.ToString() : null;
        }

        private static ThemeColor2 Color(Dictionary<string, object> properties, string name)
        {
            string text = Str(properties, name);
            // With no text the colour is default(ThemeColor2). Otherwise
            // StyleConverter3.ParseColor reads the text.
            return text == null ? default(ThemeColor2) : StyleConverter3.ParseColor(text);
        }

        /// <summary>
        /// Builds a rule from the properties gathered from one rule object (by <see cref="ReadProperty"/> or
        /// the style converters' property reader). A rule with no "ruleType" gives null.
        /// </summary>
        public static ConditionalFormat2 BuildRule(Worksheet2 sheet, Dictionary<string, object> properties, JsonTokenReader reader)
        {
            // ruleType is the only required key. A null value still counts as present and gives
            // type 0 through Int's fallback.
            if (!properties.ContainsKey("ruleType"))
                return null;
            ConditionalRuleType type = (ConditionalRuleType)Int(properties, "ruleType", 0);
            CellRangeList ranges = new CellRangeList();
            // ranges may hold dictionaries, as read from JSON, or a List<CellRange5> built
            // elsewhere. Any other value gives no ranges.
            if (properties.TryGetValue("ranges", out object rangeValue))
            {
                if (rangeValue is List<Dictionary<string, object>> rangeItems)
                {
                    foreach (Dictionary<string, object> item in rangeItems)
                    {
                        CellRange5? range = StyleConverter3.ReadRangeFromDictionary(item);
                        // An item that ReadRangeFromDictionary cannot turn into a range has no
                        // value and is left out.
                        if (range.HasValue)
                            ranges.Add(range.Value);
                    }
                }
                else if (rangeValue is List<CellRange5> rangeList)
                {
                    foreach (CellRange5 range in rangeList)
                        ranges.Add(range);
                }
            }

            ConditionalFormat2 rule;
            switch (type)
            {
                case ConditionalRuleType.CellIs:
                    CellValueRule cellValue = new CellValueRule();
                    cellValue.Operator = (ComparisonOperator)Int(properties, "operator", 0);
                    // Counts up from value1 and stops at the first missing number. For example,
                    // value1 and value3 without value2 read only value1, and two formulas read
                    // value1 and value2 and stop at value3.
                    for (int i = 1; properties.ContainsKey("value" + i); i++)
                        cellValue.Formulas.Add(new ValidationValue(Str(properties, "value" + i), FormatContext.Invariant));
                    rule = cellValue;
                    break;
                case ConditionalRuleType.BeginsWith:
                case ConditionalRuleType.ContainsText:
                case ConditionalRuleType.EndsWith:
                case ConditionalRuleType.NotContainsText:
                    TextRule text = new TextRule();
                    text.r = type;
                    text.Context = ranges;
                    text.Kind = (TextRuleOperator)Int(properties, "kind", 0);
                    text.Text = Str(properties, "text");
                    rule = text;
                    break;
                case ConditionalRuleType.TimePeriod:
                    DateOccurringRule date = new DateOccurringRule();
                    date.Context = ranges;
                    // The period goes through SetRuleType, which casts it to DateRange2. A missing
                    // period gives 0.
                    SetRuleType(date, Int(properties, "period", 0));
                    rule = date;
                    break;
                case ConditionalRuleType.Top10:
                    TopBottomRule topBottom = new TopBottomRule();
                    topBottom.Bottom = Bool(properties, "bottom", false);
                    // Missing keys give a top rule, not bottom, with rank 10 counted as items
                    // rather than a percent.
                    topBottom.Rank = Int(properties, "rank", 10);
                    topBottom.Percent = Bool(properties, "percent", false);
                    rule = topBottom;
                    break;
                case ConditionalRuleType.AboveAverage:
                    AverageRule average = new AverageRule();
                    // Missing keys give reversed true, inclusive false and threshold 0.
                    average.Reversed = Bool(properties, "reversed", true);
                    average.Inclusive = Bool(properties, "inclusive", false);
                    average.Threshold = Int(properties, "threshold", 0);
                    rule = average;
                    break;
                case ConditionalRuleType.DuplicateValues:
                case ConditionalRuleType.UniqueValues:
                    DuplicateRule duplicate = new DuplicateRule();
                    // One class holds both kinds, and Duplicates is true only for DuplicateValues.
                    duplicate.Duplicates = type == ConditionalRuleType.DuplicateValues;
                    rule = duplicate;
                    break;
                case ConditionalRuleType.Expression:
                    BlankOrErrorRule expression = new BlankOrErrorRule();
                    expression.r = type;
                    // A missing formula gives a ValidationValue built from null text.
                    expression.Formula = new ValidationValue(Str(properties, "formula"), FormatContext.Invariant);
                    rule = expression;
                    break;
                case ConditionalRuleType.ColorScale:
                    // The scale type defaults to Custom. The colour list is cleared and refilled
                    // only when colors holds a list, so otherwise the rule keeps the colours it
                    // was constructed with.
                    ColorScaleRule colorScale = new ColorScaleRule((ColorScaleType)Int(properties, "scaleType", (int)ColorScaleType.Custom));
                    if (properties.TryGetValue("colors", out object colorValue) && colorValue is List<Dictionary<string, object>> colorItems)
                    {
                        colorScale.colors.Clear();
                        foreach (Dictionary<string, object> item in colorItems)
                            colorScale.colors.Add(Color(item, "color"));
                    }
                    rule = colorScale;
                    break;
                case ConditionalRuleType.DataBar:
                    DataBarFormat dataBar = new DataBarFormat();
                    // Missing keys give showValue true, lengths 10 and 90, gradient true, no
                    // border and an empty threshold list.
                    dataBar.Color = Color(properties, "color");
                    dataBar.ShowValue = Bool(properties, "showValue", true);
                    dataBar.MinLength = Int(properties, "minLength", 10);
                    dataBar.MaxLength = Int(properties, "maxLength", 90);
                    dataBar.Gradient = Bool(properties, "gradient", true);
                    dataBar.Border = Bool(properties, "border", false);
                    dataBar.Thresholds = ReadThresholds(properties);
                    rule = dataBar;
                    break;
                case ConditionalRuleType.IconSet:
                    IconSetRule iconSet = new IconSetRule();
                    iconSet.IconSet = (IconSetType2)Int(properties, "iconSet", 0);
                    iconSet.ShowValue = Bool(properties, "showValue", true);
                    iconSet.Thresholds = ReadThresholds(properties);
                    rule = iconSet;
                    break;
                default:
                    // Any other type gets a BlankOrErrorRule that carries the type in r, so the
                    // type survives a round trip even though no kind fields are read.
                    BlankOrErrorRule other = new BlankOrErrorRule();
                    other.r = type;
                    rule = other;
                    break;
            }
            // The common fields are set after the switch for every kind and overwrite what the
            // cases set, so r is always the read type and Context always the read ranges. Missing
            // keys give priority 1 and stopIfTrue false.
            rule.r = type;
            rule.a = Int(properties, "priority", 1);
            rule.t = Bool(properties, "stopIfTrue", false);
            rule.Context = ranges;
            // The style is applied only when there is a sheet and the value is an object.
            // ApplyCellFormat fills a new format from it, PrepareRuleStyle drops the filled-in
            // General code, and aow returns the number kept in s.
            if (sheet != null && properties.TryGetValue("style", out object styleValue) && styleValue is Dictionary<string, object> styleData)
            {
                CellFormat4 format = new CellFormat4();
                SheetSerializer.ApplyCellFormat(sheet, format, styleData, default(CellRange5));
                PrepareRuleStyle(format);
                rule.s = sheet.Book.Events.sr.aow(format);
            }
            return rule;
        }

        /// <summary>
        /// Readies a style read from JSON as a rule's differential format: the "General" number
        /// format the style reader fills in for a style that names none is dropped, so the rule
        /// keeps the cells' own number format.
        /// </summary>
        public static void PrepareRuleStyle(CellFormat4 format)
        {
            // The comparison is exact and case-sensitive, so any other code, e.g. "0.00" or
            // "general", keeps its flag and stays in the format.
            if ((format.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode && format.FormatCode == "General")
                format.appliedFlags &= ~StyleParts.FormatCode;
        }

        /// <summary>Sets the kind-specific "type" number of a rule: a date rule's time period.</summary>
        public static void SetRuleType(ConditionalFormat2 rule, int type)
        {
            // Only a DateOccurringRule takes the number, as its Period, and other rules are left
            // unchanged.
            if (rule is DateOccurringRule date)
                date.Period = (DateRange2)type;
        }
    }
}
