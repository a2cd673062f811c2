using System;
using System.Xml;

namespace GrapeCity.Documents.Excel.Drawing.OOModels
{
    /// <summary>How the effects of an effect container apply (ST_EffectContainerType).</summary>
    internal enum EffectContainerType
    {
        /// <summary>Each effect takes the result of the one before it.</summary>
        sib,
        /// <summary>Each effect takes the container's input.</summary>
        tree,
    }

    /// <summary>
    /// An effect container (a:effectDag, a:cont): how its effects apply (bk) and its name (bl),
    /// and one field per effect child: a nested container (ag), an effect reference (ah),
    /// alphaBiLevel (ai), alphaCeiling (aj), alphaFloor (ak), alphaInv (al), alphaMod (am),
    /// alphaModFix (an), alphaOutset (ao), alphaRepl (ap), biLevel (aq), blend (ar), blur (@as),
    /// clrChange (at), clrRepl (au), duotone (av), fill (aw), fillOverlay (ax), glow (ay),
    /// grayscl (az), hsl (ba), innerShdw (bb), lum (bc), outerShdw (bd), prstShdw (be),
    /// reflection (bf), relOff (bg), softEdge (bh), tint (bi) and xfrm (bj). Each child is read
    /// by the one parser of its element (ShapeXmlParser's effect parsers); a repeated child
    /// keeps the last.
    /// </summary>
    internal class EffectContainer
    {
        public EffectContainerType bk = EffectContainerType.sib;
        public string bl;
        public EffectContainer ag;
        public EffectReference ah;
        public ThresholdEffect ai;
        public EmptyElement aj;
        public EmptyElement ak;
        public ColorChoice al;
        public AlphaModulateContainer am;
        public AmountEffect an;
        public RadiusValue ao;
        public AlphaModulation ap;
        public ThresholdEffect aq;
        public BlendEffect ar;
        public BlurEffect @as;
        public ColorChange at;
        public ColorChoice au;
        public ColorList av;
        public EffectFill aw;
        public FillOverlay ax;
        public ColorTransform ay;
        public EmptyElement az;
        public HslAdjust ba;
        public OuterShadow bb;
        public BrightnessContrast bc;
        public OuterShadow bd;
        public PresetShadow be;
        public ReflectionEffect bf;
        public OffsetEffect bg;
        public RadiusValue bh;
        public GlowEffect bi;
        public Transform2D2 bj;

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

    /// <summary>A reference to an effect of the theme or of a named container (a:effect ref).</summary>
    internal class EffectReference
    {
        public string b;

        public static EffectReference Read(XmlReader reader)
        {
            return new EffectReference { b = reader.GetAttribute("ref") };
        }
    }

    /// <summary>An alpha modulation by the alpha of a container's result (a:alphaMod): the container (b).</summary>
    internal class AlphaModulateContainer
    {
        public EffectContainer b;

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

    /// <summary>A blend of a container's result with the input (a:blend): the blend mode (b) and the container (c).</summary>
    internal class BlendEffect
    {
        public string b = "over";
        public EffectContainer c;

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

    /// <summary>
    /// A fill effect (a:fill) or the fill of a fill overlay: the solid colour of its solidFill
    /// (b, null when the fill is no solid fill).
    /// </summary>
    internal class EffectFill
    {
        public FillColorChoice b;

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

    /// <summary>A fill overlay (a:fillOverlay): the blend mode (b) and the fill (c).</summary>
    internal class FillOverlay
    {
        public string b;
        public EffectFill c;

        public static FillOverlay Read(XmlReader reader)
        {
            FillOverlay overlay = new FillOverlay { b = reader.GetAttribute("blend") };
            overlay.c = EffectFill.Read(reader);
            return overlay;
        }
    }

    /// <summary>
    /// A transform effect (a:xfrm of an effect container): scales (b sx, c sy, in 1/1000 %),
    /// skew angles (d kx, e ky, in 1/60000 degree) and shifts (f tx, g ty, in EMU).
    /// </summary>
    internal class Transform2D2
    {
        public int b = 100000;
        public int c = 100000;
        public int d;
        public int e;
        public long f;
        public long g;

        public static Transform2D2 Read(XmlReader reader)
        {
            Transform2D2 transform = new Transform2D2();
            transform.b = ReadInt(reader, "sx", transform.b);
            transform.c = ReadInt(reader, "sy", transform.c);
            transform.d = ReadInt(reader, "kx", transform.d);
            transform.e = ReadInt(reader, "ky", transform.e);
            string tx = reader.GetAttribute("tx");
            string ty = reader.GetAttribute("ty");
            long value;
            if (tx != null && long.TryParse(tx, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                transform.f = value;
            }
            if (ty != null && long.TryParse(ty, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                transform.g = value;
            }
            return transform;
        }

        private static int ReadInt(XmlReader reader, string name, int fallback)
        {
            string text = reader.GetAttribute(name);
            int value;
            return text != null && int.TryParse(text, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : fallback;
        }
    }
}
