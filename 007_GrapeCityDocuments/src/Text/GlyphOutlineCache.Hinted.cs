using System;
using System.Drawing;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The outline cache as BitmapRenderer's glyph paths use it: Initialize sizes it for the
    /// font's largest glyph, BitmapRenderer.GetGlyphContours writes a glyph's points (scaled by
    /// <see cref="Scale"/> and rounded) into <see cref="Points"/> and its on-curve flags into
    /// <see cref="OnCurveFlags"/>, and Hint grid-fits them. Get takes a cache of the font and
    /// size from the memory cache, Release gives it back. The renderer's versions call the same
    /// members Acquire, ComputeGlyphInfo, IsInvalid, Discard/Clear and Points/OnCurveFlags.
    /// </summary>
    internal sealed partial class GlyphOutlineCache
    {
        /// <summary>The points of the glyph last written, in units of 1 / <see cref="Scale"/> font units; four phantom points follow the outline points.</summary>
        internal PointF[] Points = new PointF[0];

        /// <summary>The on-curve flags of <see cref="Points"/>, one bit a point in 32-bit words.</summary>
        internal uint[] OnCurveFlags = new uint[1];

        /// <summary>Units of the cache size per font unit.</summary>
        internal float Scale => _unitsPerEm > 0 ? (float)_ppem / _unitsPerEm : 0f;

        /// <summary>True when the font has no TrueType outlines to fit (a PostScript font, or no glyf table).</summary>
        internal bool Invalid => ScaleFailed;

        internal bool IsInvalid => ScaleFailed;

        internal bool IsPostScript => _tables.Font.PostScript;

        /// <summary>Sets the size and makes room for the points and flags of the font's largest glyph.</summary>
        internal void Initialize(int size)
        {
            SetPpem(size);
            if (ScaleFailed)
                return;
            int n = _tables.GlyfDrawData.MaxPointCount + 4;
            if (Points.Length < n)
                Points = new PointF[n];
            int words = (n + 31) >> 5;
            if (OnCurveFlags.Length < words)
                OnCurveFlags = new uint[words];
        }

        internal void ComputeGlyphInfo(int size) => Initialize(size);

        internal static GlyphOutlineCache Get(Font font, int size) => FromScalerMemoryCacheOrNull(font, size);

        internal static GlyphOutlineCache Acquire(Font font, int size) => FromScalerMemoryCacheOrNull(font, size);

        internal void Release(Font font) => SetToMemoryCache(font);

        internal void Discard() => Dispose();

        internal void Clear() => Dispose();

        /// <summary>
        /// Fits the glyph's points to the grid of whole cache units, the advance with them: the
        /// outline is moved so its origin phantom point (the left one, or the top one for a
        /// vertical glyph) lies at 0, the other phantom points keeping their rounded distances.
        /// The glyph's own instructions are not run.
        /// </summary>
        internal void Hint(GlyfTable.GlyfGlyph glyph, int firstPoint, bool keepOrigin, bool vertical)
        {
            int n = glyph.PointCount;
            if (keepOrigin || n + 4 > Points.Length)
                return;
            float shift = vertical ? -Points[n + 2].Y : -Points[n].X;
            if (shift == 0f)
                return;
            for (int i = firstPoint; i < n + 4; i++)
            {
                if (vertical)
                    Points[i].Y += shift;
                else
                    Points[i].X += shift;
            }
        }
    }
}
