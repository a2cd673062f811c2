/*
 * Renders the raster effects of an object drawn apart from the text: shadows, soft edges, glows
 * and reflections. ComputeEffectTransform maps the fragment's local space into document space. The
 * static helpers each take a shape bitmap plus its pixel bounds and return a bitmap with those
 * bounds grown to fit the effect. Most of them dispose the input bitmap and write the new bounds
 * back through a ref parameter, so callers must swap in both returned values. Effect sizes in
 * document units are multiplied by imageScale to get pixels.
 */
using System;
using GrapeCity.Documents.Rendering;

namespace GrapeCity.Documents.Word.Layout
{
	/// <summary>
	/// Represents a document element that is rendered independently of the text.
	/// </summary>
	public abstract partial class ObjectFragment : LayoutElement
	{
		#region private

		/// <summary>
		/// Multiplies an angle in degrees to give radians for the System.Numerics rotation and skew
		/// factories and for Math.Cos and Math.Sin.
		/// </summary>
		private const float DegreeToRadian = 0.017453292f;

		private readonly SharedObject _sharedObject;
		private ClippedFill _effect;

		#endregion private

		internal ObjectFragment(SharedObject sharedObject)
		{
			_sharedObject = sharedObject;
		}

		/// <summary>
		/// Gets the document element that is rendered by the <see cref="ObjectFragment"/>.
		/// </summary>
		public SharedObject SharedObject => _sharedObject;
		/// <summary>
		/// Gets the <see cref="ShapeBase"/> that represents the document element and is rendered by the <see cref="ObjectFragment"/>.
		/// </summary>
		public GrapeCity.Documents.Word.ShapeBase WordShape => _sharedObject.WordShape;

		internal ClippedFill Effect
		{
			get { return _effect; }
			set { _effect = value; }
		}

		/// <summary>
		/// Hook run before rendering; does nothing here, so subclasses override it only when they
		/// need layout data from the layouter.
		/// </summary>
		internal virtual void PrepareRender(DocumentLayouter layouter)
		{
		}

		/// <summary>
		/// Divides the offset terms by the determinant of the 2x2 linear part, builds a translation
		/// from them and multiplies it onto m, keeping m's linear part. A zero determinant gives
		/// infinite or NaN offsets.
		/// </summary>
		internal static System.Numerics.Matrix3x2 InvertMatrix(System.Numerics.Matrix3x2 m)
		{
			float det = m.M11 * m.M22 - m.M21 * m.M12;
			return System.Numerics.Matrix3x2.CreateTranslation(
				(m.M32 * m.M21 - m.M31 * m.M22) / det,
				(m.M31 * m.M12 - m.M32 * m.M11) / det) * m;
		}

		// transformation from local to WordDocSpace
		internal System.Numerics.Matrix3x2 ComputeEffectTransform(SharedObject shape)
		{
			var rect = this.Rect;
			var im = System.Numerics.Matrix3x2.CreateTranslation(rect.P0X, rect.P0Y);
			// Applies the fragment's own rotation about its origin, before the move to (P0X, P0Y).
			if (rect.RotationAngle != 0)
				im = System.Numerics.Matrix3x2.CreateRotation(rect.RotationAngle * DegreeToRadian) * im;
			// Objects above or below text rotate about the centre of their Width by Height box.
			if (shape.AboveText || shape.BelowText)
			{
				if (shape.RotationAngle != 0f)
					im = System.Numerics.Matrix3x2.CreateRotation(shape.RotationAngle * DegreeToRadian, new System.Numerics.Vector2(shape.Width * 0.5f, shape.Height * 0.5f)) * im;
			}
			else if (shape.RotationAngle == 0f)
			{
				// An unrotated inline shape is only offset by its left and top effect extents.
				im = System.Numerics.Matrix3x2.CreateTranslation(shape.EffectExtentLeft, shape.EffectExtentTop) * im;
			}
			else
			{
				// These steps run bottom to top for a point: move the shape centre to the origin,
				// rotate, then place the centre at the middle of the bounds plus the effect
				// extents.
				im = System.Numerics.Matrix3x2.CreateTranslation(shape.BoundsWidth * 0.5f + shape.EffectExtentLeft, shape.BoundsHeight * 0.5f + shape.EffectExtentTop) * im;
				im = System.Numerics.Matrix3x2.CreateRotation(shape.RotationAngle * DegreeToRadian) * im;
				im = System.Numerics.Matrix3x2.CreateTranslation(shape.Width * -0.5f, shape.Height * -0.5f) * im;
			}
			return im;
		}

