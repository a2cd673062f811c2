/*
 * Copies a source range of document content into a target range, in the same document or another
 * one. The public CopyTo fixes the options and reaches the private CopyTo, which records the copy
 * mode, builds the format copiers, runs CopyToPrim, then resolves and clears the per-call maps and
 * may extend the last section. CopyToPrim walks the source's markers and hands each top-level
 * object to CopyContent. CopyContent clones the object, inserts it, raises the registered handlers
 * and recurses through CopyChildren. Marks are routed through MapMark instead, and source-to-copy
 * dictionaries let each end mark find its copied start. The static ExpandRange helpers widen a
 * range by a template mode and around complex fields it cuts.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using GrapeCity.Documents.Fields;

namespace GrapeCity.Documents.Word
{
  public class CopyService
  {
    /// <summary>
    /// Maps each source content range whose start mark has been copied (bookmark, editable range,
    /// comment, complex field) to its copy. An entry stays until the matching end mark closes it.
    /// Entries still open when the copy ends are handled in ConvertAndClearMaps.
    /// </summary>
    private Dictionary<ContentRange, ContentRange> _cr2cr;
    /// <summary>
    /// Comments whose copy is complete, either closed by an end mark or created from a reference.
    /// ConvertCommentMap uses it to relink each copied comment's Ancestor.
    /// </summary>
    private Dictionary<Comment, Comment> _c2c;
    /// <summary>
    /// Source list templates mapped to the target templates already chosen for them, so later
    /// paragraphs reuse the same template. It is cleared after each copy call.
    /// </summary>
    private Dictionary<ListTemplate, ListTemplate> _lt2lt;
    /// <summary>
    /// Maps source shapes to their clones. It is filled during copying, and its Has* companion
    /// checks it without allocating.
    /// </summary>
    private Dictionary<Shape, Shape> _s2s;
    /// <summary>
    /// Maps source text frames to their clones. ConvertLinkedTextFrameMap looks up the copied frame
    /// of each linked frame here.
    /// </summary>
    private Dictionary<TextFrame, TextFrame> _tf2tf;
    /// <summary>
    /// Maps source linked text frames to clones whose TextFrame link stays empty until
    /// ConvertLinkedTextFrameMap sets it.
    /// </summary>
    private Dictionary<LinkedTextFrame, LinkedTextFrame> _ltf2ltf;
    /// <summary>
    /// Created anew by CreateMap on each copy call for the current source and target document.
    /// CopyFormatting uses it, and that only runs after CreateMap.
    /// </summary>
    private ContentFormatCopier _contentFormatCopier;
    private ShapeFormatCopier _shapeFormatCopier;
    private CopyHandlerRegistry _handlerRegistry;
    /// <summary>
    /// Handlers handed out by the registry's constructor. RaiseAfterCopy calls the copy handler and
    /// RaiseBeforeCopy calls the apply handler, and each raise does nothing while its handler is
    /// null.
    /// </summary>
    private CopyFormatHandler _copyFormatHandler;
    private ApplyFormatHandler _applyFormatHandler;
    /// <summary>
    /// Set at the start of each private CopyTo call. CopyBookmark reads it to choose between a
    /// plain clone and a uniquely named copy.
    /// </summary>
    private CopyMode _copyMode;
    private FormattingCopyStrategy _formattingCopy;
    /// <summary>
    /// Process-wide switch. While true, CopyChildren skips EnsureCellEndsWithParagraph for every
    /// instance.
    /// </summary>
    internal static bool suppressCellFix = false;
    /// <summary>
    /// GetCrKind compares the exact runtime type against these arrays, so a subclass of a listed
    /// type is classed as Other.
    /// </summary>
    private static readonly Type[] _endMarkTypes = { typeof(BookmarkEnd), typeof(CommentEnd), typeof(EditableRangeEnd) };
    private static readonly Type[] _startMarkTypes = { typeof(BookmarkStart), typeof(CommentStart), typeof(EditableRangeStart) };

    /// <summary>
    /// Sets the formatting strategy, takes the two raise delegates from the registry, and adds a
    /// post-copy handler for external content and a pre-copy handler for unknown content.
    /// </summary>
    public CopyService(FormattingCopyStrategy styleCopyStrategy)
    {
      FormattingCopy = styleCopyStrategy;
      _handlerRegistry = new CopyHandlerRegistry(out _applyFormatHandler, out _copyFormatHandler);
      _handlerRegistry.Register(new PostCopyHandler(), ContentKind.ExternalContent, CopyStage.Completed);
      _handlerRegistry.Register(new PreCopyHandler(), ContentKind.UnknownContent, CopyStage.Before);
    }

    /// <summary>
    /// Gets or sets a value that specifies how to keep the formatting of copied content.
    /// </summary>
    public FormattingCopyStrategy FormattingCopy { get => _formattingCopy; set => _formattingCopy = value; }

    /// <summary>
    /// Copy contents in specified range on the insert location.
    /// </summary>
    /// <param name="from">Range to be copied from.</param>
    /// <param name="to">Range to be copied to.</param>
    /// <param name="insertLocation">The location where the contents are to be inserted.</param>
    public Range CopyTo(RangeBase from, RangeBase to, InsertLocation insertLocation = InsertLocation.End)
    {
      // Uses the Original copy mode, so bookmarks keep their names, with no container merging and
      // with cell fixing on.
      return CopyRange(from, to, insertLocation, CopyMode.Original, false);
    }

    internal CopyHandlerRegistry HandlerRegistry => _handlerRegistry;

    /// <summary>
    /// Always passes fixCells as true. Only CopyToPrim's callers below pass something else.
    /// </summary>
    internal Range CopyRange(RangeBase source, RangeBase target, InsertLocation insertLocation, CopyMode copyMode, bool mergeContainers)
    {
      return this.CopyTo(source, target, insertLocation, copyMode, mergeContainers, true);
    }

    /// <summary>
    /// Builds the chain from end down to start, outermost first. Parents are prepended while
    /// walking up from start, and end is added only when not null. Example: start is a Run in a
    /// Paragraph in a Body and end is that Body, giving [Body, Paragraph, Run]. With a null end the
    /// walk runs up to the root, and the root comes first.
    /// </summary>
    internal static LinkedList<ContentObject> CollectPath(
      ContentObject start,
      ContentObject end)
    {
      LinkedList<ContentObject> linkedList = new LinkedList<ContentObject>();
      for (ContentObject parentContent = start; parentContent != end; parentContent = parentContent.ParentContent)
        linkedList.AddFirst(parentContent);
      if (end != null)
        linkedList.AddFirst(end);
      return linkedList;
    }

    internal static ContentObject GetFirstContent(RangeBase r)
    {
      return CopyService.GetStart(r).startContent;
    }

    /// <summary>
    /// Alternates two widenings until neither changes the range. First the template mode reshapes
    /// the range. Then any complex field reported as cut by the range pulls the start back to the
    /// field's begin char or the end out to its end char. Since a widened range can cut another
    /// field, the loop repeats until no field is reported.
    /// </summary>
    internal static RangeBase ExpandRange(TemplateCopyModeEnum mode, RangeBase range)
    {
      while (true)
      {
        range = CopyService.GetRangeFromTemplateCopyModeEnum(mode, range);
        (ComplexField, ComplexField) tuple = CopyService.ExpandIfHasIncompleteFieldChars(range);
        ComplexField item1 = tuple.Item1;
        ComplexField item2 = tuple.Item2;
        bool flag = item1 != null || item2 != null;
        if (flag)
          range = new Range(range.Body, item1 != null ? item1.Start.Start : range.Start, item2 != null ? item2.End.End : range.End);
        if (!flag)
          break;
      }
      return range;
    }

    /// <summary>
    /// Lazily created, so a copy without numbered paragraphs allocates no dictionary.
    /// </summary>
    private Dictionary<ListTemplate, ListTemplate> ListTemplatesDic
    {
      get
      {
        if (this._lt2lt == null)
          this._lt2lt = new Dictionary<ListTemplate, ListTemplate>();
        return this._lt2lt;
      }
    }

    /// <summary>
    /// Checks for entries without creating the dictionary, unlike TextFrameMap.
    /// </summary>
    private bool HasTextFrameMap
    {
      get => this._tf2tf != null && this._tf2tf.Any<KeyValuePair<TextFrame, TextFrame>>();
    }

    private Dictionary<TextFrame, TextFrame> TextFrameMap
    {
      get
      {
        if (this._tf2tf == null)
          this._tf2tf = new Dictionary<TextFrame, TextFrame>();
        return this._tf2tf;
      }
    }

    private bool HasShapeMap => this._s2s != null && this._s2s.Any<KeyValuePair<Shape, Shape>>();

    private Dictionary<Shape, Shape> ShapeMap
    {
      get
      {
        if (this._s2s == null)
          this._s2s = new Dictionary<Shape, Shape>();
        return this._s2s;
      }
    }

    private bool HasLinkedTextFrameMap => this._ltf2ltf != null && this._ltf2ltf.Any<KeyValuePair<LinkedTextFrame, LinkedTextFrame>>();

    private Dictionary<LinkedTextFrame, LinkedTextFrame> LinkedTextFrameMap
    {
      get
      {
        if (this._ltf2ltf == null)
          this._ltf2ltf = new Dictionary<LinkedTextFrame, LinkedTextFrame>();
        return this._ltf2ltf;
      }
    }

    private Dictionary<ContentRange, ContentRange> CrMap
    {
      get
      {
        if (this._cr2cr == null)
          this._cr2cr = new Dictionary<ContentRange, ContentRange>();
        return this._cr2cr;
      }
    }

    private bool HasCrMap => this._cr2cr != null && this._cr2cr.Any<KeyValuePair<ContentRange, ContentRange>>();

    private Dictionary<Comment, Comment> CommentMap
    {
      get
      {
        if (this._c2c == null)
          this._c2c = new Dictionary<Comment, Comment>();
        return this._c2c;
      }
    }

    private bool HasCommentMap => this._c2c != null && this._c2c.Any<KeyValuePair<Comment, Comment>>();

    /// <summary>
    /// Classifies a mark only by exact type membership in the two arrays. Anything else, such as
    /// field chars and comment references, is Other.
    /// </summary>
    private static ContentMarkKind GetCrKind(ContentMark mark)
    {
      Type type = mark.GetType();
      if (((IEnumerable<Type>)CopyService._endMarkTypes).Contains<Type>(type))
        return ContentMarkKind.End;
      if (((IEnumerable<Type>)CopyService._startMarkTypes).Contains<Type>(type))
        return ContentMarkKind.Start;
      return ContentMarkKind.Other;
    }

    /// <summary>
    /// Copies the owner of a start mark at c and records source to copy in CrMap so the later end
    /// mark can close it. A null bookmark, which CopyBookmark returns when the factory gives none,
    /// records nothing, so its end mark is then ignored. A comment whose start is met while it is
    /// still open in CrMap raises ArgumentException.
    /// </summary>
    private Range CopyCrStart(ContentMark mark, RangeBase c)
    {
      switch (mark.Owner)
      {
        case Bookmark owner1:
          Bookmark bookmark = this.CopyBookmark(owner1, c);
          if (bookmark == null)
            return (Range) null;
          this.CrMap[(ContentRange) owner1] = (ContentRange) bookmark;
          return bookmark.GetRange();
        case EditableRange owner2:
          EditableRange editableRange = this.CopyEditableRange(owner2, c);
          this.CrMap[(ContentRange) owner2] = (ContentRange) editableRange;
          return editableRange.GetRange();
        case Comment owner3:
          if (this.CrMap.Keys.Contains<ContentRange>((ContentRange) owner3))
            throw new ArgumentException(FieldMessages.ShortenCopiedCommentInvalid);
          Comment comment = this.CopyComment(owner3, c, false);
          this.CrMap[(ContentRange) owner3] = (ContentRange) comment;
          return comment.GetRange();
        default:
          return (Range) null;
      }
    }

    /// <summary>
    /// Routes a mark by its kind. Start marks open a copied range, Other marks are cloned or
    /// specially handled, and End marks close the copy that their start opened.
    /// </summary>
    private RangeBase MapMark(ContentMark mark, RangeBase c)
    {
      switch (CopyService.GetCrKind(mark))
      {
        case ContentMarkKind.Start:
          return this.CopyCrStart(mark, c);
        case ContentMarkKind.Other:
          return this.OnContentHandling(mark, c);
        case ContentMarkKind.End:
          // An end mark with no owner, or whose start was never copied because the range began
          // after it, produces no output.
          if (mark.Owner == null)
            return (RangeBase) null;
          if (!this.CrMap.ContainsKey(mark.Owner))
            return (RangeBase) null;
          ContentRange crMapValue = this.CrMap[mark.Owner];
          // Stretches the copied range to the current target end, so everything copied since its
          // start falls inside it.
          crMapValue.SetEnd(c.End, true);
          // A closed comment moves to CommentMap so that replies can be relinked after the copy,
          // and is removed from CrMap so it is not deleted as unclosed.
          if (mark.Owner is Comment key)
            this.CommentMap[key] = (Comment) this.CrMap[(ContentRange) key];
          this.CrMap.Remove(mark.Owner);
          return crMapValue.End.GetRange();
        default:
          return (RangeBase) null;
      }
    }

    /// <summary>
    /// Comment references and field chars need their map lookups. Any other mark is cloned into the
    /// target body and inserted at the end of the range.
    /// </summary>
    private RangeBase OnContentHandling(ContentMark source, RangeBase range)
    {
      switch (source)
      {
        case CommentReference commentReference:
          return this.CopyCommentReference(commentReference, range)?.GetRange();
        case FieldChar fieldChar:
          return this.CopyFieldChar(fieldChar, range);
      }
      ContentObject m = source.Clone(range.Body);
      this.InsertCopy(m, range, true);
      return m.GetRange();
    }

    /// <summary>
    /// When the target range starts and ends in the same content object, the copy is appended
    /// inside that object. Otherwise the type-specific insert method found for c is invoked through
    /// reflection with the range.
    /// </summary>
    private void InsertCopy(
      ContentObject c,
      RangeBase r,
      bool topLevel)
    {
      if (r.Start.Content != null && r.Start.Content == r.End.Content)
      {
        c.CopyTo(r.Start.Content, InsertLocation.End, topLevel, false);
        return;
      }
      try
      {
        ContentObjectCollection<ContentObject>.GetInsertMethod(c).Invoke(null, new object[] { c, InsertLocation.End, r, topLevel });
      }
      catch (TargetInvocationException ex) when (ex.InnerException != null)
      {
        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        throw;
      }
    }

    /// <summary>
    /// Rebuilds a complex field char by char. Begin creates a new ComplexField and registers it in
    /// CrMap under the source field. Separator needs that entry and throws on wrong nesting without
    /// it. End needs it too, completes the field and removes the entry. An End whose Begin lay
    /// before the copied range returns null, so it is dropped. Unknown char types throw.
    /// </summary>
    private RangeBase CopyFieldChar(FieldChar fieldChar, RangeBase range)
    {
      ComplexField r = (ComplexField) null;
      switch (fieldChar.Type)
      {
        case FieldCharType.Begin:
          r = new ComplexField(range.Body);
          r.Start = (FieldChar) fieldChar.Clone(range.Body);
          r.BeginChar.Field = r;
          this.InsertCopy(r.BeginChar, range, true);
          this.CrMap[(ContentRange) fieldChar.Field] = (ContentRange) r;
          return r.BeginChar.GetRange();
        case FieldCharType.Separator:
          if (!this.CrMap.ContainsKey((ContentRange) fieldChar.Field))
            throw new ComplexFieldCopyException(FieldMessages.ComplexFieldWrongNesting);
          r = (ComplexField) this.CrMap[(ContentRange) fieldChar.Field];
          r.SeparatorChar = (FieldChar) fieldChar.Clone(r.ParentBody);
          r.SeparatorChar.Field = r;
          this.InsertCopy(r.SeparatorChar, range, true);
          return r.SeparatorChar.GetRange();
        case FieldCharType.End:
          if (this.CrMap.ContainsKey((ContentRange) fieldChar.Field))
          {
            r = (ComplexField) this.CrMap[(ContentRange) fieldChar.Field];
            r.End = (FieldChar) fieldChar.Clone(range.Body);
            r.EndChar.Field = r;
            this.InsertCopy(r.EndChar, range, true);
            this.CrMap.Remove((ContentRange) fieldChar.Field);
            return r.EndChar.GetRange();
          }
          break;
        default:
          throw new ComplexFieldCopyException(FieldMessages.ComplexFieldCopyFailed);
      }
      return (RangeBase) null;
    }

    /// <summary>
    /// Copies one source object and, recursively, its children into target, returning the range of
    /// the copy or null when nothing was produced. Marks bypass cloning and go to MapMark.
    /// </summary>
    private RangeBase CopyContent(
      ContentObject source,
      RangeBase target,
      CopyIterationState state,
      bool mergeContainers,
      bool fixCells,
      bool nested = false)
    {
      if (!state.ShouldCopy(source))
        return null;
      if (source is ContentMark mark)
        return this.MapMark(mark, target);
      ContentObject copy;
      // In merge mode a mergeable container is not cloned. The existing content spanning the
      // target receives the children instead, and having none is an error.
      if (mergeContainers && source.CopyBehavior == ContentCopyBehavior.Merge)
      {
        copy = target.FindBetween<ContentObject>(target.Start, target.End, null, false);
        if (copy == null)
          throw new InvalidOperationException();
      }
      else
      {
        // Handler order: Before is raised on the source, then it is cloned and inserted and
        // Inserted is raised. After the children are copied, Completed is raised. A null clone
        // stops here, so neither children nor later stages run.
        this.RaiseBeforeCopy(source, new CopyEventArgs(nested, CopyStage.Before));
        copy = this.ContentHandler(source, target);
        if (copy == null)
          return null;
        this.InsertCopy(copy, target, !nested);
        this.RaiseAfterCopy(source, copy, new CopyEventArgs(nested, CopyStage.Inserted));
      }
      this.CopyChildren(source, copy, state, mergeContainers, fixCells);
      this.RaiseAfterCopy(source, copy, new CopyEventArgs(nested, CopyStage.Completed));
      return copy.GetRange();
    }

    /// <summary>
    /// For each header or footer type defined in source but absent in destination, creates one and
    /// copies its content. Each copy uses a fresh CopyService with the Copy strategy, so its maps
    /// do not mix with the outer copy's.
    /// </summary>
    private void ConfigToSection(Section source, Section destination)
    {
      if (source.HasHeaderConfiguration)
      {
        foreach (HeaderFooterType key in source.Headers.Items.Keys)
        {
          if (!((IEnumerable<HeaderFooterType>) destination.Headers.Items.Keys).Contains<HeaderFooterType>(key))
          {
            HeaderFooter header = source.Headers[key];
            HeaderFooter headerFooter = destination.Headers.GetOrCreate(new HeaderFooter.HeaderFooterDefinition(destination.Document.InternalDocument, true, null), key);
            new CopyService(FormattingCopyStrategy.Copy).CopyTo(header.Definition.Content, headerFooter.Definition.Content, InsertLocation.End);
          }
        }
      }
      if (!source.HasFooterConfiguration)
        return;
      foreach (HeaderFooterType key in source.Footers.Items.Keys)
      {
        if (!((IEnumerable<HeaderFooterType>) destination.Footers.Items.Keys).Contains<HeaderFooterType>(key))
        {
          HeaderFooter footer = source.Footers[key];
          HeaderFooter headerFooter = destination.Footers.GetOrCreate(new HeaderFooter.HeaderFooterDefinition(destination.Document.InternalDocument, true, null), key);
          new CopyService(FormattingCopyStrategy.Copy).CopyTo(footer.Definition.Content, headerFooter.Definition.Content, InsertLocation.End);
        }
      }
    }

    /// <summary>
    /// A section break is not cloned as content. The previous section is cloned and a section break
    /// is inserted after the last paragraph of the target range, and missing headers and footers
    /// are then copied. It returns null in every case, so CopyContent copies no children, and a
    /// target with no paragraphs gets nothing.
    /// </summary>
    private ContentObject CopySectionPropertyToPreviousBreak(SectionBreak source, RangeBase r2)
    {
      if (!r2.Paragraphs.Any<Paragraph>())
        return (ContentObject) null;
      Section previousSection = source.PreviousSection;
      Section section = r2.Paragraphs.Last.InsertSectionBreak(previousSection.Clone(r2.Body), previousSection.PageSetup.SectionStart);
      this.ConfigToSection(previousSection, section);
      return (ContentObject) null;
    }

    /// <summary>
    /// Records the source frame for ConvertLinkedTextFrameMap and clears the clone's referring
    /// runs, so the copy starts without the references the clone carried over.
    /// </summary>
    private TextFrame CopyTextFrame(ContentObject source, RangeBase c)
    {
      TextFrame textFrame = source.Clone(c.Body) as TextFrame;
      this.TextFrameMap[(TextFrame) source] = textFrame;
      textFrame.ReferringRuns?.Clear();
      return textFrame;
    }

    private Shape CopyShape(ContentObject source, RangeBase c)
    {
      Shape shape = source.Clone(c.Body) as Shape;
      this.ShapeMap[(Shape) source] = shape;
      return shape;
    }

    /// <summary>
    /// The clone's frame link is cleared here and set again in ConvertLinkedTextFrameMap once it is
    /// known whether the linked frame was copied too.
    /// </summary>
    private LinkedTextFrame CopyLinkedTextFrame(ContentObject source, RangeBase c)
    {
      LinkedTextFrame linkedTextFrame = source.Clone(c.Body) as LinkedTextFrame;
      this.LinkedTextFrameMap[(LinkedTextFrame) source] = linkedTextFrame;
      linkedTextFrame.TextFrame = (TextFrame) null;
      return linkedTextFrame;
    }

    /// <summary>
    /// A field code can only be copied after its field's Begin char, because the new code is
    /// attached to the ComplexField registered in CrMap. Otherwise it throws wrong nesting.
    /// </summary>
    private FieldCode CopyFieldCode(ContentObject source, RangeBase c)
    {
      FieldCode fieldCode = source as FieldCode;
      if (!this.CrMap.ContainsKey((ContentRange) fieldCode.Field))
        throw new ComplexFieldCopyException(FieldMessages.ComplexFieldWrongNesting);
      return new FieldCode(c.Body, fieldCode.Value, fieldCode.PreserveSpace, (ComplexField) this.CrMap[(ContentRange) fieldCode.Field]);
    }

    private ContentObject ContentHandler(ContentObject source, RangeBase r2)
    {
      // An object whose runtime type is exactly ShapeBase, not a subclass, is not copied.
      if (source is ShapeBase && !source.GetType().IsSubclassOf(typeof(ShapeBase)))
        return (ContentObject) null;
      ContentObject content;
      switch (source)
      {
        case SectionBreak sectionBreak:
          return this.CopySectionPropertyToPreviousBreak(sectionBreak, r2);
        case TextFrame _:
          content = (ContentObject) this.CopyTextFrame(source, r2);
          break;
        case LinkedTextFrame _:
          content = this.CopyLinkedTextFrame(source, r2);
          break;
        case FieldCode _:
          content = this.CopyFieldCode(source, r2);
          break;
        case ContentControl _:
          content = source.Clone(r2.Body);
          break;
        case Shape _:
          content = (ContentObject) this.CopyShape(source, r2);
          break;
        default:
          content = source.Clone(r2.Body);
          break;
      }
      this.ApplyFormatting(source, content);
      return content;
    }

    /// <summary>
    /// NoCopy strips all formatting from the new copy. Copy and RecreateOrDeferUpdate both copy
    /// formatting, and any other value throws.
    /// </summary>
    private void ApplyFormatting(ContentObject source, ContentObject tgtContent)
    {
      FormattingCopyStrategy formattingCopy = this.FormattingCopy;
      switch (formattingCopy)
      {
        case FormattingCopyStrategy.NoCopy:
          tgtContent.GetRange().ClearFormatting();
          break;
        case FormattingCopyStrategy.RecreateOrDeferUpdate:
        case FormattingCopyStrategy.Copy:
          this.CopyFormatting(source, tgtContent);
          break;
        default:
          throw new InvalidOperationException();
      }
    }

    /// <summary>
    /// Copying within one document copies no formatting. Across documents only content controls,
    /// shapes, paragraphs, runs and tables have their format copied, and other kinds keep what
    /// Clone gave them.
    /// </summary>
    private void CopyFormatting(ContentObject source, ContentObject tgtContent)
    {
      if (tgtContent.ParentBody.Document == source.ParentBody.Document)
        return;
      switch (tgtContent)
      {
        case ContentControl contentControl:
          this._contentFormatCopier.CopyContentControlFormat(source as ContentControl, contentControl);
          return;
        case Shape shape:
          this._shapeFormatCopier.CopyFormat(source as Shape, shape);
          return;
        case Paragraph targetParagraph:
          this.CopyParagraphFormatting((Paragraph) source, targetParagraph);
          return;
        case Run targetRun:
          this._contentFormatCopier.CopyRunFormat(source as Run, targetRun);
          return;
        case Table table:
          this._contentFormatCopier.CopyTableFormat(source as Table, table);
          return;
        default:
          return;
      }
    }

    /// <summary>
    /// Copies paragraph and mark formatting, then resolves the list template only for direct
    /// numbering with a template. A template already mapped in this call is reused. A template with
    /// a style link is always copied into the target, and its name is cleared when a template of
    /// that name is found there. Otherwise an equivalent template in the target document is reused
    /// before a new copy is added.
    /// </summary>
    private void CopyParagraphFormatting(Paragraph sourceParagraph, Paragraph targetParagraph)
    {
      this._contentFormatCopier.CopyParagraphFormat(sourceParagraph, targetParagraph);
      if (sourceParagraph.HasMarkFormatting && ((FormattedMark) sourceParagraph.Mark).DirectFormat != null)
        this._contentFormatCopier.CopyMarkFormat(sourceParagraph.Mark, targetParagraph.Mark);
      if (!sourceParagraph.HasOwnFormat || !sourceParagraph.Format.HasNumbering || !sourceParagraph.Format.NumberingSource.IsDirect || sourceParagraph.ListFormat.Template == null)
        return;
      ListTemplate sourceTemplate = sourceParagraph.ListFormat.Template;
      if (this.ListTemplatesDic.TryGetValue(sourceTemplate, out ListTemplate mappedTemplate))
      {
        targetParagraph.ListFormat.Template = mappedTemplate;
        return;
      }
      if (sourceTemplate.StyleLink != null)
      {
        ListTemplate copiedTemplate = this.CopyList(targetParagraph.Document, sourceTemplate);
        targetParagraph.Document.ListTemplates.Add(copiedTemplate);
        targetParagraph.ListFormat.Template = copiedTemplate;
        this._contentFormatCopier.CopyListTemplateFormat(sourceTemplate, targetParagraph.ListFormat.Template);
        if (copiedTemplate.Name != null && copiedTemplate.Document.ListTemplates.FirstOrDefault<ListTemplate>(t => string.Equals(t.Name, copiedTemplate.Name)) != null)
          copiedTemplate.Name = null;
        this.ListTemplatesDic[sourceTemplate] = copiedTemplate;
        return;
      }
      foreach (ListTemplate template in targetParagraph.Document.ListTemplates)
      {
        if (sourceTemplate.IsEquivalentTo(template))
        {
          targetParagraph.ListFormat.Template = template;
          this.ListTemplatesDic[sourceTemplate] = template;
          return;
        }
      }
      ListTemplate listTemplate = this.CopyList(targetParagraph.Document, sourceTemplate);
      targetParagraph.Document.ListTemplates.Add(listTemplate);
      targetParagraph.ListFormat.Template = listTemplate;
    }

    /// <summary>
    /// The copy gets a fresh id from the target document's collection and an ImportIndex of -1.
    /// </summary>
    private ListTemplate CopyList(DocumentBase doc, ListTemplate sourceList)
    {
      ListTemplate listTemplate = new ListTemplate(doc, sourceList);
      listTemplate.CopyFormattingFrom(sourceList);
      listTemplate.ImportIndex = -1;
      listTemplate.Id = doc.ListTemplates.GenerateId();
      return listTemplate;
    }

    /// <summary>
    /// Copies each child of source into target in order, letting the iteration state limit which
    /// children belong to the range. A null target, from a skipped or section-break copy, ends the
    /// recursion.
    /// </summary>
    private void CopyChildren(
      ContentObject source,
      ContentObject target,
      CopyIterationState state,
      bool mergeContainers,
      bool fixCells)
    {
      if (target == null)
        return;
      if (!state.ShouldCopyChildren(source))
      {
        // When children are skipped, a copied cell still gets one empty paragraph so that it is
        // not left empty.
        if (fixCells && !(source is ContentMark))
          this.AddParagraphToCell(target);
        return;
      }
      // Content controls hold their children in an inner Content object, so both sides step into
      // it before iterating.
      if (source.Kind == ContentKind.ContentControl && target.Kind == ContentKind.ContentControl)
      {
        source = ((ContentControl) source).Content;
        target = ((ContentControl) target).Content;
      }
      // Atomic targets cannot take children, so their source children are not visited.
      if (!target.IsAtomic)
      {
        foreach (ContentObject child in source.Children)
        {
          // Enter and Leave bracket each child's copy so the state tracks depth. The child is then
          // marked copied, and the loop stops once the state reports the range end is reached.
          state.Enter();
          this.CopyContent(child, target.GetRange(), state, mergeContainers, fixCells, true);
          state.Leave();
          state.MarkCopied(child);
          if (state.IsFinished())
            break;
        }
      }
      // After its children are copied, a cell must end with a paragraph.
      // EnsureCellEndsWithParagraph adds one when it does not.
      if (!suppressCellFix && fixCells && target.Kind == ContentKind.Cell)
        CopyService.EnsureCellEndsWithParagraph((Cell) target);
    }

    private void AddParagraphToCell(ContentObject content)
    {
      if (content is Cell cell)
        cell.GetRange().Paragraphs.Add();
    }

    /// <summary>
    /// Clones the editable range, adds it at the end of c and attaches it. MapMark later sets its
    /// end.
    /// </summary>
    private EditableRange CopyEditableRange(EditableRange source, RangeBase c)
    {
      EditableRange r = source.Clone(c.Body);
      c.EditableRanges.AddMark(r, RangeLocation.End, c);
      r.Attach();
      return r;
    }

    /// <summary>
    /// Clones the comment using the current formatting strategy. It is placed before c when it
    /// comes from a reference and at the end of c when it comes from a start mark.
    /// </summary>
    private Comment CopyComment(Comment source, RangeBase c, bool before = false)
    {
      Comment r = source.Clone(c.Body, this.FormattingCopy);
      c.Comments.AddMark(r, before ? RangeLocation.Before : RangeLocation.End, c);
      r.Attach();
      return r;
    }

    /// <summary>
    /// Looks for the referenced comment's copy first among open ranges in CrMap, then among closed
    /// comments in CommentMap. With neither, the comment is copied before c and recorded as closed.
    /// The new reference is appended into c's start content if there is one, otherwise inserted
    /// into the range.
    /// </summary>
    private CommentReference CopyCommentReference(CommentReference copiedCommentReference, RangeBase c)
    {
      Comment comment = (Comment) null;
      if (this.CrMap.ContainsKey(copiedCommentReference.Owner) || this.CommentMap.ContainsKey((Comment) copiedCommentReference.Owner))
        comment = this.CrMap.ContainsKey(copiedCommentReference.Owner) ? (Comment) this.CrMap[copiedCommentReference.Owner] : this.CommentMap[(Comment) copiedCommentReference.Owner];
      else
        this.CommentMap[(Comment) copiedCommentReference.Owner] = comment = this.CopyComment((Comment) copiedCommentReference.Owner, c, true);
      CommentReference commentReference = new CommentReference(c.Body, comment);
      if (c.Start.Content != null)
        commentReference.CopyTo(c.Start.Content, InsertLocation.End, false, false);
      else
        c.InsertContent((ContentObject) commentReference, InsertLocation.End);
      return commentReference;
    }

    /// <summary>
    /// Original clones the bookmark with its name, and RenameDuplicates asks the factory for a
    /// uniquely named copy, which may be null. Any other mode throws. A null result is returned
    /// without being added.
    /// </summary>
    private Bookmark CopyBookmark(Bookmark source, RangeBase c)
    {
      Bookmark bookmark;
      switch (this._copyMode)
      {
        case CopyMode.Original:
          bookmark = source.Clone(c.Body);
          break;
        case CopyMode.RenameDuplicates:
          bookmark = BookmarkFactory.CopyWithUniqueName(c.Body, source);
          break;
        default:
          throw new InvalidOperationException();
      }
      if (bookmark == null)
        return bookmark;
      c.Bookmarks.AddMark(bookmark, RangeLocation.End, c);
      bookmark.Attach();
      return bookmark;
    }

    /// <summary>
    /// Finds the content spanning the range and the path down to the start's content. Example: a
    /// range starting in a Run inside paragraph P2 of a Body, where the Body spans the range, gives
    /// the path [Body, P2, Run]. Dropping the Body gives [P2, Run] and start content P2. When the
    /// start content is itself the spanning content, or none spans, the path is returned whole.
    /// </summary>
    private static (ContentObject startContent, LinkedList<ContentObject> ctsOnTop) GetStart(
      RangeBase r)
    {
      ContentObject crossingContent = r.FindBetween<ContentObject>(r.Start, r.End, null, false);
      if (crossingContent == null)
        return (crossingContent, CopyService.CollectPath(r.Start.Content, crossingContent));
      if (r.Start.Content == crossingContent)
        return (crossingContent, CopyService.CollectPath(r.Start.Content, crossingContent));
      LinkedList<ContentObject> parentContent1 = CopyService.CollectPath(r.Start.Content, crossingContent);
      parentContent1.RemoveFirst();
      return (parentContent1.First.Value, parentContent1);
    }

    /// <summary>
    /// A collapsed range with nothing to copy returns the target range unchanged. Otherwise the
    /// order is fixed: mode, format copiers, copy, map resolution, then section expansion. The maps
    /// must be resolved before ExpandSection, which uses a separate service.
    /// </summary>
    private Range CopyTo(
      RangeBase srcRange,
      RangeBase tgtRange,
      InsertLocation insertLocation,
      CopyMode copyType,
      bool mergeContainers,
      bool fixCells = true)
    {
      if (this.ImmediatelyReturnsEmptyRange(srcRange))
        return new Range(tgtRange.Body, tgtRange.Start, tgtRange.End);
      this._copyMode = copyType;
      this.CreateMap(srcRange, tgtRange.Document, this.FormattingCopy);
      Range range = this.CopyToPrim(srcRange, tgtRange, insertLocation, mergeContainers, fixCells);
      this.ConvertAndClearMaps();
      this.ExpandSection(srcRange, tgtRange);
      return range;
    }

    /// <summary>
    /// Walks source markers from the start of the top-level object holding the range start and
    /// copies each whole content object met. Example: objects A and B in the range give A copied at
    /// the target, then the target narrowed to the point just after A, so B follows it. The result
    /// spans from the first copy's start to the last copy's end, and both are null when nothing was
    /// copied.
    /// </summary>
    private Range CopyToPrim(
      RangeBase srcRange,
      RangeBase tgtRange,
      InsertLocation insertLocation,
      bool mergeContainers,
      bool fixCells)
    {
      Marker end = srcRange.End;
      LinkedList<ContentObject> path = CopyService.GetStart(srcRange).ctsOnTop;
      Marker marker = path.First != null ? path.First.Value.Start : srcRange.Start;
      // When copying a range onto its own start with InsertLocation.Start, the target start moves
      // back to where the walk begins, keeping the copy before the source content.
      if (srcRange.Body == tgtRange.Body && srcRange.Start == tgtRange.Start && insertLocation == InsertLocation.Start && marker != srcRange.Start)
        tgtRange = new Range(tgtRange.Body, marker, tgtRange.End);
      tgtRange.ExpandIfBoundaryMarkDuplicates(null, insertLocation, out Marker start, out Marker end2);
      tgtRange = new Range(tgtRange.Body, start, end2);
      CopyBoundaries boundaries = this.GetBoundaries(srcRange);
      CopyIterationState state = new CopyIterationState(path.First, boundaries);
      Marker markerLimit = null;
      Marker fixEnd = null;
      while (marker != null)
      {
        ContentObject sourceContent = marker.Content;
        // The end marker of non-empty content was reached after its object was handled, so it is
        // stepped over.
        if (sourceContent != null && sourceContent.Start != sourceContent.End && sourceContent.End == marker)
        {
          marker = marker.Next;
        }
        else if (sourceContent == null)
        {
          // A marker with no content only ends the walk when it is the source end.
          if (end == marker)
            break;
          marker = marker.Next;
        }
        else
        {
          RangeBase copied = this.CopyContent(sourceContent, tgtRange, state, mergeContainers, fixCells, false);
          if (copied != null)
          {
            if (markerLimit == null)
              markerLimit = copied.Start;
            fixEnd = copied.End;
            tgtRange = new Range(copied.Body, copied.End, copied.End.Next);
          }
          // The walk stops once the state says the range is finished or the object holding the
          // source end has been copied. Otherwise it continues after the copied object's end
          // marker.
          if (state.IsFinished() || end.Content == marker.Content)
            break;
          marker = sourceContent.End.Next;
        }
      }
      return new Range(tgtRange.Body, markerLimit, fixEnd);
    }

    /// <summary>
    /// Ranges still open have had their start copied but not their end, so their copies are
    /// deleted. An unclosed complex field instead throws wrong nesting. Comment replies and linked
    /// text frames are then relinked, and every map is emptied for the next call.
    /// </summary>
    private void ConvertAndClearMaps()
    {
      this._lt2lt?.Clear();
      if (this.HasCrMap)
      {
        foreach (ContentRange key in this.CrMap.Keys)
        {
          if (key is ComplexField)
            throw new ComplexFieldCopyException(FieldMessages.ComplexFieldWrongNesting);
          this.CrMap[key].Delete();
        }
        this.CrMap.Clear();
      }
      if (this.HasCommentMap)
      {
        this.ConvertCommentMap();
        this.CommentMap.Clear();
      }
      if (!this.HasLinkedTextFrameMap)
        return;
      this.ConvertLinkedTextFrameMap();
      this.LinkedTextFrameMap.Clear();
      this.TextFrameMap.Clear();
    }

    /// <summary>
    /// Applies only when both bodies are main bodies, both ranges reach their body's end and the
    /// destination's last section is default. The source's last section is then cloned onto the
    /// destination's last section position, and its missing headers and footers are copied.
    /// </summary>
    private void ExpandSection(RangeBase source, RangeBase destination)
    {
      if (source.Body.IsMainBody && destination.Body.IsMainBody && source.End == source.Body.End && destination.End == destination.Body.End && destination.End.EndSection.IsDefault())
      {
        Section section = source.Body.Sections.Last.Clone(destination.Body);
        this.AttachSection(destination.Body.Sections.Last, section);
        this.ConfigToSection(source.End.EndSection, destination.End.EndSection);
      }
    }

    /// <summary>
    /// A non-collapsed range is always copied. A collapsed one is empty unless it sits on
    /// zero-length content whose start and end markers coincide, which is then still copied.
    /// </summary>
    private bool ImmediatelyReturnsEmptyRange(RangeBase range)
    {
      if (range.Start != range.End)
        return false;
      ContentObject content = range.Start.Content;
      if (content == null)
        return true;
      return content.Start != content.End;
    }

    /// <summary>
    /// Records whether each end of the range cuts into content rather than falling on its boundary.
    /// A range collapsed on a content object counts as cut at both ends.
    /// </summary>
    private CopyBoundaries GetBoundaries(RangeBase range)
    {
      bool startInside = range.Start.Content != null && range.Start.Content.Start != range.Start;
      bool endInside = range.End.Content != null && range.End.Content.End != range.End;
      if (range.Start == range.End && range.Start.Content != null)
      {
        startInside = true;
        endInside = true;
      }
      return new CopyBoundaries(range.Start, range.End, startInside, endInside);
    }

    private void CreateMap(RangeBase source, DocumentBase document, FormattingCopyStrategy formattingCopy)
    {
      this._contentFormatCopier = new ContentFormatCopier(source, document, this.FormattingCopy);
      this._contentFormatCopier.Initialize();
      this._shapeFormatCopier = new ShapeFormatCopier(source, document, this.FormattingCopy);
      this._shapeFormatCopier.Initialize();
    }

    /// <summary>
    /// Walks back from the marker before the cell end to the first marker with content. If that
    /// content is not a paragraph, a new paragraph is inserted after it.
    /// </summary>
    private static void EnsureCellEndsWithParagraph(Cell cell)
    {
      Marker marker = cell.End.Previous;
      bool endsWithParagraph = false;
      for (; marker != cell.Start; marker = marker.Previous)
      {
        if (marker.Content != null)
        {
          endsWithParagraph = marker.Content.Kind == ContentKind.Paragraph;
          break;
        }
      }
      if (!endsWithParagraph)
        new Paragraph(marker.Content.ParentBody).CopyTo(marker.Content, InsertLocation.After, false, false);
    }

    /// <summary>
    /// Gives destination the markers of source. If the body has a section break, the section starts
    /// right after the last one. Both boundary markers then point back at destination.
    /// </summary>
    private Section AttachSection(Section source, Section destination)
    {
      destination.Start = source.Start;
      destination.End = source.End;
      SectionBreak sectionBreak = destination.ParentBody.FindPreviousContent<SectionBreak>(destination.ParentBody.End, destination.ParentBody.Start, MarkerType.End);
      if (sectionBreak != null)
      {
        sectionBreak.End.StartSection = destination;
        destination.Start = sectionBreak.End;
      }
      destination.Start.StartSection = destination;
      destination.End.EndSection = destination;
      return destination;
    }

    /// <summary>
    /// A copied reply gets the copied parent as its Ancestor only when the parent was copied in the
    /// same call. Otherwise it keeps the Ancestor it was cloned with.
    /// </summary>
    private void ConvertCommentMap()
    {
      foreach (Comment key in this.CommentMap.Keys)
      {
        if (key.Ancestor != null && ((IEnumerable<Comment>) this.CommentMap.Keys).Contains<Comment>(key.Ancestor))
          this.CommentMap[key].Ancestor = this.CommentMap[key.Ancestor];
      }
    }

    /// <summary>
    /// Handles copied linked frames in order of their Index. If a copy's source frame was copied as
    /// well, the link points to the copied frame, takes its ID and is renumbered per frame from 1.
    /// Example: links with indexes 2, 5 and 7 to one copied frame become 1, 2 and 3. Otherwise the
    /// link is replaced by a new empty TextFrame placed after it.
    /// </summary>
    private void ConvertLinkedTextFrameMap()
    {
      Dictionary<TextFrame, ushort> dictionary = new Dictionary<TextFrame, ushort>();
      foreach (LinkedTextFrame linkedTextFrame in this.LinkedTextFrameMap.Values.OrderBy<LinkedTextFrame, ushort>(l => l.Index))
      {
        // Reverse lookup: finds the source linked frame whose copy is this value, then takes the
        // frame that source pointed to.
        TextFrame textFrame = this.LinkedTextFrameMap.FirstOrDefault<KeyValuePair<LinkedTextFrame, LinkedTextFrame>>(t => t.Value == linkedTextFrame).Key?.TextFrame;
        if (this.HasTextFrameMap && this.TextFrameMap.ContainsKey(textFrame))
        {
          TextFrame key = this.TextFrameMap[textFrame];
          if (!dictionary.ContainsKey(key))
            dictionary[key] = (ushort) 0;
          linkedTextFrame.TextFrame = key;
          linkedTextFrame.Id = key.ID;
          ushort index = (ushort) (dictionary[key] + 1);
          dictionary[key] = index;
          linkedTextFrame.Index = index;
        }
        else
        {
          linkedTextFrame.TextFrame = (TextFrame) null;
          TextFrame newTextFrame = new TextFrame(linkedTextFrame.ParentBody);
          linkedTextFrame.ParentContent.GetRange().TextFrames.AddMark(newTextFrame, linkedTextFrame.End, linkedTextFrame.End.Next);
          linkedTextFrame.Delete();
        }
      }
    }

    private void RaiseAfterCopy(ContentObject source, ContentObject copy, CopyEventArgs args)
    {
      if (this._copyFormatHandler == null)
        return;
      this._copyFormatHandler(source, copy, args);
    }

    private void RaiseBeforeCopy(ContentObject source, CopyEventArgs args)
    {
      if (this._applyFormatHandler == null)
        return;
      this._applyFormatHandler(source, args);
    }

    /// <summary>
    /// The snapshot is taken from the range before any widening and then passed to the
    /// mode-specific expansion.
    /// </summary>
    private static Range GetRangeFromTemplateCopyModeEnum(TemplateCopyModeEnum mode, RangeBase range)
    {
      RangeSnapshot snapshot = new RangeSnapshot(range);
      switch (mode)
      {
        case TemplateCopyModeEnum.Default:
          return CopyService.ExpandDefault(range, snapshot);
        case TemplateCopyModeEnum.ParagraphOnly:
          return CopyService.ExpandToParagraphs(range, snapshot);
        case TemplateCopyModeEnum.RunOnly:
          return CopyService.ExpandToRuns(range, snapshot);
        default:
          throw new ArgumentOutOfRangeException(nameof(mode));
      }
    }

    /// <summary>
    /// ParagraphOnly requires both ends to lie in the same table cell and throws otherwise. Each
    /// end then extends to its enclosing paragraph, or stays on the paragraph when the end content
    /// is one.
    /// </summary>
    private static Range ExpandToParagraphs(RangeBase range, RangeSnapshot snapshot)
    {
      ContentObject startContent = snapshot.StartContent;
      ContentObject endContent = snapshot.EndContent;
      Cell startCell = startContent.GetAncestor<Cell>();
      Cell endCell = endContent.GetAncestor<Cell>();
      if (startCell == null || startCell != endCell)
        throw new InvalidTemplateStructureException(FieldMessages.InvalidParagraphTemplate);
      return new Range(range.Body,
        startContent.Kind == ContentKind.Paragraph ? startContent.Start : startContent.GetAncestor<Paragraph>().Start,
        endContent.Kind == ContentKind.Paragraph ? endContent.End : endContent.GetAncestor<Paragraph>().End);
    }

    /// <summary>
    /// RunOnly requires one content spanning the range. Paragraphs, runs and content controls keep
    /// the range as it is. Text widens to its parent run, and only when that parent is a run.
    /// Anything else throws.
    /// </summary>
    private static Range ExpandToRuns(RangeBase range, RangeSnapshot snapshot)
    {
      if (snapshot.SingleContent == null)
        throw new InvalidTemplateStructureException(FieldMessages.InvalidRunTemplate);
      switch (snapshot.SingleContent.Kind)
      {
        case ContentKind.Paragraph:
        case ContentKind.Run:
        case ContentKind.ContentControl:
          break;
        case ContentKind.Text:
          if (snapshot.SingleContent.ParentContent.Kind == ContentKind.Run)
            return new Range(range.Body, snapshot.SingleContent.ParentContent.Start, snapshot.SingleContent.ParentContent.End);
          throw new InvalidTemplateStructureException(FieldMessages.InvalidRunTemplate);
        default:
          throw new InvalidTemplateStructureException(FieldMessages.InvalidRunTemplate);
      }
      return new Range(range.Body, range.Start, range.End);
    }

    /// <summary>
    /// Default widens to whole items. With no spanning content, it goes from the start of the
    /// outermost item of the start path to the end of the outermost item of the end path. Inside a
    /// body each end grows to the body child containing it. Within a table or row, cells of one row
    /// give that row, otherwise the whole table or row. Any other content widens to the nearest
    /// template-kind ancestor.
    /// </summary>
    private static Range ExpandDefault(RangeBase range, RangeSnapshot snapshot)
    {
      ContentObject startContent = snapshot.StartContent;
      ContentObject endContent = snapshot.EndContent;
      if (snapshot.SingleContent == null)
        return new Range(range.Body, snapshot.StartPath.First.Value.Start, snapshot.EndPath.First.Value.End);
      switch (snapshot.SingleContent.Kind)
      {
        case ContentKind.Body:
          if (range.Start.Content == snapshot.SingleContent)
          {
            startContent = range.Start.Content;
          }
          else
          {
            snapshot.StartPath.RemoveFirst();
            startContent = snapshot.StartPath.First.Value;
          }
          if (range.End.Content == snapshot.SingleContent)
          {
            endContent = range.End.Content;
          }
          else
          {
            snapshot.EndPath.RemoveFirst();
            endContent = snapshot.EndPath.First.Value;
          }
          break;
        case ContentKind.Table:
        case ContentKind.TableRow:
          if (startContent.Kind == ContentKind.Cell && startContent.ParentContent == endContent.ParentContent)
          {
            startContent = startContent.ParentContent;
            endContent = startContent;
          }
          else
          {
            startContent = snapshot.SingleContent;
            endContent = snapshot.SingleContent;
          }
          break;
        default:
          endContent = startContent = CopyService.FindAncestorOfKind(snapshot.SingleContent, IRangeItem.TemplateKinds);
          break;
      }
      return new Range(range.Body, startContent.Start, endContent.End);
    }

    /// <summary>
    /// Looks for complex fields that the range cuts. One candidate moves the range start back and
    /// the other moves its end forward, and null means no widening on that side. Bodies with no
    /// fields return at once.
    /// </summary>
    private static (ComplexField, ComplexField) ExpandIfHasIncompleteFieldChars(RangeBase range)
    {
      ComplexField firstField = null;
      ComplexField lastField = null;
      if (!range.Body.ComplexFields.Any<ComplexField>())
        return ((ComplexField) null, (ComplexField) null);
      range.CompareLocationWith(range);
      IOrderedEnumerable<ComplexField> byEnd = range.Body.ComplexFields.OrderBy<ComplexField, double>(f => f.End.End.Position);
      IOrderedEnumerable<ComplexField> byStartDescending = range.Body.ComplexFields.OrderByDescending<ComplexField, double>(f => f.Start.Start.Position);
      ScanSorted(byEnd);
      ScanSorted(byStartDescending);
      return (firstField, lastField);

      void ScanSorted(IOrderedEnumerable<ComplexField> fields)
      {
        foreach (ComplexField field in fields)
        {
          Range fieldRange = field.GetRange();

          void UpdateFirstField()
          {
            // Among start-side candidates, the field with the greatest start position wins.
            if (firstField == null || firstField.Start.Start.Position < fieldRange.Start.Position)
              firstField = field;
          }

          void UpdateLastField()
          {
            // Among end-side candidates, the field with the smallest end position wins.
            // ExpandRange repeats the scan, so fields further out are picked up on later passes.
            if (lastField == null || lastField.End.End.Position > fieldRange.End.Position)
              lastField = field;
          }

          // InsideStart and OverlapsBefore update the end-side candidate, InsideEnd and
          // OverlapsAfter update the start side, Inside updates both, and other relations are
          // ignored.
          switch (range.CompareLocationWith(fieldRange))
          {
            case LocationRelation.InsideStart:
            case LocationRelation.OverlapsBefore:
              UpdateLastField();
              break;
            case LocationRelation.InsideEnd:
            case LocationRelation.OverlapsAfter:
              UpdateFirstField();
              break;
            case LocationRelation.Inside:
              UpdateFirstField();
              UpdateLastField();
              break;
          }
        }
      }
    }

    /// <summary>
    /// Returns the nearest of content and its ancestors whose kind is listed. A paragraph counts
    /// only when it has a list template. If none matches, the topmost ancestor is returned.
    /// </summary>
    private static ContentObject FindAncestorOfKind(ContentObject content, IEnumerable<ContentKind> kinds)
    {
      ContentObject current = content;
      while (true)
      {
        foreach (ContentKind kind in kinds)
        {
          if (current.Kind == kind)
          {
            if (kind == ContentKind.Paragraph)
            {
              // This continue moves on to the next kind for the same object, so an unnumbered
              // paragraph can still match a later kind in the list.
              if ((current as Paragraph).ListFormat.Template == null)
                continue;
              return current;
            }
            return current;
          }
        }
        if (current.ParentContent == null)
          break;
        current = current.ParentContent;
      }
      return current;
    }

    /// <summary>
    /// Captures both end contents, the content spanning the range and the two paths up to it. The
    /// paths are mutable lists, so ExpandDefault's RemoveFirst calls change the snapshot's own
    /// lists.
    /// </summary>
    private readonly struct RangeSnapshot
    {
      private readonly ContentObject startContent;
      private readonly ContentObject endContent;
      private readonly ContentObject singleContent;
      private readonly LinkedList<ContentObject> startPath;
      private readonly LinkedList<ContentObject> endPath;

      public RangeSnapshot(RangeBase range)
      {
        startContent = range.Start.Content;
        endContent = range.End.Content;
        singleContent = range.FindBetween<ContentObject>(range.Start, range.End, null, false);
        startPath = CopyService.CollectPath(range.Start.Content, singleContent);
        endPath = CopyService.CollectPath(range.End.Content, singleContent);
      }

      public ContentObject StartContent => startContent;

      public ContentObject EndContent => endContent;

      public ContentObject SingleContent => singleContent;

      public LinkedList<ContentObject> StartPath => startPath;

      public LinkedList<ContentObject> EndPath => endPath;
    }

    /// <summary>
    /// Signature of the handler raised after a copy is inserted and again after its children are
    /// copied.
    /// </summary>
    internal delegate void CopyFormatHandler(ContentObject source, ContentObject copy, CopyEventArgs args);

    /// <summary>
    /// Signature of the handler raised on the source before it is cloned.
    /// </summary>
    internal delegate void ApplyFormatHandler(ContentObject source, CopyEventArgs args);

    /// <summary>
    /// The result of GetCrKind, which MapMark switches on.
    /// </summary>
    private enum ContentMarkKind
    {
      Start = 0,
      End = 1,
      Other = 2,
    }
  }
}
