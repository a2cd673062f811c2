/*
 * Wraps a PDF content stream whose data comes either from a locally built decoded stream
 * (m_Stream, which a graphics object and writer may fill) or from the stream object behind the
 * wrapped dictionary. Every reader and writer here checks m_Stream first, so a local stream
 * overrides the dictionary's own data. Before content is written or replaced, pending graphics is
 * disposed and the writer is flushed, so that all output has reached m_Stream. SetContent swaps in
 * new content and drops both helpers. BuildContentStream reads existing content and either keeps
 * appending to it or rewrites it into a fresh stream.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using GrapeCity.Documents.Pdf.Spec;
using PdfName = GrapeCity.Documents.Pdf.Spec.PdfName;
using System.Drawing;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Writer;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.ColorSpaces;
using GX = GrapeCity.Documents.ColorSpaces;

#nullable enable

namespace GrapeCity.Documents.Pdf
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class ContentStream : PdfDictWrapper
    {
        //Stream:
        private protected EldeRaGraphics? m_Graphics;
        private protected Stream? m_Stream;
        private protected GX.PdfWriter? m_Writer;

        internal ContentStream(IPdfDict dict)
            : base(dict)
        {
        }

        #region PdfObject
        private protected override void MergeInto(PdfWrapperBase obj, MergeDocumentsData data)
        {
            ContentStream cc = (ContentStream)obj;
            if(cc.m_Stream != null)
            {
                // Length, Filter and DecodeParms describe the source's encoding, not the decoded
                // copy that GetStream returns, so they are dropped from the merged dictionary.
                var dict = PdfDict.CreateForMerge(cc.m_PdfObject.Dict, data, (n, p) => n != PdfName.Std.Length && n != PdfName.Std.Filter && n != PdfName.Std.DecodeParms);
                m_PdfObject = new PdfDictObject(dict);
                m_Stream = cc.GetStream();
            }
            else
            {
                base.MergeInto(obj, data);
            }
        }

        internal override void WriteIndirectObject(PdfDocStreamWriter writer)
        {
            // Disposing graphics and flushing the writer before BeginObj ensures that any buffered
            // drawing is in m_Stream when its length and bytes are emitted.
            if (m_Graphics != null)
            {
                m_Graphics.Dispose();
                m_Graphics = null;
            }
            if (m_Writer != null)
            {
                m_Writer.Flush();
            }
            if (writer.Doc.WriteComments)
                writer.WriteComment(GetType().Name);
            writer.BeginObj(ObjID, false);
            writer.BeginDict();
            if (m_Stream != null)
            {
                writer.AddDictEntriesSkipStreamProps(m_PdfObject);
                // Rewinds first, because appending leaves the position at the end, and EndStream
                // would otherwise write nothing.
                m_Stream.Seek(0, SeekOrigin.Begin);
                writer.EndStream(m_Stream, null, null, true, EncryptionStreamType.Default, false);
            }
            else
            {
                if (m_PdfObject is PdfStreamObjectBase so)
                {
                    //the object owns the stream, let it do all the work:
                    so.Write(writer);
                }
                else
                {
                    writer.AddDictEntries(m_PdfObject);
                    writer.EndDict();
                }
            }
            writer.EndObj();
        }

        internal override bool Empty
        {
            get
            {
                // A non-empty local stream or a stream-backed object counts as content; only
                // otherwise does the dictionary's own IsEmpty decide.
                if (m_Stream != null && m_Stream.Length > 0)
                    return false;
                if (m_PdfObject is PdfStreamObjectBase)
                    return false;
                return IsEmpty;
            }
        }
        #endregion //PdfObject

        private protected void OnGraphicsDisposed(object sender, EventArgs e)
        {
            // Clearing the reference keeps WriteIndirectObject and SetContent from disposing
            // graphics that are already gone.
            m_Graphics = null;
        }

        /// <summary>
        /// The reader consumes src entirely and then src is rewound. When it reports identity
        /// matrices, empty Iresults and zero NoOpt, the writer continues from the reader's state;
        /// otherwise the content is copied into a new writer, converted if Iresults has entries,
        /// and finished. When dest is src on that path, dest is replaced through ref by a new
        /// MemoryStream and src is disposed after copying.
        /// </summary>
        private protected static GX.PdfWriter BuildContentStream(EldeRaDocument doc, Stream src, ref Stream/*in,out*/ dest, GrapeCity.Documents.Fonts.PageResources request, UnitConverter cv)
        {
            GX.PdfWriter result;
            var reader = new GX.PdfReader(new ContentStream2(doc, src, false, request), request, cv);
            reader.ReadContentStream();
            src.Seek(0, SeekOrigin.Begin);
            if (reader.state.Matrices.IsIdentity
                && reader.Iresults.IsEmpty()
                && reader.state.NoOpt == 0)
            {
                if (dest == src)
                {
                    // If the last byte is above a space, a space is appended so the next operator
                    // can't fuse with the final token; for example, content ending in "Q" becomes
                    // "Q ", so that a following "q" isn't read as "Qq".
                    if (dest.Length > 0 && dest.Seek(-1, SeekOrigin.End) >= 0 && dest.ReadByte() > (int)' ')
                    {
                        dest.Seek(0, SeekOrigin.End);
                        dest.WriteByte((byte)' ');
                    }
                    result = new GX.PdfWriter(doc, dest, reader.state, false);
                }
                else
                {
                    result = new GX.PdfWriter(doc, dest, reader.state, false);
                    result.Write(src, true);
                }
            }
            else
            {
                bool same = dest == src;
                if (same)
                    dest = new MemoryStream();
                result = new GX.PdfWriter(doc, dest, null, false);

                result.UpdateState();
                result.Write(src, true);
                if (!reader.Iresults.IsEmpty())
                    result.Convert();
                result.Finish();
                if (same)
                    src.Dispose();
            }
            return result;
        }

        internal void SetCanvasSize(SizeF size)
        {
            if (m_Graphics != null)
            {
                // Converts points to graphics units: a 612-point width at Resolution 144 becomes
                // 612*144/72 = 1224.
                m_Graphics.CanvasSize = new SizeF(size.Width * m_Graphics.Resolution / 72, size.Height * m_Graphics.Resolution / 72);
            }
        }

        internal void CopyContentTo(Stream stream)
        {
            if (m_Stream != null)
            {
                if (m_Graphics != null)
                {
                    // Finishing first flushes pending drawing into m_Stream, so the length check
                    // below sees the complete content.
                    m_Graphics.FinishContent();
                }
                if (m_Stream != null && m_Stream.Length > 0)
                {
                    // The position is saved and restored, so that a writer still appending to
                    // m_Stream continues where it left off.
                    long position = m_Stream.Position;
                    m_Stream.Seek(0, SeekOrigin.Begin);
                    PolygonMath.CopyFrom(m_Stream, stream, false);
                    m_Stream.Position = position;
                }
            }
            else
            {
                if (m_PdfObject is PdfStreamObjectBase pso)
                {
                    using (var info = pso.GetDecodedStreamInfo())
                    {
                        // If the object yields no decoded info, nothing is copied.
                        if (info != null)
                        {
                            PolygonMath.CopyFrom(info.Stream, stream, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the object has a content.
        /// </summary>
        /// <returns>true if it contains content stream, false otherwise</returns>
        public virtual bool HasContent()
        {
            return (m_Stream != null && m_Stream.Length > 0)
                || m_PdfObject is PdfStreamObjectBase;
        }

        /// <summary>
        /// Gets the raw (not encoded) content stream.
        /// </summary>
        /// <returns>The content stream.</returns>
        public virtual Stream? GetStream()
        {
            if (m_Stream != null)
            {
                if (m_Graphics != null)
                {
                    m_Graphics.FinishContent();
                }
                if (m_Stream != null && m_Stream.Length > 0)
                {
                    long position = m_Stream.Position;
                    // Returns a rewound copy rather than m_Stream itself, so callers can't move or
                    // alter the live buffer; an empty local stream yields null.
                    MemoryStream stream = new MemoryStream();
                    m_Stream.Seek(0, SeekOrigin.Begin);
                    PolygonMath.CopyFrom(m_Stream, stream, false);
                    m_Stream.Position = position;
                    stream.Seek(0, SeekOrigin.Begin);
                    return stream;
                }
            }
            else
            {
                if (m_PdfObject is PdfStreamObjectBase pso)
                {
                    return pso.GetDecodedStream();
                }
            }

            return null;
        }
        /// <summary>
        /// Sets the content for this factory.
        /// </summary>
        /// <param name="stream">The stream containing the content.</param>
        /// <param name="copyStream">If true, the <paramref name="stream"/> will be copied, otherwise it will be stored for later use</param>
        public void SetContent(MemoryStream stream, bool copyStream = true)
        {
            if (m_Graphics != null)
            {
                m_Graphics.Dispose();
                m_Graphics = null;
            }
            if (m_Writer != null)
            {
                m_Writer.Flush();
            }

            // With copyStream, the caller's stream is rewound and copied into a new buffer;
            // otherwise the caller's instance is stored, and later changes to it change this
            // content.
            if (copyStream)
            {
                m_Stream = new MemoryStream();
                stream.Seek(0, SeekOrigin.Begin);
                PolygonMath.CopyFrom(stream, m_Stream, false);
            }
            else
            {
                m_Stream = stream;
            }
            if (m_PdfObject is PdfStreamObjectBase so)
            {
                // Replaces a stream-backed object with a new one, so that the object no longer
                // carries the previous stream data.
                m_PdfObject = so.CreateNew();
            }
            // The writer targeted the old stream, so it is discarded after the flush above;
            // Changed marks the object as modified.
            m_Writer = null;
            m_PdfObject.Changed = true;
        }
    }
}
