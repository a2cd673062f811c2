/*
 * Builds a searchable, editable map of a page's recognized text. The whole page text is one string
 * (Text), and every line, paragraph, run, fragment and char refers into it by start index and
 * length. Positions are given as a line index plus a char position, and are turned into fragment
 * lists and text by BuildFragment. Hit tests rotate the point into each line's frame. Edits go
 * through TextRunMapper against the page's operator list, then rewrite the page content and mark
 * the map invalid, so every later checked call throws and a new map must be created.
 */
namespace GrapeCity.Documents.ColorSpaces
{
    using Common;
    using Drawing;
    using Fonts;
    using Pdf;
    using Pdf.Layers;
    using Pdf.Recognition;
    using Pdf.TextMap;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Numerics;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using OperatorList = Pdf.Operators.OperatorList;
    using OperatorListBuilder = Pdf.Operators.OperatorListBuilder;

    /// <summary>
    /// Each item is a TextLine. Coordinate and text queries go through the lines, but the raw List
    /// indexer and enumerator skip the invalidation check; only the interface members do that
    /// check.
    /// </summary>
    internal class PageTextMap : List<TextLine>, ITextMap, IReadOnlyList<ITextLine>
    {
        /// <summary>
        /// Set after any edit has rewritten the page content; ThrowIfInvalid then rejects the
        /// public queries and edits.
        /// </summary>
        internal bool IsInvalidated;

        public readonly Page OwnerPage;

        /// <summary>
        /// Needed by ReplaceText, DeleteText and SetTextRenderingAttrs; null unless Create or
        /// CreateFromView was called with includeOpList.
        /// </summary>
        public OperatorList Operators;

        public string Text;

        /// <summary>
        /// Kept beside the line list; each TextParagraph refers into the same Text by its own
        /// StartIndex and Length.
        /// </summary>
        public readonly List<TextParagraph> ParagraphList = new List<TextParagraph>();

        public PageTextMap(Page page)
        {
            OwnerPage = page;
        }

        internal void ThrowIfInvalid()
        {
            if (IsInvalidated)
                throw new InvalidOperationException(Pdf.Localization.Strings.TextMapOutOfDate);
        }

        /// <summary>
        /// A length of -1 is stored as is by BuildFragment for a first line, meaning the rest of
        /// that line from startIndex.
        /// </summary>
        private void AddLineFragment(int lineIndex, int startIndex, int length, TextMapFragment textMapFragment)
        {
            var t = new TextLineFragment
            {
                LineIndex = lineIndex,
                StartIndex = startIndex,
                Length = length
            };
            textMapFragment.Add(t);
        }

        /// <summary>
        /// StartIndex 0 with Length -1 marks a line that is covered from its start to its end.
        /// </summary>
        private void AddWholeLine(int lineIndex, TextMapFragment textMapFragment)
        {
            var t = new TextLineFragment
            {
                LineIndex = lineIndex,
                StartIndex = 0,
                Length = -1
            };
            textMapFragment.Add(t);
        }

