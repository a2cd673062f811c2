/*
 * Builds and maintains the PDF page tree for a document: a root Pages dictionary whose Kids either
 * list the pages directly or point to intermediate chunk nodes of at most KidsPerNode pages each.
 * Load walks an existing tree recursively, flattens every reachable page into the m_Pages
 * collection and records whether the stored tree needs rewriting. Update later chooses between
 * building a fresh tree (new document), doing nothing (loaded and unchanged) or rebuilding the
 * loaded tree. Kids arrays are PageKidsArray views over slices of m_Pages rather than copies, so
 * they always reflect the current page order when written.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Fonts
{
    internal partial class PageTreeNode : PdfDictWrapper
    {
        /// <summary>
        /// Largest number of pages placed under one Pages node; a document with this many pages or
        /// more gets a two-level tree.
        /// </summary>
        private const int KidsPerNode = 8191;

        /// <summary>
        /// Intermediate Pages dictionary covering pages [start, start + count) of its parent node,
        /// with Count, Parent and a Kids view over that range.
        /// </summary>
        internal class PageTreeChunk : PdfDictWrapper
        {
            public PageTreeChunk(PageTreeNode node, int start, int count)
                : base(new PdfDictObject())
            {
                m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Pages);
                m_PdfObject.Set(PdfName.Std.Count, new PdfNumber(count));
                m_PdfObject.Set(PdfName.Std.Parent, node);
                m_PdfObject.Set(PdfName.Std.Kids, new PageKidsArray(node, start, count));
            }
        }

        private partial class PageKidsArray : IPdfArray, IList<IPdfObject>
        {
            /// <summary>
            /// Stores the half-open range [start, start + count) into the node's page list; a new
            /// view starts out marked changed so it is treated as new content.
            /// </summary>
            public PageKidsArray(PageTreeNode node, int start, int count)
            {
                m_Node = node;
                m_Start = start;
                m_End = start + count;
                ChangedFlag = true;
            }

            /// <summary>
            /// Compares by reference, and only within this view's slice of m_Pages.
            /// </summary>
            bool ICollection<IPdfObject>.Contains(IPdfObject item)
            {
                for (int k = m_Start; k < m_End; k++)
                {
                    if (m_Node.m_Pages[k] == item)
                        return true;
                }
                return false;
            }

            int ICollection<IPdfObject>.Count => m_End - m_Start;

            /// <summary>
            /// Index 0 maps to m_Pages[m_Start]; for example a chunk starting at 8191 returns
            /// m_Pages[8193] for index 2.
            /// </summary>
            IPdfObject IList<IPdfObject>.this[int index]
            {
                get => m_Node.m_Pages[m_Start + index];
                set => throw new NotSupportedException();
            }

            /// <summary>
            /// Returns the position relative to the slice, not the index in m_Pages.
            /// </summary>
            int IList<IPdfObject>.IndexOf(IPdfObject item)
            {
                for (int k = m_Start; k < m_End; k++)
                {
                    if (m_Node.m_Pages[k] == item)
                        return k - m_Start;
                }
                return -1;
            }

            void IList<IPdfObject>.Insert(int index, IPdfObject item)
            {
            }

            void IList<IPdfObject>.RemoveAt(int index)
            {
            }

            void ICollection<IPdfObject>.Add(IPdfObject item)
            {
            }

            void ICollection<IPdfObject>.Clear()
            {
            }

            /// <summary>
            /// Copies the slice so that m_Pages[m_Start] lands at array[arrayIndex].
            /// </summary>
            void ICollection<IPdfObject>.CopyTo(IPdfObject[] array, int arrayIndex)
            {
                for (int k = m_Start; k < m_End; k++)
                {
                    array[k - m_Start + arrayIndex] = m_Node.m_Pages[k];
                }
            }

            bool ICollection<IPdfObject>.IsReadOnly => true;

            bool ICollection<IPdfObject>.Remove(IPdfObject item)
            {
                return false;
            }

            IEnumerator<IPdfObject> IEnumerable<IPdfObject>.GetEnumerator() => new PageKidsEnumerator(this);

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => new PageKidsEnumerator(this);


            IList<IPdfObject> IPdfArray.Array => this;

            bool IPdfArray.Changed
            {
                get => ChangedFlag;
                set => ChangedFlag = value;
            }

            bool IPdfArray.IsCollection => true;

            bool IPdfObject.WasLoaded
            {
                get => LoadedFlag;
                set => LoadedFlag = value;
            }

            /// <summary>
            /// The view has no object ID and is written inline inside its Pages dictionary, which
            /// is why WriteIndirectObject below throws.
            /// </summary>
            bool IPdfObject.Indirect => false;

            PdfObjID IPdfObject.ObjID
            {
                get => PdfObjID.Empty;
                set {}
            }

            bool IPdfObject.ObjIDGenerated
            {
                get => true;
                set {}
            }

            bool IPdfObject.Empty => false;

            int IPdfObject.DocID => int.MaxValue;

            IPdfObject IPdfObject.CloneForMerge(MergeDocumentsData data)
            {
                return null;
            }

            /// <summary>
            /// Content-changed state is just ChangedFlag, which the constructor sets and
            /// ResetContentChanged clears.
            /// </summary>
            bool IPdfObject.IsContentChanged(EldeRaDocument doc)
            {
                return ChangedFlag;
            }

            void IPdfObject.ResetContentChanged(EldeRaDocument doc)
            {
                ChangedFlag = false;
            }

            /// <summary>
            /// Emits the slice as a PDF array, one entry per page, taken from m_Pages at write
            /// time.
            /// </summary>
            void IPdfObject.Write(PdfStreamWriterBase w)
            {
                w.BeginArray();
                for (int k = m_Start; k < m_End; k ++)
                {
                    w.Write((IPdfObject)m_Node.m_Pages[k]);
                }
                w.EndArray();
            }

            void IPdfObject.WriteIndirectObject(PdfDocStreamWriter w)
            {
                throw new InvalidOperationException();
            }

            /// <summary>
            /// Both flags share m_State: bit value 2 holds Changed and bit value 1 holds Loaded.
            /// </summary>
            public bool ChangedFlag
            {
                get => BitFlags.HasAny(m_State, 2);
                set => BitFlags.SetBits(ref m_State, 2, value);
            }

            public bool LoadedFlag
            {
                get => BitFlags.HasAny(m_State, 1);
                set => BitFlags.SetBits(ref m_State, 1, value);
            }

            private partial class PageKidsEnumerator : IEnumerator<IPdfObject>
            {

                /// <summary>
                /// Starts one before m_Start so the first MoveNext lands on the first page of the
                /// slice.
                /// </summary>
                public PageKidsEnumerator(PageKidsArray owner)
                {
                    m_Array = owner;
                    m_Index = owner.m_Start - 1;
                }


                public IPdfObject Current => m_Current;

                object System.Collections.IEnumerator.Current => m_Current;

                public void Dispose()
                {
                }

                /// <summary>
                /// Once the index reaches m_End it stops advancing, so repeated calls past the end
                /// keep returning false and leave Current null.
                /// </summary>
                public bool MoveNext()
                {
                    if (m_Index >= m_Array.m_End)
                        return false;
                    m_Index++;
                    bool has = m_Index < m_Array.m_End;
                    if (has)
                    {
                        m_Current = m_Array.m_Node.m_Pages[m_Index];
                        return has;
                    }
                    m_Current = null;
                    return has;
                }

                public void Reset()
                {
                    m_Index = m_Array.m_Start - 1;
                    m_Current = null;
                }

            }
        }

        /// <summary>
        /// A new node is an empty Pages dictionary; Load or Update fill it in later.
        /// </summary>
        internal PageTreeNode(DocumentCatalog catalog)
            : base(new PdfDictObject())
        {

            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Pages);
            this.Catalog = catalog;
            m_Pages = new PageCollection(this);
        }

        /// <summary>
        /// Recursively appends every Page under root to m_Pages in document order. Returns false
        /// once max pages are collected, which unwinds every level and stops loading. Sets b when
        /// the stored tree cannot be kept as is: a cycle was found or a page already belonged to a
        /// document.
        /// </summary>
        bool CollectPages(IPdfDict root, IPdfDict parent, int max, HashSet<IPdfDict> hash, ref bool b)
        {
            if (!root.TryGet<IPdfArray>(PdfName.Std.Kids, out var array))
                return true;
            bool h = true;
            // hash holds only the Pages nodes on the current recursion path, because each is
            // removed after its kids are visited; finding root already there means a cycle, which
            // is skipped and flagged in b.
            if (hash.Add(root))
            {
                for (int k = array.Count(), i = 0; i < k; i++)
                {
                    if (array.TryGet<IPdfDict>(i, out var dict))
                    {
                        var tp = dict.Get<PdfName>(PdfName.Std.Type);
                        // A kid without /Type is classified by its keys: /Kids makes it a Pages
                        // node, /Contents a Page; anything else is logged as unknown below.
                        if (tp == null)
                        {
                            if (dict.ContainsKey(PdfName.Std.Kids))
                            {
                                tp = PdfName.Std.Pages;
                            }
                            else if (dict.ContainsKey(PdfName.Std.Contents))
                            {
                                tp = PdfName.Std.Page;
                            }
                        }
                        if (tp == PdfName.Std.Pages)
                        {
                            // A nested node becomes the parent of its own pages; a false result
                            // ends the loop and is passed upward.
                            if (CollectPages(dict, dict, max, hash, ref b))
                                continue;
                            h = false;
                            break;
                        }
                        if (tp == PdfName.Std.Page)
                        {
                            // Collection stops at the cap; for example with max 10 the eleventh
                            // page found returns false.
                            if (m_Pages.Count >= max)
                            {
                                return false;
                            }
                            var page = PdfObjectHelper.GetDirectObject<GrapeCity.Documents.Pdf.Page, IPdfDict>(Document, dict, Page.CreateLoaded);
                            if (page != null)
                            {
                                // Only pages not yet attached to a document are adopted: the kids
                                // entry is replaced by the wrapper and the page gets its parent.
                                // Others are left out and force a rebuild through b.
                                if (page.Doc == null)
                                {

                                    page.ParentNode = parent;
                                    array.SetSilent(i, page);
                                    ((Collection<Page>)m_Pages).Add(page);
                                }
                                else
                                {
                                    b = true;
                                }
                            }
                        }
                        else
                        {
                            EldeRaDocument.ParserLog?.AddItem(new GrapeCity.Documents.Pdf.Log.LogEntry(GrapeCity.Documents.Pdf.Log.LogEntrySeverity.Warning,
                                $"Unknown type [{tp}] of object in the document pages tree."));
                        }
                    }
                }
                hash.Remove(root);
            }
            else
            {
                b = true;
            }
            return h;
        }




        public EldeRaDocument Document => Catalog.OwnerDocument;

        /// <summary>
        /// Replaces this node's dictionary with the loaded root and collects its pages; top-level
        /// pages get this wrapper, not the raw dictionary, as parent.
        /// </summary>
        internal void Load(IPdfDict pages)
        {
            EldeRaDocument.ParserLog?.BeginParseValue(GetType(), pages);
            m_PdfObject = pages;
            // Cap on the number of pages collected, taken from the document's LicenseInfo.d.
            int max = Document.LicenseInfo.d;
            var hash = new HashSet<IPdfDict>();
            bool b = false;
            bool h = CollectPages(pages, this, max, hash, ref b);
            // A cut-off walk or a flagged tree marks the page collection dirty so Update rebuilds
            // it on the next save.
            if (b || !h)
            {
                m_Pages.IsDirty = true;
            }
            else
            {
                m_Pages.IsDirty = false;
            }
            m_Loaded = true;
            EldeRaDocument.ParserLog?.EndOperation();
        }

        /// <summary>
        /// Returns the node to the state of a new document: empty pages, fresh Pages dictionary and
        /// not loaded, so Update will take the BuildNewTree path.
        /// </summary>
        internal void Reset2()
        {
            m_PdfObject = new PdfDictObject();
            m_PdfObject.Set(PdfName.Std.Type, PdfName.Std.Pages);
            m_Loaded = false;
            m_Pages.Clear();
            m_Pages.IsDirty = false;
        }


        /// <summary>
        /// Writes Count and Kids for the current page list. With asParent each page's parent is set
        /// here and ad is null; otherwise ad returns the nodes that pages must be attached to, in
        /// page order, and the caller assigns parents.
        /// </summary>
        void BuildKids(bool asParent, out IPdfDict[] ad)
        {
            int l = m_Pages.Count;
            // Fewer than KidsPerNode pages fit in one flat Kids array, and this node alone is the
            // parent.
            if (l < KidsPerNode)
            {
                m_PdfObject.Set(PdfName.Std.Count, new PdfNumber(l));
                m_PdfObject.Set(PdfName.Std.Kids, new PageKidsArray(this, 0, l));
                if (asParent)
                {
                    foreach (var k in m_Pages)
                    {
                        k.ParentNode = this;
                        k.SetSilent(PdfName.Std.Parent, this);
                    }
                    ad = null;
                }
                else
                {
                    ad = new IPdfDict[] { this };
                }
            }
            else
            {
                // Number of chunks, rounded up: for 20000 pages pl = (20000 + 8190) / 8191 = 3,
                // holding 8191, 8191 and 3618 pages.
                int pl = (l + KidsPerNode - 1) / KidsPerNode;
                var ia = new PdfArray(pl);
                m_PdfObject.Set(PdfName.Std.Kids, ia);
                m_PdfObject.Set(PdfName.Std.Count, new PdfNumber(l));
                if (asParent)
                {
                    ad = null;
                }
                else
                {
                    ad = new IPdfDict[pl];
                }
                int i = 0;
                for (int j = 0; i < l; j++)
                {
                    int imax = Math.Min(KidsPerNode, l - i);
                    var ii = new PageTreeChunk(this, i, imax);
                    ia.Add(ii);
                    if (asParent)
                    {
                        for (int u = i + imax, y = i; y < u; y++)
                        {
                            var pi = m_Pages[y];
                            pi.ParentNode = ii;
                            pi.SetSilent(PdfName.Std.Parent, ii);
                        }
                    }
                    else
                    {
                        ad[j] = ii;
                    }
                    i += imax;
                }
            }
        }

        /// <summary>
        /// For a document that was not loaded, the root gets a MediaBox of the document page size
        /// and becomes the parent of all pages.
        /// </summary>
        void BuildNewTree()
        {
            SizeF size = Document.PageSize;
            var rect = new RectangleF(0, 0, size.Width, size.Height);
            m_PdfObject.Set(PdfName.Std.MediaBox, new PdfArray(rect));
            BuildKids(true, out var ad);
            // Pages inherit MediaBox from the root, so an identical per-page entry is dropped,
            // except in a linearized document where each page keeps its own.
            if (!Document.Linearized)
            {
                foreach (var i in m_Pages)
                {
                    if (i.MediaBox == rect)
                    {
                        i.Remove(PdfName.Std.MediaBox);
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds the Kids structure of a loaded tree, then moves inheritable attributes onto
        /// each page where needed, because a page's old intermediate parents may no longer be above
        /// it after the rebuild.
        /// </summary>
        void RebuildLoadedTree()
        {
            BuildKids(false, out var ad);

            var mediaBox = m_PdfObject.GetRect(PdfName.Std.MediaBox);
            var cropBox = m_PdfObject.GetRect(PdfName.Std.CropBox);
            var rotate = m_PdfObject.GetInt(PdfName.Std.Rotate);
            var thisRes = PdfObjectHelper.Get<PageResources, IPdfDict>(m_PdfObject, PdfName.Std.Resources, Document, PageResources.Wrap);

            int j = 0;
            int parent = 0;
            int k = KidsPerNode;
            var pg = ad[j];
            int i = m_Pages.Count;
            for (int m = 0; m < i; m++)
            {
                var page = m_Pages[m];
                var mb = page.GetInheritedMediaBox(out var pn);
                // Used when nothing in the chain supplies a MediaBox; the same rectangle also
                // serves as the CropBox fallback below.
                var def = mb ?? new RectangleF(0, 0, 612, 792);
                // A MediaBox that differs from the root's is written onto the page when found on
                // some node (pn not null); a page with none at all gets the default explicitly.
                if (mb != mediaBox)
                {
                    if (mb != null)
                    {
                        if (pn != null)
                            page.Set(PdfName.Std.MediaBox, new PdfArray(mb.Value));
                    }
                    else
                    {
                        page.Set(PdfName.Std.MediaBox, new PdfArray(def));
                    }
                }
                var cb = page.GetInheritedCropBox(out pn);
                if (cb != cropBox)
                {
                    if (cb != null)
                    {
                        if (pn != null)
                            page.Set(PdfName.Std.CropBox, new PdfArray(cb.Value));
                    }
                    else
                    {
                        page.SetRect(PdfName.Std.CropBox, def);
                    }
                }
                // Same rule for Rotate; a page with no inherited value gets an explicit 0 when the
                // root's value differs.
                int? r = page.GetInheritedRotate(out pn);
                if (r != rotate)
                {
                    if (r != null)
                    {
                        if (pn != null)
                            page.Set(PdfName.Std.Rotate, new PdfNumber(r.Value));
                    }
                    else
                    {
                        page.Set(PdfName.Std.Rotate, PdfNumber.Std.V0);
                    }
                }
                // Resources are copied onto the page only when an inherited dictionary was found
                // and it differs from the root's.
                var res = page.GetInheritedResources(out pn);
                if (res != thisRes && res != null && pn != null)
                {
                    page.Set(PdfName.Std.Resources, res);
                }

                // Set is used only when the page actually moves to another parent; an unchanged
                // parent is rewritten with SetSilent.
                if (page.ParentNode != pg)
                {
                    page.ParentNode = pg;
                    page.Set(PdfName.Std.Parent, pg);
                }
                else
                {
                    page.ParentNode = pg;
                    page.SetSilent(PdfName.Std.Parent, pg);
                }
                parent++;
                // After every KidsPerNode pages move on to the next chunk in ad, so the
                // page-to-parent mapping matches the chunk ranges made by BuildKids. After the last
                // page j stays on the last chunk, so ad is never read past its end.
                if (parent >= k && m + 1 < i)
                {
                    k += KidsPerNode;
                    j++;
                    pg = ad[j];
                }
            }
        }

        /// <summary>
        /// Called before writing: a new document always gets a full tree; a loaded one is rebuilt
        /// only when its page collection is marked dirty.
        /// </summary>
        internal void Update()
        {
            if (!m_Loaded)
            {
                BuildNewTree();
                return;
            }
            if (!m_Pages.IsDirty)
                return;
            RebuildLoadedTree();
        }

        /// <summary>
        /// Once content has been written, the page collection is no longer treated as dirty, so the
        /// next Update skips the rebuild until pages change again.
        /// </summary>
        internal override void ResetContentChanged(EldeRaDocument doc)
        {
            base.ResetContentChanged(doc);
            m_Pages.IsDirty = false;
        }
    }
}
