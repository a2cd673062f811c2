using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf
{
    // What the document's save, merge and scan code asks of a page: its content streams as a
    // collection, its associated files, resources and actions.
    public partial class Page
    {
        private ContentStreamCollection m_ContentStreams;

        /// <summary>Gets the content streams of the page (the Contents entry), in drawing order.</summary>
        internal ContentStreamCollection ContentStreams => m_ContentStreams ??= new ContentStreamCollection(this);

        /// <summary>Gets the files associated with the page (AF).</summary>
        public AssociatedFiles AssociatedFiles => AssociatedFiles.CreateFromDict(m_Doc, m_PdfObject, PdfName.Std.AF, true);

        /// <summary>Whether the page lists associated files (without making the AF array).</summary>
        public bool HasAssociatedFiles => PdfObjectHelper.GetArrayCount(m_PdfObject, PdfName.Std.AF, true) > 0;

        /// <summary>
        /// Calls act on the page's resources unless visited holds them already (resources shared
        /// through the page tree are visited once); false when act stops the walk.
        /// </summary>
        internal bool VisitResources(Func<PageResources, bool> act, HashSet<PageResources> visited)
        {
            var resources = InternalResources;
            if (resources == null || !visited.Add(resources))
                return true;
            return act(resources);
        }

        /// <summary>Hands the decoded data of each content stream to visit, until visit returns false.</summary>
        internal void VisitContentStreams(Func<Stream, bool> visit)
        {
            FlushGraphics();
            foreach (ContentStream stream in ContentStreams)
            {
                using (var data = stream.GetStream())
                {
                    if (data != null && !visit(data))
                        return;
                }
            }
        }

        /// <summary>
        /// Visits the actions of the page (the O and C entries of AA) with a setter that puts a
        /// replacement in place; false when a visit stops the scan.
        /// </summary>
        internal bool VisitActions(Func<ActionBase, Action<ActionBase>, bool> visit)
        {
            var aa = m_PdfObject.Get<IPdfDict>(PdfName.Std.AA, true);
            if (aa == null)
                return true;
            foreach (var key in new List<PdfName>(aa.Dict.Keys))
            {
                if (!(DocAction.Create(m_Doc, aa.Get<IPdfObject>(key, false)) is ActionBase action))
                    continue;
                var entry = key;
                if (!visit(action, a => aa.Set(entry, a)))
                    return false;
            }
            return true;
        }

        /// <summary>Gets the index of the page in its document's pages; -1 for a page in no document.</summary>
        internal int Index => m_Owner?.IndexOf(this) ?? -1;

        /// <summary>
        /// Replaces the content of the page by the operators of its text map (after the map's text
        /// was edited); with updateResources, what the operators add (fonts of new text) joins the
        /// page's own resources.
        /// </summary>
        internal void SetContent(GrapeCity.Documents.ColorSpaces.PageTextMap map, bool updateResources)
        {
            IPdfDict resources = updateResources ? OwnResources() : null;
            var ms = new MemoryStream();
            var writer = new ContentWriter(m_Doc, ms, resources, false);
            foreach (var op in map.Operators)
                op.StoreOp(writer);
            writer.Flush();
            ContentStreams.Clear();
            ContentStreams.Add().SetContent(ms, false);
        }

        /// <summary>Writes the page (and what it refers to) while the document is streamed (StartDoc/EndDoc).</summary>
        internal void StorePage(PdfDocStreamWriter writer)
        {
            FlushGraphics();
            writer.WriteObject(this);
        }

        /// <summary>The entries of the page's Contents as content stream objects.</summary>
        internal sealed class ContentStreamCollection : IEnumerable<ContentStream>
        {
            private readonly Page m_Page;

            internal ContentStreamCollection(Page page) => m_Page = page;

            private List<IPdfObject> Entries()
            {
                var result = new List<IPdfObject>();
                var raw = m_Page.GetRawEntry(PdfName.Std.Contents);
                var contents = raw?.Resolve();
                if (contents is IPdfArray array && !(contents is IPdfDict))
                    result.AddRange(array.Array);
                else if (raw != null)
                    result.Add(raw);
                return result;
            }

            /// <summary>Drops all content of the page (what its graphics drew so far included).</summary>
            public void Clear()
            {
                m_Page.FlushGraphics();
                m_Page.m_PdfObject.Dict.Remove(PdfName.Std.Contents);
            }

            /// <summary>Appends an empty content stream (drawn after what the page holds, pending drawing included) and returns it.</summary>
            public ContentStream Add()
            {
                m_Page.FlushGraphics();
                var stream = new PageContentPart(new PdfDictObject());
                var entries = Entries();
                if (entries.Count == 0)
                    m_Page.m_PdfObject.Set(PdfName.Std.Contents, stream);
                else
                {
                    var array = new PdfArray();
                    foreach (var e in entries)
                        array.Add(e);
                    array.Add(stream);
                    m_Page.m_PdfObject.Set(PdfName.Std.Contents, array);
                }
                return stream;
            }

            public IEnumerator<ContentStream> GetEnumerator()
            {
                foreach (var entry in Entries())
                {
                    if (entry is ContentStream own)
                        yield return own;
                    else if (entry.Resolve() is IPdfDict dict)
                        yield return new PageContentPart(dict);
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        /// <summary>A content stream of a page: one read from the file, or one added to take new content.</summary>
        internal sealed class PageContentPart : ContentStream
        {
            internal PageContentPart(IPdfDict dict) : base(dict)
            {
            }
        }
    }
}
