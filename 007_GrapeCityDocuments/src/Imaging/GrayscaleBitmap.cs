using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// An 8-bit bitmap: one byte a pixel, row after row, in memory that does not move. As a
    /// transparency mask its bytes are alpha values (0 transparent, 255 opaque).
    /// </summary>
    public unsafe partial class GrayscaleBitmap : IDisposable
    {
        private byte* _pixels;
        private readonly int _width;
        private readonly int _height;
        private float _dpiX = 96f;
        private float _dpiY = 96f;
        private bool _transparencyMask;
        private bool _inverted;

        /// <summary>
        /// A bitmap of black (0) pixels.
        /// </summary>
        public GrayscaleBitmap(int pixelWidth, int pixelHeight, bool transparencyMask = false, bool inverted = false)
        {
            if (pixelWidth <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelWidth));
            if (pixelHeight <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelHeight));
            _width = pixelWidth;
            _height = pixelHeight;
            _transparencyMask = transparencyMask;
            _inverted = inverted;
            _pixels = (byte*)NativeMemory.AllocZeroed((nuint)((long)pixelWidth * pixelHeight));
        }

        ~GrayscaleBitmap()
        {
            Free();
        }

        public int PixelWidth => _width;
        public int PixelHeight => _height;
        public float DpiX => _dpiX;
        public float DpiY => _dpiY;

        /// <summary>True when the bytes are alpha values of a mask.</summary>
        public bool TransparencyMask
        {
            get => _transparencyMask;
            set => _transparencyMask = value;
        }

        /// <summary>True when the bytes run from white (0) to black (255).</summary>
        public bool Inverted
        {
            get => _inverted;
            set => _inverted = value;
        }

        public bool IsDisposed => _pixels == null;

        /// <summary>The first pixel of the top row.</summary>
        public byte* Pixels => _pixels;

        /// <summary>The first pixel of the top row (the same memory as Pixels).</summary>
        public byte* Scan0 => _pixels;

        public byte this[int x, int y]
        {
            get
            {
                Check(x, y);
                return _pixels[(long)y * _width + x];
            }
            set
            {
                Check(x, y);
                _pixels[(long)y * _width + x] = value;
            }
        }

        private void Check(int x, int y)
        {
            if (_pixels == null)
                throw new ObjectDisposedException(nameof(GrayscaleBitmap));
            if ((uint)x >= (uint)_width || (uint)y >= (uint)_height)
                throw new ArgumentOutOfRangeException(x < 0 || x >= _width ? nameof(x) : nameof(y));
        }

        public void SetDpi(float dpiX, float dpiY)
        {
            if (!(dpiX > 0f) || !(dpiY > 0f))
                throw new ArgumentOutOfRangeException(dpiX > 0f ? nameof(dpiY) : nameof(dpiX));
            _dpiX = dpiX;
            _dpiY = dpiY;
        }

        /// <summary>
        /// Fills the bitmap, or the part of it in bounds, with one value.
        /// </summary>
        public void Clear(byte value = 0, Rectangle? bounds = null)
        {
            var r = new Rectangle(0, 0, _width, _height);
            if (bounds != null)
                r.Intersect(bounds.Value);
            for (int y = r.Top; y < r.Bottom; y++)
                new Span<byte>(_pixels + (long)y * _width + r.Left, r.Width).Fill(value);
        }

        /// <summary>
        /// Turns every value v into 255 - v.
        /// </summary>
        public void InvertColors()
        {
            long n = (long)_width * _height;
            for (long i = 0; i < n; i++)
                _pixels[i] = (byte)(255 - _pixels[i]);
        }

        /// <summary>
        /// Fills target with color, its alpha taken from this mask times the colour's alpha and
        /// opacity; the mask and target must have the same size.
        /// </summary>
        public void ToShadowBitmap(GcBitmap target, Color color, float opacity = 1f)
        {
            if (target.PixelWidth != _width || target.PixelHeight != _height)
                throw new ArgumentException("The target bitmap must have the size of the mask.", nameof(target));
            uint k = GcBitmap.Mul255(color.A, (uint)Math.Clamp((int)(opacity * 255f + 0.5f), 0, 255));
            uint rgb = (uint)color.ToArgb() & 0xFFFFFF;
            uint* dst = target.Pixels;
            long n = (long)_width * _height;
            for (long i = 0; i < n; i++)
            {
                uint a = GcBitmap.Mul255(_pixels[i], k);
                uint c = (a << 24) | rgb;
                dst[i] = target.Premultiplied ? GcBitmap.Premultiply(c) : c;
            }
            target.Opaque = false;
        }

        /// <summary>
        /// Blurs the values with a Gaussian kernel of the given radius (the standard deviation is
        /// a third of it); with Crop the average is over the pixels inside the bitmap, with Wrap
        /// the bitmap repeats past its edges.
        /// </summary>
        public void ApplyGaussianBlur(int radius, GaussianBlurBorderMode borderMode = GaussianBlurBorderMode.Crop)
        {
            Blur(radius, borderMode, null);
        }

        /// <summary>
        /// Blurs as ApplyGaussianBlur(radius, borderMode) does, but with Crop the pixels past the
        /// edges count, as borderValue.
        /// </summary>
        public void ApplyGaussianBlur(byte borderValue, int radius, GaussianBlurBorderMode borderMode)
        {
            Blur(radius, borderMode, borderValue);
        }

        /// <summary>
        /// Widens the mask by spread pixels (narrows it for a negative spread), then blurs it with
        /// radius: the alpha of a glow or of soft edges.
        /// </summary>
        public void ApplyGlow(int spread, int radius)
        {
            if (spread != 0)
            {
                // A square max (or min) filter, run along rows and then columns.
                bool grow = spread > 0;
                int n = Math.Abs(spread);
                var src = new byte[(long)_width * _height];
                for (int pass = 0; pass < 2; pass++)
                {
                    bool rows = pass == 0;
                    System.Runtime.InteropServices.Marshal.Copy((IntPtr)_pixels, src, 0, src.Length);
                    for (int y = 0; y < _height; y++)
                        for (int x = 0; x < _width; x++)
                        {
                            int pos = rows ? x : y, len = rows ? _width : _height;
                            byte v = grow ? (byte)0 : (byte)255;
                            for (int t = Math.Max(0, pos - n); t <= Math.Min(len - 1, pos + n); t++)
                            {
                                byte s = src[rows ? y * _width + t : t * _width + x];
                                v = grow ? Math.Max(v, s) : Math.Min(v, s);
                            }
                            _pixels[(long)y * _width + x] = v;
                        }
                }
            }
            Blur(radius, GaussianBlurBorderMode.Crop, null);
        }

        private void Blur(int radius, GaussianBlurBorderMode mode, byte? borderValue)
        {
            var a = new float[(long)_width * _height];
            for (long i = 0; i < a.Length; i++)
                a[i] = _pixels[i];
            GaussianBlur.Blur(a, _width, _height, radius, mode, borderValue);
            for (long i = 0; i < a.Length; i++)
                _pixels[i] = (byte)Math.Clamp((int)(a[i] + 0.5f), 0, 255);
        }

        private void Free()
        {
            if (_pixels != null)
            {
                NativeMemory.Free(_pixels);
                _pixels = null;
            }
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }
    }
}
