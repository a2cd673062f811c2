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
    /// by the chart part reader's parser of its element (ChartXmlReader.ReadEffectContainer); a
    /// repeated child keeps the last.
    /// </summary>
    internal partial class EffectContainer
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
        public AlphaModFixModel an;
        public RadiusValue ao;
        public AlphaModulation ap;
        public BiLevelModel aq;
        public BlendEffect ar;
        public BlurEffect @as;
        public BlipColorChange at;
        public ColorChoice au;
        public ColorList av;
        public FillProperties aw;
        public FillOverlay ax;
        public ColorTransform ay;
        public GrayscaleModel az;
        public HslAdjust ba;
        public InnerShadowModel bb;
        public LuminanceEffect bc;
        public OuterShadowModel bd;
        public PresetShadowModel be;
        public GradientFillEffect bf;
        public OffsetEffect bg;
        public RadiusValue bh;
        public HueSaturation bi;
        public Transform2D2 bj;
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
    internal partial class AlphaModulateContainer
    {
        public EffectContainer b;
    }

    /// <summary>A blend of a container's result with the input (a:blend): the blend mode (b) and the container (c).</summary>
    internal partial class BlendEffect
    {
        public string b = "over";
        public EffectContainer c;
    }

    /// <summary>
    /// A fill overlay (a:fillOverlay): the blend mode (b) and its fill, one of noFill (h),
    /// solidFill (i), gradFill (j), blipFill (k), pattFill (l) and grpFill (m).
    /// </summary>
    internal partial class FillOverlay
    {
        public string b;
        public AxisLineFormat h;
        public ColorReference i;
        public GradientFillProperties j;
        public BlipFill k;
        public GradientFillModel l;
        public GroupFill m;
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
