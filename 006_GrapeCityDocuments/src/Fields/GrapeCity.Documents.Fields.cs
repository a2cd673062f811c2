/*
 * Turns section content into laid-out pages, then places link-marker callouts in a pane beside
 * each page. LayoutParagraphs runs first: it walks each section's children through a PageSequencer
 * and a ColumnCursor, gathers paragraphs and tables into a pending list, and lays that list out
 * whenever the last item does not have to stay with the next one. It also draws line numbers for
 * each finished column. After all sections it rewrites page-number results whose final page
 * differs from the value recorded during layout. ArrangePages runs on the finished pages: it hangs
 * markers on their start and end pages and, when any exist, adds the side pane and scales pages to
 * fit. LayoutPageBlocks then builds and stacks one rounded box per marker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Fields
{
  internal partial class FlowLayouter
  {
    /// <summary>
    /// The colors and most of the float constants below are named values for the layout.
    /// ArrangePages, LayoutPageBlocks and CreateNumberLayout repeat several of these values as
    /// literals rather than reading the names.
    /// </summary>
    internal readonly static Color AlertRedFill = Color.FromArgb(248, 220, 221);

    internal readonly static Color PaleGrayFill = Color.FromArgb(244, 244, 244);

    internal readonly static Color SilverGrayFill = Color.FromArgb(223, 223, 223);

    internal readonly static Color AlertRedText = Color.FromArgb(209, 52, 56);

    internal readonly static Color DefaultTextColor = Color.Black;

    /// <summary>
    /// Matches the 257.4 pane width that ArrangePages sets on each page's marker pane.
    /// </summary>
    internal const float ColumnWidth = 257.4f;

    internal const float SmallEpsilon = 0.3f;

    internal const float MediumEpsilon = 0.6f;

    internal const float SeparatorGap = 6f;

    /// <summary>
    /// Matches the 22.5 offset from the marker pane's left edge where LayoutPageBlocks places each
    /// marker box.
    /// </summary>
    internal const float LeftIndent = 22.5f;

    internal const float WideIndent = 28.5f;

    /// <summary>
    /// Matches the 4.2 left and right inset of a marker box's inner area.
    /// </summary>
    internal const float InsetHorizontal = 4.2f;

    /// <summary>
    /// Matches the 3 top inset of a marker box's inner area.
    /// </summary>
    internal const float InsetVertical = 3f;

    /// <summary>
    /// Matches the 230.4 width of each marker box in LayoutPageBlocks.
    /// </summary>
    internal const float TextWidth = 230.4f;

    internal const float NegativeOffset = -8.4f;

    /// <summary>
    /// Matches the 222 MaxWidth given to each paragraph inside a marker box.
    /// </summary>
    internal const float MaxLineWidth = 222f;

    /// <summary>
    /// Matches the 11 font size used for line-number text in CreateNumberLayout.
    /// </summary>
    internal const float DefaultFontSize = 11f;

    /// <summary>
    /// Matches the 10 gap between the page margin and the marker pane in ArrangePages.
    /// </summary>
    internal const float PageMarginOffset = 10f;

    private const int MinLineCount = 20;

    private const int MaxLineCount = 120;

    /// <summary>
    /// Filled by the static constructor with one color for each name of HighlightColor.
    /// </summary>
    internal readonly static Color[] HighlightPalette;

    /// <summary>
    /// Replaced at the start of every LayoutParagraphs call, so each pass sequences pages from
    /// scratch.
    /// </summary>
    private PageSequencer _pageContext;

    private readonly GrapeCity.Documents.Word.Layout.BrabeVelLayout wordLayout;

    private readonly List<LayoutItem2> pendingItems;

    /// <summary>
    /// Keyed by document part. After layout, LayoutParagraphs writes the final page number into the
    /// entry for each re-rendered page field. The entry must already exist, because the indexer
    /// read throws otherwise.
    /// </summary>
    private readonly Dictionary<IDocumentPart, FragmentState> fragmentMap;

    private readonly Dictionary<IDocumentPart, BookmarkFieldInstruction> columnStates;

    private readonly Dictionary<IDocumentPart, SectionLayout> fieldResults;

    /// <summary>
    /// Fields whose text depends on the page that owns their paragraph. They are re-rendered and
    /// then cleared at the end of LayoutParagraphs.
    /// </summary>
    private readonly List<FieldRunState> pageNumberFields;

    /// <summary>
    /// Fields whose text depends on the total page count or on a cursor's NestingDepth. They are
    /// re-rendered and then cleared at the end of LayoutParagraphs.
    /// </summary>
    private readonly List<FieldRunState> inlineRecords;

    /// <summary>
    /// Set from the layout context in LayoutParagraphs and used to format the rewritten field
    /// results.
    /// </summary>
    private System.Globalization.CultureInfo culture;

    private FontCollection fontCollection;

    private bool hasPendingLine;

    /// <summary>
    /// Is passed into each new ColumnCursor so the state crosses sections. It is set when a column
    /// runs out of space and cleared when content is added or when a page-break-before paragraph
    /// uses it up, which stops a break from being applied twice.
    /// </summary>
    private bool pendingBreak;

    private bool isFirstPass;

    private bool isFinalPass;

    internal const float DefaultSpacing = 10f;

    internal const float MaxHeightLimit = 20000f;

    /// <summary>
    /// Does nothing when there are no link markers, or when none of them has a Start. Markers with
    /// a Start must also have an End, because both page indexes are read with no null check.
    /// </summary>
    internal void ArrangePages(LayoutContext context)
    {
      List<TextLinkMarker> list = context.LinkMarkers;
      int count = list.Count;
      if (count == 0)
      {
        return;
      }
      List<GrapeCity.Documents.Word.Layout.Page> pages = this.wordLayout.Pages;
      bool flag = false;
      for (int i = 0; i < count; i++)
      {
        TextLinkMarker marker = list[i];
        if (marker.Start != null)
        {
          pages[marker.Start.PageIndex].AddStartMarker(marker);
          pages[marker.End.PageIndex].AddEndMarker(marker);
          flag = true;
        }
      }
      // Once any marker is placed, every page gets a marker pane and a scale, including pages
      // without markers. Only pages that carry markers get LayoutPageBlocks.
      if (flag)
      {
        this.wordLayout.ScaledLayout = true;
        for (int j = 0; j < pages.Count; j++)
        {
          GrapeCity.Documents.Word.Layout.Page page = pages[j];
          FillRectElement fill = new FillRectElement();
          page.MarkerPane = fill;
          LayoutRect layoutRect = fill.AllocateRect(page);
          // The pane starts 10 to the right of the margin rectangle, spans the full page height
          // and is 257.4 wide. Its right edge P1X can therefore extend past the page width.
          layoutRect.SetLeft(page.MarginRect, AnchorParam.Right, 10f);
          layoutRect.SetTop(null, AnchorParam.Top, 0f);
          layoutRect.SetBottom(null, AnchorParam.Bottom, 0f);
          layoutRect.SetWidth(257.4f);
          page.PerformLayout();
          // Finds how far the pane sticks out beyond the page. The page is scaled so page plus
          // pane fits the original width, and the scaled content is centred vertically. For
          // example, with width 612, height 792 and P1X 879.4: Scale = 612/879.4 ≈ 0.696 and
          // ScaleOffset = 792 × 0.304 × 0.5 ≈ 120.4.
          float num = Math.Max(0f, layoutRect.P1X - page.Width);
          page.MarkerPaneWidth = num;
          if (num < 0.1f)
          {
            page.Scale = 1f;
            page.ScaleOffset = 0f;
          }
          else
          {
            page.Scale = page.Width / layoutRect.P1X;
            page.ScaleOffset = page.Height * (1f - page.Scale) * 0.5f;
          }
          if (page.Markers != null)
          {
            this.LayoutPageBlocks(page);
          }
        }
      }
    }

    /// <summary>
    /// Works in three phases. It measures each marker's paragraphs inside a rounded box, stacks the
    /// boxes down the pane and moves them toward their end positions, then turns the measured
    /// layouts into page fragments. Precondition: page.Markers is non-empty, because list[0] is
    /// read without a check.
    /// </summary>
    private void LayoutPageBlocks(GrapeCity.Documents.Word.Layout.Page page)
    {
      List<TextLinkMarker> list = page.Markers;
      bool flag = false;
      for (int i = 0; i < list.Count; i++)
      {
        List<LayoutItem2> list2 = new List<LayoutItem2>();
        TextLinkMarker marker = list[i];
        List<ParagraphLayout> list3 = marker.Paragraphs;
        for (int j = 0; j < list3.Count; j++)
        {
          ParagraphLayout paragraph = list3[j];
          // Special content such as non-text items is handled by TryAddSpecialContent. Ordinary
          // paragraphs without a Style are dropped from the box.
          if (!this.TryAddSpecialContent(list2, paragraph, ref flag, ObjectPlacement.LeftAligned, true, false))
          {
            Style style = paragraph.Style;
            if (style != null)
            {
              TextLayout textLayout = this.CreateParagraphLayout(paragraph, ref flag, style, ObjectPlacement.LeftAligned, true);
              list2.Add(new ParagraphItem(textLayout, paragraph, false));
            }
          }
        }
        RoundedContainer container = new RoundedContainer();
        marker.Container = container;
        marker.Items = list2;
        LayoutRect layoutRect = container.AllocateRect(page);
        // The box is pinned to the margin top and sits inside the marker pane. Its inner area is
        // inset by 3 at the top and 4.2 on each side, and the box height follows the inner area's
        // height through the 6 and 1 arguments.
        layoutRect.SetTop(page.MarginRect, AnchorParam.Top, 0f);
        layoutRect.SetLeft(page.MarkerPane.Rect, AnchorParam.Left, 22.5f);
        layoutRect.SetWidth(230.4f);
        LayoutRect layoutRect2 = container.HasArea.AllocateRect(page);
        layoutRect2.SetTop(layoutRect, AnchorParam.Top, 3f);
        layoutRect2.SetLeft(layoutRect, AnchorParam.Left, 4.2f);
        layoutRect2.SetRight(layoutRect, AnchorParam.Right, -4.2f);
        layoutRect.SetHeight(layoutRect2, AnchorParam.Height, 6f, 1f);
        List<ObjectRect> list4 = null;
        // num is the running bottom of the previous paragraph, which becomes the next paragraph's
        // MarginTop so paragraphs stack. num3 is the tallest bottom seen, counting both text and
        // anchored shared objects. list4 collects the rectangles of text-wrapping objects so that
        // later paragraphs flow around them.
        float num = 0f;
        float num2 = page.MarginRect.Height;
        float num3 = 0f;
        for (int k = 0; k < list2.Count; k++)
        {
          ParagraphItem item = list2[k] as ParagraphItem;
          if (item != null)
          {
            TextLayout layout = item.Layout;
            layout.AddSpacingAfterLastLine = false;
            layout.MaxWidth = new float?(222f);
            layout.MaxHeight = new float?(num2);
            layout.MarginTop = num;
            layout.ObjectRects = (list4 ?? ColorConverter.EmptyObjectRects);
            PositionAnchoredObjects(item);
            List<AnchoredObject> anchored = item.AnchoredItems;
            // The flag asks for the layout that takes anchored items into account only when the
            // paragraph has anchored items.
            layout.PerformLayout(anchored != null);
            num = layout.ContentRectangle.Bottom;
            num3 = Math.Max(num3, num);
            if (anchored != null)
            {
              for (int l = 0; l < anchored.Count; l++)
              {
                AnchoredObject anchoredObject = anchored[l];
                ObjectRect objectRect = anchoredObject.ObjectRect;
                if (objectRect != null && anchoredObject.Object is GrapeCity.Documents.Word.Layout.SharedObject)
                {
                  num3 = Math.Max(num3, objectRect.Bottom);
                  if (anchoredObject.WrapWithText)
                  {
                    if (list4 == null)
                    {
                      list4 = new List<ObjectRect>();
                    }
                    list4.Add(objectRect);
                  }
                }
              }
            }
          }
        }
        // The inner area is as tall as the lowest text or anchored object, so a picture that hangs
        // below the last line still fits inside the box.
        layoutRect2.SetHeight(num3);
      }
      page.PerformLayout();
      // Stacks the boxes with a gap of 1.2. num4 ends as the total stacked height. For example,
      // heights 100 and 60 give a second-box offset of 101.2 and a total of 161.2.
      float num4 = list[0].Container.Rect.Height;
      if (list.Count > 1)
      {
        for (int m = 1; m < list.Count; m++)
        {
          num4 += 1.2f;
          LayoutRect rect = list[m].Container.Rect;
          rect.GetPositionConstraint(TargetParam.Top).Offset = num4;
          num4 += rect.Height;
        }
        page.PerformLayout();
      }
      // num5 is the free height left in the margin. Each box is moved down toward its marker's
      // End.Y, but never by more than the remaining slack. Every later box moves with it so the
      // order and gaps stay the same. For example, with 400 slack and a first box 150 above its
      // end point, all boxes move 150 and 250 slack remains.
      float num5 = page.MarginRect.Height - num4;
      if (0.1f < num5)
      {
        for (int n = 0; n < list.Count; n++)
        {
          TextLinkMarker marker2 = list[n];
          float num6 = marker2.End.Y - marker2.Container.Rect.P0Y;
          if (0.1f < num6)
          {
            if (num6 < num5)
            {
              num5 -= num6;
            }
            else
            {
              num6 = num5;
              num5 = 0f;
            }
            // Relayout after each shift is needed because the next box's P0Y is read from the
            // updated layout.
            for (int num7 = n; num7 < list.Count; num7++)
            {
              list[num7].Container.Rect.GetPositionConstraint(TargetParam.Top).Offset += num6;
            }
            page.PerformLayout();
            if (num5 < 0.1f)
            {
              break;
            }
          }
        }
      }
      for (int num8 = 0; num8 < list.Count; num8++)
      {
        TextLinkMarker marker3 = list[num8];
        BlockList blocks = marker3.Container.HasArea;
        LayoutRect rect2 = blocks.Rect;
        List<LayoutItem2> items = marker3.Items;
        // Items are detached from the marker here because this phase consumes them. A second call
        // would find Items null.
        marker3.Items = null;
        for (int num9 = 0; num9 < items.Count; num9++)
        {
          ParagraphItem item2 = items[num9] as ParagraphItem;
          if (item2 != null)
          {
            TextLayout layout2 = item2.Layout;
            GrapeCity.Documents.Word.Layout.TextFragment textFragment = new GrapeCity.Documents.Word.Layout.TextFragment(layout2, item2);
            LayoutRect layoutRect3 = textFragment.AllocateRect(page);
            // Every text fragment is pinned to the inner area's top-left corner. The vertical
            // stacking comes from the MarginTop set during measuring, which is why ContentX and
            // ContentY are added to the size.
            layoutRect3.SetWidth(layout2.ContentWidth + layout2.ContentX);
            layoutRect3.SetHeight(layout2.ContentHeight + layout2.ContentY);
            layoutRect3.SetLeft(rect2, AnchorParam.Left, 0f);
            layoutRect3.SetTop(rect2, AnchorParam.Top, 0f);
            blocks.HasArea.Add(textFragment);
            IReadOnlyList<InlineObject> inlineObjects = layout2.InlineObjects;
            int count = inlineObjects.Count;
            if (count > 0)
            {
              List<GrapeCity.Documents.Word.Layout.ObjectFragment> list5 = textFragment.CreateInlineFragments(count);
              for (int num10 = 0; num10 < count; num10++)
              {
                InlineObject inlineObject = inlineObjects[num10];
                GrapeCity.Documents.Word.Layout.SharedObject sharedObject = (GrapeCity.Documents.Word.Layout.SharedObject) inlineObject.Object;
                ObjectRect objectRect2 = inlineObject.ObjectRect;
                if (objectRect2 != null && sharedObject != null)
                {
                  GrapeCity.Documents.Word.Layout.ObjectFragment objectFragment = null;
                  // Only group, picture and shape objects become fragments. Objects of any other
                  // kind, or with no ObjectRect, are skipped. Positions are relative to the inner
                  // area.
                  switch (sharedObject.ObjectKind)
                  {
                    case ShapeKind.Group:
                      objectFragment = new GrapeCity.Documents.Word.Layout.GroupShapeFragment((GrapeCity.Documents.Word.Layout.SharedGroupShape) sharedObject);
                      break;
                    case ShapeKind.Picture:
                      objectFragment = new GrapeCity.Documents.Word.Layout.PictureFragment((GrapeCity.Documents.Word.Layout.SharedPicture) sharedObject);
                      break;
                    case ShapeKind.Shape:
                      objectFragment = new GrapeCity.Documents.Word.Layout.ShapeFragment((GrapeCity.Documents.Word.Layout.SharedShape) sharedObject);
                      break;
                  }
                  if (objectFragment != null)
                  {
                    LayoutRect layoutRect4 = objectFragment.AllocateRect(page);
                    layoutRect4.SetWidth(objectRect2.Width);
                    layoutRect4.SetHeight(objectRect2.Height);
                    layoutRect4.SetLeft(rect2, AnchorParam.Left, objectRect2.Left);
                    layoutRect4.SetTop(rect2, AnchorParam.Top, objectRect2.Top);
                    list5.Add(objectFragment);
                    objectFragment.BuildChildren(this);
                  }
                }
              }
            }
            List<AnchoredObject> anchored2 = item2.AnchoredItems;
            if (anchored2 != null)
            {
              int count2 = anchored2.Count;
              if (count2 > 0)
              {
                List<GrapeCity.Documents.Word.Layout.ObjectFragment> list6 = textFragment.CreateAnchoredFragments(count2);
                for (int num11 = 0; num11 < count2; num11++)
                {
                  AnchoredObject anchoredObject = anchored2[num11];
                  // Anchored objects are placed by ContentObjectRect, not by the ObjectRect used
                  // for wrapping during measuring.
                  ObjectRect objectRect3 = anchoredObject.ContentObjectRect;
                  if (objectRect3 != null)
                  {
                    GrapeCity.Documents.Word.Layout.ObjectFragment objectFragment2 = null;
                    GrapeCity.Documents.Word.Layout.SharedObject sharedObject2 = (GrapeCity.Documents.Word.Layout.SharedObject) anchoredObject.Object;
                    switch (sharedObject2.ObjectKind)
                    {
                      case ShapeKind.Group:
                        objectFragment2 = new GrapeCity.Documents.Word.Layout.GroupShapeFragment((GrapeCity.Documents.Word.Layout.SharedGroupShape) sharedObject2);
                        break;
                      case ShapeKind.Picture:
                        objectFragment2 = new GrapeCity.Documents.Word.Layout.PictureFragment((GrapeCity.Documents.Word.Layout.SharedPicture) sharedObject2);
                        break;
                      case ShapeKind.Shape:
                        objectFragment2 = new GrapeCity.Documents.Word.Layout.ShapeFragment((GrapeCity.Documents.Word.Layout.SharedShape) sharedObject2);
                        break;
                    }
                    if (objectFragment2 != null)
                    {
                      LayoutRect layoutRect5 = objectFragment2.AllocateRect(page);
                      layoutRect5.SetWidth(objectRect3.Width);
                      layoutRect5.SetHeight(objectRect3.Height);
                      layoutRect5.SetLeft(rect2, AnchorParam.Left, objectRect3.Left);
                      layoutRect5.SetTop(rect2, AnchorParam.Top, objectRect3.Top);
                      // Below-text objects are checked before above-text ones, so an object
                      // flagged as both is drawn below the text. Objects with neither flag go to
                      // the wrapped list.
                      if (sharedObject2.BelowText)
                      {
                        page.GetBelowTextFragments().Add(objectFragment2);
                      }
                      else if (sharedObject2.AboveText)
                      {
                        page.GetAboveTextFragments().Add(objectFragment2);
                      }
                      else
                      {
                        page.GetWrappedFragments().Add(objectFragment2);
                      }
                      list6.Add(objectFragment2);
                      objectFragment2.BuildChildren(this);
                    }
                  }
                }
              }
            }
          }
        }
      }
      page.PerformLayout();
    }

    /// <summary>
    /// Fills HighlightPalette by index. HighlightColor must have at least 16 names or index 15
    /// throws. Any names beyond 16 keep the default Color value.
    /// </summary>
    static FlowLayouter()
    {
      Color[] array = new Color[Enum.GetNames(typeof(HighlightColor)).Length];
      HighlightPalette = array;
      array[0] = Color.Black;
      array[1] = Color.Blue;
      array[2] = Color.Cyan;
      array[3] = Color.FromArgb(255, 0, 255, 0);
      array[4] = Color.Magenta;
      array[5] = Color.Red;
      array[6] = Color.Yellow;
      array[7] = Color.White;
      array[8] = Color.DarkBlue;
      array[9] = Color.DarkCyan;
      array[10] = Color.DarkGreen;
      array[11] = Color.DarkMagenta;
      array[12] = Color.DarkRed;
      array[13] = Color.FromArgb(255, 128, 128, 0);
      array[14] = Color.DarkGray;
      array[15] = Color.LightGray;
    }

    /// <summary>
    /// Only the layout target and the collections are set here. culture and _pageContext stay unset
    /// until LayoutParagraphs runs, and fontCollection until Fonts is assigned.
    /// </summary>
    internal FlowLayouter(GrapeCity.Documents.Word.Layout.BrabeVelLayout layout)
    {
      this.wordLayout = layout;
      this.pendingItems = new List<LayoutItem2>();
      this.fragmentMap = new Dictionary<IDocumentPart, FragmentState>();
      this.columnStates = new Dictionary<IDocumentPart, BookmarkFieldInstruction>();
      this.fieldResults = new Dictionary<IDocumentPart, SectionLayout>();
      this.pageNumberFields = new List<FieldRunState>();
      this.inlineRecords = new List<FieldRunState>();
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so changes made by callers are seen by this
    /// layouter.
    /// </summary>
    internal Dictionary<IDocumentPart, FragmentState> PageNumberStates
    {
      get
      {
        return this.fragmentMap;
      }
    }

    internal Dictionary<IDocumentPart, BookmarkFieldInstruction> ColumnStates
    {
      get
      {
        return this.columnStates;
      }
    }

    internal Dictionary<IDocumentPart, SectionLayout> FrameStates
    {
      get
      {
        return this.fieldResults;
      }
    }

    internal FontCollection Fonts
    {
      get
      {
        return this.fontCollection;
      }
      set
      {
        this.fontCollection = value;
      }
    }

    internal bool IsFirstPass
    {
      get
      {
        return this.isFirstPass;
      }
      set
      {
        this.isFirstPass = value;
      }
    }

    internal bool IsFinalPass
    {
      get
      {
        return this.isFinalPass;
      }
      set
      {
        this.isFinalPass = value;
      }
    }

    /// <summary>
    /// Drives the main flow layout, one section per AdvanceSection call. list holds items waiting
    /// to be laid out, and num carries a continuous line number from one section to the next. The
    /// inner loop repeats over the current section while the cursor still has room after a column
    /// is finished.
    /// </summary>
    internal void LayoutParagraphs(LayoutContext context)
    {
      this.culture = context.Culture;
      this._pageContext = new PageSequencer(this, context, this.wordLayout);
      List<LayoutItem2> list = new List<LayoutItem2>();
      LineNumberLayout lineNumbers;
      int num = 0;
      while (this._pageContext.AdvanceSection())
      {
        // flag tells whether the sequencer reports StartsSection. flag2 is true only on the first
        // pass over the current section. flag3 is passed by reference to the paragraph builders
        // and is set whenever a page-break-before is met.
        ColumnCursor cursor = new ColumnCursor(this._pageContext, this.pendingBreak);
        bool flag = this._pageContext.StartsSection;
        bool flag2 = true;
        bool flag3 = false;
        lineNumbers = cursor.PageStyle;
        // A carried line number is dropped when the new section has no line numbering, and becomes
        // the start number when numbering continues from the previous section.
        if (num != 0)
        {
          if (lineNumbers == null)
          {
            num = 0;
          }
          else if (lineNumbers.ContinuesFromPrevious)
          {
            lineNumbers.StartNumber = num;
          }
        }
        bool flag4 = false;
        while (!flag4)
        {
          List<LayoutItem> children = this._pageContext.CurrentSection.Children;
          int num2 = children.Count - 1;
          for (int num3 = 0; num3 <= num2; num3++)
          {
            LayoutItem element = children[num3];
            ParagraphLayout paragraph;
            if ((paragraph = (element as ParagraphLayout)) != null)
            {
              // A paragraph followed by a table or other non-paragraph cannot share format,
              // shading or section grouping with it.
              if (num3 < num2 && !(children[num3 + 1] is ParagraphLayout))
              {
                paragraph.SameFormatAsNext = false;
                paragraph.SameShadingAsNext = false;
                paragraph.SameSectionAsNext = false;
              }
              // The first child on the first pass never forces a break. If a break is already
              // pending, it is used up instead of starting another page. Otherwise pending items
              // are flushed and blocks arranged before moving to a new page.
              if (paragraph.Format.PageBreakBefore && (num3 > 0 || !flag2))
              {
                if (this.pendingBreak)
                {
                  this.pendingBreak = false;
                }
                else
                {
                  if (list.Count > 0)
                  {
                    this.LayoutItems(list, cursor);
                  }
                  FlowLayouter.ResetLastFragmentFlags(cursor);
                  this.ArrangeBlocks(cursor, true);
                  cursor.AdvancePage();
                }
                flag3 = true;
              }
              if (!this.TryAddSpecialContent(list, paragraph, ref flag3, cursor.Direction, false, true))
              {
                // When TryAddSpecialContent does not handle the section's last child, the loop
                // ends without building that paragraph or flushing list. The leftover items are
                // flushed after the loop.
                if (num3 == num2)
                {
                  break;
                }
                this.pendingBreak = false;
                TextLayout textLayout = this.CreateParagraphLayout(paragraph, ref flag3, paragraph.Style, cursor.Direction, false);
                list.Add(new ParagraphItem(textLayout, paragraph, false));
              }
            }
            else
            {
              // Vertical columns skip every non-paragraph child, and only tables are taken among
              // the rest.
              if (cursor.IsVertical)
              {
                continue;
              }
              TableLayout table;
              if ((table = (element as TableLayout)) == null)
              {
                continue;
              }
              this.pendingBreak = false;
              this.AppendTableFragment(list, table);
            }
            int num4 = list.Count - 1;
            // In a section that StartsSection, a paragraph item produced by the last child is
            // removed. The num4 >= 0 check covers a list left empty by the removal.
            if (num3 == num2 && flag && list[num4].Kind == ContentCategory.Paragraph)
            {
              list.RemoveAt(num4);
              num4--;
            }
            // Items marked KeepWithNext stay in list until an item without the mark arrives, and
            // then the whole group is laid out together.
            if (num4 >= 0 && !list[num4].KeepWithNext)
            {
              this.LayoutItems(list, cursor);
            }
          }
          if (list.Count > 0)
          {
            this.LayoutItems(list, cursor);
          }
          flag4 = true;
          // Sections that do not StartsSection finish their column. With no space left, a break is
          // left pending for the next section. With space left, line numbers are drawn, the
          // sections are re-initialised and the children loop runs again.
          if (!flag)
          {
            cursor.DiscardSpare();
            this.FinishColumn(cursor);
            flag3 = false;
            if (!cursor.HasRemainingSpace())
            {
              this.pendingBreak = true;
            }
            else
            {
              if (lineNumbers != null)
              {
                this.LayoutLineNumbers(cursor, lineNumbers);
                if (lineNumbers.IsContinuous)
                {
                  num = lineNumbers.CurrentNumber;
                }
              }
              cursor.InitializeSections();
              flag2 = false;
              flag = this._pageContext.StartsSection;
              lineNumbers = cursor.PageStyle;
              cursor.Ordinal = 0;
              if (num != 0)
              {
                if (lineNumbers == null)
                {
                  num = 0;
                }
                else if (lineNumbers.ContinuesFromPrevious)
                {
                  lineNumbers.StartNumber = num;
                }
                else if (lineNumbers.ContinuesOnPage)
                {
                  cursor.Ordinal = num;
                }
              }
              flag4 = false;
            }
          }
        }
        FlowLayouter.ResetLastFragmentFlags(cursor);
        this.ArrangeBlocks(cursor, true);
        if (lineNumbers != null && lineNumbers.IsContinuous)
        {
          num = lineNumbers.CurrentNumber;
        }
        int pageNumber = cursor.CurrentPage.PageNumber;
        // An extra page is created when the page number's parity matches the even or odd start
        // flag and the spare column index is not 0. Otherwise a spare page at column 0 is revoked
        // unless a break is pending. For example, with StartsOddPage on page 3 (3 & 1 = 1), a page
        // is added if the spare column index is nonzero.
        if (this._pageContext.StartsEvenPage && (pageNumber & 1) == 0 || this._pageContext.StartsOddPage && (pageNumber & 1) != 0)
        {
          if (cursor.SpareColumnIndex != 0)
          {
            this._pageContext.CreatePage(false);
          }
        }
        else if (cursor.SpareColumnIndex == 0 && !this.pendingBreak)
        {
          this._pageContext.RevokePage(cursor.SparePage);
        }
      }
      // Walks the fields backwards after all pages exist. Only fields whose paragraph has an owner
      // page and no pending layouts are touched. The run text is re-formatted only when the final
      // page differs from the recorded Index, and the paragraph is relaid and moved back to its
      // stored position.
      List<FieldRunState> list2 = this.pageNumberFields;
      if (list2.Count > 0)
      {
        for (int i = list2.Count - 1; i >= 0; i--)
        {
          FieldRunState field = list2[i];
          TextRun run = field.CurrentRun;
          ParagraphItem item = field.Range;
          if (item.OwnerPage != null && (item.PendingLayouts == null || item.PendingLayouts.Count == 0))
          {
            int pageNum = item.OwnerPage.PageNum;
            if (pageNum != field.Index)
            {
              run.Text = field.FormatOptions.Format(pageNum, this.culture).ToString();
              TextLayout layout = item.Layout;
              layout.PerformLayout(true);
              layout.ApplyOffset(item.PositionX, item.PositionY);
              this.fragmentMap[field.Layout].PageNumber = pageNum;
            }
          }
        }
        list2.Clear();
      }
      List<FieldRunState> list3 = this.inlineRecords;
      if (list3.Count > 0)
      {
        int count = this.wordLayout.Pages.Count;
        for (int k = list3.Count - 1; k >= 0; k--)
        {
          FieldRunState field2 = list3[k];
          TextRun run2 = field2.CurrentRun;
          ParagraphItem item2 = field2.Range;
          if (item2.PendingLayouts == null || item2.PendingLayouts.Count == 0)
          {
            // Without a Cursor the value is the total page count, so with 12 pages a field
            // recorded with Index 1 is re-formatted from 12. With a Cursor the value is the
            // Cursor's NestingDepth.
            int num5 = (field2.Cursor == null) ? count : field2.Cursor.NestingDepth;
            if (num5 != field2.Index)
            {
              run2.Text = field2.FormatOptions.Format(num5, this.culture).ToString();
              TextLayout layout2 = item2.Layout;
              layout2.PerformLayout(true);
              layout2.ApplyOffset(item2.PositionX, item2.PositionY);
            }
          }
        }
        list3.Clear();
      }
    }

    /// <summary>
    /// Starts from Ordinal, or from StartNumber when Ordinal is 0, and writes the number into
    /// CurrentNumber. Advance runs for every counted line, so lines whose number is not shown still
    /// use up a value. Fragments flagged ExcludeFromLineNumbers and non-text blocks use none.
    /// </summary>
    private void LayoutLineNumbers(ColumnCursor cursor, LineNumberLayout lineNumbers)
    {
      int num = cursor.Ordinal;
      if (num == 0)
      {
        num = lineNumbers.StartNumber;
      }
      lineNumbers.CurrentNumber = num;
      FontCollection fonts = cursor.Owner.Source.Fonts;
      float distance = lineNumbers.Distance;
      List<GrapeCity.Documents.Word.Layout.PageColumn> columns = cursor.CurrentSection.Columns;
      GrapeCity.Documents.Word.Layout.Page page = cursor.CurrentPage.Page;
      if (!cursor.IsVertical)
      {
        for (int i = 0; i < columns.Count; i++)
        {
          GrapeCity.Documents.Word.Layout.PageColumn pageColumn = columns[i];
          LayoutRect rect = pageColumn.Rect;
          List<GrapeCity.Documents.Word.Layout.BlockElement> blocks = pageColumn.Blocks;
          for (int j = 0; j < blocks.Count; j++)
          {
            GrapeCity.Documents.Word.Layout.TextFragment textFragment = blocks[j] as GrapeCity.Documents.Word.Layout.TextFragment;
            if (textFragment != null && !textFragment.ExcludeFromLineNumbers)
            {
              LayoutRect rect2 = textFragment.Rect;
              IReadOnlyList<TextLine> lines = textFragment.TextLayout.Lines;
              List<GrapeCity.Documents.Word.Layout.TextFragment> list = page.GetLineNumberFragments();
              for (int k = 0; k < lines.Count; k++)
              {
                if (lineNumbers.IsNumberShown)
                {
                  // Lines up the number's first baseline with the text line's baseline, and puts
                  // its right edge distance to the left of the column. For example, a line
                  // baseline of 14.2 and a number baseline of 9.9 give a top offset of 4.3.
                  float baseline = lines[k].Baseline;
                  TextLayout textLayout = FlowLayouter.CreateNumberLayout(fonts, lineNumbers.CurrentNumber, FlowDirection.LeftToRight);
                  float baseline2 = textLayout.Lines[0].Baseline;
                  RectangleF contentRectangle = textLayout.ContentRectangle;
                  GrapeCity.Documents.Word.Layout.TextFragment textFragment2 = new GrapeCity.Documents.Word.Layout.TextFragment(textLayout);
                  LayoutRect layoutRect = textFragment2.AllocateRect(page);
                  layoutRect.SetWidth(contentRectangle.Right);
                  layoutRect.SetHeight(contentRectangle.Bottom);
                  layoutRect.SetTop(rect2, AnchorParam.Top, baseline - baseline2);
                  layoutRect.SetRight(rect, AnchorParam.Left, -distance);
                  list.Add(textFragment2);
                }
                lineNumbers.Advance();
              }
            }
          }
        }
      }
      else
      {
        for (int l = 0; l < columns.Count; l++)
        {
          GrapeCity.Documents.Word.Layout.PageColumn pageColumn2 = columns[l];
          LayoutRect rect3 = pageColumn2.Rect;
          List<GrapeCity.Documents.Word.Layout.BlockElement> blocks2 = pageColumn2.Blocks;
          for (int m = 0; m < blocks2.Count; m++)
          {
            GrapeCity.Documents.Word.Layout.TextFragment textFragment3 = blocks2[m] as GrapeCity.Documents.Word.Layout.TextFragment;
            if (textFragment3 != null && !textFragment3.ExcludeFromLineNumbers)
            {
              LayoutRect rect4 = textFragment3.Rect;
              IReadOnlyList<TextLine> lines2 = textFragment3.TextLayout.Lines;
              List<GrapeCity.Documents.Word.Layout.TextFragment> list2 = page.GetLineNumberFragments();
              for (int n = 0; n < lines2.Count; n++)
              {
                if (lineNumbers.IsNumberShown)
                {
                  float x = lines2[n].X;
                  // For vertical columns the number is laid out right-to-left and takes the
                  // column's angle. Its bottom sits distance above the column top, and it is moved
                  // along by the gap between the line's X and the number's first-line X.
                  TextLayout textLayout2 = FlowLayouter.CreateNumberLayout(fonts, lineNumbers.CurrentNumber, FlowDirection.RightToLeft);
                  float x2 = textLayout2.Lines[0].X;
                  RectangleF contentRectangle2 = textLayout2.ContentRectangle;
                  GrapeCity.Documents.Word.Layout.TextFragment textFragment4 = new GrapeCity.Documents.Word.Layout.TextFragment(textLayout2);
                  LayoutRect layoutRect2 = textFragment4.AllocateRect(page);
                  layoutRect2.SetWidth(contentRectangle2.Right);
                  layoutRect2.SetHeight(contentRectangle2.Bottom);
                  layoutRect2.SetAngle(rect3, 0);
                  layoutRect2.SetBottom(rect3, AnchorParam.Top, -distance);
                  layoutRect2.SetLeft(rect4, AnchorParam.Left, x - x2);
                  list2.Add(textFragment4);
                }
                lineNumbers.Advance();
              }
            }
          }
        }
      }
      page.PerformLayout();
    }

    /// <summary>
    /// Builds a standalone one-line layout with the default font at size 11 in DefaultTextColor,
    /// and switches off extra spacing before and after the line so baselines line up exactly. The
    /// digits use the invariant culture so they do not change with the current culture. Callers
    /// read Lines[0], which a non-empty number string provides after PerformLayout.
    /// </summary>
    private static TextLayout CreateNumberLayout(FontCollection fonts, int number, FlowDirection direction)
    {
      TextFormat textFormat = new TextFormat
      {
        Font = fonts.DefaultFont,
        FontSize = 11f,
        ForeColor = FlowLayouter.DefaultTextColor
      };
      TextLayout textLayout = new TextLayout(72f)
      {
        AddSpacingAfterLastLine = false,
        LineGapBeforeFirstLine = false,
        FlowDirection = direction,
        FontCollection = fonts
      };
      textLayout.Append(number.ToString(CultureInfo.InvariantCulture), textFormat);
      textLayout.PerformLayout(false);
      return textLayout;
    }
  }
}
