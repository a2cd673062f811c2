/*
 * Holds one image, either as a source string or as raw bytes, and identifies its format from the
 * leading bytes, falling back to an XML parse to recognise SVG. ParseSource sorts incoming text:
 * base64 data URIs are decoded into the bytes, and other text is kept as the source. DataUri goes
 * the other way and builds a data URI whose media type follows the detected format. Format, the
 * media type and IsRenderable each rerun detection on every call.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class ImageData : ICloneable, IEquatable<ImageData>
    {
        public string Source
        {
            get { return this.source; }
            set { this.source = value; }
        }

        public ImageFormat Format => this.DetectFormat();

        public byte[] Data
        {
            get { return this.data; }
            set { this.data = value; }
        }

        public string DataUri
        {
            get
            {
                // A set source wins: the URI is built from the bytes only when source is null, and
                // null is returned when both are null.
                if (this.source == null && this.Data != null)
                {
                    return this.ToDataUri();
                }

                return this.source;
            }
            // Setting DataUri never clears the other field: decoded bytes leave an earlier source
            // in place, and text that is kept leaves earlier bytes in place.
            set => this.ParseSource(value);
        }

        /// <summary>
        /// 图片源字符串
        /// </summary>
        private string source;

        /// <summary>
        /// 图片数据
        /// </summary>
        private byte[] data;

        /// <summary>
        /// 获取图片类型
        /// </summary>
        /// <returns>图片类型</returns>
        private ImageFormat DetectFormat()
        {
            // Requiring five bytes keeps the fixed-index reads below inside the array. The
            // signatures are tried in order and the first match wins.
            if (this.data == null || this.data.Length < 5)
            {
                return ImageFormat.NOTSUPPORT;
            }

            if (this.data[0] == 0x89 && this.data[1] == 0x50 && this.data[2] == 0x4E && this.data[3] == 0x47)
                return ImageFormat.PNG;
            if (this.data[0] == 0xFF && this.data[1] == 0xD8)
            {
                // Both JPEG results share the two-byte prefix; the third byte decides between JPEG
                // and JPG.
                if (this.data[2] == 0xFF)
                    return ImageFormat.JPEG;
                else
                    return ImageFormat.JPG;
            }

            if (this.data[0] == 0x47 && this.data[1] == 0x49 && this.data[2] == 0x46 && this.data[3] == 0x38)
                return ImageFormat.GIF;
            if (this.data[0] == 0x00 && this.data[1] == 0x00 && this.data[2] == 0x01 && this.data[3] == 0x00)
                return ImageFormat.ICO;
            if (this.data[0] == 0x01 && this.data[1] == 0x00)
                return ImageFormat.EMF;
            if (this.data[0] == 0xD7 && this.data[1] == 0xCD)
                return ImageFormat.WMF;
            if (this.data[0] == 0x42 && this.data[1] == 0x4D)
                return ImageFormat.BMP;

            // Only bytes that match no binary signature reach the SVG test, which parses the whole
            // buffer as text.
            if (IsSvg(this.data))
            {
                return ImageFormat.SVG;
            }

            return ImageFormat.NOTSUPPORT;
        }

        private static bool IsSvg(byte[] a)
        {
            try
            {
                string text = System.Text.Encoding.UTF8.GetString(a);
                var doc = new System.Xml.XmlDocument();
                // With no resolver, external references in the markup are not fetched during
                // parsing.
                doc.XmlResolver = null;
                doc.LoadXml(text);
                // Only the root's qualified name is compared after lowercasing, so a prefixed root
                // such as svg:svg does not count as SVG. Any exception, such as one from invalid
                // XML, yields false.
                bool flag = "svg".Equals(doc.DocumentElement.Name.ToLower());
                return flag;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        ///     获取媒体类型
        /// </summary>
        /// <returns>媒体类型</returns>
        private string GetMediaType()
        {
            switch (this.DetectFormat())
            {
                case ImageFormat.PNG:
                    return "image/png";
                case ImageFormat.JPEG:
                    return "image/jpeg";
                case ImageFormat.JPG:
                    return "image/jpg";
                case ImageFormat.GIF:
                    return "image/gif";
                case ImageFormat.SVG:
                    return "image/svg+xml";
                case ImageFormat.ICO:
                    return "image/x-icon";

                case ImageFormat.EMF:
                    return "image/x-emf";

                case ImageFormat.WMF:
                    return "image/x-wmf";
                case ImageFormat.BMP:
                    return "image/bmp";
                // Unrecognised bytes give an empty media type, so ToDataUri then returns
                // data:;base64, followed by the payload.
                default:
                    return "";
            }
        }

        private string ToDataUri()
        {
            var mediaType = this.GetMediaType();
            return $"data:{mediaType};base64," + Convert.ToBase64String(this.data);
        }
        /// <summary>
        ///     是否可用于创建图片Shape
        /// </summary>
        /// <returns>是否可用于创建图片Shape</returns>
        public bool IsRenderable()
        {
            var type = this.DetectFormat();
            // EMF, WMF and unrecognised bytes are refused; the other seven formats are accepted.
            if (type == ImageFormat.EMF || type == ImageFormat.WMF || type == ImageFormat.NOTSUPPORT)
            {
                return false;
            }

            return true;
        }

        public bool HasSource => this.source != null;

        public void ParseSource(string a)
        {
            // Null or empty input leaves both fields unchanged.
            if (string.IsNullOrEmpty(a))
            {
                return;
            }

            // Text lacking either the comma or "base64" is kept as the source; otherwise only what
            // follows the last comma is decoded, and invalid Base64 throws FormatException.
            if (a.LastIndexOf(",", StringComparison.Ordinal) == -1 || !a.Contains("base64"))
            {
                this.source = a;
            }
            else
            {
                var idx = a.LastIndexOf(",", StringComparison.Ordinal);
                // Example: for data:image/png;base64,AAAA only AAAA, the text after the last
                // comma, is decoded.
                this.data = Convert.FromBase64String(a.Substring(idx + 1));
            }
        }

        public object Clone()
        {
            // MemberwiseClone copies references, so the array is cloned to keep the copy's bytes
            // independent; the immutable string can be shared.
            var image = (ImageData) MemberwiseClone();
            if (this.data != null)
                image.data = (byte[]) this.data.Clone();
            if (this.source != null) image.source = this.source;
            return image;
        }

        public override bool Equals(object a)
        {
            return Equals(a as ImageData);
        }

        public bool Equals(ImageData a)
        {
            if (a == null || this.source != a.source)
            {
                return false;
            }

            // When either array is null, the two are equal only if both are null; otherwise the
            // bytes are compared one by one.
            if (this.data == null || a.data == null)
            {
                return this.data == a.data;
            }
            
            return this.data.SequenceEqual(a.data);
        }

        public override int GetHashCode()
        {
            // Mixes the content hash of the bytes with whether a source exists. Instances that
            // Equals accepts share the same source and bytes, so they hash alike.
            var hash = unchecked((735081210 * -1521134295) + System.Collections.StructuralComparisons.StructuralEqualityComparer.GetHashCode(this.data));
            return hash * -1521134295 + this.HasSource.GetHashCode();
        }
    }
}
