using System;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// An image brush as a fill source: the brush's bitmap repeats over user space from the
    /// origin, each copy its size in 1/96 inch (GcBitmap.Width x Height), nearest pixel, with the
    /// brush's opacity. A brush whose image is no GcBitmap paints nothing.
    /// </summary>
    internal sealed class ImageBrushFill : FillSource
    {
        private readonly GcBitmap _bitmap;
        private readonly float _opacity;

        public ImageBrushFill(ImageBrush brush)
        {
            _bitmap = brush.Image as GcBitmap;
            _opacity = Math.Clamp(brush.Opacity, 0f, 1f);
        }

        internal override unsafe void GetRow(int x, int y, int count, Matrix3x2 deviceToUser, uint[] colors)
        {
            if (_bitmap == null || !_bitmap.HasImage)
            {
                Array.Clear(colors, 0, count);
                return;
            }
            float w = _bitmap.Width, h = _bitmap.Height;
            int pw = _bitmap.PixelWidth, ph = _bitmap.PixelHeight;
            for (int i = 0; i < count; i++)
            {
                var u = Vector2.Transform(new Vector2(x + i + 0.5f, y + 0.5f), deviceToUser);
                float fx = u.X - MathF.Floor(u.X / w) * w, fy = u.Y - MathF.Floor(u.Y / h) * h;
                int ix = Math.Min((int)(fx * pw / w), pw - 1), iy = Math.Min((int)(fy * ph / h), ph - 1);
                uint c = _bitmap.Pixels[(long)iy * pw + ix];
                if (_bitmap.Opaque)
                    c |= 0xFF000000u;
                else if (_bitmap.Premultiplied)
                    c = GcBitmap.Unpremultiply(c);
                colors[i] = ((uint)((c >> 24) * _opacity + 0.5f) << 24) | (c & 0xFFFFFFu);
            }
        }
    }
}
