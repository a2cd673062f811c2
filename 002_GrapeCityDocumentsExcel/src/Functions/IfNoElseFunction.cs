/*
 * Implements two-argument IF with no else branch, registered under the same IF name as the
 * three-argument form. A false condition yields logical FALSE rather than an empty result. A true
 * condition whose second argument is missing yields the number 0.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// 表計算での条件付きチェックを行う。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/if-%E9%96%A2%E6%95%B0-69aed7c9-4e8a-4755-a9bc-aa8bbff73be2?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class IfNoElseFunction : ValueFunction
    {
        public IfNoElseFunction() : base(new string[] { "IF" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Logical), new ParameterDescriptor(ExpectedValueTypes.Value)); // CRIT, THEN
            this.ResultMode = LookupResultMode.LookResultAsSingleValue;
            this.ReturnsArray = true;
        }

        public override RangeReference Evaluate2(ICalcState a, IEvaluationContext b)
        {
            var condition = b.GetFlag(a, 0);

            if (condition) {
                var resMr = b.GetValue(a, 1);
                if (resMr != null) {
                    return resMr;
                }

                var res2 = new CellRange4(b.Settings, true);
                res2.OnSetNumber(0);
                return res2;
            } else {
                var res = new CellRange4(b.Settings, true);
                res.OnSetLogical(false);
                return res;
            }
        }

        public override RangeReference EvaluateRef(ICalcState a, IEvaluationContext b)
        {
            // Arguments 0 and 1 are broadcast element by element. Each condition element goes
            // through ToBool, and a conversion error becomes an error cell; true picks the paired
            // element y, and false gives FALSE. For example, conditions {TRUE,FALSE} with values
            // {5,6} give {5,FALSE}.
            return BroadcastHelper.Broadcast(a, b, false, (x, y) =>
            {
                CalcError err = CalcError.None;
                var b1 = ValueConverter.ToBool(x, ref err, b.Scope);
                if (err != CalcError.None) {
                    return new CalcValue() { Error = err };
                }

                if (b1) {
                    return y;
                } else {
                    return new CalcValue() { Logical = false };
                }
            }, true, 0, 1);
        }
    }
}
