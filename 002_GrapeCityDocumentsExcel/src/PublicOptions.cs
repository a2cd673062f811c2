using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the additional importing options when calling the <see cref="IWorksheet.ImportData(System.Collections.IEnumerable,int,int,DataImportOptions)"/> or the <see cref="IWorksheet.ImportDataTable(System.Data.DataTable,int,int,DataImportOptions)"/> method.
    /// </summary>
    public class DataImportOptions
    {
        /// <summary>
        /// Defaults to true to match the documented default, independent of the object initializer
        /// in the shared instance.
        /// </summary>
        private bool _includeColumnsHeader = true;
        /// <summary>
        /// Shared default used when callers pass no options. It is a mutable public type held in a
        /// static field, so any code that changes it changes the defaults for every later import.
        /// </summary>
        private static readonly DataImportOptions _instance = new DataImportOptions()
        {
            InsufficientSpaceHandling = InsufficientSpaceHandling.Overwrite,
            ColumnsSelector = null,
            IncludeColumnsHeader = true,
            ItemTypeProvider = null
        };

        /// <summary>
        /// Returns the same shared object on every call rather than a new one.
        /// </summary>
        internal static DataImportOptions Default
        {
            get { return _instance; }
        }

        /// <summary>
        /// Specifies how to handle when there is not enough space to import the entire data source, defaults to <see cref="F:GrapeCity.Documents.Excel.InsufficientSpaceHandling.Overwrite"/>.
        /// </summary>
        public InsufficientSpaceHandling InsufficientSpaceHandling { get; set; }

        /// <summary>
        /// Specifies whether the columns header should be included in the imported data, defaults to <c>true</c>.
        /// </summary>
        public bool IncludeColumnsHeader
        {
            get { return _includeColumnsHeader; }
            set { _includeColumnsHeader = value; }
        }

        /// <summary>
        /// Specifies which column will be imported, defaults to <c>null</c>.
        /// </summary>
        /// <remarks>
        /// <para>This option specifies which columns will be imported into the worksheet, it only works when the data source is a <see cref="![CDATA[System.Data.DataTable]]"/>,if this option is not specified, all the columns in the data source will be imported.</para>
        /// </remarks>
        /// <example>
        /// <code language="cs">
        /// var dataTable = new DataTable();
        /// dataTable.Columns.Add(&quot;ID&quot;, typeof(int));
        /// dataTable.Columns.Add(&quot;Name&quot;, typeof(string));
        /// dataTable.Rows.Add(1, &quot;Apple&quot;);
        /// dataTable.Rows.Add(2, &quot;Banana&quot;);
        /// 
        /// worksheet.ImportDataTable(dataTable, 1, 1, new DataImportOptions()
        /// {
        ///   ColumnsSelector = dt =&gt; ((DataTable)dt).Columns.Cast&lt;DataColumn&gt;().Where(col =&gt; col.DataType == typeof(string)),
        ///   IncludeColumnsHeader = true,
        /// });
        /// workbook.Save(&quot;ColumnsSelectorDemo.xlsx&quot;);
        /// </code>
        /// </example>
        public Func<object, IEnumerable> ColumnsSelector { get; set; }

        /// <summary>
        /// Specifies a callback function used to get the data type in the specified collection, defaults to <c>null</c>.
        /// </summary>
        /// <example>
        /// <code language="cs">
        ///var items = new[]
        ///{
        ///  new
        ///  {
        ///    Name = &quot;Apple&quot;,
        ///    ID = 1
        ///  },
        ///  new
        ///  {
        ///    Name = &quot;apple&quot;,
        ///    ID = 1
        ///  },
        ///  new
        ///  {
        ///    Name = &quot;APPLE&quot;,
        ///    ID = 1
        ///  },
        ///  new
        ///  {
        ///    Name = null as string,
        ///    ID= 1
        ///  }
        ///};
        ///worksheet.ImportData(items, 1, 1, new DataImportOptions()
        ///{
        ///  ColumnsSelector = obj =>
        ///    {
        ///      if (obj.GetType().IsArray)
        ///      {
        ///        return ((System.Collections.IEnumerable)obj).Cast&lt;PropertyDescriptor&gt;().Where(p =&gt; p.PropertyType == typeof(string));
        ///      }
        ///      return null;
        ///    },
        ///  IncludeColumnsHeader = true,
        ///  ItemTypeProvider = items => typeof(string)
        ///});
        ///workbook.Save(&quot;ItemTypeProviderDemo.xlsx&quot;);
        /// </code>
        /// </example>
        public Func<IEnumerable, Type> ItemTypeProvider { get; set; }
    }

    /// <summary>
    /// Represents the additional options when calling the find range method on worksheet and workbook.
    /// </summary>
    public class FindOptions
    {
        /// <summary>
        /// Specifies the location within each cell to find values, formulas, or notes.
        /// </summary>
        public FindLookIn LookIn { get; set; }

        /// <summary>
        /// Specifies whether to search the entire cells or part of the cells.
        /// </summary>
        public LookAt LookAt { get; set; }

        /// <summary>
        /// The search order in <see cref="T:GrapeCity.Documents.Excel.IWorksheet" /> when the search is performed in the collection of <see cref="T:GrapeCity.Documents.Excel.IWorksheet" /> by calling the <see cref="M:GrapeCity.Documents.Excel.IWorkbook.FindRange(System.String,GrapeCity.Documents.Excel.FindOptions)" /> and <see cref="M:GrapeCity.Documents.Excel.IWorkbook.FindRange(System.String,GrapeCity.Documents.Excel.ReplaceOptions)" /> methods.
        /// </summary>
        public SearchOrder SearchOrder { get; set; }

        /// <summary>
        /// Specifies whether the search is performed forward or backward.
        /// </summary>
        public SearchDirection SearchDirection { get; set; }

        /// <summary>
        /// Specifies whether the find is case sensitive.
        /// </summary>
        public bool MatchCase { get; set; }

        /// <summary>
        /// Specifies whether the find is case sensitive with double byte characters.
        /// </summary>
        public bool MatchByte { get; set; }

        /// <summary>
        /// Specifies whether the find also compare to the cell's display format, e.g. the alignment, font, border, etc.
        /// </summary>
        public IDisplayFormat SearchFormat { get; set; }

        /// <summary>
        /// Shared default for find calls; it keeps the enum defaults and null formats, and being
        /// mutable, changes to it affect all later default finds.
        /// </summary>
        private static readonly FindOptions _instance = new FindOptions();

        internal static FindOptions Default
        {
            get { return _instance; }
        }
    }

    /// <summary>
    /// Represents the additional options when calling the replace range method on worksheet and workbook.
    /// </summary>
    public class ReplaceOptions
    {
        /// <summary>
        /// Specifies whether to search the entire cells or part of the cells.
        /// </summary>
        public LookAt LookAt { get; set; }

        /// <summary>
        /// The search order in <see cref="T:GrapeCity.Documents.Excel.IWorksheet" /> when the search is performed in the collection of <see cref="T:GrapeCity.Documents.Excel.IWorksheet" /> by calling the <see cref="M:GrapeCity.Documents.Excel.IWorkbook.FindRange(System.String,GrapeCity.Documents.Excel.FindOptions)" /> and <see cref="M:GrapeCity.Documents.Excel.IWorkbook.FindRange(System.String,GrapeCity.Documents.Excel.ReplaceOptions)" /> methods.
        /// </summary>
        public SearchOrder SearchOrder { get; set; } = SearchOrder.ByColumns;

        /// <summary>
        /// Specifies whether the find is case sensitive.
        /// </summary>
        public bool MatchCase { get; set; }

        /// <summary>
        /// Specifies whether the find is case sensitive with double byte characters.
        /// </summary>
        public bool MatchByte { get; set; }

        /// <summary>
        /// Specifies whether the find also compare to the cell's display format, e.g. the alignment, font, border, etc.
        /// </summary>
        public IDisplayFormat SearchFormat { get; set; }

        /// <summary>
        /// Specifies whether to replace the found text with a new display format, e.g. the alignment, font, border, etc.
        /// </summary>
        public IDisplayFormat ReplaceFormat { get; set; }

        /// <summary>
        /// Shared default for replace calls, so SearchOrder here is ByColumns unlike the
        /// FindOptions default.
        /// </summary>
        private static readonly ReplaceOptions _instance = new ReplaceOptions();

        internal static ReplaceOptions Default
        {
            get { return _instance; }
        }
    }

    /// <summary>
    /// Represents the additional paste option for paste operation.
    /// </summary>
    public class PasteOption
    {
        /// <summary>
        /// Specifies whether to allow to paste cells to a hidden range.
        /// </summary>
        public bool AllowPasteHiddenRange { get; set; } = true;

        /// <summary>
        /// Specifies what types of copied objects will be pasted.
        /// </summary>
        public PasteType PasteType { get; set; } = PasteType.Default;
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the image source used to load image by providing the image content as a <see cref="System.IO.Stream"/> and the image type.
    /// </summary>
    public class ImageSource
    {
        private readonly byte[] _bytes = null;

        /// <summary>
        /// Specifies the image content.
        /// </summary>
        public Stream Stream
        {
            get 
            {
                // Each read returns a fresh stream over the cached bytes, so every caller starts
                // at position zero and disposing one does not affect later reads. A null source
                // stream yields null here.
                return _bytes != null ? new MemoryStream(_bytes) : null;
            }
        }

        /// <summary>
        /// Specifies the image type.
        /// </summary>
        /// <remarks>
        /// Use this property only when <see cref="F:GrapeCity.Documents.Excel.Drawing.ImageType.Unknown"/> is specified as the type, GcExcel API will try reloading with other types.
        /// </remarks>
        public Drawing.ImageType Type { get; }

        /// <summary>
        /// Exposes the cached array itself, not a copy, so internal users must not modify it.
        /// </summary>
        internal byte[] ImageBytes => _bytes;

        /// <summary>
        /// Initializes a new instance of the ImageSource class with the specific <see cref="System.IO.Stream"/> and the image type.
        /// </summary>
        /// <param name="stream">The specific <see cref="System.IO.Stream"/>.</param>
        /// <param name="type">The image type.</param>
        public ImageSource(System.IO.Stream stream, Drawing.ImageType type)
        {
            // A null stream is accepted and leaves the bytes null, so Stream and ImageBytes both
            // return null for such a source.
            if (stream != null)
            {
                // Rewinds seekable streams so the whole image is captured even if the caller
                // already read part of it; non-seekable streams are read from their current
                // position.
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }
                // The content is copied into memory at construction, so the caller's stream can be
                // closed or reused afterwards without affecting this source.
                _bytes = Drawing.DrawingConstants.ReadStreamToBytes(stream);
            }
            Type = type;
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the SheetEventArgs for <see cref="!AWorkbook.ActiveSheetChanged">AWorkbook.ActiveSheetChanged</see> event.
    /// </summary>
    public class SheetEventArgs : EventArgs
    {
        private readonly IWorksheet _sheet;

        /// <summary>
        /// Initializes a new instance of SheetEventArgs object
        /// </summary>
        /// <param name="sheet">The activated worksheet.</param>
        public SheetEventArgs(IWorksheet sheet)
        {
            _sheet = sheet;
        }

        /// <summary>
        /// Returns the activated worksheet.
        /// </summary>
        public IWorksheet Sheet => _sheet;
    }

    /// <summary>
    /// Represents the SelectionChangedEventArgs for <see cref="AWorksheet.SelectionChanged">AWorksheet.SelectionChanged</see> event.
    /// </summary>
    public class RangeEventArgs : EventArgs
    {
        private readonly IRange _range;

        /// <summary>
        /// Initializes a new instance of RangeEventArgs object
        /// </summary>
        /// <param name="range">The range object contains the selected range.</param>
        public RangeEventArgs(IRange range)
        {
            _range = range;
        }

        /// <summary>
        /// Returns the selected range.
        /// </summary>
        public IRange Range => _range;
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> open options for Excel file format.
    /// </summary>
    public class OpenOptions
    {
        /// <summary>
        /// Every public property of this class reads and writes this one settings object, which is
        /// also exposed internally as Settings for the open routine.
        /// </summary>
        private readonly ImportOptions _excelParseOptions;
        internal ImportOptions Settings => _excelParseOptions;

        /// <summary>
        /// Returns or sets the <see cref="T:GrapeCity.Documents.Excel.ImportFlags" /> for importing extra data when opening the Excel source stream. The default value is all the flags. When opening the Excel stream with password, the  parameter gets highest priority.
        /// </summary>
        public ImportFlags ImportFlags
        {
            // ImportFlags lives on the settings object, so changes made through either property
            // are visible to the open routine.
            get => _excelParseOptions.Flags;
            set => _excelParseOptions.Flags = value;
        }

        /// <summary>
        /// Returns or sets whether the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> should do recalculation when the import is finished. The default value is <c>false</c>.
        /// </summary>
        public bool DoNotRecalculateAfterOpened
        {
            // This flag is stored in the settings object's KeepSource field; setting it to true
            // asks the workbook to skip recalculation after loading.
            get => _excelParseOptions.KeepSource;
            set => _excelParseOptions.KeepSource = value;
        }

        /// <summary>
        /// Initializes a new instance of OpenOptions class
        /// </summary>
        public OpenOptions()
        {
            _excelParseOptions = new ImportOptions();
        }
    }

    /// <summary>
    /// Represents the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> open options for <c>.xlsx format</c>.
    /// </summary>
    public class XlsxOpenOptions : OpenOptionsBase
    {
        /// <summary>
        /// All public properties map onto fields of this one object, whose field names do not match
        /// the property names; changes here must keep each property paired with its own field.
        /// </summary>
        private readonly ImportOptions _open;
        internal ImportOptions Settings => _open;

        /// <summary>
        /// Returns or sets the password for the Excel source stream. Defaults to <c>null</c>.
        /// </summary>
        public string Password
        {
            // The password is kept in the Prefix field of the settings object; leaving it null
            // means the stream is opened without a password.
            get => _open.Prefix;
            set => _open.Prefix = value;
        }

        /// <summary>
        /// Returns or sets the <see cref="T:GrapeCity.Documents.Excel.ImportFlags" /> for importing extra data when opening the Excel source stream. The default value is all the flags. When opening the Excel stream with password, the  <see cref="P:GrapeCity.Documents.Excel.XlsxOpenOptions.Password" /> parameter gets highest priority.
        /// </summary>
        public ImportFlags ImportFlags
        {
            get => _open.Flags;
            set => _open.Flags = value;
        }

        /// <summary>
        /// Returns or sets whether the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> should do recalculation when the import is finished. The default value is <c>false</c>.
        /// </summary>
        public bool DoNotRecalculateAfterOpened
        {
            get => _open.KeepSource;
            set => _open.KeepSource = value;
        }

        /// <summary>
        /// Returns or sets whether to import digital signature from the stream.
        /// </summary>
        public bool DigitalSignatureOnly
        {
            // Stored in the Overwrite field of the settings object.
            get => _open.Overwrite;
            set => _open.Overwrite = value;
        }

        /// <summary>
        /// Returns or sets whether the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> should do auto fit for all rows or columns, when the import is finished. The default value is <c>false</c>.
        /// </summary>
        public bool DoNotAutoFitAfterOpened
        {
            // Stored in the Merge field of the settings object.
            get => _open.Merge;
            set => _open.Merge = value;
        }

        /// <summary>
        /// Initializes a new instance of XlsxOpenOptions class
        /// </summary>
        public XlsxOpenOptions()
        {
            // The format is set before the settings object is created; derived classes overwrite
            // FileFormat after this constructor runs, so Xlsm and Xltx keep their own format while
            // sharing these settings.
            FileFormat = OpenFileFormat.Xlsx;
            _open = new ImportOptions();
        }
    }

    /// <summary>
    /// Represents the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> open options for <c>.xlsm</c> format.
    /// </summary>
    public class XlsmOpenOptions : XlsxOpenOptions
    {
        /// <summary>
        /// Initializes a new instance of XlsOpenOptions class
        /// </summary>
        public XlsmOpenOptions()
        {
            // Runs after the base constructor, replacing the Xlsx format it set.
            FileFormat = OpenFileFormat.Xlsm;
        }
    }

    /// <summary>
    /// Represents the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> open options for <c>.xltx format</c>.
    /// </summary>
    public class XltxOpenOptions : XlsxOpenOptions
    {
        /// <summary>
        /// Initializes a new instance of XltxOpenOptions class
        /// </summary>
        public XltxOpenOptions()
        {
            // Runs after the base constructor, replacing the Xlsx format it set.
            FileFormat = OpenFileFormat.Xltx;
        }
    }

    /// <summary>
    /// Represents the <see cref="T:GrapeCity.Documents.Excel.Workbook" /> open options for <c>.sjs</c> spread format.
    /// </summary>
    public class SjsOpenOptions : OpenOptionsBase
    {
        /// <summary>
        /// Styles and formulas are imported by default; only an explicit false turns them off.
        /// </summary>
        private bool _includeStyles = true;
        private bool _includeFormulas = true;

        /// <summary>
        /// Initializes a new instance of XlsxOpenOptions class
        /// </summary>
        public SjsOpenOptions()
        {
            FileFormat = OpenFileFormat.Sjs;
        }

        /// <summary>
        /// Returns or sets if to import styles.
        /// </summary>
        public bool IncludeStyles
        {
            get
            {
                return _includeStyles;
            }
            set
            {
                _includeStyles = value;
            }
        }

        /// <summary>
        /// Returns or sets if to import formulas.
        /// </summary>
        public bool IncludeFormulas
        {
            get
            {
                return _includeFormulas;
            }
            set
            {
                _includeFormulas = value;
            }
        }

        /// <summary>
        /// Returns or sets what happens to a formula that cannot be parsed while the file is read
        /// (a conditional format's or a data validation's rule formula): it throws (the default),
        /// is kept as text, or is dropped.
        /// </summary>
        public InvalidFormulaHandling InvalidFormulaHandling { get; set; }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Options for <see cref="Workbook.Save(System.String)" /> methods, which can be <c>XlsSaveOptions</c>, <c>XlsxSaveOptions</c>, <c>CsvSaveOptions</c> or <c>PdfSaveOptions</c>.
    /// </summary>
    public class SaveOptions
    {
        /// <summary>
        /// Both public properties map onto fields of this object with unrelated names, so each
        /// pairing must be kept when editing.
        /// </summary>
        private readonly FormatOptions2 _excelSaveOptions;
        internal FormatOptions2 Settings => _excelSaveOptions;

        /// <summary>
        /// Returns or sets whether the saved Excel/Numbers file will be in compact mode, <c>false</c> by default.
        /// </summary>
        public bool IsCompactMode
        {
            // Compact mode is stored in the Enabled field.
            get => _excelSaveOptions.Enabled;
            set => _excelSaveOptions.Enabled = value;
        }

        /// <summary>
        /// Returns or sets whether the saved excel file ignore existing formulas.
        /// </summary>
        public bool IgnoreFormulas
        {
            // Ignoring formulas is stored in the ReadOnly field.
            get { return _excelSaveOptions.ReadOnly; }
            set
            {
                _excelSaveOptions.ReadOnly = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of SaveOptions class
        /// </summary>
        public SaveOptions()
        {
            _excelSaveOptions = new FormatOptions2();
        }
    }

    /// <summary>
    /// Represents options for saving as Excel 2007 and later version xlsx file format.
    /// </summary>
    public class XlsxSaveOptions : SaveOptionsBase
    {
        /// <summary>
        /// Every public property maps onto a differently named field of this object; two properties
        /// must never share a field, or setting one would silently change the other.
        /// </summary>
        private readonly FormatOptions2 _save;
        internal FormatOptions2 Settings => _save;

        /// <summary>
        /// Returns or sets the password for the Excel destination stream. Defaults to <c>null</c>.
        /// </summary>
        public string Password
        {
            // The password is stored in the Label field; null saves without a password.
            get => _save.Label;
            set => _save.Label = value;
        }

        /// <summary>
        /// Returns or sets whether the saved excel ignore existing formulas.
        /// </summary>
        public bool IgnoreFormulas
        {
            get { return _save.ReadOnly; }
            set
            {
                _save.ReadOnly = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Excel file will be in compact mode, <c>false</c> by default.
        /// </summary>
        public bool IsCompactMode
        {
            get => _save.Enabled;
            set
            {
                _save.Enabled = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Excel file ignore styles that are not used by any cells.
        /// </summary>
        public bool ExcludeUnusedStyles
        {
            // Stored in the Hidden field.
            get => _save.Hidden;
            set
            {
                _save.Hidden = value;
            }
        }

        /// <summary>
        /// Returns or sets whether to export shared formula as is.
        /// </summary>
        public bool ExportSharedFormula
        {
            // Stored in the Strikethrough field.
            get => _save.Strikethrough;
            set
            {
                _save.Strikethrough = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Excel file ignore unused defined names.
        /// </summary>
        public bool ExcludeUnusedNames
        {
            // Stored in the Locked field.
            get => _save.Locked;
            set
            {
                _save.Locked = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Excel file ignore empty cells of used range.
        /// </summary>
        public bool ExcludeEmptyRegionCells
        {
            // Stored in the Bold field.
            get { return _save.Bold; }
            set
            {
                _save.Bold = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Excel file include auto merged cells after save. Defaults to <c>false</c>, ignored when <see cref="P:GrapeCity.Documents.Excel.XlsxSaveOptions.IgnoreFormulas" /> is <c>false</c> .
        /// </summary>
        public bool IncludeAutoMergedCells
        {
            // Stored in the Underline field.
            get => _save.Underline;
            set => _save.Underline = value;
        }

        /// <summary>
        /// Returns or sets whether the saved Excel file includes the binding source.
        /// </summary>
        public bool IncludeBindingSource
        {
            // Stored in the Italic field.
            get => _save.Italic;
            set => _save.Italic = value;
        }

        /// <summary>
        /// Initializes a new instance of <c>XlsxSaveOptions</c> class
        /// </summary>
        public XlsxSaveOptions()
        {
            // Set before the settings are created; the Xlsm and Xltx subclasses overwrite this
            // value afterwards while keeping the same settings.
            FileFormat = SaveFileFormat.Xlsx;
            _save = new FormatOptions2();
        }
    }

    /// <summary>
    /// Represents options for saving as Excel 2007 and later version xlsm file format.
    /// </summary>
    public class XlsmSaveOptions : XlsxSaveOptions
    {
        /// <summary>
        /// Initializes a new instance of <c>XlsmSaveOptions</c> class
        /// </summary>
        public XlsmSaveOptions()
        {
            // Runs after the base constructor, replacing the Xlsx format it set.
            FileFormat = SaveFileFormat.Xlsm;
        }
    }

    /// <summary>
    /// Represents options for saving as Excel 2007 and later version xltx file format.
    /// </summary>
    public class XltxSaveOptions : XlsxSaveOptions
    {
        /// <summary>
        /// Initializes a new instance of <c>XltxSaveOptions</c> class
        /// </summary>
        public XltxSaveOptions()
        {
            // Runs after the base constructor, replacing the Xlsx format it set.
            FileFormat = SaveFileFormat.Xltx;
        }
    }

    /// <summary>
    /// Represents options for saving as an SjsSaveOptions file with .sjs extension.
    /// </summary>
    public class SjsSaveOptions : SaveOptionsBase
    {
        /// <summary>
        /// False by default, so ranges at the row or column count are kept unless the caller opts
        /// out.
        /// </summary>
        private bool _ignoreRangeOutOfRowColumnCount;
        private bool _includeStyles = true;
        private bool _includeFormulas = true;
        private bool _includeNames = true;
        private bool _includeEmptyRegionCells = true;
        /// <summary>
        /// Auto-merged cells are left out by default, while the other include flags start as true.
        /// </summary>
        private bool _includeAutoMergeCells;
        private bool _includeBindingSource = true;

        /// <summary>
        /// Initializes a new instance of <c>SjsSaveOptions</c>
        /// </summary>
        public SjsSaveOptions()
        {
            FileFormat = SaveFileFormat.Sjs;
        }

        /// <summary>
        /// Returns or sets whether the saved Spreadjs file includes styles.
        /// </summary>
        public bool IncludeStyles
        {
            get
            {
                return _includeStyles;
            }
            set
            {
                _includeStyles = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Spreadjs file includes formulas.
        /// </summary>
        public bool IncludeFormulas
        {
            get
            {
                return _includeFormulas;
            }
            set
            {
                _includeFormulas = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Spreadjs file includes unused defined names.
        /// </summary>
        public bool IncludeUnusedNames
        {
            get
            {
                return _includeNames;
            }
            set
            {
                _includeNames = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Spreadjs file includes empty cells of used range.
        /// </summary>
        public bool IncludeEmptyRegionCells
        {
            get
            {
                return _includeEmptyRegionCells;
            }
            set
            {
                _includeEmptyRegionCells = value;
            }
        }

        /// <summary>
        /// Returns or sets whether the saved Spreadjs file will ignore the range when its top equals to RowCount or its left equals to ColumnCount, which contains all styles from the entire row/column. Ignoring such ranges can reduce output file size but might cause losing styles.
        /// </summary>
        public bool IgnoreRangeOutOfRowColumnCount
        {
            get
            {
                return _ignoreRangeOutOfRowColumnCount;
            }
            set
            {
                _ignoreRangeOutOfRowColumnCount = value;
            }
        }

        /// <summary>
        /// Returns or sets whether save the auto merged cell collection or not.
        /// </summary>
        public bool IncludeAutoMergedCells
        {
            get
            {
                return _includeAutoMergeCells;
            }
            set
            {
                _includeAutoMergeCells = value;
            }
        }

        /// <summary>
        /// Returns or sets whether save the BindingSource collection or not.
        /// </summary>
        public bool IncludeBindingSource
        {
            get
            {
                return _includeBindingSource;
            }
            set
            {
                _includeBindingSource = value;
            }
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents options for opening as CSV file format.
    /// </summary>
    public class CsvOpenOptions : OpenOptionsBase
    {
        /// <summary>
        /// Created in the constructor and never replaced. Each public property maps onto a
        /// differently named field of it, so pairings must not be reused by another property.
        /// </summary>
        private readonly CsvWriteOptions _csvOptions;

        /// <summary>
        /// Initializes a new instance of <c>CsvOpenOptions</c> class
        /// </summary>
        public CsvOpenOptions()
        {
            FileFormat = OpenFileFormat.Csv;
            _csvOptions = new CsvWriteOptions();
        }

        /// <summary>
        /// Returns the <see cref="T:GrapeCity.Documents.Excel.CsvOpenOptions" />.
        /// </summary>
        internal CsvWriteOptions Settings => _csvOptions;

        /// <summary>
        /// Returns or sets an <c>ICsvParser</c> which handles the parsing of a line in CSV.  This parser is only called when <c>ColumnSeparator</c> is not set to a value.
        /// </summary>
        public ICsvParser Parser
        {
            get => _csvOptions.Parser;
            set => _csvOptions.Parser = value;
        }

        /// <summary>
        /// Returns or sets if convert the input data for cells numeric value.
        /// </summary>
        public bool ConvertNumericData
        {
            // Numeric conversion is stored in the AlwaysQuote field.
            get { return _csvOptions.AlwaysQuote; }
            set { _csvOptions.AlwaysQuote = value; }
        }

        /// <summary>
        /// Returns or sets if convert the input data for cells date time value.
        /// </summary>
        public bool ConvertDateTimeData
        {
            // Date-time conversion is stored in the IncludeHeader field.
            get { return _csvOptions.IncludeHeader; }
            set { _csvOptions.IncludeHeader = value; }
        }

        /// <summary>
        /// Returns or sets the column separator, which determines the cell in one row.  If it is not set, <c>CellSeparator</c> is used for this purpose.
        /// </summary>
        public string ColumnSeparator
        {
            get { return _csvOptions.ColumnSeparator; }
            set { _csvOptions.ColumnSeparator = value; }
        }

        /// <summary>
        /// Returns or sets the row separator, which determines the row in the sheet.  If it is not set, <see cref="F:System.Environment.NewLine" /> is used for this purpose.
        /// </summary>
        public string RowSeparator
        {
            get { return _csvOptions.RowSeparator; }
            set { _csvOptions.RowSeparator = value; }
        }

        /// <summary>
        /// Returns or sets a char used as value separator if <c>ColumnSeparator</c> is not set.
        /// </summary>
        public char CellSeparator
        {
            // The cell separator is stored in the QuoteChar field.
            get { return _csvOptions.QuoteChar; }
            set { _csvOptions.QuoteChar = value; }
        }

        /// <summary>
        /// Returns or sets the column separator, which determines the cell in one row.  If it is not set, <c>CellSeparator</c> is used for this purpose.
        /// </summary>
        [Obsolete("SeparatorString is obsolete, use ColumnSeparator.")]
        public string SeparatorString
        {
            // Shares storage with ColumnSeparator, so setting either one changes both.
            get { return _csvOptions.ColumnSeparator; }
            set { _csvOptions.ColumnSeparator = value; }
        }

        /// <summary>
        /// Returns or sets the encoding name value of loaded CSV file.
        /// </summary>
        public Encoding Encoding
        {
            get { return _csvOptions.Encoding; }
            set { _csvOptions.Encoding = value; }
        }

        /// <summary>
        /// Returns or sets if to parse style.
        /// </summary>
        public bool ParseStyle
        {
            // Style parsing is stored in the QuoteStrings field.
            get { return _csvOptions.QuoteStrings; }
            set { _csvOptions.QuoteStrings = value; }
        }

        /// <summary>
        /// Returns or sets if to parse formula.
        /// </summary>
        public bool HasFormula
        {
            // Formula parsing is stored in the QuoteEmpty field.
            get { return _csvOptions.QuoteEmpty; }
            set { _csvOptions.QuoteEmpty = value; }
        }
    }

    /// <summary>
    /// Represents options for saving as a Csv file with .csv extension.
    /// </summary>
    public class CsvSaveOptions : SaveOptionsBase
    {
        /// <summary>
        /// Created at construction and never replaced. Its fields are named differently from the
        /// public properties, so each pairing must stay unique.
        /// </summary>
        private readonly CsvReadOptions _csvSaveOptions = new CsvReadOptions();

        /// <summary>
        /// Initializes a new instance of <c>CsvSaveOptions</c>
        /// </summary>
        public CsvSaveOptions()
        {
            FileFormat = SaveFileFormat.Csv;
        }

        /// <summary>
        /// Returns the <see cref="T:GrapeCity.Documents.Excel.CsvSaveOptions" />.
        /// </summary>
        internal CsvReadOptions Settings => _csvSaveOptions;

        /// <summary>
        /// Returns or sets the column separator, which determines the cell in one row.  If it is not set, <c>CellSeparator</c> is used for this purpose.
        /// </summary>
        public string ColumnSeparator
        {
            get { return _csvSaveOptions.ColumnSeparator; }
            set { _csvSaveOptions.ColumnSeparator = value; }
        }

        /// <summary>
        /// Returns or sets the row separator, which determines the row in the sheet.  If it is not set, <see cref="F:System.Environment.NewLine" /> is used for this purpose.
        /// </summary>
        public string RowSeparator
        {
            get { return _csvSaveOptions.RowSeparator; }
            set { _csvSaveOptions.RowSeparator = value; }
        }

        /// <summary>
        /// Returns or sets a char used as value separator if <c>ColumnSeparator</c> is not set.
        /// </summary>
        public char CellSeparator
        {
            // The cell separator is stored in the QuoteChar field.
            get { return _csvSaveOptions.QuoteChar; }
            set { _csvSaveOptions.QuoteChar = value; }
        }

        /// <summary>
        /// Returns or sets the column separator, which determines the cell in one row.  If it is not set, <c>CellSeparator</c> is used for this purpose.
        /// </summary>
        [Obsolete("SeparatorString is obsolete, use ColumnSeparator.")]
        public string SeparatorString
        {
            // Shares storage with ColumnSeparator, so setting either one changes both.
            get { return _csvSaveOptions.ColumnSeparator; }
            set { _csvSaveOptions.ColumnSeparator = value; }
        }

        /// <summary>
        /// Returns or sets the encoding name value of save CSV file.
        /// </summary>
        public Encoding Encoding
        {
            get { return _csvSaveOptions.Encoding; }
            set { _csvSaveOptions.Encoding = value; }
        }

        /// <summary>
        /// Returns or sets whether to quote value automatically when the cell value contains invalid CSV characters ('\n', ',', '\t', ' ', '"').
        /// </summary>
        public ValueQuoteType ValueQuoteType
        {
            // Stored in the QuoteType field.
            get { return _csvSaveOptions.QuoteType; }
            set { _csvSaveOptions.QuoteType = value; }
        }

        /// <summary>
        /// Returns or sets whether to trim the first row or column if they are empty.
        /// </summary>
        public bool TrimLeadingBlankRowAndColumn
        {
            // Trimming is stored in the HasHeader field.
            get { return _csvSaveOptions.HasHeader; }
            set { _csvSaveOptions.HasHeader = value; }
        }

        /// <summary>
        /// Returns or sets the column indices that require quote when saving value.
        /// </summary>
        public IEnumerable<int> QuoteColumns
        {
            // The enumerable is stored as given, not copied, so a lazy sequence is evaluated
            // whenever the saver reads it.
            get { return _csvSaveOptions.Columns; }
            set { _csvSaveOptions.Columns = value; }
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the page print event arguments.
    /// </summary>
    public class PagePrintEventArgs : EventArgs
    {
        private int _pageNumber;

        private int _pageCount;

        /// <summary>
        /// Gets current printed page number.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return _pageNumber;
            }
            // The setter is internal so only the library fills in page position before raising the
            // event; handlers can read it but not change it.
            internal set
            {
                _pageNumber = value;
            }
        }

        /// <summary>
        /// Gets total count of printed page.
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }
            // Internal for the same reason as PageNumber; handlers see the total but cannot alter
            // it.
            internal set
            {
                _pageCount = value;
            }
        }
    }

    /// <summary>
    /// Represents the event arguments when <see cref="E:GrapeCity.Documents.Excel.PdfSaveOptions.PagePrinted" /> event raised.
    /// </summary>
    public class PagePrintedEventArgs : PagePrintEventArgs
    {
        private bool _hasMorePages;

        /// <summary>
        /// Specifies whether more pages should be printed or the print job should now end.
        /// </summary>
        public bool HasMorePages
        {
            get
            {
                return _hasMorePages;
            }
            // Public setter so an event handler can stop the job; the value is only meaningful
            // once read back by the raiser.
            set
            {
                _hasMorePages = value;
            }
        }
    }

    /// <summary>
    /// Represents the event arguments when <see cref="E:GrapeCity.Documents.Excel.PdfSaveOptions.PagePrinting" /> event raised.
    /// </summary>
    public class PagePrintingEventArgs : PagePrintEventArgs
    {
        private bool _skipThisPage;

        /// <summary>
        /// Specifies whether the current page should be printed.
        /// </summary>
        public bool SkipThisPage
        {
            get
            {
                return _skipThisPage;
            }
            // Public setter so a PagePrinting handler can ask the library to leave this page out.
            set
            {
                _skipThisPage = value;
            }
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the option used to customize the PDF output.
    /// </summary>
    public class PdfSaveOptions : SaveOptionsBase
    {
        /// <summary>
        /// Raised for each printed page, when the print job starts.
        /// </summary>
        public event EventHandler<PagePrintingEventArgs> PagePrinting;

        /// <summary>
        /// Raised for each PDF page, when the print job ends.
        /// </summary>
        public event EventHandler<PagePrintedEventArgs> PagePrinted;

        /// <summary>
        /// Starts at 75, the same value the setter falls back to for out-of-range input.
        /// </summary>
        private int _imageQuality = 75;

        private readonly IShrinkToFitSettings _shrinkToFitSettings;

        /// <summary>
        /// The dictionary is created once and only exposed through a getter, so callers add or
        /// change entries in place; the property can never be replaced or set to null.
        /// </summary>
        private Dictionary<BorderLineStyle, CustomBorderStyle> _borderOptions = new Dictionary<BorderLineStyle, CustomBorderStyle>();

        private DocumentProperties _properties;

        private PdfSecurityOptions _securityOptions;

        private bool _printBackgroundPicture;

        private bool _printTransparencyCell;

        private readonly ViewerPreferences _viewerPreferences;

        private string _actionScript;

        private bool _includeAutoMergeCells;

        /// <summary>
        /// Backs the internal DefaultBorderWidth; it starts at 0 and nothing in this class sets it.
        /// </summary>
        private double _borderWeight;
        private bool _formFields;

        /// <summary>
        /// Initializes a new instance of <c>PdfSaveOptions</c> class
        /// </summary>
        public PdfSaveOptions()
        {
            FileFormat = SaveFileFormat.Pdf;
            // Created once per options object and exposed read-only, so callers configure
            // shrink-to-fit by mutating this instance rather than assigning a new one.
            _shrinkToFitSettings = new DefaultShrinkToFitSettings();
            // Same ownership rule as the shrink settings: always non-null and never replaced.
            _viewerPreferences = new ViewerPreferences();
        }

        /// <summary>
        /// Returns or sets whether to modify the display format to form field.
        /// </summary>
        /// <remarks>
        /// <para>The font name, color and size of text(s) that use theme font cannot be changed when the returned field has been set to <c>true</c>.</para></remarks>
        /// <example>
        /// <code language="cs">
        /// var cell = sheet.Cells[&quot;A1&quot;];
        /// // text with theme font
        /// cell.Value = &quot;text&quot;;
        /// PdfSaveOptions options = new PdfSaveOptions();
        /// 
        /// // will not change font name, font color and font size for the theme font part of the text.
        /// options.FormFields = true;
        /// book.Save(&quot;FormFields.pdf&quot;, options);
        /// </code>
        /// </example>
        public bool FormFields
        {
            get { return _formFields; }
            set { _formFields = value; }
        }

        /// <summary>
        /// Returns the <see cref="T:GrapeCity.Documents.Excel.IShrinkToFitSettings" /> interface, which provide settings for shrink page.
        /// </summary>
        public IShrinkToFitSettings ShrinkToFitSettings => _shrinkToFitSettings;

        /// <summary>
        /// Returns the <see cref="T:GrapeCity.Documents.Excel.ViewerPreferences" />.
        /// </summary>
        public ViewerPreferences ViewerPreferences => _viewerPreferences;

        /// <summary>
        /// Returns or sets whether to print background picture, <c>false</c> by default since version 6.0.0, previous default was <c>true</c>.
        /// </summary>
        public bool PrintBackgroundPicture
        {
            get { return _printBackgroundPicture; }
            set { _printBackgroundPicture = value; }
        }

        /// <summary>
        /// Returns or sets whether to print transparency cell, <c>false</c> by default.
        /// </summary>
        public bool PrintTransparentCell
        {
            get { return _printTransparencyCell; }
            set { _printTransparencyCell = value; }
        }

        /// <summary>
        /// Returns or sets to configure <c>DocumentProperties</c> to include in the output, defaults to <c>null</c>.
        /// </summary>
        public DocumentProperties DocumentProperties
        {
            get { return _properties; }
            set { _properties = value; }
        }

        /// <summary>
        /// Returns or sets a script which executes when the document is opened.
        /// </summary>
        public string OpenActionScript
        {
            get { return _actionScript; }
            set { _actionScript = value; }
        }

        /// <summary>
        /// Returns or sets <c>PdfSecurityOptions</c>, which controls the security related settings of the output document.
        /// </summary>
        public PdfSecurityOptions SecurityOptions
        {
            get { return _securityOptions; }
            set { _securityOptions = value; }
        }

        /// <summary>
        /// Returns or sets the quality level of the output document, an integer ranging from 0 to 100,  default is 75.  The higher the value, the higher the quality and the larger the size of the output document tend to be.
        /// Due to the use of lossy image compression, images in the outputted PDF file may appear subtle differences from image in the document during rendering.
        /// </summary>
        public int ImageQuality
        {
            get
            {
                return _imageQuality;
            }
            set
            {
                // Out-of-range values are not clamped to the nearest bound but reset to the
                // default, so 150 becomes 75, not 100, and -5 also becomes 75. Values 0 and 100
                // are kept as given.
                if (value > 100 || value < 0)
                {
                    value = 75;
                }
                _imageQuality = value;
            }
        }

        /// <summary>
        /// Returns or sets whether save the AutoMerge cell collection or not.
        /// </summary>
        public bool IncludeAutoMergedCells
        {
            get
            {
                return _includeAutoMergeCells;
            }
            set
            {
                _includeAutoMergeCells = value;
            }
        }

        /// <summary>
        /// When you want to change border file from excel, you can set the border line width and dash array for different border type.
        /// <anchor target="img_priDocument_remarks_main_desktop">Dictionary describe the BorderLineStyle and CustomBorderStyle in pdf file.</anchor>
        /// </summary>
        public Dictionary<BorderLineStyle, CustomBorderStyle> BorderOptions
        {
            get { return _borderOptions; }
        }

        internal double DefaultBorderWidth
        {
            get { return _borderWeight; }
            set { _borderWeight = value; }
        }

        /// <summary>
        /// Raised once per page before rendering; a handler may set SkipThisPage on the shared args
        /// object, which the caller reads back after this returns.
        /// </summary>
        internal void OnPagePrinting(PagePrintingEventArgs args)
        {
            // With no subscribers the args are returned unchanged, so SkipThisPage keeps whatever
            // value the caller put in it.
            if (PagePrinting != null)
            {
                PagePrinting(this, args);
            }
        }

        /// <summary>
        /// Raised after a page is rendered; handlers communicate through HasMorePages on the passed
        /// args, so the caller must inspect the same instance afterwards.
        /// </summary>
        internal void OnPagePrinted(PagePrintedEventArgs args)
        {
            if (PagePrinted != null)
            {
                PagePrinted(this, args);
            }
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the Excel Online's workbook options.
    /// </summary>
    public class WorkbookOptions
    {
        /// <summary>
        /// False by default, so column widths use the standard calculation unless the caller opts
        /// in.
        /// </summary>
        private bool _pixelBasedColumnWidth;

        /// <summary>
        /// Gets or sets a value that indicates whether to use an alternative method for calculating the column width, using pixel units except the dimension value in the stream.
        /// </summary>
        /// <remarks>
        /// <para>This option is used when calculating the worksheets hosted in Excel Online/O365, where the column width is saved as pixel in the stream. When reading back the stream, the excess characters in pixel are truncated. The column width value will deviate from its original value. To avoid the unrecoverable deviation, this option can be set to <c>true</c> for column to be calculated in pixel, the column sizes will not be changed by the accumulated reading/writing process.</para>
        /// <para>Although using of pixel-based width calculation will keep the column size unchanged with excess characters truncated. When default width  column changes to the one between the one with excess characters, and the current width value, the column size may still change by the accumulated reading/writing process. To avoid this situation, the default width need not to be saved in the stream.</para>
        /// </remarks>
        public bool PixelBasedColumnWidth
        {
            get
            {
                return _pixelBasedColumnWidth;
            }
            set
            {
                _pixelBasedColumnWidth = value;
            }
        }
    }
}
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents the line style settings for a border.
    /// </summary>
    public class CustomBorderStyle
    {
        private double? _borderWidth;

        private List<double> _dashArray;

        /// <summary>
        /// Gets or sets border width.
        /// </summary>
        public double BorderWidth
        {
            // An unset width reads as 0, but internally stays distinct from an explicit 0 so
            // ApplyTo can tell "not configured" from "configured as zero".
            get
            {
                // Returning 0 here is only for callers; ApplyTo reads the nullable field directly
                // and skips width changes when nothing was assigned.
                if (!_borderWidth.HasValue)
                {
                    return 0;
                }
                return _borderWidth.Value;
            }
            set
            {
                _borderWidth = value;
            }
        }

        /// <summary>
        /// Gets or sets list of double used to describe the border line dashed.
        /// </summary>
        public List<double> Dashes
        {
            get
            {
                return _dashArray;
            }
            set
            {
                _dashArray = value;
            }
        }

        /// <summary>
        /// Overwrites the width and dash pattern of each sub-line the definition reports as
        /// present, leaving absent sub-lines alone. A null definition is ignored so callers need
        /// not check it first.
        /// </summary>
        internal void ApplyTo(BorderLineDefinition line)
        {
            if (line == null)
            {
                return;
            }

            // The scaled list is built once and shared by all three sub-lines, so a style with
            // dashes but no explicit width leaves existing dash patterns untouched rather than
            // dividing by an unset width.
            List<double> list = null;
            // Dashes are only applied together with an explicit width, because scaling needs the
            // width; setting Dashes alone has no effect on the output line. A width of zero still
            // counts as set and makes every scaled dash infinite or NaN.
            if (Dashes != null && _borderWidth.HasValue)
            {
                list = Dashes.Select(ScaleDash).ToList();
            }

            // The first, second and third sub-lines are handled the same way; only those flagged
            // present are changed, so a single line never gains extra strokes.
            if (line.HasFirst)
            {
                if (_borderWidth.HasValue)
                {
                    line.FirstWidth = _borderWidth.Value;
                }
                if (list != null)
                {
                    // A missing pattern is created on demand so the scaled list always has
                    // somewhere to go.
                    if (line.FirstDashes == null)
                    {
                        line.FirstDashes = new DashPattern();
                    }
                    // Clearing before adding replaces the old pattern instead of appending to it;
                    // without the Clear, applying the style twice would double the dash sequence.
                    line.FirstDashes.Clear();
                    line.FirstDashes.AddRange(list);
                }
            }
            if (line.HasSecond)
            {
                if (_borderWidth.HasValue)
                {
                    line.SecondWidth = _borderWidth.Value;
                }
                if (list != null)
                {
                    if (line.SecondDashes == null)
                    {
                        line.SecondDashes = new DashPattern();
                    }
                    line.SecondDashes.Clear();
                    line.SecondDashes.AddRange(list);
                }
            }
            if (line.HasThird)
            {
                if (_borderWidth.HasValue)
                {
                    line.ThirdWidth = _borderWidth.Value;
                }
                if (list != null)
                {
                    if (line.ThirdDashes == null)
                    {
                        line.ThirdDashes = new DashPattern();
                    }
                    line.ThirdDashes.Clear();
                    line.ThirdDashes.AddRange(list);
                }
            }
        }

        /// <summary>
        /// Converts an absolute dash length into a multiple of the border width, e.g. a dash of 6
        /// on a width of 2 becomes 3. Callers must only use this when _borderWidth has a value,
        /// since reading Value on an empty nullable throws; ApplyTo guards this by building the
        /// list only when both Dashes and the width are set.
        /// </summary>
        private double ScaleDash(double dash)
        {
            return dash / _borderWidth.Value;
        }
    }
}
