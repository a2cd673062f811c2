using System;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The chart type rules and model conversions the chart series (Drawing/ChartSeries.cs) asks
    /// by the letters of its version; the rules are ChartConverter's, named otherwise there.
    /// </summary>
    internal static partial class AnchorHelper
    {
        /// <summary>Bubble charts.</summary>
        public static bool au(ChartType t) => ChartConverter.IsBubble(t);

        /// <summary>Scatter charts.</summary>
        public static bool @as(ChartType t) => ChartConverter.IsScatter(t);

        /// <summary>3-D charts (a series cannot change between 2-D and 3-D, nor change axis group).</summary>
        public static bool ba(ChartType t) => ChartConverter.Is3D(t);

        /// <summary>The types a pivot chart's series may take.</summary>
        public static bool q(ChartType t) => ChartConverter.SupportsPivot(t);

        /// <summary>How many values make one x value (2 for scatters and bubbles).</summary>
        public static int b(ChartType t) => ChartConverter.GetXValuesDimension(t);

        /// <summary>The hierarchical charts (treemap, sunburst), whose categories come in levels.</summary>
        public static bool o(ChartType t) => ChartConverter.IsHierarchical(t);

        /// <summary>The charts with bins (histogram and pareto).</summary>
        public static bool HasBins(ChartType t) => t == ChartType.Histogram || t == ChartType.Pareto;

        /// <summary>
        /// The pie of pie and bar of pie charts: their first plot ends with one more point, the
        /// total of the points split off to the second plot.
        /// </summary>
        public static bool IsOfPie(ChartType t) => t == ChartType.PieOfPie || t == ChartType.BarOfPie;

        /// <summary>The types whose series are smoothed by default.</summary>
        public static bool IsSmoothByDefault(ChartType t) => t == ChartType.XYScatterSmooth || t == ChartType.XYScatterSmoothNoMarkers;

        /// <summary>The type that a type with markers becomes without them; other types stay.</summary>
        public static ChartType WithoutMarkers(ChartType t)
        {
            switch (t)
            {
                case ChartType.LineMarkers:
                    return ChartType.Line;
                case ChartType.LineMarkersStacked:
                    return ChartType.LineStacked;
                case ChartType.LineMarkersStacked100:
                    return ChartType.LineStacked100;
                case ChartType.RadarMarkers:
                    return ChartType.Radar;
                case ChartType.XYScatterLines:
                    return ChartType.XYScatterLinesNoMarkers;
                case ChartType.XYScatterSmooth:
                    return ChartType.XYScatterSmoothNoMarkers;
                default:
                    return t;
            }
        }

        /// <summary>The theme colour a colour style's scheme colour names.</summary>
        public static ThemeColor ToThemeColor(PresetColorName color)
        {
            switch (color)
            {
                case PresetColorName.bg1:
                case PresetColorName.lt1:
                    return ThemeColor.Light1;
                case PresetColorName.tx1:
                case PresetColorName.dk1:
                    return ThemeColor.Dark1;
                case PresetColorName.bg2:
                case PresetColorName.lt2:
                    return ThemeColor.Light2;
                case PresetColorName.tx2:
                case PresetColorName.dk2:
                    return ThemeColor.Dark2;
                case PresetColorName.accent1:
                    return ThemeColor.Accent1;
                case PresetColorName.accent2:
                    return ThemeColor.Accent2;
                case PresetColorName.accent3:
                    return ThemeColor.Accent3;
                case PresetColorName.accent4:
                    return ThemeColor.Accent4;
                case PresetColorName.accent5:
                    return ThemeColor.Accent5;
                case PresetColorName.accent6:
                    return ThemeColor.Accent6;
                case PresetColorName.hlink:
                    return ThemeColor.Hyperlink;
                case PresetColorName.folHlink:
                    return ThemeColor.FollowedHyperlink;
                default:
                    return ThemeColor.None;
            }
        }

        /// <summary>
        /// A cell value as a number: numbers and booleans as they are, text that parses as a number
        /// in the invariant form, dates as their serial number; nothing else.
        /// </summary>
        public static bool TryGetNumber(object value, out double? number)
        {
            number = null;
            switch (value)
            {
                case null:
                    return false;
                case double d:
                    number = d;
                    return true;
                case bool flag:
                    number = flag ? 1 : 0;
                    return true;
                case DateTime date:
                    number = date.ToOADate();
                    return true;
                case string text:
                    double parsed;
                    if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out parsed))
                    {
                        number = parsed;
                        return true;
                    }
                    return false;
                case IConvertible convertible when convertible.GetTypeCode() >= TypeCode.SByte && convertible.GetTypeCode() <= TypeCode.Decimal:
                    number = convertible.ToDouble(System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The values as numbers (TryGetNumber), null where one is not a number; whether all are.</summary>
        public static bool TryGetNumbers(object[] values, out double?[] numbers)
        {
            bool all = true;
            numbers = new double?[values == null ? 0 : values.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                double? number;
                if (!TryGetNumber(values[i], out number))
                {
                    all = false;
                }
                numbers[i] = number;
            }
            return all;
        }

        /// <summary>The layout id an extended series is written with for its chart type.</summary>
        public static ChartExType ToChartExType(ChartType t)
        {
            switch (t)
            {
                case ChartType.BoxWhisker:
                    return ChartExType.boxWhisker;
                case ChartType.Funnel:
                    return ChartExType.funnel;
                case ChartType.Pareto:
                    return ChartExType.paretoLine;
                case ChartType.RegionMap:
                    return ChartExType.regionMap;
                case ChartType.Sunburst:
                    return ChartExType.sunburst;
                case ChartType.Treemap:
                    return ChartExType.treemap;
                case ChartType.Waterfall:
                    return ChartExType.waterfall;
                default:
                    return ChartExType.clusteredColumn;
            }
        }

        /// <summary>The chart type of an extended series' layout id (a histogram's is clusteredColumn).</summary>
        public static ChartType FromChartExType(ChartExType layout)
        {
            switch (layout)
            {
                case ChartExType.boxWhisker:
                    return ChartType.BoxWhisker;
                case ChartExType.funnel:
                    return ChartType.Funnel;
                case ChartExType.paretoLine:
                    return ChartType.Pareto;
                case ChartExType.regionMap:
                    return ChartType.RegionMap;
                case ChartExType.sunburst:
                    return ChartType.Sunburst;
                case ChartExType.treemap:
                    return ChartType.Treemap;
                case ChartExType.waterfall:
                    return ChartType.Waterfall;
                default:
                    return ChartType.Histogram;
            }
        }

        /// <summary>The model's shape of a bar (c:shape).</summary>
        public static BarShapeKind ToBarShapeKind(BarShape shape)
        {
            switch (shape)
            {
                case BarShape.Cylinder:
                    return BarShapeKind.cylinder;
                case BarShape.ConeToPoint:
                    return BarShapeKind.cone;
                case BarShape.ConeToMax:
                    return BarShapeKind.coneToMax;
                case BarShape.PyramidToPoint:
                    return BarShapeKind.pyramid;
                case BarShape.PyramidToMax:
                    return BarShapeKind.pyramidToMax;
                default:
                    return BarShapeKind.box;
            }
        }

        /// <summary>The bar shape of the model's c:shape.</summary>
        public static BarShape ToBarShape(BarShapeKind shape)
        {
            switch (shape)
            {
                case BarShapeKind.cylinder:
                    return BarShape.Cylinder;
                case BarShapeKind.cone:
                    return BarShape.ConeToPoint;
                case BarShapeKind.coneToMax:
                    return BarShape.ConeToMax;
                case BarShapeKind.pyramid:
                    return BarShape.PyramidToPoint;
                case BarShapeKind.pyramidToMax:
                    return BarShape.PyramidToMax;
                default:
                    return BarShape.Box;
            }
        }

        /// <summary>The model's picture format of a series' picture fill layout.</summary>
        public static PictureLayoutKind ToPictureLayoutKind(DrawingPictureType type) =>
            type == DrawingPictureType.StackScale ? PictureLayoutKind.stackScale : PictureLayoutKind.stretch;

        /// <summary>
        /// A series' picture fill layout from the model's picture format: stacked pictures are
        /// stacked and scaled, as the series keeps only those two.
        /// </summary>
        public static DrawingPictureType ToPictureType(PictureLayoutKind kind) =>
            kind == PictureLayoutKind.stretch ? DrawingPictureType.Stretch : DrawingPictureType.StackScale;
    }
}
