using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.Drawing;
using Newtonsoft.Json;
using oo = GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A chart shape in the sheet JSON (the sheet's "charts", a chart shape's JSON of
    /// WorksheetImpl.ToJson/FromJson): one object a chart, with its name, its place in points as the
    /// pictures give theirs ("x", "y", "width", "height"), and its chart space as the chart writer and
    /// reader give it (ChartXmlWriter.WriteChartSpace / ChartModelReader.ReadChartDocument, the chart's
    /// user shapes in points of the chart's size). Read back, a chart is a two-cell anchor of a chart
    /// graphic frame, with its place in an attribute bag under the names the anchor placement reads
    /// (WorkbookJsonSerializer.ApplyShapeAnchor: left, top, width, height, anchor).
    /// </summary>
    internal static class ChartSerializer
    {
        private const string ChartUri = "http://schemas.openxmlformats.org/drawingml/2006/chart";

        /// <summary>
        /// Writes a chart shape; with columns and rows its place is measured over those sizes (as
        /// PictureSerializer.WritePicture does), else from its pixel bounds.
        /// </summary>
        internal static void WriteChart(Shape2 shape, JsonWriter2 writer, AnchorCollection<double> columns = null, AnchorCollection<double> rows = null)
        {
            oo.DrawingAnchor model = shape.ToModel(shape.AnchorSheet.Workbook, true);
            oo.ChartDocument chart = model?.c?.c?.b?.f?.e as oo.ChartDocument;
            double left;
            double right;
            double top;
            double bottom;
            if (columns != null && rows != null)
            {
                left = shape.ak(columns);
                right = shape.al(columns);
                top = shape.aj(rows);
                bottom = shape.ai(rows);
            }
            else
            {
                left = FontMetrics.PixelsToPoints(shape.Left);
                right = FontMetrics.PixelsToPoints(shape.Left + shape.Width);
                top = FontMetrics.PixelsToPoints(shape.Top);
                bottom = FontMetrics.PixelsToPoints(shape.Top + shape.Height);
            }
            writer.WriteStartObject();
            if (shape.Name != null)
            {
                writer.WriteProperty("name", shape.MakeUniqueName(shape.Name));
            }
            writer.WriteProperty("x", left);
            writer.WriteProperty("y", top);
            writer.WriteProperty("width", right - left);
            writer.WriteProperty("height", bottom - top);
            if (chart != null)
            {
                writer.WritePropertyName("chartSpace");
                ChartXmlWriter.WriteChartSpace(writer, chart, right - left, bottom - top);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads the sheet's "charts" array (the reader on its property name or on the array; a null
        /// value gives none): each chart's anchor
        /// joins the sheet's drawing anchors and its bag (with the sheet) is returned for placing
        /// once the sheet's sizes are known. With ignore (the import takes values only) the charts
        /// are passed over.
        /// </summary>
        internal static List<AttributeBag> ReadCharts(Worksheet2 sheet, JsonTokenReader reader, bool ignore)
        {
            List<AttributeBag> list = new List<AttributeBag>();
            if (reader.TokenType == JsonToken.PropertyName)
            {
                reader.Read();
            }
            if (reader.TokenType != JsonToken.StartArray)
            {
                return list;
            }
            int depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.TokenType == JsonToken.EndArray && depth >= reader.Depth)
                {
                    break;
                }
                if (reader.TokenType != JsonToken.StartObject)
                {
                    continue;
                }
                string json = SheetSerializer.ReadJsonString(reader, false);
                if (ignore)
                {
                    continue;
                }
                AttributeBag bag = new AttributeBag();
                oo.DrawingAnchor anchor = ReadChart(json, bag);
                sheet.Pictures.aet.Add(anchor);
                bag.Entries.Add(new Tuple<string, object>("sheet", sheet));
                list.Add(bag);
            }
            return list;
        }

        /// <summary>
        /// Reads one chart object: its anchor (a two-cell anchor whose cells ApplyShapeAnchor works
        /// out from the place read) holding a chart graphic frame named as read; the place and the
        /// anchor go into the bag. A chart without a chart space gets an empty chart document.
        /// </summary>
        internal static oo.DrawingAnchor ReadChart(string json, AttributeBag bag)
        {
            string name = null;
            oo.ChartDocument chart = null;
            using (JsonTokenReader reader = new JsonTokenReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                reader.Read();
                int depth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.EndObject && depth >= reader.Depth)
                    {
                        break;
                    }
                    if (reader.TokenType != JsonToken.PropertyName)
                    {
                        continue;
                    }
                    switch (reader.Value as string)
                    {
                        case "name":
                            name = reader.ReadAsString();
                            break;
                        case "x":
                            AddNumber(bag, "left", reader.ReadAsDouble());
                            break;
                        case "y":
                            AddNumber(bag, "top", reader.ReadAsDouble());
                            break;
                        case "width":
                            AddNumber(bag, "width", reader.ReadAsDouble());
                            break;
                        case "height":
                            AddNumber(bag, "height", reader.ReadAsDouble());
                            break;
                        case "chartSpace":
                            reader.Read();
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                chart = ChartModelReader.ReadChartDocument(reader);
                            }
                            break;
                    }
                }
            }
            oo.GraphicFrame frame = new oo.GraphicFrame();
            frame.NonVisualData = new oo.GraphicFrameNonVisualData();
            frame.NonVisualData.Properties = new ShapeNonVisualProps();
            frame.NonVisualData.Properties.Name = name;
            frame.NonVisualData.FrameProperties = new oo.GraphicFrameProperties();
            frame.Graphic = new oo.ShapeTextBody();
            frame.Graphic.GraphicData = new oo.GraphicData();
            frame.Graphic.GraphicData.Uri = ChartUri;
            frame.Graphic.GraphicData.Content = new oo.fst();
            frame.Graphic.GraphicData.Content.e = chart ?? new oo.ChartDocument();
            oo.TwoCellAnchor anchor = new oo.TwoCellAnchor();
            anchor.c = new oo.AnchorMarker();
            anchor.e = new oo.AnchorMarker();
            ((oo.DrawingAnchor)anchor).c = frame;
            bag.Entries.Add(new Tuple<string, object>("anchor", anchor));
            return anchor;
        }

        private static void AddNumber(AttributeBag bag, string name, double? value)
        {
            if (value.HasValue)
            {
                bag.Entries.Add(new Tuple<string, object>(name, value));
            }
        }
    }
}
