using System;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Members of the document that stand in DS.Documents.Pdf.pl.cs, kept here while that file is
    /// out of the build (see staging.props); each one leaves this file when pl.cs comes in.
    /// </summary>
    public partial class EldeRaDocument
    {
#if STAGED009_PL
        /// <summary>The log of the document being read on this thread; null when nothing is read.</summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [ThreadStatic]
        public static Log.Log ParserLog;

        /// <summary>No limit on the count of objects or pages (pl.cs).</summary>
        internal const int UnlimitedObjectLimit = 2147483647;

        /// <summary>The most objects an object stream holds while saving; 0 writes no object streams (pl.cs).</summary>
        internal int ObjectStreamLimit;

        /// <summary>The state of the document (pl.cs).</summary>
        internal DocumentMode Handle;

        /// <summary>Encryption of the document (pl.cs).</summary>
        Security.Security securityModule;

        /// <summary>The file identifiers (pl.cs).</summary>
        FileID fileIdentifier;
#endif

#if STAGED009_DOC
        /// <summary>Gets the class that is responsible for document encryption and access rights (EldeRaDocument.cs).</summary>
        public Security.Security Security => securityModule ??= new Security.Security(this);

        /// <summary>Gets or sets two unique identifiers for the document (EldeRaDocument.cs).</summary>
        public FileID FileID
        {
          get { return fileIdentifier; }
          set { fileIdentifier = value; }
        }
#endif

#if STAGED009_PL
        // Signing state of a save (pl.cs): the writer, the offsets of the Contents and ByteRange
        // placeholders, the room kept for the value, and what signs or time-stamps.
        internal Writer.PdfDocStreamWriter streamWriter;
        internal long PreviousSignatureOffset;
        internal int SignatureContentSize;
        internal long SignatureOffset;
        internal SignatureProperties SignatureProperties;
        internal TimeStampProperties TimeStampProperties;

        int minimumVersionCode = 10;
#endif
#if STAGED009_DOC
        string explicitPdfVersion;

        /// <summary>
        /// Gets or sets the PDF version (e.g. "1.4") (EldeRaDocument.cs; there the default comes
        /// from the conformance level, here from PDF/A none: 1.3, raised to minimumVersionCode).
        /// </summary>
        public string PdfVersion
        {
            get
            {
                if (explicitPdfVersion != null)
                    return explicitPdfVersion;
                int ver = Math.Max(13, minimumVersionCode);
                return string.Format("{0}.{1}", ver / 10, ver % 10);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    explicitPdfVersion = null;
                else if (value.Length != 3 || (value[0] != '1' && value[0] != '2') || value[1] != '.' || !char.IsDigit(value[2]))
                    throw new System.Exception(string.Format("Invalid PdfVersion format (supported values are '1.0' through '2.9': {0}", value));
                else
                    explicitPdfVersion = value;
            }
        }

#endif
#if STAGED009_PL
        bool commentsEnabled;
        System.IO.Compression.CompressionLevel compressionLevel = System.IO.Compression.CompressionLevel.Fastest;
        DocumentInfo documentInfo;

#endif
#if STAGED009_DOC
        /// <summary>Gets or sets whether comments are written into the file (EldeRaDocument.cs).</summary>
        public bool WriteComments
        {
            get { return commentsEnabled; }
            set { commentsEnabled = value; }
        }

        /// <summary>Gets or sets the compression of streams (EldeRaDocument.cs).</summary>
        public System.IO.Compression.CompressionLevel CompressionLevel
        {
            get { return compressionLevel; }
            set { compressionLevel = value; }
        }

        /// <summary>Gets or sets the document information (EldeRaDocument.cs).</summary>
        public DocumentInfo DocumentInfo
        {
            get { return documentInfo; }
            set { documentInfo = value; }
        }

#endif
#if STAGED009_PL
        /// <summary>The parser of the loaded file (pl.cs).</summary>
        internal Fonts.PdfCrossRefParser incrementalState;

        /// <summary>The objects of the loaded file by number (pl.cs).</summary>
        internal Fonts.ObjectPool objectPool;

#endif
#if STAGED009_3
        /// <summary>The object of a number; null when the pool has none (EldeRaDocument.3.cs).</summary>
        internal Spec.IPdfObject GetObjectById(Spec.PdfObjID id) => (objectPool?.Find(id) as Fonts.IndirectObjectRef)?.Resolve();
#endif
    }

#if STAGED009_8
    /// <summary>
    /// The state of a merge of documents. It stands in EldeRaDocument.8.cs; while that file is out
    /// of the build the object map below (the same members there) keeps copies unique, and
    /// leaves this file when EldeRaDocument.8.cs comes in.
    /// </summary>
    public partial class MergeDocumentsData
    {
        /// <summary>The document merged into (EldeRaDocument.8.cs).</summary>
        public EldeRaDocument Doc;

        /// <summary>Keyed by source object; each copied object is registered once.</summary>
        internal readonly System.Collections.Generic.Dictionary<Spec.IPdfObject, Spec.IPdfObject> objectMap = new System.Collections.Generic.Dictionary<Spec.IPdfObject, Spec.IPdfObject>();

        internal void RegisterMapping(Spec.IPdfObject source, Spec.IPdfObject dest)
        {
            objectMap.Add(source, dest);
        }

        internal bool TryGetMapped(Spec.IPdfObject source, out Spec.IPdfObject dest)
        {
            return objectMap.TryGetValue(source, out dest);
        }
    }
#endif
}

namespace GrapeCity.Documents.Pdf
{
#if STAGED009_8
    /// <summary>
    /// Options used to decrypt a password protected document. The members stand in
    /// EldeRaDocument.8.cs; this copy of them leaves when that file comes in.
    /// </summary>
    public partial class DecryptionOptions
    {
        internal Fonts.PasswordValue password;
        private bool _throwExceptionIfInvalidPassword = true;
        private bool _throwExceptionIfUnsupportedSecurityOptions = true;

        /// <summary>Gets or sets the password as a string.</summary>
        public string StringPassword
        {
            get => password?.StringValue;
            set => password = Fonts.PasswordValue.FromString(value);
        }

        /// <summary>Gets or sets the password as an array of bytes.</summary>
        public byte[] BytesPassword
        {
            get => password?.BytesValue;
            set => password = Fonts.PasswordValue.FromBytes(value);
        }

        /// <summary>Gets or sets a value indicating whether to throw an exception if the password is invalid.</summary>
        public bool ThrowExceptionIfInvalidPassword
        {
            get => _throwExceptionIfInvalidPassword;
            set => _throwExceptionIfInvalidPassword = value;
        }

        /// <summary>Gets or sets a value indicating whether to throw an exception if the security options are not supported.</summary>
        public bool ThrowExceptionIfUnsupportedSecurityOptions
        {
            get => _throwExceptionIfUnsupportedSecurityOptions;
            set => _throwExceptionIfUnsupportedSecurityOptions = value;
        }
    }
#endif
}
