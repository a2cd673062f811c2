/*
 * Serializes the workbook's formatting model into the SpreadsheetML styles part "xl/styles.xml" of
 * a package. WriteStyleSheet is the only entry point: it opens the part, writes the styleSheet
 * root, then calls one writer per section in a fixed order, and each writer reads its own
 * collection and count from document.Events.Model. Fonts, fills, borders, colors, alignment and
 * protection are written by shared helpers, which both the regular tables and the
 * differential-format (dxf) lists reuse. Most helpers write an attribute or child only when its
 * bit is set in the object's Flags. When options.Hidden is set, style xfs that no cell format
 * refers to are dropped, and a map from old to new positions rewrites the xfId references to the
 * style xfs that are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal static class StyleSheetWriter
    {
        /// <summary>
        /// Writes the whole styles part in one forward pass. The section calls must stay in this
        /// order because the styleSheet schema defines its children as a sequence: numFmts, fonts,
        /// fills, borders, cellStyleXfs, cellXfs, cellStyles, dxfs, tableStyles, colors, extLst.
        /// The used-style flags and the index map are computed once, just before the style
        /// sections, and the same pair is shared by all three style writers. That way they agree on
        /// which style xfs survive and on the position each one lands at.
        /// </summary>
        internal static void WriteStyleSheet(IPackage package, SpreadsheetDocument document, FormatOptions2 options)
        {
            IPackageEntry entry = package.OpenEntry("xl/styles.xml");
            System.Xml.XmlWriterSettings xmlWriterSettings = new System.Xml.XmlWriterSettings();
            // A parameterless UTF8Encoding does not emit a byte-order mark, so the stream begins
            // directly with the XML declaration.
            xmlWriterSettings.Encoding = new System.Text.UTF8Encoding();
            using (System.IO.Stream stream = entry.Open())
            {
                using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(stream, xmlWriterSettings))
                {
                    // standalone: true adds standalone="yes" to the XML declaration written at the
                    // top of the part.
                    xmlWriter.WriteStartDocument(standalone: true);
                    xmlWriter.WriteStartElement("styleSheet", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
                    xmlWriter.WriteAttributeString("xmlns", "mc", null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
                    // mc:Ignorable names the x14ac prefix, so consumers that do not understand
                    // that namespace may skip its content instead of rejecting the part; the
                    // prefix itself is declared on the same root element.
                    xmlWriter.WriteAttributeString("mc", "Ignorable", null, "x14ac");
                    xmlWriter.WriteAttributeString("xmlns", "x14ac", null, "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac");
                    WriteNumberFormats(xmlWriter, document);
                    WriteFonts(xmlWriter, document);
                    WriteFills(xmlWriter, document);
                    WriteBorders(xmlWriter, document);
                    // This is null unless options.Hidden is set. A null array makes
                    // BuildStyleIndexMap return null, and the writers then fall back to original
                    // indices with nothing skipped.
                    bool[] array = GetUsedStyleFlags(document, options);
                    Dictionary<int, int> dictionary = BuildStyleIndexMap(array);
                    WriteCellStyleXfs(xmlWriter, document, array, options.Hidden);
                    WriteCellXfs(xmlWriter, document, dictionary, options.Hidden);
                    WriteCellStyles(xmlWriter, document, array, dictionary, options.Hidden);
                    WriteDxfs(xmlWriter, document);
                    WriteTableStyles(xmlWriter, document);
                    WriteColors(xmlWriter, document);
                    WriteExtensionList(xmlWriter, document);
                    xmlWriter.WriteEndDocument();
                }
            }
        }

        /// <summary>
        /// Marks each style-xf index that at least one cell format points to. The array is sized
        /// from the style-xf count, so any StyleXfId at or past that length is ignored, and any
        /// style it names is treated as unused.
        /// </summary>
        private static bool[] GetUsedStyleFlags(SpreadsheetDocument document, FormatOptions2 options)
        {
            // Stays null when options.Hidden is false, which signals "keep every style xf" to
            // BuildStyleIndexMap and to the three style writers.
            bool[] array = null;
            if (options.Hidden)
            {
                // FirstColumn is the same bound WriteCellStyleXfs loops to, so flag i lines up
                // with the i-th style xf that writer considers.
                array = new bool[document.Events.Model.FirstColumn];
                // Every record in Styles is visited; several records naming the same style xf just
                // set the same flag again.
                foreach (CellFormatRecord item in document.Events.Model.Styles)
                {
                    if (item.StyleXfId < array.Length)
                    {
                        array[item.StyleXfId] = true;
                    }
                }
            }
            return array;
        }

        /// <summary>
        /// Always emits extLst with up to four ext children in this order: x14 dxfs, slicer styles,
        /// x15 dxfs and timeline styles. The slicer and timeline blocks are written
        /// unconditionally, so the list is never empty, while the two extra dxf lists appear only
        /// when their model arrays are non-null.
        /// </summary>
        private static void WriteExtensionList(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            writer.WriteStartElement("extLst", "http://schemas.openxmlformats.org/spreadsheetml/2006/main");
            IWorkbookModel model = document.Events.Model;
            WriteX14Dxfs(writer, model, document.Culture);
            WriteSlicerStyles(writer, model);
            WriteX15Dxfs(writer, model, document.Culture);
            WriteTimelineStyles(writer, model);
            writer.WriteEndElement();
        }

        private static void WriteX14Dxfs(System.Xml.XmlWriter writer, IWorkbookModel model, FormatContext culture)
        {
            // Only a non-null ColumnFormats array produces this block. MaxColumn is then both the
            // declared count and the loop bound, so the array must hold at least MaxColumn
            // entries.
            if (model.ColumnFormats != null)
            {
                writer.WriteStartElement("ext");
                writer.WriteAttributeString("uri", "{46F421CA-312F-682f-3DD2-61675219B42D}");
                // The x14 prefix is declared on this ext element, so it is in scope only inside
                // this block; WriteSlicerStyles declares it again for its own block.
                writer.WriteAttributeString("xmlns", "x14", null, "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
                writer.WriteStartElement("x14", "dxfs", null);
                writer.WriteAttributeString("count", model.MaxColumn.ToString());
                for (int i = 0; i < model.MaxColumn; i++)
                {
                    // Each entry goes through the same WriteDxf used for the main dxfs list, so a
                    // null entry still yields an empty dxf and keeps later positions aligned.
                    WriteDxf(writer, model.ColumnFormats[i], model, culture);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private static void WriteX15Dxfs(System.Xml.XmlWriter writer, IWorkbookModel model, FormatContext culture)
        {
            // Mirrors WriteX14Dxfs for the x15 namespace: RowFormats must be non-null, and MinRow
            // serves as both the count and the loop bound.
            if (model.RowFormats != null)
            {
                writer.WriteStartElement("ext");
                writer.WriteAttributeString("uri", "{A0A4C193-F2C1-4fcb-8827-314CF55A85BB}");
                writer.WriteAttributeString("xmlns", "x15", null, "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
                writer.WriteStartElement("x15", "dxfs", null);
                writer.WriteAttributeString("count", model.MinRow.ToString());
                for (int i = 0; i < model.MinRow; i++)
                {
                    WriteDxf(writer, model.RowFormats[i], model, culture);
                }
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the x14 slicerStyles block. The default slicer style name is always written,
        /// while the individual slicer style definitions are listed only when the style set has a
        /// Source.
        /// </summary>
        private static void WriteSlicerStyles(System.Xml.XmlWriter writer, IWorkbookModel model)
        {
            writer.WriteStartElement("ext");
            writer.WriteAttributeString("uri", "{EB79DEF2-80B8-43e5-95BD-54CBDDF9020C}");
            writer.WriteAttributeString("xmlns", "x14", null, "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
            writer.WriteStartElement("x14", "slicerStyles", null);
            writer.WriteAttributeString("defaultSlicerStyle", model.NameTable.StyleSet.SlicerStyleName);
            if (model.NameTable.StyleSet.Source != null)
            {
                // Only these eight element types are carried into a slicer style; any other
                // element a definition holds is dropped by the filter below.
                TableStyleElementType[] array = new TableStyleElementType[8]
                {
                    TableStyleElementType.UnselectedItemWithData,
                    TableStyleElementType.UnselectedItemWithNoData,
                    TableStyleElementType.SelectedItemWithData,
                    TableStyleElementType.SelectedItemWithNoData,
                    TableStyleElementType.HoveredUnselectedItemWithData,
                    TableStyleElementType.HoveredSelectedItemWithData,
                    TableStyleElementType.HoveredUnselectedItemWithNoData,
                    TableStyleElementType.HoveredSelectedItemWithNoData
                };
                // The definitions are taken from the entry keyed "Slicer" on the result of d().
                List<TableStyleDefinition> list = model.NameTable.StyleSet.Source.d()["Slicer"];
                foreach (TableStyleDefinition item in list)
                {
                    // Only definitions with IsHighlighted set and IsTotal clear are written; every
                    // other definition is skipped entirely and gets no slicerStyle element.
                    if (item.IsTotal || !item.IsHighlighted)
                    {
                        continue;
                    }
                    writer.WriteStartElement("x14", "slicerStyle", null);
                    writer.WriteAttributeString("name", item.Name);
                    List<TableStyleElement> list2 = new List<TableStyleElement>();
                    // Keeps the definition's own element order. The type array only filters, and
                    // the inner break stops at the first match, so each element is added at most
                    // once.
                    foreach (TableStyleElement item2 in item.Elements)
                    {
                        TableStyleElementType[] array2 = array;
                        foreach (TableStyleElementType tableStyleElementType in array2)
                        {
                            if (item2.ElementType == tableStyleElementType)
                            {
                                list2.Add(item2);
                                break;
                            }
                        }
                    }
                    // A definition that passes the filter but has no allowed elements still gets
                    // an empty slicerStyle element; only the slicerStyleElements wrapper is
                    // omitted.
                    if (list2.Count > 0)
                    {
                        writer.WriteStartElement("x14", "slicerStyleElements", null);
                        foreach (TableStyleElement item3 in list2)
                        {
                            writer.WriteStartElement("x14", "slicerStyleElement", null);
                            // The type attribute is the enum name returned by
                            // TableStyleMapper.ToTableElementKind, and dxfId is the element's
                            // stored DxfId written as a decimal.
                            writer.WriteAttributeString("type", TableStyleMapper.ToTableElementKind(item3.ElementType).ToString());
                            System.Xml.XmlWriter xmlWriter = writer;
                            string localName = "dxfId";
                            int num = item3.DxfId;
                            xmlWriter.WriteAttributeString(localName, num.ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the x15 timelineStyles block. It mirrors WriteSlicerStyles, but uses seven
        /// timeline element types, filters definitions on IsStriped instead of IsHighlighted, and
        /// reads the list keyed "Timeline".
        /// </summary>
        private static void WriteTimelineStyles(System.Xml.XmlWriter writer, IWorkbookModel model)
        {
            writer.WriteStartElement("ext");
            writer.WriteAttributeString("uri", "{9260A510-F301-46a8-8635-F512D64BE5F5}");
            writer.WriteAttributeString("xmlns", "x15", null, "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
            writer.WriteStartElement("x15", "timelineStyles", null);
            // When the style set has no timeline name, the default falls back to
            // "TimeSlicerStyleLight1", so the defaultTimelineStyle attribute is always present.
            if (model.NameTable.StyleSet.TimeSlicerStyleName != null)
            {
                writer.WriteAttributeString("defaultTimelineStyle", model.NameTable.StyleSet.TimeSlicerStyleName);
            }
            else
            {
                writer.WriteAttributeString("defaultTimelineStyle", "TimeSlicerStyleLight1");
            }
            if (model.NameTable.StyleSet.Source != null)
            {
                // Only these seven element types are carried into a timeline style; other elements
                // of a definition are dropped.
                TableStyleElementType[] array = new TableStyleElementType[7]
                {
                    TableStyleElementType.TimelineSelectionLabel,
                    TableStyleElementType.TimelineTimeLevel,
                    TableStyleElementType.TimelinePeriodLabels1,
                    TableStyleElementType.TimelinePeriodLabels2,
                    TableStyleElementType.TimelineSelectedTimeBlock,
                    TableStyleElementType.TimelineUnselectedTimeBlock,
                    TableStyleElementType.TimelineSelectedTimeBlockSpace
                };
                List<TableStyleDefinition> list = model.NameTable.StyleSet.Source.d()["Timeline"];
                foreach (TableStyleDefinition item in list)
                {
                    // Definitions with IsTotal set or IsStriped clear are skipped and produce no
                    // timelineStyle element.
                    if (item.IsTotal || !item.IsStriped)
                    {
                        continue;
                    }
                    writer.WriteStartElement("x15", "timelineStyle", null);
                    writer.WriteAttributeString("name", item.Name);
                    List<TableStyleElement> list2 = new List<TableStyleElement>();
                    foreach (TableStyleElement item2 in item.Elements)
                    {
                        TableStyleElementType[] array2 = array;
                        foreach (TableStyleElementType tableStyleElementType in array2)
                        {
                            if (item2.ElementType == tableStyleElementType)
                            {
                                list2.Add(item2);
                                break;
                            }
                        }
                    }
                    // As with slicers, a definition with no matching elements is written as an
                    // empty timelineStyle without a timelineStyleElements wrapper.
                    if (list2.Count > 0)
                    {
                        writer.WriteStartElement("x15", "timelineStyleElements", null);
                        foreach (TableStyleElement item3 in list2)
                        {
                            writer.WriteStartElement("x15", "timelineStyleElement", null);
                            writer.WriteAttributeString("type", TableStyleMapper.ToTableElementKind(item3.ElementType).ToString());
                            System.Xml.XmlWriter xmlWriter = writer;
                            string localName = "dxfId";
                            int num = item3.DxfId;
                            xmlWriter.WriteAttributeString(localName, num.ToString());
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Delegates the whole tableStyles section to TableStylesWriter. It passes the element name
        /// "tableStyles" and the model's style set, and leaves the other two string arguments
        /// empty.
        /// </summary>
        private static void WriteTableStyles(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            WorkbookContext context = document.Events;
            TableStylesWriter.WriteTableStyles(writer, "", "tableStyles", "", context.Model.NameTable.StyleSet);
        }

        private static void WriteColors(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            WorkbookContext context = document.Events;
            // Returns without writing anything when the workbook context is missing.
            if (context == null)
            {
                return;
            }
            // When there is neither an indexed palette nor a recent-colors array, the optional
            // colors element is left out. If either array exists but is empty, an empty colors
            // element is still written.
            if (context.Model.Shapes == null && context.Model.Heights == null)
            {
                return;
            }
            writer.WriteStartElement("colors");
            if (context.Model.Heights != null && context.Model.Heights.Length != 0)
            {
                writer.WriteStartElement("indexedColors");
                // No more than 64 palette entries are written, however long the source array is.
                int num = Math.Min(context.Model.Heights.Length, 64);
                for (int i = 0; i < num; i++)
                {
                    int num2 = context.Model.Heights[i];
                    writer.WriteStartElement("rgbColor");
                    System.Xml.XmlWriter xmlWriter = writer;
                    string localName = "rgb";
                    // Only the low 24 bits are kept and X8 pads the result to eight digits, so the
                    // leading byte is always 00. For example, 0xFF336699 becomes "00336699".
                    int num3 = num2 & 0xFFFFFF;
                    xmlWriter.WriteAttributeString(localName, num3.ToString("X8"));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            // Each recent color goes through WriteColor without includeAuto, so automatic or
            // kind-zero colors leave no child, while the mruColors wrapper is still written.
            if (context.Model.Shapes != null && context.Model.Shapes.Length != 0)
            {
                writer.WriteStartElement("mruColors");
                ThemeColor2[] array = context.Model.Shapes;
                foreach (ThemeColor2 color in array)
                {
                    WriteColor(writer, color, "color");
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The enumeration is materialized first because the count attribute has to be written
        /// before any numFmt child. An empty result omits the numFmts element entirely.
        /// </summary>
        private static void WriteNumberFormats(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            (int, string)[] array = EnumerateNumberFormats(document).ToArray();
            if (array.Length == 0)
            {
                return;
            }
            writer.WriteStartElement("numFmts");
            System.Xml.XmlWriter xmlWriter = writer;
            string localName = "count";
            int num = array.Length;
            // Invariant formatting keeps the count free of culture-specific digits or separators,
            // whatever the thread culture is.
            xmlWriter.WriteAttributeString(localName, num.ToString((IFormatProvider)FormatContext.InvariantFormat));
            (int, string)[] array2 = array;
            for (int i = 0; i < array2.Length; i++)
            {
                var (formatId, formatCode) = array2[i];
                WriteNumberFormat(writer, formatId, formatCode);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Lazily yields (id, code) pairs for the first MinColumn entries of Patterns, and the
        /// array position itself becomes the numFmtId.
        /// </summary>
        private static IEnumerable<(int formatId, string formatCode)> EnumerateNumberFormats(SpreadsheetDocument document)
        {
            IWorkbookModel model = document.Events.Model;
            Dictionary<int, string> customFormats = document.Culture.CustomFormatCodes;
            for (int i = 0; i < model.MinColumn; i++)
            {
                DeferredValueType format = model.Patterns[i];
                // Resolved entries, and entries whose FormulaText is null or empty, are skipped
                // before any custom code is consulted, so a custom code for such an id is never
                // emitted.
                if (format.IsResolved || string.IsNullOrEmpty(format.FormulaText))
                {
                    continue;
                }
                // A code stored in the culture's CustomFormatCodes under the same id takes
                // precedence. Otherwise FormulaText is used unless the entry IsConstant. For
                // example, at i = 170 with FormulaText "0.0%" and no custom code, a non-constant
                // entry yields (170, "0.0%"), while a constant one yields nothing.
                if (customFormats != null && customFormats.TryGetValue(i, out var value))
                {
                    yield return (formatId: i, formatCode: value);
                }
                else if (!format.IsConstant)
                {
                    yield return (formatId: i, formatCode: format.FormulaText);
                }
            }
        }

        private static void WriteNumberFormat(System.Xml.XmlWriter writer, int formatId, string formatCode)
        {
            writer.WriteStartElement("numFmt");
            writer.WriteAttributeString("numFmtId", formatId.ToString((IFormatProvider)FormatContext.InvariantFormat));
            // Strips U+0000 characters, which XML 1.0 cannot represent. With the writer's default
            // character checking, WriteAttributeString would throw on them.
            writer.WriteAttributeString("formatCode", formatCode.Replace("\0", ""));
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the main dxfs list, using MaxRow as both the count and the loop bound over
        /// Formats. The element is written even when the count is zero.
        /// </summary>
        private static void WriteDxfs(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            writer.WriteStartElement("dxfs");
            writer.WriteAttributeString("count", document.Events.Model.MaxRow.ToString((IFormatProvider)FormatContext.InvariantFormat));
            for (int i = 0; i < document.Events.Model.MaxRow; i++)
            {
                CellFormat4 format = document.Events.Model.Formats[i];
                WriteDxf(writer, format, document.Events.Model, document.Culture);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one differential format. Children appear in the order font, numFmt, fill,
        /// alignment, border, protection, which is the order the dxf schema requires. Each child is
        /// written only when its bit is set in appliedFlags and, except for protection, its object
        /// is non-null. A null format produces an empty dxf, so later entries keep their index
        /// positions.
        /// </summary>
        private static void WriteDxf(System.Xml.XmlWriter writer, CellFormat4 format, IWorkbookModel model, FormatContext culture)
        {
            writer.WriteStartElement("dxf");
            if (format != null)
            {
                if ((format.appliedFlags & StyleParts.Font) == StyleParts.Font && format.Font != null)
                {
                    WriteFont(writer, format.Font);
                }
                if ((format.appliedFlags & StyleParts.FormatCode) == StyleParts.FormatCode && format.FormatCode != null)
                {
                    // The id comes from passing the code through model.FindNameIndex and then
                    // culture.GetNumberFormatId. The id and the code are then written together in
                    // one numFmt element inside the dxf.
                    int num = culture.GetNumberFormatId(model.FindNameIndex(format.FormatCode));
                    WriteNumberFormat(writer, num, format.FormatCode);
                }
                if ((format.appliedFlags & StyleParts.Fill) == StyleParts.Fill && format.Fill != null)
                {
                    WriteFill(writer, format.Fill);
                }
                if ((format.appliedFlags & StyleParts.Alignment) == StyleParts.Alignment && format.Alignment != null)
                {
                    WriteAlignment(writer, format.Alignment);
                }
                if ((format.appliedFlags & StyleParts.Border) == StyleParts.Border && format.Border != null)
                {
                    WriteBorder(writer, format.Border);
                }
                // Protection is gated only by its appliedFlags bit, with no null test on
                // format.Protection.
                if ((format.appliedFlags & StyleParts.Protection) == StyleParts.Protection)
                {
                    WriteProtection(writer, format.Protection);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a protection element whose attributes each depend on a bit in Flags. An unset
        /// property is left out rather than written as 0, and the element itself is always written,
        /// even with no attributes.
        /// </summary>
        private static void WriteProtection(System.Xml.XmlWriter writer, CellProtection protection)
        {
            writer.WriteStartElement("protection");
            if ((protection.Flags & ProtectionFlags.Locked) == ProtectionFlags.Locked)
            {
                writer.WriteAttributeString("locked", protection.IsLocked ? "1" : "0");
            }
            if ((protection.Flags & ProtectionFlags.Hidden) == ProtectionFlags.Hidden)
            {
                writer.WriteAttributeString("hidden", protection.IsHidden ? "1" : "0");
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes an alignment element in which each attribute depends on its bit in Flags. Enum
        /// values go through VisibilityConverter.ToXmlName applied to their member names, reading
        /// order is written as its integer value, and numbers use invariant formatting.
        /// </summary>
        private static void WriteAlignment(System.Xml.XmlWriter writer, AlignmentInfo alignment)
        {
            writer.WriteStartElement("alignment");
            if ((alignment.Flags & AlignmentProperties.HAlignment) == AlignmentProperties.HAlignment)
            {
                writer.WriteAttributeString("horizontal", VisibilityConverter.ToXmlName(alignment.Horizontal.ToString()));
            }
            if ((alignment.Flags & AlignmentProperties.VAlignment) == AlignmentProperties.VAlignment)
            {
                writer.WriteAttributeString("vertical", VisibilityConverter.ToXmlName(alignment.Vertical.ToString()));
            }
            if ((alignment.Flags & AlignmentProperties.TextRotation) == AlignmentProperties.TextRotation)
            {
                writer.WriteAttributeString("textRotation", alignment.TextRotation.ToString((IFormatProvider)FormatContext.InvariantFormat));
            }
            if ((alignment.Flags & AlignmentProperties.WrapText) == AlignmentProperties.WrapText)
            {
                writer.WriteAttributeString("wrapText", alignment.WrapText ? "1" : "0");
            }
            if ((alignment.Flags & AlignmentProperties.Indent) == AlignmentProperties.Indent)
            {
                writer.WriteAttributeString("indent", alignment.Indent.ToString((IFormatProvider)FormatContext.InvariantFormat));
            }
            if ((alignment.Flags & AlignmentProperties.JustifyLastLine) == AlignmentProperties.JustifyLastLine)
            {
                writer.WriteAttributeString("justifyLastLine", alignment.JustifyLastLine ? "1" : "0");
            }
            if ((alignment.Flags & AlignmentProperties.ShrinkToFit) == AlignmentProperties.ShrinkToFit)
            {
                writer.WriteAttributeString("shrinkToFit", alignment.ShrinkToFit ? "1" : "0");
            }
            if ((alignment.Flags & AlignmentProperties.ReadingOrder) == AlignmentProperties.ReadingOrder)
            {
                writer.WriteAttributeString("readingOrder", ((int)alignment.ReadingOrder).ToString((IFormatProvider)FormatContext.InvariantFormat));
            }
            if ((alignment.Flags & AlignmentProperties.RelativeIndent) == AlignmentProperties.RelativeIndent)
            {
                writer.WriteAttributeString("relativeIndent", alignment.RelativeIndent.ToString((IFormatProvider)FormatContext.InvariantFormat));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the named cell styles from RichTexts, using ActiveIndex as the count. For each
        /// entry, StartIndex is the style xf it points at and is written as xfId. Length becomes
        /// builtinId when it is non-negative, IsBold adds customBuiltin, IsItalic adds hidden, and
        /// a positive FontSize becomes iLevel.
        /// </summary>
        private static void WriteCellStyles(System.Xml.XmlWriter writer, SpreadsheetDocument document, bool[] usedStyles, Dictionary<int, int> styleIndexMap, bool onlyUsed)
        {
            IWorkbookModel model = document.Events.Model;
            int count = model.ActiveIndex;
            // With no named styles, the optional cellStyles element is omitted.
            if (count == 0)
            {
                return;
            }
            RichTextRun2[] cellStyles = model.RichTexts;
            writer.WriteStartElement("cellStyles");
            writer.WriteAttributeString("count", count.ToString((IFormatProvider)FormatContext.InvariantFormat));
            for (int i = 0; i < count; i++)
            {
                RichTextRun2 style = cellStyles[i];
                // In used-only mode, a style whose xf was dropped, or whose StartIndex lies past
                // the flag array, is skipped so it cannot reference an xf that was not written.
                if (onlyUsed && (style.StartIndex >= usedStyles.Length || !usedStyles[style.StartIndex]))
                {
                    continue;
                }
                writer.WriteStartElement("cellStyle");
                writer.WriteAttributeString("name", style.Text);
                if (onlyUsed)
                {
                    // Reaching this line means usedStyles[StartIndex] is true, and
                    // BuildStyleIndexMap adds a key for every true flag, so the lookup cannot
                    // miss. For example, flags [true, false, true] turn xfId 2 into 1.
                    writer.WriteAttributeString("xfId", styleIndexMap[style.StartIndex].ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                else
                {
                    writer.WriteAttributeString("xfId", style.StartIndex.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                // A negative Length means "no built-in id", so the builtinId attribute is omitted;
                // zero is written.
                if (style.Length >= 0)
                {
                    writer.WriteAttributeString("builtinId", style.Length.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                if (style.IsBold)
                {
                    writer.WriteAttributeString("customBuiltin", "1");
                }
                if (style.IsItalic)
                {
                    writer.WriteAttributeString("hidden", "1");
                }
                if (style.FontSize > 0)
                {
                    writer.WriteAttributeString("iLevel", style.FontSize.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Gives consecutive new positions to the kept style xfs in their original order, which is
        /// exactly the order WriteCellStyleXfs writes them. For example, flags [false, true, false,
        /// true] give {1: 0, 3: 1}. A null input, meaning all style xfs are kept, returns null.
        /// </summary>
        private static Dictionary<int, int> BuildStyleIndexMap(bool[] usedStyles)
        {
            if (usedStyles == null)
            {
                return null;
            }
            Dictionary<int, int> dictionary = new Dictionary<int, int>();
            // num always equals i and is the original index. num2 counts the kept entries so far,
            // which makes it the new index of the next kept entry.
            int num = 0;
            int num2 = 0;
            for (int i = 0; i < usedStyles.Length; i++)
            {
                if (usedStyles[i])
                {
                    dictionary.Add(num, num2);
                    num2++;
                }
                num++;
            }
            return dictionary;
        }

        /// <summary>
        /// Writes the cell formats from Styles, using LastRow as both count and bound. These are
        /// written in full even in used-only mode; only their xfId references change.
        /// </summary>
        private static void WriteCellXfs(System.Xml.XmlWriter writer, SpreadsheetDocument document, Dictionary<int, int> styleIndexMap, bool onlyUsed)
        {
            writer.WriteStartElement("cellXfs");
            writer.WriteAttributeString("count", document.Events.Model.LastRow.ToString((IFormatProvider)FormatContext.InvariantFormat));
            for (int i = 0; i < document.Events.Model.LastRow; i++)
            {
                CellFormatRecord format = document.Events.Model.Styles[i];
                writer.WriteStartElement("xf");
                // Stored number format ids go through the culture's GetNumberFormatId before being
                // written, the same mapping the style xfs use.
                int num = document.Culture.GetNumberFormatId(format.NumberFormatId);
                writer.WriteAttributeString("numFmtId", num.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteAttributeString("fontId", format.FontId.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteAttributeString("fillId", format.FillId.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteAttributeString("borderId", format.BorderId.ToString((IFormatProvider)FormatContext.InvariantFormat));
                // In used-only mode, the xfId is rewritten through the index map. If the
                // referenced style xf was dropped, the attribute is omitted rather than written
                // with an index that no longer exists.
                if (onlyUsed)
                {
                    if (styleIndexMap.ContainsKey(format.StyleXfId))
                    {
                        writer.WriteAttributeString("xfId", styleIndexMap[format.StyleXfId].ToString((IFormatProvider)FormatContext.InvariantFormat));
                    }
                }
                else
                {
                    writer.WriteAttributeString("xfId", format.StyleXfId.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                if (format.QuotePrefix)
                {
                    writer.WriteAttributeString("quotePrefix", "1");
                }
                if (format.PivotButton)
                {
                    writer.WriteAttributeString("pivotButton", "1");
                }
                // Unlike cellStyleXfs, the apply flags here are written only when true, as "1".
                if (format.ApplyNumberFormat)
                {
                    writer.WriteAttributeString("applyNumberFormat", "1");
                }
                if (format.ApplyFont)
                {
                    writer.WriteAttributeString("applyFont", "1");
                }
                if (format.ApplyFill)
                {
                    writer.WriteAttributeString("applyFill", "1");
                }
                if (format.ApplyBorder)
                {
                    writer.WriteAttributeString("applyBorder", "1");
                }
                if (format.ApplyAlignment)
                {
                    writer.WriteAttributeString("applyAlignment", "1");
                }
                if (format.ApplyProtection)
                {
                    writer.WriteAttributeString("applyProtection", "1");
                }
                // Compact runs before Flags is tested, and an alignment or protection with no
                // flags left writes no child element.
                if (format.Alignment != null)
                {
                    format.Alignment.Compact();
                    if (format.Alignment.Flags != 0)
                    {
                        WriteAlignment(writer, format.Alignment);
                    }
                }
                format.Protection.Compact();
                if (format.Protection.Flags != 0)
                {
                    WriteProtection(writer, format.Protection);
                }
                // The extension is added only when HasComplement is set and ComplementIndex is
                // non-negative; a negative index suppresses it even when HasComplement is set.
                if (format.HasComplement && format.ComplementIndex >= 0)
                {
                    WriteXfComplement(writer, format);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a nested extLst/ext/xfComplement inside the current xf, carrying ComplementIndex
        /// as attribute i. The xfpb prefix is declared on ext, and the three WriteEndElement calls
        /// close xfComplement, ext and extLst in that order, which leaves the caller's xf open.
        /// </summary>
        private static void WriteXfComplement(System.Xml.XmlWriter writer, CellFormatRecord format)
        {
            writer.WriteStartElement("extLst");
            writer.WriteStartElement("ext");
            writer.WriteAttributeString("uri", "{C7286773-470A-42A8-94C5-96B5CB345126}");
            writer.WriteAttributeString("xmlns", "xfpb", null, "http://schemas.microsoft.com/office/spreadsheetml/2022/featurepropertybag");
            writer.WriteStartElement("xfpb", "xfComplement", "http://schemas.microsoft.com/office/spreadsheetml/2022/featurepropertybag");
            writer.WriteAttributeString("i", format.ComplementIndex.ToString((IFormatProvider)FormatContext.InvariantFormat));
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the style xfs from NumberFormats, using FirstColumn as the bound. In used-only
        /// mode, entries whose flag is false are skipped, so the kept entries land at the compacted
        /// positions BuildStyleIndexMap assigns.
        /// </summary>
        private static void WriteCellStyleXfs(System.Xml.XmlWriter writer, SpreadsheetDocument document, bool[] usedStyles, bool onlyUsed)
        {
            IWorkbookModel model = document.Events.Model;
            CellRefEntry[] styleXfs = model.NumberFormats;
            writer.WriteStartElement("cellStyleXfs");
            writer.WriteAttributeString("count", model.FirstColumn.ToString((IFormatProvider)FormatContext.InvariantFormat));
            for (int i = 0; i < model.FirstColumn; i++)
            {
                // The bounds test guards the flag array. In used-only mode that array is sized
                // from FirstColumn, so every i in this loop is within it.
                if (onlyUsed && (i >= usedStyles.Length || !usedStyles[i]))
                {
                    continue;
                }
                CellRefEntry styleXf = styleXfs[i];
                writer.WriteStartElement("xf");
                int num = document.Culture.GetNumberFormatId(styleXf.NumberFormatId);
                writer.WriteAttributeString("numFmtId", num.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteAttributeString("fontId", styleXf.FontId.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteAttributeString("fillId", styleXf.FillId.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteAttributeString("borderId", styleXf.BorderId.ToString((IFormatProvider)FormatContext.InvariantFormat));
                // Here the apply flags are written only when false, as "0", the opposite of the
                // convention in WriteCellXfs.
                if (!styleXf.ApplyNumberFormat)
                {
                    writer.WriteAttributeString("applyNumberFormat", "0");
                }
                if (!styleXf.ApplyFont)
                {
                    writer.WriteAttributeString("applyFont", "0");
                }
                if (!styleXf.ApplyFill)
                {
                    writer.WriteAttributeString("applyFill", "0");
                }
                if (!styleXf.ApplyBorder)
                {
                    writer.WriteAttributeString("applyBorder", "0");
                }
                if (!styleXf.ApplyAlignment)
                {
                    writer.WriteAttributeString("applyAlignment", "0");
                }
                if (!styleXf.ApplyProtection)
                {
                    writer.WriteAttributeString("applyProtection", "0");
                }
                if (styleXf.PivotButton)
                {
                    writer.WriteAttributeString("pivotButton", "1");
                }
                if (styleXf.QuotePrefix)
                {
                    writer.WriteAttributeString("quotePrefix", "1");
                }
                // As in WriteCellXfs, alignment and protection are compacted first and written
                // only when some flag bit remains.
                if (styleXf.Alignment != null)
                {
                    styleXf.Alignment.Compact();
                    if (styleXf.Alignment.Flags != 0)
                    {
                        WriteAlignment(writer, styleXf.Alignment);
                    }
                }
                styleXf.Protection.Compact();
                if (styleXf.Protection.Flags != 0)
                {
                    WriteProtection(writer, styleXf.Protection);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes FirstRow borders, each built by CellStyles[i].ToBorder(), compacted, and passed
        /// to WriteBorder.
        /// </summary>
        private static void WriteBorders(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            writer.WriteStartElement("borders");
            int num = document.Events.Model.FirstRow;
            writer.WriteAttributeString("count", num.ToString((IFormatProvider)FormatContext.InvariantFormat));
            for (int i = 0; i < num; i++)
            {
                BorderCollection border = document.Events.Model.CellStyles[i].ToBorder();
                border.Compact();
                // After Compact, the five side bits are forced on, so every border element gets
                // left, right, top, bottom and diagonal children, even empty ones. Vertical and
                // horizontal keep whatever bits Compact left.
                border.Flags |= BorderSides.Left | BorderSides.Right | BorderSides.Top | BorderSides.Bottom | BorderSides.Diagonal;
                WriteBorder(writer, border);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Attributes are written before any child because XmlWriter accepts attributes only until
        /// the first child element starts. The edges then follow the schema's child order: left,
        /// right, top, bottom, diagonal, vertical, horizontal.
        /// </summary>
        private static void WriteBorder(System.Xml.XmlWriter writer, BorderCollection border)
        {
            writer.WriteStartElement("border");
            if ((border.Flags & BorderSides.DiagonalUp) == BorderSides.DiagonalUp)
            {
                writer.WriteAttributeString("diagonalUp", border.DiagonalUp ? "1" : "0");
            }
            if ((border.Flags & BorderSides.DiagonalDown) == BorderSides.DiagonalDown)
            {
                writer.WriteAttributeString("diagonalDown", border.DiagonalDown ? "1" : "0");
            }
            if ((border.Flags & BorderSides.Outline) == BorderSides.Outline)
            {
                writer.WriteAttributeString("outline", border.Outline ? "1" : "0");
            }
            if ((border.Flags & BorderSides.Left) == BorderSides.Left)
            {
                WriteBorderEdge(writer, border.Left, "left");
            }
            if ((border.Flags & BorderSides.Right) == BorderSides.Right)
            {
                WriteBorderEdge(writer, border.Right, "right");
            }
            if ((border.Flags & BorderSides.Top) == BorderSides.Top)
            {
                WriteBorderEdge(writer, border.Top, "top");
            }
            if ((border.Flags & BorderSides.Bottom) == BorderSides.Bottom)
            {
                WriteBorderEdge(writer, border.Bottom, "bottom");
            }
            if ((border.Flags & BorderSides.Diagonal) == BorderSides.Diagonal)
            {
                WriteBorderEdge(writer, border.Diagonal, "diagonal");
            }
            if ((border.Flags & BorderSides.Vertical) == BorderSides.Vertical)
            {
                WriteBorderEdge(writer, border.Vertical, "vertical");
            }
            if ((border.Flags & BorderSides.Horizontal) == BorderSides.Horizontal)
            {
                WriteBorderEdge(writer, border.Horizontal, "horizontal");
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Always writes the edge element, even when it has no style and no color, so a side forced
        /// on by WriteBorders appears as an empty element.
        /// </summary>
        private static void WriteBorderEdge(System.Xml.XmlWriter writer, BorderEdge edge, string elementName)
        {
            writer.WriteStartElement(elementName);
            // A style whose enum value is zero is left out, the same as a style whose flag bit is
            // clear.
            if ((edge.Flags & BorderPartFlags.Style) == BorderPartFlags.Style && edge.Style != 0)
            {
                writer.WriteAttributeString("style", VisibilityConverter.ToXmlName(edge.Style.ToString()));
            }
            if ((edge.Flags & BorderPartFlags.Color) == BorderPartFlags.Color)
            {
                ThemeColor2 color = edge.Color;
                // An edge color of kind None is turned into Auto and written with includeAuto, so
                // a flagged color produces auto="1" instead of disappearing.
                if (color.Kind == ColorKind.None)
                {
                    color.Kind = ColorKind.Auto;
                }
                WriteColor(writer, color, "color", includeAuto: true);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes ColumnCount fills taken from the model's Fonts array, with each entry treated as
        /// a SortFormat.
        /// </summary>
        private static void WriteFills(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            writer.WriteStartElement("fills");
            int num = document.Events.Model.ColumnCount;
            writer.WriteAttributeString("count", num.ToString((IFormatProvider)FormatContext.InvariantFormat));
            for (int i = 0; i < num; i++)
            {
                SortFormat fill = document.Events.Model.Fonts[i];
                PatternFill patternFill = fill as PatternFill;
                // A solid pattern fill is normalized on the object returned by Clone, and that
                // object is compacted and written in place of the stored one.
                if (patternFill != null && patternFill.PatternType == PatternType2.Solid)
                {
                    patternFill = patternFill.Clone() as PatternFill;
                    patternFill.NormalizeSolid();
                    fill = patternFill;
                }
                fill.Compact();
                WriteFill(writer, fill);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Matches exact runtime types only. A subclass of PatternFill or GradientFill3, like any
        /// other type, gets an empty fill element.
        /// </summary>
        private static void WriteFill(System.Xml.XmlWriter writer, SortFormat fill)
        {
            writer.WriteStartElement("fill");
            if (typeof(PatternFill) == fill.GetType())
            {
                PatternFill patternFill = fill as PatternFill;
                writer.WriteStartElement("patternFill");
                if ((patternFill.Flags & FillParts.PatterType) == FillParts.PatterType)
                {
                    writer.WriteAttributeString("patternType", VisibilityConverter.ToXmlName(patternFill.PatternType.ToString()));
                }
                if ((patternFill.Flags & FillParts.Foreground) == FillParts.Foreground)
                {
                    // Fill colors pass includeAuto, so automatic foreground and background colors
                    // are written as auto="1".
                    WriteColor(writer, patternFill.ForegroundColor, "fgColor", includeAuto: true);
                }
                if ((patternFill.Flags & FillParts.Background) == FillParts.Background)
                {
                    WriteColor(writer, patternFill.BackgroundColor, "bgColor", includeAuto: true);
                }
                writer.WriteEndElement();
            }
            else if (typeof(GradientFill3) == fill.GetType())
            {
                GradientFill3 gradientFill = fill as GradientFill3;
                writer.WriteStartElement("gradientFill");
                // Gradient attributes are written only when non-zero, so a zero value is left to
                // the reader's default.
                if (gradientFill.GradientType != 0)
                {
                    writer.WriteAttributeString("type", VisibilityConverter.ToXmlName(gradientFill.GradientType.ToString()));
                }
                if (gradientFill.Degree != 0.0)
                {
                    writer.WriteAttributeString("degree", gradientFill.Degree.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                if (gradientFill.Left != 0.0)
                {
                    writer.WriteAttributeString("left", gradientFill.Left.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                if (gradientFill.Right != 0.0)
                {
                    writer.WriteAttributeString("right", gradientFill.Right.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                if (gradientFill.Top != 0.0)
                {
                    writer.WriteAttributeString("top", gradientFill.Top.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                if (gradientFill.Bottom != 0.0)
                {
                    writer.WriteAttributeString("bottom", gradientFill.Bottom.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                if (gradientFill.Stops != null && gradientFill.Stops.Count > 0)
                {
                    foreach (GradientStop3 stop in gradientFill.Stops)
                    {
                        WriteGradientStop(writer, stop);
                    }
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void WriteGradientStop(System.Xml.XmlWriter writer, GradientStop3 stop)
        {
            writer.WriteStartElement("stop");
            // -1.0 marks a stop with no position. Equals compares exactly, so only that value
            // suppresses the attribute.
            if (!stop.Position.Equals(-1.0))
            {
                writer.WriteAttributeString("position", stop.Position.ToString((IFormatProvider)FormatContext.InvariantFormat));
            }
            // The stop color is written without includeAuto, so an automatic color yields a stop
            // element with no color child.
            WriteColor(writer, stop.Color, "color");
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes RowCount fonts taken from the model's Borders array, compacting each one before
        /// it is written.
        /// </summary>
        private static void WriteFonts(System.Xml.XmlWriter writer, SpreadsheetDocument document)
        {
            writer.WriteStartElement("fonts");
            writer.WriteAttributeString("count", document.Events.Model.RowCount.ToString((IFormatProvider)FormatContext.InvariantFormat));
            for (int i = 0; i < document.Events.Model.RowCount; i++)
            {
                FontInfo2 font = document.Events.Model.Borders[i];
                font.Compact();
                WriteFont(writer, font);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each child is written only when its Flags bit is set. Boolean properties use bare
        /// elements: a set flag with a true value writes &lt;b/&gt;, and a set flag with a false
        /// value writes &lt;b val="0"/&gt;.
        /// </summary>
        private static void WriteFont(System.Xml.XmlWriter writer, FontInfo2 font)
        {
            writer.WriteStartElement("font");
            if ((font.Flags & FontProperties.Bold) == FontProperties.Bold)
            {
                writer.WriteStartElement("b");
                if (!font.Bold)
                {
                    writer.WriteAttributeString("val", "0");
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Italic) == FontProperties.Italic)
            {
                writer.WriteStartElement("i");
                if (!font.Italic)
                {
                    writer.WriteAttributeString("val", "0");
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Strike) == FontProperties.Strike)
            {
                writer.WriteStartElement("strike");
                if (!font.Strike)
                {
                    writer.WriteAttributeString("val", "0");
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Condense) == FontProperties.Condense)
            {
                writer.WriteStartElement("condense");
                if (!font.Condense)
                {
                    writer.WriteAttributeString("val", "0");
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Extend) == FontProperties.Extend)
            {
                writer.WriteStartElement("extend");
                if (!font.Extend)
                {
                    writer.WriteAttributeString("val", "0");
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Outline) == FontProperties.Outline)
            {
                writer.WriteStartElement("outline");
                if (!font.Outline)
                {
                    writer.WriteAttributeString("val", "0");
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Shadow) == FontProperties.Shadow)
            {
                writer.WriteStartElement("shadow");
                if (!font.Shadow)
                {
                    writer.WriteAttributeString("val", "0");
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Underline) == FontProperties.Underline)
            {
                writer.WriteStartElement("u");
                // A single underline is written as a bare u element; any other kind carries its
                // converted name in val.
                if (font.Underline != UnderlineType.Single)
                {
                    writer.WriteAttributeString("val", VisibilityConverter.ToXmlName(font.Underline.ToString()));
                }
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.VertAlign) == FontProperties.VertAlign)
            {
                writer.WriteStartElement("vertAlign");
                writer.WriteAttributeString("val", VisibilityConverter.ToXmlName(font.VerticalAlignment.ToString()));
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Size) == FontProperties.Size)
            {
                writer.WriteStartElement("sz");
                writer.WriteAttributeString("val", font.Size.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Color) == FontProperties.Color)
            {
                WriteColor(writer, font.Color, "color");
            }
            if ((font.Flags & FontProperties.Name) == FontProperties.Name)
            {
                writer.WriteStartElement("name");
                // The decoded name is assigned back to font.Name, so writing changes the font
                // object, and a later write passes the already decoded name to TextDecoder.Decode
                // again.
                font.Name = TextDecoder.Decode(font.Name);
                writer.WriteAttributeString("val", font.Name);
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Family) == FontProperties.Family)
            {
                writer.WriteStartElement("family");
                // Family and charset are written as invariant decimal numbers.
                writer.WriteAttributeString("val", font.Family.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.CharSet) == FontProperties.CharSet)
            {
                writer.WriteStartElement("charset");
                writer.WriteAttributeString("val", font.CharSet.ToString((IFormatProvider)FormatContext.InvariantFormat));
                writer.WriteEndElement();
            }
            if ((font.Flags & FontProperties.Scheme) == FontProperties.Scheme)
            {
                writer.WriteStartElement("scheme");
                writer.WriteAttributeString("val", VisibilityConverter.ToXmlName(font.Scheme.ToString()));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one color element named elementName, or nothing at all. A kind with value zero
        /// writes nothing, and Auto is written only when includeAuto is true. Index and theme
        /// values are written as decimals, RGB as hex, and Auto as auto="1"; a non-zero tint is
        /// added to any of them.
        /// </summary>
        public static void WriteColor(System.Xml.XmlWriter writer, ThemeColor2 color, string elementName, bool includeAuto = false)
        {
            if (color.Kind != 0 && (!(color.Kind == ColorKind.Auto) || includeAuto))
            {
                writer.WriteStartElement(elementName);
                switch (color.Kind)
                {
                    case ColorKind.Index:
                        writer.WriteAttributeString("indexed", color.Value.ToString((IFormatProvider)FormatContext.InvariantFormat));
                        break;
                    case ColorKind.RGB:
                        {
                            // The alpha is the top byte. Masking with 0xFF after the shift removes
                            // the sign extension that an arithmetic right shift gives negative int
                            // values.
                            int num = (color.Value >> 24) & 0xFF;
                            if (num != 255)
                            {
                                int num2 = (color.Value >> 16) & 0xFF;
                                int num3 = (color.Value >> 8) & 0xFF;
                                int num4 = color.Value & 0xFF;
                                // Translucent colors are flattened onto white with c' = 255 - a +
                                // a/255 * c, rounded. For example, 0x80FF0000 has a = 128, so red
                                // stays 255 while green and blue become 127, written as FFFF7F7F;
                                // alpha 0 gives pure white.
                                num2 = (int)Math.Round(255 - num + num / 255.0 * num2);
                                num3 = (int)Math.Round(255 - num + num / 255.0 * num3);
                                num4 = (int)Math.Round(255 - num + num / 255.0 * num4);
                                // The long constant makes the OR a positive long, so the result
                                // prints as eight hex digits that begin with FF.
                                writer.WriteAttributeString("rgb", (((num2 << 16) | (num3 << 8) | num4) | 0xFF000000L).ToString("X"));
                            }
                            else
                            {
                                // An opaque value has its top bit set and is negative as an int.
                                // Hex formatting shows its two's-complement bits, so the eight
                                // digits again begin with FF.
                                writer.WriteAttributeString("rgb", color.Value.ToString("X"));
                            }
                            break;
                        }
                    case ColorKind.Theme:
                        writer.WriteAttributeString("theme", color.Value.ToString((IFormatProvider)FormatContext.InvariantFormat));
                        break;
                    case ColorKind.Auto:
                        writer.WriteAttributeString("auto", "1");
                        break;
                }
                // Tint applies to every kind that reached this point; a zero tint is omitted.
                if (color.Tint != 0.0)
                {
                    writer.WriteAttributeString("tint", color.Tint.ToString((IFormatProvider)FormatContext.InvariantFormat));
                }
                writer.WriteEndElement();
            }
        }
    }
}
