/*
 * Models an SVG gradient stop with three attributes: offset, stop color and stop opacity. Each
 * attribute is exposed as a nullable property; setting it to null removes the attribute. Each also
 * has an internal getter that returns 0, black or 1 when the attribute is absent. The attribute
 * table is built once in the static constructor and is used for both parsing and link resolution.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
  public class SvgStopElement : SvgElement
  {
    private readonly static Dictionary<string, Func<SvgAttribute>> s_attributeMap;
    public const string SvgName = "stop";

    static SvgStopElement()
    {
            s_attributeMap = CreateAttributes();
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
            return TransferData(new SvgStopElement());
        }

    public SvgStopElement() : base(SvgElementType.Stop)
    {
    }

    public override string ElementName => SvgName;

    /// <summary>
    /// Starts from the common element table and adds only the three stop-specific attributes.
    /// </summary>
    internal static Dictionary<string, Func<SvgAttribute>> CreateAttributes()
    {
      Dictionary<string, Func<SvgAttribute>> map = SvgElement.InitAttributeMap();

      SvgElement.AddAttribute(map, SvgAttributeType.Offset);
      SvgElement.AddAttribute(map, SvgAttributeType.StopColor);
      SvgElement.AddAttribute(map, SvgAttributeType.StopOpacity);

      return map;
    }

    /// <summary>
    /// Gets or sets the gradient offset from 0.0 to 1.0
    /// </summary>
    public float? Offset
    {
      get => ((NumberAttribute)GetAttribute(SvgAttributeType.Offset))?.FloatValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.Offset);
        else
          ((NumberAttribute)SetAttribute(SvgAttributeType.Offset)).FloatValue = value.Value;
        InvalidateMe();
      }
    }

    /// <summary>
    /// An absent offset, or one that is not a number attribute, is treated as 0.
    /// </summary>
    internal float GetOffset()
    {
      return (GetAttribute(SvgAttributeType.Offset) as NumberAttribute)?.FloatValue ?? 0;
    }

    /// <summary>
    /// Gets or sets a color of the stop
    /// </summary>
    public SvgColor? StopColor
    {
      get => ((ColorAttribute)GetAttribute(SvgAttributeType.StopColor))?.ColorValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.StopColor);
        else
          ((ColorAttribute)SetAttribute(SvgAttributeType.StopColor)).ColorValue = value.Value;
        InvalidateMe();
      }
    }

    internal SvgColor GetStopColor()
    {
      // Black is returned when stop-color is absent or is not a color attribute.
      return (GetAttribute(SvgAttributeType.StopColor) as ColorAttribute)?.ColorValue ?? SvgColor.Black;
    }

    /// <summary>
    /// Gets or sets an alpha value of the stop
    /// </summary>
    public float? StopOpacity
    {
      get => ((OpacityAttribute)GetAttribute(SvgAttributeType.StopOpacity))?.FloatValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.StopOpacity);
        else
          ((OpacityAttribute)SetAttribute(SvgAttributeType.StopOpacity)).FloatValue = value.Value;
        InvalidateMe();
      }
    }

    internal float GetStopOpacity()
    {
      // Returns 1.0, which is fully opaque, when stop-opacity is absent.
      return (GetAttribute(SvgAttributeType.StopOpacity) as OpacityAttribute)?.FloatValue ?? 1.0f;
    }
  }
}
