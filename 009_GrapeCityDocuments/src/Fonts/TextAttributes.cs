/*
 * Holds the text state shared by the glyphs of a line, namely the font, the scales, the rendering
 * mode and the stroke and fill paints, and exposes it through ITextAttrs. MatchesWithin decides
 * whether two states count as the same. The font must be the same object and the mode equal, the
 * scales must agree within a relative tolerance, and only the colours that the mode paints are
 * compared. Colours are obtained by asking each paint to resolve its stored byte value.
 */
using System;
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.TextMap;

namespace GrapeCity.Documents.Fonts
{
    internal class TextAttributes : ITextAttrs
    {
        public GrapeCity.Documents.Pdf.Text.Font Font;
        public float HorizontalScale;
        public float VerticalScale;
        public TextRenderingMode RenderingMode;
        public ColorSpace2.PatternPaint StrokeColorSpace;//StrokeColor
        public byte StrokeColorValue;

        public ColorSpace2.PatternPaint NonstrokeColorSpace;//NonstrokeColor
        public byte NonstrokeColorValue;

        /// <summary>
        /// The scale check is relative to the smaller scale: with tolerance 0.05, scales 10 and
        /// 10.4 match (0.4 ≤ 0.5) but 10 and 10.6 do not.
        /// </summary>
        public bool MatchesWithin(TextAttributes other, float tolerance)
        {
            if (!ReferenceEquals(this.Font, other.Font)) { return false; }
            if (this.RenderingMode != other.RenderingMode) { return false; }
            if (Math.Abs(this.HorizontalScale - other.HorizontalScale) > tolerance * Math.Min(this.HorizontalScale, other.HorizontalScale)) { return false; }
            if (Math.Abs(this.VerticalScale - other.VerticalScale) > tolerance * Math.Min(this.VerticalScale, other.VerticalScale)) { return false; }
            if (this.RenderingMode == TextRenderingMode.Fill ||
                this.RenderingMode == TextRenderingMode.FillClip ||
                this.RenderingMode == TextRenderingMode.FillStroke ||
                this.RenderingMode == TextRenderingMode.FillStrokeClip)
            {
                // The fill colour matters only for modes that fill, and a stroke-only mode ignores
                // it; fill-and-stroke modes check both colours.
                if (this.NonstrokeColorValue != other.NonstrokeColorValue) { return false; }
                if (!this.NonstrokeColorSpace.Equals(other.NonstrokeColorSpace)) { return false; }
            }
            if (this.RenderingMode == TextRenderingMode.Stroke ||
                this.RenderingMode == TextRenderingMode.StrokeClip ||
                this.RenderingMode == TextRenderingMode.FillStroke ||
                this.RenderingMode == TextRenderingMode.FillStrokeClip)
            {
                if (this.StrokeColorValue != other.StrokeColorValue) { return false; }
                if (!this.StrokeColorSpace.Equals(other.StrokeColorSpace)) { return false; }
            }
            return true;
        }

        GrapeCity.Documents.Pdf.Text.Font ITextAttrs.Font
        {
            get
            {
                return Font;
            }
        }

        /// <summary>
        /// The smaller of the two scales; e.g. 12 horizontal and 10 vertical report 10.
        /// </summary>
        public float FontSize => Math.Min(HorizontalScale, VerticalScale);

        float ITextAttrs.FontSize
        {
            get
            {
                return FontSize;
            }
        }

        TextRenderingMode ITextAttrs.RenderingMode
        {
            get
            {
                return RenderingMode;
            }
        }

        Color? ITextAttrs.StrokeColor
        {
            get
            {
                // Null when the paint cannot turn the stored value into a colour.
                if (StrokeColorSpace.TryGetColor(StrokeColorValue, out var color)) { return color; }
                return null;
            }
        }
        Color? ITextAttrs.NonstrokeColor
        {
            get
            {
                if (NonstrokeColorSpace.TryGetColor(NonstrokeColorValue, out var color)) { return color; }
                return null;
            }
        }
    }
}
