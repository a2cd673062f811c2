/*
 * Lays out a shape's text in its own rotated page column and draws the shape. Drawing goes
 * straight onto the target, or through an offscreen bitmap when placement effects are present.
 * PrepareRender creates the column that Draw later uses for the text; if PrepareRender has not
 * created it, the shape's own column is used. Draw calls DrawShape several times with different
 * color arguments, and PaintShape and PaintPath read that argument to decide what to paint. Null
 * paints fill and outline, Color.Transparent the fill only, Color.Empty the outline only, and any
 * other color a flat fill where the fill has opacity.
 */
using System;
using System.Drawing;
using System.Numerics;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Rendering;

namespace GrapeCity.Documents.Word.Layout
{
	/// <summary>
	/// Represents a shape and its layout after layout has been performed.
	/// </summary>
	public class ShapeFragment : ObjectFragment
	{
		/// <summary>
		/// Signature of the per-geometry drawers; the color argument follows the pass convention
		/// used by Draw.
		/// </summary>
		internal delegate void ShapeDrawHandler(GcGraphics gr, SharedShape shape, ShapeFragment shapeFragment, Color? color);

		private const AnchorParam HorizontalAnchor = AnchorParam.Left;
		private const AnchorParam VerticalAnchor = AnchorParam.Top;

		/// <summary>
		/// Chosen once in the constructor; DrawShape uses it only for shapes whose GeometryType is
		/// not the default.
		/// </summary>
		private readonly ShapeDrawHandler _drawShapeAction;
		/// <summary>
		/// Created by PrepareRender and owned here, so Release frees it; DrawShapeSubShapes prefers
		/// it over the shape's own column.
		/// </summary>
		private PageColumn _rotatedPageColumn;

		/// <summary>
		/// The drawer is looked up by the numeric GeometryType value, so the Fragments table needs
		/// an entry at that index.
		/// </summary>
		internal ShapeFragment(SharedShape ds) : base(ds)
		{
			_drawShapeAction = PresetShapeDrawer.Fragments[(int)ds.GeometryType];
		}

		internal PageColumn Column
		{
			get { return _rotatedPageColumn; }
		}

		/// <summary>
		/// Releases the text column before the base and clears the field, so a second call does not
		/// release it again.
		/// </summary>
		internal override void Release()
		{
			if (_rotatedPageColumn != null)
			{
				_rotatedPageColumn.Release();
				_rotatedPageColumn = null;
			}

			base.Release();
		}

