/*
 * Scans a JSON stream for the first defaultStyle property at depth 2, stores the style
 * SheetSerializer.ReadStyle reads from it in the context's DefaultStyle, and stops; without one,
 * nothing is set.
 */
using System;
using GrapeCity.Documents.Excel.Reader;
using System.IO;

namespace GrapeCity.Documents.Excel
{
	internal class DefaultStyleReader : JsonConverterBase
	{
		public override void Read(Stream stream)
		{
			using (JsonTokenReader jsonReader = new JsonTokenReader(new StreamReader(stream)))
			{
				while (jsonReader.Read())
				{
					bool flag = jsonReader.Depth != 2;
					if (!flag)
					{
						bool flag2 = jsonReader.TokenType == JsonTokenType2.PropertyName && object.Equals(jsonReader.Value, "defaultStyle");
						if (flag2)
						{
							this.Context.DefaultStyle = SheetSerializer.ReadStyle(jsonReader, null);
							break;
						}
					}
				}
			}
		}
	}
}
