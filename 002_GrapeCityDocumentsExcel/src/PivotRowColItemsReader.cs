/*
 * Reads rowItems or colItems into a fresh list of PivotFieldSettings on the model. Each object
 * yields one settings entry: t is parsed as a PivotSummaryFunction into SortMode, r fills Position
 * and i fills AutoSortIndex. The c_ array goes to ReadItemIndexes, which adds one integer per
 * nested object to SubtotalIndexes.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class PivotRowColItemsReader : PivotTableElementBase
	{
		private readonly bool isRow;

		public PivotRowColItemsReader(bool isRow)
		{
			this.isRow = isRow;
			string elementName = "rowItems";
			if (!isRow)
			{
				elementName = "colItems";
			}
			this.b = elementName; this.c = 2;
		}

		public override void ReadArray(JsonReader2 reader)
		{
			// The target list is replaced on every call, so entries from an earlier array of the
			// same kind are dropped.
			if (this.isRow)
			{
				this.PivotTable.rowLabels = new List<PivotFieldSettings>();
			}
			else
			{
				this.PivotTable.colLabels = new List<PivotFieldSettings>();
			}
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.StartObject)
				{
					PivotFieldSettings settings = new PivotFieldSettings(null);
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						if (reader.aaj() == JsonToken2.PropertyName)
						{
							string propertyName = reader.aai();
							if (propertyName != null)
							{
								if (!(propertyName == "t"))
								{
									if (!(propertyName == "r"))
									{
										if (!(propertyName == "i"))
										{
											if (propertyName == "c_")
											{
												this.ReadItemIndexes(reader, settings);
											}
										}
										else
										{
											settings.AutoSortIndex = reader.aad();
										}
									}
									else
									{
										settings.Position = reader.aad();
									}
								}
								else
								{
									// Enum.Parse ignores case and throws when t names no
									// PivotSummaryFunction member.
									settings.SortMode = (PivotSummaryFunction)Enum.Parse(typeof(PivotSummaryFunction), reader.aaf(), true);
								}
							}
						}
					}
					// Entries are added in document order, after all of their keys are read.
					if (this.isRow)
					{
						this.PivotTable.rowLabels.Add(settings);
					}
					else
					{
						this.PivotTable.colLabels.Add(settings);
					}
				}
			}
		}

		private void ReadItemIndexes(JsonReader2 reader, PivotFieldSettings settings)
		{
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.StartObject)
				{
					// An object without v contributes 0: c_ [{v: 2}, {}] adds 2 and then 0,
					// keeping one entry per object.
					int index = 0;
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						if (reader.aaj() == JsonToken2.PropertyName && reader.aai() == "v")
						{
							index = reader.aad();
						}
					}
					settings.SubtotalIndexes.Add(index);
				}
			}
		}
	}
}
