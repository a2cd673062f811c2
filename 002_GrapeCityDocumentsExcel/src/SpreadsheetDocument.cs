/*
 * Holds the workbook-wide state of a spreadsheet document: document properties, helper objects
 * created on first use, style and cell caches, the worksheet and tab-sheet collections, and the
 * list of external links. Many properties forward to the WorksheetCore behind Protection, whose
 * Names serves as the calc engine CellMap, or to the StyleSourceHost behind Events, so reading
 * them creates those objects. Creating, inserting and removing sheets keeps SheetIndex unique
 * across worksheets and tabs through ComputeSheetIndex, and keeps the view's active index in step.
 * SyncExternalReferences prunes unused links and renumbers the "[n]!" texts in form controls.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Forms;
using GrapeCity.Documents.Excel.Functions;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Pdf;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel
{
    internal partial class SpreadsheetDocument : DocumentBase, IWorkbook2, ICultureProvider, IWorkbookDocument, IWorkbook3, IServiceLocator, Drawing.IDrawingWorkbook, IBinaryValueEncoder
    {
        /// <summary>
        /// Created in the static constructor before any function is registered;
        /// SyncExternalReferences writes a warning through it for each data validation formula that
        /// fails to parse, and then carries on with the next rule.
        /// </summary>
        private static readonly ILogger logger;
        /// <summary>
        /// Worksheets2 creates this collection on first read, and GetSheets and GetAllSheets merge
        /// it with sheetTabs when ordering by SheetIndex. Location, ApplyPatch and the
        /// IDrawingWorkbook.Worksheets view read the field itself and do not create it.
        /// </summary>
        private SheetCollection worksheets;
        /// <summary>
        /// A second sheet collection, created by SheetTabs2. Its members join the worksheets in the
        /// merged SheetIndex order, count for GetMaxSheetId and for the view's active index, but
        /// are left out of GetSheetIds, RemoveSheet, GetVersion and the table searches, which walk
        /// Worksheets2 only.
        /// </summary>
        private SheetCollection sheetTabs;
        private WorksheetCore protection;
        /// <summary>
        /// Typed as WorkbookContext but filled by the Events getter with a StyleSourceHost bound to
        /// this document; the named-style, culture, colour and number-format members of this class
        /// all route through it.
        /// </summary>
        private WorkbookContext events;
        /// <summary>
        /// Each SheetContext cache below starts null and is created with this document by its
        /// getter on first read. The setters accept null as well, after which the next read creates
        /// a fresh, empty cache in place of the old one.
        /// </summary>
        private SheetContext<object> defaultCache;
        private SheetContext<object> alternateCache;
        private SheetContext<CellStyle> styleCache;
        private SheetContext<CellStyleOptions> borderCache;
        private SheetContext<int> intCache;
        private SheetContext<CellFormat2> fillCache;
        private SheetContext<AlignmentRecord> formatCache;
        private SheetContext<string> stringCache;
        private SheetContext<ExpressionValue> conditionCache;
        private SheetContext<bool> boolCache;
        private SheetContext<CellData> dataCache;
        private Worksheet2 activeWorksheet;
        private PivotCacheRegistry styles;
        /// <summary>
        /// Backs Charts, the slicer-cache store that auq searches by slicer name and RemoveSheet
        /// prunes. RemoveSheet tests this field for null before walking it, so removing a sheet
        /// does not create the store just to search an empty one.
        /// </summary>
        private Drawing.ISlicerCacheNameMap charts;
        /// <summary>
        /// Backs Pictures, whose qe list is searched by aur, TrySetOption and CollectDrawingIds;
        /// the getter creates it as a SlicerCacheCollection3 bound to this document.
        /// </summary>
        private Drawing.ITimelineCacheList pictures;
        private IDataSourceRegistry printer;
        private DefinedNameScope objectModel;
        /// <summary>
        /// Backs Context; stored as a List&lt;FontStyle2&gt; while the property exposes it only as
        /// object, so the setter has to cast what it is given.
        /// </summary>
        private List<FontStyle2> context;
        private BookViewCollection views;
        private ApplicationInfo applicationInfo;
        private ViewOptions3 hyperlinks;
        private WorkbookOptions2 validations;
        private PasswordProtection drawings;
        private DocumentProtection names;
        private string location;
        private BoolOption connections;
        private CalculationSettings2 tables;
        /// <summary>
        /// Calc engine provider given to the constructor. It is readonly, exposed as Options, and
        /// passed on to every document this class creates itself, in Clone and in FindOrAddSheet.
        /// </summary>
        private readonly ICalcEngineProvider options;
        private RichValueMetadata renderer;
        private List<EmbeddedObjectInfo> customDocumentProperties;
        private NumbersFitMode fitMode;
        /// <summary>
        /// Backs Printing. MeasureWidth and ApplyDefaultWidth choose their measuring path from
        /// Printing.IsEnabled, and SetAutoCalc applies the pending column widths only when it is
        /// enabled.
        /// </summary>
        private FlagHolder printing;
        private Dictionary<string, int> nameIndexMap;
        private AutoIo.IAutoIoDocument autoIoDocument;
        internal string reservedName;
        internal static IJsonSerializer defaultJsonSerializer;
        /// <summary>
        /// Static, so a serializer assigned through the JsonSerializer property on any document is
        /// the one every document in the process sees.
        /// </summary>
        private static IJsonSerializer jsonSerializer;
        /// <summary>
        /// Per-document license manager exposed as Clipboard. When it is null, GetLicenseManager
        /// and the counting getters IsEncrypted and IsShared use the shared LicenseManager.Instance
        /// instead.
        /// </summary>
        private LicenseManager licenseManager;
        private object workbook;
        private string name;
        private string path;
        private string caption;
        /// <summary>
        /// The binary parts and blobs below are held exactly as assigned: no getter creates them,
        /// and the Has checks treat a null array and a zero-length array the same way, as absent.
        /// </summary>
        private Dictionary<string, byte[]> binaryPartMap;
        private List<KeyValuePair<string, byte[]>> binaryPartList1;
        private List<KeyValuePair<string, byte[]>> binaryPartList2;
        private List<KeyValuePair<string, byte[]>> binaryPartList3;
        private NamedBinaryPart extraInfo;
        private byte[] blobA;
        private byte[] blobB;
        private byte[] blobC;
        private byte[] blobD;
        private byte[] blobE;
        private byte[] blobF;
        private string extendedProperty0;
        private string category;
        private int majorVersion;
        private int minorVersion;
        private int buildNumber;
        private int languageId;
        private string keywords;
        private int pageCount;
        private string format;
        private int wordCount;
        private int paragraphs;
        private int lineCount;
        private int charCount;
        private int slideCount;
        private int noteCount;
        private bool hiddenSlides;
        private string manager;
        private string company;
        private bool linksUpToDate;
        private int flags;
        private bool isTemplate;
        private string hyperlinkBase;
        private bool hasPictures;
        private string contentStatus;
        private string title;
        private string subject;
        private string author;
        private string comments;
        private string lastSavedBy;
        private string revisionText;
        private string templateName;
        private string appName;
        private string extendedProperty1;
        private string extendedProperty2;
        private string extendedProperty3;
        private string extendedProperty4;
        /// <summary>
        /// Created on first read by the SignatureManager property; RemoveSheet, Validate, Prepare
        /// and Finish all reach it through that property, never through the field.
        /// </summary>
        private Cryptography.SignatureManager signatureManager;
        private string localeTag;
        private bool isReadOnly;
        /// <summary>
        /// Null until TemplateProcessor is assigned; ProcessTemplate, ExportAsync and ImportAsync
        /// dereference it directly, so it has to be set before any of them is called.
        /// </summary>
        private IAsyncStreamWorker templateProcessor;
        /// <summary>
        /// The whole package as read by Load. IsOpen reports whether it has been set, and
        /// OpenStream writes it into a new memory stream.
        /// </summary>
        private byte[] packageData;
        private IGraphicsInfo graphicsInfo;

        /// <summary>
        /// Counters for generated names. GenerateSheetName only moves them forward past names that
        /// are taken, and nothing here moves them back, so a lower number freed by a removed sheet
        /// is not offered again by this document.
        /// </summary>
        private int nextSheetNumber = 1;
        private int nextChartNumber = 1;
        private bool autoSave = true;
        /// <summary>
        /// Starts at FormatContext.f. The constructor keeps that value when it is passed null,
        /// while the Culture setter stores whatever it is given.
        /// </summary>
        private FormatContext culture = FormatContext.f;
        /// <summary>
        /// Single field behind IsLayoutEnabled (read-only) and IsLoaded (read-write), and through
        /// them behind the pivot options AutoGroupDates, xx and pm; it starts true.
        /// </summary>
        private bool layoutEnabled = true;
        /// <summary>
        /// Created with the document and exposed without a setter, so callers fill this list in
        /// place.
        /// </summary>
        private List<string> builtInDocumentProperties = new List<string>();
        private List<CustomWorkbookView> propertyLinks = new List<CustomWorkbookView>();
        /// <summary>
        /// All three dates start at the local time of construction, taken from DateTime.Now, and
        /// ResetSession later sets them to DateTime.MinValue.
        /// </summary>
        private DateTime createdDate = DateTime.Now;
        private DateTime printedDate = DateTime.Now;
        private DateTime modifiedDate = DateTime.Now;
        /// <summary>
        /// Starts as an empty dictionary rather than null; the EmbeddedFiles setter may replace it
        /// with any dictionary, including null.
        /// </summary>
        private Dictionary<string, byte[]> embeddedFiles = new Dictionary<string, byte[]>();
        internal int FirstSheetIndex = -1;
        internal int LastSheetIndex = -1;
        private List<StringTriple> stringTriples = new List<StringTriple>();
        /// <summary>
        /// Public lists of link data. ExternalReferences holds one WorkbookBuilder per external
        /// book; the members below address it by 1-based book numbers when the number comes from a
        /// reference and by 0-based positions when they index the list.
        /// </summary>
        public List<byte[]> ExternalLinkData = new List<byte[]>();
        public List<byte[]> ExternalLinkCache = new List<byte[]>();
        public List<WorkbookBuilder> ExternalReferences = new List<WorkbookBuilder>();
        public List<byte[]> ExternalLinkBlobs = new List<byte[]>();
        /// <summary>
        /// Actions queued by callers through PendingActions; Validate runs them in insertion order
        /// and then clears the list.
        /// </summary>
        private readonly List<Action> pendingActions = new List<Action>();
        /// <summary>
        /// Selected sheet names recorded by SaveSheetSelection and read back by
        /// RestoreSheetSelection; with the ignore-case comparer, names differing only in case count
        /// as the same entry.
        /// </summary>
        private readonly HashSet<string> uniqueNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Pending column widths keyed by sheet name. SetAutoCalc consumes them once through
        /// ApplyPendingValues and then sets the field to null.
        /// </summary>
        internal Dictionary<string, AnchorCollection<double>> PendingValues = new Dictionary<string, AnchorCollection<double>>();
        /// <summary>
        /// Keys are compared ignoring case; the map is exposed read-only through NamedStyleMap and
        /// filled by callers.
        /// </summary>
        private readonly Dictionary<string, PartContentInfo> namedStyleMap = new Dictionary<string, PartContentInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Runs once per process and registers the barcode, sparkline and text functions in the
        /// shared function registry before any document exists.
        /// </summary>
        static SpreadsheetDocument()
        {
            logger = AppLogger.CreateLogger<SpreadsheetDocument>();
            FunctionRegistry.RegisterFunctions(new FunctionBase[]
            {
                new QrCodeBarcodeFunction(),
                new DataMatrixBarcodeFunction(),
                new Pdf417BarcodeFunction(),
                new Ean13BarcodeFunction(),
                new Ean8BarcodeFunction(),
                new Gs1128BarcodeFunction(),
                new Code128BarcodeFunction(),
                new Code93BarcodeFunction(),
                new Code39BarcodeFunction(),
                new CodabarBarcodeFunction(),
                new Code49BarcodeFunction()
            });
            FunctionRegistry.RegisterFunctions(new FunctionBase[]
            {
                new CascadeSparklineFunction(),
                new LineSparklineFunction(),
                new ColumnSparklineFunction(),
                new WinLossSparklineFunction()
            });
            FunctionRegistry.RegisterFunctions(new FunctionBase[]
            {
                new TextFunction2()
            });
        }

        /// <summary>
        /// A null formatContext falls back to FormatContext.f. The shape locator set here is
        /// static, so each new document replaces it for all documents.
        /// </summary>
        public SpreadsheetDocument(ICalcEngineProvider calcEngineProvider, FormatContext formatContext = null)
        {
            this.options = calcEngineProvider;
            this.culture = formatContext;
            if (this.culture == null)
            {
                this.culture = FormatContext.f;
            }
            Drawing.ShapeFactory.b = new Drawing.ControlViewFactory();
        }

        /// <summary>
        /// Creates an empty document sharing the calc provider, culture and license manager; sheets
        /// and properties are not copied.
        /// </summary>
        public SpreadsheetDocument Clone()
        {
            // Because the new document goes through the same constructor, cloning also replaces
            // the static ShapeFactory.b, just as creating any new document does.
            return new SpreadsheetDocument(this.options, this.culture)
            {
                Clipboard = this.Clipboard
            };
        }

        public Dictionary<string, int> NameIndexMap
        {
            get
            {
                return this.nameIndexMap;
            }
            set
            {
                this.nameIndexMap = value;
            }
        }

        public Dictionary<string, byte[]> EmbeddedFiles
        {
            get
            {
                return this.embeddedFiles;
            }
            set
            {
                this.embeddedFiles = value;
            }
        }

        internal AutoIo.IAutoIoDocument AutoIoDocument
        {
            get
            {
                return this.autoIoDocument;
            }
            set
            {
                this.autoIoDocument = value;
            }
        }

        /// <summary>
        /// Creates an empty FlagHolder on first read. The setter accepts null, which the next read
        /// replaces with a fresh holder, so readers of this property never see null.
        /// </summary>
        public FlagHolder Printing
        {
            get
            {
                if (this.printing == null)
                {
                    this.printing = new FlagHolder();
                }
                return this.printing;
            }
            set
            {
                this.printing = value;
            }
        }

        /// <summary>
        /// The as cast yields null whenever AppContext.d.u holds something that is not an
        /// IApplicationService.
        /// </summary>
        internal static IApplicationService CurrentApplication
        {
            get
            {
                return AppContext.d.u as IApplicationService;
            }
        }

        /// <summary>
        /// Static property over the static jsonSerializer field; it is not tied to any one
        /// document.
        /// </summary>
        internal static IJsonSerializer JsonSerializer
        {
            get
            {
                return SpreadsheetDocument.jsonSerializer;
            }
            set
            {
                SpreadsheetDocument.jsonSerializer = value;
            }
        }

        /// <summary>
        /// Forwards to the static WebRequestHandlers.WebRequestHandler, so setting it through any
        /// document changes it for every document.
        /// </summary>
        internal static IWebRequestHandler WebRequestHandler
        {
            get
            {
                return WebRequestHandlers.WebRequestHandler;
            }
            set
            {
                WebRequestHandlers.WebRequestHandler = value;
            }
        }

        /// <summary>
        /// Same shared forwarding as WebRequestHandler, here to AIHandlerHolder.Handler.
        /// </summary>
        internal static IAIModelRequestHandler AIModelRequestHandler
        {
            get
            {
                return AIHandlerHolder.Handler;
            }
            set
            {
                AIHandlerHolder.Handler = value;
            }
        }

        /// <summary>
        /// Reading or writing this creates Events if needed, then uses its IsProtected flag.
        /// </summary>
        public bool IsProtected3
        {
            get
            {
                return this.Events.IsProtected;
            }
            set
            {
                this.Events.IsProtected = value;
            }
        }

        public ICalcEngineProvider Options
        {
            get
            {
                return this.options;
            }
        }

        public HashSet<string> UniqueNames
        {
            get
            {
                return this.uniqueNames;
            }
        }

        /// <summary>
        /// The per-document LicenseManager. Clone copies it into the new document, and the license
        /// getters below fall back to LicenseManager.Instance when it is null.
        /// </summary>
        public LicenseManager Clipboard
        {
            get
            {
                return this.licenseManager;
            }
            set
            {
                this.licenseManager = value;
            }
        }

        public RichValueMetadata Renderer
        {
            get
            {
                return this.renderer;
            }
            set
            {
                this.renderer = value;
            }
        }

        /// <summary>
        /// PageInfo, Formatter and Tag are not stored on the document itself: each reads and writes
        /// a member of Events.sr, the IWorkbookModel behind Events, and ReadFormatter picks between
        /// Formatter and Tag by render target.
        /// </summary>
        public RenderTarget PageInfo
        {
            get
            {
                return this.Events.sr.PageSetup;
            }
            set
            {
                this.Events.sr.PageSetup = value;
            }
        }

        public TextMeasurerBase Formatter
        {
            get
            {
                return this.Events.sr.Calculator;
            }
            set
            {
                this.Events.sr.Calculator = value;
            }
        }

        /// <summary>
        /// Typed object to callers but stored as TextMeasurerBase; the setter's cast throws
        /// InvalidCastException for any non-null value of another type.
        /// </summary>
        public object Tag
        {
            get
            {
                return this.Events.sr.Evaluator;
            }
            set
            {
                this.Events.sr.Evaluator = (TextMeasurerBase)value;
            }
        }

        /// <summary>
        /// PDF output uses the measurer stored in Tag; every other target uses Formatter.
        /// </summary>
        public TextMeasurerBase ReadFormatter
        {
            get
            {
                if (this.PageInfo != RenderTarget.Pdf)
                {
                    return this.Formatter;
                }
                return (TextMeasurerBase)this.Tag;
            }
        }

        /// <summary>
        /// AutoParse, IsNew, ViewIndex and IsCalculating keep nothing here; they read and write
        /// flags on the WorksheetCore behind Protection, which is created on first access.
        /// </summary>
        public bool AutoParse
        {
            get
            {
                return this.Protection.TrackChanges;
            }
            set
            {
                this.Protection.TrackChanges = value;
            }
        }

        public bool IsNew
        {
            get
            {
                return this.Protection.IsStructureLocked;
            }
        }

        public bool AutoSave
        {
            get
            {
                return this.autoSave;
            }
            set
            {
                this.autoSave = value;
            }
        }

        public int ViewIndex
        {
            get
            {
                return this.Protection.Calculation.ViewIndex;
            }
            set
            {
                this.Protection.Calculation.ViewIndex = value;
            }
        }

        /// <summary>
        /// IsSaved, DeferUpdateDirtyState and EnableCalculation forward to the calc engine CellMap,
        /// which is Protection.Names, so they also create Protection if needed.
        /// </summary>
        public bool IsSaved
        {
            get
            {
                return this.CellMap.IsCalculating;
            }
        }

        public bool DeferUpdateDirtyState
        {
            get
            {
                return this.CellMap.ShowProgress;
            }
            set
            {
                this.CellMap.ShowProgress = value;
            }
        }

        public object Workbook
        {
            get
            {
                return this.workbook;
            }
            set
            {
                this.workbook = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Splits on assignment into Name and Path, and rejoins on read with nulls treated as
        /// empty.
        /// </summary>
        public string FullName
        {
            get
            {
                return PathHelper.Combine(this.Path ?? string.Empty, this.Name ?? string.Empty);
            }
            set
            {
                this.Name = PathHelper.GetFileName(value);
                this.Path = PathHelper.GetDirectory(value);
            }
        }

        public string Path
        {
            get
            {
                return this.path;
            }
            set
            {
                this.path = value;
            }
        }

        public string Caption
        {
            get
            {
                return this.caption;
            }
            set
            {
                this.caption = value;
            }
        }

        public string Location
        {
            get
            {
                return this.location;
            }
            // The new location is pushed into every existing sheet's comments; sheets added later
            // do not receive it here.
            set
            {
                this.location = value;
                if (this.worksheets != null)
                {
                    foreach (Worksheet2 sheet in this.worksheets)
                    {
                        sheet.CellComments.bl.a(this.location);
                    }
                }
            }
        }

        /// <summary>
        /// Created on first read; IWorkbook3.IsProtected reports its Enabled value.
        /// </summary>
        public BoolOption Connections
        {
            get
            {
                if (this.connections == null)
                {
                    this.connections = new BoolOption();
                }
                return this.connections;
            }
        }

        /// <summary>
        /// A change rebuilds the style model, resets caches and refreshes sheets; assigning an
        /// equal culture does nothing.
        /// </summary>
        public FormatContext Culture
        {
            get
            {
                return this.culture;
            }
            set
            {
                // object.Equals handles null on either side, so moving from a culture to null
                // counts as a change and stores null; unlike the constructor, no fallback to
                // FormatContext.f is applied here.
                if (!object.Equals(this.culture, value))
                {
                    this.culture = value;
                    IWorkbookModel model = this.Events.sr;
                    model.Reset();
                    model.ResetCache();
                    this.Events.RefreshCulture();
                    this.ClearState();
                }
            }
        }

        /// <summary>
        /// Charts2 through Tables below are created on first read and have no setter, so callers
        /// change them in place. Names passes this document into the DocumentProtection it creates.
        /// </summary>
        public ApplicationInfo Charts2
        {
            get
            {
                if (this.applicationInfo == null)
                {
                    this.applicationInfo = new ApplicationInfo();
                }
                return this.applicationInfo;
            }
        }

        public ViewOptions3 Hyperlinks
        {
            get
            {
                if (this.hyperlinks == null)
                {
                    this.hyperlinks = new ViewOptions3();
                }
                return this.hyperlinks;
            }
        }

        public WorkbookOptions2 Validations
        {
            get
            {
                if (this.validations == null)
                {
                    this.validations = new WorkbookOptions2();
                }
                return this.validations;
            }
        }

        public PasswordProtection Drawings
        {
            get
            {
                if (this.drawings == null)
                {
                    this.drawings = new PasswordProtection();
                }
                return this.drawings;
            }
        }

        public DocumentProtection Names
        {
            get
            {
                if (this.names == null)
                {
                    this.names = new DocumentProtection(this);
                }
                return this.names;
            }
        }

        public CalculationSettings2 Tables
        {
            get
            {
                if (this.tables == null)
                {
                    this.tables = new CalculationSettings2();
                }
                return this.tables;
            }
        }

        /// <summary>
        /// Field type and created type differ: the getter fills the PivotCacheRegistry field with a
        /// PivotCacheSet bound to this document. CollectDrawingIds hands it the used ids, and
        /// EvaluateNamedFormulas and GetSheetIds2 walk its ox list.
        /// </summary>
        public PivotCacheRegistry Styles
        {
            get
            {
                if (this.styles == null)
                {
                    this.styles = new PivotCacheSet(this);
                }
                return this.styles;
            }
        }

        /// <summary>
        /// Charts and Pictures follow the same first-read pattern, creating a SlicerCacheStore and
        /// a SlicerCacheCollection3 bound to this document.
        /// </summary>
        public Drawing.ISlicerCacheNameMap Charts
        {
            get
            {
                if (this.charts == null)
                {
                    this.charts = new SlicerCacheStore(this);
                }
                return this.charts;
            }
        }

        public Drawing.ITimelineCacheList Pictures
        {
            get
            {
                if (this.pictures == null)
                {
                    this.pictures = new SlicerCacheCollection3(this);
                }
                return this.pictures;
            }
        }

        /// <summary>
        /// Scans the slicers of every cache in Charts.pv in list order and returns the first whose
        /// Name equals slicerName by string equality, which is ordinal and case-sensitive; null
        /// when none matches. Reading Charts here creates the store if it did not exist.
        /// </summary>
        Drawing.IDrawingSlicer Drawing.IDrawingWorkbook.auq(string slicerName)
        {
            Drawing.SlicerCacheListBase caches = this.Charts.pv;
            for (int i = 0; i < caches.Count; i++)
            {
                foreach (Slicer3 slicer in (object)((IList<Drawing.ISlicerCache2>)caches)[i].py as SlicerList)
                {
                    if (slicer.Name == slicerName)
                    {
                        return slicer;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Scans the drawing objects in Pictures.qe. An object whose qi is not a ShapeList is
        /// skipped, as is any shape that is not a ShapeItem, and the first ShapeItem whose Name
        /// equals shapeName exactly is returned, or null.
        /// </summary>
        Drawing.IShape2 Drawing.IDrawingWorkbook.aur(string shapeName)
        {
            Drawing.ISlicerCacheList items = this.Pictures.qe;
            for (int i = 0; i < items.Count; i++)
            {
                ShapeList shapes = (object)((IList<Drawing.DrawingObject>)items)[i].qi as ShapeList;
                if (shapes != null)
                {
                    foreach (Drawing.IShape2 shape in shapes)
                    {
                        ShapeItem item = (object)shape as ShapeItem;
                        if (item != null && item.Name == shapeName)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// BinaryPartMap through BlobF and StringTriples are plain holders: what is assigned is
        /// returned as is, with no lazy creation, so they stay null until something sets them.
        /// </summary>
        public Dictionary<string, byte[]> BinaryPartMap
        {
            get
            {
                return this.binaryPartMap;
            }
            set
            {
                this.binaryPartMap = value;
            }
        }

        public List<KeyValuePair<string, byte[]>> BinaryPartList1
        {
            get
            {
                return this.binaryPartList1;
            }
            set
            {
                this.binaryPartList1 = value;
            }
        }

        public List<KeyValuePair<string, byte[]>> BinaryPartList2
        {
            get
            {
                return this.binaryPartList2;
            }
            set
            {
                this.binaryPartList2 = value;
            }
        }

        public List<KeyValuePair<string, byte[]>> BinaryPartList3
        {
            get
            {
                return this.binaryPartList3;
            }
            set
            {
                this.binaryPartList3 = value;
            }
        }

        public NamedBinaryPart ExtraInfo
        {
            get
            {
                return this.extraInfo;
            }
            set
            {
                this.extraInfo = value;
            }
        }

        public byte[] BlobA
        {
            get
            {
                return this.blobA;
            }
            set
            {
                this.blobA = value;
            }
        }

        public byte[] BlobB
        {
            get
            {
                return this.blobB;
            }
            set
            {
                this.blobB = value;
            }
        }

        public byte[] BlobC
        {
            get
            {
                return this.blobC;
            }
            set
            {
                this.blobC = value;
            }
        }

        public byte[] BlobD
        {
            get
            {
                return this.blobD;
            }
            set
            {
                this.blobD = value;
            }
        }

        /// <summary>
        /// Unlike the other blobs, BlobE can be set only from inside the assembly.
        /// </summary>
        public byte[] BlobE
        {
            get
            {
                return this.blobE;
            }
            internal set
            {
                this.blobE = value;
            }
        }

        /// <summary>
        /// True only for a non-null, non-empty BlobA.
        /// </summary>
        public bool IsFinalized
        {
            get
            {
                byte[] array = this.BlobA;
                return array != null && array.Length != 0;
            }
        }

        /// <summary>
        /// HasBlobB to HasBlobE and the HasBlobF method use the same non-null, non-empty test as
        /// IsFinalized, each on its own blob.
        /// </summary>
        public bool HasBlobB
        {
            get
            {
                byte[] array = this.BlobB;
                return array != null && array.Length != 0;
            }
        }

        public bool HasBlobC
        {
            get
            {
                byte[] array = this.BlobC;
                return array != null && array.Length != 0;
            }
        }

        public bool HasBlobD
        {
            get
            {
                byte[] array = this.BlobD;
                return array != null && array.Length != 0;
            }
        }

        public bool HasBlobE
        {
            get
            {
                byte[] array = this.BlobE;
                return array != null && array.Length != 0;
            }
        }

        public byte[] BlobF
        {
            get
            {
                return this.blobF;
            }
            set
            {
                this.blobF = value;
            }
        }

        public bool HasBlobF()
        {
            byte[] array = this.BlobF;
            return array != null && array.Length != 0;
        }

        public List<StringTriple> StringTriples
        {
            get
            {
                return this.stringTriples;
            }
            set
            {
                this.stringTriples = value;
            }
        }

        /// <summary>
        /// The document-property strings and counts below are plain fields; ResetSession writes
        /// empty or zero values into most of them.
        /// </summary>
        public string ExtendedProperty0
        {
            get
            {
                return this.extendedProperty0;
            }
            set
            {
                this.extendedProperty0 = value;
            }
        }

        public string Category
        {
            get
            {
                return this.category;
            }
            set
            {
                this.category = value;
            }
        }

        public int MajorVersion
        {
            get
            {
                return this.majorVersion;
            }
            set
            {
                this.majorVersion = value;
            }
        }

        public int MinorVersion
        {
            get
            {
                return this.minorVersion;
            }
            set
            {
                this.minorVersion = value;
            }
        }

        public int BuildNumber
        {
            get
            {
                return this.buildNumber;
            }
            set
            {
                this.buildNumber = value;
            }
        }

        public int LanguageId
        {
            get
            {
                return this.languageId;
            }
            set
            {
                this.languageId = value;
            }
        }

        public string Keywords
        {
            get
            {
                return this.keywords;
            }
            set
            {
                this.keywords = value;
            }
        }

        public int PageCount
        {
            get
            {
                return this.pageCount;
            }
            set
            {
                this.pageCount = value;
            }
        }

        public string Format
        {
            get
            {
                return this.format;
            }
            set
            {
                this.format = value;
            }
        }

        public int WordCount
        {
            get
            {
                return this.wordCount;
            }
            set
            {
                this.wordCount = value;
            }
        }

        public int Paragraphs
        {
            get
            {
                return this.paragraphs;
            }
            set
            {
                this.paragraphs = value;
            }
        }

        public int LineCount
        {
            get
            {
                return this.lineCount;
            }
            set
            {
                this.lineCount = value;
            }
        }

        public int CharCount
        {
            get
            {
                return this.charCount;
            }
            set
            {
                this.charCount = value;
            }
        }

        public int SlideCount
        {
            get
            {
                return this.slideCount;
            }
            set
            {
                this.slideCount = value;
            }
        }

        public int NoteCount
        {
            get
            {
                return this.noteCount;
            }
            set
            {
                this.noteCount = value;
            }
        }

        public bool HiddenSlides
        {
            get
            {
                return this.hiddenSlides;
            }
            set
            {
                this.hiddenSlides = value;
            }
        }

        public string Manager
        {
            get
            {
                return this.manager;
            }
            set
            {
                this.manager = value;
            }
        }

        public string Company
        {
            get
            {
                return this.company;
            }
            set
            {
                this.company = value;
            }
        }

        public bool LinksUpToDate
        {
            get
            {
                return this.linksUpToDate;
            }
            set
            {
                this.linksUpToDate = value;
            }
        }

        public int Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        public bool IsTemplate
        {
            get
            {
                return this.isTemplate;
            }
            set
            {
                this.isTemplate = value;
            }
        }

        public string HyperlinkBase
        {
            get
            {
                return this.hyperlinkBase;
            }
            set
            {
                this.hyperlinkBase = value;
            }
        }

        public bool HasPictures
        {
            get
            {
                return this.hasPictures;
            }
            set
            {
                this.hasPictures = value;
            }
        }

        public string ContentStatus
        {
            get
            {
                return this.contentStatus;
            }
            set
            {
                this.contentStatus = value;
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                this.title = value;
            }
        }

        public string Subject
        {
            get
            {
                return this.subject;
            }
            set
            {
                this.subject = value;
            }
        }

        public string Author
        {
            get
            {
                return this.author;
            }
            set
            {
                this.author = value;
            }
        }

        public string Comments
        {
            get
            {
                return this.comments;
            }
            set
            {
                this.comments = value;
            }
        }

        public string LastSavedBy
        {
            get
            {
                return this.lastSavedBy;
            }
            set
            {
                this.lastSavedBy = value;
            }
        }

        public string RevisionText
        {
            get
            {
                return this.revisionText;
            }
            set
            {
                this.revisionText = value;
            }
        }

        public DateTime CreatedDate
        {
            get
            {
                return this.createdDate;
            }
            set
            {
                this.createdDate = value;
            }
        }

        public DateTime ModifiedDate
        {
            get
            {
                return this.modifiedDate;
            }
            set
            {
                this.modifiedDate = value;
            }
        }

        public DateTime PrintedDate
        {
            get
            {
                return this.printedDate;
            }
            set
            {
                this.printedDate = value;
            }
        }

        public string TemplateName
        {
            get
            {
                return this.templateName;
            }
            set
            {
                this.templateName = value;
            }
        }

        public string AppName
        {
            get
            {
                return this.appName;
            }
            set
            {
                this.appName = value;
            }
        }

        public string ExtendedProperty1
        {
            get
            {
                return this.extendedProperty1;
            }
            set
            {
                this.extendedProperty1 = value;
            }
        }

        public string ExtendedProperty2
        {
            get
            {
                return this.extendedProperty2;
            }
            set
            {
                this.extendedProperty2 = value;
            }
        }

        public string ExtendedProperty3
        {
            get
            {
                return this.extendedProperty3;
            }
            set
            {
                this.extendedProperty3 = value;
            }
        }

        public string ExtendedProperty4
        {
            get
            {
                return this.extendedProperty4;
            }
            set
            {
                this.extendedProperty4 = value;
            }
        }

        /// <summary>
        /// The same CellMap.IsEnabled flag that SetAutoRefresh reads on entry before it toggles
        /// calculation with SetCalcFlags.
        /// </summary>
        public bool EnableCalculation
        {
            get
            {
                return this.CellMap.IsEnabled;
            }
            set
            {
                this.CellMap.IsEnabled = value;
            }
        }

        /// <summary>
        /// The WorksheetCore created here is shared by CellMap, FormulaContext, Defaults and
        /// Layout, so touching any of them creates it along with this property.
        /// </summary>
        public WorksheetCore Protection
        {
            get
            {
                if (this.protection == null)
                {
                    this.protection = new WorksheetCore(this);
                }
                return this.protection;
            }
        }

        /// <summary>
        /// Explicit interface view that returns the same WorksheetCore as Protection.
        /// </summary>
        IWorkbookModel2 IWorkbook2.Protection
        {
            get
            {
                return this.Protection;
            }
        }

        public ICalcEngine CellMap
        {
            get
            {
                return this.Protection.Names;
            }
        }

        /// <summary>
        /// Created on first read as a StyleSourceHost bound to this document; GetService also hands
        /// out this object and its sr model.
        /// </summary>
        public WorkbookContext Events
        {
            get
            {
                if (this.events == null)
                {
                    this.events = new StyleSourceHost(this);
                }
                return this.events;
            }
        }

        public SheetContext<object> DefaultCache
        {
            get
            {
                if (this.defaultCache == null)
                {
                    this.defaultCache = new SheetContext<object>(this);
                }
                return this.defaultCache;
            }
            set
            {
                this.defaultCache = value;
            }
        }

        public SheetContext<object> AlternateCache
        {
            get
            {
                if (this.alternateCache == null)
                {
                    this.alternateCache = new SheetContext<object>(this);
                }
                return this.alternateCache;
            }
            set
            {
                this.alternateCache = value;
            }
        }

        public SheetContext<CellStyle> StyleCache
        {
            get
            {
                if (this.styleCache == null)
                {
                    this.styleCache = new SheetContext<CellStyle>(this);
                }
                return this.styleCache;
            }
            set
            {
                this.styleCache = value;
            }
        }

        public SheetContext<CellStyleOptions> BorderCache
        {
            get
            {
                if (this.borderCache == null)
                {
                    this.borderCache = new SheetContext<CellStyleOptions>(this);
                }
                return this.borderCache;
            }
            set
            {
                this.borderCache = value;
            }
        }

        public SheetContext<int> IntCache
        {
            get
            {
                if (this.intCache == null)
                {
                    this.intCache = new SheetContext<int>(this);
                }
                return this.intCache;
            }
            set
            {
                this.intCache = value;
            }
        }

        public SheetContext<CellFormat2> FillCache
        {
            get
            {
                if (this.fillCache == null)
                {
                    this.fillCache = new SheetContext<CellFormat2>(this);
                }
                return this.fillCache;
            }
            set
            {
                this.fillCache = value;
            }
        }

        public SheetContext<AlignmentRecord> FormatCache
        {
            get
            {
                if (this.formatCache == null)
                {
                    this.formatCache = new SheetContext<AlignmentRecord>(this);
                }
                return this.formatCache;
            }
            set
            {
                this.formatCache = value;
            }
        }

        /// <summary>
        /// FormulaContext, Defaults and Layout are not stored here; they return the Calculation,
        /// RangeFilter and RangeSorter objects held by Protection.
        /// </summary>
        public StringTable FormulaContext
        {
            get
            {
                return this.Protection.Calculation;
            }
        }

        public RichRunMap Defaults
        {
            get
            {
                return this.Protection.RangeFilter;
            }
        }

        public PhoneticMap Layout
        {
            get
            {
                return this.Protection.RangeSorter;
            }
        }

        /// <summary>
        /// Created on first read as a DataSourceManager; AddDataSource adds its named sources
        /// through it.
        /// </summary>
        public IDataSourceRegistry Printer
        {
            get
            {
                if (this.printer == null)
                {
                    this.printer = new DataSourceManager();
                }
                return this.printer;
            }
        }

        /// <summary>
        /// Created on first read; the sheet operations of this class go through this property, so
        /// they never meet a null collection.
        /// </summary>
        public SheetCollection Worksheets2
        {
            get
            {
                if (this.worksheets == null)
                {
                    this.worksheets = new SheetCollection(this);
                }
                return this.worksheets;
            }
        }

        /// <summary>
        /// Internal tab-sheet collection. GetSheets and GetAllSheets read its Count on every call,
        /// which creates it the first time.
        /// </summary>
        internal SheetCollection SheetTabs2
        {
            get
            {
                if (this.sheetTabs == null)
                {
                    this.sheetTabs = new SheetCollection(this);
                }
                return this.sheetTabs;
            }
        }

        /// <summary>
        /// Switching the active sheet clears the selected flag on the old sheet and sets it on the
        /// new one, then updates the view's active index. Assigning the same sheet does nothing.
        /// </summary>
        public Worksheet2 ActiveWorksheet2
        {
            get
            {
                return this.activeWorksheet;
            }
            set
            {
                if (this.activeWorksheet != value)
                {
                    if (this.activeWorksheet != null)
                    {
                        this.activeWorksheet.SheetView.l = false;
                    }
                    this.activeWorksheet = value;
                    if (this.activeWorksheet != null)
                    {
                        this.activeWorksheet.SheetView.l = true;
                    }
                    this.RefreshLayout();
                }
            }
        }

        /// <summary>
        /// The active index is a position in GetSheets(false), which includes tab sheets; it is -1
        /// when the active sheet is null or not found.
        /// </summary>
        public void RefreshLayout()
        {
            this.Views.aj = (int)this.GetSheets(false).ToList<Worksheet2>().IndexOf(this.ActiveWorksheet2);
            this.ClampViewFirstSheet();
        }

        /// <summary>
        /// Keeps the view's first visible tab (ai) from being past the active one (aj). With aj = 2
        /// and ai = 5, ai becomes 2. A negative aj makes the cast to uint wrap.
        /// </summary>
        private void ClampViewFirstSheet()
        {
            if ((long)this.Views.ai > this.Views.aj)
            {
                this.Views.ai = (uint)this.Views.aj;
            }
        }

        public bool IsCalculating
        {
            get
            {
                return this.Protection.IsProtected;
            }
            set
            {
                this.Protection.IsProtected = value;
            }
        }

        /// <summary>
        /// Always the last view in Views3, never the first.
        /// </summary>
        public WorkbookViewModel Views
        {
            get
            {
                return this.Views3.Items.Last<WorkbookViewModel>();
            }
        }

        /// <summary>
        /// An empty or missing view list is replaced by one default view, so Views always has a
        /// last element to return.
        /// </summary>
        public BookViewCollection Views3
        {
            get
            {
                if (this.views == null || this.views.Items.Count == 0)
                {
                    this.views = new BookViewCollection();
                    this.views.Items.Add(new WorkbookViewModel
                    {
                        XWindow = 0,
                        YWindow = 0,
                        WindowWidth = 14370U,
                        WindowHeight = 9585U
                    });
                }
                return this.views;
            }
            set
            {
                this.views = value;
            }
        }

        /// <summary>
        /// Falls back to the shared LicenseManager.Instance when no per-document manager is set in
        /// Clipboard.
        /// </summary>
        internal LicenseManager GetLicenseManager()
        {
            if (this.Clipboard != null)
            {
                return this.Clipboard;
            }
            return LicenseManager.Instance;
        }

        /// <summary>
        /// HasMacros, RecordCount and IsSigned read IsUsable, State and IsTimedOut from
        /// GetLicenseManager(), so a per-document manager in Clipboard takes precedence over the
        /// shared one.
        /// </summary>
        public bool HasMacros
        {
            get
            {
                return this.GetLicenseManager().IsUsable;
            }
        }

        public int RecordCount
        {
            get
            {
                return this.GetLicenseManager().State;
            }
        }

        /// <summary>
        /// Static: always reads the shared instance, ignoring any per-document manager.
        /// </summary>
        public static int DefaultMaxIterations
        {
            get
            {
                return LicenseManager.Instance.State;
            }
        }

        public bool IsSigned
        {
            get
            {
                return this.GetLicenseManager().IsTimedOut;
            }
        }

        /// <summary>
        /// Static like DefaultMaxIterations: it reads IsRejected from the shared instance only,
        /// never from a document's own manager.
        /// </summary>
        public static bool DefaultIterationEnabled
        {
            get
            {
                return LicenseManager.Instance.IsRejected;
            }
        }

        /// <summary>
        /// Each read of this getter lowers a counter on the license manager before reporting
        /// exhaustion, so reading it has a side effect and repeated reads change the result.
        /// </summary>
        public bool IsEncrypted
        {
            get
            {
                if (this.Clipboard != null)
                {
                    this.Clipboard.DecreaseCheckCount();
                    return this.Clipboard.IsCheckCountExhausted;
                }
                LicenseManager.Instance.DecreaseCheckCount();
                return LicenseManager.Instance.IsCheckCountExhausted;
            }
        }

        /// <summary>
        /// Each read lowers the retry counter before reporting; do not read it just to check state.
        /// </summary>
        public bool IsShared
        {
            get
            {
                if (this.Clipboard != null)
                {
                    this.Clipboard.DecreaseRetryCount();
                    return this.Clipboard.IsRetryCountExhausted;
                }
                LicenseManager.Instance.DecreaseRetryCount();
                return LicenseManager.Instance.IsRetryCountExhausted;
            }
        }

        /// <summary>
        /// These static helpers act on the shared LicenseManager.Instance, never on a manager
        /// stored in a document's Clipboard.
        /// </summary>
        internal static void SetCalcValue(string key, object value)
        {
            LicenseManager.Instance.SetLicense(key, value);
        }

        internal static bool HasCalcValue(string key)
        {
            return LicenseManager.Instance.IsInternalLicense(key);
        }

        internal static bool HasCalcObject(object value)
        {
            return LicenseManager.Instance.IsTrustedAssembly(value);
        }

        /// <summary>
        /// Adds a notice sheet, makes it the only selected and active sheet, and writes a message
        /// chosen from RecordCount and IsSigned into a bordered, centred, wrapped block.
        /// </summary>
        public void SetAutoRefresh(bool expired)
        {
            // Calculation is turned off for the duration and restored in finally only if it was on
            // at entry, so a failure midway leaves the earlier setting.
            bool calculationEnabled = this.CellMap.IsEnabled;
            if (calculationEnabled)
            {
                // Only when calculation was on: Protection is flushed through ClearUsedFonts, then
                // SetCalcFlags(false, false) stops calculation while the notice sheet is built.
                this.ClearUsedFonts();
                this.CellMap.SetCalcFlags(false, false);
            }
            try
            {
                // notify is false, so the calc engine is not told about the sheet's generated
                // name; the sheet is renamed just below.
                Worksheet2 sheet = this.AddSheet(-1, false, false);
                // The SheetIndex given by CreateSheet is replaced by the merged sheet count, which
                // already includes the new sheet; with two other sheets it becomes 3.
                sheet.SheetIndex = this.GetSheets(false).Count<Worksheet2>();
                if (this.Drawings.LockWindows)
                {
                    sheet.SheetView.e = true;
                }
                // The fixed name is applied only if no sheet has it yet; otherwise the generated
                // name stays.
                if (this.Worksheets2[LocalizedMessages.WordAtText] == null)
                {
                    sheet.SetName(LocalizedMessages.WordAtText);
                }
                foreach (Worksheet2 other in this.GetSheets(false))
                {
                    other.SheetView.l = false;
                }
                this.ActiveWorksheet2 = sheet;
                string text = null;
                // RecordCount 0 chooses between the expired and save-limit texts by the expired
                // argument; negative chooses by IsSigned; positive uses the default text.
                if (this.RecordCount == 0)
                {
                    if (expired)
                    {
                        text = avj.a(LocalizedMessages.WatermarkProductLicenseExpiredText);
                    }
                    else
                    {
                        text = avj.a(LocalizedMessages.WatermarkNoLicenseExceedSaveNumberText);
                    }
                }
                else if (this.RecordCount < 0)
                {
                    if (this.IsSigned)
                    {
                        text = avj.a(LocalizedMessages.WatermarkNoLicenseText);
                    }
                    else
                    {
                        text = avj.a(LocalizedMessages.WatermarkEvaluationLicenseExpiredText);
                    }
                }
                else
                {
                    text = avj.a(LocalizedMessages.WatermarkWorksheetNameText);
                }
                // The message cell (5, 3) is the first corner of the cleared range, so the text
                // sits inside the outlined block.
                CellRange5 range = new CellRange5(5, 3, 10, 16);
                sheet.ClearCells(range);
                sheet.SetCellString(5, 3, text, true, false);
                // Only the Border and Alignment parts are marked in appliedFlags, so those are the
                // two parts this format carries into SetRangesOutline.
                CellFormat4 cellFormat = new CellFormat4();
                cellFormat.Border = new BorderCollection();
                cellFormat.appliedFlags |= StyleParts.Border;
                BorderEdge edge = default(BorderEdge);
                edge.nbf = BorderLineStyle.MediumDashed;
                // Each edge carries a Style flag, and each side flag is set, so the dashed style
                // is applied on all four sides.
                ref BorderPartFlags edgeFlags = ref edge.nbd;
                edgeFlags |= BorderPartFlags.Style;
                // BorderEdge is a struct, so the Style flag has to be set on edge before these
                // four assignments; each slot receives its own copy, and a change to edge made
                // afterwards would not reach them.
                cellFormat.Border.nbb = edge;
                cellFormat.Border.nbc = edge;
                cellFormat.Border.naz = edge;
                cellFormat.Border.nba = edge;
                cellFormat.Border.nay |= BorderSides.Top;
                cellFormat.Border.nay |= BorderSides.Bottom;
                cellFormat.Border.nay |= BorderSides.Left;
                cellFormat.Border.nay |= BorderSides.Right;
                // Each alignment value below is paired with its AlignmentProperties bit in nat:
                // centred horizontally and vertically, with nax set to true.
                cellFormat.Alignment = new AlignmentInfo();
                cellFormat.appliedFlags |= StyleParts.Alignment;
                cellFormat.Alignment.nau = HorizontalAlignment.Center;
                cellFormat.Alignment.nav = VerticalAlignment.Center;
                cellFormat.Alignment.nax = true;
                cellFormat.Alignment.nat |= AlignmentProperties.HAlignment;
                cellFormat.Alignment.nat |= AlignmentProperties.VAlignment;
                cellFormat.Alignment.nat |= AlignmentProperties.WrapText;
                sheet.SetRangesOutline(new List<CellRange5>
                {
                    range
                }, cellFormat, true);
                sheet.SheetView.g = false;
            }
            finally
            {
                if (calculationEnabled)
                {
                    this.CellMap.SetCalcFlags(true, false);
                }
            }
        }

        public List<string> BuiltInDocumentProperties
        {
            get
            {
                return this.builtInDocumentProperties;
            }
        }

        /// <summary>
        /// Created on first read, unlike BuiltInDocumentProperties and PropertyLinks, which exist
        /// from construction.
        /// </summary>
        public List<EmbeddedObjectInfo> CustomDocumentProperties
        {
            get
            {
                if (this.customDocumentProperties == null)
                {
                    this.customDocumentProperties = new List<EmbeddedObjectInfo>();
                }
                return this.customDocumentProperties;
            }
        }

        public List<CustomWorkbookView> PropertyLinks
        {
            get
            {
                return this.propertyLinks;
            }
        }

        /// <summary>
        /// This is an iterator, so GetSheets runs only when enumeration begins, and the list
        /// reflects the sheets at that moment rather than at the call.
        /// </summary>
        IEnumerable<Worksheet3> IWorkbook2.GetWorksheets(bool includeLinked)
        {
            foreach (Worksheet2 sheet in this.GetSheets(includeLinked))
            {
                yield return sheet;
            }
        }

        /// <summary>
        /// Returns worksheets and tab sheets as one list. When tabs exist the result is ordered by
        /// SheetIndex, so worksheets and tabs interleave by that number; without tabs the worksheet
        /// order is kept as is.
        /// </summary>
        public IEnumerable<Worksheet2> GetSheets(bool includeLinked)
        {
            List<Worksheet2> sheets = new List<Worksheet2>();
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                sheets.Add(sheet);
                // With includeLinked, PreviousSheet and NextSheet of each entry follow it
                // directly; the later ordering sorts them by their own SheetIndex.
                if (includeLinked)
                {
                    // No duplicates are removed: a sheet that is both in the collection and the
                    // PreviousSheet or NextSheet of another entry appears twice in the result.
                    if (sheet.PreviousSheet != null)
                    {
                        sheets.Add(sheet.PreviousSheet);
                    }
                    if (sheet.NextSheet != null)
                    {
                        sheets.Add(sheet.NextSheet);
                    }
                }
            }
            if (this.SheetTabs2.Count > 0)
            {
                foreach (Worksheet2 tab in this.SheetTabs2)
                {
                    sheets.Add(tab);
                    if (includeLinked)
                    {
                        if (tab.PreviousSheet != null)
                        {
                            sheets.Add(tab.PreviousSheet);
                        }
                        if (tab.NextSheet != null)
                        {
                            sheets.Add(tab.NextSheet);
                        }
                    }
                }
                // OrderBy is stable, so entries with equal SheetIndex keep their collection order.
                return sheets.OrderBy(sheet => sheet.SheetIndex, new AscendingIntComparer()).ToList();
            }
            return sheets;
        }

        /// <summary>
        /// Same merge as GetSheets(false) but returns a List so callers can use IndexOf for
        /// positions in the merged order.
        /// </summary>
        public List<Worksheet2> GetAllSheets()
        {
            List<Worksheet2> sheets = new List<Worksheet2>();
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                sheets.Add(sheet);
            }
            if (this.SheetTabs2.Count > 0)
            {
                foreach (Worksheet2 tab in this.SheetTabs2)
                {
                    sheets.Add(tab);
                }
                return sheets.OrderBy(sheet => sheet.SheetIndex, new AscendingIntComparer()).ToList();
            }
            return sheets;
        }

        /// <summary>
        /// Returns Events.sr.MeasureTextHeight for the target, using GraphicsInfo and
        /// Printing.IsEnabled. ApplyPendingValues uses the result as the character width that turns
        /// stored points into pixels; reading Printing creates the holder if missing, so that test
        /// always reaches IsEnabled.
        /// </summary>
        public double MeasureWidth(RenderTarget target)
        {
            return this.Events.sr.MeasureTextHeight(target, this.GraphicsInfo, this.Printing != null && this.Printing.IsEnabled);
        }

        /// <summary>
        /// Walks worksheets only, not tab sheets, invalidating the Renderer of every pivot table on
        /// each.
        /// </summary>
        public void ResetTableFilters()
        {
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                foreach (PivotTableModel pivot in sheet.Conditions.Tables)
                {
                    pivot.Renderer.Invalidate();
                }
            }
        }

        /// <summary>
        /// Initialize and Restore forward to CellMap.BeginCalc and CellMap.EndCalc; nothing here
        /// checks that they are called in pairs.
        /// </summary>
        public void Initialize()
        {
            this.CellMap.BeginCalc();
        }

        public void Restore()
        {
            this.CellMap.EndCalc();
        }

        /// <summary>
        /// Also called by the Culture setter, after the style model has been reset and the culture
        /// refreshed.
        /// </summary>
        public void ClearState()
        {
            this.Protection.RefreshSheets();
        }

        /// <summary>
        /// Name and id are chosen before insertion: the id is one past the highest UsedRangeCount
        /// in use, so ids are not reused while a higher one exists.
        /// </summary>
        public Worksheet2 AddSheet(int index, bool notify = true, bool isChart = false)
        {
            // GenerateSheetName runs before GetMaxSheetId. Tab sheets are included in the id
            // search, so a new worksheet never takes an id that a tab sheet already holds.
            string sheetName = this.GenerateSheetName(isChart);
            int sheetId = this.GetMaxSheetId() + 1;
            return this.CreateSheet(index, sheetId, sheetName, notify);
        }

        /// <summary>
        /// Adds an existing sheet object. Its id becomes one past the highest in use; an index
        /// outside 0..Count appends.
        /// </summary>
        public Worksheet2 InsertSheet(int index, Worksheet2 sheet)
        {
            // Unlike CreateSheet, InsertSheet opens no calc scope, does not call Protection.Flush
            // before the insert, and always notifies CellMap of the name when CellMap exists. The
            // sheet's own UsedRangeCount is overwritten.
            sheet.UsedRangeCount = this.GetMaxSheetId() + 1;
            bool append = false;
            if (index < 0 || index > this.Worksheets2.Count)
            {
                index = this.Worksheets2.Count;
                append = true;
            }
            sheet.SheetIndex = this.ComputeSheetIndex(index, append);
            this.Worksheets2.Insert(index, sheet);
            if (this.ActiveWorksheet2 == null)
            {
                this.ActiveWorksheet2 = sheet;
                sheet.SheetView.l = true;
            }
            else
            {
                sheet.SheetView.l = false;
            }
            // Here the view's active index comes from ActiveWorksheet2.Index, while CreateSheet
            // takes the active sheet's position in GetAllSheets(); ClampViewFirstSheet then keeps
            // the first visible tab from passing it.
            this.Views.aj = this.ActiveWorksheet2.Index;
            this.ClampViewFirstSheet();
            if (this.CellMap != null)
            {
                this.CellMap.SetFunctionName(index, sheet.Name);
            }
            return sheet;
        }

        /// <summary>
        /// Runs inside a calc scope. SheetIndex is computed before the sheet is inserted because
        /// ComputeSheetIndex reads the collection as it is before the insert.
        /// </summary>
        public Worksheet2 CreateSheet(int index, int sheetId, string sheetName, bool notify = true)
        {
            // The scope from BeginScope(true, true) is disposed on every exit from this block,
            // including an exception thrown by any step inside.
            using (this.CellMap.BeginScope(true, true))
            {
                Worksheet2 sheet = new Worksheet2();
                bool append = false;
                if (index < 0 || index > this.Worksheets2.Count)
                {
                    index = this.Worksheets2.Count;
                    append = true;
                }
                sheet.SheetIndex = this.ComputeSheetIndex(index, append);
                // Flush runs before Insert so pending state is written while sheet positions are
                // still the old ones.
                this.Protection.Flush();
                this.Worksheets2.Insert(index, sheet);
                // The name and id are set only after Insert, so the sheet is already a member of
                // Worksheets2 when SetName runs.
                sheet.SetName(sheetName);
                sheet.UsedRangeCount = sheetId;
                if (this.ActiveWorksheet2 == null)
                {
                    this.ActiveWorksheet2 = sheet;
                    sheet.SheetView.l = true;
                }
                else
                {
                    sheet.SheetView.l = false;
                }
                // The view's active index is the active sheet's position in the merged
                // worksheet-and-tab order, not its worksheet index.
                this.Views.aj = this.GetAllSheets().IndexOf(this.ActiveWorksheet2);
                this.ClampViewFirstSheet();
                // notify = false skips telling the calc engine about the new name; SetAutoRefresh
                // uses this when adding its own sheet.
                if (notify && this.CellMap != null)
                {
                    this.CellMap.SetFunctionName(index, sheetName);
                }
                return sheet;
            }
        }

        /// <summary>
        /// Pads Worksheets2 with unnamed sheets until index exists, then names that sheet. Padding
        /// sheets bypass ComputeSheetIndex and id assignment.
        /// </summary>
        public Worksheet2 EnsureSheet(int index, string sheetName)
        {
            SheetCollection sheets = this.Worksheets2;
            // With two sheets and index 4, three blank sheets are added at positions 2, 3 and 4,
            // and only the one at 4 is named; the two padding sheets keep no name and no id.
            while (sheets.Count <= index)
            {
                sheets.Add(new Worksheet2());
            }
            Worksheet2 sheet = sheets[index];
            sheet.SetName(sheetName);
            return sheet;
        }

        /// <summary>
        /// Returns the SheetIndex for a sheet about to be inserted at position index among
        /// Worksheets2 and shifts every later entry in the merged sheet list up by one. With merged
        /// SheetIndex values 0,1,2 and insert before the second worksheet, the new sheet gets 1 and
        /// the old 1 and 2 become 2 and 3.
        /// </summary>
        internal int ComputeSheetIndex(int index, bool append)
        {
            // The merged list is read before the new sheet exists, so every position and
            // SheetIndex used below belongs to the current sheets.
            List<Worksheet2> allSheets = this.GetAllSheets();
            // On an empty collection or an append the new index is one past the last merged entry,
            // or -1 when there are no sheets at all; nothing is shifted.
            if (this.Worksheets2.Count == 0 | append)
            {
                if (allSheets.Count != 0)
                {
                    // With worksheets at SheetIndex 0 and 1 and a tab at 2, an appended sheet gets
                    // 3 and therefore sorts after the tab in the merged order.
                    return allSheets[allSheets.Count - 1].SheetIndex + 1;
                }
                return -1;
            }
            int sheetIndex = -1;
            int position = allSheets.Count;
            if (index < this.Worksheets2.Count)
            {
                Worksheet2 current = this.Worksheets2[index];
                position = allSheets.IndexOf(current);
                sheetIndex = current.SheetIndex;
            }
            else
            {
                // Inserting at Count without append places the sheet right after the last
                // worksheet, which may still lie before tab entries; those tab entries are
                // shifted.
                Worksheet2 last = this.Worksheets2[this.Worksheets2.Count - 1];
                // With worksheets at SheetIndex 0 and 1 and one tab at 2, position becomes 2 and
                // the new index 2, and the tab's SheetIndex moves to 3.
                position = allSheets.IndexOf(last) + 1;
                sheetIndex = last.SheetIndex + 1;
            }
            // Shifting starts at the merged position so SheetIndex stays unique and ordered across
            // worksheets and tabs.
            for (int i = position; i < allSheets.Count; i++)
            {
                allSheets[i].SheetIndex = allSheets[i].SheetIndex + 1;
            }
            return sheetIndex;
        }

        /// <summary>
        /// Removes the worksheet at index along with its table names, slicer caches bound to its
        /// tables, and signature lines drawn on it. An index out of range does nothing.
        /// </summary>
        public void RemoveSheet(int index)
        {
            using (this.CellMap.BeginScope(true, true))
            {
                if (index >= 0 && index < this.Worksheets2.Count)
                {
                    // The list holds positions of visible worksheets; Remove takes out the value
                    // index, so removal is refused when the sheet being removed is the only
                    // visible one left.
                    List<int> visibleSheets = this.GetSheetIds();
                    // With a visible sheet at 0 and a hidden one at 1, the list is [0]: removing
                    // sheet 0 empties it and throws, while removing sheet 1 leaves [0] and goes
                    // ahead. With no visible sheet at all, any removal throws.
                    visibleSheets.Remove(index);
                    if (visibleSheets.Count == 0)
                    {
                        throw new InvalidOperationException(LocalizedMessages.ExceptionNoVisibleSheet);
                    }
                    Worksheet2 sheet = this.Worksheets2[index];
                    // The name is kept for RegisterFunction, which runs after the sheet has
                    // already left the collection.
                    string sheetName = sheet.Name;
                    HashSet<int> tableIds = new HashSet<int>();
                    foreach (TableDefinition table in sheet.Tables.Tables)
                    {
                        // Only non-negative table ids are collected; slicer caches with a negative
                        // pz are never matched.
                        if (table.Id >= 0)
                        {
                            tableIds.Add(table.Id);
                        }
                        // Every table name is removed from CellMap.Names, including tables whose
                        // id is negative and was not collected.
                        this.CellMap.Names.RemoveName(table.Name);
                    }
                    if (this.charts != null)
                    {
                        // Walks backward because matching caches are removed from the list being
                        // walked.
                        for (int i = this.charts.pv.Count - 1; i >= 0; i--)
                        {
                            Drawing.ISlicerCache2 cache = ((IList<Drawing.ISlicerCache2>)this.charts.pv)[i];
                            if (cache.pz >= 0 && tableIds.Contains(cache.pz))
                            {
                                this.CellMap.Names.RemoveName(cache.pw);
                                this.charts.pv.Remove(cache);
                            }
                        }
                    }
                    foreach (Cryptography.WorkbookSignature signature in this.SignatureManager)
                    {
                        if (signature.ForSignatureLine)
                        {
                            Drawing.SignatureShape signatureLine = signature.Line;
                            // Signature lines already pending removal are left alone; others lying
                            // on this sheet's shapes are marked, and e() below applies the marks.
                            if (signatureLine.d != Drawing.SignatureShape.SignaturesCollectionSynchronizationState.PendingRemove)
                            {
                                foreach (Drawing.Shape2 shape in sheet.Shapes)
                                {
                                    if ((object)signatureLine == (object)shape)
                                    {
                                        signatureLine.d = Drawing.SignatureShape.SignaturesCollectionSynchronizationState.PendingRemove;
                                    }
                                }
                            }
                        }
                    }
                    this.SignatureManager.RemovePendingLines();
                    // The active sheet moves before removal: to the previous sheet when removing
                    // the last one, otherwise to the next one, and to null when this is the only
                    // worksheet.
                    if (this.ActiveWorksheet2.Index == index)
                    {
                        if (this.Worksheets2.Count == 1)
                        {
                            this.ActiveWorksheet2 = null;
                        }
                        else if (index == this.Worksheets2.Count - 1)
                        {
                            this.ActiveWorksheet2 = this.Worksheets2[index - 1];
                        }
                        else
                        {
                            this.ActiveWorksheet2 = this.Worksheets2[index + 1];
                        }
                    }
                    // Removal comes after the active-sheet change so Worksheets2[index ± 1] above
                    // still refers to the neighbours of the removed sheet.
                    this.Worksheets2.RemoveAt(index);
                    // RefreshLayout recomputes the view's active index from the merged order now
                    // that the sheet is gone.
                    this.RefreshLayout();
                    if (this.CellMap != null)
                    {
                        // The engine receives the removed sheet's name and the position it used to
                        // have.
                        this.CellMap.RegisterFunction(sheetName, index);
                    }
                }
            }
        }

        /// <summary>
        /// Starts from 0, so with no sheets, or only ids of 0 or below, the result is 0 and
        /// AddSheet's next id is 1. Tab sheets are included through GetSheets(false).
        /// </summary>
        public int GetMaxSheetId()
        {
            int maxId = 0;
            foreach (Worksheet2 sheet in this.GetSheets(false))
            {
                if (sheet.UsedRangeCount > maxId)
                {
                    maxId = sheet.UsedRangeCount;
                }
            }
            return maxId;
        }

        /// <summary>
        /// Highest table id over worksheets only; because the search starts from 0, negative ids
        /// never lower the result and a workbook without tables gives 0.
        /// </summary>
        public int GetVersion()
        {
            int maxId = 0;
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                foreach (TableDefinition table in sheet.Tables.Tables)
                {
                    if (table.Id > maxId)
                    {
                        maxId = table.Id;
                    }
                }
            }
            return maxId;
        }

        /// <summary>
        /// Counters advance only on a name clash, so after "Sheet3" is taken the next call still
        /// tries "Sheet3" first and only then moves on. Chart and sheet names use separate
        /// counters.
        /// </summary>
        private string GenerateSheetName(bool isChart = false)
        {
            // Only Worksheets2 is searched for a clash. With Sheet1 and Sheet2 taken and the
            // counter at 1, the loop moves the counter to 3 and returns "Sheet3", leaving the
            // counter at 3.
            while (true)
            {
                string sheetName = null;
                if (isChart)
                {
                    sheetName = "Chart" + this.nextChartNumber.ToString();
                }
                else
                {
                    sheetName = "Sheet" + this.nextSheetNumber.ToString();
                }
                // The lookup by name returns null when no sheet has it; a free name is returned
                // without advancing the counter.
                if (this.Worksheets2[sheetName] == null)
                {
                    return sheetName;
                }
                if (isChart)
                {
                    this.nextChartNumber++;
                }
                else
                {
                    this.nextSheetNumber++;
                }
            }
        }

        /// <summary>
        /// Forwards to CellMap.SetBlocking; the IsReadOnly property keeps a separate field and is
        /// not changed here.
        /// </summary>
        public void SetReadOnly(bool value)
        {
            this.CellMap.SetBlocking(value);
        }

        /// <summary>
        /// Forwards to CellMap.Suspend and returns.
        /// </summary>
        public void FlushPendingUpdates()
        {
            this.CellMap.Suspend();
        }

        internal string LocaleTag
        {
            get
            {
                return this.localeTag;
            }
            set
            {
                this.localeTag = value;
            }
        }

        /// <summary>
        /// Clears formula ids on every sheet, then rebuilds styles when not loading or when the
        /// locale tag differs from "1.0". Pending column widths are applied only after a load with
        /// printing enabled, and then set to null so they are applied once.
        /// </summary>
        public void SetAutoCalc(bool loaded)
        {
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                // Each worksheet's ChartObjects gets UpdateFormulaIds(null), whatever the loaded
                // argument is.
                sheet.ChartObjects.UpdateFormulaIds(null);
            }
            // A new document (loaded false) always refreshes. A loaded one refreshes when
            // LocaleTag is, for example, "2.0", but not when it is null, empty or "1.0".
            if (!loaded || (!string.IsNullOrEmpty(this.LocaleTag) && this.LocaleTag != "1.0"))
            {
                this.Events.RefreshCulture();
            }
            if (loaded && this.Printing.IsEnabled && this.PendingValues.Count > 0)
            {
                this.ApplyPendingValues();
                this.PendingValues = null;
            }
        }

        /// <summary>
        /// Widths are stored in points keyed by sheet name and converted to pixels with the current
        /// character width; entries for sheets that no longer exist are ignored.
        /// </summary>
        private void ApplyPendingValues()
        {
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                if (this.PendingValues.ContainsKey(sheet.Name))
                {
                    AnchorCollection<double> widths = this.PendingValues[sheet.Name];
                    if (widths != null)
                    {
                        foreach (RangeEntry<double> entry in (IEnumerable<RangeEntry<double>>)widths)
                        {
                            // The character width is measured again for every entry, from PageInfo
                            // and the current GraphicsInfo, rather than once per sheet.
                            double charWidth = this.MeasureWidth(this.PageInfo);
                            // Each run passes entry.iuz, the span iva - iuz, and ivb converted
                            // from points with that width, so the stored width values themselves
                            // stay in points.
                            sheet.Columns.ApplyHeight(entry.iuz, entry.iva - entry.iuz, RowModel.PointsToPixels(entry.ivb, charWidth, false));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexes are remapped through Protection, Events.als runs, and the selection is restored
        /// last from the names SaveSheetSelection recorded; without an earlier SaveSheetSelection
        /// call, UniqueNames may be empty and every sheet ends deselected.
        /// </summary>
        public void Compact()
        {
            this.Protection.RemapIndexes(true);
            this.Events.als(true, false);
            this.RestoreSheetSelection();
        }

        /// <summary>
        /// Sheets whose names are not in UniqueNames are deselected, so a rename between save and
        /// restore loses selection.
        /// </summary>
        private void RestoreSheetSelection()
        {
            // SaveSheetSelection records only Worksheets2, while this walks tab sheets too, so a
            // tab sheet ends selected only if its name matches a recorded worksheet name, ignoring
            // case.
            foreach (Worksheet2 sheet in this.GetSheets(false))
            {
                bool selected = this.UniqueNames.Contains(sheet.Name);
                sheet.SheetView.l = selected;
            }
        }

        /// <summary>
        /// Records selected sheet names in UniqueNames, compared ignoring case; Compact later
        /// restores selection from this set.
        /// </summary>
        public void SaveSheetSelection()
        {
            HashSet<string> selectedNames = this.UniqueNames;
            selectedNames.Clear();
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                if (sheet.SheetView.l)
                {
                    selectedNames.Add(sheet.Name);
                }
            }
        }

        public CellFormat4 GetSheetFormat(int index)
        {
            return this.Events.sr.GetFormatAt(index);
        }

        /// <summary>
        /// Despite their names, GetSheetCount, SetPropertyValue, RemoveProperty, GetProperty,
        /// SetProperty, HasProperty and GetSheetName(int) all work on the named-style store held by
        /// Events.
        /// </summary>
        public int GetSheetCount()
        {
            return this.Events.CountNamedStyles();
        }

        public void SetPropertyValue(string key, CellFormatState state)
        {
            this.Events.SetNamedStyle(key, state);
        }

        public bool RemoveProperty(string key)
        {
            return this.Events.RemoveNamedStyle(key);
        }

        /// <summary>
        /// Worksheets only; each sheet runs its own RefreshLayout, and tab sheets are not touched.
        /// </summary>
        public void Reload()
        {
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                sheet.RefreshLayout();
            }
        }

        public void FlushCache()
        {
            this.CellMap.ClearCache();
        }

        public void Close()
        {
            this.Worksheets2.ResetIndex();
        }

        public CellFormatState GetProperty(string key)
        {
            return this.Events.GetNamedStyle(key);
        }

        public CellFormatState GetProperty(int index)
        {
            return this.Events.GetNamedStyleAt(index);
        }

        /// <summary>
        /// A null state uses the style at index 0. The font index is reset to -1 before storing.
        /// </summary>
        public bool SetProperty(string key, CellFormatState state)
        {
            if (state == null)
            {
                state = this.GetProperty(0);
            }
            state.FormatCodeText = key;
            state.FontIndex = -1;
            return this.Events.AddNamedStyle(state);
        }

        public bool HasProperty(string key)
        {
            return this.Events.HasNamedStyle(key);
        }

        /// <summary>
        /// Uses the document Culture; GetDefinedName makes the same aky call with FormatContext.e
        /// instead.
        /// </summary>
        public TextFormatter GetNames(string formatCode)
        {
            return this.Events.NumberFormats.aky(formatCode, this.Culture);
        }

        /// <summary>
        /// Returns positions in Worksheets2, not sheet ids: for sheets that are Visible, Hidden,
        /// Visible the result is [0, 2]. Any Visibility other than Visible is left out.
        /// </summary>
        public List<int> GetSheetIds()
        {
            List<int> visibleSheets = new List<int>();
            for (int i = 0; i < this.Worksheets2.Count; i++)
            {
                if (this.Worksheets2[i].Visible == Visibility.Visible)
                {
                    visibleSheets.Add(i);
                }
            }
            return visibleSheets;
        }

        /// <summary>
        /// Converts stored row heights and column widths from points to pixels. When charWidth is
        /// null it is measured from the default format's font, by the printing path when printing
        /// is enabled.
        /// </summary>
        public void ApplyDefaultWidth(double? charWidth)
        {
            if (!charWidth.HasValue)
            {
                // When no width is passed, format 0 of Events.sr supplies the font whose width is
                // measured.
                CellFormat4 defaultFormat = this.Events.sr.GetFormatAt(0);
                if (this.Printing != null && this.Printing.IsEnabled)
                {
                    // Both branches measure for RenderTarget.Screen; only the metric function
                    // differs with Printing.IsEnabled.
                    charWidth = new double?(FontMetrics.GetFontWidth(defaultFormat.Font.ncu, defaultFormat.Font.r, RenderTarget.Screen));
                }
                else
                {
                    charWidth = new double?(FontMetrics.ComputeFontWidth(defaultFormat.Font.ncu, defaultFormat.Font.r, RenderTarget.Screen));
                }
            }
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                // The override set is snapshotted and cleared before reinsertion so converted
                // values do not mix with unconverted ones.
                AnchorCollection<double> rowHeights = sheet.Rows.HeightOverrideValue.Copy();
                sheet.Rows.HeightOverrideValue.TrimExcess();
                // Row heights convert with -1 instead of the character width; only the column
                // widths below use charWidth.
                sheet.DefaultRowHeight4 = FontMetrics.PointsToPixels(rowHeights.DefaultValue, -1);
                // IsLocked is only ever set to true here; a later call with matching heights does
                // not clear it.
                if (sheet.DefaultRowHeight4 != sheet.Rows.DefaultRowHeight)
                {
                    sheet.Rows.IsLocked = true;
                }
                foreach (RangeEntry<double> entry in (IEnumerable<RangeEntry<double>>)rowHeights)
                {
                    double height = FontMetrics.PointsToPixels(entry.ivb, -1);
                    sheet.Rows.HeightOverrideValue.SetRun(new RangeEntry<double>
                    {
                        iuz = entry.iuz,
                        iva = entry.iva,
                        ivb = height
                    }, true);
                }
                AnchorCollection<double> columnWidths = sheet.Columns.HeightOverrides.Copy();
                sheet.Columns.HeightOverrides.TrimExcess();
                sheet.ColumnWidthPoints = FontMetrics.FromPixelWidth(columnWidths.DefaultValue, charWidth.Value, sheet.Columns.IsHidden);
                foreach (RangeEntry<double> entry in (IEnumerable<RangeEntry<double>>)columnWidths)
                {
                    // Columns.IsHidden is read here before it is reassigned at the end of this
                    // sheet's pass, so the conversions use the flag as it was before this call.
                    double width = RowModel.PointsToPixels(entry.ivb, charWidth.Value, sheet.Columns.IsHidden);
                    sheet.Columns.HeightOverrides.SetRun(new RangeEntry<double>
                    {
                        iuz = entry.iuz,
                        iva = entry.iva,
                        ivb = width
                    }, true);
                }
                // The flags record whether the converted defaults still equal the collection
                // defaults.
                sheet.Rows.IsHidden = (sheet.DefaultRowHeight4 == sheet.Rows.DefaultRowHeight);
                sheet.Columns.IsHidden = (sheet.ColumnWidthPoints == sheet.Columns.DefaultRowHeight);
            }
        }

        IList<IWorksheet2> IWorkbookDocument.Worksheets
        {
            get
            {
                return this.Worksheets2;
            }
        }

        IList<IWorksheet2> IWorkbookDocument.SheetTabs
        {
            get
            {
                return this.SheetTabs2;
            }
        }

        IWorksheet2 IWorkbookDocument.ActiveSheet
        {
            get
            {
                return this.ActiveWorksheet2;
            }
            set
            {
                // The as cast turns any value that is not a Worksheet2 into null, which clears the
                // active sheet instead of throwing.
                this.ActiveWorksheet2 = (object)value as Worksheet2;
            }
        }

        /// <summary>
        /// Returns Events.sr.NameTable; RemoveName casts it to WorkbookContext2, so that is the
        /// type it has to hold there.
        /// </summary>
        public object Metadata
        {
            get
            {
                return this.Events.sr.NameTable;
            }
        }

        /// <summary>
        /// Returns the count of ExternalReferences; the 1-based book numbers accepted by the
        /// IWorkbook3 members below run from 1 up to this value.
        /// </summary>
        public int ActiveSheetIndex
        {
            get
            {
                return this.ExternalReferences.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.isReadOnly;
            }
            set
            {
                this.isReadOnly = value;
            }
        }

        Worksheet4 IWorkbook3.ActiveWorksheet
        {
            get
            {
                if (this.ActiveWorksheet2 == null)
                {
                    return null;
                }
                return this.ActiveWorksheet2.ChartObjects;
            }
        }

        bool IWorkbook3.IsProtected
        {
            get
            {
                return this.Connections.Enabled;
            }
        }

        IWorksheetCollection2 IWorkbook3.Worksheets
        {
            get
            {
                return this.Worksheets2;
            }
        }

        IWorksheetCollection2 IWorkbook3.SheetTabs
        {
            get
            {
                return this.SheetTabs2;
            }
        }

        /// <summary>
        /// bookIndex is 1-based; only the upper bound is checked, so callers must pass at least 1.
        /// An empty sheetName looks the name up at book level.
        /// </summary>
        CellReference IWorkbook3.AddSheet(int bookIndex, string sheetName, string definedName)
        {
            if (bookIndex > this.ExternalReferences.Count)
            {
                return new CellReference
                {
                    Flags = CellReferenceFlags.Error
                };
            }
            CellFormat5 name = null;
            if (string.IsNullOrEmpty(sheetName))
            {
                name = this.ExternalReferences[bookIndex - 1].FindDefinedName(definedName);
            }
            else
            {
                Worksheet2 sheet = this.ExternalReferences[bookIndex - 1].GetSheetByName(sheetName);
                if (sheet != null)
                {
                    name = sheet.Formulas.FindName(definedName);
                }
            }
            // name stays null when the book, sheet or defined name is not found; ParseName
            // receives it either way, and the 1-based book number is stamped on whatever reference
            // it returns.
            CellReference reference = this.CellMap.ParseName(name);
            reference.SheetIndex = bookIndex;
            return reference;
        }

        CellReference IWorkbook3.AddSheetFromTemplate(int bookIndex, string tableName, TableArea area, string firstColumn, string lastColumn, out int startRow, out int rowCount)
        {
            // Delegates to the linked workbook's GetTableRange with the same arguments and out
            // values, then sets SheetIndex to the 1-based book number so the caller sees which
            // link the range came from.
            CellReference reference = this.ExternalReferences[bookIndex - 1].Workbook.GetTableRange(tableName, area, firstColumn, lastColumn, out startRow, out rowCount);
            reference.SheetIndex = bookIndex;
            return reference;
        }

        bool IWorkbook3.IsNameValid(int bookIndex, string sheetName, string definedName)
        {
            if (bookIndex > this.ExternalReferences.Count)
            {
                return false;
            }
            // The lookup mirrors IWorkbook3.AddSheet: book-level names when sheetName is empty,
            // otherwise the names on that sheet of the linked book; anything not found gives
            // false.
            if (string.IsNullOrEmpty(sheetName))
            {
                if (this.ExternalReferences[bookIndex - 1].FindDefinedName(definedName) != null)
                {
                    return true;
                }
            }
            else
            {
                Worksheet2 sheet = this.ExternalReferences[bookIndex - 1].GetSheetByName(sheetName);
                if (sheet != null && sheet.Formulas.FindName(definedName) != null)
                {
                    return true;
                }
            }
            return false;
        }

        private string GetExternalDirectory(int index)
        {
            // index is 0-based here; a null DirectoryName becomes empty, which ResolveExternalPath
            // then joins to this workbook's Path.
            string externalPath = this.ExternalReferences[index].DirectoryName ?? string.Empty;
            return this.ResolveExternalPath(externalPath);
        }

        /// <summary>
        /// Makes a link path absolute against this workbook. A rooted path that is not just a
        /// separator is returned unchanged. A separator-rooted path gets this workbook's root, and
        /// a relative path is joined to Path.
        /// </summary>
        private string ResolveExternalPath(string externalPath)
        {
            if (externalPath == null)
            {
                return string.Empty;
            }
            // Six characters are dropped: the five of the prefix and the one that follows it.
            if (externalPath.StartsWith("file:", StringComparison.Ordinal))
            {
                externalPath = externalPath.Substring(6);
            }
            string root = string.Empty;
            if (!string.IsNullOrEmpty(externalPath))
            {
                root = PathHelper.GetRoot(externalPath);
            }
            if (!string.IsNullOrEmpty(root))
            {
                if (root != PathHelper.DirectorySeparator.ToString())
                {
                    return externalPath;
                }
                // A separator-rooted path is only re-rooted when this workbook has a drive-style
                // root; otherwise it is returned unchanged.
                string ownRoot = PathHelper.GetRoot(this.Path);
                if (string.IsNullOrEmpty(ownRoot) || ownRoot == PathHelper.DirectorySeparator.ToString())
                {
                    return externalPath;
                }
                return PathHelper.Combine(ownRoot, externalPath.Substring(1));
            }
            // Relative paths, including the empty string, are joined to Path, with a null Path
            // treated as empty.
            return PathHelper.Combine(this.Path ?? string.Empty, externalPath);
        }

        /// <summary>
        /// Builds the book part of a reference for link index (0-based). With npf set, only the
        /// bare name is used, and a bracketed reference is empty when the sheet name equals the
        /// book name and that book's first sheet. Otherwise the name is joined to the link's
        /// resolved directory.
        /// </summary>
        public string GetSheetRef(int index, bool bracketed, string sheetName)
        {
            // index is a 0-based position in ExternalReferences here, unlike the 1-based book
            // numbers the IWorkbook3 members take.
            string bookName = this.ExternalReferences[index].FileName;
            if (this.ExternalReferences[index].Flag)
            {
                if (bracketed)
                {
                    WorkbookBuilder reference = this.ExternalReferences[index];
                    // For a link with Flag set whose file name is Book2 and whose first sheet is
                    // also named Book2, a bracketed request for sheet Book2 gives an empty string,
                    // while a request for sheet Data gives "[Book2]".
                    if (sheetName == bookName && reference.GetSheetCount() > 0 && sheetName == reference.GetSheetName(0))
                    {
                        return string.Empty;
                    }
                    return "[" + bookName + "]";
                }
                return bookName;
            }
            if (bracketed)
            {
                bookName = "[" + bookName + "]";
            }
            // The directory comes from the link's DirectoryName, resolved against this workbook
            // through GetExternalDirectory.
            return PathHelper.Combine(this.GetExternalDirectory(index), bookName);
        }

        /// <summary>
        /// A negative book index means this workbook; its Name is returned, or null when the name
        /// is empty.
        /// </summary>
        string IWorkbook3.GetSheetName(int bookIndex, string sheetName)
        {
            if (bookIndex < 0)
            {
                if (!string.IsNullOrEmpty(this.Name))
                {
                    return this.Name;
                }
                return null;
            }
            return this.GetSheetRef(bookIndex, true, sheetName);
        }

        /// <summary>
        /// Takes a 1-based book index; out-of-range values give null instead of throwing.
        /// </summary>
        private WorkbookBuilder GetExternalReference(int bookIndex)
        {
            bookIndex--;
            if (bookIndex < 0 || bookIndex >= this.ExternalReferences.Count)
            {
                return null;
            }
            return this.ExternalReferences[bookIndex];
        }

        IWorksheet3 IWorkbook3.GetNamedItem(int bookIndex, string sheetName)
        {
            // Null when the book number is out of range, when the linked book has no sheet of that
            // name, or when that sheet's ChartObjects is null.
            return this.GetExternalReference(bookIndex)?.GetSheetByName(sheetName)?.ChartObjects;
        }

        int IWorkbook3.GetSheetIndex(int bookIndex, string sheetName)
        {
            // -1 when the book number is out of range; otherwise whatever the linked book's
            // GetSheetIndex returns for the name.
            return this.GetExternalReference(bookIndex)?.GetSheetIndex(sheetName) ?? -1;
        }

        public string GetSheetNameAt(int bookIndex, int sheetIndex)
        {
            return this.GetExternalReference(bookIndex)?.GetSheetName(sheetIndex);
        }

        /// <summary>
        /// Copies link bookIndex (1-based) into target unless target already has a link with the
        /// same path. Returns the 1-based index in target, or bookIndex unchanged when it is past
        /// this workbook's links.
        /// </summary>
        public int SetSheetValue(int bookIndex, object target)
        {
            if (bookIndex > this.ExternalReferences.Count)
            {
                return bookIndex;
            }
            // The bracketed path with an empty sheet name is what identifies the link in target;
            // add is false, so the search itself never appends a link to target.
            string bookPath = this.GetSheetRef(bookIndex - 1, true, string.Empty);
            int existing = ((SpreadsheetDocument)target).FindOrAddSheet(bookPath, false);
            if (existing >= 0)
            {
                // A found link is reported 1-based: a match at position 0 returns 1.
                return existing + 1;
            }
            WorkbookBuilder copy = this.ExternalReferences[bookIndex - 1].Clone();
            // When Clone returns null, nothing is added and the value returned is target's
            // existing link count.
            if (copy != null)
            {
                ((SpreadsheetDocument)target).ExternalReferences.Add(copy);
                // The computed path is stored in the copy's Password property, the same property
                // FindOrAddSheet fills with the path of a new link.
                copy.Password = bookPath;
            }
            return ((SpreadsheetDocument)target).ExternalReferences.Count;
        }

        int IWorkbook3.FindSheetIndex(string bookPath)
        {
            return this.FindOrAddSheet(bookPath, true);
        }

        /// <summary>
        /// Returns the 0-based position of a link whose resolved path equals bookPath, or -1 when
        /// add is false. With add, a new empty link is appended and its stored path is made
        /// relative to Path when it lies under it.
        /// </summary>
        public int FindOrAddSheet(string bookPath, bool add)
        {
            // The directory part is resolved against this workbook before comparing, the same
            // resolution GetSheetRef applies to each stored link.
            string fileName = PathHelper.GetFileName(bookPath);
            bookPath = PathHelper.Combine(this.ResolveExternalPath(PathHelper.GetDirectory(bookPath)), fileName);
            for (int i = 0; i < this.ExternalReferences.Count; i++)
            {
                // Each link is compared by its unbracketed, resolved path with string equality,
                // which is ordinal and case-sensitive; the first equal link wins.
                if (this.GetSheetRef(i, false, null) == bookPath)
                {
                    return i;
                }
            }
            if (!add)
            {
                return -1;
            }
            // The new link wraps an empty document that shares Options; its null culture falls
            // back to FormatContext.f in the constructor.
            WorkbookBuilder reference = new WorkbookBuilder(new SpreadsheetDocument(this.Options, null));
            if (!string.IsNullOrEmpty(this.Path) && bookPath.StartsWith(this.Path))
            {
                // If the resolved path is C:\books\sub\a.xlsx and Path is C:\books, the path
                // stored is sub\a.xlsx.
                bookPath = bookPath.Substring(this.Path.Length);
                // The leftover separator after removing Path is dropped so the stored path is
                // relative, in either separator style.
                if (bookPath.StartsWith("\\") || bookPath.StartsWith("/"))
                {
                    bookPath = bookPath.Substring(1);
                }
            }
            reference.Password = bookPath;
            this.ExternalReferences.Add(reference);
            return this.ExternalReferences.Count - 1;
        }

        /// <summary>
        /// Creates and inserts a new sheet through AddSheet every time it is called; it never looks
        /// up an existing sheet.
        /// </summary>
        IWorksheet2 IWorkbookDocument.GetSheet(int index, bool notify, bool isChart)
        {
            return this.AddSheet(index, notify, isChart);
        }

        /// <summary>
        /// Accepts only "[n]!name" with n a positive invariant-culture integer and a non-empty
        /// name. "[2]!Sheet1" gives (2, "Sheet1"); "[0]!A", "[x]!A", "[2]!" and "Sheet1" give null.
        /// </summary>
        private static SheetReference ParseSheetReference(string text)
        {
            if (string.IsNullOrEmpty(text) || text[0] != '[')
            {
                return null;
            }
            // The first "]!" in the text is used, so in "[2]!a]!b" the sheet name is "a]!b".
            int end = text.IndexOf("]!", StringComparison.Ordinal);
            // end must be past the opening bracket with at least one digit between, and leave room
            // for a name after "]!".
            if (end <= 1 || end >= text.Length - 1)
            {
                return null;
            }
            int bookIndex;
            // NumberStyles.Integer allows surrounding white space and a leading sign, so "[ +2
            // ]!A" also parses as book 2.
            if (!int.TryParse(text.Substring(1, end - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out bookIndex))
            {
                return null;
            }
            if (bookIndex <= 0)
            {
                return null;
            }
            string sheetName = text.Substring(end + 2);
            if (string.IsNullOrEmpty(sheetName))
            {
                return null;
            }
            return new SheetReference(bookIndex, sheetName);
        }

        /// <summary>
        /// Groups sheet names referenced by form controls by their 1-based book number; duplicates
        /// collapse in the per-book set.
        /// </summary>
        private Dictionary<int, HashSet<string>> CollectControlReferences()
        {
            Dictionary<int, HashSet<string>> references = new Dictionary<int, HashSet<string>>();
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                // Each control gives up to two texts: the LinkedCell of control.i.Properties and
                // the bh value of control.f's client data; any null part along either chain is
                // skipped.
                foreach (ControlProperties control in sheet.Extents.FormControlsHistory)
                {
                    if (control.i?.Properties != null)
                    {
                        AddControlReference(references, control.i.Properties.LinkedCell);
                    }
                    Drawing.AnchorData anchor = control.f?.GetClientData();
                    if (anchor != null)
                    {
                        AddControlReference(references, anchor.bh);
                    }
                }
            }
            return references;
        }

        /// <summary>
        /// Texts that do not parse as "[n]!name" are ignored; the name set for a book is created on
        /// its first reference.
        /// </summary>
        private static void AddControlReference(Dictionary<int, HashSet<string>> references, string text)
        {
            SheetReference reference = ParseSheetReference(text);
            if (reference == null)
            {
                return;
            }
            HashSet<string> sheetNames;
            if (!references.TryGetValue(reference.BookIndex, out sheetNames))
            {
                sheetNames = new HashSet<string>();
                references.Add(reference.BookIndex, sheetNames);
            }
            sheetNames.Add(reference.SheetName);
        }

        private void RemapControlReferences(int[] map)
        {
            // Reads the same two places as CollectControlReferences, so every control text counted
            // as a use of a link is also rewritten when links move.
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                foreach (ControlProperties control in sheet.Extents.FormControlsHistory)
                {
                    if (control.i?.Properties != null)
                    {
                        control.i.Properties.LinkedCell = RemapReference(control.i.Properties.LinkedCell, map);
                    }
                    Drawing.AnchorData anchor = control.f?.GetClientData();
                    if (anchor != null)
                    {
                        anchor.bh = RemapReference(anchor.bh, map);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites a "[n]!Sheet" text with its 1-based book number moved through map. For
        /// "[3]!Data" with map[2] = 1, the result is "[2]!Data". Text that does not parse, is out
        /// of range, or maps to -1 is returned unchanged.
        /// </summary>
        private static string RemapReference(string text, int[] map)
        {
            SheetReference reference = ParseSheetReference(text);
            if (reference == null)
            {
                return text;
            }
            int oldIndex = reference.BookIndex - 1;
            if (oldIndex < 0 || oldIndex >= map.Length)
            {
                return text;
            }
            int newIndex = map[oldIndex];
            // Because SyncExternalReferences counts every control text as a use of its link, a
            // control never points at a dropped link within the map's range, so -1 here only means
            // the link kept its number.
            if (newIndex < 0)
            {
                return text;
            }
            return "[" + (newIndex + 1).ToString(CultureInfo.InvariantCulture) + "]!" + reference.SheetName;
        }

        /// <summary>
        /// Rebuilds the external-link table from what still uses it: per-link data is cleared,
        /// refilled from validation formulas, calc segments, dependency names and form controls,
        /// and links left with neither ExtendedRefs nor NameRefs are dropped.
        /// </summary>
        public void SyncExternalReferences()
        {
            // Both link fields are nulled first so a link counts as used only if one of the passes
            // below sets it again.
            foreach (WorkbookBuilder reference in this.ExternalReferences)
            {
                reference.ExtendedRefs = null;
                reference.NameRefs = null;
            }
            int sheetCount = this.Worksheets2.Count;
            for (int i = 0; i < sheetCount; i++)
            {
                Worksheet2 sheet = this.Worksheets2[i];
                IList<DataValidationRule> rules = sheet.DataValidations.mh;
                if (rules != null && rules.Count != 0)
                {
                    foreach (DataValidationRule rule in rules)
                    {
                        // A rule whose formula throws InvalidFormulaException is logged with its
                        // range and skipped; the remaining rules and sheets continue, while
                        // exceptions of any other type propagate out of this method.
                        try
                        {
                            ValidationValue formula1 = rule.ai_;
                            ValidationValue formula2 = rule.aj_;
                            // Only the side effect of GetFormulaText is needed; it registers
                            // external references held in validation formulas before the calc
                            // engine is asked for them.
                            if (formula1 != null && formula1.GetParsedFormula(sheet.Formulas) != null)
                            {
                                formula1.GetFormulaText(sheet, 0, 0, false);
                            }
                            if (formula2 != null && formula2.GetParsedFormula(sheet.Formulas) != null)
                            {
                                formula2.GetFormulaText(sheet, 0, 0, false);
                            }
                        }
                        catch (InvalidFormulaException ex)
                        {
                            logger.LogWarning(ex, "The data validation's formula in {Sqref} is invalid!", rule.y);
                        }
                    }
                }
            }
            this.CellMap.Resume();
            // Segment i belongs to the link at 0-based position i; a null segment leaves that
            // link's ExtendedRefs null.
            List<ExtendedRef>[] segments = this.CellMap.GetSegments();
            for (int i = 0; i < segments.Length; i++)
            {
                // Segments past the end of ExternalReferences have no link to attach to and are
                // ignored.
                if (i >= this.ExternalReferences.Count)
                {
                    break;
                }
                if (segments[i] != null)
                {
                    this.ExternalReferences[i].ExtendedRefs = segments[i];
                }
            }
            foreach (KeyValuePair<int, Dictionary<string, HashSet<string>>> entry in this.CellMap.GetDependencyMap())
            {
                // Dependency-map keys are 1-based book indexes, so key k goes to
                // ExternalReferences[k - 1]; keys past the list are skipped.
                if (entry.Key <= this.ExternalReferences.Count)
                {
                    // The list is assigned even when it stays empty, and only null marks a link
                    // unused, so a book number present in the dependency map keeps its link.
                    List<NameRef> nameRefs = new List<NameRef>();
                    foreach (KeyValuePair<string, HashSet<string>> pair in entry.Value)
                    {
                        foreach (string item in pair.Value)
                        {
                            NameRef nameRef = new NameRef();
                            nameRef.name = pair.Key;
                            nameRef.path = item;
                            nameRefs.Add(nameRef);
                        }
                    }
                    this.ExternalReferences[entry.Key - 1].NameRefs = nameRefs;
                }
            }
            // Form-control links add entries with a null name and only a sheet path, appended to
            // whatever the dependency pass produced.
            foreach (KeyValuePair<int, HashSet<string>> entry in this.CollectControlReferences())
            {
                if (entry.Key <= this.ExternalReferences.Count)
                {
                    WorkbookBuilder reference = this.ExternalReferences[entry.Key - 1];
                    List<NameRef> nameRefs = reference.NameRefs;
                    // A link with no dependency entry gets its list created here, so a control
                    // reference on its own is enough to keep the link.
                    if (nameRefs == null)
                    {
                        nameRefs = new List<NameRef>();
                        reference.NameRefs = nameRefs;
                    }
                    foreach (string item in entry.Value)
                    {
                        NameRef nameRef = new NameRef();
                        nameRef.name = null;
                        nameRef.path = item;
                        nameRefs.Add(nameRef);
                    }
                }
            }
            // map[i] holds the new 0-based position of link i, or -1 when the link is dropped or
            // keeps its position. With links A used, B unused, C used: map = [-1, -1, 1] and
            // changed is true because C moves from 2 to 1.
            int[] map = new int[this.ExternalReferences.Count];
            int next = 0;
            bool changed = false;
            for (int i = 0; i < this.ExternalReferences.Count; i++)
            {
                if (this.ExternalReferences[i].ExtendedRefs == null && this.ExternalReferences[i].NameRefs == null)
                {
                    map[i] = -1;
                }
                else
                {
                    map[i] = next++;
                    if (map[i] != i)
                    {
                        changed = true;
                    }
                    else
                    {
                        // A kept link whose position does not change is also marked -1, so
                        // consumers of the map treat -1 as "leave as is" for both cases.
                        map[i] = -1;
                    }
                }
            }
            // Formulas and control texts are rewritten only when at least one kept link shifts;
            // the removal loop below runs either way.
            if (changed)
            {
                this.CellMap.MarkDirty(map);
                this.RemapControlReferences(map);
            }
            // Removal runs from the end so earlier indexes stay valid while items are taken out,
            // matching the positions used in map.
            for (int i = this.ExternalReferences.Count - 1; i >= 0; i--)
            {
                if (this.ExternalReferences[i].ExtendedRefs == null && this.ExternalReferences[i].NameRefs == null)
                {
                    this.ExternalReferences.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Deletes a table style and resets tables, pivots and slicers that used it, comparing
        /// names ignoring case. A removed workbook default falls back to the built-in default for
        /// its kind, and users of the removed style get the current default.
        /// </summary>
        public void RemoveName(string styleName)
        {
            WorkbookContext2 styleContext = (WorkbookContext2)this.Metadata;
            TableStyleDefinition style = styleContext.vk.Source[styleName];
            if (style != null && styleContext.vk.Source.b(style))
            {
                if (styleName.Equals(styleContext.vl, StringComparison.OrdinalIgnoreCase))
                {
                    styleContext.vl = "TableStyleMedium2";
                }
                else if (styleName.Equals(styleContext.vn, StringComparison.OrdinalIgnoreCase))
                {
                    styleContext.vn = "PivotStyleLight16";
                }
                else if (styleName.Equals(styleContext.vm, StringComparison.OrdinalIgnoreCase))
                {
                    styleContext.vm = "SlicerStyleLight1";
                }
            }
            // The reset loops run even when no style of that name was found or its removal
            // returned false, and they search worksheets only.
            for (int i = 0; i < this.Worksheets2.Count; i++)
            {
                Worksheet2 sheet = this.Worksheets2[i];
                foreach (TableDefinition table in sheet.Tables.Tables)
                {
                    if (styleName.Equals(table.TableStyleInfo.StyleName, StringComparison.OrdinalIgnoreCase))
                    {
                        table.TableStyleInfo.StyleName = styleContext.vl;
                    }
                }
                foreach (PivotTableModel pivot in sheet.Conditions.Tables)
                {
                    // For pivot tables the value compared and replaced is sourceRef.
                    if (styleName.Equals(pivot.sourceRef, StringComparison.OrdinalIgnoreCase))
                    {
                        pivot.sourceRef = styleContext.vn;
                    }
                }
                foreach (Slicer3 slicer in sheet.Outlines.qa)
                {
                    if (styleName.Equals(slicer.StyleName, StringComparison.OrdinalIgnoreCase))
                    {
                        slicer.StyleName = styleContext.vm;
                    }
                }
            }
        }

        public bool HasTable(string tableName)
        {
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                // Worksheets only; table names are compared with string equality, exactly and
                // case-sensitively.
                foreach (TableDefinition table in ((TableContainer)((Worksheet3)sheet).ld).Tables)
                {
                    if (table.Name == tableName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves a structured table reference to a cell range. Table row/column spans are start
        /// plus count, so the last index is start + count - 1: a data area starting at row 2 with 5
        /// rows covers rows 2..6. Any failure returns a reference with only the Error flag.
        /// </summary>
        public CellReference GetTableRange(string tableName, TableArea area, string firstColumn, string lastColumn, out int startRow, out int rowCount)
        {
            TableDefinition table = null;
            bool found = false;
            string sheetName = null;
            // The first table with the exact (case-sensitive) name wins; sheets are searched in
            // worksheet order and tab sheets are not searched.
            foreach (Worksheet3 sheet in this.Worksheets2)
            {
                foreach (TableDefinition candidate in ((TableContainer)sheet.ld).Tables)
                {
                    if (candidate.Name == tableName)
                    {
                        table = candidate;
                        sheetName = sheet.Name;
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            // The out values are assigned before the first early return, so every exit, including
            // errors, leaves them defined.
            startRow = 0;
            rowCount = 0;
            CellReference reference = default(CellReference);
            if (table == null)
            {
                reference.Flags = CellReferenceFlags.Error;
                return reference;
            }
            reference.SheetName = sheetName;
            reference.Flags |= CellReferenceFlags.Row | CellReferenceFlags.Column;
            int firstIndex = -1;
            if (firstColumn != null)
            {
                // Column names are matched exactly, and the value returned is a sheet column
                // index, not a position within the table.
                firstIndex = FindColumnIndex(table, firstColumn);
                if (firstIndex < 0)
                {
                    reference.Flags = CellReferenceFlags.Error;
                    reference.SheetName = null;
                    return reference;
                }
            }
            int lastIndex = -1;
            if (lastColumn != null)
            {
                lastIndex = FindColumnIndex(table, lastColumn);
                if (lastIndex < 0)
                {
                    reference.Flags = CellReferenceFlags.Error;
                    reference.SheetName = null;
                    return reference;
                }
            }
            // With no column named, the whole table width is used; q is an exclusive end, hence
            // the - 1.
            if (firstIndex == -1 && lastIndex == -1)
            {
                // With o = 2 and q = 6 the range covers columns 2 to 5.
                reference.StartColumn = table.Range.o;
                reference.EndColumn = table.Range.q - 1;
            }
            else
            {
                // A single named column becomes a one-column range, except for ThisRow where the
                // end column stays unset.
                if (lastIndex < 0 && area != TableArea.ThisRow)
                {
                    lastIndex = firstIndex;
                }
                reference.StartColumn = firstIndex;
                if (lastIndex >= 0)
                {
                    reference.EndColumn = lastIndex;
                }
            }
            startRow = 0;
            rowCount = 0;
            switch (area)
            {
                case TableArea.All:
                    reference.StartRow = table.Range.g;
                    reference.EndRow = table.Range.g + table.Range.i - 1;
                    break;
                case TableArea.None:
                case TableArea.Data:
                    reference.StartRow = table.DataRange.g;
                    reference.EndRow = table.DataRange.g + table.DataRange.i - 1;
                    break;
                case TableArea.Headers:
                    reference.StartRow = table.HeaderRange.g;
                    reference.EndRow = table.HeaderRange.g + table.HeaderRange.i - 1;
                    break;
                case TableArea.Totals:
                    reference.StartRow = table.TotalsRange.g;
                    reference.EndRow = table.TotalsRange.g + table.TotalsRange.i - 1;
                    break;
                // With Range starting at row 1 and a data area starting at 2 with 5 rows,
                // HeadersAndData covers rows 1 to 6; DataAndTotals with Range at 1 and 7 rows
                // covers rows 2 to 7.
                case TableArea.HeadersAndData:
                    reference.StartRow = table.Range.g;
                    reference.EndRow = table.DataRange.g + table.DataRange.i - 1;
                    break;
                case TableArea.DataAndTotals:
                    reference.StartRow = table.DataRange.g;
                    reference.EndRow = table.Range.g + table.Range.i - 1;
                    break;
                // ThisRow gives a row-relative reference at offset 0; the data rows are reported
                // through startRow and rowCount so the caller can pick the current row.
                case TableArea.ThisRow:
                    reference.StartRow = 0;
                    if (reference.IsRange)
                    {
                        reference.EndRow = 0;
                        reference.Flags |= CellReferenceFlags.RowIsRelative | CellReferenceFlags.LastRowIsRelative;
                    }
                    else
                    {
                        reference.Flags |= CellReferenceFlags.RowIsRelative;
                    }
                    startRow = table.DataRange.g;
                    rowCount = table.DataRange.i;
                    break;
                default:
                    reference.Flags = CellReferenceFlags.Error;
                    break;
            }
            // An empty area, such as a hidden totals row with count 0, gives EndRow below StartRow
            // and is reported as an error.
            if (reference.EndRow < reference.StartRow)
            {
                reference.Flags = CellReferenceFlags.Error;
                return reference;
            }
            // For fixed rows the out values describe the resolved rows. Rows 2..6 give startRow 2
            // and rowCount 5.
            if (!reference.IsRowRelative)
            {
                startRow = reference.StartRow;
                rowCount = reference.EndRow - startRow + 1;
            }
            if (reference.IsRange && reference.HasRow && reference.HasColumn)
            {
                if (reference.IsAbsolute || reference.IsFullyRelative)
                {
                    if (reference.ColumnCount == 1 && reference.RowCount == 1)
                    {
                        // A one-cell range in fully absolute or fully relative form keeps only the
                        // row, column, relativity and error flags, dropping the remaining flags.
                        reference.Flags &= CellReferenceFlags.Row | CellReferenceFlags.Column | CellReferenceFlags.RowIsRelative | CellReferenceFlags.ColumnIsRelative | CellReferenceFlags.LastRowIsRelative | CellReferenceFlags.LastColumnIsRelative | CellReferenceFlags.Error;
                    }
                }
            }
            return reference;
        }

        public void SetSheetLabel(int index, RangeMap<string> labels)
        {
            this.Worksheets2[index].Charts.xt(labels, true);
        }

        /// <summary>
        /// Returns a sheet column index, the column's position in the table plus the table's first
        /// column; -1 when no name matches exactly.
        /// </summary>
        private static int FindColumnIndex(TableDefinition table, string columnName)
        {
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].Name == columnName)
                {
                    return i + table.Range.h;
                }
            }
            return -1;
        }

        object IServiceLocator.GetService(Type serviceType)
        {
            // The match is on the exact Type, so asking for a base or derived type of either
            // service returns null.
            if (serviceType == typeof(WorkbookContext))
            {
                return this.Events;
            }
            if (serviceType == typeof(IWorkbookModel))
            {
                return this.Events.sr;
            }
            return null;
        }

        internal ColorValue GetResolvedStyle(ThemeColor2 color)
        {
            return this.Events.GetColorValue(color);
        }

        IWorksheetCollection IWorkbook2.Worksheets
        {
            get
            {
                return this.Worksheets2;
            }
        }

        /// <summary>
        /// Creates a new sheet through AddSheet at the given index on every call, notifying the
        /// calc engine of its name.
        /// </summary>
        object IWorkbook2.GetProperty2(int index)
        {
            return this.AddSheet(index, true, false);
        }

        object IWorkbook2.Styles
        {
            get
            {
                return this.Styles;
            }
        }

        object IWorkbook2.Charts
        {
            get
            {
                return this.Charts;
            }
        }

        object IWorkbook2.Pictures
        {
            get
            {
                return this.Pictures;
            }
        }

        object IWorkbook2.Events
        {
            get
            {
                return this.Events;
            }
        }

        public SheetContext<string> StringCache
        {
            get
            {
                if (this.stringCache == null)
                {
                    this.stringCache = new SheetContext<string>(this);
                }
                return this.stringCache;
            }
            set
            {
                this.stringCache = value;
            }
        }

        public SheetContext<ExpressionValue> ConditionCache
        {
            get
            {
                if (this.conditionCache == null)
                {
                    this.conditionCache = new SheetContext<ExpressionValue>(this);
                }
                return this.conditionCache;
            }
            set
            {
                this.conditionCache = value;
            }
        }

        public SheetContext<bool> BoolCache
        {
            get
            {
                if (this.boolCache == null)
                {
                    this.boolCache = new SheetContext<bool>(this);
                }
                return this.boolCache;
            }
            set
            {
                this.boolCache = value;
            }
        }

        public SheetContext<CellData> DataCache
        {
            get
            {
                if (this.dataCache == null)
                {
                    this.dataCache = new SheetContext<CellData>(this);
                }
                return this.dataCache;
            }
            set
            {
                this.dataCache = value;
            }
        }

        public string GetSheetName(int index)
        {
            return this.Events.GetNamedStyleName(index);
        }

        /// <summary>
        /// Shape work runs between Flush and Cancel on the calc engine, with Cancel in finally.
        /// Slicer caches with an empty table name then get it and the column name from the matching
        /// table id, queued actions run once and are cleared, and signature state is finalized
        /// last.
        /// </summary>
        public void Validate()
        {
            this.CellMap.Flush();
            try
            {
                foreach (Worksheet2 sheet in this.Worksheets2)
                {
                    sheet.Shapes.LoadFromWorksheet(this);
                }
            }
            finally
            {
                this.CellMap.Cancel();
            }
            foreach (Drawing.ISlicerCache2 slicerCache in this.Charts.pv)
            {
                SlicerCache3 cache = (object)slicerCache as SlicerCache3;
                if (cache != null)
                {
                    foreach (Worksheet2 sheet in this.Worksheets2)
                    {
                        // The search for a table with the cache's TableIndex covers worksheets
                        // only.
                        foreach (TableDefinition table in ((TableContainer)(object)sheet.Tables).Tables)
                        {
                            // Only the first table with the matching id is used, and only when the
                            // cache has no table name yet.
                            if (cache.Filter != null && cache.Filter.TableIndex == table.Id)
                            {
                                if (string.IsNullOrEmpty(cache.Filter.CacheName))
                                {
                                    cache.Filter.CacheName = table.Name;
                                    foreach (Core.Table.TableColumn column in table.Columns)
                                    {
                                        if (cache.Filter.ColumnId == column.Options)
                                        {
                                            cache.Filter.FieldFormulaName = column.Name;
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                    // Either source clears the same two flags: a Filter named "none" or
                    // "showItemsWithNoData", or a SortState of the matching kind.
                    if (cache.Filter != null)
                    {
                        if (cache.Filter.FilterName == "none")
                        {
                            cache.IsNoneSortOrder = false;
                        }
                        if (cache.Filter.FilterName == "showItemsWithNoData")
                        {
                            cache.ShowItemsWithNoData = false;
                        }
                    }
                    if (cache.SortState != null)
                    {
                        if (cache.SortState.SortKind == SlicerSortOrderKind.None)
                        {
                            cache.IsNoneSortOrder = false;
                        }
                        if (cache.SortState.SortKind == SlicerSortOrderKind.ShowItemsWithNoData)
                        {
                            cache.ShowItemsWithNoData = false;
                        }
                    }
                }
            }
            // Actions queued with PendingActions run in insertion order; the list is cleared so a
            // second Validate does not run them again.
            foreach (Action action in this.PendingActions)
            {
                action.Invoke();
            }
            this.PendingActions.Clear();
            this.Finish();
            this.FinishSignatures();
        }

        private void FinishSignatures()
        {
            this.SignatureManager.Revalidate();
        }

        /// <summary>
        /// For each worksheet, its shapes are synced to this document with the sheet's
        /// UsedRangeCount, and empty scenarios are removed; nothing here recalculates formulas.
        /// </summary>
        public void RecalculateAll()
        {
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                sheet.Shapes.SyncToWorkbook(this, sheet.UsedRangeCount);
                sheet.RemoveEmptyScenarios();
            }
        }

        /// <summary>
        /// Gathers ids referenced by pivot caches, slicer caches and table slicers across all
        /// sheets; -1 means unset and is skipped. The set goes to the pivot cache registry.
        /// </summary>
        public void CollectDrawingIds()
        {
            HashSet<int> ids = new HashSet<int>();
            foreach (Worksheet2 sheet in this.GetSheets(false))
            {
                foreach (PivotTableModel pivot in ((PivotSheet)(object)sheet.Conditions).Tables)
                {
                    if (pivot.cache != null && pivot.cache.bj != -1)
                    {
                        ids.Add(pivot.cache.bj);
                    }
                }
                foreach (Slicer3 slicer in ((ShapeHolder)(object)sheet.Outlines).Slicers)
                {
                    SlicerCache3 cache = (SlicerCache3)(object)this.Charts.pv[slicer.CacheName];
                    if (cache != null)
                    {
                        if (cache.SortState != null && cache.SortState.SourceColumnIndex != -1)
                        {
                            ids.Add(cache.SortState.SourceColumnIndex);
                        }
                        if (cache.ExtensionData != null && cache.ExtensionData.CacheId != -1)
                        {
                            ids.Add(cache.ExtensionData.CacheId);
                        }
                    }
                }
                foreach (Drawing.IShape2 shape in ((TableSlicerHolder)(object)sheet.Merges).TableSlicers)
                {
                    SlicerCache4 cache = (SlicerCache4)(object)((SlicerCacheList)this.Pictures.qe)[shape.qm];
                    if (cache != null && cache.Filter != null)
                    {
                        ids.Add(cache.Filter.Limit);
                    }
                }
            }
            // The registry receives the whole set at once; ids found by more than one source
            // collapse in the HashSet.
            this.Styles.SetUsedIds(ids);
        }

        /// <summary>
        /// GetUsedFonts returns Events.sr.GetFonts(), and ClearUsedFonts only calls
        /// Protection.Flush, the same flush that CreateSheet and SetAutoRefresh run.
        /// </summary>
        public IEnumerable<FontInfo> GetUsedFonts()
        {
            return this.Events.sr.GetFonts();
        }

        public void ClearUsedFonts()
        {
            this.Protection.Flush();
        }

        public void AddDataSource(string name, object value)
        {
            this.Printer.AddSource(name, value);
        }

        public IAsyncStreamWorker TemplateProcessor
        {
            get
            {
                return this.templateProcessor;
            }
            set
            {
                this.templateProcessor = value;
            }
        }

        /// <summary>
        /// ProcessTemplate, ExportAsync and ImportAsync forward to TemplateProcessor without a null
        /// check, so it has to be assigned first.
        /// </summary>
        public void ProcessTemplate()
        {
            this.TemplateProcessor.Reset();
        }

        public void ExportAsync(IWorkbook2 target, CancellationToken cancellationToken, object state)
        {
            this.TemplateProcessor.WriteAsync(target, cancellationToken, state);
        }

        public void ImportAsync(IWorkbook2 source, CancellationToken cancellationToken, object state)
        {
            this.TemplateProcessor.ReadAsync(source, cancellationToken, state);
        }

        public Cryptography.SignatureManager SignatureManager
        {
            get
            {
                if (this.signatureManager == null)
                {
                    this.signatureManager = new Cryptography.SignatureManager(this);
                }
                return this.signatureManager;
            }
            private set
            {
                this.signatureManager = value;
            }
        }

        /// <summary>
        /// Prepare and Finish forward to the signature manager's RemovePendingLines and
        /// SettleAddedLines, the same calls RemoveSheet and Validate make.
        /// </summary>
        public void Prepare()
        {
            this.SignatureManager.RemovePendingLines();
        }

        public void Finish()
        {
            this.SignatureManager.SettleAddedLines();
        }

        /// <summary>
        /// The whole stream is read into memory; Length is cast to int, so it must fit in int.
        /// </summary>
        public void Load(Stream stream)
        {
            int length = (int)stream.Length;
            this.packageData = StreamBytes.Read(stream, length);
        }

        /// <summary>
        /// True once Load has stored a package; nothing in this class sets it back to null.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return this.packageData != null;
            }
        }

        /// <summary>
        /// The returned stream is positioned at its end after the write; readers must seek to 0
        /// first.
        /// </summary>
        public Stream OpenStream()
        {
            MemoryStream stream = new MemoryStream();
            // Call this only when IsOpen is true, as the write reads packageData's length. Each
            // call returns a separate MemoryStream, so disposing it leaves the stored bytes
            // unaffected.
            stream.Write(this.packageData, 0, this.packageData.Length);
            return stream;
        }

        IEnumerable<Drawing.IDrawingAnchor> Drawing.IDrawingWorkbook.Worksheets
        {
            get
            {
                // Reads the field itself, so unlike Worksheets2 it does not create the collection.
                return this.worksheets.OfType<Worksheet2>();
            }
        }

        public List<Action> PendingActions
        {
            get
            {
                return this.pendingActions;
            }
        }

        public IGraphicsInfo GraphicsInfo
        {
            get
            {
                return this.graphicsInfo;
            }
            set
            {
                this.graphicsInfo = value;
            }
        }

        public bool IsLayoutEnabled
        {
            get
            {
                return this.layoutEnabled;
            }
        }

        /// <summary>
        /// Looks an image up by id or by index; any exception gives null. Index lookups take
        /// WebRequestHandlers.SyncRoot.
        /// </summary>
        public byte[] ExtractImageData(object value)
        {
            try
            {
                ContentEntry entry = null;
                KeyedValue keyedValue = value as KeyedValue;
                if (keyedValue != null)
                {
                    entry = this.Protection.Fills.GetValue(keyedValue.Id) as ContentEntry;
                }
                else
                {
                    ItemProperties item = value as ItemProperties;
                    if (item != null)
                    {
                        lock (WebRequestHandlers.SyncRoot)
                        {
                            entry = this.Protection.Borders.GetValue(item.Index) as ContentEntry;
                        }
                    }
                }
                // entry is null when value is neither a KeyedValue nor an ItemProperties, or when
                // the lookup gives something other than a ContentEntry; the result is then null.
                return entry?.Payload;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool IsLoaded
        {
            get
            {
                return this.layoutEnabled;
            }
            set
            {
                this.layoutEnabled = value;
            }
        }

        /// <summary>
        /// ObjectModel and both explicit Owner properties share this field, so all three return the
        /// same DefinedNameScope once any of them has created it.
        /// </summary>
        public DefinedNameScope ObjectModel
        {
            get
            {
                if (this.objectModel == null)
                {
                    this.objectModel = new DefinedNameScope(this);
                }
                return this.objectModel;
            }
        }

        object IWorkbook2.Owner
        {
            get
            {
                if (this.objectModel == null)
                {
                    this.objectModel = new DefinedNameScope(this);
                }
                return this.objectModel;
            }
        }

        /// <summary>
        /// The setter's cast throws InvalidCastException for anything but a List&lt;FontStyle2&gt;;
        /// a null passes, and the next read then creates an empty list.
        /// </summary>
        public object Context
        {
            get
            {
                if (this.context == null)
                {
                    this.context = new List<FontStyle2>();
                }
                return this.context;
            }
            set
            {
                this.context = (List<FontStyle2>)value;
            }
        }

        object IWorkbookDocument.Owner
        {
            get
            {
                if (this.objectModel == null)
                {
                    this.objectModel = new DefinedNameScope(this);
                }
                return this.objectModel;
            }
        }

        public Dictionary<string, PartContentInfo> NamedStyleMap
        {
            get
            {
                return this.namedStyleMap;
            }
        }

        public NumbersFitMode FitMode
        {
            get
            {
                return this.fitMode;
            }
            set
            {
                this.fitMode = value;
            }
        }

        /// <summary>
        /// Resets document properties to empty values and dates to DateTime.MinValue. Setting
        /// Location here also clears it on every sheet's comments.
        /// </summary>
        public void ResetSession()
        {
            // ExtendedProperty0 and ExtendedProperty4 keep their values; only ExtendedProperty1 to
            // ExtendedProperty3 are cleared, and the blobs and binary parts are not touched.
            this.Category = string.Empty;
            this.MajorVersion = 0;
            this.MinorVersion = 0;
            this.BuildNumber = 0;
            this.LanguageId = 0;
            this.Keywords = string.Empty;
            this.PageCount = 0;
            this.Format = string.Empty;
            this.WordCount = 0;
            this.Paragraphs = 0;
            this.LineCount = 0;
            this.CharCount = 0;
            this.SlideCount = 0;
            this.NoteCount = 0;
            this.HiddenSlides = false;
            this.Manager = string.Empty;
            this.Company = string.Empty;
            this.LinksUpToDate = false;
            this.Flags = 0;
            this.IsTemplate = false;
            this.HyperlinkBase = string.Empty;
            this.HasPictures = false;
            this.ContentStatus = string.Empty;
            this.Title = string.Empty;
            this.Subject = string.Empty;
            this.Location = string.Empty;
            this.Author = string.Empty;
            this.Comments = string.Empty;
            this.LastSavedBy = string.Empty;
            this.RevisionText = string.Empty;
            this.CreatedDate = DateTime.MinValue;
            this.ModifiedDate = DateTime.MinValue;
            this.PrintedDate = DateTime.MinValue;
            this.TemplateName = string.Empty;
            this.AppName = string.Empty;
            this.ExtendedProperty1 = string.Empty;
            this.ExtendedProperty2 = string.Empty;
            this.ExtendedProperty3 = string.Empty;
        }

        public TextFormatter GetDefinedName(string formatCode)
        {
            return this.Events.NumberFormats.aky(formatCode, FormatContext.e);
        }

        /// <summary>
        /// Returns positions in the string table whose text contains "{{".
        /// </summary>
        public HashSet<int> GetUsedIndexes()
        {
            StringTable strings = this.FormulaContext;
            HashSet<int> indexes = new HashSet<int>();
            for (int i = 0; i < strings.Count; i++)
            {
                if (strings.e(i).Contains("{{"))
                {
                    indexes.Add(i);
                }
            }
            return indexes;
        }

        /// <summary>
        /// Forwards to CellMap.Invalidate and returns.
        /// </summary>
        public void WaitForCalculationToFinish()
        {
            this.CellMap.Invalidate();
        }

        public void RefreshTableBindings()
        {
            foreach (Worksheet2 sheet in this.Worksheets2)
            {
                // Worksheets only; pivots without a cache are skipped, and only those whose cache
                // has lnv set are rebuilt.
                foreach (PivotTableModel pivot in sheet.Conditions.Tables)
                {
                    if (pivot.cache != null && pivot.cache.lnv)
                    {
                        pivot.Build();
                    }
                }
            }
        }

        /// <summary>
        /// True when any drawing object has this owner (by reference) and the same key.
        /// </summary>
        public bool TrySetOption(object owner, string key)
        {
            Drawing.ISlicerCacheList items = this.Pictures.qe;
            if (items == null)
            {
                return false;
            }
            // The owner is compared by reference after the cast to object, and the key by string
            // equality; nothing is set, the call only tests.
            return ((IEnumerable<Drawing.DrawingObject>)items).Any(item => (object)item.qh == owner && item.qg == key);
        }

        /// <summary>
        /// Copies per-sheet state by position; target must have at least as many worksheets as this
        /// one.
        /// </summary>
        public void ApplyPatch(SpreadsheetDocument target)
        {
            SheetCollection sheets = this.worksheets;
            for (int i = 0; i < sheets.Count; i++)
            {
                Worksheet2 source = sheets[i];
                // Sheets are matched by position i in both documents, not by name, so reordering
                // either collection changes which sheet receives which state.
                Worksheet2 destination = target.worksheets[i];
                source.CopyStateTo(destination);
            }
            // The options are cloned only when this document has them; otherwise target keeps
            // whatever options it already had.
            if (this.validations != null)
            {
                target.validations = this.validations.Clone();
            }
        }

        /// <summary>
        /// A pivot formula that fails to evaluate on the active sheet has its name replaced with
        /// "#NAME?" instead of throwing.
        /// </summary>
        internal void EvaluateNamedFormulas()
        {
            foreach (PivotCache2 cache in this.Styles.ox)
            {
                for (int i = 0; i < cache.bf.Count; i++)
                {
                    CellFormula formula = cache.bf[i];
                    // With no active sheet, the call throws for every formula, and each name then
                    // becomes "#NAME?".
                    try
                    {
                        ((IWorksheet2)this.ActiveWorksheet2).GetValue(formula.Name);
                    }
                    catch (Exception)
                    {
                        formula.Name = "#NAME?";
                    }
                }
            }
        }

        public List<int> GetSheetIds2()
        {
            List<int> ids = new List<int>();
            foreach (PivotCache2 cache in this.Styles.ox)
            {
                foreach (CellFormula formula in cache.be)
                {
                    // formula.Length is what is taken as the id here.
                    int id = formula.Length;
                    ids.Add(id);
                }
            }
            // Only Worksheets2 is searched and null entries are skipped; the result is a List, so
            // an id used several times appears that many times.
            IWorksheetCollection sheets = this.Worksheets2;
            for (int i = 0; i < sheets.Count; i++)
            {
                Worksheet3 sheet = sheets[i];
                if (sheet != null)
                {
                    foreach (PivotTableModel pivot in ((IPivotEngine)sheet.kz).Tables)
                    {
                        foreach (PivotField field in pivot.fields)
                        {
                            ids.Add(field.NumberFormatId);
                        }
                        foreach (CellKey dataField in pivot.dataFields)
                        {
                            ids.Add(dataField.i);
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Plain ascending comparison; used as the key comparer when ordering sheets by SheetIndex.
        /// </summary>
        public class AscendingIntComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                if (x == y)
                {
                    return 0;
                }
                if (x < y)
                {
                    return -1;
                }
                return 1;
            }
        }

        /// <summary>
        /// A parsed "[n]!name" reference; BookIndex is 1-based as written in the text.
        /// </summary>
        private sealed class SheetReference
        {
            private readonly int bookIndex;
            private readonly string sheetName;

            public SheetReference(int bookIndex, string sheetName)
            {
                this.bookIndex = bookIndex;
                this.sheetName = sheetName;
            }

            public int BookIndex
            {
                get
                {
                    return this.bookIndex;
                }
            }

            public string SheetName
            {
                get
                {
                    return this.sheetName;
                }
            }
        }
    }
}
