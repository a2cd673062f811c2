using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The automatic colours: b the automatic foreground (window text, black: a font or line in
    /// the automatic colour), a the automatic background (window, white). The palettes keep them
    /// at their system entries 64 (b) and 65 (a).
    /// </summary>
    internal static class AutoColors
    {
        public static readonly ColorValue a = ColorValue.White;

        public static readonly ColorValue b = ColorValue.Black;
    }

    /// <summary>Span helpers of the style sheet's tables.</summary>
    internal static class SpanHelper
    {
        /// <summary>The one-item span of an array at an index, when the index is in range (else false and an empty span).</summary>
        public static bool a<T>(T[] array, int index, out Span<T> slot)
        {
            if (array != null && index >= 0 && index < array.Length)
            {
                slot = new Span<T>(array, index, 1);
                return true;
            }
            slot = Span<T>.Empty;
            return false;
        }
    }
}
