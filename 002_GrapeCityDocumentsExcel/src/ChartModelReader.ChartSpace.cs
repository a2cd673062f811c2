/*
 * Reads chart-related JSON into chart object models, using one forward-only token reader that
 * every method shares. Each object reader follows the same loop: it records the reader's depth,
 * reads tokens, dispatches on property names, and stops at the EndObject that closes its object.
 * Property names that match no case are passed over. ReadChartDocument is the outer reader: it
 * hands its properties to ReadChartSpace, ReadChartStyle, ReadPivotSource, ReadPrintSettings,
 * ReadColors, ReadUserShapes and others, which call further readers, so each reader has to leave
 * the reader at the end of its own value before its caller continues. Array-valued properties are
 * read in place by stepping onto the StartArray and collecting each object element until the
 * matching EndArray, except the color scheme, whose nested array of integers, string arrays and
 * nulls is checked token by token and throws FormatException on any other shape.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    #pragma warning disable CS1591
    internal partial class ChartModelReader
    {
        /// <summary>
        /// Fills a ChartModel from the object that follows the current token. c is the depth on
        /// entry, and the loop ends at the first EndObject no deeper than c, which closes this
        /// object. Nested objects that sub-readers handle or that the loop passes over end deeper,
        /// so they do not stop it. If the stream ends first, Read returns false and the partly
        /// filled model is returned. Fields whose properties are absent keep their ChartModel
        /// defaults.
        /// </summary>
        public static ChartModel ReadChartSpace(JsonTokenReader a)
        {
            ChartModel ch = new ChartModel();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "title":
                            ch.o = ReadTitle(a);
                            break;

                        case "autoTitleDeleted":
                            ch.p = @as(a);
                            break;

                        case "pivotFmts":
                            // Unlike the other cases, the reader is moved from the property name
                            // onto the value before ReadPivotFormats runs, and only that result's
                            // b member is kept in q.
                            a.Read();
                            {
                                var children = ReadPivotFormats(a);
                                ch.q = children.b;
                            }
                            break;

                        case "view3D":
                            ch.r = ReadView3D(a);
                            break;

                        case "floor":
                            ch.s = ReadWall(a);
                            break;

                        case "sideWall":
                            ch.t = ReadWall(a);
                            break;

                        case "backWall":
                            ch.u = ReadWall(a);
                            break;

                        case "plotArea":
                            ch.v = ReadPlotArea(a);
                            break;

                        case "legend":
                            ch.w = ReadLegend(a);
                            break;

                        case "plotVisOnly":
                            ch.x = @as(a);
                            break;

                        case "dispBlanksAs":
                            ch.y = ReadDisplayBlanksAs(a);
                            break;

                        case "dispNaAsBlank":
                            ch.aa = @as(a);
                            break;

                        case "showDLblsOverMax":
                            ch.z = @as(a);
                            break;

                        // extLst is passed to ay directly, with the reader still on the property
                        // name; ReadPivotSource instead treats its extLst as an array of objects.
                        case "extLst":
                            ch.ab = ay(a);
                            break;
                    }
                }
            }
            return ch;
        }

        /// <summary>
        /// Style arrives in one of two forms: an object with an id or attribute plus one ShapeStyle
        /// per chart element, or a bare number or numeric string that the else branch stores as the
        /// style number.
        /// </summary>
        public static ChartStyle ReadChartStyle(JsonTokenReader a)
        {
            ChartStyle ch = new ChartStyle();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        // id and attribute both write bq, so when both are present the later one
                        // in the JSON wins. Convert.ToUInt32 throws OverflowException for negative
                        // values or values above UInt32.MaxValue.
                        case "id":
                            a.Read();
                            ch.bq = Convert.ToUInt32(a.Value);
                            break;

                        case "attribute":
                            // ReadAttributeId returns its default id when the attribute object
                            // holds no id, so bq is always set once this case is matched.
                            ch.bq = ReadAttributeId(a);
                            break;

                        case "axisTitle":
                            // Each element name from here on gets its own ShapeStyle from
                            // ReadShapeStyle in a separate field. The one exception is
                            // dataPointMarkerLayout, which is read by ReadMarkerLayout.
                            ch.ak = ReadShapeStyle(a);
                            break;

                        case "chartArea":
                            ch.am = ReadShapeStyle(a);
                            break;

                        case "categoryAxis":
                            ch.al = ReadShapeStyle(a);
                            break;

                        case "dataLabel":
                            ch.an = ReadShapeStyle(a);
                            break;

                        case "dataLabelCallout":
                            ch.ao = ReadShapeStyle(a);
                            break;

                        case "dataPoint":
                            ch.ap = ReadShapeStyle(a);
                            break;

                        case "dataPoint3D":
                            ch.aq = ReadShapeStyle(a);
                            break;

                        case "dataPointLine":
                            ch.ar = ReadShapeStyle(a);
                            break;

                        case "dataPointMarker":
                            ch.@as = ReadShapeStyle(a);
                            break;

                        case "dataPointMarkerLayout":
                            ch.at = ReadMarkerLayout(a);
                            break;

                        case "dataPointWireframe":
                            ch.au = ReadShapeStyle(a);
                            break;

                        case "dataTable":
                            ch.av = ReadShapeStyle(a);
                            break;

                        case "downBar":
                            ch.aw = ReadShapeStyle(a);
                            break;

                        case "dropLine":
                            ch.ax = ReadShapeStyle(a);
                            break;

                        case "errorBar":
                            ch.ay = ReadShapeStyle(a);
                            break;

                        case "floor":
                            ch.az = ReadShapeStyle(a);
                            break;

                        case "gridlineMajor":
                            ch.ba = ReadShapeStyle(a);
                            break;

                        case "gridlineMinor":
                            ch.bb = ReadShapeStyle(a);
                            break;

                        case "hiLoLine":
                            ch.bc = ReadShapeStyle(a);
                            break;

                        case "leaderLine":
                            ch.bd = ReadShapeStyle(a);
                            break;

                        case "legend":
                            ch.be = ReadShapeStyle(a);
                            break;

                        case "plotArea":
                            ch.bf = ReadShapeStyle(a);
                            break;

                        case "plotArea3D":
                            ch.bg = ReadShapeStyle(a);
                            break;

                        case "seriesAxis":
                            ch.bh = ReadShapeStyle(a);
                            break;

                        case "seriesLine":
                            ch.bi = ReadShapeStyle(a);
                            break;

                        case "title":
                            ch.bj = ReadShapeStyle(a);
                            break;

                        case "trendline":
                            ch.bk = ReadShapeStyle(a);
                            break;

                        case "trendlineLabel":
                            ch.bl = ReadShapeStyle(a);
                            break;

                        case "upBar":
                            ch.bm = ReadShapeStyle(a);
                            break;

                        case "valueAxis":
                            ch.bn = ReadShapeStyle(a);
                            break;

                        case "wall":
                            ch.bo = ReadShapeStyle(a);
                            break;
                    }
                }
                else if ((a.TokenType == JsonTokenType2.Integer) || (a.TokenType == JsonTokenType2.String))
                {
                    // Convert.ToByte accepts 0 to 255 and throws OverflowException outside that
                    // range, and a string must parse as a number. The break returns at once with
                    // the reader left on the scalar. For example, "style": 2 sets aj to 2 and
                    // leaves every other field at its default.
                    ch.aj = Convert.ToByte(a.Value);
                    break;
                }
            }
            return ch;
        }

        /// <summary>
        /// Returns the value of the last property named id inside the object, or 381 if there is
        /// none. The name test does not check depth, so an id in a nested object also counts. Every
        /// other property is read past.
        /// </summary>
        static uint ReadAttributeId(JsonTokenReader a)
        {
            uint attribute = 381;
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if ((a.TokenType == JsonTokenType2.PropertyName) && ((string) a.Value == "id"))
                {
                    a.Read();
                    // A negative id, or one above UInt32.MaxValue, throws OverflowException, and a
                    // non-numeric string throws FormatException.
                    attribute = Convert.ToUInt32(a.Value);
                }
            }

            return attribute;
        }

        /// <summary>
        /// Reads a marker layout with a symbol and a size. Either one may be missing, and then it
        /// keeps the MarkerLayout default.
        /// </summary>
        public static MarkerLayout ReadMarkerLayout(JsonTokenReader a)
        {
            MarkerLayout ch = new MarkerLayout();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "symbol":
                            // Enum.Parse matches the string against ChartSymbol names
                            // case-sensitively, and also accepts a numeric string. Any other text
                            // throws ArgumentException, which ends the whole read.
                            ch.e = (ChartSymbol) Enum.Parse(typeof(ChartSymbol), a.ReadAsString());
                            break;

                        case "size":
                            a.Read();
                            // The size must fit a byte, 0 to 255, or Convert.ToByte throws
                            // OverflowException.
                            ch.g = Convert.ToByte(a.Value);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Returns the text of the last mods property found inside the object, nested ones
        /// included, or null if there is none. ReadShapeStyle uses it for its attribute entry.
        /// </summary>
        public static string ReadMods(JsonTokenReader a)
        {
            string chdummy = null;
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if ((a.TokenType == JsonTokenType2.PropertyName) && ((string) a.Value == "mods"))
                    chdummy = a.ReadAsString();
            }

            return chdummy;
        }

        /// <summary>
        /// Builds the ShapeStyle for one chart element: line, fill and effect color references, a
        /// font reference, shape properties, default run properties, body properties, and the mods
        /// text taken from attribute. Entries that are absent stay null or default.
        /// </summary>
        public static ShapeStyle ReadShapeStyle(JsonTokenReader a)
        {
            ShapeStyle ch = new ShapeStyle();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "attribute":
                            ch.t = ReadMods(a);
                            break;

                        case "lnRef":
                            ch.k = ReadColorReference(a);
                            break;

                        case "fillRef":
                            ch.m = ReadColorReference(a);
                            break;

                        case "effectRef":
                            ch.n = ReadColorReference(a);
                            break;

                        case "fontRef":
                            ch.o = ReadFontReference(a);
                            break;

                        case "spPr":
                            ch.p = ReadStyleShapeProperties(a);
                            break;

                        case "defRPr":
                            ch.q = ReadRunProperties(a);
                            break;

                        case "bodyPr":
                            // false is passed on to ReadBodyProperties as its second argument.
                            ch.r = ReadBodyProperties(a, false);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Reads a style color reference: idx becomes a uint, and the color is given either as
        /// hslClr or as styleClr. When both are present, each is stored in its own field.
        /// </summary>
        public static ColorReference ReadColorReference(JsonTokenReader a)
        {
            ColorReference ch = new ColorReference();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        // Matching mods stores nothing. Its value is then passed over by the loop,
                        // the same way as any unmatched property.
                        case "mods":
                            break;

                        case "idx":
                            a.Read();
                            // Convert.ToUInt32 throws OverflowException for a negative idx.
                            ch.q = Convert.ToUInt32(a.Value);
                            break;

                        case "hslClr":
                            ch.l = ReadHslColor(a);
                            break;

                        case "styleClr":
                            ch.p = ReadColorValue(a);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Reads a pivot source: the name as a string, fmtId through au, and an optional list of
        /// extensions.
        /// </summary>
        public static PivotSource ReadPivotSource(JsonTokenReader a)
        {
            PivotSource ch = new PivotSource();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "name":
                            ch.d = a.ReadAsString();
                            break;

                        case "fmtId":
                            ch.e = au(a);
                            break;

                        case "extLst":
                            // extLst is an array here. a.Read() moves onto its StartArray, chdepth
                            // records that depth, and the inner loop runs to the first EndArray no
                            // deeper than it. Each object element is handed to ay and the result
                            // is appended. Elements that are not objects add nothing, and an empty
                            // array leaves f as an empty list rather than null.
                            List<ExtensionModel> children = new List<ExtensionModel>();
                            a.Read();
                            var chdepth = a.Depth;
                            while (a.Read())
                            {
                                if ((a.TokenType == JsonTokenType2.EndArray) && (chdepth >= a.Depth))
                                    break;

                                if (a.TokenType == JsonTokenType2.StartObject)
                                    children.Add(ay(a));
                            }

                            ch.f = children;
                            break;
                    }
                }
            }

            return ch;
        }

        public static ChartProtection ReadChartProtection(JsonTokenReader a)
        {
            ChartProtection ch = new ChartProtection();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "chartObject":
                            ch.f = @as(a);
                            break;

                        case "data":
                            ch.g = @as(a);
                            break;

                        case "formatting":
                            ch.h = @as(a);
                            break;

                        case "selection":
                            ch.i = @as(a);
                            break;

                        case "userInterface":
                            ch.j = @as(a);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Reads the six header and footer texts as strings, plus three flags. The flags go through
        /// Convert.ToBoolean, which takes a JSON bool, a "true" or "false" string in any case, or a
        /// number where nonzero means true. Other strings throw FormatException.
        /// </summary>
        public static HeaderFooter ReadHeaderFooter(JsonTokenReader a)
        {
            HeaderFooter ch = new HeaderFooter();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "oddHeader":
                            ch.j = a.ReadAsString();
                            break;

                        case "oddFooter":
                            ch.k = a.ReadAsString();
                            break;

                        case "evenHeader":
                            ch.l = a.ReadAsString();
                            break;

                        case "evenFooter":
                            ch.m = a.ReadAsString();
                            break;

                        case "firstHeader":
                            ch.n = a.ReadAsString();
                            break;

                        case "firstFooter":
                            ch.o = a.ReadAsString();
                            break;

                        case "alignWithMargins":
                            a.Read();
                            ch.p = Convert.ToBoolean(a.Value);
                            break;

                        case "differentOddEven":
                            a.Read();
                            ch.q = Convert.ToBoolean(a.Value);
                            break;

                        case "differentFirst":
                            a.Read();
                            ch.r = Convert.ToBoolean(a.Value);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Maps the margins l, r, t, b, header and footer to fields h through m. With
        /// InvariantCulture, a string value such as "0.75" parses as 0.75 even when the machine
        /// culture uses a comma as the decimal separator. Numeric tokens convert directly.
        /// </summary>
        public static PageMargins ReadPageMargins(JsonTokenReader a)
        {
            PageMargins ch = new PageMargins();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "l":
                            a.Read();
                            ch.h = Convert.ToDouble(a.Value, CultureInfo.InvariantCulture);
                            break;

                        case "r":
                            a.Read();
                            ch.i = Convert.ToDouble(a.Value, CultureInfo.InvariantCulture);
                            break;

                        case "t":
                            a.Read();
                            ch.j = Convert.ToDouble(a.Value, CultureInfo.InvariantCulture);
                            break;

                        case "b":
                            a.Read();
                            ch.k = Convert.ToDouble(a.Value, CultureInfo.InvariantCulture);
                            break;

                        case "header":
                            a.Read();
                            ch.l = Convert.ToDouble(a.Value, CultureInfo.InvariantCulture);
                            break;

                        case "footer":
                            a.Read();
                            ch.m = Convert.ToDouble(a.Value, CultureInfo.InvariantCulture);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Consumes the rest of the current object without storing anything and always returns
        /// ChartPageOrientation.default.
        /// </summary>
        public static ChartPageOrientation ReadDefaultOrientation(JsonTokenReader a)
        {
            ChartPageOrientation ch = ChartPageOrientation.@default;
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;
            }

            return ch;
        }

        public static ExternalData ReadExternalData(JsonTokenReader a)
        {
            ExternalData ch = new ExternalData();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "autoUpdate":
                            ch.c = @as(a);
                            break;

                        case "id":
                            ch.d = a.ReadAsString();
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Reads page setup. "orientation" is a raw integer cast to ChartPageOrientation, so a number
        /// outside the enum is kept as it is and not rejected. "paperSize", "firstPageNumber" and
        /// "copies" throw OverflowException if they are negative.
        /// </summary>
        public static ChartPageSetup ReadPageSetup(JsonTokenReader a)
        {
            ChartPageSetup ch = new ChartPageSetup();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "paperSize":
                            a.Read();
                            // Values above UInt32.MaxValue also throw OverflowException, and a
                            // non-numeric string throws FormatException.
                            ch.j = Convert.ToUInt32(a.Value);
                            break;

                        case "firstPageNumber":
                            a.Read();
                            // firstPageNumber is stored whether or not useFirstPageNumber is
                            // present or true. The two are read independently.
                            ch.k = Convert.ToUInt32(a.Value);
                            break;

                        case "orientation":
                            a.Read();
                            // Convert.ToInt32 throws OverflowException for a number outside the
                            // Int32 range, before any cast to the enum happens.
                            ch.l = (ChartPageOrientation) Convert.ToInt32(a.Value);
                            break;

                        case "blackAndWhite":
                            a.Read();
                            ch.m = Convert.ToBoolean(a.Value);
                            break;

                        case "draft":
                            a.Read();
                            ch.n = Convert.ToBoolean(a.Value);
                            break;

                        case "useFirstPageNumber":
                            a.Read();
                            ch.o = Convert.ToBoolean(a.Value);
                            break;

                        case "horizontalDpi":
                            a.Read();
                            // The DPI values are signed, so a negative number is stored as given.
                            ch.p = Convert.ToInt32(a.Value);
                            break;

                        case "verticalDpi":
                            a.Read();
                            ch.q = Convert.ToInt32(a.Value);
                            break;

                        case "copies":
                            a.Read();
                            ch.r = Convert.ToUInt32(a.Value);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Combines header/footer, margins and page setup, each read by its own method, with
        /// legacyDrawingHF read through aw. Parts that are absent stay null.
        /// </summary>
        public static ChartPrintSettings ReadPrintSettings(JsonTokenReader a)
        {
            ChartPrintSettings ch = new ChartPrintSettings();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "headerFooter":
                            ch.e = ReadHeaderFooter(a);
                            break;

                        case "pageMargins":
                            ch.f = ReadPageMargins(a);
                            break;

                        case "pageSetup":
                            ch.g = ReadPageSetup(a);
                            break;

                        case "legacyDrawingHF":
                            ch.h = aw(a);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Reads a whole chart document and routes each top-level property to its reader.
        /// Properties may come in any order. Names not listed, and their nested content, are read
        /// past until the document object's EndObject.
        /// </summary>
        public static ChartDocument ReadChartDocument(JsonTokenReader a)
        {
            ChartDocument ch = new ChartDocument();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string) a.Value)
                    {
                        // colorScheme and colors both store into ao, so if both are present the
                        // later one in the JSON replaces the earlier. The colorScheme value is an
                        // array, so the reader is first moved onto its StartArray, which
                        // ReadCompositeArray requires.
                        case "colorScheme":
                            a.Read();
                            ch.ao = ReadColorScheme(a);
                            break;

                        case "date1904":
                            ch.v = @as(a);
                            break;

                        case "lang":
                            ch.w = bl(a);
                            break;

                        case "roundedCorners":
                            ch.x = @as(a);
                            break;

                        case "style":
                            ch.y = ReadChartStyle(a);
                            break;

                        case "alternatContentSet":
                            // The alternate-content entries are kept as raw values: two flags from
                            // Convert.ToBoolean and the content itself as a string from
                            // ReadAsString.
                            a.Read();
                            ch.z = Convert.ToBoolean(a.Value);
                            break;

                        case "alternateContent":
                            ch.aa = a.ReadAsString();
                            break;

                        case "alternateContentSpecified":
                            a.Read();
                            ch.ab = Convert.ToBoolean(a.Value);
                            break;

                        case "clrMapOvr":
                            ch.ac = ju(a);
                            break;

                        case "pivotSource":
                            ch.ad = ReadPivotSource(a);
                            break;

                        case "protection":
                            ch.ae = ReadChartProtection(a);
                            break;

                        case "chartData":
                            // chartData is stored in am and chart in af. ReadChartSpace runs only
                            // if a chart property is present, so af is otherwise left at its
                            // default.
                            ch.am = ReadDataDimensions(a);
                            break;

                        case "chart":
                            ch.af = ReadChartSpace(a);
                            break;

                        case "colors":
                            ch.ao = ReadColors(a);
                            break;

                        case "spPr":
                            ch.ag = ReadShapeProperties(a);
                            break;

                        case "txPr":
                            ch.ah = ReadTextProperties(a, false);
                            break;

                        case "externalData":
                            ch.ai = ReadExternalData(a);
                            break;

                        case "printSettings":
                            ch.aj = ReadPrintSettings(a);
                            break;

                        case "userShapes":
                            // ReadUserShapes returns null when the array holds no objects, so ak
                            // stays null rather than holding an empty wrapper.
                            ch.ak = ReadUserShapes(a);
                            break;

                        case "extLst":
                            ch.al = ay(a);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Expects the reader on the StartArray of the color scheme. ReadCompositeArray parses the
        /// array into ItemFilter entries, which ThemeColorConverter.ToSettings turns into the
        /// returned DataLabelBlock.
        /// </summary>
        static DataLabelBlock ReadColorScheme(JsonTokenReader a)
        {
            IReadOnlyList<ItemFilter> items = ReadCompositeArray(a);
            if (items == null)
                return null;

            return ThemeColorConverter.ToSettings(items);
        }

        /// <summary>
        /// Parses an array whose elements are integers, arrays of strings, or null, and throws
        /// FormatException for any other shape. For example, [4, ["a", "b"], null] gives three
        /// entries: one with Index 4, one with Names a and b, and a null entry. depth is the
        /// StartArray's depth, and the final check needs the reader on the matching EndArray at
        /// that same depth.
        /// </summary>
        static IReadOnlyList<ItemFilter> ReadCompositeArray(JsonTokenStream a)
        {
            // If nothing has been read yet, the first token is fetched. A stream with no tokens at
            // all throws here.
            if (a.TokenType == JsonTokenType2.None && !a.Read())
            {
                throw new FormatException("Error reading JArray from JsonReader.");
            }
            if (a.TokenType != JsonTokenType2.StartArray)
            {
                throw new FormatException("Error reading JArray from JsonReader. Current JsonReader item is not an array.");
            }
            List<ItemFilter> list = new List<ItemFilter>();
            int depth = a.Depth;
            // Steps past StartArray onto the first element, or onto EndArray when the array is
            // empty; an empty array then returns an empty list.
            if (!a.Read())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }

            FillCompositeList(a, list);
            // A different depth means the stream ended before the closing EndArray, which is how
            // input cut off mid-array is reported.
            if (a.Depth != depth)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return list;
        }

        /// <summary>
        /// Walks the elements at one array level, starting on the current token, and adds one list
        /// entry per element. It returns while on the closing EndArray, which is the position the
        /// caller's depth check needs.
        /// </summary>
        static void FillCompositeList(JsonTokenStream a, List<ItemFilter> list)
        {
            while (true)
            {
                ItemFilter item;
                switch (a.TokenType)
                {
                    // Nested arrays and integers become ItemFilter values. A JSON null adds a null
                    // entry rather than an empty ItemFilter, so each element keeps its position.
                    case JsonTokenType2.StartArray:
                    case JsonTokenType2.Integer:
                        item = ReadCompositeItem(a);
                        break;
                    case JsonTokenType2.Null:
                        item = null;
                        break;
                    case JsonTokenType2.EndArray:
                        return;
                    // Strings, booleans, floats and objects at this level are rejected.
                    default:
                        throw new FormatException("Unexpected token while loading JArray.");
                }
                list.Add(item);

                // If the stream runs out mid-array, the loop stops without reaching EndArray, and
                // ReadCompositeArray's depth comparison throws.
                if (!a.Read())
                    break;
            }
        }

        /// <summary>
        /// Converts one element into an ItemFilter. An integer sets Index and a nested array sets
        /// Names, so each item carries only one of the two.
        /// </summary>
        static ItemFilter ReadCompositeItem(JsonTokenStream a)
        {
            if (a.TokenType == JsonTokenType2.None)
            {
                a.Read();
            }
            // For an array element, ReadStringArray leaves the reader on the inner EndArray, which
            // is expected at this same depth. A mismatch means the nested array was cut short.
            int depth = a.Depth;
            ItemFilter item = new ItemFilter();
            switch (a.TokenType)
            {
                case JsonTokenType2.Integer:
                    // Convert.ToInt32 throws OverflowException for an integer outside the Int32
                    // range.
                    item.Index = Convert.ToInt32(a.Value);
                    break;
                case JsonTokenType2.StartArray:
                    item.Names = ReadStringArray(a);
                    break;
                case JsonTokenType2.Null:
                    break;
                default:
                    throw new FormatException("Unexpected token while loading composite type.");
            }
            if (a.Depth != depth)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return item;
        }

        /// <summary>
        /// Same checks as ReadCompositeArray, but the elements must be strings or null. For
        /// example, ["x", null] gives a list of "x" and null. The reader is left on the closing
        /// EndArray.
        /// </summary>
        static IReadOnlyList<string> ReadStringArray(JsonTokenStream a)
        {
            if (a.TokenType == JsonTokenType2.None && !a.Read())
            {
                throw new FormatException("Error reading JArray from JsonReader.");
            }
            if (a.TokenType != JsonTokenType2.StartArray)
            {
                throw new FormatException("Error reading JArray from JsonReader. Current JsonReader item is not an array.");
            }
            List<string> list = new List<string>();
            int depth = a.Depth;
            if (!a.Read())
            {
                throw new FormatException("Error reading from JsonReader. File was truncated.");
            }

            FillStringList(a, list);
            if (a.Depth != depth)
            {
                throw new FormatException("Unexpected end of content while loading.");
            }

            return list;
        }

        /// <summary>
        /// Numbers, booleans and nested arrays or objects throw. Null elements are kept as null
        /// entries, so positions match the JSON.
        /// </summary>
        static void FillStringList(JsonTokenStream a, List<string> list)
        {
            while (true)
            {
                string str;
                switch (a.TokenType)
                {
                    case JsonTokenType2.String:
                        // For a string token the conversion passes the text through unchanged;
                        // InvariantCulture would only matter for values that are not strings.
                        str = Convert.ToString(a.Value, CultureInfo.InvariantCulture);
                        break;
                    case JsonTokenType2.Null:
                        str = null;
                        break;
                    case JsonTokenType2.EndArray:
                        return;
                    default:
                        throw new FormatException("Unexpected token while loading JArray.");
                }
                if (str == null)
                {
                    list.Add(null);
                }
                else
                {
                    list.Add(str);
                }

                // A stream that ends here leaves the reader off the EndArray, and
                // ReadStringArray's depth check reports it.
                if (!a.Read())
                    break;
            }
        }

        /// <summary>
        /// Reads a colors block. schemeClr and variation are arrays of objects read element by
        /// element, and attribute is an object whose meth and id entries are kept as strings.
        /// </summary>
        public static DataLabelBlock ReadColors(JsonTokenReader a)
        {
            DataLabelBlock ch = new DataLabelBlock();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "schemeClr":
                            // Each object element of schemeClr becomes a SchemeColor from
                            // ReadSchemeColor. Elements that are not objects are skipped, and an
                            // empty array gives an empty list rather than null.
                            List<SchemeColor> schemeClr = new List<SchemeColor>();
                            a.Read();
                            var schemeDepth = a.Depth;
                            while (a.Read())
                            {
                                if ((a.TokenType == JsonTokenType2.EndArray) && (schemeDepth >= a.Depth))
                                    break;

                                if (a.TokenType == JsonTokenType2.StartObject)
                                    schemeClr.Add(ReadSchemeColor(a));
                            }

                            ch.ColorSpecs = schemeClr;
                            break;

                        case "variation":
                            // Same array walk as schemeClr, but each object element goes through
                            // ReadColorTransform into a LuminanceModifier stored in LabelPairs.
                            List<LuminanceModifier> variations = new List<LuminanceModifier>();
                            a.Read();
                            var variationDepth = a.Depth;
                            while (a.Read())
                            {
                                if ((a.TokenType == JsonTokenType2.EndArray) && (variationDepth >= a.Depth))
                                    break;

                                if (a.TokenType == JsonTokenType2.StartObject)
                                    variations.Add(ReadColorTransform(a));
                            }

                            ch.LabelPairs = variations;
                            break;

                        // attribute is read inline rather than by a helper: meth goes to Method
                        // and id goes to Language, both as strings. Other names inside are passed
                        // over.
                        case "attribute":
                            c = a.Depth;
                            while (a.Read())
                            {
                                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                                    break;

                                if (a.TokenType == JsonTokenType2.PropertyName)
                                {
                                    switch ((string)a.Value)
                                    {
                                        case "meth":
                                            ch.Method = a.ReadAsString();
                                            break;

                                        case "id":
                                            ch.Language = a.ReadAsString();
                                            break;
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Reads one variation entry. lumMod and lumOff each go through ReadColorModifier with
        /// true, and either may be absent, in which case it keeps its default.
        /// </summary>
        public static LuminanceModifier ReadColorTransform(JsonTokenReader a)
        {
            LuminanceModifier ch = new LuminanceModifier();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "lumMod":
                            ch.LumMod = ReadColorModifier(a, true);
                            break;

                        case "lumOff":
                            ch.LumOff = ReadColorModifier(a, true);
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Reads a chart extension list: every object element of the ext array is parsed by
        /// ReadDataLabelsExtension, and dumy is read as a boolean into d.
        /// </summary>
        public static ChartExtensionListModel ReadExtensions(JsonTokenReader a)
        {
            ChartExtensionListModel ch = new ChartExtensionListModel();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "ext":
                            // a.Read() moves onto the array's StartArray, and the loop stops at
                            // the first EndArray no deeper than it. Non-object elements add
                            // nothing.
                            List<ChartExtensionModel> children = new List<ChartExtensionModel>();
                            a.Read();
                            var chdepth = a.Depth;
                            while (a.Read())
                            {
                                if ((a.TokenType == JsonTokenType2.EndArray) && (chdepth >= a.Depth))
                                    break;

                                if (a.TokenType == JsonTokenType2.StartObject)
                                    children.Add(ReadDataLabelsExtension(a));
                            }

                            ch.c = children;
                            break;

                        case "dumy":
                            a.Read();
                            ch.d = Convert.ToBoolean(a.Value);
                            break;
                    }
                }
            }

            return ch;
        }

        public static ChartExtensionModel ReadDataLabelsExtension(JsonTokenReader a)
        {
            ChartExtensionModel ch = new ChartExtensionModel();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "layout":
                            ch.e = ReadLayout(a);
                            break;

                        case "dlblFieldTable":
                            ch.f = ReadDataLabelFieldTable(a);
                            break;

                        case "showDataLabelsRange":
                            ch.g = @as(a);
                            break;

                        case "uri":
                            ch.h = a.ReadAsString();
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Same structure as ReadExtensions, but each ext element is read by ReadSeriesExtension
        /// into a DataLabelExtensionModel.
        /// </summary>
        public static DataLabelExtensionListModel ReadSeriesExtensions(JsonTokenReader a)
        {
            DataLabelExtensionListModel ch = new DataLabelExtensionListModel();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "ext":
                            List<DataLabelExtensionModel> children = new List<DataLabelExtensionModel>();
                            a.Read();
                            var chdepth = a.Depth;
                            while (a.Read())
                            {
                                if ((a.TokenType == JsonTokenType2.EndArray) && (chdepth >= a.Depth))
                                    break;

                                if (a.TokenType == JsonTokenType2.StartObject)
                                    children.Add(ReadSeriesExtension(a));
                            }

                            ch.c = children;
                            break;

                        case "dumy":
                            a.Read();
                            ch.d = Convert.ToBoolean(a.Value);
                            break;
                    }
                }
            }

            return ch;
        }

        public static DataLabelExtensionModel ReadSeriesExtension(JsonTokenReader a)
        {
            DataLabelExtensionModel ch = new DataLabelExtensionModel();
            var c = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndObject) && (c >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.PropertyName)
                {
                    switch ((string)a.Value)
                    {
                        case "layout":
                            ch.g = ReadLayout(a);
                            break;

                        case "showDataLabelsRange":
                            ch.h = @as(a);
                            break;

                        case "showLeaderLines":
                            ch.i = @as(a);
                            break;

                        case "leaderLines":
                            ch.j = ReadChartLines(a);
                            break;

                        case "spPr":
                            ch.k = ReadShapeProperties(a);
                            break;

                        case "uri":
                            ch.l = a.ReadAsString();
                            break;
                    }
                }
            }

            return ch;
        }

        /// <summary>
        /// Unlike the object readers, this loop looks for an EndArray. It starts on the userShapes
        /// property, because ReadChartDocument does not step onto the value first, and ends at the
        /// first EndArray no deeper than that starting depth. Each object element is read by
        /// ReadUserShape.
        /// </summary>
        public static UserShapes ReadUserShapes(JsonTokenReader a)
        {
            UserShapeList userShape = new UserShapeList();
            List<UserShape> userShapes = new List<UserShape>();
            var chdepth = a.Depth;
            while (a.Read())
            {
                if ((a.TokenType == JsonTokenType2.EndArray) && (chdepth >= a.Depth))
                    break;

                if (a.TokenType == JsonTokenType2.StartObject)
                    userShapes.Add(ReadUserShape(a));
            }

            // If no object elements were found, the method returns null. Otherwise the list is
            // wrapped twice, first in UserShapeList.c and then in UserShapes.c.
            if (userShapes.Count > 0)
            {
                userShape.c = userShapes;
                return new UserShapes() { c = userShape };
            }
            return null;
        }

        #pragma warning restore CS1591
    }
}
