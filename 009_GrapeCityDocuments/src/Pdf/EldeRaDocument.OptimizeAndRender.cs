using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Drawing;
using System.Security.Cryptography.X509Certificates;
using GrapeCity.Documents.Common;

using GrapeCity.Documents.Pdf.Spec;
using GrapeCity.Documents.Pdf.Actions;
using GrapeCity.Documents.Pdf.Annotations;
using GrapeCity.Documents.Pdf.Text;
using GrapeCity.Documents.Pdf.Graphics;
using GrapeCity.Documents.Pdf.Graphics.Images;
using GrapeCity.Documents.Pdf.Layers;
using GrapeCity.Documents.Pdf.Localization;
using GrapeCity.Documents.Fonts;

namespace GrapeCity.Documents.Pdf
{
    public partial class EldeRaDocument
    {
        /// <summary>
        /// Optimizes fonts in the document.
        /// </summary>
        /// <param name="options">Specifies the options for optimizing fonts. If <c>null</c>, default options are used.</param>
        /// <returns>
        /// Returns an object of type <see cref="FontsUsageStats"/>, containing information about font usage.
        /// </returns>
        /// <remarks>
        /// <para>
        /// The method scans the content of all pages and annotations to find the glyphs used by each font,
        /// and groups font subsets that have the same base font name and matching font descriptors.
        /// Subsets that are the same as, or contained in, another subset of the same font are replaced with that subset.
        /// </para>
        /// <para>
        /// If <see cref="OptimizeFontsOptions.MergeSubsets"/> is <c>true</c>, the remaining subsets of a font are merged into new embedded fonts.
        /// If <see cref="OptimizeFontsOptions.RemoveUnusedGlyphs"/> is <c>true</c>, unused glyphs are removed from the embedded fonts.
        /// </para>
        /// </remarks>
        /// <seealso cref="OptimizeDocumentOptions"/> 
        public FontsUsageStats OptimizeFonts(OptimizeFontsOptions options)
        {
            var ctx = new FontOptimizationState();
            ctx.Document = this;
            if(options == null) {
                options = OptimizeFontsOptions.Default;
            }
            ctx.UsageStats = new FontsUsageStats();
            ICollection<Font> fonts = GetFonts();
            List<Font> fontsToRemoveGlyphsFrom;
            using (IEnumerator<Font> fontsEnumerator = fonts.GetEnumerator()) {
                while (fontsEnumerator.MoveNext()) {
                    // Renderers are reset before scanning so glyph usage collected by earlier
                    // rendering or optimization passes does not count toward this run.
                    fontsEnumerator.Current.ResetRenderer();
                }
            }
            // The page contents and every annotation appearance are scanned first, so the renderer
            // on each font records which glyphs are actually used before subsets are compared.
            using (IEnumerator<Page> pagesEnumerator = Pages.GetEnumerator()) {
                while (pagesEnumerator.MoveNext()) {
                    var pageScope = new FormContentRewriter();
                    pageScope.Replacer = ctx;
                    pageScope.Page = pagesEnumerator.Current;
                    using (var stream = pageScope.Page.GetStream()) {
                        if (stream != null) {
                            PageResources scannedResourceRefs = pageScope.Page.InternalResources;
                            FormStreamProcessor.Process(new ContentStream2(this, stream, false, scannedResourceRefs), scannedResourceRefs);
                        }
                    }
                    foreach (var annotation in pageScope.Page.Annotations) {
                        // The callback delegate is created lazily, once per page, and then reused
                        // for all of that page's annotations.
                        annotation.EnumerateUpdatedFormXObjects(pageScope.Callback ?? (pageScope.Callback = new System.Func<PdfName, FormXObject, bool>(pageScope.ProcessForm)));
                    }
                }
            }
            foreach (Font font in fonts) {
                // Only fonts with an embedded file stream take part in grouping. Non-embedded
                // fonts are left out of the usage stats entirely.
                if (font.f != null) {
                    string baseFont = font.BaseFont;
                    // A subset tag is the text before '+', such as "ABCDEF+Arial", giving subset
                    // "ABCDEF" and font "Arial". A '+' at position 0 or as the last character is
                    // not treated as a tag, so the whole name is used.
                    int startTag = baseFont.IndexOf('+');
                    string subsetName, fontName;
                    if (startTag > 0 && startTag < baseFont.Length - 1) {
                        subsetName = baseFont.Substring(0, startTag);
                        fontName = baseFont.Substring(startTag + 1);
                    }
                    else {
                        subsetName = String.Empty;
                        fontName = baseFont;
                    }
                    FontDescriptor fd1 = font.GetFontDescriptor();
                    FontsUsageStats.FontInfo mainInfo = null;
                    foreach (var fontInfo in ctx.UsageStats.Fonts) {
                        if (fontInfo.Name != fontName)
                            continue;
                        // Every FontInfo is created together with its first subset, so Subsets[0]
                        // always exists here.
                        Font other = fontInfo.Subsets[0].Font;
                        if (font.GetType() != other.GetType() || font.IsVertical != other.IsVertical)
                            continue;
                        FontDescriptor fd2 = other.GetFontDescriptor();
                        // A font with a descriptor is never grouped with one without. Fonts where
                        // both descriptors are null also never match, so each of them gets its own
                        // FontInfo.
                        if ((fd1 == null) ^ (fd2 == null))
                            continue;
                        if (fd1 == null || fd1.FontFamily != fd2.FontFamily)
                            continue;
                        if (fd1.FontStretch != fd2.FontStretch)
                            continue;
                        if (fd1.FontWeight != fd2.FontWeight)
                            continue;
                        if (fd1.Flags != fd2.Flags)
                            continue;
                        if (fd1.FontBBox != fd2.FontBBox)
                            continue;
                        if (fd1.ItalicAngle != fd2.ItalicAngle)
                            continue;
                        if (fd1.Ascent != fd2.Ascent)
                            continue;
                        if (fd1.Descent != fd2.Descent)
                            continue;
                        if (fd1.Leading != fd2.Leading)
                            continue;
                        mainInfo = fontInfo;
                        break;
                    }
                    if (mainInfo == null) {
                        mainInfo = new FontsUsageStats.FontInfo() { Name = fontName };
                        ctx.UsageStats.Fonts.Add(mainInfo);
                    }
                    var info = new FontsUsageStats.FontSubsetInfo() { SubsetName = subsetName, Font = font };
                    mainInfo.Subsets.Add(info);
                }
            }
            foreach (var fontInfo in ctx.UsageStats.Fonts) {
                // Only fonts with two or more subsets can have one subset contain another, and
                // pairs are compared once each with i < j.
                if (fontInfo.Subsets.Count > 1) {
                    for (int i = 0; i < fontInfo.Subsets.Count; i++) {
                        var si1 = fontInfo.Subsets[i];
                        if (si1.Font.Renderer == null)
                            continue;
                        for (int j = i + 1; j < fontInfo.Subsets.Count; j++) {
                            var si2 = fontInfo.Subsets[j];
                            if (si2.Font.Renderer == null)
                                continue;
                            RelateFontSubsets(si1, si2);
                        }
                    }
                }
            }
            fontsToRemoveGlyphsFrom = new List<Font>();
            foreach (var fontInfo in ctx.UsageStats.Fonts) {
                List<FontsUsageStats.FontSubsetInfo> subsets = new List<FontsUsageStats.FontSubsetInfo>();
                subsets.AddRange(fontInfo.Subsets);
                // Subsets are sorted with the containment comparer before the walk. A subset that
                // absorbs others is then met before the subsets it contains, which get removed
                // from the list before the loop reaches them.
                subsets.Sort(Callbacks.SubsetComparer ?? (Callbacks.SubsetComparer = new System.Comparison<FontsUsageStats.FontSubsetInfo>(Callbacks.Instance.CompareSubsetsByContains)));
                for (int i = 0; i < subsets.Count; i++) {
                    var si = subsets[i];
                    // A subset without a renderer had no glyph usage collected during the page
                    // scan. It is recorded as a replacement with a null target and is kept out of
                    // merging and glyph removal.
                    if (si.Font.Renderer == null) {
                        ctx.UsageStats.FontReplacements.Add(new Tuple<FontsUsageStats.FontSubsetInfo, FontsUsageStats.FontSubsetInfo>(si, null));
                        continue;
                    }
                    fontsToRemoveGlyphsFrom.Add(si.Font);
                    // Removing entries from the list being walked by index is safe here only
                    // because each removed subset is one that the sort placed after the current
                    // index.
                    foreach (var s in si.Contains) {
                        ctx.UsageStats.FontReplacements.Add(new Tuple<FontsUsageStats.FontSubsetInfo, FontsUsageStats.FontSubsetInfo>(s, si));
                        subsets.Remove(s);
                    }
                    foreach (var s in si.Same) {
                        ctx.UsageStats.FontReplacements.Add(new Tuple<FontsUsageStats.FontSubsetInfo, FontsUsageStats.FontSubsetInfo>(s, si));
                        subsets.Remove(s);
                    }
                }
                // Merging needs at least two surviving subsets. A single subset has nothing to
                // combine with.
                if (options.MergeSubsets && subsets.Count >= 2) {
                    Dictionary<GrapeCity.Documents.Text.Font, Font> merge = new Dictionary<GrapeCity.Documents.Text.Font, Font>();
                    for (int i = 0; i < subsets.Count; i++) {
                        var subset = subsets[i].Font;
                        var newFont = subset.CreateNativeFont();
                        // Two subsets can yield equal native fonts, and only the first is kept as
                        // a merge key. A later subset that maps to the same key is never
                        // re-pointed at the merged file.
                        if (newFont != null && !merge.ContainsKey(newFont))
                            merge.Add(newFont, subset);
                    }
                    // Fewer than two distinct native fonts after de-duplication means there is
                    // nothing to merge, so the subsets keep their own files.
                    if (merge.Count >= 2) {
                        var mergeList = merge.Keys.ToList();
                        // Each subset font is assigned a merged font by index into mergedFonts.
                        // Index 0 is never turned into a MergeInfo, so any font mapped to slot 0
                        // keeps its existing embedded file.
                        if (new GrapeCity.Documents.Text.FontWriter().CompactFonts(mergeList, out int[] mergedTo, out byte[][] mergedFonts, (GrapeCity.Documents.Text.FontSubsetFlags)139)) {
                            for (int i = 1; i < mergedFonts.Length; i++) {
                                var newFont = mergedFonts[i];
                                FontsUsageStats.MergeInfo mergeInfo = new FontsUsageStats.MergeInfo();
                                mergeInfo.NewFont = newFont;
                                fontInfo.MergeInfos.Add(mergeInfo);
                                for (int j = 0; j < mergedTo.Length; j++)
                                    if (mergedTo[j] == i) {
                                        var newFontToMerge = mergeList[j];
                                        var oldSubset = merge[newFontToMerge];
                                        mergeInfo.MergedFonts.Add(oldSubset);
                                    }
                            }
                            foreach (var mergeInfo in fontInfo.MergeInfos) {
                                // Every Font merged into one MergeInfo is pointed at the same
                                // EmbeddedFontFile instance, so a single font stream is written
                                // for the whole group.
                                EmbeddedFontFile fontFile = new EmbeddedFontFile(new FontDataSource(mergeInfo.NewFont));
                                ((ContentStreamSet)fontFile).Kind = PdfName.Std.TrueType;
                                // The stored length must match the merged byte array. For example,
                                // a 48,000-byte merged font records 48000 here.
                                fontFile.Length1 = mergeInfo.NewFont.Length;
                                foreach (var font in mergeInfo.MergedFonts) {
                                    font.f = fontFile;
                                }
                            }
                        }
                    }
                }
            }
            // References in the document's resources are rewritten to the replacement subsets only
            // after merging has settled which font objects survive.
            ForEachStructItem(new System.Func<PageResources, bool>(ctx.ReplaceFonts));
            if (options.RemoveUnusedGlyphs) {
                List<FontGroup> nativeFonts = new List<FontGroup>();
                // Fonts that share one embedded stream, either originally or after merging, are
                // grouped together. The stream is then trimmed once, to the union of the glyphs
                // they all use.
                foreach (Font font in fontsToRemoveGlyphsFrom) {
                    var pdfStreamScope = new FontGroupFilter();
                    pdfStreamScope.Target = font.f;
                    if (pdfStreamScope.Target != null) {
                        FontGroup fi = nativeFonts.FirstOrDefault(new System.Func<FontGroup, bool>(pdfStreamScope.MatchesOwner));
                        if (fi == null) {
                            fi = new FontGroup();
                            fi.PdfStream = pdfStreamScope.Target;
                            // CreateNativeFont can return null. Such a group is skipped below, so
                            // its stream is left unchanged.
                            fi.Font = font.CreateNativeFont();
                            nativeFonts.Add(fi);
                        }
                        fi.PdfFonts.Add(font);
                    }
                }
                foreach (var fontInfo in nativeFonts) {
                    if (fontInfo.Font != null) {
                        // A HashSet removes duplicate glyph indices coming from several PDF fonts
                        // that share the same file.
                        var glyphs = new System.Collections.Generic.HashSet<ushort>();
                        foreach(var font in fontInfo.PdfFonts) {
                            if (font.Renderer != null)
                                foreach (var glyph in font.Renderer.k.Values)
                                    glyphs.Add(glyph.CharIndex);
                        }
                        byte[] fontBytes = new GrapeCity.Documents.Text.FontWriter().GlyphsToArray(fontInfo.Font, glyphs, (GrapeCity.Documents.Text.FontSubsetFlags)139);
                        var fObj = new EmbeddedFontFile(new FontDataSource(fontBytes));
                        ((ContentStreamSet)fObj).Kind = PdfName.Std.TrueType;
                        fObj.Length1 = fontBytes.Length;
                        {
                            var finalFObj = fObj;
                            foreach (var font in fontInfo.PdfFonts) {
                                font.f = finalFObj;
                            }
                        }
                    }
                }
            }
            // Renderers are reset again, so glyph maps built during the scan do not outlast the
            // optimization.
            foreach (Font font in fontsToRemoveGlyphsFrom) {
                font.ResetRenderer();
            }
            return ctx.UsageStats;
        }

