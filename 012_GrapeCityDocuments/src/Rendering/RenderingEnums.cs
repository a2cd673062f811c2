namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// The script class of a code point, which decides the font of a run: the Latin (ASCII/high
  /// ANSI), East Asian or complex-script font, or none of them for weak characters that take the
  /// class of their neighbours.
  /// </summary>
  internal enum ScriptDirection
  {
    NONE,
    LATIN,
    EAST_ASIA,
    COMPLEX_SCRIPT,
    WEAK,
    /// <summary>Same as <see cref="COMPLEX_SCRIPT"/>.</summary>
    d = COMPLEX_SCRIPT,
  }

  /// <summary>
  /// The commands of a preset shape path, numbered as in the preset shape data.
  /// </summary>
  internal enum PathCommandKind
  {
    CloseFigure,
    MoveTo,
    LineTo,
    QuadraticBezierTo,
    CubicBezierTo,
    ArcTo,
  }

  /// <summary>
  /// How a path of a shape is filled, numbered as in the preset shape data (the low four bits of
  /// a path's flags): not at all, with the shape's fill, or with the fill darkened or lightened by
  /// 40 or 20 percent.
  /// </summary>
  internal enum ColorTint
  {
    /// <summary>The path is not filled.</summary>
    a,
    /// <summary>The shape's fill as it is.</summary>
    b,
    /// <summary>Darkened by 40 percent.</summary>
    c,
    /// <summary>Darkened by 20 percent.</summary>
    d,
    /// <summary>Lightened by 40 percent.</summary>
    e,
    /// <summary>Lightened by 20 percent.</summary>
    f,
    None = a,
    Republish = a,
    Normal = b,
    RectObject = b,
  }
}

namespace GrapeCity.Documents.Rendering
{
  /// <summary>The kinds of drawing objects a <see cref="GrapeCity.Documents.Word.Layout.SharedObject"/> holds.</summary>
  internal enum ShapeKind
  {
    /// <summary>A group or canvas shape.</summary>
    Group,
    /// <summary>A picture.</summary>
    Picture2,
    /// <summary>A shape.</summary>
    Shape2,
  }

  /// <summary>
  /// The side text wraps on around a floating shape, as the shape layout sets it from the shape's
  /// wrap format: left, right, the largest side, both sides, or top and bottom only.
  /// </summary>
  internal enum WrapSideKind
  {
    /// <summary>Text wraps on the left side.</summary>
    a,
    /// <summary>Text wraps on the right side.</summary>
    b,
    /// <summary>Text wraps on the larger side only.</summary>
    c,
    /// <summary>Text wraps on both sides.</summary>
    d,
    /// <summary>Text stays above and below the shape.</summary>
    e,
  }

  /// <summary>
  /// What a floating shape is positioned against. Horizontally: the margin, the page, the column,
  /// the character, the left, right, inside or outside margin; vertically the same places are the
  /// margin, the page, the paragraph, the line, the top, bottom, inside or outside margin.
  /// </summary>
  internal enum HorizontalRelativeTo
  {
    a,
    b,
    c,
    d,
    e,
    f,
    g,
    h,
    Margin = a,
    Page = b,
    Column = c,
    Paragraph = c,
    Character = d,
    Line = d,
    LeftMargin = e,
    TopMargin = e,
    RightMargin = f,
    BottomMargin = f,
    InsideMargin = g,
    OutsideMargin = h,
  }

