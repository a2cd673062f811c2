namespace GrapeCity.Documents.Word.Layout
{
  /// <summary>
  /// The formulas of shape guides, in the order the preset shape data numbers them (0 to 16).
  /// </summary>
  internal enum ShapeFormula
  {
    /// <summary>x * y / z</summary>
    MulDiv,
    /// <summary>x + y - z</summary>
    AddSub,
    /// <summary>(x + y) / z</summary>
    AddDiv,
    /// <summary>x &gt; 0 ? y : z</summary>
    IfElse,
    Abs,
    /// <summary>atan2(y, x)</summary>
    At2,
    /// <summary>x * cos(atan2(z, y))</summary>
    Cat2,
    /// <summary>x * cos(y)</summary>
    Cos,
    Max,
    Min,
    /// <summary>sqrt(x*x + y*y + z*z)</summary>
    Mod,
    /// <summary>y clamped to [x, z]</summary>
    Pin,
    /// <summary>x * sin(atan2(z, y))</summary>
    Sat2,
    /// <summary>x * sin(y)</summary>
    Sin,
    Sqrt,
    /// <summary>x * tan(y)</summary>
    Tan,
    Val,
  }
}
