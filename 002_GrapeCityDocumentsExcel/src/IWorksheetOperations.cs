/*
 * Declares the internal contracts for worksheet operations, cell selection, the workbook model,
 * theme colors, range sets, named styles and the workbook document. No member has a body here, so
 * every behavior comes from the implementing types. The interfaces refer to one another: worksheet
 * copies target another IWorksheetOperations, selection copies target another ICellSelection, the
 * workbook model exposes an INamedStyles table and measures heights against a second
 * IWorkbookModel, and the document is itself an ICultureProvider. C# binds optional-parameter
 * defaults at each call site from the static type used, so a caller going through these interfaces
 * gets the defaults declared here even if an implementation declares different ones.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    internal partial interface IWorksheetOperations : IFilterSheet
    {
        RangeMap<string> ItemNames { get; set; }
        void SetFlagState(bool value);
        void SetDepth(int depth);
        void SetRangeValues(int index, int count, int value);
        void SetRangeSize(int index, int count);
        NumberFormatCache Options { get; }
        void ClearRange(int index, int count, int value);
        RangeMap<int> GetIndices();
        RangeMap<int> GetRowIndices();
        AnchorCollection<int> GetIndexRanges();
        AnchorCollection<int> GetIndexRangeList();
        RangeMap<int> GetOffsets();
        RangeMap<int> GetSizes();
        void Refresh();
        RangeMap<int> RowHeights { get; }
        bool IsDirty { get; }
        bool IsCellEmpty(int index, int count);
        void ShiftRows(int index, int count);
        bool IsRangeEmpty(int index, int count);
        void ShiftColumns(int index, int count);
        void InsertCells(int index, int count);
        void DeleteCells(int index, int count);
        /// <summary>
        /// TryMergeRange and TrySplitRange take the top-left row and column plus the row and column
        /// extents, and report the outcome as a bool, so callers must check that result rather than
        /// assume the change took effect.
        /// </summary>
        bool TryMergeRange(int row, int column, int rowCount, int columnCount, bool force);
        bool TrySplitRange(int row, int column, int rowCount, int columnCount, bool force);
        /// <summary>
        /// TryCopyCell and both Copy overloads take the target as an IWorksheetOperations, so
        /// source and destination need not be the same sheet. The Copy overloads differ only in
        /// whether the destination is a full CellRange5 or just a top-left row and column.
        /// </summary>
        bool TryCopyCell(CellRange5 source, int row, int column, IWorksheetOperations target);
        bool Copy(CellRange5 source, CellRange5 destination, IWorksheetOperations target);
        bool Copy(CellRange5 source, int row, int column, IWorksheetOperations target);
        /// <summary>
        /// merge defaults to true. A caller that omits it passes true even if an implementation's
        /// own signature defaults it otherwise. The other overload takes a single CalcOperand
        /// instead of separate row and column span lists.
        /// </summary>
        RangeMap<int> ResolveRanges(IList<IndexSpan> rows, IList<IndexSpan> columns, bool merge = true);
        RangeMap<int> ResolveRanges(CalcOperand ranges);
        /// <summary>
        /// Returns the next position through two out parameters rather than a return value, so the
        /// language requires every implementation to assign both before returning.
        /// </summary>
        void GetNextCell(int row, int column, out int nextRow, out int nextColumn);
        bool IsWithinBounds(int row, int column);
        void Normalize();
        void ApplyItems(IEnumerable<CellRange5> ranges);
        CellFormat4 CreateSelection(IEnumerable<CellRange5> ranges);
        CellFormat4 CreateFormat(IEnumerable<CellRange5> ranges);
        CellFormat4 CreateBorder(IEnumerable<CellRange5> ranges);
        /// <summary>
        /// overwrite defaults to true in both ApplyStyle overloads. Only the CalcOperand form adds
        /// keepExisting, which defaults to false, so ApplyStyle(ranges, format) passes true and
        /// false.
        /// </summary>
        void ApplyStyle(IEnumerable<CellRange5> ranges, CellFormat4 format, bool overwrite = true);
        void ApplyStyle(CalcOperand ranges, CellFormat4 format, bool overwrite = true, bool keepExisting = false);
        void ApplyStyleToRange(CalcOperand ranges, CellFormat4 format);
        void AssignText(IEnumerable<CellRange5> ranges, string text);
        void AssignText(CalcOperand ranges, string text);
        /// <summary>
        /// Both ApplyBorder forms, one for many ranges and one for a single CellRange5, default
        /// outline and inside to true. A call that supplies only the borders therefore passes true
        /// for both flags.
        /// </summary>
        void ApplyBorder(IEnumerable<CellRange5> ranges, BorderCollection borders, bool outline = true, bool inside = true);
        void ApplyBorder(CellRange5 range, BorderCollection borders, bool outline = true, bool inside = true);
        int GetCellIndex(int row, int column);
        CalcOperand GetCurrentRange();
        CellFormatRecord GetWorkbookStyle(int index);
        CellFormat4 GetCellFormat(int row, int column);
        CellFormat4 CloneFormat(CellFormat4 format);
        int GetSpanCount(int row, int column);
        void SetCellFormat(int row, int column, CellFormat4 format);
        void SetCellFormat(CellRange5 range, CellFormat4 format);
        void ResetFormat(CellFormat4 format);
        void SetItemNames(RangeMap<string> names, bool notify = true);
        void SetCellText(int row, int column, string text);
        double GetColumnWidth(int column);
        CellFormat4 GetRowFormat(int row);
        CellFormat4 GetColumnFormat(int column);
        /// <summary>
        /// The result is a rectangular CellFormat4[,] whose size the implementation allocates, so
        /// callers should read GetLength(0) and GetLength(1) instead of assuming rowCount by
        /// columnCount.
        /// </summary>
        CellFormat4[,] GetFormatGrid(int row, int column, int rowCount, int columnCount);
        int GetSheetIndex(int index);
        string BuildFormula(IEnumerable<CellRange5> ranges);
        int GetColumnIndex(int index);
        ColorValue GetFontDescriptor(ThemeColor2 color);
        BorderLine ParseTemplate(BorderEdge edge, bool useDefault = true);
        /// <summary>
        /// Has the same parameter list as ICellSelection.FillSelection: an origin, two extents, a
        /// bool and an int array.
        /// </summary>
        void FillRange(int row, int column, int rowCount, int columnCount, bool fill, int[] values);
        void RemoveItems(IEnumerable<CellRange5> ranges);
        int IndexOf(CellRange5 range);
        void InsertItem(CellRange5 range, int index);
        void SetItems(RangeMap<int> items);
        void SetItems(RangeMap<string> items);
        ColorValue CreateBrush(bool foreground);
        void InsertItem(int row, int column, string text);
        /// <summary>
        /// ApplyFormatRange and ApplyFontRange both work on an index and count along one axis
        /// chosen by isRow, but their defaults differ. overwrite is false here and true for
        /// ApplyFontRange, and isRow has a default (true) only in ApplyFontRange.
        /// </summary>
        void ApplyFormatRange(int index, int count, CellFormat4 format, bool isRow, bool overwrite = false);
        void ApplyFontRange(int index, int count, BorderCollection borders, bool isRow = true, bool overwrite = true);
        void SetAutoFit(bool value = true);
        void ResetLayout();
        void SetViewport(int row, int column, int rowCount, int columnCount, int zoom);
        void ApplyCellFont(int row, int column, BorderCollection borders);
        SheetModel GetPrintArea(IWorkbook2 workbook);
        /// <summary>
        /// Owner has a setter, so the Worksheet3 back-reference can be reassigned after the object
        /// is created.
        /// </summary>
        Worksheet3 Owner { get; set; }
        StyleSheet Layout { get; }
        CellRange5 FindItem(CellRange5 range);
    }

    /// <summary>
    /// Exposes a two-level dictionary keyed by one int and then another, each leaf holding a
    /// List&lt;ResolvedStyle&gt;. It also declares four directional extend operations, each taking
    /// a row and a column.
    /// </summary>
    internal interface IMergeIndex
    {
        Dictionary<int, Dictionary<int, List<ResolvedStyle>>> CellIndex { get; }
        void ExtendRight(int row, int column);
        void ExtendLeft(int row, int column);
        void ExtendDown(int row, int column);
        void ExtendUp(int row, int column);
    }

    /// <summary>
    /// Cell-level selection contract. Its copy members take another ICellSelection as the target,
    /// in parallel with the worksheet copy members that take an IWorksheetOperations.
    /// </summary>
    internal interface ICellSelection
    {
        void Add(int row, int column);
        bool IsCellSelected(int row, int column);
        void FillSelection(int row, int column, int rowCount, int columnCount, bool fill, int[] values);
        bool IsCellLocked(int row, int column);
        void RemoveCell(int row, int column);
        bool CanSelect(int row, int column);
        void SelectRow(int row, int count);
        void SelectColumn(int column, int count);
        void ClearSelection(int row, int column);
        bool TrySelect(int row, int column, int rowCount, int columnCount, bool extend);
        /// <summary>
        /// TrySelect2 and TryCopy2 have the same parameter lists as TrySelect and the first TryCopy
        /// overload, so nothing in the signatures tells them apart and any difference lies in the
        /// implementation.
        /// </summary>
        bool TrySelect2(int row, int column, int rowCount, int columnCount, bool extend);
        bool TryCopy(CellRange5 source, int row, int column, ICellSelection target);
        bool TryCopy(CellRange5 source, CellRange5 destination, ICellSelection target);
        bool TryCopy2(CellRange5 source, int row, int column, ICellSelection target);
        void AddCells(IEnumerable<CellRange5> ranges);
        void RemoveCells(IEnumerable<CellRange5> ranges);
        /// <summary>
        /// The parameter is Nullable&lt;CellRange5&gt;, so CellRange5 must be a value type.
        /// Implementations must test HasValue before reading Value, which throws
        /// InvalidOperationException when the argument is empty.
        /// </summary>
        CellRange5 GetCellOrNull(Nullable<CellRange5> range);
        CalcOperand GetRange();
    }

    /// <summary>
    /// Workbook-level model holding settable arrays and name dictionaries, with lookup, add and
    /// measurement methods over them.
    /// </summary>
    internal interface IWorkbookModel
    {
        IEnumerable<FontInfo> GetFonts();
        /// <summary>
        /// Each array property here has a setter, so a caller can swap in a whole new array. Any
        /// code still holding the old array reference keeps seeing the old contents.
        /// </summary>
        FontInfo2[] Borders { get; set; }
        SortFormat[] Fonts { get; set; }
        BorderCollection[] CellStyles { get; set; }
        DeferredValueType[] Patterns { get; set; }
        CellRefEntry[] NumberFormats { get; set; }
        CellFormatRecord[] Styles { get; set; }
        RichTextRun2[] RichTexts { get; set; }
        /// <summary>
        /// NameIndexes, NamedValues and ValueList are get-only, so the collection instances can't
        /// be replaced through the interface, though their contents stay mutable.
        /// </summary>
        Dictionary<string, int> NameIndexes { get; }
        INamedStyles NameTable { get; }
        CellFormat4[] Formats { get; set; }
        CellFormat4[] ColumnFormats { get; set; }
        CellFormat4[] RowFormats { get; set; }
        int[] Heights { get; set; }
        ThemeColor2[] Shapes { get; set; }
        Dictionary<string, CellFormatState> NamedValues { get; }
        List<CellFormatState> ValueList { get; }
        string SheetName { get; set; }
        int RowCount { get; }
        int ColumnCount { get; }
        int FirstRow { get; }
        int LastRow { get; }
        int FirstColumn { get; }
        int ActiveIndex { get; set; }
        int MaxRow { get; }
        int MaxColumn { get; }
        int MinRow { get; }
        int MinColumn { get; }
        void Reset();
        void Recalculate();
        /// <summary>
        /// AddBorder, AddStyle and AddFont default share to true, whereas GetOrAddFormat and
        /// FindFormat default it to false. A caller that omits the argument therefore gets opposite
        /// values between the two groups.
        /// </summary>
        void AddBorder(FontInfo2 font, bool share = true);
        void AddStyle(BorderCollection borders, bool share = true);
        void SetPattern(int index, DeferredValueType pattern);
        void AddFont(SortFormat fill, bool share = true);
        int IndexOfFormat(CellFormat4 format);
        int GetOrAddFormat(CellFormat4 format, bool share = false);
        int FindFormat(CellFormat4 format, bool share = false);
        void AddNumberFormat(CellRefEntry numberFormat);
        void AddNamedStyle(CellFormatRecord style);
        int GetNameIndex(string name);
        int FindNameIndex(string name);
        /// <summary>
        /// width defaults to 64 when omitted, and that literal is compiled into each calling site.
        /// </summary>
        int ComputeWidth(ColorValue value, int width = 64);
        ColorValue ConvertUnits(int index, double value);
        CellFormat4 GetFormatAt(int index);
        CellFormatState GetValueAt(int index);
        bool ContainsValue(CellFormatState value, bool exact = false);
        void SetNamedValue(string name, CellFormatState value);
        void SetNamedValue(string name, CellFormat4 format);
        bool HasName(string name);
        /// <summary>
        /// GetNamedValue is overloaded on a string name and an int index, and both overloads
        /// default create to false.
        /// </summary>
        CellFormatState GetNamedValue(string name, bool create = false);
        CellFormatState GetNamedValue(int index, bool create = false);
        int CountVisible(bool includeHidden = false);
        int IndexOfName(string name);
        CellFormat4 GetStyleAt(int index);
        CellFormat4 GetRowStyleAt(int index);
        CellFormat4 GetColumnStyleAt(int index);
        void ClearAll();
        string GetRawText();
        void SetVisible(int index, bool visible);
        /// <summary>
        /// RowMap and ColumnMap are settable int-to-int dictionaries, so assigning one replaces the
        /// whole map rather than merging entries into it.
        /// </summary>
        Dictionary<int, int> RowMap { get; set; }
        Dictionary<int, int> ColumnMap { get; set; }
        /// <summary>
        /// Takes an IWorkbookModel as an argument while also being a member of one, so an
        /// implementation can measure against a model other than itself.
        /// </summary>
        int ComputeHeight(int index, IWorkbookModel model);
        double MeasureTextHeight(RenderTarget target, IGraphicsInfo graphicsInfo, bool wrap);
        RenderTarget PageSetup { get; set; }
        TextMeasurerBase Calculator { get; set; }
        TextMeasurerBase Evaluator { get; set; }
        ICultureProvider Parent { get; }
        void ResetCache();
        void Flush();
        void AddRichText(RichTextRun2 run);
        void RemoveRichText(RichTextRun2 run);
        void AddValues(IEnumerable<CellFormatState> values);
        bool IsEmpty();
        ControlTypeMapper RangeTable { get; set; }
    }

    /// <summary>
    /// Pairs a settable Theme2 store with a lookup that takes a ThemeColor and a double tint, plus
    /// a hook that receives a FormatContext.
    /// </summary>
    internal interface IThemeColorSource
    {
        Theme2 ThemeStore { get; set; }
        ColorValue GetThemeColor(ThemeColor color, double tint);
        void ApplyCulture(FormatContext culture);
    }

    /// <summary>
    /// Because this extends IEquatable&lt;T&gt;, every implementation must provide Equals(T), which
    /// compares the set against a single value of the element type, not against another
    /// IRangeSet&lt;T&gt;.
    /// </summary>
    internal interface IRangeSet<T> : IEquatable<T>
    {
        void Clear();
        void Normalize();
        bool IsEmpty();
        /// <summary>
        /// overwrite defaults to true, so a plain Add(item) passes true.
        /// </summary>
        void Add(T item, bool overwrite = true);
        bool Contains(T item);
        bool Remove(T item);
        void Compact();
        void Trim();
    }

    internal partial interface INamedStyles
    {
        string PrimaryName { get; set; }
        string SecondaryName { get; set; }
        string TertiaryName { get; set; }
        string QuaternaryName { get; set; }
        /// <summary>
        /// baseName defaults to null, so a call that gives only a name passes null as the base.
        /// </summary>
        TableStyleDefinition CreateNamedStyle(string name, string baseName = null);
        bool HasStyle(string name);
        /// <summary>
        /// GetStyle and FindStyles are each overloaded on an int index and a string name, and
        /// FindStyles returns a List that a caller can modify.
        /// </summary>
        TableStyleDefinition GetStyle(int index);
        TableStyleDefinition GetStyle(string name);
        bool IsBuiltIn(string name);
        bool IsDefined(string name);
        string GetLocalName();
        string GetQualifiedName();
        string GetFallbackName();
        TableStyleSettings StyleSet { get; set; }
        List<TableStyleElement> FindStyles(int index);
        List<TableStyleElement> FindStyles(string name);
        StyleSheet RootStyle { get; set; }
        string ResolveName(string name, INamedStyles source);
    }

    /// <summary>
    /// Single-method contract that reports whether an int index passes the implementation's bounds
    /// test.
    /// </summary>
    internal interface IBoundsCheck
    {
        bool IsInBounds(int index);
    }

    internal partial interface IWorkbookDocument : ICultureProvider
    {
        bool IsProtected3 { get; set; }
        bool IsSaved { get; }
        string Name { get; set; }
        string FullName { get; }
        string Path { get; set; }
        bool IsNew { get; }
        bool AutoSave { get; set; }
        int ViewIndex { get; set; }
        IWorksheet2 ActiveSheet { get; set; }
        void RefreshLayout();
        bool DeferUpdateDirtyState { get; set; }
        ICalcEngine CellMap { get; }
        PivotCacheRegistry Styles { get; }
        GrapeCity.Documents.Excel.Drawing.ISlicerCacheNameMap Charts { get; }
        GrapeCity.Documents.Excel.Drawing.ITimelineCacheList Pictures { get; }
        bool IsCalculating { get; set; }
        WorkbookContext Events { get; }
        object Workbook { get; set; }
        LicenseManager Clipboard { get; set; }
        RenderTarget PageInfo { get; set; }
        TextMeasurerBase Formatter { get; set; }
        object Tag { get; set; }
        TextMeasurerBase ReadFormatter { get; }
        ViewOptions3 Hyperlinks { get; }
        WorkbookOptions2 Validations { get; }
        PasswordProtection Drawings { get; }
        DocumentProtection Names { get; }
        WorkbookViewModel Views { get; }
        FormatContext Culture { get; set; }
        bool AutoParse { get; set; }
        bool EnableCalculation { get; set; }
        /// <summary>
        /// Worksheets and SheetTabs are get-only IList&lt;IWorksheet2&gt; properties, so the list
        /// references can't be swapped. IList still exposes Add and Remove unless the
        /// implementation returns a read-only list.
        /// </summary>
        IList<IWorksheet2> Worksheets { get; }
        IList<IWorksheet2> SheetTabs { get; }
        BoolOption Connections { get; }
        string Location { get; set; }
        void SetAutoRefresh(bool value);
        int RecordCount { get; }
        bool HasMacros { get; }
        bool IsSigned { get; }
        bool IsEncrypted { get; }
        bool IsShared { get; }
        /// <summary>
        /// IsReadOnly has a setter, and SetReadOnly(bool) is declared as well, so there are two
        /// entry points for the same bool.
        /// </summary>
        bool IsReadOnly { get; set; }
        List<string> BuiltInDocumentProperties { get; }
        List<EmbeddedObjectInfo> CustomDocumentProperties { get; }
        List<CustomWorkbookView> PropertyLinks { get; }
        string Category { get; set; }
        int MajorVersion { get; set; }
        int MinorVersion { get; set; }
        int BuildNumber { get; set; }
        int LanguageId { get; set; }
        string Keywords { get; set; }
        int PageCount { get; set; }
        string Format { get; set; }
        int WordCount { get; set; }
        int Paragraphs { get; set; }
        int LineCount { get; set; }
        int CharCount { get; set; }
        int SlideCount { get; set; }
        int NoteCount { get; set; }
        bool HiddenSlides { get; set; }
        string Manager { get; set; }
        string Company { get; set; }
        bool LinksUpToDate { get; set; }
        int Flags { get; set; }
        bool IsTemplate { get; set; }
        string HyperlinkBase { get; set; }
        bool HasPictures { get; set; }
        string ContentStatus { get; set; }
        string Title { get; set; }
        string Subject { get; set; }
        string Author { get; set; }
        string Comments { get; set; }
        string LastSavedBy { get; set; }
        string RevisionText { get; set; }
        /// <summary>
        /// CreatedDate, ModifiedDate and PrintedDate are DateTime, a value type, so they can never
        /// be null. An unset value has to be some DateTime the implementation chooses, such as
        /// default(DateTime).
        /// </summary>
        DateTime CreatedDate { get; set; }
        DateTime ModifiedDate { get; set; }
        DateTime PrintedDate { get; set; }
        string TemplateName { get; set; }
        string AppName { get; set; }
        object Owner { get; }
        /// <summary>
        /// SetProperty returns a bool while SetPropertyValue returns void; both take a name and a
        /// CellFormatState.
        /// </summary>
        bool SetProperty(string name, CellFormatState value);
        void SetReadOnly(bool value);
        bool HasProperty(string name);
        bool RemoveProperty(string name);
        void ClearState();
        int GetSheetCount();
        CellFormatState GetProperty(string name);
        /// <summary>
        /// GetProperty is overloaded on a string name and an int index.
        /// </summary>
        CellFormatState GetProperty(int index);
        TextFormatter GetNames(string name);
        CellFormat4 GetSheetFormat(int index);
        /// <summary>
        /// create defaults to true and includeHidden to false, so GetSheet(i) passes true and
        /// false.
        /// </summary>
        IWorksheet2 GetSheet(int index, bool create = true, bool includeHidden = false);
        void SetPropertyValue(string name, CellFormatState value);
        void SetAutoCalc(bool value);
        void Compact();
        void RemoveSheet(int index);
        void RemoveName(string name);
        List<int> GetSheetIds();
        double MeasureWidth(RenderTarget target);
        void Validate();
        void RecalculateAll();
        IEnumerable<FontInfo> GetUsedFonts();
        void ClearUsedFonts();
        bool IsFinalized { get; }
        void ProcessTemplate();
        /// <summary>
        /// ExportAsync and ImportAsync both return void, so their completion can't be observed
        /// through these signatures. The CancellationToken is the only cancellation channel they
        /// declare.
        /// </summary>
        void ExportAsync(IWorkbook2 workbook, CancellationToken token, object state);
        void ImportAsync(IWorkbook2 workbook, CancellationToken token, object state);
        void AddDataSource(string name, object source);
        void FlushCache();
        void Close();
        void Load(Stream stream);
        bool IsOpen { get; }
        IGraphicsInfo GraphicsInfo { get; set; }
        Stream OpenStream();
        HashSet<string> UniqueNames { get; }
        bool IsLoaded { get; set; }
        void ResetSession();
        NumbersFitMode FitMode { get; set; }
        /// <summary>
        /// The result is a HashSet&lt;int&gt;, so each index appears at most once.
        /// </summary>
        HashSet<int> GetUsedIndexes();
        FlagHolder Printing { get; set; }
        void WaitForCalculationToFinish();
        void ApplyPatch(SpreadsheetDocument document);
        WorksheetCore Protection { get; }
    }
}
