using System;

namespace GrapeCity.Documents.Layout
{
    /// <summary>
    /// Names the edge, centre line or extent of an anchor rect that a constraint refers to.
    /// Edges and centres are taken in the anchor rect's own (possibly rotated) frame.
    /// </summary>
    public enum AnchorParam
    {
        None = 0,
        Width = 1,
        Height = 2,
        Left = 3,
        Right = 4,
        Top = 5,
        Bottom = 6,
        HorizontalCenter = 7,
        VerticalCenter = 8,
        /// <summary>Same as <see cref="HorizontalCenter"/>.</summary>
        HorCenter = HorizontalCenter,
        /// <summary>Same as <see cref="HorizontalCenter"/>.</summary>
        Center = HorizontalCenter,
        /// <summary>Same as <see cref="VerticalCenter"/>.</summary>
        VertCenter = VerticalCenter,
    }

    /// <summary>
    /// Names the constrained value of a target rect, used to get or remove a constraint.
    /// </summary>
    public enum TargetParam
    {
        None = 0,
        Angle = 1,
        Width = 3,
        Height = 4,
        Left = 11,
        Right = 12,
        Top = 13,
        Bottom = 14,
        HorizontalCenter = 15,
        VerticalCenter = 16,
        /// <summary>Same as <see cref="Left"/>.</summary>
        CoordinateLeft = Left,
        /// <summary>Same as <see cref="Right"/>.</summary>
        CoordinateRight = Right,
        /// <summary>The position constraint that moves a horizontal flow along its block axis: the top edge.</summary>
        X = Top,
        /// <summary>The position constraint that moves a vertical flow along its block axis: the right edge.</summary>
        W = Right,
        /// <summary>The far edge of a horizontal flow, which fixes the height while it is set: the bottom edge.</summary>
        ConstrainHeightToFitPosition = Bottom,
        /// <summary>The far edge of a vertical flow (which runs right to left), which fixes the width while it is set: the left edge.</summary>
        ConstrainWidthToFitPosition = Left,
    }

    /// <summary>
    /// Base of the constraints a <see cref="LayoutRect"/> holds.
    /// </summary>
    public abstract class Constraint
    {
        readonly LayoutRect owner;

        internal Constraint(LayoutRect owner)
        {
            this.owner = owner;
        }

        /// <summary>Gets the rect this constraint belongs to.</summary>
        public LayoutRect Owner => owner;

        internal void Changed()
        {
            owner.OnChanged();
        }
    }

    /// <summary>
    /// Kinds of position constraints: an exact position, a lower bound or an upper bound.
    /// </summary>
    internal enum PositionKind
    {
        Exact,
        Min,
        Max,
    }

    /// <summary>
    /// Ties an edge (or centre line) of a rect to an edge of another rect, or of the view when
    /// the anchor is null, plus an offset along the target rect's axis.
    /// </summary>
    public class PositionConstraint : Constraint
    {
        readonly LayoutRect anchor;
        readonly AnchorParam anchorParam;
        readonly PositionKind kind;
        float offset;

        internal PositionConstraint(LayoutRect owner, LayoutRect anchor, AnchorParam anchorParam, float offset, PositionKind kind)
            : base(owner)
        {
            this.anchor = anchor;
            this.anchorParam = anchorParam;
            this.offset = offset;
            this.kind = kind;
        }

        /// <summary>Gets the anchor rect; null means the view.</summary>
        public LayoutRect Anchor => anchor;

        /// <summary>Gets the anchor's edge the constraint refers to.</summary>
        public AnchorParam AnchorParam => anchorParam;

        internal PositionKind Kind => kind;

        /// <summary>Gets or sets the offset added to the anchor's edge.</summary>
        public float Offset
        {
            get => offset;
            set
            {
                if (offset != value)
                {
                    offset = value;
                    Changed();
                }
            }
        }
    }

    /// <summary>
    /// Fixes the width or height of a rect to a value, to a share of the free space (star size),
    /// or to the size of another rect times a factor plus an offset.
    /// </summary>
    public class SizeConstraint : Constraint
    {
        readonly LayoutRect anchor;
        readonly AnchorParam anchorParam;
        readonly bool star;
        readonly bool minimum;
        float value;
        float factor;

        internal SizeConstraint(LayoutRect owner, float value, bool star)
            : base(owner)
        {
            this.value = value;
            this.star = star;
            this.factor = 1f;
        }

        internal SizeConstraint(LayoutRect owner, LayoutRect anchor, AnchorParam anchorParam, float offset, float factor, bool minimum)
            : base(owner)
        {
            this.anchor = anchor;
            this.anchorParam = anchorParam;
            this.value = offset;
            this.factor = factor;
            this.minimum = minimum;
        }

        /// <summary>
        /// Gets or sets the size; for a star size the weight, for a size relative to another
        /// rect the offset added to the scaled size.
        /// </summary>
        public float Value
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    Changed();
                }
            }
        }

        /// <summary>Gets or sets the factor applied to the anchor's size.</summary>
        public float Factor
        {
            get => factor;
            set
            {
                if (factor != value)
                {
                    factor = value;
                    Changed();
                }
            }
        }

        /// <summary>Gets whether the size is a weighted share of the free space.</summary>
        public bool IsStar => star;

        /// <summary>Gets the rect whose size this size follows; null for a fixed or star size.</summary>
        public LayoutRect Anchor => anchor;

        /// <summary>Gets which extent of the anchor is followed.</summary>
        public AnchorParam AnchorParam => anchorParam;

        internal bool IsRelative => anchorParam != AnchorParam.None;

        internal bool IsMinimum => minimum;
    }

    /// <summary>
    /// Reasons a layout operation fails.
    /// </summary>
    public enum FaultReason
    {
        Unknown,
        AnchorPointRectIsDetached,
        TargetRectIsNotResolved,
        TargetRectIsDetached,
        RectIsDetached,
        AnchorIsNotInView,
    }

    /// <summary>
    /// The exception thrown when a layout operation cannot be performed.
    /// </summary>
    public class LayoutException : Exception
    {
        readonly FaultReason reason;
        readonly object tag;

        public LayoutException(FaultReason reason, object tag)
            : base(tag == null ? $"Layout error: {reason}." : $"Layout error: {reason} (rect '{tag}').")
        {
            this.reason = reason;
            this.tag = tag;
        }

        /// <summary>Gets the reason of the failure.</summary>
        public FaultReason Reason => reason;

        /// <summary>Gets the tag of the rect involved.</summary>
        public object Tag => tag;

        internal static void Throw(FaultReason reason, object tag)
        {
            throw new LayoutException(reason, tag);
        }
    }
}
