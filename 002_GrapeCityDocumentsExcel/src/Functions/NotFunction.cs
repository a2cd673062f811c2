/*
 * Implements NOT by reading the single required logical argument with GetFlag and returning its
 * negation, so an argument that reads as FALSE gives TRUE.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// 指定された引数のブール値を反転する。
    /// </summary>
    /// <see cref="https://support.office.com/ja-jp/article/not-%E9%96%A2%E6%95%B0-9cfc6011-a054-40c7-a140-cd4ab0898f87?ui=ja-JP&rs=ja-JP&ad=JP"/>
    internal class NotFunction : LogicalFunction
    {
        public NotFunction() : base(new string[] { "NOT" })
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Logical, 1);
        }

        public override bool EvaluateBool(ICalcState a, IEvaluationContext b) { return !b.GetFlag(a, 0); }
    }
}
