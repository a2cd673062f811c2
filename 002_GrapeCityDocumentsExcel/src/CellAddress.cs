using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Where a pivot header cell comes from: one node of the path of row or column items that
    /// leads to it. A node stands for an item of a field (lrw the field, lrv the item's index in
    /// it) or for a data field (lrx, in the values area's position); cf is the parent node (the
    /// item of the outer field), lru the node's position (depth) on the axis, and Records the indexes
    /// of the items the header lists (the field settings' item list).
    /// Two nodes are equal when they stand for the same field item (or data field) at the same
    /// depth under equal parents.
    /// The pivot layout engine names the same node PivotCellNode (global alias in
    /// PivotNodeAlias.cs): mdz/Field the field, mdy/ItemIndex the item, mea/DataField the data field,
    /// Parent the parent, Level the depth, Children the child nodes, AggregatedValue the aggregated value of the node.
    /// </summary>
    internal sealed partial class CellAddress
    {
        /// <summary>The pivot field of the item, or null for a data field node.</summary>
        public PivotField lrw;

        /// <summary>The item's index in its field (-1 when none).</summary>
        public int lrv = -1;

        /// <summary>The data field of a values node, or null.</summary>
        public CellKey lrx;

        /// <summary>The parent node (the outer field's item), or null at the axis root.</summary>
        public CellAddress cf;

        /// <summary>The node's position on its axis (0 for the outermost field).</summary>
        public int lru;

        /// <summary>The indexes of the items listed under this node, or null.</summary>
        public List<int> Records;

        /// <summary>The child nodes (the items of the next field under this one).</summary>
        public List<CellAddress> Children = new List<CellAddress>();

        /// <summary>The node's aggregated value (a sort-by-value key), or null.</summary>
        public object AggregatedValue;

        public CellAddress()
        {
        }

        public PivotField mdz
        {
            get { return this.lrw; }
            set { this.lrw = value; }
        }

        public PivotField Field
        {
            get { return this.lrw; }
            set { this.lrw = value; }
        }

        public int mdy
        {
            get { return this.lrv; }
            set { this.lrv = value; }
        }

        public int ItemIndex
        {
            get { return this.lrv; }
            set { this.lrv = value; }
        }

        public CellKey mea
        {
            get { return this.lrx; }
            set { this.lrx = value; }
        }

        public CellKey DataField
        {
            get { return this.lrx; }
            set { this.lrx = value; }
        }

        public CellAddress Parent
        {
            get { return this.cf; }
            set { this.cf = value; }
        }

        public int Level
        {
            get { return this.lru; }
            set { this.lru = value; }
        }

        public CellAddress(PivotField field, int item, CellAddress parent)
        {
            this.lrw = field;
            this.lrv = item;
            this.cf = parent;
            this.lru = parent == null ? 0 : parent.lru + 1;
        }

        public CellAddress(CellKey dataField, CellAddress parent)
        {
            this.lrx = dataField;
            this.cf = parent;
            this.lru = parent == null ? 0 : parent.lru + 1;
        }

        /// <summary>The outermost node of the path.</summary>
        public CellAddress Root
        {
            get
            {
                CellAddress node = this;
                while (node.cf != null)
                {
                    node = node.cf;
                }
                return node;
            }
        }

        public bool Equals(CellAddress other)
        {
            CellAddress a = this;
            CellAddress b = other;
            while (a != null && b != null)
            {
                if (ReferenceEquals(a, b))
                {
                    return true;
                }
                if (!ReferenceEquals(a.lrw, b.lrw) || a.lrv != b.lrv || !ReferenceEquals(a.lrx, b.lrx) || a.lru != b.lru)
                {
                    return false;
                }
                a = a.cf;
                b = b.cf;
            }
            return a == null && b == null;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as CellAddress);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            for (CellAddress node = this; node != null; node = node.cf)
            {
                hash = hash * 31 + (node.lrw == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(node.lrw));
                hash = hash * 31 + node.lrv;
                hash = hash * 31 + (node.lrx == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(node.lrx));
                hash = hash * 31 + node.lru;
            }
            return hash;
        }
    }
}
