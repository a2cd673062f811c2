/*
 * Runs each AnchorHelper conversion and checks its result: bar shapes and extended chart layouts
 * are written out and read back, marker chart types are mapped to their plain forms, cell values
 * are turned into plotted numbers, and scheme colour kinds are mapped to theme colours.
 */
using System;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Xunit;

namespace GrapeCity.Documents.Tests.Excel.Shapes
{
    // The chart type rules and model conversions a chart series asks (AnchorHelper): the bar shapes
    // and extended layouts go to the chart part and come back as they were, a type with markers
    // loses them, and cell values become the numbers a series plots.
    public class AnchorHelperTests
    {
        [Theory]
        [InlineData(BarShape.Box)]
        [InlineData(BarShape.Cylinder)]
        [InlineData(BarShape.ConeToPoint)]
        [InlineData(BarShape.ConeToMax)]
        [InlineData(BarShape.PyramidToPoint)]
        [InlineData(BarShape.PyramidToMax)]
        public void BarShapesComeBackFromThePart(BarShape shape)
        {
            // Each shape must survive the trip to the part's kind and back; two shapes that shared
            // a kind would fail here.
            Assert.Equal(shape, AnchorHelper.ToBarShape(AnchorHelper.ToBarShapeKind(shape)));
        }

        [Fact]
        public void ExtendedLayoutsComeBackAsTheirChartType()
        {
            foreach (ChartType type in new[] { ChartType.BoxWhisker, ChartType.Funnel, ChartType.Pareto,
                ChartType.RegionMap, ChartType.Sunburst, ChartType.Treemap, ChartType.Waterfall })
            {
                // These seven types each have their own layout, so the round trip is exact for all
                // of them.
                Assert.Equal(type, AnchorHelper.FromChartExType(AnchorHelper.ToChartExType(type)));
            }
            // A histogram is written as a clustered column layout and read back as a histogram.
            Assert.Equal(ChartExType.clusteredColumn, AnchorHelper.ToChartExType(ChartType.Histogram));
            // The clustered column layout therefore always reads back as a histogram, never as a
            // column chart.
            Assert.Equal(ChartType.Histogram, AnchorHelper.FromChartExType(ChartExType.clusteredColumn));
        }

        [Fact]
        public void TypesWithMarkersLoseThem()
        {
            Assert.Equal(ChartType.Line, AnchorHelper.WithoutMarkers(ChartType.LineMarkers));
            Assert.Equal(ChartType.LineStacked100, AnchorHelper.WithoutMarkers(ChartType.LineMarkersStacked100));
            Assert.Equal(ChartType.Radar, AnchorHelper.WithoutMarkers(ChartType.RadarMarkers));
            // For scatter the plain form is the explicit NoMarkers type, not a type with the word
            // removed.
            Assert.Equal(ChartType.XYScatterSmoothNoMarkers, AnchorHelper.WithoutMarkers(ChartType.XYScatterSmooth));
            // A type that has no markers comes back unchanged.
            Assert.Equal(ChartType.ColumnClustered, AnchorHelper.WithoutMarkers(ChartType.ColumnClustered));
        }

        [Fact]
        public void CellValuesBecomeNumbersWhereTheyAreOne()
        {
            double?[] numbers;
            // Trace: true becomes 1, "1e3" is parsed as 1000, the int 7 widens to 7.0, and a
            // DateTime becomes its OLE automation date.
            bool all = AnchorHelper.TryGetNumbers(new object[] { 2.5, true, "1e3", 7, new DateTime(1900, 1, 1) }, out numbers);
            Assert.True(all);
            Assert.Equal(new double?[] { 2.5, 1, 1000, 7, new DateTime(1900, 1, 1).ToOADate() }, numbers);

            all = AnchorHelper.TryGetNumbers(new object[] { "text", null, 3.0 }, out numbers);
            // A single text or null entry makes the result false, but the other entries are still
            // converted, so 3.0 keeps its place and the failures stay null.
            Assert.False(all);
            Assert.Equal(new double?[] { null, null, 3.0 }, numbers);
        }

        [Fact]
        public void SchemeColoursNameTheirThemeColour()
        {
            // Text and background scheme slots map to the Dark1 and Light1 theme colours.
            Assert.Equal(ThemeColor.Dark1, AnchorHelper.ToThemeColor(OoThemeColorKind.tx1));
            Assert.Equal(ThemeColor.Light1, AnchorHelper.ToThemeColor(OoThemeColorKind.bg1));
            Assert.Equal(ThemeColor.Accent4, AnchorHelper.ToThemeColor(OoThemeColorKind.accent4));
            Assert.Equal(ThemeColor.FollowedHyperlink, AnchorHelper.ToThemeColor(OoThemeColorKind.folHlink));
        }
    }
}
