/*
 * Value type describing a named rectangular block of cells by its first and last row and column,
 * with value equality over all five fields. Bounds are stored as given, with no check that first
 * is not past last.
 */
namespace GrapeCity.Documents.Excel {
    using System;
    internal struct CellRange2 : IEquatable<CellRange2> {
        private string name;
        private int firstRow;
        private int firstColumn;
        private int lastRow;
        private int lastColumn;
        public string Name {
            // Getters are readonly members, so reading them from a readonly field or an in
            // parameter does not force a defensive copy of the struct.
            readonly get {
                return this.name;
            }
            set {
                this.name = value;
            }
        }
        public int FirstRow {
            readonly get {
                return this.firstRow;
            }
            set {
                this.firstRow = value;
            }
        }
        public int FirstColumn {
            readonly get {
                return this.firstColumn;
            }
            set {
                this.firstColumn = value;
            }
        }
        public int LastRow {
            readonly get {
                return this.lastRow;
            }
            set {
                this.lastRow = value;
            }
        }
        public int LastColumn {
            readonly get {
                return this.lastColumn;
            }
            set {
                this.lastColumn = value;
            }
        }
        /// <summary>
        /// Name is compared with string ==, which is ordinal and case-sensitive, so ranges named
        /// "A" and "a" differ; two null names count as equal.
        /// </summary>
        public bool Equals(CellRange2 other) {
            return this.Name == other.Name && this.FirstRow == other.FirstRow && this.FirstColumn == other.FirstColumn && this.LastRow == other.LastRow && this.LastColumn == other.LastColumn;
        }
    }
}
