using System;
using System.Collections.Generic;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// The glyph bitmaps of one font (kept by the font, see Font.GetOrCreateBitmapCache): each
    /// glyph rasterized once per pixel size, anti-aliasing mode (mask samples per pixel on each
    /// axis: 1 aliased, 3 normal, 5 high quality) and hinting, then reused by the bitmap blits of
    /// BitmapRenderer. A glyph's outline is taken at the sample size (hinted from the outline
    /// cache for TrueType fonts when hinting is on, else scaled from the glyf or CFF data) and
    /// sampled at the centre of each sample. The renderer's versions call LoadGlyphs GetDrawingData
    /// and IsSupportedSize IsCacheableSize.
    /// </summary>
    internal sealed class GlyphBitmapCache
    {
        /// <summary>The largest pixel size kept as bitmaps; larger text is filled as outlines.</summary>
        internal const int MaxPixelSize = 256;

        /// <summary>How many bitmaps the cache keeps before it starts over.</summary>
        private const int MaxEntries = 8192;

        private readonly Dictionary<long, GlyphBitmap> _bitmaps = new Dictionary<long, GlyphBitmap>();

        internal static bool IsSupportedSize(int pixelSize) => pixelSize > 0 && pixelSize <= MaxPixelSize;

        internal static bool IsCacheableSize(int pixelSize) => IsSupportedSize(pixelSize);

        /// <summary>
        /// Puts the bitmaps of the first <paramref name="count"/> glyphs of <paramref name="glyphIndices"/>
        /// at <paramref name="pixelSize"/> pixels per em into <paramref name="result"/>.
        /// Embedded bitmap strikes (allowSbits) are not read: every glyph is rasterized from its outline.
        /// </summary>
        internal void LoadGlyphs(FontTables tables, int pixelSize, int samples, bool hinting, bool allowSbits,
            ushort[] glyphIndices, GlyphBitmap[] result, int count)
        {
            lock (_bitmaps)
            {
                for (int i = 0; i < count; i++)
                {
                    ushort glyph = glyphIndices[i];
                    long key = ((long)glyph << 32) | ((long)pixelSize << 8) | ((long)samples << 1) | (hinting ? 1L : 0L);
                    if (!_bitmaps.TryGetValue(key, out var bitmap))
                    {
                        if (_bitmaps.Count >= MaxEntries)
                            _bitmaps.Clear();
                        bitmap = Rasterize(tables, glyph, pixelSize, samples, hinting);
                        _bitmaps[key] = bitmap;
                    }
                    result[i] = bitmap;
                }
            }
        }

        internal void GetDrawingData(FontTables tables, int pixelSize, int samples, bool hinting, bool allowSbits,
            ushort[] glyphIndices, GlyphBitmap[] result, int count)
        {
            LoadGlyphs(tables, pixelSize, samples, hinting, allowSbits, glyphIndices, result, count);
        }

        private static GlyphBitmap Rasterize(FontTables tables, ushort glyph, int pixelSize, int samples, bool hinting)
        {
            var outline = GetOutline(tables, glyph, pixelSize * samples, hinting);
            var region = new Region(outline.ToPath(FillMode.Winding, Matrix3x2.Identity), true);
            if (!region.MapToDevice(Matrix3x2.Identity))
                return new GlyphBitmap(samples, 0, 0, 0, 0, null);
            // r, s, t, u: the left, right, top and bottom of the outline, in samples.
            int x0 = (int)Math.Floor(region.DeviceLeft), x1 = (int)Math.Ceiling(region.DeviceRight);
            int y0 = (int)Math.Floor(region.DeviceTop), y1 = (int)Math.Ceiling(region.DeviceBottom);
            int width = (x1 - x0 + 7) & ~7;
            int height = y1 - y0;
            if (width <= 0 || height <= 0)
                return new GlyphBitmap(samples, 0, 0, 0, 0, null);
            int lineBytes = width >> 3;
            var data = new byte[lineBytes * height];
            bool any = false;
            for (int j = 0; j < height; j++)
            {
                foreach (var (start, end) in region.GetSpans(y0 + j + 0.5f))
                {
                    // Sample i is inside when its centre x0 + i + 0.5 lies in [start, end).
                    int first = Math.Max(0, (int)Math.Ceiling(start - x0 - 0.5f));
                    int last = Math.Min(width, (int)Math.Ceiling(end - x0 - 0.5f));
                    for (int i = first; i < last; i++)
                    {
                        data[j * lineBytes + (i >> 3)] |= (byte)(1 << (i & 7));
                        any = true;
                    }
                }
            }
            if (!any)
                return new GlyphBitmap(samples, 0, 0, 0, 0, null);
            return new GlyphBitmap(samples, x0, -y0, width, height, data);
        }

        /// <summary>The glyph's outline in samples, x right and y down from the glyph origin.</summary>
        private static PathBuilder GetOutline(FontTables tables, ushort glyph, int sampleSize, bool hinting)
        {
            var font = tables.Font;
            var path = new PathBuilder(4, false);
            float scale = (float)sampleSize / font.UnitsPerEm;
            if (!font.PostScript)
            {
                if (hinting)
                {
                    var cache = GlyphOutlineCache.Get(font, sampleSize);
                    if (cache == null)
                    {
                        cache = new GlyphOutlineCache(tables);
                        cache.Initialize(sampleSize);
                    }
                    try
                    {
                        if (!cache.Invalid)
                        {
                            BitmapRenderer.EnsureFontTables(tables);
                            var contours = BitmapRenderer.GetGlyphContours(tables, glyph, cache);
                            if (contours != null)
                                BitmapRenderer.AddContoursUnscaled(cache, path, contours);
                            return path;
                        }
                    }
                    finally
                    {
                        cache.Release(font);
                    }
                }
                if (tables.GlyfDrawData == null)
                    tables.LoadTables(TableTag.GlyfDraw);
                var glyf = tables.GlyfDrawData;
                if (glyf != null && glyph < glyf.Glyphs.Length && glyf.Glyphs[glyph] != null)
                    BitmapRenderer.AddGlyphContours(glyf.Glyphs[glyph], path, scale, 0f, 0f);
                return path;
            }
            CffFont cff2 = tables.CompactFont2Data;
            CffTable cff = tables.CompactFontData;
            if (cff2 == null && font.HasCFF2)
            {
                tables.LoadTables(TableTag.CFF2);
                cff2 = tables.CompactFont2Data;
            }
            else if (cff == null)
            {
                tables.LoadTables(TableTag.CFF);
                cff = tables.CompactFontData;
            }
            CharStringCommand[] commands = null;
            if (cff2 != null)
                commands = cff2.CharStrings[glyph]?.GetOutlines(cff2);
            else if (cff != null)
                commands = cff.CharStrings[glyph].ParseSafe(cff);
            if (commands != null)
                BitmapRenderer.AppendCharStringPath(commands, path, scale, 0f, 0f);
            return path;
        }
    }
}
