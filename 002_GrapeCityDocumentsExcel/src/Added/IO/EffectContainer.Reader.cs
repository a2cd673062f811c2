using System;
using System.Xml;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    // The effect containers read from XmlReader over ShapeXmlParser's effect parsers: only the chart part reader
    // reads them (ChartXmlReader.9.cs); they wait with it and ShapeXmlParser (staging.chartreader.props).
    internal partial class EffectContainer
    {
        /// <summary>
        /// Reads an effect container element (effectDag or cont); the reader ends on its end tag
        /// (or on the element when it is empty).
        /// </summary>
        public static EffectContainer Read(XmlReader reader)
        {
            EffectContainer container = new EffectContainer();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "type":
                        EffectContainerType type;
                        if (Enum.TryParse(reader.Value, out type))
                        {
                            container.bk = type;
                        }
                        break;
                    case "name":
                        container.bl = reader.Value;
                        break;
                }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return container;
            }
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Depth != depth + 1)
                {
                    continue;
                }
                switch (reader.LocalName)
                {
                    case "cont": container.ag = Read(reader); break;
                    case "effect": container.ah = EffectReference.Read(reader); break;
                    case "alphaBiLevel": container.ai = ShapeXmlParser.ParseThresholdEffect(reader); break;
                    case "alphaCeiling": container.aj = ShapeXmlParser.ParseEmptyFill(reader); break;
                    case "alphaFloor": container.ak = ShapeXmlParser.ParseEmptyFill(reader); break;
                    case "alphaInv": container.al = ShapeXmlParser.ParseSolidColorChoice(reader); break;
                    case "alphaMod": container.am = AlphaModulateContainer.Read(reader); break;
                    case "alphaModFix": container.an = ShapeXmlParser.ParseAmountValue(reader); break;
                    case "alphaOutset": container.ao = ShapeXmlParser.ParseRadiusValue(reader); break;
                    case "alphaRepl": container.ap = ShapeXmlParser.ParseAlphaValue(reader); break;
                    case "biLevel": container.aq = ShapeXmlParser.ParseThresholdEffect(reader); break;
                    case "blend": container.ar = BlendEffect.Read(reader); break;
                    case "blur": container.@as = ShapeXmlParser.ParseGlowEffect(reader); break;
                    case "clrChange": container.at = ShapeXmlParser.ParseColorChangeEffect(reader); break;
                    case "clrRepl": container.au = ShapeXmlParser.ParseSolidColorChoice(reader); break;
                    case "duotone": container.av = ShapeXmlParser.ParseColorList(reader); break;
                    case "fill": container.aw = EffectFill.Read(reader); break;
                    case "fillOverlay": container.ax = FillOverlay.Read(reader); break;
                    case "glow": container.ay = ShapeXmlParser.ParseGlowColorEffect(reader); break;
                    case "grayscl": container.az = ShapeXmlParser.ParseEmptyFill(reader); break;
                    case "hsl": container.ba = ShapeXmlParser.ParseHslEffect(reader); break;
                    case "innerShdw": container.bb = ShapeXmlParser.ParseOuterShadow(reader); break;
                    case "lum": container.bc = ShapeXmlParser.ParseBrightnessContrast(reader); break;
                    case "outerShdw": container.bd = ShapeXmlParser.ParseOuterShadow(reader); break;
                    case "prstShdw": container.be = ShapeXmlParser.ParseShadowEffect(reader); break;
                    case "reflection": container.bf = ShapeXmlParser.ParseReflectionEffect(reader); break;
                    case "relOff": container.bg = ShapeXmlParser.ParseOffsetEffect(reader); break;
                    case "softEdge": container.bh = ShapeXmlParser.ParseRadiusValue(reader); break;
                    case "tint": container.bi = ShapeXmlParser.ParseTintEffect(reader); break;
                    case "xfrm": container.bj = Transform2D2.Read(reader); break;
                }
            }
            return container;
        }
    }

    internal partial class AlphaModulateContainer
    {
        public static AlphaModulateContainer Read(XmlReader reader)
        {
            return new AlphaModulateContainer { b = ReadContainerChild(reader) };
        }

        /// <summary>The last cont child of the element, read whole; the reader ends on the element's end.</summary>
        internal static EffectContainer ReadContainerChild(XmlReader reader)
        {
            EffectContainer result = null;
            if (reader.IsEmptyElement)
            {
                return null;
            }
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && reader.LocalName == "cont")
                {
                    result = EffectContainer.Read(reader);
                }
            }
            return result;
        }
    }

    internal partial class BlendEffect
    {
        public static BlendEffect Read(XmlReader reader)
        {
            BlendEffect blend = new BlendEffect();
            string mode = reader.GetAttribute("blend");
            if (mode != null)
            {
                blend.b = mode;
            }
            blend.c = AlphaModulateContainer.ReadContainerChild(reader);
            return blend;
        }
    }

    internal partial class EffectFill
    {
        public static EffectFill Read(XmlReader reader)
        {
            EffectFill fill = new EffectFill();
            if (reader.IsEmptyElement)
            {
                return fill;
            }
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && reader.LocalName == "solidFill")
                {
                    fill.b = ShapeXmlParser.ParseLineColorChoice(reader);
                }
            }
            return fill;
        }
    }

    internal partial class FillOverlay
    {
        public static FillOverlay Read(XmlReader reader)
        {
            FillOverlay overlay = new FillOverlay { b = reader.GetAttribute("blend") };
            overlay.c = EffectFill.Read(reader);
            return overlay;
        }
    }
}
