/*
 * Turns a Word shape's formatting into settings on a SharedObject. SharedObject must be assigned
 * first; LoadFormat then copies rotation, effect extents and wrapping, and ApplyAnchor maps the
 * shape's horizontal and vertical position for one TextDirection value. The first ApplyAnchor call
 * fixes that direction, and a later call with a different one throws. The direction also decides
 * which SharedObject fields receive the horizontal settings and which receive the vertical ones.
 */
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

#nullable disable
namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// Base inline item for drawing objects. wrapType keeps its default until LoadFormat runs, and
  /// textDirection stays null until the first ApplyAnchor.
  /// </summary>
  internal class ShapeLayout : InlineItem
  {
    private readonly ShapeBase shape;
    private readonly RunLayout runLayout;
    /// <summary>
    /// Null means no anchor has been applied yet; once set, it is never reassigned.
    /// </summary>
    private TextDirection? textDirection;
    /// <summary>
    /// Not set by the constructor. LoadFormat and ApplyAnchor dereference it, so it must be
    /// assigned before either runs or they throw NullReferenceException.
    /// </summary>
    private SharedObject sharedObject;
    private WrapType wrapType;

    public ShapeBase Shape => this.shape;

    /// <summary>
    /// Page and Story both go through runLayout, so they only work when a RunLayout was passed in.
    /// </summary>
    public DocumentLayoutContext Page => this.runLayout.Context;

    public ParagraphBox Story => this.runLayout.Paragraph;

    public RunLayout Context => this.runLayout;

    /// <summary>
    /// Holds its default value until LoadFormat assigns it.
    /// </summary>
    public WrapType WrapType => this.wrapType;

    public SharedObject SharedObject
    {
      get => this.sharedObject;
      set => this.sharedObject = value;
    }

    /// <summary>
    /// Stores only the shape and run data; formatting and position are applied later through
    /// LoadFormat and ApplyAnchor.
    /// </summary>
    internal ShapeLayout(ShapeBase shape, RunLayout layoutData)
    {
      this.shape = shape;
      this.runLayout = layoutData;
    }

    /// <summary>
    /// Virtual so that derived layouts can extend this step. Rotation fields are written only when
    /// the shape reports a rotation, so otherwise they keep whatever SharedObject already holds;
    /// effect extents are copied every time.
    /// </summary>
    internal virtual void LoadFormat(Fill floatingShapes)
    {
      ShapeBase shape = this.shape;
      SharedObject sharedObject = this.sharedObject;
      if (shape.HasRotation)
      {
        ShapeRotation rotation = shape.Rotation;
        sharedObject.RotationAngle = rotation.Angle;
        sharedObject.HorizontalFlip = rotation.HorizontalFlip;
        sharedObject.VerticalFlip = rotation.VerticalFlip;
      }
      EdgeExtent effectExtent = shape.Size.EffectExtent;
      sharedObject.EffectExtentLeft = effectExtent.LeftEdge;
      sharedObject.EffectExtentRight = effectExtent.RightEdge;
      sharedObject.EffectExtentTop = effectExtent.TopEdge;
      sharedObject.EffectExtentBottom = effectExtent.BottomEdge;
      // The wrap type is stored before the early returns, so WrapType is valid for every shape
      // that has gone through LoadFormat.
      this.wrapType = shape.WrapFormat.Type;
      // Inline shapes stop here, so no layering flag, wrap geometry or wrap distance is set for
      // them.
      if (this.wrapType == WrapType.Inline)
        return;
      WrapFormat wrapFormat = shape.WrapFormat;
      // With None, BehindText chooses the lower or the upper layer. The method then returns before
      // any wrap geometry or distances are written.
      if (this.wrapType == WrapType.None)
      {
        if (wrapFormat.BehindText)
        {
          sharedObject.BelowText = true;
        }
        else
        {
          sharedObject.AboveText = true;
        }
        return;
      }
      // TopBottom ignores the wrap side, and every other wrapping type maps its side to a geometry
      // kind. A side value not listed below leaves Geometry unchanged.
      if (this.wrapType == WrapType.TopBottom)
      {
        sharedObject.Geometry = WrapSideKind.e;
      }
      else
      {
        // Left, Right, Largest and Both map to a, b, c and d; TopBottom above takes e.
        switch (wrapFormat.Side)
        {
          case WrapSide.Left:
            sharedObject.Geometry = WrapSideKind.a;
            break;
          case WrapSide.Right:
            sharedObject.Geometry = WrapSideKind.b;
            break;
          case WrapSide.Largest:
            sharedObject.Geometry = WrapSideKind.c;
            break;
          case WrapSide.Both:
            sharedObject.Geometry = WrapSideKind.d;
            break;
        }
      }
      // Distances are copied only for wrapping types that reach this point, that is, neither
      // Inline nor None.
      sharedObject.ShapeLeft = wrapFormat.DistanceLeft;
      sharedObject.ShapeTop = wrapFormat.DistanceTop;
      sharedObject.ShapeRight = wrapFormat.DistanceRight;
      sharedObject.ShapeBottom = wrapFormat.DistanceBottom;
    }

    /// <summary>
    /// The first call fixes the direction and writes the position, and a repeat call with the same
    /// value does nothing, so the position is computed once per shape. A different value on a later
    /// call throws ApplicationException and leaves SharedObject untouched.
    /// </summary>
    internal void ApplyAnchor(TextDirection horizontalOriginType)
    {
      if (!this.textDirection.HasValue)
      {
        this.textDirection = new TextDirection?(horizontalOriginType);
        // The direction is recorded before ApplyPosition runs. If ApplyPosition throws, for
        // example with no SharedObject, a retry with the same value therefore does nothing.
        ShapeLayout.ApplyPosition(this.sharedObject, this.shape, horizontalOriginType);
      }
      else if (this.textDirection.Value != horizontalOriginType)
        throw new System.ApplicationException();
    }

    /// <summary>
    /// Writes the z-order and anchor. In cases a and e the horizontal settings go to Outline,
    /// HeadEnd, IsAnchored and OffsetX, and the vertical ones go to Shadow, TailEnd, IsHidden and
    /// OffsetY. Cases b, d and c swap the axes between these two groups. Any enum value that no
    /// switch matches leaves the related field as it was.
    /// </summary>
    private static void ApplyPosition(
      SharedObject sharedObject,
      ShapeBase shape,
      TextDirection horizontalOriginType)
    {
      ShapePosition position = shape.Position;
      // The z-order is written before the switch, so it is set even for a direction value that has
      // no case.
      sharedObject.ZOrder = position.ZOrder;
      ShapeHorizontalPosition horizontal = position.Horizontal;
      ShapeVerticalPosition vertical = position.Vertical;
      switch (horizontalOriginType)
      {
        // Left, Center and Right become Margin, Paragraph2 and Character, while Inside and Outside
        // become MarginAlias and ParagraphAlias. The relative-to values then map in order onto
        // HorizontalRelativeTo a through h.
        case TextDirection.a:
          switch (horizontal.Alignment)
          {
            case ShapeHorizontalRelativeAlignment.Left:
              sharedObject.Outline = AlignmentKind.Margin;
              break;
            case ShapeHorizontalRelativeAlignment.Center:
              sharedObject.Outline = AlignmentKind.Paragraph2;
              break;
            case ShapeHorizontalRelativeAlignment.Right:
              sharedObject.Outline = AlignmentKind.Character;
              break;
            case ShapeHorizontalRelativeAlignment.Inside:
              sharedObject.Outline = AlignmentKind.MarginAlias;
              break;
            case ShapeHorizontalRelativeAlignment.Outside:
              sharedObject.Outline = AlignmentKind.ParagraphAlias;
              break;
          }
          switch (horizontal.RelativeTo)
          {
            case ShapeHorizontalRelativePosition.Margin:
              sharedObject.HeadEnd = HorizontalRelativeTo.a;
              // Center against the margin overrides the alignment set just above with Page2. This
              // switch must therefore run after the alignment switch.
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Center)
              {
                sharedObject.Outline = AlignmentKind.Page2;
                break;
              }
              break;
            case ShapeHorizontalRelativePosition.Page:
              sharedObject.HeadEnd = HorizontalRelativeTo.b;
              break;
            case ShapeHorizontalRelativePosition.Column:
              sharedObject.HeadEnd = HorizontalRelativeTo.c;
              break;
            case ShapeHorizontalRelativePosition.Character:
              sharedObject.HeadEnd = HorizontalRelativeTo.d;
              break;
            case ShapeHorizontalRelativePosition.LeftMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.e;
              break;
            case ShapeHorizontalRelativePosition.RightMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.f;
              break;
            case ShapeHorizontalRelativePosition.InsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.g;
              break;
            case ShapeHorizontalRelativePosition.OutsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.h;
              break;
          }
          // IsAnchored records whether the offset is a percentage, and the offset itself is copied
          // unchanged: 25 stays 25 in either unit.
          sharedObject.IsAnchored = horizontal.Type == ShapePositionType.Percent;
          sharedObject.OffsetX = horizontal.Offset;
          switch (vertical.Alignment)
          {
            case ShapeVerticalRelativeAlignment.Top:
              sharedObject.Shadow = AlignmentKind.Margin;
              break;
            case ShapeVerticalRelativeAlignment.Center:
              sharedObject.Shadow = AlignmentKind.Paragraph2;
              break;
            case ShapeVerticalRelativeAlignment.Bottom:
              sharedObject.Shadow = AlignmentKind.Character;
              break;
            case ShapeVerticalRelativeAlignment.Inside:
              sharedObject.Shadow = AlignmentKind.MarginAlias;
              break;
            case ShapeVerticalRelativeAlignment.Outside:
              sharedObject.Shadow = AlignmentKind.ParagraphAlias;
              break;
          }
          // The vertical relative-to values map in order onto a through h, with Paragraph and Line
          // taking c and d.
          switch (vertical.RelativeTo)
          {
            case ShapeVerticalRelativePosition.Margin:
              sharedObject.TailEnd = HorizontalRelativeTo.a;
              break;
            case ShapeVerticalRelativePosition.Page:
              sharedObject.TailEnd = HorizontalRelativeTo.b;
              break;
            case ShapeVerticalRelativePosition.Paragraph:
              sharedObject.TailEnd = HorizontalRelativeTo.c;
              break;
            case ShapeVerticalRelativePosition.Line:
              sharedObject.TailEnd = HorizontalRelativeTo.d;
              break;
            case ShapeVerticalRelativePosition.TopMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.e;
              break;
            case ShapeVerticalRelativePosition.BottomMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.f;
              break;
            case ShapeVerticalRelativePosition.InsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.g;
              break;
            case ShapeVerticalRelativePosition.OutsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.h;
              break;
          }
          // This is the vertical counterpart of the flag above: IsHidden is true only for a
          // percentage vertical offset.
          sharedObject.IsHidden = vertical.Type == ShapePositionType.Percent;
          sharedObject.OffsetY = vertical.Offset;
          break;
        // Cases b and d share one mapping. The horizontal alignment keeps case a's alignment kinds
        // but is written to Shadow, and Center against the margin again becomes Page2.
        case TextDirection.b:
        case TextDirection.d:
          switch (horizontal.Alignment)
          {
            case ShapeHorizontalRelativeAlignment.Left:
              sharedObject.Shadow = AlignmentKind.Margin;
              break;
            case ShapeHorizontalRelativeAlignment.Center:
              sharedObject.Shadow = AlignmentKind.Paragraph2;
              break;
            case ShapeHorizontalRelativeAlignment.Right:
              sharedObject.Shadow = AlignmentKind.Character;
              break;
            case ShapeHorizontalRelativeAlignment.Inside:
              sharedObject.Shadow = AlignmentKind.MarginAlias;
              break;
            case ShapeHorizontalRelativeAlignment.Outside:
              sharedObject.Shadow = AlignmentKind.ParagraphAlias;
              break;
          }
          // These follow the same order as case a's horizontal mapping but are written to TailEnd.
          switch (horizontal.RelativeTo)
          {
            case ShapeHorizontalRelativePosition.Margin:
              sharedObject.TailEnd = HorizontalRelativeTo.a;
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Center)
              {
                sharedObject.Shadow = AlignmentKind.Page2;
                break;
              }
              break;
            case ShapeHorizontalRelativePosition.Page:
              sharedObject.TailEnd = HorizontalRelativeTo.b;
              break;
            case ShapeHorizontalRelativePosition.Column:
              sharedObject.TailEnd = HorizontalRelativeTo.c;
              break;
            case ShapeHorizontalRelativePosition.Character:
              sharedObject.TailEnd = HorizontalRelativeTo.d;
              break;
            case ShapeHorizontalRelativePosition.LeftMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.e;
              break;
            case ShapeHorizontalRelativePosition.RightMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.f;
              break;
            case ShapeHorizontalRelativePosition.InsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.g;
              break;
            case ShapeHorizontalRelativePosition.OutsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.h;
              break;
          }
          // The horizontal offset and its percent flag go into OffsetY and IsHidden unchanged;
          // only the vertical offset below is transformed.
          sharedObject.IsHidden = horizontal.Type == ShapePositionType.Percent;
          sharedObject.OffsetY = horizontal.Offset;
          // Compared with case a, Top and Center swap (giving Paragraph2 and Margin), and so do
          // Inside and Outside.
          switch (vertical.Alignment)
          {
            case ShapeVerticalRelativeAlignment.Top:
              sharedObject.Outline = AlignmentKind.Paragraph2;
              break;
            case ShapeVerticalRelativeAlignment.Center:
              sharedObject.Outline = AlignmentKind.Margin;
              break;
            case ShapeVerticalRelativeAlignment.Bottom:
              sharedObject.Outline = AlignmentKind.Character;
              break;
            case ShapeVerticalRelativeAlignment.Inside:
              sharedObject.Outline = AlignmentKind.ParagraphAlias;
              break;
            case ShapeVerticalRelativeAlignment.Outside:
              sharedObject.Outline = AlignmentKind.MarginAlias;
              break;
          }
          switch (vertical.RelativeTo)
          {
            case ShapeVerticalRelativePosition.Margin:
              sharedObject.HeadEnd = HorizontalRelativeTo.a;
              break;
            case ShapeVerticalRelativePosition.Page:
              sharedObject.HeadEnd = HorizontalRelativeTo.b;
              break;
            case ShapeVerticalRelativePosition.Paragraph:
              sharedObject.HeadEnd = HorizontalRelativeTo.c;
              break;
            case ShapeVerticalRelativePosition.Line:
              sharedObject.HeadEnd = HorizontalRelativeTo.d;
              break;
            // TopMargin and BottomMargin map to f and e, and InsideMargin and OutsideMargin map to
            // h and g, the reverse of case a's vertical mapping.
            case ShapeVerticalRelativePosition.TopMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.f;
              break;
            case ShapeVerticalRelativePosition.BottomMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.e;
              break;
            case ShapeVerticalRelativePosition.InsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.h;
              break;
            case ShapeVerticalRelativePosition.OutsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.g;
              break;
          }
          // The vertical offset is taken from the opposite side. A percentage becomes its
          // complement, so 30 gives OffsetX 70; an absolute offset is negated, so 30 gives -30.
          if (vertical.Type == ShapePositionType.Percent)
          {
            sharedObject.IsAnchored = true;
            sharedObject.OffsetX = 100f - vertical.Offset;
            break;
          }
          sharedObject.IsAnchored = false;
          sharedObject.OffsetX = -vertical.Offset;
          break;
        // Case c mirrors the horizontal axis: Left and Center swap (giving Paragraph2 and Margin),
        // Inside and Outside swap, and Center against the margin becomes Line rather than Page2.
        case TextDirection.c:
          switch (horizontal.Alignment)
          {
            case ShapeHorizontalRelativeAlignment.Left:
              sharedObject.Shadow = AlignmentKind.Paragraph2;
              break;
            case ShapeHorizontalRelativeAlignment.Center:
              sharedObject.Shadow = AlignmentKind.Margin;
              break;
            case ShapeHorizontalRelativeAlignment.Right:
              sharedObject.Shadow = AlignmentKind.Character;
              break;
            case ShapeHorizontalRelativeAlignment.Inside:
              sharedObject.Shadow = AlignmentKind.ParagraphAlias;
              break;
            case ShapeHorizontalRelativeAlignment.Outside:
              sharedObject.Shadow = AlignmentKind.MarginAlias;
              break;
          }
          switch (horizontal.RelativeTo)
          {
            case ShapeHorizontalRelativePosition.Margin:
              sharedObject.TailEnd = HorizontalRelativeTo.a;
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Center)
              {
                sharedObject.Shadow = AlignmentKind.Line;
                break;
              }
              break;
            case ShapeHorizontalRelativePosition.Page:
              sharedObject.TailEnd = HorizontalRelativeTo.b;
              break;
            case ShapeHorizontalRelativePosition.Column:
              sharedObject.TailEnd = HorizontalRelativeTo.c;
              break;
            case ShapeHorizontalRelativePosition.Character:
              sharedObject.TailEnd = HorizontalRelativeTo.d;
              break;
            // LeftMargin and RightMargin map to f and e, and InsideMargin and OutsideMargin map to
            // h and g, the reverse of cases a and b.
            case ShapeHorizontalRelativePosition.LeftMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.f;
              break;
            case ShapeHorizontalRelativePosition.RightMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.e;
              break;
            case ShapeHorizontalRelativePosition.InsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.h;
              break;
            case ShapeHorizontalRelativePosition.OutsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.g;
              break;
          }
          // As with the vertical offset in cases b and d, a percentage is complemented (40 gives
          // OffsetY 60) and an absolute value is negated (40 gives -40).
          if (horizontal.Type == ShapePositionType.Percent)
          {
            sharedObject.IsHidden = true;
            sharedObject.OffsetY = 100f - horizontal.Offset;
          }
          else
          {
            sharedObject.IsHidden = false;
            sharedObject.OffsetY = -horizontal.Offset;
          }
          // The vertical axis here keeps case a's alignment kinds and relative-to order, but
          // writes them to Outline, HeadEnd, IsAnchored and OffsetX.
          switch (vertical.Alignment)
          {
            case ShapeVerticalRelativeAlignment.Top:
              sharedObject.Outline = AlignmentKind.Margin;
              break;
            case ShapeVerticalRelativeAlignment.Center:
              sharedObject.Outline = AlignmentKind.Paragraph2;
              break;
            case ShapeVerticalRelativeAlignment.Bottom:
              sharedObject.Outline = AlignmentKind.Character;
              break;
            case ShapeVerticalRelativeAlignment.Inside:
              sharedObject.Outline = AlignmentKind.MarginAlias;
              break;
            case ShapeVerticalRelativeAlignment.Outside:
              sharedObject.Outline = AlignmentKind.ParagraphAlias;
              break;
          }
          switch (vertical.RelativeTo)
          {
            case ShapeVerticalRelativePosition.Margin:
              sharedObject.HeadEnd = HorizontalRelativeTo.a;
              break;
            case ShapeVerticalRelativePosition.Page:
              sharedObject.HeadEnd = HorizontalRelativeTo.b;
              break;
            case ShapeVerticalRelativePosition.Paragraph:
              sharedObject.HeadEnd = HorizontalRelativeTo.c;
              break;
            case ShapeVerticalRelativePosition.Line:
              sharedObject.HeadEnd = HorizontalRelativeTo.d;
              break;
            case ShapeVerticalRelativePosition.TopMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.e;
              break;
            case ShapeVerticalRelativePosition.BottomMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.f;
              break;
            case ShapeVerticalRelativePosition.InsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.g;
              break;
            case ShapeVerticalRelativePosition.OutsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.h;
              break;
          }
          sharedObject.IsAnchored = vertical.Type == ShapePositionType.Percent;
          sharedObject.OffsetX = vertical.Offset;
          break;
        // Case e uses case a's field layout, but its horizontal relative-to switch adds overrides
        // that depend on the alignment chosen above.
        case TextDirection.e:
          switch (horizontal.Alignment)
          {
            case ShapeHorizontalRelativeAlignment.Left:
              sharedObject.Outline = AlignmentKind.Margin;
              break;
            case ShapeHorizontalRelativeAlignment.Center:
              sharedObject.Outline = AlignmentKind.Paragraph2;
              break;
            case ShapeHorizontalRelativeAlignment.Right:
              sharedObject.Outline = AlignmentKind.Character;
              break;
            case ShapeHorizontalRelativeAlignment.Inside:
              sharedObject.Outline = AlignmentKind.MarginAlias;
              break;
            case ShapeHorizontalRelativeAlignment.Outside:
              sharedObject.Outline = AlignmentKind.ParagraphAlias;
              break;
          }
          switch (horizontal.RelativeTo)
          {
            // Against the margin, Left turns Outline into Page2 and Right turns it into Line.
            // Center keeps Paragraph2 but moves HeadEnd from a to c.
            case ShapeHorizontalRelativePosition.Margin:
              sharedObject.HeadEnd = HorizontalRelativeTo.a;
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Left)
              {
                sharedObject.Outline = AlignmentKind.Page2;
                break;
              }
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Right)
              {
                sharedObject.Outline = AlignmentKind.Line;
                break;
              }
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Center)
              {
                sharedObject.HeadEnd = HorizontalRelativeTo.c;
                break;
              }
              break;
            // Against the page, Left and Right both become Line, and Center moves HeadEnd from b
            // to c. Inside and Outside keep their alignment kinds.
            case ShapeHorizontalRelativePosition.Page:
              sharedObject.HeadEnd = HorizontalRelativeTo.b;
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Left || horizontal.Alignment == ShapeHorizontalRelativeAlignment.Right)
              {
                sharedObject.Outline = AlignmentKind.Line;
                break;
              }
              if (horizontal.Alignment == ShapeHorizontalRelativeAlignment.Center)
              {
                sharedObject.HeadEnd = HorizontalRelativeTo.c;
                break;
              }
              break;
            case ShapeHorizontalRelativePosition.Column:
              sharedObject.HeadEnd = HorizontalRelativeTo.c;
              break;
            case ShapeHorizontalRelativePosition.Character:
              sharedObject.HeadEnd = HorizontalRelativeTo.d;
              break;
            case ShapeHorizontalRelativePosition.LeftMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.e;
              break;
            case ShapeHorizontalRelativePosition.RightMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.f;
              break;
            case ShapeHorizontalRelativePosition.InsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.g;
              break;
            case ShapeHorizontalRelativePosition.OutsideMargin:
              sharedObject.HeadEnd = HorizontalRelativeTo.h;
              break;
          }
          // From here on the mapping matches case a: the percent flag and offset are copied
          // unchanged, and the vertical settings then go into the Shadow group.
          sharedObject.IsAnchored = horizontal.Type == ShapePositionType.Percent;
          sharedObject.OffsetX = horizontal.Offset;
          switch (vertical.Alignment)
          {
            case ShapeVerticalRelativeAlignment.Top:
              sharedObject.Shadow = AlignmentKind.Margin;
              break;
            case ShapeVerticalRelativeAlignment.Center:
              sharedObject.Shadow = AlignmentKind.Paragraph2;
              break;
            case ShapeVerticalRelativeAlignment.Bottom:
              sharedObject.Shadow = AlignmentKind.Character;
              break;
            case ShapeVerticalRelativeAlignment.Inside:
              sharedObject.Shadow = AlignmentKind.MarginAlias;
              break;
            case ShapeVerticalRelativeAlignment.Outside:
              sharedObject.Shadow = AlignmentKind.ParagraphAlias;
              break;
          }
          switch (vertical.RelativeTo)
          {
            case ShapeVerticalRelativePosition.Margin:
              sharedObject.TailEnd = HorizontalRelativeTo.a;
              break;
            case ShapeVerticalRelativePosition.Page:
              sharedObject.TailEnd = HorizontalRelativeTo.b;
              break;
            case ShapeVerticalRelativePosition.Paragraph:
              sharedObject.TailEnd = HorizontalRelativeTo.c;
              break;
            case ShapeVerticalRelativePosition.Line:
              sharedObject.TailEnd = HorizontalRelativeTo.d;
              break;
            case ShapeVerticalRelativePosition.TopMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.e;
              break;
            case ShapeVerticalRelativePosition.BottomMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.f;
              break;
            case ShapeVerticalRelativePosition.InsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.g;
              break;
            case ShapeVerticalRelativePosition.OutsideMargin:
              sharedObject.TailEnd = HorizontalRelativeTo.h;
              break;
          }
          sharedObject.IsHidden = vertical.Type == ShapePositionType.Percent;
          sharedObject.OffsetY = vertical.Offset;
          break;
      }
    }
  }
}
