/*
 * Models an SVG title element, which adds no attributes of its own. Its table is just the common
 * element table, built once in the static constructor and used for parsing and link resolution.
 * Cloning copies the element's data onto a new instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace GrapeCity.Documents.Svg
{
  public class SvgTitleElement : SvgElement
  {
    private readonly static Dictionary<string, Func<SvgAttribute>> s_attributeMap;
    public const string SvgName = "title";

    static SvgTitleElement()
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
            return TransferData(new SvgTitleElement());
        }

    public SvgTitleElement() : base(SvgElementType.Title)
    {
    }

    public override string ElementName => SvgName;

    internal static Dictionary<string, Func<SvgAttribute>> CreateAttributes()
    {
      return SvgElement.InitAttributeMap();
    }
  }
}
