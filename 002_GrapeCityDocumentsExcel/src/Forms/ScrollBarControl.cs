/*
 * Scroll bar form control built on RangeControlBase, adding the large step and the orientation.
 */
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Forms
{
  internal class ScrollBarControl : RangeControlBase<ScrollBarControl, IScrollBar>, IScrollBar
  {
    public int LargeChange
    {
      get
      {
        // Defaults to 0 when unset and is held to 0..30000 on write.
        return ControlModel.Parent.Offset ?? 0;
      }
      set
      {
        RangeControlBase<ScrollBarControl, IScrollBar>.ValidateScrollValue(value);
        ControlModel.Parent.Offset = value;
      }
    }

    public FormControlOrientation Orientation
    {
      get
      {
        // Null or 0 means vertical; setting horizontal stores 1, setting vertical stores null, and
        // the IsHorizontal flag on the control format is kept in step.
        if((ControlModel.Parent.Opacity ?? 0) == 0)
          return FormControlOrientation.Vertical;
        return FormControlOrientation.Horizontal;
      }
      set
      {
        bool horizontal = value == FormControlOrientation.Horizontal;
        ControlModel.Parent.Opacity = (horizontal ? 1 : (int?)null);
        ControlModel.Drawing.ControlFormat.IsHorizontal = horizontal;
      }
    }

    public override FormControlType FormControlType { get { return FormControlType.ScrollBar; } }

    public override ControlPeer CreateRenderer()
    {
      return new ScrollBarBuilder(Locale);
    }
  }
}
