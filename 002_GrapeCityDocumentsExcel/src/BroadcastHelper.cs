/*
 * Applies a two-argument value operation element by element over two formula arguments and returns
 * the results as an array range. A side with one row or one column is repeated across the other
 * side. Broadcast reads each argument either as a grid area or as one evaluated value in a 1x1
 * grid, and computes the value for untouched cells once from the grids' defaults. It then fills
 * the populated bounding box through Process, Process1 or Process2, chosen by cell count. Cells
 * beyond the shared extent get NA errors or Converter values, and the input grids are released
 * before the result grid goes into a new CellRange4.
 */
using System;
using System.Runtime.CompilerServices;

namespace GrapeCity.Documents.Excel
{
	static class BroadcastHelper
	{
		/// <summary>
		/// firstIndex and secondIndex pick the formula arguments for the left and right side, and
		/// operation is always called as operation(left, right), so order matters for comparisons.
		/// toScalar changes how each side's flag is computed, and convertValueToText picks the rule
		/// for cells outside the valid extent.
		/// </summary>
		public static RangeReference Broadcast(ICalcState state, IEvaluationContext context, bool toScalar,
			Func<CalcValue, CalcValue, CalcValue> operation, bool convertValueToText = false, int firstIndex = 0, int secondIndex = 1)
		{
			var leftArray = context.GetValue(state, firstIndex);
			// With toScalar the flag comes from IsMissing for this argument, otherwise from
			// IsSingleCell. A true flag takes the argument as a grid area, and a false one
			// collapses it through Evaluate into one value.
			bool scalarLeft = toScalar ? context.IsMissing(firstIndex) : leftArray.IsSingleCell;
			// A value reporting IsWhole always takes the single-value path, overriding the check
			// above.
			if (leftArray.IsWhole)
			{
				scalarLeft = false;
			}

			CellGrid3 leftPool;
			if (scalarLeft)
			{
				// The area keeps its own row and column counts, and those counts drive the
				// broadcasting below.
				leftPool = leftArray.GetArea(0, PoolMode.PoolAllocatedItems);
			}
			else
			{
				// A 1x1 grid without pooling holds the evaluated value, so the fill code treats
				// both kinds of input as grids.
				leftPool = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
				leftPool[0, 0] = leftArray.Evaluate(state);
			}

			var rightArray = context.GetValue(state, secondIndex);
			bool scalarRight = toScalar ? context.IsMissing(secondIndex) : rightArray.IsSingleCell;
			if (rightArray.IsWhole)
			{
				scalarRight = false;
			}

			// This is the result for every cell the fill loops never write. An area side
			// contributes its grid's DefaultValue, which stands for its unpopulated cells, and a
			// single-value side contributes the value itself. The value becomes the result grid's
			// default, so operation runs once for all such cells.
			CalcValue newScalarValue;

			CellGrid3 rightPool;
			if (scalarRight)
			{
				rightPool = rightArray.GetArea(0, PoolMode.PoolAllocatedItems);
				if (scalarLeft)
				{
					newScalarValue = operation(leftPool.DefaultValue, rightPool.DefaultValue);
				}
				else
				{
					newScalarValue = operation(leftPool[0, 0], rightPool.DefaultValue);
				}
			}
			else
			{
				rightPool = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
				rightPool[0, 0] = rightArray.Evaluate(state);

				if (scalarLeft)
				{
					newScalarValue = operation(leftPool.DefaultValue, rightPool[0, 0]);
				}
				else
				{
					newScalarValue = operation(leftPool[0, 0], rightPool[0, 0]);
				}
			}

			// These are the input sizes before broadcasting; a size of 1 in a dimension means that
			// side repeats along it.
			int leftRows = leftPool.GetLength(0);
			int leftColumns = leftPool.GetLength(1);

			int rightRows = rightPool.GetLength(0);
			int rightColumns = rightPool.GetLength(1);

			// Example: left 3x1 and right 1x4 give a 3x4 result, pairing each left row with each
			// right column.
			int resultRows = Math.Max(leftRows, rightRows);
			int resultColumns = Math.Max(leftColumns, rightColumns);

			// When both sides have more than one row, only the shorter count pairs real cells.
			// Left 3x2 with right 2x2 gives resultRows 3 but validRows 2, so row 2 goes to the
			// out-of-range pass below. Columns follow the same rule.
			int validRows = resultRows;
			if (leftRows > 1 && rightRows > 1)
			{
				validRows = Math.Min(leftRows, rightRows);
			}

			int validColumns = resultColumns;
			if (leftColumns > 1 && rightColumns > 1)
			{
				validColumns = Math.Min(leftColumns, rightColumns);
			}

			var pool = new CellGrid3(resultRows, resultColumns, newScalarValue, ZOrderMode.Default, PoolMode.PoolAllocatedItems);

			// PopulatedCells bounds the stored values of each grid; only the box around both is
			// computed, because everything outside it equals newScalarValue.
			var leftRect = leftPool.PopulatedCells;
			var rightRect = rightPool.PopulatedCells;

			// Start is the smaller start and end is the larger start-plus-count, exclusive. Left
			// StartRow 0 with RowCount 3 and right StartRow 0 with RowCount 1 give rows 0 up to 3.
			int beginRow = Math.Min(leftRect.StartRow, rightRect.StartRow);
			int endRow = Math.Max(leftRect.StartRow + leftRect.RowCount, rightRect.StartRow + rightRect.RowCount);

			int beginColumn = Math.Min(leftRect.StartColumn, rightRect.StartColumn);
			int endColumn = Math.Max(leftRect.StartColumn + leftRect.ColumnCount, rightRect.StartColumn + rightRect.ColumnCount);

			// Clipping the end to the valid extent keeps the fill loops out of the region handled
			// by the out-of-range pass.
			int endValidRow = Math.Min(endRow, validRows);
			int endValidColumn = Math.Min(endColumn, validColumns);

			// This is the number of cells the fill will visit, and it picks the strategy. For
			// example, rows 0 to 10 by columns 0 to 5 is 50 cells, which goes to Process1.
			int cellCount = (endValidRow - beginRow) * (endValidColumn - beginColumn);

			// Below 25 cells the per-cell branching of Process is used.
			if (cellCount < 25)
			{
				Process(operation, leftPool, rightPool,
					leftRows, leftColumns, rightRows, rightColumns,
					pool, beginRow, beginColumn,
					endValidRow, endValidColumn);
			}
			else
			{
				bool applied = false;

				// From 100 cells a chunk-cursor walk is tried; a null cursor from any of the three
				// grids sends the work to Process1 instead.
				if (cellCount >= 100)
				{
					// Each cursor spans rows beginRow to endValidRow of its grid, and Process2
					// steps through them in time with its loops.
					var leftRangeEnumerator = leftPool.RowRange(beginRow, endValidRow).GetChunkCursor();
					if (leftRangeEnumerator != null)
					{
						var rightRangeEnumerator = rightPool.RowRange(beginRow, endValidRow).GetChunkCursor();
						if (rightRangeEnumerator != null)
						{
							var results = pool.RowRange(beginRow, endValidRow).GetChunkCursor();
							if (results != null)
							{
								Process2(operation, leftPool, rightPool, leftRows, leftColumns, rightRows, rightColumns,
									beginRow, beginColumn, endValidRow, endValidColumn, leftRangeEnumerator,
									rightRangeEnumerator, results);
								applied = true;
							}
						}
					}
				}

				// This runs for 25 to 99 cells, or when a cursor was unavailable.
				if (!applied)
				{
					Process1(operation, leftPool, rightPool,
						leftRows, leftColumns, rightRows, rightColumns,
						pool, beginRow, beginColumn,
						endValidRow, endValidColumn);
				}
			}


			// Out-of-range cells form an L shape. The first loop pair covers every column of rows
			// at or past validRows, and the second covers the columns past validColumns in the
			// rows above, so no cell is visited twice. For a 3x4 result with valid 2x3, this
			// visits (2,0..3) and then (0,3) and (1,3).
			if (convertValueToText)
			{
				for (int r = validRows; r < resultRows; r++)
				{
					for (int c = 0; c < resultColumns; c++)
					{
						Converter(r, c, rightPool, leftPool, pool);
					}
				}

				for (int c = validColumns; c < resultColumns; c++)
				{
					for (int r = 0; r < validRows; r++)
					{
						Converter(r, c, rightPool, leftPool, pool);
					}
				}
			}
			else
			{
				// Without conversion, each out-of-range cell becomes an NA error, replacing the
				// default newScalarValue.
				for (int r = validRows; r < resultRows; r++)
				{
					for (int c = 0; c < resultColumns; c++)
					{
						pool[r, c] = new CalcValue { Error = CalcError.NA };
					}
				}

				for (int c = validColumns; c < resultColumns; c++)
				{
					for (int r = 0; r < validRows; r++)
					{
						pool[r, c] = new CalcValue { Error = CalcError.NA };
					}
				}
			}

			// pool itself is not released here, because it becomes the area of the returned range.
			leftPool.Release();
			rightPool.Release();

			// The result grid becomes the area of a new range built from the context settings, and
			// that range carries the array result back to the caller.
			var array = new CellRange4(context.Settings, true);
			array.OnSetArea(pool);

			return array;
		}

