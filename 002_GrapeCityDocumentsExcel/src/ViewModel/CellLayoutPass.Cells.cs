using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The block's cells as views of their own, for an export that places each cell itself (the
    /// HTML export): CellViews the view of each cell that shows something, [column, row] from the block's
    /// top-left corner (null for an empty cell and for the cells of a merged area after its first);
    /// OverflowCells the cells whose text runs on over the empty cells beside them, OverflowEnds the cells such a run
    /// ends in (sheet rows and columns; the value is the column of the run's other end).
    /// </summary>
    internal partial class CellLayoutPass
    {
        private CellView[,] cellViews;
        private CellOverflow overflowStarts;
        private CellOverflow overflowEnds;

        /// <summary>The views of the block's cells, [column - Column, row - Row].</summary>
        public CellView[,] CellViews
        {
            get
            {
                this.BuildCellViews();
                return this.cellViews;
            }
        }

        /// <summary>The cells whose text runs on over their neighbours.</summary>
        public CellOverflow OverflowCells
        {
            get
            {
                this.BuildCellViews();
                return this.overflowStarts;
            }
        }

        /// <summary>The cells where a text that runs on over its neighbours ends.</summary>
        public CellOverflow OverflowEnds
        {
            get
            {
                this.BuildCellViews();
                return this.overflowEnds;
            }
        }

        private void BuildCellViews()
        {
            if (this.cellViews != null)
            {
                return;
            }
            int columns = this.context == null ? 0 : this.lastColumn - this.firstColumn + 1;
            int rows = this.context == null ? 0 : this.lastRow - this.firstRow + 1;
            this.cellViews = new CellView[System.Math.Max(0, columns), System.Math.Max(0, rows)];
            this.overflowStarts = new CellOverflow();
            this.overflowEnds = new CellOverflow();
            if (columns <= 0 || rows <= 0)
            {
                return;
            }
            IWorksheet sheet = this.context.Worksheet;
            HashSet<string> mergesDone = new HashSet<string>();
            for (int r = this.firstRow; r <= this.lastRow; r++)
            {
                for (int c = this.firstColumn; c <= this.lastColumn; c++)
                {
                    IRange cell = sheet.Range[r, c];
                    RectD box = new RectD(0d, 0d, this.columnSizes[c - this.firstColumn], this.rowSizes[r - this.firstRow]);
                    if (cell.MergeCells)
                    {
                        IRange merge = cell.MergeArea;
                        if (!mergesDone.Add(merge.Address))
                        {
                            continue;
                        }
                        cell = sheet.Range[merge.Row, merge.Column];
                        double left = this.PositionOf(merge.Column, false);
                        double top = this.PositionOf(merge.Row, true);
                        box = new RectD(0d, 0d, this.PositionOf(merge.LastColumn + 1, false) - left, this.PositionOf(merge.LastRow + 1, true) - top);
                    }
                    object value = cell.Value;
                    string text = cell.Text;
                    if (value == null && string.IsNullOrEmpty(text))
                    {
                        continue;
                    }
                    BlockCell view = new BlockCell(this, cell, r, c, value);
                    view.Width = box.Width;
                    view.Height = box.Height;
                    // A copy: an export may settle the view's alignment on it.
                    view.Format = this.context.Worksheet.GetCellFormat(cell.Row, cell.Column)?.Clone();
                    view.Text = text;
                    view.HyperlinkAddress = cell.Hyperlinks != null && cell.Hyperlinks.Count > 0 ? cell.Hyperlinks[0].Address : null;
                    if (cell.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        // An indent level is three character widths (as AddText places it).
                        view.TextStart = cell.IndentLevel * 7.5d * this.Zoom;
                    }
                    IOutlineColumn outline = this.context.Worksheet.OutlineColumn;
                    if (outline != null && outline.ColumnIndex == cell.Column)
                    {
                        view.OutlineControls = new CellOutlineControls { HasCheckBox = outline.ShowCheckBox, HasExpandIndicator = outline.ShowIndicator, HasLevelImage = outline.ShowImage };
                    }
                    this.cellViews[c - this.firstColumn, r - this.firstRow] = view;
                    if (!string.IsNullOrEmpty(text) && !cell.WrapText && !cell.MergeCells)
                    {
                        this.AddOverflow(sheet, cell, r, c, value);
                    }
                }
            }
        }

        /// <summary>Notes the run of a text that is not wrapped over the empty cells beside it (as ExtendOverEmptyCells widens it).</summary>
        private void AddOverflow(IWorksheet sheet, IRange cell, int row, int column, object value)
        {
            HorizontalAlignment alignment = cell.HorizontalAlignment;
            if (alignment == HorizontalAlignment.General)
            {
                alignment = value is string || value == null ? HorizontalAlignment.Left
                    : value is bool || value is CalcError ? HorizontalAlignment.Center : HorizontalAlignment.Right;
            }
            int first = column;
            int last = column;
            if (alignment == HorizontalAlignment.Left || alignment == HorizontalAlignment.Center)
            {
                while (last + 1 <= this.lastColumn && IsEmptyCell(sheet, row, last + 1))
                {
                    last++;
                }
            }
            if (alignment == HorizontalAlignment.Right || alignment == HorizontalAlignment.Center)
            {
                while (first - 1 >= this.firstColumn && IsEmptyCell(sheet, row, first - 1))
                {
                    first--;
                }
            }
            if (first == column && last == column)
            {
                return;
            }
            this.overflowStarts.b.ac(new CellRange5(row, column, 1, 1), last != column ? last : first);
            if (last != column)
            {
                this.overflowEnds.b.ac(new CellRange5(row, last, 1, 1), column);
            }
            if (first != column)
            {
                this.overflowEnds.b.ac(new CellRange5(row, first, 1, 1), column);
            }
        }

        /// <summary>The view of one cell of the block: its text laid out in its own box, as the block draws it.</summary>
        private sealed class BlockCell : ValueCell
        {
            private readonly CellLayoutPass owner;
            private readonly IRange cell;
            private readonly int row;
            private readonly int column;

            public BlockCell(CellLayoutPass owner, IRange cell, int row, int column, object value)
                : base(owner.context, owner.settings, value)
            {
                this.owner = owner;
                this.cell = cell;
                this.row = row;
                this.column = column;
            }

            protected override void BuildPage()
            {
                List<RichTextNode> texts = new List<RichTextNode>();
                RectD box = new RectD(0d, 0d, this.Width, this.Height);
                this.owner.AddText(this.owner.context.Worksheet, this.cell, box, box, this.row, this.column, texts);
                this.ModelContent = texts.Count > 0 ? PrintLayoutItems.Group(texts) : null;
            }
        }
    }

    /// <summary>Cells of a sheet with a column each (b: a run of text over its neighbours, the column of its other end).</summary>
    internal sealed class CellOverflow
    {
        public readonly RangeMap<int> b = new RangeMap<int>();
    }
}