        /// <summary>
        /// Inclusive char positions on both ends. A char index past the end of a line is clamped to
        /// that line's last char. On one line, positions 2 and 5 of a 10-char line give a length of
        /// 4, and positions 2 and 20 give 8. On several lines, the first line runs from charIndex1
        /// to its end, the lines between are taken whole, and the last line runs from its start.
        /// The text between two lines comes from the page text itself.
        /// </summary>
        private void BuildFragment(int lineIndex1, int charIndex1, int lineIndex2, int charIndex2, out TextMapFragment fragment, out string text)
        {
            fragment = new TextMapFragment();
            int i1;
            int i2;
            var len1 = this[lineIndex1].CharCount;

            if (lineIndex1 == lineIndex2)
            {
                int len;
                if (charIndex2 >= len1)
                    len = len1 - charIndex1;
                else
                    len = charIndex2 - charIndex1 + 1;
                // Reached when charIndex1 is past the end of the line or after charIndex2; the
                // fragment is then left empty.
                if (len <= 0)
                {
                    text = string.Empty;
                    return;
                }
                GetTextRange(lineIndex1, charIndex1, len, out i1, out i2);
                AddLineFragment(lineIndex1, charIndex1, len, fragment);
                // The substring spans from the lowest to the highest char Start among the chosen
                // chars, so chars stored out of text order are still covered.
                text = Text.Substring(i1, i2 - i1 + 1);
                return;
            }

            var sb = new StringBuilder();
            var len2 = this[lineIndex2].CharCount;

            // A start position at or beyond the end of the first line adds nothing from that line.
            if (charIndex1 < len1)
            {
                GetTextRange(lineIndex1, charIndex1, len1 - charIndex1, out i1, out i2);
                AddLineFragment(lineIndex1, charIndex1, -1, fragment);
                sb.Append(Text.Substring(i1, i2 - i1 + 1));
            }

            for (var l = lineIndex1 + 1; l <= lineIndex2 - 1; l++)
            {
                // A separator is added only after some text, so a range whose first line added
                // nothing does not begin with a line break.
                if (sb.Length > 0)
                    sb.Append(GetLineSeparator(l - 1, l));
                AddWholeLine(l, fragment);
                sb.Append(Text.Substring(this[l].StartIndex, this[l].Length));
            }

            // A negative end position leaves out the last line entirely.
            if (charIndex2 >= 0)
            {
                int len;
                if (charIndex2 < len2) len = charIndex2 + 1;
                else len = len2;
                GetTextRange(lineIndex2, 0, len, out i1, out i2);
                AddLineFragment(lineIndex2, 0, len, fragment);
                if (sb.Length > 0)
                    sb.Append(GetLineSeparator(lineIndex2 - 1, lineIndex2));
                sb.Append(Text.Substring(i1, i2 - i1 + 1));
            }

            text = sb.ToString();
        }

        /// <summary>
        /// Gets text of the whole page.
        /// </summary>
        public string GetText()
        {
            ThrowIfInvalid();
            return Text;
        }

        /// <summary>
        /// Gets coordinates of text fragment described by given <see cref="TextLineFragment"/>.
        /// </summary>
        public Quadrilateral GetCoords(TextLineFragment fragment)
        {
            ThrowIfInvalid();
            return this[fragment.LineIndex].GetCoords(fragment.StartIndex, fragment.Length);
        }

        /// <summary>
        /// Gets coordinates of text fragment described by given <see cref="TextLineFragment"/>.
        /// </summary>
        public PointF[] GetPoints(TextLineFragment fragment)
        {
            ThrowIfInvalid();
            return this[fragment.LineIndex].GetPoints(fragment.StartIndex, fragment.Length);
        }

        /// <summary>
        /// Gets text of text fragment described by given <see cref="TextLineFragment"/>.
        /// </summary>
        public string GetText(TextLineFragment fragment)
        {
            ThrowIfInvalid();
            return this[fragment.LineIndex].GetText(fragment.StartIndex, fragment.Length);
        }

        /// <summary>
        /// Returns the first line that reports a hit. If no line reports one, it picks the nearest
        /// line from the state collected during the scan. The order is: the nearer of the left and
        /// right candidates, then the fallback line, then the last line. With no candidate at all,
        /// both indices are -1 and IsInside stays false.
        /// </summary>
        public HitTestInfo HitTest(float x, float y)
        {
            ThrowIfInvalid();
            var result = new HitTestInfo();
            var arg = HitTestState.Empty;
            var point = PointF.Empty;
            LineTransform dir = null;
            for (var i = 0; i < Count; i++)
            {
                var l = this[i];
                // Consecutive lines usually share one transform, so the rotation by the negative
                // line angle is only recomputed when the transform changes.
                if (l.Transform != dir)
                {
                    dir = l.Transform;
                    var cos = (float)Math.Cos(-dir.Angle);
                    var sin = (float)Math.Sin(-dir.Angle);
                    point = BitFlags.Rotate(x, y, cos, sin);
                }

                // Each line updates arg with its candidate data, so the order of the scan matters
                // for the fallback pick below.
                if (l.HitTest(i, point, ref arg))
                {
                    result.Pos.LineIndex = i;
                    result.IsInside = true;
                    l.HitTestChar(point, out result.Pos.CharIndex, out result.Pos.IsTrailing, out result.Bounds);
                    return result;
                }
            }

            int index = -1;
            if (arg.LeftIndex >= 0 && arg.RightIndex >= 0)
            {
                // When the two distances are equal, the left candidate wins.
                index = arg.RightDistance < arg.LeftDistance ? arg.RightIndex : arg.LeftIndex;
            }
            else if (arg.LeftIndex >= 0)
                index = arg.LeftIndex;
            else
                index = arg.RightIndex;

            if (index < 0)
                index = arg.FallbackIndex;
            if (index < 0)
                index = arg.LastIndex;

            if (index >= 0)
            {
                var line = this[index];
                // The chosen line may not be the last one rotated for, so the point is projected
                // again with that line's own inverse angle.
                var projPoint = BitFlags.Rotate(x, y, line.Transform.InverseCos, line.Transform.InverseSin);
                result.Pos.LineIndex = index;
                result.IsInside = false;
                line.HitTestChar(projPoint, out result.Pos.CharIndex, out result.Pos.IsTrailing, out result.Bounds);
            }
            else
            {
                result.Pos.LineIndex = -1;
                result.Pos.CharIndex = -1;
            }
            return result;
        }

