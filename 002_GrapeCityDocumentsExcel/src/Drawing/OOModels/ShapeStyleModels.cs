// The shapes name the font collection index (major, minor, none) FontCollectionIndex; the chart
// model names it SurfaceSeriesModel (in OOModels).
global using FontCollectionIndex = GrapeCity.Documents.Excel.Drawing.OOModels.SurfaceSeriesModel;
// The a:ln colour choice of the shape style state (afk scrgbClr ... afp prstClr) is the colour
// entry of the shape JSON reader (ColorEntry, the same six choices under the same letters).
global using OutlineColorChoice = GrapeCity.Documents.Excel.ColorEntry;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>
    /// The style of a shape (a:style): the theme line (e, lnRef), fill (f, fillRef) and effect
    /// (g, effectRef) it takes, each an index into the theme's style matrix with a colour, and the
    /// theme font with its colour (h, fontRef).
    /// </summary>
    internal class ShapeStyle2
    {
        /// <summary>lnRef</summary>
        public ColorReference2 e;
        /// <summary>fillRef</summary>
        public ColorReference2 f;
        /// <summary>effectRef</summary>
        public ColorReference2 g;
        /// <summary>fontRef</summary>
        public FontReference h;

        /// <summary>A copy with its own references.</summary>
        public ShapeStyle2 a()
        {
            ShapeStyle2 copy = (ShapeStyle2)this.MemberwiseClone();
            copy.e = this.e?.Clone();
            copy.f = this.f?.Clone();
            copy.g = this.g?.Clone();
            copy.h = this.h?.Clone();
            return copy;
        }
    }

    /// <summary>
    /// A reference to the theme's style matrix (a:lnRef, a:fillRef, a:effectRef): the index (c; 0
    /// no style, 1-999 the fill/line/effect styles, 1001 and up the background fills) and the colour
    /// that stands in for phClr (d).
    /// </summary>
    internal class ColorReference2
    {
        /// <summary>idx</summary>
        public uint c;
        /// <summary>the colour</summary>
        public OutlineColorChoice d;

        public ColorReference2 Clone()
        {
            return (ColorReference2)this.MemberwiseClone();
        }
    }

    /// <summary>A reference to a theme font (a:fontRef): major, minor or none (t) and its colour (s).</summary>
    internal partial class FontReference
    {
        /// <summary>idx</summary>
        public SurfaceSeriesModel t = SurfaceSeriesModel.none;
        /// <summary>the colour</summary>
        public OutlineColorChoice s;

        public SurfaceSeriesModel Index { get { return this.t; } set { this.t = value; } }

        /// <summary>The colour as a scheme colour: the choice s holding it (null when s holds none).</summary>
        public SchemeColor Color
        {
            get { return this.s?.SchemeColor; }
            set { this.s = value == null ? null : new OutlineColorChoice { SchemeColor = value }; }
        }

        public FontReference Clone()
        {
            return (FontReference)this.MemberwiseClone();
        }
    }
}
