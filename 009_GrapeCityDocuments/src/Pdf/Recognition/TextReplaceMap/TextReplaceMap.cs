using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Pdf.Operators;

namespace GrapeCity.Documents.Pdf.Recognition.TextReplaceMap
{
    /// <summary>
    /// The text map lines of one baseline angle that a text edit touches, with their pieces
    /// (TextRunMapper matches show-text operators against a line group by that angle).
    /// </summary>
    internal class LineGroup : List<RunGroup>
    {
        /// <summary>
        /// The angle (radians) of the lines' baseline.
        /// </summary>
        public float Angle;
    }

    /// <summary>
    /// One text map line cut into pieces: selected and unselected fragments, left to right.
    /// </summary>
    internal class RunGroup : List<TextFragment>
    {
        /// <summary>
        /// The index of the line in the text map.
        /// </summary>
        public int LineIndex;
    }

    /// <summary>
    /// A piece of a text map line, selected for the edit or not, with the run fragments it covers
    /// and the show-text operators (or glyph ranges of them) that draw it.
    /// </summary>
    internal class TextFragment
    {
        /// <summary>
        /// The piece is part of the selection.
        /// </summary>
        public bool Selected;

        /// <summary>
        /// The left of the piece in layout space.
        /// </summary>
        public float Left;

        /// <summary>
        /// The width of the piece in layout space.
        /// </summary>
        public float Width;

        /// <summary>
        /// How far the text after an edit moved this piece (the width the replacement added).
        /// </summary>
        public float Shift;

        /// <summary>
        /// For a selection that runs to the end of its line: the line the selection goes on in,
        /// and (ContinuationIndex) the index of the piece there, so replacement text that does not fit can go on.
        /// </summary>
        public RunGroup ContinuationLine;

        public int ContinuationIndex;

        /// <summary>
        /// The parts of run fragments the piece covers.
        /// </summary>
        public readonly List<RunFragmentFragment> RunFragments = new List<RunFragmentFragment>();

        /// <summary>
        /// The operators that draw the piece.
        /// </summary>
        public readonly FragmentEntryList Entries = new FragmentEntryList();
    }

    /// <summary>
    /// The part of one run fragment of a line that a piece covers, with its box in layout space.
    /// </summary>
    internal class RunFragmentFragment
    {
        public int RunFragmentIndex;
        public RectangleF BoundsR;
        public int StartIndexInRunFragment;
        public int Length;
    }

    /// <summary>
    /// A show-text operator that draws (part of) a piece: its position in the content, and the
    /// range of its glyphs, or start -1 for all of them.
    /// </summary>
    internal class FragmentEntry
    {
        /// <summary>
        /// The position of the operator in the operator list (and nested forms).
        /// </summary>
        public PdfOperatorPosition Position;

        /// <summary>
        /// The operator.
        /// </summary>
        public ShowTextBase Operator;

        /// <summary>
        /// The first glyph the piece takes of the operator, or -1 for all of them.
        /// </summary>
        public int FirstGlyph = -1;

        /// <summary>
        /// The number of glyphs from FirstGlyph.
        /// </summary>
        public int GlyphCount;

        /// <summary>
        /// The piece takes only some of the operator's glyphs.
        /// </summary>
        public bool IsPartial()
        {
            return FirstGlyph >= 0;
        }

        /// <summary>
        /// Gives the left and right ends of the glyphs the entry takes, on the device; false when
        /// the operator has no glyph boxes.
        /// </summary>
        public bool TryGetHorizontalExtent(out float left, out float right)
        {
            left = float.MaxValue;
            right = float.MinValue;
            var bounds = Operator?.GetGlyphBounds();
            if (bounds == null || bounds.Count == 0)
                return false;
            int first = IsPartial() ? Math.Max(0, FirstGlyph) : 0;
            int last = IsPartial() ? Math.Min(bounds.Count, FirstGlyph + GlyphCount) : bounds.Count;
            for (int i = first; i < last; i++)
            {
                left = Math.Min(left, bounds[i].Left);
                right = Math.Max(right, bounds[i].Right);
            }
            return left <= right;
        }
    }

    /// <summary>
    /// The operators that draw a piece.
    /// </summary>
    internal class FragmentEntryList : List<FragmentEntry>
    {
        /// <summary>
        /// Adds an operator that the piece takes whole.
        /// </summary>
        public void AddWhole(PdfOperatorPosition position, ShowTextBase showText)
        {
            Add(new FragmentEntry { Position = position.Clone(), Operator = showText, FirstGlyph = -1, GlyphCount = 0 });
        }

        /// <summary>
        /// Adds the glyphs [first, first + count) of an operator.
        /// </summary>
        public void AddGlyphs(PdfOperatorPosition position, ShowTextBase showText, int first, int count)
        {
            Add(new FragmentEntry { Position = position.Clone(), Operator = showText, FirstGlyph = first, GlyphCount = count });
        }
    }

    /// <summary>
    /// A range of glyphs of an operator: Start, the first, and Length, the count.
    /// </summary>
    internal struct OffsetRange
    {
        public int Start;
        public int Length;

        public OffsetRange(int start, int length)
        {
            Start = start;
            Length = length;
        }
    }
}
