using System;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The blend modes of the BM entry of a graphics state parameter dictionary (PDF 1.7,
    /// tables 136 and 137).
    /// </summary>
    public enum PdfBlendMode
    {
        Normal,
        Multiply,
        Screen,
        Overlay,
        Darken,
        Lighten,
        ColorDodge,
        ColorBurn,
        HardLight,
        SoftLight,
        Difference,
        Exclusion,
        Hue,
        Saturation,
        Color,
        Luminosity,
    }

    /// <summary>
    /// A graphics state parameter dictionary (ExtGState, PDF 1.7, 8.4.5) as the gs operator sets
    /// it: here the constant alpha of stroking (CA) and filling (ca) and the blend mode (BM).
    /// </summary>
    public class ColorValue : PdfDictWrapper
    {
        private static readonly PdfName s_CA = PdfName.GetOrCreate("CA");
        private static readonly PdfName s_ca = PdfName.GetOrCreate("ca");
        private static readonly PdfName s_BM = PdfName.GetOrCreate("BM");

        internal ColorValue(IPdfDict dict) : base(dict ?? NewDict())
        {
        }

        /// <summary>Initializes a new, empty graphics state parameter dictionary.</summary>
        public ColorValue() : base(NewDict())
        {
        }

        private static PdfDict NewDict()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.Std.Type, PdfName.Std.ExtGState);
            return dict;
        }

        /// <summary>Wraps a graphics state parameter dictionary of the resources.</summary>
        internal static ColorValue Create(EldeRaDocument doc, IPdfDict dict) => new ColorValue(dict);

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data) => new ColorValue((IPdfDict)null);

        private float? GetAlpha(PdfName key) => m_PdfObject.TryGetFloat(key, out var v) ? Math.Max(0f, Math.Min(1f, v)) : (float?)null;

        private void SetAlpha(PdfName key, float? value)
        {
            if (value == null)
                m_PdfObject.Remove(key);
            else
                m_PdfObject.Set(key, new PdfNumber(Math.Max(0f, Math.Min(1f, value.Value))));
        }

        /// <summary>Gets or sets the alpha of stroking (CA), 0 to 1; null when not given.</summary>
        public float? StrokeAlpha
        {
            get => GetAlpha(s_CA);
            set => SetAlpha(s_CA, value);
        }

        /// <summary>Gets or sets the alpha of filling (ca), 0 to 1; null when not given.</summary>
        public float? FillAlpha
        {
            get => GetAlpha(s_ca);
            set => SetAlpha(s_ca, value);
        }

        /// <summary>The stroking alpha (the name the text rewriting code uses).</summary>
        internal float? a
        {
            get => StrokeAlpha;
            set => StrokeAlpha = value;
        }

        /// <summary>The filling alpha (the name the text rewriting code uses).</summary>
        internal float? b
        {
            get => FillAlpha;
            set => FillAlpha = value;
        }

        /// <summary>
        /// Gets or sets the blend mode (BM: a name, or an array whose first known name counts);
        /// null when not given.
        /// </summary>
        public PdfBlendMode? BlendMode
        {
            get
            {
                if (!m_PdfObject.TryGet<IPdfObject>(s_BM, out var bm, true))
                    return null;
                if (bm is IPdfName name)
                    return Parse(name.AsString());
                if (bm is IPdfArray array)
                {
                    int count = array.Count();
                    for (int i = 0; i < count; i++)
                    {
                        var mode = Parse(array.Get<IPdfName>(i, true)?.AsString());
                        if (mode != null)
                            return mode;
                    }
                }
                return null;
            }
            set
            {
                if (value == null)
                    m_PdfObject.Remove(s_BM);
                else
                    m_PdfObject.Set(s_BM, PdfName.GetOrCreate(value.Value.ToString()));
            }
        }

        private static PdfBlendMode? Parse(string name)
        {
            // Compatible is the old name of Normal.
            if (name == "Compatible")
                return PdfBlendMode.Normal;
            return Enum.TryParse<PdfBlendMode>(name, out var mode) ? mode : (PdfBlendMode?)null;
        }
    }
}
