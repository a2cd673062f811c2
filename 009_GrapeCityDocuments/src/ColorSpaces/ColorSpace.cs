using System.Collections.Generic;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.ColorSpaces
{
    /// <summary>
    /// What colour operands are read with: the document and the resources that name the colour
    /// spaces and patterns of the content.
    /// </summary>
    internal sealed class PdfContext
    {
        public PdfContext(EldeRaDocument doc, PageResources resources)
        {
            Doc = doc;
            Resources = resources;
        }

        /// <summary>Gets the document of the content.</summary>
        public EldeRaDocument Doc { get; }

        /// <summary>Gets the resources of the content.</summary>
        public PageResources Resources { get; }
    }

    /// <summary>
    /// A colour space (PDF 1.7, 8.6): how many components a colour has, how its operands are read,
    /// how samples of images decode to colours, and its default colour. The device spaces are
    /// names, the others arrays.
    /// </summary>
    internal abstract class ColorSpace : PdfWrapperBase
    {
        private ColorDecoder m_Decoder;

        /// <summary>Gets the colour a colour space starts with when it is set (black, or all components 0).</summary>
        internal abstract ColorValue DefaultColor();

        /// <summary>
        /// Reads a colour from the operands of sc, scn or a device colour operator: the
        /// components stand before the last numberBeforeTops operands. Returns null when they do
        /// not fit the space.
        /// </summary>
        internal abstract ColorValue TryParseColor(IList<IPdfObject> pdfObjects, int numberBeforeTops, PdfContext localSpaces);

        /// <summary>Gets the number of components of a colour.</summary>
        internal abstract int ComponentCount { get; }

        /// <summary>Gets the number of components the space expects; -1 when it is not known.</summary>
        internal virtual int ExpectedComponentCount => ComponentCount;

        /// <summary>Gets the decoder of image samples of the space, made once.</summary>
        internal virtual ColorDecoder GetDecoder() => m_Decoder ??= CreateDecoder();

        /// <summary>Makes the decoder of image samples; null when the space has none.</summary>
        private protected virtual ColorDecoder CreateDecoder() => null;

        /// <summary>Gets the name of the space (its family name).</summary>
        public override string ToString()
        {
            var o = PdfObject;
            if (o is IPdfName name)
                return name.AsString();
            if (o is IPdfArray array && array.Count() > 0 && array.Get<IPdfName>(0, true) is IPdfName family)
                return family.AsString();
            return GetType().Name;
        }

        /// <summary>
        /// Turns the components of an image sample (each scaled to its decode range) into a
        /// colour.
        /// </summary>
        internal abstract class ColorDecoder
        {
            /// <summary>Gets the default decode ranges: a minimum and a maximum per component.</summary>
            internal abstract float[] GetDecodeRanges(int numComponents);

            /// <summary>Gets the colour of the components as 0xAARRGGBB; false when they make none.</summary>
            internal abstract bool TryDecodeToArgb(float[] floats, out uint color);
        }

        /// <summary>
        /// A colour in a colour space: its components, and how it is written as operands of the
        /// operators that set it.
        /// </summary>
        public abstract class ColorValue
        {
            /// <summary>Gets the colour space of the colour.</summary>
            public abstract ColorSpace ColorSpace { get; }

            /// <summary>Writes the operators that make this the fill (or stroking) colour.</summary>
            internal abstract void WriteContent(PdfWriter contentWriter, PageResources resources, bool isFill);

            /// <summary>Writes the components as operands.</summary>
            internal abstract void WriteComponents(PdfWriter contentWriter);

            /// <summary>Returns true when the other colour has the same space and components.</summary>
            public abstract bool IsSameColor(ColorValue another);

            /// <summary>Returns true when the colour shows as the given RGB colour.</summary>
            public abstract bool MatchesColor(System.Drawing.Color another);

            /// <summary>Gets the colour as RGB with an alpha; false when the space cannot give one.</summary>
            public abstract bool TryGetColor(byte alpha, out System.Drawing.Color color);
        }
    }
}