		internal static void DrawBitmapScaled(Documents.Imaging.GcBitmap img, Drawing.GcGraphics g, int dstX, int dstY, int dstWidth, int dstHeight, float dpi)
		{
			// A bitmap target is blended directly at pixel (dstX, dstY) at the image's own size;
			// dstWidth and dstHeight are used only on the other path.
			var bmpGraphics = g as GrapeCity.Documents.Imaging.GcBitmapGraphics;
			if (bmpGraphics != null)
			{
				bmpGraphics.Bitmap.AlphaBlend(img, dstX, dstY, null, 1f);
			}
			else
			{
				// Other targets work in 96 DPI units, so pixel coordinates are scaled by 96 / dpi.
				// With dpi 192 and dstX 100 the image lands at x 50. Resetting the transform
				// overwrites whatever transform g carried.
				img.SetDpi(96f);
				g.Transform = System.Numerics.Matrix3x2.Identity;
				float scale = 96f / dpi;
				g.DrawImage(img, new System.Drawing.RectangleF(scale * dstX, scale * dstY, scale * dstWidth, scale * dstHeight),
					null, Drawing.ImageAlign.StretchImage, 1f);
			}
		}
		internal static Documents.Imaging.GcBitmap CreateShadowBitmap(InnerShadowData shadow,
			System.Action<Drawing.GcGraphics> shapeAction, System.Drawing.Rectangle bounds, out int left, out int top,
			float imageScale, float dpi)
		{
			// The offset is rounded half away from zero and negated. Angle 0, distance 4 and
			// imageScale 2 give xOffset 8 and x -8, so bounds grow 8 pixels to the left and left
			// returns -8.
			float angle = (shadow.Angle * DegreeToRadian);
			double xOffset = Math.Cos(angle) * shadow.Distance * imageScale;
			int x = -(xOffset >= 0d ? (int)(xOffset + 0.5d) : (int)(xOffset - 0.5d));
			if(x >= 0)
			{
				bounds.Width += x;
				left = 0;
			}
			else
			{
				left = x;
				bounds.Width -= x;
				bounds.X += x;
			}
			double yOffset = Math.Sin(angle) * shadow.Distance * imageScale;
			int y = -(yOffset >= 0d ? (int)(yOffset + 0.5d) : (int)(yOffset - 0.5d));
			if (y >= 0)
			{
				bounds.Height += y;
				top = 0;
			}
			else
			{
				top = y;
				bounds.Height -= y;
				bounds.Y += y;
			}
			// Blur radius is 1.2 times the scaled blur, rounded: blur 5 at scale 2 gives 12.
			int radius = (int)(shadow.Blur * imageScale * 1.2f + 0.5f);
			var shadowShapeBitmap = new Documents.Imaging.GcBitmap(bounds.Width, bounds.Height, false, dpi, dpi);
			shadowShapeBitmap.Clear(0xffffff, null);
			using(var shapeBitmap = new Documents.Imaging.GcBitmap(bounds.Width, bounds.Height, false, dpi, dpi))
			{
				shapeBitmap.Clear(0xffffff, null);
				// The graphics origin is shifted by the negated bounds position, so the bounds'
				// top left corner draws at pixel (0, 0).
				using (var g2 = shapeBitmap.GetGraphics(-bounds.X, -bounds.Y))
				{
					shapeAction(g2);
					// Copies the drawn shape shifted by the shadow offset into the bitmap that
					// becomes the shadow.
					shadowShapeBitmap.BitBlt(shapeBitmap, x, y, null, int.MaxValue, int.MaxValue, 0, 0);

					using (var alphaMask = shadowShapeBitmap.ToGrayscaleBitmap(Imaging.ColorChannel.Alpha))
					{
						// Inverting the alpha makes the area outside the shifted shape opaque.
						// That area is blurred and tinted with the shadow colour, then masked with
						// the unshifted shape's alpha so the shadow shows only inside the shape.
						alphaMask.InvertColors();
						alphaMask.ApplyGaussianBlur(255, radius, Imaging.GaussianBlurBorderMode.Wrap);
						alphaMask.ToShadowBitmap(shadowShapeBitmap, shadow.Color, 1f);
					}
                    using (var alphaMask = shapeBitmap.ToGrayscaleBitmap(Imaging.ColorChannel.Alpha))
                        shadowShapeBitmap.ApplyTransparencyMask(alphaMask);
				}
			}
			return shadowShapeBitmap;
		}
		internal static void ApplyGlowEffect(Documents.Imaging.GcBitmap bmp, SoftEdgeData softEdge, float imageScale)
		{
			// Works in place and leaves bounds unchanged. The spread is passed negated, and the
			// glowed alpha replaces the bitmap's alpha.
			int radius = (int)(softEdge.Radius * imageScale * 1.2f + 0.5f);
			int spread = (int)(softEdge.Radius * imageScale * 0.95f + 0.5f);
			using (var alphaMask = bmp.ToGrayscaleBitmap(Imaging.ColorChannel.Alpha))
			{
				alphaMask.ApplyGlow(-spread, radius);
				bmp.ApplyTransparencyMask(alphaMask);
			}
		}
		internal static Documents.Imaging.GcBitmap ApplySoftEdge(Documents.Imaging.GcBitmap shapeBitmap, BlurEffectData softEdge,
			ref System.Drawing.Rectangle bounds, float imageScale, float dpi)
		{
			// A radius that rounds to zero returns the input bitmap itself, undisposed, with
			// bounds unchanged.
			int radius = (int)(softEdge.Radius * imageScale * 1.2f + 0.5f);
			if (radius == 0)
				return shapeBitmap;
			// Bounds grow by radius on every side, so a 100x50 shape with radius 6 becomes 112x62.
			// The input is copied to (radius, radius) and then disposed.
			bounds.Inflate(radius, radius);
			var newShapeBitmap = new Documents.Imaging.GcBitmap(bounds.Width, bounds.Height, false, dpi, dpi);
			newShapeBitmap.Clear(0xffffff, null);
			newShapeBitmap.BitBlt(shapeBitmap, radius, radius, null, int.MaxValue, int.MaxValue, 0, 0);
			shapeBitmap.Dispose();
			newShapeBitmap.ApplyEffect(Documents.Imaging.GaussianBlurEffect.Get(radius, Documents.Imaging.GaussianBlurBorderMode.Crop));
			return newShapeBitmap;
		}
		internal static Documents.Imaging.GcBitmap ApplyGlowShadow(Documents.Imaging.GcBitmap shapeBitmap, GlowData glow,
			ref System.Drawing.Rectangle bounds, float imageScale, float dpi)
		{
			// Radius and spread are half those of ApplyGlowEffect, and bounds grow by their sum.
			// Glow radius 10 at scale 1 gives radius 6, spread 5 and inflate 11.
			int radius = (int)(glow.Radius * imageScale * 1.2f * 0.5f + 0.5f);
			int spread = (int)(glow.Radius * imageScale * 0.95f * 0.5f + 0.5f);
			int inflate = spread + radius;
			bounds.Inflate(inflate, inflate);
			var glowBitmap = new Documents.Imaging.GcBitmap(bounds.Width, bounds.Height, false, dpi, dpi);
			glowBitmap.Clear(0xffffff, null);
			glowBitmap.BitBlt(shapeBitmap, inflate, inflate, null, int.MaxValue, int.MaxValue, 0, 0);
			using (var alphaMask = glowBitmap.ToGrayscaleBitmap(Imaging.ColorChannel.Alpha))
			{
				alphaMask.ApplyGlow(spread, radius);
				// The glow is tinted from the grown alpha, then the original shape is blended back
				// on top at the same offset before the input is disposed.
				alphaMask.ToShadowBitmap(glowBitmap, glow.Color, 1f);
			}
			glowBitmap.AlphaBlend(shapeBitmap, inflate, inflate, null);
			shapeBitmap.Dispose();
			return glowBitmap;
		}
		internal static Documents.Imaging.GcBitmap ApplyReflection(Documents.Imaging.GcBitmap shapeBitmap,
			OuterShadowData shadow, GeometryRecorder geometry, ref System.Drawing.Rectangle bounds,
			System.Numerics.Matrix3x2 shapeTransform, float imageScale, float dpi)
		{
			float x, y;
			// Picks the anchor point in device pixels from the recorded geometry; alignments not
			// listed fall to the default branch.
			switch (shadow.Alignment)
			{
				case RectangleAlignment.Bottom:
					x = (geometry.MinX + geometry.MaxX) * 0.5f;
					y = geometry.MaxY;
					break;
				case RectangleAlignment.BottomLeft:
					x = geometry.MaxXCorner;
					y = geometry.MaxY;
					break;
				case RectangleAlignment.BottomRight:
					x = geometry.MaxYCorner2;
					y = geometry.MaxY;
					break;
				case RectangleAlignment.Center:
					x = (geometry.MinX + geometry.MaxX) * 0.5f;
					y = (geometry.MinY + geometry.MaxY) * 0.5f;
					break;
				case RectangleAlignment.Left:
					x = geometry.MinX;
					y = (geometry.MinY + geometry.MaxY) * 0.5f;
					break;
				case RectangleAlignment.Right:
					x = geometry.MaxX;
					y = (geometry.MinY + geometry.MaxY) * 0.5f;
					break;
				case RectangleAlignment.Top:
					x = (geometry.MinX + geometry.MaxX) * 0.5f;
					y = geometry.MinY;
					break;
				case RectangleAlignment.TopRight:
					x = geometry.MaxYCorner;
					y = geometry.MinY;
					break;
				default:
					x = geometry.MinYCorner;
					y = geometry.MinY;
					break;
			}

			System.Numerics.Matrix3x2 vd;
			// If the surface transform can't be inverted, null is returned, the input bitmap stays
			// undisposed and bounds stay unchanged.
			if (!System.Numerics.Matrix3x2.Invert(geometry.SurfaceTransform, out vd))
				return null;

			var origin = System.Numerics.Vector2.Transform(new System.Numerics.Vector2(x, y), vd);
			var pt1 = System.Numerics.Vector2.Transform(new System.Numerics.Vector2(bounds.Left, bounds.Top), vd);
			var pt2 = System.Numerics.Vector2.Transform(new System.Numerics.Vector2(bounds.Right, bounds.Top), vd);
			var pt3 = System.Numerics.Vector2.Transform(new System.Numerics.Vector2(bounds.Left, bounds.Bottom), vd);
			var pt4 = System.Numerics.Vector2.Transform(new System.Numerics.Vector2(bounds.Right, bounds.Bottom), vd);

			// Scales are percentages, so 100 means 1. The product applies skew first, then scale.
			var m = System.Numerics.Matrix3x2.CreateScale(shadow.ScaleX * 0.01f, shadow.ScaleY * 0.01f);
			m = System.Numerics.Matrix3x2.CreateSkew(shadow.SkewX * DegreeToRadian, shadow.SkewY * DegreeToRadian) * m;

			var scaledOrigin = System.Numerics.Vector2.Transform(origin, m * geometry.SurfaceTransform);
			double angle = shadow.Angle * DegreeToRadian;
			// The translation puts the scaled anchor back on the original anchor, in local units,
			// then adds the shadow distance along its angle.
			x = (x - scaledOrigin.X) / imageScale + (float)Math.Cos(angle) * shadow.Distance;
			y = (y - scaledOrigin.Y) / imageScale + (float)Math.Sin(angle) * shadow.Distance;

			var t = System.Numerics.Matrix3x2.CreateTranslation(x, y) * geometry.SurfaceTransform;
			t = m * t;

			pt1 = System.Numerics.Vector2.Transform(pt1, t);
			pt2 = System.Numerics.Vector2.Transform(pt2, t);
			pt3 = System.Numerics.Vector2.Transform(pt3, t);
			pt4 = System.Numerics.Vector2.Transform(pt4, t);

			// Transforms the four bounds corners and rounds their box outward. For example minX
			// -2.3 gives -3 and maxX 10.1 gives 11; the box is then padded by the blur radius.
			float minX = Math.Min(Math.Min(pt1.X, pt2.X), Math.Min(pt3.X, pt4.X));
			float minY = Math.Min(Math.Min(pt1.Y, pt2.Y), Math.Min(pt3.Y, pt4.Y));
			float maxX = Math.Max(Math.Max(pt1.X, pt2.X), Math.Max(pt3.X, pt4.X));
			float maxY = Math.Max(Math.Max(pt1.Y, pt2.Y), Math.Max(pt3.Y, pt4.Y));
			int left = minX >= 0 ? (int)minX : (int)(minX - 0.98f);
			int top = minY >= 0 ? (int)minY : (int)(minY - 0.98f);
			int right = maxX >= 0 ? (int)(maxX + 0.98f) : (int)maxX;
			int bottom = maxY >= 0 ? (int)(maxY + 0.98f) : (int)maxY;

			int radius = (int)(shadow.Blur * imageScale * 1.2f + 0.5f);

			left -= radius;
			top -= radius;
			right += radius;
			bottom += radius;
			var reflectedShapeBitmap = new Documents.Imaging.GcBitmap(right - left, bottom - top, false, dpi, dpi);
			reflectedShapeBitmap.Clear(0xffffff, null);
			using (var bmpGraphics = reflectedShapeBitmap.GetGraphics(-left, -top))
			{
				shapeTransform = System.Numerics.Matrix3x2.CreateTranslation(x, y) * shapeTransform;
				bmpGraphics.Transform = m * shapeTransform;
				bmpGraphics.Renderer.InterpolationMode = Drawing.InterpolationMode.Cubic;
				// The destination is the shape's pixel bounds divided by imageScale, so the bitmap
				// is drawn at its local size under the scaled and shifted shape transform.
				bmpGraphics.DrawImage(shapeBitmap,
					new System.Drawing.RectangleF((float)bounds.X / imageScale, (float)bounds.Y / imageScale, (float)bounds.Width / imageScale, (float)bounds.Height / imageScale),
					null, Drawing.ImageAlign.StretchImage, 1f);
            }

            using (var alphaMask = reflectedShapeBitmap.ToGrayscaleBitmap(Imaging.ColorChannel.Alpha))
            {
                alphaMask.ApplyGaussianBlur(radius, Imaging.GaussianBlurBorderMode.Crop);

                alphaMask.ToShadowBitmap(reflectedShapeBitmap, shadow.Color, 1f);
            }

			// The result covers both the shadow box and the original bounds; the shadow goes down
			// first and the unchanged shape is blended over it. Both inputs are disposed.
			int resultLeft = Math.Min(bounds.Left, left);
			int resultTop = Math.Min(bounds.Top, top);
			int resultRight = Math.Max(bounds.Right, right);
			int resultBottom = Math.Max(bounds.Bottom, bottom);
			var resultBounds = new System.Drawing.Rectangle(resultLeft, resultTop, resultRight - resultLeft, resultBottom - resultTop);
			var resultShapeBitmap = new Documents.Imaging.GcBitmap(resultBounds.Width, resultBounds.Height, false, dpi, dpi);
			resultShapeBitmap.Clear(0xffffff, null);

			resultShapeBitmap.BitBlt(reflectedShapeBitmap, left - resultLeft, top - resultTop, null, int.MaxValue, int.MaxValue, 0, 0);
			resultShapeBitmap.AlphaBlend(shapeBitmap, bounds.Left - resultLeft, bounds.Top - resultTop, null);

			reflectedShapeBitmap.Dispose();
			shapeBitmap.Dispose();

			bounds = resultBounds;
			return resultShapeBitmap;
		}

