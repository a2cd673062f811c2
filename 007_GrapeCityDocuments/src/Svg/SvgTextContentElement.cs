using System;
using System.Collections.Generic;
using GrapeCity.Documents.Buffers;

namespace GrapeCity.Documents.Svg
{
  /// <summary>
  /// Base for text-bearing elements, adding textLength, lengthAdjust and unicode-bidi to the
  /// graphics attributes.
  /// </summary>
  public abstract class SvgTextContentElement : SvgGraphicsElement
  {
    protected SvgTextContentElement(SvgElementType elementType) : base(elementType)
    {
    }

    internal static Dictionary<string, Func<SvgAttribute>> CreateGraphicsAttributeFactories()
    {
      Dictionary<string, Func<SvgAttribute>> map = SvgGraphicsElement.CreateGraphicsAttributeFactories();

      SvgElement.AddAttribute(map, SvgAttributeType.TextLength);
      SvgElement.AddAttribute(map, SvgAttributeType.LengthAdjust);
            SvgElement.AddAttribute(map, SvgAttributeType.UnicodeBidi);
      return map;
    }

    /// <summary>
    /// Gets or sets the length that the text should occupy
    /// </summary>
    public SvgLength? TextLength
    {
      get => ((LengthAttribute)GetAttribute(SvgAttributeType.TextLength))?.CoordinateValue;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.TextLength);
        else
          ((LengthAttribute)SetAttribute(SvgAttributeType.TextLength)).CoordinateValue = value.Value;
        InvalidateMe();
      }
    }

    /// <summary>
    /// Gets or sets a flag that indicates/specifies how the user agent must adjust spacing/glyphs to achieve the specified TextLength value when the computed textLength on this element is different than the author's specified value
    /// </summary>
    public SvgLengthAdjust? LengthAdjust
    {
      get => ((EnumAttribute<SvgLengthAdjust>)GetAttribute(SvgAttributeType.LengthAdjust))?.Value;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.LengthAdjust);
        else
          ((EnumAttribute<SvgLengthAdjust>)SetAttribute(SvgAttributeType.LengthAdjust)).Value = value.Value;
        InvalidateMe();
      }
    }

    /// <summary>
    /// An absent lengthAdjust means Spacing: only gaps stretch to meet textLength, glyphs keep
    /// their shape.
    /// </summary>
    internal SvgLengthAdjust GetLengthAdjust()
    {
      return (GetAttribute(SvgAttributeType.LengthAdjust) as EnumAttribute<SvgLengthAdjust>)?.Value ?? SvgLengthAdjust.Spacing;
    }

    /// <summary>
    /// Gets or sets how to make the direction of text possesses.
    /// </summary>
    public SvgUnicodeBidi? UnicodeBidi
    {
      get => ((EnumAttribute<SvgUnicodeBidi>)GetAttribute(SvgAttributeType.UnicodeBidi))?.Value;
      set
      {
        if (value == null)
          RemoveAttribute(SvgAttributeType.UnicodeBidi);
        else
          ((EnumAttribute<SvgUnicodeBidi>)SetAttribute(SvgAttributeType.UnicodeBidi)).Value = value.Value;
        InvalidateMe();
      }
    }
    
    internal SvgUnicodeBidi GetUnicodeBidi()
    {
      // An absent unicode-bidi yields Normal, leaving direction to the bidi algorithm.
      return (GetAttribute(SvgAttributeType.UnicodeBidi) as EnumAttribute<SvgUnicodeBidi>)?.Value ?? SvgUnicodeBidi.Normal;
    }
  }
}