        /// <summary>
        /// Finds duplicate images in the document and makes all their references use a single image.
        /// </summary>
        public void RemoveDuplicateImages()
        {
            // Images are collected both from resources reached through the structure walk and from
            // widget appearance streams, so duplicates are found in both places.
            var ctx = new ImageCollector2();
            ctx.Document = this;
            ctx.ImageGroups = new ImageGroupList();
            ForEachStructItem(new System.Func<PageResources, bool>(ctx.CollectImages));
            ForEachWidgetAppearance(new System.Func<WidgetAnnotation, IPdfDict, PdfName, IXObject, bool>(ctx.CollectWidgetImage));
            foreach (ImageDuplicateGroup mapKey in ctx.ImageGroups.Groups) {
                if (mapKey.entries.Count > 1) {
                    // Entries are sorted by the count comparer, and the first entry becomes the
                    // single image that every other entry's references are redirected to.
                    mapKey.entries.Sort(Callbacks.ImageComparer ?? (Callbacks.ImageComparer = new System.Comparison<ImageActions>(Callbacks.Instance.CompareImagesByCount)));
                    PdfImageBase image = mapKey.entries[0].Image;
                    int i = 1;
                    for (; i < mapKey.entries.Count; i++) {
                        foreach (var remap in mapKey.entries[i].Actions)
                            remap.Apply(image);
                    }
                }
            }
        }

