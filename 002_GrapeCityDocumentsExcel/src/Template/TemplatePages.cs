using System.Collections.Generic;
using System.Threading;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// One sheet of a template's output: the whole expanded sheet (SheetTemplateWriter) or one
    /// page of it when the template paginates (SheetPageRoot). The processor orders the output
    /// sheets by their source sheet, names them, lets each recalculate its page formulas with all
    /// pages known (NotifyParent), and writes each onto its sheet.
    /// </summary>
    internal interface CalcContext
    {
        Worksheet3 SourceSheet { get; }

        string SourceName { get; }

        string TargetName { get; set; }

        void NotifyParent(IList<CalcContext> pages);

        void WriteToSheet(Worksheet3 sheet, ParserOptions options, bool copyFeatures, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A cell of a page: the template element and the expanded region it shows, where it lands on
    /// the page (Row, Column and its spans), the style it keeps, and the page it is on. A region
    /// clipped by the page edge that is neither merged nor repeated is written blank. A page's
    /// cells hang under its root node.
    /// </summary>
    internal class PageTreeNode : LayoutItem2
    {
        public PageTreeNode(ReportNode element)
        {
            this.Element = element;
            this.StyleIndex = -1;
            this.RowSpan = 1;
            this.ColumnSpan = 1;
        }

        public ReportNode Element { get; }

        public TemplateRegion Region { get; set; }

        public int StyleIndex { get; set; }

        public bool IsBlank { get; set; }

        public int Row { get; set; }

        public int Column { get; set; }

        public int RowSpan { get; set; }

        public int ColumnSpan { get; set; }

        public int PageIndex { get; set; }

        public List<PageTreeNode> Children { get; } = new List<PageTreeNode>();
    }

    /// <summary>
    /// One page of a paginated template sheet: the cells of the writer's output that fall on the
    /// page (a band of rows by a band of columns, or the groups that fit the page), renumbered from
    /// the page's top-left cell. It writes those cells, their styles and merges onto its own sheet.
    /// </summary>
    internal class SheetPageRoot : CalcContext
    {
        private readonly SheetTemplateWriter writer;

        public SheetPageRoot(SheetTemplateWriter writer, CellRefSet rows, CellRefSet columns, List<PageTreeNode> nodes)
        {
            this.writer = writer;
            this.Root = new PageTreeNode(writer.RootNode.Element) { Region = writer.RootNode };
            this.Root.Children.AddRange(nodes);
        }

        public SheetPageRoot(SheetTemplateWriter writer, List<TemplateRegion> regions)
        {
            this.writer = writer;
            this.Root = new PageTreeNode(writer.RootNode.Element) { Region = writer.RootNode };
            foreach (TemplateRegion region in regions)
            {
                this.Root.Children.Add(new PageTreeNode(region.Element)
                {
                    Region = region,
                    Row = region.Row,
                    Column = region.Column,
                    RowSpan = region.RowSpan,
                    ColumnSpan = region.ColumnSpan
                });
            }
        }

        public PageTreeNode Root { get; }

        public Worksheet3 SourceSheet => this.writer.SourceSheet;

        public string SourceName => this.writer.SourceName;

        /// <summary>The name of the page's sheet: the writer's until the processor names the pages (name_PageN).</summary>
        public string TargetName
        {
            get { return this.targetName ?? this.writer.TargetName; }
            set { this.targetName = value; }
        }

        private string targetName;

        /// <summary>Numbers the page's cells with the page's place among all pages, then recalculates the page formulas of a visible root.</summary>
        public void NotifyParent(IList<CalcContext> pages)
        {
            int index = pages.IndexOf(this);
            SetPageIndex(this.Root, index);
            CountPages(pages);
            if (this.writer.RootNode != null && this.writer.RootNode.Element.IsVisible)
            {
                this.writer.RootNode.Recalculate(this, pages);
            }
        }

        /// <summary>Each binding of this page's cells gets the number of pages that show a cell of it, and of the pages split from its sheet.</summary>
        private void CountPages(IList<CalcContext> pages)
        {
            Dictionary<EvalNode, int> printed = new Dictionary<EvalNode, int>();
            int sheetPages = 0;
            foreach (CalcContext page in pages)
            {
                SheetPageRoot root = page as SheetPageRoot;
                if (root == null)
                {
                    continue;
                }
                if (object.ReferenceEquals(root.writer, this.writer))
                {
                    sheetPages++;
                }
                HashSet<EvalNode> bindings = new HashSet<EvalNode>();
                foreach (PageTreeNode node in root.Root.Children)
                {
                    if (node.Region != null && node.Region.Binding != null && bindings.Add(node.Region.Binding))
                    {
                        int count;
                        printed.TryGetValue(node.Region.Binding, out count);
                        printed[node.Region.Binding] = count + 1;
                    }
                }
            }
            foreach (PageTreeNode node in this.Root.Children)
            {
                if (node.Region != null && node.Region.Binding != null)
                {
                    node.Region.Binding.PrintPageCount = printed[node.Region.Binding];
                    node.Region.Binding.PageCount = sheetPages;
                }
            }
        }

        private static void SetPageIndex(PageTreeNode node, int index)
        {
            node.PageIndex = index;
            foreach (PageTreeNode child in node.Children)
            {
                SetPageIndex(child, index);
            }
        }

        public void WriteToSheet(Worksheet3 sheet, ParserOptions options, bool copyFeatures, CancellationToken cancellationToken)
        {
            TemplateSpread.TemplateContext context = new TemplateSpread.TemplateContext(sheet.Workbook as SpreadsheetDocument, options.PreserveStyles);
            TemplateSpread.TemplateRegion target = context.Regions.Add(sheet.Name);
            target.SourceSheet = this.SourceSheet as Worksheet2;
            target.TargetSheet = sheet as Worksheet2;
            List<CellRange5> merges = new List<CellRange5>();
            foreach (PageTreeNode node in this.Root.Children)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (!node.IsBlank && node.Region != null)
                {
                    target.SetDataValue(node.Row, node.Column, node.Region.Content);
                }
                if (node.StyleIndex >= 0)
                {
                    target.ShiftData(node.Row, node.Column, node.StyleIndex);
                }
                if (node.RowSpan > 1 || node.ColumnSpan > 1)
                {
                    merges.Add(new CellRange5(node.Row, node.Column, node.RowSpan, node.ColumnSpan));
                }
            }
            target.Detach((Worksheet2)sheet);
            if (merges.Count > 0)
            {
                ((Worksheet2)sheet).Merge(merges);
            }
        }
    }
}
