/*
 * Runs TextLayout on DejaVu Sans and checks the results against the font's own metrics. Width sums
 * cmap-mapped hmtx advances scaled to the font size, which is exact as long as no kerning applies.
 * Each test appends formatted text, calls PerformLayout and reads lines, glyph runs, positions and
 * code point indices. Re-running PerformLayout after changing a property is how each option's
 * effect is measured. The cases cover wrapping, alignment, trimming, spacing, bidirectional order,
 * shaping, splitting and tab stops. At a resolution of 72 all lengths are in points, so a font
 * size equals its em.
 */
using System.Linq;
using GrapeCity.Documents.Text;
using Xunit;

namespace GrapeCity.Documents.Tests.Drawing.Typesetting
{
    public class TextLayoutTests
    {
        /// <summary>
        /// Loaded once and shared by every test in the class.
        /// </summary>
        static readonly Font DejaVu = Font.FromFile("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", true);

        /// <summary>
        /// Sums the glyph advances of each char in font units and scales them by size / UnitsPerEm.
        /// It applies no kerning and maps each char on its own.
        /// </summary>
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
            // The first line's baseline sits one ascender below the top: ascender × 12 /
            // UnitsPerEm.
            Assert.Equal(DejaVu.HorizontalAscender * 12f / DejaVu.UnitsPerEm, line.Baseline, 3);
            Assert.Equal(5, line.GlyphRuns[0].GlyphCount);
            tl.Append("\U0001F600!");
            tl.AppendInlineObject(null, 5, 5);
            // GetText counts code points, not UTF-16 units. From index 3 it takes 'l', 'o', the
            // emoji (one code point), '!' and U+FFFC for the inline object.
            Assert.Equal("lo\U0001F600!\uFFFC", tl.GetText(3, 5));
        }

        [Fact]
        public void AdvanceFactorScalesGlyphsAndJustifyLastLineStretchesTheLastLine()
        {
            var scaled = new TextLayout(72);
            scaled.Append("Hello", new TextFormat { Font = DejaVu, FontSize = 12, GlyphAdvanceFactor = 2 });
            scaled.PerformLayout();
            // An advance factor of 2 doubles every glyph advance, so the width doubles.
            Assert.Equal(Width("Hello", 12) * 2, scaled.ContentWidth, 3);

            var format = new TextFormat { Font = DejaVu, FontSize = 12 };
            var tl = new TextLayout(72) { MaxWidth = 200, TextAlignment = TextAlignment.Justified };
            tl.Append("ab cd", format);
            tl.PerformLayout();
            // A single line is also the paragraph's last line, so plain justification leaves it at
            // its natural width.
            Assert.Equal(Width("ab cd", 12), tl.Lines[0].Width, 3);
            tl.JustifyLastLine = true;
            tl.PerformLayout();
            // With JustifyLastLine the same line is stretched to the full MaxWidth of 200.
            Assert.Equal(200, tl.Lines[0].Width, 3);
        }

