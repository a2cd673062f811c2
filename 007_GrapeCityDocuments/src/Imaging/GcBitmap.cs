using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// The colour channels of a 32-bit pixel, in the order of its bytes in memory (BGRA).
    /// </summary>
    public enum ColorChannel
    {
        Blue,
        Green,
        Red,
        Alpha,
    }

    /// <summary>
    /// The ways FlipRotate turns a bitmap.
    /// </summary>
    public enum FlipRotateAction
    {
        None,
        Rotate90,
        Rotate180,
        Rotate270,
        FlipHorizontal,
        FlipVertical,
        /// <summary>Mirrors over the main diagonal (flip horizontal, then rotate 90 degrees).</summary>
        Transpose,
        /// <summary>Mirrors over the other diagonal (flip vertical, then rotate 90 degrees).</summary>
        Transverse,
    }

    /// <summary>
    /// A 32-bit bitmap: PixelWidth x PixelHeight pixels of 0xAARRGGBB, row after row, in memory
    /// that does not move (BitmapRenderer draws on it through Pixels). Alpha is straight unless
    /// Premultiplied is set; an Opaque bitmap ignores alpha. Loads PNG, JPEG, BMP and GIF and saves
    /// PNG, JPEG, BMP and GIF.
    /// </summary>
    public unsafe partial class GcBitmap : IDisposable, GrapeCity.Documents.Drawing.IImage
    {
        private uint* _pixels;
        private int _width;
        private int _height;
        private float _dpiX = 96f;
        private float _dpiY = 96f;
        private bool _opaque;
        private bool _premultiplied;
        private bool _disposed;

        public GcBitmap()
        {
        }

        public GcBitmap(int pixelWidth, int pixelHeight, bool opaque = false, float dpiX = 96f, float dpiY = 96f, bool premultiplied = false)
        {
            CreateImage(pixelWidth, pixelHeight, opaque, dpiX, dpiY);
            _premultiplied = premultiplied;
        }

        public GcBitmap(Stream stream, int frameIndex = 0, Rectangle? cropRect = null, bool premultiplied = false)
        {
            Load(stream, frameIndex, cropRect);
            if (premultiplied)
                ConvertToPremultipliedColors();
        }

        public GcBitmap(byte[] data, int frameIndex = 0, Rectangle? cropRect = null, bool premultiplied = false)
        {
            Load(data, frameIndex, cropRect);
            if (premultiplied)
                ConvertToPremultipliedColors();
        }

        public GcBitmap(string fileName, int frameIndex = 0, Rectangle? cropRect = null, bool premultiplied = false)
        {
            Load(fileName, frameIndex, cropRect);
            if (premultiplied)
                ConvertToPremultipliedColors();
        }

        ~GcBitmap()
        {
            FreePixels();
        }

        public int PixelWidth => _width;

        public int PixelHeight => _height;

        public float DpiX => _dpiX;

        public float DpiY => _dpiY;

        /// <summary>The width in 1/96 inch.</summary>
        public float Width => _width * 96f / _dpiX;

        /// <summary>The height in 1/96 inch.</summary>
        public float Height => _height * 96f / _dpiY;

        int GrapeCity.Documents.Drawing.IImage.Width => _width;

        int GrapeCity.Documents.Drawing.IImage.Height => _height;

        float GrapeCity.Documents.Drawing.IImage.HorizontalResolution => _dpiX;

        float GrapeCity.Documents.Drawing.IImage.VerticalResolution => _dpiY;

        /// <summary>True when every pixel is taken as fully opaque, whatever its alpha byte.</summary>
        public bool Opaque
        {
            get => _opaque;
            set => _opaque = value;
        }

        /// <summary>True when the colour channels are premultiplied by alpha.</summary>
        public bool Premultiplied => _premultiplied;

        public bool HasImage => _pixels != null;

        public bool IsDisposed => _disposed;

        /// <summary>The first pixel of the top row; null when the bitmap has no image.</summary>
        public uint* Pixels => _pixels;

        /// <summary>
        /// The pixel at (x, y) as 0xAARRGGBB, as it is stored.
        /// </summary>
        public uint this[int x, int y]
        {
            get
            {
                CheckPoint(x, y);
                return _pixels[(long)y * _width + x];
            }
            set
            {
                CheckPoint(x, y);
                _pixels[(long)y * _width + x] = value;
            }
        }

        private void CheckPoint(int x, int y)
        {
            if (_pixels == null)
                throw new InvalidOperationException("The bitmap has no image.");
            if ((uint)x >= (uint)_width || (uint)y >= (uint)_height)
                throw new ArgumentOutOfRangeException(x < 0 || x >= _width ? nameof(x) : nameof(y));
        }

        /// <summary>
        /// Drops the current image and allocates a new one of transparent black pixels.
        /// </summary>
        public void CreateImage(int pixelWidth, int pixelHeight, bool opaque = false, float dpiX = 96f, float dpiY = 96f)
        {
            if (pixelWidth <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelWidth));
            if (pixelHeight <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelHeight));
            if (_disposed)
                throw new ObjectDisposedException(nameof(GcBitmap));
            FreePixels();
            _pixels = (uint*)NativeMemory.AllocZeroed((nuint)((long)pixelWidth * pixelHeight), 4);
            _width = pixelWidth;
            _height = pixelHeight;
            _opaque = opaque;
            _premultiplied = false;
            SetDpi(dpiX, dpiY);
        }

        /// <summary>
        /// Frees the pixels; the bitmap can take a new image afterwards.
        /// </summary>
        public void DiscardImage()
        {
            FreePixels();
            _width = 0;
            _height = 0;
        }

        private void FreePixels()
        {
            if (_pixels != null)
            {
                NativeMemory.Free(_pixels);
                _pixels = null;
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                DiscardImage();
                _disposed = true;
                GC.SuppressFinalize(this);
            }
        }

        private string _licenseKey;

        /// <summary>
        /// Gives the bitmap the licence key its drawing is checked against; the key is kept as it
        /// is given (null for none), and no key is made here.
        /// </summary>
        public void ApplyLicenseKey(string key)
        {
            _licenseKey = key;
        }

        /// <summary>The key given by ApplyLicenseKey, or null.</summary>
        internal string LicenseKey => _licenseKey;

        /// <summary>
        /// The cache of glyph outlines that graphics drawing on this bitmap share (null for none),
        /// so text drawn page after page on one bitmap reuses the outlines.
        /// </summary>
        public GrapeCity.Documents.Drawing.IGlyphPathCache GlyphPathCache { get; set; }

        public void SetDpi(float dpi)
        {
            SetDpi(dpi, dpi);
        }

        public void SetDpi(float dpiX, float dpiY)
        {
            if (!(dpiX > 0f) || !(dpiY > 0f))
                throw new ArgumentOutOfRangeException(dpiX > 0f ? nameof(dpiY) : nameof(dpiX));
            _dpiX = dpiX;
            _dpiY = dpiY;
        }

        private void EnsureImage()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(GcBitmap));
            if (_pixels == null)
                throw new InvalidOperationException("The bitmap has no image.");
        }

        /// <summary>
        /// The part of bounds inside the bitmap (the whole bitmap for null).
        /// </summary>
        private Rectangle Bounded(Rectangle? bounds)
        {
            var all = new Rectangle(0, 0, _width, _height);
            if (bounds == null)
                return all;
            var r = bounds.Value;
            r.Intersect(all);
            return r;
        }

        /// <summary>
        /// Fills the bitmap, or the part of it in bounds, with one 0xAARRGGBB colour.
        /// </summary>
        public void Clear(uint color = 0, Rectangle? bounds = null)
        {
            EnsureImage();
            if (_premultiplied)
                color = Premultiply(color);
            var r = Bounded(bounds);
            for (int y = r.Top; y < r.Bottom; y++)
                new Span<uint>(_pixels + (long)y * _width + r.Left, r.Width).Fill(color);
        }

        public void Clear(Color color, Rectangle? bounds = null)
        {
            Clear((uint)color.ToArgb(), bounds);
        }

        /// <summary>A copy of the bitmap (the image a drawing code takes as a bitmap of its own).</summary>
        public GcBitmap ToGcBitmap() => Clone();

        /// <summary>
        /// A copy of the bitmap; convertToPremultiplied or convertToStraight turn the copy's colours
        /// to that form (when they are not already).
        /// </summary>
        public GcBitmap Clone(bool convertToPremultiplied = false, bool convertToStraight = false)
        {
            var copy = new GcBitmap();
            copy._dpiX = _dpiX;
            copy._dpiY = _dpiY;
            copy._opaque = _opaque;
            if (_pixels != null)
            {
                copy.CreateImage(_width, _height, _opaque, _dpiX, _dpiY);
                Buffer.MemoryCopy(_pixels, copy._pixels, (long)_width * _height * 4, (long)_width * _height * 4);
                copy._premultiplied = _premultiplied;
                if (convertToPremultiplied)
                    copy.ConvertToPremultipliedColors();
                else if (convertToStraight)
                    copy.ConvertToStraightColors();
            }
            return copy;
        }

        /// <summary>
        /// Multiplies the colour channels by alpha, once.
        /// </summary>
        public void ConvertToPremultipliedColors()
        {
            EnsureImage();
            if (_premultiplied)
                return;
            if (!_opaque)
            {
                long n = (long)_width * _height;
                for (long i = 0; i < n; i++)
                    _pixels[i] = Premultiply(_pixels[i]);
            }
            _premultiplied = true;
        }

        /// <summary>
        /// Divides premultiplied colour channels by alpha, once.
        /// </summary>
        public void ConvertToStraightColors()
        {
            EnsureImage();
            if (!_premultiplied)
                return;
            if (!_opaque)
            {
                long n = (long)_width * _height;
                for (long i = 0; i < n; i++)
                    _pixels[i] = Unpremultiply(_pixels[i]);
            }
            _premultiplied = false;
        }

        internal static uint Premultiply(uint c)
        {
            uint a = c >> 24;
            if (a == 255)
                return c;
            if (a == 0)
                return 0;
            uint r = ((c >> 16) & 0xFF) * a + 127;
            uint g = ((c >> 8) & 0xFF) * a + 127;
            uint b = (c & 0xFF) * a + 127;
            return (a << 24) | (((r + (r >> 8)) >> 8) << 16) | (((g + (g >> 8)) >> 8) << 8) | ((b + (b >> 8)) >> 8);
        }

        internal static uint Unpremultiply(uint c)
        {
            uint a = c >> 24;
            if (a == 255 || a == 0)
                return a == 0 ? 0 : c;
            uint r = Math.Min(255u, (((c >> 16) & 0xFF) * 255 + a / 2) / a);
            uint g = Math.Min(255u, (((c >> 8) & 0xFF) * 255 + a / 2) / a);
            uint b = Math.Min(255u, ((c & 0xFF) * 255 + a / 2) / a);
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        /// <summary>
        /// The pixel at an index as straight 0xAARRGGBB (alpha 255 for an opaque bitmap).
        /// </summary>
        private uint StraightAt(long index)
        {
            uint c = _pixels[index];
            if (_opaque)
                return c | 0xFF000000;
            return _premultiplied ? Unpremultiply(c) : c;
        }

        private GcBitmap NewLike(int width, int height)
        {
            var b = new GcBitmap(width, height, _opaque, _dpiX, _dpiY);
            b._premultiplied = _premultiplied;
            return b;
        }

        /// <summary>
        /// A new bitmap holding the pixels in bounds. Without extend the bounds are first cut to the
        /// bitmap; with it the result has the size of bounds and the parts outside the bitmap are
        /// transparent.
        /// </summary>
        public GcBitmap Clip(Rectangle bounds, bool extend = false)
        {
            EnsureImage();
            var inside = Bounded(bounds);
            var size = extend ? bounds : inside;
            if (size.Width <= 0 || size.Height <= 0)
                throw new ArgumentException("The clip bounds do not overlap the bitmap.", nameof(bounds));
            var result = NewLike(size.Width, size.Height);
            for (int y = inside.Top; y < inside.Bottom; y++)
            {
                Buffer.MemoryCopy(_pixels + (long)y * _width + inside.Left,
                    result._pixels + (long)(y - size.Top) * size.Width + (inside.Left - size.Left),
                    (long)inside.Width * 4, (long)inside.Width * 4);
            }
            return result;
        }

        /// <summary>
        /// A new bitmap, turned or mirrored as action says, of the part in sourceBounds (the whole
        /// bitmap for null).
        /// </summary>
        public GcBitmap FlipRotate(FlipRotateAction action, Rectangle? sourceBounds = null)
        {
            EnsureImage();
            var r = Bounded(sourceBounds);
            int w = r.Width, h = r.Height;
            bool swap = action == FlipRotateAction.Rotate90 || action == FlipRotateAction.Rotate270
                || action == FlipRotateAction.Transpose || action == FlipRotateAction.Transverse;
            var result = swap ? NewLike(h, w) : NewLike(w, h);
            if (swap)
                result.SetDpi(_dpiY, _dpiX);
            int rw = result._width;
            for (int y = 0; y < h; y++)
            {
                uint* src = _pixels + (long)(y + r.Top) * _width + r.Left;
                for (int x = 0; x < w; x++)
                {
                    int tx, ty;
                    switch (action)
                    {
                        case FlipRotateAction.Rotate90: tx = h - 1 - y; ty = x; break;
                        case FlipRotateAction.Rotate180: tx = w - 1 - x; ty = h - 1 - y; break;
                        case FlipRotateAction.Rotate270: tx = y; ty = w - 1 - x; break;
                        case FlipRotateAction.FlipHorizontal: tx = w - 1 - x; ty = y; break;
                        case FlipRotateAction.FlipVertical: tx = x; ty = h - 1 - y; break;
                        case FlipRotateAction.Transpose: tx = y; ty = x; break;
                        case FlipRotateAction.Transverse: tx = h - 1 - y; ty = w - 1 - x; break;
                        default: tx = x; ty = y; break;
                    }
                    result._pixels[(long)ty * rw + tx] = src[x];
                }
            }
            return result;
        }

        /// <summary>
        /// Copies pixels of source, from (srcX, srcY) and at most width x height of them, to (dstX,
        /// dstY) of this bitmap, replacing what is there; clipBounds limits the pixels written.
        /// </summary>
        public void BitBlt(GcBitmap source, int dstX, int dstY, Rectangle? clipBounds = null,
            int width = int.MaxValue, int height = int.MaxValue, int srcX = 0, int srcY = 0)
        {
            EnsureImage();
            source.EnsureImage();
            Blit(source, dstX, dstY, clipBounds, width, height, srcX, srcY, false, 1f);
        }

        /// <summary>
        /// Draws source (from (srcX, srcY), at most width x height of it) over this bitmap at (x, y),
        /// blending by its alpha times opacity.
        /// </summary>
        public void AlphaBlend(GcBitmap source, int x, int y, Rectangle? clipBounds = null, float opacity = 1f,
            int width = int.MaxValue, int height = int.MaxValue, int srcX = 0, int srcY = 0)
        {
            EnsureImage();
            source.EnsureImage();
            Blit(source, x, y, clipBounds, width, height, srcX, srcY, true, opacity);
        }

        private void Blit(GcBitmap source, int dstX, int dstY, Rectangle? clipBounds, int width, int height,
            int srcX, int srcY, bool blend, float opacity)
        {
            // The area is cut to the source, to this bitmap and to clipBounds.
            if (srcX < 0) { dstX -= srcX; width = width == int.MaxValue ? width : width + srcX; srcX = 0; }
            if (srcY < 0) { dstY -= srcY; height = height == int.MaxValue ? height : height + srcY; srcY = 0; }
            width = Math.Min(width, source._width - srcX);
            height = Math.Min(height, source._height - srcY);
            var dst = new Rectangle(dstX, dstY, width, height);
            dst.Intersect(Bounded(clipBounds));
            if (dst.Width <= 0 || dst.Height <= 0)
                return;
            int sx0 = srcX + (dst.Left - dstX), sy0 = srcY + (dst.Top - dstY);
            uint op = (uint)Math.Clamp((int)(opacity * 255f + 0.5f), 0, 255);
            for (int j = 0; j < dst.Height; j++)
            {
                long si = (long)(sy0 + j) * source._width + sx0;
                uint* d = _pixels + (long)(dst.Top + j) * _width + dst.Left;
                for (int i = 0; i < dst.Width; i++)
                {
                    uint s = source.StraightAt(si + i);
                    if (!blend)
                    {
                        d[i] = _premultiplied && !_opaque ? Premultiply(s) : s;
                        continue;
                    }
                    uint sa = Mul255(s >> 24, op);
                    if (sa == 0)
                        continue;
                    uint dc = _opaque ? d[i] | 0xFF000000 : (_premultiplied ? Unpremultiply(d[i]) : d[i]);
                    uint outc = BlendOver(s, sa, dc);
                    d[i] = _premultiplied && !_opaque ? Premultiply(outc) : outc;
                }
            }
        }

        internal static uint Mul255(uint a, uint b)
        {
            uint t = a * b + 128;
            return (t + (t >> 8)) >> 8;
        }

        /// <summary>
        /// Source colour s with alpha sa over straight destination colour dc (Porter-Duff over).
        /// </summary>
        internal static uint BlendOver(uint s, uint sa, uint dc)
        {
            uint da = dc >> 24;
            uint oa = sa + Mul255(da, 255 - sa);
            if (oa == 0)
                return 0;
            uint result = oa << 24;
            for (int shift = 0; shift <= 16; shift += 8)
            {
                uint sc = (s >> shift) & 0xFF, dcc = (dc >> shift) & 0xFF;
                uint v = (sc * sa * 255 + dcc * da * (255 - sa) + oa * 255 / 2) / (oa * 255);
                result |= Math.Min(v, 255u) << shift;
            }
            return result;
        }

        /// <summary>
        /// Multiplies the alpha of each pixel by the mask's pixel at the same place (0 clears it,
        /// 255 keeps it); pixels outside the mask become transparent.
        /// </summary>
        public void ApplyTransparencyMask(GrayscaleBitmap mask)
        {
            EnsureImage();
            for (int y = 0; y < _height; y++)
            {
                uint* row = _pixels + (long)y * _width;
                for (int x = 0; x < _width; x++)
                {
                    uint m = x < mask.PixelWidth && y < mask.PixelHeight ? mask.Pixels[(long)y * mask.PixelWidth + x] : 0u;
                    uint c = _opaque ? row[x] | 0xFF000000 : row[x];
                    if (_premultiplied && !_opaque)
                    {
                        // Every channel of a premultiplied pixel scales with alpha.
                        row[x] = (Mul255(c >> 24, m) << 24) | (Mul255((c >> 16) & 0xFF, m) << 16)
                            | (Mul255((c >> 8) & 0xFF, m) << 8) | Mul255(c & 0xFF, m);
                    }
                    else
                    {
                        row[x] = (Mul255(c >> 24, m) << 24) | (c & 0xFFFFFF);
                    }
                }
            }
            _opaque = false;
        }

        /// <summary>
        /// One channel of the pixels as a grayscale bitmap of the same size and resolution.
        /// </summary>
        public GrayscaleBitmap ToGrayscaleBitmap(ColorChannel channel = ColorChannel.Blue, bool inverted = false)
        {
            EnsureImage();
            var g = new GrayscaleBitmap(_width, _height, channel == ColorChannel.Alpha, false);
            g.SetDpi(_dpiX, _dpiY);
            int shift = (int)channel * 8;
            long n = (long)_width * _height;
            byte* dst = g.Pixels;
            for (long i = 0; i < n; i++)
            {
                uint v = (StraightAt(i) >> shift) & 0xFF;
                dst[i] = (byte)(inverted ? 255 - v : v);
            }
            return g;
        }

        /// <summary>
        /// One channel of the pixels as a bilevel bitmap: a pixel is white when the channel (inverted
        /// first, when asked) is 128 or more. lowBitIsWhite gives the bit order of the result.
        /// </summary>
        public BilevelBitmap ToBilevelBitmap(ColorChannel channel = ColorChannel.Blue, bool inverted = false, bool lowBitIsWhite = false)
        {
            EnsureImage();
            var b = new BilevelBitmap(_width, _height, lowBitIsWhite);
            b.SetDpi(_dpiX, _dpiY);
            int shift = (int)channel * 8;
            for (int y = 0; y < _height; y++)
            {
                for (int x = 0; x < _width; x++)
                {
                    uint v = (StraightAt((long)y * _width + x) >> shift) & 0xFF;
                    bool white = inverted ? v < 128 : v >= 128;
                    b[x, y] = white;
                }
            }
            return b;
        }

        /// <summary>
        /// A new bitmap of width x height pixels, scaled from the part in sourceBounds (the whole
        /// bitmap for null).
        /// </summary>
        public GcBitmap Resize(int width, int height, InterpolationMode interpolationMode = InterpolationMode.Linear, Rectangle? sourceBounds = null)
        {
            EnsureImage();
            if (width <= 0)
                throw new ArgumentOutOfRangeException(nameof(width));
            if (height <= 0)
                throw new ArgumentOutOfRangeException(nameof(height));
            var r = Bounded(sourceBounds);
            var result = NewLike(width, height);
            result._premultiplied = false;
            result.SetDpi(_dpiX * width / r.Width, _dpiY * height / r.Height);
            // Filtering works on premultiplied values so transparent pixels bleed no colour.
            var src = new float[r.Width * r.Height * 4];
            for (int y = 0; y < r.Height; y++)
                for (int x = 0; x < r.Width; x++)
                {
                    uint c = StraightAt((long)(y + r.Top) * _width + x + r.Left);
                    float a = (c >> 24) / 255f;
                    int o = (y * r.Width + x) * 4;
                    src[o] = (c & 0xFF) * a;
                    src[o + 1] = ((c >> 8) & 0xFF) * a;
                    src[o + 2] = ((c >> 16) & 0xFF) * a;
                    src[o + 3] = c >> 24;
                }
            var mode = interpolationMode;
            if (mode == InterpolationMode.Downscale && (width > r.Width || height > r.Height))
                mode = InterpolationMode.Linear;
            float sx = (float)r.Width / width, sy = (float)r.Height / height;
            var acc = new float[4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Array.Clear(acc);
                    switch (mode)
                    {
                        case InterpolationMode.NearestNeighbor:
                            Sample(src, r.Width, r.Height, Math.Min((int)((x + 0.5f) * sx), r.Width - 1),
                                Math.Min((int)((y + 0.5f) * sy), r.Height - 1), 1f, acc);
                            break;
                        case InterpolationMode.Downscale:
                            {
                                int x0 = (int)(x * sx), x1 = Math.Max(x0 + 1, (int)Math.Ceiling((x + 1) * sx));
                                int y0 = (int)(y * sy), y1 = Math.Max(y0 + 1, (int)Math.Ceiling((y + 1) * sy));
                                x1 = Math.Min(x1, r.Width); y1 = Math.Min(y1, r.Height);
                                float wgt = 1f / ((x1 - x0) * (y1 - y0));
                                for (int j = y0; j < y1; j++)
                                    for (int i = x0; i < x1; i++)
                                        Sample(src, r.Width, r.Height, i, j, wgt, acc);
                                break;
                            }
                        default:
                            {
                                float fx = (x + 0.5f) * sx - 0.5f, fy = (y + 0.5f) * sy - 0.5f;
                                int ix = (int)Math.Floor(fx), iy = (int)Math.Floor(fy);
                                float dx = fx - ix, dy = fy - iy;
                                if (mode == InterpolationMode.Cubic)
                                {
                                    for (int j = -1; j <= 2; j++)
                                    {
                                        float wy = CubicWeight(j - dy);
                                        for (int i = -1; i <= 2; i++)
                                            Sample(src, r.Width, r.Height, ix + i, iy + j, wy * CubicWeight(i - dx), acc);
                                    }
                                }
                                else
                                {
                                    Sample(src, r.Width, r.Height, ix, iy, (1 - dx) * (1 - dy), acc);
                                    Sample(src, r.Width, r.Height, ix + 1, iy, dx * (1 - dy), acc);
                                    Sample(src, r.Width, r.Height, ix, iy + 1, (1 - dx) * dy, acc);
                                    Sample(src, r.Width, r.Height, ix + 1, iy + 1, dx * dy, acc);
                                }
                                break;
                            }
                    }
                    float alpha = Math.Clamp(acc[3], 0f, 255f);
                    uint pa = (uint)(alpha + 0.5f);
                    uint outc = pa << 24;
                    if (pa > 0)
                    {
                        float k = 255f / alpha;
                        outc |= (uint)Math.Clamp(acc[0] * k + 0.5f, 0f, 255f)
                            | ((uint)Math.Clamp(acc[1] * k + 0.5f, 0f, 255f) << 8)
                            | ((uint)Math.Clamp(acc[2] * k + 0.5f, 0f, 255f) << 16);
                    }
                    result._pixels[(long)y * width + x] = outc;
                }
            }
            if (_premultiplied)
                result.ConvertToPremultipliedColors();
            return result;
        }

        private static void Sample(float[] src, int w, int h, int x, int y, float weight, float[] acc)
        {
            x = Math.Clamp(x, 0, w - 1);
            y = Math.Clamp(y, 0, h - 1);
            int o = (y * w + x) * 4;
            acc[0] += src[o] * weight;
            acc[1] += src[o + 1] * weight;
            acc[2] += src[o + 2] * weight;
            acc[3] += src[o + 3] * weight;
        }

        /// <summary>
        /// The Catmull-Rom kernel.
        /// </summary>
        private static float CubicWeight(float t)
        {
            t = Math.Abs(t);
            if (t < 1f)
                return 1.5f * t * t * t - 2.5f * t * t + 1f;
            if (t < 2f)
                return -0.5f * t * t * t + 2.5f * t * t - 4f * t + 2f;
            return 0f;
        }
    }
}
