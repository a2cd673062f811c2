/*
 * Lays out one printed page as a grid of region layouts: the page body, plus optional title rows,
 * tail rows, title columns, tail columns and an extra row band and column band. The constructor
 * first decides which optional bands are present and sizes the two-dimensional layouts array to
 * match. It then fills the array grid row by grid row, from top to bottom and left to right. Each
 * piece is placed at running offsets (j, k) built from the l and m of the pieces before it.
 * PrintRegion handles the title, tail and body pieces, and RangeCellLayout handles every piece
 * that touches an extra band. Finally every grid entry is added to the inherited i collection, and
 * the page's own l and m are set from the summed offsets.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// 打印预览内容集。
    /// </summary>
    internal class PageGridLayout : LayoutBase
    {
        #region Field Access

        /// <summary>
        /// Grid of pieces indexed [grid row, grid column]. The constructor fills every slot,
        /// because each grid row adds the same optional columns in the same order.
        /// </summary>
        private readonly LayoutBase[,] layouts;
        private bool isLeftToRight;

        #endregion Field Access
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="context">workbookviewmodel</param>
        /// <param name="info">要打印的分页信息</param>
        /// <param name="settings">页设置信息</param>
        /// <param name="fitRows">是否满足指定的单行显示数据</param>
        /// <param name="customBorderStyles">线样式</param>
        public PageGridLayout(CellContext context, bool isLeftToRight, PageContentInfo info, PageSettings settings, bool fitRows, Dictionary<BorderLineStyle, CustomBorderStyle> customBorderStyles = null, bool shouldLoadCell = false)
        {
            this.isLeftToRight = isLeftToRight;

            // Title rows count only when the start is zero or more, the end is not before the
            // start, and ath over that span returns null or false. A true result drops the whole
            // band.
            bool? titleRowsHidden = context.h.ca_.ath(info.TitleRowStart, info.TitleRowEnd - info.TitleRowStart + 1);
            Boolean hasTitleRows = info.TitleRowStart >= 0 && info.TitleRowEnd >= info.TitleRowStart && (titleRowsHidden == null || titleRowsHidden == false);
            // Tail rows use the same rule over the tail span.
            bool? tailRowsHidden = context.h.ca_.ath(info.TailRowStart, info.TailRowEnd - info.TailRowStart + 1);
            Boolean hasTailRows = info.TailRowStart >= 0 && info.TailRowEnd >= info.TailRowStart && (tailRowsHidden == null || tailRowsHidden == false);
            // The extra row band needs t at zero or more and a positive count u. It covers rows t
            // through t + u - 1, so t = 40 and u = 3 give rows 40 to 42.
            Boolean hasExtraRows = info.t >= 0 && info.u > 0;

            // Title and tail columns follow the same rules, checked through ati.
            bool? titleColumnsHidden = context.h.ca_.ati(info.TitleColumnStart, info.TitleColumnEnd - info.TitleColumnStart + 1);
            Boolean hasTitleColumns = info.TitleColumnStart >= 0 && info.TitleColumnEnd >= info.TitleColumnStart && (titleColumnsHidden == null || titleColumnsHidden == false);
            bool? tailColumnsHidden = context.h.ca_.ati(info.TailColumnStart, info.TailColumnEnd - info.TailColumnStart + 1);
            Boolean hasTailColumns = info.TailColumnStart >= 0 && info.TailColumnEnd >= info.TailColumnStart && (tailColumnsHidden == null || tailColumnsHidden == false);
            // v is the first column of the extra column band and w its count, so v = 5 and w = 2
            // span columns 5 and 6.
            Boolean hasExtraColumns = info.v >= 0 && info.w > 0;

            //计算矩阵行列数
            int rowCount = 1;
            // The body row is always present and each optional band adds one grid row, giving at
            // most four. For example, title rows and tail rows alone give 3.
            if (hasTitleRows)
            {
                rowCount += 1;
            }
            if (hasExtraRows)
            {
                rowCount += 1;
            }
            if (hasTailRows)
            {
                rowCount += 1;
            }

            // Grid columns are counted the same way: the body column plus one per optional column
            // band, at most four.
            int totalWidthValue = 1;
            if (hasTitleColumns)
            {
                totalWidthValue += 1;
            }
            if (hasExtraColumns)
            {
                totalWidthValue += 1;
            }
            if (hasTailColumns)
            {
                totalWidthValue += 1;
            }

            // Allocated only once the counts are known. The fill order below must match the
            // counting above, or an index would fall outside the array.
            layouts = new LayoutBase[rowCount, totalWidthValue];
            // Starts at -1 so that each band's gridRow++ lands on the right row whether or not the
            // title band exists.
            int gridRow = -1;
            int gridColumn = 0;
            // offsetX restarts at 0 on every grid row, while offsetY only grows as rows are added.
            double offsetX = 0;
            double offsetY = 0;
            //最上方
            if (hasTitleRows)
            {
                gridRow++;
                gridColumn = 0;
                offsetX = 0;
                if (hasTitleColumns)
                {
                    // Top-left corner piece: the title rows crossed with the title columns.
                    PrintRegion titleCorner = new PrintRegion(this.isLeftToRight);
                    titleCorner.Initialize(context, info.TitleRowStart, info.TitleColumnStart, info.TitleRowEnd, info.TitleColumnEnd, settings, fitRows, true, customBorderStyles);
                    titleCorner.j = offsetX;
                    titleCorner.k = offsetY;
                    layouts[gridRow, gridColumn] = titleCorner;
                    // offsetX advances by each piece's l, so the next piece in the row starts
                    // where this one ends.
                    offsetX += titleCorner.l;
                    gridColumn++;
                }

                // Title rows spanning the body's columns, from info.Range.Column to RightIndexOf.
                PrintRegion titleRows = new PrintRegion(this.isLeftToRight);
                titleRows.Initialize(context, info.TitleRowStart, info.Range.Column, info.TitleRowEnd, RightIndexOf(info.Range), settings, fitRows, true, customBorderStyles);
                titleRows.j = offsetX;
                titleRows.k = offsetY;
                layouts[gridRow, gridColumn] = titleRows;
                offsetX += titleRows.l;
                gridColumn++;
                if (hasExtraColumns)
                {
                    // Pieces that touch the extra column band pass false, true for the two bools.
                    // Extra-row pieces pass true, false, and only their crossing passes true,
                    // true.
                    RangeCellLayout titleExtra = new RangeCellLayout(context, this.isLeftToRight, info.TitleRowStart, info.v, info.TitleRowEnd, info.v + info.w - 1, settings, false, true, fitRows, customBorderStyles);
                    titleExtra.j = offsetX;
                    titleExtra.k = offsetY;
                    layouts[gridRow, gridColumn] = titleExtra;
                    offsetX += titleExtra.l;
                    gridColumn++;
                }
                if (hasTailColumns)
                {
                    PrintRegion titleTail = new PrintRegion(this.isLeftToRight);
                    titleTail.Initialize(context, info.TitleRowStart, info.TailColumnStart, info.TitleRowEnd, info.TailColumnEnd, settings, fitRows, true, customBorderStyles);
                    titleTail.j = offsetX;
                    titleTail.k = offsetY;
                    layouts[gridRow, gridColumn] = titleTail;
                }
                // offsetY advances by the m of the row's first piece only; the other pieces in the
                // row are not consulted.
                offsetY += layouts[gridRow, 0].m;
            }

            //中间
            gridRow++;
            // The body row is built unconditionally. Without title rows, gridRow goes from -1 to 0
            // here.
            gridColumn = 0;
            offsetX = 0;
            if (hasTitleColumns)//输出行标签
            {
                PrintRegion bodyTitle = new PrintRegion(this.isLeftToRight);
                // Title columns alongside the body rows, from info.Range.Row to BottomIndexOf.
                bodyTitle.Initialize(context, info.Range.Row, info.TitleColumnStart, BottomIndexOf(info.Range), info.TitleColumnEnd, settings, fitRows, true, customBorderStyles);
                bodyTitle.j = offsetX;
                bodyTitle.k = offsetY;
                layouts[gridRow, gridColumn] = bodyTitle;
                offsetX += bodyTitle.l;
                gridColumn++;
            }
            PrintRegion body = new PrintRegion(this.isLeftToRight);
            // Only the body piece receives shouldLoadCell; every other PrintRegion piece uses its
            // default.
            body.Initialize(context, info.Range.Row, info.Range.Column, BottomIndexOf(info.Range), RightIndexOf(info.Range), settings, fitRows, true, customBorderStyles, shouldLoadCell);
            body.j = offsetX;
            body.k = offsetY;
            layouts[gridRow, gridColumn] = body;
            offsetX += body.l;
            gridColumn++;
            if (hasExtraColumns)
            {
                RangeCellLayout bodyExtra = new RangeCellLayout(context, this.isLeftToRight, info.Range.Row, info.v, BottomIndexOf(info.Range), info.v + info.w - 1, settings, false, true, fitRows, customBorderStyles);
                bodyExtra.j = offsetX;
                bodyExtra.k = offsetY;
                layouts[gridRow, gridColumn] = bodyExtra;
                offsetX += bodyExtra.l;
                gridColumn++;
            }

            if (hasTailColumns)
            {
                PrintRegion bodyTail = new PrintRegion(this.isLeftToRight);
                bodyTail.Initialize(context, info.Range.Row, info.TailColumnStart, BottomIndexOf(info.Range), info.TailColumnEnd, settings, fitRows, true, customBorderStyles);
                bodyTail.j = offsetX;
                bodyTail.k = offsetY;
                layouts[gridRow, gridColumn] = bodyTail;
            }
            // Moves the next band below the body row, using the height from column 0 as before.
            offsetY += layouts[gridRow, 0].m;

            if (hasExtraRows)
            {
                int extraStart = info.t;
                // The last extra row is inclusive: the start plus the count minus one.
                int extraEnd = info.t + info.u - 1;
                gridRow++;
                gridColumn = 0;
                offsetX = 0;
                if (hasTitleColumns)
                {
                    RangeCellLayout extraTitle = new RangeCellLayout(context, this.isLeftToRight, extraStart, info.TitleColumnStart, extraEnd, info.TitleColumnEnd, settings, true, false, fitRows, customBorderStyles);
                    extraTitle.j = offsetX;
                    extraTitle.k = offsetY;
                    layouts[gridRow, gridColumn] = extraTitle;
                    offsetX += extraTitle.l;
                    gridColumn++;
                }

                RangeCellLayout extraBody = new RangeCellLayout(context, this.isLeftToRight, extraStart, info.Range.Column, extraEnd, RightIndexOf(info.Range), settings, true, false, fitRows, customBorderStyles);
                extraBody.j = offsetX;
                extraBody.k = offsetY;
                layouts[gridRow, gridColumn] = extraBody;
                offsetX += extraBody.l;
                gridColumn++;
                if (hasExtraColumns)
                {
                    // Crossing of the extra row band and the extra column band.
                    RangeCellLayout extraCorner = new RangeCellLayout(context, this.isLeftToRight, extraStart, info.v, extraEnd, info.v + info.w - 1, settings, true, true, fitRows, customBorderStyles);
                    extraCorner.j = offsetX;
                    extraCorner.k = offsetY;
                    layouts[gridRow, gridColumn] = extraCorner;
                    offsetX += extraCorner.l;
                    gridColumn++;
                }
                if (hasTailColumns)
                {
                    // This piece passes null where the other pieces pass customBorderStyles.
                    RangeCellLayout extraTail = new RangeCellLayout(context, this.isLeftToRight, extraStart, info.TailColumnStart, extraEnd, info.TailColumnEnd, settings, true, false, fitRows, null);
                    extraTail.j = offsetX;
                    extraTail.k = offsetY;
                    layouts[gridRow, gridColumn] = extraTail;
                }
                offsetY += layouts[gridRow, 0].m;
            }
            //底部
            if (hasTailRows)
            {
                // Tail rows always form the bottom grid row, after any extra row band.
                gridRow++;
                gridColumn = 0;
                offsetX = 0;
                if (hasTitleColumns)
                {
                    PrintRegion tailCorner = new PrintRegion(this.isLeftToRight);
                    // Bottom-left corner: the tail rows crossed with the title columns.
                    tailCorner.Initialize(context, info.TailRowStart, info.TitleColumnStart, info.TailRowEnd, info.TitleColumnEnd, settings, fitRows, true, customBorderStyles);
                    tailCorner.j = offsetX;
                    tailCorner.k = offsetY;
                    layouts[gridRow, gridColumn] = tailCorner;
                    offsetX += tailCorner.l;
                    gridColumn++;
                }
                PrintRegion tailRows = new PrintRegion(this.isLeftToRight);
                tailRows.Initialize(context, info.TailRowStart, info.Range.Column, info.TailRowEnd, RightIndexOf(info.Range), settings, fitRows, true, customBorderStyles);
                tailRows.j = offsetX;
                tailRows.k = offsetY;
                layouts[gridRow, gridColumn] = tailRows;
                offsetX += tailRows.l;
                gridColumn++;
                if (hasExtraColumns)
                {
                    RangeCellLayout tailExtra = new RangeCellLayout(context, this.isLeftToRight, info.TailRowStart, info.v, info.TailRowEnd, info.v + info.w - 1, settings, false, true, fitRows, customBorderStyles);
                    tailExtra.j = offsetX;
                    tailExtra.k = offsetY;
                    layouts[gridRow, gridColumn] = tailExtra;
                    offsetX += tailExtra.l;
                    gridColumn++;
                }

                if (hasTailColumns)
                {
                    PrintRegion tailEnd = new PrintRegion(this.isLeftToRight);
                    // Bottom-right corner: the tail rows crossed with the tail columns.
                    tailEnd.Initialize(context, info.TailRowStart, info.TailColumnStart, info.TailRowEnd, info.TailColumnEnd, settings, fitRows, true, customBorderStyles);
                    tailEnd.j = offsetX;
                    tailEnd.k = offsetY;
                    layouts[gridRow, gridColumn] = tailEnd;
                }
                offsetY += layouts[gridRow, 0].m;
            }

            // Adds the pieces row by row and left to right. Every slot was filled, so no null is
            // added.
            for (int index = 0; index <= rowCount - 1; index++)
            {
                for (int kd = 0; kd <= totalWidthValue - 1; kd++)
                {
                    i.Add(layouts[index, kd]);
                }
            }
            offsetX = 0;
            // The total l is the sum across grid row 0, since offsetX restarts on each row. For
            // example, row-0 pieces with l of 50, 300 and 40 give 390.
            for (int index = 0; index <= totalWidthValue - 1; index++)
            {
                offsetX += layouts[0, index].l;
            }
            l = offsetX;
            // The total m is the offsetY accumulated over all grid rows.
            m = offsetY;
        }

        /// <summary>
        /// Returns the inclusive last column: Column 3 with ColumnCount 4 gives 6. The cast throws
        /// InvalidCastException when the range is not a TableBodyRange.
        /// </summary>
        int RightIndexOf(IRange range)
        {
            TableBodyRange at = (TableBodyRange)range;
            return at.Column + at.ColumnCount - 1;
        }
        /// <summary>
        /// Returns the inclusive last row by the same arithmetic, with the same cast requirement.
        /// </summary>
        int BottomIndexOf(IRange range)
        {
            TableBodyRange at = (TableBodyRange)range;
            return at.Row + at.RowCount - 1;
        }
    }
}
