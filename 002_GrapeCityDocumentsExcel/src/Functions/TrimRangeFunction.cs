/*
 * Evaluates TRIMRANGE, narrowing a reference or an array to its used part. The row and column trim
 * codes are checked first. A single-area reference is then resolved to its sheet, its used range
 * is looked up, and a new reference is built from those bounds; an array value is narrowed to a
 * sub-grid between its occupied bounds. Codes 1 and 3 trim the leading side, and codes 2 and 3
 * trim the trailing side.
 */
using System;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
	internal class TrimRangeFunction : ValueFunction
	{
		public TrimRangeFunction() : base(new[] { "TRIMRANGE" })
		{
			this.RequiredArguments = new ParameterList(new ParameterDescriptor[]
			{
				new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Element),
				new ParameterDescriptor(ExpectedValueTypes.Element)
			});
            this.AcceptsBlanks = true;
        }

		public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
		{
			var range = args.GetValue(context, 0);

			var rowsValue = args.IsOmitted(1) ? args.GetNumber(context, 1) : 3.0;
			var rowTrim = Convert.ToInt32(rowsValue);
			var columnsValue = args.IsOmitted(2) ? args.GetNumber(context, 2) : 3.0;
			var columnTrim = Convert.ToInt32(columnsValue);

			var baseRow = context.Column;
			var baseColumn = context.Depth;
			// Trim codes must be whole numbers from 0 to 3. Convert.ToInt32 rounds, so 1.5 becomes
			// 2, and the nonzero difference rejects it.
			if (rowTrim < 0 || rowTrim > 3 || columnTrim < 0 || columnTrim > 3 || rowsValue - (double)rowTrim != 0.0 ||
				columnsValue - (double)columnTrim != 0.0)
			{
				CellRange4 errorRange = new CellRange4(context.Options, true);
				errorRange.OnSetError(CalcError.Value);
				return errorRange;
			}

			if (range.Kind == OperandKind.Reference)
			{
				var areaCount = range.Cells.Count();
				// Only a reference with exactly one area is trimmed.
				if (areaCount == 0 || areaCount > 1)
				{
					context.Error = CalcError.Value;
					return null;
				}

				CellReference reference = range.Cells.First();
				CellRange5? usedRange = null;
				// A reference carrying two sheet names must name the current sheet at both ends.
				if (reference.SheetName != null && reference.LastSheetName != null)
				{
					if (reference.SheetName != reference.LastSheetName || reference.SheetName != context.Sheet.Name)
					{
						context.Error = CalcError.Value;
						return null;
					}
				}

				var sheet = context.Sheet;
				if (reference.SheetName != null)
				{
					// A nonzero sheet index is used for the lookup together with the name;
					// otherwise the sheet is found by name alone. An unknown sheet gives #REF!.
					if (reference.SheetIndex != 0)
					{
						sheet = context.Sheet.Workbook.ef(reference.SheetIndex, reference.SheetName);
					}
					else
					{
						sheet = context.Sheet.Workbook.cy[reference.SheetName];
					}

					if (sheet == null)
					{
						context.Error = CalcError.Ref;
						return null;
					}
				}

				// Relative coordinates are offsets from the base position, so they are added to it
				// to get absolute sheet coordinates.
				var area = new CellRange5((!reference.IsRowRelative) ? reference.StartRow : (baseRow + reference.StartRow),
					(!reference.IsColumnRelative) ? reference.StartColumn : (baseColumn + reference.StartColumn),
					reference.RowCount, reference.ColumnCount);
				sheet.ClearRange(area);
				usedRange = sheet.GetUsedRange(area);
				// A range with no used cells gives #REF!.
				if (usedRange.Value.IsEmpty)
				{
					context.Error = CalcError.Ref;
					return null;
				}

				var used = usedRange.Value;
				CellRange4 resultRange = new CellRange4(context.Options, true);
				var trimmed = reference;
				trimmed.SheetName = reference.SheetName;
				trimmed.LastSheetName = reference.LastSheetName;
				var lastRowRelative = reference.IsLastRowRelative;
				var lastColumnRelative = reference.IsLastColumnRelative;
				// New bounds are turned back into offsets when that side of the reference is
				// relative. Example: an absolute reference over rows 0 to 99, with used rows 4 to
				// 9 (Row 4, RowCount 6) and row trim 3, becomes rows 4 to 9.
				if (rowTrim == 1 || rowTrim == 3)
				{
					trimmed.StartRow = (reference.IsRowRelative ? (used.Row - baseRow) : used.Row);
					trimmed.EndRow = reference.EndRow;
				}

				if (rowTrim == 2 || rowTrim == 3)
				{
					trimmed.EndRow = (lastRowRelative ? (used.RowCount + used.Row - 1 - baseRow) : (used.RowCount + used.Row - 1));
				}

				if (columnTrim == 1 || columnTrim == 3)
				{
					trimmed.StartColumn = (reference.IsColumnRelative ? (used.Column - baseColumn) : used.Column);
					trimmed.EndColumn = reference.EndColumn;
				}

				if (columnTrim == 2 || columnTrim == 3)
				{
					trimmed.EndColumn = (lastColumnRelative ? (used.Column + used.ColumnCount - 1 - baseColumn) : (used.ColumnCount + used.Column - 1));
				}

				// The last-row and last-column relativity is written back into the flags of the
				// trimmed reference.
				if (lastRowRelative)
				{
					trimmed.Flags |= CellReferenceFlags.LastRowIsRelative;
				}

				if (lastColumnRelative)
				{
					trimmed.Flags |= CellReferenceFlags.LastColumnIsRelative;
				}

				resultRange.SetReference(trimmed);
				return resultRange;
			}

			// Array values are trimmed in memory: the bounds are clamped to the grid, and a view
			// over the kept part is returned.
			if (range.IsSingleCell)
			{
				var grid = range.GetArea(0, PoolMode.None);
				var firstRow = 0;
				var lastRow = grid.Rows - 1;
				var firstColumn = 0;
				var lastColumn = grid.Columns - 1;
				if (rowTrim == 1 || rowTrim == 3)
				{
					firstRow = Math.Max(0, grid.MinRow);
				}

				if (rowTrim == 2 || rowTrim == 3)
				{
					lastRow = Math.Min(grid.Rows - 1, grid.MaxRow);
				}

				if (columnTrim == 1 || columnTrim == 3)
				{
					firstColumn = Math.Max(0, grid.MinColumn);
				}

				if (columnTrim == 2 || columnTrim == 3)
				{
					lastColumn = Math.Min(grid.Columns - 1, grid.MaxColumn);
				}

				// If no occupied part is left, the result is #CALC!.
				if (firstRow > lastRow || firstColumn > lastColumn)
				{
					context.Error = CalcError.Calc;
					return null;
				}

				CellRange4 arrayRange = new CellRange4(context.Options, true);
				arrayRange.OnSetArea(new SubGrid(grid, firstRow, lastRow, firstColumn, lastColumn));
				return arrayRange;
			}

			// An error operand is returned unchanged.
			if (range.ValueType == CellValueType2.Error)
			{
				return range;
			}

			return null;
		}
	}
}
