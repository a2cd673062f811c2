/*
 * Base for user-defined worksheet functions. It describes the function to the calc engine through
 * IFunctionInvoker and converts values in both directions. The constructor turns public Parameter
 * entries into ParameterDescriptor items and maps the FunctionValueType result to an
 * ExpectedValueTypes. At evaluation time, Evaluate2 calls Invoke, which builds an object array
 * from the operands and passes it to the abstract Evaluate. Evaluate2 then converts the returned
 * object, scalar or 2-D array, into a CellRange4. Compute and the typed Evaluate methods run on
 * top of Evaluate2, coerce its value and record conversion errors in state.Error.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Excel
{
  public abstract class CustomFunction : IFunctionInvoker
  {
    /// <summary>
    /// Internal and writable; ParameterNames returns it as the single entry of its array.
    /// </summary>
    internal string functionName;
    private readonly string description;
    private readonly ExpectedValueTypes resultType;
    private readonly ParameterList parameters;
    private bool isVolatile;
    /// <summary>
    /// When true, Invoke passes an error found while reading an operand to Evaluate as a CalcError
    /// argument, instead of returning that error in place of calling Evaluate.
    /// </summary>
    private bool acceptErrors;

    public abstract object Evaluate(object[] arguments, ICalcContext context);

    private protected ParameterList Parameters => this.parameters;

    public bool IsVolatile
    {
      get => this.isVolatile;
      set => this.isVolatile = value;
    }

    public virtual bool AcceptErrors
    {
      get => this.acceptErrors;
      set => this.acceptErrors = value;
    }

    string[] IFunctionInvoker.ParameterNames => new string[1]{ this.functionName };

    bool IFunctionInvoker.ReturnsArray => false;

    bool IFunctionInvoker.IsVolatile2 => this.isVolatile;

    ExpectedValueTypes IFunctionInvoker.ExpectedTypes => this.resultType;

    bool IFunctionInvoker.AcceptsBlanks => false;

    LookupResultMode IFunctionInvoker.ResultMode => LookupResultMode.None;

    ReferenceAxis IFunctionInvoker.ReferenceAxes => ReferenceAxis.None;

    int IFunctionInvoker.MinArgs => 0;

    /// <summary>
    /// The constructor always assigns parameters, so MaxArgs and GetArgCount both equal the number
    /// of Parameter entries given, and 0 for a null array.
    /// </summary>
    int IFunctionInvoker.MaxArgs => this.parameters != null ? this.parameters.Count : 0;

    int IFunctionInvoker.GetArgCount() => this.parameters == null ? 0 : this.parameters.Count;

    bool IFunctionInvoker.RequiresRange => false;

    bool IFunctionInvoker.IsElementWise => true;

    bool IFunctionInvoker.IsDeterministic => false;

    bool IFunctionInvoker.IsThreadSafe => false;

    public CustomFunction(string name, FunctionValueType result)
      : this(name, result, (Parameter[]) null)
    {
    }

    public CustomFunction(string name, FunctionValueType result, Parameter[] parameters)
      : this(name, (string) null, result, parameters)
    {
    }

    public CustomFunction(string name, string description, FunctionValueType result, Parameter[] parameters)
    {
      // An empty string is rejected the same way as null, with ArgumentNullException.
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException(nameof (name));
      this.functionName = name;
      this.description = description;
      // Result and parameter types share one mapping: Number, Text and Boolean map to Number, Text
      // and Logical, Variant maps to Element, and Object or any other value maps to Value.
      this.resultType = CustomFunction.ToResultType(result);
      List<ParameterDescriptor> descriptorList = new List<ParameterDescriptor>();
      if (parameters != null)
      {
        foreach (Parameter parameter in parameters)
        {
          ExpectedValueTypes newType = CustomFunction.ToParameterType(parameter.ValueType);
          // Only the type, default value and the two accept flags reach the descriptor; the
          // Parameter's Name and Description are not copied.
          descriptorList.Add(new ParameterDescriptor(newType, parameter.DefaultValue, parameter.AcceptReference, parameter.AcceptCustomObjects));
        }
      }
      this.parameters = new ParameterList(descriptorList.ToArray());
    }

    ParameterDescriptor IFunctionInvoker.GetArgument(int index)
    {
      // Returns null for any index at or beyond the parameter count.
      return this.parameters != null && this.parameters.Count > 0 && index < this.parameters.Count ? this.parameters.Items[index] : (ParameterDescriptor) null;
    }

    private static ExpectedValueTypes ToParameterType(FunctionValueType valueType)
    {
      switch (valueType)
      {
        case FunctionValueType.Number:
          return ExpectedValueTypes.Number;
        case FunctionValueType.Text:
          return ExpectedValueTypes.Text;
        case FunctionValueType.Boolean:
          return ExpectedValueTypes.Logical;
        case FunctionValueType.Variant:
          return ExpectedValueTypes.Element;
        case FunctionValueType.Object:
          return ExpectedValueTypes.Value;
        default:
          return ExpectedValueTypes.Value;
      }
    }

    private static ExpectedValueTypes ToResultType(FunctionValueType valueType)
    {
      switch (valueType)
      {
        case FunctionValueType.Number:
          return ExpectedValueTypes.Number;
        case FunctionValueType.Text:
          return ExpectedValueTypes.Text;
        case FunctionValueType.Boolean:
          return ExpectedValueTypes.Logical;
        case FunctionValueType.Variant:
          return ExpectedValueTypes.Element;
        case FunctionValueType.Object:
          return ExpectedValueTypes.Value;
        default:
          return ExpectedValueTypes.Value;
      }
    }

    /// <summary>
    /// Ignores the operand types and always reports the declared result type.
    /// </summary>
    ExpectedValueTypes IFunctionInvoker.CombineTypes(ExpectedValueTypes[] types) => ((IFunctionInvoker) this).ExpectedTypes;

    /// <summary>
    /// Always throws here; AsyncCustomFunction supplies its own InvokeWith through its interface
    /// mapping.
    /// </summary>
    RangeReference IFunctionInvoker.InvokeWith(ICalcState state, IEvaluationContext context, ICalcTracker tracker) => throw new NotSupportedException();

    RangeReference IFunctionInvoker.Evaluate2(ICalcState state, IEvaluationContext context)
    {
      // A CalcReference result is returned as its underlying reference, so a function can hand
      // back a range it received as an argument.
      object result = this.Invoke(state, context);
      if (result is CalcReference)
        return ((CalcReference) result).Reference;
      // Only a Value result type (Object or an unmapped type) keeps arbitrary objects; for other
      // result types NormalizeValue turns them into #VALUE!.
      bool flag = this.resultType == ExpectedValueTypes.Value;
      CellRange4 range = new CellRange4(context.Settings, true);
      // A 2-D array becomes a grid of CalcValue filled row by row, so a 2x3 array fills a 2x3
      // grid. An array with zero rows or columns leaves the range without an area.
      if (result is object[,] objArray)
      {
        int length1 = objArray.GetLength(0);
        int length2 = objArray.GetLength(1);
        if (length1 > 0 && length2 > 0)
        {
          CellGrid3 grid = new CellGrid3(length1, length2, default (CalcValue), ZOrderMode.Default, PoolMode.None);
          for (int row = 0; row < length1; ++row)
          {
            for (int column = 0; column < length2; ++column)
              grid[row, column] = CustomFunction.ToCalcValue(objArray[row, column], flag);
          }
          range.OnSetArea(grid);
        }
      }
      else
      {
        // Scalars are normalized first, so an int 5 arrives as 5.0 and goes to OnSetNumber; null
        // and kept objects go to SetObjectValue.
        result = CustomFunction.NormalizeValue(result, flag);
        if (result is double)
          range.OnSetNumber((double) result);
        else if (result is string)
          range.OnSetText((string) result);
        else if (result is bool)
          range.OnSetLogical((bool) result);
        else if (result is CalcError)
          range.OnSetError((CalcError) result);
        else
          range.SetObjectValue(result);
      }
      return (RangeReference) range;
    }

    /// <summary>
    /// Result enumeration is not available for custom functions: it sets #REF! and yields one
    /// error-flagged cell.
    /// </summary>
    IEnumerable<CellReference> IFunctionInvoker.EnumerateResults(ICalcState state, IEvaluationContext context)
    {
      state.Error = CalcError.Ref;
      yield return new CellReference() { Flags = CellReferenceFlags.Error };
    }

    CalcValue IFunctionInvoker.Compute(ICalcState state, IEvaluationContext context)
    {
      RangeReference reference = ((IFunctionInvoker) this).Evaluate2(state, context);
      // A null reference gives an empty CalcValue.
      return reference == null ? new CalcValue() : reference.Evaluate(state);
    }

    double IFunctionInvoker.EvaluateNumber(ICalcState state, IEvaluationContext context)
    {
      CalcValue value = ((IFunctionInvoker) this).Compute(state, context);
      // error starts at None, so state.Error is overwritten only when the conversion fails and
      // otherwise keeps any earlier error.
      CalcError error = CalcError.None;
      double number = ValueConverter.ToNumber(value, ref error, context.Scope, context.Culture);
      if (error != CalcError.None)
        state.Error = error;
      return number;
    }

    string IFunctionInvoker.EvaluateText(ICalcState state, IEvaluationContext context)
    {
      CalcValue value = ((IFunctionInvoker) this).Compute(state, context);
      CalcError error = CalcError.None;
      string str = ValueConverter.ToText(value, ref error, context.Scope, context.Culture);
      if (error != CalcError.None)
        state.Error = error;
      return str;
    }

    bool IFunctionInvoker.EvaluateBool(ICalcState state, IEvaluationContext context)
    {
      CalcValue value = ((IFunctionInvoker) this).Compute(state, context);
      CalcError error = CalcError.None;
      bool flag = ValueConverter.ToBool(value, ref error, context.Scope);
      if (error != CalcError.None)
        state.Error = error;
      return flag;
    }

    RangeReference IFunctionInvoker.EvaluateRef(ICalcState state, IEvaluationContext context) => throw new NotSupportedException();

    private object Invoke(ICalcState state, IEvaluationContext context)
    {
      // One slot per operand (context.Depth). Slots past the declared parameters take the
      // operand's object value, or the current error when AcceptErrors is on.
      object[] args = new object[context.Depth];
      for (int index = 0; index < context.Depth; ++index)
      {
        if (index >= this.parameters.Items.Length)
        {
          RangeReference value = context.GetValue(state, index);
          // With AcceptErrors on, an error already in state becomes this argument and state.Push
          // is called. With it off, the error stays in state and makes Invoke return it at the
          // end.
          if (this.AcceptErrors && state.Error != CalcError.None)
          {
            args[index] = (object) state.Error;
            state.Push();
          }
          else if (value != null)
            args[index] = value.ToObject();
        }
        else if (!context.IsOmitted(index))
        {
          // When IsOmitted reports false, the descriptor's stored Value is used instead of the
          // operand, converted from CalcValue to a plain object when it is one.
          args[index] = this.parameters.Items[index].Value;
          if (args[index] is CalcValue)
            args[index] = ((CalcValue) args[index]).ToObject(context.Scope);
        }
        else
        {
          switch (this.parameters.Items[index].Type)
          {
            case ExpectedValueTypes.Number:
              args[index] = (object) context.GetNumber(state, index);
              break;
            case ExpectedValueTypes.Text:
              args[index] = (object) context.GetText(state, index);
              break;
            case ExpectedValueTypes.Logical:
              args[index] = (object) context.GetFlag(state, index);
              break;
            case ExpectedValueTypes.Element:
              args[index] = context.GetCellInfo(state, index).ToObject(context.Scope);
              break;
            default:
              // For a value-type parameter, an optional descriptor receiving a reference or
              // multi-area operand gets a CalcReference so Evaluate can inspect the range, a
              // missing one gets the native value, and any other gets the object form.
              RangeReference reference = context.GetValue(state, index);
              if (reference != null)
              {
                ParameterDescriptor descriptor = this.parameters.Items[index];
                if (descriptor.IsOptional && (reference is MultiAreaReference || reference.Kind == OperandKind.Reference))
                  args[index] = (object) new CalcReference(reference);
                else if (descriptor.IsMissing)
                  args[index] = reference.ToNativeValue();
                else
                  args[index] = reference.ToObject();
              }
              break;
          }
          // Checked after every typed read, so an error raised by GetNumber, GetText, GetFlag or
          // GetCellInfo becomes the argument when errors are accepted.
          if (this.AcceptErrors && state.Error != CalcError.None)
          {
            args[index] = (object) state.Error;
            state.Push();
          }
        }
      }
      // Example: with AcceptErrors false and CalcError.Value left in state by any operand,
      // Evaluate is not called and that CalcError is the result.
      return !this.AcceptErrors && state.Error != CalcError.None ? (object) state.Error : this.Evaluate(args, (ICalcContext) new CalcContextAdapter(state));
    }

    /// <summary>
    /// Values other than double, string, bool or CalcError, including null and kept objects, leave
    /// a default CalcValue, so such cells in an array result stay empty.
    /// </summary>
    private static CalcValue ToCalcValue(object value, bool keepObjects)
    {
      value = CustomFunction.NormalizeValue(value, keepObjects);
      CalcValue calcValue = new CalcValue();
      if (value is double)
        calcValue.Number = (double) value;
      else if (value is string)
        calcValue.Text = (string) value;
      else if (value is bool)
        calcValue.Logical = (bool) value;
      else if (value is CalcError)
        calcValue.Error = (CalcError) value;
      return calcValue;
    }

    /// <summary>
    /// Turns .NET values into calc primitives. Every integer type, float and decimal becomes
    /// double. DateTime becomes an OLE Automation date through OleDateConverter. TimeSpan becomes
    /// days, so 36 hours gives 1.5, and char becomes its code, so 'A' gives 65.0.
    /// </summary>
    private static object NormalizeValue(object value, bool keepObjects)
    {
      switch (value)
      {
        case null:
        case double _:
        case string _:
        case bool _:
        case CalcError _:
          return value;
        default:
          if (value is int || value is short || (value is sbyte || value is long) || (value is uint || value is ushort || (value is byte || value is ulong)) || (value is float || value is Decimal))
            return (object) Convert.ToDouble(value);
          if (value is DateTime)
            return (object) OleDateConverter.ToOaDateAdjusted((DateTime) value);
          if (value is TimeSpan)
            return (object) ((TimeSpan) value).TotalDays;
          if (value is char)
            return (object) (double) (char) value;
          // Any other type is kept only when keepObjects is true; otherwise it becomes #VALUE!.
          return keepObjects ? value : (object) CalcError.Value;
      }
    }

    /// <summary>
    /// Performs the same conversion as Evaluate2 but builds the range from IEvaluationOptions
    /// rather than context settings, so AsyncCustomFunction can call it from its continuation,
    /// which holds only the options.
    /// </summary>
    private protected RangeReference ToRangeReference(object value, IEvaluationOptions options)
    {
      if (value is CalcReference)
        return ((CalcReference) value).Reference;
      bool flag = this.resultType == ExpectedValueTypes.Value;
      CellRange4 range = new CellRange4(options, true);
      if (value is object[,] objArray)
      {
        int length1 = objArray.GetLength(0);
        int length2 = objArray.GetLength(1);
        if (length1 > 0 && length2 > 0)
        {
          CellGrid3 grid = new CellGrid3(length1, length2, default (CalcValue), ZOrderMode.Default, PoolMode.None);
          for (int row = 0; row < length1; ++row)
          {
            for (int column = 0; column < length2; ++column)
              grid[row, column] = CustomFunction.ToCalcValue(objArray[row, column], flag);
          }
          range.OnSetArea(grid);
        }
      }
      else
      {
        value = CustomFunction.NormalizeValue(value, flag);
        if (value is double)
          range.OnSetNumber((double) value);
        else if (value is string)
          range.OnSetText((string) value);
        else if (value is bool)
          range.OnSetLogical((bool) value);
        else if (value is CalcError)
          range.OnSetError((CalcError) value);
        else
          range.SetObjectValue(value);
      }
      return (RangeReference) range;
    }

    string IFunctionInvoker.Format(FormatContext culture) => (string) null;

    /// <summary>
    /// Always throws; AsyncCustomFunction starts its task from InvokeWith instead.
    /// </summary>
    Task<object> IFunctionInvoker.EvaluateAsync(ICalcState state, IEvaluationContext context) => throw new NotSupportedException();
  }
}
