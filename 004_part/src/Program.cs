/*
 * Loads a Word document from a relative path, lays it out, and saves it as a PDF/A-1b file using
 * the fastest compression level.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using System.IO.Compression;
class Program
{

    static void Main(string[] args)
    {
        BrabeVelDocument _targetDoc = new BrabeVelDocument();
        _targetDoc.Load("ProcurementLetter.docx");
        // The using block disposes the layout once the PDF has been written.
        using (BrabeVelLayout layout = new BrabeVelLayout(_targetDoc))
        {
            PdfOutputSettings pdfOutputSettings = new PdfOutputSettings();
            pdfOutputSettings.CompressionLevel = CompressionLevel.Fastest;
            pdfOutputSettings.ConformanceLevel = PdfAConformanceLevel.PdfA1b;
            layout.SaveAsPdf("ProcurementLetter.pdf", null, pdfOutputSettings);
        }
    }
}
