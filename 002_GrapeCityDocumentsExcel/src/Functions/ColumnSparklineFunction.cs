/*
 * Registers COLUMNSPARKLINE; all argument handling is inherited from SparklineFunctionBase with
 * the column kind.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class ColumnSparklineFunction : SparklineFunctionBase
    {
        public ColumnSparklineFunction(): base(
            SparklineKind.COLUMNSPARKLINE,
            "COLUMNSPARKLINE"
        )
        { }
    }
}
