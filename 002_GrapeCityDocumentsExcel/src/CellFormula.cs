/*
 * Keeps one column's state inside a PivotCache2: its position, a list of CellValue2 items and
 * assorted flags. EffectiveItems returns either the column's own Items or the Values of its
 * LookupOptions. BuildDistinctItems removes duplicate items and writes each row's distinct
 * position into the cache at this column's index. Clone copies the collections so the copy can be
 * edited on its own, and Reset clears only the per-lookup state.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class CellFormula
    {
        private PivotCache2 cache;

        public string Tag = null;

        public string Name;

        public object Value = null;

        public Dictionary<string, int> LookupIndex = new Dictionary<string, int>();

        public int Weight = 0;

        public int Level = 0;

        public int Depth = 0;

        public bool IsLocked = false;

        public string Text = null;

        public int Length = 0;

        public string Pattern;

        public bool IsVolatile = false;

        public int Mode = 0;

        public bool IsVisible = true;

        public bool IsRequired = false;

        public bool IsAbsolute = false;

        public bool IsRelative = false;

        public bool IsMerged = false;

        public bool IsSelectable = true;

        public bool IsWrapped = false;

        public bool IsResizable = true;

        public bool IsEditable = true;

        public bool IsSealed = false;

        public DateTime CreatedAt;

        public double Scale;

        public DateTime ModifiedAt;

        public double Offset;

        public bool IsDirty;

        public LookupOptions Shared;

        public int Index
        {
            get
            {
                return index;
            }
        }

        public List<CellValue2> EffectiveItems
        {
            get
            {
                // Uses Items when there are no Shared options or TopCount is negative. For
                // example, a TopCount of -1 returns Items, while a TopCount of 0 returns
                // Shared.Values.
                if (this.Shared == null || this.Shared.TopCount < 0)
                {
                    return this.Items;
                }
                return this.Shared.Values;
            }
        }

        public string Source = null;

        /// <summary>
        /// Starts at -1 and changes only through the constructor or SetIndex. Index returns this
        /// value, and BuildDistinctItems uses it as the column position when it writes into the
        /// cache.
        /// </summary>
        private int index = -1;

        public bool IsActive = true;

        public bool HasName
        {
            get
            {
                return !string.IsNullOrEmpty(this.Name);
            }
        }

        /// <summary>
        /// Reads and writes the same cache field that the constructor fills, so setting a new value
        /// changes where BuildDistinctItems writes.
        /// </summary>
        public PivotCache2 Sheet
        {
            get
            {
                return cache;
            }
            set
            {
                cache = value;
            }
        }

        public List<CellValue2> Items = new List<CellValue2>();
        public List<int> Indexes = new List<int>();

        public CellFormula(PivotCache2 cache, int index)
        {
            this.cache = cache;
            this.index = index;
        }

        /// <summary>
        /// Walks Items in order and gives each value the next position the first time it appears.
        /// For example, Items A, B, A produce the distinct list A, B and write 0, 1, 0 for rows 0
        /// to 2. Equality comes from CellValue2's default dictionary comparer.
        /// </summary>
        private List<CellValue2> BuildDistinctItems()
        {
            List<CellValue2> distinctItems = new List<CellValue2>();
            Dictionary<CellValue2, int> dictionary = new Dictionary<CellValue2, int>();
            for (int i = 0; i < this.Items.Count; i++)
            {
                CellValue2 item = this.Items[i];
                int num = 0;
                if (!dictionary.TryGetValue(item, out num))
                {
                    num = distinctItems.Count;
                    distinctItems.Add(item);
                    dictionary.Add(item, num);
                }
                // This line also runs for duplicates, so every row i gets a value. The
                // cache.ar.lph table needs at least Items.Count rows, and each row must be longer
                // than index.
                this.cache.ar.lph[i][index] = num;
            }
            return distinctItems;
        }

        public CellFormula Clone()
        {
            // The memberwise copy still shares cache and Value with the source. Items, Shared,
            // Indexes and LookupIndex are given fresh copies below.
            CellFormula cellFormula = (CellFormula)this.MemberwiseClone();
            if (this.LookupIndex != null)
            {
                // Passing the source's comparer makes key lookups in the copy match the original.
                cellFormula.LookupIndex = new Dictionary<string, int>(this.LookupIndex, this.LookupIndex.Comparer);
            }
            if (this.Items != null)
            {
                cellFormula.Items = new List<CellValue2>();
                foreach (CellValue2 item in this.Items)
                {
                    // Cloning each item means changes to the copy's items leave the source
                    // untouched.
                    cellFormula.Items.Add(item.Clone());
                }
            }
            if (this.Shared != null) cellFormula.Shared = this.Shared.Copy();
            cellFormula.Indexes = new List<int>(this.Indexes);
            return cellFormula;
        }

        internal void SetIndex(int index)
        {
            this.index = index;
        }

        internal void Reset()
        {
            // Items, Indexes, the flags and index stay as they are. LookupIndex is cleared in
            // place, so a clone, which holds its own dictionary, is not affected.
            Value = null;
            LookupIndex.Clear();
        }
    }
}
