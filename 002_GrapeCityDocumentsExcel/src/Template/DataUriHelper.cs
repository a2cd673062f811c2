using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The image type of a picture a template field gives as a data URI ("data:image/jpeg;base64,..."):
    /// the subtype of its media type in lower case ("jpeg", "png", "emf"; "svg+xml" gives "svg"), or
    /// "png" when the text has no such header.
    /// </summary>
    internal static class DataUriHelper
    {
        public static string GetImageType(string text)
        {
            const string Prefix = "data:image/";
            if (text == null || !text.StartsWith(Prefix, StringComparison.OrdinalIgnoreCase))
            {
                return "png";
            }
            int end = text.IndexOfAny(new char[] { ';', ',' }, Prefix.Length);
            if (end < 0)
            {
                return "png";
            }
            string subtype = text.Substring(Prefix.Length, end - Prefix.Length).Trim().ToLowerInvariant();
            int plus = subtype.IndexOf('+');
            if (plus > 0)
            {
                subtype = subtype.Substring(0, plus);
            }
            if (subtype == "x-emf")
            {
                subtype = "emf";
            }
            return subtype.Length == 0 ? "png" : subtype;
        }
    }
}
