/*
 * Base for functions that compute a boolean. Subclasses implement only EvaluateBool. The range,
 * CalcValue, number and text paths each call it once and convert the result with
 * CellRange4.OnSetLogical or ValueConverter's bool conversions.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class LogicalFunction : FunctionBase
    {
        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context)
        {
            CellRange4 range = new CellRange4(context.Settings, true);
            range.OnSetLogical(EvaluateBool(state, context));
            return range;
        }

        public override bool IsDeterministic
        {
            get { return false; }
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            return new CalcValue() { Logical = EvaluateBool(state, context) };
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            // These conversions take no error out-parameter, so the number and text paths report
            // no conversion error of their own.
            return ValueConverter.BoolToNumber(EvaluateBool(state, context));
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            return ValueConverter.BoolToText(EvaluateBool(state, context));
        }

        protected LogicalFunction(params string[] names) : base(names)
        {
            // Fixes the declared result type that CombineTypes returns by default.
            ExpectedTypes = ExpectedValueTypes.Logical;
        }
    }
}
