/*
 * Wraps another RangeReference and presents it transposed. Row and column counts are exchanged,
 * GetNumbers and GetArea copy the inner grid with their indices swapped, and lookups and linear
 * searches run along the opposite direction. Most other members pass straight through to the
 * wrapped reference. Copy wraps a copy of the inner reference, so the copy is transposed as well.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Collections.Generic;

    internal class ForwardingCalcExpression : RangeReference
    {
        /// <summary>
        /// The wrapped reference that every member delegates to. It is set once in the constructor
        /// and never replaced.
        /// </summary>
        private readonly RangeReference inner;

        /// <summary>
        /// Gives callers direct access to the untransposed inner reference.
        /// </summary>
        public RangeReference Dirty => this.inner;

        public override bool IsSingleRow
        {
            get
            {
                return this.inner.IsSingleRow;
            }
        }

        public override bool IsSingleColumn
        {
            get
            {
                return this.inner.IsSingleColumn;
            }
        }

        public override IEnumerable<CellReference> Cells
        {
            get
            {
                yield break;
            }

            set
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The view always reports a single area starting at index 0, whatever the inner reference
        /// holds.
        /// </summary>
        public override int AreaCount
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The view's columns are the inner reference's rows. For example, an inner range of 3 rows
        /// by 5 columns reports ColumnCount 3 here and RowCount 5 below.
        /// </summary>
        public override int ColumnCount
        {
            get
            {
                return this.inner.RowCount;
            }
        }

        public override int AreaStart
        {
            get
            {
                return 0;
            }
        }

        public override bool IsSingleCell
        {
            get
            {
                return this.inner.IsSingleCell;
            }
        }

        /// <summary>
        /// The wrapper reports OperandKind.Other rather than the inner reference's kind.
        /// </summary>
        public override OperandKind Kind
        {
            get
            {
                return OperandKind.Other;
            }
        }

        public override int LastArea
        {
            get
            {
                return this.inner.FirstRowIndex;
            }
        }

        public override int FirstRowIndex
        {
            get
            {
                return this.inner.LastArea;
            }
        }

        public override int RowCount
        {
            get
            {
                return this.inner.ColumnCount;
            }
        }

        /// <summary>
        /// Both get and set go to the inner reference, so assigning an owner on the wrapper changes
        /// the owner of the wrapped reference.
        /// </summary>
        public override IEvaluationOptions Owner
        {
            get
            {
                return this.inner.Owner;
            }

            set
            {
                this.inner.Owner = value;
            }
        }

        public ForwardingCalcExpression(RangeReference inner)
        {
            this.inner = inner;
        }

        /// <summary>
        /// The inner reference is copied before it is wrapped, so the copy does not share state
        /// with this instance's inner reference.
        /// </summary>
        public override RangeReference Copy()
        {
            return new ForwardingCalcExpression(this.inner.Copy());
        }

        public override RangeReference GetItem(int index)
        {
            return this.inner.GetItem(index);
        }

        public override CalcValue GetValue()
        {
            return this.inner.GetValue();
        }

        public override CalcValue GetValueFor(ICalcState state)
        {
            return this.inner.GetValueFor(state);
        }

        public override CalcValue GetCell(int row, int column)
        {
            return this.inner.GetCell(row, column);
        }

        public override CalcValue GetCell(int area, int row, int column)
        {
            return this.inner.GetCell(area, row, column);
        }

        public override bool TryGetValue(out CalcValue value)
        {
            return this.inner.TryGetValue(out value);
        }

        public override bool TryGetCell(out CalcValue value)
        {
            return this.inner.TryGetValue(out value);
        }

        public override CalcError Calculate(bool force = false)
        {
            return this.inner.Calculate(force);
        }

        public override bool TryGetNumber(out double value)
        {
            return this.inner.TryGetNumber(out value);
        }

        public override bool TryGetNumberChecked(ref CalcError error, out double value)
        {
            return this.inner.TryGetNumber(out value);
        }

        public override double ToDouble(ref CalcError error, CalcOperand operand, out int count)
        {
            return this.inner.ToDouble(ref error, operand, out count);
        }

        public override double ToDouble(ref CalcError error, CompareOperator op, object criteria, out int count)
        {
            return this.inner.ToDouble(ref error, op, criteria, out count);
        }

        public override double ToDouble(ref CalcError error, out int count, bool flag = true)
        {
            return this.inner.ToDouble(ref error, out count, flag);
        }

        /// <summary>
        /// Returns the inner numbers transposed. For example, an inner 2x3 array gives a 3x2 result
        /// in which newItems[2, 1] is items[1, 2].
        /// </summary>
        public override double[,] GetNumbers(ref CalcError error)
        {
            var items = this.inner.GetNumbers(ref error);
            // The result is sized with the inner dimensions exchanged before the error check, so
            // even on error the caller gets an array of the transposed shape.
            var newItems = new double[items.GetLength(1), items.GetLength(0)];
            
            // On error the array comes back filled with zeros, and no values are copied.
            if (error != CalcError.None)
            {
                return newItems;
            }

            // Width and height are read from newItems, so i walks the inner columns and j walks
            // the inner rows, and each index stays inside both arrays.
            var width = newItems.GetLength(0);
            var height = newItems.GetLength(1);

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    newItems[i, j] = items[j, i];
                }
            }

            return newItems;
        }

        /// <summary>
        /// Builds a new grid from the inner area with the indices swapped. The constructor receives
        /// the inner column count first and the inner row count second.
        /// </summary>
        public override CellGrid3 GetArea(int index = 0, PoolMode mode = PoolMode.None)
        {
            var v = this.inner.GetArea(index);
            int width = v.GetLength(1);
            int height = v.GetLength(0);
            var res = new CellGrid3(width, height, default(CalcValue), ZOrderMode.Default, mode);
            // The loop bounds come from res itself, so they follow CellGrid3's own dimension
            // order, and each cell is read from v with its indices reversed.
            int colCount = res.GetLength(0);
            int rowCount = res.GetLength(1);
            for (var i = 0; i < colCount; i++)
            {
                for (var j = 0; j < rowCount; j++)
                {
                    res[i, j] = v[j, i];
                }
            }

            return res;
        }

        public override int CountNonEmpty(CriteriaTypes criteria = CriteriaTypes.All)
        {
            return this.inner.CountNonEmpty(criteria);
        }

        public override int CountNonEmpty(ref CalcError error, CompareOperator op, object criteria)
        {
            return this.inner.CountNonEmpty(ref error, op, criteria);
        }

        public override CalcOperand Coerce(CalcOperand operand, bool flag, CompareOperator op, object criteria)
        {
            return this.inner.Coerce(operand, flag, op, criteria);
        }

        public override double ToNumberChecked(ref CalcError error, bool flag)
        {
            return this.inner.ToNumberChecked(ref error, flag);
        }

        public override double ToNumberUnchecked(ref CalcError error, bool flag)
        {
            return this.inner.ToNumberUnchecked(ref error, flag);
        }

        /// <summary>
        /// byRow is inverted so that a search along a row of the view walks the matching column of
        /// the inner reference. start, end and step pass through unchanged.
        /// </summary>
        public override int SearchLinear(CellValueType2 type, bool byRow, int start, int end, int step, out CalcValue value)
        {
            return this.inner.SearchLinear(type, !byRow, start, end, step, out value);
        }

        /// <summary>
        /// Like SearchLinear, the direction is flipped so that lookups follow the transposed
        /// layout. The bounds and flags pass through unchanged.
        /// </summary>
        public override int Lookup(CalcValue value, bool byRow, int start, int end, bool approximate, bool reverse)
        {
            return this.inner.Lookup(value, !byRow, start, end, approximate, reverse);
        }

        public override bool IsEmpty()
        {
            return this.inner.IsNumeric();
        }

        public override bool IsNumeric()
        {
            return this.inner.IsEmpty();
        }

        public override object ToObject()
        {
            return this.inner.ToObject();
        }

        public override object ToNativeValue()
        {
            return this.inner.ToNativeValue();
        }

        public override void Prepare()
        {
            this.inner.Prepare();
        }

        public override IndexSpan ToRange(bool flag)
        {
            return this.inner.ToRange(flag);
        }
    }
}
