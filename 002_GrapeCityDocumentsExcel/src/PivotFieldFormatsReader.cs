/*
 * Passes each object in a pivot field's format array to JsonHelper.p and stores the result in
 * Field.Filter; with several objects the last one wins.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotFieldFormatsReader : PivotTableElementBase
	{
		public PivotField Field;

		public PivotFieldFormatsReader()
		{
			this.b = "format"; this.c = 6;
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
					this.Field.Filter = JsonHelper.p(reader);
				}
			}
		}
	}
}
