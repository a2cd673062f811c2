/*
 * Writes the worksheet's date-occurring rules as a "dateOccurringRules" JSON array, taking them
 * from the list under PivotTables.Rules and keeping only those with a Period value of 10 or more.
 * Each rule becomes an object with its type, ranges, stop flag and priority, plus a style when it
 * has a format index.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel;
internal class DateOccurringRulesPart : ExportPart
{
	private readonly Worksheet2 _worksheet;

	public DateOccurringRulesPart(Worksheet2 worksheet)
		: base("dateOccurringRules")
	{
		_worksheet = worksheet;
	}

	public override void WriteElement(JsonWriterBase writer)
	{
		List<DateOccurringRule> list = new List<DateOccurringRule>();
		if (_worksheet.PivotTables.Rules != null && _worksheet.PivotTables.Rules.Count > 0)
		{
			for (int i = 0; i < _worksheet.PivotTables.Rules.Count; i++)
			{
				ConditionalFormat2 conditionalFormattingRule = _worksheet.PivotTables.Rules[i];
				if (conditionalFormattingRule != null && conditionalFormattingRule is DateOccurringRule && (int)((DateOccurringRule)conditionalFormattingRule).Period >= 10)
				{
					list.Add((DateOccurringRule)conditionalFormattingRule);
				}
			}
		}
		// With no qualifying rules, no property is written at all, not even an empty array.
		if (list.Count == 0)
		{
			return;
		}
		writer.WritePropertyName2("dateOccurringRules");
		writer.BeginArray();
		foreach (DateOccurringRule rule in list)
		{
			writer.BeginObject();
			writer.WriteIntProperty("ruleType", 4);
			writer.WriteIntProperty("type", (int)rule.Period);
			writer.WritePropertyName2("ranges");
			writer.BeginArray();
			foreach (CellRange5 item in rule.Context)
			{
				CellRange5 cellRange = item;
				// Oversized ranges are clamped before writing, so a RowCount of 2000000 is written
				// as 1048576.
				cellRange.RowCount = Math.Min(cellRange.RowCount, 1048576);
				cellRange.ColumnCount = Math.Min(cellRange.ColumnCount, 16384);
				ValueWriter.WriteCellRange(cellRange, writer);
			}
			writer.EndArray();
			writer.WriteBoolProperty("stopIfTrue", rule.StopIfTrue);
			writer.WriteIntProperty("priority", ((ConditionalFormat2)rule).Priority);
			if (rule.DxfId >= 0)
			{
				writer.WritePropertyName2("style");
				FontInfo2 dxf = null;
				// WriteStyle gets the font of the first range's top-left cell, or null when the
				// rule has no ranges.
				if (rule.Context.Count > 0)
				{
					dxf = _worksheet.GetCellFormat(rule.Context[0].Row, rule.Context[0].Column).Font;
				}
				StateRulesSerializer.WriteStyle(_worksheet.Book, rule.DxfId, writer, dxf);
			}
			writer.EndObject();
		}
		writer.EndArray();
	}
}
