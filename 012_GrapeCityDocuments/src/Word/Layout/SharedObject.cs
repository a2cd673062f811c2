/*
 * Stores the layout state common to every shape kind. This covers size, rotation, flips,
 * positioning and alignment modes, wrapping, z-order, effect extents and several placement
 * coordinates. The wrapped shape and its kind are fixed at construction, and everything else is
 * assigned by the layout as it runs. SetSize derives the rotated bounding box from the current
 * RotationAngle, so rotation must be set first. The rotation setter normalizes angles into the
 * range from 0 up to but not including 360.
 */
using GrapeCity.Documents.Rendering;
using GrapeCity.Documents.Svg;
using System;

namespace GrapeCity.Documents.Word.Layout
{
  public class SharedObject
  {
    private readonly ShapeBase _WordShape;

    private readonly ShapeKind _WordShapeType;

    private float _Width;

    private float _Height;

    private float _BoundsWidth;

    private float _BoundsHeight;

    private HorizontalRelativeTo _LeftPosition;

    private HorizontalRelativeTo _TopPosition;

    private AlignmentKind _AlignHorizontally;

    private AlignmentKind _AlignVertically;

    private WrapSideKind _TextWrapKind;

    private ShapeEffectSet _WrapTextPath;

    private uint _ZOrder;

    private float _RotationAngle;

    private float _OffsetX;

    private float _OffsetY;

    private float _CenterX;

    private float _CenterY;

    private float _AbsoluteX;

    private float _AbsoluteY;

    private float _EffectExtentLeft;

    private float _EffectExtentRight;

    private float _EffectExtentTop;

    private float _EffectExtentBottom;

    private bool _HasLayout;

    private bool _BelowText;

    private bool _AboveText;

    private bool _IsAnchored;

    private bool _IsHidden;

    private bool _HorizontalFlip;

    private bool _VerticalFlip;

    public ShapeBase WordShape => this._WordShape;

    internal ShapeKind Kind => this._WordShapeType;

    internal ShapeEffectSet Placement
    {
      get
      {
        return this._WrapTextPath;
      }
      set
      {
        this._WrapTextPath = value;
      }
    }

    internal bool HasLayout
    {
      get
      {
        return this._HasLayout;
      }
      set
      {
        this._HasLayout = value;
      }
    }

    public float Width
    {
      get
      {
        return this._Width;
      }
      internal set
      {
        this._Width = value;
      }
    }

    public float Height
    {
      get
      {
        return this._Height;
      }
      internal set
      {
        this._Height = value;
      }
    }

    public bool HorizontalFlip
    {
      get
      {
        return this._HorizontalFlip;
      }
      internal set
      {
        this._HorizontalFlip = value;
      }
    }

    public bool VerticalFlip
    {
      get
      {
        return this._VerticalFlip;
      }
      internal set
      {
        this._VerticalFlip = value;
      }
    }

    public float RotationAngle
    {
      get
      {
        return this._RotationAngle;
      }
      internal set
      {
        // Removes whole turns first, truncating toward zero. Example: 725 becomes 725 - 2 × 360 =
        // 5, and -400 becomes -400 + 360 = -40.
        if ((double)value >= 360.0 || (double)value <= -360.0)
        {
          value -= (float)(Math.Truncate((double)(value / 360f)) * 360.0);
        }
        // A negative remainder is shifted up one turn. For example, -40 becomes 320 and -30
        // becomes 330, so stored angles always lie from 0 up to but not including 360.
        if ((double)value < 0.0)
        {
          value += 360f;
        }
        this._RotationAngle = value;
      }
    }

    public float BoundsWidth
    {
      get
      {
        return this._BoundsWidth;
      }
      internal set
      {
        this._BoundsWidth = value;
      }
    }

    public float BoundsHeight
    {
      get
      {
        return this._BoundsHeight;
      }
      internal set
      {
        this._BoundsHeight = value;
      }
    }

    /// <summary>
    /// The rotated bounds widened by the left and right effect extents. Example: BoundsWidth 100
    /// with extents of 5 on each side gives 110.
    /// </summary>
    public float BoundsWidthWithExtent => this._BoundsWidth + this._EffectExtentLeft + this._EffectExtentRight;

    /// <summary>
    /// The rotated bounds heightened by the top and bottom effect extents.
    /// </summary>
    public float BoundsHeightWithExtent => this._BoundsHeight + this._EffectExtentTop + this._EffectExtentBottom;

    public bool BelowText
    {
      get
      {
        return this._BelowText;
      }
      internal set
      {
        this._BelowText = value;
      }
    }

