/*
 * Converts worksheet shapes to and from JSON. On export, WriteShapes filters the sheet's shape
 * list and passes each kept shape to WriteShape. WriteShape writes flag properties, a numeric
 * shapeType code and a "shapeData" object, which WriteModelInfo builds from the shape's
 * drawing-anchor model; WriteAlignmentInfo adds text alignment codes. On import, ReadShapes walks
 * a JSON array and calls ReadAnchor for each object. ReadAnchor gathers the top-level values,
 * hands "shapeData" to ParseModelInfo and ParseAnchorPoint, and then copies the gathered values
 * onto the anchor those return. Every reading method uses the same token loop: it records
 * reader.nz on entry and stops at the first matching closing token whose nz is at most that value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using oo = GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds no state of its own. All work goes through static methods, and the nested ShapeFlags
    /// class is plain data.
    /// </summary>
    internal class ShapeSerializer
    {
        /// <summary>
        /// WriteShape writes these codes as "shapeType", and ReadAnchor reads them back to choose
        /// which node receives the alt text. ShapeTypeShape (5) is the default on both sides.
        /// </summary>
        private const int ShapeTypePicture = 1;
        private const int ShapeTypeGroup = 3;
        private const int ShapeTypeConnector = 4;
        private const int ShapeTypeShape = 5;
        private const int ShapeTypeSlicer = 6;
        private const int ShapeTypeFormControl = 7;
        private const int ShapeTypeChart = 8;
        private const int ShapeTypeAutomatic = 9;

        /// <summary>
        /// These codes are written as "anchorType" inside "shapeData". ParseModelInfo never reads
        /// them back; it picks the anchor kind from whether startPoint and endPoint are present.
        /// </summary>
        private const int AnchorTypeTwoCell = 0;
        private const int AnchorTypeOneCell = 1;
        private const int AnchorTypeAbsolute = 2;

        /// <summary>
        /// Writes a "shapes" array of the sheet's exportable shapes. GenericShape instances are
        /// skipped. Shapes of the listed types and of the default ShapeType value are kept. Form
        /// controls are kept only when options is null or ShowTabs is false. When no shape passes,
        /// nothing is written, not even the property name.
        /// </summary>
        internal static void WriteShapes(Worksheet2 sheet, JsonWriter2 writer, ViewOptions2 options)
        {
            sheet.Shapes.u();
            var csList = sheet.Shapes.ShapeList.Where((GrapeCity.Documents.Excel.Drawing.Shape2 g) =>
            {
                if (g is GrapeCity.Documents.Excel.Drawing.GenericShape)
                {
                    return false;
                }

                // A null options counts as ShowTabs false, so form controls are exported when no
                // options are given.
                var flag = g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Chart
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Slicer
                           || g.Type == default(GrapeCity.Documents.Excel.Drawing.ShapeType)
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.FreeForm
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Line
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Callout
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.TextBox
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Group
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Picture
                           || g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Graphic
                           || (g.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.FormControl && !(options?.ShowTabs ?? false));
                return flag;
            });
            // csList is a deferred LINQ query, so Any() and the foreach below each run the filter
            // over ShapeList again.
            if (csList.Any())
            {
                writer.WritePropertyName("shapes");
                writer.WriteStartArray();
                foreach (var cs in csList)
                {
                    // Form controls are dropped here under the same ShowTabs condition that the
                    // filter uses.
                    if (cs.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.FormControl)
                    {
                        if (options?.ShowTabs ?? false)
                        {
                            continue;
                        }
                    }
                    // IsRoundTripped is true only while this one shape is being written and is
                    // cleared right after, so the flag does not stay set once export finishes.
                    cs.IsRoundTripped = true;
                    WriteShape(cs, writer);
                    cs.IsRoundTripped = false;
                }
                writer.WriteEndArray();
                // In this file, every nested value written after WritePropertyName is followed by
                // WriteEmptyProperty once it is closed; keep that pairing when adding new nested
                // properties.
                writer.WriteEmptyProperty();
            }
        }

        /// <summary>
        /// Writes one shape object, or nothing when IsJsonExportable is false. The model from
        /// ToModel(workbook, true) is built once and feeds both WriteAlignmentInfo and the
        /// shapeData block, so both describe the same snapshot of the shape.
        /// </summary>
        internal static void WriteShape(GrapeCity.Documents.Excel.Drawing.Shape2 shape, JsonWriter2 writer)
        {
            if (!shape.IsJsonExportable) return;

            var absolutModel = shape.ToModel(shape.AnchorSheet.Workbook, true);
            writer.WriteStartObject();
            if (shape.Name != null)
                writer.WriteProperty("name", shape.MakeUniqueName(shape.Name.Replace("\"", "\\\"")));

            writer.WriteProperty("canPrint", shape.IsPrintable);
            writer.WriteProperty("isLocked", shape.Locked);
            writer.WriteProperty("allowRotate", shape.SizeWithCells);
            writer.WriteProperty("showHandle", shape.MoveWithCells);
            // hw, ib, TransparentFlag and hx are written only when they are non-null, so an absent
            // value produces no property at all rather than a JSON null.
            if (shape.hw != null)
            {
                writer.WriteProperty("allowResize", shape.hw);
            }
            if (shape.ib != null)
            {
                writer.WritePropertyName("formulaItems");
                // ib is cast to JObject, serialized with Newtonsoft and emitted raw, so it appears
                // as a nested object rather than a quoted string. If ib is not a JObject, the as
                // cast gives null and SerializeObject writes the literal null.
                writer.WriteRawValue(Newtonsoft.Json.JsonConvert.SerializeObject(shape.ib as JObject));
                writer.WriteEmptyProperty();
            }
            if (shape.TransparentFlag != null)
            {
                writer.WriteProperty("isFloatingObject", (object)shape.TransparentFlag);
            }
            if (shape.hx != null)
            {
                writer.WriteProperty("allowMove", (object)shape.hx);
            }
            StyleConverter3.WritePlacement(shape, writer);
            WriteAlignmentInfo(absolutModel, writer);

            // The checks run in priority order. The Connector flag wins over Type. Then come
            // group, picture or graphic (both map to code 1), form control, chart and slicer, and
            // last the preset auto shape. Anything else stays at 5. For example, a shape with
            // Connector true and Type Line writes 4, and a text box whose IsPresetAutoShape is
            // false writes 5.
            int shapeType = ShapeTypeShape;
            if (shape.Connector)
                shapeType = ShapeTypeConnector;
            else if (shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Group)
                shapeType = ShapeTypeGroup;
            else if (shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Picture || shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Graphic)
                shapeType = ShapeTypePicture;
            else if (shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.FormControl)
                shapeType = ShapeTypeFormControl;
            else if (shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Chart)
                shapeType = ShapeTypeChart;
            else if (shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Slicer)
                shapeType = ShapeTypeSlicer;
            else if (shape.IsPresetAutoShape)
                shapeType = ShapeTypeAutomatic;

            writer.WriteProperty("shapeType", shapeType);
            // Slicers that are TableSlicerShape instances are marked "timeline". ReadAnchor uses
            // this marker to build TimelineProperties instead of SlicerProperties.
            if (shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Slicer && shape is GrapeCity.Documents.Excel.Drawing.TableSlicerShape)
            {
                writer.WriteProperty("slicerType", "timeline");
            }
            // alt is written only when ht is non-empty, and the text first goes through
            // StyleConverter3.EscapeXml.
            if (!String.IsNullOrEmpty(shape.ht))
            {
                writer.WriteProperty("alt", StyleConverter3.EscapeXml(shape.ht));
            }
            writer.WritePropertyName("shapeData");
            WriteModelInfo(absolutModel, writer);
            writer.WriteEmptyProperty();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the shapeData object: first a position block for the anchor kind, then each
        /// content part that is non-null. Every offset and size goes through EmuToPoints and then
        /// PixelsToPoints. On the way back in, ParseAnchorPoint and ParseModelInfo apply
        /// PointsToPixels and then PointsToEmu. A model that is none of the three anchor kinds gets
        /// no anchorType and no position, only its content parts.
        /// </summary>
        private static void WriteModelInfo(oo.DrawingAnchor model, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            // One-cell anchors write the start marker from b, width and height from fields of d,
            // and d itself under "ext" through ChartXmlWriter.WriteExtent.
            if (model is oo.OneCellAnchor)
            {
                var oneCellModel = model as oo.OneCellAnchor;
                writer.WriteProperty("anchorType", AnchorTypeOneCell);
                writer.WritePropertyName("startPoint");
                writer.WriteStartObject();
                writer.WriteProperty("row", oneCellModel.b.g);
                writer.WriteProperty("col", oneCellModel.b.e);
                writer.WriteProperty("rowOffset", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(oneCellModel.b.h)));
                writer.WriteProperty("colOffset", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(oneCellModel.b.f)));
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
                writer.WriteProperty("width", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(oneCellModel.d.c)));
                writer.WriteProperty("height", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(oneCellModel.d.d)));
                if (oneCellModel.d != null)
                {
                    writer.WritePropertyName("ext");
                    ChartXmlWriter.WriteExtent(writer, oneCellModel.d);
                    writer.WriteEmptyProperty();
                }
            }
            else if (model is oo.TwoCellAnchor)
            {
                var twoCellModel = model as oo.TwoCellAnchor;
                writer.WriteProperty("anchorType", AnchorTypeTwoCell);
                writer.WritePropertyName("startPoint");
                writer.WriteStartObject();
                writer.WriteProperty("row", twoCellModel.c.RowIndex);
                writer.WriteProperty("col", twoCellModel.c.ColumnIndex);
                writer.WriteProperty("rowOffset", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(twoCellModel.c.RowOffsetEmu)));
                writer.WriteProperty("colOffset", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(twoCellModel.c.ColumnOffsetEmu)));
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
                writer.WritePropertyName("endPoint");
                writer.WriteStartObject();
                writer.WriteProperty("row", twoCellModel.e.g);
                writer.WriteProperty("col", twoCellModel.e.e);
                writer.WriteProperty("rowOffset", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(twoCellModel.e.h)));
                writer.WriteProperty("colOffset", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(twoCellModel.e.f)));
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
            }
            else if (model is oo.AbsoluteAnchorShape)
            {
                var absoluteModel = model as oo.AbsoluteAnchorShape;
                writer.WriteProperty("anchorType", AnchorTypeAbsolute);
                writer.WriteProperty("x", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(absoluteModel.a.c)));
                writer.WriteProperty("y", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(absoluteModel.a.d)));
                writer.WriteProperty("width", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(absoluteModel.b.c)));
                writer.WriteProperty("height", FontMetrics.PixelsToPoints(FontMetrics.EmuToPoints(absoluteModel.b.d)));
            }

            // Each content part has its own null check, so one anchor can emit several of cxnSp,
            // grpSp, sp, pic and clientData.
            if (model.e != null)
            {
                writer.WritePropertyName("cxnSp");
                ChartXmlWriter.WriteConnector(writer, model.e);
                writer.WriteEmptyProperty();
            }
            if (model.b != null)
            {
                writer.WritePropertyName("grpSp");
                ChartXmlWriter.WriteAnchorGroupShape(writer, model.b);
                writer.WriteEmptyProperty();
            }
            if (model.a != null)
            {
                writer.WritePropertyName("sp");
                ChartXmlWriter.WriteAnchorShape(writer, model.a);
                writer.WriteEmptyProperty();
            }
            if (model.v != null)
            {
                writer.WritePropertyName("pic");
                ChartXmlWriter.WritePicture(writer, model.v);
                writer.WriteEmptyProperty();
            }
            if (model.x != null)
            {
                writer.WritePropertyName("clientData");
                ChartXmlWriter.WriteClientData(writer, model.x);
                writer.WriteEmptyProperty();
            }

            // graphicFrame comes from c when c is set. Otherwise it comes from w.a.f, which is
            // where ReadAnchor moves a slicer's frame, so slicers round-trip under the same key.
            if (model.c != null)
            {
                writer.WritePropertyName("graphicFrame");
                ChartXmlWriter.WriteGraphicFrame(writer, model.c);
                writer.WriteEmptyProperty();
            }
            else if (model.w != null && model.w.a != null)
            {
                writer.WritePropertyName("graphicFrame"); // slicer
                ChartXmlWriter.WriteGraphicFrame(writer, model.w.a.f);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes hAlign and vAlign codes (0, 1 or 2), but only when the model's a is a ShapeBody
        /// whose n is non-null. Zero values are left out, so a missing key here stands for 0.
        /// </summary>
        private static void WriteAlignmentInfo(oo.DrawingAnchor model, JsonWriter2 writer)
        {
            int hAlign = 0, vAlign = 0;
            if (!(model.a is oo.ShapeBody shapeBody))
                return;
            if (shapeBody.n != null)
            {
                // AnchorCenter having any value, true or false, sets hAlign to 1, and the
                // paragraph justification is then not checked.
                bool isHAlignCenter = shapeBody.n.d.AnchorCenter.HasValue;
                // Values other than t, ctr and b leave vAlign at 0.
                switch (shapeBody.n.d.ax)
                {
                    case ParagraphAlign.t:
                        vAlign = 0;
                        break;
                    case ParagraphAlign.ctr:
                        vAlign = 1;
                        break;
                    case ParagraphAlign.b:
                        vAlign = 2;
                        break;
                }
                if (isHAlignCenter)
                    hAlign = 1;
                else if (shapeBody.n.f.Count > 0 && shapeBody.n.f[0].d != null)
                {
                    switch (shapeBody.n.f[0].d.ax)
                    {
                        case oo.TextJustification.Left:
                            hAlign = 0;
                            break;
                        case oo.TextJustification.Center:
                            hAlign = 1;
                            break;
                        case oo.TextJustification.Right:
                            hAlign = 2;
                            break;
                    }
                }
            }
            if (hAlign != 0)
                writer.WriteProperty("hAlign", hAlign);
            if (vAlign != 0)
                writer.WriteProperty("vAlign", vAlign);
        }

        /// <summary>
        /// Reads a JSON array of shape objects into AttributeBags. ReadAnchor parses each object
        /// whatever ignoreAnchor is, so the reader always moves past it. Only when ignoreAnchor is
        /// false is the anchor added to sheet.Pictures.aet and the bag returned, ending with the
        /// entries "anchor" and then "sheet". With ignoreAnchor true, the returned list is empty.
        /// </summary>
        internal static List<AttributeBag> ReadShapes(Worksheet2 sheet, JsonTokenReader reader, bool ignoreAnchor)
        {
            var list = new List<AttributeBag>();
            // The loop ends at the first EndArray whose nz is at most this value; EndArray tokens
            // with a higher nz do not stop it.
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    var bag = new AttributeBag();
                    oo.DrawingAnchor anchor = ReadAnchor(reader, bag);
                    if (!ignoreAnchor)
                    {
                        // The anchor is added to the sheet's Pictures.aet as it is read, so the
                        // sheet holds it whatever the caller does with the returned list.
                        sheet.Pictures.aet.Add(anchor);
                        bag.Entries.Add(new Tuple<string, object>("sheet", sheet));
                        list.Add(bag);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Fills a ShapeFlags from one JSON object. Keys that are missing keep false, and keys not
        /// in the switch are ignored.
        /// </summary>
        internal static ShapeFlags ReadShapeFlags(JsonTokenReader reader)
        {
            var result = new ShapeFlags();
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "isLocked":
                            result.Locked = reader.abv().Value;
                            break;
                        case "canPrint":
                            result.CanPrint = reader.abv().Value;
                            break;
                        case "dynamicMove":
                            result.DynamicMove = reader.abv().Value;
                            break;
                        case "dynamicSize":
                            result.DynamicSize = reader.abv().Value;
                            break;
                        case "allowResize":
                            result.AllowResize = reader.abv().Value;
                            break;
                        case "allowRotate":
                            result.AllowRotate = reader.abv().Value;
                            break;
                        case "allowMove":
                            result.AllowMove = reader.abv().Value;
                            break;
                        case "showHandle":
                            result.ShowHandle = reader.abv().Value;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Each StartObject inside the array goes to ReadShapeFlags, which reads through its
        /// EndObject, so the loop here only ever sees array-level tokens. An empty array yields an
        /// empty list.
        /// </summary>
        internal static List<ShapeFlags> ReadShapeFlagsList(JsonTokenReader reader)
        {
            var list = new List<ShapeFlags>();
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.StartObject)
                {
                    var result = ReadShapeFlags(reader);
                    list.Add(result);
                }
            }
            return list;
        }

        /// <summary>
        /// Parses one shape object. When keys are missing, dynamicMove, dynamicSize, allowRotate,
        /// showHandle, isLocked and canPrint default to true; allowMove, isFloatingObject,
        /// formulaItems and allowResize default to null; shapeType defaults to 5. Values are
        /// gathered first and applied after the object closes, so key order does not matter.
        /// shapeData replaces the model outright, and without it a plain DrawingAnchor is filled.
        /// The result is also added to bag under "anchor".
        /// </summary>
        internal static oo.DrawingAnchor ReadAnchor(JsonTokenReader reader, AttributeBag bag)
        {
            var ooModel = new oo.DrawingAnchor();
            bool isDynamicMove = true, isDynamicSize = true;
            // alt starts empty, so a missing "alt" key skips the alt step below.
            string alt = "";
            bool allowRotate = true, showHandle = true;
            bool isLocked = true;
            bool canPrint = true;
            bool? allowMove = null;
            bool? isFloatingObject = null;
            object formulaItems = null;
            object allowResize = null;
            int shapeType = ShapeTypeShape;
            string name = null;
            string slicerType = null;
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "name":
                            name = reader.abs();
                            break;
                        case "canPrint":
                            canPrint = reader.abv().Value;
                            break;
                        case "isLocked":
                            isLocked = reader.abv().Value;
                            break;
                        case "dynamicMove":
                            var dynamicMove = reader.abv();
                            if (dynamicMove == null) break;
                            isDynamicMove = dynamicMove.Value;
                            break;
                        case "dynamicSize":
                            var dynamicSize = reader.abv();
                            if (dynamicSize == null) break;
                            isDynamicSize = dynamicSize.Value;
                            break;
                        case "shapeType":
                            var _shapeType = reader.abr();
                            if (_shapeType == null) break;
                            shapeType = _shapeType.Value;
                            break;
                        case "shapeData":
                            ooModel = ParseModelInfo(reader);
                            break;
                        // abq() moves to the value token, and nx is read with as string, so a
                        // non-string value leaves alt null and the alt step is skipped.
                        case "alt":
                            reader.abq();
                            alt = reader.nx as string;
                            break;
                        case "allowRotate":
                            var _allowRotate = reader.abv();
                            if (_allowRotate == null) break;
                            allowRotate = _allowRotate.Value;
                            break;
                        case "showHandle":
                            var _showHandle = reader.abv();
                            if (_showHandle == null) break;
                            showHandle = _showHandle.Value;
                            break;
                        // formulaItems is read only when the value is an object. Newtonsoft
                        // deserializes the text returned by SheetSerializer.ReadJsonString, which
                        // for a JSON object gives a JObject, the same type WriteShape casts ib to.
                        case "formulaItems":
                            reader.abq();
                            if (reader.nw != JsonTokenType2.StartObject) break;
                            formulaItems = Newtonsoft.Json.JsonConvert.DeserializeObject(SheetSerializer.ReadJsonString(reader, false));
                            break;
                        // childrenData is read through to its closing EndArray and discarded, so
                        // its inner tokens are not taken as properties of this shape.
                        case "childrenData":
                            {
                                var childrenDepth = reader.nz;
                                while (reader.abq())
                                {
                                    if (reader.nw == JsonTokenType2.EndArray && childrenDepth >= reader.nz)
                                    {
                                        break;
                                    }
                                }
                                break;
                            }
                        // allowResize is read as text. An integer parse wins over a boolean parse,
                        // and text that parses as neither leaves the value null. For example, "2"
                        // gives int 2, "true" gives bool true and "yes" gives null.
                        case "allowResize":
                            string allowResizeStr2 = reader.abs();
                            int allowResizeInt = -1;
                            bool allowResizeBool = false;
                            if (Int32.TryParse(allowResizeStr2, out allowResizeInt))
                            {
                                allowResize = allowResizeInt;
                            }
                            else if (Boolean.TryParse(allowResizeStr2, out allowResizeBool))
                            {
                                allowResize = allowResizeBool;
                            }
                            break;
                        case "allowMove":
                            allowMove = reader.abv();
                            break;
                        case "isFloatingObject":
                            isFloatingObject = reader.abv();
                            break;
                        case "slicerType":
                            slicerType = reader.abs();
                            break;
                    }
                }
            }

            // These values are copied only after the loop, so they land on whatever model
            // shapeData produced, even when shapeData came after these keys in the JSON.
            ooModel.r = allowResize;
            ooModel.m = showHandle;
            ooModel.n = allowRotate;
            ooModel.o = allowMove;
            ooModel.p = isFloatingObject;
            // ClientData is created when it is missing, so isLocked and canPrint always have a
            // target.
            if (ooModel.x == null)
            {
                ooModel.x = new oo.ClientData();
            }
            ooModel.x.c = isLocked;
            ooModel.x.d = canPrint;
            ooModel.q = formulaItems;
            ooModel.aa = isDynamicMove;
            ooModel.ab = isDynamicSize;

            // slicer
            if (shapeType == ShapeTypeSlicer)
            {
                // For slicers, the graphic frame parsed into c (or a new frame) becomes w.a.f,
                // replacing any earlier w.a.f, and c is then cleared; WriteModelInfo's fallback
                // reads the frame from there. "timeline" fills TimelineProperties in slot j, and
                // any other slicerType, or none, fills SlicerProperties in slot i.
                if (slicerType == "timeline")
                {
                    ooModel.w = (ooModel.w ?? new oo.AlternateContentShape());
                    ooModel.w.a = (ooModel.w.a ?? new oo.AlternateChoice());
                    ooModel.w.a.f = (ooModel.c ?? new oo.GraphicFrame());
                    ooModel.w.a.f.c = (ooModel.w.a.f.c ?? new oo.ShapeTextBody());
                    ooModel.w.a.f.c.b = (ooModel.w.a.f.c.b ?? new oo.GraphicData());
                    ooModel.w.a.f.c.b.j = (ooModel.w.a.f.c.b.j ?? new oo.TimelineProperties());
                    // The name comes from c.a.c.n when that whole chain exists, otherwise from the
                    // JSON "name". It has to be read before c is set to null on the next line.
                    ooModel.w.a.f.c.b.j.b = ooModel?.c?.a?.c?.n ?? name;
                    ooModel.c = null;
                }
                else
                {
                    // Same restructuring as the timeline case; only the properties object and the
                    // slot it goes into differ.
                    ooModel.w = (ooModel.w ?? new oo.AlternateContentShape());
                    ooModel.w.a = (ooModel.w.a ?? new oo.AlternateChoice());
                    ooModel.w.a.f = (ooModel.c ?? new oo.GraphicFrame());
                    ooModel.w.a.f.c = (ooModel.w.a.f.c ?? new oo.ShapeTextBody());
                    ooModel.w.a.f.c.b = (ooModel.w.a.f.c.b ?? new oo.GraphicData());
                    ooModel.w.a.f.c.b.i = (ooModel.w.a.f.c.b.i ?? new oo.SlicerProperties());
                    ooModel.w.a.f.c.b.i.b = ooModel?.c?.a?.c?.n ?? name;
                    ooModel.c = null;
                }
            }
            // Alt text goes to a node that depends on shapeType. Code 9 and unrecognized codes
            // match no case, and a missing link in a chain leaves nvPr null; either way the alt
            // text is dropped. This step runs after the slicer block because the slicer case reads
            // w.a.f, which that block has just set.
            if (!String.IsNullOrEmpty(alt))
            {
                oo.BodyModel nvPr = null;
                switch (shapeType)
                {
                    case ShapeTypePicture:
                        nvPr = ooModel?.v?.a?.c;
                        break;
                    case ShapeTypeGroup:
                        nvPr = (ooModel?.b as oo.GroupContainer)?.a?.c;
                        break;
                    case ShapeTypeConnector:
                        nvPr = ooModel?.e?.a?.c;
                        break;
                    case ShapeTypeShape:
                    case ShapeTypeFormControl:
                        nvPr = (ooModel?.a as oo.ShapeBody)?.k?.c;
                        break;
                    case ShapeTypeSlicer:
                        nvPr = ooModel?.w?.a?.f?.a?.c;
                        break;
                    case ShapeTypeChart:
                        nvPr = ooModel?.c?.a?.c;
                        break;
                }
                if (nvPr != null)
                {
                    nvPr.p = alt;
                }
            }

            // Only a TwoCellAnchor gets f, derived from dynamicMove and dynamicSize through
            // StyleConverter3.GetPlacement and AnchorFlagsConverter.ToEditAs. Every anchor also
            // keeps both values in aa and ab.
            if (ooModel is oo.TwoCellAnchor twoCellModel)
            {
                twoCellModel.f = GrapeCity.Documents.Excel.Drawing.AnchorFlagsConverter.ToEditAs(StyleConverter3.GetPlacement(isDynamicMove, isDynamicSize));
                bag.Entries.Add(new Tuple<string, object>("anchor", twoCellModel));
                return twoCellModel;
            }

            bag.Entries.Add(new Tuple<string, object>("anchor", ooModel));
            return ooModel;
        }

        /// <summary>
        /// Builds four candidate anchors up front and copies each parsed part onto every candidate
        /// that has a slot for it. It picks one when the object closes. With both points, it
        /// returns AlternateTwoCellAnchor if pic set its v, otherwise TwoCellAnchor. With one point
        /// it returns OneCellAnchor. With neither it returns AbsoluteAnchorShape, built from x, y,
        /// width and height. For example, {startPoint, endPoint, sp} gives a TwoCellAnchor and
        /// {x:10, y:20, width:100, height:50} gives an absolute anchor.
        /// </summary>
        private static oo.DrawingAnchor ParseModelInfo(JsonTokenReader reader)
        {
            var oneCellAnchor = new oo.OneCellAnchor();
            var twoCellAnchor = new oo.TwoCellAnchor();
            var startAnchor = new oo.AlternateTwoCellAnchor();
            var absoluteAnchor = new oo.AbsoluteAnchorShape();
            var fromPoint = new oo.AnchorMarker();
            var toPoint = new oo.AnchorMarker();
            var offPoint = new oo.PointOffset();
            var extRect = new oo.SizeExtent();
            var chartPic = new oo.ShapeBody();
            var shapePoint = new oo.ConnectorData();
            var grpPoint = new oo.GroupContainer();
            var clientData = new oo.ClientData();
            var ext = new oo.SizeExtent();
            var picPoint = new oo.Picture2();
            var picShape = new oo.GraphicFrame();
            bool hasToPoint = false;
            bool hasFromPoint = false;

            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "startPoint":
                            fromPoint = ParseAnchorPoint(reader);
                            twoCellAnchor.c = fromPoint;
                            oneCellAnchor.b = fromPoint;
                            startAnchor.c = fromPoint;
                            hasFromPoint = true;
                            break;
                        case "endPoint":
                            toPoint = ParseAnchorPoint(reader);
                            twoCellAnchor.e = toPoint;
                            startAnchor.e = toPoint;
                            hasToPoint = true;
                            break;
                        case "pic":
                            picPoint = ChartModelReader.ReadPicture(reader);
                            twoCellAnchor.v = picPoint;
                            startAnchor.v = picPoint;
                            oneCellAnchor.v = picPoint;
                            absoluteAnchor.v = picPoint;
                            break;
                        case "sp":
                            chartPic = ChartModelReader.ReadAnchorShape(reader);
                            // The casts are needed because some anchor types declare a member with
                            // the same name as one on DrawingAnchor. AbsoluteAnchorShape.a, for
                            // example, holds the offset set at the end, while DrawingAnchor.a
                            // holds this shape body.
                            twoCellAnchor.a = chartPic;
                            ((oo.DrawingAnchor)oneCellAnchor).a = chartPic;
                            startAnchor.a = chartPic;
                            ((oo.DrawingAnchor)absoluteAnchor).a = chartPic;
                            break;
                        case "cxnSp":
                            shapePoint = ChartModelReader.ReadConnector(reader);
                            ((oo.DrawingAnchor)twoCellAnchor).e = shapePoint;
                            ((oo.DrawingAnchor)startAnchor).e = shapePoint;
                            oneCellAnchor.e = shapePoint;
                            absoluteAnchor.e = shapePoint;
                            break;
                        case "grpSp":
                            grpPoint = ChartModelReader.ReadGroupShape(reader);
                            twoCellAnchor.b = grpPoint;
                            startAnchor.b = grpPoint;
                            ((oo.DrawingAnchor)oneCellAnchor).b = grpPoint;
                            ((oo.DrawingAnchor)absoluteAnchor).b = grpPoint;
                            break;
                        // x, y, width and height fill offPoint and extRect, which are used only
                        // when neither point is present. They are converted with
                        // PointsToPixels(-1) and then PointsToEmu, the reverse order of the write
                        // path.
                        case "x":
                            double? offPointX = reader.abu();
                            if (!offPointX.HasValue) break;
                            offPoint.c = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(offPointX.Value, -1));
                            break;
                        case "y":
                            double? offPointY = reader.abu();
                            if (!offPointY.HasValue) break;
                            offPoint.d = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(offPointY.Value, -1));
                            break;
                        case "width":
                            double? extRectX = reader.abu();
                            if (!extRectX.HasValue) break;
                            extRect.c = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(extRectX.Value, -1));
                            break;
                        case "height":
                            double? extRectY = reader.abu();
                            if (!extRectY.HasValue) break;
                            extRect.d = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(extRectY.Value, -1));
                            break;
                        case "clientData":
                            clientData = ChartModelReader.ReadClientData(reader);
                            twoCellAnchor.x = clientData;
                            startAnchor.x = clientData;
                            oneCellAnchor.x = clientData;
                            absoluteAnchor.x = clientData;
                            break;
                        // ext sets oneCellAnchor.d and absoluteAnchor.b. For an absolute result, b
                        // is overwritten below by extRect, so width and height decide its size.
                        case "ext":
                            ext = ChartModelReader.ReadExtent(reader);
                            oneCellAnchor.d = ext;
                            absoluteAnchor.b = ext;
                            break;
                        case "graphicFrame":
                            picShape = ChartModelReader.ReadGraphicFrame(reader);
                            ((oo.DrawingAnchor)twoCellAnchor).c = picShape;
                            ((oo.DrawingAnchor)startAnchor).c = picShape;
                            oneCellAnchor.c = picShape;
                            absoluteAnchor.c = picShape;
                            break;
                    }
                }
            }
            if (hasToPoint && hasFromPoint)
            {
                if (startAnchor.v != null)
                {
                    return startAnchor;
                }
                return twoCellAnchor;
            }
            else if (hasToPoint || hasFromPoint)
            {
                return oneCellAnchor;
            }

            // These two assignments come after the loop, so the absolute result's position and
            // size always come from x, y, width and height; keys that are absent give a default
            // PointOffset or SizeExtent.
            absoluteAnchor.a = offPoint;
            absoluteAnchor.b = extRect;
            return absoluteAnchor;
        }

        /// <summary>
        /// Reads row, col, rowOffset and colOffset into a new AnchorMarker. Missing or null values
        /// leave the marker's defaults in place. Offsets go through PointsToPixels(-1) and then
        /// PointsToEmu, reversing WriteModelInfo's conversion.
        /// </summary>
        private static oo.AnchorMarker ParseAnchorPoint(JsonTokenReader reader)
        {
            var ambigousAnchorPoint = new oo.AnchorMarker();
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth >= reader.nz)
                {
                    break;
                }
                if (reader.nw == JsonTokenType2.PropertyName)
                {
                    switch (reader.nx as string)
                    {
                        case "row":
                            int? ambigousRowIndex = reader.abr();
                            if (!ambigousRowIndex.HasValue) break;
                            ambigousAnchorPoint.RowIndex = ambigousRowIndex.Value;
                            break;
                        case "col":
                            int? ambigousColumnIndex = reader.abr();
                            if (!ambigousColumnIndex.HasValue) break;
                            ambigousAnchorPoint.ColumnIndex = ambigousColumnIndex.Value;
                            break;
                        case "rowOffset":
                            double? ambigousRowOffset = reader.abu();
                            if (!ambigousRowOffset.HasValue) break;
                            ambigousAnchorPoint.RowOffsetEmu = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(ambigousRowOffset.Value, -1));
                            break;
                        case "colOffset":
                            double? ambigousColumnOffset = reader.abu();
                            if (!ambigousColumnOffset.HasValue) break;
                            ambigousAnchorPoint.ColumnOffsetEmu = FontMetrics.PointsToEmu(FontMetrics.PointsToPixels(ambigousColumnOffset.Value, -1));
                            break;
                    }
                }
            }

            return ambigousAnchorPoint;
        }

        /// <summary>
        /// A mutable holder for eight booleans. A new instance has every flag false, whereas
        /// ReadAnchor starts most of its matching values at true.
        /// </summary>
        public class ShapeFlags
        {
            public bool Locked;
            public bool CanPrint;
            public bool DynamicMove;
            public bool DynamicSize;
            public bool AllowResize;
            public bool AllowRotate;
            public bool AllowMove;
            public bool ShowHandle;

            public ShapeFlags()
            {
            }
        }
    }
}