        /// <summary>
        /// Grows from pos in both directions over chars that are all whitespace or all
        /// non-whitespace, the same kind as the char at pos. In "ab cd" at position 4 ('d'), it
        /// goes left to 3 and stops at the space, and goes right to 5, which is the line end. The
        /// result is start 3 and length 2. A click on a space selects the whole run of spaces.
        /// </summary>
        public void GetWord(MapPos pos, out int startIndex, out int length, out Quadrilateral coords)
        {
            ThrowIfInvalid();
            ITextLine l = this[pos.LineIndex];
            int count = l.Count;
            bool space = string.IsNullOrWhiteSpace(l.GetText(pos.CharIndex, 1));

            startIndex = pos.CharIndex - 1;
            while (startIndex >= 0 && string.IsNullOrWhiteSpace(l.GetText(startIndex, 1)) == space)
                --startIndex;
            ++startIndex;

            int endIndex = pos.CharIndex + 1;
            while (endIndex < count && string.IsNullOrWhiteSpace(l.GetText(endIndex, 1)) == space)
                ++endIndex;

            coords = l.GetCoords(startIndex, endIndex - startIndex);
            length = (endIndex - startIndex);
        }

        /// <summary>
        /// Maps an index into Text to a line and a char position, counting chars across the line's
        /// run fragments. It returns false with pos -1 when the index falls in the gap before a
        /// line, for example between lines at [0,5) and [6,10) for index 5. An index past every
        /// line gives the last line and its last char, also with false.
        /// </summary>
        public bool FindLineOfChar(int index, out int line, out int pos)
        {
            int lineCount = Count;
            line = 0;
            while (line < lineCount)
            {
                var l = this[line];
                // Lines are expected to be in ascending text order; the first line ending after
                // the index is the only one that can hold it.
                if (index < l.StartIndex + l.Length)
                {
                    if (index < l.StartIndex)
                    {
                        pos = -1;
                        return false;
                    }
                    pos = 0;
                    for (var rf = 0; rf < l.Count; rf++)
                    {
                        var rs = l[rf];
                        var x = 0;
                        while (x < rs.Count)
                        {
                            var c = rs[x];
                            // A char can cover several text positions (Start to End), so a match
                            // is a range test, not an equality test.
                            if (index >= c.Start && index < c.End)
                                return true;
                            x++;
                            pos++;
                        }
                    }
                }
                line++;
            }

            line = lineCount - 1;
            pos = this[line].CharCount - 1;
            return false;
        }

