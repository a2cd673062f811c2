using System;
using System.IO;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The keys the IMAGE function reads off a picture's source address.
    /// </summary>
    internal static class ContentKeyBuilder
    {
        /// <summary>
        /// The file extension of an address's path, lower case with its dot (".png"); the query and
        /// fragment do not count. Empty when the path has none.
        /// </summary>
        public static string GetExtension(string source)
        {
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }
            string path = source;
            if (Uri.TryCreate(source, UriKind.Absolute, out Uri uri) && !uri.IsFile)
            {
                path = uri.AbsolutePath;
            }
            else
            {
                int end = path.IndexOfAny(new[] { '?', '#' });
                if (end >= 0)
                {
                    path = path.Substring(0, end);
                }
            }
            return (Path.GetExtension(path) ?? string.Empty).ToLowerInvariant();
        }
    }
}