        /// <summary>
        /// Optimizes the document and saves it to a stream.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Depending on the <paramref name="options"/>, this method removes embedded fonts or optimizes fonts, removes duplicate images,
        /// discards embedded page thumbnails, outlines, submit/import/reset and JavaScript actions, document information and metadata,
        /// and embedded files.
        /// </para> 
        /// <para>
        /// The <see cref="OptimizeDocumentOptions.OptimizeFontsOptions"/> property contains the options that will be used
        /// by the <see cref="OptimizeFonts"/> method. 
        /// When this property is <c>null</c>, fonts won't be optimized.
        /// </para>
        /// <para>
        /// The document is then saved using the <see cref="OptimizeDocumentOptions.PdfStreamHandling"/> and 
        /// <see cref="OptimizeDocumentOptions.UseObjectStreams"/> settings. The document's <see cref="CompressionLevel"/> is restored afterwards.
        /// </para>
        /// </remarks>
        /// <param name="stream">An output stream used to save the document.</param>
        /// <param name="options">An object of type <see cref="OptimizeDocumentOptions"/> specifying the optimization options.</param>
        /// <seealso cref="OptimizeDocumentOptions"/> 
        /// <seealso cref="Optimize(string, OptimizeDocumentOptions)"/> 
        public void Optimize(System.IO.Stream stream, OptimizeDocumentOptions options)
        {
            // The compression level is captured before any step runs so the finally block can
            // restore it even when optimization or saving throws.
            var oldCompressionLevel = CompressionLevel;
            try
            {
                // Removing embedded fonts takes precedence over optimizing them. When
                // RemoveEmbeddedFonts is set, OptimizeFontsOptions is ignored.
                if (options.RemoveEmbeddedFonts)
                {
                    RemoveEmbeddedFonts();
                }
                else if (options.OptimizeFontsOptions != null)
                {
                    // Fonts are optimized before duplicate images are removed and before saving,
                    // so the saved file reflects the rewritten font references.
                    OptimizeFonts(options.OptimizeFontsOptions);
                }

                if (options.RemoveDuplicateImages)
                {
                    RemoveDuplicateImages();
                }

                if (options.DiscardEmbeddedPageThumbnails)
                {
                    foreach (var page in Pages)
                    {
                        (page as IPdfDict).Remove(PdfName.Std.Thumb);
                    }
                }

                if (options.DiscardOutlines)
                {
                    Catalog.RemoveOutlines();
                }
                else if (options.KeepObjectStreams && Catalog.HasOutlines())
                {
                    Catalog.Outlines.PrepareForWrite();
                }

                // Action types are collected into one set so the document is scanned only once,
                // whichever of the two options are enabled.
                if (options.DiscardSubmitImportResetActions || options.DiscardJavaScriptActions)
                {
                    var actionTypes = new HashSet<Type>();
                    if (options.DiscardSubmitImportResetActions)
                    {
                        actionTypes.Add(typeof(ActionSubmitForm));
                        actionTypes.Add(typeof(ActionImportData));
                        actionTypes.Add(typeof(ActionResetForm));
                    }
                    if (options.DiscardJavaScriptActions)
                        actionTypes.Add(typeof(ActionJavaScript));
                    ScanActionTypes(actionTypes);
                }

                if (options.MinimizeSizeFlag)
                {
                    this.DocumentInfo = null;
                    this.Metadata = null;
                }

                if (options.DiscardEmbeddedFiles)
                {
                    // Associated-file references to the embedded file specs are removed before the
                    // EmbeddedFiles collection is cleared, while the specs can still be matched.
                    var ctx = new AssociatedFilesRemover();
                    ctx.fileSpecs = EmbeddedFiles.Values;
                    ForEachAssociatedFile(new System.Func<AssociatedFiles, bool>(ctx.RemoveFrom));
                    EmbeddedFiles.Clear();
                }


                // Only the stream handling and object stream settings come from the options. The
                // save mode is always SaveMode.Default.
                SavePdfOptions savePdfOptions = new SavePdfOptions(SaveMode.Default, PdfStreamHandling.Copy, UseObjectStreams.None)
                {
                    PdfStreamHandling = options.PdfStreamHandling,
                    UseObjectStreams = options.UseObjectStreams,
                };
                Save(stream, savePdfOptions);
            }
            finally
            {
                this.CompressionLevel = oldCompressionLevel;
            }
        }