        /// <summary>
        /// Finds every occurrence in the page text, either by regex, with case folding when
        /// MatchCase is off, or by plain search with the match-case and whole-word options. Each
        /// occurrence is converted to a fragment and its quadrilaterals, then passed to the
        /// callback, one call per occurrence in the order found.
        /// </summary>
        public void FindText(FindTextParams findTextParams, FindTextCallback callback)
        {
            this.ThrowIfInvalid();
            Tuple<int, int>[] tags;
            if (findTextParams.Regex)
            {
                var reOptions = findTextParams.MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
                var re = new Regex(findTextParams.Text, reOptions);
                var matches = re.Matches(this.Text);
                if (matches == null || matches.Count <= 0)
                    return;
                tags = new Tuple<int, int>[matches.Count];
                for (int i = 0; i < matches.Count; ++i)
                    tags[i] = new Tuple<int, int>(matches[i].Index, matches[i].Length);
            }
            else
            {
                var found = BitFlags.FindAll(findTextParams.Text, Text, 0, Text.Length, int.MaxValue, true, findTextParams.MatchCase, findTextParams.WholeWord);
                if (found == null || found.Count <= 0)
                    return;
                tags = new Tuple<int, int>[found.Count];
                for (int i = 0; i < found.Count; ++i)
                    tags[i] = new Tuple<int, int>(found[i], findTextParams.Text.Length);
            }

            string nearText = null;
            int nearPos = 0;
            for (int iF = 0; iF < tags.Length; iF++)
            {
                int start = tags[iF].Item1;
                int length = tags[iF].Item2;

                int line1;
                int pos1;
                int line2;
                int pos2;
                // An occurrence whose first or last char is not inside a recognized char, such as
                // one starting on a line separator, is skipped silently.
                if (!FindLineOfChar(start, out line1, out pos1))
                    continue;
                if (!FindLineOfChar(start + length - 1, out line2, out pos2))
                    continue;
                // BuildFragment needs the end not to come before the start on one line, so the two
                // positions are ordered here.
                if (line1 == line2 && pos1 > pos2)
                    BitFlags.Swap(ref pos1, ref pos2);
                this.BuildFragment(line1, pos1, line2, pos2, out var fragmentMap, out var fragmentText);
                // nearText and nearPos are passed by ref and carried from one match to the next.
                BitFlags.GetNearText(Text, start, length, ref nearText, ref nearPos);
                var bounds = new Quadrilateral[fragmentMap.Count];
                for (int i = 0; i < bounds.Length; i++)
                    bounds[i] = GetCoords(fragmentMap[i]);
                var position = new FoundPosition(nearText, nearPos, fragmentMap, bounds);
                // Lets the callback tell which page a hit came from when several pages are
                // searched.
                position.PageIndex = OwnerPage.Index;
                callback(position);
            }
        }

        public bool IsEmpty()
        {
            return Count <= 0;
        }

        /// <summary>
        /// Gets a fragment of a text map from first to second position.
        /// </summary>
        /// <param name="fragment">Fragment data.</param>
        /// <param name="fragmentText">Fragment text.</param>
        public void GetFragment(MapPos first, MapPos second, out TextMapFragment fragment, out string fragmentText)
        {
            ThrowIfInvalid();
            // The two positions may be given in either order; after the swap, first is never after
            // second in line order.
            if (first.LineIndex > second.LineIndex || first.LineIndex == second.LineIndex && first.PosInLine > second.PosInLine)
            {
                BitFlags.Swap(ref first, ref second);
            }
            BuildFragment(first.LineIndex, first.PosInLine, second.LineIndex, second.PosInLine, out fragment, out fragmentText);
        }

        /// <summary>
        /// Gets a fragment of a text map up to a given position.
        /// </summary>
        /// <param name="result">Fragment data.</param>
        /// <param name="fragmentText">Fragment text.</param>
        public void GetFragmentToPos(MapPos pos, out TextMapFragment result, out string fragmentText)
        {
            ThrowIfInvalid();
            BuildFragment(0, 0, pos.LineIndex, pos.PosInLine, out result, out fragmentText);
        }

        /// <summary>
        /// Gets a fragment of a text map from given position to the end.
        /// </summary>
        /// <param name="result">Fragment data.</param>
        /// <param name="fragmentText">Fragment text.</param>
        public void GetFragmentFromPos(MapPos pos, out TextMapFragment result, out string fragmentText)
        {
            ThrowIfInvalid();
            // Length of the last line is passed as the end and is clamped to that line's length in
            // BuildFragment.
            BuildFragment(pos.LineIndex, pos.PosInLine, Count - 1, this[Count - 1].Length, out result, out fragmentText);
        }

        /// <summary>
        /// Gets the whole text map.
        /// </summary>
        /// <param name="result">Fragment data.</param>
        /// <param name="fragmentText">Fragment text.</param>
        public void GetFragment(out TextMapFragment result, out string fragmentText)
        {
            ThrowIfInvalid();
            // An empty map gives a null fragment instead of calling BuildFragment, which needs at
            // least one line.
            if (Count <= 0)
            {
                fragmentText = string.Empty;
                result = null;
                return;
            }
            BuildFragment(0, 0, Count - 1, this[Count - 1].Length, out result, out fragmentText);
        }

