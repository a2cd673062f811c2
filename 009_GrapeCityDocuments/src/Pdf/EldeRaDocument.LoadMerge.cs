/*
 * Loads a PDF from a stream into this EldeRaDocument, merges pages and related document parts from
 * another document, and gathers statistics about the document. Load clears the document, reads the
 * cross-reference structure through a parser kept in incrementalState, and that parser later
 * serves GetStreamObjectData, LoadStream and GetDocumentStats. MergeWithDocument first records in
 * a shared MergeDocumentsData which source objects are left out. It then clones the selected pages
 * and, as the options allow, fields, annotations, destinations, files, outlines, structure, labels
 * and threads into this document. The remaining private helpers compare font subsets, group images
 * with identical samples and walk document actions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Articles;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.Text;

namespace GrapeCity.Documents.Pdf
{
  public partial class EldeRaDocument
  {
    /// <summary>
    /// Replaces the document contents with those read from stream. If any step fails, the finally
    /// block calls Clear again. Errors that are not a PdfException are wrapped in one. Both kinds
    /// are logged to ParserLog when it is set, with the current operation stack attached.
    /// </summary>
    public void Load(Stream stream, DecryptionOptions decryptionOptions)
    {
      bool loaded = false;
      try
      {
        // Clear runs before the parser is created, so state from an earlier load is dropped before
        // reading starts.
        this.Clear();
        // The parser stays in incrementalState. GetStreamObjectData, LoadStream and
        // GetDocumentStats return nothing or skip work while it is null.
        this.incrementalState = new PdfCrossRefParser(this, stream);
        IPdfDict catDict;
        IPdfDict infoDict;
        IPdfDict pageTree;
        this.incrementalState.ReadDocumentStructure(decryptionOptions, out catDict, out infoDict, out pageTree, out this.IsLinearizedSave, out string headerVersion);
        // A missing header version leaves Catalog.HeaderVersion null rather than an empty name.
        this.Catalog.HeaderVersion = headerVersion == null ? null : PdfName.GetOrCreate(headerVersion);
        if (infoDict != null)
          this.documentInfo = PdfObjectHelper.GetDirectObject<DocumentInfo, IPdfDict>(this, infoDict, (Action<DocumentInfo>) null, new Func<EldeRaDocument, IPdfDict, DocumentInfo>(DocumentInfo.Create));
        else
          this.documentInfo = (DocumentInfo) null;
        // The page tree from the parser is written into the catalog dictionary under Pages before
        // Catalog.Load reads that dictionary.
        IPdfDictExt.Set(catDict, PdfName.Std.Pages, pageTree);
        this.Catalog.Load(catDict);
        // SaveCount starts at the highest object number in the pool, and PreviousXRefOffset starts
        // at the parsed startxref offset of the loaded file.
        this.SaveCount = this.objectPool.MaxNumber;
        this.PreviousXRefOffset = this.incrementalState.StartXrefOffset;
        // Set only after every step above succeeded; the finally block relies on it to decide
        // whether to clear.
        loaded = true;
      }
      catch (PdfException ex)
      {
        if (EldeRaDocument.ParserLog != null)
        {
          EldeRaDocument.ParserLog.AddItem(new LogEntryException((Exception) ex));
          // The operation stack is copied only when it is non-empty; otherwise Operations keeps
          // its earlier value.
          if (EldeRaDocument.ParserLog.OperationStack.Count > 0)
            ex.Operations = EldeRaDocument.ParserLog.OperationStack.ToArray();
        }
        throw ex;
      }
      catch (Exception innerException)
      {
        // The inner message is formatted into the localized text, and the original exception is
        // kept as the inner exception.
        PdfException pdfException = new PdfException(string.Format(GrapeCity.Documents.Pdf.Localization.Strings.cu, innerException.Message), innerException);
        if (EldeRaDocument.ParserLog != null)
        {
          EldeRaDocument.ParserLog.AddItem(new LogEntryException((Exception) pdfException));
          if (EldeRaDocument.ParserLog.OperationStack.Count > 0)
            pdfException.Operations = EldeRaDocument.ParserLog.OperationStack.ToArray();
        }
        throw pdfException;
      }
      finally
      {
        if (!loaded)
          this.Clear();
      }
    }

    public void Load(Stream stream, byte[] password)
    {
      DecryptionOptions decryptionOptions = new DecryptionOptions();
      decryptionOptions.BytesPassword = password;
      this.Load(stream, decryptionOptions);
    }

    /// <summary>
    /// A null password, which is the default, is passed through unchanged as StringPassword.
    /// </summary>
    public void Load(Stream stream, string password = null)
    {
      DecryptionOptions decryptionOptions = new DecryptionOptions();
      decryptionOptions.StringPassword = password;
      this.Load(stream, decryptionOptions);
    }

    /// <summary>
    /// Looks up object objID with generation 0 in the pool and returns its decoded or raw data.
    /// Returns null when the document was not loaded from a stream, when the number has no indirect
    /// entry, or when the object is not a stream.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public Stream GetStreamObjectData(int objID, bool decode = true)
    {
      if (this.incrementalState == null)
        return (Stream) null;
      IndirectObjectRef objectRef = this.objectPool.Find(new PdfObjID(objID, (ushort) 0)) as IndirectObjectRef;
      if (objectRef == null)
        return (Stream) null;
      if (!(objectRef.GetObject() is PdfStreamObjectBase streamObjectBase))
        return (Stream) null;
      if (decode)
        return streamObjectBase.GetDecodedStream();
      return streamObjectBase.GetRawStream();
    }

    /// <summary>
    /// Adds the object to the pool as a new entry and returns the id it was given. Null is rejected
    /// before the pool is touched.
    /// </summary>
    public PdfObjID RegisterPdfObject(IPdfObject ipo)
    {
      if (ipo == null)
        throw new ArgumentNullException(nameof (ipo));
      return this.objectPool.AddNew(ipo).Id;
    }

    /// <summary>
    /// Returns the stream handed to Load, as held by the parser, or null when nothing was loaded.
    /// </summary>
    public Stream LoadStream
    {
      get => this.incrementalState == null ? (Stream) null : this.incrementalState.m_Stream;
    }

    /// <summary>
    /// Builds a merge context and calls genData once, passing the context's ValidateStream as the
    /// callback. Returns whether Succeeded is still set afterwards. When objStreamProps is null,
    /// SourceResources falls back to data.mergeTarget.
    /// </summary>
    private bool ProcessPageContent(MergeDocumentsData data, PageResources objStreamProps, Action<Func<Stream, bool>> genData)
    {
      EldeRaDocument.MergeSourceContext context = new EldeRaDocument.MergeSourceContext();
      context.MergeData = data;
      context.TargetResources = objStreamProps;
      context.Owner = this;
      context.SourceResources = context.TargetResources ?? context.MergeData.mergeTarget;
      context.Succeeded = true;
      genData(new Func<Stream, bool>(context.ValidateStream));
      return context.Succeeded;
    }

    /// <summary>
    /// Visits the content streams of each page in pagesRange that has resources. Page numbers are
    /// 1-based and mapped to 0-based indexes. data.mergeTarget is set to the page's resources
    /// first. Returns false at the first failing page and leaves later pages unvisited. Pages
    /// without resources are skipped and count as success.
    /// </summary>
    private bool MergePages(
      MergeDocumentsData data,
      GrapeCity.Documents.Common.OutputRange pagesRange)
    {
      IEnumerator<int> enumerator = pagesRange.GetEnumerator(1, data.SourceDoc.Pages.Count);
      while (enumerator.MoveNext())
      {
        Page page = data.SourceDoc.Pages[enumerator.Current - 1];
        PageResources resources = page.InternalResources;
        if (resources != null)
        {
          data.mergeTarget = resources;
          if (!this.ProcessPageContent(data, resources, new Action<Func<Stream, bool>>(page.VisitContentStreams)))
            return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Records in data a mapping for a source object that stays out of the merge. It maps to itself
    /// when a document is merged into itself, otherwise to null. An object already in objectMap
    /// keeps its earlier mapping.
    /// </summary>
    private static void MapMergedObject(IPdfObject obj, MergeDocumentsData data)
    {
      if (data.objectMap.ContainsKey(obj))
        return;
      if (data.IsSameDocument())
        data.RegisterMapping(obj, obj);
      else
        data.RegisterMapping(obj, (IPdfObject) null);
    }

    /// <summary>
    /// Recursively decides which fields of the source form tree go into destFields. Children are
    /// handled first, and a parent is added whenever any descendant was added. A field without
    /// widgets is added only for a different source document. A field with widgets is added if any
    /// widget has no page (different document only), if no page subset was chosen (different
    /// document only), or if one of a widget's pages is in srcPages.
    /// </summary>
    private static void CollectCopiedFields(
      HashSet<Field> destFields,
      FieldCollection srcFields,
      HashSet<Page> srcPages,
      MergeDocumentsData data)
    {
      foreach (Field srcField in (Collection<Field>) srcFields)
      {
        // The set size is saved before recursing; if the set grows, some child was selected.
        int count = destFields.Count;
        EldeRaDocument.CollectCopiedFields(destFields, srcField.Children, srcPages, data);
        if (count < destFields.Count)
          destFields.Add(srcField);
        else if (srcField.Widgets.Count <= 0)
        {
          if (!data.IsSameDocument())
            destFields.Add(srcField);
        }
        else
        {
          bool found = false;
          foreach (WidgetAnnotation widget in srcField.Widgets)
          {
            if (widget.Pages.Count <= 0)
            {
              if (!data.IsSameDocument())
              {
                found = true;
                break;
              }
            }
            else
            {
              if (srcPages == null)
              {
                // In a same-document merge with all pages selected, this widget gives no reason to
                // copy, so the next widget is checked.
                if (data.IsSameDocument())
                  continue;
                found = true;
                break;
              }
              foreach (Page page in widget.Pages)
              {
                if (srcPages.Contains(page))
                {
                  found = true;
                  break;
                }
              }
            }
          }
          if (found)
            destFields.Add(srcField);
        }
      }
    }

    /// <summary>
    /// Walks the whole field tree and maps every field not in allCopiedFields as left out. Children
    /// are visited even when their parent was copied.
    /// </summary>
    private static void MapUnmatchedFields(
      FieldCollection srcFields,
      HashSet<Field> allCopiedFields,
      MergeDocumentsData data)
    {
      foreach (Field srcField in (Collection<Field>) srcFields)
      {
        if (!allCopiedFields.Contains(srcField))
          EldeRaDocument.MapMergedObject(srcField, data);
        EldeRaDocument.MapUnmatchedFields(srcField.Children, allCopiedFields, data);
      }
    }

    /// <summary>
    /// Both documents must have passed decryption before anything changes. Excluded source pages,
    /// annotations, fields and, when not copied, optional-content objects are mapped first. Pages
    /// are cloned next. Annotations come after that because they are attached to pages found
    /// through TryGetMappedAs.
    /// </summary>
    public void MergeWithDocument(EldeRaDocument sourceDoc, MergeDocumentOptions options = null)
    {
      EldeRaDocument.MergeState mergeState = new EldeRaDocument.MergeState();
      this.ThrowIfDecryptionFailed();
      sourceDoc.ThrowIfDecryptionFailed();
      if (options == null)
        options = new MergeDocumentOptions();
      bool sameDoc = (object) sourceDoc == (object) this;
      foreach (FontHandler fontHandler in sourceDoc.fontHandlerList)
        fontHandler.c();
      MergeDocumentsData data = new MergeDocumentsData()
      {
        Options = options,
        SourceDoc = sourceDoc,
        Doc = this
      };
      // Minimum keeps the target page count from before any insertion. It is the append position
      // and the state used in the page-label check.
      mergeState.Minimum = this.Pages.Count;
      GrapeCity.Documents.Common.OutputRange pagesRange = options.PagesRange != null ? options.PagesRange : GrapeCity.Documents.Common.OutputRange.All;
      // Index -1 means append. With 10 target pages and Index -1, insertIndex is 10 and
      // appendAtEnd is true. Index 3 inserts before the fourth page and leaves appendAtEnd false.
      int insertIndex = options.Index == -1 ? mergeState.Minimum : options.Index;
      bool appendAtEnd = insertIndex == mergeState.Minimum;
      int sourcePageCount = sourceDoc.Pages.Count;
      int selectedPageCount = pagesRange.GetPageCount(1, sourcePageCount);
      IEnumerator<int> pageEnumerator = pagesRange.GetEnumerator(1, sourcePageCount);
      HashSet<Page> srcPages = (HashSet<Page>) null;
      // srcPages stays null when every source page is selected, and later checks read null as all
      // pages. Otherwise it holds the selected pages, and the unselected pages are mapped as left
      // out.
      if (sourcePageCount != selectedPageCount)
      {
        srcPages = new HashSet<Page>();
        while (pageEnumerator.MoveNext())
        {
          Page page = sourceDoc.Pages[pageEnumerator.Current - 1];
          srcPages.Add(page);
        }
        if (sourcePageCount != selectedPageCount)
        {
          foreach (Page page in (Collection<Page>) sourceDoc.Pages)
          {
            if (!srcPages.Contains(page))
              EldeRaDocument.MapMergedObject(page, data);
          }
        }
      }
      // Only annotations of selected pages are collected, and annotations found on no selected
      // page are mapped as left out. An annotation listed on both a selected and an unselected
      // page stays in the set.
      HashSet<AnnotationBase> annotationBaseSet = new HashSet<AnnotationBase>();
      foreach (Page page in (Collection<Page>) sourceDoc.Pages)
      {
        if (srcPages == null || srcPages.Contains(page))
        {
          foreach (AnnotationBase annot in page.Annotations)
            annotationBaseSet.Add(annot);
        }
      }
      foreach (Page page in (Collection<Page>) sourceDoc.Pages)
      {
        foreach (AnnotationBase annotation in page.Annotations)
        {
          if (!annotationBaseSet.Contains(annotation))
            EldeRaDocument.MapMergedObject(annotation, data);
        }
      }
      HashSet<Field> destFields = new HashSet<Field>();
      // Without CopyFields, destFields stays empty, so the next call maps every source field as
      // left out.
      if (options.CopyFields)
        EldeRaDocument.CollectCopiedFields(destFields, sourceDoc.AcroForm.Fields, srcPages, data);
      EldeRaDocument.MapUnmatchedFields(sourceDoc.AcroForm.Fields, destFields, data);
      // When optional content is not copied, its groups, default configuration and other
      // configurations are all mapped as left out.
      if (!data.ShouldCopyOptionalContent())
      {
        OptionalContentProperties optionalContent = sourceDoc.OptionalContent;
        if (optionalContent.HasGroups)
        {
          foreach (OptionalContentGroup group in optionalContent.Groups)
            EldeRaDocument.MapMergedObject(group, data);
        }
        if (optionalContent.HasDefaultConfig)
          EldeRaDocument.MapMergedObject(optionalContent.DefaultConfig, data);
        if (optionalContent.HasConfigs)
        {
          foreach (OptionalContentConfiguration config in optionalContent.Configs)
            EldeRaDocument.MapMergedObject(config, data);
        }
      }
      // isCloneNeeded is false for a self-merge, an IsMerging call or a full page selection. Only
      // otherwise does MergePages run, and its result decides the value. For example, taking 3 of
      // 5 pages from another document with IsMerging false runs MergePages.
      data.isCloneNeeded = !(sameDoc || options.IsMerging || selectedPageCount == sourcePageCount) && this.MergePages(data, pagesRange);
      // Cloned groups and the ON, OFF, Locked and Order entries are appended to the target's
      // lists; existing target entries stay.
      if (data.ShouldCopyOptionalContent())
      {
        foreach (OptionalContentGroup group in (IEnumerable<OptionalContentGroup>) sourceDoc.OptionalContent.Groups)
          OptionalContent.Groups.Add(data.CloneObject<OptionalContentGroup>(group));
        foreach (OptionalContentGroup on in (IEnumerable<OptionalContentGroup>) sourceDoc.OptionalContent.DefaultConfig.ON)
          OptionalContent.DefaultConfig.ON.Add(data.CloneObject<OptionalContentGroup>(on));
        foreach (OptionalContentGroup off in (IEnumerable<OptionalContentGroup>) sourceDoc.OptionalContent.DefaultConfig.OFF)
          OptionalContent.DefaultConfig.OFF.Add(data.CloneObject<OptionalContentGroup>(off));
        foreach (OptionalContentGroup locked in (IEnumerable<OptionalContentGroup>) sourceDoc.OptionalContent.DefaultConfig.Locked)
          OptionalContent.DefaultConfig.Locked.Add(data.CloneObject<OptionalContentGroup>(locked));
        foreach (IPdfObject order in (IEnumerable<IPdfObject>) sourceDoc.OptionalContent.DefaultConfig.Order)
          OptionalContent.DefaultConfig.Order.Add(data.CloneObject<IPdfObject>(order));
      }
      int index = insertIndex;
      // The enumerator was already consumed while srcPages was built, so it is taken anew for the
      // insertion pass.
      pageEnumerator = pagesRange.GetEnumerator(1, sourcePageCount);
      // Pages are inserted one after another from insertIndex, keeping source order.
      // data.mergeTarget is set to each source page's resources before that page is cloned.
      while (pageEnumerator.MoveNext())
      {
        int pageIndex = pageEnumerator.Current - 1;
        Page srcPage = sourceDoc.Pages[pageIndex];
        data.mergeTarget = srcPage.InternalResources;
        Page newPage = data.CloneObject<Page>(srcPage);
        this.Pages.Insert(index, newPage);
        ++index;
      }
      // Both the catalog Dests dictionary and the name-tree destinations keep the target entry
      // when names clash. Only keys missing in the target are added from the source.
      if (!sameDoc && options.CopyNamedDestinations)
      {
        DocumentCatalog.NamedDestinations srcDests = sourceDoc.Catalog.Dests;
        DocumentCatalog.NamedDestinations destDests = this.Catalog.Dests;
        foreach (KeyValuePair<PdfName, IPdfObject> keyValuePair in srcDests.Dictionary)
        {
          if (!IPdfDictExt.ContainsKey(destDests, keyValuePair.Key))
            IPdfDictExt.Set((IPdfDict) destDests, keyValuePair.Key, data.CloneObject<IPdfObject>(keyValuePair.Value));
        }
        DestinationTree srcNames = sourceDoc.Catalog.Names.Destinations;
        DestinationTree destNames = this.Catalog.Names.Destinations;
        // BeginUpdate and EndUpdate bracket the additions to the name tree, and MarkChanged flags
        // the tree afterwards.
        destNames.ByKey.BeginUpdate();
        foreach (KeyValuePair<PdfString, IDestination> keyValuePair in (IEnumerable<KeyValuePair<PdfString, IDestination>>) srcNames.ByKey)
        {
          if (!destNames.ByKey.ContainsKey(keyValuePair.Key))
            destNames.ByKey.Add(keyValuePair.Key, (IDestination)data.CloneObject<IPdfObject>((IPdfObject)keyValuePair.Value));
        }
        destNames.ByKey.EndUpdate();
        destNames.MarkChanged();
      }
      if (!sameDoc && options.CopyDocumentLevelEmbeddedFiles)
      {
        foreach (KeyValuePair<string, FileSpecification> keyValuePair in sourceDoc.EmbeddedFiles)
        {
          // A clashing name gets a counter appended. If a and a1 already exist, the source entry a
          // is stored as a2.
          string key = keyValuePair.Key;
          int suffix = 1;
          while (this.EmbeddedFiles.ContainsKey(key))
            key = keyValuePair.Key + (suffix++).ToString();
          this.EmbeddedFiles.Add(key, data.CloneObject<FileSpecification>(keyValuePair.Value));
        }
      }
      // Only top-level source fields are checked against destFields here. A clone that is null, or
      // that is the source field itself as a self-merge mapping gives, is not added again. Other
      // clones get a unique name in the target form before being added.
      int fieldCount = sourceDoc.AcroForm.Fields.Count;
      for (int fieldIndex = 0; fieldIndex < fieldCount; ++fieldIndex)
      {
        Field field = sourceDoc.AcroForm.Fields[fieldIndex];
        if (destFields.Contains(field))
        {
          Field newField = data.CloneObject<Field>(field);
          if (newField != null && newField != field)
          {
            data.EnsureUniqueFieldName(newField, this.AcroForm.Fields);
            this.AcroForm.Fields.Add(newField);
          }
        }
      }
      // Each cloned annotation is added to every target page mapped from a source page it lists.
      // Source pages with no mapped target page are skipped.
      foreach (AnnotationBase srcAnnot in annotationBaseSet)
      {
        AnnotationBase annotationBase = data.CloneObject<AnnotationBase>(srcAnnot);
        if (annotationBase != null)
        {
          foreach (Page srcPage in srcAnnot.Pages)
          {
            Page destPage;
            if (data.TryGetMappedAs<Page>(srcPage, out destPage))
              destPage.Annotations.Add(annotationBase);
          }
        }
      }
      // Any OutlineMergeMode other than DoNotMerge appends the cloned top-level outline nodes.
      // They go to DestinationOutlines when given, else to this document's outlines.
      if (!sameDoc && options.OutlineMergeMode != OutlineMergeMode.DoNotMerge)
      {
        OutlineNodeCollection destOutlines = options.DestinationOutlines != null ? options.DestinationOutlines : this.Outlines;
        foreach (OutlineNode outlineNode in (Collection<OutlineNode>) sourceDoc.Outlines)
        {
          OutlineNode newNode = data.CloneObject<OutlineNode>(outlineNode);
          if (newNode != null)
            destOutlines.Add(newNode);
        }
      }
      // Role-map and class-map entries are added only for names missing in the target, and
      // class-map entries with null values are skipped. Each cloned top-level structure item has
      // its IDs registered in the target IDTree before it is added.
      if (!sameDoc && options.MergeStructTree)
      {
        StructTreeRoot srcStructTree = sourceDoc.StructTreeRoot;
        StructTreeRoot destStructTree = this.StructTreeRoot;
        if (srcStructTree.HasRoleMap)
        {
          IDictionary<PdfName, IPdfObject> srcRoleMap = srcStructTree.GetRoleMap().PdfDict.Dict;
          IDictionary<PdfName, IPdfObject> destRoleMap = destStructTree.GetRoleMap().PdfDict.Dict;
          foreach (KeyValuePair<PdfName, IPdfObject> keyValuePair in srcRoleMap)
          {
            if (!destRoleMap.ContainsKey(keyValuePair.Key))
              destRoleMap.Add(keyValuePair.Key, keyValuePair.Value.CloneForMerge(data));
          }
        }
        if (srcStructTree.HasClassMap)
        {
          IDictionary<PdfName, IPdfObject> srcClassMap = srcStructTree.GetClassMap().PdfDict.Dict;
          IDictionary<PdfName, IPdfObject> destClassMap = destStructTree.GetClassMap().PdfDict.Dict;
          foreach (KeyValuePair<PdfName, IPdfObject> keyValuePair in srcClassMap)
          {
            if (keyValuePair.Value != null && !destClassMap.ContainsKey(keyValuePair.Key))
              destClassMap.Add(keyValuePair.Key, keyValuePair.Value.CloneForMerge(data));
          }
        }
        StructTreeItemCollection destinationStructTreeItems = options.DestinationStructTreeItems != null ? options.DestinationStructTreeItems : destStructTree.Items;
        StructIdTree idTree = destStructTree.IDTree;
        foreach (StructTreeItem srcItem in srcStructTree.Items)
        {
          StructTreeItem newItem = data.CloneObject<StructTreeItem>(srcItem);
          if (newItem != null)
          {
            idTree.AddIds(newItem);
            destinationStructTreeItems.Add(newItem);
          }
        }
      }
      // Associated files are not cloned here. Only those already mapped by earlier clones are
      // added.
      if (!sameDoc && options.CopyAssociatedFiles)
      {
        foreach (FileSpecification attachedFile in sourceDoc.Catalog.AssociatedFiles)
        {
          FileSpecification fileSpecification;
          if (data.TryGetMappedAs<FileSpecification>(attachedFile, out fileSpecification))
            this.AssociatedFiles.Add(fileSpecification);
        }
      }
      // Page labels are copied only when the whole source is appended at the end and no target
      // label range key passes mergeState.IsAtLeast. That state holds the pre-merge page count in
      // Minimum.
      if (!sameDoc && sourceDoc.PageLabelingRanges.Count > 0 && (pagesRange.Type == GrapeCity.Documents.Common.OutputRangeType.All && appendAtEnd && CollectionUtil.IndexOfFirst<int>((IEnumerable<int>) this.PageLabelingRanges.Keys, new Func<int, bool>(mergeState.IsAtLeast)) < 0))
      {
        foreach (KeyValuePair<int, PageLabelingRange> pageLabelingRange in sourceDoc.PageLabelingRanges)
        {
          PageLabelingRange newRange = data.CloneObject<PageLabelingRange>(pageLabelingRange.Value);
          // Source label ranges are shifted by the insertion point. With 10 target pages, a source
          // range keyed 0 becomes key 10; its first number (St) stays as it is.
          this.Catalog.PageLabels.RangeMap.Add(pageLabelingRange.Key + insertIndex, newRange);
        }
      }
      // Article threads are cloned in source order; a null clone is not added.
      if (!sameDoc && options.CopyArticleThreads && sourceDoc.ArticleThreads.Count > 0)
      {
        foreach (ArticleThread articleThread in (IEnumerable<ArticleThread>) sourceDoc.ArticleThreads)
        {
          ArticleThread newThread = data.CloneObject<ArticleThread>(articleThread);
          if (newThread != null)
            this.ArticleThreads.Add(newThread);
        }
      }
      // Duplicate image removal runs last, and only when RemoveDuplicateImages is set.
      if (!options.RemoveDuplicateImages)
        return;
      this.RemoveDuplicateImages();
    }

    /// <summary>
    /// Compares the glyph maps of two renderers from the lhs side. A shared key whose CharIndex or
    /// Unicode differs returns Tertiary at once. Otherwise Secondary means every lhs key is in rhs,
    /// which also holds when lhs has no glyphs; Unspecified means none is; Primary means some are.
    /// Example: lhs {1,2} and rhs {2,3} with matching glyph 2 gives Primary.
    /// </summary>
    private EldeRaDocument.FontRelation CompareFontCoverage(
      Font.FontRenderer lhs,
      Font.FontRenderer rhs)
    {
      bool allFound = true;
      bool noneFound = true;
      foreach (KeyValuePair<uint, Font.GlyphInfo2> keyValuePair in lhs.Glyphs)
      {
        Font.GlyphInfo2 lhsGlyph = keyValuePair.Value;
        Font.GlyphInfo2 rhsGlyph;
        if (rhs.Glyphs.TryGetValue(keyValuePair.Key, out rhsGlyph))
        {
          noneFound = false;
          if (lhsGlyph.CharIndex != rhsGlyph.CharIndex || lhsGlyph.Unicode != rhsGlyph.Unicode)
            return EldeRaDocument.FontRelation.Tertiary;
        }
        else
          allFound = false;
      }
      if (allFound)
        return EldeRaDocument.FontRelation.Secondary;
      if (noneFound)
        return EldeRaDocument.FontRelation.Unspecified;
      return EldeRaDocument.FontRelation.Primary;
    }

    /// <summary>
    /// Runs the comparison both ways and records the result on both subsets. A mismatch on either
    /// side makes them Conflicts, and Secondary both ways makes them Same. Secondary one way makes
    /// the covered subset ContainedIn the other, which Contains it. Primary on either side makes
    /// them Intersects. Disjoint subsets, Unspecified both ways, get no relation.
    /// </summary>
    private void RelateFontSubsets(
      FontsUsageStats.FontSubsetInfo lhs,
      FontsUsageStats.FontSubsetInfo rhs)
    {
      Font.FontRenderer lhsRenderer = lhs.Font.Renderer;
      Font.FontRenderer rhsRenderer = rhs.Font.Renderer;
      EldeRaDocument.FontRelation relation1 = this.CompareFontCoverage(lhsRenderer, rhsRenderer);
      EldeRaDocument.FontRelation relation2 = this.CompareFontCoverage(rhsRenderer, lhsRenderer);
      if (relation1 == EldeRaDocument.FontRelation.Tertiary || relation2 == EldeRaDocument.FontRelation.Tertiary)
      {
        lhs.Conflicts.Add(rhs);
        rhs.Conflicts.Add(lhs);
      }
      else if (relation1 == EldeRaDocument.FontRelation.Secondary && relation2 == EldeRaDocument.FontRelation.Secondary)
      {
        lhs.Same.Add(rhs);
        rhs.Same.Add(lhs);
      }
      else if (relation1 == EldeRaDocument.FontRelation.Secondary)
      {
        lhs.ContainedIn.Add(rhs);
        rhs.Contains.Add(lhs);
      }
      else if (relation2 == EldeRaDocument.FontRelation.Secondary)
      {
        rhs.ContainedIn.Add(lhs);
        lhs.Contains.Add(rhs);
      }
      else
      {
        if (relation1 != EldeRaDocument.FontRelation.Primary && relation2 != EldeRaDocument.FontRelation.Primary)
          return;
        lhs.Intersects.Add(rhs);
        rhs.Intersects.Add(lhs);
      }
    }

    /// <summary>
    /// Reads the Length entry declared in the stream dictionary, not the bytes actually stored.
    /// Returns 0 for non-streams or when Length is missing.
    /// </summary>
    private int GetStreamLength(object strObj)
    {
      return strObj is PdfStreamObjectBase pdfStreamObjectBase ? IPdfDictExt.GetInt((IPdfDict) pdfStreamObjectBase, PdfName.Std.Length, 0) : 0;
    }

    /// <summary>
    /// Searches all groups in order for the entry holding this exact image instance, compared by
    /// reference. Returns null when the image has not been seen yet.
    /// </summary>
    private EldeRaDocument.ImageActions FindImageUsage(
      List<EldeRaDocument.ImageDuplicateGroup> gr,
      PdfImageBase im)
    {
      foreach (EldeRaDocument.ImageDuplicateGroup group in gr)
      {
        foreach (EldeRaDocument.ImageActions usage in group.entries)
        {
          if (usage.Image == im)
            return usage;
        }
      }
      return (EldeRaDocument.ImageActions) null;
    }

    /// <summary>
    /// Returns the first group whose first entry's image has the same samples as im. Only
    /// entries[0] is compared; AddImageUsage never creates a group without adding an entry to it at
    /// once.
    /// </summary>
    private EldeRaDocument.ImageDuplicateGroup FindImageGroup(
      List<EldeRaDocument.ImageDuplicateGroup> gr,
      PdfImageBase im)
    {
      foreach (EldeRaDocument.ImageDuplicateGroup group in gr)
      {
        if (im.SameSamples(group.entries[0].Image))
          return group;
      }
      return (EldeRaDocument.ImageDuplicateGroup) null;
    }

    /// <summary>
    /// Records one action for the image, built by calling t exactly once. A known instance gets the
    /// action appended. A new instance becomes its own entry, in the group with matching samples or
    /// in a new group. Two distinct image objects with equal samples end up as two entries of one
    /// group.
    /// </summary>
    private void AddImageUsage(List<EldeRaDocument.ImageDuplicateGroup> gr, PdfImageBase im, Func<EldeRaDocument.ImageApplier> t)
    {
      EldeRaDocument.ImageActions usage = this.FindImageUsage(gr, im);
      if (usage != null)
      {
        usage.Actions.Add(t());
      }
      else
      {
        EldeRaDocument.ImageDuplicateGroup group = this.FindImageGroup(gr, im);
        if (group == null)
        {
          group = new EldeRaDocument.ImageDuplicateGroup();
          gr.Add(group);
        }
        usage = new EldeRaDocument.ImageActions(im);
        group.entries.Add(usage);
        usage.Actions.Add(t());
      }
    }

    /// <summary>
    /// Walks actions in this order: the catalog open action if present, the named document actions
    /// WC, WS, DS, WP and DP, then each page, then each top-level field. A false result from any
    /// step stops the walk, and later parts are not visited.
    /// </summary>
    private void ScanDocumentActions(EldeRaDocument.ActionVisitor visitor)
    {
      EldeRaDocument.ActionRewriter rewriter = new EldeRaDocument.ActionRewriter();
      rewriter.ActionVisitor = visitor;
      rewriter.Document = this;
      if (this.Catalog.HasOpenAction() && !rewriter.Visit((object) this.Catalog.OpenAction as ActionBase, new Action<ActionBase>(rewriter.SetCurrentAction)) || !rewriter.RewriteNamedAction(PdfName.Std.WC) || !rewriter.RewriteNamedAction(PdfName.Std.WS) || !rewriter.RewriteNamedAction(PdfName.Std.DS) || !rewriter.RewriteNamedAction(PdfName.Std.WP) || !rewriter.RewriteNamedAction(PdfName.Std.DP))
        return;
      foreach (Page page in (Collection<Page>) this.Pages)
      {
        if (!page.VisitActions(new Func<ActionBase, Action<ActionBase>, bool>(rewriter.Visit)))
          return;
      }
      foreach (Field field in (Collection<Field>) this.AcroForm.Fields)
      {
        if (!field.VisitActions(new Func<ActionBase, Action<ActionBase>, bool>(rewriter.Visit)))
          break;
      }
    }

    /// <summary>
    /// Runs the action walk with an ActionTypeScanner. Its RemoveExcluded method is the visitor,
    /// and its ExcludedTypes is the given set.
    /// </summary>
    private void ScanActionTypes(HashSet<Type> types)
    {
      EldeRaDocument.ActionTypeScanner scanner = new EldeRaDocument.ActionTypeScanner();
      scanner.ExcludedTypes = types;
      this.ScanDocumentActions(new EldeRaDocument.ActionVisitor(scanner.RemoveExcluded));
    }

    /// <summary>
    /// Calls RemoveEmbeddedData on each font that GetFonts returns, passing this document.
    /// </summary>
    public void RemoveEmbeddedFonts()
    {
      foreach (Font font in this.GetFonts())
        font.RemoveEmbeddedData(this);
    }

    /// <summary>
    /// PagesSize sums the declared Length of each distinct page content stream, so a stream shared
    /// by several pages counts once. Each page's resources go to CollectResources with the shared
    /// snapshot passed by reference. For a loaded document, every pool slot from 0 through
    /// MaxNumber is scanned: raw stream sizes are added to StreamsSize, and dictionaries are
    /// counted by their Type name.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public EldeRaDocument.DocumentStats GetDocumentStats()
    {
      EldeRaDocument.DocumentStateSnapshot snapshot;
      snapshot.document = this;
      snapshot.referencedObjects = new HashSet<ContentStreamSet>();
      snapshot.xObjects = new HashSet<IXObject>();
      HashSet<ContentStream> contentStreamSet = new HashSet<ContentStream>();
      snapshot.stats = new EldeRaDocument.DocumentStats();
      for (int index = 0; index < this.Pages.Count; ++index)
      {
        Page page = this.Pages[index];
        foreach (ContentStream contentStream in page.ContentStreams)
        {
          if (!contentStreamSet.Contains(contentStream))
          {
            contentStreamSet.Add(contentStream);
            snapshot.stats.PagesSize += this.GetStreamLength(contentStream.PdfObject);
          }
        }
        PageResources resources = page.InternalResources;
        if (resources != null)
          this.CollectResources(resources, ref snapshot);
      }
      if (this.incrementalState != null)
      {
        for (int index = 0; index <= this.objectPool.MaxNumber; ++index)
        {
          if (this.objectPool.GetSlot(index) is IndirectObjectRef objectRef)
          {
            IPdfObject obj = objectRef.GetObject();
            if (obj is PdfStreamObjectBase globals)
            {
              // This size is measured from the raw stream rather than read from Length, and the
              // stream is disposed right after.
              using (Stream stream = globals.GetRawStream())
                snapshot.stats.StreamsSize += (int) stream.Length;
            }
            if (obj is IPdfDict pdfDict)
            {
              string key;
              if (!pdfDict.TryGetName(PdfName.Std.Type, out key))
                key = "Without Type";
              int count;
              if (!snapshot.stats.ObjectTypes.TryGetValue(key, out count))
                count = 0;
              // The first dictionary of a type stores 1, and each further dictionary of that type
              // adds 1.
              snapshot.stats.ObjectTypes[key] = count + 1;
            }
          }
        }
      }
      return snapshot.stats;
    }

    /// <summary>
    /// Same as calling OptimizeFonts with null options.
    /// </summary>
    public EldeRaDocument.FontsUsageStats OptimizeFonts() => this.OptimizeFonts((OptimizeFontsOptions) null);
  }
}
