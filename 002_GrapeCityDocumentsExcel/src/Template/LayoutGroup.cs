/*
 * Expands report template regions and works out where their cells go. A LayoutGroup holds the
 * regions made for one report node and positions them by offsets from its horizontal and vertical
 * anchor regions. Expand starts at a worksheet group and works down through each region's linked
 * groups, giving every group one child region per data value. GetSortedValues picks those values,
 * sorts them and, for page-detail nodes, cuts them down to one page. CellPlacement places each
 * repetition of a region, and its non-parent regions borrow a neighbour's state. RangeSlice maps
 * cell references onto the expanded regions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Template
{
	internal class LayoutGroup
	{
		/// <summary>
		/// Holds the position of a value inside a sort key's explicit value list. CompareValues
		/// uses it to order listed values by list position, ahead of any value that is not listed.
		/// </summary>
		private class ParamIndex
		{
			public int Index;

			public ParamIndex(int index)
			{
				Index = index;
			}
		}

		private TemplateRegion horizontalAnchor;

		private TemplateRegion verticalAnchor;

		private List<TemplateRegion> children;

		/// <summary>
		/// Progress marker that Expand and ExpandChildren use to stop re-entry and to hold back
		/// groups whose anchor's parent group has not reached Expanded yet.
		/// </summary>
		public ExpandState ExpandState;

		public CellRange5 Bounds;

		private int offsetX;

		private int offsetY;

		private AxisLayout margin;

		private AxisLayout padding;

		private GroupNode link;

		/// <summary>
		/// Union of the children's Origin ranges, kept without the offsets. It is computed on the
		/// first read of GroupBounds and then reused.
		/// </summary>
		private CellRange5? groupBounds;

		private ReportNode template;

		public int OffsetX
		{
			get
			{
				return offsetX;
			}
			set
			{
				offsetX = value;
			}
		}

		public int OffsetY
		{
			get
			{
				return offsetY;
			}
			set
			{
				offsetY = value;
			}
		}

		public AxisLayout Margin
		{
			get
			{
				return margin;
			}
			set
			{
				margin = value;
			}
		}

		public AxisLayout Padding
		{
			get
			{
				return padding;
			}
			set
			{
				padding = value;
			}
		}

		public GroupNode Link
		{
			get
			{
				return link;
			}
			set
			{
				link = value;
			}
		}

		/// <summary>
		/// Row position. It uses the horizontal anchor's Row and falls back to the vertical
		/// anchor's Row, then adds OffsetX. For example, anchor Row 5 with OffsetX 2 gives 7, and
		/// with no anchor the result is OffsetX alone.
		/// </summary>
		public int AbsoluteX
		{
			get
			{
				if (HorizontalAnchor != null)
				{
					return HorizontalAnchor.Row + OffsetX;
				}
				if (VerticalAnchor != null)
				{
					return VerticalAnchor.Row + OffsetX;
				}
				return OffsetX;
			}
		}

		/// <summary>
		/// Column position. It mirrors AbsoluteX but prefers the vertical anchor's Column, then
		/// falls back to the horizontal anchor.
		/// </summary>
		public int AbsoluteY
		{
			get
			{
				if (VerticalAnchor != null)
				{
					return VerticalAnchor.Column + OffsetY;
				}
				if (HorizontalAnchor != null)
				{
					return HorizontalAnchor.Column + OffsetY;
				}
				return OffsetY;
			}
		}

		public CellRange5 GroupBounds
		{
			get
			{
				if (!groupBounds.HasValue)
				{
					ComputeGroupBounds();
				}
				CellRange5 value = groupBounds.Value;
				// The offsets are added on every read, so Shift needs no cache update. For
				// example, cached Row 3, Column 1 with OffsetX 2, OffsetY 4 gives Row 5, Column 5.
				return new CellRange5(OffsetX + value.Row, OffsetY + value.Column, value.RowCount, value.ColumnCount);
			}
		}

		public TemplateRegion HorizontalAnchor
		{
			get
			{
				return horizontalAnchor;
			}
			set
			{
				if (horizontalAnchor == value)
				{
					return;
				}
				// The field is cleared before RemoveLink runs, so during that call this group no
				// longer reports the old anchor. The new anchor is then registered through
				// AddLink.
				if (horizontalAnchor != null)
				{
					TemplateRegion previous = horizontalAnchor;
					horizontalAnchor = null;
					previous.RemoveLink(this);
				}
				horizontalAnchor = value;
				if (horizontalAnchor != null)
				{
					horizontalAnchor.AddLink(this);
				}
			}
		}

		public TemplateRegion VerticalAnchor
		{
			get
			{
				return verticalAnchor;
			}
			set
			{
				if (verticalAnchor == value)
				{
					return;
				}
				// Same unlink-then-link order as HorizontalAnchor.
				if (verticalAnchor != null)
				{
					TemplateRegion previous = verticalAnchor;
					verticalAnchor = null;
					previous.RemoveLink(this);
				}
				verticalAnchor = value;
				if (verticalAnchor != null)
				{
					verticalAnchor.AddLink(this);
				}
			}
		}

		public ReportNode Template
		{
			get
			{
				return template;
			}
			private set
			{
				template = value;
			}
		}

		/// <summary>
		/// For parent-relation nodes, each child stands for several values, so their
		/// NestedLayout.End counts are added up (children with End 3 and 2 give 5). Otherwise each
		/// child counts as one.
		/// </summary>
		public int SpanLength
		{
			get
			{
				if (Template.Relation == NodeRelation.Parent)
				{
					int total = 0;
					foreach (TemplateRegion item in Children)
					{
						total += item.NestedLayout.End;
					}
					return total;
				}
				return Children.Count;
			}
		}

		public IList<TemplateRegion> Children => children;

		/// <summary>
		/// Moves the bounds and both offsets by the same deltas and passes the shift down to every
		/// child region.
		/// </summary>
		public void Shift(int rowDelta, int columnDelta)
		{
			Bounds.Row += rowDelta;
			Bounds.Column += columnDelta;
			OffsetX += rowDelta;
			OffsetY += columnDelta;
			foreach (TemplateRegion item in Children)
			{
				item.Shift(rowDelta, columnDelta);
			}
		}

		private void ComputeGroupBounds()
		{
			// Needs at least one child, because the union starts from the first child's Origin and
			// grows it with ExpandTo.
			CellRange5 value = children[0].Origin;
			for (int i = 1; i < children.Count; i++)
			{
				value.ExpandTo(children[i].Origin);
			}
			groupBounds = value;
		}

		public void AddChild(TemplateRegion region)
		{
			children.Add(region);
			// The back-pointer lets Expand read this group's ExpandState from an anchor region
			// through ParentLink.
			region.ParentLink = this;
		}

		public LayoutGroup(ReportNode node)
		{
			children = new List<TemplateRegion>();
			Template = node;
			// Worksheet and workbook groups keep zero offsets. Other groups store the node's
			// position relative to its Leading or Trailing node. When both exist, the row comes
			// from Leading and the column from Trailing; a node at (10,4) with Leading row 7 and
			// Trailing column 1 gets offsets (3,3).
			if (node.NodeType != ScopeLevel.Worksheet && node.NodeType != ScopeLevel.Workbook)
			{
				if (node.Leading != null && node.Trailing != null)
				{
					OffsetX = node.RowIndex - node.Leading.RowIndex;
					OffsetY = node.ColumnIndex - node.Trailing.ColumnIndex;
				}
				else if (node.Leading != null)
				{
					OffsetX = node.RowIndex - node.Leading.RowIndex;
					OffsetY = node.ColumnIndex - node.Leading.ColumnIndex;
				}
				else if (node.Trailing != null)
				{
					OffsetX = node.RowIndex - node.Trailing.RowIndex;
					OffsetY = node.ColumnIndex - node.Trailing.ColumnIndex;
				}
			}
		}

		/// <summary>
		/// Only for parent-relation nodes. A child covering several values whose range from Index
		/// to Index+End overlaps start to start+length is split: a head covering the part before
		/// the overlap, one single-value region per overlapped index, and the original kept as the
		/// tail. For example, Index 2 End 5 with start 4 length 2 gives a head (2, End 2), singles
		/// at 4 and 5, and the original as Index 6 End 1.
		/// </summary>
		public void SplitRange(int start, int length)
		{
			if (Template.Relation != NodeRelation.Parent)
			{
				return;
			}
			// Matches are collected first because the loop below inserts into and removes from
			// children.
			List<TemplateRegion> list = new List<TemplateRegion>();
			foreach (TemplateRegion item in children)
			{
				if (item.NestedLayout.End > 1 && item.NestedLayout.Index < start + length && item.NestedLayout.Index + item.NestedLayout.End > start)
				{
					list.Add(item);
				}
			}
			foreach (TemplateRegion item2 in list)
			{
				// New regions go in before the original and position is advanced each time, so
				// position keeps pointing at the original.
				int position = children.IndexOf(item2);
				int splitStart = Math.Max(start, item2.NestedLayout.Index);
				int splitEnd = Math.Min(start + length, item2.NestedLayout.Index + item2.NestedLayout.End);
				if (item2.NestedLayout.Index < splitStart)
				{
					TemplateRegion head = item2.Element.BuildPageTree(true);
					head.NestedLayout.Index = item2.NestedLayout.Index;
					head.NestedLayout.End = splitStart - head.NestedLayout.Index;
					head.Binding = item2.Binding;
					head.ParentLink = this;
					children.Insert(position, head);
					position++;
				}
				for (int i = splitStart; i < splitEnd; i++)
				{
					TemplateRegion single = item2.Element.BuildPageTree(true);
					single.NestedLayout.Index = i;
					single.NestedLayout.End = 1;
					single.Binding = item2.Binding;
					single.ParentLink = this;
					children.Insert(position, single);
					position++;
				}
				if (splitEnd < item2.NestedLayout.Index + item2.NestedLayout.End)
				{
					// End must be recomputed from the old Index before Index is moved to splitEnd.
					item2.NestedLayout.End = item2.NestedLayout.Index + item2.NestedLayout.End - splitEnd;
					item2.NestedLayout.Index = splitEnd;
				}
				else
				{
					// The overlap reaches the original's last value, so the head and single
					// regions replace it completely.
					children.RemoveAt(position);
				}
			}
		}

		public void Expand(ExpansionQueue queue)
		{
			// A worksheet group is never deferred. It marks itself expanded and expands every
			// group linked from its regions.
			if (Template.NodeType == ScopeLevel.Worksheet)
			{
				ExpandState = ExpandState.Expanded;
				foreach (TemplateRegion item in Children)
				{
					foreach (IList<LayoutGroup> value in item.LinksByElement.Values)
					{
						foreach (LayoutGroup item2 in value)
						{
							item2.Expand(queue);
						}
					}
				}
				return;
			}
			// Guards against re-entry: a group that is Expanding or further along is
			// left alone, assuming the enum ordering.
			if (ExpandState >= ExpandState.Expanding)
			{
				return;
			}
			TemplateRegion horizontal = HorizontalAnchor;
			if (horizontal != null)
			{
				// An anchor with no parent group yields null here and does not hold the expansion
				// back.
				ExpandState? state = horizontal.ParentLink?.ExpandState;
				if (state.HasValue && state.Value < ExpandState.Expanded)
				{
					// Deferred: the state goes back to NotExpanded so that a later Expand call can
					// retry once the anchor's group is Expanded.
					ExpandState = ExpandState.NotExpanded;
					return;
				}
			}
			TemplateRegion vertical = VerticalAnchor;
			if (vertical != null)
			{
				ExpandState? state = vertical.ParentLink?.ExpandState;
				if (state.HasValue && state.Value < ExpandState.Expanded)
				{
					ExpandState = ExpandState.NotExpanded;
					return;
				}
			}
			ExpandChildren(queue);
		}

		public void ExpandChildren(ExpansionQueue queue)
		{
			// Set first so that a linked group reached during this pass that calls back into
			// Expand returns at once.
			ExpandState = ExpandState.Expanding;
			IList<EvalNode> list = GetSortedValues();
			if (list != null && list.Count > 0)
			{
				// Regions are only added, never removed, so when values outnumber children,
				// missing children are built until child j can be bound to value j.
				int missing = list.Count - Children.Count;
				for (int i = 0; i < missing; i++)
				{
					AddChild(Template.BuildPageTree(false));
				}
				for (int j = 0; j < list.Count; j++)
				{
					Children[j].Binding = list[j];
				}
			}
			// In a parent relation, the first child covers all of its binding's values starting at
			// index 0. Null Values gives an End of 0.
			if (Template.Relation == NodeRelation.Parent)
			{
				Children[0].NestedLayout.Index = 0;
				IReadOnlyList<CellValue2> values = Children[0].Binding.Values;
				if (values == null)
				{
					Children[0].NestedLayout.End = 0;
				}
				else
				{
					Children[0].NestedLayout.End = values.Count;
				}
			}
			// Marked Expanded before the linked groups run, so their anchor check in Expand lets
			// them through.
			ExpandState = ExpandState.Expanded;
			// Container groups measure and fill their linked groups through CalculateContainer and
			// skip the linked-group and lookup passes below.
			if (Template.FillMode == FillMode2.Container)
			{
				foreach (TemplateRegion item3 in Children)
				{
					CalculateContainer(item3);
				}
				return;
			}
			foreach (TemplateRegion item4 in Children)
			{
				foreach (IList<LayoutGroup> value in item4.LinksByElement.Values)
				{
					foreach (LayoutGroup item5 in value)
					{
						item5.Expand(queue);
					}
				}
			}
			if (Template.Lookup == null)
			{
				return;
			}
			// Each lookup entry pairs a row node with column nodes. For every child region that
			// has edges, the regions at the end of the row path and the column path are collected.
			// Each row and column pair with edge groups in the binding gets a new group anchored
			// on both regions.
			foreach (Dictionary<ReportNode, Dictionary<ReportNode, List<ReportNode>>> lookup in Template.Lookup)
			{
				foreach (KeyValuePair<ReportNode, Dictionary<ReportNode, List<ReportNode>>> item6 in lookup)
				{
					List<ReportNode> rowPath = GetPath(item6.Key);
					foreach (KeyValuePair<ReportNode, List<ReportNode>> item7 in item6.Value)
					{
						List<ReportNode> columnPath = GetPath(item7.Key);
						using IEnumerator<TemplateRegion> regionEnumerator = Children.GetEnumerator();
						while (regionEnumerator.MoveNext())
						{
							TemplateRegion region = regionEnumerator.Current;
							if (region.Binding.Edges == null)
							{
								continue;
							}
							List<TemplateRegion> rowRegions = CollectRegions(region, rowPath);
							List<TemplateRegion> columnRegions = CollectRegions(region, columnPath);
							foreach (TemplateRegion rowRegion in rowRegions)
							{
								if (!region.Binding.Edges.TryGetValue(rowRegion.Binding, out Dictionary<EvalNode, List<GroupNode>> edges))
								{
									continue;
								}
								foreach (TemplateRegion columnRegion in columnRegions)
								{
									if (!edges.TryGetValue(columnRegion.Binding, out List<GroupNode> groups))
									{
										continue;
									}
									foreach (GroupNode group in groups)
									{
										// The anchors set in the initializer register the new
										// group with both regions through AddLink before Expand
										// runs.
										new LayoutGroup(group.Definition)
										{
											Link = group,
											HorizontalAnchor = rowRegion,
											VerticalAnchor = columnRegion
										}.Expand(queue);
									}
								}
							}
						}
					}
				}
			}
		}

		private void CalculateContainer(TemplateRegion region)
		{
			// Marks the group Calculated rather than Expanded.
			ExpandState = ExpandState.Calculated;
			CellRange5 overwriteBounds = default(CellRange5);
			foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item in region.LinksByElement)
			{
				// The first Overwrite link is expanded in its own queue and arranged at 0,0, so
				// its Bounds give the area that FillRange links must cover.
				if (item.Key.FillMode == FillMode2.Overwrite)
				{
					ExpansionQueue queue = new ExpansionQueue();
					LayoutGroup group = item.Value[0];
					group.Expand(queue);
					AxisPair axes = new AxisPair(group);
					axes.Arrange(0, 0);
					overwriteBounds = group.Bounds;
					break;
				}
			}
			foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item2 in region.LinksByElement)
			{
				if (item2.Key.FillMode != FillMode2.FillRange)
				{
					continue;
				}
				// Each FillRange group gets at least one child.
				if (item2.Value[0].Children.Count == 0)
				{
					item2.Value[0].AddChild(item2.Key.BuildPageTree(true));
				}
				if (!item2.Key.Padding.IsEmpty)
				{
					// With padding, the group gets count − 1 more children, where count is the
					// overwrite row count divided by the padding rows, rounded up. For example, 10
					// rows with padding 3 gives 3 rest 1, so count is 4 and 3 more are added.
					int count = overwriteBounds.RowCount / item2.Key.Padding.RowCount;
					if (overwriteBounds.RowCount % item2.Key.Padding.RowCount != 0)
					{
						count++;
					}
					for (int i = 0; i < count - 1; i++)
					{
						item2.Value[0].AddChild(item2.Key.BuildPageTree(true));
					}
				}
			}
		}

		/// <summary>
		/// Walks up from node, preferring Leading over Trailing, until it reaches Template. Each
		/// step is put at the front, so the list runs from just below Template down to node and
		/// leaves Template out. Node must lie below Template on such a chain.
		/// </summary>
		private List<ReportNode> GetPath(ReportNode node)
		{
			List<ReportNode> list = new List<ReportNode>();
			ReportNode current = node;
			while (current != Template)
			{
				list.Insert(0, current);
				if (current.Leading != null)
				{
					current = current.Leading;
				}
				else if (current.Trailing != null)
				{
					current = current.Trailing;
				}
			}
			return list;
		}

		private List<TemplateRegion> CollectRegions(TemplateRegion region, List<ReportNode> path)
		{
			List<TemplateRegion> list = new List<TemplateRegion>();
			CollectRegionsAt(region, path, 0, list);
			return list;
		}

		/// <summary>
		/// Depth-first walk along path. At each depth it follows LinksByElement for path[depth]
		/// into the groups' children. At the last depth those children are added to the result.
		/// Path must be non-empty, and every key must be present, since the dictionary indexer
		/// throws otherwise.
		/// </summary>
		private void CollectRegionsAt(TemplateRegion region, List<ReportNode> path, int depth, List<TemplateRegion> result)
		{
			if (depth == path.Count - 1)
			{
				foreach (LayoutGroup item in region.LinksByElement[path[depth]])
				{
					foreach (TemplateRegion item2 in item.Children)
					{
						result.Add(item2);
					}
				}
				return;
			}
			foreach (LayoutGroup item3 in region.LinksByElement[path[depth]])
			{
				foreach (TemplateRegion item4 in item3.Children)
				{
					CollectRegionsAt(item4, path, depth + 1, result);
				}
			}
		}

		private IList<EvalNode> GetSortedValues()
		{
			IList<EvalNode> list = null;
			// Value source, in priority order: the Link's children. With both anchors, the first
			// group under the horizontal binding whose ColumnParent is the vertical binding, or
			// null if there is none. Otherwise the first link group under whichever single anchor
			// is set.
			if (Link != null)
			{
				list = Link.Children;
			}
			else if (HorizontalAnchor != null && VerticalAnchor != null)
			{
				foreach (GroupNode group in HorizontalAnchor.Binding.Links[Template])
				{
					if (group.ColumnParent == VerticalAnchor.Binding)
					{
						list = group.Children;
						break;
					}
				}
			}
			else if (HorizontalAnchor != null)
			{
				list = HorizontalAnchor.Binding.Links[Template][0].Children;
			}
			else
			{
				list = VerticalAnchor.Binding.Links[Template][0].Children;
			}
			if (list != null && list.Count > 1)
			{
				// Pending sort keys take priority over GroupKey. Only the first key is computed up
				// front, and later keys are added lazily by CompareSortKeys. The original position
				// is carried along as the final tie-break, because List.Sort is not stable.
				if (Template.Pending != null)
				{
					List<ValueTuple<List<object>, EvalNode, int>> keyed = new List<ValueTuple<List<object>, EvalNode, int>>();
					foreach (EvalNode item2 in list)
					{
						object key = GetSortValue(item2, Template.Pending[0]);
						List<object> keys = new List<object>();
						keys.Add(key);
						keyed.Add(new ValueTuple<List<object>, EvalNode, int>(keys, item2, keyed.Count));
					}
					keyed.Sort((ValueTuple<List<object>, EvalNode, int> x, ValueTuple<List<object>, EvalNode, int> y) => CompareSortKeys(x, y));
					list = new List<EvalNode>();
					foreach (ValueTuple<List<object>, EvalNode, int> item3 in keyed)
					{
						list.Add(item3.Item2);
					}
				}
				else if (Template.GroupKey == SortOrder2.Asc || Template.GroupKey == SortOrder2.Desc)
				{
					// GroupKey sort on ResultValue, with equal values ordered by original index.
					// The direction multiplies the whole result, so with Desc equal values also
					// come out in reverse original order.
					List<ValueTuple<EvalNode, int>> indexed = new List<ValueTuple<EvalNode, int>>();
					for (int i = 0; i < list.Count; i++)
					{
						indexed.Add(new ValueTuple<EvalNode, int>(list[i], i));
					}
					int direction = 1;
					if (Template.GroupKey == SortOrder2.Desc)
					{
						direction = -1;
					}
					indexed.Sort((ValueTuple<EvalNode, int> x, ValueTuple<EvalNode, int> y) =>
					{
						int result = ValueComparer.Compare(x.Item1.ResultValue, y.Item1.ResultValue);
						if (result == 0)
						{
							result = x.Item2.CompareTo(y.Item2);
						}
						return direction * result;
					});
					list = new List<EvalNode>();
					foreach (ValueTuple<EvalNode, int> item4 in indexed)
					{
						list.Add(item4.Item1);
					}
				}
			}
			if (list == null || (Template.NodeType != ScopeLevel.PageDetail && Template.NodeType != ScopeLevel.PageDetailParent))
			{
				return list;
			}
			// Page size is Template.Level, or 1 for PageDetailParent; zero or less means no limit.
			// Non-volatile values are taken in order until the page is full. For example, Level 2
			// over A(volatile), B, C, D gives page B, C, with hasMore set on reaching D.
			List<EvalNode> page = new List<EvalNode>();
			int pageSize = Template.Level;
			if (Template.NodeType == ScopeLevel.PageDetailParent)
			{
				pageSize = 1;
			}
			bool hasMore = false;
			foreach (EvalNode item5 in list)
			{
				if (!item5.IsVolatile)
				{
					if (pageSize > 0 && page.Count == pageSize)
					{
						hasMore = true;
						break;
					}
					page.Add(item5);
				}
			}
			// With a non-default Role, values already paged are marked volatile, so the next call
			// skips them.
			if (Template.Role != default)
			{
				foreach (EvalNode item6 in page)
				{
					item6.IsVolatile = true;
				}
			}
			if (hasMore)
			{
				// More values remain, so volatility is cleared along the sibling chains on both
				// sides of the first value.
				ResetVolatile(list[0].LeftSibling);
				ResetVolatile(list[0].RightSibling);
			}
			else
			{
				// The values are used up, so the parent group is locked. For nodes with both
				// Leading and Trailing, volatility is cleared from the column parent while any of
				// its groups is unlocked. Once all are locked, it is cleared from the row parents
				// of the next column parent's groups.
				list[0].Parent.IsLocked = true;
				if (Template.Leading != null && Template.Trailing != null)
				{
					bool allLocked = true;
					EvalNode columnParent = list[0].Parent.ColumnParent;
					foreach (GroupNode item7 in columnParent.Links[Template])
					{
						if (!item7.IsLocked)
						{
							allLocked = false;
							break;
						}
					}
					if (!allLocked)
					{
						ResetVolatile(columnParent);
					}
					else
					{
						int index = columnParent.Parent.Children.IndexOf(columnParent);
						if (index < columnParent.Parent.Children.Count - 1)
						{
							foreach (GroupNode item8 in columnParent.Parent.Children[index + 1].Links[Template])
							{
								ResetVolatile(item8.RowParent);
							}
						}
					}
				}
			}
			return page;
		}

		/// <summary>
		/// Recurses through both sibling directions and stops at null.
		/// </summary>
		private static void ResetVolatile(EvalNode node)
		{
			if (node != null)
			{
				node.IsVolatile = false;
				ResetVolatile(node.LeftSibling);
				ResetVolatile(node.RightSibling);
			}
		}

		/// <summary>
		/// The key lists are filled in place, so a key computed once is reused in later
		/// comparisons. When all keys tie, the element with the lower original position comes
		/// first.
		/// </summary>
		private int CompareSortKeys(ValueTuple<List<object>, EvalNode, int> x, ValueTuple<List<object>, EvalNode, int> y)
		{
			int result = CompareValues(x.Item1[0], y.Item1[0], Template.Pending[0].Item2);
			if (result == 0 && Template.Pending.Count > 1)
			{
				for (int i = 1; i < Template.Pending.Count; i++)
				{
					// Keys are appended in order, so a count equal to i means key i has not been
					// computed yet.
					if (x.Item1.Count == i)
					{
						x.Item1.Add(GetSortValue(x.Item2, Template.Pending[i]));
					}
					if (y.Item1.Count == i)
					{
						y.Item1.Add(GetSortValue(y.Item2, Template.Pending[i]));
					}
					result = CompareValues(x.Item1[i], y.Item1[i], Template.Pending[i].Item2);
					if (result != 0)
					{
						break;
					}
				}
			}
			if (result == 0)
			{
				if (x.Item3 < y.Item3)
				{
					result = -1;
				}
				else
				{
					result = 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Follows the path's first link group and its first child for each node, then takes
		/// ResultValue, or the first of Values (null if empty) for nodes with a non-default
		/// Relation. A value found in the explicit list becomes its position; with list
		/// ["High","Low"], "Low" becomes ParamIndex(1).
		/// </summary>
		internal static object GetSortValue(EvalNode node, (List<ReportNode>, SortOrder2, object[]) key)
		{
			EvalNode current = node;
			if (key.Item1 != null)
			{
				foreach (ReportNode item in key.Item1)
				{
					current = current.Links[item][0].Children[0];
				}
			}
			object value = current.ResultValue;
			if (current.Template.Relation != default)
			{
				if (current.Values.Count > 0)
				{
					value = current.Values[0].Value;
				}
				else
				{
					value = null;
				}
			}
			if (key.Item3 != null)
			{
				for (int i = 0; i < key.Item3.Length; i++)
				{
					if (object.Equals(value, key.Item3[i]))
					{
						return new ParamIndex(i);
					}
				}
			}
			return value;
		}

		internal static int CompareValues(object x, object y, SortOrder2 order)
		{
			int result = 0;
			ParamIndex first = x as ParamIndex;
			if (first != null)
			{
				ParamIndex second = y as ParamIndex;
				result = ((second == null) ? (-1) : ((first.Index < second.Index) ? (-1) : ((first.Index > second.Index) ? 1 : 0)));
			}
			else
			{
				result = ((!(y is ParamIndex)) ? ValueComparer.Compare(x, y) : 1);
			}
			if (order == SortOrder2.Desc)
			{
				return -result;
			}
			return result;
		}
	}
	internal partial class CellPlacement
	{
		/// <summary>
		/// Start, Index and End shared by a parent region and the neighbouring regions that borrow
		/// it. Start serves as the step between repetitions.
		/// </summary>
		private class PlacementState
		{
			private TemplateRegion region;

			private int start;

			private int index;

			private int end;

			public ExpansionDirection Orientation => region.Element.Direction;

			public SortableDataSource Region => region.Binding.Cache;

			public int Start
			{
				get
				{
					return start;
				}
				set
				{
					start = value;
				}
			}

			public int Index
			{
				get
				{
					return index;
				}
				set
				{
					index = value;
				}
			}

			public int End
			{
				get
				{
					return end;
				}
				set
				{
					end = value;
				}
			}

			public PlacementState(TemplateRegion region)
			{
				this.region = region;
			}
		}

		private TemplateRegion region;

		private PlacementState state;

		private List<CellValue2> values;

		/// <summary>
		/// A separate flag means a null result from GetColumnValues is also loaded only once.
		/// </summary>
		private bool valuesLoaded;

		private bool IsParent => region.Element.Relation == NodeRelation.Parent;

		/// <summary>
		/// The region whose placement is shared: the region itself for a parent, otherwise its
		/// upper or lower neighbour. RangeSlice compares this to decide whether to pass a window
		/// on.
		/// </summary>
		public TemplateRegion Source
		{
			get
			{
				if (IsParent)
				{
					return region;
				}
				return region.Upper ?? region.Lower;
			}
		}

		private PlacementState SharedState
		{
			get
			{
				// Created lazily. A parent owns new state, and any other region reuses its
				// neighbour's, which may in turn come from that neighbour's neighbour. Setting
				// Start, Index or End on any of them is therefore seen by all.
				if (state == null)
				{
					if (IsParent)
					{
						state = new PlacementState(region);
					}
					else
					{
						TemplateRegion neighbor = region.Upper ?? region.Lower;
						state = neighbor.NestedLayout.SharedState;
					}
				}
				return state;
			}
		}

		private List<CellValue2> SourceValues
		{
			get
			{
				if (!valuesLoaded)
				{
					valuesLoaded = true;
					values = SharedState.Region.GetColumnValues(region.Element);
				}
				return values;
			}
		}

		public ExpansionDirection Orientation => SharedState.Orientation;

		public int Start
		{
			get
			{
				return SharedState.Start;
			}
			set
			{
				SharedState.Start = value;
			}
		}

		public int Index
		{
			get
			{
				return SharedState.Index;
			}
			set
			{
				SharedState.Index = value;
			}
		}

		public int End
		{
			get
			{
				return SharedState.End;
			}
			set
			{
				SharedState.End = value;
			}
		}

		/// <summary>
		/// Number of values left from Index up to End.
		/// </summary>
		public int Count => End - Index;

		public CellPlacement(TemplateRegion region)
		{
			this.region = region;
		}

		/// <summary>
		/// Vertical expansion moves down Start rows per index; otherwise the row stays at
		/// RowOffset. For example, RowOffset 2, Start 3, index 4 gives 14.
		/// </summary>
		public int OriginX(int index)
		{
			if (Orientation == ExpansionDirection.V)
			{
				return region.RowOffset + Start * index;
			}
			return region.RowOffset;
		}

		/// <summary>
		/// Like OriginX but only the step, without RowOffset.
		/// </summary>
		public int StepX(int index)
		{
			if (Orientation == ExpansionDirection.V)
			{
				return Start * index;
			}
			return 0;
		}

		/// <summary>
		/// Horizontal counterpart of OriginX: the column moves Start per index unless the expansion
		/// is vertical.
		/// </summary>
		public int OriginY(int index)
		{
			if (Orientation == ExpansionDirection.V)
			{
				return region.ColumnOffset;
			}
			return region.ColumnOffset + Start * index;
		}

		public int StepY(int index)
		{
			if (Orientation == ExpansionDirection.V)
			{
				return 0;
			}
			return Start * index;
		}

		public IntPoint GetPoint(int index)
		{
			return new IntPoint(OriginX(index), OriginY(index));
		}

		/// <summary>
		/// A RowSpan × ColumnSpan block at the placed origin of repetition index.
		/// </summary>
		public CellRange5 GetBounds(int index)
		{
			return new CellRange5(OriginX(index), OriginY(index), region.RowSpan, region.ColumnSpan);
		}

		/// <summary>
		/// Reads the value at Index + offset when the shared cache supplied column values, and
		/// falls back to the region's Content otherwise.
		/// </summary>
		public object GetValue(int offset)
		{
			if (SourceValues != null)
			{
				return SourceValues[Index + offset].Value;
			}
			return region.Content;
		}
	}
	/// <summary>
	/// A region plus a window of its repetitions. A Count of zero or less means from StartIndex to
	/// the end of the nested layout.
	/// </summary>
	internal class RangeSlice
	{
		private TemplateRegion cell;

		private int startIndex;

		private int count;

		public TemplateRegion Cell
		{
			get
			{
				return cell;
			}
			private set
			{
				cell = value;
			}
		}

		public int StartIndex
		{
			get
			{
				return startIndex;
			}
			private set
			{
				startIndex = value;
			}
		}

		public int Count
		{
			get
			{
				return count;
			}
			private set
			{
				count = value;
			}
		}

		public RangeSlice(TemplateRegion cell)
			: this(cell, 0, 0)
		{
		}

		public RangeSlice(TemplateRegion cell, int startIndex, int count)
		{
			Cell = cell;
			StartIndex = startIndex;
			Count = count;
		}

		public List<RangeSlice> ResolveReference(CellReference reference, bool firstOnly, bool exact)
		{
			return CreateSlices(Cell.GetRegions(reference, firstOnly, exact));
		}

		public List<RangeSlice> FindChildren(List<ReportNode> nodes)
		{
			return CreateSlices(WorkbookTemplateProcessor.GetCellsForGroups(Cell, nodes));
		}

		/// <summary>
		/// Result regions that share this cell's placement Source inherit its window. All others
		/// get the full-range window.
		/// </summary>
		private List<RangeSlice> CreateSlices(IEnumerable<TemplateRegion> regions)
		{
			List<RangeSlice> list = new List<RangeSlice>();
			foreach (TemplateRegion item in regions)
			{
				if (Cell.NestedLayout != null && item.NestedLayout != null && Cell.NestedLayout.Source == item.NestedLayout.Source)
				{
					list.Add(new RangeSlice(item, StartIndex, Count));
				}
				else
				{
					list.Add(new RangeSlice(item));
				}
			}
			return list;
		}

		public RegionCollection GetRegions(ReportBinding binding, out bool isExact)
		{
			RegionCollection regions = Cell.GetRanges(binding, Cell, out isExact);
			// No nested layout, or a window of just the first repetition, leaves the ranges as
			// they are.
			if (Cell.NestedLayout == null || (StartIndex == 0 && Count == 1))
			{
				return regions;
			}
			int total = Count;
			// An open window takes the rest. For example, nested Count 5 with StartIndex 2 gives
			// 3. A window that starts past the end gives null.
			if (total <= 0)
			{
				total = Cell.NestedLayout.Count - StartIndex;
			}
			if (total < 1)
			{
				return null;
			}
			if (total == 1 && StartIndex == 0)
			{
				return regions;
			}
			RegionCollection result = new RegionCollection();
			// One copy per index i in the window, with Start × i passed as the row argument for
			// vertical layouts and as the column argument otherwise. For example, Start 2 over
			// indexes 1 to 3 passes 2, 4 and 6.
			if (Cell.NestedLayout.Orientation == ExpansionDirection.V)
			{
				for (int i = StartIndex; i < StartIndex + total; i++)
				{
					RegionCollection copy = regions.aa();
					copy.w(Cell.NestedLayout.Start * i, 0);
					result.n(copy);
				}
			}
			else
			{
				for (int j = StartIndex; j < StartIndex + total; j++)
				{
					RegionCollection copy2 = regions.aa();
					copy2.w(0, Cell.NestedLayout.Start * j);
					result.n(copy2);
				}
			}
			return result;
		}

		/// <summary>
		/// Turns a template reference into references to the expanded cells, relative to Cell's row
		/// and column where the flags say relative. Invalid references come back unchanged.
		/// </summary>
		public List<CellReference> ExpandReferences(CellReference reference, bool firstOnly, bool collapseRepeats = false, bool includeNested = false)
		{
			List<CellReference> list = new List<CellReference>();
			if (reference.IsInvalid)
			{
				list.Add(reference);
				return list;
			}
			// First-only results are cached per reference in the context's Relations.
			if (firstOnly && Cell.Element.Context.Relations.TryGetValue(reference, out List<CellReference> cached))
			{
				return cached;
			}
			List<ReportBinding> bindings = Cell.Element.Layout.FindByRange(reference.SheetName, Cell.ToCellRange(reference), reference.IsRange, collapseRepeats, includeNested);
			int row = Cell.Row;
			int column = Cell.Column;
			RegionCollection regions = new RegionCollection();
			HashSet<CellRange5> seen = new HashSet<CellRange5>();
			// First-only mode locates the first expanded range of the first binding and returns a
			// single-cell reference to it. For example, that range at row 12 with Cell.Row 10 and
			// a relative row gives StartRow 2.
			if (firstOnly)
			{
				int firstRow = -1;
				int firstColumn = -1;
				List<RangeSlice> slices = FindChildren(new List<ReportNode> { bindings[0].Node });
				if (slices.Count > 0)
				{
					RegionCollection found = slices[0].GetRegions(bindings[0], out var _);
					if (found != null)
					{
						foreach (CellRange5 item in found.ac())
						{
							firstRow = item.Row;
							firstColumn = item.Column;
							break;
						}
					}
				}
				// No expanded range found, so the reference is returned as given.
				if (firstRow == -1 || firstColumn == -1)
				{
					list.Add(reference);
					return list;
				}
				CellReference first = default(CellReference);
				first.SheetName = reference.SheetName;
				first.Flags = reference.Flags;
				if (first.IsRowRelative)
				{
					first.StartRow = firstRow - row;
				}
				else
				{
					first.StartRow = firstRow;
				}
				if (first.IsColumnRelative)
				{
					first.StartColumn = firstColumn - column;
				}
				else
				{
					first.StartColumn = firstColumn;
				}
				list.Add(first);
				// Stored in the cache only when the binding yielded more than one slice.
				if (slices.Count > 1)
				{
					Cell.Element.Context.Relations[reference] = list;
				}
				return list;
			}
			foreach (ReportBinding binding in bindings)
			{
				List<RangeSlice> slices2 = FindChildren(new List<ReportNode> { binding.Node });
				if (binding.Regions == null)
				{
					continue;
				}
				foreach (RangeSlice slice in slices2)
				{
					RegionCollection found2 = slice.GetRegions(binding, out var isExact);
					// Inexact matches under collapseRepeats record the ranges that NeedsRepeat
					// accepts, so the per-range loop below reduces them to single cells.
					if (collapseRepeats && !isExact)
					{
						Enumerable.ToList(Enumerable.Where(found2.ac(), (CellRange5 candidate) => NeedsRepeat(slice, candidate))).ForEach((CellRange5 candidate) => seen.Add(candidate));
					}
					regions.n(found2);
				}
			}
			// Unless both the Row and Column flags are set, one reference spans the combined
			// ranges: columns when the Row flag is missing, otherwise rows. The End values are
			// treated as one past the last, hence the −1.
			if ((reference.Flags & CellReferenceFlags.Row) != CellReferenceFlags.Row || (reference.Flags & CellReferenceFlags.Column) != CellReferenceFlags.Column)
			{
				CellReference whole = default(CellReference);
				whole.Flags = reference.Flags;
				whole.SheetName = reference.SheetName;
				CellRange5 bounds = regions.k;
				if ((reference.Flags & CellReferenceFlags.Row) != CellReferenceFlags.Row)
				{
					if (whole.IsColumnRelative)
					{
						whole.StartColumn = bounds.StartColumn - column;
					}
					else
					{
						whole.StartColumn = bounds.StartColumn;
					}
					if (whole.IsLastColumnRelative)
					{
						whole.EndColumn = bounds.EndColumn - 1 - column;
					}
					else
					{
						whole.EndColumn = bounds.EndColumn - 1;
					}
				}
				else
				{
					if (whole.IsRowRelative)
					{
						whole.StartRow = bounds.StartRow - row;
					}
					else
					{
						whole.StartRow = bounds.StartRow;
					}
					if (whole.IsLastRowRelative)
					{
						whole.EndRow = bounds.EndRow - 1 - row;
					}
					else
					{
						whole.EndRow = bounds.EndRow - 1;
					}
				}
				list.Add(whole);
			}
			else
			{
				// One reference per range. The Range flag is cleared, then set again, together
				// with relative last-row and last-column flags copied from the original, only when
				// the range covers more than one cell. For example, range row 5 with Cell.Row 2
				// and a relative row gives StartRow 3.
				foreach (CellRange5 item7 in regions.ac())
				{
					CellRange5 region = item7;
					if (collapseRepeats && seen.Contains(region))
					{
						region.RowCount = 1;
						region.ColumnCount = 1;
					}
					CellReference result = default(CellReference);
					result.SheetName = reference.SheetName;
					CellReference original = reference;
					result.Flags = original.Flags;
					if ((result.Flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
					{
						result.Flags &= ~CellReferenceFlags.Range;
					}
					if (result.IsRowRelative)
					{
						result.StartRow = region.Row - row;
					}
					else
					{
						result.StartRow = region.Row;
					}
					if (result.IsColumnRelative)
					{
						result.StartColumn = region.Column - column;
					}
					else
					{
						result.StartColumn = region.Column;
					}
					if (region.RowCount > 1 || region.ColumnCount > 1)
					{
						result.Flags |= CellReferenceFlags.Range;
						if (original.IsLastRowRelative)
						{
							result.Flags |= CellReferenceFlags.LastRowIsRelative;
							result.EndRow = region.EndRow - 1 - row;
						}
						else
						{
							result.EndRow = region.EndRow - 1;
						}
						if (original.IsLastColumnRelative)
						{
							result.Flags |= CellReferenceFlags.LastColumnIsRelative;
							result.EndColumn = region.EndColumn - 1 - column;
						}
						else
						{
							result.EndColumn = region.EndColumn - 1;
						}
					}
					list.Add(result);
				}
			}
			return list;
		}

		/// <summary>
		/// Sheet scopes never repeat. With the Repeat border, a vertical element whose RowSpan
		/// equals its content rows repeats for a region that is a larger multiple of RowSpan;
		/// RowSpan 2 with 6 rows gives true and 5 gives false. Horizontal elements are checked the
		/// same way on columns. Without Repeat, any region larger than one cell counts.
		/// </summary>
		public static bool NeedsRepeat(RangeSlice slice, CellRange5 region)
		{
			TemplateRegion cell = slice.Cell;
			if (cell.Element is SheetScope)
			{
				return false;
			}
			if (cell.Element.Border == GroupMode.Repeat)
			{
				if (cell.Element.Direction == ExpansionDirection.V && cell.Element.RowSpan == cell.Element.ContentBounds.RowCount && region.RowCount > cell.Element.RowSpan && region.RowCount % cell.Element.RowSpan == 0)
				{
					return true;
				}
				if (cell.Element.Direction != ExpansionDirection.H)
				{
					return false;
				}
				if (cell.Element.ColumnSpan == cell.Element.ContentBounds.ColumnCount && region.ColumnCount > cell.Element.ColumnSpan)
				{
					return region.ColumnCount % cell.Element.ColumnSpan == 0;
				}
				return false;
			}
			if (region.RowCount <= 1)
			{
				return region.ColumnCount > 1;
			}
			return true;
		}
	}
	/// <summary>
	/// Ordered cells with a start position. End is Start plus the number of cells, and Size and
	/// Depth are only stored here.
	/// </summary>
	internal class LayoutBand : LayoutBase
	{
		private readonly List<TemplateRegion> cells = new List<TemplateRegion>();

		private int start;

		private int size;

		private int depth;

		public List<TemplateRegion> Cells => cells;

		public int CellCount => Cells.Count;

		public int Start
		{
			get
			{
				return start;
			}
			set
			{
				start = value;
			}
		}

		public int End => Start + Cells.Count;

		public int Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public int Depth
		{
			get
			{
				return depth;
			}
			set
			{
				depth = value;
			}
		}
	}
	internal class ExpansionQueue
	{
		private Queue<TemplateRegion> queue = new Queue<TemplateRegion>();

		public int Count => queue.Count;

		/// <summary>
		/// Only regions whose Bounds still equal the default value are queued. Others are silently
		/// dropped. Dequeue throws when the queue is empty.
		/// </summary>
		public void Enqueue(TemplateRegion region)
		{
			if (region.Bounds == default)
			{
				queue.Enqueue(region);
			}
		}

		public TemplateRegion Dequeue()
		{
			return queue.Dequeue();
		}
	}
}
