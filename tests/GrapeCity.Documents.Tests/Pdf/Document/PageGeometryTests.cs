/*
 * Checks how a page maps user space to device pixels, and how Rotate changes the render size and
 * turns the page clockwise. It also checks that MediaBox, CropBox and Rotate are taken from the
 * page tree. Last, it checks how the static paper helpers pair a size with a paper kind and an
 * orientation. MakePage builds a bare page with only a media box and a rotation.
 */
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Document
{
    public class PageGeometryTests
    {
        static Page MakePage(float w, float h, int rotate)
        {
            var page = new Page(new PdfDict());
            page.MediaBox = new RectangleF(0, 0, w, h);
            page.Rotate = rotate;
            return page;
        }

        [Fact]
        public void UserSpaceMapsToTopLeftDeviceSpace()
        {
            // One inch from the left and one inch from the top of a Letter page.
            var page = MakePage(612, 792, 0);
            // Device y counts down from the top edge: 792 - 720 = 72 points below the top, which
            // is 72 pixels at 72 dpi.
            var p = Vector2.Transform(new Vector2(72, 720), page.GetUserToDeviceMatrix(72, 72, false));
            Assert.Equal(72f, p.X, 3);
            Assert.Equal(72f, p.Y, 3);
            // At 144 dpi everything doubles.
            p = Vector2.Transform(new Vector2(72, 720), page.GetUserToDeviceMatrix(144, 144, false));
            Assert.Equal(144f, p.X, 3);
            Assert.Equal(144f, p.Y, 3);
        }

        [Fact]
        public void RotatedPageTurnsClockwise()
        {
            var page = MakePage(612, 792, 90);
            // A quarter turn swaps width and height, so a 612 x 792 page renders as 792 x 612 at
            // 72 dpi.
            Assert.Equal(new SizeF(792, 612), page.GetRenderSize(72, 72));
            var m = page.GetUserToDeviceMatrix(72, 72, false);
            // The lower left corner of the page comes to the top left when turned clockwise.
            var p = Vector2.Transform(new Vector2(0, 0), m);
            Assert.Equal(0f, p.X, 3);
            Assert.Equal(0f, p.Y, 3);
            // The top left corner goes to the top right.
            p = Vector2.Transform(new Vector2(0, 792), m);
            Assert.Equal(792f, p.X, 3);
            Assert.Equal(0f, p.Y, 3);
            // A rotation outside 0..359 is brought into range.
            Assert.Equal(270, MakePage(612, 792, -90).Rotate);
        }

        [Fact]
        public void BoxesAndRotationAreInheritedFromThePageTree()
        {
            var parent = new PdfDict();
            parent.Set(PdfName.Std.MediaBox, new PdfArray(0f, 0f, 595f, 842f));
            parent.Set(PdfName.Std.Rotate, new PdfNumber(180));
            var dict = new PdfDict();
            dict.Set(PdfName.Std.Parent, parent);
            var page = new Page(dict);
            Assert.Equal(new RectangleF(0, 0, 595, 842), page.MediaBox);
            Assert.Equal(180, page.Rotate);
            // A crop box is cut to the media box.
            page.CropBox = new RectangleF(-10, -10, 300, 300);
            // The RectangleF is x, y, width, height, so the box spans -10 to 290. Cut to the media
            // box (0..595 by 0..842), it keeps 0 to 290 on both axes.
            Assert.Equal(new RectangleF(0, 0, 290, 290), page.CropBox);
        }

        [Fact]
        public void PaperKindFollowsSizeAndOrientation()
        {
            PaperKind kind = PaperKind.Custom;
            bool landscape = false;
            // 842 x 595 is wider than tall. Turned upright it is 595 x 842, which the helper
            // matches to A4 and marks as landscape.
            Page.SetPaperKind(new SizeF(842, 595), ref kind, ref landscape);
            Assert.Equal(PaperKind.A4, kind);
            Assert.True(landscape);
            var size = new SizeF(842, 595);
            // Landscape stays true, so Letter's 612 x 792 is stored turned, as 792 x 612.
            Page.SetSize(PaperKind.Letter, ref kind, ref landscape, ref size);
            Assert.Equal(new SizeF(792, 612), size);
            Page.SetLandscape(false, ref landscape, ref size);
            Assert.Equal(new SizeF(612, 792), size);
            // 500 x 400 matches no paper kind either way round, so kind falls back to Custom.
            Page.SetPaperKind(new SizeF(500, 400), ref kind, ref landscape);
            Assert.Equal(PaperKind.Custom, kind);
        }
    }
}
