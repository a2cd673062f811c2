/*
 * Pairs a box's GUID with its raw bytes. It classifies the box by comparing that GUID with two
 * fixed identifiers, and it offers a UTF-8 text view and a one-line summary.
 */
using System;
namespace GrapeCity.Documents.Jpeg2000
{
    internal class UuidBox
    {
        public static readonly Guid XmpId = new Guid("be7acfcb-97a9-42e8-9c71-999491e3afac");
        public static readonly Guid ExifId = new Guid("4a706754-6966-6645-7869-662d3e4a5032");

        public Guid Uuid { get; set; }
        public byte[] Data { get; set; }

        public bool IsXmp => this.Uuid == UuidBox.XmpId;
        public bool IsExif => this.Uuid == UuidBox.ExifId;

        public string GetText()
        {
            try
            {
                // Null Data gives null, and any decoding exception is caught and also returned as
                // null.
                return this.Data != null ? System.Text.Encoding.UTF8.GetString(this.Data) : null;
            }
            catch
            {
                return null;
            }
        }

        public override string ToString()
        {
            // A GUID matching neither fixed identifier is labelled UUID. The byte count shows 0
            // when Data is null.
            string kind = this.IsXmp ? "XMP" : this.IsExif ? "EXIF" : "UUID";
            return string.Format("{0} Box [{1}] ({2} bytes)", (object)kind, (object)this.Uuid, (object)(this.Data?.Length ?? 0));
        }
    }
}
