/*
 * Compiles a parsed formula into a form that can be evaluated repeatedly, then evaluates it for
 * single cells, array ranges or runs of cells. The constructor converts the token tree so that
 * every cell reference becomes a slot in the snapshot's values table and every unresolved name or
 * function becomes a slot in its entries table. RootNode then builds an operand tree over those
 * same tables. Before each evaluation, Calculate rebinds the entries and narrows the rows the
 * references cover. The Options setter points every table item at the current options object, so
 * evaluation swaps in a clone and restores the saved one afterwards.
 */
namespace GrapeCity.Documents.Excel
{
	internal partial class Formula2 : IFunctionCallInfo
	{
		/// <summary>
		/// The current evaluation options; the Options setter rewires every snapshot reference and
		/// entry to whatever is stored here.
		/// </summary>
		private FormulaSheetBase options;

		/// <summary>
		/// Holds the two tables the converted tokens index into: values for cell references and
		/// entries for names and unknown functions.
		/// </summary>
		private CalcSnapshot snapshot;

		private System.Tuple<string, int>[] nameIndexes;

		/// <summary>
		/// Built lazily from rootToken by RootNode and not copied by Clone, so each clone builds
		/// its own operand tree over its own snapshot.
		/// </summary>
		private Operand rootOperand;

		private IPackageReader packageReader;

		/// <summary>
		/// Set during conversion when any known function in the formula reports IsVolatile2.
		/// </summary>
		private bool isVolatile;

		/// <summary>
		/// Recomputed by Calculate only when the sheet index changes; true requires all-absolute
		/// references, no reference axes, no LAMBDA root and stable bindings for every entry.
		/// </summary>
		private bool isStable;

		private bool allAbsolute;

		/// <summary>
		/// Re-entry guard: Evaluate and EvaluateValue take a lighter nested path while it is set,
		/// and CalculateRange and CalculateRanges throw.
		/// </summary>
		private bool isEvaluating;

		private string formulaText;

		private FormulaKind kind;

		private bool isDynamic;

		/// <summary>
		/// Union of the ReferenceAxes of every known function met during conversion; any bit set
		/// makes the formula unstable.
		/// </summary>
		private ReferenceAxis referenceAxes;

		private FormulaToken rootToken;

		private bool isLambda;

		private FormulaArrayContext arrayContext;

		/// <summary>
		/// When set, evaluation locks on a CalcRequest, and the range methods only queue dirty
		/// cells instead of computing them.
		/// </summary>
		public bool isThreadSafe;

		/// <summary>
		/// Stops the Options setter from re-entering itself while it rewires owners.
		/// </summary>
		private bool isSettingOptions;

		/// <summary>
		/// lastSheetName, lastColumn and lastDepth record the position of the last top call to
		/// EvaluateRecursive, so that a repeat at the same position can be detected.
		/// </summary>
		private string lastSheetName;

		private int lastColumn;

		private int lastDepth;

		/// <summary>
		/// Number of EvaluateRecursive calls currently on the stack; it is decremented in a finally
		/// block, so a throw still unwinds it.
		/// </summary>
		private int recursionDepth;

		/// <summary>
		/// Saves the options in place before each evaluation swaps in a clone; the finally blocks
		/// pop it back.
		/// </summary>
		private readonly System.Collections.Generic.Stack<IEvaluationOptions> optionsStack = new System.Collections.Generic.Stack<IEvaluationOptions>();

		/// <summary>
		/// Both start at -1, so the first Calculate sees a sheet and limit change and forces a full
		/// rebind.
		/// </summary>
		private int lastSheetIndex = -1;

		private int lastLimit = -1;

		public Operand RootNode
		{
			// The first read builds the operand tree from rootToken with CreateNode, and the tree
			// then takes this formula as its Context.
			get
			{
				if (rootOperand == null)
				{
					rootOperand = CreateNode(rootToken);
					rootOperand.Context = this;
				}
				return rootOperand;
			}
			set
			{
				rootOperand = value;
			}
		}

		public bool IsVolatile
		{
			get
			{
				return isVolatile;
			}
		}

		/// <summary>
		/// Makes a formula that shares the converted token tree, array context and package reader
		/// but owns its snapshot and name-index tuples. Its operand tree is rebuilt on first use of
		/// RootNode because rootOperand is not copied. The recursion counters and the options stack
		/// start fresh.
		/// </summary>
		public Formula2 Clone()
		{
			Formula2 clone = new Formula2();
			if (options != null)
			{
				clone.options = options.Clone();
			}
			clone.lastSheetIndex = lastSheetIndex;
			clone.lastLimit = lastLimit;
			if (snapshot != null)
			{
				clone.snapshot = snapshot.Clone();
			}
			if (nameIndexes != null)
			{
				clone.nameIndexes = new System.Tuple<string, int>[nameIndexes.Length];
				// Each non-null tuple is rebuilt from its two items, and null slots stay null at
				// the same index.
				for (int i = 0; i < nameIndexes.Length; i++)
				{
					System.Tuple<string, int> entry = nameIndexes[i];
					if (entry != null)
					{
						System.Tuple<string, int> copy = new System.Tuple<string, int>(entry.Item1, entry.Item2);
						clone.nameIndexes[i] = copy;
					}
				}
			}
			clone.options = options;
			clone.rootToken = rootToken;
			clone.arrayContext = arrayContext;
			clone.packageReader = packageReader;
			clone.isVolatile = isVolatile;
			clone.isStable = isStable;
			clone.allAbsolute = allAbsolute;
			clone.isEvaluating = isEvaluating;
			clone.formulaText = formulaText;
			clone.kind = kind;
			clone.isDynamic = isDynamic;
			clone.referenceAxes = referenceAxes;
			clone.isLambda = isLambda;
			return clone;
		}

		public FormulaKind Kind
		{
			get
			{
				return kind;
			}
		}

		public bool IsDynamic
		{
			get
			{
				return isDynamic;
			}
		}

		public IEvaluationOptions Options
		{
			// Setting a value rewires every RangeReference in snapshot.values to take it as Owner
			// and every CalcEntry to take it as Options. Because of this, swapping options in or
			// out changes what the whole operand tree evaluates against.
			get
			{
				return options;
			}
			set
			{
				if (!isSettingOptions)
				{
					isSettingOptions = true;
					try
					{
						options = value as FormulaSheetBase;
						RangeReference[] values = snapshot.values;
						foreach (RangeReference reference in values)
						{
							reference.Owner = options;
						}
						CalcEntry[] entries = snapshot.entries;
						foreach (CalcEntry entry in entries)
						{
							entry.Options = options;
						}
					}
					finally
					{
						isSettingOptions = false;
					}
				}
			}
		}

