/*
 * Models the DeviceRGB colour space, with conversions between RGB, CMYK and packed ARGB. RgbName
 * is the shared instance for the bare DeviceRGB name, and RgbWrapper keeps an arbitrary PDF
 * object. Parsing three operands, decoding samples through the singleton RgbDecoder, and the
 * default black all come from the abstract base. RgbColor values are written with rg or RG, can
 * become a CmykColor through RgbToCmyk, and report RgbName.Instance as their space.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.ColorSpaces
{
    internal abstract class RgbColorSpace : ColorSpace
    {
        /// <summary>
        /// Single shared instance for the DeviceRGB name; PdfObject always returns that name, and
        /// assignments are ignored.
        /// </summary>
        internal class RgbName : RgbColorSpace, IPdfName
        {
            private RgbName() { }

            /// <summary>
            /// Gets the instance of the colorspace wrapper.
            /// <para>So that unnecessary instances are not created for the aliases.</para>
            /// </summary>
            public static readonly RgbName Instance = new RgbName();

            /// <summary>
            /// Returns itself, so merged documents keep sharing this instance.
            /// </summary>
            internal override IPdfObject CloneForMerge(MergeDocumentsData dData) => this;

            public override IPdfObject PdfObject
            {
                get => PdfName.Std.DeviceRGB;
                internal set { }
            }
            PdfName IPdfName.Name => PdfName.Std.DeviceRGB;
        }

        internal class RgbWrapper : RgbColorSpace
        {
            public RgbWrapper(IPdfObject xpdfObject)
            {
                m_xpdfObject = xpdfObject;
            }

            /// <summary>
            /// The merge copy holds a null object until PdfObject is assigned.
            /// </summary>
            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData dData) => new RgbWrapper(null);

            /// <summary>
            /// Gets the native PDF object of this colorspace wrapper.
            /// </summary>
            public override IPdfObject PdfObject
            {
                get => m_xpdfObject;
                internal set => m_xpdfObject = value;
            }
            private IPdfObject m_xpdfObject;
        }

        /// <summary>
        /// Key is what the brightest channel lacks, and each ink is that channel's shortfall
        /// rescaled by 1 - k. For r = 1, g = 0.5, b = 0 this gives k = 0, c = 0, m = 0.5 and y = 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RgbToCmyk(float r, float g, float b, out float c, out float m, out float y, out float k)
        {
            k = 1 - Math.Max(Math.Max(r, g), b);
            // When every channel is 0 or less, k reaches 1 and 1 - k would be zero, so the other
            // inks are set to 0 instead of dividing.
            if (k >= 1)
            {
                c = m = y = 0;
                return;
            }
            c = (1 - r - k) / (1 - k);
            m = (1 - g - k) / (1 - k);
            y = (1 - b - k) / (1 - k);
        }

        internal override ColorValue DefaultColor() => RgbColor.Black;

        /// <summary>
        /// Reads R, G and B from the three entries directly below the top numberBeforeTops, with B
        /// nearest the top; any non-number gives null.
        /// </summary>
        internal override ColorValue TryParseColor(IList<IPdfObject> pdfObjects, int numberBeforeTops, PdfContext localSpaces)
        {
            if (pdfObjects[pdfObjects.Count - numberBeforeTops - 1] is IPdfNumber xB
                && pdfObjects[pdfObjects.Count - numberBeforeTops - 2] is IPdfNumber xG
                && pdfObjects[pdfObjects.Count - numberBeforeTops - 3] is IPdfNumber xR)
                return new RgbColor(xR.AsFloat(), xG.AsFloat(), xB.AsFloat());
            return null;
        }

        internal override ColorDecoder GetDecoder() => RgbDecoder.Instance;

        /// <summary>
        /// Each channel is scaled by 255, rounded half up through + .5 and truncation, and capped
        /// at 255; 0.5 gives 128 and 1 gives 255.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static uint RgbToArgb(float r, float g, float b, uint dummyAlpha)
        {
            var nr = (uint)Math.Min(255, (int)(r * 255 + .5f));
            var ng = (uint)Math.Min(255, (int)(g * 255 + .5f));
            var nb = (uint)Math.Min(255, (int)(b * 255 + .5f));
            return (dummyAlpha << 24) | (nr << 16) | (ng << 8) | nb;
        }

        internal override int ComponentCount => 3;

        internal override int ExpectedComponentCount => 3;

        protected RgbColorSpace() { }

        /// <summary>
        /// Stateless singleton with a 0..1 range per channel; GetDecodeRanges ignores
        /// numComponents, and each sample becomes opaque ARGB.
        /// </summary>
        internal class RgbDecoder : ColorDecoder
        {
            private RgbDecoder() { }

            internal override float[] GetDecodeRanges(int numComponents) => _decodeRanges;

            internal override bool TryDecodeToArgb(float[] floats, out uint color)
            {
                color = RgbToArgb(floats[0], floats[1], floats[2], 255u);
                return true;
            }

            private static readonly float[] _decodeRanges = new float[] { 0f, 1f, 0f, 1f, 0f, 1f };

            public static readonly RgbDecoder Instance = new RgbDecoder();
        }

        public class RgbColor : ColorValue
        {
            public readonly float Red;

            public readonly float Green;

            public readonly float Blue;

            public RgbColor(float r, float g, float b)
            {
                Red = r;
                Green = g;
                Blue = b;
            }

            /// <summary>
            /// Takes only the colour's R, G and B bytes, each divided by 255; its alpha is dropped.
            /// </summary>
            public RgbColor(System.Drawing.Color color)
                : this(color.R / 255f, color.G / 255f, color.B / 255f)
            {
            }

            /// <summary>
            /// Writes the three components on a fresh line, followed by rg for fill or RG for
            /// stroke.
            /// </summary>
            internal override void WriteContent(PdfWriter contentWriter, PageResources xPageResources, bool isFill)
            {
                contentWriter.StartNewLine();
                WriteComponents(contentWriter);
                contentWriter.WriteOperator(isFill ? PdfOperators.rg : PdfOperators.RG);
            }

            internal override void WriteComponents(PdfWriter contentWriter)
            {
                contentWriter.WriteFloat(Red, -1);
                contentWriter.WriteFloat(Green, -1);
                contentWriter.WriteFloat(Blue, -1);
            }

            public override string ToString() => $"[{Red.ToString()}, {Green.ToString()}, {Blue.ToString()}] ({ColorSpace.ToString()})";

            public CmykColorSpace.CmykColor ToCmykColor()
            {
                RgbToCmyk(Red, Green, Blue, out var c, out var m, out var y, out var k);
                return new CmykColorSpace.CmykColor(c, m, y, k);
            }

            public override bool IsSameColor(ColorValue another)
            {
                return another is RgbColor anotherColor && Red == anotherColor.Red && Green == anotherColor.Green && Blue == anotherColor.Blue;
            }
            /// <summary>
            /// Rounds each component with Math.Round before comparing it to the colour's bytes;
            /// alpha is not compared.
            /// </summary>
            public override bool MatchesColor(System.Drawing.Color another)
                => another.R == Math.Round(Red * 255) && another.G == Math.Round(Green * 255) && another.B == Math.Round(Blue * 255);

            /// <summary>
            /// Packs the truncated 255-scaled components into the low three bytes, so equal colours
            /// hash alike and Black hashes to 0.
            /// </summary>
            public override int GetHashCode() => (int)(Red * 255) << 16 | (int)(Green * 255) << 8 | (int)(Blue * 255);

            public override bool Equals(object obj)
            {
                return obj is RgbColor anotherColor && Red == anotherColor.Red && Green == anotherColor.Green && Blue == anotherColor.Blue;
            }

            public override bool TryGetColor(byte alpha, out System.Drawing.Color rawGray)
            {
                rawGray = System.Drawing.Color.FromArgb((int)RgbToArgb(Red, Green, Blue, alpha));
                return true;
            }

            public override ColorSpace ColorSpace => RgbName.Instance;

            public static readonly RgbColor Black = new RgbColor(0f, 0f, 0f);
        }
    }
}