		/// <summary>
		/// Fills one out-of-range cell when convertValueToText is set. Only a cell inside the left
		/// grid's stretched extent and outside the right grid's gets a non-error value. That value
		/// is Logical false, unless the matching left value reports Logical, in which case it is
		/// NA; every other cell gets NA.
		/// </summary>
		private static void Converter(int row, int col, CellGrid3 rightPool, CellGrid3 leftPool, CellGrid3 pool)
		{
			if (!IsOutOfIndexRange(row, col, leftPool) && IsOutOfIndexRange(row, col, rightPool))
			{
				// A one-row or one-column left grid is read at index 0 in that dimension, the same
				// rule the fill loops use.
				int r = leftPool.Rows == 1 ? 0 : row;
				int c = leftPool.Columns == 1 ? 0 : col;

				var left = leftPool[r, c];
				if (left.Logical)
				{
					pool[row, col] = new CalcValue { Error = CalcError.NA };
				}
				else
				{
					pool[row, col] = new CalcValue { Logical = false };
				}
			}
			else
			{
				pool[row, col] = new CalcValue { Error = CalcError.NA };
			}
		}

		/// <summary>
		/// Reports whether a position lies beyond a grid once its single row or single column is
		/// stretched. A 1x3 grid treats (5,2) as in range because its row repeats downward, while a
		/// 2x2 grid treats (2,0) as out of range.
		/// </summary>
		static bool IsOutOfIndexRange(int row, int col, CellGrid3 pool)
		{
			// A single row covers any row index, so only the column is checked here.
			if (pool.Rows == 1)
			{
				if (col < pool.Columns)
					return false;
			}

			// A single column covers any column index. A 1x1 grid stretches in one direction per
			// query: (5,0) and (0,5) are in range, but (5,3) falls through to true.
			if (pool.Columns == 1)
			{
				if (row < pool.Rows)
					return false;
			}

			if ((row < pool.Rows) && (col < pool.Columns))
				return false;

			return true;
		}

