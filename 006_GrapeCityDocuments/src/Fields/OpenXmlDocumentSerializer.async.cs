/*
 * Converts paragraph-level WordprocessingML from the Open XML SDK into the document model and
 * back, covering legacy numbering indents, picture bullets in the numbering part, and paragraph
 * properties. On read, each child of a properties element is routed by its local name to the
 * matching ParagraphFormat setting. Elements with no model counterpart are kept as deep-cloned
 * copies so they can be written back unchanged. On write, a ParagraphProperties element is built
 * lazily and stays null when there is nothing to emit. Reading a sectPr inside a paragraph
 * replaces the shared currentSection field, so paragraphs have to be read in document order.
 */
namespace GrapeCity.Documents.Fields
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Wordprocessing;
    using System.Globalization;
    using System.Linq;
    using W = DocumentFormat.OpenXml.Wordprocessing;
    using Section = GrapeCity.Documents.Word.Section;
    using ParagraphFormat = GrapeCity.Documents.Word.ParagraphFormat;
    using ListTemplateCollection = GrapeCity.Documents.Word.ListTemplateCollection;
    using PictureBullet = GrapeCity.Documents.Word.PictureBullet;
    using GcParagraph = GrapeCity.Documents.Word.Paragraph;
    using SectionStart = GrapeCity.Documents.Word.SectionStart;
    using TextFlowDirection = GrapeCity.Documents.Word.TextFlowDirection;
    using CnfStyle = GrapeCity.Documents.Word.CnfStyle;

    partial class OpenXmlDocumentSerializer
    {
        /// <summary>
        /// Copies legacy numbering indents into the format. Each attribute is parsed on its own
        /// with the invariant culture, so a decimal point is always '.', and a value that does not
        /// parse leaves its indent unchanged.
        /// </summary>
        void ApplyLegacyNumbering(LegacyNumbering numbering, ParagraphFormat format)
        {
            if (numbering == null)
                return;
            // Only an explicit Legacy="false" stops the import; a missing attribute (null) is
            // handled as legacy numbering.
            if (numbering.Legacy != null && numbering.Legacy == false)
                return;

            // One variable is reused for both parses; it is read only after a successful TryParse.
            float value;
            if (numbering.LegacyIndent != null)
            {
                if (float.TryParse(numbering.LegacyIndent, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    format.Indentation.FirstLineIndent = TwipsToPoints(value);
                }
            }
            if (numbering.LegacySpace != null)
            {
                if (float.TryParse(numbering.LegacySpace, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    format.Indentation.LeftIndent = TwipsToPoints(value);
                }
            }
        }

        /// <summary>
        /// Builds a PictureBullet, reads its pict or drawing child into it, and adds it to the
        /// template collection. A bullet with no id is skipped and never reaches the collection.
        /// </summary>
        void ImportPictureBullet(NumberingPictureBullet source, ListTemplateCollection templates, bool inUse)
        {
            if (source == null)
                return;
            if (source.NumberingPictureBulletId == null)
                return;

            PictureBullet bullet = new PictureBullet(templates.Document);
            // IsLoading stays true while the children are imported and is cleared just before the
            // bullet is added to the collection.
            bullet.IsLoading = true;
            bullet.IsInUse = inUse;
            bullet.Id = source.NumberingPictureBulletId;
            foreach (var child in source.Elements<OpenXmlElement>())
                ImportPictureBulletElement(child, bullet, inUse);

            bullet.IsLoading = false;
            templates.PictureBullets.AddInternal(bullet);
        }

        /// <summary>
        /// Child elements other than pict and drawing are ignored. A drawing is stored as a deep
        /// clone that is detached from the source tree.
        /// </summary>
        void ImportPictureBulletElement(OpenXmlElement element, PictureBullet bullet, bool inUse)
        {
            switch (element.LocalName)
            {
                case "pict":
                    // The as-cast yields null if the pict element is not a PictureBulletBase.
                    ImportPictureBulletBase(element as PictureBulletBase, bullet, inUse);
                    return;
                case "drawing":
                    bullet.DrawingElement = new ClonedElement(element.CloneNode(true));
                    return;
            }
        }

        /// <summary>
        /// Writes only bullets whose IsInUse is true, so a bullet imported with inUse false is not
        /// written back. A null collection writes nothing.
        /// </summary>
        void AddPictureBullets(Numbering numbering, ListTemplateCollection templates)
        {
            if (templates.PictureBullets == null)
                return;
            foreach (var bullet in templates.PictureBullets.Where(x => x.IsInUse == true))
                numbering.AppendChild(CreatePictureBulletElement(bullet));
        }

        /// <summary>
        /// A stored drawing takes priority; the pict form is built only when no drawing was
        /// imported.
        /// </summary>
        NumberingPictureBullet CreatePictureBulletElement(PictureBullet bullet)
        {
            var element = new NumberingPictureBullet();
            element.NumberingPictureBulletId = bullet.Id;

            if (bullet.DrawingElement != null)
                element.Drawing = (Drawing)bullet.DrawingElement.Clone().Element;
            else
                element.PictureBulletBase = CreatePictureBulletBase(bullet);

            return element;
        }

        /// <summary>
        /// Reads each child of a paragraph's pPr into the paragraph's format, style id and
        /// paragraph mark.
        /// </summary>
        void ApplyParagraphProperties(ParagraphProperties properties, GcParagraph paragraph)
        {
            var format = paragraph.Format;
            // The children are copied into a list first, because the sectPr case removes its
            // element from this same parent while the loop runs.
            foreach (var child in properties.Elements<OpenXmlElement>().ToList())
                ApplyParagraphProperty(child, format, paragraph);
        }

        /// <summary>
        /// Applies properties to a format that has no paragraph, so the pStyle case skips its style
        /// id.
        /// </summary>
        void ApplyChildProperties(OpenXmlCompositeElement element, ParagraphFormat format)
        {
            foreach (var child in element.Elements<OpenXmlElement>())
                ApplyParagraphProperty(child, format, null);
        }

        /// <summary>
        /// Dispatches on the element's local name; names not listed here are ignored. The type
        /// checks guard against an element whose local name matches but whose SDK type does not.
        /// </summary>
        void ApplyParagraphProperty(OpenXmlElement element, ParagraphFormat format, GcParagraph paragraph)
        {
            switch (element.LocalName)
            {
                // On/off elements follow one rule: with no val attribute they mean true. For
                // example, <w:keepNext/> sets KeepWithNext to true and <w:keepNext w:val="0"/>
                // sets it to false.
                case "adjustRightInd":
                    if (element is AdjustRightIndent adjustRightIndent)
                        format.Indentation.AutoAdjustRightIndent = adjustRightIndent.Val == null ? true : adjustRightIndent.Val.Value;
                    break;
                case "autoSpaceDE":
                    if (element is AutoSpaceDE autoSpaceDE)
                        format.Spacing.AddSpaceBetweenFarEastAndAlpha = autoSpaceDE.Val == null ? true : autoSpaceDE.Val.Value;
                    break;
                case "autoSpaceDN":
                    if (element is AutoSpaceDN autoSpaceDN)
                        format.Spacing.AddSpaceBetweenFarEastAndDigit = autoSpaceDN.Val == null ? true : autoSpaceDN.Val.Value;
                    break;
                case "bidi":
                    if (element is BiDi bidi)
                        format.Bidi = bidi.Val == null ? true : bidi.Val.Value;
                    break;
                case "contextualSpacing":
                    if (element is ContextualSpacing contextualSpacing)
                        format.Spacing.NoSpaceBetweenParagraphsOfSameStyle = contextualSpacing.Val == null ? true : contextualSpacing.Val.Value;
                    break;
                case "ind":
                    // The as-cast can pass null to ReadIndentation when the element is not an
                    // Indentation.
                    ReadIndentation(element as Indentation, format.Indentation);
                    break;
                case "jc":
                    // A jc element without a val leaves the existing alignment unchanged.
                    if (element is Justification justification)
                    {
                        if (justification.Val != null)
                            format.Alignment = justification.Val;
                    }
                    break;
                case "keepLines":
                    if (element is KeepLines keepLines)
                        format.KeepTogether = keepLines.Val == null ? true : keepLines.Val.Value;
                    break;
                case "keepNext":
                    if (element is KeepNext keepNext)
                        format.KeepWithNext = keepNext.Val == null ? true : keepNext.Val.Value;
                    break;
                case "kinsoku":
                    if (element is Kinsoku kinsoku)
                        format.FarEastLineBreakControl = kinsoku.Val == null ? true : kinsoku.Val.Value;
                    break;
                case "mirrorIndents":
                    if (element is MirrorIndents mirrorIndents)
                        format.Indentation.MirrorIndents = mirrorIndents.Val == null ? true : mirrorIndents.Val.Value;
                    break;
                case "numPr":
                    ReadNumberingProperties(element as NumberingProperties, format.NumberingFormat);
                    break;
                case "outlineLvl":
                    if (element is OutlineLevel outlineLevel)
                    {
                        if (outlineLevel.Val != null)
                            format.OutlineLevel = (GrapeCity.Documents.Word.OutlineLevel)outlineLevel.Val.Value;
                    }
                    break;
                case "overflowPunct":
                    if (element is OverflowPunctuation overflowPunctuation)
                        format.HangingPunctuation = overflowPunctuation.Val == null ? true : overflowPunctuation.Val.Value;
                    break;
                case "pageBreakBefore":
                    if (element is PageBreakBefore pageBreakBefore)
                        format.PageBreakBefore = pageBreakBefore.Val == null ? true : pageBreakBefore.Val.Value;
                    break;
                case "pBdr":
                    ReadBorders(element as ParagraphBorders, format.Borders);
                    break;
                case "pStyle":
                    if (element is ParagraphStyleId styleId)
                    {
                        if (styleId.Val != null)
                        {
                            if (paragraph != null)
                                paragraph.StyleId = styleId.Val;
                        }
                    }
                    break;
                case "shd":
                    ReadShading(element as Shading, format.Shading);
                    break;
                case "snapToGrid":
                    // Inverted mapping: snapToGrid without a val leaves the grid in use (false).
                    // Only an explicit val of false sets DisableLineHeightGrid to true.
                    if (element is SnapToGrid snapToGrid)
                        format.DisableLineHeightGrid = snapToGrid.Val == null ? false : !snapToGrid.Val.Value;
                    break;
                case "spacing":
                    ReadSpacing(element as SpacingBetweenLines, format.Spacing);
                    break;
                case "suppressAutoHyphens":
                    // Inverted mapping: suppressAutoHyphens without a val turns hyphenation off,
                    // and val="0" turns it on.
                    if (element is SuppressAutoHyphens suppressAutoHyphens)
                        format.Hyphenation = suppressAutoHyphens.Val == null ? false : !suppressAutoHyphens.Val.Value;
                    break;
                case "suppressLineNumbers":
                    if (element is SuppressLineNumbers suppressLineNumbers)
                        format.NoLineNumber = suppressLineNumbers.Val == null ? true : suppressLineNumbers.Val.Value;
                    break;
                case "tabs":
                    CopyTabs(element as Tabs, format.TabStops);
                    break;
                case "textAlignment":
                    if (element is TextAlignment textAlignment)
                    {
                        if (textAlignment.Val != null)
                            format.BaseLineAlignment = textAlignment.Val;
                    }
                    break;
                case "textboxTightWrap":
                    if (element is TextBoxTightWrap textBoxTightWrap)
                    {
                        if (textBoxTightWrap.Val != null)
                            format.TextboxTightWrap = textBoxTightWrap.Val;
                    }
                    break;
                case "textDirection":
                    // ReadTextDirection returns a nullable value; a null result keeps the current
                    // direction, and any other value is cast to the model enum.
                    var direction = ReadTextDirection(element as TextDirection);
                    if (direction.HasValue)
                        format.TextFlowDirection = (TextFlowDirection)direction.Value;
                    break;
                case "topLinePunct":
                    if (element is TopLinePunctuation topLinePunctuation)
                        format.HalfWidthPunctuationOnTopOfLine = topLinePunctuation.Val == null ? true : topLinePunctuation.Val.Value;
                    break;
                case "widowControl":
                    if (element is WidowControl widowControl)
                        format.WidowControl = widowControl.Val == null ? true : widowControl.Val.Value;
                    break;
                case "wordWrap":
                    if (element is WordWrap wordWrap)
                        format.WordWrap = wordWrap.Val == null ? true : wordWrap.Val.Value;
                    break;
                case "rPr":
                    // An rPr inside pPr holds the paragraph mark's run properties, so it is read
                    // into paragraph.Mark and not into the format.
                    ReadParagraphMark(element, paragraph.Mark);
                    break;
                case "sectPr":
                    var sectionProperties = element as SectionProperties;
                    // The properties describe the section that ends at this paragraph, so they go
                    // to the current section before a new one is started.
                    ReadSectionProperties(sectionProperties, currentSection);
                    // Adds a new-page section break after this paragraph and makes the section it
                    // returns current, so later paragraphs go into the new section.
                    currentSection = paragraph.AddSectionBreak(SectionStart.NewPage);
                    // Removes sectPr from the source tree; this is why ApplyParagraphProperties
                    // loops over a list copy.
                    sectionProperties.Remove();
                    break;

                case "cnfStyle":
                    // cnfStyle is the only element in this group that is converted to a model
                    // value; the following cases store deep clones for round-tripping.
                    format.ConditionalFormat = ReadConditionalFormatStyle(element as W.ConditionalFormatStyle);
                    break;
                case "divId":
                    format.DivIdElement = new ClonedElement(element.CloneNode(true));
                    break;
                case "framePr":
                    format.FramePropertiesElement = new ClonedElement(element.CloneNode(true));
                    break;
                case "pPrChange":
                    format.PropertiesChangeElement = new ClonedElement(element.CloneNode(true));
                    break;
                case "suppressOverlap":
                    format.SuppressOverlapElement = new ClonedElement(element.CloneNode(true));
                    break;
            }
        }

        /// <summary>
        /// Builds the pPr element for a paragraph, or returns null when it has no format, mark
        /// properties, style id or stored elements to write. Each block creates the element with ??
        /// only when it first needs one.
        /// </summary>
        ParagraphProperties CreateParagraphProperties(GcParagraph paragraph)
        {
            ParagraphFormat format = null;
            ParagraphProperties properties = null;
            if (paragraph.HasFormat)
            {
                format = paragraph.Format;
                properties = CreateParagraphFormatProperties(format);
            }

            if (paragraph.HasMark)
            {
                // The first call only checks whether the mark has properties to write; the second
                // call builds the element that is attached.
                if (CreateParagraphMarkRunProperties(paragraph.Mark) != null)
                {
                    properties = properties ?? new ParagraphProperties();
                    properties.ParagraphMarkRunProperties = CreateParagraphMarkRunProperties(paragraph.Mark);
                }
            }

            // The style id comes from the paragraph itself; null and the empty string both mean no
            // pStyle.
            if (!string.IsNullOrEmpty(paragraph.StyleId))
            {
                properties = properties ?? new ParagraphProperties();
                properties.ParagraphStyleId = new ParagraphStyleId() { Val = paragraph.StyleId };
            }

            if (format != null)
            {
                // CnfStyle.Nothing marks the absence of conditional formatting, so no cnfStyle
                // element is written.
                if (format.ConditionalFormat != CnfStyle.Nothing)
                {
                    properties = properties ?? new ParagraphProperties();
                    properties.ConditionalFormatStyle = CreateConditionalFormatStyle(format.ConditionalFormat);
                }

                // These elements are written back from the clones kept during reading; each is
                // attached through Clone() rather than as the stored instance.
                if (format.DivIdElement != null)
                {
                    properties = properties ?? new ParagraphProperties();
                    properties.DivId = (W.DivId)format.DivIdElement.Clone().Element;
                }
                if (format.PropertiesChangeElement != null)
                {
                    properties = properties ?? new ParagraphProperties();
                    properties.ParagraphPropertiesChange = (ParagraphPropertiesChange)format.PropertiesChangeElement.Clone().Element;
                }
            }

            return properties;
        }
    }
}
