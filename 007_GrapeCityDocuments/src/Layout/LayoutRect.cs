using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Layout
{
    /// <summary>
    /// A rectangle in a <see cref="LayoutView"/> whose position and size are given by constraints
    /// relative to other rects or to the view, and computed by <see cref="LayoutHost.PerformLayout"/>.
    /// A rect may be turned by a multiple of 90 degrees; its edges (Left, Top, Right, Bottom)
    /// are then those of its own turned frame, and P0, P1, P2 are its top-left, top-right and
    /// bottom-left corners in view coordinates.
    /// </summary>
    public class LayoutRect
    {
        // Local edges, in the order of the constraint lists.
        internal const int EdgeLeft = 0;
        internal const int EdgeRight = 1;
        internal const int EdgeTop = 2;
        internal const int EdgeBottom = 3;
        internal const int EdgeHCenter = 4;
        internal const int EdgeVCenter = 5;

        LayoutView view;
        object tag;
        readonly List<PositionConstraint>[] positions = new List<PositionConstraint>[6];
        SizeConstraint width;
        SizeConstraint height;
        List<SizeConstraint> minWidths;
        List<SizeConstraint> minHeights;
        LayoutRect angleAnchor;
        int angleOffset;
        bool hasAngle;

        // Solved bounds in view coordinates: left, right, top and bottom of the area covered.
        internal float x0, x1, y0, y1;
        internal int angle;
        internal bool resolved;
        // Index of the rect's first variable in the solver, -1 when the rect is not solved.
        internal int solverIndex = -1;
        internal int angleState;

        internal LayoutRect(LayoutView view, object tag)
        {
            this.view = view;
            this.tag = tag;
        }

        /// <summary>Gets the view that contains this rect; null once detached.</summary>
        public LayoutView View => view;

        /// <summary>Gets or sets an arbitrary object identifying this rect.</summary>
        public object Tag
        {
            get => tag;
            set => tag = value;
        }

        /// <summary>Gets whether the rect is in a view and was computed since its last change.</summary>
        public bool ResolvedAndValid => view != null && resolved;

        /// <summary>Gets the rotation of the rect in degrees: 0, 90, 180 or 270.</summary>
        public int RotationAngle => angle;

        /// <summary>Gets the width of the rect in its own frame.</summary>
        public float Width => (angle == 90 || angle == 270) ? y1 - y0 : x1 - x0;

        /// <summary>Gets the height of the rect in its own frame.</summary>
        public float Height => (angle == 90 || angle == 270) ? x1 - x0 : y1 - y0;

        /// <summary>Gets whether both the width and the height are greater than zero.</summary>
        public bool HasArea => Width > 0f && Height > 0f;

        /// <summary>Gets whether the width or the height is greater than zero.</summary>
        public bool HasDimension => Width > 0f || Height > 0f;

        /// <summary>Gets the X coordinate of the top-left corner (in the rect's own frame).</summary>
        public float P0X => (angle == 90 || angle == 180) ? x1 : x0;

        /// <summary>Gets the Y coordinate of the top-left corner (in the rect's own frame).</summary>
        public float P0Y => (angle == 180 || angle == 270) ? y1 : y0;

        /// <summary>Gets the X coordinate of the top-right corner.</summary>
        public float P1X => (angle == 0 || angle == 90) ? x1 : x0;

        /// <summary>Gets the Y coordinate of the top-right corner.</summary>
        public float P1Y => (angle == 90 || angle == 180) ? y1 : y0;

        /// <summary>Gets the X coordinate of the bottom-left corner.</summary>
        public float P2X => (angle == 0 || angle == 90) ? x0 : x1;

        /// <summary>Gets the Y coordinate of the bottom-left corner.</summary>
        public float P2Y => (angle == 0 || angle == 270) ? y1 : y0;

        /// <summary>Gets the X coordinate of the bottom-right corner.</summary>
        public float P3X => (angle == 90 || angle == 180) ? x0 : x1;

        /// <summary>Gets the Y coordinate of the bottom-right corner.</summary>
        public float P3Y => (angle == 180 || angle == 270) ? y0 : y1;

        /// <summary>
        /// Gets the area covered by the rect, in view coordinates, or relative to the top-left
        /// corner of <paramref name="relativeTo"/> when that is not null.
        /// </summary>
        public RectangleF ToRectangleF(LayoutRect relativeTo)
        {
            float dx = 0f, dy = 0f;
            if (relativeTo != null)
            {
                dx = relativeTo.x0;
                dy = relativeTo.y0;
            }
            return new RectangleF(x0 - dx, y0 - dy, x1 - x0, y1 - y0);
        }

        /// <summary>Removes the rect from its view; rects anchored to it keep its last position.</summary>
        public void DetachFromView()
        {
            var v = view;
            if (v != null)
            {
                v.Remove(this);
                view = null;
                v.Host?.Invalidate();
            }
        }

        #region position constraints

        public PositionConstraint SetLeft(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetPosition(EdgeLeft, anchor, anchorParam, offset);

        public PositionConstraint SetRight(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetPosition(EdgeRight, anchor, anchorParam, offset);

        public PositionConstraint SetTop(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetPosition(EdgeTop, anchor, anchorParam, offset);

        public PositionConstraint SetBottom(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetPosition(EdgeBottom, anchor, anchorParam, offset);

        public PositionConstraint SetHorizontalCenter(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetPosition(EdgeHCenter, anchor, anchorParam, offset);

        public PositionConstraint SetVerticalCenter(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetPosition(EdgeVCenter, anchor, anchorParam, offset);

        /// <summary>
        /// Ties the left edge to the anchor's edge, and the anchor's edge back to this left edge,
        /// so that whichever of the two is known first places the other.
        /// </summary>
        public PositionConstraint SetLeftAndOpposite(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetWithOpposite(EdgeLeft, AnchorParam.Left, anchor, anchorParam, offset);

        public PositionConstraint SetRightAndOpposite(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetWithOpposite(EdgeRight, AnchorParam.Right, anchor, anchorParam, offset);

        public PositionConstraint SetTopAndOpposite(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetWithOpposite(EdgeTop, AnchorParam.Top, anchor, anchorParam, offset);

        public PositionConstraint SetBottomAndOpposite(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => SetWithOpposite(EdgeBottom, AnchorParam.Bottom, anchor, anchorParam, offset);

        /// <summary>The left edge is at least the anchor's edge plus the offset.</summary>
        public PositionConstraint AppendMinLeft(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeLeft, anchor, anchorParam, offset, PositionKind.Min);

        public PositionConstraint AppendMinTop(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeTop, anchor, anchorParam, offset, PositionKind.Min);

        public PositionConstraint AppendMinRight(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeRight, anchor, anchorParam, offset, PositionKind.Min);

        public PositionConstraint AppendMinBottom(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeBottom, anchor, anchorParam, offset, PositionKind.Min);

        /// <summary>The left edge is at most the anchor's edge plus the offset.</summary>
        public PositionConstraint AppendMaxLeft(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeLeft, anchor, anchorParam, offset, PositionKind.Max);

        public PositionConstraint AppendMaxTop(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeTop, anchor, anchorParam, offset, PositionKind.Max);

        public PositionConstraint AppendMaxRight(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeRight, anchor, anchorParam, offset, PositionKind.Max);

        public PositionConstraint AppendMaxBottom(LayoutRect anchor, AnchorParam anchorParam, float offset = 0f)
            => Append(EdgeBottom, anchor, anchorParam, offset, PositionKind.Max);

        PositionConstraint SetPosition(int edge, LayoutRect anchor, AnchorParam anchorParam, float offset)
        {
            var c = new PositionConstraint(this, anchor, anchorParam, offset, PositionKind.Exact);
            var list = positions[edge];
            if (list == null)
                positions[edge] = list = new List<PositionConstraint>(1);
            else
                list.Clear();
            list.Add(c);
            OnChanged();
            return c;
        }

        PositionConstraint Append(int edge, LayoutRect anchor, AnchorParam anchorParam, float offset, PositionKind kind)
        {
            var c = new PositionConstraint(this, anchor, anchorParam, offset, kind);
            var list = positions[edge];
            if (list == null)
                positions[edge] = list = new List<PositionConstraint>(2);
            else if (list.Count == 1 && list[0].Kind == PositionKind.Exact)
                list.Clear();
            list.Add(c);
            OnChanged();
            return c;
        }

        PositionConstraint SetWithOpposite(int edge, AnchorParam ownEdge, LayoutRect anchor, AnchorParam anchorParam, float offset)
        {
            var c = SetPosition(edge, anchor, anchorParam, offset);
            int anchorEdge = EdgeOf(anchorParam);
            if (anchor != null && anchorEdge >= 0)
                anchor.SetPosition(anchorEdge, this, ownEdge, -offset);
            return c;
        }

        internal static int EdgeOf(AnchorParam p)
        {
            switch (p)
            {
                case AnchorParam.Left: return EdgeLeft;
                case AnchorParam.Right: return EdgeRight;
                case AnchorParam.Top: return EdgeTop;
                case AnchorParam.Bottom: return EdgeBottom;
                case AnchorParam.HorizontalCenter: return EdgeHCenter;
                case AnchorParam.VerticalCenter: return EdgeVCenter;
                default: return -1;
            }
        }

        #endregion

        #region size constraints

        /// <summary>Fixes the width of the rect (in its own frame).</summary>
        public SizeConstraint SetWidth(float value)
        {
            width = new SizeConstraint(this, value, false);
            OnChanged();
            return width;
        }

        /// <summary>Fixes the height of the rect (in its own frame).</summary>
        public SizeConstraint SetHeight(float value)
        {
            height = new SizeConstraint(this, value, false);
            OnChanged();
            return height;
        }

        /// <summary>
        /// The width takes a share of the free space of its chain of rects, in proportion to
        /// <paramref name="weight"/> among the star-sized rects of that chain.
        /// </summary>
        public SizeConstraint SetStarWidth(float weight)
        {
            width = new SizeConstraint(this, weight, true);
            OnChanged();
            return width;
        }

        public SizeConstraint SetStarHeight(float weight)
        {
            height = new SizeConstraint(this, weight, true);
            OnChanged();
            return height;
        }

        /// <summary>The width is the anchor's extent times <paramref name="factor"/> plus <paramref name="offset"/>.</summary>
        public SizeConstraint SetWidth(LayoutRect anchor, AnchorParam anchorParam, float offset, float factor)
        {
            width = new SizeConstraint(this, anchor, anchorParam, offset, factor, false);
            OnChanged();
            return width;
        }

        public SizeConstraint SetHeight(LayoutRect anchor, AnchorParam anchorParam, float offset, float factor)
        {
            height = new SizeConstraint(this, anchor, anchorParam, offset, factor, false);
            OnChanged();
            return height;
        }

        /// <summary>The width is at least the anchor's extent times the factor plus the offset.</summary>
        public SizeConstraint AppendMinWidth(LayoutRect anchor, AnchorParam anchorParam, float offset, float factor)
        {
            var c = new SizeConstraint(this, anchor, anchorParam, offset, factor, true);
            (minWidths ??= new List<SizeConstraint>()).Add(c);
            OnChanged();
            return c;
        }

        public SizeConstraint AppendMinHeight(LayoutRect anchor, AnchorParam anchorParam, float offset, float factor)
        {
            var c = new SizeConstraint(this, anchor, anchorParam, offset, factor, true);
            (minHeights ??= new List<SizeConstraint>()).Add(c);
            OnChanged();
            return c;
        }

        #endregion

        /// <summary>
        /// Turns the rect by <paramref name="degrees"/> (a multiple of 90) relative to the anchor's
        /// rotation, or to the view when the anchor is null.
        /// </summary>
        public void SetAngle(LayoutRect anchor, int degrees)
        {
            angleAnchor = anchor;
            angleOffset = degrees;
            hasAngle = true;
            OnChanged();
        }

        /// <summary>Gets the constraint of a target parameter, or null when there is none.</summary>
        public Constraint GetConstraint(TargetParam target)
        {
            switch (target)
            {
                case TargetParam.Width:
                    return width ?? (Constraint)FirstOf(minWidths);
                case TargetParam.Height:
                    return height ?? (Constraint)FirstOf(minHeights);
                default:
                    return GetPositionConstraint(target);
            }
        }

        /// <summary>Gets the (first) position constraint of an edge, or null when there is none.</summary>
        public PositionConstraint GetPositionConstraint(TargetParam target)
        {
            int edge = EdgeOf(target);
            if (edge < 0)
                return null;
            var list = positions[edge];
            return list != null && list.Count > 0 ? list[0] : null;
        }

        /// <summary>Removes the constraints of a target parameter.</summary>
        public void RemoveConstraint(TargetParam target)
        {
            switch (target)
            {
                case TargetParam.Width:
                    width = null;
                    minWidths = null;
                    break;
                case TargetParam.Height:
                    height = null;
                    minHeights = null;
                    break;
                case TargetParam.Angle:
                    hasAngle = false;
                    angleAnchor = null;
                    angleOffset = 0;
                    break;
                default:
                    int edge = EdgeOf(target);
                    if (edge >= 0)
                        positions[edge] = null;
                    break;
            }
            OnChanged();
        }

        static int EdgeOf(TargetParam target)
        {
            switch (target)
            {
                case TargetParam.Left: return EdgeLeft;
                case TargetParam.Right: return EdgeRight;
                case TargetParam.Top: return EdgeTop;
                case TargetParam.Bottom: return EdgeBottom;
                case TargetParam.HorizontalCenter: return EdgeHCenter;
                case TargetParam.VerticalCenter: return EdgeVCenter;
                default: return -1;
            }
        }

        static SizeConstraint FirstOf(List<SizeConstraint> list) => list != null && list.Count > 0 ? list[0] : null;

        internal List<PositionConstraint> GetPositions(int edge) => positions[edge];

        internal SizeConstraint WidthConstraint => width;

        internal SizeConstraint HeightConstraint => height;

        internal List<SizeConstraint> MinWidths => minWidths;

        internal List<SizeConstraint> MinHeights => minHeights;

        /// <summary>Drops every constraint, keeping the computed position.</summary>
        internal void ClearConstraints()
        {
            for (int i = 0; i < positions.Length; ++i)
                positions[i] = null;
            width = height = null;
            minWidths = minHeights = null;
            angleAnchor = null;
        }

        /// <summary>
        /// Computes the rotation from the angle constraint chain; a cycle counts as no rotation.
        /// </summary>
        internal int ResolveAngle()
        {
            if (angleState == 2)
                return angle;
            if (angleState == 1 || !hasAngle)
            {
                angleState = 2;
                if (!hasAngle)
                    angle = 0;
                return angle;
            }
            angleState = 1;
            int baseAngle = 0;
            var a = angleAnchor;
            if (a != null)
                baseAngle = (a.view != null && a.view == view) ? a.ResolveAngle() : a.angle;
            int value = (baseAngle + angleOffset) % 360;
            if (value < 0)
                value += 360;
            // Only quarter turns are supported; other angles snap to the nearest one.
            angle = ((value + 45) / 90 % 4) * 90;
            angleState = 2;
            return angle;
        }

        internal void OnChanged()
        {
            resolved = false;
            view?.Host?.Invalidate();
        }

        internal void OnSizeChanged() => OnChanged();

        internal void OnLocationChanged() => OnChanged();

        public override string ToString() => $"{tag}: ({x0}, {y0}) - ({x1}, {y1}), angle {angle}";
    }
}
