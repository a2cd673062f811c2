using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Wrappers
{
    /// <summary>
    /// The wrapper of a dictionary that no class of its own stands for (a Properties resource
    /// that is neither a layer nor a layer membership): its entries as they are.
    /// </summary>
    public class PdfGenericDictWrapper : PdfDictWrapper
    {
        internal PdfGenericDictWrapper(IPdfDict dict) : base(dict)
        {
        }
    }
}