        /// <summary>
        /// Requires an operator list, which is present only when the map was created with
        /// includeOpList. When TextRunMapper.Build returns null, nothing changes and the map stays valid.
        /// </summary>
        public void ReplaceText(TextMapFragment fragment, string text, GrapeCity.Documents.Text.Font font, float? fontSize)
        {
            // The edits are checked in order: validity, then the operator list, then whether
            // TextRunMapper can map the fragment.
            this.ThrowIfInvalid();
            if (Operators == null)
                throw new ArgumentException(Pdf.Localization.Strings.ContentNeedsToBeRead);

            TextRunMapper dltn = TextRunMapper.Build(this, fragment);
            if (dltn == null)
                return;

            dltn.ReplaceText(text, font, fontSize);

            // Set before SetContent, so the map counts as out of date even if rewriting the
            // content fails.
            IsInvalidated = true;
            this.OwnerPage.SetContent(this, true);
        }

        /// <summary>
        /// Uses the same flow as ReplaceText. Standard mode replaces the text with nothing,
        /// PreserveSpace calls ApplyKerning instead, and any other mode throws.
        /// </summary>
        public void DeleteText(TextMapFragment fragment, DeleteTextMode mode)
        {
            this.ThrowIfInvalid();
            if (Operators == null)
                throw new ArgumentException(Pdf.Localization.Strings.ContentNeedsToBeRead);

            TextRunMapper dltn = TextRunMapper.Build(this, fragment);
            if (dltn == null)
                return;

            switch (mode)
            {
                case DeleteTextMode.Standard:
                    dltn.ReplaceText(null, null, null);
                    break;
                case DeleteTextMode.PreserveSpace:
                    dltn.ApplyKerning();
                    break;
                default:
                    throw new ArgumentException("mode");
            }

            IsInvalidated = true;
            this.OwnerPage.SetContent(this, true);
        }

        public void SetTextRenderingAttrs(TextMapFragment fragment, TextRenderingAttrs renderingAttrs)
        {
            this.ThrowIfInvalid();
            if (Operators == null)
                throw new ArgumentException(Pdf.Localization.Strings.ContentNeedsToBeRead);

            // Null or empty attributes return before any mapping, so the map stays valid.
            if (renderingAttrs == null || renderingAttrs.IsEmpty())
                return;

            TextRunMapper dltn = TextRunMapper.Build(this, fragment);
            if (dltn == null)
                return;

            dltn.ApplyRenderingAttrs(renderingAttrs);

            IsInvalidated = true;
            this.OwnerPage.SetContent(this, true);
        }

        /// <summary>
        /// Builds the text layout straight from the page. When operators are requested, they are
        /// read in a separate pass over the page stream.
        /// </summary>
        public static PageTextMap Create(Page page, ViewState viewState, float dpiX, float dpiY, RenderOptions flags, bool includeOpList)
        {
            var rOpts = page.Doc.RecognitionOptions;
            var textParams = PageContentLayout.FromPage(page, viewState, dpiX, dpiY, flags, includeOpList, rOpts, null);
            var result = RecognitionOptions.CreateContext(page, textParams, rOpts);
            if (includeOpList)
            {
                var size = page.GetRenderSize(dpiX, dpiY);
                var mediaBox = new RectangleF(0, 0, size.Width, size.Height);
                result.Operators = BuildOperators(page, viewState, dpiX, dpiY, flags);
            }

            return result;
        }

        /// <summary>
        /// Reads the operators once and builds the text layout from them, so the text and the
        /// operators come from the same list. The list is kept on the map only when includeOpList
        /// is set.
        /// </summary>
        public static PageTextMap CreateFromView(Page page, ViewState viewState, float dpiX, float dpiY, RenderOptions flags, bool includeOpList)
        {
            var rOpts = page.Doc.RecognitionOptions;
            var size = page.GetRenderSize(dpiX, dpiY);
            var mediaBox = new RectangleF(0, 0, size.Width, size.Height);
            var ol = BuildOperators(page, viewState, dpiX, dpiY, flags);
            var textParams = PageContentLayout.FromOperators(ol, mediaBox, rOpts, null);
            var result = RecognitionOptions.CreateContext(page, textParams, rOpts);
            if (includeOpList)
                result.Operators = ol;
            return result;
        }

        /// <summary>
        /// Reads the operators of the page content in device space at the given resolution, the
        /// space the text map's coordinates are in; null for a page without content.
        /// </summary>
        private static OperatorList BuildOperators(Page page, ViewState viewState, float dpiX, float dpiY, RenderOptions flags)
        {
            using (var stream = page.GetStream())
            {
                if (stream == null)
                    return null;
                return OperatorListBuilder.Build(page.Doc, stream, page.InternalResources, page.GetUserToDeviceMatrix(dpiX, dpiY, false), viewState, flags);
            }
        }

