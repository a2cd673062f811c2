/*
 * Renders a group of shapes by building child fragments from the shared group's members and
 * drawing them with the group's fill, outline and placement effects. PrepareRender has to run
 * before drawing: it creates the children, sizes and positions them, prepares them recursively and
 * sorts them by z-order; Release frees them later. Drawing saves the caller's transform and
 * applies the group's effect transform. It then either draws directly or, when the group has
 * placement effects, measures the content with a GeometryRecorder, renders it into a bitmap of the
 * measured pixel bounds, runs that bitmap through the effect steps and draws the result. The
 * caller's transform is restored at the end.
 */
namespace GrapeCity.Documents.Word.Layout
{
    using System;
    using System.Collections.Generic;
    using System.Numerics;
    using System.Drawing;
    using GrapeCity.Documents.Drawing;
    using GrapeCity.Documents.Imaging;
    using GrapeCity.Documents.Rendering;
    using GrapeCity.Documents.Word;
    using GrapeCity.Documents.Layout;

    /// <summary>
    /// Represents a fragment of a shape group.
    /// </summary>
    public class GroupShapeFragment : ObjectFragment
	{
		/// <summary>
		/// Null until PrepareRender finds members and again after Release; the draw loops treat
		/// null as no children.
		/// </summary>
		List<ObjectFragment> _children;

		internal GroupShapeFragment(SharedGroupShape shape)
			: base(shape)
		{
		}

		/// <summary>
		/// Children are released before the base detaches this fragment's own rect.
		/// </summary>
		internal override void Release()
		{
			if (this._children != null)
			{
				for (int i = 0, n = this._children.Count; i < n; i++)
				{
					_children[i].Release();
				}

				this._children.Clear();
				this._children = null;
			}

			base.Release();
		}

		internal override void PrepareRender(DocumentLayouter layouter)
		{
			var sgs = (SharedGroupShape)SharedObject;
			var page = Page;
			var members = sgs.Members;
			if (members != null)
			{
				int len = members.Count;
				this._children = new List<ObjectFragment>(len);
				for (int i = 0; i < len; i++)
				{
					ObjectFragment fragment = null;
					var mi = members[i].SharedObject;
					// Members whose kind is not Group, Picture2 or Shape2 produce no fragment and
					// are skipped.
					switch (mi.Kind)
					{
						case ShapeKind.Group:
							fragment = new GroupShapeFragment((SharedGroupShape)mi);
							break;
						case ShapeKind.Picture2:
							fragment = new PictureFragment((SharedPicture)mi);
							break;
						case ShapeKind.Shape2:
							fragment = new ShapeFragment((SharedShape)mi);
							break;
					}

					if (fragment != null)
					{
						// Each child gets its own rect on the same page, sized to the member and
						// placed at its offsets with no anchor rect.
						var r = fragment.AttachToPage(page);
						r.SetWidth(mi.Width);
						r.SetHeight(mi.Height);
						r.SetLeft(null, AnchorParam.Left, mi.OffsetX);
						r.SetTop(null, AnchorParam.Top, mi.OffsetY);

						_children.Add(fragment);
						// Because each child is prepared as it is added, a nested group builds its
						// own children recursively.
						fragment.PrepareRender(layouter);
					}
				}
				// Sorting is skipped for fewer than two children, where there is nothing to order.
				if (_children.Count >= 2)
					Page.SortByZOrder(_children, _children.Count);
			}
		}