		internal static Documents.Imaging.GcBitmap ApplyGradientFade(Documents.Imaging.GcBitmap shapeBitmap, ReflectionData reflection, int start, int end, ref System.Drawing.Rectangle bounds, float imageScale, float dpi)
		{
			int radius = (int)(reflection.Blur * imageScale * 1.2f + 0.5f);
			// start and end arrive in the same coordinates as bounds and become row indices within
			// the bitmap.
			start -= bounds.Y;
			end -= bounds.Y;

			var newShape = shapeBitmap.Clone(false, false);
			// Reflect works on a clone, so the original can still be blended on top afterwards.
			// Its outputs give the rows of the clone that are kept.
			Reflect(newShape, reflection, start, end, out var left, out var right);

			int shapeHeight = right - left;
			int vDist = (int)(reflection.Distance * imageScale + 0.5f);
			// Row k of the clone lands at y + (k - left). Substituting k = height - end gives
			// bounds.Y + end + vDist, so that row sits vDist below the end line.
			int y = bounds.Y + end * 2 + vDist - bounds.Height + left;
			int y2 = y + shapeHeight + radius;

			y -= radius;

			int newTop = Math.Min(bounds.Top, y);
			int newBottom = Math.Max(bounds.Bottom, y2);
			
			int leftOffset = bounds.Left - radius;
			int rightOffset = bounds.Right + radius;
			var resultBounds = new System.Drawing.Rectangle(leftOffset, newTop, rightOffset - leftOffset, newBottom - newTop);
			var resultShapeBitmap = new Documents.Imaging.GcBitmap(resultBounds.Width, resultBounds.Height, false, dpi, dpi);
			resultShapeBitmap.Clear(0xffffff, null);

			// Copies only the kept rows. The y offset adds the radius back, so the blur padding
			// stays above the strip.
			resultShapeBitmap.BitBlt(newShape, radius, y + radius - newTop, null, int.MaxValue, shapeHeight, 0, left);
			newShape.Dispose();

			if (radius > 0)
			{
				// Blur is confined to the reflected strip and its padding, so the original shape,
				// blended afterwards, stays sharp.
				resultShapeBitmap.ApplyEffect(Documents.Imaging.GaussianBlurEffect.Get(radius, Documents.Imaging.GaussianBlurBorderMode.Crop), new System.Drawing.Rectangle(0, y - newTop, rightOffset - leftOffset, y2 - y));
			}

			resultShapeBitmap.AlphaBlend(shapeBitmap, bounds.Left - leftOffset, bounds.Top - newTop, null);

			shapeBitmap.Dispose();

			bounds = resultBounds;
			return resultShapeBitmap;
		}

