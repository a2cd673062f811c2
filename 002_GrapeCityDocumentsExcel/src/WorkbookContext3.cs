using System;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's formula context (IFormulaContext; Worksheet4.Calculator, IWorksheet3.dl), which the
    /// engine (FeatureBuilder.GetFormulaContext) makes for each sheet: the sheet's formulas
    /// registered by id (the cells keep the id as CellValue3.ReferenceId), parsed through the
    /// engine and compiled (Formula2) when first evaluated; which cells hold which formula (the id
    /// map) and which cells changed; the sheet-level defined names (its DefinedNameCollection2,
    /// whose owner this context is, and the IPackageReader the engine parses the sheet's formulas
    /// with); and the recalculation of the sheet's cells (r), which FeatureBuilder.ai and the
    /// scheduler hand the changed ranges to. The letters the first-commit files call it by by its
    /// class: s the engine, Sheet the sheet, ex a sheet-level name, at a name renamed, i/j names whose results are dropped,
    /// r the recalculation, az the first Compute, ResetNames.
    /// </summary>
    internal partial class WorkbookContext3 : IFormulaContext, IPackageReader
    {
        /// <summary>A registered formula: its text and kind, its parsed tree, its compiled form and how many cells hold it.</summary>
        private sealed class FormulaEntry
        {
            public string Text;
            public FormulaKind Kind;
            public FormulaArrayContext Parsed;
            public Formula2 Compiled;
            public int Uses;
        }

        private readonly FeatureBuilder engine;
        private readonly IWorksheet3 sheet;
        private DefinedNameCollection2 names;
        private readonly List<FormulaEntry> formulas = new List<FormulaEntry>();
        private readonly Dictionary<string, int> formulaIds = new Dictionary<string, int>(StringComparer.Ordinal);
        private readonly RangeMap<int> formulaMap = new RangeMap<int>(-1, true);
        private readonly RangeMap<int> columnMap = new RangeMap<int>(-1, true);
        private CalcOperand formulaCells = new CalcOperand();
        private CalcOperand dirty = new CalcOperand();
        private readonly Dictionary<string, List<string>> referenceArgs = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<string, List<string>>> tableArgs = new Dictionary<string, Dictionary<string, List<string>>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<CellRange5> selection = new List<CellRange5>();
        private ISelectionState attached;
        private int lockCount;
        private bool enabled = true;
        private bool visible = true;
        private bool hidden;
        private bool circular;
        private bool inArray;
        private string sheetName;
        private readonly List<FormulaLink> links = new List<FormulaLink>();
        private readonly Dictionary<int, int> sharedFormulas = new Dictionary<int, int>();

        public WorkbookContext3(FeatureBuilder engine, IWorksheet3 sheet)
        {
            this.engine = engine;
            this.sheet = sheet;
        }

        /// <summary>The engine this context belongs to.</summary>
        public FeatureBuilder s => this.engine;

        /// <summary>The sheet whose formulas this context keeps.</summary>
        public IWorksheet3 Sheet => this.sheet;

        /// <summary>The sheet's defined name of that name (null when the sheet defines none), as IFormulaContext.ex.</summary>
        public CellFormat5 ex(string name)
        {
            CellFormat5 entry;
            return name != null && this.Names.TryGetName(name, out entry) ? entry : null;
        }

        /// <summary>The workbook the sheet is in.</summary>
        private IWorkbookModel2 Book => this.engine.ei;

        public INameCollection Names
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

        INameCollection IPackageReader.Package => this.Names;

        /// <summary>The sheet defines a name of that name.</summary>
        public bool IsPartPresent(string s) => s != null && this.Names.Contains(s);

        /// <summary>The cells holding formulas.</summary>
        public CalcOperand Range => this.formulaCells;

        /// <summary>A formula of the sheet is a dynamic array (it can spill).</summary>
        public bool dx => this.formulas.Exists(entry => entry.Kind == FormulaKind.DynamicArray);

        /// <summary>The last recalculation of the sheet met a circular reference.</summary>
        public bool HasCircularRef => this.circular;

        /// <summary>An array formula's cells are being evaluated.</summary>
        public bool IsInArray => this.inArray;

        public string Prefix { get; set; }

        public string Suffix { get; set; }

        /// <summary>The name formulas qualify this sheet's references with (the sheet's name unless set).</summary>
        public string SheetName
        {
            get { return this.sheetName ?? this.sheet.Name; }
            set { this.sheetName = value; }
        }

        public string Caption { get; set; }

        public string Title { get; set; }

        /// <summary>Sets the prefix; with the option the suffix is dropped.</summary>
        public void ApplyPrefix(string text, bool option)
        {
            this.Prefix = text;
            if (option)
            {
                this.Suffix = null;
            }
        }

        /// <summary>Sets the title; with the option the caption takes it too.</summary>
        public void ApplyTitle(string text, bool option)
        {
            this.Title = text;
            if (option)
            {
                this.Caption = text;
            }
        }

        /// <summary>
        /// A cell takes (option true) or lets go of (false) the formula of that id; the number of
        /// cells holding it comes back. A formula no cell holds drops its compiled form.
        /// </summary>
        public int ShiftIndex(int index, bool option)
        {
            FormulaEntry entry = this.Entry(index);
            if (entry == null)
            {
                return 0;
            }
            entry.Uses += option ? 1 : -1;
            if (entry.Uses <= 0)
            {
                entry.Uses = 0;
                entry.Compiled = null;
            }
            return entry.Uses;
        }

        /// <summary>The formula ids by cell (a copy with the option).</summary>
        public RangeMap<int> GetIndexes(bool option) => option ? this.formulaMap.Clone() : this.formulaMap;

        /// <summary>The formula ids of whole columns (a table column's formula).</summary>
        public RangeMap<int> ColumnIndexes => this.columnMap;

        private FormulaEntry Entry(int index)
        {
            return index >= 0 && index < this.formulas.Count ? this.formulas[index] : null;
        }

        /// <summary>The entry's formula compiled against the workbook, with this context as its name scope.</summary>
        private Formula2 Compiled(FormulaEntry entry)
        {
            if (entry == null || entry.Parsed == null)
            {
                return null;
            }
            if (entry.Compiled == null)
            {
                entry.Compiled = new Formula2(entry.Text, entry.Parsed, this.Book, this, entry.Kind);
            }
            return entry.Compiled;
        }

        /// <summary>A parsed formula written as the file keeps it (A1, from the sheet's first cell).</summary>
        private string FileText(FormulaArrayContext parsed)
        {
            return this.engine.WriteFormula(parsed, new ParsedFormula(this.Book, 0, 0, false, OutputFormat.File, (string)null, false, false, false, (FormatContext)null, false));
        }

        /// <summary>Formula text without its leading '='.</summary>
        private static string Body(string formula)
        {
            return formula != null && formula.StartsWith("=", StringComparison.Ordinal) ? formula.Substring(1) : formula;
        }

        /// <summary>Parses formula text at a cell (normal, then as an array); null when it does not parse.</summary>
        private FormulaArrayContext ParseText(string formula, int row, int column, FormulaKind kind, bool array)
        {
            string text = Body(formula);
            if (text == null)
            {
                return null;
            }
            ParseState state = new ParseState(this.Book, row, column, kind, array || kind == FormulaKind.ArrayFormula, false, false, false, (FormatContext)null, false);
            FormulaArrayContext parsed = this.engine.ParseFormula(text, state, this);
            if (parsed == null && !state.IsArray)
            {
                state.IsArray = true;
                parsed = this.engine.ParseFormula(text, state, this);
            }
            return parsed;
        }

        /// <summary>Registers a formula's text and kind (once; the same text and kind give the same id).</summary>
        private int Register(string formula, int row, int column, FormulaKind kind, bool array)
        {
            string text = Body(formula);
            if (text == null)
            {
                return -1;
            }
            string key = ((int)kind).ToString() + "|" + text;
            int id;
            if (this.formulaIds.TryGetValue(key, out id))
            {
                return id;
            }
            FormulaArrayContext parsed = this.ParseText(text, row, column, kind, array);
            if (parsed == null)
            {
                throw new InvalidFormulaException("The formula is invalid: " + text);
            }
            id = this.formulas.Count;
            this.formulas.Add(new FormulaEntry { Text = text, Kind = kind, Parsed = parsed });
            this.formulaIds.Add(key, id);
            return id;
        }

        /// <summary>The parsed tree of a formula given as an id, a parsed tree or text.</summary>
        private FormulaArrayContext ParsedOf(object formula, int row, int column)
        {
            if (formula is int id)
            {
                FormulaEntry entry = this.Entry(id);
                return entry == null ? null : entry.Parsed;
            }
            if (formula is FormulaArrayContext parsed)
            {
                return parsed;
            }
            if (formula is string text)
            {
                return this.ParseText(text, row, column, FormulaKind.General, false);
            }
            return null;
        }

        /// <summary>A formula given as an id or text, compiled.</summary>
        private Formula2 CompiledOf(object formula, int row, int column, FormulaKind kind)
        {
            if (formula is int id)
            {
                return this.Compiled(this.Entry(id));
            }
            if (formula is Formula2 compiled)
            {
                return compiled;
            }
            string text = formula as string;
            if (text == null)
            {
                return null;
            }
            return this.Compiled(this.Entry(this.Register(text, row, column, kind, false)));
        }

        public bool IsReferenceValid(int row, int column)
        {
            return row >= 0 && column >= 0 && row < this.sheet.RowCount && column < this.sheet.ColumnCount;
        }

        /// <summary>A formula evaluated at a cell to the reference (or value) it gives.</summary>
        public RangeReference Parse(object formula, int row, int column, bool option = false)
        {
            Formula2 compiled = this.CompiledOf(formula, row, column, option ? FormulaKind.ArrayFormula : FormulaKind.General);
            if (compiled == null)
            {
                return null;
            }
            bool pending;
            return compiled.Evaluate(this.sheet, row, column, new CellRange5(row, column, 1, 1), out pending, true, null);
        }

        public RangeReference Parse(string formula, int row, int column, FormulaKind kind = FormulaKind.General)
        {
            Formula2 compiled = this.CompiledOf(formula, row, column, kind);
            if (compiled == null)
            {
                return null;
            }
            bool pending;
            return compiled.Evaluate(this.sheet, row, column, new CellRange5(row, column, 1, 1), out pending, true, null);
        }

        /// <summary>As Parse; text that does not parse goes to the resolver (a template's own expressions).</summary>
        public RangeReference Parse(string formula, int row, int column, IFormulaResolver resolver, bool option = false)
        {
            if (resolver != null && this.ParseText(formula, row, column, FormulaKind.General, option) == null)
            {
                return resolver.Evaluate(formula) as RangeReference;
            }
            return this.Parse((object)formula, row, column, option);
        }

        /// <summary>The cell references of formula text.</summary>
        public List<CellReference> Tokenize(string formula)
        {
            return new List<CellReference>(this.FindReferences(formula));
        }

        /// <summary>
        /// Formula text evaluated at a cell: a single value, or the array it gives (option2 or an
        /// array kind). Null when it does not parse.
        /// </summary>
        public object Evaluate(string formula, int row, int column, bool? option1 = null, bool option2 = false, FormulaKind kind = FormulaKind.General, bool option3 = true, bool option4 = false)
        {
            Formula2 compiled;
            try
            {
                compiled = this.CompiledOf(formula, row, column, kind);
            }
            catch (InvalidFormulaException)
            {
                return null;
            }
            if (compiled == null)
            {
                return null;
            }
            bool pending;
            if (option2 || kind == FormulaKind.ArrayFormula || kind == FormulaKind.DynamicArray)
            {
                RangeReference reference = compiled.Evaluate(this.sheet, row, column, new CellRange5(row, column, 1, 1), out pending, option3, null);
                return reference == null ? null : reference.GetArea(0, PoolMode.None);
            }
            CalcValue value = compiled.EvaluateValue(this.sheet, row, column, new CellRange5(row, column, 1, 1), out pending, option3, null);
            return value.ToObject(this.Book as IIndexedValues);
        }

        /// <summary>
        /// A formula written as text at a cell (its relative references from there): option1 R1C1,
        /// format the output form, option2 with the leading '='.
        /// </summary>
        public string ToFormulaText(object formula, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true)
        {
            return this.ToText(formula, row, column, option1, format, option2, false, false);
        }

        public string ToText(object formula, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false, bool option4 = false)
        {
            FormulaArrayContext parsed = this.ParsedOf(formula, row, column);
            if (parsed == null)
            {
                return formula as string;
            }
            string text = this.engine.WriteFormula(parsed, new ParsedFormula(this.Book, row, column, option1 == true, format, (string)null, option3, false, option4, (FormatContext)null, false));
            return option2 && text != null ? "=" + text : text;
        }

        public string ToText(int index, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false)
        {
            return this.ToText((object)index, row, column, option1, format, option2, option3, false);
        }

        /// <summary>An editing state over formula text at a cell (FormulaFeature).</summary>
        public ISelectionState CreateContext(string formula, int row, int column, bool option1, bool option2 = false)
        {
            return new FormulaFeature(this, formula, row, column, option1, option2);
        }

        /// <summary>The editing state the sheet's formula edits go through until Detach.</summary>
        public void Attach(ISelectionState state)
        {
            this.attached = state;
        }

        public void Detach()
        {
            this.attached = null;
        }

        /// <summary>Cells that hold formulas now.</summary>
        public void Register(CellRange5 range)
        {
            this.formulaCells.o(range);
        }

        /// <summary>Cells that hold formulas now; with the option they wait for calculation too.</summary>
        public void Register(CalcOperand ranges, bool option = true)
        {
            if (ranges == null)
            {
                return;
            }
            this.formulaCells.n(ranges);
            if (option)
            {
                this.dirty.n(ranges);
            }
        }

        /// <summary>A value is a formula: text starting with '=' (more than the '='), a parsed or compiled formula.</summary>
        public bool IsFormula(object value)
        {
            string text = value as string;
            if (text != null)
            {
                return text.Length > 1 && text[0] == '=';
            }
            return value is FormulaArrayContext || value is Formula2;
        }

        /// <summary>The kind of a formula: a registered id's kind, an array for "{=...}" text, else General.</summary>
        public FormulaKind GetFormulaKind(object value)
        {
            if (value is int id)
            {
                FormulaEntry entry = this.Entry(id);
                return entry == null ? FormulaKind.General : entry.Kind;
            }
            if (value is Formula2 compiled)
            {
                return compiled.Kind;
            }
            string text = value as string;
            if (text != null && text.StartsWith("{=", StringComparison.Ordinal) && text.EndsWith("}", StringComparison.Ordinal))
            {
                return FormulaKind.ArrayFormula;
            }
            return FormulaKind.General;
        }

        /// <summary>Splits argument text at the top-level commas (not inside quotes, brackets, braces or parentheses).</summary>
        public List<string> SplitArguments(string text)
        {
            List<string> result = new List<string>();
            if (text == null)
            {
                return result;
            }
            int depth = 0;
            bool quoted = false;
            bool sheetQuoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"' && !sheetQuoted)
                {
                    quoted = !quoted;
                }
                else if (c == '\'' && !quoted)
                {
                    sheetQuoted = !sheetQuoted;
                }
                else if (!quoted && !sheetQuoted)
                {
                    if (c == '(' || c == '[' || c == '{')
                    {
                        depth++;
                    }
                    else if (c == ')' || c == ']' || c == '}')
                    {
                        depth--;
                    }
                    else if (c == ',' && depth == 0)
                    {
                        result.Add(text.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
            }
            result.Add(text.Substring(start).Trim());
            return result;
        }

        /// <summary>The "name=value" arguments of argument text, in order (an argument with no '=' gives a pair with no value).</summary>
        public List<KeyValuePair<string, string>> GetNamedPairs(string text)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            foreach (string argument in this.SplitArguments(text))
            {
                if (argument.Length == 0)
                {
                    continue;
                }
                int equals = argument.IndexOf('=');
                if (equals > 0)
                {
                    result.Add(new KeyValuePair<string, string>(argument.Substring(0, equals).Trim(), argument.Substring(equals + 1).Trim()));
                }
                else
                {
                    result.Add(new KeyValuePair<string, string>(argument, null));
                }
            }
            return result;
        }

        /// <summary>A value that names one of the given values stands for it; anything else is itself.</summary>
        public object ResolveValue(object value, Dictionary<string, object> values)
        {
            string name = value as string;
            object resolved;
            if (name != null && values != null && values.TryGetValue(name, out resolved))
            {
                return resolved;
            }
            return value;
        }

        /// <summary>A custom function's reference arguments (the arguments that are cell references).</summary>
        public void SetReferenceArgs(string name, List<string> args)
        {
            if (name == null)
            {
                return;
            }
            if (args == null)
            {
                this.referenceArgs.Remove(name);
            }
            else
            {
                this.referenceArgs[name] = args;
            }
        }

        /// <summary>A custom function's table arguments, by table.</summary>
        public void SetTableArgs(string name, string table, Dictionary<string, List<string>> args)
        {
            if (name == null || table == null)
            {
                return;
            }
            Dictionary<string, List<string>> tables;
            if (!this.tableArgs.TryGetValue(name, out tables))
            {
                tables = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                this.tableArgs.Add(name, tables);
            }
            if (args == null)
            {
                tables.Remove(table);
            }
            else
            {
                foreach (KeyValuePair<string, List<string>> item in args)
                {
                    tables[table + "[" + item.Key + "]"] = item.Value;
                }
            }
        }

        /// <summary>Two formula parts joined by the text operator (either alone when the other is empty).</summary>
        public string Concat(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
            {
                return second;
            }
            if (string.IsNullOrEmpty(second))
            {
                return first;
            }
            return first + "&" + second;
        }

        /// <summary>Two argument lists joined by the list separator (either alone when the other is empty).</summary>
        public string Join(string first, string second)
        {
            if (string.IsNullOrEmpty(first))
            {
                return second;
            }
            if (string.IsNullOrEmpty(second))
            {
                return first;
            }
            return first + "," + second;
        }

        /// <summary>What a name stands for here: a custom function's reference arguments, else the sheet's or the workbook's defined name's formula text.</summary>
        public object Lookup(string name)
        {
            if (name == null)
            {
                return null;
            }
            List<string> args;
            if (this.referenceArgs.TryGetValue(name, out args))
            {
                return args;
            }
            CellFormat5 entry;
            if (this.Names.TryGetName(name, out entry) || this.engine.Names.TryGetName(name, out entry))
            {
                return entry.Text;
            }
            return null;
        }

        /// <summary>The value of the formula of that id at a cell (pending: an asynchronous result still to come).</summary>
        public CalcValue ResolveCell(int index, int row, int column, CellRange5 range, out bool found, bool option = false, object state = null)
        {
            found = false;
            Formula2 compiled = this.Compiled(this.Entry(index));
            if (compiled == null)
            {
                // An id that names no formula here is a broken reference.
                CalcValue missing = default(CalcValue);
                missing.Error = CalcError.Ref;
                return missing;
            }
            return compiled.EvaluateValue(this.sheet, row, column, range, out found, option, state as CalcRequest);
        }

        /// <summary>The array the formula of that id gives at a cell.</summary>
        public CellGrid3 ResolveRange(int index, int row, int column, out bool found, bool option = false, object state = null)
        {
            found = false;
            Formula2 compiled = this.Compiled(this.Entry(index));
            if (compiled == null)
            {
                return null;
            }
            this.inArray = true;
            try
            {
                RangeReference reference = compiled.Evaluate(this.sheet, row, column, new CellRange5(row, column, 1, 1), out found, option, state as CalcRequest);
                return reference == null ? null : reference.GetArea(0, PoolMode.None);
            }
            finally
            {
                this.inArray = false;
            }
        }

        /// <summary>The cell references of text (a formula to search in).</summary>
        public IEnumerable<CellReference> SearchCells(string text, ICalcState state, bool option)
        {
            return this.FindReferences(text);
        }

        /// <summary>Cells changed: they and what reads them recalculate (through the engine).</summary>
        public void Mark(CellRange5 range)
        {
            this.Mark(new CalcOperand(range));
        }

        public void Mark(CalcOperand ranges)
        {
            if (ranges == null || !this.enabled)
            {
                return;
            }
            this.engine.MarkChanged(this.sheet, ranges);
        }

        /// <summary>The cells of a range hold the formula of that id (-1: none any more).</summary>
        public void SetAnchor(CellRange5 range, int index)
        {
            if (index < 0)
            {
                this.formulaMap.Remove(range);
                this.formulaCells.Remove(range);
                return;
            }
            this.formulaMap.Set(range, index);
            this.formulaCells.o(range);
            if (range.IsEntireColumn || (range.Row == 0 && range.RowCount >= this.sheet.RowCount))
            {
                this.columnMap.Set(range, index);
            }
        }

        public void Lock()
        {
            this.lockCount++;
        }

        public void Unlock()
        {
            if (this.lockCount > 0 && --this.lockCount == 0)
            {
                this.Commit();
            }
        }

        /// <summary>
        /// Registers formula text for the cells of ranges, written relative to origin (az): each
        /// cell's formula id, as a map over the cells. result1 is the formula's text in the file's
        /// form, result2 in R1C1.
        /// </summary>
        public RangeMap<int> Compute(string formula, IntPoint origin, CalcOperand ranges, bool option1, bool option2, bool option3, bool option4, bool? option5, out string result1, out string result2)
        {
            FormulaKind kind = option2 ? FormulaKind.ArrayFormula : (option5 == true ? FormulaKind.DynamicArray : FormulaKind.General);
            int id = this.Register(formula, origin.X, origin.Y, kind, option2);
            RangeMap<int> result = new RangeMap<int>(-1, true);
            if (ranges != null)
            {
                result.Fill(ranges, id);
                if (option3)
                {
                    this.formulaMap.Fill(ranges, id);
                    this.formulaCells.n(ranges);
                }
                if (option4)
                {
                    this.dirty.n(ranges);
                }
            }
            result1 = this.ToText(id, origin.X, origin.Y, option1, OutputFormat.File, false, false);
            result2 = this.ToText(id, origin.X, origin.Y, true, OutputFormat.General, false, false);
            return result;
        }

        /// <summary>The first Compute under the letter the template processor calls.</summary>
        public RangeMap<int> az(string formula, IntPoint origin, CalcOperand ranges, bool option1, bool option2, bool option3, bool option4, bool? option5, out string result1, out string result2)
        {
            return this.Compute(formula, origin, ranges, option1, option2, option3, option4, option5, out result1, out result2);
        }

        /// <summary>Registers formula text written at origin; its id.</summary>
        public int Compute(string formula, IntPoint origin, bool option1, bool option2, bool option3, bool option4, FormulaKind kind = FormulaKind.General)
        {
            return this.Register(formula, origin.X, origin.Y, kind, option2);
        }

        /// <summary>Registers formula text for a range (written at its first cell); its id, and its text in the file's form.</summary>
        public int Query(string formula, CellRange5 range, bool option1, bool option2, bool option3, bool option4, out string result)
        {
            int id = this.Register(formula, range.Row, range.Column, option2 ? FormulaKind.ArrayFormula : FormulaKind.General, option2);
            if (option3)
            {
                this.SetAnchor(range, id);
            }
            result = this.ToText(id, range.Row, range.Column, option1, OutputFormat.File, false, false);
            return id;
        }

        /// <summary>The id of formula text: index when it is already that formula, else the text registered.</summary>
        public int Fetch(string formula, int index, IntPoint origin, bool option, FormulaKind kind = FormulaKind.General)
        {
            FormulaEntry entry = this.Entry(index);
            if (entry != null && entry.Kind == kind && entry.Text == Body(formula))
            {
                return index;
            }
            return this.Register(formula, origin.X, origin.Y, kind, option);
        }

        /// <summary>The cell is the first cell of its formula's block (an array formula's anchor).</summary>
        public bool IsAligned(int row, int column)
        {
            int id = this.formulaMap.GetValue(row, column);
            if (id < 0)
            {
                return false;
            }
            bool up = row > 0 && this.formulaMap.GetValue(row - 1, column) == id;
            bool left = column > 0 && this.formulaMap.GetValue(row, column - 1) == id;
            return !up && !left;
        }

        /// <summary>The cell holds a formula.</summary>
        public bool IsInside(int row, int column) => this.formulaMap.GetValue(row, column) >= 0;

        /// <summary>The cell is part of an array formula's block.</summary>
        public bool HasSpan(int row, int column)
        {
            FormulaEntry entry = this.Entry(this.formulaMap.GetValue(row, column));
            return entry != null && (entry.Kind == FormulaKind.ArrayFormula || entry.Kind == FormulaKind.DynamicArray);
        }

        /// <summary>The cell holds no formula.</summary>
        public bool IsBlank(int row, int column) => !this.IsInside(row, column);

        /// <summary>The formula cells cover the whole rectangle (with the option: one formula covers it).</summary>
        public bool RangeContains(int row, int column, int rowCount, int columnCount, bool option)
        {
            int first = this.formulaMap.GetValue(row, column);
            for (int r = row; r < row + rowCount; r++)
            {
                for (int c = column; c < column + columnCount; c++)
                {
                    int id = this.formulaMap.GetValue(r, c);
                    if (id < 0 || (option && id != first))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>A formula cell lies in the rectangle (with the option: an array formula's cell).</summary>
        public bool RangeOverlaps(int row, int column, int rowCount, int columnCount, bool option)
        {
            CellRange5 range = new CellRange5(row, column, rowCount, columnCount);
            if (!this.formulaMap.Intersects(range))
            {
                return false;
            }
            if (!option)
            {
                return true;
            }
            foreach (int id in this.formulaMap.f(range))
            {
                FormulaEntry entry = this.Entry(id);
                if (entry != null && (entry.Kind == FormulaKind.ArrayFormula || entry.Kind == FormulaKind.DynamicArray))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Cells wait for calculation (without their dependents: Commit or the engine recalculates them).</summary>
        public void MarkRange(CalcOperand ranges)
        {
            if (ranges != null)
            {
                this.dirty.n(ranges);
            }
        }

        /// <summary>Forgets every formula, cell and change (the sheet's names stay).</summary>
        public void Clear()
        {
            this.formulas.Clear();
            this.formulaIds.Clear();
            this.formulaMap.RemoveAll(this.formulaMap.ToCollection());
            this.columnMap.RemoveAll(this.columnMap.ToCollection());
            this.formulaCells = new CalcOperand();
            this.dirty = new CalcOperand();
            this.circular = false;
        }

        /// <summary>Calculation of the sheet on or off; switched on, what changed recalculates.</summary>
        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
            if (enabled)
            {
                this.Commit();
            }
        }

        public void SetVisible(bool visible)
        {
            this.visible = visible;
        }

        /// <summary>Compiles every formula again (the workbook's names or sheets changed) and recalculates the formula cells.</summary>
        public void Rebuild()
        {
            foreach (FormulaEntry entry in this.formulas)
            {
                entry.Compiled = null;
            }
            this.dirty.n(this.formulaCells);
            this.Commit();
        }

        public void SetHidden(bool hidden)
        {
            this.hidden = hidden;
        }

        /// <summary>
        /// Brings the formula cells of the ranges up to date before their values are read as values
        /// (WorksheetImpl's values paste calls it as ClearParserCache for a source of more than 100
        /// cells): with recalculate every formula cell there is calculated again, else only the ones
        /// not calculated yet. The ranges are kept as the last ones brought up to date.
        /// </summary>
        public void Select(IEnumerable<CellRange5> ranges, bool recalculate)
        {
            this.selection.Clear();
            if (ranges == null)
            {
                return;
            }
            CalcOperand cells = new CalcOperand();
            foreach (CellRange5 range in ranges)
            {
                this.selection.Add(range);
                cells.o(range);
            }
            this.r(cells, recalculate, false);
        }

        /// <summary>The parsed formula of that id.</summary>
        public object GetItem(int index)
        {
            FormulaEntry entry = this.Entry(index);
            return entry == null ? null : entry.Parsed;
        }

        /// <summary>The formula text of a cell (its formula written relative to it).</summary>
        public string FormatCell(StackPosition position, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false)
        {
            if (position.Source == null || position.Offset < 0)
            {
                return null;
            }
            int id = position.Source.GetStyle(position.Column, position.Offset).ReferenceId;
            return this.ToText(id, position.Line, position.Column, option1, format, option2, option3);
        }

        public string FormatCell(int index, int row, int column, bool? option1 = null, OutputFormat format = OutputFormat.General, bool option2 = true, bool option3 = false, bool option4 = false)
        {
            return this.ToText((object)index, row, column, option1, format, option2, option3, option4);
        }

        /// <summary>The changed cells recalculate now (unless the context is locked or off).</summary>
        public void Commit()
        {
            if (this.lockCount > 0 || !this.enabled || this.dirty.Count == 0)
            {
                return;
            }
            CalcOperand changed = this.dirty;
            this.dirty = new CalcOperand();
            this.engine.MarkChanged(this.sheet, changed);
        }

        /// <summary>The formula text of that id at a cell, without the '=' (with the option in the file's form).</summary>
        public string FormatPart(int index, int row, int column, bool option = true)
        {
            return this.ToText((object)index, row, column, false, option ? OutputFormat.File : OutputFormat.General, false, false, false);
        }

        /// <summary>The formula of that id is one reference: its sheet and its corners.</summary>
        public bool TryParseRange(int index, int row, int column, out string sheetName, out int firstRow, out int firstColumn, out int lastRow, out int lastColumn)
        {
            sheetName = null;
            firstRow = firstColumn = lastRow = lastColumn = -1;
            FormulaEntry entry = this.Entry(index);
            CellReferenceToken token = entry == null || entry.Parsed == null ? null : entry.Parsed.RootNode as CellReferenceToken;
            if (token == null || token.n.IsInvalid || token.n.BookName != null)
            {
                return false;
            }
            CellReference reference = token.n;
            sheetName = reference.SheetName ?? this.SheetName;
            firstRow = reference.HasRow ? reference.StartRow : 0;
            firstColumn = reference.HasColumn ? reference.StartColumn : 0;
            lastRow = reference.HasRow ? reference.EndRow : this.sheet.RowCount - 1;
            lastColumn = reference.HasColumn ? reference.EndColumn : this.sheet.ColumnCount - 1;
            return true;
        }

        /// <summary>The sheet's formulas as search items (each formula's text over the cells that hold it), with the item index by cell.</summary>
        public SearchContext CreateIterator(bool option)
        {
            SearchContext result = new SearchContext();
            foreach (KeyValuePair<int, CalcOperand> group in this.formulaMap.GroupByValue())
            {
                FormulaEntry entry = this.Entry(group.Key);
                if (entry == null)
                {
                    continue;
                }
                foreach (CellRange5 range in group.Value.GetRanges())
                {
                    string text = option ? this.ToText(group.Key, range.Row, range.Column, false, OutputFormat.General, true, false) : entry.Text;
                    result.Lookup.Set(range, result.Items.Count);
                    result.Items.Add(new SearchContext.SearchItem { Text = text, Position = 0, Owner = range, Length = text == null ? 0 : text.Length });
                }
            }
            return result;
        }

        /// <summary>A formula can be evaluated at the cell over the range: the cell is on the sheet and outside the range.</summary>
        public bool CanEvaluate(CellRange5 range, int row, int column, IFormulaContext context)
        {
            return this.IsReferenceValid(row, column) && !range.ContainsCell(column, row);
        }

        /// <summary>The formula at the cell reads cells of the range (a range of context's sheet).</summary>
        public bool IsDependent(CellRange5 range, int row, int column, IFormulaContext context)
        {
            FormulaEntry entry = this.Entry(this.formulaMap.GetValue(row, column));
            if (entry == null || entry.Parsed == null)
            {
                return false;
            }
            IWorksheet3 target = context is WorkbookContext3 other ? other.sheet : this.sheet;
            foreach (CellReferenceToken token in entry.Parsed.GetNodes<CellReferenceToken>())
            {
                CellReference reference = token.n;
                if (reference.IsInvalid || reference.BookName != null || reference.SheetIndex > 0)
                {
                    continue;
                }
                string name = reference.SheetName ?? this.sheet.Name;
                if (!string.Equals(name, target.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                int firstRow = reference.HasRow ? ResolveRow(reference.StartRow, reference.IsRowRelative, row) : 0;
                int lastRow = reference.HasRow ? ResolveRow(reference.EndRow, reference.IsRange ? reference.IsLastRowRelative : reference.IsRowRelative, row) : target.RowCount - 1;
                int firstColumn = reference.HasColumn ? ResolveRow(reference.StartColumn, reference.IsColumnRelative, column) : 0;
                int lastColumn = reference.HasColumn ? ResolveRow(reference.EndColumn, reference.IsRange ? reference.IsLastColumnRelative : reference.IsColumnRelative, column) : target.ColumnCount - 1;
                CellRange5 cells = new CellRange5(Math.Min(firstRow, lastRow), Math.Min(firstColumn, lastColumn), Math.Abs(lastRow - firstRow) + 1, Math.Abs(lastColumn - firstColumn) + 1);
                if (cells.Intersects(range))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A relative index is an offset from the formula's cell; an absolute one stands.</summary>
        private static int ResolveRow(int index, bool relative, int origin)
        {
            return relative ? origin + index : index;
        }

        /// <summary>A formula cell of the range reads cells of other (a range of context's sheet).</summary>
        public bool IsDependent(CellRange5 range, CellRange5 other, IFormulaContext context)
        {
            foreach (KeyValuePair<int, CalcOperand> group in this.formulaMap.GroupByValue())
            {
                CalcOperand cells = group.Value.Clone();
                cells.IntersectWith(range);
                foreach (CellRange5 part in cells.GetRanges())
                {
                    for (int row = part.Row; row < part.Row + part.RowCount; row++)
                    {
                        for (int column = part.Column; column < part.Column + part.ColumnCount; column++)
                        {
                            if (this.IsDependent(other, row, column, context))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>A sheet renamed inside the formulas of the range's cells.</summary>
        public void ApplyText(CellRange5 range, string oldText, string newText)
        {
            HashSet<int> ids = new HashSet<int>(this.formulaMap.f(range));
            foreach (int id in ids)
            {
                FormulaEntry entry = this.Entry(id);
                if (entry != null && entry.Parsed != null && RenameSheet(entry.Parsed, oldText, newText))
                {
                    entry.Compiled = null;
                    entry.Text = this.FileText(entry.Parsed);
                }
            }
        }

        /// <summary>A sheet renamed inside one formula (an id, a parsed formula or text); the formula back.</summary>
        public object ApplyText(object value, string oldText, string newText)
        {
            FormulaArrayContext parsed = this.ParsedOf(value, 0, 0);
            if (parsed == null || !RenameSheet(parsed, oldText, newText))
            {
                return value;
            }
            if (value is string)
            {
                string text = this.FileText(parsed);
                return ((string)value).StartsWith("=", StringComparison.Ordinal) ? "=" + text : text;
            }
            return value is int ? value : parsed;
        }

        /// <summary>The cells an absolute reference covers on a sheet (a whole row or column reaches the sheet's end).</summary>
        internal static CellRange5 CellsOf(CellReference reference, IWorksheet3 sheet)
        {
            return new CellRange5(reference.HasRow ? reference.StartRow : 0, reference.HasColumn ? reference.StartColumn : 0, reference.HasRow ? reference.EndRow - reference.StartRow + 1 : sheet.RowCount, reference.HasColumn ? reference.EndColumn - reference.StartColumn + 1 : sheet.ColumnCount);
        }

        /// <summary>A sheet renamed in a parsed formula's references into this workbook (a sheet or the last sheet of a 3-D range); whether one changed.</summary>
        internal static bool RenameSheet(FormulaArrayContext parsed, string oldName, string newName)
        {
            bool changed = false;
            foreach (CellReferenceToken token in parsed.GetNodes<CellReferenceToken>())
            {
                if (token.n.BookName != null || token.n.SheetIndex > 0)
                {
                    continue;
                }
                if (token.n.SheetName == oldName)
                {
                    token.n.SheetName = newName;
                    changed = true;
                }
                if (token.n.LastSheetName == oldName)
                {
                    token.n.LastSheetName = newName;
                    changed = true;
                }
            }
            return changed;
        }

        /// <summary>Another sheet's context.</summary>
        public IFormulaContext ForSheet(IWorksheet3 sheet)
        {
            return sheet == null ? null : sheet == this.sheet ? this : sheet.dl;
        }

        /// <summary>A sheet name without its quotes ('My Sheet' gives My Sheet, a doubled quote one quote).</summary>
        public string Unquote(string text)
        {
            if (text != null && text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
            {
                return text.Substring(1, text.Length - 2).Replace("''", "'");
            }
            return text;
        }

        /// <summary>
        /// A built-in name's text (Print_Area, Print_Titles ...): option1 with the "_xlnm." prefix
        /// of the file, option2 qualified by the sheet ('quoted' when it needs quotes).
        /// </summary>
        public string BuildName(BuiltInNameKind kind, string sheetName, bool option1, bool option2)
        {
            string name;
            switch (kind)
            {
                case BuiltInNameKind.PrintTitleRows:
                case BuiltInNameKind.PrintTitleColumns:
                    name = "Print_Titles";
                    break;
                case BuiltInNameKind.PrintTailRows:
                case BuiltInNameKind.PrintTailColumns:
                    name = "Print_Tails";
                    break;
                default:
                    name = "Print_Area";
                    break;
            }
            if (option1)
            {
                name = "_xlnm." + name;
            }
            if (option2 && !string.IsNullOrEmpty(sheetName))
            {
                bool quote = false;
                foreach (char c in sheetName)
                {
                    if (!char.IsLetterOrDigit(c) && c != '_' && c != '.')
                    {
                        quote = true;
                        break;
                    }
                }
                if (sheetName.Length > 0 && char.IsDigit(sheetName[0]))
                {
                    quote = true;
                }
                name = (quote ? "'" + sheetName.Replace("'", "''") + "'" : sheetName) + "!" + name;
            }
            return name;
        }

        /// <summary>The cell references of formula text (read in this sheet's scope).</summary>
        public IEnumerable<CellReference> FindReferences(string formula)
        {
            List<CellReference> result = new List<CellReference>();
            FormulaArrayContext parsed = formula == null ? null : this.ParseText(formula, 0, 0, FormulaKind.General, false);
            if (parsed != null)
            {
                foreach (CellReferenceToken token in parsed.GetNodes<CellReferenceToken>())
                {
                    result.Add(token.n);
                }
            }
            return result;
        }

        /// <summary>The A1 addresses of the formula blocks inside a range (each block of cells holding one formula).</summary>
        public List<string> GetRangeAddresses(CellRange5 range)
        {
            List<string> result = new List<string>();
            foreach (KeyValuePair<int, CalcOperand> group in this.formulaMap.GroupByValue())
            {
                CalcOperand cells = group.Value.Clone();
                cells.IntersectWith(range);
                foreach (CellRange5 part in cells.GetRanges())
                {
                    string first = CellReferenceHelper.e(part.Column) + (part.Row + 1).ToString();
                    if (part.RowCount == 1 && part.ColumnCount == 1)
                    {
                        result.Add(first);
                    }
                    else
                    {
                        result.Add(first + ":" + CellReferenceHelper.e(part.Column + part.ColumnCount - 1) + (part.Row + part.RowCount).ToString());
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Recalculates the formula cells of the ranges (FeatureBuilder.ai, CalcScheduler): with
        /// recalculate every cell is calculated again, else only cells not yet calculated; the
        /// cells are grouped by formula and each formula calculates its cells. With notify, the
        /// cells of other sheets that read these recalculate as well.
        /// </summary>
        public void r(CalcOperand ranges, bool recalculate, bool notify)
        {
            if (ranges == null || !this.enabled)
            {
                return;
            }
            Dictionary<int, CalcOperand> byFormula = new Dictionary<int, CalcOperand>();
            foreach (CellRange5 range in ranges.GetRanges())
            {
                CellRange5 used = this.sheet.GetUsedRange(range);
                for (int row = used.Row; row < used.Row + used.RowCount; row++)
                {
                    for (int column = used.Column; column < used.Column + used.ColumnCount; column++)
                    {
                        StackPosition position = this.sheet.GetCell(row, column);
                        if (position.Source == null || position.Offset < 0)
                        {
                            continue;
                        }
                        CellValue3 value = this.sheet.GetStyle(position.Column, position.Offset);
                        int id = value.ReferenceId;
                        if (this.Entry(id) == null)
                        {
                            continue;
                        }
                        if (recalculate && value.State != CalcState.Dirty)
                        {
                            value.State = CalcState.Dirty;
                            this.sheet.SetStyle(position.Column, position.Offset, value);
                        }
                        CalcOperand cells;
                        if (!byFormula.TryGetValue(id, out cells))
                        {
                            cells = new CalcOperand();
                            byFormula.Add(id, cells);
                        }
                        cells.o(new CellRange5(row, column, 1, 1));
                    }
                }
            }
            this.circular = false;
            foreach (KeyValuePair<int, CalcOperand> group in byFormula)
            {
                Formula2 compiled = this.Compiled(this.Entry(group.Key));
                if (compiled == null)
                {
                    continue;
                }
                compiled.CalculateRange(this.sheet, group.Value);
                if ((this.engine.EvaluationMode & CalcOptions.Circle) != 0)
                {
                    this.circular = true;
                }
            }
            if (this.engine.ei != null)
            {
                foreach (IWorksheet3 other in this.engine.ei.cy)
                {
                    WorkbookContext3 context = other.dl as WorkbookContext3;
                    if (context != null && context.links.Count > 0)
                    {
                        context.NotifyLinks(ranges, this.sheet);
                    }
                }
            }
            if (notify)
            {
                foreach (KeyValuePair<IWorksheet3, CalcOperand> item in this.engine.GetDependents(this.sheet, ranges, true))
                {
                    if (item.Key == this.sheet)
                    {
                        continue;
                    }
                    WorkbookContext3 context = item.Key.dl as WorkbookContext3;
                    if (context != null)
                    {
                        context.r(item.Value, true, false);
                    }
                }
            }
        }

        /// <summary>A sheet-level name renamed in the sheet's formulas that call it (DefinedNameCollection2.AddLink).</summary>
        public void at(string oldName, string newName, bool force)
        {
            if (oldName == null || newName == null)
            {
                return;
            }
            foreach (FormulaEntry entry in this.formulas)
            {
                if (entry.Parsed == null)
                {
                    continue;
                }
                bool changed = false;
                foreach (NameToken token in entry.Parsed.GetNodes<NameToken>())
                {
                    if (token.WorkbookIndex <= 0 && string.Equals(token.Name, oldName, StringComparison.OrdinalIgnoreCase) && (force || token.SheetName == null || token.SheetName == this.sheet.Name))
                    {
                        token.Name = newName;
                        changed = true;
                    }
                }
                if (changed)
                {
                    entry.Compiled = null;
                    entry.Text = this.FileText(entry.Parsed);
                }
            }
        }

        /// <summary>Names whose results were dropped (DefinedNameCollection2.RemoveNames): the sheet's formulas that call them recalculate.</summary>
        public void i(HashSet<string> names)
        {
            this.RecalculateCallers(names);
        }

        /// <summary>Names whose dependents' results were dropped across sheets: the sheet's formulas that call them recalculate.</summary>
        public void j(HashSet<string> names)
        {
            this.RecalculateCallers(names);
        }

        private void RecalculateCallers(HashSet<string> names)
        {
            if (names == null || names.Count == 0)
            {
                return;
            }
            CalcOperand cells = new CalcOperand();
            foreach (KeyValuePair<int, CalcOperand> group in this.formulaMap.GroupByValue())
            {
                FormulaEntry entry = this.Entry(group.Key);
                if (entry == null || entry.Parsed == null)
                {
                    continue;
                }
                foreach (NameToken token in entry.Parsed.GetNodes<NameToken>())
                {
                    if (names.Contains(token.Name))
                    {
                        entry.Compiled = null;
                        cells.n(group.Value);
                        break;
                    }
                }
            }
            if (cells.Count > 0)
            {
                this.dirty.n(cells);
                this.Commit();
            }
        }

        /// <summary>
        /// The shared formula of the file with that shared index is the formula of that id (the
        /// sheet reader registers the shared formula's first cell, then keeps its id here).
        /// </summary>
        public void SetSharedFormula(int sharedIndex, int id)
        {
            this.sharedFormulas[sharedIndex] = id;
        }

        /// <summary>The id of the shared formula with that index (-1 when none); with the flag the asking cell takes it (one more use).</summary>
        public int ke(int sharedIndex, bool flag)
        {
            int id;
            if (!this.sharedFormulas.TryGetValue(sharedIndex, out id))
            {
                return -1;
            }
            if (flag)
            {
                this.ShiftIndex(id, true);
            }
            return id;
        }

        /// <summary>
        /// A formula kept outside the cells (IDrawingHost.aho: a chart series', a linked picture's,
        /// a shape's formula) parsed at a cell of this sheet; text that does not parse gives a link
        /// whose formula is an error (InvalidFormulaHandling decides upstream whether to throw).
        /// The link hears of recalculations of the cells it reads until ReleaseLink.
        /// </summary>
        public FormulaLink CreateLink(string formula, int row, int column, bool r1c1, bool local)
        {
            string text = Body(formula);
            ParseState state = new ParseState(this.Book, row, column, FormulaKind.General, false, r1c1, false, false, (FormatContext)null, false);
            FormulaArrayContext parsed = text == null ? null : this.engine.ParseFormula(text, state, this);
            FormulaBase target = parsed == null
                ? new FormulaBase(formula)
                : new FormulaTarget(text, parsed, new Formula2(text, parsed, this.Book, this, FormulaKind.General), this.engine);
            FormulaLink link = new FormulaLink(target, this.sheet as Worksheet2);
            link.Row = row;
            link.Column = column;
            if (parsed != null)
            {
                this.links.Add(link);
            }
            return link;
        }

        /// <summary>A link made by CreateLink no longer hears of recalculations (IDrawingHost.ahp).</summary>
        public void ReleaseLink(FormulaLink link)
        {
            if (link != null)
            {
                this.links.Remove(link);
            }
        }

        /// <summary>The links whose formulas read cells of the ranges (on this sheet) hear that they changed and were recalculated.</summary>
        private void NotifyLinks(CalcOperand ranges, IWorksheet3 changedSheet)
        {
            foreach (FormulaLink link in this.links.ToArray())
            {
                FormulaTarget target = link.Formula as FormulaTarget;
                if (target == null)
                {
                    continue;
                }
                foreach (CellReference reference in target.References)
                {
                    if (reference.IsInvalid || reference.BookName != null || reference.SheetIndex > 0)
                    {
                        continue;
                    }
                    string name = reference.SheetName ?? this.sheet.Name;
                    if (!string.Equals(name, changedSheet.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    CellRange5 cells = CellsOf(reference, changedSheet);
                    bool hit = false;
                    foreach (CellRange5 range in ranges.GetRanges())
                    {
                        if (range.Intersects(cells))
                        {
                            hit = true;
                            break;
                        }
                    }
                    if (hit)
                    {
                        link.Notify(true);
                        break;
                    }
                }
            }
        }

        /// <summary>The sheet's names are parsed again on next use (a sheet cloned: Worksheet2.Cloning.cs), and the formulas compile again.</summary>
        public void ResetNames()
        {
            foreach (CellFormat5 entry in this.Names)
            {
                entry.Value = null;
                entry.Tag = null;
                entry.Extra = null;
            }
            foreach (FormulaEntry entry in this.formulas)
            {
                entry.Compiled = null;
            }
        }
    }
}
