/*
 * Turns runs of glyph indices into filled vector paths for Font, CffTable and Type1Font fonts. The
 * Draw methods save the graphics transform and put a Y flip (M22 = -1) ahead of the caller's
 * matrix. They then fill either one path for the whole run or each glyph's cached path with its
 * own translation, and restore the transform. The Build methods fill an IPath: TrueType outlines
 * go through a hinted GlyphOutlineCache at 100 ppem when possible, otherwise raw glyf points,
 * while CFF, CFF2 and Type1 charstrings go through AddPathToFigure. Glyph positions come from
 * running sums of glyphAdvances, along X for horizontal runs and along Y for vertical ones.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Drawing
{
    /// <summary>
    /// Represents a glyphs renderer.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class GlyphsRenderer
    {
        /// <summary>
        /// Multiplies every scale factor below; at 1 the output is in em units, so with UnitsPerEm
        /// 1000 a coordinate of 500 becomes 0.5.
        /// </summary>
        private static float _gcToPoints = 1f;

        /// <summary>
        /// Emits one closed figure per TrueType contour, using quadratic curves; s scales font
        /// units, ox and oy place the glyph, and Y is subtracted from oy so font Y-up becomes path
        /// Y-down. The start is the first point if it is on-curve, else the last point if that one
        /// is, else their midpoint; a chosen end point is then left out of the loop so it is not
        /// emitted twice.
        /// </summary>
        private static void AddContourToFigure( GlyfTable.GlyfGlyph glyfTable, IPath path, float s, float ox, float oy )
        {
            glyfTable.UpdatePointCash();

            var contours = glyfTable.gpContours;
            var onCurve = glyfTable.onCurveBits;
            // Each contour becomes its own figure, so how overlapping contours fill is decided by
            // the winding fill mode that the Build methods set.
            for ( int j = 0; j < contours.Length; j++ )
            {
                var contour = contours[ j ];
                int firstPoint = contour.StartIndex;
                int lastPoint = contour.EndIndex;

                float sx, sy;

                if ( ByteArrayCopier.IsBitSet( onCurve, firstPoint ) )
                {
                    sx = ox + glyfTable.AbsX( firstPoint ) * s;
                    sy = oy - glyfTable.AbsY( firstPoint ) * s;
                    ++firstPoint;
                }
                else if ( ByteArrayCopier.IsBitSet( onCurve, lastPoint ) )
                {
                    sx = ox + glyfTable.AbsX( lastPoint ) * s;
                    sy = oy - glyfTable.AbsY( lastPoint ) * s;
                    --lastPoint;
                }
                else
                {
                    // Both ends are off-curve, so the start is the implied on-curve midpoint
                    // between them, and no point is dropped from the loop.
                    sx = ox + ( glyfTable.AbsX( firstPoint ) + glyfTable.AbsX( lastPoint ) ) * s / 2.0f;
                    sy = oy - ( glyfTable.AbsY( firstPoint ) + glyfTable.AbsY( lastPoint ) ) * s / 2.0f;
                }

                path.BeginFigure( new PointF( sx, sy ) );

                // Worked case: off A, off B, on C. C becomes the start and lastPoint moves back to
                // B; A then curves to the midpoint of A and B, and B, now the last point, curves
                // back to C.
                for ( int i = firstPoint; i <= lastPoint; ++i )
                {
                    float x = ox + glyfTable.AbsX( i ) * s;
                    float y = oy - glyfTable.AbsY( i ) * s;

                    if ( ByteArrayCopier.IsBitSet( onCurve, i ) )
                    {
                        path.AddLine( new PointF( x, y ) );
                    }
                    else
                    {
                        // An off-curve point is a control point, and where its curve ends depends
                        // on the point after it.
                        if ( i < lastPoint )
                        {
                            float nextX = ox + glyfTable.AbsX( i + 1 ) * s;
                            float nextY = oy - glyfTable.AbsY( i + 1 ) * s;

                            if ( ByteArrayCopier.IsBitSet( onCurve, i + 1 ) )
                            {
                                path.AddQuadraticBezier( new PointF( x, y ), new PointF( nextX, nextY ) );
                                // The on-curve end point was consumed by this curve, so the loop
                                // skips it.
                                ++i;
                            }
                            else
                            {
                                // Two off-curve points in a row imply an on-curve point halfway
                                // between them, and that midpoint ends this curve.
                                path.AddQuadraticBezier( new PointF( x, y ), new PointF( ( x + nextX ) / 2.0f, ( y + nextY ) / 2.0f ) );
                            }
                        }
                        else
                        {
                            // An off-curve point at the end of the loop curves back to the
                            // figure's start point, closing the contour.
                            path.AddQuadraticBezier( new PointF( x, y ), new PointF( sx, sy ) );
                        }
                    }
                }

                path.EndFigure( FigureEnd.Closed );
            }
        }

        /// <summary>
        /// Replays charstring commands into path figures, mapping each point to (x * scaleX + ox, y
        /// * scaleY + oy), so a negative scaleY flips Y. Only cubic, line and move commands produce
        /// output; any other command type is passed over.
        /// </summary>
        private static void AddPathToFigure( CharStringCommand[] commands, IPath path, float scaleX,  float ox, float scaleY, float  oy )
        {
            for ( int j = 0; j < commands.Length; ++j)
            {
                var cmd = commands[ j ];

                // A cubic command becomes one AddBezier call, with all three of its points scaled
                // and offset the same way.
                if ( cmd is CubicCurveCommand curveCmd )
                {
                    path.AddBezier(
                        new PointF( curveCmd.x1 * scaleX + ox, curveCmd.y1 * scaleY + oy ),
                        new PointF( curveCmd.x3 * scaleX + ox, curveCmd.y3 * scaleY + oy ),
                        new PointF( curveCmd.x2 * scaleX + ox, curveCmd.y2 * scaleY + oy )
                    );

                    continue;
                }

                if ( cmd is LineCommand lineCmd )
                {
                    path.AddLine( new PointF( lineCmd.x * scaleX + ox, lineCmd.y * scaleY + oy ) );
                    continue;
                }

                if ( cmd is MoveCommand moveCmd )
                {
                    // A new move ends the open figure: it is closed if it received segments, or
                    // cancelled if it is only a lone start point, so no empty figure is kept.
                    if ( path.FigureStarted )
                    {
                        if ( path.FigureHasSegments )
                            path.EndFigure( FigureEnd.Closed );
                        else
                            path.CancelFigure( );
                    }
                    path.BeginFigure( new PointF( moveCmd.x * scaleX + ox, moveCmd.y * scaleY + oy ) );
                    continue;
                }
            }

            // The last figure has no move after it, so it is finished here by the same rule.
            if ( path.FigureStarted )
            {
                if ( path.FigureHasSegments )
                    path.EndFigure( FigureEnd.Closed );
                else
                    path.CancelFigure( );
            }
        }

        /// <summary>
        /// Lays out hinted glyphs left to right along Y = 0. Glyphs for which BuildGlyphContours
        /// returns null add nothing but still advance, so advances 0.5, 0.0 and 0.6 place the
        /// glyphs at X = 0, 0.5 and 0.5.
        /// </summary>
        private static void AddGlyphsToPath(IPath path, GlyphOutlineCache cache, FontTables tables, ushort[] glyphs, float[] advances, int length )
        {
            float offsetX = 0;

            for ( int i = 0; i < length; ++i )
            {
                // The returned ranges index into the cache's ScaledPoints and OnCurveBits, which
                // AddScaledContoursToFigure reads right after, before the next glyph is built.
                var contours = GcGraphics.BuildGlyphContours( tables, glyphs[ i ], cache );

                if ( contours != null )
                    AddScaledContoursToFigure( cache, path, contours, offsetX, 0 );

                offsetX += advances[i];
            }
        }

        /// <summary>
        /// Vertical counterpart: each glyph is shifted by -glyphVx on X and by the running sum of
        /// earlier advances plus glyphVy on Y. Because AddScaledContoursToFigure subtracts glyph Y
        /// from oy, that offset sets where glyph Y = 0 lands.
        /// </summary>
        private static void AddVertGlyphsToPath(   IPath path,
                                                   GlyphOutlineCache cache,
                                                   FontTables tables,
                                                   ushort[] glyphs,
                                                   float[] advances,
                                                   float[] glyphVx,
                                                   float[] glyphVy,
                                                   int length )
        {
            float advanceHeight = 0f;

            for ( int i = 0; i < length; ++i )
            {
                var contours = GcGraphics.BuildGlyphContours( tables, glyphs[ i ], cache );

                // The glyph's Y = 0 lands at advanceHeight + glyphVy in path coordinates.
                if ( contours != null )
                    AddScaledContoursToFigure( cache, path, contours, -glyphVx[ i ], advanceHeight + glyphVy[ i ] );

                advanceHeight += advances[ i ];
            }
        }

        /// <summary>
        /// Runs the same contour walk as AddContourToFigure, but over the cache's hinted
        /// ScaledPoints instead of raw font units. Coordinates are multiplied by 0.01, the
        /// reciprocal of the 100 that the Build methods pass to SetPpem, so a stored X of 50
        /// becomes ox + 0.5.
        /// </summary>
        private static void AddScaledContoursToFigure( GlyphOutlineCache cache, IPath path, GlyfTable.ContourRange[] contours, float ox, float oy )
        {
            var onCurve = cache.OnCurveBits;
            var points = cache.ScaledPoints;

            for ( int j = 0; j < contours.Length; j++ )
            {
                var contour = contours[ j ];
                int firstPoint = contour.StartIndex;
                int lastPoint = contour.EndIndex;

                float sx, sy;

                if ( ByteArrayCopier.IsBitSet( onCurve, firstPoint ) )
                {
                    var first = points[ firstPoint ];
                    sx = ox + first.X * 0.01f;
                    sy = oy - first.Y * 0.01f;
                    ++firstPoint;
                }
                else if ( ByteArrayCopier.IsBitSet( onCurve, lastPoint ) )
                {
                    var last = points[ lastPoint ];
                    sx = ox + last.X * 0.01f;
                    sy = oy - last.Y * 0.01f;
                    --lastPoint;
                }
                else
                {
                    var first = points[ firstPoint ];
                    var last = points[ lastPoint ];
                    sx = ox + ( first.X + last.X ) * 0.01f * 0.5f;
                    sy = oy - ( first.Y + last.Y ) * 0.01f * 0.5f;
                }

                path.BeginFigure( new PointF( sx, sy ) );

                for ( int i = firstPoint; i <= lastPoint; ++i )
                {
                    var point = points[ i ];
                    float x = ox + point.X * 0.01f;
                    float y = oy - point.Y * 0.01f;

                    if ( ByteArrayCopier.IsBitSet( onCurve, i ) )
                    {
                        path.AddLine( new PointF( x, y ) );
                    }
                    else if ( i < lastPoint )
                    {
                        var next = points[ i + 1 ];
                        float nextX = ox + next.X * 0.01f;
                        float nextY = oy - next.Y * 0.01f;

                        if ( ByteArrayCopier.IsBitSet( onCurve, i + 1 ) )
                        {
                            path.AddQuadraticBezier( new PointF( x, y ), new PointF( nextX, nextY ) );
                            ++i;
                        }
                        else
                        {
                            path.AddQuadraticBezier( new PointF( x, y ), new PointF( ( x + nextX ) / 2.0f, ( y + nextY ) / 2.0f ) );
                        }
                    }
                    else
                    {
                        // A trailing off-curve point closes back to the start, as in
                        // AddContourToFigure.
                        path.AddQuadraticBezier( new PointF( x, y ), new PointF( sx, sy ) );
                    }
                }

                path.EndFigure( FigureEnd.Closed );
            }
        }

        /// <summary>
        /// Draws the glyphs.
        /// </summary>
        /// <param name="g">The GcGraphics where to draw to.</param>
        /// <param name="font">The font used to draw.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphUtf16">Glyh representation - a string</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="matrix">The matrix.</param>
        public static void DrawGlyphs(GcGraphics g, Font font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16,
                                 int length, Color color, Matrix3x2 matrix)
        {
            // The caller's transform is saved here and put back at the end, after either branch.
            var oldMatrix = g.GetTransformMatrix();
            // This matrix negates Y, and Multiply(invertYMatrix, matrix) applies it before the
            // caller's matrix; its M31/M32 translation is added after the flip.
            var invertYMatrix = Matrix3x2.Identity;
            invertYMatrix.M22 = -1.0f;

            IGlyphPathCache glyphPathCache = g.GetGlyphPathCache();
            if (glyphPathCache == null )
            {
                // With no cache, one path is built for the whole run and the using block disposes
                // it after the fill.
                using ( var glyphsPath = g.CreateGlyphsPath( font, glyphs, glyphAdvances, length ) )
                {
                    // Set only once, because the single path already holds every glyph at its
                    // advance.
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    g.FillPath( glyphsPath, color );
                }
            }
            else
            {
                // In the cached route, glyph indices go through SanitizeGlyphs before they are
                // used as cache keys.
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                for ( int glyphNr = 0; glyphNr < length; glyphNr++ )
                {
                    // The transform is set again for every glyph because M31 changes between
                    // fills.
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    var glyphPath = glyphPathCache.GetGlyphPath( g, font, glyphs[ glyphNr ] );

                    // Cached paths belong to the cache and are not disposed here.
                    g.FillPath( glyphPath, color );

                    // Advances build up in the flip matrix's X translation, which is applied
                    // before the caller's matrix, so they stay in run units; advances 0.5 and 0.6
                    // give offsets 0, 0.5 and 1.1 to the first three glyphs.
                    invertYMatrix.M31 += glyphAdvances[ glyphNr ];
                }
            }
            // Restored after both branches, so the caller sees its own transform again.
            g.SetTransformMatrix( oldMatrix );
        }

        /// <summary>
        /// Draws the glyphs.
        /// </summary>
        /// <param name="g">The GcGraphics where to draw to.</param>
        /// <param name="font">The font used to draw.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphUtf16">Glyh representation - a string</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="matrix">The matrix.</param>
        public static void DrawGlyphs(GcGraphics g, CffTable font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16,
                                 int length, Color color, Matrix3x2 matrix)
        {
            // Same flow as the Font overload, with a CffTable supplying the outlines.
            var oldMatrix = g.GetTransformMatrix();
            var invertYMatrix = Matrix3x2.Identity;
            invertYMatrix.M22 = -1.0f;

            IGlyphPathCache glyphPathCache = g.GetGlyphPathCache();
            if (glyphPathCache == null )
            {
                using ( var glyphsPath = g.CreateGlyphsPath( font, glyphs, glyphAdvances, length ) )
                {
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    g.FillPath( glyphsPath, color );
                }
            }
            else
            {
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                for ( int glyphNr = 0; glyphNr < length; glyphNr++ )
                {
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    var glyphPath = glyphPathCache.GetGlyphPath( g, font, glyphs[ glyphNr ] );

                    g.FillPath( glyphPath, color );

                    invertYMatrix.M31 += glyphAdvances[ glyphNr ];
                }
            }

            g.SetTransformMatrix( oldMatrix );
        }

        /// <summary>
        /// Draws the glyphs.
        /// </summary>
        /// <param name="g">The GcGraphics where to draw to.</param>
        /// <param name="font">The font used to draw.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphUtf16">Glyh representation - a string</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="matrix">The matrix.</param>
        public static void DrawGlyphs(GcGraphics g, Type1Font font, ushort[] glyphs, float[] glyphAdvances, string[] glyphUtf16,
                                 int length, Color color, Matrix3x2 matrix)
        {
            // Same flow as the Font overload, with a Type1Font supplying the outlines.
            var oldMatrix = g.GetTransformMatrix();
            var invertYMatrix = Matrix3x2.Identity;
            invertYMatrix.M22 = -1.0f;

            IGlyphPathCache glyphPathCache = g.GetGlyphPathCache();
            if (glyphPathCache == null )
            {
                using ( var glyphsPath = g.CreateGlyphsPath( font, glyphs, glyphAdvances, length ) )
                {
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    g.FillPath( glyphsPath, color );
                }
            }
            else
            {
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                for ( int glyphNr = 0; glyphNr < length; glyphNr++ )
                {
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    var glyphPath = glyphPathCache.GetGlyphPath( g, font, glyphs[ glyphNr ] );

                    g.FillPath( glyphPath, color );

                    invertYMatrix.M31 += glyphAdvances[ glyphNr ];
                }
            }
            g.SetTransformMatrix( oldMatrix );
        }

        /// <summary>
        /// Draws the vert glyphs.
        /// </summary>
        /// <param name="g">The GcGraphics where to draw to.</param>
        /// <param name="font">The font used to draw.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphVx">The glyph vx.</param>
        /// <param name="glyphVy">The glyph vy.</param>
        /// <param name="glyphUtf16">Glyh representation - a string</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="matrix">The matrix.</param>
        public static void DrawVertGlyphs(GcGraphics g, Font font, ushort[] glyphs, float[] glyphAdvances,float[] glyphVx, float[] glyphVy, string[] glyphUtf16,
                                 int length, Color color, Matrix3x2 matrix)
        {
            var oldMatrix = g.GetTransformMatrix();
            var invertYMatrix = Matrix3x2.Identity;
            invertYMatrix.M22 = -1.0f;

            IGlyphPathCache glyphPathCache = g.GetGlyphPathCache();
            if (glyphPathCache == null )
            {
                // With no cache, CreateVertGlyphsPath receives the vertical offsets, so only the
                // flip and the caller's matrix are set before the fill.
                using ( var glyphsPath = g.CreateVertGlyphsPath( font, glyphs, glyphAdvances, glyphVx, glyphVy, length ) )
                {
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    g.FillPath( glyphsPath, color );
                }
            }
            else
            {
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                // Running vertical position. It decreases by each advance because M32 is added
                // after the Y flip, so steps that BuildVertGlyphsPath adds before negation appear
                // here as negative values.
                float asnacendHeight = 0;
                for ( int glyphNr = 0; glyphNr < length; glyphNr++ )
                {
                    // The per-glyph translation is overwritten each time, not summed: X is
                    // -glyphVx and Y is the running position minus glyphVy. For example, advances
                    // 1 and 1 with glyphVy 0.88 give M32 = -0.88 and then -1.88.
                    invertYMatrix.M31 = -glyphVx[ glyphNr ];
                    invertYMatrix.M32 = ( asnacendHeight - glyphVy[ glyphNr ] );
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    var glyphPath = glyphPathCache.GetGlyphPath( g, font, glyphs[ glyphNr ] );

                    g.FillPath( glyphPath, color );

                    asnacendHeight -= glyphAdvances[ glyphNr ];
                }
            }

            // Restores the transform saved at entry, which undoes the last per-glyph translation.
            g.SetTransformMatrix( oldMatrix );
        }

        /// <summary>
        /// Draws the vert glyphs.
        /// </summary>
        /// <param name="g">The GcGraphics where to draw to.</param>
        /// <param name="font">The font used to draw.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphVx">The glyph vx.</param>
        /// <param name="glyphVy">The glyph vy.</param>
        /// <param name="glyphUtf16">Glyh representation - a string</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="matrix">The matrix.</param>
        public static void DrawVertGlyphs(GcGraphics g, CffTable font, ushort[] glyphs, float[] glyphAdvances,float[] glyphVx, float[] glyphVy, string[] glyphUtf16,
                                 int length, Color color, Matrix3x2 matrix)
        {
            // Same vertical flow as the Font overload, with a CffTable supplying the outlines.
            var oldMatrix = g.GetTransformMatrix();
            var invertYMatrix = Matrix3x2.Identity;
            invertYMatrix.M22 = -1.0f;

            IGlyphPathCache glyphPathCache = g.GetGlyphPathCache();
            if (glyphPathCache == null )
            {
                using ( var glyphsPath = g.CreateVertGlyphsPath( font, glyphs, glyphAdvances, glyphVx, glyphVy, length ) )
                {
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    g.FillPath( glyphsPath, color );
                }
            }
            else
            {
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                float asnacendHeight = 0;
                for ( int glyphNr = 0; glyphNr < length; glyphNr++ )
                {
                    invertYMatrix.M31 = -glyphVx[ glyphNr ];
                    invertYMatrix.M32 = ( asnacendHeight - glyphVy[ glyphNr ] );
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    var glyphPath = glyphPathCache.GetGlyphPath( g, font, glyphs[ glyphNr ] );

                    g.FillPath( glyphPath, color );

                    asnacendHeight -= glyphAdvances[ glyphNr ];
                }
            }
            g.SetTransformMatrix( oldMatrix );
        }

        /// <summary>
        /// Draws the vert glyphs.
        /// </summary>
        /// <param name="g">The GcGraphics where to draw to.</param>
        /// <param name="font">The font used to draw.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphVx">The glyph vx.</param>
        /// <param name="glyphVy">The glyph vy.</param>
        /// <param name="glyphUtf16">Glyh representation - a string</param>
        /// <param name="length">The length.</param>
        /// <param name="color">The color.</param>
        /// <param name="matrix">The matrix.</param>
        public static void DrawVertGlyphs(GcGraphics g, Type1Font font, ushort[] glyphs, float[] glyphAdvances,float[] glyphVx, float[] glyphVy, string[] glyphUtf16,
                                 int length, Color color, Matrix3x2 matrix)
        {
            // Same vertical flow as the Font overload, with a Type1Font supplying the outlines.
            var oldMatrix = g.GetTransformMatrix();
            var invertYMatrix = Matrix3x2.Identity;
            invertYMatrix.M22 = -1.0f;

            IGlyphPathCache glyphPathCache = g.GetGlyphPathCache();
            if (glyphPathCache == null )
            {
                using ( var glyphsPath = g.CreateVertGlyphsPath( font, glyphs, glyphAdvances, glyphVx, glyphVy, length ) )
                {
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    g.FillPath( glyphsPath, color );
                }
            }
            else
            {
                GcGraphics.SanitizeGlyphs(font, glyphs, length);
                float asnacendHeight = 0;
                for ( int glyphNr = 0; glyphNr < length; glyphNr++ )
                {
                    invertYMatrix.M31 = -glyphVx[ glyphNr ];
                    invertYMatrix.M32 = ( asnacendHeight - glyphVy[ glyphNr ] );
                    g.SetTransformMatrix( Matrix3x2.Multiply( invertYMatrix, matrix ) );
                    var glyphPath = glyphPathCache.GetGlyphPath( g, font, glyphs[ glyphNr ] );

                    g.FillPath( glyphPath, color );

                    asnacendHeight -= glyphAdvances[ glyphNr ];
                }
            }
            g.SetTransformMatrix( oldMatrix );
        }

        /// <summary>
        /// Builds the glyphs path.
        /// </summary>
        /// <param name="path">The result path.</param>
        /// <param name="font">The font.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="length">The length.</param>
        public static void BuildGlyphsPath(IPath path, Font font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            // Winding fill, so the fill depends on contour direction and not on an even-odd count
            // of crossings.
            path.SetFillMode( FillMode.Winding );

            // TrueType glyph
            if ( !font.PostScript )
            {
                // Stays false unless the hinted route finishes, and while false the unhinted glyf
                // fallback below runs.
                bool scalerSucceedded = false;
                if ( font.EnableHinting )
                {
                    var fontTables = font.CreateFontTables();
                    // A scaler for this font at 100 ppem is taken from the memory cache when one
                    // is there; otherwise one is built here.
                    var scaler = GlyphOutlineCache.FromScalerMemoryCacheOrNull( font, 100 );
                    if ( scaler == null )
                    {
                        try
                        {
                            // SetPpem(100) fixes the size that the 0.01 factor in
                            // AddScaledContoursToFigure expects.
                            scaler = new GlyphOutlineCache(fontTables);
                            scaler.SetPpem( 100 );
                        }
                        catch ( Exception )
                        {
                            // A failure while building or sizing the scaler is swallowed: the
                            // partly built scaler is disposed and the unhinted route is used
                            // instead.
                            scaler?.Dispose();
                            scaler = null;
                        }
                    }

                    if ( scaler != null )
                    {
                        try
                        {
                            // A scaler whose scaling failed is still handed back to the memory
                            // cache, but it is not used for outlines.
                            if ( !scaler.ScaleFailed )
                            {
                                // LoadRequiredTables runs on fontTables before AddGlyphsToPath
                                // reads outlines through them.
                                GcGraphics.LoadRequiredTables( fontTables );
                                AddGlyphsToPath( path, scaler, fontTables, glyphs, glyphAdvances, length );
                                scalerSucceedded = true;
                            }
                        }
                        finally
                        {
                            // Runs on every exit from the try, so the scaler goes back to the
                            // memory cache even if AddGlyphsToPath throws; that exception is not
                            // caught here, so the fallback does not run.
                            scaler.SetToMemoryCache( font );
                        }
                    }
                }

                if ( !scalerSucceedded )
                {
                    // The unhinted fallback scales raw glyf points by 1/UnitsPerEm, so with 2048
                    // units per em a point at X = 1024 lands at offsetX + 0.5.
                    var glyfTable = font.CreateFontTables( TableTag.GlyfDraw ).GlyfDrawData;

                    float fontUnitScale = _gcToPoints / font.UnitsPerEm;
                    float offsetX = 0;

                    for ( int i = 0; i < length; ++i )
                    {
                        var glyfEntry = glyfTable.GpGlyphEntries[ glyphs[ i ] ];

                        // Glyphs with no glyf entry draw nothing but still advance the pen.
                        if ( glyfEntry != null )
                            AddContourToFigure( glyfEntry, path, fontUnitScale, offsetX, 0 );

                        offsetX += glyphAdvances[ i ];
                    }
                }
            }
            else
            {
                // For PostScript outlines, CFF2 data is used when present, otherwise CFF.
                var fontTables = font.CreateFontTables(TableTag.CFF, TableTag.CFF2);
                var cffTable = fontTables.CompactFontData;
                var cff2Table = fontTables.CompactFont2Data;

                float fontUnitScale = _gcToPoints / font.UnitsPerEm;
                float offsetX = 0;

                // offsetX builds up from the advances as in the TrueType branches, including for
                // glyphs that have no outlines.
                for ( int i = 0; i < length; ++i )
                {
                    CharStringCommand[] commands = null;

                    if ( cff2Table != null )
                    {
                        // Entries that are not a CffCharString leave commands null, so the glyph
                        // is skipped but its advance still applies.
                        if ( cff2Table.CharStrings[ glyphs[ i ] ] is CffFont.CffCharString glyphEntry )
                            commands = glyphEntry.GetOutlines( cff2Table );
                    }
                    else
                    {
                        // Without CFF2 the CFF charstring is parsed with ParseSafe, and a null
                        // result skips the glyph.
                        commands = cffTable.CharStrings[ glyphs[ i ] ].ParseSafe( cffTable );
                    }

                    // Passing -fontUnitScale as the Y scale flips CFF's Y-up coordinates, which
                    // matches the subtraction used for TrueType contours.
                    if ( commands != null )
                        AddPathToFigure(commands, path, fontUnitScale, offsetX, -fontUnitScale, 0 );

                    offsetX += glyphAdvances[ i ];
                }
            }
            // Close is called once, after every glyph has been added.
            path.Close( );
        }

        /// <summary>
        /// Builds the glyphs path.
        /// </summary>
        /// <param name="path">The result path.</param>
        /// <param name="font">The font.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="length">The length.</param>
        public static void BuildGlyphsPath(IPath path, CffTable font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            path.SetFillMode( FillMode.Winding );

            // Scales come from the font's own char-space-to-em factors, not from UnitsPerEm, and
            // both are passed to AddPathToFigure as they are.
            float scaleX = _gcToPoints * font.CharSpaceToEmX;
            float scaleY = _gcToPoints * font.CharSpaceToEmY;

            float offsetX = 0;
            for ( int i = 0; i < length; ++i )
            {
                // Each glyph's charstring is parsed with ParseSafe on every call, and only offsetX
                // changes from one glyph to the next.
                AddPathToFigure(font.CharStrings[ glyphs[ i ] ].ParseSafe(font), path, scaleX, offsetX, scaleY, 0 );

                offsetX += glyphAdvances[ i ];
            }
            path.Close( );
        }

        /// <summary>
        /// Builds the glyphs path.
        /// </summary>
        /// <param name="path">The result path.</param>
        /// <param name="font">The font.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="length">The length.</param>
        public static void BuildGlyphsPath(IPath path, Type1Font font, ushort[] glyphs, float[] glyphAdvances, int length)
        {
            path.SetFillMode( FillMode.Winding );

            // Type1 outlines are read from each charstring's Outlines, with scales taken from the
            // font's char-space-to-em factors.
            float scaleX = _gcToPoints * font.CharSpaceToEmX;
            float scaleY = _gcToPoints * font.CharSpaceToEmY;

            float offsetX = 0;
            for ( int i = 0; i < length; ++i )
            {
                AddPathToFigure( font.CharStrings[ glyphs[ i ] ].Outlines, path, scaleX, offsetX, scaleY, 0 );

                offsetX += glyphAdvances[ i ];
            }
            path.Close( );
        }

        /// <summary>
        /// Builds the glyphs path.
        /// </summary>
        /// <param name="path">The result path.</param>
        /// <param name="font">The font.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphVx">The glyph vx.</param>
        /// <param name="glyphVy">The glyph vy.</param>
        /// <param name="length">The length.</param>
        public static void BuildVertGlyphsPath(IPath path, Font font, ushort[] glyphs, float[] glyphAdvances,float[] glyphVx, float[] glyphVy, int length)
        {
            path.SetFillMode( FillMode.Winding );

            // TrueType glyph
            if ( !font.PostScript )
            {
                // Uses the same scaler lookup, failure handling and memory-cache hand-back as
                // BuildGlyphsPath, but stacks the glyphs vertically.
                bool scalerSucceedded = false;
                if ( font.EnableHinting )
                {
                    var fontTables = font.CreateFontTables();
                    var scaler = GlyphOutlineCache.FromScalerMemoryCacheOrNull( font, 100 );
                    if ( scaler == null )
                    {
                        try
                        {
                            scaler = new GlyphOutlineCache(fontTables);
                            scaler.SetPpem( 100 );
                        }
                        catch ( Exception )
                        {
                            scaler?.Dispose();
                            scaler = null;
                        }
                    }

                    if ( scaler != null )
                    {
                        try
                        {
                            if ( !scaler.ScaleFailed )
                            {
                                GcGraphics.LoadRequiredTables( fontTables );
                                AddVertGlyphsToPath( path, scaler, fontTables, glyphs, glyphAdvances, glyphVx, glyphVy, length );
                                scalerSucceedded = true;
                            }
                        }
                        finally
                        {
                            // The same hand-back as in BuildGlyphsPath, and it runs even when the
                            // scaler goes unused.
                            scaler.SetToMemoryCache( font );
                        }
                    }
                }

                if ( !scalerSucceedded )
                {
                    // In the unhinted fallback each glyph sits at X = -glyphVx, with its Y = 0 at
                    // the running advance plus glyphVy; glyphs without a glyf entry only advance.
                    var fontTables = font.CreateFontTables(TableTag.GlyfDraw, TableTag.hmtx, TableTag.vmtx);
                    var glyfTable = fontTables.GlyfDrawData;
                    var hmtxTable = fontTables.HorizontalMetrics;
                    var vmtxTable = fontTables.VerticalMetrics;

                    float fontUnitScale = _gcToPoints / font.UnitsPerEm;
                    float asnacendHeight = 0;

                    for ( int i = 0; i < length; ++i )
                    {
                        int glyphIndex = glyphs[ i ];

                        var glyfEntry = glyfTable.GpGlyphEntries[ glyphIndex ];

                        if ( glyfEntry != null )
                            AddContourToFigure( glyfEntry, path, fontUnitScale, -glyphVx[ i ], asnacendHeight + glyphVy[ i ] );

                        asnacendHeight += glyphAdvances[ i ];
                    }
                }
            }
            else
            {
                // In PostScript vertical layout, the point at half of each glyph's horizontal
                // advance width lands on glyphVx, and the glyph is hung from its vertical origin.
                var fontTables = font.CreateFontTables(TableTag.CFF, TableTag.CFF2, TableTag.hmtx, TableTag.VORG, TableTag.vmtx);
                var cffTable = fontTables.CompactFontData;
                var cff2Table = fontTables.CompactFont2Data;
                var hmtxTable = fontTables.HorizontalMetrics;
                var vorgTable = fontTables.VerticalOrigins;
                var vmtxTable = fontTables.VerticalMetrics;

                float fontUnitScale = _gcToPoints / font.UnitsPerEm;
                float asnacendHeight = 0;
                // Keeps its last value when there is no hmtx table, which leaves it at 0 for the
                // whole run.
                float halfAdvanceWidth = 0;

                for ( int i = 0; i < length; ++i )
                {
                    int glyphIndex = glyphs[ i ];

                    CharStringCommand[] commands = null;
                    float glyphYMax = 0; // y max in orgial glyph space define in CFF table.
                    if ( cff2Table != null )
                    {
                        if ( cff2Table.CharStrings[ glyphIndex ] is CffFont.CffCharString glyphEntry )
                        {
                            commands = glyphEntry.GetOutlines( cff2Table );
                            // For CFF2 the glyph's YMax comes from its charstring entry and is
                            // used below unless VORG overrides it.
                            glyphYMax = glyphEntry.MaxY;
                        }
                    }
                    else
                    {
                        commands = cffTable.CharStrings[ glyphIndex ].ParseSafe( cffTable );
                        // For CFF, YMax is read from the same charstring entry that is parsed.
                        glyphYMax = cffTable.CharStrings[ glyphIndex ].YMax;
                    }

                    if ( hmtxTable != null )
                        halfAdvanceWidth = fontUnitScale * hmtxTable.GetAdvanceWidth( glyphIndex ) * 0.5f;

                    // The Y origin is the VORG value when present; otherwise the vmtx top side
                    // bearing is added to the glyph's own YMax, and with neither table the font's
                    // typographic ascender is used.
                    if ( vorgTable != null )
                        glyphYMax = vorgTable.GetGlyphYOrigin( glyphIndex );
                    else if ( vmtxTable != null )
                        glyphYMax += vmtxTable.GetTopSideBearing( glyphIndex );
                    else
                        glyphYMax = font.TypographicAscender;

                    // With scaleY = -fontUnitScale, a point at Y = glyphYMax lands at
                    // asnacendHeight - glyphVy. For example, with UnitsPerEm 1000, advance width
                    // 1000 and VORG 880, halfAdvanceWidth is 0.5 and the point (500, 880) maps to
                    // (glyphVx, asnacendHeight - glyphVy).
                    if ( commands != null )
                        AddPathToFigure( commands, path, fontUnitScale, glyphVx[ i ] - halfAdvanceWidth, -fontUnitScale, glyphYMax * fontUnitScale + asnacendHeight - glyphVy[ i ] );

                    // Advances build up along path Y for every glyph, whether it was drawn or not.
                    asnacendHeight += glyphAdvances[ i ];
                }
            }
            path.Close( );
           
        }

        /// <summary>
        /// Builds the glyphs path.
        /// </summary>
        /// <param name="path">The result path.</param>
        /// <param name="font">The font.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphVx">The glyph vx.</param>
        /// <param name="glyphVy">The glyph vy.</param>
        /// <param name="length">The length.</param>
        public static void BuildVertGlyphsPath(IPath path, CffTable font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, int length)
        {
            path.SetFillMode( FillMode.Winding );

            // Scales come from the font's char-space-to-em factors; each glyph is offset by
            // -glyphVx on X and by the running advance plus glyphVy on Y.
            float scaleX = _gcToPoints * font.CharSpaceToEmX;
            float scaleY = _gcToPoints * font.CharSpaceToEmY;

            float advanceHeight = 0;
            for ( int i = 0; i < length; ++i )
            {
                AddPathToFigure(font.CharStrings[ glyphs[ i ] ].ParseSafe(font), path, scaleX, -glyphVx[ i ], scaleY, advanceHeight + glyphVy[ i ] );

                // Each advance moves the next glyph's Y origin further along +Y in path
                // coordinates.
                advanceHeight+= glyphAdvances[ i ];
            }
            path.Close( );
        }

        /// <summary>
        /// Builds the glyphs path.
        /// </summary>
        /// <param name="path">The result path.</param>
        /// <param name="font">The font.</param>
        /// <param name="glyphs">The glyphs.</param>
        /// <param name="glyphAdvances">The glyph advances.</param>
        /// <param name="glyphVx">The glyph vx.</param>
        /// <param name="glyphVy">The glyph vy.</param>
        /// <param name="length">The length.</param>
        public static void BuildVertGlyphsPath(IPath path, Type1Font font, ushort[] glyphs, float[] glyphAdvances, float[] glyphVx, float[] glyphVy, int length)
        {
            path.SetFillMode( FillMode.Winding );

            // Uses the same vertical placement as the CffTable overload, but reads Type1 Outlines
            // instead of parsing charstrings.
            float scaleX = _gcToPoints * font.CharSpaceToEmX;
            float scaleY = _gcToPoints * font.CharSpaceToEmY;

            float advanceHeight = 0;
            for ( int i = 0; i < length; ++i )
            {
                AddPathToFigure( font.CharStrings[ glyphs[ i ] ].Outlines, path, scaleX, -glyphVx[ i ], scaleY, advanceHeight + glyphVy[ i ] );

                advanceHeight+= glyphAdvances[ i ];
            }
            path.Close( );
        }
    }
}
