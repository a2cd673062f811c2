/*
 * Turns DrawingML shape markup read through an XmlReader into OOModels objects: shape properties
 * and styles, colour and font references, 2-D transforms, non-visual properties, shapes,
 * connectors, pictures, graphic frames, group shapes and anchor markers. Most readers expect the
 * reader on the start tag of their element. They copy the attributes they know, then walk the
 * descendants until the depth drops back to the element's own, handing each recognised local name
 * to another reader. They return with the reader on the node that ended that walk, normally the
 * element's end tag, so the caller's next Read moves on to the following sibling; the XmlReader
 * position is the only state they share. ReadGroupShape recurses through nested groups and gathers
 * their parts into one child list, ReadSheetLockFlags reads attributes only, and ReadAnchorMarker
 * reads its values as element text.
 */
using GrapeCity.Documents.Excel;
using System;
using System.IO.Packaging;
using System.Xml;


namespace GrapeCity.Documents.Excel
{
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Builds an AxisStyle from an spPr-style element: bwMode comes from the attribute, and the
        /// geometry, fill, line, effect, 3-D and extension children are each parsed by their own
        /// reader into a separate field. Matching uses the local name only, so any namespace prefix
        /// is ignored, and a repeated child overwrites the earlier one. The loop does not skip the
        /// subtrees of unknown elements, so a recognised name nested inside an unrecognised element
        /// is parsed as though it were a direct child.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle ReadShapeProperties(XmlReader reader)
        {
            // Every return path hands back this object, so callers get constructor defaults rather
            // than null when nothing is read.
            GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle result = new GrapeCity.Documents.Excel.Drawing.OOModels.AxisStyle();
            // An empty element with no attributes has nothing to read; the reader stays on its
            // start tag and the caller's next Read moves past it.
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            // The first call moves from the element to its first attribute and each later call
            // steps to the next one; attributes other than bwMode are passed over.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "bwMode":
                            // Enum.Parse matches the text against BlackWhiteMode member names
                            // case-sensitively and throws ArgumentException when nothing matches,
                            // so an unexpected value aborts the whole read.
                            result.ae = (GrapeCity.Documents.Excel.Drawing.OOModels.BlackWhiteMode)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.BlackWhiteMode), reader.ReadContentAsString());
                            break;
                    }
            }
            // Moves back to the element so that IsEmptyElement and Depth describe the element and
            // not the last attribute, whose Depth is one greater. Recording that greater depth
            // would end the walk at the first child.
            reader.MoveToElement();
            // An empty element that only had attributes is finished here, leaving the reader on
            // its start tag.
            if (reader.IsEmptyElement)
                return result;
            // The element's own depth bounds its content: the first node read at this depth or
            // shallower, normally the element's end tag, ends the walk.
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                // Text, whitespace, comments and the end tags of children fall through; only start
                // tags are dispatched.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "xfrm":
                            // Each child reader is handed the reader on the child's start tag, and
                            // the walk continues from whatever node it returns on.
                            result.q = ChartXmlReader.ReadTransform2D(reader);
                            break;
                        case "custGeom":
                            result.r = ChartXmlReader.ReadCustomGeometry(reader);
                            break;
                        case "prstGeom":
                            result.s = ChartXmlReader.ReadPresetGeometry(reader);
                            break;
                        case "noFill":
                            result.t = ChartXmlReader.ReadNoFill(reader);
                            break;
                        case "solidFill":
                            result.u = ChartXmlReader.ReadSolidFill(reader);
                            break;
                        case "gradFill":
                            result.v = ChartXmlReader.ReadGradientFill(reader);
                            break;
                        case "blipFill":
                            result.afw = ChartXmlReader.ReadBlipFill(reader);
                            break;
                        case "pattFill":
                            result.w = ChartXmlReader.ReadPatternFill(reader);
                            break;
                        case "grpFill":
                            result.x = ChartXmlReader.ReadGroupFill(reader);
                            break;
                        case "ln":
                            result.y = ChartXmlReader.ReadLineProperties(reader);
                            break;
                        case "effectLst":
                            result.z = ChartXmlReader.ReadEffectList(reader);
                            break;
                        case "effectDag":
                            result.aa = ChartXmlReader.ReadEffectContainer(reader);
                            break;
                        case "scene3d":
                            result.ab = ChartXmlReader.ReadScene3D(reader);
                            break;
                        case "sp3d":
                            result.ac = ChartXmlReader.ReadShape3D(reader);
                            break;
                        case "extLst":
                            result.ad = ChartXmlReader.ReadExtensionList(reader);
                            break;
                    }
                }

                // Checked again after dispatch: if a child reader has left the reader at this
                // element's depth or shallower, another Read would step past the end tag into the
                // caller's siblings.
                if (reader.Depth <= depth)
                    break;
            }

            // MoveToElement only moves when the reader sits on an attribute, so after the walk the
            // reader stays on the node that stopped the loop.
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Runs the same walk as ReadShapeProperties for a group's grpSpPr but has no geometry,
        /// line or sp3d cases; bwMode lands in y.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.GroupShapeProperties2 ReadGroupShapeProperties2(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.GroupShapeProperties2 result = new GrapeCity.Documents.Excel.Drawing.OOModels.GroupShapeProperties2();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "bwMode":
                            result.y = (GrapeCity.Documents.Excel.Drawing.OOModels.BlackWhiteMode)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.BlackWhiteMode), reader.ReadContentAsString());
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            // As in ReadShapeProperties, the depth is taken after MoveToElement, so it is the
            // element's depth and not that of an attribute.
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "xfrm":
                            // A group's xfrm goes through ReadGroupTransform2D, while shapes and
                            // graphic frames read xfrm with ReadTransform2D.
                            result.n = ChartXmlReader.ReadGroupTransform2D(reader);
                            break;
                        case "noFill":
                            result.o = ChartXmlReader.ReadNoFill(reader);
                            break;
                        case "solidFill":
                            result.p = ChartXmlReader.ReadSolidFill(reader);
                            break;
                        case "gradFill":
                            result.q = ChartXmlReader.ReadGradientFill(reader);
                            break;
                        case "blipFill":
                            result.r = ChartXmlReader.ReadBlipFill(reader);
                            break;
                        case "pattFill":
                            result.s = ChartXmlReader.ReadPatternFill(reader);
                            break;
                        case "grpFill":
                            result.t = ChartXmlReader.ReadGroupFill(reader);
                            break;
                        case "effectLst":
                            result.u = ChartXmlReader.ReadEffectList(reader);
                            break;
                        case "effectDag":
                            result.v = ChartXmlReader.ReadEffectContainer(reader);
                            break;
                        case "scene3d":
                            result.w = ChartXmlReader.ReadScene3D(reader);
                            break;
                        case "extLst":
                            result.x = ChartXmlReader.ReadExtensionList(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads a style reference such as lnRef, fillRef or effectRef: idx as an unsigned integer
        /// and a colour child. Each colour kind is written to its own slot of the d object the
        /// result already holds, because d itself is never assigned here. When several colour
        /// children appear, each fills its own slot and a repeated kind keeps the last one.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.ColorReference2 ReadColorReference(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ColorReference2 result = new GrapeCity.Documents.Excel.Drawing.OOModels.ColorReference2();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "idx":
                            // UInt32.Parse accepts 0 to 4294967295; "-1" or a larger number throws
                            // OverflowException and "1.5" throws FormatException, so the value is
                            // never clamped.
                            result.c = UInt32.Parse(reader.ReadContentAsString());
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "scrgbClr":
                            // Only the slot for the colour kind present is set; the other slots
                            // stay as the constructor left them.
                            result.d.afk = ChartXmlReader.ReadRgbColor(reader);
                            break;
                        case "srgbClr":
                            result.d.afl = ChartXmlReader.ReadExtendedColor(reader);
                            break;
                        case "hslClr":
                            result.d.afm = ChartXmlReader.ReadHslColor(reader);
                            break;
                        case "sysClr":
                            result.d.afn = ChartXmlReader.ReadSystemColor(reader);
                            break;
                        case "schemeClr":
                            result.d.afo = ChartXmlReader.ReadPresetColor(reader);
                            break;
                        case "prstClr":
                            result.d.afp = ChartXmlReader.ReadColorTransform2(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads fontRef: idx is parsed as a SurfaceSeriesModel member name, and each colour child
        /// is stored twice, once in the fresh ColorEntry assigned to s and once in the matching
        /// direct field from k to p, so the same value can be found in either place.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.FontReference ReadFontReference(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.FontReference result = new GrapeCity.Documents.Excel.Drawing.OOModels.FontReference();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "idx":
                            // Follows the same Enum.Parse rule as bwMode: member names match
                            // case-sensitively, and anything else throws ArgumentException.
                            result.t = (GrapeCity.Documents.Excel.Drawing.OOModels.SurfaceSeriesModel)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.SurfaceSeriesModel), reader.ReadContentAsString());
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            // s is replaced only for a non-empty element. An empty fontRef therefore leaves
            // s as the constructor set it.
            result.s = new ColorEntry();
            var color = result.s;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "scrgbClr":
                            // Each case pairs a ColorEntry slot with a direct field: scrgbClr with
                            // afk and k, srgbClr with afl and l, hslClr with afm and m, sysClr
                            // with afn and n, schemeClr with afo and o, prstClr with afp and p.
                            color.afk = ChartXmlReader.ReadRgbColor(reader);
                            result.k = color.afk;
                            break;
                        case "srgbClr":
                            color.afl = ChartXmlReader.ReadExtendedColor(reader);
                            result.l = color.afl;
                            break;
                        case "hslClr":
                            color.afm = ChartXmlReader.ReadHslColor(reader);
                            result.m = color.afm;
                            break;
                        case "sysClr":
                            color.afn = ChartXmlReader.ReadSystemColor(reader);
                            result.n = color.afn;
                            break;
                        case "schemeClr":
                            color.afo = ChartXmlReader.ReadPresetColor(reader);
                            result.o = color.afo;
                            break;
                        case "prstClr":
                            color.afp = ChartXmlReader.ReadColorTransform2(reader);
                            result.p = color.afp;
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads a shape's style element, using none of its attributes. The three colour references
        /// lnRef, fillRef and effectRef share ReadColorReference and go to e, f and g, while
        /// fontRef goes to h.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.ShapeStyle2 ReadShapeStyle2(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ShapeStyle2 result = new GrapeCity.Documents.Excel.Drawing.OOModels.ShapeStyle2();
            // With no attribute loop, this check and the next one mean any empty style returns at
            // once, whether or not it has attributes.
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "lnRef":
                            // The three references are parsed identically and differ only in the
                            // field written, so their order in the XML makes no difference.
                            result.e = ChartXmlReader.ReadColorReference(reader);
                            break;
                        case "fillRef":
                            result.f = ChartXmlReader.ReadColorReference(reader);
                            break;
                        case "effectRef":
                            result.g = ChartXmlReader.ReadColorReference(reader);
                            break;
                        case "fontRef":
                            // fontRef needs its own reader because its idx is an enum name rather
                            // than an unsigned number.
                            result.h = ChartXmlReader.ReadFontReference(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads a transform element: rot as an int, and flipH and flipV as xs:boolean values,
        /// which accept true, false, 1 and 0. The off and ext children fill f and g through
        /// ReadPointOffset and ReadSizeExtent.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.Transform2D ReadTransform(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.Transform2D result = new GrapeCity.Documents.Excel.Drawing.OOModels.Transform2D();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "rot":
                            // ReadContentAsInt needs a valid xs:int: rot="5400000" gives 5400000,
                            // but rot="90.5" throws.
                            result.h = reader.ReadContentAsInt();
                            break;
                        case "flipH":
                            result.i = reader.ReadContentAsBoolean();
                            break;
                        case "flipV":
                            result.j = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "off":
                            result.f = ReadPointOffset(reader);
                            break;
                        case "ext":
                            result.g = ReadSizeExtent(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads non-visual drawing properties into a BodyModel: id, name, descr and hidden from
        /// attributes, hyperlinks for click and hover, and an extension list. Both hyperlink kinds
        /// go through ReadHyperlink and differ only in the field they fill.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel ReadNonVisualDrawingProps(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel result = new GrapeCity.Documents.Excel.Drawing.OOModels.BodyModel();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "id":
                            // The id is parsed as unsigned and then cast to int. In C#'s default
                            // unchecked context a value above 2147483647 wraps, so 4294967295
                            // becomes -1, while a negative id already throws in UInt32.Parse.
                            result.m = (int)UInt32.Parse(reader.ReadContentAsString());
                            break;
                        case "name":
                            result.n = reader.ReadContentAsString();
                            break;
                        case "descr":
                            result.o = reader.ReadContentAsString();
                            break;
                        case "hidden":
                            // hidden accepts true, false, 1 or 0; any other text throws.
                            result.q = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "hlinkClick":
                            result.j = ChartXmlReader.ReadHyperlink(reader);
                            break;
                        case "hlinkHover":
                            result.k = ChartXmlReader.ReadHyperlink(reader);
                            break;
                        case "extLst":
                            result.l = ChartXmlReader.ReadExtensionList(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads cNvGraphicFramePr content: graphicFrameLocks into c and extLst into d. Attributes
        /// are not read, so an empty element returns at once.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameProperties ReadNonVisualFrameDrawingProps(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameProperties result = new GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "graphicFrameLocks":
                            result.c = ChartXmlReader.ReadGraphicFrameLocks2(reader);
                            break;
                        case "extLst":
                            result.d = ChartXmlReader.ReadExtensionList(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads graphicFrameLocks: six boolean lock flags from attributes, each left as the
        /// constructor set it when absent, and an optional extLst child.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameLocks ReadGraphicFrameLocks2(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameLocks result = new GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameLocks();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "noGrp":
                            // Each flag is xs:boolean, so "1" and "true" both set it and any other
                            // text throws.
                            result.i = reader.ReadContentAsBoolean();
                            break;
                        case "noDrilldown":
                            result.j = reader.ReadContentAsBoolean();
                            break;
                        case "noSelect":
                            result.k = reader.ReadContentAsBoolean();
                            break;
                        case "noChangeAspect":
                            result.l = reader.ReadContentAsBoolean();
                            break;
                        case "noMove":
                            result.m = reader.ReadContentAsBoolean();
                            break;
                        case "noResize":
                            result.n = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Only one child name is recognised, so a plain comparison replaces the switch
                    // used in the other readers.
                    if (reader.LocalName == "extLst")
                    {
                        result.h = ChartXmlReader.ReadExtensionList(reader);
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads fLocksWithSheet and fPrintsWithSheet from attributes into c and d, with no walk
        /// over child nodes.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.ClientData ReadSheetLockFlags(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ClientData result = new GrapeCity.Documents.Excel.Drawing.OOModels.ClientData();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "fLocksWithSheet":
                            result.c = reader.ReadContentAsBoolean();
                            break;
                        case "fPrintsWithSheet":
                            result.d = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            // The reader is left on the start tag even when the element has content, so the
            // caller's next Read steps into those children instead of past them.
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads nvSpPr: cNvPr into c and cNvSpPr through ReadNonVisualShapeProperties into d.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualShapeModel ReadNonVisualShapeProps(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualShapeModel result = new GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualShapeModel();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "cNvPr":
                            // Within these readers, every cNvPr (for shapes, connectors, pictures,
                            // graphic frames and groups) is parsed by ReadDrawingProperties rather
                            // than ReadNonVisualDrawingProps.
                            result.c = ChartXmlReader.ReadDrawingProperties(reader);
                            break;
                        case "cNvSpPr":
                            result.d = ChartXmlReader.ReadNonVisualShapeProperties(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads an sp element into a ShapeBody: the macro and textlink strings and the fLocksText
        /// and fPublished flags from attributes, then the non-visual part, spPr, style and txBody
        /// children. spPr reuses ReadShapeProperties, so the shape's fill, line and geometry come
        /// back as an AxisStyle.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody ReadShape2(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody result = new GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "macro":
                            // macro and textlink are stored as the raw attribute text, including
                            // empty strings.
                            result.o = reader.ReadContentAsString();
                            break;
                        case "textlink":
                            result.p = reader.ReadContentAsString();
                            break;
                        case "fLocksText":
                            result.q = reader.ReadContentAsBoolean();
                            break;
                        case "fPublished":
                            result.r = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "nvSpPr":
                            result.k = ChartXmlReader.ReadNonVisualShapeProps(reader);
                            break;
                        case "spPr":
                            result.l = ChartXmlReader.ReadShapeProperties(reader);
                            break;
                        case "style":
                            result.m = ChartXmlReader.ReadShapeStyle2(reader);
                            break;
                        case "txBody":
                            // Among the shape-like readers here, only sp reads a txBody;
                            // connectors, pictures and graphic frames have no text case.
                            result.n = ChartXmlReader.ReadTextBody(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads nvCxnSpPr: cNvPr into c and cNvCxnSpPr through ReadConnectorProperties into d.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.ConnectorNonVisualData ReadNonVisualConnectorProps(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ConnectorNonVisualData result = new GrapeCity.Documents.Excel.Drawing.OOModels.ConnectorNonVisualData();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "cNvPr":
                            result.c = ChartXmlReader.ReadDrawingProperties(reader);
                            break;
                        case "cNvCxnSpPr":
                            result.d = ChartXmlReader.ReadConnectorProperties(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads cxnSp into ConnectorData with the same macro and fPublished attributes as a shape.
        /// Its children are the non-visual part, spPr and style.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.ConnectorData ReadConnector(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.ConnectorData result = new GrapeCity.Documents.Excel.Drawing.OOModels.ConnectorData();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "macro":
                            result.g = reader.ReadContentAsString();
                            break;
                        case "fPublished":
                            result.i = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "nvCxnSpPr":
                            result.a = ChartXmlReader.ReadNonVisualConnectorProps(reader);
                            break;
                        case "spPr":
                            result.d = ChartXmlReader.ReadShapeProperties(reader);
                            break;
                        case "style":
                            result.f = ChartXmlReader.ReadShapeStyle2(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads nvPicPr: cNvPr into c and cNvPicPr through ReadPictureProperties into d.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps ReadNonVisualPictureProps(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps result = new GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualPictureProps();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "cNvPr":
                            result.c = ChartXmlReader.ReadDrawingProperties(reader);
                            break;
                        case "cNvPicPr":
                            result.d = ChartXmlReader.ReadPictureProperties(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads pic into Picture2: macro and fPublished from attributes, then the non-visual part,
        /// blipFill, spPr and style. The picture's blipFill goes to d, separate from any blipFill
        /// inside spPr.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.Picture2 ReadPicture(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.Picture2 result = new GrapeCity.Documents.Excel.Drawing.OOModels.Picture2();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "macro":
                            result.i = reader.ReadContentAsString();
                            break;
                        case "fPublished":
                            result.j = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "nvPicPr":
                            result.a = ChartXmlReader.ReadNonVisualPictureProps(reader);
                            break;
                        case "blipFill":
                            result.d = ChartXmlReader.ReadBlipFill(reader);
                            break;
                        case "spPr":
                            result.f = ChartXmlReader.ReadShapeProperties(reader);
                            break;
                        case "style":
                            result.g = ChartXmlReader.ReadShapeStyle2(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads nvGraphicFramePr: cNvPr into c and cNvGraphicFramePr through
        /// ReadGraphicFrameProperties into d.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameNonVisualData ReadNonVisualGraphicFrameProps(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameNonVisualData result = new GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrameNonVisualData();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "cNvPr":
                            result.c = ChartXmlReader.ReadDrawingProperties(reader);
                            break;
                        case "cNvGraphicFramePr":
                            result.d = ChartXmlReader.ReadGraphicFrameProperties(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads graphicFrame: macro and fPublished from attributes, then the non-visual part, its
        /// xfrm through ReadTransform2D, and the graphic element through ReadGraphicData.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrame ReadGraphicFrame(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrame result = new GrapeCity.Documents.Excel.Drawing.OOModels.GraphicFrame();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                    {
                        case "macro":
                            result.d = reader.ReadContentAsString();
                            break;
                        case "fPublished":
                            result.f = reader.ReadContentAsBoolean();
                            break;
                    }
            }
            reader.MoveToElement();
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "nvGraphicFramePr":
                            result.a = ChartXmlReader.ReadNonVisualGraphicFrameProps(reader);
                            break;
                        case "xfrm":
                            result.b = ChartXmlReader.ReadTransform2D(reader);
                            break;
                        case "graphic":
                            result.c = ChartXmlReader.ReadGraphicData(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads nvGrpSpPr: cNvPr into c and cNvGrpSpPr through ReadGroupShapeProperties into d.
        /// The visual group properties are read separately by ReadGroupShapeProperties2.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualGroupProps ReadNonVisualGroupProps(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualGroupProps result = new GrapeCity.Documents.Excel.Drawing.OOModels.NonVisualGroupProps();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "cNvPr":
                            result.c = ChartXmlReader.ReadDrawingProperties(reader);
                            break;
                        case "cNvGrpSpPr":
                            result.d = ChartXmlReader.ReadGroupShapeProperties(reader);
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads grpSp recursively. The non-visual and visual group properties go to a and b, and
        /// each shape-like child is appended to the list c in document order; a nested grpSp
        /// becomes a GroupContainer built by this same method. The depth bound keeps each nested
        /// call inside its own group, so the outer loop resumes after the inner group's end tag.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.GroupContainer ReadGroupShape(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.GroupContainer result = new GrapeCity.Documents.Excel.Drawing.OOModels.GroupContainer();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            // skipRead lets one pass examine the current node without calling Read first; it is
            // set only after AlternateContent.
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                // Cleared at once so that only the pass right after an AlternateContent skips the
                // Read.
                skipRead = false;
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "nvGrpSpPr":
                            result.a = ChartXmlReader.ReadNonVisualGroupProps(reader);
                            break;
                        case "grpSpPr":
                            result.b = ChartXmlReader.ReadGroupShapeProperties2(reader);
                            break;
                        case "sp":
                            // The explicit cast to GroupNode lets the sp, grpSp, graphicFrame,
                            // cxnSp and pic results share one list.
                            result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)ChartXmlReader.ReadShape2(reader));
                            break;
                        case "grpSp":
                            // Recursion follows the nesting of grpSp elements in the XML, one call
                            // per level.
                            result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)ChartXmlReader.ReadGroupShape(reader));
                            break;
                        case "graphicFrame":
                            result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)ChartXmlReader.ReadGraphicFrame(reader));
                            break;
                        case "cxnSp":
                            result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)ChartXmlReader.ReadConnector(reader));
                            break;
                        case "pic":
                            result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)ChartXmlReader.ReadPicture(reader));
                            break;
                        case "AlternateContent":
                            // One AlternateContent can add up to four entries, in this order: a.n,
                            // a.l, a.m, and then the AlternateContentShape itself when HasTextBody
                            // holds. If a is null, nothing is added.
                            var alternateContent = ChartXmlReader.ReadAlternateContent(reader);
                            if (alternateContent.a != null && alternateContent.a.n != null)
                            {
                                result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)alternateContent.a.n);
                            }
                            if (alternateContent.a != null && alternateContent.a.l != null)
                            {
                                result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)alternateContent.a.l);
                            }
                            if (alternateContent.a != null && alternateContent.a.m != null)
                            {
                                result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)alternateContent.a.m);
                            }

                            if (HasTextBody(alternateContent))
                            {
                                result.c.Add((GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode)alternateContent);
                            }

                            // The next pass examines the node ReadAlternateContent left the reader
                            // on without a fresh Read, so that node is not skipped.
                            skipRead = true;
                            break;
                    }
                }

                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Returns true when any entry in a.n.n.f has an item of type OfficeMathInline in its e
        /// collection. A null at alternateContent, a, a.n, a.n.n or a.n.n.f gives false, and null
        /// entries or null e collections are passed over.
        /// </summary>
        private static bool HasTextField(GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape alternateContent)
        {
            if (alternateContent == null || alternateContent.a == null || alternateContent.a.n == null || alternateContent.a.n.n == null || alternateContent.a.n.n.f == null)
                return false;

            // The search stops at the first match, so later entries are never examined.
            foreach (var item in alternateContent.a.n.n.f)
            {
                if (item != null && item.e != null)
                {
                    foreach (var itemB in item.e)
                    {
                        if (itemB is GrapeCity.Documents.Excel.Drawing.OOModels.OfficeMathInline)
                        {
                            return true;
                        }
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Returns true only when a.f.c.b exists and has i or j set. Any null link in that chain
        /// gives false.
        /// </summary>
        private static bool HasTextBody(GrapeCity.Documents.Excel.Drawing.OOModels.AlternateContentShape alternateContent)
        {
            // ReadGroupShape uses the answer to decide whether the AlternateContentShape itself
            // joins the group's child list.
            if (alternateContent.a != null && alternateContent.a.f != null && alternateContent.a.f.c != null && alternateContent.a.f.c.b != null)
            {
                if (alternateContent.a.f.c.b.i != null || alternateContent.a.f.c.b.j != null)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Reads an anchor marker whose col, colOff, row and rowOff children hold their values as
        /// element text. The column and row go to e and g as ints, and the offsets go to f and h as
        /// longs.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.AnchorMarker ReadAnchorMarker(XmlReader reader)
        {
            GrapeCity.Documents.Excel.Drawing.OOModels.AnchorMarker result = new GrapeCity.Documents.Excel.Drawing.OOModels.AnchorMarker();
            if (reader.IsEmptyElement && !reader.HasAttributes)
                return result;
            if (reader.IsEmptyElement)
                return result;
            var depth = reader.Depth;
            bool skipRead = false;
            // skipRead matters here because each ReadElementContentAs call consumes the whole
            // child and leaves the reader on the node after it.
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= depth)
                    break;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "col":
                            // ReadElementContentAsInt reads the text and moves past the child's
                            // end tag. For <col>3</col><colOff>0</colOff>, e becomes 3 and the
                            // reader ends on the colOff start tag, which another Read would skip.
                            // Text that is not an integer throws.
                            result.e = reader.ReadElementContentAsInt();
                            skipRead = true;
                            break;
                        case "colOff":
                            // Offsets are read as long, so values beyond the int range are kept,
                            // while col and row must fit in an int.
                            result.f = reader.ReadElementContentAsLong();
                            skipRead = true;
                            break;
                        case "row":
                            result.g = reader.ReadElementContentAsInt();
                            skipRead = true;
                            break;
                        case "rowOff":
                            result.h = reader.ReadElementContentAsLong();
                            skipRead = true;
                            break;
                    }
                }

                // After the last child, ReadElementContentAs can land directly on this element's
                // end tag, and this check stops the walk there.
                if (reader.Depth <= depth)
                    break;
            }

            reader.MoveToElement();
            return result;
        }
    }
}
