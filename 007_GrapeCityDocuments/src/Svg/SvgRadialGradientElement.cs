/*
 * Models an SVG radialGradient element. Its attribute table adds center, radius and focal
 * attributes to the shared gradient set. Each of these is exposed as a nullable public property,
 * and some also have internal getters that supply defaults when the attribute is absent. A single
 * static table, built once per type, drives both parsing and link resolution. The Resolve methods
 * take a second radial gradient: its own attribute is used when this element lacks one, and the
 * default applies only when neither element has it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
  public class SvgRadialGradientElement : SvgGradientElement
  {
    /// <summary>
    /// Built once in the static constructor and shared by every instance. ReadAttributes and
    /// ResetAttributes both pass it to the base helpers, so this table alone decides which
    /// attributes those steps work with.
    /// </summary>
    private readonly static Dictionary<string, Func<SvgAttribute>> s_attributeMap;
    public const string SvgName = "radialGradient";

    static SvgRadialGradientElement()
    {
            s_attributeMap = CreateGradientAttributes();
    }

internal override void ReadAttributes(XmlReader xr, GcSvgDocument document)
        {
            ParseMe(xr, document, s_attributeMap);
        }

        internal override void ResetAttributes()
        {
            ResolveLinksMe(s_attributeMap);
        }

        internal override SvgElement CloneElement()
        {
            return this.TransferData(new SvgRadialGradientElement());
        }

    public SvgRadialGradientElement() : base(SvgElementType.RadialGradient)
    {
    }

    public override string ElementName => SvgName;

    /// <summary>
    /// Hides the base method of the same name: it starts from the base gradient table and adds the
    /// six radial-specific attributes.
    /// </summary>
    internal static Dictionary<string, Func<SvgAttribute>> CreateGradientAttributes()
    {
      Dictionary<string, Func<SvgAttribute>> map = SvgGradientElement.CreateGradientAttributes();

      SvgElement.AddAttribute(map, SvgAttributeType.CenterX);
      SvgElement.AddAttribute(map, SvgAttributeType.CenterY);
      SvgElement.AddAttribute(map, SvgAttributeType.Radius);
      SvgElement.AddAttribute(map, SvgAttributeType.FocalX);
      SvgElement.AddAttribute(map, SvgAttributeType.FocalY);
      SvgElement.AddAttribute(map, SvgAttributeType.FocalRadius);

      return map;
    }

    /// <summary>
    /// Gets or sets the x-coordinate of the center of the radialGradient
    /// </summary>
    public SvgLength? CenterX
    {
      get => ((LengthAttribute)GetAttribute(SvgAttributeType.CenterX))?.CoordinateValue;
      // Setting null removes the attribute, so the getter then returns null and GetCenterX falls
      // back to 50%. A value is written into the attribute that SetAttribute returns. InvalidateMe
      // runs in both cases.
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.CenterX);
        else
          ((LengthAttribute)SetAttribute(SvgAttributeType.CenterX)).CoordinateValue = value.Value;
        InvalidateMe();
      }
    }

    internal SvgLength GetCenterX()
    {
      // Used when no second gradient is involved. An absent attribute, or one that is not a length
      // attribute, yields 50%, the same default used for cy and r.
      return (GetAttribute(SvgAttributeType.CenterX) as LengthAttribute)?.CoordinateValue ?? SvgLength.Percent50;
    }

    /// <summary>
    /// The inherited element is read only when this element has no cx at all, and only that
    /// element's own attribute is checked, so the lookup goes one level deep. Example: if this
    /// element lacks cx and inherited has 20%, the result is 20%; if neither has cx, or inherited
    /// is null, the result is 50%.
    /// </summary>
    internal SvgLength ResolveCenterX(SvgRadialGradientElement inherited)
    {
      SvgAttribute attr = GetAttribute(SvgAttributeType.CenterX);
      if (attr == null && inherited != null)
        attr = inherited.GetAttribute(SvgAttributeType.CenterX);
      return (attr as LengthAttribute)?.CoordinateValue ?? SvgLength.Percent50;
    }

    /// <summary>
    /// Gets or sets the y-coordinate of the center of the radialGradient
    /// </summary>
    public SvgLength? CenterY
    {
      get => ((LengthAttribute)GetAttribute(SvgAttributeType.CenterY))?.CoordinateValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.CenterY);
        else
          ((LengthAttribute)SetAttribute(SvgAttributeType.CenterY)).CoordinateValue = value.Value;
        InvalidateMe();
      }
    }

    internal SvgLength GetCenterY()
    {
      return (GetAttribute(SvgAttributeType.CenterY) as LengthAttribute)?.CoordinateValue ?? SvgLength.Percent50;
    }

    /// <summary>
    /// Same one-level fallback as ResolveCenterX, applied to cy, ending at 50%.
    /// </summary>
    internal SvgLength ResolveCenterY(SvgRadialGradientElement inherited)
    {
      SvgAttribute attr = GetAttribute(SvgAttributeType.CenterY);
      if (attr == null && inherited != null)
        attr = inherited.GetAttribute(SvgAttributeType.CenterY);
      return (attr as LengthAttribute)?.CoordinateValue ?? SvgLength.Percent50;
    }

    /// <summary>
    /// Gets or sets the radius of radialGradient
    /// </summary>
    public SvgLength? Radius
    {
      get => ((LengthAttribute)GetAttribute(SvgAttributeType.Radius))?.CoordinateValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.Radius);
        else
          ((LengthAttribute)SetAttribute(SvgAttributeType.Radius)).CoordinateValue = value.Value;
        InvalidateMe();
      }
    }

    internal SvgLength GetRadius()
    {
      return (GetAttribute(SvgAttributeType.Radius) as LengthAttribute)?.CoordinateValue ?? SvgLength.Percent50;
    }

    /// <summary>
    /// Same one-level fallback for r. Like the center, an unset radius ends at 50%.
    /// </summary>
    internal SvgLength ResolveRadius(SvgRadialGradientElement inherited)
    {
      SvgAttribute attr = GetAttribute(SvgAttributeType.Radius);
      if (attr == null && inherited != null)
        attr = inherited.GetAttribute(SvgAttributeType.Radius);
      return (attr as LengthAttribute)?.CoordinateValue ?? SvgLength.Percent50;
    }

    /// <summary>
    /// Gets or sets the x-coordinate of the focal point
    /// </summary>
    public SvgLength? FocalX
    {
      // No internal getter with a default is defined in this class for fx or fy, so an unset focal
      // point reads as null here.
      get => ((LengthAttribute)GetAttribute(SvgAttributeType.FocalX))?.CoordinateValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.FocalX);
        else
          ((LengthAttribute)SetAttribute(SvgAttributeType.FocalX)).CoordinateValue = value.Value;
        InvalidateMe();
      }
    }

    /// <summary>
    /// Gets or sets the y-coordinate of the focal point
    /// </summary>
    public SvgLength? FocalY
    {
      get => ((LengthAttribute)GetAttribute(SvgAttributeType.FocalY))?.CoordinateValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.FocalY);
        else
          ((LengthAttribute)SetAttribute(SvgAttributeType.FocalY)).CoordinateValue = value.Value;
        InvalidateMe();
      }
    }

    /// <summary>
    /// Gets or sets the radius of the focal point
    /// </summary>
    public SvgLength? FocalRadius
    {
      get => ((LengthAttribute)GetAttribute(SvgAttributeType.FocalRadius))?.CoordinateValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.FocalRadius);
        else
          ((LengthAttribute)SetAttribute(SvgAttributeType.FocalRadius)).CoordinateValue = value.Value;
        InvalidateMe();
      }
    }

    /// <summary>
    /// The focal radius defaults to zero rather than 50%, so an unset fr gives a focal circle of
    /// zero size.
    /// </summary>
    internal SvgLength GetFocalRadius()
    {
      return (GetAttribute(SvgAttributeType.FocalRadius) as LengthAttribute)?.CoordinateValue ?? SvgLength.Zero;
    }

    /// <summary>
    /// Same one-level fallback as ResolveCenterX, but ending at zero instead of 50%.
    /// </summary>
    internal SvgLength ResolveFocalRadius(SvgRadialGradientElement inherited)
    {
      SvgAttribute attr = GetAttribute(SvgAttributeType.FocalRadius);
      if (attr == null && inherited != null)
        attr = inherited.GetAttribute(SvgAttributeType.FocalRadius);
      return (attr as LengthAttribute)?.CoordinateValue ?? SvgLength.Zero;
    }
  }
}
