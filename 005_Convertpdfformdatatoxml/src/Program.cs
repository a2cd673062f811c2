using GrapeCity.Documents.Pdf;
using System.IO;

namespace Convert_pdf_form_data_to_xml
{
    class Program
    {
        static void Main(string[] args)
        {

            EldeRaDocument document = new EldeRaDocument();
            // Path.Combine with one argument returns the name unchanged, so the PDF is opened
            // relative to the current working directory.
            FileStream stream = new FileStream(Path.Combine("FillForms_5.pdf"), FileMode.Open, FileAccess.Read);
            document.Load(stream);
            var outputStream = new MemoryStream();
            // The form data is exported twice, once into memory here and once to a file below.
            document.ExportFormDataToXML(outputStream);
            // The relative name places the XML in the working directory.
            document.ExportFormDataToXML("sampleFormData.xml");
        }
    }
}
