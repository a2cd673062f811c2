/*
 * Pairs a style operand with a growable list of integer indexes.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class IndexedRange
	{
		public CalcOperand Style;
		public List<int> Indexes = new List<int>();
	}
}
