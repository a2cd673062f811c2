/*
 * Saves the document as PDF and holds the document-wide state that saving and the rest of the
 * class share. The constructor resolves a licence key and resets every setting to its default.
 * SaveInternal checks the signature and time-stamp options and chooses a linearized, incremental
 * or plain writer. It then writes the header or appends to the source bytes, runs PrepareForSave,
 * and writes the body, followed by a cross-reference table or stream. The shared state is
 * streamWriter, Handle, CrossReferences, PreviousXRefOffset and the signature offsets. A finally
 * block always runs ReleaseSaveState and returns Handle to None, so a failed save does not block
 * the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Log;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Recognition;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// 代表PDF文档及其构成。
    /// </summary>
    public partial class EldeRaDocument
    {
        private const int BufferSize = 16;
        internal const int UnlimitedObjectLimit = 2147483647;
        private const bool DefaultFlag = false;
        #region document

        /// <summary>
        /// Progress is re-reported only when it has moved by more than this fraction. For example,
        /// with 100 pages and images the first report after the start comes at the sixth item
        /// (0.06).
        /// </summary>
        private const float LongOperationThreshold = 5f / 100;

        private const CompressionLevel DefaultCompression = CompressionLevel.Fastest;
        private const PaperKind DefaultPaperKind = PaperKind.Letter;

        private const FontEmbedMode DefaultFontEmbedMode = FontEmbedMode.EmbedSubset;
        private const FontEmbedMode NoFontEmbedMode = FontEmbedMode.NotEmbed;

        private const PdfFontFormat DefaultFontFormat = PdfFontFormat.Type0AutoOneByteEncoding;

        private const bool DefaultPreserveFlag = false;

        private const string XmlDeclaration = "<?xml version=\"1.0\"?>";

        /// <summary>
        /// The constructor uses one of these two keys when the caller passes no key, depending on
        /// whether the calling assembly is in design time.
        /// </summary>
        private static string runtimeLicenseKey;
        private static string designTimeLicenseKey;
        /// <summary>
        /// ThreadStatic gives each thread its own provider, so documents used on different threads
        /// do not share it.
        /// </summary>
        [ThreadStatic]
        private static GrapeCity.Documents.Pdf.Text.ICMapProvider cMapProvider;
        /// <summary>
        /// Public but hidden from editor browsing. Being ThreadStatic, each thread has its own log.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        [ThreadStatic]
        public static Log.Log ParserLog;
        internal static int? PendingObjectId;

        PdfImageHandlerCollection imageHandlers;
        Dictionary<ColorKey, ColorValue> colorCache;
        internal Dictionary<ObjectKey, ExtGStateResource> ResourceHandlerMap;
        FontHandlerCollection fontHandlerList;
        /// <summary>
        /// Starts as EmbedSubset here. InitializeDocument sets it to the same default again, while
        /// fontEmbedSetting is set to NotEmbed there.
        /// </summary>
        FontEmbedMode fontEmbedMode = DefaultFontEmbedMode;
        FontEmbedMode fontEmbedSetting;
        PdfFontFormat fontFormat;
        GrapeCity.Documents.Text.Utf32CodeSet formUtf32Set;
        GrapeCity.Documents.Text.IFontCollection fontCollection;

        ImageOptions imageSettings;
        DocumentInfo documentInfo;
        Security.Security securityModule;
        FileID fileIdentifier;

        bool commentsEnabled;
        CompressionLevel compressionLevel = DefaultCompression;
        private System.Drawing.SizeF pageDimensions;
        PaperKind paperSize;
        bool isLandscape;
        /// <summary>
        /// Holds the version as ten plus the minor digit, so 10 stands for 1.0 and 17 for 1.7.
        /// UpdateMinorVersion only ever raises it.
        /// </summary>
        int minimumVersionCode = 10;
        bool useSingleWriteOperationWithStreams;
        bool namedDestsAsNames;
        internal XRefTable CrossReferences;
        internal Writer.PdfDocStreamWriter streamWriter;
        internal DocumentMode Handle;
        Stream outputStream;
        internal bool IsIncrementalUpdate;
        internal bool IsLinearizedSave;
        /// <summary>
        /// 0 means no object streams, 256 caps each object stream when Multiple is chosen, and
        /// int.MaxValue lets one stream take every eligible object.
        /// </summary>
        internal int ObjectStreamLimit;

        internal PdfStreamHandling StreamHandling;
        /// <summary>
        /// Increased once per PrepareForSave and passed to the UpdateObjID calls of pages, fields,
        /// outlines, embedded files and threads.
        /// </summary>
        internal int SaveGeneration;
        internal int SaveCount;
        /// <summary>
        /// Stays -1 until a cross-reference section is written. It then holds that section's start,
        /// which an incremental save writes as Prev.
        /// </summary>
        internal long PreviousXRefOffset;
        internal ObjectTracker ObjectTracker;
        private ContentStore contentStoreValue;
        RecognitionOptions recognitionSettings = AdvancedRecognitionOptions.Default;
        int progressCount;
        int progressTotal;
        float progressValue;
        LongOperationEventHandler savingDocumentHandler;

        /// <summary>
        /// A shared colour-space array: Pattern with DeviceRGB as its base space.
        /// </summary>
        internal readonly PdfArrayWrapper arrayWrapper = new PdfArrayWrapper(
            new PdfArray(new IPdfObject[] { PdfName.Std.Pattern, PdfName.Std.DeviceRGB }));
        internal ObjectPool objectPool;
        internal PdfCrossRefParser incrementalState;
        internal List<EmbeddedFileStream> EmbeddedFileStreams;
        /// <summary>
        /// SaveInternal resets these three to -1. The signature is finalized only when all three
        /// have been set positive during writing.
        /// </summary>
        internal long PreviousSignatureOffset;
        internal int SignatureContentSize;
        internal long SignatureOffset;
        internal SignatureProperties SignatureProperties;
        internal TimeStampProperties TimeStampProperties;
        private LicenseValidator licenseValidator;

        #endregion document

        #region constructor
        /// <summary>
        /// 初始化 EldeRaDocument 类型的新实例。
        /// </summary>
        /// <param name="licenseKey">用来试用和购买的许可证密钥。</param>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public EldeRaDocument(string licenseKey = null)
        {
            // NoInlining on the constructor keeps GetCallingAssembly reporting the user's
            // assembly; inlining the constructor into a caller would change which assembly that
            // is.
            var callingAssembly = global::System.Reflection.Assembly.GetCallingAssembly();
            var isDesignTime = LicenseHelper.IsDesignTime(callingAssembly, true);
            // A null key falls back to the static design-time or runtime key. A non-null key, even
            // an empty one, is used as given.
            if (licenseKey == null)
            {
                if (isDesignTime)
                {
                    licenseKey = designTimeLicenseKey;
                }
                else
                {
                    licenseKey = runtimeLicenseKey;
                }
            }
            // The licence is checked before any state is built, and the validator keeps the
            // resolved key together with the calling assembly.
            LicenseHelper.CheckLicense(isDesignTime, licenseKey, true);
            licenseValidator = new LicenseValidator(licenseKey, callingAssembly);
            InitializeDocument();
        }

        private void InitializeDocument()
        {
            // The object pool and cross-reference table are created before the handler
            // collections, the security module and the catalog, all of which receive this
            // document. Clear runs last, after the catalog exists.
            objectPool = new ObjectPool(this);
            contentStoreValue = FontMatcher.Instance;
            commentsEnabled = false;
            PreviousXRefOffset = -1;
            compressionLevel = DefaultCompression;
            fontEmbedMode = DefaultFontEmbedMode;
            fontEmbedSetting = NoFontEmbedMode;
            // 612 by 792 points is 8.5 by 11 inches at 72 points per inch, which matches the
            // Letter default.
            pageDimensions = new System.Drawing.SizeF(612, 792);
            isLandscape = false;
            paperSize = DefaultPaperKind;
            CrossReferences = new XRefTable(this);
            colorCache = new Dictionary<ColorKey, ColorValue>();
            ResourceHandlerMap = new Dictionary<ObjectKey, ExtGStateResource>();
            imageHandlers = new Graphics.Images.PdfImageHandlerCollection(this);
            fontHandlerList = new FontHandlerCollection(this);
            imageSettings = new ImageOptions();
            securityModule = new Security.Security(this);
            Catalog = new DocumentCatalog(this);
            #region doc scope var clear
            Clear();
            #endregion
        }

        private void WriteHeader()
        {
            // The header marker, the version from PdfVersion, an end of line and then the binary
            // comment start every full save. Incremental saves skip this.
            streamWriter.Write(MaskConstants.PdfHeader);
            streamWriter.Write(PdfVersion);
            streamWriter.Write(MaskConstants.Eol);
            streamWriter.Write(MaskConstants.BinaryComment);
        }

        private void PrepareForSave()
        {
            // Brings every catalog part into a writable state before any object is written.
            // WriteDocumentBody calls this again on its own, and SaveInternal also calls it before
            // writing.
            Catalog.EnsurePageMode();
            // Only a loaded document (incrementalState set) gets its structure tree ensured here.
            if (incrementalState != null)
                Catalog.EnsureStructTree();
            // The structure tree writes its elements' tags and rebuilds its parent tree.
            Catalog.StructTreeRoot.SaveParentTree();
            if (ConformanceLevel != PdfAConformanceLevel.None)
                Catalog.EnsurePdfAOutputIntent();

            // A new generation on every pass lets UpdateObjID tell this save apart from earlier
            // ones.
            SaveGeneration++;
            foreach (var page in Catalog._allPages.Items)
            {
                // Drawing on a page whose Graphics was never disposed goes into its content first.
                page.FlushGraphics();
                page.UpdateObjID(SaveGeneration);
            }

            foreach (var fd in Catalog.AcroForm.Fields)
            {
                fd.UpdateObjID(SaveGeneration);
            }
            Catalog.RefreshOutlinePage(SaveGeneration);

            Catalog._embeddedFileDictionary.UpdateObjID(SaveGeneration);

            foreach (var article in Catalog.Threads)
            {
                article.UpdateObjID(SaveGeneration);
            }

            Catalog.AcroForm.PrepareForWrite();
            Catalog._allPages.Update();

            // 搜集所有页面关联的注释
            var annotationSet = new HashSet<Annotations.AnnotationBase>();
            // Annotations are gathered into a set first, so an annotation listed on several pages
            // is prepared only once.
            foreach (var page in Catalog._allPages.Items)
            {
                foreach (var annotation in page.Annotations)
                {
                    annotationSet.Add(annotation);
                }
            }

            // 准备注释
            foreach (var annotationBase in annotationSet)
            {
                annotationBase.PrepareToWrite();
            }

            // Each font handler prepares its font before writing.
            foreach (var handler in FontHandlers)
            {
                handler.PrepareFontTK();
            }

            // A linearized file needs the pages that destinations point to prepared before
            // writing, for both the Dests dictionary and the Names tree.
            if (Linearized)
            {
                foreach (IDestination kv in Catalog.Dests.TypedDestinations.Values)
                {
                    var pdfWrapper = kv as Destination;
                    pdfWrapper?.PrepareRefPageToWrite(this);
                }
                foreach (IDestination kv in Catalog.Names.Destinations.Entries.Values)
                {
                    var pdfWrapper = kv as Destination;
                    pdfWrapper?.PrepareRefPageToWrite(this);
                }
            }

            Catalog._optionalContent.PrepareToWrite();
            Catalog._jsscript.PrepareToWrite();

            Catalog.CollectOutlineObjects();

            Catalog._embeddedFileDictionary.PrepareToWrite();

            Catalog.Threads.PrepareToWrite();
        }

        private void ReleaseSaveState()
        {
            // Runs in SaveInternal's finally block, after success or failure, to merge shared
            // resources back into the document and ensure the fields.
            CrossReferences.MergeSharedResourcesToDocument();
            Catalog.EnsureFields();
        }

        private void WriteXRefTable()
        {
            // The offset is taken before the "xref" keyword, because startxref and a later Prev
            // must point at the keyword itself.
            long startxref = streamWriter.GetPosition();
            streamWriter.Write(MaskConstants.XRef);
            streamWriter.Write(MaskConstants.Eol);

            // The return value is used as the exclusive end of the run that starts at object 1. It
            // becomes the count of the first subsection, which also holds the free entry for
            // object 0.
            int firstObjID = CrossReferences.PostIncFreeListHead(1);
            streamWriter.Write("0 ");
            streamWriter.WriteIntValue(firstObjID);
            streamWriter.Write(MaskConstants.Eol);

            streamWriter.Write("0000000000 65535 f "); // PDF spec(1.7): 20 bytes with the end of line
            streamWriter.Write(MaskConstants.Eol);

            // Writes one entry for each object from 1 up to the end of that first run.
            for (int i = 1; i < firstObjID; ++i)
            {
                streamWriter.WriteCrossRefTableItem(i);
            }

            int count = CrossReferences.Count;
            // Each pass jumps to the next object that is present with VisitCountAsc, finds where
            // its run ends, and writes one subsection. For example, if the calls return run end 6,
            // next object 9 and run end 11, the subsections are "0 6" and "9 2".
            while (firstObjID < count)
            {
                firstObjID = CrossReferences.VisitCountAsc(firstObjID);
                if (firstObjID >= count) break;
                int firstId = firstObjID;
                firstObjID = CrossReferences.PostIncFreeListHead(firstObjID);   //查找下一个不为Null的对象ID
                streamWriter.WriteIntValue(firstId);
                streamWriter.WriteByte(0x20);
                // The subsection count is the run's end minus its first id.
                streamWriter.WriteIntValue(firstObjID - firstId);
                streamWriter.Write(MaskConstants.Eol);
                for (int i = firstId; i < firstObjID; ++i)
                {
                    streamWriter.WriteCrossRefTableItem(i);
                }
            }

            // An Encrypt reference is passed only when the encryption slot has a real object id;
            // -1 means none.
            int encryptObjID;
            if (securityModule.EncryptHandlerSlot != null && !securityModule.EncryptHandlerSlot.ObjID.IsEmpty())
                encryptObjID = securityModule.EncryptHandlerSlot.ObjID.ID;
            else
                encryptObjID = -1;

            // Prev is passed only for an incremental update; -1 leaves it out. Size is the full
            // table count, not the number of entries written.
            streamWriter.WriteCrossRefTableTrailer(startxref, CrossReferences.Count,
                IsIncrementalUpdate ? PreviousXRefOffset : -1, Catalog.ObjID.ID,
                encryptObjID, true, true, 0);
            // Kept, so the next incremental save can chain back to this section.
            PreviousXRefOffset = startxref;
        }

        private static int BytesNeeded(long value)
        {
            // Counts the bytes needed to hold the value, e.g. 255 gives 1, 256 gives 2 and 70000
            // gives 3. Zero or a negative value gives 0, so callers must handle that case.
            int bytes = 0;
            while (value > 0)
            {
                bytes++;
                value >>= 8;
            }
            return bytes;
        }

        private void WriteXRefStream()
        {
            // The cross-reference stream is an object itself, and startxref points at where that
            // object begins.
            long startxref = streamWriter.GetPosition();
            streamWriter.BeginObj("Cross-Reference Stream", false);
            var indexArray = new List<int>();
            using (var memoryStream = new MemoryStream())
            {
                var count = CrossReferences.Count;
                // The writer's list of object streams. Their count decides whether type-2 entries
                // appear, and thus whether a type column is needed.
                var objectStreams = streamWriter.WriteDataList;
                var maxObjectIndex = CrossReferences.GetMaxObjectIndex();
                var maxContentPosition = CrossReferences.GetMaxOffset();
                var maxStreamObjID = objectStreams.Count > 0 ? objectStreams[objectStreams.Count - 1].ObjID : 0;
                var maxStreamCount = objectStreams.Count > 0 ? objectStreams[0].ObjectCount : 0;
                for (int i = 1; i < objectStreams.Count; i++)
                {
                    maxStreamCount = Math.Max(maxStreamCount, objectStreams[i].ObjectCount);
                }

                // The second field holds either a byte offset or an object-stream number, so its
                // width must fit the larger of the two.
                long maximum = Math.Max(maxStreamObjID, maxContentPosition);
                // Width in bytes of the second xref-stream field, wide enough for both the largest
                // byte offset and the largest object-stream number. Example: a maximum of 70000
                // needs 17 bits, so 3 bytes.
                var offsetBytes = BytesNeeded(maximum);

                int typeBytes = 0, objIdBytes = 0;
                // With object streams, a one-byte type column is written. The third field must
                // then fit both the largest index inside a stream (ObjectCount minus one) and
                // maxObjectIndex.
                if (objectStreams.Count > 0)
                {
                    typeBytes = 1;
                    maximum = Math.Max(maxStreamCount - 1, maxObjectIndex);
                    // Zero needs no bytes, so a single byte is used when every index and
                    // generation is zero.
                    if (maximum <= 0)
                        objIdBytes = 1;
                    else
                        objIdBytes = BytesNeeded(maximum);
                }
                else if (maxObjectIndex > 0)
                {
                    // With no object streams the type column has width 0, which PDF reads as type
                    // 1 for every entry. A third-field width of 0, as when maxObjectIndex is 0,
                    // makes every generation read as 0.
                    objIdBytes = BytesNeeded(maxObjectIndex);
                }

                // Builds contiguous runs the same way as the table writer. Each run adds a
                // first-id/count pair to Index, and its entries go into the binary rows.
                for (int i = 1; i < count;)
                {
                    i = CrossReferences.VisitCountAsc(i);
                    if (i >= count) break;
                    int firstId = i;
                    i = CrossReferences.PostIncFreeListHead(i);   //查找下一个不为Null的对象ID

                    indexArray.Add(firstId);
                    indexArray.Add(i - firstId);

                    for (int k = firstId; k < i; ++k)
                    {
                        XRefTable.XRefEntry item = CrossReferences.GetEntry(k);
                        // A negative StreamIndex marks an object written directly to the file. Its
                        // row holds the type when a type column exists, then the byte offset, then
                        // the generation (0 when the entry has no object).
                        if (item.StreamIndex < 0)   // 直接对象
                        {
                            var offset = item.Offset;
                            var obj = item.Object;
                            var gen = (obj == null ? 0 : obj.ObjID.Gen);
                            if (typeBytes > 0)
                                memoryStream.WriteByte(1); //1 表示直接写入
                            GeneralHelpers.WriteBigEndian(memoryStream, offset, offsetBytes);
                            if (objIdBytes > 0)
                                GeneralHelpers.WriteBigEndian(memoryStream, gen, objIdBytes);
                        }
                        else
                        {
                            // For an object inside an object stream, Offset holds its index in
                            // that stream. The row is type 2, the stream's object number, then
                            // that index.
                            var objID = item.Offset;
                            var idx = objectStreams[item.StreamIndex].ObjID;
                            memoryStream.WriteByte(2);    //2表示 在文档对象流中, item.Offset表示索引
                            GeneralHelpers.WriteBigEndian(memoryStream, idx, offsetBytes);
                            GeneralHelpers.WriteBigEndian(memoryStream, objID, objIdBytes);
                        }
                    }
                }
                // Type, Index, W, Size, optional Prev, Root, Info, optional Encrypt and ID form
                // the stream dictionary, which also acts as the trailer.
                streamWriter.BeginDict();
                streamWriter.AddDictEntry(PdfName.Std.Type, PdfName.Std.XRef);
                streamWriter.AddDictEntry(PdfName.Std.Index, indexArray);
                // The widths must match exactly the byte counts written into each row above, or
                // readers will split the rows wrongly.
                streamWriter.AddDictEntry(PdfName.Std.W, new int[] { typeBytes, offsetBytes, objIdBytes });
                streamWriter.AddDictEntry(PdfName.Std.Size, CrossReferences.Count);

                if (IsIncrementalUpdate)
                    streamWriter.AddDictEntry(PdfName.Std.Prev, PreviousXRefOffset);

                if (Catalog.ObjID.ID > 0)
                    streamWriter.AddDictEntryObjRef(PdfName.Std.Root, Catalog.ObjID.ID);

                streamWriter.AddDictEntry(PdfName.Std.Info, documentInfo);

                if (securityModule.EncryptHandlerSlot != null)
                {
                    if (!securityModule.EncryptHandlerSlot.ObjID.IsEmpty())
                    {
                        streamWriter.AddDictEntryObjRef(PdfName.Std.Encrypt, securityModule.EncryptHandlerSlot.ObjID);
                    }
                }
                streamWriter.AddDictEntry(PdfName.Std.ID, fileIdentifier);
                // When compression is on, the rows are PNG-Up predicted and flate-compressed.
                // Columns is the row width in bytes, so each row is predicted from the row above.
                if (compressionLevel != CompressionLevel.NoCompression)
                {
                    // GetBuffer can be longer than the data, so the real Length is passed along
                    // with it.
                    using (var stream = new MemoryStream(PredictorCodec.EncodePngUpRows(memoryStream.GetBuffer(), (int)memoryStream.Length, typeBytes + offsetBytes + objIdBytes)))
                    {
                        var dict = new PdfDict();
                        dict.Set(PdfName.Std.Predictor, PdfNumber.Std.V12);
                        dict.Set(PdfName.Std.Columns, new PdfNumber(typeBytes + offsetBytes + objIdBytes));

                        streamWriter.EndStream(stream, PdfName.Std.FlateDecode, dict, true,
                                EncryptionStreamType.CrossReferenceStream, true);
                    }
                }
                else
                {
                    // Without compression, the raw rows are written from the start of the buffer.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    streamWriter.EndStream(memoryStream, null, null, true,
                                EncryptionStreamType.CrossReferenceStream, true);
                }
                streamWriter.EndObj();
            }

            // startxref, the stream's offset and the end-of-file marker close the file or the
            // appended update.
            streamWriter.Write(MaskConstants.StartXRef);
            streamWriter.Write(MaskConstants.Eol);
            streamWriter.WriteLongValue(startxref);
            streamWriter.Write(MaskConstants.Eol);
            streamWriter.Write(MaskConstants.Eof);
            streamWriter.Write(MaskConstants.Eol);
            // Kept as the Prev for a later incremental save.
            PreviousXRefOffset = startxref;
        }

        private void WriteDocumentBody()
        {
            PrepareForSave();

            // The document info, metadata, fields and pages are written before the referenced
            // objects and the catalog. The file identifier is written last, before the
            // cross-reference section.
            streamWriter.Write(documentInfo);
            streamWriter.Write(Catalog.Metadata);
            foreach (var fd in Catalog.AcroForm.Fields)
                streamWriter.Write(fd);
            streamWriter.Write(Catalog._allPages);
            Catalog.WriteReferencedObjects(streamWriter);
            streamWriter.Write(Catalog.AcroForm);
            streamWriter.Write(Catalog.GetDestsObject());
            streamWriter.Write(Catalog.GetNamesObject());
            streamWriter.Write(Catalog._embeddedFileDictionary);
            streamWriter.Write(Catalog.GetPageLabelsObject());
            streamWriter.Write(Catalog.Threads);
            streamWriter.Write(Catalog.GetMarkInfoObject());
            streamWriter.Write(Catalog.OpenAction);
            streamWriter.Write(Catalog._optionalContent);
            streamWriter.Write(Catalog._jsscript);

            streamWriter.Write(securityModule.EncryptHandler);
            streamWriter.Write(Catalog);
            streamWriter.Write(fileIdentifier);
            // Runs only when object streams were used.
            if (streamWriter.WriteDataList.Count > 0)
                streamWriter.DeleteContentReferenceToIndirectObjects();

            // Object streams need type-2 entries, which only a cross-reference stream can hold. An
            // incremental update of a source read from a stream keeps that form; every other save
            // uses the classic table.
            if (streamWriter.WriteDataList.Count > 0 || (IsIncrementalUpdate && incrementalState != null && incrementalState.XrefMode == PdfCrossRefParser.XrefSource.Stream))
                WriteXRefStream();
            else
                WriteXRefTable();
        }

        private void SaveInternal(SignatureProperties signature, TimeStampProperties timeStamp, Stream outputStream, SavePdfOptions options)
        {
            // Saving in full over the very stream the document was loaded from is refused; only an
            // incremental update may target it.
            if (incrementalState != null && incrementalState.SourceStream == outputStream && options.Mode != SaveMode.IncrementalUpdate)
            {
                throw new InvalidOperationException(Localization.Strings.OutputStreamNotBeSameAsSourceStream);
            }

            // Handle is None except during a save, so a save that starts inside another save
            // throws here.
            if (Handle != DocumentMode.None)
            {
                throw new InvalidOperationException();
            }

            // Without a valid licence the pages get the trial notice, as they do when saved as images.
            ApplyTrialWatermark();

            if (signature != null)
            {
                if (signature.SignatureField != null)
                {
                    if (signature.SignatureField.Doc != this)
                    {
                        throw new ArgumentException(
                            "SignatureProperties.SignatureField should belong to the signed document.");
                    }
                }

                if (signature.SignatureBuilder == null)
                {
                    throw new ArgumentException(
                        "SignatureProperties.SignatureBuilder should not be null.");
                }
            }

            if (timeStamp != null)
            {
                if (timeStamp.SignatureField != null)
                {
                    if (timeStamp.SignatureField.Doc != this)
                    {
                        throw new ArgumentException(
                            "TimeStampProperties.SignatureField should belong to the signed document.");
                    }
                }

                if (timeStamp.TimeStamp == null)
                {
                    throw new ArgumentException(
                        "TimeStampProperties.TimeStamp should not be null.");
                }
            }

            // Linearized mode is taken from the options. Incremental mode is honoured only once
            // SaveCount is positive; otherwise the whole file is written.
            IsLinearizedSave = options.Mode == SaveMode.Linearized;

            if (SaveCount > 0)
                IsIncrementalUpdate = options.Mode == SaveMode.IncrementalUpdate;
            else
                IsIncrementalUpdate = false;

            StreamHandling = options.PdfStreamHandling;

            {
                // Object streams stay off when an incremental update appends to a source whose
                // cross-reference section was a classic table. Otherwise, Multiple caps each
                // stream at 256 objects and the other mode uses one unlimited stream.
                ObjectStreamLimit = 0;
                if (options.UseObjectStreams != UseObjectStreams.None)
                {
                    if (!IsIncrementalUpdate
                        || incrementalState == null || incrementalState.XrefMode == PdfCrossRefParser.XrefSource.Stream)
                    {
                        if (options.UseObjectStreams == UseObjectStreams.Multiple)
                            ObjectStreamLimit = 256;
                        else
                            ObjectStreamLimit = int.MaxValue;
                    }
                }
            }

            if (signature != null)
            {
                var sigField = signature.SignatureField;
                // Without a given field, a field named SignatureHolder with no widget pages or
                // widgets is added to the form, and the properties are pointed at it.
                if (sigField == null)
                {
                    sigField = new SignatureField()
                    {
                        Name = "SignatureHolder",
                    };
                    sigField.Widget.Pages.Clear();
                    sigField.Widgets.Clear();
                    Catalog.AcroForm.Fields.Add(sigField);
                    signature.SignatureField = sigField;
                }
                else if (signature.SignatureAppearance != null && sigField.Widgets.Count > 0)
                {
                    // An existing field with a custom appearance gets its first widget redrawn
                    // with the signature appearance before writing.
                    var widget = sigField.Widgets[0];
                    var appearance = widget.SetFormXObject();
                    appearance.Graphics.DrawSignatureAppearance(appearance.Bounds, widget.BackColor, widget.Border, signature);
                    if (widget.UpdateAppearances(appearance))
                        widget.NotifyAppearanceChanged();
                }

                SignatureProperties = signature;
                PreviousSignatureOffset = -1;
                SignatureContentSize = -1;
                SignatureOffset = -1;
            }

            if (timeStamp != null)
            {
                var sigField = timeStamp.SignatureField;
                if (sigField == null)
                {
                    sigField = new SignatureField()
                    {
                        Name = "SignatureHolder",
                    };
                    // A time stamp without a field gets a zero-sized widget on the first page, so
                    // the document needs at least one page here.
                    sigField.Widget.Page = this.Pages[0];
                    sigField.Widget.Rect = default;
                    Catalog.AcroForm.Fields.Add(sigField);
                    timeStamp.SignatureField = sigField;
                }
                else if (timeStamp.SignatureAppearance != null && sigField.Widgets.Count > 0)
                {
                    var widget = sigField.Widgets[0];
                    var appearance = widget.SetFormXObject();
                    appearance.Graphics.DrawTimeStampAppearance(appearance.Bounds, widget.BackColor, widget.Border, timeStamp);
                    if (widget.UpdateAppearances(appearance))
                        widget.NotifyAppearanceChanged();
                }

                TimeStampProperties = timeStamp;
                PreviousSignatureOffset = -1;
                SignatureContentSize = -1;
                SignatureOffset = -1;
            }

            // Handle is set before the writer is built, and the finally block below always resets
            // it.
            Handle = DocumentMode.Saving;
            if (IsLinearizedSave)
                streamWriter = new LinearizedStreamWriter(this, outputStream);
            else if (IsIncrementalUpdate)
                streamWriter = new IncrementalStreamWriter(this, outputStream);
            else
                streamWriter = new Writer.PdfDocStreamWriter(this, outputStream);

            try
            {
                if (Handle != DocumentMode.Prepared)
                {
                    PrepareForSave();
                }

                // The cross-reference table is reset before anything is written.
                CrossReferences.ResetForSave();
                if (IsIncrementalUpdate)
                {
                    // An empty output stream that differs from the source first receives a copy of
                    // the source bytes. Otherwise, writing continues at the output's end, so the
                    // update is appended.
                    if (incrementalState != null && incrementalState.SourceStream != outputStream && outputStream.Length <= 0)
                    {
                        incrementalState.SourceStream.Seek(0, SeekOrigin.Begin);
                        BitFlags.CopyTo(incrementalState.SourceStream, outputStream, false);
                    }
                    else
                    {
                        outputStream.Seek(0, SeekOrigin.End);
                    }

                    // An end of line separates the appended section from the bytes before it.
                    streamWriter.Write(MaskConstants.Eol);
                    if (securityModule.DecryptHandler != null)
                    {
                        // In an incremental update, the handler used for decrypting becomes the
                        // encryption slot, so appended objects use the same encryption as the
                        // source.
                        securityModule.EncryptHandlerSlot = securityModule.DecryptionHandler;
                    }
                }
                else
                {
                    // A full save writes a new header and sets up encryption again, unless
                    // decryption of the source failed.
                    WriteHeader();
                    var sh = securityModule.EncryptHandler;
                    if (sh != null && securityModule.DecryptionState != DecryptionStatus.Failed)
                    {
                        sh.Initialize(this);
                    }
                }

                GrapeCity.Documents.Pdf.Security.Signature sig = null;
                object szs = null;

                if (signature != null)
                {
                    // The builder supplies the filter names and the size reserved for the
                    // signature contents, plus a state object passed to FinalizeSignature after
                    // writing.
                    signature.SignatureBuilder.Prepare(this, out var sigFilterName, out var subFilter,
                        out SignatureContentSize, out szs);
                    sig = new Security.Signature(this)
                    {
                        Filter = sigFilterName,
                        SubFilter = subFilter,
                        Name = signature.SignerName,
                        SigningTime = (PdfDateTime?)signature.SigningDateTime,
                        Location = signature.Location,
                        Reason = signature.Reason,
                        ContactInfo = signature.ContactInfo,
                    };
                    signature.SignatureField.SetSign(sig);
                    // Locked fields are marked through the callback, and a FieldMDP reference
                    // listing them is added to the signature.
                    if (signature.SignatureField is SignatureField signatureField
                        && signatureField.LockedFields != null)
                    {
                        signatureField.LockedFields.ForEach(Catalog.AcroForm.Fields, Callbacks.Instance.LockField);
                        var reference = GrapeCity.Documents.Pdf.Security.Signature.CreateSignatureReference(
                            PdfName.Std.MD5, signatureFilterName,
                            PdfNumber.Std.V0, PdfNumber.Std.V0, PdfName.Std.FieldMDP,
                            GrapeCity.Documents.Pdf.Security.Signature.CreateFieldLockDict(signatureField.LockedFields));
                        sig.AddReference(reference);
                    }

                    // Access permissions add a DocMDP reference to the signature.
                    if (signature.DocumentAccessPermissions != null)
                    {
                        var reference = GrapeCity.Documents.Pdf.Security.Signature.CreateSignatureReference(
                            PdfName.Std.MD5, signatureFilterName,
                            PdfNumber.Std.V0, PdfNumber.Std.V0, PdfName.Std.DocMDP,
                            GrapeCity.Documents.Pdf.Security.Signature.CreateDocMdpDict(signature.DocumentAccessPermissions.Value));
                        sig.AddReference(reference);
                    }
                }
                else if (timeStamp != null)
                {
                    // When only a time stamp is given, 8192 bytes are reserved for its contents.
                    // When both a signature and a time stamp are passed, only the signature branch
                    // above builds the signature object.
                    SignatureContentSize = 8192;
                    sig = new Security.Signature(this)
                    {
                        Filter = "Adobe.PPKLite",
                        SubFilter = "ETSI.RFC3161",
                        Type = "DocTimeStamp",
                    };

                    timeStamp.SignatureField.SetSign(sig);
                }

                // The progress total is the number of pages plus images, and ReportSaveProgress
                // counts items against it. A report at 0 marks the start.
                if (savingDocumentHandler != null)
                {
                    progressCount = 0;
                    progressTotal = Catalog._allPages.Items.Count + imageHandlers.Count;
                    progressValue = 0;
                    OnSavingDocument(progressValue, false);
                }

                // Linearized output has its own body writer; every other mode goes through
                // WriteDocumentBody.
                if (IsLinearizedSave)
                    WriteLinearizedDocument();
                else
                    WriteDocumentBody();
                streamWriter.Flush();

                // Finalization needs the writer to have recorded the offsets and size of the
                // reserved contents. If any of them is still -1, the signature is left as written.
                if (sig != null && PreviousSignatureOffset > 0 &&
                    SignatureContentSize > 0 && SignatureOffset > 0)
                {
                    sig.FinalizeSignature(0, szs);
                }

                // A final report at 1 is sent if the threshold steps never reached completion.
                if (savingDocumentHandler != null && progressValue < 1)
                {
                    OnSavingDocument(1, false);
                }
            }
            finally
            {
                // Runs after success or an exception, so the writer and signature settings never
                // leak into the next save and Handle is free again.
                ReleaseSaveState();
                streamWriter = null;
                SignatureProperties = null;
                TimeStampProperties = null;
                Handle = DocumentMode.None;
            }
        }

        /// <summary>
        /// 触发<see cref="SavingDocument"/>事件
        /// </summary>
        /// <param name="progress">当前保存进度</param>
        /// <param name="canCancel">是否支持取消</param>
        /// <returns>返回<c>false</c>表示操作已被取消。</returns>
        protected virtual bool OnSavingDocument(float progress, bool canCancel)
        {
            // With no handler there is nothing to cancel, so the operation continues.
            if (savingDocumentHandler == null)
                return true;
            var ev = new LongOperationEventArgs(progress, canCancel);
            savingDocumentHandler(this, ev);
            // Returns false only when the event allowed cancelling and the handler set Cancel.
            // SaveInternal passes false for canCancel, so its saves never stop here.
            return !ev.CanCancel || !ev.Cancel;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        internal void ThrowIfDecryptionFailed()
        {
            // Throws when decryption of the loaded document has failed.
            if (securityModule.DecryptionStatus == DecryptionStatus.Failed)
                throw new PdfSecurityException(Localization.Strings.PdfSecurityExceptionDecryptionFailed);
        }

        internal void ReportSaveProgress()
        {
            // Progress is counted only when someone listens for it.
            if (savingDocumentHandler == null)
                return;

            progressCount++;
            // The fraction done so far; a report goes out only when it has moved past the
            // threshold since the last report.
            float progress = (float)progressCount / progressTotal;
            if (Math.Abs(progress - progressValue) > LongOperationThreshold)
            {
                progressValue = progress;
                OnSavingDocument(progressValue, false);
            }
        }

        /// <summary>
        /// 对文档中的每组关联文件调用指定的委托，委托返回<c>false</c>时停止。
        /// </summary>
        internal bool ForEachAssociatedFile(System.Func<AssociatedFiles, bool> predicate)
        {
            // The set makes sure each distinct group is passed to the predicate only once. Add
            // returns false for a group already seen, which skips it.
            var checkedRelationshipSet = new HashSet<AssociatedFiles>();
            if (Catalog.HasAssociatedFiles)
            {
                if (!predicate(Catalog.AssociatedFiles))
                    return false;
                checkedRelationshipSet.Add(Catalog.AssociatedFiles);
            }

            foreach (var page in Pages)
            {
                if (page.HasAssociatedFiles)
                {
                    var att = page.AssociatedFiles;
                    // The page's group is visited first, then those of its annotations, and any
                    // false result stops the whole walk.
                    if (checkedRelationshipSet.Add(att))
                    {
                        if (!predicate(att))
                            return false;
                    }
                }

                foreach (var annot in page.Annotations)
                {
                    if (annot.HasAssociatedFiles)
                    {
                        var att = annot.AssociatedFiles;
                        if (checkedRelationshipSet.Add(att))
                        {
                            if (!predicate(att))
                                return false;
                        }
                    }
                }
            }

            // Structure items and then the structure tree root receive the same set and predicate,
            // so groups already visited are skipped there too.
            if (!ForEachStructItem((fs) => fs.VisitAssociatedFiles(checkedRelationshipSet, predicate)))
                return false;
            return StructTreeRoot.ForEachAssociatedFile(predicate, checkedRelationshipSet);
        }

        internal bool ForEachStructItem(System.Func<PageResources, bool> act)
        {
            // One set is shared by the VisitResources calls of all pages. Any false result ends
            // the walk.
            var fileSpecSet = new HashSet<PageResources>();
            foreach (var page in Pages)
            {
                if (!page.VisitResources(act, fileSpecSet))
                    return false;
            }

            return true;
        }

        internal bool ForEachAnnotation(Func<Annotations.AnnotationBase, bool> act)
        {
            foreach (var page in Pages)
            {
                foreach (var annotation in page.Annotations)
                {
                    if (!act(annotation))
                        return false;
                }
            }

            // After the page annotations, only form-field widgets with no page are passed to the
            // callback; widgets that have a page are not passed in this loop.
            foreach (var item in Catalog.AcroForm.Fields)
            {
                if (item.Widgets.Count > 0)
                {
                    foreach (var item2 in item.Widgets)
                    {
                        if (item2.Page == null)
                        {
                            if (!act(item2))
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        internal void ForEachWidgetAppearance(Func<WidgetAnnotation, IPdfDict, PdfName, Graphics.IXObject, bool> g)
        {
            foreach (var p in Pages)
            {
                foreach (var annotation in p.Annotations)
                {
                    if (annotation is WidgetAnnotation wa)
                    {
                        // The lambda adds the widget to each appearance callback. Only widgets
                        // found among page annotations are visited.
                        wa.VisitAppearances((d, k, x) => g(wa, d, k, x));
                    }
                }
            }
        }

        internal void UpdateMinorVersion(string str)
        {
            // Reads only the third character of a version string such as "1.7", giving 10 + 7 =
            // 17, and keeps it when it is higher than the current value. A string shorter than
            // three characters throws.
            int version = 10 + str[2] - '0';
            if (version > minimumVersionCode)
            {
                minimumVersionCode = version;
            }
        }
        #endregion document
    }
}