        /// <summary>
        /// Optimizes the document and saves it to a file.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The file is created or overwritten, and the document is optimized and saved to it 
        /// as described in <see cref="Optimize(Stream, OptimizeDocumentOptions)"/>.
        /// </para>
        /// </remarks>
        /// <param name="fileName">A name of the output file.</param>
        /// <param name="options">An object of type <see cref="OptimizeDocumentOptions"/> specifying the optimization options.</param>
        /// <seealso cref="OptimizeDocumentOptions"/>
        /// <seealso cref="Optimize(Stream, OptimizeDocumentOptions)"/> 
        public void Optimize(string fileName, OptimizeDocumentOptions options)
        {
            // FileMode.Create truncates an existing file before writing. If optimization throws, a
            // partly written or empty file is left behind.
            using (FileStream f = new FileStream(fileName, System.IO.FileMode.Create))
            {
                Optimize(f, options);
            }
        }

        /// <summary>
        /// Redacts content that was previously marked for redaction using <see cref="RedactAnnotation"/>.
        /// </summary>
        /// <param name="redactOptions">An object of type <see cref="RedactOptions"/> specifying the options.</param>
        /// <remarks>
        /// <para>
        /// This method uses the redact marks specified with <see cref="RedactAnnotation"/>s on all document pages.
        /// If the document contains no <see cref="RedactAnnotation"/>s, nothing is done.
        /// </para>
        /// <para>
        /// Use the overload with the <c>redactAnnotations</c> parameter to redact content marked with given <see cref="RedactAnnotation"/> objects. 
        /// Use the overload with the <c>redactAnnotation</c> parameter to redact content of a particular <see cref="RedactAnnotation"/>.
        /// </para>
        /// </remarks>
        public void Redact(RedactOptions redactOptions = null) {
            // A HashSet keeps each redact annotation once, even if the same annotation is reached
            // from more than one page.
            HashSet<RedactAnnotation> redactAnnotations = new HashSet<RedactAnnotation>();
            foreach (var page in Pages) {
                foreach (var annotation in page.Annotations) {
                    if (annotation is RedactAnnotation redactAnnotation) {
                        redactAnnotations.Add(redactAnnotation);
                    }
                }
            }
            // With no redact annotations the method returns before the default options are
            // resolved.
            if (redactAnnotations.Count <= 0) {
                return;
            }
            if (redactOptions == null) {
                redactOptions = RedactOptions.Default;
            }
            RedactionEngine.Redact(redactAnnotations.ToArray(), redactOptions);
        }

