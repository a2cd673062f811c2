using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// Glyph outlines of a TrueType font scaled to a size in pixels per em: the points of the
    /// glyph last loaded and their on-curve flags. Outlines are scaled as drawn in the font, its
    /// hinting instructions are not run. Caches are kept per font and size for reuse; one cache
    /// serves one caller at a time.
    /// </summary>
    internal sealed partial class GlyphOutlineCache : IDisposable
    {
        static readonly ConditionalWeakTable<Font, Dictionary<int, Stack<GlyphOutlineCache>>> s_memoryCache =
            new ConditionalWeakTable<Font, Dictionary<int, Stack<GlyphOutlineCache>>>();

        readonly FontTables _tables;
        readonly int _unitsPerEm;
        int _ppem;
        bool _disposed;

        /// <summary>The points of the last loaded glyph, in pixels at <see cref="Ppem"/>.</summary>
        internal PointF[] ScaledPoints = new PointF[0];

        /// <summary>The on-curve flags of <see cref="ScaledPoints"/>, one bit per point.</summary>
        internal byte[] OnCurveBits = new byte[1];

        internal GlyphOutlineCache(FontTables tables)
        {
            _tables = tables ?? throw new ArgumentNullException(nameof(tables));
            _unitsPerEm = tables.Font.UnitsPerEm;
            tables.LoadTables(TableTag.GlyfDraw);
        }

        internal int Ppem => _ppem;

        /// <summary>True when the font has no outlines to scale.</summary>
        internal bool ScaleFailed => _tables.GlyfDrawData == null || _unitsPerEm <= 0;

        internal void SetPpem(int ppem)
        {
            if (ppem <= 0)
                throw new ArgumentOutOfRangeException(nameof(ppem));
            _ppem = ppem;
        }

        /// <summary>
        /// Loads the glyph's points scaled to the size and returns its contours, or null when the
        /// glyph has no outline.
        /// </summary>
        internal GlyfTable.ContourRange[] LoadGlyph(GlyfTable glyf, ushort glyphIndex)
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(GlyphOutlineCache));
            glyf = glyf ?? _tables.GlyfDrawData;
            if (glyf == null || glyphIndex >= glyf.Glyphs.Length)
                return null;
            var g = glyf.Glyphs[glyphIndex];
            if (g == null)
                return null;
            g.UpdatePointCash();
            int n = g.PointCount;
            if (ScaledPoints.Length < n)
                ScaledPoints = new PointF[n];
            float k = (float)_ppem / _unitsPerEm;
            for (int i = 0; i < n; i++)
                ScaledPoints[i] = new PointF(g.AbsX(i) * k, g.AbsY(i) * k);
            OnCurveBits = g.onCurveBits;
            return g.gpContours;
        }

        /// <summary>Takes a cache of the font at the size from the memory cache, or null when there is none.</summary>
        internal static GlyphOutlineCache FromScalerMemoryCacheOrNull(Font font, int ppem)
        {
            if (!s_memoryCache.TryGetValue(font, out var bySize))
                return null;
            lock (bySize)
            {
                if (bySize.TryGetValue(ppem, out var stack) && stack.Count > 0)
                    return stack.Pop();
            }
            return null;
        }

        /// <summary>Gives the cache back to the memory cache of the font, for the next caller.</summary>
        internal void SetToMemoryCache(Font font)
        {
            if (_disposed)
                return;
            var bySize = s_memoryCache.GetValue(font, f => new Dictionary<int, Stack<GlyphOutlineCache>>());
            lock (bySize)
            {
                if (!bySize.TryGetValue(_ppem, out var stack))
                    bySize[_ppem] = stack = new Stack<GlyphOutlineCache>();
                stack.Push(this);
            }
        }

        public void Dispose()
        {
            _disposed = true;
            ScaledPoints = new PointF[0];
        }
    }
}
