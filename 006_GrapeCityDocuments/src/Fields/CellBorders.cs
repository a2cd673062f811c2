/*
 * Draws the four border sides of one table grid cell, located by column and row index. Draw takes
 * the cell box from the matching grid column and grid row. It then picks one BorderLine drawing
 * routine based on which of the four sides are visible, so corner joins are drawn by a single call
 * rather than side by side.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word.Layout;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fields
{
    internal class CellBorders
    {
        /// <summary>
        /// Index into the columns list passed to Draw; it must be in range there or the list
        /// indexer throws, and row must likewise be valid in the rows list.
        /// </summary>
        internal int column;

        internal int row;

        internal BorderLine top;

        internal BorderLine right;

        internal BorderLine bottom;

        internal BorderLine left;

        /// <summary>
        /// All four sides start at BorderLine.Default.
        /// </summary>
        internal CellBorders(int column, int row)
        {
            this.column = column;
            this.row = row;
            this.top = BorderLine.Default;
            this.right = BorderLine.Default;
            this.bottom = BorderLine.Default;
            this.left = BorderLine.Default;
        }

        /// <summary>
        /// Copies the position and all four sides from other; the two ints are independent
        /// afterwards, so changing the copy's column or row leaves other in place.
        /// </summary>
        internal CellBorders(CellBorders other)
        {
            this.column = other.column;
            this.row = other.row;
            this.top = other.top;
            this.right = other.right;
            this.bottom = other.bottom;
            this.left = other.left;
        }

        internal void Draw(GcGraphics graphics, List<TableGridColumn> columns, List<TableGridRow> rows)
        {
            // x spans the column's P0X to P1X and y spans the row's P0Y to P2Y, so the cell box
            // combines the column's width with the row's height.
            LayoutRect columnRect = columns[this.column].Rect;
            LayoutRect rowRect = rows[this.row].Rect;
            float x1 = columnRect.P0X;
            float x2 = columnRect.P1X;
            float y1 = rowRect.P0Y;
            float y2 = rowRect.P2Y;
            // Cells narrower or shorter than 0.1 draw nothing; for example a column from 20 to
            // 20.05 returns here before any side is checked.
            if (x2 - x1 < 0.1f || y2 - y1 < 0.1f)
            {
                return;
            }
            bool hasTop = this.top.IsVisible;
            bool hasRight = this.right.IsVisible;
            bool hasBottom = this.bottom.IsVisible;
            bool hasLeft = this.left.IsVisible;
            // Branches go by visibility pattern: top and right together first, then bottom and
            // left together, then top, right, bottom or left with at most one other side. For
            // example, top and left visible with right and bottom hidden fails the first two
            // tests, enters the hasTop branch and calls DrawJoinBottomLeft(top, left). With no
            // side visible, no branch runs and nothing is drawn.
            if (hasTop && hasRight)
            {
                if (hasBottom && hasLeft)
                {
                    BorderLine.DrawJoinCross(graphics, this.top, this.right, this.bottom, this.left, x1, y1, x2, y2);
                }
                else if (!hasBottom && !hasLeft)
                {
                    BorderLine.DrawHorizontalPair(graphics, this.top, this.right, x1, y1, x2, y2);
                }
                else if (hasBottom)
                {
                    BorderLine.DrawJoinBottomTee(graphics, this.top, this.right, this.bottom, x1, y1, x2, y2);
                }
                else
                {
                    BorderLine.DrawJoinTopTee(graphics, this.top, this.right, this.left, x1, y1, x2, y2);
                }
            }
            else if (hasBottom && hasLeft)
            {
                if (!hasTop && !hasRight)
                {
                    BorderLine.DrawVerticalPair(graphics, this.bottom, this.left, x1, y1, x2, y2);
                }
                else if (hasTop)
                {
                    BorderLine.DrawJoinRightTee(graphics, this.top, this.bottom, this.left, x1, y1, x2, y2);
                }
                else
                {
                    BorderLine.DrawJoinLeftTee(graphics, this.right, this.bottom, this.left, x1, y1, x2, y2);
                }
            }
            else if (hasTop)
            {
                if (hasBottom)
                {
                    BorderLine.DrawJoinBottomRight(graphics, this.top, this.bottom, x1, y1, x2, y2);
                }
                else if (hasLeft)
                {
                    BorderLine.DrawJoinBottomLeft(graphics, this.top, this.left, x1, y1, x2, y2);
                }
                else
                {
                    // Only top is visible here, so it is passed as both lines.
                    BorderLine.DrawHorizontalPair(graphics, this.top, this.top, x1, y1, x2, y2);
                }
            }
            else if (hasRight)
            {
                if (hasBottom)
                {
                    BorderLine.DrawJoinTopRight(graphics, this.right, this.bottom, x1, y1, x2, y2);
                }
                else if (hasLeft)
                {
                    BorderLine.DrawJoinTopLeft(graphics, this.right, this.left, x1, y1, x2, y2);
                }
                else
                {
                    // Only right is visible here, so it is passed twice.
                    BorderLine.DrawHorizontalPair(graphics, this.right, this.right, x1, y1, x2, y2);
                }
            }
            else if (hasBottom)
            {
                BorderLine.DrawVerticalPair(graphics, this.bottom, this.bottom, x1, y1, x2, y2);
            }
            else if (hasLeft)
            {
                // Only left is visible here, so it is passed twice to DrawVerticalPair.
                BorderLine.DrawVerticalPair(graphics, this.left, this.left, x1, y1, x2, y2);
            }
        }
    }
}
