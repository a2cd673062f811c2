/*
 * Base for functions whose natural result is a single CalcValue of any kind. Each entry point
 * calls Compute, which runs the subclass's EvaluateValue and turns an infinite or NaN number into
 * 0 with a Div0 error. The value is then converted to the requested type through ValueConverter. A
 * conversion error is written to state.Error, but the converted result is still returned.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class ElementFunction : FunctionBase
    {
        protected ElementFunction(params string[] names) : base(names)
        {
            ExpectedTypes = ExpectedValueTypes.Element;
        }

        public override bool IsDeterministic
        {
            get { return false; }
        }

        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context)
        {
            // Compute runs EvaluateValue once per call, so each typed entry point evaluates the
            // function again instead of sharing a result.
            CalcValue value = Compute(state, context);
            CellRange4 range = new CellRange4(context.Settings, true);
            range.OnSetValue(value);
            return range;
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            CalcValue value = Compute(state, context);
            // error starts at None, so only a failure during this conversion is written. A Div0
            // already set by Compute stays on state.
            CalcError error = CalcError.None;
            double result = ValueConverter.ToNumber(value, ref error, context.Scope, context.Culture);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            CalcValue value = Compute(state, context);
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
            CalcValue value = Compute(state, context);
            CalcError error = CalcError.None;
            // Unlike the number and text conversions, the bool conversion takes no culture.
            bool result = ValueConverter.ToBool(value, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }
    }
}
