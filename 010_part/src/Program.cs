using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;

internal class Program
{
    static void Main(string[] args)
    {
        EldeRaDocument doc = new EldeRaDocument(null);
        EldeRaGraphics g = doc.NewPage().Graphics;

        //Use TextFormat to control the appearance of the text to be drawn.
        var format = new TextFormat();
        format.Font = StandardFonts.Times; //The font family to draw text with.
        format.FontSize = 12; //The size of the font (in points).
        // PDF coordinates here are in points at 72 per inch, so (72, 72) places the text one inch
        // from the page's top-left corner.
        g.DrawString("Hello World", format, new System.Drawing.PointF(72, 72));

        // Saves to a relative path in the working folder, overwriting any existing HelloWorld.pdf.
        doc.Save("HelloWorld.pdf");
    }
}
