using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    internal class SparklineSerializer
    {
        private static readonly ILogger logger = AppLogger.CreateLogger<SparklineSerializer>();

        public static void WriteSparklineGroups(Worksheet2 sheet, JsonWriter2 writer)
        {
            writer.WritePropertyName("sparklineGroups");
            writer.WriteStartArray();
            foreach (SparklineGroup sparklineGroup in ((SparklineGroupCollection)sheet.Filters).rd)
            {
                WriteGroup(sheet, writer, sparklineGroup);
            }

            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        public static string SerializeGroup(Worksheet2 sheet, SparklineGroup group)
        {
            JsonStringBuilder builder = new JsonStringBuilder();
            WriteGroup(sheet, builder, group);
            return builder.ToString();
        }

        public static string SerializeSparkline(Worksheet2 sheet, Sparkline2 sparkline)
        {
            JsonStringBuilder builder = new JsonStringBuilder();
            WriteSparkline(sparkline, builder, sheet);
            return builder.ToString();
        }

        private static void WriteGroup(Worksheet2 sheet, JsonWriter2 writer, SparklineGroup group)
        {
            writer.WriteStartObject();
            WriteSetting(sheet, group, writer);
            writer.WriteProperty("displayDateAxis", group.ba);
            WriteSparklineType(group, writer);
            string axisReference = group.b();
            if (axisReference != "")
            {
                writer.WritePropertyName("axisReference");
                CellRange5 axisRange = CellRange5.Parse(axisReference);
                StyleConverter3.WriteRangeArray(axisRange, writer);
                writer.WriteEmptyProperty();
                if (axisRange.ColumnCount == 1)
                {
                    writer.WriteProperty("axisOrientation", 0);
                }
                else if (axisRange.RowCount == 1)
                {
                    writer.WriteProperty("axisOrientation", 1);
                }
                else
                {
                    string message = LocalizedMessages.fs;
                    logger.LogError(message);
                    throw new InvalidOperationException(message);
                }
            }
            else
            {
                writer.WriteProperty("axisOrientation", 0);
            }

            WriteSparklines(sheet, group, writer);
            writer.WriteEndObject();
        }

        private static void WriteSparklineType(SparklineGroup group, JsonWriter2 writer)
        {
            int typeCode = -1;
            if (group.az == SparkType.Line)
            {
                typeCode = 0;
            }
            else if (group.az == SparkType.Column)
            {
                typeCode = 1;
            }
            else
            {
                typeCode = 2;
            }

            writer.WriteProperty("sparklineType", typeCode);
        }

        private static void WriteSparklines(Worksheet2 sheet, SparklineGroup group, JsonWriter2 writer)
        {
            writer.WritePropertyName("sparklines");
            writer.WriteStartArray();
            foreach (Sparkline2 sparkline in group.af)
            {
                WriteSparkline(sparkline, writer, sheet);
            }

            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        private static void WriteSparkline(Sparkline2 sparkline, JsonWriter2 writer, Worksheet2 sheet)
        {
            CellRange5 dataRange = CellRange5.Parse(sparkline.e(null));
            writer.WriteStartObject();
            writer.WriteProperty("row", sparkline.g.Row);
            writer.WriteProperty("col", sparkline.g.Column);
            if (dataRange.ColumnCount == 1)
            {
                writer.WriteProperty("orientation", 0);
            }
            else if (dataRange.RowCount == 1)
            {
                writer.WriteProperty("orientation", 1);
            }

            writer.WritePropertyName("data");
            writer.WriteStartObject();
            writer.WriteProperty("row", dataRange.Row);
            writer.WriteProperty("col", dataRange.Column);
            writer.WriteProperty("rowCount", dataRange.RowCount);
            writer.WriteProperty("colCount", dataRange.ColumnCount);
            if (sheet.Name != sparkline.f.SheetName)
            {
                writer.WriteProperty("sheetName", sparkline.f.SheetName);
            }

            writer.WriteEndObject();
            writer.WriteEmptyProperty();
            writer.WriteEndObject();
        }

        private static void WriteSetting(Worksheet2 sheet, SparklineGroup group, JsonWriter2 writer)
        {
            writer.WritePropertyName("setting");
            writer.WriteStartObject();
            ThemeColor2 seriesFallback = new ThemeColor2
            {
                Kind = ColorKind.RGB,
                Value = ThemeColor2.ParseHex("")
            };
            ThemeColor2 colorFallback = new ThemeColor2
            {
                Kind = ColorKind.RGB,
                Value = ThemeColor2.ParseHex("")
            };
            ThemeColor2 axisFallback = new ThemeColor2
            {
                Kind = ColorKind.RGB,
                Value = ThemeColor2.ParseHex("")
            };
            if (group.ah.Kind == ColorKind.Theme)
            {
                group.ah = seriesFallback;
            }

            if (group.ai.Kind == ColorKind.Theme)
            {
                group.ai = colorFallback;
            }

            if (group.aj.Kind == ColorKind.Theme)
            {
                group.aj = axisFallback;
            }

            if (group.ak.Kind == ColorKind.Theme)
            {
                group.ak = colorFallback;
            }

            if (group.al.Kind == ColorKind.Theme)
            {
                group.al = colorFallback;
            }

            if (group.am.Kind == ColorKind.Theme)
            {
                group.am = colorFallback;
            }

            if (group.an.Kind == ColorKind.Theme)
            {
                group.an = colorFallback;
            }

            if (group.ao.Kind == ColorKind.Theme)
            {
                group.ao = colorFallback;
            }

            StyleConverter3.WriteColor(sheet.Book, "firstMarkerColor", group.al, writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "highMarkerColor", group.an, writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "lastMarkerColor", group.am, writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "lowMarkerColor", group.ao, writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "markersColor", group.ak, writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "negativeColor", group.ai, writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "seriesColor", group.ah, writer, false, true, false);
            if (group.ay == DisplayBlanksAs.Zero)
            {
                writer.WriteProperty("displayEmptyCellsAs", 1);
            }
            else if (group.ay == DisplayBlanksAs.NotPlotted)
            {
                writer.WriteProperty("displayEmptyCellsAs", 0);
            }
            else if (group.ay == DisplayBlanksAs.Interpolated)
            {
                writer.WriteProperty("displayEmptyCellsAs", 2);
            }

            writer.WriteProperty("rightToLeft", group.bf);
            writer.WriteProperty("displayHidden", group.bc);
            writer.WriteProperty("displayXAxis", group.bb);
            writer.WriteProperty("showFirst", group.@as);
            writer.WriteProperty("showHigh", group.aq);
            writer.WriteProperty("showLast", group.at);
            writer.WriteProperty("showLow", group.ar);
            writer.WriteProperty("showNegative", group.au);
            writer.WriteProperty("showMarkers", group.ap);
            writer.WriteProperty("manualMax", group.av);
            writer.WriteProperty("manualMin", group.aw);
            writer.WriteProperty("lineWeight", FontMetrics.PixelsToPoints(group.ax));
            writer.WriteProperty("maxAxisType", ToAxisTypeCode(group.be));
            writer.WriteProperty("minAxisType", ToAxisTypeCode(group.bd));
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        private static int ToAxisTypeCode(string axisType)
        {
            int code = 0;
            switch (axisType)
            {
                case "individual":
                    code = 0;
                    break;
                case "group":
                    code = 1;
                    break;
                case "custom":
                    code = 2;
                    break;
            }

            return code;
        }

        public static void ReadSparklineGroups(Worksheet2 sheet, JsonTokenReader reader, bool detached)
        {
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                {
                    break;
                }

                if (reader.nw == JsonTokenType2.StartObject)
                {
                    ReadGroup(sheet, reader, detached, null);
                }
            }
        }

        public static SparklineGroup ParseSparklineGroup(Worksheet2 sheet, string json, bool detached, CellRange5? axisRange)
        {
            JsonTokenReader reader = new JsonTokenReader(new StringReader(json));
            return ReadGroup(sheet, reader, detached, axisRange);
        }

        public static Sparkline2 ParseSparkline(Worksheet2 sheet, string json)
        {
            JsonTokenReader reader = new JsonTokenReader(new StringReader(json));
            return ReadSparkline(sheet, reader);
        }

        private static SparklineGroup ReadGroup(Worksheet2 sheet, JsonTokenReader reader, bool detached, CellRange5? axisRange)
        {
            axisRange = null;
            int depth = reader.nz;
            SparklineGroup group = new SparklineGroup(sheet.Filters);
            if (!detached)
            {
                sheet.Filters.rd.Add(group);
            }

            string axisSheetName = null;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                {
                    break;
                }

                if (reader.nw != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                // ReSharper disable once PossibleNullReferenceException
                switch (reader.nx.ToString())
                {
                    case "setting":
                        reader.abq();
                        ReadSetting(group, reader);
                        break;
                    case "displayDateAxis":
                        reader.abq();
                        group.ba = Convert.ToBoolean(reader.nx);
                        break;
                    case "sparklineType":
                        reader.abq();
                        ReadSparklineType(group, reader);
                        break;
                    case "axisReference":
                        reader.abq();
                        axisRange = StyleConverter3.ReadSheetRange(reader, out axisSheetName);
                        break;
                    case "axisOrientation":
                        reader.abq();
                        break;
                    case "sparklines":
                        reader.abq();
                        ReadSparklines(sheet, group, reader);
                        break;
                }
            }

            if (axisRange.HasValue)
            {
                string axisReference = ((axisSheetName != null) ? (axisSheetName + '!' + axisRange.ToString()) : axisRange.ToString());
                group.ag = ((RangeReference)sheet.Book.CellMap.fg(axisReference, group.af[0].g.Row, group.af[0].g.Column)).Cells.ToList()[0];
            }

            return group;
        }

        private static void ReadSetting(SparklineGroup group, JsonTokenReader reader)
        {
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                {
                    break;
                }

                if (reader.nw != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                // ReSharper disable once PossibleNullReferenceException
                switch (reader.nx.ToString())
                {
                    case "displayEmptyCellsAs":
                        reader.abq();
                        ReadDisplayEmptyCellsAs(group, reader);
                        break;
                    case "rightToLeft":
                        reader.abq();
                        group.bf = Convert.ToBoolean(reader.nx);
                        break;
                    case "displayHidden":
                        reader.abq();
                        group.bc = Convert.ToBoolean(reader.nx);
                        break;
                    case "displayXAxis":
                        reader.abq();
                        group.bb = Convert.ToBoolean(reader.nx);
                        break;
                    case "showFirst":
                        reader.abq();
                        group.@as = Convert.ToBoolean(reader.nx);
                        break;
                    case "showHigh":
                        reader.abq();
                        group.aq = Convert.ToBoolean(reader.nx);
                        break;
                    case "showLast":
                        reader.abq();
                        group.at = Convert.ToBoolean(reader.nx);
                        break;
                    case "showLow":
                        reader.abq();
                        group.ar = Convert.ToBoolean(reader.nx);
                        break;
                    case "showNegative":
                        reader.abq();
                        group.au = Convert.ToBoolean(reader.nx);
                        break;
                    case "showMarkers":
                        reader.abq();
                        group.ap = Convert.ToBoolean(reader.nx);
                        break;
                    case "manualMax":
                        reader.abq();
                        group.av = Convert.ToDouble(reader.nx, CultureInfo.InvariantCulture);
                        break;
                    case "manualMin":
                        reader.abq();
                        group.aw = Convert.ToDouble(reader.nx, CultureInfo.InvariantCulture);
                        break;
                    case "maxAxisType":
                        reader.abq();
                        group.be = FromAxisTypeCode(Convert.ToInt32(reader.nx));
                        break;
                    case "minAxisType":
                        reader.abq();
                        group.bd = FromAxisTypeCode(Convert.ToInt32(reader.nx));
                        break;
                    case "lineWeight":
                        reader.abq();
                        group.ax = FontMetrics.PointsToPixels(Convert.ToDouble(reader.nx, FormatContext.e), -1);
                        break;
                    case "axisColor":
                        reader.abq();
                        group.aj = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                    case "firstMarkerColor":
                        reader.abq();
                        group.al = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                    case "highMarkerColor":
                        reader.abq();
                        group.an = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                    case "lastMarkerColor":
                        reader.abq();
                        group.am = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                    case "lowMarkerColor":
                        reader.abq();
                        group.ao = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                    case "markersColor":
                        reader.abq();
                        group.ak = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                    case "negativeColor":
                        reader.abq();
                        group.ai = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                    case "seriesColor":
                        reader.abq();
                        group.ah = StyleConverter3.ParseColor(reader.nx as string);
                        break;
                }
            }
        }

        private static string FromAxisTypeCode(int code)
        {
            string axisType = "individual";
            switch (code)
            {
                case 0:
                    axisType = "individual";
                    break;
                case 1:
                    axisType = "group";
                    break;
                case 2:
                    axisType = "custom";
                    break;
            }

            return axisType;
        }

        private static void ReadDisplayEmptyCellsAs(SparklineGroup group, JsonTokenReader reader)
        {
            switch (Convert.ToInt32(reader.nx))
            {
                case 0:
                    group.ay = DisplayBlanksAs.NotPlotted;
                    break;
                case 1:
                    group.ay = DisplayBlanksAs.Zero;
                    break;
                case 2:
                    group.ay = DisplayBlanksAs.Interpolated;
                    break;
                default:
                    return;
            }
        }

        private static void ReadSparklineType(SparklineGroup group, JsonTokenReader reader)
        {
            switch (Convert.ToInt32(reader.nx))
            {
                case 0:
                    group.az = SparkType.Line;
                    break;
                case 1:
                    group.az = SparkType.Column;
                    break;
                case 2:
                    group.az = SparkType.ColumnStacked100;
                    break;
                default:
                    return;
            }
        }

        private static void ReadSparklines(Worksheet2 sheet, SparklineGroup group, JsonTokenReader reader)
        {
            int depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                {
                    break;
                }

                if (reader.nw == JsonTokenType2.StartObject)
                {
                    group.af.Add(ReadSparkline(sheet, reader));
                }
            }
        }

        private static Sparkline2 ReadSparkline(Worksheet2 sheet, JsonTokenReader reader)
        {
            int depth = reader.nz;
            Sparkline2 sparkline = new Sparkline2(sheet.Filters as SparklineGroupCollection);
            int? row = null;
            int? column = null;
            CellRange5? dataRange = null;
            string dataSheetName = null;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                {
                    break;
                }

                if (reader.nw != JsonTokenType2.PropertyName)
                {
                    continue;
                }

                // ReSharper disable once PossibleNullReferenceException
                switch (reader.nx.ToString())
                {
                    case "row":
                        reader.abq();
                        row = Convert.ToInt32(reader.nx, FormatContext.e);
                        break;
                    case "col":
                        reader.abq();
                        column = Convert.ToInt32(reader.nx, FormatContext.e);
                        break;
                    case "orientation":
                        reader.abq();
                        Convert.ToInt32(reader.nx, FormatContext.e);
                        break;
                    case "data":
                        reader.abq();
                        dataRange = StyleConverter3.ReadSheetRange(reader, out dataSheetName);
                        break;
                    case "setting":
                        reader.o();
                        break;
                    case "axisReference":
                        reader.o();
                        break;
                }
            }

            if (row.HasValue && column.HasValue)
            {
                sparkline.g = new CellRange5(row.Value, column.Value, 1, 1);
                if (dataRange.HasValue)
                {
                    string dataReference = ((dataSheetName != null) ? (dataSheetName + '!' + dataRange.ToString()) : dataRange.ToString());
                    sparkline.f = ResolveDataRange(dataReference, sheet, row.Value, column.Value);
                }
            }

            return sparkline;
        }

        public static CellReference ResolveDataRange(string reference, Worksheet2 sheet, int row, int column)
        {
            return ((RangeReference)sheet.Book.CellMap.fg(reference, row, column)).Cells.ToList()[0];
        }
    }
}
