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
        public float a;
    }

    /// <summary>
    /// One text map line cut into pieces: selected and unselected fragments, left to right.
    /// </summary>
    internal class RunGroup : List<TextFragment>
    {
        /// <summary>
        /// The index of the line in the text map.
        /// </summary>
        public int a;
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
        public bool a;

        /// <summary>
        /// The left of the piece in layout space.
        /// </summary>
        public float b;

        /// <summary>
        /// The width of the piece in layout space.
        /// </summary>
        public float c;

        /// <summary>
        /// How far the text after an edit moved this piece (the width the replacement added).
        /// </summary>
        public float d;

        /// <summary>
        /// For a selection that runs to the end of its line: the line the selection goes on in,
        /// and (f) the index of the piece there, so replacement text that does not fit can go on.
        /// </summary>
        public RunGroup e;

        public int f;

        /// <summary>
        /// The parts of run fragments the piece covers.
        /// </summary>
        public readonly List<RunFragmentFragment> g = new List<RunFragmentFragment>();

        /// <summary>
        /// The operators that draw the piece.
        /// </summary>
        public readonly FragmentEntryList h = new FragmentEntryList();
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
        public PdfOperatorPosition bcb;

        /// <summary>
        /// The operator.
        /// </summary>
        public ShowTextBase bcc;

        /// <summary>
        /// The first glyph the piece takes of the operator, or -1 for all of them.
        /// </summary>
        public int bcd = -1;

        /// <summary>
        /// The number of glyphs from bcd.
        /// </summary>
        public int bce;

        /// <summary>
        /// The piece takes only some of the operator's glyphs.
        /// </summary>
        public bool a()
        {
            return bcd >= 0;
        }

        /// <summary>
        /// Gives the left and right ends of the glyphs the entry takes, on the device; false when
        /// the operator has no glyph boxes.
        /// </summary>
        public bool b(out float left, out float right)
        {
            left = float.MaxValue;
            right = float.MinValue;
            var bounds = bcc?.GetGlyphBounds();
            if (bounds == null || bounds.Count == 0)
                return false;
            int first = a() ? Math.Max(0, bcd) : 0;
            int last = a() ? Math.Min(bounds.Count, bcd + bce) : bounds.Count;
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
        public void b(PdfOperatorPosition position, ShowTextBase showText)
        {
            Add(new FragmentEntry { bcb = position.Clone(), bcc = showText, bcd = -1, bce = 0 });
        }

        /// <summary>
        /// Adds the glyphs [first, first + count) of an operator.
        /// </summary>
        public void c(PdfOperatorPosition position, ShowTextBase showText, int first, int count)
        {
            Add(new FragmentEntry { bcb = position.Clone(), bcc = showText, bcd = first, bce = count });
        }
    }

    /// <summary>
    /// A range of glyphs of an operator: a, the first, and b, the count.
    /// </summary>
    internal struct OffsetRange
    {
        public int a;
        public int b;

        public OffsetRange(int start, int length)
        {
            a = start;
            b = length;
        }
    }
}
