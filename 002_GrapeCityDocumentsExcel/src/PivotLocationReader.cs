/*
 * Reads the location element's attributes into the model. ref becomes rowRange plus TopRow and
 * LeftCol, and five integer attributes each fill one model member whose name differs from the key;
 * other keys are ignored.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotLocationReader : PivotTableElementBase
	{
		public PivotLocationReader()
		{
			this.b = "location"; this.c = 2;
		}

		public override void ReadAttribute(JsonReader2 reader)
		{
			string propertyName = reader.aai();
			if (propertyName != null)
			{
				if (!(propertyName == "ref"))
				{
					if (!(propertyName == "firstHeaderRow"))
					{
						if (propertyName == "firstDataRow")
						{
							this.PivotTable.RowLabelWidth = reader.aad();
							return;
						}
						if (propertyName == "firstDataCol")
						{
							this.PivotTable.ColLabelHeight = reader.aad();
							return;
						}
						if (propertyName == "rowPageCount")
						{
							this.PivotTable.RowNestingDepth = reader.aad();
							return;
						}
						if (propertyName == "colPageCount")
						{
							this.PivotTable.GridDepth = reader.aad();
							return;
						}
					}
					else
					{
						this.PivotTable.PageSpan = reader.aad();
						return;
					}
				}
				else
				{
					// TopRow and LeftCol are copied from the parsed range's Row and Column, so
					// both follow whatever CellRange5.Parse returns for ref.
					this.PivotTable.rowRange = CellRange5.Parse(reader.aaf());
					this.PivotTable.TopRow = this.PivotTable.rowRange.Row;
					this.PivotTable.LeftCol = this.PivotTable.rowRange.Column;
				}
			}
		}
	}
}
