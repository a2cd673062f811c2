using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// A soft mask dictionary (PDF 1.7, 11.6.5.2, the SMask of a graphics state): the form
    /// XObject (G) whose transparency group gives the mask, and the kind of mask (S: Alpha or
    /// Luminosity).
    /// </summary>
    public class SoftMask : PdfDictWrapper
    {
        private static readonly PdfName s_G = PdfName.GetOrCreate("G");
        private readonly EldeRaDocument m_Doc;

        internal SoftMask(EldeRaDocument doc, IPdfDict dict) : base(dict ?? NewDict())
        {
            m_Doc = doc;
        }

        private static PdfDict NewDict()
        {
            var dict = new PdfDict();
            dict.Set(PdfName.Std.Type, PdfName.GetOrCreate("Mask"));
            dict.Set(PdfName.Std.S, PdfName.GetOrCreate("Luminosity"));
            return dict;
        }

        /// <summary>Gets the kind of mask (S): Alpha or Luminosity.</summary>
        internal PdfName Subtype => m_PdfObject.Get<PdfName>(PdfName.Std.S, true);

        /// <summary>Gets or sets the form XObject whose group makes the mask (G); null when there is none.</summary>
        public FormXObject FormXObject
        {
            get => PdfObjectHelper.Get<FormXObject, IPdfDict>(m_PdfObject, s_G, m_Doc, (doc, dict) => new FormXObject(doc, dict));
            set => m_PdfObject.Set(s_G, value);
        }
    }
}
