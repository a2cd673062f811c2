using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.TemplateSpread;
using Xunit;
using AxisKind = GrapeCity.Documents.Excel.TemplateSpread.AxisKind;
using StyleSheet = GrapeCity.Documents.Excel.TemplateSpread.StyleSheet;
using PatternFill = GrapeCity.Documents.Excel.TemplateSpread.PatternFill;

namespace GrapeCity.Documents.Tests.Excel.Template
{
    // The template writer's output-side tables: styles shared by index, row sizes, merged-cell
    // rectangles and the regions of a template context.
    public class TemplateSpreadTests
    {
        private static CellStyleData Style(FontDefinition font) =>
            new CellStyleData { Properties = font, HasProperties = new PatternFill(), ReplaceOnMerge = new BorderDefinition() };

        // Making a bold form of a style adds a new entry: the style other cells hold keeps its
        // plain font and is still found again by value.
        [Fact]
        public void UpdatingAStyleLeavesTheSharedEntryAsItWas()
        {
            var styles = new StyleSheet();
            int plain = styles.AddStyle(Style(new FontDefinition { Json = "Arial" }));
            int bold = styles.UpdateStyle(plain, Style(new FontDefinition { Bold = true }));
            Assert.NotEqual(plain, bold);
            Assert.False(styles.GetStyle(plain).Properties.Bold);
            Assert.True(styles.GetStyle(bold).Properties.Bold);
            Assert.Equal(plain, styles.AddStyle(Style(new FontDefinition { Json = "Arial" })));
        }

        // A row height set after the sizes were read shows in the next read.
        [Fact]
        public void RowSizesFollowAStyleSetAfterTheyWereRead()
        {
            var axis = new AxisLayout(new TemplateContext(null, false).Regions.Add("Sheet1"), AxisKind.Row);
            Assert.Equal(11.25, axis.ExportSizes().GetValue(0));
            axis.SetStyle(0, 2, new AxisData { Extent = 40 });
            Assert.Equal(30d, axis.ExportSizes().GetValue(1));
            Assert.Equal(11.25, axis.ExportSizes().GetValue(2));
        }

        // A cell inside a merged rectangle gives that rectangle; a cell outside all of them gives
        // none.
        [Fact]
        public void RectLookupGivesTheCoveringRectOrNone()
        {
            var set = new RangeSet();
            set.AddRect(new CellRange5(1, 1, 2, 2));
            Assert.Equal(new CellRange5(1, 1, 2, 2), set.RectOrNull(2, 2));
            Assert.Null(set.RectOrNull(5, 5));
            Assert.Equal(new CellRange5(1, 1, 2, 2), set.RectAt(1, 2));
            Assert.Equal(CellRange5.Empty, set.RectAt(5, 5));
        }

        // A second region under a name already taken is refused and not listed.
        [Fact]
        public void ARegionRefusedForItsNameIsNotListed()
        {
            var regions = new TemplateContext(null, false).Regions;
            regions.Add("Sheet1");
            Assert.Throws<System.ArgumentException>(() => regions.Add("Sheet1"));
            Assert.Equal(1, regions.RegionCount);
        }
    }
}
