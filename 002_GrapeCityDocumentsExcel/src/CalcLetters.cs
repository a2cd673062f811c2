// CellRef2: the root token of a chart series' formula when it is a defined name (ChartSeries: evaluated by its text,
// c its sheet, d the name; cell references and array constants are the other cases): the parsed formula's NameToken.
global using CellRef2 = GrapeCity.Documents.Excel.NameToken;
// FormulaCache: the sheet's conditional format store that ConditionalFormattingReader adds the rules it reads to
// (formulaCache.bv.Add(rule)): IConditionalFormats, which Worksheet2 hands out (its PivotTables property).
global using FormulaCache = GrapeCity.Documents.Excel.IConditionalFormats;
// CellRange: the cell rectangle of the pivot, table, comment, sparkline and array files (a value type: CellRange?,
// default(CellRange), CellRange.Empty; new CellRange(row, column, rowCount, columnCount); Offset(0, count) moves it down
// count rows): CellRange5. (The pivot cache's OLAP tuple that CalcFormulaContext.cs declared under that name is PivotTuple.)
global using CellRange = GrapeCity.Documents.Excel.CellRange5;
// CriteriaInfo: the comparison a criteria text parses to (CalcHelper.a/ParseCriteria's out value): CompareOperator.
global using CriteriaInfo = GrapeCity.Documents.Excel.CompareOperator;
// FormulaCompiler, ParseOptions2, ArrayRef: a form control's linked cell parsed as a formula (ControlCellHelper: new
// FormulaCompiler().a(text, new ParseOptions2(...)), its ArrayRef nodes' n): the formula parser, its ParseState (the
// same ten arguments) and the parsed tree's cell reference token (n its CellReference).
global using FormulaCompiler = GrapeCity.Documents.Excel.FormulaParser;
global using ParseOptions2 = GrapeCity.Documents.Excel.ParseState;
global using ArrayRef = GrapeCity.Documents.Excel.CellReferenceToken;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>The indexed values of a workbook under the letter the value cursor reads (wy GetBool).</summary>
    internal partial interface IIndexedValues
    {
        bool wy(int index) => GetBool(index);
    }

    /// <summary>
    /// The formula service under the letters the version-A sheet files use (FormulaFactory): il
    /// evaluates a parsed formula at a cell (Parse(object, ..)), iu reads formula text (Evaluate(string, ..)).
    /// </summary>
    internal partial interface IFormulaService
    {
        RangeReference il(object formula, int row, int column, bool option = false) => Parse(formula, row, column, option);

        object iu(string formula, int row, int column, bool? option1 = null, bool option2 = false, FormulaKind kind = FormulaKind.General, bool option3 = true, bool option4 = false)
            => Evaluate(formula, row, column, option1, option2, kind, option3, option4);

        /// <summary>The cell references of formula text (jk, PivotConditionResolver: Tokenize).</summary>
        List<CellReference> jk(string formula) => Tokenize(formula);

        /// <summary>A parsed formula's text as at a cell (jm, and ToFormulaString as SheetSerializer calls it: ToFormulaText).</summary>
        string jm(object formula, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true) => ToFormulaText(formula, row, column, option1, format, option2);

        string ToFormulaString(object formula, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true) => ToFormulaText(formula, row, column, option1, format, option2);

        /// <summary>A formula's displayed text as at a cell (a table column's totals formula: ToText).</summary>
        string ToDisplayText(object formula, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true) => ToText(formula, row, column, option1, format, option2);
    }

    /// <summary>A sheet's formula context under its letters: ek its defined names, ex the one of a name (null when none).</summary>
    /// <summary>A name collection's cached results dropped (NameTable.ClearCache in WorksheetImpl): Refresh.</summary>
    internal partial interface INameCollection
    {
        void ClearCache() => Refresh();
        /// <summary>A sheet's names take the sheet's final name once its JSON is read (SheetSerializer.ValuesAndObjects.cs): the references without a sheet name get it (Show).</summary>
        void UpdateSheetName(string sheetName) => Show(sheetName);
    }

    internal partial interface IFormulaContext
    {
        INameCollection ek => Names;
        CellFormat5 ex(string name) => Names[name];
        /// <summary>The sheet's defined name of that name (SpreadsheetDocument's external name lookup), as ex.</summary>
        CellFormat5 FindName(string name) => Names[name];
    }

    /// <summary>The engine's maker under the letter the workbook's model (WorksheetCore.Names) calls it by: es GetCalcEngine.</summary>
    internal partial interface ICalcEngineProvider
    {
        ICalcEngine es() => GetCalcEngine();
    }

    /// <summary>
    /// The workbook's calculation engine (SpreadsheetDocument.CellMap, a sheet's FormulaEngine) under the
    /// letters the workbook, loader, writer, spill and validation files call. The letters follow the
    /// order ICalcEngine declares its members in, properties and methods each in their own run: the
    /// properties ds CalcScheduler .. ep IsSynced (eg int and eh double are the calcPr iterateCount and
    /// iterateDelta, ei the workbook, ek the names: the types check at every use), the methods et Reset,
    /// eu DefineName, ev Recalculate, ew NeedsRecalc, ex FindName .. fi SetAutoRecalc, and gi..gw where
    /// the declared list has gaps (gh GetReferences, gi GetFormulaTokens, gl GetFlags, gm GetTableReference, go GetCellText,
    /// gw IsComplete). The first commit's names of these members are guesses the callers contradict
    /// (SpreadsheetDocument.IsSaved reads IsCalculating, EnableCalculation IsEnabled, Initialize and
    /// Restore call BeginCalc and EndCalc): the letters go by position, not by name. The named forms some
    /// files use stand here too: DefinedNames the names, FormulaSettings/References/Sheets the workbook,
    /// ParseReference EvaluateName (SparklineSerializer calls fg the same way), BeginBatch and
    /// SuspendCalculation the BeginScope using-scope, RenameSheetReference (Worksheet2.Cloning.cs) eu.
    /// </summary>
    internal partial interface ICalcEngine
    {
        System.Threading.Tasks.TaskScheduler ds => CalcScheduler;
        bool dv => IsCalculating;
        bool dw => IsDirty;
        bool dx => IsIterative;
        bool ec => IsReady;
        bool ed { get => UseCache; set => UseCache = value; }
        bool ee { get => IsTraced; set => IsTraced = value; }
        bool ef => IsPaused;
        int eg { get => MaxDepth; set => MaxDepth = value; }
        double eh { get => Tolerance; set => Tolerance = value; }
        IWorkbookModel2 ei => Host;
        bool ej { get => AllowVolatile; set => AllowVolatile = value; }
        INameCollection ek => Names;
        bool el { get => IsEnabled; set => IsEnabled = value; }
        bool en => IsCancelled;
        bool eo => IsFrozen;
        bool ep => IsSynced;

        void et() => Reset();
        void eu(CellFormat5 name, string text, string formula) => DefineName(name, text, formula);
        void ev() => Recalculate();
        bool ew(IWorksheet3 sheet, int index) => NeedsRecalc(sheet, index);
        CellFormat5 ex(string name) => FindName(name);
        CellReference fa(CellFormat5 name) => ParseName(name);
        int fc(string name) => GetFunctionId(name);
        string fd(int id) => GetFunctionName(id);
        object fe(int id) => GetConstant(id);
        IRangeGrouper ff(ITableSource source) => GetRangeGrouper(source);
        object fg(string name, int row = 0, int column = 0) => EvaluateName(name, row, column);
        void fi(bool enabled = true) => SetAutoRecalc(enabled);

        IEnumerable<CellReference> gh(object formula) => GetReferences(formula);
        /// <summary>The names a formula calls with the sheet that qualifies each (DataValidationList keeps those without one): GetFormulaTokens.</summary>
        IEnumerable<NamePair> gi(object formula) => GetFormulaTokens(formula);
        Dictionary<StringPairKey, bool> gl() => GetFlags();
        ITableReference gm(int index) => GetTableReference(index);
        void go(StackPosition position, out string text) => GetCellText(position, out text);
        void go(StackPosition position) => GetCellText(position);
        bool gw() => IsComplete();
        /// <summary>A user object's place in the workbook's object table, added when new (the sheet data reader's user-defined cell values): CountMatches.</summary>
        int jc(object value) => CountMatches(value);
        /// <summary>The workbook's defined names, whose cached results WorksheetImpl clears (NameTable.ClearCache).</summary>
        INameCollection NameTable => Names;
        /// <summary>The workbook's defined names as the table reader lists them.</summary>
        INameCollection AllNames => Names;
        /// <summary>The workbook's table names, as the template writer asks whether a name is taken (TableNames.Exists).</summary>
        TableNameSet TableNames => new TableNameSet(Host);
        /// <summary>The workbook's sheet of that name (null when none), as the reference functions look a reference's sheet up through the engine (INDIRECT, OFFSET, ROW/COLUMN of another sheet).</summary>
        IWorksheet3 this[string sheetName] => Host == null || sheetName == null ? null : Host.FindSheet(sheetName, false);
        /// <summary>A template option kept as a workbook-level name ("TemplateOptions.PaginateByPaperSize"), or null.</summary>
        CellFormat5 FindCustomProperty(string name) => FindName(name);
        /// <summary>A template is copying its shapes to the output sheets (SheetTemplateWriter).</summary>
        bool IsCopyingShapes { get; set; }
        /// <summary>A template processor is putting shapes back after a run (WorkbookTemplateProcessor).</summary>
        bool IsRestoringShapes { get; set; }
        /// <summary>An asynchronous calculation queued (Formula2's FormulaCalcItem, a request whose precedents wait): Track.</summary>
        void je(object item) => Track(item);
        /// <summary>A cell read while circular or iterative (SpillManager): the engine notes the circular reference it met.</summary>
        void iy();

        INameCollection DefinedNames => Names;
        IWorkbookModel2 FormulaSettings => Host;
        IWorkbookModel2 References => Host;
        IWorkbookModel2 Sheets => Host;
        object ParseReference(string reference, int row, int column) => EvaluateName(reference, row, column);
        System.IDisposable BeginBatch(bool option1, bool option2) => BeginScope(option1, option2);
        System.IDisposable SuspendCalculation(bool option1, bool option2) => BeginScope(option1, option2);
        /// <summary>The same using-scope under the letter Worksheet2.CellValues.cs's range writes open it by (the engine's one IDisposable (bool, bool) member).</summary>
        System.IDisposable jf(bool option1, bool option2) => BeginScope(option1, option2);
        void RenameSheetReference(CellFormat5 name, string oldSheetName, string newSheetName) => DefineName(name, oldSheetName, newSheetName);
    }

    /// <summary>
    /// The workbook as the calculation engine sees it (IWorkbookModel2) under the letters the formula,
    /// function and name files call, in the order it declares its members, properties and methods each
    /// in their own run: cu Styles, cw ActiveSheet, cx Calculation, cy Sheets, cz Names (the engine:
    /// FormulaFeature calls GetKindId on it), da Fonts, db Borders, de SheetIndexes (a Dictionary&lt;int,
    /// int&gt; where FormulaFeature reads it), di WebRequestHandler (IMAGE's web requests), GetAll the sheets (EnumerateSheets; the engine's Sheets is the workbook); dv FindSheet,
    /// dy AddSheet (the reference resolver: Worksheet2.RowsFormulasAndCsv.cs's ResolveReference passes (name, area, table,
    /// column, out row, out column)), ea RemoveSheet (a range for a reference, as Formula2.ResolveName
    /// uses it; GetRangeReference the same), ed GetSheetIndex, ee GetSheetName, ef GetSheetByIndex,
    /// ek CopySheet (an external book's resolver), em SetActiveSheet, en MoveSheet, ep ApplyOptions.
    /// The declared names are guesses; the letters go by position, and each use's types check.
    /// </summary>
    internal partial interface IWorkbookModel2
    {
        FormatContext cu => Styles;
        /// <summary>The workbook's culture as a CultureInfo (GROUPBY/PIVOTBY's total labels are localised by it).</summary>
        System.Globalization.CultureInfo Culture => Styles?.ch;
        /// <summary>Whether the workbook's calculation is running (the lookup index builds no index of spilled values meanwhile).</summary>
        CalcChainState DynamicArrayHandler => new CalcChainState(Names);
        IWorksheet3 cw => ActiveSheet;
        StringTable cx => Calculation;
        ISheetCollection cy => Sheets;
        ICalcEngine cz => Names;
        DynamicTable da => Fonts;
        DynamicTable db => Borders;
        Dictionary<int, int> de { get => SheetIndexes; set => SheetIndexes = value; }
        IWebRequestHandler di => WebRequestHandler;
        ISheetCollection SheetsByName => Sheets;
        IEnumerable<IWorksheet3> GetAll(bool option) => EnumerateSheets(option);

        IWorksheet3 dv(string name, bool option) => FindSheet(name, option);
        CellReference dy(string name, TableArea area, string table, string column, out int row, out int columnIndex) => AddSheet(name, area, table, column, out row, out columnIndex);
        CellReference Resolve(string name, TableArea area, string table, string column, out int row, out int columnIndex) => AddSheet(name, area, table, column, out row, out columnIndex);
        RangeReference ea(CellReference reference, bool option = false) => RemoveSheet(reference, option);
        RangeReference GetRangeReference(CellReference reference, bool option = false) => RemoveSheet(reference, option);
        /// <summary>The same resolver (a reference's range) under the letter the lookup and filter functions call it by (OFFSET's and FILTER's result ranges).</summary>
        RangeReference eb(CellReference reference, bool option = false) => RemoveSheet(reference, option);
        int ed(int index, string name) => GetSheetIndex(index, name);
        string ee(int index, int sheet) => GetSheetName(index, sheet);
        IWorksheet3 ef(int index, string name) => GetSheetByIndex(index, name);
        CellReference ek(int index, string name, TableArea area, string table, string column, out int row, out int columnIndex) => CopySheet(index, name, area, table, column, out row, out columnIndex);
        void em(RangeReference reference) => SetActiveSheet(reference);
        int en(int index, IWorkbookModel2 target) => MoveSheet(index, target);
        Operand ep(Operand operand) => ApplyOptions(operand);
        /// <summary>The index of an external workbook by the name a reference gives it in brackets ([Book]Sheet!A1; FormulaParser adds one for the 1-based book index).</summary>
        int GetSheetIndex(string name) => GetSheetId(name);
        /// <summary>A name is a table's of this workbook (the table resolver finds it; FormulaParser reads Table1[...] only then).</summary>
        bool IsTableName(string name)
        {
            int start, count;
            return name != null && !AddSheet(name, TableArea.None, null, null, out start, out count).IsInvalid;
        }
        /// <summary>A name is a function's (the registry's names, any case): a sheet-qualified name followed by '(' is not one (FormulaParser).</summary>
        bool IsFunctionName(string name) => name != null && GrapeCity.Documents.Excel.Functions.FunctionRegistry.FunctionsByName.ContainsKey(name.ToUpperInvariant());
    }

    /// <summary>
    /// A sheet's formula side (parsing, names, evaluation of formula text), which the formula and
    /// conditional format files read as Formulas and the lettered engine as dl.
    /// </summary>
    internal partial interface IWorksheet3
    {
        IFormulaContext Formulas { get; }

        IFormulaContext dl => Formulas;

        /// <summary>The sheet's formula context (a WorkbookContext3) under the name the sheet model reads it by (ResetNames after a load).</summary>
        IFormulaContext Context => Formulas;

        /// <summary>
        /// The sheet's row and column limits (RowCount, ColumnCount): a reference's range past them is shrunk to end
        /// at them (FontMetrics' range reader), so both always hold a value here.
        /// </summary>
        int? dq => RowCount;
        int? dr => ColumnCount;

        /// <summary>The sheet's members under the letters the function files call them by (by their signatures).</summary>
        bool hx(string text, object value, out string result) => TryParseInput(text, value, out result);
        IWorksheet3 go(CellReference reference) => GetSheetFor(reference);
        CalcValue hg(int row, int column) => GetCellInfo(row, column);
        object hp(string name, out string result) => TryLookupValue(name, out result);
        /// <summary>
        /// A cell's formula text (FORMULATEXT: null or empty without a formula) under the letter the
        /// lookup functions call it by; the member's three flags are the formula's array form, the
        /// full sheet names and the quoting, as WorksheetImpl.GetFormula takes them.
        /// </summary>
        string hf(int row, int column, bool option1, bool option2, bool option3) => FormatValue(row, column, option1, option2, option3);
        /// <summary>
        /// The letters of UNIQUE and ANCHORARRAY (FilterFunction.cs), by their place among the members:
        /// ft brings the range's formulas up to date before its used range is read (ClearRange, as
        /// ReferenceRange.GetArea and TRIMRANGE call it), gy the array formula block at a cell
        /// (GetRangeAt), hb the spill range of the formula at a cell (GetCellRange).
        /// </summary>
        void ft(CellRange5 range) => ClearRange(range);
        CellRange5 gy(int row, int column) => GetRangeAt(row, column);
        CellRange5 hb(int row, int column) => GetCellRange(row, column);
    }

    /// <summary>
    /// The evaluation state under the letters of the lettered engine (CalcContext2), in the order
    /// ICalcState declares its members: jq Sheet .. kf IsSuspended, ri Push .. rn HasVariable.
    /// </summary>
    internal partial interface ICalcState
    {
        IWorksheet3 jq => Sheet;
        IEvaluationOptions jr => Options;
        int js => Row;
        int jt => Column;
        int ju => Depth;
        int jv => Index;
        int jw => Count;
        int jx { get => CurrentRow; set => CurrentRow = value; }
        int jy { get => CurrentColumn; set => CurrentColumn = value; }
        CalcError jz { get => Error; set => Error = value; }
        bool ka { get => IsArrayContext; set => IsArrayContext = value; }
        bool kb => IsTopLevel;
        int kc { get => Level; set => Level = value; }
        bool kd => IsEmpty;
        object ke { get => Result; set => Result = value; }
        bool kf => IsSuspended;

        /// <summary>The error under the names the other function files give it.</summary>
        CalcError error { get => Error; set => Error = value; }
        CalcError CalcErr { get => Error; set => Error = value; }

        void ri() => Push();
        void rj(Dictionary<string, RangeReference> variables) => SetVariables(variables);
        Dictionary<string, RangeReference> rk() => GetVariables();
        void rl() => Pop();
        RangeReference rm(string name) => GetVariable(name);
        bool rn(string name) => HasVariable(name);
    }

    /// <summary>The formula options under the letters the function files read: hq and ia the culture, ja and jk the indexed values.</summary>
    internal partial interface IEvaluationOptions
    {
        FormatContext hq => Culture;
        FormatContext ia => Culture;
        IIndexedValues ja => Scope;
        IIndexedValues jk => Scope;
        /// <summary>The formula's kind (ROW and COLUMN give a column of numbers in an array formula): Kind.</summary>
        FormulaKind jm => Kind;
    }

    /// <summary>A formula's call context under its letters (ExpressionOptions): hj Kind, hk Options.</summary>
    internal partial interface IFunctionCallInfo
    {
        FormulaKind hj => Kind;
        IEvaluationOptions hk => Options;
    }

    /// <summary>
    /// A call's arguments under the letters of the lettered engine (Dependency): hl IsInArray .. hr
    /// Settings, oj Nest .. oq GetFlag; and under the names of the operand-list files (ArgumentList).
    /// </summary>
    internal partial interface IEvaluationContext
    {
        bool hl => IsInArray;
        FormulaKind hm => Kind;
        int hn => Depth;
        FormatContext ho => Culture;
        IIndexedValues hp => Scope;
        IFunctionCallInfo hq => CallInfo;
        IEvaluationOptions hr => Settings;

        IEvaluationContext oj(int depth) => Nest(depth);
        RangeReference[] ok(ICalcState state, int index) => GetValues(state, index);
        RangeReference ol(ICalcState state, int index) => GetValue(state, index);
        IEnumerable<CellReference> om(ICalcState state, int index) => GetReferences(state, index);
        CalcValue on(ICalcState state, int index) => GetCellInfo(state, index);
        double oo(ICalcState state, int index) => GetNumber(state, index);
        string op(ICalcState state, int index) => GetText(state, index);
        bool oq(ICalcState state, int index) => GetFlag(state, index);

        bool GetBoolean(ICalcState state, int index) => GetFlag(state, index);
        double FloatValue(ICalcState state, int index) => GetNumber(state, index);
        bool LogicalValue(ICalcState state, int index) => GetFlag(state, index);
        /// <summary>The number of arguments (Depth is the operand count of the list).</summary>
        int Count => Depth;
        IEvaluationContext GetArg(int index) => Nest(index);
        /// <summary>The argument lists' names in Var.cs: Operand an argument's result, OperandsAsList the operands from an index on, Worksheet the formula options.</summary>
        RangeReference Operand(ICalcState state, int index) => GetValue(state, index);
        RangeReference GetObj(ICalcState state, int index) => GetValue(state, index);
        IEvaluationContext OperandsAsList(int index) => Nest(index);
        IEvaluationOptions Worksheet => Settings;
    }

    /// <summary>
    /// A calculated operand under the letters of the lettered engine (CalcReferenceResult): iv Dirty
    /// .. ji ColumnCount, kh ValueType .. km ErrorValue, and its methods by their signatures (the
    /// function files name EvaluateNumber/Text/Logical ri/rj/rk, the lambda files rp/rq/rr).
    /// </summary>
    internal abstract partial class RangeReference
    {
        /// <summary>The argument was left out: a LAMBDA parameter no argument was given for is bound to an empty result marked so (LambdaFunction).</summary>
        public bool e { get; set; }

        /// <summary>The culture and the indexed values of the result's owner under the letters SUMIF/SUMIFS pass them to the criteria parse by (b, c).</summary>
        public FormatContext b => CellInfo;
        public IIndexedValues c => SheetInfo;
        /// <summary>The result as a value (a scalar, or an object[,] for several cells; boxed keeps user-defined objects): ToArray, as the sheet's Calculate(formula) returns it.</summary>
        public object f(bool boxed) => ToArray(boxed);
        /// <summary>The sheet of a reference (UNIQUE reads its used range): Workbook.</summary>
        public IWorksheet3 kg => Workbook;
        /// <summary>The cells of the region that meet the criterion (SUMIF, SUMIFS): Coerce.</summary>
        public CalcOperand qq(CalcOperand cells, bool flag, CompareOperator op, object criteria) => Coerce(cells, flag, op, criteria);
        /// <summary>The sum over the cells of the region (SUMIF, SUMIFS): ToDouble.</summary>
        public double ql(ref CalcError error, CalcOperand cells, out int count) => ToDouble(ref error, cells, out count);
        /// <summary>The region of a result made over a new owner, brought to its range (SUMIF's resized sum range, as AGGREGATE's ToRange(true)).</summary>
        public IndexSpan rd(bool flag) => ToRange(flag);
        /// <summary>One area of a multi-area result (INDEX's area_num): GetItem.</summary>
        public RangeReference qj(int area) => GetItem(area);
        /// <summary>SUMPRODUCT's names: GetSum the sum (ToDouble), GetValueArray the numbers (GetNumbers), GetSafeRange the populated cells (FindMatch), ToValue the value (Evaluate), Release the grid's storage given back (OnReset).</summary>
        public double GetSum(ref CalcError error, out int count, bool ignoreErrors) => ToDouble(ref error, out count, ignoreErrors);
        public double[,] GetValueArray(ref CalcError error) => GetNumbers(ref error);
        public CellRange3 GetSafeRange(PoolMode mode, out CellGrid3 grid, bool zeroIsEmpty, params CellValueType2[] types) => FindMatch(mode, out grid, zeroIsEmpty, types);
        public CalcValue ToValue(ICalcState state) => Evaluate(state);
        public void Release() => OnReset();
        /// <summary>The populated cells of the kinds given (LINEST/TREND's number walk): FindMatch.</summary>
        public CellRange3 d(params CellValueType[] types)
        {
            CellValueType2[] kinds = new CellValueType2[types.Length];
            for (int index = 0; index < types.Length; index++)
            {
                kinds[index] = (CellValueType2)types[index];
            }
            return FindMatch(kinds);
        }

        public bool iv { get => Dirty; set => Dirty = value; }
        public IEvaluationOptions iw { get => Owner; set => Owner = value; }
        public ResultKind ix => (ResultKind)Kind;
        public bool iy => IsBlank;
        public bool iz => IsSingleCell;
        public bool ja => IsSingleRow;
        public bool jb => IsSingleColumn;
        public IEnumerable<CellReference> jc { get => Cells; set => Cells = value; }
        public int jd => AreaCount;
        public int je => AreaStart;
        public int jf => LastArea;
        public int jg => FirstRowIndex;
        public int jh => RowCount;
        public int ji => ColumnCount;
        /// <summary>The value kinds as the lettered engine's callers compare them (CellValueType has the same members and values).</summary>
        public CellValueType kh => (CellValueType)ValueType;
        public CellValueType ki => (CellValueType)SubType;
        public double kj => NumberValue;
        public string kk => TextValue;
        public bool kl => LogicalValue;
        public CalcError km => ErrorValue;

        public void pz() => Prepare();
        public bool qa() => IsEmpty();
        public CalcError qc(bool force = false) => Calculate(force);
        public bool qe(out double value) => TryGetNumber(out value);
        public CalcValue qh() => GetValue();
        /// <summary>The values of an area as a grid, under the letter the asynchronous formula item reads its array result by (FormulaCalcItem; qo elsewhere).</summary>
        public CellGrid3 qh(int area, PoolMode mode) => GetArea(area, mode);
        public CalcValue qk(int row, int column) => GetCell(row, column);
        public double ql(ref CalcError error, out int count, bool ignoreErrors = true) => ToDouble(ref error, out count, ignoreErrors);
        public CellGrid3 qo(int area = 0, PoolMode mode = PoolMode.None) => GetArea(area, mode);
        public int qp(CriteriaTypes types = CriteriaTypes.All) => CountNonEmpty(types);
        public void qv() => OnClear();
        public void qw(double value) => OnSetNumber(value);
        public void qx(string value) => OnSetText(value);
        public void qy(bool value) => OnSetLogical(value);
        public void qz(CalcError value) => OnSetError(value);
        public void ra(CalcValue value) => OnSetValue(value);
        public void rb(CellGrid3 grid) => OnSetArea(grid);
        public IEnumerable<CellReference> ro(string sheetName, ref CalcError error) => ShiftReferences(sheetName, ref error);
        public double ri(ICalcState state) => EvaluateNumber(state);
        public string rj(ICalcState state) => EvaluateText(state);
        public bool rk(ICalcState state) => EvaluateLogical(state);
        public double rp(ICalcState state) => EvaluateNumber(state);
        public string rq(ICalcState state) => EvaluateText(state);
        public bool rr(ICalcState state) => EvaluateLogical(state);
        public CalcValue a(ICalcState state) => Evaluate(state);
        public int g(CalcValue value, bool byRow = true, int line = 0, int order = 1, bool strict = false) => BinarySearch(value, byRow, line, order, strict);
        public int h(CalcValue value, bool byRow, int line, int matchType, int searchMode, bool strict) => ApproxSearch(value, byRow, line, matchType, searchMode, strict);

        // The walk over a result's values under the names NewerStatisticalFunctions.cs's functions use (Reset, MoveNext,
        // Current: Prepare, IsEmpty (which moves to the next value and tells whether there is one),
        // GetValue), and its sum, check, cell and evaluation (ToDouble, Calculate, GetCell, Evaluate).
        public void Reset() => Prepare();
        public bool MoveNext() => IsEmpty();
        public CalcValue Current => GetValue();

        // The same walk under the names of Var.cs's functions (ResetLocation, IterateNext, CurrentTerm,
        // TopTermKind the current value's kind, IterateNextNumber the next number), IsIterative a range
        // or array rather than one value, ValueKind the value's kind, GetArrayItemCount the count of
        // values of the kinds given (CountNonEmpty: All the size, Empty the blanks, Number the numbers).
        public void ResetLocation() => Prepare();
        public bool IterateNext() => IsEmpty();
        public CalcValue CurrentTerm() => GetValue();
        public CellValueType2 TopTermKind => ValueType;
        public CellValueType2 ValueKind => ValueType;
        public bool IsIterative => !IsSingleCell;
        /// <summary>The error the result holds, calculating it first (ZTEST's array check): Calculate.</summary>
        public CalcError GetError(bool force) => Calculate(force);
        public int GetArrayItemCount(CriteriaTypes types) => CountNonEmpty(types);

        public bool IterateNextNumber(out double number)
        {
            while (IsEmpty())
            {
                CalcValue value = GetValue();
                if (value.Kind == CellValueType2.Number)
                {
                    number = value.Number;
                    return true;
                }
            }
            number = 0d;
            return false;
        }
        public bool IsError => ValueType == CellValueType2.Error;
        public double Sum(ref CalcError error, out int count, bool ignoreErrors = true) => ToDouble(ref error, out count, ignoreErrors);
        public CalcError Check(bool force = false) => Calculate(force);
        public CalcValue CalcResult(int row, int column) => GetCell(row, column);
        public CalcValue Eval(ICalcState state) => Evaluate(state);
    }

    /// <summary>
    /// A calculated value under the letters of the lettered engine (CalcValue2): h RawKind, i Kind,
    /// j Number, k TextIndex, l Logical, m Error, n Text, o UserIndex, p ObjectValue, q Lambda.
    /// </summary>
    internal partial struct CalcValue
    {
        public CellValueType h => (CellValueType)RawKind;
        public CellValueType i => (CellValueType)Kind;
        public double j { get => Number; set => Number = value; }
        public int k { get => TextIndex; set => TextIndex = value; }
        public bool l { get => Logical; set => Logical = value; }
        public CalcError m { get => Error; set => Error = value; }
        public string n { get => Text; set => Text = value; }
        public int o { get => UserIndex; set => UserIndex = value; }
        public object p { get => ObjectValue; set => ObjectValue = value; }
        public Operand q { get => Lambda; set => Lambda = value; }

        public string a(IIndexedValues values) => GetText(values);
        /// <summary>The value as a plain object (CellRangeValues): ToObject, the sixth method as GetText is the first (a).</summary>
        public object f(IIndexedValues values) => ToObject(values);

        /// <summary>The value under the names Var.cs reads a walked value by (its CellValue).</summary>
        public CellValueType2 ValueType => Kind;
        public double NumberValue => Number;
        public bool LogicalValue => Logical;
        public CalcError ErrorValue => Error;
    }

    /// <summary>
    /// The value grid under the letters of the lettered engine (ValueGrid): id Rows, ie Columns,
    /// ig Size, po GetLength, pp Clone.
    /// </summary>
    internal static class ValueGridLetters
    {
        extension(CellGrid3 grid)
        {
            public int po(int dimension) => grid.GetLength(dimension);
            public CellGrid3 pp() => grid.Clone();
        }

        extension(CellGrid3)
        {
            /// <summary>A grid of the values (FILTERXML's node values): FromArray.</summary>
            public static CellGrid3 a(CalcValue[,] values) => CellGrid3.FromArray(values);
        }
    }

    /// <summary>
    /// A function under the letters of the lettered engine, in the order IFunctionInvoker declares
    /// its members: gu ParameterNames .. hb IsThreadSafe, hd MinArgs .. hh IsDeterministic; oe
    /// GetArgument, oi CombineTypes.
    /// </summary>
    internal partial interface IFunctionInvoker
    {
        string[] gu => ParameterNames;
        bool gv => IsVolatile2;
        ExpectedValueTypes gw => ExpectedTypes;
        bool gx => AcceptsBlanks;
        LookupResultMode gy => ResultMode;
        ReferenceAxis gz => ReferenceAxes;
        bool ha => ReturnsArray;
        bool hb => IsThreadSafe;
        int hd => MinArgs;
        int he => MaxArgs;
        bool hf => RequiresRange;
        bool hg => IsElementWise;
        bool hh => IsDeterministic;

        ParameterDescriptor oe(int index) => GetArgument(index);
        ExpectedValueTypes oi(ExpectedValueTypes[] types) => CombineTypes(types);
    }

    /// <summary>
    /// The settings a function sets in its constructor under the letters the function files use:
    /// m and n the required and repeated argument lists, gv .. ha as in IFunctionInvoker.
    /// </summary>
    internal abstract partial class FunctionBase
    {
        /// <summary>
        /// Set by the constructors of functions that read the cells of their range arguments one by one
        /// (MODE.MULT, COVARIANCE.S in Var.cs): the engine here hands every function its arguments as
        /// evaluated results, so nothing else reads it.
        /// </summary>
        protected bool UsesExplicitDependencyList { get; set; }

        /// <summary>
        /// Set by the constructors of functions that take any number of arguments (SUMPRODUCT): here
        /// that is what their repeated argument group says, so nothing else reads it.
        /// </summary>
        protected bool NotFixedNumbOfArgs { get; set; }

        /// <summary>
        /// The result of the function for the same arguments may be kept and given again (FILTERXML
        /// says so of its parsed documents); the engine here evaluates each call, so none asks it.
        /// </summary>
        public virtual bool IsCacheable => false;

        /// <summary>
        /// Set by the constructors of ROW, ROWS, COLUMN and COLUMNS (the letter after IsThreadSafe in
        /// the other version's IFunctionInvoker): they read where their argument is, not its values.
        /// The engine here passes every argument as a result that knows its place, so nothing reads it.
        /// </summary>
        protected bool hc { get; set; }

        protected ParameterList m { get => RequiredArguments; set => RequiredArguments = value; }
        protected ParameterList n { get => RepeatedArguments; set => RepeatedArguments = value; }
        public bool gv { get => IsVolatile2; protected set => IsVolatile2 = value; }
        public ExpectedValueTypes gw { get => ExpectedTypes; protected set => ExpectedTypes = value; }
        public bool gx { get => AcceptsBlanks; protected set => AcceptsBlanks = value; }
        public LookupResultMode gy { get => ResultMode; protected set => ResultMode = value; }
        public bool ha { get => ReturnsArray; protected set => ReturnsArray = value; }
    }

    /// <summary>
    /// A cell or range reference under the letters of the lettered engine (CellResult), in the
    /// order CellReference declares its members: iwc BookName .. iwg Flags, m StartRow .. ab
    /// IsInvalid; a RowCountFrom, b ColumnCountFrom, f ToR1C1String, g ToA1String.
    /// </summary>
    internal partial struct CellReference
    {
        /// <summary>The cells of the rectangle all lie in the reference's area (a comment's cell in the rows or columns a change touches): EndRow and EndColumn are the last ones.</summary>
        public bool ContainsRange(CellRange5 range)
        {
            return range.Row >= StartRow && range.Row + range.RowCount - 1 <= EndRow
                && range.Column >= StartColumn && range.Column + range.ColumnCount - 1 <= EndColumn;
        }

        public string iwc { get => BookName; set => BookName = value; }
        public int iwd { get => SheetIndex; set => SheetIndex = value; }
        public string iwe { get => SheetName; set => SheetName = value; }
        public string iwf { get => LastSheetName; set => LastSheetName = value; }
        public CellReferenceFlags iwg { get => Flags; set => Flags = value; }
        public bool k => HasRow;
        public bool l => HasColumn;
        public int m { get => StartRow; set => StartRow = value; }
        public int n { get => StartColumn; set => StartColumn = value; }
        public int o { get => EndRow; set => EndRow = value; }
        public int p { get => EndColumn; set => EndColumn = value; }
        public bool q => IsAbsolute;
        public bool r => IsFullyRelative;
        public bool s => IsRowRelative;
        public bool t => IsColumnRelative;
        public bool u => IsRowAbsolute;
        public bool v => IsLastRowRelative;
        public bool w => IsLastColumnRelative;
        public bool x => IsRange;
        public int y => RowCount;
        public int z => ColumnCount;
        public bool aa => HasLastSheet;
        public bool ab => IsInvalid;

        /// <summary>The sheet parts and flags under the letters the defined-name and template files use.</summary>
        public int ipo { get => SheetIndex; set => SheetIndex = value; }
        public string ipp { get => SheetName; set => SheetName = value; }
        public string ohf { get => SheetName; set => SheetName = value; }
        public string ohg { get => LastSheetName; set => LastSheetName = value; }
        public CellReferenceFlags ohh { get => Flags; set => Flags = value; }

        public int a(int offset) => RowCountFrom(offset);
        public int b(int offset) => ColumnCountFrom(offset);
        public string f(string sheetName = null, IDisplayFormat2 format = null) => ToR1C1String(sheetName, format);
        public string g(int rowOffset, int columnOffset, string sheetName = null) => ToA1String(rowOffset, columnOffset, sheetName);
    }

    namespace Functions
    {
        /// <summary>SUM over the arguments under the name SUBTOTAL and AGGREGATE call (ComputeSum = SumValues).</summary>
        internal partial class SumFunction
        {
            public static double ComputeSum(ref CalcError error, RangeReference[] values, bool ignoreError) => SumValues(ref error, values, ignoreError);
        }

        /// <summary>COMBIN's count under the letter NEGBINOMDIST calls (a = Combin).</summary>
        internal partial class CombinationMath
        {
            public static double a(ref CalcError error, double number, double chosen) => Combin(ref error, number, chosen);
        }

        /// <summary>The number-to-int conversions of function arguments under their letters (ArgConverter.a, .b).</summary>
        internal partial class NumberConverter
        {
            public static int a(double value, ICalcState context, CalcError error = CalcError.Num) => ToIntOrSetError(value, context, error);
            public static int b(double value, ref CalcError error) => ToIntOrRefError(value, ref error);

            /// <summary>
            /// QUARTILE's quart as a whole number (truncated): 0 to 4; anything outside is #NUM!
            /// (and -1, which no quartile maps).
            /// </summary>
            public static int QuartileNIdxChk(double quart, ref CalcError error)
            {
                if (double.IsNaN(quart) || quart < 0d || quart >= 5d)
                {
                    error = CalcError.Num;
                    return -1;
                }
                return (int)System.Math.Truncate(quart);
            }
        }
    }

    /// <summary>A call's argument operands under their letter (ArgumentList2.d).</summary>
    internal partial class ParamList
    {
        public System.Collections.Generic.IEnumerable<Operand> d => Items;
    }

    /// <summary>The formula being written under the letters the template parser reads: ogi its row (StartIndex), b its column (EndIndex).</summary>
    internal partial class ParsedFormula
    {
        public int ogi => StartIndex;
        public int b => EndIndex;
    }

    /// <summary>A feature's parsed formula under the letter FormulaFeature/SheetFeatureSet call: x its copy for another sheet (Intersect).</summary>
    internal partial interface ITableReference
    {
        ITableReference x(IWorksheet3 source, IWorksheet3 target) => Intersect(source, target);
    }

    /// <summary>The error texts under their letters (ErrorText.a, .b).</summary>
    internal static partial class CalcErrors
    {
        public static string a(CalcError error) => GetErrorText(error);
        public static bool b(string text, out CalcError error) => TryParseErrorText(text, out error);
    }

    /// <summary>A formula token under the letters the chart series and DS.Documents.Excel.Core.cs read: m/n its start and end, p its arguments, bh its value type.</summary>
    internal abstract partial class FormulaToken
    {
        public int m => StartPosition;
        public int n => EndPosition;
        public System.Collections.Generic.List<FormulaToken> p => Arguments;
        public ValueTypes bh { get => ValueType; set => ValueType = value; }
    }

    /// <summary>
    /// A scope's defined names under the letters the loader, writers and workbook call, in the order
    /// INameCollection declares them (methods in their own run, overloads sharing one): ez Count; ln
    /// RemoveName, lp Contains, lq TryGetName (WorkbookLoader: "if lp(name) then ln(name), then Add"),
    /// ma AddHidden (PageSetupSerializer: name, formula and three flags); ContainsName the same as Contains.
    /// </summary>
    internal partial interface INameCollection
    {
        int ez => Count;
        void ln(string name) => RemoveName(name);
        bool lp(string name) => Contains(name);
        bool lq(string name, out CellFormat5 data) => TryGetName(name, out data);
        void ma(string name, string formula, bool option1, bool option2 = false, bool option3 = false) => AddHidden(name, formula, option1, option2, option3);
        bool ContainsName(string name) => Contains(name);
    }

    /// <summary>
    /// A sheet's formula context under the two letters whose signatures name one declared member each:
    /// ko Fetch (SheetSerializer.CommentsAndImages.cs: formula, index, origin, flag, kind), le CreateIterator (a SearchContext).
    /// </summary>
    internal partial interface IFormulaContext
    {
        int ko(string formula, int index, IntPoint origin, bool option, FormulaKind kind = FormulaKind.General) => Fetch(formula, index, origin, option, kind);
        /// <summary>The cell is part of an array formula's block (an evaluation context there works element by element: EvaluationContext.IsSuspended): HasSpan.</summary>
        bool ji(int row, int column) => HasSpan(row, column);
        /// <summary>Cells of the sheet changed (rows hidden or shown: SUBTOTAL's results change), so the formulas that read them calculate again: Mark.</summary>
        void InvalidateRanges(CalcOperand ranges) => Mark(ranges);
        /// <summary>The formula cells of the ranges are brought up to date before a values paste reads them: Select.</summary>
        void ClearParserCache(IEnumerable<CellRange5> ranges, bool recalculate) => Select(ranges, recalculate);
        /// <summary>The filtered rows of an auto filter's data changed, so the formulas that read them calculate again (AutoFilterSheet): Mark.</summary>
        void jr(CellRange5 range) => Mark(range);
        /// <summary>A template region was written: the changed cells calculate now (TemplateSpread/CellGrid.cs): Commit.</summary>
        void jq() => Commit();

        /// <summary>
        /// The sheet's print area and print titles as its defined names give them (PageSetupSerializer):
        /// es the print area (_xlnm.Print_Area), et the title columns ($A:$B) and eu the title rows
        /// ($1:$3) of _xlnm.Print_Titles, whose union lists the rows first; null when the sheet has none.
        /// </summary>
        string es => PrintNameText("_xlnm.Print_Area", null);
        string et => PrintNameText("_xlnm.Print_Titles", false);
        string eu => PrintNameText("_xlnm.Print_Titles", true);

        private string PrintNameText(string name, bool? rows)
        {
            CellFormat5 data;
            if (Names == null || !Names.TryGetName(name, out data) || data == null || string.IsNullOrEmpty(data.Text))
            {
                return null;
            }
            string text = data.Text.StartsWith("=", System.StringComparison.Ordinal) ? data.Text.Substring(1) : data.Text;
            if (rows == null)
            {
                return text;
            }
            foreach (string part in text.Split(','))
            {
                CellRange5 range = CellRange5.Parse(part.Trim());
                if (range.IsEmpty)
                {
                    continue;
                }
                if (rows.Value ? range.IsEntireRow : range.IsEntireColumn)
                {
                    string reference = part.Trim();
                    int sheetEnd = reference.LastIndexOf('!');
                    return sheetEnd >= 0 ? reference.Substring(sheetEnd + 1) : reference;
                }
            }
            return null;
        }
        SearchContext le(bool option) => CreateIterator(option);
        /// <summary>The sheet's formulas compiled again and recalculated (WorksheetCore, after the engine's Reset): Rebuild.</summary>
        void kl() => Rebuild();
        /// <summary>The sheet's defined names, whose cached results WorksheetImpl clears (NameTable.ClearCache).</summary>
        INameCollection NameTable => Names;
        /// <summary>The sheet has formulas that can spill (dynamic arrays): the spill store keeps its spill cells only then (SpillManager, ReferenceRange).</summary>
        bool dx { get; }
        /// <summary>The formula id of a shared formula of the file by its shared index (-1 when none); with the flag the cell that asks takes it (the xlsx and JSON sheet readers).</summary>
        int ke(int sharedIndex, bool flag);
    }

    /// <summary>
    /// A cell rectangle under the names the files that call it CellRange read it by: g its first row, h its first
    /// column, i its row count, j its column count (ArrayExtensions, PivotLayoutEngine, the comments' order);
    /// Top/Left its first row and column, Bottom/Right the row and column after its last (TableManager).
    /// </summary>
    internal partial struct CellRange5
    {
        public int g
        {
            get { return this.Row; }
            set { this.Row = value; }
        }

        public int h
        {
            get { return this.Column; }
            set { this.Column = value; }
        }

        public int i
        {
            get { return this.RowCount; }
            set { this.RowCount = value; }
        }

        public int j
        {
            get { return this.ColumnCount; }
            set { this.ColumnCount = value; }
        }

        public int Top => this.Row;

        public int Left => this.Column;

        public int Bottom => this.EndRow;

        public int Right => this.EndColumn;

        /// <summary>The rectangle holds no cell (ANCHORARRAY, the pivot range builder): IsEmpty.</summary>
        public bool s => this.IsEmpty;

        /// <summary>
        /// The first column (StartColumn) and the column after the last (EndColumn, exclusive), by the letters
        /// of the declaration order that s = IsEmpty ends (k..s: IsEntireRow, IsEntireColumn, IsSingleRow,
        /// IsSingleColumn, StartColumn, StartRow, EndColumn, EndRow, IsEmpty): a table's columns read as
        /// o..q - 1 (the structured reference resolver), a formatted run merged over h..q (FormattedRange).
        /// </summary>
        public int o => this.StartColumn;

        public int q => this.EndColumn;

        /// <summary>The row after the last (EndRow, exclusive), the letter after q.</summary>
        public int r => this.EndRow;

        /// <summary>Orders ranges by row, then column (IsBefore): the sparkline group sorts its sparklines so.</summary>
        public bool l(CellRange5 other) => this.IsBefore(other);

        /// <summary>
        /// No array block: what a formula that is not an array formula is evaluated with (Formula2.g reads the
        /// range only for array formulas).
        /// </summary>
        public static CellRange5 jar => Empty;
    }

    /// <summary>
    /// The calculation helper of the other version (one static class: the pivot layout engine's item
    /// paths in the pivot files, the value conversions and criteria parsing here), whose value part is
    /// ValueConverter under other names: a and ParseCriteria the criteria parse (values, criteria, out
    /// comparison, out operand, culture, wildcards), f a value's number (TryGetNumber), u a value's
    /// logical (ToBool), TextToNumber (ParseNumberOrZero), LogicalToNumber (BoolToNumber).
    /// </summary>
    internal static partial class CalcHelper
    {
        public static void a(IIndexedValues values, CalcValue criteria, out CompareOperator op, out object operand, FormatContext context, bool useWildcards = true)
            => ValueConverter.ParseCriteria(values, criteria, out op, out operand, context, useWildcards);

        public static void ParseCriteria(IIndexedValues values, CalcValue criteria, out CompareOperator op, out object operand, FormatContext context, bool useWildcards = true)
            => ValueConverter.ParseCriteria(values, criteria, out op, out operand, context, useWildcards);

        public static bool f(object value, out double number, FormatContext context) => ValueConverter.TryGetNumber(value, out number, context);

        public static bool u(CalcValue value, ref CalcError error, IIndexedValues values) => ValueConverter.ToBool(value, ref error, values);

        public static double TextToNumber(string text, ref CalcError error, FormatContext context) => ValueConverter.ParseNumberOrZero(text, ref error, context);

        public static double LogicalToNumber(bool value) => ValueConverter.BoolToNumber(value);

        /// <summary>Text read as a number in a culture, an error set when it is none (the lookup functions' j): ParseNumberOrZero.</summary>
        public static double j(string text, ref CalcError error, FormatContext context) => ValueConverter.ParseNumberOrZero(text, ref error, context);
    }

    /// <summary>
    /// The reference updater of a rule list (ICalcEngine.ff: a sheet's data validations) under the
    /// letters DataValidationList calls it by, in the order the members are declared: mg, mh, mi, mj
    /// the first four (sheet, index, count: rows and columns inserted or deleted), mm the move of a
    /// range to another sheet (sheet, range, target, row and column offsets).
    /// </summary>
    internal partial interface IRangeGrouper
    {
        IDictionary<IWorksheet3, IList<NodeGroup>> mg(Worksheet3 sheet, int row, int column) => GetRowGroups(sheet, row, column);
        IDictionary<IWorksheet3, IList<NodeGroup>> mh(Worksheet3 sheet, int row, int column) => GetColumnHeaders(sheet, row, column);
        IDictionary<IWorksheet3, IList<NodeGroup>> mi(Worksheet3 sheet, int row, int column) => GetRowHeaders(sheet, row, column);
        IDictionary<IWorksheet3, IList<NodeGroup>> mj(Worksheet3 sheet, int row, int column) => GetCornerCells(sheet, row, column);
        IDictionary<IWorksheet3, IList<NodeGroup>> mk(Worksheet3 sheet, int row, int column, int rowCount, int columnCount, bool option) => GetViewportCells(sheet, row, column, rowCount, columnCount, option);
        IDictionary<IWorksheet3, IList<NodeGroup>> ml(Worksheet3 sheet, int row, int column, int rowCount, int columnCount, bool option) => GetDataRegions(sheet, row, column, rowCount, columnCount, option);
        IDictionary<IWorksheet3, IList<NodeGroup>> mm(Worksheet3 sheet, CellRange5 range, Worksheet3 target, int row, int column) => GetPageFields(sheet, range, target, row, column);
        IDictionary<IWorksheet3, IList<NodeGroup>> mn(Worksheet3 sheet, CellRange5 range, Worksheet3 target, CellRange5 targetRange) => GetSubtotals(sheet, range, target, targetRange);
    }

    /// <summary>
    /// A sheet's conditional formats under the letter the readers and the sheet read its rules by (SheetJsonReaders.cs,
    /// Worksheet2.PanesAndUsedRange.cs, ConditionalFormattingReader: bv.Add(rule), bv[i].bu): bv the rules in priority order.
    /// </summary>
    internal partial interface IConditionalFormats
    {
        System.Collections.Generic.IList<ConditionalFormat2> bv => this.Rules;

        /// <summary>The cells the rules cover within the whole sheet (the sheet's used range counts them).</summary>
        CellRange5 UsedRange => this.GetUsedRange(new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns));
    }

    /// <summary>
    /// The sheet's data validations under the names the sheet facade, the JSON reader and writer use
    /// (WorksheetImpl, DataValidationsReader, WorkbookJsonSerializer), by the place of each member in the
    /// interface: the JSON's disablePrompts/xWindow/yWindow are its 2nd to 4th properties (IgnoreBlank, Row,
    /// Column), mh its rules; AddValidation = Add, InsertValidation = Modify (the areas' rule changed or
    /// split), DeleteValidation = Remove, GetValidation = Copy (the one rule covering all the areas),
    /// GetSingleValidation = Paste (the rule holding the first area), xo = Remove (a clear of all parts).
    /// </summary>
    /// <summary>
    /// The sheet's hyperlinks under the names their readers use: nb/Hyperlinks the list (Items), nc/CellIndexMap the
    /// cells' index map (RangeIndexes: the template page copier and the JSON writer take both), UsedRange the cells
    /// the links cover within the whole sheet.
    /// </summary>
    internal partial interface IHyperlinks2
    {
        System.Collections.Generic.IList<Hyperlink2> nb => this.Items;

        System.Collections.Generic.IList<Hyperlink2> Hyperlinks => this.Items;

        RangeMap<int> nc => this.RangeIndexes;

        RangeMap<int> CellIndexMap => this.RangeIndexes;

        CellRange5 UsedRange => this.GetUsedRange(new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns));
    }

    internal partial interface IDataValidation
    {
        bool IsEnabled { get => this.IgnoreBlank; set => this.IgnoreBlank = value; }

        int ErrorStyle { get => this.Row; set => this.Row = value; }

        int ValidationType { get => this.Column; set => this.Column = value; }

        System.Collections.Generic.IList<DataValidationRule> mh => this.Rules;

        System.Collections.Generic.IList<DataValidationRule> Validations => this.Rules;

        CellRange5 UsedRange => this.GetUsedRange(new CellRange5(0, 0, CalcOperand.MaxRows, CalcOperand.MaxColumns));

        void AddValidation(GrapeCity.Documents.Excel.ValidationType type, ValidationAlertStyle2 alertStyle, ValidationOperator2 validationOperator, object formula1, object formula2, System.Collections.Generic.IEnumerable<CellRange5> areas)
            => this.Add(type, alertStyle, validationOperator, formula1, formula2, areas);

        void InsertValidation(GrapeCity.Documents.Excel.ValidationType type, ValidationAlertStyle2 alertStyle, ValidationOperator2 validationOperator, object formula1, object formula2, System.Collections.Generic.IEnumerable<CellRange5> areas)
            => this.Modify(type, alertStyle, validationOperator, formula1, formula2, areas);

        void DeleteValidation(System.Collections.Generic.IEnumerable<CellRange5> areas) => this.Remove(areas);

        void xo(System.Collections.Generic.IEnumerable<CellRange5> areas) => this.Remove(areas);

        DataValidationRule GetValidation(System.Collections.Generic.IEnumerable<CellRange5> areas) => this.Copy(areas);

        DataValidationRule GetSingleValidation(System.Collections.Generic.IEnumerable<CellRange5> areas) => this.Paste(areas);
    }

    /// <summary>
    /// A name in a formula under the letter DefinedNameCollection2 reads: r whether it is a scoped
    /// name (a LET or LAMBDA parameter, resolved through the function registry: IsScoped), which a
    /// sheet's names never qualify. Its properties run m WorkbookIndex .. r IsScoped in declared order.
    /// </summary>
    internal partial class NameToken
    {
        public bool r => IsScoped;

        /// <summary>The sheet that qualifies the name (empty for a workbook name), as the chart series reads it (CellRef2.c: a workbook name gets "[0]!").</summary>
        public string c => SheetName;

        /// <summary>The name itself, as the chart series reads it (CellRef2.d).</summary>
        public string d => Name;
    }

    /// <summary>
    /// A result cell under the names the function files of other builds set it by: d and
    /// SetArrayValues its numbers (SetNumbers), f its reference (SetReference), SetSingleValue one
    /// number (OnSetNumber).
    /// </summary>
    internal partial class CellRange4
    {
        public void d(double[,] numbers) => SetNumbers(numbers);
        public void SetArrayValues(double[,] numbers) => SetNumbers(numbers);
        public void f(CellReference reference) => SetReference(reference);
        public void SetSingleValue(double number) => OnSetNumber(number);
    }

    /// <summary>A style's number format code under the letter the sheet's value formatting reads (Worksheet2.DisplayTextAndOverflow.cs: g = FormulaText).</summary>
    internal partial struct DeferredValueType
    {
        public string g => FormulaText;
    }

    /// <summary>A node of a request's precedent tree under the letter Formula2 reads it by: n its result is ready (not waiting on an asynchronous result).</summary>
    internal partial class CalcNode
    {
        public bool n => this.state != CalcState2.Wait;
    }

    /// <summary>A LAMBDA's flag under the letter Formula2 sets it by: g a function used by name as a value (IsRangeBased: its argument count is the function's).</summary>
    internal partial class LambdaFunction
    {
        public bool g
        {
            get { return this.IsRangeBased; }
            set { this.IsRangeBased = value; }
        }
    }

    /// <summary>A function node under the letter FormulaArrayContext reads: i the node is an operator (it applies element by element), HasOperator.</summary>
    internal partial class FunctionToken
    {
        public bool i => this.HasOperator;
    }

    /// <summary>The formula parser under the letter a form control's cell link calls it by (as FormulaCompiler): a Parse.</summary>
    internal partial class FormulaParser
    {
        public FormulaArrayContext a(string formula, ParseState state) => Parse(formula, state);
    }

    /// <summary>A parsed formula under the letters the chart series and links read it by, in its declared order: l the formula's characters, m its root token.</summary>
    internal partial class FormulaArrayContext
    {
        public char[] l => this.FormulaChars;
        public FormulaToken m => this.RootNode;
    }

    /// <summary>The spill store under the letters a reference's columns read it by (ReferenceRange): d brings the spills up to date (Refresh), r they reach past the sheet's columns (HasOverflow).</summary>
    internal partial class SpillManager
    {
        public void d() => this.Refresh();
        public bool r => this.HasOverflow;

        /// <summary>The sheet model's names of the spill store (Worksheet2, the template writer): a the spills marked for a refresh (Invalidate), ak a block's spills calculated (AddRegion), ContainsAny whether spills reach into the ranges (IntersectsAny), FindRange the spill that covers a cell (GetSpillExtent), s the spill snapshot (GetSpillSnapshot).</summary>
        public void a(WorksheetChangeFlags flags) => this.Invalidate(flags);
        public void ak(CellRange5 range) => this.AddRegion(range);
        public bool ContainsAny(IEnumerable<CellRange5> ranges) => this.IntersectsAny(ranges);
        public CellRange5 FindRange(int row, int column) => this.GetSpillExtent(row, column);
        public QueryResult s() => this.GetSpillSnapshot();
    }

    /// <summary>The workbook's sheets under the letters SHEET and SHEETS read them by: d the count, eq a sheet's position.</summary>
    internal partial interface ISheetCollection
    {
        int d => Count;
        int eq(IWorksheet3 sheet) => IndexOfSheet(sheet);
    }

    /// <summary>The table names of a workbook (ICalcEngine.TableNames): Exists asks the workbook's table resolver.</summary>
    internal sealed class TableNameSet
    {
        private readonly IWorkbookModel2 workbook;

        public TableNameSet(IWorkbookModel2 workbook)
        {
            this.workbook = workbook;
        }

        /// <summary>A table of the workbook has that name.</summary>
        public bool Exists(string name) => this.workbook != null && this.workbook.IsTableName(name);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>A compiled formula under the letter a formula link's readers evaluate it by (SparklineInfoEx).</summary>
    internal partial class Formula2
    {
        /// <summary>Evaluates the formula at a cell of the sheet (Evaluate): range is the array block, read for array formulas only.</summary>
        public RangeReference g(IWorksheet3 sheet, int row, int column, CellRange5 range, out bool isPending, bool isTopLevel = false, CalcRequest request = null)
        {
            return this.Evaluate(sheet, row, column, range, out isPending, isTopLevel, request);
        }

        /// <summary>The same on a sheet of the model: evaluated on its calculation sheet (Worksheet4, its ChartObjects).</summary>
        public RangeReference g(Worksheet2 sheet, int row, int column, CellRange5 range, out bool isPending, bool isTopLevel = false, CalcRequest request = null)
        {
            return this.Evaluate(sheet.ChartObjects, row, column, range, out isPending, isTopLevel, request);
        }
    }
}

