/*
 * Turns a Word shape into layout state: its size, fill, outline, effects, adjustments, text and
 * geometry are all stored on a SharedShape that this layout owns. The constructor creates that
 * SharedShape and then runs ApplyWrapLayout. ApplyWrapLayout resolves the width and height, builds
 * the geometry path and, when the shape holds text, calls LayoutText. LayoutText lays the text out
 * in a column inside the geometry's text bounds, rotating the column for vertical placements. If
 * the measured text needs a different size, LayoutText enlarges or binary-searches the shape size;
 * the new size comes back by ref so SetSize receives it.
 */
using System;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Word;
using GrapeCity.Documents.Word.Layout;

namespace GrapeCity.Documents.Fields
{
	// Shape
	internal class ShapeLayout : ShapeLayoutInfo
	{
		/// <summary>
		/// SharedLayout is assigned before ApplyWrapLayout because that method casts SharedLayout
		/// to SharedShape and fills it in.
		/// </summary>
		internal ShapeLayout(Shape s, RunLayout p, FillStyle fill) : base(s, p)
		{
			SharedLayout = new SharedShape(s);
			ApplyWrapLayout(fill);
		}

		/// <summary>
		/// The caller's fill p is used for the shape only when the shape is set to use the
		/// background; otherwise the shape's own fill format is used.
		/// </summary>
		internal override void ApplyWrapLayout(FillStyle p)
		{
			base.ApplyWrapLayout(p);
			var so = (SharedShape)SharedLayout;
			var sh = (Shape)Shape;
			var ss = sh.Size;
			var layout = Options;
			var w = ss.Width;
			var h = ss.Height;

			// The absolute width is kept unless a relative reference is set and its percentage is
			// above zero.
			float width = w.Value;
			var rel_to = w.RelativeTo;
			if (rel_to != SizeRelativeHorizontally.None)
			{
				// Relative is a percentage, so 50 gives 0.5; with Page and a page width of 612 the
				// width becomes 306. Reference values not listed in the switch keep the absolute
				// width.
				float rel = w.Relative * 0.01f;
				if (rel > 0)
				{
					switch (rel_to)
					{
						case SizeRelativeHorizontally.Margin:
							width = layout.UsableWidth * rel;
							break;
						case SizeRelativeHorizontally.Page:
							width = layout.PageWidth * rel;
							break;
						case SizeRelativeHorizontally.LeftMargin:
							width = layout.MarginLeft * rel;
							break;
						case SizeRelativeHorizontally.RightMargin:
							width = layout.MarginRight * rel;
							break;
						// Both inside and outside margins take the smaller of the left and right
						// margins; with margins 72 and 54 at 50% the width is 27.
						case SizeRelativeHorizontally.InsideMargin:
						case SizeRelativeHorizontally.OutsideMargin:
							width = Math.Min(
								layout.MarginLeft, layout.MarginRight) * rel;
							break;
					}
				}
			}

			// Height follows the same rules as width, using the page height and the top and bottom
			// margins.
			float height = h.Value;
			var vrel_to = h.RelativeTo;
			if (vrel_to != SizeRelativeVertically.None)
			{
				float rel = h.Relative * 0.01f;
				if (rel > 0)
				{
					switch (vrel_to)
					{
						case SizeRelativeVertically.Margin:
							height = layout.UsableHeight * rel;
							break;
						case SizeRelativeVertically.Page:
							height = layout.PageHeight * rel;
							break;
						case SizeRelativeVertically.TopMargin:
							height = layout.MarginTop * rel;
							break;
						case SizeRelativeVertically.BottomMargin:
							height = layout.MarginBottom * rel;
							break;
						case SizeRelativeVertically.InsideMargin:
						case SizeRelativeVertically.OutsideMargin:
							height = Math.Min(
								layout.MarginTop, layout.MarginBottom) * rel;
							break;
					}
				}
			}

			var fmt = sh.Fill;
			FillStyle fill;
			// Whichever branch runs, fill is the value later handed to the text block.
			if (fmt.UseBackground == ToggleKind.On)
			{
				so.bg = true;
				fill = p;
			}
			else
			{
				fill = FillStyle.Create(fmt, so, this);
				so.bgFill = fill;
			}

			so.Line = LineRenderer.Create(sh.Line);

			// A shadow set is created only when the shape has effects; otherwise ShadowFormat is
			// not touched here.
			if (sh.Effects.HasEffects)
				so.ShadowFormat = new ShapeEffectSet(sh.Effects, so, this);

			so.adjs = ((IShape)sh).Adjustments;

			var t = sh.Style.Type;

			// Only the first TextFrame child that has text becomes the text block. Flips are
			// combined with XOR, so a shape flipped on both axes counts as unflipped.
			if (sh.HasText)
			{
				foreach (var c in sh.Children)
				{
					if (c is TextFrame tf && tf.HasText)
					{
						so.TextBlock = new BlockContext(tf, fill, t, Options,
							so.HorizontalFlip ^ so.VerticalFlip,
							width, height);
						break;
					}
				}
			}

			// Custom geometry is built and mapped as a rectangle.
			var geom = sh.GeometryType;
			if (geom == GeometryType.Custom)
				geom = GeometryType.Rectangle;
			var block = so.TextBlock;
			if (block != null)
			{
				var wrap = block.Placement;
				// Without word wrap, the extent along the lines is opened to 10000 so that lines
				// do not break: the width for default or Stacked placement, the height otherwise.
				// AutoFit opens the other extent. Both cases turn text layout back on.
				if (!block.WordWrap)
				{
					if (wrap == default(ObjectPlacement) || wrap == ObjectPlacement.Stacked)
						width = 10000;
					else
						height = 10000;
					block.SkipTextLayout = false;
				}
				if (block.AutoFit)
				{
					if (wrap == default(ObjectPlacement) || wrap == ObjectPlacement.Stacked)
						height = 10000;
					else
						width = 10000;
					block.SkipTextLayout = false;
				}
			}

			// The path is built after those overrides, so it can be 10000 points long until
			// LayoutText fits it to the text.
			so.GeometryPath = ShapeGeometryFactory.Create(geom, so.adjs, width, height);

			if (block != null && !block.SkipTextLayout)
			{
				// Text is laid out as a final pass with IsFirstPass cleared. If IsFirstPass is
				// true again afterwards, the column is detached and later calls skip text layout.
				var x = Options.Layouter;
				x.IsFirstPass = false;
				x.IsFinalPass = true;
				LayoutText(so, Options, ref width, ref height);
				x.IsFinalPass = false;

				if (x.IsFirstPass)
				{
					so.Content.Detach();
					so.Content = null;
					block.SkipTextLayout = true;
				}
			}

			// SetSize receives the size as changed by LayoutText.
			so.SetSize(width, height);

			// Most types map one to one. Ellipse and FlowChartConnector share Ellipse, Line and
			// StraightConnector1 share Line, and any type not listed maps to Undefined.
			switch (geom)
			{
				case GeometryType.Arc:
					so.Geometry = ShapeGeometryType.Arc;
					break;
				case GeometryType.BentConnector3:
					so.Geometry = ShapeGeometryType.BentConnector;
					break;
				case GeometryType.BlockArc:
					so.Geometry = ShapeGeometryType.BlockArc;
					break;
				case GeometryType.BracePair:
					so.Geometry = ShapeGeometryType.BracePair;
					break;
				case GeometryType.BracketPair:
					so.Geometry = ShapeGeometryType.BracketPair;
					break;
				case GeometryType.Chord:
					so.Geometry = ShapeGeometryType.Chord;
					break;
				case GeometryType.Cloud:
					so.Geometry = ShapeGeometryType.Cloud;
					break;
				case GeometryType.CloudCallout:
					so.Geometry = ShapeGeometryType.CloudCallout;
					break;
				case GeometryType.Corner:
					so.Geometry = ShapeGeometryType.Corner;
					break;
				case GeometryType.CurvedConnector3:
					so.Geometry = ShapeGeometryType.CurvedConnector;
					break;
				case GeometryType.CurvedDownArrow:
					so.Geometry = ShapeGeometryType.CurvedDownArrow;
					break;
				case GeometryType.CurvedLeftArrow:
					so.Geometry = ShapeGeometryType.CurvedLeftArrow;
					break;
				case GeometryType.CurvedRightArrow:
					so.Geometry = ShapeGeometryType.CurvedRightArrow;
					break;
				case GeometryType.CurvedUpArrow:
					so.Geometry = ShapeGeometryType.CurvedUpArrow;
					break;
				case GeometryType.DiagonalStripe:
					so.Geometry = ShapeGeometryType.DiagonalStripe;
					break;
				case GeometryType.Diamond:
					so.Geometry = ShapeGeometryType.Diamond;
					break;
				case GeometryType.Donut:
					so.Geometry = ShapeGeometryType.Donut;
					break;
				case GeometryType.DownArrow:
					so.Geometry = ShapeGeometryType.DownArrow;
					break;
				case GeometryType.Ellipse:
				case GeometryType.FlowChartConnector:
					so.Geometry = ShapeGeometryType.Ellipse;
					break;
				case GeometryType.Frame:
					so.Geometry = ShapeGeometryType.Frame;
					break;
				case GeometryType.HalfFrame:
					so.Geometry = ShapeGeometryType.HalfFrame;
					break;
				case GeometryType.Hexagon:
					so.Geometry = ShapeGeometryType.Hexagon;
					break;
				case GeometryType.LeftArrow:
					so.Geometry = ShapeGeometryType.LeftArrow;
					break;
				case GeometryType.LeftBrace:
					so.Geometry = ShapeGeometryType.LeftBrace;
					break;
				case GeometryType.LeftBracket:
					so.Geometry = ShapeGeometryType.LeftBracket;
					break;
				case GeometryType.LeftRightArrow:
					so.Geometry = ShapeGeometryType.LeftRightArrow;
					break;
				case GeometryType.Line:
				case GeometryType.StraightConnector1:
					so.Geometry = ShapeGeometryType.Line;
					break;
				case GeometryType.MathDivide:
					so.Geometry = ShapeGeometryType.MathDivide;
					break;
				case GeometryType.MathEqual:
					so.Geometry = ShapeGeometryType.MathEqual;
					break;
				case GeometryType.MathMinus:
					so.Geometry = ShapeGeometryType.MathMinus;
					break;
				case GeometryType.MathMultiply:
					so.Geometry = ShapeGeometryType.MathMultiply;
					break;
				case GeometryType.MathNotEqual:
					so.Geometry = ShapeGeometryType.MathNotEqual;
					break;
				case GeometryType.MathPlus:
					so.Geometry = ShapeGeometryType.MathPlus;
					break;
				case GeometryType.Moon:
					so.Geometry = ShapeGeometryType.Moon;
					break;
				case GeometryType.NoSmoking:
					so.Geometry = ShapeGeometryType.NoSmoking;
					break;
				case GeometryType.Octagon:
					so.Geometry = ShapeGeometryType.Octagon;
					break;
				case GeometryType.Parallelogram:
					so.Geometry = ShapeGeometryType.Parallelogram;
					break;
				case GeometryType.Pie:
					so.Geometry = ShapeGeometryType.Pie;
					break;
				case GeometryType.Plaque:
					so.Geometry = ShapeGeometryType.Plaque;
					break;
				case GeometryType.Plus:
					so.Geometry = ShapeGeometryType.Plus;
					break;
				case GeometryType.Rectangle:
					so.Geometry = ShapeGeometryType.Rectangle;
					break;
				case GeometryType.RightArrow:
					so.Geometry = ShapeGeometryType.RightArrow;
					break;
				case GeometryType.RightBrace:
					so.Geometry = ShapeGeometryType.RightBrace;
					break;
				case GeometryType.RightBracket:
					so.Geometry = ShapeGeometryType.RightBracket;
					break;
				case GeometryType.RightTriangle:
					so.Geometry = ShapeGeometryType.RightTriangle;
					break;
				case GeometryType.Round1Rectangle:
					so.Geometry = ShapeGeometryType.Round1Rectangle;
					break;
				case GeometryType.Round2DiagonalRectangle:
					so.Geometry = ShapeGeometryType.Round2DiagonalRectangle;
					break;
				case GeometryType.Round2SameRectangle:
					so.Geometry = ShapeGeometryType.Round2SameRectangle;
					break;
				case GeometryType.RoundRectangle:
					so.Geometry = ShapeGeometryType.RoundedRectangle;
					break;
				case GeometryType.Snip1Rectangle:
					so.Geometry = ShapeGeometryType.Snip1Rectangle;
					break;
				case GeometryType.Snip2DiagonalRectangle:
					so.Geometry = ShapeGeometryType.Snip2DiagonalRectangle;
					break;
				case GeometryType.Snip2SameRectangle:
					so.Geometry = ShapeGeometryType.Snip2SameRectangle;
					break;
				case GeometryType.SnipRoundRectangle:
					so.Geometry = ShapeGeometryType.SnipRoundRectangle;
					break;
				case GeometryType.Trapezoid:
					so.Geometry = ShapeGeometryType.Trapezoid;
					break;
				case GeometryType.UpArrow:
					so.Geometry = ShapeGeometryType.UpArrow;
					break;
				case GeometryType.UpDownArrow:
					so.Geometry = ShapeGeometryType.UpDownArrow;
					break;
				default:
					so.Geometry = ShapeGeometryType.Undefined;
					break;
			}
		}

