/*
 * Reads the useWholeDay flag from a filter's extLst object and keeps it in the bool property that
 * PivotFilterReader.Apply copies into the filter's WholeDays.
 */
namespace GrapeCity.Documents.Excel
{
	internal class FilterExtLstReader : PivotTableElementBase
	{
		private bool useWholeDay;

		/// <summary>
		/// Hides the inherited model property with a bool; code that holds this reader as
		/// PivotTableElementBase still reaches the model.
		/// </summary>
		public new bool PivotTable
		{
			get
			{
				return this.useWholeDay;
			}
			set
			{
				this.useWholeDay = value;
			}
		}

		public FilterExtLstReader()
		{
			this.b = "extLst"; this.c = 6;
		}

		public override void ReadArray(JsonReader2 reader)
		{
			this.Reset();
			reader.nj = this.e;
			while (reader.aab())
			{
				if (reader.aaj() == JsonToken2.EndObject && this.c == reader.aaa())
				{
					break;
				}
				if (reader.aaj() == JsonToken2.PropertyName && reader.aah() as string == "useWholeDay")
				{
					this.PivotTable = reader.aac();
				}
			}
			reader.nj = true;
			this.Complete();
		}
	}
}