        bool ITextMap.Invalid => IsInvalidated;

        Page ITextMap.Page => OwnerPage;

        /// <summary>
        /// Checked like the other interface members; the public ParagraphList field itself is not.
        /// </summary>
        IReadOnlyList<ITextParagraph> ITextMap.Paragraphs
        {
            get
            {
                this.ThrowIfInvalid();
                return ParagraphList;
            }
        }

        IEnumerator<ITextLine> IEnumerable<ITextLine>.GetEnumerator()
        {
            ThrowIfInvalid();
            return GetEnumerator();
        }

        ITextLine IReadOnlyList<ITextLine>.this[int index]
        {
            get
            {
                ThrowIfInvalid();
                return this[index];
            }
        }

        /// <summary>
        /// Returns the lowest and highest Start among len chars from charIdx. With len 0, min stays
        /// int.MaxValue and max stays int.MinValue, so callers pass a positive len.
        /// </summary>
        private void GetTextRange(int lineIdx, int charIdx, int len, out int min, out int max)
        {
            TextLine l = this[lineIdx];
            min = int.MaxValue; max = int.MinValue;
            for (int i = 0; i < len; i++)
            {
                TextChar t = l.GetChar(charIdx + i);
                min = Math.Min(min, t.Start);
                max = Math.Max(max, t.Start);
            }
        }

        /// <summary>
        /// Returns the text between the end of line l1 and the start of line l2. For l1 at [0,5)
        /// and l2 starting at 6, it returns Text.Substring(5, 1). l2 must not start before l1 ends.
        /// </summary>
        private string GetLineSeparator(int l1, int l2)
        {
            var line1 = this[l1];
            var line2 = this[l2];
            return Text.Substring(line1.StartIndex + line1.Length, line2.StartIndex - (line1.StartIndex + line1.Length));
        }

        /// <summary>
        /// Filled by TextLine.HitTest during the scan in HitTest. Indices start at -1 because 0 is
        /// a valid line index.
        /// </summary>
        internal struct HitTestState
        {
            public int LeftIndex;
            public float LeftDistance;
            public int RightIndex;
            public float RightDistance;
            public int FallbackIndex;
            public float FallbackDistance;
            public float MinDistance;
            public int LastIndex;
            public float MinX;
            public float MinY;
            public static HitTestState Empty = new HitTestState { LeftIndex = -1, RightIndex = -1, FallbackIndex = -1, LastIndex = -1 };
        }
    }

    /// <summary>
    /// Holds a group of lines that share one Transform, plus a separate list of runs. Both refer
    /// into the owning map's Text by StartIndex and Length.
    /// </summary>
    internal class TextParagraph : List<TextLine>, ITextParagraph, IReadOnlyList<ITextLine>
    {
        public PageTextMap TextMap;
        public LineTransform Transform;
        public int StartIndex;
        public int Length;

        /// <summary>
        /// Derives text spans from the chars. A fragment spans from its lowest char Start to its
        /// highest char End, and a run spans all of its fragments. Chars at [3,4) and [4,6) give a
        /// fragment with StartIndex 3 and Length 3. FindRunPosition depends on these spans.
        /// </summary>
        internal void UpdateRunBounds()
        {
            foreach (var r in Runs)
            {
                int minX = int.MaxValue;
                int maxX = int.MinValue;
                foreach (var f in r)
                {
                    int min = int.MaxValue;
                    int max = int.MinValue;
                    foreach (TextChar c in f)
                    {
                        min = Math.Min(min, c.Start);
                        max = Math.Max(max, c.End);
                    }
                    f.StartIndex = min;
                    f.Length = max - min;
                    minX = Math.Min(minX, min);
                    maxX = Math.Max(maxX, max);
                }
                r.StartIndex = minX;
                r.Length = maxX - minX;
            }
        }

        /// <summary>
        /// start is relative to the paragraph. Each end is returned as a run index and a text
        /// offset inside that run. A negative length means up to the end of the paragraph.
        /// </summary>
        public void GetTextRuns(int start, int length, out int l1, out int start1, out int l2, out int start2)
        {
            TextMap.ThrowIfInvalid();
            FindRunPosition(start + StartIndex, out l1, out start1);
            FindRunPosition(length < 0 ? int.MaxValue : start + StartIndex + length - 1, out l2, out start2);
        }