namespace GrapeCity.Documents.Excel
{
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The pivot cache's formula members of the sheet (PivotTable2: a calculated field's formula read by
    /// GetValue(formula), a calculated item's by Evaluate3(formula, row, column, flag); GetNames the fields a
    /// formula reads, GetNameValuePairs its field[item] references; Substitute evaluates a read formula with
    /// the aggregated values in place of those names): over PivotFormulaExpression and the sheet's formula engine.
    /// </summary>
    internal partial interface IWorksheet2
    {
        object GetValue(string formula) => PivotFormulaExpression.Parse(formula);

        object Evaluate3(string formula, int row, int column, bool flag = true) => PivotFormulaExpression.Parse(formula);

        List<string> GetNames(string formula) => PivotFormulaExpression.Parse(formula).GetNames();

        List<KeyValuePair<string, string>> GetNameValuePairs(string formula) => PivotFormulaExpression.Parse(formula).GetItemReferences();

        object Substitute(object formula, Dictionary<string, object> values) => PivotFormulaSheets.Evaluate(this.Formulas, formula, values);
    }

    /// <summary>The same evaluation on the sheet as the pivot layout engine holds it (Worksheet3, which Worksheet2 is).</summary>
    internal static class PivotFormulaSheets
    {
        extension(Worksheet3 sheet)
        {
            public object Substitute(object formula, Dictionary<string, object> values) => Evaluate((sheet as IWorksheet2)?.Formulas, formula, values);
        }

        /// <summary>A formula read by GetValue/Evaluate3 (or its text) evaluated with the values in place of its names.</summary>
        internal static object Evaluate(IFormulaContext context, object formula, Dictionary<string, object> values)
        {
            PivotFormulaExpression expression = formula as PivotFormulaExpression;
            if (expression == null && formula is string text)
            {
                expression = PivotFormulaExpression.Parse(text);
            }
            return expression == null ? null : expression.Evaluate(context, values);
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The state of the workbook's calculation chain as the dynamic array code asks it: ProcessingCalcChain is
    /// true while the engine calculates (spilled values may still change then, so a lookup index of them is not
    /// built: CellValueIndex).
    /// </summary>
    internal sealed class CalcChainState
    {
        private readonly ICalcEngine engine;

        public CalcChainState(ICalcEngine engine)
        {
            this.engine = engine;
        }

        public bool ProcessingCalcChain => this.engine != null && this.engine.IsCalculating;
    }
}
