/*
 * Converts picture shapes between the worksheet model and a JSON property form. WritePictures and
 * WritePicture emit one object per picture, with bounds in points, crop, a src string from
 * WriteSource, colors, border and placement. On the way back, ReadPicture turns a property
 * dictionary into a PictureModel, and ApplyPictures hands each model to InsertPicture.
 * InsertPicture decodes data URIs, creates or reinitializes the shape and reapplies the same
 * properties. The borderStyle and typeName strings written here are the ones the reading side
 * matches on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    internal class PictureSerializer
    {
        /// <summary>
        /// Writes only shapes that have afc set and jl_ clear and that are PictureShape instances;
        /// other shapes are skipped. columns and rows are passed through unchanged.
        /// </summary>
        internal static void WritePictures(Worksheet2 sheet, JsonWriter2 writer, AnchorCollection<double> columns = null, AnchorCollection<double> rows = null)
        {
            foreach (var picture in
                     from shape in (IEnumerable<Shape2>)sheet.Shapes
                     where shape.afc && !shape.jl_
                     let pictureShape = shape as PictureShape
                     where pictureShape != null
                     select pictureShape)
            {
                PictureSerializer.WritePicture(picture, writer, columns, rows);
            }
        }
        internal static void WritePicture(PictureShape picture, JsonWriter2 writer, AnchorCollection<double> columns = null, AnchorCollection<double> rows = null)
        {
            PictureData pictureData = picture.PictureFormat as PictureData;
            writer.WriteStartObject();
            double left;
            double right;
            double top;
            double bottom;
            // Edges come from the anchor collections through ak, al, aj and ai only when both
            // collections are supplied; if either is missing, the pixel geometry is converted
            // instead.
            if (columns != null && rows != null)
            {
                left = picture.ak(columns);
                right = picture.al(columns);
                top = picture.aj(rows);
                bottom = picture.ai(rows);
            }
            else
            {
                // Right and bottom are converted from the summed pixel edges, and width and height
                // below are differences of converted edges, so both branches derive size the same
                // way.
                left = FontMetrics.PixelsToPoints(picture.Left);
                right = FontMetrics.PixelsToPoints(picture.Left + picture.Width);
                top = FontMetrics.PixelsToPoints(picture.Top);
                bottom = FontMetrics.PixelsToPoints(picture.Top + picture.Height);
            }
            writer.WriteProperty("name", picture.MakeUniqueName(picture.Name));
            writer.WriteProperty("x", left);
            writer.WriteProperty("y", top);
            writer.WriteProperty("width", (right - left));
            writer.WriteProperty("height", (bottom - top));
            writer.WriteProperty("isVisible", picture.Visible);
            // Crop data comes from azu with the anchor sheet's workbook. srcRect is written only
            // when it has a b part, and each edge is widened to double, the reverse of the int
            // truncation in ReadCrop.
            var cropData = ((PictureData)picture.PictureFormat).azu(picture.AnchorSheet.Workbook, true);
            if (cropData != null && cropData.b != null)
            {
                writer.WritePropertyName("srcRect");
                writer.WriteStartObject();
                SrcRectangle srcRect = cropData.b;
                writer.WriteProperty("l", (double)srcRect.f.b);
                writer.WriteProperty("t", (double)srcRect.g.b);
                writer.WriteProperty("r", (double)srcRect.h.b);
                writer.WriteProperty("b", (double)srcRect.i.b);
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
            }
            // WriteSource can write nothing, so a picture object may have no src.
            PictureSerializer.WriteSource(pictureData, writer);
            if (!string.IsNullOrEmpty(pictureData.am))
            {
                writer.WriteProperty("content", pictureData.am);
            }
            // typeName is always "1" here, the one value ApplyPictures turns back into a picture.
            writer.WriteProperty("typeName", "1");
            // Background color is skipped for SVG pictures and when the fill's RGB is empty.
            if (picture.Fill != null && picture.PictureFormat != null && picture.PictureFormat.Type != ImageType.SVG && !picture.Fill.Color.RGB.IsEmpty)
            {
                writer.WriteProperty("backColor", StyleConverter3.ToRgbString((ColorValue)picture.Fill.Color.RGB, picture.Fill.Color.Brightness));
            }
            // A line with a non-default color type writes width, color and possibly borderStyle.
            // Otherwise a gradient line writes only width and the first gradient stop's color, and
            // any other line writes no border properties.
            if (picture.Line != null && picture.PictureFormat != null && picture.PictureFormat.Type != ImageType.SVG && picture.Line.Color.ColorType != default(SolidColorType))
            {
                writer.WriteProperty("borderWidth", FontMetrics.PixelsToPoints(picture.Line.Weight));
                writer.WriteProperty("borderColor", StyleConverter3.ToRgbString((ColorValue)picture.Line.Color.RGB, picture.Line.Color.Brightness));
                string str = null;
                LineStyle style = picture.Line.Style;
                // Compound line styles map to "double"; the dash switch below can then keep or
                // override it.
                switch (style)
                {
                    case LineStyle.ThinThin:
                    case LineStyle.ThinThick:
                    case LineStyle.ThickThin:
                    case LineStyle.ThickBetweenThin:
                        str = "double";
                        break;
                }
                switch (picture.Line.DashStyle)
                {
                    // Solid keeps an earlier "double", so a ThickThin solid line stays "double".
                    // Dotted and dashed patterns override it, so ThinThin with Dash becomes
                    // "dashed".
                    case LineDashStyle.Solid:
                        if (str == null)
                        {
                            str = "solid";
                            break;
                        }
                        break;
                    case LineDashStyle.RoundDot:
                    case LineDashStyle.SysDot:
                    case LineDashStyle.SquareDot:
                        str = "dotted";
                        break;
                    case LineDashStyle.Dash:
                    case LineDashStyle.LongDash:
                    case LineDashStyle.DashDot:
                    case LineDashStyle.LongDashDot:
                    case LineDashStyle.DashDotDot:
                    case LineDashStyle.LongDashDotDot:
                    case LineDashStyle.SysDash:
                    case LineDashStyle.SysDashDot:
                        str = "dashed";
                        break;
                }
                // A single line style with a dash style outside these cases leaves str null, and
                // no borderStyle is written.
                if (str != null)
                {
                    writer.WriteProperty("borderStyle", str);
                }
            }
            else if (picture.Line != null && picture.PictureFormat != null && picture.PictureFormat.Type != ImageType.SVG && picture.Line.Type == FillType.Gradient)
            {
                writer.WriteProperty("borderWidth", FontMetrics.PixelsToPoints(picture.Line.Weight));
                writer.WriteProperty("borderColor", StyleConverter3.ToRgbString((ColorValue)picture.Line.GradientStops[0].Color.RGB, picture.Line.GradientStops[0].Color.Brightness));
            }
            if (!string.IsNullOrEmpty(picture.ht))
            {
                // Alt text is XML-escaped before it is written; InsertPicture stores the incoming
                // alt string into ht as received.
                writer.WriteProperty("alt", StyleConverter3.EscapeXml(picture.ht));
            }
            // pictureStretch is always 0, and ReadPicture has no case for it, so it is not read
            // back.
            writer.WriteProperty("pictureStretch", 0);
            StyleConverter3.WritePlacement(picture, writer);
            writer.WriteEndObject();
        }
        
        /// <summary>
        /// Writes a minimal picture object straight from a drawing anchor: the name, bounds shifted
        /// by offsetX and offsetY, typeName "1", and a src built by ImageDataUris.ToDataUri from
        /// two values of the anchor.
        /// </summary>
        internal static void WriteImageObject(Drawing.OOModels.DrawingAnchor anchor, JsonWriter2 writer, double offsetX, double offsetY)
        {
            writer.WriteStartObject();
            writer.WriteProperty("name", anchor.v.a.c.n);
            StyleConverter3.WriteShapeBounds(anchor, offsetX, offsetY, writer);
            writer.WriteProperty("typeName", "1");
            writer.WriteProperty("src", ImageDataUris.ToDataUri(anchor.v.d.a.an.c, anchor.v.d.a.an.d));
            writer.WriteEndObject();
        }
        

        private static void WriteSource(PictureData pictureData, JsonWriter2 writer)
        {
            // With no Url and an empty byte array the Base64 text is empty, so no src property is
            // written.
            if (string.IsNullOrEmpty(pictureData.Url) && string.IsNullOrEmpty(Convert.ToBase64String(pictureData.PictureData)))
            {
                return;
            }

            // A non-empty Url is written as is and takes precedence over the bytes. Otherwise the
            // MIME subtype is the lowercased ImageType name, with "+xml" added for SVG: PNG bytes
            // give "data:image/png;base64," followed by the Base64 text, and SVG gives
            // "data:image/svg+xml;base64,...".
            var stringBuilder = new StringBuilder();
            if (string.IsNullOrEmpty(pictureData.Url))
            {
                stringBuilder.Append("data:");
                if (pictureData.PictureType != ImageType.SVG)
                {
                    stringBuilder.Append("image/" + pictureData.PictureType.ToString().ToLowerInvariant() + ";");
                }
                else
                {
                    stringBuilder.Append("image/" + pictureData.PictureType.ToString().ToLowerInvariant() + "+xml;");
                }

                stringBuilder.Append("base64,");
                stringBuilder.Append(Convert.ToBase64String(pictureData.PictureData));
            }
            else
            {
                stringBuilder.Append(pictureData.Url);
            }

            writer.WriteProperty("src", stringBuilder.ToString());
        }

        /// <summary>
        /// Sets ShapeName to the sheet's name, which ApplyPictures and InsertPicture later use as
        /// the Worksheets2 key. Keys are matched exactly and unknown keys are ignored, so absent
        /// properties keep the PictureModel defaults. Non-string values for string fields become
        /// null through the as cast.
        /// </summary>
        internal static PictureModel ReadPicture(Worksheet2 sheet, Dictionary<string, object> properties)
        {
            var model = new PictureModel();
            model.ShapeName = sheet.Name;
            foreach (KeyValuePair<string, object> keyValuePair in properties)
            {
                switch (keyValuePair.Key)
                {
                    case "name":
                        model.Name = (keyValuePair.Value as string);
                        break;
                    case "x":
                        model.X = Convert.ToDouble(keyValuePair.Value, FormatContext.e);
                        break;
                    case "y":
                        model.Y = Convert.ToDouble(keyValuePair.Value, FormatContext.e);
                        break;
                    case "width":
                        model.Width = Convert.ToDouble(keyValuePair.Value, FormatContext.e);
                        break;
                    case "height":
                        model.Height = Convert.ToDouble(keyValuePair.Value, FormatContext.e);
                        break;
                    case "isVisible":
                        model.IsVisible = Convert.ToBoolean(keyValuePair.Value);
                        break;
                    case "src":
                        model.Src = (keyValuePair.Value as string);
                        break;
                    case "backColor":
                        model.BackColor = (keyValuePair.Value as string);
                        break;
                    case "borderWidth":
                        // Any assignment makes BorderWidth non-null, and InsertPicture tests
                        // exactly that before setting the line weight, so a width of 0 is still
                        // applied.
                        model.BorderWidth = Convert.ToDouble(keyValuePair.Value, FormatContext.e);
                        break;
                    case "borderColor":
                        model.BorderColor = (keyValuePair.Value as string);
                        break;
                    case "borderStyle":
                        model.BorderStyle = (keyValuePair.Value as string);
                        break;
                    case "dynamicMove":
                        model.DynamicMove = Convert.ToBoolean(keyValuePair.Value);
                        break;
                    case "dynamicSize":
                        model.DynamicSize = Convert.ToBoolean(keyValuePair.Value);
                        break;
                    case "srcRect":
                        // srcRect is expected as a nested dictionary, which ReadCrop reads for its
                        // l, t, r and b keys.
                        model.SrcRect = PictureSerializer.ReadCrop(keyValuePair.Value);
                        break;
                    case "alt":
                        model.Alt = (keyValuePair.Value as string);
                        break;
                    case "content":
                        model.Content = (keyValuePair.Value as string);
                        break;
                    case "typeName":
                        model.TypeName = (keyValuePair.Value as string);
                        break;
                }
            }
            return model;
        }
        
        /// <summary>
        /// Each edge is converted with the invariant culture and truncated toward zero by the int
        /// cast, so 12.9 becomes 12 and -0.5 becomes 0. Missing keys keep the SrcRectangle
        /// defaults.
        /// </summary>
        internal static GrapeCity.Documents.Excel.Drawing.OOModels.SrcRectangle ReadCrop(object value)
        {
            var dictionary = value as Dictionary<string, object>;
            var crop = new GrapeCity.Documents.Excel.Drawing.OOModels.SrcRectangle();
            foreach (KeyValuePair<string, object> keyValuePair in dictionary)
            {
                switch (keyValuePair.Key)
                {
                    case "l":
                        crop.f.b = (int)(Convert.ToDouble(keyValuePair.Value, CultureInfo.InvariantCulture));
                        break;
                    case "t":
                        crop.g.b = (int)(Convert.ToDouble(keyValuePair.Value, CultureInfo.InvariantCulture));
                        break;
                    case "r":
                        crop.h.b = (int)(Convert.ToDouble(keyValuePair.Value, CultureInfo.InvariantCulture));
                        break;
                    case "b":
                        crop.i.b = (int)(Convert.ToDouble(keyValuePair.Value, CultureInfo.InvariantCulture));
                        break;
                }
            }
            return crop;
        }

        /// <summary>
        /// Parses the color text and forces the format to an RGB color, storing the parsed tint as
        /// Brightness. This matches what WritePicture emits through ToRgbString from RGB plus
        /// Brightness.
        /// </summary>
        private static void ApplyColor(IColorFormat format, string text)
        {
            var color = StyleConverter3.ParseColor(text);
            format.ColorType = SolidColorType.RGB;
            format.RGB = (Color)ColorValue.b(color.Value);
            format.Brightness = color.Tint;
        }

        /// <summary>
        /// Lowercases the subtype captured by GetMimeMatch and maps it to an ImageType. For
        /// "data:image/JPEG;base64,..." the capture "JPEG" becomes "jpeg" and gives ImageType.JPEG,
        /// which is distinct from JPG. An unrecognized subtype such as "bmp" falls back to PNG.
        /// </summary>
        private static ImageType GetImageType(string src)
        {
            string value = PictureSerializer.GetMimeMatch(src).Groups[1].Value;
            ImageType result = ImageType.PNG;
            string key = value.ToLowerInvariant();
            if (key != null)
            {
                switch (key)
                {
                    case "png":
                        return ImageType.PNG;
                    case "jpg":
                        return ImageType.JPG;
                    case "jpeg":
                        return ImageType.JPEG;
                    case "emf":
                        return ImageType.EMF;
                    case "gif":
                        return ImageType.GIF;
                    case "wmf":
                        return ImageType.WMF;
                    case "svg":
                    case "svg+xml":
                        return ImageType.SVG;
                }
            }
            return result;
        }

        /// <summary>
        /// Searches only the text before the first semicolon for "image/" followed by letters and
        /// captures the letters. It returns null when there is no semicolon, and an unsuccessful
        /// Match when no image type is found, so callers check both. For
        /// "data:image/png;base64,..." the prefix is "data:image/png" and group 1 is "png".
        /// </summary>
        private static Match GetMimeMatch(string src)
        {
            int num = src.IndexOf(";", StringComparison.Ordinal);
            if (num == -1)
            {
                return null;
            }
            src = src.Substring(0, num);
            return Regex.Match(src, "image/([a-zA-Z]+)", RegexOptions.CultureInvariant);
        }

        /// <summary>
        /// rows and columns need an entry for every model's ShapeName, or the dictionary indexer
        /// throws KeyNotFoundException. Each picture gets the result of Copy() because
        /// InsertPicture calls SetValues on the collections it receives. Models with another
        /// TypeName create no shape, and their Notes goes to the sheet's nameList.
        /// </summary>
        internal static void ApplyPictures(SpreadsheetDocument document, List<PictureModel> models, Dictionary<string, AnchorCollection<double>> rows, Dictionary<string, AnchorCollection<double>> columns)
        {
            foreach (PictureModel model in models)
            {
                if (model.TypeName == "1")
                    PictureSerializer.InsertPicture(document, rows[model.ShapeName].Copy(), columns[model.ShapeName].Copy(), model, null);
                else
                    document.Worksheets2[model.ShapeName].nameList.Add(model.Notes);
            }
        }

        /// <summary>
        /// Builds a new picture, or reinitializes existing through h when one is given, then
        /// reapplies content, crop, colors, border, alt and placement from the model. A model with
        /// neither Src nor Content is ignored.
        /// </summary>
        public static void InsertPicture(SpreadsheetDocument document, AnchorCollection<double> rows, AnchorCollection<double> columns, PictureModel model, Shape2 existing = null)
        {
            if (string.IsNullOrEmpty(model.Src) && string.IsNullOrEmpty(model.Content))
            {
                return;
            }
            byte[] array = Array.Empty<byte>();
            bool flag = false;
            // Src counts as embedded data only when the text before its first semicolon names an
            // image MIME type. Any other Src is kept as a reference string and handed to e with an
            // empty stream.
            if (!string.IsNullOrEmpty(model.Src) && PictureSerializer.GetMimeMatch(model.Src) != null && PictureSerializer.GetMimeMatch(model.Src).Success)
            {
                // The unescaped text replaces model.Src itself, so GetImageType below reads the
                // decoded form.
                if (model.Src.Contains("%"))
                {
                    model.Src = Uri.UnescapeDataString(model.Src);
                }

                // Everything after the last comma is decoded as Base64, so
                // "data:image/png;base64,<data>" decodes <data>.
                int num = model.Src.LastIndexOf(",", StringComparison.Ordinal);
                array = Convert.FromBase64String(model.Src.Substring(num + 1));
                flag = true;
            }
            using (MemoryStream memoryStream = new MemoryStream(array))
            {
                ISheet rowSheet = document.Worksheets2[model.ShapeName].Rows;
                // Both collections are loaded through SetValues with the sheet's ao before they
                // are used to place the shape.
                rows.SetValues(rowSheet.ao, 0.0);
                ISheet columnSheet = document.Worksheets2[model.ShapeName].Columns;
                columns.SetValues(columnSheet.ao, 0.0);
                IShape shape = null;
                RectD bounds = new RectD(model.X, model.Y, model.Width, model.Height);
                // Only decoded data gets a detected type; a reference Src gets default(ImageType).
                ImageType imageType = flag ? PictureSerializer.GetImageType(model.Src) : default(ImageType);
                if (existing != null)
                {
                    ((PictureShape)existing).h(existing.AnchorSheet, model.Name, memoryStream, imageType, bounds, columns, rows);
                    // existing must be a PictureShape. After h it is wrapped in a ShapeFormat, so
                    // the code below works through IShape on both paths.
                    shape = new ShapeFormat(existing);
                }
                else
                {
                    // For a reference Src the string goes to e as its last argument; for embedded
                    // data null is passed and the stream carries the bytes.
                    shape = ((ShapeCollection2)((IWorksheet)document.Worksheets2[model.ShapeName].Tag2).Shapes).e(model.Name, memoryStream, imageType, bounds, columns, rows, (flag ? null : model.Src));
                }
                // Content, crop, colors, alt and border values are set only when the model has
                // them, so missing properties leave what the new or existing shape already has.
                if (!string.IsNullOrEmpty(model.Content))
                {
                    (shape.PictureFormat as PictureData).am = model.Content;
                }
                if (model.SrcRect != null)
                {
                    ((PictureData)shape.PictureFormat).ad(model.SrcRect);
                }
                if (!string.IsNullOrEmpty(model.BackColor))
                {
                    PictureSerializer.ApplyColor(shape.Fill.Color, model.BackColor);
                }
                if (model.BorderWidth != null)
                {
                    // The model holds the width in points, as WritePicture writes it, so it is
                    // converted back to pixels.
                    shape.Line.Weight = FontMetrics.PointsToPixels(model.BorderWidth.Value, -1);
                }
                if (!string.IsNullOrEmpty(model.BorderColor))
                {
                    PictureSerializer.ApplyColor(shape.Line.Color, model.BorderColor);
                }
                if (!string.IsNullOrEmpty(model.Alt))
                {
                    ((ShapeFormat)shape).jx_.ht = model.Alt;
                }
                // Reverses the borderStyle strings from WritePicture: "double" sets the compound
                // ThinThin style, the others set a dash style, and an unknown value changes
                // nothing.
                if (!string.IsNullOrEmpty(model.BorderStyle))
                {
                    switch (model.BorderStyle)
                    {
                        case "solid":
                            shape.Line.DashStyle = LineDashStyle.Solid;
                            break;
                        case "dashed":
                            shape.Line.DashStyle = LineDashStyle.Dash;
                            break;
                        case "dotted":
                            shape.Line.DashStyle = LineDashStyle.RoundDot;
                            break;
                        case "double":
                            shape.Line.Style = LineStyle.ThinThin;
                            break;
                    }
                }
                // Placement is always set from DynamicMove and DynamicSize, which default to true
                // when absent.
                shape.Placement = (StyleConverter3.GetPlacement(model.DynamicMove, model.DynamicSize));
            }
        }
    }
}
