/*
 * Turns a VML drawing part read from a stream into one Drawing.DrawingData and hands it to the
 * worksheet given to the constructor. Read parses the stream with VmlDocumentReader, then
 * CommentToDrawing passes each top-level shape element to CreateShape, which copies the shape's
 * attributes and then lets ApplyChildElements build fill, stroke, shadow, path, lock, text box,
 * client data and image data models. Shapes are grouped into layers by kind, and Read attaches the
 * single shared DrawingData to the comment sheet, pivots, control context or extents depending on
 * the layer kind. Where a per-kind flag is set, RestoreHyperlink matches the document's link
 * entries to shapes and records their image sources in the load options, keyed by relative path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.VmlDrawing;

namespace GrapeCity.Documents.Excel.Reader
{
    /// <summary>
    /// Handles one VML part for one worksheet; each Read call rebuilds _commentVmlDrawing and
    /// reassigns it on the worksheet.
    /// </summary>
    internal class VmlDrawingReader : JsonConverterBase
    {
        /// <summary>
        /// The worksheet that receives the parsed drawing; every hand-off in Read goes through its
        /// Extents, CellComments, Pivots or PrintSetup members.
        /// </summary>
        readonly Worksheet2 _workbookReader;
        /// <summary>
        /// Holds the DrawingData built by the latest Read for every kind, not only comments; each
        /// target Read assigns it to references this same instance.
        /// </summary>
        Drawing.DrawingData _commentVmlDrawing;

        public VmlDrawingReader(Worksheet2 reader, LoadOptions context)
        {
            _workbookReader = reader;
            // The load options go into the inherited field a, whose bq dictionary RestoreHyperlink
            // fills, so Read leaves results there as well as on the worksheet.
            this.a = context;
        }

        public override void Read(Stream stream)
        {
            var documentReader = new VmlDocumentReader();
            // The whole stream is parsed before any conversion, so every later step works on the
            // finished document tree.
            documentReader.Read(stream);

            var document = documentReader.Document;
            _commentVmlDrawing = CommentToDrawing(document);
            // Extents.bz gets the drawing before any kind-specific step, even when the part yields
            // no layers.
            _workbookReader.Extents.bz = _commentVmlDrawing;

            // CommentToDrawing keys layers by kind in a dictionary, so each case below runs at
            // most once per Read.
            foreach (var layer in _commentVmlDrawing.e)
            {
                switch (layer.g)
                {
                    case Drawing.DrawingKind.CommentsVmlDrawing:
                        // The cast requires CellComments to be a CommentSheet; any other runtime
                        // type throws InvalidCastException here.
                        var commentSheet = (CommentSheet)_workbookReader.CellComments;
                        commentSheet.DrawingData = _commentVmlDrawing;
                        if (commentSheet.DrawingData.f)
                        {
                            // Links are matched only against this layer's shapes, so a link whose
                            // shape sits in another layer is resolved only when that layer's own
                            // flag allows it.
                            RestoreHyperlink(document.f, layer.i);
                        }
                        break;
                    case Drawing.DrawingKind.GraphicVmlDrawing:
                        // HasFilters is tested first, so when both flags are true only Pivots
                        // receives the drawing and the control context is left untouched.
                        if (_workbookReader.HasFilters)
                        {
                            _workbookReader.Pivots.DrawingContext = _commentVmlDrawing;
                        }
                        else if (_workbookReader.HasFilters2)
                        {
                            var controlContext = (ControlContext)_workbookReader.PrintSetup;
                            // A new ControlModel replaces whatever zl held before, then is pointed
                            // at the shared drawing.
                            controlContext.zl = new ControlModel();
                            controlContext.zl.b = _commentVmlDrawing;
                        }
                        if (_commentVmlDrawing.h)
                        {
                            // For the graphic kind the gate is flag h of the drawing, not flag f
                            // used for comments.
                            RestoreHyperlink(document.f, layer.i);
                        }
                        break;
                    case Drawing.DrawingKind.ControlVmlDrawing:
                        // Assigns the same object already stored right after parsing, so the value
                        // of Extents.bz does not change here.
                        _workbookReader.Extents.bz = _commentVmlDrawing;
                        if (_commentVmlDrawing.g)
                        {
                            RestoreHyperlink(document.f, layer.i);
                        }
                        break;
                    case Drawing.DrawingKind.AutoShapeVmlDrawing:
                        // Auto-shape layers stay in the drawing's layer list but get no extra
                        // wiring or link handling.
                        break;
                }
            }
        }

        //Restore HyperlinkCommentsVmlDrawing
        private void RestoreHyperlink(VmlShapeGroup group, List<Drawing.CommentShape> shapes)
        {
            // Nothing happens when the document has no group or the group has no f list.
            if (group != null && group.f != null)
            {
                foreach (var link in group.f)
                {
                    // Entries with a null or empty f are skipped before any shape lookup.
                    if (!string.IsNullOrEmpty(link.f))
                    {
                        // The lookup runs before the path test, so a matching shape gets its
                        // ImageSource2 created even when the path is later ignored.
                        var imageSource = FindHyperLink(shapes, link.f);

                        var path = link.h;
                        // Only paths starting with "../" are registered, and the prefix is cut
                        // off: "../media/image1.png" becomes the key "media/image1.png"; other
                        // paths are dropped.
                        if (path.StartsWith("../"))
                        {
                            path = path.Substring(3);
                            List<Drawing.OOModels.ImageSource2> sources;
                            // Several links to the same path share one list, so each call appends
                            // the source it found to the existing entry instead of replacing it.
                            if (!this.a.bq.TryGetValue(path, out sources))
                            {
                                sources = new List<Drawing.OOModels.ImageSource2>();
                                this.a.bq.Add(path, sources);
                            }
                            sources.Add(imageSource);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Scans shapes in list order and stops at the first whose fill value az or image-data
        /// value srz equals id; for one shape the fill is tested before the image data.
        /// </summary>
        private Drawing.OOModels.ImageSource2 FindHyperLink(List<Drawing.CommentShape> shapes, string id)
        {
            foreach (var shape in shapes)
            {
                if (shape != null)
                {
                    if (shape.ap != null && shape.ap.az != null && shape.ap.az.Equals(id))
                    {
                        // The source is created on first use and stored on the shape, so repeated
                        // lookups for the same id return the same instance that the bq list also
                        // holds.
                        if (shape.ap.ba == null)
                        {
                            shape.ap.ba = new Drawing.OOModels.ImageSource2();
                        }
                        return shape.ap.ba;
                    }
                    else if (shape.av != null && shape.av.srz != null && shape.av.srz.Equals(id))
                    {
                        if (shape.av.k == null)
                        {
                            shape.av.k = new Drawing.OOModels.ImageSource2();
                        }
                        return shape.av.k;
                    }
                }
            }
            // No match, including an empty list, yields null.
            return null;
        }

        /// <summary>
        /// Groups the top-level "shape" elements by drawing kind. Within each kind, shapes keep the
        /// order they have in the document. The linked picture kind and kinds that are not listed
        /// are dropped; a picture linked to cells (FmlaPict) has the graphic kind and is kept.
        /// </summary>
        private Drawing.DrawingData CommentToDrawing(VmlDrawingDocument document)
        {
            Drawing.DrawingData drawingData = new Drawing.DrawingData();
            // A null document yields null rather than an empty DrawingData.
            if (document == null) return null;

            Dictionary<Drawing.DrawingKind, System.Collections.Generic.List<Drawing.CommentShape>> layers = new Dictionary<Drawing.DrawingKind, System.Collections.Generic.List<Drawing.CommentShape>>();
            if (document.e != null && document.e.Count > 0)
            {
                foreach (var element in document.e)
                {
                    // Only elements whose name v is exactly "shape" (ordinal, case-sensitive)
                    // become shapes; any other top-level element is ignored.
                    if (element != null && "shape".Equals(element.v))
                    {
                        // element is non-null here, so CreateShape always returns a shape and its
                        // kind ac decides the layer.
                        var shape = CreateShape(element);

                        Drawing.DrawingKind kind = shape.ac;
                        switch (kind)
                        {
                            case Drawing.DrawingKind.CommentsVmlDrawing:
                            case Drawing.DrawingKind.ControlVmlDrawing:
                            case Drawing.DrawingKind.GraphicVmlDrawing:
                            case Drawing.DrawingKind.AutoShapeVmlDrawing:
                                // The first shape of a kind opens its layer, and later shapes of
                                // that kind are added to it.
                                if (!layers.ContainsKey(shape.ac))
                                {
                                    layers.Add(shape.ac, new List<Drawing.CommentShape>() { shape });
                                }
                                else
                                {
                                    List<Drawing.CommentShape> list = null;
                                    layers.TryGetValue(shape.ac, out list);
                                    list.Add(shape);
                                }
                                break;
                            case Drawing.DrawingKind.LinkedPictureVmlDrawing:
                                break;
                        }
                    }
                }
            }

            // Layers come out in the dictionary's enumeration order, and each layer's i is the
            // same list built above, not a copy.
            foreach (var layer in layers)
            {
                drawingData.e.Add(new Drawing.DrawingLayer() { g = layer.Key, i = layer.Value });
            }

            return drawingData;
        }

        private Drawing.PathModel CreatePath(VmlElement element)
        {
            Drawing.PathModel path = new Drawing.PathModel();
            // Only the t value of the element is kept; a null element gives null.
            if (element == null) return null;

            path.e = element.t;
            return path;
        }

        private Drawing.FillData CreateFill(VmlElement element)
        {
            if (element == null) return null;

            Drawing.FillData fill = new Drawing.FillData();
            // Fill kind comes from ad, with solid used when the parse gives no kind.
            fill.ac = BoolAttribute.k<Drawing.FillKind>(element.ad, Drawing.FillKind.solid);
            fill.ae = element.ao;
            double opacity;
            // A value containing "f" has its last character cut and is read as an integer:
            // "32768f" gives 32768; a value that fails the parse leaves af unset.
            if (!string.IsNullOrEmpty(element.aq) && element.aq.Contains("f"))
            {
                int fixedOpacity;
                if (int.TryParse(element.aq.Substring(0, element.aq.Length - 1), out fixedOpacity))
                {
                    fill.af = fixedOpacity;
                }
            }
            else if (double.TryParse(element.aq, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out opacity))
            {
                // A plain fraction is scaled by 65536 and truncated: "0.5" gives 32768, and "0.25"
                // gives 16384.
                fill.af = (int)(opacity * 65536);
            }
            fill.ag = element.u;
            fill.an = element.z;
            // The angle is set only when y parses as an invariant-culture number, so "90" gives 90
            // and an empty or malformed value leaves ao unchanged.
            if (double.TryParse(element.y, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var angle))
            {
                fill.ao = angle;
            }
            fill.aq = element.ac;
            fill.@as = element.ab;
            // Shadow type comes from aa, with none used when the parse gives no type.
            fill.at = BoolAttribute.k<Drawing.ShadowType>(element.aa, Drawing.ShadowType.none);
            fill.av = element.@as;
            fill.aw = element.v;
            fill.ay = VmlValueConverter.ParseFlag(element.x);
            fill.az = element.ar;
            return fill;
        }

        private Drawing.LineStyleData? CreateStroke(VmlElement element)
        {
            Drawing.LineStyleData lineStyle = new Drawing.LineStyleData();
            if (element == null) return null;

            // The last character of the weight is cut before parsing, so "3f" gives 3 while
            // "0.75pt" fails the integer parse and leaves c unset.
            if (!string.IsNullOrEmpty(element.aq))
            {
                var weight = element.aq;
                int value;
                if (int.TryParse(weight.Substring(0, weight.Length - 1), out value))
                {
                    lineStyle.c = value;
                }
            }

            // Dash type and fill type are parsed only when present, so missing attributes leave
            // the struct's default values.
            if (!string.IsNullOrEmpty(element.af))
            {
                lineStyle.b = BoolAttribute.k<Drawing.StrokeDashType>(element.af, Drawing.StrokeDashType.single);
            }

            if (!string.IsNullOrEmpty(element.ah))
            {
                lineStyle.a = BoolAttribute.k<Drawing.FillType2>(element.ah, Drawing.FillType2.solid);
            }
            return lineStyle;
        }

        private Drawing.ShadowModel CreateShadow(VmlElement element)
        {
            Drawing.ShadowModel shadow = new Drawing.ShadowModel();
            // Only the ao and ai values are copied; a null element yields null.
            if (element == null) return null;
            shadow.e = element.ao;
            shadow.f = element.ai;
            return shadow;
        }

        private Drawing.LockModel CreateLock(VmlElement element)
        {
            Drawing.LockModel lockModel = new Drawing.LockModel();
            if (element == null) return null;

            // ssd is copied as is, while c and l are parsed through two different flag helpers.
            lockModel.ssd = element.au;
            lockModel.c = VmlValueConverter.ParseFlag(element.aj);
            lockModel.l = VmlValueConverter.ParseFlagDefaultOn(element.ak);

            return lockModel;
        }

        private Drawing.MarginData CreateTextBox(VmlElement element)
        {
            Drawing.MarginData margin = new Drawing.MarginData();
            if (element == null) return null;

            // i is copied from al whether or not the inset string below is usable.
            margin.i = element.al;

            string texBoxStyle = element.am;
            string[] texBoxStyleArray;
            if (!string.IsNullOrEmpty(texBoxStyle))
            {
                texBoxStyleArray = texBoxStyle.Split(',');
                // Only a four-part inset is used: "1,2,3,4" sets k to "1", l to "2", m to "3" and
                // n to "4"; any other count leaves all four unset.
                if (texBoxStyleArray.Length == 4)
                {
                    margin.k = texBoxStyleArray[0];
                    margin.l = texBoxStyleArray[1];
                    margin.m = texBoxStyleArray[2];
                    margin.n = texBoxStyleArray[3];
                }
            }
            // The div content is read from the element's options after the inset is applied.
            ApplyTextBoxDiv(margin, element.ap);
            return margin;
        }

        private void ApplyTextBoxDiv(Drawing.MarginData margin, IReadOnlyList<VmlOption> options)
        {
            // options must not be null, since the loop has no guard; when several div options
            // exist, the last one wins.
            foreach (var option in options)
            {
                if (option != null)
                {
                    if (option.ar == "div")
                    {
                        margin.j = option.ap;
                    }
                }
            }
        }

        private Drawing.ImageDataModel CreateImageData(VmlElement element)
        {
            Drawing.ImageDataModel imageData = new Drawing.ImageDataModel();
            if (element == null) return null;

            imageData.srz = element.ar;
            imageData.b = element.@as;

            // No srz value means no image reference, so the shape's av ends up null and
            // FindHyperLink skips its image-data test.
            if (imageData.srz == null) return null;
            return imageData;
        }

        private Drawing.AnchorData CreateClientData(VmlElement element)
        {
            Drawing.AnchorData anchor = new Drawing.AnchorData();
            if (element == null) return null;

            // an is copied first; options are then applied in document order, so for scalar
            // settings a repeated name overwrites the earlier one.
            anchor.au = element.an;
            // Options whose name matches no case are ignored; names are compared case-sensitively.
            foreach (var option in element.ap)
            {
                if (option != null)
                {
                    string name = option.ar;
                    switch (name)
                    {
                        // Presence alone sets be false, whatever value the option carries;
                        // SizeWithCells below works the same way on bf.
                        case "MoveWithCells":
                            anchor.be = false;
                            break;
                        case "SizeWithCells":
                            anchor.bf = false;
                            break;
                        case "Anchor":
                            if (HasValues(option.aq))
                            {
                                // For every valued option only the first value is read; further
                                // values are ignored.
                                anchor.av = Drawing.ShapeAnchor2.Parse(option.aq[0]?.d);
                            }
                            break;
                        case "Locked":
                            if (HasValues(option.aq))
                            {
                                anchor.bc = VmlValueConverter.ParseFlag(option.aq[0]?.d);
                            }
                            break;
                        case "LockText":
                            if (HasValues(option.aq))
                            {
                                anchor.bd = BoolAttribute.ParseFlag(option.aq[0]?.d, null);
                            }
                            break;
                        case "AutoFill":
                            if (HasValues(option.aq))
                            {
                                anchor.aw = BoolAttribute.ParseFlag(option.aq[0]?.d, null);
                            }
                            break;
                        case "TextHAlign":
                            if (HasValues(option.aq))
                            {
                                anchor.ax = BoolAttribute.k<HorizontalAlignment>(option.aq[0]?.d, HorizontalAlignment.General);
                            }
                            break;
                        case "TextVAlign":
                            if (HasValues(option.aq))
                            {
                                anchor.ay = BoolAttribute.k<VerticalAlignment>(option.aq[0]?.d, VerticalAlignment.Top);
                            }
                            break;
                        case "Row":
                            // Numeric options such as Row and Column store the result of e() on
                            // the first value.
                            if (HasValues(option.aq))
                            {
                                anchor.az = option.aq[0].e();
                            }
                            break;
                        case "Column":
                            if (HasValues(option.aq))
                            {
                                anchor.ba = option.aq[0].e();
                            }
                            break;
                        case "Visible":
                            if (HasValues(option.aq))
                            {
                                anchor.bb = BoolAttribute.ParseFlag(option.aq[0]?.d, null);
                            }
                            else
                            {
                                // A Visible option with no value counts as visible.
                                anchor.bb = true;
                            }
                            break;
                        case "PrintObject":
                            if (HasValues(option.aq))
                            {
                                anchor.bg = BoolAttribute.ParseFlag(option.aq[0]?.d, null);
                            }
                            break;
                        case "FmlaMacro":
                            if (HasValues(option.aq))
                            {
                                anchor.bh = option.aq[0]?.d;
                            }
                            break;
                        case "AutoLine":
                            if (HasValues(option.aq))
                            {
                                anchor.bi = BoolAttribute.ParseFlag(option.aq[0]?.d, null);
                            }
                            break;
                        case "FmlaLink":
                            if (HasValues(option.aq))
                            {
                                anchor.bw = option.aq[0]?.d;
                            }
                            break;
                        case "FmlaPict":
                            if (HasValues(option.aq))
                            {
                                anchor.at = option.aq[0]?.d;
                            }
                            break;
                        case "FmlaRange":
                            if (HasValues(option.aq))
                            {
                                anchor.bx = option.aq[0]?.d;
                            }
                            break;
                        case "Checked":
                            if (HasValues(option.aq))
                            {
                                // by is not nullable, so it is set only when the first value
                                // yields a number; otherwise it keeps its previous value.
                                int? checkedValue = option.aq[0].e();
                                if (checkedValue != null)
                                {
                                    anchor.by = checkedValue.Value;
                                }
                            }
                            break;
                        case "Val":
                            if (HasValues(option.aq))
                            {
                                anchor.bt = option.aq[0].e();
                            }
                            break;
                        case "Min":
                            if (HasValues(option.aq))
                            {
                                anchor.bu = option.aq[0].e();
                            }
                            break;
                        case "Max":
                            if (HasValues(option.aq))
                            {
                                anchor.bv = option.aq[0].e();
                            }
                            break;
                        case "Inc":
                            if (HasValues(option.aq))
                            {
                                anchor.bs = option.aq[0].e();
                            }
                            break;
                        case "Page":
                            if (HasValues(option.aq))
                            {
                                anchor.br = option.aq[0].e();
                            }
                            break;
                        case "Dx":
                            if (HasValues(option.aq))
                            {
                                anchor.bq = option.aq[0].e();
                            }
                            break;
                        case "Sel":
                            if (HasValues(option.aq))
                            {
                                anchor.bp = option.aq[0].e();
                            }
                            break;
                        // NoThreeD2 and NoThreeD are presence-only flags that set different fields
                        // to opposite values: bn to false, bo to true.
                        case "NoThreeD2":
                            anchor.bn = false;
                            break;
                        case "NoThreeD":
                            anchor.bo = true;
                            break;
                        // Presence-only options like FirstButton and Horiz set their field to true
                        // without reading any value.
                        case "FirstButton":
                            anchor.bz = true;
                            break;
                        case "Horiz":
                            anchor.ca = true;
                            break;
                        case "SelType":
                            if (HasValues(option.aq))
                            {
                                // Selection type falls back to Single when the first value cannot
                                // be read.
                                anchor.bm = BoolAttribute.k<Forms.ListSelectionMode>(option.aq[0]?.d, Forms.ListSelectionMode.Single);
                            }
                            break;
                        case "LCT":
                            if (HasValues(option.aq))
                            {
                                anchor.bl = option.aq[0]?.d;
                            }
                            break;
                        case "DropStyle":
                            if (HasValues(option.aq))
                            {
                                anchor.bk = option.aq[0]?.d;
                            }
                            break;
                        case "DropLines":
                            if (HasValues(option.aq))
                            {
                                anchor.bj = option.aq[0].e();
                            }
                            break;
                        case "CF":
                            if (HasValues(option.aq))
                            {
                                anchor.cb = option.aq[0]?.d;
                            }
                            break;
                        case "AutoPict":
                            anchor.cc = true;
                            break;
                        case "DDE":
                            anchor.cd = true;
                            break;
                        case "Camera":
                            anchor.ce = true;
                            break;
                        case "Disabled":
                            anchor.cf = true;
                            break;
                        case "Cancel":
                            anchor.ch = true;
                            break;
                        case "Default":
                            anchor.ci = true;
                            break;
                        case "Dismiss":
                            anchor.cj = true;
                            break;
                        case "Help":
                            anchor.ck = true;
                            break;
                        case "MultiSel":
                            if (HasValues(option.aq))
                            {
                                string selection = option.aq[0]?.d;
                                // The items from ParseSelection are appended to cl, so a second
                                // MultiSel option adds to the first rather than replacing it.
                                anchor.cl.AddRange(
                                    GenericParser<string, List<int>, ParserSettings>
                                    .b.ParseSelection(selection));
                            }
                            break;
                        case "ListItem":
                            // Every non-null item is appended to cg in order, and duplicates are
                            // kept.
                            foreach (var item in option.aq)
                            {
                                if (item != null)
                                {
                                    anchor.cg.Add(item.d);
                                }
                            }
                            break;
                    }
                }
            }

            return anchor;
        }

        private void ApplyChildElements(Drawing.CommentShape shape, IReadOnlyList<VmlElement> elements)
        {
            // A shape without child elements keeps only the attributes set by CreateShape.
            if (elements == null) return;
            foreach (var element in elements)
            {
                if (element != null)
                {
                    // Child names are case-sensitive; unknown names and signatureline are skipped,
                    // and a later child with the same name overwrites the earlier model.
                    switch (element.at)
                    {
                        case "signatureline":
                            break;
                        case "fill":
                            shape.ap = CreateFill(element);
                            break;
                        case "stroke":
                            Drawing.LineStyleData? lineStyle = CreateStroke(element);
                            if (lineStyle == null) continue;

                            // The stroke is a nullable struct, so its value is copied into u
                            // rather than shared.
                            shape.u = lineStyle.Value;
                            break;
                        case "shadow":
                            shape.ar = CreateShadow(element);
                            break;
                        case "path":
                            shape.am = CreatePath(element);
                            break;
                        case "lock":
                            shape.aq = CreateLock(element);
                            break;
                        case "textbox":
                            shape.@as = CreateTextBox(element);
                            break;
                        case "ClientData":
                            shape.at = CreateClientData(element);
                            break;
                        case "imagedata":
                            shape.av = CreateImageData(element);
                            break;
                    }
                }
            }
        }

        private Drawing.CommentShape CreateShape(VmlShapeElement element)
        {
            Drawing.CommentShape shape = new Drawing.CommentShape();
            if (element == null) return null;

            shape.aa = element.u;
            shape.ab = element.s;
            // The kind parsed from k is what CommentToDrawing groups on, so it decides which layer
            // and which Read branch the shape reaches.
            shape.ac = VmlValueConverter.GetDrawingKind(element.k);
            shape.ao = VmlValueConverter.ParseStyle(element.l);
            shape.ae = element.m;
            shape.af = element.o;
            // an is parsed from p by ShapeFlagParser.ParseLength, unlike the plain copies around
            // it.
            shape.an = Drawing.ShapeFlagParser.ParseLength(element.p);
            shape.ag = element.r;
            shape.ai = VmlValueConverter.ParseFlagDefaultOn(element.n);
            shape.aj = VmlValueConverter.ParseFlagDefaultOn(element.q);

            // Children are applied after the attributes, so a fill, image data or other child
            // model is built only after the shape's own values are set.
            ApplyChildElements(shape, element.t);
            return shape;
        }

        private bool HasValues(IReadOnlyList<VmlListItemOption> values)
        {
            // Both a null list and an empty list count as having no values, so callers can index
            // the first item only after this returns true.
            if (values != null && values.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
