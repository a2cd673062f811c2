/*
 * Walks a laid-out document's sections in order and builds the pages and page regions they are
 * rendered into. MoveNext advances a section cursor, converts the section's page borders and
 * records from the next section's start mode and geometry whether the current section must end
 * with a page break. CreatePage then appends a page to the shared page list, chooses header and
 * footer, anchors gutter, margin and content rectangles, fits header and footer through the owner
 * layouter and attaches the section with its columns. AddSection stacks another section onto an
 * existing page, RevokePage undoes the newest page, and both page methods read the section that
 * MoveNext last selected.
 */
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Rendering
{
  /// <summary>
  /// Provides sequential access to the document sections.
  /// </summary>
  internal class ConverterContext
  {
    /// <summary>
    /// Source of the Sections array walked by MoveNext; UpdatePageNumber also writes its
    /// NumberStyle.
    /// </summary>
    private readonly DocumentLayoutContext _layoutDocument;
    /// <summary>
    /// Owns the Pages list that CreatePage appends to and RevokePage removes from.
    /// </summary>
    private readonly BrabeVelLayout _layout;
    private readonly DocumentLayouter _layouter;

    /// <summary>
    /// Set by MoveNext; cleared to null by a MoveNext call made after the last section, which makes
    /// CreatePage return null.
    /// </summary>
    private SectionLayout _currentSection;
    /// <summary>
    /// Last section whose PageNumbers settings were applied, so a restart is applied once, on that
    /// section's first created page, and later pages just increment.
    /// </summary>
    private SectionLayout _numberedSection;
    /// <summary>
    /// Borders converted from the current section, or null when it has none; read by every
    /// CreatePage for that section.
    /// </summary>
    private CellBorderStyle _pageBorders;

    /// <summary>
    /// Index of the next section MoveNext will return; reaching Sections.Length marks the walk
    /// finished.
    /// </summary>
    private int _sectionIndex;
    /// <summary>
    /// Number of the newest page: incremented or restarted by UpdatePageNumber, decremented by
    /// RevokePage, reset to 0 at the first section.
    /// </summary>
    private int _pageNumber;

    private bool _breaksPage;
    private bool _evenPageBreak;
    private bool _oddPageBreak;
    private bool _finished;

    internal ConverterContext(DocumentLayouter layouter, DocumentLayoutContext document, BrabeVelLayout layout)
    {
      _layoutDocument = document;
      _layout = layout;
      _layouter = layouter;
      // With no sections the context starts finished, so the first MoveNext returns false and no
      // page is created.
      if (document.Sections.Length != 0)
      {
        _breaksPage = true;
      }
      else
      {
        _finished = true;
      }
    }

    /// <summary>
    /// Owner layouter.
    /// </summary>
    internal DocumentLayouter Owner => _layouter;

    /// <summary>
    /// Underlying layout document.
    /// </summary>
    internal DocumentLayoutContext SectionSource => _layoutDocument;

    /// <summary>
    /// Currently active layout section.
    /// </summary>
    internal SectionLayout CurrentSection => _currentSection;

    /// <summary>
    /// Specifies true if all sections are processed.
    /// </summary>
    internal bool Finished => _finished;

    /// <summary>
    /// Specifies true if the current section ends with a page break.
    /// </summary>
    internal bool BreaksPage => _breaksPage;

    /// <summary>
    /// Specifies true if the next section starts on an even page.
    /// </summary>
    internal bool EvenPageBreak => _evenPageBreak;

    /// <summary>
    /// Specifies true if the next section starts on an odd page.
    /// </summary>
    internal bool OddPageBreak => _oddPageBreak;

    /// <summary>
    /// Gets the current page number.
    /// </summary>
    internal int PageNumber => _pageNumber;

    /// <summary>
    /// Moves to the next section.
    /// </summary>
    /// <returns></returns>
    internal bool MoveNext()
    {
      // Clearing the current section here makes later CreatePage calls return null instead of
      // reusing the last section.
      if (_finished)
      {
        _currentSection = null;
        return false;
      }

      var ss = _layoutDocument.Sections;
      int n = ss.Length;

      // Cannot run past the array: _finished is set as soon as _sectionIndex reaches the section
      // count.
      SectionLayout ss0 = ss[_sectionIndex];

      // Numbering starts from 0 so the first CreatePage yields page 1, unless the section restarts
      // numbering at its own start value.
      if (_sectionIndex == 0) _pageNumber = 0;

      if (ss0.PageBorders != null)
        _pageBorders = ModelConverter.ToPageBorders(ss0.PageBorders);
      else
        _pageBorders = null;

      _currentSection = ss0;
      _sectionIndex++;

      // The flags describe only the boundary between this section and the next, so they are
      // cleared on every call.
      _breaksPage = false;
      _evenPageBreak = false;
      _oddPageBreak = false;

      // The last section always ends with a page break and finishes the walk.
      if (_sectionIndex == n)
      {
        _breaksPage = true;
        _finished = true;
      }
      else
      {
        SectionLayout nextSs = ss[_sectionIndex];
        SectionStart s = nextSs.SectionStartMode;

        // A continuous start still breaks the page when text direction, flip or page size changes,
        // because CreatePage sizes a page from one section's width and height.
        if (s == SectionStart.Continuous)
        {
          if (nextSs.VerticalText != ss0.VerticalText
            || nextSs.VerticalTextFlipped != ss0.VerticalTextFlipped
            || nextSs.PageWidth != ss0.PageWidth
            || nextSs.PageHeight != ss0.PageHeight)
          {
            _breaksPage = true;
          }
        }
        else
        {
          // Every non-continuous start breaks the page; odd and even starts also set the matching
          // parity flag, and any other mode sets none.
          _breaksPage = true;

          if (s == SectionStart.OddPage)
          {
            _oddPageBreak = true;
          }
          else if (s == SectionStart.EvenPage)
          {
            _evenPageBreak = true;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Discards the current page.
    /// </summary>
    /// <param name="context"></param>
    internal void RevokePage(PageAnchorState context)
    {
      // Only the most recently added page can be revoked; an empty list or any other page throws
      // ArgumentException.
      var page = context.Page;

      List<Page> l = _layout.Pages;
      int idx = l.Count - 1;
      if (idx < 0 || page != l[idx])
        throw new ArgumentException("An attempt to revoke wrong page.", nameof(context));
      l.RemoveAt(idx);

      // Rolling the number back lets the next CreatePage reuse it; for example after page 5 is
      // revoked the counter is 4 and the next page is 5 again, because _numberedSection already
      // matches and no restart repeats.
      _pageNumber--;
    }

    /// <summary>
    /// Creates a new page for the current section.
    /// </summary>
    /// <param name="firstPage"></param>
    /// <returns></returns>
    internal PageAnchorState CreatePage(bool firstPage)
    {
      // Returns null before the first MoveNext and after the walk has finished.
      var section = _currentSection;
      if (section == null)
        return null;

      // The number is updated first so header parity, book-fold mirroring and the PageAnchorState
      // all see the new page's number.
      UpdatePageNumber(section);

      var page = new Page(_layout, section.PageWidth, section.PageHeight);
      // The page becomes the last list entry, which RevokePage requires.
      _layout.Pages.Add(page);

      var borders = _pageBorders;
      if (borders != null)
      {
        if (firstPage && !borders.TopSet || !firstPage && !borders.LeftSet)
          page.BorderSettings = borders;
      }

      var ctx = new PageAnchorState(page, _layoutDocument, _pageNumber);

      HeaderFooterLayout header = null;
      HeaderFooterLayout footer = null;
      // The first-page header and footer win when present; otherwise even pages prefer the even
      // variant and fall back to the default, while odd pages use the default. For example page 2
      // with no first or even header gets HeaderDefault.
      if (firstPage)
      {
        header = section.HeaderFirst;
        footer = section.FooterFirst;
      }
      if ((_pageNumber & 1) == 0)
      {
        if (header == null)
          header = section.HeaderEven ?? section.HeaderDefault;
        if (footer == null)
          footer = section.FooterEven ?? section.FooterDefault;
      }
      else
      {
        if (header == null)
          header = section.HeaderDefault;
        if (footer == null)
          footer = section.FooterDefault;
      }
      ctx.LeadingBox = header;
      ctx.TrailingBox = footer;

      PageMargin margin = section.Margin;
      float gutterLeft = 0;
      float gutterRight = 0;
      float gutterTop = 0;
      // A gutter is applied only when positive, and to exactly one side chosen by GutterPosition;
      // other positions leave all three offsets at zero.
      if (margin.Gutter > 0)
      {
        switch (margin.GutterPosition)
        {
          case GutterPosition.Left:
            gutterLeft = margin.Gutter;
            break;
          case GutterPosition.Right:
            gutterRight = margin.Gutter;
            break;
          case GutterPosition.Top:
            gutterTop = margin.Gutter;
            break;
        }
      }

      // gutterRect is the page inset by the gutter, fixedMarginRect is gutterRect inset by the
      // fixed margins, and marginRect is the content area whose top and bottom the header and
      // footer may later narrow. Note the crossed context names: MarginRect gets gutterRect and
      // ContentRect gets marginRect.
      var gutterRect = page.CreateRect("gutterRect");
      var marginRect = page.CreateRect("marginRect");
      var fixedMarginRect = page.CreateRect("fixedMarginRect");
      ctx.MarginRect = gutterRect;
      ctx.ContentRect = marginRect;
      ctx.BorderRect = fixedMarginRect;
      page.MarginRect = marginRect;

      gutterRect.SetTop(null, AnchorParam.Top, gutterTop);
      gutterRect.SetBottom(null, AnchorParam.Bottom, 0);
      fixedMarginRect.SetTop(gutterRect, AnchorParam.Top, margin.Top);
      fixedMarginRect.SetBottom(gutterRect, AnchorParam.Bottom, -margin.Bottom);
      // Top and bottom are appended rather than set so that the header and footer bounds appended
      // below combine with the margin.
      marginRect.AppendMinTop(gutterRect, AnchorParam.Top, margin.Top);
      marginRect.AppendMaxBottom(gutterRect, AnchorParam.Bottom, -margin.Bottom);

      // With book fold, even pages swap left and right. Example: Left 72, Right 36, left gutter 18
      // gives an odd-page left inset of 18 + 72 = 90, but on an even page the gutter moves to the
      // right edge and the left inset is 36.
      bool mirrored = section.BookFold && (_pageNumber & 1) == 0;
      if (!mirrored)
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
      // Resolves the page constraints so the margin rectangles have positions before header and
      // footer content is measured against them.
      page.PerformLayout();

      List<BlockItem> items = ctx.LeadingBox?.Children;
      if (items != null && items.Count > 0)
      {
        // The header column first spans the margin width from margin.Header down to margin.Footer
        // above the page bottom, giving the fit the most room; after fitting its bottom constraint
        // is replaced by the measured height.
        var headerColumn = new PageColumn(ctx.LeadingBox.Source);
        var headerRect = headerColumn.AttachToPage(page);
        headerRect.SetTop(null, AnchorParam.Top, margin.Header);
        headerRect.SetLeft(marginRect, AnchorParam.Left, 0);
        headerRect.SetRight(marginRect, AnchorParam.Right, 0);
        headerRect.SetBottom(null, AnchorParam.Bottom, -margin.Footer);
        page.PerformLayout();
        // When fitting fails the column is released and the page gets no header; a height of 0.1
        // or less attaches the header without moving content.
        if (_layouter.FitItemsToColumn(ctx, items, headerColumn, out float headerHeight))
        {
          if (headerHeight > 0.1f)
          {
            headerRect.RemoveConstraint(TargetParam.Bottom);
            headerRect.SetHeight(headerHeight);
            ctx.PaddingRect = headerRect;
            // Only horizontal or flipped vertical text lets the header push the content top down;
            // unflipped vertical text keeps the margin top.
            if (!section.VerticalText || section.VerticalTextFlipped)
              marginRect.AppendMinTop(headerRect, AnchorParam.Bottom, 0);
          }
          page.Header = headerColumn;
        }
        else
        {
          headerColumn.Release();
        }
      }

      // The footer mirrors the header: anchored at the bottom, its top constraint dropped after
      // fitting, and its rect stored as ClipRect.
      items = ctx.TrailingBox?.Children;
      if (items != null && items.Count > 0)
      {
        var footerColumn = new PageColumn(ctx.TrailingBox.Source);
        var footerRect = footerColumn.AttachToPage(page);
        footerRect.SetBottom(null, AnchorParam.Bottom, -margin.Footer);
        footerRect.SetLeft(marginRect, AnchorParam.Left, 0);
        footerRect.SetRight(marginRect, AnchorParam.Right, 0);
        footerRect.SetTop(null, AnchorParam.Top, margin.Header);
        page.PerformLayout();
        if (_layouter.FitItemsToColumn(ctx, items, footerColumn, out float footerHeight))
        {
          if (footerHeight > 0.1f)
          {
            footerRect.RemoveConstraint(TargetParam.Top);
            footerRect.SetHeight(footerHeight);
            ctx.ClipRect = footerRect;
            // Same orientation rule as the header: unflipped vertical text keeps the content
            // bottom at the margin.
            if (!section.VerticalText || section.VerticalTextFlipped)
              marginRect.AppendMaxBottom(footerRect, AnchorParam.Top, 0);
          }
          page.Footer = footerColumn;
        }
        else
        {
          footerColumn.Release();
        }
      }

      // The first section fills marginRect; with flipped vertical text it is rotated 270 degrees
      // and each side is anchored to the rotated side of the margin (right to top, top to left,
      // bottom to right, left to bottom).
      var pageSection = new PageSection(section.Section);
      var sectionRect = pageSection.AttachToPage(page);
      page.Sections.Add(pageSection);
      sectionRect.Tag = "section";
      bool vertical = section.VerticalText;
      if (!vertical)
      {
        sectionRect.SetTop(marginRect, AnchorParam.Top, 0);
        sectionRect.SetRight(marginRect, AnchorParam.Right, 0);
        sectionRect.SetLeft(marginRect, AnchorParam.Left, 0);
        sectionRect.SetBottom(marginRect, AnchorParam.Bottom, 0);
      }
      else if (!section.VerticalTextFlipped)
      {
        sectionRect.SetRight(marginRect, AnchorParam.Right, 0);
        sectionRect.SetTop(marginRect, AnchorParam.Top, 0);
        sectionRect.SetBottom(marginRect, AnchorParam.Bottom, 0);
        sectionRect.SetLeft(marginRect, AnchorParam.Left, 0);
      }
      else
      {
        sectionRect.SetRight(marginRect, AnchorParam.Top, 0);
        sectionRect.SetAngle(null, 270);
        sectionRect.SetTop(marginRect, AnchorParam.Left, 0);
        sectionRect.SetBottom(marginRect, AnchorParam.Right, 0);
        sectionRect.SetLeft(marginRect, AnchorParam.Bottom, 0);
      }

      // Columns must be anchored inside the section rect before the final layout pass, and the
      // context is returned only after that pass.
      SetupColumns(page, section, pageSection);
      page.PerformLayout();
      return ctx;
    }

    /// <summary>
    /// Appends the current section to the page of the given context.
    /// </summary>
    /// <param name="context"></param>
    internal void AddSection(PageAnchorState context)
    {
      // Requires a page already holding a section from CreatePage and a current section newly set
      // by MoveNext; a page with no sections would fail on the index below.
      var page = context.Page;
      List<PageSection> sections = page.Sections;
      int count = sections.Count;
      LayoutRect previousRect = sections[count - 1].Rect;
      LayoutRect contentRect = context.ContentRect;
      var section = _currentSection;
      PageMargin margin = section.Margin;
      LayoutRect gutterRect = context.MarginRect;
      // No page is created here, so mirroring uses the current page number.
      bool mirrored = section.BookFold && (_pageNumber & 1) == 0;
      bool vertical = section.VerticalText;

      var pageSection = new PageSection(section.Section);
      var rect = pageSection.AttachToPage(page);
      page.Sections.Add(pageSection);

      if (!vertical)
      {
        // Horizontal text stacks the new section below the previous one down to the content
        // bottom, with side margins taken from this section and mirrored as in CreatePage.
        rect.SetTopAndOpposite(previousRect, AnchorParam.Bottom, 0);
        if (!mirrored)
        {
          rect.SetLeft(gutterRect, AnchorParam.Left, margin.Left);
          rect.SetRight(gutterRect, AnchorParam.Right, -margin.Right);
        }
        else
        {
          rect.SetLeft(gutterRect, AnchorParam.Left, margin.Right);
          rect.SetRight(gutterRect, AnchorParam.Right, -margin.Left);
        }
        rect.SetBottom(contentRect, AnchorParam.Bottom, 0);
      }
      else
      {
        // Vertical text stacks sections leftwards: the new section's right edge meets the previous
        // section's left edge and it extends to the content's left edge.
        rect.SetRightAndOpposite(previousRect, AnchorParam.Left, 0);
        if (!section.VerticalTextFlipped)
        {
          rect.SetTop(gutterRect, AnchorParam.Top, margin.Top);
          rect.SetBottom(gutterRect, AnchorParam.Bottom, -margin.Bottom);
          rect.SetLeft(contentRect, AnchorParam.Left, 0);
        }
        else
        {
          // Flipped vertical sections are rotated 270 degrees, so their top and bottom are
          // anchored to the gutter's left and right edges with this section's horizontal margins.
          rect.SetAngle(null, 270);
          if (!mirrored)
          {
            rect.SetTop(gutterRect, AnchorParam.Left, margin.Left);
            rect.SetBottom(gutterRect, AnchorParam.Right, -margin.Right);
          }
          else
          {
            rect.SetTop(gutterRect, AnchorParam.Left, margin.Right);
            rect.SetBottom(gutterRect, AnchorParam.Right, -margin.Left);
          }
          rect.SetLeft(contentRect, AnchorParam.Bottom, 0);
        }
      }

      SetupColumns(page, section, pageSection);
      page.PerformLayout();
    }

    /// <summary>
    /// Applies a section's PageNumbers only on the first page created for it: a restart sets the
    /// number to StartingNumber, otherwise it increments, and the section's NumberStyle is
    /// published to the document. Example: at page 7 a section restarting at 1 gives 1, then 2 on
    /// its next page. Sections without PageNumbers just increment.
    /// </summary>
    private void UpdatePageNumber(SectionLayout newSect)
    {
      if (newSect == _numberedSection || newSect.PageNumbers == null)
      {
        _pageNumber++;
      }
      else
      {
        var pn = newSect.PageNumbers;
        if (pn.RestartPageNumbering) _pageNumber = pn.StartingNumber;
        else _pageNumber++;
        _layoutDocument.NumberStyle = pn.NumberStyle;
        _numberedSection = newSect;
      }
    }

    /// <summary>
    /// Chains column rects along the flow axis inside the section rect: left to right for
    /// horizontal text, top to bottom for vertical, reversed when Bidi is set. A gap with no fixed
    /// size gets a "space" rect of star size 1 so leftover room is shared.
    /// </summary>
    private static void SetupColumns(Page page, SectionLayout section, PageSection pageSection)
    {
      var pr = pageSection.Rect;
      bool vertical = section.VerticalText;
      bool flipped = section.VerticalTextFlipped;

      if (section.Columns == null)
      {
        // Without column definitions a single column fills the whole section rect.
        var singleColumn = new PageColumn(vertical, flipped);
        var singleRect = singleColumn.AttachToPage(page);
        pageSection.Columns.Add(singleColumn);
        singleRect.Tag = "column";
        singleRect.SetLeft(pr, AnchorParam.Left, 0);
        singleRect.SetRight(pr, AnchorParam.Right, 0);
        singleRect.SetTop(pr, AnchorParam.Top, 0);
        singleRect.SetBottom(pr, AnchorParam.Bottom, 0);
        singleRect.SetAngle(pr, 0);
        return;
      }

      LayoutRect lastCol = null;
      int n = section.Columns.Length;
      float fixedHeight = 0;
      float minWidth = 0;
      bool rightToLeft = section.Bidi;
      bool hasFixedHeight = false;
      bool hasMinWidth = false;
      bool allFixed;

      // varColExists means some column lacks a width; nonVarColExists means some column other than
      // the last lacks SpaceAfter. With neither, every size is fixed and the last column is not
      // pinned to the far edge.
      if (!section.EvenlySpaced)
      {
        var cols = section.Columns;
        // check if all columns are non-variable
        bool varColExists = false, nonVarColExists = false;
        for (int i = 0; i < n; i++)
        {
          var col = cols[i];
          if (!col.Width.HasValue) varColExists = true;
          if (!col.SpaceAfter.HasValue && i + 1 < n) nonVarColExists = true;
        }
        allFixed = !(varColExists || nonVarColExists);
        // mixed
        if (varColExists && nonVarColExists)
        {
          // When both widths and spaces are missing, each missing gap becomes a fixed 36 instead
          // of a star-sized space. Example: widths 100, none, 100 and no spaces give gaps of 36
          // and the middle column takes the rest.
          minWidth = 36;
          hasMinWidth = true;
        }
        TextColumnInfo lastInfo = null;
        for (int i = 0; i < n; i++)
        {
          var col = cols[i];
          var pcol = new PageColumn(col.Column, vertical, flipped);
          var lr = pcol.AttachToPage(page);
          pageSection.Columns.Add(pcol);
          lr.Tag = "column";
          lr.SetAngle(pr, 0);
          // The first column is pinned to the section's starting edge: left or top normally, right
          // or bottom for Bidi.
          if (lastInfo == null)
          {
            if (!rightToLeft)
            {
              if (!vertical)
                lr.SetLeft(pr, AnchorParam.Left, 0);
              else
                lr.SetTop(pr, AnchorParam.Top, 0);
            }
            else
            {
              if (!vertical)
                lr.SetRight(pr, AnchorParam.Right, 0);
              else
                lr.SetBottom(pr, AnchorParam.Bottom, 0);
            }
          }
          else
          {
            float spacing = 0;
            bool hasSpacing = false;

            // The gap comes from the previous column's SpaceAfter, else the mixed-case 36, else a
            // flexible space rect.
            if (lastInfo.SpaceAfter.HasValue)
            {
              spacing = lastInfo.SpaceAfter.Value;
              hasSpacing = true;
            }
            else if (hasMinWidth)
            {
              spacing = minWidth;
              hasSpacing = true;
            }

            if (!rightToLeft)
            {
              if (!vertical)
              {
                if (hasSpacing)
                {
                  lr.SetLeftAndOpposite(lastCol, AnchorParam.Right, spacing);
                }
                else
                {
                  var darr = page.CreateRect("space");
                  darr.SetAngle(pr, 0);
                  darr.SetTop(pr, AnchorParam.Top, 0);
                  darr.SetBottom(pr, AnchorParam.Bottom, 0);
                  darr.SetLeftAndOpposite(lastCol, AnchorParam.Right, 0);
                  darr.SetRightAndOpposite(lr, AnchorParam.Left, 0);
                  darr.SetStarWidth(1);
                }
              }
              else
              {
                if (hasSpacing)
                {
                  lr.SetTopAndOpposite(lastCol, AnchorParam.Bottom, spacing);
                }
                else
                {
                  var darr = page.CreateRect("space");
                  darr.SetAngle(pr, 0);
                  darr.SetLeft(pr, AnchorParam.Left, 0);
                  darr.SetRight(pr, AnchorParam.Right, 0);
                  darr.SetTopAndOpposite(lastCol, AnchorParam.Bottom, 0);
                  darr.SetBottomAndOpposite(lr, AnchorParam.Top, 0);
                  darr.SetStarHeight(1);
                }
              }
            }
            else
            if (!vertical)
            {
              if (hasSpacing)
              {
                // For Bidi the previous column is anchored after the new one, so each new column
                // sits on the earlier column's left or upper side.
                lastCol.SetLeftAndOpposite(lr, AnchorParam.Right, spacing);
              }
              else
              {
                var darr = page.CreateRect("space");
                darr.SetAngle(pr, 0);
                darr.SetTop(pr, AnchorParam.Top, 0);
                darr.SetBottom(pr, AnchorParam.Bottom, 0);
                darr.SetRightAndOpposite(lastCol, AnchorParam.Left, 0);
                darr.SetLeftAndOpposite(lr, AnchorParam.Right, 0);
                darr.SetStarWidth(1);
              }
            }
            else
            {
              if (hasSpacing)
              {
                lastCol.SetTopAndOpposite(lr, AnchorParam.Bottom, spacing);
              }
              else
              {
                var darr = page.CreateRect("space");
                darr.SetAngle(pr, 0);
                darr.SetLeft(pr, AnchorParam.Left, 0);
                darr.SetRight(pr, AnchorParam.Right, 0);
                darr.SetBottomAndOpposite(lastCol, AnchorParam.Top, 0);
                darr.SetTopAndOpposite(lr, AnchorParam.Bottom, 0);
                darr.SetStarHeight(1);
              }
            }
          }
          // Columns span the section across the flow axis; along it they take the declared width
          // (used as height for vertical text) or a star share.
          if (!vertical)
          {
            lr.SetTop(pr, AnchorParam.Top, 0);
            lr.SetBottom(pr, AnchorParam.Bottom, 0);
            if (col.Width.HasValue)
              lr.SetWidth(col.Width.Value);
            else
              lr.SetStarWidth(1);
          }
          else
          {
            lr.SetLeft(pr, AnchorParam.Left, 0);
            lr.SetRight(pr, AnchorParam.Right, 0);
            if (col.Width.HasValue)
              lr.SetHeight(col.Width.Value);
            else
              lr.SetStarHeight(1);
          }

          lastCol = lr;
          lastInfo = col;
        }
      }
      else
      {
        // Evenly spaced columns: a ColumnGap value becomes the fixed size of every column, and
        // ColumnWidth becomes the gap between them. With neither set the gap is 36 and the columns
        // share the rest equally; with only ColumnGap the gaps are star-sized space rects.
        if (section.ColumnGap.HasValue)
        {
          fixedHeight = section.ColumnGap.Value;
          hasFixedHeight = true;
        }
        if (section.ColumnWidth.HasValue)
        {
          minWidth = section.ColumnWidth.Value;
          hasMinWidth = true;
        }
        else if (!hasFixedHeight)
        {
          minWidth = 36.0f;
          hasMinWidth = true;
        }
        // All sizes count as fixed only when both values are set.
        allFixed = hasFixedHeight && hasMinWidth;

        for (int i = 0; i < n; i++)
        {
          var pcol = new PageColumn(vertical, flipped);
          var lr = pcol.AttachToPage(page);
          pageSection.Columns.Add(pcol);
          lr.Tag = "column";
          lr.SetAngle(pr, 0);
          if (lastCol == null)
          {
            if (!rightToLeft)
            {
              if (!vertical)
                lr.SetLeft(pr, AnchorParam.Left, 0);
              else
                lr.SetTop(pr, AnchorParam.Top, 0);
            }
            else
            {
              if (!vertical)
                lr.SetRight(pr, AnchorParam.Right, 0);
              else
                lr.SetBottom(pr, AnchorParam.Bottom, 0);
            }
          }
          else
          {
            float spacing = 0;
            bool hasSpacing = false;

            if (hasMinWidth)
            {
              spacing = minWidth;
              hasSpacing = true;
            }

            if (!rightToLeft)
            {
              if (!vertical)
              {
                if (hasSpacing)
                {
                  lr.SetLeftAndOpposite(lastCol, AnchorParam.Right, spacing);
                }
                else
                {
                  var darr = page.CreateRect("space");
                  darr.SetAngle(pr, 0);
                  darr.SetTop(pr, AnchorParam.Top, 0);
                  darr.SetBottom(pr, AnchorParam.Bottom, 0);
                  darr.SetLeftAndOpposite(lastCol, AnchorParam.Right, 0);
                  darr.SetRightAndOpposite(lr, AnchorParam.Left, 0);
                  darr.SetStarWidth(1);
                }
              }
              else
              {
                if (hasSpacing)
                {
                  lr.SetTopAndOpposite(lastCol, AnchorParam.Bottom, spacing);
                }
                else
                {
                  var darr = page.CreateRect("space");
                  darr.SetAngle(pr, 0);
                  darr.SetLeft(pr, AnchorParam.Left, 0);
                  darr.SetRight(pr, AnchorParam.Right, 0);
                  darr.SetTopAndOpposite(lastCol, AnchorParam.Bottom, 0);
                  darr.SetBottomAndOpposite(lr, AnchorParam.Top, 0);
                  darr.SetStarHeight(1);
                }
              }
            }
            else
            if (!vertical)
            {
              if (hasSpacing)
              {
                lastCol.SetLeftAndOpposite(lr, AnchorParam.Right, spacing);
              }
              else
              {
                var darr = page.CreateRect("space");
                darr.SetAngle(pr, 0);
                darr.SetTop(pr, AnchorParam.Top, 0);
                darr.SetBottom(pr, AnchorParam.Bottom, 0);
                darr.SetRightAndOpposite(lastCol, AnchorParam.Left, 0);
                darr.SetLeftAndOpposite(lr, AnchorParam.Right, 0);
                darr.SetStarWidth(1);
              }
            }
            else
            {
              if (hasSpacing)
              {
                lastCol.SetTopAndOpposite(lr, AnchorParam.Bottom, spacing);
              }
              else
              {
                var darr = page.CreateRect("space");
                darr.SetAngle(pr, 0);
                darr.SetLeft(pr, AnchorParam.Left, 0);
                darr.SetRight(pr, AnchorParam.Right, 0);
                darr.SetBottomAndOpposite(lastCol, AnchorParam.Top, 0);
                darr.SetTopAndOpposite(lr, AnchorParam.Bottom, 0);
                darr.SetStarHeight(1);
              }
            }
          }
          if (!vertical)
          {
            lr.SetTop(pr, AnchorParam.Top, 0);
            lr.SetBottom(pr, AnchorParam.Bottom, 0);
            if (hasFixedHeight)
              lr.SetWidth(fixedHeight);
            else
              lr.SetStarWidth(1);
          }
          else
          {
            lr.SetLeft(pr, AnchorParam.Left, 0);
            lr.SetRight(pr, AnchorParam.Right, 0);
            if (hasFixedHeight)
              lr.SetHeight(fixedHeight);
            else
              lr.SetStarHeight(1);
          }

          lastCol = lr;
        }
      }

      // Unless everything is fixed, the last column is pinned to the far edge so the star sizes
      // resolve against the section's size.
      if (!allFixed)
      {
        if (!rightToLeft)
        {
          if (!vertical)
            lastCol.SetRight(pr, AnchorParam.Right, 0);
          else
            lastCol.SetBottom(pr, AnchorParam.Bottom, 0);
        }
        else
        {
          if (!vertical)
            lastCol.SetLeft(pr, AnchorParam.Left, 0);
          else
            lastCol.SetTop(pr, AnchorParam.Top, 0);
        }
      }
    }
  }
}
