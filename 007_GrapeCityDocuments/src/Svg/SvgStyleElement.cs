using System.Xml;

namespace GrapeCity.Documents.Svg
{
  /// <summary>
  /// Represents an SVG style element.
  /// Its attributes are not read.
  /// </summary>
  public class SvgStyleElement : SvgElement
  {
    public const string SvgName = "style";

    public SvgStyleElement() : base(SvgElementType.Style)
    {
    }

    /// <summary>
    /// Gets the SVG element name.
    /// </summary>
    public override string ElementName => SvgName;

/// <summary>
/// The style element's attributes are deliberately skipped, so parsing leaves it with no attribute
/// values.
/// </summary>
internal override void ReadAttributes(XmlReader xr, GcSvgDocument document)
        {
            // Do nothing.
        }

        internal override void ResetAttributes()
        {
            // Do nothing.
        }

        /// <summary>
        /// Cloning still copies data through TransferData even though no attributes were read.
        /// </summary>
        internal override SvgElement CloneElement()
        {
            return TransferData(new SvgStyleElement());
        }
  }
}
