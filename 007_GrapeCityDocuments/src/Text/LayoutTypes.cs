using System;
using System.Drawing;

namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// How text is broken into lines when it does not fit the width.
    /// </summary>
    public enum WrapMode
    {
        /// <summary>Lines break only at line breaks in the text.</summary>
        NoWrap,
        /// <summary>Lines may break between any two characters.</summary>
        CharWrap,
        /// <summary>Lines break between words (by the Unicode line breaking rules).</summary>
        WordWrap,
    }

    /// <summary>
    /// Which sides of an object text may flow on.
    /// </summary>
    public enum WrapSide
    {
        /// <summary>Both sides.</summary>
        Both,
        /// <summary>The left side only.</summary>
        Left,
        /// <summary>The right side only.</summary>
        Right,
        /// <summary>The side with more room (the other one stays empty).</summary>
        Largest,
        /// <summary>The side with less room.</summary>
        Smallest,
        /// <summary>The side with more room, and only when the other one has too little.</summary>
        Auto,
        /// <summary>Only the side with more room, even when both would fit text.</summary>
        LargestOnly,
    }

    /// <summary>
    /// Where fonts for characters the font lacks are looked for.
    /// </summary>
    public enum FontFallbackScope
    {
        /// <summary>No fallback: missing characters show the font's missing glyph.</summary>
        None,
        /// <summary>The layout's font collection only.</summary>
        FontCollectionOnly,
        /// <summary>The layout's font collection, then the system fonts.</summary>
        Default,
    }

    /// <summary>
    /// A tab stop of a paragraph: its position from the start of the line, how text aligns at it,
    /// and the leader drawn up to it.
    /// </summary>
    public class TabStop
    {
        public TabStop(float position, TabStopAlignment alignment = TabStopAlignment.Leading, TabStopLeader leader = TabStopLeader.None)
        {
            Position = position;
            Alignment = alignment;
            Leader = leader;
        }

        public float Position { get; set; }

        public TabStopAlignment Alignment { get; set; }

        public TabStopLeader Leader { get; set; }

        /// <summary>The character aligned at the stop when <see cref="Alignment"/> is <see cref="TabStopAlignment.Separator"/>.</summary>
        public char Separator { get; set; } = '.';
    }

    /// <summary>
    /// A rectangle that text flows around (an image or a table next to the text), or that an
    /// object takes in the text. Its sides can be set one by one.
    /// </summary>
    public class ObjectRect
    {
        public ObjectRect()
        {
        }

        public ObjectRect(float x, float y, float width, float height)
        {
            Left = x;
            Top = y;
            Right = x + width;
            Bottom = y + height;
        }

        public ObjectRect(RectangleF rect) : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        /// <summary>A copy of the rectangle (its tag included).</summary>
        public ObjectRect(ObjectRect source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            Left = source.Left;
            Top = source.Top;
            Right = source.Right;
            Bottom = source.Bottom;
            Tag = source.Tag;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        /// <summary>The left side; setting it moves the rectangle, keeping its width.</summary>
        public float X
        {
            get => Left;
            set
            {
                Right += value - Left;
                Left = value;
            }
        }

        /// <summary>The top side; setting it moves the rectangle, keeping its height.</summary>
        public float Y
        {
            get => Top;
            set
            {
                Bottom += value - Top;
                Top = value;
            }
        }

        public float Width
        {
            get => Right - Left;
            set => Right = Left + value;
        }

        public float Height
        {
            get => Bottom - Top;
            set => Bottom = Top + value;
        }

        /// <summary>Any object the caller attaches to the rectangle.</summary>
        public object Tag { get; set; }

        public RectangleF ToRectangleF() => new RectangleF(Left, Top, Width, Height);

        /// <summary>Tells whether the two rectangles share some area (touching edges do not count).</summary>
        public bool IntersectsWith(ObjectRect other)
        {
            if (other == null)
                return false;
            return Left < other.Right && other.Left < Right && Top < other.Bottom && other.Top < Bottom;
        }

        public override string ToString() => $"{{Left={Left}, Top={Top}, Right={Right}, Bottom={Bottom}}}";
    }
}
