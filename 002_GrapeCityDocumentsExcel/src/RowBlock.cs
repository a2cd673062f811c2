/*
 * Plain holder of a start row, a row count, an Owner value and a list of column references.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class RowBlock
	{
		public int StartRow;

		public int RowCount;

		public DataLabelPosition Owner;

		public List<IndexRecordRef> Cells = new List<IndexRecordRef>();
	}
}