		internal override void Draw(GcGraphics g)
		{
			SharedGroupShape sgs = (SharedGroupShape)SharedObject;
			// The clipping rect is in the group's local space: at the origin, with the group's
			// size.
			var clippingRect = new RectangleF(0, 0, sgs.Width, sgs.Height);
			if (sgs.IsExpanded)
				DrawContentExpanded(g, sgs, clippingRect);
			else
				DrawContent(g, sgs, clippingRect);
		}
		void DrawContent(GcGraphics g, SharedGroupShape sgs, RectangleF clippingRect)
		{
			var st = g.Transform;
			var mtx = ComputeEffectTransform(sgs) * st;
			if (sgs.Placement == null)
			{
				g.Transform = mtx;
				DrawShapeContent(g, sgs, clippingRect, mtx);
			}
			else
			{
				// The inverse of the caller's transform is given to the recorder and to the effect
				// steps.
				var mmMtx = InvertMatrix(st);

				float res, fa;
				var sr = g.SurfaceResolution;
				// When the surface reports no resolution, 384 dpi is used.
				res = (sr != null) ? sr.Value : 384f;

				// fa combines the inverse transform's mean scale with the ratio of the resolution
				// to 96 dpi; an identity inverse at 384 dpi gives fa = 4.
				fa = (float)Math.Sqrt(mmMtx.M11 * mmMtx.M22) * res / 96f;

				// This first pass draws into the recorder only to measure the pixel bounds of the
				// content.
				var gt = new GeometryRecorder(mmMtx, res) { Transform = mtx };
				DrawShapeContent(gt, sgs, clippingRect, mtx);
				gt.ComputeBounds();
				var r = gt.GetPixelBounds();
				// Empty bounds mean nothing is drawn at all.
				if (r.Width > 0 && r.Height > 0)
				{
					GcBitmap bmp = new GcBitmap(r.Width, r.Height, false, res, res);
					bmp.Clear(0xffffff);

                    // Offsetting by the negated bounds origin maps the top-left of the bounds to
                    // the bitmap's origin.
                    using (var bmg = bmp.GetGraphics(-r.X, -r.Y))
					{
						bmg.Transform = mtx;
						DrawShapeContent(bmg, sgs, clippingRect, mtx);
					}

					// en starts as the measured bounds; each effect step may replace the bitmap
					// and grow en through ref.
					var en = r;
					var glow = sgs.Placement.Glow;
					if (glow != null)
					{
						bmp = ApplyGlowShadow(bmp, glow, ref en, fa, res);
					}

					var shadowOut = sgs.Placement.OuterShadow;
					if (shadowOut != null)
					{
						bmp = ApplyReflection(bmp, shadowOut, gt, ref en, mmMtx, fa, res);
					}

					var reflection = sgs.Placement.Reflection;
					if (reflection != null)
					{
						bmp = ApplyGradientFade(bmp, reflection, r.Y, r.Bottom, ref en, fa, res);
					}

					DrawBitmapScaled(bmp, g,
						en.X, en.Y, en.Width, en.Height, res);

                    // When the target cannot dispose images after drawing, the page's layout keeps
                    // the bitmap alive; otherwise it is freed at once.
                    if (!g.ImageCanBeDisposedAfterDrawing)
                        Page?.WordLayout.AddDisposable(bmp);
                    else
    					bmp.Dispose();
				}
				gt.Dispose();
			}

			// Restores the caller's transform, which the no-placement branch replaced.
			g.Transform = st;
		}

		void DrawShapeContent(GcGraphics g, SharedGroupShape sgs, RectangleF clippingRect, Matrix3x2 m)
		{
			var fi = sgs.Appearance;
			ClippedFill f = null;
			// With HasLayout the children inherit this fragment's Effect; otherwise a clipped fill
			// is built from the group's appearance, or no fill is used.
			if (sgs.HasLayout)
				f = Effect;
			else if (fi != null)
				f = new ClippedFill(fi, m, clippingRect, null);

			var ch = _children;
			int len = (ch == null) ? 0 : ch.Count;
			for (int i = 0; i < len; i++)
			{
				var c = ch[i];
				if (c.Rect.HasDimension)
				{
					// Each child's Effect is overwritten on every draw, just before the child
					// paints.
					c.Effect = f;
					c.Draw(g);
				}
			}
		}