        /// <summary>
        /// Redacts content that was previously marked for redaction with the use of properties of the <see cref="RedactAnnotation"/> class.
        /// </summary>
        /// <param name="redactAnnotations">A document <see cref="RedactAnnotation"/> collection.</param>
        /// <param name="redactOptions">An object of type <see cref="RedactOptions"/> specifying the options.</param>
        /// <remarks>
        /// <para>
        /// All annotations must belong to this document.
        /// </para>
        /// <para>
        /// Use the overload without the <paramref name="redactAnnotations"/> parameter to redact content marked for all document pages. 
        /// Use the overload with the <c>redactAnnotation</c> parameter to redact content of a particular <see cref="RedactAnnotation"/>.
        /// </para>
        /// </remarks>
        public void Redact(IList<RedactAnnotation> redactAnnotations, RedactOptions redactOptions = null)
        {
            if (redactAnnotations == null) {
                throw new ArgumentNullException();
            }
            // An empty list returns without error. A null list throws.
            if (redactAnnotations.Count <= 0) {
                return;
            }
            // Every annotation is checked before any redaction starts, so a foreign annotation
            // makes the call throw without changing the document.
            foreach (var annotation in redactAnnotations) {
                if (annotation.Doc != this) {
                    throw new Exception(Strings.er);
                }
            }
            if (redactOptions == null) {
                redactOptions = RedactOptions.Default;
            }
            RedactionEngine.Redact(redactAnnotations, redactOptions);
        }