        /// <summary>
        /// Union of the fragment bounds of every line, in the line layout space; an empty paragraph
        /// gives a rectangle from float.MaxValue to float.MinValue.
        /// </summary>
        public RectangleF GetBounds()
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            foreach (var l in this)
            {
                foreach (var c in l)
                {
                    left = Math.Min(left, c.Bounds.Left);
                    top = Math.Min(top, c.Bounds.Top);
                    right = Math.Max(right, c.Bounds.Right);
                    bottom = Math.Max(bottom, c.Bounds.Bottom);
                }
            }

            return RectangleF.FromLTRB(left, top, right, bottom);
        }

        public Quadrilateral GetCoords()
        {
            TextMap.ThrowIfInvalid();
            var coords = GetBounds();
            // The layout-space box is mapped to page coordinates through the paragraph's
            // transform.
            return Transform.ToPage(coords);
        }

        /// <summary>
        /// Returns one outline per group of lines. A new group starts wherever a line's Top is
        /// above the previous line's Top, such as text continuing in a new column. An empty
        /// paragraph gives null.
        /// </summary>
        public IList<PointF[]> GetPoints()
        {
            TextMap.ThrowIfInvalid();

            if (Count <= 0)
                return null;

            if (Count == 1)
                return new PointF[][] { BuildOutline(0, 1) };

            List<PointF[]> result = new List<PointF[]>();
            int startLineIdx = 0;
            int i = 1;
            for (; i < Count; i++)
            {
                TextLine line = this[i];
                TextLine prevLine = this[i - 1];
                if (line.Top < prevLine.Top)
                {
                    result.Add(BuildOutline(startLineIdx, i - startLineIdx));
                    startLineIdx = i;
                }
            }

            result.Add(BuildOutline(startLineIdx, i - startLineIdx));

            return result.ToArray();
        }


        public string GetText()
        {
            TextMap.ThrowIfInvalid();
            return TextMap.Text.Substring(StartIndex, Length);
        }

        ITextMap ITextParagraph.TextMap => TextMap;

        Page ITextParagraph.Page => TextMap?.OwnerPage;

        IReadOnlyList<ITextRun> ITextParagraph.Runs => Runs;

        ITextLine IReadOnlyList<ITextLine>.this[int index] => this[index];

        IEnumerator<ITextLine> IEnumerable<ITextLine>.GetEnumerator()
        {
            return GetEnumerator();
        }

        public readonly List<TextRun> Runs = new List<TextRun>();

        public TextParagraph()
        {
        }

        /// <summary>
        /// Indices before the paragraph map to the first run at offset 0; indices at or past its
        /// end map to the last char of the last run. Otherwise it finds the first run, in list
        /// order, that ends after the index.
        /// </summary>
        private void FindRunPosition(int index, out int lineIdx, out int charIdx)
        {
            if (index < StartIndex)
            {
                lineIdx = 0;
                charIdx = 0;
                return;
            }

            if (index >= StartIndex + Length)
            {
                lineIdx = Runs.Count - 1;
                charIdx = Runs[Runs.Count - 1].Length - 1;
                return;
            }

            for (lineIdx = 0; lineIdx < Runs.Count; lineIdx++)
            {
                TextRun l = Runs[lineIdx];
                if (index < l.StartIndex + l.Length)
                {
                    charIdx = index - l.StartIndex;
                    return;
                }
            }

            lineIdx = Runs.Count - 1;
            charIdx = Runs[Runs.Count - 1].Length - 1;
        }

        /// <summary>
        /// Holds the point list that AddPoint extends and checks for repeated points.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        struct OutlineBuilder
        {
            public List<PointF> Points;
        }

