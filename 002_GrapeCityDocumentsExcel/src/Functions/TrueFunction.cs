/*
 * Registers the TRUE spreadsheet function as a logical function whose evaluation ignores its state
 * and context and always yields true.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// ブール値 TRUEを表す。
    /// </summary>
    /// <see cref="https://docs.microsoft.com/ja-jp/office/troubleshoot/excel/true-false-functions-remarks"/>
    internal class TrueFunction : LogicalFunction
    {
        public TrueFunction() : base(new string[] { "TRUE" }) { }

        public override bool EvaluateBool(ICalcState a, IEvaluationContext b) { return true; }
    }
}
