/*
 * Describes one operand column of a PivotTable2: its raw entries, an optional CalcRangeInfo that
 * can supply items instead, a slot number, and many per-operand flags and settings. The slot
 * number selects the column that BuildDistinctEntries writes in the owner's dataManagerCache rows,
 * so it must match that layout, and SetIndex changes it. Items chooses between Entries and
 * Range.Items. Clone copies the operand with its own lists, and Reset clears the computed Value
 * and ValueIndexes.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class CalcOperandSet
    {
        public string Label;
        public string Alias;
        public string Name;
        public object Value;
        /// <summary>
        /// Reset empties this map, and Clone leaves it shared between source and copy because
        /// MemberwiseClone copies the reference.
        /// </summary>
        public Dictionary<string, int> ValueIndexes = new Dictionary<string, int>();
        public int FirstRow;
        public int LastRow;
        public int Offset;
        public bool IsFixed;
        public string Text;
        public int Priority;
        public bool IsHidden;
        public int Level;
        public bool IsSorted = true;
        public bool IsLocked;
        public bool IsMerged;
        public bool IsVisible;
        public bool IsReadOnly;
        public bool IsFiltered = true;
        public bool IsEnabled;
        public bool IsGrouped = true;
        public bool IsExpanded = true;
        public bool IsCustom;
        public DateTime CreatedAt;
        public double Weight;
        public DateTime ModifiedAt;
        public double Scale;
        public bool IsDirty;
        public List<CellValue2> Entries = new List<CellValue2>();
        public CalcRangeInfo Range;
        public List<int> Positions = new List<int>();
        public string Formula;
        public bool IsActive = true;

        private PivotTable2 owner;
        private int index;
        public PivotTable2 Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }

        public bool HasName
        {
            get { return !String.IsNullOrEmpty(Name); }
        }

        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// The grid becomes the owner whose dataManagerCache BuildDistinctEntries writes to, and
        /// index is the column slot in its rows.
        /// </summary>
        public CalcOperandSet(PivotTable2 grid, int index)
        {
            owner = grid;
            this.index = index;
        }

        /// <summary>
        /// Deduplicates Entries in first-seen order and stores, for each row, the position of that
        /// row's entry in the result at owner.dataManagerCache.Rows[row][index]. Entries [a, b, a]
        /// give the list [a, b] and row values 0, 1, 0. Matching uses the dictionary's default
        /// comparer for CellValue2, and the cache must hold at least Entries.Count rows, each with
        /// an index-th column.
        /// </summary>
        private List<CellValue2> BuildDistinctEntries()
        {
            List<CellValue2> list = new List<CellValue2>();
            Dictionary<CellValue2, int> map = new Dictionary<CellValue2, int>();
            for (int row = 0; row < Entries.Count; row++)
            {
                CellValue2 entry = Entries[row];
                int idx = 0;
                if (!map.TryGetValue(entry, out idx))
                {
                    idx = list.Count;
                    list.Add(entry);
                    map.Add(entry, idx);
                }

                owner.dataManagerCache.Rows[row][index] = idx;
            }
            return list;
        }

        public List<CellValue2> Items
        {
            get
            {
                // A null range, or one whose ColumnOffset is still the default -1, falls back to
                // this operand's own Entries.
                if (Range == null || Range.ColumnOffset < 0)
                {
                    return Entries;
                }
                return Range.Items;
            }
        }

        public CalcOperandSet Clone()
        {
            // MemberwiseClone shares owner, Value and ValueIndexes; Entries, Range and Positions
            // are then replaced by copies, so edits to the clone's lists do not reach the source.
            CalcOperandSet clone = (CalcOperandSet)MemberwiseClone();
            if (Entries != null)
            {
                clone.Entries = new List<CellValue2>();
                foreach (CellValue2 entry in Entries)
                {
                    clone.Entries.Add(entry.Clone());
                }
            }
            if (Range != null)
            {
                clone.Range = Range.Clone();
            }
            clone.Positions = new List<int>(Positions);
            return clone;
        }

        internal void SetIndex(int a)
        {
            index = a;
        }

        internal void Reset()
        {
            Value = null;
            ValueIndexes.Clear();
        }
    }
}