        [Fact]
        public void TrimmingCutsAnOverlongLineBeforeAnEllipsis()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 12 };
            TextLayout Trimmed(TrimmingGranularity granularity)
            {
                // The width holds exactly "Hello wo…". NoWrap keeps "Hello world" on one overlong
                // line so trimming has to act.
                var tl = new TextLayout(72) { MaxWidth = Width("Hello wo\u2026", 12), WrapMode = WrapMode.NoWrap, TrimmingGranularity = granularity };
                tl.Append("Hello world", format);
                tl.PerformLayout();
                return tl;
            }
            // Without a granularity no ellipsis is added and the line stays one glyph run.
            Assert.Single(Trimmed(TrimmingGranularity.None).Lines[0].GlyphRuns);
            var chars = Trimmed(TrimmingGranularity.Character).Lines[0];
            var ellipsis = chars.GlyphRuns.Last();
            Assert.True(ellipsis.IsEllipsis);
            // The kept text is as long as fits with the ellipsis: "Hello wo"; by words it ends with "Hello".
            Assert.Equal(Width("Hello wo\u2026", 12), chars.Width, 3);
            // Word granularity cuts back to the last whole word, leaving "Hello…".
            Assert.Equal(Width("Hello\u2026", 12), Trimmed(TrimmingGranularity.Word).Lines[0].Width, 3);
        }

        [Fact]
        public void ExcelStrategiesMeasureLinesWithTheirAscentAndNoGap()
        {
            // Scale from font units to a 12-point size.
            float k = 12f / DejaVu.UnitsPerEm;
            var hhea = DejaVu.CreateFontTables(TableTag.hhea).HorizontalHeader;
            float Baseline(TextExtensionStrategy strategy)
            {
                var tl = new TextLayout(72) { TextExtensionStrategy = strategy };
                tl.Append("Hg", new TextFormat { Font = DejaVu, FontSize = 12 });
                tl.PerformLayout();
                return tl.Lines[0].Baseline;
            }
            // The Normal strategy puts the baseline at the font's horizontal ascender.
            Assert.Equal(DejaVu.HorizontalAscender * k, Baseline(TextExtensionStrategy.Normal), 3);
            // Off Windows: Excel takes the hhea ascent, EastAsianExcel the OS/2 typographic one.
            Assert.Equal(hhea.AscenderValue * k, Baseline(TextExtensionStrategy.Excel), 3);
            Assert.Equal(DejaVu.TypographicAscender * k, Baseline(TextExtensionStrategy.EastAsianExcel), 3);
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
            // The spacing of 6 goes after the first paragraph's last line, moving the second line
            // down by 6 and adding 6 to its Spacing.
            Assert.Equal(plain.Lines[1].Position + 6, spaced.Lines[1].Position, 3);
            Assert.Equal(plain.Lines[1].Spacing + 6, spaced.Lines[1].Spacing, 3);
            // Paragraph spacing alone adds no anchors.
            Assert.False(spaced.HasAnchors);

            // Exact and minimal spacing are the distance from line to line, gap included.
            var exact = new TextLayout(72) { UniformLineSpacing = 20 };
            exact.Append("A\r\nB\r\n\r\nC", format);
            exact.PerformLayout();
            Assert.Equal(20, exact.Lines[1].Position - exact.Lines[0].Position, 3);
            // The empty paragraph between B and C is a line too, and it also gets the 20-point
            // pitch.
            Assert.Equal(20, exact.Lines[3].Position - exact.Lines[2].Position, 3);
            float pitch = plain.Lines[1].Position - plain.Lines[0].Position;
            // A minimum below the natural pitch changes nothing; the pitch stays as it was.
            var atLeast = new TextLayout(72) { MinimalLineSpacing = pitch - 0.5f };
            atLeast.Append("A\r\nB", format);
            atLeast.PerformLayout();
            Assert.Equal(pitch, atLeast.Lines[1].Position - atLeast.Lines[0].Position, 3);
            // A minimum above the pitch raises the distance to that minimum.
            atLeast.MinimalLineSpacing = pitch + 5;
            atLeast.PerformLayout();
            Assert.Equal(pitch + 5, atLeast.Lines[1].Position - atLeast.Lines[0].Position, 3);
        }

        /// <summary>
        /// Lists the code point index of each glyph from left to right across the line's runs.
        /// </summary>
        static int[] VisualCodePoints(TextLine line)
        {
            var list = new System.Collections.Generic.List<int>();
            // A right-to-left run holds its glyphs in logical order, from its right end.
            foreach (var run in line.GlyphRuns)
            {
                var codes = run.Glyphs.Select(g => g.CodePointIndex);
                list.AddRange(run.RightToLeft ? codes.Reverse() : codes);
            }
            return list.ToArray();
        }

        [Fact]
        public void RightToLeftTextIsPutInVisualOrder()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            // Left-to-right paragraph: the Hebrew word reads from the right, in a run of its own.
            var ltr = new TextLayout(72);
            ltr.Append("ab \u05D0\u05D1\u05D2 (c)", format);
            ltr.PerformLayout();
            // Indices: a0 b1 space2, Hebrew 3–5, space6, (7 c8 )9. Only the Hebrew letters are
            // reversed, into a run of their own starting at index 3.
            Assert.Equal(new[] { 0, 1, 2, 5, 4, 3, 6, 7, 8, 9 }, VisualCodePoints(ltr.Lines[0]));
            Assert.Contains(ltr.Lines[0].GlyphRuns, r => r.RightToLeft && r.CodePointIndex == 3 && r.GlyphCount == 3);

            // Right-to-left paragraph: the Latin word goes to the left of the Hebrew one, the line
            // is aligned to the right edge, and a bracket is mirrored.
            var rtl = new TextLayout(72) { RightToLeft = true, MaxWidth = 200 };
            rtl.Append("\u05D0\u05D1\u05D2 abc (", format);
            rtl.PerformLayout();
            var line = rtl.Lines[0];
            // Indices: Hebrew 0–2, space3, a4 b5 c6, space7, (8. Read from the left: the bracket,
            // the space, "abc" in order, the space, then the Hebrew letters reversed.
            Assert.Equal(new[] { 8, 7, 4, 5, 6, 3, 2, 1, 0 }, VisualCodePoints(line));
            // In a right-to-left paragraph the line ends at the right edge, MaxWidth 200.
            Assert.Equal(200, line.X + line.Width, 2);
            // Trailing spaces of a right-to-left line hang at its left, outside the content.
            var hanging = new TextLayout(72) { RightToLeft = true, MaxWidth = 200 };
            hanging.Append("\u05D0\u05D1   ", format);
            hanging.PerformLayout();
            Assert.Equal(200, hanging.ContentX + hanging.ContentWidth, 2);
            // The trailing spaces lie outside the content box, to the left of ContentX.
            Assert.True(hanging.Lines[0].X < hanging.ContentX);
            var tables = DejaVu.CreateFontTables(TableTag.cmap, TableTag.hmtx);
            // The '(' at index 8 is drawn with the glyph of ')' (mirroring), and it is the
            // leftmost run.
            Assert.Equal(tables.MapChar(')'), line.GlyphRuns[0].Glyphs.Single(g => g.CodePointIndex == 8).GlyphIndex);
            // The run's offset is its right end.
            var hebrew = line.GlyphRuns.Single(r => r.CodePointIndex == 0);
            Assert.True(hebrew.RightToLeft);
            // The Hebrew run is rightmost, so its offset, which is its right end, equals the line
            // width.
            Assert.Equal(line.Width, hebrew.Offset, 2);
            Assert.Equal(0, hebrew.FirstGlyph.CodePointIndex);

            // A list label with a right-to-left mark after it (as the Word layout writes them)
            // keeps its order.
            var label = new TextLayout(72);
            label.Append("1.\u200FText", format);
            label.PerformLayout();
            // The digits, period, mark and Latin word stay in logical order.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, VisualCodePoints(label.Lines[0]));

            // Plain left-to-right text is left as it is.
            var plain = new TextLayout(72);
            plain.Append("a (b)", format);
            plain.PerformLayout();
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, VisualCodePoints(plain.Lines[0]));
            Assert.All(plain.Lines[0].GlyphRuns, r => Assert.False(r.RightToLeft));
        }

        [Fact]
        public void CodePointsAndTheirFormatsWithResolvedFonts()
        {
            var liberation = Font.FromFile("/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf");
            var format = new TextFormat { Font = liberation ?? DejaVu, FontSize = 10 };
            var tl = new TextLayout(72);
            tl.Append("a\r\n\U0001D400\u2200", format);
            tl.AppendInlineObject("x", 4, 4);
            // The code points hold the surrogate pair as one value, the CR and LF as two, and
            // U+FFFC for the inline object: six in all.
            Assert.Equal(new[] { 'a', '\r', '\n', 0x1D400, 0x2200, 0xFFFC }, tl.CodePoints);
            // Before layout the formats are the ones appended.
            Assert.Same(format, tl.CodePointFormats[4]);
            tl.PerformLayout();
            Assert.Single(tl.InlineObjects);
            var formats = tl.CodePointFormats;
            Assert.Equal(6, formats.Length);
            // CR and LF share one format entry.
            Assert.Same(formats[1], formats[2]);
            // Each code point's font is one that has its glyph (a fallback font where needed).
            Assert.True(formats[4].Font.ContainsCodePoint(0x2200));
            // The font size carries over to the fallback format.
            Assert.Equal(10, formats[4].FontSize);

            // All glyphs are linked in text order, across runs and lines.
            var g = tl.GlyphLinkedList;
            var seen = new System.Collections.Generic.List<int>();
            // Walks GlyphCount links from the first glyph. The link after the last glyph must be
            // null, and the indices must never go down.
            for (int i = 0; i < tl.GlyphCount; i++, g = g.NextGlyph)
                seen.Add(g.CodePointIndex);
            Assert.Null(g);
            Assert.Equal(seen.OrderBy(x => x), seen);
            Assert.Equal(tl.Lines.Sum(l => l.GlyphRuns.Sum(r => r.GlyphCount)), seen.Count);
        }

        sealed class Tag : IGcTag { }

        [Fact]
        public void TaggedRunsCarryTheirTagsOnTheirGlyphRunsAndTheFirstLineCanTakeItsGap()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10, LineGap = 4 };
            Tag a = new Tag(), b = new Tag();
            var tl = new TextLayout(72);
            tl.Append("one ", format, a);
            tl.Append("two", format, b);
            tl.PerformLayout();
            // Each run's format carries the tag passed with its text.
            Assert.Equal(new object[] { a, b }, tl.Lines[0].GlyphRuns.Select(r => r.Format.GcTag));
            // The format passed in keeps no tag, so tagging works on the layout's own copy of the
            // format.
            Assert.Null(format.GcTag);

            // By default the first line sits at the top, with its line gap left out.
            Assert.Equal(0, tl.Lines[0].Position, 3);
            tl.LineGapBeforeFirstLine = true;
            tl.PerformLayout();
            // With LineGapBeforeFirstLine the line gap of 4 comes first.
            Assert.Equal(4, tl.Lines[0].Position, 3);
        }

        [Fact]
        public void LetterSpacingIsInTheGlyphAdvances()
        {
            var tl = new TextLayout(72);
            tl.Append("Wave", new TextFormat { Font = DejaVu, FontSize = 20, GlyphAdvanceOffset = 3, CharWidthFactor = 0.8f });
            tl.PerformLayout();
            var run = tl.Lines[0].GlyphRuns[0];
            float placed = run.Glyphs.Sum(g => g.GlyphAdvance) * run.FontUnitsToSize * 0.8f;
            // The run length equals the sum of the glyph advances scaled by FontUnitsToSize and
            // the 0.8 width factor, to whole units.
            Assert.Equal(run.Length, placed, 0);
            var plain = new TextLayout(72);
            plain.Append("Wave", new TextFormat { Font = DejaVu, FontSize = 20, CharWidthFactor = 0.8f });
            plain.PerformLayout();
            // The offset adds 3 per glyph, unaffected by the 0.8 factor: 4 glyphs × 3 = 12.
            Assert.Equal(4 * 3, run.Length - plain.Lines[0].GlyphRuns[0].Length, 2);
        }

        [Fact]
        public void ArabicLettersTakeTheirJoiningForms()
        {
            var tables = DejaVu.CreateFontTables(TableTag.cmap);
            var tl = new TextLayout(72);
            // beh yeh teh, then alef (joins only the letter before it) and beh alone.
            tl.Append("\u0628\u064A\u062A \u0627\u0628", new TextFormat { Font = DejaVu, FontSize = 10 });
            tl.PerformLayout();
            var glyphs = tl.Lines[0].GlyphRuns.SelectMany(r => r.Glyphs).ToDictionary(g => g.CodePointIndex, g => g.GlyphIndex);
            // The presentation forms the font maps to the same glyphs: initial, medial, final, isolated.
            Assert.NotEqual(tables.MapChar(0x0628), glyphs[0]);
            // Beh at the start joins forward only, so it takes its initial form U+FE91 instead of
            // its own glyph.
            Assert.Equal(tables.MapChar(0xFE91), glyphs[0]);
            // Yeh between two letters takes its medial form, and teh before the space takes its
            // final form.
            Assert.Equal(tables.MapChar(0xFEF4), glyphs[1]);
            Assert.Equal(tables.MapChar(0xFE96), glyphs[2]);
            // Alef comes after a space and beh follows alef, which joins only to the letter before
            // it, so both stay isolated.
            Assert.Equal(tables.MapChar(0x0627), glyphs[4]);
            Assert.Equal(tables.MapChar(0x0628), glyphs[5]);

            // Lam with alef is one required ligature glyph showing both code points.
            var lamAlef = new TextLayout(72);
            lamAlef.Append("\u0644\u0627", new TextFormat { Font = DejaVu, FontSize = 10 });
            lamAlef.PerformLayout();
            var lig = Assert.Single(lamAlef.Lines[0].GlyphRuns.SelectMany(r => r.Glyphs));
            // Lam followed by alef becomes the single ligature glyph U+FEFB, standing for two code
            // points (one extra).
            Assert.Equal(tables.MapChar(0xFEFB), lig.GlyphIndex);
            Assert.Equal(1, lig.ExtraCodePointCount);
        }

        [Fact]
        public void SoftHyphenShowsOnlyWhereTheLineBreaks()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            var wide = new TextLayout(72);
            wide.Append("hyphen\u00ADation", format);
            wide.PerformLayout();
            // An unbroken soft hyphen takes no width: the width is that of "hyphenation".
            Assert.Equal(Width("hyphenation", 10), wide.ContentWidth, 2);

            // The width holds "hyphenat", so the word cannot stay on one line and breaks at the
            // soft hyphen.
            var narrow = new TextLayout(72) { MaxWidth = Width("hyphenat", 10) };
            narrow.Append("hyphen\u00ADation", format);
            narrow.PerformLayout();
            Assert.Equal(2, narrow.Lines.Count);
            var tables = DejaVu.CreateFontTables(TableTag.cmap);
            var last = narrow.Lines[0].GlyphRuns.Last().LastGlyph;
            // The first line ends on the soft hyphen itself (index 6), shown with the U+2010 glyph
            // and a real advance.
            Assert.Equal(6, last.CodePointIndex);
            Assert.Equal(tables.MapChar(0x2010), last.GlyphIndex);
            Assert.True(last.GlyphAdvance > 0);

            // Zero width space and direction marks take no room; the line may break at the former.
            var marks = new TextLayout(72) { MaxWidth = Width("hyphenat", 10) };
            marks.Append("\u200Fhyphen\u200Bation", format);
            marks.PerformLayout();
            Assert.Equal(2, marks.Lines.Count);
            // The right-to-left mark and the zero width space add no width, and the line breaks at
            // the zero width space after "hyphen".
            Assert.Equal(Width("hyphen", 10), marks.Lines[0].Width, 2);
            Assert.False(marks.HasMissingGlyphs);
        }

        [Fact]
        public void WrapsBetweenWordsAndAlignsLines()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            // The width holds "Hello Wor", so "World" moves to the next line.
            var tl = new TextLayout(72) { MaxWidth = Width("Hello Wor", 10), TextAlignment = TextAlignment.Trailing };
            tl.Append("Hello World\r\nX", format);
            tl.PerformLayout();
            Assert.Equal(3, tl.Lines.Count);
            // The second line starts at "World", index 6, after "Hello " including its space.
            Assert.Equal(6, tl.Lines[1].CodePointIndex);
            Assert.True(tl.Lines[1].Position > tl.Lines[0].Position);
            // Right aligned: each line ends at the layout's width (trailing spaces hang).
            Assert.Equal(tl.MaxWidth.Value, tl.Lines[0].X + tl.Lines[0].Width, 2);
            Assert.Equal(tl.MaxWidth.Value, tl.Lines[2].X + tl.Lines[2].Width, 2);
            Assert.True(tl.Lines[0].LastLineInParagraph == false && tl.Lines[1].LastLineInParagraph);
            // A CRLF is one line break; the line after it starts at the code point after the LF.
            Assert.Equal(13, tl.Lines[2].CodePointIndex);
            // Indices 11 and 12 are CR and LF, so "X" starts at 13.
            Assert.Equal("X", tl.GetText(tl.Lines[2].CodePointIndex, 1));

            // A word longer than the width is broken between characters.
            var narrow = new TextLayout(72) { MaxWidth = Width("Hel", 10) };
            narrow.Append("Hello", format);
            narrow.PerformLayout();
            // "Hello" does not fit in the width of "Hel" and is broken between characters into two
            // lines.
            Assert.Equal(2, narrow.Lines.Count);

            // Lines that do not fit the height are dropped by Truncate.
            var tall = new TextLayout(72) { MaxHeight = 15 };
            tall.Append("a\nb\nc", format);
            tall.PerformLayout();
            // Three lines of about 11.6 points each exceed a height of 15, and Truncate keeps only
            // the first.
            Assert.True(tall.Truncate(TrimmingGranularity.None));
            Assert.Single(tall.Lines);
        }
    

        [Fact]
        public void SplitKeepsTheLinesThatFitAndLaysOutTheRest()
        {
            var format = new TextFormat { Font = DejaVu, FontSize = 10 };
            // One line's height from the ascender and descender, with no gap.
            float lineHeight = (DejaVu.HorizontalAscender + DejaVu.HorizontalDescender) * 10f / DejaVu.UnitsPerEm;
            var tl = new TextLayout(72) { MaxHeight = lineHeight * 2.5f };
            tl.Append("one\ntwo\nthree\nfour", format);
            tl.PerformLayout();
            // A height of 2.5 lines keeps two lines. The rest gets the last two, laid out again
            // with RestMaxHeight 100.
            Assert.Equal(SplitResult.Split, tl.Split(new TextSplitOptions { RestMaxHeight = 100 }, out var rest));
            Assert.Equal(2, tl.Lines.Count);
            Assert.Equal(2, rest.Lines.Count);
            // The rest starts with "three", five glyphs.
            Assert.True(rest.Lines[0].GlyphRuns[0].GlyphCount == 5);
            // Joining the rest back gives all four lines again.
            tl.JoinSplit(rest);
            Assert.Equal(4, tl.Lines.Count);

            // Keeping a paragraph's lines together moves the whole paragraph to the rest.
            var wrapped = new TextLayout(72) { MaxWidth = 30, MaxHeight = lineHeight * 1.5f };
            wrapped.Append("aaa bbb ccc", format);
            wrapped.PerformLayout();
            // The paragraph wraps to more lines than one and a half fit. Kept together it cannot
            // be split, so no rest is created.
            Assert.Equal(SplitResult.CannotSplit, wrapped.Split(new TextSplitOptions { KeepParagraphLinesTogether = true }, out var none));
            Assert.Null(none);
            // The two rest lines fit within the rest's height of 100.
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
            // Runs: "a", tab, "b", tab, "42".
            tl.Append("a\tb\t42", format);
            tl.PerformLayout();
            var runs = tl.Lines[0].GlyphRuns;
            // 'b' starts at the first stop; "42" ends at the second one, right aligned.
            Assert.Equal(100f, runs[2].Offset + tl.Lines[0].X - tl.MarginLeft, 2);
            // For a trailing stop the text ends at the stop: offset plus length of "42" equals
            // 200.
            Assert.Equal(200f, runs[4].Offset + runs[4].Length + tl.Lines[0].X - tl.MarginLeft, 2);
            // The leader belongs to the tab run that reaches the stop.
            Assert.Equal(TabStopLeader.Dot, runs[3].TabStop.Leader);
            // Past the last stop, a tab goes to the next default stop.
            var plain = new TextLayout(72) { DefaultTabStops = 50 };
            plain.Append("a\tb", format);
            plain.PerformLayout();
            // With no explicit stops, "b" goes to the first default stop at 50.
            Assert.Equal(50f, plain.Lines[0].GlyphRuns[2].Offset, 2);
        }
    }
}
