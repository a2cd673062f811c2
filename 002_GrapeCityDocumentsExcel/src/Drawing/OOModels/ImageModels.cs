// A picture's data as the drawing, comment, VML and export code pass it (the VML reader names it
// Drawing.OOModels.ImageSource2; the export and cache code name it unqualified).
global using ImageSource2 = GrapeCity.Documents.Excel.Drawing.OOModels.ImageSource2;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The data of a picture a part refers to: its bytes, its format, its content type and its
    /// picture type.
    /// </summary>
    internal class ImageSource2
    {
        /// <summary>the bytes</summary>
        public byte[] c;
        /// <summary>the format</summary>
        public ImageFormat2 d;
        private string contentType;

        public byte[] Data { get { return this.c; } set { this.c = value; } }

        public byte[] Value { get { return this.c; } set { this.c = value; } }

        public byte[] Bytes { get { return this.c; } set { this.c = value; } }

        public ImageFormat2 Format { get { return this.d; } set { this.d = value; } }

        public string ContentType { get { return this.contentType; } set { this.contentType = value; } }

        /// <summary>The format as a picture type (the package writer names the media part by it).</summary>
        public ImageType ImageType { get { return ChartConverter.ToImageType(this.d); } set { this.d = ChartConverter.ToImageFormat(value); } }

        /// <summary>A copy with its own bytes (the format, content type and picture type copied).</summary>
        public ImageSource2 a()
        {
            ImageSource2 copy = (ImageSource2)this.MemberwiseClone();
            copy.c = this.c == null ? null : (byte[])this.c.Clone();
            return copy;
        }
    }
}
