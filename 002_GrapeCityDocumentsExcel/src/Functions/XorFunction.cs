/*
 * Implements XOR by folding value arguments through the shared logical aggregation with seed false
 * and exclusive or, so the result is TRUE when an odd number of elements count as true.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// すべての引数の排他的論理和を返す。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/xor-%E9%96%A2%E6%95%B0-1548b49f-bc0d-4c0d-b1c8-af69231230e2?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class XorFunction : LogicalFunction
    {
        public XorFunction() : base(new string[] { "XOR" })
        {
            this.RepeatedArguments = new ParameterList(ExpectedValueTypes.Value);
        }

        public override bool EvaluateBool(ICalcState a, IEvaluationContext b)
        {
            return LogicalAggregation.AggregateLogical(a, b, false, (x, y) => x ^ y);
        }
    }
}
