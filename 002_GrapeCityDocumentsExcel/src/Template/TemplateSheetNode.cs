/*
 * Represents one worksheet in the template node tree. It buffers shapes, comments and threaded
 * comments, then copies them onto a worksheet once each through ApplyShapes and ApplyDefinedNames.
 * FindCells and FindCellsInRange answer range queries with CellMatch lists. They build, on first
 * use, an interval index over this node and all its descendants. A query naming another sheet is
 * passed to the TemplateSheetNode with that name found in base.cn.ct. FindCellsInRange also caches
 * its results per range text and expand flag.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Template
{
    internal class TemplateSheetNode : TemplateNode
    {
        /// <summary>
        /// Sheet is read for its Name whenever FindCells or FindCellsInRange receive a non-empty
        /// sheet name.
        /// </summary>
        public IWorksheet2 Sheet;
        public bool IsLinked;
        public bool IsDrawn;
        public AnchorCollection<int> RowKeys;
        public AnchorCollection<int> ColumnKeys;
        public bool IsSorted;
        private System.Collections.Generic.List<DrawingShape> shapes;
        private System.Collections.Generic.List<Comment2> comments;
        private System.Collections.Generic.List<ThreadedComment> threadedComments;
        /// <summary>
        /// ApplyShapes sets this flag; clearing it lets the same buffered shapes be copied again.
        /// </summary>
        public bool ShapesAttached;
        private bool namesApplied;
        /// <summary>
        /// rangeSet and indexedNodes are built together by CollectNodes: the int stored with each
        /// range is that node's position in indexedNodes. They are never rebuilt, so nodes added to
        /// the tree later are not found.
        /// </summary>
        private IntervalSet<int> rangeSet;
        private System.Collections.Generic.List<TemplateNode> indexedNodes;
        /// <summary>
        /// When IsActive is false, both Apply methods return without doing anything.
        /// </summary>
        bool isActive = true;
        public bool IsActive
        {
            get { return this.isActive; }
            set { this.isActive = value; }
        }
        public void AddShape(DrawingShape shape)
        {
            if (this.shapes == null)
            {
                this.shapes = new System.Collections.Generic.List<DrawingShape>();
            }

            this.shapes.Add(shape);
        }

        public void ApplyShapes(IWorksheet2 worksheet)
        {
            // With nothing buffered, the method returns before setting ShapesAttached, so it stays
            // false.
            if (!this.IsActive || this.ShapesAttached || this.shapes == null)
            {
                return;
            }

            // The casts to Worksheet throw InvalidCastException for any other IWorksheet2
            // implementation.
            var shapeCollection = ((Worksheet)worksheet).Shapes;
            foreach (var item in this.shapes)
            {
                var copy = item.CopyTo((Worksheet)worksheet);
                shapeCollection.ba(copy);
            }

            // The flag is set only after every shape has been added, so an exception inside the
            // loop leaves it false.
            this.ShapesAttached = true;
        }

        public void AddDefinedName(Comment2 comment)
        {
            if (this.comments == null)
            {
                this.comments = new System.Collections.Generic.List<Comment2>();
            }

            // The list stores the result of comment.Clone(), not the argument itself.
            this.comments.Add(comment.Clone());
        }

        public void AddListObject(ThreadedComment threadedComment)
        {
            if (this.threadedComments == null)
            {
                this.threadedComments = new System.Collections.Generic.List<ThreadedComment>();
            }

            this.threadedComments.Add(threadedComment.b());
        }

        public void ApplyDefinedNames(IWorksheet2 worksheet)
        {
            // namesApplied is set even when both lists are null, unlike ShapesAttached in
            // ApplyShapes.
            if (!this.IsActive || this.namesApplied)
            {
                return;
            }

            var ws = (Worksheet)worksheet;
            if (this.comments != null)
            {
                foreach (var item in this.comments)
                {
                    var text = item.StringValue;
                    // Index is taken from ws.Formulas2.bl.a for the item's StringValue before the
                    // item is added, so the item enters the collection with that index already
                    // set.
                    item.Index = ws.Formulas2.bl.a(text);
                    ws.Formulas2.bl.Add(item);
                }
            }

            if (this.threadedComments != null)
            {
                foreach (var item in this.threadedComments)
                {
                    ((IThreadedCommentCollection)ws.Validations).Add(item);
                }
            }

            this.namesApplied = true;
        }

        private System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<CellMatch>> cache;
        public System.Collections.Generic.List<CellMatch> FindCells(string sheetName, CellRange3 ranges, bool expand, bool forceExpand = false)
        {
            // A null or empty name means this sheet. Any other name is routed to the sibling sheet
            // node with that name, and sheetName is passed along so that node's own check matches.
            // If no such node exists, the result is an empty list.
            if (!string.IsNullOrEmpty(sheetName) && sheetName != this.Sheet.Name)
            {
                foreach (var item in base.cn.ct)
                {
                    var sheet = item as TemplateSheetNode;
                    if (sheet != null && sheet.Sheet.Name == sheetName)
                    {
                        return sheet.FindCells(sheetName, ranges, expand, forceExpand);
                    }
                }

                return new System.Collections.Generic.List<CellMatch>();
            }

            if (this.rangeSet == null || this.indexedNodes == null)
            {
                this.rangeSet = new IntervalSet<int>();
                this.indexedNodes = new System.Collections.Generic.List<TemplateNode>();
                var hl = new System.Collections.Generic.HashSet<TemplateNode>();
                this.CollectNodes(this, this.rangeSet, this.indexedNodes, hl);
            }

            if (this.cache == null)
            {
                this.cache = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<CellMatch>>();
            }

            var sl = new System.Collections.Generic.List<CellMatch>();
            // ag narrows the set returned by au() to the requested ranges. Each remaining entry's
            // Key indexes indexedNodes, and its Value becomes the match's c.
            var hm = this.rangeSet.au();
            hm.ag(ranges);
            foreach (var item in hm.ay())
            {
                var itm = new CellMatch();
                itm.a = this.indexedNodes[item.Key];
                itm.c = item.Value;
                // When c passes r against the node's own 1x1 cell at z, aa, b becomes 2 if expand
                // or forceExpand is true, otherwise 1. Example: expand false and forceExpand true
                // gives 2. Otherwise b keeps its default.
                if (itm.c.r(new CellRange(itm.a.z, itm.a.aa, 1, 1)))
                {
                    itm.b = (GeometryKind)(expand || forceExpand ? 2 : 1);
                }

                sl.Add(itm);
            }

            return sl;
        }

        public System.Collections.Generic.List<CellMatch> FindCellsInRange(string sheetName, CellRange range, bool expand, bool forceExpand = false, bool useOwnSheet = false)
        {
            if (!string.IsNullOrEmpty(sheetName) && sheetName != this.Sheet.Name)
            {
                // With useOwnSheet, a foreign name reruns the query on this sheet instead of
                // searching siblings.
                if (useOwnSheet)
                {
                    return this.FindCellsInRange(this.Sheet.Name, range, expand, forceExpand);
                }

                foreach (var item in base.cn.ct)
                {
                    var sheet = item as TemplateSheetNode;
                    if (sheet != null && sheet.Sheet.Name == sheetName)
                    {
                        return sheet.FindCellsInRange(sheetName, range, expand, forceExpand);
                    }
                }

                return new System.Collections.Generic.List<CellMatch>();
            }

            if (this.rangeSet == null || this.indexedNodes == null)
            {
                this.rangeSet = new IntervalSet<int>();
                this.indexedNodes = new System.Collections.Generic.List<TemplateNode>();
                var hl = new System.Collections.Generic.HashSet<TemplateNode>();
                this.CollectNodes(this, this.rangeSet, this.indexedNodes, hl);
            }

            if (this.cache == null)
            {
                this.cache = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<CellMatch>>();
            }

            // Callers asking for the same range text and kind get the same list instance, so
            // changing a returned list changes the cache.
            var key = range.ToString() + "|" + (expand || forceExpand);
            System.Collections.Generic.List<CellMatch> value;
            if (this.cache.TryGetValue(key, out value))
            {
                return value;
            }

            // Excel worksheets have 1048576 rows and 16384 columns, so an i or j equal to these
            // values spans a whole column or row.
            var isWholeRow = (range.i == 1048576 || range.j == 16384);   // 整列或者整行要求精确的命中
            var tr = this.rangeSet.au();
            tr.ah(range);
            var sl = new System.Collections.Generic.List<CellMatch>();
            if (isWholeRow)
            {
                // In this pass, sheet nodes are skipped, and only matches whose c passes r against
                // the node's own cell are kept, tagged Point regardless of expand.
                foreach (var itm in EnumerateMatches(tr))
                {
                    if (itm.a is TemplateSheetNode)
                    {
                        continue;
                    }

                    if (itm.c.r(new CellRange(itm.a.z, itm.a.aa, 1, 1)))
                    {
                        itm.b = GeometryKind.Point;
                        sl.Add(itm);
                    }
                }
            }

            // Runs when the range is not whole, or when the whole-row pass found nothing, and tags
            // matches the same way FindCells does.
            if (sl.Count == 0)
            {
                // EnumerateMatches is a lazy iterator, so this second pass creates fresh CellMatch
                // objects rather than reusing those from the first pass.
                foreach (var item in EnumerateMatches(tr))
                {
                    if (item.c.r(new CellRange(item.a.z, item.a.aa, 1, 1)))
                    {
                        item.b = (GeometryKind)(expand || forceExpand ? 2 : 1);
                    }

                    sl.Add(item);
                }
            }

            // Empty results are cached too; Add cannot collide because TryGetValue just missed
            // this key.
            this.cache.Add(key, sl);
            return sl;
        }

        private System.Collections.Generic.IEnumerable<CellMatch> EnumerateMatches(IntervalSet<int> index)
        {
            foreach (var item in index.ay())
            {
                var sheetSite = new CellMatch();
                sheetSite.a = this.indexedNodes[item.Key];
                sheetSite.c = item.Value;
                yield return sheetSite;
            }
        }

        /// <summary>
        /// Does a pre-order depth-first walk: a sheet node with children A and B gets index 0, A
        /// gets 1, A's descendants follow, then B. The visited set stops a node reached twice from
        /// being indexed again.
        /// </summary>
        private void CollectNodes(TemplateNode node, IntervalSet<int> index, System.Collections.Generic.List<TemplateNode> nodes, System.Collections.Generic.HashSet<TemplateNode> visited)
        {
            if (visited.Contains(node))
            {
                return;
            }

            visited.Add(node);
            CellRange3 rt = new CellRange3();
            // A sheet node adds no rectangle of its own, only the ranges from af, if any.
            if (!(node is TemplateSheetNode))
            {
                rt.o(new CellRange(node.z, node.aa, node.ab, node.ac));
            }

            if (node.af != null)
            {
                rt.n(node.af.aa());
            }

            // ad runs before nodes.Add, so nodes.Count is exactly the index this node receives.
            index.ad(rt, nodes.Count);
            nodes.Add(node);
            foreach (var item in node.ct)
            {
                this.CollectNodes(item, index, nodes, visited);
            }
        }
    }
}
