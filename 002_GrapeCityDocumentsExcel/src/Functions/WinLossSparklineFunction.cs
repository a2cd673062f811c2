/*
 * Registers WINLOSSSPARKLINE; all argument handling is inherited from SparklineFunctionBase with
 * the win/loss kind.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class WinLossSparklineFunction : SparklineFunctionBase
    {
        public WinLossSparklineFunction() : base(
            SparklineKind.WINLOSSSPARKLINE,
            "WINLOSSSPARKLINE")
        {
        }
    }
}