		internal override void PrepareRender(DocumentLayouter linfo)
		{
			var ds = (SharedShape)SharedObject;

			var ss = ds.Placement;
			if (ss != null && ss.IsActive)
			{
				float x = 0, w = ds.Width, y = 0, h = ds.Height;
				// When the geometry defines a text rectangle, its four guides give the left,
				// right, top and bottom edges; otherwise the whole shape box is used.
				var textRect = ds.Content.Guides;
				if (textRect != null)
				{
					x = (float)textRect.First.Evaluate();
					w = (float)textRect.Second.Evaluate();
					y = (float)textRect.Third.Evaluate();
					h = (float)textRect.Fourth.Evaluate();
				}

				// x and y become the left and top of the text area, w and h its right and bottom.
				// For example, width 100, no guides and margins of 5 give x 5, w 95 and a text
				// width of 90.
				x += ss.MarginLeft;
				w -= ss.MarginRight;
				y += ss.MarginTop;
				h -= ss.MarginBottom;

				float shW = w - x, shH = h - y;
				// A text area under 0.1 wide or high is retried against the full shape box less
				// margins, but only when guides were used; if it is still too small, no text is
				// laid out.
				if (shW < .1f || shH < .1f)
				{
					if (textRect != null)
					{
						x = ss.MarginLeft;
						w = ds.Width - ss.MarginRight;
						y = ss.MarginTop;
						h = ds.Height - ss.MarginBottom;
						shW = w - x;
						shH = h - y;
					}
				}

				if (shW >= .1f && shH >= .1f)
				{
					// With exactly one flip, the left offset is mirrored from the right edge:
					// width 100 and w 95 give x 5.
					if (ds.HorizontalFlip ^ ds.VerticalFlip)
					{
						x = ds.Width - w;
					}

					var page = Page;
					var tdir = ss.Orientation;
					// The column is kept in the field so DrawShapeSubShapes can draw the text and
					// Release can free it.
					var subPageColumn = new PageColumn(ss.Frame, tdir);
					_rotatedPageColumn = subPageColumn;
					var rect = subPageColumn.AttachToPage(Page);

					var layout = new ColumnLayoutContext(ss, subPageColumn);
					// Horizontal directions keep the text box upright. The others swap width and
					// height and rotate the box: 270 degrees for lrbt and tbrl, 90 degrees
					// otherwise.
					if (tdir == TextDirection.lrtb || tdir == TextDirection.btlr)
					{
						layout.offsetX = shW;
						layout.offsetY = shH;

						rect.SetLeft(null, HorizontalAnchor, x);
						rect.SetTop(null, VerticalAnchor, y);

						rect.SetWidth(shW);
						rect.SetHeight(shH);
					}
					else
					{
						// (lrbt, tbrl)
						layout.offsetX = shH;
						layout.offsetY = shW;

						rect.SetWidth(shH);
						rect.SetHeight(shW);

						if (tdir == TextDirection.lrbt || tdir == TextDirection.tbrl)
						{
							rect.SetTop(null, HorizontalAnchor, x);
							rect.SetRight(null, VerticalAnchor, -y);
							rect.SetAngle(null, 270);
						}
						else
						{
							rect.SetBottom(null, HorizontalAnchor, -x);
							rect.SetLeft(null, VerticalAnchor, y);
							rect.SetAngle(null, 90);
						}
					}

					// Page layout runs after the column rectangle is fully set and before the text
					// block is laid out into it.
					page.PerformLayout();

					// Text inside the column always wraps and never resizes the shape during this
					// layout.
					ss.FitShapeToText = false;
					ss.WordWrap = true;

					linfo.LayoutTextBlock(layout);
				}
			}
		}


