/*
 * Wraps a List of InlineRichText behind IList, passing each member straight to the inner list, and
 * turns the items into one space-separated argument string with quoting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Fields
{
    using GrapeCity.Documents.Word;

    internal class InlineRichTextList : IList<InlineRichText>
    {
        private readonly List<InlineRichText> _list = new List<InlineRichText>();

        internal InlineRichTextList()
        {
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            // Reports the inner list's ICollection value, which is false for List<T>.
            get { return ((ICollection<InlineRichText>)_list).IsReadOnly; }
        }

        public InlineRichText this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        public int IndexOf(InlineRichText item)
        {
            return _list.IndexOf(item);
        }

        public bool Contains(InlineRichText item)
        {
            return _list.Contains(item);
        }

        public void Add(InlineRichText item)
        {
            // Appending goes through Insert at Count, so adding and inserting share one path.
            Insert(Count, item);
        }

        public void Insert(int index, InlineRichText item)
        {
            _list.Insert(index, item);
        }

        public void Clear()
        {
            _list.Clear();
        }

        public bool Remove(InlineRichText item)
        {
            return _list.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        public void CopyTo(InlineRichText[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<InlineRichText> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public override string ToString()
        {
            StringBuilder str = new StringBuilder();
            // Items are joined with single spaces. Each double quote is escaped as
            // backslash-quote, and a text containing a space is wrapped in quotes. For example,
            // items a and say "hi" now give: a "say \"hi\" now". A text like x"y becomes x\"y with
            // no wrapping.
            foreach (var item in this)
            {
                if (str.Length != 0)
                    str.Append(" ");
                var text = item.Text.Replace("\"", "\\\"");
                if (text.Contains(" "))
                    text = "\"" + text + "\"";
                str.Append(text);
            }
            return str.ToString();
        }
    }
}
