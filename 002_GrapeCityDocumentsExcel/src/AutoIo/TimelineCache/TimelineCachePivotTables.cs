using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.AutoIo.TimelineCache
{
    /// <summary>
    /// The pivot tables a timeline cache serves (x15:pivotTables): one entry a pivot table, in
    /// order (b; the readers name it PivotTableRefList, the JSON writer PivotTable, the part writer
    /// Items).
    /// </summary>
    internal class PivotTableList
    {
        public IReadOnlyList<PivotTableRef> b;

        public IReadOnlyList<PivotTableRef> Items
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public IReadOnlyList<PivotTableRef> PivotTable
        {
            get { return this.b; }
            set { this.b = value; }
        }

        public IReadOnlyList<PivotTableRef> PivotTableRefList
        {
            get { return this.b; }
            set { this.b = value; }
        }
    }

    /// <summary>
    /// A pivot table a timeline cache serves (x15:pivotTable): the sheet it stands on (c, tabId, an
    /// integer as the JSON form keeps it) and its name (d).
    /// </summary>
    internal class PivotTableRef
    {
        public ColorValue2 c;
        public string d;

        public ColorValue2 TabId
        {
            get { return this.c; }
            set { this.c = value; }
        }

        public string Name
        {
            get { return this.d; }
            set { this.d = value; }
        }
    }
}
