/*
 * Lays out a document's sections as pages. AdvanceSection walks the layout context's section array
 * in order, makes each entry the current section and sets flags that say how the next section must
 * begin. CreatePage appends a page for the current section and builds its gutter, margin, header,
 * footer, section and column rectangles as anchor constraints, which page.PerformLayout then
 * resolves. AddContinuousSection stacks the current section under, or for vertical text beside,
 * the last section already on a page, and RevokePage removes the newest page. All of them share
 * the running page number and the current section, so AdvanceSection has to run before CreatePage
 * can return a page.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// Keeps the position in the section list, the running page number and the current section's
    /// converted page borders between calls, so pages have to be created and revoked in document
    /// order.
    /// </summary>
    internal class PageSequencer
    {
        private readonly LayoutContext layoutContext;
        private readonly BrabeVelLayout wordLayout;
        private readonly FlowLayouter layouter;
        /// <summary>
        /// Page borders of the current section, converted once in AdvanceSection and null when the
        /// section has none; CreatePage attaches them to new pages.
        /// </summary>
        private CellFormat2 pageBorders;
        /// <summary>
        /// Index of the section the next AdvanceSection call will take; it equals the array length
        /// once the last section has been taken.
        /// </summary>
        private int sectionIndex;
        /// <summary>
        /// Number of the most recently created page. CreatePage increments it or restarts it,
        /// RevokePage decrements it, and it is reset to 0 only when the first section is taken.
        /// </summary>
        private int pageNumber;
        /// <summary>
        /// While CreatePage lays out the header and footer this holds the new page's number;
        /// afterwards CreatePage restores the value it held before.
        /// </summary>
        private int savedPageNumber;
        private int nestingLevel;
        /// <summary>
        /// Section that pages are built for; AdvanceSection sets it to null once the sequence is
        /// finished, and CreatePage then returns null.
        /// </summary>
        private SectionLayout currentSection;
        /// <summary>
        /// Set by AdvanceSection to describe the boundary after the current section; together with
        /// the odd and even flags it tells a caller whether the next section needs a new page and
        /// of which parity.
        /// </summary>
        private bool startsSection;
        private bool startsOddPage;
        private bool startsEvenPage;
        /// <summary>
        /// True once every section has been taken, or from construction when the context has no
        /// sections.
        /// </summary>
        private bool isFinished;
        /// <summary>
        /// Last section whose PageNumbering has been applied. Because it is compared with the
        /// current section, the restart and number style are applied only on that section's first
        /// created page, not on its later pages.
        /// </summary>
        private SectionLayout numberingSection;

        /// <summary>
        /// With an empty section array the sequencer starts finished, so the first AdvanceSection
        /// returns false. Otherwise startsSection is true so that the first section opens a page.
        /// </summary>
        internal PageSequencer(FlowLayouter layouter, LayoutContext layoutContext, BrabeVelLayout wordLayout)
        {
            this.layoutContext = layoutContext;
            this.wordLayout = wordLayout;
            this.layouter = layouter;
            if (layoutContext.Sections.Length != 0)
            {
                this.startsSection = true;
                return;
            }
            this.isFinished = true;
        }

        /// <summary>
        /// Returns the FlowLayouter passed in; the LayoutContext given to the constructor is
        /// exposed through Source instead.
        /// </summary>
        internal FlowLayouter LayoutContext => this.layouter;

        internal LayoutContext Source => this.layoutContext;

        internal SectionLayout CurrentSection => this.currentSection;

        internal bool IsFinished => this.isFinished;

        internal bool StartsSection => this.startsSection;

        internal bool StartsOddPage => this.startsOddPage;

        internal bool StartsEvenPage => this.startsEvenPage;

        internal int SavedPageNumber
        {
            get => this.savedPageNumber;
            set => this.savedPageNumber = value;
        }

        internal int NestingLevel
        {
            get => this.nestingLevel;
            set => this.nestingLevel = value;
        }

        /// <summary>
        /// Takes the next section, registers it and makes it current, then looks one section ahead
        /// to set startsSection, startsOddPage and startsEvenPage. Returns false and clears the
        /// current section when nothing is left. Example with three sections: the third call leaves
        /// sectionIndex at 3, equal to the count, which sets isFinished, so a fourth call returns
        /// false.
        /// </summary>
        internal bool AdvanceSection()
        {
            if (this.isFinished)
            {
                this.currentSection = null;
                return false;
            }
            SectionLayout[] sections = this.layoutContext.Sections;
            int count = sections.Length;
            SectionLayout section = sections[this.sectionIndex];
            // Nesting is counted again from scratch for this section; CreatePage and
            // AddContinuousSection increment it for each page or continuous piece.
            section.ResetNesting();
            // The section layout is stored under its section, replacing any earlier entry for the
            // same key.
            this.wordLayout.SectionInfos[section.Section] = section;
            // Only the first section resets numbering, so later sections continue from the
            // previous page number unless their own numbering restarts it.
            if (this.sectionIndex == 0)
            {
                this.pageNumber = 0;
            }
            if (section.PageBorders != null)
            {
                this.pageBorders = ColorConverter.ToBorderFormat(section.PageBorders);
            }
            else
            {
                this.pageBorders = null;
            }
            this.currentSection = section;
            this.sectionIndex++;
            // All three flags are cleared first, so they describe only the boundary after this
            // section.
            this.startsSection = false;
            this.startsOddPage = false;
            this.startsEvenPage = false;
            // After the last section there is nothing to look ahead to, so the sequence is marked
            // finished.
            if (this.sectionIndex == count)
            {
                this.startsSection = true;
                this.isFinished = true;
            }
            else
            {
                SectionLayout next = sections[this.sectionIndex];
                SectionStart start = next.SectionStart;
                // A continuous next section forces a new section start only when its text
                // direction, rotation or page size differs. For example, a continuous section with
                // a different PageWidth still gets startsSection = true.
                if (start == SectionStart.Continuous)
                {
                    if (next.IsVerticalText != section.IsVerticalText || next.IsRotated != section.IsRotated || next.PageWidth != section.PageWidth || next.PageHeight != section.PageHeight)
                    {
                        this.startsSection = true;
                    }
                }
                else
                {
                    // Every non-continuous start sets startsSection. EvenPage and OddPage also set
                    // the matching parity flag, and any other start kind sets neither flag.
                    this.startsSection = true;
                    if (start == SectionStart.EvenPage)
                    {
                        this.startsEvenPage = true;
                    }
                    else if (start == SectionStart.OddPage)
                    {
                        this.startsOddPage = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Undoes the latest CreatePage. Only the last page in the layout's page list can be
        /// revoked, and an empty list or any other page throws ArgumentException. The section
        /// nesting and the page number are both decremented, so the next CreatePage produces the
        /// same number again.
        /// </summary>
        internal void RevokePage(PageLayoutContext context)
        {
            Page page = context.LayoutPage;
            List<Page> pages = this.wordLayout.Pages;
            int last = pages.Count - 1;
            if (last < 0 || page != pages[last])
            {
                throw new System.ArgumentException("An attempt to revoke wrong page.", "context");
            }
            this.currentSection.DecrementNesting();
            pages.RemoveAt(last);
            this.pageNumber--;
        }

        /// <summary>
        /// Appends a page for the current section and returns its layout context, or null when
        /// there is no current section. firstPage selects the first-page header and footer and
        /// decides which border rule applies. The page is numbered and then built in this order:
        /// borders, header and footer choice, gutter and margin rectangles, header and footer
        /// layout, section rectangle, columns, and a final layout pass.
        /// </summary>
        internal PageLayoutContext CreatePage(bool firstPage)
        {
            SectionLayout section = this.currentSection;
            if (section == null)
            {
                return null;
            }
            section.IncrementNesting();
            Page page;
            CellFormat2 borders;
            PageLayoutContext pageContext;
            HeaderFooterLayout header, footer;
            PageMargin margin;
            float gutterLeft, gutterRight, gutterTop;
            LayoutRect gutterRect, marginRect, fixedMarginRect;
            int savedNumber;
            List<LayoutItem> items;
            PageSection pageSection;
            LayoutRect sectionRect;
            // The page number is incremented unless the section's numbering restarts it on its
            // first page. On the first page of a numbered section, a restart sets
            // the number directly, so the first page gets StartingNumber rather than
            // StartingNumber + 1.
            if (section == this.numberingSection || section.PageNumbering == null)
            {
                this.pageNumber++;
            }
            else
            {
                PageNumbering numbering = section.PageNumbering;
                if (numbering.RestartPageNumbering)
                {
                    this.pageNumber = numbering.StartingNumber;
                }
                else
                {
                    this.pageNumber++;
                }
                // The number style is stored on the shared layout context, so it applies to this
                // page and every later page until another section changes it.
                this.layoutContext.PageNumberStyle = numbering.NumberStyle;
                this.numberingSection = section;
            }
            // The page joins the layout's page list at once, which is what lets RevokePage find it
            // as the last entry.
            page = new Page(this.wordLayout, section.PageWidth, section.PageHeight);
            this.wordLayout.Pages.Add(page);
            borders = this.pageBorders;
            if (borders != null)
            {
                // Borders are drawn on a first page unless the converted format's IsLastRow is
                // set, and on any other page unless its IsFirstRow is set.
                if (firstPage && !borders.IsLastRow || !firstPage && !borders.IsFirstRow)
                {
                    page.Borders = borders;
                }
            }
            // The context carries the page number just computed and the nesting depth incremented
            // above.
            pageContext = new PageLayoutContext(page, this.layoutContext, this.pageNumber, section.NestingDepth);
            header = null;
            footer = null;
            // First-page header and footer are tried first; a null entry falls through to the
            // parity rules below.
            if (firstPage)
            {
                header = section.HeaderFirstPage;
                footer = section.FooterFirstPage;
            }
            // Even page numbers use the even-page header and footer, falling back to the primary
            // ones; odd numbers use the primary ones. Example: page 4 with no HeaderEvenPages gets
            // HeaderPrimary.
            if ((this.pageNumber & 1) == 0)
            {
                if (header == null)
                {
                    header = section.HeaderEvenPages ?? section.HeaderPrimary;
                }
                if (footer == null)
                {
                    footer = section.FooterEvenPages ?? section.FooterPrimary;
                }
            }
            else
            {
                if (header == null)
                {
                    header = section.HeaderPrimary;
                }
                if (footer == null)
                {
                    footer = section.FooterPrimary;
                }
            }
            pageContext.StartCursor = header;
            pageContext.EndCursor = footer;
            margin = section.Margin;
            gutterLeft = 0f;
            gutterRight = 0f;
            gutterTop = 0f;
            // A gutter is applied only when it is positive, and on just one side chosen by
            // GutterPosition; any other position leaves all three gutter offsets at 0.
            if (margin.Gutter > 0f)
            {
                switch (margin.GutterPosition)
                {
                    case GutterPosition.Left:
                        {
                            gutterLeft = margin.Gutter;
                            break;
                        }
                    case GutterPosition.Right:
                        {
                            gutterRight = margin.Gutter;
                            break;
                        }
                    case GutterPosition.Top:
                        {
                            gutterTop = margin.Gutter;
                            break;
                        }
                }
            }
            // gutterRect becomes the content area, which is the page minus the gutter.
            // fixedMarginRect is that area inset by the margins and never moves. marginRect starts
            // at the same margins but receives more top and bottom constraints later from the
            // header and footer, and the section body is anchored to it.
            gutterRect = page.AddRect("gutterRect");
            marginRect = page.AddRect("marginRect");
            fixedMarginRect = page.AddRect("fixedMarginRect");
            pageContext.ContentRect = gutterRect;
            pageContext.BorderRect = marginRect;
            pageContext.MarginRect = fixedMarginRect;
            page.MarginRect = marginRect;
            // Vertical placement is the same on every page; only the left and right sides depend
            // on mirroring.
            gutterRect.SetTop(null, AnchorParam.Top, gutterTop);
            gutterRect.SetBottom(null, AnchorParam.Bottom, 0f);
            fixedMarginRect.SetTop(gutterRect, AnchorParam.Top, margin.Top);
            fixedMarginRect.SetBottom(gutterRect, AnchorParam.Bottom, -margin.Bottom);
            marginRect.AppendMinTop(gutterRect, AnchorParam.Top, margin.Top);
            marginRect.AppendMaxBottom(gutterRect, AnchorParam.Bottom, -margin.Bottom);
            // With mirror margins, even pages swap the left and right gutter and margins. Example:
            // Left 72 and Right 36 on page 2 give an inset of 36 on the left and 72 on the right.
            if (!(section.HasMirrorMargins && (this.pageNumber & 1) == 0))
            {
                gutterRect.SetLeft(null, AnchorParam.Left, gutterLeft);
                gutterRect.SetRight(null, AnchorParam.Right, -gutterRight);
                fixedMarginRect.SetLeft(gutterRect, AnchorParam.Left, margin.Left);
                fixedMarginRect.SetRight(gutterRect, AnchorParam.Right, -margin.Right);
                marginRect.SetLeft(gutterRect, AnchorParam.Left, margin.Left);
                marginRect.SetRight(gutterRect, AnchorParam.Right, -margin.Right);
            }
            else
            {
                gutterRect.SetLeft(null, AnchorParam.Left, gutterRight);
                gutterRect.SetRight(null, AnchorParam.Right, -gutterLeft);
                fixedMarginRect.SetLeft(gutterRect, AnchorParam.Left, margin.Right);
                fixedMarginRect.SetRight(gutterRect, AnchorParam.Right, -margin.Left);
                marginRect.SetLeft(gutterRect, AnchorParam.Left, margin.Right);
                marginRect.SetRight(gutterRect, AnchorParam.Right, -margin.Left);
            }
            // Constraints are resolved here so that the header and footer rectangles, which are
            // anchored to marginRect, have real positions before their content is measured.
            page.PerformLayout();
            // The previous saved number is kept in a local so it can be restored once the footer
            // has been laid out.
            savedNumber = this.savedPageNumber;
            this.savedPageNumber = this.pageNumber;
            items = pageContext.StartCursor?.Items;
            if (items != null && items.Count > 0)
            {
                PageColumn headerColumn = new PageColumn(pageContext.StartCursor.HeaderFooter);
                LayoutRect headerRect = headerColumn.CreateRect(page);
                // Before measuring, the header spans from margin.Header below the page top to
                // margin.Footer above the page bottom, between marginRect's sides. After a
                // successful layout its bottom constraint is replaced by the measured height.
                headerRect.SetTop(null, AnchorParam.Top, margin.Header);
                headerRect.SetLeft(marginRect, AnchorParam.Left, 0f);
                headerRect.SetRight(marginRect, AnchorParam.Right, 0f);
                headerRect.SetBottom(null, AnchorParam.Bottom, -margin.Footer);
                page.PerformLayout();
                float headerHeight;
                // If layout fails, the header column is discarded and the page gets no header. If
                // it succeeds with a height of 0.1 or less, the header is attached but HeaderRect
                // is not set and the body is not moved.
                if (this.layouter.TryLayoutItems(pageContext, items, headerColumn, out headerHeight))
                {
                    if (headerHeight > 0.1f)
                    {
                        headerRect.RemoveConstraint(TargetParam.Bottom);
                        headerRect.SetHeight(headerHeight);
                        pageContext.HeaderRect = headerRect;
                        // The body's top is pushed below the header except for vertical text that
                        // is not rotated.
                        if (!section.IsVerticalText || section.IsRotated)
                        {
                            marginRect.AppendMinTop(headerRect, AnchorParam.Bottom, 0f);
                        }
                    }
                    page.Header = headerColumn;
                }
                else
                {
                    headerColumn.Discard();
                }
            }
            // The footer follows the same steps as the header, mirrored: it is anchored at the
            // bottom, and its top constraint is the one replaced by the measured height.
            items = pageContext.EndCursor?.Items;
            if (items != null && items.Count > 0)
            {
                PageColumn footerColumn = new PageColumn(pageContext.EndCursor.HeaderFooter);
                LayoutRect footerRect = footerColumn.CreateRect(page);
                footerRect.SetBottom(null, AnchorParam.Bottom, -margin.Footer);
                footerRect.SetLeft(marginRect, AnchorParam.Left, 0f);
                footerRect.SetRight(marginRect, AnchorParam.Right, 0f);
                footerRect.SetTop(null, AnchorParam.Top, margin.Header);
                page.PerformLayout();
                float footerHeight;
                if (this.layouter.TryLayoutItems(pageContext, items, footerColumn, out footerHeight))
                {
                    if (footerHeight > 0.1f)
                    {
                        footerRect.RemoveConstraint(TargetParam.Top);
                        footerRect.SetHeight(footerHeight);
                        pageContext.FooterRect = footerRect;
                        if (!section.IsVerticalText || section.IsRotated)
                        {
                            // The body's bottom is limited to the footer's top, with the same
                            // vertical-text exception as the header.
                            marginRect.AppendMaxBottom(footerRect, AnchorParam.Top, 0f);
                        }
                    }
                    page.Footer = footerColumn;
                }
                else
                {
                    footerColumn.Discard();
                }
            }
            // Restores the value that SavedPageNumber held before header and footer layout.
            this.savedPageNumber = savedNumber;
            // The section rectangle fills marginRect.
            pageSection = new PageSection(section.Section);
            sectionRect = pageSection.CreateRect(page);
            page.Sections.Add(pageSection);
            sectionRect.Tag = "section";
            if (!section.IsVerticalText)
            {
                sectionRect.SetTop(marginRect, AnchorParam.Top, 0f);
                sectionRect.SetRight(marginRect, AnchorParam.Right, 0f);
                sectionRect.SetLeft(marginRect, AnchorParam.Left, 0f);
                sectionRect.SetBottom(marginRect, AnchorParam.Bottom, 0f);
            }
            else if (!section.IsRotated)
            {
                sectionRect.SetRight(marginRect, AnchorParam.Right, 0f);
                sectionRect.SetTop(marginRect, AnchorParam.Top, 0f);
                sectionRect.SetBottom(marginRect, AnchorParam.Bottom, 0f);
                sectionRect.SetLeft(marginRect, AnchorParam.Left, 0f);
            }
            else
            {
                sectionRect.SetRight(marginRect, AnchorParam.Top, 0f);
                sectionRect.SetAngle(null, 270);
                sectionRect.SetTop(marginRect, AnchorParam.Left, 0f);
                sectionRect.SetBottom(marginRect, AnchorParam.Right, 0f);
                sectionRect.SetLeft(marginRect, AnchorParam.Bottom, 0f);
            }
            // Columns are added before the final layout pass, so the returned context has every
            // constraint resolved.
            PageSequencer.AddColumns(page, section, pageSection);
            page.PerformLayout();
            return pageContext;
        }

        /// <summary>
        /// Adds the current section as another PageSection on the page held by pageContext.
        /// Horizontal text starts at the previous section's bottom, and vertical text starts at the
        /// previous section's left. The page must already hold at least one section, because the
        /// last entry is read through index count - 1. The section's nesting is incremented and its
        /// depth is stored in pageContext.Sequence.
        /// </summary>
        internal void AddContinuousSection(PageLayoutContext pageContext)
        {
            Page page = pageContext.LayoutPage;
            List<PageSection> sections = page.Sections;
            int count = sections.Count;
            LayoutRect previousRect = sections[count - 1].Rect;
            LayoutRect borderRect = pageContext.BorderRect;
            SectionLayout section = this.currentSection;
            section.IncrementNesting();
            pageContext.Sequence = section.NestingDepth;
            PageMargin margin = section.Margin;
            LayoutRect contentRect = pageContext.ContentRect;
            // Mirroring uses the number of the most recently created page, which is the page being
            // extended here.
            bool mirrored = section.HasMirrorMargins && (this.pageNumber & 1) == 0;
            bool vertical = section.IsVerticalText;
            PageSection pageSection = new PageSection(section.Section);
            LayoutRect sectionRect = pageSection.CreateRect(page);
            page.Sections.Add(pageSection);
            if (!vertical)
            {
                // The side insets come from this section's own margins, measured from the content
                // rectangle, while the bottom follows the shared border rectangle.
                sectionRect.SetTopAndOpposite(previousRect, AnchorParam.Bottom, 0f);
                if (!mirrored)
                {
                    sectionRect.SetLeft(contentRect, AnchorParam.Left, margin.Left);
                    sectionRect.SetRight(contentRect, AnchorParam.Right, -margin.Right);
                }
                else
                {
                    sectionRect.SetLeft(contentRect, AnchorParam.Left, margin.Right);
                    sectionRect.SetRight(contentRect, AnchorParam.Right, -margin.Left);
                }
                sectionRect.SetBottom(borderRect, AnchorParam.Bottom, 0f);
            }
            else
            {
                // For vertical text the new section starts at the previous section's left edge.
                // Non-rotated text takes its top and bottom margins. Rotated text turns 270
                // degrees and takes its left and right margins, which are swapped on mirrored
                // pages.
                sectionRect.SetRightAndOpposite(previousRect, AnchorParam.Left, 0f);
                if (!section.IsRotated)
                {
                    sectionRect.SetTop(contentRect, AnchorParam.Top, margin.Top);
                    sectionRect.SetBottom(contentRect, AnchorParam.Bottom, -margin.Bottom);
                    sectionRect.SetLeft(borderRect, AnchorParam.Left, 0f);
                }
                else
                {
                    sectionRect.SetAngle(null, 270);
                    if (!mirrored)
                    {
                        sectionRect.SetTop(contentRect, AnchorParam.Left, margin.Left);
                        sectionRect.SetBottom(contentRect, AnchorParam.Right, -margin.Right);
                    }
                    else
                    {
                        sectionRect.SetTop(contentRect, AnchorParam.Left, margin.Right);
                        sectionRect.SetBottom(contentRect, AnchorParam.Right, -margin.Left);
                    }
                    sectionRect.SetLeft(borderRect, AnchorParam.Bottom, 0f);
                }
            }
            PageSequencer.AddColumns(page, section, pageSection);
            page.PerformLayout();
        }

        /// <summary>
        /// Fills a section rectangle with column rectangles. With no column list, one column covers
        /// the whole section. Otherwise columns are chained along the flow axis: left to right for
        /// horizontal text and top to bottom for vertical text, starting from the opposite edge
        /// when the section is bidi. Widths and gaps come from per-column specs or from
        /// section-wide values. A gap of unknown size becomes a "space" rectangle with star size 1,
        /// which shares leftover room with other star-sized rectangles.
        /// </summary>
        private static void AddColumns(Page page, SectionLayout section, PageSection pageSection)
        {
            LayoutRect sectionRect = pageSection.Rect;
            bool vertical = section.IsVerticalText;
            bool rotated = section.IsRotated;
            PageColumn singleColumn;
            if (section.Columns == null)
            {
                singleColumn = new PageColumn(vertical, rotated);
                LayoutRect singleRect = singleColumn.CreateRect(page);
                pageSection.Columns.Add(singleColumn);
                singleRect.Tag = "column";
                singleRect.SetLeft(sectionRect, AnchorParam.Left, 0f);
                singleRect.SetRight(sectionRect, AnchorParam.Right, 0f);
                singleRect.SetTop(sectionRect, AnchorParam.Top, 0f);
                singleRect.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                singleRect.SetAngle(sectionRect, 0);
                return;
            }
            LayoutRect previous = null;
            int count = section.Columns.Length;
            float columnSize = 0f;
            float gap = 0f;
            bool bidi = section.IsBidi;
            bool hasSize = false;
            bool hasGap = false;
            bool fillsSection;
            // Per-column mode: each column has its own optional width and the optional space that
            // follows it.
            if (!section.HasEvenColumnSpacing)
            {
                bool anyAutoSize = false;
                bool anyAutoGap = false;
                ColumnLayout previousSpec;
                // anyAutoSize is set when any column lacks a width. anyAutoGap is set when any
                // column except the last lacks a space; the last column's Space is never read,
                // because each gap is taken from the column before it.
                for (int i = 0; i < count; i++)
                {
                    ColumnLayout spec = section.Columns[i];
                    if (!spec.Width.HasValue)
                    {
                        anyAutoSize = true;
                    }
                    if (!spec.Space.HasValue && i + 1 < count)
                    {
                        anyAutoGap = true;
                    }
                }
                // The columns fill the section on their own only when every width and interior
                // space is fixed. Example: widths 200 and 200 with space 20 make a fixed 420, and
                // the far section edge is then left unbound.
                fillsSection = !(anyAutoSize | anyAutoGap);
                // When widths and gaps are both missing, missing gaps get a fixed 36 and only the
                // columns without a width stretch. When only gaps are missing, star-sized space
                // rectangles absorb the leftover room instead.
                if (anyAutoSize & anyAutoGap)
                {
                    gap = 36f;
                    hasGap = true;
                }
                previousSpec = null;
                for (int k = 0; k < count; k++)
                {
                    ColumnLayout spec = section.Columns[k];
                    PageColumn column = new PageColumn(spec.Column, vertical, rotated);
                    LayoutRect columnRect = column.CreateRect(page);
                    pageSection.Columns.Add(column);
                    columnRect.Tag = "column";
                    columnRect.SetAngle(sectionRect, 0);
                    // The first column is anchored to the section's start edge: left or top, or
                    // right or bottom when bidi.
                    if (previousSpec == null)
                    {
                        if (!bidi)
                        {
                            if (!vertical)
                            {
                                columnRect.SetLeft(sectionRect, AnchorParam.Left, 0f);
                            }
                            else
                            {
                                columnRect.SetTop(sectionRect, AnchorParam.Top, 0f);
                            }
                        }
                        else if (!vertical)
                        {
                            columnRect.SetRight(sectionRect, AnchorParam.Right, 0f);
                        }
                        else
                        {
                            columnRect.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                        }
                    }
                    else
                    {
                        // The gap before this column is the previous column's Space, otherwise the
                        // fixed gap when one was chosen. If neither exists, a space rectangle is
                        // created below.
                        float spacing = 0f;
                        bool hasSpacing = false;
                        if (previousSpec.Space.HasValue)
                        {
                            spacing = previousSpec.Space.Value;
                            hasSpacing = true;
                        }
                        else if (hasGap)
                        {
                            spacing = gap;
                            hasSpacing = true;
                        }
                        if (!bidi)
                        {
                            if (!vertical)
                            {
                                if (hasSpacing)
                                {
                                    columnRect.SetLeftAndOpposite(previous, AnchorParam.Right, spacing);
                                }
                                else
                                {
                                    // This space rectangle spans the section's height between the
                                    // previous column and this one; star width 1 lets it split
                                    // leftover width with other star-sized rectangles.
                                    LayoutRect space = page.AddRect("space");
                                    space.SetAngle(sectionRect, 0);
                                    space.SetTop(sectionRect, AnchorParam.Top, 0f);
                                    space.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                                    space.SetLeftAndOpposite(previous, AnchorParam.Right, 0f);
                                    space.SetRightAndOpposite(columnRect, AnchorParam.Left, 0f);
                                    space.SetStarWidth(1f);
                                }
                            }
                            else if (hasSpacing)
                            {
                                columnRect.SetTopAndOpposite(previous, AnchorParam.Bottom, spacing);
                            }
                            else
                            {
                                LayoutRect space = page.AddRect("space");
                                space.SetAngle(sectionRect, 0);
                                space.SetLeft(sectionRect, AnchorParam.Left, 0f);
                                space.SetRight(sectionRect, AnchorParam.Right, 0f);
                                space.SetTopAndOpposite(previous, AnchorParam.Bottom, 0f);
                                space.SetBottomAndOpposite(columnRect, AnchorParam.Top, 0f);
                                space.SetStarHeight(1f);
                            }
                        }
                        else if (!vertical)
                        {
                            // In bidi order the previous column sits to the right of this one, so
                            // the previous column's left edge follows this column's right edge
                            // plus the spacing.
                            if (hasSpacing)
                            {
                                previous.SetLeftAndOpposite(columnRect, AnchorParam.Right, spacing);
                            }
                            else
                            {
                                LayoutRect space = page.AddRect("space");
                                space.SetAngle(sectionRect, 0);
                                space.SetTop(sectionRect, AnchorParam.Top, 0f);
                                space.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                                space.SetRightAndOpposite(previous, AnchorParam.Left, 0f);
                                space.SetLeftAndOpposite(columnRect, AnchorParam.Right, 0f);
                                space.SetStarWidth(1f);
                            }
                        }
                        else if (hasSpacing)
                        {
                            previous.SetTopAndOpposite(columnRect, AnchorParam.Bottom, spacing);
                        }
                        else
                        {
                            LayoutRect space = page.AddRect("space");
                            space.SetAngle(sectionRect, 0);
                            space.SetLeft(sectionRect, AnchorParam.Left, 0f);
                            space.SetRight(sectionRect, AnchorParam.Right, 0f);
                            space.SetBottomAndOpposite(previous, AnchorParam.Top, 0f);
                            space.SetTopAndOpposite(columnRect, AnchorParam.Bottom, 0f);
                            space.SetStarHeight(1f);
                        }
                    }
                    // Each column fills the section across the flow axis; along the flow axis it
                    // takes the spec's Width (as a height for vertical text) or star size 1.
                    if (!vertical)
                    {
                        columnRect.SetTop(sectionRect, AnchorParam.Top, 0f);
                        columnRect.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                        if (spec.Width.HasValue)
                        {
                            columnRect.SetWidth(spec.Width.Value);
                        }
                        else
                        {
                            columnRect.SetStarWidth(1f);
                        }
                    }
                    else
                    {
                        columnRect.SetLeft(sectionRect, AnchorParam.Left, 0f);
                        columnRect.SetRight(sectionRect, AnchorParam.Right, 0f);
                        if (spec.Width.HasValue)
                        {
                            columnRect.SetHeight(spec.Width.Value);
                        }
                        else
                        {
                            columnRect.SetStarHeight(1f);
                        }
                    }
                    previous = columnRect;
                    previousSpec = spec;
                }
            }
            else
            {
                // Uniform mode: ColumnSpacing's value becomes the fixed size of every column, and
                // ColumnWidth's value becomes the distance between columns. When neither is set,
                // the gap is 36 and the columns share the section by star size. When only
                // ColumnSpacing is set, star-sized space rectangles fill the gaps.
                if (section.ColumnSpacing.HasValue)
                {
                    columnSize = section.ColumnSpacing.Value;
                    hasSize = true;
                }
                if (section.ColumnWidth.HasValue)
                {
                    gap = section.ColumnWidth.Value;
                    hasGap = true;
                }
                else if (!hasSize)
                {
                    gap = 36f;
                    hasGap = true;
                }
                // The columns fill the section on their own only when both the column size and the
                // gap are fixed.
                fillsSection = hasSize & hasGap;
                for (int i = 0; i < count; i++)
                {
                    // Columns in this mode are created without a per-column spec.
                    PageColumn column = new PageColumn(vertical, rotated);
                    LayoutRect columnRect = column.CreateRect(page);
                    pageSection.Columns.Add(column);
                    columnRect.Tag = "column";
                    columnRect.SetAngle(sectionRect, 0);
                    if (previous == null)
                    {
                        if (!bidi)
                        {
                            if (!vertical)
                            {
                                columnRect.SetLeft(sectionRect, AnchorParam.Left, 0f);
                            }
                            else
                            {
                                columnRect.SetTop(sectionRect, AnchorParam.Top, 0f);
                            }
                        }
                        else if (!vertical)
                        {
                            columnRect.SetRight(sectionRect, AnchorParam.Right, 0f);
                        }
                        else
                        {
                            columnRect.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                        }
                    }
                    else if (!bidi)
                    {
                        if (!vertical)
                        {
                            if (hasGap)
                            {
                                columnRect.SetLeftAndOpposite(previous, AnchorParam.Right, gap);
                            }
                            else
                            {
                                LayoutRect space = page.AddRect("space");
                                space.SetAngle(sectionRect, 0);
                                space.SetTop(sectionRect, AnchorParam.Top, 0f);
                                space.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                                space.SetLeftAndOpposite(previous, AnchorParam.Right, 0f);
                                space.SetRightAndOpposite(columnRect, AnchorParam.Left, 0f);
                                space.SetStarWidth(1f);
                            }
                        }
                        else if (hasGap)
                        {
                            columnRect.SetTopAndOpposite(previous, AnchorParam.Bottom, gap);
                        }
                        else
                        {
                            LayoutRect space = page.AddRect("space");
                            space.SetAngle(sectionRect, 0);
                            space.SetLeft(sectionRect, AnchorParam.Left, 0f);
                            space.SetRight(sectionRect, AnchorParam.Right, 0f);
                            space.SetTopAndOpposite(previous, AnchorParam.Bottom, 0f);
                            space.SetBottomAndOpposite(columnRect, AnchorParam.Top, 0f);
                            space.SetStarHeight(1f);
                        }
                    }
                    else if (!vertical)
                    {
                        if (hasGap)
                        {
                            previous.SetLeftAndOpposite(columnRect, AnchorParam.Right, gap);
                        }
                        else
                        {
                            LayoutRect space = page.AddRect("space");
                            space.SetAngle(sectionRect, 0);
                            space.SetTop(sectionRect, AnchorParam.Top, 0f);
                            space.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                            space.SetRightAndOpposite(previous, AnchorParam.Left, 0f);
                            space.SetLeftAndOpposite(columnRect, AnchorParam.Right, 0f);
                            space.SetStarWidth(1f);
                        }
                    }
                    else if (hasGap)
                    {
                        previous.SetTopAndOpposite(columnRect, AnchorParam.Bottom, gap);
                    }
                    else
                    {
                        LayoutRect space = page.AddRect("space");
                        space.SetAngle(sectionRect, 0);
                        space.SetLeft(sectionRect, AnchorParam.Left, 0f);
                        space.SetRight(sectionRect, AnchorParam.Right, 0f);
                        space.SetBottomAndOpposite(previous, AnchorParam.Top, 0f);
                        space.SetTopAndOpposite(columnRect, AnchorParam.Bottom, 0f);
                        space.SetStarHeight(1f);
                    }
                    if (!vertical)
                    {
                        columnRect.SetTop(sectionRect, AnchorParam.Top, 0f);
                        columnRect.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                        if (hasSize)
                        {
                            columnRect.SetWidth(columnSize);
                        }
                        else
                        {
                            columnRect.SetStarWidth(1f);
                        }
                    }
                    else
                    {
                        columnRect.SetLeft(sectionRect, AnchorParam.Left, 0f);
                        columnRect.SetRight(sectionRect, AnchorParam.Right, 0f);
                        if (hasSize)
                        {
                            columnRect.SetHeight(columnSize);
                        }
                        else
                        {
                            columnRect.SetStarHeight(1f);
                        }
                    }
                    previous = columnRect;
                }
            }
            // When the columns do not fill the section by themselves, the last column is bound to
            // the section's far edge (right or bottom, or left or top when bidi), so star-sized
            // columns and spaces stretch to close the remaining room.
            if (!fillsSection)
            {
                if (!bidi)
                {
                    if (!vertical)
                    {
                        previous.SetRight(sectionRect, AnchorParam.Right, 0f);
                        return;
                    }
                    previous.SetBottom(sectionRect, AnchorParam.Bottom, 0f);
                    return;
                }
                if (!vertical)
                {
                    previous.SetLeft(sectionRect, AnchorParam.Left, 0f);
                    return;
                }
                previous.SetTop(sectionRect, AnchorParam.Top, 0f);
            }
        }
    }
}
