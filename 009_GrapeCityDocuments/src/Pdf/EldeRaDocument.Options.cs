using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Structure;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.TextMap;
using GrapeCity.Documents.Fonts;
namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Holds the state of one merge pass: the source and destination documents, the options, and
    /// the map from each source object to its copy.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public partial class MergeDocumentsData
    {
        /// <summary>
        /// Keyed by source object. Every copied object must be registered here, so that later
        /// references to the same source object resolve to the same copy and are not cloned twice.
        /// </summary>
        internal readonly Dictionary<IPdfObject, IPdfObject> objectMap = new Dictionary<IPdfObject, IPdfObject>();
        public MergeDocumentOptions Options;
        public EldeRaDocument SourceDoc;
        public EldeRaDocument Doc;
        internal bool isCloneNeeded;
        internal PageResources mergeTarget;
        internal bool hasPendingCopy;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool IsSameDocument() => Doc == SourceDoc;

        /// <summary>
        /// Optional content is never copied when a document is merged into itself, whatever the
        /// options say.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool ShouldCopyOptionalContent() => !IsSameDocument() && Options.CopyOptionalContent;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each source object may be registered only
        /// once per merge.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void RegisterMapping(IPdfObject source, IPdfObject dest)
        {
            objectMap.Add(source, dest);
        }

        /// <summary>
        /// When merging into the same document, only pages, annotations, fields, content streams
        /// and indirect objects need real copies. Any other object maps to itself and this always
        /// returns true for it.
        /// </summary>
        internal bool TryGetMapped(IPdfObject source, out IPdfObject dest)
        {
            if (Doc == SourceDoc)
            {
                if (source is Page || source is AnnotationBase || source is Field || source is PageContentStream || source is PdfIndirectObjectBase)
                    return objectMap.TryGetValue(source, out dest);
                dest = source;
                return true;
            }
            return objectMap.TryGetValue(source, out dest);
        }

        /// <summary>
        /// Same rules as TryGetMapped, but also returns false when the mapped object is not a T. In
        /// that case dest is left null.
        /// </summary>
        internal bool TryGetMappedAs<T>(IPdfObject source, out T dest) where T : class
        {
            dest = null;
            IPdfObject pdfObject;
            if (Doc == SourceDoc)
            {
                if (source is Page || source is AnnotationBase || source is Field || source is PageContentStream || source is PdfIndirectObjectBase)
                {
                    // A page-level object in a same-document merge counts as mapped only once a
                    // copy has been registered.
                    if (!objectMap.TryGetValue(source, out pdfObject))
                        return false;
                }
                else
                    pdfObject = source;
            }
            else if (!objectMap.TryGetValue(source, out pdfObject))
                return false;
            dest = pdfObject as T;
            return dest != null;
        }

        /// <summary>
        /// In a same-document merge, objects outside the page-level kinds always count as mapped.
        /// In a cross-document merge, a key registered with a null copy does not count.
        /// </summary>
        internal bool HasMapping(IPdfObject source)
        {
            if (Doc == SourceDoc)
            {
                return !(source is Page) && !(source is AnnotationBase) && !(source is Field) && !(source is PageContentStream) && !(source is PdfIndirectObjectBase) || objectMap.ContainsKey(source);
            }
            return objectMap.TryGetValue(source, out var pdfObject) && pdfObject != null;
        }

        /// <summary>
        /// Appends an increasing number starting at 2 until the name is unused in the destination.
        /// For example, if "Name" and "Name2" are taken, the field is renamed "Name3". This renames
        /// the source field itself.
        /// </summary>
        internal void EnsureUniqueFieldName(Field srcField, FieldCollection destFields)
        {
            var name = srcField.Name;
            var index = 1;
            while (destFields.FindByName(name) != null)
                name = srcField.Name + (++index).ToString();
            srcField.Name = name;
        }

        /// <summary>
        /// When isCloneNeeded is set, the content is rescanned so that only the resources it uses
        /// are rebuilt. Otherwise the whole resource set is cloned. The callback passed to
        /// createStream must return true.
        /// </summary>
        internal PageResources CloneDocument(PageResources pageContent, Action<Func<Stream, bool>> createStream)
        {
            if (isCloneNeeded)
            {
                var newPageContent = new ScanResult();
                createStream(stream =>
                {
                    new ResourceScanner(new ContentStream2(SourceDoc, stream, true, pageContent), pageContent,
                            newPageContent)
                        .Parse();
                    return true;
                });
                var ret = newPageContent.Build(this);
                // ProcSet is not part of the scan result, so it is cloned separately. It stays
                // null when the source has none.
                ret.ProcSet = pageContent.ProcSet?.CloneForMerge(this) as IPdfArray;
                return ret;
            }
            return CloneObject(pageContent);
        }
        
        /// <summary>
        /// A null source returns default(T) rather than throwing.
        /// </summary>
        internal T CloneObject<T>(T src)
            where T : IPdfObject
        {
            if (src == null)
                return default;
            return (T) src.CloneForMerge(this);
        }
    }

    /// <summary>
    /// Options for exporting FDF.
    /// </summary>
    public class ExportFormDataOptions
    {
        /// <summary>
        /// Shared instance used when the caller passes no options. Its value matches the field
        /// default, so password fields are skipped.
        /// </summary>
        internal static ExportFormDataOptions Default = new ExportFormDataOptions
        {
            ExportPasswordFields = false
        };

        private bool _exportPasswordFields;

        /// <summary>
        /// Gets or sets a value that specifies whether or not to export text fields that contain passwords.
        /// The default value is false. If true, password fields are exported like normal text fields. Otherwise, they are not exported.
        /// </summary>
        public bool ExportPasswordFields
        {
            get => _exportPasswordFields;
            set => _exportPasswordFields = value;
        }
    }

    /// <summary>
    /// Options used to decrypt a password protected document.
    /// </summary>
    public partial class DecryptionOptions
    {
        /// <summary>
        /// Holds the string form or the byte form, whichever was set last. The two password
        /// properties overwrite each other.
        /// </summary>
        internal PasswordValue password;
        private bool _throwExceptionIfInvalidPassword = true;
        private bool _throwExceptionIfUnsupportedSecurityOptions = true;

        /// <summary>
        /// Gets or sets the password as a string.
        /// </summary>
        public string StringPassword
        {
            get => password?.StringValue;
            // A null or empty string clears the password, and after that both getters return null.
            set => password = PasswordValue.FromString(value);
        }

        /// <summary>
        /// Gets or sets the password as an array of bytes.
        /// </summary>
        public byte[] BytesPassword
        {
            get => password?.BytesValue;
            // A null or empty array clears the password, the same way as an empty string.
            set => password = PasswordValue.FromBytes(value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether to throw an exception if the password is invalid.
        /// The default value is true.
        /// </summary>
        public bool ThrowExceptionIfInvalidPassword
        {
            get => _throwExceptionIfInvalidPassword;
            set => _throwExceptionIfInvalidPassword = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to throw an exception if the security options are not supported.
        /// The default value is true.
        /// </summary>
        public bool ThrowExceptionIfUnsupportedSecurityOptions
        {
            get => _throwExceptionIfUnsupportedSecurityOptions;
            set => _throwExceptionIfUnsupportedSecurityOptions = value;
        }
    }

    public partial class EldeRaDocument
    {
        private sealed class NamedDestinationBuilder
        {
            public IPdfDict dictionary;
            public PdfName name;

            internal ImageApplier Create()
            {
                return new DictImageApplier(dictionary, name);
            }
        }

        private sealed class AssociatedFilesRemover
        {
            public ICollection<FileSpecification> fileSpecs;

            internal bool RemoveFrom(AssociatedFiles associatedFiles)
            {
                foreach (var fileSpec in fileSpecs)
                    associatedFiles.Remove(fileSpec);
                return true;
            }
        }

        private sealed class ImageFileSaver
        {
            public string filePattern;
            public BitmapSaver saveCallback;

            /// <summary>
            /// Only the page number is substituted into the pattern, as {0}, and it is one-based.
            /// The index argument is ignored, so images that share a page write to the same file
            /// and the last one wins.
            /// </summary>
            internal void Save2(GcBitmap bitmap, int pageIndex, int index)
            {
                using (var fs = new FileStream(string.Format(filePattern, pageIndex + 1), FileMode.Create, FileAccess.ReadWrite))
                    saveCallback(bitmap, fs);
            }
        }

        private sealed class TextMapFragmentAppender
        {
            public TextMapFragment fragment;

            internal void AppendFragment(FoundPosition position)
            {
                fragment.Add(position.TextMapFragment);
            }
        }

        private sealed class TextMapFragmentCollector
        {
            public TextMapFragment fragment;

            internal void CollectFragment(FoundPosition position)
            {
                fragment.Add(position.TextMapFragment);
            }
        }

        private sealed class FoundPositionList
        {
            public List<FoundPosition> positions;
        }

        private sealed class FoundPositionPageAssigner
        {
            public int pageIndex;
            public FoundPositionList foundPositions;

            internal void Assign(FoundPosition position)
            {
                position.PageIndex = pageIndex;
                foundPositions.positions.Add(position);
            }
        }

        private sealed class AssociatedFilesCollector
        {
            public HashSet<AssociatedFiles> seenFiles;
            public Func<AssociatedFiles, bool> callback;

            internal bool Collect(PageResources resources)
            {
                // Returning true means keep scanning. A resource set with no XObjects adds
                // nothing.
                if (!resources.HasXObjects())
                    return true;
                foreach (PdfWrapperBase xObject in resources.XObjects.Values)
                {
                    AssociatedFiles associatedFiles = null;
                    // Form XObjects are read only when they report associated files. Image objects
                    // are read directly and may yield null.
                    if (xObject is FormXObject formXObject && formXObject.HasAssociatedFiles)
                        associatedFiles = formXObject.AssociatedFiles;
                    else if (xObject is PdfImageObjectBase imageObject)
                        associatedFiles = imageObject.AssociatedFiles;
                    // seenFiles stops the same collection from being reported twice. Scanning
                    // stops as soon as the callback returns false.
                    if (associatedFiles != null && seenFiles.Add(associatedFiles) && !callback(associatedFiles))
                        return false;
                }
                return true;
            }
        }

        private sealed class WidgetAnnotationFilterHolder
        {
            public Func<WidgetAnnotation, IPdfDict, PdfName, IXObject, bool> filter;
        }

        private sealed class WidgetAnnotationFilterInvoker
        {
            public WidgetAnnotation widget;
            public WidgetAnnotationFilterHolder filterHolder;

            internal bool Invoke(IPdfDict dict, PdfName name, IXObject xObject)
            {
                // Passes the stored widget to the shared filter, so that the filter receives it
                // alongside each dictionary entry.
                return filterHolder.filter(widget, dict, name, xObject);
            }
        }

        [StructLayout(LayoutKind.Auto)] // to remove a performance warning
        private struct DocumentStateSnapshot
        {
            public HashSet<ContentStreamSet> referencedObjects;
            public DocumentStats stats;
            public EldeRaDocument document;
            public HashSet<IXObject> xObjects;
        }

        /// The method used to generate custom image file names. For example:<br/>
        /// <code>(bitmap, pageIndex, index) =>
        /// {
        ///     using (var fs = new FileStream("media/image" + index + ".png", System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
        ///         bitmap.Save(fs, GcBitmap.Format.Png);
        /// }</code><br/>
        /// In addition to <c>bitmap.Save()</c>, you can apply any custom processing, such as performing post-processing from outside 
        /// using a third-party image processing library.
        public delegate void SaveAsImageDelegate(GcBitmap bitmap, int pageIndex, int index);

        private delegate void BitmapSaver(GcBitmap bitmap, Stream stream);

        internal delegate bool ActionVisitor(ref ActionBase action);

        private enum FontRelation : int
        {
            Unspecified = 0,
            Primary = 1,
            Secondary = 2,
            Tertiary = 3,
        }
    }

    /// <summary>
    /// The information about a PDF image.
    /// </summary>
    public class PdfImageInfo
    {
        private PdfImageBase _image;
        private List<PdfImageLocation> _locations = new List<PdfImageLocation>();
        private List<PdfImageWidgetAnnotationReference> _widgetRefs = new List<PdfImageWidgetAnnotationReference>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfImageInfo"/> class.
        /// </summary>
        /// <param name="image">The PDF image.</param>
        public PdfImageInfo(PdfImageBase image)
        {
            _image = image;
        }

        /// <summary>
        /// Gets the PDF image object.
        /// </summary>
        public PdfImageBase Image => _image;

        /// <summary>
        /// Gets the locations of the <see cref="PdfImageInfo.Image"/>.
        /// </summary>
        public List<PdfImageLocation> Locations => _locations;

        /// <summary>
        /// Gets the references to the form field widget annotations that the image belongs to.
        /// </summary>
        public List<PdfImageWidgetAnnotationReference> WidgetReferences => _widgetRefs;
    }
    /// <summary>
    /// The location of the PDF image in a page.
    /// </summary>
    public class PdfImageLocation
    {
        private readonly Page _page;
        private readonly AnnotationBase _annotation;
        private readonly FormXObject _formXObject;
        private readonly Quadrilateral _pageBounds;
        private readonly Quadrilateral _taggedPageBounds;

        /// <summary>
        /// taggedPageBounds is stored apart from pageBounds and is exposed only internally, as
        /// TransformedBounds.
        /// </summary>
        internal PdfImageLocation(Page page, AnnotationBase annotation, FormXObject formXObject, Quadrilateral pageBounds, Quadrilateral taggedPageBounds)
        {
            this._page = page;
            this._annotation = annotation;
            this._formXObject = formXObject;
            this._pageBounds = pageBounds;
            this._taggedPageBounds = taggedPageBounds;
        }

        internal Quadrilateral TransformedBounds => _taggedPageBounds;

        /// <summary>
        /// Gets the page.
        /// </summary>
        public Page Page => _page;

        /// <summary>
        /// Gets the annotation.
        /// </summary>
        public AnnotationBase Annotation => _annotation;

        /// <summary>
        /// Gets the form XObject.
        /// </summary>
        public FormXObject FormXObject => _formXObject;

        /// <summary>
        /// Gets the position of the image in user space.
        /// </summary>
        public Quadrilateral PageBounds => _pageBounds;
    }

    /// <summary>
    /// The reference to the form field widget annotation that the PDF image belongs to.
    /// </summary>
    public class PdfImageWidgetAnnotationReference
    {
        private readonly WidgetAnnotation _widget;
        private readonly PdfName _propName;

        internal PdfImageWidgetAnnotationReference(WidgetAnnotation widgetAnnotation, PdfName propName)
        {
            this._widget = widgetAnnotation;
            this._propName = propName;
        }

        /// <summary>
        /// Gets the widget annotation.
        /// </summary>
        public WidgetAnnotation WidgetAnnotation => _widget;

        /// <summary>
        /// Gets the name of the property that references the <see cref="PdfImageWidgetAnnotationReference.WidgetAnnotation"/>.
        /// </summary>
        public PdfName PropName => _propName;
    }

    public class MergeDocumentOptions
    {
        /// <summary>
        /// -1 means append after the last page. Otherwise the pages are inserted after the target
        /// page with this zero-based index.
        /// </summary>
        private int _index = -1;
        private OutputRange _pagesRange;
        private bool _copyNamedDestinations;
        private bool _copyDocLevelEmbeddedFiles;
        /// <summary>
        /// Fields, optional content, associated files and article threads are copied by default.
        /// Named destinations and document-level embedded files are not.
        /// </summary>
        private bool _copyFields = true;
        private OutlineMergeMode _outlineMergeMode;
        private OutlineNodeCollection _destinationOutlines;
        private bool _isStructTreeMerged;
        private StructTreeItemCollection _destinationStructTreeItems;
        private bool _copyOptionalContent = true;
        private bool _copyAssociatedFiles = true;
        private bool _copyArticleThreads = true;
        private bool _removeDuplicateImages;

        /// <summary>
        /// Not a user setting. It is set by the library while a merge is in progress.
        /// </summary>
        internal bool IsMerging { get; set; }

        /// <summary>
        /// Gets or sets the index of the target page <i>after</i> which the source pages are added.
        /// The first page is at index 0.<para/>
        /// If -1, the source pages are added to the end of the target document.
        /// </summary>
        public int Index
        {
            get => _index;
            set => _index = value;
        }

        /// <summary>
        /// Gets or sets the range of pages that must be copied in the destination document.
        /// </summary>
        public OutputRange PagesRange
        {
            get => _pagesRange;
            set => _pagesRange = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to copy named destinations <i>'nested within
        /// a document structure'</i> (those with <see cref="NamedDestination"/> base class).
        /// Named destinations of type <see cref="GotoAction"/> and <see cref="URIAction"/> are always copied
        /// from the source document.
        /// Default is false.
        /// For further information, see PDF 32000-1:2008, Section 12.6.
        /// </summary>
        public bool CopyNamedDestinations
        {
            get => _copyNamedDestinations;
            set => _copyNamedDestinations = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to copy document level embedded files but not file attachments.
        /// Default is false.
        /// </summary>
        public bool CopyDocumentLevelEmbeddedFiles
        {
            get => _copyDocLevelEmbeddedFiles;
            set => _copyDocLevelEmbeddedFiles = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether form fields must be copied along with their widget annotations.
        /// </summary>
        public bool CopyFields
        {
            get => _copyFields;
            set => _copyFields = value;
        }

        /// <summary>
        /// Gets or sets a value indicating the mode of merging bookmarks of the source document with bookmarks of the destination document.
        /// </summary>
        /// <remarks>The default value is <see cref="OutlineMergeMode.DestinationOnly"/>.
        /// </remarks>
        public OutlineMergeMode OutlineMergeMode
        {
            get => _outlineMergeMode;
            set => _outlineMergeMode = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="OutlineNodeCollection"/> as the parent of the bookmarks of the source document.
        /// </summary>
        /// <remarks>The default value is null.
        /// </remarks>
        public OutlineNodeCollection DestinationOutlines
        {
            get => _destinationOutlines;
            set => _destinationOutlines = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to merge the structure tree of source document with the destination document.
        /// </summary>
        public bool MergeStructTree
        {
            get => _isStructTreeMerged;
            set => _isStructTreeMerged = value;
        }

        /// <summary>
        /// Gets or sets the <see cref="StructTreeItemCollection"/> as the parent of the structure tree of the source document.
        /// </summary>
        /// <remarks>The default value is 'null' and that means the structure tree items are appended to destination document root structure item.
        /// </remarks>
        public StructTreeItemCollection DestinationStructTreeItems
        {
            get => _destinationStructTreeItems;
            set => _destinationStructTreeItems = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether optional contents must be copied.
        /// The default value is true. If false, all optional contents are omitted.
        /// </summary>
        public bool CopyOptionalContent
        {
            get => _copyOptionalContent;
            set => _copyOptionalContent = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether associated files need to be copied.
        /// The default value is true. If false, all associated files are omitted.
        /// </summary>
        public bool CopyAssociatedFiles
        {
            get => _copyAssociatedFiles;
            set => _copyAssociatedFiles = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether article threads need to be copied.
        /// The default value is true. If false, all article threads are omitted.
        /// </summary>
        public bool CopyArticleThreads
        {
            get => _copyArticleThreads;
            set => _copyArticleThreads = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether duplicate images need to be removed.
        /// The first found image is considered to be the origin.
        /// The default value is false.
        /// </summary>
        public bool RemoveDuplicateImages
        {
            get => _removeDuplicateImages;
            set => _removeDuplicateImages = value;
        }
    }

    /// <summary>
    /// Provides options for rendering document pages to images.
    /// </summary>
    public class SaveAsImageOptions
    {
        /// <summary>
        /// None means the rendering can never be cancelled.
        /// </summary>
        private CancellationToken _cancellationToken = CancellationToken.None;
        private DrawAnnotationFilterCallback _drawAnnotationFilter;
        private InterpolationMode _interpolationMode = InterpolationMode.Downscale;

        /// <summary>
        /// Gets or sets the <see cref="CancellationToken"/> object used by rasterizing to monitor cancellation requests.
        /// </summary>
        /// <remarks>
        /// When there is a pending cancellation request, 
        /// a call to <c>SaveAsImage</c> method throws a <see cref="PdfOperationCanceledException"/> exception.
        /// </remarks>
        public CancellationToken CancellationToken { get => _cancellationToken; set => _cancellationToken = value; }

        /// <summary>
        /// Gets or sets the interpolation mode used by rasterizing. 
        /// </summary>
        public InterpolationMode InterpolationMode { get => _interpolationMode; set => _interpolationMode = value; }

        /// <summary>
        /// Kept for compatibility. Callers should use ViewState instead.
        /// </summary>
        [Obsolete("Use ViewState instead.")]
        public bool Print { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="Zoom"/> factor that specifies the zooming applied to <see cref="IViewer.DisplayedPageIndex"/>.
        /// </summary>
        public float Zoom { get; set; } = 1;

        /// <summary>
        /// Gets or sets the background color used by the rasterizer. 
        /// </summary>
        public Color BackColor { get; set; } = Color.White;

        /// <summary>
        /// Gets or sets the DPI units for the image bitmap. The default value is 96.<para/>
        /// <see cref="Resolution"/> is used to perform rasterization at device resolutions other than the 1:1 scaling factor 
        /// that assumes that a user space unit is equal to a device pixel.
        /// </summary>
        public float Resolution { get; set; } = 96;

        /// <summary>
        /// Gets or sets a value indicating whether to draw PDF annotations in the bitmap.
        /// </summary>
        public bool DrawAnnotations { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to draw PDF form fields in the bitmap.
        /// </summary>
        public bool DrawFormFields { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to use the rendering cache to store and retrieve 
        /// the rendering results of PDF page templates and annotation appearance streams.
        /// </summary>
        /// <remarks>The default value is 'true'.<para/>
        /// Caching improves the performance of rendering to bitmaps when your system can reuse PDF appearance streams. 
        /// It is effective if the source files share common cross-file forms that are referenced by <see cref="Pdf.Annotations.AnnotationBase.AP"/>. <para/>
        /// In the case of rendering the same document that is already open, 
        /// you should use the instance of <see cref="EldeRaViewer"/> for better performance.</remarks>
        public bool UseRenderingCache { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to use the cache to store and retrieve the font glyph bitmaps.
        /// </summary>
        public bool UseGlyphBitmapCache { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to allow the use of embedded SBIT bitmaps as glyph bitmaps by rasterization.
        /// </summary>
        public bool AllowFontSbits { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether SVG text should be drawn as path or text. The default value is true.
        /// </summary>
        public bool DrawSvgTextAsPath { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether we need to render exact glyph position.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If <b>true</b> we need to render exact glyph position specified in PDF document. If <b>false</b> we can use hinting to improve the glyph renderring quality.
        /// </para>
        /// <para>
        /// If <b>false</b> we can drastically improve the performance when a document has a lot of fonts(thanks to caching in hinting engine).
        /// </para>
        /// </remarks>
        public bool PreciseCharPositions { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether the fonts from SVG file should be embedded in image. The default value is false.
        /// </summary>
        public bool EmbedSvgFonts { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the exceptions of rasterization should be ignored. Default value is <c>true</c>.
        /// </summary>
        public bool IgnoreErrors { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether hinting is enabled. The default value is true.
        /// </summary>
        [Obsolete("This property has no effect, font hinting is always enabled.")]
        public bool EnableFontHinting { get => true; set { } }

        public DrawAnnotationFilterCallback DrawAnnotationFilter
        {
            get => _drawAnnotationFilter;
            set => _drawAnnotationFilter = value;
        }

        /// <summary>
        /// Shared defaults used when the caller passes no options. Mutating this instance would
        /// change the defaults for every later call.
        /// </summary>
        internal static readonly SaveAsImageOptions Default = new SaveAsImageOptions();

        /// <summary>
        /// The callback sets drawAnnotation to false to skip drawing an annotation.
        /// </summary>
        public delegate void DrawAnnotationFilterCallback(EldeRaDocument doc, Page page, AnnotationBase annotation, ref bool drawAnnotation);
    }

    /// <summary>
    /// Provides settings for the <see cref="Page.OptimizeContent(OptimizeFontsOptions)"/> method.
    /// </summary>
    public class OptimizeFontsOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether to use the same font instance across
        /// the entire document, based on the fonts' PostScript names.
        /// The property applies only in cases when the document that you optimize has one or more fonts
        /// with the same PostScript name that are actually different subsets of the same font.<para/>
        /// The default value is true and that means that the common fonts will be merged in one subset 
        /// which allows to avoid wasting disk space. 
        /// If you want to have the subsets in the saved document different, 
        /// set the property to false in order to produce a document which is smaller in size.
        /// If the source document doesn't have repeated fonts with the same PostScript name,
        /// the value of this property doesn't affect the output.
        /// </summary>
        public bool MergeSubsets { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether to remove glyphs that are embedded but not used in the document.
        /// Default value is true.
        /// </summary>
        public bool RemoveUnusedGlyphs { get; set; } = true;

        /// <summary>
        /// Shared default instance. It must not be mutated.
        /// </summary>
        internal static readonly OptimizeFontsOptions Default = new OptimizeFontsOptions();
    }

    /// <summary>
    /// Provides settings for document optimization.
    /// </summary>
    public class OptimizeDocumentOptions
    {
        private CompressionLevel _compressionLevel = CompressionLevel.Optimal;
        private PdfStreamHandling _pdfStreamHandling = PdfStreamHandling.MinimizeSize;
        private OptimizeFontsOptions _fontsOptions = new OptimizeFontsOptions();
        private bool _removeEmbeddedFonts;
        private UseObjectStreams _useObjectStreams = UseObjectStreams.Single;
        private bool _removeDuplicateImages = true;
        private bool _discardEmbeddedPageThumbnails;
        private bool _discardOutlines;
        /// <summary>
        /// Internal only. Object streams are kept by default.
        /// </summary>
        private bool _keepObjectStreams = true;
        private bool _discardSubmitImportResetActions;
        private bool _discardJavaScriptActions;
        private bool _minimizeSizeFlag;
        private bool _discardEmbeddedFiles;

        /// <summary>
        /// Gets or sets the <see cref="System.IO.Compression.CompressionLevel"/>.
        /// </summary>
        public CompressionLevel CompressionLevel
        {
            get => _compressionLevel;
            set => _compressionLevel = value;
        }

        /// <summary>
        /// Gets or sets how streams will be handled.
        /// </summary>
        public PdfStreamHandling PdfStreamHandling
        {
            get => _pdfStreamHandling;
            set => _pdfStreamHandling = value;
        }

        /// <summary>
        /// Gets or sets how the object streams will be used.
        /// </summary>
        public UseObjectStreams UseObjectStreams
        {
            get => _useObjectStreams;
            set => _useObjectStreams = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether embedded fonts remove is required.
        /// Default value is false.
        /// </summary>
        public bool RemoveEmbeddedFonts
        {
            get => _removeEmbeddedFonts;
            set => _removeEmbeddedFonts = value;
        }
        
        /// <summary>
        /// Gets or sets the optimize fonts options.
        /// </summary>
        public OptimizeFontsOptions OptimizeFontsOptions
        {
            get => _fontsOptions;
            set => _fontsOptions = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to remove duplicate images from the document.
        /// The default value is true.
        /// </summary>
        public bool RemoveDuplicateImages
        {
            get => _removeDuplicateImages;
            set => _removeDuplicateImages = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to discard embedded page thumbnail images from the document.
        /// The default value is false.
        /// </summary>
        public bool DiscardEmbeddedPageThumbnails
        {
            get => _discardEmbeddedPageThumbnails;
            set => _discardEmbeddedPageThumbnails = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to discard outlines (Bookmarks) from the document.
        /// The default value is false.
        /// </summary>
        public bool DiscardOutlines
        {
            get => _discardOutlines;
            set => _discardOutlines = value;
        }

        internal bool KeepObjectStreams
        {
            get => _keepObjectStreams;
            set => _keepObjectStreams = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to discard actions related to form submission,
        /// import or reset (<see cref="SubmitFormAction"/>, <see cref="ImportDataAction"/>, and <see cref="ResetFormAction"/>),
        /// such as such as event handlers associated with non-button form fields.
        /// The default value is false.
        /// </summary>
        public bool DiscardSubmitImportResetActions
        {
            get => _discardSubmitImportResetActions;
            set => _discardSubmitImportResetActions = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to discard JavaScript actions,
        /// such as event handlers that belong to non-button form field widget annotations.
        /// The default value is false.
        /// </summary>
        public bool DiscardJavaScriptActions
        {
            get => _discardJavaScriptActions;
            set => _discardJavaScriptActions = value;
        }

        internal bool MinimizeSizeFlag
        {
            get => _minimizeSizeFlag;
            set => _minimizeSizeFlag = value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to discard embedded files from the document.
        /// The default value is false.
        /// </summary>
        public bool DiscardEmbeddedFiles
        {
            get => _discardEmbeddedFiles;
            set => _discardEmbeddedFiles = value;
        }

        /// <summary>
        /// Discards outlines, embedded files, form and JavaScript actions, and embedded fonts, and
        /// marks the options for minimum size. Page thumbnails are kept.
        /// </summary>
        public void SetForMinimumSize()
        {
            this.CompressionLevel = CompressionLevel.Optimal;
            this.PdfStreamHandling = PdfStreamHandling.MinimizeSize;
            this.UseObjectStreams = UseObjectStreams.Single;
            this.RemoveEmbeddedFonts = true;
            this.RemoveDuplicateImages = true;
            this.DiscardEmbeddedPageThumbnails = false;
            this.DiscardOutlines = true;
            this.DiscardSubmitImportResetActions = true;
            this.DiscardJavaScriptActions = true;
            this.MinimizeSizeFlag = true;
            this.DiscardEmbeddedFiles = true;
        }

        /// <summary>
        /// Shared default instance, which keeps all content and removes duplicate images. It must
        /// not be mutated.
        /// </summary>
        internal static readonly OptimizeDocumentOptions Default = new OptimizeDocumentOptions();
    }
}
