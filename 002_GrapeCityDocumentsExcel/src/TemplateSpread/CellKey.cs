/*
 * A triple of integers compared by value and hashed from all three fields. BuildCellMap in
 * SpreadRegionState fills RowIndex, ColumnIndex and SheetIndex with the three layer values of a
 * combined range, not with a cell position, and ApplyToSheet reads them back in that order.
 */
using System;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class CellKey : IEquatable<CellKey>, ICopyable<CellKey>
    {
        public int RowIndex;

        public int ColumnIndex;

        public int SheetIndex;

        public CellKey Clone()
        {
            return new CellKey
            {
                RowIndex = this.RowIndex,
                ColumnIndex = this.ColumnIndex,
                SheetIndex = this.SheetIndex
            };
        }

        public bool Equals(CellKey other)
        {
            if (other == null)
            {
                return false;
            }
            return this.RowIndex == other.RowIndex && this.ColumnIndex == other.ColumnIndex && this.SheetIndex == other.SheetIndex;
        }

        /// <summary>
        /// Multiplies by 397 and xors in each field, wrapping on overflow inside unchecked. For row
        /// 1, column 2, sheet 3: start at 1, then 397 ^ 2 = 399, then 399 * 397 = 158403 and 158403
        /// ^ 3 = 158400. The fields are public and mutable, so a key must not change while it sits
        /// in a hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = this.RowIndex;
                hash = (hash * 397) ^ this.ColumnIndex;
                hash = (hash * 397) ^ this.SheetIndex;
                return hash;
            }
        }
    }
}
