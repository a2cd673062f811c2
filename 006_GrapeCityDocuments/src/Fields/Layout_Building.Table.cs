/*
 * Lays out tables for the flow layouter: it builds the border grid of a table, measures and sizes
 * its columns, and finds the horizontal text band that is left free between floating objects.
 * BuildTableBorders writes grid-line widths and per-cell spacing that ResolveColumnWidths and
 * GetCellSpacing later read, so borders are built before widths are resolved. SetTableWidth is the
 * entry point for sizing. It calls ResolveColumnWidths, which lays out every cell through
 * LayoutCell. LayoutCell in turn calls ResolveColumnWidths for each nested table, so sizing
 * recurses through nested tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
	internal partial class FlowLayouter
	{
		/// <summary>
		/// Records the outer borders on the table and then takes one of two paths. When table.t is
		/// set, cells get their own spacing boxes and every grid line gets the cell spacing.
		/// Otherwise, in collapsed mode, it walks the grid edges first and then the interior
		/// junctions. Each grid column gets a list of vertical border runs (CellSpan, with endRow
		/// extended) and each grid row a list of horizontal runs (GridLine, with endColumn
		/// extended). A CellBorders entry is added to hs only where a border starts, stops or
		/// changes.
		/// </summary>
		static void BuildTableBorders(TableFragment table, BorderLine borderLeft, BorderLine borderRight, BorderLine borderTop, BorderLine borderBottom, BorderLine defBorder, BorderLine borderNone)
		{
			var rows = table.Rows;
			int rowCount = rows.Count;
			int columnCount = table.Columns.Count;
			var gcs = table.GridColumns;
			var grs = table.GridRows;
			bool rtl = table.f;

			table.ai = borderTop;
			table.aj = borderBottom;
			table.aa = borderLeft;
			table.ab = borderRight;
			table.z = defBorder;

			if (table.t)
			{
				var mt = new BoxSpacing();
				table.w = mt;

				// Only visible outer borders reserve room. An invisible one leaves that side of
				// the table box at its default.
				if (borderLeft.IsVisible) mt.Origin = borderLeft.TotalWidth;
				if (borderRight.IsVisible) mt.Size = borderRight.TotalWidth;
				if (borderTop.IsVisible) mt.Padding = borderTop.TotalWidth;
				if (borderBottom.IsVisible) mt.Trailing = borderBottom.TotalWidth;
				float cellSpacing = table.v;
				if (cellSpacing > 0)
				{
					// The outer grid lines always get the spacing. An interior line only gets it
					// if some cell begins on it, so a column line that every row spans across
					// keeps its width.
					gcs[0].c = cellSpacing;
					gcs[columnCount].c = cellSpacing;
					grs[0].c = cellSpacing;
					grs[rowCount].c = cellSpacing;

					for (int c = 1; c < columnCount; c++)
					{
						for (int r = 0; r < rowCount; r++)
						{
							if (rows[r].Cells[c].ColumnIndex == c)
							{
								gcs[c].c = cellSpacing;
								break;
							}
						}
					}
					for (int r = 1; r < rowCount; r++)
					{
						for (int c = 0; c < columnCount; c++)
						{
							if (rows[r].Cells[c].RowIndex == r)
							{
								grs[r].c = cellSpacing;
								break;
							}
						}
					}
				}

				// Only the cell's origin (the slot where its row and column index match) is
				// handled, so a merged cell gets one spacing box. Missing top and bottom borders
				// become borderNone, and missing left and right borders become defBorder.
				for (int r = 0; r < rowCount; r++)
				{
					var cells = rows[r].Cells;
					for (int c = 0; c < columnCount; c++)
					{
						var cell = cells[c];
						if (cell.ColumnIndex == c && cell.RowIndex == r)
						{
							mt = new BoxSpacing();
							cell.g = mt;

							BorderLine b = cell.o;
							if (b == null) cell.o = b = borderNone;
							if (b.IsVisible) mt.Padding = b.TotalWidth;

							b = cell.p;
							if (b == null) cell.p = b = borderNone;
							if (b.IsVisible) mt.Trailing = b.TotalWidth;

							b = cell.m;
							if (b == null) cell.m = b = defBorder;
							if (b.IsVisible) mt.Origin = b.TotalWidth;

							b = cell.n;
							if (b == null) cell.n = b = defBorder;
							if (b.IsVisible) mt.Size = b.TotalWidth;
						}
					}
				}
				return;
			}

			var hs = table.hs_;

			var row0 = rows[0];
			var gc0 = gcs[0];
			var gr0 = grs[0];
			var brs0 = gc0.b;
			var bcs0 = gr0.b;
			var cell0 = row0.Cells[0];

			CellSpan lastBc0 = null;
			// In right-to-left tables the visual left edge is drawn from each cell's right border
			// (n) and the table's right border.
			BorderLine b0 = rtl ? (cell0.n ?? borderRight) : (cell0.m ?? borderLeft);
			if (b0.IsVisible)
			{
				gc0.c = b0.TotalWidth;
				lastBc0 = new CellSpan(b0, 0, 1);
				brs0.Add(lastBc0);
			}

			GridLine lastBr0 = null;
			b0 = cell0.o ?? borderTop;
			if (b0.IsVisible)
			{
				gr0.c = b0.TotalWidth;
				lastBr0 = new GridLine(b0, 0, 1);
				bcs0.Add(lastBr0);
			}

			// At a junction, the vertical segment arriving from above goes in bottom and the one
			// leaving downward goes in left. The horizontal segment arriving goes in top and the
			// one leaving goes in right; in rtl these two are swapped.
			if (lastBc0 != null || lastBr0 != null)
			{
				var mc00 = new CellBorders(0, 0);
				if (lastBc0 != null) mc00.left = lastBc0.borders;
				if (lastBr0 != null)
				{
					if (!rtl)
						mc00.right = b0;
					else
						mc00.top = b0;
				}
				hs.Add(mc00);
			}


			var cellL = cell0;
			for (int r = 1; r < rowCount; r++)
			{
				var cellT = rows[r].Cells[0];
				// The same cell object in consecutive rows means a vertical merge, so the edge run
				// just grows by a row.
				if (cellT == cellL)
				{
					if (lastBc0 != null) lastBc0.endRow = r + 1;
					continue;
				}

				var b = rtl ? (cellT.n ?? borderRight) : (cellT.m ?? borderLeft);
				var bPrev = (lastBc0 != null) ? lastBc0.borders : BorderLine.Default;

				// The horizontal line between two stacked edge cells prefers the upper cell's
				// bottom border, then the lower cell's top border, and falls back to defBorder.
				var b2 = PickBorder(cellL.p, cellT.o, defBorder);
				cellL = cellT;

				// No horizontal line and an unchanged edge border means no junction is needed, so
				// the current run is extended instead.
				if (!b2.IsVisible && b.IsSameAs(bPrev))
				{
					if (lastBc0 != null) lastBc0.endRow = r + 1;
					continue;
				}

				var mc = new CellBorders(0, r);
				mc.bottom = bPrev;
				mc.left = b;

				if (b2.IsVisible)
				{
					var mr = new GridLine(b2, 0, 1);
					if (!rtl) mc.right = b2;
					else mc.top = b2;
					var r1 = grs[r];
					// Edges are processed before the interior, so this is the first segment on row
					// line r and its width is assigned rather than maximised.
					r1.c = b2.TotalWidth;
					r1.b.Add(mr);
				}
				hs.Add(mc);

				if (!b.IsVisible)
				{
					lastBc0 = null;
					continue;
				}
				gc0.c = Math.Max(gc0.c, b.TotalWidth);
				lastBc0 = new CellSpan(b, r, r + 1);
				brs0.Add(lastBc0);
			}

			// Closes the left edge with a junction at the bottom-left corner, but only if a run
			// reaches it or the bottom border is visible.
			b0 = cellL.p ?? borderBottom;
			if (lastBc0 != null || b0.IsVisible)
			{
				var mc = new CellBorders(0, rowCount);
				if (lastBc0 != null)
					mc.bottom = lastBc0.borders;
				if (b0.IsVisible)
				{
					var mr = new GridLine(b0, 0, 1);
					if (!rtl) mc.right = b0;
					else mc.top = b0;
					var r1 = grs[rowCount];
					r1.c = b0.TotalWidth;
					r1.b.Add(mr);
				}
				hs.Add(mc);
			}

			cell0 = row0.Cells[0];

			for (int c = 1; c < columnCount; c++)
			{
				var cellR = row0.Cells[c];
				if (cellR == cell0)
				{
					if (lastBr0 != null) lastBr0.endColumn = c + 1;
					continue;
				}

				b0 = cellR.o ?? borderTop;
				var bPrev = (lastBr0 != null) ? lastBr0.renderer : BorderLine.Default;
				// Vertical lines between cells of the first row fall back to borderNone rather
				// than defBorder.
				var b2 = rtl ? PickBorder(cell0.m, cellR.n, borderNone) : PickBorder(cell0.n, cellR.m, borderNone);
				cell0 = cellR;

				if (!b2.IsVisible && b0.IsSameAs(bPrev))
				{
					if (lastBr0 != null) lastBr0.endColumn = c + 1;
					continue;
				}

				var mc = new CellBorders(c, 0);
				if (!rtl)
				{
					mc.top = bPrev;
					mc.right = b0;
				}
				else
				{
					mc.top = b0;
					mc.right = bPrev;
				}
				mc.left = b2;

				if (b2.IsVisible)
				{
					var mr = new CellSpan(b2, 0, 1);
					var gc2 = gcs[c];
					gc2.c = b2.TotalWidth;
					gc2.b.Add(mr);
				}
				hs.Add(mc);

				if (!b0.IsVisible)
				{
					lastBr0 = null;
					continue;
				}
				gr0.c = Math.Max(gr0.c, b0.TotalWidth);
				lastBr0 = new GridLine(b0, c, c + 1);
				bcs0.Add(lastBr0);
			}

			// Top-right corner junction, mirroring the bottom-left one. The vertical segment from
			// here is the first run on the last column line.
			b0 = (!rtl) ? (cell0.n ?? borderRight) : cell0.m ?? borderLeft;
			if (lastBr0 != null || b0.IsVisible)
			{
				var mc = new CellBorders(columnCount, 0);
				mc.left = b0;
				if (lastBr0 != null)
				{
					if (!rtl) mc.top = lastBr0.renderer;
					else mc.right = lastBr0.renderer;
				}
				if (b0.IsVisible)
				{
					var mr = new CellSpan(b0, 0, 1);
					var gc2 = gcs[columnCount];
					gc2.c = b0.TotalWidth;
					gc2.b.Add(mr);
				}
				hs.Add(mc);
			}

			// Visits every interior junction (c, r) with its four surrounding cells: above-left,
			// above, left and the current one. lastBc0 starts as the run this column line got from
			// the top edge, or null if that line was invisible there.
			for (int c = 1; c < columnCount; c++)
			{
				var gc = gcs[c];
				var brsM = gc.b;
				lastBc0 = (brsM.Count > 0) ? brsM[0] : null;
				var cellAboveLeft = row0.Cells[c - 1];
				var cellAbove = row0.Cells[c];

				for (int r = 1; r < rowCount; r++)
				{
					var gr = grs[r];
					var bcsM = gr.b;
					var bcsCount = bcsM.Count;

					// A horizontal run arrives at this junction only if the last run on row line r
					// ends exactly at column c.
					lastBr0 = null;
					if (bcsCount > 0)
					{
						lastBr0 = bcsM[bcsCount - 1];
						if (lastBr0.endColumn != c) lastBr0 = null;
					}

					var row = rows[r];
					var cellLeft = row.Cells[c - 1];
					var cell = row.Cells[c];

					// Case where the cell on the right spans across row line r, so there is no
					// horizontal line to the right. If the left side is merged too, no line
					// crosses here at all.
					if (cell == cellAbove)
					{
						if (cellLeft == cellAboveLeft)
						{
							if (lastBc0 != null) lastBc0.endRow = r + 1;
							continue;
						}

						var b = rtl ? PickBorder(cellLeft.m, cell.n, borderNone) : PickBorder(cellLeft.n, cell.m, borderNone);
						var bPrev = (lastBc0 != null) ? lastBc0.borders : BorderLine.Default;
						cellAboveLeft = cellLeft;

						if (lastBr0 == null && b.IsSameAs(bPrev))
						{
							if (lastBc0 != null) lastBc0.endRow = r + 1;
							continue;
						}

						var mc = new CellBorders(c, r);
						mc.bottom = bPrev;
						mc.left = b;
						if (lastBr0 != null)
						{
							if (!rtl) mc.top = lastBr0.renderer;
							else mc.right = lastBr0.renderer;
						}
						hs.Add(mc);

						if (!b.IsVisible)
						{
							lastBc0 = null;
							continue;
						}
						gc.c = Math.Max(gc.c, b.TotalWidth);
						lastBc0 = new CellSpan(b, r, r + 1);
						brsM.Add(lastBc0);
					}
					else if (cellLeft == cellAboveLeft)
					{
						var b = rtl ? PickBorder(cellLeft.m, cell.n, borderNone) : PickBorder(cellLeft.n, cell.m, borderNone);
						var bPrev = (lastBc0 != null) ? lastBc0.borders : BorderLine.Default;
						var b2 = PickBorder(cellAbove.p, cell.o, defBorder);
						cellAbove = cell;

						if (!b2.IsVisible && b.IsSameAs(bPrev))
						{
							if (lastBc0 != null) lastBc0.endRow = r + 1;
							continue;
						}

						var mc = new CellBorders(c, r);
						mc.bottom = bPrev;
						mc.left = b;
						if (b2.IsVisible)
						{
							lastBr0 = new GridLine(b2, c, c + 1);
							if (!rtl) mc.right = b2;
							else mc.top = b2;
							gr.c = Math.Max(gr.c, b2.TotalWidth);
							bcsM.Add(lastBr0);
						}
						hs.Add(mc);

						if (!b.IsVisible)
						{
							lastBc0 = null;
							continue;
						}
						gc.c = Math.Max(gc.c, b.TotalWidth);
						lastBc0 = new CellSpan(b, r, r + 1);
						brsM.Add(lastBc0);
					}
					else if (cell == cellLeft)
					{
						if (cellAbove == cellAboveLeft)
						{
							cellAbove = cell;
							cellAboveLeft = cellLeft;
							if (lastBr0 != null) lastBr0.endColumn = c + 1;
							continue;
						}

						var bPrev = (lastBr0 != null) ? lastBr0.renderer : BorderLine.Default;
						var b2 = PickBorder(cellAbove.p, cell.o, defBorder);
						cellAbove = cell;
						cellAboveLeft = cellLeft;

						if (lastBc0 == null && b2.IsSameAs(bPrev))
						{
							if (lastBr0 != null) lastBr0.endColumn = c + 1;
							continue;
						}

						var mc = new CellBorders(c, r);
						if (lastBc0 != null)
						{
							mc.bottom = lastBc0.borders;
							lastBc0 = null;
						}
						if (lastBr0 != null)
						{
							if (!rtl) mc.top = bPrev;
							else mc.right = bPrev;
						}
						hs.Add(mc);

						if (b2.IsVisible)
						{
							gr.c = Math.Max(gr.c, b2.TotalWidth);
							lastBr0 = new GridLine(b2, c, c + 1);
							bcsM.Add(lastBr0);
							if (!rtl) mc.right = b2;
							else mc.top = b2;
						}
					}
					else if (cellAbove == cellAboveLeft)
					{
						var b = rtl ? PickBorder(cellLeft.m, cell.n, borderNone) : PickBorder(cellLeft.n, cell.m, borderNone);
						var bPrev = (lastBr0 != null) ? lastBr0.renderer : BorderLine.Default;
						var b2 = PickBorder(cellAbove.p, cell.o, defBorder);
						cellAbove = cell;
						cellAboveLeft = cellLeft;

						if (!b.IsVisible && b2.IsSameAs(bPrev))
						{
							if (lastBr0 != null) lastBr0.endColumn = c + 1;
							continue;
						}

						var mc = new CellBorders(c, r);
						mc.left = b;
						if (lastBr0 != null)
						{
							if (!rtl) mc.top = bPrev;
							else mc.right = bPrev;
						}
						hs.Add(mc);

						if (b2.IsVisible)
						{
							gr.c = Math.Max(gr.c, b2.TotalWidth);
							lastBr0 = new GridLine(b2, c, c + 1);
							bcsM.Add(lastBr0);
							if (!rtl) mc.right = b2;
							else mc.top = b2;
						}
						if (b.IsVisible)
						{
							gc.c = Math.Max(gc.c, b.TotalWidth);
							lastBc0 = new CellSpan(b, r, r + 1);
							brsM.Add(lastBc0);
						}
					}
					else
					{
						var bPrevC = (lastBc0 != null) ? lastBc0.borders : BorderLine.Default;
						var b = rtl ? PickBorder(cellLeft.m, cell.n, borderNone) : PickBorder(cellLeft.n, cell.m, borderNone);
						var bPrevR = (lastBr0 != null) ? lastBr0.renderer : BorderLine.Default;
						var b2 = PickBorder(cellAbove.p, cell.o, defBorder);
						cellAbove = cell;
						cellAboveLeft = cellLeft;

						if (lastBc0 != null || lastBr0 != null || b.IsVisible || b2.IsVisible)
						{
							var mc = new CellBorders(c, r);
							mc.bottom = bPrevC;
							mc.left = b;
							if (lastBr0 != null)
							{
								if (!rtl) mc.top = bPrevR;
								else mc.right = bPrevR;
							}
							hs.Add(mc);

							if (b2.IsVisible)
							{
								gr.c = Math.Max(gr.c, b2.TotalWidth);
								lastBr0 = new GridLine(b2, c, c + 1);
								bcsM.Add(lastBr0);
								if (!rtl) mc.right = b2;
								else mc.top = b2;
							}
							if (!b.IsVisible)
							{
								lastBc0 = null;
							}
							else
							{
								gc.c = Math.Max(gc.c, b.TotalWidth);
								lastBc0 = new CellSpan(b, r, r + 1);
								brsM.Add(lastBc0);
							}
						}
					}
				}
			}

			// Right edge walk. lastBc0 starts as the top-right corner run, and a junction is
			// needed where a horizontal run from the interior ends at columnCount.
			var gcN = gcs[columnCount];
			var brsN = gcN.b;
			lastBc0 = (brsN.Count > 0) ? brsN[0] : null;
			cell0 = row0.Cells[columnCount - 1];
			for (int r = 1; r < rowCount; r++)
			{
				var gr = grs[r];
				var bcsM = gr.b;
				var bcsCount = bcsM.Count;

				lastBr0 = null;
				if (bcsCount > 0)
				{
					lastBr0 = bcsM[bcsCount - 1];
					if (lastBr0.endColumn != columnCount) lastBr0 = null;
				}

				var cellR = rows[r].Cells[columnCount - 1];
				if (cellR == cell0)
				{
					if (lastBc0 != null) lastBc0.endRow = r + 1;
					continue;
				}

				var b = rtl ? (cellR.m ?? borderLeft) : (cellR.n ?? borderRight);
				var bPrev = (lastBc0 != null) ? lastBc0.borders : BorderLine.Default;

				cell0 = cellR;
				if (lastBr0 == null && b.IsSameAs(bPrev))
				{
					if (lastBc0 != null) lastBc0.endRow = r + 1;
					continue;
				}

				var mc = new CellBorders(columnCount, r);
				mc.bottom = bPrev;
				mc.left = b;
				if (lastBr0 != null)
				{
					if (!rtl) mc.top = lastBr0.renderer;
					else mc.right = lastBr0.renderer;
				}
				hs.Add(mc);

				if (!b.IsVisible)
				{
					lastBc0 = null;
					continue;
				}
				gcN.c = Math.Max(gcN.c, b.TotalWidth);
				lastBc0 = new CellSpan(b, r, r + 1);
				brsN.Add(lastBc0);
			}

			// Bottom edge walk. lastBr0 starts as the run from the bottom-left corner, and lastBc0
			// is the vertical run on line c only if it reaches the last row line.
			var lastRow = rows[rowCount - 1];
			var lastGr = grs[rowCount];
			var bcsN = lastGr.b;
			lastBr0 = (bcsN.Count > 0) ? bcsN[0] : null;
			cell0 = lastRow.Cells[0];

			for (int c = 1; c < columnCount; c++)
			{
				var gc = gcs[c];
				var brsM = gc.b;
				var brsCount = brsM.Count;

				lastBc0 = null;
				if (brsCount > 0)
				{
					lastBc0 = brsM[brsCount - 1];
					if (lastBc0.endRow != rowCount) lastBc0 = null;
				}

				var cellB = lastRow.Cells[c];
				if (cellB == cell0)
				{
					if (lastBr0 != null) lastBr0.endColumn = c + 1;
					continue;
				}

				var b = cellB.p ?? borderBottom;
				var bPrev = (lastBr0 != null) ? lastBr0.renderer : BorderLine.Default;

				cell0 = cellB;
				if (lastBc0 == null && b.IsSameAs(bPrev))
				{
					if (lastBr0 != null) lastBr0.endColumn = c + 1;
					continue;
				}
				var mc = new CellBorders(c, rowCount);
				if (lastBc0 != null)
					mc.bottom = lastBc0.borders;
				if (lastBr0 != null)
				{
					if (!rtl) mc.top = lastBr0.renderer;
					else mc.right = lastBr0.renderer;
				}
				hs.Add(mc);

				if (!b.IsVisible)
				{
					lastBr0 = null;
					continue;
				}
				lastGr.c = Math.Max(lastGr.c, b.TotalWidth);
				lastBr0 = new GridLine(b, c, c + 1);
				bcsN.Add(lastBr0);
				if (!rtl) mc.right = lastBr0.renderer;
				else mc.top = lastBr0.renderer;
			}

			// The bottom-right corner joins whatever runs still reach both last grid lines.
			lastBc0 = null;
			if (brsN.Count > 0)
			{
				lastBc0 = brsN[brsN.Count - 1];
				if (lastBc0.endRow != rowCount) lastBc0 = null;
			}
			lastBr0 = null;
			if (bcsN.Count > 0)
			{
				lastBr0 = bcsN[bcsN.Count - 1];
				if (lastBr0.endColumn != columnCount) lastBr0 = null;
			}
			if (lastBc0 != null || lastBr0 != null)
			{
				var mc = new CellBorders(columnCount, rowCount);
				if (lastBc0 != null)
					mc.bottom = lastBc0.borders;
				if (lastBr0 != null)
				{
					if (!rtl) mc.top = lastBr0.renderer;
					else mc.right = lastBr0.renderer;
				}
				hs.Add(mc);
			}
		}

		/// <summary>
		/// Returns the first visible border, preferring a. The fallback c is used only when one
		/// argument is null and the other is null or invisible. For example, a = null with b
		/// invisible gives c, while a invisible and b invisible but both non-null gives b.
		/// </summary>
		private static BorderLine PickBorder(BorderLine a, BorderLine b, BorderLine c)
		{
			if (a == null)
			{
				if (b != null && b.IsVisible) return b;
				return c;
			}
			if (b == null)
			{
				if (a.IsVisible) return a;
				return c;
			}
			if (!a.IsVisible) return b;
			return a;
		}

		/// <summary>
		/// Gathers the current page's object rectangles, the column rectangle, and the pending
		/// rectangle and fragment of the cursor.
		/// </summary>
		private static GridBounds BuildTextBand(ColumnCursor a)
		{
			return CreateTextBand(a.CurrentPage.k(null), a.CurrentColumn.Rect, a.PendingRect, a.PendingFragment);
		}

		/// <summary>
		/// Computes the vertical band of the column below the pending content and returns it with
		/// its free intervals, given as flat start/end pairs, that no overlapping object covers. It
		/// returns null when the band or every interval is shorter than 10.
		/// </summary>
		private static GridBounds CreateTextBand(List<ObjectRect> a, LayoutRect b, LayoutRect c, TextFragment d)
		{
			List<float> d1 = null;

			// The band starts under the pending rectangle if there is one, else at the column top,
			// and is pushed down further by the pending fragment's e.
			float top = (c == null) ? b.P0Y : c.P2Y;
			if (d != null) top += d.e;
			float bottom = b.P2Y;

			GridBounds q = null;

			if (a.Count > 0)
			{
				// Example: band 0..100 with an object covering 30..50 gives [0,30,50,100]. A
				// further object at 95..120 trims this to [0,30,50,95].
				d1 = new List<float> { top, bottom };
				{
					for (int i = 0; i < a.Count; i++)
					{
						var ft = a[i];
						if (ft.Top < bottom && ft.Bottom > top &&
							ft.Left < b.P1X && ft.Right > b.P0X)
						{
							// Pairs are sorted top to bottom and are walked from the last, so an
							// insertion after index j never disturbs pairs still to be visited.
							for (int j = d1.Count - 2; j >= 0; j -= 2)
							{
								float m = d1[j];

								if (ft.Bottom <= m) continue;
								float n = d1[j + 1];
								// The object lies below this interval, so every earlier pair,
								// which is higher still, is untouched.
								if (ft.Top >= n)
								{
									break;
								}

								// The object covers the start of the interval: the start is
								// trimmed to the object's bottom, or the interval is removed if
								// the object also reaches its end.
								if (ft.Top <= m)
								{
									if (ft.Bottom < n)
									{
										d1[j] = ft.Bottom;
									}
									else
									{
										d1.RemoveAt(j);
										d1.RemoveAt(j);
									}
								}
								else
								{
									// The object starts inside the interval, so the interval ends
									// at the object's top. If the object ends before the interval
									// did, the remainder below it becomes a new pair.
									d1[j + 1] = ft.Top;
									if (ft.Bottom < n)
									{
										d1.Insert(j + 2, ft.Bottom);
										d1.Insert(j + 3, n);
									}
								}
							}
						}
					}

					// Drops intervals shorter than 10; for example, a 50..55 gap left between two
					// objects is discarded.
					for (int i = d1.Count - 2; i >= 0; i -= 2)
					{
						float m = d1[i];
						if (d1[i + 1] - m < 10)
						{
							d1.RemoveAt(i);
							d1.RemoveAt(i);
						}
					}
				}
			}

			if (bottom - top >= 10)
			{
				// With no objects d1 stays null and the whole band is used. If objects removed
				// every interval, no band is returned.
				if (d1 == null || d1.Count > 0)
				{
					q = new GridBounds(d1, b.P0X, b.P1X, top, bottom);
				}
			}
			return q;
		}

		private static void SetTableWidth(TableFragment a, float b)
		{
			// The result for width b is cached in hv_, and layout is redone only when b moves by
			// more than 0.1.
			if (Math.Abs(a.hv_ - b) > 0.1f)
			{
				ResolveColumnWidths(a, b, null);
				float d1 = b;
				// A percentage table width above 100 lets the limit exceed b; for example, j = 150
				// with b = 400 allows 600.
				if (a.k && a.i && a.j > 100)
				{
					d1 *= a.j * 1e-2f;
				}
				if (a.ActualWidth > d1 + 0.1f)
				{
					// Columns are squeezed only when the table has no set width or a percentage
					// one. A table with an absolute width keeps its overflow.
					if (!a.k || a.i)
					{
						FitColumnsToWidth(a, d1);
					}
				}

				// Column widths must be settled before the span widths, row heights and a.c() are
				// computed from them, so the order here is fixed.
				ApplySpanWidths(a);

				ComputeRowHeights(a);
				a.c();
				a.hv_ = b;
			}
		}

		/// <summary>
		/// Computes each column's ActualWidth and the table's ActualWidth for an available width b.
		/// Cell preferences and measured contents go into the column fields b/c and d/e (absolute
		/// and percentage widths) and h/i and f/g (the measured Bottom and Spacing values with
		/// their flags). When c is given, the table is nested in a cell, and its totals are folded
		/// into that cell's measure.
		/// </summary>
		private static void ResolveColumnWidths(TableFragment a, float b, GeometryValues c)
		{
			var columns = a.Columns;
			var rows = a.Rows;
			int columnCount = columns.Count;
			int rowCount = rows.Count;
			var gcs = a.GridColumns;

			float sspc;
			// sspc is the width not owned by any column. In collapsed mode it is half of each
			// outer grid line. Otherwise it is the spacing of every grid line except the last
			// interior one counted once, plus the last line and w.End.
			if (!a.t)
			{
				sspc = (gcs[0].c + gcs[columnCount].c) * 0.5f;
			}
			else
			{
				sspc = gcs[columnCount].c + a.w.End;
				for (int i = 0; i < columnCount; i++)
				{
					sspc += gcs[i].c;
				}
			}

			float tableWidth = -1;
			// A set table width is either absolute (a.j) or a percentage of b, less a.h unless a.l
			// is set. Either way, sspc is removed so that it compares with column totals.
			if (a.k)
			{
				if (!a.i)
				{
					tableWidth = a.j;
				}
				else
				{
					if (!a.l) tableWidth = (b - a.h) * a.j * 1e-2f;
					else tableWidth = b * a.j * 1e-2f;
				}
				tableWidth -= sspc;
			}

			b -= sspc;
			for (int i = 0; i < columnCount; i++)
			{
				float maxWidth = -1;
				float maxWidthC = -1;
				// Only cells one column wide feed the column's own preferred widths. Wider cells
				// are distributed over their columns further below.
				for (int r = 0; r < rowCount; r++)
				{
					var cell = rows[r].Cells[i];
					if (cell.ColumnSpan == 1 && cell.RowIndex == r)
					{
						if (cell.k)
						{
							if (!cell.i)
							{
								maxWidth = Math.Max(maxWidth, cell.j);
							}
							else
							{
								maxWidthC = Math.Max(maxWidthC, cell.j);
							}
						}
					}
				}

				var column = columns[i];
				if (maxWidth > 0)
				{
					column.b = maxWidth;
				}
				else
				{
					column.c = false;
				}
				if (maxWidthC > 0)
				{
					column.d = maxWidthC;
				}
				else
				{
					column.e = false;
				}

				float maxWait = -1;
				float maxWaitC = -1;
				for (int r = 0; r < rowCount; r++)
				{
					var cell = rows[r].Cells[i];
					if (cell.ColumnIndex == i && cell.RowIndex == r)
					{
						// Each cell is laid out once at its origin. It gets its absolute width if
						// set, else that percentage of the table width (or of b when the table
						// width is unknown).
						float tw = tableWidth > 0 ? tableWidth : b;
						if (cell.k)
						{
							if (!cell.i)
							{
								tw = cell.j;
							}
							else
							{
								tw *= cell.j * 1e-2f;
							}
						}
						LayoutCell(cell, tw);

						if (cell.ColumnSpan == 1)
						{
							maxWait = Math.Max(maxWait, cell.b.Bottom);
							if (!cell.k)
							{
								if (!cell.e || !column.a)
								{
									maxWaitC = Math.Max(maxWaitC, cell.b.Spacing);
								}
							}
						}
					}
				}
				if (maxWait > 0)
				{
					column.h = maxWait;
				}
				else
				{
					column.i = false;
				}
				if (maxWaitC > 0)
				{
					column.f = maxWaitC;
				}
				else
				{
					column.g = false;
				}
			}

			// A cell spanning several columns only adds width that its columns don't already
			// cover, split evenly. For example, j = 300 over 3 columns where one already has b =
			// 60 leaves 240, or 80 each: that column becomes 140, and the others get 80.
			for (int i = 0; i < columnCount; i++)
			{
				for (int r = 0; r < rowCount; r++)
				{
					var cell = rows[r].Cells[i];
					int cspan = cell.ColumnSpan;
					if (cspan > 1 && cell.ColumnIndex == i && cell.RowIndex == r)
					{
						float tw;
						if (cell.k)
						{
							float v = cell.j;
							if (!cell.i)
							{
								for (int j = 0; j < cspan; j++)
								{
									var column = columns[i + j];
									if (column.c)
									{
										v -= column.b;
									}
								}

								// In separated mode, the spacing of the grid lines inside the span
								// is already part of the cell's width, so it is taken off before
								// splitting.
								if (a.t)
								{
									for (int k = 1; k < cspan; k++)
									{
										v -= gcs[i + k].c;
									}
								}

								if (v > 0)
								{
									v /= cspan;
									for (int j = 0; j < cspan; j++)
									{
										var column = columns[i + j];
										if (column.c)
										{
											column.b += v;
										}
										else
										{
											column.b = v;
										}
									}
								}
							}
							else
							{
								for (int j = 0; j < cspan; j++)
								{
									var column = columns[i + j];
									if (column.e)
									{
										v -= column.d;
									}
								}
								if (v > 0)
								{
									v /= cspan;
									for (int j = 0; j < cspan; j++)
									{
										var column = columns[i + j];
										if (column.e)
										{
											column.d += v;
										}
										else
										{
											column.d = v;
										}
									}
								}
							}
						}

						tw = cell.b.Bottom;
						if (tw > 0)
						{
							for (int j = 0; j < cspan; j++)
							{
								var column = columns[i + j];
								if (column.i)
								{
									tw -= column.h;
								}
							}

							if (a.t)
							{
								for (int k = 1; k < cspan; k++)
								{
									tw -= gcs[i + k].c;
								}
							}

							if (tw > 0)
							{
								tw /= cspan;
								for (int j = 0; j < cspan; j++)
								{
									var column = columns[i + j];
									if (column.i)
									{
										column.h += tw;
									}
									else
									{
										column.h = tw;
									}
								}
							}
						}

						tw = cell.b.Spacing;
						if (tw > 0 && !cell.k)
						{
							// Columns with a set a, when the cell has e, are filled from their
							// absolute width instead of getting a share, so they are left out of
							// the divisor cn.
							int cn = cspan;
							for (int j = 0; j < cspan; j++)
							{
								var column = columns[i + j];
								if (column.g)
								{
									tw -= column.f;
								}
								else if (cell.e && column.a)
								{
									if (column.c)
									{
										tw -= column.b;
									}
									cn--;
								}
							}

							if (a.t)
							{
								for (int k = 1; k < cspan; k++)
								{
									tw -= gcs[i + k].c;
								}
							}

							if (tw > 0 && cn > 0)
							{
								tw /= cn;
								for (int j = 0; j < cspan; j++)
								{
									var column = columns[i + j];
									if (column.g)
									{
										column.f += tw;
									}
									else if (!cell.e || !column.a)
									{
										column.f = tw;
									}
								}
							}
						}
					}
				}
			}

			// Without a set table width, one is derived from columns that have both a percentage
			// and a measured Spacing value. For example, f = 50 at d = 25% implies 200. The
			// largest such value is used, capped at b, and percentages of 4 or less are skipped.
			if (tableWidth < 0)
			{
				for (int i = 0; i < columnCount; i++)
				{
					var column = columns[i];
					if (column.e && column.g)
					{
						float w = column.d;
						if (w > 4)
						{
							float tw = column.f * 100 / w;
							if (tableWidth < tw)
								tableWidth = tw;
						}
					}
				}
				if (tableWidth > b)
					tableWidth = b;
			}

			float totalWidth = 0;
			float totalWait = sspc;
			int acel = 0;
			for (int i = 0; i < columnCount; i++)
			{
				var column = columns[i];
				if (!column.a) ++acel;

				if (column.i)
					totalWait += column.h;

				float cw = 0;
				// A column takes its measured width (f, else h) unless it has a set and a.y is
				// off. It is then raised to its absolute minimum and to its share of the table
				// width.
				if (a.y || !column.a)
				{
					if (column.g)
					{
						cw = column.f;
					}
					else
					if (column.i)
					{
						cw = column.h;
					}
				}

				if (column.c)
				{
					if (cw < column.b) cw = column.b;
				}
				if (column.e && tableWidth > 0)
				{
					float ppc = tableWidth * column.d * 1e-2f;
					if (cw < ppc) cw = ppc;
				}
				column.ActualWidth = cw;
				totalWidth += cw;
			}
			// A shortfall is spread over the columns without a set a, or over all columns if there
			// are none. For example, a width of 400 with 300 used and two such columns adds 50 to
			// each.
			if (totalWidth < tableWidth)
			{
				if (acel > 0)
				{
					float ex = (tableWidth - totalWidth) / acel;
					for (int i = 0; i < columnCount; i++)
					{
						var column = columns[i];
						if (!column.a) column.ActualWidth += ex;
					}
				}
				else
				{
					float ex = (tableWidth - totalWidth) / columnCount;
					for (int i = 0; i < columnCount; i++)
					{
						columns[i].ActualWidth += ex;
					}
				}
				totalWidth = tableWidth;
			}

			totalWidth += sspc;
			a.ActualWidth = totalWidth;

			if (c != null)
			{
				// For a nested table, the enclosing cell's Bottom and Offset become at least sspc
				// plus the sum of column h values, and its Spacing becomes at least the table's
				// full width.
				c.Bottom = Math.Max(c.Bottom, totalWait);
				c.Offset = Math.Max(c.Offset, totalWait);
				c.Spacing = Math.Max(c.Spacing, totalWidth);
			}
		}


		/// <summary>
		/// Returns the content insets on the cell's two horizontal sides: b for the left and c for
		/// the right. They come from the cell's own spacing, or from the table's if the cell has
		/// none.
		/// </summary>
		private static void GetCellSpacing(TableCell a, out float b, out float c)
		{
			var table = a.Table;
			var gcs = table.GridColumns;
			var ms = (a.f ?? table.x);
			b = ms.Origin;
			c = ms.Size;
			var ms2 = a.g;
			if (ms2 != null)
			{
				b += ms2.Origin;
				c += ms2.Size;
			}
			else
			{
				// In collapsed mode each inset is at least half of the adjoining grid line, for
				// example max(5, 12 × 0.5) = 6. In rtl the cell's first grid line is on its right,
				// so the sides swap.
				if (!table.f)
				{
					b = Math.Max(b, gcs[a.ColumnIndex].c * 0.5f);
					c = Math.Max(c, gcs[a.ColumnIndex + a.ColumnSpan].c * 0.5f);
				}
				else
				{
					b = Math.Max(b, gcs[a.ColumnIndex + a.ColumnSpan].c * 0.5f);
					c = Math.Max(c, gcs[a.ColumnIndex].c * 0.5f);
				}
			}
		}

		/// <summary>
		/// Measures a cell laid out in width b and leaves the results in a.b. Bottom, Offset and
		/// Spacing stay -1 until a paragraph or nested table measures something. Nested tables
		/// recurse through ResolveColumnWidths with the inner width.
		/// </summary>
		private static void LayoutCell(TableCell a, float b)
		{
			float d, e;
			GetCellSpacing(a, out d, out e);
			float pd = d + e;
			b -= pd;

			var size = a.b;
			size.Left = b;
			size.Top = b * 20000;
			// -1 marks a value as not measured; the checks below rely on it staying at or below
			// zero.
			size.Spacing = -1;
			size.Bottom = -1;
			size.Offset = -1;
			var fs = a.c;
			for (int i = 0; i < fs.Count; i++)
			{
				var f = fs[i];
				if (f.Kind == ItemKind.c && !a.d)
				{
					MeasureTextCellWidths((ParagraphItem)f, a, size);
				}
				else if (f.Kind == ItemKind.d)
				{
					var tf = (TableCellItem)f;
					ResolveColumnWidths(tf.Fragment, b, size);
				}
			}
			// Insets are added back onto measured values. For example, insets 4 and 6 with Bottom
			// 80 give 90. A cell with nothing measured gets exactly the insets, 10.
			if (size.Bottom > 0)
			{
				size.Bottom += pd;
				size.Offset += pd;
			}
			else
			{
				size.Bottom = pd;
				size.Offset = pd;
			}

			// When no Spacing value was measured, it falls back to Bottom, which already includes
			// the insets.
			if (size.Spacing > 0)
			{
				size.Spacing += pd;
			}
			else
			{
				size.Spacing = size.Bottom;
			}
		}
	}
}
