/*
 * Turns runs of glyph indexes from glyf-table outlines, CFF or CFF2 charstrings and Type1 fonts
 * into fill paths, and draws them on a GcGraphics in one color. The BuildGlyphsPath and
 * BuildVertGlyphsPath overloads lay glyphs out along one axis by summing their advances, scale
 * outline units, and feed the points to RenderQuadGlyph, RenderHintedGlyph or RenderCubicPath.
 * DrawGlyphs and DrawVertGlyphs take one of two routes. They fill one combined path from
 * CreateGlyphsPath or CreateVertGlyphsPath, or, when the graphics has a glyph path cache, they
 * fill cached one-glyph paths with a per-glyph offset. Each draw puts a y-flip ahead of the
 * caller's matrix and passes the value read from g.h() back to g.i when done.
 */
using GrapeCity.Documents.Jpeg2000;
using GrapeCity.Documents.Text;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Numerics;
using Font = GrapeCity.Documents.Text.Font;

// ReSharper disable once CheckNamespace
namespace GrapeCity.Documents.Drawing
{
    /// <summary />
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class GlyphsRenderer
    {
        #region glyph outlines

        /// <summary>
        /// Adds one closed figure per contour range. Point values from the glyph's h and l are
        /// multiplied by scale and placed relative to (tx, ty), with y subtracted from ty. Points
        /// that pass FlagUtil.g end straight lines. Other points act as quadratic control points,
        /// and between two consecutive control points the curve ends at their midpoint. Example: P0
        /// (flagged), P1, P2 and P3 (flagged) start at P0, curve through P1 to the midpoint of P1
        /// and P2, then curve through P2 to P3.
        /// </summary>
        static void RenderQuadGlyph(GlyfGlyph glyph, IPath path, ContourRange[] contours, float scale, float tx, float ty)
        {
            var flags = glyph.k;
            for (var c = 0; c < contours.Length; c++)
            {
                var contour = contours[c];
                // first and last are inclusive bounds, since the loop below runs while k <= last.
                var first = contour.czb;
                var last = contour.b;
                float sx, sy;
                // The figure starts on a flagged point or on an implied midpoint. A flagged first
                // point is consumed here. Otherwise a flagged last point is used and dropped from
                // the loop, so the final control point curves back to it.
                if (FlagUtil.g(flags, first))
                {
                    sx = tx + (glyph.h(first) * scale);
                    sy = ty - (glyph.l(first) * scale);
                    first++;
                }
                else if (FlagUtil.g(flags, last))
                {
                    sx = tx + (glyph.h(last) * scale);
                    sy = ty - (glyph.l(last) * scale);
                    last--;
                }
                else
                {
                    // Both ends are control points, so the start is their midpoint: first at (0,
                    // 0), last at (10, 20) and scale 1 begin the figure at (tx + 5, ty - 10).
                    sx = tx + ((glyph.h(first) + glyph.h(last)) * scale / 2);
                    sy = ty - ((glyph.l(first) + glyph.l(last)) * scale / 2);
                }

                path.BeginFigure(new PointF(sx, sy));
                for (var k = first; k <= last; k++)
                {
                    var px = tx + (glyph.h(k) * scale);
                    var py = ty - (glyph.l(k) * scale);
                    if (FlagUtil.g(flags, k))
                    {
                        path.AddLine(new PointF(px, py));
                    }
                    else
                    {
                        // A control point takes its end from the next point. A flagged next point
                        // is used directly and k++ then skips it; otherwise the curve ends at the
                        // midpoint of the two control points.
                        if (k < last)
                        {
                            var qx = tx + (glyph.h(k + 1) * scale);
                            var qy = ty - (glyph.l(k + 1) * scale);
                            if (FlagUtil.g(flags, k + 1))
                            {
                                path.AddQuadraticBezier(new PointF(px, py), new PointF(qx, qy));
                                k++;
                            }
                            else
                            {
                                path.AddQuadraticBezier(new PointF(px, py), new PointF((px + qx) / 2, (py + qy) / 2));
                            }
                        }
                        else
                        {
                            // The contour's last point is a control point, so the curve wraps back
                            // to the figure start.
                            path.AddQuadraticBezier(new PointF(px, py), new PointF(sx, sy));
                        }
                    }
                }

                path.EndFigure(FigureEnd.Closed);
            }
        }

        /// <summary>
        /// Replays path commands into path, mapping each point to (x * xScale + tx, y * yScale +
        /// ty); any command other than cubic, line or move is ignored. A negative yScale, as
        /// BuildGlyphsPath passes for a Font's CFF outlines, flips y the way RenderQuadGlyph does.
        /// Example: xScale 0.001, yScale -0.001, tx 10 and ty 0 map (500, 700) to (10.5, -0.7).
        /// </summary>
        static void RenderCubicPath(PathCommand[] commands, IPath path, float xScale, float yScale, float tx, float ty)
        {
            for (var i = 0; i < commands.Length; i++)
            {
                var command = commands[i];
                if (command is CubicCurveCommand curve)
                {
                    // The third point uses c and d, the same fields that line and move commands
                    // take their point from.
                    path.AddBezier(
                        new PointF((curve.a * xScale) + tx, (curve.b * yScale) + ty),
                        new PointF((curve.g * xScale) + tx, (curve.h * yScale) + ty),
                        new PointF((curve.c * xScale) + tx, (curve.d * yScale) + ty));
                }
                else if (command is LineCommand)
                {
                    path.AddLine(new PointF((command.c * xScale) + tx, (command.d * yScale) + ty));
                }
                else if (command is MoveCommand)
                {
                    // A move starts a new figure. A started figure that has segments is closed,
                    // while one with none is cancelled, so no empty figure is left behind.
                    if (path.FigureStarted)
                    {
                        if (path.FigureHasSegments)
                        {
                            path.EndFigure(FigureEnd.Closed);
                        }
                        else
                        {
                            path.CancelFigure();
                        }
                    }

                    path.BeginFigure(new PointF((command.c * xScale) + tx, (command.d * yScale) + ty));
                }
            }

            // The last figure gets the same treatment, since no move follows it.
            if (path.FigureStarted)
            {
                if (path.FigureHasSegments)
                    path.EndFigure(FigureEnd.Closed);
                else
                    path.CancelFigure();
            }
        }

        #endregion glyph outlines

        #region Hinted

        /// <summary>
        /// Lays out a horizontal run for the hinting route, placing each glyph at the running
        /// advance with a y origin of 0. When glyph.q is empty, the glyph is drawn from its raw
        /// outline scaled by 1/UnitsPerEm. Otherwise it is passed with contours to GcGraphics.av
        /// and then drawn by RenderHintedGlyph from the contours object.
        /// </summary>
        static void BuildHintedGlyphsPath(IPath path, GlyphContours contours, FontTables fontTables, ushort[] glyphs,
            float[] glyphAdvances, int length)
        {
            var glyfTable = fontTables.cn;
            var unitsToEm = 1f / fontTables.Font.UnitsPerEm;

            var advance = 0f;
            for (var x = 0; x < length; x++)
            {
                int index = glyphs[x];
                // A null entry, or a glyph with no contour ranges, draws nothing but still moves
                // the pen.
                var glyph = glyfTable.b[index];
                if (glyph != null)
                {
                    var ranges = glyph.b();
                    if (ranges.Length > 0)
                    {
                        // The contours object is shared by every glyph in the run, so each hinted
                        // glyph is drawn right after GcGraphics.av fills it and before the next
                        // glyph reuses it.
                        if (glyph.q.Length == 0)
                        {
                            RenderQuadGlyph(glyph, path, ranges, unitsToEm, advance, 0);
                        }
                        else
                        {
                            GcGraphics.av(glyph, fontTables, index, contours, ranges);
                            RenderHintedGlyph(contours, path, ranges, advance, 0);
                        }
                    }
                }

                // Advances are added unscaled after each glyph, so glyph n sits at the sum of the
                // first n advances: advances of 0.5 and 0.6 put the third glyph at 1.1.
                advance += glyphAdvances[x];
            }
        }

        /// <summary>
        /// Vertical variant: each glyph is offset by (-glyphVx[x], advance + glyphVy[x]), so the
        /// running advance moves glyphs along y. All four arrays are read at every index below
        /// length.
        /// </summary>
        static void BuildHintedGlyphsPath(IPath path, GlyphContours contours, FontTables fontTables, ushort[] glyphs,
            float[] glyphAdvances, float[] glyphVx, float[] glyphVy, int length)
        {
            var glyfTable = fontTables.cn;
            var unitsToEm = 1f / fontTables.Font.UnitsPerEm;

            var advance = 0f;
            for (var x = 0; x < length; x++)
            {
                int index = glyphs[x];
                var glyph = glyfTable.b[index];
                if (glyph != null)
                {
                    var ranges = glyph.b();
                    if (ranges.Length > 0)
                    {
                        if (glyph.q.Length == 0)
                        {
                            RenderQuadGlyph(glyph, path, ranges, unitsToEm, -glyphVx[x], advance + glyphVy[x]);
                        }
                        else
                        {
                            GcGraphics.av(glyph, fontTables, index, contours, ranges);
                            RenderHintedGlyph(contours, path, ranges, -glyphVx[x], advance + glyphVy[x]);
                        }
                    }
                }

                advance += glyphAdvances[x];
            }
        }

        /// <summary>
        /// Follows RenderQuadGlyph's figure rules, but points come from contours.ck_ and flags from
        /// contours.cl_. Every coordinate is multiplied by a fixed 0.01 instead of a per-em scale:
        /// a point at (1250, -300) with tx 2 and ty 0 lands at (14.5, 3).
        /// </summary>
        static void RenderHintedGlyph(GlyphContours contours, IPath path, ContourRange[] ranges, float tx, float ty)
        {
            var flags = contours.cl_;
            var points = contours.ck_;
            for (var c = 0; c < ranges.Length; c++)
            {
                var range = ranges[c];
                var first = range.czb;
                var last = range.b;
                float sx, sy;
                if (FlagUtil.g(flags, first))
                {
                    var pt = points[first];
                    sx = tx + pt.X * 0.01f;
                    sy = ty - pt.Y * 0.01f;
                    first++;
                }
                else if (FlagUtil.g(flags, last))
                {
                    var pt = points[last];
                    sx = tx + pt.X * 0.01f;
                    sy = ty - pt.Y * 0.01f;
                    last--;
                }
                else
                {
                    var p0 = points[first];
                    var p1 = points[last];
                    // The midpoint start is the sum of both points times 0.01, then halved.
                    sx = tx + (p0.X + p1.X) * 0.01f * 0.5f;
                    sy = ty - (p0.Y + p1.Y) * 0.01f * 0.5f;
                }

                path.BeginFigure(new PointF(sx, sy));
                for (var k = first; k <= last; k++)
                {
                    var pt = points[k];
                    var px = tx + pt.X * 0.01f;
                    var py = ty - pt.Y * 0.01f;
                    if (FlagUtil.g(flags, k))
                    {
                        path.AddLine(new PointF(px, py));
                    }
                    else
                    {
                        if (k < last)
                        {
                            var next = points[k + 1];
                            var qx = tx + next.X * 0.01f;
                            var qy = ty - next.Y * 0.01f;
                            if (FlagUtil.g(flags, k + 1))
                            {
                                path.AddQuadraticBezier(new PointF(px, py), new PointF(qx, qy));
                                k++;
                            }
                            else
                            {
                                path.AddQuadraticBezier(new PointF(px, py), new PointF((px + qx) / 2, (py + qy) / 2));
                            }
                        }
                        else
                        {
                            path.AddQuadraticBezier(new PointF(px, py), new PointF(sx, sy));
                        }
                    }
                }

                path.EndFigure(FigureEnd.Closed);
            }
        }

        #endregion Hinted

        #region renderer

        #region api

        /// <summary>
        /// </summary>    
        public static void DrawGlyphs(GcGraphics g, Font font, ushort[] glyphs,
            float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            // The value read from g.h() is passed back to g.i at the end, after the fill steps
            // have given g.i their own matrices.
            var original = g.h();
            // matrix_flip negates y through M22 and, on the cached branch, carries the pen offset
            // in M31. It is multiplied ahead of matrix, so the flip and offset act in glyph space
            // before the caller's transform.
            var matrix_flip = Matrix3x2.Identity;
            matrix_flip.M22 = -1;
            var glyphCache = g.GetGlyphPathCache();
            // Without a cache, all glyphs go into one temporary path, which is filled once and
            // disposed by the using block.
            if (glyphCache == null)
            {
                using (var path = g.CreateGlyphsPath(font, glyphs, glyphAdvances, length))
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    g.FillPath(path, color);
                }
            }
            else
            {
                //glyphCache is enabled. drawing glyph by glyph
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                // Cached paths hold one glyph each, so the offset moves per glyph: advances 10, 12
                // and 8 place the glyphs at x 0, 10 and 22. The returned paths stay in the cache
                // and are not disposed here.
                for (int gi = 0; gi < length; gi++)
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    var path = glyphCache.GetGlyphPath(g, font, glyphs[gi]);
                    g.FillPath(path, color);
                    matrix_flip.M31 += glyphAdvances[gi];
                }
            }

