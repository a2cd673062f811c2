using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Pdf.Spec;

namespace GrapeCity.Documents.Pdf
{
    public partial class Page
    {
        private EldeRaGraphics m_Graphics;
        private MemoryStream m_GraphicsStream;

        /// <summary>
        /// Gets the graphics that draws on the page, on a canvas of the page's <see cref="Size"/> in
        /// points with y going down from the top. What it draws is appended to the page's content
        /// as a new content stream when the graphics is disposed (or when <see cref="FlushGraphics"/>
        /// is called, which saving does); reading the property again afterwards gives a new
        /// graphics whose drawing goes on top.
        /// </summary>
        public EldeRaGraphics Graphics
        {
            get
            {
                if (m_Graphics == null)
                {
                    m_GraphicsStream = new MemoryStream();
                    var resources = GetInherited<IPdfDict>(PdfName.Std.Resources);
                    var g = new EldeRaGraphics(new ContentWriter(m_Doc, m_GraphicsStream, resources, false), Size) { Doc = m_Doc };
                    // Names already in the page's font resources are not given to new fonts.
                    var fonts = resources?.Get<IPdfDict>(PdfName.Std.Font, true);
                    if (fonts != null)
                        foreach (var key in fonts.Dict.Keys)
                            g.ReserveResourceName(key.AsString());
                    g.Disposed += OnGraphicsDisposed;
                    m_Graphics = g;
                }
                return m_Graphics;
            }
        }

        private void OnGraphicsDisposed(object sender, EventArgs e)
        {
            if (ReferenceEquals(sender, m_Graphics))
                FlushGraphics();
        }

        /// <summary>
        /// Writes what the current <see cref="Graphics"/> drew into the page: a content stream
        /// appended to Contents (after any content the page had) and its fonts added to the Font
        /// entry of the page's resources. Does nothing when there is no graphics or it drew nothing.
        /// </summary>
        internal void FlushGraphics()
        {
            var g = m_Graphics;
            if (g == null)
                return;
            m_Graphics = null;
            g.Disposed -= OnGraphicsDisposed;
            g.FinishContent();
            var bytes = m_GraphicsStream.ToArray();
            m_GraphicsStream = null;
            if (bytes.Length == 0)
                return;

            // Content streams are appended: a single stream becomes an array of streams.
            var stream = new PageContentStream(new MemoryStream(bytes));
            var old = m_PdfObject.Get<IPdfObject>(PdfName.Std.Contents, true);
            if (old == null)
                m_PdfObject.Set(PdfName.Std.Contents, stream);
            else
            {
                var array = new PdfArray();
                if (old is IPdfArray oldArray && !(old is IPdfDict))
                {
                    foreach (var item in oldArray.Array)
                        array.Add(item);
                }
                else
                {
                    // A single stream is kept as it was stored, by reference when it was one.
                    array.Add(GetRawEntry(PdfName.Std.Contents) ?? old);
                }
                array.Add(stream);
                m_PdfObject.Set(PdfName.Std.Contents, array);
            }

            var fonts = g.BuildFontResources();
            var extGStates = g.BuildExtGStateResources();
            var xobjects = g.BuildXObjectResources();
            var patterns = g.BuildPatternResources();
            if (fonts.Dict.Count == 0 && (extGStates == null || extGStates.Dict.Count == 0) && xobjects == null && patterns == null)
                return;
            // The page gets resources of its own (a copy of the inherited ones) so that adding
            // fonts, graphics states and images does not change other pages.
            var resources = OwnResources();
            MergeResources(resources, PdfName.Std.Font, fonts);
            MergeResources(resources, PdfName.Std.ExtGState, extGStates);
            MergeResources(resources, PdfName.Std.XObject, xobjects);
            MergeResources(resources, PdfName.Std.Pattern, patterns);
        }

        /// <summary>The page's own resource dictionary, made (a copy of the inherited one) when it has none.</summary>
        private IPdfDict OwnResources()
        {
            var resources = m_PdfObject.Get<IPdfDict>(PdfName.Std.Resources, true);
            if (resources != null)
                return resources;
            var inherited = GetInherited<IPdfDict>(PdfName.Std.Resources);
            var own = new PdfDict();
            if (inherited != null)
                foreach (var kv in inherited.Dict)
                    own.Set(kv.Key, kv.Value);
            m_PdfObject.Set(PdfName.Std.Resources, own);
            return own;
        }

        /// <summary>Adds the entries of a resource dictionary (fonts, graphics states) to the category of the page's resources.</summary>
        private static void MergeResources(IPdfDict resources, PdfName category, IPdfDict entries)
        {
            if (entries == null || entries.Dict.Count == 0)
                return;
            var dict = resources.Get<IPdfDict>(category, true);
            if (dict == null)
            {
                dict = new PdfDict();
                resources.Set(category, dict);
            }
            foreach (var kv in entries.Dict)
                dict.Set(kv.Key, kv.Value);
        }

        /// <summary>
        /// Gets the decoded content of the page (what a pending graphics drew included): the
        /// streams of Contents one after the other, a line break between two so that tokens do
        /// not run together; null when the page has no content.
        /// </summary>
        internal Stream GetStream()
        {
            FlushGraphics();
            var contents = m_PdfObject.Get<IPdfObject>(PdfName.Std.Contents, true);
            if (contents == null)
                return null;
            var parts = contents is IPdfArray array && !(contents is IPdfDict) ? array.Array : new[] { contents };
            var result = new MemoryStream();
            foreach (var item in parts)
            {
                // A part is a stream object, or a content stream set through ContentStreams.
                using (var data = item is ContentStream cs ? cs.GetStream() : (item.Resolve() as PdfStreamObjectBase)?.GetStream())
                {
                    if (data == null)
                        continue;
                    if (result.Length > 0)
                        result.WriteByte((byte)'\n');
                    data.CopyTo(result);
                }
            }
            result.Position = 0;
            return result;
        }

        /// <summary>The entry as stored in the page dictionary, a reference left unresolved.</summary>
        private IPdfObject GetRawEntry(PdfName key)
            => m_PdfObject.Dict.TryGetValue(key, out var v) ? v : null;
    }
}
