/*
 * Turns one conditionalFormatting element into a conditional format rule attached to the
 * worksheet. ReadAttribute stores the sqref ranges and the pivot flag in fields. ReadElements
 * builds a rule object of the subclass that matches each cfRule's type attribute and keeps it in
 * currentRule. Apply then joins the range, pivot flag and rule, and resets the shared fields so
 * the next element starts clean. It stores the rule only when it has a range, the IncludeStyles
 * setting reached through a.bs is on, and the validator, given a warning logger, accepts its
 * formulas.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Reader;
using Microsoft.Extensions.Logging;
#nullable enable

namespace GrapeCity.Documents.Excel
{
    internal class ConditionalFormattingReader : SheetPartBase
    {
        /// <summary>
        /// Sheet the rules are validated against; its PivotTables member also supplies
        /// formulaCache.
        /// </summary>
        private readonly Worksheet2 worksheet;
        /// <summary>
        /// Cache taken from worksheet.PivotTables in the constructor; Apply adds each accepted rule
        /// to its bv collection.
        /// </summary>
        private FormulaCache formulaCache;
        /// <summary>
        /// Rule built from the most recent cfRule element; ReadElements sets it, and Apply consumes
        /// and clears it.
        /// </summary>
        private ConditionalFormatRule? currentRule;
        /// <summary>
        /// Target ranges parsed from sqref in ReadAttribute; it stays null when sqref is absent,
        /// which makes Apply drop the rule.
        /// </summary>
        private CellRangeList? range;
        /// <summary>
        /// Pivot flag from the pivot attribute; Apply copies it onto the rule and then resets it to
        /// false.
        /// </summary>
        private bool isPivot;
        /// <summary>
        /// Translates dxfId values read from the file into the value stored in the rule; a file id
        /// with no entry leaves the rule's dxfId at -1.
        /// </summary>
        private Dictionary<int, int> dxfIdMap;
        public ConditionalFormattingReader(Worksheet2 sheet, Dictionary<int, int> dxfIdMap)
        {
            this.worksheet = sheet;
            this.b = "conditionalFormatting";
            this.formulaCache = this.worksheet.PivotTables;
            this.c = 2;
            this.dxfIdMap = dxfIdMap;
        }

        /// <summary>
        /// Walks the child items of the current element. For each cfRule it gathers the attributes
        /// into locals with defaults, collects decoded formula text, then switches on the rule type
        /// to build the matching rule object.
        /// </summary>
        public override void ReadElements(JsonReader jsonReader)
        {
            // Items that are not ReaderElement instances, or whose name is not cfRule, are
            // skipped.
            foreach (object item in (jsonReader.aan() as ReaderList)!)
            {
                ReaderElement? element;
                if ((element = item as ReaderElement) != null && element.c == "cfRule")
                {
                    // Defaults used when an attribute is absent: CellIs type, dxfId -1, priority
                    // 0, aboveAverage true, timePeriod Today, and every other flag or number false
                    // or zero.
                    ConditionalFormatType rule_Type = ConditionalFormatType.CellIs;
                    int dxfId = -1;
                    int priority = 0;
                    string? oper = (string?) null;
                    bool stopIfTrue = false;
                    string? text = (string?) null;
                    List<string> formulas = new List<string>();
                    DateRange2 timePeriod = DateRange2.Today;
                    bool bottom = false;
                    int rank = 0;
                    bool percent = false;
                    bool aboveAverage = true;
                    bool equalAverage = false;
                    int stdDev = 0;
                    object? value;
                    // The type attribute is matched to ConditionalFormatType ignoring case, so
                    // "containsText" and "ContainsText" give the same member; a name that matches
                    // no member makes Enum.Parse throw.
                    if ((value = element.e["type"]) != null)
                        rule_Type = (ConditionalFormatType) System.Enum.Parse(typeof (ConditionalFormatType), (value as string)!, true);
                    if ((value = element.e["dxfId"]) != null)
                    {
                        int mappedId = -1;
                        // Example: with a map {3 -> 7}, dxfId "3" yields 7, while dxfId "5" has no
                        // entry and leaves dxfId at -1.
                        if (this.dxfIdMap.TryGetValue(System.Convert.ToInt32(value), out mappedId))
                            dxfId = mappedId;
                    }
                    if ((value = element.e["priority"]) != null)
                        priority = System.Convert.ToInt32(value);
                    if ((value = element.e["operator"]) != null)
                        oper = value.ToString();
                    if ((value = element.e["stopIfTrue"]) != null)
                        stopIfTrue = System.Convert.ToInt32(value) != 0;
                    if ((value = element.e["text"]) != null)
                        text = value.ToString();
                    if ((value = element.e["timePeriod"]) != null)
                        timePeriod = (DateRange2) System.Enum.Parse(typeof (DateRange2), value.ToString()!, true);
                    if ((value = element.e["bottom"]) != null)
                        bottom = ExtValueReader.k(value);
                    if ((value = element.e["rank"]) != null)
                        rank = System.Convert.ToInt32(value);
                    if ((value = element.e["percent"]) != null)
                        percent = ExtValueReader.k(value);
                    if ((value = element.e["aboveAverage"]) != null)
                        aboveAverage = ExtValueReader.k(value);
                    if ((value = element.e["equalAverage"]) != null)
                        equalAverage = ExtValueReader.k(value);
                    if ((value = element.e["stdDev"]) != null)
                        stdDev = System.Convert.ToInt32(value);
                    // Formula text comes from string items inside formula child elements. Every
                    // such string is decoded and kept in document order, so the CellIs case can
                    // add several formulas while the other cases use only the first.
                    ReaderList? children = element.e["c_"] as ReaderList;
                    if (children != null)
                    {
                        foreach (object child in children)
                        {
                            ReaderElement? formulaElement;
                            if ((formulaElement = child as ReaderElement) != null && formulaElement.c == "formula")
                            {
                                ReaderList? formulaChildren = formulaElement.e["c_"] as ReaderList;
                                if (formulaChildren != null)
                                {
                                    foreach (object formulaItem in formulaChildren)
                                    {
                                        // Non-string items inside a formula element are ignored.
                                        if (formulaItem is string)
                                        {
                                            string formulaText = (string) formulaItem;
                                            formulaText = TextDecoder.Decode(formulaText!);
                                            formulas.Add(formulaText);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    IconSetRule iconSet;
                    // A rule type with no case here builds nothing, so currentRule keeps whatever
                    // value it already held.
                    switch (rule_Type)
                    {
                        case ConditionalFormatType.CellIs:
                            CellValueRule cellIs = new CellValueRule();
                            cellIs.r = rule_Type;
                            // The operator string is parsed case-insensitively into
                            // ComparisonOperator; a CellIs rule with no operator attribute passes
                            // null, and Enum.Parse throws.
                            cellIs.Operator = (ComparisonOperator) System.Enum.Parse(typeof (ComparisonOperator), oper!, true);
                            cellIs.s = dxfId;
                            cellIs.a = priority;
                            cellIs.t = stopIfTrue;
                            // Each collected formula becomes a ValidationValue of the Custom
                            // validation type, kept in file order.
                            foreach (string formula in formulas)
                                cellIs.Formulas.Add(new ValidationValue((object) formula, FormatContext.e, ValidationType.Custom));
                            this.currentRule = (ConditionalFormatRule?) cellIs;
                            break;
                        case ConditionalFormatType.BeginsWith:
                        case ConditionalFormatType.ContainsText:
                        case ConditionalFormatType.EndsWith:
                        case ConditionalFormatType.NotContainsText:
                            TextRule textRule = new TextRule();
                            textRule.r = rule_Type;
                            TextRuleOperator textOperator = TextRuleOperator.ContainsText;
                            // TryParse does not throw, so a missing or unknown operator still
                            // produces a TextRule.
                            System.Enum.TryParse<TextRuleOperator>(oper, true, out textOperator);
                            textRule.Kind = textOperator;
                            textRule.s = dxfId;
                            ((ConditionalFormatRule) textRule).a = priority;
                            textRule.t = stopIfTrue;
                            // Text holds the raw text attribute, or null when it is absent, while
                            // Formula is filled from the first formula only.
                            textRule.Text = text;
                            if (formulas != null && formulas.Count > 0)
                                textRule.Formula.SetValue(ExtValueReader.ToRuleFormula(formulas[0])!, FormatContext.e);
                            this.currentRule = (ConditionalFormatRule?) textRule;
                            break;
                        case ConditionalFormatType.ContainsBlanks:
                        case ConditionalFormatType.ContainsErrors:
                        case ConditionalFormatType.Expression:
                        case ConditionalFormatType.NotContainsBlanks:
                        case ConditionalFormatType.NotContainsErrors:
                            // Blank, error and expression rules share BlankOrErrorRule; the
                            // specific kind is kept only in the rule_Type value stored in r.
                            BlankOrErrorRule expression = new BlankOrErrorRule();
                            expression.r = rule_Type;
                            expression.s = dxfId;
                            ((ConditionalFormatRule) expression).a = priority;
                            expression.t = stopIfTrue;
                            if (formulas != null && formulas.Count > 0)
                                expression.Formula.SetValue(ExtValueReader.ToRuleFormula(formulas[0])!, FormatContext.e);
                            this.currentRule = (ConditionalFormatRule?) expression;
                            break;
                        case ConditionalFormatType.TimePeriod:
                            DateOccurringRule timePeriodRule = new DateOccurringRule();
                            timePeriodRule.r = rule_Type;
                            timePeriodRule.s = dxfId;
                            ((ConditionalFormatRule) timePeriodRule).a = priority;
                            timePeriodRule.t = stopIfTrue;
                            // Period takes the parsed timePeriod, or Today when the attribute is
                            // absent; that attribute is matched case-insensitively like the type.
                            timePeriodRule.Period = timePeriod;
                            if (formulas != null && formulas.Count > 0)
                                timePeriodRule.Formula.SetValue(ExtValueReader.ToRuleFormula(formulas[0])!, FormatContext.e);
                            this.currentRule = (ConditionalFormatRule?) timePeriodRule;
                            break;
                        case ConditionalFormatType.Top10:
                            TopBottomRule top10 = new TopBottomRule();
                            top10.r = rule_Type;
                            top10.s = dxfId;
                            ((ConditionalFormatRule) top10).a = priority;
                            top10.t = stopIfTrue;
                            // Bottom, Rank and Percent come straight from the attributes; a
                            // missing rank stays 0.
                            top10.Bottom = bottom;
                            top10.Rank = rank;
                            top10.Percent = percent;
                            this.currentRule = (ConditionalFormatRule?) top10;
                            break;
                        case ConditionalFormatType.DuplicateValues:
                        case ConditionalFormatType.UniqueValues:
                            DuplicateRule duplicates = new DuplicateRule();
                            duplicates.r = rule_Type;
                            duplicates.s = dxfId;
                            ((ConditionalFormatRule) duplicates).a = priority;
                            duplicates.t = stopIfTrue;
                            // Only UniqueValues changes Duplicates; DuplicateValues keeps whatever
                            // value the DuplicateRule constructor sets.
                            if (rule_Type == ConditionalFormatType.UniqueValues)
                                duplicates.Duplicates = false;
                            this.currentRule = (ConditionalFormatRule?) duplicates;
                            break;
                        case ConditionalFormatType.AboveAverage:
                            AverageRule aboveAverageRule = new AverageRule();
                            aboveAverageRule.r = rule_Type;
                            aboveAverageRule.s = dxfId;
                            ((ConditionalFormatRule) aboveAverageRule).a = priority;
                            aboveAverageRule.t = stopIfTrue;
                            // Reversed inverts aboveAverage. A missing attribute defaults
                            // aboveAverage to true and gives Reversed false, while an attribute
                            // that resolves to false gives Reversed true. Inclusive and Threshold
                            // copy equalAverage and stdDev.
                            aboveAverageRule.Reversed = !aboveAverage;
                            aboveAverageRule.Inclusive = equalAverage;
                            aboveAverageRule.Threshold = stdDev;
                            this.currentRule = (ConditionalFormatRule?) aboveAverageRule;
                            break;
                        case ConditionalFormatType.ColorScale:
                            // Color scales do not take dxfId; their settings come from the cfvo
                            // and color children of a nested colorScale element.
                            ColorScaleRule colorScale = new ColorScaleRule();
                            colorScale.r = rule_Type;
                            colorScale.a = priority;
                            colorScale.t = stopIfTrue;
                            // The cfRule's children are scanned again here; formula elements were
                            // handled earlier, and only colorScale elements matter now.
                            ReaderList? colorScaleChildren = element.e["c_"] as ReaderList;
                            if (colorScaleChildren != null)
                            {
                                foreach (object colorScaleChild in colorScaleChildren)
                                {
                                    ReaderElement? colorScaleElement;
                                    if ((colorScaleElement = colorScaleChild as ReaderElement) != null && colorScaleElement.c == "colorScale")
                                    {
                                        ReaderList? colorScaleItems = colorScaleElement.e["c_"] as ReaderList;
                                        if (colorScaleItems != null)
                                        {
                                            foreach (object colorScaleItem in colorScaleItems)
                                            {
                                                ReaderElement? itemElement;
                                                if ((itemElement = colorScaleItem as ReaderElement) != null)
                                                {
                                                    if (itemElement.c == "cfvo")
                                                    {
                                                        // The cfvo type is parsed before val because
                                                        // ToThresholdValue takes that type to convert val;
                                                        // criteria and colors are appended in document
                                                        // order.
                                                        ConditionalFormatValue cfvo = new ConditionalFormatValue();
                                                        if ((value = itemElement.e["type"]) != null)
                                                            cfvo.iqo = (ValueObjectType) System.Enum.Parse(typeof (ValueObjectType), (value as string)!, true);
                                                        if ((value = itemElement.e["val"]) != null)
                                                            cfvo.b = ExtValueReader.ToThresholdValue(cfvo.iqo, value);
                                                        colorScale.criteria.Add(cfvo);
                                                    }
                                                    else if (itemElement.c == "color")
                                                        colorScale.colors.Add(ExtValueReader.ReadColor(itemElement));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // ScaleType is set only when the counts match: 2 criteria with 2
                            // colors gives TwoColorScale, and 3 with 3 gives ThreeColorScale. Any
                            // other combination, such as 3 criteria with 2 colors, leaves the
                            // constructor's ScaleType.
                            if (colorScale.criteria.Count == 2)
                            {
                                if (colorScale.colors.Count == 2)
                                    colorScale.ScaleType = ColorScaleType.TwoColorScale;
                            }
                            else if (colorScale.criteria.Count == 3 && colorScale.colors.Count == 3)
                                colorScale.ScaleType = ColorScaleType.ThreeColorScale;
                            this.currentRule = (ConditionalFormatRule?) colorScale;
                            break;
                        case ConditionalFormatType.DataBar:
                            // Data bars also do not take dxfId; the flag at starts true here and
                            // is cleared as soon as an extLst child is seen.
                            DataBarFormat dataBar = new DataBarFormat();
                            dataBar.r = rule_Type;
                            dataBar.a = priority;
                            dataBar.t = stopIfTrue;
                            dataBar.at = true;
                            ReaderList? dataBarChildren = element.e["c_"] as ReaderList;
                            if (dataBarChildren != null)
                            {
                                foreach (object dataBarChild in dataBarChildren)
                                {
                                    ReaderElement? dataBarElement;
                                    if ((dataBarElement = dataBarChild as ReaderElement) != null)
                                    {
                                        if (dataBarElement.c == "dataBar")
                                        {
                                            // showValue is read as an integer, where any nonzero
                                            // value means true.
                                            if ((value = dataBarElement.e["showValue"]) != null)
                                                dataBar.@as = System.Convert.ToInt32(value) != 0;
                                            ReaderList? dataBarItems = dataBarElement.e["c_"] as ReaderList;
                                            if (dataBarItems != null)
                                            {
                                                foreach (object dataBarItem in dataBarItems)
                                                {
                                                    ReaderElement? itemElement;
                                                    if ((itemElement = dataBarItem as ReaderElement) != null)
                                                    {
                                                        if (itemElement.c == "cfvo")
                                                        {
                                                            ConditionalFormatValue cfvo = new ConditionalFormatValue();
                                                            if ((value = itemElement.e["type"]) != null)
                                                                cfvo.iqo = (ValueObjectType) System.Enum.Parse(typeof (ValueObjectType), (value as string)!, true);
                                                            if ((value = itemElement.e["val"]) != null)
                                                            {
                                                                // A val that is empty or whitespace is replaced by 0
                                                                // before conversion, so val=" " is handled like
                                                                // val="0"; other values pass through unchanged.
                                                                if (value is string valText && string.IsNullOrWhiteSpace(valText))
                                                                    cfvo.b = ExtValueReader.ToThresholdValue(cfvo.iqo, (object) 0);
                                                                else
                                                                    cfvo.b = ExtValueReader.ToThresholdValue(cfvo.iqo, value);
                                                            }
                                                            dataBar.iqp.Add(cfvo);
                                                        }
                                                        else if (itemElement.c == "color")
                                                            dataBar.ar = ExtValueReader.ReadColor(itemElement);
                                                    }
                                                }
                                            }
                                        }
                                        else if (dataBarElement.c == "extLst")
                                        {
                                            // Seeing extLst clears at regardless of what the
                                            // extension list contains.
                                            dataBar.at = false;
                                            ReaderList? extItems = dataBarElement.e["c_"] as ReaderList;
                                            if (extItems != null)
                                            {
                                                foreach (object extItem in extItems)
                                                {
                                                    ReaderElement? extElement;
                                                    if ((extElement = extItem as ReaderElement) != null && extElement.c == "ext")
                                                    {
                                                        ReaderList? extChildren = extElement.e["c_"] as ReaderList;
                                                        if (extChildren != null)
                                                        {
                                                            foreach (object extChild in extChildren)
                                                            {
                                                                ReaderElement? idElement;
                                                                if ((idElement = extChild as ReaderElement) != null && idElement.c == "id")
                                                                {
                                                                    ReaderList? idItems = idElement.e["c_"] as ReaderList;
                                                                    if (idItems != null)
                                                                    {
                                                                        // Each item under id overwrites d, so the last one
                                                                        // wins; a non-string item sets d to null because the
                                                                        // as cast fails.
                                                                        foreach (object idItem in idItems)
                                                                            ((ConditionalFormatRule) dataBar).d = idItem as string;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            this.currentRule = (ConditionalFormatRule?) dataBar;
                            break;
                        case ConditionalFormatType.IconSet:
                            // Icon sets also do not take dxfId; their settings come from the
                            // nested iconSet element.
                            iconSet = new IconSetRule();
                            iconSet.r = rule_Type;
                            ((ConditionalFormatRule) iconSet).a = priority;
                            iconSet.t = stopIfTrue;
                            ReaderList? iconSetChildren = element.e["c_"] as ReaderList;
                            if (iconSetChildren != null)
                            {
                                foreach (object iconSetChild in iconSetChildren)
                                {
                                    ReaderElement? iconSetElement;
                                    if ((iconSetElement = iconSetChild as ReaderElement) != null && iconSetElement.c == "iconSet")
                                    {
                                        // These flags are read as integers and then converted, so
                                        // "1" gives true and "0" gives false.
                                        if ((value = iconSetElement.e["showValue"]) != null)
                                            iconSet.@as = System.Convert.ToBoolean(System.Convert.ToInt32(value));
                                        if ((value = iconSetElement.e["iconSet"]) != null)
                                            iconSet.b = IconSetCatalog.ParseIconSet((value as string)!);
                                        if ((value = iconSetElement.e["percent"]) != null)
                                            iconSet.bh = System.Convert.ToBoolean(System.Convert.ToInt32(value));
                                        if ((value = iconSetElement.e["reverse"]) != null)
                                            iconSet.bi = System.Convert.ToBoolean(System.Convert.ToInt32(value));
                                        ReaderList? iconSetItems = iconSetElement.e["c_"] as ReaderList;
                                        if (iconSetItems != null)
                                        {
                                            // A fresh list is built for each iconSet element and
                                            // replaces iqu, so only the cfvo entries of the last
                                            // iconSet element remain.
                                            List<ConditionalFormatValue> cfvoList = new List<ConditionalFormatValue>();
                                            foreach (object iconSetItem in iconSetItems)
                                            {
                                                ReaderElement? itemElement;
                                                if ((itemElement = iconSetItem as ReaderElement) != null && itemElement.c == "cfvo")
                                                {
                                                    ConditionalFormatValue cfvo = new ConditionalFormatValue();
                                                    if ((value = itemElement.e["type"]) != null)
                                                        cfvo.iqo = (ValueObjectType) System.Enum.Parse(typeof (ValueObjectType), (value as string)!, true);
                                                    if ((value = itemElement.e["val"]) != null)
                                                        cfvo.b = ExtValueReader.ToThresholdValue(cfvo.iqo, value);
                                                    // gte is read the same integer-to-bool way; when it
                                                    // is absent, c keeps its constructor value.
                                                    if ((value = itemElement.e["gte"]) != null)
                                                        cfvo.c = System.Convert.ToBoolean(System.Convert.ToInt32(value));
                                                    cfvoList.Add(cfvo);
                                                }
                                            }
                                            iconSet.iqu = cfvoList;
                                        }
                                    }
                                }
                            }
                            this.currentRule = (ConditionalFormatRule?) iconSet;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the attributes of the conditionalFormatting element itself; tokens other than
        /// property names are ignored.
        /// </summary>
        public override void ReadAttribute(JsonReader jsonReader)
        {
            if (jsonReader.aaq() != JsonTokenType.PropertyName)
                return;
            string? aao = jsonReader.aao() as string;
            if (aao == "sqref")
                this.range = CellRangeList.Parse(jsonReader.aam(), ListSeparator.Space);
            else if (aao == "pivot")
                this.isPivot = jsonReader.aak() != 0;
        }

        /// <summary>
        /// Completes the element: it attaches range and pivot flag to currentRule, resets those
        /// fields, and stores the rule if it qualifies. currentRule is dereferenced without a null
        /// check, so a cfRule must have been read before this runs.
        /// </summary>
        public override void Apply()
        {
            base.Apply();
            this.currentRule!.bu = this.range;
            this.currentRule.y = this.isPivot;
            // Resetting here keeps these values from carrying over into the next element read by
            // this instance.
            this.isPivot = false;
            this.range = null;
            // A rule without a range is dropped, as is any rule when IncludeStyles is off. Because
            // && short-circuits, ValidateFormulas runs only when both earlier conditions hold.
            if (this.currentRule.bu != null && this.a.bs.IncludeStyles 
                                   && ValidateFormulas(this.worksheet, this.currentRule, this.a.bs.InvalidFormulaHandling))
                this.formulaCache.bv.Add(this.currentRule);
            // Clearing currentRule means the next element starts without a rule.
            this.currentRule = (ConditionalFormatRule?) null;
        }
        /// <summary>
        /// Delegates to ConditionalFormatValidator.j and hands it a callback that logs the caught
        /// exception with the sheet name, rule range and handling mode; the returned bool decides
        /// whether Apply keeps the rule.
        /// </summary>
        private static bool ValidateFormulas(Worksheet2 sheet, ConditionalFormatRule item, InvalidFormulaHandling handling)
        {
            return ConditionalFormatValidator.j(sheet, item, handling, (e, h) => ConditionalFormattingReader.logger.LogWarning((System.Exception) e, "Catch InvalidFormulaException in conditional format formula: sheet[{SheetName}], range[{Range}], handling[{InvalidFormulaHandling}]", sheet.Name, item.bu, h));
        }

        /// <summary>
        /// Shared by all instances and used from the ValidateFormulas callback.
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.a<ConditionalFormattingReader>();
    }
}
