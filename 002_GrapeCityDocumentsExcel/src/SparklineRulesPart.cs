/*
 * Picks every SparklineOptions entry out of the worksheet's PivotTables.Rules list and writes them
 * as a "sparklineRules" JSON array, with WriteRule producing one object per entry. Nothing is
 * written when no such entry exists.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel;
internal class SparklineRulesPart : ExportPart
{
	private readonly Worksheet2 _worksheet;

	public SparklineRulesPart(Worksheet2 worksheet)
		: base("sparklineRules")
	{
		_worksheet = worksheet;
	}

	public override void WriteElement(JsonWriterBase writer)
	{
		List<SparklineOptions> list = new List<SparklineOptions>();
		if (_worksheet.PivotTables.Rules != null && _worksheet.PivotTables.Rules.Count > 0)
		{
			for (int i = 0; i < _worksheet.PivotTables.Rules.Count; i++)
			{
				SparklineOptions sparklineIconSetRule = _worksheet.PivotTables.Rules[i] as SparklineOptions;
				if (sparklineIconSetRule != null)
				{
					list.Add(sparklineIconSetRule);
				}
			}
		}
		if (list.Count == 0)
		{
			return;
		}
		writer.WritePropertyName2("sparklineRules");
		writer.BeginArray();
		foreach (SparklineOptions item in list)
		{
			WriteRule(item, writer);
		}
		writer.EndArray();
	}

	private static void WriteRule(SparklineOptions rule, JsonWriterBase writer)
	{
		writer.BeginObject();
		writer.WriteIntProperty("ruleType", 16);
		writer.WritePropertyName2("ranges");
		writer.BeginArray();
		// A null Context still yields an empty ranges array, and each range is clamped to at most
		// 1048576 rows and 16384 columns.
		if (rule.Context != null)
		{
			foreach (CellRange5 item in rule.Context)
			{
				CellRange5 cellRange = item;
				cellRange.RowCount = Math.Min(cellRange.RowCount, 1048576);
				cellRange.ColumnCount = Math.Min(cellRange.ColumnCount, 16384);
				ValueWriter.WriteCellRange(cellRange, writer);
			}
		}
		writer.EndArray();
		// sparklineType comes from DataRange and is left out when that is null or empty.
		if (!string.IsNullOrEmpty(rule.DataRange))
		{
			writer.WriteStringProperty("sparklineType", rule.DataRange);
		}
		writer.WritePropertyName2("sparklineOptions");
		// LocationRange is passed to WriteRawValue2 as the sparklineOptions value, and ShowHidden
		// supplies showSparklineOnly.
		writer.WriteRawValue2(rule.LocationRange);
		writer.WriteBoolProperty("showSparklineOnly", rule.ShowHidden);
		writer.WriteIntProperty("priority", ((ConditionalFormat2)rule).Priority);
		writer.EndObject();
	}
}
