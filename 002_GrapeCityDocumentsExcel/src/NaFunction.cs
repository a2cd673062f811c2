/*
 * Implements NA, a function with no required arguments whose value is always the NA error.
 */
using GrapeCity.Documents.Excel.Functions;
namespace GrapeCity.Documents.Excel {
    /// <summary>NA関数</summary>
    internal class NaFunction : ElementFunction {
        public NaFunction() : base(new string[] { "NA" }) {}
        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context) {
            return new CalcValue() { Error = CalcError.NA };
        }
    }
}
