using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The engine as the workbook drives it (ICalcEngine, every member). The first commit's member
    /// names are guesses; each member does what its callers' workflow asks of it (SpreadsheetDocument:
    /// IsSaved reads IsCalculating, DeferUpdateDirtyState ShowProgress, EnableCalculation IsEnabled,
    /// Initialize/Restore BeginCalc/EndCalc, a sheet inserted SetFunctionName(index, name), a sheet
    /// removed RegisterFunction(name, index), Calculate/RecalculateDirty (SetReadOnly) SetBlocking(full),
    /// FlushPendingUpdates Suspend, the external links Resume (every name resolved)/GetSegments/
    /// GetDependencyMap/MarkDirty, Validate Flush/Cancel,
    /// WaitForCalculationToFinish Invalidate). The workbook's model (WorksheetCore) makes the engine
    /// through its ICalcEngineProvider (FeatureFactory) on first use of its Names and hands itself
    /// over as Host; each sheet asks the engine for its formula context (GetFormulaContext).
    /// Changed cells are kept per sheet until they are recalculated (ai/at, sheet by sheet through
    /// the sheet's context), while calculation is suspended, paused, deferred or switched off.
    /// </summary>
    internal partial class FeatureBuilder : ICalcEngine
    {
        private GrapeCity.Documents.Excel.CalcScheduler pending;
        private readonly Dictionary<IWorksheet3, CalcOperand> dirtyCells = new Dictionary<IWorksheet3, CalcOperand>();
        private readonly List<ITableReference> formulas = new List<ITableReference>();
        private readonly Dictionary<StringPairKey, int> formulaIndexes = new Dictionary<StringPairKey, int>();
        private readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<object> tracked = new List<object>();
        private readonly Stopwatch watch = new Stopwatch();
        private bool autoCalc = true;
        private bool enabled = true;
        private bool iterative;
        private bool iterateFlag;
        private bool deferred;
        private bool useCache = true;
        private bool allowVolatile;
        private bool fullPass;
        private int updateDepth;
        private bool calcFlagsOff;
        private int maxDepth = 100;
        private double tolerance = 0.001;
        private int calcDepth;
        private int suspendCount;
        private int loadDepth;
        private double elapsed;

        /// <summary>The queue of asynchronous results and its single-thread scheduler, made on first use.</summary>
        private GrapeCity.Documents.Excel.CalcScheduler Pending
        {
            get
            {
                if (this.pending == null)
                {
                    this.pending = new GrapeCity.Documents.Excel.CalcScheduler(this);
                }
                return this.pending;
            }
        }

        public System.Threading.Tasks.TaskScheduler CalcScheduler => this.Pending.Scheduler;

        /// <summary>Changed cells are recalculated as they change (off: they wait for Recalculate).</summary>
        public bool AutoCalc
        {
            get { return this.autoCalc; }
            set
            {
                this.autoCalc = value;
                if (value)
                {
                    this.RecalculatePending();
                }
            }
        }

        /// <summary>The circular mode the last evaluation met, with Iterative when iteration is on.</summary>
        public CalcOptions Options => (this.EvaluationMode & CalcOptions.Circle) | (this.iterative ? CalcOptions.Iterative : CalcOptions.None);

        /// <summary>A recalculation pass is running (the document's IsSaved reads it).</summary>
        public bool IsCalculating => Volatile.Read(ref this.calcDepth) > 0;

        /// <summary>Changed cells wait for recalculation.</summary>
        public bool IsDirty
        {
            get
            {
                lock (this.dirtyCells)
                {
                    return this.dirtyCells.Count > 0;
                }
            }
        }

        public bool IsIterative
        {
            get { return this.iterative; }
            set { this.iterative = value; }
        }

        /// <summary>The last evaluation met a cell still being calculated (a circular reference).</summary>
        public bool HasErrors => (this.EvaluationMode & CalcOptions.Circle) != 0;

        /// <summary>
        /// Dirty state is collected and not recalculated (DeferUpdateDirtyState); clearing it
        /// recalculates what was collected.
        /// </summary>
        public bool ShowProgress
        {
            get { return this.deferred; }
            set
            {
                if (this.deferred != value)
                {
                    this.deferred = value;
                    if (!value)
                    {
                        this.RecalculatePending();
                    }
                }
            }
        }

        /// <summary>How long the last full recalculation took.</summary>
        public double ElapsedSeconds => this.elapsed;

        /// <summary>The engine has its workbook.</summary>
        public bool IsLoaded => this.host != null;

        /// <summary>The engine has its workbook and nothing holds calculation back.</summary>
        public bool IsReady => this.host != null && this.enabled && !this.IsCalculating && this.suspendCount == 0 && this.loadDepth == 0;

        public bool UseCache
        {
            get { return this.useCache; }
            set { this.useCache = value; }
        }

        /// <summary>The workbook's calcPr iterate flag as the file gives it.</summary>
        public bool IsTraced
        {
            get { return this.iterateFlag; }
            set { this.iterateFlag = value; }
        }

        /// <summary>Calculation is held back by open BeginScope scopes.</summary>
        public bool IsPaused => this.suspendCount > 0;

        /// <summary>The iteration count (calcPr iterateCount).</summary>
        public int MaxDepth
        {
            get { return this.maxDepth; }
            set { this.maxDepth = value; }
        }

        /// <summary>The largest change that ends iteration (calcPr iterateDelta).</summary>
        public double Tolerance
        {
            get { return this.tolerance; }
            set { this.tolerance = value; }
        }

        public IWorkbookModel2 Host
        {
            get { return this.host; }
            set { this.host = value; }
        }

        /// <summary>
        /// The workbook's R1C1 reference style (WorksheetCore.IsProtected, Workbook.ReferenceStyle; the
        /// readers set it from calcPr refMode="R1C1", WorkbookWriter writes it back): A1 by default.
        /// </summary>
        public bool AllowVolatile
        {
            get { return this.allowVolatile; }
            set { this.allowVolatile = value; }
        }

        public INameCollection Names => this.ek;

        /// <summary>Calculation is on (the workbook's EnableCalculation); switching it on recalculates what changed meanwhile.</summary>
        public bool IsEnabled
        {
            get { return this.enabled; }
            set
            {
                if (this.enabled != value)
                {
                    this.enabled = value;
                    if (value)
                    {
                        this.RecalculatePending();
                    }
                }
            }
        }

        /// <summary>Operations are running on the engine (MonitorScope).</summary>
        public bool IsBusy => this.ConcurrentCount > 0;

        /// <summary>
        /// A cell met while it is still being calculated is marked circular (SpillManager, when
        /// iteration is off): so while calculation is on.
        /// </summary>
        public bool IsCancelled => this.enabled;

        /// <summary>A full recalculation of the workbook is running (the spill store then takes each result's area as it is).</summary>
        public bool IsFrozen => this.fullPass;

        /// <summary>Nothing waits: no changed cells, no asynchronous results queued.</summary>
        public bool IsSynced => !this.IsDirty && (this.pending == null || !this.pending.IsPending);

        /// <summary>
        /// Starts over: changed cells, queued results, the circular mode and the cached results of
        /// the defined names are dropped.
        /// </summary>
        public void Reset()
        {
            lock (this.dirtyCells)
            {
                this.dirtyCells.Clear();
            }
            if (this.pending != null)
            {
                this.pending.Suspend(true);
                this.pending.Resume();
            }
            this.EvaluationMode = CalcOptions.None;
            this.tracked.Clear();
            this.Names.Refresh();
        }

        /// <summary>A sheet renamed inside a defined name's formula (eu).</summary>
        public void DefineName(CellFormat5 name, string text, string formula) => this.eu(name, text, formula);

        /// <summary>Recalculates every formula of every sheet (Workbook.Calculate).</summary>
        public void Recalculate()
        {
            this.at(true, true);
        }

        /// <summary>
        /// Recalculates the workbook: every sheet's cells when full, else the changed cells only
        /// (CalcScheduler.RecalculateDirty). The time taken is kept (ElapsedSeconds).
        /// </summary>
        public void at(bool full, bool notify)
        {
            if (this.host == null)
            {
                return;
            }
            Dictionary<IWorksheet3, CalcOperand> changed = this.TakeDirty();
            if (full)
            {
                foreach (IWorksheet3 sheet in this.host.cy)
                {
                    changed[sheet] = new CalcOperand(new CellRange5(0, 0, sheet.RowCount, sheet.ColumnCount));
                }
                this.Names.Refresh();
            }
            if (changed.Count == 0)
            {
                return;
            }
            this.watch.Restart();
            Interlocked.Increment(ref this.calcDepth);
            bool outerFull = this.fullPass;
            this.fullPass = full || outerFull;
            try
            {
                this.ai(changed, null, true, notify);
            }
            finally
            {
                this.fullPass = outerFull;
                Interlocked.Decrement(ref this.calcDepth);
                this.watch.Stop();
                this.elapsed = this.watch.Elapsed.TotalSeconds;
            }
        }

        /// <summary>Takes the changed cells out of the engine, sheet by sheet.</summary>
        private Dictionary<IWorksheet3, CalcOperand> TakeDirty()
        {
            lock (this.dirtyCells)
            {
                Dictionary<IWorksheet3, CalcOperand> changed = new Dictionary<IWorksheet3, CalcOperand>(this.dirtyCells);
                this.dirtyCells.Clear();
                return changed;
            }
        }

        /// <summary>Adds cells of a sheet to the changed cells.</summary>
        private void AddDirty(IWorksheet3 sheet, CalcOperand ranges)
        {
            if (sheet == null || ranges == null)
            {
                return;
            }
            lock (this.dirtyCells)
            {
                CalcOperand existing;
                if (this.dirtyCells.TryGetValue(sheet, out existing))
                {
                    existing.n(ranges);
                }
                else
                {
                    this.dirtyCells.Add(sheet, ranges.Clone());
                }
            }
        }

        /// <summary>
        /// Whether the formula registered at index on the sheet reads cells of another sheet or of
        /// another workbook (its references name a sheet other than this one), so that a change
        /// elsewhere must recalculate it.
        /// </summary>
        public bool NeedsRecalc(IWorksheet3 sheet, int index)
        {
            ITableReference formula = this.GetTableReference(index);
            if (formula == null || sheet == null)
            {
                return false;
            }
            foreach (CellReference reference in formula.CellRefs)
            {
                if (reference.BookName != null || reference.SheetIndex > 0)
                {
                    return true;
                }
                if (reference.SheetName != null && !string.Equals(reference.SheetName, sheet.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (reference.LastSheetName != null && !string.Equals(reference.LastSheetName, sheet.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The workbook-level defined name of that name, or null.</summary>
        public CellFormat5 FindName(string name)
        {
            CellFormat5 entry;
            if (name == null || !this.Names.TryGetName(name, out entry))
            {
                return null;
            }
            return entry;
        }

        /// <summary>
        /// The formula cells of every sheet that read the given cells of the sheet, and, when
        /// recursive, the cells that read those, until nothing more is found. Each sheet's formula
        /// cells are its context's Range; the context tells whether one of them reads a range.
        /// </summary>
        public IDictionary<IWorksheet3, CalcOperand> GetDependents(IWorksheet3 sheet, CalcOperand ranges, bool option)
        {
            Dictionary<IWorksheet3, CalcOperand> result = new Dictionary<IWorksheet3, CalcOperand>();
            if (this.host == null || sheet == null || ranges == null)
            {
                return result;
            }
            Queue<KeyValuePair<IWorksheet3, CalcOperand>> work = new Queue<KeyValuePair<IWorksheet3, CalcOperand>>();
            work.Enqueue(new KeyValuePair<IWorksheet3, CalcOperand>(sheet, ranges));
            while (work.Count > 0)
            {
                KeyValuePair<IWorksheet3, CalcOperand> item = work.Dequeue();
                IFormulaContext source = item.Key.dl;
                foreach (IWorksheet3 target in this.host.cy)
                {
                    IFormulaContext context = target.dl;
                    CalcOperand cells = context == null ? null : context.Range;
                    if (cells == null)
                    {
                        continue;
                    }
                    CalcOperand found = new CalcOperand();
                    foreach (CellRange5 cell in cells.GetRanges())
                    {
                        foreach (CellRange5 changed in item.Value.GetRanges())
                        {
                            if (context.IsDependent(cell, changed, source))
                            {
                                found.o(cell);
                                break;
                            }
                        }
                    }
                    CalcOperand known;
                    if (result.TryGetValue(target, out known))
                    {
                        found.Exclude(known);
                    }
                    if (found.Count == 0)
                    {
                        continue;
                    }
                    if (known != null)
                    {
                        known.n(found);
                    }
                    else
                    {
                        result.Add(target, found.Clone());
                    }
                    if (option)
                    {
                        work.Enqueue(new KeyValuePair<IWorksheet3, CalcOperand>(target, found));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The cells the formulas in the given cells of the sheet read, by sheet; with the first
        /// option the cells those read as well (each formula's precedents in turn), with the second
        /// only the references that name a sheet of this workbook.
        /// </summary>
        public IDictionary<IWorksheet3, CalcOperand> GetPrecedents(IWorksheet3 sheet, CalcOperand ranges, bool option1, bool option2)
        {
            Dictionary<IWorksheet3, CalcOperand> result = new Dictionary<IWorksheet3, CalcOperand>();
            if (this.host == null || sheet == null || ranges == null)
            {
                return result;
            }
            Queue<KeyValuePair<IWorksheet3, CellRange5>> work = new Queue<KeyValuePair<IWorksheet3, CellRange5>>();
            foreach (CellRange5 range in ranges.GetRanges())
            {
                work.Enqueue(new KeyValuePair<IWorksheet3, CellRange5>(sheet, range));
            }
            HashSet<(IWorksheet3, int, int)> seen = new HashSet<(IWorksheet3, int, int)>();
            while (work.Count > 0)
            {
                KeyValuePair<IWorksheet3, CellRange5> item = work.Dequeue();
                IWorksheet3 owner = item.Key;
                CellRange5 range = item.Value;
                CellRange5 used = owner.GetUsedRange(range);
                for (int row = used.Row; row < used.Row + used.RowCount; row++)
                {
                    for (int column = used.Column; column < used.Column + used.ColumnCount; column++)
                    {
                        if (!seen.Add((owner, row, column)))
                        {
                            continue;
                        }
                        string text = owner.GetFormulaText(row, column);
                        if (string.IsNullOrEmpty(text))
                        {
                            continue;
                        }
                        foreach (CellReference reference in owner.dl.FindReferences(text))
                        {
                            if (reference.IsInvalid || reference.BookName != null)
                            {
                                continue;
                            }
                            if (option2 && reference.SheetName == null)
                            {
                                continue;
                            }
                            IWorksheet3 target = reference.SheetName == null ? owner : this.host.FindSheet(reference.SheetName, false);
                            if (target == null)
                            {
                                continue;
                            }
                            CellRange5 cells = WorkbookContext3.CellsOf(reference, target);
                            CalcOperand known;
                            if (!result.TryGetValue(target, out known))
                            {
                                known = new CalcOperand();
                                result.Add(target, known);
                            }
                            known.o(cells);
                            if (option1)
                            {
                                work.Enqueue(new KeyValuePair<IWorksheet3, CellRange5>(target, cells));
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The reference a defined name stands for when it is one plain reference into this
        /// workbook (no other book, a sheet named); otherwise an invalid reference.
        /// </summary>
        public CellReference ParseName(CellFormat5 name)
        {
            CellReference result = default(CellReference);
            result.Flags = CellReferenceFlags.Error;
            FormulaArrayContext parsed = name == null ? null : this.ParsedName(name);
            CellReferenceToken token = parsed == null ? null : parsed.RootNode as CellReferenceToken;
            if (token == null)
            {
                return result;
            }
            if (token.n.SheetIndex > 0 || string.IsNullOrEmpty(token.n.SheetName) || token.n.LastSheetName != null)
            {
                return result;
            }
            return token.n;
        }

        /// <summary>A defined name's parsed formula, parsed from its text on first use (normal, then as an array).</summary>
        private FormulaArrayContext ParsedName(CellFormat5 entry)
        {
            FormulaArrayContext parsed = entry.Value as FormulaArrayContext;
            if (parsed == null && entry.Text != null)
            {
                ParseState state = new ParseState(this.host, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext)null, false);
                parsed = this.ParseFormula(entry.Text, state, null);
                if (parsed == null)
                {
                    state.IsArray = true;
                    parsed = this.ParseFormula(entry.Text, state, null);
                }
                entry.Value = parsed;
            }
            return parsed;
        }

        /// <summary>The sheet's formula context, which keeps the sheet's formulas and names for this engine.</summary>
        public IFormulaContext GetFormulaContext(IWorksheet3 sheet)
        {
            return new WorkbookContext3(this, sheet);
        }

        /// <summary>
        /// The index of a text in the workbook's shared strings (the table the cells' text ids
        /// index: WorksheetCore.Calculation, the document's FormulaContext), added when new: a
        /// formula's text result and an external link's cached text are kept by that index, as
        /// shared-string cells are.
        /// </summary>
        public int GetFunctionId(string name)
        {
            if (name == null || this.host == null)
            {
                return -1;
            }
            return this.host.Calculation.i(name, false, false);
        }

        /// <summary>The text at an index of the workbook's shared strings (null outside it).</summary>
        public string GetFunctionName(int id)
        {
            return this.host == null ? null : this.host.Calculation.e(id);
        }

        /// <summary>The object at an index of the workbook's object table (a cell's user-defined value: WorksheetCore.Fonts, da).</summary>
        public object GetConstant(int id)
        {
            return this.host == null ? null : this.host.da.GetValue(id);
        }

        /// <summary>The index of an object in the workbook's object table, added when new with one more use (GetConstant reads it back).</summary>
        public int CountMatches(object value)
        {
            return this.host == null ? -1 : this.host.da.AddValue(value, 1);
        }

        /// <summary>The grouping of a table source's rows and headers (the source's own grouper when it has one).</summary>
        public IRangeGrouper GetRangeGrouper(ITableSource source)
        {
            return source as IRangeGrouper;
        }

        /// <summary>
        /// The value of a formula or name text at a cell, evaluated in the active sheet's context
        /// (null when there is no sheet).
        /// </summary>
        public object EvaluateName(string name, int row = 0, int column = 0)
        {
            IWorksheet3 sheet = this.host == null ? null : this.host.ActiveSheet;
            if (sheet == null || name == null)
            {
                return null;
            }
            string text = name.StartsWith("=", StringComparison.Ordinal) ? name.Substring(1) : name;
            return sheet.dl.Evaluate(text, row, column, null, false, FormulaKind.General, true, false);
        }

        /// <summary>
        /// A reference text parsed as a range (the named sheet's context when a sheet is named,
        /// else the active sheet's); null when it does not parse to one.
        /// </summary>
        public RangeReference GetRangeReference(string reference, string sheetName = null)
        {
            if (this.host == null || reference == null)
            {
                return null;
            }
            IWorksheet3 sheet = sheetName != null ? this.host.FindSheet(sheetName, false) : this.host.ActiveSheet;
            if (sheet == null)
            {
                return null;
            }
            string text = reference.StartsWith("=", StringComparison.Ordinal) ? reference.Substring(1) : reference;
            return sheet.dl.Parse(text, 0, 0, FormulaKind.General);
        }

        /// <summary>Switches automatic recalculation (AutoCalc) on or off.</summary>
        public void SetAutoRecalc(bool enabled = true)
        {
            this.AutoCalc = enabled;
        }

        /// <summary>
        /// A load or restore begins (the document's Initialize): changes made meanwhile are kept and
        /// recalculated when the outermost EndCalc comes.
        /// </summary>
        public void BeginCalc()
        {
            this.loadDepth++;
        }

        /// <summary>The load BeginCalc began ends; the outermost recalculates what changed.</summary>
        public void EndCalc()
        {
            if (this.loadDepth > 0 && --this.loadDepth == 0)
            {
                this.RecalculatePending();
            }
        }

        /// <summary>
        /// A sheet was inserted at index (CreateSheet, AddSheet): the references of the workbook's
        /// and every sheet's defined names that the insertion shifts are remapped.
        /// </summary>
        public void SetFunctionName(int id, string name)
        {
            this.Names.SetScope(name, id);
            this.ForEachSheetNames(names => names.SetScope(name, id));
        }

        /// <summary>
        /// A sheet was removed from index (RemoveSheet): the defined names that read it lose their
        /// cached results, and its pending changes are dropped.
        /// </summary>
        public void RegisterFunction(string name, int id)
        {
            this.Names.RemoveAt(id);
            this.ForEachSheetNames(names => names.RemoveAt(id));
            lock (this.dirtyCells)
            {
                List<IWorksheet3> gone = new List<IWorksheet3>();
                foreach (IWorksheet3 sheet in this.dirtyCells.Keys)
                {
                    if (sheet.Name == name)
                    {
                        gone.Add(sheet);
                    }
                }
                foreach (IWorksheet3 sheet in gone)
                {
                    this.dirtyCells.Remove(sheet);
                }
            }
        }

        /// <summary>Runs an action over the defined names of every sheet of the workbook.</summary>
        private void ForEachSheetNames(Action<INameCollection> action)
        {
            if (this.host == null)
            {
                return;
            }
            foreach (IWorksheet3 sheet in this.host.cy)
            {
                IFormulaContext context = sheet.dl;
                if (context != null && context.Names != null)
                {
                    action(context.Names);
                }
            }
        }

        /// <summary>A function name another name stands for (a localized or legacy name); the alias resolves to the name.</summary>
        public void RegisterAlias(string name, string alias)
        {
            if (alias == null)
            {
                return;
            }
            if (name == null)
            {
                this.aliases.Remove(alias);
            }
            else
            {
                this.aliases[alias] = name;
            }
        }

        /// <summary>The function name an alias stands for, or the name itself.</summary>
        public string ResolveAlias(string name)
        {
            string target;
            return name != null && this.aliases.TryGetValue(name, out target) ? target : name;
        }

        /// <summary>A sheet renamed: every defined name's formula (the workbook's and each sheet's) says the new name.</summary>
        public void RenameSheet(string oldName, string newName)
        {
            this.Names.SetComment(oldName, newName);
            this.ForEachSheetNames(names => names.SetComment(oldName, newName));
        }

        /// <summary>A sheet renamed inside the formula of the workbook-level name of that name.</summary>
        public void ReplaceSheetRef(string formula, string oldName, string newName)
        {
            CellFormat5 entry = this.FindName(formula);
            if (entry != null)
            {
                this.eu(entry, oldName, newName);
            }
        }

        /// <summary>A sheet's name is gone: the defined names that read it lose their cached results.</summary>
        public void RemoveSheet(string name)
        {
            if (name == null)
            {
                return;
            }
            HashSet<string> affected = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (CellFormat5 entry in this.Names)
            {
                if (entry.Text != null && entry.Text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    affected.Add(entry.FontName);
                }
            }
            if (affected.Count > 0)
            {
                this.Names.RemoveNames(affected);
            }
        }

        /// <summary>A sheet's cells were cleared: its pending changes are dropped and the whole sheet's dependents recalculate.</summary>
        public void ClearSheet(string name)
        {
            IWorksheet3 sheet = this.host == null || name == null ? null : this.host.FindSheet(name, false);
            if (sheet == null)
            {
                return;
            }
            lock (this.dirtyCells)
            {
                this.dirtyCells.Remove(sheet);
            }
            this.MarkChanged(sheet, new CalcOperand(new CellRange5(0, 0, sheet.RowCount, sheet.ColumnCount)));
        }

        /// <summary>
        /// Cells of a sheet changed: they and their dependents wait for recalculation, which runs
        /// now when calculation is on, automatic and not held back.
        /// </summary>
        public void MarkChanged(IWorksheet3 sheet, CalcOperand ranges)
        {
            this.AddDirty(sheet, ranges);
            IDictionary<IWorksheet3, CalcOperand> dependents = this.GetDependents(sheet, ranges, true);
            foreach (KeyValuePair<IWorksheet3, CalcOperand> item in dependents)
            {
                this.AddDirty(item.Key, item.Value);
            }
            this.RecalculatePending();
        }

        /// <summary>A value is an error: a CalcError, or a result that holds one.</summary>
        public bool IsError(object value)
        {
            if (value is CalcError)
            {
                return true;
            }
            return value is CalcValue calc && calc.Kind == CellValueType2.Error;
        }

        /// <summary>
        /// Compares two texts as the formulas do: mode 0 ignoring case (culture-aware, the
        /// comparison operators), 1 with case (EXACT), 2 ordinal.
        /// </summary>
        public int CompareText(int mode, string left, string right)
        {
            switch (mode)
            {
                case 1:
                    return string.Compare(left, right, StringComparison.CurrentCulture);
                case 2:
                    return string.CompareOrdinal(left, right);
                default:
                    return string.Compare(left, right, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>The cell references of a formula (a registered formula, a parsed formula or its text).</summary>
        public IEnumerable<CellReference> GetReferences(object formula)
        {
            ITableReference registered = formula as ITableReference;
            if (registered != null)
            {
                return registered.CellRefs;
            }
            FormulaArrayContext parsed = formula as FormulaArrayContext;
            if (parsed == null && formula is string text)
            {
                ParseState state = new ParseState(this.host, 0, 0, FormulaKind.General, false, false, false, false, (FormatContext)null, false);
                parsed = this.ParseFormula(text.StartsWith("=", StringComparison.Ordinal) ? text.Substring(1) : text, state, null);
            }
            List<CellReference> result = new List<CellReference>();
            if (parsed != null)
            {
                foreach (CellReferenceToken token in parsed.GetNodes<CellReferenceToken>())
                {
                    result.Add(token.n);
                }
            }
            return result;
        }

        /// <summary>The names a formula calls, each with the sheet that qualifies it (First the sheet, Second the name).</summary>
        public IEnumerable<NamePair> GetFormulaTokens(object formula)
        {
            FormulaArrayContext parsed = formula as FormulaArrayContext;
            if (parsed == null && formula is string text)
            {
                ParseState state = new ParseState(this.host, 0, 0, FormulaKind.General, false, false, false, false, (FormatContext)null, false);
                parsed = this.ParseFormula(text.StartsWith("=", StringComparison.Ordinal) ? text.Substring(1) : text, state, null);
            }
            List<NamePair> result = new List<NamePair>();
            if (parsed != null)
            {
                foreach (NameToken token in parsed.GetNodes<NameToken>())
                {
                    result.Add(new NamePair { First = token.SheetName, Second = token.Name });
                }
            }
            return result;
        }

        /// <summary>
        /// The defined names the formulas call, by sheet and name (the writer keeps the names found
        /// true and filters the workbook's names by this map).
        /// </summary>
        public Dictionary<StringPairKey, bool> GetFlags()
        {
            Dictionary<StringPairKey, bool> result = new Dictionary<StringPairKey, bool>();
            lock (this.formulas)
            {
                foreach (ITableReference formula in this.formulas)
                {
                    if (formula == null || string.IsNullOrEmpty(formula.Address))
                    {
                        continue;
                    }
                    foreach (NamePair pair in this.GetFormulaTokens(formula.Address))
                    {
                        result[new StringPairKey(pair.First, pair.Second)] = true;
                    }
                }
            }
            return result;
        }

        /// <summary>The formula registered at an index (GetKindId), or null.</summary>
        public ITableReference GetTableReference(int index)
        {
            lock (this.formulas)
            {
                return index >= 0 && index < this.formulas.Count ? this.formulas[index] : null;
            }
        }

        /// <summary>
        /// The index of the formula of that text and kind, registered with the engine when new: the
        /// active sheet's context parses it (a conditional format's or validation's formula).
        /// </summary>
        public int GetKindId(string name, FormulaKind kind)
        {
            if (name == null)
            {
                return -1;
            }
            StringPairKey key = new StringPairKey(name, kind.ToString());
            lock (this.formulas)
            {
                int index;
                if (this.formulaIndexes.TryGetValue(key, out index))
                {
                    return index;
                }
            }
            IWorksheet3 sheet = this.host == null ? null : this.host.ActiveSheet;
            ITableReference formula = sheet == null ? null : sheet.dl.Evaluate(name.StartsWith("=", StringComparison.Ordinal) ? name.Substring(1) : name, 0, 0, null, false, kind, true, false) as ITableReference;
            lock (this.formulas)
            {
                int index;
                if (!this.formulaIndexes.TryGetValue(key, out index))
                {
                    index = this.formulas.Count;
                    this.formulas.Add(formula);
                    this.formulaIndexes.Add(key, index);
                }
                return index;
            }
        }

        /// <summary>Calculates the formula cell at the position (its sheet's context writes the cell's text form).</summary>
        public void GetCellText(StackPosition position, out string text)
        {
            text = null;
            if (position.Source == null)
            {
                return;
            }
            this.BeginEvaluation();
            try
            {
                this.CalculateCell(position);
                text = position.Source.dl.FormatCell(position, null, OutputFormat.General, true, false);
            }
            finally
            {
                this.EndEvaluation();
            }
        }

        /// <summary>
        /// A dirty cell of a plain formula, read while other cells calculate (CellValueStore.GetFormulaCell),
        /// is calculated now, as the scheduler calculates a queued cell: its formula's value at the cell
        /// is written to its slot. An array formula's cells wait for their range's pass.
        /// </summary>
        private void CalculateCell(StackPosition position)
        {
            IWorksheet3 sheet = position.Source;
            CellValue3 value = sheet.GetStyle(position.Column, position.Offset);
            if (!this.enabled || value.State != CalcState.Dirty || sheet.dl.HasSpan(position.Line, position.Column))
            {
                return;
            }
            value.State = CalcState.Calculating;
            sheet.SetStyle(position.Column, position.Offset, value);
            bool pending;
            CalcValue result = sheet.dl.ResolveCell(value.ReferenceId, position.Line, position.Column, new CellRange5(position.Line, position.Column, 1, 1), out pending);
            value = sheet.GetStyle(position.Column, position.Offset);
            // A cell read again while calculating was marked circular by that read, and keeps its value.
            if (value.State == CalcState.Calculating)
            {
                result.WriteValueWith(ref value, sheet.Workbook.cx, sheet.Workbook.da);
                value.State = CalcState.Valid;
                sheet.SetStyle(position.Column, position.Offset, value);
            }
        }

        /// <summary>Calculates the formula cell at the position.</summary>
        public void GetCellText(StackPosition position)
        {
            string text;
            this.GetCellText(position, out text);
        }

        /// <summary>The changed cells are recalculated now unless calculation is off, manual, suspended, deferred, held by an update (Flush/Cancel) or a load is running.</summary>
        private void RecalculatePending()
        {
            if (!this.enabled || !this.autoCalc || this.deferred || this.calcFlagsOff || this.suspendCount > 0 || this.loadDepth > 0 || this.updateDepth > 0)
            {
                return;
            }
            // Changes made while a pass runs (its results written back) wait for the running pass'
            // caller, which goes round again while cells are left changed, at most MaxDepth times
            // (a circular chain stops there).
            if (this.IsCalculating)
            {
                return;
            }
            int passes = 0;
            while (this.IsDirty && passes++ < Math.Max(1, this.maxDepth))
            {
                this.at(false, true);
            }
        }

        /// <summary>
        /// An update of the workbook begins (the document's Validate: the shapes check their
        /// formulas): changed cells wait until the matching Cancel. Updates nest.
        /// </summary>
        public void Flush()
        {
            this.updateDepth++;
        }

        /// <summary>The update Flush began ends; the outermost one recalculates what changed meanwhile.</summary>
        public void Cancel()
        {
            if (this.updateDepth > 0 && --this.updateDepth == 0)
            {
                this.RecalculatePending();
            }
        }

        /// <summary>
        /// Whether the calculation has not settled: a circular reference was met (iterative cells)
        /// or changed cells wait. Workbook.Save recalculates the whole workbook first when it has
        /// not and iterative calculation is on (the first commit's name reads the other way).
        /// </summary>
        public bool IsComplete()
        {
            return this.HasErrors || this.IsDirty;
        }

        /// <summary>
        /// The workbook recalculates (the document's SetReadOnly): every formula with true
        /// (Workbook.Calculate, and Save with iteration), the changed cells with false
        /// (Workbook.RecalculateDirty); an explicit request runs with manual calculation too.
        /// </summary>
        public void SetBlocking(bool blocking)
        {
            if (!this.enabled)
            {
                return;
            }
            this.at(blocking, true);
        }

        /// <summary>
        /// The pending updates are flushed (the document's FlushPendingUpdates): what changed is
        /// recalculated now, even inside open scopes, when calculation is on.
        /// </summary>
        public void Suspend()
        {
            if (this.enabled && this.IsDirty)
            {
                this.at(false, true);
            }
        }

        /// <summary>
        /// Every defined name is resolved (parsed from its text, the workbook's and each sheet's),
        /// as the loader does before it collects the names' external references (GetSegments,
        /// GetDependencyMap). A name whose text does not parse stays unparsed.
        /// </summary>
        public void Resume()
        {
            foreach (CellFormat5 entry in this.Names)
            {
                this.ParsedName(entry);
            }
            this.ForEachSheetNames(names =>
            {
                foreach (CellFormat5 entry in names)
                {
                    this.ParsedName(entry);
                }
            });
        }

        /// <summary>A scope holds calculation back (scopes nest); queued results wait too.</summary>
        private void EnterSuspend()
        {
            this.suspendCount++;
            this.Pending.Suspend(false);
        }

        /// <summary>The scope EnterSuspend opened ends; the outermost one recalculates what changed.</summary>
        private void ExitSuspend()
        {
            if (this.suspendCount == 0)
            {
                return;
            }
            this.suspendCount--;
            this.Pending.Resume();
            if (this.suspendCount == 0)
            {
                this.RecalculatePending();
            }
        }

        /// <summary>
        /// A sheet moved or copied to another name or book: the defined names of the source sheet
        /// are renamed to the target sheet's name in the target's names.
        /// </summary>
        public void MoveSheet(string oldName, string newName, IWorksheet3 source, IWorksheet3 target)
        {
            IFormulaContext context = target != null ? target.dl : null;
            if (context != null && context.Names != null)
            {
                foreach (CellFormat5 entry in context.Names)
                {
                    this.eu(entry, oldName, newName);
                }
            }
            if (source != null && target != null && source.Workbook == target.Workbook)
            {
                this.RenameSheet(oldName, newName);
            }
        }

        /// <summary>
        /// A formula written at another cell: its relative references follow the move from its
        /// origin (option1 R1C1, option2 as an array, option3 the file form, option4 local names).
        /// </summary>
        public string FormatRange(string formula, IntPoint origin, bool option1, bool option2, bool option3 = false, bool option4 = false)
        {
            if (formula == null)
            {
                return null;
            }
            ParseState state = new ParseState(this.host, 0, 0, FormulaKind.General, option1, option2, false, false, (FormatContext)null, false);
            FormulaArrayContext parsed = this.ParseFormula(formula.StartsWith("=", StringComparison.Ordinal) ? formula.Substring(1) : formula, state, null);
            if (parsed == null)
            {
                return formula;
            }
            return this.WriteFormula(parsed, new ParsedFormula(this.host, origin.Y, origin.X, option1, option3 ? OutputFormat.File : OutputFormat.General, (string)null, option2, option4, false, (FormatContext)null, false));
        }

        /// <summary>The cached results of the defined names and the registered formulas are dropped (FlushCache).</summary>
        public void ClearCache()
        {
            this.Names.Refresh();
            this.ForEachSheetNames(names => names.Refresh());
        }

        /// <summary>The engine stops: queued results are dropped and nothing waits any more.</summary>
        public void Shutdown()
        {
            if (this.pending != null)
            {
                this.pending.Suspend(true);
                this.pending.Resume();
            }
            lock (this.dirtyCells)
            {
                this.dirtyCells.Clear();
            }
            this.tracked.Clear();
        }

        /// <summary>
        /// The workbook's names that refer to other workbooks, by book (slot k-1 for book k), each
        /// with its name and its reference, as the external links keep them.
        /// </summary>
        public List<ExtendedRef>[] GetSegments()
        {
            Dictionary<int, List<ExtendedRef>> byBook = new Dictionary<int, List<ExtendedRef>>();
            int books = 0;
            foreach (KeyValuePair<CellFormat5, CellReference> item in this.ExternalNameReferences())
            {
                List<ExtendedRef> list;
                if (!byBook.TryGetValue(item.Value.SheetIndex, out list))
                {
                    list = new List<ExtendedRef>();
                    byBook.Add(item.Value.SheetIndex, list);
                }
                list.Add(new ExtendedRef { name = item.Key.FontName, address = item.Key.Text });
                books = Math.Max(books, item.Value.SheetIndex);
            }
            List<ExtendedRef>[] result = new List<ExtendedRef>[books];
            foreach (KeyValuePair<int, List<ExtendedRef>> item in byBook)
            {
                result[item.Key - 1] = item.Value;
            }
            return result;
        }

        /// <summary>The workbook's defined names with each of their references into another workbook (SheetIndex, the book, 1 or more).</summary>
        private IEnumerable<KeyValuePair<CellFormat5, CellReference>> ExternalNameReferences()
        {
            foreach (CellFormat5 entry in this.Names)
            {
                FormulaArrayContext parsed = this.ParsedName(entry);
                if (parsed == null)
                {
                    continue;
                }
                foreach (CellReferenceToken token in parsed.GetNodes<CellReferenceToken>())
                {
                    if (token.n.SheetIndex > 0)
                    {
                        yield return new KeyValuePair<CellFormat5, CellReference>(entry, token.n);
                    }
                }
            }
        }

        /// <summary>
        /// The sheets and names of other workbooks the defined names read, by book (1-based): book
        /// index, then sheet name, then the names read from it.
        /// </summary>
        public Dictionary<int, Dictionary<string, HashSet<string>>> GetDependencyMap()
        {
            Dictionary<int, Dictionary<string, HashSet<string>>> result = new Dictionary<int, Dictionary<string, HashSet<string>>>();
            foreach (KeyValuePair<CellFormat5, CellReference> item in this.ExternalNameReferences())
            {
                Dictionary<string, HashSet<string>> sheets;
                if (!result.TryGetValue(item.Value.SheetIndex, out sheets))
                {
                    sheets = new Dictionary<string, HashSet<string>>();
                    result.Add(item.Value.SheetIndex, sheets);
                }
                string sheetName = item.Value.SheetName ?? string.Empty;
                HashSet<string> names;
                if (!sheets.TryGetValue(sheetName, out names))
                {
                    names = new HashSet<string>();
                    sheets.Add(sheetName, names);
                }
                names.Add(item.Key.FontName);
            }
            return result;
        }

        /// <summary>
        /// The external books were renumbered (map[old - 1] is the new index, 0 or less: gone): the
        /// references of the defined names follow, and every formula recalculates.
        /// </summary>
        public void MarkDirty(int[] indexes)
        {
            if (indexes == null)
            {
                return;
            }
            foreach (CellFormat5 entry in this.Names)
            {
                FormulaArrayContext parsed = this.ParsedName(entry);
                if (parsed == null)
                {
                    continue;
                }
                bool changed = false;
                foreach (CellReferenceToken token in parsed.GetNodes<CellReferenceToken>())
                {
                    int book = token.n.SheetIndex;
                    if (book > 0 && book <= indexes.Length && indexes[book - 1] != book)
                    {
                        token.n.SheetIndex = indexes[book - 1] > 0 ? indexes[book - 1] : 0;
                        if (indexes[book - 1] <= 0)
                        {
                            token.n.Flags |= CellReferenceFlags.Error;
                        }
                        changed = true;
                    }
                }
                if (changed)
                {
                    entry.NotifyChanged();
                    entry.Text = this.WriteFormula(parsed, new ParsedFormula(this.host, 0, 0, false, OutputFormat.File, (string)null, false, false, false, (FormatContext)null, false));
                }
            }
            this.ClearCache();
            this.RecalculatePending();
        }

        /// <summary>
        /// Replaces names in a formula's text (a name in the dictionary becomes its value), found by
        /// parsing, so that texts and longer names are left alone; the edits run from the end so
        /// that offsets stay right. The text comes back as it was when nothing matched.
        /// </summary>
        public string SubstituteNames(string formula, IReadOnlyDictionary<string, string> names, bool option1, bool option2)
        {
            if (formula == null || names == null || names.Count == 0)
            {
                return formula;
            }
            bool any = false;
            foreach (string key in names.Keys)
            {
                if (formula.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    any = true;
                    break;
                }
            }
            if (!any)
            {
                return formula;
            }
            bool hasEquals = formula.StartsWith("=", StringComparison.Ordinal);
            string body = hasEquals ? formula.Substring(1) : formula;
            ParseState state = new ParseState(this.host, 0, 0, option2 ? FormulaKind.DefinedName : FormulaKind.General, option1, false, false, false, (FormatContext)null, false);
            FormulaArrayContext parsed = this.ParseFormula(body, state, null);
            if (parsed == null)
            {
                return formula;
            }
            List<NameToken> found = new List<NameToken>();
            foreach (NameToken token in parsed.GetNodes<NameToken>())
            {
                if (token.SheetName == null && names.ContainsKey(token.Name))
                {
                    found.Add(token);
                }
            }
            if (found.Count == 0)
            {
                return formula;
            }
            found.Sort((a, b) => b.StartPosition.CompareTo(a.StartPosition));
            StringBuilder builder = new StringBuilder(formula);
            int offset = hasEquals ? 1 : 0;
            foreach (NameToken token in found)
            {
                builder.Remove(token.StartPosition + offset, token.EndPosition - token.StartPosition);
                builder.Insert(token.StartPosition + offset, names[token.Name]);
            }
            return builder.ToString();
        }

        /// <summary>A template is copying its shapes to the output sheets.</summary>
        public bool IsCopyingShapes { get; set; }

        /// <summary>A template processor is putting shapes back after a run.</summary>
        public bool IsRestoringShapes { get; set; }

        /// <summary>A cell was read while circular or iterative (SpillManager): the evaluation met a circular reference.</summary>
        public void iy()
        {
            this.EvaluationMode |= CalcOptions.Circle;
        }

        /// <summary>An asynchronous calculation to follow (a function's pending result): it is queued on the scheduler.</summary>
        public void Track(object item)
        {
            IChartHost calculation = item as IChartHost;
            if (calculation != null)
            {
                    this.Pending.Add(calculation);
            }
            else if (item != null)
            {
                this.tracked.Add(item);
            }
        }

        /// <summary>
        /// A using-scope over a batch of changes: calculation is suspended while it is open
        /// (option1), and with option2 the operation is counted as exclusive (MonitorScope); the
        /// changes recalculate when it closes.
        /// </summary>
        public IDisposable BeginScope(bool option1, bool option2)
        {
            return new EngineScope(this, option1, option2);
        }

        /// <summary>Waits until the queued asynchronous results are in and the changed cells recalculated (WaitForCalculationToFinish).</summary>
        public void Invalidate()
        {
            if (this.pending != null)
            {
                this.pending.WaitForIdle();
            }
            this.RecalculatePending();
        }

        /// <summary>
        /// Calculation switched off while the workbook changes its structure (option1 false: adding
        /// a sheet) and on again (true), when with option2 everything recalculates, else what changed.
        /// </summary>
        public void SetCalcFlags(bool option1, bool option2)
        {
            this.calcFlagsOff = !option1;
            if (option1)
            {
                if (option2)
                {
                    this.Recalculate();
                }
                else
                {
                    this.RecalculatePending();
                }
            }
        }

        /// <summary>The scope BeginScope opens.</summary>
        private sealed class EngineScope : IDisposable
        {
            private FeatureBuilder engine;
            private readonly bool suspend;

            public EngineScope(FeatureBuilder engine, bool suspend, bool exclusive)
            {
                this.engine = engine;
                this.suspend = suspend;
                engine.EnterConcurrent(exclusive);
                if (suspend)
                {
                    engine.EnterSuspend();
                }
            }

            public void Dispose()
            {
                FeatureBuilder owner = this.engine;
                if (owner == null)
                {
                    return;
                }
                this.engine = null;
                if (this.suspend)
                {
                    owner.ExitSuspend();
                }
                owner.ExitConcurrent();
            }
        }
    }
}
