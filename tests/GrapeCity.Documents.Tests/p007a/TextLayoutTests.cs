using System.Linq;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.p007a
{
    public class TextLayoutTests
    {
        static readonly Font DejaVu = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", true);

        static float Width(string s, float size)
        {
            var t = DejaVu.CreateFontTables(TableTag.cmap, TableTag.hmtx);
            return s.Sum(c => t.GetGlyphWidth(t.MapChar(c))) * size / DejaVu.UnitsPerEm;
        }

        [Fact]
        public void LaysOutOneLineWithTheFontsAdvancesAndAscent()
        {
            var tl = new TextLayout(72);
            tl.Append("Hello", new TextFormat { Font = DejaVu, FontSize = 12 });
            Assert.True(tl.PerformLayout());
            var line = Assert.Single(tl.Lines);
            // No pair of "Hello" is kerned in DejaVu Sans, so the width is the sum of the advances.
            Assert.Equal(Width("Hello", 12), tl.ContentWidth, 3);
            Assert.Equal(DejaVu.HorizontalAscender * 12f / DejaVu.UnitsPerEm, line.Baseline, 3);
            Assert.Equal(5, line.GlyphRuns[0].GlyphCount);
            tl.Append("\U0001F600!");
            tl.AppendInlineObject(null, 5, 5);
            Assert.Equal("lo\U0001F600!\uFFFC", tl.GetText(3, 5));
        }

        [Fact]
        public void ParagraphSpacingFollowsEachParagraphsLastLine()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            var plain = new TextLayout(72);
            plain.Append("A\r\nB", format);
            plain.PerformLayout();
            var spaced = new TextLayout(72) { ParagraphSpacing = 6 };
            spaced.Append("A\r\nB", format);
            spaced.PerformLayout();
            Assert.Equal(plain.Lines[1].Position + 6, spaced.Lines[1].Position, 3);
            Assert.Equal(plain.Lines[1].Spacing + 6, spaced.Lines[1].Spacing, 3);
            Assert.False(spaced.HasAnchors);
        }

        [Fact]
        public void WrapsBetweenWordsAndAlignsLines()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            var tl = new TextLayout(72) { MaxWidth = Width("Hello Wor", 10), TextAlignment = TextAlignment.Trailing };
            tl.Append("Hello World\r\nX", format);
            tl.PerformLayout();
            Assert.Equal(3, tl.Lines.Count);
            Assert.Equal(6, tl.Lines[1].CodePointIndex);
            Assert.True(tl.Lines[1].Position > tl.Lines[0].Position);
            // Right aligned: each line ends at the layout's width (trailing spaces hang).
            Assert.Equal(tl.MaxWidth.Value, tl.Lines[0].X + tl.Lines[0].Width, 2);
            Assert.Equal(tl.MaxWidth.Value, tl.Lines[2].X + tl.Lines[2].Width, 2);
            Assert.True(tl.Lines[0].LastLineInParagraph == false && tl.Lines[1].LastLineInParagraph);
            // A CRLF is one line break; the line after it starts at the code point after the LF.
            Assert.Equal(13, tl.Lines[2].CodePointIndex);
            Assert.Equal("X", tl.GetText(tl.Lines[2].CodePointIndex, 1));

            // A word longer than the width is broken between characters.
            var narrow = new TextLayout(72) { MaxWidth = Width("Hel", 10) };
            narrow.Append("Hello", format);
            narrow.PerformLayout();
            Assert.Equal(2, narrow.Lines.Count);

            // Lines that do not fit the height are dropped by Truncate.
            var tall = new TextLayout(72) { MaxHeight = 15 };
            tall.Append("a\nb\nc", format);
            tall.PerformLayout();
            Assert.True(tall.Truncate(TrimmingGranularity.None));
            Assert.Single(tall.Lines);
        }
    

        [Fact]
        public void SplitKeepsTheLinesThatFitAndLaysOutTheRest()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            float lineHeight = (DejaVu.HorizontalAscender + DejaVu.HorizontalDescender) * 10f / DejaVu.UnitsPerEm;
            var tl = new TextLayout(72) { MaxHeight = lineHeight * 2.5f };
            tl.Append("one\ntwo\nthree\nfour", format);
            tl.PerformLayout();
            Assert.Equal(SplitResult.Split, tl.Split(new TextSplitOptions { RestMaxHeight = 100 }, out var rest));
            Assert.Equal(2, tl.Lines.Count);
            Assert.Equal(2, rest.Lines.Count);
            Assert.True(rest.Lines[0].GlyphRuns[0].GlyphCount == 5);
            tl.JoinSplit(rest);
            Assert.Equal(4, tl.Lines.Count);

            // Keeping a paragraph's lines together moves the whole paragraph to the rest.
            var wrapped = new TextLayout(72) { MaxWidth = 30, MaxHeight = lineHeight * 1.5f };
            wrapped.Append("aaa bbb ccc", format);
            wrapped.PerformLayout();
            Assert.Equal(SplitResult.CannotSplit, wrapped.Split(new TextSplitOptions { KeepParagraphLinesTogether = true }, out var none));
            Assert.Null(none);
            Assert.Equal(SplitResult.FitAll, rest.Split(new TextSplitOptions(), out _));
        }
    

        [Fact]
        public void TabsGoToTheirStopsAlignedAsTheStopSays()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            var tl = new TextLayout(72) { MarginLeft = 10 };
            tl.TabStops = new System.Collections.Generic.List<TabStop>
            {
                new TabStop(100, TabStopAlignment.Leading),
                new TabStop(200, TabStopAlignment.Trailing, TabStopLeader.Dot),
            };
            tl.Append("a\tb\t42", format);
            tl.PerformLayout();
            var runs = tl.Lines[0].GlyphRuns;
            // 'b' starts at the first stop; "42" ends at the second one, right aligned.
            Assert.Equal(100f, runs[2].Offset + tl.Lines[0].X - tl.MarginLeft, 2);
            Assert.Equal(200f, runs[4].Offset + runs[4].Length + tl.Lines[0].X - tl.MarginLeft, 2);
            Assert.Equal(TabStopLeader.Dot, runs[3].TabStop.Leader);
            // Past the last stop, a tab goes to the next default stop.
            var plain = new TextLayout(72) { DefaultTabStops = 50 };
            plain.Append("a\tb", format);
            plain.PerformLayout();
            Assert.Equal(50f, plain.Lines[0].GlyphRuns[2].Offset, 2);
        }
    }
}
