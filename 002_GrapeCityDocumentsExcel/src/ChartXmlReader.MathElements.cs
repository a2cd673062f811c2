/*
 * Reads Office Math markup inside chart XML into object models, with one static reader per element
 * kind. Each loop-based reader creates a fresh result object and fills its members from the child
 * elements it recognises. It records the depth of its start tag, advances with Read, and
 * dispatches math-namespace children by local name to a nested reader or a value reader. It stops
 * once the depth falls back to its start. Structured readers hand their property child to the
 * matching properties reader and most argument children to ReadMathElementWithProperties, while
 * matrix rows go to ReadOMath and every ctrlPr goes to ReadRunElement, which alone looks for rPr
 * in the drawing namespace. The readers share only the XmlReader cursor, and the loop-based ones
 * leave it on their element's last node so the caller's next Read reaches the next sibling.
 */
using GrapeCity.Documents.Excel.Drawing.math;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Builds a MathNaryOperator from the children of the element the caller is positioned on,
        /// which must be a start tag. Recognised math-namespace children are mapped by local name:
        /// lit, nor and aln go through ReadOnOffValue into Center, CenterOffset and Accent, and
        /// scr, sty and brk go through their own value readers into Script, Limit and Radical.
        /// Unrecognised elements, text and nodes from other namespaces are passed over. A repeated
        /// child overwrites the value read earlier.
        /// </summary>
        public static MathNaryOperator ReadRunProperties(XmlReader reader)
        {
            // The result starts as its constructor leaves it, and any child that is absent leaves
            // the matching member untouched.
            MathNaryOperator result = new MathNaryOperator();
            // A self-closing element has no children, so the fresh object is returned and the
            // cursor stays on that element; the caller's next Read then moves past it. Attributes
            // are not read here, which is why this test and the following one return the same
            // result.
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            // This second test catches every remaining self-closing element, including those that
            // carry attributes.
            if (reader.IsEmptyElement)
            {
                return result;
            }
            // Children sit at startDepth + 1 or deeper, and this element's own end tag comes back
            // at startDepth, which is how the loop knows it has finished. For example, with the
            // start tag at depth 4, a lit child is at depth 5 and the closing tag at depth 4 ends
            // the loop.
            int startDepth = reader.Depth;
            // skipRead is reset to false on every pass, so the while condition falls through to
            // Read and each iteration advances the cursor by one node.
            bool skipRead = false;
            // If Read returns false at the end of input, the loop stops and the partly filled
            // result is returned. On badly formed XML, Read throws XmlException, which is not
            // caught here.
            while (skipRead || reader.Read())
            {
                skipRead = false;
                // A node at or above startDepth means this element's end tag has been reached, so
                // the loop stops and leaves the cursor on that end tag for the caller.
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                // Only elements in the math namespace are dispatched. An unrecognised child is not
                // skipped as a subtree: Read walks into it, so a matching element nested inside it
                // at any depth is still dispatched as if it were a direct child.
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "lit": result.Center = ReadOnOffValue(reader); break;
                        case "nor": result.CenterOffset = ReadOnOffValue(reader); break;
                        case "scr": result.Script = ReadMathKindSix(reader); break;
                        case "sty": result.Limit = ReadMathKindSeven(reader); break;
                        case "brk": result.Radical = ReadAlignmentValue(reader); break;
                        case "aln": result.Accent = ReadOnOffValue(reader); break;
                    }
                }
                // Checked again after dispatch because a child reader may already have moved the
                // cursor onto this element's end tag, as one built on ReadElementContentAsString
                // does when it steps past its own end tag. Without this test, the next Read would
                // go beyond that end tag and the loop would stop on the following node. The caller
                // would then be one node too far along and could miss a sibling.
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            // Moves the cursor back to the owning element only if it sits on an attribute. On the
            // end tag left by the loop it does nothing, so the caller resumes from this element's
            // last node.
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads the element's text content into a MathTextHolder. ReadElementContentAsString
        /// returns an empty string for a self-closing element and throws XmlException if the
        /// element holds child elements. It leaves the cursor on the node after the end tag, unlike
        /// the loop-based readers, which stop on their own end tag.
        /// </summary>
        public static MathTextHolder ReadTextElement(XmlReader reader)
        {
            return new MathTextHolder
            {
                Text = reader.ReadElementContentAsString()
            };
        }
        /// <summary>
        /// Reads a ctrlPr wrapper into a FillFormat, keeping only its rPr child, which goes through
        /// ReadRunProperties2 into Format. Every ctrlPr in this file is routed here. Depending on
        /// the caller, the result lands in ControlProperties, Fill or Highlight.
        /// </summary>
        public static FillFormat ReadRunElement(XmlReader reader)
        {
            FillFormat result = new FillFormat();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                // Unlike the other readers here, rPr must be in the drawing namespace given by
                // DrawingPartWriter.ANamespaceUri. Any math-namespace child, rPr included, is
                // walked through but not stored.
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == DrawingPartWriter.ANamespaceUri)
                {
                    if (reader.LocalName == "rPr")
                    {
                        // When several rPr elements appear, only the last one's result is kept in
                        // Format.
                        result.Format = ReadRunProperties2(reader);
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads an accent: the accPr child becomes Properties and the e child becomes Base. Base
        /// holds a single value, so a repeated e replaces the earlier argument instead of being
        /// collected, unlike ReadDelimiter, which keeps every e.
        /// </summary>
        public static AccentElement ReadAccent(XmlReader reader)
        {
            AccentElement result = new AccentElement();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                // Local names are compared only after the namespace test, so an accPr or e from
                // another namespace is passed over even though its name matches.
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "accPr":
                            result.Properties = ReadAccentProperties(reader);
                            break;
                        case "e":
                            result.Base = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads accPr: chr goes through ReadTextRun into Character, and ctrlPr goes through
        /// ReadRunElement into ControlProperties. A missing chr leaves Character as the constructor
        /// set it; no default accent character is supplied here.
        /// </summary>
        public static AccentProperties ReadAccentProperties(XmlReader reader)
        {
            AccentProperties result = new AccentProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "chr":
                            result.Character = ReadTextRun(reader);
                            break;
                        case "ctrlPr":
                            result.ControlProperties = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a bar: barPr into Properties and the single e argument into Base. The order of
        /// barPr and e in the markup does not matter, because each local name is matched
        /// independently on every pass.
        /// </summary>
        public static BarElement ReadBar(XmlReader reader)
        {
            BarElement result = new BarElement();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "barPr":
                            result.Properties = ReadBarProperties(reader);
                            break;
                        case "e":
                            result.Base = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads barPr: pos goes through ReadMathKindOne into Position, and ctrlPr goes into
        /// ControlProperties. ReadGroupCharacterProperties uses the same value reader for its pos
        /// and vertJc children.
        /// </summary>
        public static BarProperties ReadBarProperties(XmlReader reader)
        {
            BarProperties result = new BarProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "pos":
                            result.Position = ReadMathKindOne(reader);
                            break;
                        case "ctrlPr":
                            result.ControlProperties = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a box into a BoxElement, handing boxPr to ReadBoxProperties and e to
        /// ReadMathElementWithProperties. A self-closing box returns with neither Properties nor
        /// Base assigned.
        /// </summary>
        public static BoxElement ReadBox(XmlReader reader)
        {
            BoxElement result = new BoxElement();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "boxPr":
                            result.Properties = ReadBoxProperties(reader);
                            break;
                        case "e":
                            result.Base = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads boxPr into a ShapeGeometry. opEmu, noBreak, diff and aln go through ReadOnOffValue
        /// into Anchor, Position, Size and Offset. brk goes through ReadAlignmentValue into
        /// Rotation, and ctrlPr fills Fill. brk and aln use the same two value readers as in
        /// ReadRunProperties.
        /// </summary>
        public static ShapeGeometry ReadBoxProperties(XmlReader reader)
        {
            ShapeGeometry result = new ShapeGeometry();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "opEmu":
                            result.Anchor = ReadOnOffValue(reader);
                            break;
                        case "noBreak":
                            result.Position = ReadOnOffValue(reader);
                            break;
                        case "diff":
                            result.Size = ReadOnOffValue(reader);
                            break;
                        case "brk":
                            result.Rotation = ReadAlignmentValue(reader);
                            break;
                        case "aln":
                            result.Offset = ReadOnOffValue(reader);
                            break;
                        case "ctrlPr":
                            result.Fill = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads borderBox into a BorderBoxElement, with borderBoxPr stored in Properties and the e
        /// argument in Base.
        /// </summary>
        public static BorderBoxElement ReadBorderBox(XmlReader reader)
        {
            BorderBoxElement result = new BorderBoxElement();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                // From here on, several readers match the math namespace against the literal URI
                // rather than the MathNamespace constant. The == test is ordinal string equality,
                // so the two must stay character-for-character equal, or math children would be
                // matched by some readers and ignored by others.
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        case "borderBoxPr":
                            result.Properties = ReadBorderBoxProperties(reader);
                            break;
                        case "e":
                            result.Base = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads borderBoxPr: the four hide flags and four strike flags each go through
        /// ReadOnOffValue into their like-named members, and ctrlPr goes into ControlProperties.
        /// The flags are independent, so a box with only hideTop and strikeH fills just HideTop and
        /// StrikeHorizontal and leaves the other six as constructed.
        /// </summary>
        public static BorderBoxProperties ReadBorderBoxProperties(XmlReader reader)
        {
            BorderBoxProperties result = new BorderBoxProperties();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        case "hideTop":
                            result.HideTop = ReadOnOffValue(reader);
                            break;
                        case "hideBot":
                            result.HideBottom = ReadOnOffValue(reader);
                            break;
                        case "hideLeft":
                            result.HideLeft = ReadOnOffValue(reader);
                            break;
                        case "hideRight":
                            result.HideRight = ReadOnOffValue(reader);
                            break;
                        case "strikeH":
                            result.StrikeHorizontal = ReadOnOffValue(reader);
                            break;
                        case "strikeV":
                            result.StrikeVertical = ReadOnOffValue(reader);
                            break;
                        case "strikeBLTR":
                            result.StrikeBottomLeftToTopRight = ReadOnOffValue(reader);
                            break;
                        case "strikeTLBR":
                            result.StrikeTopLeftToBottomRight = ReadOnOffValue(reader);
                            break;
                        case "ctrlPr":
                            result.ControlProperties = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a delimiter. Each e child is added to Data in document order, one per delimited
        /// argument.
        /// </summary>
        public static PlotArea ReadDelimiter(XmlReader reader)
        {
            // Data is added to but never created here, so it must already exist on a new PlotArea.
            // A delimiter with no e children returns Data as the constructor left it.
            PlotArea result = new PlotArea();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        // dPr may appear before or after the arguments. Layout takes the last dPr
                        // seen, and its position does not affect the order of Data.
                        case "dPr":
                            result.Layout = ReadDelimiterProperties(reader);
                            break;
                        case "e":
                            // Example: a delimiter whose markup is dPr, e, e, e ends with three
                            // Data entries at indices 0, 1 and 2, matching the order of the e
                            // elements, and Layout holds the dPr result.
                            result.Data.Add(ReadMathElementWithProperties(reader));
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads dPr into a TextBlock. begChr, sepChr and endChr go through ReadTextRun into
        /// Caption, Subtitle and Title; grow goes through ReadOnOffValue into Font; shp goes
        /// through ReadMathKindFive into Style; ctrlPr goes into Fill. A missing character child
        /// leaves its member as constructed, and no default bracket is supplied here.
        /// </summary>
        public static TextBlock ReadDelimiterProperties(XmlReader reader)
        {
            TextBlock result = new TextBlock();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        case "begChr":
                            result.Caption = ReadTextRun(reader);
                            break;
                        case "sepChr":
                            result.Subtitle = ReadTextRun(reader);
                            break;
                        case "endChr":
                            result.Title = ReadTextRun(reader);
                            break;
                        case "grow":
                            result.Font = ReadOnOffValue(reader);
                            break;
                        case "shp":
                            result.Style = ReadMathKindFive(reader);
                            break;
                        case "ctrlPr":
                            result.Fill = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads eqArr into a SeriesCollection: eqArrPr into Primary, and each e appended to Items
        /// in document order. Items is only added to, so it must exist on a new SeriesCollection.
        /// </summary>
        public static SeriesCollection ReadEquationArray(XmlReader reader)
        {
            SeriesCollection result = new SeriesCollection();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        case "eqArrPr":
                            result.Primary = ReadEquationArrayProperties(reader);
                            break;
                        case "e":
                            // Example: an array with three rows, written as three e children,
                            // gives Items three entries, with the first row at index 0.
                            result.Items.Add(ReadMathElementWithProperties(reader));
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads eqArrPr into AxisOptions. baseJc goes through ReadMathKindThree into Color;
        /// maxDist and objDist go through ReadOnOffValue into Minimum and Maximum; rSpRule goes
        /// through ReadCountValue into Spacing; rSp goes through ReadPlainIntegerValue into Effect;
        /// ctrlPr goes into Fill. ReadMatrixProperties reads baseJc, rSpRule and rSp with the same
        /// three value readers.
        /// </summary>
        public static AxisOptions ReadEquationArrayProperties(XmlReader reader)
        {
            AxisOptions result = new AxisOptions();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        case "baseJc":
                            result.Color = ReadMathKindThree(reader);
                            break;
                        case "maxDist":
                            result.Minimum = ReadOnOffValue(reader);
                            break;
                        case "objDist":
                            result.Maximum = ReadOnOffValue(reader);
                            break;
                        case "rSpRule":
                            result.Spacing = ReadCountValue(reader);
                            break;
                        case "rSp":
                            result.Effect = ReadPlainIntegerValue(reader);
                            break;
                        case "ctrlPr":
                            result.Fill = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a fraction into a DataLabel from the math namespace: fPr into Layout, num into
        /// Leader and den into Trail. A fraction missing num or den returns with that member unset,
        /// because nothing here checks that both arguments were present.
        /// </summary>
        public static Drawing.math.DataLabel ReadFraction(XmlReader reader)
        {
            Drawing.math.DataLabel result = new Drawing.math.DataLabel();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        case "fPr":
                            result.Layout = ReadFractionProperties(reader);
                            break;
                        case "num":
                            result.Leader = ReadMathElementWithProperties(reader);
                            break;
                        case "den":
                            result.Trail = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads fPr into a Marker: type goes through ReadMathKindFour into Symbol, and ctrlPr goes
        /// into Fill. No other fraction setting is read.
        /// </summary>
        public static Marker ReadFractionProperties(XmlReader reader)
        {
            Marker result = new Marker();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == "http://schemas.openxmlformats.org/officeDocument/2006/math")
                {
                    switch (reader.LocalName)
                    {
                        case "type":
                            result.Symbol = ReadMathKindFour(reader);
                            break;
                        case "ctrlPr":
                            result.Fill = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads func into a Border: funcPr into Outline, fName into Top and e into Bottom. fName
        /// and e are both read by ReadMathElementWithProperties, so they are told apart only by
        /// local name, not by position.
        /// </summary>
        public static Border ReadFunction(XmlReader reader)
        {
            Border result = new Border();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "funcPr":
                            result.Outline = ReadFunctionProperties(reader);
                            break;
                        case "fName":
                            result.Top = ReadMathElementWithProperties(reader);
                            break;
                        case "e":
                            result.Bottom = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads funcPr into a math Outline2. ctrlPr, stored in Fill, is its only recognised child,
        /// so any other funcPr content is walked over and dropped.
        /// </summary>
        public static Drawing.math.Outline2 ReadFunctionProperties(XmlReader reader)
        {
            Drawing.math.Outline2 result = new Drawing.math.Outline2();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    if (reader.LocalName == "ctrlPr")
                    {
                        result.Fill = ReadRunElement(reader);
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads groupChr into a Trendline, with groupChrPr stored in Pattern and the single e
        /// argument in Extent. A later e replaces an earlier one.
        /// </summary>
        public static Trendline ReadGroupCharacter(XmlReader reader)
        {
            Trendline result = new Trendline();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "groupChrPr":
                            result.Pattern = ReadGroupCharacterProperties(reader);
                            break;
                        case "e":
                            result.Extent = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads groupChrPr into an ErrorBar. chr goes through ReadTextRun into Label; pos and
        /// vertJc both go through ReadMathKindOne, into Plus and Minus; ctrlPr goes into Fill. pos
        /// and vertJc are separate children, so supplying only one leaves the other member as
        /// constructed.
        /// </summary>
        public static ErrorBar ReadGroupCharacterProperties(XmlReader reader)
        {
            ErrorBar result = new ErrorBar();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "chr":
                            result.Label = ReadTextRun(reader);
                            break;
                        case "pos":
                            result.Plus = ReadMathKindOne(reader);
                            break;
                        case "vertJc":
                            result.Minus = ReadMathKindOne(reader);
                            break;
                        case "ctrlPr":
                            result.Fill = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads limLow into a Shadow: limLowPr into Glow, the e base into Offset and lim into
        /// Blur. ReadUpperLimit stores its e and lim in members with the same names on Reflection.
        /// </summary>
        public static Shadow ReadLowerLimit(XmlReader reader)
        {
            Shadow result = new Shadow();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "limLowPr":
                            result.Glow = ReadLowerLimitProperties(reader);
                            break;
                        case "e":
                            result.Offset = ReadMathElementWithProperties(reader);
                            break;
                        case "lim":
                            result.Blur = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads limLowPr into a Glow, using the same single ctrlPr-to-Fill mapping as
        /// ReadFunctionProperties.
        /// </summary>
        public static Glow ReadLowerLimitProperties(XmlReader reader)
        {
            Glow result = new Glow();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    if (reader.LocalName == "ctrlPr")
                    {
                        result.Fill = ReadRunElement(reader);
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads limUpp into a Reflection: limUppPr into SoftEdge, e into Offset and lim into Blur.
        /// It matches ReadLowerLimit apart from the property child and the result type.
        /// </summary>
        public static Reflection ReadUpperLimit(XmlReader reader)
        {
            Reflection result = new Reflection();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "limUppPr":
                            result.SoftEdge = ReadUpperLimitProperties(reader);
                            break;
                        case "e":
                            result.Offset = ReadMathElementWithProperties(reader);
                            break;
                        case "lim":
                            result.Blur = ReadMathElementWithProperties(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads limUppPr into a SoftEdge. Like the lower-limit reader, it keeps only ctrlPr, read
        /// through ReadRunElement, in Fill.
        /// </summary>
        public static SoftEdge ReadUpperLimitProperties(XmlReader reader)
        {
            SoftEdge result = new SoftEdge();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    if (reader.LocalName == "ctrlPr")
                    {
                        result.Fill = ReadRunElement(reader);
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads a matrix into a Paragraph: mPr into Format, and each mr row appended to Runs
        /// through ReadOMath rather than ReadMathElementWithProperties. Runs is only added to, so
        /// it must exist on a new Paragraph. Example: a matrix with two mr rows gives Runs two
        /// entries, with the first row at index 0.
        /// </summary>
        public static Paragraph ReadMatrix(XmlReader reader)
        {
            Paragraph result = new Paragraph();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "mPr":
                            result.Format = ReadMatrixProperties(reader);
                            break;
                        case "mr":
                            result.Runs.Add(ReadOMath(reader));
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads mPr into a math TextRun with nine recognised children. baseJc goes to Font and
        /// plcHide to Color. rSpRule and cGpRule go through ReadCountValue into Shadow and Glow,
        /// and rSp, cSp and cGp go through ReadPlainIntegerValue into Outline, Fill and Effect. mcs
        /// goes through ReadMatrixColumns into Tabs, and ctrlPr goes into Highlight.
        /// </summary>
        public static Drawing.math.TextRun ReadMatrixProperties(XmlReader reader)
        {
            Drawing.math.TextRun result = new Drawing.math.TextRun();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "baseJc":
                            result.Font = ReadMathKindThree(reader);
                            break;
                        case "plcHide":
                            result.Color = ReadOnOffValue(reader);
                            break;
                        case "rSpRule":
                            result.Shadow = ReadCountValue(reader);
                            break;
                        case "cGpRule":
                            result.Glow = ReadCountValue(reader);
                            break;
                        case "rSp":
                            result.Outline = ReadPlainIntegerValue(reader);
                            break;
                        case "cSp":
                            result.Fill = ReadPlainIntegerValue(reader);
                            break;
                        case "cGp":
                            result.Effect = ReadPlainIntegerValue(reader);
                            break;
                        // mcs is read as a nested list, so column settings end up as TabList
                        // entries in Tabs rather than as flat members of this result.
                        case "mcs":
                            result.Tabs = ReadMatrixColumns(reader);
                            break;
                        case "ctrlPr":
                            result.Highlight = ReadRunElement(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads mcs into a TabList, appending one entry per mc child in document order. The Tabs
        /// collection is only added to, never created or cleared, so an mcs with no mc children
        /// returns the list as constructed.
        /// </summary>
        public static TabList ReadMatrixColumns(XmlReader reader)
        {
            TabList result = new TabList();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    if (reader.LocalName == "mc")
                    {
                        // Each mc is read as a whole by ReadMatrixColumn, which returns on the mc
                        // end tag, so the next Read here moves on to the following mc.
                        result.Tabs.Add(ReadMatrixColumn(reader));
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads one mc into a Connector, taking Bounds from its mcPr child. An mc without mcPr
        /// returns with Bounds as constructed.
        /// </summary>
        public static Connector ReadMatrixColumn(XmlReader reader)
        {
            Connector result = new Connector();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    if (reader.LocalName == "mcPr")
                    {
                        result.Bounds = ReadMatrixColumnProperties(reader);
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
        /// <summary>
        /// Reads mcPr into Bounds: count goes through ReadIntegerValue into Scale, and mcJc goes
        /// through ReadMathKindTwo into Transform. The count is stored as read and is not used to
        /// expand one mc into several columns. Example: two mc entries with counts 3 and 1 still
        /// give Tabs two entries, not four.
        /// </summary>
        public static Bounds ReadMatrixColumnProperties(XmlReader reader)
        {
            Bounds result = new Bounds();
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            int startDepth = reader.Depth;
            bool skipRead = false;
            while (skipRead || reader.Read())
            {
                skipRead = false;
                if (reader.Depth <= startDepth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI == MathNamespace)
                {
                    switch (reader.LocalName)
                    {
                        case "count":
                            result.Scale = ReadIntegerValue(reader);
                            break;
                        case "mcJc":
                            result.Transform = ReadMathKindTwo(reader);
                            break;
                    }
                }
                if (reader.Depth <= startDepth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }
    }
}
