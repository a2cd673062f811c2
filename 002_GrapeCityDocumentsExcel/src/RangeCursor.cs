/*
 * Cursor that walks the cells selected by a CalcOperand on one worksheet, run by run and column by
 * column, and bulk-writes a calculated value into matching cells. Apply, or the SetFormula
 * overload taking ranges, loads the first run, points Names at that column's cell array and
 * computes Extent from the column's segment list. IsHidden then moves the cursor forward and
 * returns false once every segment is used up. With non-empty bounds, positions are offsets Index3
 * and Index4 from the bounds origin; otherwise MaxRows and Limit move directly.
 */
using System;

namespace GrapeCity.Documents.Excel
{
	internal class RangeCursor : FormulaSheetBase
	{
		public Worksheet4 Sheet2;

		/// <summary>
		/// operand[s].ivk up to operand[s].ivl bound the Sheet2.Columns indices of segment s, and
		/// operand[s].e is indexed by runIndex up to its SpanCount.
		/// </summary>
		private CalcOperand operand;

		private int segmentIndex;

		private int runIndex;

		/// <summary>
		/// Bounds given to Apply; IsHidden uses offsets from its origin only when both its counts
		/// are positive.
		/// </summary>
		private CellRange5 range;

		public override IWorksheet3 Workbook3
		{
			get
			{
				return this.Sheet2;
			}
		}

		public RangeCursor(IWorkbookModel2 workbook) : base(workbook)
		{
		}

		public override void Apply(IWorksheet3 sheet, CellRange5 bounds, CalcOperand ranges)
		{
			this.Sheet2 = (sheet as Worksheet4);
			this.range = bounds;
			this.operand = ranges;
			this.segmentIndex = 0;
			this.runIndex = 0;
			// Origin of the bounds; IsHidden leaves Limit and MaxRows fixed in this mode and moves
			// only the offsets.
			this.Limit = this.range.Column;
			this.MaxRows = this.range.Row;
			int firstRow = this.operand[0].ivk;
			this.Dimensions = this.operand[0].e[0];
			int firstColumn = this.Dimensions.iux;
			this.Index1 = this.range.RowCount;
			this.Index2 = this.range.ColumnCount;
			// Start offsets from the origin; e.g. range.Row 2 and a first run starting at 5 give
			// Index3 3.
			this.Index3 = firstColumn - this.MaxRows;
			this.Index4 = firstRow - this.Limit;
			this.Names = this.Sheet2.Columns[firstRow].jch;
			SpanList spans = this.Sheet2.Columns[firstRow].aa;
			int segment = spans.FindSegment(firstColumn);
			SegmentInfo info = spans[segment];
			// Extent comes from the segment holding the start position as position - info.c +
			// info.b; e.g. position 5, info.c 4 and info.b 10 give 11.
			this.Extent = firstColumn - info.c + info.b;
			this.MaxColumns = 0;
		}

		/// <summary>
		/// Absolute-mode start: Limit is the first segment's starting Sheet2.Columns index and
		/// MaxRows the first run's start, with Extent derived as in Apply.
		/// </summary>
		public override void SetFormula(IWorksheet3 sheet, CalcOperand ranges)
		{
			this.Sheet2 = (sheet as Worksheet4);
			this.range = CellRange5.Empty;
			this.operand = ranges;
			this.segmentIndex = 0;
			this.runIndex = 0;
			this.Limit = this.operand[0].ivk;
			this.Dimensions = this.operand[0].e[0];
			this.MaxRows = this.Dimensions.iux;
			this.Names = this.Sheet2.Columns[this.Limit].jch;
			SpanList spans = this.Sheet2.Columns[this.Limit].aa;
			int segment = spans.FindSegment(this.MaxRows);
			SegmentInfo info = spans[segment];
			this.Extent = this.MaxRows - info.c + info.b;
			this.MaxColumns = 0;
		}

		/// <summary>
		/// Only repositions the cursor; operand, runs, Names and Extent keep their earlier values.
		/// </summary>
		public override void SetFormula(IWorksheet3 sheet, int row, int column)
		{
			this.range = CellRange5.Empty;
			this.Sheet2 = (sheet as Worksheet4);
			this.Limit = column;
			this.MaxRows = row;
			this.MaxColumns = 0;
		}

