using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Xlsx
{
    // The attribute values of a legacy VML shape as the VML drawing reader takes them: the style of
    // a note's or header picture's shape, the shape type that picks its drawing, lengths with units,
    // flags and a list box's selection.
    public class VmlValueTests
    {
        [Fact]
        public void StyleOfAShape()
        {
            PlacementData style = VmlValueConverter.ParseStyle(
                "position:absolute;margin-left:59.25pt;margin-top:1.5pt;width:108pt;height:59.25pt;z-index:1;visibility:hidden;mso-wrap-style:tight");
            Assert.Equal("absolute", style.m);
            Assert.Equal(59.25, style.n.c);
            Assert.Equal("pt", style.n.d);
            Assert.Equal(1.5, style.o.c);
            Assert.Equal(108, style.p.c);
            Assert.Equal(59.25, style.q.c);
            Assert.Equal(1, style.r);
            Assert.False(style.l);
            Assert.Equal("tight", style.s);
            // What the style leaves out keeps its default: shown, no size.
            PlacementData bare = VmlValueConverter.ParseStyle("width:2in");
            Assert.True(bare.l);
            Assert.Equal(2, bare.p.c);
            Assert.Equal("in", bare.p.d);
        }

        [Fact]
        public void ShapeTypeLengthsFlagsAndSelection()
        {
            Assert.Equal(DrawingKind.CommentsVmlDrawing, VmlValueConverter.GetDrawingKind("#_x0000_t202"));
            Assert.Equal(DrawingKind.ControlVmlDrawing, VmlValueConverter.GetDrawingKind("#_x0000_t201"));
            Assert.Equal(DrawingKind.GraphicVmlDrawing, VmlValueConverter.GetDrawingKind("#_x0000_t75"));
            Assert.Equal(DrawingKind.AutoShapeVmlDrawing, VmlValueConverter.GetDrawingKind("#_x0000_t32"));
            Assert.Equal(DrawingKind.Empty, VmlValueConverter.GetDrawingKind(null));

            // A stroke weight left out is VML's 0.75 pt; one without a unit is in points.
            Assert.Equal(0.75, ShapeFlagParser.ParseLength(null).c);
            Assert.Equal("mm", ShapeFlagParser.ParseLength("2mm").d);
            Assert.Equal(3, ShapeFlagParser.ParseLength("3").c);
            Assert.Equal("pt", ShapeFlagParser.ParseLength("3").d);

            Assert.True(VmlValueConverter.ParseFlag("t"));
            Assert.True(VmlValueConverter.ParseFlag("True"));
            Assert.False(VmlValueConverter.ParseFlag("f"));
            Assert.False(VmlValueConverter.ParseFlag(null));
            // filled and stroked are on unless the shape turns them off.
            Assert.True(VmlValueConverter.ParseFlagDefaultOn(null));
            Assert.False(VmlValueConverter.ParseFlagDefaultOn("f"));

            Assert.Equal(new[] { 1, 3, 5 }, new ParserSettings().ParseSelection("1, 3,x,5"));
        }

        // A picture linked to cells is kept in its drawing even when it is the first of its kind.
        [Fact]
        public void LinkedPictureFirstOfItsKindIsKept()
        {
            const string vml = "{\"n_\":\"xml\",\"c_\":[{\"n_\":\"shape\",\"id\":\"Picture_x0020_1\",\"type\":\"#_x0000_t75\","
                + "\"c_\":[{\"n_\":\"ClientData\",\"ObjectType\":\"Pict\",\"c_\":[{\"n_\":\"FmlaPict\",\"c_\":\"Sheet1!$A$1:$B$3\"}]}]}]}";
            Worksheet2 sheet = (Worksheet2)((WorksheetImpl)new Workbook().Worksheets[0]).SheetDataAccess;
            new GrapeCity.Documents.Excel.Reader.VmlDrawingReader(sheet, new LoadOptions((SpreadsheetDocument)sheet.Book))
                .Read(new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(vml)));
            DrawingLayer layer = Assert.Single(sheet.Extents.bz.e);
            Assert.Equal(DrawingKind.GraphicVmlDrawing, layer.g);
            Assert.Equal("Picture_x0020_1", Assert.Single(layer.i).Id);
        }
    }
}
