/*
 * Writes JSON text through a small state machine and reads one JSON style command. JsonWriter2
 * records the kind of the last token written in CurrentState and uses it to decide when a comma is
 * needed and to reject writes in an invalid order. JsonStreamWriter2 appends the text to a
 * StreamWriter that emits UTF-8 without a byte order mark and formats numbers with a supplied
 * format provider. JsonWriterFactory hands out either that stream writer or a string-building
 * writer. StyleCommandHandler reads a JSON argument token by token and applies a style to a
 * worksheet cell once the sheet, row, column and style have all been read. The two public error
 * types carry the location and content of formula and data validation JSON errors.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Microsoft.Extensions.Logging;
namespace GrapeCity.Documents.Excel {

    internal abstract class JsonWriter2 : System.IDisposable
    {
        /// <summary>
        /// Every write method sets this, and RequiresSeparator and the Assert methods read it, so
        /// an override that writes output but leaves the state alone breaks the comma and order
        /// checks that follow.
        /// </summary>
        protected JsonWriteToken CurrentState;
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = AppLogger.CreateLogger<JsonWriter2>();
        /// <summary>
        /// Written by WriteNull, by WriteString for a null string, and by WriteArray(object[]) for
        /// null elements.
        /// </summary>
        protected static readonly string NullLiteral = "null";

        public abstract void WriteString(string name);
        public abstract void WritePropertyName(string name);
        public abstract void WriteEmptyProperty();
        //
        // Summary:
        //     Writes an integer value.
        public abstract void WriteValue(int value);
        //
        // Summary:
        //     Writes a floating-point value.
        public abstract void WriteValue(double value);
        //
        // Summary:
        //     Writes a Boolean value.
        public abstract void WriteValue(bool value);
        public abstract void WriteValue(object value);
        //
        // Summary:
        //     Writes raw JSON.
        public abstract void WriteRaw(object json);
        //
        // Summary:
        //     Writes the beginning of an object.
        public abstract void WriteStartObject();
        //
        // Summary:
        //     Writes the end of an object.
        public abstract void WriteEndObject();
        //
        // Summary:
        //     Writes the beginning of an array.
        public abstract void WriteStartArray();
        //
        // Summary:
        //     Writes the end of an array.
        public abstract void WriteEndArray();
        public abstract void WriteArray(object[] value);
        public abstract void WriteArray(string[] value);
        public abstract void WriteArray(int[] value);
        //
        // Summary:
        //     Writes raw JSON text.
        public abstract void WriteRawValue(string text);
        public abstract void WriteRawValue(byte[] text);
        public abstract void WriteRawValue(char[] valueArray);
        /// <summary>
        /// Setting EndWriteProperty after the value makes the next property name, object start or
        /// array start get a leading comma.
        /// </summary>
        public virtual void WriteValue(string value)
        {
            WriteString(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }
        public virtual void WriteValue(byte[] value)
        {
            WriteRawValue(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }
        /// <summary>
        /// Each WriteProperty overload writes the name, which sets StartWriteProperty, and then the
        /// value, which sets EndWriteProperty. A second property written afterwards therefore gets
        /// a comma, giving "a":1,"b":2.
        /// </summary>
        public virtual void WriteProperty(string name, string value)
        {
            WritePropertyName(name);
            WriteValue(value);
        }
        public virtual void WriteProperty(string name, int value)
        {
            WritePropertyName(name);
            WriteValue(value);
        }
        public virtual void WriteProperty(string name, double value)
        {
            WritePropertyName(name);
            WriteValue(value);
        }
        public virtual void WriteProperty(string name, bool value)
        {
            WritePropertyName(name);
            WriteValue(value);
        }
        public virtual void WriteProperty(string name, object value)
        {
            WritePropertyName(name);

            // Convert.GetTypeCode returns Empty for null and Object for any type that has no code
            // of its own, such as byte[], so those values reach the Empty and default branches.
            switch (Convert.GetTypeCode(value))
            {
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.UInt16:
                    // All five of these integer types fit in Int32, so the conversion cannot
                    // overflow.
                    WriteValue(Convert.ToInt32(value));
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Decimal converts to the nearest double, so a decimal with more significant
                    // digits than a double holds is rounded.
                    WriteValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;

                case TypeCode.Boolean:
                    WriteValue(Convert.ToBoolean(value));
                    break;

                case TypeCode.DateTime:
                case TypeCode.Char:
                    // A date or a character goes out as its invariant text.
                    WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
                case TypeCode.String:
                case TypeCode.DBNull:
                case TypeCode.Empty:
                    // Only a real string survives the as cast. DBNull and a null value become null
                    // here, so WriteString emits the null literal.
                    WriteValue(value as string);
                    break;

                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    // These types may not fit in Int32. They are converted to double, and any
                    // value up to Int32.MaxValue is written as an int. Larger values are written
                    // as doubles, so an Int64 above 2^53 loses precision. A negative Int64 below
                    // Int32.MinValue is also written as a double.
                    double temp = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    // For example, UInt32 3000000000 becomes 3.0E9, which exceeds Int32.MaxValue
                    // and is written as a double, while Int64 5 becomes 5.0 and is written as the
                    // int 5.
                    if(temp >= Int32.MinValue && temp <= Int32.MaxValue)
                    {
                        WriteValue((int)temp);
                    }
                    else
                    {
                        WriteValue(temp);
                    }
                    break;

                default:
                    // 上記型、byte[]以外が来た場合、文字列として出力してみる。
                    if (value is byte[] byteArray)
                        WriteValue(byteArray);
                    else
                        WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
        }
        /// <summary>
        /// After WriteObject the state is EndWriteObject. WriteEmptyProperty appends nothing but
        /// changes the state to EndWriteProperty, so AssertCanWriteValue then rejects a bare value
        /// until another property name is written.
        /// </summary>
        public virtual void WriteProperty(string name, object value, Action<object, JsonWriter2> actionWriteElements)
        {
            WritePropertyName(name);
            WriteObject(value, actionWriteElements);
            WriteEmptyProperty();
        }

        /// <summary>
        /// The callback receives this writer, so the writes it makes for the object's members share
        /// CurrentState with the braces around them.
        /// </summary>
        public virtual void WriteObject(object value, Action<object, JsonWriter2> actionWriteElements)
        {
            WriteStartObject();
            actionWriteElements(value, this);
            WriteEndObject();
        }
        /// <summary>
        /// Unlike WriteValue, this checks the state and adds a comma when one is needed. It leaves
        /// the state at EndWriteObject, which AssertCanWriteValue still accepts, so another value
        /// may follow.
        /// </summary>
        public void WriteNull()
        {
            AssertCanWriteValue();

            if (RequiresSeparator())
            {
                WriteRawValue(",");
            }

            WriteRawValue(NullLiteral);

            CurrentState = JsonWriteToken.EndWriteObject;
        }

        /// <summary>
        /// The base returns an empty string, and JsonStreamWriter2 keeps that because its text goes
        /// to the stream.
        /// </summary>
        public virtual string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// A comma is due only after a completed array, object or property value. It is not due
        /// after None, an object or array start, or a property name. For example, after {"a":1 the
        /// state is EndWriteProperty, so the name "b" is written as ,"b":.
        /// </summary>
        public virtual bool RequiresSeparator()
        {
            if (CurrentState == JsonWriteToken.EndWriteArray || CurrentState == JsonWriteToken.EndWriteObject || CurrentState == JsonWriteToken.EndWriteProperty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// WriteRaw and the WriteRawValue overloads never change the state, so a caller that writes
        /// raw text can set it here to keep separators and checks consistent.
        /// </summary>
        public virtual void SetState(JsonWriteToken op)
        {
            CurrentState = op;
        }

        /// <summary>
        /// A value or object start is refused directly after a property value, an array end or an
        /// object start. The message is the localized text followed by the state name, and it is
        /// logged before the exception is thrown.
        /// </summary>
        public virtual void AssertCanWriteValue()
        {
            if (CurrentState == JsonWriteToken.EndWriteProperty || CurrentState == JsonWriteToken.EndWriteArray || CurrentState == JsonWriteToken.StartWriteObject)
            {
                string errorMessage = string.Concat(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionJsonInvalidState, CurrentState.ToString());
                Logger.LogError(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
        }

        /// <summary>
        /// Refuses two names in a row and a name directly inside a newly opened array.
        /// </summary>
        public virtual void AssertCanWritePropertyName()
        {
            if (CurrentState == JsonWriteToken.StartWriteProperty || CurrentState == JsonWriteToken.StartWriteArray)
            {
                string errorMessage = string.Concat(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionJsonInvalidState, CurrentState.ToString());
                Logger.LogError(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
        }

        /// <summary>
        /// Refuses an array directly after a property value and directly inside a newly opened
        /// object, where a name must come first.
        /// </summary>
        public virtual void AssertCanStartArray()
        {
            if (CurrentState == JsonWriteToken.EndWriteProperty || CurrentState == JsonWriteToken.StartWriteObject)
            {
                string errorMessage = string.Concat(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionJsonInvalidState, CurrentState.ToString());
                Logger.LogError(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }
        }

        /// <summary>
        /// The base holds no resources. JsonStreamWriter2 overrides this to flush and release its
        /// writer.
        /// </summary>
        public virtual void Dispose()
        {

        }

        /// <summary>
        /// Maps 0 to 9 onto '0' to '9' (48 is '0') and 10 to 15 onto 'A' to 'F' (65 is 'A'). For
        /// example, 11 gives 65 + 1, which is 'B'. Callers mask with 15, so the input stays within
        /// 0 to 15.
        /// </summary>
        protected static char ToHexDigit(int i) 
        {
            if (i < 10)
                return (char)(48 + i);
            return (char)(65 + (i - 10));
        }

        /// <summary>
        /// Lets WriteString copy a string in one write when it holds no control character up to 31,
        /// no backslash and no quote. An empty string returns false. A null string is rejected by
        /// WriteString before this is reached.
        /// </summary>
        public static bool NeedsEscape(string str)
        {
            foreach (var c in str)
            {
                if (c <= 31 || c == '\\' || c == '"')
                    return true;
            }
            return false;
        }
    }

    // in .Net 6, Encoding.UTF8 always generate BOM. so TextWriter must be used with UTF8Encoding.
    // https://github.com/dotnet/runtime/issues/8300
    internal class FormatStreamWriter : StreamWriter
    {
        /// <summary>
        /// Returned by the FormatProvider override below. TextWriter.Write for numbers and other
        /// IFormattable values formats with that property.
        /// </summary>
        private readonly IFormatProvider formatProvider;

        /// <summary>
        /// All number-to-text writes on this writer go through the provider formatProvider, so it controls how
        /// numbers are formatted in the JSON.
        /// </summary>
        public FormatStreamWriter(IFormatProvider formatProvider, Stream stream, Encoding encoding, int bufferSize, bool autoFlush) : base(stream, encoding, bufferSize, autoFlush)
        {
            this.formatProvider = formatProvider;
        }

        //
        // 概要:
        //     Gets the System.IFormatProvider for this instance.
        public override IFormatProvider FormatProvider
        {
            get
            {
                return formatProvider;
            }
        }
    }

    /// <summary>
    /// Every fragment goes straight to the StreamWriter. The output is complete only after Dispose,
    /// which flushes the writer and disposes it along with the stream it wraps.
    /// </summary>
    internal class JsonStreamWriter2 : JsonWriter2
    {
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = AppLogger.CreateLogger<JsonStreamWriter2>();
        private readonly StreamWriter writer;


        public JsonStreamWriter2(Stream stream)
        {
            this.CurrentState = JsonWriteToken.None;
            // JSON で標準的な UTF-8 を使用 (BOM なし)
            this.writer = new FormatStreamWriter(FormatContext.e, stream, new UTF8Encoding(false), 4096, true);
        }

        /// <summary>
        /// The string is written with no separator and no state change; WritePropertyName and
        /// WriteValue add those. A null string is written as the bare null literal without quotes.
        /// </summary>
        public override void WriteString(string value)
        {
            if (value == null)
            {
                writer.Write(NullLiteral);
                return;
            }

            if (!NeedsEscape(value))
            {
                writer.Write('\"');
                writer.Write(value);
                writer.Write('\"');
                return;
            }

            writer.Write('\"');
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\"':
                        writer.Write('\\');
                        writer.Write('\"');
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
                    case '\v':
                        break;
                    case '\\':
                        writer.Write('\\');
                        writer.Write('\\');
                        continue;
                }

                if (c <= 31)
                {
                    writer.Write('\\');
                    writer.Write('u');
                    writer.Write('0');
                    writer.Write('0');
                    writer.Write(ToHexDigit(c >> 4 & 15));
                    writer.Write(ToHexDigit(c & 15));
                }
                else
                {
                    writer.Write(c);
                }
            }
            writer.Write('\"');
        }

        /// <summary>
        /// A boxed int or double passed here is IFormattable, so TextWriter.Write(object) formats
        /// it with this writer's FormatProvider, the provider given to the constructor.
        /// </summary>
        private void Append(object obj)
        {
            writer.Write(obj);
        }

        /// <summary>
        /// Checks the order, adds a comma if a value or container came before, then writes the
        /// escaped name and a colon. The state StartWriteProperty then blocks a second name until a
        /// value is written.
        /// </summary>
        public override void WritePropertyName(string value)
        {
            AssertCanWritePropertyName();

            if (RequiresSeparator())
            {
                Append(",");
            }

            WriteString(value);
            Append(":");
            CurrentState = JsonWriteToken.StartWriteProperty;
        }

        /// <summary>
        /// Only the state changes, since an empty string adds no text.
        /// </summary>
        public override void WriteEmptyProperty()
        {
            Append("");
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteValue(string value)
        {
            WriteString(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        /// <summary>
        /// The number-writing overloads add no separator. Only names, object and array starts, and
        /// WriteNull consult RequiresSeparator.
        /// </summary>
        public override void WriteValue(int value)
        {
            Append(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteValue(double value)
        {
            Append(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        /// <summary>
        /// The JSON literals are written without quotes.
        /// </summary>
        public override void WriteValue(bool value)
        {
            if(value)
            {
                Append("true");
            }
            else
            {
                Append("false");
            }
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        public override void WriteValue(byte[] value)
        {
            WriteRawValue(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        /// <summary>
        /// The value is written as text with no quotes or escaping, so a string passed as object
        /// does not come out as a JSON string.
        /// </summary>
        public override void WriteValue(object value)
        {
            Append(value);
            CurrentState = JsonWriteToken.EndWriteProperty;
        }

        /// <summary>
        /// The state is left unchanged, so a following write decides its separator from whatever
        /// came before the raw text.
        /// </summary>
        public override void WriteRaw(object value)
        {
            Append(value);
        }

        /// <summary>
        /// A comma is added when a previous object or property value ended, so consecutive objects
        /// come out as {...},{...}.
        /// </summary>
        public override void WriteStartObject()
        {
            AssertCanWriteValue();

            if (RequiresSeparator())
            {
                Append(",");
            }

            Append("{");
            CurrentState = JsonWriteToken.StartWriteObject;
        }

        /// <summary>
        /// Closing writes no comma check because the state after the last member already ended it.
        /// </summary>
        public override void WriteEndObject()
        {
            Append("}");
            CurrentState = JsonWriteToken.EndWriteObject;
        }

        public override void WriteStartArray()
        {
            AssertCanStartArray();

            if (RequiresSeparator())
            {
                Append(",");
            }

            Append("[");
            CurrentState = JsonWriteToken.StartWriteArray;
        }

        public override void WriteEndArray()
        {
            Append("]");
            CurrentState = JsonWriteToken.EndWriteArray;
        }

        /// <summary>
        /// A null array writes nothing and leaves the state unchanged. Elements are written as
        /// text, null as the null literal. The comma test i++ &lt; Length - 1 is true for every
        /// element but the last, so three elements give a,b,c.
        /// </summary>
        public override void WriteArray(object[] values)
        {
            if (values == null)
            {
                return;
            }

            WriteStartArray();
            int i = 0;
            foreach (object v in values)
            {
                Append(v ?? NullLiteral);
                if (i++ < values.Length - 1)
                {
                    Append(",");
                }
            }
            WriteEndArray();
        }

        /// <summary>
        /// The strings are wrapped in quotes and escaped; a null element is written as an empty string.
        /// </summary>
        public override void WriteArray(string[] values)
        {
            if (values == null)
            {
                return;
            }

            WriteStartArray();
            int i = 0;
            foreach (string v in values)
            {
                WriteString(v ?? string.Empty);
                if (i++ < values.Length - 1)
                {
                    Append(",");
                }
            }
            WriteEndArray();
        }

        /// <summary>
        /// Each int is formatted through the writer's FormatProvider, and commas go between
        /// elements as in the object overload.
        /// </summary>
        public override void WriteArray(int[] values)
        {
            if (values == null)
            {
                return;
            }

            WriteStartArray();
            int i = 0;
            foreach (var v in values)
            {
                Append(v);
                if (i++ < values.Length - 1)
                {
                    Append(",");
                }
            }
            WriteEndArray();
        }

        /// <summary>
        /// Appends the text as given, with no separator, escaping or state change.
        /// </summary>
        public override void WriteRawValue(string text)
        {
            Append(text);
        }

        /// <summary>
        /// The bytes are UTF-8 text written as it is, as the stream holds it.
        /// </summary>
        public override void WriteRawValue(byte[] array)
        {
            // Decoding with Encoding.UTF8 replaces invalid byte sequences with U+FFFD before the
            // writer encodes the text again.
            Append(Encoding.UTF8.GetString(array));
        }

        public override void WriteRawValue(char[] array)
        {
            Append(array);
        }

        /// <summary>
        /// Disposing the StreamWriter also closes the stream passed to the constructor, so a caller
        /// cannot use that stream afterwards.
        /// </summary>
        public override void Dispose()
        {
            writer.Flush();
            writer.Dispose();
        }

    }

    /// <summary>
    /// Both methods return the abstract JsonWriter2, so serialization code can target either a
    /// stream or a string through one type. The caller owns the returned writer and must dispose
    /// it.
    /// </summary>
    internal class JsonWriterFactory
    {
        public static JsonWriter2 CreateStreamWriter(Stream stream)
        {
            return new JsonStreamWriter2(stream);
        }

        public static JsonWriter2 CreateStringWriter()
        {
            return new JsonStringBuilder();
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    internal class StyleCommandHandler
    {
        /// <summary>
        /// arg1 selects the command and arg2 is JSON text. Only "setStyle" is handled, and any
        /// other command returns without doing anything.
        /// </summary>
        public static void Apply(SpreadsheetDocument workbook, string arg1, string arg2)
        {
            var reader = new JsonTokenReader(new StringReader(arg2));
            switch (arg1)
            {
                case "setStyle":
                    ApplySetStyle(workbook, reader);
                    break;
            }
        }

        /// <summary>
        /// The properties may come in any order and unknown names are ignored. Each value is held
        /// in a nullable local until the root object ends, so a missing property can be detected
        /// afterwards.
        /// </summary>
        private static void ApplySetStyle(SpreadsheetDocument workbook, JsonTokenReader reader)
        {
            bool? apply = null;
            string sheet = null;
            int? row = null, col = null;
            CellFormat4 style = null;

            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject)
                {
                    // for root Object, exit loop
                    if (reader.nz == 0) break;
                    // An EndObject inside a nested object does not end the loop, so reading
                    // continues until the root object closes.
                    continue;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    // Only these five names are acted on. If a name appears twice, the later value
                    // overwrites the earlier one.
                    switch (reader.nx as string)
                    {
                        case "apply":
                            apply = reader.abv();
                            break;
                        case "sheet":
                            sheet = reader.abs();
                            break;
                        case "row":
                            row = reader.abr();
                            break;
                        case "column":
                            col = reader.abr();
                            break;
                        case "style":
                            style = ReadElement(reader);
                            break;
                    }
                }
            }

            // Without a sheet, row, column and style, nothing is changed.
            if (sheet == null || row == null || col == null || style == null) return;

            // A lifted comparison with null is false, so a missing "apply" behaves like true and
            // skips this step. Only an explicit false first calls vj with a CellRange5 built from
            // the row and column.
            if (apply == false)
            {
                workbook.Worksheets2[sheet].vj(new CellRange5[] { new CellRange5(row.Value, col.Value, 1, 1) });
            }

            workbook.Worksheets2[sheet].SetRowsOutline(row.Value, col.Value, style, true);
        }

        /// <summary>
        /// ReadStyle is given a null range, and its mzu member is returned as the style.
        /// </summary>
        private static CellFormat4 ReadElement(JsonTokenReader reader)
        {
            return SheetSerializer.ReadStyle(reader, default(CellRange5?)).mzu;
        }

        public StyleCommandHandler()
        {
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>JSON error of formulae in a spreadsheet file.</summary>
    /// <seealso cref="T:GrapeCity.Documents.Excel.JsonError"/>
    /// <seealso cref="P:GrapeCity.Documents.Excel.Workbook.JsonErrors"/>
    public sealed class FormulaJsonError : JsonError
    {
        /// <summary>Gets the name of the worksheet that the formula is stroed.</summary>
        public string WorksheetName
        {
            get;
            private set;
        }

        /// <summary>Gets the row of the cell in which the formula is stored.</summary>
        public int Row
        {
            get;
            private set;
        }

        /// <summary>Gets the column of the cell in which the formula is stored.</summary>
        public int Column
        {
            get;
            private set;
        }

        /// <summary>Gets the formula.</summary>
        public string Formula
        {
            get;
            private set;
        }

        /// <summary>
        /// The constructor is internal and the setters are private, so only this library creates
        /// these errors and their values never change after construction.
        /// </summary>
        internal FormulaJsonError(string message, string worksheetName, int row, int column, string formula)
            : base(message)
        {
            WorksheetName = worksheetName;
            Row = row;
            Column = column;
            Formula = formula;
        }
    }
    #region Excel3.1
    /// <summary>JSON error of data validations in a spreadsheet file.</summary>
    /// <seealso cref="T:GrapeCity.Documents.Excel.JsonError" />
    /// <seealso cref="P:GrapeCity.Documents.Excel.Workbook.JsonErrors" />
    public sealed class DataValidationJsonError : JsonError
    {
        /// <summary>Gets the name of the worksheet that the data validation is stroed.</summary>
        public string WorksheetName { get; private set; }

        /// <summary>Gets the range string where the data validation is applied.</summary>
        public string Range { get; private set; }

        /// <summary>Gets the erroneous part of the content of the data validation.</summary>
        public string ErrorContent { get; private set; }

        /// <summary>
        /// As with FormulaJsonError, the values are fixed here and are read-only to outside code.
        /// </summary>
        internal DataValidationJsonError(string message, string worksheetName, string range, string errorContent) : base(message)
        {
            this.WorksheetName = worksheetName;
            this.Range = range;
            this.ErrorContent = errorContent;
        }
    }
    #endregion Excel3.1
}
