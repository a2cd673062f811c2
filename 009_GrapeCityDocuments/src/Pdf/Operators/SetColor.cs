using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// Base operator for all color changing
  /// </summary>
  public abstract class SetColor : OperatorBase
  {
    /// <summary>
    /// The paint holds the operands; WriteOperands writes it back and IsSame compares it.
    /// </summary>
    internal readonly ColorSpace2.PatternPaint ColorValues;

    internal SetColor(ColorSpace2.PatternPaint color)
    {
      ColorValues = color;
    }

    internal override void WriteOperands(ContentWriter wr)
    {
      ColorValues.WriteComponents(wr);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      if (!base.IsSame(other))
        return false;

      if (other is SetColor sc)
      {
        // The code tests sc, which is never null at this point, instead of sc.ColorValues. As a
        // result, a null ColorValues makes IsSame false even against another null.
        if (ColorValues == null && sc == null)
          return true;
        if (ColorValues != null && sc != null)
        {
          // Any two SetColor subclasses with matching paint are also compared here after
          // base.IsSame; whether that call tells the operator kinds apart is not decided by this
          // method.
          return ColorValues.IsSameColor(sc.ColorValues);
        }
      }

      return false;
    }
  }

  /// <summary>
  /// Operator for setting the current stroking color to Color using color components of the current stroking color space
  /// </summary>
  public class SetColor1Stroking : SetColor
  {
    internal SetColor1Stroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "SC";

    /// <inheritdoc />
    public override string Desc => "Set stroking color";
  }

  /// <summary>
  /// Operator for setting the current non-stroking color to Color using color components of the current non-stroking color space
  /// </summary>
  public class SetColor1NonStroking : SetColor
  {
    internal SetColor1NonStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "sc";

    /// <inheritdoc />
    public override string Desc => "Set nonstroking color";
  }

  /// <summary>
  /// Operator for setting the current stroking color to Color using color components of the current stroking color space
  /// </summary>
  public class SetColor2Stroking : SetColor
  {
    internal SetColor2Stroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "SCN";

    /// <inheritdoc />
    public override string Desc => "Set stroking color (" + ColorValues.ToString() + ")";
  }

  /// <summary>
  /// Operator for setting the current non-stroking color to Color using color components of the current non-stroking color space
  /// </summary>
  public class SetColor2NonStroking : SetColor
  {
    internal SetColor2NonStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "scn";

    /// <inheritdoc />
    public override string Desc => "Set nonstroking color (" + ColorValues.ToString() + ")";
  }

  /// <summary>
  /// Operator for setting the stroking color space to DeviceGray
  /// </summary>
  public class SetColorGrayStroking : SetColor
  {
    internal SetColorGrayStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "G";

    /// <inheritdoc />
    public override string Desc => "Set stroking gray color";
  }

  /// <summary>
  /// Operator for setting the non-stroking color space to DeviceGray
  /// </summary>
  public class SetColorGrayNonStroking : SetColor
  {
    internal SetColorGrayNonStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "g";

    /// <inheritdoc />
    public override string Desc => "Set nonstroking gray color";
  }

  /// <summary>
  /// Operator for setting the stroking color space to DeviceRGB
  /// </summary>
  public class SetColorRGBStroking : SetColor
  {
    internal SetColorRGBStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "RG";

    /// <inheritdoc />
    public override string Desc => "Set stroking RGB color";
  }

  /// <summary>
  /// Operator for setting the non-stroking color space to DeviceRGB
  /// </summary>
  public class SetColorRGBNonStroking : SetColor
  {
    internal SetColorRGBNonStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "rg";

    /// <inheritdoc />
    public override string Desc => "Set nonstroking RGB color";
  }

  /// <summary>
  /// Operator for setting the stroking color space to DeviceCMYK
  /// </summary>
  public class SetColorCMYKStroking : SetColor
  {
    internal SetColorCMYKStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "K";

    /// <inheritdoc />
    public override string Desc => "Set stroking CMYK color";
  }

  /// <summary>
  /// Operator for setting the non-stroking color space to DeviceCMYK
  /// </summary>
  public class SetColorCMYKNonStroking : SetColor
  {
    internal SetColorCMYKNonStroking(ColorSpace2.PatternPaint color) : base(color) { }

    /// <inheritdoc />
    public override string Name => "k";

    /// <inheritdoc />
    public override string Desc => "Set nonstroking CMYK color";
  }
}
