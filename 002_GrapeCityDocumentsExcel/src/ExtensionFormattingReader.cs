/*
 * Reads a worksheet's extLst JSON into sparkline groups, conditional-format rules and
 * data-validation rules. ReadElements walks each "ext" object and dispatches its children by name,
 * but only when the load options include styles. Conditional rules that have ranges are registered
 * in the caller's rulesById dictionary, and those carrying a dxf index are also grouped in
 * rulesByDxfId. ReadProperty then loads the extension's own dxf styles into a throwaway document
 * and rewrites the grouped rules' DxfId to indexes in the workbook's style model, so it only
 * affects rules read before it runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel.Reader;

namespace GrapeCity.Documents.Excel;

internal class ExtensionFormattingReader : JsonConverterBase
{
    /// <summary>
    /// This is the target sheet. Sparkline groups go to its Filters, validation rules go to its
    /// DataValidations, and colours and dxf styles resolve through its Book.
    /// </summary>
    private readonly Worksheet2 worksheet;

    private IConditionalFormats conditionalFormats;

    private IDataValidation dataValidations;

    /// <summary>
    /// Supplied by the caller and filled here, so every registered rule is visible to the caller by
    /// id after reading.
    /// </summary>
    private Dictionary<string, ConditionalFormat2> rulesById;

    /// <summary>
    /// Holds rules keyed by the dxf index they carry in the extension data. ReadProperty uses it to
    /// remap those indexes to the workbook's style model.
    /// </summary>
    private Dictionary<int, List<ConditionalFormat2>> rulesByDxfId = new Dictionary<int, List<ConditionalFormat2>>();

    /// <summary>
    /// Takes the sheet and the caller's rule dictionary. DataValidations is fetched once here, so
    /// validation rules are appended to the object that property returned at construction.
    /// </summary>
    public ExtensionFormattingReader(Worksheet2 sheet, Dictionary<string, ConditionalFormat2> rules)
    {
        worksheet = sheet;
        base.ElementName = "extLst";
        conditionalFormats = worksheet.PivotTables;
        rulesById = rules;
        dataValidations = worksheet.DataValidations;
        base.Level = 2;
    }

    /// <summary>
    /// Called with the reader at the extLst value. It consumes that whole value in one ReadValue
    /// call instead of walking tokens.
    /// </summary>
    public override void ReadElements(JsonReader2 reader)
    {
        // Only objects named "ext" whose "c_" entry is an array are looked at; every other item is
        // skipped.
        foreach (object item in reader.ReadValue() as JsonArray)
        {
            if (item is JsonObject ext && ext.Name == "ext" && ext.Entries["c_"] is JsonArray children)
            {
                foreach (object child in children)
                {
                    if (!(child is JsonObject element))
                    {
                        continue;
                    }
                    // All three sections depend on IncludeStyles. With it off, the ext value is
                    // still consumed but nothing is built.
                    if (element.Name == "conditionalFormattings" && base.Context.Options.IncludeStyles)
                    {
                        ReadConditionalFormattings(element);
                    }
                    else if (element.Name == "sparklineGroups" && base.Context.Options.IncludeStyles)
                    {
                        ReadSparklineGroups(element);
                    }
                    else if (element.Name == "dataValidations" && base.Context.Options.IncludeStyles)
                    {
                        ReadDataValidations(element);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the sheet's sparkline groups from one sparklineGroups element. Attributes of each
    /// group set its chart options; child elements set its colours, data formula and sparklines.
    /// Each finished group is added to worksheet.Filters.SparklineGroups.
    /// </summary>
    private void ReadSparklineGroups(JsonObject node)
    {
        // The list is replaced before the null check, so a sparklineGroups element with no items
        // still leaves an empty list in place of any earlier groups.
        worksheet.Filters.SparklineGroups = new List<SparklineGroup>();
        JsonArray groups = node.Items;
        if (groups == null)
        {
            return;
        }
        foreach (object groupItem in groups)
        {
            // Only JsonObject items named "sparklineGroup" are read; nulls and any other items are
            // skipped.
            if (groupItem == null || !(groupItem is JsonObject) || !(((JsonObject)groupItem).Name == "sparklineGroup"))
            {
                continue;
            }
            SparklineGroup group = new SparklineGroup(worksheet.Filters);
            // Zero is the default, and it only changes when displayEmptyCellsAs is "gap" or
            // "span".
            group.DisplayBlanksAs = DisplayBlanksAs.Zero;
            foreach (PropertyEntry item in ((JsonObject)groupItem).Entries)
            {
                string name = item.Name;
                if (name == "manualMax")
                {
                    group.ManualMax = item.AsDouble;
                }
                else if (name == "manualMin")
                {
                    group.ManualMin = item.AsDouble;
                }
                else if (name == "lineWeight")
                {
                    group.LineWeight = item.AsDouble;
                }
                else if (name == "type")
                {
                    string type = item.AsString;
                    // "column" gives Column and "line" gives Line. Any other string, including a
                    // misspelt one, gives ColumnStacked100.
                    group.SparkType = ((type == "column") ? SparkType.Column : ((!(type == "line")) ? SparkType.ColumnStacked100 : SparkType.Line));
                }
                else if (name == "displayEmptyCellsAs")
                {
                    switch (item.AsString)
                    {
                        case "gap":
                            group.DisplayBlanksAs = DisplayBlanksAs.NotPlotted;
                            break;
                        case "span":
                            group.DisplayBlanksAs = DisplayBlanksAs.Interpolated;
                            break;
                    }
                }
                else if (name == "markers")
                {
                    // Each of these flags is true only for the exact value 1; 0, 2 or any other
                    // number gives false.
                    int markers = item.AsInt;
                    group.ShowMarkers = markers == 1;
                }
                else if (name == "high")
                {
                    int high = item.AsInt;
                    group.ShowHigh = high == 1;
                }
                else if (name == "low")
                {
                    int low = item.AsInt;
                    group.ShowLow = low == 1;
                }
                else if (name == "first")
                {
                    int first = item.AsInt;
                    group.ShowFirst = first == 1;
                }
                else if (name == "last")
                {
                    int last = item.AsInt;
                    group.ShowLast = last == 1;
                }
                else if (name == "negative")
                {
                    int negative = item.AsInt;
                    group.ShowNegative = negative == 1;
                }
                else if (name == "displayXAxis")
                {
                    int displayXAxis = item.AsInt;
                    group.ShowAxis = displayXAxis == 1;
                }
                else if (name == "displayHidden")
                {
                    int displayHidden = item.AsInt;
                    group.ShowHiddenData = displayHidden == 1;
                }
                else if (name == "minAxisType")
                {
                    // Axis types are stored as the raw strings, without parsing.
                    group.MinScale = item.AsString;
                }
                else if (name == "maxAxisType")
                {
                    group.MaxScale = item.AsString;
                }
                else if (name == "rightToLeft")
                {
                    int rightToLeft = item.AsInt;
                    group.IsRightToLeft = rightToLeft == 1;
                }
                else if (name == "dateAxis")
                {
                    int dateAxis = item.AsInt;
                    group.DateAxis = dateAxis == 1;
                }
            }
            JsonArray groupItems = ((JsonObject)groupItem).Items;
            string text = null;
            // These children carry the colours, the group formula in "f" and the sparkline list.
            // Each colour is read as a theme colour and resolved to a concrete value through the
            // book's events.
            foreach (object item3 in groupItems)
            {
                if (item3 == null || !(item3 is JsonObject))
                {
                    continue;
                }
                JsonObject element = item3 as JsonObject;
                switch (element.Name)
                {
                    case "colorSeries":
                        ThemeColor2 seriesColor = JsonHelper.ReadColor(element);
                        group.SeriesFormat = worksheet.Book.Events.GetColorValue(seriesColor);
                        break;
                    case "colorNegative":
                        ThemeColor2 negativeColor = JsonHelper.ReadColor(element);
                        group.NegativeFormat = worksheet.Book.Events.GetColorValue(negativeColor);
                        break;
                    case "colorAxis":
                        ThemeColor2 axisColor = JsonHelper.ReadColor(element);
                        group.AxisFormat = worksheet.Book.Events.GetColorValue(axisColor);
                        break;
                    case "colorMarkers":
                        ThemeColor2 markersColor = JsonHelper.ReadColor(element);
                        group.MarkerFormat = worksheet.Book.Events.GetColorValue(markersColor);
                        break;
                    case "colorFirst":
                        ThemeColor2 firstColor = JsonHelper.ReadColor(element);
                        group.FirstMarkerFormat = worksheet.Book.Events.GetColorValue(firstColor);
                        break;
                    case "colorLast":
                        ThemeColor2 lastColor = JsonHelper.ReadColor(element);
                        group.LastMarkerFormat = worksheet.Book.Events.GetColorValue(lastColor);
                        break;
                    case "colorHigh":
                        ThemeColor2 highColor = JsonHelper.ReadColor(element);
                        group.HighMarkerFormat = worksheet.Book.Events.GetColorValue(highColor);
                        break;
                    case "colorLow":
                        ThemeColor2 lowColor = JsonHelper.ReadColor(element);
                        group.LowMarkerFormat = worksheet.Book.Events.GetColorValue(lowColor);
                        break;
                    // The group formula is only stored here and is applied inside the "sparklines"
                    // case, so an "f" element that comes after "sparklines" is never used.
                    case "f":
                        if (element.Items != null && element.Items.Count > 0 && element.Items[0] is string)
                        {
                            text = (element.Items[0] as string);
                        }
                        break;
                    case "sparklines":
                    {
                        // The sparkline list is replaced, so a second "sparklines" element in the
                        // same group discards the first one's sparklines.
                        group.Sparklines = new List<Sparkline2>();
                        foreach (object item4 in element.Items)
                        {
                            if (item4 == null || !(item4 is JsonObject) || !(((JsonObject)item4).Name == "sparkline"))
                            {
                                continue;
                            }
                            JsonObject sparklineElement = (JsonObject)item4;
                            // Each sparkline is built with the sheet's Filters and is added even
                            // without an sqref child, in which case its Range and Cell stay unset.
                            Sparkline2 sparkline = new Sparkline2(worksheet.Filters);
                            JsonArray sparklineItems = sparklineElement.Items;
                            // An empty string means no formula yet. As with the group, an "f"
                            // child only takes effect if it comes before the "sqref" child of the
                            // same sparkline.
                            string formula = "";
                            foreach (object item5 in sparklineItems)
                            {
                                if (item5 == null || !(item5 is JsonObject))
                                {
                                    continue;
                                }
                                JsonObject child = (JsonObject)item5;
                                if (child.Name == "f")
                                {
                                    if (child.Items != null && child.Items.Count > 0 && child.Items[0] is string)
                                    {
                                        formula = child.Items[0] as string;
                                    }
                                }
                                else if (child.Name == "sqref" && child.Items != null && child.Items.Count > 0 && child.Items[0] is string)
                                {
                                    // The range is parsed first because the data formula is
                                    // resolved relative to the range's row and column.
                                    sparkline.Range = CellRange5.Parse(child.Items[0] as string);
                                    if (formula != "")
                                    {
                                        // Only the first cell yielded by the parsed range's Cells
                                        // is kept as the sparkline's data cell. A formula that
                                        // does not parse to a RangeReference makes the cast throw.
                                        CellReference reference = ((RangeReference)worksheet.Book.CellMap.ParseReference(formula, sparkline.Range.Row, sparkline.Range.Column)).Cells.ToList()[0];
                                        // A reference to this same sheet is stored without a sheet
                                        // name.
                                        if (reference.SheetName == worksheet.Name)
                                        {
                                            reference.SheetName = null;
                                        }
                                        sparkline.Cell = reference;
                                    }
                                }
                            }
                            group.Sparklines.Add(sparkline);
                        }
                        // The group's cell is resolved relative to the first sparkline's range. So
                        // it is only set when at least one sparkline was read and an "f" element
                        // came earlier in the group.
                        if (text != null && group.Sparklines.Count > 0)
                        {
                            Sparkline2 firstSparkline = group.Sparklines[0];
                            RangeReference rangeReference = (RangeReference)worksheet.Book.CellMap.ParseReference(text, firstSparkline.Range.Row, firstSparkline.Range.Column);
                            group.Cell = rangeReference.Cells.ToList()[0];
                            if (firstSparkline.Cell.SheetName == worksheet.Name)
                            {
                                CellReference value = group.Cell;
                                value.SheetName = null;
                                group.Cell = value;
                            }
                        }
                        break;
                    }
                }
            }
            worksheet.Filters.SparklineGroups.Add(group);
        }
        worksheet.Filters.SparklineGroups.Reverse();
    }

    /// <summary>
    /// Each item of the "c_" array is passed on. ReadConditionalFormatting ignores anything that is
    /// not a conditionalFormatting object.
    /// </summary>
    private void ReadConditionalFormattings(JsonObject node)
    {
        if (!(node.Entries["c_"] is JsonArray items))
        {
            return;
        }
        foreach (object item in items)
        {
            ReadConditionalFormatting(item);
        }
    }

    /// <summary>
    /// Turns one conditionalFormatting object into at most one rule. cfRule children pick the rule
    /// type and sqref children supply the ranges, and the result is registered only when both are
    /// present.
    /// </summary>
    private void ReadConditionalFormatting(object node)
    {
        if (!(node is JsonObject element) || !(element.Name == "conditionalFormatting"))
        {
            return;
        }
        // Each known cfRule child overwrites rule, so when one conditionalFormatting holds
        // several, only the last is kept. A cfRule with an unknown type leaves the earlier rule in
        // place.
        ConditionalFormat2 rule = null;
        CellRangeList ranges = null;
        if (element.Entries["c_"] is JsonArray children)
        {
            foreach (object child in children)
            {
                if (!(child is JsonObject o))
                {
                    continue;
                }
                if (o.Name == "cfRule")
                {
                    // type, id and priority are looked up on the cfRule object itself. The id
                    // string becomes the rule's key in rulesById.
                    string text = o.Entries["type"] as string;
                    string id = o.Entries["id"] as string;
                    // Priority is read for every type but applied only to the non-dataBar rules.
                    // It goes through Convert.ToInt32, so the string "3" and the number 3 both
                    // give 3.
                    object priority = o.Entries["priority"];
                    switch (text)
                    {
                        case "dataBar":
                        {
                            DataBarFormat dataBar = new DataBarFormat();
                            dataBar.RuleType = ConditionalRuleType.DataBar;
                            dataBar.Id = id;
                            ReadDataBar(o, dataBar);
                            rule = dataBar;
                            break;
                        }
                        case "iconSet":
                        {
                            IconSetRule iconSet = new IconSetRule();
                            iconSet.RuleType = ConditionalRuleType.IconSet;
                            iconSet.Id = id;
                            if (priority != null)
                            {
                                iconSet.Priority = Convert.ToInt32(priority);
                            }
                            ReadIconSet(o, iconSet);
                            rule = iconSet;
                            break;
                        }
                        case "containsText":
                        {
                            // The four text rule types differ only in RuleType and Kind; all of
                            // them read their text and dxf index through ReadTextRule.
                            TextRule containsRule = new TextRule();
                            containsRule.RuleType = ConditionalRuleType.ContainsText;
                            containsRule.Kind = TextRuleOperator.ContainsText;
                            containsRule.Id = id;
                            if (priority != null)
                            {
                                containsRule.Priority = Convert.ToInt32(priority);
                            }
                            ReadTextRule(containsRule, o);
                            rule = containsRule;
                            break;
                        }
                        case "notContainsText":
                        {
                            TextRule notContainsRule = new TextRule();
                            notContainsRule.RuleType = ConditionalRuleType.NotContainsText;
                            notContainsRule.Kind = TextRuleOperator.NotContains;
                            notContainsRule.Id = id;
                            if (priority != null)
                            {
                                notContainsRule.Priority = Convert.ToInt32(priority);
                            }
                            ReadTextRule(notContainsRule, o);
                            rule = notContainsRule;
                            break;
                        }
                        case "beginsWith":
                        {
                            TextRule beginsWithRule = new TextRule();
                            beginsWithRule.RuleType = ConditionalRuleType.BeginsWith;
                            beginsWithRule.Kind = TextRuleOperator.BeginsWith;
                            beginsWithRule.Id = id;
                            if (priority != null)
                            {
                                beginsWithRule.Priority = Convert.ToInt32(priority);
                            }
                            ReadTextRule(beginsWithRule, o);
                            rule = beginsWithRule;
                            break;
                        }
                        case "endsWith":
                        {
                            TextRule endsWithRule = new TextRule();
                            endsWithRule.RuleType = ConditionalRuleType.EndsWith;
                            endsWithRule.Kind = TextRuleOperator.EndsWith;
                            endsWithRule.Id = id;
                            if (priority != null)
                            {
                                endsWithRule.Priority = Convert.ToInt32(priority);
                            }
                            ReadTextRule(endsWithRule, o);
                            rule = endsWithRule;
                            break;
                        }
                        case "expression":
                        {
                            BlankOrErrorRule expressionRule = new BlankOrErrorRule();
                            expressionRule.RuleType = ConditionalRuleType.Expression;
                            expressionRule.Id = id;
                            if (priority != null)
                            {
                                expressionRule.Priority = Convert.ToInt32(priority);
                            }
                            ReadExpressionRule(expressionRule, o);
                            rule = expressionRule;
                            break;
                        }
                        case "cellIs":
                        {
                            CellValueRule cellIsRule = new CellValueRule();
                            cellIsRule.RuleType = ConditionalRuleType.CellIs;
                            cellIsRule.Id = id;
                            if (priority != null)
                            {
                                cellIsRule.Priority = Convert.ToInt32(priority);
                            }
                            ReadCellIsRule(cellIsRule, o);
                            rule = cellIsRule;
                            break;
                        }
                    }
                }
                else
                {
                    if (!(o.Name == "sqref"))
                    {
                        continue;
                    }
                    if (!(o.Entries["c_"] is JsonArray sqrefItems))
                    {
                        continue;
                    }
                    foreach (object sqrefItem in sqrefItems)
                    {
                        if (!(sqrefItem is string value))
                        {
                            continue;
                        }
                        // Each sqref string replaces ranges, so the last string wins. Within one
                        // string, space-separated areas such as "A1:A5 C1:C5" become one list.
                        ranges = CellRangeList.Parse(value, ListSeparator.Space);
                    }
                }
            }
        }
        if (rule == null)
        {
            return;
        }
        // pivot is applied only when the entry is present; a missing entry keeps the rule's
        // default.
        if (element.Entries["pivot"] != null)
        {
            rule.IsPivot = JsonHelper.ToBool(element.Entries["pivot"]);
        }
        // A rule without any sqref is dropped: it gets no Context and is not registered.
        if (ranges != null)
        {
            rule.Context = ranges;
            // Dictionary.Add throws if the id is already present or is null, so each registered
            // rule needs a distinct id.
            rulesById.Add(rule.Id, rule);
            // Rules still at DxfId -1 are not grouped, so ReadProperty does not remap them. Rules
            // sharing one dxf index go into one list.
            if (rule.DxfId != -1)
            {
                if (rulesByDxfId.TryGetValue(rule.DxfId, out var value2))
                {
                    value2.Add(rule);
                    return;
                }
                List<ConditionalFormat2> value3 = new List<ConditionalFormat2> { rule };
                rulesByDxfId.Add(rule.DxfId, value3);
            }
        }
    }

    /// <summary>
    /// Fills the data bar from each "dataBar" child of the cfRule. Attributes set its flags,
    /// lengths and enums, and the nested "c_" array supplies colours and cfvo thresholds in file
    /// order.
    /// </summary>
    private static void ReadDataBar(JsonObject node, DataBarFormat dataBar)
    {
        if (!(node.Entries["c_"] is JsonArray items))
        {
            return;
        }
        foreach (object child in items)
        {
            if (!(child is JsonObject l) || !(l.Name == "dataBar"))
            {
                continue;
            }
            foreach (PropertyEntry item in l.Entries)
            {
                if (item.Name == "gradient")
                {
                    // A flag is false only for the string "0". The string "1", any other string,
                    // and any non-string value (which "as string" turns into null) all give true.
                    dataBar.Gradient = (item.Value as string) != "0";
                    continue;
                }
                if (item.Name == "minLength")
                {
                    // Convert.ToInt32 accepts both numbers and numeric strings; a non-numeric
                    // string throws FormatException.
                    dataBar.MinLength = Convert.ToInt32(item.Value);
                    continue;
                }
                if (item.Name == "maxLength")
                {
                    dataBar.MaxLength = Convert.ToInt32(item.Value);
                    continue;
                }
                if (item.Name == "border")
                {
                    dataBar.Border = (item.Value as string) != "0";
                    continue;
                }
                if (item.Name == "direction")
                {
                    // Enum.Parse ignores case, but it throws ArgumentException for a name the enum
                    // does not define.
                    dataBar.Direction = (ReadingDirection)Enum.Parse(typeof(ReadingDirection), item.Value as string, ignoreCase: true);
                    continue;
                }
                if (item.Name == "negativeBarBorderColorSameAsPositive")
                {
                    dataBar.NegativeBarBorderColorSameAsPositive = (item.Value as string) != "0";
                    continue;
                }
                if (item.Name == "negativeBarColorSameAsPositive")
                {
                    dataBar.NegativeBarColorSameAsPositive = (item.Value as string) != "0";
                    continue;
                }
                if (item.Name == "axisPosition")
                {
                    dataBar.AxisPosition = (CenterMode)Enum.Parse(typeof(CenterMode), item.Value as string, ignoreCase: true);
                    continue;
                }
                // The nested "c_" entry holds the child elements; entry names not listed above are
                // ignored.
                if (!(item.Name == "c_"))
                {
                    continue;
                }
                if (!(item.Value is JsonArray k))
                {
                    continue;
                }
                foreach (object x in k)
                {
                    if (x is JsonObject o)
                    {
                        // A later color element replaces an earlier one, so only one positive
                        // colour is kept.
                        if (o.Name == "color")
                        {
                            dataBar.Color = JsonHelper.ReadColor(o);
                        }
                        else if (o.Name == "cfvo")
                        {
                            ThresholdValue threshold = new ThresholdValue();
                            object value;
                            // type is read before val because ParseCfvoValue interprets the value
                            // according to Kind. Without a type, Kind keeps its default.
                            if ((value = o.Entries["type"]) != null)
                            {
                                threshold.Kind = (CfvoType)Enum.Parse(typeof(CfvoType), value as string, ignoreCase: true);
                            }
                            if ((value = o.Entries["val"]) != null)
                            {
                                threshold.Value = JsonHelper.ParseCfvoValue(threshold.Kind, value);
                            }
                            // A value nested as the first object's first "c_" item overrides any
                            // val attribute, since it is parsed after it.
                            if (o.Entries["c_"] is JsonArray dby && dby.Count > 0 && dby[0] != null && dby[0] is JsonObject { Entries: var e } && e["c_"] is JsonArray dby2 && dby2.Count > 0)
                            {
                                threshold.Value = JsonHelper.ParseCfvoValue(threshold.Kind, dby2[0]);
                            }
                            // Thresholds are appended in file order and are never cleared here.
                            dataBar.Thresholds.Add(threshold);
                        }
                        else if (o.Name == "borderColor")
                        {
                            dataBar.BorderColor = JsonHelper.ReadColor(o);
                        }
                        else if (o.Name == "negativeFillColor")
                        {
                            dataBar.NegativeFillColor = JsonHelper.ReadColor(o);
                        }
                        else if (o.Name == "negativeBorderColor")
                        {
                            dataBar.NegativeBorderColor = JsonHelper.ReadColor(o);
                        }
                        else if (o.Name == "axisColor")
                        {
                            dataBar.AxisColor = JsonHelper.ReadColor(o);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads each "iconSet" child of the cfRule: the icon set name, the custom and showValue flags,
    /// then its cfvo thresholds and cfIcon entries. These replace the rule's Thresholds and Icons.
    /// </summary>
    private static object ReadIconSet(JsonObject node, IconSetRule iconSet)
    {
        object value = null;
        if (!(node.Entries["c_"] is JsonArray items))
        {
            return value;
        }
        foreach (object child in items)
        {
            if (!(child is JsonObject l) || !(l.Name == "iconSet"))
            {
                continue;
            }
            // custom is held until the end and can only set IsCustom to true; a custom value of
            // false leaves IsCustom as it was.
            bool flag = false;
            if ((value = l.Entries["iconSet"]) != null)
            {
                iconSet.IconSet = IconSetCatalog.ParseIconSet(value as string);
            }
            if ((value = l.Entries["custom"]) != null)
            {
                flag = JsonHelper.ToBool(value);
            }
            if ((value = l.Entries["showValue"]) != null)
            {
                iconSet.ShowValue = JsonHelper.ToBool(value);
            }
            // An iconSet element without a "c_" array keeps the previous Thresholds, Icons and
            // IsCustom, even when custom is true, because IsCustom is only set after the lists.
            if (!(l.Entries["c_"] is JsonArray dby))
            {
                continue;
            }
            // These lists are fresh for each iconSet element, so a later iconSet element replaces,
            // rather than extends, the thresholds and icons of an earlier one.
            List<ThresholdValue> list = new List<ThresholdValue>();
            List<IconSetSpec> list2 = new List<IconSetSpec>();
            foreach (object entry in dby)
            {
                if (!(entry is JsonObject element))
                {
                    continue;
                }
                if (element.Name == "cfvo")
                {
                    ThresholdValue threshold = new ThresholdValue();
                    if ((value = element.Entries["type"]) != null)
                    {
                        threshold.Kind = (CfvoType)Enum.Parse(typeof(CfvoType), value as string, ignoreCase: true);
                    }
                    if ((value = element.Entries["gte"]) != null)
                    {
                        // gte goes through Convert.ToInt32 and then ToBoolean. "0" gives false,
                        // while "1" or any other nonzero number gives true.
                        threshold.IsInclusive = Convert.ToBoolean(Convert.ToInt32(value));
                    }
                    if (element.Entries["c_"] is JsonArray dby2)
                    {
                        foreach (object item in dby2)
                        {
                            if (item is JsonObject { Name: "f" } formulaElement && formulaElement.Entries["c_"] is JsonArray dby3)
                            {
                                foreach (object item2 in dby3)
                                {
                                    // Every string in the f element's "c_" array is parsed in
                                    // turn, so the last one sets the value.
                                    if (item2 is string str)
                                    {
                                        threshold.Value = JsonHelper.ParseCfvoValue(threshold.Kind, str);
                                    }
                                }
                            }
                        }
                    }
                    list.Add(threshold);
                }
                else if (element.Name == "cfIcon")
                {
                    // A missing iconSet or iconId attribute leaves the default field value for
                    // that icon.
                    IconSetSpec icon = default(IconSetSpec);
                    if ((value = element.Entries["iconSet"]) != null)
                    {
                        icon.Icon = IconSetCatalog.ParseIconSet(value as string);
                    }
                    if ((value = element.Entries["iconId"]) != null)
                    {
                        icon.IconIndex = Convert.ToInt32(value);
                    }
                    list2.Add(icon);
                }
            }
            iconSet.Thresholds = list;
            iconSet.Icons = new ItemList(list2.ToArray());
            if (flag)
            {
                iconSet.IsCustom = true;
            }
        }
        return value;
    }

    private void ReadTextRule(TextRule rule, JsonObject node)
    {
        if (!(node.Entries["c_"] is JsonArray items))
        {
            return;
        }
        foreach (object child in items)
        {
            if (child is JsonObject l)
            {
                if (l.Name == "f")
                {
                    // The formula is kept as Text only when it is non-empty and contains none of
                    // SEARCH, LEFT or RIGHT, matched case-sensitively. For example, abc is kept,
                    // while ISNUMBER(SEARCH("abc",A1)) leaves Text unchanged.
                    if (l.Entries["c_"] is JsonArray dby && dby.Count > 0 && dby[0] is string text && !string.IsNullOrEmpty(text) && text.IndexOf("SEARCH", StringComparison.Ordinal) <= -1 && text.IndexOf("LEFT", StringComparison.Ordinal) <= -1 && text.IndexOf("RIGHT", StringComparison.Ordinal) <= -1)
                    {
                        rule.Text = text;
                    }
                }
                else if (l.Name == "dxf" && l.Entries["v"] != null)
                {
                    // ReadConditionalFormatting uses this dxf index to group the rule for
                    // remapping.
                    rule.DxfId = Convert.ToInt32(l.Entries["v"]);
                }
            }
        }
    }

    /// <summary>
    /// Reads the formula and dxf index of an expression rule from the cfRule's "c_" children;
    /// unknown children are ignored.
    /// </summary>
    private void ReadExpressionRule(BlankOrErrorRule rule, JsonObject node)
    {
        if (!(node.Entries["c_"] is JsonArray items))
        {
            return;
        }
        foreach (object child in items)
        {
            if (child is JsonObject l)
            {
                if (l.Name == "f")
                {
                    if (l.Entries["c_"] is JsonArray { Count: >0 } list)
                    {
                        // Only the first item of the f child is used. It is normalized by
                        // JsonHelper.NormalizeFormula and wrapped as a custom ValidationValue, and
                        // a later f child replaces it.
                        rule.Formula = new ValidationValue((object)JsonHelper.NormalizeFormula(list[0] as string), FormatContext.Default, ValidationType.Custom);
                    }
                }
                else if (l.Name == "dxf" && l.Entries["v"] != null)
                {
                    rule.DxfId = Convert.ToInt32(l.Entries["v"]);
                }
            }
        }
    }

    /// <summary>
    /// Reads the operator, stopIfTrue, the formula list and the dxf index of a cellIs rule.
    /// </summary>
    private void ReadCellIsRule(CellValueRule rule, JsonObject node)
    {
        // Unlike the other rule readers, this one reads operator and stopIfTrue straight off the
        // cfRule object. The operator name is parsed ignoring case, so "between" and "Between"
        // give the same value.
        if (node.Entries["operator"] is string text && !string.IsNullOrEmpty(text))
        {
            rule.Operator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), text, ignoreCase: true);
        }
        if (node.Entries["stopIfTrue"] != null)
        {
            rule.StopIfTrue = JsonHelper.ToBool(node.Entries["stopIfTrue"]);
        }
        if (!(node.Entries["c_"] is JsonArray items))
        {
            return;
        }
        foreach (object child in items)
        {
            if (child is JsonObject l)
            {
                if (l.Name == "f")
                {
                    if (l.Entries["c_"] is JsonArray dby && dby.Count > 0)
                    {
                        // Each f child appends one formula, so formulas keep their file order. For
                        // example, a between rule with two f children gets two entries, first then
                        // second.
                        rule.Formulas.Add(new ValidationValue((object)(dby[0] as string), FormatContext.Default, ValidationType.Custom));
                    }
                }
                else if (l.Name == "dxf" && l.Entries["v"] != null)
                {
                    rule.DxfId = Convert.ToInt32(l.Entries["v"]);
                }
            }
        }
    }

    /// <summary>
    /// Builds one DataValidationRule for each "dataValidation" child and appends it to the sheet's
    /// DataValidations, even when none of its entries are recognised.
    /// </summary>
    private void ReadDataValidations(JsonObject node)
    {
        if (!(node.Entries["c_"] is JsonArray items))
        {
            return;
        }
        foreach (object child in items)
        {
            if (!(child is JsonObject element) || element.Name != "dataValidation")
            {
                continue;
            }
            DataValidationRule rule = new DataValidationRule();
            // These three flags start false and become true only when the matching attribute is
            // present and not "0".
            rule.AllowBlank = false;
            rule.ShowInputMessage = false;
            rule.ShowErrorMessage = false;
            foreach (PropertyEntry item in element.Entries)
            {
                if (item.Name == "allowBlank")
                {
                    rule.AllowBlank = (item.AsString != "0");
                }
                else if (item.Name == "showErrorMessage")
                {
                    rule.ShowErrorMessage = (item.AsString != "0");
                }
                else if (item.Name == "showInputMessage")
                {
                    rule.ShowInputMessage = (item.AsString != "0");
                }
                else if (item.Name == "sqref")
                {
                    rule.Sqref = item.AsString;
                }
                else if (item.Name == "type")
                {
                    // type must appear before "c_" among the entries, because the formula handling
                    // below reads rule.Type and passes the rule to ParseFormulaValue. If "c_"
                    // comes first, it sees the default type.
                    rule.Type = (ValidationType)Enum.Parse(typeof(ValidationType), item.AsString, ignoreCase: true);
                }
                else if (item.Name == "operator")
                {
                    // operator, errorStyle and imeMode are parsed like type, ignoring case; an
                    // unknown name throws.
                    rule.Operator = (ValidationOperator2)Enum.Parse(typeof(ValidationOperator2), item.AsString, ignoreCase: true);
                }
                else if (item.Name == "errorStyle")
                {
                    rule.ErrorStyle = (ValidationAlertStyle2)Enum.Parse(typeof(ValidationAlertStyle2), item.AsString, ignoreCase: true);
                }
                else if (item.Name == "imeMode")
                {
                    rule.ImeMode = (IMEModeType)Enum.Parse(typeof(IMEModeType), item.AsString, ignoreCase: true);
                }
                else if (item.Name == "showDropDown")
                {
                    rule.ShowDropDown = (item.AsString != "0");
                }
                else if (item.Name == "errorTitle")
                {
                    rule.ErrorTitle = item.AsString;
                }
                else if (item.Name == "error")
                {
                    rule.ErrorMessage = item.AsString;
                }
                else if (item.Name == "promptTitle")
                {
                    rule.PromptTitle = item.AsString;
                }
                else if (item.Name == "prompt")
                {
                    // The prompt is passed through XmlEscaping.EscapeEncodedControlChars before it
                    // is stored; no other text field is.
                    rule.Prompt = XmlEscaping.EscapeEncodedControlChars(item.AsString);
                }
                else if (item.Name == "c_")
                {
                    if (!(item.Value is JsonArray children))
                    {
                        continue;
                    }
                    foreach (object childItem in children)
                    {
                        if (!(childItem is JsonObject childElement))
                        {
                            continue;
                        }
                        // formula1 and formula2 are read the same way and differ only in the slot
                        // passed to SetFormula.
                        if (childElement.Name == "formula2" || childElement.Name == "formula1")
                        {
                            // formula1 is the default; only an element named formula2 switches to
                            // the second slot.
                            FormulaIndex index = FormulaIndex.Formula1;
                            object obj = null;
                            if (childElement.Name == "formula2")
                            {
                                index = FormulaIndex.Formula2;
                            }
                            foreach (PropertyEntry item2 in childElement.Entries)
                            {
                                if (item2.Name != "c_")
                                {
                                    continue;
                                }
                                if (!(item2.Value is JsonArray formulaItems))
                                {
                                    continue;
                                }
                                foreach (object formulaItem in formulaItems)
                                {
                                    if (!(formulaItem is JsonObject formulaElement) || formulaElement.Name != "f")
                                    {
                                        continue;
                                    }
                                    foreach (PropertyEntry item3 in formulaElement.Entries)
                                    {
                                        if (item3.Name != "c_")
                                        {
                                            continue;
                                        }
                                        if (!(item3.Value is JsonArray values))
                                        {
                                            continue;
                                        }
                                        foreach (object formulaValue in values)
                                        {
                                            // Every value found at the end of the c_/f/c_ chain
                                            // overwrites obj, so the last one wins. If none is
                                            // found, obj stays null and null is set as the
                                            // formula.
                                            obj = formulaValue;
                                        }
                                    }
                                }
                            }
                            if (obj is string)
                            {
                                string text = obj as string;
                                text = FontMetrics.UnescapeXml(text);
                                // Unquoted text goes through ParseFormulaValue with the rule, so
                                // its result can depend on the rule's type; quoted text is kept as
                                // a string.
                                if (!text.StartsWith("\"", StringComparison.Ordinal))
                                {
                                    object parsed = DataValidationsReader.ParseFormulaValue(rule, text);
                                    rule.SetFormula(index, parsed);
                                }
                                else
                                {
                                    // A quoted custom formula keeps its quotes and gains a leading
                                    // "=", so "x" becomes ="x". For other types, an outer pair of
                                    // quotes is stripped, so "Yes,No" becomes Yes,No. A lone quote
                                    // character is kept as it is because its length is 1.
                                    if (rule.Type == ValidationType.Custom)
                                    {
                                        text = "=" + text;
                                    }
                                    else if (text.Length > 1 && text.EndsWith("\"", StringComparison.Ordinal))
                                    {
                                        text = text.Substring(1, text.Length - 2);
                                    }
                                    rule.SetFormula(index, text);
                                }
                            }
                            else
                            {
                                // Non-string values, such as numbers or null, are passed to
                                // SetFormula unchanged.
                                rule.SetFormula(index, obj);
                            }
                        }
                        else if (childElement.Name == "sqref" && string.IsNullOrEmpty(rule.Sqref))
                        {
                            foreach (PropertyEntry item4 in childElement.Entries)
                            {
                                if (item4.Name != "c_")
                                {
                                    continue;
                                }
                                if (!(item4.Value is JsonArray sqrefItems))
                                {
                                    continue;
                                }
                                foreach (object sqrefItem in sqrefItems)
                                {
                                    rule.Sqref = sqrefItem as string;
                                }
                            }
                        }
                    }
                }
                else if (item.Name == "lossless")
                {
                    // lossless is read only when it is a nested object; any other value is
                    // skipped.
                    JsonObject lossless = item.Value as JsonObject;
                    if (lossless == null)
                    {
                        continue;
                    }
                    foreach (PropertyEntry item5 in lossless.Entries)
                    {
                        if (item5.Name == "highlightStyle")
                        {
                            // Only highlightStyle is read from the lossless object; its other
                            // entries are ignored.
                            rule.HighlightStyle = DataValidationsReader.ParseHighlightStyle(item5.AsString);
                        }
                    }
                }
            }
            // Rules are appended in file order, after all of the element's entries are applied.
            dataValidations.Rules.Add(rule);
        }
    }

    /// <summary>
    /// Handles the extLst property that carries the extension's dxf styles. It parses them into a
    /// temporary model and maps the indexes collected in rulesByDxfId onto the workbook's style
    /// model.
    /// </summary>
    public override void ReadProperty(JsonReader2 reader)
    {
        // Every "sharedDxfs" substring in the value's ToString text is renamed to "dxfs" before
        // WorkbookStyleWriter reads it. Because this is a plain Replace, it also changes any value
        // that contains that text.
        string json = reader.ReadValue().ToString().Replace("sharedDxfs", "dxfs");
        // The styles are loaded into a new, separate document, so the extension's dxf indexes
        // refer to that document's style model and not to the workbook's.
        LoadOptions options = new LoadOptions(new SpreadsheetDocument(new FeatureFactory(), null));
        WorkbookStyleWriter styleWriter = new WorkbookStyleWriter(options);
        using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
        {
            styleWriter.Read(stream);
        }
        // This is the workbook's own style model, which receives any dxf it does not already hold.
        IWorkbookModel model = worksheet.Book.Events.StyleModel;
        // Only rules grouped before this call are remapped. For example, the rules that pointed at
        // dxf 0 of the extension may all move to, say, index 7 of the workbook model.
        foreach (KeyValuePair<int, List<ConditionalFormat2>> item in rulesByDxfId)
        {
            // GetStyleAt looks up the dxf by the index the rules carried in the extension data.
            CellFormat4 format = options.Document.Events.StyleModel.GetStyleAt(item.Key);
            // The new index is the return value of IndexOfFormat, which points at the found or
            // appended entry.
            int dxfId = model.IndexOfFormat(format);
            foreach (ConditionalFormat2 item2 in item.Value)
            {
                // Every rule in the group gets the same new index, since they all pointed at the
                // same extension dxf.
                item2.DxfId = dxfId;
            }
        }
    }
}