        /// <summary>
        /// Redacts content that was previously marked for redaction with the use of properties of the <see cref="Annotations.RedactAnnotation"/> class.
        /// </summary>
        /// <param name="redactAnnotation">An annotation whose content needs to be redacted.</param>
        /// <param name="redactOptions">An object of type <see cref="RedactOptions"/> specifying the options.</param>
        /// <remarks>
        /// <para>
        /// The annotation must belong to this document.
        /// </para>
        /// <para>
        /// Use the overload without the <paramref name="redactAnnotation"/> parameter to redact content marked for all document pages. 
        /// Use the overload with the <c>redactAnnotations</c> parameter to redact content marked with given <see cref="RedactAnnotation"/> objects.
        /// </para>
        /// </remarks>
        public void Redact(RedactAnnotation redactAnnotation, RedactOptions redactOptions = null) {
            if (redactAnnotation == null) {
                throw new ArgumentNullException();
            }
            if (redactAnnotation.Doc != this) {
                throw new Exception(Strings.er);
            }
            // This overload delegates to the list overload, which checks document ownership a
            // second time.
            Redact(new RedactAnnotation[] { redactAnnotation }, redactOptions);
        }

        /// <summary>
        /// The file path is passed on as a pattern, and the supplied saver writes each rendered
        /// page through the ImageFileSaver callback.
        /// </summary>
        private void SaveAsImageFile(string filePath, ViewState viewState, OutputRange pageRange, SaveAsImageOptions options, BitmapSaver saver) {
            var ctx = new ImageFileSaver();
            ctx.filePattern = filePath;
            ctx.saveCallback = saver;
            SaveAsImage(viewState, pageRange, options, new SaveAsImageDelegate(ctx.Save2));
        }

