/*
 * Wraps a byte array as an exported attachment part. WriteTo copies the raw bytes into the part's
 * stream. ToStringValue embeds the same bytes as a base64 data URL under a single dataUrl
 * property, tagged with the given content type, or application/octet-stream when none is supplied.
 */
using System;
using System.IO;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    internal class DataUriAttachmentPart : ExportPart
    {
        private const string ContentType = "application/octet-stream";

        public override bool IsRelationshipTarget => true;

        public DataUriAttachmentPart(byte[] value, string contentType)
            : base("attachment")
        {
            _value = value;
            // Null and empty content types both fall back to the default, so the data URL always
            // carries a media type.
            _contentType = string.IsNullOrEmpty(contentType) ? ContentType : contentType;
        }

        public override void WriteTo(Stream child)
        {
            child.Write(_value, 0, _value.Length);
        }

        public override string ToStringValue()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (var writer = XmlWriterFactory.CreateWriter(ms))
                {
                    writer.ApplyTransform = false;
                    writer.BeginObject();
                    writer.WritePropertyName2("dataUrl");
                    writer.WriteString($"data:{_contentType};base64,{Convert.ToBase64String(_value)}");
                    writer.EndObject();
                }

                // The stream is read only after the writer's using block has disposed the writer.
                // TryGetBuffer decodes the underlying buffer directly, avoiding the copy that
                // ToArray makes.
                if (ms.TryGetBuffer(out var buffer))
                    return Encoding.UTF8.GetString(buffer.Array, buffer.Offset, buffer.Count);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        private byte[] _value;
        private string _contentType;
    }
}