    public bool AboveText
    {
      get
      {
        return this._AboveText;
      }
      internal set
      {
        this._AboveText = value;
      }
    }

    public uint ZOrder
    {
      get
      {
        return this._ZOrder;
      }
      internal set
      {
        this._ZOrder = value;
      }
    }

    internal WrapSideKind Geometry
    {
      get
      {
        return this._TextWrapKind;
      }
      set
      {
        this._TextWrapKind = value;
      }
    }

    internal float ShapeLeft
    {
      get
      {
        return this._CenterX;
      }
      set
      {
        this._CenterX = value;
      }
    }

    internal float ShapeTop
    {
      get
      {
        return this._CenterY;
      }
      set
      {
        this._CenterY = value;
      }
    }

    internal float ShapeRight
    {
      get
      {
        return this._AbsoluteX;
      }
      set
      {
        this._AbsoluteX = value;
      }
    }

    internal float ShapeBottom
    {
      get
      {
        return this._AbsoluteY;
      }
      set
      {
        this._AbsoluteY = value;
      }
    }

    public float EffectExtentLeft
    {
      get
      {
        return this._EffectExtentLeft;
      }
      internal set
      {
        this._EffectExtentLeft = value;
      }
    }

    public float EffectExtentRight
    {
      get
      {
        return this._EffectExtentRight;
      }
      internal set
      {
        this._EffectExtentRight = value;
      }
    }

    public float EffectExtentTop
    {
      get
      {
        return this._EffectExtentTop;
      }
      internal set
      {
        this._EffectExtentTop = value;
      }
    }

    public float EffectExtentBottom
    {
      get
      {
        return this._EffectExtentBottom;
      }
      internal set
      {
        this._EffectExtentBottom = value;
      }
    }

    internal HorizontalRelativeTo HeadEnd
    {
      get
      {
        return this._LeftPosition;
      }
      set
      {
        this._LeftPosition = value;
      }
    }

    internal HorizontalRelativeTo TailEnd
    {
      get
      {
        return this._TopPosition;
      }
      set
      {
        this._TopPosition = value;
      }
    }

    internal AlignmentKind Outline
    {
      get
      {
        return this._AlignHorizontally;
      }
      set
      {
        this._AlignHorizontally = value;
      }
    }

    internal AlignmentKind Shadow
    {
      get
      {
        return this._AlignVertically;
      }
      set
      {
        this._AlignVertically = value;
      }
    }

    internal float OffsetX
    {
      get
      {
        return this._OffsetX;
      }
      set
      {
        this._OffsetX = value;
      }
    }

    internal float OffsetY
    {
      get
      {
        return this._OffsetY;
      }
      set
      {
        this._OffsetY = value;
      }
    }

    internal bool IsAnchored
    {
      get
      {
        return this._IsAnchored;
      }
      set
      {
        this._IsAnchored = value;
      }
    }

    internal bool IsHidden
    {
      get
      {
        return this._IsHidden;
      }
      set
      {
        this._IsHidden = value;
      }
    }

    internal SharedObject(ShapeBase shape, ShapeKind kind)
    {
      this._WordShape = shape;
      this._WordShapeType = kind;
    }

    /// <summary>
    /// Stores the unrotated size and computes the box the shape occupies once rotated. It reads
    /// _RotationAngle, so a rotation set later leaves BoundsWidth and BoundsHeight out of date
    /// until SetSize runs again.
    /// </summary>
    internal void SetSize(float width, float height)
    {
      this._Width = width;
      this._Height = height;
      // The angle is converted from degrees to radians (π/180), and the diagonal angle is
      // atan2(height, width). The two corner directions are the rotation plus and minus that
      // angle.
      double rotation = this._RotationAngle * 0.017453292f
                  , diagonalAngle = Math.Atan2(height, width)
                  , angle = rotation + diagonalAngle;
      rotation -= diagonalAngle;
      float diagonal = (float)Math.Sqrt((double)(width * width + height * height));
      // The wider projection of the two half-diagonals gives the bound. Example: a 4×3 shape with
      // a diagonal of 5 gives 4 × 3 at 0°, and at 90° gives width 5 × 0.6 = 3 and height 4.
      this._BoundsWidth = (float)Math.Max(Math.Abs(Math.Cos(angle)), Math.Abs(Math.Cos(rotation))) * diagonal;
      this._BoundsHeight = (float)Math.Max(Math.Abs(Math.Sin(angle)), Math.Abs(Math.Sin(rotation))) * diagonal;
    }
  }
}
