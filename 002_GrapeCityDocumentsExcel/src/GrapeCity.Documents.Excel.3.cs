/*
 * Holds the worksheet's own state and the filtering operations that act on it. Simple settings are
 * plain fields behind pass-through properties, while helper objects such as page setup, row and
 * column models, views, selections and per-cell shift stores are created on first read and then
 * reused. Many properties route through ChartObjects (the Worksheet4 from Data) or through Book,
 * so reading them needs that object and the workbook to be reachable. The filter methods follow
 * one sequence: choose a table's autofilter or the sheet-level one, compute ranges to show and to
 * hide, apply the shown ranges before the hidden ones, then update table formula references and
 * register the range with Formulas.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace GrapeCity.Documents.Excel
{
	internal partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, GrapeCity.Documents.Excel.Drawing.IDrawingAnchor, GrapeCity.Documents.Excel.Drawing.IDrawingHost, ICalcHost
	{
		/// <summary>
		/// Reads and writes only sheetTitle; it is separate from Name, which goes through
		/// ChartObjects.Name and the validation in its setter.
		/// </summary>
		public string SheetName
		{
			get
			{
				return this.sheetTitle;
			}
			set
			{
				this.sheetTitle = value;
			}
		}

		/// <summary>
		/// Returns the same book field that Book compares with its default to decide whether to ask
		/// ParentSheet for the workbook.
		/// </summary>
		public HitTestArea Owner
		{
			get
			{
				return this.book;
			}
		}

		/// <summary>
		/// Assigning a sheet also sets that sheet's ParentSheet to this one, so the linked sheet
		/// can reach the workbook through Book. Reassigning the same instance does nothing, and
		/// assigning null leaves the old sheet's ParentSheet as it was.
		/// </summary>
		public Worksheet2 PreviousSheet
		{
			get
			{
				return this.previousSheet;
			}
			set
			{
				if (this.previousSheet != value)
				{
					this.previousSheet = value;
					if (this.previousSheet != null)
					{
						this.previousSheet.ParentSheet = this;
					}
				}
			}
		}

		/// <summary>
		/// Same linking rule as PreviousSheet: a new non-null next sheet gets this sheet as its
		/// ParentSheet.
		/// </summary>
		public Worksheet2 NextSheet
		{
			get
			{
				return this.nextSheet;
			}
			set
			{
				if (this.nextSheet != value)
				{
					this.nextSheet = value;
					if (this.nextSheet != null)
					{
						this.nextSheet.ParentSheet = this;
					}
				}
			}
		}

		/// <summary>
		/// Book follows this link whenever book is not its default, so it must be set on any sheet
		/// in that state.
		/// </summary>
		public Worksheet2 ParentSheet
		{
			get
			{
				return this.parentSheet;
			}
			set
			{
				if (this.parentSheet != value)
				{
					this.parentSheet = value;
				}
			}
		}

		/// <summary>
		/// Backed by ChartObjects.PendingRowIndex. Null and negative values throw
		/// InvalidOperationException, each with its own message. ApplyRowHeight runs only when a
		/// previous value existed and the new one is smaller: 10 then 4 calls ApplyRowHeight(4),
		/// while 4 then 10, or null then 4, only stores the value.
		/// </summary>
		public System.Nullable<int> ForcedColumns
		{
			get
			{
				return this.ChartObjects.PendingRowIndex;
			}
			set
			{
				if (!value.HasValue)
				{
					throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.WorksheetNegativeRowColCountText);
				}
				if (value.Value < 0)
				{
					throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionNegativeArgument);
				}
				System.Nullable<int> previous = this.ChartObjects.PendingRowIndex;
				this.ChartObjects.PendingRowIndex = value;
				if (previous.HasValue && previous.Value > value.Value)
				{
					this.ApplyRowHeight(value.Value);
				}
			}
		}

		/// <summary>
		/// Writes PendingRowIndex directly and skips the null and negative checks and the
		/// ApplyRowHeight call of the ForcedColumns setter, so null can be stored here.
		/// </summary>
		internal void SetPendingRowIndex(System.Nullable<int> a)
		{
			this.ChartObjects.PendingRowIndex = a;
		}

		/// <summary>
		/// Column counterpart of SetPendingRowIndex: it bypasses the validation and the
		/// ApplyColumnWidth call in DefaultRowHeight2.
		/// </summary>
		internal void SetPendingColumnIndex(System.Nullable<int> a)
		{
			this.ChartObjects.PendingColumnIndex = a;
		}

		/// <summary>
		/// Mirrors ForcedColumns for ChartObjects.PendingColumnIndex: null or negative throws, and
		/// only a decrease from a stored value calls ApplyColumnWidth with the new value. For
		/// example, 8 then 3 calls ApplyColumnWidth(3).
		/// </summary>
		public System.Nullable<int> DefaultRowHeight2
		{
			get
			{
				return this.ChartObjects.PendingColumnIndex;
			}
			set
			{
				if (!value.HasValue)
				{
					throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.WorksheetNegativeRowColCountText);
				}
				if (value.Value < 0)
				{
					throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionNegativeArgument);
				}
				System.Nullable<int> previous = this.ChartObjects.PendingColumnIndex;
				this.ChartObjects.PendingColumnIndex = value;
				if (previous.HasValue && previous.Value > value.Value)
				{
					this.ApplyColumnWidth(value.Value);
				}
			}
		}

		/// <summary>
		/// This property and the TextOption, IntOption and DoubleOption properties that follow are
		/// plain pass-throughs with no validation or side effects, and they store null as given.
		/// </summary>
		internal System.Nullable<int> IntOption1
		{
			get
			{
				return this.intOption1;
			}
			set
			{
				this.intOption1 = value;
			}
		}

		/// <summary>
		/// Stores into the MaxRow field rather than a field named after the property.
		/// </summary>
		internal System.Nullable<int> IntOption2
		{
			get
			{
				return this.MaxRow;
			}
			set
			{
				this.MaxRow = value;
			}
		}

		internal string TextOption1
		{
			get
			{
				return this.textOption1;
			}
			set
			{
				this.textOption1 = value;
			}
		}

		internal string TextOption2
		{
			get
			{
				return this.textOption2;
			}
			set
			{
				this.textOption2 = value;
			}
		}

		internal string TextOption3
		{
			get
			{
				return this.textOption3;
			}
			set
			{
				this.textOption3 = value;
			}
		}

		internal string TextOption4
		{
			get
			{
				return this.textOption4;
			}
			set
			{
				this.textOption4 = value;
			}
		}

		internal string TextOption5
		{
			get
			{
				return this.textOption5;
			}
			set
			{
				this.textOption5 = value;
			}
		}

		internal string TextOption6
		{
			get
			{
				return this.textOption6;
			}
			set
			{
				this.textOption6 = value;
			}
		}

		internal System.Nullable<int> IntOption3
		{
			get
			{
				return this.intOption3;
			}
			set
			{
				this.intOption3 = value;
			}
		}

		internal System.Nullable<int> IntOption4
		{
			get
			{
				return this.intOption4;
			}
			set
			{
				this.intOption4 = value;
			}
		}

		internal System.Nullable<int> IntOption5
		{
			get
			{
				return this.intOption5;
			}
			set
			{
				this.intOption5 = value;
			}
		}

		internal System.Nullable<int> IntOption6
		{
			get
			{
				return this.intOption6;
			}
			set
			{
				this.intOption6 = value;
			}
		}

		/// <summary>
		/// Backed by the cachedDouble field.
		/// </summary>
		internal System.Nullable<double> DoubleOption1
		{
			get
			{
				return this.cachedDouble;
			}
			set
			{
				this.cachedDouble = value;
			}
		}

		internal System.Nullable<double> DoubleOption2
		{
			get
			{
				return this.doubleOption2;
			}
			set
			{
				this.doubleOption2 = value;
			}
		}

		internal string TextOption7
		{
			get
			{
				return this.textOption7;
			}
			set
			{
				this.textOption7 = value;
			}
		}

		internal string TextOption8
		{
			get
			{
				return this.textOption8;
			}
			set
			{
				this.textOption8 = value;
			}
		}

		/// <summary>
		/// Returns the field as is, with no lazy creation; IsHidden calls ContainsKey on this
		/// value.
		/// </summary>
		internal System.Collections.Generic.Dictionary<string, object> ExtraProperties
		{
			get
			{
				return this.properties;
			}
			set
			{
				this.properties = value;
			}
		}

		internal System.Nullable<int> IntOption7
		{
			get
			{
				return this.intOption7;
			}
			set
			{
				this.intOption7 = value;
			}
		}

		internal string TextOption9
		{
			get
			{
				return this.textOption9;
			}
			set
			{
				this.textOption9 = value;
			}
		}

		internal string TextOption10
		{
			get
			{
				return this.textOption10;
			}
			set
			{
				this.textOption10 = value;
			}
		}

		public int OutlineLevel
		{
			get
			{
				return this.outlineLevel;
			}
			set
			{
				this.outlineLevel = value;
			}
		}

		internal int ReadOrder
		{
			get
			{
				return this.readOrder;
			}
			set
			{
				this.readOrder = value;
			}
		}

		internal string DisplayPrefix
		{
			get
			{
				return this.displayPrefix;
			}
			set
			{
				this.displayPrefix = value;
			}
		}

		internal DisplayMode CalcState
		{
			get
			{
				return this.calcState;
			}
			set
			{
				this.calcState = value;
			}
		}

		internal string CachedKey
		{
			get
			{
				return this.cachedKey;
			}
			set
			{
				this.cachedKey = value;
			}
		}

		internal string TextOption11
		{
			get
			{
				return this.textOption11;
			}
			set
			{
				this.textOption11 = value;
			}
		}

		internal string TextOption12
		{
			get
			{
				return this.textOption12;
			}
			set
			{
				this.textOption12 = value;
			}
		}

		internal bool IsDirty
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

		internal bool IsLoading
		{
			get
			{
				return this.isLoading;
			}
			set
			{
				this.isLoading = value;
			}
		}

		/// <summary>
		/// Created on first read and never replaced, because there is no setter.
		/// </summary>
		internal StyleEntry DataProvider
		{
			get
			{
				if (this.dataProvider == null)
				{
					this.dataProvider = new StyleEntry();
				}
				return this.dataProvider;
			}
		}

		public bool IsSelected2
		{
			get
			{
				return this.isSelectedFlag;
			}
			set
			{
				this.isSelectedFlag = value;
			}
		}

		public bool IsProtected
		{
			get
			{
				return this.isProtectedFlag;
			}
			set
			{
				this.isProtectedFlag = value;
			}
		}

		/// <summary>
		/// Fixed at false for this class.
		/// </summary>
		public bool IsPreview
		{
			get
			{
				return false;
			}
		}

		public bool IsSelected
		{
			get
			{
				return this.selected;
			}
			set
			{
				this.selected = value;
			}
		}

		/// <summary>
		/// Stored in RowOptions.d, so the first read or write creates RowOptions from
		/// Book.DefaultCache.
		/// </summary>
		public object Tag
		{
			get
			{
				return this.RowOptions.d;
			}
			set
			{
				this.RowOptions.d = value;
			}
		}

		/// <summary>
		/// Stored in CellTypes.d; the first access creates the InsertionCellShifter behind
		/// CellTypes.
		/// </summary>
		public GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle CellType
		{
			get
			{
				return this.CellTypes.d;
			}
			set
			{
				this.CellTypes.d = value;
			}
		}

		/// <summary>
		/// Stored in RowStyles.d; the first access creates that store from Book.FillCache.
		/// </summary>
		public CellFormat2 CellStyle
		{
			get
			{
				return this.RowStyles.d;
			}
			set
			{
				this.RowStyles.d = value;
			}
		}

		/// <summary>
		/// Lazy creation written as an assignment inside the null test: the new ProtectionSettings
		/// is stored in printLayout and returned in the same step.
		/// </summary>
		public ProtectionSettings RowHeaders
		{
			get
			{
				ProtectionSettings result;
				if ((result = this.printLayout) == null)
				{
					result = (this.printLayout = new ProtectionSettings());
				}
				return result;
			}
		}

		public ItemCollection Rows2
		{
			get
			{
				ItemCollection result;
				if ((result = this.groupState) == null)
				{
					result = (this.groupState = new ItemCollection());
				}
				return result;
			}
		}

		public WorksheetSettings Protection
		{
			get
			{
				WorksheetSettings result;
				if ((result = this.rangeSnapshot) == null)
				{
					result = (this.rangeSnapshot = new WorksheetSettings(this));
				}
				return result;
			}
		}

		public ViewOptionsCollection Columns2
		{
			get
			{
				ViewOptionsCollection result;
				if ((result = this.viewState) == null)
				{
					result = (this.viewState = new ViewOptionsCollection(this));
				}
				return result;
			}
		}

		/// <summary>
		/// Reading this can change Columns2: if it has no items, a new ViewOptions for this sheet
		/// is appended. The last item is always the one returned, so with several views the most
		/// recently added one is used.
		/// </summary>
		public ViewOptions SheetView
		{
			get
			{
				if (this.Columns2.Items.Count == 0)
				{
					this.Columns2.Items.Add(new ViewOptions(this));
				}
				return this.Columns2.Items.Last<ViewOptions>();
			}
		}

		/// <summary>
		/// Appends an empty Selection2 when the view has none, so a selection is always returned.
		/// With a Pane present, the first selection that IsActiveSelection accepts is chosen.
		/// Without a pane, or when none matches, the last selection is returned.
		/// </summary>
		public Selection2 Selection
		{
			get
			{
				if (this.SheetView.Selections.Count == 0)
				{
					this.SheetView.Selections.Add(new Selection2());
				}
				Selection2 selection = null;
				if (this.SheetView.Pane != null)
				{
					selection = this.SheetView.Selections.Find(new Predicate<Selection2>(this.IsActiveSelection));
				}
				if (selection == null)
				{
					return this.SheetView.Selections.Last<Selection2>();
				}
				return selection;
			}
		}

		public SheetViewCollection PageBreaks
		{
			get
			{
				SheetViewCollection result;
				if ((result = this.renderCache) == null)
				{
					result = (this.renderCache = new SheetViewCollection(this));
				}
				return result;
			}
		}

		public DataPoint Calculation
		{
			get
			{
				return this.dataPoint;
			}
			set
			{
				this.dataPoint = value;
			}
		}

		/// <summary>The sheet's embedded objects (oleObjects), which the loader resolves and the shapes find by id.</summary>
		public GrapeCity.Documents.Excel.Drawing.OleObjectList Drawing
		{
			get
			{
				return this.oleObjects;
			}
			set
			{
				this.oleObjects = value;
			}
		}

		public StringList Layout
		{
			get
			{
				return this.defaultStyle;
			}
			set
			{
				this.defaultStyle = value;
			}
		}

		/// <summary>
		/// Creates the set on first read; assigning null is allowed, and the next read then creates
		/// an empty set.
		/// </summary>
		public System.Collections.Generic.HashSet<string> HiddenNames
		{
			get
			{
				if (this.processedNames == null)
				{
					this.processedNames = new System.Collections.Generic.HashSet<string>();
				}
				return this.processedNames;
			}
			set
			{
				this.processedNames = value;
			}
		}

		/// <summary>
		/// Tests processedNames directly, so checking it never creates the set the way HiddenNames
		/// does; it is true only for a non-empty set.
		/// </summary>
		public bool HasFilters
		{
			get
			{
				return this.processedNames != null && this.processedNames.Count != 0;
			}
		}

		/// <summary>
		/// Same test for fieldNames, the set behind HiddenColumns.
		/// </summary>
		public bool HasFilters2
		{
			get
			{
				return this.fieldNames != null && this.fieldNames.Count != 0;
			}
		}

		public System.Collections.Generic.HashSet<string> HiddenColumns
		{
			get
			{
				if (this.fieldNames == null)
				{
					this.fieldNames = new System.Collections.Generic.HashSet<string>();
				}
				return this.fieldNames;
			}
			set
			{
				this.fieldNames = value;
			}
		}

		public SpreadsheetDocument Book
		{
			get
			{
				// When book is not its default (none) the workbook comes from ParentSheet, so ParentSheet must
				// be set in that case.
				if (this.book != default(HitTestArea))
				{
					return this.ParentSheet.Book;
				}
				return base.e as SpreadsheetDocument;
			}
		}

		/// <summary>
		/// Always casts base.e, unlike Book, which follows ParentSheet when book is not its
		/// default.
		/// </summary>
		GrapeCity.Documents.Excel.Drawing.IDrawingWorkbook GrapeCity.Documents.Excel.Drawing.IDrawingAnchor.Workbook
		{
			get
			{
				return base.e as SpreadsheetDocument;
			}
		}

		IWorkbook2 GrapeCity.Documents.Excel.Drawing.IDrawingAnchor.Book
		{
			get
			{
				return this.Book;
			}
		}

		public object Tag2
		{
			get
			{
				return this.metadata;
			}
			set
			{
				this.metadata = value;
			}
		}

		public int UsedRangeCount
		{
			get
			{
				return this.usedRangeCount;
			}
			set
			{
				this.usedRangeCount = value;
			}
		}

		public Visibility Visible
		{
			get
			{
				return this.visibility;
			}
			set
			{
				this.visibility = value;
			}
		}

		/// <summary>
		/// True when ChartObjects reports at least one range from GetMergedRanges(false).
		/// </summary>
		public bool HasCustomFormats
		{
			get
			{
				return this.ChartObjects.GetMergedRanges(false).Count > 0;
			}
		}

		/// <summary>
		/// Goes through Charts, whose getter runs ChartObjects.Recalculate and RefreshLayout on
		/// every read.
		/// </summary>
		public bool HasFilter
		{
			get
			{
				return this.Charts.IsDirty;
			}
		}

		/// <summary>
		/// Reads and writes SheetView.Visible; the first use can append a default view.
		/// </summary>
		public bool IsProtected2
		{
			get
			{
				return this.SheetView.Visible;
			}
			set
			{
				this.SheetView.Visible = value;
			}
		}

		/// <summary>
		/// Whether the sheet prints its gridlines: the grid print options' flag, which the page setup
		/// serializer writes as ShowGridLine. (It stood under the name ShowFormulas, which Worksheet2.cs
		/// gives the show-formulas flag.)
		/// </summary>
		public bool PrintGridlines
		{
			get
			{
				return this.PrintSetup.Orientation != null && this.PrintSetup.Orientation.nnu;
			}
			set
			{
				// Clearing the flag when no GridPrintOptions exists returns at once without
				// creating one; only a true value creates the options object.
				if (this.PrintSetup.Orientation == null)
				{
					if (!value)
					{
						return;
					}
					this.PrintSetup.Orientation = new GridPrintOptions();
				}
				this.PrintSetup.Orientation.nnu = value;
			}
		}

		/// <summary>
		/// Password, HeaderFooterRight and Encoding map to Prefix, SheetName and Suffix of
		/// Formulas, which is ChartObjects.Calculator.
		/// </summary>
		public string Password
		{
			get
			{
				return this.Formulas.Prefix;
			}
			set
			{
				this.Formulas.Prefix = value;
			}
		}

		public string HeaderFooterRight
		{
			get
			{
				return this.Formulas.SheetName;
			}
			set
			{
				this.Formulas.SheetName = value;
			}
		}

		public string Encoding
		{
			get
			{
				return this.Formulas.Suffix;
			}
			set
			{
				this.Formulas.Suffix = value;
			}
		}

		/// <summary>
		/// Stored inverted: setting true writes Recalculate = false on the lazily created
		/// Protection settings.
		/// </summary>
		public bool IsTabSelected
		{
			get
			{
				return !this.Protection.Calc.Recalculate;
			}
			set
			{
				this.Protection.Calc.Recalculate = !value;
			}
		}

		/// <summary>
		/// Returns -1 while SheetView.ShowComments is set, and SheetView.RowHeight otherwise.
		/// </summary>
		public int TabColorIndex
		{
			get
			{
				if (this.SheetView.ShowComments)
				{
					return -1;
				}
				return this.SheetView.RowHeight;
			}
		}

		/// <summary>
		/// The setter clears ShowComments before storing the converted value, so afterwards
		/// TabColorIndex returns that stored value instead of -1.
		/// </summary>
		public ColorValue TabColor2
		{
			get
			{
				return this.Book.Events.sr.ape(this.SheetView.RowHeight, 0.0);
			}
			set
			{
				this.SheetView.ShowComments = false;
				this.SheetView.RowHeight = this.Book.Events.sr.apd(value, 64);
			}
		}

		/// <summary>
		/// A hidden sheet, when SheetTabs2 is not empty, gets a position after all worksheets. For
		/// example, with 5 worksheets and the sheet at position 1 in SheetTabs2, the result is 6.
		/// </summary>
		public int Index
		{
			get
			{
				if (this.IsHidden && this.Book.SheetTabs2.Count > 0)
				{
					return this.Book.Worksheets2.Count + this.Book.SheetTabs2.IndexOf(this);
				}
				return this.Book.Worksheets2.IndexOf(this);
			}
			set
			{
				// The target is clamped to 0 through count - 1: with 4 worksheets, 9 becomes 3 and
				// -2 becomes 0.
				int count = this.Book.Worksheets2.Count;
				if (value < 0)
				{
					value = 0;
				}
				else if (value >= count)
				{
					value = count - 1;
				}
				int current = this.Book.Worksheets2.IndexOf(this);
				if (current != value)
				{
					// The SheetIndex values are taken in list order before the move and given back
					// by position after it, so the sequence of SheetIndex values does not move
					// with the sheets. For example, A, B, C with indexes 0, 1, 2 become C, A, B
					// with indexes 0, 1, 2 after moving C to position 0.
					System.Collections.Generic.List<int> sheetIndexes = new System.Collections.Generic.List<int>();
					foreach (Worksheet2 sheet in this.Book.Worksheets2)
					{
						sheetIndexes.Add(sheet.SheetIndex);
					}
					this.Book.Worksheets2.Move(current, value);
					for (int i = 0; i < this.Book.Worksheets2.Count; i++)
					{
						this.Book.Worksheets2[i].SheetIndex = sheetIndexes[i];
					}
				}
			}
		}

		/// <summary>
		/// Returns this sheet's position in SheetTabs2, not a column count.
		/// </summary>
		public int ColumnCount2
		{
			get
			{
				return this.Book.SheetTabs2.IndexOf(this);
			}
		}

		/// <summary>
		/// True when ExtraProperties holds the key "addition" or when OutlineLevel equals 3.
		/// </summary>
		public bool IsHidden
		{
			get
			{
				return this.ExtraProperties.ContainsKey("addition") || this.OutlineLevel == 3;
			}
		}

		public bool FilterEnabled
		{
			get
			{
				return this.Filters.FilterEnabled;
			}
			set
			{
				this.Filters.FilterEnabled = value;
			}
		}

		/// <summary>
		/// Turning the mode off first runs ClearFilters, which shows filtered rows, and then stores
		/// false; turning it on only stores the flag.
		/// </summary>
		public bool AutoFilterMode
		{
			get
			{
				return this.Hyperlinks.AutoFilterMode;
			}
			set
			{
				if (!value)
				{
					this.ClearFilters();
				}
				this.Hyperlinks.AutoFilterMode = value;
			}
		}

		/// <summary>
		/// b is a column offset inside range a and must be at least 0 and less than a.ColumnCount;
		/// a range that crosses a table edge also throws. Only the first intersecting table is
		/// used, and nothing happens unless the chosen filter is in filter mode.
		/// </summary>
		public void SetRangeSize(CellRange5 a, int b)
		{
			if (b < 0 || b >= a.ColumnCount || !this.IsInTable(a))
			{
				throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidOperation);
			}
			System.Collections.Generic.IList<GrapeCity.Documents.Excel.Core.Table.TableDefinition> tables = this.Tables.GetIntersectedTables(new System.Collections.Generic.List<CellRange5> { a });
			if (tables.Count > 0 ? tables[0].AutoFilter.FilterMode : this.Hyperlinks.FilterMode)
			{
				ISheetModel filter = tables.Count > 0 ? tables[0].AutoFilter : this.Hyperlinks;
				// A table filter takes b as it is. The sheet filter rebases b to the filter's own
				// range: if a starts at column 3, b is 2 and the autofilter starts at column 1,
				// the column passed is 3 + 2 - 1 = 4.
				int column = tables.Count > 0 ? b : a.StartColumn + b - filter.AutoFilter.Range.StartColumn;
				((AutoFilterSheet)filter).ClearColumnFilter(column, (Worksheet3)this);
				if (tables.Count > 0)
				{
					tables[0].UpdateFormulaReferences();
					// The range is registered only when clearing this column took the table out of
					// filter mode.
					if (!tables[0].AutoFilter.FilterMode)
					{
						this.Formulas.Register(a);
					}
				}
			}
		}

		public void ClearFilters()
		{
			// FilterMode is read before ShowAllRows because it can change it. Formulas.Clear must run only
			// on a real change from filtering to not filtering.
			bool filterMode = this.Hyperlinks.FilterMode;
			if (filterMode)
			{
				((AutoFilterSheet)this.Hyperlinks).ShowAllRows((Worksheet3)this);
			}
			if (filterMode && !this.Hyperlinks.FilterMode)
			{
				this.Formulas.Clear();
			}
			// Runs whether or not any rows were filtered.
			this.Protection.IsTabSelected = false;
		}

		/// <summary>
		/// When the table's filter is on, shows all rows through the table's own worksheet and
		/// updates its formula references. The range is registered with Formulas only if that call
		/// actually turned filter mode off.
		/// </summary>
		public void AddTable(GrapeCity.Documents.Excel.Core.Table.TableDefinition a)
		{
			bool filterMode = a.AutoFilter.FilterMode;
			if (filterMode)
			{
				a.AutoFilter.ShowAllRows(a.Worksheet);
				a.UpdateFormulaReferences();
			}
			if (filterMode && !a.AutoFilter.FilterMode)
			{
				this.Formulas.Register(a.Range);
			}
		}

		void Worksheet3.AddTable(object a)
		{
			// The argument is cast with as, so any object that is not a TableDefinition arrives as
			// null.
			this.AddTable(a as GrapeCity.Documents.Excel.Core.Table.TableDefinition);
		}

		/// <summary>
		/// Tables are checked in list order. The first table that fully contains a gives true, and
		/// the first that only overlaps a gives false. A range touched by no table gives true. If a
		/// lies inside a later table but overlaps an earlier one, the result is false.
		/// </summary>
		private bool IsInTable(CellRange5 a)
		{
			foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in this.Tables.Tables)
			{
				if (table.Range.ContainsRange(a))
				{
					return true;
				}
				if (table.Range.Intersects(a))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True as soon as any table's range intersects a, whether it contains a fully or only in
		/// part.
		/// </summary>
		private bool IsFilteredInTable(CellRange5 a)
		{
			foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in this.Tables.Tables)
			{
				if (table.Range.Intersects(a))
				{
					return true;
				}
			}
			return false;
		}

		private bool CanGroupRange(CellRange5 a, SortOrientation b)
		{
			QueryResult merged = this.ChartObjects.SpillStore.s();
			// Gives false when there is no query result or when the Counts tests on this line
			// exclude a.
			if (merged == null || merged.Counts.l || !merged.Counts.ai(a))
			{
				return false;
			}
			for (int i = 0; i < merged.Entries.Count; i++)
			{
				CellRange5 range = merged.Entries[i];
				if (range.Intersects(a))
				{
					// With Columns orientation, a matching entry must span more than one row; with
					// Rows orientation, more than one column. Only entries that intersect a are
					// considered.
					if ((b == SortOrientation.Columns && range.RowCount > 1) || (b == SortOrientation.Rows && range.ColumnCount > 1))
					{
						return true;
					}
				}
			}
			return false;
		}

		void Worksheet3.SetRangeStyle(CellRange5 a, int b, object c, bool d)
		{
			// Casts c to FilterCriteria with as and always passes false for the last flag.
			this.SetRangeStyle(a, b, c as FilterCriteria, d, false);
		}

		public void SetRangeStyle(CellRange5 a, int b, FilterCriteria c, bool d, bool e)
		{
			if (!this.IsInTable(a))
			{
				throw new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidOperation);
			}
			System.Collections.Generic.IEnumerable<IndexSpan> firstRanges;
			System.Collections.Generic.IEnumerable<IndexSpan> secondRanges;
			// With exactly one intersecting table, the filter is applied to that table's whole
			// range and the last flag is forced to false. With zero tables, or two or more, the
			// sheet-level filter is applied to a using e.
			System.Collections.Generic.IList<GrapeCity.Documents.Excel.Core.Table.TableDefinition> tables = this.Tables.GetIntersectedTables(new System.Collections.Generic.List<CellRange5> { a });
			if (tables.Count == 1)
			{
				tables[0].AutoFilter.ApplyFilter(this, tables[0].Range, b, c, d, out firstRanges, out secondRanges, false);
			}
			else
			{
				((AutoFilterSheet)this.Hyperlinks).ApplyFilter(this, a, b, c, d, out firstRanges, out secondRanges, e);
			}
			// Shown ranges are applied before hidden ones, so a row that appears in both lists
			// ends up hidden.
			this.Rows.SetHidden(firstRanges, false);
			this.Rows.SetHidden(secondRanges, true);
			if (tables.Count == 1)
			{
				tables[0].UpdateFormulaReferences();
			}
			this.Formulas.Register(a);
		}

		/// <summary>
		/// Re-evaluates only the sheet-level autofilter and reapplies its visibility, showing rows
		/// before hiding them; table filters are handled by RecalculateTables.
		/// </summary>
		public void Recalculate()
		{
			System.Collections.Generic.IEnumerable<IndexSpan> firstRanges;
			System.Collections.Generic.IEnumerable<IndexSpan> secondRanges;
			this.Hyperlinks.AutoFilter.CalculateVisibleRanges(this, out firstRanges, out secondRanges);
			this.Rows.SetHidden(firstRanges, false);
			this.Rows.SetHidden(secondRanges, true);
		}

		public void RecalculateTables(System.Collections.Generic.List<int> a)
		{
			// Does nothing when the pivotTables field was never set or the id list is null or
			// empty. It reads the field directly, so no table collection is created here.
			if (this.pivotTables != null && a != null && a.Count > 0)
			{
				foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in this.pivotTables.Tables)
				{
					// Only tables whose Id is listed and whose filter is currently on are
					// recomputed.
					if (a.Contains(table.Id) && table.AutoFilter.FilterMode)
					{
						System.Collections.Generic.IEnumerable<IndexSpan> firstRanges = null;
						System.Collections.Generic.IEnumerable<IndexSpan> secondRanges = null;
						table.AutoFilter.AutoFilter.CalculateVisibleRanges(this, out firstRanges, out secondRanges);
						this.Rows.SetHidden(firstRanges, false);
						this.Rows.SetHidden(secondRanges, true);
					}
				}
			}
		}

		public string Name
		{
			get
			{
				return this.ChartObjects.Name;
			}
			set
			{
				// Null or empty names throw ArgumentException. A worksheet match is allowed only
				// when it is this sheet, so renaming to the current name passes, while any match
				// in SheetTabs2 throws.
				if (string.IsNullOrEmpty(value))
				{
					throw new System.ArgumentException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionNullArgument);
				}
				Worksheet2 existing = this.Book.Worksheets2[value];
				if (existing != null && existing != this)
				{
					throw new System.ArgumentException(string.Format(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgumentDuplicate, "worksheet", value));
				}
				if (this.Book.SheetTabs2[value] != null)
				{
					throw new System.ArgumentException(string.Format(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionInvalidArgumentDuplicate, "sheet tab", value));
				}
				// The duplicate checks above use the value before TrimAtNull; validation then runs
				// on the trimmed value.
				value = this.TrimAtNull(value);
				this.ValidateSheetName(value);
				// The old name is read before ChartObjects.RenameSheet, because RenameReferences
				// needs both the old and the new name to update references across the workbook.
				string oldName = this.ChartObjects.Name;
				this.Book.Worksheets2.RenameReferences(oldName, value);
				this.ChartObjects.RenameSheet(value);
			}
		}

		/// <summary>
		/// Runs the same reference rename and sheet rename as the Name setter, with a as the old
		/// name and b as the new one, but without null, duplicate or format checks.
		/// </summary>
		public void SetNameRef(string a, string b)
		{
			this.Book.Worksheets2.RenameReferences(a, b);
			this.ChartObjects.RenameSheet(b);
		}

		/// <summary>
		/// Stores the name directly and only resets the workbook's sheet index; references held
		/// elsewhere are not renamed.
		/// </summary>
		public void SetName(string a)
		{
			this.ChartObjects.Name = a;
			this.Book.Worksheets2.ResetIndex();
		}

		/// <summary>
		/// The getter calls GetTotalColumnCount, while the setter writes ChartObjects.ColumnCount,
		/// so a read goes through a different member than the write.
		/// </summary>
		public int ColumnCount
		{
			get
			{
				return this.ChartObjects.GetTotalColumnCount();
			}
			set
			{
				this.ChartObjects.ColumnCount = value;
			}
		}

		public int RowCount
		{
			get
			{
				return this.ChartObjects.RowCount;
			}
			set
			{
				this.ChartObjects.RowCount = value;
			}
		}

		/// <summary>
		/// Both cell getters pass the row and column arguments through unchanged to the PrintSetup
		/// lookups.
		/// </summary>
		public object GetCellValue(int a, int b)
		{
			return this.PrintSetup.GetPrintTitleRow(a, b);
		}

		public object GetCellFormula(int a, int b)
		{
			return this.PrintSetup.GetPrintTitleColumn(a, b);
		}

		/// <summary>
		/// Creates a ControlContext bound to this sheet on first read and returns the same instance
		/// afterwards.
		/// </summary>
		public IPageSetup2 PrintSetup
		{
			get
			{
				if (this.chartLinks == null)
				{
					this.chartLinks = new ControlContext(this);
				}
				return this.chartLinks;
			}
		}

		/// <summary>
		/// Columns and Rows are both RowModel instances bound to this sheet; the constructor flag
		/// is true for the column model and false for the row model.
		/// </summary>
		public ISheet Columns
		{
			get
			{
				if (this.columnMetrics == null)
				{
					this.columnMetrics = new RowModel(true, this);
				}
				return this.columnMetrics;
			}
		}

		public ISheet Rows
		{
			get
			{
				if (this.calcEngine == null)
				{
					this.calcEngine = new RowModel(false, this);
				}
				return this.calcEngine;
			}
		}

		/// <summary>
		/// Both outline checks delegate to the model's ay member for the given index.
		/// </summary>
		public bool IsRowOutlined(int a)
		{
			return this.Rows.ay.b(a);
		}

		public bool IsColumnOutlined(int a)
		{
			return this.Columns.ay.b(a);
		}

		/// <summary>
		/// Each axis is optional: a null argument leaves that axis untouched. For a given list, the
		/// model's at store is trimmed and then loaded, and its caches are invalidated so later
		/// reads see the new outline data.
		/// </summary>
		public void SetOutlines(AnchorCollection<int> a = null, AnchorCollection<int> b = null)
		{
			if (a != null)
			{
				this.Rows.at.TrimExcess();
				this.Rows.at.y(a);
				this.Rows.InvalidateCaches();
			}
			if (b != null)
			{
				this.Columns.at.TrimExcess();
				this.Columns.at.y(b);
				this.Columns.InvalidateCaches();
			}
		}

		public ImageCache2 OutlineColumn
		{
			get
			{
				if (this.cachedChart == null)
				{
					this.cachedChart = new ImageCache2();
				}
				return this.cachedChart;
			}
		}

		public RangeCollection Outline
		{
			get
			{
				if (this.pageState == null)
				{
					this.pageState = new RangeCollection(this);
				}
				return this.pageState;
			}
		}

		public bool ShowRowOutline
		{
			get
			{
				return this.nqo;
			}
			set
			{
				this.nqo = value;
			}
		}

		public bool ShowColumnOutline
		{
			get
			{
				return this.la;
			}
			set
			{
				this.la = value;
			}
		}

		/// <summary>
		/// Returns the Data object that holds the name, counts, pending indexes and calculator used
		/// by many members here.
		/// </summary>
		public Worksheet4 ChartObjects
		{
			get
			{
				return this.Data;
			}
		}

		public System.Collections.Generic.List<RichTextRun> GetRowGroups(int a, int b)
		{
			// Returns null when Book.Defaults has no runs for the cell's string id. It returns an
			// empty list when the id is known but no run list is found. Otherwise it returns a new
			// list built from run.a() of each stored run, so the list itself is separate from the
			// stored one.
			RichRunMap runs = this.Book.Defaults;
			int stringId = this.ChartObjects.GetStringIdAt(a, b);
			if (runs.f(stringId))
			{
				System.Collections.Generic.List<RichTextRun> result = new System.Collections.Generic.List<RichTextRun>();
				System.Collections.Generic.List<RichTextRun> source = runs.d(stringId);
				if (source != null)
				{
					foreach (RichTextRun run in source)
					{
						result.Add(run.a());
					}
				}
				return result;
			}
			return null;
		}

		public void SetRowGroups(int a, int b, System.Collections.Generic.List<RichTextRun> c)
		{
			// Passes the runs to ChartObjects.SetRichText, which is the storage that GetRowGroups
			// reads back through the workbook's run map.
			this.ChartObjects.SetRichText(a, b, c);
		}

		public SheetLayoutEngine PageSetup
		{
			get
			{
				return this.Outline2;
			}
		}

		public IFormulaContext Formulas
		{
			get
			{
				return this.ChartObjects.Calculator;
			}
		}

		/// <summary>
		/// Every read runs ChartObjects.Recalculate before returning the store, so callers that
		/// read it often pay for each recalculation.
		/// </summary>
		public IWorksheetOperations Charts
		{
			get
			{
				this.ChartObjects.Recalculate();
				return this.GetCellsRange();
			}
		}

		/// <summary>
		/// The store is created once through Book.Events.CreateFormatStore, but RefreshLayout runs
		/// on every call.
		/// </summary>
		private IWorksheetOperations GetCellsRange()
		{
			if (this.layoutEngine == null)
			{
				this.layoutEngine = this.Book.Events.CreateFormatStore(this);
			}
			this.RefreshLayout();
			return this.layoutEngine;
		}

		public ICellSelection Styles
		{
			get
			{
				if (this.cellSelection == null)
				{
					this.cellSelection = new CellSelectionStore(this);
				}
				return this.cellSelection;
			}
		}

		/// <summary>
		/// Each of these per-cell stores is created on first read around its matching workbook
		/// cache (here DefaultCache), so Book must be reachable at that moment.
		/// </summary>
		public SheetShiftBase<object> RowOptions
		{
			get
			{
				if (this.cachedStyles == null)
				{
					this.cachedStyles = new SheetShiftBase<object>(this.Book.DefaultCache);
				}
				return this.cachedStyles;
			}
		}

		public SheetShiftBase<object> ColumnOptions
		{
			get
			{
				if (this.cachedFormats == null)
				{
					this.cachedFormats = new SheetShiftBase<object>(this.Book.AlternateCache);
				}
				return this.cachedFormats;
			}
		}

		/// <summary>
		/// Uses the InsertionCellShifter subtype instead of the plain base store.
		/// </summary>
		public SheetShiftBase<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle> CellTypes
		{
			get
			{
				if (this.styleCache == null)
				{
					this.styleCache = new InsertionCellShifter(this.Book.StyleCache);
				}
				return this.styleCache;
			}
		}

		public SheetShiftBase<CellStyleOptions> CellStyles
		{
			get
			{
				if (this.borderCache == null)
				{
					this.borderCache = new SheetShiftBase<CellStyleOptions>(this.Book.BorderCache);
				}
				return this.borderCache;
			}
		}

		public SheetShiftBase<int> CellIndexes
		{
			get
			{
				if (this.intCache == null)
				{
					this.intCache = new SheetShiftBase<int>(this.Book.IntCache);
				}
				return this.intCache;
			}
		}

		/// <summary>
		/// Created on first read as a CellStateIndex bound to this sheet.
		/// </summary>
		public IMergeIndex Comments4
		{
			get
			{
				if (this.mergeIndex == null)
				{
					this.mergeIndex = new CellStateIndex(this);
				}
				return this.mergeIndex;
			}
		}

		public SheetShiftBase<CellFormat2> RowStyles
		{
			get
			{
				if (this.fontCache == null)
				{
					this.fontCache = new SheetShiftBase<CellFormat2>(this.Book.FillCache);
				}
				return this.fontCache;
			}
		}

		/// <summary>
		/// Compared with its default value in Book to decide whether to follow ParentSheet.
		/// </summary>
		private HitTestArea book;

		private Worksheet4 cellsHost;

		private SheetLayoutEngine formulaSet;

		private ISheet columnMetrics;

		private ISheet calcEngine;

		private IPageSetup2 chartLinks;

		private IWorksheetOperations layoutEngine;

		private IConditionalFormats conditionalFormats;

		private IDataValidation dataValidations;

		private GrapeCity.Documents.Excel.Core.Table.TableCollection2 pivotTables;

		private ISheetModel sparklines;

		private IHyperlinks2 filters;

		private LegacyCommentsSheet formatting;

		private CommentsSheet drawingLayer;

		private IDrawingSheet pictureCache;

		private IPivotEngine chartList;

		private GrapeCity.Documents.Excel.Drawing.DrawingLayout shapeGroup;

		private ValidationSet protection;

		private ShapeOwnerBase printSettings;

		private SlicerOwnerBase printerLayout;

		private SortState2 drawings;

		private SheetRangeProvider rangeProvider;

		private GrapeCity.Documents.Excel.Drawing.ShapeCollection shapes;

		private GrapeCity.Documents.Excel.Drawing.ShapeCollection backgroundPictures;

		private ICellSelection cellSelection;

		private SheetShiftBase<object> cachedStyles;

		private SheetShiftBase<object> cachedFormats;

		private SheetShiftBase<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle> styleCache;

		private SheetShiftBase<CellStyleOptions> borderCache;

		private SheetShiftBase<int> intCache;

		private IMergeIndex mergeIndex;

		private SheetShiftBase<CellFormat2> fontCache;

		private SheetShiftBase<AlignmentRecord> cachedLayouts;

		private SheetShiftBase<string> cachedNames;

		private SheetShiftBase<ExpressionValue> cachedOptions;

		private SheetShiftBase<bool> flagCache;

		private ImageCache2 cachedChart;

		private WorksheetSettings rangeSnapshot;

		private ViewOptionsCollection viewState;

		private ProtectionSettings printLayout;

		private ItemCollection groupState;

		private RangeCollection pageState;

		private const int LegacyRowLimit = 65536;

		private int rowOffset;

		private int columnOffset;

		private int readOffset;

		private SheetDrawingHolder gridCache;

		private const double StandardHeight = 15.0;

		private const double HeightFactor = 1.3;

		private const double HeightFactorWide = 1.4;

		private System.Collections.Generic.HashSet<string> hiddenNames;

		internal RangeMap<string> nameMap;

		private object dataSourceValue;

		private object cachedValue;

		private DataSourceBase dataAdapter;

		private SheetViewCollection renderCache;

		public string caption;

		private string sheetTitle;

		private Worksheet2 previousSheet;

		private Worksheet2 nextSheet;

		private Worksheet2 parentSheet;

		private System.Nullable<int> intOption1;

		/// <summary>
		/// Backs IntOption2.
		/// </summary>
		private System.Nullable<int> MaxRow;

		private string textOption1;

		private string textOption2;

		private string textOption3;

		private string textOption4;

		private string textOption5;

		private string textOption6;

		private System.Nullable<int> intOption3;

		private System.Nullable<int> intOption4;

		private System.Nullable<int> intOption5;

		private System.Nullable<int> intOption6;

		/// <summary>
		/// Backs DoubleOption1.
		/// </summary>
		private System.Nullable<double> cachedDouble;

		private System.Nullable<double> doubleOption2;

		private string textOption7;

		private string textOption8;

		private System.Nullable<int> intOption7;

		private string textOption9;

		private string textOption10;

		private int outlineLevel;

		private int readOrder;

		private string displayPrefix;

		private DisplayMode calcState;

		private string cachedKey;

		private string textOption11;

		private string textOption12;

		private bool isDirty;

		private bool isLoading;

		private StyleEntry dataProvider;

		private bool isSelectedFlag;

		private bool isProtectedFlag;

		private bool selected;

		private DataPoint dataPoint;

		private GrapeCity.Documents.Excel.Drawing.OleObjectList oleObjects;

		private StringList defaultStyle;

		public ImageData imageData;

		/// <summary>
		/// Backs HiddenNames and is tested without creation by HasFilters.
		/// </summary>
		private System.Collections.Generic.HashSet<string> processedNames;

		/// <summary>
		/// Backs HiddenColumns and is tested without creation by HasFilters2.
		/// </summary>
		private System.Collections.Generic.HashSet<string> fieldNames;

		private object metadata;

		private int usedRangeCount;

		private bool isDirty2;

		private const string TrueText = "True";

		private const string FalseText = "False";

		private string sheetTitle2;
	}
}
