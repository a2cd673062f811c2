/*
 * Turns a BlendMode into a delegate that overwrites the source red, green and blue in place with
 * their blend against the backdrop. Separable modes wrap a formula that is applied to each channel
 * on its own. Hue, Saturation, Color and Luminosity work on the whole colour through Lum, Sat,
 * SetLum and SetSat. SplitColor supplies the channel values from 0 to 1 that the delegates expect;
 * no blend function touches alpha.
 */
using System;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Buffers
{
    /// <summary>
    /// The blend modes of BitmapRenderer (the W3C compositing formulas): a blend function mixes a
    /// source colour with the backdrop colour, channel values from 0 to 1.
    /// </summary>
    internal static unsafe partial class ContourFlags
    {
        /// <summary>
        /// Replaces the source colour (s1, s2, s3: red, green, blue) with its blend over the
        /// backdrop colour (d1, d2, d3).
        /// </summary>
        internal delegate void BlendFunction(ref float s1, ref float s2, ref float s3, float d1, float d2, float d3);

        /// <summary>
        /// Splits 0xAARRGGBB into alpha, red, green and blue, each from 0 to 1.
        /// </summary>
        internal static void SplitColor(uint color, out float alpha, out float red, out float green, out float blue)
        {
            // Each channel is divided by 255, so 0x80 gives about 0.502.
            alpha = (color >> 24) / 255f;
            red = ((color >> 16) & 0xFF) / 255f;
            green = ((color >> 8) & 0xFF) / 255f;
            blue = (color & 0xFF) / 255f;
        }

        /// <summary>The blend function of a blend mode.</summary>
        internal static BlendFunction GetBlendFunction(BlendMode mode)
        {
            switch (mode)
            {
                case BlendMode.Multiply: return Separable((s, d) => s * d);
                case BlendMode.Screen: return Separable((s, d) => s + d - s * d);
                // Overlay is hard light with the source and backdrop swapped.
                case BlendMode.Overlay: return Separable((s, d) => HardLight(d, s));
                case BlendMode.Darken: return Separable(Math.Min);
                case BlendMode.Lighten: return Separable(Math.Max);
                // A zero backdrop stays 0, and a full source gives 1 before the division, which
                // would divide by zero at s = 1.
                case BlendMode.ColorDodge: return Separable((s, d) => d == 0f ? 0f : s >= 1f ? 1f : Math.Min(1f, d / (1f - s)));
                // A full backdrop stays 1, and a zero source gives 0 before dividing by s.
                case BlendMode.ColorBurn: return Separable((s, d) => d >= 1f ? 1f : s <= 0f ? 0f : 1f - Math.Min(1f, (1f - d) / s));
                case BlendMode.HardLight: return Separable(HardLight);
                case BlendMode.SoftLight: return Separable(SoftLight);
                case BlendMode.Difference: return Separable((s, d) => Math.Abs(s - d));
                case BlendMode.Exclusion: return Separable((s, d) => s + d - 2f * s * d);
                case BlendMode.Hue:
                    // The source colour is rescaled to the backdrop's saturation and then shifted
                    // to the backdrop's luminosity.
                    return (ref float s1, ref float s2, ref float s3, float d1, float d2, float d3) =>
                        SetLum(SetSat(s1, s2, s3, Sat(d1, d2, d3)), Lum(d1, d2, d3), out s1, out s2, out s3);
                case BlendMode.Saturation:
                    return (ref float s1, ref float s2, ref float s3, float d1, float d2, float d3) =>
                    {
                        // The saturation is read from the source before SetLum overwrites s1 to s3
                        // through its out parameters.
                        float sat = Sat(s1, s2, s3);
                        SetLum(SetSat(d1, d2, d3, sat), Lum(d1, d2, d3), out s1, out s2, out s3);
                    };
                case BlendMode.Color:
                    // The tuple copies s1 to s3 by value before SetLum writes them back, so
                    // reading and writing the same variables stays consistent.
                    return (ref float s1, ref float s2, ref float s3, float d1, float d2, float d3) =>
                        SetLum((s1, s2, s3), Lum(d1, d2, d3), out s1, out s2, out s3);
                case BlendMode.Luminosity:
                    return (ref float s1, ref float s2, ref float s3, float d1, float d2, float d3) =>
                    {
                        // The luminosity is read from the source before SetLum overwrites s1 to
                        // s3.
                        float lum = Lum(s1, s2, s3);
                        SetLum((d1, d2, d3), lum, out s1, out s2, out s3);
                    };
                default:
                    // Normal: the source colour as it is.
                    return (ref float s1, ref float s2, ref float s3, float d1, float d2, float d3) => { };
            }
        }

        private static BlendFunction Separable(Func<float, float, float> f)
        {
            return (ref float s1, ref float s2, ref float s3, float d1, float d2, float d3) =>
            {
                s1 = f(s1, d1);
                s2 = f(s2, d2);
                s3 = f(s3, d3);
            };
        }

        private static float HardLight(float s, float d)
        {
            // Example: s = 0.75 and d = 0.4 give 0.4 + 0.5 - 0.2 = 0.7, which is screen with 2s -
            // 1; at s ≤ 0.5 the backdrop is multiplied by 2s.
            return s <= 0.5f ? d * 2f * s : d + (2f * s - 1f) - d * (2f * s - 1f);
        }

        private static float SoftLight(float s, float d)
        {
            if (s <= 0.5f)
                return d - (1f - 2f * s) * d * (1f - d);
            // Backdrops up to 0.25 use the polynomial, and lighter ones use the square root.
            float dd = d <= 0.25f ? ((16f * d - 12f) * d + 4f) * d : MathF.Sqrt(d);
            return d + (2f * s - 1f) * (dd - d);
        }

        /// <summary>
        /// The weights sum to 1, so a grey (v, v, v) has luminosity v.
        /// </summary>
        private static float Lum(float r, float g, float b) => 0.3f * r + 0.59f * g + 0.11f * b;

        private static float Sat(float r, float g, float b) => Math.Max(r, Math.Max(g, b)) - Math.Min(r, Math.Min(g, b));

        private static void SetLum((float r, float g, float b) c, float l, out float r, out float g, out float b)
        {
            // Shifts all channels by the same amount so the luminosity becomes l; for example
            // (0.2, 0.2, 0.2) with l = 0.5 becomes (0.5, 0.5, 0.5).
            float d = l - Lum(c.r, c.g, c.b);
            r = c.r + d;
            g = c.g + d;
            b = c.b + d;
            // Clip the colour back into range keeping its luminosity.
            float lum = Lum(r, g, b);
            float n = Math.Min(r, Math.Min(g, b)), x = Math.Max(r, Math.Max(g, b));
            // Channels below 0 are pulled toward lum, scaled so that the lowest channel lands on
            // 0.
            if (n < 0f)
            {
                r = lum + (r - lum) * lum / (lum - n);
                g = lum + (g - lum) * lum / (lum - n);
                b = lum + (b - lum) * lum / (lum - n);
            }
            // x and lum are both taken before the lower clip.
            if (x > 1f)
            {
                r = lum + (r - lum) * (1f - lum) / (x - lum);
                g = lum + (g - lum) * (1f - lum) / (x - lum);
                b = lum + (b - lum) * (1f - lum) / (x - lum);
            }
        }

        private static (float, float, float) SetSat(float r, float g, float b, float s)
        {
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            // A grey colour has no channel spread to scale, so it becomes black whatever the
            // target saturation.
            if (max <= min)
                return (0f, 0f, 0f);
            // The max channel becomes s, the min becomes 0, and the middle one keeps its relative
            // position: (0.2, 0.5, 0.8) with s = 0.3 gives (0, 0.15, 0.3). Two channels equal to
            // max both get s.
            float F(float c) => c == max ? s : c == min ? 0f : (c - min) * s / (max - min);
            return (F(r), F(g), F(b));
        }
    }
}
