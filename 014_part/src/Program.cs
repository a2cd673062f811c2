using System;
using System.IO;
using GrapeCity.Documents.Word;

class Program
{
    static void Main(string[] args)
    {
        // open the flyer document
        var doc = new BrabeVelDocument();
        doc.Load("Flyer.docx");
        // replace the picture with a picture of a (hypothetical) house at the listed address
        var file = new FileStream("NewHouse.jpg", FileMode.Open);
        var toReplace = doc.Body.Shapes[6];
        ((EmbeddedImageData)toReplace.Fill.ImageFill).SetImage(file, "image/jpg");
        file.Close();

        // update the listed price using find and replace with regular expressions
        var findReplaceOptions = new FindReplaceOptions(doc);
        findReplaceOptions.RegularExpressions = true;
        // The pattern matches a dollar sign followed only by digits, so a price written with
        // commas, like "$1,200", would have only "$1" replaced.
        doc.Body.Replace("\\$[0-9]+", "$50000", findReplaceOptions);

        // add a link to the website on the last line of the flyer
        var lastParagraph = doc.Body.Paragraphs[18];
        // Removes only the first run of the paragraph before the link is added.
        lastParagraph.GetRange().Runs[0].Delete();
        lastParagraph.GetRange().Hyperlinks.Add(new Uri("http://www.example.com"), "",
            "Click to go to website.");

        // save the new document
        doc.Save("Updated.docx", DocumentType.Document);
    }
}