		/// <summary>
		/// Without placement effects, the shape and its text are drawn directly. Otherwise the
		/// shape is recorded once to find its pixel bounds, rendered into a bitmap of that size in
		/// layered passes, run through the effect chain, then drawn scaled into the target. The
		/// caller's transform is restored at the end because each DrawShape call overwrites it.
		/// </summary>
		internal override void Draw(GcGraphics gr)
		{
			var ds = (SharedShape)SharedObject;

			var trans = gr.Transform;
			var t = ComputeEffectTransform(ds);
			// The effect transform is applied before the current one, following the row-vector
			// order of System.Numerics.
			var transOld = t * trans;

			var tNoFlip = InvertMatrix(trans);

			var effects = ((SharedObject)ds).Placement;
			if (effects == null)
			{
				DrawShape(gr, ds, transOld, null);
				DrawShapeSubShapes(gr, ds, transOld);

				gr.Transform = trans;
				return;
			}

			float dpr;
			var dpr2 = gr.SurfaceResolution;
			if (dpr2.HasValue)
			{
				dpr = dpr2.GetValueOrDefault();
			}
			else
			{
				// Resolution used when the surface reports none.
				dpr = 384;
			}

			// Scales effect sizes to bitmap pixels; for example, a unit transform at 192 dpi gives
			// sqrt(1*1)*192/96 = 2.
			var scale = (float)Math.Sqrt(tNoFlip.M11 * tNoFlip.M22) * dpr / 96;

			var ca = new GeometryRecorder(tNoFlip, dpr);

			DrawShape(ca, ds, transOld, null);

			ca.ComputeBounds(); // must do one pass before getting bounds.
			var cb = ca.GetPixelBounds();
			// Empty pixel bounds mean nothing is visible, so nothing is drawn.
			if (cb.Width == 0 || cb.Height == 0)
			{
				ca.Dispose(); 
				return;
			}

			var im = new GcBitmap(cb.Width, cb.Height, false, dpr, dpr, false);
			// Clear bitmap using transparent because it may contain alpha channel.
			im.Clear(0x00FFFFFFu);

			// Drawing is offset by the origin of the bounds, so their top-left lands at bitmap
			// pixel 0,0. The passes run fill, optional overlay, optional inner shadow, then the
			// outline last so it sits on top.
			using (var imgr = im.GetGraphics(-cb.X, -cb.Y))
			{
				DrawShape(imgr, ds, transOld, Color.Transparent);

				// The overlay swaps in its fill and blend mode for one pass, then restores both,
				// because the shape object is shared.
				var overlay = effects.FillOverlay;
				if (overlay != null)
				{
					var currentFill = ds.ShapeLeft;
					var currentBlendMode = imgr.BlendMode;

					ds.ShapeLeft = overlay.Fill;
					imgr.BlendMode = overlay.BlendMode;
					DrawShape(imgr, ds, transOld, Color.Transparent);
					ds.ShapeLeft = currentFill;
					imgr.BlendMode = currentBlendMode;
				}

				var innerShadow = effects.InnerShadow;
				if (innerShadow != null)
				{
					int ox, oy;
					// The shadow mask is built from a flat-color pass and blended back at the
					// offset it returns.
					using (var ia = ObjectFragment.CreateShadowBitmap(innerShadow, (sgr) => DrawShape(sgr, ds, transOld, Color.Green), cb, out ox, out oy, scale, dpr))
					{
						im.AlphaBlend(ia, ox, oy, null, 1f, int.MaxValue, int.MaxValue, 0, 0);
					}
				}

				DrawShape(imgr, ds, transOld, Color.Empty);
			}

			var softEdge = effects.SoftEdge;
			if (softEdge != null)
			{
				ObjectFragment.ApplyGlowEffect(im, softEdge, scale);
			}

			// effectRect starts as the shape's pixel bounds and may be moved or resized by each
			// effect that returns a new bitmap; those calls also replace im.
			var effectRect = cb;
			var blur = effects.Blur;
			if (blur != null)
			{
				im = ObjectFragment.ApplySoftEdge(im, blur, ref effectRect, scale, dpr);
			}

			var glow = effects.Glow;
			if (glow != null)
			{
				im = ObjectFragment.ApplyGlowShadow(im, glow, ref effectRect, scale, dpr);
			}

			// Text is drawn after blur and glow but before outer shadow and reflection, so those
			// last two include it.
			using (var inr = im.GetGraphics(-effectRect.X, -effectRect.Y))
			{
				DrawShapeSubShapes(inr, ds, transOld);
			}

			var shadow = effects.OuterShadow;
			if (shadow != null)
			{
				im = ObjectFragment.ApplyReflection(im, shadow, ca, ref effectRect, tNoFlip, scale, dpr);
			}

			var reflection = effects.Reflection;
			if (reflection != null)
			{
				// The fade gets the original shape bounds, not the adjusted effect rectangle.
				im = ObjectFragment.ApplyGradientFade(im, reflection, cb.Y, cb.Bottom, ref effectRect, scale, dpr);
			}

			ca.Dispose();
			ObjectFragment.DrawBitmapScaled(im, gr, effectRect.X, effectRect.Y, effectRect.Width, effectRect.Height, dpr);

			// When the target cannot release the image right after drawing, the image is handed to
			// the layout's disposables instead of being disposed here.
			if (!gr.ImageCanBeDisposedAfterDrawing)
			{
				// the following disposes it when it's time
				Page?.WordLayout.AddDisposable(im);
			}
			else
			{
				im.Dispose();
			}

			gr.Transform = trans;
		}
		

		/// <summary>
		/// Sets the transform first because the recorder and bitmap passes each need it. Shapes
		/// with a preset geometry use the drawer picked in the constructor; all others draw through
		/// their content.
		/// </summary>
		private void DrawShape(GcGraphics gr, SharedShape ds, Matrix3x2 t, Color? color)
		{
			gr.Transform = t;

			if (ds.GeometryType != default)
			{
				_drawShapeAction(gr, ds, this, color);
				return;
			}

			ds.Content.Draw(gr, ds, this, color);
		}

