/*
 * Wraps a formula function's arguments as a list of Operand objects and converts any one of them
 * on demand into a range, cell value, number, text or logical value for a calculation state.
 * ParamList builds its items from plain CLR values or from the argument descriptors of a function
 * invoker, and marks invoker-supplied values as cached. It hands its call context to every
 * non-null item so each operand can reach the evaluation options. The Operand subclasses hold a
 * constant, a range, or a formula string evaluated through a resolver, and they report errors by
 * setting the error on the calculation state. RootContext and StubSheet supply a default context
 * when no call info is given, and ExtendedRef and NameRef are small records that can clone
 * themselves.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using GrapeCity.Documents.Excel.Resources;

    /// <summary>
    /// 计算引擎中多个相邻公式组成的集合类型。
    /// </summary>
    internal partial class ParamList : IEvaluationContext
    {
        /// <summary>
        /// Call context shared with the items. The values-based constructor falls back to a
        /// RootContext, so this field is never null after that constructor runs; the list-based
        /// constructor stores whatever it is given.
        /// </summary>
        private IFunctionCallInfo callInfo;

        /// <summary>
        /// 动态数组标记。
        /// </summary>
        private bool isInArray;

        /// <summary>
        /// 取得集合中的公式数。
        /// </summary>
        public int Depth
        {
            get
            {
                // Null slots count too, so a null values array still gives a Depth of 1.
                return this.items.Count;
            }
        }

        /// <summary>
        /// 取得所有公式。
        /// </summary>
        public IEnumerable<Operand> Items
        {
            get
            {
                return this.items;
            }
        }

        public IFunctionCallInfo CallInfo
        {
            get
            {
                return callInfo;
            }
            set
            {
                // The new context is copied onto every non-null operand so that each operand's
                // Model reads the same options as this list; a ReferenceOperand also re-owns its
                // range to the new options.
                callInfo = value;
                foreach (Operand j in this.items)
                {
                    if (j != null)
                    {
                        j.Context = value;
                    }
                }
            }
        }

        public FormulaKind Kind
        {
            get
            {
                // Requires CallInfo to be set; Culture, Scope and Settings depend on it in the
                // same way, through CallInfo.Options.
                return this.CallInfo.Kind;
            }
        }

        public FormatContext Culture
        {
            get
            {
                return this.Settings.Culture;
            }
        }

        public IIndexedValues Scope
        {
            get
            {
                return this.Settings.Scope;
            }
        }

        /// <summary>
        /// 取得用于公式单元格的<see cref="IEvaluationOptions"/>实例。
        /// </summary>
        public IEvaluationOptions Settings
        {
            get
            {
                return this.CallInfo.Options;
            }
        }

        public bool IsInArray
        {
            get
            {
                return this.isInArray;
            }
            set
            {
                this.isInArray = value;
            }
        }

        /// <summary>
        /// Passes a null call info, so the main constructor substitutes a RootContext with a
        /// StubSheet as options.
        /// </summary>
        public ParamList(IFunctionInvoker invoker, params object[] values)
            : this(null, invoker, values)
        {
        }

        /// <summary>
        /// Filled by the values-based constructor; the list-based constructor replaces it with the
        /// caller's own list, so later changes through either reference are seen by both.
        /// </summary>
        private readonly List<Operand> items = new List<Operand>();

        public ParamList(IFunctionCallInfo callInfo, IFunctionInvoker invoker, params object[] values)
        {
            this.callInfo = callInfo;
            if (this.callInfo == null)
            {
                // Guarantees that Options is available to the CellRange4 instances built below for
                // array inputs.
                this.callInfo = new RootContext();
            }

            if (values == null)
            {
                // A single null slot lets FillFromSource try to fill position 0 from the invoker.
                this.items.Add(null);
            }
            else
            {
                // Each value is mapped by its runtime type, in the order tested. For example, 3
                // (an int) becomes NumberOperand(3.0), "abc" becomes a TextOperand, and null
                // leaves an empty slot. Types not listed, such as decimal, short or sbyte, throw
                // ArgumentException.
                foreach (object k in values)
                {
                    if (k is RangeReference)
                    {
                        this.items.Add(new ReferenceOperand(k as RangeReference));
                    }
                    else if (k is string)
                    {
                        this.items.Add(new TextOperand((string)k));
                    }
                    else if (k is bool)
                    {
                        this.items.Add(new LogicalOperand((bool)k));
                    }
                    else if (k is CalcError)
                    {
                        this.items.Add(new ErrorOperand((CalcError)k));
                    }
                    else if (k is int || k is double || k is float || k is long || k is byte || k is uint || k is ushort)
                    {
                        this.items.Add(new NumberOperand(((IConvertible)k).ToDouble(null)));
                    }
                    else if (k is double[,])
                    {
                        // A two-dimensional double array is wrapped as a constant area range, so
                        // the function sees it as an array argument rather than as a number.
                        CellRange4 l = new CellRange4(this.callInfo.Options, true);
                        l.SetNumbers(k as double[,]);
                        this.items.Add(new ReferenceOperand(l));
                    }
                    else if (k is CellGrid3)
                    {
                        CellRange4 m = new CellRange4(this.callInfo.Options, true);
                        m.OnSetArea(k as CellGrid3);
                        this.items.Add(new ReferenceOperand(m));
                    }
                    else if (k == null)
                    {
                        this.items.Add(null);
                    }
                    else
                    {
                        throw new ArgumentException("Invalid value type in values array.", "values");
                    }
                }
            }

            // Invoker values are pulled in before contexts are assigned, so operands created from
            // invoker arguments also receive the call context in the loop below.
            this.FillFromSource(invoker);
            foreach (Operand j in this.items)
            {
                if (j != null)
                {
                    j.Context = this.callInfo;
                }
            }
        }

        /// <summary>
        /// 用一组表达式生成集合。
        /// </summary>
        public ParamList(IFunctionCallInfo callInfo, List<Operand> values)
        {
            this.items = values;
            this.CallInfo = callInfo;
        }

        /// <summary>
        /// Slots that are null or already cached are cleared and refilled from
        /// invoker.GetArgument(i), while operands passed directly to the constructor are kept. For
        /// example, with values {5, null} and an invoker reporting 3 arguments, slot 0 keeps
        /// NumberOperand(5), slot 1 is read from argument 1, and a third slot is appended from
        /// argument 2.
        /// </summary>
        public void FillFromSource(IFunctionInvoker invoker)
        {
            for (int i = 0; i < this.Depth; i++)
            {
                if (this.items[i] == null || this.items[i].IsCached)
                {
                    // The slot is cleared before any lookup, so a cached operand is dropped even
                    // when the invoker is null or returns no descriptor for this index.
                    this.items[i] = null;
                    if (invoker != null)
                    {
                        ParameterDescriptor cell = invoker.GetArgument(i);
                        if (cell != null)
                        {
                            Operand v = null;
                            object val = cell.Value;
                            if (val != null)
                            {
                                // The casts unbox directly, so Value must already be exactly the
                                // CLR type that the declared type names, for example a boxed
                                // double for Number.
                                switch (cell.Type)
                                {
                                    case ExpectedValueTypes.Number:
                                        v = new NumberOperand((double)val);
                                        break;
                                    case ExpectedValueTypes.Text:
                                        v = new TextOperand((string)val);
                                        break;
                                    case ExpectedValueTypes.Logical:
                                        v = new LogicalOperand((bool)val);
                                        break;
                                    case ExpectedValueTypes.Element:
                                        // An Element value carries its own kind; kinds other than
                                        // the four handled leave v null, and the slot becomes an
                                        // EmptyOperand.
                                        CalcValue e = (CalcValue)val;
                                        switch (e.Kind)
                                        {
                                            case CellValueType2.Number:
                                                v = new NumberOperand(e.Number);
                                                break;
                                            case CellValueType2.Text:
                                                v = new TextOperand(e.Text);
                                                break;
                                            case CellValueType2.Logical:
                                                v = new LogicalOperand(e.Logical);
                                                break;
                                            case CellValueType2.Error:
                                                v = new ErrorOperand(e.Error);
                                                break;
                                        }
                                        break;
                                }
                            }

                            // Whenever a descriptor exists, the slot ends up with an operand: a
                            // null value or an unhandled type becomes EmptyOperand.
                            if (v == null)
                                v = new EmptyOperand();
                            // Marks the operand as invoker-supplied, so IsOmitted reports false
                            // for it and the next FillFromSource call replaces it again.
                            v.IsCached = true;
                            this.items[i] = v;
                        }
                    }
                }
            }

            // Element-wise invokers are not extended. Otherwise, every index from Depth up to
            // GetArgCount gets a slot; here the descriptor is read without a null test, so each
            // such index must return one.
            if (invoker != null && !invoker.IsElementWise && this.Depth < invoker.GetArgCount())
            {
                for (int j = this.Depth; j < invoker.GetArgCount(); j++)
                {
                    // The placeholder makes index j valid before the assignment at the end of the
                    // iteration.
                    this.items.Add(null);
                    object val = invoker.GetArgument(j).Value;
                    Operand v = null;
                    if (val != null)
                    {
                        switch (invoker.GetArgument(j).Type)
                        {
                            case ExpectedValueTypes.Number:
                                v = new NumberOperand((double)val);
                                break;
                            case ExpectedValueTypes.Text:
                                v = new TextOperand((string)val);
                                break;
                            case ExpectedValueTypes.Logical:
                                v = new LogicalOperand((bool)val);
                                break;
                            case ExpectedValueTypes.Element:
                                CalcValue e = (CalcValue)val;
                                switch (e.Kind)
                                {
                                    case CellValueType2.Number:
                                        v = new NumberOperand(e.Number);
                                        break;
                                    case CellValueType2.Text:
                                        v = new TextOperand(e.Text);
                                        break;
                                    case CellValueType2.Logical:
                                        v = new LogicalOperand(e.Logical);
                                        break;
                                    case CellValueType2.Error:
                                        v = new ErrorOperand(e.Error);
                                        break;
                                }
                                break;
                        }
                    }

                    if (v == null)
                        v = new EmptyOperand();
                    v.IsCached = true;
                    this.items[j] = v;
                }
            }
        }

        /// <summary>
        /// Returns the tail of this list starting at index. For example, Depth 4 and Nest(1) give 3
        /// items, and an index at or past Depth gives an empty list. The Operand objects are
        /// shared, not copied, so assigning CallInfo on the nested list rewrites Context on the
        /// same operands this list holds.
        /// </summary>
        public IEvaluationContext Nest(int index)
        {
            List<Operand> list = new List<Operand>();
            for (int i = index; i < this.Depth; i++)
            {
                list.Add(this.items[i]);
            }

            return new ParamList(this.CallInfo, list)
            {
                CallInfo = this.CallInfo
            };
        }

        /// <summary>
        /// 取得从index开始的包含所有公式的结果的数组。
        /// </summary>
        public RangeReference[] GetValues(ICalcState calc, int index)
        {
            // Returns null rather than an empty array when nothing lies at or after index.
            if (index >= this.Depth)
                return null;

            // With Depth 3 and index 1, the array has length 2: rs[0] comes from item 1 and rs[1]
            // from item 2.
            RangeReference[] rs = new RangeReference[this.Depth - index];
            for (int i = index; i < this.Depth; i++)
            {
                rs[i - index] = this.GetValue(calc, i);
            }
            return rs;
        }

        /// <summary>
        /// 取得指定坐标的公式的结果。
        /// </summary>
        public RangeReference GetValue(ICalcState calc, int index)
        {
            // An empty slot yields null, which GetValues stores as a null element.
            if (this.items[index] == null)
                return null;

            // When the state already carries an error, the operand is resolved between two Push
            // calls and the earlier error is written back afterward, so whatever error the operand
            // sets does not replace it. This path returns the result without the sheet-name check
            // below. GetReferences, GetCellInfo, GetNumber, GetText and GetFlag follow the same
            // pattern.
            if (calc.Error != CalcError.None)
            {
                CalcError ce = calc.Error;
                calc.Push();
                RangeReference v = this.items[index].Resolve(calc);
                calc.Push();
                calc.Error = ce;
                return v;
            }

            RangeReference r = this.items[index].Resolve(calc);
            if (r != null)
            {
                // Each cell reference with SheetIndex 0 must name a sheet that FindSheet can
                // locate. SheetName is checked first; LastSheetName is checked only when SheetName
                // is empty. A missing sheet sets #REF on the state and returns a constant #REF
                // range in place of the reference.
                foreach (CellReference reference in r.Cells)
                {
                    if (reference.SheetIndex == 0)
                    {
                        if (!string.IsNullOrEmpty(reference.SheetName))
                        {
                            if (calc.Sheet.Workbook.FindSheet(reference.SheetName, true) != null)
                                continue;
                            calc.Error = CalcError.Ref;
                            CellRange4 mResult = new CellRange4(calc.Options, true);
                            mResult.OnSetError(CalcError.Ref);
                            return mResult;
                        }
                        else if (!string.IsNullOrEmpty(reference.LastSheetName))
                        {
                            if (calc.Sheet.Workbook.FindSheet(reference.LastSheetName, true) == null)
                            {
                                calc.Error = CalcError.Ref;
                                CellRange4 mResult = new CellRange4(calc.Options, true);
                                mResult.OnSetError(CalcError.Ref);
                                return mResult;
                            }
                        }
                    }
                }
            }

            // Results without an owner are attached to this list's options; an owner that is
            // already set is left alone.
            if (r != null && r.Owner == null)
                r.Owner = this.Settings;
            return r;
        }

        /// <summary>
        /// 取得指定坐标的公式的结果。
        /// </summary>
        public IEnumerable<CellReference> GetReferences(ICalcState calc, int index)
        {
            // A null slot returns null without touching the state; any other operand goes through
            // GetRefs, which sets an error when the result is not a reference.
            if (this.items[index] == null)
                return null;
            if (calc.Error != CalcError.None)
            {
                CalcError ce = calc.Error;
                calc.Push();
                IEnumerable<CellReference> v = this.items[index].GetRefs(calc);
                calc.Push();
                calc.Error = ce;
                return v;
            }

            return this.items[index].GetRefs(calc);
        }

        /// <summary>
        /// 取得指定坐标的公式的结果。
        /// </summary>
        public CalcValue GetCellInfo(ICalcState calc, int index)
        {
            // Unlike GetValue and GetText, there is no null-slot test, so the slot at index must
            // hold an operand; the same holds for GetNumber and GetFlag.
            if (calc.Error != CalcError.None)
            {
                CalcError ce = calc.Error;
                calc.Push();
                CalcValue v = this.items[index].ToCellValue(calc);
                calc.Push();
                calc.Error = ce;
                return v;
            }

            return this.items[index].ToCellValue(calc);
        }

        /// <summary>
        /// 取得指定坐标的公式的结果。
        /// </summary>
        public double GetNumber(ICalcState calc, int index)
        {
            if (calc.Error != CalcError.None)
            {
                CalcError ce = calc.Error;
                calc.Push();
                double v = this.items[index].ToNumber(calc);
                calc.Push();
                calc.Error = ce;
                return v;
            }

            return this.items[index].ToNumber(calc);
        }

        /// <summary>
        /// 取得指定坐标的公式的结果。
        /// </summary>
        public string GetText(ICalcState calc, int index)
        {
            // A null slot returns null text and does not set an error.
            if (this.items[index] == null)
                return null;
            if (calc.Error != CalcError.None)
            {
                CalcError ce = calc.Error;
                calc.Push();
                string v = this.items[index].ToText(calc);
                calc.Push();
                calc.Error = ce;
                return v;
            }

            return this.items[index].ToText(calc);
        }

        /// <summary>
        /// 取得指定坐标的公式的结果。
        /// </summary>
        public bool GetFlag(ICalcState calc, int index)
        {
            if (calc.Error != CalcError.None)
            {
                CalcError ce = calc.Error;
                calc.Push();
                bool v = this.items[index].ToLogical(calc);
                calc.Push();
                calc.Error = ce;
                return v;
            }

            return this.items[index].ToLogical(calc);
        }

        /// <summary>
        /// True for operands that are not marked cached, which are the ones passed directly to a
        /// constructor. False for invoker-supplied operands and for EmptyOperand. The slot must be
        /// non-null.
        /// </summary>
        public bool IsOmitted(int index)
        {
            return !this.items[index].IsCached;
        }

        public bool IsMissing(int index)
        {
            // Reads the IsNamed flag of the operand at index; the slot must be non-null.
            return this.items[index].IsNamed;
        }
    }

    // 公式类。
    internal abstract class Operand
    {
        /// <summary>
        /// Base operand: every conversion returns a neutral default (null, 0, false, empty text, no
        /// error) unless a subclass overrides it. Model reads Options through Context, so an
        /// operand needs a context before any subclass that builds a range can resolve.
        /// </summary>
        private IFunctionCallInfo context;
        private bool isEnabled;
        private Stack<Dictionary<string, RangeReference>> scopes;

        public IEvaluationOptions Model
        {
            get
            {
                // Requires Context to be set; ParamList constructors and the CallInfo setter
                // provide it.
                return this.Context.Options;
            }
        }

        public virtual IFunctionCallInfo Context
        {
            get
            {
                return this.context;
            }

            set
            {
                this.context = value;
            }
        }

        /// <summary>
        /// 命名数组的计算数据。
        /// </summary>
        public Stack<Dictionary<string, RangeReference>> Scopes
        {
            get
            {
                return this.scopes;
            }

            set
            {
                this.scopes = value;
            }
        }

        /// <summary>
        /// 判断是否可用于动态数组。
        /// </summary>
        public virtual bool CanEnable
        {
            get
            {
                return true;
            }
        }

        public virtual bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                // Enabling succeeds only when CanEnable allows it. For example, a ReferenceOperand
                // over a multi-column range stays false after IsEnabled = true.
                this.isEnabled = this.CanEnable & value;
            }
        }

        /// <summary>
        /// 取得是否有已计算的结果。
        /// </summary>
        public bool IsCached
        {
            // Set to true for values copied from an invoker and by the EmptyOperand constructor;
            // read by ParamList.IsOmitted and FillFromSource.
            get;

            set;
        }

        public ValueTypes Kind
        {
            get;

            set;
        }

        public bool IsNamed
        {
            get;

            set;
        }

        private Stack<IEvaluationContext> argumentStack;

        /// <summary>
        /// 命名数组的迭代结果。
        /// </summary>
        public Stack<IEvaluationContext> ArgumentStack
        {
            get
            {
                // Created lazily on first read, so the getter never returns null unless null was
                // assigned through the setter.
                if (this.argumentStack == null)
                    this.argumentStack = new Stack<IEvaluationContext>();
                return this.argumentStack;
            }

            set
            {
                this.argumentStack = value;
            }
        }

        private Stack<IEvaluationContext> savedStack;

        /// <summary>
        /// 命名数组的定义。
        /// </summary>
        public Stack<IEvaluationContext> SavedStack
        {
            get
            {
                return this.savedStack;
            }

            set
            {
                this.savedStack = value;
            }
        }

        private readonly int index;

        /// <summary>
        /// 解析并计算公式。
        /// </summary>
        public virtual RangeReference Resolve(ICalcState a)
        {
            // Null from Resolve makes ParamList.GetValue return null and makes GetRefs report
            // #VALUE.
            return null;
        }

        /// <summary>
        /// 解析并计算公式，如果公式的结果不是引用，则会引发#VALUE错误。
        /// </summary>
        public IEnumerable<CellReference> GetRefs(ICalcState a)
        {
            // Only reference results yield cells. A constant result that is not a single cell and
            // holds an error passes that error to the state. Anything else, including null and a
            // plain constant such as a number, sets #VALUE. Every non-reference case returns null.
            RangeReference v = this.Resolve(a);
            if (v != null && v.Kind == OperandKind.Reference)
            {
                return v.Cells;
            }
            else if (v != null && v.Kind == OperandKind.Const && !v.IsSingleCell && v.ValueType == CellValueType2.Error)
            {
                a.Error = v.ErrorValue;
            }
            else
            {
                a.Error = CalcError.Value;
            }

            return null;
        }

        /// <summary>
        /// 取得公式计算的结果。
        /// </summary>
        public virtual CalcValue ToCellValue(ICalcState a)
        {
            return default (CalcValue);
        }

        /// <summary>
        /// 取得公式计算的结果。
        /// </summary>
        public virtual double ToNumber(ICalcState a)
        {
            return 0;
        }

        /// <summary>
        /// 取得公式计算的结果。
        /// </summary>
        public virtual string ToText(ICalcState a)
        {
            return null;
        }

        /// <summary>
        /// 取得公式计算的结果。
        /// </summary>
        public virtual bool ToLogical(ICalcState a)
        {
            return false;
        }

        public virtual CalcError GetError(ICalcState a)
        {
            return CalcError.None;
        }

        /// <summary>
        /// 所有定义为具体值的名称均可使用此方法设置当前值。
        /// </summary>
        public virtual void SetArray(List<RangeReference> a)
        {
            // Each range is wrapped in its own ReferenceOperand. The ReferenceOperand constructor
            // reads r.Kind, so entries must be non-null.
            List<Operand> list = new List<Operand>();
            foreach (RangeReference value in a)
            {
                ReferenceOperand v = new ReferenceOperand(value);
                list.Add(v);
            }

            // The stack is cleared first, so after this call it holds exactly one ParamList built
            // with this operand's context, which also becomes the context of each new operand.
            this.ArgumentStack.Clear();
            this.ArgumentStack.Push(new ParamList(this.Context, list));
        }

        public virtual int ArgumentCount
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 取得公式或名称定义。
        /// </summary>
        public virtual string Label
        {
            get
            {
                return "";
            }
        }

        public virtual bool IsOptionalAt(int index)
        {
            return false;
        }

        public virtual int Index
        {
            get
            {
                return index;
            }
        }

        /// <summary>
        /// 取得或设置命名数组的新值集合。
        /// </summary>
        public virtual ParamList ArgList
        {
            get
            {
                return null;
            }

            // The base setter discards the value, and the base getter always returns null.
            set
            {
            }
        }

        public virtual IFunctionInvoker Source
        {
            get
            {
                return null;
            }

            protected set
            {
            }
        }

        public virtual bool IsVolatile()
        {
            return false;
        }

        public virtual string GetName()
        {
            return null;
        }
    }

    /// <summary>
    /// Numeric constant operand. It never sets an error, and every conversion derives from the one
    /// stored double.
    /// </summary>
    internal class NumberOperand : Operand
    {
        private readonly double value;

        public override bool CanEnable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 用一个数字初始化公式。
        /// </summary>
        public NumberOperand(double value)
        {
            this.value = value;
            this.Kind = ValueTypes.Number;
        }

        /// <summary>
        /// 取得<see cref="RangeReference"/>实例。
        /// </summary>
        public override RangeReference Resolve(ICalcState a)
        {
            // A new constant range is built on each call, so callers may change the result without
            // affecting later calls.
            CellRange4 v = new CellRange4(this.Model, true);
            v.OnSetNumber(this.value);
            return v;
        }

        /// <summary>
        /// 取得一个<see cref="CalcValue"/>值。
        /// </summary>
        public override CalcValue ToCellValue(ICalcState a)
        {
            return new CalcValue()
            {
                Number = this.value
            };
        }

        /// <summary>
        /// 取得Double值。
        /// </summary>
        public override double ToNumber(ICalcState a)
        {
            return this.value;
        }

        /// <summary>
        /// 取得字符串值。
        /// </summary>
        public override string ToText(ICalcState a)
        {
            // Formatting uses the culture of the operand's options, so the same number can yield
            // different text under different contexts.
            return ValueConverter.NumberToText(this.value, this.Model.Culture);
        }

        /// <summary>
        /// 取得逻辑值。
        /// </summary>
        public override bool ToLogical(ICalcState a)
        {
            return ValueConverter.NumberToBool(this.value);
        }

        /// <summary>
        /// 取得动态数组计算的输出错误。
        /// </summary>
        public override CalcError GetError(ICalcState a)
        {
            return CalcError.None;
        }
    }

    internal class TextOperand : Operand
    {
        /// <summary>
        /// Text constant operand. Conversion to a number or a logical value can fail, and a failure
        /// is reported through the state's error.
        /// </summary>
        private readonly string value;

        /// <summary>
        /// 用一个字符串初始化公式。
        /// </summary>
        public TextOperand(string value)
        {
            this.value = value;
            this.Kind = ValueTypes.Text;
        }

        /// <summary>
        /// 取得<see cref="RangeReference"/>实例。
        /// </summary>
        public override RangeReference Resolve(ICalcState a)
        {
            CellRange4 v = new CellRange4(this.Model, true);
            v.OnSetText(this.value);
            return v;
        }

        /// <summary>
        /// 取得一个<see cref="CalcValue"/>值。
        /// </summary>
        public override CalcValue ToCellValue(ICalcState a)
        {
            return new CalcValue()
            {
                Text = this.value
            };
        }

        /// <summary>
        /// 取得Double值。
        /// </summary>
        public override double ToNumber(ICalcState a)
        {
            CalcError ce = CalcError.None;
            // The returned value is kept even when conversion fails; the error is written to the
            // state only when the parser reports one, so an earlier error is not cleared.
            double v = ValueConverter.ParseNumberOrZero(this.value, ref ce, this.Model.Culture);
            if (ce != CalcError.None)
            {
                a.Error = ce;
            }

            return v;
        }

        /// <summary>
        /// 取得字符串值。
        /// </summary>
        public override string ToText(ICalcState a)
        {
            return this.value;
        }

        /// <summary>
        /// 取得逻辑值。
        /// </summary>
        public override bool ToLogical(ICalcState a)
        {
            CalcError ce = CalcError.None;
            // As with ToNumber, the state's error is set only on failure and is never reset here.
            bool v = ValueConverter.TextToBool(this.value, ref ce);
            if (ce != CalcError.None)
            {
                a.Error = ce;
            }

            return v;
        }

        /// <summary>
        /// 取得动态数组计算的输出错误。
        /// </summary>
        public override CalcError GetError(ICalcState a)
        {
            return CalcError.None;
        }
    }

    /// <summary>
    /// Logical constant operand. Its conversions go through ValueConverter and never set an error.
    /// </summary>
    internal class LogicalOperand : Operand
    {
        private readonly bool value;

        /// <summary>
        /// 用一个bool值初始化公式。
        /// </summary>
        public LogicalOperand(bool value)
        {
            this.value = value;
            this.Kind = ValueTypes.Logical;
        }

        /// <summary>
        /// 取得<see cref="RangeReference"/>实例。
        /// </summary>
        public override RangeReference Resolve(ICalcState a)
        {
            CellRange4 v = new CellRange4(this.Model, true);
            v.OnSetLogical(this.value);
            return v;
        }

        /// <summary>
        /// 取得一个<see cref="CalcValue"/>值。
        /// </summary>
        public override CalcValue ToCellValue(ICalcState a)
        {
            return new CalcValue()
            {
                Logical = this.value
            };
        }

        /// <summary>
        /// 取得Double值。
        /// </summary>
        public override double ToNumber(ICalcState a)
        {
            return ValueConverter.BoolToNumber(this.value);
        }

        /// <summary>
        /// 取得字符串值。
        /// </summary>
        public override string ToText(ICalcState a)
        {
            return ValueConverter.BoolToText(this.value);
        }

        /// <summary>
        /// 取得逻辑值。
        /// </summary>
        public override bool ToLogical(ICalcState a)
        {
            return this.value;
        }

        /// <summary>
        /// 取得动态数组计算的输出错误。
        /// </summary>
        public override CalcError GetError(ICalcState a)
        {
            return CalcError.None;
        }
    }

    /// <summary>
    /// Error constant operand. Each conversion writes the stored error to the state and returns a
    /// placeholder: 0, empty text, false, or an error cell value.
    /// </summary>
    internal class ErrorOperand : Operand
    {
        private readonly CalcError value;

        /// <summary>
        /// 用一个CalcError值初始化公式。
        /// </summary>
        public ErrorOperand(CalcError value)
        {
            this.value = value;
            this.Kind = ValueTypes.Error;
        }

        /// <summary>
        /// 取得<see cref="RangeReference"/>实例。
        /// </summary>
        public override RangeReference Resolve(ICalcState a)
        {
            // The error is set on the state before the error range is built, so callers that check
            // the state see the failure even if they ignore the returned range.
            a.Error = this.value;
            CellRange4 v = new CellRange4(this.Model, true);
            v.OnSetError(this.value);
            return v;
        }

        /// <summary>
        /// 取得一个<see cref="CalcValue"/>值。
        /// </summary>
        public override CalcValue ToCellValue(ICalcState a)
        {
            a.Error = this.value;
            return new CalcValue()
            {
                Error = this.value
            };
        }

        /// <summary>
        /// 取得Double值。
        /// </summary>
        public override double ToNumber(ICalcState a)
        {
            a.Error = this.value;
            return 0;
        }

        /// <summary>
        /// 取得字符串值。
        /// </summary>
        public override string ToText(ICalcState a)
        {
            a.Error = this.value;
            return string.Empty;
        }

        /// <summary>
        /// 取得逻辑值。
        /// </summary>
        public override bool ToLogical(ICalcState a)
        {
            a.Error = this.value;
            return false;
        }

        /// <summary>
        /// 取得动态数组计算的输出错误。
        /// </summary>
        public override CalcError GetError(ICalcState a)
        {
            // Unlike the conversions, this returns the error without writing it to the state.
            return this.value;
        }
    }

    // 公式集合中某个单元格的空公式。
    internal class EmptyOperand : Operand
    {
        /// <summary>
        /// Stands for an argument the invoker supplied with no usable value. It is marked cached,
        /// so IsOmitted reports false for it, and its Resolve returns null, which GetRefs turns
        /// into #VALUE.
        /// </summary>
        public EmptyOperand()
        {
            this.IsCached = true;
        }

        public override RangeReference Resolve(ICalcState a)
        {
            return null;
        }

        public override CalcValue ToCellValue(ICalcState a)
        {
            return default (CalcValue);
        }

        public override double ToNumber(ICalcState a)
        {
            return 0;
        }

        public override string ToText(ICalcState a)
        {
            return null;
        }

        public override bool ToLogical(ICalcState a)
        {
            return false;
        }

        /// <summary>
        /// 取得动态数组计算的输出错误。
        /// </summary>
        public override CalcError GetError(ICalcState a)
        {
            return CalcError.None;
        }
    }

    // 单元格引用对象封装。
    internal class ReferenceOperand : Operand
    {
        /// <summary>
        /// 用<see cref="CellGrid3"/>实例初始化公式。
        /// </summary>
        public ReferenceOperand(IEvaluationOptions context, CellGrid3 ary)
        {
            // Wraps a value grid as a constant array range owned by the given options, and always
            // marks the operand as an array.
            this.Range = new CellRange4(context, true);
            this.Range.OnSetArea(ary);
            this.Kind = ValueTypes.Array;
        }

        /// <summary>
        /// 用<see cref="RangeReference"/>初始化公式。
        /// </summary>
        public ReferenceOperand(RangeReference r)
        {
            // Reference ranges are tagged Reference, and constant ranges wider or taller than one
            // cell are tagged Array. For example, a 2x1 constant gives Array, while a 1x1 constant
            // leaves Kind at its default.
            this.Range = r;
            if (r.Kind == OperandKind.Reference)
            {
                this.Kind = ValueTypes.Reference;
            }
            else if (r.RowCount > 1 || r.ColumnCount > 1)
            {
                this.Kind = ValueTypes.Array;
            }
        }

        private RangeReference range;

        private RangeReference Range
        {
            get
            {
                return this.range;
            }

            set
            {
                this.range = value;
            }
        }

        public override bool CanEnable
        {
            get
            {
                // Only single-column ranges may be enabled through IsEnabled.
                return this.Range.IsSingleColumn;
            }
        }

        public bool IsSingleCell()
        {
            // Returns false when there are no cells or more than one cell reference. It returns
            // true when there is no reference at all, or when the single reference is one column
            // wide and spans more than one row. For example, a 5x1 reference gives true and a 1x1
            // reference gives false.
            if (this.Range.Cells == null)
            {
                return false;
            }
            if (this.Range.Cells.Count() > 1)
            {
                return false;
            }

            foreach (CellReference i in this.Range.Cells)
            {
                if (i.ColumnCount > 1)
                {
                    return false;
                }
                if (i.RowCount <= 1)
                {
                    return false;
                }
            }

            return true;
        }

        public override IFunctionCallInfo Context
        {
            get
            {
                return base.Context;
            }

            // Keeps the range owner in step with the context: a null context clears the owner,
            // otherwise the owner becomes the context's options.
            set
            {
                base.Context = value;
                if (this.Range != null)
                {
                    if (value == null)
                    {
                        this.Range.Owner = null;
                    }
                    else
                    {
                        this.Range.Owner = value.Options;
                    }
                }
            }
        }

        /// <summary>
        /// 取得<see cref="RangeReference"/>实例。
        /// </summary>
        public override RangeReference Resolve(ICalcState a)
        {
            // For cell references with SheetIndex 0, checks that the named sheet exists, in the
            // same order as ParamList.GetValue. A missing sheet sets #REF and returns a constant
            // #REF range; otherwise the stored range itself is returned, not a copy.
            foreach (CellReference reference in this.Range.Cells)
            {
                if (reference.SheetIndex == 0)
                {
                    if (!string.IsNullOrEmpty(reference.SheetName))
                    {
                        if (a.Sheet.Workbook.FindSheet(reference.SheetName, true) != null)
                            continue;
                        a.Error = CalcError.Ref;
                        CellRange4 mResult = new CellRange4(a.Options, true);
                        mResult.OnSetError(CalcError.Ref);
                        return mResult;
                    }
                    else if (!string.IsNullOrEmpty(reference.LastSheetName))
                    {
                        if (a.Sheet.Workbook.FindSheet(reference.LastSheetName, true) == null)
                        {
                            a.Error = CalcError.Ref;
                            CellRange4 mResult = new CellRange4(a.Options, true);
                            mResult.OnSetError(CalcError.Ref);
                            return mResult;
                        }
                    }
                }
            }
            return this.Range;
        }

        /// <summary>
        /// 取得一个<see cref="CalcValue"/>值。
        /// </summary>
        public override CalcValue ToCellValue(ICalcState a)
        {
            // The range evaluation methods decide how a multi-cell range reduces to one value;
            // this class only forwards the state to them.
            return this.Range.Evaluate(a);
        }

        /// <summary>
        /// 取得Double值。
        /// </summary>
        public override double ToNumber(ICalcState a)
        {
            return this.Range.EvaluateNumber(a);
        }

        /// <summary>
        /// 取得字符串值。
        /// </summary>
        public override string ToText(ICalcState a)
        {
            return this.Range.EvaluateText(a);
        }

        /// <summary>
        /// 取得逻辑值。
        /// </summary>
        public override bool ToLogical(ICalcState a)
        {
            return this.Range.EvaluateLogical(a);
        }
    }

    // 调用用户自定义函数
    internal class FormulaOperand : Operand
    {
        /// <summary>
        /// Operand whose value comes from evaluating a stored formula string through a resolver.
        /// Nothing is cached, so each Resolve or conversion calls the resolver again.
        /// </summary>
        private readonly string formula;

        private readonly IFormulaResolver resolver;

        public FormulaOperand(string formula, IFormulaResolver resolver)
        {
            this.formula = formula;
            this.resolver = resolver;
        }

        /// <summary>
        /// Maps a resolver value to a type the engine stores. All numeric types become double;
        /// string, bool and CalcError pass through; DateTime becomes an adjusted OLE automation
        /// date; a TimeSpan becomes days (36 hours gives 1.5); a char becomes its code ('A' gives
        /// 65.0). Any other object is returned unchanged when c is true, and null otherwise.
        /// </summary>
        private static object ToPlainValue(object val, bool c = false)
        {
            if (val is double || val is int || val is short || val is sbyte ||
                val is long || val is uint || val is ushort || val is byte ||
                val is ulong || val is float || val is decimal)
            {
                return Convert.ToDouble(val);
            }
            else if (val is string || val is bool || val is CalcError)
            {
                return val;
            }
            else if (val is DateTime)
            {
                return OleDateConverter.ToOaDateAdjusted((DateTime)val);
            }
            else if (val is TimeSpan)
            {
                return ((TimeSpan)val).TotalDays;
            }
            else if (val is char)
            {
                return (double)(char)val;
            }
            else
            {
                if (c)
                    return val;
                else
                    return null;
            }
        }

        private static CalcValue ToCalcValue(object val)
        {
            CalcValue r = new CalcValue();
            // c is false here, so unknown element types become null and leave the default
            // CalcValue.
            val = ToPlainValue(val);
            if (val is double)
            {
                r.Number = (double)val;
            }
            else if (val is string)
            {
                r.Text = val as string;
            }
            else if (val is bool)
            {
                r.Logical = (bool)val;
            }
            else if (val is CalcError)
            {
                r.Error = (CalcError)val;
            }

            return r;
        }

        /// <summary>
        /// 取得<see cref="RangeReference"/>实例。
        /// </summary>
        public override RangeReference Resolve(ICalcState a)
        {
            CellRange4 q = new CellRange4(this.Model, true);
            // The resolver result decides the shape: arrays become an area and anything else
            // becomes a single constant.
            object v = this.resolver.Evaluate(this.formula);
            if (v is Array)
            {
                Array ss = (Array)v;
                int rank = ss.Rank;
                // Arrays with more than two dimensions are rejected with NotSupportedException.
                if (rank > 2)
                {
                    throw new NotSupportedException(LocalizedMessages.ExceptionDataWrongRankOfArray);
                }

                CellGrid3 ary;
                // A one-dimensional array becomes a single row. For example, length 3 gives a 1x3
                // grid with ary[0,0], ary[0,1] and ary[0,2].
                if (rank == 1)
                {
                    int count = ss.GetLength(0);
                    ary = new CellGrid3(1, count, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                    for (int i = 0; i < count; i++)
                    {
                        ary[0, i] = ToCalcValue(ss.GetValue(i));
                    }
                }
                else
                {
                    // In a two-dimensional array, the first dimension gives the rows and the
                    // second gives the columns, read with zero-based indexes.
                    int RowCount = ss.GetLength(0);
                    int ColCount = ss.GetLength(1);
                    ary = new CellGrid3(RowCount, ColCount, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                    for (int i = 0; i < RowCount; i++)
                    {
                        for (int j = 0; j < ColCount; j++)
                        {
                            ary[i, j] = ToCalcValue(ss.GetValue(i, j));
                        }
                    }
                }

                q.OnSetArea(ary);
            }
            else
            {
                // Called with c set to true, so objects of unknown type, and null, reach
                // SetObjectValue instead of being dropped.
                v = FormulaOperand.ToPlainValue(v, true);
                if (v is double)
                {
                    q.OnSetNumber((double)v);
                }
                else if (v is string)
                {
                    q.OnSetText(v as string);
                }
                else if (v is bool)
                {
                    q.OnSetLogical((bool)v);
                }
                else if (v is CalcError)
                {
                    q.OnSetError((CalcError)v);
                }
                else
                {
                    q.SetObjectValue(v);
                }
            }

            return q;
        }

        /// <summary>
        /// 取得一个<see cref="CalcValue"/>值。
        /// </summary>
        public override CalcValue ToCellValue(ICalcState a)
        {
            // Resolve runs again for each conversion, so the formula is re-evaluated each time.
            return this.Resolve(a).Evaluate(a);
        }

        /// <summary>
        /// 取得Double值。
        /// </summary>
        public override double ToNumber(ICalcState a)
        {
            return this.Resolve(a).EvaluateNumber(a);
        }

        /// <summary>
        /// 取得字符串值。
        /// </summary>
        public override string ToText(ICalcState a)
        {
            return this.Resolve(a).EvaluateText(a);
        }

        /// <summary>
        /// 取得逻辑值。
        /// </summary>
        public override bool ToLogical(ICalcState a)
        {
            return this.Resolve(a).EvaluateLogical(a);
        }
    }

    /// <summary>
    /// Default call context used when ParamList receives no call info: the formula kind is General
    /// and the options are a StubSheet.
    /// </summary>
    internal class RootContext : IFunctionCallInfo
    {
        #region Fields

        /// <summary>
        /// 取得表达式计算实例。
        /// </summary>
        private StubSheet sheet;

        #endregion

        #region Properties

        public IEvaluationOptions Options
        {
            get
            {
                // Created on first read and then reused, so every caller of the same RootContext
                // sees the same StubSheet instance.
                if (this.sheet == null)
                    this.sheet = new StubSheet();
                return this.sheet;
            }
        }

        public FormulaKind Kind
        {
            get
            {
                return FormulaKind.General;
            }
        }

        #endregion
    }

#region 实现表达式计算接口

    /// <summary>
    /// 用于动态数组公式的实现表达式计算接口的实现。
    /// </summary>
    internal class StubSheet : FormulaSheetBase
    {
        /// <summary>
        /// Minimal options object: it supplies the default culture and no workbook. Every other
        /// overridden member throws NotSupportedException, so it can only serve read-only lookups
        /// such as Culture.
        /// </summary>
        public override FormatContext Culture
        {
            get
            {
                return FormatContext.Default;
            }
        }

        public override IWorksheet3 Workbook3
        {
            get
            {
                return null;
            }
        }

        public StubSheet()
            : base(null)
        {
        }

        public override FormulaSheetBase Clone()
        {
            throw new NotSupportedException();
        }

        public override bool IsHidden(int a)
        {
            throw new NotSupportedException();
        }

        public override void Apply(IWorksheet3 a, CellRange5 b, CalcOperand c)
        {
            throw new NotSupportedException();
        }

        public override void SetFormula(IWorksheet3 a, CalcOperand b)
        {
            throw new NotSupportedException();
        }

        public override void SetFormula(IWorksheet3 a, int b, int c)
        {
            throw new NotSupportedException();
        }

        public override void Fill(CalcOperand a, int b, CalcValue c)
        {
            throw new NotSupportedException();
        }
    }
#endregion

    /// <summary>
    /// 命名数组定义。
    /// </summary>
    internal class ExtendedRef
    {
        /// <summary>
        /// Plain record with public fields; Clone gives the copy its own expression.
        /// </summary>
        public string name;

        public string address;

        public CalcOperand expression;

        public ExtendedRef Clone()
        {
            // MemberwiseClone copies the fields shallowly; the expression is then cloned so edits
            // to the copy's expression do not reach this instance, while the immutable strings can
            // be shared.
            ExtendedRef v = (ExtendedRef)this.MemberwiseClone();
            if (this.expression != null)
                v.expression = this.expression.Clone();
            return v;
        }
    }

    // 名称定义。
    internal class NameRef
    {
        /// <summary>
        /// Holds only strings, so the shallow MemberwiseClone in Clone already gives an independent
        /// copy.
        /// </summary>
        public string name;

        public string path;

        public NameRef Clone()
        {
            return (NameRef)this.MemberwiseClone();
        }
    }
}
