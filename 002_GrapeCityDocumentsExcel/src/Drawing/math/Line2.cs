/*
 * Keeps an ordered list of Shape2 items that is created on first access. Head gives get and set
 * access to the first item, and Clone builds a new list and clones each item through Shape2.Clone.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Drawing.math
{
    internal class Line2
    {
        private List<Shape2> items;

        /// <summary>
        /// Reading Head goes through Items, so it allocates the empty list if none exists yet. An
        /// empty list yields null rather than throwing.
        /// </summary>
        public Shape2 Head
        {
            get
            {
                if (Items.Count != 0)
                    return Items[0];
                else
                    return null;
            }
            // Setting null removes the first item and shifts the rest down. Setting a value
            // replaces the first item, or adds it when the list is empty. For example, with Items
            // [a, b], Head = null leaves [b] and Head then returns b. With Items empty, Head =
            // null does nothing.
            set
            {
                List<Shape2> l = this.Items;
                if (l.Count == 0)
                {
                    if (value != null)
                        l.Add(value);
                }
                else
                {
                    if (value == null)
                        l.RemoveAt(0);
                    else
                        l[0] = value;
                }
            }
        }

        public List<Shape2> Items { get => items ?? (items = new List<Shape2>()); set => items = value; }

        public Line2 Clone()
        {
            Line2 clone = (Line2)MemberwiseClone();
            if (items != null)
            {
                // The new list is sized to the old count and filled in the same order, and null
                // entries stay null, so positions match the original.
                clone.items = new List<Shape2>(items.Count);
                foreach (var item in items)
                    clone.items.Add(item?.Clone());
            }
            else
            {
                clone.items = null;
            }
            return clone;
        }
    }
}
