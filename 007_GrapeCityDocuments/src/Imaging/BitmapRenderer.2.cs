/*
 * Rasterizes bitmaps and glyph runs onto the renderer's target bitmap. DrawBitmap picks a sampling
 * operation from the interpolation mode and the source's opacity, then fills the destination
 * rectangle, intersected with any clip region, through FillWithGradient. The glyph-run methods
 * position each glyph and call DrawGlyphCell. DrawGlyphCell subsamples the glyph mask into a
 * per-pixel coverage map and clips it. It then writes pixels through the clip region, or directly
 * into the target using the backdrop, grayscale mask, bilevel mask and blend mode held on the
 * renderer.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Numerics;

using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging.Localization;
using GrapeCity.Documents.Jpeg2000;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Svg;

namespace GrapeCity.Documents.Imaging
{
	/// <summary>
	/// Renders images to <see cref="GcBitmap"/>.
	/// </summary>
	public partial class BitmapRenderer
	{
		/// <summary>
		/// Draws a bitmap to fit into the specified rectangle.
		/// </summary>
		/// <param name="bitmap">A bitmap.</param>
		/// <param name="rect">A destination rectangle.</param>
		/// <param name="opacity">Bitmap opacity (optional).</param>
		public void DrawBitmap(GcBitmap bitmap, System.Drawing.RectangleF rect, float opacity = 1.0f)
		{
			// Invalid input is rejected with exceptions before any state is touched; a
			// premultiplied bitmap is accepted only when it is opaque.
			if (bitmap == null)
				throw new ArgumentNullException("bitmap");
			if (!bitmap.HasImage)
				throw new Exception(Strings.BitmapCleared);
			if (bitmap.Premultiplied && !bitmap.Opaque)
				throw new Exception(Strings.TransPremult);
			// Negligible opacity, NaN opacity, or a rectangle narrower or shorter than 1/10000
			// draws nothing instead of failing.
			if (opacity < 0.00192f || float.IsNaN(opacity) || rect.Width < 1.0f / 10000 || rect.Height < 1.0f / 10000)
				return;
			if (opacity > 1.0f)
				opacity = 1.0f;

			bool clonedIncompatibleSource = false;
			// Drawing a bitmap onto itself would read pixels already overwritten, so the op
			// samples from a private copy that is disposed at the end.
			if (bitmap == targetBitmap)
			{
				bitmap = bitmap.Clone(false, false);
				clonedIncompatibleSource = true;
			}

			BitmapDrawOp drawer = null;
			// Each mode has a blend variant for sources with transparency and a cheaper opaque
			// variant.
			switch (interpolationMode)
			{
				case InterpolationMode.NearestNeighbor:
					if (!bitmap.Opaque)
						drawer = new NearestNeighborBlendOp(bitmap, rect, opacity);
					else
						drawer = new NearestNeighborOpaqueOp(bitmap, rect, opacity);
					break;
				case InterpolationMode.Linear:
					if (!bitmap.Opaque)
						drawer = new LinearBlendOp(bitmap, rect, opacity);
					else
						drawer = new LinearOpaqueOp(bitmap, rect, opacity);
					break;
				case InterpolationMode.Cubic:
					if (!bitmap.Opaque)
						drawer = new CubicBlendOp(bitmap, rect, opacity);
					else
						drawer = new CubicOpaqueOp(bitmap, rect, opacity);
					break;
				case InterpolationMode.Downscale:
					if (!bitmap.Opaque)
					{
						// Downscale reports through IsEffective whether it applies to this scale
						// and transform; otherwise nearest-neighbor sampling is used.
						DownscaleBlendOp dl = new DownscaleBlendOp(bitmap, rect, opacity, transform);
						drawer = dl.IsEffective ? (BitmapDrawOp)dl : new NearestNeighborBlendOp(bitmap, rect, opacity);
					}
					else
					{
						DownscaleOpaqueOp dl = new DownscaleOpaqueOp(bitmap, rect, opacity, transform);
						drawer = dl.IsEffective ? (BitmapDrawOp)dl : new NearestNeighborOpaqueOp(bitmap, rect, opacity);
					}
					break;
			}

			// The region is in user space; FillWithGradient maps it with the transform when no
			// clip is set.
			var region = new Region(new RectangularFigure(rect));
			if (clipRegion == null)
			{
				FillWithGradient(region, drawer, null, null, transform, transformInverse);
			}
			else
			{
				// The clip is cloned so the renderer's stored clip is not altered. The
				// intersection already maps the rectangle with the transform, so the fill gets
				// identity for the region while the inverse transform is still passed for
				// sampling.
				var cr = clipRegion.Clone();
				cr.CombineWithRegion(region, RegionCombineMode.Intersect, transform);
				FillWithGradient(cr, drawer, null, null, Matrix3x2.Identity, transformInverse);
			}

			// Only the private copy made above is disposed, never the caller's bitmap.
			if (clonedIncompatibleSource)
				bitmap.Dispose();
		}

		/// <summary>
		/// Draws one glyph mask whose coordinates are in subpixels, glyph.Scale per output pixel on
		/// each axis. Each output pixel gets a coverage count from 0 to Scale², which scales the
		/// opacity of the color.
		/// </summary>
		internal unsafe void DrawGlyphCell(GlyphMask glyph, uint color, float x0, float y0)
		{
			int s = glyph.Scale;
			// Moves the pen position into subpixel units, offset by the mask's left start; the
			// result is rounded half away from zero.
			x0 = x0 * s + glyph.XStart;
			int ix = x0 >= 0 ? (int)(x0 + 0.5f) : (int)(x0 - 0.5f);
			// ix1 is the number of subpixels falling in the first, possibly partial, output
			// column. Example: s=3, ix=7 gives 7%3=1, so ix1=2. For ix=-7, -7%3=-1 gives ix1=1.
			// When aligned it is a full s.
			int ix1 = ix % s;
			if (ix1 != 0)
				ix1 = ix1 < 0 ? -ix1 : s - ix1;
			else
				ix1 = s;
			int gw = glyph.Width;
			// ix2 is the subpixel count in the last column, with the same wrap to s when aligned.
			int ix2 = (ix + gw) % s;
			if (ix2 < 0)
				return;	// skip glyphs out of horizontal range
			else if (ix2 == 0)
				ix2 = s;
			// Example: s=3, ix=7, gw=10 gives ix1=2, ix2=17%3=2, and gw1=(10-2-2)/3+2=4. That is
			// columns 2 through 5 covering subpixels 7..16.
			int gw1 = (gw - ix1 - ix2) / s + 2;	// glyph width after subsampling
			// because of the subsampling, we should start +-1 source pixel early
			if (ix < 0)
				ix -= s - 1;
			ix /= s;
			// Vertically the mask's YStart is subtracted rather than added, unlike XStart.
			y0 = y0 * s - glyph.YStart;
			int iy = y0 >= 0 ? (int)(y0 + 0.5f) : (int)(y0 - 0.5f);
			int iy1 = iy % s;
			if (iy1 != 0)
				iy1 = iy1 < 0 ? -iy1 : s - iy1;
			else
				iy1 = s;
			int gh = glyph.Height;
			int iy2 = (iy + gh) % s;
			if (iy2 < 0)
				return;	// skip glyphs out of vertical range
			else if (iy2 == 0)
				iy2 = s;
			int gh1 = (gh - iy1 - iy2) / s + 2;	// glyph height after subsampling
			// because of the subsampling, we should start +-1 source pixel early
			if (iy < 0)
				iy -= s - 1;
			iy /= s;
			// srcX/srcY are where copying starts in the subsampled map; gw2/gh2 are how many
			// columns and rows stay visible after clamping.
			int srcX = 0;
			int srcY = 0;
			int gw2 = gw1;
			int gh2 = gh1;
			// Without clip bounds the cell is clamped to the whole target bitmap.
			if (!clipToBounds)
			{
				if (ix < 0)
				{
					gw2 += ix;
					srcX = -ix;
					ix = 0;
				}
				if (ix + gw2 > targetBitmap.PixelWidth)
					gw2 = targetBitmap.PixelWidth - ix;

				if (iy < 0)
				{
					gh2 += iy;
					srcY = -iy;
					iy = 0;
				}
				if (iy + gh2 > targetBitmap.PixelHeight)
					gh2 = targetBitmap.PixelHeight - iy;
			}
			else
			{
				// Here ix and iy briefly hold the amount cut off before being reset to the clip
				// edge.
				if (ix < clipBounds.X)
				{
					ix = clipBounds.X - ix;
					gw2 -= ix;
					srcX = ix;
					ix = clipBounds.X;
				}
				if (ix + gw2 > clipBounds.Right)
					gw2 = clipBounds.Right - ix;

				if (iy < clipBounds.Y)
				{
					iy = clipBounds.Y - iy;
					gh2 -= iy;
					srcY = iy;
					iy = clipBounds.Y;
				}
				if (iy + gh2 > clipBounds.Bottom)
					gh2 = clipBounds.Bottom - iy;
			}
			if (gw2 <= 0 || gh2 <= 0)
				return;	// glyph out of range
			// holds subsampled glyph map
			var pGlyphMap = stackalloc byte[gw1 * gh1];
			// At scale 1 the bits are unpacked as they are. Otherwise they are packed into
			// per-pixel counts, using the first partial column and row widths.
			if (s == 1)
				UnpackBilevelMask(glyph, pGlyphMap);
			else
				PackBilevelMask(glyph, pGlyphMap, ix1, iy1, gw1);
			// From here s is the full-coverage count per pixel. Example: at scale 3, s becomes 9,
			// and a count of 4 draws with opacity 4/9.
			s *= s;
			GcBitmap bmp;
			BilevelBitmap bilevel;
			bool keepNonAlphaBilevel;
			bool recolorBilevel;
			// With a clip region, the visible cell is drawn through a region intersection, and
			// none of the direct pixel routes below run.
			if (clipRegion != null)
			{
				// slow route, go through Region per-pixel masking
				var rg = new Region(new RectangularFigure(ix, iy, gw2, gh2));
				var cr = clipRegion.Clone();
				cr.CombineWithRegion(rg, RegionCombineMode.Intersect, Matrix3x2.Identity);
				var drawer = new PixelBufferDrawOp(pGlyphMap, gw1, srcX, srcY, ix, iy, gw2, gh2, color, s);
				FillWithGradient(cr, drawer, null, null, Matrix3x2.Identity, Matrix3x2.Identity);
				return;
			}
			// Direct routes read each source pixel from the mask bitmap and write the result to
			// the target at the same offset.
			bmp = targetBitmap;
			bilevel = bilevelMask;
			keepNonAlphaBilevel = !invertMask;
			recolorBilevel = true;
			// use the target bitmap as mask bitmap if the backdrop bitmap is absent
			var mask = BackdropBitmap;
			// Without a backdrop the target serves as its own source. That only makes sense when
			// the color recolors; pixels that do not recolor then need no copy-back.
			if (mask == null)
			{
				if (!PixelBlender.DefinesRecoloring(color))
					return;
				mask = bmp;
				recolorBilevel = false;
			}

			// The mask is indexed with the target's width, so the backdrop is expected to share
			// the target's layout.
			int offset = ix, w = bmp.PixelWidth;
			offset += iy * w;
			uint* pMask = mask.bits + offset;
			uint* pBmp = bmp.bits + offset;
			float alphaScale = 1.0f / s;
			// The loop limits become end indices into the glyph map, so i and j index it directly
			// while the pointers track destination pixels.
			gh2 += srcY;
			gw2 += srcX;
			// The grayscale mask modulates the color per pixel, so each pixel's effective color
			// must be recomputed.
			if (grayscaleMask != null)
			{
				// grayscale-mask route
				byte* pMask8 = grayscaleMask.bits + offset;
				if (blendMode != BlendMode.Normal)
				{
					// grayscale blending route
					var blend = PixelBlender.AsBlendFunc(blendMode);
					// The blend functions need to know whether the source pixels carry meaningful
					// alpha.
					bool opaque = mask.Opaque;
					for (int i = srcY; i < gh2; i++)
					{
						uint* pMask1 = pMask, pBmp1 = pBmp;
						byte* pMask81 = pMask8;
						// With no bilevel mask, only covered pixels are written.
						if (bilevel == null)
						{
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, pMask81++)
							{
								int alpha = pGlyphMap[i * gw1 + j];
								if (alpha == 0)
									continue;
								uint color1 = PixelBlender.MaskValue(color, *pMask81);
								if (alpha < s)
									*pBmp1 = BlendPixelWithOpacity(*pMask1, color1, opaque, blend, alphaScale * alpha);
								else
									*pBmp1 = BlendPixel(*pMask1, color1, opaque, blend);
							}
						}
						else
						{
							// iy is advanced only in bilevel branches because it is used only to
							// pick the bilevel row; bi tracks the bilevel column alongside j.
							byte* pBi = bilevel.GetRowPointer(iy);
							int bi = ix;
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, pMask81++, bi++)
							{
								int alpha = pGlyphMap[i * gw1 + j];
								if (alpha == 0)
									continue;
								uint color1 = PixelBlender.MaskValue(color, *pMask81);
								// Recoloring pixels are blended and marked in the bilevel mask.
								// Other pixels, when a separate backdrop exists, receive the
								// backdrop pixel unchanged, and their bit is updated according to
								// invertMask.
								if (PixelBlender.DefinesRecoloring(color1))
								{
									if (alpha < s)
										*pBmp1 = BlendPixelWithOpacity(*pMask1, color1, opaque, blend, alphaScale * alpha);
									else
										*pBmp1 = BlendPixel(*pMask1, color1, opaque, blend);
									bilevel.SetBit(pBi, bi);
								}
								else if (recolorBilevel)
								{
									*pBmp1 = PixelBlender.GetRgbFrom32(*pMask1, opaque);
									bilevel.UpdateBit(pBi, bi, keepNonAlphaBilevel);
								}
							}
							iy++;
						}
						pMask8 += w;
						pMask += w;
						pBmp += w;
					}
					return;
				}
				// Opaque sources use blends that ignore source alpha. The copy-back path forces
				// full alpha onto the backdrop pixel.
				if (mask.Opaque)
				{
					// recolored and masked grayscale opaque route
					for (int i = srcY; i < gh2; i++)
					{
						uint* pMask1 = pMask, pBmp1 = pBmp;
						byte* pMask81 = pMask8;
						if (bilevel == null)
						{
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, pMask81++)
							{
								int alpha = pGlyphMap[i * gw1 + j];
								if (alpha == 0)
									continue;
								uint color1 = PixelBlender.MaskValue(color, *pMask81);
								if (alpha < s)
									*pBmp1 = PixelBlender.BitmapBlendSubsampled(*pMask1, color1, alphaScale * alpha);
								else
									*pBmp1 = PixelBlender.BitmapBlend(*pMask1, color1);
							}
						}
						else
						{
							byte* pBi = bilevel.GetRowPointer(iy);
							int bi = ix;
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, pMask81++, bi++)
							{
								int alpha = pGlyphMap[i * gw1 + j];
								if (alpha == 0)
									continue;
								uint color1 = PixelBlender.MaskValue(color, *pMask81);
								if (PixelBlender.DefinesRecoloring(color1))
								{
									if (alpha < s)
										*pBmp1 = PixelBlender.BitmapBlendSubsampled(*pMask1, color1, alphaScale * alpha);
									else
										*pBmp1 = PixelBlender.BitmapBlend(*pMask1, color1);
									bilevel.SetBit(pBi, bi);
								}
								else if (recolorBilevel)
								{
									*pBmp1 = *pMask1 | 0xFF000000;
									bilevel.UpdateBit(pBi, bi, keepNonAlphaBilevel);
								}
							}
							iy++;
						}
						pMask8 += w;
						pMask += w;
						pBmp += w;
					}
					return;
				}
				// recolored and masked grayscale transparent route
				for (int i = srcY; i < gh2; i++)
				{
					// Transparent sources use the Trans blend variants, and the copy-back path
					// copies the backdrop pixel exactly.
					uint* pMask1 = pMask, pBmp1 = pBmp;
					byte* pMask81 = pMask8;
					if (bilevel == null)
					{
						for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, pMask81++)
						{
							int alpha = pGlyphMap[i * gw1 + j];
							if (alpha == 0)
								continue;
							uint mv = PixelBlender.MaskValue(color, *pMask81);
							if (alpha < s)
								*pBmp1 = PixelBlender.BitmapBlendTransSubsampled(*pMask1, mv, alphaScale * alpha);
							else
								*pBmp1 = PixelBlender.BitmapBlendTrans(*pMask1, mv);
						}
					}
					else
					{
						byte* pBi = bilevel.GetRowPointer(iy);
						int bi = ix;
						for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, pMask81++, bi++)
						{
							int alpha = pGlyphMap[i * gw1 + j];
							if (alpha == 0)
								continue;
							uint mv = PixelBlender.MaskValue(color, *pMask81);
							if (PixelBlender.DefinesRecoloring(mv))
							{
								if (alpha < s)
									*pBmp1 = PixelBlender.BitmapBlendTransSubsampled(*pMask1, mv, alphaScale * alpha);
								else
									*pBmp1 = PixelBlender.BitmapBlendTrans(*pMask1, mv);
								bilevel.SetBit(pBi, bi);
							}
							else if (recolorBilevel)
							{
								*pBmp1 = *pMask1;
								bilevel.UpdateBit(pBi, bi, keepNonAlphaBilevel);
							}
						}
						iy++;
					}
					pMask8 += w;
					pMask += w;
					pBmp += w;
				}
				return;
			}
			// general route, either recolored or masked
			if (blendMode != BlendMode.Normal)
			{
				// blend route
				var blend = PixelBlender.AsBlendFunc(blendMode);
				// Without a grayscale mask the color is the same for every pixel, so the routes
				// below test recoloring once per row instead of per pixel.
				bool opaque = mask.Opaque;
				for (int i = srcY; i < gh2; i++)
				{
					uint* pMask1 = pMask, pBmp1 = pBmp;
					if (bilevel == null)
					{
						for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++)
						{
							int alpha = pGlyphMap[i * gw1 + j];
							if (alpha == 0)
								continue;
							if (alpha < s)
								*pBmp1 = BlendPixelWithOpacity(*pMask1, color, opaque, blend, alphaScale * alpha);
							else
								*pBmp1 = BlendPixel(*pMask1, color, opaque, blend);
						}
					}
					else
					{
						byte* pBi = bilevel.GetRowPointer(iy);
						int bi = ix;
						// Here every covered pixel is blended and marked. Otherwise every covered
						// pixel is copied back from the source, since no pixel can recolor.
						if (PixelBlender.DefinesRecoloring(color))
						{
							// recolored blend with bilevel mask
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, bi++)
							{
								int alpha = pGlyphMap[i * gw1 + j];
								if (alpha == 0)
									continue;
								if (alpha < s)
									*pBmp1 = BlendPixelWithOpacity(*pMask1, color, opaque, blend, alphaScale * alpha);
								else
									*pBmp1 = BlendPixel(*pMask1, color, opaque, blend);
								bilevel.SetBit(pBi, bi);
							}
						}
						else
						{
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, bi++)
							{
								if (pGlyphMap[i * gw1 + j] == 0)
									continue;
								*pBmp1 = PixelBlender.GetRgbFrom32(*pMask1, opaque);
								bilevel.UpdateBit(pBi, bi, keepNonAlphaBilevel);
							}
						}
						iy++;
					}
					pMask += w;
					pBmp += w;
				}
				return;
			}
			// This mirrors the grayscale opaque route with the constant color.
			if (mask.Opaque)
			{
				// opaque masks
				for (int i = srcY; i < gh2; i++)
				{
					uint* pMask1 = pMask, pBmp1 = pBmp;
					if (bilevel == null)
					{
						for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++)
						{
							int alpha = pGlyphMap[i * gw1 + j];
							if (alpha == 0)
								continue;
							if (alpha < s)
								*pBmp1 = PixelBlender.BitmapBlendSubsampled(*pMask1, color, alphaScale * alpha);
							else
								*pBmp1 = PixelBlender.BitmapBlend(*pMask1, color);
						}
					}
					else
					{
						byte* pBi = bilevel.GetRowPointer(iy);
						int bi = ix;
						if (PixelBlender.DefinesRecoloring(color))
						{
							// recolored route with bilevel mask
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, bi++)
							{
								int alpha = pGlyphMap[i * gw1 + j];
								if (alpha == 0)
									continue;
								if (alpha < s)
									*pBmp1 = PixelBlender.BitmapBlendSubsampled(*pMask1, color, alphaScale * alpha);
								else
									*pBmp1 = PixelBlender.BitmapBlend(*pMask1, color);
								bilevel.SetBit(pBi, bi);
							}
						}
						else
						{
							for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, bi++)
							{
								if (pGlyphMap[i * gw1 + j] == 0)
									continue;
								*pBmp1 = *pMask1 | 0xFF000000;
								bilevel.UpdateBit(pBi, bi, keepNonAlphaBilevel);
							}
						}
						iy++;
					}
					pMask += w;
					pBmp += w;
				}
				return;
			}
			// transparent masks
			for (int i = srcY; i < gh2; i++)
			{
				// This mirrors the grayscale transparent route with the constant color.
				uint* pMask1 = pMask, pBmp1 = pBmp;
				if (bilevel == null)
				{
					for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++)
					{
						int alpha = pGlyphMap[i * gw1 + j];
						if (alpha == 0)
							continue;
						if (alpha < s)
							*pBmp1 = PixelBlender.BitmapBlendTransSubsampled(*pMask1, color, alphaScale * alpha);
						else
							*pBmp1 = PixelBlender.BitmapBlendTrans(*pMask1, color);
					}
				}
				else
				{
					byte* pBi = bilevel.GetRowPointer(iy);
					int bi = ix;
					if (PixelBlender.DefinesRecoloring(color))
					{
						// recolored route with bilevel mask
						for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, bi++)
						{
							int alpha = pGlyphMap[i * gw1 + j];
							if (alpha == 0)
								continue;
							if (alpha < s)
								*pBmp1 = PixelBlender.BitmapBlendTransSubsampled(*pMask1, color, alphaScale * alpha);
							else
								*pBmp1 = PixelBlender.BitmapBlendTrans(*pMask1, color);
							bilevel.SetBit(pBi, bi);
						}
					}
					else
					{
						for (int j = srcX; j < gw2; j++, pMask1++, pBmp1++, bi++)
						{
							if (pGlyphMap[i * gw1 + j] == 0)
								continue;
							*pBmp1 = *pMask1;
							bilevel.UpdateBit(pBi, bi, keepNonAlphaBilevel);
						}
					}
					iy++;
				}
				pMask += w;
				pBmp += w;
			}
		}

		/// <summary>
		/// Walks the linked glyph list in step with the masks array, so g[i] must belong to the
		/// i-th glyph. mul scales glyph metrics to pixels.
		/// </summary>
		private void DrawGlyphRun(GlyphMask[] g, GlyphRun b, uint color, float x0, float y0, float mul)
		{
			var glyph = b.FirstGlyph;
			bool rtl = b.RightToLeft;

			for (int i = 0; i < b.GlyphCount; i++)
			{
				// Left to right, each glyph is drawn at the pen position taken before its advance
				// is added.
				float realx0 = x0;
				float ipx = mul * glyph.XPlacement;
				if (!rtl)
				{
					x0 += mul * glyph.GlyphAdvance;
				}
				else
				{
					// Right to left, the pen moves left and the glyph is drawn from the previous
					// pen position less its right side bearing. The horizontal placement is
					// mirrored.
					x0 -= mul * glyph.GlyphAdvance;
					realx0 -= mul * glyph.RightSideBearing;
					ipx = -ipx;
				}
				GlyphMask gly = g[i];
				// Glyphs whose mask has not Passed are skipped, but the pen has already advanced
				// past them.
				if (gly.Passed)
				{
					if (gly.FixByX0Half)
						ipx += 0.5f;
					// A positive y placement moves the glyph up, hence the subtraction.
					DrawGlyphCell(gly, color, realx0 + ipx, y0 - mul * glyph.YPlacement);
				}
				glyph = glyph.NextGlyph;
			}
		}

		/// <summary>
		/// Lays glyphs out top to bottom. Vertical metrics are loaded on demand, and a full em is
		/// used as the offset when the font has none.
		/// </summary>
		private void DrawGlyphRunVertical(GlyphMask[] g, GlyphRun b, FontTables ft, uint color, float realx0, float realy0, float realmul)
		{
			var vmtx = ft.VerticalMetrics;
			if (vmtx == null && ft.Font.CanLoadTables)
			{
				ft.LoadTables(TableTag.vmtx);
				vmtx = ft.VerticalMetrics;
			}
			var glyph = b.FirstGlyph;
			float defAdvance = realmul * ft.Font.UnitsPerEm;
			for (int i = 0; i < b.GlyphCount; i++)
			{
				GlyphMask gly = g[i];
				if (gly.Passed)
				{
					float ipx = 0;
					// Emulated upright glyphs are shifted left by half of ItalicYAdv.
					if ((glyph.Flags & GlyphFlags.EmulatedUpright) != 0)
						ipx = -realmul * glyph.ItalicYAdv / 2;
					float adv = defAdvance;
					if (vmtx != null)
					{
						adv = realmul * vmtx.GetAdvance(glyph.GlyphIndex);
						// Adding YStart/Scale cancels the YStart that DrawGlyphCell subtracts, so
						// the mask's top lands exactly at the vertical advance offset.
						adv += (float)gly.YStart / gly.Scale;
					}
					// The half-pixel fix shifts the cell both horizontally and vertically.
					if (gly.FixByX0Half)
					{
						ipx += 0.5f;
						adv += 0.5f;
					}
					DrawGlyphCell(gly, color, realx0 + (realmul * (glyph.XPlacement) + ipx), realy0 + (realmul * (glyph.YPlacement) + adv));
				}
				// The pen advances for every glyph, including ones that were not drawn.
				realy0 += realmul * glyph.GlyphAdvance;
				glyph = glyph.NextGlyph;
			}
		}
	}
}
