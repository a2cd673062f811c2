/*
 * Base for objects that both wrap a PDF encryption dictionary and perform the encryption and
 * decryption it describes. When a document is read, Create picks a concrete standard handler from
 * the dictionary's Filter, V and R entries. If none fits, it reports the problem and falls back to
 * UnknownSecurityHandler, and it calls TryAuthenticate before returning. ReportUnsupported marks
 * the owning document's Security status as Failed and then either throws or logs. EncryptStream
 * buffers a stream and hands it to EncryptBytes, while AssignFrom and Clone give a handler a
 * dictionary produced by CloneDict from another handler's dictionary.
 */
using System;
using System.IO;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Security
{
    /// <summary>
    /// The base class for security handlers that are used to encrypt and decrypt PDF documents.
    /// </summary>
    public abstract partial class SecurityHandlerBase : Wrappers.PdfDictWrapper, IDisposable
    {
        /// <summary>
        /// OnInitialize runs from the base constructor, so an override executes after derived field
        /// initializers but before the derived constructor body.
        /// </summary>
        internal SecurityHandlerBase(IPdfDict pdfDict) : base(pdfDict)
        {
            OnInitialize();
        }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        public SecurityHandlerBase() : this(new PdfDictObject())
        {
        }

        /// <summary>
        /// Finalizer path: passes false so overrides of Dispose(bool) skip managed resources.
        /// </summary>
        ~SecurityHandlerBase()
        {
            Dispose(false);
        }

        internal override void WriteIndirectObject(PdfDocStreamWriter writer)
        {
            WriteIndirectObject(writer, false);
        }

        internal static void ReportUnsupported(EldeRaDocument doc, DecryptionOptions options, string message)
        {
            // The status is set to Failed first, so it stays Failed even when the exception below
            // is thrown.
            doc.Security.DecryptionState = DecryptionStatus.Failed;

            if (options.ThrowExceptionIfUnsupportedSecurityOptions)
            {
                throw new PdfException(message);
            }

            // When not throwing, the message is logged only if a parser log exists.
            EldeRaDocument.ParserLog?.AddItem(new LogEntry(LogEntrySeverity.Error, message));
        }

        /// <summary>
        /// Disposes the security handler.
        /// </summary>
        /// <param name="disposing">true if disposing managed resources</param>
        protected virtual void Dispose(bool disposing) { }

        private protected virtual void OnInitialize() { }

        private protected abstract bool TryAuthenticate(EldeRaDocument doc, DecryptionOptions options);
        internal abstract bool IsUserPasswordValid();
        internal abstract bool IsOwnerPasswordValid();
        internal abstract bool IsEncryptionSupported();
        internal abstract bool IsStreamTypeEncrypted(EncryptionStreamType type);
        internal abstract void Initialize(EldeRaDocument doc);
        internal abstract void DecryptString(PdfString str, int objNum, int genNum);
        internal abstract void ProcessStream(Stream source, Stream destination, int count, EncryptionStreamType type, int objNum, int genNum);
        internal abstract byte[] DecryptBytes(byte[] bytes, int objNum, int genNum);
        internal abstract byte[] EncryptBytes(byte[] bytes, int byteLen, int objNum, EncryptionStreamType type, int genNum);
        internal byte[] EncryptStream(Stream input, EncryptionStreamType type, int objNum, int genNum)
        {
            byte[] buffer;
            // MemoryStream.ToArray returns the whole contents regardless of Position; any other
            // stream is copied into a temporary MemoryStream first.
            if (input is MemoryStream ms)
            {
                buffer = ms.ToArray();
            }
            else
            {
                using (var copyTo = new MemoryStream())
                {
                    BitFlags.CopyTo(input, copyTo, false);
                    copyTo.Flush();

                    buffer = copyTo.ToArray();
                }
            }
            return EncryptBytes(buffer, buffer.Length, objNum, type, genNum);
        }

        internal static SecurityHandlerBase Create(EldeRaDocument doc, IPdfDict dict, DecryptionOptions options)
        {
            PdfName filter = dict.Get<PdfName>(PdfName.Std.Filter, true);
            // A missing V counts as 1.
            if (!dict.TryGetInt(PdfName.Std.V, out int version))
                version = 1;

            SecurityHandlerBase handler = null;
            // Only the Standard filter is recognised. V up to 1 gives Rev2, including 0 or
            // negative values; 2 to 3 gives Rev3, 4 gives Rev4, and 5 gives Rev5 or Rev6 by R. Any
            // V above 5 leaves handler null.
            if (filter == PdfName.Std.Standard)
            {
                if (version <= 1)
                {
                    handler = new StandardSecurityHandlerRev2(dict);
                }
                else if (version <= 3)
                {
                    handler = new StandardSecurityHandlerRev3(dict);
                }
                else if (version <= 4)
                {
                    handler = new StandardSecurityHandlerRev4(dict);
                }
                else if (version <= 5)
                {
                    if (!dict.TryGetInt(PdfName.Std.R, out int r))
                        r = 6;

                    if (r == 5)
                    {
                        handler = new StandardSecurityHandlerRev5(dict);
                    }
                    else
                    {
                        handler = new StandardSecurityHandlerRev6(dict);
                    }
                }
            }

            if (handler == null)
            {
                // ReportUnsupported may throw here; otherwise the unknown handler still wraps the
                // dictionary so the caller gets a handler object.
                ReportUnsupported(doc, options, string.Format(Strings.UnknownSecurityHandler, filter));
                handler = new UnknownSecurityHandler(dict);
            }

            // The authentication result is not checked; the handler is returned either way.
            handler.TryAuthenticate(doc, options);
            return handler;
        }

        /// <summary>
        /// Releases all resources of the security handler.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Copies the underlying PdfDict object of the specified security handler into this security handler.
        /// </summary>
        /// <param name="source">The <see cref="SecurityHandlerBase"/> object to copy data from.</param>
        public virtual void AssignFrom(SecurityHandlerBase source)
        {
            PdfDict dict = null;
            // The source's wrapped object is either a direct PdfDict or a PdfDictObject whose Dict
            // is used.
            if (source.m_PdfObject is PdfDict d1)
            {
                dict = d1;
            }
            else if (source.m_PdfObject is PdfDictObject d2)
            {
                dict = d2.Dict;
            }

            var newDict = dict.CloneDict(null);
            // The copy replaces this handler's dict directly when it wraps a PdfDict, or through
            // Dict when it wraps a PdfDictObject.
            if (m_PdfObject is PdfDict)
            {
                m_PdfObject = newDict;
            }
            else if (m_PdfObject is PdfDictObject o)
            {
                o.Dict = newDict;
            }
        }

        /// <summary>
        /// Makes a copy of this security handler by copying the underlying PdfDict object instead of wrapping it.
        /// It also creates a new <see cref="PdfDictObject"/> object and prepare it to be added to an indirect objects table.
        /// </summary>
        public SecurityHandlerBase Clone()
        {
            var ret = (SecurityHandlerBase)CloneWrapper(null);
            // A fresh PdfDictObject must be set before AssignFrom, so AssignFrom takes the
            // PdfDictObject branch and the clone gets its own wrapper object rather than the
            // source's.
            ret.m_PdfObject = new PdfDictObject();
            ret.AssignFrom(this);
            return ret;
        }
    }
}