		void DrawContentExpanded(GcGraphics g, SharedGroupShape sgs, RectangleF clippingRect)
		{
			var st = g.Transform;
			var mtx = ComputeEffectTransform(sgs) * st;
			if (sgs.Placement == null)
			{
				g.Transform = mtx;
				// When measuring, the group's area is recorded as a solid rect plus the outline,
				// and the children are not drawn.
				if (g is GeometryRecorder rec)
				{
					rec.FillRectangle(clippingRect, Color.Red);
					DrawShapeOutlineAndText(rec, sgs, clippingRect);
				}
				else
				{
					FillShape(g, sgs, clippingRect, null);
					DrawShapeOutlineAndText(g, sgs, clippingRect);
					DrawChildren(g);
				}
			}
			else
			{
				var mmMtx = InvertMatrix(st);

				float res, fa;
				var sr = g.SurfaceResolution;
				res = (sr != null) ? sr.Value : 384f;

				fa = (float)Math.Sqrt(mmMtx.M11 * mmMtx.M22) * res / 96f;

				var gt = new GeometryRecorder(mmMtx, res) { Transform = mtx };
				// The red fill only marks the whole group area in the recorder so it is measured.
				gt.FillRectangle(clippingRect, Color.Red);

				DrawShapeOutlineAndText(gt, sgs, clippingRect);

				gt.ComputeBounds();
				var r = gt.GetPixelBounds();
				if (r.Width > 0 && r.Height > 0)
				{
					GcBitmap bmp = new GcBitmap(r.Width, r.Height, false, res, res);
					bmp.Clear(0xffffff);

                    using (var bmg = bmp.GetGraphics(-r.X, -r.Y))
					{
						bmg.Transform = mtx;
						FillShape(bmg, sgs, clippingRect, null);

						var overlay = sgs.Placement.FillOverlay;
						if (overlay != null)
						{
							// The overlay swaps the shared group's Appearance and the blend mode
							// for one extra fill, then restores both so later fills see the
							// original values.
							var oldFill = sgs.Appearance;
							var oldBlendMode = bmg.BlendMode;
							sgs.Appearance = overlay.Fill;
							bmg.BlendMode = overlay.BlendMode;
							FillShape(bmg, sgs, clippingRect, null);
							sgs.Appearance = oldFill;
							bmg.BlendMode = oldBlendMode;
						}

						var innerShadow = sgs.Placement.InnerShadow;
						if (innerShadow != null)
						{
							// Passing Color.Green makes FillShape use its solid-color branch
							// instead of painting the appearance.
							Action<GcGraphics> drawBackground = g2 =>
							{
								g2.Transform = mtx;
								FillShape(g2, sgs, clippingRect, Color.Green);
							};
							using (var shadowBmp = CreateShadowBitmap(innerShadow, drawBackground, r, out int sx, out int sy, fa, res))
							{
								// The shadow bitmap is blended at the offsets returned by
								// CreateShadowBitmap.
								bmp.AlphaBlend(shadowBmp, sx, sy, null, 1f, int.MaxValue, int.MaxValue, 0, 0);
							}
						}
					}

					var softEdge = sgs.Placement.SoftEdge;
					if (softEdge != null)
					{
						// Soft edge goes through ApplyGlowEffect, which works on bmp in place; the
						// steps after it may replace the bitmap.
						ApplyGlowEffect(bmp, softEdge, fa);
					}

					var en = r;
					var blur = sgs.Placement.Blur;
					if (blur != null)
					{
						bmp = ApplySoftEdge(bmp, blur, ref en, fa, res);
					}

					var glow = sgs.Placement.Glow;
					if (glow != null)
					{
						bmp = ApplyGlowShadow(bmp, glow, ref en, fa, res);
					}

					var shadowOut = sgs.Placement.OuterShadow;
					if (shadowOut != null)
					{
						bmp = ApplyReflection(bmp, shadowOut, gt, ref en, mmMtx, fa, res);
					}

                    // The outline and children are drawn after the effects, offset by en so they
                    // line up with a bitmap that may have grown.
                    using (var bmg2 = bmp.GetGraphics(-en.X, -en.Y))
					{
						bmg2.Transform = mtx;
						DrawShapeOutlineAndText(bmg2, sgs, clippingRect);
						DrawChildren(bmg2);
					}

					var reflection = sgs.Placement.Reflection;
					if (reflection != null)
					{
						// Reflection runs last, so it includes the outline and children; it is
						// given the original bounds r, not en.
						bmp = ApplyGradientFade(bmp, reflection, r.Y, r.Bottom, ref en, fa, res);
					}

					DrawBitmapScaled(bmp, g,
						en.X, en.Y, en.Width, en.Height, res);

                    if (!g.ImageCanBeDisposedAfterDrawing)
                        Page?.WordLayout.AddDisposable(bmp);
                    else
    					bmp.Dispose();
				}
				gt.Dispose();
			}

			g.Transform = st;
		}

		void FillShape(GcGraphics g, SharedGroupShape sgs, RectangleF clippingRect, Color? color)
		{
			var fill = sgs.Appearance;
			// Nothing is filled unless there is an appearance that HasOpacity.
			if (fill != null && fill.HasOpacity)
			{
				if (g is GeometryRecorder rec)
				{
					// A recorder only needs the covered area, so it gets a plain rect.
					rec.FillRectangle(clippingRect, Color.Yellow);
					return;
				}
				if (color.HasValue)
				{
					g.FillRectangle(clippingRect, color.Value);
					return;
				}
				var p = g.CreatePath();
				p.AddRect(clippingRect, FigureEnd.Closed);
				p.Close();
				fill.Paint(g, p, clippingRect, this, ColorTint.None);
				p.Dispose();
			}
		}

		void DrawShapeOutlineAndText(GcGraphics g, SharedGroupShape sgs, RectangleF clippingRect)
		{
			var ln = sgs.Outline2;
			if (ln != null)
			{
				var p = g.CreatePath();
				p.AddRect(clippingRect, FigureEnd.Closed);
				p.Close();   // group shapes should have closed path
				var pen = ln.CreatePen();
				// Round joins are set on the pen before the closed rect path is stroked.
				pen.LineJoin = PenLineJoin.Round;

				g.DrawPath(p, pen);
				p.Dispose();
			}
		}

		/// <summary>
		/// Unlike DrawShapeContent, this leaves each child's Effect unchanged.
		/// </summary>
		void DrawChildren(GcGraphics g)
		{
			var ch = _children;
			int len = (ch == null) ? 0 : ch.Count;
			for (int i = 0; i < len; i++)
			{
				var c = ch[i];
				if (c.Rect.HasDimension)
				{
					c.Draw(g);
				}
			}
		}
	}
}
