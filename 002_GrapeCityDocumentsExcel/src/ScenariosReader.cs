/*
 * Reads the "scenarios" array into ScenarioData objects attached to the sheet. ReadArray walks the
 * array's tokens and passes each "scenario" element to ReadScenario. ReadScenario copies the
 * element's attributes and builds one ScenarioCell per "inputCells" child through ReadInputCell.
 * Cells flagged as deleted are left out, and a scenario left with no cells is not added to
 * MergedRanges.f.
 */
using System;
using GrapeCity.Documents.Excel.Reader;
#pragma warning disable 0067
#pragma warning disable 0169
#pragma warning disable 0414
#pragma warning disable 0108
#pragma warning disable 0219
namespace GrapeCity.Documents.Excel
{
	internal class ScenariosReader : SheetPartBase
	{
		private readonly Worksheet sheet;
		public ScenariosReader(Worksheet sheet)
		{
			this.sheet = sheet;
			base.b = "scenarios";
			this.c = 2;
		}

		public override void ReadArray(JsonReader reader)
		{
			// The depth is captured before advancing, so the loop stops only at the EndArray that
			// closes this array and not at one nested inside a scenario.
			int depth = reader.aah();
			while (reader.aai())
			{
				if (reader.aaq() == JsonTokenType.EndArray && depth == reader.aah())
				{
					break;
				}

				if (reader.aaq() == JsonTokenType.StartObject)
				{
					// Only an object whose aan result is a ReaderElement named exactly "scenario"
					// is read. Any other object is skipped.
					ReaderElement element = reader.aan() as ReaderElement;
					if (element != null && string.Equals(element.c, "scenario", StringComparison.Ordinal))
					{
						ScenarioData scenario = this.ReadScenario(element);
						// A scenario whose input cells were all deleted, or that had none, is
						// discarded here.
						if (scenario.q.Count > 0)
						{
							this.sheet.MergedRanges.f.Add(scenario);
						}
					}
				}
			}
		}

		private ScenarioData ReadScenario(ReaderElement element)
		{
			ScenarioData scenario = new ScenarioData((IRangeHost)this.sheet)
				{
					k = Convert.ToString(element.e["name"], FormatContext.e),
					l = Convert.ToString(element.e["comment"], FormatContext.e),
					o = Convert.ToString(element.e["userId"], FormatContext.e),
					m = ExtValueReader.k(element.e["hidden"]),
					n = ExtValueReader.k(element.e["locked"])
				};

			// When count is absent, p is left as the constructor set it.
			if (element.e["count"] != null)
			{
				scenario.p = Convert.ToInt32(element.e["count"], FormatContext.e);
			}

			if (element.d != null)
			{
				foreach (object child in element.d)
				{
					ReaderElement childElement = child as ReaderElement;
					if (childElement != null && string.Equals(childElement.c, "inputCells", StringComparison.Ordinal))
					{
						ScenarioCell cell = ReadInputCell(scenario, childElement);
						if (!cell.l)
						{
							scenario.q.Add(cell);
						}
					}
				}
			}

			return scenario;
		}

		private static ScenarioCell ReadInputCell(ScenarioData scenario, ReaderElement element)
		{
			ScenarioCell cell = new ScenarioCell(scenario);
			string reference = Convert.ToString(element.e["r"], FormatContext.e);
			// A missing or empty "r" leaves the cell's position untouched instead of parsing an
			// empty reference.
			if (!string.IsNullOrEmpty(reference))
			{
				cell.a(CellReferenceHelper.a(reference), CellReferenceHelper.c(reference));
			}

			object value = element.e["val"];
			cell.k = value;
			if (element.e["numFmtId"] != null)
			{
				cell.n = Convert.ToInt32(element.e["numFmtId"], FormatContext.e);
			}

			cell.l = ExtValueReader.k(element.e["deleted"]);
			cell.m = ExtValueReader.k(element.e["undone"]);
			return cell;
		}
	}
}
