/*
 * Reads one pivot field's fillDownLabels flag from its extLst and writes it to
 * Field.IsOutlineCollapsed. The walk goes through the extLst array, each object in it, that
 * object's c_ array and each object inside.
 */
namespace GrapeCity.Documents.Excel
{
	internal class PivotFieldExtLstReader : PivotTableElementBase
	{
		public PivotField Field;

		public PivotFieldExtLstReader()
		{
			this.b = "extLst";
			this.c = 6;
		}

		public override void ReadArray(JsonReader2 reader)
		{
			// Each exit test compares aaa() with this entry value plus 0, 1, 2 or 3, one per
			// nesting step. Field must be set before this runs, which PivotFieldReader.Reset does.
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
						if (reader.aaj() == JsonToken2.PropertyName && reader.aah() as string == "c_")
						{
							while (reader.aab())
							{
								if (reader.aaj() == JsonToken2.EndArray && depth + 2 == reader.aaa())
								{
									break;
								}
								if (reader.aaj() == JsonToken2.StartObject)
								{
									while (reader.aab())
									{
										if (reader.aaj() == JsonToken2.EndObject && depth + 3 == reader.aaa())
										{
											break;
										}
										if (reader.aaj() == JsonToken2.PropertyName && reader.aah() as string == "fillDownLabels")
										{
											this.Field.IsOutlineCollapsed = reader.aac();
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