		public IIndexedValues Engine
		{
			get
			{
				return Options.Scope;
			}
		}

		public CalcSnapshot Dependencies
		{
			get
			{
				return snapshot;
			}
		}

		public bool IsStable
		{
			get
			{
				return isStable;
			}
		}

		public Formula2()
		{
		}

		/// <summary>
		/// Builds a formula from a parse result. The parse tree is deep-duplicated before
		/// conversion, so the caller's tree is not changed. Converted references and entries become
		/// the snapshot tables in the order conversion meets them. options starts as a fresh
		/// snapshot from the workbook, carrying the formula kind.
		/// </summary>
		public Formula2(string text, FormulaArrayContext context, IWorkbookModel2 workbook, IPackageReader reader, FormulaKind formulaKind)
		{
			lastSheetIndex = -1;
			lastLimit = -1;
			packageReader = reader;
			kind = formulaKind;
			formulaText = text;
			arrayContext = context;
			// A multi-cell array context marks the formula as dynamic.
			isDynamic = arrayContext.IsMultiCell;
			// isLambda is true only when the root node is a call named exactly LAMBDA.
			isLambda = (arrayContext.RootNode is FunctionToken function && function.FunctionName == "LAMBDA");
			System.Collections.Generic.List<RangeReference> list = new System.Collections.Generic.List<RangeReference>();
			System.Collections.Generic.List<CalcEntry> list2 = new System.Collections.Generic.List<CalcEntry>();
			System.Collections.Generic.List<RangeReference> list3 = new System.Collections.Generic.List<RangeReference>();
			System.Collections.Generic.List<RangeReference[]> list4 = new System.Collections.Generic.List<RangeReference[]>();
			rootToken = ConvertToken(arrayContext.RootNode.Duplicate(true), list, list2, list3, list4, workbook);
			snapshot = new CalcSnapshot();
			snapshot.values = list.ToArray();
			snapshot.entries = list2.ToArray();
			options = workbook.CreateSnapshot();
			options.Kind = kind;
		}

		/// <summary>
		/// Recursively rewrites a token into its compiled form and returns the new token. Cell
		/// references and sheet ranges get a ReferenceSlotToken whose index is the count of
		/// references before the add; for example, the third reference met gets slot 2. Names
		/// without a resolver, and functions without attributes, get an IndexedToken into entries.
		/// All other tokens are shallow-duplicated, and their arguments and array rows are
		/// converted in turn.
		/// </summary>
		private FormulaToken ConvertToken(FormulaToken token, System.Collections.Generic.IList<RangeReference> references, System.Collections.Generic.IList<CalcEntry> entries, System.Collections.Generic.IList<RangeReference> extraReferences, System.Collections.Generic.IList<RangeReference[]> referenceGroups, IWorkbookModel2 workbook)
		{
			// Peels nested ArgumentListNode wrappers down to their first argument. Any array rows
			// on a wrapper are appended to that first argument so they are not lost.
			while (token is ArgumentListNode)
			{
				System.Collections.Generic.List<FormulaToken> rows = token.ArrayRows;
				token = token.Arguments[0];
				if (rows.Count > 0)
				{
					token.ArrayRows.AddRange(rows);
				}
			}
			if (token == null)
			{
				return null;
			}
			FormulaToken result = null;
			if (token is CellReferenceToken)
			{
				CellReferenceToken cellToken = (CellReferenceToken)token;
				// An invalid cell reference compiles straight to a #REF error node and takes no
				// slot.
				if (cellToken.n.IsInvalid)
				{
					result = new ErrorNode2(cellToken.StartPosition, ((FormulaToken)cellToken).EndPosition, CalcError.Ref);
				}
				else
				{
					int index = references.Count;
					references.Add(workbook.RemoveSheet(cellToken.n, false));
					result = new ReferenceSlotToken(index, cellToken.ValueType);
				}
			}
			else if (token is SheetRangeToken)
			{
				SheetRangeToken rangeToken = (SheetRangeToken)token;
				int index2 = references.Count;
				references.Add(workbook.InsertSheet(rangeToken.a, rangeToken.w, rangeToken.x, rangeToken.y, rangeToken.z));
				result = new ReferenceSlotToken(index2, ValueTypes.RangeReference);
			}
			else if (token is NameToken)
			{
				NameToken nameToken = (NameToken)token;
				if (nameToken.Resolver == null)
				{
					// A scoped name that is not a future name stays a plain NameToken copy;
					// CreateNode resolves it later against the function registry.
					if (nameToken.IsScoped && !nameToken.IsFutureName)
					{
						result = token.Duplicate(false);
					}
					else
					{
						int index3 = entries.Count;
						CalcEntry item = new CalcEntry(nameToken.WorkbookIndex, nameToken.SheetName, nameToken.Name)
						{
							HasPrefix = nameToken.NeedsPrefix,
							IsFutureFunction = nameToken.IsFutureName,
							IsOperator = nameToken.IsOperatorName,
							OwnerFormula = this
						};
						entries.Add(item);
						result = new IndexedToken(index3);
					}
				}
				else
				{
					result = token.Duplicate(false);
				}
			}
			else
			{
				// A function with no Attributes is unknown at parse time. It becomes an entry with
				// workbook index -1 and an empty sheet name, and the Flag tells CreateNode to push
				// its arguments onto the name operand.
				if (token is FunctionToken functionToken)
				{
					if (functionToken.Attributes == null)
					{
						int index4 = entries.Count;
						entries.Add(new CalcEntry(-1, string.Empty, functionToken.FunctionName));
						result = new IndexedToken(index4);
						((IndexedToken)result).Flag = true;
					}
					else
					{
						if (functionToken.Attributes.IsVolatile2)
						{
							isVolatile = true;
						}
						referenceAxes |= functionToken.Attributes.ReferenceAxes;
					}
				}
				if (result == null)
				{
					result = token.Duplicate(false);
				}
				// Arguments are converted for every non-reference token, including the
				// IndexedToken of an unknown function. Null arguments are kept as null so the
				// positions of later arguments do not shift.
				System.Collections.Generic.List<FormulaToken> arguments = token.Arguments;
				foreach (FormulaToken argument in arguments)
				{
					if (argument != null)
					{
						result.Arguments.Add(ConvertToken(argument, references, entries, extraReferences, referenceGroups, workbook));
					}
					else
					{
						result.Arguments.Add(null);
					}
				}
			}
			ConvertArrayRows(result, token, references, entries, extraReferences, referenceGroups, workbook);
			result.IsDynamic = token.IsDynamic;
			return result;
		}

