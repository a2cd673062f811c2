/*
 * Holds a document's pages as an ordered collection, keeps each page's Owner pointing at this
 * collection, and marks the collection dirty on every change. The overridden Collection hooks let
 * a page belong to only one collection at a time. In streaming mode they allow only appends:
 * clearing, removing, replacing or inserting before the end throws, and appending first writes the
 * current last page to the document's stream writer. ClonePage copies a page inside the same
 * document through MergeDocumentsData, optionally with its fields and annotations. The Add and
 * Insert helpers create pages from the document defaults, a size or a paper kind.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Text;
using System;
using System.Collections.ObjectModel;
using System.Drawing;

#nullable enable

namespace GrapeCity.Documents.Pdf
{
  public class PageCollection : Collection<Page>
  {
    #region ctor

    /// <summary>
    /// Source of the owning document; Doc reads it on every access.
    /// </summary>
    readonly PageTreeNode _pageTree;

	  internal PageCollection(PageTreeNode pageTree) => _pageTree = pageTree;

    #endregion

    #region object model
    internal const int DirtyBit = 1;
    internal const int ContentBit = 1;
    int _flags;
    internal bool IsDirty
    {
      get => _flags.GetFlag(DirtyBit);
      set => _flags.SetFlag(DirtyBit, value);
    }


    /// <summary>
    /// Used by the mutating hooks to reject changes that streaming mode does not allow.
    /// </summary>
    internal void ThrowReadOnly()
    {
      throw new InvalidOperationException(Strings.PageCollectionDocTypeNotSupported);
    }

    protected override void ClearItems()
    {
      if (Doc.Handle == DocumentMode.Streaming)
        ThrowReadOnly();

      // Each page is detached with OnRemove and has its Owner cleared before the list is emptied,
      // so the check in InsertItem will accept it in a collection again.
      foreach (var item in this)
      {
        item.OnRemove();
        item.Owner = null;
      }
      base.ClearItems();
      IsDirty = true;
    }

    protected override void InsertItem(int index, Page item)
    {
      // A page still owned by a collection is rejected, so it must be removed from there first.
      if (item.Owner != null)
        throw new ArgumentException(string.Format(Strings.GcCollectionItemBelongsToAnotherCollection, typeof(Page).Name));

      if (Doc.Handle == DocumentMode.Streaming)
      {
        // Only appends pass in streaming mode. With 3 pages, an insert at index 3 is allowed and
        // an insert at index 1 throws.
        if (index != Count)
          ThrowReadOnly();

        // The current last page is written out before it stops being last.
        Last?.StorePage(Doc.streamWriter);
      }

      item.Owner = this;
      base.InsertItem(index, item);
      IsDirty = true;
    }

    protected override void RemoveItem(int index)
    {
      if (Doc.Handle == DocumentMode.Streaming)
        ThrowReadOnly();

      // The leaving page is detached and released before the base removal.
      this[index].OnRemove();
      this[index].Owner = null;
      base.RemoveItem(index);
      IsDirty = true;
    }

    protected override void SetItem(int index, Page item)
    {
      if (item == null)
        throw new ArgumentNullException(nameof(item));

      if (Doc.Handle == DocumentMode.Streaming)
        ThrowReadOnly();

      // The replaced page is detached and released, then the new page takes its slot and its
      // ownership.
      this[index].OnRemove();
      this[index].Owner = null;
      item.Owner = this;
      base.SetItem(index, item);
      IsDirty = true;
    }

    /// <summary>
    /// Walks the field tree recursively and registers every field for which Field.PageContains(f,
    /// p) is false with a null mapping in dt, before any field is cloned.
    /// </summary>
    static void CloneField(AcroForms.FieldCollection fields, Page p, MergeDocumentsData dt)
    {
      foreach (var f in fields)
      {
        if (!Field.PageContains(f, p))
          dt.RegisterMapping(f, null);
        CloneField(f.Children, p, dt);
      }
    }

    #endregion
    #region API
    public void ClonePage(int sourceIndex, int destinationIndex, 
      bool cloneAnnotations=true, bool cloneFields=true)
    {
      EldeRaDocument d = Doc;
      Page sourcePage = this[sourceIndex];

      foreach (var fh in d.FontHandlers)
        fh.ResetSubset();

      MergeDocumentsData dt = new MergeDocumentsData
      {
        Options = new MergeDocumentOptions(),
        SourceDoc = d,
        Doc = d,
        isCloneNeeded = false
      };
      dt.mergeTarget = sourcePage.InternalResources;
      Page page = dt.CloneObject(sourcePage);

      if (cloneFields)
      {
        // Clone fields referenced by this page.
        int fieldCount = d.AcroForm.Fields.Count;
        CloneField(d.AcroForm.Fields, sourcePage, dt);
        for (int fieldIndex = 0; fieldIndex < fieldCount; ++fieldIndex)
        {
          Field field = d.AcroForm.Fields[fieldIndex];
          Field? clonedField = dt.CloneObject(field);
          // A null result, or the original field returned unchanged, means nothing new was made. A
          // real copy gets a unique name before it joins the form's fields.
          if (clonedField != null && !ReferenceEquals(clonedField, field))
          {
            dt.EnsureUniqueFieldName(clonedField, d.AcroForm.Fields);
            d.AcroForm.Fields.Add(clonedField);
          }
        }
      }

      // Only clone widgets if we're cloning fields.
      if (cloneAnnotations || cloneFields)
      {
        // Clone annots referenced by this page.
        foreach (var item in sourcePage.Annotations)
        {
          // When only fields are cloned, every annotation that is not a widget is skipped.
          if (!cloneAnnotations && !(item is GrapeCity.Documents.Pdf.Annotations.WidgetAnnotation))
            continue;

          AnnotationBase? clonedAnnot = dt.CloneObject(item);
          if (clonedAnnot == null)
            continue;
          
          page.Annotations.Add(clonedAnnot);
        }
      }

      // base.Insert still goes through the overridden InsertItem, so the cloned page gets its
      // Owner, the collection is marked dirty, and the streaming rule applies.
      base.Insert(destinationIndex, page);
    }

    public void Swap(int index1, int index2)
    {
      Page t = this[index1];
      // Writing through base.SetItem skips the detach, ownership and streaming steps of SetItem,
      // so both pages stay owned by this collection.
      base.SetItem(index1, this[index2]);
      base.SetItem(index2, t);
      IsDirty = true;
    }

    public void Move(int curIndex, int newIndex)
    {
      // The page is inserted into the list after removal, so it is one item shorter. With pages
      // A,B,C,D, Move(0,2) removes A, leaving B,C,D, and inserts it at 2, giving B,C,A,D.
      if (curIndex == newIndex)
        return;

      var page = this[curIndex];
      RemoveAt(curIndex);
      Insert(newIndex, page);
    }

    public Page Add()
    {
      // Uses the document's default page size, paper kind and orientation.
      var page = Page.Create(Doc.PageSize, Doc.PaperKind, Doc.Landscape);
      Add(page);
      return page;
    }

    public Page Add(SizeF pageSize)
    {
      var page = Page.Create(pageSize);
      Add(page);
      return page;
    }

    public Page Add(PaperKind paperKind)
    {
      var page = Page.Create(paperKind);
      Add(page);
      return page;
    }

    public Page Insert(int index)
    {
      var page = Page.Create(Doc.PageSize, Doc.PaperKind, Doc.Landscape);
      Insert(index, page);
      return page;
    }

    public Page Insert(int index, SizeF pageSize)
    {
      var page = Page.Create(pageSize);
      Insert(index, page);
      return page;
    }

    public Page Insert(int index, PaperKind paperKind)
    {
      var page = Page.Create(paperKind);
      Insert(index, page);
      return page;
    }

    /// <summary>
    /// Returns the document associated with this collection.
    /// </summary>
    public EldeRaDocument Doc => _pageTree.Document;

    /// <summary>
    /// Page with the greatest index.
    /// </summary>
    public Page? Last => Count > 0 ? this[Count - 1] : null;

      #endregion
  }
}
