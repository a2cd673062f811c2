/*
 * Holds border settings for table cells. CellBorderStyle is a plain container of four edge values,
 * four per-edge flags and two diagonal flags, with no logic of its own. CellBorders holds five
 * edges and derives drawing sizes from them. An edge that is not visible contributes zero width
 * and zero inset, so callers can add the values without checking visibility first.
 */
namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// Each property below only reads or writes its backing field. No property updates a Set flag or
  /// another edge, so callers must set LeftSet and the other flags themselves alongside the
  /// matching border.
  /// </summary>
  class CellBorderStyle
  {
    BorderEdge leftBorder;
    BorderEdge topBorder;
    BorderEdge rightBorder;
    BorderEdge bottomBorder;
    bool leftSet;
    bool topSet;
    bool rightSet;
    bool bottomSet;
    bool diagonalDown;
    bool diagonalUp;
    internal BorderEdge LeftBorder
    {
      get
      {
        return this.leftBorder;
      }
      set
      {
        this.leftBorder = value;
      }
    }
    internal BorderEdge TopBorder
    {
      get
      {
        return this.topBorder;
      }
      set
      {
        this.topBorder = value;
      }
    }
    internal BorderEdge RightBorder
    {
      get
      {
        return this.rightBorder;
      }
      set
      {
        this.rightBorder = value;
      }
    }
    internal BorderEdge BottomBorder
    {
      get
      {
        return this.bottomBorder;
      }
      set
      {
        this.bottomBorder = value;
      }
    }
    internal bool LeftSet
    {
      get
      {
        return this.leftSet;
      }
      set
      {
        this.leftSet = value;
      }
    }
    internal bool TopSet
    {
      get
      {
        return this.topSet;
      }
      set
      {
        this.topSet = value;
      }
    }
    internal bool RightSet
    {
      get
      {
        return this.rightSet;
      }
      set
      {
        this.rightSet = value;
      }
    }
    internal bool BottomSet
    {
      get
      {
        return this.bottomSet;
      }
      set
      {
        this.bottomSet = value;
      }
    }
    internal bool DiagonalDown
    {
      get
      {
        return this.diagonalDown;
      }
      set
      {
        this.diagonalDown = value;
      }
    }
    internal bool DiagonalUp
    {
      get
      {
        return this.diagonalUp;
      }
      set
      {
        this.diagonalUp = value;
      }
    }
  }

  class CellBorders
  {
    /// <summary>
    /// Shared instance whose five edges all start as BorderEdge.Default; because it is static and
    /// its edge properties have public setters, assigning an edge on it changes it for every holder
    /// of Default.
    /// </summary>
    internal static readonly CellBorders Default = new CellBorders()
    {
      Left = BorderEdge.Default,
      Top = BorderEdge.Default,
      Right = BorderEdge.Default,
      Bottom = BorderEdge.Default,
      Diagonal = BorderEdge.Default,
    };

    internal bool HasLeft => this.Left.IsVisible;
    internal bool HasTop => this.Top.IsVisible;
    internal bool HasRight => this.Right.IsVisible;
    internal bool HasBottom => this.Bottom.IsVisible;
    internal bool HasDiagonal => this.Diagonal.IsVisible;

    /// <summary>
    /// Outer edges report TotalLength, while DiagonalWidth below reports Length; a hidden edge
    /// gives 0 either way, so a left edge that is not visible yields LeftWidth 0 whatever its
    /// TotalLength.
    /// </summary>
    internal float LeftWidth => this.HasLeft ? this.Left.TotalLength : 0;

    internal float TopWidth => this.HasTop ? this.Top.TotalLength : 0;

    internal float RightWidth => this.HasRight ? this.Right.TotalLength : 0;

    internal float BottomWidth => this.HasBottom ? this.Bottom.TotalLength : 0;

    internal float DiagonalWidth => this.HasDiagonal ? this.Diagonal.Length : 0;

    /// <summary>
    /// Insets come from each visible edge's Padding and, like the widths, drop to 0 when the edge
    /// is hidden.
    /// </summary>
    internal float LeftInset => this.HasLeft ? this.Left.Padding : 0;

    internal float TopInset => this.HasTop ? this.Top.Padding : 0;

    internal float RightInset => this.HasRight ? this.Right.Padding : 0;

    internal float BottomInset => this.HasBottom ? this.Bottom.Padding : 0;

    public BorderEdge Left { get; set; }
    public BorderEdge Top { get; set; }
    public BorderEdge Right { get; set; }
    public BorderEdge Bottom { get; set; }
    public BorderEdge Diagonal { get; set; }
  }
}
