/*
 * String-replace helpers for XML entities and a minimal URI escape.
 */
namespace GrapeCity.Documents.Excel
{
    internal static class XmlEscape
    {
        internal static string EscapeXml(string text)
        {
            // & is replaced first so the entities added later are not escaped again.
            return text.Replace("&", "&amp;").Replace("'", "&apos;").Replace("\"", "&quot;").Replace(">", "&gt;")
                .Replace("<", "&lt;");
        }

        internal static string EscapeUriString(string text)
        {
            return text.Replace("%", "%25").Replace(" ", "%20");
        }

        internal static string UnescapeXml(string text)
        {
            // &amp; is undone last, so "&amp;lt;" becomes "&lt;", not "<".
            return text.Replace("&apos;", "'").Replace("&quot;", "\"").Replace("&gt;", ">")
                .Replace("&lt;", "<").Replace("&amp;", "&");
        }
    }
}
