/*
 * Holds the shared state machine for hand-written JSON output, while subclasses supply the text
 * sink. currentState records the last step written, and NeedsComma uses it to place separators.
 * Calls follow a name-then-value order: WritePropertyName moves to StartWriteProperty, and a value
 * or EndProperty moves to EndWriteProperty. The Validate methods log and throw
 * InvalidOperationException when a call comes in a state that would give malformed JSON.
 */
using System;
using System.Globalization;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel;

internal abstract class JsonWriterBase : IDisposable
{
	private static readonly ILogger logger;

	protected static readonly string NullLiteral;

	/// <summary>
	/// Last write step; NeedsComma and the Validate methods read it, and the write methods update
	/// it.
	/// </summary>
	protected JsonWriteState currentState;

	public abstract void WriteString(string name);

	public abstract void WritePropertyName(string name);

	public abstract void EndProperty();

	public virtual void WriteValue(string val)
	{
		WriteString(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public abstract void WriteValue(int val);

	public abstract void WriteValue(double val);

	public abstract void WriteValue(bool val);

	public virtual void WriteValue(byte[] val)
	{
		WriteRawData(val);
		currentState = JsonWriteState.EndWriteProperty;
	}

	public abstract void WriteValue(object val);

	public virtual void WriteProperty(string pname, string val)
	{
		WritePropertyName(pname);
		WriteValue(val);
	}

	public virtual void WriteProperty(string pname, int val)
	{
		WritePropertyName(pname);
		WriteValue(val);
	}

	public virtual void WriteProperty(string pname, double val)
	{
		WritePropertyName(pname);
		WriteValue(val);
	}

	public virtual void WriteProperty(string pname, bool val)
	{
		WritePropertyName(pname);
		WriteValue(val);
	}

	/// <summary>
	/// Chooses the overload from the runtime type code. A date or a character goes out as its
	/// invariant text. Anything unmatched goes through the string path, and a non-string becomes
	/// null there because of the as cast.
	/// </summary>
	public virtual void WriteProperty(string pname, object val)
	{
		WritePropertyName(pname);
		TypeCode typeCode = Convert.GetTypeCode(val);
		// In TypeCode order this range holds SByte, Byte, Int16, UInt16 and Int32, so all of them
		// fit an int; Int64 falls into the UInt32–UInt64 branch below.
		if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Int32)
		{
			WriteValue(Convert.ToInt32(val));
		}
		else if (typeCode >= TypeCode.Single && typeCode <= TypeCode.Decimal)
		{
			WriteValue(Convert.ToDouble(val, CultureInfo.InvariantCulture));
		}
		else if (val is byte[])
		{
			WriteValue((byte[])val);
		}
		else if (val is bool)
		{
			WriteValue(Convert.ToBoolean(val));
		}
		else if (typeCode >= TypeCode.UInt32 && typeCode <= TypeCode.UInt64)
		{
			double num = Convert.ToDouble(val, CultureInfo.InvariantCulture);
			// Example: 42u stays an int 42, while 3000000000u exceeds 2147483647 and is written as
			// a double; a long takes this path too.
			if (num <= 2147483647.0 && num >= -2147483648.0)
			{
				WriteValue((int)num);
			}
			else
			{
				WriteValue(num);
			}
		}
		else if (typeCode == TypeCode.DateTime || typeCode == TypeCode.Char)
		{
			WriteValue(Convert.ToString(val, CultureInfo.InvariantCulture));
		}
		else
		{
			// A null val has TypeCode.Empty and lands here, so both shown subclasses write it as
			// the unquoted null literal.
			WriteValue(val as string);
		}
	}

	/// <summary>
	/// Brackets the nested object between the name and EndProperty, so the state ends at
	/// EndWriteProperty and the next sibling gets a comma.
	/// </summary>
	public virtual void WriteProperty(string pname, object val, Action<object, JsonWriterBase> writeAction)
	{
		WritePropertyName(pname);
		WriteObject(val, writeAction);
		EndProperty();
	}

	public virtual void WriteObject(object val, Action<object, JsonWriterBase> writeAction)
	{
		WriteStartObject();
		writeAction(val, this);
		WriteEndObject();
	}

	public abstract void WriteRaw(object json);

	public abstract void WriteStartObject();

	public abstract void WriteEndObject();

	public abstract void WriteStartArray();

	public abstract void WriteEndArray();

	public abstract void WriteArray(object[] array);

	public abstract void WriteArray(string[] array);

	public abstract void WriteArray(int[] array);

	public abstract void WriteRawData(string json);

	public abstract void WriteRawData(byte[] array);

	public abstract void WriteRawData(char[] array);

	/// <summary>
	/// Sets EndWriteObject afterwards, so a following value or name is preceded by a comma.
	/// </summary>
	public void WriteNull()
	{
		ValidateCanWriteValue();
		if (NeedsComma())
		{
			WriteRawData(",");
		}
		WriteRawData(NullLiteral);
		currentState = JsonWriteState.EndWriteObject;
	}

	/// <summary>
	/// Declared virtual without override, so it hides object.ToString; only calls through a
	/// JsonWriterBase-typed reference reach StringJsonWriter's builder text.
	/// </summary>
	public virtual string ToString()
	{
		return string.Empty;
	}

	/// <summary>
	/// True right after a finished value, array or object; false in other states, such as just
	/// after an opening bracket or a property name.
	/// </summary>
	public virtual bool NeedsComma()
	{
		if (currentState == JsonWriteState.EndWriteArray || currentState == JsonWriteState.EndWriteObject || currentState == JsonWriteState.EndWriteProperty)
		{
			return true;
		}
		return false;
	}

	public virtual void SetState(JsonWriteState state)
	{
		currentState = state;
	}

	/// <summary>
	/// A value or object start is rejected right after a completed property, a closed array or a
	/// just-opened object.
	/// </summary>
	public virtual void ValidateCanWriteValue()
	{
		if (currentState == JsonWriteState.EndWriteProperty || currentState == JsonWriteState.EndWriteArray || currentState == JsonWriteState.StartWriteObject)
		{
			string text = Resources.ResourceStrings.ExceptionJsonInvalidState2 + currentState;
			logger.LogError(text);
			throw new InvalidOperationException(text);
		}
	}

	/// <summary>
	/// Rejects a name directly after another name or inside a just-opened array.
	/// </summary>
	public virtual void ValidateCanWritePropertyName()
	{
		if (currentState == JsonWriteState.StartWriteProperty || currentState == JsonWriteState.StartWriteArray)
		{
			string text = Resources.ResourceStrings.ExceptionJsonInvalidState2 + currentState;
			logger.LogError(text);
			throw new InvalidOperationException(text);
		}
	}

	/// <summary>
	/// An array may not start right after a completed property or directly inside a just-opened
	/// object.
	/// </summary>
	public virtual void ValidateCanStartContainer()
	{
		if (currentState == JsonWriteState.EndWriteProperty || currentState == JsonWriteState.StartWriteObject)
		{
			string text = Resources.ResourceStrings.ExceptionJsonInvalidState2 + currentState;
			logger.LogError(text);
			throw new InvalidOperationException(text);
		}
	}

	/// <summary>
	/// Expects 0 to 15: 0–9 map to '0'–'9' and 10–15 to 'A'–'F', e.g. 11 gives 65 + 1 = 'B'.
	/// </summary>
	protected static char ToHexDigit(int value)
	{
		if (value < 10)
		{
			char c = (char)(48 + value);
			return c;
		}
		char c2 = (char)(65 + (value - 10));
		return c2;
	}

	/// <summary>
	/// Looks for a control character below space, a backslash or a double quote; a null string
	/// throws, so callers test for null first.
	/// </summary>
	public static bool NeedsEscaping(string str)
	{
		string text = str;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (c < ' ' || c == '\\' || c == '"')
			{
				return true;
			}
		}
		return false;
	}

	public virtual void Dispose()
	{
	}

	static JsonWriterBase()
	{
		logger = LoggerFactory.a<JsonWriterBase>();
		NullLiteral = "null";
	}
}
