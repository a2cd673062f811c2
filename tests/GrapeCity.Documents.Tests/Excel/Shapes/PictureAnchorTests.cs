using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.ViewModel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Shapes
{
    // A picture placed in points on a sheet of wide columns and tall rows: its anchor cells, its
    // size and the box the printed page draws it in agree on both axes.
    public class PictureAnchorTests
    {
        [Fact]
        public void PictureKeepsItsCellsAndSizeOnBothAxes()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            sheet.Range["A:C"].ColumnWidth = 30;
            sheet.Range["1:4"].RowHeight = 45;
            var png = new GrapeCity.Documents.Imaging.GcBitmap(24, 20, true);
            var stream = new MemoryStream();
            png.SaveAsPng(stream);
            stream.Position = 0;
            IShape picture = sheet.Shapes.AddPicture("logo", stream, ImageType.PNG, 100, 70, 144, 120);
            Assert.Equal((100d, 70d, 144d, 120d), (picture.Left, picture.Top, picture.Width, picture.Height));

            // The cells under the corners: the column by the widths, the row by the heights.
            int Cell(Func<int, double> size, double at) { int i = 0; while ((at -= size(i)) >= 0) i++; return i; }
            int Column(double x) => Cell(c => sheet.Range[0, c].Width, x);
            int Row(double y) => Cell(r => sheet.Range[r, 0].Height, y);
            Shape2 inner = ((ShapeFormat)picture).Inner;
            Assert.Equal((Row(70), Column(100)), (inner.TopLeftCell.aad, inner.TopLeftCell.aac));
            Assert.Equal((Row(190), Column(244)), (inner.BottomRightCell.aad, inner.BottomRightCell.aac));

            var page = new PageDrawingBuilder(new PrintContext((WorksheetImpl)sheet), new CellRange5(0, 0, 20, 10), new PageSettings(), false);
            var box = ((ClippedGroupShape)page.a()).Items.OfType<PictureFillData>().Single().Box;
            Assert.Equal(144, box.Width, 1);
            Assert.Equal(120, box.Height, 1);
        }

        // A picture that moves with its cells stands, after cells are inserted beside it, where
        // its cells put it: the place it is saved at and opened again.
        [Fact]
        public void MovingPictureStandsWhereItsCellsSayAfterCellsAreInserted()
        {
            var workbook = new Workbook();
            IWorksheet sheet = workbook.Worksheets[0];
            var stream = new MemoryStream();
            new GrapeCity.Documents.Imaging.GcBitmap(24, 20, true).SaveAsPng(stream);
            stream.Position = 0;
            IShape picture = sheet.Shapes.AddPicture("logo", stream, ImageType.PNG, 100, 70, 50, 40);
            picture.Placement = Placement.Move;
            ((Worksheet2)((WorksheetImpl)sheet).SheetDataAccess).Pictures.OnCellsInsertedOrDeleted(new CellRange5(0, 0, 2, 26), false, true);

            var saved = new MemoryStream();
            workbook.Save(saved, SaveFileFormat.Xlsx);
            saved.Position = 0;
            var opened = new Workbook();
            opened.Open(saved, OpenFileFormat.Xlsx);
            IShape back = opened.Worksheets[0].Shapes[0];
            Assert.Equal((back.Left, back.Top), (picture.Left, picture.Top));
        }

        // A new note's box, and a threaded comment's, starts one row above and one column right
        // of its cell, on a cell off the diagonal too.
        [Fact]
        public void NoteAndThreadBoxesStartAboveAndRightOfTheirCells()
        {
            IWorksheet sheet = new Workbook().Worksheets[0];
            sheet.Range["C10"].AddComment("Check the totals");
            sheet.Range["E20"].AddCommentThreaded("Agreed", "Ann");
            var shapes = ((Worksheet2)((WorksheetImpl)sheet).SheetDataAccess).Shapes.ShapeList;
            IDrawingRange note = shapes.OfType<CommentShape2>().Single().TopLeftCell;
            IDrawingRange thread = shapes.OfType<ThreadedCommentShape>().Single().TopLeftCell;
            Assert.Equal((8, 3), (note.aad, note.aac));
            Assert.Equal((18, 5), (thread.aad, thread.aac));
        }

        // A note keeps its text when it is added and when its sheet is copied.
        [Fact]
        public void NoteKeepsItsTextWhenAddedAndWhenItsSheetIsCopied()
        {
            IWorksheet sheet = new Workbook().Worksheets[0];
            Assert.Equal("Check the totals", sheet.Range["B2"].AddComment("Check the totals").Text);
            IWorksheet copy = ((WorksheetImpl)sheet).Copy();
            Assert.Equal("Check the totals", copy.Range["B2"].Comment.Text);
        }
    }
}
