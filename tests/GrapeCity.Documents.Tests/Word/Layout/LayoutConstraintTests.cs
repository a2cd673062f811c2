/*
 * Checks the constraint layout engine on the shapes a laid-out page needs: margins pushed down by
 * a header, star widths sharing space, a section centred by star frames, a rotated rect, and a
 * section whose height comes from its tallest column. Each test creates a view of a given size
 * from a LayoutHost and adds rects. It ties their edges with offsets to the view (null) or to
 * other rects, calls PerformLayout, and reads back the solved sizes and corner coordinates.
 */
using GrapeCity.Documents.Layout;
using Xunit;

namespace GrapeCity.Documents.Tests.Word.Layout
{
    /// <summary>
    /// The constraint layout that places the margins, header, sections, columns and blocks of
    /// every laid-out Word page (job 004).
    /// </summary>
    public class LayoutConstraintTests
    {
        [Fact]
        public void PageMarginsHeaderAndStarColumns()
        {
            var view = new LayoutHost().CreateView(612, 792);
            var margin = view.CreateRect("margin");
            // Offsets from the view's right and bottom are negative, measured inward: 612 - 72 =
            // 540.
            margin.SetLeft(null, AnchorParam.Left, 72);
            margin.SetRight(null, AnchorParam.Right, -72);
            // AppendMinTop adds a lower bound rather than fixing the top, and the top ends up at
            // the largest bound appended.
            margin.AppendMinTop(null, AnchorParam.Top, 72);
            margin.AppendMaxBottom(null, AnchorParam.Bottom, -72);
            var header = view.CreateRect("header");
            header.SetTop(null, AnchorParam.Top, 36);
            header.SetLeft(margin, AnchorParam.Left, 0);
            header.SetRight(margin, AnchorParam.Right, 0);
            // Header top 36 plus height 50 gives a bottom at 86, below the 72-point margin.
            header.SetHeight(50);
            // A header taller than the top margin pushes the body down.
            margin.AppendMinTop(header, AnchorParam.Bottom, 0);

            // Two star columns with a star gap between them share the section width equally.
            var first = view.CreateRect("c1");
            var gap = view.CreateRect("gap");
            var second = view.CreateRect("c2");
            foreach (var r in new[] { first, gap, second })
            {
                r.SetTop(margin, AnchorParam.Top, 0);
                r.SetBottom(margin, AnchorParam.Bottom, 0);
                // All three star widths are 1, so the 612 - 144 = 468 points between the margins
                // split into 156 each; the second column starts at 72 + 156 + 156 = 384.
                r.SetStarWidth(1);
            }
            first.SetLeft(margin, AnchorParam.Left, 0);
            // The gap is chained to the columns on both sides, while the outer columns are pinned
            // to the margin edges.
            gap.SetLeftAndOpposite(first, AnchorParam.Right, 0);
            gap.SetRightAndOpposite(second, AnchorParam.Left, 0);
            second.SetRight(margin, AnchorParam.Right, 0);
            view.Host.PerformLayout();

            // The top is 86 from the header, and the bottom is 792 - 72 = 720.
            Assert.Equal(86f, margin.P0Y, 3);
            Assert.Equal(720f, margin.P2Y, 3);
            Assert.Equal(156f, first.Width, 3);
            Assert.Equal(72f + 312f, second.P0X, 3);
            Assert.Equal(540f, second.P1X, 3);

            // Changing a size constraint moves what depends on it at the next layout.
            ((SizeConstraint)header.GetConstraint(TargetParam.Height)).Value = 10;
            view.Host.PerformLayout();
            Assert.Equal(72f, first.P0Y, 3);
        }

        [Fact]
        public void StarFramesCentreASectionAndMinHeightFollowsContent()
        {
            var view = new LayoutHost().CreateView(200, 300);
            var content = view.CreateRect("content");
            content.SetTop(null, AnchorParam.Top, 0);
            content.SetBottom(null, AnchorParam.Bottom, 0);
            content.SetLeft(null, AnchorParam.Left, 0);
            content.SetRight(null, AnchorParam.Right, 0);
            var section = view.CreateRect("section");
            section.SetLeft(content, AnchorParam.Left, 0);
            section.SetRight(content, AnchorParam.Right, 0);
            var column = view.CreateRect("column");
            column.SetTop(section, AnchorParam.Top, 0);
            column.SetLeft(section, AnchorParam.Left, 0);
            column.SetRight(section, AnchorParam.Right, 0);
            var block = view.CreateRect("block");
            block.SetTop(column, AnchorParam.Top, 10);
            block.SetLeft(column, AnchorParam.Left, 0);
            block.SetRight(column, AnchorParam.Right, 0);
            // The block starts 10 below the column's top and is 90 high, and the column ends at
            // the block's bottom, so the column is 100 high.
            block.SetHeight(90);
            column.SetBottom(block, AnchorParam.Bottom, 0);
            // The section's minimum height is tied to the column's height.
            section.AppendMinHeight(column, AnchorParam.Height, 0, 1);
            var before = view.CreateRect("placeBefore");
            // Two star frames of equal weight share the 300 - 100 = 200 points above and below the
            // section, 100 each, so the section starts at 100 and the block at 110.
            before.SetStarHeight(1);
            before.SetBottomAndOpposite(section, AnchorParam.Top, 0);
            before.SetTop(content, AnchorParam.Top, 0);
            var after = view.CreateRect("placeAfter");
            after.SetStarHeight(1);
            after.SetTopAndOpposite(section, AnchorParam.Bottom, 0);
            after.SetBottom(content, AnchorParam.Bottom, 0);
            view.Host.PerformLayout();

            Assert.Equal(100f, section.Height, 3);
            Assert.Equal(100f, section.P0Y, 3);
            Assert.Equal(110f, block.P0Y, 3);
        }