		/// <summary>
		/// Replaces target's array rows with converted copies of source's rows. Each row becomes a
		/// fresh ArgumentListNode over its converted items, and null rows stay null. The rows are
		/// cleared only when the source has some.
		/// </summary>
		private void ConvertArrayRows(FormulaToken target, FormulaToken source, System.Collections.Generic.IList<RangeReference> references, System.Collections.Generic.IList<CalcEntry> entries, System.Collections.Generic.IList<RangeReference> extraReferences, System.Collections.Generic.IList<RangeReference[]> referenceGroups, IWorkbookModel2 workbook)
		{
			if (source.ArrayRows.Count != 0)
			{
				target.ArrayRows.Clear();
				System.Collections.Generic.List<FormulaToken> rows = source.ArrayRows;
				foreach (FormulaToken row in rows)
				{
					if (row == null)
					{
						target.ArrayRows.Add(null);
						continue;
					}
					FormulaToken converted = new ArgumentListNode(row.StartPosition, row.EndPosition);
					System.Collections.Generic.List<FormulaToken> arguments = row.Arguments;
					foreach (FormulaToken item in arguments)
					{
						converted.Arguments.Add(ConvertToken(item, references, entries, extraReferences, referenceGroups, workbook));
					}
					target.ArrayRows.Add(converted);
				}
			}
		}

		/// <summary>
		/// Maps a compiled token to its runtime operand. Constants become value operands. Reference
		/// slots and entry slots wrap the snapshot objects they index, so later rebinding through
		/// Calculate or Options is visible to the operand tree. A null token, or a type not listed,
		/// returns null.
		/// </summary>
		public Operand CreateNode(FormulaToken token)
		{
			if (token is EmptyToken)
			{
				return new EmptyOperand();
			}
			if (token is NumberNode2 numberToken)
			{
				return new NumberOperand(numberToken.a);
			}
			if (token is TextNode2 textToken)
			{
				return new TextOperand(textToken.a);
			}
			if (token is LogicalNode2 logicalToken)
			{
				return new LogicalOperand(logicalToken.a);
			}
			if (token is ErrorNode2 errorToken)
			{
				return new ErrorOperand(errorToken.a);
			}
			if (token is ArrayConstantNode arrayToken)
			{
				return new ReferenceOperand(Options, arrayToken.Values)
				{
					IsNamed = token.IsDynamic
				};
			}
			if (token is ReferenceSlotToken referenceToken)
			{
				// The operand wraps the same RangeReference that the Options setter and Calculate
				// update.
				return new ReferenceOperand(snapshot.values[referenceToken.SlotIndex])
				{
					IsNamed = token.IsDynamic
				};
			}
			if (token is IndexedToken indexedToken)
			{
				NameOperand nameOperand = new NameOperand(snapshot.entries[indexedToken.Index])
				{
					IsNamed = token.IsDynamic
				};
				// For an unknown function, its converted arguments form one ParamList pushed onto
				// the name operand. With no arguments, an empty list is pushed.
				if (indexedToken.Flag)
				{
					System.Collections.Generic.List<Operand> list = new System.Collections.Generic.List<Operand>();
					if (token.Arguments.Count > 0)
					{
						list = CreateArguments(token);
					}
					ParamList item = new ParamList(this, list);
					nameOperand.ArgumentStack.Push(item);
				}
				if (indexedToken.ArrayRows.Count > 0)
				{
					PushArrayRowArguments(token, nameOperand);
				}
				return nameOperand;
			}
			if (token is NameToken nameToken)
			{
				// An unresolved scoped name is looked up in the function registry by its
				// upper-cased name, so a name differing only in case finds the same entry. A miss
				// gives #NAME. A hit wraps the first registered invoker in a LambdaFunction so the
				// name can be passed around as a function value.
				if (nameToken.Resolver == null && nameToken.IsScoped)
				{
					string key = nameToken.Name.ToUpperInvariant();
					if (!GrapeCity.Documents.Excel.Functions.FunctionRegistry.FunctionsByName.ContainsKey(key))
					{
						return new ErrorOperand(CalcError.Name);
					}
					IFunctionInvoker invoker = GrapeCity.Documents.Excel.Functions.FunctionRegistry.FunctionsByName[key][0];
					CachedFormula function = new CachedFormula(invoker, new ParamList(invoker, (object[])null), key);
					return new CachedFormula(new LambdaFunction(this, function, null)
					{
						g = true
					}, new ParamList(this, new System.Collections.Generic.List<Operand>()), key);
				}
				return new FormulaOperand(nameToken.Name, nameToken.Resolver)
				{
					IsNamed = token.IsDynamic
				};
			}
			if (token is FunctionToken functionToken)
			{
				System.Collections.Generic.List<Operand> arguments = new System.Collections.Generic.List<Operand>();
				foreach (FormulaToken argument in functionToken.Arguments)
				{
					Operand operand = CreateNode(argument);
					// IsCached marks arguments that were missing in the source text.
					operand.IsCached = argument.IsMissing;
					arguments.Add(operand);
				}
				// LAMBDA and LET calls get fresh Attributes built over this formula. The
				// FunctionToken here is part of rootToken, which clones share.
				if (FontMetrics.IsLambdaFunction(functionToken.FunctionName))
				{
					functionToken.Attributes = new LambdaFunction(this, arguments);
				}
				if (FontMetrics.IsLetFunction(functionToken.FunctionName))
				{
					functionToken.Attributes = new LetFunction(this);
				}
				// Arguments left off the end of the call take the function's defaults, made as
				// ParamList makes them for an invoker; those omitted inside the call stay as they are.
				arguments.AddRange(System.Linq.Enumerable.Skip(new ParamList(this, functionToken.Attributes, new object[arguments.Count]).Items, arguments.Count));
				var paramList = new ParamList(this, arguments);
				var functionOperand = new CachedFormula(functionToken.Attributes, paramList, functionToken.FunctionName);
				PushArrayRowArguments(functionToken, functionOperand);
				functionOperand.ArrayMode = functionToken.ArrayMode;
				functionOperand.IsNamed = functionToken.IsDynamic;
				// SavedStack keeps a separate stack built from the array-row argument lists just
				// pushed.
				functionOperand.SavedStack = new System.Collections.Generic.Stack<IEvaluationContext>(functionOperand.ArgumentStack);
				return functionOperand;
			}
			return null;
		}

