using System;
using System.Drawing;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// An effect that changes the pixels of a GcBitmap in place (GcBitmap.ApplyEffect).
    /// </summary>
    public abstract class BaseInplaceEffect
    {
        /// <summary>
        /// Changes the pixels of bitmap in bounds (already cut to the bitmap), which are straight
        /// 0xAARRGGBB.
        /// </summary>
        internal abstract void Apply(uint[] pixels, int width, Rectangle bounds);
    }

    /// <summary>The luma weights a grayscale conversion uses.</summary>
    public enum GrayscaleStandard
    {
        /// <summary>ITU-R BT.601: 0.299 R + 0.587 G + 0.114 B.</summary>
        BT601,
        /// <summary>ITU-R BT.709: 0.2126 R + 0.7152 G + 0.0722 B.</summary>
        BT709,
        /// <summary>ITU-R BT.2100: 0.2627 R + 0.6780 G + 0.0593 B.</summary>
        BT2100,
    }

    /// <summary>
    /// Turns colours into grays of the same luma; alpha stays.
    /// </summary>
    public sealed class GrayscaleEffect : BaseInplaceEffect
    {
        private readonly float _r, _g, _b;

        private GrayscaleEffect(float r, float g, float b)
        {
            _r = r;
            _g = g;
            _b = b;
        }

        public static GrayscaleEffect Get(GrayscaleStandard standard = GrayscaleStandard.BT601)
        {
            switch (standard)
            {
                case GrayscaleStandard.BT709: return new GrayscaleEffect(0.2126f, 0.7152f, 0.0722f);
                case GrayscaleStandard.BT2100: return new GrayscaleEffect(0.2627f, 0.6780f, 0.0593f);
                default: return new GrayscaleEffect(0.299f, 0.587f, 0.114f);
            }
        }

        internal override void Apply(uint[] p, int width, Rectangle r)
        {
            for (int y = r.Top; y < r.Bottom; y++)
                for (int x = r.Left; x < r.Right; x++)
                {
                    uint c = p[y * width + x];
                    uint v = (uint)Math.Clamp((int)(_r * ((c >> 16) & 0xFF) + _g * ((c >> 8) & 0xFF) + _b * (c & 0xFF) + 0.5f), 0, 255);
                    p[y * width + x] = (c & 0xFF000000) | (v << 16) | (v << 8) | v;
                }
        }
    }

    /// <summary>The error-diffusion kernels of DitheringEffect.</summary>
    public enum DitheringMethod
    {
        FloydSteinberg,
        JarvisJudiceNinke,
        Stucki,
        Atkinson,
        Burkes,
        Sierra,
        TwoRowSierra,
        SierraLite,
    }

    /// <summary>
    /// Reduces each colour channel to black or white (0 or 255), spreading each pixel's rounding
    /// error over the pixels not yet visited; alpha stays.
    /// </summary>
    public sealed class DitheringEffect : BaseInplaceEffect
    {
        // (dx, dy, weight) of the pixels that take part of the error, and the sum of the weights.
        private readonly (int dx, int dy, int w)[] _kernel;
        private readonly int _divisor;

        private DitheringEffect((int, int, int)[] kernel, int divisor)
        {
            _kernel = kernel;
            _divisor = divisor;
        }

        public static DitheringEffect Get(DitheringMethod method = DitheringMethod.FloydSteinberg)
        {
            switch (method)
            {
                case DitheringMethod.JarvisJudiceNinke:
                    return new DitheringEffect(new[] { (1, 0, 7), (2, 0, 5), (-2, 1, 3), (-1, 1, 5), (0, 1, 7), (1, 1, 5), (2, 1, 3), (-2, 2, 1), (-1, 2, 3), (0, 2, 5), (1, 2, 3), (2, 2, 1) }, 48);
                case DitheringMethod.Stucki:
                    return new DitheringEffect(new[] { (1, 0, 8), (2, 0, 4), (-2, 1, 2), (-1, 1, 4), (0, 1, 8), (1, 1, 4), (2, 1, 2), (-2, 2, 1), (-1, 2, 2), (0, 2, 4), (1, 2, 2), (2, 2, 1) }, 42);
                case DitheringMethod.Atkinson:
                    // Atkinson spreads only 6/8 of the error.
                    return new DitheringEffect(new[] { (1, 0, 1), (2, 0, 1), (-1, 1, 1), (0, 1, 1), (1, 1, 1), (0, 2, 1) }, 8);
                case DitheringMethod.Burkes:
                    return new DitheringEffect(new[] { (1, 0, 8), (2, 0, 4), (-2, 1, 2), (-1, 1, 4), (0, 1, 8), (1, 1, 4), (2, 1, 2) }, 32);
                case DitheringMethod.Sierra:
                    return new DitheringEffect(new[] { (1, 0, 5), (2, 0, 3), (-2, 1, 2), (-1, 1, 4), (0, 1, 5), (1, 1, 4), (2, 1, 2), (-1, 2, 2), (0, 2, 3), (1, 2, 2) }, 32);
                case DitheringMethod.TwoRowSierra:
                    return new DitheringEffect(new[] { (1, 0, 4), (2, 0, 3), (-2, 1, 1), (-1, 1, 2), (0, 1, 3), (1, 1, 2), (2, 1, 1) }, 16);
                case DitheringMethod.SierraLite:
                    return new DitheringEffect(new[] { (1, 0, 2), (-1, 1, 1), (0, 1, 1) }, 4);
                default:
                    return new DitheringEffect(new[] { (1, 0, 7), (-1, 1, 3), (0, 1, 5), (1, 1, 1) }, 16);
            }
        }

        internal override void Apply(uint[] p, int width, Rectangle r)
        {
            int w = r.Width, h = r.Height;
            var err = new float[3, w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int idx = (y + r.Top) * width + x + r.Left;
                    uint c = p[idx];
                    uint outc = c & 0xFF000000;
                    for (int ch = 0; ch < 3; ch++)
                    {
                        int shift = ch * 8;
                        float v = ((c >> shift) & 0xFF) + err[ch, y * w + x];
                        uint q = v >= 128f ? 255u : 0u;
                        outc |= q << shift;
                        float e = v - q;
                        foreach (var (dx, dy, kw) in _kernel)
                        {
                            int nx = x + dx, ny = y + dy;
                            if (nx >= 0 && nx < w && ny < h)
                                err[ch, ny * w + nx] += e * kw / _divisor;
                        }
                    }
                    p[idx] = outc;
                }
        }
    }

    /// <summary>What a blur takes for the pixels past the edges of the area.</summary>
    public enum GaussianBlurBorderMode
    {
        /// <summary>There are none: the average is over the pixels inside the area.</summary>
        Crop,
        /// <summary>The area repeats: past the right edge comes its left edge, and so on.</summary>
        Wrap,
    }

    /// <summary>
    /// Blurs with a Gaussian kernel of the given radius (the standard deviation is a third of it),
    /// on premultiplied values so transparent pixels bleed no colour.
    /// </summary>
    public sealed class GaussianBlurEffect : BaseInplaceEffect
    {
        private readonly int _radius;
        private readonly GaussianBlurBorderMode _mode;

        private GaussianBlurEffect(int radius, GaussianBlurBorderMode mode)
        {
            _radius = radius;
            _mode = mode;
        }

        public static GaussianBlurEffect Get(int radius, GaussianBlurBorderMode borderMode = GaussianBlurBorderMode.Crop)
        {
            if (radius < 0)
                throw new ArgumentOutOfRangeException(nameof(radius));
            return new GaussianBlurEffect(radius, borderMode);
        }

        internal override void Apply(uint[] p, int width, Rectangle r)
        {
            if (_radius == 0 || r.Width <= 0 || r.Height <= 0)
                return;
            int w = r.Width, h = r.Height;
            var planes = new float[4][];
            for (int ch = 0; ch < 4; ch++)
                planes[ch] = new float[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    uint c = p[(y + r.Top) * width + x + r.Left];
                    float al = c >> 24;
                    planes[3][y * w + x] = al;
                    for (int ch = 0; ch < 3; ch++)
                        planes[ch][y * w + x] = ((c >> (ch * 8)) & 0xFF) * al / 255f;
                }
            foreach (var plane in planes)
                GaussianBlur.Blur(plane, w, h, _radius, _mode, null);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    float al = Math.Clamp(planes[3][i], 0f, 255f);
                    uint outc = (uint)(al + 0.5f) << 24;
                    if (al > 0f)
                        for (int ch = 0; ch < 3; ch++)
                            outc |= (uint)Math.Clamp(planes[ch][i] * 255f / al + 0.5f, 0f, 255f) << (ch * 8);
                    p[(y + r.Top) * width + x + r.Left] = outc;
                }
        }
    }

    /// <summary>
    /// The separable Gaussian blur of one plane of values that GaussianBlurEffect and
    /// GrayscaleBitmap share: the standard deviation is a third of the radius; past the edges the
    /// plane repeats (Wrap), or the values there are borderValue, or (with no border value) they
    /// are left out of the average (Crop).
    /// </summary>
    internal static class GaussianBlur
    {
        public static void Blur(float[] plane, int w, int h, int radius, GaussianBlurBorderMode mode, float? borderValue)
        {
            if (radius < 0)
                throw new ArgumentOutOfRangeException(nameof(radius));
            if (radius == 0)
                return;
            double sigma = Math.Max(radius / 3.0, 0.5);
            var k = new float[2 * radius + 1];
            for (int i = -radius; i <= radius; i++)
                k[i + radius] = (float)Math.Exp(-i * i / (2 * sigma * sigma));
            var tmp = new float[plane.Length];
            Pass(plane, tmp, w, h, k, radius, true, mode, borderValue);
            Pass(tmp, plane, w, h, k, radius, false, mode, borderValue);
        }

        private static void Pass(float[] src, float[] dst, int w, int h, float[] k, int radius, bool rows, GaussianBlurBorderMode mode, float? borderValue)
        {
            int len = rows ? w : h;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int pos = rows ? x : y;
                    float sum = 0f, wsum = 0f;
                    for (int t = -radius; t <= radius; t++)
                    {
                        int q = pos + t;
                        float kw = k[t + radius];
                        if (q < 0 || q >= len)
                        {
                            if (mode == GaussianBlurBorderMode.Wrap)
                            {
                                q = ((q % len) + len) % len;
                            }
                            else
                            {
                                if (borderValue != null)
                                {
                                    sum += borderValue.Value * kw;
                                    wsum += kw;
                                }
                                continue;
                            }
                        }
                        sum += src[rows ? y * w + q : q * w + x] * kw;
                        wsum += kw;
                    }
                    dst[y * w + x] = sum / wsum;
                }
        }
    }

    public unsafe partial class GcBitmap
    {
        /// <summary>
        /// Applies an effect to the bitmap, or to the part of it in bounds.
        /// </summary>
        public void ApplyEffect(BaseInplaceEffect effect, Rectangle? bounds = null)
        {
            if (effect == null)
                throw new ArgumentNullException(nameof(effect));
            EnsureImage();
            var r = Bounded(bounds);
            if (r.Width <= 0 || r.Height <= 0)
                return;
            long n = (long)_width * _height;
            var px = new uint[n];
            for (long i = 0; i < n; i++)
                px[i] = StraightAt(i);
            effect.Apply(px, _width, r);
            for (long i = 0; i < n; i++)
                _pixels[i] = _premultiplied && !_opaque ? Premultiply(px[i]) : px[i];
        }
    }
}
