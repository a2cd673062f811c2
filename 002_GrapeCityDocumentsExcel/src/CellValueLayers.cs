using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A document's table of the values of one kind that cell layers share (styles, formats,
    /// comments, ...): each distinct value is kept once and cells refer to it by index.
    /// </summary>
    internal sealed class SheetContext<T>
    {
        private readonly List<T> values = new List<T>();
        private readonly Dictionary<T, int> indexes = new Dictionary<T, int>();

        /// <summary>
        /// A table owned by <paramref name="owner"/> (the document or workbook it belongs to).
        /// </summary>
        public SheetContext(object owner)
        {
            Owner = owner;
        }

        public object Owner { get; }

        public int Count => values.Count;

        /// <summary>The value at an index; the default value for an index the table does not hold.</summary>
        public T ValueAt(int index)
        {
            return index >= 0 && index < values.Count ? values[index] : default(T);
        }

        /// <summary>
        /// The index of a value, added at the end when no equal value is there yet. A null value
        /// is added each time (it has no index of its own to share).
        /// </summary>
        public int Add(T value)
        {
            int index;
            if (value != null && indexes.TryGetValue(value, out index))
                return index;
            index = values.Count;
            values.Add(value);
            if (value != null)
                indexes[value] = index;
            return index;
        }
    }

    /// <summary>
    /// A layer of values over the cells of a sheet: the ranges of cells are mapped (Model) to
    /// indexes of a shared value table, -1 for a cell without a value.
    /// </summary>
    internal sealed class CellGrid2<T>
    {
        private readonly SheetContext<T> values;

        public CellGrid2(SheetContext<T> values)
        {
            this.values = values;
            Model = new RangeMap<int>(-1, true);
        }

        /// <summary>The value index of every cell.</summary>
        public RangeMap<int> Model { get; set; }

        /// <summary>The value of a cell, or the default value when it has none.</summary>
        public T GetCellValue(int row, int column)
        {
            int index = Model.c(row, column);
            return index < 0 ? default(T) : values.ValueAt(index);
        }

        /// <summary>
        /// The row and the column after the last cell with a value (the extent a walk over the
        /// layer's cells stays within); 0 and 0 when no cell has one.
        /// </summary>
        public System.Tuple<int, int> GetExtent()
        {
            CellRange5 bounds = Model.n;
            return bounds.IsEmpty ? System.Tuple.Create(0, 0) : System.Tuple.Create(bounds.EndRow, bounds.EndColumn);
        }

        /// <summary>Gives the cells of a range the value.</summary>
        public void Add(CellRange5 range, T value)
        {
            Model.ac(range, values.Add(value));
        }

        /// <summary>Gives one cell the value (as the sheet readers add a cell's, a row's tag).</summary>
        public void Add(int row, int column, T value)
        {
            Add(new CellRange5(row, column, 1, 1), value);
        }

        /// <summary>Gives the cells of the ranges the value.</summary>
        public void Add(List<CellRange5> ranges, T value)
        {
            Add((IEnumerable<CellRange5>)ranges, value);
        }

        public void Add(IEnumerable<CellRange5> ranges, T value)
        {
            int index = values.Add(value);
            foreach (CellRange5 range in ranges)
                Model.ac(range, index);
        }

        /// <summary>Gives the cells of the region the value.</summary>
        public void Add(CalcOperand region, T value)
        {
            Model.ad(region, values.Add(value));
        }

        /// <summary>Takes the values of the cells of the ranges out.</summary>
        public void RemoveRanges(IEnumerable<CellRange5> ranges)
        {
            foreach (CellRange5 range in ranges)
                Model.ak(range);
        }

        /// <summary>The parts of the ranges whose cells hold the value (a value equal to it).</summary>
        public IEnumerable<CellRange5> FindValueRanges(IEnumerable<CellRange5> ranges, T value)
        {
            CalcOperand within = new CalcOperand();
            foreach (CellRange5 range in ranges)
                within.o(range);
            CalcOperand found = new CalcOperand();
            foreach (KeyValuePair<int, CalcOperand> entry in Model.ay())
            {
                if (entry.Key >= 0 && EqualityComparer<T>.Default.Equals(values.ValueAt(entry.Key), value))
                    found.n(entry.Value);
            }
            found.p(within);
            return found.ac();
        }

        /// <summary>The shared value table the indexes point into.</summary>
        public SheetContext<T> Values => values;

        /// <summary>The value at an index of the shared table.</summary>
        public T GetValue(int index)
        {
            return values.ValueAt(index);
        }

        public T GetItem(int index)
        {
            return values.ValueAt(index);
        }

        public T GetAt(int index)
        {
            return values.ValueAt(index);
        }
    }
}
