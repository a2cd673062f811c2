/*
 * Represents one node of a template report tree, carrying its cell position, spans, styling and
 * evaluation data. A node may hang under two parents, Leading and Trailing, whose setters keep
 * each parent's Children list in step, and the Layout setter pushes a new value down through the
 * children. ComputeBounds walks the linked tree and unions each node's own cells with its
 * children's. BuildLayoutTree and BuildPageTree wrap a node and its children that have at most one
 * parent link into evaluation and page structures, and Clone makes a shallow copy that is not
 * linked into any tree.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Numerics;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.TemplateSpread;
#pragma warning disable
namespace GrapeCity.Documents.Excel.Template 
{
    internal class ReportNode
    {
        /// <summary>
        /// Created on first read of Children; HasContent and EnumerateChildren read the field
        /// directly, so they never allocate it.
        /// </summary>
        private List<ReportNode> children;
        /// <summary>
        /// The two parent links; each parent that is set lists this node in its Children.
        /// </summary>
        private ReportNode leading;
        private ReportNode trailing;
        private SheetScope layout;

        public SheetScope Layout
        {
            get
            {
                return this.layout;
            }

            set
            {
                // An equal value stops the descent, so a subtree already holding it is left alone;
                // otherwise every descendant reached through Children gets the same layout.
                if (this.layout != value)
                {
                    this.layout = value;
                    foreach (ReportNode child in this.Children)
                    {
                        child.Layout = value;
                    }
                }
            }
        }

        public NodeRelation Relation;
        public string Caption;
        public FieldRole Role;
        public string Key;
        public string Title;
        public bool IsFirst;
        public bool IsLast;
        public List<ReportNode> Members = new List<ReportNode>();
        public Expression2 Binding;
        public ReportContext Context;
        public bool IsVisible;
        public FormulaArgument Options;
        public List<RichTextRun> Items;
        public bool HasSpan;
        public bool IsDefined;
        public string Description;
        public string Tag;
        public bool IsSelected;
        public bool IsEnabled;
        public ExtentInfo Size;
        public CellFormat2 Style;
        public int RowIndex;
        public int ColumnIndex;
        /// <summary>
        /// Spans default to 1, so a fresh node covers one cell; EndRow and EndColumn add them to
        /// the start index.
        /// </summary>
        public int RowSpan = 1;
        public int ColumnSpan = 1;
        public PageMapper Mapper;
        public GrapeCity.Documents.Excel.TemplateSpread.TemplateRegion Worksheet;
        public RegionCollection PrimaryRegions;
        public RegionCollection SecondaryRegions;
        public bool HasOverflow;
        public CellRegion Bounds;
        public List<ReportNode> Pieces = new List<ReportNode>();
        public FillMode2 FillMode;
        public List<ReportNode> Dependents;
        public RangeGroups Paginator;
        public RangeGroupSet Renderer;
        public int Level;

        public bool IsSheetLevel
        {
            get
            {
                return this.NodeType == ScopeLevel.Workbook || this.NodeType == ScopeLevel.Worksheet;
            }
        }

        private TokenInfo formatter;

        public TokenInfo Formatter
        {
            get
            {
                return this.formatter;
            }

            set
            {
                this.formatter = value;
            }
        }

        private Criteria header;

        public Criteria Header
        {
            get
            {
                return this.header;
            }

            set
            {
                this.header = value;
            }
        }

        private Criteria footer;

        public Criteria Footer
        {
            get
            {
                return this.footer;
            }

            set
            {
                this.footer = value;
            }
        }

        public int FirstColumn
        {
            get
            {
                return this.ColumnIndex;
            }
        }

        /// <summary>
        /// Exclusive end: ColumnIndex 2 with ColumnSpan 3 gives 5.
        /// </summary>
        public int EndColumn
        {
            get
            {
                return this.ColumnIndex + this.ColumnSpan;
            }
        }

        public int FirstRow
        {
            get
            {
                return this.RowIndex;
            }
        }

        public int EndRow
        {
            get
            {
                return this.RowIndex + this.RowSpan;
            }
        }

        /// <summary>
        /// Overwritten with ContentBounds each time ComputeBounds runs.
        /// </summary>
        public CellRegion FittedBounds;

        public CellRegion ContentBounds;
        public CellRegion Region = new CellRegion(0, 0, 0, 0);
        public object Value;
        public object RawValue;
        public int Ordinal;
        private List<Drawing.Shape2> drawings;

        public List<Drawing.Shape2> Drawings
        {
            get
            {
                return this.drawings;
            }

            set
            {
                this.drawings = value;
            }
        }

        private int reportNumber;

        public int ReportNumber
        {
            get
            {
                return this.reportNumber;
            }

            set
            {
                this.reportNumber = value;
            }
        }

        /// <summary>
        /// False only for a node with both spans at most 1, no children, and either IsDefined set
        /// or a null Value; a non-null Value with IsDefined false, or any span above 1, always
        /// counts as content.
        /// </summary>
        public bool HasContent
        {
            get
            {
                if (this.IsDefined || this.Value == null)
                {
                    if (this.RowSpan <= 1 && this.ColumnSpan <= 1)
                    {
                        return this.children != null && this.children.Count > 0;
                    }
                }

                return true;
            }
        }

        public ExpansionDirection Direction = ExpansionDirection.None;
        public SortOrder2? GroupKey;
        public List<ValueTuple<List<ReportNode>, SortOrder2, object[]>> Pending;
        public GroupMode Border;
        public FillMode Background;
        public FillMode Foreground;
        public CellRegion Padding;
        public ScopeLevel NodeType;
        public PlacementMode Placement;
        public NoRepeatAction Sizing;

        /// <summary>
        /// Direction takes effect only for data fields or nodes whose FillMode is FillRange; every
        /// other node reports None.
        /// </summary>
        public ExpansionDirection FillKind
        {
            get
            {
                if (this.Role != FieldRole.DataField && this.FillMode != FillMode2.FillRange)
                {
                    return ExpansionDirection.None;
                }

                return this.Direction;
            }
        }

        public ReportNode Owner;
        public bool IsMerged;
        public DirectionKind Alignment;
        public ReportNode Anchor;
        /// <summary>
        /// Changing the link removes this node from the old parent's Children before adding it to
        /// the new one, and null detaches it. Trailing works the same way, so a node with both
        /// links appears in two Children lists.
        /// </summary>
        public ReportNode Leading
        {
            get
            {
                return this.leading;
            }

            set
            {
                if (this.leading != value)
                {
                    if (this.leading != null)
                    {
                        this.leading.Children.Remove(this);
                    }

                    this.leading = value;
                    if (this.leading != null)
                    {
                        this.leading.Children.Add(this);
                    }
                }
            }
        }

        public ReportNode Trailing
        {
            get
            {
                return this.trailing;
            }

            set
            {
                if (this.trailing != value)
                {
                    if (this.trailing != null)
                    {
                        this.trailing.Children.Remove(this);
                    }

                    this.trailing = value;
                    if (this.trailing != null)
                    {
                        this.trailing.Children.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Never returns null; the backing list is created on first access.
        /// </summary>
        public IList<ReportNode> Children
        {
            get
            {
                if (this.children == null)
                {
                    this.children = new List<ReportNode>();
                }

                return this.children;
            }
        }

        public List<Dictionary<ReportNode, Dictionary<ReportNode, List<ReportNode>>>> Lookup;
        private bool isLocked;

        public bool IsLocked
        {
            get
            {
                return this.isLocked;
            }

            set
            {
                this.isLocked = value;
            }
        }

        private Worksheet3 validation;

        public Worksheet3 Validation
        {
            get
            {
                return this.validation;
            }

            set
            {
                this.validation = value;
            }
        }

        private bool isPrinting;

        public bool IsPrinting
        {
            get
            {
                return this.isPrinting;
            }

            set
            {
                this.isPrinting = value;
            }
        }

        private bool isRepeatable;

        public bool IsRepeatable
        {
            get
            {
                return this.isRepeatable;
            }

            set
            {
                this.isRepeatable = value;
            }
        }

        private bool isFrozen;

        public bool IsFrozen
        {
            get
            {
                return this.isFrozen;
            }

            set
            {
                this.isFrozen = value;
            }
        }

        /// <summary>
        /// Sheet-level nodes get a fixed label; all others return Description, which may be null.
        /// </summary>
        public override string ToString()
        {
            if (NodeType == ScopeLevel.Workbook)
            {
                return "Workbook";
            }
            if (NodeType == ScopeLevel.Worksheet)
            {
                return "Worksheet";
            }

            return Description;
        }

        /// <summary>
        /// A Parent node anchors itself, a Child node uses Leading and falls back to Trailing, and
        /// any other relation gives null.
        /// </summary>
        public ReportNode GetAnchor()
        {
            if (Relation == NodeRelation.Parent)
            {
                return this;
            }
            else if (Relation == NodeRelation.Child)
            {
                return Leading ?? Trailing;
            }

            return null;
        }

        /// <summary>
        /// Children with at most one parent link are always returned. A child linked on both sides
        /// is returned only when this node is its Leading and direction is None, or this node is
        /// its Trailing and direction is H.
        /// </summary>
        public IEnumerable<ReportNode> EnumerateChildren(ExpansionDirection direction)
        {
            if (children == null)
            {
                yield break;
            }

            foreach (var child in children)
            {
                if (child.Leading != null && child.Trailing != null && (child.Leading != this || direction != ExpansionDirection.None) && (child.Trailing != this || direction != ExpansionDirection.H))
                {
                    continue;
                }

                yield return child;
            }
        }

        /// <summary>
        /// Post-order: each child computes its own ContentBounds before being merged in. A node
        /// starts from its RowIndex, ColumnIndex and spans when both indices are non-negative, else
        /// from an empty region, and a non-empty Bounds is merged too. A child marked PageDetail or
        /// PageDetailParent turns this node into PageDetailParent unless it is a Workbook or
        /// Worksheet node, so the mark climbs toward sheet level.
        /// </summary>
        public void ComputeBounds()
        {
            CellRegion bounds = CellRegion.Empty;
            if (this.RowIndex >= 0 && this.ColumnIndex >= 0)
            {
                bounds = new CellRegion(this.RowIndex, this.ColumnIndex, this.RowSpan, this.ColumnSpan);
            }

            if (!Bounds.IsEmpty)
            {
                bounds = Combine(bounds, Bounds);
            }

            foreach (ReportNode child in this.Children)
            {
                child.ComputeBounds();
                bounds = Combine(bounds, child.ContentBounds);
                if (child.NodeType == ScopeLevel.PageDetail || child.NodeType == ScopeLevel.PageDetailParent)
                {
                    if (this.NodeType != ScopeLevel.Workbook && this.NodeType != ScopeLevel.Worksheet)
                    {
                        this.NodeType = ScopeLevel.PageDetailParent;
                    }
                }
            }

            this.ContentBounds = bounds;
            this.FittedBounds = this.ContentBounds;
        }

        /// <summary>
        /// An empty side returns the other unchanged; otherwise the result is the smallest region
        /// holding both. Example: Row 2 with EndRow 5 and Row 4 with EndRow 8 give Row 2 with a row
        /// count of 6, and columns combine the same way.
        /// </summary>
        private static CellRegion Combine(CellRegion first, CellRegion second)
        {
            if (first.IsEmpty)
            {
                return second;
            }

            if (second.IsEmpty)
            {
                return first;
            }

            var startColumn = Math.Min(first.Column, second.Column);
            var endColumn = Math.Max(first.EndColumn, second.EndColumn);
            var startRow = Math.Min(first.Row, second.Row);
            var endRow = Math.Max(first.EndRow, second.EndRow);
            return new CellRegion(startRow, startColumn, endRow - startRow, endColumn - startColumn);
        }

        /// <summary>
        /// Shallow copy: lists and objects such as Pieces, Pending, Dependents, Size and Drawings
        /// are shared with the source. Leading, Trailing and Children stay empty, so the clone is
        /// detached, and setting Layout reaches no children because the new node has none. Fields
        /// not listed, such as Relation, Caption and Mapper, keep their defaults.
        /// </summary>
        public ReportNode Clone()
        {
            return new ReportNode
            {
                Layout = this.Layout,
                FittedBounds = this.FittedBounds,
                RowIndex = this.RowIndex,
                ColumnIndex = this.ColumnIndex,
                RowSpan = this.RowSpan,
                ColumnSpan = this.ColumnSpan,
                Description = this.Description,
                Direction = this.Direction,
                GroupKey = this.GroupKey,
                Pending = this.Pending,
                Value = this.Value,
                Ordinal = this.Ordinal,
                RawValue = this.RawValue,
                Pieces = this.Pieces,
                ContentBounds = this.ContentBounds,
                Role = this.Role,
                Level = this.Level,
                Key = this.Key,
                Title = this.Title,
                Padding = this.Padding,
                Binding = this.Binding,
                IsFirst = this.IsFirst,
                IsLast = this.IsLast,
                Context = this.Context,
                Options = this.Options,
                Border = this.Border,
                Background = this.Background,
                Foreground = this.Foreground,
                Dependents = this.Dependents,
                NodeType = this.NodeType,
                Tag = this.Tag,
                Size = this.Size,
                Style = this.Style,
                Drawings = this.Drawings,
                Formatter = this.Formatter,
                IsLocked = this.IsLocked,
                IsPrinting = this.IsPrinting,
                IsRepeatable = this.IsRepeatable,
                IsFrozen = this.IsFrozen,
                HasSpan = this.HasSpan,
                Header = this.Header,
                Footer = this.Footer,
                PrimaryRegions = this.PrimaryRegions,
                SecondaryRegions = this.SecondaryRegions,
                Bounds = this.Bounds,
                HasOverflow = this.HasOverflow,
                Payload = this.Payload,
                Formula = this.Formula,
                Filter = this.Filter,
                CellStyle = this.CellStyle,
                Hyperlink = this.Hyperlink,
            };
        }

        /// <summary>
        /// ReportNumber 0 keeps the name; ReportNumber 3 turns Sales into Sales_Report_3.
        /// </summary>
        public string WithReportSuffix(string name)
        {
            if (this.ReportNumber == 0)
            {
                return name;
            }

            return name + "_Report_" + this.ReportNumber;
        }

        /// <summary>
        /// Builds one level only: this node becomes an EvalNode, and each child with at most one
        /// parent link gets a GroupNode whose RowParent is set when this node is the child's
        /// Leading and ColumnParent when it is the Trailing. Children linked on both sides are
        /// passed over.
        /// </summary>
        internal EvalNode BuildLayoutTree()
        {
            var node = new EvalNode(this);
            foreach (ReportNode child in this.Children)
            {
                if (child.Leading == null || child.Trailing == null)
                {
                    var group = new GroupNode(child);
                    if (child.Leading == this)
                    {
                        group.RowParent = node;
                    }

                    if (child.Trailing == this)
                    {
                        group.ColumnParent = node;
                    }
                }
            }

            return node;
        }

        /// <summary>
        /// For a Parent node, NestedLayout.Start takes the content row count when Direction is None
        /// and the column count otherwise; ContentBounds is set only by ComputeBounds or Clone, so
        /// one of them must run first. Children with at most one parent link become LayoutGroups,
        /// anchored horizontally when this node is their Leading and vertically when it is their
        /// Trailing; with recursive set, each child's own tree is added to its group.
        /// </summary>
        internal TemplateRegion BuildPageTree(bool recursive = false)
        {
            var region = new TemplateRegion(this);
            if (Relation == NodeRelation.Parent)
            {
                if (Direction == ExpansionDirection.None)
                {
                    region.NestedLayout.Start = ContentBounds.RowCount;
                }
                else
                {
                    region.NestedLayout.Start = ContentBounds.ColumnCount;
                }
            }

            foreach (ReportNode child in this.Children)
            {
                if (child.Leading == null || child.Trailing == null)
                {
                    var group = new LayoutGroup(child);
                    if (child.Leading == this)
                    {
                        group.HorizontalAnchor = region;
                    }

                    if (child.Trailing == this)
                    {
                        group.VerticalAnchor = region;
                    }

                    if (recursive)
                    {
                        group.AddChild(child.BuildPageTree(true));
                    }
                }
            }

            return region;
        }

        /// <summary>
        /// Payload, Formula, Filter, CellStyle and Hyperlink below are carried over by Clone;
        /// IsDirty, IsExcluded, IsSubtotal, IsBlank and IsCollapsed are not.
        /// </summary>
        private object payload;

        public object Payload
        {
            get
            {
                return this.payload;
            }

            set
            {
                this.payload = value;
            }
        }

        private bool isDirty;

        public bool IsDirty
        {
            get
            {
                return this.isDirty;
            }

            set
            {
                this.isDirty = value;
            }
        }

        private CellStyleOptions filter;

        public CellStyleOptions Filter
        {
            get
            {
                return this.filter;
            }

            set
            {
                this.filter = value;
            }
        }

        private bool isExcluded;

        public bool IsExcluded
        {
            get
            {
                return this.isExcluded;
            }

            set
            {
                this.isExcluded = value;
            }
        }

        private string formula;

        public string Formula
        {
            get
            {
                return this.formula;
            }

            set
            {
                this.formula = value;
            }
        }

        private bool isSubtotal;

        public bool IsSubtotal
        {
            get
            {
                return this.isSubtotal;
            }

            set
            {
                this.isSubtotal = value;
            }
        }

        private CellStyle cellStyle;

        public CellStyle CellStyle
        {
            get
            {
                return this.cellStyle;
            }

            set
            {
                this.cellStyle = value;
            }
        }

        private bool isBlank;

        public bool IsBlank
        {
            get
            {
                return this.isBlank;
            }

            set
            {
                this.isBlank = value;
            }
        }

        private Hyperlink2 hyperlink;

        public Hyperlink2 Hyperlink
        {
            get
            {
                return this.hyperlink;
            }

            set
            {
                this.hyperlink = value;
            }
        }

        private bool isCollapsed;

        public bool IsCollapsed
        {
            get
            {
                return this.isCollapsed;
            }

            set
            {
                this.isCollapsed = value;
            }
        }
    }
}
