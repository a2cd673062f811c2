/*
 * Exports a byte array as an attachment part whose string form depends on its content. Bytes that
 * decode as strict UTF-8 and contain no disallowed control characters go through the writer as a
 * string. Anything else falls back to quoted base64. WriteTo always copies the raw bytes
 * unchanged.
 */
using System;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    internal class TextOrBinaryPart : ExportPart
    {
        private readonly byte[] _value;
        public override bool IsRelationshipTarget => true;

        public TextOrBinaryPart(byte[] value)
            : base("attachment")
        {
            _value = value;
        }

        public override void WriteTo(Stream child)
        {
            child.Write(_value, 0, _value.Length);
        }

        public override string ToStringValue()
        {
            // Example: {0x68,0x69} decodes to "hi" and is written as text. {0xFF} fails decoding
            // and {0x41,0x00} contains NUL, so both become base64.
            if (TryGetString(_value, out string text))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    using (var writer = XmlWriterFactory.CreateWriter(ms))
                    {
                        writer.ApplyTransform = false;
                        writer.WriteString(text);
                    }
                    if (ms.TryGetBuffer(out var buffer))
                        return Encoding.UTF8.GetString(buffer.Array, buffer.Offset, buffer.Count);
                    return Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            else
            {
                return "\"" + Convert.ToBase64String(_value) + "\"";
            }
        }

        private static bool TryGetString(byte[] bytes, out string text)
        {
            // The second argument makes invalid byte sequences throw DecoderFallbackException
            // instead of being replaced with U+FFFD. That exception is what lets the catch reject
            // non-UTF-8 data.
            UTF8Encoding encoding = new UTF8Encoding(false, true);
            try
            {
                text = encoding.GetString(bytes);
            }
            catch (DecoderFallbackException)
            {
                text = null;
                return false;
            }

            // CR LF TAG TAB is OK for text.
            // \x00-\x08: NULL SOH STX ETX EOT ENQ ACK BEL BS 
            // \x0E-\x1F: SO SI DLE DC1 DC2 DC3 DC4 NAK SYN ETB CAN EM SUB ESC FS GS RS US 
            // \x7F: DEL
            foreach (char ch in text)
            {
                if (!char.IsWhiteSpace(ch) && char.IsControl(ch))
                {
                    text = null;
                    return false;
                }
            }

            return true;
        }
        
    }
}
