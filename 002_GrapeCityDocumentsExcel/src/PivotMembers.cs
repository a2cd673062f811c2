using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A member property of a cache hierarchy (an &lt;mp&gt; of its &lt;mps&gt;): its name (a), whether
    /// it shows in the cell (b), in the tip (c) or as the caption (d), the length of the name (e),
    /// the property's position and length in the member's text (f, g; -1 and 0 when absent), the
    /// hierarchy level it belongs to (h) and the cache field that holds it (i; -1 when none). The
    /// readable names are the same values.
    /// </summary>
    internal class PivotMemberProperty
    {
        public string a;
        public bool b;
        public bool c;
        public bool d;
        public int e;
        public int f = -1;
        public int g;
        public int h;
        public int i = -1;

        public string Name { get { return a; } set { a = value; } }

        public bool ShowCell { get { return b; } set { b = value; } }

        public bool ShowTip { get { return c; } set { c = value; } }

        public bool ShowAsCaption { get { return d; } set { d = value; } }

        public int NameLength { get { return e; } set { e = value; } }

        public int PropertyPosition { get { return f; } set { f = value; } }

        public int PropertyLength { get { return g; } set { g = value; } }

        public int Level { get { return h; } set { h = value; } }

        public int Field { get { return i; } set { i = value; } }
    }

    /// <summary>
    /// The members of one level of a cache hierarchy (a &lt;members&gt; element): the level (a) and
    /// the names of its members in order (b; a member without a name is null).
    /// </summary>
    internal class PivotMemberSet
    {
        public int a;
        public List<string> b = new List<string>();

        public int Level { get { return a; } set { a = value; } }

        public List<string> MemberNames { get { return b; } set { b = value; } }
    }
}
