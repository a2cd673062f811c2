/*
 * Registers LINESPARKLINE; all argument handling is inherited from SparklineFunctionBase with the
 * line kind.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class LineSparklineFunction : SparklineFunctionBase
    {
        public LineSparklineFunction(): base(
            SparklineKind.LINESPARKLINE,
            "LINESPARKLINE"
        )
        { }
    }
}
