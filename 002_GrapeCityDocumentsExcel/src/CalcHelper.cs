using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The outcome of comparing a line's item path with its base item's path (show values as a
    /// difference from a base item): whether the two can be compared (c: they name the same items
    /// on every field but the base field) and whether the line is the base item itself (d).
    /// </summary>
    internal class CalcResult
    {
        public bool c;

        public bool d;

        public CalcResult(bool comparable, bool isBaseItem)
        {
            this.c = comparable;
            this.d = comparable && isBaseItem;
        }
    }

    /// <summary>
    /// The item paths the pivot layout engine compares when it shows values relative to a base
    /// field (differences from a base item, running totals, ranks, previous and next items), and
    /// the cells that share a cached result.
    /// </summary>
    internal static partial class CalcHelper
    {
        /// <summary>
        /// The item path of an axis node, from the node up to the axis's first field (null for the
        /// root or no node): each step the node's field (-2 for a data field) and item.
        /// </summary>
        public static ItemPath h(PivotCellNode node)
        {
            List<PivotCellNode> nodes = new List<PivotCellNode>();
            for (PivotCellNode current = node; current != null && (current.mdz != null || current.mea != null); current = current.cf)
            {
                nodes.Add(current);
            }
            ItemPath path = null;
            for (int index = nodes.Count - 1; index >= 0; index--)
            {
                PivotCellNode step = nodes[index];
                path = new ItemPath(step.mdz != null ? step.mdz.FieldIndex : -2, step.mdy, path);
            }
            return path;
        }

        /// <summary>Whether the path has a step on the field.</summary>
        public static bool i(ItemPath path, int field)
        {
            for (ItemPath current = path; current != null; current = current.Parent)
            {
                if (current.Field == field)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the other path stands in the same place as this one but for the base field: both
        /// hold the base field, and every other step names the same field and item; with
        /// <paramref name="sameLevel"/> both paths are also as long (the lines are on one level).
        /// </summary>
        public static bool b(ItemPath path, ItemPath other, int baseField, bool sameLevel)
        {
            if (path == null || other == null || !i(path, baseField) || !i(other, baseField))
            {
                return false;
            }
            List<ItemPath> left = Steps(path);
            List<ItemPath> right = Steps(other);
            if (sameLevel && left.Count != right.Count)
            {
                return false;
            }
            int count = System.Math.Min(left.Count, right.Count);
            for (int index = 0; index < count; index++)
            {
                if (left[index].Field != right[index].Field)
                {
                    return false;
                }
                if (left[index].Field != baseField && left[index].Item != right[index].Item)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares a line's path with its base item's path: comparable when they stand in the same
        /// place but for the base field; the line is the base item when its item on the base field
        /// is the base item's.
        /// </summary>
        public static CalcResult a(ItemPath path, ItemPath basePath, int baseField, int baseItem)
        {
            if (!b(path, basePath, baseField, false))
            {
                return new CalcResult(false, false);
            }
            return new CalcResult(true, ItemOn(path, baseField) == ItemOn(basePath, baseField));
        }

        /// <summary>
        /// The lines whose path names the base item on the base field; when no line does (the item
        /// shows nowhere on the axis), the lines that hold the base field at all.
        /// </summary>
        public static List<int> c(List<PivotFieldSettings> items, int baseField, int baseItem)
        {
            List<int> matches = new List<int>();
            List<int> onField = new List<int>();
            for (int index = 0; index < items.Count; index++)
            {
                ItemPath path = h(items[index].Source);
                if (!i(path, baseField))
                {
                    continue;
                }
                onField.Add(index);
                if (ItemOn(path, baseField) == baseItem)
                {
                    matches.Add(index);
                }
            }
            return matches.Count > 0 ? matches : onField;
        }

        /// <summary>
        /// Among the candidate lines, the one that stands in the same place as the line at
        /// <paramref name="index"/> but for the base field; null when none does.
        /// </summary>
        public static PivotFieldSettings g(List<PivotFieldSettings> items, List<int> candidates, int index, int baseField, int baseItem)
        {
            ItemPath path = h(items[index].Source);
            foreach (int candidate in candidates)
            {
                ItemPath other = h(items[candidate].Source);
                if (ItemOn(other, baseField) == baseItem && b(path, other, baseField, true))
                {
                    return items[candidate];
                }
            }
            return null;
        }

        /// <summary>
        /// The cells that share the result cached for a cell. A base item depends only on the cell's
        /// line on the base field's axis, so when the whole table's size is given it holds for that
        /// row (Row) or column (Column) across the other axis; any other result is kept for the cell
        /// alone.
        /// </summary>
        public static CellRange5 e(PivotFieldCalculation calculation, int row, int column, int rowCount, int columnCount, AxisDirection direction)
        {
            if (rowCount > 1 && columnCount > 1)
            {
                if (direction == AxisDirection.Row)
                {
                    return new CellRange5(row, 0, 1, columnCount);
                }
                return new CellRange5(0, column, rowCount, 1);
            }
            return new CellRange5(row, column, 1, 1);
        }

        private static List<ItemPath> Steps(ItemPath path)
        {
            List<ItemPath> steps = new List<ItemPath>();
            for (ItemPath current = path; current != null; current = current.Parent)
            {
                steps.Insert(0, current);
            }
            return steps;
        }

        private static int ItemOn(ItemPath path, int field)
        {
            for (ItemPath current = path; current != null; current = current.Parent)
            {
                if (current.Field == field)
                {
                    return current.Item;
                }
            }
            return -1;
        }
    }
}
