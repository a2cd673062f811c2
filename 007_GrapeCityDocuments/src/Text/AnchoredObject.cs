namespace GrapeCity.Documents.Text
{
    /// <summary>
    /// The vertical reference and alignment of an anchored object, the counterpart of
    /// <see cref="HorizontalPosition"/>: centred on, or inside ("In") or outside ("Out") the top or
    /// bottom of the line, the paragraph, the content area or the margin; the values from 20 on
    /// place the object at a fixed offset.
    /// </summary>
    public enum VerticalPosition
    {
        LineCenter = 0,
        LineTopIn,
        LineTopOut,
        LineBottomIn,
        LineBottomOut,
        ParagraphCenter,
        ParagraphTopIn,
        ParagraphTopOut,
        ParagraphBottomIn,
        ParagraphBottomOut,
        ContentCenter,
        ContentTopIn,
        ContentTopOut,
        ContentBottomIn,
        ContentBottomOut,
        MarginCenter,
        MarginTopIn,
        MarginTopOut,
        MarginBottomIn,
        MarginBottomOut,
        FixedTop,
        FixedCenter,
        FixedBottom,
    }

    /// <summary>
    /// An object (a picture or a shape) anchored in the text: placed relative to its anchor as its
    /// positions and offsets say, with text flowing around it on the sides <see cref="WrapSide"/>
    /// gives, kept the wrap distances away.
    /// </summary>
    public class AnchoredObject
    {
        public AnchoredObject(float width, float height)
        {
            Width = width;
            Height = height;
            ObjectRect = new ObjectRect(0, 0, width, height) { Tag = this };
            WrapWithText = true;
            WrapSide = WrapSide.Both;
            HorizontalPosition = HorizontalPosition.ParagraphLeftIn;
            VerticalPosition = VerticalPosition.ParagraphTopIn;
            MinLeft = MinTop = float.MinValue;
            MaxRight = MaxBottom = float.MaxValue;
        }

        /// <summary>Any object the caller places (such as the picture).</summary>
        public object Object { get; set; }

        /// <summary>The size of the object itself, as it was appended.</summary>
        internal float Width, Height;

        /// <summary>The index of the code point the object was appended before (its anchor).</summary>
        internal int AnchorIndex;

        /// <summary>The rectangle text keeps out of (the object grown by the wrap distances), set when the layout places it.</summary>
        public ObjectRect ObjectRect { get; set; }

        /// <summary>The rectangle of the object itself, inside <see cref="ObjectRect"/>; null until the layout places it.</summary>
        public ObjectRect ContentObjectRect { get; set; }

        /// <summary>False when the object is in front of or behind the text, which then ignores it.</summary>
        public bool WrapWithText { get; set; }

        public WrapSide WrapSide { get; set; }

        public HorizontalPosition HorizontalPosition { get; set; }

        public VerticalPosition VerticalPosition { get; set; }

        /// <summary>The offset from the horizontal reference, in layout units.</summary>
        public float HorizontalOffset { get; set; }

        /// <summary>The offset from the vertical reference, in layout units.</summary>
        public float VerticalOffset { get; set; }

        /// <summary>The bounds the object is kept within when <see cref="KeepInHorizontalBounds"/> or <see cref="KeepInVerticalBounds"/> is set.</summary>
        public float MinLeft { get; set; }

        public float MaxRight { get; set; }

        public float MinTop { get; set; }

        public float MaxBottom { get; set; }

        public bool KeepInHorizontalBounds { get; set; }

        public bool KeepInVerticalBounds { get; set; }

        /// <summary>The distance kept from text on the left.</summary>
        internal float DistanceLeft;
        /// <summary>The distance kept from text above.</summary>
        internal float DistanceTop;
        /// <summary>The distance kept from text on the right.</summary>
        internal float DistanceRight;
        /// <summary>The distance kept from text below.</summary>
        internal float DistanceBottom;

        /// <summary>
        /// The rectangle text keeps out of: <see cref="ObjectRect"/> (which holds the wrap distances),
        /// stretched to the layout's edge on the side text may not flow on (<see cref="WrapSide.Left"/>
        /// keeps text on the left only, <see cref="WrapSide.Right"/> on the right only).
        /// </summary>
        public ObjectRect GetWrapRect()
        {
            var r = ObjectRect;
            return new ObjectRect
            {
                Left = WrapSide == WrapSide.Right ? float.MinValue : r.Left,
                Top = r.Top,
                Right = WrapSide == WrapSide.Left ? float.MaxValue : r.Right,
                Bottom = r.Bottom,
                Tag = this,
            };
        }
    }
}
