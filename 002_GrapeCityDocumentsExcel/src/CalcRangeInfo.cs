/*
 * Holds range settings plus position and item lists. ColumnOffset starts at -1, which
 * CalcOperandSet.Items treats as no range, so that operand's own entries are used.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class CalcRangeInfo
    {
        public int RowOffset = -1;
        public int ColumnOffset = -1;
        public bool IsBounded;
        public bool IsCached = true;
        public bool IsExpandable = true;
        public CalcAnchor Mode;
        public double MinimumValue;
        public double MaximumValue;
        public DateTime StartDate;
        public DateTime EndDate;
        public double Scale = 1;
        public List<int> Positions = new List<int>();
        public List<CellValue2> Items = new List<CellValue2>();

        public CalcRangeInfo Clone()
        {
            // Both lists are rebuilt so the clone owns them, with each item cloned; the scalar
            // fields come from MemberwiseClone.
            CalcRangeInfo clone = (CalcRangeInfo)MemberwiseClone();
            clone.Positions = new List<int>(Positions);
            clone.Items = new List<CellValue2>();
            foreach (CellValue2 item in Items)
            {
                clone.Items.Add(item.Clone());
            }
            return clone;
        }
    }
}
