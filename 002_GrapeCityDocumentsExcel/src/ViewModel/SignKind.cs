/*
 * Sign conditions: Positive (0), Negative or Zero.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal enum RuleCondition
    {
        Positive,
        Negative,
        Zero
    }
}
