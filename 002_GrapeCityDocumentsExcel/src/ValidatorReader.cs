using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Writes a data validation rule in the workbook's JSON form and reads it back: one object
    /// with "ranges" (range objects of row/col/rowCount/colCount), "type", "operator", "value1"
    /// and "value2" (the two formulas or values as text), the flags and the messages under the
    /// rule's member names in camelCase. The reader reads exactly what the writer writes.
    /// </summary>
    internal class ValidatorReader
    {
        /// <summary>Writes one rule object.</summary>
        public void Write(DataValidationRule rule, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("ranges");
            writer.WriteStartArray();
            if (rule.Ranges != null)
            {
                foreach (CellRange5 range in rule.Ranges)
                    StyleConverter3.WriteRangeAttributes(range, writer);
            }
            writer.WriteEndArray();
            writer.WriteProperty("type", (int)rule.Type);
            writer.WriteProperty("operator", (int)rule.Operator);
            string value1 = rule.e(FormulaIndex.Formula1, OutputFormat.General, FormatContext.Invariant, null);
            if (value1 != null)
                writer.WriteProperty("value1", value1);
            string value2 = rule.e(FormulaIndex.Formula2, OutputFormat.General, FormatContext.Invariant, null);
            if (value2 != null)
                writer.WriteProperty("value2", value2);
            writer.WriteProperty("imeMode", (int)rule.ImeMode);
            writer.WriteProperty("allowBlank", rule.AllowBlank);
            writer.WriteProperty("showErrorMessage", rule.ShowErrorMessage);
            writer.WriteProperty("showInputMessage", rule.ShowInputMessage);
            writer.WriteProperty("showDropDown", rule.ShowDropDown);
            writer.WriteProperty("errorStyle", (int)rule.ErrorStyle);
            if (rule.ErrorTitle != null)
                writer.WriteProperty("errorTitle", rule.ErrorTitle);
            if (rule.ErrorMessage != null)
                writer.WriteProperty("errorMessage", rule.ErrorMessage);
            if (rule.PromptTitle != null)
                writer.WriteProperty("promptTitle", rule.PromptTitle);
            if (rule.Prompt != null)
                writer.WriteProperty("prompt", rule.Prompt);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads the rule object the reader stands on. The rule takes the given ranges, or, when
        /// they are null, the ones the object names. A value that is no object gives null.
        /// </summary>
        public static DataValidationRule ReadRule(CellRangeList ranges, JsonTokenReader reader)
        {
            if (reader.nw != JsonTokenType2.StartObject)
                return null;
            Dictionary<string, object> data = new Dictionary<string, object>();
            StyleConverter3.ReadPropertiesInto(data, reader);
            return Build(ranges, data);
        }

        /// <summary>
        /// Reads a cell style's validator object, which applies to the style's range; with no
        /// range, to the ranges the object names.
        /// </summary>
        public static DataValidationRule Read(CellRange5? range, JsonTokenReader reader)
        {
            return ReadRule(range.HasValue ? new CellRangeList { range.Value } : null, reader);
        }

        /// <summary>Adds the rule a cell style's validator properties give, on the style's range, to the sheet.</summary>
        public void Apply(Worksheet2 sheet, CellRange5 range, Dictionary<string, object> data)
        {
            if (data == null)
                return;
            sheet.DataValidations.Rules.Add(Build(new CellRangeList { range }, data));
        }

        private static DataValidationRule Build(CellRangeList ranges, Dictionary<string, object> data)
        {
            DataValidationRule rule = new DataValidationRule();
            if (ranges == null)
            {
                ranges = new CellRangeList();
                if (data.TryGetValue("ranges", out object rangeValue))
                {
                    if (rangeValue is List<Dictionary<string, object>> rangeItems)
                    {
                        foreach (Dictionary<string, object> item in rangeItems)
                        {
                            CellRange5? range = StyleConverter3.ReadRangeFromDictionary(item);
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
            }
            // The ranges and the type come first: the formulas are anchored at the first cell and
            // typed by the rule's type when they are set.
            rule.Ranges = ranges;
            rule.Type = (ValidationType)Int(data, "type", 0);
            rule.Operator = (ValidationOperator2)Int(data, "operator", 0);
            if (data.TryGetValue("value1", out object value1) && value1 != null)
                rule.f(FormulaIndex.Formula1, value1);
            if (data.TryGetValue("value2", out object value2) && value2 != null)
                rule.f(FormulaIndex.Formula2, value2);
            rule.ImeMode = (IMEModeType)Int(data, "imeMode", 0);
            rule.AllowBlank = Bool(data, "allowBlank", true);
            rule.ShowErrorMessage = Bool(data, "showErrorMessage", true);
            rule.ShowInputMessage = Bool(data, "showInputMessage", true);
            rule.ShowDropDown = Bool(data, "showDropDown", false);
            rule.ErrorStyle = (ValidationAlertStyle2)Int(data, "errorStyle", 0);
            rule.ErrorTitle = Str(data, "errorTitle");
            rule.ErrorMessage = Str(data, "errorMessage");
            rule.PromptTitle = Str(data, "promptTitle");
            rule.Prompt = Str(data, "prompt");
            return rule;
        }

        private static int Int(Dictionary<string, object> data, string name, int fallback)
        {
            return data.TryGetValue(name, out object value) && value != null ? Convert.ToInt32(value, FormatContext.e) : fallback;
        }

        private static bool Bool(Dictionary<string, object> data, string name, bool fallback)
        {
            return data.TryGetValue(name, out object value) && value != null ? Convert.ToBoolean(value, FormatContext.e) : fallback;
        }

        private static string Str(Dictionary<string, object> data, string name)
        {
            return data.TryGetValue(name, out object value) ? value?.ToString() : null;
        }
    }
}
