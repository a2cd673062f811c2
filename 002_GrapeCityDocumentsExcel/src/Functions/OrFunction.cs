/*
 * Implements OR by folding any number of value arguments through the shared logical aggregation
 * with seed false and bitwise or. One true element makes the result true, while an error or no
 * usable value gives false with the state error set.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// 引数の いずれか、あるいは、すべての結果が ブール値 TRUE に評価されるかどうかを判断する。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/or-%E9%96%A2%E6%95%B0-7d17ad14-8700-4281-b308-00b131e22af0?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class OrFunction : LogicalFunction
    {
        public OrFunction() : base(new string[] { "OR" })
        {
            this.RepeatedArguments = new ParameterList(ExpectedValueTypes.Value);
        }

        public override bool EvaluateBool(ICalcState a, IEvaluationContext b)
        {
            return LogicalAggregation.AggregateLogical(a, b, false, (x, y) => x | y);
        }
    }
}