		/// <summary>
		/// This is the fill for mid-sized work. The four size tests that Process repeats per cell
		/// are made once here, selecting one of sixteen loops. In each loop, a side that is fixed
		/// along a dimension is read outside the loop over that dimension.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Process1(Func<CalcValue, CalcValue, CalcValue> operation, CellGrid3 leftPool,
			CellGrid3 rightPool, int leftRows, int leftColumns, int rightRows,
			int rightColumns, CellGrid3 pool, int beginRow, int beginColumn,
			int endValidRow, int endValidColumn)
        {
			// Branches test leftRows, leftColumns, rightRows and rightColumns in that order, each
			// for more than one; a count of 1 means index 0 is read in that dimension.
			if (leftRows > 1)
			{
				if (leftColumns > 1)
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[r, c];
									var right = rightPool[r, c];

									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							// Right is a single column, so its value depends only on the row and
							// is read once per row.
							for (int r = beginRow; r < endValidRow; r++)
							{
								var right = rightPool[r, 0];
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[r, c];
									pool[r, c] = operation(left, right);
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[r, c];
									var right = rightPool[0, c];

									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							var right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[r, c];
									pool[r, c] = operation(left, right);
								}
							}
						}
					}
				}
				else
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								var left = leftPool[r, 0];
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var right = rightPool[r, c];
									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							// Both sides are single columns, so every cell of a row gets the same
							// inputs, yet operation is still called per cell here.
							for (int r = beginRow; r < endValidRow; r++)
							{
								var left = leftPool[r, 0];
								var right = rightPool[r, 0];

								for (int c = beginColumn; c < endValidColumn; c++)
								{
									pool[r, c] = operation(left, right);
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								var left = leftPool[r, 0];
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var right = rightPool[0, c];
									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							var right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								var left = leftPool[r, 0];
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									pool[r, c] = operation(left, right);
								}
							}
						}
					}
				}
			}
			else
			{
				if (leftColumns > 1)
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[0, c];
									var right = rightPool[r, c];

									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[0, c];
									var right = rightPool[r, 0];

									pool[r, c] = operation(left, right);
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[0, c];
									var right = rightPool[0, c];

									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							var right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var left = leftPool[0, c];
									pool[r, c] = operation(left, right);
								}
							}
						}
					}
				}
				else
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							var left = leftPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var right = rightPool[r, c];

									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							var left = leftPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								var right = rightPool[r, 0];

								for (int c = beginColumn; c < endValidColumn; c++)
								{
									pool[r, c] = operation(left, right);
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							var left = leftPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									var right = rightPool[0, c];

									pool[r, c] = operation(left, right);
								}
							}
						}
						else
						{
							var left = leftPool[0, 0];
							var right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									pool[r, c] = operation(left, right);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This is the fill for 100 or more cells, with the same sixteen-branch layout as Process1.
		/// A side with more than one row is read through its chunk cursor rather than the indexer,
		/// and every result goes through the result cursor. Each Advance moves a cursor to its next
		/// value in row-major order: once per visited cell, or once per row for a single-column
		/// side.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void Process2(Func<CalcValue, CalcValue, CalcValue> operation, CellGrid3 leftPool,
			CellGrid3 rightPool, int leftRows, int leftColumns, int rightRows,
			int rightColumns, int beginRow, int beginColumn,
			int endValidRow, int endValidColumn, ChunkCursor leftRangeEnumerator,
			ChunkCursor rightRangeEnumerator, ChunkCursor results)
		{
			if (leftRows > 1)
			{
				if (leftColumns > 1)
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									// Left, right and result cursors advance together, one step
									// per cell.
									leftRangeEnumerator.Advance();
									CalcValue left = leftRangeEnumerator.Current2;
									rightRangeEnumerator.Advance();
									CalcValue right = rightRangeEnumerator.Current2;
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
						else
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								rightRangeEnumerator.Advance();
								CalcValue right = rightRangeEnumerator.Current2;
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									leftRangeEnumerator.Advance();
									CalcValue left = leftRangeEnumerator.Current2;
									CalcValue ret = operation(left, right);
									results.Advance();
									results.Current2 = ret;
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									leftRangeEnumerator.Advance();
									CalcValue left = leftRangeEnumerator.Current2;
									CalcValue right = rightPool[0, c];
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
						else
						{
							CalcValue right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									leftRangeEnumerator.Advance();
									CalcValue left = leftRangeEnumerator.Current2;
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
					}
				}
				else
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								leftRangeEnumerator.Advance();
								CalcValue left = leftRangeEnumerator.Current2;
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									rightRangeEnumerator.Advance();
									CalcValue right = rightRangeEnumerator.Current2;
									CalcValue ret = operation(left, right);

									results.Advance();
									results.Current2 = ret;
								}
							}
						}
						else
						{
							// Both sides are single columns, so operation runs once per row and
							// that value is written to each column of the row.
							for (int r = beginRow; r < endValidRow; r++)
							{
								leftRangeEnumerator.Advance();
								CalcValue left = leftRangeEnumerator.Current2;
								rightRangeEnumerator.Advance();
								CalcValue right = rightRangeEnumerator.Current2;
								CalcValue ret = operation(left, right);

								for (int c = beginColumn; c < endValidColumn; c++)
								{
									results.Advance();
									results.Current2 = ret;
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								leftRangeEnumerator.Advance();
								CalcValue left = leftRangeEnumerator.Current2;
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									CalcValue right = rightPool[0, c];
									CalcValue ret = operation(left, right);

									results.Advance();
									results.Current2 = ret;
								}
							}
						}
						else
						{
							CalcValue right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								leftRangeEnumerator.Advance();
								CalcValue left = leftRangeEnumerator.Current2;

								for (int c = beginColumn; c < endValidColumn; c++)
								{
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
					}
				}
			}
			else
			{
				// With one left row, left values come from leftPool row 0 through the indexer, and
				// only the right and result cursors move.
				if (leftColumns > 1)
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									CalcValue left = leftPool[0, c];
									rightRangeEnumerator.Advance();
									CalcValue right = rightRangeEnumerator.Current2;
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
						else
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								rightRangeEnumerator.Advance();
								CalcValue right = rightRangeEnumerator.Current2;

								for (int c = beginColumn; c < endValidColumn; c++)
								{
									CalcValue left = leftPool[0, c];
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									CalcValue left = leftPool[0, c];
									CalcValue right = rightPool[0, c];
									CalcValue ret = operation(left, right);

									results.Advance();
									results.Current2 = ret;
								}
							}
						}
						else
						{
							CalcValue right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									CalcValue left = leftPool[0, c];
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
					}
				}
				else
				{
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							CalcValue left = leftPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									rightRangeEnumerator.Advance();
									CalcValue right = rightRangeEnumerator.Current2;
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
						else
						{
							CalcValue left = leftPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								rightRangeEnumerator.Advance();
								CalcValue right = rightRangeEnumerator.Current2;

								for (int c = beginColumn; c < endValidColumn; c++)
								{
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							CalcValue left = leftPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									CalcValue right = rightPool[0, c];
									CalcValue ret = operation(left, right);

									results.Advance();
									results.Current2 = ret;
								}
							}
						}
						else
						{
							CalcValue left = leftPool[0, 0];
							CalcValue right = rightPool[0, 0];
							for (int r = beginRow; r < endValidRow; r++)
							{
								for (int c = beginColumn; c < endValidColumn; c++)
								{
									results.Advance();
									results.Current2 = operation(left, right);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This is the fill for fewer than 25 cells: one double loop that decides, for each cell
		/// and from the four sizes, which index to read on each side. For example, left 3x1 and
		/// right 1x4 at cell (2,3) read left[2,0] and right[0,3].
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Process(Func<CalcValue, CalcValue, CalcValue> operation, CellGrid3 leftPool,
			CellGrid3 rightPool, int leftRows, int leftColumns, int rightRows,
			int rightColumns, CellGrid3 pool, int beginRow, int beginColumn,
			int endValidRow, int endValidColumn)
        {
			for (int r = beginRow; r < endValidRow; r++)
			{
				for (int c = beginColumn; c < endValidColumn; c++)
				{
					CalcValue left;
					// A dimension of size 1 is always read at index 0, which repeats that row or
					// column across the result.
					if (leftRows > 1)
					{
						if (leftColumns > 1)
						{
							left = leftPool[r, c];
						}
						else
						{
							left = leftPool[r, 0];
						}
					}
					else
					{
						if (leftColumns > 1)
						{
							left = leftPool[0, c];
						}
						else
						{
							left = leftPool[0, 0];
						}
					}

					CalcValue right;
					if (rightRows > 1)
					{
						if (rightColumns > 1)
						{
							right = rightPool[r, c];
						}
						else
						{
							right = rightPool[r, 0];
						}
					}
					else
					{
						if (rightColumns > 1)
						{
							right = rightPool[0, c];
						}
						else
						{
							right = rightPool[0, 0];
						}
					}

					pool[r, c] = operation(left, right);
				}
			}
		}
	}
}
