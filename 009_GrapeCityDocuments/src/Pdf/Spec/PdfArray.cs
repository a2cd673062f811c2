/*
 * Holds a PDF array as a list of objects and tracks whether it has been edited since it was read
 * or last reset. Every mutating member of IList sets the change flag, while the constructors and
 * CreateStringsArray fill the list without setting it. IsContentChanged and ResetContentChanged
 * walk direct children only, so the flag answers for the array and everything inline inside it,
 * while indirect items answer for themselves. Write hands the items to the writer, and
 * CloneForMerge copies each item through its own CloneForMerge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Pdf.Writer;

namespace GrapeCity.Documents.Pdf.Spec
{
    /// <summary>
    /// A direct PDF array ([ ... ]).
    /// </summary>
    public class PdfArray : PdfObjectBase, IPdfArray, IList<IPdfObject>
    {
        /// <summary>
        /// Items may be null; the change walks skip nulls and CloneForMerge keeps them as null
        /// rather than calling into them.
        /// </summary>
        private readonly List<IPdfObject> m_Items;
        private bool m_Changed;

        public PdfArray()
        {
            m_Items = new List<IPdfObject>();
        }

        public PdfArray(int capacity)
        {
            m_Items = new List<IPdfObject>(capacity);
        }

        public PdfArray(params IPdfObject[] items)
        {
            // The items are copied into a new list, so later changes to the caller's array don't
            // reach this one.
            m_Items = new List<IPdfObject>(items);
        }

        public PdfArray(IEnumerable<IPdfObject> items)
        {
            m_Items = new List<IPdfObject>(items);
        }

        public PdfArray(params float[] values)
        {
            // Each value becomes a PdfNumber in the same order, e.g. (0, 0, 612, 792) gives four
            // numbers.
            m_Items = new List<IPdfObject>(values.Length);
            foreach (var v in values)
                m_Items.Add(new PdfNumber(v));
        }

        /// <summary>A rectangle as [left bottom right top].</summary>
        public PdfArray(RectangleF rect)
            : this(rect.Left, rect.Top, rect.Right, rect.Bottom)
        {
        }

        /// <summary>A colour as its red, green and blue parts from 0 to 1.</summary>
        public PdfArray(Color color)
            : this(color.R / 255f, color.G / 255f, color.B / 255f)
        {
        }

        /// <summary>An array of text strings; with notEncrypt the strings are written as they are.</summary>
        public static PdfArray CreateStringsArray(IEnumerable<string> values, bool notEncrypt)
        {
            var result = new PdfArray();
            foreach (var v in values)
            {
                var s = PdfString.FromString(v);
                if (notEncrypt)
                    s.Flags |= PdfStringFlags.NotEncrypt;
                // Adding to m_Items directly leaves Changed false on the new array.
                result.m_Items.Add(s);
            }
            return result;
        }

        /// <summary>
        /// Returns the array itself, so edits made through it still set the change flag.
        /// </summary>
        public IList<IPdfObject> Array => this;

        public bool Changed
        {
            get => m_Changed;
            set => m_Changed = value;
        }

        public bool IsCollection => false;

        public int Count => m_Items.Count;

        public bool IsReadOnly => false;

        public IPdfObject this[int index]
        {
            get => m_Items[index];
            set
            {
                m_Items[index] = value;
                m_Changed = true;
            }
        }

        public void Add(IPdfObject item)
        {
            m_Items.Add(item);
            m_Changed = true;
        }

        public void AddRange(IEnumerable<IPdfObject> items)
        {
            m_Items.AddRange(items);
            m_Changed = true;
        }

        public void Insert(int index, IPdfObject item)
        {
            m_Items.Insert(index, item);
            m_Changed = true;
        }

        public void RemoveAt(int index)
        {
            m_Items.RemoveAt(index);
            m_Changed = true;
        }

        public bool Remove(IPdfObject item)
        {
            // An absent item changes nothing, so the flag is set only on a real removal.
            if (!m_Items.Remove(item))
                return false;
            m_Changed = true;
            return true;
        }

        public void Clear()
        {
            m_Items.Clear();
            m_Changed = true;
        }

        /// <summary>
        /// List lookup uses Equals, so PdfString items match by their bytes, not by reference.
        /// </summary>
        public bool Contains(IPdfObject item) => m_Items.Contains(item);

        public int IndexOf(IPdfObject item) => m_Items.IndexOf(item);

        public void CopyTo(IPdfObject[] array, int arrayIndex) => m_Items.CopyTo(array, arrayIndex);

        public IEnumerator<IPdfObject> GetEnumerator() => m_Items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => m_Items.GetEnumerator();

        public override IPdfObject CloneForMerge(MergeDocumentsData data)
        {
            var copy = new PdfArray(m_Items.Count);
            foreach (var item in m_Items)
                copy.m_Items.Add(item?.CloneForMerge(data));
            return copy;
        }

        public override bool IsContentChanged(EldeRaDocument doc)
        {
            if (m_Changed)
                return true;
            foreach (var v in m_Items)
                if (v != null && !v.Indirect && v.IsContentChanged(doc))
                    return true;
            return false;
        }

        public override void ResetContentChanged(EldeRaDocument doc)
        {
            m_Changed = false;
            foreach (var v in m_Items)
                if (v != null && !v.Indirect)
                    v.ResetContentChanged(doc);
        }

        public override void Write(PdfStreamWriterBase w) => w.WriteArray(m_Items);
    }
}