		private unsafe static void Reflect(Documents.Imaging.GcBitmap bmp, ReflectionData reflection, int start, int end, out int lineStart, out int lineEnd)
		{
			int width = bmp.PixelWidth;
			int height = bmp.PixelHeight;
			FlipHorizontal(bmp, width);
			// The opacity range is measured between rows height - end and height - start. Opacity
			// positions are percentages of that span, clamped to the bitmap height, and lineEnd is
			// never less than lineStart.
			int top = height - end;
			int bottom = height - start;
			float posToImageHeight = 0.01f * (bottom - top);
			lineStart = Math.Max(0, Math.Min(height, (int)(reflection.StartOpacityPosition * posToImageHeight + 0.5f) + top));
			lineEnd = Math.Max(0, Math.Min(height, (int)(reflection.EndOpacityPosition * posToImageHeight + 0.5f) + top));
			if (lineEnd < lineStart) lineEnd = lineStart;

			// Opacity percentages become bytes, so 50 gives 128.
			float startOpacity = reflection.StartOpacity * 0.01f;
			float endOpacity = reflection.EndOpacity * 0.01f;

			byte alpha0 = (byte)((int)(startOpacity * 255f + 0.5f));
			byte alpha1 = (byte)((int)(endOpacity * 255f + 0.5f));

			using (var alpha = new Documents.Imaging.GrayscaleBitmap(width, height, true, false))
			{
				// The mask pointer advances exactly width bytes per row, so rows are taken as
				// packed back to back. Each row is filled four bytes at a time, then the remainder
				// one byte at a time.
				byte* p = alpha.Scan0;
				// Rows above lineStart get the start opacity.
				for (int i = 0; i < lineStart; i++)
				{
					var w = width;

					for (; w >= 4; w -= 4)
					{
						*p = alpha0;
						p[1] = alpha0;
						p[2] = alpha0;
						p[3] = alpha0;
						p += 4;
					}
					for (; w != 0; --w)
					{
						*p = alpha0;
						p++;
					}
				}
				if (lineStart < lineEnd)
				{
					// Between lineStart and lineEnd the opacity changes linearly from the start
					// value toward the end value, one step per row.
					float alphaWidth = (endOpacity - startOpacity) / (lineEnd - lineStart);
					for (int i = lineStart; i < lineEnd; i++)
					{
						var rowAlpha = (byte)((int)((((i - lineStart) * alphaWidth) + startOpacity) * 255f + 0.5f));
						var w = width;

						for (; w >= 4; w -= 4)
						{
							*p = rowAlpha;
							p[1] = rowAlpha;
							p[2] = rowAlpha;
							p[3] = rowAlpha;
							p += 4;
						}
						for (; w != 0; --w)
						{
							*p = rowAlpha;
							p++;
						}
					}
				}
				// Rows from lineEnd to the bottom get the end opacity.
				for (int i = lineEnd; i < height; i++)
				{
					var w = width;

					for (; w >= 4; w -= 4)
					{
						*p = alpha1;
						p[1] = alpha1;
						p[2] = alpha1;
						p[3] = alpha1;
						p += 4;
					}
					for (; w != 0; --w)
					{
						*p = alpha1;
						p++;
					}
				}

				bmp.ApplyTransparencyMask(alpha);
			}

			// When the outer bands are not fully transparent, the reported range widens to the
			// bitmap edge so the caller keeps those rows.
			if (alpha0 != 0)
				lineStart = 0;
			if (alpha1 != 0)
				lineEnd = height;
		}

		internal override void Release()
		{
			// Detaches from its page, if any, before the base release.
			this.Page?.RemoveObject(this);
			base.Release();
		}
	}
}
