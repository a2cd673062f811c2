/*
 * Checks how numbered shape paragraphs format their numbers in each a:buAutoNum scheme, including
 * letter, roman, full-width and East Asian forms, and how DateConverter turns dates into script
 * timestamps and back.
 */
using System;
using GrapeCity.Documents.Excel.ViewModel;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Shapes
{
    // A shape's numbered paragraphs print their numbers in the a:buAutoNum scheme; a chart's date
    // axis hands the engine script time values.
    public class AutoNumberFormatterTests
    {
        [Fact]
        public void NumbersInTheirSchemes()
        {
            Assert.Equal("1.", AutoNumberFormatter.Format("arabicperiod", 1));
            Assert.Equal("(3)", AutoNumberFormatter.Format("arabicparenboth", 3));
            Assert.Equal("12)", AutoNumberFormatter.Format("arabicparenr", 12));
            Assert.Equal("7", AutoNumberFormatter.Format("arabicplain", 7));
            Assert.Equal("c.", AutoNumberFormatter.Format("alphalcperiod", 3));
            // Past Z the letters run on, so 27 gives AA.
            Assert.Equal("AA)", AutoNumberFormatter.Format("alphaucparenr", 27));
            Assert.Equal("(iv)", AutoNumberFormatter.Format("romanlcparenboth", 4));
            Assert.Equal("XIV.", AutoNumberFormatter.Format("romanucperiod", 14));
            Assert.Equal("\u2462", AutoNumberFormatter.Format("circlenumdbplain", 3));
            // The "db" schemes use full-width characters for the digits and the period alike.
            Assert.Equal("\uFF11\uFF12\uFF0E", AutoNumberFormatter.Format("arabicdbperiod", 12));
            Assert.Equal("\u5341\u4E8C.", AutoNumberFormatter.Format("ea1chsperiod", 12));
            // In the "2minus" scheme the number sits between dashes, with spaces on both sides.
            Assert.Equal("- 2 -", AutoNumberFormatter.Format("arabic2minus", 2));
            // A number below 1 counts as 1.
            Assert.Equal("a.", AutoNumberFormatter.Format("alphalcperiod", 0));
        }

        [Fact]
        public void DatesAreScriptTimeValues()
        {
            // Timestamps are milliseconds from 1970-01-01, so that date gives 0.
            Assert.Equal(0d, DateConverter.ToTimestamp(new DateTime(1970, 1, 1)));
            // One day later is 24 × 60 × 60 × 1000 = 86400000.
            Assert.Equal(86400000d, DateConverter.ToTimestamp(new DateTime(1970, 1, 2)));
            // The round trip must keep the minutes, so whole-day rounding would fail here.
            Assert.Equal(new DateTime(2026, 12, 14, 8, 30, 0), DateConverter.FromTimestamp(DateConverter.ToTimestamp(new DateTime(2026, 12, 14, 8, 30, 0))));
        }
    }
}
