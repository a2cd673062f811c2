/*
 * Keeps an ordered, changeable list of IShape2 objects and exposes it through IList<IShape2> and
 * IShapeContainer by forwarding each list operation to an internal List<IShape2>.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal class ShapeList :IList<IShape2>,IShapeContainer
    {
        private readonly List<ShapeItem> nodes;

        /// <summary>
        /// A List&lt;IShape2&gt;, so it accepts duplicates and null entries and keeps insertion
        /// order.
        /// </summary>
        private IList<IShape2> shapes = new List<IShape2>();

        public ShapeList()
        {
           
        }
        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the inner list.
        /// </summary>
        public IShape2 this[int index]
        {
            get
            {
                return shapes[index];
            }
            set
            {
                shapes[index] = value;
            }
        }
        public int Count
        {
            get
            {
                return shapes.Count;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        internal List<ShapeItem> Nodes
        {
            get
            {
                return this.nodes;
            }
        }
        public void Add(IShape2 item)
        {
            shapes.Add(item);
        }
        public void Clear()
        {
            shapes.Clear();
        }
        public bool Contains(IShape2 item)
        {
            return this.shapes.Contains(item);
        }
        public void CopyTo(IShape2[] array, int arrayIndex)
        {
            this.shapes.CopyTo(array, arrayIndex);
        }
        /// <summary>
        /// Changing the list while enumerating it makes the enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<IShape2> GetEnumerator()
        {
            return shapes.GetEnumerator();
        }
        public int IndexOf(IShape2 item)
        {
            return this.shapes.IndexOf(item);
        }
        /// <summary>
        /// An index equal to Count appends the item at the end.
        /// </summary>
        public void Insert(int index, IShape2 item)
        {
            this.shapes.Insert(index, item);
        }
        /// <summary>
        /// Only the first equal entry is removed; the result is false when none is found.
        /// </summary>
        public bool Remove(IShape2 item)
        {
            return this.shapes.Remove(item);
        }
        public void RemoveAt(int index)
        {
            this.shapes.RemoveAt(index);
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return shapes.GetEnumerator();
        }
    }
}
