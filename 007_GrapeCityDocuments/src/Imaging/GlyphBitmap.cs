using System;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A glyph rasterized for BitmapRenderer: a bilevel mask sampled Scale times finer than the
    /// pixels on each axis. The mask is Width lines of Height samples, each line packed into
    /// Height / 8 bytes with the first sample in the lowest bit; OriginX and OriginY place the mask
    /// relative to the glyph origin, in samples. A Shifted glyph was rasterized half a pixel off
    /// and is drawn half a pixel back.
    /// </summary>
    public sealed class GlyphBitmap
    {
        public GlyphBitmap(int scale, int originX, int originY, int width, int height, byte[] data, bool shifted = false)
        {
            if (scale <= 0)
                throw new ArgumentOutOfRangeException(nameof(scale));
            if (width < 0)
                throw new ArgumentOutOfRangeException(nameof(width));
            if (height < 0 || (height & 7) != 0)
                throw new ArgumentOutOfRangeException(nameof(height), "The mask height is a whole number of bytes.");
            if (data != null && data.Length < (height >> 3) * width)
                throw new ArgumentException("The mask data is shorter than Width lines of Height bits.", nameof(data));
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

        /// <summary>The horizontal place of the mask, in samples.</summary>
        public int OriginX { get; }

        /// <summary>The vertical place of the mask, in samples.</summary>
        public int OriginY { get; }

        /// <summary>The number of mask lines.</summary>
        public int Width { get; }

        /// <summary>The samples in each mask line (a multiple of 8).</summary>
        public int Height { get; }

        /// <summary>The packed mask.</summary>
        public byte[] Data { get; }

        public bool Shifted { get; }

        /// <summary>False for a glyph with no ink (a space), which is not drawn.</summary>
        public bool HasBitmap => Data != null && Width > 0 && Height > 0;
    }
}
