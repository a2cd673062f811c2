/*
 * Wraps the root of a PDF logical structure tree: the top-level items bound to the K entry, the ID
 * tree, the parent tree and the optional RoleMap and ClassMap dictionaries. A new instance starts
 * from the empty dictionary built by Reset. Load replaces that dictionary with a parsed one,
 * builds the items from K, loads the ID tree, and walks the parent tree to give structure elements
 * the marked-content links they lack. _ParentTreeCDict keeps the parent tree as last parsed or
 * saved, and SaveParentTree compares a freshly computed tree against it to decide whether the
 * stored ParentTree entry changed. VisitAssociatedFiles walks structure elements recursively to
 * reach their associated files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf.Structure
{
    using Wrappers;
    using Wrappers.Implementation;
    using GrapeCity.Documents.Pdf.Spec;
    using System.ComponentModel;

    /// <summary>
    /// Provides access to the structure tree root object of the PDF document's logical structure hierarchy.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class StructTreeRoot : PdfDictWrapper, IStructTreeHost, IPdfObject
    {
        readonly DocumentCatalog _Doc;
        /// <summary>
        /// Top-level structure items; this collection is the value written under K, and _Children
        /// is a view built over the same collection.
        /// </summary>
        readonly StructTreeItemCollection _Items;
        readonly StructElementCollection _Children;
        /// <summary>
        /// ID tree written under IDTree by Reset; Load replaces it with the tree loaded from the
        /// document.
        /// </summary>
        StructIdTree _IDTree;
        /// <summary>
        /// Parent tree as last parsed or saved, which SaveParentTree compares against; null means
        /// no tree is known.
        /// </summary>
        StructParentTree _ParentTreeCDict;

        /// <summary>
        /// The base receives no object, and Reset immediately builds the empty root dictionary, so
        /// m_PdfObject is set once construction ends.
        /// </summary>
        internal StructTreeRoot(DocumentCatalog a) : base(null)
        {
            _Doc = a;
            _Items = new StructTreeItemCollection() { Host = this };
            _Children = new StructElementCollection(_Items);
            Reset();
        }

        /// <summary>
        /// Passes objID to EnsureDefaultPage of each top-level item.
        /// </summary>
        internal void ApplyToItems(int objID)
        {
            foreach (var item in _Items)
            {
                item.EnsureDefaultPage(objID);
            }
        }

        /// <summary>
        /// Handles one Nums value. When the value is an array, the position i of each entry is
        /// taken as an MCID, and the referenced structure element gets an McidContentItemLink(i)
        /// unless it already has a link for i, either by MCR or as page content for pageObjID. For
        /// example, the pair 5 [r0 r1] links r0's element to MCID 0 and r1's element to MCID 1.
        /// Values that are not arrays, and entries that are not references to parsed
        /// StructElements, are ignored.
        /// </summary>
        void setMCR(int pageObjID, IPdfArray parentTreeElement, int index)
        {
            if (parentTreeElement.TryGet(index, out IPdfObject o))
            {
                if (o is IPdfArray seTree)
                {
                    for (int j = seTree.Count(), i = 0; i < j; i++)
                    {
                        if (seTree.TryGet(i, out IPdfRef seRef))
                        {
                            if (Doc.GetParsedObject(seRef.Ref.ObjID) is StructElement sElement)
                            {
                                if (sElement.HasItems == false || (sElement.Items.GetMCR(i) == null && sElement.Items.GetPageContentByObjID(pageObjID, i) == null))
                                {
                                    // A link needs a page, so an element without DefaultPage first
                                    // borrows one: the nearest ancestor's DefaultPage, or failing
                                    // that, the first one found going down through each level's
                                    // first StructElement child.
                                    if (sElement.DefaultPage == null)
                                    {
                                        Page pg = null;
                                        StructElement parent = sElement;
                                        for (; parent != null && parent.DefaultPage == null; parent = parent.Parent)
                                        {
                                        }

                                        if (parent != null && parent.DefaultPage != null)
                                        {
                                            pg = parent.DefaultPage;
                                        }
                                        else
                                        {
                                            for (StructElement par = sElement; par != null; par = par.HasItems ? par.Items.FirstOrDefault(item => item is StructElement) as StructElement : null)
                                            {
                                                pg = par.DefaultPage;
                                                if (pg != null)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        sElement.DefaultPage = pg;
                                    }

                                    // When no page was found anywhere, no link is added.
                                    if (sElement.DefaultPage != null)
                                    {
                                        sElement.Items.Add(new McidContentItemLink(i));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recursive walk of a number tree: nodes with Kids are followed through each child that
        /// resolves to a dictionary, and only nodes without Kids have their Nums read. Nums is read
        /// in key/value pairs; a pair whose key is not an integer, or a final key with no value, is
        /// skipped.
        /// </summary>
        void scanParentTree(IPdfDict parentTree)
        {
            if (parentTree.TryGetArray(PdfName.Std.Kids, out IPdfRef[] kids))
            {
                foreach (var kid in kids)
                {
                    if (kid.TryResolve(out IPdfDict kidDict))
                    {
                        scanParentTree(kidDict);
                    }
                }
            }
            else if (parentTree.TryGet(PdfName.Std.Nums, out IPdfArray numsArr))
            {
                var cnt = numsArr.Count();
                for (var i = 0; i < cnt; i += 2)
                {
                    if (numsArr.TryGetInt(i, out var pageObjID) && i + 1 < cnt)
                    {
                        setMCR(pageObjID, numsArr, i + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the pdf structure tree.
        /// </summary>
        internal void Load(IPdfDict dict)
        {
            EldeRaDocument.ParserLog?.BeginParseValue(GetType(), dict);

            _IDTree = null;
            m_PdfObject = dict;

            // Items from K are added only if they have no owner yet and are not already in the
            // collection, so an element referenced twice is added once; BeginUpdate and EndUpdate
            // bracket the batch.
            if (m_PdfObject.TryGetArray(PdfName.Std.K, out IPdfObject[] k, true))
            {
                _Items.BeginUpdate();
                foreach (var item in k)
                {
                    var structItem = PdfObjectHelper.GetDirectObject<StructTreeItem, IPdfObject>(Doc, item, StructTreeItemCollection.NewStructTreeItem);
                    if (structItem != null && structItem.Owner == null
                        && !_Items.Contains(structItem))
                    {
                        _Items.Add(structItem);
                        structItem.UpdateParentChild();
                    }
                }
                _Items.EndUpdate();
            }

            // K is rebound to the live _Items collection, so it reflects later edits to Items.
            m_PdfObject.SetSilent(PdfName.Std.K, _Items);

            // PreLoad receives the items built above, so the ID tree is loaded only after K.
            _IDTree = StructIdTree.Load(Doc,
                m_PdfObject, PdfName.Std.IDTree);
            _IDTree.PreLoad(_Items);

            // setMCR only links elements that the document already holds as parsed objects, so
            // this scan follows the loading of K.
            if (m_PdfObject.TryGet(PdfName.Std.ParentTree, out IPdfDict parentTree))
            {
                scanParentTree(parentTree);
            }

            // Snapshot of the parent tree as computed from the loaded items, kept for comparison
            // in SaveParentTree.
            _ParentTreeCDict = StructParentTree.Parse(_Items);

            Doc.AddParsedObject(dict, this);

            IsInitialized = true;

            EldeRaDocument.ParserLog?.EndOperation();
        }

        private protected override PdfWrapperBase CreateForMerge(MergeDocumentsData data)
        {
            throw new InvalidOperationException();
        }

        private protected override void MergeInto(PdfWrapperBase w, MergeDocumentsData data)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The root is empty when there are no items and no other entry carries content. Type, K,
        /// ParentTree and IDTree are ignored; ClassMap and RoleMap count as empty only when they
        /// are dictionaries with no entries; any other key is ignored. For example, a RoleMap
        /// holding one mapping makes the root non-empty.
        /// </summary>
        internal override bool Empty
        {
            get
            {
                if(_Items.Count > 0)
                {
                    return false;
                }

                foreach (var kv in m_PdfObject.Dict)
                {
                    if (kv.Key == PdfName.Std.Type
                     || kv.Key == PdfName.Std.K
                     || kv.Key == PdfName.Std.ParentTree
                     || kv.Key == PdfName.Std.IDTree)
                    {
                        continue;
                    }
                    else if (kv.Key == PdfName.Std.ClassMap)
                    {
                        if (kv.Value is IPdfDict dict && dict.Count() <= 0)
                            continue;
                        return false;
                    }
                    else if (kv.Key == PdfName.Std.RoleMap)
                    {
                        if (!(kv.Value is IPdfDict dict) || dict.Count() > 0)
                            return false;
                        continue;
                    }
                }
                return true;
            }
        }

        #region internal
        /// <summary>
        /// Saves every item's tag, then rebuilds the parent tree from the items. modified is true
        /// when exactly one of the old and new trees is empty, or when both are non-empty and their
        /// contents differ; e.g. an old null tree with 3 new entries gives true ^ false = true. An
        /// empty new tree passes null for ParentTree; otherwise the new data carries modified as
        /// HasRemoveAction. The new tree then becomes the snapshot.
        /// </summary>
        internal void SaveParentTree()
        {
            foreach (var item in _Items)
            {
                item.SaveTag();
            }

            var pArr = StructParentTree.Parse(_Items);
            bool removeUnusedValue = pArr.Count <= 0;
            bool modified = (_ParentTreeCDict == null || !(_ParentTreeCDict.Count > 0)) ^ removeUnusedValue; //one is modified
            if (!modified && !removeUnusedValue)
                modified = !pArr.ContentEquals(_ParentTreeCDict);
            var d = removeUnusedValue ? null
                : ParentTreeData.Create(Doc, pArr);
            if (d != null)
                d.HasRemoveAction = modified;
            ObjectSetter<int, ParentTreeValue>.Set(m_PdfObject, PdfName.Std.ParentTree, d);
            _ParentTreeCDict = pArr;
        }

        /// <summary>
        /// Rebuilds an empty root dictionary with Type StructTreeRoot, an emptied K and a new ID
        /// tree, drops the parent tree snapshot and marks the wrapper uninitialized. Items are
        /// cleared in place, so _Children stays bound to the same collection.
        /// </summary>
        internal void Reset()
        {
            _ParentTreeCDict = null;

            m_PdfObject = new PdfDictObject();
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.StructTreeRoot);
            _Items.Clear();
            m_PdfObject.Set(PdfName.Std.K, _Items);
            _IDTree = new StructIdTree();
            m_PdfObject.Set(PdfName.Std.IDTree, _IDTree);

            IsInitialized = false;
        }

        /// <summary>
        /// Depth-first walk over StructElements. Each AssociatedFiles object is passed to a only
        /// the first time u sees it, and the first false returned by a stops the whole walk, which
        /// then returns false. Children are visited even when the element's files were already
        /// seen, and items that are not StructElements are skipped.
        /// </summary>
        internal bool VisitAssociatedFiles(StructTreeItemCollection items, Func<AssociatedFiles, bool> a, HashSet<AssociatedFiles> u)
        {
            foreach (var item in items)
            {
                if (item is StructElement se)
                {
                    if (se.HasAssociatedFiles)
                    {
                        var af = se.AssociatedFiles;
                        if (u.Add(af)
                            && a(af) == false)
                        {
                            return false;
                        }
                    }

                    if (se.HasChildren)
                    {
                        if (!VisitAssociatedFiles(se.Items, a, u))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }


        internal bool ForEachAssociatedFile(Func<AssociatedFiles, bool> a, HashSet<AssociatedFiles> u)
        {
            return VisitAssociatedFiles(_Items, a, u);
        }
        #endregion

        #region PdfWrapper

        /// <summary>
        /// Gets the PdfDocument object that owns this structure tree.
        /// </summary>
        public EldeRaDocument Doc => _Doc.Doc;
        #endregion

        #region RoleMap
        /// <summary>
        /// Checks only for the key, so unlike GetRoleMap it cannot add a RoleMap entry.
        /// </summary>
        internal bool HasRoleMap => m_PdfObject.ContainsKey(PdfName.Std.RoleMap);

        /// <summary>
        /// Wraps the RoleMap entry, supplying the factory for a new empty dictionary for
        /// GetOrCreate to use when no entry is found.
        /// </summary>
        internal RoleMapDict GetRoleMap() => PdfObjectHelper.GetOrCreate<RoleMapDict, IPdfDict>(m_PdfObject, PdfName.Std.RoleMap, Doc, () => new RoleMapDict(new PdfDict()), RoleMapDict.Load);

        /// <summary>
        /// Gets a dictionary in which each key is a role name in the logical structure tree, and the corresponding value is another role name apporrpiate to the current document.
        /// </summary>
        public IDictionary<string, string> RoleMap => GetRoleMap();
        #endregion

        #region Items
        /// <summary>
        /// Gets items of the structure tree.
        /// </summary>
        public StructTreeItemCollection Items => _Items;

        /// <summary>
        /// Gets page structure elements of the structure tree.
        /// </summary>
        public StructElementCollection Children
        {
            get { return _Children; }
        }
        #endregion

        internal bool HasClassMap => m_PdfObject.ContainsKey(PdfName.Std.ClassMap);

        internal ClassMapDict GetClassMap() => PdfObjectHelper.GetOrCreate<ClassMapDict, IPdfDict>(m_PdfObject, PdfName.Std.ClassMap, Doc, () => new ClassMapDict(new PdfDict()), ClassMapDict.Load);

        /// <summary>
        /// Collection of class attribute objects.
        /// </summary>
        public IDictionary<string, AttrCollection> ClassMap => GetClassMap();


        /// <summary>
        /// Removes all items of the structure tree.
        /// (Doesn't remove Pg attributes, Mcid, or MCR of marked content - they are synchronized with tags.)
        /// </summary>
        public void Clear()
        {
            _Items.Clear();

            // ClassMap and RoleMap are emptied only when present, so clearing does not add these
            // dictionaries.
            if (HasClassMap)
                IPdfDictExt.Clear(GetClassMap());

            if (HasRoleMap)
                IPdfDictExt.Clear(GetRoleMap());
        }

        StructTreeRoot IStructTreeHost.GetStructureRoot() => this;
    }
}
