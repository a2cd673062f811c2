/*
 * Translates a Word shape's rotation, effect extents, wrapping and anchor position into a
 * SharedObject that layout reads. A caller assigns SharedLayout first and then calls
 * ApplyWrapLayout for the wrap settings and SetPositionMode for the position; both write into that
 * object without creating it. The position is written at most once per instance, for the first
 * FitMode passed in. ApplyPosition maps each horizontal and vertical setting either onto the same
 * axis or, for some modes, onto the other axis, with one axis reversed.
 */
using System;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    ///<exclude/>
    internal class ShapeLayoutInfo : ParagraphElement
    {
        /// <summary>
        /// Source of every setting copied here; never replaced after construction.
        /// </summary>
        private readonly ShapeBase shape;
        /// <summary>
        /// Run that holds the shape; Options, Context and Source are all read through it.
        /// </summary>
        private readonly RunLayout runLayout;
        /// <summary>
        /// Null until SetPositionMode is first called. Afterwards it holds the mode whose position
        /// was written, and any later call with a different mode throws.
        /// </summary>
        private FitMode? positionMode;
        /// <summary>
        /// Target that ApplyWrapLayout and ApplyPosition write into. It has to be assigned through
        /// SharedLayout before either runs, because both dereference it without a check.
        /// </summary>
        private SharedObject sharedObject;
        /// <summary>
        /// Recorded by ApplyWrapLayout from the shape's wrap format; before that call it holds the
        /// enum's default value.
        /// </summary>
        private WrapType wrapType;

        /// <summary>
        /// Stores only the two references; no wrap or position data is read until the apply methods
        /// run.
        /// </summary>
        internal ShapeLayoutInfo(ShapeBase shape, RunLayout runLayout)
        {
            this.shape = shape;
            this.runLayout = runLayout;
        }

        public ShapeBase Shape => this.shape;

        /// <summary>
        /// Layout options come from the run's context, not from the shape.
        /// </summary>
        public LayoutContext Options => this.runLayout.Context;

        /// <summary>
        /// Paragraph layout containing the run, and therefore the shape.
        /// </summary>
        public ParagraphLayout Context => this.runLayout.Paragraph;

        public RunLayout Source => this.runLayout;

        /// <summary>
        /// Reflects the wrap type seen by the most recent ApplyWrapLayout call.
        /// </summary>
        public WrapType WrapMode => this.wrapType;

        /// <summary>
        /// Plain settable holder. Replacing it after SetPositionMode has run does not write the
        /// position again, since the mode is already recorded.
        /// </summary>
        public SharedObject SharedLayout
        {
            get
            {
                return this.sharedObject;
            }
            set
            {
                this.sharedObject = value;
            }
        }

        /// <summary>
        /// Copies rotation, effect extents and wrap settings from the shape into the shared object.
        /// Inline shapes stop after the extents. Shapes with no wrapping get only a layer flag.
        /// Every other wrap type also gets a wrap side and the four wrap distances.
        /// </summary>
        internal virtual void ApplyWrapLayout(FillStyle fillStyle)
        {
            ShapeBase shapeBase = this.shape;
            SharedObject shared = this.sharedObject;
            // Rotation fields are written only when the shape has a rotation; otherwise whatever
            // the shared object already holds is left in place.
            if (shapeBase.HasRotation)
            {
                ShapeRotation rotation = shapeBase.Rotation;
                // Angle and both flip flags come together from the same rotation object.
                shared.RotationAngle = rotation.Angle;
                shared.HorizontalFlip = rotation.HorizontalFlip;
                shared.VerticalFlip = rotation.VerticalFlip;
            }
            // Effect extents are copied for every wrap type, inline included, before the wrap type
            // is examined.
            EdgeExtent effectExtent = shapeBase.Size.EffectExtent;
            shared.EffectExtentLeft = effectExtent.LeftEdge;
            shared.EffectExtentRight = effectExtent.RightEdge;
            shared.EffectExtentTop = effectExtent.TopEdge;
            shared.EffectExtentBottom = effectExtent.BottomEdge;
            // Stored before branching, so WrapMode reports it for inline shapes and after the
            // early returns below as well.
            this.wrapType = shapeBase.WrapFormat.Type;
            // Inline shapes need no side, distances or layer flag, so for them the method ends
            // here.
            if (this.wrapType != WrapType.Inline)
            {
                WrapFormat wrapFormat = shapeBase.WrapFormat;
                // A shape with no wrapping is placed on a layer instead: BehindText selects below,
                // and anything else selects above. Only one of the two flags is set, and the early
                // returns also skip the wrap distances.
                if (this.wrapType == WrapType.None)
                {
                    if (wrapFormat.BehindText)
                    {
                        shared.BelowText = true;
                        return;
                    }
                    shared.AboveText = true;
                    return;
                }
                else if (this.wrapType == WrapType.TopBottom)
                {
                    // Top-and-bottom wrapping gets its own side value, whatever wrapFormat.Side
                    // holds.
                    shared.WrapSide = WrapSideKind.TopBottom2;
                }
                else
                {
                    // The remaining wrap types take their side from wrapFormat.Side. The switch
                    // has no default, so a side not listed leaves WrapSide unchanged.
                    switch (wrapFormat.Side)
                    {
                        case WrapSide.Both:
                            shared.WrapSide = WrapSideKind.SideBoth;
                            break;
                        case WrapSide.Left:
                            shared.WrapSide = WrapSideKind.SideLeft;
                            break;
                        case WrapSide.Right:
                            shared.WrapSide = WrapSideKind.SideRight;
                            break;
                        case WrapSide.Largest:
                            shared.WrapSide = WrapSideKind.SideLargest;
                            break;
                    }
                }
                // Reached for every wrap type except inline and none; all four distances are
                // copied unchanged.
                shared.DistanceLeft = wrapFormat.DistanceLeft;
                shared.DistanceRight = wrapFormat.DistanceRight;
                shared.DistanceTop = wrapFormat.DistanceTop;
                shared.DistanceBottom = wrapFormat.DistanceBottom;
            }
        }

        /// <summary>
        /// Writes the shape position for the given mode at most once. The first call records the
        /// mode and fills the shared object. A repeated call with the same mode does nothing. A
        /// later call with a different mode throws instead of overwriting.
        /// </summary>
        internal void SetPositionMode(FitMode mode)
        {
            if (!this.positionMode.HasValue)
            {
                // Recorded before ApplyPosition runs, so the mode counts as set even if that call
                // fails partway.
                this.positionMode = mode;
                ApplyPosition(this.sharedObject, this.shape, mode);
            }
            else
            {
                // Same mode: nothing is rewritten, so changes made to the shape's position after
                // the first call are not picked up.
                if (this.positionMode.Value != mode)
                {
                    // A mismatch means the shared object already holds coordinates laid out for
                    // another mode. Throwing keeps the two from being mixed silently.
                    throw new ApplicationException();
                }
            }
        }

        /// <summary>
        /// Maps the shape's horizontal and vertical position onto the shared object's two axes
        /// according to mode. LeftAligned and Centered keep each axis on itself. Flipped, Inverted
        /// and Stacked send horizontal settings to the vertical fields and vertical settings to the
        /// horizontal ones. An alignment or relative target that no case matches leaves its field
        /// as it was.
        /// </summary>
        private static void ApplyPosition(SharedObject shared, ShapeBase shapeBase, FitMode mode)
        {
            ShapePosition position = shapeBase.Position;
            // Z-order is copied for every mode before the mode switch. A FitMode with no case
            // below therefore gets only this.
            shared.ZOrder = position.ZOrder;
            ShapeHorizontalPosition horizontal = position.Horizontal;
            ShapeVerticalPosition vertical = position.Vertical;
            switch (mode)
            {
                // Direct mapping: horizontal values go to horizontal fields and vertical values to
                // vertical fields, with offsets unchanged.
                case FitMode.LeftAligned:
                    // Alignment is set before the relative target because the Character case below
                    // may replace it; swapping the two switches would lose that override.
                    switch (horizontal.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Left:
                            shared.HorizontalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Right:
                            shared.HorizontalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Center:
                            shared.HorizontalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Inside:
                            shared.HorizontalAlignment = AlignmentKind.Inside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Outside:
                            shared.HorizontalAlignment = AlignmentKind.Outside2;
                            break;
                    }
                    // Each horizontal anchor maps to the target of the same name.
                    switch (horizontal.RelativeTo)
                    {
                        // A right-aligned shape anchored to a character gets CharacterEnd,
                        // replacing the End2 set just above. Other alignments keep their mapped
                        // value.
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Character:
                            shared.HorizontalRelativeTo = RelativeTarget.Character2;
                            if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Right)
                            {
                                shared.HorizontalAlignment = AlignmentKind.CharacterEnd;
                            }
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Column:
                            shared.HorizontalRelativeTo = RelativeTarget.Column2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Margin:
                            shared.HorizontalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Page:
                            shared.HorizontalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.LeftMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.RightMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.InsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.OutsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                    }
                    // Percent and absolute offsets are both copied as they are; only the flag
                    // records which kind it is.
                    shared.HorizontalOffsetIsPercent = horizontal.Type == GrapeCity.Documents.Word.ShapePositionType.Percent;
                    shared.HorizontalOffset = horizontal.Offset;
                    // Top, Bottom, Center, Inside and Outside map to the same alignment values
                    // that Left, Right, Center, Inside and Outside use on the horizontal axis.
                    switch (vertical.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Top:
                            shared.VerticalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Bottom:
                            shared.VerticalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Center:
                            shared.VerticalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Inside:
                            shared.VerticalAlignment = AlignmentKind.Inside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Outside:
                            shared.VerticalAlignment = AlignmentKind.Outside2;
                            break;
                    }
                    // Vertical targets reuse the horizontal target values: Line maps to
                    // Character2, Paragraph to Column2, TopMargin to LeftMargin2 and BottomMargin
                    // to RightMargin2.
                    switch (vertical.RelativeTo)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Line:
                            shared.VerticalRelativeTo = RelativeTarget.Character2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Paragraph:
                            shared.VerticalRelativeTo = RelativeTarget.Column2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Margin:
                            shared.VerticalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Page:
                            shared.VerticalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.TopMargin:
                            shared.VerticalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.BottomMargin:
                            shared.VerticalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.InsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.OutsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                    }
                    // Same handling as the horizontal offset: the value is copied, and the flag
                    // tells percent from absolute.
                    shared.VerticalOffsetIsPercent = vertical.Type == GrapeCity.Documents.Word.ShapePositionType.Percent;
                    shared.VerticalOffset = vertical.Offset;
                    break;
                // Horizontal settings go to the vertical fields in reverse: Left becomes End2,
                // Right becomes Start2, Inside becomes Outside2 and Outside becomes Inside2, with
                // Center unchanged. Vertical settings then go to the horizontal fields without
                // reversal.
                case FitMode.Flipped:
                    switch (horizontal.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Left:
                            shared.VerticalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Right:
                            shared.VerticalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Center:
                            shared.VerticalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Inside:
                            shared.VerticalAlignment = AlignmentKind.Outside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Outside:
                            shared.VerticalAlignment = AlignmentKind.Inside2;
                            break;
                    }
                    // The relative target is reversed along with the alignment: left and right
                    // margins trade places, and so do inside and outside margins. Character,
                    // Column, Margin and Page keep their names.
                    switch (horizontal.RelativeTo)
                    {
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Character:
                            shared.VerticalRelativeTo = RelativeTarget.Character2;
                            // Here a right-aligned character anchor gets CenterOffset, which
                            // replaces the Start2 set above. LeftAligned, Inverted and Stacked use
                            // CharacterEnd in this case instead.
                            if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Right)
                            {
                                shared.VerticalAlignment = AlignmentKind.CenterOffset;
                            }
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Column:
                            shared.VerticalRelativeTo = RelativeTarget.Column2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Margin:
                            shared.VerticalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Page:
                            shared.VerticalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.LeftMargin:
                            shared.VerticalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.RightMargin:
                            shared.VerticalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.InsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.OutsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                    }
                    // Reversing the axis mirrors the offset too. A percent offset is measured from
                    // the other end, so 30 percent becomes 100 - 30 = 70. An absolute offset is
                    // negated, so 120 becomes -120.
                    if (horizontal.Type == GrapeCity.Documents.Word.ShapePositionType.Percent)
                    {
                        shared.VerticalOffsetIsPercent = true;
                        // The flag is set explicitly in both branches, because percent and
                        // absolute offsets are transformed differently.
                        shared.VerticalOffset = 100 - horizontal.Offset;
                    }
                    else
                    {
                        shared.VerticalOffsetIsPercent = false;
                        shared.VerticalOffset = -horizontal.Offset;
                    }
                    // Vertical alignment lands on the horizontal field with its meaning kept: Top
                    // is Start2 and Bottom is End2.
                    switch (vertical.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Top:
                            shared.HorizontalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Bottom:
                            shared.HorizontalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Center:
                            shared.HorizontalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Inside:
                            shared.HorizontalAlignment = AlignmentKind.Inside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Outside:
                            shared.HorizontalAlignment = AlignmentKind.Outside2;
                            break;
                    }
                    // Same target mapping as the LeftAligned vertical switch, only written to the
                    // horizontal fields.
                    switch (vertical.RelativeTo)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Line:
                            shared.HorizontalRelativeTo = RelativeTarget.Character2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Paragraph:
                            shared.HorizontalRelativeTo = RelativeTarget.Column2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Margin:
                            shared.HorizontalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Page:
                            shared.HorizontalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.TopMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.BottomMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.InsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.OutsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                    }
                    // The vertical offset is copied unchanged, because this axis is not reversed.
                    shared.HorizontalOffsetIsPercent = vertical.Type == GrapeCity.Documents.Word.ShapePositionType.Percent;
                    shared.HorizontalOffset = vertical.Offset;
                    break;
                // Same as LeftAligned except for character and column anchors; for those, the
                // alignment or relative target chosen by the first switch is adjusted below.
                case FitMode.Centered:
                    switch (horizontal.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Left:
                            shared.HorizontalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Right:
                            shared.HorizontalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Center:
                            shared.HorizontalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Inside:
                            shared.HorizontalAlignment = AlignmentKind.Inside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Outside:
                            shared.HorizontalAlignment = AlignmentKind.Outside2;
                            break;
                    }
                    switch (horizontal.RelativeTo)
                    {
                        // For a character anchor, Left becomes CharacterEnd and Center becomes
                        // CenterOffset. Right keeps End2 but switches its target from the
                        // character to the margin. Inside and Outside keep their mapped values.
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Character:
                            shared.HorizontalRelativeTo = RelativeTarget.Character2;
                            if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Left)
                            {
                                shared.HorizontalAlignment = AlignmentKind.CharacterEnd;
                            }
                            else if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Center)
                            {
                                shared.HorizontalAlignment = AlignmentKind.CenterOffset;
                            }
                            else if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Right)
                            {
                                // Alignment stays End2 from the first switch; only the target
                                // changes.
                                shared.HorizontalRelativeTo = RelativeTarget.Margin2;
                            }
                            break;
                        // For a column anchor, Left and Center both become CenterOffset. Right
                        // keeps End2 but switches its target to the margin.
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Column:
                            shared.HorizontalRelativeTo = RelativeTarget.Column2;
                            if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Left || horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Center)
                            {
                                shared.HorizontalAlignment = AlignmentKind.CenterOffset;
                            }
                            else if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Right)
                            {
                                shared.HorizontalRelativeTo = RelativeTarget.Margin2;
                            }
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Margin:
                            shared.HorizontalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Page:
                            shared.HorizontalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.LeftMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.RightMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.InsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.OutsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                    }
                    shared.HorizontalOffsetIsPercent = horizontal.Type == GrapeCity.Documents.Word.ShapePositionType.Percent;
                    shared.HorizontalOffset = horizontal.Offset;
                    // The vertical half of Centered is identical to LeftAligned.
                    switch (vertical.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Top:
                            shared.VerticalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Bottom:
                            shared.VerticalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Center:
                            shared.VerticalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Inside:
                            shared.VerticalAlignment = AlignmentKind.Inside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Outside:
                            shared.VerticalAlignment = AlignmentKind.Outside2;
                            break;
                    }
                    switch (vertical.RelativeTo)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Line:
                            shared.VerticalRelativeTo = RelativeTarget.Character2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Paragraph:
                            shared.VerticalRelativeTo = RelativeTarget.Column2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Margin:
                            shared.VerticalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Page:
                            shared.VerticalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.TopMargin:
                            shared.VerticalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.BottomMargin:
                            shared.VerticalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.InsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.OutsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                    }
                    shared.VerticalOffsetIsPercent = vertical.Type == GrapeCity.Documents.Word.ShapePositionType.Percent;
                    shared.VerticalOffset = vertical.Offset;
                    break;
                // Both modes share one mapping that mirrors Flipped. Horizontal settings go to the
                // vertical fields unreversed, and vertical settings go to the horizontal fields
                // reversed.
                case FitMode.Inverted:
                case FitMode.Stacked:
                    // Left maps to Start2 and Right to End2 here, unlike Flipped, which reverses
                    // them.
                    switch (horizontal.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Left:
                            shared.VerticalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Right:
                            shared.VerticalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Center:
                            shared.VerticalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Inside:
                            shared.VerticalAlignment = AlignmentKind.Inside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativeAlignment.Outside:
                            shared.VerticalAlignment = AlignmentKind.Outside2;
                            break;
                    }
                    switch (horizontal.RelativeTo)
                    {
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Character:
                            shared.VerticalRelativeTo = RelativeTarget.Character2;
                            // As in LeftAligned, a right-aligned character anchor becomes
                            // CharacterEnd, here written to the vertical field.
                            if (horizontal.Alignment == Word.ShapeHorizontalRelativeAlignment.Right)
                            {
                                shared.VerticalAlignment = AlignmentKind.CharacterEnd;
                            }
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Column:
                            shared.VerticalRelativeTo = RelativeTarget.Column2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Margin:
                            shared.VerticalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.Page:
                            shared.VerticalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.LeftMargin:
                            shared.VerticalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.RightMargin:
                            shared.VerticalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.InsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeHorizontalRelativePosition.OutsideMargin:
                            shared.VerticalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                    }
                    // This axis is not reversed, so the horizontal offset and its percent flag are
                    // copied straight to the vertical fields.
                    shared.VerticalOffsetIsPercent = horizontal.Type == GrapeCity.Documents.Word.ShapePositionType.Percent;
                    shared.VerticalOffset = horizontal.Offset;
                    // Top and Bottom swap to End2 and Start2, and Inside and Outside swap as well;
                    // Center is unchanged.
                    switch (vertical.Alignment)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Top:
                            shared.HorizontalAlignment = AlignmentKind.End2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Bottom:
                            shared.HorizontalAlignment = AlignmentKind.Start2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Center:
                            shared.HorizontalAlignment = AlignmentKind.Center2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Inside:
                            shared.HorizontalAlignment = AlignmentKind.Outside2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativeAlignment.Outside:
                            shared.HorizontalAlignment = AlignmentKind.Inside2;
                            break;
                    }
                    // The margin targets swap too: TopMargin maps to RightMargin2 and BottomMargin
                    // to LeftMargin2, the reverse of every other mode. Inside and outside margins
                    // also trade places.
                    switch (vertical.RelativeTo)
                    {
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Line:
                            shared.HorizontalRelativeTo = RelativeTarget.Character2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Paragraph:
                            shared.HorizontalRelativeTo = RelativeTarget.Column2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Margin:
                            shared.HorizontalRelativeTo = RelativeTarget.Margin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.Page:
                            shared.HorizontalRelativeTo = RelativeTarget.Page2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.TopMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.RightMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.BottomMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.LeftMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.InsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.OutsideMargin2;
                            break;
                        case GrapeCity.Documents.Word.ShapeVerticalRelativePosition.OutsideMargin:
                            shared.HorizontalRelativeTo = RelativeTarget.InsideMargin2;
                            break;
                    }
                    // Mirrored the same way as the horizontal offset in Flipped: a vertical
                    // percent offset of 25 becomes 75, and an absolute 40 becomes -40.
                    if (vertical.Type == GrapeCity.Documents.Word.ShapePositionType.Percent)
                    {
                        shared.HorizontalOffsetIsPercent = true;
                        shared.HorizontalOffset = 100 - vertical.Offset;
                    }
                    else
                    {
                        shared.HorizontalOffsetIsPercent = false;
                        shared.HorizontalOffset = -vertical.Offset;
                    }
                    break;
            }
        }
    }
}
