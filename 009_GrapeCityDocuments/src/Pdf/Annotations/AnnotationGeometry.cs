#nullable enable

using System;
using System.Collections.Generic;
using System.Drawing;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Pdf.Graphics;

namespace GrapeCity.Documents.Pdf.Annotations
{
	/// <summary>Colours, sizes and coordinates of the drawing of markup annotations.</summary>
	internal static class MarkupGeometry
	{
		/// <summary>How far a line ending reaches from its end point, in line widths.</summary>
		internal const float LineEndingReach = 6f;

		/// <summary>The colour with its alpha multiplied by the opacity (0 to 1).</summary>
		internal static Color ApplyOpacity(float opacity, Color color)
		{
			var alpha = (int)Math.Round(color.A * Math.Max(0f, Math.Min(1f, opacity)));
			return Color.FromArgb(alpha, color);
		}

		/// <summary>How far a line ending of a line of this width reaches from the line's end point.</summary>
		internal static float LineEndingSize(float lineWidth) => LineEndingReach * Math.Max(lineWidth, 1f);

		/// <summary>
		/// A dash pattern in user space units (as PDF gives it) in line widths (as pens take it);
		/// null for a solid line.
		/// </summary>
		internal static float[]? DashInLineWidths(float[]? dash, float lineWidth)
		{
			if (dash == null || dash.Length == 0)
				return null;
			var w = lineWidth > 0 ? lineWidth : 1f;
			var result = new float[dash.Length];
			for (int i = 0; i < dash.Length; i++)
				result[i] = dash[i] / w;
			return result;
		}

		/// <summary>Maps points of the page's PDF space (y up) to page space (y down from the top), in place.</summary>
		internal static void ToPageSpace(Page page, PointF[] points)
		{
			if (page == null || points == null)
				return;
			var box = page.MediaBox;
			for (int i = 0; i < points.Length; i++)
				points[i] = new PointF(points[i].X - box.X, box.Y + box.Height - points[i].Y);
		}
	}

	/// <summary>Colour tests of annotation drawing.</summary>
	internal static class AnnotationColors
	{
		/// <summary>True when the colour paints something (it is not fully transparent).</summary>
		internal static bool PaintsSomething(Color color) => color.A > 0;
	}

	/// <summary>Number comparisons of annotation geometry.</summary>
	internal static class QuadGeometry
	{
		/// <summary>The tolerance under which two values count as equal.</summary>
		internal const float Epsilon = 1e-5f;

		/// <summary>True when the two values are equal within <see cref="Epsilon"/>.</summary>
		internal static bool AreClose(float a, float b) => Math.Abs(a - b) <= Epsilon;
	}

	/// <summary>Drawing of lines with line endings (polyline and line annotations).</summary>
	internal static class AnnotationDrawing
	{
		/// <summary>
		/// Draws an open line through the points with the line endings at its first and last
		/// points; closed endings (square, circle, diamond, closed arrows) are filled with the
		/// interior colour. Each ending fits within <see cref="MarkupGeometry.LineEndingSize"/> of its end point.
		/// </summary>
		internal static void DrawPdfLine(this GcGraphics g, PointF[] points, float width, Color color, float[]? dash, LineEndingStyle start, LineEndingStyle end, Color interior)
		{
			if (points == null || points.Length == 0 || color.A == 0)
				return;
			var pen = new Pen(color, width);
			if (dash != null && dash.Length > 0)
				pen.DashPattern = dash;
			if (points.Length > 1)
				g.DrawLines(points, pen);
			// Endings are drawn solid.
			var solid = new Pen(color, width);
			if (points.Length > 1)
			{
				DrawEnding(g, points[0], points[1], start, width, solid, interior);
				DrawEnding(g, points[points.Length - 1], points[points.Length - 2], end, width, solid, interior);
			}
		}

		/// <summary>Draws an ending at the point p, of the segment that comes from the point from.</summary>
		private static void DrawEnding(GcGraphics g, PointF p, PointF from, LineEndingStyle style, float width, Pen pen, Color interior)
		{
			if (style == LineEndingStyle.None)
				return;
			float dx = p.X - from.X, dy = p.Y - from.Y;
			float len = (float)Math.Sqrt(dx * dx + dy * dy);
			// The unit vector along the line towards the end point, and its normal.
			float ux = len > 0 ? dx / len : 1f, uy = len > 0 ? dy / len : 0f;
			float nx = -uy, ny = ux;
			float size = MarkupGeometry.LineEndingSize(width) / 2f;
			PointF At(float along, float across) => new PointF(p.X + ux * along + nx * across, p.Y + uy * along + ny * across);
			switch (style)
			{
				case LineEndingStyle.Square:
					Closed(g, new[] { At(-size, -size), At(size, -size), At(size, size), At(-size, size) }, pen, interior);
					break;
				case LineEndingStyle.Diamond:
					Closed(g, new[] { At(-size, 0), At(0, -size), At(size, 0), At(0, size) }, pen, interior);
					break;
				case LineEndingStyle.Circle:
					var rect = new RectangleF(p.X - size, p.Y - size, 2 * size, 2 * size);
					if (interior.A > 0)
						g.FillEllipse(rect, interior);
					g.DrawEllipse(rect, pen);
					break;
				case LineEndingStyle.OpenArrow:
					g.DrawLines(new[] { At(-2 * size, -size), p, At(-2 * size, size) }, pen);
					break;
				case LineEndingStyle.ClosedArrow:
					Closed(g, new[] { At(-2 * size, -size), p, At(-2 * size, size) }, pen, interior);
					break;
				case LineEndingStyle.ROpenArrow:
					g.DrawLines(new[] { At(0, -size), At(-2 * size, 0), At(0, size) }, pen);
					break;
				case LineEndingStyle.RClosedArrow:
					Closed(g, new[] { At(0, -size), At(-2 * size, 0), At(0, size) }, pen, interior);
					break;
				case LineEndingStyle.Butt:
					g.DrawLine(At(0, -size), At(0, size), pen);
					break;
				case LineEndingStyle.Slash:
					// A short line at 30 degrees off the perpendicular.
					float s = size * 0.5f, c = size * 0.866f;
					g.DrawLine(At(-s, -c), At(s, c), pen);
					break;
			}
		}

		private static void Closed(GcGraphics g, PointF[] polygon, Pen pen, Color interior)
		{
			if (interior.A > 0)
				g.FillPolygon(polygon, interior);
			g.DrawPolygon(polygon, pen);
		}
	}
}
