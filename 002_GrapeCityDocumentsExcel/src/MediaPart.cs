/*
 * Exports a byte array as a media part: WriteTo copies the bytes verbatim, and ToStringValue
 * returns them base64-encoded inside double quotes, e.g. bytes {1,2,3} give "AQID".
 */
using System;
using System.IO;

namespace GrapeCity.Documents.Excel
{
    internal class MediaPart : ExportPart
    {
        public override bool IsRelationshipTarget => true;

        public MediaPart(byte[] value)
            : base("media")
        {
            _value = value;
        }

        public override void WriteTo(Stream child)
        {
            child.Write(_value, 0, _value.Length);
        }

        public override string ToStringValue()
        {
            return "\"" + Convert.ToBase64String(_value) + "\"";
        }

        private byte[] _value;
    }
}
