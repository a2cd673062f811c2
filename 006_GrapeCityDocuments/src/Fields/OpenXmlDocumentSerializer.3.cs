/*
 * Converts tab stops, paragraph-mark run properties and section page setup between Open XML
 * WordprocessingML elements and the document model, in both directions. Read methods walk child
 * elements by local name and either map each one onto a model property or keep a deep clone as a
 * ClonedElement, so revision, conflict and math markup survives without being interpreted. Write
 * methods rebuild elements from model values and turn those clones back into elements.
 * ReadSectionProperties reads into currentSection's page setup, so that field must already be set,
 * and it sets the shared isApplyingSection flag. Write methods return null when there is nothing
 * to emit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using GrapeCity.Documents.Word;
using Paragraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using TabStop = DocumentFormat.OpenXml.Wordprocessing.TabStop;
using PageSize = DocumentFormat.OpenXml.Wordprocessing.PageSize;
using PageMargin = DocumentFormat.OpenXml.Wordprocessing.PageMargin;
using Columns = DocumentFormat.OpenXml.Wordprocessing.Columns;
using PageBorders = DocumentFormat.OpenXml.Wordprocessing.PageBorders;
using DocGrid = DocumentFormat.OpenXml.Wordprocessing.DocGrid;
using LineNumberType = DocumentFormat.OpenXml.Wordprocessing.LineNumberType;
using PageNumberType = DocumentFormat.OpenXml.Wordprocessing.PageNumberType;
using PaperSource = DocumentFormat.OpenXml.Wordprocessing.PaperSource;
using EndnoteProperties = DocumentFormat.OpenXml.Wordprocessing.EndnoteProperties;
using FootnoteProperties = DocumentFormat.OpenXml.Wordprocessing.FootnoteProperties;
using HeaderReference = DocumentFormat.OpenXml.Wordprocessing.HeaderReference;
using FooterReference = DocumentFormat.OpenXml.Wordprocessing.FooterReference;
using TextDirection = DocumentFormat.OpenXml.Wordprocessing.TextDirection;
using SectionProperties = DocumentFormat.OpenXml.Wordprocessing.SectionProperties;
using ParagraphProperties = DocumentFormat.OpenXml.Wordprocessing.ParagraphProperties;

namespace GrapeCity.Documents.Fields
{
    internal partial class OpenXmlDocumentSerializer
    {
        /// <summary>
        /// Maps the model's text flow direction to the Open XML enumeration; any value not listed,
        /// including plain left-to-right top-to-bottom, falls through to the default.
        /// </summary>
        private TextDirectionValues ToTextDirection(TextFlowDirection v)
        {
            switch (v)
            {
                case TextFlowDirection.BottomToTopLeftToRight:
                    return TextDirectionValues.BottomToTopLeftToRight;
                case TextFlowDirection.LeftToRightTopToBottomRotated:
                    return TextDirectionValues.LefttoRightTopToBottomRotated;
                case TextFlowDirection.TopToBottomLeftToRightRotated:
                    return TextDirectionValues.TopToBottomLeftToRightRotated;
                case TextFlowDirection.TopToBottomRightToLeftRotated:
                    return TextDirectionValues.TopToBottomRightToLeftRotated;
                case TextFlowDirection.TopToBottomRightToLeft:
                    return TextDirectionValues.TopToBottomRightToLeft;
                default:
                    return TextDirectionValues.LefToRightTopToBottom;
            }
        }

        /// <summary>
        /// Merges tab elements into an existing collection without adding stops: an element only
        /// changes a stop already found at its position, and elements with no matching stop are
        /// skipped. Positions arrive in twips and are converted to points before lookup, so a
        /// position of 720 twips matches a stop at 36 pt.
        /// </summary>
        private void CopyTabs(Tabs tabs, TabStopCollection tsc)
        {
            if (tabs == null)
                return;
            foreach (OpenXmlElement ele in tabs.Elements())
            {
                TabStop ts = ele as TabStop;
                // A tab element with no position cannot be matched to any stop, so it is ignored.
                if (ts == null || ts.Position == null)
                    continue;
                float pos = FromTwipToPoint(ts.Position.Value);
                // When the position is marked deleted in the collection, the raw element is kept
                // as revision data instead of changing the stop's alignment or leader.
                bool del = tsc.IsDeleted(pos);
                var itm = tsc.InternalGetWithoutDeleted(pos);
                if (del && itm != null)
                {
                    // The revision list is created on first use and assigned back, so later
                    // elements at the same position add to it rather than replace it.
                    var itms = itm.RevisionItemsProperties ?? new List<ClonedElement>();
                    itms.Add(new ClonedElement(ele.CloneNode(true)));
                    itm.RevisionItemsProperties = itms;
                }
                else if (itm != null)
                {
                    // Start and End fold into Left and Right, and Number becomes List; a value not
                    // listed leaves the current alignment as it is.
                    if (ts.Val != null)
                    {
                        switch (ts.Val.Value)
                        {
                            case TabStopValues.Clear:
                                itm.Alignment = TabStopAlignment.Clear;
                                break;
                            case TabStopValues.Left:
                            case TabStopValues.Start:
                                itm.Alignment = TabStopAlignment.Left;
                                break;
                            case TabStopValues.Center:
                                itm.Alignment = TabStopAlignment.Center;
                                break;
                            case TabStopValues.Right:
                            case TabStopValues.End:
                                itm.Alignment = TabStopAlignment.Right;
                                break;
                            case TabStopValues.Decimal:
                                itm.Alignment = TabStopAlignment.Decimal;
                                break;
                            case TabStopValues.Bar:
                                itm.Alignment = TabStopAlignment.Bar;
                                break;
                            case TabStopValues.Number:
                                itm.Alignment = TabStopAlignment.List;
                                break;
                        }
                    }
                    // The leader is copied only when the element carries one, so an existing
                    // leader is otherwise kept.
                    if (ts.Leader != null)
                        itm.Leader = ts.Leader.Value;
                }
            }
        }
        /// <summary>
        /// Builds a tabs element from the stops not marked deleted, returning null when none
        /// remain, so callers can leave out an empty tabs element.
        /// </summary>
        private Tabs CreateTabs(TabStopCollection tsc)
        {
            var cc = tsc.Where(ts=>!ts.IsDeleted).ToArray();
            if (cc == null || cc.Length == 0)
                return null;
            Tabs ret = new Tabs();
            foreach(var c in cc)
            {
                TabStop ts = ret.AppendChild(new TabStop());
                // Converts points back to twips, reversing the conversion done in CopyTabs.
                ts.Position = (Int32Value)FromPointToTwip(c.Position);
                switch (c.Alignment)
                {
                    case TabStopAlignment.Clear:
                        ts.Val = TabStopValues.Clear;
                        break;
                    case TabStopAlignment.Left:
                        ts.Val = TabStopValues.Left;
                        break;
                    case TabStopAlignment.Center:
                        ts.Val = TabStopValues.Center;
                        break;
                    case TabStopAlignment.Right:
                        ts.Val = TabStopValues.Right;
                        break;
                    case TabStopAlignment.Decimal:
                        ts.Val = TabStopValues.Decimal;
                        break;
                    case TabStopAlignment.Bar:
                        ts.Val = TabStopValues.Bar;
                        break;
                    case TabStopAlignment.List:
                        ts.Val = TabStopValues.Number;
                        break;
                }
                // A leader is written only when the stop reports one, so stops without a leader
                // get no leader attribute.
                if (c.HasLeader)
                    ts.Leader = c.Leader;

                // Revision clones are appended right after their own stop, so each stop is
                // followed in the output by the elements recorded for it.
                if (c.RevisionItemsProperties != null)
                {
                    foreach(var rev in c.RevisionItemsProperties)
                    {
                        ret.AppendChild(rev.ToWordProcKindElement().Object as OpenXmlElement);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Clones revision, conflict, move, math and property-change children whole onto the mark;
        /// every other child is treated as run formatting and applied to the mark's font. If a
        /// local name repeats, the last element wins.
        /// </summary>
        private void ReadParagraphMark(OpenXmlElement element, ParagraphMark mark)
        {
            foreach (OpenXmlElement ele in element.Elements())
            {
                switch (ele.LocalName)
                {
                    case "conflictDel":
                        mark.ConflictDeletion = new ClonedElement(ele.CloneNode(true));
                        break;
                    case "conflictIns":
                        mark.ConflictInsertion = new ClonedElement(ele.CloneNode(true));
                        break;
                    case "ins":
                        mark.Insertion = new ClonedElement(ele.CloneNode(true));
                        break;
                    case "del":
                        mark.Deletion = new ClonedElement(ele.CloneNode(true));
                        break;
                    case "moveFrom":
                        mark.MoveFrom = new ClonedElement(ele.CloneNode(true));
                        break;
                    case "moveTo":
                        mark.MoveTo = new ClonedElement(ele.CloneNode(true));
                        break;
                    case "oMath":
                        mark.OfficeMath = new ClonedElement(ele.CloneNode(true));
                        break;
                    case "rPrChange":
                        mark.PropertiesChange = new ClonedElement(ele.CloneNode(true));
                        break;
                    default:
                        ApplyRunPropertiesOptions(ele, mark.Font, mark);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the paragraph mark's run properties from the mark's formatting plus its stored
        /// clones, returning null when there is neither formatting nor any clone.
        /// </summary>
        private ParagraphMarkRunProperties CreateParagraphMarkRunProperties(ParagraphMark mark)
        {
            List<OpenXmlElement> ls = new List<OpenXmlElement>();
            var rp = CreateParagraphMarkRunPropertiesOptionsMain(mark);
            if (rp != null)
                ls.AddRange(rp.ChildElements.Select(p => p.CloneNode(true)));
            if (mark.ConflictDeletion != null)
                ls.Add((OpenXmlElement)mark.ConflictDeletion.ToWordProcKindElement().Object);
            if (mark.ConflictInsertion != null)
                ls.Add((OpenXmlElement)mark.ConflictInsertion.ToWordProcKindElement().Object);
            if (mark.Insertion != null)
                ls.Add((OpenXmlElement)mark.Insertion.ToWordProcKindElement().Object);
            if (mark.MoveFrom != null)
                ls.Add((OpenXmlElement)mark.MoveFrom.ToWordProcKindElement().Object);
            if (mark.MoveTo != null)
                ls.Add((OpenXmlElement)mark.MoveTo.ToWordProcKindElement().Object);
            if (mark.OfficeMath != null)
                ls.Add((OpenXmlElement)mark.OfficeMath.ToWordProcKindElement().Object);
            if (mark.PropertiesChange != null)
                ls.Add((OpenXmlElement)mark.PropertiesChange.ToWordProcKindElement().Object);
            if (mark.Deletion != null)
                ls.Add((OpenXmlElement)mark.Deletion.ToWordProcKindElement().Object);
            // With nothing to write, returning null lets the caller omit the element instead of
            // writing an empty one.
            if (ls.Count == 0)
                return null;
            ParagraphMarkRunProperties pmrp = new ParagraphMarkRunProperties();
            // Sorting by ElementOrderKeys puts the children in the order those keys define, so the
            // order in which they were added above, such as Deletion last, does not decide where
            // they end up.
            ls.Sort(new ElementOrderComparer(new ElementOrderKeys()));
            pmrp.Append(ls);
            return pmrp;
        }

        /// <summary>
        /// Reads a sectPr element: revision ids go to the section argument, while the
        /// form-protection flag and every other child go to currentSection and its page setup.
        /// </summary>
        private void ReadSectionProperties(SectionProperties ele, Section section)
        {
            if (ele == null)
                return;
            // The shared flag is raised before any child is read and stays set when this method
            // returns.
            isApplyingSection = true;
            // The page setup comes from currentSection, not from the section argument, so both
            // must refer to the same section for the read to stay consistent.
            PageSetup pageSetup = currentSection.PageSetup;
            int ri;
            // Revision ids are hexadecimal text; "00A1B2C3" parses to 10597059. Text that does not
            // parse leaves the id unchanged, and eight-digit values with the top bit set parse as
            // negative numbers.
            if (ele.RsidR != null && int.TryParse(ele.RsidR, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ri))
                section.RevisionId.AdditionId = ri;
            if (ele.RsidDel != null && int.TryParse(ele.RsidDel, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ri))
                section.RevisionId.DeletionId = ri;
            if (ele.RsidSect != null && int.TryParse(ele.RsidSect, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ri))
                section.RevisionId.PropertiesId = ri;
            if (ele.RsidRPr != null && int.TryParse(ele.RsidRPr, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ri))
                section.RevisionId.MarkerPropertiesId = ri;
            foreach (OpenXmlElement oXmlE in ele.Elements())
            {
                if (oXmlE.LocalName == "formProt")
                {
                    var fp = oXmlE as FormProtection;
                    if (fp != null)
                    {
                        var ofv = fp.Val;
                        // Follows the on/off rule: a formProt element with no value means on, so
                        // only an explicit false clears protection.
                        currentSection.ProtectedForForms = ofv == null || ofv.Value;
                    }
                }
                else
                    ReadPageSetupElement(oXmlE, pageSetup);
            }
        }

        /// <summary>
        /// Dispatches one sectPr child by local name; unknown names are ignored, and a child whose
        /// typed cast fails is skipped. Most composite children are handed to
        /// ApplySectionProperties helpers, which receive the result of an "as" cast and so may be
        /// given null.
        /// </summary>
        private void ReadPageSetupElement(OpenXmlElement ele, PageSetup pageSetup)
        {
            switch (ele.LocalName)
            {
                case "bidi":
                    var bidi = ele as BiDi;
                    if (bidi == null)
                        break;
                    var bv = bidi.Val;
                    // As with the other on/off toggles here, a missing value counts as true.
                    pageSetup.Bidi = bv == null || bv.Value;
                    break;
                case "type":
                    var sectionType = ele as SectionType;
                    if (sectionType == null)
                        break;
                    var val = sectionType.Val;
                    // Section type and vertical alignment need an explicit value; an element
                    // without one leaves the page setup unchanged.
                    if (val == null)
                        break;
                    pageSetup.SectionStart = val.Value;
                    break;
                case "noEndnote":
                    var noEndnote = ele as NoEndnote;
                    if (noEndnote == null)
                        break;
                    var nev = noEndnote.Val;
                    pageSetup.SuppressEndnotes = nev == null || nev.Value;
                    break;
                case "titlePg":
                    var titlePage = ele as TitlePage;
                    if (titlePage == null)
                        break;
                    var titlePageVal = titlePage.Val;
                    pageSetup.DifferentFirstPageHeaderFooter = titlePageVal == null || titlePageVal.Value;
                    break;
                case "rtlGutter":
                    var gutterOnRight = ele as GutterOnRight;
                    if (gutterOnRight == null)
                        break;
                    var valR = gutterOnRight.Val;
                    // A bare rtlGutter element puts the gutter on the right; only an explicit
                    // false sets it to the left.
                    pageSetup.Margin.GutterPosition = valR == null || valR.Value ? GutterPosition.Right : GutterPosition.Left;
                    break;
                case "vAlign":
                    var vAlign = ele as VerticalTextAlignmentOnPage;
                    if (vAlign == null)
                        break;
                    var vAlignVal = vAlign.Val;
                    if (vAlignVal == null)
                        break;
                    pageSetup.VerticalAlignment = vAlignVal.Value;
                    break;
                case "textDirection":
                    // The converter returns a nullable value; null, such as from a failed cast,
                    // leaves the current direction in place.
                    var textDirection = ToPageTextFlowDirection(ele as TextDirection);
                    if (textDirection == null)
                        break;
                    pageSetup.TextFlowDirection = (TextFlowDirection)textDirection;
                    break;
                case "footnoteColumns":
                    var footnoteColumns = ele as DocumentFormat.OpenXml.Office2013.Word.FootnoteColumns;
                    if (footnoteColumns == null)
                        break;
                    // Footnote column count is taken only when given; otherwise the existing
                    // layout value remains.
                    if (footnoteColumns.Val != null)
                        pageSetup.FootnoteOptions.LayoutColumns = footnoteColumns.Val;
                    break;
                case "pgSz":
                    ApplySectionPropertiesPage(ele as PageSize, pageSetup.Size);
                    break;
                case "pgMar":
                    ApplySectionPropertiesMargin(ele as PageMargin, pageSetup.Margin);
                    break;
                case "cols":
                    ApplySectionPropertiesColumns(ele as Columns, pageSetup.TextColumns);
                    break;
                case "pgBorders":
                    ApplySectionPropertiesBorders(ele as PageBorders, pageSetup.Borders);
                    break;
                case "docGrid":
                    ApplySectionPropertiesGrid(ele as DocGrid, pageSetup.Grid);
                    break;
                case "lnNumType":
                    ApplySectionPropertiesLine(ele as LineNumberType, pageSetup.LineNumbering);
                    break;
                case "pgNumType":
                    ApplySectionPropertiesPageNumbering(ele as PageNumberType, pageSetup.PageNumbering);
                    break;
                case "paperSrc":
                    ApplySectionPropertiesPaperSource(ele as PaperSource, pageSetup.PaperSource);
                    break;
                case "endnotePr":
                    ApplySectionPropertiesEndnoteOptions(ele as EndnoteProperties, pageSetup.EndnoteOptions);
                    break;
                case "footnotePr":
                    ApplySectionPropertiesFootnoteOptions(ele as FootnoteProperties, pageSetup.FootnoteOptions);
                    break;
                case "headerReference":
                    ApplySectionPropertiesHeader(ele as HeaderReference, pageSetup.HeaderFooter);
                    break;
                case "footerReference":
                    ApplySectionPropertiesFooter(ele as FooterReference, pageSetup.HeaderFooter);
                    break;
                case "printerSettings":
                    // Printer settings and section property changes are kept as deep clones rather
                    // than mapped onto model properties.
                    pageSetup.PrinterSettings = new ClonedElement(ele.CloneNode(true));
                    break;
                case "sectPrChange":
                    pageSetup.PropertiesChange = new ClonedElement(ele.CloneNode(true));
                    break;
            }
        }

        /// <summary>
        /// Ensures the paragraph has paragraph properties, then sets their section properties to
        /// ones newly built from the section, replacing any already there, and returns what was
        /// set.
        /// </summary>
        private SectionProperties AttachSectionProperties(
            Paragraph p, Section section)
        {
            if (p.ParagraphProperties == null)
                p.ParagraphProperties = new ParagraphProperties();
            p.ParagraphProperties.SectionProperties = CreateSectionPropertiesOptions(section);
            return p.ParagraphProperties.SectionProperties;
        }
    }
}
