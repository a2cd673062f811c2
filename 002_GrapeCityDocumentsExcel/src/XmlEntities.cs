/*
 * Converts between raw text and XML text for the five predefined entities. Unescape finds each
 * '&', has UnescapeSub decode the entity starting there, and copies the text between ampersands
 * unchanged; Escape hands the reverse to SecurityElement.Escape.
 */
using System;
using System.Text;
using System.Linq;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using DSBrush = GrapeCity.Documents.Drawing.Brush;
using DSPen = GrapeCity.Documents.Drawing.Pen;

namespace GrapeCity.Documents.Excel
{
    static class XmlEntities
    {
        /// <summary>
        /// Flattened pairs: each even index holds a character and the next index its entity, which
        /// the step of two below relies on.
        /// </summary>
        private static readonly string[] s_entities = { "<", "&lt;", ">", "&gt;", "\"", "&quot;", "'", "&apos;", "&", "&amp;" };

        private static string UnescapeSub(string s, int iAmp, out int iNext)
        {
            int remain = s.Length - iAmp;
            int count = s_entities.Length;
            for (int i = 0; i < count; i += 2)
            {
                string entRepl = s_entities[i];
                string ent = s_entities[i + 1];
                int entLength = ent.Length;
                // Matches only when the entity fits in the rest of the string; in "a&lt;b" with
                // iAmp 1, "&lt;" matches, iNext becomes 5 and "<" is returned.
                if (entLength <= remain
                    && string.Compare(ent, 0, s, iAmp, entLength, StringComparison.Ordinal) == 0)
                {
                    iNext = iAmp + ent.Length;
                    return entRepl;
                }
            }
            // Any other sequence, such as a numeric reference, keeps its '&' and scanning resumes
            // just after it.
            iNext = iAmp + 1;
            return s[iAmp].ToString();
        }

        public static string Unescape(string s)
        {
            if (s == null)
                return null;

            StringBuilder stringBuilder = null;
            int sLen = s.Length;
            int iAmp;
            int startIndex = 0;
            while (true)
            {
                iAmp = s.IndexOf('&', startIndex);
                if (iAmp < 0)
                {
                    if (stringBuilder == null)
                        return s;
                    stringBuilder.Append(s, startIndex, sLen - startIndex);
                    return stringBuilder.ToString();
                }
                stringBuilder = stringBuilder ?? new StringBuilder();
                stringBuilder.Append(s, startIndex, iAmp - startIndex);
                // Resuming after the decoded entity means "&amp;lt;" becomes "&lt;", not "<".
                stringBuilder.Append(UnescapeSub(s, iAmp, out startIndex));
            }
        }

        public static string Escape(string s) => System.Security.SecurityElement.Escape(s);
    }
}
