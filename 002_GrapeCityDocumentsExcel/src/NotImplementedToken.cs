/*
 * Abstract operand base with a public constructor that forwards the token span.
 */
namespace GrapeCity.Documents.Excel
{
	internal abstract class NotImplementedToken : FormulaOperandBase
	{
		public NotImplementedToken(int start, int end) : base(start, end)
		{
		}
	}
}
