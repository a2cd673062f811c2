/*
 * A console menu loops, reading an option number and running one of four handlers until the user
 * enters 0. Each handler opens Consulting_Agreement.pdf for reading, loads it into a new
 * EldeRaDocument and prints one result: the text of the whole document, the text of the first
 * page, the text between two hit-tested points on the first page, or the fonts the document uses.
 * The handlers share no state, and each one disposes its own stream when it returns.
 */
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.TextMap;

class Program
{
    static void Main()
    {
        // The only exit is the return in case "0", and any other input falls to default, so the
        // menu is shown again.
        while (true)
        {
            Console.WriteLine("Choose an option:");
            Console.WriteLine("1. Extract All Text from a PDF File using C#");
            Console.WriteLine("2. Extract Text from a Specific PDF Page using C#");
            Console.WriteLine("3. Extract Text from Predefined Bounds in a PDF using C#");
            Console.WriteLine("4. Extract Fronts from PDF using C#");
            Console.WriteLine("0. Exit");
            Console.Write("Enter the option number: ");

            string option = Console.ReadLine();

            switch (option)
            {
                case "1":
                    extractTextFromEntirePDF();
                    break;
                case "2":
                    extractTextFromSpecificPDF();
                    break;
                case "3":
                    extractPDFTextFromPredefinedBounds();
                    break;
                case "4":
                    extractFonts();
                    break;
                case "0":
                    Console.WriteLine("Exiting application. Goodbye!");
                    return;
                default:
                    Console.WriteLine("Invalid option. Please choose a valid option.");
                    break;
            }

            Console.WriteLine(); // Add a separator between operations
        }
    }

    private static void extractTextFromEntirePDF()
    {
        Console.WriteLine("Extract All Text from a PDF File");

        // Path.Combine with one argument returns it unchanged, so the file is resolved against the
        // current working directory, and FileMode.Open throws if it is absent.
        using (var fs = new FileStream(Path.Combine("Consulting_Agreement.pdf"), FileMode.Open, FileAccess.Read))
        {
            var pdfDoc = new EldeRaDocument();
            pdfDoc.Load(fs);

            string text = pdfDoc.GetText(true);

            Console.WriteLine("PDF Text: \n \n" + text);
        }
    }

    private static void extractTextFromSpecificPDF()
    {
        Console.WriteLine("Extract Text from a Specific PDF Page using C#");

        using (var fs = new FileStream(Path.Combine("Consulting_Agreement.pdf"), FileMode.Open, FileAccess.Read))
        {
            var pdfDoc = new EldeRaDocument();
            pdfDoc.Load(fs);

            // Index 0 selects the first page, so the other pages are ignored.
            string pageText = pdfDoc.Pages[0].GetText(true);

            Console.WriteLine("PDF Page Text: \n" + pageText);
        }
    }

    private static void extractPDFTextFromPredefinedBounds()
    {
        Console.WriteLine("Extract PDF Text from Predefined Bounds using C#");

        using (var fs = new FileStream(Path.Combine("Consulting_Agreement.pdf"), FileMode.Open, FileAccess.Read))
        {
            var pdfDoc = new EldeRaDocument();
            pdfDoc.Load(fs);

            var textMap = pdfDoc.Pages[0].GetTextMap(72f, 72f, true);

            // These values are multiplied by 72 below, so they act as inches on a 72-per-inch
            // scale; for example 7.1 becomes 511.2 and 2.0 becomes 144.
            float x1 = 7.1f;
            float y1 = 2.0f;
            float x2 = 3.1f;
            float y2 = 4.0f;

            var topLeft = textMap.HitTest(x1 * 72f, y1 * 72f);
            // The second point becomes 223.2 by 288 after scaling.
            var bottomRight = textMap.HitTest(x2 * 72f, y2 * 72f);
            // The two hit positions bound the fragment, and only the out text is printed while the
            // fragment object goes unused.
            textMap.GetFragment(topLeft.Pos, bottomRight.Pos, out TextMapFragment fragment, out string text);

            Console.WriteLine("Text extracted from specific bounds: \n \n" + text);
        }
    }

    private static void extractFonts()
    {
        Console.WriteLine("Extract Fonts from PDF using C#");

        using (var fs = new FileStream(Path.Combine("Consulting_Agreement.pdf"), FileMode.Open, FileAccess.Read))
        {
            var pdfDoc = new EldeRaDocument();
            pdfDoc.Load(fs);

            // Get fonts used in the document
            var fonts = pdfDoc.GetFonts();

            Console.WriteLine($"Total of {fonts.Count} fonts found in PDF file: \n");

            // List font names and some info
            var i = 1;

            foreach (var font in fonts)
            {
                Console.WriteLine($"{i}. BaseFont: {font.BaseFont}; IsEmbedded: {font.IsEmbedded}.");
                i++;
            }
        }

        // This runs after the using block, so the stream is already closed when it prints.
        Console.WriteLine("Font Extracted");
    }
}
