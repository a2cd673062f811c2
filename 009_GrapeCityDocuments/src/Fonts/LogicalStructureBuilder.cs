/*
 * Builds a logical structure from a document's structure tree and gives its elements access to the
 * page content they mark. Create sets the builder's fields and then calls BuildElements, which
 * passes the builder to Element.Create for each top-level StructElement. Page content is parsed
 * lazily: GetPageContent turns a page's content stream into an operator list once per builder,
 * caches it, and indexes every marked-content sequence that carries an MCID, including those
 * inside form XObjects. The static helpers collect the marked-content operators of an element's
 * subtree for each page. They then either locate images in those operators or rebuild text
 * paragraphs through layout, line grouping and BuildPageContext.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Recognition;
using GrapeCity.Documents.Pdf.Recognition.Structure;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.TextMap;
using ContentItemBase = GrapeCity.Documents.Pdf.Recognition.Structure.ContentItemBase;
using GrapeCity.Documents.ColorSpaces;

namespace GrapeCity.Documents.Fonts
{
  internal class LogicalStructureBuilder
  {
    public EldeRaDocument Document;
    public float RenderWidth;
    public float RenderHeight;
    public bool UseAlternateMode;
    public StructureRecognitionOptions Options;
    public LogicalStructure Structure;
    public bool IncludeHiddenContent;

    /// <summary>
    /// Only the root's direct items are converted here, and items for which Element.Create returns
    /// null are dropped.
    /// </summary>
    private void BuildElements()
    {
      foreach (StructElement structElement in this.Document.StructTreeRoot.Items)
      {
        Element element = Element.Create(this.Structure, structElement, this);
        if (element != null)
          this.Structure.Elements.Add(element);
      }
    }

    /// <summary>
    /// Per-builder cache, so each page's content stream is parsed and indexed at most once however
    /// many elements refer to it.
    /// </summary>
    private Dictionary<Page, LogicalStructureBuilder.PageMarkedContent> pageContents = new Dictionary<Page, LogicalStructureBuilder.PageMarkedContent>();

    internal LogicalStructureBuilder.PageMarkedContent GetPageContent(Page page)
    {
      LogicalStructureBuilder.PageMarkedContent content;
      if (!this.pageContents.TryGetValue(page, out content))
      {
        // The operators are built with the page's user-to-device matrix for RenderWidth and
        // RenderHeight. The ViewState is passed only when hidden content is excluded, and
        // UseAlternateMode selects text-only operators. A page without a content stream gets a
        // PageMarkedContent with a null operator list and no entries.
        SizeF renderSize = page.GetRenderSize(this.RenderWidth, this.RenderHeight);
        RectangleF viewArea = new RectangleF(0.0f, 0.0f, renderSize.Width, renderSize.Height);
        OperatorList list;
        using (Stream stream = page.GetStream())
          list = stream == null ? null : OperatorListBuilder.Build(page.Doc, stream, page.InternalResources, page.GetUserToDeviceMatrix(this.RenderWidth, this.RenderHeight, false), this.IncludeHiddenContent ? null : this.Structure.ViewState, this.UseAlternateMode ? RenderOptions.TextOnly : RenderOptions.Render);
        content = LogicalStructureBuilder.PageMarkedContent.Create(page, list, this.Options, viewArea);
        this.pageContents.Add(page, content);
      }
      return content;
    }

    /// <summary>
    /// Returns null when the MCID is absent or occurs more than once on the page. For example, the
    /// same MCID found both in the page stream and inside a form XObject yields two entries, so
    /// there is no single match.
    /// </summary>
    internal LogicalStructureBuilder.MarkedContentEntry FindMarkedContent(Page page, int mcid)
    {
      List<LogicalStructureBuilder.MarkedContentEntry> entries;
      return this.GetPageContent(page).MarkedContentsByMcid.TryGetValue(mcid, out entries) && entries.Count == 1 ? entries[0] : null;
    }

    /// <summary>
    /// Matches entries whose form XObject is the same instance as formXObject; a second match makes
    /// the result null. Only entries whose Mcid equals mcid are compared.
    /// </summary>
    internal LogicalStructureBuilder.MarkedContentEntry FindFormMarkedContent(Page page, FormXObject formXObject, int mcid)
    {
      LogicalStructureBuilder.PageMarkedContent content = this.GetPageContent(page);
      LogicalStructureBuilder.MarkedContentEntry found = null;
      foreach (LogicalStructureBuilder.MarkedContentEntry entry in content.MarkedContents)
      {
        DoFormXObject doFormXObject = entry.FormXObject;
        // Entries outside any form XObject compare as null here, so passing a null formXObject
        // selects page-level entries.
        if (entry.Mcid == mcid && object.ReferenceEquals(doFormXObject != null ? doFormXObject.FormXObject : null, formXObject))
        {
          if (found != null)
            return null;
          found = entry;
        }
      }
      return found;
    }

    /// <summary>
    /// Builds one text buffer for the page. Each non-empty group becomes a paragraph, paragraphs
    /// are separated by "\r\n" and lines within a paragraph by a space. For example, with lines
    /// "AB" and "C" and no gaps, the first paragraph spans 0..4 with its lines at 0 and 3; the next
    /// paragraph then starts at 6.
    /// </summary>
    private static PageTextMap BuildPageContext(Page page, List<TextLineGroup> groups, LogicalStructureBuilder.TextLineComparer comparer)
    {
      float spacing = comparer.Options.CoefSpacing;
      PageTextMap pageContext = new PageTextMap(page);
      Dictionary<float, LineTransform> entries = new Dictionary<float, LineTransform>();
      StringBuilder text = new StringBuilder();
      List<TextFormatting.FormattedText> runs = new List<TextFormatting.FormattedText>();
      ColorSpaces.TextRun section = null;
      TextParagraph paragraph = null;
      int runIndex = 0;
      TextLine line = null;
      ColorSpaces.TextLine span = null;
      for (int i = 0; i < groups.Count; i++)
      {
        TextLineGroup group = groups[i];
        if (group.Lines.Count > 0)
        {
          if (text.Length > 0)
            text.Append("\r\n");
          paragraph = new TextParagraph();
          pageContext.ParagraphList.Add(paragraph);
          paragraph.TextMap = pageContext;
          paragraph.StartIndex = text.Length;
          LineTransform entry;
          // Paragraphs of equal angle share one LineTransform keyed by the float angle, so only
          // exactly equal angles share.
          if (!entries.TryGetValue(group.Source.Angle, out entry))
          {
            entry = new LineTransform(group.Source.Angle);
            entries.Add(group.Source.Angle, entry);
          }
          paragraph.Transform = entry;
          // Lines are placed in ascending GetMinOrder order, not in the order the grouping
          // produced them.
          group.Lines.Sort(new Comparison<TextLine>(comparer.Compare));
          // The current run is reset for each paragraph, but not for each line, so one run can
          // continue across the lines of a paragraph.
          section = null;
          for (int j = 0; j < group.Lines.Count; j++)
          {
            line = group.Lines[j];
            if (j > 0)
              text.Append(" ");
            span = new ColorSpaces.TextLine();
            span.Paragraph = paragraph;
            span.StartIndex = text.Length;
            runs.Clear();
            runIndex = 0;
            int leading = 0;
            // Leading tokens that carry flag b are laid out in their own AddWords call, which
            // gives them their own shared top and bottom. Their runs still take part in the single
            // Reorder call below.
            while (leading < line.Count && (line[leading].Flags & TokenFlags.b) != 0)
              leading++;
            if (leading > 0)
              AddWords(0, leading);
            AddWords(leading, line.Count - leading);
            TextFormatting.Reorder(runs);
            foreach (TextFormatting.FormattedText item in runs)
            {
              // Each run records where its text starts in the buffer, after TextFormatting.Reorder has
              // reordered the runs.
              item.Segment.Start = text.Length;
              text.Append(item.Text);
            }
            // Line and paragraph lengths are measured from the buffer after appending, so they
            // include the gap-space runs but not the separators written before StartIndex.
            span.Length = text.Length - span.StartIndex;
            pageContext.Add(span);
            paragraph.Add(span);
          }
          paragraph.Length = text.Length - paragraph.StartIndex;
          paragraph.UpdateRunBounds();
        }
      }
      pageContext.Text = text.ToString();
      return pageContext;

      // Appends a character with the given width and text length to the fragment and records a run
      // for it. The run's Index keeps the order before Reorder, and its buffer Start is filled in
      // only after Reorder.
      TextFormatting.FormattedText AddRun(TextRunFragment target, string value, float width)
      {
        TextChar metrics = new TextChar();
        metrics.Width = width;
        metrics.Length = value.Length;
        TextFormatting.FormattedText run = new TextFormatting.FormattedText();
        run.Segment = metrics;
        run.Text = value;
        run.Index = runIndex;
        runIndex++;
        target.Add(metrics);
        runs.Add(run);
        return run;
      }

      // Lays out count words starting at first. The first pass finds the smallest top and largest
      // bottom over these words so that every fragment created in this call shares one vertical
      // extent.
      void AddWords(int first, int count)
      {
        float top = float.MaxValue;
        float bottom = float.MinValue;
        for (int k = 0; k < count; ++k)
        {
          RectangleF bounds = line[k + first].Word.GetPaddedBounds();
          top = Math.Min(top, bounds.Top);
          bottom = Math.Max(bottom, bounds.Bottom);
        }
        TextRunFragment segment = null;
        for (int k = 0; k < count; ++k)
        {
          TextLine2 word = line[k + first].Word;
          // A non-empty span means an earlier word of this line exists, so the index k + first - 1
          // is valid. The span is new for each line and is empty only for its first word.
          if (span.Count > 0)
          {
            segment = span[span.Count - 1];
            TextLine2 previous = line[k + first - 1].Word;
            float gap = word.FullBounds.X - previous.FullBounds.Right;
            // The gap counts as a word break when it exceeds CoefSpacing times the larger
            // horizontal scale. For example, with spacing 2 and scales 1 and 1.5 the threshold is
            // 3: a gap of 4 adds a space run of width 4, and a gap of 1 widens the last character
            // by 1.
            if (gap > spacing * Math.Max(previous.Attributes.HorizontalScale, word.Attributes.HorizontalScale))
              AddRun(segment, " ", gap);
            else
              segment[segment.Count - 1].Width += gap;
            segment.Bounds.Width += gap;
          }
          // A new fragment starts at the first word of a call, or when the word's attributes
          // differ from the current run beyond the 0.000666 tolerance. A new run is created only
          // when the attributes differ, so a fragment break at a line start can keep the same run.
          if (segment == null || !section.Attrs.MatchesWithin(word.Attributes, 0.000666f))
          {
            if (section == null || !section.Attrs.MatchesWithin(word.Attributes, 0.000666f))
            {
              section = new ColorSpaces.TextRun();
              paragraph.Runs.Add(section);
              section.Paragraph = paragraph;
              section.Attrs = word.Attributes;
            }
            segment = new TextRunFragment();
            span.Add(segment);
            section.Add(segment);
            segment.Line = span;
            segment.Run = section;
            segment.Baseline = word.Baseline;
            segment.Bounds = word.GetPaddedBounds();
            segment.Bounds.Y = top;
            segment.Bounds.Height = bottom - top;
            segment.Matrix = word.Transform;
            for (int g = 0; g < word.Count; ++g)
            {
              TextGlyph glyph = word[g];
              AddRun(segment, glyph.GetText(), glyph.Advance);
            }
          }
          else
          {
            // Words that match the current fragment's attributes extend that fragment, and its
            // width grows by each glyph's advance.
            for (int g = 0; g < word.Count; ++g)
            {
              TextGlyph glyph = word[g];
              segment.Bounds = new RectangleF(new PointF(segment.Bounds.X, segment.Bounds.Y), new SizeF(segment.Bounds.Width + glyph.Advance, segment.Bounds.Height));
              AddRun(segment, glyph.GetText(), glyph.Advance);
            }
          }
        }
      }
    }

    /// <summary>
    /// Walks the subtree depth first and appends the operators of each ContentItem that has a page
    /// to that page's list. The operators of children come before the element's own items. Content
    /// items of other types are skipped.
    /// </summary>
    private static void CollectOperators(Element element, Dictionary<Page, OperatorList> operators)
    {
      if (element.HasChildren)
      {
        foreach (Element child in element.Children)
          CollectOperators(child, operators);
      }
      if (element.HasContentItems)
      {
        foreach (ContentItemBase item in element.ContentItems)
        {
          if (item.Page != null)
          {
            ContentItem contentItem = item as ContentItem;
            if (contentItem != null)
            {
              BeginMarkedContentWithParams markedContent = contentItem.Entry.MarkedContent;
              OperatorList list;
              if (!operators.TryGetValue(item.Page, out list))
              {
                list = new OperatorList();
                operators.Add(item.Page, list);
              }
              list.AddRange(markedContent.Operators);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns an empty collection when the subtree marks no content.
    /// </summary>
    public static PdfImageInfoCollection GetElementContent(Element element)
    {
      Dictionary<Page, OperatorList> operators = new Dictionary<Page, OperatorList>();
      CollectOperators(element, operators);
      PdfImageInfoCollection images = new PdfImageInfoCollection();
      foreach (KeyValuePair<Page, OperatorList> pair in operators)
        AnnotationImageLocator.CollectImageLocations(pair.Key, null, null, pair.Value, images);
      return images;
    }

    public static IList<ITextParagraph> GetParagraphs(Element element)
    {
      StructureRecognitionOptions options = element.LogicalStructure.Options;
      float width = element.LogicalStructure.RenderWidth;
      float height = element.LogicalStructure.RenderHeight;
      Dictionary<Page, OperatorList> operators = new Dictionary<Page, OperatorList>();
      CollectOperators(element, operators);
      LineBuilder lineBuilder = new LineBuilder();
      LogicalStructureBuilder.TextLineComparer comparer = new LogicalStructureBuilder.TextLineComparer(options);
      List<PageTextMap> pages = new List<PageTextMap>();
      int count = 0;
      foreach (KeyValuePair<Page, OperatorList> pair in operators)
      {
        SizeF size = pair.Key.GetRenderSize(width, height);
        RectangleF bounds = new RectangleF(0.0f, 0.0f, size.Width, size.Height);
        PageContentLayout layout = PageContentLayout.FromOperators(pair.Value, bounds, options, null);
        List<TextLineGroup> groups = lineBuilder.LayoutBlocks(layout, options, null);
        PageTextMap page = BuildPageContext(pair.Key, groups, comparer);
        if (page != null)
        {
          pages.Add(page);
          count += page.ParagraphList.Count;
        }
      }
      // Dictionary enumeration does not follow page order, so the page maps are sorted by page
      // index before the paragraphs are flattened.
      pages.Sort((x, y) => Math.Sign(x.OwnerPage.Index - y.OwnerPage.Index));
      ITextParagraph[] result = new ITextParagraph[count];
      int index = 0;
      foreach (PageTextMap page in pages)
      {
        for (int k = 0; k < page.ParagraphList.Count; k++, index++)
          result[index] = page.ParagraphList[k];
      }
      return result;
    }

    public static PdfImageInfoCollection GetContentItemContent(ContentItem item)
    {
      PdfImageInfoCollection images = new PdfImageInfoCollection();
      AnnotationImageLocator.CollectImageLocations(item.Page, null, null, item.Entry.MarkedContent.Operators, images);
      return images;
    }

    /// <summary>
    /// Lays out only this item's marked-content operators. It returns the first paragraph, or null
    /// when no lines were added or no paragraph was formed.
    /// </summary>
    public static ITextParagraph GetContentItemParagraph(ContentItem item)
    {
      StructureRecognitionOptions options = item.LogicalStructure.Options;
      float width = item.LogicalStructure.RenderWidth;
      float height = item.LogicalStructure.RenderHeight;
      LineBuilder lineBuilder = new LineBuilder();
      LogicalStructureBuilder.TextLineComparer comparer = new LogicalStructureBuilder.TextLineComparer(options);
      SizeF size = item.Page.GetRenderSize(width, height);
      RectangleF bounds = new RectangleF(0.0f, 0.0f, size.Width, size.Height);
      PageContentLayout layout = PageContentLayout.FromOperators(item.Entry.MarkedContent.Operators, bounds, options, null);
      List<TextLineGroup> groups = lineBuilder.LayoutBlocks(layout, options, null);
      PageTextMap page = BuildPageContext(item.Page, groups, comparer);
      if (page == null)
        return null;
      if (page.Count <= 0 || page.ParagraphList.Count <= 0)
        return null;
      return page.ParagraphList[0];
    }

    /// <summary>
    /// GetPageContent reads Options, the render size and UseAlternateMode, so these are assigned
    /// before BuildElements hands the builder to Element.Create. IncludeHiddenContent is left
    /// false, so page operators are filtered with the given viewState.
    /// </summary>
    public static LogicalStructure Create(EldeRaDocument document, ViewState viewState, float width, float height, bool useAlternateMode, StructureRecognitionOptions options)
    {
      LogicalStructureBuilder builder = new LogicalStructureBuilder();
      builder.Structure = new LogicalStructure(options, viewState, width, height);
      builder.Document = document;
      builder.UseAlternateMode = useAlternateMode;
      builder.Options = options;
      builder.RenderWidth = width;
      builder.RenderHeight = height;
      builder.BuildElements();
      return builder.Structure;
    }

    /// <summary>
    /// Holds one page's operator list together with the MCID-bearing marked-content entries found
    /// in it. The entries are kept both in stream order and grouped by MCID.
    /// </summary>
    public class PageMarkedContent
    {
      public OperatorList Operators;
      public List<LogicalStructureBuilder.MarkedContentEntry> MarkedContents = new List<LogicalStructureBuilder.MarkedContentEntry>();
      public Dictionary<int, List<LogicalStructureBuilder.MarkedContentEntry>> MarkedContentsByMcid = new Dictionary<int, List<LogicalStructureBuilder.MarkedContentEntry>>();

      public static LogicalStructureBuilder.PageMarkedContent Create(Page page, OperatorList operators, StructureRecognitionOptions options, RectangleF viewArea)
      {
        LogicalStructureBuilder.PageMarkedContent result = new LogicalStructureBuilder.PageMarkedContent();
        result.Operators = operators;
        if (operators != null)
          CollectMarkedContents(operators, null, null);
        return result;

        // Recurses into every form XObject that is drawn. Only marked-content operators whose
        // dictionary holds an integer MCID are recorded; entries without an MCID are ignored.
        void CollectMarkedContents(OperatorList list, DoFormXObject formXObject, DoFormXObject parentFormXObject)
        {
          foreach (OperatorBase operatorBase in list)
          {
            BeginMarkedContentWithParams markContentWithParams = operatorBase as BeginMarkedContentWithParams;
            if (markContentWithParams != null)
            {
              int mcid;
              if (markContentWithParams.Dict != null && markContentWithParams.Dict.TryGetInt(PdfName.Std.MCID, out mcid))
              {
                LogicalStructureBuilder.MarkedContentEntry entry = new LogicalStructureBuilder.MarkedContentEntry();
                entry.MarkedContent = markContentWithParams;
                entry.Mcid = mcid;
                entry.FormXObject = formXObject;
                entry.ParentFormXObject = parentFormXObject;
                result.MarkedContents.Add(entry);
                List<LogicalStructureBuilder.MarkedContentEntry> entries;
                if (!result.MarkedContentsByMcid.TryGetValue(mcid, out entries))
                {
                  entries = new List<LogicalStructureBuilder.MarkedContentEntry>();
                  result.MarkedContentsByMcid.Add(mcid, entries);
                }
                entries.Add(entry);
              }
            }
            else
            {
              DoFormXObject doFormXobject = operatorBase as DoFormXObject;
              if (doFormXobject != null)
                CollectMarkedContents(doFormXobject.Operators, doFormXobject, formXObject);
            }
          }
        }
      }
    }

    /// <summary>
    /// FormXObject is the innermost form XObject that contains the marked content, and it is null
    /// at page level. ParentFormXObject is the form that draws that form.
    /// </summary>
    public class MarkedContentEntry
    {
      public BeginMarkedContentWithParams MarkedContent;
      public int Mcid;
      public DoFormXObject FormXObject;
      public DoFormXObject ParentFormXObject;
    }

    public class TextLineComparer
    {
      public readonly AcrobatLikeRecognitionOptions Options;

      public TextLineComparer(AcrobatLikeRecognitionOptions options)
      {
        this.Options = options;
      }

      /// <summary>
      /// Orders lines by ascending GetMinOrder; lines with equal values compare as equal.
      /// </summary>
      public int Compare(TextLine x, TextLine y)
      {
        return Math.Sign(x.GetMinOrder() - y.GetMinOrder());
      }
    }
  }
}
