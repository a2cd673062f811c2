/*
 * Paints images and glyph coverage into the renderer's target bitmap. DrawBitmap wraps a source
 * bitmap in a sampling fill source picked by interpolation mode and opacity, then fills the
 * destination rectangle, clipped when a clip region is set, through DrawBrushRegion. The glyph-run
 * methods walk a run, advance the pen with each glyph's metrics, and pass every glyph that has an
 * image to DrawGlyphEntry. DrawGlyphEntry folds a supersampled glyph mask into per-pixel coverage
 * counts. It then either sends them through DrawBrushRegion or blends them straight into the
 * target pixels, optionally reading the background from a separate bitmap and marking touched
 * pixels in bilevelBitmap.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Numerics;
using GrapeCity.Documents.Buffers;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Imaging.Localization;

namespace GrapeCity.Documents.Imaging
{
	/// <summary>
	/// Implements drawing on a bitmap.
	/// </summary>
	public partial class BitmapRenderer
	{
		/// <summary>
		/// Draws the bitmap into the target.
		/// </summary>
		/// <param name="bitmap">The bitmap to draw.</param>
		/// <param name="rect">The destination rectangle</param>
		/// <param name="opacity">The image opacity.</param>
		/// <remarks>This method does not consider blend mode.</remarks>
		public void DrawBitmap(GcBitmap bitmap, RectangleF rect, float opacity = 1)
		{
			if (bitmap == null)
				throw new ArgumentNullException(nameof(bitmap));
			if (!bitmap.HasImage)
				throw new Exception(Strings.BitmapHasNoImage);
			if (bitmap.Premultiplied && !bitmap.Opaque)
				throw new Exception(Strings.TranslucentBitmapsMustNotBePremultiplied);
			// Near-zero or NaN opacity and degenerate rectangles leave nothing visible, so the
			// call returns before any allocation; opacity is only checked from below here and
			// clamped from above next.
			if (opacity < 0.00192f || float.IsNaN(opacity) ||
				rect.Width < 0.0001f ||
				rect.Height < 0.0001f)
				return;
			if (opacity > 1) opacity = 1;
			bool isOwnedBitmap = false;
			// Drawing the target into itself would read pixels that the same fill is overwriting,
			// so a clone is sampled instead and disposed at the end.
			if (bitmap == this.bitmap)
			{
				bitmap = bitmap.Clone(false, false);
				isOwnedBitmap = true;
			}

			// Each mode picks an alpha-aware sampler only when the source is not opaque; opaque
			// sources use the cheaper variant.
			FillSource s = null;
			switch (interpolationMode)
			{
				case InterpolationMode.NearestNeighbor:
					if (!bitmap.Opaque)
						s = new NearestNeighborAlphaDraw(bitmap, rect, opacity);
					else
						s = new NearestNeighborOpaqueDraw(bitmap, rect, opacity);
					break;
				case InterpolationMode.Linear:
					if (!bitmap.Opaque)
						s = new LinearAlphaDraw(bitmap, rect, opacity);
					else
						s = new LinearOpaqueDraw(bitmap, rect, opacity);
					break;
				case InterpolationMode.Cubic:
					if (!bitmap.Opaque)
						s = new CubicAlphaDraw(bitmap, rect, opacity);
					else
						s = new CubicOpaqueDraw(bitmap, rect, opacity);
					break;
				case InterpolationMode.Downscale:
					if (!bitmap.Opaque)
					{
						var tmp = new DownscaleAlphaDraw(bitmap, rect, opacity, baseTransform);
						// The downscale sampler is kept only when it reports ownMapper; otherwise
						// drawing falls back to nearest-neighbor sampling of the same bitmap.
						s = tmp.ownMapper ? (FillSource)tmp : new NearestNeighborAlphaDraw(bitmap, rect, opacity);
					}
					else
					{
						var tmp = new DownscaleOpaqueDraw(bitmap, rect, opacity, baseTransform);
						s = tmp.ownMapper ? (FillSource)tmp : new NearestNeighborOpaqueDraw(bitmap, rect, opacity);
					}
					break;
			}

			// The destination rectangle is in user space; without a clip it is mapped by
			// baseTransform inside DrawBrushRegion.
			Region region = new Region(new IFigure[] { new RectangularFigure(rect) });
			if (clipRegion == null)
				DrawBrushRegion(region, s, null, null, baseTransform, transformInverse);
			else
			{
				// The clip is cloned so the shared clipRegion is not altered; the rectangle is
				// transformed while being intersected, so the combined region is already in device
				// space and is drawn with the identity transform.
				var srRegion = clipRegion.Clone();
				srRegion.CombineWithRegion(region, RegionCombineMode.Intersect, baseTransform);
				DrawBrushRegion(srRegion, s, null, null, Matrix3x2.Identity, transformInverse);
			}
			if (isOwnedBitmap)
				bitmap.Dispose();
		}

		/// <summary>
		/// Coordinates are in destination pixels; the glyph bitmap is supersampled by
		/// glyphBitmap.scale in each axis, and matrixX/matrixY give its origin in sub-pixel units.
		/// </summary>
		internal unsafe void DrawGlyphEntry(GlyphBitmap glyphBitmap, uint color, float x, float y)
		{
			int srcScale = glyphBitmap.scale;
			x = x * srcScale + glyphBitmap.matrixX;
			// Rounds half away from zero to the nearest sub-pixel column.
			int ex = x >= 0 ? (int)(x + 0.5f) : (int)(x - 0.5f);
			// px becomes the number of glyph sub-columns in the first destination pixel. Example
			// with scale 4: ex 5 gives 5 % 4 = 1, so px = 3 (columns 5..7); ex -1 gives px = 1; ex
			// 8 gives a full px of 4.
			int px = ex % srcScale;
			if (px != 0) { px = px < 0 ? -px : srcScale - px; }
			else { px = srcScale; }
			int width = glyphBitmap.width;
			// wpx is the number of sub-columns in the last destination pixel; a negative value
			// means the glyph ends left of the origin, so nothing is drawn.
			int wpx = (ex + width) % srcScale;
			if (wpx < 0)
				return;
			if (wpx == 0) wpx = srcScale;
			// Counts destination pixels: the first and last partial ones plus full ones in
			// between. Example: ex 5, width 10, scale 4 gives px 3 and wpx 3, so (10 - 3 - 3) / 4
			// + 2 = 3 pixels.
			int pointsX = (width - px - wpx) / srcScale + 2;

			// Biasing negative values by scale - 1 turns truncating division into floor division,
			// so ex becomes the destination pixel column that holds the first sub-column.
			if (ex < 0) ex -= srcScale - 1;
			ex /= srcScale;
			// The vertical origin is subtracted rather than added, unlike the horizontal one; the
			// rest mirrors the column calculation.
			y = y * srcScale - glyphBitmap.matrixY;
			int ey = y >= 0 ? (int)(y + 0.5f) : (int)(y - 0.5f);
			int py = ey % srcScale;
			if (py != 0) { py = py < 0 ? -py : srcScale - py; }
			else { py = srcScale; }
			int height = glyphBitmap.height;
			int hpy = (ey + height) % srcScale;
			if (hpy < 0)
				return;
			if (hpy == 0) hpy = srcScale;
			int pointsY = (height - py - hpy) / srcScale + 2;
			if (ey < 0)
				ey -= srcScale - 1;
			ey /= srcScale;

			// left and top are how many leading coverage columns and rows are cut off by clipping;
			// wdt and hgt are the counts that remain visible.
			int left = 0;
			int top = 0;
			int wdt = pointsX;
			int hgt = pointsY;
			if (!hasClipBounds)//не используется область рисования
			{
				if (ex < 0)
				{
					wdt += ex;
					left = -ex;
					ex = 0;
				}
				if (ex + wdt > bitmap.PixelWidth)
					wdt = bitmap.PixelWidth - ex;

				if (ey < 0)
				{
					hgt += ey;
					top = -ey;
					ey = 0;
				}
				if (ey + hgt > bitmap.PixelHeight)
					hgt = bitmap.PixelHeight - ey;
			}
			else //используется область рисования
			{
				if (ex < clipBounds.X)
				{
					// ex is briefly reused to hold the clipped-off amount before being reset to
					// the clip edge.
					ex = clipBounds.X - ex;
					wdt -= ex;
					left = ex;
					ex = clipBounds.X;
				}
				if (ex + wdt > clipBounds.Right)
					wdt = clipBounds.Right - ex;

				if (ey < clipBounds.Y)
				{
					ey = clipBounds.Y - ey;
					hgt -= ey;
					top = ey;
					ey = clipBounds.Y;
				}
				if (ey + hgt > clipBounds.Bottom)
					hgt = clipBounds.Bottom - ey;
			}

			// A glyph wholly outside the target or clip bounds leaves a zero or negative size.
			if (wdt <= 0 || hgt <= 0)
				return;


			// One coverage byte per destination pixel, stack allocated, so pointsX * pointsY must
			// stay small.
			byte* buf = stackalloc byte[pointsX * pointsY];

			if (srcScale == 1)
				UnpackBilevelRow(glyphBitmap, buf);
			else
				PackBilevelRow(glyphBitmap, buf, px, py, pointsX);


			// From here srcScale is the sub-sample count per pixel; a count k below it is partial
			// coverage weighted by k * pscale. Example: scale 4 gives 16, so k = 8 blends at 0.5.
			srcScale = srcScale * srcScale;
			// With a clip region the coverage goes through the region filler and the direct pixel
			// loops below are skipped.
			if (clipRegion != null)
			{
				Region glyphRegion = new Region(new IFigure[] { new RectangularFigure(ex, ey, wdt, hgt) });
				Region clipped = clipRegion.Clone();
				clipped.CombineWithRegion(glyphRegion, RegionCombineMode.Intersect, Matrix3x2.Identity);
				var coverage = new CoverageBuffer(buf, pointsX, left, top, ex, ey, wdt, hgt, color, srcScale);
				DrawBrushRegion(clipped, coverage, null, null, Matrix3x2.Identity, Matrix3x2.Identity);
				return;
			}
			// Pixels are read from tmask through ptc and written to the target through ptm, at the
			// same offset in both.
			GcBitmap bm = bitmap;
			var bx = bilevelBitmap;
			// noBmp is passed to every SetConditional call when a background pixel is copied in.
			bool noBmp = !backgroundUnmodified;
			bool useTransparency = true;
			GcBitmap tmask = backgroundBitmap;
			// Without a background bitmap a translucent color draws nothing, and the target serves
			// as its own background.
			if (tmask == null)
			{
				if (!ContourFlags.IsOpaque(color))
					return;
				tmask = bm;
				useTransparency = false;
			}
			// viewOffset keeps the pixel column for bilevelBitmap indexing, because ex becomes a
			// linear offset next.
			int viewOffset = ex;
			int rw = bm.PixelWidth;
			// Turns (ex, ey) into an offset into rows of rw pixels.
			ex += ey * rw;
			uint* dpt = tmask.Pixels + ex;
			uint* bmpt = bm.Pixels + ex;
			float pscale = 1f / srcScale;
			// The loops index buf from top and left, so the end bounds are shifted by the same
			// amounts.
			hgt += top;
			wdt += left;
			// With no grayscale mask the glyph color is used unchanged; the branches below differ
			// only in the blend used and whether bilevelBitmap is updated.
			if (grayscaleBitmap == null)
			{
				if (blendMode != BlendMode.Normal)
				{
					var blend = ContourFlags.GetBlendFunction(blendMode);

					// Whether the background is opaque is read once because it is fixed for all
					// pixels.
					bool isTmaskOpaque = tmask.Opaque;
					for (int i = top; i < hgt; i++)
					{
						uint* ptc = dpt;
						uint* ptm = bmpt;
						// Without a bilevel bitmap only the color is blended; with one, each
						// changed pixel is also marked.
						if (bx == null)
						{
							for (int j = left; j < wdt; j++)
							{
								var k = buf[i * pointsX + j];
								if (k != 0)
								{
									if (k < srcScale)
										*ptm = BlendPixelWithAlpha(*ptc, color, isTmaskOpaque, blend, pscale * k);
									else
										*ptm = BlendPixel(*ptc, color, isTmaskOpaque, blend);
								}
								ptc++;
								ptm++;
							}
						}
						else
						{
							// ey is used only to get the bilevelBitmap row and is advanced once
							// per row at the end of this branch.
							byte* bpos = bx.GetPointer(ey);
							int posInRow = viewOffset;
							if (ContourFlags.IsOpaque(color))
							{
								for (int j = left; j < wdt; j++)
								{
									var val = buf[i * pointsX + j];
									if (val != 0)
									{
										if (val < srcScale)
											*ptm = BlendPixelWithAlpha(*ptc, color, isTmaskOpaque, blend, pscale * val);
										else
											*ptm = BlendPixel(*ptc, color, isTmaskOpaque, blend);
										bx.Set(bpos, posInRow);
									}
									ptc++;
									ptm++;
									posInRow++;
								}
							}
							else
							{
								// A translucent color copies the background into covered pixels
								// instead of blending; tmask is a separate background bitmap here,
								// since translucent colors returned earlier otherwise.
								for (int j = left; j < wdt; j++)
								{
									if (buf[i * pointsX + j] != 0)
									{
										*ptm = ContourFlags.GetBackgroundColor(*ptc, isTmaskOpaque);
										bx.SetConditional(bpos, posInRow, noBmp);
									}
									ptc++;
									ptm++;
									posInRow++;
								}
							}
							ey++;
						}
						bmpt += rw;
						dpt += rw;
					}
				}
				else
				{
					// Normal blending uses the out1 helpers for an opaque background and the t1
					// helpers otherwise.
					if (tmask.Opaque)
					{
						for (int i = top; i < hgt; i++)
						{
							uint* ptc = dpt;
							uint* ptm = bmpt;
							if (bx == null)
							{
								for (int j = left; j < wdt; j++)
								{
									var k = buf[i * pointsX + j];
									if (k != 0)
									{
										if (k < srcScale)
											*ptm = ContourFlags.blend10out1(*ptc, color, pscale * k);
										else
											*ptm = ContourFlags.blend100out1(*ptc, color);
									}
									ptc++;
									ptm++;
								}
							}
							else
							{
								byte* bpos = bx.GetPointer(ey);
								int posInRow = viewOffset;
								if (ContourFlags.IsOpaque(color))
								{
									for (int j = left; j < wdt; j++)
									{
										var k = buf[i * pointsX + j];
										if (k != 0)
										{
											if (k < srcScale)
												*ptm = ContourFlags.blend10out1(*ptc, color, pscale * k);
											else
												*ptm = ContourFlags.blend100out1(*ptc, color);
											bx.Set(bpos, posInRow);
										}
										ptc++;
										ptm++;
										posInRow++;
									}
								}
								else
								{
									// For an opaque background the copied pixel is forced to full
									// alpha.
									for (int j = left; j < wdt; j++)
									{
										if (buf[i * pointsX + j] != 0)
										{
											*ptm = (*ptc | 0xff000000);
											bx.SetConditional(bpos, posInRow, noBmp);
										}
										ptc++;
										ptm++;
										posInRow++;
									}
								}
								ey++;
							}
							bmpt += rw;
							dpt += rw;
						}
					}
					else
					{
						for (int i = top; i < hgt; i++)
						{
							uint* ptc = dpt;
							uint* ptm = bmpt;
							if (bx == null)
							{
								for (int j = left; j < wdt; j++)
								{
									var k = buf[i * pointsX + j];
									if (k != 0)
									{
										if (k < srcScale)
											*ptm = ContourFlags.blend10t1(*ptc, color, pscale * k);
										else
											*ptm = ContourFlags.blend100t1(*ptc, color);
									}
									ptc++;
									ptm++;
								}
							}
							else
							{
								byte* bpos = bx.GetPointer(ey);
								int posInRow = viewOffset;
								if (ContourFlags.IsOpaque(color))
								{
									for (int j = left; j < wdt; j++)
									{
										var k = buf[i * pointsX + j];
										if (k != 0)
										{
											if (k < srcScale)
												*ptm = ContourFlags.blend10t1(*ptc, color, pscale * k);
											else
												*ptm = ContourFlags.blend100t1(*ptc, color);
											bx.Set(bpos, posInRow);
										}
										ptc++;
										ptm++;
										posInRow++;
									}
								}
								else
								{
									for (int j = left; j < wdt; j++)
									{
										if (buf[i * pointsX + j] != 0)
										{
											*ptm = *ptc;
											bx.SetConditional(bpos, posInRow, noBmp);
										}
										ptc++;
										ptm++;
										posInRow++;
									}
								}
								ey++;
							}
							bmpt += rw;
							dpt += rw;
						}
					}
				}
				return;

			}

			// The grayscale mask is indexed with the same offset and row stride as the target,
			// giving one alpha byte per target pixel.
			byte* alphaRow = grayscaleBitmap.Pixels + ex;

			if (blendMode != BlendMode.Normal)
			{
				var blend = ContourFlags.GetBlendFunction(blendMode);

				bool isTmaskOpaque = tmask.Opaque;
				for (int i = top; i < hgt; i++)
				{
					byte* pa = alphaRow;
					uint* ptc = dpt;
					uint* ptm = bmpt;
					if (bx == null)
					{
						for (int j = left; j < wdt; j++)
						{
							var k = buf[i * pointsX + j];
							if (k != 0)
							{
								// The mask byte modulates the glyph color per pixel before the
								// coverage blend.
								var maskedColor = ContourFlags.Validate(color, *pa);
								if (k < srcScale)
									*ptm = BlendPixelWithAlpha(*ptc, maskedColor, isTmaskOpaque, blend, pscale * k);
								else
									*ptm = BlendPixel(*ptc, maskedColor, isTmaskOpaque, blend);
							}
							pa++;
							ptc++;
							ptm++;
						}
					}
					else
					{
						byte* bpos = bx.GetPointer(ey);
						int posInRow = viewOffset;
						for (int j = left; j < wdt; j++)
						{
							var k = buf[i * pointsX + j];
							if (k != 0)
							{
								var maskedColor = ContourFlags.Validate(color, *pa);
								// The masked color can be translucent even when the glyph color is
								// opaque, so opacity is tested per pixel; translucent pixels copy
								// the background only when a separate background bitmap exists.
								if (ContourFlags.IsOpaque(maskedColor))
								{
									if (k < srcScale)
										*ptm = BlendPixelWithAlpha(*ptc, maskedColor, isTmaskOpaque, blend, pscale * k);
									else
										*ptm = BlendPixel(*ptc, maskedColor, isTmaskOpaque, blend);
									bx.Set(bpos, posInRow);
								}
								else if (useTransparency)
								{
									*ptm = ContourFlags.GetBackgroundColor(*ptc, isTmaskOpaque);
									bx.SetConditional(bpos, posInRow, noBmp);
								}
							}
							pa++;
							ptc++;
							ptm++;
							posInRow++;
						}
						ey++;
					}
					alphaRow += rw;
					bmpt += rw;
					dpt += rw;
				}
			}
			else
			{
				// Same split on background opacity as the unmasked branch, with the per-pixel
				// masked color.
				if (tmask.Opaque)
				{
					for (int i = top; i < hgt; i++)
					{
						byte* pa = alphaRow;
						uint* ptc = dpt;
						uint* ptm = bmpt;
						if (bx == null)
						{
							for (int j = left; j < wdt; j++)
							{
								var k = buf[i * pointsX + j];
								if (k != 0)
								{
									var maskedColor = ContourFlags.Validate(color, *pa);
									if (k < srcScale)
										*ptm = ContourFlags.blend10out1(*ptc, maskedColor, pscale * k);
									else
										*ptm = ContourFlags.blend100out1(*ptc, maskedColor);
								}
								pa++;
								ptc++;
								ptm++;
							}
						}
						else
						{
							byte* bpos = bx.GetPointer(ey);
							int posInRow = viewOffset;
							for (int j = left; j < wdt; j++)
							{
								var k = buf[i * pointsX + j];
								if (k != 0)
								{
									var maskedColor = ContourFlags.Validate(color, *pa);
									if (ContourFlags.IsOpaque(maskedColor))
									{
										if (k < srcScale)
											*ptm = ContourFlags.blend10out1(*ptc, maskedColor, pscale * k);
										else
											*ptm = ContourFlags.blend100out1(*ptc, maskedColor);
										bx.Set(bpos, posInRow);
									}
									else if (useTransparency)
									{
										*ptm = (*ptc | 0xff000000);
										bx.SetConditional(bpos, posInRow, noBmp);
									}
								}
								pa++;
								ptc++;
								ptm++;
								posInRow++;
							}
							ey++;
						}
						alphaRow += rw;
						bmpt += rw;
						dpt += rw;
					}
				}
				else
				{
					for (int i = top; i < hgt; i++)
					{
						byte* pa = alphaRow;
						uint* ptc = dpt;
						uint* ptm = bmpt;
						if (bx == null)
						{
							for (int j = left; j < wdt; j++)
							{
								var k = buf[i * pointsX + j];
								if (k != 0)
								{
									var maskedColor = ContourFlags.Validate(color, *pa);
									if (k < srcScale)
										*ptm = ContourFlags.blend10t1(*ptc, maskedColor, pscale * k);
									else
										*ptm = ContourFlags.blend100t1(*ptc, maskedColor);
								}
								pa++;
								ptc++;
								ptm++;
							}
						}
						else
						{
							byte* bpos = bx.GetPointer(ey);
							int posInRow = viewOffset;
							for (int j = left; j < wdt; j++)
							{
								var k = buf[i * pointsX + j];
								if (k != 0)
								{
									var maskedColor = ContourFlags.Validate(color, *pa);
									if (ContourFlags.IsOpaque(maskedColor))
									{
										if (k < srcScale)
											*ptm = ContourFlags.blend10t1(*ptc, maskedColor, pscale * k);
										else
											*ptm = ContourFlags.blend100t1(*ptc, maskedColor);
										bx.Set(bpos, posInRow);
									}
									else if (useTransparency)
									{
										*ptm = *ptc;
										bx.SetConditional(bpos, posInRow, noBmp);
									}
								}
								pa++;
								ptc++;
								ptm++;
								posInRow++;
							}
							ey++;
						}
						alphaRow += rw;
						bmpt += rw;
						dpt += rw;
					}
				}
			}

		}

		/// <summary>
		/// samplers is indexed in step with the glyphs of the run; the pen advances for every
		/// glyph, drawn or not.
		/// </summary>
		void DrawGlyphRunHorizontal(GlyphBitmap[] samplers, GlyphRun glyphRun, uint argbColor, float startX, float startY, float fontSize)
		{
			var glyph = glyphRun.FirstGlyph;
			bool rtl = glyphRun.RightToLeft;

			for (int i = 0; i < glyphRun.GlyphCount; i++)
			{
				// prevX keeps the pen position for this glyph before the advance is applied.
				float prevX = startX;
				float dFx = fontSize * glyph.XPlacement;
				if (!rtl)
				{
					startX += fontSize * glyph.GlyphAdvance;
				}
				else
				{
					// Right-to-left runs move the pen leftward, shift the origin by RtlOffset and
					// mirror the horizontal placement.
					startX -= fontSize * glyph.GlyphAdvance;
					prevX -= fontSize * glyph.RtlOffset;
					dFx = -dFx;
				}

				var sampler = samplers[i];
				if (sampler.hasImage)
				{
					// Mono glyphs are shifted by half a pixel before DrawGlyphEntry rounds the
					// position.
					if (sampler.mono)
					{
						dFx += 0.5f;
					}
					DrawGlyphEntry(sampler, argbColor, prevX + dFx,
						startY - fontSize * glyph.YPlacement);
				}

				glyph = glyph.NextGlyph;
			}
		}

		/// <summary>
		/// Glyphs are stacked downward: startY advances by each glyph's advance, and each glyph is
		/// offset by its vertical metrics or the font's default.
		/// </summary>
		void DrawGlyphRunVertical(GlyphBitmap[] samplers, GlyphRun glyphRun, FontTables fontTables, uint argbColor, float startX, float startY, float fontSize)
		{
			var vmtx = fontTables.VerticalMetrics;
			if (vmtx == null && fontTables.Font.fixMetrics)
			{
				fontTables.LoadTables(new[] { TableTag.vmtx });
				vmtx = fontTables.VerticalMetrics;
			}

			var glyph = glyphRun.FirstGlyph;
			float defAdvY = fontSize * fontTables.Font.DefaultVerticalAdvance;

			for (int i = 0; i < glyphRun.GlyphCount; i++)
			{
				var sampler = samplers[i];
				if (sampler.hasImage)
				{
					float dWidthX = 0;
					// Upright-emulated glyphs are shifted left by half their horizontal advance to
					// center them on the vertical line.
					if ((glyph.Flags & GlyphFlags.EmulatedUpright) != 0)
						dWidthX = -fontSize * glyph.HorizontalAdvance / 2;

					float dFy = defAdvY;
					if (vmtx != null)
					{
						dFy = fontSize * vmtx.GetVerticalOffset(glyph.GlyphIndex);
						// Adding matrixY / scale cancels the subtraction of matrixY in
						// DrawGlyphEntry, since (y + m / s) * s - m = y * s, so the metrics offset
						// alone places the glyph.
						dFy += (float)sampler.matrixY / (float)sampler.scale;
					}

					// Mono glyphs get a half-pixel shift on both axes before rounding.
					if (sampler.mono)
					{
						dWidthX += 0.5f;
						dFy += 0.5f;
					}
					DrawGlyphEntry(sampler, argbColor, startX + (fontSize * glyph.XPlacement + dWidthX),
						startY + (fontSize * glyph.YPlacement + dFy));
				}
				startY += fontSize * glyph.GlyphAdvance;

				glyph = glyph.NextGlyph;
			}
		}
	}
}
