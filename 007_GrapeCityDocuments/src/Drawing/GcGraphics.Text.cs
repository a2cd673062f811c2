using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Drawing
{
    public abstract partial class GcGraphics
    {
        /// <summary>The fonts that text drawn by this surface looks up first (the system fonts follow); null for the system fonts only.</summary>
        public FontCollection FontCollection { get; set; }

        /// <summary>A text layout in this surface's resolution, looking fonts up in <see cref="FontCollection"/>.</summary>
        public TextLayout CreateTextLayout() => new TextLayout(Resolution) { FontCollection = FontCollection };

        /// <summary>
        /// Draws a laid out text with its top left corner at <paramref name="origin"/>; the layout
        /// is laid out first when it has no lines.
        /// </summary>
        public void DrawTextLayout(TextLayout textLayout, PointF origin)
        {
            if (textLayout == null)
                throw new ArgumentNullException(nameof(textLayout));
            if (textLayout.Lines.Count == 0)
                textLayout.PerformLayout(true);
            InternalDrawTextLayout(textLayout, origin);
        }

        /// <summary>Draws the text with its top left corner at the point.</summary>
        public void DrawString(string text, TextFormat format, PointF point)
        {
            var tl = CreateTextLayout();
            tl.Append(text, format);
            tl.PerformLayout(true);
            InternalDrawTextLayout(tl, point);
        }

        /// <summary>Draws the text in the rectangle, aligned and (when <paramref name="wordWrap"/>) wrapped to its width.</summary>
        public void DrawString(string text, TextFormat format, RectangleF bounds, TextAlignment alignment = TextAlignment.Leading,
            ParagraphAlignment paragraphAlignment = ParagraphAlignment.Near, bool wordWrap = true)
        {
            var tl = CreateTextLayout();
            tl.MaxWidth = bounds.Width;
            tl.MaxHeight = bounds.Height;
            tl.TextAlignment = alignment;
            tl.ParagraphAlignment = paragraphAlignment;
            tl.WrapMode = wordWrap ? WrapMode.WordWrap : WrapMode.NoWrap;
            tl.Append(text, format);
            tl.PerformLayout(true);
            InternalDrawTextLayout(tl, bounds.Location);
        }

        /// <summary>The size the text takes when drawn (wrapped to <paramref name="maxWidth"/> when given).</summary>
        public SizeF MeasureString(string text, TextFormat format, float? maxWidth = null)
        {
            var tl = CreateTextLayout();
            tl.MaxWidth = maxWidth;
            tl.Append(text, format);
            tl.PerformLayout(true);
            return new SizeF(tl.ContentWidth, tl.ContentHeight);
        }

        /// <summary>
        /// Draws the layout's text as glyph outlines: each run's background, glyphs and
        /// decorations. A surface that writes text as text overrides this.
        /// </summary>
        protected virtual void InternalDrawTextLayout(TextLayout textLayout, PointF origin)
        {
            var saved = Transform;
            try
            {
                foreach (var line in textLayout.Lines)
                {
                    float baseline = origin.Y + line.Position + line.Baseline;
                    foreach (var run in line.GlyphRuns)
                    {
                        var format = run.Format;
                        // A right-to-left run's offset is its right end.
                        float left = run.RightToLeft ? run.Offset - run.Length : run.Offset;
                        float x = origin.X + line.X + left;
                        if (format.BackColor.A != 0)
                            FillRectangle(new RectangleF(x, origin.Y + line.Position, run.Length, line.Height), format.BackColor);
                        if (run.IsTab && run.TabStop != null && run.TabStop.Leader != TabStopLeader.None && format.Font != null)
                            DrawTabLeader(run, format, x, baseline, saved);
                        else if (run.InlineObject == null && !run.IsTab && run.GlyphCount > 0 && format.Font != null)
                            InternalDrawGlyphRun(textLayout, run, new PointF(x, baseline - run.BaselineOffset), saved);
                        Transform = saved;
                        // Underlines and strikethroughs stop at the end of the line's content
                        // (white space at the end of a line is not decorated).
                        float decorated = run.RightToLeft ? run.Length : Math.Min(run.Length, line.Width - left);
                        if (decorated > 0f && !run.TrimDecorations)
                            DrawDecorations(run, format, x, baseline, decorated);
                    }
                }
            }
            finally
            {
                Transform = saved;
            }
        }

        /// <summary>
        /// Draws the glyphs of a text run with the pen position at <paramref name="baselineStart"/>
        /// (the start of the run on its baseline), under <paramref name="transform"/>. By default
        /// the glyph outlines are filled; a surface that writes text as text (a PDF page) overrides
        /// this: the run gives the font (<c>run.Format.Font</c>), the size
        /// (<c>run.FontUnitsToSize * Font.UnitsPerEm</c>), the glyphs with their advances in font
        /// units, and their code points (<c>textLayout.GetText(glyph.CodePointIndex, 1)</c>).
        /// <paramref name="baselineStart"/> is the run's left end; in a <see cref="GlyphRun.RightToLeft"/>
        /// run the glyphs are in logical order from the right end leftward, so drawn left to
        /// right they come last first.
        /// </summary>
        protected virtual void InternalDrawGlyphRun(TextLayout textLayout, GlyphRun run, PointF baselineStart, Matrix3x2 transform)
        {
            var format = run.Format;
            var glyphs = new ushort[run.GlyphCount];
            var advances = new float[run.GlyphCount];
            float upem = format.Font.UnitsPerEm;
            int i = 0;
            foreach (var g in run.Glyphs)
            {
                int at = run.RightToLeft ? run.GlyphCount - 1 - i : i;
                glyphs[at] = g.GlyphIndex;
                advances[at] = g.GlyphAdvance / upem * (format.HasCharWidthFactor ? format.CharWidthFactor : 1f);
                i++;
            }
            float em = run.FontUnitsToSize * upem;
            // DrawGlyphs takes a matrix from font space, where y grows upward from the baseline.
            var matrix = Matrix3x2.CreateScale(em, -em) * Matrix3x2.CreateTranslation(baselineStart.X, baselineStart.Y) * transform;
            // Italic asked of a font that is not italic is emulated by slanting the glyphs (points
            // above the baseline move right).
            if (format.FontItalic && !format.Font.FontItalic)
                matrix = new Matrix3x2(1f, 0f, 0.2f, 1f, 0f, 0f) * matrix;
            if (format.FillBrush == null && format.StrokePen == null && !format.Hollow)
            {
                DrawGlyphs(format.Font, glyphs, advances, null, glyphs.Length, format.ForeColor, matrix);
                // Bold asked of a font that is not bold: the glyphs are drawn again a little
                // to the right.
                if (format.EmbeddedBold)
                    DrawGlyphs(format.Font, glyphs, advances, null, glyphs.Length, format.ForeColor, Matrix3x2.CreateTranslation(0.03f, 0f) * matrix);
            }
            else
                FillAndStrokeGlyphs(format, glyphs, advances, matrix, em);
            Transform = transform;
        }

        /// <summary>
        /// Draws glyphs filled with the format's brush (or fore colour, unless hollow) and stroked
        /// with its pen (a hollow format without a pen is stroked in the fore colour).
        /// </summary>
        void FillAndStrokeGlyphs(TextFormat format, ushort[] glyphs, float[] advances, Matrix3x2 matrix, float em)
        {
            using (var path = CreateGlyphsPath(format.Font, glyphs, advances, glyphs.Length))
            {
                // Glyph paths have y growing downward from the baseline; the flip takes them to
                // the font space the matrix maps from.
                var flip = Matrix3x2.Identity;
                flip.M22 = -1f;
                var saved = Transform;
                Transform = flip * matrix;
                if (!format.Hollow)
                {
                    if (format.FillBrush != null)
                        FillPath(path, format.FillBrush);
                    else
                        FillPath(path, format.ForeColor);
                }
                var pen = format.StrokePen ?? (format.Hollow ? new Pen(format.ForeColor, 1f) : null);
                if (pen != null)
                {
                    // The pen width is in layout units; the path is in ems.
                    var scaled = pen.Clone();
                    scaled.Width = em > 0f ? pen.Width / em : pen.Width;
                    DrawPath(path, scaled);
                }
                Transform = saved;
            }
        }

        /// <summary>Fills a tab's room with its leader: dots, middle dots, hyphens, or a line.</summary>
        void DrawTabLeader(GlyphRun run, TextFormat format, float x, float baseline, Matrix3x2 saved)
        {
            var font = format.Font;
            float k = run.FontUnitsToSize;
            if (run.TabStop.Leader == TabStopLeader.Underline)
            {
                FillRectangle(new RectangleF(x, baseline - font.UnderlinePosition * k, run.Length, Math.Max(font.UnderlineThickness * k, 0.5f)), format.ForeColor);
                return;
            }
            int ch = run.TabStop.Leader == TabStopLeader.Hyphen ? '-' : run.TabStop.Leader == TabStopLeader.MiddleDot ? 0xB7 : '.';
            var tables = font.CreateFontTables(TableTag.cmap, TableTag.hmtx);
            ushort glyph = tables.MapChar(ch);
            float adv = tables.GetGlyphWidth(glyph) * k;
            if (glyph == 0 || adv <= 0f)
                return;
            // Whole leader characters, flush with the end of the tab's room.
            int count = (int)Math.Floor(run.Length / adv) - 1;
            if (count <= 0)
                return;
            var glyphs = new ushort[count];
            var advances = new float[count];
            float upem = font.UnitsPerEm;
            for (int i = 0; i < count; i++)
            {
                glyphs[i] = glyph;
                advances[i] = adv / k / upem;
            }
            float start = x + run.Length - count * adv;
            var matrix = Matrix3x2.CreateScale(k * upem, -k * upem) * Matrix3x2.CreateTranslation(start, baseline - run.BaselineOffset) * saved;
            DrawGlyphs(font, glyphs, advances, null, count, format.ForeColor, matrix);
            Transform = saved;
        }

        void DrawDecorations(GlyphRun run, TextFormat format, float x, float baseline, float length)
        {
            var font = format.Font;
            if (font == null || !(format.Underline || format.DoubleUnderline || format.Strikethrough))
                return;
            float k = run.FontUnitsToSize;
            float thickness = Math.Max(font.UnderlineThickness * k, 0.5f);
            if (format.Underline || format.DoubleUnderline)
            {
                float y = baseline - font.UnderlinePosition * k;
                FillRectangle(new RectangleF(x, y, length, thickness), format.ForeColor);
                if (format.DoubleUnderline)
                    FillRectangle(new RectangleF(x, y + thickness * 2f, length, thickness), format.ForeColor);
            }
            if (format.Strikethrough)
            {
                float st = Math.Max(font.StrikethroughThickness * k, 0.5f);
                FillRectangle(new RectangleF(x, baseline - font.StrikethroughPosition * k, length, st), format.ForeColor);
            }
        }
    }
}

