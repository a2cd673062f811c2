using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The sort state of a sheet or a table (a &lt;sortState&gt;): the cells sorted (ex), the sort
    /// conditions in priority order (Conditions), whether columns are sorted left to right (ColumnSort)
    /// and whether case matters (IsCheckCase), and the sort method. It follows the sheet's edits: rows and
    /// columns inserted or deleted (InsertRows, DeleteRows, InsertColumns and
    /// DeleteColumns) and cells shifted (InsertCells, DeleteCells) move or resize its range and
    /// its conditions' ranges; a range left empty means the state no longer applies.
    /// </summary>
    internal class SortState2 : DocumentBase
    {
        public List<SortFieldData> Conditions = new List<SortFieldData>();

        private bool columnSort;

        private bool caseSensitive;

        public CellRange5 ex;

        public SortMethod SortMethod { get; set; }

        public bool ColumnSort { get => columnSort; set => columnSort = value; }

        public bool IsCheckCase { get => caseSensitive; set => caseSensitive = value; }

        public CellRange5 Range { get => ex; set => ex = value; }

        public CellRange5 SortRange { get => ex; set => ex = value; }

        public List<SortFieldData> SortConditions => Conditions;

        public List<SortFieldData> SortFields => Conditions;

        /// <summary>The cells the sort state covers.</summary>
        public CellRange5 UsedRange => ex;

        /// <summary>The part of the sort state's cells within the given range.</summary>
        public CellRange5 GetUsedRange(CellRange5 within)
        {
            CellRange5 result = ex;
            result.Intersect(within);
            return result;
        }

        private delegate void Edit(ref CellRange5 range);

        private void Apply(Edit edit)
        {
            edit(ref ex);
            foreach (SortFieldData field in Conditions)
                edit(ref field.ex);
        }

        public void InsertRows(int row, int count) => Apply((ref CellRange5 r) => r.InsertRows(row, count));

        /// <summary>Rows deleted.</summary>
        public void DeleteRows(int row, int count) => Apply((ref CellRange5 r) => r.RemoveRows(row, count));

        /// <summary>Columns inserted.</summary>
        public void InsertColumns(int column, int count) => Apply((ref CellRange5 r) => r.InsertColumns(column, count));

        /// <summary>Columns deleted.</summary>
        public void DeleteColumns(int column, int count) => Apply((ref CellRange5 r) => r.RemoveColumns(column, count));

        /// <summary>Cells inserted, shifting right (else down).</summary>
        public void InsertCells(CellRange5 cells, bool shiftRight) => Apply((ref CellRange5 r) => r.ApplyInsert(cells, shiftRight));

        /// <summary>Cells deleted, shifting left (else up).</summary>
        public void DeleteCells(CellRange5 cells, bool shiftLeft) => Apply((ref CellRange5 r) => r.ApplyRemove(cells, shiftLeft));

        /// <summary>A copy with its own conditions.</summary>
        public SortState2 Clone()
        {
            var copy = (SortState2)MemberwiseClone();
            copy.Conditions = Conditions.ConvertAll(field => field.Clone());
            return copy;
        }

        /// <summary>
        /// Copies the sort state to target when its cells lie within source, moved by the offset
        /// from source's top-left cell to (row, column).
        /// </summary>
        public void CopyTo(CellRange5 source, int row, int column, SortState2 target)
        {
            if (target == null || ex.IsEmpty || !source.ContainsRange(ex))
                return;
            int rowOffset = row - source.Row;
            int columnOffset = column - source.Column;
            target.columnSort = columnSort;
            target.caseSensitive = caseSensitive;
            target.SortMethod = SortMethod;
            target.ex = ex;
            target.ex.Offset(columnOffset, rowOffset);
            target.Conditions = new List<SortFieldData>();
            foreach (SortFieldData field in Conditions)
            {
                SortFieldData copy = field.Clone();
                copy.ex.Offset(columnOffset, rowOffset);
                target.Conditions.Add(copy);
            }
        }
    }
}
