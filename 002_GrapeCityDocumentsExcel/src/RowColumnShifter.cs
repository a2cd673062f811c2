/*
 * Extends the base cell list so that a row or column insert also carries styles forward. After the
 * base insert, entries in the row above or the column to the left whose style has ag equal to
 * "modern" are copied into the new rows or columns. An insert at index 0 has no neighbour and
 * copies nothing. MoveRange rearranges the stored values inside a block, sending each cell's value
 * to the row or column that an offsets array gives.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;

namespace GrapeCity.Documents.Excel
{
	internal class RowColumnShifter : CellList<CellStyle>
	{
		public RowColumnShifter(StyleLookup2<CellStyle> store)
			: base(store)
		{
		}

		public override void InsertRows(int row, int count)
		{
			base.InsertRows(row, count);
			if (row > 0)
			{
				CopyRowStyles(e, row, count);
				CopyRowStyles(f, row, count, firstColumnOnly: true);
			}
		}

		public override void InsertColumns(int column, int count)
		{
			base.InsertColumns(column, count);
			if (column > 0)
			{
				CopyColumnStyles(e, column, count);
				CopyColumnStyles(g, column, count, firstRowOnly: true);
			}
		}

		public override void MoveRange(int row, int column, int rowCount, int columnCount, bool byRows, int[] offsets)
		{
			MoveCells(this.e, row, column, rowCount, columnCount, byRows, offsets);
		}

		/// <summary>
		/// Every value in the block is copied into a local array first, because the block is then
		/// cleared through am and the rewrite loop must read the values from before the clear.
		/// Negative values are not written back.
		/// </summary>
		private static void MoveCells(CommentIndex<CellStyle> store, int row, int column, int rowCount, int columnCount, bool byRows, int[] offsets)
		{
			if (store.c == null || store.c.l)
			{
				return;
			}
			int[,] array = new int[rowCount, columnCount];
			for (int i = 0; i < rowCount; i++)
			{
				for (int j = 0; j < columnCount; j++)
				{
					array[i, j] = store.c.c(i + row, j + column);
				}
			}
			CellRange3 removed = new CellRange3();
			removed.o(new CellRange(row, column, rowCount, columnCount));
			store.c.am(removed);
			// By rows, the cell at block row i goes to row offsets[i] + row in the same column, so
			// row 10 with offsets[0] = 2 lands on row 12. Otherwise offsets index columns the same
			// way.
			if (byRows)
			{
				for (int k = row; k < row + rowCount; k++)
				{
					for (int l = column; l < column + columnCount; l++)
					{
						int num = array[k - row, l - column];
						if (num >= 0)
						{
							store.c.ac(new CellRange(offsets[k - row] + row, l, 1, 1), num);
						}
					}
				}
				return;
			}
			for (int m = row; m < row + rowCount; m++)
			{
				for (int n = column; n < column + columnCount; n++)
				{
					int num2 = array[m - row, n - column];
					if (num2 >= 0)
					{
						store.c.ac(new CellRange(m, offsets[n - column] + column, 1, 1), num2);
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the source is null or its l flag is set, or when no entry's style has
		/// ag equal to "modern", and callers treat null as nothing to copy. By the CellRange
		/// argument order, each outer range supplies the column span and each entry the row span.
		/// </summary>
		private static IntervalSet<int> FilterModernStyles(IntervalSet<int> source, CommentIndex<CellStyle> store)
		{
			if (source == null || source.l)
			{
				return null;
			}
			IntervalSet<int> result = new IntervalSet<int>(-1, true);
			bool found = false;
			foreach (ValuedRange<int> range in source)
			{
				foreach (PositionEntry<int> entry in (IEnumerable<PositionEntry<int>>)range.Content)
				{
					CellStyle style = store.a(entry.jbt);
					if (style != null && style.ag == "modern")
					{
						result.ac(new CellRange(entry.jbr, range.Start, entry.d, range.Length), entry.jbt);
						found = true;
					}
				}
			}
			if (!found)
			{
				return null;
			}
			return result;
		}

		private static void CopyRowStyles(CommentIndex<CellStyle> store, int row, int count, bool firstColumnOnly = false)
		{
			if (store.c == null || store.c.l)
			{
				return;
			}
			int num = 0;
			int num2 = firstColumnOnly ? 1 : 16384;
			IntervalSet<int> styles = store.c.au();
			// Reads only the row just above the insertion point, which is why InsertRows requires
			// row > 0. All 16384 columns are read unless firstColumnOnly narrows this to column 0.
			styles.ah(new CellRange(row - 1, num, 1, num2));
			styles = FilterModernStyles(styles, store);
			if (styles != null)
			{
				styles.ar(1, 0);
				if (count > 1)
				{
					styles.@as(count - 1, 0);
				}
				store.c.z(styles);
			}
		}

		private static void CopyColumnStyles(CommentIndex<CellStyle> store, int column, int count, bool firstRowOnly = false)
		{
			if (store.c == null || store.c.l)
			{
				return;
			}
			int num = 0;
			int num2 = firstRowOnly ? 1 : 1048576;
			IntervalSet<int> styles = store.c.au();
			// Mirror of CopyRowStyles, reading the column just left of the insert over 1048576
			// rows, or only row 0 when firstRowOnly is set.
			styles.ah(new CellRange(num, column - 1, num2, 1));
			styles = FilterModernStyles(styles, store);
			if (styles != null)
			{
				styles.ar(0, 1);
				if (count > 1)
				{
					styles.@as(0, count - 1);
				}
				store.c.z(styles);
			}
		}
    }
}