		/// <summary>
		/// Writes value into every cell whose ReferenceId equals referenceId, scanning the first
		/// jcq entries of jch for each Sheet2.Columns index from run.ivk up to but excluding
		/// run.ivl in ranges[0] to ranges[ranges.i - 1]. The cursor position is neither used nor
		/// moved; only Sheet2 must already be set.
		/// </summary>
		public override void Fill(CalcOperand ranges, int referenceId, CalcValue value)
		{            
			// The value is read once before each scan; a Kind with no case here writes nothing.
			switch (value.Kind)
			{
				case CellValueType2.Empty:
					for (int j = 0; j < ranges.i; j++)
					{
						CellRun run = ranges[j];
						for (int k = run.ivk; k < run.ivl; k++)
						{
							CellValue3[] cells = this.Sheet2.Columns[k].jch;
							int count = this.Sheet2.Columns[k].jcq;
							int l = 0;
							while (l < count)
							{
								if (cells[l].ReferenceId == referenceId)
								{
									cells[l].SetEmpty();
								}
								l++;
							}
						}
					}
					return;
				case CellValueType2.Number:
					{
						double number = value.Number;
						for (int j = 0; j < ranges.i; j++)
						{
							CellRun run = ranges[j];
							for (int k = run.ivk; k < run.ivl; k++)
							{
								CellValue3[] cells = this.Sheet2.Columns[k].jch;
								int count = this.Sheet2.Columns[k].jcq;
								int l = 0;
								while (l < count)
								{
									if (cells[l].ReferenceId == referenceId)
									{
										cells[l].SetNumber(number);
									}
									l++;
								}
							}
						}
						return;
					}
				case CellValueType2.Text:
					{
						// When TextIndex is negative an index is obtained once from
						// Book.Calculation.i before the scan, and every matching cell gets that
						// same index.
						int textIndex = value.TextIndex;
						if (textIndex < 0)
						{
							textIndex = this.Sheet2.Book.Calculation.i(value.Text, false, false);
						}
						for (int j = 0; j < ranges.i; j++)
						{
							CellRun run = ranges[j];
							for (int k = run.ivk; k < run.ivl; k++)
							{
								CellValue3[] cells = this.Sheet2.Columns[k].jch;
								int count = this.Sheet2.Columns[k].jcq;
								int l = 0;
								while (l < count)
								{
									if (cells[l].ReferenceId == referenceId)
									{
										cells[l].SetText(textIndex);
									}
									l++;
								}
							}
						}
						return;
					}
				case CellValueType2.Logical:
					{
						bool logical = value.Logical;
						for (int j = 0; j < ranges.i; j++)
						{
							CellRun run = ranges[j];
							for (int k = run.ivk; k < run.ivl; k++)
							{
								CellValue3[] cells = this.Sheet2.Columns[k].jch;
								int count = this.Sheet2.Columns[k].jcq;
								int l = 0;
								while (l < count)
								{
									if (cells[l].ReferenceId == referenceId)
									{
										cells[l].SetLogical(logical);
									}
									l++;
								}
							}
						}
						return;
					}
				case CellValueType2.Error:
					{
						CalcError error = value.Error;
						for (int j = 0; j < ranges.i; j++)
						{
							CellRun run = ranges[j];
							for (int k = run.ivk; k < run.ivl; k++)
							{
								CellValue3[] cells = this.Sheet2.Columns[k].jch;
								int count = this.Sheet2.Columns[k].jcq;
								int l = 0;
								while (l < count)
								{
									if (cells[l].ReferenceId == referenceId)
									{
										cells[l].SetError(error);
									}
									l++;
								}
							}
						}
						return;
					}
				case CellValueType2.UserDefined:
					{
						// Likewise, a negative UserIndex is replaced once through
						// Book.Fonts.AddValue before the scan.
						int userIndex = value.UserIndex;
						if (userIndex < 0)
						{
							userIndex = this.Sheet2.Book.Fonts.AddValue(value.ObjectValue, 1);
						}
						for (int j = 0; j < ranges.i; j++)
						{
							CellRun run = ranges[j];
							for (int k = run.ivk; k < run.ivl; k++)
							{
								CellValue3[] cells = this.Sheet2.Columns[k].jch;
								int count = this.Sheet2.Columns[k].jcq;
								int l = 0;
								while (l < count)
								{
									if (cells[l].ReferenceId == referenceId)
									{
										cells[l].SetUserDefined(userIndex);
									}
									l++;
								}
							}
						}
						break;
					}
			}
		}

