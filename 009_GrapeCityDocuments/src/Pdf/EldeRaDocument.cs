using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using System.IO.Compression;
using System.ComponentModel;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Articles;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Recognition;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Writer;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Pdf.Recognition.Structure;
using GrapeCity.Documents.Pdf.Actions;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Represents PDF document.
    /// </summary>
    public partial class EldeRaDocument
    {
        #region PdfAConformanceLevel Version
        /// <summary>
        /// Maps a PDF/A conformance level to the header version string, raised to
        /// minimumVersionCode when that is higher. Codes are the version times ten, so 14 becomes
        /// "1.4" and 17 becomes "1.7".
        /// </summary>
        internal string GetVersionString(PdfAConformanceLevel level)
        {
            int ver;
            switch (level)
            {
                case PdfAConformanceLevel.PdfA1a:
                case PdfAConformanceLevel.PdfA1b:
                    ver = 14;
                    break;
                case PdfAConformanceLevel.PdfA2a:
                case PdfAConformanceLevel.PdfA2b:
                case PdfAConformanceLevel.PdfA2u:
                case PdfAConformanceLevel.PdfA3a:
                case PdfAConformanceLevel.PdfA3b:
                case PdfAConformanceLevel.PdfA3u:
                    ver = 17;
                    break;
                case PdfAConformanceLevel.None:
                default:
                    ver = 13;
                    break;
            }
            // minimumVersionCode wins over the conformance level. For example, with PdfA1b (14)
            // and a minimum of 16 the result is "1.6".
            if (ver < minimumVersionCode)
                ver = minimumVersionCode;
            // Splits the two-digit code into major and minor parts. For example, 17 / 10 = 1 and
            // 17 % 10 = 7, which gives "1.7". A code of 100 or more would not give a single-digit
            // major part.
            return string.Format("{0}.{1}", ver / 10, ver % 10);
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Decides whether an object belongs in the current save pass. Null objects are never
        /// written.
        /// </summary>
        internal bool ShouldWriteObject(IPdfObject o)
        {
            if (o == null)
                return false;
            // Only objects stamped with the current SaveGeneration are written, or those carrying
            // the int.MaxValue marker. Objects from any other generation are skipped.
            if (o.DocID != SaveGeneration && o.DocID != int.MaxValue)
                return false;

            if (IsLinearizedSave)
                return !o.Empty;
            // In an incremental update, an object that came from the loaded file is written even
            // when it is empty. This lets it replace the earlier revision's copy. In linearized
            // and full saves, empty objects are always dropped.
            if (IsIncrementalUpdate)
                return o.WasLoaded || !o.Empty;
            return !o.Empty;
        }

        /// <summary>
        /// Returns a cached ColorValue for the key, building it once on first use. Keys that are
        /// equal share one instance, so callers must not mutate the returned value.
        /// </summary>
        internal ColorValue GetColorValue(ColorKey key)
        {
            ColorValue value;
            if (colorCache.TryGetValue(key, out value))
                return value;
            value = new ColorValue();
            // Alpha is stored as a byte (0–255) and scaled to the 0–1 range. For example, 128
            // becomes about 0.502. A missing alpha stays null rather than becoming 1.
            if (key.FillAlpha.HasValue)
                value.FillAlpha = key.FillAlpha.Value / 255f;
            else
                value.FillAlpha = null;
            if (key.StrokeAlpha.HasValue)
                value.StrokeAlpha = key.StrokeAlpha.Value / 255f;
            else
                value.StrokeAlpha = null;
            value.BlendMode = key.BlendMode;
            // Add, not an indexer set: this line is reached only after TryGetValue missed, so the
            // key cannot already be present.
            colorCache.Add(key, value);
            return value;
        }

        internal ContentStore ActiveContentStore
        {
            get { return contentStoreValue; }
            set { contentStoreValue = value; }
        }
        #endregion

        #region public methods

        #region Save
        /// <summary>
        /// Saves the PDF document to a file.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        public void Save(string fileName)
        {
            Save(fileName, SaveMode.Default);
        }

        /// <summary>
        /// Saves the PDF document to a stream.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        public void Save(Stream stream)
        {
            Save(stream, SaveMode.Default);
        }

        /// <summary>
        /// Saves the PDF document to a stream using the specified save mode.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="saveMode">The save mode.</param>
        public void Save(Stream stream, SaveMode saveMode)
        {
            Save(stream, new SavePdfOptions(saveMode, PdfStreamHandling.Copy, UseObjectStreams.None));
        }

        /// <summary>
        /// Saves the PDF document to a file using the specified save mode.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="saveMode">The save mode.</param>
        public void Save(string fileName, SaveMode saveMode)
        {
            Save(fileName, new SavePdfOptions(saveMode, PdfStreamHandling.Copy, UseObjectStreams.None));
        }

        /// <summary>
        /// Saves the PDF document to a stream using the specified options.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="saveOptions">The save options.</param>
        public void Save(Stream stream, SavePdfOptions saveOptions)
        {
            // A null options object falls back to SavePdfOptions.Default.
            if (saveOptions == null)
                saveOptions = SavePdfOptions.Default;
            // An incremental update of a document that was loaded (PreviousXRefOffset >= 0)
            // appends to the original bytes. Unless the saved incremental state still matches the
            // loaded xref offset, the target stream must already hold the original data, so an
            // empty stream is rejected.
            if (saveOptions.Mode == SaveMode.IncrementalUpdate && PreviousXRefOffset >= 0)
            {
                if (incrementalState == null || incrementalState.StartXrefOffset != PreviousXRefOffset)
                {
                    if (stream.Length <= 0)
                        throw new System.Exception(Strings.IncrementalUpdateRequiresOriginalData);
                }
            }
            SaveInternal(null, null, stream, saveOptions);
        }

        /// <summary>
        /// Saves the PDF document to a file using the specified options.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="saveOptions">The save options.</param>
        public void Save(string fileName, SavePdfOptions saveOptions)
        {
            if (saveOptions == null)
                saveOptions = SavePdfOptions.Default;
            // Incremental saves to an existing file open it read/write, so the update is appended
            // to that file's own bytes rather than to a truncated copy.
            if (saveOptions.Mode == SaveMode.IncrementalUpdate && File.Exists(fileName))
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
                    Save(stream, saveOptions);
            }
            else
            {
                // With no existing file and no retained incremental state, there are no original
                // bytes to append to, so an incremental save of a loaded document fails. This
                // check must come before FileMode.Create truncates the target.
                if (saveOptions.Mode == SaveMode.IncrementalUpdate && PreviousXRefOffset >= 0 && incrementalState == null)
                    throw new System.Exception(Strings.IncrementalUpdateRequiresOriginalData);
                using (var stream = new FileStream(fileName, FileMode.Create))
                    Save(stream, saveOptions);
            }
        }

        /// <summary>
        /// Saves the PDF document.
        /// </summary>
        /// <param name="fileName">The name of the file.</param>
        /// <param name="incrementalUpdate"><c>true</c> to save the PDF document incrementally, <c>false</c> to do complete save.</param>
        public void Save(string fileName, bool incrementalUpdate)
        {
            Save(fileName, incrementalUpdate ? SaveMode.IncrementalUpdate : SaveMode.Default);
        }

        /// <summary>
        /// Saves the PDF document.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="incrementalUpdate"><c>true</c> to save the PDF document incrementally, <c>false</c> to do complete save.</param>
        public void Save(Stream stream, bool incrementalUpdate)
        {
            Save(stream, incrementalUpdate ? SaveMode.IncrementalUpdate : SaveMode.Default);
        }
        #endregion Save

        /// <summary>
        /// Clears the PDF document.
        /// </summary>
        public void Clear()
        {
            // Resets the document to a blank state. A new random GUID serves as both file IDs, so
            // a cleared document never keeps the old identity.
            objectPool.Clear();
            m_ParsedObjects.Clear();
            SaveCount = 0;
            PreviousXRefOffset = -1;
            CrossReferences.Clear();
            imageHandlers.Clear();
            colorCache.Clear();
            ResourceHandlerMap.Clear();
            fontHandlerList.Clear();
            fileIdentifier = new FileID();
            Guid g = Guid.NewGuid();
            fileIdentifier.PermanentID = g.ToByteArray();
            // Both IDs start as the same byte array instance.
            fileIdentifier.ChangingID = fileIdentifier.PermanentID;
            ObjectTracker = null;
            imageSettings.Reset();
            documentInfo = new DocumentInfo();
            securityModule.Reset();
            incrementalState = null;
            Catalog.Reset3();
            // Version floor 10 means "1.0", so GetVersionString is not raised above the
            // conformance-level default.
            minimumVersionCode = 10;
            Handle = DocumentMode.None;
        }

        #endregion

        #region GetLogicalStructure

        /// <summary>
        /// Gets the logical structure of the document.
        /// This method is not yet fully functional and may change significantly in future releases.
        /// </summary>
        /// <param name="viewState">View settings.</param>
        /// <param name="dpiX">The horizontal resolution of image rendering in dots per inch.</param>
        /// <param name="dpiY">The vertical resolution of image rendering in dots per inch.</param>
        /// <param name="ignoreErrors">Pass true to ignore errors in parsing PDF content, otherwise pass false.</param>
        /// <param name="options">Some options for debug purposes.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LogicalStructure GetLogicalStructure(ViewState viewState, float dpiX, float dpiY, bool ignoreErrors, StructureRecognitionOptions options)
        {
            if (options == null)
                options = StructureRecognitionOptions.Default;
            // A null options object falls back to StructureRecognitionOptions.Default.
            return LogicalStructureBuilder.Create(this, viewState, dpiX, dpiY, ignoreErrors, options);
        }

        /// <summary>
        /// This method does not use a ViewState.
        /// This method is not yet fully functional and may change significantly in future releases.
        /// </summary>
        /// <param name="dpiX">The horizontal resolution of image rendering in dots per inch.</param>
        /// <param name="dpiY">The vertical resolution of image rendering in dots per inch.</param>
        /// <param name="ignoreErrors">Pass true to ignore errors in parsing PDF content, otherwise pass false.</param>
        /// <param name="options">Some options for debug purposes.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public LogicalStructure GetLogicalStructure(float dpiX, float dpiY, bool ignoreErrors, StructureRecognitionOptions options)
        {
            return GetLogicalStructure((ViewState)null, dpiX, dpiY, ignoreErrors, options);
        }

        /// <summary>
        /// Gets the logical structure of the document. 
        /// This method is not yet fully functional and may change significantly in future releases.
        /// </summary>
        /// <param name="viewState">View settings.</param>
        /// <param name="dpiX">The horizontal resolution of image rendering in dots per inch.</param>
        /// <param name="dpiY">The vertical resolution of image rendering in dots per inch.</param>
        /// <param name="ignoreErrors">Pass true to ignore errors in parsing PDF content, otherwise pass false.</param>
        /// <returns></returns>
        public LogicalStructure GetLogicalStructure(ViewState viewState, float dpiX = 72, float dpiY = 72, bool ignoreErrors = true)
        {
            return LogicalStructureBuilder.Create(this, viewState, dpiX, dpiY, ignoreErrors, StructureRecognitionOptions.Default);
        }

        /// <summary>
        /// This method does not use a ViewState.
        /// This method is not yet fully functional and may change significantly in future releases.
        /// </summary>
        /// <param name="dpiX">The horizontal resolution of image rendering in dots per inch.</param>
        /// <param name="dpiY">The vertical resolution of image rendering in dots per inch.</param>
        /// <param name="ignoreErrors">Pass true to ignore errors in parsing PDF content, otherwise pass false.</param>
        /// <returns></returns>
        public LogicalStructure GetLogicalStructure(float dpiX = 72, float dpiY = 72, bool ignoreErrors = true)
        {
            return GetLogicalStructure((ViewState)null, dpiX, dpiY, ignoreErrors);
        }

        #endregion GetLogicalStructure

        #region GetText

        /// <summary>
        /// Extracts text from the document.
        /// The extracted text contains line and paragraph delimiters as recognized on the page(s), but no page delimiters.
        /// If an operation is not supported, the text has no corresponding delimiter.
        /// </summary>
        /// <param name="viewState">View settings.</param>
        /// <param name="ignoreErrors">If true, page rendering errors will be ignored, otherwise they will be thrown as exceptions.</param>
        /// <returns></returns>
        public string GetText(ViewState viewState, bool ignoreErrors = true)
        {
            // Page texts are joined with no separator between pages, as the summary states.
            StringBuilder sb = new StringBuilder();
            var pages = Catalog.PageTree.Items;
            for (int i = 0; i < pages.Count; i++)
            {
                sb.Append(pages[i].GetText(viewState, ignoreErrors));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Extracts text from the document. 
        /// The extracted text contains line and paragraph delimiters as recognized on the page(s), but no page delimiters.
        /// If an operation is not supported, the text has no corresponding delimiter.
        /// </summary>
        /// <param name="ignoreErrors">If true, page rendering errors will be ignored, otherwise they will be thrown as exceptions.</param>
        /// <returns></returns>
        public string GetText(bool ignoreErrors=true)
        {
            return GetText((ViewState)null, ignoreErrors);
        }

        #endregion GetText

        /// <summary>
        /// Creates a new page.
        /// </summary>
        /// <returns></returns>
        public Page NewPage()
        {
            return Catalog.PageTree.Items.Add();
        }

        #region StartDoc

        /// <summary>
        /// Starts writing the document to the specified stream page by page.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        public void StartDoc(Stream stream)
        {
            // Page-by-page writing cannot be nested: calling StartDoc while a StartDoc/EndDoc
            // session is open throws.
            if (Handle == DocumentMode.Streaming)
                throw new InvalidOperationException();
            if (Linearized)
                throw new InvalidOperationException(Strings.CannotSaveLinearized);
            // Streaming output is always a full save. Cross-reference, font, image, color and
            // resource state is reset so nothing left from an earlier save leaks into this stream.
            IsIncrementalUpdate = false;
            CrossReferences.Reset();
            Catalog.ResetKeepingVersion();
            fontHandlerList.Clear();
            imageHandlers.Clear();
            colorCache.Clear();
            ResourceHandlerMap.Clear();
            minimumVersionCode = 10;
            Handle = DocumentMode.Streaming;
            outputStream = stream;
            streamWriter = new PdfDocStreamWriter(this , outputStream);
            // The encryption handler is initialized before the header is written, because objects
            // written afterwards may need to be encrypted.
            SecurityHandlerBase eh = securityModule.EncryptHandler;
            if (eh != null)
                eh.Initialize(this);
            WriteHeader();
        }
        #endregion StartDoc

        #region EndDoc

        /// <summary>
        /// Completes writing the document that was started with <see cref="StartDoc(Stream)"/>.
        /// </summary>
        public void EndDoc()
        {
            // Valid only between StartDoc and EndDoc.
            if (Handle != DocumentMode.Streaming)
                throw new InvalidOperationException();

            try
            {
                // Earlier pages have already been stored as new pages were added, so only the last
                // page still needs storing before the document body and trailer are written.
                var p = Catalog.PageTree.Items.Last;
                if (p != null)
                    p.StorePage(streamWriter);

                WriteDocumentBody();
                streamWriter.Flush();
            }
            finally
            {
                // The session is closed even if writing fails, so the document can be saved or
                // restarted afterwards. The caller still owns the stream; it is not closed here.
                ReleaseSaveState();
                streamWriter = null;
                outputStream = null;
                Handle = DocumentMode.None;
            }

        }
        #endregion EndDoc

        #region Compressed public properties

        /// <summary>
        /// Gets the catalog dictionary.
        /// The catalog dictionary is the root object in a PDF document’s hierarchy of objects.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IPdfDict CatalogDictionary
        {
            get { return Catalog.PdfDict; }
        }


        /// <summary>
        /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.PageMode"/> value 
        /// specifying how the document should be displayed when opened.
        /// </summary>
        public PageMode PageMode
        {
            get { return Catalog.PageMode; }
            set { Catalog.PageMode = value; }
        }

            /// <summary>
            /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.PageLayout"/> value 
            /// specifying the page layout to be used when the document is opened.
            /// Changing this value when the document has <see cref="GrapeCity.Documents.Pdf.Page"/> annotations results in unspecified behavior.
            /// </summary>
            public PageLayout? PageLayout
            {
                get { return Catalog.PageLayout; }
                set { Catalog.PageLayout = value; }
            }

        /// <summary>
        /// Gets a <see cref="GrapeCity.Documents.Pdf.Security.DocumentSecurityStore"/> value specifying the root of the document’s signature information data.
        /// </summary>
        public DocumentSecurityStore SecurityStore
        {
            get { return Catalog.SecurityStore; }
        }

        /// <summary>
        /// Gets the optional content groups (layers) in the document.
        /// </summary>
        public OptionalContentProperties OptionalContent
        {
            get { return Catalog.OptionalContent; }
        }

        /// <summary>
        /// Represents the output intents in the PDF document.
        /// Generally used when <see cref="EldeRaDocument.ConformanceLevel"/> is Pdf/A.
        /// </summary>
        public IList<OutputIntent> OutputIntents {
          get { return Catalog.OutputIntents; }
        }

        /// <summary>
        /// Gets the collection of handlers that are responsible for encoding images on save
        /// and decoding them on load.
        /// </summary>
        public PdfImageHandlerCollection ImageHandlers
        {
          get { return imageHandlers; }
        }

        /// <summary>
        /// Specifies which recognition algorithm to use on <see cref="GetLogicalStructure(ViewState,float,float,bool)"/> call.
        /// The recognition results depend on the algorithm used. Two algorithms are at present available to the user: <see cref="RecognitionAlgorithm.Advanced"/> and <see cref="RecognitionAlgorithm.AcrobatLike"/>. The first one is the default algorithm.
        /// </summary>
        public RecognitionAlgorithm RecognitionAlgorithm
        {
            get
            {
                if (recognitionSettings is AdvancedRecognitionOptions)
                    return RecognitionAlgorithm.Advanced;
                if (recognitionSettings is AcrobatLikeRecognitionOptions)
                    return RecognitionAlgorithm.AcrobatLike;
                // This is reached when RecognitionOptions was set to null or to another subclass,
                // since the getter recognizes only the two known types.
                throw new InvalidOperationException();
            }
            set
            {
                switch(value)
                {
                    case RecognitionAlgorithm.Advanced:
                        RecognitionOptions = new AdvancedRecognitionOptions();
                        break;
                    case RecognitionAlgorithm.AcrobatLike:
                        RecognitionOptions = new AcrobatLikeRecognitionOptions();
                        break;
                    default:
                        throw new ArgumentException();
                }
            }
        }

        /// <summary>
        /// Specifies what recognition algorithm to use. The recognition results depend on the algorithm used.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public RecognitionOptions RecognitionOptions
        {
            get { return recognitionSettings; }
            set { recognitionSettings = value; }
        }

        /// <summary>
        /// A read-only collection of PDF page labels.
        /// </summary>
        public IDictionary<int, PageLabelingRange> PageLabelingRanges
        {
            get { return Catalog.PageLabels.Ranges; }
        }

        /// <summary>
        /// A read-only collection of article threads.
        /// </summary>
        public IList<ArticleThread> ArticleThreads
        {
            get { return Catalog.Threads; }
        }

        #endregion Compressed public properties

        #region Uncompressed public properties

        /// <summary>
        /// <see cref=" GrapeCity.Documents.Text.IFontCollection"/> that is used for font matching.
        /// </summary>
        public IFontCollection FontCollection
        {
          get { return fontCollection; }
          set { fontCollection = value; }
        }

        /// <summary>
        /// Gets the collection of handlers that control embedding and encoding of fonts.
        /// </summary>
        public FontHandlerCollection FontHandlers
        {
          get { return fontHandlerList; }
        }

        /// <summary>
        /// Specifies what format is used when saving the fonts.
        /// </summary>
        public PdfFontFormat PdfFontFormat
        {
          get { return fontFormat; }
          set
          {
            // The format cannot change once any font handler still has an embed pending, because
            // those fonts would be written inconsistently. Setting the same value is always
            // allowed.
            if (fontFormat == value)
              return;
            foreach (FontHandler fh in fontHandlerList)
            {
              if (fh.EmbedPending)
                throw new System.Exception(Strings.CannotSetPdfFontFormatBecauseFontsAlreadyEmbedded);
            }
            fontFormat = value;
          }
        }

        /// <summary>
        /// Specifies how unembedded fonts are treated.
        /// </summary>
        public FontEmbedMode FontEmbedMode
        {
          get { return fontEmbedMode; }
          set
          {
            if (fontEmbedMode == value)
              return;
            foreach (FontHandler fh in fontHandlerList)
            {
              // Switching is blocked only when it would turn an already pending FontEmbedChecker
              // font into not-embedded.
              if (fh.EmbedPending && fh.EffectiveEmbedMode(fh.EmbedMode, value) == FontEmbedMode.NotEmbed && fh.FontParameters is FontEmbedChecker)
                throw new System.Exception(Strings.CannotSetEmbedModeBecauseFontWasAlreadyEmbedded);
            }
            fontEmbedMode = value;
          }
        }

        /// <summary>
        /// Specifies how fonts are treated when embedded.
        /// </summary>
        public FontEmbedMode StandardFontEmbedMode
        {
            get { return fontEmbedSetting; }
            set
            {
                fontEmbedSetting = value;
            }
        }

        /// <summary>
        /// Determines subset of characters that will be used for font embedding in form fields.
        /// </summary>
        public Utf32CodeSet FormEmbedUtf32CodeSet
        {
            get { return formUtf32Set; }
            set
            {
                formUtf32Set = value;
            }
        }

        #region Catalog properties
    /// <summary>
    /// Gets a read-only dictionary of the document’s associated files.
    /// </summary>
    public AssociatedFiles AssociatedFiles
    {
      get { return Catalog.AssociatedFiles; }
    }

    /// <summary>
    /// Gets a <see cref="GrapeCity.Documents.Pdf.OutlineNodeCollection"/> object representing the outline nodes of the root <see cref="GrapeCity.Documents.Pdf.OutlineNode"/> of the document.
    /// </summary>
    public OutlineNodeCollection Outlines
    {
      get { return Catalog.Outlines.Items; }
    }

        /// <summary>
        /// Gets a dictionary object representing a collection of named document destinations.
        /// </summary>
        public IDictionary<string, IDestination> NamedDestinations
        {
            get { return Catalog.DestinationsByName; }
        }

        /// <summary>
        /// Gets a dictionary object representing a collection of named document destinations keyed by <see cref="GrapeCity.Documents.Pdf.Spec.PdfName"/>.
        /// </summary>
        public IDictionary<PdfName, IDestination> DestinationsDests
        {
            get { return Catalog.Dests.TypedDestinations; }
        }

        /// <summary>
        /// Gets a dictionary object representing a collection of named document destinations keyed by <see cref="GrapeCity.Documents.Pdf.Spec.PdfString"/>.
        /// </summary>
        public IDictionary<PdfString, IDestination> DestinationsNamesDests
        {
            get { return Catalog.Names.Destinations.ByKey; }
        }

    /// <summary>
    /// Gets a dictionary object representing the document’s EmbeddedFiles tree.
    /// </summary>
    public IDictionary<string, FileSpecification> EmbeddedFiles
    {
      get { return Catalog.EmbeddedDestinations; }
    }

    /// <summary>
    /// Gets the document-level dictionary of JavaScripts.
    /// </summary>
    public IDictionary<string, ActionJavaScript> JavaScripts
    {
      get { return Catalog.EmbeddedScripts; }
    }

    /// <summary>
    /// Gets the metadata of the document.
    /// </summary>
    public Metadata Metadata
    {
      get { return Catalog.Metadata; }
      set { Catalog.Metadata = value; }
    }

    /// <summary>
    /// Gets a <see cref="GrapeCity.Documents.Pdf.AcroForms.AcroForm"/> object representing the interactive form.
    /// </summary>
    public AcroForm AcroForm
    {
      get { return Catalog.AcroForm; }
    }

    /// <summary>
    /// Sets whether the document is Pdf/A-1a compliant.
    /// </summary>
    [Obsolete("Use ConformanceLevel")]
    public bool PdfACompliant
    {
      get { return ConformanceLevel != PdfAConformanceLevel.None; }
      set { ConformanceLevel = value ? PdfAConformanceLevel.PdfA1a : PdfAConformanceLevel.None; }
    }

        /// <summary>
        /// Gets the encoding settings for image resources.
        /// </summary>
        public ImageOptions ImageOptions
        {
            get
            {
                return imageSettings;
            }
        }

        /// <summary>
        /// Gets or sets the embedded document metadata information dictionary.
        /// </summary>
        public DocumentInfo DocumentInfo
        {
            get { return documentInfo; }
            set { documentInfo = value; }
        }

        /// <summary>
        /// Sets a custom property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the property.</param>
        public void SetCustomProperty(string name, string value)
        {
            PropertyState state = new PropertyState();
            state.PropertyName = name;
            DocumentInfo.SetStringNotEmpty(new PdfName(state.PropertyName), value);

            if (string.IsNullOrEmpty(value))
            {
                // An empty or null value removes the property from both the info dictionary
                // (through SetStringNotEmpty) and the XMP user properties, which keeps the two in
                // sync.
                int i = CollectionUtil.FindIndex<Metadata.UserProp>(Metadata.UserProps, state.Matches);
                if (i != -1)
                    Metadata.UserProps.RemoveAt(i);
            }
            else
                Metadata.AddProperty("http://ns.adobe.com/pdfx/1.3/", state.PropertyName, value);
        }

        /// <summary>
        /// Gets a custom property.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <returns><see cref="System.String"/> if the custom property with specified name exists; otherwise null.</returns>
        public string GetCustomProperty(string name)
        {
            return DocumentInfo.GetString(new PdfName(name), null);
        }

    /// <summary>
    /// Gets a <see cref="GrapeCity.Documents.Pdf.Structure.StructTreeRoot"/> object representing the root node of the structure hierarchy(e.g. of a Tagged PDF).
    /// </summary>
    public Structure.StructTreeRoot StructTreeRoot
    {
      get { return Catalog.StructTreeRoot; }
    }

    /// <summary>
    /// Gets a <see cref="Structure.MarkInfo"/> object representing the document’s objects.
    /// </summary>
    public MarkInfo MarkInfo {
      get { return Catalog.MarkInfo; }
    }

    /// <summary>
    /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.DocAction"/> object representing an action to be performed or a collection of actions to be performed when the document is opened.
    /// </summary>
    public DocAction OpenAction
    {
      get { return Catalog.OpenAction; }
      set { Catalog.OpenAction = value; }
    }

    /// <summary>
    /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.Actions.ActionJavaScript"/> object that is executed before the document is closed. 
    /// This entry corresponds to the WC key in the <see cref="GrapeCity.Documents.Pdf.Actions.ActionType.Document"/> dictionary.
    /// </summary>
    public ActionJavaScript WillCloseAction
    {
      get { return Catalog.GetAdditionalAction(PdfName.Std.WC); }
      set { Catalog.SetAdditionalAction(PdfName.Std.WC, value); }
    }

        /// <summary>
        /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.Actions.ActionJavaScript"/> object that is executed before the document is saved. 
        /// This entry corresponds to the WS key in the <see cref="GrapeCity.Documents.Pdf.Actions.ActionType.Document"/> dictionary.
        /// </summary>
        public ActionJavaScript WillSaveAction
        {
            get { return Catalog.GetAdditionalAction(PdfName.Std.WS); }
            set { Catalog.SetAdditionalAction(PdfName.Std.WS, value); }
        }

        /// <summary>
        /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.Actions.ActionJavaScript"/> object that is executed after the document is saved. 
        /// This entry corresponds to the DS key in the <see cref="GrapeCity.Documents.Pdf.Actions.ActionType.Document"/> dictionary.
        /// </summary>
        public ActionJavaScript DidSaveAction
        {
            get { return Catalog.GetAdditionalAction(PdfName.Std.DS); }
            set { Catalog.SetAdditionalAction(PdfName.Std.DS, value); }
        }

        /// <summary>
        /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.Actions.ActionJavaScript"/> object that is executed before the document is printed. 
        /// This entry corresponds to the WP key in the <see cref="GrapeCity.Documents.Pdf.Actions.ActionType.Document"/> dictionary.
        /// </summary>
        public ActionJavaScript WillPrintAction
        {
            get { return Catalog.GetAdditionalAction(PdfName.Std.WP); }
            set { Catalog.SetAdditionalAction(PdfName.Std.WP, value); }
        }

        /// <summary>
        /// Gets or sets a <see cref="GrapeCity.Documents.Pdf.Actions.ActionJavaScript"/> object that is executed after the document is printed. 
        /// This entry corresponds to the DP key in the <see cref="GrapeCity.Documents.Pdf.Actions.ActionType.Document"/> dictionary.
        /// </summary>
        public ActionJavaScript DidPrintAction
        {
            get { return Catalog.GetAdditionalAction(PdfName.Std.DP); }
            set { Catalog.SetAdditionalAction(PdfName.Std.DP, value); }
        }
        #endregion Catalog properties
        #region viewer preferences
    /// <summary>
    /// Gets viewer preferences on how to visually present the document. 
    /// </summary>
    public ViewerPreferences ViewerPreferences {
      get { return Catalog.ViewerPreferences; }
    }
        #endregion viewer preferences

        /// <summary>
        /// Gets the class that is responsible for document encryption and access rights.
        /// </summary>
        public GrapeCity.Documents.Pdf.Security.Security Security
        {
            get
            {
                return securityModule;
            }
        }

        /// <summary>
        /// Gets or sets two unique identifiers for the document (the first id can also be a document version identifier in some cases).
        /// It is recommended to set the permanent ID <see cref="FileID.PermanentID"/> to the hash of the document.
        /// </summary>
        public FileID FileID
        {
          get { return fileIdentifier; }
          set { fileIdentifier = value; }
        }

        /// <summary>
        /// Gets or sets the conformance level of the document.
        /// </summary>
        public PdfAConformanceLevel ConformanceLevel
        {
          get { return Catalog.PdfAConformanceLevel; }
          set { Catalog.PdfAConformanceLevel = value; }
        }

        /// <summary>
        /// Sets or gets whether the comment lines should be written
        /// when storing the PDF document
        /// </summary>
        public bool WriteComments
        {
            get
            {
                return commentsEnabled;
            }
            set
            {
                commentsEnabled = value;
            }
        }

        /// <summary>
        /// Gets or sets value specifying the compression level for flate encoding.
        /// </summary>
        public CompressionLevel CompressionLevel
        {
            get { return compressionLevel; }
            set { compressionLevel = value;}
        }

        /// <summary>
        /// Gets a value indicating whether the deault compression flag for all new <see cref="GrapeCity.Documents.Pdf.Spec.PdfFlateStream"/> objects
        /// created by the PdfDocument loader based on this <see cref="EldeRaDocument">PDF document</see>, 
        /// as well as for all newly created <see cref="GrapeCity.Documents.Pdf.Graphics.View">drawing views</see> 
        /// is set to <c>true</c>.
        /// </summary>
        public bool IsCompressed
        {
            get { return compressionLevel != CompressionLevel.NoCompression; }
        }

  /// <summary>
  /// Gets or sets the PDF page size.
  /// </summary>
        public SizeF PageSize
        {
            get
            {
                return pageDimensions;
            }

            set
            {
                // Setting the size also re-derives PaperKind and Landscape, so the three
                // properties stay consistent.
                if (pageDimensions == value)
                    return;
                pageDimensions = value;
                Page.SetPaperKind(value, ref paperSize, ref isLandscape);
            }
        }

        /// <summary>
        /// Gets or sets the landscape value of the page.
        /// </summary>
        public bool Landscape
        {
            get { return isLandscape; }

            set
            {
                if (isLandscape == value)
                    return;
                Page.SetLandscape(value, ref isLandscape, ref pageDimensions);
            }
        }

        /// <summary>
        /// Gets or sets the PDF page size specifying a standard paper size.
        /// </summary>
        public PaperKind PaperKind
        {
            get { return paperSize; }

            set
            {
                if (paperSize == value)
                    return;
                Page.SetSize(value, ref paperSize, ref isLandscape, ref pageDimensions);
            }
        }

        /// <summary>
        /// Gets the default page rectangle.
        /// </summary>
        public RectangleF PageRectangle
        {
            get
            {
                return new RectangleF(new PointF(0f, 0f), pageDimensions);
            }
        }

  /// <summary>
  /// Gets the read-only collection of pages in the document.
  /// </summary>
  public PageCollection Pages
  {
    get { return Catalog.PageTree.Items; }
  }

        /// <summary>
        /// Gets or sets the PDF version (e.g. "1.4"). Usually is written automatically.
        /// </summary>
        public string PdfVersion
        {
            get
            {
                // If no explicit version is set, the version is derived from ConformanceLevel and
                // minimumVersionCode.
                return Catalog.Version != null ? Catalog.Version : GetVersionString(ConformanceLevel);
            }

            set
            {
                // Accepts only the pattern D.D with a major part of 1 or 2. For example, "1.7" and
                // "2.0" pass, while "1.10" and "3.0" throw. Null or empty clears the explicit
                // version.
                if (string.IsNullOrEmpty(value))
                    Catalog.Version = null;
                else if (value.Length != 3 || (value[0] != '1' && value[0] != '2') || value[1] != '.' || !char.IsDigit(value[2]))
                    throw new System.Exception(string.Format("Invalid PdfVersion format (supported values are '1.0' through '2.9': {0}", value));
                else
                    Catalog.Version = value;
            }
        }

        /// <summary>
        /// Gets or sets the language (e.g. "en-us") value that preferably identifies the natural language for all text in the document.
        /// </summary>
        public string Lang
        {
            get
            {
                return Catalog.Language;
            }

            set
            {
                Catalog.Language = value;
            }
        }


        #endregion Uncompressed public properties

        /// <summary>
        /// DEBUG VALUE - do not change.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool UseSingleWriteOperationWithStreams { get { return useSingleWriteOperationWithStreams; } set { useSingleWriteOperationWithStreams = value; } }

        /// <summary>
        /// DEBUG VALUE - do not change.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool WriteNamedDestinationsToNames { get { return namedDestsAsNames; } set { namedDestsAsNames = value; } }

        /// <summary>
        /// Raised during long saving operations.
        /// </summary>
        public event LongOperationEventHandler SavingDocument
        {
            add
            {
                savingDocumentHandler += value;
            }

            remove
            {
                savingDocumentHandler -= value;
            }
        }

        /// <summary>
        /// Set to true when creating Rich Text appearance streams.
        /// </summary>
        public static bool BuildRichTextAppearanceStreams
        {
            get { return buildRichTextStreams; }
            set { buildRichTextStreams = value; }
        }

        /// <summary>
        /// <see cref="GrapeCity.Documents.Pdf.Text.ICMapProvider"/>object that provides predefined CMaps.
        /// </summary>
        public static ICMapProvider CMapProvider
        {
          get { return cMapProvider; }
          set { cMapProvider = value; }
        }

        /// <summary>
        /// Specifies the format used when writing floating point numbers to PDF.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static string FloatFormat { get { return floatFormatValue; } set { floatFormatValue = value; } }

        #region internal Utility methods
        /// <summary>
        /// Gathers the glyphs of a font that are used by page content streams and annotation
        /// appearances across all pages. Entries are keyed by uint code.
        /// </summary>
        internal Dictionary<uint, FontGlyphMap> CollectFontUsage(GrapeCity.Documents.Pdf.Text.Font font)
        {
            Dictionary<uint, FontGlyphMap> glyphs = new Dictionary<uint, FontGlyphMap>();
            foreach (Page p in Pages)
            {
                PageResources pr = p.InternalResources;
                // Page content is parsed only when the page's resources reference the font.
                // Annotations are always checked, because their appearances carry their own
                // resources.
                if (pr != null && pr.ContainsFont(font))
                {
                    using (var stream = p.GetStream())
                    {
                        if (stream != null)
                        {
                            GlyphUsageCollector.CollectGlyphUsages(this, stream, pr, font, glyphs);
                        }
                    }
                }

                foreach (AnnotationBase ap in p.Annotations)
                {
                    ap.GetUsedCIDs(font, glyphs);
                }
            }
            return glyphs;
        }

        internal GrapeCity.Documents.Text.Font FindFontObject(GrapeCity.Documents.Pdf.Text.Font font)
        {
            FontFilter filter = new FontFilter();
            filter.TargetFont = font;
            var pf = FontHandlers.FirstOrDefault(filter.Matches);
            return pf?.Font;
        }

        internal FontHandler FindFontHandler(GrapeCity.Documents.Pdf.Text.Font font)
        {
            FontHandlerLookup lookup = new FontHandlerLookup();
            lookup.TargetFont = font;
            return FontHandlers.FirstOrDefault(lookup.Matches);
        }
        #endregion

        #region GetFonts
  /// <summary>
  /// Gets a collection of all fonts used in the document.
  /// </summary>
  public ICollection<GrapeCity.Documents.Pdf.Text.Font> GetFonts()
    {
      var fonts = new HashSet<GrapeCity.Documents.Pdf.Text.Font>();
      // The shared set of visited PageResources prevents resources used by many pages from being
      // scanned more than once.
      var pr = new HashSet<PageResources>();
      foreach (Page p in Pages)
      {
        PageResources r = p.InternalResources;
        if (r != null)
          r.CollectFonts(fonts, pr);
        foreach (AnnotationBase ap in p.Annotations)
          ap.GetFonts(fonts, pr);
      }
      return fonts;
    }
        #endregion

        #region GetImages
    /// <summary>
    /// Collects information about images in the document.
    /// It can be used, for example, to extract images from the documnet.
    /// </summary>
    /// <param name="dpiX">
    /// Horizontal DPI to be used to calculate how big an image will appear on the PDF page.
    /// Doesn't affect whether or not an image in the result will be scaled.
    /// </param>
    /// <param name="dpiY">
    /// Vertical DPI to be used to calculate how big an image will appear on the PDF page.
    /// Doesn't affect whether or not an image in the result will be scaled.
    /// </param>
    /// <param name="ignoreErrors">If false, will throw on content parsing errors.</param>
    /// <param name="includeUnreferencedImages">Include also images that aren't referenced in the documnet content.</param>
    /// <returns></returns>
    public IList<PdfImageInfo> GetImages(float dpiX = 72, float dpiY = 72, bool ignoreErrors = true, bool includeUnreferencedImages = true)
    {
      var collector = new ImageCollector();
      // Errors are either ignored or reported with detail, depending on ignoreErrors.
      RenderOptions errors = ignoreErrors ? RenderOptions.Ignore : RenderOptions.Detailed;
      collector.ImageInfos = new PdfImageInfoCollection();
      var wrefs = new HashSet<AnnotationBase>();
      foreach (Page pd in Catalog.PageTree.Items)
        pd.GetSinglyReferencedImages(dpiX, dpiY, errors, collector.ImageInfos, wrefs);

      // Widget appearances are registered after the page content, so images found there are added
      // to the infos already collected.
      ForEachWidgetAppearance(collector.RegisterWidget);
      // Resources reached through the structure items are scanned only when unreferenced images
      // are requested.
      if (includeUnreferencedImages)
        ForEachStructItem(collector.RegisterResources);
      return collector.ImageInfos;
    }

    /// <summary>
    /// Converts a PDF primitive to text. Null input gives null, and unknown types fall back to
    /// ToString.
    /// </summary>
    static string ToStringValue(IPdfObject o)
    {
      if (o == null)
        return null;
      var s = o as IPdfString;
      if (s != null)
        return s.AsString();
      var n = o as IPdfName;
      if (n != null)
        return n.AsString();
      var nr = o as IPdfNumber;
      if (nr != null)
        return nr.Number.ToString();
      var b = o as IPdfBool;
      if (b != null)
        return b.Bool.ToString();
      var nls = o as IPdfNull;
      if (nls != null)
        return nls.Null.ToString();
      return o.ToString();
    }


    /// <summary>
    /// Removes images from the document.
    /// </summary>
    /// <param name="images">List of images to remove. A call to «GetImages» should happen immediately before invoking this method.</param>
    public void RemoveImages(IList<PdfImageInfo> images)
    {
      var pruner = new ImageReferencePruner();
      pruner.Document = this;
      pruner.ImageInfoList = images;
      var operationsLists = new List<FormEntry>();
      pruner.PendingForms = new List<FormEntry>();
      pruner.RetainedImages = new HashSet<PdfImageBase>();

      foreach (Page page in Pages)
      {
        var pageContext = new AnnotationPageContext();
        pageContext.Pruner = pruner;
        pageContext.Page = page;
        FormEntry operationsForPage = new FormEntry(page);

        // Operators are read at 72 dpi, where one user unit equals one device unit, with errors
        // ignored.
        operationsForPage.operators = page.GetOperators(null, 72, 72, true);

        // Marks operators that draw images in the list, and records in RetainedImages any images
        // that must stay.
        operationsForPage.CollectImageOperators(images, pruner.RetainedImages);
        operationsLists.Add(operationsForPage);

        pageContext.Transform = page.GetUserToDeviceMatrix(72, 72, false);
        foreach (AnnotationBase annot in page.Annotations)
        {
          var annotationContext = new AnnotationContext();
          annotationContext.PageContext = pageContext;
          annotationContext.Annotation = annot;
          // Form XObjects found in annotation appearances are queued in pruner.PendingForms and
          // edited in the second pass below.
          annot.EnumerateUpdatedFormXObjects(annotationContext.ProcessAppearance);
        }
      }

      foreach (FormEntry operationsForPage in operationsLists)
      {
        if (operationsForPage.removableIndices.Count > 0)
        {
          // Each removal shifts later items down by one, so the offset corrects each index. This
          // relies on the indices being in ascending order. For example, the indices 2 and 5
          // remove positions 2 and then 4.
          int offset = 0;
          foreach (int idx in operationsForPage.removableIndices)
          {
            operationsForPage.operators.RemoveAt(idx - offset);
            offset++;
          }

          // The remaining operators are re-serialized, and this new stream replaces all of the
          // page's content streams with a single one.
          MemoryStream ms = new MemoryStream();
          ContentWriter writer = new ContentWriter(this, ms, null, false);
          for (int i = 0; i < operationsForPage.operators.Count; i++)
          {
            operationsForPage.operators[i].StoreOp(writer);
          }
          
          Page p = (Page)operationsForPage.pageDict;
          p.ContentStreams.Clear();
          p.ContentStreams.Add().SetContent(ms, false);
        }
      }

      foreach (FormEntry operationsForForm in pruner.PendingForms)
      {
        if (operationsForForm.removableIndices.Count > 0)
        {
          // Uses the same ascending-index compaction as for pages, applied to form XObjects.
          int offset = 0;
          foreach (int idx in operationsForForm.removableIndices)
          {
            operationsForForm.operators.RemoveAt(idx - offset);
            offset++;
          }

          MemoryStream ms = new MemoryStream();
          ContentWriter writer = new ContentWriter(this, ms, null, false);
          for (int i = 0; i < operationsForForm.operators.Count; i++)
          {
            operationsForForm.operators[i].StoreOp(writer);
          }

          FormXObject form = (FormXObject)operationsForForm.pageDict;
          form.SetContent(ms, false);
        }
      }

      pruner.ImagesToKeep = new HashSet<PdfImageBase>();
      // Requested images that are not in RetainedImages are collected into ImagesToKeep and passed
      // to KeepImages over the structure items.
      foreach (var imgInfoToRemove in pruner.ImageInfoList)
      {
        if (!pruner.RetainedImages.Contains(imgInfoToRemove.Image))
        {
          pruner.ImagesToKeep.Add(imgInfoToRemove.Image);
        }
      }

      if (pruner.ImagesToKeep.Count > 0)
      {
        ForEachStructItem(pruner.KeepImages);
      }

      bool imgsToRemoveFoundOnAnnots = false;
      foreach (var imgInfoToRemove in pruner.ImageInfoList)
      {
        // The widget pass runs when any requested image either has no page locations and no widget
        // references, or has a widget reference.
        if (imgInfoToRemove.Locations.Count <= 0 && imgInfoToRemove.WidgetReferences.Count <= 0)
        {
          imgsToRemoveFoundOnAnnots = true;
          break;
        }
        else
        {
          if (imgInfoToRemove.WidgetReferences.Count > 0)
          {
            imgsToRemoveFoundOnAnnots = true;
            break;
          }
        }
      }

      if (imgsToRemoveFoundOnAnnots)
      {
        ForEachWidgetAppearance(pruner.RemoveWidgetReference);
      }
    }

        #endregion
  }
}
