/*
 * Reads an xl/styles.xml part into a StyleSheet by walking its XML with one forward-only
 * XmlReader. The entry point a checks the root element, calls styles.Recalculate and then handles
 * each top-level section in file order. Each section's elements are passed to a per-element reader
 * and then to the matching StyleSheet method. Every reader is built on ChildElements, which yields
 * the reader's direct children by depth, so nested readers share one cursor and any content a
 * reader leaves unread is skipped. Small attribute helpers return null, or false through an out
 * flag, when an attribute is missing or cannot be parsed, and the callers set a part flag only
 * when a value was actually given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the styles part of a package (xl/styles.xml) into the workbook's style sheet, the
    /// inverse of StyleSheetWriter: custom number formats by id, the fonts, fills and borders
    /// tables, the named styles' formats (cellStyleXfs) and the cell formats (cellXfs) with their
    /// alignment, protection and cell control, the named styles (cellStyles), the differential
    /// formats (dxfs), the workbook's own table styles (tableStyles) and the palette (indexedColors,
    /// mruColors). The style sheet's tables are emptied first (the built-in number formats stay),
    /// so the file's indexes are the sheet's.
    /// A package without a styles part leaves the style sheet as it is.
    /// </summary>
    internal static partial class FontReader
    {
        /// <summary>
        /// The entry path inside the package, with no leading slash.
        /// </summary>
        internal const string StylesPartPath = "xl/styles.xml";

        public static void a(IPackage package, StyleSheet styles, FormatContext culture)
        {
            // A null package, a missing entry or a null styles argument returns before the part is
            // opened.
            IPackageEntry part = package?.GetEntry(StylesPartPath);
            if (part == null || styles == null)
            {
                return;
            }
            // Comments and whitespace never appear as nodes, so ChildElements sees only elements
            // and end tags. With DtdProcessing.Prohibit, a part that carries a DTD makes XmlReader
            // throw instead of processing it.
            XmlReaderSettings settings = new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreWhitespace = true,
                DtdProcessing = DtdProcessing.Prohibit,
            };
            using (Stream stream = part.Open())
            using (XmlReader reader = XmlReader.Create(stream, settings))
            {
                // MoveToContent skips the XML declaration. If the root is not styleSheet, the
                // method returns before Recalculate, leaving styles untouched.
                if (reader.MoveToContent() != XmlNodeType.Element || reader.LocalName != "styleSheet")
                {
                    return;
                }
                styles.Recalculate();
                // Sections are handled in the order the file gives them. Unknown sections such as
                // extLst are passed over, because ChildElements ignores anything deeper than one
                // level.
                foreach (string section in ChildElements(reader))
                {
                    switch (section)
                    {
                        case "numFmts":
                            // A numFmt element is handled by ReadNumberFormat, which reads only
                            // its attributes.
                            foreach (string item in ChildElements(reader))
                            {
                                if (item == "numFmt")
                                {
                                    ReadNumberFormat(reader, styles);
                                }
                            }
                            break;
                        case "fonts":
                            foreach (string item in ChildElements(reader))
                            {
                                if (item == "font")
                                {
                                    // Fonts are passed on one by one in file order through
                                    // styles.AddBorder with false. This keeps a font's position in
                                    // the file the same as the fontId that an xf refers to.
                                    styles.AddBorder(ReadFont(reader), false);
                                }
                            }
                            break;
                        case "fills":
                            foreach (string item in ChildElements(reader))
                            {
                                if (item == "fill")
                                {
                                    // Fills go through styles.AddFont with false, in file order,
                                    // so that fillId positions hold.
                                    styles.AddFont(ReadFill(reader), false);
                                }
                            }
                            break;
                        case "borders":
                            foreach (string item in ChildElements(reader))
                            {
                                if (item == "border")
                                {
                                    // Borders go through styles.AddStyle with true, in file order,
                                    // so that borderId positions hold.
                                    styles.AddStyle(ReadBorder(reader), true);
                                }
                            }
                            break;
                        case "cellStyleXfs":
                            foreach (string item in ChildElements(reader))
                            {
                                if (item == "xf")
                                {
                                    // The named style formats go through styles.AddNumberFormat,
                                    // in file order, so that an xf's xfId refers to them by
                                    // position.
                                    styles.AddNumberFormat(ReadStyleXf(reader));
                                }
                            }
                            break;
                        case "cellXfs":
                            foreach (string item in ChildElements(reader))
                            {
                                if (item == "xf")
                                {
                                    // The cell formats go through styles.AddNamedStyle, in file
                                    // order, so that a cell's style index refers to them by
                                    // position.
                                    styles.AddNamedStyle(ReadCellXf(reader));
                                }
                            }
                            break;
                        case "cellStyles":
                            ReadCellStyles(reader, styles);
                            break;
                        case "dxfs":
                            foreach (string item in ChildElements(reader))
                            {
                                if (item == "dxf")
                                {
                                    // The differential formats go through styles.IndexOfFormat in
                                    // file order, so that a table style element's dxfId refers to
                                    // them by position.
                                    styles.IndexOfFormat(ReadDxf(reader));
                                }
                            }
                            break;
                        case "tableStyles":
                            ReadTableStyles(reader, styles);
                            break;
                        case "colors":
                            ReadColors(reader, styles);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The child elements of the element the reader stands on, by local name: the reader
        /// stands on each child when it is given; whatever the caller reads of a child, the next
        /// step goes on after it.
        /// </summary>
        private static IEnumerable<string> ChildElements(XmlReader reader)
        {
            // The checks run when enumeration starts. A reader that is not on an element, or an
            // empty element such as <fonts/>, yields nothing and leaves the reader where it is.
            if (reader.NodeType != XmlNodeType.Element || reader.IsEmptyElement)
            {
                yield break;
            }
            // The depth of the parent element; reaching that depth again means the parent's end
            // tag.
            int depth = reader.Depth;
            while (reader.Read())
            {
                // The loop stops at the parent's end tag. Because a caller's nested enumeration
                // leaves the reader on a child's end tag, which is deeper than the parent, the
                // loop continues correctly after it.
                if (reader.Depth <= depth)
                {
                    yield break;
                }
                // Deeper nodes, meaning grandchildren the caller did not read, are stepped over
                // without being yielded.
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1)
                {
                    yield return reader.LocalName;
                }
            }
        }

        private static int? IntAttribute(XmlReader reader, string name)
        {
            string text = reader.GetAttribute(name);
            int value;
            // The text is parsed with the invariant culture. For example, "164" gives 164, while
            // "1.0" and a missing attribute give null.
            if (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return null;
        }

        private static double? DoubleAttribute(XmlReader reader, string name)
        {
            string text = reader.GetAttribute(name);
            double value;
            // Float style is used with the invariant culture, so "90", "-45.5" and "1e2" all
            // parse, and a comma decimal does not.
            if (text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>An xsd:boolean attribute ("1"/"true" or "0"/"false"); null when absent.</summary>
        private static bool? BoolAttribute(XmlReader reader, string name)
        {
            string text = reader.GetAttribute(name);
            if (text == null)
            {
                return null;
            }
            // The comparison is case-sensitive, so "True" and "yes" give false rather than null.
            return text == "1" || text == "true";
        }

        /// <summary>An enumeration value written under its name with a lower-case first letter.</summary>
        private static bool EnumAttribute<T>(XmlReader reader, string name, out T value) where T : struct
        {
            string text = reader.GetAttribute(name);
            value = default(T);
            // Enum.TryParse also accepts numeric text, and IsDefined rejects numbers that no
            // member has. For example, "99" fails and leaves value at default(T).
            return text != null && Enum.TryParse(text, true, out value) && Enum.IsDefined(typeof(T), value);
        }

        /// <summary>A custom number format: its code stands at its id among the built-in ones.</summary>
        private static void ReadNumberFormat(XmlReader reader, StyleSheet styles)
        {
            int? id = IntAttribute(reader, "numFmtId");
            string code = reader.GetAttribute("formatCode");
            // A format is stored only when it has both an id that is not negative and a
            // formatCode. For example, numFmtId="164" with formatCode="0.00%" gives
            // SetPattern(164, ...), while a negative id or a missing code adds nothing.
            if (id.HasValue && id.Value >= 0 && code != null)
            {
                styles.SetPattern(id.Value, new DeferredValueType { FormulaText = code, IsConstant = false });
            }
        }

        private static SortFormat ReadFill(XmlReader reader)
        {
            SortFormat fill = null;
            // When both kinds of fill appear, the one read last wins; a fill element with neither
            // child yields a new PatternFill.
            foreach (string name in ChildElements(reader))
            {
                if (name == "patternFill")
                {
                    fill = ReadPatternFill(reader);
                }
                else if (name == "gradientFill")
                {
                    fill = ReadGradientFill(reader);
                }
            }
            return fill ?? new PatternFill();
        }

        /// <summary>A pattern fill: its pattern and its foreground and background colours, each flagged when given.</summary>
        private static PatternFill ReadPatternFill(XmlReader reader)
        {
            PatternFill fill = new PatternFill();
            // The flags start empty, so that only the parts the file gives are marked.
            fill.Flags = FillParts.None;
            PatternType2 pattern;
            if (EnumAttribute(reader, "patternType", out pattern))
            {
                fill.PatternType = pattern;
                fill.Flags |= FillParts.PatterType;
            }
            foreach (string name in ChildElements(reader))
            {
                if (name == "fgColor")
                {
                    // Color reads the colour element that the reader stands on; the flag records
                    // that a foreground colour was given.
                    fill.ForegroundColor = Color(reader);
                    fill.Flags |= FillParts.Foreground;
                }
                else if (name == "bgColor")
                {
                    fill.BackgroundColor = Color(reader);
                    fill.Flags |= FillParts.Background;
                }
            }
            return fill;
        }

        /// <summary>A gradient fill: its kind, angle, the path rectangle and the colour stops.</summary>
        private static GradientFill3 ReadGradientFill(XmlReader reader)
        {
            GradientFill3 fill = new GradientFill3();
            fill.Parts = GradientParts.None;
            GradientFillType type;
            // A missing or unknown type falls back to Linear, and the FillType part is marked in
            // either case.
            if (EnumAttribute(reader, "type", out type))
            {
                fill.GradientType = type;
            }
            else
            {
                fill.GradientType = GradientFillType.Linear;
            }
            fill.Parts |= GradientParts.FillType;
            double? value;
            // Each of the five numeric attributes is flagged on its own, so a fill with only
            // degree="90" marks just FillType and Degree.
            if ((value = DoubleAttribute(reader, "degree")).HasValue)
            {
                fill.Degree = value.Value;
                fill.Parts |= GradientParts.Degree;
            }
            if ((value = DoubleAttribute(reader, "left")).HasValue)
            {
                fill.Left = value.Value;
                fill.Parts |= GradientParts.Left;
            }
            if ((value = DoubleAttribute(reader, "right")).HasValue)
            {
                fill.Right = value.Value;
                fill.Parts |= GradientParts.Right;
            }
            if ((value = DoubleAttribute(reader, "top")).HasValue)
            {
                fill.Top = value.Value;
                fill.Parts |= GradientParts.Top;
            }
            if ((value = DoubleAttribute(reader, "bottom")).HasValue)
            {
                fill.Bottom = value.Value;
                fill.Parts |= GradientParts.Bottom;
            }
            List<GradientStop3> stops = new List<GradientStop3>();
            foreach (string name in ChildElements(reader))
            {
                if (name != "stop")
                {
                    continue;
                }
                GradientStop3 stop = new GradientStop3();
                stop.Flags = ColorStopFlags.None;
                // A stop without a position keeps its default Position and leaves the Position
                // flag unset.
                if ((value = DoubleAttribute(reader, "position")).HasValue)
                {
                    stop.Position = value.Value;
                    stop.Flags |= ColorStopFlags.Position;
                }
                foreach (string child in ChildElements(reader))
                {
                    if (child == "color")
                    {
                        stop.Color = Color(reader);
                        stop.Flags |= ColorStopFlags.Color;
                    }
                }
                stops.Add(stop);
            }
            fill.Stops = stops;
            // The Stops part is marked only when at least one stop was read; otherwise Stops is an
            // empty list.
            if (stops.Count > 0)
            {
                fill.Parts |= GradientParts.Stops;
            }
            return fill;
        }

        /// <summary>A border: its diagonal and outline switches and its edges, each side flagged when given.</summary>
        private static BorderCollection ReadBorder(XmlReader reader)
        {
            BorderCollection border = new BorderCollection();
            // The flags start empty, and each switch or edge adds its own bit only when the file
            // gives it.
            border.Flags = BorderSides.None;
            bool? value;
            if ((value = BoolAttribute(reader, "diagonalUp")).HasValue)
            {
                border.DiagonalUp = value.Value;
                border.Flags |= BorderSides.DiagonalUp;
            }
            if ((value = BoolAttribute(reader, "diagonalDown")).HasValue)
            {
                border.DiagonalDown = value.Value;
                border.Flags |= BorderSides.DiagonalDown;
            }
            if ((value = BoolAttribute(reader, "outline")).HasValue)
            {
                border.Outline = value.Value;
                border.Flags |= BorderSides.Outline;
            }
            foreach (string name in ChildElements(reader))
            {
                switch (name)
                {
                    case "left":
                    // The start and end elements fill the Left and Right edges respectively; an
                    // edge given twice keeps the one read last.
                    case "start":
                        border.Left = ReadBorderEdge(reader);
                        border.Flags |= BorderSides.Left;
                        break;
                    case "right":
                    case "end":
                        border.Right = ReadBorderEdge(reader);
                        border.Flags |= BorderSides.Right;
                        break;
                    case "top":
                        border.Top = ReadBorderEdge(reader);
                        border.Flags |= BorderSides.Top;
                        break;
                    case "bottom":
                        border.Bottom = ReadBorderEdge(reader);
                        border.Flags |= BorderSides.Bottom;
                        break;
                    case "diagonal":
                        border.Diagonal = ReadBorderEdge(reader);
                        border.Flags |= BorderSides.Diagonal;
                        break;
                    case "vertical":
                        border.Vertical = ReadBorderEdge(reader);
                        border.Flags |= BorderSides.Vertical;
                        break;
                    case "horizontal":
                        border.Horizontal = ReadBorderEdge(reader);
                        border.Flags |= BorderSides.Horizontal;
                        break;
                }
            }
            return border;
        }

        /// <summary>One edge: its line style (none when the attribute is missing) and its colour, each flagged when given.</summary>
        private static BorderEdge ReadBorderEdge(XmlReader reader)
        {
            BorderEdge edge = new BorderEdge();
            BorderLineStyle style;
            if (EnumAttribute(reader, "style", out style))
            {
                edge.Style = style;
                edge.Flags |= BorderPartFlags.Style;
            }
            // The last color child wins; an edge with no color child keeps its default Color and
            // leaves the Color flag unset.
            foreach (string name in ChildElements(reader))
            {
                if (name == "color")
                {
                    edge.Color = Color(reader);
                    edge.Flags |= BorderPartFlags.Color;
                }
            }
            return edge;
        }

        private static AlignmentInfo ReadAlignment(XmlReader reader)
        {
            AlignmentInfo alignment = new AlignmentInfo();
            // The flags start empty, so an alignment element with no attributes flags nothing.
            alignment.Flags = AlignmentProperties.None;
            HorizontalAlignment horizontal;
            if (EnumAttribute(reader, "horizontal", out horizontal))
            {
                alignment.Horizontal = horizontal;
                alignment.Flags |= AlignmentProperties.HAlignment;
            }
            VerticalAlignment vertical;
            if (EnumAttribute(reader, "vertical", out vertical))
            {
                alignment.Vertical = vertical;
                alignment.Flags |= AlignmentProperties.VAlignment;
            }
            // The rotation is kept as a double, exactly as parsed.
            double? rotation = DoubleAttribute(reader, "textRotation");
            if (rotation.HasValue)
            {
                alignment.TextRotation = rotation.Value;
                alignment.Flags |= AlignmentProperties.TextRotation;
            }
            bool? flag;
            if ((flag = BoolAttribute(reader, "wrapText")).HasValue)
            {
                alignment.WrapText = flag.Value;
                alignment.Flags |= AlignmentProperties.WrapText;
            }
            if ((flag = BoolAttribute(reader, "shrinkToFit")).HasValue)
            {
                alignment.ShrinkToFit = flag.Value;
                alignment.Flags |= AlignmentProperties.ShrinkToFit;
            }
            if ((flag = BoolAttribute(reader, "justifyLastLine")).HasValue)
            {
                alignment.JustifyLastLine = flag.Value;
                alignment.Flags |= AlignmentProperties.JustifyLastLine;
            }
            int? number;
            if ((number = IntAttribute(reader, "indent")).HasValue)
            {
                alignment.Indent = number.Value;
                alignment.Flags |= AlignmentProperties.Indent;
            }
            if ((number = IntAttribute(reader, "relativeIndent")).HasValue)
            {
                alignment.RelativeIndent = number.Value;
                alignment.Flags |= AlignmentProperties.RelativeIndent;
            }
            if ((number = IntAttribute(reader, "readingOrder")).HasValue)
            {
                // The number is cast as it stands. For example, "1" becomes the ReadingOrder value
                // 1.
                alignment.ReadingOrder = (ReadingOrder)number.Value;
                alignment.Flags |= AlignmentProperties.ReadingOrder;
            }
            return alignment;
        }

        /// <summary>A protection element: locked unless it says otherwise, hidden only when it says so.</summary>
        private static CellProtection ReadProtection(XmlReader reader)
        {
            // IsLocked starts as true, so an empty protection element still reads as locked, with
            // no flag set.
            CellProtection protection = new CellProtection { IsLocked = true };
            bool? flag;
            if ((flag = BoolAttribute(reader, "locked")).HasValue)
            {
                protection.IsLocked = flag.Value;
                protection.Flags |= ProtectionFlags.Locked;
            }
            if ((flag = BoolAttribute(reader, "hidden")).HasValue)
            {
                protection.IsHidden = flag.Value;
                protection.Flags |= ProtectionFlags.Hidden;
            }
            return protection;
        }

        /// <summary>
        /// An &lt;xf&gt; of cellStyleXfs or cellXfs as read: its table indexes, the named style
        /// it is based on, the quote prefix, which parts it applies (Apply: number format, font,
        /// fill, border, alignment, protection; an attribute left out counts as the given
        /// default), its alignment and protection (locked unless it says otherwise) and the cell
        /// control of its xfComplement extension (-1 none).
        /// </summary>
        private sealed class XfData
        {
            /// <summary>
            /// These index fields default to 0 when the attribute is missing, and so point at the
            /// first entry of each table.
            /// </summary>
            public int NumberFormat;
            public int Font;
            public int Fill;
            public int Border;
            public int StyleXf;
            public bool QuotePrefix;
            /// <summary>
            /// The slots follow the order of ApplyAttributes, from number format through
            /// protection.
            /// </summary>
            public readonly bool[] Apply = new bool[6];
            public AlignmentInfo Alignment;
            /// <summary>
            /// An xf without a protection child keeps this locked instance.
            /// </summary>
            public CellProtection Protection = new CellProtection { IsLocked = true };
            /// <summary>
            /// The value stays -1 unless an xfComplement with a parseable i attribute is found.
            /// </summary>
            public int Complement = -1;
        }

        private static readonly string[] ApplyAttributes =
        {
            "applyNumberFormat", "applyFont", "applyFill", "applyBorder", "applyAlignment", "applyProtection",
        };

        /// <summary>
        /// applyByDefault fills each apply attribute that the file leaves out. For example, in
        /// cellXfs &lt;xf numFmtId="14" applyNumberFormat="1"/&gt; gives Apply = [true, false,
        /// false, false, false, false], while in cellStyleXfs a bare &lt;xf/&gt; gives all true.
        /// </summary>
        private static XfData ReadXf(XmlReader reader, bool applyByDefault)
        {
            XfData xf = new XfData();
            xf.NumberFormat = IntAttribute(reader, "numFmtId") ?? 0;
            xf.Font = IntAttribute(reader, "fontId") ?? 0;
            xf.Fill = IntAttribute(reader, "fillId") ?? 0;
            xf.Border = IntAttribute(reader, "borderId") ?? 0;
            xf.StyleXf = IntAttribute(reader, "xfId") ?? 0;
            xf.QuotePrefix = BoolAttribute(reader, "quotePrefix") ?? false;
            for (int i = 0; i < ApplyAttributes.Length; i++)
            {
                // An explicit "0" or "false" gives false whatever the default is.
                xf.Apply[i] = BoolAttribute(reader, ApplyAttributes[i]) ?? applyByDefault;
            }
            foreach (string name in ChildElements(reader))
            {
                if (name == "alignment")
                {
                    xf.Alignment = ReadAlignment(reader);
                }
                else if (name == "protection")
                {
                    xf.Protection = ReadProtection(reader);
                }
                else if (name == "extLst")
                {
                    // Every ext element is searched, and the xfComplement read last supplies the
                    // index.
                    foreach (string ext in ChildElements(reader))
                    {
                        foreach (string item in ChildElements(reader))
                        {
                            int? index;
                            if (item == "xfComplement" && (index = IntAttribute(reader, "i")).HasValue)
                            {
                                xf.Complement = index.Value;
                            }
                        }
                    }
                }
            }
            return xf;
        }

        /// <summary>A named style's format (cellStyleXfs): it applies every part the file does not say "0" for.</summary>
        private static CellRefEntry ReadStyleXf(XmlReader reader)
        {
            // The xfId that ReadXf reads is not placed into the entry.
            XfData xf = ReadXf(reader, true);
            return new CellRefEntry
            {
                o = xf.NumberFormat,
                nhf = xf.Font,
                nhg = xf.Fill,
                nhh = xf.Border,
                QuotePrefix = xf.QuotePrefix,
                g = xf.Apply[0],
                h = xf.Apply[1],
                i = xf.Apply[2],
                j = xf.Apply[3],
                k = xf.Apply[4],
                l = xf.Apply[5],
                e = xf.Alignment,
                f = xf.Protection,
            };
        }

        /// <summary>
        /// A cell format (cellXfs): it sets itself only the parts the file marks, and is based on
        /// the named style xfId.
        /// </summary>
        private static CellFormatRecord ReadCellXf(XmlReader reader)
        {
            // Here the apply attributes default to false.
            XfData xf = ReadXf(reader, false);
            return new CellFormatRecord
            {
                s = xf.NumberFormat,
                nhj = xf.Font,
                nhk = xf.Fill,
                nhl = xf.Border,
                nho = xf.StyleXf,
                n = xf.QuotePrefix,
                nhp = xf.Apply[0],
                nhq = xf.Apply[1],
                nhr = xf.Apply[2],
                k = xf.Apply[3],
                l = xf.Apply[4],
                m = xf.Apply[5],
                nhm = xf.Alignment,
                nhn = xf.Protection,
                t = xf.Complement >= 0,
                u = xf.Complement,
            };
        }

        /// <summary>
        /// The named styles: each one's name, the named style format it points at (xfId), its
        /// built-in id (-1 for a custom style), and whether it is a changed built-in style
        /// (IsBold, customBuiltin), hidden (IsItalic) and its outline level (FontSize, iLevel),
        /// as StyleSheetWriter writes them back. A name given twice keeps its first style.
        /// </summary>
        private static void ReadCellStyles(XmlReader reader, StyleSheet styles)
        {
            // Names are compared ordinally, so "Normal" and "normal" are both kept; only an exact
            // repeat is skipped.
            HashSet<string> names = new HashSet<string>(StringComparer.Ordinal);
            foreach (string name in ChildElements(reader))
            {
                if (name != "cellStyle")
                {
                    continue;
                }
                string styleName = reader.GetAttribute("name");
                // A cellStyle element without a name is skipped.
                if (styleName == null || !names.Add(styleName))
                {
                    continue;
                }
                RichTextRun2 style = new RichTextRun2();
                style.Text = styleName;
                style.StartIndex = IntAttribute(reader, "xfId") ?? 0;
                style.Length = IntAttribute(reader, "builtinId") ?? -1;
                style.IsBold = BoolAttribute(reader, "customBuiltin") ?? false;
                style.IsItalic = BoolAttribute(reader, "hidden") ?? false;
                style.FontSize = IntAttribute(reader, "iLevel") ?? 0;
                // The styles are passed on in file order.
                styles.AddRichText(style);
            }
        }

        /// <summary>A differential format: the parts it gives, each marked in the format's applied parts.</summary>
        private static CellFormat4 ReadDxf(XmlReader reader)
        {
            CellFormat4 format = new CellFormat4();
            // The flags start empty, so that only the parts present in the dxf are marked.
            format.appliedFlags = StyleParts.None;
            foreach (string name in ChildElements(reader))
            {
                switch (name)
                {
                    case "font":
                        format.Font = ReadFont(reader);
                        format.appliedFlags |= StyleParts.Font;
                        break;
                    case "numFmt":
                        string code = reader.GetAttribute("formatCode");
                        // Only the formatCode is kept, and the numFmtId is not read. A numFmt
                        // without a code leaves FormatCode unset and unmarked.
                        if (code != null)
                        {
                            format.FormatCode = code;
                            format.appliedFlags |= StyleParts.FormatCode;
                        }
                        break;
                    case "fill":
                        format.Fill = ReadFill(reader);
                        format.appliedFlags |= StyleParts.Fill;
                        break;
                    case "alignment":
                        format.Alignment = ReadAlignment(reader);
                        format.appliedFlags |= StyleParts.Alignment;
                        break;
                    case "border":
                        format.Border = ReadBorder(reader);
                        format.appliedFlags |= StyleParts.Border;
                        break;
                    case "protection":
                        format.Protection = ReadProtection(reader);
                        format.appliedFlags |= StyleParts.Protection;
                        break;
                }
            }
            return format;
        }

        /// <summary>
        /// The workbook's own table styles (tableStyles): the default table and pivot style names,
        /// and each style's name, what it may format (table, pivot) and its elements (one per part:
        /// a repeated part updates the element read first), whose formats are differential
        /// formats by position; as the JSON styles reader takes them (WorkbookStyleWriter).
        /// </summary>
        private static void ReadTableStyles(XmlReader reader, StyleSheet styles)
        {
            INamedStyles namedStyles = styles.NameTable;
            TableStyleSettings settings = namedStyles?.StyleSet;
            // Without a name table or a style set, the whole section is skipped; the defaults are
            // not read either.
            if (settings == null)
            {
                return;
            }
            string defaultTable = reader.GetAttribute("defaultTableStyle");
            // A missing default keeps the name that the settings already hold.
            if (defaultTable != null)
            {
                settings.TableStyleName = defaultTable;
            }
            string defaultPivot = reader.GetAttribute("defaultPivotStyle");
            if (defaultPivot != null)
            {
                settings.PivotStyleName = defaultPivot;
            }
            foreach (string name in ChildElements(reader))
            {
                if (name != "tableStyle")
                {
                    continue;
                }
                // The style starts with IsTotal false. The pivot and table attributes are copied
                // only when present, into IsBanded and IsActive respectively.
                TableStyleDefinition style = new TableStyleDefinition { IsTotal = false };
                style.Name = reader.GetAttribute("name");
                bool? flag;
                if ((flag = BoolAttribute(reader, "pivot")).HasValue)
                {
                    style.IsBanded = flag.Value;
                }
                if ((flag = BoolAttribute(reader, "table")).HasValue)
                {
                    style.IsActive = flag.Value;
                }
                Dictionary<TableStyleElementType, TableStyleElement> elements = new Dictionary<TableStyleElementType, TableStyleElement>();
                foreach (string item in ChildElements(reader))
                {
                    TableStyleElementType type;
                    // Elements with a missing or unknown type are skipped.
                    if (item != "tableStyleElement" || !EnumAttribute(reader, "type", out type))
                    {
                        continue;
                    }
                    TableStyleElement element;
                    // A type that is seen again reuses its first element, so later dxfId and size
                    // values overwrite the earlier ones.
                    if (!elements.TryGetValue(type, out element))
                    {
                        element = new TableStyleElement(namedStyles, false) { Type = type };
                        elements.Add(type, element);
                    }
                    int? number;
                    if ((number = IntAttribute(reader, "dxfId")).HasValue)
                    {
                        element.DxfIndex = number.Value;
                    }
                    // Only a positive size is stored, which makes the uint cast exact; 0 or a
                    // negative size keeps the element's initial Size.
                    if ((number = IntAttribute(reader, "size")).HasValue && number.Value > 0)
                    {
                        element.Size = (uint)number.Value;
                    }
                }
                // The style is added to the settings' Source after all its elements are collected,
                // with one element for each distinct type.
                style.Elements.AddRange(elements.Values);
                settings.Source.Add(style);
            }
        }

        /// <summary>
        /// The palette the file replaces (indexedColors: opaque RGB values by index) and its most
        /// recently used colours (mruColors).
        /// </summary>
        private static void ReadColors(XmlReader reader, StyleSheet styles)
        {
            foreach (string name in ChildElements(reader))
            {
                if (name == "indexedColors")
                {
                    List<int> palette = new List<int>();
                    foreach (string item in ChildElements(reader))
                    {
                        if (item == "rgbColor")
                        {
                            string rgb = reader.GetAttribute("rgb");
                            // Only the low 24 bits of the parsed value are kept, and the top byte
                            // is forced to 0xFF. For example, a parse result of 0x12345678 becomes
                            // 0xFF345678, stored as a negative int. A missing rgb gives 0.
                            palette.Add(rgb == null ? 0 : (int)(0xFF000000 | (uint)(ThemeColor2.ParseHex(rgb) & 0xFFFFFF)));
                        }
                    }
                    // The array replaces styles.Heights as a whole, and an empty indexedColors
                    // gives an empty array.
                    styles.Heights = palette.ToArray();
                }
                else if (name == "mruColors")
                {
                    List<ThemeColor2> recent = new List<ThemeColor2>();
                    foreach (string item in ChildElements(reader))
                    {
                        if (item == "color")
                        {
                            recent.Add(Color(reader));
                        }
                    }
                    // The recent colours replace styles.Shapes, in file order.
                    styles.Shapes = recent.ToArray();
                }
            }
        }
    }
}
