/*
 * Abstract base for value operands that only forwards the source span.
 */
namespace GrapeCity.Documents.Excel
{
	internal abstract class FormulaValueBase : FormulaOperandBase
	{
		protected FormulaValueBase(int start, int end) : base(start, end)
		{
		}
	}
}
