using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// The transparency group attributes of a form (its Group dictionary with S /Transparency,
    /// PDF 1.7, 11.6.6): whether the group is isolated (I) and knockout (K).
    /// </summary>
    internal sealed class TransparencyInfo
    {
        internal static readonly PdfName s_Transparency = PdfName.GetOrCreate("Transparency");

        internal TransparencyInfo(bool isolated, bool knockout)
        {
            Isolated = isolated;
            Knockout = knockout;
        }

        /// <summary>Gets whether the group is drawn on a fully transparent backdrop of its own.</summary>
        public bool Isolated { get; }

        /// <summary>Gets whether each element of the group is composited with the group's backdrop only.</summary>
        public bool Knockout { get; }

        /// <summary>Gets the colour space of the group (CS); null when it has none.</summary>
        internal IPdfObject ColorSpace { get; private set; }

        /// <summary>The short names the operator model reads: c isolated, d knockout, b the colour space.</summary>
        internal bool c => Isolated;
        internal bool d => Knockout;
        internal IPdfObject b => ColorSpace;

        /// <summary>Gets the attributes of a group dictionary; null when it is no transparency group.</summary>
        internal static TransparencyInfo FromDict(IPdfDict group)
        {
            if (group == null || group.Get<PdfName>(PdfName.Std.S, true) != s_Transparency)
                return null;
            return new TransparencyInfo(group.GetBool(PdfName.Std.I, false), group.GetBool(PdfName.Std.K, false))
            {
                ColorSpace = group.Get<IPdfObject>(PdfName.Std.CS, true),
            };
        }
    }

    public partial class FormXObject
    {
        private static readonly PdfName s_OC = PdfName.GetOrCreate("OC");

        /// <summary>
        /// Gets or sets the layer of the form (its OC entry: an optional content group or
        /// membership); null when the form is always shown.
        /// </summary>
        public OptionalContentIdentifier Layer
        {
            get
            {
                var dict = m_PdfObject.Get<IPdfDict>(s_OC, true);
                if (dict == null)
                    return null;
                if (dict is OptionalContentIdentifier layer)
                    return layer;
                if (dict.Get<PdfName>(PdfName.Std.Type, true) == PdfName.Std.OCMD)
                    return new OptionalContentMembership(m_Doc, dict);
                return OptionalContentGroup.Wrap(m_Doc, dict);
            }
            set => m_PdfObject.Set(s_OC, value);
        }

        /// <summary>Gets the transparency group attributes of the form; null when it is no transparency group.</summary>
        internal TransparencyInfo TransparencyGroupInfo => TransparencyInfo.FromDict(m_PdfObject.Get<IPdfDict>(PdfName.Std.Group, true));
    }
}
