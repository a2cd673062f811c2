/*
 * Writes JSON text straight to a caller's stream through a buffered UTF-8 writer, using the base
 * class's state rules for commas and validation. Strings are quoted and escaped, while numbers,
 * raw data and array elements are written as text through the formatting writer. Dispose must be
 * called to flush buffered output, and it leaves the underlying stream open.
 */
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel;

internal class StreamJsonWriter : JsonWriterBase
{
	private static readonly ILogger logger = LoggerFactory.a<StreamJsonWriter>();

	private readonly StreamWriter writer;

	public StreamJsonWriter(Stream stream)
	{
		currentState = JsonWriteState.None;
		// UTF-8 without a byte-order mark and leaveOpen true, so disposing this writer flushes and
		// releases the StreamWriter but not the caller's stream.
		writer = new FormattedStreamWriter(FormatContext.e, stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), 4096, leaveOpen: true);
	}

	public override void WriteString(string name)
	{
		// A null string becomes the unquoted null literal; a string with nothing to escape takes
		// the fast path with no per-character loop.
		if (name == null)
		{
			writer.Write(NullLiteral);
		}
		else if (!JsonWriterBase.NeedsEscaping(name))
		{
			writer.Write('"');
			writer.Write(name);
			writer.Write('"');
		}
		else
		{
			writer.Write('"');
			string text = name;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
				case '"':
					writer.Write('\\');
					writer.Write('"');
					continue;
				case '\b':
					writer.Write('\\');
					writer.Write('b');
					continue;
				case '\f':
					writer.Write('\\');
					writer.Write('f');
					continue;
				case '\n':
					writer.Write('\\');
					writer.Write('n');
					continue;
				case '\r':
					writer.Write('\\');
					writer.Write('r');
					continue;
				case '\t':
					writer.Write('\\');
					writer.Write('t');
					continue;
				case '\u000b':
					break;
				default:
					if (c == '\\')
					{
						writer.Write('\\');
						writer.Write('\\');
						continue;
					}
					break;
				}
				if (c < ' ')
				{
					writer.Write('\\');
					writer.Write('u');
					writer.Write('0');
					writer.Write('0');
					writer.Write(JsonWriterBase.ToHexDigit((c >> 4) & 0xF));
					writer.Write(JsonWriterBase.ToHexDigit(c & 0xF));
				}
				else
				{
					writer.Write(c);
				}
			}
			writer.Write('"');
		}
	}

	/// <summary>
	/// Validation runs before the comma, so a name in a bad state throws without writing anything.
	/// </summary>
	public override void WritePropertyName(string name)
	{
		ValidateCanWritePropertyName();
		if (NeedsComma())
		{
			WriteRawData(",");
		}
		WriteString(name);
		WriteRawData(":");
		currentState = JsonWriteState.StartWriteProperty;
	}

	public override void EndProperty()
	{
		// Writes nothing; it only moves the state so the next sibling gets a comma.
		WriteRawData("");
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(string val)
	{
		WriteString(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	/// <summary>
	/// Goes through the object overload of Write, which formats the value with the writer's
	/// FormatProvider, FormatContext.e.
	/// </summary>
	public override void WriteValue(int val)
	{
		Write(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(double val)
	{
		Write(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(bool val)
	{
		if (val)
		{
			WriteRawData("true");
		}
		else
		{
			WriteRawData("false");
		}
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(byte[] val)
	{
		WriteRawData(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(object val)
	{
		Write(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteRaw(object json)
	{
		Write(json);
	}

	public override void WriteStartObject()
	{
		ValidateCanWriteValue();
		if (NeedsComma())
		{
			WriteRawData(",");
		}
		WriteRawData("{");
		currentState = JsonWriteState.StartWriteObject;
	}

	public override void WriteEndObject()
	{
		WriteRawData("}");
		currentState = JsonWriteState.EndWriteObject;
	}

	public override void WriteStartArray()
	{
		ValidateCanStartContainer();
		if (NeedsComma())
		{
			WriteRawData(",");
		}
		WriteRawData("[");
		currentState = JsonWriteState.StartWriteArray;
	}

	public override void WriteEndArray()
	{
		WriteRawData("]");
		currentState = JsonWriteState.EndWriteArray;
	}

	/// <summary>
	/// Elements go out unquoted through Write, so a string element is neither quoted nor escaped, a
	/// null element becomes the null literal, and a null array writes nothing. A comma follows
	/// every element but the last, e.g. three elements give a,b,c.
	/// </summary>
	public override void WriteArray(object[] array)
	{
		if (array == null)
		{
			return;
		}
		WriteStartArray();
		int num = 0;
		foreach (object val in array)
		{
			if (val == null)
			{
				writer.Write(NullLiteral);
			}
			else
			{
				Write(val);
			}
			if (num++ < array.Length - 1)
			{
				WriteRawData(",");
			}
		}
		WriteEndArray();
	}

	public override void WriteArray(string[] array)
	{
		if (array == null)
		{
			return;
		}
		WriteStartArray();
		int num = 0;
		foreach (string text in array)
		{
			WriteString(text);
			if (num++ < array.Length - 1)
			{
				WriteRawData(",");
			}
		}
		WriteEndArray();
	}

	public override void WriteArray(int[] array)
	{
		if (array == null)
		{
			return;
		}
		WriteStartArray();
		int num = 0;
		foreach (int val in array)
		{
			Write(val);
			if (num++ < array.Length - 1)
			{
				WriteRawData(",");
			}
		}
		WriteEndArray();
	}

	public override void WriteRawData(string json)
	{
		Write(json);
	}

	/// <summary>
	/// Decodes the bytes as UTF-8 and writes the text unquoted.
	/// </summary>
	public override void WriteRawData(byte[] array)
	{
		writer.Write(Encoding.UTF8.GetString(array));
	}

	public override void WriteRawData(char[] array)
	{
		writer.Write(array);
	}

	public override void Dispose()
	{
		// Flushes first so buffered text reaches the stream before the writer is released.
		writer.Flush();
		writer.Dispose();
	}

	private void Write(object val)
	{
		writer.Write(val);
	}
}
