using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// d0 operator
  /// </summary>
  public class Type3SetWidth : OperatorBase
  {
    /// <summary>
    /// Gets the width of the future character.
    /// </summary>
    public readonly float Wx = default;

    /// <summary>
    /// Gets the height of the future character.
    /// </summary>
    public readonly float Wy = default;

    /// <summary>
    /// Creates an instance of d0 operator
    /// </summary>
    /// <param name="wx"> The width of the future character. </param>
    /// <param name="wy"> The height of the future character.</param>
    public Type3SetWidth(float wx, float wy)
    {
      Wx = wx;
      Wy = wy;
    }

    /// <inheritdoc />
    public override string Name { get { return "d0"; } }

    /// <inheritdoc />
    public override string Desc { get { return string.Format("d0 [Wx={0}; Wy={1}]", Wx, Wy); } }

    /// <summary>
    /// Writes Wx then Wy, the operand order of d0.
    /// </summary>
    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteFloat(Wx);
      wr.WriteFloat(Wy);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      // Floats are compared exactly, with no tolerance as used for text advances, so values that
      // went through rounding may differ.
      if (base.IsSame(other))
        if (other is Type3SetWidth ts)
          if (Wx == ts.Wx && Wy == ts.Wy)
            return true;
      return false;
    }
  }

  /// <summary>
  /// d1 operator
  /// </summary>
  public class Type3SetWidthAndBoundingBox : OperatorBase
  {
    /// <summary>
    /// The glyph's horizontal displacement.
    /// </summary>
    public readonly float Wx = default;

    /// <summary>
    /// The glyph's vertical displacement.
    /// </summary>
    public readonly float Wy = default;

    /// <summary>
    /// The glyph bouding box X of lower-left x-coord.
    /// </summary>
    public readonly float LLX = default;

    /// <summary>
    /// The glyph bounding box with lower-left y-coord.
    /// </summary>
    public readonly float LLY = default;

    /// <summary>
    /// The glyph bounding box with upper-right x-coord of upper-right.
    /// </summary>
    public readonly float URX = default;

    /// <summary>
    /// The glyph bounding box with upper-right y-coord of upper-right.
    /// </summary>
    public readonly float URY = default;

    /// <summary>
    /// Creates the instance of d1 operator.
    /// </summary>
    /// <param name="wx"> The glyph's horizontal displacement. </param>
    /// <param name="wy"> The glyph's vertical displacement. </param>
    /// <param name="llx"> The glyph bouding box X of lower-left x-coord. </param>
    /// <param name="lly"> The glyph bounding box with lower-left y-coord. </param>
    /// <param name="urx"> The glyph bounding box with upper-right x-coord of upper-right. </param>
    /// <param name="ury"> The glyph bounding box with upper-right y-coord of upper-right. </param>
    public Type3SetWidthAndBoundingBox(float wx, float wy, float llx, float lly, float urx, float ury)
    {
      Wx = wx;
      Wy = wy;
      LLX = llx;
      LLY = lly;
      URX = urx;
      URY = ury;
    }

    /// <inheritdoc />
    public override string Name { get { return "d1"; } }

    /// <inheritdoc />
    public override string Desc
    {
      get
      {
        return string.Format("d1 [Wx={0}; Wy={1}; LLX={2}; LLY={3}; URX={4}; URY={5}]",
          Wx, Wy, LLX, LLY, URX, URY);
      }
    }

    /// <summary>
    /// Operand order must stay Wx, Wy, LLX, LLY, URX, URY, which is the order d1 expects.
    /// </summary>
    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteFloat(Wx);
      wr.WriteFloat(Wy);
      wr.WriteFloat(LLX);
      wr.WriteFloat(LLY);
      wr.WriteFloat(URX);
      wr.WriteFloat(URY);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      // Exact float comparison of all six operands.
      if (base.IsSame(other))
        if (other is Type3SetWidthAndBoundingBox tb)
          if (Wx == tb.Wx && Wy == tb.Wy && LLX == tb.LLX && LLY == tb.LLY && URX == tb.URX && URY == tb.URY)
            return true;
      return false;
    }
  }
}
