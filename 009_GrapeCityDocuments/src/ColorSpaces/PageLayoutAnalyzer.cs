/*
 * Builds a layout model of a PDF page from its text runs, images and, optionally, painted paths.
 * Content arrives in one of two ways: FromOperators walks an already parsed operator list and
 * recurses into form XObjects, while FromPage runs the nested LayoutInterpreter over the page
 * stream. Both feed AddText, AddImage and AddPaintOperation along with a running order counter.
 * Text runs are cut into TextLine tokens and, like images, are filed into RotationGroup buckets
 * whose angles differ by less than AngleTolerance. Process then sorts each group into baseline
 * bands read left to right, optionally drops duplicate tokens, merges adjacent tokens, flags
 * images that touch text, and optionally assigns reading-order numbers. When no options are
 * passed, the analyzer supplies the defaults itself through its explicit ILayoutOptions members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Recognition.Core;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text.Font;

namespace GrapeCity.Documents.ColorSpaces
{
    internal class PageLayoutAnalyzer : ILayoutOptions
    {
        /// <summary>
        /// A glyph counts as a space when its flag e is set or its string c equals a single space
        /// character; token splitting in AddText depends on this test.
        /// </summary>
        private static bool IsSpace(GlyphInfo glyph)
        {
            return glyph.e || glyph.c == " ";
        }

        /// <summary>
        /// Returns the first line whose bfn passes style.a at the given precision, or null when
        /// none does or the sequence is empty.
        /// </summary>
        private TextLine FindMatchingLine(TextStyle style, IEnumerable<TextLine> lines, float precision)
        {
            return lines.FirstOrDefault(line => style.a(line.bfn, precision));
        }

        /// <summary>
        /// An empty sequence yields true, so GroupOverlappingLines pairs this with FindMatchingLine
        /// to detect neighbours that are a mix of passing and failing lines.
        /// </summary>
        private bool AllLinesMatch(TextStyle style, IEnumerable<TextLine> lines, float precision)
        {
            foreach (TextLine line in lines)
                if (!style.a(line.bfn, precision))
                    return false;

            return true;
        }

        /// <summary>
        /// Appends to result without clearing it first, so the caller owns the list's starting
        /// contents.
        /// </summary>
        private void CollectMatchingLines(TextStyle style, IEnumerable<TextLine> lines, IList<TextLine> result, float precision)
        {
            foreach (TextLine line in lines)
                if (style.a(line.bfn, precision))
                    result.Add(line);
        }

        /// <summary>
        /// Sums the lengths of the glyph.c.c strings and skips glyphs where either reference is
        /// null. Style clusters are ordered by this count, so a cluster with fewer characters is
        /// numbered first.
        /// </summary>
        private static int CountCharacters(IEnumerable<TextLine> lines)
        {
            int count = 0;

            foreach (TextLine line in lines)
            {
                foreach (TextGlyph glyph in line)
                    if (glyph.c != null && glyph.c.c != null)
                        count += glyph.c.c.Length;
            }

            return count;
        }

        /// <summary>
        /// Records a path together with the state.an matrix, the operator name and the order it was
        /// painted in. No filtering happens here; callers check ExtractPaths and visibility before
        /// calling.
        /// </summary>
        private void AddPaintOperation(ContentStreamInterpreter.GraphicsPath path, string operatorName, ContentStreamInterpreter.GraphicsState state, int order)
        {
            this.PaintOperations.Add(new PaintOperation
            {
                a = path,
                b = state.an,
                c = operatorName,
                d = order
            });
        }

        /// <summary>
        /// Places an image by mapping the unit square through ContentStreamInterpreter.r and the
        /// state matrix. Null images, singular matrices, zero-scale matrices and quads rejected by
        /// QuadGeometry.w against the page bounds are dropped without a trace.
        /// </summary>
        private void AddImage(PdfImageBase image, ContentStreamInterpreter.GraphicsState state, RectangleF bounds, int order)
        {
            if (image == null)
                return;

            DMatrix transform;

            if (!DMatrix.TryCreate(state.an, out transform))
                return;

            // A zero scale on either axis would make the placement collapse to a line or a point,
            // so such images are skipped.
            if (transform.ScaleX == 0.0f || transform.ScaleY == 0.0f)
                return;

            Quadrilateral quad = Matrix3x2.Multiply(ContentStreamInterpreter.r, state.an).Transform(new RectangleF(0.0f, 0.0f, 1f, 1f));

            if (!QuadGeometry.w((Quadrilateral)bounds, quad))
                return;

            float angle = transform.Rotation;

            // Normalises the rotation into the range 0 to 2π so group matching compares like with
            // like. For example, -0.5 becomes 5.7832.
            if (angle < 0.0f)
                angle = 6.2831855f + angle;

            Matrix3x2 rotation = Matrix3x2.CreateRotation(-angle);
            // Groups are shared between text and images, so an image may join a group first
            // created by text, or the reverse. Two angles fall into the same group when they
            // differ by less than the AngleTolerance value.
            RotationGroup group = this.RotationGroups.FirstOrDefault(item => Math.Abs(item.bfc - angle) < 0.008726646f);

            if (group == null)
            {
                group = new RotationGroup(angle);
                this.RotationGroups.Add(group);
            }

            ImagePlacement placement = new ImagePlacement();
            placement.f = order;
            placement.c = quad;
            // d holds the quad's bounding rectangle in the group's unrotated frame, while c keeps
            // the quad in page space.
            placement.d = rotation.Transform(quad).ToRect();
            placement.b = image;
            placement.bfb = group;
            group.bfg.Add(placement);
        }

        /// <summary>
        /// Splits one text run into TextLine tokens, one per stretch of non-space glyphs. Each
        /// token stores its origin and bounds in the rotated frame of its RotationGroup, together
        /// with the draw order and the layer id of the run.
        /// </summary>
        private void AddText(GlyphSequence glyphs, ContentStreamInterpreter.GraphicsState state, Matrix3x2 matrix, RectangleF bounds, int order, ILayoutOptions options, int layerId)
        {
            TextRenderingMode renderingMode = state.bs;

            // Clip mode is always dropped. Invisible text is dropped only when
            // IncludeInvisibleText is false, because && binds tighter than ||.
            if (renderingMode == TextRenderingMode.Clip || renderingMode == TextRenderingMode.Invisible && !options.IncludeInvisibleText)
                return;

            if (!QuadGeometry.w((Quadrilateral)bounds, glyphs.am()))
                return;

            DMatrix transform;

            if (!DMatrix.TryCreate(matrix, out transform))
                return;

            if (transform.ScaleX == 0.0f || transform.ScaleY == 0.0f)
                return;

            // A vertical font changes both the group angle and how glyph boxes are laid out
            // further down.
            bool isVertical = glyphs is VerticalFont;

            // The b and c fields take absolute scales, so a mirrored matrix still gives positive
            // sizes. The f and h fields round av and aw to bytes; for example, 0.5 becomes 128.0
            // and then 128.
            TextStyle style = new TextStyle
            {
                bfh = state.bl,
                b = Math.Abs(transform.ScaleX),
                c = Math.Abs(transform.ScaleY),
                d = renderingMode,
                e = state.ax,
                f = (byte)(state.av * 255.0f + 0.5f),
                g = state.ay,
                h = (byte)(state.aw * 255.0f + 0.5f)
            };

            float angle = transform.Rotation;

            if (angle < 0.0f)
                angle = 6.2831855f + angle;

            // Vertical text adds a quarter turn plus the skew and wraps back below 2π. For
            // example, a rotation of 5.5 with no skew gives 7.0708, which wraps to 0.7876.
            if (isVertical)
            {
                angle = angle + (1.5707964f + transform.SkewX);

                if (angle > 2.0 * Math.PI) // 360 degrees
                    angle -= 6.2831855f;
            }

            Matrix3x2 rotation = Matrix3x2.CreateRotation(-angle);
            RotationGroup group = this.RotationGroups.FirstOrDefault(item => Math.Abs(item.bfc - angle) < 0.008726646f);

            if (group == null)
            {
                group = new RotationGroup(angle);
                this.RotationGroups.Add(group);
            }

            // offset is the running advance along the run, in the run's own units, measured from
            // the start of the run. Each glyph adds a + b to it.
            float offset = 0.0f;
            int index = 0;
            TextLine previousLine = null;

            // Each pass of this loop produces one token. For example, with the glyphs [space, A,
            // B(b≠0), C], the first pass skips the space and sets hasSpace, then builds the token
            // AB, which ends at B because B's b is non-zero. The second pass builds C with
            // hasSpace false.
            while (index < glyphs.Count)
            {
                bool hasSpace = false;

                // Skips leading null and space glyphs while still advancing offset, so the next
                // token starts at the right position.
                for (; index < glyphs.Count; ++index)
                {
                    PositionedGlyph glyph = glyphs[index];

                    if (glyph.c != null && !PageLayoutAnalyzer.IsSpace(glyph.c))
                        break;

                    if (glyph.c != null)
                    {
                        if (!PageLayoutAnalyzer.IsSpace(glyph.c))
                            break;

                        hasSpace = true;
                    }

                    offset += glyph.a + glyph.b;
                }

                // Trailing spaces produce no token.
                if (index >= glyphs.Count)
                    break;

                // Tells the previous token whether a space run separated it from this one.
                if (previousLine != null)
                    previousLine.bfu = hasSpace;

                TextLine line = new TextLine();
                line.bft = hasSpace;
                Matrix3x2 lineMatrix;

                // Vertical runs advance along the y axis. bfs is the same translation rotated by a
                // quarter turn, so the token's own matrix reads horizontally.
                if (isVertical)
                {
                    lineMatrix = Matrix3x2.Multiply(new Matrix3x2(1.0f, 0.0f, 0.0f, 1.0f, 0.0f, offset), matrix);
                    line.bfs = Matrix3x2.CreateRotation(-1.5707964f, new Vector2(offset, 0.0f));
                    line.bfs = Matrix3x2.Multiply(line.bfs, matrix);
                }
                else
                {
                    lineMatrix = Matrix3x2.Multiply(new Matrix3x2(1.0f, 0.0f, 0.0f, 1.0f, offset, 0.0f), matrix);
                    line.bfs = lineMatrix;
                }

                line.bfl = order;
                line.bfm = layerId;
                line.bfn = style;
                // The origin is rotated back by the group angle, so bfo and bfp are measured in
                // the group's upright frame and baselines in a group can be compared directly.
                PointF origin = lineMatrix.Transform(0.0f, 0.0f);
                var rotatedOrigin = rotation.Transform(origin);
                line.bfo = rotatedOrigin.Y;
                line.bfp.X = rotatedOrigin.X;
                float x = rotatedOrigin.X;
                float top = float.MaxValue;
                float bottom = float.MinValue;
                // The style's font bounds set the line box height for horizontal tokens, whatever
                // glyphs the token contains.
                RectangleF fontBounds = line.bfn.bfh.ad_;
                float verticalTop = float.MaxValue;
                float verticalBottom = float.MinValue;

                // The token ends at a null or space glyph, or just after a glyph with a non-zero
                // b.
                while (index < glyphs.Count)
                {
                    PositionedGlyph glyph = glyphs[index];

                    if (glyph.c == null || PageLayoutAnalyzer.IsSpace(glyph.c))
                        break;

                    TextGlyph textGlyph = new TextGlyph();
                    textGlyph.c = glyph.c;
                    PointF position;
                    RectangleF glyphBounds = glyph.c.m;

                    if (isVertical)
                    {
                        position = rotation.Transform(matrix.Transform(0.0f, offset + glyph.a));
                        offset += glyph.a + glyph.b;
                        // In vertical text the glyph box is rotated, so its width and height come
                        // from the glyph's height and width scaled by c and b.
                        textGlyph.bfj.X = x + (glyph.c.h - glyphBounds.Top) * style.c;
                        textGlyph.bfj.Y = rotatedOrigin.Y + (glyph.c.g - glyphBounds.Right) * style.b;
                        textGlyph.bfj.Width = glyphBounds.Height * style.c;
                        textGlyph.bfj.Height = glyphBounds.Width * style.b;
                        verticalTop = Math.Min(verticalTop, textGlyph.bfj.Top);
                        verticalBottom = Math.Max(verticalBottom, textGlyph.bfj.Bottom);
                    }
                    else
                    {
                        // Horizontal glyph boxes are the glyph bounds scaled by b horizontally and
                        // by c vertically, hung from the rotated baseline.
                        position = rotation.Transform(matrix.Transform(offset + glyph.a, 0.0f));
                        offset += glyph.a + glyph.b;
                        textGlyph.bfj.X = x + glyphBounds.Left * style.b;
                        textGlyph.bfj.Y = rotatedOrigin.Y - glyphBounds.Top * style.c;
                        textGlyph.bfj.Width = glyphBounds.Width * style.b;
                        textGlyph.bfj.Height = glyphBounds.Height * style.c;
                    }

                    // bfi is the distance from the previous glyph position; for the first glyph it
                    // is measured from the token origin.
                    textGlyph.bfi = position.X - x;
                    x = position.X;
                    top = Math.Min(top, textGlyph.bfj.Top);
                    bottom = Math.Max(bottom, textGlyph.bfj.Bottom);
                    line.Add(textGlyph);
                    ++index;

                    if (glyph.b != 0.0f)
                        break;
                }

                // Vertical tokens take their box height from the glyphs' own extent, and
                // horizontal tokens take it from the font bounds.
                if (isVertical)
                {
                    line.bfp.Y = verticalTop;
                    line.bfp.Height = verticalBottom - verticalTop;
                }
                else
                {
                    line.bfp.Y = rotatedOrigin.Y - fontBounds.Top * style.c;
                    line.bfp.Height = fontBounds.Height * style.c;
                }

                // bfp spans from the origin to the last glyph position. bfq is the tight box from
                // the first glyph's left edge to the last glyph's right edge.
                line.bfp.Width = x - line.bfp.X;
                line.bfq.X = line[0].bfj.X;
                line.bfq.Y = top;
                line.bfq.Width = line[line.Count - 1].bfj.Right - line.bfq.X;
                line.bfq.Height = bottom - top;
                line.bfk = group;
                group.bff.Add(line);
                previousLine = line;
            }
        }

        /// <summary>
        /// Walks a parsed operator list in order and tracks optional-content visibility through
        /// ocState. Every marked-content begin pushes a new layer id and every end pops one. Form
        /// XObjects are walked recursively with the same order counter, passed by ref, and the same
        /// layer stack.
        /// </summary>
        private void CollectOperators(IList<OperatorBase> operators, RectangleF bounds, ref int order, ILayoutOptions options, OptionalContentState ocState, PageLayoutAnalyzer.LayerStack layers)
        {
            bool extractImages = options.ExtractImages;
            bool extractPaths = options.ExtractPaths;
            bool visible = true;

            foreach (OperatorBase op in operators)
            {
                // Visibility is recomputed on layer begin and on every end, from ocState.bha:
                // content is visible when bha is null or its b is true.
                BeginLayer beginLayer = op as BeginLayer;

                if (beginLayer != null)
                {
                    layers.Push();
                    ocState.a(beginLayer.Layer, beginLayer.Active);
                    var current = ocState.bha;

                    visible = current == null || current.b;

                    continue;
                }
                else if (op is BeginMarkedContentWithParams)
                {
                    // Marked content that is not a layer still pushes a layer id and calls
                    // ocState.b, so the later EndMarkedContent pop stays balanced.
                    layers.Push();
                    ocState.b();

                    continue;
                }
                else if (op is BeginMarkedContent)
                {
                    layers.Push();
                    ocState.b();
                    continue;
                }
                else if (op is EndMarkedContent)
                {
                    layers.Pop();
                    ocState.c();

                    var current = ocState.bha;

                    visible = current == null || current.b;

                    continue;
                }

                ShowTextBase showText = op as ShowTextBase;

                if (showText != null)
                {
                    // order advances for every text operator, including hidden ones, so the
                    // ordering of visible content matches the operator stream.
                    if (visible)
                        this.AddText(showText.bhh, showText.bhi, showText.bhi.c(), bounds, order, options, layers.CurrentLayerId);

                    ++order;

                    continue;
                }

                DoFormXObject form = op as DoFormXObject;

                if (form != null)
                {
                    // A visible form shares the caller's order, ocState and layers. The nested
                    // call starts with its own visible flag set to true.
                    if (visible)
                        this.CollectOperators(form.Operators, bounds, ref order, options, ocState, layers);

                    continue;
                }

                DoImage image = op as DoImage;

                if (image != null)
                {
                    // Images and paths take the current order but do not advance it, so they share
                    // a number with the next text operator.
                    if (extractImages && visible)
                        this.AddImage(image.i, image.c, bounds, order);

                    continue;
                }

                DoImageWrapper wrapper = op as DoImageWrapper;

                if (wrapper != null)
                {
                    if (extractImages && visible)
                        this.AddImage(wrapper.i, wrapper.c, bounds, order);

                    continue;
                }

                PathOperator path = op as PathOperator;

                if (path != null)
                {
                    if (extractPaths && visible)
                        this.AddPaintOperation(path.b, path.Name, path.c, order);
                }
            }
        }

        /// <summary>
        /// Two glyphs are equal only when they reference the same c object and QuadGeometry.f
        /// accepts their bfi values.
        /// </summary>
        private bool GlyphsEqual(TextGlyph first, TextGlyph second)
        {
            if (!ReferenceEquals(first.c, second.c))
                return false;

            return QuadGeometry.f(first.bfi, second.bfi);
        }

        /// <summary>
        /// Naive contiguous search for sequence inside line, trying every start index up to
        /// line.Count - sequence.Count. An empty sequence matches at start 0.
        /// </summary>
        private bool ContainsSequence(TextLine line, TextLine sequence)
        {
            if (sequence.Count > line.Count)
                return false;

            for (int start = 0, limit = line.Count - sequence.Count + 1; start < limit; ++start)
            {
                int matched = 0;

                while (matched < sequence.Count && this.GlyphsEqual(line[start + matched], sequence[matched]))
                    ++matched;

                if (matched >= sequence.Count)
                    return true;
            }

            return sequence.Count == 0;
        }

        /// <summary>
        /// Within each rotation group, removes tokens drawn on top of similar tokens, which relies
        /// on the bfo order set by Process. Of two overlapping tokens, the one whose box is more
        /// covered is removed, but only if its glyph sequence appears inside the other token.
        /// </summary>
        private void RemoveDuplicateLines(ILayoutOptions options)
        {
            RectangleF intersection = new RectangleF();
            float duplicateRatio = options.CoefDuplicateTokens;
            float precision = options.CoefPrecision;

            foreach (RotationGroup group in this.RotationGroups)
            {
                int i = 0;

                while (i < group.bff.Count)
                {
                    TextLine line = group.bff[i];
                    RectangleF lineBounds = line.bfp;
                    float baseline = line.bfo;
                    float lineArea = lineBounds.Width * lineBounds.Height;
                    int j = i + 1;
                    bool removeLine = false;

                    while (j < group.bff.Count)
                    {
                        TextLine other = group.bff[j];
                        float minHeight = Math.Min(line.bfn.c, other.bfn.c);

                        // Lines are sorted by bfo, so scanning for partners of line i stops at the
                        // first line that QuadGeometry.k flags for baseline distance against
                        // precision times the smaller c.
                        if (QuadGeometry.k(Math.Abs(baseline - other.bfo), precision * minHeight))
                            break;

                        // Both scales must differ by less than precision times the smaller one.
                        // For example, with c values of 10 and 12 and precision 0.25, the
                        // difference 2 is below 2.5, so the pair is tested.
                        if (Math.Abs(line.bfn.c - other.bfn.c) < Math.Min(line.bfn.c, other.bfn.c) * precision &&
                            Math.Abs(line.bfn.b - other.bfn.b) < Math.Min(line.bfn.b, other.bfn.b) * precision)
                        {
                            RectangleF otherBounds = other.bfp;

                            if (PolygonMath.ab(lineBounds, otherBounds, ref intersection))
                            {
                                float intersectionArea = intersection.Width * intersection.Height;
                                float lineRatio = intersectionArea / lineArea;
                                float otherRatio = intersectionArea / (otherBounds.Width * otherBounds.Height);

                                // Either token counts as a duplicate when the shared area exceeds
                                // CoefDuplicateTokens of its own box area, which is 0.85 by
                                // default.
                                if (lineRatio > duplicateRatio || otherRatio > duplicateRatio)
                                {
                                    if (lineRatio > otherRatio)
                                    {
                                        if (this.ContainsSequence(other, line))
                                        {
                                            removeLine = true;

                                            break;
                                        }
                                    }
                                    else if (this.ContainsSequence(line, other))
                                    {
                                        // j is not advanced because RemoveAt shifts the next
                                        // candidate into slot j.
                                        group.bff.RemoveAt(j);

                                        continue;
                                    }
                                }
                            }
                        }

                        ++j;
                    }

                    // When line i is removed, i stays the same so the line that shifts into its
                    // slot is examined next.
                    if (removeLine)
                        group.bff.RemoveAt(i);
                    else
                        ++i;
                }
            }
        }

        /// <summary>
        /// Merges tokens on the same baseline into longer lines when their styles pass a, they
        /// share a layer id, and the gap between them is small. It then flags every image whose
        /// quad QuadGeometry.y reports against some line's g().
        /// </summary>
        private void MergeAdjacentLines(ILayoutOptions options)
        {
            float precision = options.CoefPrecision;
            float tokenization = options.CoefTokenization;

            foreach (RotationGroup group in this.RotationGroups)
                for (int i = 0; i < group.bff.Count - 1; ++i)
                {
                    TextLine line = group.bff[i];
                    RectangleF lineBounds = line.bfp;

                    for (int j = i + 1; j < group.bff.Count;)
                    {
                        TextLine next = group.bff[j];
                        float minScaleX = Math.Min(line.bfn.b, next.bfn.b);
                        float minScaleY = Math.Min(line.bfn.c, next.bfn.c);

                        // Same baseline band test as in deduplication: stop once bfo differs by
                        // more than precision times the smaller c.
                        if (Math.Abs(line.bfo - next.bfo) > precision * minScaleY)
                            break;

                        if (line.bfn.a(next.bfn, precision))
                        {
                            float left = lineBounds.Left, right = lineBounds.Right;

                            float nextX = next.bfp.X;
                            float gap = nextX - right;

                            // The next token must start right of this line's left edge and within
                            // tokenization times the smaller b. For example, with b = 20 the limit
                            // is 1.6, so a gap of 1 merges; with b = 12 the limit is 0.96 and the
                            // tokens stay separate.
                            if (nextX > left && gap < tokenization * minScaleX && line.bfm == next.bfm)
                            {
                                // The gap is folded into the glyph advances so the bfi values keep
                                // summing to the merged width; a zero or negative gap is charged
                                // to the next token's first glyph.
                                if (gap > 0.0f)
                                    line[line.Count - 1].bfi += gap;
                                else
                                    next[0].bfi += gap;

                                line.AddRange(next);
                                float top = Math.Min(lineBounds.Top, next.bfp.Top);
                                float bottom = Math.Max(lineBounds.Bottom, next.bfp.Bottom);
                                line.bfp.Y = top;
                                line.bfp.Height = bottom - top;
                                line.bfp.Width = next.bfp.Right - line.bfp.Left;
                                top = Math.Min(line.bfq.Top, next.bfq.Top);
                                bottom = Math.Max(line.bfq.Bottom, next.bfq.Bottom);
                                line.bfq.Y = top;
                                line.bfq.Height = bottom - top;
                                line.bfq.Width = next.bfq.Right - line.bfq.Left;
                                // The merged line keeps the earliest draw order and takes the
                                // trailing-space flag of the token it absorbed.
                                line.bfl = Math.Min(line.bfl, next.bfl);
                                group.bff.RemoveAt(j);
                                // lineBounds is refreshed so the next candidate's gap is measured
                                // from the grown right edge.
                                lineBounds = line.bfp;
                                line.bfu = next.bfu;
                            }
                            else
                                ++j;
                        }
                        else
                            ++j;
                    }
                }

            // Images are compared against lines of every rotation group, not only their own group.
            foreach (RotationGroup group in this.RotationGroups)
                foreach (ImagePlacement placement in group.bfg)
                {
                    Quadrilateral quad = placement.c;
                    bool intersectsText = false;

                    foreach (RotationGroup textGroup in this.RotationGroups)
                        foreach (TextLine line in textGroup.bff)
                            if (QuadGeometry.y(quad, line.g()))
                            {
                                intersectsText = true;

                                break;
                            }

                    if (intersectsText)
                        placement.e |= ImageFlags.IntersectsWithText;
                }
        }

        /// <summary>
        /// Assigns bfr reading-order numbers in each rotation group. It builds a graph linking
        /// tokens that overlap horizontally and vertically, then peels nodes off that graph in
        /// style order. Tokens never linked keep their existing bfr.
        /// </summary>
        private void GroupOverlappingLines(ILayoutOptions options)
        {
            float precision = options.CoefPrecision;
            float horzOverlay = options.CoefHorzOverlay;
            float vertOverlay = options.CoefVertOverlay;
            LineGraph graph = new LineGraph();
            List<StyleCluster> clusters = new List<StyleCluster>();

            // Removes a node and unlinks it from each neighbour; a neighbour left with no links is
            // removed as well, so the graph holds only connected tokens.
            void RemoveNode(LineNode removed)
            {
                graph.Remove(removed);

                foreach (TextLine neighbor in removed.Neighbors)
                {
                    LineNode neighborNode = graph.FirstOrDefault(item => item.Line == neighbor);
                    neighborNode.Neighbors.Remove(removed.Line);

                    if (neighborNode.Neighbors.Count <= 0)
                        graph.Remove(neighborNode);
                }
            }

            foreach (RotationGroup group in this.RotationGroups)
            {
                graph.Clear();
                // Sorting by the tight box's left edge lets the neighbour scan stop at the first
                // token that starts too far right.
                group.bff.Sort(BoundsXComparer.Instance);

                int j;
                int count;

                // find neighbouring tokens
                for (j = 0, count = group.bff.Count; j < count; ++j)
                {
                    TextLine line = group.bff[j];
                    RectangleF lineBounds = line.bfq;
                    // Scanning stops once the next token starts more than b times CoefHorzOverlay
                    // past this token's right edge.
                    float maxGap = line.bfn.b * horzOverlay;
                    int k = j + 1;

                    for (; k < count; ++k)
                    {
                        TextLine other = group.bff[k];
                        RectangleF otherBounds = other.bfq;
                        float gap = otherBounds.Left - lineBounds.Right;

                        if (gap > maxGap)
                            break; // too far to continue

                        float minScale = Math.Min(line.bfn.b, other.bfn.b);

                        // A link needs a real horizontal overlap, with the gap below minus
                        // minScale times horzOverlay, and a PolygonMath.ai result above
                        // CoefVertOverlay.
                        if (gap < -minScale * horzOverlay && PolygonMath.ai(lineBounds.Top,
                                lineBounds.Bottom,
                                otherBounds.Top,
                                otherBounds.Bottom) > vertOverlay)
                            graph.Connect(line, other);
                    }
                }

                if (graph.Count <= 0)
                    continue;

                // find matching lines of tokens (should have the same font attributes)
                int order = 1;
                int index = 0;

                // Numbering starts at 1 for each group. A node linked to both style-matching and
                // non-matching tokens numbers every matching token in the group first and is
                // removed. index is not advanced after a removal because the graph shifts.
                while (index < graph.Count)
                {
                    LineNode node = graph[index];
                    TextStyle style = node.Line.bfn;

                    if (this.FindMatchingLine(style, node.Neighbors, precision) != null && !this.AllLinesMatch(style, node.Neighbors, precision))
                    {
                        foreach (TextLine line in group.bff)
                            if (style.a(line.bfn, precision))
                                line.bfr = order;

                        RemoveNode(node);
                        ++order;
                    }
                    else
                        ++index;
                }

                if (graph.Count <= 0)
                    continue;

                // Remaining nodes are pooled by style. Each new cluster collects every matching
                // line in the group, not just graph nodes, and is weighted by its character count.
                clusters.Clear();

                for (int i = 0; i < graph.Count; ++i)
                {
                    LineNode node = graph[i];
                    StyleCluster cluster = clusters.FirstOrDefault(item => item.Style.a(node.Line.bfn, precision));

                    if (cluster == null)
                    {
                        cluster = new StyleCluster(node.Line.bfn);
                        clusters.Add(cluster);
                        this.CollectMatchingLines(cluster.Style, group.bff, cluster.Lines, precision);
                        cluster.Order = PageLayoutAnalyzer.CountCharacters(cluster.Lines);
                    }

                    cluster.Nodes.Add(node);
                }

                // Clusters are sorted by ascending character count, so smaller style clusters
                // receive lower numbers.
                clusters.Sort((x, y) => Math.Sign(x.Order - y.Order));

                // Numbering stops early once removals have emptied the graph, and later clusters
                // keep their earlier bfr.
                for (int i = 0; graph.Count > 0 && i < clusters.Count; ++i)
                {
                    StyleCluster cluster = clusters[i];

                    foreach (TextLine line in cluster.Lines)
                        line.bfr = order;

                    foreach (LineNode node in cluster.Nodes)
                        RemoveNode(node);

                    ++order;
                }
            }
        }

        /// <summary>
        /// Runs the post-processing passes in a fixed order, because each later pass relies on the
        /// ordering left by the earlier ones. The callback receives stage 0 after deduplication, 1
        /// after merging and 2 after reading order; stages 0 and 2 are reported only when enabled.
        /// </summary>
        private void Process(ILayoutOptions options, LayoutProgressCallback callback)
        {
            foreach (RotationGroup group in this.RotationGroups)
            {
                // Sorts all lines by bfo, then cuts them into bands. A band runs from its first
                // line until QuadGeometry.k flags the baseline distance against precision times
                // the smaller c, and each band is resorted left to right.
                group.bff.Sort((x, y) => Math.Sign(x.bfo - y.bfo));
                int i = 0;
                int count = group.bff.Count;
                float precision = options.CoefPrecision;

                while (i < count)
                {
                    int start = i;
                    TextLine first = group.bff[i];
                    float height = first.bfn.c;
                    float baseline = first.bfo;
                    ++i;

                    for (; i < count; ++i)
                    {
                        TextLine line = group.bff[i];
                        float minHeight = Math.Min(height, line.bfn.c);

                        if (QuadGeometry.k(Math.Abs(baseline - line.bfo), precision * minHeight))
                            break;
                    }

                    group.bff.Sort(start, i - start, LeftToRightComparer.Instance);
                }
            }

            if (options.EnableDeduplication)
            {
                this.RemoveDuplicateLines(options);

                if (callback != null)
                    callback(this, 0);
            }

            this.MergeAdjacentLines(options);

            if (callback != null)
                callback(this, 1);

            if (options.EnableReadingOrder)
            {
                this.GroupOverlappingLines(options);

                if (callback != null)
                    callback(this, 2);
            }
        }

        /// <summary>
        /// Builds a new analyzer from the groups returned by group.d for the region and ratio,
        /// skipping null results. The result's PaintOperations list starts empty.
        /// </summary>
        public PageLayoutAnalyzer FilterByRegion(RectangleF region, float ratio)
        {
            PageLayoutAnalyzer result = new PageLayoutAnalyzer();

            foreach (RotationGroup group in this.RotationGroups)
            {
                RotationGroup filtered = group.d(region, ratio);

                if (filtered != null)
                    result.RotationGroups.Add(filtered);
            }

            return result;
        }

        /// <summary>
        /// Copies each group through group.e; PaintOperations are not carried over.
        /// </summary>
        public PageLayoutAnalyzer Copy()
        {
            PageLayoutAnalyzer result = new PageLayoutAnalyzer();

            foreach (RotationGroup group in this.RotationGroups)
                result.RotationGroups.Add(group.e());

            return result;
        }

        public static PageLayoutAnalyzer FromOperators(IList<OperatorBase> operators, RectangleF bounds, ILayoutOptions options = null, LayoutProgressCallback callback = null)
        {
            PageLayoutAnalyzer analyzer = new PageLayoutAnalyzer();
            int order = 0;
            OptionalContentState ocState = new OptionalContentState();
            LayerStack layers = new LayerStack();
            // A null options argument makes the analyzer supply its own defaults for both
            // collection and processing.
            analyzer.CollectOperators(operators, bounds, ref order, options ?? analyzer, ocState, layers);
            analyzer.Process(options ?? analyzer, callback);

            return analyzer;
        }

        /// <summary>
        /// Interprets the page's content stream with a LayoutInterpreter, using the user-to-device
        /// matrix and render size for the given resolution, then post-processes the result. A
        /// missing stream yields an empty layout.
        /// </summary>
        public static PageLayoutAnalyzer FromPage(Page page, ViewState viewState, float dpiX, float dpiY, ParseErrorMode errorMode, bool flag, ILayoutOptions options = null, LayoutProgressCallback callback = null)
        {
            PageLayoutAnalyzer analyzer = new PageLayoutAnalyzer();

            try
            {
                using (Stream stream = page.GetStream())
                {
                    if (stream != null)
                    {
                        PageResources resources = page.g_;
                        ContentStreamReader reader = new ContentStreamReader(page.Doc, stream, false, resources);
                        Matrix3x2 matrix = page.GetUserToDeviceMatrix(dpiX, dpiY, false);
                        SizeF size = page.GetRenderSize(dpiX, dpiY);
                        RectangleF bounds = new RectangleF(0.0f, 0.0f, size.Width, size.Height);

                        if (options == null)
                            options = analyzer;

                        new LayoutInterpreter(reader, matrix, resources, analyzer, bounds, errorMode, options, viewState, flag).dd();
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged as warnings and rethrown only when errorMode is
                // ParseErrorMode.c; otherwise whatever was collected before the failure is still
                // processed.
                EldeRaDocument.ParserLog?.AddItem(new LogEntryException(LogEntrySeverity.Warning, "Exception occurs when getting a page content stream.", exception));

                if (errorMode == ParseErrorMode.c)
                    throw;
            }

            analyzer.Process(options ?? analyzer, callback);

            return analyzer;
        }

        /// <summary>
        /// Defaults that the explicit ILayoutOptions members below return when no options object is
        /// given. Coefficients are scaled by font sizes where they are used.
        /// </summary>
        public const float DefaultPrecision = 0.25f;
        public const float DefaultTokenization = 0.08f;
        public const bool DefaultExtractImages = true;
        public const bool DefaultExtractPaths = false;
        public const float DefaultDuplicateTokens = 0.85f;
        public const float DefaultHorzOverlay = 0.1f;
        public const float DefaultVertOverlay = 0.12f;
        public const bool DefaultReadingOrder = true;
        public const float DefaultMinOverlapRatio = 0.1f;
        public const float AngleTolerance = 0.008726646f;

        float ILayoutOptions.CoefDuplicateTokens => PageLayoutAnalyzer.DefaultDuplicateTokens;

        float ILayoutOptions.CoefVertOverlay => PageLayoutAnalyzer.DefaultVertOverlay;

        float ILayoutOptions.CoefHorzOverlay => PageLayoutAnalyzer.DefaultHorzOverlay;

        float ILayoutOptions.CoefPrecision => PageLayoutAnalyzer.DefaultPrecision;

        float ILayoutOptions.CoefTokenization => PageLayoutAnalyzer.DefaultTokenization;

        bool ILayoutOptions.ExtractImages => PageLayoutAnalyzer.DefaultExtractImages;

        bool ILayoutOptions.ExtractPaths => PageLayoutAnalyzer.DefaultExtractPaths;

        /// <summary>
        /// Invisible text and deduplication default to on without named constants.
        /// </summary>
        bool ILayoutOptions.IncludeInvisibleText => true;

        bool ILayoutOptions.EnableReadingOrder => PageLayoutAnalyzer.DefaultReadingOrder;

        bool ILayoutOptions.EnableDeduplication => true;

        /// <summary>
        /// Filled during collection and left in place by the processing passes.
        /// </summary>
        public readonly List<RotationGroup> RotationGroups = new List<RotationGroup>();
        public readonly List<PaintOperation> PaintOperations = new List<PaintOperation>();

        /// <summary>
        /// Graph node for one token; Neighbors holds the lines it is linked to, and links are kept
        /// symmetric by LineGraph.Connect.
        /// </summary>
        private class LineNode
        {
            public readonly TextLine Line;
            public readonly HashSet<TextLine> Neighbors = new HashSet<TextLine>();

            public LineNode(TextLine line)
            {
                this.Line = line;
            }
        }

        /// <summary>
        /// Keyed by the node's line, so each token appears at most once in the graph.
        /// </summary>
        private class LineGraph : System.Collections.ObjectModel.KeyedCollection<TextLine, LineNode>
        {
            protected override TextLine GetKeyForItem(LineNode item)
            {
                return item.Line;
            }

            public void Connect(TextLine first, TextLine second)
            {
                // KeyedCollection creates its lookup dictionary only on the first Add, so
                // Dictionary is null while the graph is empty. After the first node is added it
                // exists, which is why the second lookup has no null check.
                if (Dictionary == null || !Dictionary.TryGetValue(first, out LineNode node))
                {
                    node = new LineNode(first);
                    Add(node);
                }

                node.Neighbors.Add(second);

                if (!Dictionary.TryGetValue(second, out node))
                {
                    node = new LineNode(second);
                    Add(node);
                }

                node.Neighbors.Add(first);
            }
        }

        /// <summary>
        /// Style bucket used for the final numbering pass. Lines lists every matching token in the
        /// rotation group, while Nodes lists only those still in the graph.
        /// </summary>
        private class StyleCluster
        {
            public readonly TextStyle Style;
            public int Order;
            public readonly List<TextLine> Lines = new List<TextLine>();
            public readonly List<LineNode> Nodes = new List<LineNode>();

            public StyleCluster(TextStyle style)
            {
                this.Style = style;
            }
        }

        /// <summary>
        /// Sorts a band left to right by bfp.X; when QuadGeometry.f accepts the two X values, it
        /// falls back to draw order bfl.
        /// </summary>
        private class LeftToRightComparer : IComparer<TextLine>
        {
            public int Compare(TextLine x, TextLine y)
            {
                if (QuadGeometry.f(x.bfp.X, y.bfp.X))
                    return x.bfl - y.bfl;
                else
                    return Math.Sign(x.bfp.X - y.bfp.X);
            }

            public static readonly LeftToRightComparer Instance = new LeftToRightComparer();
        }

        /// <summary>
        /// Orders by the left edge of the tight bfq box, which the neighbour scan in
        /// GroupOverlappingLines needs.
        /// </summary>
        private class BoundsXComparer : IComparer<TextLine>
        {
            public int Compare(TextLine x, TextLine y)
            {
                return Math.Sign(x.bfq.X - y.bfq.X);
            }

            public static readonly BoundsXComparer Instance = new BoundsXComparer();
        }

        /// <summary>
        /// Hands out a fresh id on every Push, because counter never decreases; Pop returns to the
        /// enclosing id, or to 0 at top level. For example, Push gives 1, Push gives 2, Pop returns
        /// to 1, and the next Push gives 3.
        /// </summary>
        private class LayerStack
        {
            private readonly List<int> ids = new List<int>();
            private int counter;
            private int current;

            public int CurrentLayerId => this.current;

            public void Push()
            {
                ++this.counter;
                this.ids.Add(this.counter);
                this.current = this.counter;
            }

            /// <summary>
            /// A Pop with nothing pushed leaves the current id at 0 instead of failing.
            /// </summary>
            public void Pop()
            {
                int count = this.ids.Count;

                if (count > 0)
                {
                    this.ids.RemoveAt(count - 1);

                    if (count > 1)
                        this.current = this.ids[count - 2];
                    else
                        this.current = 0;
                }
                else
                    this.current = 0;
            }
        }

        /// <summary>
        /// Content-stream interpreter that forwards drawn content to its owner analyzer, with its
        /// own order counter and layer stack. Marked-content begin and end calls mirror the push
        /// and pop done in CollectOperators.
        /// </summary>
        internal class LayoutInterpreter : ContentStreamInterpreter
        {
            public LayoutInterpreter(IContentContext context, Matrix3x2 matrix, PageResources resources, PageLayoutAnalyzer owner, RectangleF bounds, ParseErrorMode errorMode, ILayoutOptions options, ViewState viewState, bool flag)
                : base(context, matrix, resources, errorMode, viewState)
            {
                this.owner = owner;
                this.bounds = bounds;
                this.options = options;
                this.flag = flag;
            }

            protected override void BeginMarkedContent(PdfName tag)
            {
                base.BeginMarkedContent(tag);
                this.layers.Push();
            }

            protected override void BeginMarkedContentWithParams(PdfName tag, IPdfDict properties, PdfName name)
            {
                base.BeginMarkedContentWithParams(tag, properties, name);
                this.layers.Push();
            }

            protected override void EndMarkedContent()
            {
                base.EndMarkedContent();
                this.layers.Pop();
            }

            /// <summary>
            /// order advances for every image, including skipped ones, to keep numbering aligned
            /// with the stream.
            /// </summary>
            protected override void DoImage(PdfName name, PdfImageBase image)
            {
                if (this.options.ExtractImages && this.b())
                    this.owner.AddImage(image, this.d, this.bounds, this.order);

                ++this.order;
            }

            /// <summary>
            /// Builds the glyph sequence only when u.bl is set; as with images, order advances even
            /// when nothing is added.
            /// </summary>
            protected override void ShowTextWithPositioning(PdfArray array)
            {
                if (this.u.bl != null)
                {
                    Matrix3x2 matrix = this.u.c();
                    GlyphSequence glyphs = this.u.bl.k(this, array, true);

                    if (glyphs != null && glyphs.Count > 0 && this.b())
                        this.owner.AddText(glyphs, this.u, matrix, this.bounds, this.order, this.options, this.layers.CurrentLayerId);
                }

                ++this.order;
            }

            /// <summary>
            /// Path operators pass the PDF operator name through a together with the state d. order
            /// advances only when a path is recorded.
            /// </summary>
            protected override void StrokePath()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                this.owner.AddPaintOperation(this.e.c(), this.a(this, "S", this.d), this.d, this.order++);
            }

            /// <summary>
            /// The closing variants call j on their copy of the path before recording it.
            /// </summary>
            protected override void CloseAndStrokePath()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                GraphicsPath path = this.e.c();
                path.j();
                this.owner.AddPaintOperation(path, this.a(this, "s", this.d), this.d, this.order++);
            }

            protected override void FillPath()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                this.owner.AddPaintOperation(this.e.c(), this.a(this, "f", this.d), this.d, this.order++);
            }

            protected override void FillPathEvenOdd()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                this.owner.AddPaintOperation(this.e.c(), this.a(this, "f*", this.d), this.d, this.order++);
            }

            protected override void FillAndStrokePath()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                this.owner.AddPaintOperation(this.e.c(), this.a(this, "B", this.d), this.d, this.order++);
            }

            protected override void FillAndStrokePathEvenOdd()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                this.owner.AddPaintOperation(this.e.c(), this.a(this, "B*", this.d), this.d, this.order++);
            }

            protected override void CloseFillAndStrokePath()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                GraphicsPath path = this.e.c();
                path.j();
                this.owner.AddPaintOperation(path, this.a(this, "b", this.d), this.d, this.order++);
            }

            protected override void CloseFillAndStrokePathEvenOdd()
            {
                if (!this.options.ExtractPaths || !this.b())
                    return;

                GraphicsPath path = this.e.c();
                path.j();
                this.owner.AddPaintOperation(path, this.a(this, "b*", this.d), this.d, this.order++);
            }

            /// <summary>
            /// Records nothing for a path that ends without painting.
            /// </summary>
            protected override void EndPath()
            {
            }

            /// <summary>
            /// Clip operators are recorded whenever ExtractPaths is on, without the b() check used
            /// for painting operators.
            /// </summary>
            protected override void ClipNonZero()
            {
                if (!this.options.ExtractPaths)
                    return;

                this.owner.AddPaintOperation(this.e.c(), this.a(this, "W", this.d), this.d, this.order++);
            }

            protected override void ClipEvenOdd()
            {
                if (!this.options.ExtractPaths)
                    return;

                this.owner.AddPaintOperation(this.e.c(), this.a(this, "W*", this.d), this.d, this.order++);
            }

            public readonly PageLayoutAnalyzer owner;
            private int order;
            private RectangleF bounds;
            private ILayoutOptions options;
            private bool flag;

            private readonly LayerStack layers = new LayerStack();
        }
    }
}