		/// <summary>
		/// Advances the cursor for a position and reports whether it is still inside the operand. A
		/// position below Dimensions.iuy stays in the current run; otherwise the cursor steps to
		/// the next run, column or segment and lands at the new run's start whatever column was
		/// passed.
		/// </summary>
		public override bool IsHidden(int column)
		{
			// Bounded mode: the column index is Limit + Index4 and the position MaxRows + Index3.
			if (this.range.RowCount > 0 && this.range.ColumnCount > 0)
			{
				if (column < this.Dimensions.iuy)
				{
					// Moving within the run shifts Extent by the same distance; e.g. MaxRows 2,
					// Index3 3 (position 5) and column 8 add 3 to Extent and set Index3 to 6.
					if (column > this.Dimensions.iux)
					{
						this.Extent += column - (this.MaxRows + this.Index3);
						this.Index3 = column - this.range.Row;
					}
					else if (column < 0)
					{
                        throw new InvalidOperationException();
                    }
					return true;
				}
				// Past the run's end: after a column's last run, the next column follows; reaching
				// operand[segmentIndex].ivl moves to the next segment's ivk, and running out of
				// segments returns false.
				this.runIndex++;
				if (this.runIndex >= this.operand[this.segmentIndex].e.SpanCount)
				{
					this.Index4++;
					if (this.Limit + this.Index4 >= this.operand[this.segmentIndex].ivl)
					{
						this.segmentIndex++;
						if (this.segmentIndex >= this.operand.i)
						{
							return false;
						}
						this.Index4 = this.operand[this.segmentIndex].ivk - this.Limit;
					}
					this.runIndex = 0;
					this.Names = this.Sheet2.Columns[this.Limit + this.Index4].jch;
				}
				this.Dimensions = this.operand[this.segmentIndex].e[this.runIndex];
				// Re-anchor on the new run's start and recompute Extent from that column's segment
				// list, as in Apply.
				this.Index3 = this.Dimensions.iux - this.MaxRows;
				int segment = this.Sheet2.Columns[this.Limit + this.Index4].aa.FindSegment(this.MaxRows + this.Index3);
				SegmentInfo info = this.Sheet2.Columns[this.Limit + this.Index4].aa[segment];
				this.Extent = this.MaxRows + this.Index3 - info.c + info.b;
				return true;
			}
			// Absolute mode: Limit is the column index and MaxRows the current position, both
			// moved in place.
			this.MaxColumns = 0;
			if (column < this.Dimensions.iuy)
			{
				if (column > this.Dimensions.iux)
				{
					this.Extent += column - this.MaxRows;
					this.MaxRows = column;
				}
				else if (column < 0)
				{
					throw new InvalidOperationException();
                }
				return true;
			}
			this.runIndex++;
			if (this.runIndex >= this.operand[this.segmentIndex].e.SpanCount)
			{
				this.Limit++;
				if (this.Limit >= this.operand[this.segmentIndex].ivl)
				{
					this.segmentIndex++;
					if (this.segmentIndex >= this.operand.i)
					{
						return false;
					}
					this.Limit = this.operand[this.segmentIndex].ivk;
				}
				this.runIndex = 0;
				this.Names = this.Sheet2.Columns[this.Limit].jch;
			}
			this.Dimensions = this.operand[this.segmentIndex].e[this.runIndex];
			this.MaxRows = this.Dimensions.iux;
			int segment2 = this.Sheet2.Columns[this.Limit].aa.FindSegment(this.MaxRows);
			SegmentInfo info2 = this.Sheet2.Columns[this.Limit].aa[segment2];
			this.Extent = this.MaxRows - info2.c + info2.b;
			return true;
		}

		/// <summary>
		/// Copies every cursor field, base state included, so the copy advances independently from
		/// the same position while sharing Sheet2 and the Names array.
		/// </summary>
		public override FormulaSheetBase Clone()
		{
			RangeCursor cursor = new RangeCursor(this.Workbook);
			cursor.Sheet2 = this.Sheet2;
			cursor.operand = this.operand;
			cursor.segmentIndex = this.segmentIndex;
			cursor.runIndex = this.runIndex;
			cursor.range = this.range;
			cursor.Limit = this.Limit;
			cursor.MaxRows = this.MaxRows;
			cursor.Dimensions = this.Dimensions;
			cursor.MaxColumns = this.MaxColumns;
			cursor.Extent = this.Extent;
			cursor.Index1 = this.Index1;
			cursor.Index2 = this.Index2;
			cursor.Index3 = this.Index3;
			cursor.Index4 = this.Index4;
			cursor.Kind = this.Kind;
			cursor.Offset = this.Offset;
			cursor.Names = this.Names;
			return cursor;
		}
	}
}
