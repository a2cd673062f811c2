/*
 * Describes one border edge (color, width, style) and paints it with GcGraphics as straight or
 * dashed strokes, as bands of parallel strokes, or as hatch-filled bands. UpdateLayout turns Width
 * and Style into the band's total thickness and the thicknesses of its leading, center and
 * trailing strokes. Every draw and join method reads those cached values, so UpdateLayout must run
 * after Width or Style changes. DrawHorizontal and DrawVertical paint a whole run along a
 * centerline, while the Draw*Segments methods let each parallel stroke stop at its own coordinate.
 * The pair, corner, tee and cross methods work on a joint cell whose center is where the
 * centerlines meet, and DrawJoinedBorders uses them to draw a rectangle's four sides and corners,
 * inside or outside the bounds.
 */
namespace GrapeCity.Documents.Fields
{
	internal class BorderLine
	{
		/// <summary>
		/// Fallback used by the constructor and whenever BorderColor is set to an empty Color.
		/// </summary>
		internal static readonly System.Drawing.Color DefaultColor = System.Drawing.Color.Black;

		/// <summary>
		/// Shared instance built by the parameterless constructor; its cached layout values stay
		/// zero until UpdateLayout is called on it.
		/// </summary>
		internal static readonly BorderLine Default = new BorderLine();

		/// <summary>
		/// Dash patterns given to Pen.DashPattern for LineStyle.c through g, as alternating dash
		/// and gap lengths; DrawStyledLine, DrawHorizontal and DrawVertical all share these arrays.
		/// </summary>
		private static readonly float[] DottedPattern = new float[2] { 1f, 1f };

		private static readonly float[] DashSmallGapPattern = new float[2] { 4f, 1f };

		private static readonly float[] DashedPattern = new float[2] { 4f, 4f };

		private static readonly float[] DotDashPattern = new float[4] { 7f, 3f, 3f, 3f };

		private static readonly float[] DotDotDashPattern = new float[6] { 6f, 2f, 2f, 2f, 2f, 2f };

		/// <summary>
		/// Hatch styles that fill the band for LineStyle.s, t and u. The first two paint with the
		/// border color; the third uses the dark and light shades from GetShadeColors.
		/// </summary>
		private const GrapeCity.Documents.Drawing.HatchStyle WaveHatch = (GrapeCity.Documents.Drawing.HatchStyle)68;

		private const GrapeCity.Documents.Drawing.HatchStyle DoubleWaveHatch = (GrapeCity.Documents.Drawing.HatchStyle)64;

		private const GrapeCity.Documents.Drawing.HatchStyle TwoToneHatch = (GrapeCity.Documents.Drawing.HatchStyle)67;

		private System.Drawing.Color color;

		private LineStyle style;

		private float width;

		/// <summary>
		/// Full thickness of the band across its centerline, set only by UpdateLayout. Join methods
		/// use half of it to place a crossing border at this band's outer edge.
		/// </summary>
		private float totalWidth;

		/// <summary>
		/// Thickness of the stroke on the leading side of the band (smaller x or y), set by
		/// UpdateLayout. Joins add it to the outer edge to reach the inner side of that stroke.
		/// </summary>
		private float leadingOffset;

		/// <summary>
		/// Half the width of the middle stroke for styles that have one, otherwise half of
		/// totalWidth. Joins use it to start or stop the other border's middle stroke.
		/// </summary>
		private float centerOffset;

		/// <summary>
		/// Thickness of the stroke on the trailing side (larger x or y). Joins subtract it from the
		/// outer edge to reach that stroke's inner side.
		/// </summary>
		private float trailingOffset;

		/// <summary>
		/// Extra thickness that only OuterWidth adds to totalWidth; no drawing method here reads
		/// it.
		/// </summary>
		private float additionalWidth;

		/// <summary>
		/// Sets only color and width. Style keeps its default value, and totalWidth and the offsets
		/// stay zero until UpdateLayout runs.
		/// </summary>
		internal BorderLine()
		{
			color = DefaultColor;
			width = 0.5f;
		}

		internal System.Drawing.Color BorderColor
		{
			get
			{
				return color;
			}
			set
			{
				// An empty Color is replaced by DefaultColor, so color is never empty once this
				// setter or the constructor has run.
				color = (value.IsEmpty ? DefaultColor : value);
			}
		}

		internal float TotalWidth => totalWidth;

		/// <summary>
		/// Distance from the centerline to either outer edge of the band; for example, totalWidth
		/// 2.0 gives 1.0.
		/// </summary>
		internal float HalfTotalWidth => totalWidth * 0.5f;

		internal float LeadingOffset => leadingOffset;

		internal float CenterOffset => centerOffset;

		internal float TrailingOffset => trailingOffset;

		/// <summary>
		/// Stroke width in drawing units. Setting it does not refresh totalWidth or the offsets;
		/// UpdateLayout does that.
		/// </summary>
		internal float Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}

		internal float AdditionalWidth
		{
			get
			{
				return additionalWidth;
			}
			set
			{
				additionalWidth = value;
			}
		}

		/// <summary>
		/// True for styles drawn as several parallel strokes. These are the only styles the segment
		/// methods draw, and the joins use this flag to choose between whole runs and per-stroke
		/// segments.
		/// </summary>
		internal bool IsCompound
		{
			get
			{
				LineStyle lineStyle = style;
				// Relies on the declaration order of LineStyle: values before h are not compound,
				// and every value from h through r is.
				if (lineStyle < LineStyle.h)
				{
					return false;
				}
				if (lineStyle <= LineStyle.r)
				{
					return true;
				}
				// Past r, only v and w are compound; the hatched styles s, t and u and any later
				// values are not.
				return lineStyle == LineStyle.v || lineStyle == LineStyle.w;
			}
		}

		/// <summary>
		/// LineStyle.a counts as no border, and DrawJoinedBorders skips sides that are not visible.
		/// </summary>
		internal bool IsVisible => style != LineStyle.a;

		/// <summary>
		/// Band thickness plus AdditionalWidth; the drawing methods in this class use TotalWidth,
		/// not this value.
		/// </summary>
		internal float OuterWidth => totalWidth + additionalWidth;

		/// <summary>
		/// Setting the style does not recompute the cached layout; call UpdateLayout afterwards.
		/// </summary>
		internal LineStyle Style
		{
			get
			{
				return style;
			}
			set
			{
				style = value;
			}
		}

		/// <summary>
		/// Decides whether two borders can be drawn as one continuous run by the pair, tee and
		/// cross methods. Other must not be null unless it is this same instance, because its
		/// fields are read directly.
		/// </summary>
		internal bool IsSameAs(BorderLine other)
		{
			if (this == other)
			{
				return true;
			}
			// Colors are compared by ARGB value, so two Colors with equal channels but different
			// names still match.
			if (style == other.style && color.ToArgb() == other.color.ToArgb())
			{
				// Widths within 0.05 count as equal: 0.5 against 0.54 matches, and 0.5 against
				// 0.56 does not.
				return System.Math.Abs(width - other.width) < 0.05f;
			}
			return false;
		}

