/*
 * Splits a cell range into PrintRegion pieces: one per cell, one per row, one per column, or a
 * single region, depending on splitRows and splitColumns. Each piece's j and k offsets accumulate
 * from the l and m sizes of earlier pieces. The layout's own l and m totals come from those sums.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal class RangeCellLayout : LayoutBase
	{
		public RangeCellLayout(CellContext context, bool enabled, int startRow, int startColumn, int endRow, int endColumn, PageSettings pageSettings, bool splitRows, bool splitColumns, bool option, Dictionary<BorderLineStyle, CustomBorderStyle> customBorderStyles = null)
		{
			SheetModel sheetInfo = context.i;
			// End indices are inclusive, so rows 3 to 5 give a count of 3.
			CellRange range = new CellRange(startRow, startColumn, endRow - startRow + 1, endColumn - startColumn + 1);
			CellRange visibleRange = sheetInfo.h(range);
			if (splitRows)
			{
				if (splitColumns)
				{
					double offsetX = 0.0;
					double offsetY = 0.0;
					PrintRegion region = null;
					// Loop counts come from visibleRange.i and .j, but indices still start at
					// startRow and startColumn.
					for (int index = 0; index < visibleRange.i; index++)
					{
						offsetX = 0.0;
						for (int i = 0; i < visibleRange.j; i++)
						{
							region = new PrintRegion(enabled);
							region.Initialize(context, startRow + index, startColumn + i, startRow + index, startColumn + i, pageSettings, option, true, customBorderStyles, false);
							region.j = offsetX;
							region.k = offsetY;
							this.i.Add(region);
							// Each cell's l moves the next cell along. Cells with l of 50, 60 and
							// 70 get offsets 0, 50 and 110, and the row totals 180.
							offsetX += region.l;
						}
						if (region != null)
						{
							// The row's advance uses the m of the last cell in that row only.
							offsetY += region.m;
						}
					}
					// l ends as the last row's width sum. With an empty visible range both totals
					// stay 0.
					this.l = offsetX;
					this.m = offsetY;
					return;
				}
				double rowOffset = 0.0;
				PrintRegion rowRegion = null;
				for (int k = 0; k < visibleRange.i; k++)
				{
					rowRegion = new PrintRegion(enabled);
					rowRegion.Initialize(context, startRow + k, startColumn, startRow + k, endColumn, pageSettings, option, true, customBorderStyles, false);
					rowRegion.j = 0.0;
					rowRegion.k = rowOffset;
					this.i.Add(rowRegion);
					rowOffset += rowRegion.m;
				}
				if (rowRegion != null)
				{
					// The width is taken from the last row region. With no rows, l is not assigned
					// here while m becomes 0.
					this.l = rowRegion.l;
				}
				this.m = rowOffset;
				return;
			}
			else if (splitColumns)
			{
				double columnOffset = 0.0;
				PrintRegion columnRegion = null;
				for (int l = 0; l < visibleRange.j; l++)
				{
					columnRegion = new PrintRegion(enabled);
					columnRegion.Initialize(context, startRow, startColumn + l, endRow, startColumn + l, pageSettings, option, true, customBorderStyles, false);
					columnRegion.j = columnOffset;
					columnRegion.k = 0.0;
					this.i.Add(columnRegion);
					columnOffset += columnRegion.l;
				}
				this.l = columnOffset;
				if (columnRegion != null)
				{
					this.m = columnRegion.m;
					return;
				}
				// With no columns, m is set to 0.
				this.m = 0.0;
				return;
			}
			else
			{
				// Neither split: one region covers the whole range at offset 0.
				PrintRegion wholeRegion = new PrintRegion(enabled);
				wholeRegion.Initialize(context, startRow, startColumn, endRow, endColumn, pageSettings, option, true, customBorderStyles, false);
				wholeRegion.j = 0.0;
				wholeRegion.k = 0.0;
				this.i.Add(wholeRegion);
				this.l = wholeRegion.l;
				this.m = wholeRegion.m;
				return;
			}
		}
	}
}
