/*
 * Named group of cell references.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class GroupItem
    {
        public List<CellRef> Cells = new List<CellRef>();
        public string Name;

        public GroupItem Clone()
        {
            // Each CellRef is cloned, so the new group owns separate cell objects.
            GroupItem clone = new GroupItem();
            clone.Name = Name;
            foreach (CellRef item in Cells)
            {
                clone.Cells.Add(item.Clone());
            }
            return clone;
        }
    }
}
