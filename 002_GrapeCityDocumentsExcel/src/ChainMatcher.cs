/*
 * Builds and compares linked chains of ChainNode, each pairing a field index with an item value
 * taken from a CellAddress and its cf parent links. BuildChain turns an address into a chain with
 * the root-most address first. ChainsEqual compares two chains of equal length node by node,
 * optionally ignoring nodes of one field, and Match and FindMatchingItem build on it to relate the
 * sources of settings. FindMatchingIndexes selects the settings whose source, or any cf ancestor,
 * carries a given field and item. CalculateRange maps a calculation kind and axis to a block of
 * cells.
 */
namespace GrapeCity.Documents.Excel
{
    using System.Collections.Generic;

    internal class ChainMatcher
    {
        /// <summary>
        /// Both flags stay false unless some node of first has PrimaryValue equal to field; the
        /// comparisons run once, at the first such node. Example: for first (2,5)-&gt;(4,1) and
        /// field 4, the second node hits, and both ChainsEqual calls decide the result.
        /// </summary>
        public static ChainMatch Match(ChainNode first, ChainNode second, int field, int item)
        {
            ChainNode node = first;
            bool exactMatch = false;
            bool partialMatch = false;
            while (node != null)
            {
                if (node.PrimaryValue != field)
                {
                    node = node.Next;
                }
                else
                {
                    exactMatch = ChainsEqual(first, second, field);
                    partialMatch = ChainsEqual(first, second, field, false);
                    return new ChainMatch(exactMatch, partialMatch);
                }
            }
            return new ChainMatch(exactMatch, partialMatch);
        }

        /// <summary>
        /// Null chains or chains of different Length are never equal. With skipField, a left node
        /// of the given field passes whatever the right node holds, so (3,1)-&gt;(7,2) and
        /// (3,1)-&gt;(7,9) are equal for field 7 but unequal when skipField is false.
        /// </summary>
        internal static bool ChainsEqual(ChainNode first, ChainNode second, int field, bool skipField = true)
        {
            ChainNode left = first;
            ChainNode right = second;
            if (first == null || second == null || left.Length != right.Length)
            {
                return false;
            }
            while (left != null)
            {
                // && binds tighter than ||, so the field skip applies only when skipField is true,
                // and otherwise both nodes must agree on both values.
                if (skipField && left.PrimaryValue == field || left.IsSameAs(right))
                {
                    left = left.Next;
                    right = right.Next;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Indexes are added in ascending order of settings position.
        /// </summary>
        internal static List<int> FindMatchingIndexes(List<PivotFieldSettings> settings, int field, int item)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < settings.Count; ++i)
            {
                if (SourceContains(settings[i].Source, field, item))
                {
                    list.Add(i);
                }
            }
            return list;
        }

        /// <summary>
        /// Checks this address's lrw field index and lrv item, then recurses up the cf links until
        /// a hit or a null parent.
        /// </summary>
        private static bool SourceContains(CellAddress source, int field, int item)
        {
            PivotField pivotField = source.lrw;
            if (pivotField != null && field == pivotField.FieldIndex && item == source.lrv)
            {
                return true;
            }
            return source.cf != null && SourceContains(source.cf, field, item);
        }

        internal static CellRange5 CalculateRange(PivotFieldCalculation calculation, int row, int column, int rowCount, int columnCount, FieldAxis axis)
        {
            // The unsigned cast folds two tests into one: calculation 3 gives 0 and 4 gives 1,
            // both <= 1, while 2 wraps to 4294967295 and fails. Every other calculation returns
            // the default CellRange5.
            if (calculation == 0 || (uint)(calculation - 3) <= 1u)
            {
                return CreateRange(row, column, rowCount, columnCount, axis);
            }
            return default;
        }

        private static CellRange5 CreateRange(int row, int column, int rowCount, int columnCount, FieldAxis axis)
        {
            // A Row axis anchors the block at column 0 of the given row, and a Column axis anchors
            // it at row 0 of the given column; any other axis keeps both coordinates.
            if (axis == FieldAxis.Row)
            {
                return new CellRange5(row, 0, 1, columnCount);
            }
            if (axis == FieldAxis.Column)
            {
                return new CellRange5(0, column, rowCount, 1);
            }
            return new CellRange5(row, column, rowCount, columnCount);
        }

        internal static PivotFieldSettings FindMatchingItem(List<PivotFieldSettings> settings, List<int> indexes, int index, int field, int item)
        {
            // Chains are rebuilt for every candidate. If indexes contains index itself and its
            // chain is non-null, that entry matches itself; the first equal entry wins, and null
            // means no match.
            ChainNode chain = BuildChain(settings[index].Source);
            foreach (int i in indexes)
            {
                ChainNode other = BuildChain(settings[i].Source);
                if (ChainsEqual(chain, other, field))
                {
                    return settings[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The cf parent is resolved first and this node is appended to the parent chain's end, so
        /// the outermost ancestor becomes the head and this address the tail.
        /// </summary>
        internal static ChainNode BuildChain(CellAddress source)
        {
            if (source == null)
            {
                return null;
            }
            ChainNode node;
            if (source.lrw != null)
            {
                int num = source.lrw.FieldIndex;
                int num1 = source.lrv;
                node = new ChainNode(num, num1);
            }
            else if (source.lrx != null)
            {
                int h = source.lrx.h;
                // Addresses reached through lrx always get -1 as the secondary value, so two such
                // nodes match by h alone.
                int num2 = -1;
                node = new ChainNode(h, num2);
            }
            else
            {
                return null;
            }
            if (source.cf != null)
            {
                ChainNode parent = BuildChain(source.cf);
                if (parent != null)
                {
                    parent.Append(node);
                    return parent;
                }
                // When the parent yields no node, because it has neither lrw nor lrx, its own
                // ancestors are dropped and the chain starts here.
                return node;
            }
            return node;
        }

        internal static bool ChainContains(ChainNode chain, int field)
        {
            // Compares PrimaryValue only; SecondaryValue plays no part here.
            for (ChainNode node = chain; node != null; node = node.Next)
            {
                if (node.PrimaryValue == field)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
