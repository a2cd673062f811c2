/*
 * Groups recognized words into text lines and turns those lines into a page text map. LayoutBlocks
 * and LayoutToPage first wrap each layout baseline in a TextLineGroup. BuildLines then sorts each
 * group's tokens by word start index and places each one into the group's current line. A token
 * joins that line when it overlaps it vertically and has a horizontal slot; otherwise it starts a
 * new line. LayoutToPage then sorts all lines by their smallest start index and emits one
 * paragraph per line, building runs, fragments and character segments and appending their text to
 * one page string. The ref-passed helper structs carry per-block and per-line state between these
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Recognition;
using GrapeCity.Documents.ColorSpaces;
namespace GrapeCity.Documents.Fonts
{
    internal class LineBuilder
    {
        /// <summary>
        /// Maps each source object to its clone during Clone, so an object reached along several
        /// references, back-references included, is copied once and shared.
        /// </summary>
        internal class CloneContext : Dictionary<object, object>
        {
            /// <summary>
            /// Returns false and default(T) when the key is absent; a stored value is cast to T,
            /// which throws if it has another type.
            /// </summary>
            public bool TryGet<T>(object key, out T value)
            {
                object found;
                if (TryGetValue(key, out found))
                {
                    value = (T)found;
                    return true;
                }
                value = default(T);
                return false;
            }
        }

        /// <summary>
        /// Holds one TextLineGroup per layout baseline, filled by BuildBlocks; LayoutBlocks hands
        /// this list out and replaces it with an empty one.
        /// </summary>
        public List<TextLineGroup> Blocks = new List<TextLineGroup>();

        /// <summary>
        /// Returns the position in line where token keeps left-to-right order without clashing with
        /// its neighbours, or -1 when it fits nowhere and the caller must open a new line. line is
        /// never empty here, because every line is created holding one token.
        /// </summary>
        private int FindInsertIndex(TextLine line, TextToken token)
        {
            ScanState state = default(ScanState);
            state.Token = token;
            state.Bounds = state.Token.Word.LineBounds;
            int index = 0;
            for (; index < line.Count; index++)
            {
                RectangleF bounds = line[index].Word.LineBounds;
                // The first token whose left edge compares with the new token's left edge under
                // FloatComparer.IsLessOrEqual marks the insertion point.
                if (FloatComparer.IsLessOrEqual(state.Bounds.Left, bounds.Left))
                {
                    break;
                }
            }
            // Goes before every existing token, so only the right-hand neighbour is checked.
            if (index == 0)
            {
                if (CanInsertBefore(line[0], ref state))
                {
                    return 0;
                }
                return -1;
            }
            // Goes after every existing token, so only the left-hand neighbour is checked.
            if (index == line.Count)
            {
                if (CanInsertAfter(line[line.Count - 1], ref state))
                {
                    return line.Count;
                }
                return -1;
            }
            // Between two tokens, both neighbours must accept it.
            if (CanInsertBefore(line[index], ref state) && CanInsertAfter(line[index - 1], ref state))
            {
                return index;
            }
            return -1;
        }

        /// <summary>
        /// Accepts when the new token ends at or before next starts. If the boxes overlap, it still
        /// accepts when the new token's last glyph starts strictly left of next's first glyph.
        /// Example: new token 10 to 30 and next 25 to 50 overlap, but a last glyph at 24 against a
        /// first glyph at 25 passes.
        /// </summary>
        private static bool CanInsertBefore(TextToken next, ref ScanState state)
        {
            if (FloatComparer.IsLessOrEqual(state.Bounds.Right, next.Word.LineBounds.Left))
            {
                return true;
            }
            RectangleF last = state.Token.Word[state.Token.Word.Count - 1].Bounds;
            RectangleF first = next.Word[0].Bounds;
            return FloatComparer.IsLess(last.Left, first.Left);
        }

        /// <summary>
        /// Mirrors CanInsertBefore, but the box test is strict: the new token must start past
        /// previous's right edge. Otherwise its first glyph must start at or right of previous's
        /// last glyph.
        /// </summary>
        private static bool CanInsertAfter(TextToken previous, ref ScanState state)
        {
            if (FloatComparer.IsGreater(state.Bounds.Left, previous.Word.LineBounds.Right))
            {
                return true;
            }
            RectangleF first = state.Token.Word[0].Bounds;
            RectangleF last = previous.Word[previous.Word.Count - 1].Bounds;
            return FloatComparer.IsGreaterOrEqual(first.Left, last.Left);
        }

        /// <summary>
        /// Makes the token the sole member of a new line appended to the block and links both
        /// back-references. It resets the tracked vertical span to the token's full bounds; from
        /// then on the old line takes no more tokens.
        /// </summary>
        private static void StartNewLine(ref BlockRef block, ref LineState line, ref TokenRef token, ref BoundsRef bounds)
        {
            line.Line = new TextLine();
            block.Block.Lines.Add(line.Line);
            line.Line.Block = block.Block;
            line.Line.Add(token.Token);
            token.Token.Line = line.Line;
            line.MinTop = bounds.Bounds.Top;
            line.MaxBottom = bounds.Bounds.Bottom;
        }

        /// <summary>
        /// For each block, walks tokens in start-index order and only ever adds to the most recent
        /// line, so a token can never join an earlier line of the same block.
        /// </summary>
        private void BuildLines(LineComparer comparer)
        {
            float threshold = comparer.Options.CoefVertLinearization;
            using (List<TextLineGroup>.Enumerator groups = Blocks.GetEnumerator())
            {
                while (groups.MoveNext())
                {
                    BlockRef block;
                    block.Block = groups.Current;
                    // The sort by Word.StartIndex fixes the visiting order, which decides which
                    // token opens each line.
                    block.Block.Fragments.Sort(comparer.CompareByOrder);
                    LineState line;
                    // Line state is reset for each block, so a line never spans two blocks.
                    line.Line = null;
                    line.MinTop = float.MaxValue;
                    line.MaxBottom = float.MinValue;
                    using (List<TextToken>.Enumerator tokens = block.Block.Fragments.GetEnumerator())
                    {
                        while (tokens.MoveNext())
                        {
                            TokenRef token;
                            token.Token = tokens.Current;
                            BoundsRef bounds;
                            bounds.Bounds = token.Token.Word.FullBounds;
                            // The value compares the line's accumulated vertical span with the
                            // token's full bounds; a result under CoefVertLinearization starts a
                            // new line.
                            float overlap = BitFlags.Overlap(line.MinTop, line.MaxBottom, bounds.Bounds.Top, bounds.Bounds.Bottom);
                            if (line.Line == null || overlap < threshold)
                            {
                                StartNewLine(ref block, ref line, ref token, ref bounds);
                            }
                            else
                            {
                                // A vertically matching token still needs a horizontal slot, and
                                // -1 also starts a new line.
                                int index = FindInsertIndex(line.Line, token.Token);
                                if (index < 0)
                                {
                                    StartNewLine(ref block, ref line, ref token, ref bounds);
                                }
                                else
                                {
                                    line.Line.Insert(index, token.Token);
                                    token.Token.Line = line.Line;
                                    // The line's span grows with each member, so later tokens are
                                    // tested against the union of all of them.
                                    line.MinTop = System.Math.Min(line.MinTop, bounds.Bounds.Top);
                                    line.MaxBottom = System.Math.Max(line.MaxBottom, bounds.Bounds.Bottom);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends one TextChar of the given width to row and records its text in span.Segments
        /// under the next per-line index. That index keeps the creation order from before
        /// TextFormatting.Reorder runs.
        /// </summary>
        private static TextFormatting.FormattedText AddSegment(TextRunFragment row, string text, float width, TextGlyph glyph, ref SpanState span, ref BuildState state)
        {
            TextChar segment = new TextChar();
            segment.Width = width;
            segment.Length = text.Length;
            TextFormatting.FormattedText formatted = new TextFormatting.FormattedText();
            formatted.Segment = segment;
            formatted.Text = text;
            formatted.Index = state.Index;
            int index = state.Index;
            state.Index = index + 1;
            row.Add(segment);
            span.Segments.Add(formatted);
            return formatted;
        }

        /// <summary>
        /// Emits state.Line[start] through state.Line[start + count - 1] into the current output
        /// line. The first pass unions the tokens' padded bounds vertically, so every fragment
        /// opened in this call gets the same top and height.
        /// </summary>
        private static void AddTokens(int start, int count, ref SpanState span, ref BuildState state)
        {
            float top = float.MaxValue;
            float bottom = float.MinValue;
            for (int i = 0; i < count; i++)
            {
                RectangleF bounds = state.Line[i + start].Word.GetPaddedBounds();
                top = System.Math.Min(top, bounds.Top);
                bottom = System.Math.Max(bottom, bounds.Bottom);
            }
            TextRunFragment row = null;
            ColorSpaces.TextRun column = null;
            for (int i = 0; i < count; i++)
            {
                TextLine2 word = state.Line[i + start].Word;
                // An earlier fragment in this output line, possibly from the previous AddTokens
                // call, means a preceding word exists and its gap must be handled. The first call
                // for a line always sees an empty run at i = 0, so i + start - 1 is never
                // negative.
                if (state.Run.Count > 0)
                {
                    row = state.Run[state.Run.Count - 1];
                    TextLine2 previous = state.Line[i + start - 1].Word;
                    float gap = word.FullBounds.X - previous.FullBounds.Right;
                    // A gap wider than CoefSpacing times the larger horizontal scale becomes a
                    // space segment that wide. Example: spacing 0.3 with scales 1 and 1.2 gives a
                    // limit of 0.36, so a gap of 2 adds a space 2 wide.
                    if (gap > span.Spacing * System.Math.Max(previous.Attributes.HorizontalScale, word.Attributes.HorizontalScale))
                    {
                        AddSegment(row, " ", gap, null, ref span, ref state);
                    }
                    else if (previous.StartIndex == word.StartIndex && previous.IsRightToLeft && word.HasHyphen)
                    {
                        // Reached with a small gap when the previous word is right-to-left, shares
                        // the current word's start index, and the current word has a hyphen; a
                        // space is still inserted.
                        AddSegment(row, " ", gap, null, ref span, ref state);
                    }
                    else
                    {
                        // Otherwise the gap, even a negative one, is folded into the last
                        // segment's width so the segments keep adding up to the row width.
                        row[row.Count - 1].Width += gap;
                    }
                    // The row width grows by the gap in every branch, matching the segment widths
                    // above.
                    row.Bounds.Width += gap;
                }
                // A new run opens for the first word or when the attributes differ beyond the
                // tolerance; any gap handled above stays on the previous row.
                if (row == null || !row.Run.Attrs.MatchesWithin(word.Attributes, 0.000666f))
                {
                    column = new ColorSpaces.TextRun();
                    state.Box.Runs.Add(column);
                    column.Paragraph = state.Box;
                    column.Attrs = word.Attributes;
                    row = new TextRunFragment();
                    state.Run.Add(row);
                    column.Add(row);
                    row.Line = state.Run;
                    row.Run = column;
                    row.Baseline = word.Baseline;
                    row.Bounds = word.GetPaddedBounds();
                    // The vertical extent comes from the whole token range, not from this word
                    // alone.
                    row.Bounds.Y = top;
                    row.Bounds.Height = bottom - top;
                    row.Matrix = word.Transform;
                    for (int j = 0; j < word.Count; j++)
                    {
                        TextGlyph glyph = word[j];
                        AddSegment(row, glyph.GetText(), glyph.Advance, glyph, ref span, ref state);
                    }
                    // A new row starts with the word's padded width, so glyph advances are not
                    // added to it.
                    continue;
                }
                for (int j = 0; j < word.Count; j++)
                {
                    TextGlyph glyph = word[j];
                    // A word with matching attributes extends the current row by each glyph's
                    // advance.
                    row.Bounds.Width += glyph.Advance;
                    AddSegment(row, glyph.GetText(), glyph.Advance, glyph, ref span, ref state);
                }
            }
        }

        /// <summary>
        /// Gathers every line from all blocks, sorts them by smallest word start index, and makes
        /// each one a paragraph holding one output line; lines are joined by CRLF in the page
        /// string.
        /// </summary>
        private PageTextMap BuildPageContext(Page page, LineComparer comparer)
        {
            SpanState span;
            span.Spacing = comparer.Options.CoefSpacing;
            List<TextLine> lines = new List<TextLine>();
            foreach (TextLineGroup block in Blocks)
            {
                lines.AddRange(block.Lines);
            }
            lines.Sort(comparer.CompareByMinOrder);
            PageTextMap context = new PageTextMap(page);
            // One LineTransform per distinct block angle, shared by all lines at that angle.
            Dictionary<float, LineTransform> fonts = new Dictionary<float, LineTransform>();
            StringBuilder text = new StringBuilder();
            span.Segments = new List<TextFormatting.FormattedText>();
            BuildState state = default(BuildState);
            int i;
            for (i = 0; i < lines.Count; i++)
            {
                if (i > 0)
                {
                    // The separator is appended before StartIndex is read, so it belongs to no
                    // paragraph or line.
                    text.Append("\r\n");
                }
                state.Line = lines[i];
                LineTransform font = null;
                // The Angle of the line's source baseline is the cache key.
                if (!fonts.TryGetValue(state.Line.Block.Source.Angle, out font))
                {
                    font = new LineTransform(state.Line.Block.Source.Angle);
                    fonts.Add(state.Line.Block.Source.Angle, font);
                }
                state.Box = new TextParagraph();
                context.ParagraphList.Add(state.Box);
                state.Box.TextMap = context;
                state.Box.Transform = font;
                state.Box.StartIndex = text.Length;
                state.Run = new ColorSpaces.TextLine();
                state.Box.Add(state.Run);
                state.Run.Paragraph = state.Box;
                state.Run.StartIndex = text.Length;
                // Segments and their indices are kept per line.
                span.Segments.Clear();
                state.Index = 0;
                int leading;
                // Counts the leading tokens that have TokenFlags.b; a flagged token after the
                // first unflagged one stays with the rest.
                for (leading = 0; leading < state.Line.Count && (state.Line[leading].Flags & TokenFlags.b) != 0; leading++)
                {
                }
                // The flagged prefix gets its own AddTokens call, so its vertical extent is
                // computed apart from the remaining tokens.
                if (leading > 0)
                {
                    AddTokens(0, leading, ref span, ref state);
                }
                AddTokens(leading, state.Line.Count - leading, ref span, ref state);
                // Text is appended in the order span.Segments has after TextFormatting.Reorder.
                // Each segment's Start is its offset in the page string, so the offsets follow
                // that order while the fragments keep creation order.
                TextFormatting.Reorder(span.Segments);
                foreach (TextFormatting.FormattedText item in span.Segments)
                {
                    item.Segment.Start = text.Length;
                    text.Append(item.Text);
                }
                state.Run.Length = text.Length - state.Run.StartIndex;
                context.Add(state.Run);
                state.Box.Length = text.Length - state.Box.StartIndex;
                state.Box.UpdateRunBounds();
            }
            context.Text = text.ToString();
            return context;
        }

        /// <summary>
        /// Wraps each baseline in a group, builds the lines, and then reports LinesCreated to
        /// callback when one is given.
        /// </summary>
        private void BuildBlocks(PageContentLayout layout, AcrobatLikeRecognitionOptions options, LineComparer comparer, LayoutCallback callback)
        {
            foreach (PageLayout2 baseline in layout.Baselines)
            {
                Blocks.Add(new TextLineGroup(baseline));
            }
            BuildLines(comparer);
            if (callback != null)
            {
                callback(this, LayoutStep.LinesCreated);
            }
        }

        /// <summary>
        /// Deep-copies Blocks through one shared CloneContext, so an object reached from several
        /// blocks maps to a single clone.
        /// </summary>
        public LineBuilder Clone()
        {
            CloneContext context = new CloneContext();
            LineBuilder clone = new LineBuilder();
            foreach (TextLineGroup block in Blocks)
            {
                clone.Blocks.Add(block.Clone(context));
            }
            return clone;
        }

        /// <summary>
        /// Returns the built groups and leaves this builder with an empty Blocks, so a later call
        /// starts fresh and cannot change the returned list.
        /// </summary>
        public List<TextLineGroup> LayoutBlocks(PageContentLayout layout, AcrobatLikeRecognitionOptions options, LayoutCallback callback)
        {
            LineComparer comparer = new LineComparer(options);
            BuildBlocks(layout, options, comparer, callback);
            List<TextLineGroup> blocks = Blocks;
            Blocks = new List<TextLineGroup>();
            return blocks;
        }

        /// <summary>
        /// Unlike LayoutBlocks, leaves the built groups in Blocks after returning.
        /// </summary>
        public PageTextMap LayoutToPage(Page page, PageContentLayout layout, AcrobatLikeRecognitionOptions options, LayoutCallback callback)
        {
            LineComparer comparer = new LineComparer(options);
            BuildBlocks(layout, options, comparer, callback);
            return BuildPageContext(page, comparer);
        }

        private class LineComparer
        {
            public readonly AcrobatLikeRecognitionOptions Options;

            public LineComparer(AcrobatLikeRecognitionOptions options)
            {
                Options = options;
            }

            /// <summary>
            /// Returns the sign of the Word.StartIndex difference: -1, 0 or 1.
            /// </summary>
            public int CompareByOrder(TextToken x, TextToken y)
            {
                return System.Math.Sign(x.Word.StartIndex - y.Word.StartIndex);
            }

            /// <summary>
            /// Orders lines by the smallest start index among their tokens.
            /// </summary>
            public int CompareByMinOrder(TextLine x, TextLine y)
            {
                return System.Math.Sign(x.GetMinOrder() - y.GetMinOrder());
            }
        }

        /// <summary>
        /// Holds the token being placed and its line bounds, shared by FindInsertIndex and its two
        /// checks.
        /// </summary>
        private struct ScanState
        {
            public RectangleF Bounds;

            public TextToken Token;
        }

        private struct BlockRef
        {
            public TextLineGroup Block;
        }

        /// <summary>
        /// Holds the line currently taking tokens and the union of its members' full-bounds tops
        /// and bottoms.
        /// </summary>
        private struct LineState
        {
            public TextLine Line;

            public float MinTop;

            public float MaxBottom;
        }

        private struct TokenRef
        {
            public TextToken Token;
        }

        private struct BoundsRef
        {
            public RectangleF Bounds;
        }

        /// <summary>
        /// Segments collects one line's formatted pieces, and Spacing holds CoefSpacing.
        /// </summary>
        private struct SpanState
        {
            public List<TextFormatting.FormattedText> Segments;

            public float Spacing;
        }

        /// <summary>
        /// Index numbers the segments within the source Line; Run and Box are the output line and
        /// paragraph being filled.
        /// </summary>
        private struct BuildState
        {
            public int Index;

            public TextLine Line;

            public ColorSpaces.TextLine Run;

            public TextParagraph Box;
        }
    }
}
