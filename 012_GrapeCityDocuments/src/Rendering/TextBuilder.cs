/*
 * Converts the Word document model into layout objects. ParagraphBox wraps one paragraph. It
 * records its mark font, compares its indents, borders and shading with the next paragraph, builds
 * its child elements and resolves its list label. RunLayout turns a run's children into inline
 * items and tracks complex field characters. PictureLayout picks an image source, SectionLayout
 * copies page setup, headers, footers, columns and content blocks, and ShapeLayout2 wraps a shape
 * and can resize its geometry to the text it holds. DocumentLayoutContext is the shared state:
 * CurrentItem, HasBookmarks, ActiveField, field registration and list caches all change as
 * elements are built in document order.
 */
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Rendering
{
  internal partial class ParagraphBox : BlockItem, ILayoutItem
  {
    #region paragraph
    /// <summary>
    /// Source paragraph; every other field of the box is read from it or from its neighbours at
    /// construction.
    /// </summary>
    private readonly GrapeCity.Documents.Word.Paragraph paragraph;

    /// <summary>
    /// Layout context shared with every run and field built for this paragraph; its CurrentItem and
    /// list caches are changed while the box is built.
    /// </summary>
    private readonly DocumentLayoutContext context;

    //set only when the paragraph is in a table cell
    private readonly CellModel parentContext;

    /// <summary>
    /// The previously built paragraph box passed in as lastParagraph, not an enclosing container;
    /// it is null for the first paragraph.
    /// </summary>
    private readonly ParagraphBox parent;

    /// <summary>
    /// Child elements built by AddChildren; they are filled into a local list first and assigned
    /// only after the trailing line separator has been handled.
    /// </summary>
    private readonly List<ParagraphElement> items;

    //this.paragraph.Format
    private readonly GrapeCity.Documents.Word.ParagraphFormat format;

    //this.paragraph.GetStyle()
    private readonly GrapeCity.Documents.Word.Style style;

    /// <summary>
    /// Borders converted from format.Borders once, at construction; later changes to the Word
    /// format are not reflected here.
    /// </summary>
    private readonly CellBorders borders;

    /// <summary>
    /// Shading converted from format.Shading once, at construction.
    /// </summary>
    private readonly Shading2 shading;

    //font of the paragraph mark
    private readonly GrapeCity.Documents.Word.Font font;

    //font size of the paragraph mark
    private readonly float? fontSize;

    //font size for complex script text of the paragraph mark
    private readonly float? fontSizeBi;

    /// <summary>
    /// The constructor leaves this at the default Color; only the BackColor setter changes it.
    /// </summary>
    private Color backColor;

    /// <summary>
    /// The constructor leaves this at the default Color; only the ForeColor setter changes it.
    /// </summary>
    private Color foreColor;

    /// <summary>
    /// Marker shared through the list level cache; it stays null when neither the paragraph nor its
    /// style resolves to a list template.
    /// </summary>
    private ListMarker marker;

    /// <summary>
    /// Null for paragraphs that are not in a list; otherwise an optional tab, the marker's label
    /// and a trailing mark character.
    /// </summary>
    private string labelText;

    /// <summary>
    /// Bookmark name passed to the constructor; null when none is given.
    /// </summary>
    private string tag;

    /// <summary>
    /// Copied from format.NoLineNumber at the end of the constructor.
    /// </summary>
    private readonly bool suppressLineNumber;

    /// <summary>
    /// True only when a next paragraph exists, does not start with a page break and begins in the
    /// same section as this one.
    /// </summary>
    private bool sameSection;

    /// <summary>
    /// Can only be true when sameBorders is also true, because the shading test runs only after the
    /// format test passes.
    /// </summary>
    private bool sameShading;

    /// <summary>
    /// True when the next paragraph has no page break before it and FormatsMatch finds equal left
    /// and right indents and four matching borders.
    /// </summary>
    private bool sameBorders;

    /// <summary>
    /// Not set by the constructor; it stays false unless SameFormat is assigned.
    /// </summary>
    private bool sameFormat;

    public GrapeCity.Documents.Word.Paragraph Paragraph { get { return paragraph; } }

    public DocumentLayoutContext Context { get { return context; } }

    //set only when the paragraph is in a table cell
    public CellModel ParentContext { get { return parentContext; } }

    public ParagraphBox Parent { get { return parent; } }

    public List<ParagraphElement> Items { get { return items; } }

    //this.paragraph.Format
    public GrapeCity.Documents.Word.ParagraphFormat Format { get { return format; } }

    //font of the paragraph mark
    public GrapeCity.Documents.Word.Font ParagraphFont { get { return font; } }

    //font size of the paragraph mark
    public float? FontSize { get { return fontSize; } }

    //font size for complex script text of the paragraph mark
    public float? FontSizeBi { get { return fontSizeBi; } }

    //this.paragraph.GetStyle()
    public GrapeCity.Documents.Word.Style ParagraphStyle { get { return style; } }

    public CellBorders Borders { get { return borders; } }

    public Shading2 Shading { get { return shading; } }

    public ListMarker Marker { get { return marker; } }

    public string LabelText { get { return labelText; } }

    public string Tag { get { return tag; } }

    public bool SuppressLineNumber { get { return suppressLineNumber; } }

    /// <summary>
    /// The setters let later layout code overwrite the flags the constructor computed from the next
    /// paragraph.
    /// </summary>
    internal bool SameSection { get { return sameSection; } set { sameSection = value; } }

    internal bool SameShading { get { return sameShading; } set { sameShading = value; } }

    internal bool SameBorders { get { return sameBorders; } set { sameBorders = value; } }

    internal bool SameFormat { get { return sameFormat; } set { sameFormat = value; } }

    internal Color BackColor { get { return backColor; } set { backColor = value; } }

    internal Color ForeColor { get { return foreColor; } set { foreColor = value; } }
    #endregion



    //paragraph in a table cell
    internal ParagraphBox(GrapeCity.Documents.Word.Paragraph paragraph, CellModel cell,
                ParagraphBox lastParagraph)
      :this(paragraph, cell.Section, lastParagraph, null)
    {
      // Assigned after the chained constructor has finished, so ParentContext is still null while
      // that constructor builds children and applies list formatting. The cell's Section is what
      // serves as the layout context.
      parentContext = cell;
    }

    /// <summary>
    /// Order matters here. Format and style are stored first, because the comparisons and
    /// ApplyListFormat read them. Children are built before the line separator check, and list
    /// formatting runs last. When there is no next paragraph, all the same-flags stay false.
    /// </summary>
    internal ParagraphBox(GrapeCity.Documents.Word.Paragraph paragraph, DocumentLayoutContext context,
                ParagraphBox lastParagraph, string bookmarkStart = null)
    {
      this.paragraph = paragraph;
      this.context = context;
      parent = lastParagraph;
      GrapeCity.Documents.Word.ParagraphFormat pargraphFormat = paragraph.Format;
      format = pargraphFormat; 
      GrapeCity.Documents.Word.Style style = paragraph.Style;
      this.style = style;
      // Without direct mark formatting, font, fontSize and fontSizeBi all stay null.
      if (paragraph.HasMarkFormatting)
      {
        var fntProperties = paragraph.Mark.Font;
        font = fntProperties;
        // A size is taken only when set on the mark itself, so null means the size comes from
        // elsewhere.
        if (fntProperties.HasOwnSize)
        {
          fontSize = fntProperties.Size;
        }
        if (fntProperties.HasOwnSizeBi)
        {
          fontSizeBi = fntProperties.SizeBi;
        }
      }
      tag = bookmarkStart;
      // Compares against the following paragraph so adjacent paragraphs with equal settings can be
      // treated as one bordered or shaded group.
      GrapeCity.Documents.Word.Paragraph nextPar = paragraph.Next;
      if (nextPar != null)
      {
        GrapeCity.Documents.Word.ParagraphFormat nextFormat = nextPar.Format;
        // A page break before the next paragraph leaves sameSection, sameBorders and sameShading
        // all false.
        if (!nextFormat.PageBreakBefore)
        {
          // Compares the first section that each paragraph's range covers.
          if (nextPar.GetRange().Sections.First ==
              paragraph.GetRange().Sections.First)
          {
            this.sameSection = true;
          }

          // The shading check is nested, so differing indents or borders rule out sameShading even
          // if the shadings are equal.
          if (ParagraphBox.FormatsMatch(format, nextFormat))
          {
            this.sameBorders = true;
            if (ParagraphBox.ShadingsMatch(format.Shading, nextFormat.Shading))
            {
              this.sameShading = true;
            }
          }
        }
      }

      this.borders = ModelConverter.ToParagraphBorders(this.format.Borders);
      this.shading = ModelConverter.ToShadingInfo(this.format.Shading);

      // AddChildren fills the list and receives this box as the owner of every element it creates.
      List<ParagraphElement> list = new List<ParagraphElement>();
      this.AddChildren(paragraph.Children, list, context, this);
      // When the last element is a run whose last part is a text run ending with the line
      // separator (8232), a CR LF text run is appended with no pending text. For example, parts
      // ending in "abc" plus 8232 gain one more part holding "\r\n". Empty lists or parts skip
      // this.
      int lastIndex = list.Count - 1;
      if (lastIndex >= 0)
      {
        var run = list[lastIndex] as RunLayout;
        if (run != null)
        {
          List<InlineItem> parts = run.Parts;
          int lastPart = parts.Count - 1;
          if (lastPart >= 0)
          {
            var text = parts[lastPart] as ScriptFontRun;
            if (text != null)
            {
              int lastChar = text.Length - 1;
              //line separator character
              if (lastChar >= 0 && text.Codepoints[lastChar] == 8232)
              {
                parts.Add(new ScriptFontRun("\x000d\x000a", run, null));
              }
            }
          }
        }
      }
      items = list;
      // ApplyListFormat runs after items are built and reads this.style and this.paragraph.
      this.suppressLineNumber = format.NoLineNumber;
      this.ApplyListFormat(context);
    }

    /// <summary>
    /// Chooses the list format and template, then finds a per-template level array in one of three
    /// context caches. It updates or creates the level info, counts this paragraph and builds
    /// labelText. Paragraphs that share a cache key share numbering state.
    /// </summary>
    private void ApplyListFormat(DocumentLayoutContext doc)
    {
      GrapeCity.Documents.Word.ListFormat paragraphLFormat = this.paragraph.ListFormat;
      GrapeCity.Documents.Word.ListFormat styleLFormat = this.style.ListFormat;
      // listID always comes from the paragraph's own template, or 0 if it has none, even when the
      // style's template is chosen below.
      int listID = paragraphLFormat.Template?.Id ?? 0;
      GrapeCity.Documents.Word.ListTemplate listTemplate = paragraphLFormat.Template;
      // The style's list format is used when the paragraph has no template, or when both templates
      // have the same Id and the paragraph has no own list. For example, paragraph Id 5, style Id
      // 5 and HasOwnList false take the style's level.
      if (listTemplate == null || (styleLFormat.Template?.Id ?? 0) == listID && !paragraphLFormat.HasOwnList)
      {
        listTemplate = styleLFormat.Template;
        paragraphLFormat = styleLFormat;
      }

      // No template on the paragraph or its style: marker and labelText stay null.
      if (listTemplate == null)
      {
        return;
      }

      ListLevelInfo[] array;
      int tmplID = listTemplate.Id;
      // Templates with a negative Id are cached by the template object itself in
      // ListTemplateCache.
      if (tmplID < 0)
      {
        Dictionary<GrapeCity.Documents.Word.ListTemplate, ListLevelInfo[]> linkedCache = doc.ListTemplateCache;
        if (!linkedCache.TryGetValue(listTemplate, out array))
        {
          array = new ListLevelInfo[listTemplate.Levels.Count];
          linkedCache.Add(listTemplate, array);
        }
      }
      else
      {
        Dictionary<int, ListLevelInfo[]> idListCache;
        // A non-null StyleLink is keyed by its ordinal hash in ListOverrideCache, so templates
        // linked to the same style name share one array. A null link, or a hash of 0, falls back
        // to ListLevelCache keyed by template Id.
        int linkStyleID = listTemplate.StyleLink == null ? 0 : System.StringComparer.Ordinal.GetHashCode(listTemplate.StyleLink);
        if (linkStyleID == 0)
        {
          idListCache = doc.ListLevelCache;
        }
        else
        {
          idListCache = doc.ListOverrideCache;
          tmplID = linkStyleID;
        }
        // The array is sized from the first template stored under a key; later templates with that
        // key reuse it as is.
        if (!idListCache.TryGetValue(tmplID, out array))
        {
          array = new ListLevelInfo[listTemplate.Levels.Count];
          idListCache.Add(tmplID, array);
        }
      }

      // LevelNumber indexes the cached array, so it must be below that array's length.
      int levelNumber = paragraphLFormat.LevelNumber;
      GrapeCity.Documents.Word.ListLevel level = paragraphLFormat.Level;
      ListLevelInfo item = array[levelNumber];

      // The first paragraph at a level creates the info and its marker. Later ones update the
      // level and get a new marker only when listID differs from the one the marker was built
      // with.
      if (item == null)
      {
        item = new ListLevelInfo(level, levelNumber) {marker = new ListMarker(level, style, listID, doc, this) };
        array[levelNumber] = item;
      }
      else
      {
        item.SetLevel(level);
        if (item.marker.listId != listID)
        {
          item.marker = new ListMarker(level, style, listID, doc, this);
        }
      }

      // Counting runs before GetLabelText, which also receives the whole array.
      item.CountParagraph(array);
      this.labelText = string.Empty;
      ListMarker listMarker = item.marker;
      // A tab is put before the label only when the marker's tab alignment differs from the enum
      // default. For example, label "1." with a set alignment gives "\t1." plus the trailing mark.
      if (listMarker.tabAlignment != default(GrapeCity.Documents.Text.TabStopAlignment))
      {
        this.labelText = "\t";
      }
      this.labelText += listMarker.GetLabelText(array, levelNumber) + "\u200F";
      this.marker = listMarker;
    }
    
    /// <summary>
    /// Builds a HyperlinkInfo, where the address is the Uri's OriginalString or null when there is
    /// no Address. It sets it as the context's CurrentItem while the hyperlink's children are
    /// built, so those children can pick it up. Afterwards it sets CurrentItem to null rather than
    /// back to any earlier value.
    /// </summary>
    internal void AddHyperlink(GrapeCity.Documents.Word.Hyperlink hyperlink, List<ParagraphElement> nodeLayouts,
                            DocumentLayoutContext doc, ParagraphBox box)
    {
      HyperlinkInfo info = new HyperlinkInfo() { address = hyperlink.Address?.OriginalString, bookmark = hyperlink.Anchor, toolTip = hyperlink.ScreenTip };
      doc.CurrentItem = info;
      this.AddChildren(hyperlink.Children, nodeLayouts, doc, box);
      doc.CurrentItem = null;
    }

    internal void AddField(GrapeCity.Documents.Word.SimpleField field, List<ParagraphElement> nodeLayouts,
                            DocumentLayoutContext doc, ParagraphBox box)
    {
      // The field code is parsed into a FieldInfo. Hyperlink, MarkProperties and other results
      // each take a different path.
      FieldInfo fieldInfo = FieldInfo.Parse(field.Code, doc, false);
      HyperlinkField hyperlinkField = fieldInfo as HyperlinkField;
      // Hyperlink fields follow the same set, build and clear pattern as AddHyperlink, using the
      // parsed info.
      if (hyperlinkField != null)
      {
        doc.CurrentItem = hyperlinkField.info;
        this.AddChildren(field.Children, nodeLayouts, doc, box);
        doc.CurrentItem = null;
        return;
      }
      MarkProperties markProperties = fieldInfo as MarkProperties;
      // Mark fields add one FormattedMarkLayout and skip the field's children. The mark is tied to
      // the preceding run, or to the run behind a preceding mark. For example, [run r, mark tied
      // to r] gives a new mark tied to r. With no such run, it is tied to the box.
      if (markProperties != null)
      {
        RunLayout run = null;
        if (nodeLayouts.Count > 0)
        {
          ParagraphElement last = nodeLayouts[nodeLayouts.Count - 1];
          run = last as RunLayout;
          if (run == null)
          {
            FormattedMarkLayout mark = last as FormattedMarkLayout;
            if (mark != null)
            {
              run = mark.Context;
            }
          }
        }
        if (run != null)
        {
          nodeLayouts.Add(new FormattedMarkLayout(markProperties, run));
          return;
        }
        nodeLayouts.Add(new FormattedMarkLayout(markProperties, box));
        return;
      }
      // Any other field result, including an unparsed one, contributes only its children.
      this.AddChildren(field.Children, nodeLayouts, doc, box);
    }

    /// <summary>
    /// Only left and right indents and the four borders are compared. Other paragraph settings do
    /// not affect the result.
    /// </summary>
    private static bool FormatsMatch(GrapeCity.Documents.Word.ParagraphFormat a,
                          GrapeCity.Documents.Word.ParagraphFormat b)
    {
      GrapeCity.Documents.Word.Indentation indentA = a.Indentation;
      GrapeCity.Documents.Word.Indentation indentB = b.Indentation;
      // Indents are compared for exact equality.
      if (indentA.LeftIndent != indentB.LeftIndent ||
          indentA.RightIndent != indentB.RightIndent)
      {
        return false;
      }

      GrapeCity.Documents.Word.ParagraphBorderCollection borderA = a.Borders;
      GrapeCity.Documents.Word.ParagraphBorderCollection borderB = b.Borders;
      if (!ParagraphBox.BordersMatch(borderA.Top, borderB.Top) || !ParagraphBox.BordersMatch(borderA.Bottom, borderB.Bottom) ||
          !ParagraphBox.BordersMatch(borderA.Left, borderB.Left) || !ParagraphBox.BordersMatch(borderA.Right, borderB.Right))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Two invisible borders match whatever their color or width. Two visible ones must agree on
    /// line style, RGB color, line width and space. A visible and an invisible border never match.
    /// </summary>
    private static bool BordersMatch(GrapeCity.Documents.Word.Border a, GrapeCity.Documents.Word.Border b)
    {
      GrapeCity.Documents.Word.LineStyle lineStyleA = a.LineStyle;
      GrapeCity.Documents.Word.LineStyle lineStyleB = b.LineStyle;
      // Both Nil and None count as no border.
      bool visibleA = lineStyleA != GrapeCity.Documents.Word.LineStyle.Nil &&
                      lineStyleA != GrapeCity.Documents.Word.LineStyle.None;
      bool visibleB = lineStyleB != GrapeCity.Documents.Word.LineStyle.Nil &&
                      lineStyleB != GrapeCity.Documents.Word.LineStyle.None;
      if (visibleA != visibleB)
      {
        return false;
      }

      if (visibleA)
      {
        if (lineStyleA != lineStyleB)
        {
          return false;
        }

        GrapeCity.Documents.Word.WordColor colorA = a.Color;
        GrapeCity.Documents.Word.WordColor colorB = b.Color;
        System.Drawing.Color aRgba = colorA.RGB;
        System.Drawing.Color bRgba = colorB.RGB;
        if (aRgba != bRgba || a.LineWidth != b.LineWidth)
        {
          return false;
        }

        // Space counts as 0 when the border is not set. For example, an unset border and a set one
        // with Space 0 are equal.
        uint spaceA = (uint)(a.IsSet ? (int)a.Space : 0);
        uint spaceB = (uint)(b.IsSet ? (int)b.Space : 0);
        if (spaceA != spaceB)
        {
          return false;
        }
      }
      return true;
    }

    //direct background
    private static bool ShadingsMatch(GrapeCity.Documents.Word.Shading a, GrapeCity.Documents.Word.Shading b)
    {
      GrapeCity.Documents.Word.TexturePattern aPattern = a.Texture;
      GrapeCity.Documents.Word.TexturePattern bPattern = b.Texture;
      bool none1 = aPattern == GrapeCity.Documents.Word.TexturePattern.Clear ||
                   aPattern == GrapeCity.Documents.Word.TexturePattern.Nil;
      bool none2 = bPattern == GrapeCity.Documents.Word.TexturePattern.Clear ||
                   bPattern == GrapeCity.Documents.Word.TexturePattern.Nil;
      bool one1 = aPattern == GrapeCity.Documents.Word.TexturePattern.Solid;
      bool one2 = bPattern == GrapeCity.Documents.Word.TexturePattern.Solid;
      System.Drawing.Color color1a = a.BackgroundPatternColor.RGB;
      System.Drawing.Color color1b = b.BackgroundPatternColor.RGB;
      System.Drawing.Color color2a = a.ForegroundPatternColor.RGB;
      System.Drawing.Color color2b = b.ForegroundPatternColor.RGB;

      //no pattern in the first: only the background color matters
      if (none1)
      {
        return none2 && color1a == color1b;
      }

      //solid pattern: only the foreground color matters
      if (one1)
      {
        return one2 && color2a == color2b;
      }

      //both have some pattern
      if (aPattern != bPattern || color1a != color1b || color2a != color2b)
      {
        return false;
      }

      return true;
    }
  }


  internal class PictureLayout : ShapeLayout
  {
    /// <summary>
    /// The image source is chosen in order: embedded bytes, then no source URI (picture only), then
    /// a loopback file path, then a non-public address (picture only), then a download of a public
    /// web address. LoadFormat runs last, after SharedObject is set.
    /// </summary>
    internal PictureLayout(GrapeCity.Documents.Word.Picture picture, RunLayout nodeLayout, Fill boxes)
      :base(picture, nodeLayout)
      {
        var imgData = picture.ImageData;
        var bytes = imgData.ImageBytes;
        if (bytes!=null)
        {
          this.SharedObject = new GrapeCity.Documents.Word.Layout.SharedPicture(
            picture, bytes, imgData.ContentType);
        }
        else
        {
          var uri = imgData.Source;
          if (uri==null)
          {
            this.SharedObject = new GrapeCity.Documents.Word.Layout.SharedPicture(picture);
          }
          else if (uri.IsFile && uri.IsLoopback)
          {
            this.SharedObject = new GrapeCity.Documents.Word.Layout.SharedPicture(
              picture, uri.LocalPath, imgData.ContentType);
          }
          else if (!GrapeCity.Documents.Word.ImageData.IsPublicWebAddress(uri))
          {
            this.SharedObject = new GrapeCity.Documents.Word.Layout.SharedPicture(picture);
          }
          else
          {
            // The download goes to a fresh temporary file. That file is registered with the page
            // layout before the download starts, so it is already recorded if DownloadFile throws.
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
              var fileName = System.IO.Path.GetTempFileName();
              this.Page.Layout.AddTempFile(fileName);
              client.DownloadFile(uri, fileName);
              this.SharedObject = new GrapeCity.Documents.Word.Layout.SharedPicture(
                picture, fileName, imgData.ContentType);
            }
          }
        }

        this.LoadFormat(boxes);
      }
  }
  //A RunLayout object holds information about a run (type: Run class).
  internal class RunLayout : ParagraphElement
  {
    #region run
    /// <summary>
    /// Run this layout was built from.
    /// </summary>
    private readonly GrapeCity.Documents.Word.Run source;
    
    private readonly ParagraphBox paragraph;
    
    private readonly System.Collections.Generic.List<InlineItem> parts;

    /// <summary>
    /// Snapshot from context.BuildState taken when the run is built, before its children are
    /// processed.
    /// </summary>
    private readonly LayoutState state;
    
    //run font
    private readonly GrapeCity.Documents.Word.Font font;
    
    /// <summary>
    /// Text handed to the first text item or text field result in this run, then cleared. It stays
    /// set when the run produces neither.
    /// </summary>
    private string pendingText;

    /// <summary>
    /// Shading converted from the run font's shading.
    /// </summary>
    private readonly Shading2 shading;

    #endregion
    #region run

    public GrapeCity.Documents.Word.Run Source { get { return source; } }

    public DocumentLayoutContext Context { get { return this.paragraph.Context; } }

    public ParagraphBox Paragraph { get { return this.paragraph; } }

    public System.Collections.Generic.List<InlineItem> Parts { get { return parts; } }

    public LayoutState State { get { return state; } }

    //run font
    public GrapeCity.Documents.Word.Font RunFont { get { return font; } }

    public string PendingText { get { return pendingText; } }

    public Shading2 Shading { get { return shading; } }
    #endregion

    /// <summary>
    /// Walks the run's children in order and turns each one into an inline item. The first matching
    /// type wins. Hidden pictures and shapes add nothing, and node types not tested here are
    /// ignored.
    /// </summary>
    internal RunLayout(GrapeCity.Documents.Word.Run run, ParagraphBox paragraph, DocumentLayoutContext context, string pending)
    {
      source = run;
      this.paragraph = paragraph;
      state = context.BuildState();
      pendingText = pending;
      font = run.Font;
      shading = ModelConverter.ToShadingInfo(font.Shading);


      bool afterBookmark = false;
      // The bookmark flag is consumed here: it is cleared on the context so that only this run
      // treats its first text as following a bookmark.
      if (context.HasBookmarks)
      {
        context.HasBookmarks = false;
        afterBookmark = true;
      }
      var list = new System.Collections.Generic.List<InlineItem>();
      foreach (var node in run.Children)
      {
        GrapeCity.Documents.Word.Break breakNode = node as GrapeCity.Documents.Word.Break;
        if (breakNode != null)
        {
          list.Add(new BreakLayoutItem(breakNode, this));
        }
        else
        {
          GrapeCity.Documents.Word.Picture picture = node as GrapeCity.Documents.Word.Picture;
          if (picture != null)
          {
            if (!picture.Hidden)
            {
              list.Add(new PictureLayout(picture, this, null));
            }
          }
          else
          {
            GrapeCity.Documents.Word.CanvasShape canvasShape = node as GrapeCity.Documents.Word.CanvasShape;
            if (canvasShape != null)
            {
              if (!canvasShape.Hidden)
              {
                list.Add(new GroupShapeLayout(canvasShape, this, null));
              }
            }
            else
            {
              GrapeCity.Documents.Word.GroupShape groupShape = node as GrapeCity.Documents.Word.GroupShape;
              if (groupShape != null)
              {
                if (!groupShape.Hidden)
                {
                  list.Add(new GroupShapeLayout(groupShape, this, null));
                }
              }
              else
              {
                var shape = node as GrapeCity.Documents.Word.Shape;
                if (shape != null)
                {
                  if (!shape.Hidden)
                  {
                    list.Add(new ShapeLayout2(shape, this, null));
                  }
                }
                else
                {
                  GrapeCity.Documents.Word.Text text = node as GrapeCity.Documents.Word.Text;
                  if (text != null)
                  {
                    // Text is dropped while the context has an ActiveField, such as field code
                    // between Begin and Separator characters.
                    if (context.ActiveField == null)
                    {
                      // Hidden text still adds an item, but with an empty string, so the item
                      // count does not depend on visibility.
                      string value = !font.Hidden ? text.Value : string.Empty;
                      // An empty first text after a bookmark, with no pending text, gets a
                      // placeholder character, so the bookmark position has a non-empty text item.
                      if ((afterBookmark && value.Length == 0 && this.pendingText == null))
                      {
                        value = "\u200B";
                      }
                      list.Add(new ScriptFontRun(value, this, this.pendingText));
                      this.pendingText = null;
                      afterBookmark = false;
                    }
                  }
                  else
                  {
                    GrapeCity.Documents.Word.FieldChar fieldChar = node as GrapeCity.Documents.Word.FieldChar;
                    if (fieldChar != null)
                    {
                      this.HandleFieldChar(fieldChar, list, context);
                    }
                  }
                }
              }
            }
          }
        }
      }
      this.parts = list;
    }

    /// <summary>
    /// Drives complex fields through the context. Begin registers and opens the field. Separator
    /// closes the code, looks up its result and acts on the result type. End closes the field and
    /// unregisters it if a result is still found.
    /// </summary>
    private void HandleFieldChar(GrapeCity.Documents.Word.FieldChar field, List<InlineItem> cTexts, DocumentLayoutContext doc)
    {
      GrapeCity.Documents.Word.ComplexField complexField = field.Field;
      GrapeCity.Documents.Word.FieldCharType type = field.Type;
      switch (type)
      {
        case GrapeCity.Documents.Word.FieldCharType.Begin:
          doc.RegisterField(complexField);
          doc.BeginField(complexField);
          return;
        case GrapeCity.Documents.Word.FieldCharType.Separator:
          {
            // The field code ends here, so the result lookup follows EndField.
            doc.EndField(complexField);
            FieldInfo v = doc.GetFieldResult(complexField);
            {
              HyperlinkField hyperlinkField = v as HyperlinkField;
              if (hyperlinkField != null)
              {
                // A hyperlink result only sets CurrentItem, so the following result runs are tied
                // to the link. It stays registered until the End character clears it.
                doc.CurrentItem = hyperlinkField.info;
              }
              else if (v != null)
              {
                MarkProperties markProperties = v as MarkProperties;
                if (markProperties != null)
                {
                  cTexts.Add(new FormattedMarkLayout(markProperties, this));
                  // After a mark item or a text item is added, BeginField is called again on the
                  // same field.
                  doc.BeginField(complexField);
                }
                else
                {
                  TextFieldInfo textField = v as TextFieldInfo;
                  if (textField != null)
                  {
                    // The computed field text is used, or an empty string when the run font is
                    // hidden. It consumes the pending text.
                    cTexts.Add(new ScriptFontRun(!font.Hidden ? textField.text : string.Empty,
                        this, this.pendingText));
                    doc.BeginField(complexField);
                    this.pendingText = null;
                  }
                }
                // Non-hyperlink results are unregistered at the separator. A null result skips
                // both this step and every item above.
                doc.UnregisterField(complexField);
              }
              break;
            }
          }
        case GrapeCity.Documents.Word.FieldCharType.End:
          {
            doc.EndField(complexField);
            FieldInfo v = doc.GetFieldResult(complexField);
            // Only a result still found at End leads to CurrentItem being cleared and the field
            // unregistered.
            if (v != null)
            {
              if (v is HyperlinkField)
              {
                doc.CurrentItem = null;
              }
              doc.UnregisterField(complexField);
            }

            return;
          }
      }
    }
  }

  //SectionLayout holds information about a section (`Section` class)
  internal class SectionLayout
  {
    private readonly GrapeCity.Documents.Word.Section section;

    private readonly DocumentLayoutContext context;

    //line numbering for this section
    private readonly ColumnRegion lineNumbering;

    private readonly GrapeCity.Documents.Word.VerticalAlignment pageVerticalAlignment;

    //page margins
    private readonly GrapeCity.Documents.Word.PageMargin margin;

    //page borders
    private readonly GrapeCity.Documents.Word.PageBorderCollection pageBorders;

    /// <summary>
    /// Left null when the page setup has no page numbering.
    /// </summary>
    private readonly GrapeCity.Documents.Word.PageNumbering pageNumbers;

    //text columns
    private readonly TextColumnInfo[] columns;

    //layout of blocks (section children)
    private readonly System.Collections.Generic.List<BlockItem> content;

    //various headers and footers
    private readonly HeaderFooterLayout headerDefault;

    private readonly HeaderFooterLayout footerDefault;

    private readonly HeaderFooterLayout headerFirst;

    private readonly HeaderFooterLayout footerFirst;

    private readonly HeaderFooterLayout headerEven;

    private readonly HeaderFooterLayout footerEven;


    //Start type of the section.
    private readonly GrapeCity.Documents.Word.SectionStart sectionStartMode;


    //page width
    private readonly float pageWidth;

    //page height
    private readonly float pageHeight;

    /// <summary>
    /// Both column values stay null when the page setup has no text columns.
    /// </summary>
    private readonly float? columnWidth;

    private readonly float? columnGap;

    /// <summary>
    /// True for either vertical flow handled in the constructor.
    /// </summary>
    private readonly bool verticalText;

    /// <summary>
    /// True only for bottom-to-top, left-to-right flow.
    /// </summary>
    private readonly bool verticalTextFlipped;

    private readonly bool lineBetween;

    private readonly bool evenlySpaced;

    private readonly bool bookFold;

    private readonly bool bidi;


    public GrapeCity.Documents.Word.Section Section { get { return this.section; } }

    public DocumentLayoutContext Context { get { return this.context; } }

    public ColumnRegion LineNumbering { get { return this.lineNumbering; } }

    public GrapeCity.Documents.Word.VerticalAlignment PageVerticalAlignment { get { return this.pageVerticalAlignment; } }

    public GrapeCity.Documents.Word.PageMargin Margin { get { return this.margin; } }

    public GrapeCity.Documents.Word.PageBorderCollection PageBorders { get { return this.pageBorders; } }

    public GrapeCity.Documents.Word.PageNumbering PageNumbers { get { return this.pageNumbers; } }

    public TextColumnInfo[] Columns { get { return this.columns; } }

    public System.Collections.Generic.List<BlockItem> Content { get { return this.content; } }

    public HeaderFooterLayout HeaderDefault { get { return this.headerDefault; } }

    public HeaderFooterLayout FooterDefault { get { return this.footerDefault; } }

    public HeaderFooterLayout HeaderFirst { get { return this.headerFirst; } }

    public HeaderFooterLayout FooterFirst { get { return this.footerFirst; } }

    public HeaderFooterLayout HeaderEven { get { return this.headerEven; } }

    public HeaderFooterLayout FooterEven { get { return this.footerEven; } }

    public GrapeCity.Documents.Word.SectionStart SectionStartMode { get { return this.sectionStartMode; } }


    //page width
    public float PageWidth { get { return this.pageWidth; } }

    //page height
    public float PageHeight { get { return this.pageHeight; } }

    public float? ColumnWidth { get { return this.columnWidth; } }

    public float? ColumnGap { get { return this.columnGap; } }

    public bool VerticalText { get { return this.verticalText; } }

    public bool VerticalTextFlipped { get { return this.verticalTextFlipped; } }

    public bool LineBetween { get { return this.lineBetween; } }

    public bool EvenlySpaced { get { return this.evenlySpaced; } }

    public bool BookFold { get { return this.bookFold; } }

    public bool Bidi { get { return this.bidi; } }

    /// <summary>
    /// Copies page setup values into fields. It then calls UpdateMargins after the margin, size and
    /// flow fields are set, and only after that builds headers, footers, columns, content blocks
    /// and line numbering.
    /// </summary>
    internal SectionLayout(GrapeCity.Documents.Word.Section section, DocumentLayoutContext context)
    {
      this.section = section;
      this.context = context;
      GrapeCity.Documents.Word.PageSetup pageSetup = section.PageSetup;
      if (pageSetup.PageNumbering != null)
      {
        this.pageNumbers = pageSetup.PageNumbering;
      }
      this.pageVerticalAlignment = pageSetup.VerticalAlignment;
      this.bookFold = pageSetup.MultiPagePrinting.Type == GrapeCity.Documents.Word.MultiPagePrintingType.BookFold;
      this.bidi = pageSetup.Bidi;
      this.margin = pageSetup.Margin;
      if (pageSetup.Borders != null)
      {
        this.pageBorders = pageSetup.Borders;
      }
      this.sectionStartMode = pageSetup.SectionStart;
      // Any flow direction other than these two leaves text horizontal.
      if (pageSetup.TextFlowDirection == GrapeCity.Documents.Word.TextFlowDirection.TopToBottomRightToLeft)
      {
        this.verticalText = true;
      }
      else if (pageSetup.TextFlowDirection == GrapeCity.Documents.Word.TextFlowDirection.BottomToTopLeftToRight)
      {
        this.verticalText = true;
        this.verticalTextFlipped = true;
      }
      // Without an explicit size, fixed fallback values of 612 by 792 are used.
      if (pageSetup.Size != null)
      {
        this.pageWidth = pageSetup.Size.Width;
        this.pageHeight = pageSetup.Size.Height;
      }
      else
      {
        this.pageWidth = 612f;
        this.pageHeight = 792f;
      }
      context.UpdateMargins(this);
      // Primary header and footer are always built. First-page ones exist only with
      // DifferentFirstPageHeaderFooter and even-page ones only with OddAndEvenPagesHeaderFooter;
      // otherwise they stay null.
      this.headerDefault = new HeaderFooterLayout(section.Headers[GrapeCity.Documents.Word.HeaderFooterType.Primary], context);
      if (pageSetup.DifferentFirstPageHeaderFooter)
      {
        this.headerFirst = new HeaderFooterLayout(section.Headers[GrapeCity.Documents.Word.HeaderFooterType.FirstPage], context);
      }
      if (pageSetup.OddAndEvenPagesHeaderFooter)
      {
        this.headerEven = new HeaderFooterLayout(section.Headers[GrapeCity.Documents.Word.HeaderFooterType.EvenPages], context);
      }
      this.footerDefault = new HeaderFooterLayout(section.Footers[GrapeCity.Documents.Word.HeaderFooterType.Primary], context);
      if (pageSetup.DifferentFirstPageHeaderFooter)
      {
        this.footerFirst = new HeaderFooterLayout(section.Footers[GrapeCity.Documents.Word.HeaderFooterType.FirstPage], context);
      }
      if (pageSetup.OddAndEvenPagesHeaderFooter)
      {
        this.footerEven = new HeaderFooterLayout(section.Footers[GrapeCity.Documents.Word.HeaderFooterType.EvenPages], context);
      }
      // Columns remain null without text columns. Otherwise one TextColumnInfo is made per column,
      // in collection order.
      if (pageSetup.TextColumns != null)
      {
        GrapeCity.Documents.Word.TextColumnCollection textColumnCollection = pageSetup.TextColumns;
        this.lineBetween = textColumnCollection.LineBetween;
        this.evenlySpaced = textColumnCollection.EvenlySpaced;
        this.columnWidth = textColumnCollection.Spacing;
        this.columnGap = textColumnCollection.EvenColumnWidth;
        int count = textColumnCollection.Count;
        TextColumnInfo[] array = new TextColumnInfo[count];
        for (int j = 0; j < count; j++)
        {
          array[j] = new TextColumnInfo(textColumnCollection[j]);
        }
        this.columns = array;
      }
      // Content blocks come from the section range's children through the shared context.
      this.content = ModelConverter.GetContentBlocks(section.GetRange().Children, context);
      if (pageSetup.LineNumbering != null)
      {
        GrapeCity.Documents.Word.LineNumbering lineNumbering = pageSetup.LineNumbering;
        if (lineNumbering.Active)
        {
          this.lineNumbering = new ColumnRegion(lineNumbering);
        }
      }
    }
  }

  internal class ShapeLayout2 : ShapeLayout
  {
    /// <summary>
    /// Wraps the shape in a SharedShape before LoadFormat, which runs with the shared object
    /// already set.
    /// </summary>
    internal ShapeLayout2(GrapeCity.Documents.Word.Shape shape, RunLayout run, Fill boxes)
      : base(shape, run)
    {
      var csh = new GrapeCity.Documents.Word.Layout.SharedShape(shape);
      this.SharedObject = csh;
      this.LoadFormat(boxes);
    }

    /// <summary>
    /// Lays out the shape's text in a page column over the text rectangle. That rectangle is the
    /// geometry guides or the full size, less frame margins. If the measured text size differs, the
    /// shape grows, or its guided geometry is fitted by bisection. The column is then repositioned
    /// and laid out again. Width and height are updated through ref.
    /// </summary>
    private void FitToContent(GrapeCity.Documents.Word.Layout.SharedShape csh, DocumentLayoutContext context,
                   ref float width, ref float height)
    {
      TextFrameLayout frame = csh.Placement;

      GrapeCity.Documents.Word.Layout.Page page3 = context.CurrentPage;
      TextDirection relativeToLayoutInCell = frame.Orientation;
      float left = 0f;
      float right = width;
      float top = 0f;
      float bottom = height;
      QuadOperands vertices = csh.Content.Guides;
      // Guides give the text area as left, right, top and bottom; without them the full width and
      // height are used.
      if (vertices != null)
      {
        left = (float)vertices.First.Evaluate();
        right = (float)vertices.Second.Evaluate();
        top = (float)vertices.Third.Evaluate();
        bottom = (float)vertices.Fourth.Evaluate();
      }
      // Margins are applied inward. For example, width 100, height 50 and margins of 7.2 on every
      // side give an inner area of 85.6 by 35.6.
      left += frame.MarginLeft;
      right -= frame.MarginRight;
      top += frame.MarginTop;
      bottom -= frame.MarginBottom;
      float innerWidth = right - left;
      float innerHeight = bottom - top;
      // An area under 0.1 in either dimension retries with the full bounds, but only for guided
      // shapes that wrap text and do not fit to text. If the area is still too small, the method
      // returns without changes.
      if (innerWidth < 0.1f || innerHeight < 0.1f)
      {
        if (vertices != null && !frame.FitShapeToText && frame.WordWrap)
        {
          left = frame.MarginLeft;
          right = width - frame.MarginRight;
          top = frame.MarginTop;
          bottom = height - frame.MarginBottom;
          innerWidth = right - left;
          innerHeight = bottom - top;
        }
      }
      if (innerWidth < 0.1f || innerHeight < 0.1f)
      {
        return;
      }
      bool visibleVerticesToBounds = false;
      // Exactly one flip mirrors the left edge. Both flips together cancel out and leave it
      // unchanged.
      if (csh.HorizontalFlip ^ csh.VerticalFlip)
      {
        left = width - right;
        visibleVerticesToBounds = true;
      }
      GrapeCity.Documents.Word.Layout.PageColumn pageColumn = new GrapeCity.Documents.Word.Layout.PageColumn(frame.Frame, relativeToLayoutInCell);
      GrapeCity.Documents.Layout.LayoutRect layoutRect = pageColumn.AttachToPage(page3);
      ColumnLayoutContext shapeGeometryExtent = new ColumnLayoutContext(frame, pageColumn);
      csh.Column = pageColumn;
      // Orientation default or e keeps the frame upright. Other values swap width and height and
      // rotate it by 270 (d or b) or 90 degrees.
      bool horzRotationDegree = relativeToLayoutInCell == TextDirection.b || relativeToLayoutInCell == default(TextDirection);
      bool margin = relativeToLayoutInCell == default(TextDirection) || relativeToLayoutInCell == TextDirection.e;
      bool roted = relativeToLayoutInCell == TextDirection.d || relativeToLayoutInCell == TextDirection.b;
      // The measured extent is seeded in offsetX and offsetY. They are read back after
      // LayoutTextBlock, in swapped order for rotated frames.
      if (margin)
      {
        shapeGeometryExtent.offsetX = innerWidth;
        shapeGeometryExtent.offsetY = innerHeight;
        layoutRect.SetLeft(null, GrapeCity.Documents.Layout.AnchorParam.Top, left);
        layoutRect.SetTop(null, GrapeCity.Documents.Layout.AnchorParam.Bottom, top);
        layoutRect.SetWidth(innerWidth);
        layoutRect.SetHeight(innerHeight);
      }
      else
      {
        shapeGeometryExtent.offsetX = innerHeight;
        shapeGeometryExtent.offsetY = innerWidth;
        layoutRect.SetWidth(innerHeight);
        layoutRect.SetHeight(innerWidth);
        if (roted)
        {
          layoutRect.SetTop(null, GrapeCity.Documents.Layout.AnchorParam.Top, left);
          layoutRect.SetRight(null, GrapeCity.Documents.Layout.AnchorParam.Bottom, -top);
          layoutRect.SetAngle(null, 270);
        }
        else
        {
          layoutRect.SetBottom(null, GrapeCity.Documents.Layout.AnchorParam.Top, -left);
          layoutRect.SetLeft(null, GrapeCity.Documents.Layout.AnchorParam.Bottom, top);
          layoutRect.SetAngle(null, 90);
        }
      }
      page3.PerformLayout();
      context.LayoutCache.LayoutTextBlock(shapeGeometryExtent);
      float shapeWidth;
      float shapeHeight;
      if (margin)
      {
        shapeWidth = shapeGeometryExtent.offsetX;
        shapeHeight = shapeGeometryExtent.offsetY;
      }
      else
      {
        shapeWidth = shapeGeometryExtent.offsetY;
        shapeHeight = shapeGeometryExtent.offsetX;
      }
      // For example, an inner height of 35.6 measured as 60 on a 50-high shape without guides
      // gives height 50 + 24.4 = 74.4.
      if (shapeHeight != innerHeight || shapeWidth != innerWidth)
      {
        GrapeCity.Documents.Word.GeometryType geometryType = csh.Content.PathType;
        System.Collections.Generic.List<int> geometry = csh.PathIndices;
        GrapeCity.Documents.Layout.PositionConstraint overlapping;
        if (vertices == null || geometryType == GrapeCity.Documents.Word.GeometryType.Rectangle)
        {
          width = width + (shapeWidth - innerWidth);
          height = height + (shapeHeight - innerHeight);
          csh.Content = PresetShapeData.BuildGeometry(geometryType, geometry, width, height);
        }
        else
        {
          // Margins are added back, because the search compares whole text extents against the
          // geometry's guide span.
          shapeWidth += frame.MarginLeft + frame.MarginRight;
          shapeHeight += frame.MarginTop + frame.MarginBottom;
          ShapePath path = null;
          // Without wrapping, the dimension along the text line is bisected between 0.1 and its
          // current value until the interval is under 0.1 wide. Each step rebuilds the geometry
          // and keeps the half in which the guide span still fits the text. The size can therefore
          // only shrink.
          if (!frame.WordWrap)
          {
            if (horzRotationDegree)
            {
              float low = 0.1f;
              float high = width;
              while (high - low > 0.1f)
              {
                width = (low + high) * 0.5f;
                path = PresetShapeData.BuildGeometry(geometryType, geometry, width, height);
                innerWidth = (float)path.Guides.Second.Evaluate();
                innerWidth -= (float)path.Guides.First.Evaluate();
                if (shapeWidth < innerWidth)
                {
                  high = width;
                }
                else
                {
                  low = width;
                }
              }
            }
            else
            {
              float low = 0.1f;
              float high = height;
              while (high - low > 0.1f)
              {
                height = (low + high) * 0.5f;
                path = PresetShapeData.BuildGeometry(geometryType, geometry, width, height);
                innerHeight = (float)path.Guides.Fourth.Evaluate();
                innerHeight -= (float)path.Guides.Third.Evaluate();
                if (shapeHeight < innerHeight)
                {
                  high = height;
                }
                else
                {
                  low = height;
                }
              }
            }
          }
          // Fit-to-text bisects the other dimension the same way, also starting from its current
          // value as the upper bound.
          if (frame.FitShapeToText)
          {
            if (horzRotationDegree)
            {
              float low = 0.1f;
              float high = height;
              while (high - low > 0.1f)
              {
                height = (low + high) * 0.5f;
                path = PresetShapeData.BuildGeometry(geometryType, geometry, width, height);
                innerHeight = (float)path.Guides.Fourth.Evaluate();
                innerHeight -= (float)path.Guides.Third.Evaluate();
                if (shapeHeight < innerHeight)
                {
                  high = height;
                }
                else
                {
                  low = height;
                }
              }
            }
            else
            {
              float low = 0.1f;
              float high = width;
              while (high - low > 0.1f)
              {
                width = (low + high) * 0.5f;
                path = PresetShapeData.BuildGeometry(geometryType, geometry, width, height);
                innerWidth = (float)path.Guides.Second.Evaluate();
                innerWidth -= (float)path.Guides.First.Evaluate();
                if (shapeWidth < innerWidth)
                {
                  high = width;
                }
                else
                {
                  low = width;
                }
              }
            }
          }
          // The geometry built in the last bisection step becomes the shape's content.
          csh.Content = path;
        }
        // The text offsets are recomputed from the new guides, mirrored as before when exactly one
        // flip applies.
        vertices = csh.Content.Guides;
        if (vertices == null)
        {
          left = (visibleVerticesToBounds ? frame.MarginRight : frame.MarginLeft);
          top = frame.MarginTop;
        }
        else
        {
          if (visibleVerticesToBounds)
            left = frame.MarginRight + width - (float)vertices.Second.Evaluate();
          else
            left = frame.MarginLeft + (float)vertices.First.Evaluate();
          top = frame.MarginTop + (float)vertices.Third.Evaluate();
        }
        // The constraints set in the matching orientation branch are updated in place, then the
        // page is laid out again so the column follows the resized geometry.
        if (margin)
        {
          overlapping = (GrapeCity.Documents.Layout.PositionConstraint)layoutRect.GetConstraint(GrapeCity.Documents.Layout.TargetParam.Left);
          overlapping.Offset = left;
          overlapping = (GrapeCity.Documents.Layout.PositionConstraint)layoutRect.GetConstraint(GrapeCity.Documents.Layout.TargetParam.Top);
          overlapping.Offset = top;
        }
        else if (roted)
        {
          overlapping = (GrapeCity.Documents.Layout.PositionConstraint)layoutRect.GetConstraint(GrapeCity.Documents.Layout.TargetParam.Top);
          overlapping.Offset = left;
          overlapping = (GrapeCity.Documents.Layout.PositionConstraint)layoutRect.GetConstraint(GrapeCity.Documents.Layout.TargetParam.Right);
          overlapping.Offset = -top;
        }
        else
        {
          overlapping = (GrapeCity.Documents.Layout.PositionConstraint)layoutRect.GetConstraint(GrapeCity.Documents.Layout.TargetParam.Bottom);
          overlapping.Offset = -left;
          overlapping = (GrapeCity.Documents.Layout.PositionConstraint)layoutRect.GetConstraint(GrapeCity.Documents.Layout.TargetParam.Left);
          overlapping.Offset = top;
        }
        page3.PerformLayout();
      }
    }
  }
}
