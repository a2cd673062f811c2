using System.Drawing;
using System.Linq;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Operators;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Rendering
{
    /// <summary>
    /// What a form XObject's graphics draws is written with the resources it names: the images
    /// and graphics states (constant alpha) its content uses are found when the form is read.
    /// </summary>
    public class FormResourcesTests
    {
        [Fact]
        public void ImagesAndAlphaDrawnOnAFormAreInItsResources()
        {
            var doc = new EldeRaDocument();
            var form = new FormXObject(doc, new RectangleF(0, 0, 20, 20));
            var image = new GcBitmap(1, 1, true, 96, 96);
            image[0, 0] = 0xFF00FF00;
            form.Graphics.DrawImage(image, new RectangleF(0, 0, 10, 10), null, ImageAlign.StretchImage);
            form.Graphics.DrawImage(image, new RectangleF(10, 10, 10, 10), null, ImageAlign.StretchImage, 0.5f);
            form.FlushGraphics();

            using (var content = form.GetStream())
            {
                var ops = OperatorListBuilder.Build(doc, content, form.InternalResources, Matrix3x2.Identity);
                var drawn = ops.OfType<DoImage>().First();
                Assert.Equal(1, drawn.Image.Width);
                var gs = ops.OfType<SetGraphicsState>().Single(s => s.State != null && s.State.FillAlpha.HasValue);
                Assert.InRange(gs.State.FillAlpha.Value, 0.49f, 0.51f);
            }
        }
    }
}
