/*
 * Declares the internal contracts that link worksheets, the calculation engine, formula parsing
 * and text output, defined names, pivot and table areas and function calls, plus the enums passed
 * between them. ICalcEngine.GetFormulaContext hands out an IFormulaContext per IWorksheet3, and
 * that context extends IFormulaService with state bound to one sheet. Functions run through
 * IFunctionInvoker with an ICalcState and an IEvaluationContext, and each of those exposes an
 * IEvaluationOptions with the workbook, culture and size limits. Only declarations are here, so
 * behaviour and call order are set by the implementing types.
 */
using System;
using System.IO;
using System.Runtime;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GrapeCity.Documents.Excel
{
	internal partial interface IWorksheet3
	{
		string Name { get; }

		int Index { get; }

		IWorkbookModel2 Workbook { get; }

		/// <summary>
		/// Returned as an IntPoint, the same type IFormulaContext.Compute and
		/// ICalcEngine.FormatRange take as their origin argument.
		/// </summary>
		IntPoint ActiveCell { get; }

		int RowCount { get; }

		int ColumnCount { get; }

		/// <summary>
		/// The parameterless form; GetUsedRange further down takes a CellRange5 argument and
		/// returns a CellRange5 as well.
		/// </summary>
		CellRange5 UsedRange { get; }

		/// <summary>
		/// Takes one of the four HitTestArea values and returns another IWorksheet3, so header and
		/// corner areas are used through the same worksheet contract as cells.
		/// </summary>
		IWorksheet3 CreateView(HitTestArea area);

		/// <summary>
		/// One call takes a whole list of runs with a single row and column pair.
		/// </summary>
		void SetValues(IList<CellRun> runs, int row, int column);

		bool IsMergedCell(int row, int column);

		void ClearRange(CellRange5 range);

		void SelectRange(CalcOperand ranges);

		void SetHiddenRows(bool[] hidden);

		/// <summary>
		/// state is passed by ref, so whatever the implementation writes into it is visible to the
		/// caller afterwards, whether the call returns true or false.
		/// </summary>
		bool TryGetCellValue(CalcOperand ranges, ref ParseState2 state);

		/// <summary>
		/// As an out parameter, result has to be assigned before the method returns normally, so
		/// callers get a value even when it returns false.
		/// </summary>
		bool TryParseInput(string text, object value, out string result);

		StackPosition GetCell(int row, int column);

		CellValue3 GetStyle(int row, int column);

		/// <summary>
		/// option defaults to true, so GetValue(row, column) is the same call as GetValue(row,
		/// column, true).
		/// </summary>
		object GetValue(int row, int column, bool option = true);

		void SetStyle(int row, int column, CellValue3 style);

		/// <summary>
		/// Unlike SetStyle, this takes a count and a CellGrid3 along with the style, so one call
		/// covers more than a single cell.
		/// </summary>
		void ApplyStyle(int row, int column, int count, CellValue3 style, CellGrid3 grid);

		string GetText(int row, int column);

		CellRange5 GetRangeByName(string name);

		void SetDefinedName(string name, int index, string formula);

		IList<CellRange5> GetMergedRanges();

		int GetCellIndex(StackPosition position);

		void SetRowHeight(StackPosition position, int height);

		/// <summary>
		/// Overload of the StackPosition form; this one takes the cells as a CalcOperand, the same
		/// type SelectRange and Selection use.
		/// </summary>
		void SetRowHeight(CalcOperand ranges, int height);

		void SetCellFormat(StackPosition position, CalcState state);

		void SetCellFormatWithScale(StackPosition position, CalcState state, double scale);

		/// <summary>
		/// Two FindCells overloads differ by parameters and return type: this one gives a
		/// RangeMap&lt;int&gt; and has both options defaulted (true, false), the other takes a
		/// CalcState and returns a CalcOperand.
		/// </summary>
		RangeMap<int> FindCells(bool option1 = true, bool option2 = false);

		CalcOperand FindCells(CalcState state);

		IWorksheet3 GetSheetFor(CellReference reference);

		ValueFlags GetShapeAt(int row, int column);

		string GetFormula(int row, int column);

		RangeMap<string> GetRangeNames(CellRange5 range);

		CellRefSet GetPageSetup();

		bool IsProtected();

		/// <summary>
		/// Union, intersect and entire-range forms all take one CellRange5 and return a
		/// CalcOperand, so their results can be fed to ExpandRange, TrimRange or SelectRange.
		/// </summary>
		CalcOperand GetUnionRange(CellRange5 range);

		CalcOperand GetIntersectRange(CellRange5 range);

		CalcOperand GetEntireRange(CellRange5 range);

		IEnumerable<CellRange5> GetRangesInRow(int row);

		CellRange5 GetRangeAt(int row, int column);

		CalcOperand ExpandRange(CalcOperand ranges, bool option);

		CalcOperand TrimRange(CalcOperand ranges);

		CellRange5 GetCellRange(int row, int column);

		/// <summary>
		/// Settable, unlike the other properties of this interface.
		/// </summary>
		CalcOperand Selection { get; set; }

		QueryResult GetPrintSettings();

		IEnumerable<double> GetNumericValues(IEnumerable<CellRange5> ranges);

		double GetNumber(int row, int column);

		/// <summary>
		/// All three options default to false, so FormatValue(row, column) passes false for each.
		/// </summary>
		string FormatValue(int row, int column, bool option1 = false, bool option2 = false, bool option3 = false);

		CalcValue GetCellInfo(int row, int column);

		/// <summary>
		/// error is passed by ref, so a CalcError set by the implementation reaches the caller
		/// along with the returned list.
		/// </summary>
		List<CellRange5> ResolveReferences(string formula, CellReference reference, Dictionary<string, string> names, ref CalcError error);

		bool IsCellHidden(int row, int column);

		bool HasComment(int row, int column);

		bool HasFormula(int row, int column);

		string GetFormulaText(int row, int column);

		string GetDisplayText(int row, int column);

		/// <summary>
		/// Item1 carries the double and Item2 a bool; GetNumber returns only the double.
		/// </summary>
		Tuple<double, bool> GetValueWithStatus(int row, int column);

		/// <summary>
		/// Returns an object and also writes result, which as an out parameter is always assigned
		/// on a normal return.
		/// </summary>
		object TryLookupValue(string name, out string result);

		void Refresh();

		CellRange5 GetUsedRange(CellRange5 range);

		void CopyCellFormat(CalcState source, CalcState target);
	}

	internal partial interface ICalcEngineProvider
	{
		/// <summary>
		/// The only member, so an ICalcEngine is reached from a provider by this call alone.
		/// </summary>
		ICalcEngine GetCalcEngine();
	}

	/// <summary>
	/// Flags enum: Circle and Iterative are separate bits, so both together are 3 and a test such
	/// as (Options &amp; CalcOptions.Iterative) != 0 holds for 2 and for 3.
	/// </summary>
	[Flags]
	internal enum CalcOptions
	{
		None = 0,

		Circle = 1,

		Iterative = 2,
	}

	internal partial interface ICalcEngine
	{
		/// <summary>
		/// A TaskScheduler from System.Threading.Tasks; tasks started with it run wherever this
		/// scheduler places them.
		/// </summary>
		System.Threading.Tasks.TaskScheduler CalcScheduler { get; }

		bool AutoCalc { get; set; }

		/// <summary>
		/// Read-only here, while IsIterative can be set directly.
		/// </summary>
		CalcOptions Options { get; }

		bool IsCalculating { get; }

		bool IsDirty { get; }

		bool IsIterative { get; set; }

		bool HasErrors { get; }

		bool ShowProgress { get; set; }

		double ElapsedSeconds { get; }

		void Reset();

		/// <summary>
		/// CellFormat5 is the element type INameCollection enumerates and indexes, so a name taken
		/// from Names or FindName can be passed here or to ParseName.
		/// </summary>
		void DefineName(CellFormat5 name, string text, string formula);

		void Recalculate();

		bool NeedsRecalc(IWorksheet3 sheet, int index);

		bool IsLoaded { get; }

		bool IsReady { get; }

		bool UseCache { get; set; }

		bool IsTraced { get; set; }

		bool IsPaused { get; }

		int MaxDepth { get; set; }

		double Tolerance { get; set; }

		IWorkbookModel2 Host { get; set; }

		bool AllowVolatile { get; set; }

		INameCollection Names { get; }

		CellFormat5 FindName(string name);

		/// <summary>
		/// Results are keyed by worksheet, so dependents spread over several sheets come back as
		/// one CalcOperand per sheet.
		/// </summary>
		IDictionary<IWorksheet3, CalcOperand> GetDependents(IWorksheet3 sheet, CalcOperand ranges, bool option);

		/// <summary>
		/// Same per-sheet shape as GetDependents, with one more option flag.
		/// </summary>
		IDictionary<IWorksheet3, CalcOperand> GetPrecedents(IWorksheet3 sheet, CalcOperand ranges, bool option1, bool option2);

		CellReference ParseName(CellFormat5 name);

		IFormulaContext GetFormulaContext(IWorksheet3 sheet);

		/// <summary>
		/// Maps a name to an int id, while GetFunctionName maps an id back to a string;
		/// SetFunctionName and RegisterFunction take the same two kinds of values in opposite
		/// orders.
		/// </summary>
		int GetFunctionId(string name);

		string GetFunctionName(int id);

		object GetConstant(int id);

		IRangeGrouper GetRangeGrouper(ITableSource source);

		/// <summary>
		/// row and column default to 0, so EvaluateName(name) is EvaluateName(name, 0, 0).
		/// </summary>
		object EvaluateName(string name, int row = 0, int column = 0);

		/// <summary>
		/// sheetName defaults to null, so a call with only the reference text passes null as the
		/// sheet.
		/// </summary>
		RangeReference GetRangeReference(string reference, string sheetName = null);

		/// <summary>
		/// enabled defaults to true, so SetAutoRecalc() is SetAutoRecalc(true); AutoCalc is also
		/// settable.
		/// </summary>
		void SetAutoRecalc(bool enabled = true);

		void BeginCalc();

		void EndCalc();

		void SetFunctionName(int id, string name);

		void RegisterFunction(string name, int id);

		void RegisterAlias(string name, string alias);

		void RenameSheet(string oldName, string newName);

		void ReplaceSheetRef(string formula, string oldName, string newName);

		void RemoveSheet(string name);

		void ClearSheet(string name);

		bool IsError(object value);

		int CompareText(int mode, string left, string right);

		IEnumerable<CellReference> GetReferences(object formula);

		IEnumerable<NamePair> GetFormulaTokens(object formula);

		Dictionary<StringPairKey, bool> GetFlags();

		ITableReference GetTableReference(int index);

		int GetKindId(string name, FormulaKind kind);

		/// <summary>
		/// Two overloads: this one hands the text back through an out parameter, the next returns
		/// nothing.
		/// </summary>
		void GetCellText(StackPosition position, out string text);

		void GetCellText(StackPosition position);

		bool IsEnabled { get; set; }

		bool IsBusy { get; }

		bool IsCancelled { get; }

		bool IsFrozen { get; }

		bool IsSynced { get; }

		void Flush();

		void Cancel();

		bool IsComplete();

		void SetBlocking(bool blocking);

		void Suspend();

		void Resume();

		void MoveSheet(string oldName, string newName, IWorksheet3 source, IWorksheet3 target);

		/// <summary>
		/// Four options, the last two defaulted to false, so a call with only two option arguments
		/// passes false for option3 and option4.
		/// </summary>
		string FormatRange(string formula, IntPoint origin, bool option1, bool option2, bool option3 = false, bool option4 = false);

		void ClearCache();

		void Shutdown();

		List<ExtendedRef>[] GetSegments();

		/// <summary>
		/// Nested maps: an int key, then a string key, then a set of strings, so each inner key
		/// holds its strings at most once.
		/// </summary>
		Dictionary<int, Dictionary<string, HashSet<string>>> GetDependencyMap();

		void MarkDirty(int[] indexes);

		int CountMatches(object value);

		/// <summary>
		/// names is an IReadOnlyDictionary, so through this parameter the method gets no Add or
		/// Remove on the caller's map.
		/// </summary>
		string SubstituteNames(string formula, IReadOnlyDictionary<string, string> names, bool option1, bool option2);

		void Track(object item);

		/// <summary>
		/// Returns an IDisposable, so a using block calls Dispose on it when the block exits,
		/// including when an exception leaves it.
		/// </summary>
		IDisposable BeginScope(bool option1, bool option2);

		void Invalidate();

		void SetCalcFlags(bool option1, bool option2);
	}

	internal partial interface IFormulaService
	{
		bool IsReferenceValid(int row, int column);

		/// <summary>
		/// Of the three Parse overloads, Parse("A1", 0, 0) binds to the string one with
		/// FormulaKind, since string beats object as a match and the resolver overload has no
		/// default for its resolver; any non-string formula binds here.
		/// </summary>
		RangeReference Parse(object formula, int row, int column, bool option = false);

		RangeReference Parse(string formula, int row, int column, FormulaKind kind = FormulaKind.General);

		RangeReference Parse(string formula, int row, int column, IFormulaResolver resolver, bool option = false);

		List<CellReference> Tokenize(string formula);

		/// <summary>
		/// option1 is a nullable bool, so it has three states (null, true, false) and defaults to
		/// null; every later argument also has a default.
		/// </summary>
		object Evaluate(string formula, int row, int column, bool? option1 = null, bool option2 = false, FormulaKind kind = FormulaKind.General, bool option3 = true, bool option4 = false);

		string ToFormulaText(object formula, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true);

		string ToText(object formula, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false, bool option4 = false);

		/// <summary>
		/// Same shape as the object-formula ToText, but the formula is given as an int index and
		/// there is no option4.
		/// </summary>
		string ToText(int index, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false);

		/// <summary>
		/// Returns an ISelectionState, the type Attach takes; Detach takes no argument.
		/// </summary>
		ISelectionState CreateContext(string formula, int row, int column, bool option1, bool option2 = false);

		void Attach(ISelectionState state);

		void Detach();

		void Register(CellRange5 range);

		/// <summary>
		/// IFormulaContext declares Register again with these two signatures, so a call through an
		/// IFormulaContext reference binds to its copies, which hide these; one public method in a
		/// class can implement both.
		/// </summary>
		void Register(CalcOperand ranges, bool option = true);

		bool IsFormula(object value);

		FormulaKind GetFormulaKind(object value);

		List<string> SplitArguments(string text);

		List<KeyValuePair<string, string>> GetNamedPairs(string text);

		/// <summary>
		/// Takes a mutable Dictionary of values, unlike SubstituteNames on the engine, which takes
		/// a read-only map.
		/// </summary>
		object ResolveValue(object value, Dictionary<string, object> values);

		void SetReferenceArgs(string name, List<string> args);

		void SetTableArgs(string name, string table, Dictionary<string, List<string>> args);

		/// <summary>
		/// Concat and Join share the same (string, string) to string shape, so both can be passed
		/// as the same Func&lt;string, string, string&gt;.
		/// </summary>
		string Concat(string first, string second);

		string Join(string first, string second);

		object Lookup(string name);
	}

	internal partial interface IFormulaContext : IFormulaService
	{
		/// <summary>
		/// Not settable, unlike the string properties that follow.
		/// </summary>
		CalcOperand Range { get; }

		bool HasCircularRef { get; }

		bool IsInArray { get; }

		string Prefix { get; set; }

		string Suffix { get; set; }

		string SheetName { get; set; }

		string Caption { get; set; }

		string Title { get; set; }

		void ApplyPrefix(string text, bool option);

		void ApplyTitle(string text, bool option);

		int ShiftIndex(int index, bool option);

		RangeMap<int> GetIndexes(bool option);

		/// <summary>
		/// The same INameCollection type ICalcEngine.Names returns.
		/// </summary>
		INameCollection Names { get; }

		/// <summary>
		/// found is an out parameter, so it is always assigned when the method returns normally;
		/// option defaults to false and state to null.
		/// </summary>
		CalcValue ResolveCell(int index, int row, int column, CellRange5 range, out bool found, bool option = false, object state = null);

		CellGrid3 ResolveRange(int index, int row, int column, out bool found, bool option = false, object state = null);

		IEnumerable<CellReference> SearchCells(string text, ICalcState state, bool option);

		/// <summary>
		/// The same RangeMap&lt;int&gt; type GetIndexes returns.
		/// </summary>
		RangeMap<int> ColumnIndexes { get; }

		void Mark(CellRange5 range);

		void Mark(CalcOperand ranges);

		void SetAnchor(CellRange5 range, int index);

		void Lock();

		void Unlock();

		/// <summary>
		/// Told apart from the int-returning Compute by the CalcOperand after origin; option5 is a
		/// nullable bool with no default, and result1 and result2 are both out parameters.
		/// </summary>
		RangeMap<int> Compute(string formula, IntPoint origin, CalcOperand ranges, bool option1, bool option2, bool option3, bool option4, bool? option5, out string result1, out string result2);

		int Compute(string formula, IntPoint origin, bool option1, bool option2, bool option3, bool option4, FormulaKind kind = FormulaKind.General);

		int Query(string formula, CellRange5 range, bool option1, bool option2, bool option3, bool option4, out string result);

		int Fetch(string formula, int index, IntPoint origin, bool option, FormulaKind kind = FormulaKind.General);

		bool IsAligned(int row, int column);

		bool IsInside(int row, int column);

		bool HasSpan(int row, int column);

		bool IsBlank(int row, int column);

		bool RangeContains(int row, int column, int rowCount, int columnCount, bool option);

		bool RangeOverlaps(int row, int column, int rowCount, int columnCount, bool option);

		void Register(CellRange5 range);

		void Register(CalcOperand ranges, bool option = true);

		void MarkRange(CalcOperand ranges);

		void Clear();

		void SetEnabled(bool enabled);

		void SetVisible(bool visible);

		void Rebuild();

		void SetHidden(bool hidden);

		void Select(IEnumerable<CellRange5> ranges, bool option);

		object GetItem(int index);

		string FormatCell(StackPosition position, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false);

		string FormatCell(int index, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false, bool option4 = false);

		void Commit();

		string FormatPart(int index, int row, int column, bool option = true);

		/// <summary>
		/// All five out parameters, the sheet name and four ints, have to be assigned before a
		/// normal return, so they carry values even when the call returns false.
		/// </summary>
		bool TryParseRange(int index, int row, int column, out string sheetName, out int firstRow, out int firstColumn, out int lastRow, out int lastColumn);

		SearchContext CreateIterator(bool option);

		bool CanEvaluate(CellRange5 range, int row, int column, IFormulaContext context);

		bool IsDependent(CellRange5 range, int row, int column, IFormulaContext context);

		bool IsDependent(CellRange5 range, CellRange5 other, IFormulaContext context);

		/// <summary>
		/// Two overloads: this one works on a CellRange5 and returns nothing, the next takes any
		/// object and returns an object.
		/// </summary>
		void ApplyText(CellRange5 range, string oldText, string newText);

		object ApplyText(object value, string oldText, string newText);

		/// <summary>
		/// Takes a sheet and returns an IFormulaContext, the same shape as
		/// ICalcEngine.GetFormulaContext.
		/// </summary>
		IFormulaContext ForSheet(IWorksheet3 sheet);

		string Unquote(string text);

		/// <summary>
		/// Takes one of the five BuiltInNameKind values with a sheet name.
		/// </summary>
		string BuildName(BuiltInNameKind kind, string sheetName, bool option1, bool option2);

		IEnumerable<CellReference> FindReferences(string formula);

		List<string> GetRangeAddresses(CellRange5 range);
	}

	internal partial interface INameCollection : IEnumerable<CellFormat5>, IEnumerable
	{
		int Count { get; }

		/// <summary>
		/// ignoreExternalReference defaults to false, so Add(name, formula) passes false.
		/// </summary>
		void Add(string name, string formula, bool ignoreExternalReference = false);

		void Add(CellFormat5 data);

		void RemoveName(string name);

		void RemoveName(CellFormat5 data);

		void Clear();

		/// <summary>
		/// In C# every indexer of a type shares one name, so both indexers here carry the same
		/// IndexerName value.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("fa")]
		CellFormat5 this[int index] { get; }

		[System.Runtime.CompilerServices.IndexerName("fa")]
		CellFormat5 this[string name] { get; }

		bool Contains(string name);

		/// <summary>
		/// data is an out parameter and so is always assigned, whether the name is found or not.
		/// </summary>
		bool TryGetName(string name, out CellFormat5 data);

		void Delete(string name);

		/// <summary>
		/// Takes a HashSet, so each name is passed at most once.
		/// </summary>
		void RemoveNames(HashSet<string> names);

		void MarkHidden(string name);

		void RemoveAt(int index);

		void SetScope(string name, int scope);

		void SetRefersTo(string name, string formula);

		/// <summary>
		/// Two SetRefersTo overloads; this one also takes a CellFormat5.
		/// </summary>
		void SetRefersTo(string name, string formula, CellFormat5 data);

		void SetComment(string name, string comment);

		void SetSheetRange(string name, string sheetName, string range);

		void AddLink(string name, string formula, bool option = false);

		/// <summary>
		/// option2 and option3 default to false; option1 has to be given.
		/// </summary>
		void AddHidden(string name, string formula, bool option1, bool option2 = false, bool option3 = false);

		string GetFormula(string name, bool option1, OutputFormat format = OutputFormat.General, bool option2 = false);

		void Show(string name);

		void Validate(string name);

		void Refresh();

		string Normalize(string name);
	}

	/// <summary>
	/// Pairs a CalcOperand with the values read for it from a given sheet.
	/// </summary>
	internal interface IValueRow
	{
		CalcOperand Range { get; }

		IEnumerable<object> GetValues(IWorksheet3 sheet);
	}

	/// <summary>
	/// Passed to ICalcEngine.GetRangeGrouper; takes the concrete Worksheet3 while
	/// IValueRow.GetValues takes the IWorksheet3 interface.
	/// </summary>
	internal interface ITableSource
	{
		IEnumerable<IValueRow> GetTables(Worksheet3 sheet);
	}

	internal partial interface IRangeGrouper
	{
		/// <summary>
		/// Every IRangeGrouper method returns groups keyed by IWorksheet3, so one call can hand
		/// back groups for several sheets.
		/// </summary>
		IDictionary<IWorksheet3, IList<NodeGroup>> GetRowGroups(Worksheet3 sheet, int row, int column);

		IDictionary<IWorksheet3, IList<NodeGroup>> GetColumnHeaders(Worksheet3 sheet, int row, int column);

		IDictionary<IWorksheet3, IList<NodeGroup>> GetRowHeaders(Worksheet3 sheet, int row, int column);

		IDictionary<IWorksheet3, IList<NodeGroup>> GetCornerCells(Worksheet3 sheet, int row, int column);

		IDictionary<IWorksheet3, IList<NodeGroup>> GetViewportCells(Worksheet3 sheet, int row, int column, int rowCount, int columnCount, bool option);

		IDictionary<IWorksheet3, IList<NodeGroup>> GetDataRegions(Worksheet3 sheet, int row, int column, int rowCount, int columnCount, bool option);

		IDictionary<IWorksheet3, IList<NodeGroup>> GetPageFields(Worksheet3 sheet, CellRange5 range, Worksheet3 target, int row, int column);

		IDictionary<IWorksheet3, IList<NodeGroup>> GetSubtotals(Worksheet3 sheet, CellRange5 range, Worksheet3 target, CellRange5 targetRange);
	}

	internal enum ProtectionLevel
	{
		Free = 0,

		Restricted = 1
	}

	internal enum CellSourceType
	{
		Source = 0,

		Merged = 1
	}

	/// <summary>
	/// Not a flags enum, so its values are plain ordinals: ColumnRow (3) and RowColumn (4) are
	/// their own members, and RowColumn could not be built from Column and Row bits.
	/// </summary>
	internal enum PivotAxis
	{
		None = 0,

		Column = 1,

		Row = 2,

		ColumnRow = 3,

		RowColumn = 4
	}

	/// <summary>
	/// The same four areas as HitTestArea, with the header values swapped: HitTestArea.RowHeader is
	/// 1 and ColumnHeader is 2, so an int cast of HitTestArea.RowHeader gives
	/// PaneRegion2.ColHeader.
	/// </summary>
	internal enum PaneRegion2
	{
		Corner = 0,

		ColHeader = 1,

		RowHeader = 2,

		Viewport = 3
	}

	/// <summary>
	/// Settable properties that join a range with one value each of PivotAxis, ProtectionLevel,
	/// CellSourceType and PaneRegion2.
	/// </summary>
	internal interface IPivotCellInfo
	{
		CellRange5 Range { get; set; }

		PivotAxis Axis { get; set; }

		ProtectionLevel Protection { get; set; }

		CellSourceType Source { get; set; }

		PaneRegion2 Region { get; set; }
	}

	internal interface IPivotSheet : IFilterSheet
	{
		List<IPivotCellInfo> Infos { get; }

		/// <summary>
		/// Returns a CellRange5?, whereas GetRangeAt takes the same row and column and returns a
		/// plain CellRange5.
		/// </summary>
		CellRange5? FindRange(int row, int column);

		List<CellRange5> GetRanges(bool option);

		RangeMap<int> GetIndexes(bool option);

		void AddRange(CellRange5 range);

		void AddInfo(IPivotCellInfo info);

		void RemoveRange(CellRange5 range);

		IEnumerable<CellRange5> GetExpanded(CellRange5 range, bool option);

		IEnumerable<CellRange5> GetExpanded(CalcOperand ranges, bool option);

		bool ContainsAll(IEnumerable<CellRange5> ranges);

		CellRange5 GetRangeAt(int row, int column);

		void ExpandRow(int row, int column);

		void CollapseRow(int row, int column);

		void ShowRow(int row, int column);

		void SetRowLevel(int row, int column);

		bool IsRowExpanded(int row, int column);

		bool IsColumnExpanded(int row, int column);

		bool SetExpanded(CellRange5 range, bool option);

		bool SetCollapsed(CellRange5 range, bool option);

		void ApplyGrouping(int row, int column, int rowCount, int columnCount, bool option);

		void RemoveGrouping(int row, int column, int rowCount, int columnCount, bool option);

		/// <summary>
		/// Three forms of Merge: target given as a range, as a row and column pair, or through
		/// MergeArea; each also takes another IPivotSheet.
		/// </summary>
		bool Merge(CellRange5 source, CellRange5 target, IPivotSheet sheet);

		bool Merge(CellRange5 source, int row, int column, IPivotSheet sheet);

		bool MergeArea(CellRange5 source, int row, int column, IPivotSheet sheet);

		void Copy(CellRange5 source, CellRange5 target, IPivotSheet sheet);

		void Copy(CellRange5 source, int row, int column, IPivotSheet sheet);

		void PasteInto(CellRange5 source, int row, int column, IPivotSheet sheet);

		bool ContainsRanges(IEnumerable<CellRange5> ranges);

		void Clear(IEnumerable<CellRange5> ranges);

		void SelectAll(IEnumerable<CellRange5> ranges);

		CellRange5 Offset(CellRange5 range, bool option);

		void Expand(CellRange5 range);

		void Flush();

		void Refresh();
	}

	/// <summary>
	/// Byte-sized flags use all eight bits, with Error at 128, so no further flag fits. A row and
	/// column that are both relative is Row | Column | RowIsRelative | ColumnIsRelative = 1 + 2 + 4
	/// + 8 = 15.
	/// </summary>
	[Flags]
	internal enum CellReferenceFlags : byte
	{
		Empty = 0,
		Row = 1,
		Column = 2,
		RowIsRelative = 4,
		ColumnIsRelative = 8,
		LastRowIsRelative = 16,
		LastColumnIsRelative = 32,
		Range = 64,
		Error = 128
	}

	/// <summary>
	/// Composites: Element 15 is Number | Text | Logical | Error, SingleReference 96 is
	/// CellReference | RangeReference, Reference 224 adds ReferenceCollection, and Value 255 is
	/// Element | Array | Reference (15 + 16 + 224).
	/// </summary>
	[Flags]
	internal enum ValueTypes
	{
		None = 0,
		Number = 1,
		Text = 2,
		Logical = 4,
		Error = 8,
		Element = 15,
		Array = 16,
		CellReference = 32,
		/// <summary>
		/// The first reference kind under the name FormulaArrayContext compares a result type with:
		/// a type below it is a value (scalar or array), not a reference.
		/// </summary>
		LookUp = 32,
		RangeReference = 64,
		SingleReference = 96,
		ReferenceCollection = 128,
		Reference = 224,
		Value = 255
	}

	/// <summary>
	/// Each member has the same value as its ValueTypes namesake, so an int cast between the two
	/// keeps every bit on the same name; ValueTypes only adds LookUp.
	/// </summary>
	[Flags]
	internal enum ExpectedValueTypes
	{
		None = 0,
		Number = 1,
		Text = 2,
		Logical = 4,
		Error = 8,
		Element = 15,
		Array = 16,
		CellReference = 32,
		RangeReference = 64,
		SingleReference = 96,
		ReferenceCollection = 128,
		Reference = 224,
		Value = 255
	}

	/// <summary>
	/// Text 12 is EmptyText | NonEmptyText, so (t &amp; Text) != 0 holds for either text kind; All
	/// 127 sets every single flag from 1 to 64.
	/// </summary>
	[Flags]
	internal enum CriteriaTypes
	{
		None = 0,

		Empty = 1,

		Number = 2,

		EmptyText = 4,

		NonEmptyText = 8,

		Text = 12,

		Logical = 16,

		Error = 32,

		UserDefined = 64,

		All = 127
	}

	internal interface ITableFieldInfo
	{
		int FirstRow { get; }

		int LastRow { get; }

		object FirstValue { get; }

		object LastValue { get; }

		object TotalValue { get; }

		object CaptionValue { get; }

		object DefaultValue { get; }

		string Name { get; }

		bool IsCalculated { get; }
	}

	/// <summary>
	/// HeadersAndData is 3, DataAndTotals 6, All 7 and AllType 31; Column is 32 and lies outside
	/// AllType, so AllType &amp; Column is 0.
	/// </summary>
	[Flags]
	internal enum TableArea
	{
		None = 0,

		Headers = 1,

		Data = 2,

		Totals = 4,

		HeadersAndData = Headers | Data,

		DataAndTotals = Data | Totals,

		All = Headers | Data | Totals,

		ThisRow = 8,

		At = 16,

		AllType = Headers | Data | Totals | ThisRow | At,

		Column = 32
	}

	internal partial interface ITableReference
	{
		IEnumerable<int> ColumnIndexes { get; }

		IEnumerable<CellReference> CellRefs { get; }

		List<SheetReference> Fields { get; }

		List<string> FieldNames { get; }

		bool HasHeaders { get; }

		bool HasTotals { get; }

		bool HasData { get; }

		bool IsFullColumn { get; }

		/// <summary>
		/// IsFullColumn and IsFullRow are separate bools, so both can be true at once.
		/// </summary>
		bool IsFullRow { get; }

		bool IsRelative { get; }

		(int, int) Size { get; }

		bool IsNamed { get; }

		FormulaKind Kind { get; }

		bool IsEmpty { get; }

		bool IsArray { get; }

		string Address { get; }

		bool IsValidName(string name);

		bool Matches(string tableName, string columnName);

		/// <summary>
		/// Same (source, target) sheet pair as ISelectionState.Extend.
		/// </summary>
		ITableReference Intersect(IWorksheet3 source, IWorksheet3 target);

		bool IsField(string name);

		void ApplyFilters(Dictionary<string, List<CellRange5>> ranges, int row, int column, int rowCount, int columnCount);

		void SetColumnMap(Dictionary<int, int> map);
	}

	internal interface ISelectionState
	{
		ITableReference TableRef { get; }

		IWorksheet3 Sheet { get; set; }

		int StartRow { get; set; }

		int StartColumn { get; set; }

		bool IsActive { get; }

		/// <summary>
		/// Three separate events with the plain EventHandler signature, so handlers get sender and
		/// EventArgs only.
		/// </summary>
		event EventHandler SelectionChanged;

		event EventHandler ValueChanged;

		event EventHandler Recalculated;

		ISelectionState Extend(IWorksheet3 source, IWorksheet3 target);
	}

	/// <summary>
	/// Flags enum: a reference along both axes is Row | Column = 3; IFunctionInvoker.ReferenceAxes
	/// is typed with it.
	/// </summary>
	[Flags]
	internal enum ReferenceAxis
	{
		None = 0,
		Row = 1,
		Column = 2
	}

	internal enum FormulaKind
	{
		General = 0,

		DefinedName = 1,

		ArrayFormula = 2,

		DynamicArray = 3,

		/// <summary>ArrayFormula under the name the table columns give it (a calculated column's array formula).</summary>
		Array = ArrayFormula
	}

	/// <summary>
	/// Read through IFunctionInvoker.ResultMode; 0 to 3, not flags.
	/// </summary>
	internal enum LookupResultMode
	{
		None = 0,

		CalclateAsArrayInArrayFormula = 1,

		LookResultAsSingleValue = 2,

		LookResultAsSingleValueInDynamicArrayFormula = 3
	}

	internal partial interface IFunctionInvoker
	{
		/// <summary>
		/// MinArgs, MaxArgs and GetArgCount are separate members, and GetArgument takes a single
		/// index.
		/// </summary>
		string[] ParameterNames { get; }

		bool IsVolatile2 { get; }

		ExpectedValueTypes ExpectedTypes { get; }

		bool AcceptsBlanks { get; }

		LookupResultMode ResultMode { get; }

		ReferenceAxis ReferenceAxes { get; }

		bool ReturnsArray { get; }

		bool IsThreadSafe { get; }

		string Format(FormatContext context);

		int GetArgCount();

		int MinArgs { get; }

		int MaxArgs { get; }

		bool RequiresRange { get; }

		bool IsElementWise { get; }

		bool IsDeterministic { get; }

		ParameterDescriptor GetArgument(int index);

		/// <summary>
		/// The only evaluation member that also takes an ICalcTracker; the others take state and
		/// context alone.
		/// </summary>
		RangeReference InvokeWith(ICalcState state, IEvaluationContext context, ICalcTracker tracker);

		RangeReference Evaluate2(ICalcState state, IEvaluationContext context);

		IEnumerable<CellReference> EnumerateResults(ICalcState state, IEvaluationContext context);

		CalcValue Compute(ICalcState state, IEvaluationContext context);

		double EvaluateNumber(ICalcState state, IEvaluationContext context);

		string EvaluateText(ICalcState state, IEvaluationContext context);

		bool EvaluateBool(ICalcState state, IEvaluationContext context);

		RangeReference EvaluateRef(ICalcState state, IEvaluationContext context);

		/// <summary>
		/// Takes an array of ExpectedValueTypes and returns a single one.
		/// </summary>
		ExpectedValueTypes CombineTypes(ExpectedValueTypes[] types);

		/// <summary>
		/// Returns a Task&lt;object&gt;, so callers await it or read Result rather than getting the
		/// value at once.
		/// </summary>
		System.Threading.Tasks.Task<object> EvaluateAsync(ICalcState state, IEvaluationContext context);
	}

	internal partial interface IFunctionCallInfo
	{
		FormulaKind Kind { get; }

		IEvaluationOptions Options { get; }
	}

	internal partial interface IEvaluationContext
	{
		bool IsInArray { get; }

		FormulaKind Kind { get; }

		int Depth { get; }

		FormatContext Culture { get; }

		IIndexedValues Scope { get; }

		IFunctionCallInfo CallInfo { get; }

		IEvaluationOptions Settings { get; }

		/// <summary>
		/// Takes a depth and returns an IEvaluationContext, the same type as the one it is called
		/// on.
		/// </summary>
		IEvaluationContext Nest(int depth);

		RangeReference[] GetValues(ICalcState state, int index);

		RangeReference GetValue(ICalcState state, int index);

		IEnumerable<CellReference> GetReferences(ICalcState state, int index);

		CalcValue GetCellInfo(ICalcState state, int index);

		double GetNumber(ICalcState state, int index);

		string GetText(ICalcState state, int index);

		bool GetFlag(ICalcState state, int index);

		/// <summary>
		/// IsOmitted and IsMissing take only an argument index, with no ICalcState.
		/// </summary>
		bool IsOmitted(int index);

		bool IsMissing(int index);
	}

	/// <summary>
	/// A mutable struct with public fields: assigning it copies Row and Column, and changing a
	/// field of the copy leaves the original as it was.
	/// </summary>
	internal struct CellPosition
	{
		public int Row;

		public int Column;
	}

	internal enum OutputFormat
	{
		General = 0,

		File = 1,

		Json = 2,

		/// <summary>Text measured and written for a PDF page.</summary>
		Pdf = 3,

		/// <summary>
		/// The formula as shown to the user: ANCHORARRAY and SINGLE in their short forms and
		/// external sheets under the names the display format gives them.
		/// </summary>
		Invalid = 4
	}

	internal interface IDisplayFormat2
	{
		bool IsLocked { get; }

		/// <summary>
		/// Typed OutputFormat, so it holds one of the five OutputFormat values.
		/// </summary>
		OutputFormat Alignment { get; }

		int Decimals { get; }

		bool IsVisible { get; }

		bool IsBold { get; }

		string FormatWith(int index, string format);
	}

	internal enum BuiltInNameKind
	{
		PrintArea = 0,

		PrintTitleRows = 1,

		PrintTitleColumns = 2,

		PrintTailRows = 3,

		PrintTailColumns = 4
	}

	/// <summary>
	/// GetOrAdd restricts T to reference types, and one overload takes a Func&lt;T&gt; factory for
	/// building the value.
	/// </summary>
	internal interface IRecalcScope
	{
		bool IsTracking { get; set; }

		bool IsLocked(int index);

		bool IsHidden(int index);

		bool AreEqual(object first, object second);

		T GetOrAdd<T>(object key) where T : class;

		T GetOrAdd<T>(object key, Func<T> factory) where T : class;

		void Begin();

		/// <summary>
		/// Like ICalcEngine.BeginScope, returns an IDisposable that a using block disposes on exit.
		/// </summary>
		IDisposable BeginScope();
	}

	internal enum PoolMode
	{
		None = 0,

		PoolAllocatedItems = 1
	}

	internal enum ZOrderMode
	{
		Default = 0,

		/// <summary>
		/// Has the same value as Default, so Default == SequentialZOrder is true, and a switch
		/// cannot list both as cases.
		/// </summary>
		SequentialZOrder = Default,

		RandomAccess = 1,
	}

	internal partial interface IEvaluationOptions
	{
		IIndexedValues Scope { get; }

		IWorkbookModel2 Workbook { get; }

		FormatContext Culture { get; }

		FormulaKind Kind { get; }

		/// <summary>
		/// MaxRows, MaxColumns and Limit are read-only ints.
		/// </summary>
		int MaxRows { get; }

		int MaxColumns { get; }

		int Limit { get; }
	}

	internal interface ICalcTracker
	{
		/// <summary>
		/// Handed to IFunctionInvoker.InvokeWith.
		/// </summary>
		void Track(RangeReference reference);

		void Clear();
	}

	internal partial interface ICalcState
	{
		IWorksheet3 Sheet { get; }

		IEvaluationOptions Options { get; }

		int Row { get; }

		int Column { get; }

		int Depth { get; }

		int Index { get; }

		int Count { get; }

		int CurrentRow { get; set; }

		int CurrentColumn { get; set; }

		CalcError Error { get; set; }

		bool IsArrayContext { get; set; }

		bool IsTopLevel { get; }

		/// <summary>
		/// Push and Pop take no arguments; Level is settable on its own.
		/// </summary>
		void Push();

		/// <summary>
		/// Takes a Dictionary of RangeReference by name, the same type GetVariables returns;
		/// GetVariable and HasVariable look up one name.
		/// </summary>
		void SetVariables(Dictionary<string, RangeReference> variables);

		Dictionary<string, RangeReference> GetVariables();

		int Level { get; set; }

		void Pop();

		RangeReference GetVariable(string name);

		bool HasVariable(string name);

		bool IsEmpty { get; }

		object Result { get; set; }

		bool IsSuspended { get; }
	}

	internal enum OperandKind
	{
		Const = 0,

		Reference = 1,

		Other = 2
	}

	internal enum CompareOperator
	{
		EqualsTo = 0,

		NotEqualsTo = 1,

		GreaterThan = 2,

		GreaterThanOrEqualsTo = 3,

		LessThan = 4,

		LessThanOrEqualsTo = 5,

		/// <summary>
		/// AlwaysTrue and AlwaysFalse come after the six comparisons, so a value above 5 names no
		/// comparison.
		/// </summary>
		AlwaysTrue = 6,

		AlwaysFalse = 7
	}

	internal interface ICultureProvider
	{
		FormatContext Culture { get; }
	}

	/// <summary>
	/// Gets Culture from ICultureProvider.
	/// </summary>
	internal interface IWorkbook2 : ICultureProvider
	{
		/// <summary>The name of the style sheet's font at index (font 0: the workbook's default font).</summary>
		string ru(int index);

		/// <summary>The workbook's person and name scope (DefinedNameScope) and its slicer caches (SlicerCacheStore).</summary>
		object kk { get; }

		object kf { get; }

		bool EnableCalculation { get; set; }

		/// <summary>
		/// Typed ICalcEngine, so the engine members above are reached from an IWorkbook2 through
		/// this property.
		/// </summary>
		ICalcEngine CellMap { get; }

		IWorkbookModel2 Protection { get; }

		object Styles { get; }

		object Charts { get; }

		object Pictures { get; }

		IWorksheetCollection Worksheets { get; }

		object GetProperty2(int id);

		int GetVersion();

		object Events { get; }

		void Reload();

		object Metadata { get; }

		string GetSheetName(int index);

		IDataSourceRegistry Printer { get; }

		void Prepare();

		void Finish();

		int SetSheetValue(int index, object value);

		object Owner { get; }

		object Context { get; set; }

		IEnumerable<Worksheet3> GetWorksheets(bool option);

		/// <summary>The workbook's pivot caches (the sheets' pivot tables read them as Workbook.ke).</summary>
		PivotCacheRegistry ke { get; }

		/// <summary>The workbook's context (events, styles; read as Workbook.kh by the pivot sheet and the hyperlinks).</summary>
		WorkbookContext kh { get; }

		void Restore();

		void Initialize();

		object Tag { get; set; }

		FlagHolder Printing { get; set; }

		/// <summary>
		/// The printing flags (Printing: IsEnabled is the workbook option PixelBasedColumnWidth) under the letter the row
		/// model reads them by when it measures columns for a PDF (kn.b: screen metrics, converted afterwards).
		/// </summary>
		FlagHolder kn => this.Printing;

		/// <summary>
		/// Takes the value first and the name second.
		/// </summary>
		bool TrySetOption(object value, string name);

		List<int> GetSheetIds2();
	}

	internal interface IWorksheetCollection : IEnumerable<Worksheet3>, IEnumerable
	{
		int Count { get; }

		Worksheet3 this[int index] { get; }

		/// <summary>
		/// Two indexers, by int position and by name, both return Worksheet3.
		/// </summary>
		Worksheet3 this[string worksheetName] { get; }

		int IndexOf(Worksheet3 worksheet);

		bool Contains(Worksheet3 worksheet);
	}

	internal enum ExportMode
	{
		Default = 0,

		Graphics = 1,

		Json = 2
	}

	internal enum HitTestArea
	{
		Cell = 0,

		RowHeader = 1,

		ColumnHeader = 2,

		Corner = 3
	}

	/// <summary>
	/// Exposes an IWorkbook2 and an IFormulaService, the types declared above.
	/// </summary>
	internal interface ICalcHost
	{
		IWorkbook2 Workbook { get; }

		object Charts { get; }

		/// <summary>
		/// All three options default to true, while GetCellValue defaults its two to false and
		/// true.
		/// </summary>
		object GetValueOrBlank(int row, int column, bool option1 = true, bool option2 = true, bool option3 = true);

		int ToIndex(object value, bool option = true);

		string GetAddress(int row, int column);

		object GetCellValue(int row, int column, bool option1 = false, bool option2 = true);

		IFormulaService Formulas { get; }

		object Calculate(object formula, int row, int column, bool option1 = false, bool option2 = false);

		IEnumerable<double> GetNumericValues(IEnumerable<CellRange5> ranges);

		IEnumerable<object> GetValues(IEnumerable<CellRange5> ranges, bool option = false);

		object GetDisplayValue(int row, int column);

		object SetNumber(int row, int column, double value);
	}

	internal interface IPayloadHolder
	{
		object Payload { get; }
	}

	internal interface IDataSetProvider
	{
		/// <summary>
		/// Typed System.Data.DataSet.
		/// </summary>
		System.Data.DataSet Data { get; }
	}
}
