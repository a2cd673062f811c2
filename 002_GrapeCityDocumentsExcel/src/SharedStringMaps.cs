using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Values kept beside the shared string table under the index of their string, and kept in
    /// step with it when unused strings are dropped and the table is compacted.
    /// </summary>
    internal abstract class SharedStringSideMap<T> where T : class
    {
        private Dictionary<int, T> items = new Dictionary<int, T>();

        protected SharedStringSideMap(StringTable table)
        {
            Table = table;
        }

        protected StringTable Table { get; }

        protected void Set(int index, T value)
        {
            items[index] = value;
        }

        protected T Get(int index)
        {
            T value;
            return items.TryGetValue(index, out value) ? value : null;
        }

        protected bool Contains(int index)
        {
            return items.ContainsKey(index);
        }

        /// <summary>
        /// Drops the values of the strings not marked used (indexes before compaction).
        /// </summary>
        protected void KeepUsed(bool[] used)
        {
            List<int> dropped = new List<int>();
            foreach (int index in items.Keys)
            {
                if (index >= used.Length || !used[index])
                    dropped.Add(index);
            }
            foreach (int index in dropped)
                items.Remove(index);
        }

        /// <summary>
        /// Moves the values of the strings that moved (old index to new index); the others keep
        /// their index.
        /// </summary>
        protected void Move(Dictionary<int, int> changes)
        {
            Dictionary<int, T> moved = new Dictionary<int, T>(items.Count);
            foreach (KeyValuePair<int, T> item in items)
            {
                int target;
                int index = changes.TryGetValue(item.Key, out target) ? target : item.Key;
                if (index >= 0)
                    moved[index] = item.Value;
            }
            items = moved;
        }
    }

    /// <summary>
    /// The rich text runs of the shared strings that have them, by string index.
    /// </summary>
    internal sealed class RichRunMap : SharedStringSideMap<List<RichTextRun>>
    {
        public RichRunMap(StringTable table)
            : base(table)
        {
        }

        /// <summary>Sets the runs of the string at an index (as a file is read).</summary>
        public void Add(int index, List<RichTextRun> runs)
        {
            Set(index, runs);
        }

        /// <summary>
        /// Adds a rich string: a new entry of the string table, left without plain text as rich
        /// entries are, whose runs are kept here. Returns its index.
        /// </summary>
        public int Add(List<RichTextRun> runs)
        {
            int index = Table.Count;
            Table.SetAt(index, null);
            Set(index, runs);
            return index;
        }

        /// <summary>The runs of the string at an index, or null.</summary>
        public List<RichTextRun> d(int index)
        {
            return Get(index);
        }

        public List<RichTextRun> GetRuns(int index)
        {
            return Get(index);
        }

        /// <summary>Whether the string at an index has runs.</summary>
        public bool f(int index)
        {
            return Contains(index);
        }

        public bool HasRuns(int index)
        {
            return Contains(index);
        }

        /// <summary>Follows the strings that moved when the table was compacted.</summary>
        public void ApplyMoves(Dictionary<int, int> changes)
        {
            Move(changes);
        }

        /// <summary>Drops the runs of the strings no cell uses.</summary>
        public void DropUnused(bool[] used)
        {
            KeepUsed(used);
        }
    }

    /// <summary>
    /// The phonetic runs and properties of the shared strings that have them, by string index.
    /// </summary>
    internal sealed class PhoneticMap : SharedStringSideMap<RichTextEntry>
    {
        public PhoneticMap(StringTable table)
            : base(table)
        {
        }

        /// <summary>Sets the phonetic entry of the string at an index (as a file is read).</summary>
        public void Add(int index, RichTextEntry entry)
        {
            Set(index, entry);
        }

        /// <summary>The phonetic entry of the string at an index, or null.</summary>
        public RichTextEntry GetEntry(int index)
        {
            return Get(index);
        }

        /// <summary>Follows the strings that moved when the table was compacted.</summary>
        public void ApplyMoves(Dictionary<int, int> changes)
        {
            Move(changes);
        }

        /// <summary>Drops the entries of the strings no cell uses.</summary>
        public void DropUnused(bool[] used)
        {
            KeepUsed(used);
        }
    }

    /// <summary>
    /// A phonetic run (rPh): its text (a) and the span of base text characters it stands over,
    /// from b up to c (sb, eb).
    /// </summary>
    internal class PhoneticRun
    {
        public string a;
        public uint b;
        public uint c;

        public uint StartIndex
        {
            get { return b; }
            set { b = value; }
        }

        public uint EndIndex
        {
            get { return c; }
            set { c = value; }
        }

        public string Text
        {
            get { return a; }
            set { a = value; }
        }
    }
}
