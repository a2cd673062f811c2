/*
 * Lets a custom function produce its value from a Task instead of returning it synchronously. The
 * calc engine calls InvokeWith, which gathers the arguments, starts EvaluateAsync and converts the
 * outcome with the base class's ToRangeReference. If the task is still running, the cell is left
 * at #BUSY and the tracker is cleared. A continuation on the workbook's calc scheduler later
 * passes the final value, or #CALC!, to that tracker. Parameters that accept references are
 * rejected when the function is constructed.
 */
using GrapeCity.Documents.Excel.Resources;
using System;
using System.Threading.Tasks;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Re-lists IFunctionInvoker so that its own IsDeterministic and InvokeWith replace the base
  /// class's mappings for those two members; every other member still comes from CustomFunction.
  /// </summary>
  public abstract class AsyncCustomFunction : CustomFunction, IFunctionInvoker
  {
    /// <summary>
    /// Receives the array built by StartEvaluation, one slot per operand; a slot stays null when
    /// the operand read gave back no reference.
    /// </summary>
    protected abstract Task<object> EvaluateAsync(
      object[] arguments,
      ICalcContext context);

    bool IFunctionInvoker.IsDeterministic => true;

    protected AsyncCustomFunction(string name, FunctionValueType result)
      : this(name, result, (Parameter[]) null)
    {
    }

    protected AsyncCustomFunction(string name, FunctionValueType result, Parameter[] parameters)
      : this(name, (string) null, result, parameters)
    {
    }

    protected AsyncCustomFunction(
      string name,
      string description,
      FunctionValueType result,
      Parameter[] parameters)
      : base(name, description, result, parameters)
    {
      // A null array means no parameters; null entries inside the array are skipped by the
      // reference check.
      if (parameters == null)
        return;
      foreach (Parameter parameter in parameters)
      {
        if (parameter != null && parameter.AcceptReference)
          throw new ArgumentException(ExcelMessages.AsyncCustomFunctionCannotUseReference);
      }
    }

    /// <summary>
    /// Sealed and always returns null, because values for these functions come from EvaluateAsync
    /// through InvokeWith; this override only satisfies the abstract base member.
    /// </summary>
    public sealed override object Evaluate(object[] arguments, ICalcContext context)
    {
      return (object) null;
    }

    RangeReference IFunctionInvoker.InvokeWith(ICalcState state, IEvaluationContext context, ICalcTracker tracker)
    {
      // For a pending task the result is null and state.Error is already Busy, so ToRangeReference
      // normalizes null and stores it through SetObjectValue.
      object result = this.StartEvaluation(state, context, tracker);
      return this.ToRangeReference(result, state.Options);
    }

    private object StartEvaluation(ICalcState state, IEvaluationContext context, ICalcTracker tracker)
    {
      // Arguments are built as in CustomFunction.Invoke, except that no error in state.Error is
      // substituted into an argument and EvaluateAsync is called even when an error is set.
      object[] args = new object[context.Depth];
      for (int index = 0; index < context.Depth; ++index)
      {
        if (index >= this.Parameters.Items.Length)
        {
          RangeReference value = context.GetValue(state, index);
          if (value != null)
            args[index] = value.ToObject();
        }
        else if (!context.IsOmitted(index))
        {
          // When IsOmitted reports false, the slot takes the descriptor's stored Value, unwrapped
          // from CalcValue if needed, rather than reading the operand.
          args[index] = this.Parameters.Items[index].Value;
          if (args[index] is CalcValue)
            args[index] = (object) ((CalcValue) args[index]).ToObject(context.Scope);
        }
        else
        {
          switch (this.Parameters.Items[index].Type)
          {
            case ExpectedValueTypes.Number:
              args[index] = (object) context.GetNumber(state, index);
              continue;
            case ExpectedValueTypes.Text:
              args[index] = (object) context.GetText(state, index);
              continue;
            case ExpectedValueTypes.Logical:
              args[index] = (object) context.GetFlag(state, index);
              continue;
            case ExpectedValueTypes.Element:
              args[index] = context.GetCellInfo(state, index).ToObject(context.Scope);
              continue;
            default:
              // For value-type parameters, an optional descriptor whose operand is a reference or
              // multi-area reference gets a CalcReference wrapper, a missing one gets the native
              // value, and any other gets the object form.
              RangeReference reference = context.GetValue(state, index);
              if (reference != null)
              {
                ParameterDescriptor descriptor = this.Parameters.Items[index];
                if (descriptor.IsOptional && (reference is MultiAreaReference || reference.Kind == OperandKind.Reference))
                  args[index] = (object) new CalcReference(reference);
                else if (descriptor.IsMissing)
                  args[index] = reference.ToNativeValue();
                else
                  args[index] = reference.ToObject();
              }
              continue;
          }
        }
      }
      Task<object> task = this.EvaluateAsync(args, (ICalcContext) new CalcContextAdapter(state));
      // A task that has already completed is returned right away, with no #BUSY step. A faulted
      // or cancelled task produces #CALC!.
      if (task.IsCompleted)
        return task.Status == TaskStatus.RanToCompletion ? task.Result : (object) CalcError.Calc;
      // The scheduler and options are read into locals so the continuation works from values taken
      // at this call instead of reading state again.
      TaskScheduler taskScheduler = state.Sheet.Workbook.Names.CalcScheduler;
      IEvaluationOptions options = state.Options;
      task.ContinueWith((Action<Task<object>>) (completed =>
      {
        if (completed.Status == TaskStatus.RanToCompletion)
          tracker.Track(this.ToRangeReference(completed.Result, options));
        else
          tracker.Track(this.ToRangeReference((object) CalcError.Calc, options));
      }), taskScheduler);
      // The tracker is cleared and the cell marked #BUSY before returning null; the tracker
      // receives a value only when the continuation calls Track.
      tracker.Clear();
      state.Error = CalcError.Busy;
      return (object) null;
    }
  }
}
