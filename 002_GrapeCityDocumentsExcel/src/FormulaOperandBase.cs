/*
 * Abstract base for operand tokens that only forwards the source span to FormulaToken.
 */
namespace GrapeCity.Documents.Excel
{
	internal abstract class FormulaOperandBase : FormulaToken
	{
		protected FormulaOperandBase(int start, int end) : base(start, end)
		{
		}
	}
}
