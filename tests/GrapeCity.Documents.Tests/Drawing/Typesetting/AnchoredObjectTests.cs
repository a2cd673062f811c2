using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Typesetting
{
    public class AnchoredObjectTests
    {
        static readonly Font DejaVu = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", true);

        [Fact]
        public void AnchoredObjectsArePlacedFromTheirReferenceAndLinesFlowAroundWrappingOnes()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            var tl = new TextLayout(72) { MaxWidth = 300, MarginLeft = 10, MarginRight = 10, MarginTop = 20 };
            tl.AppendLine("First paragraph.", format);
            // Anchored in the second paragraph: 15 right of its left edge and 5 below its top, kept 2 from text.
            var pic = tl.AppendAnchoredObject(40, 30, true);
            pic.HorizontalPosition = HorizontalPosition.ParagraphLeftIn;
            pic.VerticalPosition = VerticalPosition.ParagraphTopIn;
            pic.HorizontalOffset = 15;
            pic.VerticalOffset = 5;
            pic.DistanceLeft = pic.DistanceTop = pic.DistanceRight = pic.DistanceBottom = 2;
            // A fixed one in front of the text, kept within its bounds.
            var logo = tl.AppendAnchoredObject(50, 10, false);
            logo.HorizontalPosition = HorizontalPosition.FixedRight;
            logo.HorizontalOffset = 500;
            logo.VerticalPosition = VerticalPosition.FixedTop;
            logo.KeepInHorizontalBounds = true;
            logo.MinLeft = 0;
            logo.MaxRight = 280;
            tl.Append("Second paragraph with words enough to fill a few lines beside the picture and below it.", format);
            Assert.True(tl.PerformLayout(true));

            float paraTop = tl.Lines[1].Position;
            Assert.Equal(25f, pic.ContentObjectRect.Left, 3);
            Assert.Equal(paraTop + 5, pic.ContentObjectRect.Top, 3);
            Assert.Equal(65f, pic.ContentObjectRect.Right, 3);
            Assert.Equal(23f, pic.ObjectRect.Left, 3);
            Assert.Equal(67f, pic.ObjectRect.Right, 3);
            Assert.Equal(230f, logo.ContentObjectRect.Left, 3);
            Assert.Equal(0f, logo.ContentObjectRect.Top, 3);
            // The first line of the second paragraph starts right of the picture; the first paragraph's does not move.
            Assert.Equal(10f, tl.Lines[0].X, 3);
            Assert.True(tl.Lines[1].X >= 67f);

            // Without flowing around the objects, they are placed only.
            Assert.True(tl.PerformLayout(false));
            Assert.Equal(10f, tl.Lines[1].X, 3);
            Assert.Equal(25f, pic.ContentObjectRect.Left, 3);
        }
    }
}
