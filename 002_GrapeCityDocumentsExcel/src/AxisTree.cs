using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// One axis (rows or columns) of a pivot table's layout as the layout engine builds it: the
    /// table, whether it is the row axis, the fields on it in order (-2 stands for
    /// the data fields, at DataPosition, -1 when they are not on this axis) and the tree of the items
    /// shown (Root: the root, whose children are the first field's items, theirs the next field's,
    /// the leaves holding the records of their item path; null when nothing shows).
    /// <see cref="GetLines"/> lays the tree out as the axis's lines (the rowItems or colItems of the
    /// table: each line's type, the level its items start at, the items from there down, the data
    /// field it totals), <see cref="GetLevelNodes"/> gives the nodes of one level.
    /// </summary>
    internal class AxisTree
    {
        public PivotTableModel Table;

        public bool IsRowAxis;

        public List<int> Fields;

        public int DataPosition = -1;

        public PivotCellNode Root;

        /// <summary>
        /// The nodes of a level: -1 the root, 0 the items of the axis's first field, and so on.
        /// </summary>
        public IEnumerable<PivotCellNode> GetLevelNodes(int level)
        {
            List<PivotCellNode> nodes = new List<PivotCellNode>();
            if (this.Root != null)
            {
                Collect(this.Root, -1, level, nodes);
            }
            return nodes;
        }

        private static void Collect(PivotCellNode node, int depth, int level, List<PivotCellNode> nodes)
        {
            if (depth == level)
            {
                nodes.Add(node);
                return;
            }
            foreach (PivotCellNode child in node.Children)
            {
                Collect(child, depth + 1, level, nodes);
            }
        }

        /// <summary>
        /// The lines of the axis, in order. A field in outline or compact form gives each of its
        /// items a line of its own above the items under it, a field in tabular form shows its item
        /// on the first line under it; a line starts at the level where its items differ from the
        /// line above (index) and lists the items from there down (itemIndexes). After the items
        /// under an item come that item's subtotals (unless an outline field shows them at the top,
        /// on the item's own line): one automatic total, or one line per subtotal function; one per
        /// data field when several data fields stand below the field on this axis. The grand total
        /// comes last (the row axis's when the table shows column grand totals, colGrandTotals held in
        /// showValuesAxis; the column axis's when it shows row grand totals, rowGrandTotals held in
        /// showDrillIndicators); an axis with no items is one data line.
        /// The field's flags by the attributes the package reader sets them from: outline
        /// (UseTabularLayout), compact (IsCompact), subtotalTop (IsIncluded).
        /// </summary>
        public List<PivotFieldSettings> GetLines()
        {
            List<PivotFieldSettings> lines = new List<PivotFieldSettings>();
            if (this.Root == null || this.Root.Children.Count == 0)
            {
                PivotFieldSettings line = new PivotFieldSettings(this.Root);
                line.SortMode = PivotSummaryFunction.Data;
                line.Position = 0;
                lines.Add(line);
                return lines;
            }
            List<int> previous = new List<int>();
            List<int> path = new List<int>();
            this.AddLines(this.Root, 0, path, previous, lines);
            bool grand = this.IsRowAxis ? this.Table.showValuesAxis : this.Table.showDrillIndicators;
            if (grand)
            {
                foreach (int dataIndex in this.DataFieldsBelow(-1))
                {
                    PivotFieldSettings line = new PivotFieldSettings(this.Root);
                    line.SortMode = PivotSummaryFunction.Grand;
                    line.Position = 0;
                    line.AutoSortIndex = dataIndex;
                    line.SubtotalIndexes.Add(0);
                    lines.Add(line);
                }
            }
            return lines;
        }

        private void AddLines(PivotCellNode node, int depth, List<int> path, List<int> previous, List<PivotFieldSettings> lines)
        {
            foreach (PivotCellNode child in node.Children)
            {
                path.Add(child.mdy);
                PivotField field = child.mdz;
                bool leaf = child.Children.Count == 0;
                bool outline = field != null && (field.UseTabularLayout || field.IsCompact);
                if (leaf || outline)
                {
                    lines.Add(this.ItemLine(child, depth, path, previous));
                }
                this.AddLines(child, depth + 1, path, previous, lines);
                if (!leaf && field != null && !(outline && field.IsIncluded))
                {
                    this.AddSubtotals(child, depth, field, lines);
                }
                path.RemoveAt(path.Count - 1);
            }
        }

        private PivotFieldSettings ItemLine(PivotCellNode node, int depth, List<int> path, List<int> previous)
        {
            int start = 0;
            while (start < depth && start < previous.Count && previous[start] == path[start])
            {
                start++;
            }
            PivotFieldSettings line = new PivotFieldSettings(node);
            line.SortMode = PivotSummaryFunction.Index;
            line.Position = start;
            line.AutoSortIndex = this.DataFieldOf(node);
            for (int level = start; level <= depth; level++)
            {
                line.SubtotalIndexes.Add(path[level]);
            }
            previous.Clear();
            previous.AddRange(path);
            return line;
        }

        private void AddSubtotals(PivotCellNode node, int depth, PivotField field, List<PivotFieldSettings> lines)
        {
            SubtotalType subtotals = field.Subtotals;
            if (subtotals == SubtotalType.None)
            {
                return;
            }
            List<PivotSummaryFunction> functions = new List<PivotSummaryFunction>();
            if (subtotals.HasFlag(SubtotalType.Automatic))
            {
                functions.Add(PivotSummaryFunction.Default);
            }
            else
            {
                AddIf(functions, subtotals, SubtotalType.Sum, PivotSummaryFunction.Sum);
                AddIf(functions, subtotals, SubtotalType.Count, PivotSummaryFunction.CountA);
                AddIf(functions, subtotals, SubtotalType.Average, PivotSummaryFunction.Avg);
                AddIf(functions, subtotals, SubtotalType.Max, PivotSummaryFunction.Max);
                AddIf(functions, subtotals, SubtotalType.Min, PivotSummaryFunction.Min);
                AddIf(functions, subtotals, SubtotalType.Product, PivotSummaryFunction.Product);
                AddIf(functions, subtotals, SubtotalType.CountNums, PivotSummaryFunction.Count);
                AddIf(functions, subtotals, SubtotalType.StdDev, PivotSummaryFunction.StdDev);
                AddIf(functions, subtotals, SubtotalType.StdDevP, PivotSummaryFunction.StdDevP);
                AddIf(functions, subtotals, SubtotalType.Var, PivotSummaryFunction.Var);
                AddIf(functions, subtotals, SubtotalType.VarP, PivotSummaryFunction.VarP);
            }
            foreach (PivotSummaryFunction function in functions)
            {
                foreach (int dataIndex in this.DataFieldsBelow(depth))
                {
                    PivotFieldSettings line = new PivotFieldSettings(node);
                    line.SortMode = function;
                    line.Position = depth;
                    line.AutoSortIndex = dataIndex;
                    line.SubtotalIndexes.Add(node.mdy);
                    lines.Add(line);
                }
            }
        }

        private static void AddIf(List<PivotSummaryFunction> functions, SubtotalType subtotals, SubtotalType flag, PivotSummaryFunction function)
        {
            if ((subtotals & flag) == flag)
            {
                functions.Add(function);
            }
        }

        /// <summary>
        /// The data fields a total at this level is repeated for: each of them when there are
        /// several and they stand on this axis below the level, else the one line (-1).
        /// </summary>
        private IEnumerable<int> DataFieldsBelow(int depth)
        {
            int count = this.Table.dataFields.Count;
            if (this.DataPosition > depth && count > 1)
            {
                for (int index = 0; index < count; index++)
                {
                    yield return index;
                }
                yield break;
            }
            yield return -1;
        }

        /// <summary>The data field on the node's path (the data level's item), or -1.</summary>
        private int DataFieldOf(PivotCellNode node)
        {
            for (PivotCellNode current = node; current != null && current != this.Root; current = current.cf)
            {
                if (current.mea != null)
                {
                    return this.Table.dataFields.IndexOf(current.mea);
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// The item path of a node of an axis tree, from the node up to the axis's first field: each
    /// step the field (the table's field index; -2 for the data fields), the item and the
    /// step above (Parent, null at the first field). Show-values-as calculations compare paths to find
    /// the base field's item of a cell.
    /// </summary>
    internal class ItemPath
    {
        public int Field;

        public int Item;

        public ItemPath Parent;

        public ItemPath(int field, int item, ItemPath parent)
        {
            this.Field = field;
            this.Item = item;
            this.Parent = parent;
        }
    }
}
