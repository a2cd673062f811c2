using System;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A glyph rasterized for BitmapRenderer: a bilevel mask sampled Scale times finer than the
    /// pixels on each axis. The mask is Height lines (the glyph's rows, top first) of Width samples
    /// (its columns, left first), each line packed into Width / 8 bytes with the first sample in
    /// the lowest bit. OriginX is the left edge of the mask right of the glyph origin and OriginY
    /// its top edge above the baseline, both in samples. A Shifted glyph (one rasterized without
    /// anti-aliasing) was rasterized half a pixel off and is drawn half a pixel on.
    /// The blits of BitmapRenderer name the members as the versions they come from did:
    /// scale, matrixX, matrixY, width, height, mono, hasImage.
    /// </summary>
    public sealed class GlyphBitmap
    {
        public GlyphBitmap(int scale, int originX, int originY, int width, int height, byte[] data, bool shifted = false)
        {
            if (scale <= 0)
                throw new ArgumentOutOfRangeException(nameof(scale));
            if (height < 0)
                throw new ArgumentOutOfRangeException(nameof(height));
            if (width < 0 || (width & 7) != 0)
                throw new ArgumentOutOfRangeException(nameof(width), "The mask line is a whole number of bytes.");
            if (data != null && data.Length < (width >> 3) * height)
                throw new ArgumentException("The mask data is shorter than Height lines of Width bits.", nameof(data));
            Scale = scale;
            OriginX = originX;
            OriginY = originY;
            Width = width;
            Height = height;
            Data = data;
            Shifted = shifted;
        }

        /// <summary>Mask samples per pixel on each axis.</summary>
        public int Scale { get; }

        /// <summary>The left edge of the mask right of the glyph origin, in samples.</summary>
        public int OriginX { get; }

        /// <summary>The top edge of the mask above the baseline, in samples.</summary>
        public int OriginY { get; }

        /// <summary>The samples in each mask line (a multiple of 8).</summary>
        public int Width { get; }

        /// <summary>The number of mask lines.</summary>
        public int Height { get; }

        /// <summary>The packed mask.</summary>
        public byte[] Data { get; }

        public bool Shifted { get; }

        /// <summary>False for a glyph with no ink (a space), which is not drawn.</summary>
        public bool HasBitmap => Data != null && Width > 0 && Height > 0;

        internal int scale => Scale;
        internal int matrixX => OriginX;
        internal int matrixY => OriginY;
        internal int width => Width;
        internal int height => Height;
        internal bool mono => Shifted;
        internal bool hasImage => HasBitmap;
    }
}
