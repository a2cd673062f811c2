/*
 * Reads Office Math markup and DrawingML text-body settings from an XmlReader into the library's
 * drawing model objects. Each element reader starts with the reader on its start tag and creates a
 * fresh result. It then walks the element's descendants until the depth falls back to the start
 * depth, passes each recognised child to another reader in this set, and returns with the reader
 * normally on the element's end tag. Value readers look only at the val attribute (or alnAt), and
 * the autofit readers at most at attributes, so they do not advance the reader; the caller's next
 * Read moves past them. Number and enum parse failures throw and are not caught here.
 */
using System;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal partial class ChartXmlReader
    {
        /// <summary>
        /// Builds a Line2 by appending every math-namespace e child to result.Items in document
        /// order. Other children are ignored. Two e children give two items, and an empty start tag
        /// gives a Line2 with nothing added.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Line2 ReadOMath(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Line2();
            // An empty element has no children to read. The branch for an empty element with
            // attributes does nothing and falls through to the next check, which returns the same
            // fresh object, so an empty element's attributes are not read.
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {
                    
                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            // The start tag's depth is the boundary. Descendants sit deeper and the matching end
            // tag sits at the same depth. For example, with the start tag at depth 3, children are
            // at 4, grandchildren at 5, and the loop stops on reaching the end tag at 3.
            var depth = reader.Depth;
            bool reread = false;
            // reread is cleared on every pass and not set in this method, so each pass calls Read
            // once. When Read returns false at end of input, the loop also ends.
            while (reread || reader.Read())
            {
                reread = false;
                // This check runs before any dispatch, so this element's own end tag is never
                // mistaken for a child.
                if (reader.Depth <= depth)
                {
                    break;
                }
                // Only start tags are dispatched. Text, whitespace, comments and children's end
                // tags fall through to the depth check.
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Elements from other namespaces are not dispatched but are not skipped
                    // either. Read still walks into them, so a math-namespace e nested inside an
                    // unrecognised element is added as well.
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        if (reader.LocalName == "e")
                        {
                            // The element reader consumes the e subtree and leaves the reader on
                            // the e end tag, one level deeper than this element. Because that is
                            // still above the boundary depth, the loop goes on to the next
                            // sibling.
                            result.Items.Add(ChartXmlReader.ReadMathElementWithProperties(reader));
                        }
                    }
                }
                // Checked again after a child reader returns, in case it left the reader at or
                // above this element's depth. The loop then ends without another Read, which could
                // otherwise move past this element's end.
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            // MoveToElement only repositions the reader when it is on an attribute. Here the
            // reader is normally already on this element's end tag, and the caller's loop
            // continues from there.
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a Group2 from an nary element: naryPr goes to Frame, sub to First, sup to Second
        /// and e to Third. Children are matched by name, not position, so their order does not
        /// matter. A repeated child overwrites the earlier value, and a missing child leaves that
        /// property as the constructor set it.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Group2 ReadNary(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Group2();
            // Any empty nary element, with or without attributes, yields the default Group2
            // through the two checks below.
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {
                    
                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            // As in ReadOMath, the loop runs until the reader is back at this depth, which is
            // normally the nary end tag.
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "naryPr":
                                {
                                    // ReadNaryProperties reads the whole naryPr subtree and
                                    // returns on the naryPr end tag, so its children are not seen
                                    // again by this loop.
                                    result.Frame = ChartXmlReader.ReadNaryProperties(reader);
                                    break;
                                }

                            case "sub":
                                {
                                    // sub, sup and e all go through the same reader. Only the
                                    // property the result is stored in tells them apart.
                                    result.First = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "sup":
                                {
                                    result.Second = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "e":
                                {
                                    result.Third = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            // Returns with the reader normally on the nary end tag, so the caller's depth check
            // sees a node deeper than its own element and keeps reading siblings.
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a Frame from naryPr. chr becomes Label, limLoc becomes Hyperlink, the grow,
        /// subHide and supHide flags become Position, Size and Anchor, and ctrlPr becomes Fill.
        /// Unlisted math-namespace children are passed over.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Frame ReadNaryProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Frame();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {
                    
                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "chr":
                                {
                                    // ReadTextRun reads only the val attribute and leaves the
                                    // reader on the chr start tag. For the usual empty chr
                                    // element, the next Read moves straight to its sibling.
                                    result.Label = ChartXmlReader.ReadTextRun(reader);
                                    break;
                                }

                            case "limLoc":
                                {
                                    // A limLoc val that does not exactly match a LimitLocation
                                    // member name makes Enum.Parse throw ArgumentException, which
                                    // aborts the whole read.
                                    result.Hyperlink = ChartXmlReader.ReadLimitLocation(reader);
                                    break;
                                }

                            case "grow":
                                {
                                    // Each flag child gets its own holder object even when val is
                                    // missing. So Position, Size or Anchor becomes non-null as
                                    // soon as the child appears, and stays unset only when the
                                    // child is absent.
                                    result.Position = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "subHide":
                                {
                                    result.Size = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "supHide":
                                {
                                    result.Anchor = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "ctrlPr":
                                {
                                    // ctrlPr is handed to ReadRunElement with the reader on its
                                    // start tag. If that call leaves the reader at or above
                                    // naryPr's depth, the check below ends this loop.
                                    result.Fill = ChartXmlReader.ReadRunElement(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathEquationPart from a phantom element: phantPr goes to Layout and e to
        /// Settings. A repeated child replaces the earlier value.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathEquationPart ReadPhantom(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathEquationPart();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {
                    
                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "phantPr":
                                {
                                    // ReadPhantomProperties consumes phantPr and returns on its
                                    // end tag.
                                    result.Layout = ChartXmlReader.ReadPhantomProperties(reader);
                                    break;
                                }

                            case "e":
                                {
                                    // The phantom body is read with the same reader used for every
                                    // math argument in this set.
                                    result.Settings = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathLayoutSettings from phantPr. The five flags show, zeroWid, zeroAsc, zeroDesc
        /// and transp become Start, Origin, UpperLimit, LowerLimit and Base, and ctrlPr becomes
        /// GridLines.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathLayoutSettings ReadPhantomProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathLayoutSettings();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "show":
                                {
                                    // Each flag is parsed independently, so any subset may appear
                                    // in any order. A flag whose element is absent leaves its
                                    // property untouched.
                                    result.Start = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "zeroWid":
                                {
                                    result.Origin = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "zeroAsc":
                                {
                                    result.UpperLimit = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "zeroDesc":
                                {
                                    result.LowerLimit = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "transp":
                                {
                                    result.Base = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "ctrlPr":
                                {
                                    // The control properties child is the only one here read by an
                                    // element reader rather than from an attribute.
                                    result.GridLines = ChartXmlReader.ReadRunElement(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathBorderSet from a radical: radPr goes to Box, deg to First and e to Second.
        /// An empty radical returns the default object with none of them set.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathBorderSet ReadRadical(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathBorderSet();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "radPr":
                                {
                                    // ReadRadicalProperties consumes radPr and returns on its end
                                    // tag.
                                    result.Box = ChartXmlReader.ReadRadicalProperties(reader);
                                    break;
                                }

                            case "deg":
                                {
                                    // deg and e are read identically. A missing deg leaves First
                                    // unset, which is distinct from an empty deg element.
                                    result.First = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "e":
                                {
                                    result.Second = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathScriptSettings from radPr: degHide becomes Start as an on/off holder, and
        /// ctrlPr becomes End.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathScriptSettings ReadRadicalProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathScriptSettings();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "degHide":
                                {
                                    // degHide's val is mapped by ReadOnOffValue without moving the
                                    // reader.
                                    result.Start = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "ctrlPr":
                                {
                                    result.End = ChartXmlReader.ReadRunElement(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathScriptGroup from a pre-sub-superscript: sPrePr goes to Spacing, sub to Sub,
        /// sup to Sup and e to SubSup. Children may appear in any order because they are matched by
        /// name.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathScriptGroup ReadPreSubSuperscript(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathScriptGroup();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "sPrePr":
                                {
                                    // ReadPreSubSuperscriptProperties consumes sPrePr and returns
                                    // on its end tag.
                                    result.Spacing = ChartXmlReader.ReadPreSubSuperscriptProperties(reader);
                                    break;
                                }

                            case "sub":
                                {
                                    result.Sub = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "sup":
                                {
                                    result.Sup = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "e":
                                {
                                    // The base e is stored in SubSup, not in a property named for
                                    // the base.
                                    result.SubSup = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Keeps only ctrlPr, read into Run. Any other math-namespace child of sPrePr is passed
        /// over.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathRunHolder ReadPreSubSuperscriptProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathRunHolder();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        // A second ctrlPr would replace Run with the later value.
                        if (reader.LocalName == "ctrlPr")
                        {
                            result.Run = ChartXmlReader.ReadRunElement(reader);
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathDelimiterGroup from a subscript: sSubPr goes to Delimiter, the base e to
        /// Open and sub to Close.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathDelimiterGroup ReadSubScript(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathDelimiterGroup();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "sSubPr":
                                {
                                    // ReadSubScriptProperties consumes sSubPr and returns on its
                                    // end tag.
                                    result.Delimiter = ChartXmlReader.ReadSubScriptProperties(reader);
                                    break;
                                }

                            case "e":
                                {
                                    // Open and Close hold the base and the subscript, in that
                                    // order, whatever order they appear in the markup.
                                    result.Open = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "sub":
                                {
                                    result.Close = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Keeps only ctrlPr from sSubPr, stored in Separator. An empty sSubPr gives a holder with
        /// Separator unset.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathSeparatorHolder ReadSubScriptProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathSeparatorHolder();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        if (reader.LocalName == "ctrlPr")
                        {
                            result.Separator = ChartXmlReader.ReadRunElement(reader);
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathMatrixGroup from a sub-superscript: sSubSupPr goes to Matrix, e to Row, sub
        /// to Column and sup to Gap.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathMatrixGroup ReadSubSuperscript(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathMatrixGroup();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "sSubSupPr":
                                {
                                    // Calls ReadSubSuperscriptProperties in this class, which
                                    // consumes sSubSupPr and returns on its end tag.
                                    result.Matrix = ReadSubSuperscriptProperties(reader);
                                    break;
                                }

                            case "e":
                                {
                                    result.Row = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "sub":
                                {
                                    result.Column = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            // The superscript is stored in Gap. A missing sup leaves Gap unset
                            // while the other parts are still read.
                            case "sup":
                                {
                                    result.Gap = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathMatrixRowSettings from sSubSupPr: the alnScr flag becomes RowProperties, and
        /// ctrlPr becomes ColumnProperties.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathMatrixRowSettings ReadSubSuperscriptProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathMatrixRowSettings();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "alnScr":
                                {
                                    // alnScr is read from its val attribute only, so an alnScr
                                    // with no val gives a holder whose Element is unset.
                                    result.RowProperties = ChartXmlReader.ReadOnOffValue(reader);
                                    break;
                                }

                            case "ctrlPr":
                                {
                                    result.ColumnProperties = ChartXmlReader.ReadRunElement(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Fills a MathFractionGroup from a superscript: sSupPr goes to Bar, the base e to
        /// Numerator and sup to Denominator.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathFractionGroup ReadSuperScript(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathFractionGroup();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        switch (reader.LocalName)
                        {
                            case "sSupPr":
                                {
                                    // ReadSuperScriptProperties consumes sSupPr and returns on its
                                    // end tag.
                                    result.Bar = ReadSuperScriptProperties(reader);
                                    break;
                                }

                            case "e":
                                {
                                    // The base goes to Numerator and the superscript to
                                    // Denominator, whatever their order in the markup.
                                    result.Numerator = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }

                            case "sup":
                                {
                                    result.Denominator = ChartXmlReader.ReadMathElementWithProperties(reader);
                                    break;
                                }
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Keeps only ctrlPr from sSupPr, stored in BarRun.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathBarRunHolder ReadSuperScriptProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathBarRunHolder();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }
            if (reader.IsEmptyElement)
            {
                return result;
            }
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.NamespaceURI == MathNamespace)
                    {
                        if (reader.LocalName == "ctrlPr")
                        {
                            result.BarRun = ChartXmlReader.ReadRunElement(reader);
                        }
                    }
                }
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Wraps the val text in a Label2 without moving the reader. Text is null when neither form
        /// of val is present, and an empty val is kept as an empty string.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Label2 ReadTextRun(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Label2();
            result.Text = ReadValueAttribute(reader);
            return result;
        }

        /// <summary>
        /// Maps val to an on/off state without moving the reader. For example, "0", "off", "false" and
        /// "FALSE" give off, while "1", "true" or any other non-empty text gives on. A missing or
        /// empty val leaves Element unset.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathElementHolder ReadOnOffValue(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathElementHolder();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                // Only "false" is compared without regard to case. So "Off" or "OFF" match neither
                // "0" nor "off" and give on, while "False" gives off.
                result.Element = ((value == "0") || (value == "off") || value.Equals("false", StringComparison.OrdinalIgnoreCase)) ? GrapeCity.Documents.Excel.Drawing.math.OnOffState.off : GrapeCity.Documents.Excel.Drawing.math.OnOffState.on;
            }
            return result;
        }

        /// <summary>
        /// Reads alnAt rather than val, and only in the math namespace, with no fallback to an
        /// unqualified attribute. For example, alnAt="1" stores a MathKerningValue with Kerning 1
        /// in Angle, and a missing alnAt leaves Angle unset.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Rotation ReadAlignmentValue(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Rotation();
            var value = reader.GetAttribute("alnAt", MathNamespace);
            if (!string.IsNullOrEmpty(value))
            {
                GrapeCity.Documents.Excel.Drawing.math.MathKerningValue kerning = new GrapeCity.Documents.Excel.Drawing.math.MathKerningValue();
                // int.Parse throws FormatException for text such as "1.5" or "x", and
                // OverflowException for a number beyond the Int32 range. Either one aborts the
                // read.
                kerning.Kerning = int.Parse(value);
                result.Angle = kerning;
            }
            return result;
        }

        /// <summary>
        /// Stores val as an integer in Value. For example, "12" gives 12 and "-3" gives -3. A
        /// missing or empty val leaves Value as constructed.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Sequence ReadIntegerValue(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Sequence();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Value = int.Parse(value);
            }
            return result;
        }

        /// <summary>
        /// Keeps val only when it lies from -2 to 2 inclusive. For example, "2" stores 2, while "5"
        /// or "-3" leaves Value as constructed; out-of-range numbers are dropped, not moved to the
        /// nearest bound.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Rank ReadClampedIntegerValue(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Rank();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                // Parsing happens before the range test, so non-numeric text still throws even
                // though an out-of-range number is silently dropped.
                var number = int.Parse(value);
                if (number >= -2 && number <= 2)
                {
                    result.Value = number;
                }
            }
            return result;
        }

        /// <summary>
        /// Stores val in Weight with no range check. For example, "0" and "-7" are both kept.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathWeightValue ReadPlainIntegerValue(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathWeightValue();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Weight = int.Parse(value);
            }
            return result;
        }

        /// <summary>
        /// Parses val as a VerticalPosition member name. Enum.Parse is case-sensitive, so the text
        /// must match a member exactly, and an unknown name throws ArgumentException. Numeric text
        /// such as "1" is accepted as that underlying value even if no member has it.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathPhantomHolder ReadMathKindOne(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathPhantomHolder();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Phantom = (GrapeCity.Documents.Excel.Drawing.math.VerticalPosition)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.VerticalPosition), value);
            }
            return result;
        }

        /// <summary>
        /// Parses val into a LimitLocation stored in Bookmark. The same case-sensitive Enum.Parse
        /// rules apply, so an unmatched name throws.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Hyperlink2 ReadLimitLocation(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Hyperlink2();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Bookmark = (GrapeCity.Documents.Excel.Drawing.math.LimitLocation)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.LimitLocation), value);
            }
            return result;
        }

        /// <summary>
        /// Parses val into a HorizontalPosition stored in LineBreak. Missing or empty val leaves
        /// LineBreak unset, and unmatched text throws ArgumentException.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathLineBreakHolder ReadMathKindTwo(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathLineBreakHolder();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.LineBreak = (GrapeCity.Documents.Excel.Drawing.math.HorizontalPosition)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.HorizontalPosition), value);
            }
            return result;
        }

        /// <summary>
        /// Parses val into a ScriptAlignment stored in CharacterStyle, using exact case-sensitive
        /// member names.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathCharacterStyleHolder ReadMathKindThree(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathCharacterStyleHolder();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.CharacterStyle = (GrapeCity.Documents.Excel.Drawing.math.ScriptAlignment)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.ScriptAlignment), value);
            }
            return result;
        }

        /// <summary>
        /// Parses val into a FractionType stored in Margin. An empty val is treated as absent
        /// rather than passed to Enum.Parse, which would throw on it.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.Highlight ReadMathKindFour(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.Highlight();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Margin = (GrapeCity.Documents.Excel.Drawing.math.FractionType)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.FractionType), value);
            }
            return result;
        }

        /// <summary>
        /// Parses val into an EquationAlignment stored in Content. As with the other enum readers,
        /// the reader position is unchanged.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathContentHolder ReadMathKindFive(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathContentHolder();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Content = (GrapeCity.Documents.Excel.Drawing.math.EquationAlignment)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.EquationAlignment), value);
            }
            return result;
        }

        /// <summary>
        /// Stores val as an integer in Length, with no range check. Non-numeric text throws
        /// FormatException.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathLengthValue ReadCountValue(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathLengthValue();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Length = int.Parse(value);
            }
            return result;
        }

        /// <summary>
        /// Parses val into MathFontStyle by exact, case-sensitive member name, the schema's hyphen
        /// read as the member's underscore (double-struck, sans-serif). An unknown name throws
        /// ArgumentException.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathFunctionHolder ReadMathKindSix(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathFunctionHolder();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Value = (GrapeCity.Documents.Excel.Drawing.math.MathFontStyle)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.MathFontStyle), value.Replace('-', '_'));
            }
            return result;
        }

        /// <summary>
        /// Parses val into a MathTextStyle stored in Group. Unlike ReadMathKindSix, hyphens are not
        /// replaced, so the text must already match a member name.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.math.MathBoxGroup ReadMathKindSeven(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.math.MathBoxGroup();
            var value = ReadValueAttribute(reader);
            if (!string.IsNullOrEmpty(value))
            {
                result.Group = (GrapeCity.Documents.Excel.Drawing.math.MathTextStyle)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.math.MathTextStyle), value);
            }
            return result;
        }

        /// <summary>
        /// Returns the val attribute, preferring the math-namespace form and falling back to the
        /// unqualified one. For example, m:val on an m:chr element is found first, and a bare val
        /// is used only when m:val is absent. Returns null when neither is present. GetAttribute
        /// does not move the reader.
        /// </summary>
        public static string ReadValueAttribute(XmlReader reader)
        {
            var result = reader.GetAttribute("val", MathNamespace);
            if (result == null)
            {
                // When both forms are present, the namespaced one wins and the unqualified one is
                // ignored.
                result = reader.GetAttribute("val");
            }
            return result;
        }

        /// <summary>
        /// Fills a TextListStyle from the default paragraph properties, the nine level-specific
        /// properties (lvl1pPr through lvl9pPr) and extLst. Any repeated child overwrites the
        /// earlier one.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.TextListStyle ReadTextListStyle(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.OOModels.TextListStyle();
            if (reader.IsEmptyElement)
            {
                if (reader.HasAttributes)
                {

                }
                else
                {
                    return result;
                }
            }

            if (reader.IsEmptyElement)
            {
                return result;
            }
            // Uses the same depth boundary as the math readers, so the loop ends on this element's
            // end tag.
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Unlike the math readers, this switch does not check the namespace, so any
                    // element with a listed local name is dispatched, whatever its prefix.
                    switch (reader.LocalName)
                    {
                        case "defPPr":
                            {
                                result.DefaultParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl1pPr":
                            {
                                result.Level1ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl2pPr":
                            {
                                result.Level2ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl3pPr":
                            {
                                result.Level3ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl4pPr":
                            {
                                result.Level4ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl5pPr":
                            {
                                result.Level5ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl6pPr":
                            {
                                result.Level6ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl7pPr":
                            {
                                result.Level7ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl8pPr":
                            {
                                result.Level8ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        case "lvl9pPr":
                            {
                                result.Level9ParagraphProperties = ChartXmlReader.ReadParagraphProperties(reader);
                                break;
                            }

                        // The extension list is read by ReadExtensionList with the reader on the
                        // extLst start tag.
                        case "extLst":
                            {
                                result.ExtensionList = ChartXmlReader.ReadExtensionList(reader);
                                break;
                            }
                    }
                }
                // Stops here if a child reader left the reader at or above this element's depth.
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Reads the fontScale and lnSpcReduction attributes into a NormalAutofit. Attributes are
        /// matched by local name only, and any others are ignored. Child elements are not read, and
        /// the reader is returned to the start tag.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.NormalAutofit ReadTextNormAutofit(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.OOModels.NormalAutofit();
            // An empty element with no attributes has nothing to read. A non-empty element without
            // attributes falls through, and the attribute loop simply does not run.
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            // MoveToNextAttribute moves from the element to its first attribute and then through
            // the rest. It returns false once none remain.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "fontScale":
                        {
                            // ReadPercentageValue is called while the reader is on the fontScale
                            // attribute.
                            result.FontScale = ChartXmlReader.ReadPercentageValue(reader).b;
                            break;
                        }

                    case "lnSpcReduction":
                        {
                            result.LnSpcReduction = ChartXmlReader.ReadPercentageValue(reader).b;
                            break;
                        }
                }
            }
            // Returns the reader from the last attribute to the element node. The caller's next
            // Read then starts from the element rather than from an attribute.
            reader.MoveToElement();
            return result;
        }

        /// <summary>
        /// Records only that spAutoFit appeared. Neither attributes nor content are read, and the
        /// reader is left on the start tag.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.ShapeAutofit ReadTextSpAutoFit(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.OOModels.ShapeAutofit();
            return result;
        }

        /// <summary>
        /// Records only that noAutofit appeared, leaving the reader where it was.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.NoAutofit ReadTextNoAutofit(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.OOModels.NoAutofit();
            return result;
        }

        /// <summary>
        /// Fills BodyProperties first from the attributes of the bodyPr start tag and then from its
        /// child elements. Attributes and children are matched by local name without a namespace
        /// check, and unlisted ones are ignored. Any bad attribute text throws and aborts the read.
        /// </summary>
        public static GrapeCity.Documents.Excel.Drawing.OOModels.BodyProperties ReadTextBodyProperties(XmlReader reader)
        {
            var result = new GrapeCity.Documents.Excel.Drawing.OOModels.BodyProperties();
            // An empty tag with no attributes returns at once. An empty tag with attributes still
            // has its attributes read and then returns at the empty check after MoveToElement.
            if (reader.IsEmptyElement && !reader.HasAttributes)
            {
                return result;
            }
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "rot":
                        {
                            // ReadContentAsInt parses the attribute text as an xs:int. Text such
                            // as "5400000" gives 5400000, while "1.5" throws.
                            result.Rotation = new int?(reader.ReadContentAsInt());
                            break;
                        }

                    case "spcFirstLastPara":
                        {
                            // ReadContentAsBoolean follows xs:boolean, so "true" and "1" give true
                            // and "false" and "0" give false. Any other text, such as "yes",
                            // throws.
                            result.UseParagraphSpacing = reader.ReadContentAsBoolean();
                            break;
                        }

                    case "vertOverflow":
                        {
                            // The attribute text must exactly match a VerticalOverflow member
                            // name, since Enum.Parse is case-sensitive here. An unmatched value
                            // throws ArgumentException.
                            result.VerticalOverflow = new GrapeCity.Documents.Excel.Drawing.OOModels.VerticalOverflow?((GrapeCity.Documents.Excel.Drawing.OOModels.VerticalOverflow)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.VerticalOverflow), reader.ReadContentAsString()));
                            break;
                        }

                    case "horzOverflow":
                        {
                            result.HorizontalOverflow = new GrapeCity.Documents.Excel.Drawing.OOModels.HorizontalOverflow?((GrapeCity.Documents.Excel.Drawing.OOModels.HorizontalOverflow)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.HorizontalOverflow), reader.ReadContentAsString()));
                            break;
                        }

                    case "vert":
                        {
                            result.Vertical = new GrapeCity.Documents.Excel.Drawing.OOModels.TextDirection3?((GrapeCity.Documents.Excel.Drawing.OOModels.TextDirection3)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.TextDirection3), reader.ReadContentAsString()));
                            break;
                        }

                    case "wrap":
                        {
                            result.Wrap = new GrapeCity.Documents.Excel.Drawing.OOModels.TextWrapMode?((GrapeCity.Documents.Excel.Drawing.OOModels.TextWrapMode)Enum.Parse(typeof(GrapeCity.Documents.Excel.Drawing.OOModels.TextWrapMode), reader.ReadContentAsString()));
                            break;
                        }

                    case "lIns":
                        {
                            result.LeftInset = new int?(reader.ReadContentAsInt());
                            break;
                        }

                    case "tIns":
                        {
                            result.TopInset = new int?(reader.ReadContentAsInt());
                            break;
                        }

                    case "rIns":
                        {
                            result.RightInset = new int?(reader.ReadContentAsInt());
                            break;
                        }

                    case "bIns":
                        {
                            result.BottomInset = new int?(reader.ReadContentAsInt());
                            break;
                        }

                    case "numCol":
                        {
                            result.ColumnNumber = reader.ReadContentAsInt();
                            break;
                        }

                    case "spcCol":
                        {
                            result.ColumnSpacingEmu = reader.ReadContentAsInt();
                            break;
                        }

                    case "rtlCol":
                        {
                            result.IsRightToLeftColumns = new bool?(reader.ReadContentAsBoolean());
                            break;
                        }

                    case "fromWordArt":
                        {
                            result.IsWordArtCompatible = reader.ReadContentAsBoolean();
                            break;
                        }

                    case "anchor":
                        {
                            // anchor is parsed into ParagraphAlign by exact member name, so the
                            // attribute text must match a member name as written.
                            result.Anchor = new GrapeCity.Documents.Excel.ParagraphAlign?((GrapeCity.Documents.Excel.ParagraphAlign)Enum.Parse(typeof(GrapeCity.Documents.Excel.ParagraphAlign), reader.ReadContentAsString()));
                            break;
                        }

                    case "anchorCtr":
                        {
                            result.AnchorCenter = new bool?(reader.ReadContentAsBoolean());
                            break;
                        }

                    case "forceAA":
                        {
                            result.ForceAntiAliasing = reader.ReadContentAsBoolean();
                            break;
                        }

                    case "upright":
                        {
                            result.UpRight = reader.ReadContentAsBoolean();
                            break;
                        }

                    case "compatLnSpc":
                        {
                            result.FontSpacingCompat = reader.ReadContentAsBoolean();
                            break;
                        }
                }
            }
            // The reader must be back on the element before the IsEmptyElement and Depth checks
            // below, because on an attribute node IsEmptyElement is false and Depth is one level
            // deeper.
            reader.MoveToElement();
            // An empty bodyPr has no children, so the attribute values alone are returned.
            if (reader.IsEmptyElement)
            {
                return result;
            }
            // Taken from the element node after MoveToElement, so the loop ends on the bodyPr end
            // tag.
            var depth = reader.Depth;
            bool reread = false;
            while (reread || reader.Read())
            {
                reread = false;
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Children are matched by local name only, as with the attributes above.
                    switch (reader.LocalName)
                    {
                        case "prstTxWarp":
                            {
                                result.PrstTxWarp = ChartXmlReader.ReadPresetWarpGeometry(reader);
                                break;
                            }

                        case "noAutofit":
                            {
                                // ReadTextNoAutofit does not advance the reader. The loop's next
                                // Read moves past noAutofit, or into it if it has content.
                                result.NoAutofit = ChartXmlReader.ReadTextNoAutofit(reader);
                                break;
                            }

                        case "normAutofit":
                            {
                                // ReadTextNormAutofit reads attributes and returns the reader to
                                // the normAutofit start tag without consuming any content.
                                result.NormAutofit = ChartXmlReader.ReadTextNormAutofit(reader);
                                break;
                            }

                        case "spAutoFit":
                            {
                                // Stored in Autofit, separately from NoAutofit and NormAutofit.
                                // All three can end up set if the markup contains more than one.
                                result.Autofit = ChartXmlReader.ReadTextSpAutoFit(reader);
                                break;
                            }

                        case "scene3d":
                            {
                                result.Scene3d = ChartXmlReader.ReadScene3D(reader);
                                break;
                            }

                        case "sp3d":
                            {
                                result.Sp3d = ChartXmlReader.ReadShape3D(reader);
                                break;
                            }

                        case "flatTx":
                            {
                                result.FlatText = ChartXmlReader.ReadZOffset(reader);
                                break;
                            }

                        case "extLst":
                            {
                                result.ExtensionList = ChartXmlReader.ReadExtensionList(reader);
                                break;
                            }
                    }
                }
                // Stops here if a child reader left the reader at or above bodyPr's depth.
                if (reader.Depth <= depth)
                {
                    break;
                }
            }
            // Returns with the reader normally on the bodyPr end tag for the caller's loop.
            reader.MoveToElement();
            return result;
        }
    }
}
