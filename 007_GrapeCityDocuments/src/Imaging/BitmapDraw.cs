using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// What a brush or an image paints, pixel by pixel: the colours of a row of device pixels,
    /// sampled at their centres mapped back to user space.
    /// </summary>
    internal abstract class FillSource
    {
        /// <summary>
        /// Writes the straight 0xAARRGGBB colours of count pixels of device row y from x into
        /// colors (from index 0).
        /// </summary>
        internal abstract void GetRow(int x, int y, int count, Matrix3x2 deviceToUser, uint[] colors);

        /// <summary>Releases what the source holds once the fill is done.</summary>
        internal virtual void Release()
        {
        }
    }
}

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A bitmap stretched over a user-space rectangle, with an opacity: the base of the image
    /// samplers BitmapRenderer.DrawBitmap chooses by its interpolation mode. The Opaque kinds read
    /// an opaque bitmap (its alpha bytes count as 255); outside the image nothing is painted.
    /// </summary>
    internal abstract class BitmapDraw : FillSource
    {
        protected readonly GcBitmap Bitmap;
        protected readonly RectangleF Rect;
        protected readonly float Opacity;
        protected readonly bool OpaqueSource;

        protected BitmapDraw(GcBitmap bitmap, RectangleF rect, float opacity, bool opaqueSource)
        {
            Bitmap = bitmap ?? throw new ArgumentNullException(nameof(bitmap));
            Rect = rect;
            Opacity = Math.Clamp(opacity, 0f, 1f);
            OpaqueSource = opaqueSource;
        }

        /// <summary>The image-space point (in pixels) of a user-space point.</summary>
        protected Vector2 ToImage(Vector2 user)
        {
            return new Vector2((user.X - Rect.X) * Bitmap.PixelWidth / Rect.Width, (user.Y - Rect.Y) * Bitmap.PixelHeight / Rect.Height);
        }

        /// <summary>The pixel (ix, iy) as premultiplied channels a, r, g, b from 0 to 255.</summary>
        protected unsafe Vector4 Texel(int ix, int iy)
        {
            ix = Math.Clamp(ix, 0, Bitmap.PixelWidth - 1);
            iy = Math.Clamp(iy, 0, Bitmap.PixelHeight - 1);
            uint c = Bitmap.Pixels[(long)iy * Bitmap.PixelWidth + ix];
            float a = OpaqueSource ? 255f : c >> 24;
            float k = a / 255f;
            return new Vector4(a, ((c >> 16) & 0xFF) * k, ((c >> 8) & 0xFF) * k, (c & 0xFF) * k);
        }

        /// <summary>A premultiplied sum back to straight 0xAARRGGBB, with the opacity applied.</summary>
        protected uint Pack(Vector4 p)
        {
            float a = Math.Clamp(p.X, 0f, 255f);
            if (a <= 0f)
                return 0;
            float k = 255f / a;
            uint r = (uint)Math.Clamp(p.Y * k + 0.5f, 0f, 255f), g = (uint)Math.Clamp(p.Z * k + 0.5f, 0f, 255f), b = (uint)Math.Clamp(p.W * k + 0.5f, 0f, 255f);
            uint oa = (uint)(a * Opacity + 0.5f);
            return (oa << 24) | (r << 16) | (g << 8) | b;
        }

        internal override void GetRow(int x, int y, int count, Matrix3x2 deviceToUser, uint[] colors)
        {
            for (int i = 0; i < count; i++)
            {
                var u = Vector2.Transform(new Vector2(x + i + 0.5f, y + 0.5f), deviceToUser);
                var p = ToImage(u);
                colors[i] = p.X < 0f || p.Y < 0f || p.X >= Bitmap.PixelWidth || p.Y >= Bitmap.PixelHeight
                    ? 0u : Sample(p, deviceToUser);
            }
        }

        /// <summary>The colour at image point p (inside the image).</summary>
        protected abstract uint Sample(Vector2 p, Matrix3x2 deviceToUser);
    }

    internal sealed class NearestNeighborAlphaDraw : BitmapDraw
    {
        public NearestNeighborAlphaDraw(GcBitmap bitmap, RectangleF rect, float opacity) : base(bitmap, rect, opacity, false) { }
        protected override uint Sample(Vector2 p, Matrix3x2 m) => Pack(Texel((int)p.X, (int)p.Y));
    }

    internal sealed class NearestNeighborOpaqueDraw : BitmapDraw
    {
        public NearestNeighborOpaqueDraw(GcBitmap bitmap, RectangleF rect, float opacity) : base(bitmap, rect, opacity, true) { }
        protected override uint Sample(Vector2 p, Matrix3x2 m) => Pack(Texel((int)p.X, (int)p.Y));
    }

    /// <summary>Bilinear sampling between the four nearest pixel centres.</summary>
    internal abstract class LinearDraw : BitmapDraw
    {
        protected LinearDraw(GcBitmap bitmap, RectangleF rect, float opacity, bool opaque) : base(bitmap, rect, opacity, opaque) { }

        protected override uint Sample(Vector2 p, Matrix3x2 m)
        {
            float fx = p.X - 0.5f, fy = p.Y - 0.5f;
            int ix = (int)MathF.Floor(fx), iy = (int)MathF.Floor(fy);
            float dx = fx - ix, dy = fy - iy;
            var v = Texel(ix, iy) * (1 - dx) * (1 - dy) + Texel(ix + 1, iy) * dx * (1 - dy)
                + Texel(ix, iy + 1) * (1 - dx) * dy + Texel(ix + 1, iy + 1) * dx * dy;
            return Pack(v);
        }
    }

    internal sealed class LinearAlphaDraw : LinearDraw
    {
        public LinearAlphaDraw(GcBitmap bitmap, RectangleF rect, float opacity) : base(bitmap, rect, opacity, false) { }
    }

    internal sealed class LinearOpaqueDraw : LinearDraw
    {
        public LinearOpaqueDraw(GcBitmap bitmap, RectangleF rect, float opacity) : base(bitmap, rect, opacity, true) { }
    }

    /// <summary>Bicubic (Catmull-Rom) sampling over the 4 x 4 nearest pixel centres.</summary>
    internal abstract class CubicDraw : BitmapDraw
    {
        protected CubicDraw(GcBitmap bitmap, RectangleF rect, float opacity, bool opaque) : base(bitmap, rect, opacity, opaque) { }

        private static float W(float t)
        {
            t = Math.Abs(t);
            if (t < 1f)
                return 1.5f * t * t * t - 2.5f * t * t + 1f;
            if (t < 2f)
                return -0.5f * t * t * t + 2.5f * t * t - 4f * t + 2f;
            return 0f;
        }

        protected override uint Sample(Vector2 p, Matrix3x2 m)
        {
            float fx = p.X - 0.5f, fy = p.Y - 0.5f;
            int ix = (int)MathF.Floor(fx), iy = (int)MathF.Floor(fy);
            float dx = fx - ix, dy = fy - iy;
            var v = Vector4.Zero;
            for (int j = -1; j <= 2; j++)
            {
                float wy = W(j - dy);
                for (int i = -1; i <= 2; i++)
                    v += Texel(ix + i, iy + j) * (wy * W(i - dx));
            }
            return Pack(v);
        }
    }

    internal sealed class CubicAlphaDraw : CubicDraw
    {
        public CubicAlphaDraw(GcBitmap bitmap, RectangleF rect, float opacity) : base(bitmap, rect, opacity, false) { }
    }

    internal sealed class CubicOpaqueDraw : CubicDraw
    {
        public CubicOpaqueDraw(GcBitmap bitmap, RectangleF rect, float opacity) : base(bitmap, rect, opacity, true) { }
    }

    /// <summary>
    /// Averages the image pixels each device pixel covers. It maps whole pixel rectangles, so it
    /// serves (ownMapper) only transforms without rotation or skew; the caller samples otherwise.
    /// </summary>
    internal abstract class DownscaleDraw : BitmapDraw
    {
        internal readonly bool ownMapper;

        protected DownscaleDraw(GcBitmap bitmap, RectangleF rect, float opacity, Matrix3x2 transform, bool opaque)
            : base(bitmap, rect, opacity, opaque)
        {
            ownMapper = transform.M12 == 0f && transform.M21 == 0f;
        }

        protected override uint Sample(Vector2 p, Matrix3x2 m)
        {
            // The device pixel is 1 x 1; in image pixels it is |M11| x |M22| of deviceToUser, scaled.
            float sx = Math.Abs(m.M11) * Bitmap.PixelWidth / Rect.Width, sy = Math.Abs(m.M22) * Bitmap.PixelHeight / Rect.Height;
            int x0 = (int)MathF.Floor(p.X - sx / 2f), x1 = Math.Max(x0 + 1, (int)MathF.Ceiling(p.X + sx / 2f));
            int y0 = (int)MathF.Floor(p.Y - sy / 2f), y1 = Math.Max(y0 + 1, (int)MathF.Ceiling(p.Y + sy / 2f));
            x0 = Math.Max(x0, 0); y0 = Math.Max(y0, 0);
            x1 = Math.Min(x1, Bitmap.PixelWidth); y1 = Math.Min(y1, Bitmap.PixelHeight);
            var v = Vector4.Zero;
            int n = 0;
            for (int j = y0; j < y1; j++)
                for (int i = x0; i < x1; i++, n++)
                    v += Texel(i, j);
            return n == 0 ? 0u : Pack(v / n);
        }
    }

    internal sealed class DownscaleAlphaDraw : DownscaleDraw
    {
        public DownscaleAlphaDraw(GcBitmap bitmap, RectangleF rect, float opacity, Matrix3x2 transform) : base(bitmap, rect, opacity, transform, false) { }
    }

    internal sealed class DownscaleOpaqueDraw : DownscaleDraw
    {
        public DownscaleOpaqueDraw(GcBitmap bitmap, RectangleF rect, float opacity, Matrix3x2 transform) : base(bitmap, rect, opacity, transform, true) { }
    }
}
