/*
 * Declares, without bodies, the internal contracts for a worksheet, its page setup, conditional
 * formats, drawing sheet, workbook model and sheet collection, plus many small enums, a predicate
 * delegate and a cell value struct. Nothing here runs, so the interfaces fix only signatures,
 * optional defaults and which members are read-only. For example, pane positions are get-only and
 * change only through the paired freeze and split methods. Most enums take implicit values counted
 * from zero in declaration order, so inserting or reordering members changes every later number
 * that is stored or compared.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal partial interface IWorksheet2
    {
        /// <summary>
        /// Members of the partial IWorksheet2 declared here; other parts of the interface may add
        /// more, and any implementer must supply every one of them.
        /// </summary>
        Worksheet4 ChartObjects { get; }
        IFormulaContext Formulas { get; }
        object Tag2 { get; set; }
        LegacyCommentsSheet CellComments { get; }
        double ColumnOffsetPoints { get; set; }
        double DefaultRowHeight4 { get; set; }
        int? DefaultRowHeight2 { get; set; }
        int? ForcedColumns { get; set; }
        CalcOperand Selection2 { get; set; }
        SheetLayoutEngine PageSetup { get; }
        /// <summary>
        /// Follows the Try pattern: the bool result reports success and the implementation must
        /// assign c on every return path, as C# requires of out parameters.
        /// </summary>
        bool TryGetCellText(string a, object b, out string c);
        ISheet Rows { get; }
        ISheet Columns { get; }
        ImageCache2 OutlineColumn { get; }

        RangeCollection Outline { get; }

        bool ShowRowOutline { get; set; }

        bool ShowColumnOutline { get; set; }



        GrapeCity.Documents.Excel.Drawing.ShapeCollection BackgroundPictures { get; }

        GrapeCity.Documents.Excel.Drawing.ShapeCollection Shapes { get; }

        /// <summary>
        /// Besides this, the name can be changed both through the Name setter and through SetName,
        /// so an implementer has two entry points to keep consistent.
        /// </summary>
        string GetCodeName();

        string Name { get; set; }

        void SetName(string a);

        IWorkbookDocument Workbook { get; }

        bool ProtectContents { get; set; }

        bool ProtectDrawingObjects { get; set; }

        WorksheetSettings Protection { get; }

        ViewOptions SheetView { get; }

        SheetViewCollection PageBreaks { get; }

        Visibility Visible { get; set; }

        Selection2 Selection { get; }
        ColorValue TabColor2 { get; set; }
        int RowCount { get; set; }

        int ColumnCount { get; set; }

        bool ShowGridlines { get; set; }


        double ZoomScale { get; set; }

        Core.Table.TableCollection2 Tables { get; }

        INamedStyles Comments3 { get; }


        ISheetModel Hyperlinks { get; }


        IPivotEngine Conditions { get; }

        IDataValidation DataValidations { get; }
        CommentsSheet Sparklines { get; }

        IHyperlinks2 Names { get; }

        ValidationSet Filters { get; }

        IConditionalFormats PivotTables { get; }

        IWorksheetOperations Charts { get; }

        /// <summary>
        /// These eight SheetShiftBase members differ only in element type: object for RowOptions
        /// and ColumnOptions, then CellStyle, CellFormat2, string, ExpressionValue,
        /// CellStyleOptions and int.
        /// </summary>
        SheetShiftBase<object> RowOptions { get; }
        SheetShiftBase<object> ColumnOptions { get; }
        SheetShiftBase<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle> CellTypes { get; }
        SheetShiftBase<CellFormat2> RowStyles { get; }
        SheetShiftBase<string> CellTexts { get; }
        SheetShiftBase<ExpressionValue> CellFormats { get; }
        SheetShiftBase<CellStyleOptions> CellStyles { get; }
        SheetShiftBase<int> CellIndexes { get; }

        GrapeCity.Documents.Excel.Drawing.DrawingLayout Pictures { get; }
        ShapeOwnerBase Outlines { get; }
        SlicerOwnerBase Merges { get; }

        bool AutoFilterMode { get; set; }
        int Index { get; set; }

        bool IsHidden { get; }

        int OutlineLevel { get; set; }

        int UsedRangeCount { get; }

        ProtectionSettings RowHeaders { get; }

        bool IsSelected { get; set; }

        object Tag { get; set; }

        /// <summary>
        /// CellType holds an AutoIo.Styles.CellStyle and CellStyle holds a CellFormat2, the same
        /// element types as CellTypes and RowStyles above, whatever their names suggest.
        /// </summary>
        GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle CellType { get; set; }

        CellFormat2 CellStyle { get; set; }

        object DataSource { get; set; }

        bool AutoGenerateColumns { get; set; }

        string GetRangesText(IList<CellRange5> a);

        bool IsMerged(System.Collections.Generic.IEnumerable<CellRange5> a);

        /// <summary>
        /// b is optional and defaults to false when a caller passes only the ranges.
        /// </summary>
        void Merge(System.Collections.Generic.IEnumerable<CellRange5> a, bool b = false);

        void Unmerge(System.Collections.Generic.IEnumerable<CellRange5> a);

        CellRange5 GetMergeArea(CellRange5 a, bool b);

        bool HasMerges(System.Collections.Generic.IEnumerable<CellRange5> a);

        /// <summary>
        /// The trailing bool parameters of these outline and format setters default to true.
        /// </summary>
        void SetRowsOutline(int a, int b, CellFormat4 c, bool d = true);

        void SetRangesOutline(IEnumerable<CellRange5> a, CellFormat4 b, bool c = true);
        void SetRangesFormat(IEnumerable<CellRange5> a, BorderCollection b, bool c = true);
        void SetColumnsFormat(int a, int b, BorderCollection c, bool d = true);
        RangeMap<int> GetRangeValues(int a, int b, int c, int d);
        CellData[,] GetRangeFormats2(int a, int b, int c, int d);

        void SetRangesFormula(System.Collections.Generic.IEnumerable<CellRange5> a, string b);
        /// <summary>
        /// Several setters share one shape, two ints followed by a value: SetNumber2, SetDouble,
        /// SetDoubleValue and SetCellDouble take a double, and SetBoolean, SetBooleanValue,
        /// SetLogical and SetCellBool take a bool.
        /// </summary>
        void SetNumber2(int a, int b, double c);
        void SetBoolean(int a, int b, bool c);
        void SetBooleanValue(int a, int b, bool c);
        void SetLogical(int a, int b, bool c);
        /// <summary>
        /// The result is nullable, so null is a third possible answer that callers must handle
        /// apart from false.
        /// </summary>
        bool? GetBooleanCell(int a, int b);
        bool? GetLogicalCell(int a, int b);
        CellRefSet CreateSpillInfo(bool a);
        void ResetCell(int a, int b);
        AnchorCollection<double> GetNumericSeries(RenderTarget a);
        void SetRangeSize(CellRange5 a, int b);
        void SetRangeStyle(CellRange5 a, int b, FilterCriteria c, bool d, bool e);
        void Recalculate();
        void RefreshLayout();
        void AddTable(Core.Table.TableDefinition a);

        /// <summary>Takes the sheet filter's criteria off and shows its rows again (the public worksheet's ShowAllData).</summary>
        void ClearFilters();

        void SetDouble(int a, int b, double c);
        void SetDoubleValue(int a, int b, double c);
        /// <summary>
        /// c is optional and defaults to true in both GetAverage and GetRowSum.
        /// </summary>
        double GetAverage(RenderTarget a, int b, bool c = true);
        double GetRowSum(int a, int b, bool c = true);
        void SetRangesValue(IEnumerable<CellRange5> a, PartKinds b, bool c = true);
        void SetRangesBool(IEnumerable<CellRange5> a, bool b);
        bool IsRangesAll(IEnumerable<CellRange5> a, bool b);

        /// <summary>
        /// Every one of the eight parameters is required; none has a default.
        /// </summary>
        void ApplyValidation(int a, int b, int c, int d, SortOrientation e, bool f, SortState[] g , bool h);

        /// <summary>
        /// For the four hide and show methods, c defaults to false, so a two-argument call uses
        /// false.
        /// </summary>
        void HideRows(int a, int b, bool c = false);
        void ShowRows(int a, int b, bool c = false);
        /// <summary>
        /// Returns bool rather than void, and the shift direction defaults to
        /// InsertShiftDirection.Auto when omitted; Delete below mirrors this with
        /// DeleteShiftDirection.Auto.
        /// </summary>
        bool Insert(IEnumerable<CellRange5> a, InsertShiftDirection b = InsertShiftDirection.Auto);
        void HideColumns(int a, int b, bool c = false);
        void ShowColumns(int a, int b, bool c = false);

        bool Delete(IEnumerable<CellRange5> a, DeleteShiftDirection b = DeleteShiftDirection.Auto);

        /// <summary>
        /// Four overloads: the plain pair take one or two ints, the InUnits pair add a leading
        /// RenderTarget, and each pair ends with an optional bool that defaults to true.
        /// </summary>
        double GetColumnWidth(int a, bool b = true);
        double GetColumnWidth(int a, int b, bool c = true);
        double GetColumnWidthInUnits(RenderTarget a, int b, bool c = true);
        double GetColumnWidthInUnits(RenderTarget a, int b, int c, bool d = true);
        AnchorCollection<double> GetColumnSizes(RenderTarget a);
        bool HasValues(IEnumerable<CellRange5> a);
        bool HasFormulas(IEnumerable<CellRange5> a);
        CellRange5 GetCellRange(int a, int b);
        /// <summary>
        /// c is a required bool?, so a caller must pass true, false or null explicitly, while d and
        /// e default to false.
        /// </summary>
        string GetCellText(int a, int b, bool? c, bool d = false, bool e = false);
        object GetCellValue(int a, int b, bool c = false, bool d = true);
        object GetCellObject(int a, int b, bool c = false);
        object[,] GetValuesArray(int a, int b, int c, int d, bool e = false);
        object[,] GetTextArray(int a, int b, int c, int d, bool e = false);
        CellFormat4[,] GetRangeData(int a, int b, int c, int d);
        ValueFlags GetCellData(int a, int b);
        void ApplyRangeFormat(int a, int b, int c, int d, bool e = true);
        void ClearFormats();
        void Dirty(IEnumerable<CellRange5> a);
        /// <summary>
        /// f is a bool? whose default is null, not false; the same holds for e in the two SetRanges
        /// text setters below.
        /// </summary>
        void SetCellText(int a, int b, string c, bool d, bool e, bool? f = default);
        void SetRangesText(IEnumerable<CellRange5> a, string b, bool c, bool d, bool? e = default);
        void SetRangesStyleText(IEnumerable<CellRange5> a, string b, bool c, bool d, bool? e = default);
        void SetRangeText(CellRange5 a, string b, bool c, bool d);
        void SetCellObject(int a, int b, object c);
        void SetCellDouble(int a, int b, double c);
        void SetCellBool(int a, int b, bool c);
        void SetCellValue(int a, int b, object c, bool d = false);
        void SetRangesValueObject(IEnumerable<CellRange5> a, object b, bool c = false, bool d = true);
        string GetRangeText(int a, int b, int c, int d);
        /// <summary>
        /// WriteToWriter takes a StreamWriter with CsvReadOptions, WriteToStream a Stream with
        /// CsvWriteOptions, and SaveToStream further down a Stream with CsvReadOptions.
        /// </summary>
        void WriteToWriter(System.IO.StreamWriter a, CsvReadOptions b);
        void WriteToStream(System.IO.Stream a, CsvWriteOptions b);
        CellFormat4 GetRangesStyle(IEnumerable<CellRange5> a);
        CellFormat4 GetRangesFormat(IEnumerable<CellRange5> a);
        CellFormat4 GetRangesOutline(IEnumerable<CellRange5> a);
        CellFormat4 GetCellFormat(int a, int b);
        CellFormat4[,] GetRangeFormats(int a, int b, int c, int d);
        /// <summary>
        /// f is passed by ref, so the implementation can both read the caller's value and overwrite
        /// it.
        /// </summary>
        List<CellFormatInfo> GetTextOverflowCells(bool a, int b, int c, List<CellFormatInfo> d, List<CellFormatInfo> e, ref bool f);
        SheetData BuildRangeView(CellRange5 a, bool b, bool c, bool d, bool e, bool f = false);
        CellFormat4 GetRangesStyleInfo(IEnumerable<CellRange5> a);
        IEnumerable<CellRange5> SplitRange(CellRange5 a);
        CellRange5 CreateRange(int a, int b, int c, int d);
        void ApplyRanges(IEnumerable<CellRange5> a);

        void ApplyRange(CellRange5 a);

        void ClearRange(CellRange5 a);

        int GetRowHeight(CellRange5 a);

        void SetRowHeight(CellRange5 a, int b);

        bool IsRowHidden(int a);

        bool IsColumnHidden(int a);

        void SetRangeHidden(CellRange5 a, bool b);

        bool SetHidden(bool a, int b);

        bool ShowFormulas { get; set; }

        ColorValue TabColor { get; set; }

        IPageSetup2 PrintSetup { get; }

        SortState2 PrintOptions { get; }

        /// <summary>
        /// Two Copy overloads: this one copies between two ranges and returns nothing; the next
        /// takes a range plus two ints and returns bool, as Paste does.
        /// </summary>
        void Copy(CellRange5 a, CellRange5 b, Worksheet2 c, PasteType d = PasteType.Default);
        bool Copy(CellRange5 a, int b, int c, Worksheet2 d, PasteType e = PasteType.Default);

        bool Paste(CellRange5 a, int b, int c, Worksheet2 d, PasteType e = PasteType.Default);


        int GetRowAt(double a, RenderTarget b, out double c);
        int GetColumnAt(double a, RenderTarget b, out double c);
        /// <summary>
        /// b is an optional CellRange5? that defaults to null, c defaults to ExportMode.Default and
        /// d to false.
        /// </summary>
        CellRange5 GetUsedRange(UsedRangeType a, CellRange5? b = null, ExportMode c = ExportMode.Default, bool d = false);

        void LoadFromBytes(byte[] a);

        byte[] ToBytes();


        /// <summary>
        /// The four freeze positions are get-only here; they change only through FreezePanes,
        /// FreezeTrailingPanes and their Unfreeze counterparts below.
        /// </summary>
        int FreezeRow {
            get;
        }

        int FreezeColumn {
            get;
        }

        int FreezeTrailingRow {
            get;
        }

        int FreezeTrailingColumn {
            get;
        }

        void FreezePanes(int a, int b);

        void FreezeTrailingPanes(int a, int b);

        void UnfreezePanes();

        void UnfreezeTrailingPanes();

        Color FrozenLineColor { get; set; }

        /// <summary>
        /// SplitRow and SplitColumn are likewise get-only and change through SplitPanes and
        /// UnsplitPanes.
        /// </summary>
        int SplitRow {
            get;
        }

        int SplitColumn {
            get;
        }

        void SplitPanes(int a, int b);
        void UnsplitPanes();

        void SaveToStream(System.IO.Stream a, CsvReadOptions b);

        /// <summary>
        /// The second overload adds a required bool; the first has no optional parameters.
        /// </summary>
        IWorksheet2 GetSheet(IWorkbookDocument a, int b);
        IWorksheet2 GetSheet(IWorkbookDocument a, int b, bool c);
        void SetRangeFormat(int a, int b, BorderCollection c);
        IList<CellRange2> GetRangeRows(IEnumerable<CellRange5> a, bool b);
        IList<CellRange2> GetRangeColumns(IEnumerable<CellRange5> a, bool b);

        void SetRowName(int a, string b);
        void SetCellName(int a, int b, string c);
        List<CellReference> GetNamedRanges(string a);


        /// <summary>
        /// Item1 and Item2 of the returned tuples are both doubles; the meaning of each is set by
        /// the implementation.
        /// </summary>
        Tuple<double, double> GetTextSize(string a);
        Tuple<double, double> GetImageSize(System.IO.Stream a);

        void SetCellOrigin(int a, int b, object c);

        void SetRangesObject(System.Collections.Generic.IEnumerable<CellRange5> a, object b, bool c = false, bool d = true);

        void SetNameRef(string a, string b);

        /// <summary>
        /// System.Drawing.RectangleF stores its coordinates as float, so double values are narrowed
        /// on the way in.
        /// </summary>
        System.Drawing.RectangleF GetRangeBounds(int a, int b, int c, int d);

        Tuple<int, int> GetPrintMargins(bool a, bool b, bool c, bool d);

        void ClearRangesFormat(System.Collections.Generic.IEnumerable<CellRange5> a);

        void SetRangesStyle(IEnumerable<CellRange5> a, CellFormat4 b);
    }

    /// <summary>
    /// Signal is 0 and therefore the default, Range is 1 and MultiRange is 2.
    /// </summary>
    internal enum SelectionType
    {
        Signal, Range, MultiRange
    }

    internal enum CellScope
    {
        Cell, Row, Column
    }

    /// <summary>
    /// Normal is 0, so default(ViewMode) is Normal.
    /// </summary>
    internal enum ViewMode
    {
        Normal,
        PageBreakPreview,
        PageLayout,
    }

    /// <summary>
    /// BottomRight is 0 and the default; TopLeft, listed last, is 3.
    /// </summary>
    internal enum PaneRegion
    {
        BottomRight,
        TopRight,
        BottomLeft,
        TopLeft,
    }

    internal enum PaneType
    {
        Split, Frozen, FrozenSplit,
    }

    /// <summary>
    /// Center is 0 and the default; NoControl is 3.
    /// </summary>
    internal enum CellHorizontalAlignment
    {
        Center,
        Distributed,
        Left,
        NoControl,
    }

    /// <summary>
    /// FullwidthKatakana is 0 and the default; NoConversion, listed last, is 3.
    /// </summary>
    internal enum PhoneticType
    {
        FullwidthKatakana,

        HalfwidthKatakana,

        Hiragana,

        NoConversion,
    }

    /// <summary>
    /// Repeat is 0 and None is 1, so default(RepeatMode) is Repeat, not None.
    /// </summary>
    internal enum RepeatMode
    {
        Repeat,
        None,
    }

    internal enum ConditionIconMode
    {
        Content,
        Icon,
    }

    /// <summary>
    /// Always is 0 and the default; OnCall is 1.
    /// </summary>
    internal enum CalculationTiming
    {
        Always, OnCall,
    }

    /// <summary>
    /// What a defined name refers to. (Enums.cs has the kinds of the names a custom view defines
    /// under the name DefinedNameKind.)
    /// </summary>
    internal enum DefinedNameTarget
    {
        Sheet,
        PrintArea,
        AutoFilter,
        Range,
        Chart,
        PivotTable,
        Query,
        Label,
    }

    internal enum DisplayMode
    {
        Design,
        PaginatedPreview,
        Preview,
    }

    /// <summary>
    /// Auto is 0 and the default.
    /// </summary>
    internal enum PageOrder
    {
        Auto,
        DownThenOver,
        OverThenDown,
    }

    internal enum PageOrientation2
    {
        Portrait,
        Landscape,
    }

    /// <summary>
    /// None is 0, so default(CommentPlacement) is None.
    /// </summary>
    internal enum CommentPlacement
    {
        None,
        AtEnd,
        AsDisplayed,
    }

    /// <summary>
    /// Displayed is 0 and the default; NA is 3.
    /// </summary>
    internal enum ErrorDisplayMode
    {
        Displayed,
        Blank,
        Dash,
        NA,
    }

    /// <summary>
    /// The values are positions, not resolutions: Dpi72 is 0, Dpi96 is 1 and Dpi2400 is 7, so
    /// mapping to a dpi number needs an explicit conversion.
    /// </summary>
    internal enum PrintDpi
    {
        Dpi72,

        Dpi96,

        Dpi144,

        Dpi200,

        Dpi300,

        Dpi600,

        Dpi1200,

        Dpi2400,
    }

    /// <summary>
    /// Page setup contract; its get-only lists can be read through the properties here but not
    /// replaced.
    /// </summary>
    internal interface IPageSetup2
    {
        /// <summary>
        /// Header is get-only and returns a Worksheet2.
        /// </summary>
        Worksheet2 Header { get; }
        GridPrintOptions Orientation { get; set;}
        PageMargins Scaling { get; set; }
        SheetPageSetup PaperSize { get; set; }
        HeaderFooterOptions Margins { get; set; }
        ControlModel Footer { get; set; }
        IList<Annotation> PrintTitleRows { get; set; }
        IList<Annotation> PrintTitleColumns { get; set; }
        bool CenterOnPage { get; set; }
        /// <summary>
        /// zh through zl have the same types, in the same order, as Orientation through Footer
        /// above; unlike PrintTitleRows and PrintTitleColumns, zm and zn below are get-only.
        /// </summary>
        GridPrintOptions zh { get; set; }
        PageMargins zi { get; set; }
        SheetPageSetup zj { get; set; }
        HeaderFooterOptions zk { get; set; }
        ControlModel zl { get; set; }
        IList<Annotation> zm { get; }
        IList<Annotation> zn { get; }
        /// <summary>
        /// RowBreaks and ColumnBreaks are get-only lists, separate from the SetPageBreakRow and
        /// SetPageBreakColumn methods below.
        /// </summary>
        IList<Annotation> RowBreaks { get; }
        IList<Annotation> ColumnBreaks { get; }
        bool FixedPageBreaks { get; set; }
        SizeD GetPaperSize(PaperSize a, bool b);
        SizeD GetPageMargins();
        int GetPageCount();
        Annotation GetPrintTitleRow(int a, int b);
        Annotation GetPrintTitleColumn(int a, int b);
        void SetPrintTitleRow(int a, int b);
        void SetPrintTitleColumn(int a, int b);
        void SetPageBreakRow(int a, int b);
        void SetPageBreakColumn(int a, int b);
        /// <summary>
        /// SetPrintArea and SetPrintRegion have identical signatures, four ints and a bool, so
        /// callers must pick the method by name.
        /// </summary>
        void SetPrintArea(int a, int b, int c, int d, bool e);
        void SetPrintRegion(int a, int b, int c, int d, bool e);
        ControlContext GetPrintOptions(Worksheet2 a);
    }

    internal enum PictureColorMode
    {
        Mixed = -2, Automatic = 1, Grayscale = 2, BlackAndWhite = 3, Watermark = 4,
    }

    /// <summary>
    /// False is 0 and so the default; True is -1 and CTrue is 1, two distinct values, so a test
    /// that compares only against True misses CTrue.
    /// </summary>
    internal enum TriState
    {
        TriStateToggle = -3, TriStateMixed = -2, True = -1, False = 0, CTrue = 1,
    }

    /// <summary>
    /// VisibilityMode and HeaderVisibility list Show and Hide in opposite orders: Show is 0 here
    /// but 1 in HeaderVisibility, so casting one to the other by value swaps them, while Auto is 2
    /// in both.
    /// </summary>
    internal enum VisibilityMode
    {
        Show, Hide, Auto,
    }

    internal enum HeaderVisibility
    {
        Hide, Show, Auto,
    }

    /// <summary>
    /// GetValue takes a Worksheet2 and returns object, so callers must cast or test the result.
    /// </summary>
    internal interface IValueProvider
    {
        object GetValue(Worksheet2 a);
    }

    internal enum ShapeSelection
    {
        All,
        Placeholders,
        None,
    }


    /// <summary>
    /// UserSet is 0 and the default.
    /// </summary>
    internal enum ResizeMode
    {
        UserSet,
        Never,
        Always,
    }

    /// <summary>
    /// CopyCells is 0 and the default, and Auto, listed last, is 5; FlearValues is spelled as it
    /// stands.
    /// </summary>
    internal enum FillMode
    {
        CopyCells,
        FillSeries,
        FillFormattingOnly,
        FillWithoutFormatting,
        FlearValues,
        Auto,
    }

    /// <summary>
    /// AllHeaders is 3, numerically equal to RowHeaders | ColumnHeaders (1 | 2), although the enum
    /// has no Flags attribute.
    /// </summary>
    internal enum HeaderMode
    {
        NoHeaders,
        RowHeaders,
        ColumnHeaders,
        AllHeaders,
    }

    /// <summary>
    /// Both is 3, numerically Column | Row (1 | 2); GridlineAxis below follows the same pattern
    /// with Horizontal 1, Vertical 2 and Both 3.
    /// </summary>
    internal enum ResizeAxis
    {
        None,
        Column,
        Row,
        Both,
    }

    internal enum GridlineAxis
    {
        None, Horizontal, Vertical, Both,
    }

    /// <summary>
    /// Normal is 0 and the default.
    /// </summary>
    internal enum ViewType2
    {
        Normal, Split,
    }

    internal enum CalculationMode2
    {
        Default, Enhanced,
    }

    /// <summary>
    /// Cell is 0 and the default.
    /// </summary>
    internal enum CopyScope
    {
        Cell,
        CellWithHeader,
    }

    /// <summary>
    /// The value type of a document property. Empty is the first member, so it is the default value
    /// of an uninitialized field. (Enums.cs has a cell value kind under the name CellValueType.)
    /// </summary>
    internal enum PropertyValueType
    {
        Empty, Int32, Boolean, DateTime, String, Double,

    }

    /// <summary>
    /// ToToken is 0 and the default.
    /// </summary>
    internal enum FormulaFormat
    {
        ToToken,
        ToR1C1,
    }

    /// <summary>
    /// Add through GreaterThanOrEqualto run from 8 to 25 here and from 1 to 18 in OperatorKind2 and
    /// OperatorCode, in the same order, so for example TokenKind.Add (8) minus 7 gives
    /// OperatorKind2.Add (1); reordering one enum alone breaks that correspondence.
    /// </summary>
    internal enum TokenKind
    {
        Eof,

        Number,

        Text,

        Logical,

        Error,

        TextName,

        Reference,

        Name,

        Add,

        Sub,

        Mul,

        Div,

        Exp,

        Per,

        Concat,

        Range,

        Union,

        Intersect,

        DynamicRange,

        Single,

        EqualTo,

        NotEqualTo,

        LessThan,

        LessThanOrEqualTo,

        GreaterThan,

        GreaterThanOrEqualto,

        Comma,

        Semicolon,

        LeftParenthesis,

        RightParenthesis,

        LeftBracket,

        RightBracket,

        LeftBrace,

        RightBrace,

        WorkbookIndex,

        WorkbookIndexOrTableColumn,

        TableItem,

        /// <summary>
        /// These three are 37, 38 and 39 and come last, after TableItem at 36.
        /// </summary>
        RefWithTrimLeading,
        RefWithTrimTrailing,
        RefWithTrimAll,

    }

    /// <summary>
    /// Leading and Trailing are single bits, 32 and 64, and All is their union, 96, so (mode &amp;
    /// TrimMode.Leading) != 0 holds for both Leading and All.
    /// </summary>
    [System.Flags]
    internal enum TrimMode
    {

        None = 0,

        Leading = 32,

        Trailing = 64,

        All = 96,
    }

    internal enum NumberKind
    {
        Integer,
        Other,
    }

    /// <summary>
    /// None is 0 and the default; the remaining members match OperatorCode value for value, from
    /// Add at 1 to GreaterThanOrEqualto at 18.
    /// </summary>
    internal enum OperatorKind2
    {
        None,

        Add,

        Sub,

        Mul,

        Div,

        Exp,

        Per,

        Concat,

        Range,

        Union,

        Intersect,

        DynamicRange,

        Single,

        EqualTo,

        NotEqualTo,

        LessThan,

        LessThanOrEqualTo,

        GreaterThan,

        GreaterThanOrEqualto
    }

    [System.Flags]
    internal enum ParseContext2
    {
        General,

        Function,

        Sheet,

        Text,
    }

    internal enum ParserState
    {
        TokenStart,
        CellReference,
        Name,
        Number,
        Logical,
        ErrorSymbol,
        String,
        StringName,
        WorkbookIndex,
        TableItem,
        Error,
        End,
    }

    /// <summary>
    /// Single is 0 and the default.
    /// </summary>
    internal enum ArrayKind
    {
        Single,
        WeakArray,
        StrongArray,
    }

    /// <summary>
    /// Backed by byte, so every member fits in one byte; the values 0 to 18 follow declaration
    /// order.
    /// </summary>
    internal enum OperatorCode : byte
    {
        None   ,
        Add    ,
        Sub    ,
        Mul    ,
        Div    ,
        Exp    ,
        Per    ,
        Concat ,
        Range  ,
        Union  ,
        Intersect,
        DynamicRange,
        Single,
        EqualTo     ,
        NotEqualTo  ,
        LessThan    ,
        LessThanOrEqualTo,
        GreaterThan       ,
        GreaterThanOrEqualTo,
    }

    /// <summary>
    /// Text is 0 and the default.
    /// </summary>
    internal enum RichTextKind
    {
        Text, Mention, Link
    }

    /// <summary>
    /// Clone here returns IRichTextRun and hides ICloneable.Clone, which returns object, so an
    /// implementing class must supply both methods, for example implementing ICloneable.Clone
    /// explicitly.
    /// </summary>
    internal interface IRichTextRun : System.ICloneable
    {
        RichTextKind RunKind { get; }

        IRichTextRun Clone();
    }

    /// <summary>
    /// Every value is a distinct power of two, from Hover at 1 to Inserted at 128, and no member is
    /// 0.
    /// </summary>
    internal enum CellState
    {
        Hover = 1,

        Invalid = 2,

        Edit = 8,

        Active = 16,

        Selected = 32,

        Dirty = 64,
        Inserted = 128,
    }

    /// <summary>
    /// The first eighteen members are in alphabetical order, AboveAverage at 0 to UniqueValues at
    /// 17; RowStateRule, ColumnStateRule and Sparkline follow at 18, 19 and 20.
    /// </summary>
    internal enum ConditionalRuleType
    {
        AboveAverage,

        BeginsWith,

        CellIs,

        ColorScale,

        ContainsBlanks,

        ContainsErrors,

        ContainsText,

        DataBar,

        DuplicateValues,

        EndsWith,

        Expression,

        IconSet,

        NotContainsBlanks,

        NotContainsErrors,

        NotContainsText,

        TimePeriod,

        Top10,

        UniqueValues,


        RowStateRule,

        ColumnStateRule,

        Sparkline,
    }

    /// <summary>
    /// GreaterThan is 0 and the default; NotEqual is 7.
    /// </summary>
    internal enum ComparisonOperator
    {
        GreaterThan,

        GreaterThanOrEqual,

        LessThan,

        LessThanOrEqual,

        Between,

        NotBetween,

        Equal,

        NotEqual,
    }

    /// <summary>
    /// ContainsText is 0 and the default.
    /// </summary>
    internal enum TextRuleOperator
    {
        ContainsText,

        NotContains,

        BeginsWith,

        EndsWith,
    }

    /// <summary>
    /// Today is 0 and LastYear is 15; the values follow the listed order.
    /// </summary>
    internal enum DateRange2
    {
        Today,

        Yesterday,

        Last7Days,

        ThisWeek,

        LastWeek,

        LastMonth,

        Tomorrow,

        NextWeek,

        NextMonth,

        ThisMonth,

        NextQuarter,

        ThisQuarter,

        LastQuarter,

        NextYear,

        ThisYear,

        LastYear,
    }

    /// <summary>
    /// None is 0 and the default; AutoMax is 8.
    /// </summary>
    internal enum CfvoType
    {
        None,

        Min,

        Max,

        Num,

        Percent,

        Formula,

        Percentile,

        AutoMin,

        AutoMax,
    }

    internal partial interface IConditionalFormats : IFilterSheet
    {
        /// <summary>
        /// Rules and Ranges below share the element type IList&lt;ConditionalFormat2&gt; and are
        /// both get-only.
        /// </summary>
        Worksheet3 Priority { get; set; }
        System.Collections.Generic.IList<ConditionalFormat2> Rules { get; }
        System.Collections.Generic.IList<ConditionalFormat2> Ranges { get; }
        ConditionalBorderLines CreateRule(CellRange5 a, RangeMap<int> b, System.Collections.Generic.IList<CellRange5> c);
        RangeMapOverlay<int> CombineSpans(System.Collections.Generic.IList<IndexSpan> a, System.Collections.Generic.IList<IndexSpan> b);
        ConditionalFormat AddRule(System.Collections.Generic.IList<int> a, int b, int c, object d);
        ConditionalFormat AddRuleAt(int a, int b);

        void RemoveRanges(IEnumerable<CellRange5> a);

        void MoveRuleUp(int a, int b);
        void MoveRuleDown(int a, int b);
        void ClearRule(int a, int b);
        void ResetRule(int a, int b);
        void SetRuleRange(int a, int b, int c, int d, bool e);
        void SetRuleRangeStyle(int a, int b, int c, int d, bool e);
        void ApplyRuleRange(int a, int b, int c, int d);
        void InsertRule(NameRegistry a, CellRange5 b, int c, int d, IConditionalFormats e);
        void CopyRule(NameRegistry a, CellRange5 b, CellRange5 c, IConditionalFormats d);
        void CopyRuleTo(NameRegistry a, CellRange5 b, int c, int d, IConditionalFormats e);

        void MergeRanges(System.Collections.Generic.IEnumerable<CellRange5> a);

        IConditionalFormats GetRuleAt(Worksheet3 a);
    }

    internal interface IFilterEvaluator
    {
        /// <summary>
        /// Returns a plain bool from five arguments.
        /// </summary>
        bool Evaluate(ICalcHost a, int b, int c, object d, bool e);
    }

    /// <summary>
    /// Or is 0, so default(FilterJoin) is Or.
    /// </summary>
    internal enum FilterJoin
    {
        Or,
        And,
    }
    

    /// <summary>
    /// Any method or lambda taking a double and returning bool fits, such as x =&gt; x &gt; 0.
    /// </summary>
    internal delegate bool NumberPredicate(double a);

    internal interface IDrawingSheet : GrapeCity.Documents.Excel.Drawing.ISheetControlParts
    {
        /// <summary>
        /// IHasDrawingContext below declares the same DrawingContext property, so one public
        /// property in a class can satisfy both interfaces.
        /// </summary>
        GrapeCity.Documents.Excel.Drawing.DrawingData DrawingContext { get; set; }
        IList<GrapeCity.Documents.Excel.Drawing.OOModels.DrawingAnchor> DrawingObjects { get; set; }
        GrapeCity.Documents.Excel.Drawing.SheetControlList DrawingOptions { get; set; }

        /// <summary>
        /// Both collections are get-only; members are changed in place, not by assigning new
        /// collections.
        /// </summary>
        Dictionary<string, GrapeCity.Documents.Excel.Forms.FormControlState> FormControlsByName { get; }
        List<GrapeCity.Documents.Excel.Forms.FormControlState> FormControls { get; }
        /// <summary>
        /// The control property records of the sheet's controls.
        /// </summary>
        List<GrapeCity.Documents.Excel.Forms.ControlProperties> FormControlsHistory { get; }

        void AddControl(GrapeCity.Documents.Excel.Forms.ControlProperties a);
        void RemoveControl(GrapeCity.Documents.Excel.Forms.ControlProperties a);
        void ClearControls();
    }

    internal interface IHasDrawingContext
    {
        GrapeCity.Documents.Excel.Drawing.DrawingData DrawingContext { get; set; }
    }

    internal interface IValueHolder<T>
    {
        /// <summary>
        /// Both get and set are required of every implementer.
        /// </summary>
        T Value { get; set; }
    }

    /// <summary>
    /// A default CellValueEntry has Flags None, Number 0 and Formula at its type's default.
    /// </summary>
    internal struct CellValueEntry
    {

        public ValueFlags Flags;


        public CellValue3 Formula;

        public double Number;
    }

    /// <summary>
    /// Each member is a distinct bit, so values combine, for example Number | Formula is 33.
    /// </summary>
    [System.Flags]
    internal enum ValueFlags
    {
        None = 0,

        Number = 1,

        Text = 2,

        Logical = 4,

        Mixed = 8,

        Error = 16,

        Formula = 32,

        UserDefined = 64,

        SpillValue = 128,
    }

    /// <summary>
    /// BEGIN is 0, END is 35 and ERROR is 36; JP_ERA_e through EA_HMS_MS follow at 37 to 52, so
    /// they sort after END numerically.
    /// </summary>
    internal enum DateFormatToken
    {
        BEGIN,
        N,
        NL,
        NS,
        NN,
        D_Nd,
        DX_NN,
        D_NNd,
        DX_NY,
        D_M,
        DX_MN,
        DX_NM,
        DX_MD,
        DX_MY,
        DX_YM,
        D_NMd,
        D_NMs,
        D_NNs,
        D_MNs,
        D_MNc,
        D_Y,
        D_YM,
        D_YMd,
        T_N,
        T_Nt,
        T_NN,
        T_NNt,
        T_NNN,
        DX_NMY,
        DX_NNN,
        DX_YMN,
        DX_MDC,
        TX_N,
        TX_NN,
        TX_NNN,
        END,
        ERROR,
        JP_ERA_e,
        JP_ERA,
        CN_TX,
        CN_H_TX,
        CN_HM_TX,
        CN_HMS_TX,
        EA_N,
        EA_Y,
        EA_H,
        EA_M,
        EA_YM,
        EA_HM,
        EA_MD,
        EA_YMD,
        EA_HMS,
        EA_HMS_MS,
    }

    internal enum DateTokenKind
    {
        NumberToken, // 0
        YearNumberOrTimeToken, // 1
        Am, // 2
        Pm,
        MonthToken,
        End,
        UnknownToken,

        EA_N,

        JP_Meiji_e,  // 8
        JP_Taisho_e, // 9
        JP_Showa_e,  // 10
        /// <summary>
        /// Continuing the count, JP_Heisei_e is 11 and JP_Reiwa_e 12, JP_Meiji through JP_Reiwa run
        /// 13 to 17, and CN_AM is 18; inserting an earlier member shifts all of these.
        /// </summary>
        JP_Heisei_e,
        JP_Reiwa_e,
        
        JP_Meiji,
        JP_Taisho,
        JP_Showa,
        JP_Heisei,
        JP_Reiwa,

        CN_AM,
        CN_PM,

        SEP_Comma,
        SEP_Space,
        SEP_Date,
        SEP_Time,
        SEP_Milli,
        SEP_Point,
        SEP_YearSuff,
        SEP_MonthSuff,
        SEP_DaySuff,
        SEP_HourSuff,
        SEP_MinuteSuff,
        SEP_SecondSuff,
    }

    /// <summary>
    /// Uninitialized is 0, so default(ValueKind3) is Uninitialized.
    /// </summary>
    internal enum ValueKind3
    {
        Uninitialized,
        Unknown,
        TimeSpan,
        DateTime,
        Double,
    }

    /// <summary>
    /// Dirty is 0, so default(CalcState) is Dirty; the values are explicit and survive reordering.
    /// </summary>
    internal enum CalcState
    {
        Dirty = 0,

        Valid = 1,

        Calculating = 2,

        AsyncWait = 3,

        Circle = 4,

        Interative = 5,
    }

    /// <summary>
    /// The member names are lowercase, so ToString() gives text such as png; jpg and jpeg are
    /// separate values, 1 and 2.
    /// </summary>
    internal enum ImageFormat2
    {
        png,
        jpg,
        jpeg,
        emf,
        gif,
        wmf,
        svg,
        bmp,
        tiff,
        ico
    }

    internal partial interface IWorkbookModel2
    {
        /// <summary>
        /// SheetName and SheetCodeName are get-only, while IsProtected and IsStructureLocked can be
        /// set.
        /// </summary>
        string SheetName { get; }
        string SheetCodeName { get; }
        bool IsProtected { get; set; }
        bool IsStructureLocked { set; get; }
        FormatContext Styles { get; }
        bool IsReadOnly { get; }

        IWorksheet3 ActiveSheet { get; }
        StringTable Calculation { get; }

        IWorksheet3 FindSheet(string a, bool b);
        IEnumerable<IWorksheet3> EnumerateSheets(bool a);
        ISheetCollection Sheets { get; }

        ICalcEngine Names { get; }
        DynamicTable Fonts { get; }
        DynamicTable Borders { get; }
        DynamicTable Fills { get; }
        IRecalcScope Themes { get; }
        bool ContainsSheet(string a);
        /// <summary>
        /// AddSheet returns a CellReference and also fills two out ints, which the implementation
        /// must assign before returning; CopySheet below does the same.
        /// </summary>
        CellReference AddSheet(string a, TableArea b, string c, string d, out int e, out int f);
        FormulaSheetBase CreateSnapshot();
        RangeReference RemoveSheet(CellReference a, bool b = false);
        RangeReference InsertSheet(int a, string b, TableArea c, string d, string e);
        void RefreshSheets();
        int GetSheetIndex(int a, string b);
        string GetSheetName(int a, int b);
        IWorksheet3 GetSheetByIndex(int a, string b);
        string GetDefinedName(int a, string b);
        string GetFormula(int a, string b);
        CellReference CreateSheetRef(int a, string b, string c);
        bool IsSameSheet(int a, string b, string c);
        CellReference CopySheet(int a, string b, TableArea c, string d, string e, out int f, out int g);
        int GetSheetId(string a);
        /// <summary>
        /// Unlike most members here, this dictionary has a setter, so callers can replace it
        /// outright.
        /// </summary>
        Dictionary<int, int> SheetIndexes { get; set; }
        bool IsCalculating { get; set; }
        int SheetCount { get; }
        bool HasChanges { get; }

        void SetActiveSheet(RangeReference a);
        int MoveSheet(int a, IWorkbookModel2 b);

        bool IsValidSheetName(string a);

        Operand ApplyOptions(Operand a);

        IWebRequestHandler WebRequestHandler { get; }
        IAIModelRequestHandler AIModelRequestHandler { get; }
    }

    internal partial interface ISheetCollection : IEnumerable<IWorksheet3>
    {
        /// <summary>
        /// Sheets can be looked up by position, by name through the indexers, or by instance
        /// through IndexOfSheet and ContainsSheet.
        /// </summary>
        int IndexOfSheet(IWorksheet3 a);
        bool ContainsSheet(IWorksheet3 a);
        /// <summary>
        /// Both indexers carry the same IndexerName, as C# requires for all indexers of one type,
        /// so the compiled property is named b; renaming only one is a compile error.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("b")] IWorksheet3 this[int index] { get; }
        [System.Runtime.CompilerServices.IndexerName("b")] IWorksheet3 this[string worksheetName] { get; }
        int Count { get; }
    }
}
