using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf.Graphics
{
    /// <summary>
    /// An external object (XObject, PDF 1.7, 8.8): a stream painted as a whole by the Do operator,
    /// an image or a form. XObjects are named in the XObject entry of resources and may be shared
    /// by pages, forms and annotation appearances.
    /// </summary>
    public interface IXObject : IPdfObject
    {
    }
}
