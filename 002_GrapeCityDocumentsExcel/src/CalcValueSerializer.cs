/*
 * Writes calculated cell values as JSON text. Errors go through SheetSerializer.WriteError,
 * numeric primitives are written as doubles, strings, booleans and null are written directly, and
 * one-dimensional arrays are written element by element, recursing into nested arrays.
 * ValidateSimpleValue and IsSimpleArray apply the same type rules without writing anything, so a
 * caller can learn beforehand whether an array holds only values WriteValue can render.
 * Deserialization is not supported.
 */
using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    internal class CalcValueSerializer : IJsonSerializer
    {
        /// <summary>
        /// The type checks run in a fixed order, CalcError first. A value that matches none of
        /// them, such as a DateTime, produces no output.
        /// </summary>
        private static void WriteValue(JsonWriter2 writer, object value)
        {
            if (value is CalcError error)
            {
                // The error text is built in a separate JsonStringBuilder and then inserted
                // verbatim with WriteRawValue.
                JsonStringBuilder builder = new JsonStringBuilder();
                SheetSerializer.WriteError(error, builder);
                writer.WriteRawValue(builder.ToString());
                return;
            }

            if (IsNumber(value))
            {
                // Every numeric type is widened to double, so an int 3 and a decimal 3m are both
                // written through WriteValue(3.0).
                writer.WriteValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                return;
            }

            if (value is string text)
            {
                writer.WriteValue(text);
                return;
            }

            if (value is bool flag)
            {
                writer.WriteValue(flag);
                return;
            }

            if (value == null)
            {
                writer.WriteRawValue("null");
                return;
            }

            if (value is Array array)
            {
                // A multi-dimensional array is written as an empty array.
                // ValidateSimpleValue reports such arrays as not simple.
                writer.WriteRawValue("[");
                if (array.Rank > 1)
                {
                    writer.WriteRawValue("]");
                    return;
                }

                // A jagged array recurses, so each inner one-dimensional array is written as a
                // nested JSON array; an empty array yields [].
                for (int i = 0; i < array.Length; i++)
                {
                    if (i > 0)
                    {
                        writer.WriteRawValue(",");
                    }

                    WriteValue(writer, array.GetValue(i));
                }

                writer.WriteRawValue("]");
            }
        }

        /// <summary>
        /// Only clears isSimple and never sets it, so the caller must start it at true, as
        /// IsSimpleArray does. Numbers, strings, booleans, CalcError and null are simple. A
        /// one-dimensional array is simple when all its elements are, checked recursively with an
        /// early stop. Multi-dimensional arrays and every other type are not simple. Example:
        /// object[]{1, "a", new object[]{2}} stays true, while object[]{1, DateTime.Now} turns it
        /// false at the second element.
        /// </summary>
        public static void ValidateSimpleValue(object value, ref bool isSimple)
        {
            if (!IsNumber(value) && !(value is string) && !(value is bool) && !(value is CalcError) && value != null)
            {
                if (value is Array array)
                {
                    if (array.Rank > 1)
                    {
                        isSimple = false;
                        return;
                    }

                    for (int i = 0; i < array.Length; i++)
                    {
                        ValidateSimpleValue(array.GetValue(i), ref isSimple);
                        if (!isSimple)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    isSimple = false;
                }
            }
        }

        /// <summary>
        /// Unlike NormalizeNumber in ArrayJsonSerializer, this counts Double too. Char (TypeCode
        /// below SByte) and DateTime (above Decimal) are not numbers here.
        /// </summary>
        private static bool IsNumber(object value)
        {
            if (value == null)
            {
                return false;
            }

            TypeCode typeCode = Convert.GetTypeCode(value);
            return typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal;
        }

        /// <summary>
        /// Returns false for any non-array, even a simple scalar, so it only answers whether value
        /// is an array that WriteValue can render in full.
        /// </summary>
        public static bool IsSimpleArray(object value)
        {
            if (value is Array)
            {
                bool isSimple = true;
                CalcValueSerializer.ValidateSimpleValue(value, ref isSimple);
                return isSimple;
            }
            return false;
        }

        public object Deserialize(string json)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes into a fresh JsonStringBuilder, passed as the JsonWriter2 that WriteValue
        /// expects, and returns its text.
        /// </summary>
        public string Serialize(object value)
        {
            JsonStringBuilder builder = new JsonStringBuilder();
            CalcValueSerializer.WriteValue(builder, value);
            return builder.ToString();
        }
    }
}
