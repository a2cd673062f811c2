/*
 * Checks how one anchored DrawingML shape is read into the Word model. The test builds a package
 * in memory with the OpenXML SDK, wraps the shape XML in a run, and reloads the package through
 * BrabeVelDocument. The `Anchored` constant is the one input that both tests share. `LoadShape`
 * returns its first shape for the formatting checks. The mc:AlternateContent test builds its own
 * package around the same XML. The expected values are the raw EMU, 60000ths-of-a-degree and
 * 1000ths-of-a-percent numbers in the XML, converted to points, degrees and percent.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using GrapeCity.Documents.Word;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GrapeCity.Documents.Tests.Word.Model
{
    public class DrawingModelTests
    {
        /// <summary>
        /// One floating word-processing shape with every property the formatting test checks.
        /// Horizontal position is an offset from the page. Vertical position is centred on the
        /// margin. It has a z-order, an extent and effect extent, square wrapping, a rotated and
        /// flipped frame, a two-stop linear gradient with alpha, a dashed outline with an arrow,
        /// and a glow and shadow. Blur is deliberately left out.
        /// </summary>
        private const string Anchored =
            "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:wps=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\">" +
            "<wp:anchor distT=\"0\" distB=\"0\" distL=\"114300\" distR=\"114300\" simplePos=\"0\" relativeHeight=\"5\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\">" +
            "<wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"page\"><wp:posOffset>1270000</wp:posOffset></wp:positionH>" +
            "<wp:positionV relativeFrom=\"margin\"><wp:align>center</wp:align></wp:positionV>" +
            "<wp:extent cx=\"2540000\" cy=\"1270000\"/><wp:effectExtent l=\"12700\" t=\"0\" r=\"0\" b=\"0\"/><wp:wrapSquare wrapText=\"largest\"/>" +
            "<wp:docPr id=\"1\" name=\"Box\"/><a:graphic><a:graphicData uri=\"http://schemas.microsoft.com/office/word/2010/wordprocessingShape\"><wps:wsp>" +
            "<wps:spPr><a:xfrm rot=\"5400000\" flipH=\"1\"><a:off x=\"0\" y=\"0\"/><a:ext cx=\"2540000\" cy=\"1270000\"/></a:xfrm><a:prstGeom prst=\"rect\"/>" +
            "<a:gradFill><a:gsLst><a:gs pos=\"0\"><a:srgbClr val=\"FF0000\"/></a:gs><a:gs pos=\"100000\"><a:srgbClr val=\"0000FF\"><a:alpha val=\"50000\"/></a:srgbClr></a:gs></a:gsLst><a:lin ang=\"2700000\"/></a:gradFill>" +
            "<a:ln w=\"25400\" cap=\"rnd\"><a:solidFill><a:srgbClr val=\"00FF00\"/></a:solidFill><a:prstDash val=\"lgDashDot\"/><a:round/><a:tailEnd type=\"arrow\" w=\"lg\"/></a:ln>" +
            "<a:effectLst><a:glow rad=\"63500\"><a:schemeClr val=\"accent1\"/></a:glow><a:outerShdw blurRad=\"50800\" dist=\"38100\" dir=\"2700000\" algn=\"tl\"><a:prstClr val=\"black\"/></a:outerShdw></a:effectLst>" +
            "</wps:spPr><wps:bodyPr anchor=\"ctr\" vert=\"vert270\" lIns=\"0\"><a:spAutoFit/></wps:bodyPr></wps:wsp></a:graphicData></a:graphic></wp:anchor></w:drawing>";

        /// <summary>
        /// Returns the first shape in the body's range, so it depends on `Anchored` being the only
        /// drawing in the document.
        /// </summary>
        private static ShapeBase LoadShape()
        {
            var stream = new MemoryStream();
            // Disposing the package is what writes it into the stream, so the stream can only be
            // read after this using block ends.
            using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
                doc.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Drawing(Anchored)))));
            // Rewinds the stream to the start, because the package write leaves the position at
            // its end.
            stream.Position = 0;
            var word = new BrabeVelDocument();
            word.Load(stream);
            return word.Body.GetRange().Shapes.First;
        }

        // A drawing inside mc:AlternateContent (as LibreOffice writes shapes) is a child of its run,
        // by the first choice.
        [Fact]
        public void ShapesInAlternateContentAreRunChildren()
        {
            // The Choice branch carries the full shape and the Fallback branch carries an empty
            // w:pict.
            const string alternate =
                "<mc:AlternateContent xmlns:mc=\"http://schemas.openxmlformats.org/markup-compatibility/2006\"><mc:Choice Requires=\"wps\">" + Anchored +
                "</mc:Choice><mc:Fallback><w:pict xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"/></mc:Fallback></mc:AlternateContent>";
            var stream = new MemoryStream();
            using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
                doc.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new AlternateContent(alternate)))));
            stream.Position = 0;
            var word = new BrabeVelDocument();
            word.Load(stream);

            var run = word.Body.Paragraphs.First.GetRange().Runs.First;
            // Expecting exactly one child, of type `Shape`, shows that only the Choice content
            // becomes model content and the Fallback adds nothing.
            Assert.Equal(new[] { typeof(Shape) }, run.Children.Select(c => c.GetType()));
        }

        // A floating shape as the layout reads it: position, size, rotation, wrapping, fill,
        // outline and effects, in points, degrees and percent.
        [Fact]
        public void FloatingShapeFormattingIsRead()
        {
            ShapeBase shape = LoadShape();
            Assert.Equal(ShapePositionType.Points, shape.Position.Horizontal.Type);
            Assert.Equal(ShapeHorizontalRelativePosition.Page, shape.Position.Horizontal.RelativeTo);
            // The offset 1270000 EMU at 12700 EMU per point is 100 points.
            Assert.Equal(100f, shape.Position.Horizontal.Offset);
            Assert.Equal(ShapeVerticalRelativeAlignment.Center, shape.Position.Vertical.Alignment);
            // `relativeHeight="5"` is read unchanged as the z-order.
            Assert.Equal(5u, shape.Position.ZOrder);
            // An extent of 2540000 by 1270000 EMU is 200 by 100 points, and the effect extent's
            // left edge of 12700 EMU is 1 point.
            Assert.Equal((200f, 100f, 1f), (shape.Size.Width, shape.Size.Height, shape.Size.EffectExtent.LeftEdge));
            // `rot="5400000"` in 60000ths of a degree is 90 degrees; only flipH is set, so the
            // vertical flip stays false.
            Assert.Equal((90f, true, false), (shape.Rotation.Angle, shape.Rotation.HorizontalFlip, shape.Rotation.VerticalFlip));
            // `wrapText="largest"` maps to `WrapSide.Largest`, and `distL` 114300 EMU is 9 points.
            Assert.Equal((WrapType.Square, WrapSide.Largest, 9f), (shape.WrapFormat.Type, shape.WrapFormat.Side, shape.WrapFormat.DistanceLeft));

            // The gradient fill is only exposed on `Shape`, so the cast relies on the anchored XML
            // being a wps:wsp shape.
            var gradient = ((Shape)shape).Fill.GradientFill;
            // `lin ang="2700000"` is 45 degrees. The two gs elements give two stops.
            Assert.Equal((GradientType.Linear, 45f, 2), (gradient.Type, gradient.Angle, gradient.Stops.Count));
            // The second stop's position 100000 is 100 percent. Its alpha of 50000 (50 percent
            // opaque) becomes a transparency of 0.5.
            Assert.Equal((100f, 0.5f), (gradient.Stops[1].Position, gradient.Stops[1].Color.Transparency));

            var line = shape.Line;
            // Line width 25400 EMU is 2 points. `cap="rnd"` gives a round cap, the a:round child
            // gives a round join, and `lgDashDot` gives `LongDashDot`.
            Assert.Equal((2f, LineCapType.Round, LineJoinType.Round, LineDashType.LongDashDot), (line.Width, line.CapType, line.JoinType, line.DashType));
            Assert.Equal((LineEndType.Arrow, LineEndWidth.Wide), (line.TailEnd.Type, line.TailEnd.Width));
            // The colours are compared as ARGB integers because System.Drawing.Color equality also
            // compares how the colour was created, not only its channels.
            Assert.Equal(System.Drawing.Color.FromArgb(0, 255, 0).ToArgb(), line.Fill.SolidFill.RGB.ToArgb());

            var effects = shape.Effects;
            Assert.True(effects.Glow.IsSet && effects.Glow.Color.IsSet);
            Assert.Equal(5f, effects.Glow.Radius);
            // The shadow's blurRad 50800 and dist 38100 EMU are 4 and 3 points, dir 2700000 is 45
            // degrees, and `algn="tl"` is top-left.
            Assert.Equal((4f, 3f, 45f, RectangleAlignment.TopLeft), (effects.Shadow.Blur, effects.Shadow.Distance, effects.Shadow.Angle, effects.Shadow.Alignment.Value));
            Assert.False(effects.Blur.IsSet);
        }
    }
}
