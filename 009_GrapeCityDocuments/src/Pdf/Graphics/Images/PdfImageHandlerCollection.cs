using System.Collections.ObjectModel;

namespace GrapeCity.Documents.Pdf.Graphics.Images
{
    /// <summary>
    /// Ties an image drawn on the document (a bitmap or other image object) to the image XObject
    /// it is written as, so an image drawn many times is encoded once.
    /// </summary>
    public class PdfImageHandler
    {
        internal PdfImageHandler(object source, PdfImageBase image)
        {
            Source = source;
            Image = image;
        }

        /// <summary>Gets the image object that was drawn.</summary>
        public object Source { get; }

        /// <summary>Gets the image XObject the source is written as.</summary>
        public PdfImageBase Image { get; }
    }

    /// <summary>
    /// The image handlers of a document: one for each image encoded on save (their count is
    /// part of the save's progress); cleared with the document's content.
    /// </summary>
    public class PdfImageHandlerCollection : Collection<PdfImageHandler>
    {
        internal PdfImageHandlerCollection(EldeRaDocument doc)
        {
            Doc = doc;
        }

        /// <summary>Gets the document of the handlers.</summary>
        public EldeRaDocument Doc { get; }
    }
}
