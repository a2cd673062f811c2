
using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>The lines and labels the parts of a printed page draw.</summary>
    internal static class PrintLayoutItems
    {
        /// <summary>A line of the page.</summary>
        internal static LineShape MakeLine(double x1, double y1, double x2, double y2, ColorValue color, double width, List<double> dashes, RectD? clip)
        {
            LineShape line = new LineShape();
            line.Start = new Point2D(x1, y1);
            line.End = new Point2D(x2, y2);
            line.Width = width;
            line.DashPattern = dashes;
            line.Color = color;
            line.ItemClip = clip;
            line.Box = new RectD(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
            return line;
        }

        /// <summary>A text in one line, centred in its box (the headings' numbers and letters).</summary>
        internal static RichTextRun MakeLabel(string text, RectD box, double fontSize)
        {
            RichTextRun run = new RichTextRun();
            run.Text = text;
            run.Font.Name = CellLayoutPass.DefaultFontName;
            run.FontSize = fontSize;
            run.Color = ColorValue.Black;
            run.LayoutBox = box;
            run.Box = box;
            run.ItemClip = box;
            run.HorizontalAlign = HorizontalAlignment.Center;
            run.VerticalAlign = VerticalAlignment.Center;
            return run;
        }

        /// <summary>The items as one group (the content of a part).</summary>
        internal static RichTextNode Group(List<RichTextNode> items)
        {
            ClippedGroupShape group = new ClippedGroupShape();
            group.f.AddRange(items);
            return group;
        }
    }

    /// <summary>
    /// A printed page of the image export: its parts (i, also sheets: the cells, the headings and the
    /// corner between them), its size (l, m; also pageWidth, pageHeight) and the page settings the
    /// parts were laid out with.
    /// </summary>
    internal class PrintPageModel : ViewModelItem
    {
        public PrintPageModel(PageSettings settings)
        {
            this.Settings = settings;
        }

        public PageSettings Settings { get; }

        public ViewModelItemList sheets => this.Children;

        public double pageWidth
        {
            get { return this.Width; }
            set { this.Width = value; }
        }

        public double pageHeight
        {
            get { return this.Height; }
            set { this.Height = value; }
        }

        /// <summary>The drawing list of the page (Build).</summary>
        public RichTextNode GetSaveObjectPrintDualMode()
        {
            return this.Build();
        }
    }

    /// <summary>
    /// The cells of a block of a sheet (rows Row to LastRow, columns Column to LastColumn) as they are
    /// printed, from the block's top-left corner: each cell's fill, its formatted text in its font,
    /// aligned as the cell says (general: numbers to the right, logical values and errors centred, text
    /// to the left; text that is not wrapped runs on over the empty cells beside it), and its borders;
    /// the gridlines when the page settings print them. A merged area is drawn once over its whole
    /// extent and clipped to the block. Sizes are multiplied by Zoom.
    /// </summary>
    internal partial class CellLayoutPass : ViewModelItem
    {
        internal const string DefaultFontName = "Calibri";
        private const double DefaultFontSize = 11d;

        private readonly bool includeAutoMergedCells;
        private PrintContext context;
        private PageSettings settings;
        private bool printTransparentCell;
        private Dictionary<BorderLineStyle, CustomBorderStyle> borderOptions;
        private int firstRow;
        private int lastRow;
        private int firstColumn;
        private int lastColumn;
        private double[] rowSizes;
        private double[] columnSizes;

        /// <summary>A block that prints merged cells made automatically as merged, or not.</summary>
        public CellLayoutPass(bool includeAutoMergedCells)
        {
            this.includeAutoMergedCells = includeAutoMergedCells;
        }

        /// <summary>The factor sizes and fonts are printed at (1 is 100 %).</summary>
        public double Zoom { get; set; } = 1d;

        /// <summary>The block's first row.</summary>
        public int Row => this.firstRow;

        /// <summary>The block's first column.</summary>
        public int Column => this.firstColumn;

        /// <summary>
        /// Lays out the cells of rows firstRow to lastRow and columns firstColumn to lastColumn of the
        /// print model's sheet with the page settings; printTransparentCell prints fills that are
        /// partly transparent, borderOptions gives border styles other widths. The sheet's drawings
        /// (showDrawingObjects) and form fields (formFields) are layers of their own, not drawn here.
        /// </summary>
        public void LayoutCells(PrintContext context, int firstRow, int firstColumn, int lastRow, int lastColumn, PageSettings settings,
            bool printTransparentCell, bool showDrawingObjects, Dictionary<BorderLineStyle, CustomBorderStyle> borderOptions, bool formFields)
        {
            this.context = context;
            this.context.f = this.includeAutoMergedCells;
            this.settings = settings;
            this.printTransparentCell = printTransparentCell;
            this.borderOptions = borderOptions;
            this.firstRow = firstRow;
            this.lastRow = lastRow;
            this.firstColumn = firstColumn;
            this.lastColumn = lastColumn;
            this.rowSizes = this.Sizes(firstRow, lastRow, true);
            this.columnSizes = this.Sizes(firstColumn, lastColumn, false);
            this.Width = Sum(this.columnSizes);
            this.Height = Sum(this.rowSizes);
            this.MarkDirty();
        }

        public void AddData(PrintContext context, int firstRow, int firstColumn, int lastRow, int lastColumn, PageSettings settings,
            bool printTransparentCell, bool showDrawingObjects, Dictionary<BorderLineStyle, CustomBorderStyle> borderOptions, bool formFields)
        {
            this.LayoutCells(context, firstRow, firstColumn, lastRow, lastColumn, settings, printTransparentCell, showDrawingObjects, borderOptions, formFields);
        }

        /// <summary>The drawing list of the block (Build).</summary>
        public RichTextNode GetPageViewModel()
        {
            return this.Build();
        }

        private double[] Sizes(int start, int end, bool isRow)
        {
            double[] sizes = new double[Math.Max(0, end - start + 1)];
            for (int index = 0; index < sizes.Length; index++)
            {
                sizes[index] = this.GetSize(start + index, isRow);
            }
            return sizes;
        }

        private static double Sum(double[] sizes)
        {
            double total = 0d;
            foreach (double size in sizes)
            {
                total += size;
            }
            return total;
        }

        /// <summary>The height of a row or the width of a column as printed (0 when hidden).</summary>
        private double GetSize(int index, bool isRow)
        {
            PrintGrid grid = this.context.Grid;
            ColumnCellList cells = isRow ? grid.Rows : grid.Columns;
            int position = cells.IndexOf(index);
            if (position < cells.Count && cells[position].Index == index)
            {
                return cells.GetSizeAt(position) * this.Zoom;
            }
            IRangeProvider provider = this.context.Worksheet.Range;
            return (isRow ? provider[index, 0].Height : provider[0, index].Width) * this.Zoom;
        }

        /// <summary>Where a row (or column) starts in the block; before 0 for one before it, past the end for one after it.</summary>
        private double PositionOf(int index, bool isRow)
        {
            int start = isRow ? this.firstRow : this.firstColumn;
            int end = isRow ? this.lastRow : this.lastColumn;
            double[] sizes = isRow ? this.rowSizes : this.columnSizes;
            double position = 0d;
            if (index < start)
            {
                for (int i = index; i < start; i++)
                {
                    position -= this.GetSize(i, isRow);
                }
                return position;
            }
            for (int i = start; i < index && i <= end; i++)
            {
                position += sizes[i - start];
            }
            for (int i = end + 1; i < index; i++)
            {
                position += this.GetSize(i, isRow);
            }
            return position;
        }

        /// <summary>Lays the cells out again (the block's content) when it was changed.</summary>
        protected override void OnUpdate()
        {
            List<RichTextNode> items = new List<RichTextNode>();
            this.LayOut(items);
            this.ModelContent = items.Count > 0 ? PrintLayoutItems.Group(items) : null;
        }

        private void LayOut(List<RichTextNode> items)
        {
            if (this.context == null || this.Width <= 0d || this.Height <= 0d)
            {
                return;
            }
            IWorksheet sheet = this.context.Worksheet;
            RectD block = new RectD(0d, 0d, this.Width, this.Height);
            List<RichTextNode> fills = new List<RichTextNode>();
            List<RichTextNode> gridlines = new List<RichTextNode>();
            List<RichTextNode> texts = new List<RichTextNode>();
            List<RichTextNode> borders = new List<RichTextNode>();
            HashSet<string> mergesDone = new HashSet<string>();
            ColorValue gridlineColor = ColorValue.FromRgb(0xD9, 0xD9, 0xD9);
            double y = 0d;
            for (int r = this.firstRow; r <= this.lastRow; r++)
            {
                double rowHeight = this.rowSizes[r - this.firstRow];
                double x = 0d;
                for (int c = this.firstColumn; c <= this.lastColumn; c++)
                {
                    double columnWidth = this.columnSizes[c - this.firstColumn];
                    RectD box = new RectD(x, y, columnWidth, rowHeight);
                    x += columnWidth;
                    if (rowHeight <= 0d || columnWidth <= 0d)
                    {
                        continue;
                    }
                    if (this.settings.PrintGridlines && !this.settings.Draft)
                    {
                        gridlines.Add(PrintLayoutItems.MakeLine(box.Right, box.Top, box.Right, box.Bottom, gridlineColor, 0.5d, null, block));
                        gridlines.Add(PrintLayoutItems.MakeLine(box.Left, box.Bottom, box.Right, box.Bottom, gridlineColor, 0.5d, null, block));
                    }
                    IRange cell = sheet.Range[r, c];
                    if (!this.settings.Draft)
                    {
                        this.AddBorders(cell, cell.MergeCells ? cell.MergeArea : null, box, block, borders);
                    }
                    IRange target = cell;
                    RectD area = box;
                    if (cell.MergeCells)
                    {
                        // A merged area is drawn once, from the first of its cells in the block, over
                        // its whole extent; the block clips what lies on other pages.
                        IRange merge = cell.MergeArea;
                        if (!mergesDone.Add(merge.Address))
                        {
                            continue;
                        }
                        target = sheet.Range[merge.Row, merge.Column];
                        double left = this.PositionOf(merge.Column, false);
                        double top = this.PositionOf(merge.Row, true);
                        area = new RectD(left, top, this.PositionOf(merge.LastColumn + 1, false) - left, this.PositionOf(merge.LastRow + 1, true) - top);
                    }
                    if (!this.settings.Draft)
                    {
                        this.AddFill(target, area, block, fills);
                    }
                    this.AddText(sheet, target, area, block, r, c, texts);
                }
                y += rowHeight;
            }
            items.AddRange(fills);
            items.AddRange(gridlines);
            items.AddRange(texts);
            items.AddRange(borders);
        }

        private void AddFill(IRange cell, RectD box, RectD clip, List<RichTextNode> fills)
        {
            IInterior interior = cell.Interior;
            if (interior == null || interior.Pattern == Pattern.None || interior.Pattern == Pattern.Automatic || this.settings.BlackAndWhite)
            {
                return;
            }
            System.Drawing.Color color = interior.Color;
            if (color.A == 0 || (color.A < 255 && !this.printTransparentCell))
            {
                return;
            }
            RectangleShape fill = new RectangleShape(box, (ColorValue)color, clip);
            // The fill's own alpha is drawn.
            fill.UseColorAlpha = true;
            fills.Add(fill);
        }

        private void AddText(IWorksheet sheet, IRange cell, RectD box, RectD block, int row, int column, List<RichTextNode> texts)
        {
            string text = cell.Text;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            object value = cell.Value;
            if (value is CalcError && this.settings.PrintErrors != PrintErrors.Displayed)
            {
                // An error prints as the page setup says, as the sheet's print region gives it: blank, "--" or #N/A.
                text = this.settings.PrintErrors == PrintErrors.Blank ? string.Empty : this.settings.PrintErrors == PrintErrors.Dash ? "--" : "#N/A";
                if (text.Length == 0)
                {
                    return;
                }
            }
            HorizontalAlignment alignment = cell.HorizontalAlignment;
            if (alignment == HorizontalAlignment.General)
            {
                if (value is bool || value is CalcError)
                {
                    alignment = HorizontalAlignment.Center;
                }
                else if (value is double || value is int || value is long || value is float || value is decimal || value is DateTime || value is TimeSpan)
                {
                    alignment = HorizontalAlignment.Right;
                }
                else
                {
                    alignment = HorizontalAlignment.Left;
                }
            }
            bool wrap = cell.WrapText;
            RectD textBox = box;
            if (!wrap && !cell.MergeCells)
            {
                textBox = this.ExtendOverEmptyCells(sheet, box, row, column, alignment);
            }
            // An indent level is three character widths (a character of the default font is about 7.5 pt wide at 11 pt).
            double indent = cell.IndentLevel * 7.5d * this.Zoom;
            if (indent > 0d && alignment == HorizontalAlignment.Left)
            {
                textBox.X += indent;
                textBox.Width = Math.Max(0d, textBox.Width - indent);
            }
            else if (indent > 0d && alignment == HorizontalAlignment.Right)
            {
                textBox.Width = Math.Max(0d, textBox.Width - indent);
            }
            // The text keeps a small padding inside its cell, as a sheet shows it.
            double padding = Math.Min(1.5d * this.Zoom, textBox.Width / 4d);
            textBox.X += padding;
            textBox.Width = Math.Max(0d, textBox.Width - 2d * padding);

            IFont font = cell.Font;
            RichTextRun run = new RichTextRun();
            run.Text = text;
            run.Font.Name = string.IsNullOrEmpty(font?.Name) ? DefaultFontName : font.Name;
            run.Font.Bold = font != null && font.Bold;
            run.Font.Italic = font != null && font.Italic;
            run.Font.Underline = font != null ? font.Underline : UnderlineType.None;
            run.Font.Strikethrough = font != null && font.Strikethrough;
            run.FontSize = (font != null && font.Size > 0d ? font.Size : DefaultFontSize) * this.Zoom;
            // The colour as the cell shows it: its number format's colour ([Red]) over the font's.
            System.Drawing.Color textColor = cell.DisplayFormat.Font.Color;
            run.Color = this.settings.BlackAndWhite || font == null ? ColorValue.Black : ColorValue.FromRgb(textColor.R, textColor.G, textColor.B);
            run.LayoutBox = textBox;
            run.Box = textBox;
            // The text is drawn within its cells (its own and those it runs over), within the block.
            double clipLeft = Math.Max(block.X, Math.Min(box.X, textBox.X));
            double clipRight = Math.Min(block.Right, Math.Max(box.Right, textBox.Right));
            double clipTop = Math.Max(block.Y, box.Y);
            double clipBottom = Math.Min(block.Bottom, box.Bottom);
            run.ItemClip = new RectD(clipLeft, clipTop, Math.Max(0d, clipRight - clipLeft), Math.Max(0d, clipBottom - clipTop));
            run.Wrap = wrap;
            run.ShrinkToFit = cell.ShrinkToFit;
            run.HorizontalAlign = alignment;
            run.VerticalAlign = cell.VerticalAlignment;
            // A cell's text turns up by 1 to 90 degrees and down by -1 to -90 (drawn as 91 to 180), or
            // stands stacked (255).
            int orientation = cell.Orientation;
            run.Rotation = orientation < 0 && orientation >= -90 ? 90 - orientation : orientation;
            texts.Add(run);
        }

        /// <summary>
        /// The cell's box widened over the empty cells of the block its text runs into: to the right
        /// for left-aligned text, to the left for right-aligned, as far on both sides for centred.
        /// </summary>
        private RectD ExtendOverEmptyCells(IWorksheet sheet, RectD box, int row, int column, HorizontalAlignment alignment)
        {
            double leftEdge = box.X;
            double rightEdge = box.Right;
            if (alignment == HorizontalAlignment.Left || alignment == HorizontalAlignment.Center)
            {
                for (int c = column + 1; c <= this.lastColumn && IsEmptyCell(sheet, row, c); c++)
                {
                    rightEdge += this.columnSizes[c - this.firstColumn];
                }
            }
            if (alignment == HorizontalAlignment.Right || alignment == HorizontalAlignment.Center)
            {
                for (int c = column - 1; c >= this.firstColumn && IsEmptyCell(sheet, row, c); c--)
                {
                    leftEdge -= this.columnSizes[c - this.firstColumn];
                }
            }
            if (alignment == HorizontalAlignment.Center)
            {
                double half = Math.Min(box.X - leftEdge, rightEdge - box.Right);
                leftEdge = box.X - half;
                rightEdge = box.Right + half;
            }
            return new RectD(leftEdge, box.Y, rightEdge - leftEdge, box.Height);
        }

        private static bool IsEmptyCell(IWorksheet sheet, int row, int column)
        {
            IRange cell = sheet.Range[row, column];
            return cell.Value == null && !cell.MergeCells;
        }

        /// <summary>A cell's border lines; in a merged area (merge) only those on the area's outline.</summary>
        private void AddBorders(IRange cell, IRange merge, RectD box, RectD clip, List<RichTextNode> borders)
        {
            IBorders edges = cell.Borders;
            if (edges == null)
            {
                return;
            }
            this.AddEdge(merge == null || cell.Row == merge.Row ? edges[BordersIndex.EdgeTop] : null, box.Left, box.Top, box.Right, box.Top, clip, borders);
            this.AddEdge(merge == null || cell.Row == merge.LastRow ? edges[BordersIndex.EdgeBottom] : null, box.Left, box.Bottom, box.Right, box.Bottom, clip, borders);
            this.AddEdge(merge == null || cell.Column == merge.Column ? edges[BordersIndex.EdgeLeft] : null, box.Left, box.Top, box.Left, box.Bottom, clip, borders);
            this.AddEdge(merge == null || cell.Column == merge.LastColumn ? edges[BordersIndex.EdgeRight] : null, box.Right, box.Top, box.Right, box.Bottom, clip, borders);
            this.AddEdge(edges[BordersIndex.DiagonalDown], box.Left, box.Top, box.Right, box.Bottom, clip, borders);
            this.AddEdge(edges[BordersIndex.DiagonalUp], box.Left, box.Bottom, box.Right, box.Top, clip, borders);
        }

        private void AddEdge(IBorder border, double x1, double y1, double x2, double y2, RectD clip, List<RichTextNode> borders)
        {
            if (border == null || border.LineStyle == BorderLineStyle.None)
            {
                return;
            }
            BorderLineStyle style = border.LineStyle;
            double width = GetBorderWidth(style);
            CustomBorderStyle custom;
            if (this.borderOptions != null && this.borderOptions.TryGetValue(style, out custom) && custom != null)
            {
                width = custom.BorderWidth;
            }
            ColorValue color = this.settings.BlackAndWhite ? ColorValue.Black : ColorValue.FromRgb(border.Color.R, border.Color.G, border.Color.B);
            // The clip is widened by the line's width so that a border on the block's edge is drawn whole.
            RectD lineClip = new RectD(clip.X - width, clip.Y - width, clip.Width + 2d * width, clip.Height + 2d * width);
            if (style == BorderLineStyle.Double)
            {
                // Two thin lines, one on each side of the edge.
                double dx = y1 == y2 ? 0d : width / 3d;
                double dy = y1 == y2 ? width / 3d : 0d;
                borders.Add(PrintLayoutItems.MakeLine(x1 - dx, y1 - dy, x2 - dx, y2 - dy, color, width / 3d, null, lineClip));
                borders.Add(PrintLayoutItems.MakeLine(x1 + dx, y1 + dy, x2 + dx, y2 + dy, color, width / 3d, null, lineClip));
                return;
            }
            borders.Add(PrintLayoutItems.MakeLine(x1, y1, x2, y2, color, width, GetDashes(style), lineClip));
        }

        /// <summary>The width of a border line of a style (points).</summary>
        private static double GetBorderWidth(BorderLineStyle style)
        {
            switch (style)
            {
                case BorderLineStyle.Hair:
                    return 0.25d;
                case BorderLineStyle.Medium:
                case BorderLineStyle.MediumDashed:
                case BorderLineStyle.MediumDashDot:
                case BorderLineStyle.MediumDashDotDot:
                case BorderLineStyle.SlantDashDot:
                    return 1.5d;
                case BorderLineStyle.Thick:
                case BorderLineStyle.Double:
                    return 2.25d;
                default:
                    return 0.75d;
            }
        }

        /// <summary>The dashes of a border style, in line widths (null for a solid line).</summary>
        private static List<double> GetDashes(BorderLineStyle style)
        {
            switch (style)
            {
                case BorderLineStyle.Dotted:
                case BorderLineStyle.Hair:
                    return new List<double> { 1d, 1d };
                case BorderLineStyle.Dashed:
                case BorderLineStyle.MediumDashed:
                    return new List<double> { 3d, 1d };
                case BorderLineStyle.DashDot:
                case BorderLineStyle.MediumDashDot:
                case BorderLineStyle.SlantDashDot:
                    return new List<double> { 3d, 1d, 1d, 1d };
                case BorderLineStyle.DashDotDot:
                case BorderLineStyle.MediumDashDotDot:
                    return new List<double> { 3d, 1d, 1d, 1d, 1d, 1d };
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// The row numbers printed beside a page's cells (Width wide), one box a row from the top, at the
    /// rows' printed heights; the cells start below the column letters (Top).
    /// </summary>
    internal class RowBand : ViewModelItem
    {
        private const double FontSize = 10d;
        private ColumnCell[] rows = new ColumnCell[0];

        public void Layout(PrintContext context, ColumnCell[] rows, double width)
        {
            this.rows = rows ?? new ColumnCell[0];
            double height = 0d;
            foreach (ColumnCell row in this.rows)
            {
                height += row.Size;
            }
            this.Width = width;
            this.Height = height;
            this.MarkDirty();
        }

        public void a(PrintContext context, ColumnCell[] rows, double width)
        {
            this.Layout(context, rows, width);
        }

        protected override void OnUpdate()
        {
            List<RichTextNode> items = new List<RichTextNode>();
            ColorValue lineColor = ColorValue.FromRgb(0x9B, 0x9B, 0x9B);
            double y = 0d;
            foreach (ColumnCell row in this.rows)
            {
                if (row.Size > 0d)
                {
                    RectD box = new RectD(0d, y, this.Width, row.Size);
                    items.Add(PrintLayoutItems.MakeLabel((row.Index + 1).ToString(CultureInfo.InvariantCulture), box, FontSize));
                    items.Add(new RectangleShape2(box, lineColor, 0.5d));
                }
                y += row.Size;
            }
            this.ModelContent = items.Count > 0 ? PrintLayoutItems.Group(items) : null;
        }
    }

    /// <summary>
    /// The column letters printed above a page's cells (Height high), one box a column from the left,
    /// at the columns' printed widths; the cells start beside the row numbers (Left). In draft the
    /// boxes are left out.
    /// </summary>
    internal class ColumnBand : ViewModelItem
    {
        private const double FontSize = 10d;
        private ColumnCell[] columns = new ColumnCell[0];
        private bool draft;

        public void a(PrintContext context, ColumnCell[] columns, double height, bool draft)
        {
            this.columns = columns ?? new ColumnCell[0];
            this.draft = draft;
            double width = 0d;
            foreach (ColumnCell column in this.columns)
            {
                width += column.Size;
            }
            this.Width = width;
            this.Height = height;
            this.MarkDirty();
        }

        protected override void OnUpdate()
        {
            List<RichTextNode> items = new List<RichTextNode>();
            ColorValue lineColor = ColorValue.FromRgb(0x9B, 0x9B, 0x9B);
            double x = 0d;
            foreach (ColumnCell column in this.columns)
            {
                if (column.Size > 0d)
                {
                    RectD box = new RectD(x, 0d, column.Size, this.Height);
                    items.Add(PrintLayoutItems.MakeLabel(ColumnName(column.Index), box, FontSize));
                    if (!this.draft)
                    {
                        items.Add(new RectangleShape2(box, lineColor, 0.5d));
                    }
                }
                x += column.Size;
            }
            this.ModelContent = items.Count > 0 ? PrintLayoutItems.Group(items) : null;
        }

        /// <summary>The letters of a column (0 is A, 26 is AA).</summary>
        internal static string ColumnName(int column)
        {
            string name = string.Empty;
            int index = column + 1;
            while (index > 0)
            {
                name = (char)('A' + (index - 1) % 26) + name;
                index = (index - 1) / 26;
            }
            return name;
        }
    }

    /// <summary>The box where the row numbers meet the column letters (Width by Height).</summary>
    internal class CornerBand : ViewModelItem
    {
        protected override void OnUpdate()
        {
            this.ModelContent = this.Width > 0d && this.Height > 0d
                ? new RectangleShape2(new RectD(0d, 0d, this.Width, this.Height), ColorValue.FromRgb(0x9B, 0x9B, 0x9B), 0.5d)
                : null;
        }
    }
}