namespace GrapeCity.Documents.Drawing
{
    public abstract partial class GcGraphics
    {
        /// <summary>
        /// An underline or strikethrough that spans a range of runs (or glyphs) of a line: where it
        /// starts and ends, its offset from the baseline and thickness (averaged over the runs by
        /// their lengths), and its length.
        /// </summary>
        internal sealed class DecorationSpan
        {
            /// <summary>The first run (or glyph) the span covers.</summary>
            internal int FirstRun;
            /// <summary>The last run (or glyph) the span covers.</summary>
            internal int LastRun;
            /// <summary>The offset of the line from the baseline.</summary>
            internal float Offset;
            internal float Thickness;
            /// <summary>The length covered so far, the weight of the averages.</summary>
            internal float Length;

            internal int StartIndex { get => FirstRun; set => FirstRun = value; }
            internal int EndIndex { get => LastRun; set => LastRun = value; }
            internal int FirstIndex { get => FirstRun; set => FirstRun = value; }
            internal int LastIndex { get => LastRun; set => LastRun = value; }
            internal float Position { get => Offset; set => Offset = value; }

            /// <summary>Extends the span over a run of the given length, offset and thickness.</summary>
            internal void Extend(int run, float offset, float thickness, float length)
            {
                float total = Length + length;
                if (total > 0f)
                {
                    Offset = (Offset * Length + offset * length) / total;
                    Thickness = (Thickness * Length + thickness * length) / total;
                }
                Length = total;
                LastRun = run;
            }
        }
    }
}
