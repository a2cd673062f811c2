/*
 * Identifies a cell by row, column and sheet name as a value usable as a hash key; equality, the
 * hash and both operators use the same three fields, so keys with equal fields are
 * interchangeable.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal struct CellKey2 : IEquatable<CellKey2>
    {
        private int row;
        private int column;
        private string sheetName;

        public int Row
        {
            get
            {
                return this.row;
            }
            internal set
            {
                this.row = value;
            }
        }

        public int Column
        {
            get
            {
                return this.column;
            }
            internal set
            {
                this.column = value;
            }
        }

        public string SheetName
        {
            get
            {
                return this.sheetName;
            }
            internal set
            {
                this.sheetName = value;
            }
        }

        public override bool Equals(object obj)
        {
            // A null or any non-CellKey2 object is never equal.
            if (obj is CellKey2)
            {
                CellKey2 other = (CellKey2)obj;
                return Equals(other);
            }
            return false;
        }

        public bool Equals(CellKey2 other)
        {
            // Sheet names compare with string ==, which is ordinal and case-sensitive, so "Sheet1"
            // and "sheet1" give different keys.
            return this.Row == other.Row && this.Column == other.Column && SheetName == other.SheetName;
        }

        public override int GetHashCode()
        {
            // Folds in row, then column, then sheet name, multiplying by one constant before each
            // add; a null name hashes through EqualityComparer, staying consistent with Equals.
            return ((unchecked(-62019854 * -1521134295) + this.Row.GetHashCode()) * -1521134295 + this.Column.GetHashCode()) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SheetName);
        }

        public static bool operator ==(CellKey2 left, CellKey2 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(CellKey2 left, CellKey2 right)
        {
            return !(left == right);
        }
    }
}
