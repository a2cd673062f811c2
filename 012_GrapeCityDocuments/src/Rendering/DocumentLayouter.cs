/*
 * Lays out a Word document's body into pages and columns, and lays out comment balloons in a panel
 * added beside each page. LayoutDocument walks the sections through a ConverterContext and turns
 * each block into layout items that are flushed to the page cursor. Along the way it adds line
 * numbers and carries numbering across sections. It sets the text of queued field results once the
 * final page count is known. LayoutPages adds the side panel, scales pages that overflow, and then
 * LayoutPageContent stacks the balloons and places their text and shapes. The layouter holds state
 * across calls: the context, the isFirstLinePending flag and the fieldResults list.
 */
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace GrapeCity.Documents.Rendering
{
  internal partial class DocumentLayouter
  {
    /// <summary>
    /// Fixed colors exposed as internal statics; TextBlack is the color CreateNumberLayout uses for
    /// line-number digits.
    /// </summary>
    internal static readonly Color HighlightOverrideColor = Color.FromArgb(248, 220, 221);
    internal static readonly Color LightGrayFill = Color.FromArgb(244, 244, 244);
    internal static readonly Color BorderGray = Color.FromArgb(223, 223, 223);
    internal static readonly Color AccentRed = Color.FromArgb(209, 52, 56);
    internal static readonly Color TextBlack = Color.Black;

    /// <summary>
    /// Layout measures used by the comment panel code below: PageContentWidth is the panel width,
    /// NumberBlockWidth the balloon frame width, NumberInset and NumberTopGap the body insets
    /// inside the frame, and TextMaxWidth the wrap width of balloon text.
    /// </summary>
    internal const float PageContentWidth = 257.4f;
    internal const float SmallGap = 0.30f;
    internal const float MediumGap = 0.60f;
    internal const float ColumnGutter = 6f;
    internal const float LeftIndentWide = 22.5f;
    internal const float LeftIndentStandard = 28.5f;
    internal const float NumberInset = 4.2f;
    internal const float NumberTopGap = 3f;
    internal const float NumberBlockWidth = 230.4f;
    internal const float NumberRightOffset = -8.4f;
    internal const float TextMaxWidth = 222f;
    internal const float LineSpacing = 11.0f;
    internal const float MinimumSpacing = 10.0f;
    const int DefaultFontSize = 20;
    const int MaxLineCount = 120;

    /// <summary>
    /// Indexed by the position of a HighlightColor enum member; the static constructor fills it
    /// once.
    /// </summary>
    internal static readonly Color[] HighlightPalette;

    ConverterContext context;
    readonly BrabeVelLayout wordLayout;
    readonly List<LayoutItemBase> pendingFragments;
    readonly List<TextRunContext> fieldResults;
    FontCollection fontCollection;
    bool isFirstLinePending;
    bool hasFontOverride;
    bool isRightToLeft;

    static DocumentLayouter()
    {
      // The array has one slot per name in HighlightColor, and slots 0 to 15 are filled in enum
      // order.
      Color[] palette = new Color[ Enum.GetNames( typeof( HighlightColor ) ).Length ];
      palette[ 0 ] = Color.Black;
      palette[ 1 ] = Color.Blue;
      palette[ 2 ] = Color.Cyan;
      // Given as explicit ARGB: fully opaque with only the green channel at full value.
      palette[ 3 ] = Color.FromArgb( 255, 00, 255, 00 );
      palette[ 4 ] = Color.Magenta;
      palette[ 5 ] = Color.Red;
      palette[ 6 ] = Color.Yellow;
      palette[ 7 ] = Color.White;
      palette[ 8 ] = Color.DarkBlue;
      palette[ 9 ] = Color.DarkCyan;
      palette[ 10 ] = Color.DarkGreen;
      palette[ 11 ] = Color.DarkMagenta;
      palette[ 12 ] = Color.DarkRed;
      palette[ 13 ] = Color.FromArgb( 255, 128, 128, 0 );
      palette[ 14 ] = Color.DarkGray;
      palette[ 15 ] = Color.LightGray;
      HighlightPalette = palette;
    }

    /// <summary>
    /// Only the layout and the two lists are set here; context is created later, at the start of
    /// each LayoutDocument call.
    /// </summary>
    internal DocumentLayouter( BrabeVelLayout layout )
    {
      wordLayout = layout;
      pendingFragments = new List<LayoutItemBase>();
      fieldResults = new List<TextRunContext>();
    }

    internal FontCollection DefaultFonts
    {
      get => fontCollection;
      set => fontCollection = value;
    }

    internal bool HasFontOverrideFlag
    {
      get => hasFontOverride;
      set => hasFontOverride = value;
    }

    internal bool IsRtlFlag
    {
      get => isRightToLeft;
      set => isRightToLeft = value;
    }

    internal const float MinimumColumnWidth = 10.0f;
    internal const float MaxLayoutHeight = 20000;

    /// <summary>
    /// Runs only when the context holds comments. For each comment that has left bounds, it records
    /// a solid connector on the page at LeftBounds.Index and a dashed connector on the page at
    /// RightBounds.Index. If any connector was added, every page gets the side panel, and pages
    /// holding dashed connectors also get their balloons.
    /// </summary>
    internal void LayoutPages( DocumentLayoutContext layoutContext )
    {
      List<CommentLayout> comments = layoutContext.Comments;
      int count = comments.Count;
      if( count == 0 )
        return;

      {
        List<Page> pages = wordLayout.Pages;
        bool updated = false;
        for( int k = 0 ; k < count ; k++ )
        {
          CommentLayout comment = comments[k];
          // A comment without left bounds gets no connectors, and no balloon is laid out for it.
          if( comment.LeftBounds != null )
          {
            pages[comment.LeftBounds.Index].AddSolidConnector( comment );
            pages[comment.RightBounds.Index].AddDashedConnector( comment );
            updated = true;
          }
        }
        if( updated )
        {
          // Scaling is switched on only when at least one comment was placed. Pages with no
          // comments still get the panel, so all pages keep the same extra width.
          wordLayout.ScaleEnabled = true;
          for( int i = 0 ; i < pages.Count ; i++ )
          {
            Page page = pages[i];
            BorderedFillElement fill = new BorderedFillElement();
            page.BackgroundFill = fill;
            var container = fill.AttachToPage( page );
            // The panel starts 10 units to the right of the margin rect's right edge and spans the
            // full page height.
            container.SetLeft( page.MarginRect, AnchorParam.Right, 10f );
            container.SetTop( null, AnchorParam.Top, 0 );
            container.SetBottom( null, AnchorParam.Bottom, 0 );

            container.SetWidth( PageContentWidth );

            page.PerformLayout();

            // P1X is the panel's right edge after layout; overhang is how far it extends past the
            // page, clamped at 0.
            float overhang = Math.Max( 0, container.P1X - page.Width );
            page.ExtraWidth = overhang;
            if( overhang < 0.1f )
            {
              page.LeftOffset = 1;
              page.TopOffset = 0;
            }
            else
            {
              // The scale fits page plus panel back into the page width, and TopOffset centers the
              // scaled height vertically. Example: width 612 and P1X 880 give 0.695; height 792
              // gives TopOffset 792 × 0.305 × 0.5 ≈ 120.6.
              page.LeftOffset = page.Width / container.P1X;
              page.TopOffset = page.Height * ( 1 - page.LeftOffset ) * 0.5f;
            }
            // Only pages reached by some comment's RightBounds have dashed connectors, so only
            // those pages get balloon content.
            if( page.DashedConnectors != null )
              LayoutPageContent( page );
          }
        }
      }
    }

    /// <summary>
    /// Builds one rounded frame per comment on the page in three passes. The first pass sizes each
    /// frame from its text and objects. The second stacks the frames and pushes them down toward
    /// their commented text as far as free space allows. The third turns the measured layouts into
    /// text and object fragments.
    /// </summary>
    void LayoutPageContent( Page page )
    {
      List<CommentLayout> comments = page.DashedConnectors;
      bool pageBreak = false;
      for( int i = 0 ; i < comments.Count ; i++ )
      {
        List<LayoutItemBase> items = new List<LayoutItemBase>();
        CommentLayout comment = comments[ i ];
        List<ParagraphBox> paragraphs = comment.Paragraphs;
        for( int j = 0 ; j < paragraphs.Count ; j++ )
        {
          ParagraphBox paragraph = paragraphs[ j ];
          // When BuildParagraph returns false, a paragraph that has a style still gets a layout
          // built from that style; one without a style adds nothing.
          if( !BuildParagraph( items, paragraph, ref pageBreak, TextDirection.Horizontal, true, false ) )
          {
            Style style = paragraph.ParagraphStyle;
            if( style != null )
            {
              TextLayout layout = CreateStyleLayout( paragraph, ref pageBreak, style, TextDirection.Horizontal, true );
              items.Add( new ParagraphLayoutItem( layout, paragraph, false ) );
            }
          }
        }

        RoundedFrameElement frame = new RoundedFrameElement();
        // Anchor and Lines keep the frame and the built items on the comment, so the later passes
        // can reach them after the page layout.
        comment.Anchor = frame;
        comment.Lines = items;
        var frameRect = frame.AttachToPage( page );

        frameRect.SetTop( page.MarginRect, AnchorParam.Top, 0 );
        var fillRect = page.BackgroundFill.Rect;
        // Each frame is placed relative to the side panel created in LayoutPages, so that panel
        // must already be attached.
        frameRect.SetLeft( fillRect, AnchorParam.Left, LeftIndentWide );

        frameRect.SetWidth( NumberBlockWidth );

        var body = frame.IsVisible;
        var bodyRect = body.AttachToPage( page );

        // The body rect sits inside the frame, NumberTopGap down and NumberInset in from both
        // sides.
        bodyRect.SetTop( frameRect, AnchorParam.Top, NumberTopGap );
        bodyRect.SetLeft( frameRect, AnchorParam.Left, NumberInset );
        bodyRect.SetRight( frameRect, AnchorParam.Right, -NumberInset );

        // The frame height follows the body rect's height, with ColumnGutter and a factor of 1.0
        // passed along, so the frame grows when the body height is set below.
        frameRect.SetHeight( bodyRect, AnchorParam.Height, ColumnGutter, 1.0f );

        // wrapRects stays null until an object that wraps text is found; until then each layout
        // gets Licensing.objectRects as its object rects.
        List<ObjectRect> wrapRects = null;
        float top = 0;
        float maxHeight = page.MarginRect.Height;
        float bottom = 0;
        for( int k = 0 ; k < items.Count ; k++ )
        {
          ParagraphLayoutItem item = items[ k ] as ParagraphLayoutItem;
          if( item != null )
          {
            TextLayout layout = item.TextLayout;
            layout.AddSpacingAfterLastLine = false;
            layout.MaxWidth = TextMaxWidth;
            layout.MaxHeight = maxHeight;
            // Each paragraph starts at the previous paragraph's content bottom, so paragraphs
            // stack downward inside one body coordinate space.
            layout.MarginTop = top;
            layout.ObjectRects = wrapRects ?? Licensing.objectRects;

            // Anchored positions are applied before PerformLayout, and the layout call is told
            // whether the item has anchored objects.
            ApplyAnchoredPositions( item );
            List<AnchoredObject> anchored = item.AnchoredObjects;
            layout.PerformLayout( anchored != null );
            top = layout.ContentRectangle.Bottom;
            // bottom is the greatest extent of the text and of any shared anchored object, so the
            // body tall enough to hold shapes that reach below the text.
            bottom = Math.Max( bottom, top );

            if( anchored != null )
            {
              for( int m = 0 ; m < anchored.Count ; m++ )
              {
                AnchoredObject anchoredObject = anchored[ m ];
                ObjectRect objectRect = anchoredObject.ObjectRect;
                if( objectRect != null && anchoredObject.Object is SharedObject )
                {
                  bottom = Math.Max( bottom, objectRect.Bottom );
                  // Wrapping objects are added for all later paragraphs in this balloon, so
                  // following text flows around them.
                  if( anchoredObject.WrapWithText )
                  {
                    if( wrapRects == null )
                    {
                      wrapRects = new List<ObjectRect>();
                    }
                    wrapRects.Add( objectRect );
                  }
                }
              }
            }
          }
        }
        bodyRect.SetHeight( bottom );
      }
      // After this layout, every frame still has top offset 0 from the margin top, and each one's
      // measured height is known.
      page.PerformLayout();

      // Stacks the frames with a gap of 1.2. Example: heights 40, 30 and 50 give tops 0, 41.2 and
      // 72.4, and offset ends at 122.4, the stack height.
      float offset = comments[ 0 ].Anchor.Rect.Height;
      if( comments.Count > 1 )
      {
        const float Spacing = 1.2f;
        for( int i = 1 ; i < comments.Count ; i++ )
        {
          offset += Spacing;
          LayoutRect rect = comments[ i ].Anchor.Rect;
          rect.GetPositionConstraint( TargetParam.Top ).Offset = offset;
          offset += rect.Height;
        }
        page.PerformLayout();
      }

      // freeSpace is the margin height not used by the stack. Frames can move down only by this
      // amount in total, so the stack never runs past the margin bottom.
      float freeSpace = page.MarginRect.Height - offset;
      if( 0.1f < freeSpace )
      {
        for( int i = 0 ; i < comments.Count ; i++ )
        {
          CommentLayout comment = comments[ i ];
          // shift is how far this frame lies above the top of the text it comments on. When shift
          // is positive, this frame and every frame after it move down, so their order and gaps
          // are kept.
          float shift = comment.RightBounds.Top - comment.Anchor.Rect.P0Y;
          if( 0.1f < shift )
          {
            // The shift is clamped to the remaining space. Example: with freeSpace 100, a shift of
            // 30 leaves 70; a later shift of 90 is cut to 70, which ends the loop.
            if( shift < freeSpace )
            {
              freeSpace -= shift;
            }
            else
            {
              shift = freeSpace;
              freeSpace = 0;
            }
            for( int j = i ; j < comments.Count ; j++ )
            {
              LayoutRect rect = comments[ j ].Anchor.Rect;
              rect.GetPositionConstraint( TargetParam.Top ).Offset += shift;
            }
            // The page is laid out again so the next comment's P0Y reflects the frames already
            // moved.
            page.PerformLayout();
            if( freeSpace < 0.1f )
              break;
          }
        }
      }

      for( int i = 0 ; i < comments.Count ; i++ )
      {
        CommentLayout comment = comments[ i ];
        var body = comment.Anchor.IsVisible;
        LayoutRect bodyRect = body.Rect;
        List<LayoutItemBase> items = comment.Lines;
        // Lines is cleared once it has been read, so the comment no longer keeps the built items
        // after this pass.
        comment.Lines = null;
        for( int j = 0 ; j < items.Count ; j++ )
        {
          ParagraphLayoutItem item = items[ j ] as ParagraphLayoutItem;
          if( item != null )
          {
            TextLayout layout = item.TextLayout;
            TextFragment fragment = new TextFragment( layout, item );
            LayoutRect fragmentRect = fragment.AttachToPage( page );
            // Each fragment is sized to its layout's content extent plus content offset and placed
            // at the body's top-left. The MarginTop set in the first pass keeps the paragraphs
            // apart.
            fragmentRect.SetWidth( layout.ContentWidth + layout.ContentX );
            fragmentRect.SetHeight( layout.ContentHeight + layout.ContentY );
            fragmentRect.SetLeft( bodyRect, AnchorParam.Left, 0 );
            fragmentRect.SetTop( bodyRect, AnchorParam.Top, 0 );
            body.IsVisible.Add( fragment );

            IReadOnlyList<InlineObject> inlines = layout.InlineObjects;
            int inlineCount = inlines.Count;
            List<AnchoredObject> anchored;
            // Inline objects are turned into fragments by shape kind. Kinds other than Group,
            // Picture2 and Shape2 produce no fragment and are skipped.
            if( inlineCount > 0 )
            {
              List<ObjectFragment> inlineFragments = fragment.EnsureInlines( inlineCount );
              for( int k = 0 ; k < inlineCount ; k++ )
              {
                InlineObject inline = inlines[ k ];
                ObjectRect objectRect = inline.ObjectRect;
                if( objectRect != null )
                {
                  ObjectFragment objectFragment = null;
                  SharedObject shared = ( SharedObject ) inline.Object;
                  switch( shared.Kind )
                  {
                    case ShapeKind.Group:
                    objectFragment = new GroupShapeFragment( ( SharedGroupShape ) shared );
                    break;
                    case ShapeKind.Picture2:
                    objectFragment = new PictureFragment( ( SharedPicture ) shared );
                    break;
                    case ShapeKind.Shape2:
                    objectFragment = new ShapeFragment( ( SharedShape ) shared );
                    break;
                  }
                  if( objectFragment != null )
                  {
                    var objectFragmentRect = objectFragment.AttachToPage( page );
                    objectFragmentRect.SetWidth( objectRect.Width );
                    objectFragmentRect.SetHeight( objectRect.Height );
                    // The object rect's coordinates are relative to the text layout, which is
                    // itself placed at the body origin, so they are used as offsets from the body
                    // rect.
                    objectFragmentRect.SetLeft( bodyRect, AnchorParam.Left, objectRect.Left );
                    objectFragmentRect.SetTop( bodyRect, AnchorParam.Top, objectRect.Top );
                    inlineFragments.Add( objectFragment );

                    objectFragment.PrepareRender( this );
                  }
                }
              }
            }
            anchored = item.AnchoredObjects;
            if( anchored != null )
            {
              int anchoredCount = anchored.Count;
              if( anchoredCount > 0 )
              {
                List<ObjectFragment> anchoredFragments = fragment.EnsureObjects( anchoredCount );
                for( int k = 0 ; k < anchoredCount ; k++ )
                {
                  AnchoredObject anchoredObject = anchored[ k ];
                  // Anchored objects use ContentObjectRect, while the sizing pass above used
                  // ObjectRect.
                  ObjectRect objectRect = anchoredObject.ContentObjectRect;
                  if( objectRect != null )
                  {
                    ObjectFragment objectFragment = null;
                    SharedObject shared = ( SharedObject ) anchoredObject.Object;
                    switch( shared.Kind )
                    {
                      case ShapeKind.Group:
                      objectFragment = new GroupShapeFragment( ( SharedGroupShape ) shared );
                      break;
                      case ShapeKind.Picture2:
                      objectFragment = new PictureFragment( ( SharedPicture ) shared );
                      break;
                      case ShapeKind.Shape2:
                      objectFragment = new ShapeFragment( ( SharedShape ) shared );
                      break;
                    }
                    if( objectFragment != null )
                    {
                      LayoutRect objectFragmentRect = objectFragment.AttachToPage( page );
                      objectFragmentRect.SetWidth( objectRect.Width );
                      objectFragmentRect.SetHeight( objectRect.Height );
                      objectFragmentRect.SetLeft( bodyRect, AnchorParam.Left, objectRect.Left );
                      objectFragmentRect.SetTop( bodyRect, AnchorParam.Top, objectRect.Top );
                      // Each anchored fragment goes into exactly one page list: behind the text,
                      // above the text, or inline. It is also recorded on the text fragment.
                      if( shared.BelowText )
                        page.EnsureBelowTextObjects().Add( objectFragment );
                      else if( shared.AboveText )
                        page.EnsureAboveTextObjects().Add( objectFragment );
                      else
                        page.EnsureInlineObjects().Add( objectFragment );

                      anchoredFragments.Add( objectFragment );

                      objectFragment.PrepareRender( this );
                    }
                  }
                }
              }
            }
          }
        }
      }
      // A final layout resolves the positions of all fragments attached in the pass above.
      page.PerformLayout();
    }

    /// <summary>
    /// Lays out each section the context yields. Paragraphs and tables become layout items, which
    /// are flushed to the page cursor whenever the last item does not keep with the next. When
    /// context.BreaksPage is false, the page is committed and, if space remains, line numbers are
    /// added and the section content is run again on a new page. Afterwards, queued field results
    /// are filled using the total page count.
    /// </summary>
    internal void LayoutDocument( DocumentLayoutContext layoutContext )
    {
      context = new ConverterContext( this, layoutContext, wordLayout );
      List<LayoutItemBase> items = new List<LayoutItemBase>();
      ColumnRegion region;
      int lineNumber = 0;
      while( context.MoveNext() )
      {
        PageCursor cursor = new PageCursor( context, isFirstLinePending );
        bool isFinal = context.BreaksPage;
        bool isFirstPass = true;
        bool pageBreak = false;
        region = cursor.Region;
        // lineNumber holds numbering carried from an earlier section. A section without a
        // line-number region resets it, and a continuous region starts from it.
        if( lineNumber != 0 )
        {
          if( region == null )
            lineNumber = 0;
          else if( region.IsContinuous )
            region.StartNumber = lineNumber;
        }
        bool done = false;
        while( !done )
        {
          List<BlockItem> blocks = context.CurrentSection.Content;
          for( int lastIndex = blocks.Count - 1, index = 0 ; index <= lastIndex ; index++ )
          {
            BlockItem block = blocks[ index ];
            ParagraphBox paragraph = block as ParagraphBox;
            if( paragraph != null )
            {
              // A paragraph followed by a non-paragraph block is not grouped with the next block
              // for borders, shading or section.
              if( index < lastIndex && !( blocks[ index + 1 ] is ParagraphBox ) )
              {
                paragraph.SameBorders = false;
                paragraph.SameShading = false;
                paragraph.SameSection = false;
              }
              ParagraphFormat format = paragraph.Format;
              // A page break before the very first block of the first pass is ignored. If a fresh
              // page is already pending, the flag is used up instead of breaking again, which
              // prevents an empty page.
              if( format.PageBreakBefore && ( index > 0 || !isFirstPass ) )
              {
                if( isFirstLinePending )
                {
                  isFirstLinePending = false;
                }
                else
                {
                  // Pending items are flushed before the column is finished and the cursor moves
                  // on, so they stay on the page before the break.
                  if( items.Count > 0 )
                    LayoutFragments( items, cursor );
                  ClearLastFragmentFlags( cursor );
                  FinishColumn( cursor, true );
                  cursor.AdvanceSection();
                }
                pageBreak = true;
              }
              if( !BuildParagraph( items, paragraph, ref pageBreak, cursor.Mode, false, true ) )
              {
                // When BuildParagraph returns false for the last block, no style layout is added
                // and the block loop ends.
                if( index == lastIndex )
                  break;
                isFirstLinePending = false;
                TextLayout layout = CreateStyleLayout( paragraph, ref pageBreak, paragraph.ParagraphStyle, cursor.Mode, false );
                items.Add( new ParagraphLayoutItem( layout, paragraph, false ) );
              }
            }
            else
            {
              // Vertical sections skip tables, and blocks that are neither paragraphs nor tables
              // are skipped in both modes.
              if( cursor.IsVertical )
                continue;
              TableModel table = block as TableModel;
              if( table == null )
                continue;
              isFirstLinePending = false;
              AppendTable( items, table );
            }
            int lastItem = items.Count - 1;
            // On the last block of a final pass, a trailing item whose Kind is the enum's default
            // value is dropped before the flush.
            if( index == lastIndex && isFinal && items[ lastItem ].Kind == default )
            {
              items.RemoveAt( lastItem );
              lastItem--;
            }
            // Items marked KeepWithNext stay pending, so they are laid out together with the block
            // that follows.
            if( lastItem >= 0 && !items[ lastItem ].KeepWithNext )
              LayoutFragments( items, cursor );
          }
          if( items.Count > 0 )
            LayoutFragments( items, cursor );
          done = true;
          if( !isFinal )
          {
            // For a non-final pass, the page is committed and references are anchored before the
            // cursor checks its remaining space.
            cursor.CommitPage();
            AnchorReference( cursor );
            pageBreak = false;
            if( !cursor.HasSpaceLeft() )
            {
              // With no space left, the next section begins with a pending first line, and a
              // PageBreakBefore there is absorbed.
              isFirstLinePending = true;
            }
            else
            {
              if( region != null )
              {
                // Line numbers are added to the committed page before the cursor moves on. A
                // region that carries over passes its current number forward.
                AddLineNumbers( cursor, region );
                if( region.CarriesOver )
                  lineNumber = region.CurrentNumber;
              }
              cursor.StartNewPage();
              isFirstPass = false;
              isFinal = context.BreaksPage;
              region = cursor.Region;
              cursor.Cursor = 0;
              if( lineNumber != 0 )
              {
                if( region == null )
                  lineNumber = 0;
                else if( region.IsContinuous )
                  region.StartNumber = lineNumber;
                else if( region.ContinuesInSection )
                  cursor.Cursor = lineNumber;
              }
              done = false;
            }
          }
        }
        ClearLastFragmentFlags( cursor );
        FinishColumn( cursor, true );
        if( region != null && region.CarriesOver )
          lineNumber = region.CurrentNumber;
        int pageNumber = cursor.CurrentPage.PageIndex;
        // Tests the parity of the zero-based page index. An odd-page break on an even index, or an
        // even-page break on an odd index, creates an extra page, but only when the next column
        // index is not 0.
        if( context.OddPageBreak && ( pageNumber & 1 ) == 0 || context.EvenPageBreak && ( pageNumber & 1 ) != 0 )
        {
          if( cursor.NextColumnIndex != 0 )
            context.CreatePage( false );
        }
        else if( cursor.NextColumnIndex == 0 && !isFirstLinePending )
        {
          // Otherwise, when the next column index is 0 and no first line is pending, the cursor's
          // next page is handed back to the context through RevokePage.
          context.RevokePage( cursor.NextPage );
        }
      }

      List<TextRunContext> results = fieldResults;
      if( results.Count > 0 )
      {
        // These runs need the final page count, so they are set only after every section has been
        // laid out.
        int pageCount = wordLayout.Pages.Count;
        for( int i = results.Count - 1 ; i >= 0 ; i-- )
        {
          TextRunContext result = results[ i ];
          TextRun run = result.Run;
          ParagraphLayoutItem item = result.Decoration;
          // Only items whose text is not split into several TextLayouts get new text, a fresh
          // layout, and their saved offsets applied again.
          if( item.TextLayouts == null || item.TextLayouts.Count == 0 )
          {
            run.Text = result.Format.GetText( pageCount );
            TextLayout layout = item.TextLayout;
            layout.PerformLayout( true );
            layout.ApplyOffset( item.LeftOffset, item.TopOffset );
          }
        }
        results.Clear();
      }
    }

    /// <summary>
    /// Numbers each line of every text fragment in the cursor's columns, skipping fragments whose
    /// StartsLine is true. Numbering starts at cursor.Cursor, or at region.StartNumber when that is
    /// 0. region.Advance runs for every line even when ShouldPrint is false, so lines without a
    /// printed number still count.
    /// </summary>
    void AddLineNumbers( PageCursor cursor, ColumnRegion region )
    {
      int start = cursor.Cursor;
      if( start == 0 )
        start = region.StartNumber;
      region.CurrentNumber = start;
      DocumentLayoutContext layoutContext = cursor.Host.SectionSource;
      FontCollection fonts = layoutContext.FontList;
      float distance = region.Distance;
      List<PageColumn> columns = cursor.Section.Columns;
      Page page = cursor.CurrentPage.Page;
      if( !cursor.IsVertical )
      {
        for( int i = 0 ; i < columns.Count ; i++ )
        {
          PageColumn column = columns[ i ];
          LayoutRect columnRect = column.Rect;
          List<BlockElement> blocks = column.Blocks;
          for( int j = 0 ; j < blocks.Count ; j++ )
          {
            TextFragment fragment = blocks[ j ] as TextFragment;
            if( fragment == null || fragment.StartsLine )
              continue;
            LayoutRect fragmentRect = fragment.Rect;
            IReadOnlyList<TextLine> lines = fragment.TextLayout.Lines;
            List<TextFragment> pageFragments = page.EnsureTextFragments();
            for( int k = 0 ; k < lines.Count ; k++ )
            {
              if( region.ShouldPrint )
              {
                // The number's top is set so its baseline meets the line's baseline. Example: line
                // position 24 plus baseline 9 gives 33; a number baseline of 8.8 gives a top
                // offset of 24.2 from the fragment.
                float lineBaseline = lines[ k ].Position + lines[ k ].Baseline;
                TextLayout number = CreateNumberLayout( fonts, region.CurrentNumber, FlowDirection.LeftToRight );
                float numberBaseline = number.Lines[ 0 ].Position + number.Lines[ 0 ].Baseline;
                RectangleF bounds = number.ContentRectangle;
                TextFragment numberFragment = new TextFragment( number );
                LayoutRect numberRect = numberFragment.AttachToPage( page );
                numberRect.SetWidth( bounds.Right );
                numberRect.SetHeight( bounds.Bottom );
                numberRect.SetTop( fragmentRect, AnchorParam.Top, lineBaseline - numberBaseline );
                // The number's right edge sits distance units to the left of the column's left
                // edge.
                numberRect.SetRight( columnRect, AnchorParam.Left, -distance );
                pageFragments.Add( numberFragment );
              }
              region.Advance();
            }
          }
        }
      }
      else
      {
        for( int i = 0 ; i < columns.Count ; i++ )
        {
          PageColumn column = columns[ i ];
          LayoutRect columnRect = column.Rect;
          List<BlockElement> blocks = column.Blocks;
          for( int j = 0 ; j < blocks.Count ; j++ )
          {
            TextFragment fragment = blocks[ j ] as TextFragment;
            if( fragment == null || fragment.StartsLine )
              continue;
            LayoutRect fragmentRect = fragment.Rect;
            IReadOnlyList<TextLine> lines = fragment.TextLayout.Lines;
            List<TextFragment> pageFragments = page.EnsureTextFragments();
            for( int k = 0 ; k < lines.Count ; k++ )
            {
              if( region.ShouldPrint )
              {
                float linePosition = lines[ k ].Position + lines[ k ].Baseline;
                TextLayout number = CreateNumberLayout( fonts, region.CurrentNumber, FlowDirection.VerticalRightToLeft );
                float numberPosition = number.Lines[ 0 ].Position + number.Lines[ 0 ].Baseline;
                RectangleF bounds = number.ContentRectangle;
                TextFragment numberFragment = new TextFragment( number );
                LayoutRect numberRect = numberFragment.AttachToPage( page );
                numberRect.SetWidth( bounds.Right );
                numberRect.SetHeight( bounds.Bottom );
                // In vertical mode the number takes the column's angle. It sits distance units
                // beyond the column's top edge and is aligned along the line position instead of
                // the baseline.
                numberRect.SetAngle( columnRect, 0 );
                numberRect.SetBottom( columnRect, AnchorParam.Top, -distance );
                numberRect.SetLeft( fragmentRect, AnchorParam.Left, linePosition - numberPosition );
                pageFragments.Add( numberFragment );
              }
              region.Advance();
            }
          }
        }
      }
      // A single layout pass places all the number fragments added to the page.
      page.PerformLayout();
    }

    /// <summary>
    /// Builds an 11-point, black, single-run layout of the number in the collection's default font,
    /// with no extra spacing before the first line or after the last. Invariant culture keeps the
    /// digits independent of the current culture, and the layout is done before it is returned, so
    /// callers can read Lines[0] and ContentRectangle.
    /// </summary>
    static TextLayout CreateNumberLayout( FontCollection fonts, int number, FlowDirection direction )
    {
      TextFormat format = new TextFormat
      {
        Font = fonts.DefaultFont,
        FontSize = 11f,
        ForeColor = TextBlack
      };
      TextLayout layout = new TextLayout( 72f )
      {
        AddSpacingAfterLastLine = false,
        LineGapBeforeFirstLine = false,
        FlowDirection = direction,
        FontCollection = fonts
      };
      layout.Append( number.ToString( CultureInfo.InvariantCulture ), format );
      layout.PerformLayout( false );
      return layout;
    }

  }
}
