using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Operators
{
  /// <summary>
  /// Base operator for Color Space changing
  /// </summary>
  public abstract class SetColorSpace : OperatorBase
  {
    /// <summary>
    /// Gets color space name
    /// </summary>
    public readonly PdfName ColorSpaceName;

    /// <summary>
    /// Set at construction from the resolved resource; writing back uses only the name.
    /// </summary>
    internal readonly ColorSpace2 ColorSpaceValue;

    internal SetColorSpace(PdfName name, ColorSpace2 cs)
    {
      ColorSpaceName = name;
      ColorSpaceValue = cs;
    }

    internal override void WriteOperands(ContentWriter wr)
    {
      wr.WriteName(ColorSpaceName);
    }

    /// <inheritdoc />
    public override bool IsSame(OperatorBase other)
    {
      if (base.IsSame(other))
      {
        // Only names are compared; two names that resolve to different spaces in different
        // resources still count as the same.
        if (other is SetColorSpace scs)
          return ColorSpaceName == scs.ColorSpaceName;
      }
      return false;
    }
  }

  /// <summary>
  /// Operator for setting the current stroking color space to Color Space
  /// </summary>
  public class SetColorSpaceStroking : SetColorSpace
  {
    internal SetColorSpaceStroking(PdfName name, ColorSpace2 cs) : base(name, cs)
    {
    }

    /// <inheritdoc />
    public override string Name { get { return "CS"; } }

    /// <inheritdoc />
    public override string Desc
    {
      get
      {
        return $"Set stroking color space [{ColorSpaceName}]";
      }
    }
  }

  /// <summary>
  /// Operator for setting the current non-stroking color space to Color Space
  /// </summary>
  public class SetColorSpaceNonStroking : SetColorSpace
  {
    internal SetColorSpaceNonStroking(PdfName name, ColorSpace2 cs) : base(name, cs)
    {
    }

    /// <inheritdoc />
    public override string Name { get { return "cs"; } }

    /// <inheritdoc />
    public override string Desc
    {
      get
      {
        // This throws when ColorSpaceValue is null, although the stroking Desc does not read it.
        return $"Set nonstroking color space [{ColorSpaceName}], [{ColorSpaceValue.GetType().Name}]";
      }
    }
  }
}
