using System.Collections.Generic;
using System.Threading;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's calculation engine, which FeatureFactory makes for each workbook (its CellMap;
    /// a sheet's FormulaEngine). This part holds what the engine's own callers use of it by its
    /// class: the workbook it calculates (ei), the workbook-level defined names (ek, owned by this
    /// engine), the formula parser and writer the names go through (ParseFormula, WriteFormula) and a sheet renamed inside a name's formula (eu, RenameSheetReference), the locks and the
    /// count of operations running at once (SchedulerLock, ControllerLocker, EnterConcurrent/ExitConcurrent,
    /// MonitorScope), the nesting of cell evaluations and the mode a circular reference leaves
    /// (BeginEvaluation, EndEvaluation, EvaluationMode; Formula2.Calculate), and the recalculation of changed cells sheet by sheet (ai;
    /// CalcScheduler). ICalcEngine itself is implemented in FeatureBuilder.Engine.cs, written from the
    /// workflows that call it (its first-commit member names are guesses the callers contradict),
    /// with the sheet's formula context (WorkbookContext3, IFormulaContext) that ai hands each
    /// sheet's changed ranges to.
    /// </summary>
    internal partial class FeatureBuilder
    {
        private IWorkbookModel2 host;
        private INameCollection names;
        private int concurrentCount;
        private int exclusiveCount;
        private int evaluationDepth;
        private readonly ThreadLocal<Stack<bool>> openScopes = new ThreadLocal<Stack<bool>>();

        /// <summary>The lock a scheduler pass over the pending calculations holds (CalcScheduler).</summary>
        public readonly object SchedulerLock = new object();

        /// <summary>The lock of the operations that must not run beside one another (MonitorScope, isNotReentrant).</summary>
        public readonly object ControllerLocker = new object();

        /// <summary>
        /// The mode the current cell's evaluation ended in: None, or Circle/Iterative once it met a
        /// cell that was still being calculated (Formula2.ApplyCalcState marks the cell by it).
        /// </summary>
        public CalcOptions EvaluationMode;

        private TemplateRunState templateState;

        /// <summary>
        /// The template data and evaluation state of this workbook (TemplateContext.DataSource),
        /// made on first use; the template export resets it (k, s) before a run.
        /// </summary>
        public TemplateRunState ap
        {
            get
            {
                if (this.templateState == null)
                {
                    this.templateState = new TemplateRunState();
                }
                return this.templateState;
            }
        }

        /// <summary>The workbook the engine calculates (ParseState's workbook, the sheets by ei.cy).</summary>
        public IWorkbookModel2 ei
        {
            get { return this.host; }
            set { this.host = value; }
        }

        /// <summary>The workbook-level defined names; the collection's owner is this engine.</summary>
        public INameCollection ek
        {
            get
            {
                if (this.names == null)
                {
                    this.names = new DefinedNameCollection2(this);
                }
                return this.names;
            }
        }

        /// <summary>Operations running at once (MonitorScope's scopes not yet disposed).</summary>
        public int ConcurrentCount => Volatile.Read(ref this.concurrentCount);

        /// <summary>Whether an exclusive operation is running.</summary>
        public bool IsExclusive => Volatile.Read(ref this.exclusiveCount) > 0;

        /// <summary>Registers an operation; exclusive ones are counted apart as well.</summary>
        public void EnterConcurrent(bool exclusive)
        {
            Interlocked.Increment(ref this.concurrentCount);
            if (exclusive)
            {
                Interlocked.Increment(ref this.exclusiveCount);
            }
            this.OpenScopes.Push(exclusive);
        }

        /// <summary>
        /// Ends the innermost operation this thread registered (a MonitorScope is disposed on the
        /// thread that made it, inner scopes first).
        /// </summary>
        public void ExitConcurrent()
        {
            Stack<bool> scopes = this.OpenScopes;
            if (scopes.Count == 0)
            {
                return;
            }
            if (scopes.Pop())
            {
                Interlocked.Decrement(ref this.exclusiveCount);
            }
            Interlocked.Decrement(ref this.concurrentCount);
        }

        /// <summary>The operations the current thread has open, innermost on top (true: exclusive).</summary>
        private Stack<bool> OpenScopes
        {
            get
            {
                Stack<bool> scopes = this.openScopes.Value;
                if (scopes == null)
                {
                    scopes = new Stack<bool>();
                    this.openScopes.Value = scopes;
                }
                return scopes;
            }
        }

        /// <summary>A cell's evaluation begins; the outermost one starts with no circular mode.</summary>
        public void BeginEvaluation()
        {
            if (this.evaluationDepth++ == 0)
            {
                this.EvaluationMode = CalcOptions.None;
            }
        }

        /// <summary>The cell's evaluation that BeginEvaluation began ends.</summary>
        public void EndEvaluation()
        {
            if (this.evaluationDepth > 0)
            {
                this.evaluationDepth--;
            }
        }

        /// <summary>
        /// Parses formula text (a defined name's, a cell's) as the state says (A1 or R1C1, array,
        /// kind), binds its function and operator nodes to the registry's functions and gives its
        /// nodes their array modes for the formula's kind. The reader is the sheet scope the text
        /// belongs to (a sheet's formula context, null for workbook names); names are resolved when
        /// the formula is calculated, not here. Null when the text does not tokenize.
        /// </summary>
        public FormulaArrayContext ParseFormula(string text, ParseState state, IPackageReader reader)
        {
            if (text == null)
            {
                return null;
            }
            FormulaArrayContext parsed = new FormulaParser().Parse(text, state);
            if (parsed != null)
            {
                BindFunctions(parsed.RootNode, true);
                parsed.ApplyArrayKind(state.ArrayType);
            }
            return parsed;
        }

        /// <summary>
        /// Gives each function node its function (FunctionToken.Attributes) and the function's
        /// result mode and reference axes; a node left unbound is a name, resolved when the formula
        /// is calculated (a LAMBDA bound to a defined name, an unknown name: #NAME?). An operator
        /// binds the registry's operator function of its name (the registry keeps those apart from
        /// the functions a formula names: LocalFunctionsByName); under an addition or subtraction at the root
        /// (plusContext) Add binds ADDPLUS and Sub SUBPLUS, elsewhere Add binds ADD1, and an Add
        /// whose left operand is missing ADD2. Among a name's functions the first whose argument
        /// count fits is taken (the registry keeps them most arguments first).
        /// </summary>
        private static void BindFunctions(FormulaToken node, bool plusContext)
        {
            if (node == null)
            {
                return;
            }
            bool keepContext = false;
            FunctionToken call = node as FunctionToken;
            if (call != null && call.Attributes == null)
            {
                string key;
                if (call.Op == OperatorCode.Add)
                {
                    key = call.Arguments.Count == 2 && call.Arguments[0] == null ? "ADD2" : plusContext ? "ADDPLUS" : "ADD1";
                }
                else if (call.Op == OperatorCode.Sub && plusContext)
                {
                    key = "SUBPLUS";
                }
                else if (call.Op != OperatorCode.None)
                {
                    key = OperatorHelper.GetName(call.Op);
                }
                else
                {
                    key = call.FunctionName;
                }
                keepContext = plusContext && (call.Op == OperatorCode.Add || call.Op == OperatorCode.Sub);
                IList<IFunctionInvoker> candidates;
                var registry = call.Op != OperatorCode.None ? Functions.FunctionRegistry.LocalFunctionsByName : Functions.FunctionRegistry.FunctionsByName;
                if (key != null && registry.TryGetValue(key.ToUpperInvariant(), out candidates))
                {
                    IFunctionInvoker function = null;
                    int count = call.Arguments.Count;
                    foreach (IFunctionInvoker candidate in candidates)
                    {
                        if (candidates.Count == 1 || (count >= candidate.MinArgs && count <= candidate.MaxArgs))
                        {
                            function = candidate;
                            break;
                        }
                    }
                    if (function != null)
                    {
                        call.Attributes = function;
                        call.Signature = function.ResultMode;
                        call.Context = function.ReferenceAxes;
                    }
                }
            }
            for (int i = 0; i < node.Arguments.Count; i++)
            {
                if (call != null && node.Arguments[i] == null)
                {
                    // An argument left out (F(1,,2), a unary operator's left operand) is a missing one.
                    node.Arguments[i] = new EmptyToken { IsMissing = true };
                }
                BindFunctions(node.Arguments[i], keepContext);
            }
        }

        /// <summary>Writes a parsed formula back as text, its relative references taken from the formula's cell.</summary>
        public string WriteFormula(FormulaArrayContext context, ParsedFormula formula)
        {
            return FormulaParser.ToFormulaString(context, formula);
        }

        /// <summary>
        /// Renames a sheet inside a defined name's formula (DefinedNameCollection2.SetRefersTo; the
        /// engine's RenameSheetReference, which Worksheet2.Cloning.cs calls when a sheet's names are copied
        /// to a sheet of another name): every reference into this workbook whose sheet, or whose last
        /// sheet of a 3-D range, is oldSheetName, and every name qualified by that sheet, is given
        /// newSheetName; the formula text is written again when something changed, as
        /// DefinedNameCollection2 does for tables. A formula that does not parse is left as it is.
        /// </summary>
        public void eu(CellFormat5 entry, string oldSheetName, string newSheetName)
        {
            FormulaArrayContext parsed = entry.Value as FormulaArrayContext;
            if (parsed == null)
            {
                ParseState state = new ParseState(this.host, 0, 0, FormulaKind.DefinedName, false, false, false, false, (FormatContext)null, false);
                parsed = this.ParseFormula(entry.Text, state, null);
                if (parsed == null)
                {
                    state.IsArray = true;
                    parsed = this.ParseFormula(entry.Text, state, null);
                }
                if (parsed == null)
                {
                    return;
                }
                entry.Value = parsed;
            }
            bool changed = WorkbookContext3.RenameSheet(parsed, oldSheetName, newSheetName);
            foreach (NameToken token in parsed.GetNodes<NameToken>())
            {
                if (token.WorkbookIndex <= 0 && token.SheetName == oldSheetName)
                {
                    token.SheetName = newSheetName;
                    changed = true;
                }
            }
            if (changed)
            {
                entry.NotifyChanged();
                entry.Text = this.WriteFormula(parsed, new ParsedFormula(this.host, 0, 0, false, OutputFormat.File, (string)null, false, false, false, (FormatContext)null, false));
            }
        }

        /// <summary>The engine's name for eu: a sheet renamed inside a defined name's formula.</summary>
        public void RenameSheetReference(CellFormat5 entry, string oldSheetName, string newSheetName) => this.eu(entry, oldSheetName, newSheetName);

        /// <summary>
        /// Recalculates the changed cells, sheet by sheet: each sheet's formula context
        /// (WorkbookContext3) calculates its ranges, as CalcScheduler.RecalculateDirty has one sheet's
        /// context do for its batch. The second argument (a set of sheets to leave out) is null at
        /// the one call; a sheet in it is skipped.
        /// </summary>
        public void ai(Dictionary<IWorksheet3, CalcOperand> changed, HashSet<IWorksheet3> skipped, bool recalculate, bool notify)
        {
            foreach (KeyValuePair<IWorksheet3, CalcOperand> item in changed)
            {
                if (skipped != null && skipped.Contains(item.Key))
                {
                    continue;
                }
                WorkbookContext3 context = item.Key.dl as WorkbookContext3;
                if (context != null)
                {
                    context.r(item.Value, recalculate, notify);
                }
            }
        }
    }
}
