/*
 * Renders glyph runs from CFF or CFF2 outline fonts onto the bitmap, including COLR color-layer
 * glyphs whose layer colors come from a CPAL palette. FillColorLayers lays glyphs out horizontally
 * and honors right-to-left runs. FillColorLayersWithOutlines and CreateGlyphRunPath instead stack
 * glyphs along y, using a vertical origin taken from the VORG table, the vmtx table or the font's
 * em size. Each glyph's charstring becomes path commands, which AddPathCommands scales, flips and
 * feeds into a PathBuilder. FillGlyph then fills that path, optionally united with its pen-widened
 * outline. Needed tables are loaded lazily on the shared FontTables before any lookup.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Jpeg2000;
using GrapeCity.Documents.Text;
using System;
using System.Drawing;
using System.Numerics;

namespace GrapeCity.Documents.Imaging
{
    /// <summary>
    /// A class that provides functions for drawing onto <see cref="GcBitmap"/>.
    /// </summary>
    public partial class BitmapRenderer
    {

        private delegate void BitmapGlyphDrawer(Jpeg2000.GlyphMask[] masks, GlyphRun gr, uint color, float x, float y, float emHeight);
        private delegate void GlyphStrokeCallback(Jpeg2000.GlyphMask[] masks, GlyphRun gr, FontTables ft, uint color, float x, float y, float emHeight);
        private delegate PathBuilder GlyphOutlineBuilder(GlyphRun gr, Jpeg2000.GlyphContours contours, FontTables ft, float emHeight, float x, float y, int numPaths);
        private delegate PathBuilder GlyphOutlineCallback(GlyphRun gr, Jpeg2000.GlyphContours contours, FontTables ft, float emHeight, float x, float y, int numPaths);

        /// <summary>
        /// Builds one open horizontal segment per glyph, as wide as the glyph's XAdvance scaled by
        /// emHeight and centered on its XPlacement. Segments step along y by each glyph's
        /// GlyphAdvance, plus the glyph's vertical origin, shifted by -y. For example, with
        /// XAdvance 1000, XPlacement 0 and emHeight 0.01, gw is -500 and the segment runs from x -5
        /// to 5.
        /// </summary>
        private static PathBuilder CreateGlyphRunPath(GlyphRun gr, FontTables fontTables, float emHeight, float y)
        {
            var gl = gr.GlyphCount;
            var pb = new PathBuilder(gl << 1);

            var cff = fontTables.cffTable;
            var cff2 = fontTables.cff2Table;
            var vorg = fontTables.vorgTable;
            var vmtx = fontTables.verticalMetricsTable;

            // make sure tables are ready
            if (cff2 == null && fontTables.Font.HasCFF2)
            {
                // CFF2 is preferred when the font has it, and VORG and vmtx are fetched in the
                // same call so the vertical origin below can be computed.
                fontTables.LoadTables(TableTag.CFF2, TableTag.VORG, TableTag.vmtx);
                cff2 = fontTables.cff2Table;
                vorg = fontTables.vorgTable;
                vmtx = fontTables.verticalMetricsTable;
            }
            else if (cff == null)
            {
                fontTables.LoadTables(TableTag.CFF, TableTag.VORG, TableTag.vmtx);
                cff = fontTables.cffTable;
                vorg = fontTables.vorgTable;
                vmtx = fontTables.verticalMetricsTable;
            }
            else
            {
                // The outline table is already loaded, so only the vertical tables the font
                // actually declares are fetched.
                if (vorg == null && fontTables.Font.hasVORG)
                {
                    fontTables.LoadTables(TableTag.VORG);
                    vorg = fontTables.vorgTable;
                }
                if (vmtx == null && fontTables.Font.HasVerticalMetrics)
                {
                    fontTables.LoadTables(TableTag.vmtx);
                    vmtx = fontTables.verticalMetricsTable;
                }
            }

            GlyphInfo gi = gr.FirstGlyph;
            float x = 0;

            for (int i = 0; i < gl; i++)
            {
                int w = gi.XAdvance;
                // Integer division rounds toward zero, so an advance of 1001 gives gw -500.
                int gw = -w / 2;
                ushort index = gi.GlyphIndex;
                float vor = 0;

                if (cff2 != null)
                {
                    var g = cff2.charStrings[index];
                    // A missing CFF2 charstring leaves vor at 0 before the origin adjustments
                    // below.
                    if (g != null)
                    {
                        g.BuildPath(cff2);
                        vor = g.ymax;
                    }
                }
                else
                {
                    var g = cff.CharStrings[index];
                    g.BuildPath(cff);
                    vor = g.YMax;
                }

                // A VORG entry replaces ymax outright; otherwise the vmtx lookup is added to ymax,
                // and with neither table the font's em size is used.
                if (vorg != null)
                {
                    vor = vorg.Lookup(index);
                }
                else if (vmtx != null)
                {
                    vor += vmtx.Lookup(index);
                }
                else
                {
                    vor = fontTables.Font.em;
                }

                float _x = (gi.XPlacement + gw) * emHeight;
                float _y = (gi.YPlacement + vor) * emHeight + x - y;

                pb.BeginFigure(_x, _y);
                pb.AddLine(w * emHeight + _x, _y);
                // Passing false leaves each segment open, so no closed shape is formed.
                pb.EndFigure(false);

                // The running advance is added to the next glyph's _y, so the run progresses
                // vertically.
                x += emHeight * gi.GlyphAdvance;
                gi = gi.NextGlyph;
            }

            return pb;
        }

        /// <summary>
        /// Appends charstring commands to pb, scaling by scale and translating by (x, y). Y values
        /// are subtracted from y, which flips the glyph's y axis. Command types other than curve,
        /// line and move are ignored.
        /// </summary>
        static void AddPathCommands(Jpeg2000.PathCommand[] segs, PathBuilder pb, float scale, float x, float y)
        {
            for (int i = 0; i < segs.Length; i++)
            {
                Jpeg2000.PathCommand s = segs[i];
                if (s is Jpeg2000.CubicCurveCommand c)
                {
                    pb.AddCubicBezier(new PointF(c.Control1X * scale + x, y - c.Control1Y * scale), new PointF(c.Control2X * scale + x, y - c.Control2Y * scale), new PointF(c.X * scale + x, y - c.Y * scale));
                }
                else if (s is Jpeg2000.LineCommand l)
                {
                    pb.AddLine(l.X * scale + x, y - l.Y * scale);
                }
                else if (s is Jpeg2000.MoveCommand m)
                {
                    // A move starts a new contour. The current one is closed if it has segments
                    // and otherwise cancelled, so a lone move point never becomes an empty figure.
                    if (pb.FigureStarted)
                    {
                        if (pb.FigureHasSegments)
                        {
                            pb.EndFigure(true);
                        }
                        else
                        {
                            pb.CancelFigure();
                        }
                    }
                    pb.BeginFigure(m.X * scale + x, y - m.Y * scale);
                }
            }
            // The last contour gets the same close-or-cancel handling, because no trailing move
            // follows it.
            if (pb.FigureStarted)
            {
                if (pb.FigureHasSegments)
                {
                    pb.EndFigure(true);
                }
                else
                {
                    pb.CancelFigure();
                }
            }
        }
        
        /// <summary>
        /// Draws a horizontal glyph run. Each glyph with a COLR entry is filled layer by layer in
        /// palette colors; any other glyph is filled with foreColor and stroked with pen. The pen
        /// is never applied to individual color layers.
        /// </summary>
        private void FillColorLayers(GlyphRun gr, FontTables fontTables, float emHeight, uint foreColor, CpalPalette cp, Matrix3x2 xForm, Pen pen)
        {
            // One builder is reused for every FillGlyph call, which clears it first.
            PathBuilder pb = new PathBuilder(16);

            var colr = fontTables.colrTable;
            if (colr == null)
            {
                fontTables.LoadTables(TableTag.CFF, TableTag.CFF2, TableTag.COLR);
                colr = fontTables.colrTable;
            }

            var layers = colr.layers;

            uint[] colors = cp.Colors;
            int numColors = colors.Length;
            
            var gi = gr.FirstGlyph;
            float x = 0;
            int gl = gr.GlyphCount;
            bool rtl = gr.RightToLeft;

            for (int n = 0; n < gl; n++)
            {
                float start = x;
                float _x = emHeight * gi.XPlacement;
                // In a right-to-left run the pen moves left. With emHeight 0.01, AdvanceWidth and
                // GlyphAdvance both 600, XPlacement 50 and x 0, start becomes -6 and _x becomes
                // -0.5 + -6 = -6.5, and x ends at -6.
                if (!rtl)
                {
                    x += emHeight * gi.GlyphAdvance;
                }
                else
                {
                    x -= emHeight * gi.GlyphAdvance;
                    start -= emHeight * gi.AdvanceWidth;
                    _x = -_x;
                }
                _x += start;
                // Negated to match the y flip applied in AddPathCommands.
                float _y = -emHeight * gi.YPlacement;

                var v = colr.Lookup((int)gi.GlyphIndex);
                // A negative lookup means the glyph has no color layers.
                if (v < 0)
                {
                    FillGlyph(fontTables, gi.GlyphIndex, pb, emHeight, _x, _y, foreColor, xForm, pen);
                }
                else
                {
                    var layer = colr.baseGlyphs[v];
                    // A base glyph's layers occupy the contiguous range first to first + count - 1
                    // of the layers array; a count of 0 draws nothing.
                    int s = layer.first;
                    int m = s + layer.count;
                    for (int i = s; i < m; i++)
                    {
                        var lyr = layers[i];
                        int index = lyr.palette;
                        uint color;
                        // Palette index 0xFFFF selects the foreground color. Any other index must
                        // fall inside the palette, or the exception stops the whole run.
                        if (index == 0xFFFF)
                        {
                            color = foreColor;
                        }
                        else if (index < numColors)
                        {
                            color = colors[index];
                        }
                        else
                        {
                            throw new Exception(string.Format(Strings.StringWasOutOfRange, index, numColors));
                        }
                        FillGlyph(fontTables, lyr.glyph, pb, emHeight, _x, _y, color, xForm, null);
                    }
                }
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Vertical counterpart of FillColorLayers. Glyphs are stacked along y by their
        /// GlyphAdvance, and each _y includes a vertical origin computed as in CreateGlyphRunPath.
        /// Only glyphs flagged EmulatedUpright are shifted left by half their XAdvance.
        /// </summary>
        private void FillColorLayersWithOutlines(GlyphRun gr, FontTables fontTables, float emHeight, uint foreColor, CpalPalette cp, Matrix3x2 xForm, Pen pen)
        {
            PathBuilder pb = new PathBuilder(12);

            var cff = fontTables.cffTable;
            var cff2 = fontTables.cff2Table;
            var colr = fontTables.colrTable;
            var vorg = fontTables.vorgTable;
            var vmtx = fontTables.verticalMetricsTable;
            // When COLR is missing, all needed tables are loaded in one call; otherwise only the
            // vertical tables the font declares and that are not yet loaded are fetched.
            if (colr == null)
            {
                fontTables.LoadTables(TableTag.CFF, TableTag.CFF2, TableTag.VORG, TableTag.vmtx, TableTag.COLR);
                cff = fontTables.cffTable;
                cff2 = fontTables.cff2Table;
                colr = fontTables.colrTable;
                vorg = fontTables.vorgTable;
                vmtx = fontTables.verticalMetricsTable;
            }
            else
            {
                if (vorg == null && fontTables.Font.hasVORG)
                {
                    fontTables.LoadTables(TableTag.VORG);
                    vorg = fontTables.vorgTable;
                }
                if (vmtx == null && fontTables.Font.HasVerticalMetrics)
                {
                    fontTables.LoadTables(TableTag.vmtx);
                    vmtx = fontTables.verticalMetricsTable;
                }
            }

            var layers = colr.layers;

            uint[] colors = cp.Colors;
            int numColors = colors.Length;

            var gi = gr.FirstGlyph;
            int gw = 0;
            float y = 0;
            
            
            for (int n = 0, gl = gr.GlyphCount; n < gl; n++)
            {
                // Reset per glyph so that centering from an earlier upright glyph does not carry
                // over.
                gw = 0;
                if ((gi.Flags & GlyphFlags.EmulatedUpright) != 0)
                {
                    gw = -gi.XAdvance / 2;
                }
                ushort index = gi.GlyphIndex;
                float vor = 0;
                if (cff2 != null)
                {
                    var g = cff2.charStrings[index];
                    if (g != null)
                    {
                        g.BuildPath(cff2);
                        vor = g.ymax;
                    }
                }
                else
                {
                    var g = cff.CharStrings[index];
                    g.BuildPath(cff);
                    vor = g.YMax;
                }
                if (vorg != null)
                {
                    vor = vorg.Lookup(index);
                }
                else if (vmtx != null)
                {
                    vor += vmtx.Lookup(index);
                }
                else
                {
                    vor = fontTables.Font.em;
                }
                float _x = (gi.XPlacement + gw) * emHeight;
                // The running y is added here, while CreateGlyphRunPath uses a running sum minus a
                // caller offset.
                float _y = (gi.YPlacement + vor) * emHeight + y;

                var v = colr.Lookup((int)gi.GlyphIndex);
                if (v < 0)
                {
                    FillGlyph(fontTables, gi.GlyphIndex, pb, emHeight, _x, _y, foreColor, xForm, pen);
                }
                else
                {
                    var layer = colr.baseGlyphs[v];
                    int s = layer.first;
                    int m = s + layer.count;
                    for (int i = s; i < m; i++)
                    {
                        var lyr = layers[i];
                        int index2 = lyr.palette;
                        uint color;
                        if (index2 == 0xFFFF)
                        {
                            color = foreColor;
                        }
                        else if (index2 < numColors)
                        {
                            color = colors[index2];
                        }
                        else
                        {
                            throw new Exception(string.Format(Strings.StringWasOutOfRange, index2, numColors));
                        }
                        FillGlyph(fontTables, lyr.glyph, pb, emHeight, _x, _y, color, xForm, null);
                    }
                }
                
                // Only y accumulates, so each glyph's x depends solely on its placement and
                // centering.
                y += emHeight * gi.GlyphAdvance;
                gi = gi.NextGlyph;
            }
        }

        /// <summary>
        /// Fills one glyph outline, scaled by em, at (x, y) and transformed by xform. The builder
        /// is cleared first because callers share it across glyphs. A CFF2 glyph with no charstring
        /// yields no segments, and nothing is drawn.
        /// </summary>
        void FillGlyph(FontTables fontTables, int g, PathBuilder builder, float em, float x, float y, uint color, Matrix3x2 xform, Pen pen)
        {
            builder.Clear();

            Jpeg2000.PathCommand[] seg = null;
            var cff2 = fontTables.cff2Table;
            if (cff2 != null)
            {
                var fg = cff2.charStrings[g];
                if (fg != null)
                {
                    seg = fg.BuildPath(cff2);
                }
            }
            else
            {
                seg = fontTables.cffTable.CharStrings[g].BuildPath(fontTables.cffTable);
            }

            if (seg != null)
            {
                AddPathCommands(seg, builder, em, x, y);
                var p = builder.ToPath(FillMode.Winding, xform);
                if (pen == null)
                {
                    FillPath(p, color);
                    return;
                }
                // With a pen, the widened outline is unioned with the fill path, so the glyph and
                // its stroke are painted together in one color.
                var cp = new Region(p.Widen(pen), false);
                cp.CombineWithPath(p, RegionCombineMode.Union, false);
                FillRegion(cp, color);
            }
        }
    }
}