		/// <summary>
		/// Builds and lays out the text column for so.TextBlock, stores it in so.Content and may
		/// change width and height, regenerating so.GeometryPath.
		/// </summary>
		private void LayoutText(SharedShape so, LayoutContext layout, ref float width, ref float height)
		{
			BlockContext textWrap = so.TextBlock;

			Page page = layout.Page;

			ObjectPlacement wrapType = textWrap.Placement;

			// pageWidth and left hold the left and right edges of the text area, and pageHeight
			// and top hold its top and bottom edges. Without geometry bounds the area is the whole
			// shape.
			float pageWidth = 0, left = width;
			float pageHeight = 0, top = height;
			GeometryBounds interests = so.GeometryPath.Bounds;
			if (interests != null)
			{
				pageWidth = (float)interests.Left.Evaluate();
				left = (float)interests.Right.Evaluate();

				pageHeight = (float)interests.Top.Evaluate();
				top = (float)interests.Bottom.Evaluate();
			}

			// The insets shrink the area; bounds 0..100 with insets of 7.2 on each side give
			// 7.2..92.8, so w is 85.6.
			pageWidth += textWrap.LeftInset;
			left -= textWrap.RightInset;

			pageHeight += textWrap.TopInset;
			top -= textWrap.BottomInset;

			float w = left - pageWidth;
			float h = top - pageHeight;

			// A text area under 0.1 is retried as the whole shape minus insets, but only when
			// bounds exist, AutoFit is off and word wrap is on.
			if (w < 0.1f || h < 0.1f)
			{
				if (interests != null && !textWrap.AutoFit &&
					textWrap.WordWrap)
				{
					pageWidth = textWrap.LeftInset;
					left = width - textWrap.RightInset;
					pageHeight = textWrap.TopInset;
					top = height - textWrap.BottomInset;

					w = left - pageWidth;
					h = top - pageHeight;
				}
			}

			// If the area is still too small, no column is created and so.Content is left
			// unchanged.
			if (w < 0.1f || h < 0.1f)
				return;

			// With exactly one flip, the left edge is mirrored to the distance from the right
			// bound.
			bool flip = false;
			if (so.HorizontalFlip ^ so.VerticalFlip)
			{
				pageWidth = width - left;
				flip = true;
			}

			var column = new PageColumn(textWrap.Frame, wrapType);
			var container = column.CreateRect(page);

			var data = new ColumnLayout2(textWrap, column);

			// This column is what ApplyWrapLayout detaches when the first-pass flag comes back
			// set.
			so.Content = column;

			// Default placement is horizontal and unrotated. Centered is unrotated, Inverted is
			// rotated 90 degrees, and Stacked is rotated 270 degrees.
			bool isHoriz = wrapType == default(ObjectPlacement) || wrapType == ObjectPlacement.Stacked;
			bool isLeft = wrapType == default(ObjectPlacement) || wrapType == ObjectPlacement.Centered;
			bool isRight = wrapType == ObjectPlacement.Inverted || wrapType == ObjectPlacement.Stacked;

			if (isLeft)
			{
				// BaseX and BaseY give the extent along and across the lines; for rotated
				// placements w and h are swapped. LayoutColumn replaces them with the measured
				// size.
				data.BaseX = w;
				data.BaseY = h;

				container.SetLeft(null, AnchorParam.Left, pageWidth);
				container.SetTop(null, AnchorParam.Top, pageHeight);

				container.SetWidth(w);
				container.SetHeight(h);
			}
			else
			{
				data.BaseX = h;
				data.BaseY = w;

				container.SetWidth(h);
				container.SetHeight(w);

				if (isRight)
				{
					container.SetTop(null, AnchorParam.Left, pageWidth);
					container.SetRight(null, AnchorParam.Top, -pageHeight);
					container.SetAngle(null, 270);
				}
				else
				{
					container.SetBottom(null, AnchorParam.Left, -pageWidth);
					container.SetLeft(null, AnchorParam.Top, pageHeight);
					container.SetAngle(null, 90);
				}
			}

			// Container constraints are resolved before the column is laid out into it.
			page.PerformLayout();

			layout.Layouter.LayoutColumn(data);

			// The measured size is swapped back to shape axes for rotated placements.
			float realWidth, realHeight;
			if (isLeft)
			{
				realWidth = data.BaseX;
				realHeight = data.BaseY;
			}
			else
			{
				realWidth = data.BaseY;
				realHeight = data.BaseX;
			}

			// The shape is resized only when the measured text size differs from the available
			// area.
			if (realHeight != h || realWidth != w)
			{
				GeometryType st = so.GeometryPath.Type;
				var adjs = so.adjs;
				// Rectangles and shapes without bounds grow by the difference; for example, width
				// 100, w 85.6 and a measured width of 120 give a width of 134.4.
				if (interests == null || st == GeometryType.Rectangle)
				{
					width = width + (realWidth - w);
					height = height + (realHeight - h);
					so.GeometryPath = ShapeGeometryFactory.Create(st, adjs, width, height);
				}
				else
				{
					// Other geometries compare the text size plus insets with the width and height
					// of their bounds.
					realWidth += textWrap.LeftInset + textWrap.RightInset;
					realHeight += textWrap.TopInset + textWrap.BottomInset;

					ShapeGeometry path = null;
					if (!textWrap.WordWrap)
					{
						if (isHoriz)
						{
							// Bisection between 0.1 and the current width narrows until the
							// interval is at most 0.1. The width moves toward the value whose
							// bounds width equals realWidth, and the last midpoint tried is kept.
							const float eps = 0.1f;
							float l = 0.1f, r = width;
							while (r - l > eps)
							{
								width = (l + r) / 2;
								path = ShapeGeometryFactory.Create(st, adjs, width, height);
								w = (float)path.Bounds.Right.Evaluate() - (float)path.Bounds.Left.Evaluate();
								if (realWidth < w)
									r = width;
								else
									l = width;
							}
						}
						else
						{
							// This is the same search on the height, for rotated placements.
							const float eps = 0.1f;
							float l = 0.1f, r = height;
							while (r - l > eps)
							{
								height = (l + r) / 2;
								path = ShapeGeometryFactory.Create(st, adjs, width, height);
								h = (float)path.Bounds.Bottom.Evaluate() - (float)path.Bounds.Top.Evaluate();
								if (realHeight < h)
									r = height;
								else
									l = height;
							}
						}
					}

					// AutoFit searches the other dimension. If the no-wrap search also ran, this
					// search uses the size it found.
					if (textWrap.AutoFit)
					{
						if (isHoriz)
						{
							const float eps = 0.1f;
							float l = 0.1f, r = height;
							while (r - l > eps)
							{
								height = (l + r) / 2;
								path = ShapeGeometryFactory.Create(st, adjs, width, height);
								h = (float)path.Bounds.Bottom.Evaluate() - (float)path.Bounds.Top.Evaluate();
								if (realHeight < h)
									r = height;
								else
									l = height;
							}
						}
						else
						{
							const float eps = 0.1f;
							float l = 0.1f, r = width;
							while (r - l > eps)
							{
								width = (l + r) / 2;
								path = ShapeGeometryFactory.Create(st, adjs, width, height);
								w = (float)path.Bounds.Right.Evaluate() - (float)path.Bounds.Left.Evaluate();
								if (realWidth < w)
									r = width;
								else
									l = width;
							}
						}
					}

					so.GeometryPath = path;
				}

				// Offsets are recomputed from the new bounds. A flipped shape measures from the
				// right bound plus the right inset.
				interests = so.GeometryPath.Bounds;
				if (interests == null)
				{
					pageWidth = flip ? textWrap.RightInset : textWrap.LeftInset;
					pageHeight = textWrap.TopInset;
				}
				else
				{
					if (flip)
					{
						pageWidth = textWrap.RightInset + width - (float)interests.Right.Evaluate();
					}
					else
					{
						pageWidth = textWrap.LeftInset + (float)interests.Left.Evaluate();
					}
					pageHeight = textWrap.TopInset + (float)interests.Top.Evaluate();
				}

				if (isLeft)
				{
					((PositionConstraint)container.GetConstraint(TargetParam.Left)).Offset = pageWidth;
					((PositionConstraint)container.GetConstraint(TargetParam.Top)).Offset = pageHeight;
				}
				else if (isRight)
				{
					((PositionConstraint)container.GetConstraint(TargetParam.Top)).Offset = pageWidth;
					((PositionConstraint)container.GetConstraint(TargetParam.Right)).Offset = -pageHeight;
				}
				else
				{
					((PositionConstraint)container.GetConstraint(TargetParam.Bottom)).Offset = -pageWidth;
					((PositionConstraint)container.GetConstraint(TargetParam.Left)).Offset = pageHeight;
				}

				// Layout runs again so the updated constraint offsets take effect.
				page.PerformLayout();
			}
		}
	}
}
