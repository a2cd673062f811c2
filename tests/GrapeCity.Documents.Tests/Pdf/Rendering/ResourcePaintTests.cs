/*
 * Renders small content streams onto a 40 by 40 page and checks single pixel colours. Draw puts
 * the given resources and content straight into a fresh page and paints it into a white 72 dpi
 * bitmap, so one PDF unit is one pixel. At then reads pixels back. PDF y runs upward while bitmap
 * rows run downward, so a PDF point (x, y) lands at pixel (x, 40 - y), and every expected
 * coordinate below uses that flip.
 */
using System.Drawing;
using System.IO;
using System.Text;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Rendering
{
    /// <summary>
    /// Resources of the graphics state that paint: shadings (by sh, inside the clip, and as a
    /// shading pattern fill) with their colour functions, the constant alpha and the soft
    /// mask of gs, tiling patterns, forms and inline images.
    /// </summary>
    public class ResourcePaintTests
    {
        private static PdfName N(string s) => PdfName.GetOrCreate(s);

        /// <summary>
        /// Builds an axial shading along the x axis from x0 to x1 whose type 2 function runs
        /// linearly from red at t = 0 to blue at t = 1; Extend on both ends keeps the end colours
        /// beyond the axis.
        /// </summary>
        private static PdfDict Axial(float x0, float x1)
        {
            var function = new PdfDict();
            function.Set(N("FunctionType"), new PdfNumber(2));
            function.Set(N("Domain"), new PdfArray(0f, 1f));
            function.Set(N("C0"), new PdfArray(1f, 0f, 0f));
            function.Set(N("C1"), new PdfArray(0f, 0f, 1f));
            function.Set(N("N"), new PdfNumber(1));
            var shading = new PdfDict();
            shading.Set(N("ShadingType"), new PdfNumber(2));
            shading.Set(N("ColorSpace"), N("DeviceRGB"));
            shading.Set(N("Coords"), new PdfArray(x0, 0f, x1, 0f));
            shading.Set(N("Function"), function);
            shading.Set(N("Extend"), new PdfArray(new IPdfObject[] { PdfBool.True, PdfBool.True }));
            return shading;
        }

        private static GcBitmap Draw(string content, PdfDict resources)
        {
            var doc = new EldeRaDocument();
            var page = doc.Pages.Add(new SizeF(40, 40));
            // Resources and Contents are set directly on the page dictionary through the IPdfDict
            // cast, so the content stream is exactly the given text.
            var dict = (IPdfDict)page;
            dict.Set(PdfName.Std.Resources, resources);
            var contents = new StreamPdfObject();
            contents.SetData(new MemoryStream(Encoding.ASCII.GetBytes(content)));
            dict.Set(PdfName.Std.Contents, contents);
            // 40 by 40 pixels at 72 dpi matches the 40-point page one to one, and CreateGraphics
            // starts the bitmap white, so unpainted pixels equal Color.White.
            var bitmap = new GcBitmap(40, 40, true, 72, 72);
            using (var g = bitmap.CreateGraphics(Color.White))
                page.Draw(g, new RectangleF(0, 0, 40, 40), null, false, false, null, false, null);
            return bitmap;
        }

        /// <summary>
        /// Rebuilds a Color from the packed ARGB pixel, so comparisons through ToArgb include
        /// alpha.
        /// </summary>
        private static Color At(GcBitmap b, int x, int y) => Color.FromArgb((int)b[x, y]);

        [Fact]
        public void ShAxialRunsFromTheFirstColourToTheSecondInsideTheClip()
        {
            var shadings = new PdfDict();
            shadings.Set(N("Sh1"), Axial(0, 40));
            var resources = new PdfDict();
            resources.Set(N("Shading"), shadings);
            // Clipped to the bottom half (PDF y up): the top half stays white.
            var b = Draw("q 0 0 40 20 re W n /Sh1 sh Q", resources);
            // At x = 2 the axis parameter is 2 / 40 = 0.05, nearly pure red; at x = 37 it is
            // 0.925, nearly blue.
            var left = At(b, 2, 30);
            var right = At(b, 37, 30);
            var middle = At(b, 20, 30);
            Assert.True(left.R > 200 && left.B < 50, left.ToString());
            Assert.True(right.B > 200 && right.R < 50, right.ToString());
            // x = 20 is t = 0.5, which puts red near 127.5, inside the accepted 90..165.
            Assert.InRange(middle.R, 90, 165);
            // Row 10 is PDF y = 30, above the clip, so sh paints nothing there.
            Assert.Equal(Color.White.ToArgb(), At(b, 20, 10).ToArgb());
        }

        [Fact]
        public void ShadingPatternFillsThePath()
        {
            var pattern = new PdfDict();
            pattern.Set(N("PatternType"), new PdfNumber(2));
            pattern.Set(N("Shading"), Axial(0, 40));
            var patterns = new PdfDict();
            patterns.Set(N("P1"), pattern);
            var resources = new PdfDict();
            resources.Set(N("Pattern"), patterns);
            // The rectangle covers PDF y 0..20, which is rows 20..40; with no pattern Matrix the
            // shading axis stays in page space, so the colours match the sh case.
            var b = Draw("/Pattern cs /P1 scn 0 0 40 20 re f", resources);
            Assert.True(At(b, 2, 30).R > 200 && At(b, 37, 30).B > 200, At(b, 2, 30) + " " + At(b, 37, 30));
            Assert.Equal(Color.White.ToArgb(), At(b, 20, 10).ToArgb());
        }
        [Fact]
        public void ExtGStateAlphaBlendsTheFillWithThePage()
        {
            var gs = new PdfDict();
            gs.Set(N("Type"), N("ExtGState"));
            gs.Set(N("ca"), new PdfNumber(0.5f));
            var states = new PdfDict();
            states.Set(N("GS1"), gs);
            var resources = new PdfDict();
            resources.Set(N("ExtGState"), states);
            // Half-opaque red over the white page; after Q the alpha is back to 1.
            var b = Draw("q /GS1 gs 1 0 0 rg 0 20 40 20 re f Q 1 0 0 rg 0 0 40 20 re f", resources);
            var blended = At(b, 20, 10);
            Assert.Equal(255, blended.R);
            // Red at alpha 0.5 over white keeps red at 255 and puts green at 0.5 * 255 ≈ 128,
            // checked within 120..135.
            Assert.InRange(blended.G, 120, 135);
            Assert.Equal(Color.Red.ToArgb(), At(b, 20, 30).ToArgb());
        }
        [Fact]
        public void FormsAndInlineImagesArePaintedUnderTheCtm()
        {
            var form = new StreamPdfObject();
            form.SetData(new MemoryStream(Encoding.ASCII.GetBytes("1 0 0 rg 0 0 10 10 re f")));
            form.Set(N("Type"), N("XObject"));
            form.Set(N("Subtype"), N("Form"));
            form.Set(N("BBox"), new PdfArray(0f, 0f, 10f, 10f));
            var xobjects = new PdfDict();
            xobjects.Set(N("Fm1"), form);
            var resources = new PdfDict();
            resources.Set(N("XObject"), xobjects);
            // The form's square, doubled, at (20, 20) in PDF space: the top right of the page.
            var b = Draw("q 2 0 0 2 20 20 cm /Fm1 Do Q", resources);
            // The doubled square covers PDF x and y 20..40, so pixel (30, 10), which is PDF (30,
            // 30), is inside it, while (10, 30), which is PDF (10, 10), is outside.
            Assert.Equal(Color.Red.ToArgb(), At(b, 30, 10).ToArgb());
            Assert.Equal(Color.White.ToArgb(), At(b, 10, 30).ToArgb());

            // A 1 x 1 gray inline image over the bottom left quarter.
            b = Draw("q 20 0 0 20 0 0 cm BI /W 1 /H 1 /BPC 8 /CS /G ID \u0040 EI Q", new PdfDict());
            // The sample shows as equal R, G and B of 64; pixel (10, 30) is PDF (10, 10), inside
            // the image.
            Assert.Equal(Color.FromArgb(64, 64, 64).ToArgb(), At(b, 10, 30).ToArgb());
            Assert.Equal(Color.White.ToArgb(), At(b, 30, 10).ToArgb());
        }

        [Fact]
        public void SoftMaskLetsPaintThroughWhereItsGroupIsLight()
        {
            // The mask group: white over the left half (luminosity 1), black elsewhere (0).
            var group = new StreamPdfObject();
            // Black is painted first over the whole box and white on top over x 0..20, so the
            // later fill wins on the left.
            group.SetData(new MemoryStream(Encoding.ASCII.GetBytes("0 g 0 0 40 40 re f 1 g 0 0 20 40 re f")));
            group.Set(N("Type"), N("XObject"));
            group.Set(N("Subtype"), N("Form"));
            group.Set(N("BBox"), new PdfArray(0f, 0f, 40f, 40f));
            var groupAttributes = new PdfDict();
            groupAttributes.Set(N("S"), N("Transparency"));
            groupAttributes.Set(N("CS"), N("DeviceRGB"));
            group.Set(N("Group"), groupAttributes);
            var mask = new PdfDict();
            mask.Set(N("Type"), N("Mask"));
            mask.Set(N("S"), N("Luminosity"));
            // G names the group whose rendered luminosity becomes the mask; S set to Luminosity
            // selects that over the group's alpha.
            mask.Set(N("G"), group);
            var gs = new PdfDict();
            gs.Set(N("Type"), N("ExtGState"));
            gs.Set(N("SMask"), mask);
            var states = new PdfDict();
            states.Set(N("GS1"), gs);
            var resources = new PdfDict();
            resources.Set(N("ExtGState"), states);
            // gs installs the mask for everything painted after it, so the full-page red fill is
            // masked.
            var b = Draw("/GS1 gs 1 0 0 rg 0 0 40 40 re f", resources);
            // x = 10 lies under the white half, luminosity 1, so red shows fully; x = 30 lies
            // under black, luminosity 0, so the page stays white.
            Assert.Equal(Color.Red.ToArgb(), At(b, 10, 20).ToArgb());
            Assert.Equal(Color.White.ToArgb(), At(b, 30, 20).ToArgb());
        }

        [Fact]
        public void TilingPatternRepeatsItsCell()
        {
            // A 10 x 10 cell with a red 5 x 5 square at its origin (PDF y up).
            var tile = new StreamPdfObject();
            tile.SetData(new MemoryStream(Encoding.ASCII.GetBytes("1 0 0 rg 0 0 5 5 re f")));
            tile.Set(N("PatternType"), new PdfNumber(1));
            tile.Set(N("PaintType"), new PdfNumber(1));
            tile.Set(N("TilingType"), new PdfNumber(1));
            tile.Set(N("BBox"), new PdfArray(0f, 0f, 10f, 10f));
            tile.Set(N("XStep"), new PdfNumber(10));
            tile.Set(N("YStep"), new PdfNumber(10));
            tile.Set(N("Resources"), new PdfDict());
            var patterns = new PdfDict();
            patterns.Set(N("P1"), tile);
            var resources = new PdfDict();
            resources.Set(N("Pattern"), patterns);
            // XStep and YStep of 10 repeat the cell on a 10-unit grid from the origin, so red
            // covers the PDF points whose x and y, each mod 10, both fall in 0..5.
            var b = Draw("/Pattern cs /P1 scn 0 0 40 40 re f", resources);
            // Each of these pixels sits at cell coordinates (2, 3); for example (22, 17) is PDF
            // (22, 23), which is (2, 3) in its cell.
            foreach (var (x, y) in new[] { (2, 37), (22, 17), (32, 7) })
                Assert.Equal(Color.Red.ToArgb(), At(b, x, y).ToArgb());
            // These land at cell x 7 or cell y 8, outside the square; for example (22, 12) is PDF
            // (22, 28), which is cell (2, 8).
            foreach (var (x, y) in new[] { (7, 37), (22, 12), (37, 2) })
                Assert.Equal(Color.White.ToArgb(), At(b, x, y).ToArgb());
        }

        [Fact]
        public void TilingPatternCellStartsAtItsBBoxUnderThePatternMatrix()
        {
            // The cell's BBox starts at (5, 5), where its red 5 x 5 square is; the pattern matrix
            // doubles it, so the red tiles lie at 10..20 and 30..40 on the page.
            var tile = new StreamPdfObject();
            tile.SetData(new MemoryStream(Encoding.ASCII.GetBytes("1 0 0 rg 5 5 5 5 re f")));
            tile.Set(N("PatternType"), new PdfNumber(1));
            tile.Set(N("PaintType"), new PdfNumber(1));
            tile.Set(N("TilingType"), new PdfNumber(1));
            // BBox 5..15 spans exactly one 10-unit step and starts where the red square is.
            tile.Set(N("BBox"), new PdfArray(5f, 5f, 15f, 15f));
            tile.Set(N("XStep"), new PdfNumber(10));
            tile.Set(N("YStep"), new PdfNumber(10));
            // The matrix doubles pattern space, so the square's 5..10 becomes 10..20 on the page
            // and the step becomes 20.
            tile.Set(N("Matrix"), new PdfArray(2f, 0f, 0f, 2f, 0f, 0f));
            tile.Set(N("Resources"), new PdfDict());
            var patterns = new PdfDict();
            patterns.Set(N("P1"), tile);
            var resources = new PdfDict();
            resources.Set(N("Pattern"), patterns);
            var b = Draw("/Pattern cs /P1 scn 0 0 40 40 re f", resources);
            // (12, 27) is PDF (12, 13), inside 10..20; (37, 7) is PDF (37, 33), inside 30..40.
            foreach (var (x, y) in new[] { (12, 27), (37, 7) })
                Assert.Equal(Color.Red.ToArgb(), At(b, x, y).ToArgb());
            // (7, 27) is at PDF x 7, before the first tile; (27, 7) is at PDF x 27, in the gap
            // between 20 and 30.
            foreach (var (x, y) in new[] { (7, 27), (27, 7) })
                Assert.Equal(Color.White.ToArgb(), At(b, x, y).ToArgb());
        }

        [Fact]
        public void TextInFillAndClipModeIsFilled()
        {
            // Mode 4 fills the glyphs and adds them to the clip: a big black W stands on the page.
            var font = new PdfDict();
            font.Set(N("Type"), N("Font"));
            font.Set(N("Subtype"), N("Type1"));
            font.Set(N("BaseFont"), N("Helvetica"));
            var fonts = new PdfDict();
            fonts.Set(N("F1"), font);
            var resources = new PdfDict();
            resources.Set(N("Font"), fonts);
            // The font dictionary carries no font program, only the standard name Helvetica; at
            // size 40 the W sits on baseline y = 5, and 4 Tr selects fill plus clip.
            var b = Draw("BT /F1 40 Tf 4 Tr 0 5 Td (W) Tj ET", resources);
            int dark = 0;
            for (int y = 0; y < 40; y++)
                for (int x = 0; x < 40; x++)
                    if (At(b, x, y).R < 128)
                        dark++;
            // Counts pixels with red under 128 over the whole bitmap; more than 100 of them shows
            // the glyph was filled and not only clipped.
            Assert.True(dark > 100, dark.ToString());
        }
    }
}
