using System;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Orders texts the way formulas and criteria compare them: without regard to case, in the
    /// invariant culture (the fallback culture of CultureSources), so results do not depend on the
    /// machine's settings.
    /// </summary>
    internal static class StringCompareHelper
    {
        public static int Compare(string left, string right)
        {
            return c(left, right, false);
        }

        public static int a(string left, string right)
        {
            return c(left, right, false);
        }

        /// <summary>-1, 0 or 1; a null text orders as the empty text.</summary>
        public static int c(string left, string right, bool caseSensitive)
        {
            return Math.Sign(string.Compare(left ?? string.Empty, right ?? string.Empty, !caseSensitive, CultureInfo.InvariantCulture));
        }
    }
}
