/*
 * After rows or columns are inserted, copies styles whose Mode is "modern" from the row above or
 * the column to the left into the new cells. Each insert lets the base class shift the sheet
 * first. It then works on a clone of a style map: crop to the neighbouring line, filter, move onto
 * the inserted lines, and merge back. CopyRangeStyles rearranges the rows or columns of a block of
 * cell styles through an index map.
 */
using System;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
	internal class InsertionCellShifter : SheetShiftBase<CellStyle>
	{
		public InsertionCellShifter(SheetContext<CellStyle> owner)
			: base(owner)
		{
		}

		public override void InsertRows(int rowIndex, int count)
		{
			base.InsertRows(rowIndex, count);
			// Row 0 has no row above to copy from, so nothing is inherited.
			if (rowIndex > 0)
			{
				InsertRowCol(this.CellStyles, rowIndex, count);
				InsertRowCol(RowStyles, rowIndex, count, isArea: true);
			}
		}

		public override void InsertColumns(int columnIndex, int count)
		{
			base.InsertColumns(columnIndex, count);
			if (columnIndex > 0)
			{
				InsertColumnCol(this.CellStyles, columnIndex, count);
				InsertColumnCol(ColumnStyles, columnIndex, count, isArea: true);
			}
		}

		public override void CopyRangeStyles(int sourceRowIndex, int sourceColumnIndex, int rowCount, int columnCount, bool toRight, int[] newIndexes)
		{
			MoveCountArea(this.CellStyles, sourceRowIndex, sourceColumnIndex, rowCount, columnCount, toRight, newIndexes);
		}

		/// <summary>
		/// Snapshots the block's style indexes before RemoveAll clears it, then writes each
		/// non-negative index back. When toRight is true, newIndexes gives each row's new offset
		/// from the block start; otherwise it gives each column's. With rows {A, B} and newIndexes
		/// {1, 0}, the two rows swap.
		/// </summary>
		private static void MoveCountArea(CellGrid2<CellStyle> areaStyles, int sourceRowIndex, int sourceColumnIndex, int rowCount, int columnCount, bool toRight, int[] newIndexes)
		{
			if (areaStyles.Model == null || areaStyles.Model.IsEmpty)
			{
				return;
			}
			int[,] styleIndexes = new int[rowCount, columnCount];
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = 0; j < columnCount; j++)
				{
					styleIndexes[i, j] = areaStyles.Model.GetValue(i + sourceRowIndex, j + sourceColumnIndex);
				}
			}
			CalcOperand removed = new CalcOperand();
			removed.Add(new CellRange5(sourceRowIndex, sourceColumnIndex, rowCount, columnCount));
			areaStyles.Model.RemoveAll(removed);
			if (toRight)
			{
				for (int row = sourceRowIndex; row < sourceRowIndex + rowCount; row++)
				{
					for (int column = sourceColumnIndex; column < sourceColumnIndex + columnCount; column++)
					{
						int val = styleIndexes[row - sourceRowIndex, column - sourceColumnIndex];
						if (val >= 0)
						{
							areaStyles.Model.SetValue(new CellRange5(newIndexes[row - sourceRowIndex] + sourceRowIndex, column, 1, 1), val);
						}
					}
				}
				return;
			}
			for (int row = sourceRowIndex; row < sourceRowIndex + rowCount; row++)
			{
				for (int column = sourceColumnIndex; column < sourceColumnIndex + columnCount; column++)
				{
					int val2 = styleIndexes[row - sourceRowIndex, column - sourceColumnIndex];
					if (val2 >= 0)
					{
						areaStyles.Model.SetValue(new CellRange5(row, newIndexes[column - sourceColumnIndex] + sourceColumnIndex, 1, 1), val2);
					}
				}
			}
		}

		/// <summary>
		/// Keeps only the entries whose style has the mode (ag) "modern". Returns null when none are
		/// found so callers can skip the merge.
		/// </summary>
		private static RangeMap<int> GetTheNewCaseStlye(RangeMap<int> model, CellGrid2<CellStyle> areaStyles)
		{
			if (model == null || model.IsEmpty)
			{
				return null;
			}
			RangeMap<int> result = new RangeMap<int>(-1, true);
			bool flag = false;
			foreach (RowSpan<int> item in model)
			{
				foreach (RangeEntry<int> rowItem in item.Items)
				{
					CellStyle style = areaStyles.GetValue(rowItem.Value);
					if (style != null && style.Mode == "modern")
					{
						// The row span fields give the rows and the entry fields give the columns,
						// so each matching run is copied at its full size.
						result.SetValue(new CellRange5(item.Index, rowItem.Start, item.Length, rowItem.Count), rowItem.Value);
						flag = true;
					}
				}
			}
			if (!flag)
			{
				return null;
			}
			return result;
		}

		private static void InsertRowCol(CellGrid2<CellStyle> areaStyles, int rowIndex, int count, bool isArea = false)
		{
			if (areaStyles.Model == null || areaStyles.Model.IsEmpty)
			{
				return;
			}
			int startColumn = 0;
			int columnCount = ((!isArea) ? 16384 : 1);
			RangeMap<int> styles = areaStyles.Model.Clone();
			// Keeps only the row just above the insertion: all 16384 columns for the cell grid, or
			// a single cell for the row-style map.
			styles.Crop(new CellRange5(rowIndex - 1, startColumn, 1, columnCount));
			styles = GetTheNewCaseStlye(styles, areaStyles);
			if (styles == null)
			{
				return;
			}
			// Moves the copied row onto the first inserted row, then grows it to cover all count
			// rows before merging it into the live model.
			styles.Shift(1, 0);
			if (count > 1)
			{
				styles.Expand(count - 1, 0);
			}
			areaStyles.Model.Merge(styles);
		}

		private static void InsertColumnCol(CellGrid2<CellStyle> areaStyles, int columnIndex, int count, bool isArea = false)
		{
			if (areaStyles.Model == null || areaStyles.Model.IsEmpty)
			{
				return;
			}
			int startRow = 0;
			// 1048576 is the full sheet height, so the whole column to the left is copied; the
			// column-style map uses one row.
			int rowCount = ((!isArea) ? 1048576 : 1);
			RangeMap<int> styles = areaStyles.Model.Clone();
			styles.Crop(new CellRange5(startRow, columnIndex - 1, rowCount, 1));
			styles = GetTheNewCaseStlye(styles, areaStyles);
			if (styles == null)
			{
				return;
			}
			styles.Shift(0, 1);
			if (count > 1)
			{
				styles.Expand(0, count - 1);
			}
			areaStyles.Model.Merge(styles);
		}
	}
}
