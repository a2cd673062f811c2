/*
 * Reads rowFields or colFields, appending each entry's x value to the model's rowAxis or colAxis
 * in document order; entries without x add nothing.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotFieldRefsReader : PivotTableElementBase
	{
		private readonly bool isRow;

		/// <summary>
		/// isRow picks both the element name this reader answers to and the axis list it fills, so
		/// one class serves both axes.
		/// </summary>
		public PivotFieldRefsReader(bool isRow)
		{
			this.isRow = isRow;
			string elementName = "rowFields";
			if (!isRow)
			{
				elementName = "colFields";
			}
			this.b = elementName; this.c = 2;
		}

		public override void ReadArray(JsonReader2 reader)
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
					while (reader.aab())
					{
						if (reader.aaj() == JsonToken2.EndObject && reader.aaa() == depth + 1)
						{
							break;
						}
						if (reader.aaj() == JsonToken2.PropertyName && reader.aai() == "x")
						{
							if (this.isRow)
							{
								this.PivotTable.rowAxis.Add(reader.aad());
							}
							else
							{
								this.PivotTable.colAxis.Add(reader.aad());
							}
						}
					}
				}
			}
		}
	}
}
