/*
 * Writes a worksheet's conditional formats, ignored errors, hyperlinks, table parts and sparkline
 * extension list into the sheet's JSON part, each as an ExportPart that skips its body when the
 * sheet has nothing of that kind. Every element is a JSON object whose XmlNames.NodePrefix
 * property names it, with attributes as properties and child elements in an array under
 * XmlNames.ColorPrefix. The hyperlink and table parts share one relationship numbering: both start
 * after the count of worksheet.Conditions.Tables, hyperlinks take their ids first, and
 * TablePartsPart recounts the same links so its ids follow on. Enum names become attribute values
 * by lower-casing their first letter, and formulas lose their leading "=".
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's conditional formats in its JSON part: a conditionalFormatting element per rule
    /// (its ranges as sqref, pivot when it is a pivot table's) holding the cfRule (type, dxfId,
    /// priority, stopIfTrue, the operator and the kind's own attributes, the formulas, and the
    /// colorScale, dataBar or iconSet with their cfvo and colours), as ConditionalFormattingReader
    /// reads one rule back from each element; nothing is written when the sheet has none.
    /// </summary>
    internal class ConditionalFormattingPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public ConditionalFormattingPart(Worksheet2 worksheet)
            : base("conditionalFormatting")
        {
            this.worksheet = worksheet;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            // The rules come from worksheet.PivotTables.bv; a null list writes nothing, and
            // neither does an empty one, because the loop then emits no element.
            IList<ConditionalFormat2> rules = worksheet.PivotTables.bv;
            if (rules == null)
            {
                return;
            }
            foreach (ConditionalFormat2 rule in rules)
            {
                // A rule with no ranges is skipped because its sqref would be empty, and kinds
                // outside IsWritten are left to their own parts, so each rule appears in exactly
                // one place.
                if (rule == null || rule.bu == null || rule.bu.Count == 0 || !IsWritten(rule))
                {
                    continue;
                }
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, Name);
                writer.WriteStringProperty("sqref", Sqref(rule.bu));
                // The pivot flag is written only when set, so a rule that does not belong to a
                // pivot table carries no pivot attribute at all.
                if (rule.y)
                {
                    writer.WriteStringProperty("pivot", "1");
                }
                // Each conditionalFormatting element holds exactly one cfRule in its child array,
                // matching the one rule the reader takes back per element.
                writer.WritePropertyName2(XmlNames.ColorPrefix);
                writer.BeginArray();
                WriteRule(writer, rule);
                writer.EndArray();
                writer.EndObject();
            }
        }

        /// <summary>The rule kinds the reader takes back (the others are written by their own parts).</summary>
        private static bool IsWritten(ConditionalFormat2 rule)
        {
            return rule is CellValueRule || rule is TextRule || rule is BlankOrErrorRule || rule is DateOccurringRule
                || rule is TopBottomRule || rule is DuplicateRule || rule is AverageRule || rule is ColorScaleRule
                || rule is DataBarFormat || rule is IconSetRule;
        }

        /// <summary>
        /// Joins every range's ToString text with a single space, so a rule on two ranges gives
        /// their two texts separated by one space, and a single range gives its text alone.
        /// </summary>
        private static string Sqref(CellRangeList ranges)
        {
            List<string> parts = new List<string>();
            foreach (CellRange5 range in ranges)
            {
                parts.Add(range.ToString());
            }
            return string.Join(" ", parts);
        }

        private void WriteRule(JsonWriterBase writer, ConditionalFormat2 rule)
        {
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "cfRule");
            // The type attribute is the rule's r enum name camel-cased, so the enum member names
            // must match the attribute values the reader expects.
            writer.WriteStringProperty("type", CamelCase(rule.r.ToString()));
            // Scales, bars and icon sets carry no differential format, so dxfId is left out for
            // them even when s is set; a negative s also means no dxfId.
            if (rule.s >= 0 && !(rule is ColorScaleRule) && !(rule is DataBarFormat) && !(rule is IconSetRule))
            {
                writer.WriteIntProperty("dxfId", DxfId(rule.s));
            }
            // Priority is always written, even when zero, while stopIfTrue is written only when
            // set.
            writer.WriteIntProperty("priority", rule.a);
            if (rule.t)
            {
                writer.WriteIntProperty("stopIfTrue", 1);
            }
            // Formulas are gathered first so they can all be written as formula elements ahead of
            // any colorScale, dataBar or iconSet element in the same child array.
            List<string> formulas = new List<string>();
            switch (rule)
            {
                case CellValueRule cellIs:
                    // A cell-value rule's operator comes from its Operator enum name, and each of
                    // its formulas becomes one formula element, in order.
                    writer.WriteStringProperty("operator", CamelCase(cellIs.Operator.ToString()));
                    foreach (ValidationValue formula in cellIs.Formulas)
                    {
                        formulas.Add(FormulaText(formula));
                    }
                    break;
                case TextRule text:
                    // A text rule writes its Kind as the operator and the text only when it is not
                    // null.
                    writer.WriteStringProperty("operator", CamelCase(text.Kind.ToString()));
                    if (text.Text != null)
                    {
                        writer.WriteStringProperty("text", text.Text);
                    }
                    formulas.Add(FormulaText(text.Formula));
                    break;
                // Blank and error rules write no attributes of their own; only their one formula
                // distinguishes them.
                case BlankOrErrorRule expression:
                    formulas.Add(FormulaText(expression.Formula));
                    break;
                case DateOccurringRule timePeriod:
                    writer.WriteStringProperty("timePeriod", CamelCase(timePeriod.Period.ToString()));
                    formulas.Add(FormulaText(timePeriod.Formula));
                    break;
                case TopBottomRule top10:
                    // Rank is always written; bottom and percent appear only when true, so a plain
                    // top-N rule carries rank alone.
                    writer.WriteIntProperty("rank", top10.Rank);
                    if (top10.Bottom)
                    {
                        writer.WriteIntProperty("bottom", 1);
                    }
                    if (top10.Percent)
                    {
                        writer.WriteIntProperty("percent", 1);
                    }
                    break;
                case AverageRule average:
                    // Above-average is the default, so aboveAverage="0" is written only for a
                    // reversed rule.
                    if (average.Reversed)
                    {
                        writer.WriteIntProperty("aboveAverage", 0);
                    }
                    if (average.Inclusive)
                    {
                        writer.WriteIntProperty("equalAverage", 1);
                    }
                    // A zero threshold writes no stdDev, so only a rule with a non-zero threshold
                    // carries one, written as an int.
                    if (average.Threshold != 0)
                    {
                        writer.WriteIntProperty("stdDev", (int)average.Threshold);
                    }
                    // A DuplicateRule matches no case here, so it is written with only type,
                    // dxfId, priority and stopIfTrue, and no formulas.
                    break;
            }
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (string formula in formulas)
            {
                // Null formulas, from a missing rule formula in FormulaText, and empty ones are
                // skipped rather than written as empty formula elements.
                if (string.IsNullOrEmpty(formula))
                {
                    continue;
                }
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "formula");
                writer.WritePropertyName2(XmlNames.ColorPrefix);
                writer.BeginArray();
                // The formula text is the only item in the formula element's child array.
                writer.WriteString(formula);
                writer.EndArray();
                writer.EndObject();
            }
            switch (rule)
            {
                case ColorScaleRule colorScale:
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "colorScale");
                    writer.WritePropertyName2(XmlNames.ColorPrefix);
                    writer.BeginArray();
                    // All of the thresholds are written before all of the colours, rather than
                    // interleaved pairs.
                    foreach (ConditionalFormatValue cfvo in colorScale.criteria)
                    {
                        WriteCfvo(writer, cfvo, false);
                    }
                    foreach (ThemeColor2 color in colorScale.colors)
                    {
                        WriteColor(writer, "color", color);
                    }
                    writer.EndArray();
                    writer.EndObject();
                    break;
                case DataBarFormat dataBar:
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "dataBar");
                    // showValue is written only as 0, when the @as flag is off; a bar that shows
                    // its value carries no attribute.
                    if (!dataBar.@as)
                    {
                        writer.WriteIntProperty("showValue", 0);
                    }
                    writer.WritePropertyName2(XmlNames.ColorPrefix);
                    writer.BeginArray();
                    foreach (ConditionalFormatValue cfvo in dataBar.iqp)
                    {
                        WriteCfvo(writer, cfvo, false);
                    }
                    // A data bar writes exactly one colour, taken from ar, after its thresholds.
                    WriteColor(writer, "color", dataBar.ar);
                    writer.EndArray();
                    writer.EndObject();
                    break;
                case IconSetRule iconSet:
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "iconSet");
                    // The icon set's name comes from b.ToName(), and the flags after it are
                    // written only when they differ from the default.
                    writer.WriteStringProperty("iconSet", iconSet.b.ToName());
                    if (!iconSet.@as)
                    {
                        writer.WriteIntProperty("showValue", 0);
                    }
                    if (iconSet.bh)
                    {
                        writer.WriteIntProperty("percent", 1);
                    }
                    if (iconSet.bi)
                    {
                        writer.WriteIntProperty("reverse", 1);
                    }
                    writer.WritePropertyName2(XmlNames.ColorPrefix);
                    writer.BeginArray();
                    foreach (ConditionalFormatValue cfvo in iconSet.iqu)
                    {
                        // Passing true makes WriteCfvo consider the gte attribute, which only
                        // icon-set thresholds carry.
                        WriteCfvo(writer, cfvo, true);
                    }
                    writer.EndArray();
                    writer.EndObject();
                    break;
            }
            writer.EndArray();
            writer.EndObject();
        }

        /// <summary>
        /// A rule's differential format as the package's style part numbers it: the book's index
        /// as the export's style build mapped it into the cell styles it writes (Maps.RowMap, which
        /// the loader maps back through LoadOptions.DifferentialFormats), else the book's own.
        /// </summary>
        private int DxfId(int bookIndex)
        {
            int index;
            // Without a parent, maps or a mapping for this index, the book's index passes through
            // unchanged, so an unmapped index of 3 is written as 3.
            if (Parent != null && Parent.Maps != null && Parent.Maps.RowMap.TryGetValue(bookIndex, out index))
            {
                return index;
            }
            return bookIndex;
        }

        /// <summary>A rule formula without its leading "=", in the file's form.</summary>
        private string FormulaText(ValidationValue formula)
        {
            if (formula == null)
            {
                return null;
            }
            // The formula is rendered in file form against this part's worksheet before the "=" is
            // stripped, so "=A1>5" is written as A1>5.
            string text = formula.GetText(OutputFormat.File, FormatContext.e, worksheet);
            if (text != null && text.StartsWith("=", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }
            return text;
        }

        /// <summary>A threshold (cfvo): its kind, its value (a number, or a formula without its "="), and for an icon set whether it counts from the value up (gte, written when off).</summary>
        private static void WriteCfvo(JsonWriterBase writer, ConditionalFormatValue cfvo, bool iconSet)
        {
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "cfvo");
            writer.WriteStringProperty("type", CamelCase(cfvo.iqo.ToString()));
            if (cfvo.b != null)
            {
                // A string value is a formula or text and only loses a leading "="; any other
                // value, such as a number, is converted with the invariant culture, so 0.5 is
                // written as "0.5" and never "0,5".
                string value = cfvo.b as string;
                if (value == null)
                {
                    value = Convert.ToString(cfvo.b, CultureInfo.InvariantCulture);
                }
                else if (value.StartsWith("=", StringComparison.Ordinal))
                {
                    value = value.Substring(1);
                }
                writer.WriteStringProperty("val", value);
            }
            if (iconSet && !cfvo.c)
            {
                writer.WriteIntProperty("gte", 0);
            }
            writer.EndObject();
        }

        /// <summary>A colour element (CT_Color: rgb, indexed or theme, with its tint) as the colour readers take it back.</summary>
        internal static void WriteColor(JsonWriterBase writer, string name, ThemeColor2 color)
        {
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, name);
            // Only one of rgb, indexed or theme is written, chosen by the colour's Kind; any other
            // kind writes auto="1" instead.
            if (color.Kind == ColorKind.RGB)
            {
                writer.WriteStringProperty("rgb", ThemeColor2.FormatHex(color.Value));
            }
            else if (color.Kind == ColorKind.Index)
            {
                writer.WriteIntProperty("indexed", color.Value);
            }
            else if (color.Kind == ColorKind.Theme)
            {
                writer.WriteIntProperty("theme", color.Value);
            }
            else
            {
                writer.WriteStringProperty("auto", "1");
            }
            // Tint is written only when non-zero, in the invariant culture so the decimal
            // separator is always a point.
            if (color.Tint != 0)
            {
                writer.WriteStringProperty("tint", color.Tint.ToString(CultureInfo.InvariantCulture));
            }
            writer.EndObject();
        }

        /// <summary>
        /// Lower-cases only the first character: "GreaterThan" becomes "greaterThan"; the name must
        /// not be empty, because its first character is read.
        /// </summary>
        private static string CamelCase(string name) => char.ToLowerInvariant(name[0]) + name.Substring(1);
    }

    /// <summary>
    /// A sheet's ignored errors in its JSON part (ignoredErrors): an ignoredError per range and
    /// the checks it ignores (evalError, numberStoredAsText ...), as IgnoredErrorsReader reads them
    /// back; nothing is written when the sheet ignores none.
    /// </summary>
    internal class IgnoredErrorsPart : ExportPart
    {
        /// <summary>
        /// The array's order fixes the order in which the check attributes are written for each
        /// range.
        /// </summary>
        private static readonly KeyValuePair<IgnoredErrorType, string>[] Checks = new[]
        {
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.EvaluationError, "evalError"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.TwoDigitTextYear, "twoDigitTextYear"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.NumberAsText, "numberStoredAsText"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.InconsistentFormula, "formula"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.OmittedCells, "formulaRange"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.UnlockedFormulaCells, "unlockedFormula"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.EmptyCellReferences, "emptyCellReference"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.ListDataValidation, "listDataValidation"),
            new KeyValuePair<IgnoredErrorType, string>(IgnoredErrorType.InconsistentTableFormula, "calculatedColumn"),
        };

        private readonly Worksheet2 worksheet;

        public IgnoredErrorsPart(Worksheet2 worksheet)
            : base("ignoredErrors")
        {
            this.worksheet = worksheet;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            // With no ignored errors the base body is never reached, so the sheet part carries no
            // ignoredErrors element.
            if (IgnoredErrorStore.Of(worksheet).Items.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            // Each stored range maps to a combined IgnoredErrorType value, and every check whose
            // bits are all set in that value becomes its own attribute.
            foreach (KeyValuePair<CellRange5, IgnoredErrorType> item in IgnoredErrorStore.Of(worksheet).Items)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "ignoredError");
                writer.WriteStringProperty("sqref", item.Key.ToString());
                foreach (KeyValuePair<IgnoredErrorType, string> check in Checks)
                {
                    // The test needs every bit of the check to be present, so a value combining
                    // EvaluationError and NumberAsText writes both evalError and
                    // numberStoredAsText as true.
                    if ((item.Value & check.Key) == check.Key)
                    {
                        writer.WriteBoolProperty(check.Value, true);
                    }
                }
                writer.EndObject();
            }
            writer.EndArray();
        }
    }

    /// <summary>
    /// A sheet's hyperlinks in its JSON part (hyperlinks): a hyperlink per link with its cell
    /// range (ref), its place in the workbook (location), tip (tooltip) and shown text (display),
    /// the relationship id of a link the sheet part's relationships list (r:id, numbered as
    /// WorksheetPart.WriteRelationships numbers them: after the pivot tables' ids), and the
    /// visited colour, underline, command and target kept beside it (lossless), as
    /// HyperlinksReader reads them back; nothing is written when the sheet has none.
    /// </summary>
    internal class HyperlinksPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public HyperlinksPart(Worksheet2 worksheet, WorkbookExportContext context)
            : base("hyperlinks", context)
        {
            this.worksheet = worksheet;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            // The hyperlinks are the items of worksheet.Names; with none, no hyperlinks element is
            // written.
            if (worksheet.Names.Items.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            // Ids start one past the count of worksheet.Conditions.Tables: with two such tables,
            // the first link with an id gets rId3.
            int relationship = worksheet.Conditions.Tables.Count + 1;
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (Hyperlink2 link in worksheet.Names.Items)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "hyperlink");
                writer.WriteStringProperty("ref", link.Range.ToString());
                // Only a link that is not external and has a SubAddress takes a relationship id;
                // TablePartsPart counts links by this same test, so the two must stay in step or
                // the table ids collide with link ids.
                if (!link.IsExternal && !string.IsNullOrEmpty(link.SubAddress))
                {
                    writer.WriteStringProperty("r:id", "rId" + (relationship++).ToString(CultureInfo.InvariantCulture));
                }
                if (!string.IsNullOrEmpty(link.Target))
                {
                    writer.WriteStringProperty("location", link.Target);
                }
                if (link.TextToDisplay != null)
                {
                    writer.WriteStringProperty("tooltip", link.TextToDisplay);
                }
                if (link.Description != null)
                {
                    writer.WriteStringProperty("display", link.Description);
                }
                // The underline flag holds only when the link's style has the Underline flag set
                // and its j underline type is Single; any other underline, or a missing style,
                // leaves it false.
                bool underline = link.Style?.nqu != null && (link.Style.nqu.nqj & StyleFlags.Underline) == StyleFlags.Underline && link.Style.nqu.j == UnderlineType.Single;
                // The lossless object is written only when at least one of its four values is
                // present; a Position of 0 counts as absent.
                if (link.Moniker != null || underline || link.Id != null || link.Position != 0)
                {
                    writer.WritePropertyName2("lossless");
                    writer.BeginObject();
                    if (link.Moniker != null)
                    {
                        writer.WriteStringProperty("visitedLinkColor", link.Moniker);
                    }
                    if (underline)
                    {
                        writer.WriteBoolProperty("drawUnderline", true);
                    }
                    if (link.Id != null)
                    {
                        writer.WriteStringProperty("command", link.Id);
                    }
                    if (link.Position != 0)
                    {
                        writer.WriteIntProperty("target", link.Position);
                    }
                    writer.EndObject();
                }
                writer.EndObject();
            }
            writer.EndArray();
        }
    }

    /// <summary>
    /// A sheet's tables in its JSON part (tableParts): a tablePart per table with the relationship
    /// id WorksheetPart.WriteRelationships gives its table part (after the pivot tables' and the
    /// hyperlinks' ids), as TablePartsReader reads them back; nothing is written when the sheet
    /// has no table.
    /// </summary>
    internal class TablePartsPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public TablePartsPart(Worksheet2 worksheet, WorkbookExportContext context)
            : base("tableParts", context)
        {
            this.worksheet = worksheet;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (worksheet.Tables.Tables.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            // The count attribute equals the number of tablePart elements written below.
            writer.WriteIntProperty("count", worksheet.Tables.Tables.Count);
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            // Skips past the same ids HyperlinksPart handed out: with one
            // worksheet.Conditions.Tables entry and two linked hyperlinks, the first table gets
            // rId4.
            int relationship = worksheet.Conditions.Tables.Count + 1;
            foreach (Hyperlink2 link in worksheet.Names.Items)
            {
                if (!link.IsExternal && !string.IsNullOrEmpty(link.SubAddress))
                {
                    relationship++;
                }
            }
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            // Tables are numbered in list order, one consecutive id each, so the ids stay aligned
            // with the order in which the sheet's relationships are written.
            for (int i = 0; i < worksheet.Tables.Tables.Count; i++)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "tablePart");
                writer.WriteStringProperty("r:id", "rId" + (relationship++).ToString(CultureInfo.InvariantCulture));
                writer.EndObject();
            }
            writer.EndArray();
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's extension list in its JSON part (extLst): an ext holding the sheet's sparkline
    /// groups (sparklineGroups: each group's type, flags, scale, line weight and colours, its
    /// date axis formula and its sparklines, each the formula of its data and the cell it sits
    /// in), as ExtensionFormattingReader reads them back (it lists the groups the other way
    /// round, so they are written from the last); nothing is written when the sheet has none.
    /// </summary>
    internal class SheetExtensionListPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public SheetExtensionListPart(Worksheet2 worksheet)
            : base("extLst")
        {
            this.worksheet = worksheet;
        }

        private List<SparklineGroup> Groups
        {
            // The sparkline groups are read from worksheet.Filters; a null list counts as having
            // none.
            get { return worksheet.Filters.SparklineGroups; }
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (Groups != null && Groups.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        /// <summary>
        /// The nesting is fixed: extLst holds one ext, which holds one sparklineGroups, which holds
        /// the groups.
        /// </summary>
        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "ext");
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "sparklineGroups");
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            for (int i = Groups.Count - 1; i >= 0; i--)
            {
                WriteGroup(writer, Groups[i]);
            }
            writer.EndArray();
            writer.EndObject();
            writer.EndArray();
            writer.EndObject();
            writer.EndArray();
        }

        private static void WriteGroup(JsonWriterBase writer, SparklineGroup group)
        {
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "sparklineGroup");
            // Manual max, min and line weight are always written, even when zero.
            writer.WriteDoubleProperty("manualMax", group.ManualMax);
            writer.WriteDoubleProperty("manualMin", group.ManualMin);
            writer.WriteDoubleProperty("lineWeight", group.LineWeight);
            // Any spark type other than Column or Line is written as "stacked".
            writer.WriteStringProperty("type", group.SparkType == SparkType.Column ? "column" : group.SparkType == SparkType.Line ? "line" : "stacked");
            // Every group writes displayEmptyCellsAs; a value other than NotPlotted or
            // Interpolated is written as "zero".
            if (group.DisplayBlanksAs == DisplayBlanksAs.NotPlotted)
            {
                writer.WriteStringProperty("displayEmptyCellsAs", "gap");
            }
            else if (group.DisplayBlanksAs == DisplayBlanksAs.Interpolated)
            {
                writer.WriteStringProperty("displayEmptyCellsAs", "span");
            }
            else
            {
                writer.WriteStringProperty("displayEmptyCellsAs", "zero");
            }
            Flag(writer, "markers", group.ShowMarkers);
            Flag(writer, "high", group.ShowHigh);
            Flag(writer, "low", group.ShowLow);
            Flag(writer, "first", group.ShowFirst);
            Flag(writer, "last", group.ShowLast);
            Flag(writer, "negative", group.ShowNegative);
            Flag(writer, "displayXAxis", group.ShowAxis);
            Flag(writer, "displayHidden", group.ShowHiddenData);
            // The axis types are written only when set, as the stored text itself.
            if (group.MinScale != null)
            {
                writer.WriteStringProperty("minAxisType", group.MinScale);
            }
            if (group.MaxScale != null)
            {
                writer.WriteStringProperty("maxAxisType", group.MaxScale);
            }
            Flag(writer, "rightToLeft", group.IsRightToLeft);
            Flag(writer, "dateAxis", group.DateAxis);
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            Color(writer, "colorSeries", group.SeriesFormat);
            Color(writer, "colorNegative", group.NegativeFormat);
            Color(writer, "colorAxis", group.AxisFormat);
            Color(writer, "colorMarkers", group.MarkerFormat);
            Color(writer, "colorFirst", group.FirstMarkerFormat);
            Color(writer, "colorLast", group.LastMarkerFormat);
            Color(writer, "colorHigh", group.HighMarkerFormat);
            Color(writer, "colorLow", group.LowMarkerFormat);
            // The date axis formula is written only when DateAxis is on, even if the group holds a
            // formula otherwise.
            if (group.DateAxis)
            {
                Text(writer, "f", group.GetFormulaText());
            }
            // The sparklines element is always written; a group with a null sparkline list gets an
            // empty child array.
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "sparklines");
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            if (group.Sparklines != null)
            {
                foreach (Sparkline2 sparkline in group.Sparklines)
                {
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "sparkline");
                    writer.WritePropertyName2(XmlNames.ColorPrefix);
                    writer.BeginArray();
                    // Each sparkline holds its data formula first and then the cell range it sits
                    // in; an empty text leaves its element out.
                    Text(writer, "f", sparkline.GetFormulaText());
                    Text(writer, "sqref", sparkline.Range.ToString());
                    writer.EndArray();
                    writer.EndObject();
                }
            }
            writer.EndArray();
            writer.EndObject();
            writer.EndArray();
            writer.EndObject();
        }

        private static void Flag(JsonWriterBase writer, string name, bool value)
        {
            // A false flag writes nothing, so only set flags appear, each as 1.
            if (value)
            {
                writer.WriteIntProperty(name, 1);
            }
        }

        /// <summary>An element holding one text (a formula, a range), as the reader takes its first item.</summary>
        private static void Text(JsonWriterBase writer, string name, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, name);
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            writer.WriteString(text);
            writer.EndArray();
            writer.EndObject();
        }

        private static void Color(JsonWriterBase writer, string name, ColorValue color)
        {
            // An empty colour writes no element; any other colour is written as an ARGB hex string
            // in its rgb attribute.
            if (color.IsEmpty)
            {
                return;
            }
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, name);
            writer.WriteStringProperty("rgb", ThemeColor2.FormatHex(color.ToArgb()));
            writer.EndObject();
        }
    }
}
