/*
 * Reads three default flags from a pivot table's extLst into the model, scanning every token until
 * the array that opened the element closes.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotTableExtLstReader : PivotTableElementBase
	{
		public PivotTableExtLstReader()
		{
			this.b = "extLst";
			this.c = 2;
		}

		public override void ReadElements(JsonReader2 reader)
		{
			int depth = reader.aaa();
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndArray && depth == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.PropertyName)
				{
					// Properties match by name at any nesting level: EnabledSubtotalsDefault sets
					// ColsHidden, SubtotalsOnTopDefault sets RowsHidden and InsertBlankRowDefault
					// sets DataHidden.
					string propertyName = reader.aah() as string;
					if (propertyName != null)
					{
						if (!(propertyName == "EnabledSubtotalsDefault"))
						{
							if (!(propertyName == "SubtotalsOnTopDefault"))
							{
								if (propertyName != "InsertBlankRowDefault")
								{
									continue;
								}
								this.PivotTable.DataHidden = reader.aac();
							}
							else
							{
								this.PivotTable.RowsHidden = reader.aac();
							}
						}
						else
						{
							this.PivotTable.ColsHidden = reader.aac();
						}
					}
				}
			}
		}
	}
}
