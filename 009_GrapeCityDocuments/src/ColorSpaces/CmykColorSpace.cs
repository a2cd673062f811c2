/*
 * Models the DeviceCMYK colour space. It turns four ink values into 8-bit RGB or packed ARGB,
 * reads a CMYK operand group from a parsed content stream, and writes one back as a k or K
 * operator. The abstract class holds the shared conversion and parsing code. CmykName is one
 * shared instance standing for the bare DeviceCMYK name, while CmykWrapper carries an arbitrary
 * PDF object. Sampled data is decoded through the singleton CmykDecoder, which maps each
 * four-float sample to opaque ARGB through CmykToRgb, and CmykColor values report
 * CmykName.Instance as their space.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.ColorSpaces
{
    internal abstract class CmykColorSpace : ColorSpace
    {
        /// <summary>
        /// Each channel is a fixed quadratic polynomial in the four inks, started at 255.5 so the
        /// int cast rounds, then clamped to 0..255. With all inputs 0 only the 255.5 term remains,
        /// giving 255 for every channel, which is white. With k = 1 and the rest 0, red is 255.5 -
        /// 21.86 - 189.48 = 44.16, so 44, and green and blue come out 46 and 53.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CmykToRgb(float c, float m, float y, float k, out int nr, out int ng, out int nb)
        {
            nr = Math.Max(0, Math.Min(255, (int)(255.5
                + c * (-4.387332384609988 * c + 54.48615194189176 * m + 18.82290502165302 * y + 212.25662451639585 * k - 285.2331026137004)
                + m * (1.7149763477362134 * m - 5.6096736904047315 * y + -17.873870861415444 * k - 5.497006427196366)
                + y * (-2.5217340131683033 * y - 21.248923337353073 * k + 17.5119270841813)
                + k * (-21.86122147463605 * k - 189.48180835922747)
                )));
            ng = Math.Max(0, Math.Min(255, (int)(255.5
                + c * (8.841041422036149 * c + 60.118027045597366 * m + 6.871425592049007 * y + 31.159100130055922 * k - 79.2970844816548)
                + m * (-15.310361306967817 * m + 17.575251261109482 * y + 131.35250912493976 * k - 190.9453302588951)
                + y * (4.444339102852739 * y + 9.8632861493405 * k - 24.86741582555878)
                + k * (-20.737325471181034 * k - 187.80453709719578)
                )));
            nb = Math.Max(0, Math.Min(255, (int)(255.5
                + c * (0.8842522430003296 * c + 8.078677503112928 * m + 30.89978309703729 * y - 0.23883238689178934 * k + -14.183576799673286)
                + m * (10.49593273432072 * m + 63.02378494754052 * y + 50.606957656360734 * k - 112.23884253719248)
                + y * (0.03296041114873217 * y + 115.60384449646641 * k - 193.58209356861505)
                + k * (-22.33816807309886 * k - 180.12613974708367)
                )));
        }

        /// <summary>
        /// Packs alpha in the top byte, then red, green and blue; dummyAlpha is shifted left 24
        /// bits exactly as given.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint CmykToArgb(float c, float m, float y, float k, uint dummyAlpha)
        {
            CmykToRgb(c, m, y, k, out int nr, out int ng, out int nb);
            return (dummyAlpha << 24) | ((uint)nr << 16) | ((uint)ng << 8) | (uint)nb;
        }

        /// <summary>
        /// Same conversion as CmykToArgb, but the channels are passed to Color.FromArgb as separate
        /// components, with dummyAlpha cast to int as the alpha.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static System.Drawing.Color CmykToColor(float c, float m, float y, float k, uint dummyAlpha)
        {
            CmykToRgb(c, m, y, k, out int nr, out int ng, out int nb);
            return System.Drawing.Color.FromArgb((int)dummyAlpha, nr, ng, nb);
        }

        internal override ColorValue DefaultColor() => CmykColor.Black;

        /// <summary>
        /// The four operands sit just below the top numberBeforeTops entries in C, M, Y, K order,
        /// with K nearest the top. If any of them is not a number the result is null rather than a
        /// partial colour.
        /// </summary>
        internal override ColorValue TryParseColor(IList<IPdfObject> pdfObjects, int numberBeforeTops, PdfContext localSpaces)
        {
            if (pdfObjects[pdfObjects.Count - numberBeforeTops - 1] is IPdfNumber xK
                && pdfObjects[pdfObjects.Count - numberBeforeTops - 2] is IPdfNumber xY
                && pdfObjects[pdfObjects.Count - numberBeforeTops - 3] is IPdfNumber xM
                && pdfObjects[pdfObjects.Count - numberBeforeTops - 4] is IPdfNumber xC)
                return new CmykColor(xC.AsFloat(), xM.AsFloat(), xY.AsFloat(), xK.AsFloat());
            return null;
        }

        internal override ColorDecoder GetDecoder() => CmykDecoder.Instance;

        internal override int ComponentCount => 4;

        internal override int ExpectedComponentCount => 4;

        protected CmykColorSpace() { }

        /// <summary>
        /// Stateless decoder shared through Instance; every component decodes over 0..1, and
        /// numComponents is ignored because the space always has four.
        /// </summary>
        internal class CmykDecoder : ColorDecoder
        {
            private CmykDecoder() { }

            internal override float[] GetDecodeRanges(int numComponents) => _decodeRanges;

            /// <summary>
            /// Reads floats in C, M, Y, K order and always reports success with an opaque colour.
            /// </summary>
            internal override bool TryDecodeToArgb(float[] floats, out uint color)
            {
                color = CmykToArgb(floats[0], floats[1], floats[2], floats[3], 255u);
                return true;
            }

            private static readonly float[] _decodeRanges = new float[] { 0f, 1f, 0f, 1f, 0f, 1f, 0f, 1f };

            public static readonly CmykDecoder Instance = new CmykDecoder();
        }

        public class CmykColor : ColorValue
        {
            /// <summary>
            /// Full key with no other ink; it is also the default colour of the space.
            /// </summary>
            public static readonly CmykColor Black = new CmykColor(0f, 0f, 0f, 1f);

            public readonly float Cyan;

            public readonly float Magenta;

            public readonly float Yellow;

            public readonly float Key;

            public CmykColor(float c, float m, float y, float k)
            {
                Cyan = c;
                Magenta = m;
                Yellow = y;
                Key = k;
            }

            /// <summary>
            /// Writes the four components on a fresh line, followed by k for fill or K for stroke.
            /// </summary>
            internal override void WriteContent(PdfWriter contentWriter, PageResources resources, bool isFill)
            {
                contentWriter.StartNewLine();
                WriteComponents(contentWriter);
                contentWriter.WriteOperator(isFill ? PdfOperators.k : PdfOperators.K);
            }
            internal override void WriteComponents(PdfWriter contentWriter)
            {
                contentWriter.WriteFloat(Cyan, -1);
                contentWriter.WriteFloat(Magenta, -1);
                contentWriter.WriteFloat(Yellow, -1);
                contentWriter.WriteFloat(Key, -1);
            }
            public override string ToString() => $"[{Cyan.ToString()}, {Magenta.ToString()}, {Yellow.ToString()}, {Key.ToString()}] ({ColorSpace.ToString()})";
            /// <summary>
            /// Goes through the byte-level conversion, so each resulting channel is a multiple of
            /// 1/255; Black gives about 0.173, 0.180 and 0.208.
            /// </summary>
            public RgbColorSpace.RgbColor ToRgbColor()
            {
                CmykToRgb(Cyan, Magenta, Yellow, Key, out int nr, out int ng, out int nb);
                return new RgbColorSpace.RgbColor(nr / 255f, ng / 255f, nb / 255f);
            }

            public override bool IsSameColor(ColorValue another)
            {
                return another is CmykColor color && Cyan == color.Cyan && Magenta == color.Magenta && Yellow == color.Yellow && Key == color.Key;
            }
            public override bool Equals(object obj)
            {
                return obj is CmykColor anotherColor && Cyan == anotherColor.Cyan && Magenta == anotherColor.Magenta && Yellow == anotherColor.Yellow && Key == anotherColor.Key;
            }
            /// <summary>
            /// Scales each component by 255, truncates it and puts it in its own byte with key
            /// lowest, so colours equal under Equals share a hash; Black hashes to 255.
            /// </summary>
            public override int GetHashCode() => (int)(Cyan * 255) << 24 | (int)(Magenta * 255) << 16 | (int)(Yellow * 255) << 8 | (int)(Key * 255);

            /// <summary>
            /// rawGray receives the full CMYK-to-RGB conversion with the given alpha in its top
            /// byte.
            /// </summary>
            public override bool TryGetColor(byte alpha, out System.Drawing.Color rawGray)
            {
                rawGray = System.Drawing.Color.FromArgb((int)CmykToArgb(Cyan, Magenta, Yellow, Key, alpha));
                return true;
            }

            public override ColorSpace ColorSpace => CmykName.Instance;
        }

        /// <summary>
        /// Single shared instance for the DeviceCMYK name; PdfObject always returns that name, and
        /// the setter ignores assignments.
        /// </summary>
        internal class CmykName : CmykColorSpace, IPdfName
        {
            private CmykName() { }

            /// <summary>
            /// Gets the instance of the colorspace wrapper.
            /// <para>So that unnecessary instances are not created for the aliases.</para>
            /// </summary>
            public static readonly CmykName Instance = new CmykName();

            /// <summary>
            /// Returns itself, so a merged document refers to the same shared instance rather than
            /// a copy.
            /// </summary>
            internal override IPdfObject CloneForMerge(MergeDocumentsData dData) => this;

            public override IPdfObject PdfObject
            {
                get => PdfName.Std.DeviceCMYK;
                internal set { }
            }
            PdfName IPdfName.Name => PdfName.Std.DeviceCMYK;
        }

        /// <summary>
        /// Keeps whatever PDF object it was built from as its PdfObject, while all conversions come
        /// from CmykColorSpace.
        /// </summary>
        internal class CmykWrapper : CmykColorSpace
        {
            public CmykWrapper(IPdfObject xpdfObject)
            {
                m_xpdfObject = xpdfObject;
            }

            /// <summary>
            /// The merge copy starts with a null object, and the internal PdfObject setter is the
            /// only way to attach one afterwards.
            /// </summary>
            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData dData) => new CmykWrapper(null);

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

    }
}
