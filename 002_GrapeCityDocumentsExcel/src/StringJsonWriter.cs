/*
 * Builds JSON text in memory with a StringBuilder, using the base class's state rules for commas
 * and validation; ToString returns the text built so far. AppendString is static, so other code
 * can escape a string into any builder with the same rules. Ints, plain objects and object array
 * elements are appended through their own ToString, while doubles use FormatContext.e.
 */
using System.Text;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel;

internal class StringJsonWriter : JsonWriterBase
{
	private static readonly ILogger logger = LoggerFactory.a<StringJsonWriter>();

	private readonly StringBuilder builder;

	public StringJsonWriter()
	{
		builder = new StringBuilder();
		currentState = JsonWriteState.None;
	}

	public override void WriteString(string p)
	{
		AppendString(builder, p);
	}

	/// <summary>
	/// Same escaping as the stream writer: null becomes the unquoted null literal, text without
	/// special characters is quoted unchanged, and otherwise quotes, backslashes and control
	/// characters are escaped one by one.
	/// </summary>
	public static void AppendString(StringBuilder sb, string value)
	{
		if (value == null)
		{
			sb.Append(NullLiteral);
			return;
		}
		if (!JsonWriterBase.NeedsEscaping(value))
		{
			sb.Append('"').Append(value).Append('"');
			return;
		}
		sb.Append('"');
		string text = value;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			switch (c)
			{
			case '"':
				sb.Append('\\').Append('"');
				continue;
			case '\b':
				sb.Append('\\').Append('b');
				continue;
			case '\f':
				sb.Append('\\').Append('f');
				continue;
			case '\n':
				sb.Append('\\').Append('n');
				continue;
			case '\r':
				sb.Append('\\').Append('r');
				continue;
			case '\t':
				sb.Append('\\').Append('t');
				continue;
			case '\u000b':
				break;
			default:
				if (c == '\\')
				{
					sb.Append('\\').Append('\\');
					continue;
				}
				break;
			}
			if (c < ' ')
			{
				sb.Append('\\').Append('u').Append('0').Append('0')
					.Append(JsonWriterBase.ToHexDigit((c >> 4) & 0xF))
					.Append(JsonWriterBase.ToHexDigit(c & 0xF));
			}
			else
			{
				sb.Append(c);
			}
		}
		sb.Append('"');
	}

	public override void WritePropertyName(string name)
	{
		ValidateCanWritePropertyName();
		if (NeedsComma())
		{
			builder.Append(',');
		}
		WriteString(name);
		builder.Append(':');
		currentState = JsonWriteState.StartWriteProperty;
	}

	/// <summary>
	/// Appends nothing; it only moves the state so a following sibling is preceded by a comma.
	/// </summary>
	public override void EndProperty()
	{
		builder.Append("");
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(int val)
	{
		builder.Append(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(double val)
	{
		// Unlike the int overload, a double is formatted through FormatContext.e.
		builder.AppendFormat(FormatContext.e, "{0}", val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(bool val)
	{
		if (val)
		{
			builder.Append("true");
		}
		else
		{
			builder.Append("false");
		}
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteValue(object val)
	{
		// Appended through the value's own ToString, unquoted and without FormatContext.e.
		builder.Append(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public override void WriteRaw(object json)
	{
		builder.Append(json);
	}

	/// <summary>
	/// Removes text already appended without touching currentState, so the caller must leave the
	/// state matching what remains.
	/// </summary>
	public void RemoveChars(int startIndex, int length)
	{
		builder.Remove(startIndex, length);
	}

	public override void WriteStartObject()
	{
		ValidateCanWriteValue();
		if (NeedsComma())
		{
			builder.Append(',');
		}
		builder.Append('{');
		currentState = JsonWriteState.StartWriteObject;
	}

	public override void WriteEndObject()
	{
		builder.Append('}');
		currentState = JsonWriteState.EndWriteObject;
	}

	public override void WriteStartArray()
	{
		ValidateCanStartContainer();
		if (NeedsComma())
		{
			builder.Append(',');
		}
		builder.Append('[');
		currentState = JsonWriteState.StartWriteArray;
	}

	public override void WriteEndArray()
	{
		builder.Append(']');
		currentState = JsonWriteState.EndWriteArray;
	}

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
			// Elements are appended unquoted through ToString, with null as the null literal; a
			// comma follows every element but the last.
			builder.Append(val ?? NullLiteral);
			if (num++ < array.Length - 1)
			{
				builder.Append(',');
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
		foreach (string item in array)
		{
			// Strings here are quoted and escaped, unlike in the object[] overload.
			AppendString(builder, item);
			if (num++ < array.Length - 1)
			{
				builder.Append(',');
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
			builder.Append(val);
			if (num++ < array.Length - 1)
			{
				builder.Append(',');
			}
		}
		WriteEndArray();
	}

	public override void WriteRawData(string json)
	{
		builder.Append(json);
	}

	public override void WriteRawData(byte[] array)
	{
		builder.Append(Encoding.UTF8.GetString(array));
	}

	public override void WriteRawData(char[] array)
	{
		builder.Append(array);
	}

	public override string ToString()
	{
		return builder.ToString();
	}
}
