/*
 * Draws a selection highlight for the worksheet's current selection. On each update it takes the
 * first selected cell range and the active cell and gets their bounds from the grid. It shifts
 * both so the view range's top-left becomes the origin. It then builds a clipped group with a
 * black outer frame, a white inner frame and translucent grey strips covering the selection except
 * the active cell, and sets that group as ModelContent.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class SelectionOverlay : ViewModelItem
    {
        private readonly PrintContext context;

        private CellRange5 selectionRange;

        private CellRange5 viewRange;

        private readonly bool useMergedActiveCell;

        public SelectionOverlay(PrintContext context, bool useMergedActiveCell, CellRange5 selectionRange, CellRange5 viewRange)
        {
            this.useMergedActiveCell = useMergedActiveCell;
            this.HitTestVisible = false;
            this.IsGrouped = true;
            this.context = context;
            this.selectionRange = selectionRange;
            this.viewRange = viewRange;
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            // Only the selection's first cell range is outlined.
            CellRange5 selection = ((RangeImpl)this.context.Worksheet.Selection).CellRanges[0];
            RectD selectionRect = this.context.Grid.GetRangeBounds(selection);
            RectD activeCellRect = this.context.Grid.GetCellBounds(this.context.Worksheet.ActiveCell.Row, this.context.Worksheet.ActiveCell.Column, this.useMergedActiveCell);
            double offsetX = this.context.Grid.Columns.GetOffset(this.viewRange.Column);
            double offsetY = this.context.Grid.Rows.GetOffset(this.viewRange.Row);
            // Shifting by the offsets of the view range's first column and row makes coordinates
            // relative to the view; e.g. a view whose first column sits at offset 120 moves a
            // selection edge at 150 to 30.
            selectionRect.Move(-offsetX, -offsetY);
            activeCellRect.Move(-offsetX, -offsetY);
            ClippedGroupShape group = new ClippedGroupShape();
            // The inflate steps are cumulative: +0.5 for the black frame, then −1.5 (net −1) for
            // the white frame, then −0.5 (net −1.5) for the shaded area, so the shading sits
            // inside both frames.
            selectionRect.Inflate(0.5);
            group.Shapes.Add(new RectangleShape2(selectionRect, ArgbColor.Black, 2));
            selectionRect.Inflate(-1.5);
            group.Shapes.Add(new RectangleShape2(selectionRect, ArgbColor.White, 1));
            selectionRect.Inflate(-0.5);
            activeCellRect.Inflate(-0.5);
            // The active cell, inset by 0.5, is clipped to the shaded area so no strip computed
            // from it can extend outside that area.
            activeCellRect = activeCellRect.Intersect(selectionRect);
            ArgbColor shadeColor = ArgbColor.FromArgb(128, 128, 128, 128);
            // Left and right strips span the full selection height, while top and bottom strips
            // span only the active cell's width. Together the four pieces cover the selection
            // except the active cell without overlapping; e.g. a selection at x 0–100 with the
            // active cell at x 40–60 gives side strips 40 wide and top and bottom strips 20 wide.
            if (activeCellRect.Left > selectionRect.Left)
            {
                RectD leftRect = new RectD(selectionRect.Left, selectionRect.Top, activeCellRect.Left - selectionRect.Left, selectionRect.Height);
                group.Shapes.Add(new RectangleShape(leftRect, shadeColor, null));
            }
            if (activeCellRect.Right < selectionRect.Right)
            {
                RectD rightRect = new RectD(activeCellRect.Right, selectionRect.Top, selectionRect.Right - activeCellRect.Right, selectionRect.Height);
                group.Shapes.Add(new RectangleShape(rightRect, shadeColor, null));
            }
            if (activeCellRect.Top > selectionRect.Top)
            {
                RectD topRect = new RectD(activeCellRect.Left, selectionRect.Top, activeCellRect.Width, activeCellRect.Top - selectionRect.Top);
                group.Shapes.Add(new RectangleShape(topRect, shadeColor, null));
            }
            if (activeCellRect.Bottom < selectionRect.Bottom)
            {
                RectD bottomRect = new RectD(activeCellRect.Left, activeCellRect.Bottom, activeCellRect.Width, selectionRect.Bottom - activeCellRect.Bottom);
                group.Shapes.Add(new RectangleShape(bottomRect, shadeColor, null));
            }
            this.ModelContent = group;
        }
    }
}
