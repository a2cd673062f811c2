using System;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Annotations
{
    /// <summary>The effects of a border effect dictionary (the S entry of BE).</summary>
    public enum BorderEffectStyle
    {
        /// <summary>No effect: the border is drawn as a plain line (S).</summary>
        None,
        /// <summary>The border is drawn as a series of arcs, as a cloud (C).</summary>
        Cloudy,
    }

    /// <summary>
    /// The border effect of an annotation (its BE dictionary, PDF 1.7 table 167): the effect (S)
    /// and its intensity (I, 0 to 2). The dictionary is made in the annotation when a value is set.
    /// </summary>
    public class BorderEffect
    {
        private static readonly PdfName s_BE = PdfName.GetOrCreate("BE");
        private static readonly PdfName s_C = PdfName.GetOrCreate("C");

        /// <summary>The distance a cloud's arcs reach past the path, per unit of intensity.</summary>
        internal const float CloudyBulgePerIntensity = 4f;

        private readonly AnnotationBase m_Owner;
        private IPdfDict m_Dict;

        internal BorderEffect(AnnotationBase owner, IPdfDict dict)
        {
            m_Owner = owner;
            m_Dict = dict;
        }

        /// <summary>The BE dictionary: the given one, else the owner's; made in the owner when create is true.</summary>
        private IPdfDict GetDict(bool create)
        {
            if (m_Dict != null)
                return m_Dict;
            var ownerDict = (IPdfDict)m_Owner?.PdfObject;
            if (ownerDict == null)
                return null;
            if (ownerDict.TryGet<IPdfDict>(s_BE, out var be, true))
                return be;
            if (!create)
                return null;
            be = new PdfDict();
            ownerDict.Set(s_BE, be);
            return be;
        }

        /// <summary>Gets or sets the effect (S); None when the annotation has no border effect.</summary>
        public BorderEffectStyle Style
        {
            get => GetDict(false)?.GetName(PdfName.Std.S) == s_C ? BorderEffectStyle.Cloudy : BorderEffectStyle.None;
            set
            {
                if (Style == value)
                    return;
                GetDict(true).Set(PdfName.Std.S, value == BorderEffectStyle.Cloudy ? s_C : PdfName.Std.S);
            }
        }

        /// <summary>Gets or sets the intensity of the effect (I), from 0 to 2; 0 when there is none.</summary>
        public float Intensity
        {
            get => GetDict(false)?.GetFloat(PdfName.Std.I, 0f) ?? 0f;
            set
            {
                if (value < 0 || value > 2)
                    throw new ArgumentOutOfRangeException(nameof(value));
                if (Intensity == value)
                    return;
                GetDict(true).SetFloat(PdfName.Std.I, value, 0f);
            }
        }

        /// <summary>
        /// How far the drawn border reaches past the path it follows: half the line width, and for
        /// a cloudy border the arcs' bulge besides.
        /// </summary>
        internal static float GetReach(float lineWidth, BorderEffect effect)
        {
            float margin = Math.Max(lineWidth, 0f) / 2f;
            if (effect != null && effect.Style == BorderEffectStyle.Cloudy)
                margin += CloudyBulgePerIntensity * effect.Intensity;
            return margin;
        }
    }
}
