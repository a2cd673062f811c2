using System.IO;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The JSON writer whose output is a string: the stream writer over a buffer of its own, whose
    /// text <see cref="ToString"/> gives once the writing is done (it ends the writer). a,
    /// AppendEscape and WriteStringValue append one string to a builder as a JSON string literal,
    /// escaped as the writer escapes it (null as null).
    /// </summary>
    internal class JsonStringBuilder : JsonStreamWriter2
    {
        private readonly MemoryStream buffer;

        private string text;

        public JsonStringBuilder()
            : this(new MemoryStream())
        {
        }

        private JsonStringBuilder(MemoryStream buffer)
            : base(buffer)
        {
            this.buffer = buffer;
        }

        public override string ToString()
        {
            if (text == null)
            {
                Dispose();
                text = new UTF8Encoding(false).GetString(buffer.ToArray());
            }
            return text;
        }

        public static void AppendString(StringBuilder builder, string value)
        {
            if (value == null)
            {
                builder.Append(NullLiteral);
                return;
            }
            builder.Append('"');
            if (!NeedsEscape(value))
            {
                builder.Append(value);
            }
            else
            {
                foreach (char c in value)
                {
                    switch (c)
                    {
                        case '"':
                            builder.Append("\\\"");
                            continue;
                        case '\\':
                            builder.Append("\\\\");
                            continue;
                        case '\b':
                            builder.Append("\\b");
                            continue;
                        case '\f':
                            builder.Append("\\f");
                            continue;
                        case '\n':
                            builder.Append("\\n");
                            continue;
                        case '\r':
                            builder.Append("\\r");
                            continue;
                        case '\t':
                            builder.Append("\\t");
                            continue;
                    }
                    if (c <= 31)
                    {
                        builder.Append("\\u00").Append(ToHexDigit(c >> 4 & 15)).Append(ToHexDigit(c & 15));
                    }
                    else
                    {
                        builder.Append(c);
                    }
                }
            }
            builder.Append('"');
        }

        public static void AppendEscape(StringBuilder builder, string value) => AppendString(builder, value);

        public static void WriteStringValue(StringBuilder builder, string value) => AppendString(builder, value);
    }
}
