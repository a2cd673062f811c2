/*
 * Holds the state of one worksheet. Plain fields carry print, header, footer and view settings,
 * and lazily created stores carry cell values, formulas, formats, comments, merges and row and
 * column spans, several of them built from a member of the owning book on first read. Many public
 * properties forward to members of inner objects reached through Pivots, Layout, SheetView or
 * CellStoreAccess, so reading them can create those objects. Filter calls use either one table's
 * filter or the sheet filter from Pictures, then pass the removed and added index ranges to
 * ColumnSpans.bd and refresh through Layout.jt. Sheet order lives in Book.al, with sheets in
 * Book.cr_ counted after it, and Name and Index keep Book.al in step with this sheet.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using GrapeCity.Documents.Excel.AutoIo.Styles;
    using GrapeCity.Documents.Excel.Core.Table;
    using GrapeCity.Documents.Excel.Drawing;
    using GrapeCity.Documents.Excel.Resources;

    internal partial class Worksheet : GrapeCity.Documents.Excel.DocumentBase, GrapeCity.Documents.Excel.IWorksheet2, GrapeCity.Documents.Excel.IRangeHost, GrapeCity.Documents.Excel.IWorksheetContext, GrapeCity.Documents.Excel.Drawing.IDrawingHost, GrapeCity.Documents.Excel.Drawing.IDrawingHost2, GrapeCity.Documents.Excel.FilterContext
    {
        /// <summary>
        /// When this is not its default value, Book is taken from the Next sheet rather than from
        /// the base document; Host exposes it read-only.
        /// </summary>
        private HitTestArea core;

        private CalcEngine2 formatWriter;

        private DrawingLayer drawingLayer;

        private AxisStore rowLineSet;

        private AxisStore columnLineSet;

        /// <summary>
        /// Created on first read of CellStoreAccess as a SheetCellSource bound to this sheet, then
        /// reused.
        /// </summary>
        private CellStore book;

        /// <summary>
        /// Built once by Book.kr.alv on the first read of Tables and kept for later reads.
        /// </summary>
        private CalcEngine layoutEngine;

        private FormulaCache drawingHost;
        private IDataValidation cellStorage;

        /// <summary>
        /// Read directly by SetHiddenRows, which does nothing while it is null; it is a different
        /// member from the Tables property, which returns a CalcEngine.
        /// </summary>
        private GrapeCity.Documents.Excel.Core.Table.TableCollection tables;

        private AutoFilterSheet autoFilterSheet;

        private PrintSetup printSetup;

        private IWorksheetCore formulaSource;

        private IThreadedCommentHost drawingEvents;

        private ControlSyncBase nameSource;

        private CalcInfo calcInfo;

        private GrapeCity.Documents.Excel.Drawing.ChartCollection charts;

        private CommentStore filterSource;

        private ColumnWidths2 columnWidths;

        private RowHeights2 rowHeights;

        private EditSession editSession;

        private HyperlinkStore hyperlinks;

        private GrapeCity.Documents.Excel.Drawing.ShapeCollection filterHost;
        private GrapeCity.Documents.Excel.Drawing.ShapeCollection backgroundSource;

        private NoteStore navigator;

        /// <summary>
        /// This and the other cell lists below stay null until their property is first read; each
        /// is then built from its own member of Book, so Book has to resolve at that moment.
        /// </summary>
        private CellList<object> objectCells;

        private CellList<object> valueCacheAlt;

        private CellList<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle> styleCache;

        private CellList<CellComment> commentCells;

        private CellList<int> indexCells;

        private MergedCells history;

        private CellList<CellDataType> noteStore;

        private CellList<ConditionalFormat> hyperlinkCache;

        private CellList<string> stringCache;

        private CellList<ReferenceEntry> commentCache;

        private CellList<bool> flagCells;

        private OutlineColumnInfo outlineColumn;

        private ViewSettings2 viewSettings;

        private CellFormatter viewList;

        private PageBreakSet pageBreaks;

        private ColorMap printInfo;

        private OutlineSummary outlineSummary;

        private const int maxRows = 65536;

        private int rowOffset;

        private int bufferEnd;

        private int bufferStart;

        private GrapeCity.Documents.Excel.DrawingHolder sheetFormat;

        private const double defaultRowHeight3 = 15.0;

        private const double scaleFactor = 1.3;

        private const double zoomFactor = 1.5;

        private const double minZoomFactor = 1.4;

        private HashSet<string> hiddenNames;

        /// <summary>
        /// Reads and writes only the local sheetName field, so it skips the empty and duplicate
        /// checks and the book update that the Name setter performs on Pivots.Name.
        /// </summary>
        public string Name2 { get => this.sheetName; set => this.sheetName = value; }
        internal IntervalSet<string> tagNames;
        private object jsonSource;
        private object listSource;
        private RenderInfo dataSource;
        private GrapeCity.Documents.Excel.PaneState paneState;
        public string Caption;
        private string sheetName;
        private Worksheet previousSheet;
        private Worksheet nextSheet;
        private Worksheet parentSheet;
        private int? firstRow;
        private int? lastRow;
        private string headerText;
        private string footerText;
        private string oddHeaderText;
        private string oddFooterText;
        private string evenHeaderText;
        private string evenFooterText;
        private int? firstPage;
        private int? lastPage;
        private int? printFirstRow;
        private int? printLastRow;
        private double? printScale;
        private double? customRowHeight;
        private string printTitle;
        private string printArea;
        private int? tabIndex;
        private string printRange;
        private string printNote;
        private int viewMode;
        private int zoomLevel;
        private string sourceName;
        private DisplayMode axisInfo;
        private string sourceTarget;
        private string codeName;
        private string codeNameAlt;
        private bool isBusy;
        private bool isDirty;
        private AnnotationList annotations;
        private bool isProtected;
        private bool autoCalculate2;
        private bool autoResize;
        private PivotCollection pivotCollection;
        private GrapeCity.Documents.Excel.Drawing.RelationCollection drawingCollection;
        private ContentInfo contentInfo;
        public ChartInfo Settings;
        private HashSet<string> visibleNames;
        private HashSet<string> hiddenTabs;
        private object lockObject;
        private int sheetIndex;
        private bool dirtyFlag;
        private const string TrueText = "True";
        private const string FalseText = "False";
        private string displayText;
        public HitTestArea Host { get => this.core; }
        /// <summary>
        /// Setting a different sheet also points that sheet's Next back at this one; a null value
        /// clears the link without touching any other sheet, and setting the current value does
        /// nothing.
        /// </summary>
        public Worksheet PreviousSheet { get => this.previousSheet; set { if (this.previousSheet != value) { this.previousSheet = value; if (this.previousSheet != null) this.previousSheet.Next = this; } } }
        /// <summary>
        /// As with PreviousSheet, it is the linked sheet's Next, not its PreviousSheet, that is set
        /// back to this sheet.
        /// </summary>
        public Worksheet NextSheet { get => this.nextSheet; set { if (this.nextSheet != value) { this.nextSheet = value; if (this.nextSheet != null) this.nextSheet.Next = this; } } }
        /// <summary>
        /// Book follows this link whenever core is not at its default value, so it must be non-null
        /// in that case.
        /// </summary>
        public Worksheet Next { get => this.parentSheet; set { if (this.parentSheet != value) { this.parentSheet = value; } } }
        /// <summary>
        /// Kept in Pivots.ds; the setter rejects null and negative values before anything is
        /// stored.
        /// </summary>
        public int? ActiveIndex
        {
            get
            {
                return this.Pivots.ds;
            }
            set
            {
                if (!value.HasValue)
                {
                    throw new InvalidOperationException(ResourceStrings.WorksheetNegativeRowColCountText);
                }
                if (value.Value < 0)
                {
                    throw new InvalidOperationException(ResourceStrings.ExceptionNegativeArgument2);
                }
                int? brk = this.Pivots.ds;
                this.Pivots.ds = value;
                int? tmp = brk;
                int? tmp2 = value;
                // ApplyRowChange runs only when both old and new values exist and the value went
                // down: old 100 and new 40 calls ApplyRowChange(40), while old 40 and new 100, or
                // an old null, only stores the value.
                if (!(tmp != null && tmp2 != null && tmp > tmp2))
                    return;
                this.ApplyRowChange((int)value);
            }
        }
        /// <summary>
        /// Writes straight into Pivots.ds or Pivots.dt, skipping the null and negative checks and
        /// the change handling of the public setters, so null is accepted here.
        /// </summary>
        internal void SetActiveIndexCore(int? value) { this.Pivots.ds = value; }
        internal void SetExplicitColumnCountCore(int? value) { this.Pivots.dt = value; }

        /// <summary>
        /// Same pattern as ActiveIndex, kept in Pivots.dt, with ApplyColumnChange called only when
        /// an existing value is lowered.
        /// </summary>
        public int? ExplicitColumnCount
        {
            get
            {
                return this.Pivots.dt;
            }
            set
            {
                if (!value.HasValue)
                {
                    throw new InvalidOperationException(ResourceStrings.WorksheetNegativeRowColCountText);
                }
                if (value.Value < 0)
                {
                    throw new InvalidOperationException(ResourceStrings.ExceptionNegativeArgument2);
                }
                int? brk = this.Pivots.dt;
                this.Pivots.dt = value;
                int? tmp = brk;
                int? tmp2 = value;
                if (!(tmp != null && tmp2 != null && tmp > tmp2))
                    return;
                this.ApplyColumnChange((int)value);
            }
        }

        /// <summary>
        /// This and the following settings up to HasChanges are plain field pass-throughs with no
        /// validation, so null, negative and empty values are stored as given.
        /// </summary>
        internal int? FirstRow
        {
            get
            {
                return this.firstRow;
            }
            set
            {
                this.firstRow = value;
            }
        }

        internal int? LastRow
        {
            get
            {
                return this.lastRow;
            }
            set
            {
                this.lastRow = value;
            }
        }

        internal string HeaderText
        {
            get
            {
                return this.headerText;
            }
            set
            {
                this.headerText = value;
            }
        }

        internal string FooterText
        {
            get
            {
                return this.footerText;
            }
            set
            {
                this.footerText = value;
            }
        }

        internal string OddHeaderText
        {
            get
            {
                return this.oddHeaderText;
            }
            set
            {
                this.oddHeaderText = value;
            }
        }

        internal string OddFooterText
        {
            get
            {
                return this.oddFooterText;
            }
            set
            {
                this.oddFooterText = value;
            }
        }

        internal string EvenHeaderText
        {
            get
            {
                return this.evenHeaderText;
            }
            set
            {
                this.evenHeaderText = value;
            }
        }

        internal string EvenFooterText
        {
            get
            {
                return this.evenFooterText;
            }
            set
            {
                this.evenFooterText = value;
            }
        }

        internal int? FirstPage
        {
            get
            {
                return this.firstPage;
            }
            set
            {
                this.firstPage = value;
            }
        }

        internal int? LastPage
        {
            get
            {
                return this.lastPage;
            }
            set
            {
                this.lastPage = value;
            }
        }

        internal int? PrintFirstRow
        {
            get
            {
                return this.printFirstRow;
            }
            set
            {
                this.printFirstRow = value;
            }
        }

        internal int? PrintLastRow
        {
            get
            {
                return this.printLastRow;
            }
            set
            {
                this.printLastRow = value;
            }
        }

        internal double? PrintScale
        {
            get
            {
                return printScale;
            }
            set
            {
                printScale = value;
            }
        }

        internal double? CustomRowHeight
        {
            get
            {
                return this.customRowHeight;
            }
            set
            {
                this.customRowHeight = value;
            }
        }

        internal string PrintTitle
        {
            get
            {
                return this.printTitle;
            }
            set
            {
                this.printTitle = value;
            }
        }

        internal string PrintArea
        {
            get
            {
                return printArea;
            }
            set
            {
                printArea = value;
            }
        }

        /// <summary>
        /// IsAddition calls ContainsKey on this dictionary, so it must be non-null before
        /// IsAddition or Index is read.
        /// </summary>
        internal Dictionary<string, object> CustomData
        {
            get
            {
                return this.customData;
            }
            set
            {
                this.customData = value;
            }
        }

        internal int? TabIndex
        {
            get
            {
                return this.tabIndex;
            }
            set
            {
                this.tabIndex = value;
            }
        }

        internal string PrintRange
        {
            get
            {
                return printRange;
            }
            set
            {
                printRange = value;
            }
        }

        internal string PrintNote
        {
            get
            {
                return printNote;
            }
            set
            {
                printNote = value;
            }
        }

        /// <summary>
        /// The value 3 makes IsAddition true even when CustomData lacks the "addition" key.
        /// </summary>
        public int ViewMode
        {
            get
            {
                return viewMode;
            }
            set
            {
                viewMode = value;
            }
        }

        internal int ZoomLevel
        {
            get
            {
                return zoomLevel;
            }
            set
            {
                zoomLevel = value;
            }
        }

        internal string SourceName
        {
            get
            {
                return sourceName;
            }
            set
            {
                sourceName = value;
            }
        }

        internal DisplayMode AxisData
        {
            get
            {
                return axisInfo;
            }
            set
            {
                axisInfo = value;
            }
        }

        internal string SourceTarget
        {
            get
            {
                return sourceTarget;
            }
            set
            {
                sourceTarget = value;
            }
        }

        internal string StoredCodeName
        {
            get
            {
                return this.codeName;
            }
            set
            {
                this.codeName = value;
            }
        }

        internal string StoredCodeNameAlt
        {
            get
            {
                return this.codeNameAlt;
            }
            set
            {
                this.codeNameAlt = value;
            }
        }

        internal bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                this.isBusy = value;
            }
        }

        internal bool HasChanges
        {
            get
            {
                return this.isDirty;
            }
            set
            {
                this.isDirty = value;
            }
        }

        /// <summary>
        /// Created empty on first read, so callers never receive null.
        /// </summary>
        internal AnnotationList Annotations
        {
            get
            {
                if (annotations == null)
                {
                    annotations = new AnnotationList();
                }

                return annotations;
            }
        }

        /// <summary>
        /// Backed by the isProtected field, which no other shown member reads or writes.
        /// </summary>
        public bool IsScrollEnabled
        {
            get
            {
                return isProtected;
            }
            set
            {
                isProtected = value;
            }
        }

        /// <summary>
        /// Backed by the autoCalculate2 field; nothing else in this class reads it.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                return this.autoCalculate2;
            }
            set
            {
                this.autoCalculate2 = value;
            }
        }

        /// <summary>
        /// Fixed at false for every sheet, whatever it holds.
        /// </summary>
        public bool HasDrawings => false;

        /// <summary>
        /// Backed by autoResize and independent of IsSelected, which keeps its flag in
        /// CellStoreAccess.zo.
        /// </summary>
        public bool IsSelected2
        {
            get
            {
                return this.autoResize;
            }
            set
            {
                this.autoResize = value;
            }
        }

        /// <summary>
        /// Reading or writing goes through CellValues, so the first access creates that cell list
        /// from the book.
        /// </summary>
        public object Tag { get => this.CellValues.d; set => this.CellValues.d = value; }

        /// <summary>
        /// Like Tag, the first access creates the CellFormats list.
        /// </summary>
        public CellStyle CellType { get => this.CellFormats.d; set => this.CellFormats.d = value; }

        /// <summary>
        /// Stored on the Filters list, which the first access creates.
        /// </summary>
        public CellDataType CellDataType { get => this.Filters.d; set => this.Filters.d = value; }

        public PageBreakSet PageBreakInfo
        {
            get
            {
                if (pageBreaks == null)
                {
                    pageBreaks = new PageBreakSet();
                }

                return pageBreaks;
            }
        }

        public ColorMap Colors
        {
            get
            {
                if (printInfo == null)
                {
                    printInfo = new ColorMap();
                }

                return printInfo;
            }
        }

        /// <summary>
        /// Created once with this sheet as its owner; IsHidden and AutoFitAll both go through it.
        /// </summary>
        public ViewSettings2 SheetSettings
        {
            get
            {
                if (this.viewSettings == null)
                    this.viewSettings = new ViewSettings2(this);
                return this.viewSettings;
            }
        }

        public CellFormatter ColumnLayoutInfo
        {
            get
            {
                if (viewList == null)
                {
                    viewList = new CellFormatter(this);
                }

                return viewList;
            }
        }

        /// <summary>
        /// Adds a DrawingObject to ColumnLayoutInfo.b when the list is empty, so the result is
        /// never null, and returns the last entry; if more entries are added later, the newest one
        /// is what Selection, IsVisible, Ordinal and ActiveCellAddress use.
        /// </summary>
        public DrawingObject SheetView
        {
            get
            {
                if (this.ColumnLayoutInfo.b.Count == 0)
                {
                    this.ColumnLayoutInfo.b.Add(new DrawingObject(this));
                }

                return this.ColumnLayoutInfo.b.Last<DrawingObject>();
            }
        }

        /// <summary>
        /// Ensures SheetView.ae holds at least one SelectionItem; when SheetView.ad is set it looks
        /// for the first entry matching IsViewMode, and it falls back to the last entry when ad is
        /// null or nothing matches.
        /// </summary>
        public SelectionItem Selection
        {
            get
            {
                if (this.SheetView.ae.Count == 0)
                    this.SheetView.ae.Add(new SelectionItem());
                SelectionItem ret = null;
                if (this.SheetView.ad != null)
                    ret = this.SheetView.ae.Find(this.IsViewMode);
                if (ret == null)
                    return this.SheetView.ae.Last<SelectionItem>();
                return ret;
            }
        }

        /// <summary>
        /// Created on first read with this sheet as owner and reused afterwards.
        /// </summary>
        public PaneState PaneInfo
        {
            get
            {
                if (this.paneState == null)
                    this.paneState = new PaneState(this);
                return this.paneState;
            }
        }

        public PivotCollection FilterInfo
        {
            get
            {
                return pivotCollection;
            }
            set
            {
                pivotCollection = value;
            }
        }

        public RelationCollection Anchor
        {
            get
            {
                return drawingCollection;
            }
            set
            {
                drawingCollection = value;
            }
        }

        public ContentInfo Content
        {
            get
            {
                return this.contentInfo;
            }
            set
            {
                this.contentInfo = value;
            }
        }

        /// <summary>
        /// Backed by visibleNames; the getter allocates an empty set, so use HasFilter to test for
        /// content without creating one.
        /// </summary>
        public HashSet<string> HiddenNames
        {
            get
            {
                if (this.visibleNames == null)
                {
                    this.visibleNames = new HashSet<string>();
                }

                return this.visibleNames;
            }
            set
            {
                this.visibleNames = value;
            }
        }

        /// <summary>
        /// Checks the field directly so the query allocates nothing; a set that exists but is empty
        /// counts as false.
        /// </summary>
        public bool HasFilter
        {
            get
            {
                return this.visibleNames != null && this.visibleNames.Count != 0;
            }
        }

        /// <summary>
        /// Same test as HasFilter, applied to the hiddenTabs set that HiddenNames2 exposes.
        /// </summary>
        public bool HasHiddenTabs
        {
            get
            {
                return this.hiddenTabs != null && this.hiddenTabs.Count != 0;
            }
        }

        public HashSet<string> HiddenNames2
        {
            get
            {
                if (this.hiddenTabs == null)
                {
                    this.hiddenTabs = new HashSet<string>();
                }

                return this.hiddenTabs;
            }
            set
            {
                this.hiddenTabs = value;
            }
        }

        /// <summary>
        /// With core at its default value the book is base.e cast to Workbook2, which gives null
        /// for any other type; otherwise the call goes to Next.Book and repeats along the chain
        /// until a sheet with a default core is reached.
        /// </summary>
        public Workbook2 Book
        {
            get
            {
                if (this.core != default(HitTestArea))
                {
                    return this.Next.Book;
                }

                return base.e as Workbook2;
            }
        }

        /// <summary>
        /// Always reads base.e directly and never follows the Next chain that Book uses when core
        /// is set.
        /// </summary>
        IWorkbook2 IDrawingHost.Workbook
        {
            get
            {
                return (base.e as Workbook2);
            }
        }

        /// <summary>
        /// Returns Book, so unlike the Workbook member above it does follow the Next chain.
        /// </summary>
        GrapeCity.Documents.Excel.ICoreHost GrapeCity.Documents.Excel.Drawing.IDrawingHost.aaj
        {
            get
            {
                return this.Book;
            }
        }

        public object Tag3
        {
            get
            {
                return this.lockObject;
            }
            set
            {
                this.lockObject = value;
            }
        }

        public int SheetId
        {
            get
            {
                return this.sheetIndex;
            }
            set
            {
                this.sheetIndex = value;
            }
        }

        public Visibility Visible
        {
            get
            {
                return sheetVisibility;
            }
            set
            {
                sheetVisibility = value;
            }
        }

        /// <summary>
        /// Calls Pivots.a(false) on each read and reports whether the result has any entries.
        /// </summary>
        public bool HasAnnotations => this.Pivots.a(false).Count > 0;

        /// <summary>
        /// Goes through the Tables property, so each read also runs Pivots.dc and RefreshLayout2
        /// and can create the layout engine.
        /// </summary>
        public bool IsDirty => this.Tables.uf;

        public bool IsVisible
        {
            get
            {
                return this.SheetView.g;
            }
            set
            {
                this.SheetView.g = value;
            }
        }

        /// <summary>
        /// Reads false while CellStoreAccess.zo is null; the setter creates a SheetViewStore only
        /// for true, so clearing the flag on a sheet without one allocates nothing.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (this.CellStoreAccess.zo == null)
                {
                    return false;
                }

                return this.CellStoreAccess.zo.obo;
            }
            set
            {
                if (this.CellStoreAccess.zo == null)
                {
                    if (!value)
                        return;
                    this.CellStoreAccess.zo = new SheetViewStore();
                }

                this.CellStoreAccess.zo.obo = value;
            }
        }

        public string CodeName
        {
            get
            {
                return this.Layout.eu;
            }
            set
            {
                this.Layout.eu = value;
            }
        }

        public string Tag2
        {
            get
            {
                return this.Layout.ew;
            }
            set
            {
                this.Layout.ew = value;
            }
        }

        public string Comment
        {
            get
            {
                return this.Layout.ev;
            }
            set
            {
                this.Layout.ev = value;
            }
        }

        /// <summary>
        /// Stored inverted: the sheet counts as hidden when SheetSettings.m.b is false, and reading
        /// creates SheetSettings if needed.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                return !this.SheetSettings.m.b;
            }
            set
            {
                this.SheetSettings.m.b = !value;
            }
        }

        /// <summary>
        /// Returns -1 while SheetView.o is set; the ActiveCellAddress setter clears that flag,
        /// after which SheetView.x is returned.
        /// </summary>
        public int Ordinal
        {
            get
            {
                if (this.SheetView.o)
                {
                    return -1;
                }

                return this.SheetView.x;
            }
        }

        /// <summary>
        /// The getter converts SheetView.x through Book.kr.sy.app with a second argument of 0; the
        /// setter stores the result of apo with 0x40 back into x.
        /// </summary>
        public CellAddress ActiveCellAddress
        {
            get
            {
                return this.Book.kr.sy.app(this.SheetView.x, 0);
            }
            set
            {
                // Clearing o first means Ordinal returns the stored x from now on instead of -1.
                this.SheetView.o = false;
                this.SheetView.x = this.Book.kr.sy.apo(value, 0x40);
            }
        }

        public int Index
        {
            get
            {
                // An addition sheet, when Book.cr_ has entries, is numbered after every sheet in
                // Book.al: with 3 sheets in al and this sheet at position 1 in cr_, the index is
                // 4.
                if (this.IsAddition && this.Book.cr_.Count > 0)
                    return this.Book.al.Count + this.Book.cr_.IndexOf(this);
                return this.Book.al.IndexOf(this);
            }
            set
            {
                // Out-of-range targets are clamped rather than rejected: with 5 sheets, 9 becomes
                // 4 and -2 becomes 0.
                int c = this.Book.al.Count;
                if (value < 0)
                {
                    value = 0;
                }
                else if (value >= c)
                {
                    value = c - 1;
                }

                int ow = this.Book.al.IndexOf(this);
                if (ow != value)
                {
                    // LayoutVersion values are captured by position before the move and written
                    // back by position after it, so they stay with the slots, not the sheets:
                    // sheets A, B, C with versions 1, 2, 3, moved so C is first, end as C, A, B
                    // still numbered 1, 2, 3.
                    List<int> ids = new List<int>();
                    foreach (Worksheet i in this.Book.al)
                    {
                        ids.Add(i.LayoutVersion);
                    }

                    this.Book.al.a(ow, value);
                    for (int i = 0; i < this.Book.al.Count; i++)
                        this.Book.al[i].LayoutVersion = ids[i];
                }
            }
        }

        /// <summary>
        /// Position of this sheet in Book.cr_, the same lookup Index adds to the Book.al count for
        /// addition sheets.
        /// </summary>
        public int Version => this.Book.cr_.IndexOf(this);

        /// <summary>
        /// True when CustomData has the "addition" key or ViewMode is 3; CustomData must be
        /// non-null.
        /// </summary>
        public bool IsAddition => this.CustomData.ContainsKey("addition") || this.ViewMode == 3;

        public bool IsGridlinesVisible
        {
            get
            {
                return this.CommentStoreItems.rl;
            }
            set
            {
                this.CommentStoreItems.rl = value;
            }
        }

        /// <summary>
        /// Turning the mode off first runs AutoFitAll, which calls vc on an active sheet filter and
        /// sets SheetSettings.i to false, before storing false; turning it on only stores the
        /// value.
        /// </summary>
        public bool AutoFilterMode { get => this.Pictures.AutoFilterMode; set { if (!value) this.AutoFitAll(); this.Pictures.AutoFilterMode = value; } }

        /// <summary>
        /// Rejects a column outside 0 to range.j - 1, or a range for which IsInTable is false;
        /// nothing further happens when the chosen filter is not in filter mode.
        /// </summary>
        public void AutoFit(CellRange range, int column)
        {
            if ((column < 0 || column >= range.j || !this.IsInTable(range)))
            {
                throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
            }

            IList<TableItem> ks = this.Drawings.ayq(new List<CellRange>() { range });

            if (ks.Count > 0 ? ks[0].k.FilterMode : this.Pictures.FilterMode)
            {
                AutoFilterSheet fd = ks.Count <= 0 ? this.Pictures : ks[0].k;
                // When ayq finds a table, its filter gets the column as given; otherwise the sheet
                // filter in Pictures gets it shifted by range.o minus AutoFilter.d.o, so range.o
                // 5, column 2 and AutoFilter.d.o 3 give index 4.
                var index = ks.Count > 0 ? column : range.o + column - fd.AutoFilter.d.o;
                fd.vc(index, this);
                // Only the table path calls be and refreshes through Layout.jt, and the refresh
                // runs only once the table's filter has left filter mode; the sheet filter path
                // stops after vc.
                var tb = ks.Count > 0 ? ks[0] : null;
                if (tb != null)
                {
                    tb.be();
                    if (!ks[0].k.FilterMode)
                    {
                        this.Layout.jt(range);
                    }
                }
            }
        }

        /// <summary>
        /// Filter mode is read before vc so that Layout.ky runs only when this call took the sheet
        /// filter from on to off; SheetSettings.i is set to false in every case, even with no
        /// filter.
        /// </summary>
        public void AutoFitAll()
        {
            bool filtered = this.Pictures.FilterMode;
            if (filtered)
            {
                this.Pictures.vc(this);
            }

            if (filtered && !this.Pictures.FilterMode)
            {
                this.Layout.ky();
            }

            this.SheetSettings.i = false;
        }

        /// <summary>
        /// Same on-to-off pattern as AutoFitAll, but for one table, and Layout.jt refreshes only
        /// that table's range b. The table must be non-null; SetDataSource passes null for any
        /// source that is not a TableItem.
        /// </summary>
        public void ClearTableFilter(TableItem table)
        {
            bool act = table.k.FilterMode;
            if (act)
            {
                table.k.vc(table.i);
                table.be();
            }

            if (act && !table.k.FilterMode)
            {
                this.Layout.jt(table.b);
            }
        }

        void IWorksheet2.SetDataSource(object source)
        {
            this.ClearTableFilter(source as TableItem);
        }

        /// <summary>
        /// Walks the tables in order and returns the answer of the first one whose range b gives c
        /// or f for the range, testing c before f for each table; with no tables or no match it
        /// returns true, so AutoFit and ApplyFilter accept ranges that meet no table.
        /// </summary>
        private bool IsInTable(CellRange range)
        {
            foreach (var i in this.Drawings.Tables)
            {
                if (i.b.c(range))
                    return true;
                if (i.b.f(range))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True as soon as any table's range b gives f for the range, regardless of table order.
        /// </summary>
        private bool IsInFilteredTable(CellRange range)
        {
            foreach (var i in this.Drawings.Tables)
            {
                if (i.b.f(range))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false when Pivots.as_.s() yields null, when its b.l is set or when b.ai rejects
        /// the range; otherwise it looks for an entry of merge.a that gives f for the range and
        /// whose i exceeds 1 for Columns or whose j exceeds 1 for Rows.
        /// </summary>
        private bool IsMergedAxisCell(CellRange range, AxisKind axis)
        {
            var merge = this.Pivots.as_.s();
            if (merge == null || merge.b.l || !merge.b.ai(range))
            {
                return false;
            }

            for (int i = 0; i < merge.a.Count; i++)
            {
                CellRange r = merge.a[i];
                if (r.f(range))
                {
                    if ((axis == AxisKind.Columns && r.i > 1) || (axis == AxisKind.Rows && r.j > 1))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The filter is cast with as, so any object that is not a ColumnFilter reaches ApplyFilter
        /// as null; sheetOnly is always false from here.
        /// </summary>
        void IWorksheet2.FillRange(CellRange range, int field, object filter, bool flag)
        {
            this.ApplyFilter(range, field, filter as ColumnFilter, flag, false);
        }

        /// <summary>
        /// Checks the range with IsInTable first. When exactly one table matches, its own filter
        /// works on the table's range b with sheetOnly forced to false; with zero or several
        /// matches the sheet filter in Pictures gets the given range and sheetOnly. Both paths fill
        /// removed and added, which are then applied to ColumnSpans.
        /// </summary>
        public void ApplyFilter(CellRange range, int field, ColumnFilter filter, bool flag, bool sheetOnly)
        {
            if (!this.IsInTable(range))
            {
                throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
            }

            IEnumerable<IndexRange> removed, added;
            IList<TableItem> ks = this.Drawings.ayq(new List<CellRange>() { range });
            if (ks.Count == 1)
                ks[0].k.vb(this, ks[0].b, field, filter, flag, out removed, out added, false);
            else
                this.Pictures.vb(this, range, field, filter, flag, out removed, out added, sheetOnly);
            // Removed ranges are passed with false before added ranges with true, so for an index
            // in both lists the true call comes last.
            this.ColumnSpans.bd(removed, false);
            this.ColumnSpans.bd(added, true);
            if (ks.Count == 1)
                ks[0].be();
            // Layout is refreshed for the requested range even when the filter worked on the
            // table's range.
            this.Layout.jt(range);
        }

        /// <summary>
        /// Recomputes the sheet filter through Pictures.AutoFilter.a and applies the result to
        /// ColumnSpans in the same removed-then-added order, without checking FilterMode and
        /// without a layout refresh.
        /// </summary>
        public void RefreshAutoFilter()
        {
            IEnumerable<IndexRange> removed, added;
            this.Pictures.AutoFilter.a(this, out removed, out added);
            this.ColumnSpans.bd(removed, false);
            this.ColumnSpans.bd(added, true);
        }

        /// <summary>
        /// Uses the tables field, not the Tables property, and does nothing while that field is
        /// null or tableIds is null or empty. Each table whose t is listed and whose filter is in
        /// filter mode has its filter recomputed and applied to ColumnSpans; listed tables not in
        /// filter mode and unknown ids are skipped.
        /// </summary>
        public void SetHiddenRows(List<int> tableIds)
        {
            if (this.tables != null && tableIds != null && tableIds.Count > 0)
            {
                foreach (var i in this.tables.Tables)
                {
                    if (tableIds.Contains(i.t) && i.k.FilterMode)
                    {

                        IEnumerable<IndexRange> removed = null, added = null;
                        i.k.AutoFilter.a(this, out removed, out added);
                        this.ColumnSpans.bd(removed, false);
                        this.ColumnSpans.bd(added, true);
                    }
                }
            }
        }

        /// <summary>
        /// The getter reads Pivots.Name, not the sheetName field behind Name2.
        /// </summary>
        public string Name
        {
            get
            {
                return this.Pivots.Name;
            }

            set
            {
                // Checks run in this order: a null or empty name, a different sheet in Book.al
                // with the name, then any entry of that name in Book.cr_, which includes this
                // sheet itself. All of them see the name before TruncateAtNull and
                // ValidateSheetName run.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException(ResourceStrings.ExceptionNullArgument2);
                }

                var owner = this.Book.al[value];
                if (owner != null && owner != this)
                {
                    throw new ArgumentException(string.Format(ResourceStrings.ExceptionInvalidArgumentDuplicate2, "worksheet", value));
                }

                if (this.Book.cr_[value] != null)
                {
                    throw new ArgumentException(string.Format(ResourceStrings.ExceptionInvalidArgumentDuplicate2, "sheet tab", value));
                }

                value = this.TruncateAtNull(value);
                this.ValidateSheetName(value);
                // The old name must be read before Pivots.u changes it so that Book.al.b receives
                // both names.
                var oldName = this.Pivots.Name;
                this.Book.al.b(oldName, value);
                this.Pivots.u(value);
            }
        }

        /// <summary>
        /// Unlike Name, runs no empty, duplicate or validity check and passes both names to
        /// Book.al.b and Pivots.v unchanged.
        /// </summary>
        public void RenameSheetEntry(string oldName, string newName)
        {
            this.Book.al.b(oldName, newName);
            this.Pivots.v(oldName, newName);
        }

        /// <summary>
        /// Assigns Pivots.Name directly, so none of the Name setter's checks run, then calls
        /// Book.al.a().
        /// </summary>
        public void Rename(string name)
        {
            this.Pivots.Name = name;
            this.Book.al.a();
        }

        /// <summary>
        /// Reads through the method Pivots.c() but writes the Pivots.ColumnCount property, unlike
        /// RowCount, which uses Pivots.RowCount for both.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return this.Pivots.c();
            }

            set
            {
                this.Pivots.ColumnCount = value;
            }
        }

        public int RowCount
        {
            get
            {
                return this.Pivots.RowCount;
            }

            set
            {
                this.Pivots.RowCount = value;
            }
        }

        /// <summary>
        /// Both metadata lookups forward row and column unchanged to CellStoreAccess, creating it
        /// on first use.
        /// </summary>
        public object GetRowMetadata(int row, int column)
        {
            return this.CellStoreAccess.aup(row, column);
        }

        public object GetColumnMetadata(int row, int column)
        {
            return this.CellStoreAccess.auq(row, column);
        }

        public CellStore CellStoreAccess
        {
            get
            {
                if (this.book == null)
                {
                    this.book = new SheetCellSource(this);
                }

                return this.book;
            }
        }

        /// <summary>
        /// Rows and columns share the LineBuffer type, told apart by the first constructor
        /// argument, true for rows and false for columns.
        /// </summary>
        public AxisStore RowSpans
        {
            get
            {
                if (this.rowLineSet == null)
                {
                    this.rowLineSet = new LineBuffer(true, this);
                }

                return this.rowLineSet;
            }
        }

        public AxisStore ColumnSpans
        {
            get
            {
                if (this.columnLineSet == null)
                {
                    this.columnLineSet = new LineBuffer(false, this);
                }

                return this.columnLineSet;
            }
        }

        /// <summary>
        /// Both hidden tests query the ay member of the matching span store, creating the store on
        /// first use.
        /// </summary>
        public bool IsColumnHidden(int column)
        {
            return this.ColumnSpans.ay.b(column);
        }

        public bool IsRowHidden(int row)
        {
            return this.RowSpans.ay.b(row);
        }

        /// <summary>
        /// Each axis is replaced only when its collection is non-null: at.u, then at.y with the new
        /// collection, then bn. An empty collection still runs all three calls, and columns are
        /// handled before rows.
        /// </summary>
        public void SetHiddenRanges(AnchorCollection<int> columns = null, AnchorCollection<int> rows = null)
        {
            if (columns != null)
            {
                this.ColumnSpans.at.u();
                this.ColumnSpans.at.y(columns);
                this.ColumnSpans.bn();
            }

            if (rows != null)
            {
                this.RowSpans.at.u();
                this.RowSpans.at.y(rows);
                this.RowSpans.bn();
            }
        }

        public OutlineColumnInfo OutlineColumn
        {
            get
            {
                if (this.outlineColumn == null)
                {
                    this.outlineColumn = new OutlineColumnInfo();
                }

                return this.outlineColumn;
            }
        }

        /// <summary>
        /// Returns an OutlineSummary bound to this sheet, created once on first read.
        /// </summary>
        public OutlineSummary MergedRanges
        {
            get
            {
                if (this.outlineSummary == null)
                {
                    this.outlineSummary = new OutlineSummary(this);
                }

                return this.outlineSummary;
            }
        }

        /// <summary>
        /// ShowRowOutline and ShowColumnOutline are plain pass-throughs to the autoCalculate and
        /// showColumnOutline fields.
        /// </summary>
        public bool ShowRowOutline
        {
            get
            {
                return this.autoCalculate;
            }

            set
            {
                this.autoCalculate = value;
            }
        }

        public bool ShowColumnOutline
        {
            get
            {
                return this.showColumnOutline;
            }

            set
            {
                this.showColumnOutline = value;
            }
        }

        /// <summary>
        /// Returns ActiveCellStore, not the formatWriter field of the same type; ActiveIndex, Name,
        /// RowCount, Layout and many other members reach their data through it.
        /// </summary>
        public CalcEngine2 Pivots
        {
            get
            {
                return this.ActiveCellStore;
            }
        }

        /// <summary>
        /// Maps the cell to an index with Pivots.bp and asks Book.aj about it: the result is null
        /// when f reports the index absent, otherwise a new list holding item.a() for each stored
        /// item, empty when d returns null, so null and an empty list are distinct results.
        /// </summary>
        public List<GrapeCity.Documents.Excel.CommentItem> GetComments(int row, int column)
        {
            CacheTable store = this.Book.aj;
            int index = this.Pivots.bp(row, column);
            if (store.f(index))
            {
                List<GrapeCity.Documents.Excel.CommentItem> result = new List<GrapeCity.Documents.Excel.CommentItem>();
                List<GrapeCity.Documents.Excel.CommentItem> items = store.d(index);
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        result.Add(item.a());
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Forwards to Pivots.cm with no checks of its own.
        /// </summary>
        public void SetComments(int row, int column, List<GrapeCity.Documents.Excel.CommentItem> items)
        {
            this.Pivots.cm(row, column, items);
        }

        /// <summary>
        /// Returns ActiveRowAttributes, not the drawingLayer field.
        /// </summary>
        public DrawingLayer Cache
        {
            get
            {
                return this.ActiveRowAttributes;
            }
        }

        public CalcContext Layout
        {
            get
            {
                return this.Pivots.dn;
            }
        }

        /// <summary>
        /// Every read runs Pivots.dc and then EnsureSheetBook, which refreshes layout each time, so
        /// repeated reads repeat that work.
        /// </summary>
        public CalcEngine Tables
        {
            get
            {
                this.Pivots.dc();
                return this.EnsureSheetBook();
            }
        }

        /// <summary>
        /// Creates the engine only once, but RefreshLayout2 runs on every call, including the
        /// first.
        /// </summary>
        private CalcEngine EnsureSheetBook()
        {
            if (layoutEngine == null)
            {
                layoutEngine = this.Book.kr.alv(this);
            }

            this.RefreshLayout2();
            return layoutEngine;
        }

        /// <summary>
        /// Created as a RowProvider bound to this sheet on first read.
        /// </summary>
        public NoteStore CellFlags
        {
            get
            {
                if (navigator == null)
                {
                    navigator = new RowProvider(this);
                }

                return navigator;
            }
        }

        public CellList<object> CellValues
        {
            get
            {
                if (objectCells == null)
                {
                    objectCells = new CellList<object>(this.Book.ab);
                }

                return objectCells;
            }
        }

        public CellList<object> CellFormulas
        {
            get
            {
                if (valueCacheAlt == null)
                {
                    valueCacheAlt = new CellList<object>(this.Book.ac);
                }

                return valueCacheAlt;
            }
        }

        /// <summary>
        /// Unlike the other cell lists, built as a RowColumnShifter from Book.ad.
        /// </summary>
        public CellList<CellStyle> CellFormats
        {
            get
            {
                if (styleCache == null)
                {
                    styleCache = new RowColumnShifter(this.Book.ad);
                }

                return styleCache;
            }
        }

        public CellList<CellComment> Charts2
        {
            get
            {
                if (commentCells == null)
                {
                    commentCells = new CellList<CellComment>(this.Book.ae);
                }

                return commentCells;
            }
        }

        public CellList<int> IndexCellAccess
        {
            get
            {
                if (indexCells == null)
                {
                    indexCells = new CellList<int>(this.Book.af);
                }

                return indexCells;
            }
        }

        /// <summary>
        /// Built as an ItemIndex bound to this sheet rather than from a book member.
        /// </summary>
        public MergedCells Merges
        {
            get
            {
                if (this.history == null)
                {
                    this.history = new ItemIndex(this);
                }

                return this.history;
            }
        }

        public CellList<CellDataType> Filters
        {
            get
            {
                if (noteStore == null)
                {
                    noteStore = new CellList<CellDataType>(this.Book.ag);
                }

                return noteStore;
            }
        }

        public CellList<ConditionalFormat> Charts3
        {
            get
            {
                if (hyperlinkCache == null)
                {
                    hyperlinkCache = new CellList<ConditionalFormat>(this.Book.ah);
                }

                return hyperlinkCache;
            }
        }

        /// <summary>
        /// The interface member returns the same Filters list typed as object, so it too creates
        /// the list on first access.
        /// </summary>
        object GrapeCity.Documents.Excel.IWorksheet2.Filters => this.Filters;
    }
}
