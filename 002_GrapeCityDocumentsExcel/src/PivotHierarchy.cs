using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A pivot hierarchy of an OLAP pivot table (pivotHierarchy): its caption (lxv), where it may be
    /// dragged (b off the table, c to columns, d to values, e to filters, f to rows), whether new
    /// items are included in its filter (g), whether several items may be selected (h), outline
    /// form (i), whether it shows in the field list (j), subtotals at the top (k), its member
    /// properties (l), its members (m) and its extension list as markup (n). The defaults are
    /// those of the file format.
    /// </summary>
    internal class PivotHierarchy
    {
        public string lxv;
        public bool b = true;
        public bool c = true;
        public bool d = true;
        public bool e = true;
        public bool f = true;
        public bool g;
        public bool h;
        public bool i;
        public bool j = true;
        public bool k = true;
        public List<PivotMemberProperty> l = new List<PivotMemberProperty>();
        public List<PivotMemberSet> m = new List<PivotMemberSet>();
        public string n;

        public string Caption { get { return lxv; } set { lxv = value; } }

        public bool DragOff { get { return b; } set { b = value; } }

        public bool DragToColumn { get { return c; } set { c = value; } }

        public bool DragToData { get { return d; } set { d = value; } }

        public bool DragToPage { get { return e; } set { e = value; } }

        public bool DragToRow { get { return f; } set { f = value; } }

        public bool IncludeNewItemsInFilter { get { return g; } set { g = value; } }

        public bool MultipleItemSelectionAllowed { get { return h; } set { h = value; } }

        public bool Outline { get { return i; } set { i = value; } }

        public bool ShowInFieldList { get { return j; } set { j = value; } }

        public bool SubtotalTop { get { return k; } set { k = value; } }

        public List<PivotMemberProperty> MemberProperties { get { return l; } set { l = value; } }

        public List<PivotMemberSet> MemberPropertiesData { get { return m; } set { m = value; } }

        public string ExtLstRaw { get { return n; } set { n = value; } }

        /// <summary>A copy with its own lists (the member records are shared).</summary>
        public PivotHierarchy a()
        {
            PivotHierarchy copy = (PivotHierarchy)MemberwiseClone();
            copy.l = new List<PivotMemberProperty>(l);
            copy.m = new List<PivotMemberSet>(m);
            return copy;
        }
    }
}
