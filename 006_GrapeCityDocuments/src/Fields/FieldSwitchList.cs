/*
 * Keeps field switches in insertion order in a private List and forwards each IList member to it.
 * The extra lookups compare switch codes as exact chars, so case matters and 'F' does not find a
 * switch stored as 'f'. TryGetLast returns the latest occurrence of a code, TryGetAll collects
 * every occurrence, and Join rebuilds switch text from the items that pass a filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    /// <summary>
    /// 欄位開關集合
    /// </summary>
    internal class FieldSwitchList : IList<FieldSwitch>
    {
        /// <summary>
        /// 開關集合
        /// </summary>
        readonly List<FieldSwitch> switches = new List<FieldSwitch>();

        internal FieldSwitchList() { }

        #region IList介面

        public int Count => this.switches.Count;

        public bool IsReadOnly => ((ICollection<FieldSwitch>)this.switches).IsReadOnly;

        public FieldSwitch this[int index]
        {
            get => this.switches[index];
            set => this.switches[index] = value;
        }

        public int IndexOf(FieldSwitch item) => this.switches.IndexOf(item);

        public bool Contains(FieldSwitch item) => this.switches.Contains(item);

        public void Add(FieldSwitch item) => this.switches.Add(item);

        public void Insert(int index, FieldSwitch item) => this.switches.Insert(index, item);

        public void Clear() => this.switches.Clear();

        public bool Remove(FieldSwitch item) => this.switches.Remove(item);

        public void RemoveAt(int index) => this.switches.RemoveAt(index);

        public void CopyTo(FieldSwitch[] array, int arrayIndex) => this.switches.CopyTo(array, arrayIndex);

        public IEnumerator<FieldSwitch> GetEnumerator() => this.switches.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.switches.GetEnumerator();

        #endregion

        /// <summary>
        /// 欄位是否存在開關
        /// </summary>
        /// <param name="ch">開關號</param>
        public bool ContainsCode(char ch)
        {
            return TryGetLast(ch, out _);
        }

        /// <summary>
        /// 取出最後一個指定開關
        /// </summary>
        /// <param name="code">開關號</param>
        /// <param name="found">最後一個條件吻合之開關</param>
        public bool TryGetLast(char code, out FieldSwitch found)
        {
            found = null;
            // Scans from the end, so when a code appears more than once the later switch is
            // returned.
            for (int i = switches.Count - 1; i >= 0; i--)
            {
                FieldSwitch item = switches[i];
                if (item.Code == code)
                {
                    found = item;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 依開關符號取出匹配開關
        /// </summary>
        public bool TryGetAll(char code, out List<FieldSwitch> found)
        {
            // found stays null, not an empty list, when nothing matches; the list is created only
            // on the first hit.
            found = null;

            //以開關號取一或多個開關。
            foreach (FieldSwitch item in switches)
            {
                if (item.Code == code)
                {
                    found = found ?? new List<FieldSwitch>();
                    found.Add(item);
                }
            }

            return found != null;
        }

        public override string ToString()
        {
            // A null filter accepts every switch.
            return this.Join(null);
        }

        /// <summary>
        /// 依條件組合開關
        /// </summary>
        public string Join(Predicate<FieldSwitch> filter)
        {
            var builder = new StringBuilder();

            FieldSwitch item;
            // Items are written in list order with a single space between them, and only passing
            // items are written, e.g. \f and \h x with no filter give \f \h x.
            for (int i = 0; i < switches.Count; i++)
            {
                item = switches[i];
                if (filter == null || filter(item))
                {
                    if (builder.Length != 0) builder.Append(" ");
                    builder.Append(item.ToString());
                }
            }

            return builder.ToString();
        }
    }
}