        [Fact]
        public void QuarterTurnMapsEdgesAndCorners()
        {
            var view = new LayoutHost().CreateView(100, 50);
            var r = view.CreateRect("turned");
            // The angle is in degrees.
            r.SetAngle(null, 270);
            // Turned 270 degrees, the rect's right edge is the view's top and its left edge the bottom.
            r.SetRight(null, AnchorParam.Top, 0);
            r.SetLeft(null, AnchorParam.Bottom, 0);
            r.SetTop(null, AnchorParam.Left, 10);
            r.SetHeight(30);
            view.Host.PerformLayout();

            // Turned a quarter, the width spans the view's height, 50; the rect starts 10 from the
            // left, and P2X is 10 + 30 = 40.
            Assert.Equal(50f, r.Width, 3);
            Assert.Equal(30f, r.Height, 3);
            Assert.Equal(10f, r.P0X, 3);
            Assert.Equal(50f, r.P0Y, 3);
            Assert.Equal(0f, r.P1Y, 3);
            Assert.Equal(40f, r.P2X, 3);
        }

        [Fact]
        public void BottomAlignedSectionTakesItsTallestColumn()
        {
            // The page's bottom alignment drops the section's top and lets it grow up from the
            // margin bottom to its tallest column; columns hang from the section top, so the
            // constraints form a cycle that is solved as a system.
            var view = new LayoutHost().CreateView(300, 400);
            var margin = view.CreateRect("margin");
            margin.SetLeft(null, AnchorParam.Left, 10);
            margin.SetRight(null, AnchorParam.Right, -10);
            margin.SetTop(null, AnchorParam.Top, 20);
            margin.SetBottom(null, AnchorParam.Bottom, -20);
            var section = view.CreateRect("section");
            section.SetTop(margin, AnchorParam.Top, 0);
            section.SetBottom(margin, AnchorParam.Bottom, 0);
            section.SetLeft(margin, AnchorParam.Left, 0);
            section.SetRight(margin, AnchorParam.Right, 0);
            var heights = new[] { 50f, 120f };
            var columns = new LayoutRect[2];
            for (int i = 0; i < 2; i++)
            {
                var column = columns[i] = view.CreateRect("column");
                column.SetTop(section, AnchorParam.Top, 0);
                column.SetBottom(section, AnchorParam.Bottom, 0);
                column.SetWidth(100);
                column.SetLeft(section, AnchorParam.Left, i * 140);
                var block = view.CreateRect("block");
                block.SetTop(column, AnchorParam.Top, 0);
                block.SetLeft(column, AnchorParam.Left, 0);
                block.SetRight(column, AnchorParam.Right, 0);
                block.SetHeight(heights[i]);
                // The column's bottom is re-tied from the section's bottom to its block's bottom,
                // so its height becomes the block's.
                column.RemoveConstraint(TargetParam.Bottom);
                column.SetBottom(block, AnchorParam.Bottom, 0);
                // Each column adds a minimum-height bound on the section, and the tallest, 120,
                // wins.
                section.AppendMinHeight(column, AnchorParam.Height, 0, 1);
            }
            // With its top constraint removed, the section keeps its bottom at 400 - 20 = 380 and
            // a height of 120, so its top is 260; the first column hangs from there and ends at
            // 260 + 50 = 310.
            section.RemoveConstraint(TargetParam.Top);
            view.Host.PerformLayout();

            Assert.Equal(120f, section.Height, 3);
            Assert.Equal(380f, section.P2Y, 3);
            Assert.Equal(260f, columns[0].P0Y, 3);
            Assert.Equal(310f, columns[0].P2Y, 3);
        }
    }
}
