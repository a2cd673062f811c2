/*
 * Creates the stream-backed or StringBuilder-backed JSON writer, each returned as the shared base
 * type.
 */
using System.IO;

namespace GrapeCity.Documents.Excel;

internal class JsonWriterFactory
{
	public static JsonWriterBase CreateStreamWriter(Stream stream)
	{
		return new StreamJsonWriter(stream);
	}

	public static JsonWriterBase CreateStringWriter()
	{
		return new StringJsonWriter();
	}
}
