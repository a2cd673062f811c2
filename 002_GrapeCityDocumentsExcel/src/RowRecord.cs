/*
 * Holds a Row number and a list of string values, which starts empty; ValueTable sets Row to a
 * structure index.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
	internal class RowRecord
	{
		public RowRecord()
		{
		}

		public RowRecord(int row)
		{
			this.Row = row;
		}

		public int Row;

		public List<string> Values = new List<string>();
	}
}
