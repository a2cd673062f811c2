/*
 * Turns the glyphs of a GlyphRun into PathBuilder figures or color fills, placing each glyph at a
 * pen position. The pen starts at zero and moves by scale times each GlyphAdvance: along x for
 * horizontal runs (leftward for right to left), or down y for vertical runs. glyf outlines go
 * through BuildSimpleContourPath and CFF or CFF2 charstrings through AddPathCommands. Any table a
 * builder needs is read from FontTables and, when still null, loaded on the spot with LoadTables
 * before the loop. The color-layer drawers share one PathBuilder that FillGlyphOutline clears,
 * converts to a path and fills for every glyph or layer. The AddContour* and AddGlyf* helpers
 * decode contour ranges into closed figures, each with its own mapping of source axes to output
 * axes.
 */
using GrapeCity.Documents.Drawing;
using System;
using System.Drawing;
using System.Numerics;
using System.Runtime.CompilerServices;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Jpeg2000;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Imaging
{
    public partial class BitmapRenderer
    {
        /// <summary>
        /// Adds one closed figure per entry in ranges, with x mirrored (originX minus the point X)
        /// and y as originY plus the point Y. The origin is multiplied by scale and rounded, and
        /// every coordinate is later multiplied by the reciprocal, so the origin snaps to a step of
        /// 1/scale while the points keep their fractions. The points must therefore be in the same
        /// scaled units as originX * scale. Note the parameter order (originX, originY, scale),
        /// which differs from the AddGlyf* helpers (scale, originX, originY).
        /// </summary>
        internal static void AddContourFlippedX(GlyphContours contours, PathBuilder builder, GlyfTable.ContourRange[] ranges, float originX, float originY, float scale)
        {
            originX *= scale;
            // Rounds half away from zero, since the cast truncates toward zero after the plus or
            // minus 0.5 shift: 41.2 becomes 41, 2.5 becomes 3 and -2.5 becomes -3.
            originX = (int)(originX >= 0 ? originX + 0.5f : originX - 0.5f);
            originY *= scale;
            originY = (int)(originY >= 0 ? originY + 0.5f : originY - 0.5f);
            // From here on scale holds the reciprocal, so each multiplication by scale below
            // divides by the original factor. For a factor of 4, a rounded origin of 41 and a
            // point X of 9 give x = (41 - 9) * 0.25 = 8.
            scale = 1f / scale;
            var flags = contours.cl_;
            var points = contours.ck_;
            // Each range gives inclusive indices czb and b into flags and points, and becomes
            // exactly one figure.
            for (int i = 0; i != ranges.Length; ++i)
            {
                var range = ranges[i];
                int first = range.czb;
                int last = range.b;
                float startX;
                float startY;
                // The start point is the first point when PixelBlender.a is true for it, else the
                // last point when it is true for that one, else the midpoint of the two. An end
                // used as the start is removed from the loop with first++ or last--, so it is not
                // emitted a second time.
                if (PixelBlender.a(flags, first))
                {
                    PointF firstPoint = points[first];
                    startX = originX - firstPoint.X;
                    startY = originY + firstPoint.Y;
                    first++;
                }
                else if (PixelBlender.a(flags, last))
                {
                    PointF lastPoint = points[last];
                    startX = originX - lastPoint.X;
                    startY = originY + lastPoint.Y;
                    last--;
                }
                else
                {
                    // Neither end qualifies, so the figure starts halfway between them and both
                    // ends stay in the loop. For example, first at (0, 0) and last at (10, 20)
                    // give a start of (5, 10) in source coordinates.
                    PointF firstPoint = points[first];
                    PointF lastPoint = points[last];
                    startX = originX - (firstPoint.X + lastPoint.X) * 0.5f;
                    startY = originY + (firstPoint.Y + lastPoint.Y) * 0.5f;
                }
                // The start is divided by the original scale only now, so it matches the way each
                // loop point is computed from the rounded origin.
                startX *= scale;
                startY *= scale;
                builder.BeginFigure(startX, startY);
                // Points for which PixelBlender.a is true end straight lines; all others act as
                // quadratic control points. Two control points in a row get a curve end at their
                // midpoint. A control point followed by a true point ends its curve at that point,
                // and j++ skips it. A control point in the last slot curves back to the start.
                // Trace with P0 and P1 false and P2 true: the start is P2 and last becomes 1. The
                // loop adds a curve via P0 to mid(P0, P1), then a curve via P1 back to P2.
                for (int j = first; j <= last; j++)
                {
                    PointF point = points[j];
                    float x = (originX - point.X) * scale;
                    float y = (originY + point.Y) * scale;
                    if (PixelBlender.a(flags, j))
                    {
                        builder.AddLine(x, y);
                    }
                    else if (j < last)
                    {
                        PointF nextPoint = points[j + 1];
                        float nextX = (originX - nextPoint.X) * scale;
                        float nextY = (originY + nextPoint.Y) * scale;
                        if (PixelBlender.a(flags, j + 1))
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF(nextX, nextY));
                            // The next point was used as this curve's end, so it is skipped here;
                            // otherwise a duplicate line to the same point would follow.
                            j++;
                        }
                        else
                        {
                            // The midpoint of two consecutive control points is both the end of
                            // this curve and the start of the next one.
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF((x + nextX) / 2, (y + nextY) / 2));
                        }
                    }
                    else
                    {
                        // Only a control point reaches this branch, at j == last, and its curve
                        // closes onto the start point computed above.
                        builder.AddQuadraticBezier(new PointF(x, y), new PointF(startX, startY));
                    }
                }

                // Passing true closes the figure, which supplies the straight closing edge when
                // the last emitted segment was a line.
                builder.EndFigure(true);
            }
        }
        /// <summary>
        /// Uses the same contour decoding as AddContourFlippedX, but reads flags from glyph.k and
        /// coordinates from glyph.h and glyph.l per index. It outputs x = originX - h * scale and y
        /// = originY + l * scale. There is no origin rounding and no reciprocal: scale multiplies
        /// the source values directly and the origin is used as given.
        /// </summary>
        internal static void AddGlyfFlippedX(GlyfTable.GlyfGlyph glyph, PathBuilder builder, GlyfTable.ContourRange[] ranges, float scale, float originX, float originY)
        {
            var flags = glyph.k;
            for (int i = 0; i != ranges.Length; ++i)
            {
                var range = ranges[i];
                int first = range.czb;
                int last = range.b;
                float startX;
                float startY;
                // Start selection, and the removal of the chosen end from the loop, follow the
                // same rules as in AddContourFlippedX.
                if (PixelBlender.a(flags, first))
                {
                    startX = originX - glyph.h(first) * scale;
                    startY = originY + glyph.l(first) * scale;
                    first++;
                }
                else if (PixelBlender.a(flags, last))
                {
                    startX = originX - glyph.h(last) * scale;
                    startY = originY + glyph.l(last) * scale;
                    last--;
                }
                else
                {
                    // Averaging happens after scaling: with h values of 0 and 10 and a scale of
                    // 0.5, startX is originX - 2.5.
                    startX = originX - (glyph.h(first) + glyph.h(last)) * scale / 2f;
                    startY = originY + (glyph.l(first) + glyph.l(last)) * scale / 2f;
                }
                builder.BeginFigure(startX, startY);
                for (int j = first; j <= last; j++)
                {
                    float x = originX - glyph.h(j) * scale;
                    float y = originY + glyph.l(j) * scale;
                    if (PixelBlender.a(flags, j))
                    {
                        builder.AddLine(x, y);
                    }
                    else if (j < last)
                    {
                        float nextX = originX - glyph.h(j + 1) * scale;
                        float nextY = originY + glyph.l(j + 1) * scale;
                        if (PixelBlender.a(flags, j + 1))
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF(nextX, nextY));
                            // Skips the point that just served as this curve's end.
                            j++;
                        }
                        else
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF((x + nextX) / 2, (y + nextY) / 2));
                        }
                    }
                    else
                    {
                        // A control point in the last slot curves back to the start point.
                        builder.AddQuadraticBezier(new PointF(x, y), new PointF(startX, startY));
                    }
                }

                builder.EndFigure(true);
            }
        }
        /// <summary>
        /// Works like AddContourFlippedX, including origin rounding and the reciprocal scale,
        /// except that the axes are swapped without mirroring: x is originX plus the point Y and y
        /// is originY plus the point X.
        /// </summary>
        internal static void AddContourTransposed(GlyphContours contours, PathBuilder builder, GlyfTable.ContourRange[] ranges, float originX, float originY, float scale)
        {
            originX *= scale;
            originX = (int)(originX >= 0 ? originX + 0.5f : originX - 0.5f);
            originY *= scale;
            originY = (int)(originY >= 0 ? originY + 0.5f : originY - 0.5f);
            scale = 1f / scale;
            var flags = contours.cl_;
            var points = contours.ck_;
            for (int i = 0; i != ranges.Length; ++i)
            {
                var range = ranges[i];
                int first = range.czb;
                int last = range.b;
                float startX;
                float startY;
                if (PixelBlender.a(flags, first))
                {
                    PointF firstPoint = points[first];
                    startX = originX + firstPoint.Y;
                    startY = originY + firstPoint.X;
                    first++;
                }
                else if (PixelBlender.a(flags, last))
                {
                    PointF lastPoint = points[last];
                    startX = originX + lastPoint.Y;
                    startY = originY + lastPoint.X;
                    last--;
                }
                else
                {
                    PointF firstPoint = points[first];
                    PointF lastPoint = points[last];
                    startX = originX + (firstPoint.Y + lastPoint.Y) * 0.5f;
                    startY = originY + (firstPoint.X + lastPoint.X) * 0.5f;
                }
                startX *= scale;
                startY *= scale;
                builder.BeginFigure(startX, startY);
                for (int j = first; j <= last; j++)
                {
                    PointF point = points[j];
                    // With origin (0, 0) and an original scale of 1, a point (3, 7) lands at (7,
                    // 3).
                    float x = (originX + point.Y) * scale;
                    float y = (originY + point.X) * scale;
                    if (PixelBlender.a(flags, j))
                    {
                        builder.AddLine(x, y);
                    }
                    else if (j < last)
                    {
                        PointF nextPoint = points[j + 1];
                        float nextX = (originX + nextPoint.Y) * scale;
                        float nextY = (originY + nextPoint.X) * scale;
                        if (PixelBlender.a(flags, j + 1))
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF(nextX, nextY));
                            // Skips the point consumed as this curve's end.
                            j++;
                        }
                        else
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF((x + nextX) / 2, (y + nextY) / 2));
                        }
                    }
                    else
                    {
                        // A trailing control point closes its curve onto the start point.
                        builder.AddQuadraticBezier(new PointF(x, y), new PointF(startX, startY));
                    }
                }

                builder.EndFigure(true);
            }
        }
        /// <summary>
        /// Is the glyf counterpart of AddContourTransposed. glyph.l values go into x and glyph.h
        /// values into y, both scaled and added to the origin without mirroring, which reverses the
        /// pairing used by AddGlyfFlippedX.
        /// </summary>
        internal static void AddGlyfTransposed(GlyfTable.GlyfGlyph glyph, PathBuilder builder, GlyfTable.ContourRange[] ranges, float scale, float originX, float originY)
        {
            var flags = glyph.k;
            for (int i = 0; i != ranges.Length; ++i)
            {
                var range = ranges[i];
                int first = range.czb;
                int last = range.b;
                float startX;
                float startY;
                if (PixelBlender.a(flags, first))
                {
                    startX = originX + glyph.l(first) * scale;
                    startY = originY + glyph.h(first) * scale;
                    first++;
                }
                else if (PixelBlender.a(flags, last))
                {
                    startX = originX + glyph.l(last) * scale;
                    startY = originY + glyph.h(last) * scale;
                    last--;
                }
                else
                {
                    // Uses the midpoint start when neither end qualifies, averaged after scaling
                    // as in AddGlyfFlippedX.
                    startX = originX + (glyph.l(first) + glyph.l(last)) * scale / 2f;
                    startY = originY + (glyph.h(first) + glyph.h(last)) * scale / 2f;
                }
                builder.BeginFigure(startX, startY);
                for (int j = first; j <= last; j++)
                {
                    float x = originX + glyph.l(j) * scale;
                    float y = originY + glyph.h(j) * scale;
                    if (PixelBlender.a(flags, j))
                    {
                        builder.AddLine(x, y);
                    }
                    else if (j < last)
                    {
                        float nextX = originX + glyph.l(j + 1) * scale;
                        float nextY = originY + glyph.h(j + 1) * scale;
                        if (PixelBlender.a(flags, j + 1))
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF(nextX, nextY));
                            // Skips the point consumed as this curve's end.
                            j++;
                        }
                        else
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF((x + nextX) / 2, (y + nextY) / 2));
                        }
                    }
                    else
                    {
                        builder.AddQuadraticBezier(new PointF(x, y), new PointF(startX, startY));
                    }
                }

                builder.EndFigure(true);
            }
        }
        /// <summary>
        /// Uses the same decoding and origin handling as AddContourFlippedX, but swaps both axes
        /// and negates both: x = originX - point.Y and y = originY - point.X, then divides by the
        /// original scale. With origin (0, 0) and a scale of 1, a point (3, 7) lands at (-7, -3).
        /// </summary>
        internal static void AddContourRotated(GlyphContours contours, PathBuilder builder, GlyfTable.ContourRange[] ranges, float originX, float originY, float scale)
        {
            originX *= scale;
            originX = (int)(originX >= 0 ? originX + 0.5f : originX - 0.5f);
            originY *= scale;
            originY = (int)(originY >= 0 ? originY + 0.5f : originY - 0.5f);
            scale = 1f / scale;
            var flags = contours.cl_;
            var points = contours.ck_;
            for (int i = 0; i != ranges.Length; ++i)
            {
                var range = ranges[i];
                int first = range.czb;
                int last = range.b;
                float startX;
                float startY;
                if (PixelBlender.a(flags, first))
                {
                    PointF firstPoint = points[first];
                    startX = originX - firstPoint.Y;
                    startY = originY - firstPoint.X;
                    first++;
                }
                else if (PixelBlender.a(flags, last))
                {
                    PointF lastPoint = points[last];
                    startX = originX - lastPoint.Y;
                    startY = originY - lastPoint.X;
                    last--;
                }
                else
                {
                    PointF firstPoint = points[first];
                    PointF lastPoint = points[last];
                    startX = originX - (firstPoint.Y + lastPoint.Y) * 0.5f;
                    startY = originY - (firstPoint.X + lastPoint.X) * 0.5f;
                }
                startX *= scale;
                startY *= scale;
                builder.BeginFigure(startX, startY);
                for (int j = first; j <= last; j++)
                {
                    PointF point = points[j];
                    // Both components are subtracted from the rounded origin before the division,
                    // so the snapping of the origin is kept in the output.
                    float x = (originX - point.Y) * scale;
                    float y = (originY - point.X) * scale;
                    if (PixelBlender.a(flags, j))
                    {
                        builder.AddLine(x, y);
                    }
                    else if (j < last)
                    {
                        PointF nextPoint = points[j + 1];
                        float nextX = (originX - nextPoint.Y) * scale;
                        float nextY = (originY - nextPoint.X) * scale;
                        if (PixelBlender.a(flags, j + 1))
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF(nextX, nextY));
                            j++;
                        }
                        else
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF((x + nextX) / 2, (y + nextY) / 2));
                        }
                    }
                    else
                    {
                        builder.AddQuadraticBezier(new PointF(x, y), new PointF(startX, startY));
                    }
                }
                // Closes the figure, adding the straight edge back to the start when needed.
                builder.EndFigure(true);
            }
        }
        /// <summary>
        /// Is the glyf counterpart of AddContourRotated: x = originX - l * scale and y = originY -
        /// h * scale, with flags from glyph.k and no rounding of the origin.
        /// </summary>
        internal static void AddGlyfRotated(GlyfTable.GlyfGlyph glyph, PathBuilder builder, GlyfTable.ContourRange[] ranges, float scale, float originX, float originY)
        {
            var flags = glyph.k;
            for (int i = 0; i != ranges.Length; ++i)
            {
                var range = ranges[i];
                int first = range.czb;
                int last = range.b;
                float startX;
                float startY;
                if (PixelBlender.a(flags, first))
                {
                    startX = originX - glyph.l(first) * scale;
                    startY = originY - glyph.h(first) * scale;
                    first++;
                }
                else if (PixelBlender.a(flags, last))
                {
                    startX = originX - glyph.l(last) * scale;
                    startY = originY - glyph.h(last) * scale;
                    last--;
                }
                else
                {
                    startX = originX - (glyph.l(first) + glyph.l(last)) * scale / 2f;
                    startY = originY - (glyph.h(first) + glyph.h(last)) * scale / 2f;
                }
                builder.BeginFigure(startX, startY);
                for (int j = first; j <= last; j++)
                {
                    float x = originX - glyph.l(j) * scale;
                    float y = originY - glyph.h(j) * scale;
                    // Uses the same line and curve rules as the other helpers, applied to the
                    // negated, swapped coordinates.
                    if (PixelBlender.a(flags, j))
                    {
                        builder.AddLine(x, y);
                    }
                    else if (j < last)
                    {
                        float nextX = originX - glyph.l(j + 1) * scale;
                        float nextY = originY - glyph.h(j + 1) * scale;
                        if (PixelBlender.a(flags, j + 1))
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF(nextX, nextY));
                            j++;
                        }
                        else
                        {
                            builder.AddQuadraticBezier(new PointF(x, y), new PointF((x + nextX) / 2, (y + nextY) / 2));
                        }
                    }
                    else
                    {
                        builder.AddQuadraticBezier(new PointF(x, y), new PointF(startX, startY));
                    }
                }

                builder.EndFigure(true);
            }
        }

        /// <summary>
        /// Collects every glyph of a horizontal run as glyf outlines into one new PathBuilder,
        /// sized by twice the glyph count. Each glyph is placed at the pen position plus its
        /// XPlacement, with y taken from its YPlacement.
        /// </summary>
        private static PathBuilder BuildGlyfPath(GlyphRun run, FontTables tables, float scale)
        {
            int noOfGlyphs = run.GlyphCount;
            var pathBuilder = new PathBuilder(noOfGlyphs << 1, false);
            var glyf = tables.cn;
            // The table is loaded on first use, and cn is read again after LoadTables because the
            // earlier read returned null.
            if (glyf == null)
            {
                tables.LoadTables(new[] { TableTag.GlyfDraw });
                glyf = tables.cn;
            }

            var glyphInfo = run.FirstGlyph;
            float advance = 0;
            bool rtl = run.RightToLeft;
            for (int i = 0; i < noOfGlyphs; ++i)
            {
                // x is the pen position before this glyph's advance is applied.
                float x = advance;
                float offsetX = scale * glyphInfo.XPlacement;
                // Left to right, the glyph sits at the current pen and the pen then moves right.
                // Right to left, the pen moves left by the advance, the glyph is shifted left by
                // scale times aa, and XPlacement is mirrored. Trace with scale 0.02, GlyphAdvance
                // 500, aa 500 and XPlacement 50: left to right gives 0 + 1 = 1 and an advance of
                // 10; right to left gives 0 - 10 - 1 = -11 and an advance of -10.
                if (!rtl)
                {
                    advance += scale * glyphInfo.GlyphAdvance;
                }
                else
                {
                    advance -= scale * glyphInfo.GlyphAdvance;
                    x -= scale * glyphInfo.aa;
                    offsetX = -offsetX;
                }
                // The pen has already moved, so a null glyph or an empty contour array still keeps
                // its space in the run.
                var glyph = glyf.b[glyphInfo.GlyphIndex];
                if (glyph != null)
                {
                    var array = glyph.b();
                    if (array.Length != 0)
                    {
                        // YPlacement enters with its sign reversed, so a positive placement
                        // produces a smaller y.
                        BuildSimpleContourPath(glyph, pathBuilder, array, scale, x + offsetX, -scale * glyphInfo.YPlacement);
                    }
                }
                glyphInfo = glyphInfo.NextGlyph;
            }
            return pathBuilder;
        }
        /// <summary>
        /// Builds glyf outlines for a vertical run. Glyphs stack along y, each at (YPlacement +
        /// topOrigin) * scale plus the advance so far. x holds XPlacement and, only for glyphs
        /// flagged EmulatedUpright, a leftward shift of half of ab. There is no right-to-left
        /// handling here.
        /// </summary>
        private static PathBuilder BuildGlyfVerticalPath(GlyphRun run, FontTables tables, float scale)
        {
            int noOfGlyphs = run.GlyphCount;
            var pathBuilder = new PathBuilder(noOfGlyphs << 1, false);
            var glyf = tables.cn;
            var vmtx = tables.cl;
            // When glyf must be loaded, vmtx is loaded with it. Otherwise vmtx is loaded alone,
            // only while it is null and tables.Font.cu is true, so vmtx can stay null.
            if (glyf == null)
            {
                tables.LoadTables(new[] { TableTag.GlyfDraw, TableTag.vmtx });
                glyf = tables.cn;
                vmtx = tables.cl;
            }
            else if (vmtx == null && tables.Font.cu)
            {
                tables.LoadTables(new[] { TableTag.vmtx });
                vmtx = tables.cl;
            }

            var glyphInfo = run.FirstGlyph;
            int uprightShift = 0;
            // tables.Font.db is the starting topOrigin and stays in use for every glyph while vmtx
            // is null. When vmtx exists, topOrigin is recomputed for each drawn glyph.
            int topOrigin = tables.Font.db;
            float advance = 0;
            for (int i = 0; i < noOfGlyphs; ++i)
            {
                // Integer division truncates toward zero: an ab of 1001 gives -500, which at scale
                // 0.01 moves the glyph 5 units left.
                if ((glyphInfo.Flags & GlyphFlags.EmulatedUpright) != 0)
                    uprightShift = -glyphInfo.ab / 2;
                else
                    uprightShift = 0;
                int glyphIndex = glyphInfo.GlyphIndex;
                var glyph = glyf.b[glyphIndex];
                if (glyph != null)
                {
                    var array = glyph.b();
                    if (array.Length != 0)
                    {
                        if (vmtx != null)
                        {
                            // Computed only for glyphs that have contours, because the others draw
                            // nothing.
                            topOrigin = vmtx.d(glyphIndex) + glyph.p;
                        }
                        // Trace with scale 0.01, XPlacement 0, uprightShift -500, YPlacement 0,
                        // topOrigin 880 and advance 12: the glyph origin is (-5, 20.8). Here
                        // YPlacement keeps its sign, unlike in BuildGlyfPath.
                        BuildSimpleContourPath(glyph, pathBuilder, array, scale, (glyphInfo.XPlacement + uprightShift) * scale, (glyphInfo.YPlacement + topOrigin) * scale + advance);
                    }
                }
                // The advance grows even for null or empty glyphs, so later glyphs keep their
                // places.
                advance += scale * glyphInfo.GlyphAdvance;
                glyphInfo = glyphInfo.NextGlyph;
            }
            return pathBuilder;
        }
        /// <summary>
        /// Draws a horizontal run one glyph at a time, with the same pen placement as
        /// BuildGlyfPath. A glyph that colr.c maps to a non-negative index has each of its layers
        /// filled in order with a palette color, so later layers paint over earlier ones. Any other
        /// glyph is filled as a single outline. pen is used only for glyphs without layers; layers
        /// are filled with a null pen.
        /// </summary>
        private void DrawColorLayers(GlyphRun run, FontTables tables, float scale, uint foreColor, CpalPalette palette, Matrix3x2 transform, Pen pen)
        {
            // One small builder is shared by every glyph and layer, and FillGlyphOutline clears it
            // before each use.
            var pathBuilder = new PathBuilder(16, false);
            var glyf = tables.cn;
            var colr = tables.bd;
            // Loading depends on colr alone: when it is null, glyf and COLR are loaded together
            // and both locals are refreshed.
            if (colr == null)
            {
                tables.LoadTables(new[] { TableTag.GlyfDraw, TableTag.COLR });
                glyf = tables.cn;
                colr = tables.bd;
            }
            var layers = colr.d;
            var colors = palette.Colors;
            int colorCount = colors.Length;
            var glyphInfo = run.FirstGlyph;
            float advance = 0;
            int noOfGlyphs = run.GlyphCount;
            bool rtl = run.RightToLeft;
            for (int i = 0; i < noOfGlyphs; ++i)
            {
                float penX = advance;
                float x = scale * glyphInfo.XPlacement;
                if (!rtl)
                {
                    advance += scale * glyphInfo.GlyphAdvance;
                }
                else
                {
                    advance -= scale * glyphInfo.GlyphAdvance;
                    penX -= scale * glyphInfo.aa;
                    x = -x;
                }
                x += penX;
                float y = -scale * glyphInfo.YPlacement;
                // A negative index sends the glyph down the plain path, filled with foreColor and
                // pen.
                int baseIndex = colr.c(glyphInfo.GlyphIndex);
                if (baseIndex < 0)
                {
                    FillGlyphOutline(glyf.b[glyphInfo.GlyphIndex], pathBuilder, scale, x, y, foreColor, transform, pen);
                }
                else
                {
                    // The layers drawn are the half-open index range from e to e + f; an f of 0
                    // draws nothing for this glyph.
                    var baseGlyph = colr.c[baseIndex];
                    int firstLayer = baseGlyph.e;
                    int endLayer = firstLayer + baseGlyph.f;
                    for (int j = firstLayer; j < endLayer; ++j)
                    {
                        var layer = layers[j];
                        int paletteIndex = layer.d;
                        uint color;
                        // In the COLR format, palette index 0xFFFF (65535) stands for the text
                        // foreground color, so foreColor is used.
                        if (paletteIndex == 65535)
                        {
                            color = foreColor;
                        }
                        else if (paletteIndex < colorCount)
                        {
                            color = colors[paletteIndex];
                        }
                        else
                        {
                            // An index past the palette aborts the whole call with an exception
                            // built from Strings.h, the index and the palette size. Anything
                            // already filled stays drawn. With 4 colors, index 4 throws and index
                            // 3 is the last valid one.
                            throw new Exception(string.Format(Strings.h, paletteIndex, colorCount));
                        }
                        // Each layer draws its own glyph, layer.c, at the base glyph's position.
                        FillGlyphOutline(glyf.b[layer.c], pathBuilder, scale, x, y, color, transform, null);
                    }
                }
                glyphInfo = glyphInfo.NextGlyph;
            }
        }
        /// <summary>
        /// Is the vertical counterpart of DrawColorLayers, with the placement of
        /// BuildGlyfVerticalPath. A glyph whose glyf entry is null is skipped before the color
        /// lookup, so it draws no layers even if colr has some for it. Its advance still counts.
        /// </summary>
        private void DrawVerticalColorLayers(GlyphRun run, FontTables tables, float scale, uint foreColor, CpalPalette palette, Matrix3x2 transform, Pen pen)
        {
            var pathBuilder = new PathBuilder(16, false);
            var glyf = tables.cn;
            var vmtx = tables.cl;
            var colr = tables.bd;
            // glyf, vmtx and COLR are loaded together when colr is null. Otherwise vmtx alone is
            // loaded while it is null and tables.Font.cu is true.
            if (colr == null)
            {
                tables.LoadTables(new[] { TableTag.GlyfDraw, TableTag.vmtx, TableTag.COLR });
                glyf = tables.cn;
                vmtx = tables.cl;
                colr = tables.bd;
            }
            else if (vmtx == null && tables.Font.cu)
            {
                tables.LoadTables(new[] { TableTag.vmtx });
                vmtx = tables.cl;
            }

            var layers = colr.d;
            var colors = palette.Colors;
            int colorCount = colors.Length;
            var glyphInfo = run.FirstGlyph;
            int uprightShift = 0;
            int topOrigin = tables.Font.db;
            float advance = 0;
            int total = run.GlyphCount;
            for (int i = 0; i < total; ++i)
            {
                if ((glyphInfo.Flags & GlyphFlags.EmulatedUpright) != 0)
                    uprightShift = -glyphInfo.ab / 2;
                else
                    uprightShift = 0;
                int glyphIndex = glyphInfo.GlyphIndex;
                var glyph = glyf.b[glyphIndex];
                if (glyph != null)
                {
                    if (vmtx != null)
                    {
                        // Computed whenever the glyph exists, even with no contours, because its
                        // layers may still draw.
                        topOrigin = vmtx.d(glyphIndex) + glyph.p;
                    }
                    // x and y are computed once and shared by the plain fill and every layer of
                    // this glyph.
                    var x = (glyphInfo.XPlacement + uprightShift) * scale;
                    var y = (glyphInfo.YPlacement + topOrigin) * scale + advance;
                    int baseIndex = colr.c(glyphIndex);
                    if (baseIndex < 0)
                    {
                        FillGlyphOutline(glyph, pathBuilder, scale, x, y, foreColor, transform, pen);
                    }
                    else
                    {
                        var baseGlyph = colr.c[baseIndex];
                        int firstLayer = baseGlyph.e;
                        int endLayer = firstLayer + baseGlyph.f;
                        for (int j = firstLayer; j < endLayer; ++j)
                        {
                            var layer = layers[j];
                            int paletteIndex = layer.d;
                            uint color;
                            if (paletteIndex == 65535)
                            {
                                color = foreColor;
                            }
                            else
                            {
                                // Uses the same palette bound as DrawColorLayers, written as a
                                // guard before the lookup.
                                if (paletteIndex >= colorCount)
                                {
                                    throw new Exception(string.Format(Strings.h, paletteIndex, colorCount));
                                }
                                color = colors[paletteIndex];
                            }
                            FillGlyphOutline(glyf.b[layer.c], pathBuilder, scale, x, y, color, transform, null);
                        }
                    }
                }
                // Advances the pen for every glyph, including skipped ones.
                advance += scale * glyphInfo.GlyphAdvance;
                glyphInfo = glyphInfo.NextGlyph;
            }
        }

        /// <summary>
        /// Renders one glyph outline at (x, y) in one color. A null glyph draws nothing. A glyph
        /// with no contours still produces a path from the cleared builder, which is passed to the
        /// fill. The path uses the nonzero winding rule, so contours that overlap in the same
        /// direction stay filled, and transform is applied during conversion.
        /// </summary>
        private void FillGlyphOutline(GlyfTable.GlyfGlyph glyph,
            PathBuilder builder, float scale, float x, float y,
            uint color, Matrix3x2 transform, Pen pen)
        {
            if (glyph != null)
            {
                // The builder is shared, so it is emptied first; otherwise earlier glyphs or
                // layers would be filled again.
                builder.Clear();
                var array = glyph.b();
                if (array.Length != 0)
                {
                    BuildSimpleContourPath(glyph, builder, array, scale, x, y);
                }

                var gp = builder.ToPath(FillMode.Winding, transform);
                if (pen == null)
                {
                    FillPath(gp, color);
                }
                else
                {
                    // With a pen, the fill covers the pen-widened outline united with the outline
                    // itself, all in one color. This thickens the glyph by the pen instead of
                    // drawing a separate stroke.
                    var region = new Region(gp.Widen(pen), false);
                    region.CombineWithPath(gp, RegionCombineMode.Union, false);
                    FillRegion(region, color);
                }
            }
        }

        /// <summary>
        /// Is the horizontal counterpart of BuildGlyfPath for CFF or CFF2 outlines. Each glyph's
        /// PathCommand array goes to AddPathCommands with the same pen position and placement. CFF2
        /// is used whenever its table is present or gets loaded here; otherwise glyphs come from
        /// cff.CharStrings.
        /// </summary>
        private static PathBuilder BuildCffPath(GlyphRun run, FontTables tables, float scale)
        {
            int noOfGlyphs = run.GlyphCount;
            var pathBuilder = new PathBuilder(noOfGlyphs << 1, false);
            CffTable cff = tables.bb;
            var cff2 = tables.bc;
            // CFF2 is loaded when the font reports HasCFF2 and the table is not yet present. CFF
            // is loaded only when that branch is not taken and cff is null.
            if (cff2 == null && tables.Font.HasCFF2)
            {
                tables.LoadTables(new[] { TableTag.CFF2 });
                cff2 = tables.bc;
            }
            else if (cff == null)
            {
                tables.LoadTables(new[] { TableTag.CFF });
                cff = tables.bb;
            }

            var glyphInfo = run.FirstGlyph;
            float advance = 0;
            bool rtl = run.RightToLeft;
            for (int i = 0; i < noOfGlyphs; ++i)
            {
                PathCommand[] array = null;
                if (cff2 != null)
                {
                    // A null CFF2 glyph leaves array null and adds nothing, while its advance
                    // still moves the pen.
                    var glyph = cff2.q[glyphInfo.GlyphIndex];
                    if (glyph != null)
                    {
                        array = glyph.a(cff2);
                    }
                }
                else
                {
                    array = cff.CharStrings[glyphInfo.GlyphIndex].b(cff);
                }

                float x = advance;
                float offsetX = scale * glyphInfo.XPlacement;
                if (!rtl)
                {
                    advance += scale * glyphInfo.GlyphAdvance;
                }
                else
                {
                    advance -= scale * glyphInfo.GlyphAdvance;
                    x -= scale * glyphInfo.aa;
                    offsetX = -offsetX;
                }
                if (array != null)
                {
                    // YPlacement is reversed in sign here as well, matching the glyf horizontal
                    // builder.
                    AddPathCommands(array, pathBuilder, scale, x + offsetX, -scale * glyphInfo.YPlacement);
                }
                glyphInfo = glyphInfo.NextGlyph;
            }
            return pathBuilder;
        }
        /// <summary>
        /// Is the vertical counterpart of BuildCffPath. The top origin starts from the outline
        /// (glyph.p for CFF2, YMax for CFF). VORG replaces it when present; otherwise vmtx.d is
        /// added when vmtx is present; otherwise tables.Font.db replaces it.
        /// </summary>
        private static PathBuilder BuildCffVerticalPath(GlyphRun run, FontTables tables, float scale)
        {
            int noOfGlyphs = run.GlyphCount;
            var pathBuilder = new PathBuilder(noOfGlyphs << 1, false);
            var cff = tables.bb;
            var cff2 = tables.bc;
            var vorg = tables.br;
            var vmtx = tables.cl;
            // Loading the outline table also loads VORG and vmtx. Otherwise each is loaded alone
            // while null: VORG when tables.Font.cv is true, vmtx when tables.Font.cu is true.
            if (cff2 == null && tables.Font.HasCFF2)
            {
                tables.LoadTables(new[] { TableTag.CFF2, TableTag.VORG, TableTag.vmtx });
                cff2 = tables.bc;
                vorg = tables.br;
                vmtx = tables.cl;
            }
            else if (cff == null)
            {
                tables.LoadTables(new[] { TableTag.CFF, TableTag.VORG, TableTag.vmtx });
                cff = tables.bb;
                vorg = tables.br;
                vmtx = tables.cl;
            }
            else
            {
                if (vorg == null && tables.Font.cv)
                {
                    tables.LoadTables(new[] { TableTag.VORG });
                    vorg = tables.br;
                }
                if (vmtx == null && tables.Font.cu)
                {
                    tables.LoadTables(new[] { TableTag.vmtx });
                    vmtx = tables.cl;
                }
            }
            var glyphInfo = run.FirstGlyph;
            int uprightShift = 0;
            float advance = 0;
            for (int i = 0; i < noOfGlyphs; ++i)
            {
                if ((glyphInfo.Flags & GlyphFlags.EmulatedUpright) != 0)
                    uprightShift = -glyphInfo.ab / 2;
                else
                    uprightShift = 0;

                ushort glyphIndex = glyphInfo.GlyphIndex;
                PathCommand[] array = null;
                float top = 0;
                if (cff2 != null)
                {
                    var glyph = cff2.q[glyphIndex];
                    if (glyph != null)
                    {
                        array = glyph.a(cff2);
                        top = glyph.p;
                    }
                }
                else
                {
                    var charString = cff.CharStrings[glyphIndex];
                    array = charString.b(cff);
                    top = charString.YMax;
                }
                // Trace with a YMax of 800, no VORG and vmtx.d returning 80: top is 880, so at
                // scale 0.01 y = (YPlacement + 880) * 0.01 + advance. With VORG present, YMax
                // plays no part.
                if (vorg != null)
                {
                    top = vorg.b(glyphIndex);
                }
                else if (vmtx != null)
                {
                    top += vmtx.d(glyphIndex);
                }
                else
                {
                    top = tables.Font.db;
                }
                if (array != null)
                {
                    // Placement matches BuildGlyfVerticalPath, so glyf and CFF vertical runs line
                    // up.
                    AddPathCommands(array, pathBuilder, scale, (glyphInfo.XPlacement + uprightShift) * scale, (glyphInfo.YPlacement + top) * scale + advance);
                }
                advance += scale * glyphInfo.GlyphAdvance;
                glyphInfo = glyphInfo.NextGlyph;
            }
            return pathBuilder;
        }
        /// <summary>
        /// Builds one open horizontal segment per non-null glyph of a vertical run, ab * scale long
        /// and starting half of ab to the left of the XPlacement. Its y is the glyph's top origin
        /// (as in BuildGlyfVerticalPath) minus offset. Glyphs with no contours still get a segment,
        /// because only null is checked.
        /// </summary>
        private static PathBuilder BuildUprightLinePath(GlyphRun run, FontTables tables, float scale, float offset)
        {
            int noOfGlyphs = run.GlyphCount;
            var pathBuilder = new PathBuilder(noOfGlyphs << 1, false);
            var glyf = tables.cn;
            var vmtx = tables.cl;
            if (glyf == null)
            {
                tables.LoadTables(new[] { TableTag.GlyfDraw, TableTag.vmtx });
                glyf = tables.cn;
                vmtx = tables.cl;
            }
            else if (vmtx == null && tables.Font.cu)
            {
                tables.LoadTables(new[] { TableTag.vmtx });
                vmtx = tables.cl;
            }

            var glyphInfo = run.FirstGlyph;
            int topOrigin = tables.Font.db;
            float advance = 0;
            int noOfGlyphs2 = run.GlyphCount;
            for (int i = 0; i < noOfGlyphs2; ++i)
            {
                // The half-width shift applies to every glyph here, not just EmulatedUpright ones.
                // Trace with ab 1000, scale 0.01 and XPlacement 0: the segment runs from x = -5 to
                // 5.
                int advanceWidth = glyphInfo.ab;
                int shiftX = -advanceWidth / 2;
                int glyphIndex = glyphInfo.GlyphIndex;
                var glyph = glyf.b[glyphIndex];
                if (glyph != null)
                {
                    if (vmtx != null)
                    {
                        topOrigin = vmtx.d(glyphIndex) + glyph.p;
                    }
                    float x = (glyphInfo.XPlacement + shiftX) * scale;
                    // offset is subtracted after scaling, so it is in output units and moves the
                    // segment toward smaller y.
                    float y = (glyphInfo.YPlacement + topOrigin) * scale + advance - offset;
                    pathBuilder.BeginFigure(x, y);
                    pathBuilder.AddLine(advanceWidth * scale + x, y);
                    // Passing false leaves the figure open, so it stays a single segment with no
                    // closing edge.
                    pathBuilder.EndFigure(false);
                }
                // The pen moves down even for null glyphs, which get no segment.
                advance += scale * glyphInfo.GlyphAdvance;
                glyphInfo = glyphInfo.NextGlyph;
            }
            return pathBuilder;
        }
    }
}
