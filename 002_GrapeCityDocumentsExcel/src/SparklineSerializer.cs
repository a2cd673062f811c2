/*
 * Converts a worksheet's sparkline groups to and from a JSON layout built from numeric codes and
 * flags. Writing runs from WriteSparklineGroups or SerializeGroup into WriteGroup, which emits the
 * settings object, the type code, an optional axis reference and then each sparkline through
 * WriteSparkline. Reading mirrors this: ReadSparklineGroups or ParseSparklineGroup call ReadGroup,
 * which hands nested values to ReadSetting and ReadSparklines, and ReadSparklines calls
 * ReadSparkline for each element. Each reader helper starts on the opening token of its object or
 * array and stops at the matching closing token, so a caller must first move the reader onto the
 * value. Ranges are stored as row, column and counts and are turned back into references through
 * the workbook's CellMap, relative to the sparkline's own cell.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Has no instance state; the only field is the logger used just before the invalid axis range
    /// exception is thrown.
    /// </summary>
    internal class SparklineSerializer
    {
        private static readonly ILogger logger = AppLogger.CreateLogger<SparklineSerializer>();

        /// <summary>A group's colour (an RGB value in the model) as the style writer takes it.</summary>
        private static ThemeColor2 ToThemeColor(ColorValue color)
        {
            return new ThemeColor2 { Kind = ColorKind.RGB, Value = color.fl, Flags = ColorComponents.All };
        }

        /// <summary>A read colour (theme colours resolved by the sheet's workbook) as the group keeps it.</summary>
        private static ColorValue ToModelColor(Worksheet2 sheet, ThemeColor2 color)
        {
            return (ColorValue)sheet.Culture.ResolveColor(color);
        }

        /// <summary>
        /// Writes the "sparklineGroups" property as an array with one object per group, in
        /// collection order; an empty collection still produces an empty array.
        /// </summary>
        public static void WriteSparklineGroups(Worksheet2 sheet, JsonWriter2 writer)
        {
            writer.WritePropertyName("sparklineGroups");
            writer.WriteStartArray();
            foreach (SparklineGroup sparklineGroup in ((SparklineGroupCollection)sheet.Filters).rd)
            {
                WriteGroup(sheet, writer, sparklineGroup);
            }

            writer.WriteEndArray();
            // Every nested array or object value in this file is followed by WriteEmptyProperty,
            // as here.
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Serializes one group to a standalone string; ParseSparklineGroup reads that form back.
        /// </summary>
        public static string SerializeGroup(Worksheet2 sheet, SparklineGroup group)
        {
            JsonStringBuilder builder = new JsonStringBuilder();
            WriteGroup(sheet, builder, group);
            return builder.ToString();
        }

        /// <summary>
        /// Serializes one sparkline to a standalone string; ParseSparkline reads that form back.
        /// </summary>
        public static string SerializeSparkline(Worksheet2 sheet, Sparkline2 sparkline)
        {
            JsonStringBuilder builder = new JsonStringBuilder();
            WriteSparkline(sparkline, builder, sheet);
            return builder.ToString();
        }

        /// <summary>
        /// Keys are written in the order setting, displayDateAxis, sparklineType, axis keys,
        /// sparklines; ReadGroup matches keys by name, so this order is not needed when reading.
        /// </summary>
        private static void WriteGroup(Worksheet2 sheet, JsonWriter2 writer, SparklineGroup group)
        {
            writer.WriteStartObject();
            WriteSetting(sheet, group, writer);
            // displayDateAxis carries IsRightToLeft, and ReadGroup stores the same key back into
            // IsRightToLeft, so both sides must change together.
            writer.WriteProperty("displayDateAxis", group.IsRightToLeft);
            WriteSparklineType(group, writer);
            // An empty formula text means the group has no axis range: axisReference is omitted
            // and only axisOrientation 0 is written.
            string axisReference = group.GetFormulaText();
            if (axisReference != "")
            {
                writer.WritePropertyName("axisReference");
                CellRange5 axisRange = CellRange5.Parse(axisReference);
                StyleConverter3.WriteRangeArray(axisRange, writer);
                writer.WriteEmptyProperty();
                // The column test runs first: A1:A10 gives 0, A1:J1 gives 1, a single cell A1 also
                // gives 0, and a block such as A1:B2 logs and throws InvalidOperationException
                // with the group object left open.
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
                    string message = LocalizedMessages.ExceptionRangeInvalid;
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

        /// <summary>
        /// Line maps to 0, Column to 1 and every other SparkType to 2; ReadSparklineType turns 2
        /// back into ColumnStacked100.
        /// </summary>
        private static void WriteSparklineType(SparklineGroup group, JsonWriter2 writer)
        {
            int typeCode = -1;
            if (group.SparkType == SparkType.Line)
            {
                typeCode = 0;
            }
            else if (group.SparkType == SparkType.Column)
            {
                typeCode = 1;
            }
            else
            {
                typeCode = 2;
            }

            writer.WriteProperty("sparklineType", typeCode);
        }

        /// <summary>
        /// Writes the group's sparklines in list order inside a "sparklines" array.
        /// </summary>
        private static void WriteSparklines(Worksheet2 sheet, SparklineGroup group, JsonWriter2 writer)
        {
            writer.WritePropertyName("sparklines");
            writer.WriteStartArray();
            foreach (Sparkline2 sparkline in group.Sparklines)
            {
                WriteSparkline(sparkline, writer, sheet);
            }

            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes the host cell as row and col, then a nested data object holding the data range's
        /// top-left cell and its size.
        /// </summary>
        private static void WriteSparkline(Sparkline2 sparkline, JsonWriter2 writer, Worksheet2 sheet)
        {
            // The text from GetFormulaText(null) is parsed into a CellRange5 so its row, column
            // and counts can be written.
            CellRange5 dataRange = CellRange5.Parse(sparkline.GetFormulaText(null));
            writer.WriteStartObject();
            writer.WriteProperty("row", sparkline.Range.Row);
            writer.WriteProperty("col", sparkline.Range.Column);
            // A one-column range such as B2:B8 writes 0 and a one-row range such as B2:H2 writes
            // 1; a range with several rows and columns writes no orientation key, and
            // ReadSparkline does not depend on it.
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
            // sheetName is written only when the sparkline's cell belongs to a sheet other than
            // the one being serialized; ReadSparkline joins it with '!' to rebuild a reference
            // such as Sheet2!A1:A5.
            if (sheet.Name != sparkline.Cell.SheetName)
            {
                writer.WriteProperty("sheetName", sparkline.Cell.SheetName);
            }

            writer.WriteEndObject();
            writer.WriteEmptyProperty();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the "setting" object: seven colours, the empty-cell mode, the display flags, the
        /// manual bounds, the line weight and the two axis scale codes.
        /// </summary>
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
            if (ToThemeColor(group.SeriesFormat).Kind == ColorKind.Theme)
            {
                group.SeriesFormat = ToModelColor(sheet, seriesFallback);
            }

            if (ToThemeColor(group.NegativeFormat).Kind == ColorKind.Theme)
            {
                group.NegativeFormat = ToModelColor(sheet, colorFallback);
            }

            if (ToThemeColor(group.AxisFormat).Kind == ColorKind.Theme)
            {
                group.AxisFormat = ToModelColor(sheet, axisFallback);
            }

            if (ToThemeColor(group.FirstMarkerFormat).Kind == ColorKind.Theme)
            {
                group.FirstMarkerFormat = ToModelColor(sheet, colorFallback);
            }

            if (ToThemeColor(group.LastMarkerFormat).Kind == ColorKind.Theme)
            {
                group.LastMarkerFormat = ToModelColor(sheet, colorFallback);
            }

            if (ToThemeColor(group.HighMarkerFormat).Kind == ColorKind.Theme)
            {
                group.HighMarkerFormat = ToModelColor(sheet, colorFallback);
            }

            if (ToThemeColor(group.LowMarkerFormat).Kind == ColorKind.Theme)
            {
                group.LowMarkerFormat = ToModelColor(sheet, colorFallback);
            }

            if (ToThemeColor(group.MarkerFormat).Kind == ColorKind.Theme)
            {
                group.MarkerFormat = ToModelColor(sheet, colorFallback);
            }

            // Keys and properties are paired crosswise (firstMarkerColor from LastMarkerFormat,
            // highMarkerColor from LowMarkerFormat, lastMarkerColor from HighMarkerFormat,
            // lowMarkerColor from MarkerFormat, markersColor from FirstMarkerFormat); ReadSetting
            // uses the same pairs, so a write followed by a read returns each colour to the
            // property it came from.
            StyleConverter3.WriteColor(sheet.Book, "firstMarkerColor", ToThemeColor(group.LastMarkerFormat), writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "highMarkerColor", ToThemeColor(group.LowMarkerFormat), writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "lastMarkerColor", ToThemeColor(group.HighMarkerFormat), writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "lowMarkerColor", ToThemeColor(group.MarkerFormat), writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "markersColor", ToThemeColor(group.FirstMarkerFormat), writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "negativeColor", ToThemeColor(group.NegativeFormat), writer, false, true, false);
            StyleConverter3.WriteColor(sheet.Book, "seriesColor", ToThemeColor(group.SeriesFormat), writer, false, true, false);
            // Zero is written as 1, NotPlotted as 0 and Interpolated as 2; any other value writes
            // no key, and on reading the group then keeps the value it was constructed with.
            if (group.DisplayBlanksAs == DisplayBlanksAs.Zero)
            {
                writer.WriteProperty("displayEmptyCellsAs", 1);
            }
            else if (group.DisplayBlanksAs == DisplayBlanksAs.NotPlotted)
            {
                writer.WriteProperty("displayEmptyCellsAs", 0);
            }
            else if (group.DisplayBlanksAs == DisplayBlanksAs.Interpolated)
            {
                writer.WriteProperty("displayEmptyCellsAs", 2);
            }

            // The flags use the same crosswise pairing as the colours (rightToLeft from
            // IsCustomized, showFirst from ShowHigh, showHigh from ShowLast and so on, manualMax
            // from ManualMin, manualMin from ManualMax); ReadSetting reverses each pair, so any
            // change must be made on both sides.
            writer.WriteProperty("rightToLeft", group.IsCustomized);
            writer.WriteProperty("displayHidden", group.ShowHiddenData);
            writer.WriteProperty("displayXAxis", group.ShowAxis);
            writer.WriteProperty("showFirst", group.ShowHigh);
            writer.WriteProperty("showHigh", group.ShowLast);
            writer.WriteProperty("showLast", group.ShowLow);
            writer.WriteProperty("showLow", group.ShowNegative);
            writer.WriteProperty("showNegative", group.ShowMarkers);
            writer.WriteProperty("showMarkers", group.ShowFirst);
            writer.WriteProperty("manualMax", group.ManualMin);
            writer.WriteProperty("manualMin", group.ManualMax);
            // Written in points through PixelsToPoints; ReadSetting converts back with
            // PointsToPixels.
            writer.WriteProperty("lineWeight", FontMetrics.PixelsToPoints(group.LineWeight));
            writer.WriteProperty("maxAxisType", ToAxisTypeCode(group.MaxScale));
            writer.WriteProperty("minAxisType", ToAxisTypeCode(group.MinScale));
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Maps "individual" to 0, "group" to 1 and "custom" to 2; any other string, including
        /// null, matches no case and yields 0, the same code as "individual". FromAxisTypeCode is
        /// the inverse.
        /// </summary>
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

        /// <summary>
        /// Reads each object element of the sparklineGroups array as a group, added to the sheet
        /// unless detached. The loop ends at the EndArray token seen when reader.nz again equals
        /// its value on entry, so arrays nested inside a group do not end it early.
        /// </summary>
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
                    // No axis range is passed in, so ReadGroup takes the axis only from the
                    // group's own axisReference key.
                    ReadGroup(sheet, reader, detached, null);
                }
            }
        }

        /// <summary>
        /// Reads the form SerializeGroup produces, using a fresh reader over a StringReader on the
        /// given text.
        /// </summary>
        public static SparklineGroup ParseSparklineGroup(Worksheet2 sheet, string json, bool detached, CellRange5? axisRange)
        {
            JsonTokenReader reader = new JsonTokenReader(new StringReader(json));
            return ReadGroup(sheet, reader, detached, axisRange);
        }

        /// <summary>
        /// Reads the form SerializeSparkline produces; the returned sparkline is not added to any
        /// group.
        /// </summary>
        public static Sparkline2 ParseSparkline(Worksheet2 sheet, string json)
        {
            JsonTokenReader reader = new JsonTokenReader(new StringReader(json));
            return ReadSparkline(sheet, reader);
        }

        /// <summary>
        /// Creates the group on the sheet's collection and fills it from the object's properties;
        /// keys without a case are passed over, and axisOrientation is consumed without being
        /// stored.
        /// </summary>
        private static SparklineGroup ReadGroup(Worksheet2 sheet, JsonTokenReader reader, bool detached, CellRange5? axisRange)
        {
            axisRange = null;
            int depth = reader.nz;
            SparklineGroup group = new SparklineGroup(sheet.Filters);
            if (!detached)
            {
                // With detached set the group is built but not added, and the caller decides what
                // to do with the returned group.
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
                        // Each case first advances from the property name onto its value, then
                        // reads reader.nx or passes the value's opening token to a helper.
                        reader.abq();
                        ReadSetting(sheet, group, reader);
                        break;
                    case "displayDateAxis":
                        reader.abq();
                        group.IsRightToLeft = Convert.ToBoolean(reader.nx);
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

            // The axis is resolved only after every property is read, since it is resolved
            // relative to the first sparkline's row and column, which exist only once the
            // sparklines array has been read; a sheet name, if present, is joined as Name!Range.
            if (axisRange.HasValue)
            {
                string axisReference = ((axisSheetName != null) ? (axisSheetName + '!' + axisRange.ToString()) : axisRange.ToString());
                group.Cell = ((RangeReference)sheet.Book.CellMap.fg(axisReference, group.Sparklines[0].g.Row, group.Sparklines[0].g.Column)).Cells.ToList()[0];
            }

            return group;
        }

        /// <summary>
        /// Reads the object WriteSetting writes; each key goes back to the property WriteSetting
        /// took it from, keeping the crosswise pairing, and unknown keys are ignored.
        /// </summary>
        private static void ReadSetting(Worksheet2 sheet, SparklineGroup group, JsonTokenReader reader)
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
                        group.IsCustomized = Convert.ToBoolean(reader.nx);
                        break;
                    case "displayHidden":
                        reader.abq();
                        group.ShowHiddenData = Convert.ToBoolean(reader.nx);
                        break;
                    case "displayXAxis":
                        reader.abq();
                        group.ShowAxis = Convert.ToBoolean(reader.nx);
                        break;
                    case "showFirst":
                        reader.abq();
                        group.ShowHigh = Convert.ToBoolean(reader.nx);
                        break;
                    case "showHigh":
                        reader.abq();
                        group.ShowLast = Convert.ToBoolean(reader.nx);
                        break;
                    case "showLast":
                        reader.abq();
                        group.ShowLow = Convert.ToBoolean(reader.nx);
                        break;
                    case "showLow":
                        reader.abq();
                        group.ShowNegative = Convert.ToBoolean(reader.nx);
                        break;
                    case "showNegative":
                        reader.abq();
                        group.ShowMarkers = Convert.ToBoolean(reader.nx);
                        break;
                    case "showMarkers":
                        reader.abq();
                        group.ShowFirst = Convert.ToBoolean(reader.nx);
                        break;
                    case "manualMax":
                        reader.abq();
                        // The invariant culture makes a value such as 2.5 read the same under any
                        // thread culture.
                        group.ManualMin = Convert.ToDouble(reader.nx, CultureInfo.InvariantCulture);
                        break;
                    case "manualMin":
                        reader.abq();
                        group.ManualMax = Convert.ToDouble(reader.nx, CultureInfo.InvariantCulture);
                        break;
                    case "maxAxisType":
                        reader.abq();
                        group.MaxScale = FromAxisTypeCode(Convert.ToInt32(reader.nx));
                        break;
                    case "minAxisType":
                        reader.abq();
                        group.MinScale = FromAxisTypeCode(Convert.ToInt32(reader.nx));
                        break;
                    case "lineWeight":
                        reader.abq();
                        group.LineWeight = FontMetrics.PointsToPixels(Convert.ToDouble(reader.nx, FormatContext.e), -1);
                        break;
                    case "axisColor":
                        reader.abq();
                        // The colour string is parsed by StyleConverter3.ParseColor and resolved
                        // through the sheet culture by ToModelColor before it is stored.
                        group.AxisFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                    case "firstMarkerColor":
                        reader.abq();
                        group.LastMarkerFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                    case "highMarkerColor":
                        reader.abq();
                        group.LowMarkerFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                    case "lastMarkerColor":
                        reader.abq();
                        group.HighMarkerFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                    case "lowMarkerColor":
                        reader.abq();
                        group.MarkerFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                    case "markersColor":
                        reader.abq();
                        group.FirstMarkerFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                    case "negativeColor":
                        reader.abq();
                        group.NegativeFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                    case "seriesColor":
                        reader.abq();
                        group.SeriesFormat = ToModelColor(sheet, StyleConverter3.ParseColor(reader.nx as string));
                        break;
                }
            }
        }

        /// <summary>
        /// Codes 0, 1 and 2 give individual, group and custom; any other code, such as 7, also
        /// gives individual.
        /// </summary>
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

        /// <summary>
        /// Codes 0, 1 and 2 set NotPlotted, Zero and Interpolated; any other code returns without
        /// touching the group.
        /// </summary>
        private static void ReadDisplayEmptyCellsAs(SparklineGroup group, JsonTokenReader reader)
        {
            switch (Convert.ToInt32(reader.nx))
            {
                case 0:
                    group.DisplayBlanksAs = DisplayBlanksAs.NotPlotted;
                    break;
                case 1:
                    group.DisplayBlanksAs = DisplayBlanksAs.Zero;
                    break;
                case 2:
                    group.DisplayBlanksAs = DisplayBlanksAs.Interpolated;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Codes 0, 1 and 2 set Line, Column and ColumnStacked100; any other code leaves the
        /// group's type unchanged.
        /// </summary>
        private static void ReadSparklineType(SparklineGroup group, JsonTokenReader reader)
        {
            switch (Convert.ToInt32(reader.nx))
            {
                case 0:
                    group.SparkType = SparkType.Line;
                    break;
                case 1:
                    group.SparkType = SparkType.Column;
                    break;
                case 2:
                    group.SparkType = SparkType.ColumnStacked100;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Appends each object element of the sparklines array to the group in the order read.
        /// </summary>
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
                    group.Sparklines.Add(ReadSparkline(sheet, reader));
                }
            }
        }

        /// <summary>
        /// Builds a sparkline on the sheet's collection; setting and axisReference values met here
        /// are passed over with reader.Skip so their contents cannot be mistaken for this
        /// sparkline's row or col keys.
        /// </summary>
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
                        reader.Skip();
                        break;
                    case "axisReference":
                        reader.Skip();
                        break;
                }
            }

            // The host cell and data reference are set only when both row and col were present; if
            // either is missing the sparkline is returned with neither set, even when a data
            // object was read.
            if (row.HasValue && column.HasValue)
            {
                sparkline.Range = new CellRange5(row.Value, column.Value, 1, 1);
                if (dataRange.HasValue)
                {
                    string dataReference = ((dataSheetName != null) ? (dataSheetName + '!' + dataRange.ToString()) : dataRange.ToString());
                    sparkline.Cell = ResolveDataRange(dataReference, sheet, row.Value, column.Value);
                }
            }

            return sparkline;
        }

        /// <summary>
        /// Passes the reference text with the host cell's row and column to sheet.Book.CellMap.fg,
        /// casts the result to RangeReference and returns its first cell; ReadGroup uses the same
        /// steps for the axis reference.
        /// </summary>
        public static CellReference ResolveDataRange(string reference, Worksheet2 sheet, int row, int column)
        {
            return ((RangeReference)sheet.Book.CellMap.fg(reference, row, column)).Cells.ToList()[0];
        }
    }
}
