using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel.Drawing
{
    /// <summary>
    /// The rules of chart types a series asks by its version's letters (which types have text
    /// titles, default labels, markers, lines, fills, error bars), the marker conversions, and the
    /// reading of a series' cells from the sheet (values, formats, whether the categories are
    /// dates), with hidden rows and columns left out when the chart plots visible cells only.
    /// </summary>
    internal static partial class AnchorHelper
    {
        /// <summary>Extended (chartex) types: their series have a text title.</summary>
        public static bool e(ChartType t) => ChartConverter.IsChartEx(t);

        /// <summary>Funnel charts start with data labels shown.</summary>
        public static bool IsFunnel(ChartType t) => t == ChartType.Funnel;

        /// <summary>Waterfall charts start with data labels shown.</summary>
        public static bool IsWaterfall(ChartType t) => t == ChartType.Waterfall;

        /// <summary>A combination chart is no type a series can take.</summary>
        public static bool IsCombo(ChartType t) => t == ChartType.Combo;

        /// <summary>Stock types: a series cannot take one alone, and their series draw no line.</summary>
        public static bool bg(ChartType t) => ChartConverter.IsStock(t);

        /// <summary>Types that can show error bars: 2-D area, bar, column, line, scatter and bubble charts.</summary>
        public static bool SupportsErrorBars(ChartType t)
        {
            if (ChartConverter.Is3D(t) || ChartConverter.IsStock(t))
            {
                return false;
            }
            return ChartConverter.IsArea(t) || ChartConverter.IsBar(t) || ChartConverter.IsColumn(t) || ChartConverter.IsLine(t) || ChartConverter.IsScatter(t) || ChartConverter.IsBubble(t);
        }

        /// <summary>Types whose series are drawn as lines (lines, scatter, radar): their line takes the series colour.</summary>
        public static bool DrawsSeriesAsLines(ChartType t) => !ChartConverter.IsStock(t) && (ChartConverter.IsLine(t) || ChartConverter.IsScatter(t) || ChartConverter.IsRadarLike(t));

        /// <summary>Line and radar types: their lines are 2.25 points wide.</summary>
        public static bool IsLineOrRadar(ChartType t) => !ChartConverter.IsStock(t) && (ChartConverter.IsLine(t) || ChartConverter.IsRadarLike(t));

        /// <summary>Types whose points are filled shapes: their fill takes the series colour.</summary>
        public static bool HasFilledPoints(ChartType t) => !ChartConverter.IsStock(t) && (!DrawsSeriesAsLines(t) || t == ChartType.RadarFilled);

        /// <summary>Types whose points have markers: the marker's fill and line take the series colour.</summary>
        public static bool HasMarkers(ChartType t)
        {
            switch (t)
            {
                case ChartType.LineMarkers:
                case ChartType.LineMarkersStacked:
                case ChartType.LineMarkersStacked100:
                case ChartType.XYScatter:
                case ChartType.XYScatterLines:
                case ChartType.XYScatterSmooth:
                case ChartType.RadarMarkers:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Types whose points can vary their colours: each point then takes a colour of its own.</summary>
        public static bool CanVaryColors(ChartType t) => ChartConverter.IsPie(t) || ChartConverter.IsDoughnut(t) || ChartConverter.IsColumn(t) || ChartConverter.IsBar(t) || ChartConverter.IsBubble(t);

        /// <summary>Extended types: their categories are texts.</summary>
        public static bool ae(ChartType t) => ChartConverter.IsChartEx(t);

        /// <summary>Whether the categories are all numbers (empty ones left out).</summary>
        public static bool u(object[] values) => ChartConverter.IsNumericArray(values, true);

        /// <summary>Whether the categories are numbers; with ignoreEmpty, empty ones are left out.</summary>
        public static bool v(object[] values, bool ignoreEmpty) => ChartConverter.IsNumericArray(values, ignoreEmpty);

        /// <summary>A colour as the chart options write it (a CSS colour).</summary>
        public static string y(IColorFormat color, bool useTheme, bool ignoreTransparency, bool allowEmpty = false) => ChartConverter.ToCssColor(color, useTheme, ignoreTransparency, allowEmpty);

        /// <summary>A marker style as the part's symbol.</summary>
        public static ChartSymbol ToChartSymbol(MarkerStyle style)
        {
            switch (style)
            {
                case MarkerStyle.Square:
                    return ChartSymbol.square;
                case MarkerStyle.Diamond:
                    return ChartSymbol.diamond;
                case MarkerStyle.Triangle:
                    return ChartSymbol.triangle;
                case MarkerStyle.X:
                    return ChartSymbol.x;
                case MarkerStyle.Star:
                    return ChartSymbol.star;
                case MarkerStyle.Dot:
                    return ChartSymbol.dot;
                case MarkerStyle.Dash:
                    return ChartSymbol.dash;
                case MarkerStyle.Circle:
                    return ChartSymbol.circle;
                case MarkerStyle.Plus:
                    return ChartSymbol.plus;
                case MarkerStyle.Picture:
                    return ChartSymbol.picture;
                case MarkerStyle.Automatic:
                    return ChartSymbol.auto;
                default:
                    return ChartSymbol.none;
            }
        }

        /// <summary>The part's marker symbol as a marker style.</summary>
        public static MarkerStyle ToMarkerStyle(ChartSymbol symbol)
        {
            switch (symbol)
            {
                case ChartSymbol.square:
                    return MarkerStyle.Square;
                case ChartSymbol.diamond:
                    return MarkerStyle.Diamond;
                case ChartSymbol.triangle:
                    return MarkerStyle.Triangle;
                case ChartSymbol.x:
                    return MarkerStyle.X;
                case ChartSymbol.star:
                    return MarkerStyle.Star;
                case ChartSymbol.dot:
                    return MarkerStyle.Dot;
                case ChartSymbol.dash:
                    return MarkerStyle.Dash;
                case ChartSymbol.circle:
                    return MarkerStyle.Circle;
                case ChartSymbol.plus:
                    return MarkerStyle.Plus;
                case ChartSymbol.picture:
                    return MarkerStyle.Picture;
                case ChartSymbol.auto:
                    return MarkerStyle.Automatic;
                default:
                    return MarkerStyle.None;
            }
        }

        /// <summary>
        /// The cell references a formula's token tree names: a reference, or the references of a
        /// union (A1:A3,C1:C3) or of parentheses around them; with nested, also those inside the
        /// arguments of other operators and functions.
        /// </summary>
        public static List<CellReference> GetReferences(FormulaReference node, bool nested)
        {
            List<CellReference> cells = new List<CellReference>();
            CollectReferences(node, nested, cells);
            return cells;
        }

        private static void CollectReferences(FormulaReference node, bool nested, List<CellReference> cells)
        {
            switch (node)
            {
                case null:
                    return;
                case CellReferenceToken reference:
                    cells.Add(reference.n);
                    return;
                case FunctionToken function when function.Op == OperatorCode.Union || (function.Op == OperatorCode.None && string.IsNullOrEmpty(function.FunctionName)) || nested:
                    foreach (FormulaToken argument in function.Arguments)
                    {
                        CollectReferences(argument, nested, cells);
                    }
                    return;
                case ArgumentListNode list:
                    foreach (FormulaToken argument in list.Arguments)
                    {
                        CollectReferences(argument, nested, cells);
                    }
                    return;
            }
        }

        /// <summary>The values of each range (on the sheet the range names), hidden rows and columns left out when visibleOnly.</summary>
        public static List<object[,]> ReadValues(IDrawingHost sheet, List<CellReference> ranges, bool visibleOnly)
        {
            List<object[,]> blocks = new List<object[,]>();
            foreach (CellReference range in ranges)
            {
                blocks.Add(ReadBlock(sheet, range, visibleOnly, (host, row, column) => host.iv(row, column, false, true)));
            }
            return blocks;
        }

        /// <summary>The values of a range (the categories' grid), hidden rows and columns left out when visibleOnly.</summary>
        public static object[,] ReadValueBlock(IDrawingHost sheet, CellReference range, bool visibleOnly)
        {
            return ReadBlock(sheet, range, visibleOnly, (host, row, column) => host.iv(row, column, false, true));
        }

        /// <summary>The cell formats of each range, hidden rows and columns left out when visibleOnly.</summary>
        public static List<CellFormat4[,]> ReadFormats(IDrawingHost sheet, List<CellReference> ranges, bool visibleOnly)
        {
            List<CellFormat4[,]> blocks = new List<CellFormat4[,]>();
            foreach (CellReference range in ranges)
            {
                blocks.Add(ReadBlock(sheet, range, visibleOnly, (host, row, column) => host.ahm(row, column)));
            }
            return blocks;
        }

        /// <summary>The cell formats of a range, hidden rows and columns left out when visibleOnly.</summary>
        public static CellFormat4[,] ReadFormatBlock(IDrawingHost sheet, CellReference range, bool visibleOnly)
        {
            return ReadBlock(sheet, range, visibleOnly, (host, row, column) => host.ahm(row, column));
        }

        /// <summary>Whether the categories are dates: every category cell that holds a number has a date format (and one does).</summary>
        public static bool AreDates(IDrawingHost sheet, List<CellReference> ranges, bool visibleOnly)
        {
            bool any = false;
            foreach (CellReference range in ranges)
            {
                object[,] values = ReadBlock(sheet, range, visibleOnly, (host, row, column) => host.iv(row, column, false, true));
                CellFormat4[,] formats = ReadBlock(sheet, range, visibleOnly, (host, row, column) => host.ahm(row, column));
                if (values == null || formats == null)
                {
                    continue;
                }
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    for (int k = 0; k < values.GetLength(1); k++)
                    {
                        if (values[i, k] == null)
                        {
                            continue;
                        }
                        if (!(values[i, k] is double))
                        {
                            return false;
                        }
                        string code = formats[i, k]?.FormatCode;
                        if (string.IsNullOrEmpty(code) || !new TextFormatter(code, FormatContext.Invariant).IsDateTime)
                        {
                            return false;
                        }
                        any = true;
                    }
                }
            }
            return any;
        }

        /// <summary>
        /// The cells of a range as a grid of what read gives for each, read on the sheet the range
        /// names; with visibleOnly hidden rows and columns are left out. Null for an invalid range
        /// or one on no sheet.
        /// </summary>
        private static T[,] ReadBlock<T>(IDrawingHost sheet, CellReference range, bool visibleOnly, Func<IDrawingHost, int, int, T> read)
        {
            if (range.ab || sheet == null)
            {
                return null;
            }
            IDrawingHost host = sheet.ahk(range) ?? sheet;
            List<int> rows = new List<int>();
            for (int row = range.m; row < range.m + range.y; row++)
            {
                if (!visibleOnly || !host.IsHiddenAt(row, true))
                {
                    rows.Add(row);
                }
            }
            List<int> columns = new List<int>();
            for (int column = range.n; column < range.n + range.z; column++)
            {
                if (!visibleOnly || !host.IsHiddenAt(column, false))
                {
                    columns.Add(column);
                }
            }
            T[,] block = new T[rows.Count, columns.Count];
            for (int i = 0; i < rows.Count; i++)
            {
                for (int k = 0; k < columns.Count; k++)
                {
                    block[i, k] = read(host, rows[i], columns[k]);
                }
            }
            return block;
        }

        /// <summary>The picture type of a blip's image format (PictureFormat reads a fill's picture by it).</summary>
        public static ImageType df(ImageFormat2 format) => ChartConverter.ToImageType(format);

        /// <summary>The image format a picture of the type is written as (a blip's format).</summary>
        public static ImageFormat2 de(ImageType type) => ChartConverter.ToImageFormat(type);
    }
}
