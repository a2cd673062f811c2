using System;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Images as data URIs ("data:image/png;base64,...") for the JSON and HTML writers (sheet
    /// backgrounds, pictures, cell images, the attachment store) and the image kind of a payload,
    /// read from its leading bytes, as a file extension without the dot.
    /// </summary>
    internal static partial class ImageDataUris
    {
        /// <summary>
        /// The data URI of the bytes when their leading bytes name an image kind, else null (the
        /// callers then keep no entry).
        /// </summary>
        public static string ToDataUriIfKnown(byte[] data)
        {
            string kind = DetectImageFormat(data);
            return kind.Length == 0 ? null : ToDataUri(data, kind);
        }

        /// <summary>
        /// The image kind of the payload as an extension: png, jpeg, gif, bmp, tiff, ico, webp,
        /// emf, wmf or svg; an empty text when the bytes are none of them.
        /// </summary>
        public static string DetectImageFormat(byte[] data)
        {
            if (data == null || data.Length < 2)
            {
                return "";
            }
            if (StartsWith(data, 0, 0x89, 0x50, 0x4E, 0x47))
            {
                return "png";
            }
            if (StartsWith(data, 0, 0xFF, 0xD8, 0xFF))
            {
                return "jpeg";
            }
            if (StartsWith(data, 0, (byte) 'G', (byte) 'I', (byte) 'F', (byte) '8'))
            {
                return "gif";
            }
            if (StartsWith(data, 0, (byte) 'B', (byte) 'M'))
            {
                return "bmp";
            }
            if (StartsWith(data, 0, (byte) 'I', (byte) 'I', 42, 0) || StartsWith(data, 0, (byte) 'M', (byte) 'M', 0, 42))
            {
                return "tiff";
            }
            if (StartsWith(data, 0, 0, 0, 1, 0))
            {
                return "ico";
            }
            if (StartsWith(data, 0, (byte) 'R', (byte) 'I', (byte) 'F', (byte) 'F') && StartsWith(data, 8, (byte) 'W', (byte) 'E', (byte) 'B', (byte) 'P'))
            {
                return "webp";
            }
            // An EMF starts with its header record (type 1) and carries " EMF" at offset 40.
            if (StartsWith(data, 0, 1, 0, 0, 0) && StartsWith(data, 40, (byte) ' ', (byte) 'E', (byte) 'M', (byte) 'F'))
            {
                return "emf";
            }
            // A WMF is placeable (key 9AC6CDD7) or starts with a memory/disk metafile header.
            if (StartsWith(data, 0, 0xD7, 0xCD, 0xC6, 0x9A) || StartsWith(data, 0, 1, 0, 9, 0) || StartsWith(data, 0, 2, 0, 9, 0))
            {
                return "wmf";
            }
            string head = Encoding.UTF8.GetString(data, 0, Math.Min(data.Length, 256)).TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            if (head.StartsWith("<svg", StringComparison.OrdinalIgnoreCase)
                || (head.StartsWith("<?xml", StringComparison.OrdinalIgnoreCase) && head.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return "svg";
            }
            return "";
        }

        /// <summary>The data URI of the bytes as an image of the kind (an extension); null for no bytes.</summary>
        public static string ToDataUri(byte[] data, string kind)
        {
            return data == null ? null : "data:" + MediaType(kind) + ";base64," + Convert.ToBase64String(data);
        }

        private static string MediaType(string kind)
        {
            switch (kind.ToLowerInvariant())
            {
                case "jpg":
                case "jpeg":
                    return "image/jpeg";
                case "emf":
                    return "image/x-emf";
                case "wmf":
                    return "image/x-wmf";
                case "svg":
                    return "image/svg+xml";
                case "ico":
                    return "image/x-icon";
                default:
                    return "image/" + kind.ToLowerInvariant();
            }
        }

        private static bool StartsWith(byte[] data, int offset, params byte[] signature)
        {
            if (data.Length < offset + signature.Length)
            {
                return false;
            }
            for (int i = 0; i < signature.Length; i++)
            {
                if (data[offset + i] != signature[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