        /// <summary>
        /// Traces one closed polygon around lines lineIdx to lineIdx+lineCount-1. It goes along the
        /// top of the first line from left to right, then down the right side, then along the
        /// bottom of the last line from right to left, then up the left side. Where two fragments
        /// meet, two points make a step, so fragments of different heights are followed exactly.
        /// </summary>
        private PointF[] BuildOutline(int lineIdx, int lineCount)
        {
            OutlineBuilder outline;
            outline.Points = new List<PointF>();
            var line = this[lineIdx];
            var leftBottomRect = line.First;
            AddPoint(leftBottomRect, leftBottomRect.Bounds.Left, leftBottomRect.Bounds.Top, ref outline);
            // Between two fragments, the top edge drops or rises at the left edge of the next
            // fragment.
            for (int i = 0; i < line.Count - 1; i++)
            {
                var run1 = line[i];
                var run2 = line[i + 1];
                AddPoint(run1, run2.Bounds.Left, run1.Bounds.Top, ref outline);
                AddPoint(run2, run2.Bounds.Left, run2.Bounds.Top, ref outline);
            }
            var rightBottomRect = line.Last;
            AddPoint(rightBottomRect, rightBottomRect.Bounds.Right, rightBottomRect.Bounds.Top, ref outline);

            for (int i = 0; i < lineCount - 1; i++)
            {
                var run1 = this[lineIdx + i].Last;
                var run2 = this[lineIdx + i + 1].Last;
                // Between lines, the right side steps at the middle of the gap: a bottom of 20 and
                // a next top of 24 give y 22 for both points.
                var y = run1.Bounds.Bottom + (run2.Bounds.Top - run1.Bounds.Bottom) / 2;
                AddPoint(run1, run1.Bounds.Right, y, ref outline);
                AddPoint(run2, run2.Bounds.Right, y, ref outline);
            }
            var rightBottomRect2 = this[lineIdx + lineCount - 1].Last;
            AddPoint(rightBottomRect2, rightBottomRect2.Bounds.Right, rightBottomRect2.Bounds.Bottom, ref outline);

            line = this[lineIdx + lineCount - 1];
            // The bottom edge is walked backwards so that the polygon keeps one winding direction.
            for (int i = line.Count - 1; i > 0; i--)
            {
                var run1 = line[i];
                var run2 = line[i - 1];
                AddPoint(run1, run2.Bounds.Right, run1.Bounds.Bottom, ref outline);
                AddPoint(run2, run2.Bounds.Right, run2.Bounds.Bottom, ref outline);
            }
            var leftBottomRect2 = this[lineIdx + lineCount - 1].First;
            AddPoint(leftBottomRect2, leftBottomRect2.Bounds.Left, leftBottomRect2.Bounds.Bottom, ref outline);

            for (int i = lineCount - 1; i > 0; i--)
            {
                var run1 = this[lineIdx + i].First;
                var run2 = this[lineIdx + i - 1].First;
                // Same midpoint step as on the right side, but taken from the first fragments
                // while going upward.
                var y = run2.Bounds.Bottom + (run1.Bounds.Top - run2.Bounds.Bottom) / 2;
                AddPoint(run1, run1.Bounds.Left, y, ref outline);
                AddPoint(run2, run2.Bounds.Left, y, ref outline);
            }

            return outline.Points.ToArray();
        }

        /// <summary>
        /// Each point is mapped through its own fragment's transform. A point equal to the previous
        /// one, as judged by FloatComparer.f, is dropped so that touching fragments add no duplicate
        /// vertex.
        /// </summary>
        private static void AddPoint(TextRunFragment glyph, float right, float bottom, ref OutlineBuilder outline)
        {
            PointF p = glyph.ToPointXY(right, bottom);

            if (outline.Points.Count > 0)
            {
                PointF previous = outline.Points[outline.Points.Count - 1];
                if (FloatComparer.AreEqual(previous.X, p.X) && FloatComparer.AreEqual(previous.Y, p.Y))
                {
                    return;
                }
            }
            outline.Points.Add(p);
        }
    }

    /// <summary>
    /// A run of fragments with shared attributes; its StartIndex and Length are set by
    /// TextParagraph.UpdateRunBounds.
    /// </summary>
    internal class TextRun : List<TextRunFragment>, ITextRun, IReadOnlyList<ITextRunFragment>
    {
        public TextParagraph Paragraph;
        public TextAttributes Attrs;
        public int StartIndex;
        public int Length;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetText()
        {
            this.TextMap.ThrowIfInvalid();
            return this.TextMap.Text.Substring(StartIndex, Length);
        }

        public PageTextMap TextMap => Paragraph.TextMap;
        
        ITextAttrs ITextRun.Attrs => Attrs;

        ITextParagraph ITextRun.Paragraph => Paragraph;

        ITextRunFragment IReadOnlyList<ITextRunFragment>.this[int index] => this[index];
        int IReadOnlyCollection<ITextRunFragment>.Count => Count;
        IEnumerator<ITextRunFragment> IEnumerable<ITextRunFragment>.GetEnumerator() => GetEnumerator();
    }
}
