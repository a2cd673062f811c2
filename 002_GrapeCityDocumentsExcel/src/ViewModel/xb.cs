/*
 * Builds small vector glyphs (a stroked two-segment polyline outline, joined lines and an optional
 * inner rectangle) and adds them to a clipped group shape. It also lays out a printed page's
 * columns as bands placed side by side. LineShapeFactory converts design-space geometry into EMU
 * path segments scaled to the target bounds. PageColumnLayout gathers title, body and tail column
 * ranges and hands them to LayoutRowGroups, which positions one band per non-null group and sizes
 * the whole layout.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.ViewModel
{
	internal static class LineShapeFactory
	{
		internal static void AddJoinedPath(ClippedGroupShape container, RectD bounds, ArgbColor color, double lineWidth)
		{
			GroupShape shape = new OutlineShapeBuilder(lineWidth, 0.0, color, color)
			{
				n = bounds.Left,
				o = bounds.Top,
				p = bounds.Width,
				q = bounds.Height
			}.a();
			// Round joins are set on the built shape before the outline segments are added to the
			// first entry of its path list, which must already exist after the builder runs.
			shape.gj.JoinStyle = GrapeCity.Documents.Excel.Drawing.LineJoinStyle.Round;
			shape.gi[0].e.AddRange(LineShapeFactory.BuildArrowOutline(bounds));
			container.f.Add(shape);
		}

		internal static void AddJoinedLine(ClippedGroupShape container, RectD bounds, ArgbColor color, double gap, double lineWidth)
		{
			GroupShape shape = new OutlineShapeBuilder(lineWidth, gap, color, color)
			{
				n = bounds.Left,
				o = bounds.Top,
				p = bounds.Width,
				q = bounds.Height,
				k = 1.0
			}.a();
			shape.gj.JoinStyle = GrapeCity.Documents.Excel.Drawing.LineJoinStyle.Round;
			container.f.Add(shape);
		}

		internal static void AddJoinedLineWithTail(ClippedGroupShape container, RectD bounds, ArgbColor color, double gap, double lineWidth, bool withTail)
		{
			// The line is built before bounds is shrunk, so it uses the full rectangle.
			LineShapeFactory.AddJoinedLine(container, bounds, color, gap, lineWidth);
			if (withTail)
			{
				// Shrinks the rectangle by a quarter of its width so the tail sits inside the
				// line's area, e.g. width 8 gives an inflate of -2.
				bounds.Inflate(-bounds.Width / 4.0);
				RectangleShape tail = new RectangleShape(bounds, color, null);
				container.f.Add(tail);
			}
		}

		/// <summary>
		/// Traces a closed outline around a stroke of width 1.3 through (0,3), (2,5) and (6,1),
		/// offset by (2.5, 2). Each edge is moved half the stroke width along its left normal to
		/// get outer and inner edges.
		/// </summary>
		internal static List<PathSegment> BuildArrowOutline(RectD bounds)
		{
			double originX = 2.5;
			double originY = 2.0;
			double strokeWidth = 1.3;
			double capRadius = strokeWidth * 0.5;
			double x0 = originX + 0.0;
			double y0 = originY + 3.0;
			double x1 = originX + 2.0;
			double y1 = originY + 5.0;
			double x2 = originX + 6.0;
			double y2 = originY + 1.0;
			// With these constants the first edge is (2,2), length about 2.828, and the second is
			// (4,-4), length about 5.657, giving normals (-0.707, 0.707) and (0.707, 0.707).
			double dx1 = x1 - x0;
			double dy1 = y1 - y0;
			double dx2 = x2 - x1;
			double dy2 = y2 - y1;
			double length1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
			double length2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2);
			double normalX1 = (0.0 - dy1) / length1;
			double normalY1 = dx1 / length1;
			double normalX2 = (0.0 - dy2) / length2;
			double normalY2 = dx2 / length2;
			double halfWidth = strokeWidth / 2.0;
			double outerX0 = x0 + halfWidth * normalX1;
			double outerY0 = y0 + halfWidth * normalY1;
			double outerX2 = x2 + halfWidth * normalX2;
			double outerY2 = y2 + halfWidth * normalY2;
			// Here cross = 2*(-4) - 2*4 = -16. It is non-zero because the two edges are not
			// parallel, which the intersection formulas below rely on since they divide by it.
			double cross = dx1 * dy2 - dy1 * dx2;
			// Solves for the distance along the first offset edge where it meets the second offset
			// edge, giving the point where the outer edges join.
			double outerT = ((outerX2 - outerX0) * dy2 - (outerY2 - outerY0) * dx2) / cross;
			double outerJoinX = outerX0 + outerT * dx1;
			double outerJoinY = outerY0 + outerT * dy1;
			double innerX0 = x0 - halfWidth * normalX1;
			double innerY0 = y0 - halfWidth * normalY1;
			double innerX2 = x2 - halfWidth * normalX2;
			double innerY2 = y2 - halfWidth * normalY2;
			double innerT = ((innerX2 - innerX0) * dy2 - (innerY2 - innerY0) * dx2) / cross;
			double innerJoinX = innerX0 + innerT * dx1;
			double innerJoinY = innerY0 + innerT * dy1;
			// Backs off from the outer join by the cap radius along the first edge, so the
			// following arc rounds that corner.
			double outerCapX = outerJoinX - capRadius * dx1 / length1;
			double outerCapY = outerJoinY - capRadius * dy1 / length1;
			// Degrees: angle1 = 45, angle2 = -45, so turnAngle = -90, the arc's sweep at the join.
			double angle1 = Math.Atan2(dy1, dx1) * 180.0 / Math.PI;
			double angle2 = Math.Atan2(dy2, dx2) * 180.0 / Math.PI;
			double turnAngle = angle2 - angle1;
			return new List<PathSegment>
			{
				new PathMoveSegment
				{
					// Each design coordinate is scaled by the bounds size in points divided by
					// 13.2, added to the bounds origin, then converted to EMU. The path runs along
					// the outer edge, around a half-turn cap, back along the inner edge, around
					// the start cap, then closes.
					b = FontMetrics.PointsToEmu(bounds.Left + outerX0 * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					c = FontMetrics.PointsToEmu(bounds.Top + outerY0 * FontMetrics.PixelsToPoints(bounds.Height) / 13.2),
					a = PathCommand.MoveTo
				},
				new PathMoveSegment
				{
					b = FontMetrics.PointsToEmu(bounds.Left + outerCapX * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					c = FontMetrics.PointsToEmu(bounds.Top + outerCapY * FontMetrics.PixelsToPoints(bounds.Height) / 13.2),
					a = PathCommand.LnTo
				},
				new ArcPathCommand
				{
					a = PathCommand.ArcTo,
					g = FontMetrics.ToOoxmlAngle(angle1 + 90.0),
					h = FontMetrics.ToOoxmlAngle(turnAngle),
					e = FontMetrics.PointsToEmu(capRadius * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					f = FontMetrics.PointsToEmu(capRadius * FontMetrics.PixelsToPoints(bounds.Height) / 13.2)
				},
				new PathMoveSegment
				{
					b = FontMetrics.PointsToEmu(bounds.Left + outerX2 * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					c = FontMetrics.PointsToEmu(bounds.Top + outerY2 * FontMetrics.PixelsToPoints(bounds.Height) / 13.2),
					a = PathCommand.LnTo
				},
				new ArcPathCommand
				{
					a = PathCommand.ArcTo,
					g = FontMetrics.ToOoxmlAngle(angle2 + 90.0),
					h = FontMetrics.ToOoxmlAngle(-180.0),
					e = FontMetrics.PointsToEmu(capRadius * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					f = FontMetrics.PointsToEmu(capRadius * FontMetrics.PixelsToPoints(bounds.Height) / 13.2)
				},
				new PathMoveSegment
				{
					b = FontMetrics.PointsToEmu(bounds.Left + innerJoinX * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					c = FontMetrics.PointsToEmu(bounds.Top + innerJoinY * FontMetrics.PixelsToPoints(bounds.Height) / 13.2),
					a = PathCommand.LnTo
				},
				new PathMoveSegment
				{
					b = FontMetrics.PointsToEmu(bounds.Left + innerX0 * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					c = FontMetrics.PointsToEmu(bounds.Top + innerY0 * FontMetrics.PixelsToPoints(bounds.Height) / 13.2),
					a = PathCommand.LnTo
				},
				new ArcPathCommand
				{
					a = PathCommand.ArcTo,
					g = FontMetrics.ToOoxmlAngle(angle1 - 90.0),
					h = FontMetrics.ToOoxmlAngle(-180.0),
					e = FontMetrics.PointsToEmu(capRadius * FontMetrics.PixelsToPoints(bounds.Width) / 13.2),
					f = FontMetrics.PointsToEmu(capRadius * FontMetrics.PixelsToPoints(bounds.Height) / 13.2)
				},
				new ClosePathSegment
				{
					a = PathCommand.Close
				}
			};
		}
	}
	internal class PageColumnLayout : ViewModelItem
	{
		public PageColumnLayout(PrintContext context, PageContentInfo content, bool flag)
		{
			RangeImpl range = (RangeImpl)content.Range;
			int column = range.Column;
			int lastColumn = range.Column + range.ColumnCount - 1;
			double height = content.g(context);
			List<ColumnCell[]> groups = new List<ColumnCell[]>();
			// A negative start means there are no title columns, so no group is added.
			if (content.TitleColumnStart >= 0)
			{
				groups.Add(GetColumnCells(context, content.TitleColumnStart, content.TitleColumnEnd));
			}
			groups.Add(GetColumnCells(context, column, lastColumn));
			if (content.TailColumnStart >= 0)
			{
				groups.Add(GetColumnCells(context, content.TailColumnStart, content.TailColumnEnd));
			}
			LayoutRowGroups(context, groups.ToArray(), height, flag);
		}

		private ColumnCell[] GetColumnCells(PrintContext context, int firstColumn, int lastColumn)
		{
			int first = context.i.n.m(firstColumn);
			// Taking the entry before the next column's first one makes the range include every
			// entry of the last column.
			int last = context.i.n.m(lastColumn + 1) - 1;
			return context.i.n.g(first, last);
		}

		public void LayoutRowGroups(PrintContext context, ColumnCell[][] columnGroups, double height, bool flag)
		{
			// Clearing first keeps a repeated layout from stacking duplicate bands.
			Children.Clear();
			double offset = 0.0;
			foreach (ColumnCell[] cells in columnGroups)
			{
				// Null groups are skipped and do not advance the offset.
				if (cells != null)
				{
					ColumnBand group = new ColumnBand();
					group.a(context, cells, height, flag);
					group.Left = offset;
					Children.Add(group);
					// Bands are placed left to right. For example, title widths of 40 and body
					// widths of 100 put the body band at Left 40 and make the total Width 140.
					offset += SumWidths(cells);
				}
			}
			Height = height;
			Width = offset;
		}

		private double SumWidths(ColumnCell[] cells)
		{
			double total = 0.0;
			foreach (ColumnCell cell in cells)
			{
				total += cell.b;
			}
			return total;
		}
	}
}