		/// <summary>
		/// Draws the four sides of a rectangle and joins their corners. With outside false the
		/// bands lie inside bounds; with outside true they lie just outside it. Null or invisible
		/// sides are skipped and add no width, and a corner is joined only when both of its sides
		/// are present.
		/// </summary>
		internal static void DrawJoinedBorders(GrapeCity.Documents.Drawing.GcGraphics graphics, System.Drawing.RectangleF bounds, BorderLine leftBorder, BorderLine rightBorder, BorderLine topBorder, BorderLine bottomBorder, bool outside)
		{
			float leftWidth = 0f;
			float rightWidth = 0f;
			float topWidth = 0f;
			float bottomWidth = 0f;
			bool hasLeft = false;
			bool hasRight = false;
			bool hasTop = false;
			bool hasBottom = false;
			// A side takes part only when it exists and is visible; its width stays 0 otherwise.
			if (leftBorder != null && leftBorder.IsVisible)
			{
				leftWidth = leftBorder.TotalWidth;
				hasLeft = true;
			}
			if (rightBorder != null && rightBorder.IsVisible)
			{
				rightWidth = rightBorder.TotalWidth;
				hasRight = true;
			}
			if (topBorder != null && topBorder.IsVisible)
			{
				topWidth = topBorder.TotalWidth;
				hasTop = true;
			}
			if (bottomBorder != null && bottomBorder.IsVisible)
			{
				bottomWidth = bottomBorder.TotalWidth;
				hasBottom = true;
			}
			// The plain coordinates end up as the inner rectangle and the outer* coordinates as
			// the outer one; each corner cell lies between the two.
			float left = bounds.X;
			float right = bounds.Right;
			float top = bounds.Y;
			float bottom = bounds.Bottom;
			float outerLeft = left;
			float outerRight = right;
			float outerTop = top;
			float outerBottom = bottom;
			// Inside mode shrinks the inner rectangle by each band. Left and right shrink first,
			// so the top and bottom runs span only the gap between the vertical bands and leave
			// the corner cells to the join calls.
			if (!outside)
			{
				if (hasLeft)
				{
					left += leftWidth;
				}
				if (hasRight)
				{
					right -= rightWidth;
				}
				if (hasTop)
				{
					// The run's centerline sits half a band below the outer edge: with the top at
					// 10 and a width of 2, it is drawn at 11 and the inner top moves to 12.
					topBorder.DrawHorizontal(graphics, outerTop + topWidth * 0.5f, left, right);
					top += topWidth;
				}
				if (hasBottom)
				{
					bottomBorder.DrawHorizontal(graphics, outerBottom - bottomWidth * 0.5f, left, right);
					bottom -= bottomWidth;
				}
			}
			else
			{
				// Outside mode keeps bounds as the inner rectangle and grows the outer rectangle
				// by each band. The top and bottom runs span the original width and again leave
				// the corner cells to the joins.
				if (hasLeft)
				{
					outerLeft -= leftWidth;
				}
				if (hasRight)
				{
					outerRight += rightWidth;
				}
				if (hasTop)
				{
					// The centerline sits half a band above bounds.Y, so the band ends exactly at
					// the rectangle's top edge.
					topBorder.DrawHorizontal(graphics, top - topWidth * 0.5f, left, right);
					outerTop -= topWidth;
				}
				if (hasBottom)
				{
					bottomBorder.DrawHorizontal(graphics, bottom + bottomWidth * 0.5f, left, right);
					outerBottom += bottomWidth;
				}
			}
			// Vertical runs cover only the inner top to the inner bottom. Each corner is painted
			// by a join whose cell runs from the outer to the inner coordinates, so the cell's
			// center falls on both centerlines.
			if (hasLeft)
			{
				// outerLeft + leftWidth/2 is the left band's centerline in both modes. With X at
				// 10 and a width of 2, it is 11 inside, and 9 outside because outerLeft was moved
				// to 8.
				leftBorder.DrawVertical(graphics, outerLeft + leftWidth * 0.5f, top, bottom);
				if (hasTop)
				{
					// The top-left cell needs arms going right and down, which is the shape
					// DrawJoinTopLeft draws.
					DrawJoinTopLeft(graphics, topBorder, leftBorder, outerLeft, outerTop, left, top);
				}
				if (hasBottom)
				{
					// The bottom-left cell needs a vertical arm going up and a horizontal arm
					// going right, which is the shape DrawJoinTopRight draws.
					DrawJoinTopRight(graphics, bottomBorder, leftBorder, outerLeft, bottom, left, outerBottom);
				}
			}
			if (hasRight)
			{
				rightBorder.DrawVertical(graphics, outerRight - rightWidth * 0.5f, top, bottom);
				if (hasTop)
				{
					// The top-right cell needs a horizontal arm coming from the left and a
					// vertical arm going down, which is the shape DrawJoinBottomLeft draws.
					DrawJoinBottomLeft(graphics, topBorder, rightBorder, right, outerTop, outerRight, top);
				}
				if (hasBottom)
				{
					// The bottom-right cell takes arms going left and up, which is the shape of
					// DrawJoinBottomRight.
					DrawJoinBottomRight(graphics, bottomBorder, rightBorder, right, bottom, outerRight, outerBottom);
				}
			}
		}

		/// <summary>
		/// Draws a single stroke between two arbitrary points with the border's color and width.
		/// Only LineStyle.c through g get a dash pattern; every other style, compound and hatched
		/// ones included, comes out as one solid stroke, and totalWidth is not used.
		/// </summary>
		internal void DrawStyledLine(GrapeCity.Documents.Drawing.GcGraphics graphics, float x1, float y1, float x2, float y2)
		{
			GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(color, width);
			switch (style)
			{
			case LineStyle.c:
				pen.DashPattern = DottedPattern;
				break;
			case LineStyle.d:
				pen.DashPattern = DashSmallGapPattern;
				break;
			case LineStyle.e:
				pen.DashPattern = DashedPattern;
				break;
			case LineStyle.f:
				pen.DashPattern = DotDashPattern;
				break;
			case LineStyle.g:
				pen.DashPattern = DotDotDashPattern;
				break;
			}
			graphics.DrawLine(x1, y1, x2, y2, pen);
		}

