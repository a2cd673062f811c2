/*
 * Turns chart series XML into model objects, with one static reader per element kind, all sharing
 * one forward-only XmlReader. Series readers such as ReadLineSeries or ReadBubbleSeries walk the
 * children of a series element. They hand each recognised child to a narrower reader (marker, data
 * point, trendline, error bars), which in turn calls the single-value readers that parse a val
 * attribute. Each method expects the reader on the start tag of its element. It returns with the
 * reader still on that element (attribute readers, or any empty element) or normally on its
 * closing tag (readers with children), so the calling loop can resume with Read(). Nothing is kept
 * between calls; the reader's position is the only shared state.
 */
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    using System;
    using Drawing.OOModels;
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Builds a MarkerSymbolElement from the val attribute of the current element. Only
        /// attributes are looked at, and the reader is never advanced to another node, so the
        /// caller's loop continues from this same start tag.
        /// </summary>
        public static MarkerSymbolElement ReadMarkerSymbol(XmlReader reader)
        {
            // Created before any check, so the caller always gets a non-null object back; an empty
            // element with no attributes yields this fresh instance with nothing assigned.
            MarkerSymbolElement result = new MarkerSymbolElement();
            // The test only skips the work for an empty element that also has no attributes. An
            // empty element carrying val still passes, because HasAttributes is true.
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                // MoveToNextAttribute places the reader on each attribute in turn and returns
                // false after the last one, which ends the loop; attributes with other names are
                // passed over.
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        // Enum.Parse matches the text against the ChartSymbol member names
                        // exactly, case included, and throws ArgumentException when none matches.
                        // A string of digits is also accepted and cast to the enum, even if no
                        // member has that number. Nothing here catches the exception, so it ends
                        // the whole chart read.
                        result.b = (ChartSymbol)Enum.Parse(typeof(ChartSymbol), reader.ReadContentAsString());
                    }
                }
                // Puts the reader back from the last attribute onto the element node it was handed
                // on, which is where the caller's loop expects it before calling Read().
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Builds a MarkerSizeElement from the val attribute with the same attribute-only pattern
        /// as ReadMarkerSymbol; nothing below the element is consumed.
        /// </summary>
        public static MarkerSizeElement ReadMarkerSize(XmlReader reader)
        {
            MarkerSizeElement result = new MarkerSizeElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        // byte.Parse limits the size to 0 through 255: val="7" gives 7, val="300"
                        // or "-1" throws OverflowException, and a non-numeric value throws
                        // FormatException, none of which is caught here.
                        result.b = byte.Parse(reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a marker element's children into a MarkerElement, with symbol, size, shape
        /// properties and extension list each filled by its own reader. It is the first of the
        /// readers here that walk child elements, and they all use the same depth-bounded loop.
        /// </summary>
        public static MarkerElement ReadMarker(XmlReader reader)
        {
            MarkerElement result = new MarkerElement();
            // Entered for any element that is non-empty or has attributes, but the inner test
            // means attributes on the marker element itself are never read. An empty marker
            // therefore yields an unset result.
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                // Only a non-empty element has children and an end tag to walk to. Calling Read()
                // on an empty element would move to its following sibling, and the loop would
                // break there with the reader already past the element, so the caller's next
                // Read() would skip that sibling.
                if (!reader.IsEmptyElement)
                {
                    // Depth of the marker's own start tag. For example, if it is 5, its children
                    // are at 6 and its closing tag is reported at 5 again; reaching that closing
                    // tag is what ends the loop.
                    int depth = reader.Depth;
                    // skipRead is set only by a child reader that has already moved the reader
                    // onto the next node. The loop then examines that node instead of reading past
                    // it. No case in this method sets it.
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        // A depth at or below the marker's own means the reader has reached the
                        // marker's closing tag, or left it, so every child has been seen.
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        // Only start tags are dispatched; text, whitespace, comments and
                        // children's closing tags pass through the iteration untouched. Matching
                        // uses LocalName, so the namespace prefix plays no part.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Each case hands over the reader positioned on the child's start tag.
                            // Names with no case fall through, and the loop then goes on reading
                            // node by node. A repeated child name overwrites its field, so the
                            // last one wins.
                            switch (reader.LocalName)
                            {
                                case "symbol":
                                    result.e = ReadMarkerSymbol(reader);
                                    break;
                                case "size":
                                    result.f = ReadMarkerSize(reader);
                                    break;
                                case "spPr":
                                    result.g = ReadShapeProperties(reader);
                                    break;
                                case "extLst":
                                    result.h = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        // Checked again after dispatch because a child reader may already have
                        // moved the reader onto the marker's closing tag. Breaking here keeps the
                        // next Read() from stepping past the marker into its sibling.
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                // MoveToElement moves only when the reader sits on an attribute. After the loop it
                // is on a closing tag or element, so it stays put and the caller resumes from
                // there.
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Collects one data point element's children into a DataPointElement: idx,
        /// invertIfNegative, marker, bubble3D, explosion, spPr, pictureOptions and extLst. It uses
        /// the same depth-bounded loop as ReadMarker.
        /// </summary>
        public static DataPointElement ReadDataPoint(XmlReader reader)
        {
            DataPointElement result = new DataPointElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    result.i = ReadUnsignedIntValue(reader);
                                    break;
                                case "invertIfNegative":
                                    result.j = ReadBooleanValue(reader);
                                    break;
                                // The nested marker is read by ReadMarker, which walks the
                                // marker's own children and normally returns on the marker's
                                // closing tag, one level deeper than this loop's depth, so the
                                // loop carries on with the next data point child.
                                case "marker":
                                    result.k = ReadMarker(reader);
                                    break;
                                case "bubble3D":
                                    result.l = ReadBooleanValue(reader);
                                    break;
                                // explosion goes through ReadUnsignedIntValue, the same reader
                                // used for idx, into its own field.
                                case "explosion":
                                    result.m = ReadUnsignedIntValue(reader);
                                    break;
                                case "spPr":
                                    result.n = ReadShapeProperties(reader);
                                    break;
                                // Picture options are read per point here, separately from the
                                // series-level pictureOptions that the bar and picture series
                                // readers accept.
                                case "pictureOptions":
                                    result.o = ReadPictureOptions(reader);
                                    break;
                                case "extLst":
                                    result.p = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Parses the val attribute of a trendline type element into TrendlineType2, attribute-only
        /// like ReadMarkerSymbol, leaving the reader on the element.
        /// </summary>
        public static TrendlineTypeElement ReadTrendlineType(XmlReader reader)
        {
            TrendlineTypeElement result = new TrendlineTypeElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        // An unrecognised name makes Enum.Parse throw ArgumentException, so a
                        // trendline with an unexpected type fails the read instead of taking a
                        // default.
                        result.c = (TrendlineType2)Enum.Parse(typeof(TrendlineType2), reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads the val attribute of a trendline order element as a byte, leaving the reader on
        /// the element.
        /// </summary>
        public static TrendlineOrderElement ReadTrendlineOrder(XmlReader reader)
        {
            TrendlineOrderElement result = new TrendlineOrderElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        // val="2" yields 2; any value outside 0 through 255, such as 256, throws
                        // OverflowException.
                        result.b = byte.Parse(reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads the val attribute of a trendline period element as a byte, in the same way as
        /// ReadTrendlineOrder, but stores it in the result's c member.
        /// </summary>
        public static TrendlinePeriodElement ReadTrendlinePeriod(XmlReader reader)
        {
            TrendlinePeriodElement result = new TrendlinePeriodElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        // There is no check beyond the byte limits, so val="0" is stored as 0.
                        result.c = byte.Parse(reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a trendline label's layout, tx, numFmt, spPr, txPr and extLst children into a
        /// TrendlineLabelElement with the shared depth-bounded loop.
        /// </summary>
        public static TrendlineLabelElement ReadTrendlineLabel(XmlReader reader)
        {
            TrendlineLabelElement result = new TrendlineLabelElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "layout":
                                    result.g = ReadChartLayout(reader);
                                    break;
                                // The tx child is read with ReadSeriesText here, whereas every
                                // series reader below reads its tx child with ReadSeriesText2.
                                case "tx":
                                    result.h = ReadSeriesText(reader);
                                    break;
                                case "numFmt":
                                    result.i = ReadNumberFormat(reader);
                                    break;
                                case "spPr":
                                    result.j = ReadShapeProperties(reader);
                                    break;
                                case "txPr":
                                    result.k = ReadTextBody(reader);
                                    break;
                                case "extLst":
                                    result.l = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a trendline element into a TrendlineElement. It is the only reader in this group
        /// that consumes a child with ReadElementContentAsString, which is why the skipRead flag
        /// matters here.
        /// </summary>
        public static TrendlineElement ReadTrendline(XmlReader reader)
        {
            TrendlineElement result = new TrendlineElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    // When skipRead is true, the || short-circuits and Read() is not called, so
                    // the node already under the reader is examined first.
                    while (skipRead || reader.Read())
                    {
                        // Cleared at once so that the flag covers a single pass; the next pass
                        // reads normally unless another name element sets it again.
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "name":
                                    // ReadElementContentAsString returns the element's text and
                                    // leaves the reader on the node after the closing name tag.
                                    // For <name>Linear</name> directly followed by <spPr>, it
                                    // returns Linear and the reader ends up on the spPr start tag.
                                    result.m = reader.ReadElementContentAsString();
                                    // Without this flag, the loop's Read() would step past that
                                    // node; if it were the next child's start tag, that child
                                    // would never be dispatched.
                                    skipRead = true;
                                    break;
                                case "spPr":
                                    result.n = ReadShapeProperties(reader);
                                    break;
                                // trendlineType, order and period use the attribute readers above,
                                // each of which comes back on the child's start tag, so the next
                                // Read() proceeds normally.
                                case "trendlineType":
                                    result.o = ReadTrendlineType(reader);
                                    break;
                                case "order":
                                    result.p = ReadTrendlineOrder(reader);
                                    break;
                                case "period":
                                    result.q = ReadTrendlinePeriod(reader);
                                    break;
                                // forward, backward and intercept are each a single double read by
                                // ReadDoubleValue into its own member.
                                case "forward":
                                    result.r = ReadDoubleValue(reader);
                                    break;
                                case "backward":
                                    result.s = ReadDoubleValue(reader);
                                    break;
                                case "intercept":
                                    result.t = ReadDoubleValue(reader);
                                    break;
                                // dispRSqr and dispEq are two independent booleans; when one is
                                // absent, its member keeps the value it had after construction.
                                case "dispRSqr":
                                    result.u = ReadBooleanValue(reader);
                                    break;
                                case "dispEq":
                                    result.v = ReadBooleanValue(reader);
                                    break;
                                // ReadTrendlineLabel normally returns on the label's closing tag,
                                // which is still deeper than this loop's depth, so further
                                // trendline children are still read.
                                case "trendlineLbl":
                                    result.w = ReadTrendlineLabel(reader);
                                    break;
                                case "extLst":
                                    result.x = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        // If name was the last child, ReadElementContentAsString has already left
                        // the reader on the trendline's closing tag. This check ends the loop
                        // there, so the caller finds the reader on that closing tag.
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Parses the val attribute of an error direction element into ErrorDirection,
        /// attribute-only like ReadMarkerSymbol; an unmatched name throws from Enum.Parse.
        /// </summary>
        public static ErrorDirectionElement ReadErrorDirection(XmlReader reader)
        {
            ErrorDirectionElement result = new ErrorDirectionElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        result.b = (ErrorDirection)Enum.Parse(typeof(ErrorDirection), reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Parses the val attribute of an error bar type element into ErrorBarType2, with the same
        /// attribute-only pattern and the same exception on an unknown name.
        /// </summary>
        public static ErrorBarTypeElement ReadErrorBarType(XmlReader reader)
        {
            ErrorBarTypeElement result = new ErrorBarTypeElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        result.b = (ErrorBarType2)Enum.Parse(typeof(ErrorBarType2), reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Parses the val attribute of an error value type element into ErrorValueType, with the
        /// same attribute-only pattern and the same exception on an unknown name.
        /// </summary>
        public static ErrorValueTypeElement ReadErrorValueType(XmlReader reader)
        {
            ErrorValueTypeElement result = new ErrorValueTypeElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        result.b = (ErrorValueType)Enum.Parse(typeof(ErrorValueType), reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads an error bars element into an ErrorBarsElement, covering direction, bar type,
        /// value type, end-cap flag, plus and minus sources, a fixed value, shape properties and
        /// extension list.
        /// </summary>
        public static ErrorBarsElement ReadErrorBars(XmlReader reader)
        {
            ErrorBarsElement result = new ErrorBarsElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // errDir, errBarType and errValType are attribute-only children,
                                // so each reader returns on the child's start tag and the next
                                // Read() moves into or past it.
                                case "errDir":
                                    result.j = ReadErrorDirection(reader);
                                    break;
                                case "errBarType":
                                    result.k = ReadErrorBarType(reader);
                                    break;
                                case "errValType":
                                    result.l = ReadErrorValueType(reader);
                                    break;
                                case "noEndCap":
                                    result.m = ReadBooleanValue(reader);
                                    break;
                                // plus and minus are both read by ReadNumberSource but kept in
                                // separate members, so each direction has its own source. Either
                                // may be absent, leaving its member unset.
                                case "plus":
                                    result.n = ReadNumberSource(reader);
                                    break;
                                case "minus":
                                    result.o = ReadNumberSource(reader);
                                    break;
                                // Here val is a single double read with ReadDoubleValue, unlike
                                // the series readers below, where a val child is read as a number
                                // source.
                                case "val":
                                    result.p = ReadDoubleValue(reader);
                                    break;
                                case "spPr":
                                    result.q = ReadShapeProperties(reader);
                                    break;
                                case "extLst":
                                    result.r = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads an up or down bar element and keeps only its shape properties; the loop passes
        /// over every other child.
        /// </summary>
        public static UpDownBar ReadUpDownBars(XmlReader reader)
        {
            UpDownBar result = new UpDownBar();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        // The name test sits in the condition instead of a switch because spPr is
                        // the only child handled; a later spPr replaces an earlier one.
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "spPr")
                        {
                            result.b = ReadShapeProperties(reader);
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads an up/down bars group into UpDownBars: gapWidth, the upBars and downBars elements,
        /// and extLst.
        /// </summary>
        public static UpDownBars ReadBarChartGroup(XmlReader reader)
        {
            UpDownBars result = new UpDownBars();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "gapWidth":
                                    // gapWidth is handed to ReadBubbleScale, so its parsing and
                                    // limits are whatever that reader applies.
                                    result.e = ReadBubbleScale(reader);
                                    break;
                                // upBars and downBars share one reader and differ only in the
                                // member they fill, f or g; a missing one leaves its member unset.
                                case "upBars":
                                    result.f = ReadUpDownBars(reader);
                                    break;
                                case "downBars":
                                    result.g = ReadUpDownBars(reader);
                                    break;
                                case "extLst":
                                    result.h = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a line chart series into a LineSeriesElement. Members common to the series readers
        /// are written through a SeriesBase cast, and the category and value sources through a
        /// CategoryData cast. Each cast selects the member declared on that type, which is needed
        /// where the plain name on the result reaches a different member, as the smooth case shows
        /// by writing result.b directly.
        /// </summary>
        public static LineSeriesElement ReadLineSeries(XmlReader reader)
        {
            LineSeriesElement result = new LineSeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // idx and order are both read as unsigned integers into
                                // SeriesBase's a and b; that b is a different member from the
                                // result.b that smooth fills below.
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                case "tx":
                                    result.c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    result.d = ReadShapeProperties(reader);
                                    break;
                                case "marker":
                                    result.e = ReadMarker(reader);
                                    break;
                                // dPt, trendline and errBars may repeat, so each one is appended
                                // to a collection in document order instead of overwriting a
                                // single member.
                                case "dPt":
                                    result.f.Add(ReadDataPoint(reader));
                                    break;
                                case "dLbls":
                                    result.g = ReadDataLabels(reader);
                                    break;
                                case "trendline":
                                    result.r.Add(ReadTrendline(reader));
                                    break;
                                case "errBars":
                                    result.s.Add(ReadErrorBars(reader));
                                    break;
                                // cat accepts any series data source through ReadSeriesDataSource,
                                // while val is read as a number source; both land on the
                                // CategoryData members.
                                case "cat":
                                    ((CategoryData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                case "val":
                                    ((CategoryData)result).b = ReadNumberSource(reader);
                                    break;
                                // smooth writes the b reached directly on LineSeriesElement, not
                                // the b that order and val set through their casts.
                                case "smooth":
                                    result.b = ReadBooleanValue(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a scatter series into a ScatterSeriesElement. The handling matches ReadLineSeries,
        /// except that the x and y values come from xVal and yVal and are stored through a
        /// ScatterData cast.
        /// </summary>
        public static ScatterSeriesElement ReadScatterSeries(XmlReader reader)
        {
            ScatterSeriesElement result = new ScatterSeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                case "tx":
                                    result.c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    result.d = ReadShapeProperties(reader);
                                    break;
                                case "marker":
                                    result.e = ReadMarker(reader);
                                    break;
                                case "dPt":
                                    result.f.Add(ReadDataPoint(reader));
                                    break;
                                case "dLbls":
                                    result.g = ReadDataLabels(reader);
                                    break;
                                case "trendline":
                                    result.r.Add(ReadTrendline(reader));
                                    break;
                                case "errBars":
                                    result.s.Add(ReadErrorBars(reader));
                                    break;
                                // xVal is read as any series data source, while yVal is read as a
                                // number source.
                                case "xVal":
                                    ((ScatterData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                case "yVal":
                                    ((ScatterData)result).b = ReadNumberSource(reader);
                                    break;
                                case "smooth":
                                    result.b = ReadBooleanValue(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a category series into a CategorySeriesElement. It handles no smooth, trendline or
        /// errBars children; those names fall through the switch.
        /// </summary>
        public static CategorySeriesElement ReadCategorySeries(XmlReader reader)
        {
            CategorySeriesElement result = new CategorySeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                case "tx":
                                    result.c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    result.d = ReadShapeProperties(reader);
                                    break;
                                case "marker":
                                    result.e = ReadMarker(reader);
                                    break;
                                case "dPt":
                                    result.f.Add(ReadDataPoint(reader));
                                    break;
                                case "dLbls":
                                    result.g = ReadDataLabels(reader);
                                    break;
                                case "cat":
                                    ((CategoryData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                // Unlike ReadLineSeries, val is stored in the b reached directly
                                // on CategorySeriesElement rather than through the CategoryData
                                // cast.
                                case "val":
                                    result.b = ReadNumberSource(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a bar series into a BarSeriesElement. Besides the members common to the series
        /// readers, it reads invertIfNegative, pictureOptions and shape, the last through
        /// ReadFlowEnumValue.
        /// </summary>
        public static BarSeriesElement ReadBarSeries(XmlReader reader)
        {
            BarSeriesElement result = new BarSeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                case "tx":
                                    result.c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    result.d = ReadShapeProperties(reader);
                                    break;
                                case "invertIfNegative":
                                    result.a = ReadBooleanValue(reader);
                                    break;
                                case "pictureOptions":
                                    result.e = ReadPictureOptions(reader);
                                    break;
                                // Here the plain result.f is where the shape case stores its
                                // value, so the data-point collection is reached through the
                                // SeriesBase cast; result.f.Add would name that other member.
                                case "dPt":
                                    ((SeriesBase)result).f.Add(ReadDataPoint(reader));
                                    break;
                                case "dLbls":
                                    result.g = ReadDataLabels(reader);
                                    break;
                                case "trendline":
                                    result.r.Add(ReadTrendline(reader));
                                    break;
                                case "errBars":
                                    result.s.Add(ReadErrorBars(reader));
                                    break;
                                case "cat":
                                    ((CategoryData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                case "val":
                                    result.b = ReadNumberSource(reader);
                                    break;
                                // shape assigns result.f, which is why the dPt case above avoids
                                // the plain name.
                                case "shape":
                                    result.f = ReadFlowEnumValue(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a picture series into a PictureSeriesElement: the common series members plus
        /// series-level picture options, data points, labels, trendlines, error bars, categories
        /// and values.
        /// </summary>
        public static PictureSeriesElement ReadPictureSeries(XmlReader reader)
        {
            PictureSeriesElement result = new PictureSeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                case "tx":
                                    result.c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    result.d = ReadShapeProperties(reader);
                                    break;
                                // Series-level pictureOptions go into result.a; per-point picture
                                // options are read inside ReadDataPoint.
                                case "pictureOptions":
                                    result.a = ReadPictureOptions(reader);
                                    break;
                                case "dPt":
                                    result.f.Add(ReadDataPoint(reader));
                                    break;
                                case "dLbls":
                                    result.g = ReadDataLabels(reader);
                                    break;
                                case "trendline":
                                    result.r.Add(ReadTrendline(reader));
                                    break;
                                case "errBars":
                                    result.s.Add(ReadErrorBars(reader));
                                    break;
                                case "cat":
                                    ((CategoryData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                case "val":
                                    result.b = ReadNumberSource(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a pie series into a PieSeriesElement: the common members plus explosion, with no
        /// trendline or errBars handling.
        /// </summary>
        public static PieSeriesElement ReadPieSeries(XmlReader reader)
        {
            PieSeriesElement result = new PieSeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                case "tx":
                                    result.c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    result.d = ReadShapeProperties(reader);
                                    break;
                                // explosion is read as an unsigned integer into result.a; a data
                                // point's own explosion is read separately in ReadDataPoint.
                                case "explosion":
                                    result.a = ReadUnsignedIntValue(reader);
                                    break;
                                case "dPt":
                                    result.f.Add(ReadDataPoint(reader));
                                    break;
                                case "dLbls":
                                    result.g = ReadDataLabels(reader);
                                    break;
                                case "cat":
                                    ((CategoryData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                case "val":
                                    result.b = ReadNumberSource(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a bubble series into a BubbleSeriesElement. Because result.b, result.c and
        /// result.d on this type receive yVal, bubbleSize and bubble3D, the text and shape
        /// properties go through the SeriesBase cast.
        /// </summary>
        public static BubbleSeriesElement ReadBubbleSeries(XmlReader reader)
        {
            BubbleSeriesElement result = new BubbleSeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                // The SeriesBase cast is needed for tx and spPr here, because the
                                // plain result.c and result.d take bubbleSize and bubble3D further
                                // down.
                                case "tx":
                                    ((SeriesBase)result).c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    ((SeriesBase)result).d = ReadShapeProperties(reader);
                                    break;
                                case "invertIfNegative":
                                    result.a = ReadBooleanValue(reader);
                                    break;
                                case "dPt":
                                    result.f.Add(ReadDataPoint(reader));
                                    break;
                                case "dLbls":
                                    result.g = ReadDataLabels(reader);
                                    break;
                                case "trendline":
                                    result.r.Add(ReadTrendline(reader));
                                    break;
                                case "errBars":
                                    result.s.Add(ReadErrorBars(reader));
                                    break;
                                case "xVal":
                                    ((ScatterData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                // yVal is stored in result.b directly, while xVal above goes
                                // through the ScatterData cast.
                                case "yVal":
                                    result.b = ReadNumberSource(reader);
                                    break;
                                // bubbleSize is read as a number source just like yVal but kept in
                                // its own member, result.c.
                                case "bubbleSize":
                                    result.c = ReadNumberSource(reader);
                                    break;
                                case "bubble3D":
                                    result.d = ReadBooleanValue(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads a radar series into a RadarSeriesElement, handling only idx, order, tx, spPr, cat,
        /// val and extLst; any other child, such as marker or dPt, falls through the switch.
        /// </summary>
        public static RadarSeriesElement ReadRadarSeries(XmlReader reader)
        {
            RadarSeriesElement result = new RadarSeriesElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "idx":
                                    ((SeriesBase)result).a = ReadUnsignedIntValue(reader);
                                    break;
                                case "order":
                                    ((SeriesBase)result).b = ReadUnsignedIntValue(reader);
                                    break;
                                case "tx":
                                    result.c = ReadSeriesText2(reader);
                                    break;
                                case "spPr":
                                    result.d = ReadShapeProperties(reader);
                                    break;
                                case "cat":
                                    ((CategoryData)result).a = ReadSeriesDataSource(reader);
                                    break;
                                case "val":
                                    result.b = ReadNumberSource(reader);
                                    break;
                                case "extLst":
                                    result.t = ReadExtensionListWithFlag(reader);
                                    break;
                            }
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Parses the val attribute of a grouping element into EnumValue2, attribute-only like
        /// ReadMarkerSymbol, leaving the reader on the element.
        /// </summary>
        public static GroupingElement ReadEnumValueElement2(XmlReader reader)
        {
            GroupingElement result = new GroupingElement();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "val")
                    {
                        // As with the other enum readers, a name that is not an EnumValue2 member
                        // makes Enum.Parse throw ArgumentException.
                        result.b = (EnumValue2)Enum.Parse(typeof(EnumValue2), reader.ReadContentAsString());
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
        /// <summary>
        /// Reads an element that holds only shape properties into a ChartLines result; the loop
        /// walks all its children but keeps only the last spPr it dispatches.
        /// </summary>
        public static ChartLines ReadSeriesFormat(XmlReader reader)
        {
            ChartLines result = new ChartLines();
            if (!reader.IsEmptyElement || reader.HasAttributes)
            {
                if (!reader.IsEmptyElement)
                {
                    int depth = reader.Depth;
                    bool skipRead = false;
                    while (skipRead || reader.Read())
                    {
                        skipRead = false;
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                        // The test checks LocalName alone, at whatever depth below the container
                        // the reader has reached, so any spPr start tag the loop meets is
                        // dispatched.
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "spPr")
                        {
                            result.c = ReadShapeProperties(reader);
                        }
                        if (reader.Depth <= depth)
                        {
                            break;
                        }
                    }
                }
                reader.MoveToElement();
            }
            return result;
        }
    }
}
