/*
 * Rule group with a priority, count, name, scope and enabled flag, plus cell references arranged
 * in rows and a bounds list.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class RuleGroup
    {
        public int Priority;
        public int Count;
        public List<List<CellRef>> CellRows = new List<List<CellRef>>();
        public string Name;
        public CellScope Scope;
        public List<CellRef> Bounds = new List<CellRef>();
        public bool IsEnabled;

        public RuleGroup Clone()
        {
            // MemberwiseClone copies the other fields. Both cell lists are then rebuilt with every
            // CellRef cloned, keeping the row structure, so the clone shares no CellRef with the
            // source.
            RuleGroup clone = (RuleGroup)MemberwiseClone();
            clone.CellRows = new List<List<CellRef>>();
            foreach (List<CellRef> item in CellRows)
            {
                List<CellRef> list = new List<CellRef>();
                clone.CellRows.Add(list);
                foreach (CellRef item2 in item)
                {
                    list.Add(item2.Clone());
                }
            }
            clone.Bounds = new List<CellRef>();
            foreach (CellRef item3 in Bounds)
            {
                clone.Bounds.Add(item3.Clone());
            }
            return clone;
        }
    }
}
