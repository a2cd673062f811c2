/*
 * Registers the two-argument element function Add2, which evaluates to the second argument's cell
 * value exactly as the context supplies it, with no arithmetic.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>Add演算関数(2つ目)</summary>
    internal class Add2Function : ElementFunction {
        public Add2Function() : base(new string[] { "Add2" }) {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 2);
            this.RequiresRange = true;
        }
        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context) {
            return context.GetCellInfo(state, 1);
        }
    }
}
