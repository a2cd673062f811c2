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
