namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The cells of a printed page's region: each cell box at its place (the region's cells, set by the
    /// region), under the sheet's gridlines when the page settings print them (a hairline at every row
    /// and column edge, from the rows' and columns' running offsets).
    /// </summary>
    internal class BodySection : LayoutBase
    {
        private const double GridlineWidth = 0.5;

        private readonly PositionedIndex[] columns;
        private readonly PositionedIndex[] rows;
        private readonly PageSettings pageSettings;

        public BodySection(CellContext context, bool isLeftToRight, PositionedIndex[] columns, PositionedIndex[] rows,
            CellIconRenderer[,] cells, CellRange range, CellRange visibleRange, RectF bounds, PageGrid pageGrid,
            BreakList rowBreaks, BreakList columnBreaks, PageSettings pageSettings, bool fitRows)
        {
            this.columns = columns;
            this.rows = rows;
            this.pageSettings = pageSettings;
            this.l = bounds.jbf;
            this.m = bounds.jbg;
            foreach (CellIconRenderer cell in cells)
            {
                if (cell != null)
                {
                    this.i.Add(cell);
                }
            }
        }

        protected override void BuildLayers()
        {
            if (this.pageSettings == null || !this.pageSettings.PrintGridlines || this.rows.Length == 0 || this.columns.Length == 0)
            {
                return;
            }
            // The closing entry of each axis holds the whole extent.
            double width = this.columns[this.columns.Length - 1].X;
            double height = this.rows[this.rows.Length - 1].X;
            ColorValue color = ColorValue.Black;
            DeferredTransform lines = new DeferredTransform();
            foreach (PositionedIndex row in this.rows)
            {
                lines.Children.Add(new PathShape(new RectF(0d, row.X - GridlineWidth / 2d, width, GridlineWidth), color, null) { IsFilled = true });
            }
            foreach (PositionedIndex column in this.columns)
            {
                lines.Children.Add(new PathShape(new RectF(column.X - GridlineWidth / 2d, 0d, GridlineWidth, height), color, null) { IsFilled = true });
            }
            this.Result = lines;
        }
    }
}

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The pictures (or charts) of a sheet that reach beyond their cells, as a page's region places them:
    /// the items (a) and the set of their indexes (b) a region narrows to the cells it shows.
    /// </summary>
    internal class BreakList
    {
        public System.Collections.Generic.List<OverflowItem> a = new System.Collections.Generic.List<OverflowItem>();

        public IntervalSet<int> b = new IntervalSet<int>();
    }
}
