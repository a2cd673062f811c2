using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>
    /// Draws the view model of one printed sheet page onto a page of the PDF document: the shape
    /// renderer over the page's graphics, shrinking text to fit as the save options say.
    /// </summary>
    internal class PdfPageRenderer : PdfShapeRenderer
    {
        public PdfPageRenderer(Page page, IFontCollection fonts, PdfSaveOptions options, PdfDocumentState documentState, bool isOpenTypeFirst)
            : base(page.Graphics, fonts, options?.ShrinkToFitSettings, isOpenTypeFirst)
        {
        }
    }

    /// <summary>The state the pages of one PDF document share while the exporter draws them.</summary>
    internal class PdfDocumentState
    {
    }
}
