using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The workbook's shared strings: every text a cell holds is kept here once and the cells keep
    /// its index. While a file is read (between <see cref="BeginLoad"/> and <see cref="EndLoad"/>) the entries
    /// are set by index; texts with rich runs or phonetics stand in their own maps under the same
    /// index and leave their entry here empty.
    /// </summary>
    internal partial class StringTable
    {
        private readonly List<string> items = new List<string>();
        private readonly Dictionary<string, int> lookup = new Dictionary<string, int>(StringComparer.Ordinal);
        private bool loading;

        /// <summary>
        /// The number of entries, used or not.
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Starts reading a file's strings: the table is emptied and filled by index through
        /// <see cref="SetAt"/>.
        /// </summary>
        public void BeginLoad()
        {
            items.Clear();
            lookup.Clear();
            loading = true;
        }

        /// <summary>
        /// Ends reading: the texts read become the ones later lookups find, the first entry of a
        /// text winning.
        /// </summary>
        public void EndLoad()
        {
            loading = false;
            lookup.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                string text = items[i];
                if (text != null && !lookup.ContainsKey(text))
                {
                    lookup.Add(text, i);
                }
            }
        }

        /// <summary>
        /// Sets the entry at an index, adding empty entries up to it when the file skipped some.
        /// </summary>
        public void SetAt(int index, string text)
        {
            while (items.Count <= index)
            {
                items.Add(null);
            }
            items[index] = text;
            if (!loading && text != null && !lookup.ContainsKey(text))
            {
                lookup.Add(text, index);
            }
        }

        /// <summary>
        /// The text at an index; null for an index out of the table or an entry whose text stands
        /// in the rich-run or phonetic map.
        /// </summary>
        public string e(int index)
        {
            if (index < 0 || index >= items.Count)
            {
                return null;
            }
            return items[index];
        }

        public string GetString(int index)
        {
            return e(index);
        }

        /// <summary>
        /// The length of the text at an index, 0 when it has none.
        /// </summary>
        public int GetLength(int index)
        {
            string text = e(index);
            return text == null ? 0 : text.Length;
        }

        /// <summary>
        /// Whether the text at an index is empty.
        /// </summary>
        public bool IsEmptyAt(int index)
        {
            return string.IsNullOrEmpty(e(index));
        }

        /// <summary>
        /// The index of a text, added at the end when the table does not hold it yet. With
        /// <paramref name="addNew"/> a new entry is added even when the text is there (callers do
        /// so when the entry found carries rich runs and a plain one is wanted); with
        /// <paramref name="register"/> later lookups of the text find that new entry.
        /// </summary>
        public int i(string text, bool addNew, bool register)
        {
            if (text == null)
            {
                text = string.Empty;
            }
            int index;
            if (!addNew && lookup.TryGetValue(text, out index))
            {
                return index;
            }
            index = items.Count;
            items.Add(text);
            if (register || !lookup.ContainsKey(text))
            {
                lookup[text] = index;
            }
            return index;
        }

        public int GetOrAdd(string text, bool addNew, bool register)
        {
            return i(text, addNew, register);
        }

        /// <summary>
        /// Drops the entries not marked in <paramref name="used"/> and closes the gaps. Returns the
        /// new index of every old one (-1 for a dropped entry), or null when nothing was dropped
        /// and <paramref name="force"/> is not set.
        /// </summary>
        public int[] Compact(bool[] used, bool force)
        {
            int count = items.Count;
            bool dropsAny = false;
            for (int k = 0; k < count; k++)
            {
                if (k >= used.Length || !used[k])
                {
                    dropsAny = true;
                    break;
                }
            }
            if (!dropsAny && !force)
            {
                return null;
            }
            int[] map = new int[count];
            List<string> kept = new List<string>(count);
            for (int k = 0; k < count; k++)
            {
                if (k < used.Length && used[k])
                {
                    map[k] = kept.Count;
                    kept.Add(items[k]);
                }
                else
                {
                    map[k] = -1;
                }
            }
            items.Clear();
            items.AddRange(kept);
            EndLoad();
            return map;
        }
    }
}
