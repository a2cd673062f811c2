/*
 * Implements three-argument IF. Argument 0 is read as a flag and selects argument 1 when true, or
 * argument 2 otherwise. Evaluate2 and EvaluateRef share this selection. EvaluateRef also checks
 * the state's error after reading the flag and returns it wrapped in a fresh range. When the
 * chosen argument is absent, both methods return a new CellRange4 built from the context settings
 * rather than null.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// 表計算での条件付きチェックを行う。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/if-%E9%96%A2%E6%95%B0-69aed7c9-4e8a-4755-a9bc-aa8bbff73be2?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class IfFunction : ValueFunction
    {
        public IfFunction() : base(new string[] { "IF" })
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Logical), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value));
            this.ResultMode = LookupResultMode.LookResultAsSingleValue;
            this.ReturnsArray = true;
        }

        public override RangeReference Evaluate2(ICalcState a, IEvaluationContext b)
        {
            RangeReference res = null;

            var condition = b.GetFlag(a, 0);

            if (condition) {
                res = b.GetValue(a, 1);
            } else {
                res = b.GetValue(a, 2);
            }

            if (res == null) {
                res = new CellRange4(b.Settings, true);
            }

            return res;
        }

        public override RangeReference EvaluateRef(ICalcState a, IEvaluationContext b)
        {
            RangeReference res;
            var condition = b.GetFlag(a, 0);

            // The error check comes after GetFlag, so any error present once the condition has
            // been read is returned as an error range and no branch is read; this range is built
            // from a.Options, not b.Settings.
            if (a.Error != CalcError.None) {
                res = new CellRange4(a.Options, true);
                res.OnSetError(a.Error);
                return res;
            }

            if (condition) {
                res = b.GetValue(a, 1);
            } else {
                res = b.GetValue(a, 2);
            }

            if (res == null) {
                res = new CellRange4(b.Settings, true);
            }

            return res;
        }
    }
}
