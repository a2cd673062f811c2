/*
 * Builds the CIE-based, ICCBased, Indexed, Separation and DeviceN colour spaces from their PDF
 * dictionaries and arrays, and gives each one a ColorSpaceConverter through CreateConverter. The
 * CIE spaces produce XYZ with ToXyz, and XyzToArgb scales that to D65, applies the linear matrix
 * and the sRGB curve. ICCBased hands its components to an alternate converter with a Range
 * wrapper, and Indexed converts its whole lookup table up front. Separation and DeviceN run the
 * tint transform and then the alternate converter. Each Create method returns null when its input
 * cannot form a usable space.
 */
using System;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Fonts
{
    /// <summary>
    /// The CIE based spaces (PDF 1.7, 8.6.5): components give CIE XYZ relative to the space's
    /// white point, which is taken to D65 and then to sRGB.
    /// </summary>
    internal abstract class CieColorSpace2 : ColorSpace2
    {
        /// <summary>
        /// Three values whose Y is always positive, since XyzToArgb divides by each of them.
        /// </summary>
        private protected readonly float[] m_WhitePoint;

        private protected CieColorSpace2(IPdfObject obj, IPdfDict dict) : base(obj)
        {
            var white = dict?.GetFloatArray(PdfName.GetOrCreate("WhitePoint"));
            // The white point is required; a missing or broken one is taken as D65.
            m_WhitePoint = white != null && white.Length == 3 && white[1] > 0f ? white : new[] { 0.9505f, 1f, 1.089f };
        }

        /// <summary>Makes 0xFFRRGGBB of X, Y, Z relative to the white point wx, wy, wz.</summary>
        internal static uint XyzToArgb(float x, float y, float z, float[] white)
        {
            // Each axis is scaled from the space's white to D65's.
            double xn = x / white[0] * 0.9505;
            // D65's Y is 1, so Y is only divided by the white. For example, XYZ equal to the white
            // gives xn 0.9505, yn 1 and zn 1.089, and the red row then gives about 1.0.
            double yn = y / white[1];
            double zn = z / white[2] * 1.089;
            // Compand does not clamp, so colours outside the sRGB gamut reach ToArgb with values
            // outside 0 to 1.
            double r = 3.2406 * xn - 1.5372 * yn - 0.4986 * zn;
            double g = -0.9689 * xn + 1.8758 * yn + 0.0415 * zn;
            double b = 0.0557 * xn - 0.2040 * yn + 1.0570 * zn;
            return ColorSpaceConverter.ToArgb(Compand(r), Compand(g), Compand(b));
        }

        /// <summary>The sRGB transfer curve of a linear value.</summary>
        private static float Compand(double v)
        {
            // Uses a straight segment near 0 and a power curve above it; 1 gives 1.0 and 0.5 gives
            // about 0.735.
            if (v <= 0.0031308)
                return (float)(12.92 * v);
            return (float)(1.055 * Math.Pow(v, 1 / 2.4) - 0.055);
        }

        /// <summary>
        /// Non-positive bases give 0, so a negative component with a fractional gamma never yields
        /// NaN.
        /// </summary>
        private protected static float Pow(float value, float gamma) => value <= 0f ? 0f : (float)Math.Pow(value, gamma);

        /// <summary>
        /// Connects a CIE space's ToXyz and white point to the converter interface; TryDecodeToArgb
        /// always returns true.
        /// </summary>
        private sealed class Converter : ColorSpaceConverter
        {
            private readonly CieColorSpace2 m_Space;

            internal Converter(CieColorSpace2 space)
            {
                m_Space = space;
            }

            internal override bool TryDecodeToArgb(float[] components, out uint color)
            {
                m_Space.ToXyz(components, out float x, out float y, out float z);
                color = XyzToArgb(x, y, z, m_Space.m_WhitePoint);
                return true;
            }

            /// <summary>
            /// Decode ranges come from the space and ignore bits per component.
            /// </summary>
            internal override void GetDefaultDecode(int component, int bitsPerComponent, out float min, out float max) => m_Space.GetDefaultDecode(component, out min, out max);
        }

        private protected override ColorSpaceConverter CreateConverter() => new Converter(this);

        /// <summary>Gets CIE XYZ of the components.</summary>
        private protected abstract void ToXyz(float[] components, out float x, out float y, out float z);

        private protected virtual void GetDefaultDecode(int component, out float min, out float max)
        {
            min = 0f;
            max = 1f;
        }
    }

    /// <summary>CalGray: one component A, with X, Y, Z = white * A ^ Gamma.</summary>
    internal sealed class CalGrayColorSpace2 : CieColorSpace2
    {
        /// <summary>
        /// Gamma is 1 (linear) when the entry or the dictionary is missing.
        /// </summary>
        private readonly float m_Gamma;

        internal CalGrayColorSpace2(IPdfObject obj, IPdfDict dict) : base(obj, dict)
        {
            m_Gamma = dict?.GetFloat(PdfName.GetOrCreate("Gamma"), 1f) ?? 1f;
        }

        internal override int ComponentCount => 1;

        private protected override void ToXyz(float[] components, out float x, out float y, out float z)
        {
            // With A 0.5 and Gamma 2.2, ag is about 0.218, giving a neutral grey at that fraction
            // of the white point.
            float ag = Pow(components[0], m_Gamma);
            x = m_WhitePoint[0] * ag;
            y = m_WhitePoint[1] * ag;
            z = m_WhitePoint[2] * ag;
        }
    }

    /// <summary>CalRGB: A, B, C raised to their gammas, then through the 3 x 3 Matrix (by columns XA YA ZA ...).</summary>
    internal sealed class CalRgbColorSpace2 : CieColorSpace2
    {
        private readonly float[] m_Gamma;
        private readonly float[] m_Matrix;

        internal CalRgbColorSpace2(IPdfObject obj, IPdfDict dict) : base(obj, dict)
        {
            var gamma = dict?.GetFloatArray(PdfName.GetOrCreate("Gamma"));
            // Gamma and Matrix of the wrong length are replaced whole by ones and by the identity.
            m_Gamma = gamma != null && gamma.Length == 3 ? gamma : new[] { 1f, 1f, 1f };
            var matrix = dict?.GetFloatArray(PdfName.GetOrCreate("Matrix"));
            m_Matrix = matrix != null && matrix.Length == 9 ? matrix : new[] { 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f };
        }

        internal override int ComponentCount => 3;

        private protected override void ToXyz(float[] components, out float x, out float y, out float z)
        {
            float ag = Pow(components[0], m_Gamma[0]);
            float bg = Pow(components[1], m_Gamma[1]);
            float cg = Pow(components[2], m_Gamma[2]);
            var m = m_Matrix;
            // Each group of three matrix entries is the XYZ of one component; with the identity
            // matrix, XYZ equals (ag, bg, cg).
            x = m[0] * ag + m[3] * bg + m[6] * cg;
            y = m[1] * ag + m[4] * bg + m[7] * cg;
            z = m[2] * ag + m[5] * bg + m[8] * cg;
        }
    }

    /// <summary>Lab: L* from 0 to 100, a* and b* within Range (by default -100 to 100).</summary>
    internal sealed class LabColorSpace2 : CieColorSpace2
    {
        private readonly float[] m_Range;

        internal LabColorSpace2(IPdfObject obj, IPdfDict dict) : base(obj, dict)
        {
            var range = dict?.GetFloatArray(PdfName.GetOrCreate("Range"));
            // Holds amin, amax, bmin, bmax.
            m_Range = range != null && range.Length == 4 ? range : new[] { -100f, 100f, -100f, 100f };
        }

        internal override int ComponentCount => 3;

        private protected override void GetDefaultDecode(int component, out float min, out float max)
        {
            if (component == 0)
            {
                min = 0f;
                max = 100f;
            }
            else
            {
                // Component 1 (a*) takes m_Range[0] and [1], and component 2 (b*) takes [2] and
                // [3].
                min = m_Range[2 * component - 2];
                max = m_Range[2 * component - 1];
            }
        }

        private protected override void ToXyz(float[] components, out float x, out float y, out float z)
        {
            // Components are clamped to their ranges before conversion.
            float l = Math.Max(0f, Math.Min(100f, components[0]));
            float a = Math.Max(m_Range[0], Math.Min(m_Range[1], components[1]));
            float b = Math.Max(m_Range[2], Math.Min(m_Range[3], components[2]));
            // For example L 100, a 0, b 0 gives fx = fy = fz = 1; Inverse(1) is 1, so XYZ equals
            // the white point.
            float fy = (l + 16f) / 116f;
            float fx = fy + a / 500f;
            float fz = fy - b / 200f;
            x = m_WhitePoint[0] * Inverse(fx);
            y = m_WhitePoint[1] * Inverse(fy);
            z = m_WhitePoint[2] * Inverse(fz);
        }

        /// <summary>
        /// Cubes values at or above 6/29 and uses a straight line below; both sides give about
        /// 0.00886 at 6/29, so the curve has no jump.
        /// </summary>
        private static float Inverse(float t) => t >= 6f / 29f ? t * t * t : 108f / 841f * (t - 4f / 29f);
    }

    /// <summary>
    /// ICCBased: the profile's components (N) are converted through the Alternate space (by
    /// default the device space of N components); Range gives the decode ranges.
    /// </summary>
    internal sealed class IccBasedColorSpace2 : ColorSpace2
    {
        private readonly int m_N;
        /// <summary>
        /// Null when Range is missing or does not hold 2N numbers.
        /// </summary>
        private readonly float[] m_Range;

        /// <summary>The space the components are converted through.</summary>
        internal readonly ColorSpace2 Alternate;

        private IccBasedColorSpace2(IPdfObject obj, int n, ColorSpace2 alternate, float[] range) : base(obj)
        {
            m_N = n;
            Alternate = alternate;
            m_Range = range;
        }

        /// <summary>
        /// N is required. Alternate is used only when its component count equals N; otherwise the
        /// device space with N components is used, so N 4 with an RGB alternate gives DeviceCmyk.
        /// Any other N returns null.
        /// </summary>
        internal static ColorSpace2 Create(IPdfObject obj, IPdfDict stream)
        {
            if (stream == null || !stream.TryGetInt(PdfName.Std.N, out int n))
                return null;
            ColorSpace2 alternate = null;
            if (stream.Dict.TryGetValue(PdfName.GetOrCreate("Alternate"), out var alt) && alt != null)
                alternate = ColorSpace2.Create(null, alt);
            if (alternate == null || alternate.ComponentCount != n)
            {
                switch (n)
                {
                    case 1: alternate = DeviceGray; break;
                    case 3: alternate = DeviceRgb; break;
                    case 4: alternate = DeviceCmyk; break;
                    default: return null;
                }
            }
            var range = stream.GetFloatArray(PdfName.GetOrCreate("Range"));
            return new IccBasedColorSpace2(obj, n, alternate, range != null && range.Length == 2 * n ? range : null);
        }

        internal override int ComponentCount => m_N;

        private protected override ColorSpaceConverter CreateConverter() => new ColorSpaceWrapper(Alternate.GetConverter(), m_Range);
    }

    /// <summary>
    /// Indexed: one component, an index from 0 to hival into a lookup table of base-space colours,
    /// one byte a component, each byte mapped onto the component's range.
    /// </summary>
    internal sealed class IndexedColorSpace2 : ColorSpace2
    {
        /// <summary>The space of the colours of the table.</summary>
        internal readonly ColorSpace2 Base;
        /// <summary>
        /// Clamped to 255, so the table has at most 256 entries.
        /// </summary>
        private readonly int m_HiVal;
        private readonly byte[] m_Lookup;

        private IndexedColorSpace2(IPdfObject obj, ColorSpace2 baseSpace, int hival, byte[] lookup) : base(obj)
        {
            Base = baseSpace;
            m_HiVal = hival;
            m_Lookup = lookup;
        }

        /// <summary>
        /// Reads [/Indexed base hival lookup]. It returns null for a Pattern or Indexed base, for a
        /// negative or missing hival, or for a lookup that is neither a stream nor a string.
        /// </summary>
        internal static ColorSpace2 Create(IPdfObject obj, IPdfArray array)
        {
            if (array.Count() < 4)
                return null;
            var baseSpace = ColorSpace2.Create(null, array.GetItem(1));
            if (baseSpace == null || baseSpace is PatternColorSpace || baseSpace is IndexedColorSpace2 || !array.TryGetInt(2, out int hival) || hival < 0)
                return null;
            hival = Math.Min(hival, 255);
            byte[] lookup = null;
            var table = array.GetItem(3).Resolve();
            if (table is PdfStreamObjectBase stream)
                lookup = stream.GetData();
            else if (table is IPdfString text)
                lookup = text.Bytes;
            if (lookup == null)
                return null;
            return new IndexedColorSpace2(obj, baseSpace, hival, lookup);
        }

        internal override int ComponentCount => 1;

        private protected override ColorSpaceConverter CreateConverter() => new Converter(this);

        private sealed class Converter : ColorSpaceConverter
        {
            private readonly uint[] m_Colors;

            internal Converter(IndexedColorSpace2 space)
            {
                // Every entry of the table is converted once.
                var inner = space.Base.GetConverter();
                // Each entry takes n bytes, and each byte is mapped linearly onto the base
                // component's 8-bit decode range; for a* from -100 to 100, byte 0 gives -100, 255
                // gives 100 and 128 about 0.39.
                int n = space.Base.ComponentCount;
                var values = new float[n];
                var mins = new float[n];
                var maxs = new float[n];
                for (int i = 0; i < n; i++)
                    inner.GetDefaultDecode(i, 8, out mins[i], out maxs[i]);
                m_Colors = new uint[space.m_HiVal + 1];
                for (int index = 0; index <= space.m_HiVal; index++)
                {
                    for (int i = 0; i < n; i++)
                    {
                        int at = index * n + i;
                        // A short table gives 0 to the components it lacks.
                        int sample = at < space.m_Lookup.Length ? space.m_Lookup[at] : 0;
                        values[i] = mins[i] + sample * (maxs[i] - mins[i]) / 255f;
                    }
                    // The success flag is ignored; the entry keeps whatever colour the base
                    // converter writes.
                    inner.TryDecodeToArgb(values, out m_Colors[index]);
                }
            }

            internal override bool TryDecodeToArgb(float[] components, out uint color)
            {
                // Rounds and then clamps, so 2.6 picks entry 3 and an index beyond either end
                // picks entry 0 or hival.
                int index = (int)Math.Round(components[0]);
                index = Math.Max(0, Math.Min(m_Colors.Length - 1, index));
                color = m_Colors[index];
                return true;
            }

            /// <summary>The samples are the indices themselves: 0 to 2 ^ bits - 1.</summary>
            internal override void GetDefaultDecode(int component, int bitsPerComponent, out float min, out float max)
            {
                min = 0f;
                // At 8 bits the range is 0 to 255, so samples decode to indices unchanged.
                max = (1 << bitsPerComponent) - 1;
            }
        }
    }

    /// <summary>
    /// Separation and DeviceN: the tint components go through the tint transform function into the
    /// alternate space. A Separation named None paints nothing.
    /// </summary>
    internal sealed class TintColorSpace2 : ColorSpace2
    {
        private readonly int m_N;
        private readonly bool m_None;

        /// <summary>The space the tint transform gives components of.</summary>
        internal readonly ColorSpace2 Alternate;

        /// <summary>The tint transform.</summary>
        internal readonly SoftMaskLoader TintTransform;

        private TintColorSpace2(IPdfObject obj, int n, bool none, ColorSpace2 alternate, SoftMaskLoader tint) : base(obj)
        {
            m_N = n;
            m_None = none;
            Alternate = alternate;
            TintTransform = tint;
        }

        /// <summary>
        /// Reads [/Separation name alternate tint] or [/DeviceN names alternate tint], with n given
        /// by the caller. It returns null for a missing or Pattern alternate, a tint transform that
        /// doesn't load, or one whose input count differs from n.
        /// </summary>
        internal static ColorSpace2 Create(IPdfObject obj, IPdfArray array, int n)
        {
            if (n <= 0 || array.Count() < 4)
                return null;
            var alternate = ColorSpace2.Create(null, array.GetItem(2));
            var tint = SoftMaskLoader.Load(array.GetItem(3));
            if (alternate == null || alternate is PatternColorSpace || tint == null || tint.InputCount() != n)
                return null;
            // Only a single-component space named None paints nothing.
            bool none = n == 1 && array.Get<IPdfName>(1, true)?.Name.AsString() == "None";
            return new TintColorSpace2(obj, n, none, alternate, tint);
        }

        internal override int ComponentCount => m_N;

        private protected override ColorSpaceConverter CreateConverter()
        {
            // The evaluator is asked for as many outputs as the alternate space has components;
            // when it returns null, no converter is made.
            var function = TintTransform.GetEvaluator(Alternate.ComponentCount);
            return function == null ? null : new Converter(this, function);
        }

        private sealed class Converter : ColorSpaceConverter
        {
            private readonly TintColorSpace2 m_Space;
            private readonly SoftMaskLoader.MaskTransferFunction m_Function;
            private readonly ColorSpaceConverter m_Alternate;

            internal Converter(TintColorSpace2 space, SoftMaskLoader.MaskTransferFunction function)
            {
                m_Space = space;
                m_Function = function;
                m_Alternate = space.Alternate.GetConverter();
            }

            internal override bool TryDecodeToArgb(float[] components, out uint color)
            {
                // Gives colour 0 and false for None or when the alternate space has no converter.
                if (m_Space.m_None || m_Alternate == null)
                {
                    color = 0;
                    return false;
                }
                var values = new float[m_Space.Alternate.ComponentCount];
                m_Function.ij(components, 0, values, 0, values.Length);
                // A new array is filled for each call, and the alternate converter's colour and
                // success flag are returned unchanged.
                return m_Alternate.TryDecodeToArgb(values, out color);
            }
        }
    }
}
