using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One field[item] reference of a pivot calculated item's formula (Region['North East'] in
    /// ='North'+Region['North East']): the cache field (a, its index; c, its name) and the item of it
    /// (b, its index in the field's items; d, its name as the formula writes it). A calculated item
    /// keeps the references its formula names (FormulaNode.Parts; the pivot cache and layout engine
    /// hold the same list as FilterRule.Conditions) and the engine aggregates the records of each one
    /// to substitute it under the key c[d]. Two references are equal when they name the same item of
    /// the same field, so one serves as the key of the calculated items' dependency order.
    /// </summary>
    internal sealed class FormulaPart
    {
        public int a = -1;

        public int b = -1;

        public string c;

        public string d;

        /// <summary>The reference to a field's item by its indexes (a cache field and an item of it).</summary>
        public FormulaPart(int fieldIndex, int itemIndex)
        {
            this.a = fieldIndex;
            this.b = itemIndex;
        }

        /// <summary>The reference as the formula names it; the indexes are set once the names are found in the cache.</summary>
        public FormulaPart(string fieldName, string itemName)
        {
            this.c = fieldName;
            this.d = itemName;
        }

        public int FieldIndex
        {
            get { return this.a; }
            set { this.a = value; }
        }

        public int ItemIndex
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public string FieldName
        {
            get { return this.c; }
            set { this.c = value; }
        }

        public string ItemName
        {
            get { return this.d; }
            set { this.d = value; }
        }

        public override bool Equals(object obj)
        {
            FormulaPart other = obj as FormulaPart;
            return other != null && other.a == this.a && other.b == this.b;
        }

        public override int GetHashCode()
        {
            return this.a * 397 ^ this.b;
        }
    }

    /// <summary>
    /// A value the pivot layout engine worked out for a leaf cell under a calculated item (from the
    /// single-axis or the cross-axis pass), kept with the row and column items of that cell so that
    /// the subtotals above it take it in (ApplyCalculatedFields, SumCalculatedSiblings): LiesUnder(row, column)
    /// tells whether the cell lies under the given row and column nodes, Value is the value (a number or
    /// a CalcError).
    /// </summary>
    internal sealed class CalculatedValue
    {
        private readonly PivotFieldSettings rowItem;

        private readonly PivotFieldSettings columnItem;

        public readonly object Value;

        public CalculatedValue(PivotFieldSettings rowItem, PivotFieldSettings columnItem, object value)
        {
            this.rowItem = rowItem;
            this.columnItem = columnItem;
            this.Value = value;
        }

        /// <summary>
        /// True when the cell's row node is the given row node or lies under it, and the same for the
        /// columns. A null node (a grand total) covers its whole axis.
        /// </summary>
        public bool LiesUnder(PivotCellNode row, PivotCellNode column)
        {
            return Covers(row, this.rowItem == null ? null : this.rowItem.Source)
                && Covers(column, this.columnItem == null ? null : this.columnItem.Source);
        }

        private static bool Covers(PivotCellNode ancestor, PivotCellNode node)
        {
            if (ancestor == null)
            {
                return true;
            }
            for (; node != null; node = node.cf)
            {
                if (node.Equals(ancestor))
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The show-values-as results of one pass of the pivot layout engine (CalculateValues), so that
    /// the cells that share one are computed once: per cell (Get reads, Set stores over a range of cells:
    /// the parent totals and base items), per row (RowTotals, the row totals), per column (ColumnTotals, the column
    /// totals) and per data field (GrandTotals, the grand totals, null included).
    /// </summary>
    internal sealed class ValueCache
    {
        private readonly object[,] cells;

        public readonly object[] RowTotals;

        public readonly object[] ColumnTotals;

        public readonly Dictionary<DataFieldModel, object> GrandTotals = new Dictionary<DataFieldModel, object>();

        public ValueCache(int rowCount, int columnCount)
        {
            this.cells = new object[rowCount, columnCount];
            this.RowTotals = new object[rowCount];
            this.ColumnTotals = new object[columnCount];
        }

        /// <summary>The value stored for the cell, or null.</summary>
        public object Get(int row, int column)
        {
            if (row < 0 || column < 0 || row >= this.cells.GetLength(0) || column >= this.cells.GetLength(1))
            {
                return null;
            }
            return this.cells[row, column];
        }

        /// <summary>Stores the value for every cell of the range (the part of it inside the data area).</summary>
        public void Set(CellRange5 range, object value)
        {
            int lastRow = System.Math.Min(range.Row + range.RowCount, this.cells.GetLength(0));
            int lastColumn = System.Math.Min(range.Column + range.ColumnCount, this.cells.GetLength(1));
            for (int row = System.Math.Max(range.Row, 0); row < lastRow; row++)
            {
                for (int column = System.Math.Max(range.Column, 0); column < lastColumn; column++)
                {
                    this.cells[row, column] = value;
                }
            }
        }
    }
}