		/// <summary>
		/// Paints the whole band along centerline y from left to right. Stroke offsets come from
		/// width and totalWidth, so UpdateLayout must have run for the current style. Styles with
		/// no case here, such as LineStyle.a, draw nothing.
		/// </summary>
		internal void DrawHorizontal(GrapeCity.Documents.Drawing.GcGraphics graphics, float y, float left, float right)
		{
			float lineWidth = width;
			GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(color, lineWidth);
			// Half-band distance, used to put the edge strokes flush with the band's outer edges.
			float halfWidth = totalWidth * 0.5f;
			switch (style)
			{
			case LineStyle.b:
				graphics.DrawLine(left, y, right, y, pen);
				break;
			case LineStyle.c:
				pen.DashPattern = DottedPattern;
				graphics.DrawLine(left, y, right, y, pen);
				break;
			case LineStyle.d:
				pen.DashPattern = DashSmallGapPattern;
				graphics.DrawLine(left, y, right, y, pen);
				break;
			case LineStyle.e:
				pen.DashPattern = DashedPattern;
				graphics.DrawLine(left, y, right, y, pen);
				break;
			case LineStyle.f:
				pen.DashPattern = DotDashPattern;
				graphics.DrawLine(left, y, right, y, pen);
				break;
			case LineStyle.g:
				pen.DashPattern = DotDotDashPattern;
				graphics.DrawLine(left, y, right, y, pen);
				break;
			// Two strokes of the line width, centered at y - width and y + width. With width 0.5
			// they cover y - 0.75 to y + 0.75, which matches totalWidth 1.5.
			case LineStyle.h:
				graphics.DrawLine(left, y - lineWidth, right, y - lineWidth, pen);
				graphics.DrawLine(left, y + lineWidth, right, y + lineWidth, pen);
				break;
			// Three strokes at y and at y ± 2·width. With width 0.5 they reach y ± 1.25, which
			// matches totalWidth 2.5.
			case LineStyle.i:
				graphics.DrawLine(left, y, right, y, pen);
				graphics.DrawLine(left, y - lineWidth * 2f, right, y - lineWidth * 2f, pen);
				graphics.DrawLine(left, y + lineWidth * 2f, right, y + lineWidth * 2f, pen);
				break;
			// A line-width stroke lies flush with the trailing (lower) edge and a 0.75 stroke
			// flush with the leading edge. With width 0.5, totalWidth is 2 and halfWidth is 1: the
			// wide stroke centers at y + 0.75 and covers y + 0.5 to y + 1, the thin one centers at
			// y - 0.625 and covers y - 1 to y - 0.25, and a 0.75 gap is left between them.
			case LineStyle.k:
				graphics.DrawLine(left, y + halfWidth - lineWidth * 0.5f, right, y + halfWidth - lineWidth * 0.5f, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(left, y - halfWidth + 0.375f, right, y - halfWidth + 0.375f, pen);
				break;
			// Reverse of k: the line-width stroke lies against the leading edge and the 0.75
			// stroke against the trailing edge.
			case LineStyle.j:
				graphics.DrawLine(left, y - halfWidth + lineWidth * 0.5f, right, y - halfWidth + lineWidth * 0.5f, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(left, y + halfWidth - 0.375f, right, y + halfWidth - 0.375f, pen);
				break;
			// A line-width stroke sits at the center with two 0.75 strokes against the edges. A
			// totalWidth of width + 3 leaves a 0.75 gap on each side.
			case LineStyle.l:
				graphics.DrawLine(left, y, right, y, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(left, y - halfWidth + 0.375f, right, y - halfWidth + 0.375f, pen);
				graphics.DrawLine(left, y + halfWidth - 0.375f, right, y + halfWidth - 0.375f, pen);
				break;
			// Same layout as k, except that the edge stroke is 1.5 wide and centered 0.75 in from
			// the edge.
			case LineStyle.n:
				graphics.DrawLine(left, y + halfWidth - lineWidth * 0.5f, right, y + halfWidth - lineWidth * 0.5f, pen);
				pen.Width = 1.5f;
				graphics.DrawLine(left, y - halfWidth + 0.75f, right, y - halfWidth + 0.75f, pen);
				break;
			case LineStyle.m:
				graphics.DrawLine(left, y - halfWidth + lineWidth * 0.5f, right, y - halfWidth + lineWidth * 0.5f, pen);
				pen.Width = 1.5f;
				graphics.DrawLine(left, y + halfWidth - 0.75f, right, y + halfWidth - 0.75f, pen);
				break;
			case LineStyle.o:
				graphics.DrawLine(left, y, right, y, pen);
				pen.Width = 1.5f;
				graphics.DrawLine(left, y - halfWidth + 0.75f, right, y - halfWidth + 0.75f, pen);
				graphics.DrawLine(left, y + halfWidth - 0.75f, right, y + halfWidth - 0.75f, pen);
				break;
			// Only two strokes: 1.5 at the trailing edge and 0.75 at the leading edge. With
			// totalWidth width + 2.25, the line width itself becomes the gap between them.
			case LineStyle.q:
				pen.Width = 1.5f;
				graphics.DrawLine(left, y + halfWidth - 0.75f, right, y + halfWidth - 0.75f, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(left, y - halfWidth + 0.375f, right, y - halfWidth + 0.375f, pen);
				break;
			case LineStyle.p:
				pen.Width = 1.5f;
				graphics.DrawLine(left, y - halfWidth + 0.75f, right, y - halfWidth + 0.75f, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(left, y + halfWidth - 0.375f, right, y + halfWidth - 0.375f, pen);
				break;
			// A 1.5 center stroke and two 0.75 edge strokes. A totalWidth of 2·width + 3 leaves a
			// gap of exactly width on each side.
			case LineStyle.r:
				pen.Width = 1.5f;
				graphics.DrawLine(left, y, right, y, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(left, y - halfWidth + 0.375f, right, y - halfWidth + 0.375f, pen);
				graphics.DrawLine(left, y + halfWidth - 0.375f, right, y + halfWidth - 0.375f, pen);
				break;
			// Hatched styles fill the whole band rectangle, from y - halfWidth with height
			// totalWidth, instead of stroking it. The extra rectangle passed to FillRectangle
			// spans from the origin to the band's far corner.
			case LineStyle.s:
			{
				GrapeCity.Documents.Drawing.HatchBrush brush = new GrapeCity.Documents.Drawing.HatchBrush(WaveHatch)
				{
					ForeColor = color
				};
				graphics.FillRectangle(new System.Drawing.RectangleF(left, y - halfWidth, right - left, halfWidth + halfWidth), brush, new System.Drawing.RectangleF(0f, 0f, right, y + halfWidth));
				break;
			}
			case LineStyle.t:
			{
				GrapeCity.Documents.Drawing.HatchBrush brush2 = new GrapeCity.Documents.Drawing.HatchBrush(DoubleWaveHatch)
				{
					ForeColor = color
				};
				graphics.FillRectangle(new System.Drawing.RectangleF(left, y - halfWidth, right - left, halfWidth + halfWidth), brush2, new System.Drawing.RectangleF(0f, 0f, right, y + halfWidth));
				break;
			}
			// The hatch uses the dark shade as foreground and the light shade as background; the
			// base shade is not used.
			case LineStyle.u:
			{
				GetShadeColors(out var dark, out var _, out var light);
				GrapeCity.Documents.Drawing.HatchBrush brush3 = new GrapeCity.Documents.Drawing.HatchBrush(TwoToneHatch)
				{
					ForeColor = dark,
					BackColor = light
				};
				graphics.FillRectangle(new System.Drawing.RectangleF(left, y - halfWidth, right - left, halfWidth + halfWidth), brush3, new System.Drawing.RectangleF(0f, 0f, right, y + halfWidth));
				break;
			}
			// A center stroke in the base shade, flanked by 1.5-wide strokes: light on the leading
			// side and dark on the trailing side. LineStyle.w below swaps the two shades.
			case LineStyle.v:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(left, y, right, y, pen);
				pen.Width = 1.5f;
				float lineY = y - halfWidth + 0.75f;
				pen.Color = light;
				graphics.DrawLine(left, lineY, right, lineY, pen);
				lineY = y + halfWidth - 0.75f;
				pen.Color = dark;
				graphics.DrawLine(left, lineY, right, lineY, pen);
				break;
			}
			case LineStyle.w:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(left, y, right, y, pen);
				pen.Width = 1.5f;
				float lineY = y - halfWidth + 0.75f;
				pen.Color = dark;
				graphics.DrawLine(left, lineY, right, lineY, pen);
				lineY = y + halfWidth - 0.75f;
				pen.Color = light;
				graphics.DrawLine(left, lineY, right, lineY, pen);
				break;
			}
			}
		}

		/// <summary>
		/// Draws a compound band along centerline y in which each parallel stroke has its own span.
		/// The leading stroke (smaller y) runs from leadingFrom to leadingTo, the middle one from
		/// centerFrom to centerTo, and the trailing one from trailingFrom to trailingTo. Offsets
		/// and widths match DrawHorizontal, so segments line up with the whole runs next to them.
		/// Only compound styles have a case, which is why the joins call this only after checking
		/// IsCompound.
		/// </summary>
		private void DrawHorizontalSegments(GrapeCity.Documents.Drawing.GcGraphics graphics, float y, float leadingFrom, float leadingTo, float centerFrom, float centerTo, float trailingFrom, float trailingTo)
		{
			float lineWidth = width;
			GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(color, lineWidth);
			float halfWidth = totalWidth * 0.5f;
			switch (style)
			{
			// Styles with no middle stroke ignore centerFrom and centerTo.
			case LineStyle.h:
			{
				float lineY = y - lineWidth;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				lineY = y + lineWidth;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				break;
			}
			case LineStyle.i:
			{
				graphics.DrawLine(centerFrom, y, centerTo, y, pen);
				float lineY = y - lineWidth * 2f;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				lineY = y + lineWidth * 2f;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				break;
			}
			case LineStyle.k:
			{
				float lineY = y + halfWidth - lineWidth * 0.5f;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				pen.Width = 0.75f;
				lineY = y - halfWidth + 0.375f;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				break;
			}
			case LineStyle.j:
				graphics.DrawLine(leadingFrom, y - halfWidth + lineWidth * 0.5f, leadingTo, y - halfWidth + lineWidth * 0.5f, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(trailingFrom, y + halfWidth - 0.375f, trailingTo, y + halfWidth - 0.375f, pen);
				break;
			case LineStyle.l:
			{
				graphics.DrawLine(centerFrom, y, centerTo, y, pen);
				pen.Width = 0.75f;
				float lineY = y - halfWidth + 0.375f;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				lineY = y + halfWidth - 0.375f;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				break;
			}
			case LineStyle.n:
				graphics.DrawLine(trailingFrom, y + halfWidth - lineWidth * 0.5f, trailingTo, y + halfWidth - lineWidth * 0.5f, pen);
				pen.Width = 1.5f;
				graphics.DrawLine(leadingFrom, y - halfWidth + 0.75f, leadingTo, y - halfWidth + 0.75f, pen);
				break;
			case LineStyle.m:
				graphics.DrawLine(leadingFrom, y - halfWidth + lineWidth * 0.5f, leadingTo, y - halfWidth + lineWidth * 0.5f, pen);
				pen.Width = 1.5f;
				graphics.DrawLine(trailingFrom, y + halfWidth - 0.75f, trailingTo, y + halfWidth - 0.75f, pen);
				break;
			case LineStyle.o:
			{
				graphics.DrawLine(centerFrom, y, centerTo, y, pen);
				pen.Width = 1.5f;
				float lineY = y - halfWidth + 0.75f;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				lineY = y + halfWidth - 0.75f;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				break;
			}
			case LineStyle.q:
				pen.Width = 1.5f;
				graphics.DrawLine(trailingFrom, y + halfWidth - 0.75f, trailingTo, y + halfWidth - 0.75f, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(leadingFrom, y - halfWidth + 0.375f, leadingTo, y - halfWidth + 0.375f, pen);
				break;
			case LineStyle.p:
				pen.Width = 1.5f;
				graphics.DrawLine(leadingFrom, y - halfWidth + 0.75f, leadingTo, y - halfWidth + 0.75f, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(trailingFrom, y + halfWidth - 0.375f, trailingTo, y + halfWidth - 0.375f, pen);
				break;
			case LineStyle.r:
			{
				pen.Width = 1.5f;
				graphics.DrawLine(centerFrom, y, centerTo, y, pen);
				pen.Width = 0.75f;
				float lineY = y - halfWidth + 0.375f;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				lineY = y + halfWidth - 0.375f;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				break;
			}
			// The shades and their sides match DrawHorizontal, so a segmented joint matches the
			// runs beside it.
			case LineStyle.v:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(centerFrom, y, centerTo, y, pen);
				pen.Width = 1.5f;
				float lineY = y - halfWidth + 0.75f;
				pen.Color = light;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				lineY = y + halfWidth - 0.75f;
				pen.Color = dark;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				break;
			}
			case LineStyle.w:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(centerFrom, y, centerTo, y, pen);
				pen.Width = 1.5f;
				float lineY = y - halfWidth + 0.75f;
				pen.Color = dark;
				graphics.DrawLine(leadingFrom, lineY, leadingTo, lineY, pen);
				lineY = y + halfWidth - 0.75f;
				pen.Color = light;
				graphics.DrawLine(trailingFrom, lineY, trailingTo, lineY, pen);
				break;
			}
			}
		}

		/// <summary>
		/// Vertical counterpart of DrawHorizontal: paints the band along centerline x from top to
		/// bottom, with leading meaning smaller x. Offsets and stroke widths are the same as for
		/// horizontal runs, so a side drawn either way has the same cross-section.
		/// </summary>
		internal void DrawVertical(GrapeCity.Documents.Drawing.GcGraphics graphics, float x, float top, float bottom)
		{
			float lineWidth = width;
			GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(color, lineWidth);
			float halfWidth = totalWidth * 0.5f;
			float lineX;
			switch (style)
			{
			case LineStyle.b:
				graphics.DrawLine(x, top, x, bottom, pen);
				break;
			case LineStyle.c:
				pen.DashPattern = DottedPattern;
				graphics.DrawLine(x, top, x, bottom, pen);
				break;
			case LineStyle.d:
				pen.DashPattern = DashSmallGapPattern;
				graphics.DrawLine(x, top, x, bottom, pen);
				break;
			case LineStyle.e:
				pen.DashPattern = DashedPattern;
				graphics.DrawLine(x, top, x, bottom, pen);
				break;
			case LineStyle.f:
				pen.DashPattern = DotDashPattern;
				graphics.DrawLine(x, top, x, bottom, pen);
				break;
			case LineStyle.g:
				pen.DashPattern = DotDotDashPattern;
				graphics.DrawLine(x, top, x, bottom, pen);
				break;
			case LineStyle.h:
				lineX = x - lineWidth;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				lineX = x + lineWidth;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.i:
				graphics.DrawLine(x, top, x, bottom, pen);
				lineX = x - lineWidth * 2f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				lineX = x + lineWidth * 2f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			// The line-width stroke lies against the right (trailing) edge and the 0.75 stroke
			// against the left edge.
			case LineStyle.k:
				lineX = x + halfWidth - lineWidth * 0.5f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				pen.Width = 0.75f;
				lineX = x - halfWidth + 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.j:
				lineX = x - halfWidth + lineWidth * 0.5f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				pen.Width = 0.75f;
				lineX = x + halfWidth - 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.l:
				graphics.DrawLine(x, top, x, bottom, pen);
				pen.Width = 0.75f;
				lineX = x - halfWidth + 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				lineX = x + halfWidth - 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.n:
				lineX = x + halfWidth - lineWidth * 0.5f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				pen.Width = 1.5f;
				lineX = x - halfWidth + 0.75f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.m:
				lineX = x - halfWidth + lineWidth * 0.5f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				pen.Width = 1.5f;
				lineX = x + halfWidth - 0.75f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.o:
				graphics.DrawLine(x, top, x, bottom, pen);
				pen.Width = 1.5f;
				lineX = x - halfWidth + 0.75f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				lineX = x + halfWidth - 0.75f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.q:
				pen.Width = 1.5f;
				lineX = x + halfWidth - 0.75f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				pen.Width = 0.75f;
				lineX = x - halfWidth + 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.p:
				pen.Width = 1.5f;
				lineX = x - halfWidth + 0.75f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				pen.Width = 0.75f;
				lineX = x + halfWidth - 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			case LineStyle.r:
				pen.Width = 1.5f;
				graphics.DrawLine(x, top, x, bottom, pen);
				pen.Width = 0.75f;
				lineX = x - halfWidth + 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				lineX = x + halfWidth - 0.375f;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			// Hatch fill of the band rectangle x ± halfWidth, from top to bottom.
			case LineStyle.s:
			{
				GrapeCity.Documents.Drawing.HatchBrush brush = new GrapeCity.Documents.Drawing.HatchBrush(WaveHatch)
				{
					ForeColor = color
				};
				graphics.FillRectangle(new System.Drawing.RectangleF(x - halfWidth, top, halfWidth + halfWidth, bottom - top), brush, new System.Drawing.RectangleF(0f, 0f, x + halfWidth, bottom));
				break;
			}
			case LineStyle.t:
			{
				GrapeCity.Documents.Drawing.HatchBrush brush2 = new GrapeCity.Documents.Drawing.HatchBrush(DoubleWaveHatch)
				{
					ForeColor = color
				};
				graphics.FillRectangle(new System.Drawing.RectangleF(x - halfWidth, top, halfWidth + halfWidth, bottom - top), brush2, new System.Drawing.RectangleF(0f, 0f, x + halfWidth, bottom));
				break;
			}
			case LineStyle.u:
			{
				GetShadeColors(out var dark, out var _, out var light);
				GrapeCity.Documents.Drawing.HatchBrush brush3 = new GrapeCity.Documents.Drawing.HatchBrush(TwoToneHatch)
				{
					ForeColor = dark,
					BackColor = light
				};
				graphics.FillRectangle(new System.Drawing.RectangleF(x - halfWidth, top, halfWidth + halfWidth, bottom - top), brush3, new System.Drawing.RectangleF(0f, 0f, x + halfWidth, bottom));
				break;
			}
			// For v, light is on the left and dark on the right; w below reverses them.
			case LineStyle.v:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(x, top, x, bottom, pen);
				pen.Width = 1.5f;
				lineX = x - halfWidth + 0.75f;
				pen.Color = light;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				lineX = x + halfWidth - 0.75f;
				pen.Color = dark;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			}
			case LineStyle.w:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(x, top, x, bottom, pen);
				pen.Width = 1.5f;
				lineX = x - halfWidth + 0.75f;
				pen.Color = dark;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				lineX = x + halfWidth - 0.75f;
				pen.Color = light;
				graphics.DrawLine(lineX, top, lineX, bottom, pen);
				break;
			}
			}
		}

		/// <summary>
		/// Vertical counterpart of DrawHorizontalSegments. Leading is the left stroke and trailing
		/// the right one, and each From/To pair is a y range. Non-compound styles have no case and
		/// draw nothing.
		/// </summary>
		private void DrawVerticalSegments(GrapeCity.Documents.Drawing.GcGraphics graphics, float x, float leadingFrom, float leadingTo, float centerFrom, float centerTo, float trailingFrom, float trailingTo)
		{
			float lineWidth = width;
			GrapeCity.Documents.Drawing.Pen pen = new GrapeCity.Documents.Drawing.Pen(color, lineWidth);
			float halfWidth = totalWidth * 0.5f;
			switch (style)
			{
			// LineStyle.h has no middle stroke, so the center span is ignored.
			case LineStyle.h:
			{
				float lineX = x - lineWidth;
				graphics.DrawLine(lineX, leadingFrom, lineX, leadingTo, pen);
				lineX = x + lineWidth;
				graphics.DrawLine(lineX, trailingFrom, lineX, trailingTo, pen);
				break;
			}
			case LineStyle.i:
				graphics.DrawLine(x, centerFrom, x, centerTo, pen);
				graphics.DrawLine(x - lineWidth * 2f, leadingFrom, x - lineWidth * 2f, leadingTo, pen);
				graphics.DrawLine(x + lineWidth * 2f, trailingFrom, x + lineWidth * 2f, trailingTo, pen);
				break;
			case LineStyle.k:
			{
				float lineX = x + halfWidth - lineWidth * 0.5f;
				graphics.DrawLine(lineX, trailingFrom, lineX, trailingTo, pen);
				pen.Width = 0.75f;
				lineX = x - halfWidth + 0.375f;
				graphics.DrawLine(lineX, leadingFrom, lineX, leadingTo, pen);
				break;
			}
			case LineStyle.j:
				graphics.DrawLine(x - halfWidth + lineWidth * 0.5f, leadingFrom, x - halfWidth + lineWidth * 0.5f, leadingTo, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(x + halfWidth - 0.375f, trailingFrom, x + halfWidth - 0.375f, trailingTo, pen);
				break;
			case LineStyle.l:
			{
				graphics.DrawLine(x, centerFrom, x, centerTo, pen);
				pen.Width = 0.75f;
				float lineX = x - halfWidth + 0.375f;
				graphics.DrawLine(lineX, leadingFrom, lineX, leadingTo, pen);
				lineX = x + halfWidth - 0.375f;
				graphics.DrawLine(lineX, trailingFrom, lineX, trailingTo, pen);
				break;
			}
			case LineStyle.n:
				graphics.DrawLine(x + halfWidth - lineWidth * 0.5f, trailingFrom, x + halfWidth - lineWidth * 0.5f, trailingTo, pen);
				pen.Width = 1.5f;
				graphics.DrawLine(x - halfWidth + 0.75f, leadingFrom, x - halfWidth + 0.75f, leadingTo, pen);
				break;
			case LineStyle.m:
				graphics.DrawLine(x - halfWidth + lineWidth * 0.5f, leadingFrom, x - halfWidth + lineWidth * 0.5f, leadingTo, pen);
				pen.Width = 1.5f;
				graphics.DrawLine(x + halfWidth - 0.75f, trailingFrom, x + halfWidth - 0.75f, trailingTo, pen);
				break;
			case LineStyle.o:
			{
				graphics.DrawLine(x, centerFrom, x, centerTo, pen);
				pen.Width = 1.5f;
				float lineX = x - halfWidth + 0.75f;
				graphics.DrawLine(lineX, leadingFrom, lineX, leadingTo, pen);
				lineX = x + halfWidth - 0.75f;
				graphics.DrawLine(lineX, trailingFrom, lineX, trailingTo, pen);
				break;
			}
			case LineStyle.q:
				pen.Width = 1.5f;
				graphics.DrawLine(x + halfWidth - 0.75f, trailingFrom, x + halfWidth - 0.75f, trailingTo, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(x - halfWidth + 0.375f, leadingFrom, x - halfWidth + 0.375f, leadingTo, pen);
				break;
			case LineStyle.p:
				pen.Width = 1.5f;
				graphics.DrawLine(x - halfWidth + 0.75f, leadingFrom, x - halfWidth + 0.75f, leadingTo, pen);
				pen.Width = 0.75f;
				graphics.DrawLine(x + halfWidth - 0.375f, trailingFrom, x + halfWidth - 0.375f, trailingTo, pen);
				break;
			case LineStyle.r:
			{
				pen.Width = 1.5f;
				graphics.DrawLine(x, centerFrom, x, centerTo, pen);
				pen.Width = 0.75f;
				float lineX = x - halfWidth + 0.375f;
				graphics.DrawLine(lineX, leadingFrom, lineX, leadingTo, pen);
				lineX = x + halfWidth - 0.375f;
				graphics.DrawLine(lineX, trailingFrom, lineX, trailingTo, pen);
				break;
			}
			case LineStyle.v:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(x, centerFrom, x, centerTo, pen);
				pen.Width = 1.5f;
				float lineX = x - halfWidth + 0.75f;
				pen.Color = light;
				graphics.DrawLine(lineX, leadingFrom, lineX, leadingTo, pen);
				lineX = x + halfWidth - 0.75f;
				pen.Color = dark;
				graphics.DrawLine(lineX, trailingFrom, lineX, trailingTo, pen);
				break;
			}
			case LineStyle.w:
			{
				GetShadeColors(out var dark, out var baseColor, out var light);
				pen.Color = baseColor;
				graphics.DrawLine(x, centerFrom, x, centerTo, pen);
				pen.Width = 1.5f;
				float lineX = x - halfWidth + 0.75f;
				pen.Color = dark;
				graphics.DrawLine(lineX, leadingFrom, lineX, leadingTo, pen);
				lineX = x + halfWidth - 0.75f;
				pen.Color = light;
				graphics.DrawLine(lineX, trailingFrom, lineX, trailingTo, pen);
				break;
			}
			}
		}

		/// <summary>
		/// Draws two vertical borders that meet end to end inside the cell (x1, y1)–(x2, y2), on
		/// the cell's center column. Matching borders are drawn as one run; otherwise first covers
		/// y1 to the middle and second covers the middle to y2.
		/// </summary>
		internal static void DrawVerticalPair(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine first, BorderLine second, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			// One run keeps a single stroke through the cell, instead of two strokes that meet at
			// the middle.
			if (first.IsSameAs(second))
			{
				first.DrawVertical(graphics, centerX, y1, y2);
				return;
			}
			first.DrawVertical(graphics, centerX, y1, centerY);
			second.DrawVertical(graphics, centerX, centerY, y2);
		}

		/// <summary>
		/// Horizontal counterpart of DrawVerticalPair: first covers x1 to the middle and second
		/// covers the middle to x2, unless IsSameAs lets one run cover both.
		/// </summary>
		internal static void DrawHorizontalPair(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine first, BorderLine second, float x1, float y1, float x2, float y2)
		{
			float centerY = (y1 + y2) * 0.5f;
			float centerX = (x1 + x2) * 0.5f;
			if (first.IsSameAs(second))
			{
				first.DrawHorizontal(graphics, centerY, x1, x2);
				return;
			}
			first.DrawHorizontal(graphics, centerY, x1, centerX);
			second.DrawHorizontal(graphics, centerY, centerX, x2);
		}

		/// <summary>
		/// Joins a horizontal arm going right to x2 with a vertical arm going down to y2, at the
		/// cell center where both centerlines meet. Unless both borders are compound, the vertical
		/// starts at the horizontal's outer edge and the horizontal starts at the vertical's outer
		/// edge, so the overlapping bands fill the corner square.
		/// </summary>
		internal static void DrawJoinTopLeft(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine horizontal, BorderLine vertical, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float horizontalHalf = horizontal.HalfTotalWidth;
			float verticalHalf = vertical.HalfTotalWidth;
			if (horizontal.IsCompound && vertical.IsCompound)
			{
				// In a compound corner, each stroke stops at the matching stroke of the other
				// border. The vertical's outer (left) stroke starts at the horizontal's top edge,
				// and its inner (right) stroke starts at centerY + half - trailing, the top of the
				// horizontal's inner stroke. For two LineStyle.h borders of width 0.5 (half 0.75,
				// trailing 0.5), the outer stroke starts at centerY - 0.75 and the inner one at
				// centerY + 0.25.
				vertical.DrawVerticalSegments(graphics, centerX, centerY - horizontalHalf, y2, centerY - horizontal.CenterOffset, y2, centerY + horizontalHalf - horizontal.TrailingOffset, y2);
				// The horizontal is cut the same way against the vertical: its top stroke starts
				// at the vertical's left edge, and its bottom stroke starts at the inner side of
				// the vertical's right stroke.
				horizontal.DrawHorizontalSegments(graphics, centerY, centerX - verticalHalf, x2, centerX - vertical.CenterOffset, x2, centerX + verticalHalf - vertical.TrailingOffset, x2);
			}
			else
			{
				vertical.DrawVertical(graphics, centerX, centerY - horizontalHalf, y2);
				horizontal.DrawHorizontal(graphics, centerY, centerX - verticalHalf, x2);
			}
		}

		/// <summary>
		/// Joins a horizontal arm coming from x1 with a vertical arm going down to y2. In the plain
		/// case, the horizontal runs past the center to the vertical's right edge and the vertical
		/// starts at the horizontal's top edge.
		/// </summary>
		internal static void DrawJoinBottomLeft(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine horizontal, BorderLine vertical, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float horizontalHalf = horizontal.HalfTotalWidth;
			float verticalHalf = vertical.HalfTotalWidth;
			if (horizontal.IsCompound && vertical.IsCompound)
			{
				// The outer stroke is now on the right: the vertical's right stroke starts at the
				// horizontal's top edge, and its left stroke starts at the top of the horizontal's
				// lower stroke.
				vertical.DrawVerticalSegments(graphics, centerX, centerY + horizontalHalf - horizontal.TrailingOffset, y2, centerY - horizontal.CenterOffset, y2, centerY - horizontalHalf, y2);
				// The horizontal's top stroke reaches the vertical's right edge, and its bottom
				// stroke ends at the inner side of the vertical's left stroke.
				horizontal.DrawHorizontalSegments(graphics, centerY, x1, centerX + verticalHalf, x1, centerX + vertical.CenterOffset, x1, centerX - verticalHalf + vertical.LeadingOffset);
			}
			else
			{
				vertical.DrawVertical(graphics, centerX, centerY - horizontalHalf, y2);
				horizontal.DrawHorizontal(graphics, centerY, x1, centerX + verticalHalf);
			}
		}

		/// <summary>
		/// Joins a vertical arm coming down from y1 with a horizontal arm going right to x2. The
		/// vertical reaches the horizontal's bottom edge, and the horizontal starts at the
		/// vertical's left edge.
		/// </summary>
		internal static void DrawJoinTopRight(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine horizontal, BorderLine vertical, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float horizontalHalf = horizontal.HalfTotalWidth;
			float verticalHalf = vertical.HalfTotalWidth;
			if (horizontal.IsCompound && vertical.IsCompound)
			{
				// The vertical's left (outer) stroke runs down to the horizontal's bottom edge,
				// and its right stroke stops at the inner side of the horizontal's top stroke.
				vertical.DrawVerticalSegments(graphics, centerX, y1, centerY + horizontalHalf, y1, centerY + horizontal.CenterOffset, y1, centerY - horizontalHalf + horizontal.LeadingOffset);
				// The horizontal's bottom stroke starts at the vertical's left edge, and its top
				// stroke starts at the inner side of the vertical's right stroke.
				horizontal.DrawHorizontalSegments(graphics, centerY, centerX + verticalHalf - vertical.TrailingOffset, x2, centerX - vertical.CenterOffset, x2, centerX - verticalHalf, x2);
			}
			else
			{
				vertical.DrawVertical(graphics, centerX, y1, centerY + horizontalHalf);
				horizontal.DrawHorizontal(graphics, centerY, centerX - verticalHalf, x2);
			}
		}

		/// <summary>
		/// Joins a vertical arm from y1 with a horizontal arm from x1, both ending in the cell. In
		/// the plain case, each runs to the other's far edge.
		/// </summary>
		internal static void DrawJoinBottomRight(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine horizontal, BorderLine vertical, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float horizontalHalf = horizontal.HalfTotalWidth;
			float verticalHalf = vertical.HalfTotalWidth;
			if (horizontal.IsCompound && vertical.IsCompound)
			{
				// The outer strokes are the right and bottom ones, and they reach the other
				// border's far edge. The left and top strokes stop at the inner side of the other
				// border's leading stroke.
				vertical.DrawVerticalSegments(graphics, centerX, y1, centerY - horizontalHalf + horizontal.LeadingOffset, y1, centerY + horizontal.CenterOffset, y1, centerY + horizontalHalf);
				horizontal.DrawHorizontalSegments(graphics, centerY, x1, centerX - verticalHalf + vertical.LeadingOffset, x1, centerX + vertical.CenterOffset, x1, centerX + verticalHalf);
			}
			else
			{
				vertical.DrawVertical(graphics, centerX, y1, centerY + horizontalHalf);
				horizontal.DrawHorizontal(graphics, centerY, x1, centerX + verticalHalf);
			}
		}

		/// <summary>
		/// Joins a vertical border that runs through the cell (upper arm from y1, lower arm to y2)
		/// with a horizontal arm leaving to the right toward x2.
		/// </summary>
		internal static void DrawJoinLeftTee(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine horizontal, BorderLine upper, BorderLine lower, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float upperHalf = upper.HalfTotalWidth;
			float lowerHalf = lower.HalfTotalWidth;
			// Segment joining is needed only when the horizontal and at least one vertical arm are
			// compound. Otherwise the vertical is drawn through and the horizontal butts against
			// it.
			if (!horizontal.IsCompound || (!upper.IsCompound && !lower.IsCompound))
			{
				if (upper.IsSameAs(lower))
				{
					upper.DrawVertical(graphics, centerX, y1, y2);
				}
				else
				{
					upper.DrawVertical(graphics, centerX, y1, centerY);
					lower.DrawVertical(graphics, centerX, centerY, y2);
				}
				// The horizontal starts at the narrower vertical's right edge. With halves of 0.75
				// and 0.25, it starts at centerX + 0.25, so it reaches the thinner arm and runs
				// under the wider one.
				horizontal.DrawHorizontal(graphics, centerY, centerX + System.Math.Min(upperHalf, lowerHalf), x2);
				return;
			}
			float horizontalHalf = horizontal.HalfTotalWidth;
			// A plain upper arm stops at the horizontal's top edge; the lower arm and the
			// horizontal then form the same corner as DrawJoinTopLeft.
			if (!upper.IsCompound)
			{
				upper.DrawVertical(graphics, centerX, y1, centerY - horizontalHalf);
				lower.DrawVerticalSegments(graphics, centerX, centerY - horizontalHalf, y2, centerY - horizontal.CenterOffset, y2, centerY + horizontalHalf - horizontal.TrailingOffset, y2);
				horizontal.DrawHorizontalSegments(graphics, centerY, centerX - lowerHalf, x2, centerX - lower.CenterOffset, x2, centerX + lowerHalf - lower.TrailingOffset, x2);
				return;
			}
			// A plain lower arm starts at the horizontal's bottom edge; the upper arm and the
			// horizontal form the DrawJoinTopRight corner.
			if (!lower.IsCompound)
			{
				upper.DrawVerticalSegments(graphics, centerX, y1, centerY + horizontalHalf, y1, centerY + horizontal.CenterOffset, y1, centerY - horizontalHalf + horizontal.LeadingOffset);
				lower.DrawVertical(graphics, centerX, centerY + horizontalHalf, y2);
				horizontal.DrawHorizontalSegments(graphics, centerY, centerX + upperHalf - upper.TrailingOffset, x2, centerX - upper.CenterOffset, x2, centerX - upperHalf, x2);
				return;
			}
			// When all three are compound, the left strokes of both vertical arms meet at centerY
			// and run unbroken through the cell, while the right strokes stop at the horizontal's
			// outer strokes.
			upper.DrawVerticalSegments(graphics, centerX, y1, centerY, y1, centerY, y1, centerY - horizontalHalf + horizontal.LeadingOffset);
			lower.DrawVerticalSegments(graphics, centerX, centerY, y2, centerY, y2, centerY + horizontalHalf - horizontal.TrailingOffset, y2);
			// The horizontal's top stroke starts inside the upper arm's right stroke and its
			// bottom stroke inside the lower arm's right stroke. Its middle stroke reaches back by
			// the larger of the two center offsets.
			horizontal.DrawHorizontalSegments(graphics, centerY, centerX + upperHalf - upper.TrailingOffset, x2, centerX - System.Math.Max(upper.CenterOffset, lower.CenterOffset), x2, centerX + lowerHalf - lower.TrailingOffset, x2);
		}

		/// <summary>
		/// Reverse of DrawJoinLeftTee, with the horizontal arm coming from x1 on the left. Here the
		/// right strokes of the vertical arms run through the center, and the left strokes stop at
		/// the horizontal.
		/// </summary>
		internal static void DrawJoinRightTee(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine horizontal, BorderLine upper, BorderLine lower, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float upperHalf = upper.HalfTotalWidth;
			float lowerHalf = lower.HalfTotalWidth;
			if (!horizontal.IsCompound || (!upper.IsCompound && !lower.IsCompound))
			{
				if (upper.IsSameAs(lower))
				{
					upper.DrawVertical(graphics, centerX, y1, y2);
				}
				else
				{
					upper.DrawVertical(graphics, centerX, y1, centerY);
					lower.DrawVertical(graphics, centerX, centerY, y2);
				}
				// The horizontal ends at the narrower vertical's left edge.
				horizontal.DrawHorizontal(graphics, centerY, x1, centerX - System.Math.Min(upperHalf, lowerHalf));
				return;
			}
			float horizontalHalf = horizontal.HalfTotalWidth;
			if (!upper.IsCompound)
			{
				upper.DrawVertical(graphics, centerX, y1, centerY - horizontalHalf);
				lower.DrawVerticalSegments(graphics, centerX, centerY + horizontalHalf - horizontal.TrailingOffset, y2, centerY - horizontal.CenterOffset, y2, centerY - horizontalHalf, y2);
				horizontal.DrawHorizontalSegments(graphics, centerY, x1, centerX + lowerHalf, x1, centerX + lower.CenterOffset, x1, centerX - lowerHalf + lower.LeadingOffset);
				return;
			}
			if (!lower.IsCompound)
			{
				upper.DrawVerticalSegments(graphics, centerX, y1, centerY - horizontalHalf + horizontal.LeadingOffset, y1, centerY + horizontal.CenterOffset, y1, centerY + horizontalHalf);
				lower.DrawVertical(graphics, centerX, centerY + horizontalHalf, y2);
				horizontal.DrawHorizontalSegments(graphics, centerY, x1, centerX - upperHalf + upper.LeadingOffset, x1, centerX + upper.CenterOffset, x1, centerX + upperHalf);
				return;
			}
			upper.DrawVerticalSegments(graphics, centerX, y1, centerY - horizontalHalf + horizontal.LeadingOffset, y1, centerY, y1, centerY);
			lower.DrawVerticalSegments(graphics, centerX, centerY + horizontalHalf - horizontal.TrailingOffset, y2, centerY, y2, centerY, y2);
			horizontal.DrawHorizontalSegments(graphics, centerY, x1, centerX - upperHalf + upper.LeadingOffset, x1, centerX + System.Math.Max(upper.CenterOffset, lower.CenterOffset), x1, centerX - lowerHalf + lower.LeadingOffset);
		}

		/// <summary>
		/// Joins a horizontal border that runs through the cell (left arm from x1, right arm to x2)
		/// with a vertical arm leaving downward to y2.
		/// </summary>
		internal static void DrawJoinTopTee(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine left, BorderLine right, BorderLine vertical, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float leftHalf = left.HalfTotalWidth;
			float rightHalf = right.HalfTotalWidth;
			if (!vertical.IsCompound || (!left.IsCompound && !right.IsCompound))
			{
				// The vertical starts at the narrower horizontal's bottom edge.
				vertical.DrawVertical(graphics, centerX, centerY + System.Math.Min(leftHalf, rightHalf), y2);
				if (left.IsSameAs(right))
				{
					left.DrawHorizontal(graphics, centerY, x1, x2);
					return;
				}
				left.DrawHorizontal(graphics, centerY, x1, centerX);
				right.DrawHorizontal(graphics, centerY, centerX, x2);
				return;
			}
			float verticalHalf = vertical.HalfTotalWidth;
			// A plain left arm ends at the vertical's left edge; the right arm and the vertical
			// form a corner like DrawJoinTopLeft's.
			if (!left.IsCompound)
			{
				vertical.DrawVerticalSegments(graphics, centerX, centerY - rightHalf, y2, centerY - right.CenterOffset, y2, centerY + rightHalf - right.TrailingOffset, y2);
				left.DrawHorizontal(graphics, centerY, x1, centerX - verticalHalf);
				right.DrawHorizontalSegments(graphics, centerY, centerX - verticalHalf, x2, centerX - vertical.CenterOffset, x2, centerX + verticalHalf - vertical.TrailingOffset, x2);
				return;
			}
			// A plain right arm starts at the vertical's right edge; the left arm and the vertical
			// form a corner like DrawJoinBottomLeft's.
			if (!right.IsCompound)
			{
				vertical.DrawVerticalSegments(graphics, centerX, centerY + leftHalf - left.TrailingOffset, y2, centerY - left.CenterOffset, y2, centerY - leftHalf, y2);
				left.DrawHorizontalSegments(graphics, centerY, x1, centerX + verticalHalf, x1, centerX + vertical.CenterOffset, x1, centerX - verticalHalf + vertical.LeadingOffset);
				right.DrawHorizontal(graphics, centerY, centerX + verticalHalf, x2);
				return;
			}
			// When all three are compound, the top strokes of both horizontal arms meet at centerX
			// and run through. Their bottom strokes stop at the inner sides of the vertical's
			// strokes, and the vertical's strokes start inside the arms' bottom strokes.
			vertical.DrawVerticalSegments(graphics, centerX, centerY + leftHalf - left.TrailingOffset, y2, centerY - System.Math.Max(left.CenterOffset, right.CenterOffset), y2, centerY + rightHalf - right.TrailingOffset, y2);
			left.DrawHorizontalSegments(graphics, centerY, x1, centerX, x1, centerX, x1, centerX - verticalHalf + vertical.LeadingOffset);
			right.DrawHorizontalSegments(graphics, centerY, centerX, x2, centerX, x2, centerX + verticalHalf - vertical.TrailingOffset, x2);
		}

		/// <summary>
		/// A horizontal through-line with a vertical arm coming up from y1. This is the reverse of
		/// DrawJoinTopTee: the bottom strokes of the horizontal arms run through, and the top
		/// strokes stop at the vertical.
		/// </summary>
		internal static void DrawJoinBottomTee(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine left, BorderLine right, BorderLine vertical, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float leftHalf = left.HalfTotalWidth;
			float rightHalf = right.HalfTotalWidth;
			if (!vertical.IsCompound || (!left.IsCompound && !right.IsCompound))
			{
				// The vertical ends at the narrower horizontal's top edge.
				vertical.DrawVertical(graphics, centerX, y1, centerY - System.Math.Min(leftHalf, rightHalf));
				if (left.IsSameAs(right))
				{
					left.DrawHorizontal(graphics, centerY, x1, x2);
					return;
				}
				left.DrawHorizontal(graphics, centerY, x1, centerX);
				right.DrawHorizontal(graphics, centerY, centerX, x2);
				return;
			}
			float verticalHalf = vertical.HalfTotalWidth;
			if (!left.IsCompound)
			{
				vertical.DrawVerticalSegments(graphics, centerX, y1, centerY + rightHalf, y1, centerY + right.CenterOffset, y1, centerY - rightHalf + right.LeadingOffset);
				left.DrawHorizontal(graphics, centerY, x1, centerX - verticalHalf);
				right.DrawHorizontalSegments(graphics, centerY, centerX + verticalHalf - vertical.TrailingOffset, x2, centerX - vertical.CenterOffset, x2, centerX - verticalHalf, x2);
				return;
			}
			if (!right.IsCompound)
			{
				vertical.DrawVerticalSegments(graphics, centerX, y1, centerY - leftHalf + left.LeadingOffset, y1, centerY + left.CenterOffset, y1, centerY + leftHalf);
				left.DrawHorizontalSegments(graphics, centerY, x1, centerX - verticalHalf + vertical.LeadingOffset, x1, centerX + vertical.CenterOffset, x1, centerX + verticalHalf);
				right.DrawHorizontal(graphics, centerY, centerX + verticalHalf, x2);
				return;
			}
			vertical.DrawVerticalSegments(graphics, centerX, y1, centerY - leftHalf + left.LeadingOffset, y1, centerY + System.Math.Max(left.CenterOffset, right.CenterOffset), y1, centerY - rightHalf + right.LeadingOffset);
			left.DrawHorizontalSegments(graphics, centerY, x1, centerX - verticalHalf + vertical.LeadingOffset, x1, centerX, x1, centerX);
			right.DrawHorizontalSegments(graphics, centerY, centerX + verticalHalf - vertical.TrailingOffset, x2, centerX, x2, centerX, x2);
		}

		/// <summary>
		/// Joins four arms that meet in one cell: left from x1, right to x2, upper from y1 and
		/// lower to y2. Plain drawing is used when one axis has no compound arm, full segment
		/// weaving when all four arms are compound, and the mixed cases are split into a corner or
		/// tee plus plain arms.
		/// </summary>
		internal static void DrawJoinCross(GrapeCity.Documents.Drawing.GcGraphics graphics, BorderLine left, BorderLine right, BorderLine upper, BorderLine lower, float x1, float y1, float x2, float y2)
		{
			float centerX = (x1 + x2) * 0.5f;
			float centerY = (y1 + y2) * 0.5f;
			float leftHalf = left.HalfTotalWidth;
			float rightHalf = right.HalfTotalWidth;
			float upperHalf = upper.HalfTotalWidth;
			float lowerHalf = lower.HalfTotalWidth;
			// Here no strokes need weaving. An axis that holds a compound arm is drawn through the
			// cell and the other axis stops at its narrower edge; with no compound arm at all,
			// both axes pass through.
			if ((!left.IsCompound && !right.IsCompound) || (!upper.IsCompound && !lower.IsCompound))
			{
				// A compound horizontal arm makes the verticals stop short of the centerline by
				// the narrower horizontal half.
				if (left.IsCompound || right.IsCompound)
				{
					upper.DrawVertical(graphics, centerX, y1, centerY - System.Math.Min(leftHalf, rightHalf));
					lower.DrawVertical(graphics, centerX, centerY + System.Math.Min(leftHalf, rightHalf), y2);
				}
				else if (upper.IsSameAs(lower))
				{
					upper.DrawVertical(graphics, centerX, y1, y2);
				}
				else
				{
					upper.DrawVertical(graphics, centerX, y1, centerY);
					lower.DrawVertical(graphics, centerX, centerY, y2);
				}
				if (upper.IsCompound || lower.IsCompound)
				{
					left.DrawHorizontal(graphics, centerY, x1, centerX - System.Math.Min(upperHalf, lowerHalf));
					right.DrawHorizontal(graphics, centerY, centerX + System.Math.Min(upperHalf, lowerHalf), x2);
					return;
				}
				// With no compound arm anywhere, the horizontals pass through as one run or as two
				// halves, as in DrawHorizontalPair.
				if (left.IsSameAs(right))
				{
					left.DrawHorizontal(graphics, centerY, x1, x2);
					return;
				}
				left.DrawHorizontal(graphics, centerY, x1, centerX);
				right.DrawHorizontal(graphics, centerY, centerX, x2);
				return;
			}
			// When all four are compound, each side stroke of an arm stops at the inner side of
			// the nearest stroke of the arm beside it, so the cross shows four separate corners,
			// while the middle strokes run to the center.
			if (left.IsCompound && right.IsCompound && upper.IsCompound && lower.IsCompound)
			{
				upper.DrawVerticalSegments(graphics, centerX, y1, centerY - leftHalf + left.LeadingOffset, y1, centerY, y1, centerY - rightHalf + right.LeadingOffset);
				lower.DrawVerticalSegments(graphics, centerX, centerY + leftHalf - left.TrailingOffset, y2, centerY, y2, centerY + rightHalf - right.TrailingOffset, y2);
				left.DrawHorizontalSegments(graphics, centerY, x1, centerX - upperHalf + upper.LeadingOffset, x1, centerX, x1, centerX - lowerHalf + lower.LeadingOffset);
				right.DrawHorizontalSegments(graphics, centerY, centerX + upperHalf - upper.TrailingOffset, x2, centerX, x2, centerX + lowerHalf - lower.TrailingOffset, x2);
				return;
			}
			// Reaching this point means at least one horizontal arm and one vertical arm are
			// compound, but not all four. A plain left arm therefore implies a compound right arm.
			if (!left.IsCompound)
			{
				if (!upper.IsCompound)
				{
					// Upper is plain too, so right and lower form a compound corner.
					DrawJoinTopLeft(graphics, right, lower, x1, y1, x2, y2);
					// The plain upper arm stops at the right arm's top edge, and the plain left
					// arm stops at the lower arm's left edge.
					upper.DrawVertical(graphics, centerX, y1, centerY - rightHalf);
					left.DrawHorizontal(graphics, centerY, x1, centerX - lowerHalf);
					return;
				}
				if (!lower.IsCompound)
				{
					DrawJoinTopRight(graphics, right, upper, x1, y1, x2, y2);
					lower.DrawVertical(graphics, centerX, centerY + rightHalf, y2);
					left.DrawHorizontal(graphics, centerY, x1, centerX - upperHalf);
					return;
				}
				DrawJoinLeftTee(graphics, right, upper, lower, x1, y1, x2, y2);
				left.DrawHorizontal(graphics, centerY, x1, centerX - System.Math.Min(upperHalf, lowerHalf));
				return;
			}
			// Left is compound and right is plain, so the same three cases apply with left as the
			// partner in the corner or tee.
			if (!right.IsCompound)
			{
				if (!upper.IsCompound)
				{
					DrawJoinBottomLeft(graphics, left, lower, x1, y1, x2, y2);
					upper.DrawVertical(graphics, centerX, y1, centerY - leftHalf);
					right.DrawHorizontal(graphics, centerY, centerX + lowerHalf, x2);
					return;
				}
				if (!lower.IsCompound)
				{
					DrawJoinBottomRight(graphics, left, upper, x1, y1, x2, y2);
					lower.DrawVertical(graphics, centerX, centerY + leftHalf, y2);
					right.DrawHorizontal(graphics, centerY, centerX + upperHalf, x2);
					return;
				}
				DrawJoinRightTee(graphics, left, upper, lower, x1, y1, x2, y2);
				right.DrawHorizontal(graphics, centerY, centerX + System.Math.Min(upperHalf, lowerHalf), x2);
				return;
			}
			// Both horizontal arms are compound here, so exactly one vertical arm is plain and
			// exactly one of the two branches below runs. That plain arm stops at the narrower
			// horizontal edge, and the rest is drawn as a tee.
			if (!upper.IsCompound)
			{
				upper.DrawVertical(graphics, centerX, y1, centerY - System.Math.Min(leftHalf, rightHalf));
				DrawJoinTopTee(graphics, left, right, lower, x1, y1, x2, y2);
				return;
			}
			if (!lower.IsCompound)
			{
				lower.DrawVertical(graphics, centerX, centerY + System.Math.Min(leftHalf, rightHalf), y2);
				DrawJoinBottomTee(graphics, left, right, upper, x1, y1, x2, y2);
			}
		}

		/// <summary>
		/// Recomputes totalWidth and the three stroke offsets from width and style; every draw and
		/// join method reads these values, so call it after changing Width or Style. For example,
		/// LineStyle.k with width 0.5 gives totalWidth 2, leading 0.75, center 1 and trailing 0.5.
		/// </summary>
		internal void UpdateLayout()
		{
			float lineWidth = width;
			// Reset first, so that styles with no case here, LineStyle.a among them, end with a
			// zero-width band.
			centerOffset = (totalWidth = (leadingOffset = (trailingOffset = 0f)));
			switch (style)
			{
			// Single-stroke styles: the band is the stroke itself, so every offset is that
			// stroke's width or half of it.
			case LineStyle.b:
			case LineStyle.c:
			case LineStyle.d:
			case LineStyle.e:
			case LineStyle.f:
			case LineStyle.g:
				totalWidth = lineWidth;
				leadingOffset = lineWidth;
				centerOffset = lineWidth * 0.5f;
				trailingOffset = lineWidth;
				break;
			// Two strokes of width separated by a gap of width give 3·width in all. With no middle
			// stroke, the center offset is half the band.
			case LineStyle.h:
				totalWidth = lineWidth * 3f;
				leadingOffset = lineWidth;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = lineWidth;
				break;
			// Three strokes and two gaps, each of width, give 5·width.
			case LineStyle.i:
				totalWidth = lineWidth * 5f;
				leadingOffset = lineWidth;
				centerOffset = lineWidth * 0.5f;
				trailingOffset = lineWidth;
				break;
			// One stroke of width, a 0.75 gap and a 0.75 stroke give width + 1.5.
			case LineStyle.k:
				totalWidth = lineWidth + 1.5f;
				leadingOffset = 0.75f;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = lineWidth;
				break;
			case LineStyle.j:
				totalWidth = lineWidth + 1.5f;
				leadingOffset = lineWidth;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = 0.75f;
				break;
			// A center stroke of width plus two 0.75 gaps and two 0.75 strokes give width + 3.
			case LineStyle.l:
				totalWidth = lineWidth + 3f;
				leadingOffset = 0.75f;
				centerOffset = lineWidth * 0.5f;
				trailingOffset = 0.75f;
				break;
			// A stroke of width, a 1.5 gap and a 1.5 stroke give width + 3.
			case LineStyle.n:
				totalWidth = lineWidth + 3f;
				leadingOffset = 1.5f;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = lineWidth;
				break;
			case LineStyle.m:
				totalWidth = lineWidth + 3f;
				leadingOffset = lineWidth;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = 1.5f;
				break;
			// A center stroke of width plus two 1.5 gaps and two 1.5 strokes give width + 6.
			case LineStyle.o:
				totalWidth = lineWidth + 6f;
				leadingOffset = 1.5f;
				centerOffset = lineWidth * 0.5f;
				trailingOffset = 1.5f;
				break;
			// Here width is the gap between a 0.75 stroke and a 1.5 stroke.
			case LineStyle.q:
				totalWidth = lineWidth + 2.25f;
				leadingOffset = 0.75f;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = 1.5f;
				break;
			case LineStyle.p:
				totalWidth = lineWidth + 2.25f;
				leadingOffset = 1.5f;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = 0.75f;
				break;
			// A 1.5 center stroke, two 0.75 edge strokes and two gaps of width give 2·width + 3.
			// centerOffset is half of the 1.5 center stroke.
			case LineStyle.r:
				totalWidth = lineWidth * 2f + 3f;
				leadingOffset = 0.75f;
				centerOffset = 0.75f;
				trailingOffset = 0.75f;
				break;
			// Hatched bands have no separate strokes, so both edge offsets equal the whole band:
			// 4·width for s, 7·width for t and width for u.
			case LineStyle.s:
				totalWidth = lineWidth * 4f;
				leadingOffset = totalWidth;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = totalWidth;
				break;
			case LineStyle.t:
				totalWidth = lineWidth * 7f;
				leadingOffset = totalWidth;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = totalWidth;
				break;
			case LineStyle.u:
				totalWidth = lineWidth;
				leadingOffset = totalWidth;
				centerOffset = totalWidth * 0.5f;
				trailingOffset = totalWidth;
				break;
			// A base-shade center stroke of width, flanked directly by two 1.5 shaded strokes with
			// no gap, gives width + 3.
			case LineStyle.v:
			case LineStyle.w:
				totalWidth = lineWidth + 3f;
				leadingOffset = 1.5f;
				centerOffset = lineWidth * 0.5f;
				trailingOffset = 1.5f;
				break;
			// LineStyle.x and y get a single-stroke layout.
			case LineStyle.x:
			case LineStyle.y:
				totalWidth = lineWidth;
				leadingOffset = lineWidth;
				centerOffset = lineWidth * 0.5f;
				trailingOffset = lineWidth;
				break;
			}
		}

		/// <summary>
		/// Derives three colors for the shaded styles from the border color. baseColor is the color
		/// itself, dark scales each channel by 0.33, and light scales each channel by 1.33, capped
		/// at 255. Dark and light are built from RGB only and are opaque, while baseColor keeps the
		/// alpha of the color it came from.
		/// </summary>
		private void GetShadeColors(out System.Drawing.Color dark, out System.Drawing.Color baseColor, out System.Drawing.Color light)
		{
			System.Drawing.Color shade = color;
			// Near-black colors (every channel below 10) and near-white colors (every channel
			// above 245) are replaced by Gray. For such colors one shade would nearly equal the
			// base: black stays black when darkened, and white caps at 255 when lightened.
			if ((shade.R < 10 && shade.G < 10 && shade.B < 10) || (shade.R > 245 && shade.G > 245 && shade.B > 245))
			{
				shade = System.Drawing.Color.Gray;
			}
			baseColor = shade;
			// With Gray (128, 128, 128), dark is 128·0.33 = 42.24 per channel, truncated to 42.
			float factor = 0.33f;
			int red = (int)((float)(int)shade.R * factor);
			int green = (int)((float)(int)shade.G * factor);
			int blue = (int)((float)(int)shade.B * factor);
			dark = System.Drawing.Color.FromArgb(red, green, blue);
			// The factor becomes 1.33. Gray gives 170.24, truncated to 170. Pure red (255, 0, 0)
			// gives 339 capped to 255, so light stays (255, 0, 0) while dark is (84, 0, 0).
			factor += 1f;
			red = System.Math.Min(255, (int)((float)(int)shade.R * factor));
			green = System.Math.Min(255, (int)((float)(int)shade.G * factor));
			blue = System.Math.Min(255, (int)((float)(int)shade.B * factor));
			light = System.Drawing.Color.FromArgb(red, green, blue);
		}
	}
}
