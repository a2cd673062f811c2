/*
 * Turns shape-geometry and line-formatting XML elements into model objects, one static reader per
 * element kind, all in the same recursive-descent style. Each reader expects the XmlReader on its
 * element's start tag. It copies recognised attributes, then, for non-empty elements, walks the
 * nodes below until the depth drops back to the element's own depth, handing each recognised child
 * element to another reader in this file by local name and passing over any other name. Custom
 * geometry nests deepest: guide lists, adjust-handle and connection-site lists, the text
 * rectangle, and path lists down to path segments and points. Most readers finish with
 * MoveToElement, so the caller's loop resumes from an element node rather than from an attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    partial class ChartXmlReader
    {
        /// <summary>
        /// Reads a container that can hold an effect list (into c) and an effect DAG (into d); both
        /// may appear, each filling its own field, and a repeated child overwrites the earlier one.
        /// </summary>
        public static EffectContainer2 ReadEffectContainer2(XmlReader reader)
        {
            var model = new EffectContainer2();

                // A bare element with no attributes has neither children nor data, so the freshly
                // constructed model is returned unchanged.
                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                // An empty element with attributes still has no children, and returning before
                // Read keeps the reader on this element; reading on would move to the following
                // node, which the caller's own Read would then step past.
                if (reader.IsEmptyElement) return model;

                // Children sit one level deeper than this element, so the first node read at this
                // depth or shallower is the end tag, or whatever follows it. For example, with the
                // element at depth 3, its children are at 4 and the loop stops on the end tag at
                // 3.
                var elementDepth = reader.Depth;
                // Set only after a call that has already advanced the reader to the next node, so
                // the loop tests that node instead of skipping it with another Read. It is never
                // set in this method, so every pass here calls Read.
                bool flag = false;
                while (flag || reader.Read())
                {
                    flag = false;
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "effectLst": model.c = ReadEffectList(reader); break;
                            case "effectDag": model.d = ReadEffectContainer(reader); break;
                        }
                    }
                    // Checked again after dispatch, so the loop stops at once if a child reader
                    // has left the reader on or beyond this element's end tag.
                    if (reader.Depth <= elementDepth) break;
                }

                // MoveToElement only moves the reader off an attribute node; on an end tag or
                // other node it leaves the position unchanged.
                reader.MoveToElement();  //back to element node

            return model;
        }

        /// <summary>
        /// Reads a guide from its name and fmla attributes, keeping both as raw strings; the
        /// formula text is not parsed here.
        /// </summary>
        public static ShapeGuide ReadGuide(XmlReader reader)
        {
            var model = new ShapeGuide();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    // While positioned on an attribute, ReadContentAsString returns that
                    // attribute's value, and unrecognised attribute names are passed over.
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "name": model.c = reader.ReadContentAsString(); break;
                            case "fmla": model.d = reader.ReadContentAsString(); break;
                        }
                    }
                    // Returning the reader to the element node lets the caller's Read step to the
                    // next node after this element as usual.
                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Collects every gd child, in document order, into the list c; the reader for each guide
        /// only reads attributes and leaves the reader on the gd element, so the next Read
        /// continues from there.
        /// </summary>
        public static GuideList ReadGuideList(XmlReader reader)
        {
            var model = new GuideList();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                bool flag = false;
                while (flag || reader.Read())
                {
                    flag = false;
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            // The list c is used without being created here, so it has to exist
                            // after construction.
                            case "gd":
                                model.c.Add(ReadGuide(reader));                                
                                break;
                            case "dumy":
                                // ReadElementContentAsBoolean consumes the whole element,
                                // including its end tag, and moves to the next node; it accepts
                                // the schema forms true, false, 1 and 0 and throws on any other
                                // text.
                                model.d = reader.ReadElementContentAsBoolean();                                
                                // Because the reader already sits on the next node, the flag makes
                                // the loop condition skip Read for one pass, so a sibling that
                                // directly follows dumy is not missed.
                                flag = true;
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads a point whose x and y are kept as strings, so a coordinate may be a number or a
        /// guide name; nothing is converted here.
        /// </summary>
        public static Point2D2 ReadPoint(XmlReader reader)
        {
            var model = new Point2D2();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "x": model.c = reader.ReadContentAsString(); break;
                            case "y": model.d = reader.ReadContentAsString(); break;
                        }
                    }
                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Reads the text rectangle from its l, t, r and b attributes into f, g, h and i, each kept
        /// as an unparsed string.
        /// </summary>
        public static TextRectangle ReadTextRect(XmlReader reader)
        {
            var model = new TextRectangle();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "l": model.f = reader.ReadContentAsString(); break;
                            case "t": model.g = reader.ReadContentAsString(); break;
                            case "r": model.h = reader.ReadContentAsString(); break;
                            case "b": model.i = reader.ReadContentAsString(); break;
                        }
                    }
                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Reads an XY adjust handle: guide references from attributes first, then an optional pos
        /// child read as a point into h.
        /// </summary>
        public static AdjustHandleXY ReadAdjustHandleXY(XmlReader reader)
        {
            var model = new AdjustHandleXY();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "gdRefX": model.i = reader.ReadContentAsString(); break;
                            case "gdRefY": model.l = reader.ReadContentAsString(); break;
                        }
                    }
                    // The attribute loop leaves the reader on the last attribute, so it has to
                    // return to the element before IsEmptyElement and Depth describe the element
                    // again.
                    reader.MoveToElement();  //back to element node

                    // An element with attributes but no children returns here, with only gdRefX
                    // and gdRefY filled in.
                    if (reader.IsEmptyElement) return model;
                    var elementDepth = reader.Depth;
                    bool flag_2A = false;
                    while (flag_2A || reader.Read())
                    {
                        flag_2A = false;
                        if (reader.Depth <= elementDepth) break;

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Only pos is recognised, and a later pos replaces an earlier one.
                            if (reader.LocalName == "pos")
                                model.h = ReadPoint(reader);         
                        }
                        if (reader.Depth <= elementDepth) break;
                    }

                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Same pattern as the XY handle, but with radius and angle guide references (gdRefR into
        /// i, gdRefAng into l) and the pos point into h.
        /// </summary>
        public static AdjustHandlePolar ReadAdjustHandlePolar(XmlReader reader)
        {
            var model = new AdjustHandlePolar();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "gdRefR": model.i = reader.ReadContentAsString(); break;
                            case "gdRefAng": model.l = reader.ReadContentAsString(); break;
                        }
                    }
                    reader.MoveToElement();  //back to element node

                    if (reader.IsEmptyElement) return model;
                    var elementDepth = reader.Depth;
                    bool flag_2A = false;
                    while (flag_2A || reader.Read())
                    {
                        flag_2A = false;
                        if (reader.Depth <= elementDepth) break;

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.LocalName == "pos")
                                model.h = ReadPoint(reader);         
                        }
                        if (reader.Depth <= elementDepth) break;
                    }

                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Reads a connection site: the ang attribute as a string into d and an optional pos child
        /// point into c.
        /// </summary>
        public static ConnectionSite ReadConnectionSite(XmlReader reader)
        {
            var model = new ConnectionSite();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "ang": model.d = reader.ReadContentAsString(); break;
                        }
                    }
                    reader.MoveToElement();  //back to element node

                    if (reader.IsEmptyElement) return model;
                    var elementDepth = reader.Depth;
                    bool flag_2A = false;
                    while (flag_2A || reader.Read())
                    {
                        flag_2A = false;
                        if (reader.Depth <= elementDepth) break;

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // ReadPoint leaves the reader on pos itself, so the outer loop's next
                            // Read steps inside or past it, and a deeper node cannot end the loop
                            // early because its depth is greater.
                            if (reader.LocalName == "pos")
                                model.c = ReadPoint(reader);         
                        }
                        if (reader.Depth <= elementDepth) break;
                    }

                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Splits adjust handles by kind into two ordered lists: XY handles into c and polar
        /// handles into d.
        /// </summary>
        public static AdjustHandleList ReadAdjustHandleList(XmlReader reader)
        {
            var model = new AdjustHandleList();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                if (reader.IsEmptyElement) return model;

                // The lists are created only after the empty-element checks, so for an empty ahLst
                // both c and d keep whatever the constructor gave them.
                model.c = new List<AdjustHandleXY>();
                model.d = new List<AdjustHandlePolar>();
                var elementDepth = reader.Depth;
                bool flag = false;
                while (flag || reader.Read())
                {
                    flag = false;
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            // Handles of the two kinds are kept in separate lists, so their
                            // relative order in the document is not kept across the lists.
                            case "ahXY":
                                model.c.Add(ReadAdjustHandleXY(reader));                                
                                break;
                            case "ahPolar":
                                model.d.Add(ReadAdjustHandlePolar(reader));                                
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads connection sites into c in document order, with the same dumy boolean and
        /// read-skipping flag handling as the guide list.
        /// </summary>
        public static ConnectionSiteList ReadConnectionSiteList(XmlReader reader)
        {
            var model = new ConnectionSiteList();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                bool flag = false;
                while (flag || reader.Read())
                {
                    flag = false;
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "cxn":
                                model.c.Add(ReadConnectionSite(reader));                                
                                break;
                            case "dumy":
                                model.d = reader.ReadElementContentAsBoolean();                                
                                flag = true;
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads the id and idx attributes as unsigned integers into Id and Index.
        /// </summary>
        public static ShapeIdReference ReadShapeIdRef(XmlReader reader)
        {
            var model = new ShapeIdReference();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            // uint.Parse throws FormatException for non-numeric text and
                            // OverflowException for negative values or values above 4294967295,
                            // and either exception leaves this reader.
                            case "id": model.Id = uint.Parse(reader.ReadContentAsString()); break;
                            case "idx": model.Index = uint.Parse(reader.ReadContentAsString()); break;
                        }
                    }
                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Walks the attributes without copying any of them, so the segment keeps its constructed
        /// values, and the reader ends on the element node.
        /// </summary>
        public static ArcPathSegment ReadArcTo(XmlReader reader)
        {
            var model = new ArcPathSegment();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                    }
                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Does not touch the reader; the caller's loop continues from the close element it is
        /// still on.
        /// </summary>
        public static ClosePathSegment ReadClose(XmlReader reader)
        {
            var model = new ClosePathSegment();

            return model;
        }

        /// <summary>
        /// Reads one geometry path: its size, fill mode and flags from attributes, then its drawing
        /// commands as segments appended to g in document order.
        /// </summary>
        public static GeometryPath ReadPath(XmlReader reader)
        {
            var model = new GeometryPath();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        // ReadContentAsLong throws FormatException when the value is not an
                        // integer.
                        case "w": model.i = reader.ReadContentAsLong(); break;
                        case "h": model.j = reader.ReadContentAsLong(); break;
                        // Enum.Parse matches member names case-sensitively and throws
                        // ArgumentException for an unknown name; it also accepts numeric text.
                        case "fill": model.k = (FillModes) Enum.Parse(typeof(FillModes), reader.ReadContentAsString()); break;
                        case "stroke": model.l = reader.ReadContentAsBoolean(); break;
                        case "extrusionOk": model.m = reader.ReadContentAsBoolean(); break;
                    }
                }

                reader.MoveToElement(); //back to element node

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                // No skip flag is needed here because none of the child readers moves past its
                // element; each leaves the reader on or inside the child.
                while (reader.Read())
                {
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "close": model.g.Add(ReadClose(reader)); break;
                            // moveTo, lnTo, quadBezTo and cubicBezTo differ only in their point
                            // count, so one reader handles all four and is told the kind. For
                            // example, an lnTo holding one pt becomes a PathLine segment with one
                            // point, and a cubicBezTo holding three pt children becomes a
                            // PathCubicBez segment with three points.
                            case "moveTo": model.g.Add(ReadPathPoints(reader, PathSegmentKind.PathMove)); break;
                            case "lnTo": model.g.Add(ReadPathPoints(reader, PathSegmentKind.PathLine)); break;
                            case "arcTo": model.g.Add(ReadArcTo(reader)); break;
                            case "quadBezTo": model.g.Add(ReadPathPoints(reader, PathSegmentKind.PathQuadBez)); break;
                            case "cubicBezTo": model.g.Add(ReadPathPoints(reader, PathSegmentKind.PathCubicBez)); break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Builds a point-list segment with its kind already stored in b, so even an empty element
        /// returns a correctly typed segment with no points.
        /// </summary>
        private static PathPointsSegment ReadPathPoints(XmlReader reader, PathSegmentKind type)
        {
            var model = new PathPointsSegment() { b = type };

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            // Each pt child is appended to a in document order; any other child
                            // name is passed over.
                            case "pt":
                                model.a.Add(ReadPoint(reader));                                
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Returns a plain list of paths, empty but never null when the element has no path
        /// children.
        /// </summary>
        public static List<GeometryPath> ReadPathList(XmlReader reader)
        {
            var model = new List<GeometryPath>();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "path":
                                model.Add(ReadPath(reader));                                
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads a preset shape: the prst name becomes a PresetShapeType, and an optional avLst
        /// supplies adjust values into c.
        /// </summary>
        public static PresetGeometry2 ReadPresetGeometry(XmlReader reader)
        {
            var model = new PresetGeometry2();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        // The prst name must match a PresetShapeType member exactly, case
                        // included, or Enum.Parse throws ArgumentException.
                        case "prst": model.d = (PresetShapeType) Enum.Parse(typeof(PresetShapeType), reader.ReadContentAsString()); break;
                    }
                }

                reader.MoveToElement(); //back to element node

                // A preset with only a prst attribute returns here without reading adjust values.
                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "avLst": model.c = ReadGuideList(reader); break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Unlike the preset shape, the warp preset name is kept as a raw string in d, so an
        /// unrecognised name does not throw here.
        /// </summary>
        public static PresetWarpGeometry ReadPresetWarpGeometry(XmlReader reader)
        {
            var model = new PresetWarpGeometry();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "prst": model.d = reader.ReadContentAsString(); break;
                    }
                }

                reader.MoveToElement(); //back to element node

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "avLst": model.c = ReadGuideList(reader); break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads a custom geometry by handing each child list to its own reader: adjust values into
        /// g, guides into h, adjust handles into i, connection sites into j, the text rectangle
        /// into k and the path list into l.
        /// </summary>
        public static CustomGeometry ReadCustomGeometry(XmlReader reader)
        {
            var model = new CustomGeometry();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                bool flag = false;
                while (flag || reader.Read())
                {
                    flag = false;
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            // avLst and gdLst share one reader and differ only in the field they
                            // fill.
                            case "avLst": model.g = ReadGuideList(reader); break;
                            case "gdLst": model.h = ReadGuideList(reader); break;
                            case "ahLst": model.i = ReadAdjustHandleList(reader); break;
                            case "cxnLst": model.j = ReadConnectionSiteList(reader); break;
                            case "rect": model.k = ReadTextRect(reader); break;
                            case "pathLst":
                                model.l = ReadPathList(reader);                                
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads a line end's type, width and length attributes, each parsed by exact enum member
        /// name; an unknown name throws ArgumentException.
        /// </summary>
        public static LineEndpoint ReadLineEnd(XmlReader reader)
        {
            var model = new LineEndpoint();

                {
                    if (reader.IsEmptyElement && !reader.HasAttributes)
                        return model;

                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "type":
                                model.g = (ArrowType)Enum.Parse(typeof(ArrowType), reader.ReadContentAsString());                                
                                break;
                            case "w":
                                model.i = (ArrowWidth)Enum.Parse(typeof(ArrowWidth), reader.ReadContentAsString());                                
                                break;
                            case "len":
                                model.k = (ArrowLength)Enum.Parse(typeof(ArrowLength), reader.ReadContentAsString());                                
                                break;
                        }
                    }
                    reader.MoveToElement();  //back to element node
                }

            return model;
        }

        /// <summary>
        /// Only the element's presence matters; a new join is returned without moving the reader.
        /// </summary>
        public static BevelJoin ReadBevelJoin(XmlReader reader)
        {
            var model = new BevelJoin();

            return model;
        }

        public static RoundJoin ReadRoundJoin(XmlReader reader)
        {
            var model = new RoundJoin();

            return model;
        }

        /// <summary>
        /// Reads a miter join whose lim attribute goes through the shared percentage reader while
        /// the reader is on that attribute.
        /// </summary>
        public static MiterJoin ReadMiterJoin(XmlReader reader)
        {
            var model = new MiterJoin();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "lim": model.c = ChartXmlReader.ReadPercentageValue(reader); break;
                    }
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// The val attribute must exactly name a PresetDashType member, or Enum.Parse throws.
        /// </summary>
        public static PresetDash ReadPresetDash(XmlReader reader)
        {
            var model = new PresetDash();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "val": model.c = (PresetDashType) Enum.Parse(typeof(PresetDashType), reader.ReadContentAsString()); break;
                    }
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads one dash segment; its dash length d and space length sp both go through the shared
        /// percentage reader.
        /// </summary>
        public static DashSegment ReadDashSegment(XmlReader reader)
        {
            var model = new DashSegment();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "d":
                            model.c = ChartXmlReader.ReadPercentageValue(reader);
                            break;
                        case "sp":
                            model.d = ChartXmlReader.ReadPercentageValue(reader);
                            break;
                    }
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Collects dash segments in order into c, with the same dumy boolean and read-skipping
        /// flag as the guide list.
        /// </summary>
        public static CustomDash ReadCustomDash(XmlReader reader)
        {
            var model = new CustomDash();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                if (reader.IsEmptyElement) return model;

                var elementDepth_11 = reader.Depth;
                bool flag = false;
                while (flag || reader.Read())
                {
                    flag = false;
                    if (reader.Depth <= elementDepth_11) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            case "ds":
                                model.c.Add(ReadDashSegment(reader));                                
                                break;
                            case "dumy":
                                model.d = reader.ReadElementContentAsBoolean();                                
                                flag = true;
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth_11) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads line properties into an AxisStyleSettings: width, cap, compound type and alignment
        /// from attributes, then fill, dash, join, line-end and extension children.
        /// </summary>
        public static AxisStyleSettings ReadLineProperties(XmlReader reader)
        {
            var model = new AxisStyleSettings();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        // The width is read as a long integer; ReadContentAsLong throws
                        // FormatException for non-integer text such as a decimal.
                        case "w": model.ad = reader.ReadContentAsLong(); break;
                        case "cap": model.ae = (LineCapType) Enum.Parse(typeof(LineCapType), reader.ReadContentAsString()); break;
                        case "cmpd": model.af = (CompoundLineType) Enum.Parse(typeof(CompoundLineType), reader.ReadContentAsString()); break;
                        case "algn": model.ag = (PenAlignment) Enum.Parse(typeof(PenAlignment), reader.ReadContentAsString()); break;
                    }
                }

                reader.MoveToElement(); //back to element node

                if (reader.IsEmptyElement) return model;

                var elementDepth = reader.Depth;
                while (reader.Read())
                {
                    if (reader.Depth <= elementDepth) break;

                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            // Each fill kind fills its own field, so a line element with more than
                            // one fill child leaves several set; choosing between them is left to
                            // whatever uses the model.
                            case "noFill": model.q = ReadNoFill(reader); break;
                            case "solidFill": model.r = ReadSolidFill(reader); break;
                            case "gradFill": model.s = ReadGradientFill(reader); break;
                            case "pattFill": model.t = ReadPatternFill(reader); break;
                            case "prstDash": model.u = ReadPresetDash(reader); break;
                            case "custDash": model.v = ReadCustomDash(reader); break;
                            // The join kinds also use separate fields, x, y and z, and round and
                            // bevel carry no data beyond their presence.
                            case "round": model.x = ReadRoundJoin(reader); break;
                            case "bevel": model.y = ReadBevelJoin(reader); break;
                            case "miter": model.z = ReadMiterJoin(reader); break;
                            // headEnd and tailEnd share one reader and differ only in the
                            // destination field.
                            case "headEnd": model.aa = ReadLineEnd(reader); break;
                            case "tailEnd": model.ab = ReadLineEnd(reader); break;
                            case "extLst":
                                model.ac = ReadExtensionList(reader);                                
                                break;
                        }
                    }
                    if (reader.Depth <= elementDepth) break;
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads a cell range and shape id from attributes, both kept as strings.
        /// </summary>
        public static CellShapeRange ReadCellShapeRange(XmlReader reader)
        {
            var model = new CellShapeRange();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "cellRange": model.c = reader.ReadContentAsString(); break;
                        case "spid": model.d = reader.ReadContentAsString(); break;
                    }
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads a shape identifier whose id is kept as a string, unlike ReadShapeIdRef, which
        /// parses its id as a number.
        /// </summary>
        public static ShapeIdentifier ReadShapeIdentifier(XmlReader reader)
        {
            var model = new ShapeIdentifier();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "id": model.b = reader.ReadContentAsString(); break;
                    }
                }

                reader.MoveToElement(); //back to element node

            return model;
        }

        /// <summary>
        /// Reads a single val attribute as a boolean into b; if the attribute is missing, b keeps
        /// its constructed value.
        /// </summary>
        public static BooleanFlag ReadBooleanFlag(XmlReader reader)
        {
            var model = new BooleanFlag();

                if (reader.IsEmptyElement && !reader.HasAttributes)
                    return model;

                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        // ReadContentAsBoolean accepts true, false, 1 and 0 and throws on any
                        // other value.
                        case "val": model.b = reader.ReadContentAsBoolean(); break;
                    }
                }

                reader.MoveToElement(); //back to element node

            return model;
        }
    }
}
