using GrapeCity.Documents.Word;

class Program {
    static void Main(string[] args) {
        var doc = new BrabeVelDocument();
        doc.Load("ProcurementLetter.docx");
        // Adds the greeting inside the first section; the next statement adds the same text a
        // second time, through the body.
        doc.Body.Sections.First.GetRange().Paragraphs.Add("Hello World!");
        doc.Body.AddParagraph("Hello World!");
        // Saves under a new file name, so this call does not overwrite the loaded input file.
        doc.Save("ProcurementLetter_Modified.docx");
    }
}
