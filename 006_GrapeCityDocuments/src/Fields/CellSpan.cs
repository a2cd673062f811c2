/*
 * Draws one vertical border line for a cell that covers a range of grid rows, stored as the line
 * style plus start and end row indices.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word.Layout;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fields
{
    internal class CellSpan
    {
        internal BorderLine borders;

        internal int startRow;

        internal int endRow;

        internal CellSpan(BorderLine borders, int startRow, int endRow)
        {
            this.borders = borders;
            this.startRow = startRow;
            this.endRow = endRow;
        }

        internal CellSpan(CellSpan other)
        {
            this.borders = other.borders;
            this.startRow = other.startRow;
            this.endRow = other.endRow;
        }

        internal void DrawCell(GcGraphics graphics, TableFragment fragment, LayoutRect rect)
        {
            List<TableGridRow> rows = fragment.GridRows;
            // The line runs from P2Y of startRow's rect to P0Y of endRow's rect, so both indices
            // must be valid in fragment.GridRows or the list indexer throws.
            float top = rows[this.startRow].Rect.P2Y;
            float bottom = rows[this.endRow].Rect.P0Y;
            // x is the horizontal midpoint of rect: P0X 10 and P1X 30 give 20.
            float x = (rect.P0X + rect.P1X) * 0.5f;
            this.borders.DrawVertical(graphics, x, top, bottom);
        }
    }
}