		private void DrawShapeSubShapes(GcGraphics gr, SharedShape ds, Matrix3x2 t)
		{
			var sgp = _rotatedPageColumn ?? ds.Column;
			if (sgp != null && sgp.IsVisible)
			{
				// Translating by the shape size and rotating by pi maps a point (px, py) to (width
				// - px, height - py), turning the text half a turn within the shape box.
				if (ds.VerticalFlip)
				{
					t = Matrix3x2.CreateTranslation(ds.Width, ds.Height) * t;
					t = Matrix3x2.CreateRotation((float)Math.PI) * t;
					gr.Transform = t;
				}
				else
				{
					gr.Transform = t;
				}

				var clipRect = sgp.Rect.ToRectangleF(null);

				// When only recording geometry, the column rectangle is filled instead of painting
				// its content. Otherwise the content is clipped to that rectangle, painted, then
				// drawn.
				if (gr is GeometryRecorder)
				{
					gr.FillRectangle(clipRect, Color.Blue);
				}
				else
				{
					using (gr.PushClip(clipRect))
					{
						sgp.Paint(gr);
						sgp.Draw(gr);
					}
				}
			}
		}

		/// <summary>
		/// Strokes the path with the shape's outline pen when one exists; nothing is filled.
		/// </summary>
		internal void DrawPath(GcGraphics gr, SharedShape ds, IPath path)
		{
			var geom = ds.Outline4;
			if (geom != null)
			{
				gr.DrawPath(path, geom.CreatePen());
			}
		}

		/// <summary>
		/// Same passes as PaintShape, except that the Republish tint skips the fill, the tint is
		/// passed on to the fill, and the outline is drawn only when line is true.
		/// </summary>
		internal void PaintPath(GcGraphics gr, SharedShape ds, IPath path, ColorTint tint, bool line, Color? color)
		{
			bool hasColor = color.HasValue;
			if (ds.HasLayout)
			{
				Effect?.Draw(gr, path, this);
			}
			else if (tint != ColorTint.Republish)
			{
				// A Color.Empty argument skips the fill; Color.Transparent is not empty, so it
				// paints the real fill.
				if (!hasColor || !color.Value.IsEmpty)
				{
					var fill = ds.ShapeLeft;
					if (fill != null)
					{
						if (gr is GeometryRecorder recorder)
						{
							recorder.RecordPath(fill, path);
						}
						else if (hasColor && color.Value != Color.Transparent)
						{
							// render effects, do not render fill image.
							if (fill.HasOpacity)
								gr.FillPath(path, color.Value);
						}
						else
						{
							// normal color or images
							var shapeRect = new RectangleF(0, 0, ds.Width, ds.Height);
							fill.Paint(gr, path, shapeRect, this, tint);
						}
					}
				}
			}

			if (line)
			{
				if (!hasColor || color.Value.IsEmpty)
				{
					var outline = ds.Outline4;
					if (outline != null)
					{
						gr.DrawPath(path, outline.CreatePen());
					}
				}
			}
		}

		/// <summary>
		/// Shapes with HasLayout draw through Effect instead of their fill. Otherwise a recorder
		/// only records the fill path, a non-transparent color fills flatly where the fill has
		/// opacity, and null or Color.Transparent paints the real fill.
		/// </summary>
		internal void PaintShape(GcGraphics gr, SharedShape ds, IPath path, Color? color)
		{
			bool hasColor = color.HasValue;
			if (ds.HasLayout)
			{
				Effect?.Draw(gr, path, this);
			}
			else
			{
				if (!hasColor || !color.Value.IsEmpty)
				{
					var fill = ds.ShapeLeft;
					if (fill != null)
					{
						if (gr is GeometryRecorder recorder)
						{
							recorder.RecordPath(fill, path);
						}
						else if (hasColor && color.Value != Color.Transparent)
						{
							// render effects, do not render fill image.
							if (fill.HasOpacity)
								gr.FillPath(path, color.Value);
						}
						else
						{
							// normal color or images
							var shapeRect = new RectangleF(0, 0, ds.Width, ds.Height);
							fill.Paint(gr, path, shapeRect, this, ColorTint.Normal);
						}
					}
				}
			}

			// The outline is drawn only on null or Color.Empty passes, so the effect and fill
			// passes leave it out.
			if (!hasColor || color.Value.IsEmpty)
			{
				var outline = ds.Outline4;
				if (outline != null)
				{
					gr.DrawPath(path, outline.CreatePen());
				}
			}
		}
	}
}
