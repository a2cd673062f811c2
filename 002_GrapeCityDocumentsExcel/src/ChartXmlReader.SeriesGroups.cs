/*
 * Reads chart and drawing XML into model objects through static methods that share one
 * forward-only XmlReader cursor. Each method creates a default result, reads any attributes it
 * handles, records the depth of its start element, then walks the children. Each child element it
 * names is handed to another reader method, which consumes that child and returns with the cursor
 * on the child's closing node. Nodes the switch does not name are passed over by the loop's own
 * Read calls. The reader must be on the matching start element when a method is called. Each
 * method returns with the cursor still on its own element, so the caller's next Read lands on the
 * following sibling.
 */
using System.Xml;
using GrapeCity.Documents.Excel.Drawing.OOModels;
namespace GrapeCity.Documents.Excel
{
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Builds a ChartTextElement from a data-label text element; only a tx child is read, by
        /// ReadSeriesText, and kept in b. On return the cursor is on this element's closing node,
        /// or still on the start tag when the element is self-closing.
        /// </summary>
        public static ChartTextElement ReadDataLabelText(XmlReader reader)
        {
            var result = new ChartTextElement();
            // A self-closing element has no children and no closing node, so the default result is
            // returned at once. Entering the loop would Read onto the next sibling, and the
            // caller's following Read would then step over that sibling.
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            // Reached only when the self-closing element carries attributes; none are read here,
            // so the same default result is returned.
            if (reader.IsEmptyElement) { return result; }
            // Depth of the start tag. Any later node at this depth or shallower is this element's
            // closing node, and reaching it ends the loop.
            var depth = reader.Depth;
            // Set after a ReadElementContentAs call, which leaves the cursor on the node after the
            // consumed element. The next pass then skips Read so that node is examined rather than
            // stepped over.
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                // Stops on this element's closing node before any node outside the element is
                // touched.
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "tx") {
                    result.b = ReadSeriesText(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            // Moves back to the owning element if the cursor sits on an attribute; on a closing
            // node the position is left as it is.
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Uses the same walk as ReadDataLabelText, but for a cat child it keeps what
        /// ReadSeriesDataSource returns in b. Any other child is passed over node by node.
        /// </summary>
        public static CategoryReference ReadCategoryReference(XmlReader reader)
        {
            var result = new CategoryReference();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "cat") {
                    result.b = ReadSeriesDataSource(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Each ser child is read and assigned to b. If several ser children occur, each one
        /// replaces the last, so the group keeps the value from the final one.
        /// </summary>
        public static AreaSeriesGroup ReadAreaSeriesGroup(XmlReader reader)
        {
            var result = new AreaSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadBarSeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Uses the same single-slot pattern as ReadAreaSeriesGroup. Every ser child overwrites b,
        /// and a group with no ser child keeps whatever a new LineSeriesGroup holds.
        /// </summary>
        public static LineSeriesGroup ReadLineSeriesGroup(XmlReader reader)
        {
            var result = new LineSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadLineSeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a pie group's ser children into b, one after another. The nested reader returns on
        /// the ser closing node, so the following Read moves to the next sibling.
        /// </summary>
        public static PieSeriesGroup ReadPieSeriesGroup(XmlReader reader)
        {
            var result = new PieSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadScatterSeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// A ser child is the only element acted on here; its result goes to b, and the last ser
        /// child wins.
        /// </summary>
        public static RadarSeriesGroup ReadRadarSeriesGroup(XmlReader reader)
        {
            var result = new RadarSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadPictureSeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Like the other group readers, this keeps one series in b. An empty element or one
        /// without ser children returns the freshly constructed group.
        /// </summary>
        public static ScatterSeriesGroup ReadScatterSeriesGroup(XmlReader reader)
        {
            var result = new ScatterSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadPieSeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Surface groups follow the same walk. A ser child is dispatched, and the cursor comes
        /// back on that child's closing node before the loop reads on.
        /// </summary>
        public static SurfaceSeriesGroup ReadSurfaceSeriesGroup(XmlReader reader)
        {
            var result = new SurfaceSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadBubbleSeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a bubble group. Only ser children are acted on, each replacing b in turn.
        /// </summary>
        public static BubbleSeriesGroup ReadBubbleSeriesGroup(XmlReader reader)
        {
            var result = new BubbleSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadCategorySeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a stock group's ser children into b, with the last one kept. The depth checks stop
        /// the walk on the group's own closing node.
        /// </summary>
        public static StockSeriesGroup ReadStockSeriesGroup(XmlReader reader)
        {
            var result = new StockSeriesGroup();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ser") {
                    result.b = ReadRadarSeries(reader);
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a formula and a cached string table for data-label ranges. For example, with
        /// children f then dlblRangeCache, Read moves to f, and the content read stores its text
        /// and leaves the cursor on dlblRangeCache with the flag set. The next pass skips Read,
        /// ReadStringCache consumes the cache and returns on its closing node, and the next Read
        /// reaches this element's closing node, which ends the loop.
        /// </summary>
        public static DataLabelRangeCache ReadDataLabelRangeCache(XmlReader reader)
        {
            var result = new DataLabelRangeCache();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "f":
                        // ReadElementContentAsString returns the element's text and moves past its
                        // closing node. It throws XmlException if f holds child elements.
                        result.Formula = reader.ReadElementContentAsString();
                        readValueAtEnd = true;
                        break;
                    case "dlblRangeCache":
                        result.c = ReadStringCache(reader);
                        break;
                    }
                }
                // Stops at once if a content read has already landed on this element's closing
                // node.
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Builds one DataPointEntry from a data-point element. sqref is taken as raw text, and
        /// every other named child goes to its own reader. A child that appears twice overwrites
        /// the earlier value, and absent children leave the defaults of a new DataPointEntry.
        /// </summary>
        public static DataPointEntry ReadDataPointEntry(XmlReader reader)
        {
            var result = new DataPointEntry();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    // The text is read directly; the cursor then sits on the next sibling, so the
                    // flag stops the loop from reading past it.
                    case "sqref":
                        result.h = reader.ReadElementContentAsString();
                        readValueAtEnd = true;
                        break;
                    case "spPr":
                        result.i = ReadShapeProperties(reader);
                        break;
                    case "explosion":
                        // explosion and the two boolean flags below are read by helper readers
                        // that return on their own element; no content read happens here, so the
                        // flag stays false.
                        result.j = ReadUnsignedIntValue(reader);
                        break;
                    case "invertIfNegative":
                        result.k = ReadBooleanValue(reader);
                        break;
                    case "bubble3D":
                        result.l = ReadBooleanValue(reader);
                        break;
                    case "marker":
                        result.m = ReadMarker(reader);
                        break;
                    case "dLbl":
                        result.n = ReadDataLabel(reader);
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Appends one DataPointEntry to b for each categoryFilterException child, in document
        /// order. Repeated children become separate entries, and a self-closing container adds
        /// nothing.
        /// </summary>
        public static CategoryFilterExceptions ReadCategoryFilterExceptions(XmlReader reader)
        {
            var result = new CategoryFilterExceptions();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "categoryFilterException") {
                    result.b.Add(ReadDataPointEntry(reader));
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads one field-table entry. txfldGUID and f are text children read in place, and
        /// dlblFieldTableCache is a nested string cache.
        /// </summary>
        public static DataLabelFieldEntry ReadDataLabelFieldEntry(XmlReader reader)
        {
            var result = new DataLabelFieldEntry();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "txfldGUID":
                        // Two text children in a row work because each content read sets the flag.
                        // The second one is then examined where the first left the cursor.
                        result.b = reader.ReadElementContentAsString();
                        readValueAtEnd = true;
                        break;
                    case "f":
                        result.c = reader.ReadElementContentAsString();
                        readValueAtEnd = true;
                        break;
                    case "dlblFieldTableCache":
                        result.d = ReadStringCache(reader);
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Collects entries in c in document order, each parsed by ReadDataLabelFieldEntry.
        /// </summary>
        public static DataLabelFieldTable ReadDataLabelFieldTable(XmlReader reader)
        {
            var result = new DataLabelFieldTable();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "dlblFTEntry":
                        result.c.Add(ReadDataLabelFieldEntry(reader));
                        break;
                    case "dumy":
                        // ReadElementContentAsBoolean uses XML Schema boolean rules: true, false,
                        // 1 and 0 are accepted, and other text throws FormatException. It then
                        // moves past the element, which is why the flag is set.
                        result.d = reader.ReadElementContentAsBoolean();
                        readValueAtEnd = true;
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Maps each drop-zone child to a boolean property of a new PivotOptionsModel. A child that
        /// is missing leaves its property at the model's default, and a repeated child overwrites
        /// the earlier value.
        /// </summary>
        public static PivotOptionsModel ReadPivotDropZones(XmlReader reader)
        {
            var result = new PivotOptionsModel();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "dropZoneFilter":
                        // ReadBooleanValue consumes the whole child element. Its Value is copied
                        // into the plain property.
                        result.DropZoneFilter = ReadBooleanValue(reader).Value;
                        break;
                    case "dropZoneCategories":
                        result.DropZoneCategories = ReadBooleanValue(reader).Value;
                        break;
                    case "dropZoneData":
                        result.DropZoneData = ReadBooleanValue(reader).Value;
                        break;
                    case "dropZoneSeries":
                        result.DropZoneSeries = ReadBooleanValue(reader).Value;
                        break;
                    case "dropZonesVisible":
                        result.DropZonesVisible = ReadBooleanValue(reader).Value;
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads the single showExpandCollapseFieldButtons flag. Other children are passed over.
        /// </summary>
        public static PivotOptions16Model ReadPivotFieldOptions(XmlReader reader)
        {
            var result = new PivotOptions16Model();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "showExpandCollapseFieldButtons") {
                    result.ShowExpandCollapseFieldButtons = ReadBooleanValue(reader).Value;
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads dispNaAsBlank into DisplayNaAsBlank. A missing child keeps the default of a new
        /// DataDisplayOptionsModel.
        /// </summary>
        public static DataDisplayOptionsModel ReadPivotDisplayOptions(XmlReader reader)
        {
            var result = new DataDisplayOptionsModel();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "dispNaAsBlank") {
                    result.DisplayNaAsBlank = ReadBooleanValue(reader).Value;
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Unlike the child-only readers above, this one reads attributes before children. It
        /// records macro and fPublished, returns the cursor to the element, and then walks
        /// nvGraphicFramePr and xfrm children.
        /// </summary>
        public static GraphicFrame ReadGraphicFrameChart(XmlReader reader)
        {
            var result = new GraphicFrame();
            // Attributes are still read when the element is self-closing but has some. Only a bare
            // self-closing element returns here.
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            // Visits each attribute once in document order. Names not in the switch are skipped
            // without error.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                case "macro":
                    result.d = reader.ReadContentAsString();
                    break;
                case "fPublished":
                    // ReadContentAsBoolean parses the attribute text by XML Schema rules. For
                    // example, fPublished="1" gives true, and text outside true, false, 1 and 0
                    // throws FormatException.
                    result.f = reader.ReadContentAsBoolean();
                    break;
                }
            }
            // Needed before the checks below, because on an attribute node IsEmptyElement is false
            // and Depth is one deeper than the element's. Skipping it would treat a self-closing
            // frame as having children.
            reader.MoveToElement();
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "nvGraphicFramePr":
                        result.a = ReadNonVisualGraphicFrame(reader);
                        break;
                    case "xfrm":
                        result.b = ReadTransform2D(reader);
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads the two non-visual parts of a graphic frame, drawing properties into c and frame
        /// properties into d. Each is consumed by its own reader.
        /// </summary>
        public static GraphicFrameNonVisualData ReadNonVisualGraphicFrame(XmlReader reader)
        {
            var result = new GraphicFrameNonVisualData();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "cNvPr":
                        result.c = ReadDrawingProperties(reader);
                        break;
                    case "cNvGraphicFramePr":
                        result.d = ReadGraphicFrameProperties(reader);
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads x and y text children as doubles. For example, with x holding 1.5 and y holding 2,
        /// the first content read stores 1.5 in c and lands on y with the flag set. The second
        /// stores 2 in d and lands on this element's closing node, where the depth check ends the
        /// loop. Without the flag, Read would move from y's start tag into its text and y would
        /// never be matched.
        /// </summary>
        public static Point2D ReadPoint2D(XmlReader reader)
        {
            var result = new Point2D();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "x":
                        // Parsing is culture-invariant XML Schema double parsing; non-numeric text
                        // throws FormatException.
                        result.c = reader.ReadElementContentAsDouble();
                        readValueAtEnd = true;
                        break;
                    case "y":
                        result.d = reader.ReadElementContentAsDouble();
                        readValueAtEnd = true;
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads an anchor sized relative to the chart. The from and to children give its two
        /// corner points, and at most one of each shape kind is kept, with later duplicates
        /// replacing earlier ones.
        /// </summary>
        public static RelativeAnchor ReadRelativeAnchor(XmlReader reader)
        {
            var result = new RelativeAnchor();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "from":
                        result.c = ReadPoint2D(reader);
                        break;
                    case "to":
                        result.d = ReadPoint2D(reader);
                        break;
                    // The shape and the graphic frame are assigned through a cast to
                    // Drawing.OOModels.DrawingAnchor. The member written is therefore the one that
                    // type declares, not any same-named member RelativeAnchor might add.
                    case "sp":
                        ((Drawing.OOModels.DrawingAnchor)result).a = ReadShape2(reader);
                        break;
                    case "grpSp":
                        result.b = ReadGroupShape(reader);
                        break;
                    case "graphicFrame":
                        ((Drawing.OOModels.DrawingAnchor)result).c = ReadGraphicFrame(reader);
                        break;
                    case "cxnSp":
                        result.e = ReadConnector(reader);
                        break;
                    case "pic":
                        result.v = ReadPicture(reader);
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads an anchor given by a start point and an extent rather than two corners. Its shape
        /// children are handled as in ReadRelativeAnchor.
        /// </summary>
        public static AbsoluteAnchor ReadAbsoluteAnchor(XmlReader reader)
        {
            var result = new AbsoluteAnchor();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "from":
                        result.b = ReadPoint2D(reader);
                        break;
                    case "ext":
                        result.d = ReadSizeExtent(reader);
                        break;
                    // Here sp and grpSp go through the DrawingAnchor cast, so their members
                    // resolve on that type. graphicFrame is assigned on AbsoluteAnchor directly.
                    case "sp":
                        ((Drawing.OOModels.DrawingAnchor)result).a = ReadShape2(reader);
                        break;
                    case "grpSp":
                        ((Drawing.OOModels.DrawingAnchor)result).b = ReadGroupShape(reader);
                        break;
                    case "graphicFrame":
                        result.c = ReadGraphicFrame(reader);
                        break;
                    case "cxnSp":
                        result.e = ReadConnector(reader);
                        break;
                    case "pic":
                        result.v = ReadPicture(reader);
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Sorts anchors into two lists by kind, relative anchors into c and absolute ones into d.
        /// Order within each list follows the document, but the interleaving between the two kinds
        /// is not recorded.
        /// </summary>
        public static UserShapeList ReadDrawingAnchors(XmlReader reader)
        {
            var result = new UserShapeList();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "relSizeAnchor":
                        result.c.Add(ReadRelativeAnchor(reader));
                        break;
                    case "absSizeAnchor":
                        result.d.Add(ReadAbsoluteAnchor(reader));
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Collects color transform children into one list per transform kind. For example,
        /// children tint, shade, tint give TintSequence two entries and ShadeSequence one. The
        /// relative order across kinds is not kept, and any other element name is passed over.
        /// </summary>
        public static ColorVariation ReadColorTransforms(XmlReader reader)
        {
            var result = new ColorVariation();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "tint":
                        result.TintSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "shade":
                        result.ShadeSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "comp":
                        result.CompSequence.Add(ReadComposeTransform(reader));
                        break;
                    case "inv":
                        result.InvSequence.Add(ReadInverseTransform(reader));
                        break;
                    case "gray":
                        result.GraySequence.Add(ReadGrayscaleTransform(reader));
                        break;
                    case "alpha":
                        result.AlphaSequence.Add(ReadFactorTransform(reader));
                        break;
                    case "alphaMod":
                        result.AlphaModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "alphaOff":
                        result.AlphaOffSequence.Add(ReadOffsetTransform(reader));
                        break;
                    case "hue":
                        result.HueSequence.Add(ReadHueValue(reader));
                        break;
                    case "hueMod":
                        result.HueModSequence.Add(ReadModulateTransform(reader));
                        break;
                    case "hueOff":
                        result.HueOffSequence.Add(ReadHueOffsetValue(reader));
                        break;
                    case "sat":
                        result.SatSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satMod":
                        result.SatModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "satOff":
                        result.SatOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lum":
                        result.LumSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumMod":
                        result.LumModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "lumOff":
                        result.LumOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "red":
                        result.RedSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redMod":
                        result.RedModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "redOff":
                        result.RedOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "green":
                        result.GreenSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenMod":
                        result.GreenModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "greenOff":
                        result.GreenOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blue":
                        result.BlueSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueMod":
                        result.BlueModSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "blueOff":
                        result.BlueOffSequence.Add(ReadPercentageTransform(reader));
                        break;
                    case "gamma":
                        result.GammaSequence.Add(ReadGammaTransform(reader));
                        break;
                    case "invGamma":
                        result.InvGammaSequence.Add(ReadCustomColorTransform(reader));
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a color set. It takes the numeric id attribute, then appends each color child to
        /// the list for its kind, each variation to r, and the extension list to s, where a later
        /// one replaces an earlier one.
        /// </summary>
        public static ColorSet ReadColorSet(XmlReader reader)
        {
            var result = new ColorSet();
            if (reader.IsEmptyElement && !reader.HasAttributes) { return result; }
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                case "meth":
                    // The meth attribute is matched so it is recognized, but its value is not
                    // stored.
                    break;
                case "id":
                    // uint.Parse uses the current culture. For example, "12" gives 12, "-1" or a
                    // value above 4294967295 throws OverflowException, and non-digit text throws
                    // FormatException.
                    result.u = uint.Parse(reader.ReadContentAsString());
                    break;
                }
            }
            reader.MoveToElement();
            // Checked only after MoveToElement, because on an attribute node IsEmptyElement would
            // report false.
            if (reader.IsEmptyElement) { return result; }
            var depth = reader.Depth;
            bool readValueAtEnd = false;
            while (readValueAtEnd || reader.Read())
            {
                readValueAtEnd = false;
                if (reader.Depth <= depth) { break; }
                if (reader.NodeType == XmlNodeType.Element) {
                    switch (reader.LocalName)
                    {
                    case "scrgbClr":
                        result.l.Add(ReadRgbColor(reader));
                        break;
                    case "srgbClr":
                        result.m.Add(ReadExtendedColor(reader));
                        break;
                    case "hslClr":
                        result.n.Add(ReadHslColor(reader));
                        break;
                    case "sysClr":
                        result.o.Add(ReadSystemColor(reader));
                        break;
                    case "schemeClr":
                        result.p.Add(ReadPresetColor(reader));
                        break;
                    case "prstClr":
                        result.q.Add(ReadColorTransform2(reader));
                        break;
                    case "variation":
                        // Each variation child becomes a full ColorVariation read by
                        // ReadColorTransforms. It returns on the variation's closing node, so
                        // following color children are still reached.
                        result.r.Add(ReadColorTransforms(reader));
                        break;
                    case "extLst":
                        result.s = ReadExtensionList(reader);
                        break;
                    }
                }
                if (reader.Depth <= depth) { break; }
            }
            reader.MoveToElement();
            return result;
        }
    }
}
