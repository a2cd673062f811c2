using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>The rows or columns of the template's output that go on one page, as spans of indexes.</summary>
    internal class PageBand
    {
        public PageBand()
        {
        }

        /// <summary>A band of count indexes from start.</summary>
        public PageBand(int start, int count)
        {
            this.Segments = new CellRefSet();
            this.Segments.Add(start, count);
        }

        public CellRefSet Segments { get; set; }
    }

    /// <summary>
    /// The sizes of a template's rows (heights, in points) or columns (widths) by index. An index with
    /// no size of its own takes the source sheet's. Once the output is laid out, Indexes gives for each
    /// output position the template index whose size it takes.
    /// </summary>
    internal class SizeTable
    {
        private readonly Worksheet3 sheet;
        private readonly bool heights;
        private readonly SortedDictionary<int, double> sizes = new SortedDictionary<int, double>();

        public SizeTable(Worksheet3 sheet, bool heights)
        {
            this.sheet = sheet;
            this.heights = heights;
        }

        /// <summary>For each output position, the template index whose size it takes (null: the index itself).</summary>
        public List<int> Indexes { get; set; }

        /// <summary>The number of positions.</summary>
        public int Count
        {
            get { return this.Indexes != null ? this.Indexes.Count : this.sizes.Count; }
        }

        public void Add(int index, double size)
        {
            this.sizes[index] = size;
        }

        /// <summary>The size of count positions from start.</summary>
        public double GetRange(int start, int count)
        {
            double total = 0d;
            for (int position = start; position < start + count; position++)
            {
                total += this.GetSize(this.Indexes != null ? (position < this.Indexes.Count ? this.Indexes[position] : -1) : position);
            }
            return total;
        }

        /// <summary>The size of all positions.</summary>
        public double GetTotal()
        {
            if (this.Indexes == null)
            {
                double total = 0d;
                foreach (double size in this.sizes.Values)
                {
                    total += size;
                }
                return total;
            }
            return this.GetRange(0, this.Indexes.Count);
        }

        private double GetSize(int index)
        {
            double size;
            if (index < 0)
            {
                return 0d;
            }
            if (this.sizes.TryGetValue(index, out size))
            {
                return size;
            }
            if (this.sheet == null)
            {
                return 0d;
            }
            return this.heights ? this.sheet.GetRowSum(index, 1, true) : this.sheet.GetColumnWidthInUnits(RenderTarget.Pdf, index, 1, true);
        }
    }
}
