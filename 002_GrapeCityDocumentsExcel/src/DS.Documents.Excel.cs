/*
 * Exposes a spreadsheet document model through the public workbook API: license checks at
 * construction, lazily built wrapper collections, open and save paths for several formats,
 * template processing and workbook-level events. Each open path fills a fresh document and
 * installs it through the Model setter. That setter drops cached wrappers, pushes field-held
 * settings into the new document with ApplySettings, and raises sheet deactivate and activate
 * events. The main xlsx save path recalculates, refreshes linked cells, raises BeforeSave, writes
 * the package, signs and encrypts when asked, then raises AfterSave. Link, report and template
 * helper workbooks reuse this workbook's calc engine provider.
 */
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a workbook.
    /// </summary>
    public sealed class Workbook : IWorkbook, IValueProvider, ICultureProvider
    {
        /// <summary>
        /// Both loggers come from AppLogger.CreateLogger for the Workbook category and are static,
        /// so every instance shares them.
        /// </summary>
        private static readonly Microsoft.Extensions.Logging.ILogger logger = AppLogger.CreateLogger<Workbook>();
        private static readonly Microsoft.Extensions.Logging.ILogger pathAccessLogger = AppLogger.CreateLogger<Workbook>();

        /// <summary>
        /// Handed to every SpreadsheetDocument that CreateDocument builds. It is also passed to the
        /// helper workbooks made by CreateEmptyCopy, UpdateExcelLink and template processing, so
        /// they all calculate with the same provider.
        /// </summary>
        private readonly ICalcEngineProvider calcEngineProvider;
        /// <summary>
        /// The backing document. Most members read it directly. It is replaced only through the
        /// Model setter, except in DetachModel, which sets it to null. Calculate, Dirty,
        /// RecalculateDirty, SaveXlsx, GetSheetStyleInfo and the three settings properties check
        /// for that null case.
        /// </summary>
        private IWorkbookDocument document;
        /// <summary>
        /// Each wrapper cache is created on first read of its property. ResetCaches clears these
        /// caches (except sheetTabs) when the document changes, so the wrappers are rebuilt over
        /// the new document.
        /// </summary>
        private WorksheetCollection worksheets;
        private SheetTabCollection sheetTabs;
        /// <summary>
        /// Built on demand by EnsureSelectedSheets from Model.UniqueNames. AfterLoad and
        /// ApplySettings set it back to null, so the next SelectedSheets read rebuilds it from the
        /// current document.
        /// </summary>
        private WorksheetCollection selectedSheets;
        private DefinedNames names;
        private IStyleCollection styles;
        private ITableStyleCollection tableStyles;
        private IPivotCaches pivotCaches;
        /// <summary>
        /// Open(string) compares these extensions against Path.GetExtension, ignoring case. ".json"
        /// and ".ssjson" both go to the JSON reader, and ".sjs" goes to the sjs reader.
        /// </summary>
        private static class ExtensionNames
        {
            public static readonly string xlsxExtension = ".xlsx";
            public static readonly string xlsmExtension = ".xlsm";
            public static readonly string csvExtension = ".csv";
            public static readonly string jsonExtension = ".json";
            public static readonly string ssjsonExtension = ".ssjson";
            public static readonly string xlstxExtension = ".xltx";
            public static readonly string sjsExtension = ".sjs";
        }

        /// <summary>
        /// IsEncryptedFile compares this value with the first eight bytes of a stream, read as a
        /// UInt64.
        /// </summary>
        private const ulong vbaSignature = 0xE11AB1A1E011CFD0;
        /// <summary>
        /// OpenXlsx compares this value with the first four bytes of the input. On a mismatch, the
        /// stream goes through ViewCache.TryExtractToStream with the password before parsing.
        /// </summary>
        private const uint zipSignature = 0x04034B50;
        private IThemeAccess themeAccess;
        private WorkbookBookHolder workbookBook;
        private IWorkbookView bookView;
        private ISlicerCaches slicerCaches;
        /// <summary>
        /// These three settings fields are each mirrored into a document property by their internal
        /// setters: PageInfo, Formatter and Tag. ApplySettings pushes them again after every
        /// document swap.
        /// </summary>
        private TextMeasurerBase pivotCacheSettings;
        private TextMeasurerBase valueJsonSettings;
        private RenderTarget calcSettings;
        /// <summary>
        /// Assigned only in the license-key constructor, so it stays null for workbooks built any
        /// other way. ApplySettings copies it into Model.Clipboard on every document swap.
        /// </summary>
        private readonly LicenseManager licenseManager;
        private bool autoParse;
        /// <summary>
        /// Defaults to true. It is mirrored into document.AutoSave by ResetAdjacentRangeBorder and
        /// by ApplySettings.
        /// </summary>
        private bool resetAdjacentRangeBorder = true;
        /// <summary>
        /// Defaults to true. It is mirrored into document.EnableCalculation.
        /// ProcessTemplateInternal turns it off while patching and restores the saved value at the
        /// end.
        /// </summary>
        private bool enableCalculation = true;
        /// <summary>
        /// Kept here as well as in the document, so ApplySettings can apply it to a replacement
        /// document.
        /// </summary>
        private bool deferUpdateDirtyState;
        internal bool allowDynamicArray;
        /// <summary>
        /// The base constructor sets this to CurrentCulture. The Culture setter replaces null with
        /// CurrentCulture, so the field is never null afterwards.
        /// </summary>
        private System.Globalization.CultureInfo culture;

        private ExcelOptions options;
        private BuiltInDocumentPropertyCollection builtInDocumentProperties;
        private CustomDocumentPropertyCollection customDocumentProperties;
        private ICustomViews customViews;
        private WriteProtection writeProtection;
        /// <summary>
        /// Static, so one value applies to every Workbook in the process.
        /// </summary>
        private static string fontsFolderPath;
        private bool autoRoundValue;

        /// <summary>
        /// Runs once, before the first use of Workbook. It installs a new AppServices as
        /// AppContext.c, registers the form-control shape converter with ShapeFactoryRegistry, and
        /// calls ManifestResourceProvider.EnsureInitialized.
        /// </summary>
        static Workbook()
        {
            AppContext.c = new AppServices();
            GrapeCity.Documents.Excel.Drawing.ShapeFactoryRegistry.ControlShapeFactory = new GrapeCity.Documents.Excel.Forms.ControlShapeConverter();
            ManifestResourceProvider.EnsureInitialized();
        }

        /// <summary>
        /// Every constructor chains here, directly or through this(). Culture is set first because
        /// CreateDocument reads Culture to build the document's FormatContext. Assigning Model runs
        /// the setter, which attaches the document and calls ApplySettings. GetSheet(-1, true,
        /// false) then requests a visible sheet with the same flags AddSheetInternal uses to create
        /// one.
        /// </summary>
        internal Workbook(ICalcEngineProvider client)
        {
            // Must come before CreateDocument, which calls
            // FormatContext.FromCulture(this.Culture).
            culture = System.Globalization.CultureInfo.CurrentCulture;
            calcEngineProvider = client;
            Model = CreateDocument();
            // The same call appears in OpenCsv for the replacement document it builds.
            Model.GetSheet(-1, true, false);
        }

        /// <summary>
        /// Builds a workbook on the same calc engine provider that shares ValueJsonSettings and
        /// Model.Clipboard. The nested initializer runs after the constructor, so the clipboard is
        /// set on the document that constructor created. The copy has no content from this
        /// workbook.
        /// </summary>
        internal Workbook CreateEmptyCopy()
        {
            return new Workbook(calcEngineProvider) { ValueJsonSettings = ValueJsonSettings, Model = { Clipboard = Model.Clipboard } };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Workbook"/> class.
        /// </summary>
        public Workbook()
            : this(new FeatureFactory())
        {
            // When Model.IsSigned is true, this constructor always throws
            // InvalidOperationException. RecordCount picks the message: 0 gives one text, a
            // negative value another, and any positive value a third.
            if (Model.IsSigned)
            {
                if (Model.RecordCount == 0)
                    throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseCreateWorkbookNoLicense));
                if (Model.RecordCount < 0)
                    throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseCreateWorkbookEvaluationLicense));
                throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseCreateWorkbookProductLicense));
            }
            // Set after the chained constructor. The private setter also stores the value in
            // document.Tag.
            ValueJsonSettings = SharedPdfTextMeasurer.Instance;
        }
        /// <summary>
        /// Initializes a new instance of the Workbook class.
        /// </summary>
        public Workbook(WorkbookOptions options) : this()
        {
            // The parameterless constructor has already run. Only Printing is replaced here, with
            // a FlagHolder built from options.
            Model.Printing = CreatePrintingFlags(options);
        }
        /// <summary>
        /// Only PixelBasedColumnWidth is carried over, as IsEnabled. OpenXlsx, OpenCsv, OpenSjs and
        /// FromJson copy Printing onto their replacement documents, so this setting survives
        /// reopening.
        /// </summary>
        private FlagHolder CreatePrintingFlags(WorkbookOptions options)
        {
            return new FlagHolder
            {
                IsEnabled = options.PixelBasedColumnWidth
            };
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Workbook"/> class.
        /// </summary>
        /// <param name="licenseKey">License key</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Workbook(string licenseKey) : this(new FeatureFactory())
        {
            // GetCallingAssembly must be read in this frame. NoInlining stops the constructor
            // being inlined into its caller, so the assembly returned is the caller's.
            // IsLicenseValid and SetLicense both check that assembly.
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetCallingAssembly();
            // A null or empty key, or one that IsLicenseValid rejects, throws before any
            // LicenseManager exists.
            if (string.IsNullOrEmpty(licenseKey) || !IsLicenseValid(licenseKey, assembly))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseInvalidKey);
            }
            licenseManager = new LicenseManager();
            bool LicenseError = false;
            // Any exception from SetLicense is caught and reported below as the same invalid-key
            // ArgumentException as a State of 0.
            try
            {
                licenseManager.SetLicense(licenseKey, assembly);
            }
            catch
            {
                LicenseError = true;
            }
            if (LicenseError || licenseManager.State == 0)
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseInvalidKey);
            }
            // A timed-out license throws ArgumentException whose message is chosen by
            // licenseManager.State, in the same three-way pattern as the parameterless
            // constructor.
            if (licenseManager.IsTimedOut)
            {
                if (licenseManager.State == 0)
                    throw new System.ArgumentException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseCreateWorkbookNoLicense));
                if (licenseManager.State < 0)
                    throw new System.ArgumentException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseCreateWorkbookEvaluationLicense));
                throw new System.ArgumentException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseCreateWorkbookProductLicense));
            }

            // ApplySettings ran inside the chained constructor while licenseManager was still
            // null, so the clipboard is set here. Later document swaps copy it through
            // ApplySettings.
            Model.Clipboard = licenseManager;
            ValueJsonSettings = SharedPdfTextMeasurer.Instance;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Workbook"/> class.
        /// </summary>
        /// <param name="licenseKey">License key.</param>
        /// <param name="options">Workbook options.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Workbook(string licenseKey, WorkbookOptions options) : this(licenseKey)
        {
            Model.Printing = CreatePrintingFlags(options);
        }

        /// <summary>
        /// Writes nothing when no PdfExporter is present in AppContext.d.v. Otherwise it passes the
        /// stream, this workbook, the options (which may be null) and a null Nullable&lt;int&gt; to
        /// the exporter.
        /// </summary>
        private void SavePdf(System.IO.Stream stream, PdfSaveOptions options = null)
        {
            if (PdfExporter != null)
            {
                PdfExporter.m(stream, this, options, default(System.Nullable<int>));
            }
        }

        /// <summary>
        /// Writes HTML to a caller's stream. A lone sheet that meets IsSingleHtmlPage goes straight
        /// into the stream. Any other case is written as a package by SaveHtmlPackage. Null options
        /// are replaced with a default HtmlSaveOptions.
        /// </summary>
        private void SaveHtmlToStream(System.IO.Stream stream, HtmlSaveOptions options)
        {
            if (options == null)
            {
                options = new HtmlSaveOptions();
            }
            System.Collections.Generic.List<IWorksheet> sheets = GetHtmlSheets(options);
            // With HasMacros and more than one sheet, auto refresh is turned off and the
            // workbook's last worksheet is appended to the export list.
            if (Model.HasMacros && sheets.Count > 1)
            {
                Model.SetAutoRefresh(false);
                sheets.Add(Worksheets[Worksheets.Count - 1]);
            }
            // Example: one sheet with ExportImageAsBase64 true, ExportCssSeparately false and
            // ExportSingleTab false gives a single page with a fresh ImageStore. Two sheets, or
            // any other option value, take the package route.
            if (IsSingleHtmlPage(sheets.Count, options))
            {
                ((WorksheetImpl)sheets[0]).ToHtml(stream, null, new ImageStore(), options);
                return;
            }
            SaveHtmlPackage(stream, options, sheets);
        }

        /// <summary>
        /// Writes every sheet as its own package entry, followed by that sheet's pictures and data
        /// blobs. Then it writes the optional stylesheet.css and tabstrip.htm, and finally the main
        /// page. The package is opened in Create mode through the IPackageOpener owned by
        /// AppContext.c.l(), and disposed when the using ends.
        /// </summary>
        private void SaveHtmlPackage(System.IO.Stream stream, HtmlSaveOptions options, System.Collections.Generic.List<IWorksheet> sheets)
        {
            using (IPackage package = ((IPackageOpener)AppContext.c.l().Owner).OpenPackage(stream, FileAccessMode.Create, true))
            {
                System.Text.StringBuilder css = new System.Text.StringBuilder();
                foreach (IWorksheet sheet in sheets)
                {
                    // Example: ExportFileName "Book1" and sheet Index 2 give
                    // "Book1_files/sheet2.htm". The index is formatted with FormatContext.e rather
                    // than the current culture.
                    string entryName = options.ExportFileName + "_files/sheet" + sheet.Index.ToString(FormatContext.e) + ".htm";
                    IPackageEntry entry = package.OpenEntry(entryName);
                    // Each sheet gets its own ImageStore. ToHtml fills it with the pictures and
                    // blobs that sheet refers to, and the loops below write those as further
                    // entries.
                    ImageStore images = new ImageStore();
                    using (System.IO.Stream entryStream = entry.Open())
                    {
                        ((WorksheetImpl)sheet).ToHtml(entryStream, null, images, options);
                    }
                    foreach (System.Collections.Generic.KeyValuePair<string, GrapeCity.Documents.Excel.Drawing.Shape2> picture in images.Pictures)
                    {
                        RectD bounds = picture.Value.PlacementBox;
                        // Pictures with zero or negative width or height get no entry. Because the
                        // tests are negated <= comparisons, a NaN size is not skipped.
                        if (!(bounds.Height <= 0d) && !(bounds.Width <= 0d))
                        {
                            using (System.IO.Stream pictureStream = package.OpenEntry(picture.Key).Open())
                            {
                                PdfExporter.o(pictureStream, picture.Value);
                            }
                        }
                    }
                    // Data blobs are written byte for byte under their own keys, with no size
                    // filter.
                    foreach (System.Collections.Generic.KeyValuePair<string, byte[]> blob in images.DataBlobs)
                    {
                        using (System.IO.Stream blobStream = package.OpenEntry(blob.Key).Open())
                        {
                            blobStream.Write(blob.Value, 0, blob.Value.Length);
                        }
                    }
                    // The CSS for each sheet accumulates in one builder and is written once, after
                    // every sheet is done.
                    if (options.ExportCssSeparately)
                    {
                        css.Append(HtmlExporter.aa(((WorksheetImpl)sheet).SheetDataAccess as Worksheet2));
                    }
                }
                // A tab strip is written when there is more than one sheet or ExportSingleTab is
                // set. The same flag is passed to WriteHtmlMain.
                bool hasTabStrip = options.ExportSingleTab || sheets.Count != 1;
                if (options.ExportCssSeparately)
                {
                    WriteStyleSheet(null, package.OpenEntry(options.ExportFileName + "_files/stylesheet.css"), css, options);
                }
                if (hasTabStrip)
                {
                    WriteTabStrip(null, package.OpenEntry(options.ExportFileName + "_files/tabstrip.htm"), options, sheets);
                }
                // The main page is written last, as "<ExportFileName>.html", after all the files
                // it is exported alongside.
                using (System.IO.Stream mainStream = package.OpenEntry(options.ExportFileName + ".html").Open())
                {
                    WriteHtmlMain(mainStream, null, options, hasTabStrip);
                }
            }
        }

        /// <summary>
        /// Returns without writing when HtmlExporter is absent. The export name is the file name
        /// without its last extension, and the side folder comes from
        /// VisibilityConverter.GetFolder. The options object passed in has its ExportFileName
        /// overwritten.
        /// </summary>
        private void SaveHtmlFile(string fileName, HtmlSaveOptions options = null)
        {
            if (HtmlExporter == null)
            {
                return;
            }
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(fileName);
            // Example: "Report.v2.html" gives exportName "Report.v2", because only the text after
            // the last dot is cut. A file name with no dot makes LastIndexOf return -1, and
            // Substring then throws.
            string exportName = fileInfo.Name.Substring(0, fileInfo.Name.LastIndexOf(".", System.StringComparison.Ordinal));
            string folder = VisibilityConverter.GetFolder(fileName);
            using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
            {
                if (options == null)
                {
                    options = new HtmlSaveOptions();
                }
                options.ExportFileName = exportName;
                SaveHtmlToFolder(stream, folder, options);
            }
        }

        /// <summary>
        /// Folder-based counterpart of the package route. It uses the same sheet selection and
        /// single-page shortcut, but sheets, stylesheet and tab strip become separate files in
        /// folder, and the main page goes to stream.
        /// </summary>
        private void SaveHtmlToFolder(System.IO.Stream stream, string folder, HtmlSaveOptions options)
        {
            System.Text.StringBuilder css = new System.Text.StringBuilder();
            System.Collections.Generic.List<IWorksheet> sheets = GetHtmlSheets(options);
            if (Model.HasMacros && sheets.Count > 1)
            {
                Model.SetAutoRefresh(false);
                sheets.Add(Worksheets[Worksheets.Count - 1]);
            }
            int count = sheets.Count;
            if (IsSingleHtmlPage(count, options))
            {
                ((WorksheetImpl)sheets[0]).ToHtml(stream, null, new ImageStore(), options);
                return;
            }
            // An existing folder is deleted recursively and then recreated, so no files from an
            // earlier export under the same name remain beside the new ones.
            if (System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.Delete(folder, true);
            }
            System.IO.Directory.CreateDirectory(folder);
            foreach (IWorksheet sheet in sheets)
            {
                // Sheet file names use Index.ToString() with the current culture, while the
                // package route formats the index with FormatContext.e.
                using (System.IO.FileStream sheetStream = new System.IO.FileStream(System.IO.Path.Combine(folder, "sheet" + sheet.Index.ToString() + ".htm"), System.IO.FileMode.Create))
                {
                    ((WorksheetImpl)sheet).ToHtml(sheetStream, folder, new ImageStore(), options);
                }
                if (options.ExportCssSeparately)
                {
                    css.Append(HtmlExporter.aa(((WorksheetImpl)sheet).SheetDataAccess as Worksheet2));
                }
            }
            // Same tab-strip rule as the package route: more than one sheet, or ExportSingleTab.
            bool hasTabStrip = options.ExportSingleTab || count != 1;
            if (options.ExportCssSeparately)
            {
                WriteStyleSheet(System.IO.Path.Combine(folder, "stylesheet.css"), null, css, options);
            }
            if (hasTabStrip)
            {
                // The tab strip gets a fresh GetHtmlSheets list, so it does not contain the extra
                // sheet appended when HasMacros is set.
                WriteTabStrip(System.IO.Path.Combine(folder, "tabstrip.htm"), null, options, GetHtmlSheets(options));
            }
            // WriteText disposes its StreamWriter, which closes the stream passed in here once the
            // main page is written.
            WriteHtmlMain(stream, folder, options, hasTabStrip);
        }

        /// <summary>
        /// A non-empty ExportSheetName that resolves to a worksheet selects only that sheet. An
        /// empty name, or one with no match, selects every visible worksheet in workbook order,
        /// plus hidden ones when ExportHiddenWorksheet is set. The list can be empty, for example
        /// when every sheet is hidden and hidden export is off.
        /// </summary>
        private System.Collections.Generic.List<IWorksheet> GetHtmlSheets(HtmlSaveOptions options)
        {
            System.Collections.Generic.List<IWorksheet> sheets = new System.Collections.Generic.List<IWorksheet>();
            if (!string.IsNullOrEmpty(options.ExportSheetName) && Worksheets[options.ExportSheetName] != null)
            {
                sheets.Add(Worksheets[options.ExportSheetName]);
            }
            else
            {
                foreach (IWorksheet sheet in Worksheets)
                {
                    if (options.ExportHiddenWorksheet || sheet.Visible == Visibility.Visible)
                    {
                        sheets.Add(sheet);
                    }
                }
            }
            return sheets;
        }

        /// <summary>
        /// True only for exactly one sheet with images inlined as Base64, CSS kept inline and no
        /// single-tab request. In that case nothing but the page itself is written.
        /// </summary>
        private bool IsSingleHtmlPage(int count, HtmlSaveOptions options)
        {
            return count == 1 && !options.ExportCssSeparately && options.ExportImageAsBase64 && !options.ExportSingleTab;
        }

        /// <summary>
        /// Builds the main page from the whole SpreadsheetDocument, the folder (null on the package
        /// route) and the tab-strip flag, then writes it with the options' encoding.
        /// </summary>
        private void WriteHtmlMain(System.IO.Stream stream, string folder, HtmlSaveOptions options, bool hasTabStrip)
        {
            string html = HtmlExporter.ac(Model as SpreadsheetDocument, folder, options.InternalSettings, hasTabStrip);
            WriteText(html, options, stream);
        }

        /// <summary>
        /// Writes to fileName when it is non-empty, otherwise to entry. With neither, the generated
        /// text is discarded.
        /// </summary>
        private void WriteTabStrip(string fileName, IPackageEntry entry, HtmlSaveOptions options, System.Collections.Generic.List<IWorksheet> sheets)
        {
            string html = HtmlExporter.ad(sheets);
            if (!string.IsNullOrEmpty(fileName))
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    WriteText(html, options, stream);
                }
            }
            else if (entry != null)
            {
                using (System.IO.Stream stream = entry.Open())
                {
                    WriteText(html, options, stream);
                }
            }
        }

        /// <summary>
        /// Same target rule as WriteTabStrip: file first, then package entry, otherwise nothing.
        /// </summary>
        private void WriteStyleSheet(string fileName, IPackageEntry entry, System.Text.StringBuilder css, HtmlSaveOptions options)
        {
            if (!string.IsNullOrEmpty(fileName))
            {
                using (System.IO.FileStream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    WriteText(css.ToString(), options, stream);
                }
            }
            else if (entry != null)
            {
                using (System.IO.Stream stream = entry.Open())
                {
                    WriteText(css.ToString(), options, stream);
                }
            }
        }

        /// <summary>
        /// UTF-8 is recognised by reference equality with Encoding.UTF8 and replaced by a
        /// UTF8Encoding that writes no byte-order mark. Any other Encoding instance, even another
        /// UTF-8 one, is used as given and may emit its own preamble.
        /// </summary>
        private void WriteText(string text, HtmlSaveOptions options, System.IO.Stream stream)
        {
            System.IO.StreamWriter writer = null;
            if (object.ReferenceEquals(options.Encoding, System.Text.Encoding.UTF8))
            {
                writer = new System.IO.StreamWriter(stream, new System.Text.UTF8Encoding(false));
            }
            else
            {
                writer = new System.IO.StreamWriter(stream, options.Encoding);
            }
            // With AutoFlush, every Write reaches the stream at once, so the text is written out
            // before the writer is disposed.
            writer.AutoFlush = true;
            writer.Write(text);
            // Disposing the StreamWriter also closes the underlying stream, so every stream handed
            // to this method is closed afterwards.
            writer.Dispose();
            writer.Close();
        }

        /// <summary>
        /// Gets the names of the worksheets and visible defined names of a workbook file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public static string[] GetNames(string fileName)
        {
            // Opened for reading with FileShare.ReadWrite, so a file another process holds open
            // for writing can still be read.
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return GetNames((System.IO.Stream)stream);
            }
        }

        /// <summary>
        /// Gets the names of the worksheets and visible defined names of a workbook stream.
        /// </summary>
        /// <param name="fileStream">The file stream.</param>
        public static string[] GetNames(System.IO.Stream fileStream)
        {
            // Loads into a throwaway Workbook built by the parameterless constructor, so that
            // constructor's IsSigned check applies here too. Worksheet names come first in the
            // result, then every defined name whose IsHidden is false.
            Workbook workbook = new Workbook();
            SpreadsheetDocument document = workbook.Model as SpreadsheetDocument;
            // ImportOptions defaults are used and the last argument is false, the same value
            // OpenXlsx passes for anything other than Xlsm.
            WorkbookPartWriter.WriteWorkbook(document, fileStream, new ImportOptions(), false);
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            foreach (Worksheet2 sheet in document.Worksheets2)
            {
                result.Add(sheet.Name);
            }
            foreach (CellFormat5 name in document.CellMap.Names)
            {
                if (!name.IsHidden)
                {
                    // Keeps any prefix of Text up to and including its last '!' and appends
                    // FontName. Example: Text "Sheet1!Rate" with FontName "X" gives "Sheet1!X".
                    // With no '!', LastIndexOf gives -1, the prefix is empty, and only FontName
                    // remains.
                    result.Add(name.Text.Substring(0, name.Text.LastIndexOf('!') + 1) + name.FontName);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Imports data of a worksheet, range, table or name from a workbook file.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="sourceName">The source name.</param>
        public static object[,] ImportData(string fileName, string sourceName)
        {
            // Same read-only, shared-access open as GetNames(string), and the stream is closed
            // when the import returns.
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return ImportData((System.IO.Stream)stream, sourceName);
            }
        }

        /// <summary>
        /// Imports data of a range of a worksheet from a workbook file.
        /// </summary>
        public static object[,] ImportData(string fileName, string worksheetName, int row, int column, int rowCount, int columnCount)
        {
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return ImportData((System.IO.Stream)stream, worksheetName, row, column, rowCount, columnCount);
            }
        }

        /// <summary>
        /// Imports data of a worksheet, range, table or name from a workbook stream.
        /// </summary>
        /// <param name="fileStream">The file stream.</param>
        /// <param name="sourceName">The source name.</param>
        public static object[,] ImportData(System.IO.Stream fileStream, string sourceName)
        {
            // Without '!', the whole sourceName is treated as a worksheet name and ImportNamedData
            // returns that sheet's data. With '!', the text is parsed as a formula. A reference
            // becomes a block read, a name node becomes a table lookup on its sheet, and any other
            // root returns null.
            if (!sourceName.Contains('!'))
            {
                return ImportNamedData(fileStream, sourceName, null);
            }
            GrapeCity.Documents.Excel.Expressions.FormulaSyntaxTree tree = GrapeCity.Documents.Excel.Expressions.FormulaSyntaxTree.Parse(sourceName);
            if (tree.Root is GrapeCity.Documents.Excel.Expressions.ReferenceNode)
            {
                GrapeCity.Documents.Excel.Expressions.Reference reference = ((GrapeCity.Documents.Excel.Expressions.ReferenceNode)tree.Root).Reference;
                // Row and column spans are inclusive. Example: Row 2 to LastRow 4 and Column 1 to
                // LastColumn 1 give rowCount 3 and columnCount 1.
                return ImportData(fileStream, reference.WorksheetName, reference.Row, reference.Column, reference.LastRow - reference.Row + 1, reference.LastColumn - reference.Column + 1);
            }
            if (tree.Root is GrapeCity.Documents.Excel.Expressions.NameNode)
            {
                GrapeCity.Documents.Excel.Expressions.NameNode nameNode = (GrapeCity.Documents.Excel.Expressions.NameNode)tree.Root;
                return ImportNamedData(fileStream, nameNode.WorksheetName, nameNode.Name);
            }
            return null;
        }

        /// <summary>
        /// With a tableName, the file is loaded whole, the sheet and table are matched with
        /// case-sensitive Equals, and the table range is read through the range overload. Without
        /// one, only worksheetName is read and its data used range is returned from cell 0,0. A
        /// missing table returns null; a missing sheet throws.
        /// </summary>
        private static object[,] ImportNamedData(System.IO.Stream stream, string worksheetName, string tableName)
        {
            Workbook workbook = new Workbook();
            SpreadsheetDocument document = workbook.Model as SpreadsheetDocument;
            if (!string.IsNullOrEmpty(tableName))
            {
                WorkbookPartWriter.WriteWorkbook(document, stream, new ImportOptions(), false);
                foreach (Worksheet2 sheet in document.Worksheets2)
                {
                    if (sheet.Name.Equals(worksheetName))
                    {
                        foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in sheet.Tables.Tables)
                        {
                            if (table.Name.Equals(tableName))
                            {
                                CellRange5 range = table.Range;
                                // The table range's Row, Column, RowCount and ColumnCount become
                                // the arguments of the range overload, which loads the stream
                                // again into another Workbook.
                                return ImportData(stream, worksheetName, range.Row, range.Column, range.RowCount, range.ColumnCount);
                            }
                        }
                    }
                }
                return null;
            }
            // The CellRange5 starts at 0,0 with int.MaxValue for both sizes, so the reader is
            // asked for the whole grid of that one sheet.
            WorkbookReader.ReadWorkbook(document, stream, worksheetName, new CellRange5(0, 0, int.MaxValue, int.MaxValue));
            Worksheet2 worksheet = document.Worksheets2[worksheetName];
            if (worksheet == null)
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.WorksheetNotFoundText);
            }
            // A sheet whose IsSelected flag is set returns null instead of data.
            if (worksheet.IsSelected)
            {
                return null;
            }
            CellRange5 usedRange = worksheet.GetUsedRange(UsedRangeType.Data, default(System.Nullable<CellRange5>), ExportMode.Default, false);
            object value = workbook.Worksheets[worksheetName].Range[0, 0, usedRange.EndRow, usedRange.EndColumn].Value;
            // A single-cell range gives a scalar Value. It is wrapped into a 1x1 array so callers
            // always receive object[,].
            object[,] values = value as object[,];
            if (values != null)
            {
                return values;
            }
            values = new object[1, 1];
            values[0, 0] = value;
            return values;
        }

        /// <summary>
        /// Imports data of a range of a worksheet from a workbook stream.
        /// </summary>
        public static object[,] ImportData(System.IO.Stream fileStream, string worksheetName, int row, int column, int rowCount, int columnCount)
        {
            // Only the requested block of worksheetName is read into a fresh Workbook. A sheet
            // name the file does not contain throws ArgumentException after the read.
            Workbook workbook = new Workbook();
            SpreadsheetDocument document = workbook.Model as SpreadsheetDocument;
            WorkbookReader.ReadWorkbook(document, fileStream, worksheetName, new CellRange5(row, column, rowCount, columnCount));
            if (document.Worksheets2[worksheetName] == null)
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.WorksheetNotFoundText);
            }
            object value = workbook.Worksheets[worksheetName].Range[row, column, rowCount, columnCount].Value;
            object[,] values = value as object[,];
            if (values != null)
            {
                // Same rule as the named import: a multi-cell range already comes back as
                // object[,], and a scalar is wrapped into a 1x1 array.
                return values;
            }
            values = new object[1, 1];
            values[0, 0] = value;
            return values;
        }

        internal static IPackageExtractor ViewCache
        {
            // Each of these static properties reads one slot of AppContext.d with an as cast. It
            // yields null when the slot is empty or holds another type; SavePdf and SaveHtmlFile
            // check for that.
            get { return AppContext.d.t as IPackageExtractor; }
        }

        internal static IApplicationService NumberCache
        {
            get { return AppContext.d.u as IApplicationService; }
        }

        internal static PdfExporterBase PdfExporter
        {
            get { return AppContext.d.v as PdfExporterBase; }
        }

        internal static FormulaFormatterBase HtmlExporter
        {
            get { return AppContext.d.w as FormulaFormatterBase; }
        }

        /// <summary>
        /// Specifies whether a dynamic array function is allowed in a formula. The value of this property is <code>false</code>
        /// by default.<br/>
        /// When it is <code>false</code>, a dynamic array function indirectly returns a dynamic array in a formula results
        /// in an error, as in Microsoft(R) Excel.<br/>
        /// When it is <code>true</code>, a dynamic array function can be nested or included in a formula with a spill end
        /// operator (<code>#</code>). It is useful, for example, the resulting dynamic array itself of a dynamic array
        /// function is an input of another dynamic array function.
        /// <note>
        /// When <code>AllowDynamicArray</code> is <code>true</code>, the calculation result of a formula is different from
        /// Microsoft Excel in some cases.<br />
        /// To set it to <code>true</code>, careful consideration is required.
        /// </note>
        /// </summary>
        [System.Obsolete("Use IRange.Formula2 instead.")]
        public bool AllowDynamicArray
        {
            get { return this.allowDynamicArray; }
            set { this.allowDynamicArray = value; }
        }
        /// <summary>
        /// Defers the update of dirty state of the workbook in a recalculation in background thread.
        /// </summary>
        public bool DeferUpdateDirtyState
        {
            get { return deferUpdateDirtyState; }
            set
            {
                deferUpdateDirtyState = value;
                document.DeferUpdateDirtyState = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of a workbook.
        /// </summary>
        public string Name
        {
            get { return document.Name; }
            set { document.Name = value; }
        }

        /// <summary>
        /// Gets the name of a workbook including path.
        /// </summary>
        public string FullName
        {
            // Read-only here. Name and Path are set by the file-based Open overloads, and FullName
            // comes from the document.
            get { return document.FullName; }
        }

        /// <summary>
        /// Gets the full path of a workbook.
        /// </summary>
        public string Path
        {
            get { return document.Path; }
            set { document.Path = value; }
        }

        /// <summary>
        /// Returns worksheets selected in the workbook.
        /// </summary>
        public IWorksheets SelectedSheets
        {
            get
            {
                // The selection collection is built on first read and cached until AfterLoad or
                // ApplySettings resets it.
                EnsureSelectedSheets();
                return selectedSheets;
            }
        }

        /// <summary>
        /// Model.UniqueNames is the set changed here and by SyncSelectedSheets, RemoveSheetAt and
        /// SetSheetNames. When the set is empty but a visible active sheet exists, that sheet's
        /// name is added first. With no visible active sheet, the set is used as is and
        /// activeSheetName is null.
        /// </summary>
        internal void EnsureSelectedSheets()
        {
            if (selectedSheets != null) return;
            System.Collections.Generic.HashSet<string> selectedSheetNames = this.Model.UniqueNames;
            IWorksheet activeSheet = this.ActiveSheet;
            string activeSheetName = null;
            if (activeSheet != null)
            {
                activeSheetName = activeSheet.Name;
                if (selectedSheetNames.Count == 0)
                {
                    selectedSheetNames.Add(activeSheetName);
                }
            }

            selectedSheets = new WorksheetCollection(this, selectedSheetNames, activeSheetName);
        }

        /// <summary>
        /// Gets or sets <see cref="IGraphicsInfo"/> instance to be used for laying out and Renderer of shapes.
        /// </summary>
        public IGraphicsInfo GraphicsInfo
        {
            // Stored here as well as in the document, because AfterLoad and ApplySettings push the
            // field onto each replacement document.
            get { return graphicsInfo; }
            set
            {
                graphicsInfo = value;
                Model.GraphicsInfo = value;
            }
        }
        private IGraphicsInfo graphicsInfo;

        /// <summary>
        /// Returns the <see cref="IExcelOptions"/> object that represents application options.
        /// </summary>
        public IExcelOptions Options
        {
            get
            {
                // Created on first read. ApplySettings reads Options.Data during construction, so
                // this usually exists from the first document assignment.
                if (options == null)
                {
                    options = new ExcelOptions(this);
                }
                return options;
            }
        }
        /// <summary>
        /// Returns the <see cref="IBuiltInDocumentPropertyCollection" /> object that represents built-in document properties.
        /// </summary>
        public IBuiltInDocumentPropertyCollection BuiltInDocumentProperties
        {
            get
            {
                // The property collections below are created on first read and keep the instance
                // across document swaps, because ResetCaches does not list them.
                if (builtInDocumentProperties == null)
                {
                    builtInDocumentProperties = new BuiltInDocumentPropertyCollection(this);
                }
                return builtInDocumentProperties;
            }
        }
        /// <summary>
        /// Returns the <see cref="ICustomDocumentPropertyCollection" /> object that represents custom document properties.
        /// </summary>
        public ICustomDocumentPropertyCollection CustomDocumentProperties
        {
            get
            {
                if (customDocumentProperties == null)
                {
                    customDocumentProperties = new CustomDocumentPropertyCollection(this);
                }
                return customDocumentProperties;
            }
        }
        /// <summary>
        /// Returns the <see cref="ICustomViews" /> object that represents custom views of a worksheet of a workbook.
        /// </summary>
        public ICustomViews CustomViews
        {
            get
            {
                if (customViews == null)
                {
                    customViews = new WorkbookCustomViews(this);
                }
                return customViews;
            }
        }
        /// <summary>
        /// Returns the <see cref="WriteProtection" /> object that represents the write protection options for the workbook.
        /// </summary>
        public WriteProtection WriteProtection
        {
            get
            {
                if (writeProtection == null)
                {
                    // Created with the Model that is current at first read.
                    writeProtection = new WriteProtection(Model);
                }
                return writeProtection;
            }
        }
        /// <summary>
        /// Gets or sets the location of fonts used for parsing or calculating formulas on systems not installed Excel.
        /// </summary>
        public static string FontsFolderPath { get { return fontsFolderPath; } set { fontsFolderPath = value; } }

        private GrapeCity.Documents.Excel.Cryptography.SignatureCollection signatures;
        /// <summary>
        /// Returns a <see cref="ISignatureSet" /> object that represents the Digital Signatures attached to the workbook.
        /// </summary>
        public ISignatureSet Signatures
        {
            get
            {
                // Created on first read and bound to this workbook rather than to a document.
                if (signatures == null)
                    signatures = new GrapeCity.Documents.Excel.Cryptography.SignatureCollection(this);

                return signatures;
            }
        }
        /// <summary>
        /// Returns or sets a class for serializing/deserializing Tag in <see cref="IShape"/> and <see cref="INamedRange"/>.
        /// </summary>
        public static IJsonSerializer TagJsonSerializer { get { return SpreadsheetDocument.JsonSerializer; } set { SpreadsheetDocument.JsonSerializer = value; } }

        /// <summary>
        /// Returns or sets a class for serializing/deserializing Value in <see cref="INamedRange"/>.
        /// </summary>
        public static IJsonSerializer ValueJsonSerializer { get { return SpreadsheetDocument.JsonSerializer; } set { SpreadsheetDocument.JsonSerializer = value; } }

        /// <summary>
        /// Returns or sets a class for handling web requests.
        /// </summary>
        public static IWebRequestHandler WebRequestHandler { get { return SpreadsheetDocument.WebRequestHandler; }
            set
            {
                // Process-wide: the handler is stored on SpreadsheetDocument, not on this
                // workbook.
                SpreadsheetDocument.WebRequestHandler = value;
            }
        }

        /// <summary>
        /// Returns or sets a class for handling AI model requests.
        /// </summary>
        public static IAIModelRequestHandler AIModelRequestHandler
        {
            // Also process-wide, held statically on SpreadsheetDocument.
            get { return SpreadsheetDocument.AIModelRequestHandler; }
            set { SpreadsheetDocument.AIModelRequestHandler = value; }
        }

        /// <summary>
        /// Gets a flag indicating whether to parse mathematical formulas in the string data automatically.
        /// </summary>
        public bool AutoParse
        {
            get { return autoParse; }
            set
            {
                // Kept in the field so ApplySettings can copy it to later documents, and also
                // pushed into the current document at once.
                autoParse = value;
                document.AutoParse = value;
            }
        }

        /// <summary>
        /// Gets or sets whether to round a value to 15 significant digits when a value input to a cell using <see cref="IRange.Value"/>.<br />
        /// When true, input values are rounded to Excel-compliant 15 digit.
        /// </summary>
        public bool AutoRoundValue
        {
            get { return autoRoundValue; }
            // Only stored in this field. No other member of this class reads it.
            set { autoRoundValue = value; }
        }
        internal IWorkbookBook WorkbookBook
        {
            get
            {
                // Created on first read and cleared by ResetCaches on every document swap.
                if (workbookBook == null)
                {
                    workbookBook = new WorkbookBookHolder(this);
                }

                return workbookBook;
            }
        }
        /// <summary>
        /// Represents a workbook view.
        /// </summary>
        public IWorkbookView BookView
        {
            get
            {
                // Created on first read and cleared by ResetCaches, so after a document swap a new
                // view object is made over the new document.
                if (bookView == null)
                    bookView = new WorkbookViewSettings(this);
                return bookView;
            }
        }

        /// <summary>
        /// Indicates whether the structure of a workbook is protected.<br />
        /// The value of this property is read-only.
        /// </summary>
        public bool ProtectStructure
        {
            // Both protection flags are read from document.Drawings, which Protect and Unprotect
            // change.
            get { return document.Drawings.LockStructure; }
        }

        /// <summary>
        /// Indicates whether the window of a workbook is protected.<br />
        /// The value of this property is read-only.
        /// </summary>
        public bool ProtectWindows
        {
            get { return document.Drawings.LockWindows; }
        }

        /// <summary>
        /// Gets or sets the reference style to use for all ranges.
        /// </summary>
        public ReferenceStyle ReferenceStyle
        {
            // The reference style is kept in the document's IsCalculating flag: true means R1C1
            // and false means A1.
            get { return Model.IsCalculating ? ReferenceStyle.R1C1 : ReferenceStyle.A1; }
            set { Model.IsCalculating = value == ReferenceStyle.R1C1 ? true : false; }
        }
        /// <summary>
        /// Represents the collection of worksheets in the workbook.
        /// </summary>
        public IWorksheets Worksheets
        {
            get
            {
                // Created on first read and cleared by ResetCaches. Code that keeps an IWorksheets
                // across Open calls keeps the old wrapper.
                if (worksheets == null)
                {
                    worksheets = new WorksheetCollection(this);
                }
                return worksheets;
            }
        }
        /// <summary>
        /// Represents the collection of sheet tabs in a workbook.
        /// </summary>
        public ISheetTabs SheetTabs
        {
            get
            {
                // Created on first read and, unlike the collections above, not cleared by
                // ResetCaches.
                if (sheetTabs == null)
                {
                    sheetTabs = new SheetTabCollection(this);
                }
                return sheetTabs;
            }
        }
        /// <summary>
        /// Gets or sets the active worksheet.
        /// </summary>
        public IWorksheet ActiveSheet
        {
            get
            {
                // Returns null when the document has no active sheet or that sheet is hidden. A
                // sheet without a wrapper gets a new WorksheetImpl. The getter then returns
                // whatever Tag2 holds, cast to IWorksheet, rather than the object it just created.
                IWorksheet2 sheet = Model.ActiveSheet;
                if (sheet == null || sheet.IsHidden)
                    return null;
                if (sheet.Tag2 == null)
                    new WorksheetImpl(sheet);
                return sheet.Tag2 as IWorksheet;
            }
            internal set
            {
                // The value must be a WorksheetImpl, because the cast fails for any other
                // IWorksheet. Setting the sheet that is already active does nothing and raises no
                // events.
                IWorksheet2 sheet = ((WorksheetImpl)value).SheetDataAccess;
                if (Model.ActiveSheet == sheet)
                    return;
                // Order: the outgoing sheet is deactivated, the document switches, the selection
                // is synced, and the new sheet is activated. Activation handlers therefore see
                // ActiveSheet and the selection already updated.
                if (ActiveSheet != null) DeactivateSheetInternal(ActiveSheet as WorksheetImpl);
                Model.ActiveSheet = sheet;
                SyncSelectedSheets();
                if (ActiveSheet != null) ActivateSheetInternal(ActiveSheet as WorksheetImpl);
            }
        }

        /// <summary>
        /// Keeps the selection consistent with the active sheet. The set is cleared when there is
        /// none, and left unchanged when the active sheet is already in it. Otherwise it is reduced
        /// to the active sheet. Example: selection {A, B}, active becomes B, result {A, B}; active
        /// becomes C, result {C}.
        /// </summary>
        private void SyncSelectedSheets()
        {
            IWorksheet2 sheet = Model.ActiveSheet;
            System.Collections.Generic.HashSet<string> selectedNames = Model.UniqueNames;
            if (sheet == null)
            {
                selectedNames.Clear();
                return;
            }

            if (selectedNames.Contains(sheet.Name))
            {
                return;
            }
            selectedNames.Clear();
            selectedNames.Add(sheet.Name);
        }

        /// <summary>
        /// Gets or sets the theme.
        /// </summary>
        public ITheme Theme
        {
            get { return ThemeAccess.GetTheme(); }
            set
            {
                // Null throws ArgumentNullException. For a built-in theme, the object returned by
                // its d() call is stored instead of value itself.
                if (value != null)
                {
                    var theme = value.IsBuiltIn ? ((Theme)value).d() : value;
                    ((Theme)theme).i = this;
                    ThemeAccess.SetTheme(theme);
                    RefreshTheme();
                }
                else
                {
                    throw new System.ArgumentNullException("value");
                }
            }
        }

        /// <summary>
        /// Gets an object that manages icon sets.
        /// </summary>
        public IIconSets IconSets
        {
            get
            {
                // Returns a new IconSets2 on every read, so two reads never return the same
                // instance.
                return new IconSets2();
            }
        }

        /// <summary>
        /// Gets or sets the name of default table style.
        /// </summary>
        public string DefaultTableStyle
        {
            get
            {
                // A null stored name reads as "None", so assigning null also reads back as "None".
                string defaultStyle = document.Events.sr.uh.vl;
                if (defaultStyle != null)
                    return defaultStyle;
                return "None";
            }
            set { document.Events.sr.uh.vl = value; }
        }

        /// <summary>
        /// Gets or sets a <see cref="System.Globalization.CultureInfo"/> object that represents the culture used for
        /// parsing/displaying strings and evaluating calculation expressions.
        /// </summary>
        public System.Globalization.CultureInfo Culture
        {
            get { return culture; }
            set
            {
                // Equality uses object.Equals, so a different CultureInfo instance for the same
                // culture counts as unchanged. Null always counts as a change, even when
                // CurrentCulture ends up being the same culture.
                bool changed = false;
                if (!object.Equals(culture, value))
                {
                    changed = true;
                }
                culture = value ?? System.Globalization.CultureInfo.CurrentCulture;

                // The document's FormatContext is rebuilt on every assignment. The theme update
                // through aqc and the IsBuiltIn refresh happen only when the value changed.
                document.Culture = FormatContext.FromCulture(culture);
                if (changed)
                {
                    document.Events.WorkbookTheme.aqc(document.Culture);
                    ((Theme)Theme).IsBuiltIn = document.Events.WorkbookTheme.vh.p;
                }
            }
        }

        /// <summary>
        /// Controls whether the calculation is enabled in a workbook.
        /// </summary>
        public bool EnableCalculation
        {
            get { return enableCalculation; }
            set
            {
                // The field keeps the value across document swaps, and ApplySettings writes it
                // into each new document.
                enableCalculation = value;
                document.EnableCalculation = value;
            }
        }

        /// <summary>
        /// Prints the workbook.
        /// </summary>
        /// <param name="options">The options for printing.</param>
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        public void PrintOut(PrintOutOptions options = null)
        {
            // The context comes from AppContext.c.l(). Its Handle is cast to PrintOutWriterBase
            // and disposed after printing, and its Target is cast to PdfExporterBase for the
            // writer. Null options become PrintOutOptions.Default.
            IContextData context = AppContext.c.l();
            using (var writer = (PrintOutWriterBase)context.Handle)
            {
                writer.ae(this, (PdfExporterBase)context.Target, GetPrintOptions(options), default(System.Nullable<int>));
            }
        }
        private static PrintOutOptions GetPrintOptions(PrintOutOptions opts)
        {
            if (opts == null)
                opts = PrintOutOptions.Default;
            return opts;
        }

        /// <summary>
        /// Adds a <see cref="CustomFunction"/> item.<br />
        /// The value of <see cref="CustomFunction.Name"/> when executed in a formula is not case-sensitive.
        /// </summary>
        /// <param name="func">Custom function</param>
        /// <param name="canOverride">Whether to override the existing item</param>
        /// <exception cref="System.ArgumentException">The item with <see cref="CustomFunction.Name"/> already exists.</exception>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void AddCustomFunction(CustomFunction func, bool canOverride = false)
        {
            // Registers into the process-wide FunctionRegistry, so a function added here is
            // visible to every workbook. Static Synchronized locks on the Workbook type, which
            // serializes concurrent registrations.
            System.Collections.Generic.IList<IFunctionInvoker> customProcedures;
            // The key is the upper-invariant form of the name, so "myFunc" and "MyFunc" both
            // register as "MYFUNC". Lookups in formulas are therefore case-insensitive.
            string lowerFuncName = func.functionName.ToUpperInvariant();
            // With canOverride, every invoker registered under the name is removed first. Without
            // it, an existing name throws ArgumentException and nothing changes.
            if (canOverride)
            {
                System.Collections.Generic.IList<IFunctionInvoker> customFunction;
                Functions.FunctionRegistry.FunctionsByName.TryRemove(lowerFuncName, out customFunction);
            }
            else
            {
                if (Functions.FunctionRegistry.FunctionsByName.ContainsKey(lowerFuncName)) throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionFormulaNameExists);
            }
            // After an override the key is gone, so a new list is created. The name is added to
            // VolatileNames only when func.IsVolatile is true at that moment.
            if(!Functions.FunctionRegistry.FunctionsByName.TryGetValue(lowerFuncName, out customProcedures))
            {
                customProcedures = new System.Collections.Generic.List<IFunctionInvoker>();
                Functions.FunctionRegistry.FunctionsByName.GetOrAdd(lowerFuncName, customProcedures);
                if (func.IsVolatile)
                {
                    Functions.FunctionRegistry.VolatileNames.Add(lowerFuncName);
                }
            }
            customProcedures.Add(func);
        }

        /// <summary>
        /// Gets the <see cref="IPivotCaches"/> that represents pivot table caches in a workbook.
        /// </summary>
        public IPivotCaches PivotCaches
        {
            get
            {
                // Created on first read with document.Styles, and cleared by ResetCaches on
                // document swaps.
                if (pivotCaches == null)
                {
                    pivotCaches = new PivotCacheCollection(this, document.Styles);
                }
                return pivotCaches;
            }
        }
        /// <summary>
        /// Gets the <see cref="ISlicerCaches"/> that represents slicer caches in a workbook.
        /// </summary>
        public ISlicerCaches SlicerCaches
        {
            get
            {
                // Created on first read with document.Charts, and cleared by ResetCaches.
                if (slicerCaches == null)
                {
                    slicerCaches = new SlicerCacheCollection(this, document.Charts);
                }
                return slicerCaches;
            }
        }

        internal double GetModelWidth(RenderTarget target)
        {
            return document.MeasureWidth(target);
        }

        internal ColorValue GetModelStyle(ThemeColor2 color)
        {
            return document.Events.GetColorValue(color);
        }

        internal WorksheetImpl AddSheetInternal(int index, bool hidden = false)
        {
            // Returns null without adding a sheet when Model.IsSigned is true. Callers receive no
            // WorksheetImpl in that case.
            if (Model.IsSigned)
            {
                return null;
            }
            // Captured before the sheet is added, because adding may make the new sheet the
            // document's active sheet.
            bool noActiveSheet = Model.ActiveSheet == null;
            IWorksheet2 sheet = Model.GetSheet(index, true, hidden);
            if (hidden)
            {
                // A hidden sheet gets IsSelected set right after creation.
                sheet.IsSelected = true;
            }
            WorksheetImpl worksheet = new WorksheetImpl(sheet);
            // When the workbook had no active sheet before, whatever ActiveSheet now returns gets
            // the activate events.
            if (noActiveSheet)
            {
                ActivateSheetInternal(ActiveSheet as WorksheetImpl);
            }
            // Changed is raised here and again from OnNewSheet, so one added sheet produces two
            // Changed notifications.
            RaiseChanged();
            OnNewSheet(new SheetEventArgs(worksheet));
            return worksheet;
        }

        internal void RemoveSheetAt(int index)
        {
            // Out-of-range indexes are ignored without an error or any event.
            if (index >= 0 && index < Model.Worksheets.Count)
            {
                // The name is read before RemoveSheet shifts later sheets down, then removed from
                // the selection set so the selection does not keep a deleted sheet.
                string name = Model.Worksheets[index].Name;
                Model.UniqueNames.Remove(name);
                Model.RemoveSheet(index);
                RaiseChanged();
            }
        }

        /// <summary>
        /// Gets the fonts used in the workbook.
        /// </summary>
        public System.Collections.Generic.IEnumerable<FontInfo> GetUsedFonts()
        {
            return Model.GetUsedFonts();
        }

        /// <summary>
        /// Calculates all formulas in the workbook.
        /// </summary>
        public void Calculate()
        {
            // Does nothing for a detached document or when CellMap.el is false. When CellMap.ee is
            // also set, the document state is cleared before SetReadOnly(true). Otherwise only
            // SetReadOnly(true) is called.
            if (document != null && document.CellMap.el)
            {
                if (document.CellMap.ee)
                {
                    document.ClearState();
                    document.SetReadOnly(true);
                    return;
                }
                document.SetReadOnly(true);
            }
        }

        /// <summary>
        /// Clears the state and calls SetReadOnly(false), the opposite flag from Calculate.
        /// </summary>
        internal void RecalculateDirty()
        {
            if (document != null)
            {
                document.ClearState();
                document.SetReadOnly(false);
            }
        }

        /// <summary>
        /// Marks all formulas in the workbook as dirty.
        /// </summary>
        public void Dirty()
        {
            // Only clears the document state. LinkSourceWorkbook calls this after pointing a link
            // at a new source.
            if (document != null)
            {
                document.ClearState();
            }
        }

        /// <summary>
        /// Sets the field directly instead of going through the Model setter, so no deactivate
        /// event fires, no back-references are cleared, and no replacement document is created.
        /// Changed is then raised.
        /// </summary>
        internal void DetachModel()
        {
            document = null;
            RaiseChanged();
        }

        /// <summary>
        /// Gets the names of the linked source workbooks.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> GetExcelLinkSources()
        {
            // Because this is an iterator, SyncExternalReferences runs only when enumeration
            // starts. ExternalReferences.Count is read again on every step.
            SpreadsheetDocument spreadsheet = (SpreadsheetDocument)Model;
            spreadsheet.SyncExternalReferences();
            for (int i = 0; i < spreadsheet.ExternalReferences.Count; i++)
            {
                yield return spreadsheet.GetSheetRef(i, false, null);
            }
        }

        /// <summary>
        /// Updates all links to source workbooks.
        /// </summary>
        public void UpdateExcelLinks()
        {
            // Each source is opened from its name through UpdateExcelLink(string), one file at a
            // time, in link order.
            foreach (string source in GetExcelLinkSources())
            {
                UpdateExcelLink(source);
            }
        }

        /// <summary>
        /// Updates the link to a source workbook by opening it.
        /// </summary>
        /// <param name="name">The name of the source workbook.</param>
        public void UpdateExcelLink(string name)
        {
            // The source is opened into a Workbook built with the internal constructor, so the
            // parameterless constructor's IsSigned check does not run. Open(string) picks the
            // format from the extension.
            Workbook sourceWorkbook = new Workbook(calcEngineProvider);
            sourceWorkbook.Open(name);
            UpdateExcelLink(name, (IWorkbook)sourceWorkbook);
        }

        /// <summary>
        /// Updates the link to a source workbook.
        /// </summary>
        /// <param name="name">The name of the source workbook.</param>
        /// <param name="sourceWorkbook">The source workbook.</param>
        public void UpdateExcelLink(string name, IWorkbook sourceWorkbook)
        {
            SpreadsheetDocument spreadsheet = (SpreadsheetDocument)Model;
            // Only the first external reference whose GetSheetRef text equals name exactly is
            // linked. No match leaves everything unchanged and raises nothing.
            for (int i = 0; i < spreadsheet.ExternalReferences.Count; i++)
            {
                if (spreadsheet.GetSheetRef(i, false, null) == name)
                {
                    LinkSourceWorkbook(i, sourceWorkbook);
                    return;
                }
            }
        }

        /// <summary>
        /// The external reference now points at the source workbook's own document object. Dirty
        /// then marks formulas so they are recalculated against it. sourceWorkbook must be a
        /// Workbook, because the cast fails for other IWorkbook implementations.
        /// </summary>
        private void LinkSourceWorkbook(int index, IWorkbook sourceWorkbook)
        {
            ((SpreadsheetDocument)Model).ExternalReferences[index].Workbook = ((Workbook)sourceWorkbook).Model as SpreadsheetDocument;
            Dirty();
        }

        /// <summary>
        /// Gets the styles of the workbook.
        /// </summary>
        public IStyleCollection Styles
        {
            get
            {
                if (styles == null)
                {
                    // Created on first read and cleared by ResetCaches.
                    styles = new WorkbookStyles(this);
                }
                return styles;
            }
        }

        /// <summary>
        /// Gets the table styles of the workbook.
        /// </summary>
        public ITableStyleCollection TableStyles
        {
            get
            {
                if (tableStyles == null)
                {
                    // Created over document.Events.sr.uh, the same object DefaultTableStyle reads
                    // and writes.
                    tableStyles = new TableStyleCollection(this, document.Events.sr.uh);
                }
                return tableStyles;
            }
        }

        internal void SetModelName(string name)
        {
            Model.RemoveName(name);
        }

        /// <summary>
        /// Gets the defined names of the workbook.
        /// </summary>
        public INames Names
        {
            get
            {
                if (names == null)
                {
                    // Built over document.CellMap.Names. ProcessTemplateInternal reads the
                    // TemplateOptions entries from that same list.
                    names = new DefinedNames(document.CellMap.Names, document.CellMap);
                }
                return names;
            }
        }

        /// <summary>
        /// Gets or sets the author of the workbook.
        /// </summary>
        public string Author
        {
            // Stored in the document's Location property.
            get { return document.Location; }
            set { document.Location = value; }
        }

        /// <summary>
        /// Indicates whether a stream holds an encrypted file.
        /// </summary>
        /// <param name="fileStream">The file stream.</param>
        public bool IsEncryptedFile(System.IO.Stream fileStream)
        {
            // Reads eight bytes and seeks back to offset 0, not to the original position, so the
            // stream must be seekable and is left at its start. A stream shorter than eight bytes
            // makes ReadUInt64 throw EndOfStreamException.
            System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStream);
            ulong signature = reader.ReadUInt64();
            // The reader is not disposed, because BinaryReader.Dispose closes its base stream by
            // default and the caller's stream would then be closed.
            reader.BaseStream.Seek(0L, System.IO.SeekOrigin.Begin);
            return signature == vbaSignature;
        }

        /// <summary>
        /// Indicates whether a file is encrypted.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public bool IsEncryptedFile(string fileName)
        {
            // Same read-only, shared-access open as the import helpers, closed after the check.
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                return IsEncryptedFile((System.IO.Stream)stream);
            }
        }

        /// <summary>
        /// Opens a workbook file.
        /// </summary>
        [System.Obsolete("Use Open(string, OpenOptionsBase) instead.")]
        public void Open(string fileName, string password = null, OpenOptions openOptions = null)
        {
            // Name and Path are taken from fileName as given, so a relative name produces a
            // relative Path. Open(string, OpenFileFormat) uses the full path instead.
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                Open((System.IO.Stream)stream, password, openOptions);
                Name = System.IO.Path.GetFileName(fileName);
                Path = System.IO.Path.GetDirectoryName(fileName);
            }
        }

        /// <summary>
        /// Opens a workbook file, choosing the format by its extension.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public void Open(string fileName)
        {
            // Null or empty throws ArgumentNullException before the extension is examined.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new System.ArgumentNullException("fileName");
            }
            OpenFileFormat format;
            // Example: "data.CSV" opens as Csv, "book.ssjson" goes to the JSON reader without
            // options, "t.xltx" opens as Xltx, and "a.xls" throws ArgumentException with the file
            // name appended. Only xlsx, xlsm, csv and xltx reach Open(fileName, format), which
            // sets Name and Path. The JSON and sjs routes do not.
            string extension = System.IO.Path.GetExtension(fileName);
            if (string.Equals(extension, ExtensionNames.xlsxExtension, System.StringComparison.OrdinalIgnoreCase))
            {
                format = OpenFileFormat.Xlsx;
            }
            else if (string.Equals(extension, ExtensionNames.xlsmExtension, System.StringComparison.OrdinalIgnoreCase))
            {
                format = OpenFileFormat.Xlsm;
            }
            else if (string.Equals(extension, ExtensionNames.csvExtension, System.StringComparison.OrdinalIgnoreCase))
            {
                format = OpenFileFormat.Csv;
            }
            else
            {
                if (string.Equals(extension, ExtensionNames.jsonExtension, System.StringComparison.OrdinalIgnoreCase) || string.Equals(extension, ExtensionNames.ssjsonExtension, System.StringComparison.OrdinalIgnoreCase))
                {
                    OpenJsonFile(fileName, null);
                    return;
                }
                if (string.Equals(extension, ExtensionNames.xlstxExtension, System.StringComparison.OrdinalIgnoreCase))
                {
                    format = OpenFileFormat.Xltx;
                }
                else
                {
                    if (string.Equals(extension, ExtensionNames.sjsExtension, System.StringComparison.OrdinalIgnoreCase))
                    {
                        OpenSjsFile(fileName, new SjsOpenOptions());
                        return;
                    }
                    throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionOpenNotSupportedFormat + fileName);
                }
            }
            Open(fileName, format);
        }

        /// <summary>
        /// Opens a JSON workbook file.
        /// </summary>
        public System.Collections.Generic.IList<JsonError> Open(string fileName, DeserializationOptions deserializationOptions)
        {
            // Unlike the extension-based overload, this one always reads JSON, whatever the
            // extension.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new System.ArgumentNullException("fileName");
            }
            return OpenJsonFile(fileName, deserializationOptions);
        }

        /// <summary>
        /// FromJson replaces the document from the file contents, and Opened is raised afterwards.
        /// </summary>
        private System.Collections.Generic.IList<JsonError> OpenJsonFile(string fileName, DeserializationOptions deserializationOptions)
        {
            System.Collections.Generic.IList<JsonError> errors;
            using (System.IO.FileStream stream = System.IO.File.OpenRead(fileName))
            {
                errors = FromJson((System.IO.Stream)stream, deserializationOptions);
            }
            OnOpened();
            return errors;
        }

        /// <summary>
        /// Saves the workbook to a file.
        /// </summary>
        [System.Obsolete("Use Save(string, SaveOptionsBase) instead.")]
        public void Save(string fileName, string password = null, SaveOptions saveOptions = null)
        {
            // Writes xlsx whatever the extension is, after VisibilityConverter.CanWritePath
            // approves the path.
            if (!VisibilityConverter.CanWritePath(fileName))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgument + fileName);
            }
            using (System.IO.FileStream stream = System.IO.File.Create(fileName))
            {
                // Null saveOptions means default FormatOptions2.
                FormatOptions2 settings = saveOptions == null ? new FormatOptions2() : saveOptions.Settings;
                SaveXlsx(stream, password, settings, SaveFileFormat.Xlsx);
            }
        }

        /// <summary>
        /// Saves the workbook to a file, choosing the format by its extension.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public void Save(string fileName)
        {
            if (!VisibilityConverter.CanWritePath(fileName))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgument + fileName);
            }
            // Example: "out.PDF" saves as Pdf and "report.html" as Html. "noext", "name." and
            // ".hidden" all stay Xlsx, because the dot must be neither first nor last. The search
            // covers the whole path, so "dir.v1/book" sees extension "v1/book" and also stays
            // Xlsx.
            int dotIndex = fileName.LastIndexOf('.');
            SaveFileFormat format = SaveFileFormat.Xlsx;
            if (dotIndex > 0 && dotIndex < fileName.Length - 1)
            {
                string extension = fileName.Substring(fileName.LastIndexOf('.') + 1).ToLowerInvariant();
                if (extension == "xlsm")
                {
                    format = SaveFileFormat.Xlsm;
                }
                else if (extension == "csv")
                {
                    format = SaveFileFormat.Csv;
                }
                else if (extension == "pdf")
                {
                    format = SaveFileFormat.Pdf;
                }
                else if (extension == "html")
                {
                    format = SaveFileFormat.Html;
                }
                else if (extension == "xltx")
                {
                    format = SaveFileFormat.Xltx;
                }
                else if (extension == "sjs")
                {
                    format = SaveFileFormat.Sjs;
                }
            }
            Save(fileName, format);
        }

        /// <summary>
        /// Opens a workbook stream.
        /// </summary>
        [System.Obsolete("Use Open(Stream, OpenOptionsBase) instead.")]
        public void Open(System.IO.Stream fileStream, string password = null, OpenOptions openOptions = null)
        {
            // Maps the older arguments onto XlsxOpenOptions. Only a non-null password and the two
            // flags of openOptions are copied.
            XlsxOpenOptions xlsxOptions = new XlsxOpenOptions();
            if (password != null)
            {
                xlsxOptions.Password = password;
            }
            if (openOptions != null)
            {
                xlsxOptions.ImportFlags = openOptions.ImportFlags;
                xlsxOptions.DoNotRecalculateAfterOpened = openOptions.DoNotRecalculateAfterOpened;
            }
            OpenXlsx(fileStream, xlsxOptions);
        }

        /// <summary>
        /// Loads an xlsx-family package into a new document and installs it as Model. Encrypted
        /// input is extracted with options.Password first. The old document's Printing is carried
        /// over, and Opened and Changed are raised at the end.
        /// </summary>
        private void OpenXlsx(System.IO.Stream stream, XlsxOpenOptions options)
        {
            // Open(Stream, OpenOptionsBase) passes options through an as cast, so a mismatched
            // options type arrives here as null and defaults are used.
            if (options == null)
            {
                options = new XlsxOpenOptions();
            }
            // When Model.IsEncrypted is true, opening always throws InvalidOperationException.
            // RecordCount picks the message: zero, negative or positive.
            if (Model.IsEncrypted)
            {
                if (Model.RecordCount == 0)
                    throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseOpenNoLicense));
                if (Model.RecordCount < 0)
                    throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseOpenEvaluationLicense));
                throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseOpenProductLicense));
            }
            // Non-seekable input is copied whole into a MemoryStream first, because the signature
            // check and the DigitalSignatureOnly branch both reposition the stream.
            stream = EnsureSeekable(stream);
            long position = stream.Position;
            // Only the first four of the eight bytes returned by StreamBytes.Read are compared.
            // Any other value means the stream is extracted with the password, and a failure
            // throws the invalid-password ArgumentException.
            if (System.BitConverter.ToUInt32(StreamBytes.Read(stream, 8), 0) != zipSignature)
            {
                System.IO.Stream decrypted;
                if (ViewCache.TryExtractToStream(stream, out decrypted, options.Password))
                {
                    stream = decrypted;
                }
                else
                {
                    throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionEncryptInvalidPassword);
                }
            }
            IWorkbookDocument newDocument = CreateDocument();
            newDocument.Printing = Model.Printing;
            // With DigitalSignatureOnly, the raw package is also loaded into the document from the
            // saved position. The position is then restored for the main read.
            if (options.DigitalSignatureOnly)
            {
                stream.Position = position;
                newDocument.Load(stream);
                stream.Position = position;
            }
            // IsReadOnly is true only while WriteWorkbook parses. Its last argument is true only
            // when options.FileFormat is Xlsm.
            newDocument.IsReadOnly = true;
            WorkbookPartWriter.WriteWorkbook(newDocument as SpreadsheetDocument, stream, options.Settings, options.FileFormat == OpenFileFormat.Xlsm);
            newDocument.IsReadOnly = false;
            // Automatic calculation is left off after an xlsx load, while OpenSjs turns it on.
            newDocument.SetAutoCalc(false);
            foreach (IWorksheet2 sheet in newDocument.Worksheets)
            {
                // Every sheet gets its WorksheetImpl in Tag2 before the swap, so ActiveSheet and
                // the activation events in the Model setter find existing wrappers.
                sheet.Tag2 = new WorksheetImpl(sheet);
            }
            // Theme access is reloaded before the swap. The setter's ResetCaches then drops the
            // cached themeAccess, so the next ThemeAccess read builds a new one.
            ThemeAccess.Reload();
            Model = newDocument;
            // AfterLoad needs the new document installed, since it validates Model and walks the
            // new sheets' controls.
            AfterLoad();
            OnOpenedAndChanged();
        }

        /// <summary>
        /// Copies from the current position to the end, so the bytes before that position are not
        /// part of the copy. The copy is rewound to 0, and the original stream is left at its end.
        /// </summary>
        private System.IO.Stream EnsureSeekable(System.IO.Stream stream)
        {
            if (stream.CanSeek)
            {
                return stream;
            }
            System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Position = 0L;
            return memoryStream;
        }

        /// <summary>
        /// Opens a workbook file in the given format.
        /// </summary>
        public void Open(string fileName, OpenFileFormat fileFormat)
        {
            // The path must pass VisibilityConverter.CanWritePath before it is opened.
            if (!VisibilityConverter.CanWritePath(fileName))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgument + fileName);
            }
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                Open((System.IO.Stream)stream, fileFormat);
                // Name and Path come from Path.GetFullPath, so a relative file name yields an
                // absolute Path.
                string fullPath = System.IO.Path.GetFullPath(fileName);
                Name = System.IO.Path.GetFileName(fullPath);
                Path = System.IO.Path.GetDirectoryName(fullPath);
            }
        }

        /// <summary>
        /// Opens a workbook stream in the given format.
        /// </summary>
        public void Open(System.IO.Stream fileStream, OpenFileFormat fileFormat)
        {
            // Xlsx, Xlsm and Xltx all use OpenXlsx and differ only in the options type. Csv and
            // Sjs have their own readers. Any other value throws ArgumentException.
            if (fileFormat == OpenFileFormat.Xlsx)
            {
                OpenXlsx(fileStream, new XlsxOpenOptions());
                return;
            }
            if (fileFormat == OpenFileFormat.Xlsm)
            {
                OpenXlsx(fileStream, new XlsmOpenOptions());
                return;
            }
            if (fileFormat == OpenFileFormat.Xltx)
            {
                OpenXlsx(fileStream, new XltxOpenOptions());
                return;
            }
            if (fileFormat == OpenFileFormat.Csv)
            {
                OpenCsv(fileStream, null);
                return;
            }
            if (fileFormat == OpenFileFormat.Sjs)
            {
                OpenSjs(fileStream, new SjsOpenOptions(), false);
                return;
            }
            throw new System.ArgumentException("Invalid file format.", "fileFormat");
        }

        /// <summary>
        /// Opens a workbook stream, detecting the format from its header.
        /// </summary>
        public void Open(System.IO.Stream fileStream)
        {
            // A seekable stream is sniffed. Four bytes matching IsZipHeader or
            // IsCompoundFileHeader select Xlsm, and anything else, including fewer than four
            // bytes, opens as CSV. A non-seekable stream is always opened as Xlsm.
            if (fileStream.CanSeek)
            {
                OpenFileFormat format = OpenFileFormat.Csv;
                byte[] header = new byte[4];
                int read = fileStream.Read(header, 0, 4);
                if (read == 4)
                {
                    if (IsZipHeader(header) || IsCompoundFileHeader(header))
                    {
                        format = OpenFileFormat.Xlsm;
                    }
                }
                // The stream moves back by the number of bytes actually read, so the reader starts
                // where the caller left it.
                fileStream.Seek(-read, System.IO.SeekOrigin.Current);
                Open(fileStream, format);
                return;
            }
            Open(fileStream, OpenFileFormat.Xlsm);
        }

        private static bool IsCompoundFileHeader(byte[] header)
        {
            // Compares the first four bytes with a fixed pattern. header must hold at least four
            // bytes, which the caller guarantees by checking read == 4.
            return header[0] == 208 && header[1] == 207 && header[2] == 17 && header[3] == 224;
        }

        private static bool IsZipHeader(byte[] header)
        {
            // Same shape of check as IsCompoundFileHeader, with a different four-byte pattern.
            return header[0] == 80 && header[1] == 75 && header[2] == 3 && header[3] == 4;
        }

        /// <summary>
        /// Opens a workbook file with the given options.
        /// </summary>
        public void Open(string fileName, OpenOptionsBase options)
        {
            // Same path check as the other file overloads. Name and Path are taken from fileName
            // as given, not made absolute.
            if (!VisibilityConverter.CanWritePath(fileName))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgument + fileName);
            }
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                Open((System.IO.Stream)stream, options);
                Name = System.IO.Path.GetFileName(fileName);
                Path = System.IO.Path.GetDirectoryName(fileName);
            }
        }

        /// <summary>
        /// Opens a workbook stream with the given options.
        /// </summary>
        public void Open(System.IO.Stream fileStream, OpenOptionsBase options)
        {
            // Options are cast with as, so an options object of another type arrives as null and
            // defaults apply. A FileFormat outside these five returns without opening anything or
            // throwing.
            if (options.FileFormat == OpenFileFormat.Xlsx || options.FileFormat == OpenFileFormat.Xlsm || options.FileFormat == OpenFileFormat.Xltx)
            {
                OpenXlsx(fileStream, options as XlsxOpenOptions);
                return;
            }
            if (options.FileFormat == OpenFileFormat.Csv)
            {
                OpenCsv(fileStream, options as CsvOpenOptions);
                return;
            }
            if (options.FileFormat == OpenFileFormat.Sjs)
            {
                OpenSjs(fileStream, options as SjsOpenOptions, false);
            }
        }

        private void OpenCsv(System.IO.Stream stream, CsvOpenOptions options = null)
        {
            // Null options become a default CsvOpenOptions.
            if (options == null)
            {
                options = new CsvOpenOptions();
            }
            // The document is replaced before parsing: it gets one sheet via GetSheet(-1, true,
            // false), and the CSV is read into it through the active-sheet wrapper. This path does
            // not toggle IsReadOnly and raises no Opened or Changed event.
            IWorkbookDocument newDocument = CreateDocument();
            newDocument.Printing = Model.Printing;
            Model = newDocument;
            Model.GetSheet(-1, true, false);
            ((WorksheetImpl)ActiveSheet).FromCsvStream(stream, options);
        }

        private void SaveCsv(System.IO.Stream stream, CsvSaveOptions options = null)
        {
            if (options == null)
            {
                // Only the active sheet is written, through its own Save with the CSV options.
                options = new CsvSaveOptions();
            }
            ActiveSheet.Save(stream, (SaveOptionsBase)options);
        }

        /// <summary>
        /// Saves the workbook to a stream.
        /// </summary>
        [System.Obsolete("Use Save(Stream, SaveOptionsBase) instead.")]
        public void Save(System.IO.Stream fileStream, string password = null, SaveOptions saveOptions = null)
        {
            // Null saveOptions means default FormatOptions2, and the format is always xlsx.
            FormatOptions2 settings = saveOptions == null ? new FormatOptions2() : saveOptions.Settings;
            SaveXlsx(fileStream, password, settings, SaveFileFormat.Xlsx);
        }

        /// <summary>
        /// Saves the workbook to a stream.
        /// </summary>
        public void Save(System.IO.Stream fileStream)
        {
            // Xlsm when Model.IsFinalized is true, otherwise Xlsx, with no password and default
            // settings.
            SaveXlsx(fileStream, null, null, Model.IsFinalized ? SaveFileFormat.Xlsm : SaveFileFormat.Xlsx);
        }

        /// <summary>
        /// Returns without writing when the document is detached. An open document's stored package
        /// is reused. Otherwise the model is recalculated if needed, references synced, compacted
        /// and prepared, then written by XlsxPackageWriter, optionally signed and encrypted.
        /// BeforeSave and AfterSave are raised around that main path.
        /// </summary>
        private void SaveXlsx(System.IO.Stream stream, string password, FormatOptions2 settings, SaveFileFormat format)
        {
            if (document == null)
            {
                return;
            }
            // When document.IsOpen, the stored package from GetSignedStream is encrypted into
            // stream, or copied from position 0 when there is no password. No BeforeSave or
            // AfterSave is raised on this path.
            if (document.IsOpen)
            {
                using (System.IO.Stream signedStream = GetSignedStream())
                {
                    if (!TryEncrypt(signedStream, password, stream))
                    {
                        signedStream.Position = 0L;
                        signedStream.CopyTo(stream);
                    }
                }
                return;
            }
            if (settings == null)
            {
                settings = new FormatOptions2();
            }
            // needsCalculation becomes true when any sheet's BoolCells.e.Model.l is false.
            // Example: three sheets where only the second has l false give true. Calculate then
            // runs, as it also does when settings.ReadOnly is set.
            bool needsCalculation = false;
            foreach (IWorksheet2 sheet in Model.Worksheets)
            {
                needsCalculation |= !(sheet as Worksheet2).BoolCells.e.Model.l;
            }
            if (settings.ReadOnly | needsCalculation)
            {
                Calculate();
            }
            GrapeCity.Documents.Excel.Cryptography.SignatureManager signatureManager = ((SpreadsheetDocument)document).SignatureManager;
            System.IO.Stream output = null;
            // With pending signatures, the caller's stream is kept in output and the package is
            // built in a MemoryStream, so SignPackage works on a seekable copy before the bytes
            // are copied out.
            bool sign = signatureManager.PendingSigned.Count > 0;
            if (sign)
            {
                output = stream;
                stream = new System.IO.MemoryStream();
            }
            // With HasMacros and IsShared, a new document with only the clipboard copied and auto
            // refresh on is written to the current stream. The method then returns before syncing,
            // signing, encrypting or raising events.
            if (Model.HasMacros && Model.IsShared)
            {
                IWorkbookDocument copy = CreateDocument();
                copy.Clipboard = Model.Clipboard;
                copy.SetAutoRefresh(true);
                XlsxPackageWriter.Save(copy as SpreadsheetDocument, stream, false, settings, format);
                return;
            }
            ((SpreadsheetDocument)Model).SyncExternalReferences();
            // target remembers where the final bytes belong: the caller's stream, or the signing
            // MemoryStream when signatures are pending.
            System.IO.Stream target = stream;
            // Compact, PrepareForSave (full recalculation and linked-cell refresh) and BeforeSave
            // all run before the write, so handlers see the model in its saved state.
            document.Compact();
            PrepareForSave();
            OnBeforeSave();
            // With a password, the plain package is written to a second MemoryStream, and
            // TryEncrypt later writes the encrypted form into target.
            if (password != null)
            {
                stream = new System.IO.MemoryStream();
            }
            XlsxPackageWriter.Save(Model as SpreadsheetDocument, stream, Model.HasMacros, settings, format);
            // Signing works on the unencrypted package, before TryEncrypt runs.
            if (sign)
            {
                stream.Position = 0L;
                ((SpreadsheetDocument)document).SignatureManager.SignPackage(stream);
            }
            // Trace with signing and a password: the plain package goes to the second
            // MemoryStream, is signed, and is encrypted into the signing MemoryStream, which is
            // then copied to output. Without a password, stream and target are the same and
            // TryEncrypt does nothing.
            TryEncrypt(stream, password, target);
            if (sign)
            {
                // The signing MemoryStream is rewound before copying, because writing left it at
                // its end.
                target.Position = 0L;
                target.CopyTo(output);
            }
            OnAfterSave();
        }

        /// <summary>
        /// Starts from document.OpenStream(). Pending removals are stripped and pending signatures
        /// applied. If either step changed the package, the document reloads from it so model and
        /// stream agree. The caller owns and disposes the returned stream.
        /// </summary>
        private System.IO.Stream GetSignedStream()
        {
            GrapeCity.Documents.Excel.Cryptography.SignatureManager signatureManager = ((SpreadsheetDocument)document).SignatureManager;
            System.IO.Stream stream = document.OpenStream();
            bool changed = false;
            if (signatureManager.PendingRemoved.Count > 0)
            {
                signatureManager.RemoveDeletedParts(stream);
                changed = true;
            }
            if (signatureManager.PendingSigned.Count > 0)
            {
                signatureManager.SignPackage(stream);
                changed = true;
            }
            if (changed)
            {
                stream.Position = 0L;
                document.Load(stream);
            }
            return stream;
        }

        /// <summary>
        /// Returns false and writes nothing when password is null; an empty string still goes
        /// through. Otherwise source is rewound and passed to ViewCache.TryExtractToMemory with the
        /// password. On success, source is disposed and the result written to target. On failure,
        /// the encrypt-failure ArgumentException is thrown.
        /// </summary>
        private static bool TryEncrypt(System.IO.Stream source, string password, System.IO.Stream target)
        {
            if (password != null)
            {
                source.Seek(0L, System.IO.SeekOrigin.Begin);
                System.IO.MemoryStream encrypted;
                if (ViewCache.TryExtractToMemory(source, out encrypted, password))
                {
                    source.Dispose();
                    encrypted.WriteTo(target);
                    return true;
                }
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionEncryptFail);
            }
            return false;
        }

        /// <summary>
        /// Saves the workbook to a file in the given format.
        /// </summary>
        public void Save(string fileName, SaveFileFormat fileFormat)
        {
            if (!VisibilityConverter.CanWritePath(fileName))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgument + fileName);
            }
            // With iterative calculation enabled and CellMap.gw() true, SetReadOnly(true) is
            // called before saving in any format.
            if (Options.Formulas.EnableIterativeCalculation && Model.CellMap.gw())
            {
                Model.SetReadOnly(true);
            }
            // Html goes to SaveHtmlFile with default options, because that route also needs the
            // side folder. Other formats write to a newly created file through the stream
            // overload.
            if (fileFormat == SaveFileFormat.Html)
            {
                SaveHtmlFile(fileName, null);
                return;
            }
            using (System.IO.Stream stream = System.IO.File.Create(fileName))
            {
                Save(stream, fileFormat);
            }
        }

        /// <summary>
        /// Saves the workbook to a stream in the given format.
        /// </summary>
        public void Save(System.IO.Stream fileStream, SaveFileFormat fileFormat)
        {
            // Each format has its own writer. Html uses a default HtmlSaveOptions and Sjs a
            // default SjsSaveOptions. An unknown value throws ArgumentException whose message is
            // "saveFormat".
            if (fileFormat == SaveFileFormat.Xlsx || fileFormat == SaveFileFormat.Xlsm || fileFormat == SaveFileFormat.Xltx)
            {
                SaveXlsx(fileStream, null, null, fileFormat);
                return;
            }
            if (fileFormat == SaveFileFormat.Csv)
            {
                SaveCsv(fileStream, null);
                return;
            }
            if (fileFormat == SaveFileFormat.Pdf)
            {
                SavePdf(fileStream, null);
                return;
            }
            if (fileFormat == SaveFileFormat.Html)
            {
                SaveHtmlToStream(fileStream, new HtmlSaveOptions());
                return;
            }
            if (fileFormat == SaveFileFormat.Sjs)
            {
                SaveSjs(fileStream, new SjsSaveOptions());
                return;
            }
            throw new System.ArgumentException("saveFormat");
        }

        /// <summary>
        /// Saves the workbook to a file with the given options.
        /// </summary>
        public void Save(string fileName, SaveOptionsBase options)
        {
            if (!VisibilityConverter.CanWritePath(fileName))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgument + fileName);
            }
            // HTML is chosen by the .html extension, not by options.FileFormat. options is cast
            // with as, so non-HTML options arrive as null and SaveHtmlFile uses defaults.
            if (fileName.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith(".html", System.StringComparison.OrdinalIgnoreCase))
            {
                SaveHtmlFile(fileName, options as HtmlSaveOptions);
                return;
            }
            using (System.IO.Stream stream = System.IO.File.Create(fileName))
            {
                Save(stream, options);
            }
        }

        /// <summary>
        /// Saves the workbook to a stream with the given options.
        /// </summary>
        public void Save(System.IO.Stream fileStream, SaveOptionsBase options)
        {
            // For xlsx-family formats, options must be an XlsxSaveOptions or a derived type,
            // because Password and Settings are read from the cast result. The other formats take
            // null-tolerant casts, and an unknown format throws.
            SaveFileFormat format = options.FileFormat;
            if (format == SaveFileFormat.Xlsx || format == SaveFileFormat.Xlsm || format == SaveFileFormat.Xltx)
            {
                XlsxSaveOptions xlsxOptions = options as XlsxSaveOptions;
                SaveXlsx(fileStream, xlsxOptions.Password, xlsxOptions.Settings, format);
                return;
            }
            if (format == SaveFileFormat.Csv)
            {
                SaveCsv(fileStream, options as CsvSaveOptions);
                return;
            }
            if (format == SaveFileFormat.Pdf)
            {
                SavePdf(fileStream, options as PdfSaveOptions);
                return;
            }
            if (format == SaveFileFormat.Html)
            {
                SaveHtmlToStream(fileStream, options as HtmlSaveOptions);
                return;
            }
            if (format == SaveFileFormat.Sjs)
            {
                SaveSjs(fileStream, options as SjsSaveOptions);
                return;
            }
            throw new System.ArgumentException("Unsupported file format.", "options");
        }

        /// <summary>
        /// Converts the workbook into a JSON string.
        /// </summary>
        public string ToJson(SerializationOptions serializationOptions = null)
        {
            // The workbook is serialized into an in-memory writer and returned as a string.
            // Without serializationOptions, the serializer's default export options apply.
            JsonWriter2 writer = JsonWriterFactory.CreateStringWriter();
            WorkbookJsonSerializer serializer = new WorkbookJsonSerializer();
            if (serializationOptions != null)
            {
                serializer.ExportOptions = serializationOptions.InternalSettings;
            }
            serializer.WriteWorkbook(Model as SpreadsheetDocument, writer);
            return writer.ToString();
        }

        /// <summary>
        /// Converts the workbook into JSON and writes it to a stream.
        /// </summary>
        public void ToJson(System.IO.Stream stream, SerializationOptions serializationOptions = null)
        {
            // Same serializer and options handling as the string overload, but writing into the
            // caller's stream through CreateStreamWriter.
            JsonWriter2 writer = JsonWriterFactory.CreateStreamWriter(stream);
            WorkbookJsonSerializer serializer = new WorkbookJsonSerializer();
            if (serializationOptions != null)
            {
                serializer.ExportOptions = serializationOptions.InternalSettings;
            }
            serializer.WriteWorkbook(Model as SpreadsheetDocument, writer);
        }

        /// <summary>
        /// Loads the workbook from a JSON string.
        /// </summary>
        public System.Collections.Generic.IList<JsonError> FromJson(string json, DeserializationOptions deserializationOptions = null)
        {
            // Assigning null to Model makes the setter create an empty document, so Printing is
            // saved beforehand and restored onto it. The previous content is gone before parsing
            // starts.
            FlagHolder printing = Model.Printing;
            Model = null;
            Model.Printing = printing;
            System.Collections.Generic.List<JsonError> errors = new System.Collections.Generic.List<JsonError>();
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(json)))
            {
                WorkbookJsonSerializer serializer = new WorkbookJsonSerializer();
                if (deserializationOptions != null)
                {
                    serializer.ViewOptions = deserializationOptions.InternalSettings;
                }
                // IsReadOnly is true only while ReadWorkbook runs. Form controls are imported
                // after the flag is cleared, and problems from both steps end up in the returned
                // list.
                Model.IsReadOnly = true;
                serializer.ReadWorkbook(Model as SpreadsheetDocument, stream, errors);
                Model.IsReadOnly = false;
                ImportFormControls(errors);
            }
            return errors;
        }

        /// <summary>
        /// For each worksheet, shapes loaded from JSON that carry control data become form-control
        /// views. The leftover drawing anchors and shapes under the names collected for that sheet
        /// are then removed.
        /// </summary>
        private void ImportFormControls(System.Collections.Generic.List<JsonError> errors)
        {
            foreach (IWorksheet sheet in Worksheets)
            {
                System.Collections.Generic.HashSet<string> importedNames = new System.Collections.Generic.HashSet<string>();
                ImportSheetControls(errors, sheet, importedNames);
                RemoveImportedShapes(sheet, importedNames);
            }
        }

        /// <summary>
        /// Walks the anchors backwards so RemoveAt never shifts an item not yet visited. A
        /// top-level shape with u set is dropped and its name recorded. Inside a group, such items
        /// are dropped, and the group anchor goes too once it is left empty, recording the group
        /// name as well.
        /// </summary>
        private static void RemoveImportedShapes(IWorksheet sheet, System.Collections.Generic.HashSet<string> importedNames)
        {
            System.Collections.Generic.IList<GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor> anchors = ((Worksheet2)((WorksheetImpl)sheet).SheetDataAccess).Pictures.aet;
            for (int i = anchors.Count - 1; i >= 0; i--)
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor anchor = anchors[i];
                if (anchor.Shape != null && anchor.Shape.u != null)
                {
                    // The name path uses null-conditional access, so a shape without it adds null
                    // to the set. HashSet accepts that null.
                    string name = anchor.Shape.k?.c?.n;
                    importedNames.Add(name);
                    anchors.RemoveAt(i);
                }
                else if (anchor.GroupShape != null)
                {
                    System.Collections.Generic.List<GrapeCity.Documents.Excel.Drawing.OOModels.GroupNode> items = anchor.GroupShape.c;
                    bool removed = false;
                    for (int j = items.Count - 1; j >= 0; j--)
                    {
                        GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody body = items[j] as GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody;
                        if (body != null && body.u != null)
                        {
                            string name = body.k?.c?.n;
                            importedNames.Add(name);
                            items.RemoveAt(j);
                            removed = true;
                        }
                    }
                    if (removed && items.Count == 0)
                    {
                        string groupName = anchor.GroupShape.a?.c?.n;
                        importedNames.Add(groupName);
                        anchors.RemoveAt(i);
                    }
                }
            }
            // Then every shape or group item whose name was recorded is deleted, except those of
            // type FormControl. Again the loop runs backwards so deletions keep the remaining
            // indexes valid.
            GrapeCity.Documents.Excel.Drawing.IShapes shapes = sheet.Shapes;
            for (int i = shapes.Count - 1; i >= 0; i--)
            {
                GrapeCity.Documents.Excel.Drawing.IShape shape = shapes[i];
                if (importedNames.Contains(shape.Name) && shape.Type != GrapeCity.Documents.Excel.Drawing.ShapeType.FormControl)
                {
                    shape.Delete();
                }
                else if (shape.Type == GrapeCity.Documents.Excel.Drawing.ShapeType.Group)
                {
                    for (int j = shape.GroupItems.Count - 1; j >= 0; j--)
                    {
                        GrapeCity.Documents.Excel.Drawing.IShape item = shape.GroupItems[j];
                        if (importedNames.Contains(item.Name) && item.Type != GrapeCity.Documents.Excel.Drawing.ShapeType.FormControl)
                        {
                            item.Delete();
                        }
                    }
                }
            }
        }

        private static void ImportSheetControls(System.Collections.Generic.List<JsonError> errors, IWorksheet sheet, System.Collections.Generic.HashSet<string> importedNames)
        {
            // For each anchor whose shape carries u data, ControlViewFactory is asked for a
            // control view on the sheet's drawing host. A success records the shape name in
            // importedNames.
            System.Collections.Generic.IList<GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor> anchors = ((Worksheet2)((WorksheetImpl)sheet).SheetDataAccess).Pictures.aet;
            GrapeCity.Documents.Excel.Forms.ControlCollection controls = (GrapeCity.Documents.Excel.Forms.ControlCollection)sheet.Controls;
            GrapeCity.Documents.Excel.Drawing.IDrawingHost host = (GrapeCity.Documents.Excel.Drawing.IDrawingHost)((WorksheetImpl)sheet).SheetDataAccess;
            GrapeCity.Documents.Excel.Drawing.ControlViewFactory factory = new GrapeCity.Documents.Excel.Drawing.ControlViewFactory();
            // The count is read once. A shape that stands for a form control becomes the control's
            // view in place (its anchor stays), so indexes stay valid.
            for (int count = anchors.Count, i = 0; i < count; i++)
            {
                GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor anchor = anchors[i];
                GrapeCity.Documents.Excel.Drawing.OOModels.ShapeBody control = anchor?.Shape;
                if (control != null && control.u != null)
                {
                    string name = control.k?.c?.n;
                    string type = control.u.e?.t;
                    if (factory.CreateControlView(host, control) != null)
                    {
                        importedNames.Add(name);
                    }
                    else
                    {
                        // A control of a kind the importer does not make is reported, and its shape goes.
                        errors.Add(new InvalidJsonError("Control type '" + type + "' is of an unsupported type."));
                    }
                }
            }
            // After all views exist, group boxes are registered with the layout manager. Option
            // buttons are assigned to groups only after that loop completes.
            foreach (GrapeCity.Documents.Excel.Forms.GroupBoxControl groupBox in System.Linq.Enumerable.OfType<GrapeCity.Documents.Excel.Forms.GroupBoxControl>(controls))
            {
                controls.LayoutManager.AddGroupBox(groupBox, true);
            }
            foreach (GrapeCity.Documents.Excel.Forms.OptionButtonControl optionButton in System.Linq.Enumerable.OfType<GrapeCity.Documents.Excel.Forms.OptionButtonControl>(controls))
            {
                controls.LayoutManager.AssignToGroup(optionButton, true, false);
            }
        }

        /// <summary>
        /// Loads the workbook from a JSON stream.
        /// </summary>
        public System.Collections.Generic.IList<JsonError> FromJson(System.IO.Stream stream, DeserializationOptions deserializationOptions = null)
        {
            // Same sequence as the string overload, but it reads the caller's stream directly
            // instead of copying the text into a MemoryStream.
            FlagHolder printing = Model.Printing;
            Model = null;
            Model.Printing = printing;
            System.Collections.Generic.List<JsonError> errors = new System.Collections.Generic.List<JsonError>();
            WorkbookJsonSerializer serializer = new WorkbookJsonSerializer();
            if (deserializationOptions != null)
            {
                serializer.ViewOptions = deserializationOptions.InternalSettings;
            }
            Model.IsReadOnly = true;
            serializer.ReadWorkbook(Model as SpreadsheetDocument, stream, errors);
            Model.IsReadOnly = false;
            ImportFormControls(errors);
            return errors;
        }

        private void OpenSjs(System.IO.Stream stream, SjsOpenOptions options, bool fromJson = false)
        {
            // Same IsEncrypted check as OpenXlsx, with the open-time messages chosen by
            // RecordCount.
            if (Model.IsEncrypted)
            {
                if (Model.RecordCount == 0)
                    throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseOpenNoLicense));
                if (Model.RecordCount < 0)
                    throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseOpenEvaluationLicense));
                throw new System.InvalidOperationException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseOpenProductLicense));
            }
            IWorkbookDocument newDocument = CreateDocument();
            // The new document gets ValueJsonSettings before loading, because the loader runs
            // before the swap, where ApplySettings would otherwise set it.
            newDocument.Tag = ValueJsonSettings;
            // BeginLoad and EndLoad bracket the whole load. EndLoad runs in finally even when
            // loading throws, and the old document stays installed unless the swap was reached.
            newDocument.Events.BeginLoad();
            try
            {
                newDocument.Printing = Model.Printing;
                newDocument.IsReadOnly = true;
                ((SpreadsheetDocument)newDocument).AutoIoDocument = ((SpreadsheetDocument)Model)?.AutoIoDocument;
                ((SpreadsheetDocument)newDocument).InvalidFormulaMode = options != null ? options.InvalidFormulaHandling : InvalidFormulaHandling.Throw;
                System.Collections.Generic.List<PictureModel> pictures = new System.Collections.Generic.List<PictureModel>();
                SjsWorkbookWriter.LoadWorkbook(newDocument as SpreadsheetDocument, stream, options, pictures, fromJson);
                newDocument.IsReadOnly = false;
                // Automatic calculation is switched on after an sjs load, unlike the xlsx path,
                // which leaves it off.
                newDocument.SetAutoCalc(true);
                foreach (IWorksheet2 sheet in newDocument.Worksheets)
                {
                    sheet.Tag2 = new WorksheetImpl(sheet);
                }
                ThemeAccess.Reload();
                Model = newDocument;
                AfterLoad();
                // RenameComments and ApplyPictures run after the swap, because they work on sheets
                // and shapes that need the installed document.
                RenameComments(newDocument as SpreadsheetDocument);
                ApplyPictures(newDocument as SpreadsheetDocument, pictures);
                SpreadsheetDocument spreadsheet = (SpreadsheetDocument)newDocument;
                // Hidden sheets are collected first and moved afterwards, so Worksheets2 is not
                // modified while it is being enumerated.
                System.Collections.Generic.List<Worksheet2> hiddenSheets = new System.Collections.Generic.List<Worksheet2>();
                foreach (Worksheet2 sheet in spreadsheet.Worksheets2)
                {
                    if (sheet.IsHidden)
                    {
                        hiddenSheets.Add(sheet);
                    }
                }
                foreach (Worksheet2 sheet in hiddenSheets)
                {
                    // Each hidden sheet leaves Worksheets2 and is appended to SheetTabs2.
                    spreadsheet.Worksheets2.Remove(sheet);
                    spreadsheet.SheetTabs2.Add(sheet);
                }
                OnOpenedAndChanged();
            }
            finally
            {
                newDocument.Events.EndLoad();
            }
        }

        /// <summary>
        /// Gives every comment shape a name "Comment N" that does not clash with a non-comment
        /// shape name on the same sheet. The counter is shared by all sheets. Example: sheet 1 has
        /// a picture "Comment 1" and two comments, named "Comment 0" and "Comment 2"; sheet 2's
        /// first comment becomes "Comment 3".
        /// </summary>
        private void RenameComments(SpreadsheetDocument spreadsheet)
        {
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<string>> shapeNames = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<string>>();
            foreach (Worksheet2 sheet in spreadsheet.Worksheets2)
            {
                System.Collections.Generic.HashSet<string> sheetShapeNames = new System.Collections.Generic.HashSet<string>();
                foreach (GrapeCity.Documents.Excel.Drawing.Shape2 shape in sheet.Shapes)
                {
                    // Only non-comment names are collected. The Contains check skips duplicates,
                    // which HashSet.Add would ignore anyway.
                    if (shape.Type != GrapeCity.Documents.Excel.Drawing.ShapeType.Comment && !sheetShapeNames.Contains(shape.Name))
                    {
                        sheetShapeNames.Add(shape.Name);
                    }
                }
                // The dictionary is keyed by sheet.Index, and Add throws if two sheets report the
                // same Index.
                shapeNames.Add(sheet.Index, sheetShapeNames);
            }
            int counter = 0;
            foreach (Worksheet2 sheet in spreadsheet.Worksheets2)
            {
                foreach (GrapeCity.Documents.Excel.Drawing.Shape2 shape in sheet.Shapes)
                {
                    if (shape is GrapeCity.Documents.Excel.Drawing.CommentShape2)
                    {
                        GrapeCity.Documents.Excel.Drawing.CommentShape2 comment = (GrapeCity.Documents.Excel.Drawing.CommentShape2)shape;
                        System.Collections.Generic.HashSet<string> sheetShapeNames = shapeNames[sheet.Index];
                        string name = "Comment " + counter.ToString();
                        while (sheetShapeNames.Contains(name))
                        {
                            counter++;
                            name = "Comment " + counter.ToString();
                        }
                        comment.Name = name;
                        counter++;
                        // Bounds are restored after each comment gets its new name.
                        comment.RestoreBounds();
                    }
                }
            }
        }

        /// <summary>
        /// PictureModels with TypeName "1" are inserted through PictureSerializer. The column and
        /// row metrics are collected once, on the first such picture, in dictionaries keyed by
        /// ShapeName. Each insert gets its own Copy() of them. Any other TypeName adds
        /// picture.Notes to the nameList of the sheet that ShapeName indexes in Worksheets2.
        /// </summary>
        private void ApplyPictures(SpreadsheetDocument spreadsheet, System.Collections.Generic.List<PictureModel> pictures)
        {
            bool metricsCollected = false;
            System.Collections.Generic.Dictionary<string, AnchorCollection<double>> columnMetrics = new System.Collections.Generic.Dictionary<string, AnchorCollection<double>>();
            System.Collections.Generic.Dictionary<string, AnchorCollection<double>> rowMetrics = new System.Collections.Generic.Dictionary<string, AnchorCollection<double>>();
            foreach (PictureModel picture in pictures)
            {
                if (picture.TypeName == "1")
                {
                    if (!metricsCollected)
                    {
                        SjsWorkbookWriter.CollectSheetMetrics(spreadsheet, columnMetrics, rowMetrics);
                        metricsCollected = true;
                    }
                    PictureSerializer.InsertPicture(spreadsheet, columnMetrics[picture.ShapeName].Copy(), rowMetrics[picture.ShapeName].Copy(), picture, null);
                }
                else
                {
                    spreadsheet.Worksheets2[picture.ShapeName].nameList.Add(picture.Notes);
                }
            }
        }

        private void OpenSjsFile(string fileName, SjsOpenOptions options)
        {
            // Shared read access, as in the other file openers. No Name or Path is set on this
            // route.
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                OpenSjs(stream, options, false);
            }
        }

        private void SaveSjs(System.IO.Stream stream, SjsSaveOptions options)
        {
            // Null options become a default SjsSaveOptions before WorkbookPackageWriter writes the
            // document.
            if (options == null)
            {
                options = new SjsSaveOptions();
            }
            WorkbookPackageWriter.SaveWorkbook(Model as SpreadsheetDocument, stream, options);
        }

        /// <summary>
        /// Protects the structure and windows of the workbook.
        /// </summary>
        public void Protect(bool structure = true, bool windows = false)
        {
            // Calls the password overload with null, so any existing password is left in place.
            Protect((string)null, structure, windows);
        }

        /// <summary>
        /// Protects the structure and windows of the workbook with a password.
        /// </summary>
        public void Protect(string password, bool structure = true, bool windows = false)
        {
            // A null or empty password leaves any existing password untouched. Both lock flags are
            // overwritten on every call.
            if (!string.IsNullOrEmpty(password))
            {
                document.Drawings.SetPassword(password);
                document.Drawings.HasPassword = true;
            }
            document.Drawings.LockStructure = structure;
            document.Drawings.LockWindows = windows;
            // With windows locked, every sheet's SheetView.e is set to true.
            if (windows)
            {
                foreach (IWorksheet2 sheet in document.Worksheets)
                {
                    sheet.SheetView.e = true;
                }
            }
        }

        /// <summary>
        /// Removes the protection of the workbook.
        /// </summary>
        public void Unprotect(string password = null)
        {
            // With a password set, a missing or wrong password throws the invalid-password
            // ArgumentException before anything changes.
            if (document.Drawings.HasPassword)
            {
                if (string.IsNullOrEmpty(password) || !document.Drawings.VerifyPassword(password))
                {
                    throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionEncryptInvalidPassword);
                }
            }
            // Sheet views are reset only when windows were locked. Drawings.Reset() is then called
            // in every case that gets past the password check.
            if (document.Drawings.LockWindows)
            {
                foreach (IWorksheet2 sheet in document.Worksheets)
                {
                    sheet.SheetView.e = false;
                }
            }
            document.Drawings.Reset();
        }

        internal event System.EventHandler Changed
        {
            // Lock-free subscription. The new delegate list is built and installed with
            // CompareExchange. If another thread replaced the field in between, the loop retries
            // with that newer value. The remove accessor and every event below follow the same
            // pattern.
            add
            {
                System.EventHandler handler = this.changed;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler handler = this.changed;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.changed, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Raised by RaiseChanged after most structural changes and event dispatches in this class.
        /// </summary>
        private System.EventHandler changed;

        /// <summary>
        /// Occurs after the workbook has been saved.
        /// </summary>
        public event System.EventHandler AfterSave
        {
            // Subscribers run at the end of the main xlsx save path. The open-document and
            // shared-macro save paths, and the other formats, do not raise it.
            add
            {
                System.EventHandler handler = this.afterSave;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.afterSave, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler handler = this.afterSave;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.afterSave, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler afterSave;

        /// <summary>
        /// Occurs before the workbook is saved.
        /// </summary>
        public event System.EventHandler BeforeSave
        {
            // Raised after compaction and PrepareForSave and before the package is written, on the
            // main xlsx save path only.
            add
            {
                System.EventHandler handler = this.beforeSave;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.beforeSave, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler handler = this.beforeSave;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.beforeSave, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler beforeSave;

        /// <summary>
        /// Occurs when a new worksheet is created.
        /// </summary>
        public event System.EventHandler<SheetEventArgs> NewSheet
        {
            // Raised by AddSheetInternal through OnNewSheet, which then raises Changed.
            add
            {
                System.EventHandler<SheetEventArgs> handler = this.newSheet;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.newSheet, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler<SheetEventArgs> handler = this.newSheet;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.newSheet, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler<SheetEventArgs> newSheet;

        /// <summary>
        /// The delegate is copied to a local before the null check, so a concurrent unsubscribe
        /// cannot empty it between the check and the call.
        /// </summary>
        internal void RaiseChanged()
        {
            System.EventHandler eventHandler = this.changed;
            if (eventHandler != null)
            {
                eventHandler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when a workbook is opened.
        /// </summary>
        public event System.EventHandler Opened
        {
            // Raised after xlsx and sjs opens and after JSON files opened by name. CSV opens and
            // direct FromJson calls do not raise it.
            add
            {
                System.EventHandler handler = this.opened;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.opened, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler handler = this.opened;
                System.EventHandler handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler value2 = (System.EventHandler)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler>(ref this.opened, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler opened;

        /// <summary>
        /// Occurs when a different sheet becomes activated and the <see cref="ActiveSheet"/> property has the new value.
        /// </summary>
        public event System.EventHandler<SheetEventArgs> SheetActivate
        {
            // Raised by ActivateSheetInternal, after the sheet's own activated event and before
            // Changed.
            add
            {
                System.EventHandler<SheetEventArgs> handler = this.sheetActivate;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.sheetActivate, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler<SheetEventArgs> handler = this.sheetActivate;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.sheetActivate, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler<SheetEventArgs> sheetActivate;

        /// <summary>
        /// Occurs before any sheet is deleted.
        /// </summary>
        public event System.EventHandler<SheetEventArgs> SheetBeforeDelete
        {
            // Raised only through RaiseSheetBeforeDelete, which, unlike the other raisers, does
            // not follow up with Changed.
            add
            {
                System.EventHandler<SheetEventArgs> handler = this.sheetBeforeDelete;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.sheetBeforeDelete, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler<SheetEventArgs> handler = this.sheetBeforeDelete;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.sheetBeforeDelete, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler<SheetEventArgs> sheetBeforeDelete;

        /// <summary>
        /// Occurs when a cell in any worksheet is changed or the sheet is recalculated.
        /// </summary>
        public event System.EventHandler<RangeEventArgs> SheetChange
        {
            // RaiseSheetChange invokes these handlers and then raises Changed.
            add
            {
                System.EventHandler<RangeEventArgs> handler = this.sheetChange;
                System.EventHandler<RangeEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<RangeEventArgs> value2 = (System.EventHandler<RangeEventArgs>)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RangeEventArgs>>(ref this.sheetChange, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler<RangeEventArgs> handler = this.sheetChange;
                System.EventHandler<RangeEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<RangeEventArgs> value2 = (System.EventHandler<RangeEventArgs>)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RangeEventArgs>>(ref this.sheetChange, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler<RangeEventArgs> sheetChange;

        /// <summary>
        /// Occurs when a sheet is no longer the active sheet.
        /// </summary>
        public event System.EventHandler<SheetEventArgs> SheetDeactivate
        {
            // DeactivateSheetInternal raises this after the sheet's own deactivated event, without
            // a Changed notification.
            add
            {
                System.EventHandler<SheetEventArgs> handler = this.sheetDeactivate;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.sheetDeactivate, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler<SheetEventArgs> handler = this.sheetDeactivate;
                System.EventHandler<SheetEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<SheetEventArgs> value2 = (System.EventHandler<SheetEventArgs>)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<SheetEventArgs>>(ref this.sheetDeactivate, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler<SheetEventArgs> sheetDeactivate;

        /// <summary>
        /// Occurs when a different sheet becomes deactivated and the <see cref="ActiveSheet"/> property has a new value.<br />
        /// In some cases, this event or any other event may not be raised for all worksheets with active grid charts.
        /// </summary>
        public event System.EventHandler<RangeEventArgs> SheetSelectionChange
        {
            // RaiseSheetSelectionChange invokes these handlers and then raises Changed.
            add
            {
                System.EventHandler<RangeEventArgs> handler = this.sheetSelectionChange;
                System.EventHandler<RangeEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<RangeEventArgs> value2 = (System.EventHandler<RangeEventArgs>)System.Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RangeEventArgs>>(ref this.sheetSelectionChange, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                System.EventHandler<RangeEventArgs> handler = this.sheetSelectionChange;
                System.EventHandler<RangeEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    System.EventHandler<RangeEventArgs> value2 = (System.EventHandler<RangeEventArgs>)System.Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange<System.EventHandler<RangeEventArgs>>(ref this.sheetSelectionChange, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        private System.EventHandler<RangeEventArgs> sheetSelectionChange;

        private void OnAfterSave()
        {
            // Same copy-then-check pattern as RaiseChanged. The save events fire from SaveXlsx
            // only.
            System.EventHandler eventHandler = this.afterSave;
            if (eventHandler != null)
            {
                eventHandler(this, System.EventArgs.Empty);
            }
        }

        private void OnBeforeSave()
        {
            System.EventHandler eventHandler = this.beforeSave;
            if (eventHandler != null)
            {
                eventHandler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Subscribers see the new sheet first; Changed follows.
        /// </summary>
        private void OnNewSheet(SheetEventArgs args)
        {
            System.EventHandler<SheetEventArgs> eventHandler = this.newSheet;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
            RaiseChanged();
        }

        /// <summary>
        /// Opened is raised before Changed, so Opened handlers run before any Changed listener.
        /// </summary>
        private void OnOpenedAndChanged()
        {
            OnOpened();
            RaiseChanged();
        }

        private void OnOpened()
        {
            System.EventHandler eventHandler = this.opened;
            if (eventHandler != null)
            {
                eventHandler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// The sheet's own activated event fires first, then the workbook-level SheetActivate, then
        /// Changed.
        /// </summary>
        internal void ActivateSheetInternal(WorksheetImpl sheet)
        {
            sheet.RaiseActivated();
            OnSheetActivate(new SheetEventArgs(sheet));
        }

        private void OnSheetActivate(SheetEventArgs args)
        {
            System.EventHandler<SheetEventArgs> eventHandler = this.sheetActivate;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
            RaiseChanged();
        }

        internal void RaiseSheetBeforeDelete(SheetEventArgs args)
        {
            System.EventHandler<SheetEventArgs> eventHandler = this.sheetBeforeDelete;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
        }

        /// <summary>
        /// True when at least one SheetChange handler is attached.
        /// </summary>
        internal bool HasSheetChangeHandlers
        {
            get
            {
                return (object)this.sheetChange != null;
            }
        }

        internal void RaiseSheetChange(RangeEventArgs args)
        {
            System.EventHandler<RangeEventArgs> eventHandler = this.sheetChange;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
            RaiseChanged();
        }

        /// <summary>
        /// Mirrors ActivateSheetInternal, sheet first and workbook second, but raises no Changed.
        /// </summary>
        internal void DeactivateSheetInternal(WorksheetImpl sheet)
        {
            sheet.RaiseDeactivated();
            OnSheetDeactivate(new SheetEventArgs(sheet));
        }

        private void OnSheetDeactivate(SheetEventArgs args)
        {
            System.EventHandler<SheetEventArgs> eventHandler = this.sheetDeactivate;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
        }

        internal void RaiseSheetSelectionChange(RangeEventArgs args)
        {
            System.EventHandler<RangeEventArgs> eventHandler = this.sheetSelectionChange;
            if (eventHandler != null)
            {
                eventHandler(this, args);
            }
            RaiseChanged();
        }
        /// <summary>
        /// Gets or sets a <see cref="Microsoft.Extensions.Logging.ILoggerFactory" /> of the logger provider.<br />
        /// The logger is defined by the ASP.NET Core logging extension package.
        /// </summary>
        public static Microsoft.Extensions.Logging.ILoggerFactory LoggerFactory { get { return AppLogger.LoggerFactory; } set { AppLogger.LoggerFactory = value; } }

        /// <summary>
        /// Each of these setters stores the value and pushes it into the current document when one
        /// is attached. ApplySettings pushes all three again after a swap.
        /// </summary>
        internal RenderTarget CalcSettings { get { return calcSettings; } set { calcSettings = value; if (document != null) document.PageInfo = calcSettings; } }

        internal TextMeasurerBase PivotCacheSettings { get { return pivotCacheSettings; } set { pivotCacheSettings = value; if (document != null) document.Formatter = pivotCacheSettings; } }

        internal TextMeasurerBase ValueJsonSettings { get { return valueJsonSettings; } private set { valueJsonSettings = value; if (document != null) document.Tag = valueJsonSettings; } }

        /// <summary>
        /// Every document swap goes through this setter. The old document gets a deactivate event
        /// and loses its back references. A null value is replaced by a fresh document. All cached
        /// wrappers are dropped, the workbook-level settings are pushed into the new document, and
        /// its active sheet gets an activate event.
        /// </summary>
        /// <summary>The workbook's document (Model), as the sheet facades, forms and comments read it.</summary>
        internal IWorkbookDocument w_ => this.Model;

        internal IWorkbookDocument Model
        {
            get { return document; }
            set
            {
                // Reference equality decides whether anything happens, so assigning the current
                // document again raises no events.
                if (document != value)
                {
                    if (document != null)
                    {
                        // Deactivation is raised while the old document is still attached, so
                        // handlers can read the outgoing sheet. Its back-references are cleared
                        // afterwards.
                        if (ActiveSheet != null) DeactivateSheetInternal(ActiveSheet as WorksheetImpl);
                        document.Workbook = null;
                        document.Tag = null;
                        document.Clipboard = null;
                    }
                    document = value;
                    if (document == null)
                    {
                        document = CreateDocument();
                    }
                    document.Workbook = this;
                    // Caches are reset before ApplySettings and activation, so both read wrappers
                    // built over the new document.
                    ResetCaches();
                    ApplySettings();
                    if (ActiveSheet != null) ActivateSheetInternal(ActiveSheet as WorksheetImpl);
                }
            }
        }

        /// <summary>
        /// Clears the wrappers tied to the old document so the next property reads rebuild them.
        /// ApplySettings resets selectedSheets separately.
        /// </summary>
        private void ResetCaches()
        {
            slicerCaches = null;
            styles = null;
            tableStyles = null;
            pivotCaches = null;
            worksheets = null;
            bookView = null;
            names = null;
            themeAccess = null;
            workbookBook = null;
        }

        /// <summary>
        /// Adds a DataSource.
        /// </summary>
        /// <param name="name">The name of the data source added.</param>
        /// <param name="dataSource">The data source added.</param>
        public void AddDataSource(string name, object dataSource)
        {
            // An IValueSource is replaced by its GetValue() result, an IRange is wrapped in a
            // WorksheetTableDataSource, and anything else is stored as given. The IValueSource
            // test comes first, so an object implementing both interfaces is unwrapped rather than
            // wrapped.
            IValueSource valueSource = dataSource as IValueSource;
            if (valueSource != null)
            {
                dataSource = valueSource.GetValue();
            }
            else
            {
                IRange range = dataSource as IRange;
                if (range != null)
                {
                    dataSource = new WorksheetTableDataSource(range);
                }
            }
            Model.AddDataSource(name, dataSource);
        }

        /// <summary>
        /// Processes template.
        /// </summary>
        public void ProcessTemplate()
        {
            // The default token never cancels, so this overload always runs to completion.
            ProcessTemplate(default(System.Threading.CancellationToken));
        }

        /// <summary>
        /// Processes template.
        /// </summary>
        /// <param name="cancellationToken">Token representing the process</param>
        public void ProcessTemplate(System.Threading.CancellationToken cancellationToken)
        {
            ProcessTemplateInternal(cancellationToken);
        }
        internal void ProcessTemplateInternal(System.Threading.CancellationToken cancellationToken, ITemplateProgress progress = null)
        {
            // Name and index of the active sheet are captured before processing, which may add,
            // delete or rename sheets. With no visible active sheet, the name is "" and the index
            // 0.
            string activeName = ActiveSheet != null ? ActiveSheet.Name : "";
            int activeIndex = ActiveSheet != null ? ActiveSheet.Index : 0;
            // True when the active sheet's own name holds a "{{" marker, as in "{{region}}". Such
            // a sheet is reactivated by its old index at the end.
            bool activeIsTemplate = activeName.Contains("{{");
            string targetName = activeName;
            System.Collections.Generic.HashSet<int> templateIndexes = Model.GetUsedIndexes();
            // Returns early, leaving everything unchanged, when the document reports no used
            // template indexes and no worksheet name contains "{{".
            if (templateIndexes == null || templateIndexes.Count == 0)
            {
                bool hasTemplate = false;
                foreach (IWorksheet worksheet in Worksheets)
                {
                    if (worksheet.Name.Contains("{{"))
                    {
                        hasTemplate = true;
                        break;
                    }
                }
                if (!hasTemplate)
                    return;
            }
            // Calculation is turned off while patching. The caller's setting is saved here and
            // restored as the last step.
            bool enableCalculation = EnableCalculation;
            bool paginationMode = false;
            bool classicMode = false;
            bool debugMode = false;
            CellFormat5 option;
            // Each of the three options comes from a defined name and is true only when its text
            // equals "True", ignoring case. A missing name leaves that option false.
            if (Model.CellMap.Names.lq("TemplateOptions.PaginationMode", out option))
            {
                string value = option.Text;
                if ("True".Equals(value, System.StringComparison.OrdinalIgnoreCase))
                {
                    paginationMode = true;
                }
            }
            if (Model.CellMap.Names.lq("TemplateOptions.ClassicMode", out option))
            {
                string value = option.Text;
                if ("True".Equals(value, System.StringComparison.OrdinalIgnoreCase))
                {
                    classicMode = true;
                }
            }
            if (Model.CellMap.Names.lq("TemplateOptions.DebugMode", out option))
            {
                string value = option.Text;
                if ("True".Equals(value, System.StringComparison.OrdinalIgnoreCase))
                {
                    debugMode = true;
                }
            }
            SpreadsheetDocument spreadsheet = (SpreadsheetDocument)Model;
            // The TemplateHost is created once per document and reused on later runs.
            if (spreadsheet.TemplateProcessor == null)
            {
                spreadsheet.TemplateProcessor = new TemplateHost(spreadsheet);
            }
            // Classic mode without pagination lets the document process itself in place. Every
            // other combination goes through the save, reopen and patch sequence below.
            if (!paginationMode && classicMode)
            {
                Model.ProcessTemplate();
            }
            else
            {
                // Snapshot of each defined name's RefersTo and Comment, used after processing to
                // repair names that came out as #REF!.
                System.Collections.Generic.Dictionary<string, System.ValueTuple<string, string>> savedNames = new System.Collections.Generic.Dictionary<string, System.ValueTuple<string, string>>();
                for (int i = 0; i < Names.Count; i++)
                {
                    IName name = Names[i];
                    savedNames[name.Name] = new System.ValueTuple<string, string>(name.RefersTo, name.Comment);
                }
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                // IncreaseRetryCount is called on this workbook right before the internal save,
                // and IncreaseCheckCount on the template workbook before it opens. GenerateReport
                // follows the same order.
                GetLicenseManager().IncreaseRetryCount();
                // Xlsm options when Model.IsFinalized is true, otherwise xlsx. Settings.Visible is
                // set before the workbook is saved into memory.
                XlsxSaveOptions xlsxSaveOptions = Model.IsFinalized ? new XlsmSaveOptions() : new XlsxSaveOptions();
                xlsxSaveOptions.Settings.Visible = true;
                Save(memoryStream, xlsxSaveOptions);
                memoryStream.Seek(0L, System.IO.SeekOrigin.Begin);
                // The template copy is built with the internal constructor and receives this
                // workbook's culture, ValueJsonSettings and clipboard before opening.
                Workbook templateWorkbook = new Workbook(calcEngineProvider);
                templateWorkbook.Culture = Culture;
                templateWorkbook.ValueJsonSettings = ValueJsonSettings;
                templateWorkbook.Model.Clipboard = Model.Clipboard;
                templateWorkbook.GetLicenseManager().IncreaseCheckCount();
                templateWorkbook.Open(memoryStream);
                // The template document gets fresh, empty dictionaries in these three slots before
                // patching starts.
                templateWorkbook.Model.Charts.pu = new System.Collections.Generic.Dictionary<string, string>();
                templateWorkbook.Model.Events.sr.va = new System.Collections.Generic.Dictionary<int, int>();
                templateWorkbook.Model.Events.sr.vb = new System.Collections.Generic.Dictionary<int, int>();
                EnableCalculation = false;
                // External link blobs move to the template document, and this document's list is
                // emptied.
                Model.IsProtected3 = true;
                ((SpreadsheetDocument)templateWorkbook.Model).ExternalLinkBlobs.Clear();
                ((SpreadsheetDocument)templateWorkbook.Model).ExternalLinkBlobs.AddRange(((SpreadsheetDocument)Model).ExternalLinkBlobs);
                ((SpreadsheetDocument)Model).ExternalLinkBlobs.Clear();
                // Walks all sheets, hidden ones included, from last to first. Where the template
                // has a sheet at index i, a hidden source sheet has its template counterpart
                // deleted and takes SheetIndex i. Otherwise the template sheet takes SheetIndex i.
                // Going backwards keeps lower indexes valid while template sheets are deleted.
                System.Collections.Generic.List<Worksheet2> sheets = ((SpreadsheetDocument)Model).GetAllSheets();
                for (int i = sheets.Count - 1; i >= 0; i--)
                {
                    Worksheet2 sheet = sheets[i];
                    if (i < templateWorkbook.Worksheets.Count)
                    {
                        if (sheet.IsHidden)
                        {
                            templateWorkbook.Worksheets[i].Delete();
                            sheet.SheetIndex = i;
                        }
                        else
                        {
                            ((SpreadsheetDocument)templateWorkbook.Model).Worksheets2[i].SheetIndex = i;
                        }
                    }
                }
                Model.ApplyPatch((SpreadsheetDocument)templateWorkbook.Model);
                // If the patched template still has more sheets than this workbook, its last sheet
                // is deleted, so the pairing loop below matches sheets one to one.
                if (templateWorkbook.Worksheets.Count > Worksheets.Count)
                {
                    templateWorkbook.Worksheets[templateWorkbook.Worksheets.Count - 1].Delete();
                }
                // For each template sheet, row and column settings come from the sheet at the same
                // index here. When ae is set on the source, only ae is set on the target;
                // otherwise af is copied. The print setup zj is cloned, so the two sheets do not
                // share one object.
                for (int i = 0; i < templateWorkbook.Worksheets.Count; i++)
                {
                    IWorksheet2 source = ((WorksheetImpl)Worksheets[i]).SheetDataAccess;
                    IWorksheet2 target = ((WorksheetImpl)templateWorkbook.Worksheets[i]).SheetDataAccess;
                    if (source.Rows.ae)
                    {
                        target.Rows.ae = true;
                    }
                    else
                    {
                        target.Rows.af = source.Rows.af;
                    }
                    if (source.Columns.ae)
                    {
                        target.Columns.ae = true;
                    }
                    else
                    {
                        target.Columns.af = source.Columns.af;
                    }
                    if (source.PrintSetup.zj != null)
                    {
                        target.PrintSetup.zj = source.PrintSetup.zj.Clone();
                    }
                }
                // Both branches clear ap's values, begin a run and clear Styles.ox. Pagination
                // mode then calls ExportAsync with the template model, and the other mode calls
                // ImportAsync.
                if (paginationMode)
                {
                    ((FeatureBuilder)Model.CellMap).ap.ClearValues();
                    ((FeatureBuilder)Model.CellMap).ap.BeginRun();
                    Model.Styles.ox.Clear();
                    Model.ExportAsync(templateWorkbook.Model as IWorkbook2, cancellationToken, progress);
                }
                else
                {
                    ((FeatureBuilder)Model.CellMap).ap.ClearValues();
                    ((FeatureBuilder)Model.CellMap).ap.BeginRun();
                    Model.Styles.ox.Clear();
                    Model.ImportAsync(templateWorkbook.Model as IWorkbook2, cancellationToken, progress);
                }
                // A name that now refers to #REF! gets its saved RefersTo and Comment back, but
                // only when the saved RefersTo had no #REF!. Example: "Total" was "=Sheet1!$B$10"
                // and is now "=#REF!", so it is restored. A name that was already "=#REF!" stays
                // as it is.
                for (int i = 0; i < Names.Count; i++)
                {
                    IName name = Names[i];
                    if (name.RefersTo.Contains("#REF!") && savedNames.ContainsKey(name.Name))
                    {
                        (string refersTo, string comment) = savedNames[name.Name];
                        if (!refersTo.Contains("#REF!"))
                        {
                            name.RefersTo = refersTo;
                            name.Comment = comment;
                        }
                    }
                }
            }
            bool found = false;
            // Names of the sheets after processing, used to test whether the debug or page sheet
            // exists.
            var sheetNames = new System.Collections.Generic.HashSet<string>(System.Linq.Enumerable.Select((System.Collections.Generic.IEnumerable<IWorksheet>)Worksheets, w => w.Name));
            if (debugMode)
            {
                // Debug mode looks for "<active>_Template", cut to 31 characters, the sheet-name
                // length limit in Excel. Example: a 28-character active name gives a 37-character
                // candidate that is cut to its first 31.
                string templateName = activeName + "_Template";
                if (templateName.Length > 31)
                    templateName = templateName.Substring(0, 31);
                if (sheetNames.Contains(templateName))
                {
                    targetName = templateName;
                    found = true;
                }
            }
            else if (paginationMode)
            {
                // Pagination mode cuts the active name itself to 25 characters before adding
                // "_Page1", so the candidate never exceeds 31 characters.
                if (activeName.Length > 25)
                    activeName = activeName.Substring(0, 25);
                string pageName = activeName + "_Page1";
                if (sheetNames.Contains(pageName))
                {
                    targetName = pageName;
                    found = true;
                }
            }
            IWorksheet sheetToActivate = null;
            // A template-named active sheet is reactivated by its old index. Otherwise the debug
            // or page sheet that was found is activated by name. If neither applies, the active
            // sheet is left alone.
            if (activeIsTemplate)
            {
                sheetToActivate = Worksheets[activeIndex];
            }
            else if (found)
            {
                sheetToActivate = Worksheets[targetName];
            }
            sheetToActivate?.Activate();
            // Restores the saved setting through the property, which writes it into the document
            // again.
            EnableCalculation = enableCalculation;
        }

        /// <summary>
        /// Generates report using template.
        /// </summary>
        /// <returns>
        /// The workbook processed.
        /// </returns>
        public IWorkbook GenerateReport()
        {
            // A null array means no sheet filter, so every sheet of this workbook goes into the
            // report.
            return GenerateReport((IWorksheet[])null);
        }
        private LicenseManager GetLicenseManager()
        {
            // Null when Model is not a SpreadsheetDocument.
            return (Model as SpreadsheetDocument)?.GetLicenseManager();
        }
        /// <summary>
        /// Generates report using template.
        /// </summary>
        /// <param name="worksheets">Worksheets used for Reports</param>
        /// <returns>
        /// The workbook processed.
        /// </returns>
        public IWorkbook GenerateReport(params IWorksheet[] worksheets)
        {
            // The copy starts empty but shares ValueJsonSettings and the clipboard. This workbook
            // is saved into memory with Save(stream) and loaded into the copy, so processing never
            // touches this workbook's sheets.
            Workbook workbook = CreateEmptyCopy();
            workbook.Culture = Culture;
            using (System.IO.Stream stream = new System.IO.MemoryStream())
            {
                GetLicenseManager().IncreaseRetryCount();
                Save(stream);
                stream.Position = 0L;
                GetLicenseManager().IncreaseCheckCount();
                workbook.Open(stream);
            }
            // When the loaded copy has exactly one sheet more than this workbook, its last sheet
            // is deleted.
            if (Worksheets.Count == workbook.Worksheets.Count - 1)
            {
                workbook.Worksheets[workbook.Worksheets.Count - 1].Delete();
            }
            // Sheets of this workbook missing from worksheets are deleted from the copy by name.
            // Contains compares references, so the array must hold this workbook's own sheet
            // objects. When a deletion would leave the copy without sheets, a fresh empty copy is
            // returned unprocessed.
            if (worksheets != null && worksheets.Length != 0)
            {
                foreach (IWorksheet worksheet in Worksheets)
                {
                    if (!System.Linq.Enumerable.Contains(worksheets, worksheet))
                    {
                        if (workbook.Worksheets.Count > 1)
                        {
                            workbook.Worksheets[worksheet.Name].Delete();
                        }
                        else
                        {
                            return CreateEmptyCopy();
                        }
                    }
                }
            }
            // Every data source registered on this workbook is re-added to the copy, through
            // AddDataSource, before ProcessTemplate runs.
            foreach (System.Collections.Generic.KeyValuePair<string, object> keyValuePair in ((SpreadsheetDocument)Model).Printer.GetAllSources())
            {
                workbook.AddDataSource(keyValuePair.Key, keyValuePair.Value);
            }
            workbook.ProcessTemplate();
            // The first sheet is activated after processing, whatever ProcessTemplate activated.
            workbook.Worksheets[0].Activate();
            return workbook;
        }

        internal FormatContext ModelCulture
        {
            get
            {
                // The document's FormatContext, rebuilt from Culture whenever Culture is set or a
                // document is installed.
                return this.document.Culture;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether to update borders when modifying adjacent cells.
        /// </summary>
        public bool ResetAdjacentRangeBorder
        {
            get { return resetAdjacentRangeBorder; }
            set
            {
                resetAdjacentRangeBorder = value;
                // Mirrored into the document's AutoSave property, which ApplySettings also sets
                // after a swap.
                this.document.AutoSave = value;
            }
        }

        internal int ModelVersion
        {
            // Reads and writes the document's ViewIndex directly. Unlike the field-backed
            // settings, it is not reapplied after a document swap.
            get { return this.document.ViewIndex; }
            set { this.document.ViewIndex = value; }
        }

        internal IThemeAccess ThemeAccess
        {
            get
            {
                // Created on first read and cleared by ResetCaches. OpenXlsx and OpenSjs reload it
                // just before the swap.
                if (themeAccess == null)
                {
                    themeAccess = new WorkbookThemeAccess(this);
                }
                return themeAccess;
            }
        }
        FormatContext ICultureProvider.Culture
        {
            get
            {
                // The explicit interface member returns the document's FormatContext, not the
                // CultureInfo that the public Culture property returns.
                return Model.Culture;
            }
        }

        /// <summary>
        /// Returns or sets whether to display the Pivot Table Field List task pane when the cell pointer is selecting a 
        /// Pivot Table cell.
        /// </summary>
        public bool ShowPivotTableFieldList
        {
            // Stored inverted, as HidePivotFieldList, so true here means false in the document.
            get { return !Model.Hyperlinks.HidePivotFieldList; }
            set { Model.Hyperlinks.HidePivotFieldList = !value; }
        }

        /// <summary>
        /// Sets the license key for all workbooks.
        /// </summary>
        /// <param name="key">License key</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining | System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void SetLicenseKey(string key)
        {
            // Process-wide. Synchronized locks on the Workbook type, and NoInlining keeps
            // GetCallingAssembly reporting the caller. A key rejected by IsLicenseValid throws at
            // once.
            System.Reflection.Assembly callingAssembly = System.Reflection.Assembly.GetCallingAssembly();
            if (string.IsNullOrEmpty(key) || !IsLicenseValid(key, callingAssembly))
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseInvalidKey);
            }
            bool LicenseError = false;
            // An exception from SetCalcValue is swallowed and reported below as an invalid key.
            try
            {
                SpreadsheetDocument.SetCalcValue(key, callingAssembly);
            }
            catch
            {
                LicenseError = true;
            }
            // DefaultIterationEnabled being true throws the invalid-version error, and this check
            // comes before the invalid-key check. DefaultMaxIterations of 0 counts as an invalid
            // key.
            if (SpreadsheetDocument.DefaultIterationEnabled)
            {
                throw new System.ArgumentException(avj.a(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseInvalidVersion));
            }
            if (LicenseError || SpreadsheetDocument.DefaultMaxIterations == 0)
            {
                throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionLicenseInvalidKey);
            }
        }

        internal void RefreshTheme()
        {
            // Changed is raised after the document refreshes, so listeners see the new theme.
            document.Events.RefreshCulture();
            RaiseChanged();
        }

        internal CellFormat4 GetSheetStyleInfo(int index)
        {
            // Null for a detached document instead of an exception.
            if (document == null)
                return null;
            return document.GetSheetFormat(index);
        }

        internal int GetModelVersion()
        {
            return document.GetSheetCount();
        }

        internal void SetModelEntry(string name, CellFormatState state)
        {
            document.SetPropertyValue(name, state);
        }

        internal TextFormatter GetModelEntry(string name)
        {
            return document.GetNames(name);
        }

        internal bool HasModelEntry(string name)
        {
            return document.RemoveProperty(name);
        }

        internal CellFormatState GetModelStyleByName(string name)
        {
            return document.GetProperty(name);
        }

        internal CellFormatState GetModelStyleByIndex(int index)
        {
            return document.GetProperty(index);
        }

        internal bool TrySetModelStyle(string name, CellFormatState state)
        {
            return document.SetProperty(name, state);
        }

        internal bool RemoveModelStyle(string name)
        {
            return document.HasProperty(name);
        }

        internal GrapeCity.Documents.Excel.Drawing.IShape FindShape(string name)
        {
            // Returns the first match in worksheet order, so a same-named shape on a later sheet
            // is never reached. Returns null when no sheet has the name.
            foreach (IWorksheet sheet in Worksheets)
            {
                GrapeCity.Documents.Excel.Drawing.IShape shape = ((GrapeCity.Documents.Excel.Drawing.ShapeCollection2)sheet.Shapes).GetShape(name);
                if (shape != null)
                {
                    return shape;
                }
            }
            return null;
        }

        /// <summary>
        /// Searches every sheet's tables for f.Id equal to id, and returns null when none matches.
        /// </summary>
        internal ITable FindTable(int id)
        {
            ITable itable = null;
            foreach (IWorksheet sheet in Worksheets)
            {
                foreach (TableWrapper table in sheet.Tables)
                {
                    if (table.f.Id == id)
                    {
                        itable = table;
                        break;
                    }
                }
            }
            return itable;
        }

        internal IPivotTable FindPivotTable(int sheetId, string name)
        {
            IPivotTable result = null;
            // Every sheet whose SheetDataAccess.UsedRangeCount equals sheetId replaces the result
            // with its own PivotTables[name] lookup, so the last matching sheet decides.
            foreach (IWorksheet sheet in Worksheets)
            {
                if (((WorksheetImpl)sheet).SheetDataAccess.UsedRangeCount == sheetId)
                {
                    result = sheet.PivotTables[name];
                }
            }
            return result;
        }

        internal static bool IsLicenseValid(string key, System.Reflection.Assembly assembly)
        {
            // True when HasCalcObject(assembly) and HasCalcValue(key) give the same answer. Both
            // constructors with a key and SetLicenseKey call this before anything else.
            return SpreadsheetDocument.HasCalcObject(assembly) == SpreadsheetDocument.HasCalcValue(key);
        }

        private IWorkbookDocument CreateDocument()
        {
            // Every document is built with this workbook's calc engine provider and a
            // FormatContext from the current Culture. It stays unattached until assigned to Model.
            return new SpreadsheetDocument(calcEngineProvider, FormatContext.FromCulture(this.Culture));
        }

        /// <summary>
        /// Runs right after a loaded document becomes Model. It validates, drops the cached
        /// selection so it is rebuilt from the loaded data, reapplies GraphicsInfo and touches
        /// every control.
        /// </summary>
        private void AfterLoad()
        {
            Model.Validate();
            selectedSheets = null;
            Model.GraphicsInfo = this.GraphicsInfo;
            TouchControls();
        }

        /// <summary>
        /// Reads each control's ShapeRange and discards the value, so whatever that getter sets up
        /// happens for every control right after loading.
        /// </summary>
        private void TouchControls()
        {
            foreach (IWorksheet sheet in Worksheets)
            {
                foreach (GrapeCity.Documents.Excel.Forms.IControl control in sheet.Controls)
                {
                    _ = control.ShapeRange;
                }
            }
        }

        private void PrepareForSave()
        {
            // Full recalculation comes first, so linked cells are refreshed from calculated
            // values.
            Model.RecalculateAll();
            foreach (IWorksheet sheet in Worksheets)
            {
                ((GrapeCity.Documents.Excel.Forms.ControlCollection)sheet.Controls).LayoutManager.RefreshLinkedCells();
            }
        }

        /// <summary>
        /// Copies every workbook-level setting held in fields onto the current document. The Model
        /// setter calls it after ResetCaches. Model.IsLoaded takes
        /// Options.Data.AutomaticGroupDateTimeInPivotTable, and that read creates Options on first
        /// use.
        /// </summary>
        private void ApplySettings()
        {
            selectedSheets = null;
            Model.Culture = FormatContext.FromCulture(Culture);
            Model.AutoParse = AutoParse;
            Model.IsLoaded = Options.Data.AutomaticGroupDateTimeInPivotTable;
            Model.EnableCalculation = EnableCalculation;
            Model.AutoSave = ResetAdjacentRangeBorder;
            Model.PageInfo = CalcSettings;
            Model.Formatter = PivotCacheSettings;
            Model.Tag = ValueJsonSettings;
            Model.GraphicsInfo = GraphicsInfo;
            // licenseManager is null for workbooks made without a key, and that null is written
            // into Clipboard too.
            Model.Clipboard = licenseManager;
            Model.DeferUpdateDirtyState = deferUpdateDirtyState;
        }

        object IValueProvider.GetValue(Worksheet2 sheet)
        {
            // Returns a new wrapper on every call, without caching it in Tag2.
            return new WorksheetImpl(sheet);
        }

        internal void SetSheetNames(bool clear, System.Collections.Generic.IEnumerable<string> sheetNames)
        {
            // Edits the selection set in place. With clear the names replace the selection,
            // otherwise they are added. Duplicates are absorbed by the HashSet.
            System.Collections.Generic.HashSet<string> selectedNames = this.Model.UniqueNames;
            if (clear)
            {
                selectedNames.Clear();
            }
            foreach (string item in sheetNames)
            {
                selectedNames.Add(item);
            }
        }

        /// <summary>
        /// Converts this <see cref="Workbook"/> into JSON representation with Spread.Sheets JSON convention, and writes it out to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to which to write the JSON data.</param>
        public void ToSjsJson(System.IO.Stream stream)
        {
            // Default SjsSaveOptions, written through the buffered writer of the options overload.
            SjsSaveOptions options = new SjsSaveOptions();
            ToSjsJson(stream, options);
        }

        /// <summary>
        /// Converts this <see cref="Workbook"/> into JSON representation with Spread.Sheets JSON convention, and writes it out to the specified stream.
        /// </summary>
        /// <param name="stream">The stream to which to write the JSON data.</param>
        /// <param name="options">Options for serializing this <see cref="Workbook"/> to JSON.</param>
        public void ToSjsJson(System.IO.Stream stream, SjsSaveOptions options)
        {
            // Uses the buffered save, while SaveSjs uses WorkbookPackageWriter.SaveWorkbook.
            WorkbookPackageWriter.SaveWorkbookBuffered(this.Model as SpreadsheetDocument, stream, options);
        }

        /// <summary>
        /// Converts this <see cref="Workbook"/> into JSON representation with Spread.Sheets JSON convention.
        /// </summary>
        /// <returns>The JSON representation of this <see cref="Workbook"/>.</returns>
        public string ToSjsJson()
        {
            SjsSaveOptions options = new SjsSaveOptions();
            return ToSjsJson(options);
        }

        /// <summary>
        /// Converts this <see cref="Workbook"/> into JSON representation with Spread.Sheets JSON convention.
        /// </summary>
        /// <param name="options">Options for serializing this <see cref="Workbook"/> to JSON.</param>
        /// <returns>The JSON representation of this <see cref="Workbook"/>.</returns>
        public string ToSjsJson(SjsSaveOptions options)
        {
            // The buffered writer fills a MemoryStream, which is rewound and read back with
            // StreamReader. StreamReader decodes as UTF-8 unless a byte-order mark says otherwise.
            using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
            {
                WorkbookPackageWriter.SaveWorkbookBuffered(this.Model as SpreadsheetDocument, stream, options);
                stream.Position = 0;

                using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                {
                    string jsonString = reader.ReadToEnd();

                    return jsonString;
                }
            }
        }

        /// <summary>
        /// Reads Spread.Sheets JSON data from the given JSON string, and deserializes it into this <see cref="Workbook"/> by setting
        /// the deserialized values in corresponding properties in this <see cref="Workbook"/>. 
        /// </summary>
        /// <param name="json">JSON string containing JSON data of Spread.Sheets that will be deserialized and set to properties of this <see cref="Workbook"/>.</param>
        public void FromSjsJson(string json)
        {
            // Default SjsOpenOptions, passed to the full overload.
            this.FromSjsJson(json, new SjsOpenOptions());
        }

        /// <summary>
        /// Reads Spread.Sheets JSON data from the given JSON string, and deserializes it into this <see cref="Workbook"/> by setting
        /// the deserialized values in corresponding properties in this <see cref="Workbook"/>. 
        /// </summary>
        /// <param name="json">JSON string containing JSON data of Spread.Sheets that will be deserialized and set to properties of this <see cref="Workbook"/>.</param>
        /// <param name="openOptions">Options for deserializing/opening a Spread.Sheets JSON data.</param>
        public void FromSjsJson(string json, SjsOpenOptions openOptions)
        {
            // The text is encoded as UTF-8 into a read-only MemoryStream whose buffer is publicly
            // visible, the last constructor argument.
            var bytes = System.Text.Encoding.UTF8.GetBytes(json);
            this.FromSjsJson(new System.IO.MemoryStream(bytes, 0, bytes.Length, false, true), openOptions);
        }

        /// <summary>
        /// Reads Spread.Sheets JSON data from the given stream, and deserializes it into this <see cref="Workbook"/> by setting
        /// the deserialized values in corresponding properties in this <see cref="Workbook"/>. 
        /// </summary>
        /// <param name="stream">The stream to read JSON data that will be deserialized and set to properties of this <see cref="Workbook"/>.</param>
        public void FromSjsJson(System.IO.Stream stream)
        {
            // Default SjsOpenOptions, passed to the full overload.
            this.FromSjsJson(stream, new SjsOpenOptions());
        }

        /// <summary>
        /// Reads Spread.Sheets JSON data from the given stream, and deserializes it into this <see cref="Workbook"/> by setting
        /// the deserialized values in corresponding properties in this <see cref="Workbook"/>. 
        /// </summary>
        /// <param name="stream">The stream to read JSON data that will be deserialized and set to properties of this <see cref="Workbook"/>.</param>
        /// <param name="openOptions">Options for deserializing/opening a Spread.Sheets JSON data.</param>
        public void FromSjsJson(System.IO.Stream stream, SjsOpenOptions openOptions)
        {
            // The input is copied from its current position into a MemoryStream, so the caller's
            // stream need not be seekable. OpenSjs then reads that copy with fromJson set to true.
            var temp = new System.IO.MemoryStream(0);
            stream.CopyTo(temp);
            this.OpenSjs(temp, openOptions, true);
        }

        /// <summary>
        /// Converts the barcode in this <see cref="Workbook"/> to picture.
        /// </summary>
        /// <param name="imageType">Image type of barcode.
        /// The argument must be other than <see cref="GrapeCity.Documents.Excel.Drawing.ImageType.EMF"/> and <see cref="GrapeCity.Documents.Excel.Drawing.ImageType.WMF"/>.</param>
        public void ConvertBarcodeToPicture(GrapeCity.Documents.Excel.Drawing.ImageType imageType = GrapeCity.Documents.Excel.Drawing.ImageType.SVG)
        {
            // EMF and WMF are rejected with NotSupportedException before any sheet is touched.
            // Every other image type is converted on each worksheet in turn.
            if (imageType == GrapeCity.Documents.Excel.Drawing.ImageType.EMF || imageType == GrapeCity.Documents.Excel.Drawing.ImageType.WMF)
            {
                throw new System.NotSupportedException();
            }

            foreach (IWorksheet ws in Worksheets)
            {
                ((WorksheetImpl)ws).ConvertBarcodesToPictures(imageType);
            }
        }

        /// <summary>
        /// If the calculation is executed asynchronously by Excel formulas, etc., wait until the calculation is complete.
        /// </summary>
        public void WaitForCalculationToFinish() { Model.WaitForCalculationToFinish(); }
    }
}
