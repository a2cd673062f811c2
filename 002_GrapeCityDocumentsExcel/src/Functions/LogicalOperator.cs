/*
 * Logical operators And, Or and Not, with ordinals 0 to 2.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal enum LogicalOperator
    {
        And,
        Or,
        Not
    }
}
