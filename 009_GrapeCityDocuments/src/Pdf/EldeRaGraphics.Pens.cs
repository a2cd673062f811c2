using System.Collections.Generic;
using GrapeCity.Documents.Drawing;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>The shape of the ends of stroked lines in PDF (the J operator's values).</summary>
    public enum LineCapStyle
    {
        /// <summary>The stroke ends at the end point.</summary>
        Butt = 0,
        /// <summary>A half circle around the end point.</summary>
        Round = 1,
        /// <summary>A half square beyond the end point.</summary>
        Square = 2,
    }

    /// <summary>The shape of the corners of stroked lines in PDF (the j operator's values).</summary>
    public enum LineJoinStyle
    {
        /// <summary>The outer edges meet (up to the miter limit).</summary>
        Miter = 0,
        /// <summary>A circle around the corner.</summary>
        Round = 1,
        /// <summary>The corner is cut off.</summary>
        Bevel = 2,
    }

    public partial class EldeRaGraphics
    {
        /// <summary>
        /// The dash patterns of the pens' dash styles, in line widths (dash, gap, ...); null for a
        /// solid line or a custom pattern (the pen's own DashPattern).
        /// </summary>
        internal static readonly Dictionary<DashStyle, float[]> DashPatterns = new Dictionary<DashStyle, float[]>
        {
            { DashStyle.Solid, null },
            { DashStyle.Dash, new float[] { 3f, 1f } },
            { DashStyle.Dot, new float[] { 1f, 1f } },
            { DashStyle.DashDot, new float[] { 3f, 1f, 1f, 1f } },
            { DashStyle.DashDotDot, new float[] { 3f, 1f, 1f, 1f, 1f, 1f } },
            { DashStyle.Custom, null },
        };

        /// <summary>The PDF line cap of each pen line cap.</summary>
        internal static readonly Dictionary<PenLineCap, LineCapStyle> LineCaps = new Dictionary<PenLineCap, LineCapStyle>
        {
            { PenLineCap.Flat, LineCapStyle.Butt },
            { PenLineCap.Square, LineCapStyle.Square },
            { PenLineCap.Round, LineCapStyle.Round },
        };

        /// <summary>The PDF line join of each pen line join (a clipped miter is a miter with the limit).</summary>
        internal static readonly Dictionary<PenLineJoin, LineJoinStyle> LineJoins = new Dictionary<PenLineJoin, LineJoinStyle>
        {
            { PenLineJoin.Miter, LineJoinStyle.Miter },
            { PenLineJoin.MiterClipped, LineJoinStyle.Miter },
            { PenLineJoin.Bevel, LineJoinStyle.Bevel },
            { PenLineJoin.Round, LineJoinStyle.Round },
        };

        /// <summary>Gets or sets the document the graphics draws into (set by the page or form that makes it).</summary>
        internal EldeRaDocument Doc { get; set; }
    }
}
