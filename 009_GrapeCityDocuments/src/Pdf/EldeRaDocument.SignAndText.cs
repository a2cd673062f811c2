using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Pdf.AcroForms;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Pdf.Operators;
using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.TextMap;
using GrapeCity.Documents.Pdf.Wrappers;
using GrapeCity.Documents.Pdf.Writer;
using GrapeCity.Documents.Fonts;
using GrapeCity.Documents.Svg;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace GrapeCity.Documents.Pdf
{
    /// <summary>
    /// Represents a PDF document that can be created by loading a file or a stream,
    /// or from <see cref="EldeRaGraphics"/> instance after drawing. 
    /// </summary>
    public partial class EldeRaDocument
    {
        /// <summary>
        /// Saves the content of the loaded PDF document to a file.
        /// </summary>
        /// <param name="stream">The stream to save the document to.</param>
        /// <param name="viewState">The <see cref="ViewState"/> instance.</param>
        /// <param name="pageRange">Type <see cref="GrapeCity.Documents.Common.OutputRange"/>that specifies what pages are used to export.</param>
        /// <param name="options">A <see cref="SaveAsImageOptions"/> instance that contains saving settings. If not specified, the default image settings are used.</param>
        /// <param name="frameSettings">A <see cref="TiffFrameSettings"/> instance that contains frame saving settings.</param>
        public void SaveAsTiff(Stream stream, ViewState viewState,
            Common.OutputRange? pageRange = null, SaveAsImageOptions? options = null,
            TiffFrameSettings? frameSettings = null)
        {
            // Nothing is written to the stream when the document has no pages, and the writer is
            // never created.
            var pages = Pages;
            if (pages.Count <= 0)
                return;
            if (options == null)
                options = SaveAsImageOptions.Default;
            // With Print set, a viewState passed in by the caller is switched to Print mode in
            // place and stays that way after the call.
            if (options.Print)
            {
                if (viewState == null)
                    viewState = new ViewState(this, false) { Mode = ViewState.ViewMode.Print };
                else
                    viewState.Mode = ViewState.ViewMode.Print;
            }
            else if (viewState == null)
                viewState = new ViewState(this, false);
            if (pageRange == null)
                pageRange = Common.OutputRange.All;
            // pageCount is the progress denominator below. An empty range returns before any TIFF
            // data is written.
            int pageCount = pageRange.GetPageCount(1, pages.Count);
            if(pageCount <= 0)
                return;
            bool useGlyphCache = false;
            bool useBitmapGlyphCache = false;
            bool allowFontSbits = false;
            // The two glyph caches are exclusive: the path cache when UseGlyphBitmapCache is off,
            // the bitmap cache when it is on. AllowFontSbits only takes effect with the bitmap
            // cache, and neither cache is used without UseRenderingCache.
            if (options.UseRenderingCache)
            {
                if (!options.UseGlyphBitmapCache)
                    useGlyphCache = true;
                else
                {
                    useBitmapGlyphCache = true;
                    allowFontSbits = options.AllowFontSbits;
                }
            }
            // These using declarations are disposed in reverse order when the method exits,
            // including the early return on cancellation.
            using var writer = new GcTiffWriter(stream, false, false);
            using var tiffImg = GeneralHelpers.CreateBitmap();
            // A null cache is allowed here, since using skips disposal of null.
            using var pathCache = useGlyphCache ? new GrapeCity.Documents.Drawing.GlyphPathCache() : null;
            // One rendering cache is shared by every page of the export.
            using var renderingCache = options.UseRenderingCache ? new RenderingCache(200) : null;
            tiffImg.GlyphPathCache = pathCache;
            // The enumerator yields 1-based page numbers, hence the -1 when indexing.
            var enm = pageRange.GetEnumerator(1, pages.Count);
            int count = 0;
            while (enm.MoveNext())
            {
                // Cancellation is checked before each page, so a cancelled export holds only the
                // pages finished before it.
                if (IsCancelled(options))
                    return;
                var page = pages[enm.Current - 1];
                // Render size is taken at 96 dpi, multiplied by Zoom, then scaled to Resolution
                // and rounded to the nearest pixel. For example, width 816 at Zoom 1.5 and
                // Resolution 200 gives 1224 * 200 / 96 + 0.5 = 2550.5, stored as 2550.
                var size = page.GetRenderSize(96f, 96f);
                size.Width *= options.Zoom;
                size.Height *= options.Zoom;
                int w = (int)(size.Width * options.Resolution / 96.0f + 0.5f);
                int h = (int)(size.Height * options.Resolution / 96.0f + 0.5f);
                // The bitmap is reused across pages and only recreated when the pixel size
                // changes, so consecutive pages of the same size share one buffer.
                if (tiffImg.PixelWidth != w || tiffImg.PixelHeight != h)
                {
                    tiffImg.DiscardImage();
                    tiffImg.CreateImage(w, h, false, options.Resolution, options.Resolution);
                }
                using (var gr = tiffImg.CreateGraphics(options.BackColor))
                {
                    if (gr.IsBlendModeSupported(BlendMode.Normal))
                        gr.BlendMode = BlendMode.Normal;
                    Page.PrepareGraphics(gr, useBitmapGlyphCache, allowFontSbits, options.InterpolationMode);

                    // The destination rectangle is in zoomed 96-dpi units, not in pixels.
                    page.Draw(gr, new RectangleF(0, 0, size.Width, size.Height),
                        viewState, options.DrawAnnotations, options.DrawFormFields, renderingCache,
                        options.IgnoreErrors, options.DrawAnnotationFilter);
                }

                // Without frame settings every frame is written with Deflate.
                var compression = frameSettings != null ? frameSettings.Compression : TiffCompression.Deflate;
                // CCITT and RLE frames are written from a bilevel image. The page is converted to
                // BT.601 grayscale and dithered with Floyd-Steinberg, then reduced to one bit per
                // pixel. After grayscale the red channel carries the gray value, so reading only
                // Red loses nothing.
                if (compression == TiffCompression.Ccitt3 || compression == TiffCompression.Ccitt4 || compression == TiffCompression.Rle)
                {
                    tiffImg.ApplyEffect(GrapeCity.Documents.Imaging.GrayscaleEffect.Get(GrayscaleStandard.BT601), null);
                    tiffImg.ApplyEffect(GrapeCity.Documents.Imaging.DitheringEffect.Get(DitheringMethod.FloydSteinberg), null);
                    var bilevelBitmap = tiffImg.ToBilevelBitmap(ColorChannel.Red, false, compression == TiffCompression.Rle);
                    writer.AppendFrame(bilevelBitmap, frameSettings);
                    // The bilevel copy is only needed until its frame is appended.
                    bilevelBitmap.Dispose();
                }
                else
                    writer.AppendFrame(tiffImg, frameSettings);

                count++;
                // Progress is reported after each frame as a fraction of pageCount, so 3 of 4
                // pages gives 0.75. A false return stops the export, and frames already appended
                // remain.
                if (!this.OnSavingDocument((float)count / pageCount, true))
                    break;
            }
        }

        /// <summary>
        /// Saves the content of the loaded PDF document to a file.
        /// </summary>
        /// <param name="stream">The stream to save the document to.</param>
        /// <param name="pageRange">Type <see cref="GrapeCity.Documents.Common.OutputRange"/>that specifies what pages are used to export.</param>
        /// <param name="options">A <see cref="SaveAsImageOptions"/> instance that contains saving settings. If not specified, the default image settings are used.</param>
        /// <param name="frameSettings">A <see cref="TiffFrameSettings"/> instance that contains frame saving settings.</param>
        public void SaveAsTiff(Stream stream,
            Common.OutputRange? pageRange = null, SaveAsImageOptions? options = null,
            TiffFrameSettings? frameSettings = null)
        {
            SaveAsTiff(stream, null, pageRange, options, frameSettings);
        }

        /// <summary>
        /// Saves the content of the loaded PDF document to a file.
        /// </summary>
        /// <param name="filePath">The name of the created file.</param>
        /// <param name="viewState">The <see cref="ViewState"/> instance.</param>
        /// <param name="pageRange">Type <see cref="GrapeCity.Documents.Common.OutputRange"/>that specifies what pages are used to export.</param>
        /// <param name="options">A <see cref="SaveAsImageOptions"/> instance that contains saving settings. If not specified, the default image settings are used.</param>
        /// <param name="frameSettings">A <see cref="TiffFrameSettings"/> instance that contains frame saving settings.</param>
        public void SaveAsTiff(string filePath, ViewState viewState,
            Common.OutputRange? pageRange = null, SaveAsImageOptions? options = null,
            TiffFrameSettings? frameSettings = null)
        {
            // Checked before opening the file, so an empty document neither creates nor truncates
            // filePath.
            if (Pages.Count <= 0)
                return;
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite))
                SaveAsTiff(stream, viewState, pageRange, options, frameSettings);
        }

        /// <summary>
        /// Saves the content of the loaded PDF document to a file.
        /// </summary>
        /// <param name="filePath">The name of the created file.</param>
        /// <param name="pageRange">Type <see cref="GrapeCity.Documents.Common.OutputRange"/>that specifies what pages are used to export.</param>
        /// <param name="options">A <see cref="SaveAsImageOptions"/> instance that contains saving settings. If not specified, the default image settings are used.</param>
        /// <param name="frameSettings">A <see cref="TiffFrameSettings"/> instance that contains frame saving settings.</param>
        public void SaveAsTiff(string filePath,
            Common.OutputRange? pageRange = null, SaveAsImageOptions? options = null,
            TiffFrameSettings? frameSettings = null)
        {
            SaveAsTiff(filePath, null, pageRange, options, frameSettings);
        }

        /// <summary>
        /// Saves the content of the loaded PDF document to a file.
        /// </summary>
        /// <param name="filePath">The name of the created file.</param>
        /// <param name="viewState">The <see cref="ViewState"/> instance.</param>
        /// <param name="pageRange">Type <see cref="GrapeCity.Documents.Common.OutputRange"/>that specifies what pages are used to export.</param>
        /// <param name="options">A <see cref="SaveAsImageOptions"/> instance that contains saving settings. If not specified, the default image settings are used.</param>
        /// <param name="xmlSettings">A <see cref="XmlWriterSettings"/> instance thet defines an output file settings.</param>
        public void SaveAsSvg(string filePath, ViewState viewState,
            Common.OutputRange? pageRange = null, SaveAsImageOptions? options = null,
            System.Xml.XmlWriterSettings? xmlSettings = null)
        {
            var pages = Pages;
            if (pages.Count <= 0)
                return;
            // Export is refused unless Handle is the default DocumentMode.
            if (this.Handle != default(DocumentMode))
                throw new InvalidOperationException();
            ApplyTrialWatermark();
            if (options == null)
                options = SaveAsImageOptions.Default;
            if (options.Print)
            {
                if (viewState == null)
                    viewState = new ViewState(this, false) { Mode = ViewState.ViewMode.Print };
                else
                    viewState.Mode = ViewState.ViewMode.Print;
            }
            else if (viewState == null)
                viewState = new ViewState(this, false);
            if (pageRange == null)
                pageRange = Common.OutputRange.All;
            // This cache is created whatever UseRenderingCache says, unlike the TIFF export, and
            // is shared by all pages.
            using var renderingCache = new RenderingCache(2000);
            // No zero check is needed: with an empty range the loop body never runs, so the
            // progress division never sees zero.
            int pageCount = pageRange.GetPageCount(1, pages.Count);
            var enm = pageRange.GetEnumerator(1, pages.Count);
            int count = 0;
            while (enm.MoveNext())
            {
                if (IsCancelled(options))
                    return;
                int pageIndex = enm.Current - 1;
                var page = pages[pageIndex];
                var size = page.GetRenderSize(96f, 96f);
                // SVG size is in zoomed 96-dpi units; Resolution is not applied here.
                float w = size.Width * options.Zoom;
                float h = size.Height * options.Zoom;
                // These are declared inside the loop, so each page's graphics and SVG document are
                // disposed at the end of its iteration.
                using var svgGr = GeneralHelpers.CreateSvgGraphics(w, h);
                if (svgGr.IsBlendModeSupported(BlendMode.Normal))
                    svgGr.BlendMode = BlendMode.Normal;
                svgGr.DrawTextAsPath = options.DrawSvgTextAsPath;
                svgGr.PreciseCharPositions = options.PreciseCharPositions;
                svgGr.EmbedFonts = options.EmbedSvgFonts;
                // An unsupported interpolation mode falls back to NearestNeighbor.
                if (svgGr.IsInterpolationModeSupported(options.InterpolationMode))
                    svgGr.InterpolationMode = options.InterpolationMode;
                else
                    svgGr.InterpolationMode = InterpolationMode.NearestNeighbor;
                page.Draw(svgGr, new RectangleF(0, 0, w, h),
                    viewState, options.DrawAnnotations, options.DrawFormFields, renderingCache,
                    options.IgnoreErrors, options.DrawAnnotationFilter);
                using var svgDoc = svgGr.ToSvgDocument();
                Page.FillSvgBackground(svgDoc, options.BackColor, w, h);
                // filePath is a composite format string filled with the 1-based page number, so
                // "page{0}.svg" gives "page3.svg" for the third page. Without a placeholder every
                // page is saved under the same name and each overwrites the one before. A literal
                // brace must be doubled or String.Format throws FormatException.
                var fileName = String.Format(filePath, pageIndex + 1);
                svgDoc.Save(fileName, xmlSettings);
                count++;
                if (!this.OnSavingDocument((float) count / pageCount, true))
                    break;
            }
        }

        /// <summary>
        /// Saves the content of the loaded PDF document to a file.
        /// </summary>
        /// <param name="filePath">The name of the created file.</param>
        /// <param name="pageRange">Type <see cref="GrapeCity.Documents.Common.OutputRange"/>that specifies what pages are used to export.</param>
        /// <param name="options">A <see cref="SaveAsImageOptions"/> instance that contains saving settings. If not specified, the default image settings are used.</param>
        /// <param name="xmlSettings">A <see cref="XmlWriterSettings"/> instance thet defines an output file settings.</param>
        public void SaveAsSvg(string filePath,
            Common.OutputRange? pageRange = null, SaveAsImageOptions? options = null,
            System.Xml.XmlWriterSettings? xmlSettings = null)
        {
            SaveAsSvg(filePath, null, pageRange, options, xmlSettings);
        }

        /// <summary>
        /// Up to six decimal places with trailing zeros dropped: 1.5 formats as "1.5", 0.1234567 as
        /// "0.123457".
        /// </summary>
        private static string floatFormatValue = @"0.######";
        /// <summary>
        /// ThreadStatic gives each thread its own flag. A value set on one thread is not seen on
        /// another, and every thread starts at false.
        /// </summary>
        [ThreadStatic]
        private static bool buildRichTextStreams = false;
        private static readonly PdfString signatureFilterName = new PdfString("aa");

        /// <summary>
        /// Only non-null, non-empty objects whose DocID is the current SaveGeneration, or
        /// int.MaxValue, are passed on.
        /// </summary>
        private void WriteIfOwned(IPdfObject o)
        {
            if (o != null && (o.DocID == this.SaveGeneration || o.DocID == int.MaxValue) && !o.Empty)
                CrossReferences.Register(o);
        }

        #region stats

        [EditorBrowsable(EditorBrowsableState.Never)]
        public partial class DocumentStats
        {
            private int pagesSize;
            private int formXObjectsSize;
            private int fontsSize;
            private int imagesSize;
            private int streamsSize;

            public int PagesSize { get => pagesSize; internal set => pagesSize = value; }
            public int FormXObjectsSize { get => formXObjectsSize; internal set => formXObjectsSize = value; }
        }

        /// <summary>
        /// Holds one page or form XObject dictionary with its operators, and the operator indices
        /// found to be removable.
        /// </summary>
        private class FormEntry
        {
            public readonly PdfDictWrapper pageDict;
            public OperatorList operators;
            public List<int> removableIndices = new List<int>();

            public FormEntry(PdfDictWrapper pageDict)
            {
                this.pageDict = pageDict;
            }

            /// <summary>
            /// operators must be set before this is called. An image operator is removable when a
            /// matching info has no locations at all, or has a location owned by this dictionary
            /// whose transformed bounds match the operator's bounds by FloatComparer.ad. A matching
            /// info with locations but none here adds the image to keptImages instead. Several
            /// infos for one image can add the same index more than once.
            /// </summary>
            public void CollectImageOperators(IList<PdfImageInfo> imageInfos, HashSet<PdfImageBase> keptImages)
            {
                for (int i = 0; i < operators.Count; i++)
                {
                    var imageOperator = operators[i] as IImageOperator;
                    if (imageOperator == null)
                        continue;
                    var image = imageOperator.Image;
                    if (image == null)
                        continue;
                    var bounds = imageOperator.GetImageContentStreamBounds();
                    foreach (var info in imageInfos)
                    {
                        // Images are matched by reference, not by content.
                        if (!ReferenceEquals(info.Image, image))
                            continue;
                        if (info.Locations == null || info.Locations.Count <= 0)
                        {
                            removableIndices.Add(i);
                            // This continue moves to the next info, not to the next operator.
                            continue;
                        }
                        bool found = false;
                        foreach (var location in info.Locations)
                        {
                            // A location without a FormXObject belongs to its page, otherwise it
                            // belongs to that form.
                            bool sameOwner = (location.FormXObject == null && ReferenceEquals(location.Page, pageDict))
                                || ReferenceEquals(location.FormXObject, pageDict);
                            if (sameOwner && FloatComparer.AreEqual(location.TransformedBounds.ToRect(), bounds.ToRect()))
                            {
                                removableIndices.Add(i);
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            keptImages.Add(image);
                    }
                }
            }
        }

        private class ImageHolder
        {
            public readonly PdfImageBase image;

            public ImageHolder(PdfImageBase image)
            {
                this.image = image;
            }
        }

        private class FieldEntry2
        {
            public Field field;
            public IPdfObject owner;
            public string fieldName;
            public readonly List<FieldEntry2> kids = new List<FieldEntry2>();
        }

        private class FieldEntry
        {
            public string key;
            public string name;
            public readonly List<string> values = new List<string>();
            public string richText;
            public readonly List<FieldEntry> children = new List<FieldEntry>();
        }

        private class EmbeddedFileEntry
        {
            public int pageIndex;
            public int imageCount;
            public int formCount;
        }

        private class PageEntry
        {
            public readonly Page page;
            public readonly PageResources resources;
            public long streamLength;
            public int objectNumber;
            public long offset;
            public long length;

            public PageEntry(Page page)
            {
                this.page = page;
                this.resources = page.InternalResources;
            }
        }

        /// <summary>
        /// Construct before writing and call Capture afterwards. The constructor records the writer
        /// position and zeroes awe and awd, and Capture reads them back. Two trackers cannot
        /// overlap on one writer, because a second constructor resets the same counters. For
        /// example, start position 1000 and position 1450 at Capture give a byteCount of 450.
        /// </summary>
        private class StreamPositionTracker
        {
            public int startIndex;
            public long startPosition; // begin
            public int endIndex;
            public long byteCount;

            public StreamPositionTracker(GrapeCity.Documents.Pdf.Writer.PdfDocStreamWriter docWriter)
            {
                this.startPosition = docWriter.GetPosition();
                docWriter.Doc.CrossReferences.FirstWrittenId = 0;
                docWriter.Doc.CrossReferences.LastWrittenId = 0;
            }

            public void Capture(GrapeCity.Documents.Pdf.Writer.PdfDocStreamWriter docWriter)
            {
                this.startIndex = docWriter.Doc.CrossReferences.FirstWrittenId;
                this.endIndex = docWriter.Doc.CrossReferences.LastWrittenId;
                this.byteCount = docWriter.GetPosition() - this.startPosition;
            }
        }

        private class ObjectCollector : ObjectVisitor
        {
            /// <summary>
            /// The set holds each visited object once, however often it is visited.
            /// </summary>
            public readonly HashSet<IPdfObject> collected = new HashSet<IPdfObject>();

            public override bool Accept(LinearizedStreamWriter writer, IPdfObject e)
            {
                collected.Add(e);
                return false;
            }
        }

        private class FontGroup
        {
            public ContentStreamSet PdfStream;
            public GrapeCity.Documents.Text.Font Font;
            public List<Font> PdfFonts = new List<GrapeCity.Documents.Pdf.Text.Font>();
        }

        private abstract class ObjectVisitor
        {
            public abstract bool Accept(LinearizedStreamWriter writer, IPdfObject o);
        }

        private abstract class ObjectCollectorBase : ObjectVisitor
        {
            public readonly List<PageContentStream> contentStreams = new List<PageContentStream>();
            public readonly List<IPdfObject> otherObjects = new List<IPdfObject>();

            public override bool Accept(LinearizedStreamWriter writer, IPdfObject o)
            {
                return false;
            }

            public void ClearCollected()
            {
                contentStreams.Clear();
                otherObjects.Clear();
            }
        }

        private class ContentObjectCollector : ObjectCollectorBase
        {
            void AddDictEntry(IPdfDict d)
            {
                // Dictionaries whose Type is Pages are left out of otherObjects.
                if (d.TryGet(PdfName.Std.Type, out IPdfName name, true) && name.Name == PdfName.Std.Pages)
                    return;
                this.otherObjects.Add(d);
            }

            public override bool Accept(LinearizedStreamWriter writer, IPdfObject o)
            {
                // Fields, page tree nodes and chunks, and article beads are never collected.
                if (o is Field || o is PageTreeNode || o is PageTreeNode.PageTreeChunk || o is Articles.ArticleBead)
                    return false;
                // Content streams are kept apart from all other objects.
                if (o is PageContentStream s)
                {
                    contentStreams.Add(s);
                    return false;
                }
                if (o is PdfDict)
                {
                    AddDictEntry((PdfDict)o);
                    return false;
                }

                if (o is PdfDictObject)
                {
                    AddDictEntry((PdfDictObject)o);
                    return false;
                }

                this.otherObjects.Add(o);
                return false;
            }
        }

        private class PageStreamSet : ObjectCollectorBase
        {
            /// <summary>
            /// Must be assigned before Accept is called, and objects in it are skipped. Pages
            /// dictionaries are not filtered here, unlike in ContentObjectCollector.
            /// </summary>
            public HashSet<IPdfObject> excludedObjects;

            public override bool Accept(LinearizedStreamWriter writer, IPdfObject o)
            {
                if (o is Field || o is PageTreeNode || o is PageTreeNode.PageTreeChunk || o is Articles.ArticleBead)
                    return false;
                if (o is PageContentStream s)
                {
                    contentStreams.Add(s);
                    return false;
                }

                if (!excludedObjects.Contains(o))
                    this.otherObjects.Add(o);
                return false;
            }
        }

        private class ObjectOrderComparer : IComparer<int>
        {
            private HashSet<int> priorityIds;
            private XRefTable objectTable;
            public ObjectOrderComparer(HashSet<int> priorityIds, XRefTable objectTable)
            {
                this.priorityIds = priorityIds;
                this.objectTable = objectTable;
            }

            /// <summary>
            /// Zero is ordered by plain subtraction, so Compare(0, 5) is -5 and 0 goes before any
            /// positive id. Ids in priorityIds sort after all other ids, and within each group the
            /// order follows objectTable.p. Math.Sign reduces that difference to -1, 0 or 1.
            /// </summary>
            public int Compare(int x, int y)
            {
                if (x == 0 || y == 0)
                    return x - y;
                bool hasX = priorityIds.Contains(x);
                bool hasY = priorityIds.Contains(y);
                if (hasX)
                    return hasY ? Math.Sign(objectTable.GetOffset(x) - objectTable.GetOffset(y)) : 1;
                if (hasY)
                    return -1;
                return Math.Sign(objectTable.GetOffset(x) - objectTable.GetOffset(y));
            }
        }
        #endregion

        /// <summary>
        /// Each font descriptor object and each XObject is counted once per snapshot, so shared
        /// resources add their stream length a single time. A form is added to xObjects before its
        /// own resources are walked, which also ends the recursion when a form refers back to
        /// itself or to a form above it.
        /// </summary>
        private void CollectResources(PageResources resources, ref DocumentStateSnapshot snapshot)
        {
            foreach (var ff in resources.Fonts.Values)
            {
                var fd = ff.GetFontDescriptor();
                if (fd != null)
                {
                    var e = fd.FontProgram as ContentStreamSet;
                    if (e != null && !snapshot.referencedObjects.Contains(e))
                    {
                        snapshot.referencedObjects.Add(e);
                        snapshot.stats.FontsSize += GetStreamLength(e.PdfObject);
                    }
                }
            }

            foreach (var g in resources.XObjects.Values)
            {
                if (g is PdfImage i && !snapshot.xObjects.Contains(i))
                {
                    snapshot.xObjects.Add(i);
                    snapshot.stats.ImagesSize += GetStreamLength(i.PdfObject);
                }
                else if (g is FormXObject f && !snapshot.xObjects.Contains(f))
                {
                    snapshot.xObjects.Add(f);
                    snapshot.stats.FormXObjectsSize += GetStreamLength(f.PdfObject); 
                    var subRes = f.bn_;
                    if (subRes != null)
                        CollectResources(subRes, ref snapshot);
                }
            }
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream 
        /// with <see cref="SaveMode"/> as <see cref="SaveMode.IncrementalUpdate"/> by default.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="fileName">File name for saving PDF document with added signature.</param>
        public void Sign(SignatureProperties signatureProperties,string fileName)
        {
            Sign(signatureProperties, fileName, SaveMode.IncrementalUpdate);
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="stream">PDF document with added signature.</param>
        public void Sign(SignatureProperties signatureProperties, Stream stream)
        {
            // Read and seek are both required, and other streams are rejected before anything is
            // written.
            if (!stream.CanRead || !stream.CanSeek)
                throw new Exception(Strings.InvalidSaveStream);

            Sign(signatureProperties, stream, SaveMode.IncrementalUpdate);
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="fileName">File name for saving PDF document with added signature.</param>
        /// <param name="saveMode">File saving modes enumeration <see cref="SaveMode"/>.</param>
        public void Sign(SignatureProperties signatureProperties, string fileName, SaveMode saveMode)
        {
            // Defaults to PdfStreamHandling.Copy without object streams.
            Sign(signatureProperties, fileName, new SavePdfOptions(saveMode, PdfStreamHandling.Copy, UseObjectStreams.None));
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="stream">PDF document with added signature.</param>
        /// <param name="saveMode">File saving modes enumeration <see cref="SaveMode"/>.</param>
        public void Sign(SignatureProperties signatureProperties, Stream stream, SaveMode saveMode)
        {
            Sign(signatureProperties, stream, new SavePdfOptions(saveMode, PdfStreamHandling.Copy, UseObjectStreams.None));
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="stream">PDF document with added signature.</param>
        /// <param name="saveOptions">File saving modes enumeration <see cref="SavePdfOptions"/>.</param>
        public void Sign(SignatureProperties signatureProperties, Stream stream, SavePdfOptions saveOptions)
        {
            if (!stream.CanRead || !stream.CanSeek)
                throw new Exception(Strings.InvalidSaveStream);

            // An incremental update into an empty stream throws when PreviousXRefOffset is
            // non-negative and there is no incrementalState.
            if (saveOptions.Mode == SaveMode.IncrementalUpdate && this.PreviousXRefOffset >= 0 &&
                incrementalState == null && stream.Length <= 0)
                throw new Exception(Strings.InvalidSignEmptyDocument);

            SaveInternal(signatureProperties, null, stream, saveOptions);
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="fileName">File name for saving PDF document with added signature.</param>
        /// <param name="saveOptions">File saving modes enumeration <see cref="SavePdfOptions"/>.</param>
        public void Sign(SignatureProperties signatureProperties, string fileName, SavePdfOptions saveOptions)
        {
            // For an incremental update an existing file is opened without truncation, so the new
            // data goes onto its current content. Otherwise the file is created or truncated.
            if (saveOptions.Mode == SaveMode.IncrementalUpdate && File.Exists(fileName))
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
                {
                    SaveInternal(signatureProperties, null, stream, saveOptions);
                }
            }
            else
            {
                // A missing file is treated like an empty stream, and the same
                // InvalidSignEmptyDocument rule applies.
                if (saveOptions.Mode == SaveMode.IncrementalUpdate && this.PreviousXRefOffset >= 0 && incrementalState == null)
                    throw new Exception(Strings.InvalidSignEmptyDocument);

                using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    SaveInternal(signatureProperties, null, stream, saveOptions);
                }
            }
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="stream">PDF document with added signature.</param>
        /// <param name="incrementalUpdate">File saving modes enumeration <see cref="SaveMode"/>.</param>
        public void Sign(SignatureProperties signatureProperties, Stream stream, bool incrementalUpdate)
        {
            Sign(signatureProperties, stream, incrementalUpdate ? SaveMode.IncrementalUpdate : SaveMode.FullSave);
        }

        /// <summary>
        /// Represents a digital signature <see cref="SignatureProperties"/> and saves the document to a file or stream.
        /// </summary>
        /// <param name="signatureProperties">Burns aSignature object into a document.</param>
        /// <param name="fileName">File name for saving PDF document with added signature.</param>
        /// <param name="incrementalUpdate">File saving modes enumeration <see cref="SaveMode"/>.</param>
        public void Sign(SignatureProperties signatureProperties, string fileName, bool incrementalUpdate)
        {
            Sign(signatureProperties, fileName, incrementalUpdate ? SaveMode.IncrementalUpdate : SaveMode.FullSave);
        }

        /// <summary>
        /// Burns a <see cref="TimeStampProperties"/> into a document and saves the document to a file or a stream
        /// with <see cref="SaveMode.IncrementalUpdate"/>.
        /// </summary>
        /// <param name="timeStampProperties">Burns a timestamp into a document.</param>
        /// <param name="fileName">File name for saving PDF document with added timestamp.</param>
        public void TimeStamp(TimeStampProperties timeStampProperties, string fileName)
        {
            TimeStamp(timeStampProperties, fileName, SaveMode.IncrementalUpdate);
        }

        /// <summary>
        /// Burns a <see cref="TimeStampProperties"/> into a document and saves the document to a file or a stream
        /// with <see cref="SaveMode.IncrementalUpdate"/>.
        /// </summary>
        /// <param name="timeStampProperties">Burns a timestamp into a document.</param>
        /// <param name="stream">PDF document with added timestamp.</param>
        public void TimeStamp(TimeStampProperties timeStampProperties, Stream stream)
        {
            // Same stream rule as the matching Sign overload.
            if (!stream.CanRead || !stream.CanSeek)
                throw new Exception(Strings.InvalidSaveStream);

            TimeStamp(timeStampProperties, stream, SaveMode.IncrementalUpdate);
        }

        /// <summary>
        /// Burns a <see cref="TimeStampProperties"/> into a document and saves the document to a file or a stream.
        /// </summary>
        /// <param name="timeStampProperties">Burns a timestamp into a document.</param>
        /// <param name="fileName">File name for saving PDF document with added timestamp.</param>
        /// <param name="saveMode">
        /// File saving modes enumeration <see cref="SaveMode"/>.
        /// </param>
        public void TimeStamp(TimeStampProperties timeStampProperties, string fileName, SaveMode saveMode)
        {
            TimeStamp(timeStampProperties, fileName, new SavePdfOptions(saveMode, PdfStreamHandling.Copy, UseObjectStreams.None));
        }

        /// <summary>
        /// Burns a <see cref="TimeStampProperties"/> into a document and saves the document to a file or a stream.
        /// </summary>
        /// <param name="timeStampProperties">Burns a timestamp into a document.</param>
        /// <param name="stream">PDF document with added timestamp.</param>
        /// <param name="saveMode">
        /// File saving modes enumeration <see cref="SaveMode"/>.
        /// </param>
        public void TimeStamp(TimeStampProperties timeStampProperties, Stream stream, SaveMode saveMode)
        {
            TimeStamp(timeStampProperties, stream, new SavePdfOptions(saveMode, PdfStreamHandling.Copy, UseObjectStreams.None));
        }

        /// <summary>
        /// Burns a <see cref="TimeStampProperties"/> into a document and saves the document to a file or a stream.
        /// </summary>
        /// <param name="timeStampProperties">Burns a timestamp into a document.</param>
        /// <param name="stream">PDF document with added timestamp.</param>
        /// <param name="saveOptions">
        /// File saving modes enumeration <see cref="SavePdfOptions"/>
        /// </param>
        public void TimeStamp(TimeStampProperties timeStampProperties, Stream stream, SavePdfOptions saveOptions)
        {
            if (!stream.CanRead || !stream.CanSeek)
                throw new Exception(Strings.InvalidSaveStream);

            // Same rules as the matching Sign overload; only the timestamp is passed to
            // SaveInternal.
            if (saveOptions.Mode == SaveMode.IncrementalUpdate && this.PreviousXRefOffset >= 0 &&
                incrementalState == null && stream.Length <= 0)
                throw new Exception(Strings.InvalidSignEmptyDocument);

            this.SaveInternal(null, timeStampProperties, stream, saveOptions);
        }

        /// <summary>
        /// Burns a <see cref="TimeStampProperties"/> into a document and saves the document to a file or a stream.
        /// </summary>
        /// <param name="timeStampProperties">Burns a timestamp into a document.</param>
        /// <param name="fileName">File name for saving PDF document with added timestamp.</param>
        /// <param name="saveOptions">
        /// File saving modes enumeration <see cref="SavePdfOptions"/>
        /// </param>
        public void TimeStamp(TimeStampProperties timeStampProperties, string fileName, SavePdfOptions saveOptions)
        {
            // Mirrors the file-based Sign overload, with the timestamp in place of the signature.
            if (saveOptions.Mode == SaveMode.IncrementalUpdate && File.Exists(fileName))
            {
                using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
                {
                    this.SaveInternal(null, timeStampProperties, stream, saveOptions);
                }
            }
            else
            {
                if (saveOptions.Mode == SaveMode.IncrementalUpdate && this.PreviousXRefOffset >= 0 && incrementalState == null)
                    throw new Exception(Strings.InvalidSignEmptyDocument);

                using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                {
                    this.SaveInternal(null, timeStampProperties, stream, saveOptions);
                }
            }
        }

        /// <summary>
        /// Finds substring(s) in all document pages (or some optionally specified pages) and replaces with new one.
        /// </summary>
        /// <param name="findTextParams">Find text params</param>
        /// <param name="newText">New text</param>
        /// <param name="searchRange">Search range</param>
        /// <param name="font">Replacement text font, opitionally - default is null</param>
        /// <param name="fontSize">Replacement text font size, opitionally - default is null</param>
        public void ReplaceText(FindTextParams findTextParams, string newText, Common.OutputRange? searchRange = null, GrapeCity.Documents.Text.Font font = null, float? fontSize = null)
        {
            // A null range means every page.
            if (searchRange == null) searchRange = Common.OutputRange.All;
            var enm = searchRange.GetEnumerator(1, Pages.Count);
            while (enm.MoveNext())
            {
                var idx = enm.Current - 1;
                var ep = GrapeCity.Documents.ColorSpaces.PageTextMap.Create(Pages[idx], findTextParams.ViewState,
                    findTextParams.DpiX, findTextParams.DpiY, findTextParams.IgnoreErrors ? RenderOptions.Ignore : RenderOptions.Throw, true);
                // Pages without a context are skipped.
                if (ep != null)
                {
                    var tm = new TextMapFragment();
                    // All matches on the page are collected into one fragment before any text is
                    // changed, then replaced in a single call.
                    ep.FindText(findTextParams, p => tm.Add(p.TextMapFragment));
                    ep.ReplaceText(tm, newText, font, fontSize);
                }
            }
        }

        /// <summary>
        /// Deletes substring(s) in all document pages (or some optionally specified pages).
        /// </summary>
        /// <param name="findTextParams">Find text params</param>
        /// <param name="mode">Specifies what characters should be deleted : between start and end characters or all matching characters</param>
        /// <param name="searchRange">Search range</param>
        public void DeleteText(FindTextParams findTextParams, DeleteTextMode mode, Common.OutputRange? searchRange = null)
        {
            if (searchRange == null) searchRange = Common.OutputRange.All;
            var enm = searchRange.GetEnumerator(1, Pages.Count);
            while (enm.MoveNext())
            {
                var idx = enm.Current - 1;
                var ep = GrapeCity.Documents.ColorSpaces.PageTextMap.Create(Pages[idx], findTextParams.ViewState,
                    findTextParams.DpiX, findTextParams.DpiY, findTextParams.IgnoreErrors ? RenderOptions.Ignore : RenderOptions.Throw, true);
                if (ep != null)
                {
                    var tm = new TextMapFragment();
                    // All matches on the page are collected first, then deleted in a single call.
                    ep.FindText(findTextParams, p => tm.Add(p.TextMapFragment));
                    ep.DeleteText(tm, mode);
                }
            }
        }

        /// <summary>
        /// Finds substring(s) in all document pages (or some optionally specified pages).
        /// </summary>
        /// <param name="findTextParams">Find text params</param>
        /// <param name="searchRange">Search range</param>
        public IList<FoundPosition> FindText(FindTextParams findTextParams, Common.OutputRange? searchRange = null)
        {
            // Returns an empty list, never null, when nothing is found.
            var retv = new List<FoundPosition>();
            if (searchRange == null) searchRange = Common.OutputRange.All;
            var enm = searchRange.GetEnumerator(1, Pages.Count);
            while (enm.MoveNext())
            {
                var pageIndex = enm.Current - 1;
                var ep = GrapeCity.Documents.ColorSpaces.PageTextMap.Create(Pages[pageIndex], findTextParams.ViewState,
                    findTextParams.DpiX, findTextParams.DpiY, findTextParams.IgnoreErrors ? RenderOptions.Ignore : RenderOptions.Throw, false);
                if (ep != null)
                    ep.FindText(findTextParams, p =>
                    {
                        // Each result carries the 0-based index of its own page.
                        p.PageIndex = pageIndex;
                        retv.Add(p);
                    });
            }
            return retv;
        }
    } // class EldeRaDocument
} // namespace GrapeCity.Documents.Pdf
