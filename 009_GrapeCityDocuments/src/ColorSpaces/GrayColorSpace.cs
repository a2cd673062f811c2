/*
 * Models the DeviceGray colour space: a single 0..1 level where 0 is black. It becomes ARGB by
 * repeating one byte in red, green and blue. GrayName is the shared instance for the bare
 * DeviceGray name, and GrayWrapper keeps an arbitrary PDF object; both get parsing, decoding and
 * the default colour from the abstract base. GrayColor values are written with the g or G operator
 * and report GrayName.Instance as their space.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.ColorSpaces
{
    internal abstract class GrayColorSpace : ColorSpace
    {
        /// <summary>
        /// Scales to 0..255, rounding half up by adding .5 before truncation, then caps at 255; 0.5
        /// gives 128 and 1 gives 255. The byte is copied into all three colour channels under
        /// dummyAlpha.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint GrayToArgb(float grayPercentage, uint dummyAlpha)
        {
            var gray = (uint)Math.Min(255, (int)(grayPercentage * 255 + .5f));
            return (dummyAlpha << 24) | (gray << 16) | (gray << 8) | gray;
        }

        internal override ColorValue DefaultColor() => GrayColor.Black;

        /// <summary>
        /// Uses the single number directly below the top numberBeforeTops entries; a non-number
        /// yields null.
        /// </summary>
        internal override ColorValue TryParseColor(IList<IPdfObject> pdfObjects, int numberBeforeTops, PdfContext localSpaces)
        {
            if (pdfObjects[pdfObjects.Count - numberBeforeTops - 1] is IPdfNumber xGray)
                return new GrayColor(xGray.AsFloat());
            return null;
        }

        internal override ColorDecoder GetDecoder() => GrayDecoder.Instance;

        internal override int ComponentCount => 1;

        internal override int ExpectedComponentCount => 1;

        protected GrayColorSpace() { }

        /// <summary>
        /// Stateless singleton with one 0..1 decode range, returned whatever numComponents is; each
        /// sample becomes an opaque colour.
        /// </summary>
        internal class GrayDecoder : ColorDecoder
        {
            private GrayDecoder() { }

            internal override float[] GetDecodeRanges(int numComponents) => _decodeRanges;

            internal override bool TryDecodeToArgb(float[] floats, out uint color)
            {
                color = GrayToArgb(floats[0], 255u);
                return true;
            }

            private static readonly float[] _decodeRanges = new float[] { 0f, 1f };

            public static readonly GrayDecoder Instance = new GrayDecoder();
        }

        internal class GrayName : GrayColorSpace, IPdfName
        {
            private GrayName() { }

            /// <summary>
            /// Gets the instance of the colorspace wrapper.
            /// <para>So that unnecessary instances are not created for the aliases.</para>
            /// </summary>
            public static readonly GrayName Instance = new GrayName();

            /// <summary>
            /// Returns itself, so merged documents share the one instance.
            /// </summary>
            internal override IPdfObject CloneForMerge(MergeDocumentsData dData) => this;

            public override IPdfObject PdfObject
            {
                get => PdfName.Std.DeviceGray;
                internal set { }
            }
            PdfName IPdfName.Name => PdfName.Std.DeviceGray;
        }

        internal class GrayWrapper : GrayColorSpace
        {
            public GrayWrapper(IPdfObject xpdfObject)
            {
                m_xpdfObject = xpdfObject;
            }

            /// <summary>
            /// The merge copy holds a null object until PdfObject is set.
            /// </summary>
            private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData dData) => new GrayWrapper(null);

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

        public class GrayColor : ColorValue
        {
            public readonly float Gray;

            public GrayColor(float gray)
            {
                Gray = gray;
            }
            /// <summary>
            /// Writes the level on a fresh line, followed by g for fill or G for stroke.
            /// </summary>
            internal override void WriteContent(PdfWriter contentWriter, PageResources resources, bool isFill)
            {
                contentWriter.StartNewLine();
                WriteComponents(contentWriter);
                contentWriter.WriteOperator(isFill ? PdfOperators.g : PdfOperators.G);
            }
            internal override void WriteComponents(PdfWriter contentWriter)
            {
                contentWriter.WriteFloat(Gray, -1);
            }
            public override string ToString() => $"[{Gray.ToString()}] ({ColorSpace.ToString()})";

            public override bool IsSameColor(ColorValue another)//note: usually the "another" color has the same colorspace "this"
            {
                return another is GrayColor color && Gray == color.Gray;
            }

            /// <summary>
            /// Matches only a neutral colour whose byte equals Gray * 255 rounded with Math.Round,
            /// so 0.5 matches R = G = B = 128; alpha is not compared.
            /// </summary>
            public override bool MatchesColor(System.Drawing.Color another)
            {
                return another.R == another.G && another.R == another.B && another.R == Math.Round((Gray * 255));
            }

            public override bool Equals(object obj)
            {
                return obj is GrayColor anotherColor && Gray == anotherColor.Gray;
            }
            /// <summary>
            /// Truncates Gray * 255, so Black hashes to 0 and equal colours hash alike.
            /// </summary>
            public override int GetHashCode() => (int)(Gray * 255);

            public override bool TryGetColor(byte alpha, out System.Drawing.Color rawGray)
            {
                rawGray = System.Drawing.Color.FromArgb((int)GrayToArgb(Gray, alpha));
                return true;
            }

            public override ColorSpace ColorSpace => GrayName.Instance;

            public static readonly GrayColor Black = new GrayColor(0f);
        }
    }
}