        private bool IsCancelled(SaveAsImageOptions options) {
            if (options.CancellationToken.IsCancellationRequested) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Renders each page of this PDF document to an image.
        /// </summary>
        /// <param name="viewState">An object defining the current state of the document.</param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <param name="saveMethod">A delegate, responsible for saving each page as an image.</param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and calls a <paramref name="saveMethod"/> delegate, 
        /// provided by the user and responsible for saving each bitmap to a separate image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// arguments to pass to the <paramref name="saveMethod"/>, etc.
        /// </para>
        /// <para>
        /// The <paramref name="viewState"/> controls the way form fields, 
        /// layers and annotations are drawn in the output. Both the <paramref name="viewState"/> 
        /// and <paramref name="options"/> allow the end user to 
        /// specify settings that control drawing annotations. The <paramref name="viewState"/> is a bit more 
        /// general, allowing the user to control various aspect of viewing PDF documents depending on the situation.
        /// </para>
        /// </remarks>
        public void SaveAsImage(ViewState viewState, OutputRange pageRange, SaveAsImageOptions options, SaveAsImageDelegate saveMethod)
        {
            // An empty document returns before the mode check, so no exception is thrown even when
            // the document is busy.
            var pages = Catalog.PageTree.Items;
            if (pages.Count <= 0)
            {
                return;
            }
            // Rendering is only allowed while the document is idle. Otherwise an
            // InvalidOperationException is thrown.
            if (this.Handle != DocumentMode.None)
            {
                throw new System.InvalidOperationException();
            }
            this.ApplyTrialWatermark();
            if (options == null)
            {
                options = SaveAsImageOptions.Default;
            }
            // Print mode is forced onto the view state, and a view state passed in by the caller
            // is modified in place.
            if (options.Print)
            {
                if (viewState == null)
                {
                    viewState = new ViewState(this, false);
                    viewState.Mode = ViewState.ViewMode.Print;
                }
                else
                {
                    viewState.Mode = ViewState.ViewMode.Print;
                }
            }
            else if (viewState == null)
            {
                viewState = new ViewState(this, false);
            }
            if (pageRange == null)
            {
                pageRange = OutputRange.All;
            }
            bool globalCacheMode = false;
            bool useGlyphBitmapCache = false;
            bool useFontSbits = false;
            // Without a glyph bitmap cache, a shared glyph path cache is used instead. Font sbits
            // are only allowed together with the bitmap cache.
            if (options.UseRenderingCache)
            {
                if (!options.UseGlyphBitmapCache)
                {
                    globalCacheMode = true;
                }
                else
                {
                    useGlyphBitmapCache = true;
                    useFontSbits = options.AllowFontSbits;
                }
            }
            // One bitmap is reused for every page and is reallocated only when the pixel size
            // changes.
            using (GcBitmap gcBitmap = GeneralHelpers.CreateBitmap())
            {
                using (GlyphPathCache glyphPathCache = globalCacheMode ? new GlyphPathCache() : null)
                {
                    using (RenderingCache renderingCache = options.UseRenderingCache ? new RenderingCache(200) : null)
                    {
                        gcBitmap.GlyphPathCache = glyphPathCache;
                        // Page numbers from the range are 1-based. They are converted to a 0-based
                        // index below before being passed to saveMethod.
                        int totalPagesCount = pageRange.GetPageCount(1, pages.Count);
                        IEnumerator<int> pagesToSave = pageRange.GetEnumerator(1, pages.Count);
                        int currentPageToSave = 0;
                        while (pagesToSave.MoveNext())
                        {
                            // Cancellation is checked once per page before rendering starts, so a
                            // page already being drawn always finishes.
                            if (IsCancelled(options))
                            {
                                return;
                            }
                            int pageNumber = pagesToSave.Current - 1;
                            Page page = pages[pageNumber];
                            // The size is measured at 96 DPI, then scaled by zoom and by the
                            // requested resolution, and rounded to the nearest pixel. For example,
                            // a 612×792 pt page is 816×1056 px at 96 DPI, and at zoom 1 and 144
                            // DPI it becomes 1224×1584 px.
                            System.Drawing.SizeF renderSize = page.GetRenderSize(96f, 96f);
                            renderSize.Width *= options.Zoom;
                            renderSize.Height *= options.Zoom;
                            int renderWidth = (int)((renderSize.Width * options.Resolution / 96f) + 0.5f);
                            int renderHeight = (int)((renderSize.Height * options.Resolution / 96f) + 0.5f);
                            if (gcBitmap.PixelWidth != renderWidth || gcBitmap.PixelHeight != renderHeight)
                            {
                                gcBitmap.DiscardImage();
                                gcBitmap.CreateImage(renderWidth, renderHeight, false, options.Resolution, options.Resolution);
                            }
                            // The graphics are created per page with the background color, so each
                            // page starts from a cleared bitmap.
                            using (GcBitmapGraphics gcBitmapGraphics = gcBitmap.CreateGraphics(options.BackColor))
                            {
                                if (gcBitmapGraphics.IsBlendModeSupported(BlendMode.Normal))
                                {
                                    gcBitmapGraphics.BlendMode = BlendMode.Normal;
                                }
                                Page.PrepareGraphics(gcBitmapGraphics, useGlyphBitmapCache, useFontSbits, options.InterpolationMode);
                                page.Draw(gcBitmapGraphics, new System.Drawing.RectangleF(0f, 0f, renderSize.Width, renderSize.Height), viewState, options.DrawAnnotations, options.DrawFormFields, renderingCache, options.IgnoreErrors, options.DrawAnnotationFilter);
                            }
                            // saveMethod receives the bitmap that is reused for the next page, so
                            // it must finish using the pixels before it returns.
                            saveMethod(gcBitmap, pageNumber, currentPageToSave);
                            currentPageToSave++;
                            // Progress is the share of requested pages that are done, for example
                            // 3 of 4 gives 0.75. When the Saving handler returns false, the
                            // remaining pages are skipped.
                            if (!this.OnSavingDocument((float)currentPageToSave / totalPagesCount, true))
                            {
                                return;
                            }
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Renders each page of this PDF document to an image.
        /// </summary>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual 
        /// pages to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <param name="saveMethod">A delegate, responsible for saving each page as an image.</param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and calls a <paramref name="saveMethod"/> delegate, 
        /// provided by the user and responsible for saving each bitmap to a separate image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// arguments to pass to the <paramref name="saveMethod"/>, etc.
        /// </para>
        /// </remarks>
        public void SaveAsImage(OutputRange pageRange, SaveAsImageOptions options, SaveAsImageDelegate saveMethod)
        {
            SaveAsImage(null, pageRange, options, saveMethod);
        }

        /// <summary>
        /// Renders each page of this PDF document to a PNG image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="viewState">An object defining the current state of the document.</param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate PNG image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// <para>
        /// The <paramref name="viewState"/> controls the way form fields, 
        /// layers and annotations are drawn in the output. Both the <paramref name="viewState"/> 
        /// and <paramref name="options"/> allow the end user to 
        /// specify settings that control drawing annotations. The <paramref name="viewState"/> is a bit more 
        /// general, allowing the user to control various aspect of viewing PDF documents depending on the situation.
        /// </para>
        /// </remarks>
        public void SaveAsPng(string filePath, ViewState viewState, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsImageFile(filePath, viewState, pageRange, options, Callbacks.PngSaver ?? (Callbacks.PngSaver = new BitmapSaver(Callbacks.Instance.SaveAsPng2)));
        }

        /// <summary>
        /// Renders each page of this PDF document to a PNG image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate PNG image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// </remarks>
        public void SaveAsPng(string filePath, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsPng(filePath, null, pageRange, options);
        }

        /// <summary>
        /// Renders each page of this PDF document to a BMP image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="viewState">An object defining the current state of the document.</param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate BMP image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// <para>
        /// The <paramref name="viewState"/> controls the way form fields, 
        /// layers and annotations are drawn in the output. Both the <paramref name="viewState"/> 
        /// and <paramref name="options"/> allow the end user to 
        /// specify settings that control drawing annotations. The <paramref name="viewState"/> is a bit more 
        /// general, allowing the user to control various aspect of viewing PDF documents depending on the situation.
        /// </para>
        /// </remarks>
        public void SaveAsBmp(string filePath, ViewState viewState, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsImageFile(filePath, viewState, pageRange, options, Callbacks.BmpSaver ?? (Callbacks.BmpSaver = new BitmapSaver(Callbacks.Instance.SaveAsBmp2)));
        }

        /// <summary>
        /// Renders each page of this PDF document to a BMP image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate BMP image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// </remarks>
        public void SaveAsBmp(string filePath, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsBmp(filePath, null, pageRange, options);
        }

        /// <summary>
        /// Renders each page of this PDF document to a JPEG image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="viewState">An object defining the current state of the document.</param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate JPEG image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// <para>
        /// The <paramref name="viewState"/> controls the way form fields, 
        /// layers and annotations are drawn in the output. Both the <paramref name="viewState"/> 
        /// and <paramref name="options"/> allow the end user to 
        /// specify settings that control drawing annotations. The <paramref name="viewState"/> is a bit more 
        /// general, allowing the user to control various aspect of viewing PDF documents depending on the situation.
        /// </para>
        /// </remarks>
        public void SaveAsJpeg(string filePath, ViewState viewState, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsImageFile(filePath, viewState, pageRange, options, Callbacks.JpegSaver ?? (Callbacks.JpegSaver = new BitmapSaver(Callbacks.Instance.SaveAsJpeg2)));
        }

        /// <summary>
        /// Renders each page of this PDF document to a JPEG image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate JPEG image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// </remarks>
        public void SaveAsJpeg(string filePath, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsJpeg(filePath, null, pageRange, options);
        }

        /// <summary>
        /// Renders each page of this PDF document to a GIF image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="viewState">An object defining the current state of the document.</param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate GIF image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// <para>
        /// The <paramref name="viewState"/> controls the way form fields, 
        /// layers and annotations are drawn in the output. Both the <paramref name="viewState"/> 
        /// and <paramref name="options"/> allow the end user to 
        /// specify settings that control drawing annotations. 
        /// </para>
        /// </remarks>
        public void SaveAsGif(string filePath, ViewState viewState, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsImageFile(filePath, viewState, pageRange, options, Callbacks.GifSaver ?? (Callbacks.GifSaver = new BitmapSaver(Callbacks.Instance.SaveAsGif2)));
        }

        /// <summary>
        /// Renders each page of this PDF document to a GIF image file.
        /// </summary>
        /// <param name="filePath">
        /// The full path to save the results.
        /// </param>
        /// <param name="pageRange">
        /// An object of type <see cref="OutputRange"/> allowing the user to specify individual pages 
        /// to be converted or a range of pages. If the parameter is <c>null</c>, all pages are rendered.
        /// </param>
        /// <param name="options">
        /// An object of type <see cref="SaveAsImageOptions"/> specifying the settings for rendering to image.
        /// If the parameter is <c>null</c>, default options are used.
        /// </param>
        /// <remarks>
        /// <para>
        /// This method renders each page into a bitmap and saves each bitmap image to a separate GIF image file. After every 
        /// page has been processed, the method fires a <see cref="Saving"/> event.
        /// </para>
        /// <para>
        /// The <paramref name="pageRange"/> and the <paramref name="options"/> specify various ranges of possibilities. 
        /// The page range allow the user to specify the subset of pages that need to be converted. 
        /// The options specify such settings as the resolution of resulting image, antialising settings, 
        /// etc.
        /// </para>
        /// </remarks>
        public void SaveAsGif(string filePath, OutputRange pageRange = null, SaveAsImageOptions options = null)
        {
            SaveAsGif(filePath, null, pageRange, options);
        }
    }
}