		/// <summary>
		/// Pushes one ParamList per array row, starting from the last row, so the first row ends on
		/// top. For example, rows r0, r1 and r2 are pushed as r2, r1, r0, and the first Pop yields
		/// r0.
		/// </summary>
		private void PushArrayRowArguments(FormulaToken token, Operand operand)
		{
			for (int num = token.ArrayRows.Count - 1; num >= 0; num--)
			{
				FormulaToken row = token.ArrayRows[num];
				System.Collections.Generic.List<Operand> list = CreateArguments(row);
				ParamList item = new ParamList(this, list);
				operand.ArgumentStack.Push(item);
			}
		}

		/// <summary>
		/// Builds an operand for each argument and sets its Context to this formula. A null
		/// argument gives a null operand, which is added as is so argument positions are kept.
		/// </summary>
		private System.Collections.Generic.List<Operand> CreateArguments(FormulaToken token)
		{
			System.Collections.Generic.List<Operand> list = new System.Collections.Generic.List<Operand>();
			foreach (FormulaToken argument in token.Arguments)
			{
				Operand operand = CreateNode(argument);
				if (operand == null)
				{
					list.Add(operand);
					continue;
				}
				operand.Context = this;
				operand.IsCached = argument.IsMissing;
				list.Add(operand);
			}
			return list;
		}

