using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A 1-bit bitmap: each row is Stride bytes, the leftmost pixel in the high bit of the first
    /// byte. A pixel is white when its bit is 0 if LowBitIsWhite, else when it is 1.
    /// </summary>
    public unsafe partial class BilevelBitmap : IDisposable
    {
        private byte* _bits;
        private readonly int _width;
        private readonly int _height;
        private readonly int _stride;
        private readonly bool _lowBitIsWhite;
        private float _dpiX = 96f;
        private float _dpiY = 96f;

        /// <summary>
        /// A bitmap whose bits are all 0.
        /// </summary>
        public BilevelBitmap(int pixelWidth, int pixelHeight, bool lowBitIsWhite = false)
        {
            if (pixelWidth <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelWidth));
            if (pixelHeight <= 0)
                throw new ArgumentOutOfRangeException(nameof(pixelHeight));
            _width = pixelWidth;
            _height = pixelHeight;
            _stride = (pixelWidth + 7) >> 3;
            _lowBitIsWhite = lowBitIsWhite;
            _bits = (byte*)NativeMemory.AllocZeroed((nuint)((long)_stride * pixelHeight));
        }

        ~BilevelBitmap()
        {
            Free();
        }

        public int PixelWidth => _width;
        public int PixelHeight => _height;
        public int Stride => _stride;
        public bool LowBitIsWhite => _lowBitIsWhite;
        public float DpiX => _dpiX;
        public float DpiY => _dpiY;
        public bool IsDisposed => _bits == null;

        /// <summary>The first byte of the top row.</summary>
        public byte* Bits => _bits;

        /// <summary>The first byte of row y.</summary>
        public byte* GetRowPointer(int y)
        {
            return _bits + (long)y * _stride;
        }

        /// <summary>
        /// True when the pixel at (x, y) is white.
        /// </summary>
        public bool this[int x, int y]
        {
            get
            {
                Check(x, y);
                bool bit = (GetRowPointer(y)[x >> 3] & (0x80 >> (x & 7))) != 0;
                return bit != _lowBitIsWhite;
            }
            set
            {
                Check(x, y);
                UpdateBit(GetRowPointer(y), x, value != _lowBitIsWhite);
            }
        }

        private void Check(int x, int y)
        {
            if (_bits == null)
                throw new ObjectDisposedException(nameof(BilevelBitmap));
            if ((uint)x >= (uint)_width || (uint)y >= (uint)_height)
                throw new ArgumentOutOfRangeException(x < 0 || x >= _width ? nameof(x) : nameof(y));
        }

        /// <summary>Sets bit x of a row to 1.</summary>
        public void SetBit(byte* row, int x)
        {
            row[x >> 3] |= (byte)(0x80 >> (x & 7));
        }

        /// <summary>Sets bit x of a row to 1 when value is true, to 0 when it is false.</summary>
        public void UpdateBit(byte* row, int x, bool value)
        {
            if (value)
                row[x >> 3] |= (byte)(0x80 >> (x & 7));
            else
                row[x >> 3] &= (byte)~(0x80 >> (x & 7));
        }

        public void SetDpi(float dpiX, float dpiY)
        {
            if (!(dpiX > 0f) || !(dpiY > 0f))
                throw new ArgumentOutOfRangeException(dpiX > 0f ? nameof(dpiY) : nameof(dpiX));
            _dpiX = dpiX;
            _dpiY = dpiY;
        }

        /// <summary>
        /// Sets every bit, or those of the pixels in bounds, to 1 when blackIsUpdated is true and
        /// to 0 when it is false.
        /// </summary>
        public void Clear(bool blackIsUpdated = false, Rectangle? bounds = null)
        {
            var r = new Rectangle(0, 0, _width, _height);
            if (bounds != null)
                r.Intersect(bounds.Value);
            if (r.Width <= 0 || r.Height <= 0)
                return;
            for (int y = r.Top; y < r.Bottom; y++)
            {
                byte* row = GetRowPointer(y);
                if (r.Left == 0 && r.Width == _width)
                {
                    new Span<byte>(row, _stride).Fill(blackIsUpdated ? (byte)0xFF : (byte)0);
                    continue;
                }
                for (int x = r.Left; x < r.Right; x++)
                    UpdateBit(row, x, blackIsUpdated);
            }
        }

        private void Free()
        {
            if (_bits != null)
            {
                NativeMemory.Free(_bits);
                _bits = null;
            }
        }

        public void Dispose()
        {
            Free();
            GC.SuppressFinalize(this);
        }
    }
}

namespace GrapeCity.Documents.Imaging
{
    /// <summary>The names the glyph blits of BitmapRenderer give the row and bit helpers.</summary>
    public unsafe partial class BilevelBitmap
    {
        internal byte* GetPointer(int y) => GetRowPointer(y);
        internal byte* GetLine(int y) => GetRowPointer(y);
        internal void Set(byte* row, int x) => SetBit(row, x);
        internal void SetConditional(byte* row, int x, bool value) => UpdateBit(row, x, value);
        internal void ClearBit(byte* row, int x, bool value) => UpdateBit(row, x, value);
    }
}
