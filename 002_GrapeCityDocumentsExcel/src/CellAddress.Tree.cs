using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The node as the pivot layout engine builds its axis trees of it (PivotCellNode): made for
    /// an axis (the AxisTree) with an empty record list (Records), which the engine fills for the leaves
    /// (the cache records of the leaf's item path); GatherRecords() gathers the records up the tree, LinkParents() links
    /// each node to its parent, NumberLevels(level) numbers the levels, FillEmptyRecords() gives the nodes added after the
    /// gathering their records, and InsertDataLevel() inserts the data fields' level where the data fields stand
    /// on the axis.
    /// </summary>
    internal sealed partial class CellAddress
    {
        private AxisTree axisTree;

        public CellAddress(AxisTree tree)
        {
            this.axisTree = tree;
            this.Records = new List<int>();
        }

        /// <summary>The axis tree the node belongs to (null for a node made outside one).</summary>
        public AxisTree Tree
        {
            get { return this.axisTree; }
        }

        /// <summary>
        /// Gathers the records up the tree: a node with children holds the records of all of them,
        /// in ascending order (deepest nodes first); a leaf keeps its own.
        /// </summary>
        public void GatherRecords()
        {
            if (this.Children.Count == 0)
            {
                if (this.Records == null)
                {
                    this.Records = new List<int>();
                }
                return;
            }
            foreach (CellAddress child in this.Children)
            {
                child.GatherRecords();
            }
            this.Records = UnionOfChildren(this.Children);
        }

        /// <summary>Links every node below this one to its parent (cf).</summary>
        public void LinkParents()
        {
            foreach (CellAddress child in this.Children)
            {
                child.cf = this;
                child.LinkParents();
            }
        }

        /// <summary>Numbers the levels: this node takes <paramref name="level"/>, its children the next.</summary>
        public void NumberLevels(int level)
        {
            this.lru = level;
            foreach (CellAddress child in this.Children)
            {
                child.NumberLevels(level + 1);
            }
        }

        /// <summary>
        /// Gives the nodes that hold no records yet (those added after GatherRecords(): the plain nodes placed
        /// beside calculated items) the records of their children, deepest first.
        /// </summary>
        public void FillEmptyRecords()
        {
            foreach (CellAddress child in this.Children)
            {
                child.FillEmptyRecords();
            }
            if (this.Children.Count > 0 && (this.Records == null || this.Records.Count == 0))
            {
                this.Records = UnionOfChildren(this.Children);
            }
        }

        /// <summary>
        /// Inserts the data fields' level at the axis's data position (the tree's DataPosition): each node on
        /// the level above it gets one child per data field of the table, each holding the node's
        /// records and a copy of the node's former children, so every data field repeats the item
        /// paths below it.
        /// </summary>
        public void InsertDataLevel()
        {
            if (this.axisTree == null || this.axisTree.DataPosition < 0 || this.axisTree.Table == null)
            {
                return;
            }
            if (this.lru + 1 < this.axisTree.DataPosition)
            {
                foreach (CellAddress child in this.Children)
                {
                    child.InsertDataLevel();
                }
                return;
            }
            List<CellKey> dataFields = this.axisTree.Table.dataFields;
            List<CellAddress> former = new List<CellAddress>(this.Children);
            this.Children.Clear();
            for (int index = 0; index < dataFields.Count; index++)
            {
                CellAddress dataNode = new CellAddress(this.axisTree);
                dataNode.lrx = dataFields[index];
                dataNode.lrv = index;
                dataNode.cf = this;
                dataNode.Records = this.Records == null ? new List<int>() : new List<int>(this.Records);
                foreach (CellAddress child in former)
                {
                    dataNode.Children.Add(index == 0 ? child : child.CopyTree());
                }
                this.Children.Add(dataNode);
            }
            this.LinkParents();
            this.NumberLevels(this.lru);
        }

        /// <summary>A copy of the node and the nodes below it, for another parent.</summary>
        private CellAddress CopyTree()
        {
            CellAddress copy = new CellAddress(this.axisTree);
            copy.lrw = this.lrw;
            copy.lrv = this.lrv;
            copy.lrx = this.lrx;
            copy.lru = this.lru;
            copy.AggregatedValue = this.AggregatedValue;
            copy.Records = this.Records == null ? null : new List<int>(this.Records);
            foreach (CellAddress child in this.Children)
            {
                CellAddress childCopy = child.CopyTree();
                childCopy.cf = copy;
                copy.Children.Add(childCopy);
            }
            return copy;
        }

        private static List<int> UnionOfChildren(List<CellAddress> children)
        {
            SortedSet<int> records = new SortedSet<int>();
            foreach (CellAddress child in children)
            {
                if (child.Records != null)
                {
                    records.UnionWith(child.Records);
                }
            }
            return new List<int>(records);
        }
    }
}