  /// <summary>
  /// How a floating shape is aligned against what it is positioned to: at the start (left or
  /// top), centred, at the end (right or bottom), inside or outside (which change sides between
  /// odd and even pages), centred on the margin, or on the line.
  /// </summary>
  internal enum AlignmentKind
  {
    Margin,
    Paragraph2,
    Character,
    MarginAlias,
    ParagraphAlias,
    Page2,
    Line,
  }
}

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// How text runs in a section, column or text frame: horizontally (the default), or turned by
  /// 270 or 90 degrees with its lines laid out horizontally in the turned box, or vertically (East
  /// Asian vertical layout, lines from right to left). The default value is horizontal text.
  /// </summary>
  internal enum TextDirection
  {
    /// <summary>Horizontal lines, left to right, top to bottom.</summary>
    a,
    /// <summary>Horizontal lines in a box turned 270 degrees: text reads from bottom to top.</summary>
    b,
    /// <summary>Vertical layout in a box turned 270 degrees.</summary>
    c,
    /// <summary>Horizontal lines in a box turned 90 degrees: text reads from top to bottom.</summary>
    d,
    /// <summary>Vertical layout in the box as it is: East Asian vertical text.</summary>
    e,
    Horizontal = a,
    lrtb = a,
    BottomToTop = b,
    VerticalUpward = b,
    HorizontalVertical = b,
    Rotated270 = b,
    lrbt = b,
    Vertical = c,
    tbrl = c,
    HorizontalRotated = d,
    Rotated90 = d,
    VerticalRotated = e,
    VerticalDownward = e,
    EastAsian = e,
    btlr = e,
  }
}

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// How a border edge is drawn, converted from the document's border line style: not at all,
  /// as one line (solid, dotted or dashed), as two or three parallel lines of equal or
  /// differing widths, or as a hatched band.
  /// </summary>
  internal enum LineEndStyle
  {
    /// <summary>No border: the edge takes no space and is not drawn.</summary>
    None,
    Solid,
    Dotted,
    Dashed,
    DashDot,
    DashDotDot,
    LongDashed,
    /// <summary>Two lines of equal width.</summary>
    Double,
    /// <summary>Three lines of equal width.</summary>
    Triple,
    ThinThick,
    ThickThin,
    ThinDouble,
    ThickDouble,
    ThickThinOuter,
    ThinDoubleOuter,
    ThickDoubleThin,
    ThinDoubleThick,
    ThickCenterThin,
    ColoredTriple,
    ColoredDouble,
    /// <summary>Takes the space of a border but draws nothing.</summary>
    Blank,
    /// <summary>Takes the space of a border but draws nothing, as set by the document.</summary>
    Hidden,
    DiagonalHatchLight,
    DiagonalHatchDark,
    CustomHatch,
  }

  /// <summary>
  /// Where the content of a table cell sits between the cell's top and bottom edges.
  /// </summary>
  internal enum CellVerticalAlign
  {
    Top,
    Middle,
    Bottom,
  }
}

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// The pattern of a shading (<see cref="Shading2"/>), whose value is its rule: Clear (0) paints
  /// the fill colour alone and Solid the pattern colour alone; a percentage is the share of the
  /// pattern colour blended over the fill colour, in thousandths (Percent25 = 250); the hatches
  /// (negative) draw pattern-coloured lines over the fill colour; Background paints nothing, so
  /// what lies behind (a cell's table shading) shows.
  /// </summary>
  internal enum PatternTexture
  {
    Background = -100,
    HorizontalStripe = -12,
    VerticalStripe,
    ReverseDiagonalStripe,
    DiagonalStripe,
    HorizontalCross,
    DiagonalCross,
    ThinHorizontalStripe,
    ThinVerticalStripe,
    ThinReverseDiagonalStripe,
    ThinDiagonalStripe,
    ThinHorizontalCross,
    ThinDiagonalCross,
    Clear = 0,
    Percent5 = 50,
    Percent10 = 100,
    Percent12_5 = 125,
    Percent15 = 150,
    Percent20 = 200,
    Percent25 = 250,
    Percent30 = 300,
    Percent35 = 350,
    Percent37_5 = 375,
    Percent40 = 400,
    Percent45 = 450,
    Percent50 = 500,
    Percent55 = 550,
    Percent60 = 600,
    Percent62_5 = 625,
    Percent65 = 650,
    Percent70 = 700,
    Percent75 = 750,
    Percent80 = 800,
    Percent85 = 850,
    Percent87_5 = 875,
    Percent90 = 900,
    Percent95 = 950,
    Solid = 1000,
  }
}
