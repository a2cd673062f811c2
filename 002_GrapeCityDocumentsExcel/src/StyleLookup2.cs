using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A table of distinct values by number, which the cell indexes built over it (CommentIndex,
    /// CellList) store in their cells instead of the values themselves: the cell styles of a sheet,
    /// the comments of a sheet. Add gives a value its number (an equal value keeps the number it
    /// has); a(number) gives the value back. Numbers start at 0 and are never reused.
    /// </summary>
    internal sealed class StyleLookup2<T>
    {
        private readonly List<T> values = new List<T>();

        private readonly Dictionary<T, int> numbers;

        /// <summary>A table that compares values by the comparer (null: their own equality).</summary>
        public StyleLookup2(IEqualityComparer<T> comparer)
        {
            this.numbers = new Dictionary<T, int>(comparer ?? EqualityComparer<T>.Default);
        }

        /// <summary>The number of values in the table.</summary>
        public int Count
        {
            get { return this.values.Count; }
        }

        /// <summary>The value of a number.</summary>
        public T a(int number)
        {
            return this.values[number];
        }

        /// <summary>The number of the value, given to it when the table does not hold it yet.</summary>
        public int Add(T value)
        {
            int number;
            if (!this.numbers.TryGetValue(value, out number))
            {
                number = this.values.Count;
                this.values.Add(value);
                this.numbers[value] = number;
            }
            return number;
        }
    }
}
