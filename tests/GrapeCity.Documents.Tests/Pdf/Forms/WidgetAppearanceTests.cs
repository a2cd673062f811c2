/*
 * Builds a signature field's widget on a Letter page, gives it a back color and draws that color
 * into a form XObject that becomes its normal appearance. SetFormXObject hands back the same form
 * on later calls, with its content cleared. Clearing the widget's page list also takes it off the
 * page's annotations.
 */
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using Xunit;

namespace GrapeCity.Documents.Tests.Pdf.Forms
{
    public class WidgetAppearanceTests
    {
        [Fact]
        public void WidgetGetsAnAppearanceFormAndLeavesItsPage()
        {
            var page = Page.Create(new SizeF(612, 792));
            var sig = new SignatureField();
            var widget = sig.Widget;
            widget.Rect = new RectangleF(100, 100, 200, 50);
            page.Annotations.Add(widget);
            Assert.Null(widget.BackColor);
            widget.BackColor = Color.FromArgb(255, 255, 0);
            Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), widget.BackColor.Value.ToArgb());

            var fxo = widget.SetFormXObject();
            // The form keeps the size of the widget's Rect but starts at the origin, so (100, 100,
            // 200, 50) gives (0, 0, 200, 50).
            Assert.Equal(new RectangleF(0, 0, 200, 50), fxo.Bounds);
            fxo.Graphics.FillRectangle(fxo.Bounds, widget.BackColor.Value);
            Assert.True(widget.UpdateAppearances(fxo));
            var n = ((IPdfDict)widget.PdfObject).Get<IPdfDict>(PdfName.GetOrCreate("AP")).Get<StreamPdfObject>(PdfName.Std.N);
            Assert.Same(fxo.PdfObject, n);
            // The filled rectangle shows up as the fill operator f in the appearance stream.
            Assert.Matches(@"\sf\s*", System.Text.Encoding.ASCII.GetString(n.GetData()));
            // A second appearance reuses the form, emptied.
            Assert.Same(fxo, widget.SetFormXObject());
            Assert.Empty(n.GetData());

            Assert.Equal(1, widget.Pages.Count);
            widget.Pages.Clear();
            Assert.Null(widget.Page);
            Assert.Empty(page.Annotations);
        }
    }
}
