/*
 * Builds the printable layout for one rectangular block of sheet cells. Initialize stores the
 * context and settings and turns the inclusive start and end indexes into a CellRange. It takes l
 * and m from the block's bounds, then calls LoadAxisItems and BuildLayers in that order, because
 * the layers need the position arrays. LoadAxisItems builds arrays of running offsets along both
 * axes of the visible part of the block. BuildLayers turns each page-grid entry into a cell
 * renderer through CreateCell and FormatCellText, then stacks background, body, header, border,
 * optional selection and footer layers into the inherited i list. The remaining methods turn
 * numbers into text that fits a character budget derived from column width.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// 创建整个打印预览内部要打印的对象。
    /// </summary>
    internal class PrintRegion : LayoutBase
    {
        #region Field Access

        /// <summary>
        /// Each axis array holds one entry per visible index plus one closing entry, whose X is the
        /// total of all Y values. Both arrays are passed to the body, header and border layers.
        /// </summary>
        private PositionedIndex[] secondAxisItems;
        private PositionedIndex[] firstAxisItems;

        /// <summary>
        /// One renderer per grid position; slots with no page-grid entry stay null.
        /// </summary>
        private CellIconRenderer[,] cells;//cell数组
        private CellContext context;
        private CellRange range;//要显示的区域
        /// <summary>
        /// The part of range returned by h on the sheet model. The axis arrays and the cell grid
        /// are sized from it.
        /// </summary>
        private CellRange visibleRange;

        /// <summary>
        /// Block rectangle from the sheet model. Its jbf and jbg become l and m, and cell
        /// rectangles are moved by minus its jbd and jbe.
        /// </summary>
        private RectF bounds;

        /// <summary>
        /// Taken from the sheet model in Initialize. Their a lists supply the items picked in
        /// BuildLayers.
        /// </summary>
        private BreakList rowBreaks;
        private BreakList columnBreaks;

        private PageSettings pageSettings;
        private bool fitRows;//是否满足指定单行显示数据的打印页数
        private bool shouldLoadCell;

        ICellRenderer Renderer
        {
            get { return context.g.e; }
        }

        public bool IsEnabled { get; set; }

        WorkbookContext Workbook
        {
            get { return context.h; }
        }

        private bool isLeftToRight;

        private static readonly ILogger logger = AppLogger.CreateLogger<PrintRegion>();

        #endregion Field Access

        #region Property Access
        /// <summary>
        /// cell集
        /// </summary>
        internal CellIconRenderer[,] Cells
        {
            // Stays null until Initialize has run BuildLayers.
            get { return cells; }
        }
        internal BreakList RowBreaks
        {
            get { return rowBreaks; }
        }
        internal BreakList ColumnBreaks
        {
            get { return columnBreaks; }
        }

        #endregion Property Access

        /// <summary>
        /// 构造方法
        /// </summary>
        public PrintRegion(bool isLeftToRight)
        {
            this.isLeftToRight = isLeftToRight;
        }
        /// <summary>
        /// 分页数据处理
        /// </summary>
        /// <param name="context">Workbookviewmodel</param>
        /// <param name="startRow">开始行</param>
        /// <param name="startColumn">开始列</param>
        /// <param name="endRow">结束行</param>
        /// <param name="endColumn">结束列</param>
        /// <param name="settings">页设置信息</param>
        /// <param name="fitRows">是否满足指定单行显示数据的打印页数</param>
        /// <param name="drawPageElements">是否输出页背景和页脚</param>
        /// <param name="customBorderStyles">线样式</param>
        /// <param name="shouldLoadCell">是否加载单元格</param>
        public void Initialize(CellContext context, int startRow, int startColumn, int endRow, int endColumn, PageSettings settings, bool fitRows, bool drawPageElements = true, Dictionary<BorderLineStyle, CustomBorderStyle> customBorderStyles = null, bool shouldLoadCell = false)
        {
            // Context, settings and fitRows are stored first because LoadAxisItems and BuildLayers
            // read them.
            this.context = context;
            pageSettings = settings;
            this.fitRows = fitRows;

            // End indexes are inclusive, so rows 10 to 14 give a row count of 5.
            range = new CellRange(startRow, startColumn, endRow - startRow + 1, endColumn - startColumn + 1);
            bounds = this.context.i.m(range);
            rowBreaks = this.context.i.q;
            columnBreaks = this.context.i.r;

            this.shouldLoadCell = shouldLoadCell;

            l = bounds.jbf;
            m = bounds.jbg;

            // LoadAxisItems must run before BuildLayers, which reads visibleRange and hands the
            // axis arrays to the layers.
            LoadAxisItems();
            BuildLayers(drawPageElements, customBorderStyles);
        }

        private void LoadAxisItems()
        {
            SheetModel shapesLayout = context.i;
            visibleRange = shapesLayout.h(range);

            // One slot more than the visible count; the last slot receives only an X.
            firstAxisItems = new PositionedIndex[visibleRange.i + 1];
            // For each slot except the last, the int array fills Index and the double array fills
            // Y, over the span from g to g + i - 1.
            int[] toByte = shapesLayout.m.h(visibleRange.g, visibleRange.g + visibleRange.i - 1);
            double[] toDouble = shapesLayout.m.i(visibleRange.g, visibleRange.g + visibleRange.i - 1);
            for (int Index = 0; Index < firstAxisItems.Length; Index++)
            {
                if (Index < firstAxisItems.Length - 1)
                {
                    firstAxisItems[Index].Index = toByte[Index];
                    firstAxisItems[Index].Y = toDouble[Index];
                }
                if (Index == 0)
                {
                    firstAxisItems[Index].X = 0;
                }
                else
                {
                    // X is a running total of the previous Y values. Sizes 20, 15 and 30 give X =
                    // 0, 20, 35, 65, where the last value is the full extent.
                    firstAxisItems[Index].X = firstAxisItems[Index - 1].X + firstAxisItems[Index - 1].Y;
                }
            }

            // The second axis is built the same way, from n, visibleRange.h and visibleRange.j.
            secondAxisItems = new PositionedIndex[visibleRange.j + 1];
            toByte = shapesLayout.n.h(visibleRange.h, visibleRange.h + visibleRange.j - 1);
            toDouble = shapesLayout.n.i(visibleRange.h, visibleRange.h + visibleRange.j - 1);
            for (int Index = 0; Index < secondAxisItems.Length; Index++)
            {
                if (Index < secondAxisItems.Length - 1)
                {
                    secondAxisItems[Index].Index = toByte[Index];
                    secondAxisItems[Index].Y = toDouble[Index];
                }
                if (Index == 0)
                {
                    secondAxisItems[Index].X = 0;
                }
                else
                {
                    secondAxisItems[Index].X = secondAxisItems[Index - 1].X + secondAxisItems[Index - 1].Y;
                }
            }
        }

        private void BuildLayers(bool drawPageElements = true, Dictionary<BorderLineStyle, CustomBorderStyle> customBorderStyles = null)
        {
            // Page grid for the whole range, holding the per-cell entries used below. The last
            // argument is true only when the renderer's p is Pdf.
            PageGrid pageGrid = Workbook.ar(range, isLeftToRight, pageSettings.PrintGridlines, pageSettings.BlackAndWhite, pageSettings.Draft, Renderer.p == OutputFormat.Pdf);

            List<OverflowItem> images = new List<OverflowItem>();
            // Items come from rowBreaks.a only at the indexes left after ah(visibleRange). An l
            // result leaves images empty.
            IntervalSet<int> imageIndexes = rowBreaks.b.au();
            imageIndexes.ah(visibleRange);
            if (!imageIndexes.l)
            {
                foreach (int idx in imageIndexes.e())
                {
                    images.Add(rowBreaks.a[idx]);
                }
            }

            // Same selection from columnBreaks. These items go only to HeaderSection, while the
            // images are also written into the entries.
            List<OverflowItem> charts = new List<OverflowItem>();
            IntervalSet<int> chartIndexes = columnBreaks.b.au();
            chartIndexes.ah(visibleRange);
            if (!chartIndexes.l)
            {
                foreach (int idx in chartIndexes.e())
                {
                    charts.Add(columnBreaks.a[idx]);
                }
            }

            // Built from the range's start with visibleRange.i + 1 and visibleRange.j + 1. The
            // cell grid then takes one less than each of its j and i.
            CellRange cellRange = new CellRange(range.g, range.h, visibleRange.i + 1, visibleRange.j + 1);
            cells = new CellIconRenderer[cellRange.j - 1, cellRange.i - 1];

            CellEntry2[,] entries = pageGrid.c;
            // Each image item is stored in column f - visibleRange.g, with its row clamped. An
            // item before visibleRange.h goes to row 0, one at or after visibleRange.q goes to row
            // visibleRange.j - 1, and others go to g - visibleRange.h. For example, with h = 10, g
            // = 4 lands in row 0 and g = 12 in row 2.
            foreach (OverflowItem item in images)
            {
                if (item.g < visibleRange.h)
                {
                    entries[0, item.f - visibleRange.g].t = item;
                }
                else if (item.g >= visibleRange.q)
                {
                    entries[visibleRange.j - 1, item.f - visibleRange.g].t = item;
                }
                else
                {
                    entries[item.g - visibleRange.h, item.f - visibleRange.g].t = item;
                }
            }

            // Clearing first makes a repeated Initialize replace the layers instead of appending
            // to them.
            base.i.Clear();

            // Background and footer are added only when drawPageElements is true. Layers are
            // always added in the order background, body, header, borders, selection, footer.
            if (drawPageElements)
            {
                PageBackground background = new PageBackground(context, range, pageSettings);
                background.l = l;
                background.m = m;
                base.i.Add(background);
            }
            for (int rowIndex = 0; rowIndex < cellRange.j - 1; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < cellRange.i - 1; columnIndex++)
                {
                    // Grid positions with no entry get no renderer.
                    if (entries[rowIndex, columnIndex] != null)
                    {
                        CellIconRenderer cell = CreateCell(entries[rowIndex, columnIndex]);
                        // Overwrites the RowIndex and ColumnIndex that CreateCell copied from the
                        // entry, so the grid position wins.
                        cell.RowIndex = rowIndex;
                        cell.ColumnIndex = columnIndex;
                        cells[rowIndex, columnIndex] = cell;

                        // Text is formatted from entry.a. FormatCellText does its work only when
                        // that value differs under != from the CellValue that CreateCell copied
                        // from entry.s.
                        FormatCellText(cell, entries[rowIndex, columnIndex].a, cell.Format);
                        SheetModel shapesLayout = context.i;
                        // The sheet model's m and n map the cell's Row and Column to tlx and tly.
                        // From these, j builds the cell rectangle for the current direction.
                        int tlx = shapesLayout.m.m(cell.Row);
                        int tly = shapesLayout.n.m(cell.Column);

                        RectF cellBounds = shapesLayout.j(tlx, tly, isLeftToRight);
                        // Moved by minus the region bounds' jbd and jbe before being stored in d.
                        cellBounds.a(-bounds.jbd, -bounds.jbe);

                        ((LayoutBase)cell).d = cellBounds;
                    }
                }
            }

            // Every layer receives the region's own l and m.
            BodySection body = new BodySection(context, isLeftToRight, secondAxisItems, firstAxisItems, cells, range, visibleRange, bounds, pageGrid, rowBreaks, columnBreaks, pageSettings, fitRows);
            body.l = l;
            body.m = m;
            base.i.Add(body);

            HeaderSection header = new HeaderSection(context, isLeftToRight, range, visibleRange, secondAxisItems, firstAxisItems, cells, pageGrid, images, charts, pageSettings, customBorderStyles);
            header.l = l;
            header.m = m;
            base.i.Add(header);

            BorderLayerBuilder borders = new BorderLayerBuilder(context, range, visibleRange, secondAxisItems, firstAxisItems, pageSettings);
            borders.l = l;
            borders.m = m;
            base.i.Add(borders);

            // The selection layer is added only when pageSettings.ae is true.
            if (pageSettings.ae)
            {
                SelectionBorderLayout selection = new SelectionBorderLayout(context, isLeftToRight, range, visibleRange);
                selection.l = l;
                selection.m = m;
                base.i.Add(selection);
            }

            if (drawPageElements)
            {
                PageFooter footer = new PageFooter(context, range, pageSettings, shouldLoadCell);
                footer.l = l;
                footer.m = m;
                base.i.Add(footer);
            }
        }

        /// <summary>
        /// 返回要显示的cell
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private CellIconRenderer CreateCell(CellEntry2 entry)
        {
            // A null entry gives null; BuildLayers already skips null entries.
            if (entry == null)
            {
                return null;
            }

            CellIconRenderer cell;
            // Order matters. Image and linked-entity values in a are checked first, then a
            // non-null b by its bh code, then form-control models in c, and only then shape or
            // sparkline values in a. A non-null b means c is never checked.
            if (entry.a is WebImageValue || (entry.a is CellValue2 && RichValueHelper.IsWebImage(entry.a as CellValue2)))
            {
                cell = new ImageLayout2(context, pageSettings, false, HasCellContent(entry.d, entry.e));
            }
            else if (entry.a is LocalImageValue)
            {
                cell = new ImageLayout2(context, pageSettings, true, HasCellContent(entry.d, entry.e));
            }
            else if (entry.a is CellValue2 && RichValueHelper.IsLinkedEntityCore(entry.a as CellValue2))
            {
                cell = new NamedItemLayout(context, pageSettings);
            }
            else if (entry.b != null)
            {
                // Codes not listed here fall back to a plain CellIconRenderer. Codes 11, 12 and 13
                // all give CellContentLayout, and 16 receives the whole entry rather than b.
                if (entry.b.bh == "5")
                {
                    cell = new CheckBoxCellRenderer(entry.b, context, pageSettings);
                }
                else if (entry.b.bh == "6")
                {
                    cell = new PaddedCellRenderer(entry.b, context, pageSettings);
                }
                else if (entry.b.bh == "7")
                {
                    cell = new ComboBoxCellRenderer(entry.b, context, pageSettings);
                }
                else if (entry.b.bh == "8")
                {
                    cell = new HyperlinkCellRenderer(entry.b, context, pageSettings);
                }
                else if (entry.b.bh == "19")
                {
                    cell = new FileUploadElement(entry.b, context, pageSettings);
                }
                else if (entry.b.bh == "16")
                {
                    cell = new SheetPrintModel(entry, context, pageSettings);
                }
                else if (entry.b.bh == "12")
                {
                    cell = new CellContentLayout(entry.b, context, pageSettings);
                }
                else if (entry.b.bh == "11")
                {
                    cell = new CellContentLayout(entry.b, context, pageSettings);
                }
                else if (entry.b.bh == "13")
                {
                    cell = new CellContentLayout(entry.b, context, pageSettings);
                }
                else
                {
                    cell = new CellIconRenderer(context, pageSettings);
                }
            }
            else if (entry.c is CheckBoxModel)
            {
                cell = new CheckBoxFormControl((CheckBoxModel)entry.c, context, pageSettings);
            }
            else if (entry.c is TextBoxModel)
            {
                cell = new TextBoxFormControl((TextBoxModel)entry.c, context, pageSettings);
            }
            else if (entry.c is ListBoxModel)
            {
                cell = new ListBoxFormControl((ListBoxModel)entry.c, context, pageSettings);
            }
            else if (entry.c is ComboBoxModel)
            {
                cell = new ComboBoxFormControl((ComboBoxModel)entry.c, context, pageSettings);
            }
            else if (entry.c is RadioButtonGroupModel)
            {
                cell = new RadioButtonGroupFormControl((RadioButtonGroupModel)entry.c, context, pageSettings);
            }
            else if (entry.c is RadioButtonItemModel)
            {
                cell = new RadioButtonItemFormControl((RadioButtonItemModel)entry.c, context, pageSettings);
            }
            else if (entry.c is PushButtonModel)
            {
                cell = new PushButtonFormControl((PushButtonModel)entry.c, context, pageSettings);
            }
            else if (entry.c is SignatureModel)
            {
                cell = new SignatureFormControl((SignatureModel)entry.c, context, pageSettings);
            }
            else if (entry.a is ShapeValue)
            {
                cell = new ShapeCell(context, pageSettings);
            }
            else if (entry.a is SparklineBase)
            {
                cell = new PictureCell(context, pageSettings);
            }
            else
            {
                cell = new CellIconRenderer(context, pageSettings);
            }
            // Position, span and style fields are copied from the entry whichever renderer was
            // chosen.
            cell.Column = entry.e;
            cell.Row = entry.d;
            cell.RowSpan = entry.g;
            cell.ColumnSpan = entry.f;
            cell.RowIndex = entry.i;
            cell.ColumnIndex = entry.h;
            cell.FillRowCount = entry.k;
            cell.FillColumnCount = entry.j;

            cell.Format = entry.m;
            cell.Border = entry.n;
            cell.CellBorder = entry.o;
            cell.Mode = entry.p;
            cell.Sparkline = entry.q;
            cell.FormatText = entry.r;
            cell.CellValue = entry.s;
            cell.IconOptions = entry.u;

            // nqx.i can only stay as it is or turn false, because it is ANDed with CultureUtil.a
            // for the workbook culture.
            if (entry.m.nqx != null)
            {
                cell.Format.nqx.i = cell.Format.nqx.i && CultureUtil.a(context.g.h.Culture);
            }
            return cell;
        }

        private bool HasCellContent(int row, int column)
        {
            // Returns false without a context or workbook. Otherwise it returns true when y gives
            // a non-empty string for the cell.
            WorkbookContext workbook = context?.h;
            if (workbook == null)
            {
                return false;
            }
            return !string.IsNullOrEmpty(workbook.y(row, column, false, true, true));
        }

        private string FormatNumber(double value, int maxCharCount)
        {
            // A budget of zero or less is logged and then thrown as ArgumentOutOfRangeException.
            if (maxCharCount <= 0)
            {
                var ex = new ArgumentOutOfRangeException(nameof(maxCharCount), maxCharCount, "Maximum character count must be greater than 0.");
                logger.LogError(ex, "Assert maxCharCount <= 0 failed");
                throw ex;
            }

            var culture = context.g.h.Culture;
            // The text in the workbook culture is returned as is when it fits the budget.
            var str = value.ToString(culture);
            if (str.Length <= maxCharCount)
                return str;

            var idxDot = -1;
            var idxE = -1;
            // The decimal mark is the first character of the culture's currency decimal separator.
            // The scan keeps the last position of that mark and of 'E'.
            var dec = culture.NumberFormat.CurrencyDecimalSeparator[0];
            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i];
                if (c == dec)
                    idxDot = i;
                else if (c == 'E')
                    idxE = i;
            }

            // An exponent already present, no decimal mark, or an integer part wider than the
            // budget each switch to exponential form.
            if (idxE >= 0)
                return FormatExponential(value, maxCharCount, dec);

            if (idxDot < 0)
                return FormatExponential(value, maxCharCount, dec);

            if (idxDot > maxCharCount)
                return FormatExponential(value, maxCharCount, dec);

            // Rounds to maxCharCount - 1 - idxDot decimals, never fewer than 0, and writes the
            // result in the invariant culture. For example, 3.14159265 with budget 5 has idxDot 1,
            // so 3 decimals give 3.142. Likewise 12345.678 with budget 5 has idxDot 5, so 0
            // decimals give 12346.
            value = Math.Round(value, Math.Max(maxCharCount - 1 - idxDot, 0));
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private string FormatExponential(double value, int maxCharCount, char dec)
        {
            // The E format gives six decimals and a three-digit exponent, so 1234567 becomes
            // 1.234567E+006. A leading exponent zero is dropped, giving 1.234567E+06, but E+100 is
            // kept.
            var str = value.ToString("E");
            if (str[str.Length - 3] == '0')
                str = str.Substring(0, str.Length - 3) + str.Substring(str.Length - 2);

            if (str.Length <= maxCharCount)
                return str;

            var idxDot = -1;
            var idxE = -1;
            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i];
                if (c == dec)
                    idxDot = i;
                else if (c == 'E')
                    idxE = i;
            }

            // Everything from E onward is kept, and the mantissa gets what is left. With budget 8,
            // the suffix E+06 leaves 4; idxDot 1 then allows 2 decimals, giving 1.23E+06.
            var suffix = str.Substring(idxE);
            var remain = maxCharCount - suffix.Length;
            // When the suffix alone fills the budget, the result is maxCharCount + 1 '#'
            // characters.
            if (remain <= 0)
            {
                var sb = new StringBuilder();
                for (var i = 0; i < maxCharCount + 1; i++)
                    sb.Append('#');

                return sb.ToString();
            }

            // The mantissa is parsed with the current culture and rounded, and the result is
            // written in the invariant culture.
            var d = double.Parse(str.Substring(0, idxE));
            d = Math.Round(d, Math.Max(remain - idxDot - 1, 0));
            return d.ToString(CultureInfo.InvariantCulture) + suffix;
        }

        /// <summary>
        /// 格式化
        /// </summary>
        /// <param name="cell">cell</param>
        /// <param name="value">orec[rowIndex, columnIndex]</param>
        /// <param name="format">格式</param>
        /// <param name="detailMode">是否需要转化为科学计数法</param>
        private void FormatCellText(CellIconRenderer cell, object value, CellFormat format, bool detailMode = false)
        {
            // A null format falls back to bf(0). A formatter is made only for a non-empty format
            // code other than General, compared in any case.
            NumberFormatter formatter = null;
            if (format == null)
            {
                format = Workbook.bx_.bf(0);
            }
            if (!string.IsNullOrEmpty(format.nqz) && string.Compare(format.nqz, "General", StringComparison.OrdinalIgnoreCase) != 0)
            {
                formatter = Workbook.bx_.bi(format.nqz);
            }

            // Nothing changes when value equals the current CellValue under !=. Otherwise Text is
            // cleared and rebuilt from the new value.
            if (cell.CellValue != value)
            {
                cell.Text = null;
                cell.CellValue = value;

                if (cell.CellValue is CellValue2 richValue)
                {
                    // A formatted-number rich value uses its e text as both number and display,
                    // but only if that text parses as a double. Either way the method returns here
                    // and skips the error handling below.
                    if (RichValueHelper.IsFormattedNumber(richValue))
                    {
                        var numberText = richValue.e ?? string.Empty;
                        if (double.TryParse(numberText, out double numVal))
                        {
                            cell.CellValue = numVal;
                            cell.Text = numberText;
                        }
                        return;
                    }
                    // A linked entity shows its _DisplayString property; any other rich value
                    // leaves Text null.
                    if (RichValueHelper.IsLinkedEntity2(richValue) && richValue.b("_DisplayString", out CustomProperty2 property, out object displayValue))
                    {
                        cell.CellValue = (string)displayValue;
                        cell.Text = (string)displayValue;
                    }
                    return;
                }
                else if (cell.CellValue is List<RichTextSegment> && !string.IsNullOrEmpty(cell.Format.nqz))
                {
                    var formulaValue = context.h.ad(cell.Row, cell.Column, true);
                    String str = (formulaValue != null ? formulaValue.ToString() : String.Empty);
                    string displayText = cell.Owner.h.ae(cell.Row, cell.Column, 1, 1);
                    if (str != displayText) //兼容单元格里的公式返回了无法直接显示的对象的情况
                    {
                        cell.CellValue = str;
                    }
                }
                if (cell.CellValue is double dbl)
                {
                    // detailMode allows 1000 characters, which FormatGeneralNumber cuts to 11 or
                    // 12.
                    if (detailMode)
                    {
                        cell.Text = FormatGeneralNumber(dbl, 1000);
                    }
                    else
                    {
                        var maxCharCount = GetMaxCharCount(cell);
                        // A budget of zero or less leaves Text null.
                        if (maxCharCount > 0)
                        {
                            if (formatter != null)
                            {
                                var txt = formatter.akr(cell.CellValue);
                                if (txt.Length > maxCharCount)
                                {
                                    // Formatted text longer than the budget is kept only in
                                    // Overflow mode. Otherwise it is shown as maxCharCount '#'
                                    // characters.
                                    if (Workbook.bx_.w_.yf == NumbersFitMode.Overflow)
                                    {
                                        cell.Text = txt;
                                    }
                                    else
                                    {
                                        cell.Text = new string('#', maxCharCount);
                                    }
                                }
                                else
                                {
                                    cell.Text = txt;
                                }
                            }
                            else
                            {
                                cell.Text = FormatGeneralNumber(dbl, maxCharCount);
                            }
                        }
                    }
                }
                else if (cell.CellValue != null)
                {
                    // Booleans print in upper case, TRUE or FALSE, before any formatter is
                    // applied.
                    if (cell.CellValue is bool)
                    {
                        if (formatter != null)
                        {
                            cell.Text = formatter.akr(cell.CellValue.ToString().ToUpperInvariant());
                        }
                        else
                        {
                            cell.Text = cell.CellValue.ToString().ToUpperInvariant();
                        }
                    }
                    else if (cell.CellValue is CalcError)
                    {
                        cell.Text = ErrorText.a((CalcError)cell.CellValue);
                    }
                    else if (cell.CellValue is string && formatter != null)
                    {
                        cell.Text = formatter.akr(cell.CellValue);
                    }
                    else if (cell.CellValue is List<RichTextSegment>)
                    {
                        // Segments are joined by their noh text, and the result is formatted if a
                        // formatter exists.
                        var segments = cell.CellValue as List<RichTextSegment>;
                        StringBuilder builder = new StringBuilder();
                        foreach (var segment in segments)
                        {
                            builder.Append(segment.noh);
                        }
                        if (formatter != null)
                        {
                            cell.Text = formatter.akr(builder.ToString());
                        }
                        else
                        {
                            cell.Text = builder.ToString();
                        }
                    }
                    else
                    {
                        cell.Text = cell.CellValue.ToString();
                    }
                }

                // Error text is replaced according to PrintErrors. Blank empties it, NA and Dash
                // use fixed strings, and Displayed or any other value keeps the ErrorText result.
                if (cell.CellValue is CalcError err)
                {
                    switch (pageSettings.PrintErrors)
                    {
                        case PrintErrors.Blank:
                            cell.Text = string.Empty;
                            break;
                        case PrintErrors.NA:
                            cell.Text = "#N/A";
                            break;
                        case PrintErrors.Dash:
                            cell.Text = "--";
                            break;
                        case PrintErrors.Displayed:
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 取列宽值
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        private int GetMaxCharCount(CellIconRenderer cell)
        {
            int maxCharCount = 0;
            // A set f, or a positive non, on nqx gives a fixed budget of 100.
            if (cell.Format.nqx != null && (cell.Format.nqx.f || cell.Format.nqx.non > 0))
            {
                maxCharCount = 100;
            }
            else
            {
                CellFontInfo font = cell.Format.nqu;
                if (font != null)
                {
                    // The budget is column width over character width, minus one half, truncated.
                    // For example, 64 / 7 = 9.14, minus 0.5 is 8.64, so the budget is 8.
                    var columnWidth = context.h.ca_.vs(Renderer.p, cell.Column, cell.RowSpan, false);
                    var charWidth = Renderer.ct(font.nqm, font.r, font.h, font.i).jbb;
                    maxCharCount = (int)(columnWidth / charWidth - 0.5);
                }
                else
                {
                    // Without font info, the vr value minus one half is truncated. A value of 0.3
                    // gives 0, so no number text is produced.
                    maxCharCount = (int)(context.h.ca_.vr(cell.Column, cell.Column + cell.RowSpan - 1, false) - 0.5);
                }
            }
            return maxCharCount;
        }

        /// <summary>
        /// 科学计数字符格式化，保证字符串的长度不超过11个。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string FormatGeneralNumber(double value, int maxCharCount)
        {
            // Budgets above 11 are cut to 11, or to 12 for negative values; smaller budgets pass
            // through unchanged. For example, -1234.5 with budget 40 uses 12.
            if (maxCharCount > 11)
            {
                //cell没有设置格式化只能展示，科学计数法展示，最大只能11个字符，负号的时候全部显示,最大为十二个
                if (value < 0)
                {
                    maxCharCount = 12;
                }
                else
                {
                    maxCharCount = 11; //为了能展示最大的字符数(有负号:12,正的为11)
                }
            }
            return FormatNumber(value, maxCharCount);
        }
    }
}
