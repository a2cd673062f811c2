using System.Drawing;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Wrappers
{
    public partial class PdfArrayWrapper
    {
        /// <summary>
        /// An uncoloured tiling pattern set as the colour ([/Pattern base] space): the pattern's
        /// name and the colour of the underlying space it is painted with.
        /// </summary>
        internal sealed class TilePaint : PatternColorSpace.NamedPatternPaint
        {
            /// <summary>The colour the tiles are painted with.</summary>
            internal readonly ColorSpace2.PatternPaint UnderlyingColor;

            internal TilePaint(ColorSpace2 space, PdfName patternName, IPdfObject pattern, ColorSpace2.PatternPaint underlying)
                : base(space, underlying.Components, patternName, pattern)
            {
                UnderlyingColor = underlying;
            }

            /// <summary>The colour of the pattern is the underlying colour.</summary>
            internal override bool TryGetColor(int alpha, out Color color) => UnderlyingColor.TryGetColor(alpha, out color);
        }
    }
}
