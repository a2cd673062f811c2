namespace GrapeCity.Documents.Excel
{
    internal static partial class ImageDataUris
    {
        /// <summary>The data URI of the bytes as an image of the format; null for no bytes.</summary>
        public static string ToDataUri(byte[] data, ImageFormat2 format)
        {
            return ToDataUri(data, format.ToString());
        }
    }
}
