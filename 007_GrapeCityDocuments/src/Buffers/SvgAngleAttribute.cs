/*
 * Holds an SVG angle attribute value that is checked against its SvgContext whenever it is set.
 * The value is parsed from XML attribute text and written back as text.
 */
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Svg;

namespace GrapeCity.Documents.Buffers
{
  internal class SvgAngleAttribute : SvgAttribute
  {
    private SvgAngle angle;
    private readonly SvgContext context;

    internal SvgAngleAttribute(SvgAttributeType attributeType, SvgContext context)
      : base(attributeType)
    {
      this.context = context;
    }

    internal override SvgAttribute Clone()
    {
      // The clone shares the same context and copies angle directly, which skips the setter's
      // check.
      return new SvgAngleAttribute(this.AttributeType, this.context)
      {
        angle = this.angle
      };
    }

    public SvgAngle Angle
    {
      get
      {
        return this.angle;
      }
      internal set
      {
        SvgAngleAttribute attribute = this;
        // Assignment throws SvgException rather than storing an angle that IsValidIn rejects for
        // this context.
        if (!value.IsValidIn(this.context))
          throw SvgException.InvalidValue(value, this.AttributeType.ToString());
        attribute.angle = value;
      }
    }

    internal override bool TryParse(string text, ref List<SvgAttribute> attributes)
    {
      SvgAngle? nullable = SvgAngle.ParseOrNull(text);
      if (nullable.HasValue)
      {
        // Assigning through the Angle setter means text that parses but is invalid for the context
        // throws instead of returning false.
        this.Angle = nullable.Value;
        SvgAttribute.EnsureList(ref attributes).Add((SvgAttribute) this);
        return true;
      }
      return false;
    }

    internal override void WriteTo(XmlWriter writer, SvgElement element)
    {
      writer.WriteAttributeString(this.AttributeName, this.angle.ToString());
    }
  }
}
