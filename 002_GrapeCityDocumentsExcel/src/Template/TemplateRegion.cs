/*
 * Lays out one expanded instance of a template node (a ReportNode) on a sheet and maps template
 * cell references onto the cells that instance fills. Each region records its position and span,
 * its data binding and, in linkMap, the LayoutGroups that anchor it to child regions, grouped by
 * child template node. AddLink builds that map. Children, Links and CollectRegions walk it, and
 * Render expands every group in it. Shift and Recalculate then move or re-evaluate the whole
 * subtree. Formula rewriting runs from Expand to ResolveReferences, then through the layout's
 * bindings to GetRanges, which returns the expanded ranges each matching region covers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A node in the expanded layout tree: each region hangs below one or two anchor regions
    /// through ParentLink and owns its child groups through linkMap.
    /// </summary>
    internal class TemplateRegion : LayoutItem2
    {
        /// <summary>
        /// Keyed by the child template node (link.Template); each list holds the groups that name
        /// this region as an anchor. AddLink fills it. Children, Links, Render and CollectRegions
        /// all read it, and LinksByElement exposes this same dictionary.
        /// </summary>
        private Dictionary<ReportNode, IList<LayoutGroup>> linkMap;
        public ExpandState Bounds;
        public int Ordinal; // Template的索引顺序
        public bool IsExpanded;
        public bool IsSummary;
        private EvalNode binding;
        private List<Shape2> drawings;
        private CellPlacement nestedLayout;
        /// <summary>
        /// Read only by GetRanges for locked sheet scopes; each value packs a row offset in its low
        /// 16 bits and a column offset in the high bits.
        /// </summary>
        public RangeMap<uint> keyedRanges;
        /// <summary>
        /// Taken from the node's mapper in the constructor; when it is non-null, GetRanges maps
        /// binding regions through it instead of deriving them from Row, Column and the spans.
        /// </summary>
        public PageMapper rangeMapper;

        /// <summary>
        /// Upper and Lower read their anchors from this group, so both are null while it is unset.
        /// </summary>
        private LayoutGroup parentLink;

        private SizeTable columnSizes;

        private SizeTable rowSizes;

        public CellRange5 origin;

        public List<Shape2> Drawings
        {
            get => drawings;
            set => drawings = value;
        }
        public EvalNode Binding
        {
            get => binding;
            // A new non-null binding hands this region the binding's current Row counter as
            // Ordinal and advances the counter, so regions bound in turn to one EvalNode get
            // consecutive ordinals; with Row at 4, this region gets 4 and the next one 5.
            // Reassigning the same binding does not advance it, and setting null keeps the old
            // Ordinal.
            set
            {
                if (binding != value)
                {
                    binding = value;
                    if (binding != null)
                    {
                        Ordinal = binding.Row;
                        binding.Row++;
                    }
                }
            }
        }
        /// <summary>
        /// Created lazily on first read. When Element.Relation is None the getter returns the field
        /// unchanged, and that stays null because the field is assigned nowhere else.
        /// </summary>
        public CellPlacement NestedLayout => nestedLayout != null || Element.Relation == NodeRelation.None ? nestedLayout : nestedLayout = new CellPlacement(this);
        public LayoutGroup ParentLink
        {
            get => parentLink;
            set => parentLink = value;
        }
        public SizeTable ColumnSizes
        {
            get => columnSizes;
            set => columnSizes = value;
        }
        public SizeTable RowSizes
        {
            get => rowSizes;
            set => rowSizes = value;
        }

        /// <summary>
        /// Null both when there is no binding and when the binding carries no value; IsStandalone
        /// relies on this.
        /// </summary>
        public CellValue2 Value => Binding?.Value;

        /// <summary>
        /// Row and Column are aliases for the offsets. ResolveReferences and GetRanges use them as
        /// the base that relative references are measured from.
        /// </summary>
        public int Row => RowOffset;
        public int Column => ColumnOffset;

        int rowOffset;
        public int RowOffset
        {
            get => rowOffset;
            set
            {
                if (rowOffset != value)
                    rowOffset = value;
            }
        }
        int columnOffset;
        public int ColumnOffset
        {
            get => columnOffset;
            set
            {
                if (columnOffset != value)
                    columnOffset = value;
            }
        }
        int rowSpan;
        public int RowSpan
        {
            get => rowSpan;
            set
            {
                if (rowSpan != value)
                    rowSpan = value;
            }
        }
        int columnSpan;
        public int ColumnSpan
        {
            get => columnSpan;
            set
            {
                if (columnSpan != value)
                    columnSpan = value;
            }
        }

        /// <summary>
        /// Origin and Location return the same field, which Shift moves in step with the offsets.
        /// </summary>
        public CellRange5 Origin => origin;
        public CellRange5 Location => origin;

        ReportNode element;
        public ReportNode Element
        {
            get => element;
            private set => element = value;
        }

        object content;
        public object Content
        {
            // Resolution order: an explicitly set Content wins, then the binding's ResultValue,
            // then the template node's own value; Recalculate stores its result through the
            // setter, so it takes precedence afterwards.
            get
            {
                if (content != null) return content;

                if (Binding != null) return Binding.ResultValue;

                // For a node with the default role the stored value is returned directly unless it
                // is a string with a span; such a string falls through to the raw value below.
                if (Element.Role == default(FieldRole))
                {
                    if (!(Element.Value is string) || !Element.HasSpan)
                        return Element.Value;
                }

                object val = null;
                if (Element.RawValue != null)
                {
                    val = Element.RawValue;
                }
                // Without Options the raw value is returned as it is. With Options and a Key or
                // Title, the formatted value is placed between them, and a null Key or Title adds
                // nothing to the string. Key "Total: " and Title " items" around a value that
                // formats to "5" give "Total: 5 items".
                if (Element.Options != null)
                {
                    if (Element.Key != null || Element.Title != null)
                    {
                        val = ValueFormatter.Format(val, Element.Validation);
                        val = Element.Key + (val != null ? val.ToString() : null) + Element.Title;
                    }
                }
                return val;
            }
            set => content = value;
        }

        SheetContext context;
        public SheetContext Context
        {
            get => context;
            set => context = value;
        }

        /// <summary>
        /// Null when the context, processor or workbook is missing, or when the workbook object is
        /// not a Workbook.
        /// </summary>
        public WorkbookView WorkbookViewInfo => (Context?.Processor.Workbook?.Workbook as Workbook)?.BookView;

        public bool IsStandalone => Value == null;
        public TemplateRegion(ReportNode node)
        {
            // Spans default to 1 and are then overwritten with the node's spans, so every region
            // starts with the footprint of its template node.
            linkMap = new Dictionary<ReportNode, IList<LayoutGroup>>();
            rowSpan = 1;
            columnSpan = 1;

            Element = node;
            RowSpan = node.RowSpan;
            ColumnSpan = node.ColumnSpan;
            // Each region keeps its own clone of the template node's mapper; without a mapper on
            // the node, rangeMapper stays null and GetRanges uses its non-mapped paths.
            if (node.Mapper != null)
                rangeMapper = node.Mapper.Clone();

            // In Container fill mode both size tables start with one zero entry per content line:
            // ColumnSizes is keyed by the content rows and RowSizes by the content columns. A
            // content block starting at row 3 with 2 rows gives ColumnSizes keys 3 and 4.
            if (Element.FillMode == FillMode2.Container)
            {
                ColumnSizes = new SizeTable(null, true);
                RowSizes = new SizeTable(null, false);
                for (int i = 0; i < Element.ContentBounds.RowCount; i++)
                {
                    ColumnSizes.Add(i + Element.ContentBounds.Row, 0);
                }
                for (int i = 0; i < Element.ContentBounds.ColumnCount; i++)
                {
                    RowSizes.Add(i + Element.ContentBounds.Column, 0);
                }
            }
        }

        /// <summary>
        /// Upper is the group's horizontal anchor and Lower its vertical one; a region under a
        /// single-anchor group has only one of them set.
        /// </summary>
        public TemplateRegion Upper => ParentLink?.HorizontalAnchor;
        public TemplateRegion Lower => ParentLink?.VerticalAnchor;
        public void Render(ExpansionQueue queue)
        {
            // First expands every group this region already owns, then builds the cross groups
            // that tie pairs of descendant regions together.
            foreach (var links in LinksByElement.Values)
            {
                foreach (LayoutGroup link in links)
                {
                    link.Expand(queue);
                }
            }
            // Binding must be set before Render is called. Edges, when present, are keyed first by
            // an upper region's binding and then by a lower region's binding, giving the group
            // nodes that join the two.
            if (Binding.Edges != null)
            {
                foreach (var lookup in Element.Lookup)
                {
                    foreach (var pair in lookup)
                    {
                        // Each lookup pair names an upper template node and the lower nodes
                        // related to it. Both are turned into paths from this region's template
                        // and then into the expanded regions found along those paths.
                        List<ReportNode> path = GetPath(pair.Key);
                        List<TemplateRegion> upperRegions = FindRegions(path);
                        foreach (var entry in pair.Value)
                        {
                            List<ReportNode> lowerPath = GetPath(entry.Key);
                            List<TemplateRegion> lowerRegions = FindRegions(lowerPath);
                            //Region模板可能会对应多个数据源
                            foreach (TemplateRegion upper in upperRegions)
                            {
                                // Only upper and lower region pairs whose bindings both appear in
                                // the edge table produce groups, and each group node found there
                                // yields one new group.
                                if (Binding.Edges.TryGetValue(upper.Binding, out var edges))
                                {
                                    foreach (TemplateRegion lower in lowerRegions)
                                    {
                                        if (edges.TryGetValue(lower.Binding, out var groups))
                                        {
                                            foreach (GroupNode group in groups)
                                            {
                                                // The new group is anchored on both regions at once.
                                                // Shift uses this: such a child is moved only
                                                // through its upper anchor.
                                                LayoutGroup item = new LayoutGroup(group.Definition) { Link = group, HorizontalAnchor = upper, VerticalAnchor = lower };
                                                item.Expand(queue);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the chain of template nodes from Element's direct descendant down to target,
        /// inclusive, by following Leading first and then Trailing. The result is empty when target is
        /// Element itself.
        /// </summary>
        List<ReportNode> GetPath(ReportNode target)
        {
            List<ReportNode> list = new List<ReportNode>();
            ReportNode node = target;
            while (node != Element)
            {
                // Inserting at the front keeps the list ordered from the node just below Element
                // down to target while the walk climbs upwards.
                list.Insert(0, node);
                // Leading is preferred; Trailing is followed only when a node has no Leading.
                if (node.Leading != null)
                {
                    node = node.Leading;
                }
                else if (node.Trailing != null)
                {
                    node = node.Trailing;
                }
            }

            return list;
        }

        List<TemplateRegion> FindRegions(List<ReportNode> path)
        {
            List<TemplateRegion> list = new List<TemplateRegion>();
            // The walk always starts at this region with depth 0. An empty path, which GetPath
            // returns for Element itself, makes the first indexer lookup in CollectRegions throw.
            CollectRegions(this, path, 0, list);
            return list;
        }

        /// <summary>
        /// Recursive depth-first walk. depth is the index into path, and only regions reached at the
        /// last path node are added to result. Every node on the path must have an entry in
        /// LinksByElement, or the indexer throws.
        /// </summary>
        void CollectRegions(TemplateRegion region, List<ReportNode> path, int depth, List<TemplateRegion> result)
        {
            // At the last path node the children of the matching groups are the result. For path
            // [A, B], depth 0 follows A's groups to their children, and depth 1 collects the
            // children of those regions' B groups.
            if (depth == path.Count - 1)
            {
                foreach (LayoutGroup link in region.LinksByElement[path[depth]])
                {
                    foreach (var child in link.Children)
                    {
                        result.Add(child);
                    }
                }
            }
            else
            {
                foreach (LayoutGroup link in region.LinksByElement[path[depth]])
                {
                    foreach (var child in link.Children)
                    {
                        // Each child of a group is the region one template level further down, so
                        // the recursion descends one path node per call.
                        CollectRegions(child, path, depth + 1, result);
                    }
                }
            }
        }

        public void AddLink(LayoutGroup link)
        {
            // A group may only be registered on a region that is one of its anchors.
            if (link.HorizontalAnchor != this && link.VerticalAnchor != this)
                throw new System.InvalidOperationException();
            IList<LayoutGroup> list = null;
            // The list for a template node is created on first use. Adding the same group twice
            // stores it twice, and Children then yields its children twice.
            if (!linkMap.TryGetValue(link.Template, out list))
            {
                list = new List<LayoutGroup>();
                linkMap.Add(link.Template, list);
            }
            list.Add(link);
        }

        public void RemoveLink(LayoutGroup link)
        {
            if (link.HorizontalAnchor != this && link.VerticalAnchor != this)
                throw new System.InvalidOperationException();

            IList<LayoutGroup> list = null;
            // An unknown template or group is ignored. An emptied list stays in the map, so its
            // key is still enumerated but yields no groups.
            if (linkMap.TryGetValue(link.Template, out list))
            {
                list.Remove(link);
            }
        }

        /// <summary>
        /// Moves this region and, recursively, its children by rowOffset rows and columnOffset columns. A child
        /// anchored on two regions appears under both of them, so it is moved only through its
        /// upper anchor; this keeps it from being shifted twice.
        /// </summary>
        public void Shift(int rowOffset, int columnOffset)
        {
            origin.Row += rowOffset;
            origin.Column += columnOffset;

            // The offsets move together with origin, so Row and Column stay aligned with Origin
            // after a shift.
            this.RowOffset += rowOffset;
            this.ColumnOffset += columnOffset;

            foreach (var child in this.Children)
            {
                // A child with only one anchor is always moved through this region.
                if (child.Upper == null || child.Lower == null)
                    child.Shift(rowOffset, columnOffset);
                else if (child.Upper == this)
                    child.Shift(rowOffset, columnOffset);
            }
        }

        public void Recalculate(CalcContext page, IList<CalcContext> pages)
        {
            // Worksheet-level nodes are never evaluated here, but their children still are.
            if (Element.NodeType != ScopeLevel.Worksheet)
            {
                if (Element.IsVisible && Element.Options != null)
                {
                    // The formula is evaluated against the current page and the full page list. An
                    // empty or null result leaves Content untouched, and only the first result is
                    // used.
                    var results = Element.Options.Evaluate(new FormulaContext(Element, page, pages));
                    if (results != null)
                    {
                        if (results.Count > 0)
                        {
                            object value = results[0].Value;
                            // This is the same Key and Title wrapping that the Content getter
                            // applies to raw values.
                            if (Element.Key != null || Element.Title != null)
                            {
                                value = ValueFormatter.Format(value, Element.Validation);
                                value = Element.Key + (value != null ? value.ToString() : null) + Element.Title;
                            }

                            // Storing the value makes it the explicit Content, which the getter
                            // returns ahead of the binding and the template.
                            Content = value;
                        }
                    }
                }
            }
            if (Children != null)
            {
                // The recursion covers the whole subtree. A child reached through two of this
                // region's groups is recalculated once for each.
                foreach (TemplateRegion child in Children)
                {
                    child.Recalculate(page, pages);
                }
            }
        }

        public override string ToString()
        {
            string s = "Template:" + Element.ToString();
            if (Value != null)
            {
                if (Value.Value != null)
                    s += ",Value:" + Value.Value?.ToString();
            }
            // Position is included only once a sheet context is attached.
            if (Context != null)
            {
                s += ",Row:" + RowOffset.ToString() + ",Column:" + ColumnOffset.ToString();
            }
            return s;
        }

        /// <summary>
        /// Names are stored in lowercase because Expand lowercases the function name before
        /// comparing. For these functions each resolved reference becomes a separate argument
        /// rather than one union.
        /// </summary>
        static string[] aggregateFunctions = new string[] {"sum", "count", "average", "max", "min", "product", "stddev", "stddevp",
            "var", "varp"};

        /// <summary>
        /// Rewrites a formula token so that its cell references point at the expanded ranges, and
        /// yields the replacement tokens. Non-reference tokens have their Arguments list replaced
        /// in place, so the caller's token tree is mutated. asUnion asks for the resolved references
        /// to be merged into one union token. wrapInArguments wraps that union in an argument list.
        /// expandAbsolute also expands references that are not fully relative. firstCellOnly and
        /// forceRange are passed through to ResolveReferences.
        /// </summary>
        public IEnumerable<FormulaToken> Expand(FormulaToken formulaToken, TemplateRegion scopeRegion, bool asUnion, bool wrapInArguments, bool firstCellOnly, bool expandAbsolute, bool forceRange)
        {
            // A direct cell reference is replaced by its expanded references; every other token
            // goes through the argument branch below.
            CellReferenceToken referenceToken = formulaToken as CellReferenceToken;
            if (referenceToken != null)
            {
                // Without expandAbsolute, absolute or mixed references are left as they are.
                if (!expandAbsolute && !referenceToken.Reference.IsFullyRelative)
                {
                    yield return referenceToken;
                    yield break;
                }

                if (asUnion)
                {
                    // firstCellOnly and forceRange decide how many references come back. Zero
                    // references keep the original token, and exactly one becomes a single fresh
                    // reference token.
                    List<CellReference> references = ResolveReferences(scopeRegion, referenceToken.Reference, firstCellOnly, forceRange, false);
                    if (references.Count == 0)
                    {
                        yield return referenceToken;
                        yield break;
                    }
                    if (references.Count == 1)
                    {
                        yield return new CellReferenceToken(references.First(), 0, 0);
                        yield break;
                    }

                    // With several references, the tokens are folded left into nested union
                    // operators: r1, r2, r3 becomes Union(Union(r1, r2), r3).
                    FormulaToken combined = new CellReferenceToken(references.First(), 0, 0);
                    for (int i = 1; i < references.Count; i++)
                    {
                        GrapeCity.Documents.Excel.FunctionToken union = new GrapeCity.Documents.Excel.FunctionToken(GrapeCity.Documents.Excel.OperatorCode.Union, 0);
                        union.Arguments.Add(combined);
                        union.Arguments.Add(new CellReferenceToken(references.ElementAt(i), 0, 0));
                        combined = union;
                    }

                    // The wrapped form yields an argument list holding the union as its single
                    // argument.
                    if (wrapInArguments)
                    {
                        ArgumentListNode list = new ArgumentListNode(0, 0);
                        list.Arguments.Add(combined);
                        yield return list;
                        yield break;
                    }

                    yield return combined;
                    yield break;
                }

                // Without union, each expanded reference is yielded separately; under an aggregate
                // function they become sibling arguments.
                foreach (CellReference reference in ResolveReferences(scopeRegion, referenceToken.Reference, firstCellOnly, forceRange, false))
                {
                    yield return new CellReferenceToken(reference, 0, 0);
                }
                yield break;
            }

            // Inside a function, arguments are unioned by default. For aggregate functions asUnion is
            // cleared, so each resolved reference becomes a separate argument; SUM(A1) can become
            // SUM(A1,A2,A3). When the parent is already an argument list, wrapInArguments is cleared so the
            // union is not wrapped twice.
            if (formulaToken != null && formulaToken.Arguments != null && formulaToken.Arguments.Count > 0)
            {
                // Because Expand is an iterator, the argument list is rewritten only when the
                // caller enumerates the result. The recursion's own flags replace those passed in
                // for every nested argument.
                List<FormulaToken> arguments = new List<FormulaToken>();
                asUnion = true;
                wrapInArguments = true;
                GrapeCity.Documents.Excel.FunctionToken function = formulaToken as GrapeCity.Documents.Excel.FunctionToken;
                if (function != null && !string.IsNullOrEmpty(function.FunctionName) && aggregateFunctions.Contains(function.FunctionName.ToLower()))
                {
                    asUnion = false;
                }
                if (formulaToken is ArgumentListNode)
                {
                    wrapInArguments = false;
                }
                foreach (FormulaToken argument in formulaToken.Arguments)
                {
                    foreach (FormulaToken token in Expand(argument, scopeRegion, asUnion, wrapInArguments, firstCellOnly, expandAbsolute, forceRange))
                    {
                        arguments.Add(token);
                    }
                }
                // The new arguments are collected first and swapped in afterwards, so the list is
                // not changed while it is being enumerated.
                formulaToken.Arguments.Clear();
                formulaToken.Arguments.AddRange(arguments);
            }

            // Every non-reference token, whether rewritten or not, is yielded exactly once as
            // itself.
            yield return formulaToken;
        }

        /// <summary>
        /// Maps a template reference cellReference to the references it covers after expansion. Row and column
        /// offsets are made relative to this region's Row and Column wherever the reference is
        /// relative. With firstCellOnly set, only the first expanded cell is returned. Invalid references are
        /// returned unchanged.
        /// </summary>
        public List<CellReference> ResolveReferences(TemplateRegion scopeRegion, CellReference cellReference, bool firstCellOnly, bool forceRange = false, bool useOwnSheet = false)
        {
            // Holds ranges from non-repeated expansions that IsRepeatTarget accepts; with
            // forceRange they are shrunk to one cell in the final loop.
            var singleRanges = new HashSet<CellRange5>();
            var result = new List<CellReference>();
            if (cellReference.IsInvalid)
            {
                result.Add(cellReference);
                return result;
            }

            // With firstCellOnly, the references resolved before are taken from the relations when they are there.
            if (firstCellOnly && Element.Context.Relations.TryGetValue(cellReference, out var cached))
            {
                return cached;
            }

            // ToCellRange turns the template reference into an absolute template range, which the
            // layout uses to find the bindings it touches.
            List<ReportBinding> bindings = Element.Layout.FindByRange(cellReference.SheetName, ToCellRange(cellReference), cellReference.IsRange, forceRange, useOwnSheet);
            
            // Output offsets for relative parts are measured from this region's expanded position,
            // not from the template position.
            int row = Row;
            int column = Column;

            RegionCollection regions = new RegionCollection();
            // Only the first binding is consulted, so at least one binding must be found for this
            // branch. The first range of the first matching region supplies the cell.
            if (firstCellOnly)
            {
                int firstRow = -1;
                int firstColumn = -1;
                List<TemplateRegion> cells = WorkbookTemplateProcessor.GetCellsForGroups(this, new List<ReportNode> { bindings[0].Node });
                if (cells.Count > 0)
                {
                    var ranges = cells[0].GetRanges(bindings[0], null, out _);
                    if (ranges != null)
                    {
                        foreach (var range in ranges.GetAll())
                        {
                            firstRow = range.Row;
                            firstColumn = range.Column;
                            break;
                        }
                    }
                }
                // When no region or range was found, the template reference comes back unchanged.
                if (firstRow == -1 || firstColumn == -1)
                {
                    result.Add(cellReference);
                }
                else
                {
                    CellReference reference = default(CellReference);
                    reference.SheetName = cellReference.SheetName;
                    reference.Flags = cellReference.Flags;

                    // A first cell at row 10 resolved from a region at Row 7 gives a relative
                    // StartRow of 3; an absolute reference keeps 10.
                    if (reference.IsRowRelative) reference.StartRow = firstRow - row;
                    else reference.StartRow = firstRow;

                    if (reference.IsColumnRelative) reference.StartColumn = firstColumn - column;
                    else reference.StartColumn = firstColumn;

                    result.Add(reference);
                    // The result is cached in Relations only when several regions matched. A later
                    // firstCellOnly call for the same reference then returns that same list.
                    if (cells.Count > 1)
                        Element.Context.Relations[cellReference] = result;
                }
            }
            else
            {
                // Each binding's node is resolved to its expanded regions, and all their ranges
                // are gathered into one collection; bindings without Regions add nothing.
                foreach (ReportBinding binding in bindings)
                {
                    List<TemplateRegion> cells = WorkbookTemplateProcessor.GetCellsForGroups(this, new List<ReportNode> { binding.Node });
                    if (binding.Regions != null)
                    {
                        foreach (var cell in cells)
                        {
                            RegionCollection cellRanges = cell.GetRanges(binding, scopeRegion, out var isRepeated);
                            // With forceRange set, ranges from non-repeated expansion that IsRepeatTarget
                            // accepts are remembered. They are later reduced to one cell.
                            if (forceRange && !isRepeated && cellRanges != null)
                            {
                                var repeatRanges = cellRanges.GetAll().Where(range => IsRepeatTarget(cell, range));
                                repeatRanges.ToList().ForEach(range => singleRanges.Add(range));
                            }
                            regions.AddAll(cellRanges);
                        }
                    }
                }

                // A reference lacking the Row or Column flag covers whole columns or rows, so it
                // becomes one reference spanning the bounds of every gathered range. Without the
                // Row flag only the columns are filled, otherwise only the rows.
                if (((cellReference.Flags & CellReferenceFlags.Row) != CellReferenceFlags.Row) || ((cellReference.Flags & CellReferenceFlags.Column) != CellReferenceFlags.Column))
                {
                    CellReference reference = default(CellReference);
                    reference.Flags = cellReference.Flags;
                    reference.SheetName = cellReference.SheetName;
                    var bounds = regions.Bounds;
                    if ((cellReference.Flags & CellReferenceFlags.Row) != CellReferenceFlags.Row)
                    {
                        if (reference.IsColumnRelative)
                            reference.StartColumn = bounds.StartColumn - column;
                        else
                            reference.StartColumn = bounds.StartColumn;

                        // The minus one turns the bounds' exclusive end into the inclusive end a
                        // reference stores: bounds over columns 2 to 5 exclusive give columns 2 to
                        // 4, or 1 to 3 relative to Column 1.
                        if (reference.IsLastColumnRelative)
                            reference.EndColumn = bounds.EndColumn - 1 - column;
                        else
                            reference.EndColumn = bounds.EndColumn - 1;
                    }
                    else
                    {
                        if (reference.IsRowRelative)
                            reference.StartRow = bounds.StartRow - row;
                        else
                            reference.StartRow = bounds.StartRow;

                        if (reference.IsLastRowRelative)
                            reference.EndRow = bounds.EndRow - 1 - row;
                        else
                            reference.EndRow = bounds.EndRow - 1;
                    }
                    result.Add(reference);
                }
                else
                    foreach (CellRange5 range in regions.GetAll())
                    {
                        // Each gathered range becomes its own reference, so one template reference
                        // can expand into many.
                        CellRange5 item = range;
                        if (forceRange && singleRanges.Contains(item))
                        {
                            //Repeat模板只影响一行或一列，其他未扩展的单元格不增加
                            item.RowCount = 1;
                            item.ColumnCount = 1;
                        }

                        CellReference reference = default(CellReference);
                        reference.SheetName = cellReference.SheetName;
                        CellReference source = cellReference;
                        reference.Flags = source.Flags;

                        // The Range flag is cleared and then set again only for ranges larger than
                        // one cell, so a single-cell result is written as a plain cell reference
                        // even when the template used a range.
                        if ((reference.Flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
                        {
                            reference.Flags -= CellReferenceFlags.Range;
                        }

                        // Start positions are made relative exactly where the source flags were
                        // relative, because the flags are copied from the source.
                        if (reference.IsRowRelative) reference.StartRow = item.Row - row;
                        else reference.StartRow = item.Row;
                        if (reference.IsColumnRelative) reference.StartColumn = item.Column - column;
                        else reference.StartColumn = item.Column;
                        if (item.RowCount > 1 || item.ColumnCount > 1)
                        {
                            reference.Flags |= CellReferenceFlags.Range;
                            // The end-relative flags are set from the source explicitly because
                            // they are needed only once the result is a range.
                            if (source.IsLastRowRelative)
                            {
                                reference.Flags |= CellReferenceFlags.LastRowIsRelative;
                                reference.EndRow = item.EndRow - 1 - row;
                            }
                            else
                                reference.EndRow = item.EndRow - 1;

                            if (source.IsLastColumnRelative)
                            {
                                reference.Flags |= CellReferenceFlags.LastColumnIsRelative;
                                reference.EndColumn = item.EndColumn - 1 - column;
                            }
                            else
                                reference.EndColumn = item.EndColumn - 1;
                        }
                        result.Add(reference);
                    }
            }
            return result;
        }

        /// <summary>
        /// 判断 Section或者Region模板是否需要扩展
        /// </summary>
        public static bool IsRepeatTarget(TemplateRegion templateRegion, CellRange5 targetRange)
        {
            // Sheet scopes are never treated as repeat targets.
            if (templateRegion.Element is SheetScope) return false;

            if (templateRegion.Element.Border == GroupMode.Repeat)
            {
                // For a vertical Repeat, the node must span all its content rows, and the target
                // must be taller than that span by a whole multiple. With RowSpan 2 and content 2
                // rows, a 6-row target passes, while 5 or 2 rows do not; the horizontal case
                // applies the same test to columns.
                if (templateRegion.Element.Direction == ExpansionDirection.V && templateRegion.Element.RowSpan == templateRegion.Element.ContentBounds.RowCount && targetRange.RowCount > templateRegion.Element.RowSpan && targetRange.RowCount % templateRegion.Element.RowSpan == 0)
                {
                    return true;
                }
                else if (templateRegion.Element.Direction == ExpansionDirection.H && templateRegion.Element.ColumnSpan == templateRegion.Element.ContentBounds.ColumnCount && targetRange.ColumnCount > templateRegion.Element.ColumnSpan && targetRange.ColumnCount % templateRegion.Element.ColumnSpan == 0)
                {
                    return true;
                }
            }
            else
            {
                // Outside Repeat, a region with a nested layout is excluded, and otherwise any
                // target larger than one cell counts.
                if (templateRegion.nestedLayout != null)
                    return false;

                if (targetRange.RowCount > 1 || targetRange.ColumnCount > 1)
                {
                    return true;
                }                
            }
            return false;
        }

        public List<TemplateRegion> GetRegions(CellReference reference, bool firstOnly, bool exact)
        {
            List<TemplateRegion> list = new List<TemplateRegion>();
            // The exact flag is passed in the same position that ResolveReferences uses for
            // useOwnSheet; every region found for each matched binding node is returned.
            List<ReportBinding> bindings = Element.Layout.FindByRange(reference.SheetName, ToCellRange(reference), reference.IsRange, false, exact);
            foreach (ReportBinding item in bindings)
            {
                list.AddRange(WorkbookTemplateProcessor.GetCellsForGroup(this, item.Node));
            }
            return list;
        }

        public CellRange5 ToCellRange(CellReference cellReference)
        {
            // A reference without a row part covers every row, and one without a column part
            // covers every column, from 0 up to the calculator's limits.
            int startRow = 0;
            int rowCount = CalcOperand.MaxRows;
            int startColumn = 0;
            int columnCount = CalcOperand.MaxColumns;
            if (cellReference.HasRow)
            {
                startRow = cellReference.StartRow;
                // Relative parts are offset from the template node's RowIndex and ColumnIndex.
                // This converts a template-relative reference into a template sheet position, the
                // reverse of the Row and Column subtraction in ResolveReferences.
                if (cellReference.IsRowRelative)
                {
                    startRow += Element.RowIndex;
                }

                if (cellReference.IsRange)
                {
                    int endRow = cellReference.EndRow;
                    if (cellReference.IsLastRowRelative)
                    {
                        endRow += Element.RowIndex;
                    }

                    // Ends are inclusive: a relative start of 2 and end of 4 on a node at row 5
                    // give rows 7 to 9, a count of 3.
                    rowCount = endRow - startRow + 1;
                }
                else
                {
                    rowCount = 1;
                }
            }

            if (cellReference.HasColumn)
            {
                startColumn = cellReference.StartColumn;
                if (cellReference.IsColumnRelative)
                {
                    startColumn += Element.ColumnIndex;
                }

                if (cellReference.IsRange)
                {
                    int endColumn = cellReference.EndColumn;
                    if (cellReference.IsLastColumnRelative)
                    {
                        endColumn += Element.ColumnIndex;
                    }

                    columnCount = endColumn - startColumn + 1;
                }
                else
                {
                    columnCount = 1;
                }
            }

            return new CellRange5(startRow, startColumn, rowCount, columnCount);
        }

        public RegionCollection CollectRanges(RegionCollection nameRegions, bool asRange, TemplateRegion scopeRegion)
        {
            RegionCollection regions = new RegionCollection();
            // Bindings are looked up by name regions rather than by cell range, and the ranges of
            // every matching region are pooled into one collection.
            List<ReportBinding> list = Element.Layout.FindByName(null, nameRegions, asRange);
            foreach (ReportBinding item in list)
            {
                List<TemplateRegion> cells = WorkbookTemplateProcessor.GetCellsForGroups(this, new List<ReportNode> { item.Node });
                foreach (TemplateRegion cell in cells)
                {
                    regions.AddAll(cell.GetRanges(item, scopeRegion, out _));
                }
            }

            return regions;
        }

        /// <summary>
        /// Returns the ranges this region occupies for binding. isRepeated reports whether those ranges
        /// were merged into one repeated block. A null result means a locked sheet scope whose
        /// keyed ranges do not intersect the binding.
        /// </summary>
        public RegionCollection GetRanges(ReportBinding binding, TemplateRegion scopeRegion, out bool isRepeated)
        {
            isRepeated = false;

            // A locked sheet scope with keyed ranges returns only the parts of the binding's
            // regions that carry a key, each moved by its packed offset; without keyed ranges it
            // returns the whole binding area.
            if (Element is SheetScope scope && scope.IsLocked3)
            {
                if (keyedRanges != null)
                {
                    var map = keyedRanges.Clone();
                    map.IntersectWith(binding.Regions);
                    if (map.IsEmpty) return null;

                    var regions = new RegionCollection();
                    foreach (var pair in map.GroupByValue())
                    {
                        // A key of 0x00030002 gives a row offset of 2 and a column offset of 3;
                        // every range group sharing that key moves together.
                        uint row = pair.Key & 0xffff;
                        uint column = pair.Key >> 16;
                        pair.Value.Offset((int)row, (int)column);
                        regions.AddAll(pair.Value);
                    }
                    return regions;
                }
                else
                    return binding.Regions.Clone();
            }

            // Without a mapper, regions come from this region's own position. A sheet scope takes
            // the binding's regions whole.
            if (rangeMapper == null)
            {
                if (Element is SheetScope)
                    return binding.Regions.Clone();

                var regions = new RegionCollection();
                // The nested-layout path runs unless the scope region shares this layout's source,
                // so references inside the same nested layout resolve to a single instance.
                if (NestedLayout != null && (scopeRegion == null || scopeRegion.NestedLayout == null || scopeRegion.NestedLayout.Source != NestedLayout.Source))
                {
                    // A Child node repeats with its anchor, so the repeat count and direction are
                    // read from the upper anchor, or from the lower one when there is no upper
                    // anchor.
                    TemplateRegion owner = this;
                    if (Element.Relation == NodeRelation.Child)
                        owner = Upper ?? Lower;
                    CellRange5 item = new CellRange5(Row, Column, 1, 1);
                    if (binding.Target == ReferenceKind.Rect)
                        item = new CellRange5(Row, Column, RowSpan, ColumnSpan);
                    // End of the owner's nested layout is used as the number of repeated blocks.
                    int repeatCount = owner.NestedLayout.End;
                    if (owner.Element.Direction == ExpansionDirection.V)
                    {
                        // When the item spans all of the owner's content rows, the copies are
                        // contiguous and merge into one block: 2 content rows repeated 3 times
                        // give a single 6-row range with isRepeated set.
                        int rowCount = owner.Element.ContentBounds.RowCount;
                        if (item.RowCount == rowCount && repeatCount > 1)
                        {
                            isRepeated = true;
                            item.RowCount *= repeatCount;
                            regions.Add(item);
                        }
                        else
                        {
                            // Otherwise repeatCount separate copies are produced, each stepped by
                            // i times the owner's content row count.
                            for (int i = 0; i < repeatCount; i++)
                            {
                                CellRange5 copy = item;
                                copy.Offset(0, i * rowCount);
                                regions.Add(copy);
                            }
                        }
                    }
                    else
                    {
                        // The horizontal case does the same with content columns.
                        int columnCount = owner.Element.ContentBounds.ColumnCount;
                        if (item.ColumnCount == columnCount && repeatCount > 1)
                        {
                            isRepeated = true;
                            item.ColumnCount *= repeatCount;
                            regions.Add(item);
                        }
                        else
                        {
                            for (int j = 0; j < repeatCount; j++)
                            {
                                CellRange5 copy = item;
                                copy.Offset(j * columnCount, 0);
                                regions.Add(copy);
                            }
                        }
                    }
                }
                else if (binding.Target == ReferenceKind.Point)
                {
                    // A point binding covers only this region's top-left cell, while a rect
                    // binding covers its full spans; any other target yields an empty collection.
                    regions.Add(new CellRange5(Row, Column, 1, 1));
                }
                else if (binding.Target == ReferenceKind.Rect)
                {
                    CellRange5 rect = new CellRange5(Row, Column, RowSpan, ColumnSpan);
                    regions.Add(rect);
                }

                return regions;
            }

            // The binding's template regions are mapped through this region's mapper and then
            // shifted by the gap between this region's expanded position and the mapped position
            // of its template origin.
            RegionCollection mapped = rangeMapper.MapRegions(binding.Regions.Clone());
            int rowStart = rangeMapper.rowMap.Map(Element.RowIndex);
            int columnStart = rangeMapper.columnMap.Map(Element.ColumnIndex);
            // If the template row maps to 10 and this region sits at Row 25, every mapped range
            // moves down by 15 rows.
            mapped.Offset(Row - rowStart, Column - columnStart);
            return mapped;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it are seen by AddLink, Children,
        /// Links and Render.
        /// </summary>
        public IDictionary<ReportNode, IList<LayoutGroup>> LinksByElement => linkMap;

        public IEnumerable<LayoutGroup> Links
        {
            get
            {
                // Groups are yielded in dictionary order, with all groups of one template node
                // together.
                foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item in LinksByElement)
                {
                    foreach (LayoutGroup link in item.Value)
                    {
                        yield return link;
                    }
                }
            }
        }

        public IEnumerable<KeyValuePair<ReportNode, IList<LayoutGroup>>> GetLinksByKind(ExpansionDirection direction)
        {
            foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item in LinksByElement)
            {
                // Keys with at most one neighbour always pass. Keys with both neighbours pass for
                // V only when their Leading is this region's template, and for any other direction
                // only when their Trailing is.
                if (item.Key.Leading != null && item.Key.Trailing != null)
                {
                    if (direction == ExpansionDirection.V)
                    {
                        if (item.Key.Leading != Element)
                            continue;
                    }
                    else if (item.Key.Trailing != Element)
                        continue;
                }

                yield return item;
            }
        }

        public IEnumerable<TemplateRegion> Children
        {
            get
            {
                // A child is yielded once for each of this region's groups that contains it, so
                // Shift and Recalculate visit it once per such group.
                foreach (var items in LinksByElement.Values)
                {
                    foreach (var item in items)
                    {
                        foreach (var child in item.Children)
                        {
                            yield return child;
                        }
                    }
                }
            }
        }
    }
}
