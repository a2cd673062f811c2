using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// Transparency groups on a bitmap: a group is an off-screen GcBitmap of its device pixels
    /// (straight alpha, starting transparent) with a GcBitmapGraphics of the same resolution and
    /// transform whose device origin is the group's top-left pixel. Composite draws its pixels
    /// back by the renderer (under the clip, the blend mode and the soft mask in force); a mask
    /// made of a group is a GrayscaleBitmap of the surface's size (the group's alpha, or the
    /// luminosity of its colours over black, 0 outside the bounds) that the renderer applies to
    /// everything drawn while it is set. A non-isolated group also starts transparent and is
    /// composited over its backdrop; knockout groups composite their objects over each other.
    /// </summary>
    public sealed partial class GcBitmapGraphics
    {
        private sealed class BitmapGroup : IGcTransparencyGroup
        {
            internal readonly GcBitmap Bitmap;

            internal BitmapGroup(GcBitmap bitmap, Rectangle bounds, GcBitmapGraphics graphics)
            {
                Bitmap = bitmap;
                Bounds = bounds;
                Graphics = graphics;
            }

            public Rectangle Bounds { get; }

            public GcGraphics Graphics { get; }

            public void Dispose()
            {
                Graphics.Dispose();
                Bitmap.Dispose();
            }
        }

        public override IGcTransparencyGroup CreateTransparencyGroup(Rectangle bounds, bool isolated, bool knockout, bool forMask)
        {
            var bmp = new GcBitmap(Math.Max(1, bounds.Width), Math.Max(1, bounds.Height), false, _bitmap.DpiX, _bitmap.DpiY);
            bmp.Clear(Color.Transparent);
            var g = new GcBitmapGraphics(bmp, 0f, 0f)
            {
                Resolution = _resolution,
                Transform = _transform,
                InterpolationMode = InterpolationMode,
            };
            return new BitmapGroup(bmp, bounds, g);
        }

        public override void Composite(IGcTransparencyGroup group, Rectangle sourceRect, Point location, float? alpha)
        {
            if (!(group is BitmapGroup bg))
                throw new ArgumentException("The group was not made by a GcBitmapGraphics.", nameof(group));
            sourceRect.Intersect(new Rectangle(0, 0, bg.Bitmap.PixelWidth, bg.Bitmap.PixelHeight));
            if (sourceRect.Width <= 0 || sourceRect.Height <= 0)
                return;
            bool whole = sourceRect.X == 0 && sourceRect.Y == 0 && sourceRect.Width == bg.Bitmap.PixelWidth && sourceRect.Height == bg.Bitmap.PixelHeight;
            var source = whole ? bg.Bitmap : bg.Bitmap.Clip(sourceRect);
            var savedMode = _renderer.InterpolationMode;
            _renderer.BlendMode = BlendMode;
            _renderer.InterpolationMode = InterpolationMode.NearestNeighbor;
            _renderer.Transform = Matrix3x2.Identity;
            try
            {
                _renderer.DrawBitmap(source, new RectangleF(location.X, location.Y, sourceRect.Width, sourceRect.Height), alpha ?? 1f);
            }
            finally
            {
                _renderer.InterpolationMode = savedMode;
                UpdateRendererTransform();
                if (!whole)
                    source.Dispose();
            }
        }

        public override unsafe object CreateTransparencyMask(IGcTransparencyGroup group, TransparencyMaskType maskType, Rectangle bounds, IGcTransparencyMaskFilter filter)
        {
            if (!(group is BitmapGroup bg))
                return null;
            var mask = new GrayscaleBitmap(_bitmap.PixelWidth, _bitmap.PixelHeight, true);
            bounds.Intersect(new Rectangle(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight));
            var src = bg.Bitmap;
            for (int y = bounds.Top; y < bounds.Bottom; y++)
            {
                int sy = y - bg.Bounds.Y;
                if (sy < 0 || sy >= src.PixelHeight)
                    continue;
                uint* row = src.Pixels + (long)sy * src.PixelWidth;
                byte* dst = mask.Pixels + (long)y * _bitmap.PixelWidth;
                for (int x = bounds.Left; x < bounds.Right; x++)
                {
                    int sx = x - bg.Bounds.X;
                    if (sx < 0 || sx >= src.PixelWidth)
                        continue;
                    uint c = row[sx];
                    uint a = c >> 24;
                    byte v;
                    if (maskType == TransparencyMaskType.Alpha)
                        v = (byte)a;
                    else
                    {
                        // The colour over black, then its luminosity.
                        uint r = GcBitmap.Mul255((c >> 16) & 0xFF, a), gr = GcBitmap.Mul255((c >> 8) & 0xFF, a), b = GcBitmap.Mul255(c & 0xFF, a);
                        v = (byte)((r * 77 + gr * 150 + b * 29 + 128) >> 8);
                    }
                    dst[x] = filter != null ? filter.FilterAlphaValue(v) : v;
                }
            }
            return mask;
        }

        public override void SetTransparencyMask(object mask)
        {
            _renderer.TransparencyMaskBitmap = mask as GrayscaleBitmap;
        }
    }
}
