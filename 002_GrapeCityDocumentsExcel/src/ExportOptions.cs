/*
 * Holds the option objects that callers fill in before exporting images, printing, saving HTML or
 * PDF, and serializing or deserializing workbooks, plus internal adapters that expose worksheet
 * cells, auto-merge info and barcode data through interfaces. HtmlSaveOptions,
 * DeserializationOptions and SerializationOptions store nothing of their own: each creates one
 * internal settings object in its constructor, forwards every public property to a member of it,
 * and hands that same object to internal code through InternalSettings. PrintOutOptions keeps
 * print counts and raises the page events through its internal OnPagePrinting and OnPagePrinted
 * helpers. WorksheetTableDataSource treats the first row of a range as column titles and serves
 * the rows below it as data. The barcode classes share one BarcodeBase2 base whose data object
 * each subclass casts to its own concrete type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Runtime.Versioning;
using System.Text;

namespace GrapeCity.Documents.Excel
{
	/// <summary>
	/// Every setting except IncludeAutoMergedCells is nullable, so an unset option stays null and
	/// can be told apart from an explicit false, zero or empty color. IncludeAutoMergedCells is a
	/// plain bool and starts false.
	/// </summary>
	public class ImageSaveOptions
	{
		public double? ScaleX
		{
			get
			{
				return this.scaleX;
			}
			set
			{
				this.scaleX = value;
			}
		}

		public double? ScaleY
		{
			get
			{
				return this.scaleY;
			}
			set
			{
				this.scaleY = value;
			}
		}

		public int? Resolution
		{
			get
			{
				return this.resolution;
			}
			set
			{
				this.resolution = value;
			}
		}

		public Color? BackgroundColor
		{
			get
			{
				return this.backgroundColor;
			}
			set
			{
				this.backgroundColor = value;
			}
		}

		public bool? ShowRowHeadings
		{
			get
			{
				return this.showRowHeadings;
			}
			set
			{
				this.showRowHeadings = value;
			}
		}

		public bool? ShowColumnHeadings
		{
			get
			{
				return this.showColumnHeadings;
			}
			set
			{
				this.showColumnHeadings = value;
			}
		}

		public bool? ShowGridlines
		{
			get
			{
				return this.showGridlines;
			}
			set
			{
				this.showGridlines = value;
			}
		}

		public bool? ShowDrawingObjects
		{
			get
			{
				return this.showDrawingObjects;
			}
			set
			{
				this.showDrawingObjects = value;
			}
		}

		public bool? BlackAndWhite
		{
			get
			{
				return this.blackAndWhite;
			}
			set
			{
				this.blackAndWhite = value;
			}
		}

		public Color? GridlineColor
		{
			get
			{
				return this.gridlineColor;
			}
			set
			{
				this.gridlineColor = value;
			}
		}

		public bool IncludeAutoMergedCells { get; set; }

		/// <summary>
		/// The backing fields start as null and are stored exactly as given; no range check is made
		/// on scales or resolution, so zero or negative values are kept as they are.
		/// </summary>
		private double? scaleX;

		private double? scaleY;

		private int? resolution;

		private Color? backgroundColor;

		private bool? showRowHeadings;

		private bool? showColumnHeadings;

		private bool? showGridlines;

		private bool? showDrawingObjects;

		private bool? blackAndWhite;

		private Color? gridlineColor;
	}

	/// <summary>
	/// Collects the print run settings and routes the per-page callbacks to any handlers the caller
	/// attached.
	/// </summary>
	public class PrintOutOptions
	{
		/// <summary>
		/// Default is built once per process with the same defaults as any new instance, and it is
		/// a single shared object, so a change to it is seen by every reader of Default.
		/// </summary>
		static PrintOutOptions()
		{
			PrintOutOptions.Default = new PrintOutOptions();
		}

		public PrintOutOptions()
		{
			// ShrinkToFitSettings has a private setter, so this instance is the only one the
			// options ever hold; callers adjust it through its own members rather than replacing
			// it.
			this.ShrinkToFitSettings = new DefaultShrinkToFitSettings();
			// With Copies at 1 and Collate true, NeedsManualCollation starts false and only
			// becomes true once both are changed.
			this.Copies = 1;
			this.Collate = true;
		}

		internal static PrintOutOptions Default { get; private set; }

		public event EventHandler<PagePrintingEventArgs> PagePrinting;

		public event EventHandler<PagePrintedEventArgs> PagePrinted;

		public IShrinkToFitSettings ShrinkToFitSettings { get; private set; }

		public bool PrintBackgroundPicture { get; set; }

		public bool PrintTransparentCell
		{
			get; set;
		}

		/// <summary>
		/// From and To are null when no page bound is set; nothing here checks that From is not
		/// after To or that either one is positive.
		/// </summary>
		public int? From
		{
			get; set;
		}

		public int? To
		{
			get; set;
		}

		/// <summary>
		/// No range check is made, so zero or negative counts are stored as given.
		/// </summary>
		public int Copies
		{
			get; set;
		}

		public string ActivePrinter { get; set; }

		public string PaperSourceName { get; set; }

		public bool Collate { get; set; }

		/// <summary>
		/// Example: Copies = 3 with Collate = false gives true; Copies = 1 gives false whatever
		/// Collate holds, because a single copy has nothing to interleave.
		/// </summary>
		internal bool NeedsManualCollation
		{
			get
			{
				return this.Copies > 1 && !this.Collate;
			}
		}

		/// <summary>
		/// Marked windows-only, so platform analyzers warn when it is used from code that can run
		/// elsewhere.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public Duplex Duplex { get; set; }

		/// <summary>
		/// Handlers run synchronously on the calling thread with this options object as the sender,
		/// and nothing happens when none are attached; OnPagePrinted below follows the same
		/// pattern.
		/// </summary>
		internal void OnPagePrinting(PagePrintingEventArgs e)
		{
			if (this.PagePrinting != null)
			{
				this.PagePrinting(this, e);
			}
		}

		internal void OnPagePrinted(PagePrintedEventArgs e)
		{
			if (this.PagePrinted != null)
			{
				this.PagePrinted(this, e);
			}
		}
	}

	/// <summary>
	/// Each property below reads and writes one member of the HtmlExportOptions created in the
	/// constructor, and the public and internal names differ, so these lines are the only place
	/// that records which public option drives which internal setting. Two HtmlSaveOptions
	/// instances never share that object.
	/// </summary>
	public class HtmlSaveOptions : SaveOptionsBase
	{
		private readonly HtmlExportOptions settings;

		public HtmlSaveOptions()
		{
			// FileFormat has a protected setter in SaveOptionsBase, so it is fixed to Html here
			// and cannot be changed by callers.
			this.FileFormat = SaveFileFormat.Html;
			this.settings = new HtmlExportOptions();
		}

		public bool AddTooltipText
		{
			get { return this.settings.ShowGridlines; }
			set { this.settings.ShowGridlines = value; }
		}

		public string ExportFileName
		{
			get { return this.settings.SheetName; }
			set { this.settings.SheetName = value; }
		}

		public string AttachedFilesUrlPrefix
		{
			get { return this.settings.Header; }
			set { this.settings.Header = value; }
		}

		public string CellCssPrefix
		{
			get { return this.settings.Footer; }
			set { this.settings.Footer = value; }
		}

		public Encoding Encoding
		{
			get { return this.settings.Encoding; }
			set { this.settings.Encoding = value; }
		}

		public bool ExportDocumentProperties
		{
			get { return this.settings.IncludeStyles; }
			set { this.settings.IncludeStyles = value; }
		}

		public bool ExportGridlines
		{
			get { return this.settings.IncludeImages; }
			set { this.settings.IncludeImages = value; }
		}

		public bool ExportHeadings
		{
			get { return this.settings.IncludeComments; }
			set { this.settings.IncludeComments = value; }
		}

		public bool ExportHiddenWorksheet
		{
			get { return this.settings.IncludeHidden; }
			set { this.settings.IncludeHidden = value; }
		}

		public bool ExportImageAsBase64
		{
			get { return this.settings.IncludeFormulas; }
			set { this.settings.IncludeFormulas = value; }
		}

		/// <summary>
		/// Callers get a compiler warning, but the value is still stored in ExternalCss, a separate
		/// member from the CssExportMode that CssExportType writes, so the two can be set
		/// independently.
		/// </summary>
		[Obsolete("ExportCssSeparately is deprecated. Use CssExportType instead.")]
		public bool ExportCssSeparately
		{
			get { return this.settings.ExternalCss; }
			set { this.settings.ExternalCss = value; }
		}

		public bool ExportSingleTab
		{
			get { return this.settings.Responsive; }
			set { this.settings.Responsive = value; }
		}

		public bool IsExportComments
		{
			get { return this.settings.Minify; }
			set { this.settings.Minify = value; }
		}

		public bool IsFullPathLink
		{
			get { return this.settings.Compact; }
			set { this.settings.Compact = value; }
		}

		public HyperLinkTargetType LinkTargetType
		{
			get { return this.settings.LinkTarget; }
			set { this.settings.LinkTarget = value; }
		}

		public string PageTitle
		{
			get { return this.settings.ImagePath; }
			set { this.settings.ImagePath = value; }
		}

		public string TableCssId
		{
			get { return this.settings.ImageFolder; }
			set { this.settings.ImageFolder = value; }
		}

		public bool IsWidthScalable
		{
			get { return this.settings.EmbedImages; }
			set { this.settings.EmbedImages = value; }
		}

		public string ExportSheetName
		{
			get { return this.settings.ClassPrefix; }
			set { this.settings.ClassPrefix = value; }
		}

		public string ExportArea
		{
			get { return this.settings.Stylesheet; }
			set { this.settings.Stylesheet = value; }
		}

		public CssExportType CssExportType
		{
			get { return this.settings.CssExportMode; }
			set { this.settings.CssExportMode = value; }
		}

		public Dictionary<CellAttribute, string> CellAttributeOptions
		{
			get { return this.settings.CellAttributes; }
			set { this.settings.CellAttributes = value; }
		}

		public bool IncludeAutoMergedCells
		{
			get { return this.settings.ShowSummary; }
			set { this.settings.ShowSummary = value; }
		}

		/// <summary>
		/// Returns the live settings object rather than a copy, so internal code sees every change
		/// made through the public properties, including changes made after this getter is called.
		/// </summary>
		internal HtmlExportOptions InternalSettings
		{
			get
			{
				return this.settings;
			}
		}
	}

	/// <summary>
	/// PdfVersion starts at 0 and the string fields start null; only EmbedStandardWindowsFonts and
	/// the two dates have explicit defaults.
	/// </summary>
	public class DocumentProperties
	{
		public float PdfVersion { get; set; }

		public bool EmbedStandardWindowsFonts { get; set; } = true;

		public string Title { get; set; }

		public string Author { get; set; }

		public string Subject { get; set; }

		public string Keywords { get; set; }

		public string Creator { get; set; }

		public string Producer { get; set; }

		/// <summary>
		/// Both dates take the local time at the moment the object is constructed, not when a
		/// document is written, so a long-lived instance keeps its construction time until it is
		/// reassigned.
		/// </summary>
		public DateTime CreationDate { get; set; } = DateTime.Now;

		public DateTime ModifyDate { get; set; } = DateTime.Now;
	}

	/// <summary>
	/// Passwords start null and every permission starts true, so each permission has to be turned
	/// off explicitly to restrict it.
	/// </summary>
	public class PdfSecurityOptions
	{
		public string UserPassword { get; set; }

		public string OwnerPassword { get; set; }

		public bool PrintPermission { get; set; } = true;

		public bool FullQualityPrintPermission { get; set; } = true;

		public bool ModifyDocumentPermission { get; set; } = true;

		public bool ModifyAnnotationsPermission { get; set; } = true;

		public bool FillFormsPermission { get; set; } = true;

		public bool ExtractContentPermission { get; set; } = true;

		public bool AssembleDocumentPermission { get; set; } = true;
	}

	/// <summary>
	/// Copies the image bytes on the way in and again on every read, so neither the caller's
	/// original array nor any returned array can change the stored image.
	/// </summary>
	public class CellPicture
	{
		private readonly byte[] order;

		public CellPicture(byte[] imageData) : this(imageData, null)
		{
		}

		public CellPicture(byte[] imageData, string altText)
		{
			// A null array is kept as null rather than rejected; ImageData then returns null as
			// well.
			this.order = ((imageData == null) ? null : ((byte[])imageData.Clone()));
			this.AltText = altText;
		}

		public string AltText { get; set; }

		public byte[] ImageData
		{
			get
			{
				if (this.order != null)
				{
					// Each read allocates a fresh copy, so repeated reads of a large image cost a
					// full copy every time; read once and keep the result.
					return (byte[])this.order.Clone();
				}
				return null;
			}
		}
	}

	/// <summary>
	/// The protected setter lets only subclasses fix the format, as HtmlSaveOptions does in its
	/// constructor.
	/// </summary>
	public abstract class SaveOptionsBase
	{
		public SaveFileFormat FileFormat { get; protected set; }

		protected SaveOptionsBase()
		{
		}
	}

	public abstract class OpenOptionsBase
	{
		public OpenFileFormat FileFormat { get; protected set; }

		protected OpenOptionsBase()
		{
		}
	}

	public class ViewerPreferences
	{
		public bool? PickTrayByPDFSize { get; set; }

		public ViewerPreferences()
		{
		}
	}

	/// <summary>
	/// Defaults are no shrinking of wrapped text, a minimum font of 0, and "..." as the ellipsis.
	/// </summary>
	internal class DefaultShrinkToFitSettings : IShrinkToFitSettings
	{
		public bool CanShrinkToFitWrappedText { get; set; }

		public double MinimumFont { get; set; }

		public string Ellipsis { get; set; } = "...";
	}

	public abstract class JsonError
	{
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// The constructor is internal, so code outside this assembly cannot derive new error kinds
		/// even though the class is public and abstract.
		/// </summary>
		internal JsonError(string errorMessage)
		{
			this.ErrorMessage = errorMessage;
		}
	}

	internal class InvalidJsonError : JsonError
	{
		/// <summary>
		/// The JSON text itself becomes the error message.
		/// </summary>
		internal InvalidJsonError(string jsonString) : base(jsonString)
		{
		}
	}

	public abstract class BaseCellType
	{
		protected BaseCellType()
		{
		}
	}

	/// <summary>
	/// Forwards its three properties to the SaveOptions2 object made in the constructor, following
	/// the same pattern as HtmlSaveOptions; InternalSettings exposes that live object.
	/// </summary>
	public class DeserializationOptions
	{
		private readonly SaveOptions2 settings;

		public DeserializationOptions()
		{
			this.settings = new SaveOptions2();
		}

		internal SaveOptions2 InternalSettings
		{
			get
			{
				return this.settings;
			}
		}

		public bool IgnoreStyle
		{
			get
			{
				return this.settings.ShowValues;
			}
			set
			{
				this.settings.ShowValues = value;
			}
		}

		public bool IgnoreFormula
		{
			get
			{
				return this.settings.ShowFormats;
			}
			set
			{
				this.settings.ShowFormats = value;
			}
		}

		public bool DoNotRecalculateAfterLoad
		{
			get
			{
				return this.settings.ShowNames;
			}
			set
			{
				this.settings.ShowNames = value;
			}
		}
	}

	/// <summary>
	/// Forwards each property to a member of the ViewOptions2 object made in the constructor; every
	/// setting starts at that object's own default.
	/// </summary>
	public class SerializationOptions
	{
		private readonly ViewOptions2 settings;

		public SerializationOptions()
		{
			this.settings = new ViewOptions2();
		}

		internal ViewOptions2 InternalSettings
		{
			get
			{
				return this.settings;
			}
		}

		public bool IncludeBindingSource
		{
			get
			{
				return this.settings.ShowFooter;
			}
			set
			{
				this.settings.ShowFooter = value;
			}
		}

		public bool IgnoreStyle
		{
			get
			{
				return this.settings.ShowGrid;
			}
			set
			{
				this.settings.ShowGrid = value;
			}
		}

		public bool IgnoreFormula
		{
			get
			{
				return this.settings.ShowHeaders;
			}
			set
			{
				this.settings.ShowHeaders = value;
			}
		}

		public bool IncludeAutoMergedCells
		{
			get
			{
				return this.settings.ShowStatus;
			}
			set
			{
				this.settings.ShowStatus = value;
			}
		}

		public bool IgnoreColumnRowInfoOutOfUsedRange
		{
			get
			{
				return this.settings.ShowRuler;
			}
			set
			{
				this.settings.ShowRuler = value;
			}
		}

		public bool IgnoreRangeOutOfRowColumnCount
		{
			get
			{
				return this.settings.ShowFormulas;
			}
			set
			{
				this.settings.ShowFormulas = value;
			}
		}

		public bool IgnoreSheets
		{
			get
			{
				return this.settings.ShowComments;
			}
			set
			{
				this.settings.ShowComments = value;
			}
		}

		public bool ExportSharedFormula
		{
			get
			{
				return this.settings.ShowZoom;
			}
			set
			{
				this.settings.ShowZoom = value;
			}
		}
	}

	/// <summary>
	/// Column positions passed in are zero-based within the range, and data row 0 is the row
	/// directly under the title row.
	/// </summary>
	internal class WorksheetTableDataSource : ITableDataSource
	{
		private IWorksheet ws;

		private string[] valueTitles;

		private Dictionary<string, int> titleToIndex;

		private CellRange5 space;

		public WorksheetTableDataSource(IRange range)
		{
			// The range bounds are captured once here, so later changes to the range are not
			// followed, while cell values are read from the worksheet on every GetValue call.
			this.ws = range.Worksheet;
			int row = range.Row;
			int column = range.Column;
			int rowCount = range.RowCount;
			int columnCount = range.ColumnCount;
			this.valueTitles = new string[columnCount];
			this.titleToIndex = new Dictionary<string, int>();
			for (int i = 0; i < columnCount; i++)
			{
				// An empty title cell gives an empty title.
				string text = this.ws.Range[row, i + column].Value?.ToString() ?? string.Empty;
				this.valueTitles[i] = text;
				// When two columns share a title, the first of them is the one found by name.
				if (!this.titleToIndex.ContainsKey(text))
				{
					this.titleToIndex.Add(text, i);
				}
			}
			// Example: a range starting at row 4, column 2, with 10 rows and 3 columns is stored
			// as that block, giving 9 data rows and 3 columns.
			this.space = new CellRange5(row, column, rowCount, columnCount);
		}

		public object GetValue(int row, int col)
		{
			// Continuing the example, GetValue(0, 0) reads cell (5, 2), the first cell under the
			// titles. No bounds check is made, so indexes past the block read cells outside the
			// range.
			return this.ws.Range[this.space.Row + row + 1, this.space.Column + col].Value;
		}

		public int GetRowCount()
		{
			// The title row is not counted, so a range holding only the title row reports 0 data
			// rows.
			return this.space.RowCount - 1;
		}

		public int GetColumnCount()
		{
			return this.space.ColumnCount;
		}

		public string GetColumnName(int col)
		{
			// A col outside 0 to column count minus 1 throws IndexOutOfRangeException from the
			// array access.
			return this.valueTitles[col];
		}

		public int GetColumnIndex(string colName)
		{
			int result;
			// The dictionary uses the default string comparer, so the lookup is ordinal and
			// case-sensitive; an unknown title gives -1 instead of throwing.
			if (this.titleToIndex.TryGetValue(colName, out result))
			{
				return result;
			}
			return -1;
		}
	}

	/// <summary>
	/// Reads one sheet row by column title; the row and the indexes in the dictionary are used as
	/// absolute sheet positions, with no offset added.
	/// </summary>
	internal class DictionaryRowSource : IRowSource
	{
		private IWorksheet ws;

		private Dictionary<string, int> titleToIndex;

		private int row;

		public DictionaryRowSource(IWorksheet ws, Dictionary<string, int> titleToIndex, int row)
		{
			this.ws = ws;
			// The dictionary is kept by reference, not copied, so changes the owner makes to it
			// later show up in GetColumnNames and GetCellValue.
			this.titleToIndex = titleToIndex;
			this.row = row;
		}

		public IReadOnlyCollection<string> GetColumnNames()
		{
			return this.titleToIndex.Keys;
		}

		public object GetCellValue(string columnName)
		{
			int col;
			if (!this.titleToIndex.TryGetValue(columnName, out col))
			{
				// An unknown column name gives null rather than an exception.
				return null;
			}
			return this.ws.Range[this.row, col].Value;
		}
	}

	/// <summary>
	/// IsTop10Type starts true; AppliedDataField starts at 0 and the strings start null.
	/// </summary>
	public class PivotFilterOptions
	{
		public string Name
		{
			get; set;
		}

		public string Description {
			get;
			set;
		}

		public int AppliedDataField {
			get;
			set;
		}

		public bool IsTop10Type { get; set; } = true;

		public bool WholeDayFilter
		{
			get; set;
		}
	}

	/// <summary>
	/// Each property reads or writes a member of the wrapped IPivotCellInfo, converting between
	/// enum types by plain casts, so the numeric values of each enum pair have to line up; no check
	/// is made that a cast value is defined.
	/// </summary>
	internal class WorksheetAutoMergeRangeInfo : IAutoMergeRangeInfo
	{
		public IRange Range
		{
			get
			{
				// Builds a new range object from the stored coordinates on every read, so two
				// reads do not return the same instance.
				return RangeFactory.CreateBlock(this.sheet, this.info.Range.Row, this.info.Range.Column, this.info.Range.RowCount, this.info.Range.ColumnCount, false);
			}
			set
			{
				// The value must be a RangeImpl or the cast throws InvalidCastException; a null
				// value throws when bo_ is read, and only element 0 of bo_ is stored.
				this.info.Range = ((RangeImpl)value).bo_[0];
			}
		}

		public AutoMergeDirection Direction
		{
			get
			{
				return (AutoMergeDirection)this.info.Axis;
			}
			set
			{
				this.info.Axis = (PivotAxis)value;
			}
		}

		public AutoMergeMode Mode
		{
			get
			{
				return (AutoMergeMode)this.info.Protection;
			}
			set
			{
				this.info.Protection = (ProtectionLevel)value;
			}
		}

		public AutoMergeSelectionMode SelectionMode
		{
			get
			{
				return (AutoMergeSelectionMode)this.info.Source;
			}
			set
			{
				this.info.Source = (CellSourceType)value;
			}
		}

		public WorksheetAutoMergeRangeInfo(WorksheetImpl sheet, IPivotCellInfo info)
		{
			this.sheet = sheet;
			this.info = info;
		}

		private IPivotCellInfo info;

		private readonly WorksheetImpl sheet;
	}

	/// <summary>
	/// A read-only view over a BarcodeBase; every getter reads the data object on each call, so
	/// nothing is cached. Left and Top can be set only inside this assembly.
	/// </summary>
	internal class BarcodeBase2 : IBarcode
	{
		protected WorksheetImpl sheet;

		protected BarcodeBase barcodeData;

		public int Left { get; internal set; }

		public int Top { get; internal set; }

		public string Value
		{
			get
			{
				return this.barcodeData.Text;
			}
		}

		public string Color
		{
			get
			{
				return this.barcodeData.Color;
			}
		}

		public string BackgroundColor
		{
			get
			{
				return this.barcodeData.BackgroundColor;
			}
		}

		public BarcodeType CodeType
		{
			get
			{
				return this.barcodeData.Kind;
			}
		}

		public int QuietZoneLeft
		{
			get
			{
				// A side with no quiet zone value reads as 0 through GetValueOrDefault; the other
				// three sides below work the same way.
				return this.barcodeData.QuietZone.Left.GetValueOrDefault();
			}
		}

		public int QuietZoneRight
		{
			get
			{
				return this.barcodeData.QuietZone.Right.GetValueOrDefault();
			}
		}

		public int QuietZoneTop
		{
			get
			{
				return this.barcodeData.QuietZone.Top.GetValueOrDefault();
			}
		}

		public int QuietZoneBottom
		{
			get
			{
				return this.barcodeData.QuietZone.Bottom.GetValueOrDefault();
			}
		}
	}

	/// <summary>
	/// Every getter casts barcodeData to QrBarcode; the constructor always stores a QrBarcode, so
	/// the cast holds unless the protected field is replaced by a subclass.
	/// </summary>
	internal class QRCodeBarcode : BarcodeBase2, IQRCode, IBarcode
	{
		public ErrorCorrectionLevel ErrorCorrectionLevel
		{
			get
			{
				return ((QrBarcode)this.barcodeData).CorrectionLevel;
			}
		}

		public int Model
		{
			get
			{
				return ((QrBarcode)this.barcodeData).Model;
			}
		}

		public int Version
		{
			get
			{
				return ((QrBarcode)this.barcodeData).Version;
			}
		}

		public int Mask
		{
			get
			{
				return ((QrBarcode)this.barcodeData).Mask;
			}
		}

		public bool Connection
		{
			get
			{
				return ((QrBarcode)this.barcodeData).Connection;
			}
		}

		public int ConnectionNo
		{
			get
			{
				return ((QrBarcode)this.barcodeData).ConnectionNo;
			}
		}

		public string CharCode
		{
			get
			{
				return ((QrBarcode)this.barcodeData).CharCode;
			}
		}

		public string CharSet
		{
			get
			{
				return ((QrBarcode)this.barcodeData).CharSet;
			}
		}

		/// <summary>
		/// This is the only barcode constructor that sets Left and Top; the other barcode types
		/// leave both at 0.
		/// </summary>
		public QRCodeBarcode(QrBarcode info, WorksheetImpl sheet, int left, int top)
		{
			this.barcodeData = info;
			this.sheet = sheet;
			base.Left = left;
			base.Top = top;
		}
	}

	internal class DataMatrixBarcode : BarcodeBase2, IDataMatrix, IBarcode
	{
		public EccMode EccMode
		{
			get
			{
				return ((EccBarcode)this.barcodeData).Kind;
			}
		}

		public string Ecc200SymbolSize
		{
			get
			{
				return ((EccBarcode)this.barcodeData).Color;
			}
		}

		public string Ecc200EndcodingMode
		{
			get
			{
				return ((EccBarcode)this.barcodeData).BackgroundColor;
			}
		}

		public string Ecc00140SymboleSize
		{
			get
			{
				return ((EccBarcode)this.barcodeData).Text;
			}
		}

		public bool StructureAppend
		{
			get
			{
				return ((EccBarcode)this.barcodeData).QuietZone;
			}
		}

		public int StructureNumber
		{
			get
			{
				return ((EccBarcode)this.barcodeData).StructureNumber;
			}
		}

		public int FileIdentifier
		{
			get
			{
				int result;
				// When the text is null, not numeric or out of int range, TryParse fails and the
				// result stays 0.
				int.TryParse(((EccBarcode)this.barcodeData).FileIdentifier, out result);
				return result;
			}
		}

		/// <summary>
		/// Left and Top are not set here, so both stay 0; the PDF417 and EAN13 constructors below
		/// behave the same way.
		/// </summary>
		public DataMatrixBarcode(EccBarcode info, WorksheetImpl sheet)
		{
			this.barcodeData = info;
			this.sheet = sheet;
		}
	}

	internal class PDF417Barcode : BarcodeBase2, IPDF417, IBarcode
	{
		public int ErrorCorrectionLevel
		{
			get
			{
				return ((Pdf417Barcode)this.barcodeData).Color;
			}
		}

		public int Rows
		{
			get
			{
				return ((Pdf417Barcode)this.barcodeData).BackgroundColor;
			}
		}

		public int Columns
		{
			get
			{
				return ((Pdf417Barcode)this.barcodeData).Text;
			}
		}

		public bool Compact
		{
			get
			{
				return ((Pdf417Barcode)this.barcodeData).QuietZone;
			}
		}

		public PDF417Barcode(Pdf417Barcode info, WorksheetImpl sheet)
		{
			this.barcodeData = info;
			this.sheet = sheet;
		}
	}

	/// <summary>
	/// The font settings are read from members of the data object's QuietZone, and the label and
	/// add-on settings from its other members, each through a cast to EanWithAddOnBarcode.
	/// </summary>
	internal class EAN13Barcode : BarcodeBase2, IEAN13, IBarcode, IFontOption, ILabelOption
	{
		public string AddOn
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).BackgroundColor;
			}
		}

		public string AddOnLabelPosition
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).Text;
			}
		}

		public string FontStyle
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).QuietZone.FontStyle;
			}
		}

		public string FontWeight
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).QuietZone.FontWeight;
			}
		}

		public int FontSize
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).QuietZone.FontSize;
			}
		}

		public string FontFamily
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).QuietZone.FontFamily;
			}
		}

		public string FontTextDecoration
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).QuietZone.TextDecoration;
			}
		}

		public string FontTextAlign
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).QuietZone.TextAlign;
			}
		}

		public bool ShowLabel
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).Kind;
			}
		}

		public string LabelPosition
		{
			get
			{
				return ((EanWithAddOnBarcode)this.barcodeData).Color;
			}
		}

		public EAN13Barcode(EanWithAddOnBarcode info, WorksheetImpl sheet)
		{
			this.barcodeData = info;
			this.sheet = sheet;
		}
	}
}