		/// <summary>
		/// Evaluates the formula at one cell and returns the resulting reference or value range. A
		/// call made while another evaluation is running takes the nested path: it saves Options,
		/// works on a clone and restores the saved options in finally. The top path also refreshes
		/// a stale snapshot, forces Calculate and turns a whole-sheet result into #CALC.
		/// </summary>
		public RangeReference Evaluate(IWorksheet3 sheet, int row, int column, CellRange5 range, out bool isPending, bool isTopLevel = false, CalcRequest request = null)
		{
			isPending = false;
			if (isEvaluating)
			{
				optionsStack.Push(Options);
				// Evaluating against a clone keeps SetFormula's positioning from disturbing the
				// options of the evaluation already in progress.
				Options = options.Clone();
				try
				{
					EvaluationContext context = new EvaluationContext(Options)
					{
						IsTopLevel = isTopLevel
					};
					// For array formulas, the options are positioned at the range's top-left
					// corner, and the context carries the range size and this cell's offset. For
					// example, a range starting at row 4 and column 2, evaluated at cell (6, 3),
					// gives CurrentRow 2 and CurrentColumn 1.
					if (kind == FormulaKind.ArrayFormula)
					{
						options.SetFormula(sheet, range.Row, range.Column);
						context.Index = range.RowCount;
						context.Count = range.ColumnCount;
						context.CurrentRow = row - range.Row;
						context.CurrentColumn = column - range.Column;
					}
					else
					{
						options.SetFormula(sheet, row, column);
					}
					bool createdRequest = false;
					bool lockTaken = false;
					// In thread-safe mode, a request is created when the caller gave none; only
					// such a self-made request is queued when the result is still pending.
					if (isThreadSafe)
					{
						if (request == null)
						{
							request = new CalcRequest(context.Sheet, row, column, range);
							createdRequest = true;
						}
						request.Scope = this;
						context.Result = request;
					}
					try
					{
						if (isThreadSafe)
						{
							// The lock is on the request object, and lockTaken makes sure the
							// finally block releases it only if it was acquired.
							System.Threading.Monitor.Enter(request, ref lockTaken);
						}
						Calculate(request, false);
						RangeReference result = RootNode.Resolve(context);
						// A request whose Precedent.n is false means the inputs are not ready.
						// isPending tells the caller, and a request created here is queued as a
						// FormulaCalcItem.
						if (request != null && !request.Precedent.n)
						{
							isPending = true;
							if (createdRequest)
							{
								context.Sheet.Workbook.Names.je(new FormulaCalcItem(request, this, true));
							}
						}
						// A Busy error is returned as an error range rather than as the partial
						// result.
						if (context.Error == CalcError.Busy)
						{
							CellRange4 busy = new CellRange4(context.Options, true);
							busy.OnSetError(CalcError.Busy);
							return busy;
						}
						// A reference result is copied, and ToRange(true) is applied to the copy
						// returned by Copy() rather than to result itself.
						if (result != null && result.Kind == OperandKind.Reference)
						{
							result = result.Copy();
							result.ToRange(true);
						}
						return result;
					}
					finally
					{
						if (lockTaken)
						{
							System.Threading.Monitor.Exit(request);
						}
					}
				}
				catch
				{
					throw;
				}
				finally
				{
					Options = optionsStack.Pop();
					// Recalculates bindings, unforced, against the restored options.
					Calculate(null, false);
				}
			}
			// The top-level path rebuilds the options if their sheet has gone and then marks
			// evaluation in progress. Calculate is forced here, whereas the nested path lets
			// Calculate decide from the sheet and limit changes.
			EnsureSnapshot(sheet);
			isEvaluating = true;
			optionsStack.Push(Options);
			Options = options.Clone();
			try
			{
				EvaluationContext context2 = null;
				if (kind == FormulaKind.ArrayFormula)
				{
					options.SetFormula(sheet, range.Row, range.Column);
					context2 = new EvaluationContext(options as IEvaluationOptions);
					context2.IsTopLevel = isTopLevel;
					context2.Index = range.RowCount;
					context2.Count = range.ColumnCount;
					context2.CurrentRow = row - range.Row;
					context2.CurrentColumn = column - range.Column;
				}
				else
				{
					options.SetFormula(sheet, row, column);
					context2 = new EvaluationContext(options as IEvaluationOptions);
					context2.IsTopLevel = isTopLevel;
				}
				bool createdRequest2 = false;
				bool lockTaken2 = false;
				if (isThreadSafe)
				{
					if (request == null)
					{
						request = new CalcRequest(context2.Sheet, row, column, range);
						createdRequest2 = true;
					}
					request.Scope = this;
					context2.Result = request;
				}
				try
				{
					if (isThreadSafe)
					{
						System.Threading.Monitor.Enter(request, ref lockTaken2);
					}
					Calculate(request, true);
					RangeReference result2 = RootNode.Resolve(context2);
					if (request != null && !request.Precedent.n)
					{
						isPending = true;
						if (createdRequest2)
						{
							context2.Sheet.Workbook.Names.je(new FormulaCalcItem(request, this, true));
						}
					}
					if (context2.Error == CalcError.Busy)
					{
						CellRange4 busy2 = new CellRange4(context2.Options, true);
						busy2.OnSetError(CalcError.Busy);
						return busy2;
					}
					if (result2 != null && result2.Kind == OperandKind.Reference)
					{
						result2 = result2.Copy();
						result2.ToRange(true);
					}
					// A result covering a whole row or column span (IsWhole) is replaced by a
					// #CALC error range.
					if (result2 != null && result2.IsWhole)
					{
						CellRange4 calcError = new CellRange4(context2.Options, true);
						calcError.OnSetError(CalcError.Calc);
						return calcError;
					}
					return result2;
				}
				finally
				{
					if (lockTaken2)
					{
						System.Threading.Monitor.Exit(request);
					}
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				Options = optionsStack.Pop();
				// The bindings are refreshed only when the restored options still have a
				// Workbook3, because Calculate reads Workbook3.Index.
				if (options.Workbook3 != null)
				{
					Calculate(null, false);
				}
				isEvaluating = false;
			}
		}

		/// <summary>
		/// Follows the same two paths as Evaluate but reduces the result to a single CalcValue
		/// through ToCalcValue. A pending result is queued with false in place of Evaluate's true.
		/// </summary>
		public CalcValue EvaluateValue(IWorksheet3 sheet, int row, int column, CellRange5 range, out bool isPending, bool isTopLevel = false, CalcRequest request = null)
		{
			isPending = false;
			if (isEvaluating)
			{
				optionsStack.Push(options);
				Options = options.Clone();
				try
				{
					EvaluationContext context = new EvaluationContext(Options)
					{
						IsTopLevel = isTopLevel
					};
					if (kind == FormulaKind.ArrayFormula)
					{
						options.SetFormula(sheet, range.Row, range.Column);
						context.Index = range.RowCount;
						context.Count = range.ColumnCount;
						context.CurrentRow = row - range.Row;
						context.CurrentColumn = column - range.Column;
					}
					else
					{
						options.SetFormula(sheet, row, column);
					}
					bool createdRequest = false;
					bool lockTaken = false;
					if (isThreadSafe)
					{
						if (request == null)
						{
							request = new CalcRequest(context.Sheet, row, column, range);
							createdRequest = true;
						}
						request.Scope = this;
						context.Result = request;
					}
					try
					{
						if (isThreadSafe)
						{
							System.Threading.Monitor.Enter(request, ref lockTaken);
						}
						Calculate(request, false);
						RangeReference result = RootNode.Resolve(context);
						if (request != null && !request.Precedent.n)
						{
							isPending = true;
							if (createdRequest)
							{
								context.Sheet.Workbook.Names.je(new FormulaCalcItem(request, this, false));
							}
						}
						return ToCalcValue(result, context);
					}
					finally
					{
						if (lockTaken)
						{
							System.Threading.Monitor.Exit(request);
						}
					}
				}
				finally
				{
					Options = optionsStack.Pop();
					Calculate(null, false);
				}
			}
			EnsureSnapshot(sheet);
			isEvaluating = true;
			optionsStack.Push(Options);
			Options = options.Clone();
			try
			{
				EvaluationContext context2 = null;
				if (kind == FormulaKind.ArrayFormula)
				{
					options.SetFormula(sheet, range.Row, range.Column);
					context2 = new EvaluationContext(options as IEvaluationOptions);
					context2.IsTopLevel = isTopLevel;
					context2.Index = range.RowCount;
					context2.Count = range.ColumnCount;
					context2.CurrentRow = row - range.Row;
					context2.CurrentColumn = column - range.Column;
				}
				else
				{
					options.SetFormula(sheet, row, column);
					context2 = new EvaluationContext(options as IEvaluationOptions);
					context2.IsTopLevel = isTopLevel;
				}
				bool createdRequest2 = false;
				bool lockTaken2 = false;
				if (isThreadSafe)
				{
					if (request == null)
					{
						request = new CalcRequest(context2.Sheet, row, column, range);
						createdRequest2 = true;
					}
					request.Scope = this;
					context2.Result = request;
				}
				try
				{
					if (isThreadSafe)
					{
						System.Threading.Monitor.Enter(request, ref lockTaken2);
					}
					Calculate(request, true);
					RangeReference result2 = RootNode.Resolve(context2);
					if (request != null && !request.Precedent.n)
					{
						isPending = true;
						if (createdRequest2)
						{
							context2.Sheet.Workbook.Names.je(new FormulaCalcItem(request, this, false));
						}
					}
					return ToCalcValue(result2, context2);
				}
				finally
				{
					if (lockTaken2)
					{
						System.Threading.Monitor.Exit(request);
					}
				}
			}
			finally
			{
				Options = optionsStack.Pop();
				if (options.Workbook3 != null)
				{
					Calculate(null, false);
				}
				isEvaluating = false;
			}
		}

		/// <summary>
		/// Reduces a reference to one value. An error already on the state wins and is returned
		/// alone. A whole-span reference gets #CALC set on it before evaluating. More than one area
		/// puts #VALUE on the state, and a null reference gives the default CalcValue.
		/// </summary>
		private static CalcValue ToCalcValue(RangeReference reference, ICalcState state)
		{
			if (state.Error != 0)
			{
				CalcValue result = default(CalcValue);
				result.Error = state.Error;
				return result;
			}
			if (reference != null)
			{
				if (reference.IsWhole)
				{
					reference.OnSetError(CalcError.Calc);
				}
				else if (reference.AreaCount > 1)
				{
					state.Error = CalcError.Value;
				}
				return reference.Evaluate(state);
			}
			return default(CalcValue);
		}

		/// <summary>
		/// Rebuilds options from the given sheet's workbook when the name of the options' Workbook3
		/// is no longer found among that workbook's sheets; a null Workbook3 or name keeps the
		/// current options.
		/// </summary>
		private void EnsureSnapshot(IWorksheet3 sheet)
		{
			if (options.Workbook3 != null && options.Workbook3.Name != null && sheet.Workbook.Sheets[options.Workbook3.Name] == null)
			{
				options = sheet.Workbook.CreateSnapshot();
				options.Kind = kind;
			}
		}

		/// <summary>
		/// Evaluates the root for a caller's state with a guard against self-recursion. For a
		/// formula with a package reader that is not a LAMBDA, a nested call at the same sheet
		/// name, column and depth as the last recorded call returns #NAME, both on the state and as
		/// the result, instead of recursing.
		/// </summary>
		public RangeReference EvaluateRecursive(ICalcState state)
		{
			if (packageReader != null && !isLambda)
			{
				if (recursionDepth > 0 && lastSheetName != null && state.Sheet.Name == lastSheetName && state.Column == lastColumn && state.Depth == lastDepth)
				{
					state.Error = CalcError.Name;
					CellRange4 error = new CellRange4(state.Options, true);
					error.OnSetError(CalcError.Name);
					return error;
				}
				lastSheetName = state.Sheet.Name;
				lastColumn = state.Column;
				lastDepth = state.Depth;
			}
			recursionDepth++;
			try
			{
				return RootNode.Resolve(state);
			}
			finally
			{
				recursionDepth--;
			}
		}

		/// <summary>
		/// Computes the cells of several ranges in place. In thread-safe mode it only queues dirty
		/// cells. Otherwise it is not re-entrant, and it applies each range's share of the cells to
		/// the options before computing them batch by batch.
		/// </summary>
		public void CalculateRanges(IWorksheet3 sheet, System.Collections.Generic.IEnumerable<CellRange5> ranges, CalcOperand cells)
		{
			if (isThreadSafe)
			{
				RecalculateCells(sheet, cells);
				return;
			}
			if (isEvaluating)
			{
				throw new System.InvalidOperationException();
			}
			isEvaluating = true;
			// Reassigning the same options re-runs the setter, rewiring every snapshot reference
			// and entry to it.
			Options = options;
			try
			{
				foreach (CellRange5 item in ranges)
				{
					// Ranges for which cells.r returns false are skipped; the others take a copy
					// of the cells from aa(), narrowed by q to that range.
					if (!cells.r(item))
					{
						continue;
					}
					CalcOperand part = cells.aa();
					part.q(item);
					options.Apply(sheet, item, part);
					Calculate(null, true);
					int num = 0;
					// Each pass sets Offset from the current Dimensions and then computes cells
					// from Extent up to that Offset; the loop continues while options.IsHidden
					// holds for the latest value.
					while (options.IsHidden(num))
					{
						num = options.Dimensions.iuy;
						options.Offset = num - options.Dimensions.iux + options.Extent;
						CalculateCells();
					}
				}
			}
			finally
			{
				isEvaluating = false;
			}
		}

		/// <summary>
		/// Computes a block of cells in batches. The first Calculate is forced and later ones are
		/// not. Each batch ends at the end of the bound row span, clamped to Dimensions.iuy. For
		/// example, span end 25, MaxRows 10 and Extent 0 give Offset 15, so CalculateCells covers
		/// cells 0 to 14.
		/// </summary>
		public void CalculateRange(IWorksheet3 sheet, CalcOperand cells)
		{
			if (isThreadSafe)
			{
				RecalculateCells(sheet, cells);
				return;
			}
			if (isEvaluating)
			{
				throw new System.InvalidOperationException();
			}
			isEvaluating = true;
			Options = options;
			try
			{
				options.SetFormula(sheet, cells);
				bool levelZero = true;
				int num = 0;
				while (options.IsHidden(num))
				{
					IndexSpan span = Calculate(null, levelZero);
					levelZero = false;
					if (span.iuy > options.Dimensions.iuy)
					{
						span.iuy = options.Dimensions.iuy;
					}
					num = span.iuy;
					options.Offset = num - options.MaxRows + options.Extent;
					CalculateCells();
				}
			}
			finally
			{
				isEvaluating = false;
			}
		}

		/// <summary>
		/// Queues every cell covered by the runs and their spans that is still Dirty, rather than
		/// computing it. For each run, i goes from ivk up to but not including ivl; for each span,
		/// j goes from iux up to but not including iuy.
		/// </summary>
		public static void RecalculateCells(IWorksheet3 sheet, CalcOperand cells)
		{
			foreach (CellRun item in cells)
			{
				for (int i = item.ivk; i < item.ivl; i++)
				{
					foreach (IndexSpan item2 in item.e)
					{
						for (int j = item2.iux; j < item2.iuy; j++)
						{
							StackPosition position = sheet.GetCell(j, i);
							// Only cells still marked Dirty (not calculated) are queued, so already
							// computed or pending cells are not queued again.
							if (sheet.GetStyle(position.Column, position.Offset).State == CalcState.Dirty)
							{
								sheet.Workbook.Names.go(position);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Computes each cell from options.Extent up to but not including options.Offset. A cell
		/// already Valid or Interative is skipped. Every other cell is marked Calculating,
		/// evaluated between BeginEvaluation and EndEvaluation, and then written unless the builder
		/// left it Interative. After each cell, the position advances through Index3 for array
		/// formulas and through MaxColumns otherwise.
		/// </summary>
		private void CalculateCells()
		{
			CellValue3[] cells = options.Names;
			int num = options.Extent;
			int end = options.Offset;
			FeatureBuilder builder = options.Workbook.Names as FeatureBuilder;
			// A numeric root outside a dynamic array takes the ToNumber path, which writes a
			// number or an error without resolving a reference.
			if (RootNode.Kind == ValueTypes.Number && Kind != FormulaKind.DynamicArray)
			{
				while (num < end)
				{
					if (cells[num].State != CalcState.Valid && cells[num].State != CalcState.Interative)
					{
						// Marking the cell Calculating before evaluation means a re-entrant read
						// can see it is in progress.
						cells[num].State = CalcState.Calculating;
						builder.BeginEvaluation();
						EvaluationContext context = new EvaluationContext(Options);
						double value = RootNode.ToNumber(context);
						ApplyCalcState(cells, num, builder);
						builder.EndEvaluation();
						if (cells[num].State != CalcState.Interative)
						{
							if (context.Error != 0)
							{
								cells[num].SetError(context.Error);
							}
							else
							{
								cells[num].SetNumber(value);
							}
						}
					}
					if (kind == FormulaKind.ArrayFormula)
					{
						options.Index3++;
					}
					else
					{
						options.MaxColumns++;
					}
					num++;
				}
				return;
			}
			while (num < end)
			{
				if (cells[num].State != CalcState.Valid && cells[num].State != CalcState.Interative)
				{
					cells[num].State = CalcState.Calculating;
					builder.BeginEvaluation();
					EvaluationContext context2 = new EvaluationContext(Options);
					RangeReference result = RootNode.Resolve(context2);
					result.Evaluate(context2);
					ApplyCalcState(cells, num, builder);
					builder.EndEvaluation();
					if (cells[num].State != CalcState.Interative)
					{
						// Dynamic-array cells with a holder receive a whole grid through
						// ApplyStyle, and an error becomes a 1x1 grid holding it. Without a
						// holder, a result larger than one cell becomes #SPILL, and a single cell
						// is written directly.
						if (Kind == FormulaKind.DynamicArray)
						{
							if (cells[num].holder != null)
							{
								CellGrid3 grid = null;
								if (context2.Error != 0)
								{
									int rows = 1;
									int columns = 1;
									CalcValue defaultValue = default(CalcValue);
									grid = new CellGrid3(rows, columns, defaultValue, ZOrderMode.Default, PoolMode.None);
									CalcValue errorValue = default(CalcValue);
									errorValue.Error = context2.Error;
									CalcValue firstValue = errorValue;
									grid[0, 0] = firstValue;
								}
								else
								{
									grid = ArrayResultFixer.ResolveUserDefinedFunctions(result.GetArea(0, PoolMode.None), context2.Sheet, true);
								}
								CellValue3 cell = cells[num];
								context2.Sheet.ApplyStyle(context2.Column, context2.Depth, num, cell, grid);
							}
							else if (context2.Error != 0)
							{
								cells[num].SetError(context2.Error);
							}
							else if (result.RowCount > 1 || result.ColumnCount > 1)
							{
								cells[num].SetError(CalcError.Spill);
							}
							else
							{
								result.Evaluate(context2).WriteValue(ref cells[num], context2);
							}
						}
						else if (context2.Error != 0)
						{
							cells[num].SetError(context2.Error);
						}
						else
						{
							result.Evaluate(context2).WriteValue(ref cells[num], context2);
						}
					}
				}
				if (kind == FormulaKind.ArrayFormula)
				{
					options.Index3++;
				}
				else
				{
					options.MaxColumns++;
				}
				num++;
			}
		}

		/// <summary>
		/// Copies the builder's mode onto the cell: Circle becomes CalcState.Circle and Iterative
		/// becomes CalcState.Interative; any other mode leaves the state as it is.
		/// </summary>
		private static void ApplyCalcState(CellValue3[] cells, int index, FeatureBuilder builder)
		{
			if (builder.EvaluationMode == CalcOptions.Circle)
			{
				cells[index].State = CalcState.Circle;
			}
			else if (builder.EvaluationMode == CalcOptions.Iterative)
			{
				cells[index].State = CalcState.Interative;
			}
		}

		/// <summary>
		/// Rebinds the entries when forced and returns the intersection of all the row spans the
		/// dependencies cover. The result starts at iux 0 and iuy int.MaxValue, then takes the
		/// largest start and smallest end. For example, spans (2, 10) and (5, 8) give (5, 8). The
		/// visited set carries across nested GetBoundRows calls, so formulas bound to each other in
		/// a cycle are not entered twice.
		/// </summary>
		public IndexSpan Calculate(CalcRequest request, bool force, WorkbookContext3 context = null, System.Collections.Generic.HashSet<Formula2> visited = null)
		{
			if (visited == null)
			{
				visited = new System.Collections.Generic.HashSet<Formula2>();
			}
			visited.Add(this);
			bool sheetChanged = options.Workbook3.Index != lastSheetIndex;
			bool limitChanged = options.Limit != lastLimit;
			// A change of sheet index or limit since the last call forces a rebind and a full
			// ToRange.
			force = (force || sheetChanged || limitChanged);
			WorkbookContext3 workbookContext = context;
			// A package reader that is a WorkbookContext3 takes precedence over the context passed
			// in.
			if (packageReader is WorkbookContext3)
			{
				workbookContext = (packageReader as WorkbookContext3);
			}
			if ((force || sheetChanged) && Dependencies.entries != null)
			{
				System.Collections.Generic.Dictionary<string, Formula2> value = null;
				// The request's scopeMap can supply formulas per name for this formula; such
				// bindings win over workbook lookup.
				if (request != null)
				{
					request.scopeMap.TryGetValue(this, out value);
				}
				CalcEntry[] entries = Dependencies.entries;
				foreach (CalcEntry entry in entries)
				{
					// Entries with a prefix are never rebound here, nor do they narrow the span
					// below.
					if (!entry.HasPrefix)
					{
						if (value != null && value.TryGetValue(entry.Name, out Formula2 formula))
						{
							entry.BindFormula(formula);
						}
						else
						{
							ResolveName(entry, workbookContext);
						}
					}
				}
			}
			IndexSpan result = new IndexSpan
			{
				iuy = int.MaxValue
			};
			RangeReference[] values = Dependencies.values;
			foreach (RangeReference reference in values)
			{
				IndexSpan span = reference.ToRange(force);
				if (result.iux < span.iux)
				{
					result.iux = span.iux;
				}
				if (result.iuy > span.iuy)
				{
					result.iuy = span.iuy;
				}
			}
			CalcEntry[] entries2 = Dependencies.entries;
			foreach (CalcEntry entry2 in entries2)
			{
				if (!entry2.HasPrefix && (entry2.BoundFormula == null || !visited.Contains(entry2.BoundFormula)))
				{
					IndexSpan span2 = entry2.GetBoundRows(request, force, workbookContext, visited);
					if (result.iux < span2.iux)
					{
						result.iux = span2.iux;
					}
					if (result.iuy > span2.iuy)
					{
						result.iuy = span2.iuy;
					}
				}
			}
			// allAbsolute ends true only if every cell of every reference is absolute, so a
			// formula with no references counts as absolute.
			allAbsolute = true;
			RangeReference[] values2 = Dependencies.values;
			foreach (RangeReference reference2 in values2)
			{
				System.Collections.Generic.IEnumerable<CellReference> cells = reference2.Cells;
				foreach (CellReference cell in cells)
				{
					if (!cell.IsAbsolute)
					{
						allAbsolute = false;
						break;
					}
				}
				if (!allAbsolute)
				{
					break;
				}
			}
			if (sheetChanged)
			{
				isStable = (allAbsolute && referenceAxes == ReferenceAxis.None && !isLambda);
				if (isStable)
				{
					CalcEntry[] entries3 = Dependencies.entries;
					foreach (CalcEntry entry3 in entries3)
					{
						if (!entry3.IsBindingStable)
						{
							isStable = false;
							break;
						}
					}
				}
			}
			// Recording the sheet index and limit lets the next call detect a change.
			lastSheetIndex = options.Workbook3.Index;
			lastLimit = options.Limit;
			return result;
		}

		/// <summary>
		/// Binds an entry to what its name denotes. A positive workbook index is resolved as a
		/// sheet reference in another workbook, and an invalid one gives #REF. Otherwise the name
		/// is looked up: first on the named sheet, in the workbook names for index 0, and otherwise
		/// in the local scope and then the workbook names. A missing name binds a #NAME error
		/// range.
		/// </summary>
		public void ResolveName(CalcEntry entry, WorkbookContext3 context = null)
		{
			object obj = null;
			bool valueOrDefault = false;
			if (entry.WorkbookIndex > 0)
			{
				CellReference reference = options.Workbook.CreateSheetRef(entry.WorkbookIndex, entry.SheetName, entry.Name);
				if (reference.IsInvalid)
				{
					CellRange4 refError = new CellRange4(null, true);
					refError.OnSetError(CalcError.Ref);
					obj = refError;
				}
				else
				{
					obj = options.Workbook.RemoveSheet(reference, false);
				}
			}
			else
			{
				CellFormat5 name = null;
				IFormulaContext owner = null;
				if (!string.IsNullOrEmpty(entry.SheetName))
				{
					IWorksheet3 sheet = options.Workbook.Sheets[entry.SheetName];
					if (sheet != null)
					{
						name = sheet.dl.ex(entry.Name);
						owner = sheet.dl;
					}
				}
				else if (entry.WorkbookIndex == 0)
				{
					name = options.Workbook.Names.ex(entry.Name);
				}
				else if (packageReader != null)
				{
					if (entry.SheetName == string.Empty)
					{
						if (context != null)
						{
							name = context.ex(entry.Name);
							owner = context;
						}
						else
						{
							name = options.Workbook3.dl.ex(entry.Name);
							owner = options.Workbook3.dl;
						}
						if (name == null)
						{
							name = options.Workbook.Names.ex(entry.Name);
							owner = null;
						}
					}
					else
					{
						name = options.Workbook.Names.ex(entry.Name);
					}
				}
				else
				{
					name = options.Workbook3.dl.ex(entry.Name);
					owner = options.Workbook3.dl;
					if (name == null)
					{
						name = options.Workbook.Names.ex(entry.Name);
						owner = null;
					}
				}
				if (name != null)
				{
					obj = name.Extra;
					// Stability is worked out once per name and cached in IsChecked. Names found
					// stable are bound as a Clone of their formula, and names in a cycle bind the
					// shared formula.
					if (!name.IsChecked.HasValue)
					{
						IFormulaContext nameOwner = owner;
						CellFormat5 checkedName = name;
						IFormulaContext fallback = context ?? options.Workbook3.dl;
						ResolveNameStability(nameOwner, checkedName, fallback, options.Workbook, null);
					}
					valueOrDefault = name.IsChecked.GetValueOrDefault();
				}
			}
			if (obj != null)
			{
				if (obj is RangeReference)
				{
					// Ranges are bound as a copy, so the entry's binding is a separate object from
					// the name's own range.
					entry.BindRange(((RangeReference)obj).Copy());
				}
				else if (obj is Formula2 formula)
				{
					if (valueOrDefault)
					{
						formula = formula.Clone();
					}
					entry.BindFormula(formula);
				}
			}
			else
			{
				CellRange4 nameError = new CellRange4(null, true);
				nameError.OnSetError(CalcError.Name);
				entry.BindRange(nameError);
			}
		}

		/// <summary>
		/// Finds a name by the same scoping rules as ResolveName, for use while checking stability.
		/// A positive workbook index, or a sheet not found, gives null. owner is set only for a
		/// sheet-level hit or a scope hit, and is null when the name comes from the workbook names.
		/// </summary>
		private static CellFormat5 FindName(string name, string sheetName, int workbookIndex, IFormulaContext scope, IWorkbookModel2 workbook, out IFormulaContext owner)
		{
			owner = null;
			if (workbookIndex > 0)
			{
				return null;
			}
			CellFormat5 result = null;
			if (!string.IsNullOrEmpty(sheetName))
			{
				IWorksheet3 sheet = workbook.Sheets[sheetName];
				if (sheet == null)
				{
					return null;
				}
				result = sheet.dl.ex(name);
				if (result != null)
				{
					owner = sheet.dl;
				}
			}
			else if (workbookIndex == 0)
			{
				result = workbook.Names.ex(name);
			}
			else if (sheetName == string.Empty)
			{
				result = scope.ex(name);
				owner = scope;
				if (result == null)
				{
					result = workbook.Names.ex(name);
					owner = null;
				}
			}
			else
			{
				result = workbook.Names.ex(name);
			}
			return result;
		}

		/// <summary>
		/// Walks depth-first through every name and unknown function referenced by a name's
		/// formula, to decide IsChecked. The key is the name's FontName, qualified as
		/// SheetName!FontName when it has an owner. A key seen again in the same walk is set to
		/// false. For example, with A referring to B and B referring to A, the walk A, B, A sets A
		/// to false, B is then set to true, and A stays false.
		/// </summary>
		private static void ResolveNameStability(IFormulaContext owner, CellFormat5 name, IFormulaContext fallback, IWorkbookModel2 workbook, System.Collections.Generic.HashSet<string> visited)
		{
			string text = null;
			text = ((owner == null) ? name.FontName : (owner.SheetName + "!" + name.FontName));
			if (visited == null)
			{
				visited = new System.Collections.Generic.HashSet<string>();
			}
			if (visited.Contains(text))
			{
				name.IsChecked = false;
				return;
			}
			visited.Add(text);
			IFormulaContext scope = owner ?? fallback;
			foreach (NameToken item in (name.Value as FormulaArrayContext).GetNodes<NameToken>())
			{
				CellFormat5 found = FindName(item.Name, item.SheetName, item.WorkbookIndex, scope, workbook, out IFormulaContext foundOwner);
				if (found != null && !found.IsChecked.HasValue)
				{
					ResolveNameStability(foundOwner, found, scope, workbook, visited);
				}
			}
			// Functions without attributes are looked up as names, using the token's SheetIndex as
			// the workbook index and no sheet name.
			foreach (FunctionToken item2 in (name.Value as FormulaArrayContext).GetNodes<FunctionToken>())
			{
				if (item2.Attributes == null)
				{
					CellFormat5 found2 = FindName(item2.FunctionName, null, item2.SheetIndex, scope, workbook, out IFormulaContext foundOwner2);
					if (found2 != null && !found2.IsChecked.HasValue)
					{
						ResolveNameStability(foundOwner2, found2, scope, workbook, visited);
					}
				}
			}
			// A name not already marked false by a cycle is marked true.
			if (!name.IsChecked.HasValue)
			{
				name.IsChecked = true;
			}
		}
	}
}
