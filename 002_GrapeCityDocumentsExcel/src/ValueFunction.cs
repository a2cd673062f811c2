/*
 * Base for functions whose result is a general value returned as a range. Evaluate2 stays abstract
 * here, so each subclass supplies it. The value, number, text and bool paths evaluate the returned
 * range with range.Evaluate and convert through ValueConverter. state.Error is set only when the
 * conversion reports an error.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class ValueFunction : FunctionBase
    {
        public override bool IsDeterministic
        {
            get { return false; }
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            // Each typed path calls Evaluate2 again, so the function is evaluated once per entry
            // point. A null range yields the empty default for that path (default CalcValue, 0.0,
            // empty string or false) without an error.
            RangeReference range = Evaluate2(state, context);
            if (range == null)
            {
                return default(CalcValue);
            }

            return range.Evaluate(state);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            RangeReference range = Evaluate2(state, context);
            if (range == null)
            {
                return 0.0;
            }

            CalcValue value = range.Evaluate(state);
            // error starts at None, so an error already on state from Evaluate2 is not overwritten
            // unless this conversion fails.
            CalcError error = CalcError.None;
            // Number and text conversions use context.Culture here, not context.Settings.Culture
            // as TextFunction and NumberFunction do.
            double result = ValueConverter.ToNumber(value, ref error, context.Scope, context.Culture);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            RangeReference range = Evaluate2(state, context);
            if (range == null)
            {
                return string.Empty;
            }

            CalcValue value = range.Evaluate(state);
            CalcError error = CalcError.None;
            string result = ValueConverter.ToText(value, ref error, context.Scope, context.Culture);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
        {
            RangeReference range = Evaluate2(state, context);
            if (range == null)
            {
                return false;
            }

            CalcValue value = range.Evaluate(state);
            CalcError error = CalcError.None;
            // The bool conversion takes no culture.
            bool result = ValueConverter.ToBool(value, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        protected ValueFunction(params string[] names) : base(names)
        {
            // Fixes the declared result type that CombineTypes returns by default.
            ExpectedTypes = ExpectedValueTypes.Value;
        }
    }
}
