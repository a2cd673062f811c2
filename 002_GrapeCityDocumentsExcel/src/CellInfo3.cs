/*
 * Places a cell or merged block on a grid by row, column and spans, and links it to a
 * CellValueHolder. The holder's matrix defines how many rows and columns the cell's value covers.
 */
namespace GrapeCity.Documents.Excel
{
	internal class CellInfo3
	{
		public int index;
		public int row;
		public int column;
		private CellValueHolder holder;
		public int rowSpan;
		public int columnSpan;
		public bool IsMerged;
		public int OutlineLevel;
		public CalcOperand Style;

		/// <summary>
		/// Keeps the holder's Owner back-reference in step: the previous holder is detached before
		/// the new one is attached. Assigning the same holder again does nothing.
		/// </summary>
		public CellValueHolder Holder
		{
			get
			{
				return holder;
			}
			set
			{
				if (holder != value)
				{
					if (holder != null)
					{
						holder.Owner = null;
					}
					holder = value;
					if (holder != null)
					{
						holder.Owner = this;
					}
				}
			}
		}

		/// <summary>
		/// The end is exclusive: a 2x3 matrix at row 4 gives RowEnd 6. With no matrix the cell
		/// counts as one row.
		/// </summary>
		public int RowEnd
		{
			get
			{
				if (CellMatrix == null)
				{
					return row + 1;
				}
				return row + CellMatrix.Rows;
			}
		}

		/// <summary>
		/// Same rule as RowEnd: a 2x3 matrix at column 1 gives ColumnEnd 4, and no matrix gives
		/// column + 1.
		/// </summary>
		public int ColumnEnd
		{
			get
			{
				if (CellMatrix == null)
				{
					return column + 1;
				}
				return column + CellMatrix.Columns;
			}
		}

		/// <summary>
		/// These flags read and write the holder directly, so they require a non-null Holder.
		/// </summary>
		public bool IsSingleCell
		{
			get { return Holder.IsSingleCellValue; }
			set { Holder.IsSingleCellValue = value; }
		}

		public bool IsCalculated
		{
			get { return Holder.IsCalculated; }
			set { Holder.IsCalculated = value; }
		}

		public CellGrid3 CellMatrix
		{
			get
			{
				if (Holder != null)
				{
					return Holder.Matrix;
				}
				return null;
			}
			set
			{
				// The setter writes through the holder, so it also requires a non-null Holder.
				Holder.Matrix = value;
			}
		}

		public CellInfo3(int index, int row, int column, int rowSpan, int columnSpan, CellValueHolder holder)
		{
			this.index = index;
			this.row = row;
			this.column = column;
			this.rowSpan = rowSpan;
			this.columnSpan = columnSpan;
			Holder = holder;
		}
	}
}