            g.i(original);
        }

        /// <summary>
        /// Same steps as the Font overload; the CffTable type only selects the matching
        /// CreateGlyphsPath and GetGlyphPath overloads.
        /// </summary>
        public static void DrawGlyphs(GcGraphics g, CffTable font, ushort[] glyphs,
            float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            var original = g.h();
            var matrix_flip = Matrix3x2.Identity;
            matrix_flip.M22 = -1;
            var glyphCache = g.GetGlyphPathCache();
            if (glyphCache == null)
            {
                using (var path = g.CreateGlyphsPath(font, glyphs, glyphAdvances, length))
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    g.FillPath(path, color);
                }
            }
            else
            {
                //glyphCache is enabled. drawing glyph by glyph
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                for (int gi = 0; gi < length; gi++)
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    var path = glyphCache.GetGlyphPath(g, font, glyphs[gi]);
                    g.FillPath(path, color);
                    matrix_flip.M31 += glyphAdvances[gi];
                }
            }

            g.i(original);
        }

        /// <summary>
        /// Same steps as the Font overload, for a Type1Font.
        /// </summary>
        public static void DrawGlyphs(GcGraphics g, Type1Font font, ushort[] glyphs,
            float[] glyphAdvances, string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            var original = g.h();
            var matrix_flip = Matrix3x2.Identity;
            matrix_flip.M22 = -1;
            var glyphCache = g.GetGlyphPathCache();
            if (glyphCache == null)
            {
                using (var path = g.CreateGlyphsPath(font, glyphs, glyphAdvances, length))
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    g.FillPath(path, color);
                }
            }
            else
            {
                //glyphCache is enabled. drawing glyph by glyph
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                for (int gi = 0; gi < length; gi++)
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    var path = glyphCache.GetGlyphPath(g, font, glyphs[gi]);
                    g.FillPath(path, color);
                    matrix_flip.M31 += glyphAdvances[gi];
                }
            }

            g.i(original);
        }

        /// <summary>
        /// Vertical counterpart of DrawGlyphs: the combined branch uses CreateVertGlyphsPath, and
        /// the cached branch sets each glyph's offset afresh instead of accumulating it in the
        /// matrix.
        /// </summary>
        public static void DrawVertGlyphs(
            GcGraphics g, Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy,
            string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            var original = g.h();
            var matrix_flip = Matrix3x2.Identity;
            matrix_flip.M22 = -1;
            var glyphCache = g.GetGlyphPathCache();
            if (glyphCache == null)
            {
                using (var path = g.CreateVertGlyphsPath(font, glyphs, glyphAdvances, glyphVx, glyphVy, length))
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    g.FillPath(path, color);
                }
            }
            else
            {
                //glyphCache is enabled. drawing glyph by glyph
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                // advance runs negative, and M32 = advance - glyphVy[gi] is assigned on each pass
                // rather than added. Example: advances 10 and 12 with glyphVy 2 and 3 give M32 =
                // -2 for the first glyph and -13 for the second, with M31 = -glyphVx[gi].
                float advance = 0;
                for (int gi = 0; gi < length; gi++)
                {
                    matrix_flip.M31 = -glyphVx[gi];
                    matrix_flip.M32 = advance - glyphVy[gi];
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    var path = glyphCache.GetGlyphPath(g, font, glyphs[gi]);
                    g.FillPath(path, color);
                    advance -= glyphAdvances[gi];
                }
            }

            g.i(original);
        }

        /// <summary>
        /// Same steps as the Font overload of DrawVertGlyphs, for a CffTable.
        /// </summary>
        public static void DrawVertGlyphs(
            GcGraphics g, CffTable font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy,
            string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            var original = g.h();
            var matrix_flip = Matrix3x2.Identity;
            matrix_flip.M22 = -1;
            var glyphCache = g.GetGlyphPathCache();
            if (glyphCache == null)
            {
                using (var path = g.CreateVertGlyphsPath(font, glyphs, glyphAdvances, glyphVx, glyphVy, length))
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    g.FillPath(path, color);
                }
            }
            else
            {
                //glyphCache is enabled. drawing glyph by glyph
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                float advance = 0;
                for (int gi = 0; gi < length; gi++)
                {
                    matrix_flip.M31 = -glyphVx[gi];
                    matrix_flip.M32 = advance - glyphVy[gi];
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    var path = glyphCache.GetGlyphPath(g, font, glyphs[gi]);
                    g.FillPath(path, color);
                    advance -= glyphAdvances[gi];
                }
            }

            g.i(original);
        }

        /// <summary>
        /// Same steps as the Font overload of DrawVertGlyphs, for a Type1Font.
        /// </summary>
        public static void DrawVertGlyphs(
            GcGraphics g, Type1Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy,
            string[] glyphUtf16, int length, Color color, Matrix3x2 matrix)
        {
            var original = g.h();
            var matrix_flip = Matrix3x2.Identity;
            matrix_flip.M22 = -1;
            var glyphCache = g.GetGlyphPathCache();
            if (glyphCache == null)
            {
                using (var path = g.CreateVertGlyphsPath(font, glyphs, glyphAdvances, glyphVx, glyphVy, length))
                {
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    g.FillPath(path, color);
                }
            }
            else
            {
                //glyphCache is enabled. drawing glyph by glyph
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                float advance = 0;
                for (int gi = 0; gi < length; gi++)
                {
                    matrix_flip.M31 = -glyphVx[gi];
                    matrix_flip.M32 = advance - glyphVy[gi];
                    g.i(Matrix3x2.Multiply(matrix_flip, matrix));
                    var path = glyphCache.GetGlyphPath(g, font, glyphs[gi]);
                    g.FillPath(path, color);
                    advance -= glyphAdvances[gi];
                }
            }

            g.i(original);
        }

        /// <summary>
        /// Builds a horizontal run into path, using font.PostScript to choose between glyf
        /// outlines, hinted when EnableHinting allows, and CFF2 or CFF charstrings. Each branch
        /// places glyph n at the sum of the first n advances on y 0. Unhinted outlines are scaled
        /// by 1/UnitsPerEm with y negated. path.Close runs once, after all glyphs.
        /// </summary>
        public static void BuildGlyphsPath(
            IPath path, Font font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            // Nonzero winding, so whether overlapping contours leave holes depends on their
            // direction, not on how many overlap.
            path.SetFillMode(FillMode.Winding);

            if (!font.PostScript)
            {
                var hinted = false;
                if (font.EnableHinting)
                {
                    var fontTables = font.CreateFontTables();
                    // Contours come from GlyphContours.a with 100. When that returns null, a new
                    // GlyphContours is built on the tables and given d(100).
                    var contours = GlyphContours.a(font, 100);
                    if (contours == null)
                    {
                        // Exceptions while creating or preparing contours are caught and not
                        // rethrown. contours?.c() runs only when the object was created, and a
                        // failed constructor leaves contours null, so the unhinted loop below
                        // runs.
                        try
                        {
                            contours = new GlyphContours(fontTables);
                            contours.d(100);
                        }
                        catch (Exception)
                        {
                            contours?.c();
                        }
                    }

                    if (contours != null)
                    {
                        try
                        {
                            // When cm_ is true, hinted stays false and the unhinted loop below
                            // draws the run.
                            if (!contours.cm_)
                            {
                                GcGraphics.au(fontTables);
                                BuildHintedGlyphsPath(path, contours, fontTables, glyphs, glyphAdvances, length);
                                hinted = true;
                            }
                        }
                        finally
                        {
                            // contours.b(font) runs after every attempt, including when
                            // BuildHintedGlyphsPath throws; that exception then propagates.
                            contours.b(font);
                        }
                    }
                }

                if (!hinted)
                {
                    // The unhinted route loads the tables with TableTag.GlyfDraw. With UnitsPerEm
                    // 2048, a point at x 1024 lands 0.5 right of its glyph's advance position.
                    var glyfTable =
                        font.CreateFontTables(TableTag.GlyfDraw).cn;
                    var gfUnits2Dots = 1f / font.UnitsPerEm;

                    var advance = 0f;
                    for (int x = 0; x < length; x++)
                    {
                        var glyph = glyfTable.b[glyphs[x]];
                        if (glyph != null)
                        {
                            var ranges = glyph.b();
                            if (ranges.Length > 0)
                                RenderQuadGlyph(glyph, path, ranges, gfUnits2Dots, advance, 0);
                        }

                        advance += glyphAdvances[x];
                    }
                }
            }
            else
            {
                // CFF2 is used when the tables hold it, otherwise the CFF charstrings. A null CFF2
                // glyph yields no commands, so it is skipped but still advances.
                var fontTables = font.CreateFontTables(TableTag.CFF, TableTag.CFF2);
                var cffTable = fontTables.bb;
                var cff2Table = fontTables.bc;

                var scale = 1f / font.UnitsPerEm;
                var advance = 0f;
                for (var x = 0; x < length; x++)
                {
                    PathCommand[] commands = null;
                    if (cff2Table != null)
                    {
                        var glyph = cff2Table.q[glyphs[x]];
                        if (glyph != null)
                            commands = glyph.a(cff2Table);
                    }
                    else
                    {
                        commands = cffTable.CharStrings[glyphs[x]].b(cffTable);
                    }

                    // yScale is -scale, which negates y the same way RenderQuadGlyph subtracts it.
                    if (commands != null)
                        RenderCubicPath(commands, path, scale, -scale, advance, 0);

                    advance += glyphAdvances[x];
                }
            }

            path.Close();
        }

        /// <summary>
        /// CffTable overload: glyph n is offset by the sum of the first n advances on x, and points
        /// are scaled by CharSpaceToEmX and CharSpaceToEmY as given, with no extra negation here.
        /// </summary>
        public static void BuildGlyphsPath(
            IPath path, CffTable font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            path.SetFillMode(FillMode.Winding);

            var xScale = 1 * font.CharSpaceToEmX;
            var yScale = 1 * font.CharSpaceToEmY;
            var advance = 0f;
            for (var x = 0; x < length; x++)
            {
                var existingPath = font.CharStrings[glyphs[x]].b(font);
                RenderCubicPath(existingPath, path, xScale, yScale, advance, 0);

                advance += glyphAdvances[x];
            }

            path.Close();
        }

        /// <summary>
        /// Type1 overload with the same layout as the CffTable one; scales come from font.s and
        /// font.t.
        /// </summary>
        public static void BuildGlyphsPath(
            IPath path, Type1Font font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            path.SetFillMode(FillMode.Winding);

            var xScale = 1 * font.s;
            var yScale = 1 * font.t;
            var advance = 0f;
            for (var x = 0; x < length; x++)
            {
                var existingPath = font.n[glyphs[x]].s;
                RenderCubicPath(existingPath, path, xScale, yScale, advance, 0);

                advance += glyphAdvances[x];
            }

            path.Close();
        }

        /// <summary>
        /// Vertical run with the same font-kind and hinting choices as BuildGlyphsPath, but glyphs
        /// advance along y and each has its own glyphVx and glyphVy offset. Glyf outlines use
        /// (-glyphVx[x], advance + glyphVy[x]). CFF outlines use (glyphVx[x] - halfWidth, originY *
        /// scale + advance - glyphVy[x]), with originY taken from the vertical metrics.
        /// </summary>
        public static void BuildVertGlyphsPath(
            IPath path, Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy,
            int length)
        {
            path.SetFillMode(FillMode.Winding);

            if (!font.PostScript)
            {
                var hinted = false;
                if (font.EnableHinting)
                {
                    var fontTables = font.CreateFontTables();
                    var contours = GlyphContours.a(font, 100);
                    if (contours == null)
                    {
                        try
                        {
                            contours = new GlyphContours(fontTables);
                            contours.d(100);
                        }
                        catch (Exception)
                        {
                            contours?.c();
                        }
                    }

                    if (contours != null)
                    {
                        try
                        {
                            if (!contours.cm_)
                            {
                                GcGraphics.au(fontTables);
                                BuildHintedGlyphsPath(path, contours, fontTables, glyphs, glyphAdvances, glyphVx,
                                    glyphVy, length);
                                hinted = true;
                            }
                        }
                        finally
                        {
                            contours.b(font);
                        }
                    }
                }

                if (!hinted)
                {
                    var glyfTable = font.CreateFontTables(TableTag.GlyfDraw, TableTag.hmtx, TableTag.vmtx)
                        .cn;
                    var gfUnits2Dots = 1f / font.UnitsPerEm;

                    var advance = 0f;
                    for (var x = 0; x < length; x++)
                    {
                        var index = glyphs[x];
                        var glyph = glyfTable.b[index];
                        if (glyph != null)
                        {
                            var ranges = glyph.b();
                            if (ranges.Length > 0)
                                RenderQuadGlyph(glyph, path, ranges, gfUnits2Dots, -glyphVx[x], advance + glyphVy[x]);
                        }

                        advance += glyphAdvances[x];
                    }
                }
            }
            else
            {
                var fontTables = font.CreateFontTables(TableTag.CFF, TableTag.CFF2, TableTag.hmtx, TableTag.VORG,
                    TableTag.vmtx);
                var cffTable = fontTables.bb;
                var cff2Table = fontTables.bc;
                var hmtx = fontTables.cd;
                var vorg = fontTables.br;
                var vmtx = fontTables.cl;
                var scale = 1f / font.UnitsPerEm;

                var advance = 0f;
                // halfWidth lives outside the loop, so when hmtx is absent each glyph keeps the
                // previous glyph's value, starting at 0.
                var halfWidth = 0f;
                for (var x = 0; x < length; x++)
                {
                    var index = glyphs[x];
                    PathCommand[] commands = null;
                    // originY starts from the glyph's own value (p for CFF2, YMax for CFF) and
                    // stays 0 for a null CFF2 glyph.
                    float originY = 0;
                    if (cff2Table != null)
                    {
                        var glyph = cff2Table.q[index];
                        if (glyph != null)
                        {
                            commands = glyph.a(cff2Table);
                            originY = glyph.p;
                        }
                    }
                    else
                    {
                        var charString = cffTable.CharStrings[index];
                        commands = charString.b(cffTable);
                        originY = charString.YMax;
                    }

                    if (hmtx != null)
                        halfWidth = scale * hmtx.c(index) * 0.5f;

                    // Origin precedence: VORG replaces originY, otherwise vmtx adds to it,
                    // otherwise font.db replaces it.
                    if (vorg != null)
                        originY = vorg.b(index);
                    else if (vmtx != null)
                        originY += vmtx.d(index);
                    else
                        originY = font.db;

                    // Example: UnitsPerEm 1000, hmtx width 1000, glyphVx 0, glyphVy 0, originY 880
                    // and advance 2 give offsets (-0.5, 2.88). The -scale factor then negates the
                    // outline's own y values.
                    if (commands != null)
                        RenderCubicPath(commands, path, scale, -scale, glyphVx[x] - halfWidth, originY * scale + advance - glyphVy[x]);

                    advance += glyphAdvances[x];
                }
            }

            path.Close();
        }

        /// <summary>
        /// CffTable vertical overload: each glyph is offset by (-glyphVx[x], advance + glyphVy[x]),
        /// with the advance summed along y.
        /// </summary>
        public static void BuildVertGlyphsPath(
            IPath path, CffTable font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy,
            int length)
        {
            path.SetFillMode(FillMode.Winding);

            var xScale = 1 * font.CharSpaceToEmX;
            var yScale = 1 * font.CharSpaceToEmY;
            var advance = 0f;
            for (var x = 0; x < length; x++)
            {
                var existingPath = font.CharStrings[glyphs[x]].b(font);
                RenderCubicPath(existingPath, path, xScale, yScale, -glyphVx[x], advance + glyphVy[x]);

                advance += glyphAdvances[x];
            }

            path.Close();
        }

        /// <summary>
        /// Type1 vertical overload, laid out like the CffTable one, with scales from font.s and
        /// font.t.
        /// </summary>
        public static void BuildVertGlyphsPath(
            IPath path, Type1Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy,
            int length)
        {
            path.SetFillMode(FillMode.Winding);

            var xScale = 1 * font.s;
            var yScale = 1 * font.t;
            var advance = 0f;
            for (var x = 0; x < length; x++)
            {
                var existingPath = font.n[glyphs[x]].s;
                RenderCubicPath(existingPath, path, xScale, yScale, -glyphVx[x], advance + glyphVy[x]);

                advance += glyphAdvances[x];
            }

            path.Close();
        }

        #endregion api

        #endregion renderer
    }
}
