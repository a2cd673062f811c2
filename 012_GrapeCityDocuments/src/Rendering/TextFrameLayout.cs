/*
 * Builds a layout description for the text inside a frame. The constructor runs once and resolves
 * three things: a solid fill color, a named theme color and the text direction, taking mirroring
 * into account. It copies the frame's margins, fit and wrap settings, and converts the frame's
 * children into content blocks with the given context. Margins, fitting, wrapping and the active
 * flag stay writable afterwards, so later layout steps can adjust them without touching the
 * frame's format.
 */
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using System.Numerics;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word;

namespace GrapeCity.Documents.Rendering
{
  internal class TextFrameLayout
  {
    private readonly DocumentLayoutContext context;

    private readonly List<BlockItem> items;

    private readonly TextFrame frame;

    /// <summary>
    /// Meaningful only when hasFill is true; otherwise it stays at the default Color.
    /// </summary>
    private readonly Color fillColor;

    /// <summary>
    /// Meaningful only when hasThemeColor is true.
    /// </summary>
    private readonly Color themeColor;

    private readonly TextVerticalAnchor verticalAnchor;

    private readonly TextDirection orientation;

    private float marginLeft;

    private float marginRight;

    private float marginTop;

    private float marginBottom;

    private readonly bool hasFill;

    private readonly bool hasThemeColor;

    /// <summary>
    /// Starts as true in the constructor; later callers can switch it through IsActive.
    /// </summary>
    private bool isActive;

    private bool fitShapeToText;

    private bool wordWrap;

    public DocumentLayoutContext Context => context;

    public List<BlockItem> Items => items;

    public TextFrame Frame => frame;

    public Color FillColor => fillColor;

    public Color ThemeColor => themeColor;

    public TextVerticalAnchor VerticalAnchor => verticalAnchor;

    public TextDirection Orientation => orientation;

    public bool HasFill => hasFill;

    public bool HasThemeColor => hasThemeColor;

    internal TextFrameLayout(TextFrame frame, Fill fill, string themeColorName, DocumentLayoutContext context, bool mirrored, float width, float height)
    {
      this.frame = frame;
      this.isActive = true;
      // Only solid fills supply a color. A null fill or any other fill type leaves hasFill false.
      if (fill != null && fill.IsSolid)
      {
        this.fillColor = fill.Color;
        this.hasFill = true;
      }
      // A null name leaves hasThemeColor false. An unrecognized name first sets it to true, and
      // the default case then clears it again, so themeColor keeps its default.
      if (themeColorName != null)
      {
        this.hasThemeColor = true;
        if (themeColorName == "lt1")
        {
          this.themeColor = Color.White;
        }
        else if (themeColorName == "dk1")
        {
          this.themeColor = Color.Black;
        }
        else
        {
          // Each accent name maps to one fixed ARGB value.
          switch (themeColorName)
          {
            case "accent1":
              this.themeColor = Color.FromArgb(-12291388);
              break;
            case "accent2":
              this.themeColor = Color.FromArgb(-1213135);
              break;
            case "accent3":
              this.themeColor = Color.FromArgb(-5921371);
              break;
            case "accent4":
              this.themeColor = Color.FromArgb(-16384);
              break;
            case "accent5":
              this.themeColor = Color.FromArgb(-10773547);
              break;
            case "accent6":
              this.themeColor = Color.FromArgb(-9392825);
              break;
            default:
              this.hasThemeColor = false;
              break;
          }
        }
      }
      TextFrameFormat format = frame.Format;
      TextVerticalAnchor anchor = format.VerticalAnchor;
      this.verticalAnchor = anchor;
      // The margins are copied rather than read live, so the setters below change only this layout
      // and not the frame's format.
      EdgeExtent margin = format.Margin;
      this.marginLeft = margin.LeftEdge;
      this.marginRight = margin.RightEdge;
      this.marginTop = margin.TopEdge;
      this.marginBottom = margin.BottomEdge;
      this.fitShapeToText = format.FitShapeToText;
      this.wordWrap = format.WordWrap;
      // Mirroring swaps the two rotated directions. For example, Vertical becomes Rotated90
      // normally and Rotated270 when mirrored, while EastAsianVetical ignores mirroring.
      switch (format.Orientation)
      {
        case TextOrientation.Vertical:
          this.orientation = (mirrored ? TextDirection.Rotated270 : TextDirection.Rotated90);
          break;
        case TextOrientation.Vertical270:
          this.orientation = (mirrored ? TextDirection.Rotated90 : TextDirection.Rotated270);
          break;
        case TextOrientation.EastAsianVetical:
          this.orientation = TextDirection.EastAsian;
          break;
        default:
          // Orientations not listed above are laid out vertically when they are the other
          // vertical ones (WordArt and Mongolian), else horizontally.
          if (format.Orientation == TextOrientation.WordArtVertical || format.Orientation == TextOrientation.MongolianVertical)
          {
            this.orientation = TextDirection.Vertical;
          }
          else
          {
            this.orientation = TextDirection.Horizontal;
          }
          break;
      }
      // The content blocks are built from the frame's children once, at construction, so later
      // changes to the frame are not reflected in Items.
      this.items = ModelConverter.GetContentBlocks(frame.Children, context);
      this.context = context;
    }

    internal bool IsActive
    {
      get
      {
        return this.isActive;
      }
      set
      {
        this.isActive = value;
      }
    }

    internal float MarginLeft
    {
      get
      {
        return this.marginLeft;
      }
      set
      {
        this.marginLeft = value;
      }
    }

    internal float MarginRight
    {
      get
      {
        return this.marginRight;
      }
      set
      {
        this.marginRight = value;
      }
    }

    internal float MarginTop
    {
      get
      {
        return this.marginTop;
      }
      set
      {
        this.marginTop = value;
      }
    }

    internal float MarginBottom
    {
      get
      {
        return this.marginBottom;
      }
      set
      {
        this.marginBottom = value;
      }
    }

    internal bool FitShapeToText
    {
      get
      {
        return this.fitShapeToText;
      }
      set
      {
        this.fitShapeToText = value;
      }
    }

    internal bool WordWrap
    {
      get
      {
        return this.wordWrap;
      }
      set
      {
        this.wordWrap = value;
      }
    }
  }
}
