/*
 * Shared container for a cell's array result and its calculation flags. CellInfo3 and CellValue3
 * both reach the matrix through it.
 */
namespace GrapeCity.Documents.Excel
{
	internal class CellValueHolder
	{
		public CellGrid3 Matrix;
		public bool IsSingleCellValue;
		public CellInfo3 Owner;
		public bool IsCalculated = true;

		public CellValueHolder(int rows, int columns)
		{
			Matrix = new CellGrid3(rows, columns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
			// Only a 1x1 matrix marks the value as single-cell.
			if (rows == 1 && columns == 1)
			{
				IsSingleCellValue = true;
			}
		}

		public CellValueHolder()
		{
		}

		public CellValueHolder Clone()
		{
			// The copy gets a cloned matrix but no Owner, so it is detached from any cell.
			CellValueHolder copy = new CellValueHolder();
			if (Matrix != null)
			{
				copy.Matrix = Matrix.Clone();
			}
			copy.IsCalculated = IsCalculated;
			copy.IsSingleCellValue = IsSingleCellValue;
			return copy;
		}
	}
}
