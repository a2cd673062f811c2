using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
	internal partial class CellRange4 : RangeReference
	{
		/// <summary>
		/// Selects the live representation. Const uses constant or matrix, Reference uses
		/// references and the resolved areas, and Other uses areas filled directly by OnAssign.
		/// </summary>
		private OperandKind kind;

		/// <summary>
		/// Object stored by SetObjectValue. Every setter resets it to null.
		/// </summary>
		private object tag;

		/// <summary>
		/// The scalar value, used only when kind is Const and matrix is null.
		/// </summary>
		private CalcValue constant;

		/// <summary>
		/// When non-null under Const, this grid takes precedence over constant in every member.
		/// </summary>
		private CellGrid3 matrix;

		/// <summary>
		/// Row of the constant cursor, moved by IsEmpty, IsNumeric, TryGetValue and TryGetNumber
		/// and read by GetValue.
		/// </summary>
		private int currentRow;

		private int currentColumn;

		/// <summary>
		/// True right after a reset: the next IsEmpty or IsNumeric call only clears it, so the cell
		/// at (0,0) is visited before any advance.
		/// </summary>
		private bool atStart;

		/// <summary>
		/// Source references. Only the Cells setter, SetReferences and SetReference assign them,
		/// and each of these clears resolved.
		/// </summary>
		private List<CellReference> references;

		/// <summary>
		/// Areas built from references by EnsureAreas, or copied in by OnAssign for kind Other.
		/// </summary>
		private List<RangeReference> areas;

		/// <summary>
		/// Index of the area being iterated, or -1 when there are no areas (see SelectFirstArea).
		/// </summary>
		private int currentAreaIndex;

		private RangeReference currentArea;

		private IEvaluationOptions owner;

		/// <summary>
		/// False whenever references are replaced, which forces EnsureAreas to rebuild areas on its
		/// next call.
		/// </summary>
		private bool resolved;

		public object Tag => tag;

		public override bool IsWhole
		{
			get
			{
				// References never count as whole. Otherwise IsSingleCell is false only when
				// matrix is null, and then the value at (0,0) decides: it must be a lambda.
				if (kind == OperandKind.Reference || IsSingleCell)
				{
					return false;
				}
				return GetCell(0, 0).Kind == CellValueType2.Lambda;
			}
		}

		public override IEvaluationOptions Owner
		{
			get
			{
				return owner;
			}
			set
			{
				owner = value;
				// Pushes the new owner to areas that already exist. Areas resolved later get it
				// inside EnsureAreas.
				if (areas != null)
				{
					foreach (RangeReference area in areas)
					{
						area.Owner = owner;
					}
				}
			}
		}

		public override OperandKind Kind => kind;

		/// <summary>
		/// True only for a scalar constant, that is, kind Const with no matrix.
		/// </summary>
		public override bool IsMultiArea => kind == OperandKind.Const && matrix == null;

		public override bool IsSingleCell
		{
			get
			{
				// References: more than one reference gives true, none gives false, and a single
				// reference gives true only when its resolved area spans more than one row or
				// column. For example, one reference covering 3×1 has RowCount 3, so the result is
				// true.
				if (kind == OperandKind.Reference)
				{
					if (references.Count > 1)
					{
						return true;
					}
					if (references.Count == 0)
					{
						return false;
					}
					if (RowCount > 1 || ColumnCount > 1)
					{
						return true;
					}
					return false;
				}
				// For the non-reference kinds this is true exactly when a matrix is held.
				return matrix != null;
			}
		}

		public override bool IsSingleRow => true;

		public override bool IsSingleColumn
		{
			get
			{
				// False as soon as any reference has a non-absolute row. Non-reference kinds
				// always give true.
				if (kind == OperandKind.Reference)
				{
					foreach (CellReference item in references)
					{
						if (!item.IsRowAbsolute)
						{
							return false;
						}
					}
				}
				return true;
			}
		}

		public override IEnumerable<CellReference> Cells
		{
			get
			{
				// Yields only for kind Reference. Constants produce an empty sequence.
				if (kind == OperandKind.Reference)
				{
					foreach (CellReference item in references)
					{
						yield return item;
					}
				}
			}
			set
			{
				// Reuses the existing list. It then switches to Reference and clears resolved so
				// the areas are rebuilt.
				if (references == null)
				{
					references = new List<CellReference>();
				}
				else
				{
					references.Clear();
				}
				foreach (CellReference item in value)
				{
					references.Add(item);
				}
				kind = OperandKind.Reference;
				resolved = false;
			}
		}

		public override int AreaCount
		{
			get
			{
				// Counts references, not resolved areas. Every other kind reports 1.
				if (kind == OperandKind.Reference)
				{
					return references.Count;
				}
				return 1;
			}
		}

		public override int AreaStart
		{
			get
			{
				if (kind == OperandKind.Reference)
				{
					// Resolves first, then reports the cursor's area index. Non-references report
					// 0.
					EnsureAreas();
					return currentAreaIndex;
				}
				return 0;
			}
		}

		public override int LastArea
		{
			get
			{
				if (kind == OperandKind.Reference)
				{
					EnsureAreas();
					if (currentArea == null)
					{
						return 0;
					}
					return currentArea.LastArea;
				}
				// For constants this returns the cursor row, not a size.
				return currentRow;
			}
		}

		public override int FirstRowIndex
		{
			get
			{
				if (kind == OperandKind.Reference)
				{
					EnsureAreas();
					if (currentArea == null)
					{
						return 0;
					}
					return currentArea.FirstRowIndex;
				}
				// For constants this returns the cursor column.
				return currentColumn;
			}
		}

		public override int RowCount
		{
			get
			{
				// A scalar constant is 1×1. A matrix reports its own dimensions.
				if (kind == OperandKind.Const)
				{
					if (matrix == null)
					{
						return 1;
					}
					return matrix.GetLength(0);
				}
				// For kind Other EnsureAreas does nothing, and currentArea was set by OnAssign
				// through SelectFirstArea. With no current area the count is 0.
				EnsureAreas();
				if (currentArea == null)
				{
					return 0;
				}
				return currentArea.RowCount;
			}
		}

		public override int ColumnCount
		{
			get
			{
				if (kind == OperandKind.Const)
				{
					if (matrix == null)
					{
						return 1;
					}
					return matrix.GetLength(1);
				}
				EnsureAreas();
				if (currentArea == null)
				{
					return 0;
				}
				return currentArea.ColumnCount;
			}
		}

		public CellRange4(IEvaluationOptions graph, bool register = true)
		{
			// Goes through the Owner setter. Because areas is still null here, only the field is
			// set.
			Owner = graph;
		}

		public override void Prepare()
		{
			// Constants rewind to (0,0) with atStart set, so the first step stays on the first
			// cell.
			if (kind == OperandKind.Const)
			{
				currentRow = 0;
				currentColumn = 0;
				atStart = true;
				return;
			}
			// References resolve, then move to area 0 and prepare it. With no areas the cursor is
			// left untouched.
			EnsureAreas();
			if (areas.Count > 0)
			{
				currentAreaIndex = 0;
				currentArea = areas[0];
				currentArea.Prepare();
			}
		}

		/// <summary>
		/// Despite the name, this is a stepping function. It returns true while the cursor lands on
		/// another cell, and false once the walk ends and the cursor has wrapped back to the start.
		/// </summary>
		public override bool IsEmpty()
		{
			if (kind == OperandKind.Const)
			{
				if (atStart)
				{
					atStart = false;
					return true;
				}
				if (matrix == null)
				{
					atStart = true;
					return false;
				}
				// Row-major order: the column advances first. For a 2×2 matrix the calls after
				// Prepare return true at (0,0), (0,1), (1,0) and (1,1), then false with the cursor
				// reset. A scalar returns true once and then false.
				if (currentColumn < matrix.GetLength(1) - 1)
				{
					currentColumn++;
					return true;
				}
				if (currentRow < matrix.GetLength(0) - 1)
				{
					currentRow++;
					currentColumn = 0;
					return true;
				}
				currentRow = 0;
				currentColumn = 0;
				atStart = true;
				return false;
			}
			if (currentArea == null)
			{
				return false;
			}
			// The current area steps first. When it is exhausted, the next area is prepared and
			// given its own first step, so the cursor lands on that area's first cell.
			if (currentArea.IsEmpty())
			{
				return true;
			}
			// After the last area, iteration wraps to a freshly prepared area 0 and returns false,
			// so a new walk can start without calling Prepare again.
			if (currentAreaIndex >= areas.Count - 1)
			{
				currentAreaIndex = 0;
				currentArea = areas[0];
				currentArea.Prepare();
				return false;
			}
			currentAreaIndex++;
			currentArea = areas[currentAreaIndex];
			currentArea.Prepare();
			currentArea.IsEmpty();
			return true;
		}

		/// <summary>
		/// Same stepping protocol as IsEmpty, but column-major for a matrix: the row advances
		/// first. For a 2×2 matrix the order is (0,0), (1,0), (0,1), (1,1). TryGetNumberChecked and
		/// TryGetCell step with this method.
		/// </summary>
		public override bool IsNumeric()
		{
			if (kind == OperandKind.Const)
			{
				if (atStart)
				{
					atStart = false;
					return true;
				}
				if (matrix == null)
				{
					atStart = true;
					return false;
				}
				if (currentRow < matrix.GetLength(0) - 1)
				{
					currentRow++;
					return true;
				}
				if (currentColumn < matrix.GetLength(1) - 1)
				{
					currentColumn++;
					currentRow = 0;
					return true;
				}
				currentRow = 0;
				currentColumn = 0;
				atStart = true;
				return false;
			}
			if (currentArea == null)
			{
				return false;
			}
			if (currentArea.IsNumeric())
			{
				return true;
			}
			if (currentAreaIndex >= areas.Count - 1)
			{
				currentAreaIndex = 0;
				currentArea = areas[0];
				currentArea.Prepare();
				return false;
			}
			currentAreaIndex++;
			currentArea = areas[currentAreaIndex];
			currentArea.Prepare();
			currentArea.IsNumeric();
			return true;
		}

		/// <summary>
		/// Returns the first error found rather than computing anything. result2 switches the test
		/// from Kind to RawKind.
		/// </summary>
		public override CalcError Calculate(bool result2 = false)
		{
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					int num = matrix.GetLength(0);
					int num2 = matrix.GetLength(1);
					// The matrix is scanned row by row, so the error at the lowest row, then the
					// lowest column, wins.
					for (int i = 0; i < num; i++)
					{
						for (int j = 0; j < num2; j++)
						{
							CalcValue cell = matrix[i, j];
							if ((result2 ? cell.RawKind : cell.Kind) == CellValueType2.Error)
							{
								return cell.Error;
							}
						}
					}
				}
				else if ((result2 ? constant.RawKind : constant.Kind) == CellValueType2.Error)
				{
					return constant.Error;
				}
			}
			else
			{
				EnsureAreas();
				// A reference with no resolved areas reports #NULL!. Otherwise the first area
				// returning an error stops the loop.
				if (areas.Count == 0)
				{
					return CalcError.Null;
				}
				foreach (RangeReference area in areas)
				{
					CalcError calcError = area.Calculate(result2);
					if (calcError != CalcError.None)
					{
						return calcError;
					}
				}
			}
			return CalcError.None;
		}

		/// <summary>
		/// Enumerator-style: returns the next non-empty value from the cursor and moves
		/// currentColumn past it. It relies on Prepare having run; atStart is not consulted.
		/// </summary>
		public override bool TryGetValue(out CalcValue result)
		{
			result = default(CalcValue);
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					for (int i = currentRow; i < matrix.GetLength(0); i++)
					{
						for (int j = currentColumn; j < matrix.GetLength(1); j++)
						{
							if (matrix[i, j].Kind != CellValueType2.Empty)
							{
								result = matrix[i, j];
								currentColumn = j + 1;
								return true;
							}
						}
						// At the end of a row the column restarts at 0 and the row advances. A
						// fully scanned matrix leaves currentRow equal to the row count, so later
						// calls return false.
						currentColumn = 0;
						currentRow = i + 1;
					}
				}
				else if (currentRow == 0 && currentColumn == 0)
				{
					// The scalar is returned once, because moving currentColumn to 1 makes the
					// next call fail the (0,0) test.
					result = constant;
					currentColumn++;
					return true;
				}
			}
			else
			{
				// Drains the current area, then prepares each following area in turn. After the
				// last one, currentAreaIndex is left equal to areas.Count. This path expects a
				// current area to exist.
				while (true)
				{
					if (currentArea.TryGetValue(out result))
					{
						return true;
					}
					currentAreaIndex++;
					if (currentAreaIndex >= areas.Count)
					{
						break;
					}
					currentArea = areas[currentAreaIndex];
					currentArea.Prepare();
				}
			}
			return false;
		}

		/// <summary>
		/// Same walk as TryGetValue, but it yields only cells of kind Number and skips every other
		/// kind.
		/// </summary>
		public override bool TryGetNumber(out double result)
		{
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					int num = matrix.GetLength(0);
					int num2 = matrix.GetLength(1);
					for (int i = currentRow; i < num; i++)
					{
						for (int j = currentColumn; j < num2; j++)
						{
							CalcValue cell = matrix[i, j];
							if (cell.Kind == CellValueType2.Number)
							{
								result = cell.Number;
								currentColumn = j + 1;
								return true;
							}
						}
						currentColumn = 0;
						currentRow = i + 1;
					}
				}
				else if (currentRow == 0 && currentColumn == 0)
				{
					if (constant.Kind == CellValueType2.Number)
					{
						result = constant.Number;
						currentColumn++;
						return true;
					}
					// A non-numeric scalar is still consumed, so a later call returns false
					// instead of re-testing it.
					currentColumn++;
				}
			}
			else
			{
				while (true)
				{
					if (currentArea.TryGetNumber(out result))
					{
						return true;
					}
					currentAreaIndex++;
					if (currentAreaIndex >= areas.Count)
					{
						return false;
					}
					currentArea = areas[currentAreaIndex];
					currentArea.Prepare();
				}
			}
			result = 0.0;
			return false;
		}

		/// <summary>
		/// Steps with IsNumeric, in column-major order for a matrix, and returns the first number
		/// found. Only the first error seen is recorded, and only if e was still None. Non-number
		/// cells are skipped, and a full pass returns false with the cursor already rewound by
		/// IsNumeric.
		/// </summary>
		public override bool TryGetNumberChecked(ref CalcError e, out double result)
		{
			while (IsNumeric())
			{
				CalcValue cell = GetValue();
				if (cell.Kind == CellValueType2.Number)
				{
					result = cell.Number;
					return true;
				}
				if (cell.Kind == CellValueType2.Error && e == CalcError.None)
				{
					e = cell.Error;
				}
			}
			result = 0.0;
			return false;
		}

		/// <summary>
		/// Steps with IsNumeric and returns the first non-empty value. Returns false after a full
		/// pass.
		/// </summary>
		public override bool TryGetCell(out CalcValue result)
		{
			while (IsNumeric())
			{
				CalcValue cell = GetValue();
				if (cell.Kind != CellValueType2.Empty)
				{
					result = cell;
					return true;
				}
			}
			result = default(CalcValue);
			return false;
		}

		public override CalcValue GetValue()
		{
			// Reads the cell under the constant cursor, or the scalar itself.
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					return matrix[currentRow, currentColumn];
				}
				return constant;
			}
			// IsWhole is always false for kind Reference, so this check matters only for kind
			// Other holding a lambda, which yields an empty value.
			if (IsWhole)
			{
				return default(CalcValue);
			}
			EnsureAreas();
			if (currentArea == null)
			{
				// No resolved area yields a #NULL! value rather than an exception.
				return new CalcValue
				{
					Error = CalcError.Null
				};
			}
			return currentArea.GetValue();
		}

		public override CalcValue GetValueFor(ICalcState context)
		{
			// A constant gives its top-left cell, or the scalar.
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					return matrix[0, 0];
				}
				return constant;
			}
			if (kind == OperandKind.Reference)
			{
				// Exactly one reference is evaluated against context. Zero references give #NULL!
				// and several give #VALUE!.
				if (references.Count == 0)
				{
					return new CalcValue
					{
						Error = CalcError.Null
					};
				}
				if (references.Count > 1)
				{
					return new CalcValue
					{
						Error = CalcError.Value
					};
				}
				EnsureAreas();
				return areas[0].Evaluate(context);
			}
			// For kind Other, areas come from OnAssign, and more than one area gives #VALUE!.
			if (areas.Count > 1)
			{
				return new CalcValue
				{
					Error = CalcError.Value
				};
			}
			return areas[0].Evaluate(context);
		}

		public override RangeReference GetItem(int areaIndex)
		{
			// A constant is its own single area, so only index 0 is accepted.
			if (kind == OperandKind.Const)
			{
				if (areaIndex != 0)
				{
					throw new ArgumentOutOfRangeException("areaIndex");
				}
				return this;
			}
			EnsureAreas();
			if (areaIndex < 0 || areaIndex >= areas.Count)
			{
				throw new ArgumentOutOfRangeException("areaIndex");
			}
			return areas[areaIndex];
		}

		public override CalcValue GetCell(int row, int col)
		{
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					// Indices past the matrix dimensions yield #N/A instead of throwing.
					if (row >= matrix.GetLength(0) || col >= matrix.GetLength(1))
					{
						return new CalcValue
						{
							Error = CalcError.NA
						};
					}
					return matrix[row, col];
				}
				// A scalar accepts only (0,0). Otherwise the row is checked first, and the
				// exception names the offending argument.
				if (row == 0 && col == 0)
				{
					return constant;
				}
				if (row != 0)
				{
					throw new ArgumentException("Row index out of range.", "row");
				}
				throw new ArgumentException("Column index out of range.", "col");
			}
			EnsureAreas();
			// References read from the current area. If there is none, this throws.
			if (currentArea == null)
			{
				throw new ArgumentException("_currentValue");
			}
			return currentArea.GetCell(row, col);
		}

		public override CalcValue GetCell(int row, int col, int area)
		{
			if (kind == OperandKind.Const)
			{
				if (area != 0)
				{
					throw new ArgumentOutOfRangeException("area");
				}
				// Unlike the two-argument overload, this indexes the matrix without the #N/A
				// bounds check.
				if (matrix != null)
				{
					return matrix[row, col];
				}
				if (row == 0 && col == 0)
				{
					return constant;
				}
				if (row != 0)
				{
					throw new ArgumentException("Row index out of range.", "row");
				}
				throw new ArgumentException("Column index out of range.", "col");
			}
			// A whole (lambda) operand gives #VALUE!. Otherwise areas[area] is indexed directly,
			// so an out-of-range area index throws.
			if (IsWhole)
			{
				return new CalcValue
				{
					Error = CalcError.Value
				};
			}
			EnsureAreas();
			return areas[area].GetCell(row, col);
		}

		/// <summary>
		/// Sums the numbers at the positions listed by the area operand and counts them. It returns
		/// 0 at once if e already holds an error.
		/// </summary>
		public override double ToDouble(ref CalcError e, CalcOperand area, out int count)
		{
			double num = 0.0;
			count = 0;
			if (e != CalcError.None)
			{
				return num;
			}
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					int num2 = int.MaxValue;
					foreach (CellRun item in area)
					{
						// Each run's ivk..ivl range indexes matrix columns, and each span's
						// iux..iuy range indexes rows, hence matrix[j, i].
						for (int i = item.ivk; i < item.ivl; i++)
						{
							foreach (IndexSpan item2 in item.e)
							{
								for (int j = item2.iux; j < item2.iuy; j++)
								{
									CalcValue cell = matrix[j, i];
									switch (cell.Kind)
									{
									case CellValueType2.Number:
										num += cell.Number;
										count++;
										break;
									case CellValueType2.Error:
										// The first error is always taken. A later one replaces it
										// only when it sits at a lower row, tracked in num2. For
										// example, errors met at row 5 and then at row 2 leave e
										// holding the row-2 error.
										if (e == CalcError.None || j < num2)
										{
											e = cell.Error;
											num2 = j;
										}
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					// The scalar is converted with ValueConverter, and count stays 0 on this path.
					num = ValueConverter.ToNumber(constant, ref e, base.SheetInfo, base.CellInfo);
				}
			}
			else
			{
				if (IsWhole)
				{
					e = CalcError.Value;
					return 0.0;
				}
				if (references.Count == 0)
				{
					e = CalcError.Null;
					return 0.0;
				}
				EnsureAreas();
				// Sums each area's contribution and count. e is passed along, so one area's error
				// reaches the others.
				foreach (RangeReference part in areas)
				{
					int num3 = 0;
					num += part.ToDouble(ref e, area, out num3);
					count += num3;
				}
			}
			return num;
		}

		/// <summary>
		/// Sums and counts what each area reports for the comparison. This overload has no separate
		/// constant handling.
		/// </summary>
		public override double ToDouble(ref CalcError e, CompareOperator method, object arg, out int count)
		{
			double num = 0.0;
			count = 0;
			EnsureAreas();
			foreach (RangeReference area in areas)
			{
				int num2 = 0;
				num += area.ToDouble(ref e, method, arg, out num2);
				count += num2;
			}
			return num;
		}

		public override double ToDouble(ref CalcError e, out int count, bool hidden = true)
		{
			double num = 0.0;
			count = 0;
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					int i = 0;
					int j = 0;
					int num2 = matrix.GetLength(0);
					int num3 = matrix.GetLength(1);
					CalcValue defaultValue = matrix.DefaultValue;
					CellValueType2 h = defaultValue.RawKind;
					// When the matrix default is neither a number nor an error, or is the number
					// 0, only the PopulatedCells rectangle is scanned. A non-zero numeric default
					// or an error default forces a full scan, because those default cells change
					// the sum or the error. For example, a 1000×1000 grid with an empty default
					// and a 3×2 populated block at (10,4) scans only rows 10–12 and columns 4–5.
					if (h != CellValueType2.Number && h != CellValueType2.Error)
					{
						CellRange3 hy = matrix.PopulatedCells;
						i = hy.StartRow;
						num2 = i + hy.RowCount;
						j = hy.StartColumn;
						num3 = j + hy.ColumnCount;
					}
					else if (h == CellValueType2.Number && defaultValue.Number == 0.0)
					{
						CellRange3 hy2 = matrix.PopulatedCells;
						i = hy2.StartRow;
						num2 = i + hy2.RowCount;
						j = hy2.StartColumn;
						num3 = j + hy2.ColumnCount;
					}
					for (int k = i; k < num2; k++)
					{
						for (int l = j; l < num3; l++)
						{
							CalcValue cell = matrix[k, l];
							switch (cell.Kind)
							{
							case CellValueType2.Number:
								num += cell.Number;
								count++;
								break;
							case CellValueType2.Error:
								// The first error encountered is kept, and scanning continues so
								// the sum and count still cover every number.
								if (e == CalcError.None)
								{
									e = cell.Error;
								}
								break;
							}
						}
					}
				}
				else
				{
					num = ValueConverter.ToNumber(constant, ref e, base.SheetInfo, base.CellInfo);
					// A scalar always counts as one value, whatever ValueConverter produced.
					count = 1;
				}
			}
			else
			{
				if (IsWhole)
				{
					e = CalcError.Value;
					return 0.0;
				}
				if (references.Count == 0)
				{
					// #NULL! is set only if no earlier error is pending.
					if (e == CalcError.None)
					{
						e = CalcError.Null;
					}
					return 0.0;
				}
				EnsureAreas();
				foreach (RangeReference area in areas)
				{
					num += area.ToDouble(ref e, out var count2, true);
					count += count2;
				}
			}
			return num;
		}

		public override double[,] GetNumbers(ref CalcError e)
		{
			// The result is sized from RowCount×ColumnCount before anything else, so an incoming
			// error returns an all-zero array of that shape.
			double[,] array = new double[RowCount, ColumnCount];
			if (e != CalcError.None)
			{
				return array;
			}
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					int i = 0;
					int j = 0;
					int num = matrix.GetLength(0);
					int num2 = matrix.GetLength(1);
					CalcValue defaultValue = matrix.DefaultValue;
					CellValueType2 h = defaultValue.RawKind;
					if (h != CellValueType2.Number && h != CellValueType2.Error)
					{
						CellRange3 hy = matrix.PopulatedCells;
						i = hy.StartRow;
						num = i + hy.RowCount;
						j = hy.StartColumn;
						num2 = j + hy.ColumnCount;
					}
					else if (h == CellValueType2.Number && defaultValue.Number == 0.0)
					{
						CellRange3 hy2 = matrix.PopulatedCells;
						i = hy2.StartRow;
						num = i + hy2.RowCount;
						j = hy2.StartColumn;
						num2 = j + hy2.ColumnCount;
					}
					// Numbers are copied to their own positions, and non-numeric cells stay 0. The
					// first error stops the scan and returns the partly filled array.
					for (int k = i; k < num; k++)
					{
						for (int l = j; l < num2; l++)
						{
							CalcValue cell = matrix[k, l];
							switch (cell.Kind)
							{
							case CellValueType2.Number:
								array[k, l] = cell.Number;
								break;
							case CellValueType2.Error:
								e = cell.Error;
								return array;
							}
						}
					}
				}
				else if (constant.Kind == CellValueType2.Number)
				{
					array[0, 0] = constant.Number;
				}
				else if (constant.Kind == CellValueType2.Error)
				{
					e = constant.Error;
				}
			}
			else
			{
				if (references.Count == 0)
				{
					e = CalcError.Null;
					return array;
				}
				EnsureAreas();
				// Only the first area's numbers are returned, even when several references exist.
				return areas[0].GetNumbers(ref e);
			}
			return array;
		}

		public override void OnReset()
		{
			// Releases only a held matrix. The field itself keeps pointing at the grid.
			if (kind == OperandKind.Const && matrix != null)
			{
				matrix.Release();
			}
		}

		public override CellGrid3 GetArea(int index = 0, PoolMode flags = PoolMode.None)
		{
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					// Returns the held grid itself, not a copy, so a caller that writes to it
					// changes this operand.
					return matrix;
				}
				// A scalar is wrapped in a fresh 1×1 grid, since RowCount and ColumnCount are both
				// 1 here.
				int width = RowCount;
				int height = ColumnCount;
				CalcValue value = default(CalcValue);
				CellGrid3 grid = new CellGrid3(width, height, value, ZOrderMode.Default, PoolMode.None);
				grid[0, 0] = constant;
				return grid;
			}
			if (IsWhole)
			{
				// A whole operand becomes a 1×1 grid holding #CALC!.
				int width2 = 1;
				int height2 = 1;
				CalcValue value = default(CalcValue);
				CellGrid3 grid2 = new CellGrid3(width2, height2, value, ZOrderMode.Default, PoolMode.None);
				grid2[0, 0] = new CalcValue
				{
					Error = CalcError.Calc
				};
				return grid2;
			}
			if (references.Count == 0)
			{
				int width3 = 1;
				int height3 = 1;
				CalcValue value = default(CalcValue);
				CellGrid3 grid3 = new CellGrid3(width3, height3, value, ZOrderMode.Default, PoolMode.None);
				grid3[0, 0] = new CalcValue
				{
					Error = CalcError.Null
				};
				return grid3;
			}
			EnsureAreas();
			// Returns the grid of the area at index, always asking that area for its area 0.
			return areas[index].GetArea(0, flags);
		}

		public override int CountNonEmpty(CriteriaTypes flags = CriteriaTypes.All)
		{
			int num = 0;
			// With All, this counts cells rather than inspecting values: matrix.Size for a matrix,
			// 1 for a scalar, and the sum over areas for references.
			if (flags == CriteriaTypes.All)
			{
				if (kind == OperandKind.Const)
				{
					if (matrix != null)
					{
						num = matrix.Size;
					}
					else
					{
						num = 1;
					}
				}
				else
				{
					if (IsWhole)
					{
						return 0;
					}
					if (references.Count > 0)
					{
						EnsureAreas();
						foreach (RangeReference area in areas)
						{
							num += area.CountNonEmpty(CriteriaTypes.All);
						}
					}
				}
				return num;
			}
			if (kind == OperandKind.Const)
			{
				int num2 = 0;
				// Resets the cursor, then walks the values with TryGetValue. Cells that walk skips
				// are not seen in the switch.
				Prepare();
				while (TryGetValue(out CalcValue result))
				{
					num2++;
					switch (result.Kind)
					{
					case CellValueType2.Empty:
						if ((flags & CriteriaTypes.Empty) == CriteriaTypes.Empty)
						{
							num++;
						}
						break;
					case CellValueType2.Number:
						if ((flags & CriteriaTypes.Number) == CriteriaTypes.Number)
						{
							num++;
						}
						break;
					case CellValueType2.Text:
					{
						// Requiring all the Text bits counts every text cell. A partial text flag
						// counts by emptiness of the rendered text: EmptyText counts only empty
						// strings and NonEmptyText only non-empty ones.
						CriteriaTypes textFlags = flags & CriteriaTypes.Text;
						if (textFlags == CriteriaTypes.Text)
						{
							num++;
						}
						else if (textFlags != 0)
						{
							if (string.IsNullOrEmpty(result.GetText(base.SheetInfo)))
							{
								if (textFlags == CriteriaTypes.EmptyText)
								{
									num++;
								}
							}
							else if (textFlags == CriteriaTypes.NonEmptyText)
							{
								num++;
							}
						}
						break;
					}
					case CellValueType2.Logical:
						if ((flags & CriteriaTypes.Logical) == CriteriaTypes.Logical)
						{
							num++;
						}
						break;
					case CellValueType2.Error:
						if ((flags & CriteriaTypes.Error) == CriteriaTypes.Error)
						{
							num++;
						}
						break;
					}
				}
				if ((flags & CriteriaTypes.Empty) == CriteriaTypes.Empty)
				{
					// Cells the walk never returned are added as empties: the total from
					// CountNonEmpty(All) minus the num2 values visited. For example, a 3×3 matrix
					// of size 9 with 4 visited values adds 5.
					num += CountNonEmpty(CriteriaTypes.All) - num2;
				}
			}
			else
			{
				if (IsWhole)
				{
					return 0;
				}
				if (references.Count > 0)
				{
					EnsureAreas();
					foreach (RangeReference area2 in areas)
					{
						num += area2.CountNonEmpty(flags);
					}
				}
			}
			return num;
		}

		public override int CountNonEmpty(ref CalcError e, CompareOperator method, object arg)
		{
			// NotEqualsTo is counted as EqualsTo matches, and the result is inverted at the end.
			bool num = method == CompareOperator.NotEqualsTo;
			if (num)
			{
				method = CompareOperator.EqualsTo;
			}
			int num2 = 0;
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					for (int i = 0; i < matrix.GetLength(0); i++)
					{
						for (int j = 0; j < matrix.GetLength(1); j++)
						{
							// Every matrix cell is tested, with Owner.Culture passed as the
							// comparison context.
							if (MatchesCriteria(ref e, matrix[i, j], method, arg, Owner.Culture))
							{
								num2++;
							}
						}
					}
				}
				else if (MatchesCriteria(ref e, constant, method, arg, Owner.Culture))
				{
					num2++;
				}
			}
			else
			{
				if (IsWhole)
				{
					return 0;
				}
				// No references gives 0 and sets #NULL! if no error is pending. This return
				// happens before any inversion.
				if (references.Count == 0)
				{
					if (e == CalcError.None)
					{
						e = CalcError.Null;
					}
					return 0;
				}
				EnsureAreas();
				foreach (RangeReference area in areas)
				{
					num2 += area.CountNonEmpty(ref e, method, arg);
				}
			}
			if (num)
			{
				// Inversion: total cells minus matches. For example, 10 cells with 3 equal to arg
				// gives 7.
				return CountNonEmpty(CriteriaTypes.All) - num2;
			}
			return num2;
		}

		public override CalcOperand Coerce(CalcOperand area, bool hidden, CompareOperator method, object arg)
		{
			// Constants cannot be coerced and throw. References delegate to the first area only,
			// and an empty reference list yields a fresh, empty CalcOperand.
			if (kind == OperandKind.Const)
			{
				throw new NotSupportedException();
			}
			if (references.Count > 0)
			{
				EnsureAreas();
				return areas[0].Coerce(area, hidden, method, arg);
			}
			return new CalcOperand();
		}

		private bool MatchesCriteria(ref CalcError e, CalcValue knValue, CompareOperator method, object arg, FormatContext comparisonMode)
		{
			// A value matches only when arg's runtime type fits its kind: double for numbers,
			// string for text, bool for logicals, CalcError for errors. Empty cells and other
			// kinds never match.
			switch (knValue.Kind)
			{
			case CellValueType2.Number:
				if (arg is double && CriteriaMatcher.MatchNumber(method, knValue.Number, (double)arg))
				{
					return true;
				}
				break;
			case CellValueType2.Text:
				if (arg is string)
				{
					string s = knValue.GetText(base.SheetInfo);
					if (CriteriaMatcher.MatchText(method, s, (string)arg))
					{
						return true;
					}
				}
				else if (arg is double && method == CompareOperator.EqualsTo && CriteriaMatcher.MatchTextAsNumber(method, knValue.GetText(base.SheetInfo), (double)arg, comparisonMode))
				{
					return true;
				}
				break;
			case CellValueType2.Logical:
				if (arg is bool && CriteriaMatcher.MatchLogical(method, knValue.Logical, (bool)arg))
				{
					return true;
				}
				break;
			case CellValueType2.Error:
				if (arg is CalcError && CriteriaMatcher.MatchError(method, knValue.Error, (CalcError)arg))
				{
					return true;
				}
				break;
			}
			return false;
		}

		/// <summary>
		/// Returns the largest number found, or NaN when there is none.
		/// </summary>
		public override double ToNumberChecked(ref CalcError e, bool hidden)
		{
			double num = double.NaN;
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					// Scan bounds come from GetBounds, so unpopulated cells are skipped unless the
					// default is a number or an error.
					GetBounds(out var ih, out var ii, out var num2, out var num3, CellValueType2.Number, CellValueType2.Error);
					for (int i = ih; i < num2; i++)
					{
						for (int j = ii; j < num3; j++)
						{
							CalcValue cell = matrix[i, j];
							if (cell.Kind == CellValueType2.Number)
							{
								double j2 = cell.Number;
								if (double.IsNaN(num) || num < j2)
								{
									num = j2;
								}
							}
							else if (cell.Kind == CellValueType2.Error && cell.Error != CalcError.None)
							{
								// Every error overwrites e, so the last error in scan order wins.
								e = cell.Error;
							}
						}
					}
				}
				else
				{
					num = ValueConverter.ToNumber(constant, ref e, base.SheetInfo, base.CellInfo);
				}
			}
			else
			{
				// Whole gives 0 with #VALUE!. No references gives NaN and sets #NULL! only if no
				// error is pending.
				if (IsWhole)
				{
					e = CalcError.Value;
					return 0.0;
				}
				if (references.Count == 0)
				{
					if (e == CalcError.None)
					{
						e = CalcError.Null;
					}
					return num;
				}
				EnsureAreas();
				foreach (RangeReference area in areas)
				{
					double num2 = area.ToNumberChecked(ref e, hidden);
					// NaN results from areas are ignored, and the largest of the rest wins.
					if (!double.IsNaN(num2) && (double.IsNaN(num) || num < num2))
					{
						num = num2;
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Mirror of ToNumberChecked that keeps the smallest number instead of the largest.
		/// </summary>
		public override double ToNumberUnchecked(ref CalcError e, bool hidden)
		{
			double num = double.NaN;
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					GetBounds(out var ih, out var ii, out var num2, out var num3, CellValueType2.Number, CellValueType2.Error);
					for (int i = ih; i < num2; i++)
					{
						for (int j = ii; j < num3; j++)
						{
							CalcValue cell = matrix[i, j];
							if (cell.Kind == CellValueType2.Number)
							{
								double j2 = cell.Number;
								if (double.IsNaN(num) || num > j2)
								{
									num = j2;
								}
							}
							else if (cell.Kind == CellValueType2.Error && cell.Error != CalcError.None)
							{
								e = cell.Error;
							}
						}
					}
				}
				else
				{
					num = ValueConverter.ToNumber(constant, ref e, base.SheetInfo, base.CellInfo);
				}
			}
			else
			{
				if (IsWhole)
				{
					e = CalcError.Value;
					return 0.0;
				}
				if (references.Count == 0)
				{
					if (e == CalcError.None)
					{
						e = CalcError.Null;
					}
					return num;
				}
				EnsureAreas();
				foreach (RangeReference area in areas)
				{
					double num2 = area.ToNumberUnchecked(ref e, hidden);
					if (!double.IsNaN(num2) && (double.IsNaN(num) || num > num2))
					{
						num = num2;
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Covers the full matrix unless the default kind is neither first nor second. In that case
		/// it uses the PopulatedCells rectangle with exclusive ends: StartRow 2 with RowCount 3
		/// gives rows 2 to 4 and endRow 5.
		/// </summary>
		private void GetBounds(out int startRow, out int startColumn, out int endRow, out int endColumn, CellValueType2 first, CellValueType2 second)
		{
			startRow = (startColumn = 0);
			endRow = matrix.GetLength(0);
			endColumn = matrix.GetLength(1);
			CellValueType2 h = matrix.DefaultValue.RawKind;
			if (h != first && h != second)
			{
				CellRange3 hy = matrix.PopulatedCells;
				startRow = hy.StartRow;
				endRow = startRow + hy.RowCount;
				startColumn = hy.StartColumn;
				endColumn = startColumn + hy.ColumnCount;
			}
		}

		public override object ToObject()
		{
			return ToObjectCore(valueOnly: false);
		}

		public override object ToNativeValue()
		{
			return ToObjectCore(valueOnly: true);
		}

		/// <summary>
		/// valueOnly picks ToBoxedValue over ToObject for each cell. A matrix becomes an object[,]
		/// of the same shape, and a scalar a single object.
		/// </summary>
		private object ToObjectCore(bool valueOnly)
		{
			if (kind == OperandKind.Const)
			{
				if (matrix != null)
				{
					int num = matrix.GetLength(0);
					int num2 = matrix.GetLength(1);
					object[,] array = new object[num, num2];
					if (valueOnly)
					{
						for (int i = 0; i < num; i++)
						{
							for (int j = 0; j < num2; j++)
							{
								CalcValue cell = matrix[i, j];
								object value = cell.ToBoxedValue(base.SheetInfo);
								array[i, j] = value;
							}
						}
					}
					else
					{
						for (int k = 0; k < num; k++)
						{
							for (int l = 0; l < num2; l++)
							{
								CalcValue cell2 = matrix[k, l];
								object value = cell2.ToObject(base.SheetInfo);
								array[k, l] = value;
							}
						}
					}
					return array;
				}
				if (valueOnly)
				{
					return constant.ToBoxedValue(base.SheetInfo);
				}
				return constant.ToObject(base.SheetInfo);
			}
			// References return a boxed CalcError (Value when whole, Null when empty). Otherwise
			// they return a List with one entry per area, each converted by the same mode.
			if (IsWhole)
			{
				return CalcError.Value;
			}
			if (references.Count == 0)
			{
				return CalcError.Null;
			}
			EnsureAreas();
			List<object> list = new List<object>();
			if (valueOnly)
			{
				foreach (RangeReference area in areas)
				{
					list.Add(area.ToNativeValue());
				}
				return list;
			}
			foreach (RangeReference area2 in areas)
			{
				list.Add(area2.ToObject());
			}
			return list;
		}

		public override void OnClear()
		{
			// Each OnSet* method turns the operand into a scalar constant and drops matrix and
			// tag. references and resolved are left alone; they only matter again once a reference
			// setter switches kind back and clears resolved.
			constant.SetEmpty();
			matrix = null;
			tag = null;
			kind = OperandKind.Const;
		}

		public override void OnSetNumber(double result)
		{
			constant.Number = result;
			matrix = null;
			tag = null;
			kind = OperandKind.Const;
		}

		public override void OnSetText(string result)
		{
			constant.Text = result;
			matrix = null;
			tag = null;
			kind = OperandKind.Const;
		}

		public override void OnSetLogical(bool result)
		{
			constant.Logical = result;
			matrix = null;
			tag = null;
			kind = OperandKind.Const;
		}

		public override void OnSetError(CalcError result)
		{
			constant.Error = result;
			matrix = null;
			tag = null;
			kind = OperandKind.Const;
		}

		public override void OnSetValue(CalcValue result)
		{
			constant = result;
			matrix = null;
			tag = null;
			kind = OperandKind.Const;
		}

		public override void OnSetArea(CellGrid3 data)
		{
			// Keeps the given grid instance without cloning it. constant is left as it was but is
			// ignored while matrix is non-null.
			matrix = data;
			tag = null;
			kind = OperandKind.Const;
		}

		public void SetNumbers(double[,] data)
		{
			matrix = NumericArrayExtensions.ToCellMatrix(data);
			tag = null;
			kind = OperandKind.Const;
		}

		public void SetReferences(IEnumerable<CellReference> extents)
		{
			// Copies the sequence into a new list. Resolution into areas waits until EnsureAreas
			// runs.
			references = extents.ToList();
			matrix = null;
			tag = null;
			kind = OperandKind.Reference;
			resolved = false;
		}

		public void SetReference(CellReference extent)
		{
			references = new List<CellReference>();
			references.Add(extent);
			matrix = null;
			tag = null;
			kind = OperandKind.Reference;
			resolved = false;
		}

		public override void OnAssign(ICalcState context, RangeReference result)
		{
			// A null source empties this operand to a default value.
			if (result == null)
			{
				OnSetValue(default(CalcValue));
				return;
			}
			tag = null;
			if (result.Kind == OperandKind.Reference)
			{
				CalcError e = CalcError.None;
				// Reference sources are copied as references shifted by ShiftReferences relative
				// to context.Sheet.Name.
				Cells = result.ShiftReferences(context.Sheet.Name, ref e);
				return;
			}
			if (result.Kind == OperandKind.Other)
			{
				if (areas == null)
				{
					areas = new List<RangeReference>();
				}
				else
				{
					areas.Clear();
				}
				// From another CellRange4 the area list is copied, but the area objects themselves
				// are shared. Any other source becomes the single area.
				CellRange4 range = result as CellRange4;
				if (range != null)
				{
					areas.AddRange(range.areas);
				}
				else
				{
					areas.Add(result);
				}
				SelectFirstArea();
				kind = OperandKind.Other;
				return;
			}
			CellRange4 range2 = result as CellRange4;
			// The tag is checked before the matrix, so a tagged source keeps its object. A matrix
			// is cloned so the two operands never share one grid, and anything else is evaluated
			// to a scalar.
			if (range2 != null && range2.Tag != null)
			{
				SetObjectValue(range2.Tag);
				return;
			}
			if (range2 != null && range2.matrix != null)
			{
				OnSetArea(range2.matrix.Clone());
				return;
			}
			OnSetValue(result.Evaluate(context));
		}

		public void SetObjectValue(object o)
		{
			CalcValue result = default(CalcValue);
			if (o != null)
			{
				// A non-null object is registered with the workbook, and the returned index is
				// stored as UserIndex. A null object leaves an empty value.
				int o2 = Owner.Workbook.da.AddValue(o, 1);
				result.UserIndex = o2;
			}
			OnSetValue(result);
			// tag is set after OnSetValue because OnSetValue clears it.
			tag = o;
		}

		public override IndexSpan ToRange(bool hidden)
		{
			// Starts from start 0 and end int.MaxValue, which is what constants return unchanged.
			IndexSpan result = new IndexSpan
			{
				iuy = int.MaxValue
			};
			if (kind == OperandKind.Const)
			{
				return result;
			}
			EnsureAreas();
			// Intersects the areas' spans by keeping the largest start and the smallest end. For
			// example, spans 2–10 and 5–8 give 5–8.
			foreach (RangeReference area in areas)
			{
				IndexSpan span = area.ToRange(hidden);
				if (result.iux < span.iux)
				{
					result.iux = span.iux;
				}
				if (result.iuy > span.iuy)
				{
					result.iuy = span.iuy;
				}
			}
			return result;
		}

		public override RangeReference Copy()
		{
			CellRange4 copy = new CellRange4(owner);
			copy.kind = kind;
			copy.resolved = resolved;
			copy.constant = constant;
			if (matrix != null)
			{
				// The matrix is cloned and the reference list copied (the references themselves
				// are shared). Each area is copied through its own Copy.
				copy.matrix = matrix.Clone();
			}
			copy.currentRow = currentRow;
			copy.currentColumn = currentColumn;
			copy.atStart = atStart;
			if (references != null)
			{
				copy.references = new List<CellReference>();
				foreach (CellReference item in references)
				{
					copy.references.Add(item);
				}
			}
			if (areas != null)
			{
				copy.areas = new List<RangeReference>();
				foreach (RangeReference area in areas)
				{
					copy.areas.Add(area.Copy());
				}
			}
			copy.currentAreaIndex = currentAreaIndex;
			// currentArea is re-pointed into the copy's own list, so stepping the copy never moves
			// the original's area.
			if (currentArea != null && copy.areas != null && copy.currentAreaIndex >= 0 && copy.currentAreaIndex < copy.areas.Count)
			{
				copy.currentArea = copy.areas[copy.currentAreaIndex];
			}
			return copy;
		}

		private void EnsureAreas()
		{
			// Runs only for kind Reference, and only once until references change.
			if (kind != OperandKind.Reference || resolved)
			{
				return;
			}
			if (areas == null)
			{
				areas = new List<RangeReference>();
			}
			else
			{
				areas.Clear();
			}
			foreach (CellReference reference in references)
			{
				// Each reference is resolved through the workbook and gets this owner.
				// ToRange(true) is called on it before it is stored.
				RangeReference area = Owner.Workbook.ea(reference, true);
				area.Owner = owner;
				area.ToRange(true);
				areas.Add(area);
			}
			// Selecting the first area and setting resolved lets later calls reuse the list.
			SelectFirstArea();
			resolved = true;
		}

		private void SelectFirstArea()
		{
			if (areas.Count > 0)
			{
				currentAreaIndex = 0;
				currentArea = areas[0];
			}
			else
			{
				// -1 and null mark "no area". RowCount, ColumnCount, GetValue and IsEmpty all test
				// currentArea for null.
				currentAreaIndex = -1;
				currentArea = null;
			}
		}

		public override Operand Listener
		{
			get
			{
				// Reference operands never carry a lambda. Otherwise the lambda stored at (0,0),
				// if any, is returned.
				if (kind == OperandKind.Reference)
				{
					return null;
				}
				CalcValue cell = GetCell(0, 0);
				if (cell.Kind == CellValueType2.Lambda)
				{
					return cell.Lambda;
				}
				return null;
			}
		}

		public override RangeReference[] GetPrecedents(AxisKind orientation, ICalcState context)
		{
			// References are split from their first reference into single rows or columns.
			if (kind == OperandKind.Reference)
			{
				return SplitReferences(orientation);
			}
			RangeReference[] array;
			CellGrid3 grid = GetArea();
			// A constant grid is cut into one 1×ColumnCount range per row, or one RowCount×1 range
			// per column. For example, a 2×3 grid split by Row gives two 1×3 ranges. A scalar goes
			// through GetArea's 1×1 grid and yields a single range.
			if (orientation == AxisKind.Row)
			{
				array = new RangeReference[RowCount];
				for (int i = 0; i < RowCount; i++)
				{
					CellGrid3 grid2 = new CellGrid3(1, ColumnCount, default(CalcValue), ZOrderMode.Default, PoolMode.None);
					for (int num = 0; num < ColumnCount; num++)
					{
						grid2[0, num] = grid[i, num];
					}
					CellRange4 range = new CellRange4(Owner);
					range.OnSetArea(grid2);
					array[i] = range;
				}
			}
			else
			{
				array = new RangeReference[ColumnCount];
				for (int j = 0; j < ColumnCount; j++)
				{
					CellGrid3 grid3 = new CellGrid3(RowCount, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
					for (int k = 0; k < RowCount; k++)
					{
						grid3[k, 0] = grid[k, j];
					}
					CellRange4 range2 = new CellRange4(Owner);
					range2.OnSetArea(grid3);
					array[j] = range2;
				}
			}
			return array;
		}

		private RangeReference[] SplitReferences(AxisKind orientation)
		{
			// Only references[0] is split. Each piece becomes its own single-reference operand
			// that shares this owner.
			List<CellReference> list = references[0].SplitToSingles(orientation);
			RangeReference[] array = new RangeReference[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				CellRange4 range = new CellRange4(Owner);
				CellReference extent = list[i];
				range.SetReference(extent);
				array[i] = range;
			}
			return array;
		}
	}
}
