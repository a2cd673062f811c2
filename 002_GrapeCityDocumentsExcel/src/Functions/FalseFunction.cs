/*
 * Registers the FALSE spreadsheet function as a logical function whose evaluation ignores its
 * state and context and always yields false.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// ブール値 FALSEを表す。
    /// </summary>
    /// <see cref="https://docs.microsoft.com/ja-jp/office/troubleshoot/excel/true-false-functions-remarks"/>
    internal class FalseFunction : LogicalFunction
    {
        public FalseFunction() : base(new string[] { "FALSE" }) { }

        public override bool EvaluateBool(ICalcState a, IEvaluationContext b) { return false; }
    }
}
